/*
 * IFC B-spline curves and surfaces, cylindrical surfaces and surface curves: each class writes its
 * STEP attributes after its base's and parses them back in the same order, copies itself into
 * another database through the factory, and reports the entities it references through Extract.
 * Knotted B-spline curves become Rhino NURBS curves (with unit weights) by expanding knots by
 * their multiplicities. GetArc builds on that conversion. Surfaces can also report the plane their
 * control points lie in.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	public enum IfcBSplineCurveForm { POLYLINE_FORM, CIRCULAR_ARC, ELLIPTIC_ARC, PARABOLIC_ARC, HYPERBOLIC_ARC, UNSPECIFIED }
	public enum IfcBSplineSurfaceForm { PLANE_SURF, CYLINDRICAL_SURF, CONICAL_SURF, SPHERICAL_SURF, TOROIDAL_SURF, SURF_OF_REVOLUTION, RULED_SURF, GENERALISED_CONE, QUADRIC_SURF, SURF_OF_LINEAR_EXTRUSION, UNSPECIFIED }
	public enum IfcKnotType { UNIFORM_KNOTS, QUASI_UNIFORM_KNOTS, PIECEWISE_BEZIER_KNOTS, UNSPECIFIED }
	public enum IfcPreferredSurfaceCurveRepresentation { CURVE3D, PCURVE_S1, PCURVE_S2 }

	/// <summary>IfcBSplineCurve: a B-spline of a degree over control points.</summary>
	[Serializable]
	public abstract partial class IfcBSplineCurve : IfcBoundedCurve
	{
		/// <summary>
		/// Starts at 1, so a curve built without parsing or XML still passes the degree check in
		/// ToRhinoCurve.
		/// </summary>
		internal int mDegree = 1;
		internal LIST<IfcCartesianPoint> mControlPointsList = new LIST<IfcCartesianPoint>();
		internal IfcBSplineCurveForm mCurveForm = IfcBSplineCurveForm.UNSPECIFIED;
		/// <summary>
		/// Both logicals default to UNKNOWN, which LogicalToString writes back when nothing else
		/// was parsed or set.
		/// </summary>
		internal IfcLogicalEnum mClosedCurve = IfcLogicalEnum.UNKNOWN, mSelfIntersect = IfcLogicalEnum.UNKNOWN;

		public LIST<IfcCartesianPoint> ControlPointsList { get { return mControlPointsList; } }

		protected IfcBSplineCurve() : base() { }
		/// <summary>
		/// Each control point is duplicated into the target database through its factory with the
		/// same options, so the copy refers to the target's points rather than the source's.
		/// </summary>
		protected IfcBSplineCurve(DatabaseIfc db, IfcBSplineCurve c, DuplicateOptions options) : base(db, c, options)
		{
			mDegree = c.mDegree;
			mControlPointsList.AddRange(c.mControlPointsList.Select(x => db.Factory.Duplicate(x, options)));
			mCurveForm = c.mCurveForm;
			mClosedCurve = c.mClosedCurve;
			mSelfIntersect = c.mSelfIntersect;
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The attribute order is degree, control point references as (#id,…), form, closed and
			// self-intersect; parse reads them in this exact order, so the two must change
			// together.
			return base.BuildStringSTEP(release) + "," + mDegree + ",(" + string.Join(",", mControlPointsList.Select(x => "#" + x.StepId)) + ")," +
				ParserIfc.EnumToString(mCurveForm) + "," + ParserIfc.LogicalToString(mClosedCurve) + "," + ParserIfc.LogicalToString(mSelfIntersect);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			// The base attributes come first in the string, so the base must advance pos before
			// this class reads its own fields.
			base.parse(str, ref pos, release, len, dictionary);
			mDegree = ParserSTEP.StripInt(str, ref pos, len);
			// AddRange appends, so parse expects a freshly made entity with an empty list.
			mControlPointsList.AddRange(ParserIfc.StripListLink<IfcCartesianPoint>(str, ref pos, len, dictionary));
			mCurveForm = ParserIfc.StripEnum(str, ref pos, len, IfcBSplineCurveForm.UNSPECIFIED);
			mClosedCurve = ParserIfc.StripLogical(str, ref pos, len);
			mSelfIntersect = ParserIfc.StripLogical(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("Degree", mDegree.ToString());
			AppendXml(xml, "ControlPointsList", mControlPointsList, processed);
			// The enum is written by its lower-case name.
			xml.SetAttribute("CurveForm", mCurveForm.ToString().ToLower());
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// When the attribute is missing or not an integer, TryParse sets mDegree to 0, which
			// makes ToRhinoCurve return null because of its degree < 1 check.
			int.TryParse(xml.GetAttribute("Degree"), out mDegree);
			mControlPointsList.AddRange(ReadXmlList<IfcCartesianPoint>(xml, "ControlPointsList"));
			// A missing or unrecognised CurveForm falls back to UNSPECIFIED.
			mCurveForm = ReadXmlEnum(xml, "CurveForm", IfcBSplineCurveForm.UNSPECIFIED);
		}
		protected override List<T> Extract<T>(Type type)
		{
			// The base's results are extended with whatever each control point yields for T.
			List<T> result = base.Extract<T>(type);
			foreach (IfcCartesianPoint point in mControlPointsList)
				result.AddRange(point.Extract<T>());
			return result;
		}
	}

	/// <summary>IfcBSplineCurveWithKnots: a B-spline with its knots (Knots, each repeated KnotMultiplicities times).</summary>
	[Serializable]
	public partial class IfcBSplineCurveWithKnots : IfcBSplineCurve
	{
		/// <summary>
		/// Parallel to mKnots: the value at index i says how many times mKnots[i] is repeated in
		/// the expanded knot vector.
		/// </summary>
		internal LIST<int> mKnotMultiplicities = new LIST<int>();
		internal LIST<double> mKnots = new LIST<double>();
		internal IfcKnotType mKnotSpec = IfcKnotType.UNSPECIFIED;

		internal IfcBSplineCurveWithKnots() : base() { }
		internal IfcBSplineCurveWithKnots(DatabaseIfc db, IfcBSplineCurveWithKnots c, DuplicateOptions options) : base(db, c, options)
		{
			// Knots and multiplicities are plain values, so they are copied directly rather than
			// duplicated through the factory.
			mKnotMultiplicities.AddRange(c.mKnotMultiplicities);
			mKnots.AddRange(c.mKnots);
			mKnotSpec = c.mKnotSpec;
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// After the base attributes come the multiplicities, the knots and the knot type,
			// which is the same order parse uses.
			return base.BuildStringSTEP(release) + "," + IndexLists.ToString(mKnotMultiplicities) + "," + IndexLists.ToString(mKnots) + "," + ParserIfc.EnumToString(mKnotSpec);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Each list is taken as one raw field and then split into numbers.
			mKnotMultiplicities.AddRange(IndexLists.Integers(ParserSTEP.StripField(str, ref pos, len)));
			mKnots.AddRange(IndexLists.Doubles(ParserSTEP.StripField(str, ref pos, len)));
			mKnotSpec = ParserIfc.StripEnum(str, ref pos, len, IfcKnotType.UNSPECIFIED);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("KnotMultiplicities", IndexLists.XmlString(mKnotMultiplicities));
			xml.SetAttribute("Knots", IndexLists.XmlString(mKnots));
			xml.SetAttribute("KnotSpec", mKnotSpec.ToString().ToLower());
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mKnotMultiplicities.AddRange(IndexLists.XmlIntegers(xml.GetAttribute("KnotMultiplicities")));
			mKnots.AddRange(IndexLists.XmlDoubles(xml.GetAttribute("Knots")));
			mKnotSpec = ReadXmlEnum(xml, "KnotSpec", IfcKnotType.UNSPECIFIED);
		}

		/// <summary>
		/// The NURBS curve (unit weights): the knots repeated by their multiplicities, without the
		/// outermost knot at each end (Rhino's knot count is points + degree - 1); null when the
		/// knots do not fit the control points.
		/// </summary>
		internal override Curve ToRhinoCurve(double tol, double curveTol)
		{
			int count = mControlPointsList.Count;
			List<double> knots = new List<double>();
			// Pairs are taken only up to the shorter of the two lists, so extra knots or
			// multiplicities are ignored.
			for (int i = 0; i < mKnots.Count && i < mKnotMultiplicities.Count; i++)
				knots.AddRange(Enumerable.Repeat(mKnots[i], mKnotMultiplicities[i]));
			// The expanded vector must hold points + degree + 1 knots. For example, degree 3 with
			// 4 points and knots (0,1) with multiplicities (4,4) expands to 0,0,0,0,1,1,1,1, which
			// is 8 = 4 + 3 + 1 knots, so the check passes.
			if (mDegree < 1 || count <= mDegree || knots.Count != count + mDegree + 1)
				return null;
			// This makes a non-rational curve, so every control point keeps a weight of 1.
			NurbsCurve curve = new NurbsCurve(mDegree, count);
			for (int i = 0; i < count; i++)
				curve.Points.SetPoint(i, mControlPointsList[i].Location);
			// Rhino holds points + degree − 1 knots, so starting at knots[1] drops the first knot
			// and stopping at that count drops the last one. In the example, indices 1 to 6 give
			// 0,0,0,1,1,1.
			for (int i = 0; i < curve.Knots.Count; i++)
				curve.Knots[i] = knots[i + 1];
			// Knot values that Rhino rejects, such as decreasing ones, give null instead of an
			// invalid curve.
			return curve.IsValid ? curve : null;
		}
		/// <summary>The arc the curve runs along within tol; Unset when it is none.</summary>
		internal Arc GetArc(double tol)
		{
			// The same tolerance serves both conversion arguments.
			Curve curve = ToRhinoCurve(tol, tol);
			return curve != null && curve.TryGetArc(out Arc arc, tol) ? arc : Arc.Unset;
		}
	}

	/// <summary>IfcBSplineSurface: a B-spline surface over a grid of control points (rows along U, each a list along V).</summary>
	[Serializable]
	public abstract partial class IfcBSplineSurface : IfcBoundedSurface
	{
		/// <summary>
		/// Both degrees start at 1, as for the curve.
		/// </summary>
		internal int mUDegree = 1, mVDegree = 1;
		/// <summary>
		/// Each inner list is one row of the control net, and the outer list runs along U.
		/// </summary>
		internal List<LIST<IfcCartesianPoint>> mControlPointsList = new List<LIST<IfcCartesianPoint>>();
		internal IfcBSplineSurfaceForm mSurfaceForm = IfcBSplineSurfaceForm.UNSPECIFIED;
		internal IfcLogicalEnum mUClosed = IfcLogicalEnum.UNKNOWN, mVClosed = IfcLogicalEnum.UNKNOWN, mSelfIntersect = IfcLogicalEnum.UNKNOWN;

		public int UDegree { get { return mUDegree; } }
		public int VDegree { get { return mVDegree; } }
		public List<LIST<IfcCartesianPoint>> ControlPointsList { get { return mControlPointsList; } }

		protected IfcBSplineSurface() : base() { }
		protected IfcBSplineSurface(DatabaseIfc db, IfcBSplineSurface s, DuplicateOptions options) : base(db, s, options)
		{
			mUDegree = s.mUDegree;
			mVDegree = s.mVDegree;
			// Each row is rebuilt as a new list of duplicated points, so the copy shares no row
			// objects with the source.
			mControlPointsList.AddRange(s.mControlPointsList.Select(x => new LIST<IfcCartesianPoint>(x.Select(p => db.Factory.Duplicate(p, options)))));
			mSurfaceForm = s.mSurfaceForm;
			mUClosed = s.mUClosed;
			mVClosed = s.mVClosed;
			mSelfIntersect = s.mSelfIntersect;
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The net is written as nested lists, for example ((#1,#2),(#3,#4)) for two rows of
			// two points.
			return base.BuildStringSTEP(release) + "," + mUDegree + "," + mVDegree + ",(" +
				string.Join(",", mControlPointsList.Select(x => "(" + string.Join(",", x.Select(p => "#" + p.StepId)) + ")")) + ")," + ParserIfc.EnumToString(mSurfaceForm) + "," +
				ParserIfc.LogicalToString(mUClosed) + "," + ParserIfc.LogicalToString(mVClosed) + "," + ParserIfc.LogicalToString(mSelfIntersect);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mUDegree = ParserSTEP.StripInt(str, ref pos, len);
			mVDegree = ParserSTEP.StripInt(str, ref pos, len);
			// Each row is split into ids that are looked up in the dictionary. Ids that are not
			// found, or that are not cartesian points, are dropped, so a row can come out shorter
			// than the row in the file.
			foreach (string row in ParserSTEP.ListItems(ParserSTEP.StripField(str, ref pos, len)))
				mControlPointsList.Add(new LIST<IfcCartesianPoint>(ParserSTEP.SplitListLinks(row).Select(x => dictionary.TryGetValue(x, out BaseClassIfc e) ? e as IfcCartesianPoint : null).Where(x => x != null)));
			mSurfaceForm = ParserIfc.StripEnum(str, ref pos, len, IfcBSplineSurfaceForm.UNSPECIFIED);
			mUClosed = ParserIfc.StripLogical(str, ref pos, len);
			mVClosed = ParserIfc.StripLogical(str, ref pos, len);
			mSelfIntersect = ParserIfc.StripLogical(str, ref pos, len);
		}
		protected override List<T> Extract<T>(Type type)
		{
			List<T> result = base.Extract<T>(type);
			// The rows are flattened so that every control point is visited once per row entry.
			foreach (IfcCartesianPoint point in mControlPointsList.SelectMany(x => x))
				result.AddRange(point.Extract<T>());
			return result;
		}
		/// <summary>
		/// The plane all control points lie in within tol, its normal along U × V at the first
		/// control point; Unset when the surface is not flat.
		/// </summary>
		internal Plane approximatePlane(double tol)
		{
			List<Point3d> points = mControlPointsList.SelectMany(x => x).Select(x => x.Location).ToList();
			// Three points are the least a plane fit needs. A failed fit gives Unset, just as a
			// non-flat net does.
			if (points.Count < 3 || Plane.FitPlaneToPoints(points, out Plane plane) != PlaneFitResult.Success)
				return Plane.Unset;
			// Every point must lie within tol of the fitted plane. A single point farther away
			// rejects the whole surface.
			if (points.Any(x => Math.Abs(plane.DistanceTo(x)) > tol))
				return Plane.Unset;
			// The fitted normal's sign is arbitrary, so it is aligned with the net when there are
			// at least two rows and the first row has at least two points.
			if (mControlPointsList.Count > 1 && mControlPointsList[0].Count > 1)
			{
				Point3d origin = mControlPointsList[0][0].Location;
				// The normal is the first step along U crossed with the first step along V. For
				// example, with origin (0,0,0), row 1 starting at (1,0,0) and row 0's second point
				// at (0,1,0), the normal is (0,0,1), so a fitted normal pointing down is flipped.
				Vector3d normal = Vector3d.CrossProduct(mControlPointsList[1][0].Location - origin, mControlPointsList[0][1].Location - origin);
				if (normal * plane.Normal < 0)
					plane.Flip();
			}
			return plane;
		}
	}

	/// <summary>IfcBSplineSurfaceWithKnots: a B-spline surface with its knots in U and V.</summary>
	[Serializable]
	public partial class IfcBSplineSurfaceWithKnots : IfcBSplineSurface
	{
		/// <summary>
		/// Multiplicities for each direction run parallel to that direction's knots, as in the
		/// curve.
		/// </summary>
		internal LIST<int> mUMultiplicities = new LIST<int>(), mVMultiplicities = new LIST<int>();
		internal LIST<double> mUKnots = new LIST<double>(), mVKnots = new LIST<double>();
		internal IfcKnotType mKnotSpec = IfcKnotType.UNSPECIFIED;

		internal IfcBSplineSurfaceWithKnots() : base() { }
		internal IfcBSplineSurfaceWithKnots(DatabaseIfc db, IfcBSplineSurfaceWithKnots s, DuplicateOptions options) : base(db, s, options)
		{
			mUMultiplicities.AddRange(s.mUMultiplicities);
			mVMultiplicities.AddRange(s.mVMultiplicities);
			mUKnots.AddRange(s.mUKnots);
			mVKnots.AddRange(s.mVKnots);
			mKnotSpec = s.mKnotSpec;
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The order is U multiplicities, V multiplicities, U knots, V knots and then the knot
			// type, which parse mirrors.
			return base.BuildStringSTEP(release) + "," + IndexLists.ToString(mUMultiplicities) + "," + IndexLists.ToString(mVMultiplicities) + "," +
				IndexLists.ToString(mUKnots) + "," + IndexLists.ToString(mVKnots) + "," + ParserIfc.EnumToString(mKnotSpec);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mUMultiplicities.AddRange(IndexLists.Integers(ParserSTEP.StripField(str, ref pos, len)));
			mVMultiplicities.AddRange(IndexLists.Integers(ParserSTEP.StripField(str, ref pos, len)));
			mUKnots.AddRange(IndexLists.Doubles(ParserSTEP.StripField(str, ref pos, len)));
			mVKnots.AddRange(IndexLists.Doubles(ParserSTEP.StripField(str, ref pos, len)));
			mKnotSpec = ParserIfc.StripEnum(str, ref pos, len, IfcKnotType.UNSPECIFIED);
		}
	}

	/// <summary>IfcCylindricalSurface: the cylinder of a radius around the Z axis of its position.</summary>
	[Serializable]
	public partial class IfcCylindricalSurface : IfcElementarySurface
	{
		/// <summary>
		/// Defaults to 0 until it is parsed, read from XML or set.
		/// </summary>
		internal double mRadius = 0;
		public double Radius { get { return mRadius; } set { mRadius = value; } }

		internal IfcCylindricalSurface() : base() { }
		internal IfcCylindricalSurface(DatabaseIfc db, IfcCylindricalSurface s, DuplicateOptions options) : base(db, s, options) { mRadius = s.mRadius; }

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The radius is the only attribute added after the base's position.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.DoubleToString(mRadius);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRadius = ParserSTEP.StripDouble(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("Radius", XmlDouble(mRadius));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// The radius is read back from the Radius attribute that WriteXml writes.
			mRadius = ReadXmlDouble(xml, "Radius");
		}
	}

	/// <summary>
	/// IfcSurfaceCurve: a 3D curve (Curve3D) lying on surfaces or given by curves on them
	/// (AssociatedGeometry: pcurves or surfaces); MasterRepresentation says which one rules.
	/// </summary>
	[Serializable]
	public partial class IfcSurfaceCurve : IfcCurve
	{
		/// <summary>
		/// Stays null when the file leaves Curve3D unset. ToRhinoCurve then yields null and Extract
		/// skips it.
		/// </summary>
		internal IfcCurve mCurve3D = null;
		internal LIST<IfcGeometricRepresentationItem> mAssociatedGeometry = new LIST<IfcGeometricRepresentationItem>();
		internal IfcPreferredSurfaceCurveRepresentation mMasterRepresentation = IfcPreferredSurfaceCurveRepresentation.CURVE3D;

		public IfcCurve Curve3D { get { return mCurve3D; } }

		internal IfcSurfaceCurve() : base() { }
		internal IfcSurfaceCurve(DatabaseIfc db, IfcSurfaceCurve c, DuplicateOptions options) : base(db, c, options)
		{
			// The 3D curve and each associated item are duplicated into the target database with
			// the same options.
			mCurve3D = db.Factory.Duplicate(c.mCurve3D, options);
			mAssociatedGeometry.AddRange(c.mAssociatedGeometry.Select(x => db.Factory.Duplicate(x, options)));
			mMasterRepresentation = c.mMasterRepresentation;
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// ObjToLinkString writes the curve reference, and the associated items follow as a
			// list of #ids, then the master representation.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mCurve3D) + ",(" + string.Join(",", mAssociatedGeometry.Select(x => "#" + x.StepId)) + ")," +
				ParserIfc.EnumToString(mMasterRepresentation);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Parsing follows the same order: the curve link, the associated list and then the
			// enum, which defaults to CURVE3D.
			mCurve3D = ParserIfc.StripLink<IfcCurve>(str, ref pos, len, dictionary);
			mAssociatedGeometry.AddRange(ParserIfc.StripListLink<IfcGeometricRepresentationItem>(str, ref pos, len, dictionary));
			mMasterRepresentation = ParserIfc.StripEnum(str, ref pos, len, IfcPreferredSurfaceCurveRepresentation.CURVE3D);
		}
		protected override List<T> Extract<T>(Type type)
		{
			List<T> result = base.Extract<T>(type);
			// A missing 3D curve adds nothing beyond what the base finds.
			if (mCurve3D != null)
				result.AddRange(mCurve3D.Extract<T>());
			return result;
		}
		/// <summary>The 3D curve.</summary>
		internal override Curve ToRhinoCurve(double tol, double curveTol) { return mCurve3D?.ToRhinoCurve(tol, curveTol); }
	}

	/// <summary>IfcIntersectionCurve: a surface curve where two surfaces meet.</summary>
	[Serializable]
	public partial class IfcIntersectionCurve : IfcSurfaceCurve
	{
		internal IfcIntersectionCurve() : base() { }
		internal IfcIntersectionCurve(DatabaseIfc db, IfcIntersectionCurve c, DuplicateOptions options) : base(db, c, options) { }
	}
}
