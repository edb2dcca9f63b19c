using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using ZenviNia.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcCurveOrEdgeCurve: a curve, or an edge with its curve.</summary>
	public interface IfcCurveOrEdgeCurve : IBaseClassIfc { }
	/// <summary>IfcGeometricSetSelect: what a geometric set holds (points, curves, surfaces).</summary>
	public interface IfcGeometricSetSelect : IBaseClassIfc { }

	/// <summary>TransitionCode: how a composite curve's segment joins the next one.</summary>
	public enum TransitionCode { DISCONTINUOUS, CONTINUOUS, CONTSAMEGRADIENT, CONTSAMEGRADIENTSAMECURVATURE }
	public enum IfcTrimmingPreference { CARTESIAN, PARAMETER, UNSPECIFIED }

	/// <summary>IfcCurve: a curve; it converts to a Rhino curve (ToRhinoCurve) and is made from one (Construct).</summary>
	[Serializable]
	public abstract partial class IfcCurve : IfcGeometricRepresentationItem, IfcGeometricSetSelect, IfcCurveOrEdgeCurve
	{
		/// <summary>The edge this curve is the geometry of.</summary>
		internal IfcEdgeCurve mOfEdge = null;

		protected IfcCurve() : base() { }
		protected IfcCurve(DatabaseIfc db) : base(db) { }
		protected IfcCurve(DatabaseIfc db, IfcCurve c, DuplicateOptions options) : base(db, c, options) { }

		/// <summary>The curve as a Rhino curve in model coordinates; tol is the model's tolerance, curveTol how far an approximation may deviate. Null when it has none.</summary>
		internal abstract Curve ToRhinoCurve(double tol, double curveTol);
		internal override GeometryBase CreateGeometry(GeometryGenerateOptions options) { return ToRhinoCurve(options.Tolerance, options.DeviationTolerance); }

		/// <summary>
		/// The IFC curve of a Rhino curve (see IfcBoundedCurve.Construct); genData gets the StepIds
		/// of the entities made.
		/// </summary>
		public static IfcCurve Construct(DatabaseIfc db, Curve curve, ConvertCurveOptions options, List<int> genData = null)
		{
			return IfcBoundedCurve.Construct(db, curve, options, null, genData);
		}

		/// <summary>Scales the curve's coordinates (and lengths) by a factor.</summary>
		internal virtual void ScaleAllPoints(double factor)
		{
			foreach (IfcCartesianPoint point in ReferencedPoints())
				point.transform(factor);
		}
		/// <summary>The points the curve refers to, directly or through its parts.</summary>
		internal List<IfcCartesianPoint> ReferencedPoints()
		{
			List<IfcCartesianPoint> result = new List<IfcCartesianPoint>();
			HashSet<BaseClassIfc> visited = new HashSet<BaseClassIfc>();
			Queue<BaseClassIfc> queue = new Queue<BaseClassIfc>();
			queue.Enqueue(this);
			while (queue.Count > 0)
			{
				BaseClassIfc entity = queue.Dequeue();
				if (!visited.Add(entity))
					continue;
				if (entity is IfcCartesianPoint point)
					result.Add(point);
				string attributes = entity.StringSTEP(entity.ModelContext == null ? ReleaseVersion.IFC4X3 : entity.ModelContext.Release);
				int start = attributes.IndexOf('(');
				if (start < 0 || entity.ModelContext == null)
					continue;
				foreach (int id in LinkedIds(attributes.Substring(start)))
				{
					BaseClassIfc linked = entity.ModelContext[id];
					if (linked != null)
						queue.Enqueue(linked);
				}
			}
			return result;
		}
		static IEnumerable<int> LinkedIds(string attributes)
		{
			bool inString = false;
			for (int i = 0; i < attributes.Length; i++)
			{
				char c = attributes[i];
				if (c == '\'')
					inString = !inString;
				if (inString || c != '#')
					continue;
				int end = i + 1;
				while (end < attributes.Length && char.IsDigit(attributes[end]))
					end++;
				if (end > i + 1)
					yield return int.Parse(attributes.Substring(i + 1, end - i - 1), CultureInfo.InvariantCulture);
				i = end - 1;
			}
		}
		/// <summary>
		/// The frame at a distance along the curve: at the point there, X along the tangent and Y
		/// level and to its left. dictCurves caches the Rhino curves by StepId; Plane.Unset when the
		/// curve has none or is shorter.
		/// </summary>
		internal virtual Plane GetPlaneAtDistance(double distance, out Point3d pnt, out Vector3d tangent, double tol, Dictionary<int, Curve> dictCurves)
		{
			pnt = Point3d.Unset;
			tangent = Vector3d.Unset;
			if (!dictCurves.TryGetValue(StepId, out Curve curve))
				dictCurves[StepId] = curve = ToRhinoCurve(tol, tol);
			if (curve == null || distance < -tol || distance > curve.GetLength() + tol)
				return Plane.Unset;
			if (!curve.LengthParameter(Math.Max(0, Math.Min(distance, curve.GetLength())), out double t))
				return Plane.Unset;
			pnt = curve.PointAt(t);
			tangent = curve.TangentAt(t);
			Vector3d y = Vector3d.CrossProduct(Vector3d.ZAxis, tangent);
			if (y.IsTiny(1e-12))
				y = Vector3d.YAxis;
			return new Plane(pnt, tangent, y);
		}
		/// <summary>The radians in the model's plane angle unit (1 when the model has none).</summary>
		internal double AngleUnit()
		{
			IfcNamedUnit unit = ModelContext?.Context?.UnitsInContext?[IfcUnitEnum.PLANEANGLEUNIT];
			return unit == null ? 1 : unit.SIFactor;
		}
		/// <summary>Whether every point of the curve lies in the XY plane within tol.</summary>
		internal static bool IsInXYPlane(Curve curve, double tol)
		{
			BoundingBox box = curve.GetBoundingBox(true);
			return box.IsValid && Math.Abs(box.Min.Z) <= tol && Math.Abs(box.Max.Z) <= tol;
		}
	}

	/// <summary>IfcBoundedCurve: a curve of finite length.</summary>
	[Serializable]
	public abstract partial class IfcBoundedCurve : IfcCurve
	{
		protected IfcBoundedCurve() : base() { }
		protected IfcBoundedCurve(DatabaseIfc db) : base(db) { }
		protected IfcBoundedCurve(DatabaseIfc db, IfcBoundedCurve c, DuplicateOptions options) : base(db, c, options) { }

		/// <summary>The IFC curve of a Rhino curve; see the overload with an octree.</summary>
		public static new IfcBoundedCurve Construct(DatabaseIfc db, Curve curve, ConvertCurveOptions options, List<int> genData = null)
		{
			return Construct(db, curve, options, null, genData);
		}
		/// <summary>
		/// The IFC curve of a Rhino curve: a poly curve of several segments becomes a composite
		/// curve; a line a polyline; an arc (or a whole circle) a trimmed circle when ExportArcs or
		/// FitArcs is set; a polyline a polyline (an indexed poly curve from IFC4 on), with FitLines
		/// its straight runs merged and with FitArcs its arcs fitted (a composite curve); any other curve a
		/// polyline within the deviation tolerance. MakeClosed closes a nearly closed curve first.
		/// A curve in the XY plane is written in 2D unless NoCurve2D is set. Points found in the
		/// octree (by StepId) are shared. genData gets the StepIds made; null for no curve.
		/// </summary>
		public static IfcBoundedCurve Construct(DatabaseIfc db, Curve curve, ConvertCurveOptions options, NodeOctree octree, List<int> genData)
		{
			if (curve == null || db == null)
				return null;
			if (options == null)
				options = new ConvertCurveOptions(db);
			if (genData == null)
				genData = new List<int>();
			double tol = options.Tolerance, deviation = Math.Max(options.DeviationTolerance, tol);
			Curve c = curve;
			if (options.MakeClosed && !c.IsClosed)
			{
				c = c.DuplicateCurve();
				if (!c.MakeClosed(deviation))
					c = curve;
			}
			bool twoD = !options.NoCurve2D && IsInXYPlane(c, tol);
			if (c is PolyCurve polyCurve && polyCurve.SegmentCount > 1 && !polyCurve.IsPolyline())
			{
				IfcCompositeCurve composite = new IfcCompositeCurve(db);
				composite.ConstructSegments(polyCurve, options, octree, genData);
				return composite;
			}
			if (c is PolyCurve single && single.SegmentCount == 1)
				c = single.SegmentCurve(0);
			if (c.IsLinear(tol) && (options.ExportLines || !options.ExportSplines))
				return FromPoints(db, new List<Point3d>() { c.PointAtStart, c.PointAtEnd }, twoD, octree, tol, genData);
			if ((options.ExportArcs || options.FitArcs) && c.TryGetArc(out Arc arc, deviation))
			{
				double radius = options.MaxArcRadius;
				if (double.IsNaN(radius) || arc.Radius <= radius)
					return new IfcTrimmedCurve(db, arc, twoD, genData);
			}
			if (c.TryGetPolyline(out Polyline polyline))
			{
				if (options.FitLines)
					polyline = FitLines(polyline, tol);
				if (options.FitArcs && polyline.Count > 3)
				{
					PolyCurve fitted = CurveUtilities.ApproximateCurve(polyline, Math.PI / 6, deviation, 6);
					if (fitted != null && fitted.SegmentCount > 1 && !fitted.IsPolyline())
					{
						IfcCompositeCurve composite = new IfcCompositeCurve(db);
						composite.ConstructSegments(fitted, options, octree, genData);
						return composite;
					}
				}
				return FromPoints(db, polyline, twoD, octree, tol, genData);
			}
			return FromPoints(db, Approximate(c, deviation), twoD, octree, tol, genData);
		}
		/// <summary>The polyline without its short segments and without vertices within tol of the straight line through their neighbours.</summary>
		static Polyline FitLines(Polyline polyline, double tol)
		{
			Polyline result = new Polyline(polyline);
			result.CollapseShortSegments(tol);
			for (int i = result.Count - 2; i > 0; i--)
			{
				Line chord = new Line(result[i - 1], result[i + 1]);
				if (chord.DistanceTo(result[i], true) <= tol)
					result.RemoveAt(i);
			}
			return result;
		}
		/// <summary>Points along a curve whose chords stay within deviation of it (at most 1024 chords).</summary>
		internal static List<Point3d> Approximate(Curve curve, double deviation)
		{
			int count = 8;
			while (true)
			{
				curve.DivideByCount(count, true, out Point3d[] points);
				if (points == null || points.Length < 2)
					return new List<Point3d>() { curve.PointAtStart, curve.PointAtEnd };
				bool within = true;
				for (int i = 1; i < points.Length && within; i++)
				{
					Point3d middle = 0.5 * (points[i - 1] + points[i]);
					if (curve.ClosestPoint(middle, out double t) && curve.PointAt(t).DistanceTo(middle) > deviation)
						within = false;
				}
				if (within || count >= 1024)
				{
					List<Point3d> result = points.ToList();
					if (curve.IsClosed && result[0].DistanceTo(result[result.Count - 1]) > deviation)
						result.Add(result[0]);
					return result;
				}
				count *= 2;
			}
		}
		/// <summary>
		/// A polyline through the points: an indexed poly curve from IFC4 on, else a polyline of
		/// points (shared through the octree when one is given).
		/// </summary>
		static IfcBoundedCurve FromPoints(DatabaseIfc db, IList<Point3d> points, bool twoD, NodeOctree octree, double tol, List<int> genData)
		{
			if (db.Release > ReleaseVersion.IFC2x3)
			{
				IfcCartesianPointList list = twoD ? (IfcCartesianPointList)new IfcCartesianPointList2D(db, points.Select(x => new Point2d(x.X, x.Y))) : new IfcCartesianPointList3D(db, points);
				genData.Add(list.StepId);
				IfcIndexedPolyCurve indexed = new IfcIndexedPolyCurve(list);
				genData.Add(indexed.StepId);
				return indexed;
			}
			List<IfcCartesianPoint> ifcPoints = new List<IfcCartesianPoint>();
			for (int i = 0; i < points.Count; i++)
			{
				Point3d point = points[i];
				if (i > 0 && i == points.Count - 1 && point.DistanceTo(points[0]) <= tol && points.Count > 2)
				{
					ifcPoints.Add(ifcPoints[0]);
					continue;
				}
				IfcCartesianPoint ifcPoint = null;
				if (octree != null)
				{
					TreeNode<int, PointLocation> node = octree.FindPoint(point);
					if (node != null)
						ifcPoint = db[node.Item] as IfcCartesianPoint;
				}
				if (ifcPoint == null)
				{
					ifcPoint = twoD ? new IfcCartesianPoint(db, new Point2d(point.X, point.Y), genData) : new IfcCartesianPoint(db, point, genData);
					octree?.AddPoint(ifcPoint.StepId, point);
				}
				ifcPoints.Add(ifcPoint);
			}
			return new IfcPolyline(ifcPoints, genData);
		}

		/// <summary>The part of the curve between two of its parameters.</summary>
		internal virtual Curve ToRhinoCurve(double start, double end, double minTol, double maxTol)
		{
			Curve curve = ToRhinoCurve(minTol, maxTol);
			return curve?.Trim(new Interval(start, end));
		}
		/// <summary>The parameter range of the curve (that of its Rhino curve).</summary>
		internal virtual Interval GetParameterDomain()
		{
			Curve curve = ToRhinoCurve(ModelContext.Tolerance, ModelContext.Tolerance);
			return curve == null ? Interval.Unset : curve.Domain;
		}
		/// <summary>The point at a parameter (see GetParameterDomain).</summary>
		internal virtual Point3d PointAtParameter(double parameter)
		{
			Curve curve = ToRhinoCurve(ModelContext.Tolerance, ModelContext.Tolerance);
			return curve == null ? Point3d.Unset : curve.PointAt(parameter);
		}
		/// <summary>The number of points the curve refers to.</summary>
		internal virtual int GetPointCount() { return ReferencedPoints().Count; }
		/// <summary>Whether the curve is written in 2D (its first point has two coordinates).</summary>
		internal virtual bool IsStartPointFlagged()
		{
			IfcCartesianPoint first = ReferencedPoints().FirstOrDefault();
			return first != null && first.Is2D;
		}
		/// <summary>Snaps the curve's point coordinates to the model's tolerance.</summary>
		internal virtual void SimplifyPoints()
		{
			int digits = Math.Max(0, (int)Math.Ceiling(-Math.Log10(ModelContext.Tolerance)));
			foreach (IfcCartesianPoint point in ReferencedPoints())
				point.roundDimensions(digits);
		}
	}

	/// <summary>IfcLine: an unbounded line through Pnt along Dir (its parameter runs in multiples of Dir).</summary>
	[Serializable]
	public partial class IfcLine : IfcCurve
	{
		internal IfcCartesianPoint mPnt = null;
		internal IfcVector mDir = null;

		public IfcCartesianPoint Pnt { get { return mPnt; } set { mPnt = value; } }

		internal IfcLine() : base() { }
		internal IfcLine(DatabaseIfc db, IfcLine l, DuplicateOptions options) : base(db, l, options)
		{
			mPnt = db.Factory.Duplicate(l.mPnt, options);
			mDir = db.Factory.Duplicate(l.mDir, options);
		}
		public IfcLine(IfcCartesianPoint point, IfcVector dir) : base(point.ModelContext) { mPnt = point; mDir = dir; }

		/// <summary>The segment from Pnt to Pnt + Dir.</summary>
		public Line Line()
		{
			Point3d from = mPnt == null ? Point3d.Origin : mPnt.Location;
			return new Line(from, from + (mDir == null ? Vector3d.Zero : mDir.Vector));
		}
		internal override Curve ToRhinoCurve(double tol, double curveTol) { return new LineCurve(Line()); }
		internal override void ScaleAllPoints(double factor)
		{
			mPnt?.transform(factor);
			if (mDir != null)
				mDir.mMagnitude *= factor;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mPnt) + "," + ParserSTEP.ObjToLinkString(mDir);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPnt = ParserIfc.StripLink<IfcCartesianPoint>(str, ref pos, len, dictionary);
			mDir = ParserIfc.StripLink<IfcVector>(str, ref pos, len, dictionary);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mPnt != null)
				obj["Pnt"] = mPnt.getJson(this, options);
			if (mDir != null)
				obj["Dir"] = mDir.getJson(this, options);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mPnt = ModelContext.ParseJsonObject<IfcCartesianPoint>(obj["Pnt"] as JObject);
			mDir = ModelContext.ParseJsonObject<IfcVector>(obj["Dir"] as JObject);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Pnt", mPnt, processed);
			AppendXml(xml, "Dir", mDir, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mPnt = ReadXmlEntity<IfcCartesianPoint>(xml, "Pnt");
			mDir = ReadXmlEntity<IfcVector>(xml, "Dir");
		}
	}

	/// <summary>IfcConic: a circle or an ellipse, placed by Position (its centre and axes).</summary>
	[Serializable]
	public abstract partial class IfcConic : IfcCurve
	{
		internal IfcAxis2Placement mPosition = null;
		public IfcAxis2Placement Position { get { return mPosition; } set { mPosition = value; } }

		protected IfcConic() : base() { }
		protected IfcConic(IfcAxis2Placement position) : base(position.ModelContext) { mPosition = position; }
		protected IfcConic(DatabaseIfc db, IfcConic c, DuplicateOptions options) : base(db, c, options) { mPosition = db.Factory.Duplicate(c.mPosition, options); }

		/// <summary>The plane of the conic (its centre and axes).</summary>
		public Plane Plane() { return mPosition == null ? Rhino.Geometry.Plane.WorldXY : mPosition.Plane(); }
		internal override void ScaleAllPoints(double factor)
		{
			base.ScaleAllPoints(factor);
			ScaleSize(factor);
		}
		protected abstract void ScaleSize(double factor);
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mPosition); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPosition = ParserIfc.StripLink<IfcAxis2Placement>(str, ref pos, len, dictionary);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mPosition != null)
				obj["Position"] = mPosition.getJson(this, options);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mPosition = ModelContext.ParseJsonObject<BaseClassIfc>(obj["Position"] as JObject) as IfcAxis2Placement;
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Position", mPosition as BaseClassIfc, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mPosition = ReadXmlEntity<BaseClassIfc>(xml, "Position") as IfcAxis2Placement;
		}
	}

	/// <summary>IfcCircle: a circle of Radius about its position; its parameter is the angle from the position's X axis.</summary>
	[Serializable]
	public partial class IfcCircle : IfcConic
	{
		internal double mRadius = 0;
		/// <summary>The circle in model coordinates.</summary>
		public Circle Circle { get { return new Circle(Plane(), mRadius); } }

		internal IfcCircle() : base() { }
		internal IfcCircle(DatabaseIfc db, IfcCircle c, DuplicateOptions options) : base(db, c, options) { mRadius = c.mRadius; }
		public IfcCircle(IfcAxis2Placement position, double radius) : base(position) { mRadius = radius; }
		/// <summary>A circle about the 2D origin (a profile's circle).</summary>
		public IfcCircle(DatabaseIfc db, double radius) : this(new IfcAxis2Placement2D(new IfcCartesianPoint(db, 0, 0)), radius) { }
		/// <summary>The circle of a Rhino circle (placed in 3D).</summary>
		public IfcCircle(DatabaseIfc db, Circle circle) : this(db, circle, false, null) { }
		/// <summary>
		/// The circle of a Rhino circle, placed in 2D when twoD is set (its centre and X axis in
		/// the XY plane, its normal up); genData gets the StepIds made.
		/// </summary>
		internal IfcCircle(DatabaseIfc db, Circle circle, bool twoD, List<int> genData) : this(Placement(db, circle.Plane, twoD, genData), circle.Radius) { genData?.Add(StepId); }
		internal static IfcAxis2Placement Placement(DatabaseIfc db, Plane plane, bool twoD, List<int> genData)
		{
			if (!twoD)
				return new IfcAxis2Placement3D(db, plane, genData);
			return new IfcAxis2Placement2D(db, new Point2d(plane.Origin.X, plane.Origin.Y), new Vector2d(plane.XAxis.X, plane.XAxis.Y), genData);
		}
		internal override Curve ToRhinoCurve(double tol, double curveTol) { return new ArcCurve(Circle); }
		protected override void ScaleSize(double factor) { mRadius *= factor; }
		public override void roundDimensions(int digits) { mRadius = Math.Round(mRadius, digits); }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.DoubleToString(mRadius); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRadius = ParserSTEP.StripDouble(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			obj["Radius"] = mRadius;
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mRadius = obj["Radius"]?.Value<double>() ?? 0;
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("Radius", XmlDouble(mRadius));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mRadius = ReadXmlDouble(xml, "Radius");
		}
	}

	/// <summary>IfcEllipse: an ellipse of two semi axes (along the position's X and Y axes); its parameter is the angle of the eccentric circle.</summary>
	[Serializable]
	public partial class IfcEllipse : IfcConic
	{
		internal double mSemiAxis1 = 0, mSemiAxis2 = 0;
		public double SemiAxis1 { get { return mSemiAxis1; } set { mSemiAxis1 = value; } }
		public double SemiAxis2 { get { return mSemiAxis2; } set { mSemiAxis2 = value; } }

		internal IfcEllipse() : base() { }
		internal IfcEllipse(DatabaseIfc db, IfcEllipse e, DuplicateOptions options) : base(db, e, options) { mSemiAxis1 = e.mSemiAxis1; mSemiAxis2 = e.mSemiAxis2; }

		/// <summary>The ellipse; against its sense its plane is mirrored about X, so it runs the other way.</summary>
		public Ellipse Ellipse(bool sameSense)
		{
			Plane plane = Plane();
			if (!sameSense)
				plane = new Plane(plane.Origin, plane.XAxis, -plane.YAxis);
			return new Ellipse(plane, mSemiAxis1, mSemiAxis2);
		}
		/// <summary>The ellipse parameter (angle, 0 to 2π) of the point of the ellipse's curve closest to point.</summary>
		internal static double ClosestParamTo(Ellipse ellipse, NurbsCurve curve, Point3d point, double tol)
		{
			Point3d onCurve = point;
			if (curve != null && curve.ClosestPoint(point, out double t))
				onCurve = curve.PointAt(t);
			ellipse.Plane.ClosestParameter(onCurve, out double u, out double v);
			double angle = Math.Atan2(v / ellipse.Radius2, u / ellipse.Radius1);
			return angle < -tol ? angle + 2 * Math.PI : Math.Max(0, angle);
		}
		internal override Curve ToRhinoCurve(double tol, double curveTol) { return Ellipse(true).ToNurbsCurve(); }
		protected override void ScaleSize(double factor)
		{
			mSemiAxis1 *= factor;
			mSemiAxis2 *= factor;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.DoubleToString(mSemiAxis1) + "," + ParserSTEP.DoubleToString(mSemiAxis2);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mSemiAxis1 = ParserSTEP.StripDouble(str, ref pos, len);
			mSemiAxis2 = ParserSTEP.StripDouble(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			obj["SemiAxis1"] = mSemiAxis1;
			obj["SemiAxis2"] = mSemiAxis2;
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mSemiAxis1 = obj["SemiAxis1"]?.Value<double>() ?? 0;
			mSemiAxis2 = obj["SemiAxis2"]?.Value<double>() ?? 0;
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("SemiAxis1", XmlDouble(mSemiAxis1));
			xml.SetAttribute("SemiAxis2", XmlDouble(mSemiAxis2));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mSemiAxis1 = ReadXmlDouble(xml, "SemiAxis1");
			mSemiAxis2 = ReadXmlDouble(xml, "SemiAxis2");
		}
	}

	/// <summary>IfcTrimmingSelect: where a trimmed curve ends, by a point, a parameter, or both.</summary>
	[Serializable]
	public partial class IfcTrimmingSelect
	{
		public IfcCartesianPoint CartesianPoint { get; set; }
		/// <summary>The parameter (NaN when unset); for a conic an angle in the model's plane angle unit.</summary>
		public double ParameterValue { get; set; } = double.NaN;
		public IfcTrimmingSelect() { }
		public IfcTrimmingSelect(double parameter, IfcCartesianPoint point) { ParameterValue = parameter; CartesianPoint = point; }
		/// <summary>The select as a STEP set: "(#12,IFCPARAMETERVALUE(0.))".</summary>
		internal string STEPString()
		{
			List<string> items = new List<string>();
			if (CartesianPoint != null)
				items.Add("#" + CartesianPoint.StepId);
			if (!double.IsNaN(ParameterValue))
				items.Add("IFCPARAMETERVALUE(" + ParserSTEP.DoubleToString(ParameterValue) + ")");
			return "(" + string.Join(",", items) + ")";
		}
		internal JObject Json(BaseClassIfc host, BaseClassIfc.SetJsonOptions options)
		{
			JObject obj = new JObject();
			if (CartesianPoint != null)
				obj["CartesianPoint"] = CartesianPoint.getJson(host, options);
			if (!double.IsNaN(ParameterValue))
				obj["ParameterValue"] = ParameterValue;
			return obj;
		}
		internal static IfcTrimmingSelect FromJson(DatabaseIfc db, JObject obj)
		{
			IfcTrimmingSelect result = new IfcTrimmingSelect();
			if (obj == null)
				return result;
			result.CartesianPoint = db.ParseJsonObject<IfcCartesianPoint>(obj["CartesianPoint"] as JObject);
			result.ParameterValue = obj["ParameterValue"]?.Value<double>() ?? double.NaN;
			return result;
		}
		internal static IfcTrimmingSelect Parse(string field, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			IfcTrimmingSelect result = new IfcTrimmingSelect();
			field = field.Trim();
			if (field.StartsWith("(") && field.EndsWith(")"))
				field = field.Substring(1, field.Length - 2);
			foreach (string item in ParserSTEP.SplitLineFields(field).Select(x => x.Trim()))
			{
				if (item.StartsWith("#"))
				{
					int p = 0;
					result.CartesianPoint = ParserIfc.StripLink<IfcCartesianPoint>(item, ref p, item.Length, dictionary);
				}
				else
				{
					int open = item.IndexOf('('), close = item.LastIndexOf(')');
					string value = open >= 0 && close > open ? item.Substring(open + 1, close - open - 1) : item;
					if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double parameter))
						result.ParameterValue = parameter;
				}
			}
			return result;
		}
	}

	/// <summary>
	/// IfcTrimmedCurve: the part of a basis curve between two trims (points and/or parameters),
	/// along its direction (SenseAgreement) or against it.
	/// </summary>
	[Serializable]
	public partial class IfcTrimmedCurve : IfcBoundedCurve
	{
		internal IfcCurve mBasisCurve = null;
		internal IfcTrimmingSelect mTrim1 = new IfcTrimmingSelect(), mTrim2 = new IfcTrimmingSelect();
		internal bool mSenseAgreement = true;
		internal IfcTrimmingPreference mMasterRepresentation = IfcTrimmingPreference.PARAMETER;

		public IfcCurve BasisCurve { get { return mBasisCurve; } set { mBasisCurve = value; } }
		public IfcTrimmingSelect Trim1 { get { return mTrim1; } set { mTrim1 = value; } }
		public IfcTrimmingSelect Trim2 { get { return mTrim2; } set { mTrim2 = value; } }
		public bool SenseAgreement { get { return mSenseAgreement; } set { mSenseAgreement = value; } }

		internal IfcTrimmedCurve() : base() { }
		internal IfcTrimmedCurve(DatabaseIfc db, IfcTrimmedCurve c, DuplicateOptions options) : base(db, c, options)
		{
			mBasisCurve = db.Factory.Duplicate(c.mBasisCurve, options);
			mTrim1 = new IfcTrimmingSelect(c.mTrim1.ParameterValue, db.Factory.Duplicate(c.mTrim1.CartesianPoint, options));
			mTrim2 = new IfcTrimmingSelect(c.mTrim2.ParameterValue, db.Factory.Duplicate(c.mTrim2.CartesianPoint, options));
			mSenseAgreement = c.mSenseAgreement;
			mMasterRepresentation = c.mMasterRepresentation;
		}
		/// <summary>The trimmed circle of an arc (trimmed by angle and by end point); in 2D when twoD is set.</summary>
		public IfcTrimmedCurve(DatabaseIfc db, Arc arc, bool twoD) : this(db, arc, twoD, null) { }
		/// <summary>
		/// The trimmed circle of an arc. In 2D an arc turning clockwise seen from above is the part
		/// of an upward circle run against its sense. genData gets the StepIds made.
		/// </summary>
		internal IfcTrimmedCurve(DatabaseIfc db, Arc arc, bool twoD, List<int> genData) : base(db)
		{
			Plane plane = arc.Plane;
			double start = arc.AngleDomain.T0, end = arc.AngleDomain.T1;
			mSenseAgreement = true;
			if (twoD && plane.ZAxis.Z < 0)
			{
				plane = new Plane(plane.Origin, plane.XAxis, -plane.YAxis);
				start = -start;
				end = -end;
				mSenseAgreement = false;
			}
			mBasisCurve = new IfcCircle(db, new Circle(plane, arc.Radius), twoD, genData);
			double unit = AngleUnit();
			Point3d startPoint = arc.StartPoint, endPoint = arc.EndPoint;
			mTrim1 = new IfcTrimmingSelect(start / unit, twoD ? new IfcCartesianPoint(db, new Point2d(startPoint.X, startPoint.Y), genData) : new IfcCartesianPoint(db, startPoint, genData));
			mTrim2 = new IfcTrimmingSelect(end / unit, twoD ? new IfcCartesianPoint(db, new Point2d(endPoint.X, endPoint.Y), genData) : new IfcCartesianPoint(db, endPoint, genData));
			genData?.Add(StepId);
		}

		internal override bool IsStartPointFlagged()
		{
			if (mTrim1.CartesianPoint != null)
				return mTrim1.CartesianPoint.Is2D;
			return (mBasisCurve as IfcConic)?.Position is IfcAxis2Placement2D;
		}
		/// <summary>The parameter of a trim on a basis curve: its parameter (angles in radians), else that of its point.</summary>
		double Parameter(IfcTrimmingSelect trim, Func<Point3d, double> closest, double unit)
		{
			if (mMasterRepresentation != IfcTrimmingPreference.CARTESIAN || trim.CartesianPoint == null)
			{
				if (!double.IsNaN(trim.ParameterValue))
					return trim.ParameterValue * unit;
			}
			return trim.CartesianPoint == null ? double.NaN : closest(trim.CartesianPoint.Location);
		}
		/// <summary>The arc of a trimmed circle, along the curve's direction; false for another basis curve.</summary>
		internal bool getTransformedArc(out Arc arc, double tol)
		{
			arc = Arc.Unset;
			if (!(mBasisCurve is IfcCircle circle))
				return false;
			Circle c = circle.Circle;
			Func<Point3d, double> closest = p => { c.ClosestParameter(p, out double t); return t; };
			double t1 = Parameter(mTrim1, closest, AngleUnit()), t2 = Parameter(mTrim2, closest, AngleUnit());
			if (double.IsNaN(t1) || double.IsNaN(t2))
				return false;
			Plane plane = c.Plane;
			if (!mSenseAgreement)
			{
				plane = new Plane(plane.Origin, plane.XAxis, -plane.YAxis);
				t1 = -t1;
				t2 = -t2;
			}
			while (t2 <= t1 + tol / Math.Max(c.Radius, tol))
				t2 += 2 * Math.PI;
			if (t2 - t1 > 2 * Math.PI + 1e-9)
				t2 -= 2 * Math.PI;
			arc = new Arc(new Circle(plane, c.Radius), new Interval(t1, t2));
			return arc.IsValid;
		}
		internal override Curve ToRhinoCurve(double tol, double curveTol)
		{
			if (getTransformedArc(out Arc arc, tol))
				return new ArcCurve(arc);
			if (mBasisCurve is IfcLine line)
			{
				Line l = line.Line();
				double length = l.Length;
				Func<Point3d, double> closest = p => l.ClosestParameter(p);
				double t1 = Parameter(mTrim1, closest, 1), t2 = Parameter(mTrim2, closest, 1);
				if (double.IsNaN(t1) || double.IsNaN(t2))
					return null;
				return new LineCurve(l.PointAt(t1), l.PointAt(t2));
			}
			Curve basis = mBasisCurve?.ToRhinoCurve(tol, curveTol);
			if (basis == null)
				return null;
			if (mBasisCurve is IfcEllipse ellipse)
			{
				Ellipse e = ellipse.Ellipse(true);
				NurbsCurve nurbs = basis as NurbsCurve;
				Func<Point3d, double> angle = p => IfcEllipse.ClosestParamTo(e, nurbs, p, tol);
				double a1 = Parameter(mTrim1, angle, AngleUnit()), a2 = Parameter(mTrim2, angle, AngleUnit());
				Point3d p1 = e.Plane.PointAt(e.Radius1 * Math.Cos(a1), e.Radius2 * Math.Sin(a1)), p2 = e.Plane.PointAt(e.Radius1 * Math.Cos(a2), e.Radius2 * Math.Sin(a2));
				return TrimBetween(basis, p1, p2);
			}
			Func<Point3d, double> onBasis = p => basis.ClosestPoint(p, out double t) ? t : double.NaN;
			double s1 = Parameter(mTrim1, onBasis, 1), s2 = Parameter(mTrim2, onBasis, 1);
			if (double.IsNaN(s1) || double.IsNaN(s2))
				return null;
			return TrimBetween(basis, basis.PointAt(s1), basis.PointAt(s2));
		}
		/// <summary>The part of a curve from one of its points to another, along the curve's sense or against it.</summary>
		Curve TrimBetween(Curve basis, Point3d from, Point3d to)
		{
			if (!basis.ClosestPoint(from, out double t1) || !basis.ClosestPoint(to, out double t2))
				return null;
			if (!mSenseAgreement)
			{
				double swap = t1;
				t1 = t2;
				t2 = swap;
			}
			Curve result = t1 < t2 ? basis.Trim(t1, t2) : null;
			if (result != null && !mSenseAgreement)
				result.Reverse();
			return result;
		}
		/// <summary>The parameters keep their values: a line's scale with its direction's magnitude, a conic's are angles.</summary>
		internal override void ScaleAllPoints(double factor)
		{
			mBasisCurve?.ScaleAllPoints(factor);
			mTrim1.CartesianPoint?.transform(factor);
			mTrim2.CartesianPoint?.transform(factor);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mBasisCurve) + "," + mTrim1.STEPString() + "," + mTrim2.STEPString() + "," +
				ParserSTEP.BoolToString(mSenseAgreement) + "," + ParserIfc.EnumToString(mMasterRepresentation);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mBasisCurve = ParserIfc.StripLink<IfcCurve>(str, ref pos, len, dictionary);
			mTrim1 = IfcTrimmingSelect.Parse(ParserSTEP.StripField(str, ref pos, len), dictionary);
			mTrim2 = IfcTrimmingSelect.Parse(ParserSTEP.StripField(str, ref pos, len), dictionary);
			mSenseAgreement = ParserSTEP.StripBool(str, ref pos, len);
			mMasterRepresentation = ParserIfc.StripEnum(str, ref pos, len, IfcTrimmingPreference.UNSPECIFIED);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mBasisCurve != null)
				obj["BasisCurve"] = mBasisCurve.getJson(this, options);
			obj["Trim1"] = mTrim1.Json(this, options);
			obj["Trim2"] = mTrim2.Json(this, options);
			obj["SenseAgreement"] = mSenseAgreement;
			obj["MasterRepresentation"] = mMasterRepresentation.ToString();
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mBasisCurve = ModelContext.ParseJsonObject<IfcCurve>(obj["BasisCurve"] as JObject);
			mTrim1 = IfcTrimmingSelect.FromJson(ModelContext, obj["Trim1"] as JObject);
			mTrim2 = IfcTrimmingSelect.FromJson(ModelContext, obj["Trim2"] as JObject);
			mSenseAgreement = obj["SenseAgreement"]?.Value<bool>() ?? true;
			if (Enum.TryParse(obj["MasterRepresentation"]?.ToString(), true, out IfcTrimmingPreference master))
				mMasterRepresentation = master;
		}
		/// <summary>A trim is an element holding its point and, as an attribute, its parameter.</summary>
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "BasisCurve", mBasisCurve, processed);
			foreach (Tuple<string, IfcTrimmingSelect> trim in new[] { Tuple.Create("Trim1", mTrim1), Tuple.Create("Trim2", mTrim2) })
			{
				XmlElement element = xml.OwnerDocument.CreateElement(trim.Item1, mXmlNamespace);
				setAttribute(element, "ParameterValue", XmlDouble(trim.Item2.ParameterValue));
				AppendXml(element, "CartesianPoint", trim.Item2.CartesianPoint, processed);
				xml.AppendChild(element);
			}
			xml.SetAttribute("SenseAgreement", mSenseAgreement ? "true" : "false");
			xml.SetAttribute("MasterRepresentation", mMasterRepresentation.ToString().ToLowerInvariant());
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mBasisCurve = ReadXmlEntity<IfcCurve>(xml, "BasisCurve");
			foreach (XmlElement element in xml.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName == "Trim1" || x.LocalName == "Trim2"))
			{
				IfcTrimmingSelect trim = new IfcTrimmingSelect(ReadXmlDouble(element, "ParameterValue"), ReadXmlEntity<IfcCartesianPoint>(element, "CartesianPoint"));
				if (element.LocalName == "Trim1")
					mTrim1 = trim;
				else
					mTrim2 = trim;
			}
			mSenseAgreement = xml.GetAttribute("SenseAgreement") != "false";
			mMasterRepresentation = ReadXmlEnum(xml, "MasterRepresentation", IfcTrimmingPreference.UNSPECIFIED);
		}
		internal override int LastStepId() { return Math.Max(StepId, Math.Max(mTrim1.CartesianPoint?.StepId ?? 0, mTrim2.CartesianPoint?.StepId ?? 0)); }
	}

	/// <summary>IfcSegment: a segment of a composite curve, with how it joins the next one.</summary>
	[Serializable]
	public abstract partial class IfcSegment : IfcGeometricRepresentationItem
	{
		internal TransitionCode mTransition = TransitionCode.CONTINUOUS;
		public TransitionCode Transition { get { return mTransition; } set { mTransition = value; } }

		protected IfcSegment() : base() { }
		protected IfcSegment(DatabaseIfc db) : base(db) { }
		protected IfcSegment(DatabaseIfc db, IfcSegment s, DuplicateOptions options) : base(db, s, options) { mTransition = s.mTransition; }

		/// <summary>The segment as a Rhino curve, in the direction the composite curve runs.</summary>
		internal abstract Curve ToRhinoCurve(double tol, double curveTol);
		internal override GeometryBase CreateGeometry(GeometryGenerateOptions options) { return ToRhinoCurve(options.Tolerance, options.DeviationTolerance); }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(mTransition); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mTransition = ParserIfc.StripEnum(str, ref pos, len, TransitionCode.CONTINUOUS);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			obj["Transition"] = mTransition.ToString();
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			if (Enum.TryParse(obj["Transition"]?.ToString(), true, out TransitionCode transition))
				mTransition = transition;
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("Transition", mTransition.ToString().ToLowerInvariant());
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mTransition = ReadXmlEnum(xml, "Transition", TransitionCode.CONTINUOUS);
		}
	}

	/// <summary>IfcCompositeCurveSegment: a bounded curve as a segment, along it (SameSense) or against it.</summary>
	[Serializable]
	public partial class IfcCompositeCurveSegment : IfcSegment
	{
		internal bool mSameSense = true;
		internal IfcCurve mParentCurve = null;

		public IfcCurve ParentCurve { get { return mParentCurve; } set { mParentCurve = value; } }

		internal IfcCompositeCurveSegment() : base() { }
		internal IfcCompositeCurveSegment(DatabaseIfc db, IfcCompositeCurveSegment s, DuplicateOptions options) : base(db, s, options)
		{
			mSameSense = s.mSameSense;
			mParentCurve = db.Factory.Duplicate(s.mParentCurve, options);
		}
		public IfcCompositeCurveSegment(TransitionCode transition, bool sameSense, IfcCurve parentCurve) : base(parentCurve.ModelContext)
		{
			mTransition = transition;
			mSameSense = sameSense;
			mParentCurve = parentCurve;
		}

		internal override Curve ToRhinoCurve(double tol, double curveTol)
		{
			Curve curve = mParentCurve?.ToRhinoCurve(tol, curveTol);
			if (curve != null && !mSameSense)
				curve.Reverse();
			return curve;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.BoolToString(mSameSense) + "," + ParserSTEP.ObjToLinkString(mParentCurve);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mSameSense = ParserSTEP.StripBool(str, ref pos, len);
			mParentCurve = ParserIfc.StripLink<IfcCurve>(str, ref pos, len, dictionary);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			obj["SameSense"] = mSameSense;
			if (mParentCurve != null)
				obj["ParentCurve"] = mParentCurve.getJson(this, options);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mSameSense = obj["SameSense"]?.Value<bool>() ?? true;
			mParentCurve = ModelContext.ParseJsonObject<IfcCurve>(obj["ParentCurve"] as JObject);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("SameSense", mSameSense ? "true" : "false");
			AppendXml(xml, "ParentCurve", mParentCurve, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mSameSense = xml.GetAttribute("SameSense") != "false";
			mParentCurve = ReadXmlEntity<IfcCurve>(xml, "ParentCurve");
		}
		internal override int LastStepId() { return Math.Max(StepId, mParentCurve == null ? 0 : mParentCurve.LastStepId()); }
	}

	/// <summary>IfcCompositeCurve: segments joined end to end.</summary>
	[Serializable]
	public partial class IfcCompositeCurve : IfcBoundedCurve
	{
		internal LIST<IfcSegment> mSegments = new LIST<IfcSegment>();
		internal IfcLogicalEnum mSelfIntersect = IfcLogicalEnum.UNKNOWN;

		public LIST<IfcSegment> Segments { get { return mSegments; } }

		internal IfcCompositeCurve() : base() { }
		internal IfcCompositeCurve(DatabaseIfc db) : base(db) { }
		internal IfcCompositeCurve(DatabaseIfc db, IfcCompositeCurve c, DuplicateOptions options) : base(db, c, options)
		{
			mSegments.AddRange(c.mSegments.Select(x => db.Factory.Duplicate(x, options)));
			mSelfIntersect = c.mSelfIntersect;
		}
		public IfcCompositeCurve(IEnumerable<IfcSegment> segments) : base(segments.First().ModelContext) { mSegments.AddRange(segments); }

		/// <summary>
		/// Adds a segment for each segment of a poly curve (its IFC curve, see Construct); the last
		/// one of an open curve is discontinuous. genData gets the StepIds made.
		/// </summary>
		internal void ConstructSegments(PolyCurve polyCurve, ConvertCurveOptions options, NodeOctree octree, List<int> genData)
		{
			for (int i = 0; i < polyCurve.SegmentCount; i++)
			{
				Curve segment = polyCurve.SegmentCurve(i);
				if (segment is PolyCurve nested && nested.SegmentCount > 1)
				{
					ConstructSegments(nested, options, octree, genData);
					continue;
				}
				IfcBoundedCurve parent = IfcBoundedCurve.Construct(ModelContext, segment, options, octree, genData);
				if (parent == null)
					continue;
				IfcCompositeCurveSegment compositeSegment = new IfcCompositeCurveSegment(TransitionCode.CONTINUOUS, true, parent);
				genData?.Add(compositeSegment.StepId);
				mSegments.Add(compositeSegment);
			}
			if (!polyCurve.IsClosed && mSegments.Count > 0)
				mSegments[mSegments.Count - 1].Transition = TransitionCode.DISCONTINUOUS;
			genData?.Add(StepId);
		}
		/// <summary>The segments' curves joined into a poly curve (null when none converts).</summary>
		internal PolyCurve DefinitionPolycurve(double tol, double curveTol)
		{
			PolyCurve result = new PolyCurve();
			foreach (IfcSegment segment in mSegments)
			{
				Curve curve = segment?.ToRhinoCurve(tol, curveTol);
				if (curve != null)
					result.Append(curve);
			}
			return result.SegmentCount == 0 ? null : result;
		}
		internal override Curve ToRhinoCurve(double tol, double curveTol) { return DefinitionPolycurve(tol, curveTol); }
		internal override bool IsStartPointFlagged()
		{
			IfcCurve first = (mSegments.FirstOrDefault() as IfcCompositeCurveSegment)?.ParentCurve;
			return first is IfcBoundedCurve bounded && bounded.IsStartPointFlagged();
		}
		internal override void ScaleAllPoints(double factor)
		{
			foreach (IfcCompositeCurveSegment segment in mSegments.OfType<IfcCompositeCurveSegment>())
				segment.ParentCurve?.ScaleAllPoints(factor);
		}
		/// <summary>The product of type T (an alignment, a linear element …) whose shape holds this curve; null when none does.</summary>
		internal T OwningProduct<T>() where T : IfcProduct
		{
			if (ModelContext == null)
				return null;
			return ModelContext.OfType<T>().FirstOrDefault(x => x.Representation != null && x.Representation.Representations.OfType<IfcShapeModel>().Any(r => r.Items.Contains(this)));
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mSegments) + "," + ParserIfc.LogicalToString(mSelfIntersect);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mSegments.AddRange(ParserIfc.StripListLink<IfcSegment>(str, ref pos, len, dictionary));
			mSelfIntersect = ParserIfc.StripLogical(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			createArray(obj, "Segments", mSegments, this, options);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mSegments.AddRange(ModelContext.ExtractJsonArray<IfcSegment>(obj["Segments"] as JArray));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Segments", mSegments, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mSegments.AddRange(ReadXmlList<IfcSegment>(xml, "Segments"));
		}
		internal override int LastStepId() { return Math.Max(StepId, mSegments.Count == 0 ? 0 : mSegments.Max(x => x.LastStepId())); }
	}

	/// <summary>IfcSegmentIndexSelect: a segment of an indexed poly curve by the (1-based) indices of its points.</summary>
	[Serializable]
	public abstract class IfcSegmentIndexSelect
	{
		internal List<int> mIndices = new List<int>();
		public List<int> Indices { get { return mIndices; } }
		protected IfcSegmentIndexSelect(IEnumerable<int> indices) { mIndices.AddRange(indices); }
		internal string STEPString() { return GetType().Name.ToUpperInvariant() + "(" + IndexLists.ToString(mIndices) + ")"; }
		internal static IfcSegmentIndexSelect Parse(string field)
		{
			int open = field.IndexOf('(');
			if (open < 0)
				return null;
			string keyword = field.Substring(0, open).Trim().ToUpperInvariant();
			string inner = field.Substring(open + 1, field.LastIndexOf(')') - open - 1);
			int p = 0;
			List<int> indices = ParserSTEP.StripListDouble(inner, ref p, inner.Length).Select(x => (int)x).ToList();
			if (keyword == "IFCARCINDEX")
				return new IfcArcIndex(indices);
			return new IfcLineIndex(indices);
		}
	}
	/// <summary>IfcLineIndex: straight segments through two or more points.</summary>
	[Serializable]
	public class IfcLineIndex : IfcSegmentIndexSelect { public IfcLineIndex(IEnumerable<int> indices) : base(indices) { } }
	/// <summary>IfcArcIndex: an arc through three points (start, a point on it, end).</summary>
	[Serializable]
	public class IfcArcIndex : IfcSegmentIndexSelect { public IfcArcIndex(IEnumerable<int> indices) : base(indices) { } }

	/// <summary>IfcIndexedPolyCurve: a curve through a point list, straight unless segments give arcs.</summary>
	[Serializable]
	public partial class IfcIndexedPolyCurve : IfcBoundedCurve
	{
		internal IfcCartesianPointList mPoints = null;
		internal List<IfcSegmentIndexSelect> mSegments = new List<IfcSegmentIndexSelect>();
		internal IfcLogicalEnum mSelfIntersect = IfcLogicalEnum.UNKNOWN;

		public IfcCartesianPointList Points { get { return mPoints; } set { mPoints = value; } }

		internal IfcIndexedPolyCurve() : base() { }
		internal IfcIndexedPolyCurve(DatabaseIfc db, IfcIndexedPolyCurve c, DuplicateOptions options) : base(db, c, options)
		{
			mPoints = db.Factory.Duplicate(c.mPoints, options);
			mSegments.AddRange(c.mSegments);
			mSelfIntersect = c.mSelfIntersect;
		}
		public IfcIndexedPolyCurve(IfcCartesianPointList points) : base(points.ModelContext) { mPoints = points; }

		internal override Curve ToRhinoCurve(double tol, double curveTol)
		{
			if (mPoints == null)
				return null;
			List<Point3d> points = mPoints.Points();
			if (mSegments.Count == 0)
				return points.Count < 2 ? null : new PolylineCurve(points);
			PolyCurve result = new PolyCurve();
			foreach (IfcSegmentIndexSelect segment in mSegments)
			{
				List<Point3d> pts = segment.Indices.Where(x => x > 0 && x <= points.Count).Select(x => points[x - 1]).ToList();
				if (segment is IfcArcIndex && pts.Count == 3)
					result.Append(new ArcCurve(new Arc(pts[0], pts[1], pts[2])));
				else if (pts.Count == 2)
					result.Append(new LineCurve(pts[0], pts[1]));
				else if (pts.Count > 2)
					result.Append(new PolylineCurve(pts));
			}
			return result.SegmentCount == 0 ? null : result;
		}
		internal override bool IsStartPointFlagged() { return mPoints is IfcCartesianPointList2D; }
		internal override int GetPointCount() { return mPoints == null ? 0 : mPoints.Points().Count; }
		internal override void ScaleAllPoints(double factor)
		{
			if (mPoints is IfcCartesianPointList2D list2D)
				list2D.mCoordList = list2D.mCoordList.Select(x => Tuple.Create(x.Item1 * factor, x.Item2 * factor)).ToList();
			else if (mPoints is IfcCartesianPointList3D list3D)
				list3D.mCoordList = list3D.mCoordList.Select(x => Tuple.Create(x.Item1 * factor, x.Item2 * factor, x.Item3 * factor)).ToList();
		}
		internal override void SimplifyPoints()
		{
			if (mPoints != null)
				mPoints.roundDimensions(Math.Max(0, (int)Math.Ceiling(-Math.Log10(ModelContext.Tolerance))));
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mPoints) + "," +
				(mSegments.Count == 0 ? "$" : "(" + string.Join(",", mSegments.Select(x => x.STEPString())) + ")") + "," +
				(mSelfIntersect == IfcLogicalEnum.UNKNOWN ? "$" : ParserIfc.LogicalToString(mSelfIntersect));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPoints = ParserIfc.StripLink<IfcCartesianPointList>(str, ref pos, len, dictionary);
			string segments = ParserSTEP.StripField(str, ref pos, len);
			if (segments.StartsWith("("))
				mSegments.AddRange(ParserSTEP.SplitLineFields(segments.Substring(1, segments.Length - 2)).Select(x => IfcSegmentIndexSelect.Parse(x)).Where(x => x != null));
			mSelfIntersect = ParserIfc.StripLogical(str, ref pos, len);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mPoints != null)
				obj["Points"] = mPoints.getJson(this, options);
			if (mSegments.Count > 0)
				obj["Segments"] = new JArray(mSegments.Select(x => x.STEPString()));
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mPoints = ModelContext.ParseJsonObject<IfcCartesianPointList>(obj["Points"] as JObject);
			if (obj["Segments"] is JArray segments)
				mSegments.AddRange(segments.Select(x => IfcSegmentIndexSelect.Parse(x.ToString())).Where(x => x != null));
		}
		/// <summary>The segments are written as their STEP values, separated by spaces.</summary>
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Points", mPoints, processed);
			setAttribute(xml, "Segments", string.Join(" ", mSegments.Select(x => x.STEPString())));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mPoints = ReadXmlEntity<IfcCartesianPointList>(xml, "Points");
			mSegments.AddRange(xml.GetAttribute("Segments").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(x => IfcSegmentIndexSelect.Parse(x)).Where(x => x != null));
		}
		internal override int LastStepId() { return Math.Max(StepId, mPoints == null ? 0 : mPoints.StepId); }
	}
}
