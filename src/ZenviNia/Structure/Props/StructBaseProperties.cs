/*
 * Turns a section description into a cross-section object and serves that section's values and
 * geometry. The description can be IFC profile text (STEP or JSON), an IfcProfileDef, or a
 * designation string such as "RECT200x100" or "CHS168x5". Parse and CreateFromProfileDef pick a
 * concrete subtype and pass it dimensions, mostly in millimetres times 0.001. The scalar fields
 * hold area, inertias, torsion and shear areas. The geometry is a GeomXsect in mGeom. Face,
 * Profile and getOuterProfileCurveSI build it on demand through genGeomXSect, which calls the
 * virtual genGeomXSectWorker; the other geometry accessors return null or false while mGeom is
 * null. Export goes the other way, through CreateProfileDef and ApplyStructuralProperties.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using ZenviNia.Ifc;
using Rhino;
using Rhino.Geometry;

namespace ZenviNia.Structure.Props
{
	/// <summary>
	/// Base for all section shapes. Most shape behaviour (building geometry, scaling, IFC export,
	/// equality) sits in virtual members whose base versions return null or false. A plain instance
	/// of this class therefore mostly carries numbers, such as those CreateFromProfileDef reads
	/// from a property set.
	/// </summary>
	public class StructBaseProperties
	{
		/// <summary>
		/// A section face stored as points plus two index lists. The constructor stores the
		/// caller's lists by reference, so Transform also changes the list the caller passed in.
		/// </summary>
		public class StructSectMesh
		{
			public List<Point3d> mFacePoints;

			public List<int> mFaceConns;

			public List<int> mSideConns;

			public StructSectMesh(List<Point3d> facePoints, List<int> faceConn, List<int> sideConn)
			{
				mFacePoints = facePoints;
				mFaceConns = faceConn;
				mSideConns = sideConn;
			}

			public void Transform(Transform xform)
			{
				for (int i = 0; i < mFacePoints.Count; i++)
				{
					// Point3d is a struct. The point is copied into a local, transformed, and
					// written back by index; calling Transform on the list element directly would
					// only change a temporary copy.
					Point3d value = mFacePoints[i];
					value.Transform(xform);
					mFacePoints[i] = value;
				}
			}
		}

		/// <summary>
		/// Built section geometry. It stays null until a subtype's genGeomXSectWorker sets it.
		/// Face, Profile and getOuterProfileCurveSI try to build it first, while Rotate, Transform,
		/// GetBrep, GetBrepSect, getMesh and getProfileCurvesSI return false or null without it.
		/// </summary>
		public GeomXsect mGeom;

		public bool mIsCatalogue;

		internal double ShearCentreY;

		internal double ShearCentreZ;

		public double ShearLength_y;

		public double ShearLength_z;

		/// <summary>
		/// Shear areas. Together with the cross-section area, both moments of inertia and
		/// TorsionalConstant, these are the six values that CopySectionProperties copies and
		/// ApplyStructuralProperties exports.
		/// </summary>
		public double Asy;

		public double Asz;

		public double weight;

		public double CrossSectionArea;

		public double MomentOfInertiaY;

		public double Welyy;

		public double Wplyy;

		public double RadiusOfGyrationY;

		public double ShearAreaZ;

		public double MomentOfInertiaZ;

		public double Welzz;

		public double PlasticSectionModulusZ;

		public double RadiusOfGyrationZ;

		public double SectionShapeFactor;

		public double TorsionalConstant;

		public double WarpingConstant;

		public bool mIsExplicit;

		/// <summary>
		/// Starts as identity. CreateFromProfileDef replaces it with the operator transform of a
		/// derived profile, and the copy constructor takes the source's value only when that value
		/// is valid.
		/// </summary>
		internal Transform SectionTransform = Rhino.Geometry.Transform.Identity;

		public string CatagogueGroup = "";

		protected string mName = "";

		protected GeomXsect xSectionGeom;

		/// <summary>
		/// Builds the geometry on demand with forceSecCentroid false, then returns null if there is
		/// still none. The brep is scaled by SolviFen.SolviFen.mScaleToCAD for CAD use; GetBrepSect
		/// returns the section brep without building or scaling.
		/// </summary>
		public Brep Face(double tol, IfcCardinalPointReference IP, bool fillets)
		{
			if (mGeom == null)
			{
				genGeomXSect(false, tol);
			}
			if (mGeom == null)
			{
				return null;
			}
			Brep brepSect = mGeom.GetBrepSect(IP, fillets);
			// GetBrepSect may return null, so scaling only happens when there is a brep.
			if (brepSect != null)
			{
				brepSect.Scale(SolviFen.SolviFen.mScaleToCAD);
			}
			return brepSect;
		}

		/// <summary>
		/// Follows the same build-then-check order as Face. It returns the outer profile curve
		/// scaled by mScaleToCAD; getOuterProfileCurveSI returns the same curve without scaling.
		/// </summary>
		public Curve Profile(double tol, IfcCardinalPointReference IP, bool fillets)
		{
			if (mGeom == null)
			{
				genGeomXSect(false, tol);
			}
			if (mGeom == null)
			{
				return null;
			}
			Curve outerProfileCurve = mGeom.GetOuterProfileCurve(IP, fillets);
			outerProfileCurve.Scale(SolviFen.SolviFen.mScaleToCAD);
			return outerProfileCurve;
		}

		/// <summary>
		/// Title reads and writes mName, which ToString also returns and calcXSectFromCurve passes
		/// as the GeomXsect name.
		/// </summary>
		public string Title
		{
			get
			{
				return mName;
			}
			set
			{
				mName = value;
			}
		}

		/// <summary>
		/// Copy constructor. It chains to the title constructor, then copies the scalar section
		/// values. When the source has geometry, it builds a new GeomXsect from it instead of
		/// sharing the source's object.
		/// </summary>
		protected StructBaseProperties(StructBaseProperties bp)
			: this(bp.mName)
		{
			Asy = bp.Asy;
			Asz = bp.Asz;
			mIsCatalogue = bp.mIsCatalogue;
			weight = bp.weight;
			CrossSectionArea = bp.CrossSectionArea;
			MomentOfInertiaY = bp.MomentOfInertiaY;
			Welyy = bp.Welyy;
			Wplyy = bp.Wplyy;
			RadiusOfGyrationY = bp.RadiusOfGyrationY;
			ShearAreaZ = bp.ShearAreaZ;
			MomentOfInertiaZ = bp.MomentOfInertiaZ;
			Welzz = bp.Welzz;
			PlasticSectionModulusZ = bp.PlasticSectionModulusZ;
			RadiusOfGyrationZ = bp.RadiusOfGyrationZ;
			SectionShapeFactor = bp.SectionShapeFactor;
			TorsionalConstant = bp.TorsionalConstant;
			WarpingConstant = bp.WarpingConstant;
			// If the source transform is invalid, the identity set by the field initializer stays
			// in place.
			if (bp.SectionTransform.IsValid)
			{
				SectionTransform = bp.SectionTransform;
			}
			if (bp.mGeom != null)
			{
				mGeom = new GeomXsect(bp.mGeom);
			}
		}

		internal StructBaseProperties(string title)
		{
			Title = title;
		}

		public StructBaseProperties()
		{
			CrossSectionArea = 0.0;
			MomentOfInertiaY = 0.0;
			MomentOfInertiaZ = 0.0;
			TorsionalConstant = 0.0;
			Asy = 0.0;
			Asz = 0.0;
		}

		/// <summary>
		/// The parameter names are shifted against the fields. Ixx goes to MomentOfInertiaY, Iyy to
		/// MomentOfInertiaZ, Jxx to TorsionalConstant, Asx to the Asy field and the Asy parameter
		/// to Asz. The parameter Asy hides the field of the same name, so "this." is needed to
		/// reach the field.
		/// </summary>
		internal StructBaseProperties(string title, double area, double Ixx, double Iyy, double Jxx, double Asx, double Asy)
			: this(title)
		{
			CrossSectionArea = area;
			this.MomentOfInertiaY = Ixx;
			this.MomentOfInertiaZ = Iyy;
			TorsionalConstant = Jxx;
			this.Asy = Asx;
			this.Asz = Asy;
		}

		/// <summary>
		/// Null or empty input returns null. A leading '#' is read as an IFC2x3 STEP line and a
		/// leading '{' as IFC JSON; if neither yields a profile, the text falls through to the
		/// designation rules. Many branches use double.Parse, so malformed numbers there throw
		/// instead of giving null.
		/// </summary>
		public static StructBaseProperties Parse(string def)
		{
			if (string.IsNullOrEmpty(def))
			{
				return null;
			}

			// If the STEP text does not parse to an IfcProfileDef, nothing returns here and the
			// text goes on to the designation rules below.
			if (def[0] == '#')
			{
				IfcProfileDef ifcProfileDef = ParserIfc.Parse(def, ReleaseVersion.IFC2x3, null) as IfcProfileDef;
				if (ifcProfileDef != null)
				{
					StructBaseProperties properties = StructBaseProperties.CreateFromProfileDef(ifcProfileDef);
					// scale is virtual and its base version returns null. When
					// CreateFromProfileDef returns a plain StructBaseProperties (the property-set
					// case), this line yields null and Parse returns null.
					properties = properties.scale(SolviFen.SolviFen.mScaleFromCAD);
					if (properties != null)
					{
						properties.Title = ifcProfileDef.Name;
						return properties;
					}
					return null;
				}
			}
			else if (def[0] == '{')
			{
				// The JSON is read into a throwaway DatabaseIfc. JObject.Parse throws on text that
				// is not valid JSON.
				var jsonObj = Newtonsoft.Json.Linq.JObject.Parse(def);
				if (jsonObj != null)
				{
					var db = new DatabaseIfc(false, ModelView.Ifc4NotAssigned);
					IfcProfileDef ifcProfileDef = db.ParseJsonObject<IfcProfileDef>(jsonObj);
					if (ifcProfileDef != null)
					{
						StructBaseProperties properties = StructBaseProperties.CreateFromProfileDef(ifcProfileDef);
						properties = properties.scale(SolviFen.SolviFen.mScaleFromCAD);
						if (properties != null)
						{
							properties.Title = ifcProfileDef.Name;
							return properties;
						}
						return null;
					}
				}
			}

			// Cleans the designation before matching. Upper-case 'X' becomes '_', while '[', '+',
			// ';' and '<' are removed. For example "200X100X6X9" becomes "200_100_6_9". A
			// lower-case 'x' is left alone, because several branches split on it.
			string text = def.Replace("_", "_");
			text = text.Replace("X", "_");
			text = text.Replace("[", "");
			text = text.Replace("+", "");
			text = text.Replace(";", "");
			text = text.Replace("<", "");
			// A single token goes to the designation rules. Two or more space-separated tokens go
			// to the "keyword shape values..." form handled in the else branch.
			string[] array = text.Split(" ".ToCharArray());
			// Millimetres by default. This only matters for the multi-token form, where the second
			// token can change it.
			double unitScale = 0.001;
			if (array.Length == 1)
			{
				// Handles "AxB" with a lower-case x, which must not be the first character. For
				// "100x200", result is 100 and result2 is 200, giving StructRectProperties("",
				// 0.2, 0.1): the number after the x comes first. In an active Rhino document set
				// to inches, mScaleFromCAD replaces 0.001.
				int xIndex = text.IndexOf('x');
				if (xIndex > 0)
				{
					double result;
					double result2;
					if (double.TryParse(text.Substring(0, xIndex), out result) && double.TryParse(text.Substring(xIndex + 1), out result2))
					{
						double unitFactor = 0.001;
						RhinoDoc activeDoc = RhinoDoc.ActiveDoc;
						if (activeDoc != null && activeDoc.ModelUnitSystem == UnitSystem.Inches)
						{
							unitFactor = SolviFen.SolviFen.mScaleFromCAD;
						}
						return new StructRectProperties("", result2 * unitFactor, result * unitFactor);
					}
				}
				double result3;
				// Substring(0, Length - 3) drops the three-character suffix and parses what is
				// left as the diameter.
				if (text.ToUpper().EndsWith("CHS") && double.TryParse(text.Substring(0, text.Length - 3).Trim(), out result3))
				{
					// For "168CHS" this gives a diameter of 0.168.
					return new StructCircProperties("", result3 * 0.001);
				}
				double result4;
				if (text.ToUpper().StartsWith("CPBSCHS") && double.TryParse(text.Substring(4), out result4))
				{
					return new StructCircProperties("", result4 * 0.001);
				}
				double result5;
				// "CHS60" gives a solid circle of diameter 0.06. "CHS60x3" fails TryParse here and
				// is read as a hollow tube by the "CHS"/"Pipe"/"Tube" branch further down.
				if (text.ToUpper().StartsWith("CHS") && double.TryParse(text.Substring(3).Trim(), out result5))
				{
					return new StructCircProperties("", result5 * 0.001);
				}
				double result6;
				if (text.StartsWith("CC") && double.TryParse(text.Substring(3), out result6))
				{
					return new StructCircProperties("", result6 * 0.001);
				}
				// The prefix tests below only run for tokens of three or more characters. Several
				// of them index text[1] or text[pos] directly, so this length guard keeps those
				// reads in range.
				if (text.Length > 2)
				{
					StringBuilder stringBuilder = new StringBuilder();
					// c holds the last character read by any digit scan below and is not reset
					// between branches. The PPS/SHS branch near the end checks it: it builds a
					// StructRHSProperties when no scan ran (c is still '\0') and a StructWeldedBox
					// otherwise.
					char c = '\0';
					// pos is where the digits start after a prefix; each prefix branch overrides
					// it, and the value 3 stands for "RS" and any other case that leaves it
					// unchanged.
					int pos = 3;
					// Handles 'R' followed directly by digits, as in "R200x100". The first run of
					// digits stops at 'x'. The second number comes first in the result, so this
					// gives StructRectProperties("", 0.1, 0.2).
					if (text[0] == 'R')
					{
						pos = 1;
						if (char.IsDigit(text[pos]))
						{
							for (; pos < text.Length; pos++)
							{
								c = text[pos];
								if (!char.IsDigit(c))
								{
									break;
								}
								stringBuilder.Append(c);
							}
							// If the first digit run reaches the end of the text with no 'x', c is
							// the last digit, and the text moves on to the prefix tests.
							if (c == 'x')
							{
								pos++;
								if (int.TryParse(stringBuilder.ToString(), out var result7))
								{
									stringBuilder = new StringBuilder();
									for (; pos < text.Length; pos++)
									{
										c = text[pos];
										if (!char.IsDigit(c))
										{
											break;
										}
										stringBuilder.Append(c);
									}
									if (int.TryParse(stringBuilder.ToString(), out var result8))
									{
										return new StructRectProperties("", (double)result8 * 0.001, (double)result7 * 0.001);
									}
								}
							}
						}
					}
					// Each prefix sets where its digits start. "RSA" and "ASR" are tested before
					// "RS" so that the longer prefixes win.
					bool isRectPrefix = false;
					if (text.StartsWith("RCT"))
					{
						isRectPrefix = true;
						pos = 5;
					}
					else if (text.StartsWith("RECT"))
					{
						isRectPrefix = true;
						pos = 4;
					}
					else if (text.StartsWith("RSA") || text.StartsWith("ASR"))
					{
						isRectPrefix = true;
						pos = 2;
					}
					else if (text.StartsWith("RS"))
					{
						isRectPrefix = true;
					}
					else if (text.StartsWith("SHSRectangular"))
					{
						isRectPrefix = true;
						pos = 6;
					}
					// The number must begin exactly at pos. Otherwise the text moves on to the
					// later shape prefixes.
					if (isRectPrefix && pos < text.Length && char.IsDigit(text[pos]))
					{
						stringBuilder = new StringBuilder();
						for (; pos < text.Length; pos++)
						{
							c = text[pos];
							if (!char.IsDigit(c))
							{
								break;
							}
							stringBuilder.Append(c);
						}
						if (c == 'x')
						{
							pos++;
							if (int.TryParse(stringBuilder.ToString(), out var result7))
							{
								stringBuilder = new StringBuilder();
								for (; pos < text.Length; pos++)
								{
									c = text[pos];
									if (!char.IsDigit(c))
									{
										break;
									}
									stringBuilder.Append(c);
								}
								if (int.TryParse(stringBuilder.ToString(), out var result8))
								{
									// Unlike the bare 'R' form, the first number comes first here.
									// "RECT200x100" starts at index 4 and gives
									// StructRectProperties("", 0.2, 0.1).
									return new StructRectProperties("", (double)result7 * 0.001, (double)result8 * 0.001);
								}
							}
						}
					}
					// Any "SHS..." text reaches this test first, including the "SHSR", "SHSC" and
					// "SHSD" forms, which are only tried later if this one does not match. Four
					// parts, or five with "TM" last, are passed in the order 0, 3, 1, 2. For
					// example "SHS100x50x6x4" gives StructRHSProperties("", 0.1, 0.004, 0.05,
					// 0.006).
					if (text.StartsWith("SHS"))
					{
						string[] array2 = text.Substring(3).Split("x*".ToCharArray());
						if (array2.Length == 4 || (array2.Length > 4 && array2[4] == "TM"))
						{
							return new StructRHSProperties("", double.Parse(array2[0], valleBex.CurrentNumberFormat) * 0.001, double.Parse(array2[3], valleBex.CurrentNumberFormat) * 0.001, double.Parse(array2[1], valleBex.CurrentNumberFormat) * 0.001, double.Parse(array2[2], valleBex.CurrentNumberFormat) * 0.001);
						}
					}
					// "D50" gives a solid circle of diameter 0.05.
					if (text[0] == 'D' && char.IsDigit(text[1]))
					{
						double result9 = 0.0;
						if (double.TryParse(text.Substring(1), out result9))
						{
							return new StructCircProperties("", result9 * 0.001);
						}
					}
					if (text.StartsWith("CHS") || text.StartsWith("Pipe") || text.StartsWith("Tube"))
					{
						// The values follow the prefix ("CHS" or "Pipe"/"Tube") and are read in
						// millimetres like the other designations.
						array = text.Substring(text.StartsWith("CHS") ? 3 : 4).Split("x*".ToCharArray());
						// Needs at least two numbers. "CHS168x5" gives StructCHSProperties("",
						// 0.168, 0.005). "CHS168_5" gives a single part here and is handled by the
						// underscore CHS branch later.
						if (array.Length > 1)
						{
							double result10 = 0.0;
							double result11 = 0.0;
							if (double.TryParse(array[0], out result10) && double.TryParse(array[1], out result11))
							{
								return new StructCHSProperties("", result10 * 0.001, result11 * 0.001);
							}
						}
					}
					// A channel written with separators, such as "U200X75X8", which becomes
					// "U200_75_8". It gives StructChannelProperties("", 0.2, 0.075, 0.008, 0.008):
					// the third value is used for both thicknesses.
					if (text[0] == 'U' && char.IsDigit(text[1]))
					{
						string[] array3 = text.Substring(1).Split("_".ToCharArray());
						if (array3.Length == 3)
						{
							double result9 = 0.0;
							double result12 = 0.0;
							double result13 = 0.0;
							if (double.TryParse(array3[0], out result9) && double.TryParse(array3[1], out result12) && double.TryParse(array3[2], out result13))
							{
								return new StructChannelProperties("", result9 * 0.001, result12 * 0.001, result13 * 0.001, result13 * 0.001);
							}
						}
					}
					// Angles after 'L'. Two parts give equal legs, so "L100_10" becomes (0.1, 0.1,
					// 0.01, 0.01). Three parts give two legs and one thickness, which is used
					// twice.
					if (text[0] == 'L' && char.IsDigit(text[1]))
					{
						string[] array4 = text.Substring(1).Split("_".ToCharArray());
						if (array4.Length == 2)
						{
							double result9 = 0.0;
							double result12 = 0.0;
							if (double.TryParse(array4[0], out result9) && double.TryParse(array4[1], out result12))
							{
								return new StructAngleProperties("", result9 * 0.001, result9 * 0.001, result12 * 0.001, result12 * 0.001);
							}
						}
						else if (array4.Length == 3)
						{
							double result9 = 0.0;
							double result12 = 0.0;
							double result13 = 0.0;
							if (double.TryParse(array4[0], out result9) && double.TryParse(array4[1], out result12) && double.TryParse(array4[2], out result13))
							{
								return new StructAngleProperties("", result9 * 0.001, result12 * 0.001, result13 * 0.001, result13 * 0.001);
							}
						}
					}
					// The prefix test ignores case. The first three characters are skipped, and
					// exactly three underscore-separated numbers are needed.
					if (text.StartsWith("LS", true, CultureInfo.CurrentCulture))
					{
						string[] array5 = text.Substring(3).Split("_".ToCharArray());
						if (array5.Length == 3)
						{
							double result9 = 0.0;
							double result14 = 0.0;
							double result15 = 0.0;
							if (double.TryParse(array5[0], out result9) && double.TryParse(array5[1], out result14) && double.TryParse(array5[2], out result15))
							{
								return new StructAngleProperties("", result9 * 0.001, result14 * 0.001, result15 * 0.001, result15 * 0.001);
							}
						}
					}
					// Handles a trailing "_L", as in "100_10_L", which gives equal legs of 0.1 and
					// thickness 0.01. This is the only designation branch that keeps the cleaned
					// text as the section title.
					if (text.EndsWith("_L", true, CultureInfo.CurrentCulture))
					{
						string[] array6 = text.Substring(0, text.Length - 2).Split("_".ToCharArray());
						if (array6.Length == 2)
						{
							double result16 = 0.0;
							double result17 = 0.0;
							if (double.TryParse(array6[0], out result16) && double.TryParse(array6[1], out result17))
							{
								return new StructAngleProperties(text, result16 * 0.001, result16 * 0.001, result17 * 0.001, result17 * 0.001);
							}
						}
					}
					if (text.StartsWith("CPTIMBER"))
					{
						array = text.Substring(3).Replace("BW", "_").Replace("DW", "_").Split("_".ToCharArray());
						if (array.Length == 4)
						{
							double num4 = double.Parse(array[0], valleBex.CurrentNumberFormat) * 0.001;
							double num5 = double.Parse(array[1], valleBex.CurrentNumberFormat) * 0.001;
							double num6 = double.Parse(array[2], valleBex.CurrentNumberFormat) * 0.001;
							double num7 = double.Parse(array[3], valleBex.CurrentNumberFormat) * 0.001;
							return new StructIProperties("", num4 + 2.0 * num7, num6, num5, num7, 0.0);
						}
					}
					// Same splitting as the branch above. Here the parts are passed in the order
					// 0, 3, 1, 2 with no fillet, and no value is added to the first.
					if (text.StartsWith("CPLATTICED"))
					{
						array = text.Substring(3).Replace("BW", "_").Replace("DW", "_").Split("_".ToCharArray());
						if (array.Length == 4)
						{
							double num8 = double.Parse(array[0], valleBex.CurrentNumberFormat) * 0.001;
							double num9 = double.Parse(array[1], valleBex.CurrentNumberFormat) * 0.001;
							double num10 = double.Parse(array[3], valleBex.CurrentNumberFormat) * 0.001;
							double num11 = double.Parse(array[2], valleBex.CurrentNumberFormat) * 0.001;
							return new StructIProperties("", num8, num10, num9, num11, 0.0);
						}
					}
					if (text.StartsWith("ASDBEAM"))
					{
						array = text.Substring(2).Replace("BW", "_").Replace("DW", "_").Split("_".ToCharArray());
						if (array.Length == 4)
						{
							double num12 = double.Parse(array[0], valleBex.CurrentNumberFormat) * 0.001;
							double num13 = double.Parse(array[1], valleBex.CurrentNumberFormat) * 0.001;
							double num14 = double.Parse(array[3], valleBex.CurrentNumberFormat) * 0.001;
							double num15 = double.Parse(array[2], valleBex.CurrentNumberFormat) * 0.001;
							return new StructIProperties("", num12, num14, num13, num15, 0.0);
						}
					}
					if (char.IsDigit(text[0]))
					{
						array = text.Split("_".ToCharArray());
						if (array.Length == 4)
						{
							return new StructIProperties("", double.Parse(array[0], valleBex.CurrentNumberFormat) * 0.001, double.Parse(array[1], valleBex.CurrentNumberFormat) * 0.001, double.Parse(array[3], valleBex.CurrentNumberFormat) * 0.001, double.Parse(array[2], valleBex.CurrentNumberFormat) * 0.001, 0.0);
						}
					}
					// Skips seven characters and reads three parts without checking how many there
					// are. Fewer than three parts, or a non-numeric part, throws. The third value
					// serves as both thicknesses.
					if (text.StartsWith("SHSR"))
					{
						array = text.Substring(7).Split("_".ToCharArray());
						double num16 = double.Parse(array[0], valleBex.CurrentNumberFormat) * 0.001;
						double num17 = double.Parse(array[1], valleBex.CurrentNumberFormat) * 0.001;
						double num18 = double.Parse(array[2], valleBex.CurrentNumberFormat) * 0.001;
						return new StructRHSProperties("", num16, num17, num18, num18);
					}
					if (text.StartsWith("SHSC"))
					{
						array = text.Substring(7).Split("_".ToCharArray());
						double num19 = double.Parse(array[0], valleBex.CurrentNumberFormat) * 0.001;
						double num20 = double.Parse(array[1], valleBex.CurrentNumberFormat) * 0.001;
						double num21 = double.Parse(array[2], valleBex.CurrentNumberFormat) * 0.001;
						return new StructRHSProperties("", num19, num20, num21, num21);
					}
					// "RHS_100_50_5" gives StructRHSProperties("", 0.1, 0.05, 0.005, 0.005).
					if (text.StartsWith("RHS_"))
					{
						array = text.Substring(4).Split("_".ToCharArray());
						double num22 = double.Parse(array[0], valleBex.CurrentNumberFormat) * 0.001;
						double num23 = double.Parse(array[1], valleBex.CurrentNumberFormat) * 0.001;
						double num24 = double.Parse(array[2], valleBex.CurrentNumberFormat) * 0.001;
						return new StructRHSProperties("", num22, num23, num24, num24);
					}
					if (text.StartsWith("CHSTUBE"))
					{
						array = text.Substring(4).Split("_".ToCharArray());
						double result10 = 0.0;
						double result11 = 0.0;
						if (array.Length > 1 && double.TryParse(array[0], NumberStyles.Any, valleBex.CurrentNumberFormat, out result10) && double.TryParse(array[1], NumberStyles.Any, valleBex.CurrentNumberFormat, out result11))
						{
							return new StructCHSProperties("", result10 * 0.001, result11 * 0.001);
						}
					}
					// Needs a digit right after "CHS" and uses NumberStyles.Any. "CHS168X5",
					// cleaned to "CHS168_5", gives StructCHSProperties("", 0.168, 0.005).
					if (text.StartsWith("CHS", true, CultureInfo.CurrentCulture) && text.Length > 3 && char.IsDigit(text[3]))
					{
						array = text.Substring(3).Split("_".ToCharArray());
						double result10 = 0.0;
						double result11 = 0.0;
						if (array.Length > 1 && double.TryParse(array[0], NumberStyles.Any, valleBex.CurrentNumberFormat, out result10) && double.TryParse(array[1], NumberStyles.Any, valleBex.CurrentNumberFormat, out result11))
						{
							return new StructCHSProperties("", result10 * 0.001, result11 * 0.001);
						}
					}
					// Three numbers separated by 'x' or '*' are passed to StructTaperProperties in
					// the order 0, 2, 1.
					if (text.StartsWith("SHSD"))
					{
						array = text.Substring(5).Split("x*".ToCharArray());
						double num25 = double.Parse(array[0], valleBex.CurrentNumberFormat) * 0.001;
						double num26 = double.Parse(array[1], valleBex.CurrentNumberFormat) * 0.001;
						double num27 = double.Parse(array[2], valleBex.CurrentNumberFormat) * 0.001;
						return new StructTaperProperties("", num25, num27, num26);
					}
					// Starting at index 2, the scan skips ahead to the first digit; text with no
					// digit there runs past the end and throws. Five parts are needed.
					// "SHS200x100x6x8x10" leaves c as '\0', so it gives StructRHSProperties("",
					// 0.2, 0.008, 0.1, 0.006). The welded box takes the fourth value minus twice
					// the sum of the fifth and second as its third argument.
					if (text.StartsWith("PPSJAW") || text.StartsWith("PPSLLD") || text.StartsWith("PPSLOC") || text.StartsWith("SHS") || text.StartsWith("SHSC"))
					{
						int num28 = 2;
						while (!char.IsDigit(text[num28]))
						{
							num28++;
						}
						array = text.Substring(num28).Split("x*".ToCharArray());
						if (array.Length == 5)
						{
							double num29 = double.Parse(array[4], valleBex.CurrentNumberFormat) * 0.001;
							double num30 = double.Parse(array[1], valleBex.CurrentNumberFormat) * 0.001;
							double num31 = double.Parse(array[3], valleBex.CurrentNumberFormat) * 0.001;
							if (c == '\0')
							{
								return new StructRHSProperties("", double.Parse(array[0], valleBex.CurrentNumberFormat) * 0.001, num31, num30, double.Parse(array[2], valleBex.CurrentNumberFormat) * 0.001);
							}
							return new StructWeldedBox("", double.Parse(array[0], valleBex.CurrentNumberFormat) * 0.001, num31, num31 - 2.0 * (num29 + num30), num30, double.Parse(array[2], valleBex.CurrentNumberFormat) * 0.001);
						}
					}
					// Cutting three characters leaves a trailing '_', so "150_75_PFC" splits into
					// ["150", "75", ""]. That gives StructCHSProperties("", 0.15, 0.075). Parse
					// errors are caught and the text moves on.
					if (text.EndsWith("_PFC"))
					{
						array = text.Substring(0, text.Length - 3).Split("_".ToCharArray());
						if (array.Length > 1)
						{
							try
							{
								double result18 = double.Parse(array[0], valleBex.CurrentNumberFormat);
								double result19 = double.Parse(array[1], valleBex.CurrentNumberFormat);
								return new StructCHSProperties("", result18 * 0.001, result19 * 0.001);
							}
							catch (Exception)
							{
							}
						}
					}
				}

				// Retries with each "To_" turned into "_". Every retry makes the text two
				// characters shorter per match, so the recursion stops once no "To_" is left.
				string text2 = text.Replace("To_", "_");
				if (string.Compare(text2, text, ignoreCase: true) != 0)
				{
					return StructBaseProperties.Parse(text2);
				}

				return null;
			}
			else
			{
				// The unit checks run in order and the last match wins. "MM" also contains "M", so
				// 1.0 is overwritten by 0.001. A token with none of the four letters, such as
				// "RECT", keeps the millimetre default.
				if (array[1].IndexOf("M", StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
					unitScale = 1.0;
				}
				if (array[1].IndexOf("MM", StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
					unitScale = 0.001;
				}
				if (array[1].IndexOf("IN", StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
					unitScale = 0.0254;
				}
				if (array[1].IndexOf("FT", StringComparison.CurrentCultureIgnoreCase) >= 0)
				{
					unitScale = 0.30479999999999996;
				}
				// Only the first piece of the second token, split on space, '-', '/', '.', '_' or
				// ',', is used as the shape name for CreateFromShape.
				string[] array7 = array[1].Split(" -/._,".ToCharArray());
				string text3 = array7[0];
				// With exactly one ':' the section is tapered. For "CENTROID RECT 200 100 : 300
				// 100", the start shape reads 200 and 100 from the full token list. The end list
				// is rebuilt as [CENTROID, RECT, 300, 100], so the end shape reads 300 and 100,
				// each times unitScale.
				if (string.Compare("CENTROID", array[0], ignoreCase: true) == 0)
				{
					string[] array8 = text.Split(new char[1]
					{
						':'
					});
					if (array8.Length == 2)
					{
						string[] array9 = array8[1].Trim(new char[1]
						{
							' '
						}).Split(" ".ToCharArray());
						string[] array10 = new string[array9.Length + 2];
						int num32 = 0;
						array10[num32++] = "CENTROID";
						array10[num32++] = text3;
						string[] array11 = array9;
						foreach (string text4 in array11)
						{
							array10[num32++] = text4;
						}
						return new StructNonPrismaticProperties(StructBaseProperties.CreateFromShape(text3, array, unitScale), StructBaseProperties.CreateFromShape(text3, array10, unitScale));
					}
					return StructBaseProperties.CreateFromShape(text3, array, unitScale);
				}
				// "USER" passes the whole cleaned text and the unit scale on to
				// StructGeomProperties.Parse.
				if (string.Compare("USER", array[0], ignoreCase: true) == 0)
				{
					return StructGeomProperties.Parse(text, unitScale);
				}
				string text5 = text.Replace("To_", "_");
				if (string.Compare(text5, text, ignoreCase: true) != 0)
				{
					return StructBaseProperties.Parse(text5);
				}
				// Last retry, with "/-" removed. If that leaves the text unchanged, the result is
				// null.
				text5 = text.Replace("/-", "");
				if (string.Compare(text5, text, ignoreCase: true) != 0)
				{
					return StructBaseProperties.Parse(text5);
				}
				return null;
			}
		}

		/// <summary>
		/// ps[0] is the keyword and ps[1] the shape; values start at ps[2] and are multiplied by
		/// scale. Missing or non-numeric values throw. "LIP", "OBLIQUE" and any shape not listed
		/// give null.
		/// </summary>
		private static StructBaseProperties CreateFromShape(string shape, string[] ps, double scale)
		{
			if (string.Compare(shape, "RECT", ignoreCase: true) == 0)
			{
				return new StructRectProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "RHS", ignoreCase: true) == 0)
			{
				return new StructRHSProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[5], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "BOX", ignoreCase: true) == 0)
			{
				return new StructWeldedBox("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[5], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[6], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "CC", ignoreCase: true) == 0)
			{
				return new StructCircProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "CHS", ignoreCase: true) == 0)
			{
				return new StructCHSProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "I", ignoreCase: true) == 0)
			{
				return new StructIProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[5], valleBex.CurrentNumberFormat) * scale, 0.0);
			}
			if (string.Compare(shape, "LIP", ignoreCase: true) == 0)
			{
				return null;
			}
			// The value at index 4 is passed twice, filling both of those constructor arguments.
			if (string.Compare(shape, "TTEE", ignoreCase: true) == 0)
			{
				return new StructTapTeeProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[5], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "PFC", ignoreCase: true) == 0)
			{
				return new StructChannelProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[5], valleBex.CurrentNumberFormat) * scale);
			}
			// The first and third values are doubled before use, so "CPIM" values of 100 and 5 in
			// mm become 0.2 and 0.01.
			if (string.Compare(shape, "CPIM", ignoreCase: true) == 0)
			{
				return new StructIProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale * 2.0, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale * 2.0, double.Parse(ps[5], valleBex.CurrentNumberFormat) * scale, 0.0);
			}
			if (string.Compare(shape, "EA", ignoreCase: true) == 0)
			{
				return new StructAngleProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[5], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "OBLIQUE", ignoreCase: true) == 0)
			{
				return null;
			}
			if (string.Compare(shape, "UA", ignoreCase: true) == 0)
			{
				return new StructAngleProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[5], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "USER", ignoreCase: true) == 0)
			{
				return new StructTaperProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "CIRCLE HOLLOW", ignoreCase: true) == 0)
			{
				// The integer at index 4 chooses the type: 1 gives StructDiamProperties, and any
				// other integer gives StructEllipseProperties. A non-integer there throws.
				if (int.Parse(ps[4]) == 1)
				{
					return new StructDiamProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale);
				}
				return new StructEllipseProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale);
			}
			// The value at index 5 fills two neighbouring arguments. The unsymmetric form below
			// reads all seven values from separate positions.
			if (string.Compare(shape, "NON UNIFORM I SHAPE", ignoreCase: true) == 0)
			{
				return new StructTapIProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[5], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[5], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[6], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[7], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "NON UNIFORM TEE SECTION", ignoreCase: true) == 0)
			{
				return new StructTapTeeProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[5], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[6], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "NON UNIFORM L SECTION", ignoreCase: true) == 0)
			{
				return new StructTapAngProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[5], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[6], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "NON UNIFORM UNSYMMETRIC I SECTION", ignoreCase: true) == 0)
			{
				return new StructTapIProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[4], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[5], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[6], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[7], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[8], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "ROUNDED RECT", ignoreCase: true) == 0)
			{
				return new StructRectCircProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale);
			}
			if (string.Compare(shape, "ELLIPSE HOLLOW", ignoreCase: true) == 0)
			{
				return new StructEllipseProperties("", double.Parse(ps[2], valleBex.CurrentNumberFormat) * scale, double.Parse(ps[3], valleBex.CurrentNumberFormat) * scale);
			}
			return null;
		}

		public override string ToString()
		{
			return mName;
		}

		/// <summary>
		/// Copies this object through the copy constructor of the first listed type it matches. An
		/// is-check also matches classes derived from the tested type, so if listed types inherit
		/// from one another, the earlier entry decides. A type not in the list, including plain
		/// StructBaseProperties, gives null.
		/// </summary>
		internal StructBaseProperties CloneAsSubtype()
		{
			StructBaseProperties result = null;
			if (this is StructAngleProperties)
			{
				result = new StructAngleProperties((StructAngleProperties)this);
			}
			else if (this is StructChannelProperties)
			{
				result = new StructChannelProperties((StructChannelProperties)this);
			}
			else if (this is StructCHSProperties)
			{
				result = new StructCHSProperties((StructCHSProperties)this);
			}
			else if (this is StructCircProperties)
			{
				result = new StructCircProperties((StructCircProperties)this);
			}
			else if (this is StructCProperties)
			{
				result = new StructCProperties((StructCProperties)this);
			}
			else if (this is StructDiamProperties)
			{
				result = new StructDiamProperties((StructDiamProperties)this);
			}
			else if (this is StructEllipseProperties)
			{
				result = new StructEllipseProperties((StructEllipseProperties)this);
			}
			else if (this is StructINUFlange)
			{
				result = new StructINUFlange((StructINUFlange)this);
			}
			else if (this is StructIProperties)
			{
				result = new StructIProperties((StructIProperties)this);
			}
			else if (this is StructRectCircProperties)
			{
				result = new StructRectCircProperties((StructRectCircProperties)this);
			}
			else if (this is StructRectProperties)
			{
				result = new StructRectProperties((StructRectProperties)this);
			}
			else if (this is StructRHSProperties)
			{
				result = new StructRHSProperties((StructRHSProperties)this);
			}
			else if (this is StructTapAngProperties)
			{
				result = new StructTapAngProperties((StructTapAngProperties)this);
			}
			else if (this is StructTaperProperties)
			{
				result = new StructTaperProperties((StructTaperProperties)this);
			}
			else if (this is StructTapIProperties)
			{
				result = new StructTapIProperties((StructTapIProperties)this);
			}
			else if (this is StructTapTeeProperties)
			{
				result = new StructTapTeeProperties((StructTapTeeProperties)this);
			}
			else if (this is StructUserCurveProperties)
			{
				result = new StructUserCurveProperties((StructUserCurveProperties)this);
			}
			else if (this is StructGeoPerim)
			{
				result = new StructGeoPerim((StructGeoPerim)this);
			}
			else if (this is StructGeoPolyline)
			{
				result = new StructGeoPolyline((StructGeoPolyline)this);
			}
			else if (this is StructZProperties)
			{
				result = new StructZProperties((StructZProperties)this);
			}
			return result;
		}

		/// <summary>
		/// Copies only the six values that ApplyStructuralProperties exports. Geometry, moduli,
		/// radii of gyration and the catalogue fields are left as they were.
		/// </summary>
		internal void CopySectionProperties(StructBaseProperties old)
		{
			CrossSectionArea = old.CrossSectionArea;
			MomentOfInertiaY = old.MomentOfInertiaY;
			MomentOfInertiaZ = old.MomentOfInertiaZ;
			TorsionalConstant = old.TorsionalConstant;
			Asy = old.Asy;
			Asz = old.Asz;
		}

		/// <summary>
		/// The base versions of these virtual members return null or do nothing; shapes that
		/// support them override them.
		/// </summary>
		public virtual StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
		{
			return null;
		}

		public virtual StructBaseProperties extrapSect2d(double scale)
		{
			return null;
		}

		public virtual StructBaseProperties scale(double scale)
		{
			return null;
		}

		internal virtual SectionBuffer GetProfileData()
		{
			return null;
		}

		public virtual void computeAttributes()
		{
		}

		/// <summary>
		/// Returns false when there is no geometry yet. Unlike Face, it does not try to build it
		/// first.
		/// </summary>
		public bool Rotate(double radAng, bool setVectors, bool forceSecCentroid, double tol)
		{
			if (mGeom != null)
			{
				mGeom.RotateSection(radAng, setVectors, forceSecCentroid, tol);
				return true;
			}
			return false;
		}

		public bool Transform(Transform xform)
		{
			if (mGeom != null)
			{
				mGeom.ApplyTransform(xform);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Works on the existing geometry only. It does not build it and does not apply the CAD
		/// scale that Face applies.
		/// </summary>
		public Brep GetBrepSect(IfcCardinalPointReference ip, bool fillets)
		{
			if (mGeom == null)
			{
				return null;
			}
			return mGeom.GetBrepSect(ip, fillets);
		}

		public Brep GetBrep(IfcCardinalPointReference ip, bool cap, bool fillets)
		{
			if (mGeom == null)
			{
				return null;
			}
			return mGeom.GetBrep(ip, cap, fillets);
		}

		public Mesh getMesh(IfcCardinalPointReference ip, bool cap, bool fillets)
		{
			if (mGeom == null)
			{
				return null;
			}
			return mGeom.GetMesh(ip, cap, fillets);
		}

		/// <summary>
		/// Returns null when there is no geometry and does not try to build it.
		/// </summary>
		public List<Curve> getProfileCurvesSI(IfcCardinalPointReference ip, bool fillets)
		{
			if (mGeom != null)
			{
				return mGeom.getProfileCurves(ip, fillets);
			}
			return null;
		}

		/// <summary>
		/// Builds the geometry with a fixed tolerance of 0.001 (lowered to 0.0001 by genGeomXSect)
		/// and returns the curve without the CAD scale.
		/// </summary>
		public Curve getOuterProfileCurveSI(IfcCardinalPointReference ip, bool fillets)
		{
			if (mGeom == null)
			{
				genGeomXSect(false, 0.001);
			}
			if (mGeom != null)
			{
				return mGeom.GetOuterProfileCurve(ip, fillets);
			}
			return null;
		}

		internal virtual SectionBuffer GetSectionGeometry()
		{
			return null;
		}

		internal virtual bool TryTransform(Transform xform, double tol)
		{
			return false;
		}

		internal virtual bool isEqual(StructBaseProperties other, double tol)
		{
			return false;
		}

		/// <summary>
		/// Caps the tolerance at 0.0001. A tol of 0.01 becomes 0.0001, while 0.00001 passes through
		/// unchanged.
		/// </summary>
		public void genGeomXSect(bool forceSecCentroid, double tol)
		{
			genGeomXSectWorker(forceSecCentroid, Math.Min(0.0001, tol));
		}

		protected virtual void genGeomXSectWorker(bool forceSecCentroid, double tol)
		{
		}

		/// <summary>
		/// Reads mGeom directly without building it, so calling this before the geometry exists
		/// throws.
		/// </summary>
		public virtual double getWidth()
		{
			return mGeom.GetExtentY();
		}

		public virtual double getDepth()
		{
			return mGeom.GetExtentZ();
		}

		/// <summary>
		/// The base version reports that there are no fillet meshes and leaves all four references
		/// unchanged.
		/// </summary>
		internal virtual bool ComputeFilletMeshes(double factor, ref Mesh first, ref Mesh second, ref Mesh third, ref Mesh fourth)
		{
			return false;
		}

		/// <summary>
		/// The four fillet meshes come from the virtual ComputeFilletMeshes with factor 1.0, and
		/// stay null for shapes that do not override it. The GeomXsect is named after mName and
		/// built from the given curves; this method does not assign it to mGeom.
		/// </summary>
		protected internal GeomXsect calcXSectFromCurve(List<Curve> curves, List<Curve> noFillets, bool forceSecCentroid, double tol)
		{
			Mesh mesh1 = null;
			Mesh mesh2 = null;
			Mesh mesh3 = null;
			Mesh mesh4 = null;
			ComputeFilletMeshes(1.0, ref mesh1, ref mesh2, ref mesh3, ref mesh4);
			GeomXsect geomXsect = new GeomXsect(mName, mesh1, mesh2, mesh3, mesh4);
			geomXsect.BuildSection(curves, noFillets, forceSecCentroid, tol);
			return geomXsect;
		}

		/// <summary>
		/// Maps IFC profile types to section subtypes. In the IFC schema, the hollow circle, hollow
		/// rectangle and rounded rectangle profiles are subtypes of the circle and rectangle
		/// profiles, so they are tested first. Unknown types fall back to values read from a
		/// property set.
		/// </summary>
		internal static StructBaseProperties CreateFromProfileDef(IfcProfileDef tgtPrf)
		{
			// ModelContext.ScaleSI turns the profile's length units into metres; scaleSI defaults to
			// 1 when there is no context. Every dimension below is multiplied by it.
			double scaleSI = ((tgtPrf.ModelContext != null) ? tgtPrf.ModelContext.ScaleSI : 1.0);
			if (tgtPrf.ModelContext != null)
			{
				_ = tgtPrf.ModelContext.Tolerance;
			}
			string name = tgtPrf.Name;
			if (tgtPrf is IfcCircleHollowProfileDef)
			{
				IfcCircleHollowProfileDef ifcCircleHollowProfileDef = (IfcCircleHollowProfileDef)tgtPrf;
				// IFC stores a radius, so it is doubled. A radius of 84 with scaleSI 0.001 gives a
				// diameter of 0.168.
				return new StructCHSProperties(name, ifcCircleHollowProfileDef.mRadius * 2.0 * scaleSI, ifcCircleHollowProfileDef.mWallThickness * scaleSI);
			}
			if (tgtPrf is IfcCircleProfileDef)
			{
				IfcCircleProfileDef ifcCircleProfileDef = (IfcCircleProfileDef)tgtPrf;
				return new StructCircProperties(name, ifcCircleProfileDef.mRadius * 2.0 * scaleSI);
			}
			if (tgtPrf is IfcCShapeProfileDef)
			{
				IfcCShapeProfileDef ifcCShapeProfileDef = (IfcCShapeProfileDef)tgtPrf;
				return new StructCProperties(name, ifcCShapeProfileDef.Depth * scaleSI, ifcCShapeProfileDef.Width * scaleSI, ifcCShapeProfileDef.Girth * scaleSI, ifcCShapeProfileDef.WallThickness * scaleSI, ifcCShapeProfileDef.InternalFilletRadius * scaleSI);
			}
			if (tgtPrf is IfcEllipseProfileDef)
			{
				IfcEllipseProfileDef ifcEllipseProfileDef = (IfcEllipseProfileDef)tgtPrf;
				return new StructEllipseProperties(name, ifcEllipseProfileDef.mSemiAxis1 * scaleSI, ifcEllipseProfileDef.mSemiAxis2 * scaleSI);
			}
			if (tgtPrf is IfcAsymmetricIShapeProfileDef)
			{
				IfcAsymmetricIShapeProfileDef ifcAsymmetricIShapeProfileDef = (IfcAsymmetricIShapeProfileDef)tgtPrf;
				// If the top flange width or thickness is NaN, the bottom flange value is used in
				// its place, giving a symmetric section.
				StructAsymmetricIProperties structAsymmetricIProperties = new StructAsymmetricIProperties(name, ifcAsymmetricIShapeProfileDef.mOverallDepth * scaleSI, (double.IsNaN(ifcAsymmetricIShapeProfileDef.mTopFlangeWidth) ? ifcAsymmetricIShapeProfileDef.mBottomFlangeWidth : ifcAsymmetricIShapeProfileDef.mTopFlangeWidth) * scaleSI, ifcAsymmetricIShapeProfileDef.mBottomFlangeWidth * scaleSI, ifcAsymmetricIShapeProfileDef.mWebThickness * scaleSI, (double.IsNaN(ifcAsymmetricIShapeProfileDef.mTopFlangeThickness) ? ifcAsymmetricIShapeProfileDef.mBottomFlangeThickness : ifcAsymmetricIShapeProfileDef.mTopFlangeThickness) * scaleSI, ifcAsymmetricIShapeProfileDef.mBottomFlangeThickness * scaleSI);
				if (!double.IsNaN(ifcAsymmetricIShapeProfileDef.BottomFlangeEdgeRadius))
				{
					structAsymmetricIProperties.SpareValue = ifcAsymmetricIShapeProfileDef.BottomFlangeEdgeRadius;
				}
				return structAsymmetricIProperties;
			}
			if (tgtPrf is IfcIShapeProfileDef)
			{
				IfcIShapeProfileDef ifcIShapeProfileDef = (IfcIShapeProfileDef)tgtPrf;
				return new StructIProperties(name, ifcIShapeProfileDef.mOverallDepth * scaleSI, ifcIShapeProfileDef.mOverallWidth * scaleSI, ifcIShapeProfileDef.mWebThickness * scaleSI, ifcIShapeProfileDef.mFlangeThickness * scaleSI, ifcIShapeProfileDef.mFilletRadius * scaleSI);
			}
			if (tgtPrf is IfcLShapeProfileDef)
			{
				IfcLShapeProfileDef ifcLShapeProfileDef = (IfcLShapeProfileDef)tgtPrf;
				return new StructAngleProperties(name, ifcLShapeProfileDef.mDepth * scaleSI, ifcLShapeProfileDef.mWidth * scaleSI, ifcLShapeProfileDef.mThickness * scaleSI, ifcLShapeProfileDef.mThickness * scaleSI)
				{
					FilletRadiusValue = ifcLShapeProfileDef.mFilletRadius * scaleSI,
					EdgeRadiusValue = ifcLShapeProfileDef.mEdgeRadius * scaleSI
				};
			}
			if (tgtPrf is IfcRectangleHollowProfileDef)
			{
				IfcRectangleHollowProfileDef ifcRectangleHollowProfileDef = (IfcRectangleHollowProfileDef)tgtPrf;
				return new StructRHSProperties(name, ifcRectangleHollowProfileDef.mYDim * scaleSI, ifcRectangleHollowProfileDef.mXDim * scaleSI, ifcRectangleHollowProfileDef.mWallThickness * scaleSI, ifcRectangleHollowProfileDef.mWallThickness * scaleSI, ifcRectangleHollowProfileDef.mOuterFilletRadius * scaleSI, ifcRectangleHollowProfileDef.mInnerFilletRadius * scaleSI);
			}
			if (tgtPrf is IfcRoundedRectangleProfileDef)
			{
				IfcRoundedRectangleProfileDef ifcRoundedRectangleProfileDef = (IfcRoundedRectangleProfileDef)tgtPrf;
				return new StructRectCircProperties(name, ifcRoundedRectangleProfileDef.mYDim * scaleSI, ifcRoundedRectangleProfileDef.mXDim * scaleSI, ifcRoundedRectangleProfileDef.mRoundingRadius * scaleSI);
			}
			if (tgtPrf is IfcRectangleProfileDef)
			{
				IfcRectangleProfileDef ifcRectangleProfileDef = (IfcRectangleProfileDef)tgtPrf;
				return new StructRectProperties(name, ifcRectangleProfileDef.mYDim * scaleSI, ifcRectangleProfileDef.mXDim * scaleSI);
			}
			if (tgtPrf is IfcTrapeziumProfileDef)
			{
				IfcTrapeziumProfileDef ifcTrapeziumProfileDef = (IfcTrapeziumProfileDef)tgtPrf;
				return new StructTaperProperties(name, ifcTrapeziumProfileDef.mYDim * scaleSI, ifcTrapeziumProfileDef.mTopXDim * scaleSI, ifcTrapeziumProfileDef.mBottomXDim * scaleSI);
			}
			if (tgtPrf is IfcTShapeProfileDef)
			{
				IfcTShapeProfileDef ifcTShapeProfileDef = (IfcTShapeProfileDef)tgtPrf;
				return new StructTapTeeProperties(name, ifcTShapeProfileDef.mDepth * scaleSI, ifcTShapeProfileDef.mFlangeWidth * scaleSI, ifcTShapeProfileDef.mWebThickness * scaleSI, ifcTShapeProfileDef.mWebThickness * scaleSI, ifcTShapeProfileDef.mFlangeThickness * scaleSI);
			}
			if (tgtPrf is IfcUShapeProfileDef)
			{
				IfcUShapeProfileDef ifcUShapeProfileDef = (IfcUShapeProfileDef)tgtPrf;
				return new StructChannelProperties(name, ifcUShapeProfileDef.mDepth * scaleSI, ifcUShapeProfileDef.mFlangeWidth * scaleSI, ifcUShapeProfileDef.mWebThickness * scaleSI, ifcUShapeProfileDef.mFlangeThickness * scaleSI, ifcUShapeProfileDef.mFilletRadius * scaleSI, ifcUShapeProfileDef.mEdgeRadius * scaleSI);
			}
			if (tgtPrf is IfcZShapeProfileDef)
			{
				IfcZShapeProfileDef ifcZShapeProfileDef = (IfcZShapeProfileDef)tgtPrf;
				// The width argument is twice the flange width less half the web. A flange width
				// of 60 and a web of 6 give 2*(60-3) = 114 before scaleSI.
				return new StructZProperties(name, ifcZShapeProfileDef.mDepth * scaleSI, 2.0 * (ifcZShapeProfileDef.mFlangeWidth - ifcZShapeProfileDef.mWebThickness / 2.0) * scaleSI, ifcZShapeProfileDef.mWebThickness * scaleSI, ifcZShapeProfileDef.mFlangeThickness * scaleSI, ifcZShapeProfileDef.mFilletRadius * scaleSI, ifcZShapeProfileDef.mEdgeRadius * scaleSI);
			}
			if (tgtPrf is IfcDerivedProfileDef)
			{
				IfcDerivedProfileDef ifcDerivedProfileDef = (IfcDerivedProfileDef)tgtPrf;
				// Builds the parent profile first, so nested derived profiles resolve recursively.
				// The outer operator's transform then replaces the parent's SectionTransform.
				StructBaseProperties structBaseProperties = StructBaseProperties.CreateFromProfileDef(ifcDerivedProfileDef.ParentProfile);
				structBaseProperties.SectionTransform = ifcDerivedProfileDef.Operator.Transform();
				return structBaseProperties;
			}
			double area = 0.0;
			double ixx = 0.0;
			double iyy = 0.0;
			double jxx = 0.0;
			bool hasPropertySet = false;
			// Only a property set named exactly "GGIP_Properties" (case-sensitive compare) is
			// read. A property with an unexpected value type is skipped, and the value it names
			// keeps its default of 0.
			foreach (IfcProfileProperties profileProperties in tgtPrf.mHasProperties)
			{
				if (string.Compare(profileProperties.Name, "GGIP_Properties") != 0)
				{
					continue;
				}
				hasPropertySet = true;
				foreach (IfcProperty value in profileProperties.Properties.Values)
				{
					if (!(value is IfcPropertySingleValue ifcPropertySingleValue))
					{
						continue;
					}
					if (string.Compare(ifcPropertySingleValue.Name, "A") == 0)
					{
						if (ifcPropertySingleValue.NominalValue is IfcAreaMeasure ifcAreaMeasure)
						{
							area = ifcAreaMeasure.Measure;
						}
					}
					else if (string.Compare(ifcPropertySingleValue.Name, "Ixx") == 0)
					{
						if (ifcPropertySingleValue.NominalValue is IfcMomentOfInertiaMeasure ifcMomentOfInertiaMeasure)
						{
							ixx = ifcMomentOfInertiaMeasure.Measure;
						}
					}
					else if (string.Compare(ifcPropertySingleValue.Name, "Iyy") == 0)
					{
						if (ifcPropertySingleValue.NominalValue is IfcMomentOfInertiaMeasure ifcMomentOfInertiaMeasure2)
						{
							iyy = ifcMomentOfInertiaMeasure2.Measure;
						}
					}
					else if (string.Compare(ifcPropertySingleValue.Name, "Jxx") == 0)
					{
						if (ifcPropertySingleValue.NominalValue is IfcMomentOfInertiaMeasure ifcMomentOfInertiaMeasure3)
						{
							jxx = ifcMomentOfInertiaMeasure3.Measure;
						}
					}
					else if (string.Compare(ifcPropertySingleValue.Name, "Weight") == 0 && ifcPropertySingleValue.NominalValue is IfcMassPerLengthMeasure ifcMassPerLengthMeasure)
					{
						double measure = ifcMassPerLengthMeasure.Measure;
					}
				}
			}
			// Area is set to 1.0 only when no such property set is present. If the set exists
			// without "A", the area stays 0.
			if (!hasPropertySet)
			{
				area = 1.0;
			}
			return new StructBaseProperties(name, area, ixx, iyy, jxx, 0.0, 0.0);
		}

		/// <summary>
		/// Exports with an empty name. The property ids are collected into a new list that is not
		/// returned.
		/// </summary>
		public IfcProfileDef GetIFC(DatabaseIfc db, double scale)
		{
			return CreateProfileDef(db, "", scale, new List<int>());
		}

		/// <summary>
		/// For an IFC2x3 database the base version returns null. Otherwise it creates a generic
		/// IfcProfileDef and attaches the structural values to it.
		/// </summary>
		internal virtual IfcProfileDef CreateProfileDef(DatabaseIfc db, string name, double scale, List<int> propertyIds)
		{
			if (db != null && db.Release == ReleaseVersion.IFC2x3)
			{
				return null;
			}
			return ApplyStructuralProperties(new IfcProfileDef(db, name), scale, propertyIds);
		}

		internal IfcProfileDef ApplyStructuralProperties(IfcProfileDef profile, double scale, List<int> propertyIds)
		{
			// Nothing is attached unless the area is positive. An IFC4 or later context gets a
			// Pset_ProfileMechanical; other releases, or a profile with no ModelContext, get an
			// IfcStructuralProfileProperties. Either way its StepId is added to propertyIds.
			if (CrossSectionArea > 0.0)
			{
				if (profile.ModelContext != null && profile.ModelContext.Release >= ReleaseVersion.IFC4)
				{
					propertyIds.Add(new Pset_ProfileMechanical(profile)
					{
						CrossSectionArea = CrossSectionArea,
						MomentOfInertiaY = MomentOfInertiaY,
						MomentOfInertiaZ = MomentOfInertiaZ,
						TorsionalConstantX = TorsionalConstant,
						ShearAreaY = Asy,
						ShearAreaZ = Asz
					}.StepId);
				}
				else
				{
					propertyIds.Add(new IfcStructuralProfileProperties(profile)
					{
						CrossSectionArea = CrossSectionArea,
						MomentOfInertiaY = MomentOfInertiaY,
						MomentOfInertiaZ = MomentOfInertiaZ,
						TorsionalConstantX = TorsionalConstant,
						ShearDeformationAreaY = Asy,
						ShearDeformationAreaZ = Asz
					}.StepId);
				}
			}
			return profile;
		}
	}
}
