/*
 * Stores an IFC polyline as an ordered list of IfcCartesianPoint references and converts it to and
 * from STEP text, JSON, XML and Rhino curves. Closed shapes are usually closed by repeating the
 * first point object at the end, so the same STEP id appears twice; several methods
 * (SnapClosingPoint, TransformPoints, ToRhinoCurve) check for that shared reference. Constructors
 * that take a cache list append the step ids of every entity they create, in creation order.
 * CreateFromPolyline picks between an indexed poly curve and an octree-shared point polyline by
 * release. The rest edits the vertex list in place: collinear cleanup, segment trimming and
 * aligning to another polyline.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Xml;
using Rhino;
using Rhino.Geometry;
using ZenviNia.STEP;
using Newtonsoft.Json.Linq;

namespace ZenviNia.Ifc
{
	[Serializable]
	public class IfcPolyline : IfcBoundedCurve 
	{
		/// <summary>
		/// The setter replaces the whole list reference rather than copying, so later edits to the
		/// assigned list show up here.
		/// </summary>
		public LIST<IfcCartesianPoint> Points { get { return mPoints; } set { mPoints = value; } }

		private LIST<IfcCartesianPoint> mPoints = new LIST<IfcCartesianPoint>();
		#region Constructors
		internal IfcPolyline() { }
		/// <summary>
		/// Each point is duplicated through the target database's factory with the same options, so
		/// the copy refers only to entities in m.
		/// </summary>
		internal IfcPolyline(DatabaseIfc m, IfcPolyline p, DuplicateOptions options) : base (m, p, options) 
		{ 
			Points.AddRange(p.Points.ConvertAll<IfcCartesianPoint>(x=>m.Factory.Duplicate<IfcCartesianPoint>(x, options)));
		}
		/// <summary>
		/// Shares the model context of the start point; both points are stored as given, not
		/// copied.
		/// </summary>
		public IfcPolyline(IfcCartesianPoint start, IfcCartesianPoint end) : base(start.ModelContext) { mPoints.Add(start); mPoints.Add(end);}
		/// <summary>
		/// The first point supplies the model context, so pts must not be empty.
		/// </summary>
		public IfcPolyline(IEnumerable<IfcCartesianPoint> pts) : base(pts.First().ModelContext) { Points.AddRange(pts); }
		public IfcPolyline(DatabaseIfc db, IEnumerable<Tuple<double, double>> points) : base(db) { Points.AddRange(points.Select(x => new IfcCartesianPoint(db, x.Item1, x.Item2))); }
		public IfcPolyline(DatabaseIfc db, List<Tuple<double, double, double>> points) : base(db) { Points.AddRange(points.ConvertAll(x => new IfcCartesianPoint(db, x.Item1, x.Item2, x.Item3))); }
		#endregion
		#region JSON
		internal override void SetFromJson(JObject jObject) 
		{
			base.SetFromJson(jObject);
			// Replaces any existing points with those read from the JSON "Points" array.
			Points = new LIST<IfcCartesianPoint>(ModelContext.ExtractJsonArray<IfcCartesianPoint>(jObject["Points"] as JArray));
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, BaseClassIfc.SetJsonOptions options) 
		{
			base.setJSON(obj, host, options);
			createArray(obj, "Points", Points, this, options);
		}
		#endregion
		/// <summary>
		/// Point references are written in list order, the polyline's one attribute.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",(" + string.Join(",", Points.ConvertAll(x => "#" + x.StepId.ToString())) + ")";}
		internal override void parse(string value, ref int s, ReleaseVersion schema, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{ 
			// Appends the points in listed order, looking each referenced id up in the dictionary;
			// each id must already be a key there, or the indexer throws.
			Points.AddRange(ParserSTEP.StripListLink(value, ref s, len).ConvertAll( x => dictionary[x] as IfcCartesianPoint));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// Only children named "Points" are read; each of their children that parses to a point
			// is appended in document order.
			foreach (XmlNode xe in xml.ChildNodes)
			{
				if (string.Compare(xe.Name, "Points") == 0)
				{
					foreach (XmlNode xn in xe.ChildNodes)
					{
						IfcCartesianPoint ifcTrim = ModelContext.ParseXml<IfcCartesianPoint>(xn as XmlElement);
						if(ifcTrim != null)
							Points.Add(ifcTrim);
					}
				}
			}
		}
		internal override void WriteXml(XmlElement node, BaseClassIfc host, Dictionary<string, XmlElement> dictionary) 
		{
			base.WriteXml(node, host, dictionary);
			// All points go under one "Points" element, in list order, matching what ReadXml
			// expects.
			XmlElement pts = node.OwnerDocument.CreateElement("Points", ModelContext.mXmlNamespace);
			node.AppendChild(pts);
			foreach (IfcCartesianPoint pt in Points)
				pts.AppendChild(pt.GetXML(node.OwnerDocument, "", this, dictionary));
		}
		#region Rhino
		/// <summary>
		/// A line gives exactly two new points, From then To.
		/// </summary>
		internal IfcPolyline(DatabaseIfc m, Line l) : base(m) { Points.Add(new IfcCartesianPoint(m, l.From)); Points.Add(new IfcCartesianPoint(m, l.To)); }
		internal IfcPolyline(DatabaseIfc m, Polyline p) : base(m)
		{
			// A closed Rhino polyline repeats its first vertex at the end; count skips that copy
			// and the same start object is appended instead, so closure is by reference.
			if (p.IsClosed)
			{
				int count = p.Count - 1;
				IfcCartesianPoint start = new IfcCartesianPoint(m, p[0]);
				Points.Add(start);
				for (int n = 1; n < count; n++)
					Points.Add(new IfcCartesianPoint(m, p[n]));
				Points.Add(start);
			}
			else
				Points = new LIST<IfcCartesianPoint>(p.ConvertAll(new Converter<Point3d, IfcCartesianPoint>((x) => { return new IfcCartesianPoint(m, x); })));
		}
		/// <summary>
		/// Requires the same point count and equivalent points index by index within tol, then
		/// defers to the base class check.
		/// </summary>
		internal override bool IsEquivalentTo(BaseClassIfc other, double tol)
		{
			IfcPolyline pl = other as IfcPolyline;
			if (pl == null)
				return false;
			IfcPolyline thisPolyLine = pl;
			if (thisPolyLine.Points.Count != Points.Count)
				return false;
			for(int n=0; n < Points.Count; n++)
			{
				if (!Points[n].IsEquivalentTo(thisPolyLine.Points[n], tol))
					return false;
			}
			return base.IsEquivalentTo(other, tol);
		}
		internal IfcPolyline(IfcCartesianPoint start, IfcCartesianPoint end, List<int> cache) : base(start.ModelContext)
		{
			// The polyline's own id is recorded before the two points, which are reused as given
			// rather than created.
			cache.Add(StepId);
			Points.Add(start); Points.Add(end);
		}
		internal override BaseClassIfc DuplicateOrReuse(DatabaseIfc m, DuplicateOptions options)
		{	
			// With CommonGeometry the polyline is first duplicated, and its STEP text becomes the
			// cache key. The key holds the point references, so two polylines match only when they
			// point at the same point entities. On a hit the new copy is cleared from the database
			// slot and the cached one is returned.
			if (options.CommonGeometry)
			{
				IfcPolyline differs = m.Factory.DuplicateWorker(this, options);
				string key = differs.BuildStringSTEP(m.Release);
				IfcPolyline existing;
				if (options.Cache.Polylines.TryGetValue(key, out existing))
				{
					m[differs.StepId] = null;
					return existing;
				}
				options.Cache.Polylines[key] = differs;
				return differs;
			}
			return null;
		}
		internal override int LastStepId()
		{
			// The last point's id is used when present, else the polyline's own id.
			IfcRepresentationItem rep = Points.LastOrDefault();
			if (rep != null)
				return rep.LastStepId();
			return StepId;
		}
		public override void roundDimensions(int digits)
		{
			base.roundDimensions(digits);
			foreach (IfcCartesianPoint point in Points)
				point.roundDimensions(digits);
		}
		protected override bool DisposeWorker(bool children)
		{
			if (children)
			{
				// Only points farther than the model tolerance from the origin are disposed along
				// with the polyline; points at the origin are left in place.
				for (int n = 0; n < Points.Count; n++)
				{
					IfcCartesianPoint pt = Points[n];
					if (pt != null && pt.Location.DistanceTo(Point3d.Origin) > ModelContext.Tolerance)
						pt.Dispose(true);
				}
			}
			return base.DisposeWorker(children);
		}
		internal void SnapClosingPoint()
		{
			// When the first and last points are distinct objects but lie within tolerance, the
			// last slot is replaced by the first object, closing the curve by reference.
			if (mPoints[0] != mPoints[mPoints.Count - 1] && Points[0].Location.DistanceTo(Points[Points.Count - 1].Location) < ModelContext.Tolerance)
				mPoints[mPoints.Count - 1] = mPoints[0]; 
		}
		internal Polyline ToPolyline()
		{
			// Returns null for an empty list. Consecutive points within the model tolerance of the
			// last kept point are dropped, so the result can have fewer vertices than Points.
			if (mPoints.Count == 0)
				return null;
			Polyline poly = new Polyline();
			Point3d pt = Points[0].Location;
			poly.Add(pt);
			for (int n = 1; n < Points.Count; n++)
			{
				Point3d ptChk = Points[n].Location;
				if (pt.DistanceTo(ptChk) > ModelContext.Tolerance)
				{
					pt = ptChk;
					poly.Add(pt);
				}
			}
			return poly;
		}
		internal override Curve ToRhinoCurve(double minTol, double maxTol)
		{
			LIST<IfcCartesianPoint> points = Points;
			// Two-point case: the same id at both ends or a length under minTol gives null;
			// otherwise a single line segment.
			if (points.Count == 2)
			{
				if (points[0].StepId == points[1].StepId)
					return null;
				Point3d start = points[0].Location, end = points[1].Location;
				if (start.DistanceTo(end) < minTol)
					return null;
				return new LineCurve(points[0].Location, points[1].Location);
			}
			return new PolylineCurve(ToPolyline());
		}
		internal override Curve ToRhinoCurve(double start, double end, double minTol, double maxTol)
		{
			// start and end are Rhino polyline parameters, one unit per segment of the cleaned
			// ToPolyline result, which may index differently from Points.
			Polyline poly = ToPolyline();
			return new PolylineCurve(poly.Trim(new Interval(start, end)));
		}
		/// <summary>
		/// The flag is whether the first point holds 2D coordinates.
		/// </summary>
		internal override bool IsStartPointFlagged() { return Points[0].Is2D; }
		internal IfcPolyline(IEnumerable<IfcCartesianPoint> value, List<int> stepIDs) : this(value)
		{
			// A null list is allowed here and skips recording the id.
			if (stepIDs != null)
				stepIDs.Add(StepId);
		}
		internal IfcPolyline(DatabaseIfc m, Line l, List<int> cache) : base(m) 
		{ 
			cache.Add(StepId); 
			mPoints.Add(new IfcCartesianPoint(m, l.From, cache)); 
			mPoints.Add(new IfcCartesianPoint(m, l.To, cache));
		}
		internal IfcPolyline(DatabaseIfc m, Polyline p, List<int> cache) : base(m)
		{
			// Closed input is handled as in the cache-free overload: the repeated end vertex is
			// skipped and the first point object is appended again.
			cache.Add(StepId);
			if (p.IsClosed)
			{
				int count = p.Count - 1;
				for (int n = 0; n < count; n++)
					mPoints.Add(new IfcCartesianPoint(m, p[n], cache));
				mPoints.Add(mPoints[0]);
			}
			else
			{
				foreach(Point3d pt in p)
				 mPoints.Add(new IfcCartesianPoint(m, pt, cache));
			}
		}
		internal IfcPolyline(DatabaseIfc m, List<Point3d> poly, double tol, List<int> cache) : base(m) 
		{
			cache.Add(StepId); 
			// The last vertex closes onto the first point object when it lies within tol of the
			// first vertex; otherwise it gets its own point.
			int count = poly.Count - 1;
			for(int n = 0; n < count; n++)
				mPoints.Add(new IfcCartesianPoint(m, poly[n], cache));
			if (poly[count].DistanceTo(poly[0]) < tol)
				mPoints.Add(mPoints[0]); 
			else
				mPoints.Add(new IfcCartesianPoint(m, poly[count], cache)); 
		}
		/// <summary>
		/// Releases after IFC2x3 get an IfcIndexedPolyCurve; a closed curve keeps only X and Y
		/// there. Otherwise vertices are shared through the octree, so coincident vertices reuse
		/// one point. Vertices within tol of the last kept vertex are skipped.
		/// </summary>
		internal static IfcBoundedCurve CreateFromPolyline(DatabaseIfc m, Polyline poly, bool closed, ZenviNia.Geometry.NodeOctree octree, double tol, List<int> cache)
		{
			// Later releases use the indexed curve; the point list's id is cached before the
			// curve's id.
			if (m.mRelease > ReleaseVersion.IFC2x3)
			{
				IfcCartesianPointList ptList = null;
				if (closed)
					ptList = new IfcCartesianPointList2D(m, poly.Select( x => new Point2d(x.X, x.Y)));
				else
					ptList = new IfcCartesianPointList3D(m, poly);
				IfcIndexedPolyCurve cur = new IfcIndexedPolyCurve(ptList);
				if (cache != null)
				{ cache.Add(ptList.StepId);cache.Add(cur.StepId); }
				return cur;	
			}
			List<IfcCartesianPoint> points = new List<IfcCartesianPoint>();
			Point2d prev,current;
			ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> node;
			IfcCartesianPoint ifcPt;
			// Closed input is built from 2D points (X, Y), and the first and interior vertices go
			// through the octree. The octree stores step ids, so a hit is resolved back to the
			// existing point through m.
			if (closed)
			{
				prev = new Point2d(poly[0].X, poly[0].Y);
				node = octree.FindPoint(poly[0]);
				ifcPt = null;
				if (node == null)
				{
					ifcPt = new IfcCartesianPoint(m, prev, cache);
					octree.AddPoint(ifcPt.StepId, poly[0]);
				}
				else
					ifcPt = m[node.Item] as IfcCartesianPoint;
				points.Add(ifcPt);
				// The last vertex is left out of this loop and handled below.
				for (int n = 1; n < poly.Count - 1; n++)
				{
					current = new Point2d(poly[n].X, poly[n].Y);
					if (current.DistanceTo(prev) > tol)
					{
						node = octree.FindPoint(poly[n]);
						if (node == null)
						{
							ifcPt = new IfcCartesianPoint(m, current, cache);
							octree.AddPoint(ifcPt.StepId, poly[n]);
						}
						else
							ifcPt = m[node.Item] as IfcCartesianPoint;
						points.Add(ifcPt);
						prev = current;
					}
				}
				// When the last vertex is farther than tol from the last kept vertex, a closed
				// Rhino polyline gets the first point object again; an open one gets its own
				// octree-shared point. A last vertex within tol adds nothing.
				current = new Point2d(poly[poly.Count - 1].X, poly[poly.Count - 1].Y);
				if (current.DistanceTo(prev) > tol)
				{
					if(poly.IsClosed)
						points.Add(points[0]);
					else
					{
						node = octree.FindPoint(poly[poly.Count - 1]);
						if (node == null)
						{
							ifcPt = new IfcCartesianPoint(m, current, cache);
							octree.AddPoint(ifcPt.StepId, poly[poly.Count - 1]);
							points.Add(ifcPt);
						}
						else
							points.Add( m[node.Item] as IfcCartesianPoint);
					}
				}
			}
			else
			{
				// Open input keeps full 3D coordinates. pt tracks the last kept vertex for the tol
				// check, and the loop runs through the final vertex.
				Point3d pt = poly[0];
				ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> testNode = octree.FindPoint(pt);
				IfcCartesianPoint testPt = null;
				if (testNode == null)
				{
					testPt = new IfcCartesianPoint(m, pt, cache);
					octree.AddPoint(testPt.StepId, pt);
				}
				else
					testPt = m[testNode.Item] as IfcCartesianPoint;
				points.Add(testPt);
				for (int n = 1; n < poly.Count; n++)
				{
					Point3d current2 = poly[n];
					if (current2.DistanceTo(pt) > tol)
					{
						testNode = octree.FindPoint(current2);
						if (testNode == null)
						{
							testPt = new IfcCartesianPoint(m, current2, cache);
							octree.AddPoint(testPt.StepId, current2);
						}
						else
							testPt = m[testNode.Item] as IfcCartesianPoint;
						points.Add(testPt);
						pt = current2;
					}
				}
			}
			// The step id of the new polyline is appended to cache after any new points.
			return new IfcPolyline(points, cache);
		}

		internal override Interval GetParameterDomain()
		{
			// One unit per segment; for example, four points give the domain 0 to 3.
			return new Interval(0, mPoints.Count - 1);
		}
		internal override Point3d PointAtParameter(double parameter)
		{
			double tol = 0.000001;
			// tol absorbs rounding. Example with three points and parameter 1.5: pos is 1, so the
			// result is P1 + 0.5 × (P2 − P1), the midpoint of the second segment. A parameter
			// within tol of a whole number returns that vertex directly. Out-of-range values give
			// Point3d.Unset.
			if (parameter > -tol && parameter <= mPoints.Count + tol)
			{
				int pos = (int)Math.Floor(parameter + tol);
				if (Math.Abs(pos - parameter) < tol)
					return Points[pos].Location;
				Point3d start = Points[pos].Location;
				Vector3d delta = Points[pos + 1].Location - start;
				return start + (parameter - pos) * delta;
			}
			return Point3d.Unset;
		}
		internal override void SimplifyPoints()
		{
			// Collinear cleanup runs before the base class simplification.
			RemoveCollinearPoints(ModelContext.Tolerance);
			base.SimplifyPoints();
		}
		internal void RemoveCollinearPoints(double tol)
		{
			// Works on a copy, collecting indices, and removes from Points only at the end. A
			// point within tol of the current segment end is dropped. A point that projects
			// strictly inside the current segment and lies within tol of it causes the previous
			// vertex to be dropped, and the segment is extended to it. Example: (0,0), (2,0),
			// (1,0) gives parameter 0.5 and distance 0, so index 1 is removed.
			List<IfcCartesianPoint> points = Points.ToList();
			List<int> toRemove = new List<int>();
			int count = points.Count;
			if (count > 2)
			{
				Point3d prev = points[0].Location, pt = points[1].Location;
				Line seg = new Line(prev, pt);
				for (int n = 2; n < points.Count; n++)
				{
					Point3d current = points[n].Location;
					if (current.DistanceTo(seg.To) < tol)
					{
						toRemove.Add(n);
						continue;
					}
					double parameter = seg.ClosestParameter(current);
					if (parameter > 0 && parameter < 1)
					{
						Point3d closest = seg.PointAt(parameter);
						if (closest.DistanceTo(current) < tol)
						{
							toRemove.Add(n - 1);
							seg = new Line(seg.From, current);
							continue;
						}
					}
					seg = new Line(seg.To, current);
				}
				// Removing from the highest collected index down keeps the lower indices valid.
				for (int n = toRemove.Count - 1; n >= 0; n--)
					Points.RemoveAt(toRemove[n]);
			}
		}
		internal void UpdatePoint2Ds()
		{
			// Each point's 2D coordinates are set from its location's X and Y; Z is discarded.
			foreach (IfcCartesianPoint pt in Points)
			{
				Point3d location = pt.Location;
				pt.Coordinates2d = new Point2d(location.X, location.Y);				
			}
		}
		internal void TransformPoints(Transform change)
		{
			LIST<IfcCartesianPoint> points = Points;
			for (int n = 0; n < points.Count; n++)
			{
				// The last entry is skipped when it is the same point as the first, so a shared
				// closing point is changed only once. Each point stores its transformed X and Y as
				// 2D coordinates.
				if (n == points.Count - 1 && points[n].StepId == points[0].StepId)
					break;
				IfcCartesianPoint pt = points[n];
				Point3d location = pt.Location;
				location.Transform(change);
				pt.Coordinates2d = new Point2d(location.X, location.Y);				
			}
		}
		internal override void ScaleAllPoints(double factor)
		{
			// Each point is scaled by factor through its own transform method.
			foreach (IfcCartesianPoint pt in Points)
				pt.transform(factor);
		}
		internal override int GetPointCount()
		{
			return mPoints.Count;
		}
		public override BoundingBox GetBoundingBox(bool accurate, double tol)
		{ BoundingBox box = BoundingBox.Empty; foreach (IfcCartesianPoint pt in Points) box.Union(pt.Location); return box; }
		internal bool AlignToPolyline(Polyline poly, double tol)
		{
			// Edits this polyline so the stretches of poly that leave it are spliced in. Both are
			// fitted to planes, and the copy of poly is reversed unless the normals come out
			// antiparallel within one degree. Every path that completes returns true.
			Polyline localPoly = new Polyline(poly);
			Polyline polyBase = ToPolyline();
			Polyline testPoly = polyBase;
			Plane basePlane = CurveUtilities.FitPolylinePlane(testPoly, tol), LocationPlane = CurveUtilities.FitPolylinePlane(poly, tol);
			if (basePlane.Normal.IsParallelTo(LocationPlane.Normal, RhinoMath.ToRadians(1)) != -1)
				localPoly.Reverse();
			List<IfcCartesianPoint> points = Points.ToList();
			bool is2d = points[0].Is2D;
			int start = 0, stop = localPoly.Count - 1;
			Point3d first = localPoly[0];
			double parameter = testPoly.ClosestParameter(first);
			double end = 0, r = 0.001;
			// When poly's first vertex is off this curve, its off-curve run wraps around poly's
			// end. The code walks back from the end and forward from the start to find the
			// on-curve anchors startLocal and endLocal, collecting the off-curve vertices in mods.
			if (testPoly.PointAt(parameter).DistanceTo(first) > tol)
			{
				List<Point3d> mods = new List<Point3d>() { first };
				stop--;
				for (; stop > 0; stop--)
				{
					first = localPoly[stop];
					mods.Insert(0, first);
					parameter = testPoly.ClosestParameter(first);
					if (testPoly.PointAt(parameter).DistanceTo(first) < tol)
					   break;
				}
				Point3d startLocal = mods[0], endLocal = Point3d.Unset;
				mods.RemoveAt(0);
				for (start = 1; start < stop; start++)
				{
					first = localPoly[start];
					parameter = testPoly.ClosestParameter(first);
					if (testPoly.PointAt(parameter).DistanceTo(first) < tol)
					{
						endLocal = first;
						break;
					}
					mods.Add(first);
				}
				if (!endLocal.IsValid)
					endLocal = testPoly.ClosestPoint(mods[mods.Count - 1]);
				parameter = testPoly.ClosestParameter(startLocal);
				end = testPoly.ClosestParameter(endLocal);
				// before and after are the vertex indices bracketing the anchors, with r as slack.
				// Example: parameter 2.9995 gives floor(3.0005) = 3, and end 5.0005 gives
				// ceil(5.0005) = 5.
				int before = (int)Math.Floor(parameter + r), after = (int)Math.Ceiling(end - r);
				// When the start anchor is not on a vertex, the next vertex moves onto it,
				// wrapping from the second-to-last index to 0. If that would reach after, the
				// anchor is inserted into mods instead.
				if (testPoly.PointAt(parameter).DistanceTo(testPoly[before]) > tol)
				{
					before = before == testPoly.Count - 2 ? 0 : before;
					before++;
					if (before >= after)
					{
						before--;
						mods.Insert(0, startLocal);
					}
					else if (is2d)
						points[before].Coordinates2d = new Point2d(startLocal.X, startLocal.Y);
					else
						points[before].Coordinates3d = new Point3d(startLocal.X, startLocal.Y, startLocal.Z);
				}
				// The same step for the end anchor, stepping back one vertex and wrapping from 0
				// to the last index.
				if (testPoly.PointAt(end).DistanceTo(testPoly[after]) > tol)
				{
					after = after== 0? testPoly.Count - 1 : after;
					after--;
					if (after <= before)
					{
						mods.Add(endLocal);
						after++;
					}
					else if(is2d)
						points[after].Coordinates2d = new Point2d(mods[0].X, mods[0].Y);
					else
						points[after].Coordinates3d = new Point3d(mods[0].X, mods[0].Y, mods[0].Z);
				}
				// Vertices strictly between before and after are removed. When the range wraps
				// past the end, the tail and head are cut, and before is recomputed on the
				// shortened curve so the insert lands at the start anchor.
				if (Math.Abs(after - before) > 1)
				{
					if (after > before)
						points.RemoveRange(before + 1, after - before - 1);
					else
					{
						points.RemoveRange(before + 1, points.Count - 1 - before);
						points.RemoveRange(0, after);
						Points = new LIST<IfcCartesianPoint>(points);
						polyBase = ToPolyline();
						parameter = polyBase.ClosestParameter(startLocal);
						before = (int)Math.Floor(parameter + r);
					}
				}
				// New points copy poly's coordinates and are 2D whenever the first existing point
				// is 2D.
				points.InsertRange(before + 1, mods.ConvertAll<IfcCartesianPoint>(x => is2d ? new IfcCartesianPoint(ModelContext, x.X, x.Y) : new IfcCartesianPoint(ModelContext, x.X, x.Y, x.Z))) ;
				Points = new LIST<IfcCartesianPoint>(points);
				polyBase = ToPolyline();
			}
			first = localPoly[start];
			// Interior pass: each run of poly vertices off this curve, with an on-curve vertex on
			// each side, is spliced in with the same bracket, move-or-insert and remove steps as
			// above. n jumps to the end of the run.
			for (int n = start + 1; n < stop; n++)
			{
				Point3d current = localPoly[n];
				parameter = testPoly.ClosestParameter(current);
				if (testPoly.PointAt(parameter).DistanceTo(current) > tol)
				{
					Point3d startLocal = first, end1 = Point3d.Unset;
					List<Point3d> mods = new List<Point3d>() { current };
					int s = n + 1;
					for (; s < stop; s++)
					{
						current = localPoly[s];
						parameter = testPoly.ClosestParameter(current);
						if (testPoly.PointAt(parameter).DistanceTo(current) < tol)
						{
							end1 = current;
							break;
						}
						mods.Add(current);
					}
					if (!end1.IsValid)
						end1 = polyBase.ClosestPoint(mods[mods.Count - 1]);
					n = s;
					parameter = polyBase.ClosestParameter(startLocal);
					end = polyBase.ClosestParameter(end1);
					int before = (int)Math.Floor(parameter + r), after = (int)Math.Ceiling(end - r);
					if (polyBase.PointAt(parameter).DistanceTo(polyBase[before]) > tol)
					{
						// before > after means the run crosses the closing vertex, so the
						// start-side move wraps to vertex 0 or falls back to inserting the anchor.
						if (before > after)
						{
							if (before == polyBase.Count - 2)
							{
								if (after > 0)
								{
									before = 0;
									points[before].moveClosestPointtoPoint(startLocal);
								}
								else
									mods.Insert(0, startLocal);
							}
							else
							{
								before++;
								if(before == after)
								{
									before--;
									mods.Insert(0, startLocal);
								}
								else
									points[before].moveClosestPointtoPoint(startLocal);
							}
						}
						else
						{
							before++;
							if (before == after)
							{
								before--;
								mods.Insert(0, startLocal);
							}
							else
								points[before].moveClosestPointtoPoint(startLocal);
						}
					}
					if (polyBase.PointAt(end).DistanceTo(polyBase[after]) > tol)
					{
						// Wrapping end side: after at 0 moves to the second-to-last vertex when
						// that keeps it above before; otherwise the anchor is appended to mods.
						if (before > after)
						{
							if (after == 0)
							{
								if (before < polyBase.Count - 2)
								{
									after = polyBase.Count - 2;
									points[after].moveClosestPointtoPoint(end1);
								}
								else
									mods.Add(end1);
							}
							else
							{
								after--;
								if (before == after)
								{
									after++;
									mods.Add(end1);
								}
								else
									points[after].moveClosestPointtoPoint(end1);
							}
						}
						else
						{
							after--;
							if (before == after)
							{
								after++;
								mods.Add(end1);
							}
							else
								points[after].moveClosestPointtoPoint(end1);
						}
					}
					if (Math.Abs(after - before) > 1)
					{
						if (after > before)
							points.RemoveRange(before + 1, after - before - 1);
						else
						{
							points.RemoveRange(before + 1, points.Count - 1 - before);
							points.RemoveRange(0, after);
							Points = new LIST<IfcCartesianPoint>(points);
							polyBase = ToPolyline();
							parameter = polyBase.ClosestParameter(startLocal);
							before = (int)Math.Floor(parameter + r);
						}
					} 
					points.InsertRange(before + 1, mods.ConvertAll<IfcCartesianPoint>(x => is2d? new IfcCartesianPoint(ModelContext, x.X, x.Y) : new IfcCartesianPoint(ModelContext, x.X, x.Y, x.Z)));
					Points = new LIST<IfcCartesianPoint>(points);
					polyBase = ToPolyline();
				}
				first = current;
			}
			return true;
		}
		internal void TrimSegment(int start, int stop, double tol)
		{
			// Removes vertices start to stop, inclusive and wrapping when start > stop, and
			// reconnects the neighbours. Nothing happens when the range is empty or covers the
			// whole list.
			if (start == stop)
				return;
			if (start == 0 && stop == mPoints.Count - 1)
				return;
			if (stop == 0 && start == mPoints.Count - 1)
				return;
			BoundingBox geomBox = GetBoundingBox(false, tol);
			// The box is grown by five times its diagonal on every side (a diagonal of 10 grows it
			// by 50), and intersections outside it are ignored.
			geomBox.Inflate(geomBox.Diagonal.Length * 5);
			List<IfcCartesianPoint> modifiedPoints = Points.ToList();
			bool isClosed = modifiedPoints[0].IsEquivalentTo(modifiedPoints[modifiedPoints.Count - 1], tol);
			// ptS1 is the vertex before start and ptE2 the vertex after stop; on a closed list
			// they wrap past the repeated closing vertex.
			IfcCartesianPoint ptS1 = modifiedPoints[start == 0 ? modifiedPoints.Count - (isClosed ? 2 : 1) : start - 1];
			IfcCartesianPoint ptS2 = modifiedPoints[start];
			IfcCartesianPoint ptE1 = modifiedPoints[stop];
			IfcCartesianPoint ptE2 = modifiedPoints[stop == modifiedPoints.Count - 1 ? (isClosed ? 1 : 0) : stop + 1];
			Point3d p1 = ptE1.Location, p2 = ptE2.Location;
			Line line1 = new Line(ptS1.Location, ptS2.Location);
			// Unbounded projection onto the line through ptS1 and ptS2: when both ptE1 and ptE2
			// lie on that line, the removed run is collinear with it and the whole range is
			// dropped.
			Point3d startTrim = line1.ClosestPoint(p1, false), endTrim = line1.ClosestPoint(p2, false);
			if (p1.DistanceTo(startTrim) < tol && p2.DistanceTo(endTrim) < tol)
			{
				if (start < stop)
				{
					modifiedPoints.RemoveRange(start, stop - start + 1);
					if (isClosed)
					{
						// On a closed list, the end that lost its closing vertex is set to the
						// same object as the other end again.
						if (start == 0)
							modifiedPoints[modifiedPoints.Count - 1] = modifiedPoints[0];
						else if (stop == Points.Count - 1)
							modifiedPoints[0] = modifiedPoints[modifiedPoints.Count - 1];
					}
				}
				else
				{
					modifiedPoints.RemoveRange(start, modifiedPoints.Count - start);
					modifiedPoints.RemoveRange(0, stop + 1);
					if (isClosed)
						modifiedPoints.Add(modifiedPoints[0]);
				}
			} 
			else
			{
				Line line2 = new Line(ptE1.Location, ptE2.Location);
				double parameter1 = 0, parameter2 = 0;
				// Otherwise ptS2 moves to the intersection of the two neighbouring lines, and the
				// vertices after it through stop are removed.
				if (Rhino.Geometry.Intersect.Intersection.LineLine(line1, line2, out parameter1, out parameter2, tol, false))
				{
					Point3d trimPoint = line1.PointAt(parameter1);
					if (geomBox.Contains(trimPoint))
					{
						if(ptS2.Is2D)
							ptS2.Coordinates2d = new Point2d(trimPoint.X, trimPoint.Y);
						else
							ptS2.Coordinates3d = trimPoint;
						if (start < stop)
						{
							modifiedPoints.RemoveRange(start + 1, stop - start);
							if (isClosed)
							{
								if(stop == Points.Count - 1)
									modifiedPoints[0] = modifiedPoints[modifiedPoints.Count - 1];
							}
						}
						else
						{
							modifiedPoints.RemoveRange(start + 1, modifiedPoints.Count - start - 1);
							modifiedPoints.RemoveRange(0, stop + 1);
							if (isClosed)
								modifiedPoints.Add(modifiedPoints[0]);
						}
					}
				}
			}
			// Changes are written back only when the list actually got shorter, so a rejected
			// intersection leaves Points untouched.
			if (modifiedPoints.Count < Points.Count)
			{
				Points.Clear();
				Points.AddRange(modifiedPoints);
			}
		}
		#endregion
	}
}
