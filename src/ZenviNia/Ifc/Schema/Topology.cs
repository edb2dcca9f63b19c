using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using ZenviNia.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcShell: an open or closed shell, a set of faces.</summary>
	public interface IfcShell : IBaseClassIfc
	{
		SET<IfcFace> CfsFaces { get; }
	}
	/// <summary>IfcSolidOrShell: a solid model or a closed shell.</summary>
	public interface IfcSolidOrShell : IBaseClassIfc { }

	/// <summary>
	/// IfcTopologicalRepresentationItem: vertices, edges, loops, faces and shells. Items with a
	/// face turn into a Brep through ToBrep; the others have none.
	/// </summary>
	[Serializable]
	public abstract partial class IfcTopologicalRepresentationItem : IfcRepresentationItem
	{
		protected IfcTopologicalRepresentationItem() : base() { }
		protected IfcTopologicalRepresentationItem(DatabaseIfc db) : base(db) { }
		protected IfcTopologicalRepresentationItem(DatabaseIfc db, IfcTopologicalRepresentationItem item, DuplicateOptions options) : base(db, item, options) { }

		/// <summary>The item as a Brep; null for an item that bounds no area (a vertex, an edge, a loop).</summary>
		internal virtual Brep ToBrep(GeometryGenerateOptions options) { return null; }
		internal override Brep CreateBrep(GeometryGenerateOptions options) { return ToBrep(options); }
		/// <summary>Replacement items for this one (see IfcRepresentationItem.OptimizeGeometry); shells replace their faces instead.</summary>
		internal new virtual List<IfcRepresentationItem> OptimizeGeometry(GeometryOptimizeOptions options) { return base.OptimizeGeometry(options); }
	}

	/// <summary>IfcVertex: a point of topology; AttachedEdges are the edges that start or end at it.</summary>
	[Serializable]
	public partial class IfcVertex : IfcTopologicalRepresentationItem
	{
		internal HashSet<IfcEdge> mAttachedEdges = new HashSet<IfcEdge>();

		internal IfcVertex() : base() { }
		protected IfcVertex(DatabaseIfc db) : base(db) { }
		internal IfcVertex(DatabaseIfc db, IfcVertex v, DuplicateOptions options) : base(db, v, options) { }

		/// <summary>Where the vertex is; a vertex without geometry has no location (Unset).</summary>
		public virtual Point3d Location { get { return Point3d.Unset; } }
		/// <summary>Merges this vertex into other: every edge attached here starts or ends at other instead.</summary>
		internal void movePointTo(IfcVertex other)
		{
			if (other == null || other == this)
				return;
			foreach (IfcEdge edge in mAttachedEdges.ToList())
			{
				if (edge.mEdgeStart == this)
					edge.EdgeStart = other;
				if (edge.mEdgeEnd == this)
					edge.EdgeEnd = other;
			}
		}
	}

	/// <summary>IfcVertexPoint: a vertex with a point as its geometry.</summary>
	[Serializable]
	public partial class IfcVertexPoint : IfcVertex
	{
		internal IfcPoint mVertexGeometry = null;
		public IfcPoint VertexGeometry { get { return mVertexGeometry; } set { mVertexGeometry = value; } }

		internal IfcVertexPoint() : base() { }
		internal IfcVertexPoint(DatabaseIfc db, IfcVertexPoint v, DuplicateOptions options) : base(db, v, options)
		{
			mVertexGeometry = db.Factory.Duplicate(v.mVertexGeometry, options);
		}
		public IfcVertexPoint(IfcPoint point) : base(point.ModelContext) { mVertexGeometry = point; }
		public IfcVertexPoint(DatabaseIfc db, Point3d location) : this(new IfcCartesianPoint(db, location)) { }

		public override Point3d Location { get { return mVertexGeometry == null ? Point3d.Unset : mVertexGeometry.Location; } }
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mVertexGeometry);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mVertexGeometry = ParserIfc.StripLink<IfcPoint>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "VertexGeometry", mVertexGeometry, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mVertexGeometry = ReadXmlEntity<IfcPoint>(xml, "VertexGeometry");
		}
		protected override List<T> Extract<T>(Type type)
		{
			List<T> result = base.Extract<T>(type);
			if (mVertexGeometry != null)
				result.AddRange(mVertexGeometry.Extract<T>());
			return result;
		}
		internal override GeometryBase CreateGeometry(GeometryGenerateOptions options)
		{
			Point3d location = Location;
			return location.IsValid ? new Point(location) : null;
		}
	}

	/// <summary>
	/// IfcEdge: the topological connection of two vertices (a straight edge when it has no curve of
	/// its own). The vertices know the edges attached to them, and the edge knows the oriented
	/// edges that use it (OfEdges).
	/// </summary>
	[Serializable]
	public partial class IfcEdge : IfcTopologicalRepresentationItem
	{
		internal IfcVertex mEdgeStart = null, mEdgeEnd = null;
		internal List<IfcOrientedEdge> mOfEdges = new List<IfcOrientedEdge>();

		public virtual IfcVertex EdgeStart
		{
			get { return mEdgeStart; }
			set { mEdgeStart?.mAttachedEdges.Remove(this); mEdgeStart = value; value?.mAttachedEdges.Add(this); }
		}
		public virtual IfcVertex EdgeEnd
		{
			get { return mEdgeEnd; }
			set { mEdgeEnd?.mAttachedEdges.Remove(this); mEdgeEnd = value; value?.mAttachedEdges.Add(this); }
		}

		internal IfcEdge() : base() { }
		protected IfcEdge(DatabaseIfc db) : base(db) { }
		internal IfcEdge(DatabaseIfc db, IfcEdge e, DuplicateOptions options) : base(db, e, options)
		{
			if (e.mEdgeStart != null)
				EdgeStart = db.Factory.Duplicate(e.mEdgeStart, options);
			if (e.mEdgeEnd != null)
				EdgeEnd = db.Factory.Duplicate(e.mEdgeEnd, options);
		}
		public IfcEdge(IfcVertex start, IfcVertex end) : base(start.ModelContext)
		{
			EdgeStart = start;
			EdgeEnd = end;
		}

		/// <summary>An oriented edge derives its vertices from its edge element: they are written "*".</summary>
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			if (this is IfcOrientedEdge)
				return base.BuildStringSTEP(release) + ",*,*";
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mEdgeStart) + "," + ParserSTEP.ObjToLinkString(mEdgeEnd);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			IfcVertex start = ParserIfc.StripLink<IfcVertex>(str, ref pos, len, dictionary);
			IfcVertex end = ParserIfc.StripLink<IfcVertex>(str, ref pos, len, dictionary);
			if (this is IfcOrientedEdge)
				return;
			EdgeStart = start;
			EdgeEnd = end;
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			if (this is IfcOrientedEdge)
				return;
			AppendXml(xml, "EdgeStart", mEdgeStart, processed);
			AppendXml(xml, "EdgeEnd", mEdgeEnd, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			if (this is IfcOrientedEdge)
				return;
			EdgeStart = ReadXmlEntity<IfcVertex>(xml, "EdgeStart");
			EdgeEnd = ReadXmlEntity<IfcVertex>(xml, "EdgeEnd");
		}
		protected override List<T> Extract<T>(Type type)
		{
			List<T> result = base.Extract<T>(type);
			if (mEdgeStart != null)
				result.AddRange(mEdgeStart.Extract<T>());
			if (mEdgeEnd != null)
				result.AddRange(mEdgeEnd.Extract<T>());
			return result;
		}
		/// <summary>Takes the edge off its vertices.</summary>
		protected override bool DisposeWorker(bool children)
		{
			mEdgeStart?.mAttachedEdges.Remove(this);
			mEdgeEnd?.mAttachedEdges.Remove(this);
			return base.DisposeWorker(children);
		}

		/// <summary>The unit direction at the start; for an edge without a curve, from its start vertex to its end vertex.</summary>
		internal virtual Vector3d GetTangentAtStart(double tol)
		{
			Vector3d v = EdgeEnd.Location - EdgeStart.Location;
			v.Unitize();
			return v;
		}
		internal virtual Vector3d GetTangentAtEnd(double tol) { return GetTangentAtStart(tol); }
		/// <summary>The edge as a curve from its start to its end; null without vertex locations.</summary>
		internal virtual Curve ToCurve(double tol)
		{
			Line line = ToLine(tol);
			return line.IsValid ? new LineCurve(line) : null;
		}
		internal virtual Line ToLine(double tol)
		{
			Point3d start = EdgeStart == null ? Point3d.Unset : EdgeStart.Location, end = EdgeEnd == null ? Point3d.Unset : EdgeEnd.Location;
			return start.IsValid && end.IsValid ? new Line(start, end) : Line.Unset;
		}
		/// <summary>Appends the edge to pc, run from start to end when orientation is true and backwards otherwise.</summary>
		public virtual bool Append(PolyCurve pc, bool orientation, double tol)
		{
			Line line = ToLine(tol);
			if (!line.IsValid)
				return false;
			if (!orientation)
				line.Flip();
			return pc.Append(line);
		}
		internal override GeometryBase CreateGeometry(GeometryGenerateOptions options) { return ToCurve(options.Tolerance); }
	}

	/// <summary>
	/// IfcOrientedEdge: an edge element used in a loop in its own direction (Orientation true) or
	/// against it. Its vertices are those of the edge element, swapped when it runs against it.
	/// </summary>
	[Serializable]
	public partial class IfcOrientedEdge : IfcEdge
	{
		internal IfcEdge mEdgeElement = null;
		internal bool mOrientation = true;
		/// <summary>The edge loop the oriented edge is in.</summary>
		internal IfcEdgeLoop mOfLoop = null;

		public IfcEdge EdgeElement
		{
			get { return mEdgeElement; }
			set { mEdgeElement?.mOfEdges.Remove(this); mEdgeElement = value; value?.mOfEdges.Add(this); }
		}
		public bool Orientation { get { return mOrientation; } set { mOrientation = value; } }
		public override IfcVertex EdgeStart { get { return mEdgeElement == null ? null : mOrientation ? mEdgeElement.EdgeStart : mEdgeElement.EdgeEnd; } }
		public override IfcVertex EdgeEnd { get { return mEdgeElement == null ? null : mOrientation ? mEdgeElement.EdgeEnd : mEdgeElement.EdgeStart; } }

		internal IfcOrientedEdge() : base() { }
		internal IfcOrientedEdge(DatabaseIfc db, IfcOrientedEdge e, DuplicateOptions options) : base(db, e, options)
		{
			EdgeElement = db.Factory.Duplicate(e.mEdgeElement, options);
			mOrientation = e.mOrientation;
		}
		public IfcOrientedEdge(IfcEdge edge, bool orientation) : base(edge.ModelContext)
		{
			EdgeElement = edge;
			mOrientation = orientation;
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mEdgeElement) + "," + ParserSTEP.BoolToString(mOrientation);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			EdgeElement = ParserIfc.StripLink<IfcEdge>(str, ref pos, len, dictionary);
			mOrientation = ParserSTEP.StripBool(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "EdgeElement", mEdgeElement, processed);
			xml.SetAttribute("Orientation", mOrientation ? "true" : "false");
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			EdgeElement = ReadXmlEntity<IfcEdge>(xml, "EdgeElement");
			mOrientation = xml.GetAttribute("Orientation") != "false";
		}
		protected override List<T> Extract<T>(Type type)
		{
			List<T> result = base.Extract<T>(type);
			if (mEdgeElement != null)
				result.AddRange(mEdgeElement.Extract<T>());
			return result;
		}
		protected override bool DisposeWorker(bool children)
		{
			mEdgeElement?.mOfEdges.Remove(this);
			return base.DisposeWorker(children);
		}
		internal override Curve ToCurve(double tol)
		{
			Curve curve = mEdgeElement?.ToCurve(tol);
			if (curve != null && !mOrientation)
				curve.Reverse();
			return curve;
		}
		internal override Line ToLine(double tol)
		{
			Line line = mEdgeElement == null ? Line.Unset : mEdgeElement.ToLine(tol);
			if (line.IsValid && !mOrientation)
				line.Flip();
			return line;
		}
		public override bool Append(PolyCurve pc, bool orientation, double tol)
		{
			return mEdgeElement != null && mEdgeElement.Append(pc, orientation == mOrientation, tol);
		}
	}

	/// <summary>
	/// IfcLoop: the boundary of a face (an edge loop or a poly loop). LoopOf is the face bound that
	/// holds it.
	/// </summary>
	[Serializable]
	public abstract partial class IfcLoop : IfcTopologicalRepresentationItem
	{
		internal IfcFaceBound mLoopOf = null;

		protected IfcLoop() : base() { }
		protected IfcLoop(DatabaseIfc db) : base(db) { }
		protected IfcLoop(DatabaseIfc db, IfcLoop l, DuplicateOptions options) : base(db, l, options) { }

		/// <summary>The corners of the loop in order (the first not repeated at the end); null for none.</summary>
		internal abstract List<Point3d> GetPoints(double tol);
		/// <summary>One curve per edge, in loop order.</summary>
		internal abstract Curve[] GetEdgeCurves(double tol);
		/// <summary>Puts the loop's points on those in the octree at the same place (registering the others).</summary>
		internal abstract void MergeWithOctree(NodeOctree tree);
		/// <summary>The StepId of the point that stands for the loop.</summary>
		internal abstract int RelevantPointID();

		/// <summary>The closed polyline through the corners, with corners within tol of the previous one dropped; null for fewer than two.</summary>
		internal virtual Polyline Polyline(double tol)
		{
			List<Point3d> points = GetPoints(tol);
			if (points == null || points.Count == 0)
				return null;
			Polyline poly = new Polyline();
			poly.Add(points[0]);
			foreach (Point3d p in points.Skip(1))
				if (p.DistanceTo(poly[poly.Count - 1]) > tol)
					poly.Add(p);
			if (poly.Count < 2)
				return null;
			if (poly[poly.Count - 1].DistanceTo(poly[0]) < tol)
				poly[poly.Count - 1] = poly[0];
			else
				poly.Add(poly[0]);
			return poly;
		}
		/// <summary>The loop as one closed curve of its edges; null when it has none.</summary>
		internal virtual Curve GetCurve(double tol)
		{
			PolyCurve pc = new PolyCurve();
			foreach (Curve c in GetEdgeCurves(tol))
				if (c != null)
					pc.Append(c);
			return pc.SegmentCount == 0 ? null : pc;
		}
		/// <summary>The straight lines between consecutive corners, the closing one included.</summary>
		internal virtual List<Line> GetLines(double tol)
		{
			List<Point3d> points = GetPoints(tol);
			List<Line> lines = new List<Line>();
			if (points == null)
				return lines;
			for (int i = 0; i < points.Count; i++)
				lines.Add(new Line(points[i], points[(i + 1) % points.Count]));
			return lines;
		}
		/// <summary>Adds the area the loop bounds to mesh, sharing vertices through tree (item: mesh vertex index).</summary>
		internal virtual bool AddToMesh(Mesh mesh, NodeOctree tree, double tol)
		{
			Polyline poly = Polyline(tol);
			return poly != null && MeshPerimeter(poly, mesh, tree, tol);
		}
		/// <summary>
		/// Triangulates a closed polyline and adds the triangles to mesh: a corner already in tree
		/// (within its tolerance) reuses that mesh vertex, a new one is added and registered.
		/// </summary>
		internal bool MeshPerimeter(Polyline poly, Mesh mesh, NodeOctree tree, double tol)
		{
			if (poly == null || poly.Count < 4)
				return false;
			Mesh patch = Mesh.CreateFromClosedPolyline(poly);
			if (patch == null || patch.Faces.Count == 0)
				return false;
			int[] map = new int[patch.Vertices.Count];
			for (int i = 0; i < patch.Vertices.Count; i++)
			{
				Point3d p = patch.Vertices[i];
				TreeNode<int, PointLocation> node = tree.FindPoint(p);
				if (node != null)
					map[i] = node.Item;
				else
				{
					map[i] = mesh.Vertices.Count;
					mesh.Vertices.Add(p);
					tree.AddPoint(map[i], p);
				}
			}
			int added = 0;
			foreach (MeshFace f in patch.Faces)
			{
				int a = map[f.A], b = map[f.B], c = map[f.C];
				if (a == b || b == c || c == a)
					continue;
				mesh.Faces.AddFace(a, b, c);
				added++;
			}
			return added > 0;
		}
		public override BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			List<Point3d> points = GetPoints(tol);
			return points == null ? BoundingBox.Empty : new BoundingBox(points);
		}
		internal override GeometryBase CreateGeometry(GeometryGenerateOptions options) { return GetCurve(options.Tolerance); }
	}

	/// <summary>IfcEdgeLoop: a loop of oriented edges, each starting where the previous one ends.</summary>
	[Serializable]
	public partial class IfcEdgeLoop : IfcLoop
	{
		internal LIST<IfcOrientedEdge> mEdgeList = new LIST<IfcOrientedEdge>();
		public LIST<IfcOrientedEdge> EdgeList { get { return mEdgeList; } }

		internal IfcEdgeLoop() : base() { }
		internal IfcEdgeLoop(DatabaseIfc db, IfcEdgeLoop l, DuplicateOptions options) : base(db, l, options)
		{
			mEdgeList.AddRange(l.mEdgeList.Select(x => db.Factory.Duplicate(x, options)));
		}
		public IfcEdgeLoop(IEnumerable<IfcOrientedEdge> edges) : base(edges.First().ModelContext) { mEdgeList.AddRange(edges); }
		/// <summary>
		/// Straight edges from each vertex to the next and from the last to the first; ids gets each
		/// edge's and oriented edge's StepId, then the loop's.
		/// </summary>
		internal IfcEdgeLoop(List<IfcVertexPoint> vertices, List<int> ids) : base(vertices[0].ModelContext)
		{
			for (int i = 0; i < vertices.Count; i++)
			{
				IfcEdge edge = new IfcEdge(vertices[i], vertices[(i + 1) % vertices.Count]);
				IfcOrientedEdge oriented = new IfcOrientedEdge(edge, true);
				ids?.Add(edge.StepId);
				ids?.Add(oriented.StepId);
				mEdgeList.Add(oriented);
			}
			ids?.Add(StepId);
		}
		protected override void initialize()
		{
			base.initialize();
			keepInverse(mEdgeList, this, (IfcOrientedEdge edge) => edge.mOfLoop, (edge, r) => edge.mOfLoop = r);
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + ",(" + string.Join(",", mEdgeList.Select(x => "#" + x.StepId)) + ")";
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mEdgeList.AddRange(ParserIfc.StripListLink<IfcOrientedEdge>(str, ref pos, len, dictionary));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "EdgeList", mEdgeList, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mEdgeList.AddRange(ReadXmlList<IfcOrientedEdge>(xml, "EdgeList"));
		}
		protected override List<T> Extract<T>(Type type)
		{
			List<T> result = base.Extract<T>(type);
			foreach (IfcOrientedEdge edge in mEdgeList)
				result.AddRange(edge.Extract<T>());
			return result;
		}
		protected override bool DisposeWorker(bool children)
		{
			if (children)
				foreach (IfcOrientedEdge edge in mEdgeList.ToList())
					edge.Dispose(children);
			return base.DisposeWorker(children);
		}

		internal override List<Point3d> GetPoints(double tol)
		{
			List<Point3d> points = mEdgeList.Select(x => x.EdgeStart).Where(x => x != null).Select(x => x.Location).Where(x => x.IsValid).ToList();
			return points.Count == 0 ? null : points;
		}
		internal override Curve[] GetEdgeCurves(double tol) { return mEdgeList.Select(x => x.ToCurve(tol)).Where(x => x != null).ToArray(); }
		/// <summary>The edges appended in loop order, each in the direction it is used.</summary>
		internal override Curve GetCurve(double tol)
		{
			PolyCurve pc = new PolyCurve();
			foreach (IfcOrientedEdge edge in mEdgeList)
				if (!edge.Append(pc, true, tol))
					return null;
			return pc.SegmentCount == 0 ? null : pc;
		}
		/// <summary>A vertex point at a place the octree knows takes the point registered there; its own point is registered otherwise.</summary>
		internal override void MergeWithOctree(NodeOctree tree)
		{
			foreach (IfcVertexPoint vertex in mEdgeList.SelectMany(x => new[] { x.EdgeStart, x.EdgeEnd }).OfType<IfcVertexPoint>().Distinct())
			{
				if (!(vertex.VertexGeometry is IfcCartesianPoint point))
					continue;
				TreeNode<int, PointLocation> node = tree.FindPoint(point.Location);
				if (node == null)
					tree.AddPoint(point.StepId, point.Location);
				else if (ModelContext[node.Item] is IfcCartesianPoint registered)
					vertex.VertexGeometry = registered;
			}
		}
		internal override int RelevantPointID()
		{
			IfcVertexPoint vertex = mEdgeList.Select(x => x.EdgeEnd).OfType<IfcVertexPoint>().LastOrDefault();
			return vertex?.VertexGeometry is IfcCartesianPoint point ? point.RelevantPointID() : StepId;
		}
	}

	/// <summary>IfcFaceBound: a loop bounding a face, used in its own direction (Orientation true) or reversed.</summary>
	[Serializable]
	public partial class IfcFaceBound : IfcTopologicalRepresentationItem
	{
		internal IfcLoop mBound = null;
		internal bool mOrientation = true;
		/// <summary>The face the bound is in.</summary>
		internal IfcFace mBoundOf = null;

		public IfcLoop Bound
		{
			get { return mBound; }
			set
			{
				if (mBound != null && mBound.mLoopOf == this)
					mBound.mLoopOf = null;
				mBound = value;
				if (value != null)
					value.mLoopOf = this;
			}
		}
		public bool Orientation { get { return mOrientation; } set { mOrientation = value; } }

		internal IfcFaceBound() : base() { }
		internal IfcFaceBound(DatabaseIfc db, IfcFaceBound b, DuplicateOptions options) : base(db, b, options)
		{
			Bound = db.Factory.Duplicate(b.mBound, options);
			mOrientation = b.mOrientation;
		}
		public IfcFaceBound(IfcLoop bound, bool orientation) : base(bound.ModelContext)
		{
			Bound = bound;
			mOrientation = orientation;
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mBound) + "," + ParserSTEP.BoolToString(mOrientation);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			Bound = ParserIfc.StripLink<IfcLoop>(str, ref pos, len, dictionary);
			mOrientation = ParserSTEP.StripBool(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Bound", mBound, processed);
			xml.SetAttribute("Orientation", mOrientation ? "true" : "false");
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			Bound = ReadXmlEntity<IfcLoop>(xml, "Bound");
			mOrientation = xml.GetAttribute("Orientation") != "false";
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mBound != null)
				obj["Bound"] = mBound.getJson(this, options);
			obj["Orientation"] = mOrientation;
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			Bound = ModelContext.ParseJsonObject<IfcLoop>(obj["Bound"] as JObject);
			JToken orientation = obj["Orientation"];
			if (orientation != null)
				mOrientation = orientation.Value<bool>();
		}
		protected override List<T> Extract<T>(Type type)
		{
			List<T> result = base.Extract<T>(type);
			if (mBound != null)
				result.AddRange(mBound.Extract<T>());
			return result;
		}
		protected override bool DisposeWorker(bool children)
		{
			if (children)
				mBound?.Dispose(children);
			return base.DisposeWorker(children);
		}
		public override BoundingBox GetBoundingBox(bool accurate, double tol) { return mBound == null ? BoundingBox.Empty : mBound.GetBoundingBox(accurate, tol); }
		/// <summary>
		/// Puts the loop's points on those the octree holds at the same places, then drops poly loop
		/// corners within the tolerance of the previous one (the first is kept); true when the loop changed.
		/// </summary>
		internal bool Optimize(GeometryOptimizeOptions options, NodeOctree octree)
		{
			if (mBound == null)
				return false;
			string before = mBound.StringSTEP();
			mBound.MergeWithOctree(octree);
			if (mBound is IfcPolyLoop polyLoop && polyLoop.Polygon.Count > 1)
			{
				List<IfcCartesianPoint> kept = new List<IfcCartesianPoint>() { polyLoop.Polygon[0] };
				foreach (IfcCartesianPoint point in polyLoop.Polygon.Skip(1))
					if (point.Location.DistanceTo(kept[kept.Count - 1].Location) > options.Tolerance)
						kept.Add(point);
				while (kept.Count > 1 && kept[kept.Count - 1].Location.DistanceTo(kept[0].Location) <= options.Tolerance)
					kept.RemoveAt(kept.Count - 1);
				if (kept.Count != polyLoop.Polygon.Count)
				{
					polyLoop.Polygon.Clear();
					polyLoop.Polygon.AddRange(kept);
				}
			}
			return before != mBound.StringSTEP();
		}
	}

	/// <summary>IfcFaceOuterBound: the bound that is the outside of its face.</summary>
	[Serializable]
	public partial class IfcFaceOuterBound : IfcFaceBound
	{
		internal IfcFaceOuterBound() : base() { }
		internal IfcFaceOuterBound(DatabaseIfc db, IfcFaceOuterBound b, DuplicateOptions options) : base(db, b, options) { }
		public IfcFaceOuterBound(IfcLoop bound, bool orientation) : base(bound, orientation) { }
	}

	/// <summary>IfcFaceSurface: a face on a surface; SameSense tells whether the face's normal is the surface's.</summary>
	[Serializable]
	public partial class IfcFaceSurface : IfcFace
	{
		internal IfcSurface mFaceSurface = null;
		internal bool mSameSense = true;
		public IfcSurface FaceSurface { get { return mFaceSurface; } set { mFaceSurface = value; } }
		public bool SameSense { get { return mSameSense; } set { mSameSense = value; } }

		internal IfcFaceSurface() : base() { }
		internal IfcFaceSurface(DatabaseIfc db, IfcFaceSurface f, DuplicateOptions options) : base(db, f, options)
		{
			mFaceSurface = db.Factory.Duplicate(f.mFaceSurface, options);
			mSameSense = f.mSameSense;
		}
		public IfcFaceSurface(IfcFaceOuterBound bound, IfcSurface surface, bool sameSense) : base(bound)
		{
			mFaceSurface = surface;
			mSameSense = sameSense;
		}
		public IfcFaceSurface(List<IfcFaceBound> bounds, IfcSurface surface, bool sameSense) : base(bounds)
		{
			mFaceSurface = surface;
			mSameSense = sameSense;
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mFaceSurface) + "," + ParserSTEP.BoolToString(mSameSense);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mFaceSurface = ParserIfc.StripLink<IfcSurface>(str, ref pos, len, dictionary);
			mSameSense = ParserSTEP.StripBool(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "FaceSurface", mFaceSurface, processed);
			xml.SetAttribute("SameSense", mSameSense ? "true" : "false");
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mFaceSurface = ReadXmlEntity<IfcSurface>(xml, "FaceSurface");
			mSameSense = xml.GetAttribute("SameSense") != "false";
		}
		protected override List<T> Extract<T>(Type type)
		{
			List<T> result = base.Extract<T>(type);
			if (mFaceSurface != null)
				result.AddRange(mFaceSurface.Extract<T>());
			return result;
		}
	}

	/// <summary>IfcAdvancedFace: a face of an advanced Brep: edge loops of edge curves on an elementary, swept or B-spline surface.</summary>
	[Serializable]
	public partial class IfcAdvancedFace : IfcFaceSurface
	{
		internal IfcAdvancedFace() : base() { }
		internal IfcAdvancedFace(DatabaseIfc db, IfcAdvancedFace f, DuplicateOptions options) : base(db, f, options) { }
		public IfcAdvancedFace(IfcFaceOuterBound bound, IfcSurface surface, bool sameSense) : base(bound, surface, sameSense) { }
		public IfcAdvancedFace(List<IfcFaceBound> bounds, IfcSurface surface, bool sameSense) : base(bounds, surface, sameSense) { }

		/// <summary>
		/// The cylinder the face lies on (a cylindrical surface), running along its axis over the
		/// part of box that lies across the axis; Unset for a face on another surface.
		/// </summary>
		internal Cylinder getCylinder(BoundingBox box, double tol)
		{
			if (!(FaceSurface is IfcCylindricalSurface surface) || surface.Position == null || !box.IsValid)
				return Cylinder.Unset;
			Plane plane = surface.Position.Plane();
			double min = double.MaxValue, max = double.MinValue;
			foreach (Point3d corner in box.GetCorners())
			{
				plane.RemapToPlaneSpace(corner, out Point3d local);
				min = Math.Min(min, local.Z);
				max = Math.Max(max, local.Z);
			}
			if (max - min < tol)
				return Cylinder.Unset;
			return new Cylinder(new Circle(plane, surface.Radius), max) { Height1 = min, Height2 = max };
		}
		/// <summary>
		/// The face's bounds as a profile in plane (the outer bound, its holes as voids): null unless
		/// every bound lies in the plane within the model tolerance. The plane's origin moves onto
		/// the outer bound's first corner.
		/// </summary>
		internal IfcProfileDef convertToProfile(ref Plane plane)
		{
			double tol = ModelContext.Tolerance;
			List<IfcFaceBound> bounds = GetSortedBounds();
			if (bounds.Count == 0 || !plane.IsValid)
				return null;
			List<Curve> curves = new List<Curve>();
			foreach (IfcFaceBound bound in bounds)
			{
				Curve curve = bound.Bound?.GetCurve(tol);
				if (curve == null)
					return null;
				curves.Add(curve);
			}
			Point3d origin = plane.ClosestPoint(curves[0].PointAtStart);
			plane = new Plane(origin, plane.XAxis, plane.YAxis);
			Transform toPlane = Transform.ChangeBasis(Plane.WorldXY, plane);
			foreach (Curve curve in curves)
			{
				if (!curve.Transform(toPlane) || !curve.IsPlanar(tol) || Math.Abs(curve.PointAtStart.Z) > tol || Math.Abs(curve.PointAt(curve.Domain.Mid).Z) > tol)
					return null;
				curve.Transform(Transform.PlanarProjection(Plane.WorldXY));
			}
			IfcRepresentationItem.ConvertCurveOptions options = new IfcRepresentationItem.ConvertCurveOptions(ModelContext) { ExportArcs = true };
			if (curves.Count == 1)
				return IfcProfileDef.defineProfile(ModelContext, "", curves[0], options, new List<int>());
			IfcBoundedCurve outer = IfcBoundedCurve.Construct(ModelContext, curves[0], options, new List<int>());
			if (outer == null)
				return null;
			List<IfcCurve> voids = new List<IfcCurve>();
			foreach (Curve curve in curves.Skip(1))
			{
				IfcCurve inner = IfcCurve.Construct(ModelContext, curve, options, new List<int>());
				if (inner == null)
					return null;
				voids.Add(inner);
			}
			return new IfcArbitraryProfileDefWithVoids("", outer, voids);
		}
		/// <summary>
		/// Adds the face to brep: the surface trimmed by the bounds' curves (edge curves are made
		/// once per IfcEdge, in edges, and shared by the faces using them). Building a trimmed face
		/// is the CAD kernel's work: false when it fails.
		/// </summary>
		internal bool createBrepFace(Brep brep, double tol, double angleTol, Dictionary<int, BrepVertex> vertices, Dictionary<int, Tuple<BrepEdge, Curve>> edges)
		{
			List<Curve> loops = new List<Curve>();
			foreach (IfcFaceBound bound in GetSortedBounds())
			{
				if (!(bound.Bound is IfcEdgeLoop loop))
					return false;
				PolyCurve pc = new PolyCurve();
				foreach (IfcOrientedEdge oriented in loop.EdgeList)
				{
					IfcEdge edge = oriented.EdgeElement;
					if (edge == null)
						return false;
					if (!edges.TryGetValue(edge.StepId, out Tuple<BrepEdge, Curve> shared))
					{
						Curve curve = edge.ToCurve(tol);
						if (curve == null)
							return false;
						edges[edge.StepId] = shared = new Tuple<BrepEdge, Curve>(null, curve);
					}
					Curve segment = shared.Item2.DuplicateCurve();
					if (!oriented.Orientation)
						segment.Reverse();
					pc.Append(segment);
				}
				if (!bound.Orientation)
					pc.Reverse();
				loops.Add(pc);
			}
			if (loops.Count == 0)
				return false;
			Brep face = null;
			if (FaceSurface is IfcPlane)
			{
				Brep[] planar = Brep.CreatePlanarBreps(loops, tol);
				face = planar != null && planar.Length == 1 ? planar[0] : null;
			}
			else
			{
				Brep full = FaceSurface == null ? null : FaceSurface.CreateBrep(new GeometryGenerateOptions(tol, tol, angleTol));
				Brep split = full == null || full.Faces.Count == 0 ? null : full.Faces[0].Split(loops, tol);
				face = split == null ? null : split.Faces.OrderBy(x => x.GetBoundingBox(true).Diagonal.Length).LastOrDefault()?.DuplicateFace(false);
			}
			if (face == null || !face.IsValid)
				return false;
			if (!mSameSense)
				face.Flip();
			brep.Append(face);
			return true;
		}
	}

	/// <summary>IfcOpenShell: a connected set of faces that need not enclose a volume.</summary>
	[Serializable]
	public partial class IfcOpenShell : IfcConnectedFaceSet, IfcShell
	{
		internal IfcOpenShell() : base() { }
		internal IfcOpenShell(DatabaseIfc db, IfcOpenShell s, DuplicateOptions options) : base(db, s, options) { }
		internal IfcOpenShell(DatabaseIfc db, Mesh mesh, GeometryToIfcOptions options) : base(db, mesh, options) { }
	}
}
