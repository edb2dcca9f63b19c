/*
 * Models IFC profile definitions, the 2D sections that solids are swept from, together with the
 * properties and resource relationships attached to them. Parametric profiles describe a section
 * by its dimensions and draw it through ProfileOutline, a closed loop of corners with fillet radii
 * or an ellipse, which becomes either a polyline within a tolerance or an exact Rhino curve.
 * Composite and derived profiles reuse other profiles' geometry and place it by each part's
 * Transform. Every class serializes in the same pattern: base first, then its own attributes, to
 * STEP, JSON and XML, with release checks where IFC2x3 and IFC4 differ. Profile properties and
 * resource relationships keep back lists on the profiles they refer to.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcProfileTypeEnum: a profile bounds an area (swept into a solid) or is a curve (swept into a surface).</summary>
	public enum IfcProfileTypeEnum { CURVE, AREA }

	/// <summary>
	/// IfcCardinalPointReference: the point of a profile that lies on a member's axis, numbered as
	/// IFC numbers them (1 bottom left … 9 top right, 10 centroid …); DEFAULT is unset.
	/// </summary>
	public enum IfcCardinalPointReference
	{
		/// <summary>
		/// The integer values are the ones files carry, so members must not be renumbered.
		/// </summary>
		DEFAULT = 0, BOTLEFT = 1, BOTMID = 2, BOTRIGHT = 3, MIDLEFT = 4, MID = 5, MIDRIGHT = 6, TOPLEFT = 7, TOPMID = 8, TOPRIGHT = 9,
		CENTROID = 10, BOTCENTROID = 11, LEFTCENTROID = 12, RIGHTCENTROID = 13, TOPCENTROID = 14,
		SHEARCENTRE = 15, BOTSHEAR = 16, LEFTSHEAR = 17, RIGHTSHEAR = 18, TOPSHEAR = 19
	}

	/// <summary>An entity known by a name.</summary>
	public interface NamedObjectIfc
	{
	}
	/// <summary>IfcResourceObjectSelect: a resource (a profile, a material …) that external references and constraints relate to.</summary>
	public interface IfcResourceObjectSelect : IBaseClassIfc { }

	/// <summary>
	/// The closed boundary of a parametric profile in its own XY: a polygon whose corners may be
	/// rounded (each corner with its own radius; 0 or NaN is a sharp corner), or an ellipse
	/// (a circle when both semi-axes are equal) about a centre. Polygon corners run
	/// anticlockwise.
	/// </summary>
	internal class ProfileOutline
	{
		/// <summary>
		/// Corner i pairs with mRadii[i]. Add appends to both lists, so they always have the same
		/// length.
		/// </summary>
		readonly List<Point3d> mCorners = new List<Point3d>();
		readonly List<double> mRadii = new List<double>();
		/// <summary>
		/// NaN semi-axes mark a polygon outline; Ellipse sets them, and IsEllipse tests only the
		/// first.
		/// </summary>
		double mSemiAxis1 = double.NaN, mSemiAxis2 = double.NaN;
		/// <summary>
		/// Only this initializer sets the centre, so every ellipse outline is centred on the
		/// profile's origin.
		/// </summary>
		Point3d mCentre = Point3d.Origin;

		/// <summary>
		/// An ellipse outline has no corners and ignores any added later, because ToPolyline and
		/// ToCurve test IsEllipse first.
		/// </summary>
		internal static ProfileOutline Ellipse(double semiAxis1, double semiAxis2) { return new ProfileOutline() { mSemiAxis1 = semiAxis1, mSemiAxis2 = semiAxis2 }; }
		internal ProfileOutline Add(double x, double y) { return Add(x, y, 0); }
		internal ProfileOutline Add(double x, double y, double radius)
		{
			mCorners.Add(new Point3d(x, y, 0));
			// A NaN radius is stored as 0, so Fillet treats that corner as sharp. Add returns this
			// so that corners can be chained.
			mRadii.Add(double.IsNaN(radius) ? 0 : radius);
			return this;
		}
		bool IsEllipse { get { return !double.IsNaN(mSemiAxis1); } }

		/// <summary>
		/// A rounded corner: its tangent points on the incoming and outgoing sides, its centre and
		/// the angle it turns through (signed, anticlockwise positive); false for a sharp corner.
		/// The tangent points lie radius / tan(half the corner's inner angle) from the corner.
		/// </summary>
		bool Fillet(int i, out Point3d t0, out Point3d t1, out Point3d centre, out double sweep)
		{
			// Neighbours wrap round: corner 0's previous corner is the last one, and the last
			// corner's next is corner 0.
			int count = mCorners.Count;
			Point3d p = mCorners[i], a = mCorners[(i + count - 1) % count], b = mCorners[(i + 1) % count];
			double r = mRadii[i];
			t0 = t1 = centre = p;
			sweep = 0;
			Vector3d u = a - p, v = b - p;
			// No fillet is made for a zero or negative radius, or when a side has zero length (two
			// equal consecutive corners), because Unitize fails on a zero vector.
			if (r <= 0 || !u.Unitize() || !v.Unitize())
				return false;
			double inner = Vector3d.VectorAngle(u, v);
			// A straight-through corner or one folded back on itself gets no fillet: tan(inner/2)
			// would be infinite or zero.
			if (inner < 1e-9 || Math.PI - inner < 1e-9)
				return false;
			// Worked example: a square corner (inner π/2) with r = 1 gives d = 1/tan(π/4) = 1, so
			// both tangent points lie 1 along each side. The centre lies 1/sin(π/4) = √2 along the
			// bisector, and the sweep magnitude is π − π/2 = π/2.
			double d = r / Math.Tan(inner / 2);
			t0 = p + u * d;
			t1 = p + v * d;
			Vector3d bisector = u + v;
			bisector.Unitize();
			centre = p + bisector * (r / Math.Sin(inner / 2));
			// The sign comes from turning from the incoming direction −u to the outgoing v. At the
			// bottom-right corner of an anticlockwise rectangle, −u = (1,0) and v = (0,1), so the
			// cross product's Z is +1 and the arc turns anticlockwise. At a reflex corner the sign
			// is negative.
			sweep = (Math.PI - inner) * Math.Sign(Vector3d.CrossProduct(-u, v).Z);
			return true;
		}
		/// <summary>Points along an arc about centre from start through sweep, the start left out; chords deviate less than tol.</summary>
		static IEnumerable<Point3d> ArcPoints(Point3d centre, Point3d start, double sweep, double radius, double tol)
		{
			// The chord count keeps every chord within tol of the arc: a chord spanning angle θ
			// strays r(1 − cos(θ/2)), so θ = 2·acos(1 − tol/r). For r = 1 and tol = 0.01, θ ≈
			// 0.283, and a quarter turn of 1.571 needs ⌈5.55⌉ = 6 chords. A tol of zero or below,
			// or of at least the radius, gives one chord.
			int count = tol <= 0 || tol >= radius ? 1 : (int)Math.Ceiling(Math.Abs(sweep) / (2 * Math.Acos(1 - tol / radius)));
			Vector3d radial = start - centre;
			// Counting from 1 leaves out the start point. The last point is the start turned by
			// the whole sweep, which for a fillet is its second tangent point t1.
			for (int i = 1; i <= Math.Max(1, count); i++)
			{
				Vector3d v = radial;
				v.Rotate(sweep * i / Math.Max(1, count), Vector3d.ZAxis);
				yield return centre + v;
			}
		}
		/// <summary>
		/// The closed outline as a polyline (first point repeated). Precise: rounded corners and
		/// ellipses by chords within tol. Otherwise a rounded corner is the one chord between its
		/// tangent points and an ellipse a 16-sided polygon.
		/// </summary>
		internal Polyline ToPolyline(bool precise, double tol)
		{
			Polyline polyline = new Polyline();
			if (IsEllipse)
			{
				// The larger semi-axis sets the count, so the flatter side gets more points than
				// it needs rather than fewer. Segments = 2π / (2·acos(1 − tol/r)) = π / acos(1 −
				// tol/r): for r = 1 and tol = 0.01 that is ⌈22.2⌉ = 23, and never fewer than 16.
				double r = Math.Max(mSemiAxis1, mSemiAxis2);
				int count = precise && tol > 0 && tol < r ? Math.Max(16, (int)Math.Ceiling(Math.PI / Math.Acos(1 - tol / r))) : 16;
				for (int i = 0; i < count; i++)
				{
					double angle = 2 * Math.PI * i / count;
					// The points start at (SemiAxis1, 0) and run anticlockwise at equal parameter
					// steps, not equal arc lengths.
					polyline.Add(new Point3d(mCentre.X + mSemiAxis1 * Math.Cos(angle), mCentre.Y + mSemiAxis2 * Math.Sin(angle), 0));
				}
			}
			else
			{
				for (int i = 0; i < mCorners.Count; i++)
				{
					// A sharp corner adds the corner point. A rounded corner adds t0 and then
					// either its arc points, which end at t1, or t1 alone, so a rectangle with
					// four rounded corners gives eight points when not precise.
					if (!Fillet(i, out Point3d t0, out Point3d t1, out Point3d centre, out double sweep))
						polyline.Add(mCorners[i]);
					else
					{
						polyline.Add(t0);
						if (precise)
							polyline.AddRange(ArcPoints(centre, t0, sweep, mRadii[i], tol));
						else
							polyline.Add(t1);
					}
				}
			}
			// The first point is repeated to close the loop; an outline with no corners gives an
			// empty polyline, which stays empty.
			if (polyline.Count > 0)
				polyline.Add(polyline[0]);
			return polyline;
		}
		/// <summary>The closed outline as an exact curve: a circle, an ellipse (NURBS), a polyline, or lines and arcs joined.</summary>
		internal Curve ToCurve()
		{
			if (IsEllipse)
			{
				Plane plane = new Plane(mCentre, Vector3d.XAxis, Vector3d.YAxis);
				// Semi-axes within 1e-12 of each other give an exact circle; otherwise the ellipse
				// is returned as a NURBS curve.
				if (Math.Abs(mSemiAxis1 - mSemiAxis2) < 1e-12)
					return new ArcCurve(new Circle(plane, mSemiAxis1));
				return new Ellipse(plane, mSemiAxis1, mSemiAxis2).ToNurbsCurve();
			}
			// When no corner is rounded (NaN radii were stored as 0), the exact curve is simply
			// the polyline.
			if (mRadii.All(x => x <= 0))
				return new PolylineCurve(ToPolyline(false, 0));
			PolyCurve curve = new PolyCurve();
			// Point3d.Unset is not valid: current is the end of the last piece appended, and first
			// is where the loop started; both start unset.
			Point3d current = Point3d.Unset, first = Point3d.Unset;
			for (int i = 0; i < mCorners.Count; i++)
			{
				Point3d t0 = mCorners[i], t1 = mCorners[i];
				// Fillet sets both points to the corner when it returns false; the assignment
				// below makes the sharp case explicit.
				bool rounded = Fillet(i, out t0, out t1, out Point3d centre, out double sweep);
				if (!rounded)
					t0 = t1 = mCorners[i];
				// A line joins the previous piece to this corner's start. It is skipped at zero
				// length, for example when two fillets meet on a side they fully use up, so no
				// degenerate segment enters the PolyCurve.
				if (current.IsValid && current.DistanceTo(t0) > 1e-12)
					curve.Append(new LineCurve(current, t0));
				if (!first.IsValid)
					first = t0;
				if (rounded)
				{
					// The arc is given by three points. The middle one is t0 turned half the sweep
					// about the centre, which puts it on the arc's side for either sweep sign.
					Vector3d mid = t0 - centre;
					mid.Rotate(sweep / 2, Vector3d.ZAxis);
					curve.Append(new ArcCurve(new Arc(t0, centre + mid, t1)));
				}
				current = t1;
			}
			// A closing line returns to the first start point unless the last piece already ends
			// there.
			if (current.DistanceTo(first) > 1e-12)
				curve.Append(new LineCurve(current, first));
			return curve;
		}
	}

	/// <summary>
	/// IfcParameterizedProfileDef: a profile given by dimensions, drawn about its own origin and
	/// placed in the swept solid's XY by Position (none: at the origin).
	/// </summary>
	[Serializable]
	public abstract partial class IfcParameterizedProfileDef : IfcProfileDef
	{
		/// <summary>
		/// The profile's placement in the solid's XY; null places the profile at the origin.
		/// </summary>
		internal IfcAxis2Placement2D mPosition = null;
		public IfcAxis2Placement2D Position { get { return mPosition; } set { mPosition = value; } }

		protected IfcParameterizedProfileDef() : base() { }
		protected IfcParameterizedProfileDef(DatabaseIfc db, string name) : base(db, name) { }
		/// <summary>With genData: before IFC4 also general profile properties (see IfcProfileDef).</summary>
		protected IfcParameterizedProfileDef(DatabaseIfc db, string name, List<int> genData) : base(db, genData) { Name = name; }
		protected IfcParameterizedProfileDef(DatabaseIfc db, IfcParameterizedProfileDef p, DuplicateOptions options) : base(db, p, options)
		{
			// A Position is duplicated only when the source has one, so a copy of an unplaced
			// profile stays unplaced.
			if (p.mPosition != null)
				mPosition = db.Factory.Duplicate(p.mPosition, options);
		}

		/// <summary>The boundaries in the profile's own XY, outer first; the dimensions subclasses draw.</summary>
		internal abstract List<ProfileOutline> Outlines();

		/// <summary>
		/// Tells the base class that this profile is drawn from dimensions.
		/// </summary>
		internal override bool paramaterisedProfile() { return true; }
		/// <summary>The Position as a transform from the profile's own XY into the solid's; identity without one.</summary>
		internal override Rhino.Geometry.Transform Transform()
		{
			// PlaneToPlane maps world XY onto the Position's plane, so outline points drawn about
			// the origin land where Position puts them.
			return mPosition == null ? Rhino.Geometry.Transform.Identity : Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY, mPosition.Plane());
		}
		/// <summary>
		/// One closed polyline per outline, outer first, all in the profile's own XY (Transform is
		/// not applied here).
		/// </summary>
		internal override List<Polyline> CalcPolylines(bool precise, double tol) { return Outlines().ConvertAll(x => x.ToPolyline(precise, tol)); }
		/// <summary>
		/// Only the outer outline; null when a subclass draws none.
		/// </summary>
		protected override Polyline Polyline(bool accurate, double tol) { return Outlines().FirstOrDefault()?.ToPolyline(accurate, tol); }
		protected override Curve calcPerimeter(bool precise, double tol)
		{
			ProfileOutline outline = Outlines().FirstOrDefault();
			if (outline == null)
				return null;
			// Precise returns the exact curve. Otherwise the polyline has one chord per fillet and
			// a 16-sided ellipse, because ToPolyline(false, …) ignores tol.
			return precise ? outline.ToCurve() : new PolylineCurve(outline.ToPolyline(false, tol));
		}
		protected override List<Curve> getProfileCurves(bool precise, double tol)
		{
			// The same choice as calcPerimeter, applied to every outline, outer first.
			return Outlines().ConvertAll(x => precise ? x.ToCurve() : new PolylineCurve(x.ToPolyline(false, tol)));
		}

		#region dimensions written as one row
		/// <summary>
		/// The sections written as a row of dimensions (L, T, U, C, Z shapes, trapezium) name them
		/// here in schema order, with how many lead as required and how many unset attributes
		/// IFC2x3 has after them (a centre of gravity); STEP, JSON and XML follow the row. Null for
		/// the profiles that write their own.
		/// </summary>
		internal virtual string[] DimensionNames { get { return null; } }
		/// <summary>
		/// The number of leading entries of the row written as required values; the rest are
		/// written as optional.
		/// </summary>
		internal virtual int RequiredCount { get { return 0; } }
		/// <summary>
		/// The number of unset ("$") attributes appended after the row when writing a release
		/// before IFC4.
		/// </summary>
		internal virtual int Ifc2x3Trailing { get { return 0; } }
		/// <summary>
		/// Subclasses with a row return a fresh array in DimensionNames order; the setter expects
		/// that same order and length.
		/// </summary>
		internal virtual double[] Dimensions { get { return null; } set { } }
		#endregion

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Position follows the base attributes; for profiles without a row, their own
			// BuildStringSTEP appends the rest.
			string result = base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mPosition);
			double[] v = Dimensions;
			if (v == null)
				return result;
			// Example, U shape: seven values with RequiredCount 4, so Depth, FlangeWidth,
			// WebThickness and FlangeThickness go through required, and FilletRadius, EdgeRadius
			// and FlangeSlope through optional; before IFC4 one ",$" follows.
			return result + string.Concat(v.Select((x, i) => "," + (i < RequiredCount ? required(x) : optional(x)))) +
				(release < ReleaseVersion.IFC4 ? string.Concat(Enumerable.Repeat(",$", Ifc2x3Trailing)) : "");
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPosition = ParserIfc.StripLink<IfcAxis2Placement2D>(str, ref pos, len, dictionary);
			// Profiles without a row stop here, and their own parse override reads the rest.
			if (DimensionNames == null)
				return;
			// One value is read for each name, in order, and the whole row is then handed to the
			// subclass's setter.
			double[] v = new double[DimensionNames.Length];
			for (int i = 0; i < v.Length; i++)
				v[i] = ParserSTEP.StripDouble(str, ref pos, len);
			Dimensions = v;
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mPosition != null)
				obj["Position"] = mPosition.getJson(this, options);
			double[] v = Dimensions;
			// Names line up with values by index; setDimension leaves NaN values out of the JSON.
			for (int i = 0; v != null && i < v.Length; i++)
				setDimension(obj, DimensionNames[i], v[i]);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			// Position is replaced only when the JSON holds an object there.
			if (obj["Position"] is JObject position)
				mPosition = ModelContext.ParseJsonObject<IfcAxis2Placement2D>(position);
			if (DimensionNames != null)
				Dimensions = DimensionNames.Select(x => jsonDimension(obj, x)).ToArray();
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Position", mPosition, processed);
			double[] v = Dimensions;
			for (int i = 0; v != null && i < v.Length; i++)
				setAttribute(xml, DimensionNames[i], XmlDouble(v[i]));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// A missing Position element keeps the Position the profile already has.
			mPosition = ReadXmlEntity<IfcAxis2Placement2D>(xml, "Position") ?? mPosition;
			if (DimensionNames != null)
				Dimensions = DimensionNames.Select(x => ReadXmlDouble(xml, x)).ToArray();
		}
		/// <summary>A row of dimensions: every length scaled (slopes are angles and stay). Other profiles scale their own.</summary>
		internal override void ScaleDimensions(double scale)
		{
			// Profiles without a row scale through the base (or their own override). Otherwise
			// every entry is scaled except those whose name ends in "Slope", and NaN stays NaN: an
			// L with Depth 100, Width NaN and LegSlope 0.1, scaled by 0.001, becomes 0.1, NaN and
			// 0.1.
			if (Dimensions == null)
				base.ScaleDimensions(scale);
			else
				Dimensions = Dimensions.Select((x, i) => DimensionNames[i].EndsWith("Slope") ? x : scaled(x, scale)).ToArray();
		}

		#region dimension helpers
		/// <summary>A dimension as a JSON number, left out when unset (NaN).</summary>
		protected static void setDimension(JObject obj, string name, double value)
		{
			// Unset (NaN) values are not written, so JSON carries only the dimensions that are
			// set.
			if (!double.IsNaN(value))
				obj[name] = value;
		}
		/// <summary>A dimension from JSON; NaN when it is absent.</summary>
		protected static double jsonDimension(JObject obj, string name) { return extractDouble(obj[name]); }
		/// <summary>
		/// Written through DoubleToString, as a value that must be present.
		/// </summary>
		protected static string required(double value) { return ParserSTEP.DoubleToString(value); }
		/// <summary>
		/// Written through DoubleOptionalToString, which the classes here use for attributes that
		/// may be unset (NaN).
		/// </summary>
		protected static string optional(double value) { return ParserSTEP.DoubleOptionalToString(value); }
		/// <summary>An optional dimension scaled; an unset one stays unset.</summary>
		protected static double scaled(double value, double scale) { return double.IsNaN(value) ? value : value * scale; }
		/// <summary>An optional radius as drawn: 0 when unset.</summary>
		protected static double radius(double value) { return double.IsNaN(value) ? 0 : value; }
		#endregion
	}

	/// <summary>IfcRectangleProfileDef: XDim along the profile's X, YDim along its Y, centred on its origin.</summary>
	[Serializable]
	public partial class IfcRectangleProfileDef : IfcParameterizedProfileDef
	{
		internal double mXDim, mYDim;
		public double XDim { get { return mXDim; } set { mXDim = value; } }
		public double YDim { get { return mYDim; } set { mYDim = value; } }

		internal IfcRectangleProfileDef() : base() { }
		internal IfcRectangleProfileDef(DatabaseIfc db, IfcRectangleProfileDef p, DuplicateOptions options) : base(db, p, options) { mXDim = p.mXDim; mYDim = p.mYDim; }
		/// <summary>
		/// Both dimensions are required, so no NaN default is given.
		/// </summary>
		public IfcRectangleProfileDef(DatabaseIfc db, string name, double xDim, double yDim) : base(db, name) { mXDim = xDim; mYDim = yDim; }
		/// <summary>
		/// With genData (profiles made from drawn curves) the depth (YDim) comes first, then the
		/// width (XDim): the callers pass a rectangle's Y extent, then its X extent.
		/// </summary>
		public IfcRectangleProfileDef(DatabaseIfc db, string name, double depth, double width, List<int> genData) : base(db, name, genData) { mXDim = width; mYDim = depth; }

		internal override List<ProfileOutline> Outlines()
		{
			// Example: XDim 200 and YDim 100 give corners (−100,−50), (100,−50), (100,50),
			// (−100,50), anticlockwise from the bottom left.
			double x = mXDim / 2, y = mYDim / 2;
			return new List<ProfileOutline>() { new ProfileOutline().Add(-x, -y).Add(x, -y).Add(x, y).Add(-x, y) };
		}
		/// <summary>
		/// Both dimensions are lengths and scale together.
		/// </summary>
		internal override void ScaleDimensions(double scale) { mXDim *= scale; mYDim *= scale; }
		/// <summary>
		/// XDim and YDim follow Position, both required.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + required(mXDim) + "," + required(mYDim); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mXDim = ParserSTEP.StripDouble(str, ref pos, len);
			mYDim = ParserSTEP.StripDouble(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			setDimension(obj, "XDim", mXDim);
			setDimension(obj, "YDim", mYDim);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			// A dimension missing from the JSON becomes NaN.
			mXDim = jsonDimension(obj, "XDim");
			mYDim = jsonDimension(obj, "YDim");
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "XDim", XmlDouble(mXDim));
			setAttribute(xml, "YDim", XmlDouble(mYDim));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mXDim = ReadXmlDouble(xml, "XDim");
			mYDim = ReadXmlDouble(xml, "YDim");
		}
	}

	/// <summary>IfcRectangleHollowProfileDef: a rectangular tube of wall thickness WallThickness; fillet radii optional.</summary>
	[Serializable]
	public partial class IfcRectangleHollowProfileDef : IfcRectangleProfileDef
	{
		/// <summary>
		/// The wall thickness is required; the fillet radii default to NaN, which means unset and
		/// draws sharp corners.
		/// </summary>
		internal double mWallThickness, mInnerFilletRadius = double.NaN, mOuterFilletRadius = double.NaN;
		public double WallThickness { get { return mWallThickness; } set { mWallThickness = value; } }
		public double InnerFilletRadius { get { return mInnerFilletRadius; } set { mInnerFilletRadius = value; } }
		public double OuterFilletRadius { get { return mOuterFilletRadius; } set { mOuterFilletRadius = value; } }

		internal IfcRectangleHollowProfileDef() : base() { }
		internal IfcRectangleHollowProfileDef(DatabaseIfc db, IfcRectangleHollowProfileDef p, DuplicateOptions options) : base(db, p, options)
		{
			mWallThickness = p.mWallThickness;
			mInnerFilletRadius = p.mInnerFilletRadius;
			mOuterFilletRadius = p.mOuterFilletRadius;
		}
		public IfcRectangleHollowProfileDef(DatabaseIfc db, string name, double xDim, double yDim, double wallThickness) : base(db, name, xDim, yDim) { mWallThickness = wallThickness; }
		/// <summary>With genData the depth (YDim) comes first, then the width (XDim), as for a rectangle.</summary>
		public IfcRectangleHollowProfileDef(DatabaseIfc db, string name, double depth, double width, double wallThickness, List<int> genData) : base(db, name, depth, width, genData) { mWallThickness = wallThickness; }

		internal override List<ProfileOutline> Outlines()
		{
			// The inner outline is inset by the wall thickness on every side. Example: XDim 200,
			// YDim 100 and wall 10 give the outer box at x ±100, y ±50 and the inner one at x ±90,
			// y ±40.
			double x = mXDim / 2, y = mYDim / 2, t = mWallThickness, ro = radius(mOuterFilletRadius), ri = radius(mInnerFilletRadius);
			return new List<ProfileOutline>()
			{
				new ProfileOutline().Add(-x, -y, ro).Add(x, -y, ro).Add(x, y, ro).Add(-x, y, ro),
				new ProfileOutline().Add(-x + t, -y + t, ri).Add(x - t, -y + t, ri).Add(x - t, y - t, ri).Add(-x + t, y - t, ri)
			};
		}
		internal override void ScaleDimensions(double scale)
		{
			// The base scales XDim and YDim first; the wall is always set, while the radii keep
			// NaN when unset.
			base.ScaleDimensions(scale);
			mWallThickness *= scale;
			mInnerFilletRadius = scaled(mInnerFilletRadius, scale);
			mOuterFilletRadius = scaled(mOuterFilletRadius, scale);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The hollow attributes come after the rectangle's XDim and YDim.
			return base.BuildStringSTEP(release) + "," + required(mWallThickness) + "," + optional(mInnerFilletRadius) + "," + optional(mOuterFilletRadius);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mWallThickness = ParserSTEP.StripDouble(str, ref pos, len);
			mInnerFilletRadius = ParserSTEP.StripDouble(str, ref pos, len);
			mOuterFilletRadius = ParserSTEP.StripDouble(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			setDimension(obj, "WallThickness", mWallThickness);
			setDimension(obj, "InnerFilletRadius", mInnerFilletRadius);
			setDimension(obj, "OuterFilletRadius", mOuterFilletRadius);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mWallThickness = jsonDimension(obj, "WallThickness");
			mInnerFilletRadius = jsonDimension(obj, "InnerFilletRadius");
			mOuterFilletRadius = jsonDimension(obj, "OuterFilletRadius");
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "WallThickness", XmlDouble(mWallThickness));
			setAttribute(xml, "InnerFilletRadius", XmlDouble(mInnerFilletRadius));
			setAttribute(xml, "OuterFilletRadius", XmlDouble(mOuterFilletRadius));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mWallThickness = ReadXmlDouble(xml, "WallThickness");
			mInnerFilletRadius = ReadXmlDouble(xml, "InnerFilletRadius");
			mOuterFilletRadius = ReadXmlDouble(xml, "OuterFilletRadius");
		}
	}

	/// <summary>IfcRoundedRectangleProfileDef: a rectangle whose four corners are rounded by RoundingRadius.</summary>
	[Serializable]
	public partial class IfcRoundedRectangleProfileDef : IfcRectangleProfileDef
	{
		internal double mRoundingRadius;

		internal IfcRoundedRectangleProfileDef() : base() { }
		internal IfcRoundedRectangleProfileDef(DatabaseIfc db, IfcRoundedRectangleProfileDef p, DuplicateOptions options) : base(db, p, options) { mRoundingRadius = p.mRoundingRadius; }

		internal override List<ProfileOutline> Outlines()
		{
			// All four corners share RoundingRadius. With XDim 200, YDim 100 and r 10, each
			// corner's tangent points lie 10 from the corner, so ToCurve joins four quarter arcs
			// with straight sides of 180 and 80.
			double x = mXDim / 2, y = mYDim / 2, r = mRoundingRadius;
			return new List<ProfileOutline>() { new ProfileOutline().Add(-x, -y, r).Add(x, -y, r).Add(x, y, r).Add(-x, y, r) };
		}
		/// <summary>
		/// The base scales XDim and YDim; the rounding radius scales with them.
		/// </summary>
		internal override void ScaleDimensions(double scale) { base.ScaleDimensions(scale); mRoundingRadius *= scale; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + required(mRoundingRadius); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRoundingRadius = ParserSTEP.StripDouble(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			setDimension(obj, "RoundingRadius", mRoundingRadius);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mRoundingRadius = jsonDimension(obj, "RoundingRadius");
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "RoundingRadius", XmlDouble(mRoundingRadius));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mRoundingRadius = ReadXmlDouble(xml, "RoundingRadius");
		}
	}

	/// <summary>IfcCircleProfileDef: a disc of Radius about the profile's origin.</summary>
	[Serializable]
	public partial class IfcCircleProfileDef : IfcParameterizedProfileDef
	{
		internal double mRadius;
		public double Radius { get { return mRadius; } set { mRadius = value; } }

		internal IfcCircleProfileDef() : base() { }
		internal IfcCircleProfileDef(DatabaseIfc db, IfcCircleProfileDef p, DuplicateOptions options) : base(db, p, options) { mRadius = p.mRadius; }
		public IfcCircleProfileDef(DatabaseIfc db, string name, double radius) : base(db, name) { mRadius = radius; }
		public IfcCircleProfileDef(DatabaseIfc db, string name, double radius, List<int> genData) : base(db, name, genData) { mRadius = radius; }

		/// <summary>
		/// Equal semi-axes, so ToCurve returns an exact circle and ToPolyline a regular polygon.
		/// </summary>
		internal override List<ProfileOutline> Outlines() { return new List<ProfileOutline>() { ProfileOutline.Ellipse(mRadius, mRadius) }; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + required(mRadius); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRadius = ParserSTEP.StripDouble(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			setDimension(obj, "Radius", mRadius);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mRadius = jsonDimension(obj, "Radius");
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "Radius", XmlDouble(mRadius));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mRadius = ReadXmlDouble(xml, "Radius");
		}
	}

	/// <summary>IfcCircleHollowProfileDef: a tube of outer Radius and wall thickness WallThickness.</summary>
	[Serializable]
	public partial class IfcCircleHollowProfileDef : IfcCircleProfileDef
	{
		internal double mWallThickness;
		public double WallThickness { get { return mWallThickness; } set { mWallThickness = value; } }

		internal IfcCircleHollowProfileDef() : base() { }
		internal IfcCircleHollowProfileDef(DatabaseIfc db, IfcCircleHollowProfileDef p, DuplicateOptions options) : base(db, p, options) { mWallThickness = p.mWallThickness; }
		public IfcCircleHollowProfileDef(DatabaseIfc db, string name, double radius, double wallThickness) : base(db, name, radius) { mWallThickness = wallThickness; }
		public IfcCircleHollowProfileDef(DatabaseIfc db, string name, double radius, double wallThickness, List<int> genData) : base(db, name, radius, genData) { mWallThickness = wallThickness; }

		internal override List<ProfileOutline> Outlines()
		{
			// The inner circle is the outer radius less the wall: radius 50 with wall 5 leaves an
			// inner circle of 45.
			return new List<ProfileOutline>() { ProfileOutline.Ellipse(mRadius, mRadius), ProfileOutline.Ellipse(mRadius - mWallThickness, mRadius - mWallThickness) };
		}
		/// <summary>
		/// The wall follows Radius, required.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + required(mWallThickness); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mWallThickness = ParserSTEP.StripDouble(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			setDimension(obj, "WallThickness", mWallThickness);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mWallThickness = jsonDimension(obj, "WallThickness");
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "WallThickness", XmlDouble(mWallThickness));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mWallThickness = ReadXmlDouble(xml, "WallThickness");
		}
	}

	/// <summary>IfcEllipseProfileDef: SemiAxis1 along the profile's X, SemiAxis2 along its Y.</summary>
	[Serializable]
	public partial class IfcEllipseProfileDef : IfcParameterizedProfileDef
	{
		internal double mSemiAxis1, mSemiAxis2;

		internal IfcEllipseProfileDef() : base() { }
		internal IfcEllipseProfileDef(DatabaseIfc db, IfcEllipseProfileDef p, DuplicateOptions options) : base(db, p, options) { mSemiAxis1 = p.mSemiAxis1; mSemiAxis2 = p.mSemiAxis2; }
		public IfcEllipseProfileDef(DatabaseIfc db, string name, double semiAxis1, double semiAxis2) : base(db, name) { mSemiAxis1 = semiAxis1; mSemiAxis2 = semiAxis2; }

		/// <summary>
		/// A single ellipse outline; ToCurve returns an exact circle when the two semi-axes are
		/// equal.
		/// </summary>
		internal override List<ProfileOutline> Outlines() { return new List<ProfileOutline>() { ProfileOutline.Ellipse(mSemiAxis1, mSemiAxis2) }; }
		/// <summary>
		/// Both semi-axes scale; there are no optional values to keep unset.
		/// </summary>
		internal override void ScaleDimensions(double scale) { mSemiAxis1 *= scale; mSemiAxis2 *= scale; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + required(mSemiAxis1) + "," + required(mSemiAxis2); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mSemiAxis1 = ParserSTEP.StripDouble(str, ref pos, len);
			mSemiAxis2 = ParserSTEP.StripDouble(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			setDimension(obj, "SemiAxis1", mSemiAxis1);
			setDimension(obj, "SemiAxis2", mSemiAxis2);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mSemiAxis1 = jsonDimension(obj, "SemiAxis1");
			mSemiAxis2 = jsonDimension(obj, "SemiAxis2");
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "SemiAxis1", XmlDouble(mSemiAxis1));
			setAttribute(xml, "SemiAxis2", XmlDouble(mSemiAxis2));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mSemiAxis1 = ReadXmlDouble(xml, "SemiAxis1");
			mSemiAxis2 = ReadXmlDouble(xml, "SemiAxis2");
		}
	}

	/// <summary>
	/// IfcIShapeProfileDef: a symmetric I section centred on its bounding box; web along Y. The
	/// flange slope (IFC4) is kept and written, the outline draws parallel flange faces.
	/// </summary>
	[Serializable]
	public partial class IfcIShapeProfileDef : IfcParameterizedProfileDef
	{
		/// <summary>
		/// The four section dimensions are required; FilletRadius, FlangeEdgeRadius and FlangeSlope
		/// start as NaN, meaning unset.
		/// </summary>
		internal double mOverallWidth, mOverallDepth, mWebThickness, mFlangeThickness, mFilletRadius = double.NaN, mFlangeEdgeRadius = double.NaN, mFlangeSlope = double.NaN;
		public double OverallWidth { get { return mOverallWidth; } set { mOverallWidth = value; } }
		public double OverallDepth { get { return mOverallDepth; } set { mOverallDepth = value; } }
		public double WebThickness { get { return mWebThickness; } set { mWebThickness = value; } }
		public double FlangeThickness { get { return mFlangeThickness; } set { mFlangeThickness = value; } }
		public double FilletRadius { get { return mFilletRadius; } set { mFilletRadius = value; } }
		public double FlangeEdgeRadius { get { return mFlangeEdgeRadius; } set { mFlangeEdgeRadius = value; } }

		internal IfcIShapeProfileDef() : base() { }
		internal IfcIShapeProfileDef(DatabaseIfc db, IfcIShapeProfileDef p, DuplicateOptions options) : base(db, p, options)
		{
			mOverallWidth = p.mOverallWidth; mOverallDepth = p.mOverallDepth; mWebThickness = p.mWebThickness; mFlangeThickness = p.mFlangeThickness;
			mFilletRadius = p.mFilletRadius; mFlangeEdgeRadius = p.mFlangeEdgeRadius; mFlangeSlope = p.mFlangeSlope;
		}
		public IfcIShapeProfileDef(DatabaseIfc db, string name, double overallWidth, double overallDepth, double webThickness, double flangeThickness) : base(db, name)
		{
			mOverallWidth = overallWidth; mOverallDepth = overallDepth; mWebThickness = webThickness; mFlangeThickness = flangeThickness;
		}

		internal override List<ProfileOutline> Outlines()
		{
			// x and w are half the overall width and half the web thickness; t is the full flange
			// thickness.
			double x = mOverallWidth / 2, y = mOverallDepth / 2, w = mWebThickness / 2, t = mFlangeThickness, r = radius(mFilletRadius), e = radius(mFlangeEdgeRadius);
			// Twelve corners run anticlockwise from the bottom left. Flange tips get the edge
			// radius, web roots the fillet radius, and outer corners stay sharp. Example: width
			// 200, depth 400, web 10 and flange 20 put the flange faces at y −200, −180, 180 and
			// 200 and the web faces at x ±5.
			return new List<ProfileOutline>() { new ProfileOutline().Add(-x, -y).Add(x, -y).Add(x, -y + t, e).Add(w, -y + t, r).Add(w, y - t, r).Add(x, y - t, e)
				.Add(x, y).Add(-x, y).Add(-x, y - t, e).Add(-w, y - t, r).Add(-w, -y + t, r).Add(-x, -y + t, e) };
		}
		/// <summary>
		/// All lengths scale; unset radii stay NaN, and the slope is left as it is.
		/// </summary>
		internal override void ScaleDimensions(double scale)
		{
			mOverallWidth *= scale; mOverallDepth *= scale; mWebThickness *= scale; mFlangeThickness *= scale;
			mFilletRadius = scaled(mFilletRadius, scale);
			mFlangeEdgeRadius = scaled(mFlangeEdgeRadius, scale);
		}
		/// <summary>IFC2x3 has no flange edge radius and slope.</summary>
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// FilletRadius is optional in every release; edge radius and slope are appended only
			// from IFC4.
			return base.BuildStringSTEP(release) + "," + required(mOverallWidth) + "," + required(mOverallDepth) + "," + required(mWebThickness) + "," + required(mFlangeThickness) + "," + optional(mFilletRadius) +
				(release < ReleaseVersion.IFC4 ? "" : "," + optional(mFlangeEdgeRadius) + "," + optional(mFlangeSlope));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mOverallWidth = ParserSTEP.StripDouble(str, ref pos, len);
			mOverallDepth = ParserSTEP.StripDouble(str, ref pos, len);
			mWebThickness = ParserSTEP.StripDouble(str, ref pos, len);
			mFlangeThickness = ParserSTEP.StripDouble(str, ref pos, len);
			mFilletRadius = ParserSTEP.StripDouble(str, ref pos, len);
			// Older files carry no edge radius or slope, so those fields stay NaN.
			if (release >= ReleaseVersion.IFC4)
			{
				mFlangeEdgeRadius = ParserSTEP.StripDouble(str, ref pos, len);
				mFlangeSlope = ParserSTEP.StripDouble(str, ref pos, len);
			}
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			setDimension(obj, "OverallWidth", mOverallWidth);
			setDimension(obj, "OverallDepth", mOverallDepth);
			setDimension(obj, "WebThickness", mWebThickness);
			setDimension(obj, "FlangeThickness", mFlangeThickness);
			setDimension(obj, "FilletRadius", mFilletRadius);
			setDimension(obj, "FlangeEdgeRadius", mFlangeEdgeRadius);
			// JSON always gets the slope when it is set, whatever the release.
			setDimension(obj, "FlangeSlope", mFlangeSlope);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mOverallWidth = jsonDimension(obj, "OverallWidth");
			mOverallDepth = jsonDimension(obj, "OverallDepth");
			mWebThickness = jsonDimension(obj, "WebThickness");
			mFlangeThickness = jsonDimension(obj, "FlangeThickness");
			mFilletRadius = jsonDimension(obj, "FilletRadius");
			mFlangeEdgeRadius = jsonDimension(obj, "FlangeEdgeRadius");
			mFlangeSlope = jsonDimension(obj, "FlangeSlope");
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "OverallWidth", XmlDouble(mOverallWidth));
			setAttribute(xml, "OverallDepth", XmlDouble(mOverallDepth));
			setAttribute(xml, "WebThickness", XmlDouble(mWebThickness));
			setAttribute(xml, "FlangeThickness", XmlDouble(mFlangeThickness));
			setAttribute(xml, "FilletRadius", XmlDouble(mFilletRadius));
			setAttribute(xml, "FlangeEdgeRadius", XmlDouble(mFlangeEdgeRadius));
			setAttribute(xml, "FlangeSlope", XmlDouble(mFlangeSlope));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mOverallWidth = ReadXmlDouble(xml, "OverallWidth");
			mOverallDepth = ReadXmlDouble(xml, "OverallDepth");
			mWebThickness = ReadXmlDouble(xml, "WebThickness");
			mFlangeThickness = ReadXmlDouble(xml, "FlangeThickness");
			mFilletRadius = ReadXmlDouble(xml, "FilletRadius");
			mFlangeEdgeRadius = ReadXmlDouble(xml, "FlangeEdgeRadius");
			mFlangeSlope = ReadXmlDouble(xml, "FlangeSlope");
		}
	}

	/// <summary>
	/// IfcAsymmetricIShapeProfileDef: an I section whose flanges differ, centred on its bounding
	/// box. IFC2x3 had it as an I shape with a top flange (OverallWidth = bottom flange width …
	/// and a centre of gravity); it is written in that form for IFC2x3.
	/// </summary>
	[Serializable]
	public partial class IfcAsymmetricIShapeProfileDef : IfcParameterizedProfileDef
	{
		internal double mBottomFlangeWidth, mOverallDepth, mWebThickness, mBottomFlangeThickness, mBottomFlangeFilletRadius = double.NaN;
		internal double mTopFlangeWidth = double.NaN, mTopFlangeThickness = double.NaN, mTopFlangeFilletRadius = double.NaN;
		internal double mBottomFlangeEdgeRadius = double.NaN, mBottomFlangeSlope = double.NaN, mTopFlangeEdgeRadius = double.NaN, mTopFlangeSlope = double.NaN;
		public double BottomFlangeWidth { get { return mBottomFlangeWidth; } set { mBottomFlangeWidth = value; } }
		public double OverallDepth { get { return mOverallDepth; } set { mOverallDepth = value; } }
		public double WebThickness { get { return mWebThickness; } set { mWebThickness = value; } }
		public double BottomFlangeThickness { get { return mBottomFlangeThickness; } set { mBottomFlangeThickness = value; } }
		public double BottomFlangeFilletRadius { get { return mBottomFlangeFilletRadius; } set { mBottomFlangeFilletRadius = value; } }
		public double TopFlangeWidth { get { return mTopFlangeWidth; } set { mTopFlangeWidth = value; } }
		public double TopFlangeThickness { get { return mTopFlangeThickness; } set { mTopFlangeThickness = value; } }
		public double TopFlangeFilletRadius { get { return mTopFlangeFilletRadius; } set { mTopFlangeFilletRadius = value; } }
		public double BottomFlangeEdgeRadius { get { return mBottomFlangeEdgeRadius; } set { mBottomFlangeEdgeRadius = value; } }
		public double TopFlangeEdgeRadius { get { return mTopFlangeEdgeRadius; } set { mTopFlangeEdgeRadius = value; } }

		internal IfcAsymmetricIShapeProfileDef() : base() { }
		internal IfcAsymmetricIShapeProfileDef(DatabaseIfc db, IfcAsymmetricIShapeProfileDef p, DuplicateOptions options) : base(db, p, options)
		{
			mBottomFlangeWidth = p.mBottomFlangeWidth; mOverallDepth = p.mOverallDepth; mWebThickness = p.mWebThickness; mBottomFlangeThickness = p.mBottomFlangeThickness;
			mBottomFlangeFilletRadius = p.mBottomFlangeFilletRadius; mTopFlangeWidth = p.mTopFlangeWidth; mTopFlangeThickness = p.mTopFlangeThickness;
			mTopFlangeFilletRadius = p.mTopFlangeFilletRadius; mBottomFlangeEdgeRadius = p.mBottomFlangeEdgeRadius; mBottomFlangeSlope = p.mBottomFlangeSlope;
			mTopFlangeEdgeRadius = p.mTopFlangeEdgeRadius; mTopFlangeSlope = p.mTopFlangeSlope;
		}
		/// <summary>The top flange takes the bottom flange's thickness until TopFlangeThickness is set.</summary>
		public IfcAsymmetricIShapeProfileDef(DatabaseIfc db, string name, double bottomFlangeWidth, double overallDepth, double webThickness, double bottomFlangeThickness, double topFlangeWidth) : base(db, name)
		{
			mBottomFlangeWidth = bottomFlangeWidth; mOverallDepth = overallDepth; mWebThickness = webThickness; mBottomFlangeThickness = bottomFlangeThickness; mTopFlangeWidth = topFlangeWidth;
		}

		internal override List<ProfileOutline> Outlines()
		{
			// An unset top flange width falls back to the bottom flange width, and widths are
			// halved about the centre line.
			double bottom = mBottomFlangeWidth / 2, top = (double.IsNaN(mTopFlangeWidth) ? mBottomFlangeWidth : mTopFlangeWidth) / 2, y = mOverallDepth / 2, w = mWebThickness / 2;
			// An unset top flange thickness takes the bottom flange's thickness, so a section
			// built with only the bottom values draws as a symmetric I.
			double tb = mBottomFlangeThickness, tt = double.IsNaN(mTopFlangeThickness) ? tb : mTopFlangeThickness;
			double rb = radius(mBottomFlangeFilletRadius), rt = radius(mTopFlangeFilletRadius), eb = radius(mBottomFlangeEdgeRadius), et = radius(mTopFlangeEdgeRadius);
			// Same corner order as IfcIShapeProfileDef, with bottom values on the lower flange and
			// top values on the upper one.
			return new List<ProfileOutline>() { new ProfileOutline().Add(-bottom, -y).Add(bottom, -y).Add(bottom, -y + tb, eb).Add(w, -y + tb, rb).Add(w, y - tt, rt).Add(top, y - tt, et)
				.Add(top, y).Add(-top, y).Add(-top, y - tt, et).Add(-w, y - tt, rt).Add(-w, -y + tb, rb).Add(-bottom, -y + tb, eb) };
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Before IFC4, the top flange width is written as a required value, with the bottom
			// flange width used when it is unset; from IFC4 it is optional.
			string result = base.BuildStringSTEP(release) + "," + required(mBottomFlangeWidth) + "," + required(mOverallDepth) + "," + required(mWebThickness) + "," + required(mBottomFlangeThickness) + "," +
				optional(mBottomFlangeFilletRadius) + "," + (release < ReleaseVersion.IFC4 && double.IsNaN(mTopFlangeWidth) ? required(mBottomFlangeWidth) : optional(mTopFlangeWidth)) + "," +
				optional(mTopFlangeThickness) + "," + optional(mTopFlangeFilletRadius);
			// IFC2x3 ends with one unset attribute; IFC4 appends the two edge radii and two
			// slopes.
			return result + (release < ReleaseVersion.IFC4 ? ",$" : "," + optional(mBottomFlangeEdgeRadius) + "," + optional(mBottomFlangeSlope) + "," + optional(mTopFlangeEdgeRadius) + "," + optional(mTopFlangeSlope));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mBottomFlangeWidth = ParserSTEP.StripDouble(str, ref pos, len);
			mOverallDepth = ParserSTEP.StripDouble(str, ref pos, len);
			mWebThickness = ParserSTEP.StripDouble(str, ref pos, len);
			mBottomFlangeThickness = ParserSTEP.StripDouble(str, ref pos, len);
			mBottomFlangeFilletRadius = ParserSTEP.StripDouble(str, ref pos, len);
			mTopFlangeWidth = ParserSTEP.StripDouble(str, ref pos, len);
			mTopFlangeThickness = ParserSTEP.StripDouble(str, ref pos, len);
			mTopFlangeFilletRadius = ParserSTEP.StripDouble(str, ref pos, len);
			// The last IFC2x3 field is skipped, so the edge radii and slopes stay NaN for older
			// files.
			if (release < ReleaseVersion.IFC4)
				ParserSTEP.StripField(str, ref pos, len);
			else
			{
				mBottomFlangeEdgeRadius = ParserSTEP.StripDouble(str, ref pos, len);
				mBottomFlangeSlope = ParserSTEP.StripDouble(str, ref pos, len);
				mTopFlangeEdgeRadius = ParserSTEP.StripDouble(str, ref pos, len);
				mTopFlangeSlope = ParserSTEP.StripDouble(str, ref pos, len);
			}
		}
		/// <summary>
		/// The names follow the order of values() and setValues, index by index; all three must
		/// change together.
		/// </summary>
		static readonly string[] mJsonNames = { "BottomFlangeWidth", "OverallDepth", "WebThickness", "BottomFlangeThickness", "BottomFlangeFilletRadius", "TopFlangeWidth", "TopFlangeThickness", "TopFlangeFilletRadius", "BottomFlangeEdgeRadius", "BottomFlangeSlope", "TopFlangeEdgeRadius", "TopFlangeSlope" };
		double[] values()
		{
			// Twelve values in mJsonNames order, with unset ones as NaN.
			return new double[] { mBottomFlangeWidth, mOverallDepth, mWebThickness, mBottomFlangeThickness, mBottomFlangeFilletRadius, mTopFlangeWidth, mTopFlangeThickness, mTopFlangeFilletRadius, mBottomFlangeEdgeRadius, mBottomFlangeSlope, mTopFlangeEdgeRadius, mTopFlangeSlope };
		}
		void setValues(double[] v)
		{
			// Expects twelve values in mJsonNames order; JSON or XML names that are missing arrive
			// as NaN.
			mBottomFlangeWidth = v[0]; mOverallDepth = v[1]; mWebThickness = v[2]; mBottomFlangeThickness = v[3]; mBottomFlangeFilletRadius = v[4]; mTopFlangeWidth = v[5];
			mTopFlangeThickness = v[6]; mTopFlangeFilletRadius = v[7]; mBottomFlangeEdgeRadius = v[8]; mBottomFlangeSlope = v[9]; mTopFlangeEdgeRadius = v[10]; mTopFlangeSlope = v[11];
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			double[] v = values();
			for (int i = 0; i < mJsonNames.Length; i++)
				setDimension(obj, mJsonNames[i], v[i]);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			setValues(mJsonNames.Select(x => jsonDimension(obj, x)).ToArray());
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			double[] v = values();
			for (int i = 0; i < mJsonNames.Length; i++)
				setAttribute(xml, mJsonNames[i], XmlDouble(v[i]));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			setValues(mJsonNames.Select(x => ReadXmlDouble(xml, x)).ToArray());
		}
	}

	/// <summary>
	/// IfcLShapeProfileDef: an angle centred on its bounding box, the vertical leg (Depth) on the
	/// left, the horizontal leg (Width, else Depth) at the bottom. Leg slope is kept, not drawn.
	/// </summary>
	[Serializable]
	public partial class IfcLShapeProfileDef : IfcParameterizedProfileDef
	{
		/// <summary>
		/// Width defaults to NaN: an unset width means equal legs, and Outlines uses Depth for it.
		/// </summary>
		internal double mDepth, mWidth = double.NaN, mThickness, mFilletRadius = double.NaN, mEdgeRadius = double.NaN, mLegSlope = double.NaN;
		public double Depth { get { return mDepth; } set { mDepth = value; } }
		public double Width { get { return mWidth; } set { mWidth = value; } }
		public double Thickness { get { return mThickness; } set { mThickness = value; } }
		public double FilletRadius { get { return mFilletRadius; } set { mFilletRadius = value; } }
		public double EdgeRadius { get { return mEdgeRadius; } set { mEdgeRadius = value; } }

		internal IfcLShapeProfileDef() : base() { }
		/// <summary>
		/// The Dimensions getter builds a new array, so the copy shares no storage with the source.
		/// </summary>
		internal IfcLShapeProfileDef(DatabaseIfc db, IfcLShapeProfileDef p, DuplicateOptions options) : base(db, p, options) { Dimensions = p.Dimensions; }
		public IfcLShapeProfileDef(DatabaseIfc db, string name, double depth, double width, double thickness) : base(db, name) { mDepth = depth; mWidth = width; mThickness = thickness; }

		static readonly string[] mNames = { "Depth", "Width", "Thickness", "FilletRadius", "EdgeRadius", "LegSlope" };
		internal override string[] DimensionNames { get { return mNames; } }
		/// <summary>Width is optional (IFC) but written second, so only Depth leads as required.</summary>
		internal override int RequiredCount { get { return 1; } }
		/// <summary>
		/// IFC2x3 gets two unset attributes after the row.
		/// </summary>
		internal override int Ifc2x3Trailing { get { return 2; } }
		internal override double[] Dimensions
		{
			get { return new double[] { mDepth, mWidth, mThickness, mFilletRadius, mEdgeRadius, mLegSlope }; }
			set { mDepth = value[0]; mWidth = value[1]; mThickness = value[2]; mFilletRadius = value[3]; mEdgeRadius = value[4]; mLegSlope = value[5]; }
		}
		internal override List<ProfileOutline> Outlines()
		{
			// Six corners run anticlockwise from the bottom left. Example: depth 100, width unset
			// and thickness 10 give x = y = 50 and corners (−50,−50), (50,−50), (50,−40),
			// (−40,−40), (−40,50), (−50,50); the leg tips take the edge radius and the inner root
			// takes the fillet radius.
			double width = double.IsNaN(mWidth) ? mDepth : mWidth, x = width / 2, y = mDepth / 2, t = mThickness, e = radius(mEdgeRadius);
			return new List<ProfileOutline>() { new ProfileOutline().Add(-x, -y).Add(x, -y).Add(x, -y + t, e).Add(-x + t, -y + t, radius(mFilletRadius)).Add(-x + t, y, e).Add(-x, y) };
		}
	}

	/// <summary>IfcTShapeProfileDef: a tee centred on its bounding box, the flange at the top. Slopes are kept, not drawn.</summary>
	[Serializable]
	public partial class IfcTShapeProfileDef : IfcParameterizedProfileDef
	{
		/// <summary>
		/// Four required dimensions; the radii and slopes start as NaN, meaning unset.
		/// </summary>
		internal double mDepth, mFlangeWidth, mWebThickness, mFlangeThickness, mFilletRadius = double.NaN, mFlangeEdgeRadius = double.NaN, mWebEdgeRadius = double.NaN, mWebSlope = double.NaN, mFlangeSlope = double.NaN;

		internal IfcTShapeProfileDef() : base() { }
		internal IfcTShapeProfileDef(DatabaseIfc db, IfcTShapeProfileDef p, DuplicateOptions options) : base(db, p, options) { Dimensions = p.Dimensions; }
		public IfcTShapeProfileDef(DatabaseIfc db, string name, double depth, double flangeWidth, double webThickness, double flangeThickness) : base(db, name)
		{
			mDepth = depth; mFlangeWidth = flangeWidth; mWebThickness = webThickness; mFlangeThickness = flangeThickness;
		}

		static readonly string[] mNames = { "Depth", "FlangeWidth", "WebThickness", "FlangeThickness", "FilletRadius", "FlangeEdgeRadius", "WebEdgeRadius", "WebSlope", "FlangeSlope" };
		internal override string[] DimensionNames { get { return mNames; } }
		internal override int RequiredCount { get { return 4; } }
		/// <summary>
		/// One unset attribute follows the row in IFC2x3.
		/// </summary>
		internal override int Ifc2x3Trailing { get { return 1; } }
		internal override double[] Dimensions
		{
			get { return new double[] { mDepth, mFlangeWidth, mWebThickness, mFlangeThickness, mFilletRadius, mFlangeEdgeRadius, mWebEdgeRadius, mWebSlope, mFlangeSlope }; }
			set { mDepth = value[0]; mFlangeWidth = value[1]; mWebThickness = value[2]; mFlangeThickness = value[3]; mFilletRadius = value[4]; mFlangeEdgeRadius = value[5]; mWebEdgeRadius = value[6]; mWebSlope = value[7]; mFlangeSlope = value[8]; }
		}
		internal override List<ProfileOutline> Outlines()
		{
			// w is half the web thickness; we rounds the web foot corners, r the roots under the
			// flange, and e the flange tips.
			double x = mFlangeWidth / 2, y = mDepth / 2, w = mWebThickness / 2, t = mFlangeThickness, r = radius(mFilletRadius), e = radius(mFlangeEdgeRadius), we = radius(mWebEdgeRadius);
			// Eight corners start at the web's bottom left. Example: depth 200, flange width 150,
			// web 10 and flange 15 give a web at x ±5 from y −100 to 85, and a flange at x ±75
			// from y 85 to 100.
			return new List<ProfileOutline>() { new ProfileOutline().Add(-w, -y, we).Add(w, -y, we).Add(w, y - t, r).Add(x, y - t, e).Add(x, y).Add(-x, y).Add(-x, y - t, e).Add(-w, y - t, r) };
		}
	}

	/// <summary>IfcUShapeProfileDef: a channel centred on its bounding box, the web on the left. Flange slope is kept, not drawn.</summary>
	[Serializable]
	public partial class IfcUShapeProfileDef : IfcParameterizedProfileDef
	{
		/// <summary>
		/// FilletRadius, EdgeRadius and FlangeSlope start as NaN, meaning unset.
		/// </summary>
		internal double mDepth, mFlangeWidth, mWebThickness, mFlangeThickness, mFilletRadius = double.NaN, mEdgeRadius = double.NaN, mFlangeSlope = double.NaN;
		public double FilletRadius { get { return mFilletRadius; } set { mFilletRadius = value; } }
		public double EdgeRadius { get { return mEdgeRadius; } set { mEdgeRadius = value; } }

		internal IfcUShapeProfileDef() : base() { }
		internal IfcUShapeProfileDef(DatabaseIfc db, IfcUShapeProfileDef p, DuplicateOptions options) : base(db, p, options) { Dimensions = p.Dimensions; }
		public IfcUShapeProfileDef(DatabaseIfc db, string name, double depth, double flangeWidth, double webThickness, double flangeThickness) : base(db, name)
		{
			mDepth = depth; mFlangeWidth = flangeWidth; mWebThickness = webThickness; mFlangeThickness = flangeThickness;
		}

		static readonly string[] mNames = { "Depth", "FlangeWidth", "WebThickness", "FlangeThickness", "FilletRadius", "EdgeRadius", "FlangeSlope" };
		internal override string[] DimensionNames { get { return mNames; } }
		internal override int RequiredCount { get { return 4; } }
		internal override int Ifc2x3Trailing { get { return 1; } }
		internal override double[] Dimensions
		{
			get { return new double[] { mDepth, mFlangeWidth, mWebThickness, mFlangeThickness, mFilletRadius, mEdgeRadius, mFlangeSlope }; }
			set { mDepth = value[0]; mFlangeWidth = value[1]; mWebThickness = value[2]; mFlangeThickness = value[3]; mFilletRadius = value[4]; mEdgeRadius = value[5]; mFlangeSlope = value[6]; }
		}
		internal override List<ProfileOutline> Outlines()
		{
			// The web takes its full thickness from the left edge. Example: depth 200, flange
			// width 80, web 6 and flange 10 give x = 40 with the web's inner face at x = −34, and
			// flanges from y −100 to −90 and from 90 to 100.
			double x = mFlangeWidth / 2, y = mDepth / 2, w = mWebThickness, t = mFlangeThickness, r = radius(mFilletRadius), e = radius(mEdgeRadius);
			return new List<ProfileOutline>() { new ProfileOutline().Add(-x, -y).Add(x, -y).Add(x, -y + t, e).Add(-x + w, -y + t, r).Add(-x + w, y - t, r).Add(x, y - t, e).Add(x, y).Add(-x, y) };
		}
	}

	/// <summary>
	/// IfcCShapeProfileDef: a cold-formed channel with lips of length Girth (none when Girth is
	/// no more than the wall), centred on its bounding box, the web on the left; the outer corners
	/// are rounded by the internal fillet radius plus the wall.
	/// </summary>
	[Serializable]
	public partial class IfcCShapeProfileDef : IfcParameterizedProfileDef
	{
		/// <summary>
		/// InternalFilletRadius starts as NaN, meaning unset, which draws sharp corners.
		/// </summary>
		internal double mDepth, mWidth, mWallThickness, mGirth, mInternalFilletRadius = double.NaN;
		public double Depth { get { return mDepth; } set { mDepth = value; } }
		public double Width { get { return mWidth; } set { mWidth = value; } }
		public double WallThickness { get { return mWallThickness; } set { mWallThickness = value; } }
		public double Girth { get { return mGirth; } set { mGirth = value; } }
		public double InternalFilletRadius { get { return mInternalFilletRadius; } set { mInternalFilletRadius = value; } }

		internal IfcCShapeProfileDef() : base() { }
		internal IfcCShapeProfileDef(DatabaseIfc db, IfcCShapeProfileDef p, DuplicateOptions options) : base(db, p, options) { Dimensions = p.Dimensions; }
		public IfcCShapeProfileDef(DatabaseIfc db, string name, double depth, double width, double wallThickness, double girth) : base(db, name)
		{
			mDepth = depth; mWidth = width; mWallThickness = wallThickness; mGirth = girth;
		}

		static readonly string[] mNames = { "Depth", "Width", "WallThickness", "Girth", "InternalFilletRadius" };
		internal override string[] DimensionNames { get { return mNames; } }
		internal override int RequiredCount { get { return 4; } }
		internal override int Ifc2x3Trailing { get { return 1; } }
		internal override double[] Dimensions
		{
			get { return new double[] { mDepth, mWidth, mWallThickness, mGirth, mInternalFilletRadius }; }
			set { mDepth = value[0]; mWidth = value[1]; mWallThickness = value[2]; mGirth = value[3]; mInternalFilletRadius = value[4]; }
		}
		internal override List<ProfileOutline> Outlines()
		{
			// Outer corners take the inner radius plus the wall, so inner and outer arcs share a
			// centre (ri 3 and wall 2 give ro 5); with no inner radius the outer corners stay
			// sharp too.
			double x = mWidth / 2, y = mDepth / 2, t = mWallThickness, g = mGirth, ri = radius(mInternalFilletRadius), ro = ri > 0 ? ri + t : 0;
			ProfileOutline outline = new ProfileOutline().Add(-x, -y, ro).Add(x, -y, ro);
			// A lip is drawn only when the girth exceeds the wall: the path goes up the lip's
			// outer face to −y + g, across to its inner face, and down to the inner corner.
			// Example: depth 200, width 75, wall 2 and girth 20 give a lip at x 35.5 to 37.5, from
			// y −100 to −80. Otherwise the bottom flange ends square at −y + t.
			if (g > t)
				outline.Add(x, -y + g).Add(x - t, -y + g).Add(x - t, -y + t, ri);
			else
				outline.Add(x, -y + t);
			// The web's inner face, with both inner corners rounded by the internal fillet radius.
			outline.Add(-x + t, -y + t, ri).Add(-x + t, y - t, ri);
			// The top lip mirrors the bottom one about the X axis, run in the opposite direction
			// to keep the loop anticlockwise.
			if (g > t)
				outline.Add(x - t, y - t, ri).Add(x - t, y - g).Add(x, y - g);
			else
				outline.Add(x, y - t);
			// The loop closes across the top, with both outer corners rounded by ro.
			return new List<ProfileOutline>() { outline.Add(x, y, ro).Add(-x, y, ro) };
		}
	}

	/// <summary>
	/// IfcZShapeProfileDef: a Z section centred on the web's centre; each flange runs FlangeWidth
	/// from the web's far face, the bottom one to the right, the top one to the left.
	/// </summary>
	[Serializable]
	public partial class IfcZShapeProfileDef : IfcParameterizedProfileDef
	{
		internal double mDepth, mFlangeWidth, mWebThickness, mFlangeThickness, mFilletRadius = double.NaN, mEdgeRadius = double.NaN;

		internal IfcZShapeProfileDef() : base() { }
		internal IfcZShapeProfileDef(DatabaseIfc db, IfcZShapeProfileDef p, DuplicateOptions options) : base(db, p, options) { Dimensions = p.Dimensions; }
		public IfcZShapeProfileDef(DatabaseIfc db, string name, double depth, double flangeWidth, double webThickness, double flangeThickness) : base(db, name)
		{
			mDepth = depth; mFlangeWidth = flangeWidth; mWebThickness = webThickness; mFlangeThickness = flangeThickness;
		}

		static readonly string[] mNames = { "Depth", "FlangeWidth", "WebThickness", "FlangeThickness", "FilletRadius", "EdgeRadius" };
		internal override string[] DimensionNames { get { return mNames; } }
		/// <summary>
		/// No IFC2x3 trailing attributes are overridden, so nothing is appended after the row.
		/// </summary>
		internal override int RequiredCount { get { return 4; } }
		internal override double[] Dimensions
		{
			get { return new double[] { mDepth, mFlangeWidth, mWebThickness, mFlangeThickness, mFilletRadius, mEdgeRadius }; }
			set { mDepth = value[0]; mFlangeWidth = value[1]; mWebThickness = value[2]; mFlangeThickness = value[3]; mFilletRadius = value[4]; mEdgeRadius = value[5]; }
		}
		internal override List<ProfileOutline> Outlines()
		{
			// The origin lies at the web's centre, and the flange width is measured from the web's
			// far face. Example: depth 200, flange 75 and web 6 give a bottom flange from x −3 to
			// 72 and a top flange from x −72 to 3.
			double b = mFlangeWidth, y = mDepth / 2, w = mWebThickness / 2, t = mFlangeThickness, r = radius(mFilletRadius), e = radius(mEdgeRadius);
			return new List<ProfileOutline>() { new ProfileOutline().Add(-w, -y).Add(b - w, -y).Add(b - w, -y + t, e).Add(w, -y + t, r).Add(w, y).Add(w - b, y).Add(w - b, y - t, e).Add(-w, y - t, r) };
		}
	}

	/// <summary>
	/// IfcTrapeziumProfileDef: bottom side BottomXDim centred on the profile's X axis at -YDim/2,
	/// top side TopXDim starting TopXOffset to the right of the bottom left corner.
	/// </summary>
	[Serializable]
	public partial class IfcTrapeziumProfileDef : IfcParameterizedProfileDef
	{
		internal double mBottomXDim, mTopXDim, mYDim, mTopXOffset;

		internal IfcTrapeziumProfileDef() : base() { }
		internal IfcTrapeziumProfileDef(DatabaseIfc db, IfcTrapeziumProfileDef p, DuplicateOptions options) : base(db, p, options) { Dimensions = p.Dimensions; }
		public IfcTrapeziumProfileDef(DatabaseIfc db, string name, double bottomXDim, double topXDim, double yDim, double topXOffset) : base(db, name)
		{
			mBottomXDim = bottomXDim; mTopXDim = topXDim; mYDim = yDim; mTopXOffset = topXOffset;
		}

		static readonly string[] mNames = { "BottomXDim", "TopXDim", "YDim", "TopXOffset" };
		internal override string[] DimensionNames { get { return mNames; } }
		/// <summary>
		/// All four trapezium dimensions are required.
		/// </summary>
		internal override int RequiredCount { get { return 4; } }
		internal override double[] Dimensions
		{
			get { return new double[] { mBottomXDim, mTopXDim, mYDim, mTopXOffset }; }
			set { mBottomXDim = value[0]; mTopXDim = value[1]; mYDim = value[2]; mTopXOffset = value[3]; }
		}
		internal override List<ProfileOutline> Outlines()
		{
			double x = mBottomXDim / 2, y = mYDim / 2;
			// Example: bottom 100, top 60, YDim 50 and offset 20 give (−50,−25), (50,−25),
			// (30,25), (−30,25); the offset is measured from the bottom-left corner, not from the
			// centre.
			return new List<ProfileOutline>() { new ProfileOutline().Add(-x, -y).Add(x, -y).Add(-x + mTopXOffset + mTopXDim, y).Add(-x + mTopXOffset, y) };
		}
	}

	/// <summary>IfcArbitraryOpenProfileDef: an open curve (a curve profile, or a centre line with a thickness).</summary>
	[Serializable]
	public partial class IfcArbitraryOpenProfileDef : IfcProfileDef
	{
		internal IfcBoundedCurve mCurve;
		public IfcBoundedCurve Curve { get { return mCurve; } set { mCurve = value; } }

		internal IfcArbitraryOpenProfileDef() : base() { }
		internal IfcArbitraryOpenProfileDef(DatabaseIfc db, IfcArbitraryOpenProfileDef p, DuplicateOptions options) : base(db, p, options) { mCurve = db.Factory.Duplicate(p.mCurve, options); }
		/// <summary>
		/// The profile type is CURVE, because an open curve bounds no area.
		/// </summary>
		public IfcArbitraryOpenProfileDef(string name, IfcBoundedCurve curve) : base(curve.ModelContext, name) { mCurve = curve; mProfileType = IfcProfileTypeEnum.CURVE; }

		/// <summary>
		/// The precise flag is not used; the curve is converted with tol given for both of
		/// ToRhinoCurve's arguments, and an absent curve gives null.
		/// </summary>
		protected override Curve calcPerimeter(bool precise, double tol) { return mCurve?.ToRhinoCurve(tol, tol); }
		protected override Polyline Polyline(bool accurate, double tol)
		{
			Curve curve = calcPerimeter(accurate, tol);
			// Null when there is no curve, or when the converted curve is not a polyline, such as
			// an arc.
			return curve != null && curve.TryGetPolyline(out Polyline polyline) ? polyline : null;
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mCurve); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mCurve = ParserIfc.StripLink<IfcBoundedCurve>(str, ref pos, len, dictionary);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mCurve != null)
				obj["Curve"] = mCurve.getJson(this, options);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			// obj["Curve"] as JObject is null when the entry is absent or is not an object.
			mCurve = ModelContext.ParseJsonObject<IfcBoundedCurve>(obj["Curve"] as JObject);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Curve", mCurve, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mCurve = ReadXmlEntity<IfcBoundedCurve>(xml, "Curve");
		}
	}

	/// <summary>IfcCenterLineProfileDef: an area swept by Thickness along an open centre line.</summary>
	[Serializable]
	public partial class IfcCenterLineProfileDef : IfcArbitraryOpenProfileDef
	{
		internal double mThickness;
		public double Thickness { get { return mThickness; } set { mThickness = value; } }

		internal IfcCenterLineProfileDef() : base() { }
		internal IfcCenterLineProfileDef(DatabaseIfc db, IfcCenterLineProfileDef p, DuplicateOptions options) : base(db, p, options) { mThickness = p.mThickness; }

		/// <summary>
		/// Thickness is written as a required value after the curve.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.DoubleToString(mThickness); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mThickness = ParserSTEP.StripDouble(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			obj["Thickness"] = mThickness;
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			// A missing Thickness reads as NaN.
			mThickness = obj["Thickness"]?.Value<double>() ?? double.NaN;
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "Thickness", XmlDouble(mThickness));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mThickness = ReadXmlDouble(xml, "Thickness");
		}
	}

	/// <summary>IfcArbitraryProfileDefWithVoids: an outer curve with closed inner curves (voids).</summary>
	[Serializable]
	public partial class IfcArbitraryProfileDefWithVoids : IfcArbitraryClosedProfileDef
	{
		internal SET<IfcCurve> mInnerCurves = new SET<IfcCurve>();
		public SET<IfcCurve> InnerCurves { get { return mInnerCurves; } }

		internal IfcArbitraryProfileDefWithVoids() : base() { }
		internal IfcArbitraryProfileDefWithVoids(DatabaseIfc db, IfcArbitraryProfileDefWithVoids p, DuplicateOptions options) : base(db, p, options)
		{
			mInnerCurves.AddRange(p.mInnerCurves.Select(x => db.Factory.Duplicate(x, options)));
		}
		/// <summary>
		/// Null inner curves are dropped, so the set holds only real voids.
		/// </summary>
		public IfcArbitraryProfileDefWithVoids(string name, IfcBoundedCurve outer, List<IfcCurve> inner) : base(name, outer) { mInnerCurves.AddRange(inner.Where(x => x != null)); }
		/// <summary>Records the profile's id in genData after its curves.</summary>
		public IfcArbitraryProfileDefWithVoids(string name, IfcBoundedCurve outer, List<IfcCurve> inner, List<int> genData) : base(name, outer, genData)
		{
			mInnerCurves.AddRange(inner.Where(x => x != null));
			// The profile's id is recorded after the curves that the base constructor recorded.
			genData?.Add(StepId);
		}
		public IfcArbitraryProfileDefWithVoids(string name, IfcCircle outer, IfcCircle inner) : base(name, outer) { mInnerCurves.Add(inner); }
		public IfcArbitraryProfileDefWithVoids(string name, IfcPolyline outer, IEnumerable<IfcPolyline> inner) : base(name, outer) { mInnerCurves.AddRange(inner.Where(x => x != null)); }

		internal override List<Polyline> CalcPolylines(bool precise, double tol)
		{
			// A null outer result gives null. Any inner curve that cannot become a polyline also
			// gives null, never a partial list.
			List<Polyline> result = base.CalcPolylines(precise, tol);
			if (result == null)
				return null;
			foreach (IfcCurve curve in mInnerCurves)
			{
				Curve c = curve.ToRhinoCurve(tol, tol);
				if (c == null || !c.TryGetPolyline(out Polyline polyline))
					return null;
				result.Add(polyline);
			}
			return result;
		}
		protected override List<Curve> getProfileCurves(bool precise, double tol)
		{
			// Unlike CalcPolylines, inner curves that fail to convert are skipped, and a null
			// outer result becomes an empty list.
			List<Curve> result = base.getProfileCurves(precise, tol) ?? new List<Curve>();
			result.AddRange(mInnerCurves.Select(x => x.ToRhinoCurve(tol, tol)).Where(x => x != null));
			return result;
		}
		/// <summary>
		/// An empty inner list adds nothing after the outer curve.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + (mInnerCurves.Count == 0 ? "" : "," + ParserIfc.ListToString(mInnerCurves)); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Parsed links are appended to whatever the set already holds.
			mInnerCurves.AddRange(ParserIfc.StripListLink<IfcCurve>(str, ref pos, len, dictionary));
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			createArray(obj, "InnerCurves", mInnerCurves, this, options);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mInnerCurves.AddRange(ModelContext.ExtractJsonArray<IfcCurve>(obj["InnerCurves"] as JArray));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "InnerCurves", mInnerCurves, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mInnerCurves.AddRange(ReadXmlList<IfcCurve>(xml, "InnerCurves"));
		}
	}

	/// <summary>IfcCompositeProfileDef: several profiles of one type taken together, e.g. a double angle.</summary>
	[Serializable]
	public partial class IfcCompositeProfileDef : IfcProfileDef
	{
		internal SET<IfcProfileDef> mProfiles = new SET<IfcProfileDef>();
		internal string mLabel = "";
		public SET<IfcProfileDef> Profiles { get { return mProfiles; } }

		internal IfcCompositeProfileDef() : base() { }
		internal IfcCompositeProfileDef(DatabaseIfc db, IfcCompositeProfileDef p, DuplicateOptions options) : base(db, p, options)
		{
			mProfiles.AddRange(p.mProfiles.Select(x => db.Factory.Duplicate(x, options)));
			mLabel = p.mLabel;
		}
		public IfcCompositeProfileDef(string name, IfcProfileDef first, IfcProfileDef second) : this(name, new List<IfcProfileDef>() { first, second }) { }
		/// <summary>
		/// The model comes from the first profile given; nulls are dropped afterwards, and the
		/// profile type is taken from the first profile that remains.
		/// </summary>
		public IfcCompositeProfileDef(string name, IEnumerable<IfcProfileDef> profiles) : base(profiles.First().ModelContext, name)
		{
			mProfiles.AddRange(profiles.Where(x => x != null));
			mProfileType = mProfiles.First().ProfileType;
		}

		/// <summary>Each part's boundaries, placed by the part's own transform.</summary>
		internal override List<Polyline> CalcPolylines(bool precise, double tol)
		{
			List<Polyline> result = new List<Polyline>();
			foreach (IfcProfileDef profile in mProfiles)
			{
				// If any part cannot give polylines, the whole result is null.
				List<Polyline> polylines = profile.CalcPolylines(precise, tol);
				if (polylines == null)
					return null;
				// Each part's own Transform (its Position, or a derived profile's operator) is
				// applied in place to its polylines.
				Rhino.Geometry.Transform transform = profile.Transform();
				foreach (Polyline polyline in polylines)
				{
					polyline.Transform(transform);
					result.Add(polyline);
				}
			}
			return result;
		}
		protected override List<Curve> getProfileCurves(bool precise, double tol)
		{
			List<Curve> result = new List<Curve>();
			foreach (IfcProfileDef profile in mProfiles)
			{
				// Parts without curves are skipped here, unlike in CalcPolylines.
				List<Curve> curves = profile.GetCurves(precise, tol);
				if (curves == null)
					continue;
				Rhino.Geometry.Transform transform = profile.Transform();
				foreach (Curve curve in curves)
				{
					curve.Transform(transform);
					result.Add(curve);
				}
			}
			return result;
		}
		/// <summary>The box of all parts.</summary>
		internal override BoundingBox GetBoundingBox(bool precise, Rhino.Geometry.Transform model, double tol)
		{
			// Union with an empty box yields the other box, so the first part starts the result;
			// with no parts the box stays empty.
			BoundingBox box = BoundingBox.Empty;
			foreach (IfcProfileDef profile in mProfiles)
				box.Union(profile.GetBoundingBox(precise, model, tol));
			return box;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The profiles are written as a list, then the label as text.
			return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mProfiles) + "," + ParserIfc.TextToString(mLabel);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mProfiles.AddRange(ParserIfc.StripListLink<IfcProfileDef>(str, ref pos, len, dictionary));
			mLabel = ParserIfc.StripText(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			createArray(obj, "Profiles", mProfiles, this, options);
			setAttribute(obj, "Label", mLabel);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mProfiles.AddRange(ModelContext.ExtractJsonArray<IfcProfileDef>(obj["Profiles"] as JArray));
			mLabel = obj["Label"]?.ToString() ?? "";
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "Label", mLabel);
			AppendXml(xml, "Profiles", mProfiles, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mLabel = xml.GetAttribute("Label");
			mProfiles.AddRange(ReadXmlList<IfcProfileDef>(xml, "Profiles"));
		}
	}

	/// <summary>IfcDerivedProfileDef: a parent profile moved, turned, mirrored or scaled by a 2D operator.</summary>
	[Serializable]
	public partial class IfcDerivedProfileDef : IfcProfileDef
	{
		internal IfcProfileDef mParentProfile;
		internal IfcCartesianTransformationOperator2D mOperator;
		internal string mLabel = "";
		public IfcProfileDef ParentProfile { get { return mParentProfile; } set { mParentProfile = value; } }
		public IfcCartesianTransformationOperator2D Operator { get { return mOperator; } set { mOperator = value; } }

		internal IfcDerivedProfileDef() : base() { }
		internal IfcDerivedProfileDef(DatabaseIfc db, IfcDerivedProfileDef p, DuplicateOptions options) : base(db, p, options)
		{
			mParentProfile = db.Factory.Duplicate(p.mParentProfile, options);
			mOperator = db.Factory.Duplicate(p.mOperator, options);
			mLabel = p.mLabel;
		}
		public IfcDerivedProfileDef(IfcProfileDef parent, IfcCartesianTransformationOperator2D transformation, string name) : base(parent.ModelContext, name)
		{
			mParentProfile = parent;
			mOperator = transformation;
			mProfileType = parent.ProfileType;
		}

		/// <summary>The operator's transform followed by the parent's own (its Position).</summary>
		internal override Rhino.Geometry.Transform Transform()
		{
			// Rhino multiplies the matrices, so mOperator.Transform() * parent maps a point by the
			// parent's transform first and then by the operator. With no operator, only the
			// parent's transform is used.
			Rhino.Geometry.Transform parent = mParentProfile == null ? Rhino.Geometry.Transform.Identity : mParentProfile.Transform();
			return mOperator == null ? parent : mOperator.Transform() * parent;
		}
		/// <summary>
		/// The geometry is the parent's own, untransformed; placing it is left to Transform(), as
		/// IfcCompositeProfileDef does.
		/// </summary>
		internal override List<Polyline> CalcPolylines(bool precise, double tol) { return mParentProfile?.CalcPolylines(precise, tol); }
		protected override Curve calcPerimeter(bool precise, double tol) { return mParentProfile?.GetPerimeter(precise, tol); }
		protected override List<Curve> getProfileCurves(bool precise, double tol) { return mParentProfile?.GetCurves(precise, tol); }

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mParentProfile) + "," + OperatorString(release) + "," + ParserIfc.TextToString(mLabel);
		}
		/// <summary>
		/// A virtual hook, so that IfcMirroredProfileDef can write "*" in place of the link.
		/// </summary>
		protected virtual string OperatorString(ReleaseVersion release) { return ParserSTEP.ObjToLinkString(mOperator); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mParentProfile = ParserIfc.StripLink<IfcProfileDef>(str, ref pos, len, dictionary);
			// An absent operator keeps the one already held; IfcMirroredProfileDef relies on this
			// null case to build its mirror.
			IfcCartesianTransformationOperator2D op = ParserIfc.StripLink<IfcCartesianTransformationOperator2D>(str, ref pos, len, dictionary);
			if (op != null)
				mOperator = op;
			mLabel = ParserIfc.StripText(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mParentProfile != null)
				obj["ParentProfile"] = mParentProfile.getJson(this, options);
			if (mOperator != null)
				obj["Operator"] = mOperator.getJson(this, options);
			setAttribute(obj, "Label", mLabel);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mParentProfile = ModelContext.ParseJsonObject<IfcProfileDef>(obj["ParentProfile"] as JObject);
			// An absent operator keeps the current one.
			mOperator = ModelContext.ParseJsonObject<IfcCartesianTransformationOperator2D>(obj["Operator"] as JObject) ?? mOperator;
			mLabel = obj["Label"]?.ToString() ?? "";
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "Label", mLabel);
			AppendXml(xml, "ParentProfile", mParentProfile, processed);
			AppendXml(xml, "Operator", mOperator, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mLabel = xml.GetAttribute("Label");
			mParentProfile = ReadXmlEntity<IfcProfileDef>(xml, "ParentProfile");
			// An absent Operator element keeps the current one.
			mOperator = ReadXmlEntity<IfcCartesianTransformationOperator2D>(xml, "Operator") ?? mOperator;
		}
	}

	/// <summary>
	/// IfcMirroredProfileDef: the parent mirrored about its Y axis. From IFC4 the operator is
	/// derived (written "*"); IFC2x3 has no such entity and gets an IfcDerivedProfileDef with the
	/// mirroring operator (axes (-1,0) and (0,1)) that every mirrored profile holds.
	/// </summary>
	[Serializable]
	[VersionAdded(ReleaseVersion.IFC4)]
	public partial class IfcMirroredProfileDef : IfcDerivedProfileDef
	{
		internal IfcMirroredProfileDef() : base() { }
		internal IfcMirroredProfileDef(DatabaseIfc db, IfcMirroredProfileDef p, DuplicateOptions options) : base(db, p, options) { }
		public IfcMirroredProfileDef(IfcProfileDef parent, string name) : base(parent, MirrorOperator(parent.ModelContext), name) { }

		static IfcCartesianTransformationOperator2D MirrorOperator(DatabaseIfc db)
		{
			// Axis1 (−1,0) reverses X and Axis2 (0,1) keeps Y, so the parent is mirrored about its
			// Y axis.
			return new IfcCartesianTransformationOperator2D(db) { Axis1 = new IfcDirection(db, -1.0, 0.0), Axis2 = new IfcDirection(db, 0.0, 1.0) };
		}
		/// <summary>
		/// From IFC4 the operator is written as "*"; older files get it as an explicit link.
		/// </summary>
		protected override string OperatorString(ReleaseVersion release) { return release < ReleaseVersion.IFC4 ? base.OperatorString(release) : "*"; }
		/// <summary>An IFC4 file has no operator ("*"): the mirror is made here.</summary>
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Any mirrored profile read without an operator gets a fresh mirroring operator, so
			// Transform always mirrors.
			if (mOperator == null)
				mOperator = MirrorOperator(ModelContext);
		}
	}

	/// <summary>
	/// IfcProfileProperties: properties of a profile. From IFC4 these are extended properties
	/// (a name and single values); IFC2x3 wrote (ProfileName, ProfileDefinition) and gave the
	/// values to its subtypes (general and structural profile properties).
	/// </summary>
	[Serializable]
	public partial class IfcProfileProperties : IfcExtendedProperties
	{
		internal IfcProfileDef mProfileDefinition;
		/// <summary>The relationship assigning these properties to objects (IFC2x3), when there is one.</summary>
		internal IfcRelAssociatesProfileProperties mAssociates;
		/// <summary>Setting takes these properties from the former profile's HasProperties into the new one's.</summary>
		public IfcProfileDef ProfileDefinition
		{
			get { return mProfileDefinition; }
			set
			{
				// The old profile drops these properties and the new one gains them; null on
				// either side is skipped.
				mProfileDefinition?.mHasProperties.Remove(this);
				mProfileDefinition = value;
				mProfileDefinition?.mHasProperties.Add(this);
			}
		}

		internal IfcProfileProperties() : base() { }
		internal IfcProfileProperties(DatabaseIfc db, IfcProfileProperties p, DuplicateOptions options) : base(db, p, options)
		{
			// The property sets the back link on the duplicated profile.
			ProfileDefinition = db.Factory.Duplicate(p.mProfileDefinition, options);
		}
		public IfcProfileProperties(string name, IfcProfileDef profile) : base(profile.ModelContext)
		{
			Name = name;
			ProfileDefinition = profile;
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// IFC2x3 writes only the name and the profile link, without the base's
			// extended-property attributes.
			if (release < ReleaseVersion.IFC4)
				return "," + ParserIfc.TextToString(Name) + "," + ParserSTEP.ObjToLinkString(mProfileDefinition);
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mProfileDefinition);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			// Mirrors BuildStringSTEP: IFC2x3 files hold only a name before the profile link.
			if (release < ReleaseVersion.IFC4)
				Name = ParserIfc.StripText(str, ref pos, len);
			else
				base.parse(str, ref pos, release, len, dictionary);
			mProfileDefinition = ParserIfc.StripLink<IfcProfileDef>(str, ref pos, len, dictionary);
			// The back link is added directly, since the field is set here without the property.
			mProfileDefinition?.mHasProperties.Add(this);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			// The profile is not written when serializing from that profile, so it is not nested
			// inside its own properties.
			if (mProfileDefinition != host)
				AppendXml(xml, "ProfileDefinition", mProfileDefinition, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			IfcProfileDef profile = ReadXmlEntity<IfcProfileDef>(xml, "ProfileDefinition");
			// An absent ProfileDefinition keeps the current profile and its back link.
			if (profile != null)
				ProfileDefinition = profile;
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			// The same host check as in XML keeps the profile out of its own properties.
			if (mProfileDefinition != null && mProfileDefinition != host)
				obj["ProfileDefinition"] = mProfileDefinition.getJson(this, options);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			if (obj["ProfileDefinition"] is JObject profile)
				ProfileDefinition = ModelContext.ParseJsonObject<IfcProfileDef>(profile);
		}
		protected override bool DisposeWorker(bool children)
		{
			// The profile's back list is cleared of these properties before the base disposal.
			mProfileDefinition?.mHasProperties.Remove(this);
			return base.DisposeWorker(children);
		}
	}

	/// <summary>
	/// IfcGeneralProfileProperties (IFC2x3; gone from IFC4, where the values are the single
	/// values of Pset_ProfileMechanical): weight, perimeter, plate thicknesses and area of a
	/// profile. Left out of files of later releases.
	/// </summary>
	[Serializable]
	public partial class IfcGeneralProfileProperties : IfcProfileProperties
	{
		/// <summary>
		/// All five values start as NaN, meaning unset, and are written as optional.
		/// </summary>
		internal double mPhysicalWeight = double.NaN, mPerimeter = double.NaN, mMinimumPlateThickness = double.NaN, mMaximumPlateThickness = double.NaN, mCrossSectionArea = double.NaN;
		public double CrossSectionArea { get { return mCrossSectionArea; } set { mCrossSectionArea = value; } }

		internal IfcGeneralProfileProperties() : base() { }
		internal IfcGeneralProfileProperties(DatabaseIfc db, IfcGeneralProfileProperties p, DuplicateOptions options) : base(db, p, options)
		{
			mPhysicalWeight = p.mPhysicalWeight; mPerimeter = p.mPerimeter; mMinimumPlateThickness = p.mMinimumPlateThickness; mMaximumPlateThickness = p.mMaximumPlateThickness; mCrossSectionArea = p.mCrossSectionArea;
		}
		/// <summary>Properties of the profile, named like it.</summary>
		public IfcGeneralProfileProperties(IfcProfileDef profile) : base(profile.Name, profile) { }

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			if (release >= ReleaseVersion.IFC4)
				return "";
			// Weight, perimeter, minimum and maximum plate thickness, and cross-section area, in
			// that order after the base attributes.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.DoubleOptionalToString(mPhysicalWeight) + "," + ParserSTEP.DoubleOptionalToString(mPerimeter) + "," +
				ParserSTEP.DoubleOptionalToString(mMinimumPlateThickness) + "," + ParserSTEP.DoubleOptionalToString(mMaximumPlateThickness) + "," + ParserSTEP.DoubleOptionalToString(mCrossSectionArea);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPhysicalWeight = ParserSTEP.StripDouble(str, ref pos, len);
			mPerimeter = ParserSTEP.StripDouble(str, ref pos, len);
			mMinimumPlateThickness = ParserSTEP.StripDouble(str, ref pos, len);
			mMaximumPlateThickness = ParserSTEP.StripDouble(str, ref pos, len);
			// The fields are read in the order they are written.
			mCrossSectionArea = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>IfcStructuralProfileProperties (IFC2x3): the section values structural analysis uses. Left out of files of later releases.</summary>
	[Serializable]
	public partial class IfcStructuralProfileProperties : IfcGeneralProfileProperties
	{
		/// <summary>The values in schema order (TorsionalConstantX … CentreOfGravityInY); NaN is unset.</summary>
		internal double[] mValues = Enumerable.Repeat(double.NaN, 16).ToArray();
		/// <summary>
		/// The properties index mValues in schema order; only some of the sixteen slots have
		/// accessors here.
		/// </summary>
		public double TorsionalConstantX { get { return mValues[0]; } set { mValues[0] = value; } }
		public double MomentOfInertiaY { get { return mValues[2]; } set { mValues[2] = value; } }
		public double MomentOfInertiaZ { get { return mValues[3]; } set { mValues[3] = value; } }
		public double ShearDeformationAreaZ { get { return mValues[7]; } set { mValues[7] = value; } }
		public double ShearDeformationAreaY { get { return mValues[8]; } set { mValues[8] = value; } }

		internal IfcStructuralProfileProperties() : base() { }
		/// <summary>
		/// Clone gives the copy its own array, so changing one does not change the other.
		/// </summary>
		internal IfcStructuralProfileProperties(DatabaseIfc db, IfcStructuralProfileProperties p, DuplicateOptions options) : base(db, p, options) { mValues = (double[])p.mValues.Clone(); }
		public IfcStructuralProfileProperties(IfcProfileDef profile) : base(profile) { }

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			string s = base.BuildStringSTEP(release);
			// An empty base result, for IFC4 and later, stays empty, so the entity is still left
			// out.
			return string.IsNullOrEmpty(s) ? s : s + string.Concat(mValues.Select(x => "," + ParserSTEP.DoubleOptionalToString(x)));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// All sixteen values are read in schema order after the general properties.
			for (int i = 0; i < mValues.Length; i++)
				mValues[i] = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>
	/// The property set Pset_ProfileMechanical of a profile (IFC4): an IfcProfileProperties named
	/// so, each value a single-value property (made when first set). Files before IFC4 get the
	/// values as an IfcStructuralProfileProperties.
	/// </summary>
	[Serializable]
	public partial class Pset_ProfileMechanical : IfcProfileProperties
	{
		internal const string PsetName = "Pset_ProfileMechanical";
		internal Pset_ProfileMechanical() : base() { }
		internal Pset_ProfileMechanical(DatabaseIfc db, Pset_ProfileMechanical p, DuplicateOptions options) : base(db, p, options) { }
		public Pset_ProfileMechanical(IfcProfileDef profile) : base(PsetName, profile) { }

		/// <summary>
		/// The STEP class name follows the model's release; a profile without a model gets
		/// IFCPROFILEPROPERTIES.
		/// </summary>
		public override string StepClassName { get { return ModelContext != null && ModelContext.Release < ReleaseVersion.IFC4 ? "IFCSTRUCTURALPROFILEPROPERTIES" : "IFCPROFILEPROPERTIES"; } }

		/// <summary>
		/// Each getter reads its property's measure, or NaN; each setter stores the value under the
		/// property's name.
		/// </summary>
		public double CrossSectionArea { get { return value("CrossSectionArea"); } set { setValue("CrossSectionArea", new IfcAreaMeasure(value)); } }
		public double MomentOfInertiaY { get { return value("MomentOfInertiaY"); } set { setValue("MomentOfInertiaY", new IfcMomentOfInertiaMeasure(value)); } }
		public double MomentOfInertiaZ { get { return value("MomentOfInertiaZ"); } set { setValue("MomentOfInertiaZ", new IfcMomentOfInertiaMeasure(value)); } }
		public double MomentOfInertiaYZ { get { return value("MomentOfInertiaYZ"); } set { setValue("MomentOfInertiaYZ", new IfcMomentOfInertiaMeasure(value)); } }
		public double TorsionalConstantX { get { return value("TorsionalConstantX"); } set { setValue("TorsionalConstantX", new IfcMomentOfInertiaMeasure(value)); } }
		public double ShearAreaY { get { return value("ShearAreaY"); } set { setValue("ShearAreaY", new IfcAreaMeasure(value)); } }
		public double ShearAreaZ { get { return value("ShearAreaZ"); } set { setValue("ShearAreaZ", new IfcAreaMeasure(value)); } }

		/// <summary>The measure of a single-value property; NaN when there is none.</summary>
		double value(string name)
		{
			// NaN when the property is missing, is not a single value, or holds a value that is
			// not a measure.
			return Properties.TryGetValue(name, out IfcProperty property) && property is IfcPropertySingleValue single && single.NominalValue is IfcMeasureValue measure ? measure.Measure : double.NaN;
		}
		void setValue(string name, IfcValue value)
		{
			// An existing single-value property is updated in place, so setting a value twice
			// replaces it rather than adding a second property.
			if (Properties.TryGetValue(name, out IfcProperty property) && property is IfcPropertySingleValue single)
				single.NominalValue = value;
			else
				Properties[name] = new IfcPropertySingleValue(ModelContext, name, value);
		}
		/// <summary>Before IFC4: the structural profile properties' attributes, taken from the values set here.</summary>
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			if (release >= ReleaseVersion.IFC4)
				return base.BuildStringSTEP(release);
			// Values never set come out as NaN, which DoubleOptionalToString writes as unset.
			Func<string, string> v = x => ParserSTEP.DoubleOptionalToString(value(x));
			// The profile's name and link come first, then the general properties and the
			// structural ones. Each "$" marks an attribute with no counterpart here, so the fields
			// stay in schema position.
			return "," + ParserIfc.TextToString(mProfileDefinition?.Name) + "," + ParserSTEP.ObjToLinkString(mProfileDefinition) + ",$," + v("Perimeter") + ",$,$," + v("CrossSectionArea") + "," + v("TorsionalConstantX") + "," + v("MomentOfInertiaYZ") + "," +
				v("MomentOfInertiaY") + "," + v("MomentOfInertiaZ") + ",$," + v("ShearCentreZ") + "," + v("ShearCentreY") + "," + v("ShearAreaZ") + "," + v("ShearAreaY") + ",$,$,$,$,$," +
				v("CentreOfGravityInX") + "," + v("CentreOfGravityInY");
		}
	}

	/// <summary>IfcResourceLevelRelationship (IFC4): a named relationship between resources.</summary>
	[Serializable]
	[VersionAdded(ReleaseVersion.IFC4)]
	public abstract partial class IfcResourceLevelRelationship : BaseClassIfc
	{
		internal string mName = "", mDescription = "";

		protected IfcResourceLevelRelationship() : base() { }
		protected IfcResourceLevelRelationship(DatabaseIfc db, IfcResourceLevelRelationship r, DuplicateOptions options) : base(db, r) { mName = r.mName; mDescription = r.mDescription; }

		/// <summary>IFC2x3 has no resource relationships: they are left out of its files.</summary>
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// From IFC4, Name and Description follow the base attributes as text.
			return release < ReleaseVersion.IFC4 ? "" : base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName) + "," + ParserIfc.TextToString(mDescription);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
			mDescription = ParserIfc.StripText(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			setAttribute(obj, "Name", mName);
			setAttribute(obj, "Description", mDescription);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mName = obj["Name"]?.ToString() ?? "";
			mDescription = obj["Description"]?.ToString() ?? "";
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "Name", mName);
			setAttribute(xml, "Description", mDescription);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mName = xml.GetAttribute("Name");
			mDescription = xml.GetAttribute("Description");
		}
		/// <summary>Keeps a profile's list of these relationships in step with the related objects.</summary>
		internal abstract SET<IfcResourceObjectSelect> Related { get; }
		/// <summary>
		/// Subclasses attach this handler in initialize(). While the model is initializing it does
		/// nothing; otherwise added profiles are linked and removed ones unlinked. Null NewItems or
		/// OldItems count as empty, and entries that are not profiles are ignored.
		/// </summary>
		protected void relatedChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
		{
			if (ModelContext != null && ModelContext.mInitializing)
				return;
			foreach (IfcProfileDef profile in (e.NewItems ?? new object[0]).OfType<IfcProfileDef>())
				linkProfile(profile, true);
			foreach (IfcProfileDef profile in (e.OldItems ?? new object[0]).OfType<IfcProfileDef>())
				linkProfile(profile, false);
		}
		/// <summary>
		/// The base does nothing; each subclass adds or removes itself from the profile's own list.
		/// </summary>
		protected virtual void linkProfile(IfcProfileDef profile, bool add) { }
		protected string relatedString() { return ParserIfc.ListToString(Related); }
		protected void parseRelated(string str, ref int pos, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			// Each parsed object is added, and profiles are linked here directly, because
			// relatedChanged does nothing while the model initializes.
			foreach (IfcResourceObjectSelect related in ParserIfc.StripListLink<IfcResourceObjectSelect>(str, ref pos, len, dictionary))
			{
				Related.Add(related);
				if (related is IfcProfileDef profile)
					linkProfile(profile, true);
			}
		}
	}

	/// <summary>IfcExternalReferenceRelationship (IFC4): an external reference (a library entry, a document …) for resources such as profiles.</summary>
	[Serializable]
	public partial class IfcExternalReferenceRelationship : IfcResourceLevelRelationship
	{
		internal BaseClassIfc mRelatingReference;
		internal SET<IfcResourceObjectSelect> mRelatedResourceObjects = new SET<IfcResourceObjectSelect>();
		public SET<IfcResourceObjectSelect> RelatedResourceObjects { get { return mRelatedResourceObjects; } }
		internal override SET<IfcResourceObjectSelect> Related { get { return mRelatedResourceObjects; } }

		internal IfcExternalReferenceRelationship() : base() { }
		internal IfcExternalReferenceRelationship(DatabaseIfc db, IfcExternalReferenceRelationship r, DuplicateOptions options) : base(db, r, options)
		{
			mRelatingReference = db.Factory.Duplicate(r.mRelatingReference, options);
			foreach (IfcResourceObjectSelect related in r.mRelatedResourceObjects)
				mRelatedResourceObjects.Add(db.Factory.Duplicate(related, options));
		}
		protected override void initialize()
		{
			base.initialize();
			// Subscribing after the base initialization keeps profiles' reference lists in step
			// with later changes to the set.
			mRelatedResourceObjects.CollectionChanged += relatedChanged;
		}
		protected override void linkProfile(IfcProfileDef profile, bool add)
		{
			// Adds to or removes from the profile's HasExternalReference.
			if (add)
				profile.HasExternalReference.Add(this);
			else
				profile.HasExternalReference.Remove(this);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			string s = base.BuildStringSTEP(release);
			// An empty base string (IFC2x3) leaves the relationship out entirely.
			return string.IsNullOrEmpty(s) ? s : s + "," + ParserSTEP.ObjToLinkString(mRelatingReference) + "," + relatedString();
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRelatingReference = ParserIfc.StripLink<BaseClassIfc>(str, ref pos, len, dictionary);
			parseRelated(str, ref pos, len, dictionary);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mRelatingReference != null)
				obj["RelatingReference"] = mRelatingReference.getJson(this, options);
			// The host is left out, so the object being serialized is not repeated inside its own
			// relationship.
			createArray(obj, "RelatedResourceObjects", mRelatedResourceObjects.Where(x => x != host), this, options);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mRelatingReference = ModelContext.ParseJsonObject<BaseClassIfc>(obj["RelatingReference"] as JObject);
			// Only parsed objects that are IfcResourceObjectSelect are kept.
			mRelatedResourceObjects.AddRange(ModelContext.ExtractJsonArray<BaseClassIfc>(obj["RelatedResourceObjects"] as JArray).OfType<IfcResourceObjectSelect>());
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "RelatingReference", mRelatingReference, processed);
			AppendXml(xml, "RelatedResourceObjects", mRelatedResourceObjects.Where(x => x != host), processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mRelatingReference = ReadXmlEntity<BaseClassIfc>(xml, "RelatingReference");
			mRelatedResourceObjects.AddRange(ReadXmlList<BaseClassIfc>(xml, "RelatedResourceObjects").OfType<IfcResourceObjectSelect>());
		}
	}

	/// <summary>IfcResourceConstraintRelationship (IFC4): a constraint (an objective, a metric …) on resources such as profiles.</summary>
	[Serializable]
	public partial class IfcResourceConstraintRelationship : IfcResourceLevelRelationship
	{
		internal BaseClassIfc mRelatingConstraint;
		internal SET<IfcResourceObjectSelect> mRelatedResourceObjects = new SET<IfcResourceObjectSelect>();
		internal override SET<IfcResourceObjectSelect> Related { get { return mRelatedResourceObjects; } }

		internal IfcResourceConstraintRelationship() : base() { }
		internal IfcResourceConstraintRelationship(DatabaseIfc db, IfcResourceConstraintRelationship r, DuplicateOptions options) : base(db, r, options)
		{
			mRelatingConstraint = db.Factory.Duplicate(r.mRelatingConstraint, options);
			foreach (IfcResourceObjectSelect related in r.mRelatedResourceObjects)
				mRelatedResourceObjects.Add(db.Factory.Duplicate(related, options));
		}
		protected override void initialize()
		{
			base.initialize();
			mRelatedResourceObjects.CollectionChanged += relatedChanged;
		}
		protected override void linkProfile(IfcProfileDef profile, bool add)
		{
			// Adding goes through AddConstraintRelationShip; removing takes the relationship
			// straight from ConstraintRelationships.
			if (add)
				profile.AddConstraintRelationShip(this);
			else
				profile.ConstraintRelationships.Remove(this);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			string s = base.BuildStringSTEP(release);
			// As for external references: nothing is written for IFC2x3, and otherwise the
			// constraint link and the related list follow the name and description.
			return string.IsNullOrEmpty(s) ? s : s + "," + ParserSTEP.ObjToLinkString(mRelatingConstraint) + "," + relatedString();
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRelatingConstraint = ParserIfc.StripLink<BaseClassIfc>(str, ref pos, len, dictionary);
			parseRelated(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "RelatingConstraint", mRelatingConstraint, processed);
			// The host is skipped, so it is not written inside its own constraint relationship.
			AppendXml(xml, "RelatedResourceObjects", mRelatedResourceObjects.Where(x => x != host), processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mRelatingConstraint = ReadXmlEntity<BaseClassIfc>(xml, "RelatingConstraint");
			mRelatedResourceObjects.AddRange(ReadXmlList<BaseClassIfc>(xml, "RelatedResourceObjects").OfType<IfcResourceObjectSelect>());
		}
	}
}
