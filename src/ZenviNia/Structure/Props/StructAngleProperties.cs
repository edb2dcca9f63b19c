/*
 * Defines cross-section property classes for back-to-back double channels, lipped C sections and
 * angles. Each class can rescale or interpolate its dimensions, describe itself as text and export
 * an IFC profile definition. Throughout, ShearCentreY carries the section depth and ShearCentreZ
 * the width. Outlines are drawn in the x = 0 plane, centred on the origin, with depth along z and
 * width along y. The C and angle classes build a filleted and an unfilleted outline and hand both
 * to calcXSectFromCurve, storing the result in mGeom. IFC export creates entities in the given
 * DatabaseIfc and appends the StepId of each entity it creates to the caller's profiles list.
 */
using Rhino.Geometry;
using System;
using System.Linq;
using System.Collections.Generic;
using ZenviNia.Ifc;

namespace ZenviNia.Structure.Props
{
	/// <summary>
	/// Two identical channels placed back to back, with the channel dimensions held in the
	/// inherited fields.
	/// </summary>
	public class StructChannelDoubleProperties : StructChannelProperties
	{
		/// <summary>
		/// Clear gap between the two channels, in the same units as the other dimensions. scale()
		/// multiplies it, but both extrapSect2d overloads copy it unchanged.
		/// </summary>
		internal double Spacing;
		public StructChannelDoubleProperties() : base() { }
		public StructChannelDoubleProperties(string name, double depth, double width, double webThick, double flangeThick, double rootRadius, double toeRadius, double spacing) : 
			base(name, depth, width, webThick, flangeThick, rootRadius, toeRadius) { Spacing = spacing; }
		public StructChannelDoubleProperties(StructChannelDoubleProperties p) : base(p) { Spacing = p.Spacing; }
		/// <summary>
		/// Reads dims in the fixed order depth, width, web, flange, root fillet, toe fillet,
		/// spacing, so the array needs at least seven entries or indexing throws.
		/// </summary>
		public StructChannelDoubleProperties(string name, double[] dims)
		{
			mName = name;
			ShearCentreY = dims[0];
			ShearCentreZ = dims[1];
			webThickness = dims[2];
			flangeThickness = dims[3];
			RootFillet = dims[4];
			ToeFillet = dims[5];
			Spacing = dims[6];
		}
		/// <summary>
		/// Interpolates depth and width linearly toward sect2: scale 0 gives this section's sizes
		/// and 1 gives sect2's, so depths 200 and 300 at scale 0.25 give 225. Thicknesses, fillets
		/// and spacing come from this section. sect2 must be the same type or the cast throws.
		/// </summary>
		public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
		{
			StructChannelDoubleProperties prop2 = (StructChannelDoubleProperties)sect2;
			double d = ShearCentreY, f = ShearCentreZ;
			d += (prop2.ShearCentreY - ShearCentreY) * scale;
			f += (prop2.ShearCentreZ - ShearCentreZ) * scale;
			return new StructChannelDoubleProperties("", d, f, WebThickness, FlangeThickness, RootFillet, ToeFillet, Spacing);
		}
		/// <summary>
		/// Multiplies only depth and width and keeps thicknesses, fillets and spacing, unlike
		/// scale() below, which multiplies every dimension.
		/// </summary>
		public override StructBaseProperties extrapSect2d(double scale) { return new StructChannelDoubleProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickness, FlangeThickness, RootFillet, ToeFillet, Spacing); }
		public override StructBaseProperties scale(double scale) { return new StructChannelDoubleProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickness * scale, FlangeThickness * scale, RootFillet * scale, ToeFillet * scale, Spacing * scale); }
		/// <summary>
		/// Catalogue sections show their name; others list depth, width, web and flange in
		/// valleBex.CurrentNumberFormat.
		/// </summary>
		public override string ToString() { return mIsCatalogue ? mName : " Depth:" + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + ", Width:" + ShearCentreZ.ToString(valleBex.CurrentNumberFormat) + ", Web:" + WebThickness.ToString(valleBex.CurrentNumberFormat) + ", Flange:" + FlangeThickness.ToString(valleBex.CurrentNumberFormat); }
		internal override IfcProfileDef CreateProfileDef(DatabaseIfc db, string name, double scale, List<int> profiles)
		{
			// An IFC U profile is positioned at the centre of its bounding box, so an offset of
			// half of spacing plus width leaves a gap of Spacing after mirroring. For example,
			// width 100 and spacing 10 put the centre at 55, so one channel spans 5 to 105 and its
			// mirror spans -105 to -5.
			IfcCartesianPoint pt = new IfcCartesianPoint(db, (Spacing + ShearCentreZ) / 2 * scale, 0);
			profiles.Add(pt.StepId);
			IfcAxis2Placement2D plc = new IfcAxis2Placement2D(pt);
			profiles.Add(plc.StepId);
			IfcUShapeProfileDef ush = new IfcUShapeProfileDef(db, "Middle", ShearCentreY * scale, ShearCentreZ * scale, WebThickness * scale, FlangeThickness * scale);
			ush.FilletRadius = RootFillet * scale;
			ush.EdgeRadius = ToeFillet * scale;
			ush.Position = plc;
			profiles.Add(ush.StepId);
			// The mirror reuses the placed U profile, so the copy lands on the other side of the y
			// axis. The list receives the point, placement, U, mirror and composite ids in that
			// order.
			IfcMirroredProfileDef profl = new IfcMirroredProfileDef(ush, "Left");
			profiles.Add(profl.StepId);
			IfcCompositeProfileDef prof = new IfcCompositeProfileDef(name, ush, profl);
			profiles.Add(prof.StepId);
			return prof;
		}
	}
	/// <summary>
	/// Lipped C section with a single wall thickness. Girth is measured from the outer flange face
	/// to the lip tip, as used in getCurve.
	/// </summary>
	public class StructCProperties : StructChannelProperties
	{
		internal double Girth;
		public StructCProperties(StructCProperties p) : base(p) { Girth = p.Girth; RootFillet = p.RootFillet; }
		/// <summary>
		/// thick is passed as both web and flange thickness. A NaN rootRadius leaves RootFillet as
		/// the base constructor set it.
		/// </summary>
		public StructCProperties(string name, double depth, double width, double girth, double thick, double rootRadius) : base(name, depth, width, thick, thick)
		{
			ShearCentreY = depth;
			ShearCentreZ = width;
			Girth = girth;
			if (!double.IsNaN(rootRadius))
				RootFillet = rootRadius;
		}
		/// <summary>
		/// Interpolates depth, width and girth as the channel overload does; wall thickness and
		/// RootFillet come from this section.
		/// </summary>
		public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
		{
			StructCProperties prop2 = (StructCProperties)sect2;
			double d = ShearCentreY, f = ShearCentreZ, g = Girth;
			d += (prop2.ShearCentreY - ShearCentreY) * scale;
			f += (prop2.ShearCentreZ - ShearCentreZ) * scale;
			g += (prop2.Girth - Girth) * scale;
			return new StructCProperties("", d, f, g, webThickness, RootFillet);
		}
		/// <summary>
		/// Depth, width, girth and thickness are multiplied but RootFillet is not; scale() below
		/// does the same.
		/// </summary>
		public override StructBaseProperties extrapSect2d(double scale) { return new StructCProperties("", ShearCentreY * scale, ShearCentreZ * scale, Girth * scale, webThickness * scale, RootFillet); }
		public override StructBaseProperties scale(double scale) { return new StructCProperties("", ShearCentreY * scale, ShearCentreZ * scale, Girth * scale, webThickness * scale, RootFillet); }
		protected override Curve getCurve(bool fillets)
		{
			// Lips shorter than the wall thickness fall back to the plain channel outline from the
			// base class.
			if (Girth < webThickness)
				return base.getCurve(fillets);
			// For depth 200, width 75, girth 20 and thickness 2: y = 37.5, z = 100, lip = 80, iy =
			// 35.5 and iz = 98.
			double y = ShearCentreZ / 2, z = ShearCentreY / 2;
			double lip = z - Girth, iy = y - webThickness, iz = z - webThickness;
			Curve cv;
			// Rounds the four outer and four inner corners where web meets flange and flange meets
			// lip, while lip tips stay square. ro is the inner radius plus the wall thickness, so
			// inner and outer arcs share centres. Each arc is fixed by three points, the middle
			// one set in from the corner by the fraction t of its radius.
			if (RootFillet > 0 & fillets)
			{
				double ro = RootFillet + webThickness;
				double t = 1 - MathConstants.InsetFraction;
				double otx = y - ro * t, oty = z - ro * t, itx = iy - RootFillet * t, ity = iz - RootFillet * t;
				double lwo = y - ro, flo = z - ro, lwi = iy - RootFillet, fli = iz - RootFillet;
				PolyCurve pc = new PolyCurve();
				pc.Append(new LineCurve(new Point3d(0, -y, -flo), new Point3d(0, -y, flo)));
				pc.Append(new ArcCurve(new Arc(new Point3d(0, -y, flo), new Point3d(0, -otx, oty), new Point3d(0, -lwo, z))));
				pc.Append(new LineCurve(new Point3d(0, -lwo, z), new Point3d(0, lwo, z)));
				pc.Append(new ArcCurve(new Arc(new Point3d(0, lwo, z), new Point3d(0, otx, oty), new Point3d(0, y, flo))));
				pc.Append(new LineCurve(new Point3d(0, y, flo), new Point3d(0, y, lip)));
				pc.Append(new LineCurve(new Point3d(0, y, lip), new Point3d(0, iy, lip)));
				pc.Append(new LineCurve(new Point3d(0, iy, lip), new Point3d(0, iy, fli)));
				pc.Append(new ArcCurve(new Arc(new Point3d(0, iy, fli), new Point3d(0, itx, ity), new Point3d(0, lwi, iz))));
				pc.Append(new LineCurve(new Point3d(0, lwi, iz), new Point3d(0, -lwi, iz)));
				pc.Append(new ArcCurve(new Arc(new Point3d(0, -lwi, iz), new Point3d(0, -itx, ity), new Point3d(0, -iy, fli))));
				pc.Append(new LineCurve(new Point3d(0, -iy, fli), new Point3d(0, -iy, -fli)));
				pc.Append(new ArcCurve(new Arc(new Point3d(0, -iy, -fli), new Point3d(0, -itx, -ity), new Point3d(0, -lwi, -iz))));
				pc.Append(new LineCurve(new Point3d(0, -lwi, -iz), new Point3d(0, lwi, -iz)));
				pc.Append(new ArcCurve(new Arc(new Point3d(0, lwi, -iz), new Point3d(0, itx, -ity), new Point3d(0, iy, -fli))));
				pc.Append(new LineCurve(new Point3d(0, iy, -fli), new Point3d(0, iy, -lip)));
				pc.Append(new LineCurve(new Point3d(0, iy, -lip), new Point3d(0, y, -lip)));
				pc.Append(new LineCurve(new Point3d(0, y, -lip), new Point3d(0, y, -flo)));
				pc.Append(new ArcCurve(new Arc(new Point3d(0, y, -flo), new Point3d(0, otx, -oty), new Point3d(0, lwo, -z))));
				pc.Append(new LineCurve(new Point3d(0, lwo, -z), new Point3d(0, -lwo, -z)));
				pc.Append(new ArcCurve(new Arc(new Point3d(0, -lwo, -z), new Point3d(0, -otx, -oty), new Point3d(0, -y, -flo))));
				cv = pc;
			}
			else
			{
				// Twelve corners plus a repeat of the first close the loop: outer web, top flange,
				// top lip, back along the inside, then out through the bottom lip.
				Polyline pl = new Polyline();
				pl.Add(new Point3d(0, -y, -z));
				pl.Add(new Point3d(0, -y, z));
				pl.Add(new Point3d(0, y, z));
				pl.Add(new Point3d(0, y, lip));
				pl.Add(new Point3d(0, iy, lip));
				pl.Add(new Point3d(0, iy, iz));
				pl.Add(new Point3d(0, -iy, iz));
				pl.Add(new Point3d(0, -iy, -iz));
				pl.Add(new Point3d(0, iy, -iz));
				pl.Add(new Point3d(0, iy, -lip));
				pl.Add(new Point3d(0, y, -lip));
				pl.Add(new Point3d(0, y, -z));
				pl.Add(new Point3d(0, -y, -z));
				cv = new PolylineCurve(pl);
			}
			return cv;
		}
		protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
		{
			// Both outlines are needed, so section properties can be computed with and without
			// fillets.
			List<Curve> lstC = new List<Curve> { getCurve(true) };
			List<Curve> lstCno = new List<Curve> { getCurve(false) };
			mGeom = calcXSectFromCurve(lstC, lstCno, forceSecCentroid, tol);
		}
		internal override IfcProfileDef CreateProfileDef(DatabaseIfc db, string name, double scale, List<int> profiles)
		{
			// The single wall thickness feeds the IFC wall thickness, and Girth feeds the IFC
			// girth.
			IfcProfileDef profile = new IfcCShapeProfileDef(db, name, ShearCentreY * scale, ShearCentreZ * scale, webThickness * scale, Girth * scale) { InternalFilletRadius = RootFillet * scale };
			profiles.Add(profile.StepId);
			return profile;
		}
	}
	/// <summary>
	/// Angle with the web leg along the negative y side and the flange leg along the bottom.
	/// FilletRadiusValue is the root radius and EdgeRadiusValue the toe radius.
	/// </summary>
	public class StructAngleProperties : StructBasePropertiesTypPerim
	{
		internal double FilletRadiusValue, EdgeRadiusValue;
		public double FilletRadius { get { return FilletRadiusValue; } }
		public double EdgeRadius { get { return EdgeRadiusValue; } }
		public StructAngleProperties() : base("") { }
		public StructAngleProperties(string name, double depth, double width, double webThick, double flangeThick, double rr, double redge) : base(name)
		{
			ShearCentreY = depth;
			ShearCentreZ = width;
			webThickness = webThick;
			flangeThickness = flangeThick;
			FilletRadiusValue = rr;
			EdgeRadiusValue = redge;
		}
		/// <summary>
		/// Radii are left at their default of zero, which getCurve draws as sharp corners.
		/// </summary>
		public StructAngleProperties(string name, double depth, double width, double webThick, double flangeThick) : base(name)
		{
			ShearCentreY = depth;
			ShearCentreZ = width;
			webThickness = webThick;
			flangeThickness = flangeThick;
		}
		public StructAngleProperties(StructAngleProperties p) : base(p)
		{
			webThickness = p.WebThickness;
			flangeThickness = p.FlangeThickness;
			FilletRadiusValue = p.FilletRadiusValue;
			EdgeRadiusValue = p.EdgeRadiusValue;
		}
		/// <summary>
		/// dims order is depth, width, web, flange, root radius, edge radius; at least six entries
		/// are required.
		/// </summary>
		public StructAngleProperties(string name, double[] dims) : base(name)
		{
			ShearCentreY = dims[0];
			ShearCentreZ = dims[1];
			webThickness = dims[2];
			flangeThickness = dims[3];
			FilletRadiusValue = dims[4];
			EdgeRadiusValue = dims[5];
		}
		public StructAngleProperties(string def) : base("")
		{
			mName = def;
			// Drops the first two characters and splits the rest on 'X'. After the prefix,
			// "75X75X8" gives depth and width 0.075 and both thicknesses 0.008. parts[1] is not
			// read and radii are not set.
			string[] parts = def.Substring(2, def.Length - 2).Split('X');
			ShearCentreY = ShearCentreZ = double.Parse(parts[0], valleBex.niDOT) / 1000;
			webThickness = double.Parse(parts[2], valleBex.niDOT) / 1000;
			flangeThickness = webThickness;
		}
		/// <summary>
		/// Interpolates depth and width as the other classes do, keeping thicknesses and radii;
		/// sect2 must be an angle.
		/// </summary>
		public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
		{
			StructAngleProperties prop2 = (StructAngleProperties)sect2;
			double d = ShearCentreY, f = ShearCentreZ;
			d += (prop2.ShearCentreY - ShearCentreY) * scale;
			f += (prop2.ShearCentreZ - ShearCentreZ) * scale;
			return new StructAngleProperties("", d, f, WebThickness, FlangeThickness, FilletRadiusValue, EdgeRadiusValue);
		}
		public override StructBaseProperties extrapSect2d(double scale) { return new StructAngleProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickness, FlangeThickness, FilletRadiusValue, EdgeRadiusValue); }
		public override StructBaseProperties scale(double scale) { return new StructAngleProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickness * scale, FlangeThickness * scale, FilletRadiusValue * scale, EdgeRadiusValue * scale); }
		protected Curve getCurve(bool fillet)
		{
			PolyCurve pc = new PolyCurve();
			// NaN radii are treated as zero, so those corners get no arc.
			double r = double.IsNaN(FilletRadiusValue) ? 0 : FilletRadiusValue, er = double.IsNaN(EdgeRadiusValue) ? 0 : EdgeRadiusValue;
			Point3d pt, pt1, pt2;
			Arc arc;
			if (fillet)
			{
				// Starts on the top edge of the web leg, short of its inner corner by the toe
				// radius. This lets the final toe arc end exactly where the loop began.
				pt = new Point3d(0, -ShearCentreZ / 2 + WebThickness - er, ShearCentreY / 2);
				pt1 = new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2);
				pc.Append(new LineCurve(pt, pt1));
				pt = pt1;
				pt1 = new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2);
				pc.Append(new LineCurve(pt, pt1));
				pt = pt1;
				pt1 = new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2);
				pc.Append(new LineCurve(pt, pt1));
				pt = pt1;
				pt1 = new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2 + FlangeThickness - er);
				pc.Append(new LineCurve(pt, pt1));
				// The arc midpoint lies at 45 degrees from the toe arc centre. With er = 10 it
				// sits 10 - 7.07 = 2.93 in from each edge of the square corner.
				if (er > 0)
				{
					pt2 = new Point3d(0, ShearCentreZ / 2 - er, -ShearCentreY / 2 + FlangeThickness);
					pt = new Point3d(0, ShearCentreZ / 2 - er + er / Math.Sqrt(2), -ShearCentreY / 2 + FlangeThickness - er + er / Math.Sqrt(2));
					arc = new Arc(pt1, pt, pt2);
					pc.Append(new ArcCurve(arc));
				}
				else
					pt2 = pt1;
				pt = pt2;
				pt1 = new Point3d(0, -ShearCentreZ / 2 + WebThickness + r, -ShearCentreY / 2 + FlangeThickness);
				pc.Append(new LineCurve(pt, pt1));
				// The root arc is centred at (web + r, flange + r) from the outer corner, and its
				// midpoint is set r/√2 back toward the inner corner.
				if (r > 0)
				{
					pt2 = new Point3d(0, -ShearCentreZ / 2 + WebThickness, -ShearCentreY / 2 + FlangeThickness + r);
					pt = new Point3d(0, -ShearCentreZ / 2 + WebThickness + r - r / Math.Sqrt(2), -ShearCentreY / 2 + FlangeThickness + r - r / Math.Sqrt(2));
					arc = new Arc(pt1, pt, pt2);
					pc.Append(new ArcCurve(arc));
				}
				else
					pt2 = pt1;
				pt = pt2;
				pt1 = new Point3d(0, -ShearCentreZ / 2 + WebThickness, ShearCentreY / 2 - er);
				pc.Append(new LineCurve(pt, pt1));
				if (er > 0)
				{
					arc = new Arc(pt1, new Point3d(0, -ShearCentreZ / 2 + WebThickness - er + er / Math.Sqrt(2), ShearCentreY / 2 - er + er / Math.Sqrt(2)), new Point3d(0, -ShearCentreZ / 2 + WebThickness - er, ShearCentreY / 2));
					pc.Append(new ArcCurve(arc));
				}
			}
			else
			{
				// The six-segment sharp outline ends at its starting point, so the loop is closed.
				pt = new Point3d(0, -ShearCentreZ / 2 + WebThickness, ShearCentreY / 2);
				pt1 = new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2);
				pc.Append(new LineCurve(pt, pt1));
				pt = pt1;
				pt1 = new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2);
				pc.Append(new LineCurve(pt, pt1));

				pt = pt1;
				pt1 = new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2);
				pc.Append(new LineCurve(pt, pt1));

				pt = pt1;
				pt1 = new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2 + FlangeThickness);
				pc.Append(new LineCurve(pt, pt1));

				pt = pt1;
				pt1 = new Point3d(0, -ShearCentreZ / 2 + WebThickness, -ShearCentreY / 2 + FlangeThickness);
				pc.Append(new LineCurve(pt, pt1));

				pt = pt1;
				pt1 = new Point3d(0, -ShearCentreZ / 2 + WebThickness, ShearCentreY / 2);
				pc.Append(new LineCurve(pt, pt1));
			}
			return pc;
		}
		protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
			// Section geometry is computed from both the rounded and the sharp outline.
			Curve cv = getCurve(true), cvNoFil = getCurve(false);
			List<Curve> c = new List<Curve> { cv }, cn = new List<Curve> { cvNoFil };
			mGeom = calcXSectFromCurve(c, cn, forceSecCentroid, tol);
		}
		internal override bool ComputeFilletMeshes(double tol, ref Mesh outline, ref Mesh reg, ref Mesh outlineNoFil, ref Mesh regNoFil)
		{
			// Meshes use the six sharp corners of the L, so fillets and toe rounds never appear in
			// them.
			List<Point3d> pts = new List<Point3d>(6);
			pts.Add(new Point3d(0, -ShearCentreZ / 2 + WebThickness, ShearCentreY / 2));
			pts.Add(new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2));
			pts.Add(new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2));
			pts.Add(new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2));
			pts.Add(new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2 + FlangeThickness));
			pts.Add(new Point3d(0, -ShearCentreZ / 2 + WebThickness, -ShearCentreY / 2 + FlangeThickness));
			// Splits the L into two quads sharing the diagonal from corner 2 to corner 5.
			List<int> idFaces = new List<int> { 0, 1, 2, 5, 2, 3, 4, 5 };
			// Edge pairs walk the six corners in order and close back to corner 0.
			List<int> idCurveFaces = new List<int> { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 0 };
			StructSectMesh smesh = new StructSectMesh(pts, idFaces, idCurveFaces);
			outline = GeomXsect.BuildStructMesh(smesh, tol);
			// The second mesh reuses the same points and edges but gets no faces.
			smesh = new StructSectMesh(pts, new List<int>(), idCurveFaces);
			reg = GeomXsect.BuildStructMesh(smesh, tol);
			// The no-fillet meshes are copies of the same two meshes, and the method returns true
			// in every case.
			regNoFil = reg.DuplicateMesh();
			outlineNoFil = outline.DuplicateMesh();
			return true;
		}
		public override string ToString() { return mIsCatalogue ? mName : " Depth:" + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + ", Width:" + ShearCentreZ.ToString(valleBex.CurrentNumberFormat) + ", Web:" + WebThickness.ToString(valleBex.CurrentNumberFormat) + ", Flange:" + FlangeThickness.ToString(valleBex.CurrentNumberFormat); }
		internal override IfcProfileDef CreateProfileDef(DatabaseIfc db, string name, double scale, List<int> profiles)
		{
			// IFC receives one thickness, taken from WebThickness, so any different
			// FlangeThickness is not exported.
			IfcProfileDef profile = new IfcLShapeProfileDef(db, name, ShearCentreY * scale, ShearCentreZ * scale, WebThickness * scale) { FilletRadius = FilletRadiusValue * scale, EdgeRadius = EdgeRadiusValue * scale };
			profiles.Add(profile.StepId);
			return profile;
		}
	}
}
