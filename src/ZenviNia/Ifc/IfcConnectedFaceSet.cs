/*
 * Converts a set of IFC faces between the STEP, JSON and XML formats and Rhino geometry, in both
 * directions. Static builders turn Rhino Breps and meshes into IfcFace lists, and the mesh
 * generators turn stored faces back into one Rhino mesh whose vertices are shared through an
 * octree. BuildBrepModel approximates a Brep as a FaceGraph of flat polygons. Its private helpers
 * all use one vertex map, a per-edge segment cache and a vertex counter passed by ref, so
 * neighbouring faces reuse the same boundary vertices and edges. Optimization merges coplanar
 * neighbouring faces into fewer polygons and replaces the face set in place, at most once per
 * instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Rhino.Geometry;
using Newtonsoft.Json.Linq;
using System.Xml;
using ZenviNia.STEP;
using ZenviNia.Geometry;
using Rhino;

namespace ZenviNia.Ifc
{
	/// <summary>
	/// A topological representation item whose only own attribute is its face set. Most members
	/// pass work on to each IfcFace in that set, in set order.
	/// </summary>
	[Serializable]
	public class IfcConnectedFaceSet : IfcTopologicalRepresentationItem
	{
		/// <summary>
		/// Snapshot of the face graph, taken on the first OptimizeGeometry call together with
		/// mOriginalFaces. It keeps the faces as they were before merging reachable after mCfsFaces
		/// is replaced.
		/// </summary>
		internal FaceGraph mOriginalBrep = null;
		internal SET<IfcFace> mOriginalFaces = null;
		/// <summary>
		/// Set on entry to OptimizeFaces so the merge runs at most once. GetBrep clears it again.
		/// </summary>
		internal bool mOptimized = false;
		/// <summary>
		/// Backing store for CfsFaces. OptimizeGeometry can assign a new SET here, so a caller that
		/// kept the old reference still sees the faces from before the merge.
		/// </summary>
		internal SET<IfcFace> mCfsFaces = new SET<IfcFace>() ;
		public SET<IfcFace> CfsFaces { get { return mCfsFaces; } }
		/// <summary>
		/// Cached Brep. GetBrep hands out duplicates so that a caller cannot change the cached
		/// instance.
		/// </summary>
		private Brep mBrep = null;
		/// <summary>
		/// Leaves the face set empty; the STEP, JSON and XML readers below fill it afterwards.
		/// </summary>
		internal IfcConnectedFaceSet() : base() { }
		/// <summary>
		/// Copies into database m. Each face goes through the factory, so the new set refers to
		/// faces that belong to the target model, in the source order.
		/// </summary>
		internal IfcConnectedFaceSet(DatabaseIfc m, IfcConnectedFaceSet p, DuplicateOptions options) : base(m, p, options)
		{
			CfsFaces.AddRange(p.CfsFaces.ConvertAll<IfcFace>(x => m.Factory.Duplicate<IfcFace>(x, options)));
		}
		/// <summary>
		/// The model context comes from the first face, so an empty sequence throws from First().
		/// All faces are then added as given.
		/// </summary>
		public IfcConnectedFaceSet(IEnumerable<IfcFace> faces) : base(faces.First().ModelContext)
		{
			mCfsFaces.AddRange(faces);
		}
		/// <summary>
		/// Collects items of type T from the base item first, then from each face in set order.
		/// </summary>
		protected override List<T> Extract<T>(Type t)
		{
			List<T> extracts = base.Extract<T>(t);
			foreach (IfcFace face in CfsFaces)
				extracts.AddRange(face.Extract<T>());
			return extracts;
		}
		/// <summary>
		/// Faces from the "CfsFaces" JSON array are appended to any faces already in the set, not
		/// put in their place.
		/// </summary>
		internal override void SetFromJson(JObject jsonObject) 
		{
			base.SetFromJson(jsonObject);
			CfsFaces.AddRange(ModelContext.ExtractJsonArray<IfcFace>(jsonObject["CfsFaces"] as JArray)) ;
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			createArray(obj, "CfsFaces", CfsFaces, this, options);
		}
		/// <summary>
		/// Writes the attribute as a STEP list of references. For example, faces with step ids 12
		/// and 15 give "(#12,#15)". An empty set writes an empty string instead of "()".
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			if (mCfsFaces.Count == 0)
				return "";
			return "(" + string.Join(",", CfsFaces.ConvertAll<string>(x => "#" + x.StepId.ToString())) + ")";
		}
		/// <summary>
		/// Reads the list of #ids at pos and resolves each id through the dictionary of entities
		/// parsed so far. An id missing from the dictionary throws. An entity of another type
		/// becomes a null entry, because of the as-cast.
		/// </summary>
		internal override void parse(string str, ref int pos, ReleaseVersion schema, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			List<int> faceIndices = ParserSTEP.StripListLink(str, ref pos, len);
			CfsFaces.AddRange(faceIndices.ConvertAll<IfcFace>(x => (dictionary[x] as IfcFace)));
		}
		/// <summary>
		/// Only children of an element named "CfsFaces" are read. A child that ParseXml cannot turn
		/// into an IfcFace is skipped and not stored as null.
		/// </summary>
		internal override void ReadXml(XmlElement node)
		{
			base.ReadXml(node);
			foreach (XmlNode n in node.ChildNodes)
				if (string.Compare(n.Name, "CfsFaces") == 0)
				{
					foreach (XmlNode nn in n.ChildNodes)
					{
						IfcFace f = ModelContext.ParseXml<IfcFace>(nn as XmlElement);
						if (f != null)
							CfsFaces.Add(f);
					}
				}
		}
		/// <summary>
		/// All faces are written under one "CfsFaces" element, each serialized in the context of
		/// host and the shared sdaiInstances map.
		/// </summary>
		internal override void WriteXml(XmlElement node, BaseClassIfc host, Dictionary<string, XmlElement> sdaiInstances)
		{
			base.WriteXml(node, host, sdaiInstances);
			XmlElement eCFS = node.OwnerDocument.CreateElement("CfsFaces", ModelContext.mXmlNamespace);
			node.AppendChild(eCFS);
			foreach (IfcFace cfsFace in CfsFaces)
				eCFS.AppendChild(cfsFace.GetXML(node.OwnerDocument, "", host, sdaiInstances));
		}
		/// <summary>
		/// Compares the faces as a multiset, ignoring order, after checking that the counts match.
		/// Each face here must find a geometrically equal face in the other set, and that face is
		/// removed once paired. Example: this set holds two faces equal to A, the other holds A and
		/// B. The second A finds no partner because the first A used it up, so the result is false.
		/// The base comparison runs only after every face is paired.
		/// </summary>
		internal override bool IsEquivalentTo(BaseClassIfc obj, double tol)
		{
			if (obj is IfcConnectedFaceSet cfs)
			{
				if (mCfsFaces.Count == cfs.mCfsFaces.Count)
				{
					List<IfcFace> paired = cfs.CfsFaces.ToList();
					foreach (IfcFace face in CfsFaces)
					{
						bool hasPair = false;
						for (int i = 0; i < paired.Count; i++)
							if (face.IsGeometricallyEqual(paired[i], tol))
							{
								hasPair = true;
								paired.RemoveAt(i);
								break;
							}
						if (!hasPair)
							return false;
					}
					return base.IsEquivalentTo(obj, tol);
				}
			}
			return false;
		}
		/// <summary>
		/// Runs only with CommonGeometry on, and only for an item with no style and no layer. The
		/// item is duplicated, then looked up in the cache by its comma-joined face step ids. On a
		/// hit, the new entity's slot in m is cleared and the cached set is returned, so identical
		/// face lists end up sharing one entity. In every other case it returns null.
		/// </summary>
		internal override BaseClassIfc DuplicateOrReuse(DatabaseIfc m, DuplicateOptions options)
		{
			if (options.CommonGeometry)
			{
				IfcStyledItem style = StyledByItem != null ? StyledByItem : null;
				IfcPresentationLayerAssignment layer = LayerAssignment != null ? LayerAssignment : null;
				if (style == null && layer == null)
				{
					IfcConnectedFaceSet dup = m.Factory.DuplicateWorker(this, options);
					// Two sets share a key only when their duplicated faces carry the same step
					// ids in the same order. Example: faces #40,#41 give the key "40,41".
					string str = string.Join(",", dup.mCfsFaces.Select(x => x.StepId));
					if (options.Cache.CfsSet.TryGetValue(str, out IfcConnectedFaceSet val))
					{
						// Removes the duplicate just made from the database, so only the cached
						// set is left in m.
						m[dup.StepId] = null;
						return val;
					}
					else
						options.Cache.CfsSet[str] = dup;
					return dup;
				}
			}
			return null;
		}
		/// <summary>
		/// Returns the last face's deepest step id, since entities referenced by the face follow
		/// this set's id. An empty set falls back to this entity's own id.
		/// </summary>
		internal override int LastStepId()
		{
			IfcFace last = mCfsFaces.LastOrDefault();
			if (last != null)
				return last.LastStepId();
			return StepId;
		}
		/// <summary>
		/// When children is true, disposes each face first. It works on a copied list, so the loop
		/// does not enumerate mCfsFaces while faces are disposed.
		/// </summary>
		protected override bool DisposeWorker(bool children)
		{
			if (children)
			{
				foreach (IfcFace face in mCfsFaces.ToList())
					face?.Dispose(children);
			}
			return base.DisposeWorker(children);
		}
		/// <summary>
		/// Walks every bound of every face and keeps the first point seen for each step id. A point
		/// shared by several loops or faces is therefore returned once.
		/// </summary>
		internal IEnumerable<IfcCartesianPoint> GetDistinctPoints()
		{
			Dictionary<int, IfcCartesianPoint> dict = new Dictionary<int, IfcCartesianPoint>();
			IfcCartesianPoint val = null;
			foreach (IfcFace face in CfsFaces)
				foreach (IfcFaceBound bound in face.Bounds)
					foreach (IfcCartesianPoint point in bound.Bound.Extract<IfcCartesianPoint>())
						if (!dict.TryGetValue(point.StepId, out val))
							dict[point.StepId] = point;
			return dict.Values;
		}
		/// <summary>
		/// Converts a Rhino mesh with default conversion options built from the model tolerance and
		/// the model itself.
		/// </summary>
		internal IfcConnectedFaceSet(DatabaseIfc m, Mesh mesh) : base(m)
		{
			CfsFaces.AddRange(CreateFacesFromMesh(m, mesh, new GeometryToIfcOptions(m.Tolerance, m)));
		}
		internal IfcConnectedFaceSet(DatabaseIfc m, Mesh mesh, GeometryToIfcOptions options) : base(m)
		{
			CfsFaces.AddRange(CreateFacesFromMesh(m, mesh, options));
		}
		/// <summary>
		/// Builds advanced faces, with edge curves and surfaces, from a Brep. A one-face Brep
		/// becomes one face whose outer bound chains all edges next to that face, each edge's
		/// direction taken from the previous edge's end. Otherwise vertices are merged within
		/// tolerance through an octree and Brep edges become IfcEdgeCurves stored by edge index.
		/// Every face loop then refers to those curves, oriented by its trim direction.
		/// </summary>
		internal static List<IfcFace> CreateFacesFromBrepFace(DatabaseIfc m, Brep brep, GeometryToIfcOptions options)
		{
			double tol = options.Tolerance;
			GeometryToIfcOptions unjoinedOptions = new GeometryToIfcOptions(options);
			// The vertex octree snaps end points within tol. Both octrees are passed to
			// IfcEdgeCurve.CreateFromCurve in the single-face branch.
			NodeOctree octreeVertices = new NodeOctree(tol);
			NodeOctree octreeCurves = new NodeOctree(tol);
			List<IfcFace> faces = new List<IfcFace>();
			if (brep.Faces.Count == 1)
			{
				BrepFace brepFace = brep.Faces[0];
				// Each edge curve is duplicated, so the conversion works on copies and leaves the
				// Brep untouched.
				List<Curve> loop = brepFace.AdjacentEdges().ToList().ConvertAll<Curve>(x => brep.Edges[x].DuplicateCurve());
				List<IfcOrientedEdge> edges = new List<IfcOrientedEdge>();
				Point3d pt = Point3d.Unset;
				for (int i = 0; i < loop.Count; i++)
				{
					Curve crv = loop[i];
					bool forward = true;
					if (i == 0 && loop.Count > 1)
					{
						Curve crv1 = loop[1], crv2 = loop[loop.Count - 1];
						Point3d s = crv.PointAtStart, e = crv.PointAtEnd;
						Point3d s2 = crv2.PointAtStart, e2 = crv2.PointAtEnd;
						// The first curve runs forward when its start is nearer the last curve,
						// e.g. a last curve ending at the first curve's start keeps the first
						// curve's direction. A lone closed edge keeps its own direction.
						forward = Math.Min(s.DistanceTo(s2), s.DistanceTo(e2)) < Math.Min(e.DistanceTo(s2), e.DistanceTo(e2));
					} else if (i > 0)
						forward = crv.PointAtStart.DistanceTo(pt) < crv.PointAtEnd.DistanceTo(pt);
					// pt keeps the end reached by the current edge. The next edge runs forward
					// when its start is nearer that point. Example: pt=(1,0,0) and the next curve
					// goes from (1,0,0) to (1,1,0). The start distance is 0 and the end distance
					// is 1, so the curve runs forward.
					pt = forward ? crv.PointAtEnd : crv.PointAtStart;
					// The oriented edge always carries true, because the direction has already
					// gone into the edge curve through forward.
					IfcOrientedEdge oe = new IfcOrientedEdge(IfcEdgeCurve.CreateFromCurve(m, crv, octreeVertices, forward, tol, unjoinedOptions.AngleTolerance, octreeCurves), true);
					edges.Add(oe);
				}
				IfcFaceOuterBound outerBound = new IfcFaceOuterBound(new IfcEdgeLoop(edges), true);
				// The surface is converted from the BrepFace itself, and the face sense is the
				// inverse of OrientationIsReversed.
				IfcSurface surf = IfcSurface.Convert(m, brepFace, unjoinedOptions, new List<int>()) ;
				IfcAdvancedFace face = new IfcAdvancedFace(outerBound, surf, !brepFace.OrientationIsReversed);
				faces.Add(face);
				return faces;
			}
			// Seeds the vertex octree with every Brep vertex, so edge end points found later
			// within tol resolve to the same IfcVertexPoint.
			Point3d[] vertices = brep.DuplicateVertices();
			List<IfcVertexPoint> vertexPoints = new List<IfcVertexPoint>();
			foreach (Point3d pt in vertices)
			{
				if (octreeVertices.FindPoint(pt) == null)
				{
					IfcVertexPoint cp = new IfcVertexPoint(m, pt);
					vertexPoints.Add(cp);
					octreeVertices.AddPoint(cp.StepId, pt);
				}
			}
			Dictionary<int, IfcEdgeCurve> curveList = new Dictionary<int, IfcEdgeCurve>();
			// Edge curves are written as splines, with line output turned off.
			ConvertCurveOptions convertOptions = new ConvertCurveOptions(unjoinedOptions) { ExportSplines = true, ExportLines = false};
			// A Brep with a single 3D curve is handled on its own. A polycurve becomes one edge
			// per segment, chained from vertex to vertex. Any other curve becomes one edge between
			// its two snapped end points.
			if (brep.Curves3D.Count == 1)
			{
				Curve crv = brep.Curves3D[0];
				PolyCurve pc = crv as PolyCurve;
				if (pc != null)
				{
					TreeNode<int, PointLocation> node = octreeVertices.FindPoint(pc.PointAtStart);
					if (node == null)
					{
						IfcVertexPoint v = new IfcVertexPoint(m, pc.PointAtStart);
						vertexPoints.Add(v);
						node = octreeVertices.AddPoint(v.StepId, pc.PointAtStart);
					}
					// The octree stores step ids as items, so indexing the database with node.Item
					// gives back the vertex point entity.
					IfcVertexPoint previous = m[node.Item] as IfcVertexPoint;
					for (int i = 0; i < pc.SegmentCount; i++)
					{
						Curve segment = pc.SegmentCurve(i);
						node = octreeVertices.FindPoint(segment.PointAtEnd);
						if (node == null)
						{
							IfcVertexPoint end = new IfcVertexPoint(m, segment.PointAtEnd);
							vertexPoints.Add(end);
							node = octreeVertices.AddPoint(end.StepId, segment.PointAtEnd);
						}
						IfcVertexPoint endVertex = m[node.Item] as IfcVertexPoint;
						{
							IfcEdgeCurve edge = new IfcEdgeCurve(previous, endVertex, segment, convertOptions);
							curveList[endVertex.StepId] = edge;
						}
						previous = endVertex;
					}
				}
				else
				{
					IfcVertexPoint start = null, end = null;
					TreeNode<int, PointLocation> node = octreeVertices.FindPoint(crv.PointAtStart);
					if(node == null)
					{
						start = new IfcVertexPoint(m, crv.PointAtStart);
						vertexPoints.Add(start);
						node = octreeVertices.AddPoint(start.StepId, crv.PointAtStart);
					}
					else
						start = m[node.Item] as IfcVertexPoint;
					node = octreeVertices.FindPoint(crv.PointAtEnd);
					if (node == null)
					{
						end = new IfcVertexPoint(m, crv.PointAtEnd);
						vertexPoints.Add(end);
						node = octreeVertices.AddPoint(end.StepId, crv.PointAtEnd);
					}
					else
						end = m[node.Item] as IfcVertexPoint;
					{
						IfcEdgeCurve edge = new IfcEdgeCurve(start, end, crv, convertOptions);
						curveList[0] = edge ;
					}
				}
			}
			else
			{
				// Each edge at least tol long gets its end vertices found or created through the
				// octree. It also gets an IfcEdgeCurve stored under its EdgeIndex, which the face
				// loops below look up. Shorter edges get no curve.
				foreach (BrepEdge edge in brep.Edges)
				{
					Curve ec = edge;
					if (ec != null && ec.GetLength() >= tol)
					{
						TreeNode<int, PointLocation> node = octreeVertices.FindPoint(ec.PointAtStart);
						TreeNode<int, PointLocation> end = octreeVertices.FindPoint(ec.PointAtEnd);
						if (node == null)
						{
							IfcVertexPoint v = new IfcVertexPoint(m, ec.PointAtStart);
							node = octreeVertices.AddPoint(v.StepId, ec.PointAtStart);
						}
						if (end == null)
						{
							IfcVertexPoint v = new IfcVertexPoint(m, ec.PointAtEnd);
							end = octreeVertices.AddPoint(v.StepId, ec.PointAtEnd);
						}
						IfcVertexPoint start = m[node.Item] as IfcVertexPoint;
						IfcVertexPoint endIfc = m[end.Item] as IfcVertexPoint;
						{
							// An edge with its own tolerance between 1e-8 and tol is converted
							// with that finer tolerance. The tolerance is reset right after, so
							// the next edge starts from tol again.
							if(edge.Tolerance > 1e-8 && (edge.Tolerance < tol))
								convertOptions.Tolerance = edge.Tolerance;
							IfcEdgeCurve curve = new IfcEdgeCurve(start, endIfc, ec, convertOptions);
							curveList[edge.EdgeIndex] = curve;
							convertOptions.Tolerance = tol;
						}
					}
				}
			}
			// Turns each face's outer loop, then its other loops, into bounds of oriented edges. A
			// trim whose edge has no stored curve is left out. An empty inner loop is dropped, and
			// an empty outer loop skips the whole face.
			foreach (BrepFace brepFace in brep.Faces)
			{
				BrepLoop outerLoop = brepFace.OuterLoop;
				if (outerLoop is BrepLoop)
				{
					List<IfcOrientedEdge> edges = new List<IfcOrientedEdge>();
					foreach (BrepTrim trim in outerLoop.Trims)
					{
						BrepEdge edge = trim.Edge;
						if (edge != null)
						{
							if (curveList.TryGetValue(edge.EdgeIndex, out IfcEdgeCurve curve))
								edges.Add(new IfcOrientedEdge(curve, !trim.IsReversed()));
						}
					}
					if (edges.Count == 0)
						continue;
					IfcFaceOuterBound outerBound = new IfcFaceOuterBound(new IfcEdgeLoop(edges), true);
					// Starts with the outer bound, and inner bounds are appended after it, so the
					// face receives all loops in one list.
					List<IfcFaceBound> innerBounds = new List<IfcFaceBound>() { outerBound };
					foreach (BrepLoop loop in brepFace.Loops)
					{
						if (loop.LoopIndex != outerLoop.LoopIndex)
						{
							edges = new List<IfcOrientedEdge>();
							foreach (BrepTrim trim in loop.Trims)
							{
								BrepEdge edge = trim.Edge;
								if (edge != null)
								{
									if (curveList.TryGetValue(edge.EdgeIndex, out IfcEdgeCurve curve))
										edges.Add(new IfcOrientedEdge(curve, !trim.IsReversed()));
								}
							}
							if (edges.Count == 0)
								continue;
							IfcFaceBound innerBound = new IfcFaceBound(new IfcEdgeLoop(edges), true);
							innerBounds.Add(innerBound);
						}
					}
					if (innerBounds.Count > 0)
					{
						// Converts the underlying surface at the face's SurfaceIndex. The face
						// sense comes from OrientationIsReversed.
						Surface surface = brep.Surfaces[brepFace.SurfaceIndex];
						IfcSurface surf = IfcSurface.Convert(m, surface, unjoinedOptions, new List<int>());
						IfcAdvancedFace face = new IfcAdvancedFace(innerBounds, surf, !brepFace.OrientationIsReversed);
						faces.Add(face);
					}
				}
			}
			return faces;
		}
		/// <summary>
		/// With accurate off and more than 20 faces, only a sample of faces is unioned. Example:
		/// 100 faces give div 5, so faces 0, 5, …, 95 count, and extremes of the skipped faces can
		/// be missed. Otherwise every face is included.
		/// </summary>
		public override BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			BoundingBox bb = BoundingBox.Empty;
			if (!accurate && mCfsFaces.Count > 20)
			{
				List<IfcFace> faces = mCfsFaces.ToList();
				int div = Math.Max(1, (int)(mCfsFaces.Count / 20.0));
				for (int i = 0; i < mCfsFaces.Count; i += div)
				{
					IfcFace face = faces[i];
					if (face != null)
						bb.Union(face.GetBoundingBox(accurate, tol));
				}
				return bb;
			}
			foreach (IfcFace f in CfsFaces)
				bb.Union(f.GetBoundingBox(accurate, tol));
			return bb;
		}
		/// <summary>
		/// Builds polygon faces from Brep topology alone. Each Brep vertex becomes a Cartesian
		/// point. Each loop of at least three trims becomes a poly loop through its trims' start
		/// points. The step ids of every point, loop, bound and face created are appended to ids.
		/// </summary>
		internal static List<IfcFace> CreateFacesFromBrepPoints(DatabaseIfc m, Brep brp, List<int> ids)
		{
			List<IfcFace> faces = new List<IfcFace>();
			double tol = m.Tolerance;
			{
				Point3d[] vertices = brp.DuplicateVertices();
				List<IfcCartesianPoint> cartPoints = new List<IfcCartesianPoint>(vertices.Length);
				NodeOctree ocTree = new NodeOctree(m.Tolerance);
				for (int i = 0; i < vertices.Length; i++)
				{
					Point3d pt = vertices[i];
					cartPoints.Add(new IfcCartesianPoint(m, pt, ids));
					// The octree item is the vertex's array index, so a FindPoint hit leads
					// straight to the matching entry in cartPoints.
					ocTree.AddPoint(i, pt);
				}
				int faceCount = brp.Faces.Count;
				for (int meshIndex = 0; meshIndex < faceCount; meshIndex++)
				{
					BrepFace bFace = brp.Faces[meshIndex];
					int loopCount = bFace.Loops.Count;
					List<IfcFaceBound> bounds = new List<IfcFaceBound>(loopCount);
					for (int loopIndex = 0; loopIndex < loopCount; loopIndex++)
					{
						BrepLoop loop = bFace.Loops[loopIndex];
						int idxCount = loop.Trims.Count;
						// A loop of fewer than three trims cannot form a polygon and is skipped.
						if (idxCount < 3)
							continue;
						List<IfcCartesianPoint> points = new List<IfcCartesianPoint>();
						for (int trIdx = 0; trIdx < idxCount; trIdx++)
						{
							BrepEdge edge = loop.Trims[trIdx].Edge;
							if (edge != null)
								points.Add(cartPoints[ocTree.FindPoint(loop.Trims[trIdx].IsReversed() ? edge.PointAtEnd : edge.PointAtStart).Item]);
						}
						IfcPolyLoop newLoop = new IfcPolyLoop(points);
						ids.Add(newLoop.StepId);
						if (newLoop != null)
						{
							// Loops marked Outer become IfcFaceOuterBound. All other loop types
							// become plain bounds.
							if (loop.LoopType == BrepLoopType.Outer)
							{
								IfcFaceOuterBound outerBound = new IfcFaceOuterBound(newLoop, true);
								ids.Add(outerBound.StepId);
								bounds.Add(outerBound);
							}
							else
							{
								IfcFaceBound bound = new IfcFaceBound(newLoop, true);
								ids.Add(bound.StepId);
								bounds.Add(bound);
							}
						}
					}
					// A face is created only when at least one loop produced a bound.
					if (bounds.Count > 0)
					{
						IfcFace face = new IfcFace(bounds);
						ids.Add(face.StepId);
						faces.Add(face);
					}
				}
			}
			return faces ;
		}
		/// <summary>
		/// Returns a copy of b in which kinky faces are split and each edge that is not linear
		/// within minAngle is split at its domain midpoint. After every split the method recurses
		/// on a fresh duplicate and rescans from the first edge. Once all edges are linear, it
		/// returns null if any face is not planar within minLength.
		/// </summary>
		internal static Brep EnsurePlanarFaces(Brep b, double minLength, double minAngle)
		{
			Brep clone = b.DuplicateBrep();
			clone.Faces.SplitKinkyFaces();
			for(int i=0; i< clone.Edges.Count;i++)
			{
				BrepEdge edge = clone.Edges[i];
				if (!edge.IsLinear(minAngle))
				{
					Brep copy = clone.DuplicateBrep();
					copy.Edges.SplitEdgeAtParameters(edge.EdgeIndex, new List<double>() { edge.Domain.Mid });
					return EnsurePlanarFaces(copy, minLength, minAngle);
				}
			}
			foreach (BrepFace face in clone.Faces)
				if (!face.IsPlanar(minLength))
					return null;
			return clone;
		}
		/// <summary>
		/// Approximates a Brep as a FaceGraph of flat polygons that share vertices and edges.
		/// Planar faces keep their loops. Curved faces are handled by one of four methods: torus
		/// strips, a four-sided row grid, a mesh of the parameter domain, or a walk that
		/// triangulates the boundary. Each result is checked against the deviation tolerance. Any
		/// failed check or any exception gives null.
		/// </summary>
		internal static FaceGraph BuildBrepModel(Brep brep, GeometryOptions options)
		{
			try
			{
				FaceGraph graph = new FaceGraph();
				// A solid that consists of a single face gives null.
				if (brep.IsSolid && brep.Faces.Count == 1)
					return null;
				double deviation = options.DeviationTolerance;
				double tol = options.Tolerance;
				// Deviation is never tighter than tol, so later checks against deviation are at
				// least as loose as tol.
				if (deviation < tol)
					deviation = tol;
				Dictionary<int, List<Edge>> edgeSegments = new Dictionary<int, List<Edge>>();
				Dictionary<int, Vertex2> vertexMap = new Dictionary<int, Vertex2>();
				// Vertices within ShortLineLength of an earlier one map to that earlier Vertex2.
				// Later lookups by any Brep vertex index then land on one shared vertex.
				NodeOctree octree = new NodeOctree(options.ShortLineLength);
				int nextVertex = 1;
				foreach (BrepVertex vertex in brep.Vertices)
				{
					// nextVertex starts past the highest Brep vertex index, so vertices created
					// during segmentation never reuse a Brep index. Example: vertices 0 to 7 give
					// nextVertex 8.
					nextVertex = Math.Max(nextVertex, vertex.VertexIndex + 1);
					TreeNode<int, PointLocation> node = octree.FindPoint(vertex.Location);
					if (node != null)
						vertexMap[vertex.VertexIndex] = vertexMap[node.Item];
					else
					{
						Vertex2 v = new Vertex2(vertex.VertexIndex, vertex.Location);
						graph.Vertices[vertex.VertexIndex] = v;
						vertexMap[vertex.VertexIndex] = v;
						octree.AddPoint(vertex.VertexIndex, vertex.Location);
					}
				}
				Dictionary<int, BrepFace> curvedFaces = new Dictionary<int, BrepFace>();
				// Faces are taken in order of outer-loop bounding-box diagonal, largest first, and
				// faces with no outer loop are left out. Larger planar faces therefore fill the
				// edge segment cache before smaller ones reuse it.
				foreach (BrepFace brepFace in brep.Faces.Where(x => x.OuterLoop != null).OrderByDescending(x => x.OuterLoop.GetBoundingBox(true).Diagonal.Length).ToList())
				{
					// A face with no valid plane within tol counts as curved. Curved faces are
					// handled only after all planar faces have cached their edge segments.
					Plane plane = ExtrusionBuilder.GetFacePlane(brepFace, tol);
					if (!plane.IsValid)
						curvedFaces[brepFace.FaceIndex] = brepFace;
					else
					{
						BrepLoop outerLoop = brepFace.OuterLoop;
						if (outerLoop == null)
							return null;
						Face face = new Face(graph, graph.Faces.Count, plane.Normal);
						FaceLoop loop = CreateFaceLoop(outerLoop, graph, face, brepFace.OrientationIsReversed, options, vertexMap, edgeSegments, ref nextVertex);
						// When the outer loop cannot be built, the face is removed from the graph
						// again by its id.
						if (loop == null)
							graph.Faces.Remove(face.StepId);
						else
						{
							face.Loops.Add(loop);
							foreach (BrepLoop innerLoop in brepFace.Loops)
							{
								if (innerLoop.LoopIndex != outerLoop.LoopIndex)
								{
									loop = CreateFaceLoop(innerLoop, graph, face, brepFace.OrientationIsReversed, options, vertexMap, edgeSegments, ref nextVertex);
									if (loop != null)
										face.Loops.Add(loop);
								}
							}
						}
					}
				}
				// Segment mode 2 goes to the polyline approximation only when every face of the
				// Brep is curved.
				int segmentMode = 1;
				if (curvedFaces.Count == brep.Faces.Count)
					segmentMode = 2;
				foreach (BrepFace brepFace in curvedFaces.Values)
				{
					// A curved face with holes cannot be handled and makes the whole build return
					// null.
					if (brepFace.Loops.Count > 1)
						return null;
					Face unsetFace = new Face(null, -1, Vector3d.Unset);
					List<List<OrientedEdge>> sides = new List<List<OrientedEdge>>();
					Torus torus = Torus.Unset;
					// A torus fit is tried at the deviation, then at tol. A face that fits becomes
					// strips, and if that fails the whole build returns null.
					if (brepFace.TryGetTorus(out torus, options.DeviationTolerance) || brepFace.TryGetTorus(out torus, options.Tolerance))
					{
						if (BuildTorusFaces(brepFace, torus, graph, options, segmentMode, vertexMap, edgeSegments, ref nextVertex))
							continue;
						return null;
					}
					List<BrepTrim> trims = brepFace.OuterLoop.Trims.ToList();
					Surface surface = brep.Surfaces[brepFace.SurfaceIndex];
					int degreeU = surface.Degree(0);
					int degreeV = surface.Degree(1);
					// A surface that is neither a cylinder, a torus nor a surface of revolution is
					// accepted only when both of its degrees exceed 2. Every sampled isocurve in
					// both directions must also be nearly linear or fit an arc within deviation.
					// Samples are taken at both domain ends and every tenth of the domain in
					// between.
					if (!(surface.IsCylinder(deviation) || surface.IsCylinder(tol)) && !torus.IsValid && !(surface is RevSurface))
					{
						if (surface.ToNurbsSurface() == null)
							return null;
						if (degreeU > 2 && degreeV > 2)
						{
							for (int direction = 0; direction < 2; direction++)
							{
								Interval domain = brepFace.Domain(direction);
								Arc arc = Arc.Unset;
								Curve iso = brepFace.IsoCurve(direction, domain.Min);
								if (!CurveUtilities.IsNearlyLinear(iso, deviation) && !CurveUtilities.TryFitArc(iso, deviation, out arc))
									return null;
								iso = brepFace.IsoCurve(direction, domain.Max);
								if (!CurveUtilities.IsNearlyLinear(iso, deviation) && !CurveUtilities.TryFitArc(iso, deviation, out arc))
									return null;
								double step = domain.Length / 10;
								double t = domain.Min + step;
								while (t < domain.Max)
								{
									iso = brepFace.IsoCurve(direction, t);
									if (!CurveUtilities.IsNearlyLinear(iso, deviation) && !CurveUtilities.TryFitArc(iso, deviation, out arc))
										return null;
									t += step;
								}
							}
						}
						else
							return null;
					}
					double u = 0, v = 0;
					Dictionary<string, Edge> faceEdges = new Dictionary<string, Edge>();
					// Boundary points in parameter space go into an octree with half the deviation
					// as tolerance. A uv mesh built later can then map its vertices back to graph
					// vertices.
					NodeOctree parameterOctree = new NodeOctree(deviation / 2);
					bool hasSeam = false;
					List<List<OrientedEdge>> seamSides = new List<List<OrientedEdge>>();
					List<OrientedEdge> currentSide = new List<OrientedEdge>();
					Polyline parameterPoints = new Polyline();
					List<Vertex2> loopVertices = new List<Vertex2>();
					foreach (BrepTrim trim in trims)
					{
						BrepEdge edge = trim.Edge;
						// An edge shorter than ShortLineLength adds nothing to the sides or to the
						// uv boundary.
						if (edge != null && !(edge.EdgeCurve.GetLength() < options.ShortLineLength))
						{
							bool reversed = trim.IsReversed();
							List<Edge> segments = GetEdgeSegments(edge, graph, unsetFace, options, segmentMode, vertexMap, edgeSegments, ref nextVertex);
							if (segments == null || segments.Count == 0)
								return null;
							List<OrientedEdge> orientedEdges = segments.ConvertAll(x => new OrientedEdge(x, reversed));
							if (orientedEdges.Count > 0)
							{
								// A reversed trim runs through its edge backwards, so its segment
								// list is flipped to keep the loop running head to tail.
								if (reversed)
									orientedEdges.Reverse();
								for (int i = 0; i < orientedEdges.Count; i++)
								{
									// The first segment takes the trim's start as its uv. Later
									// segment starts are projected onto the surface to get their
									// uv, and a failed projection aborts the build.
									Point3d uv = trim.PointAtStart;
									OrientedEdge orientedEdge = orientedEdges[i];
									faceEdges[orientedEdge.Edge.Key] = orientedEdge.Edge;
									Vertex2 start = orientedEdge.Start;
									if (i > 0)
									{
										if (surface.ClosestPoint(start.Point, out u, out v))
											uv = new Point3d(u, v, 0);
										else
											return null;
									}
									loopVertices.Add(start);
									parameterPoints.Add(uv);
									// The node is added with item -1 and then set to the vertex
									// index, which the parameter mesh lookup reads back.
									TreeNode<int, PointLocation> node = new TreeNode<int, PointLocation>(-1, new PointLocation(uv));
									parameterOctree.AddNode(node);
									node.Item = start.Index;
								}
								sides.Add(orientedEdges);
								// Each seam trim forms a side of its own and closes the run of
								// ordinary edges before it. The boundary of a closed surface is
								// thereby cut into pieces at its seams.
								if (trim.TrimType == BrepTrimType.Seam)
								{
									hasSeam = true;
									if (currentSide.Count > 0)
									{
										seamSides.Add(currentSide);
										currentSide = new List<OrientedEdge>();
									}
									seamSides.Add(orientedEdges);
								}
								else
									currentSide.AddRange(orientedEdges);
							}
						}
					}
					Brep faceBrep = brepFace.DuplicateFace(true);
					// Without a seam, the uv polyline traces the face boundary in parameter space
					// and drives the two direct tessellations below.
					if (!hasSeam && parameterPoints.IsValid)
					{
						// With fewer than three uv points the face is left out of the graph, but
						// the build does not fail.
						if (parameterPoints.Count < 3)
							continue;
						// Four boundary vertices are first tried as two triangles, split along the
						// diagonal whose midpoint lies nearer the surface. If that fails, they are
						// tried as four triangles fanned from the nearest surface point to that
						// midpoint.
						if (loopVertices.Count == 4)
						{
							if (brepFace.OrientationIsReversed)
								loopVertices.Reverse();
							Line diagonal1 = new Line(loopVertices[0].Point, loopVertices[2].Point);
							Line diagonal2 = new Line(loopVertices[1].Point, loopVertices[3].Point);
							Point3d mid1 = diagonal1.PointAtLength(diagonal1.Length / 2);
							Point3d mid2 = diagonal2.PointAtLength(diagonal2.Length / 2);
							Point3d closest1 = faceBrep.ClosestPoint(mid1);
							Point3d closest2 = faceBrep.ClosestPoint(mid2);
							Point3d center = Point3d.Unset;
							double distance1 = closest1.DistanceTo(mid1);
							double distance2 = closest2.DistanceTo(mid2);
							double distance = distance1;
							// Example: midpoints 0.1 and 0.4 away from the surface choose the
							// first diagonal, v0 to v2, and its surface point becomes the centre.
							bool firstDiagonal = distance1 < distance2;
							if (firstDiagonal)
							{
								distance = distance1;
								center = closest1;
							}
							else
							{
								distance = distance2;
								center = closest2;
							}
							if (distance < deviation)
							{
								// When the second diagonal wins, the list rotates by one so v1 to
								// v3 becomes the split between entries 0 and 2.
								if (!firstDiagonal)
								{
									loopVertices.Add(loopVertices[0]);
									loopVertices.RemoveAt(0);
								}
								CreateTriangleFace(graph, loopVertices[0], loopVertices[1], loopVertices[2], faceEdges);
								CreateTriangleFace(graph, loopVertices[0], loopVertices[2], loopVertices[3], faceEdges);
								continue;
							}
							// The fan is used only if the midpoints of all four spokes from the
							// corners to the centre lie within deviation of the face. Otherwise
							// the face falls through to the handling by sides below.
							Vertex2 v0 = loopVertices[0], v1 = loopVertices[1], v2 = loopVertices[2], v3 = loopVertices[3];
							Line line0 = new Line(v0.Point, center);
							Line line1 = new Line(v1.Point, center);
							Line line2 = new Line(v2.Point, center);
							Line line3 = new Line(v3.Point, center);
							Point3d m0 = line0.PointAtLength(line0.Length / 2);
							Point3d m1 = line1.PointAtLength(line1.Length / 2);
							Point3d m2 = line2.PointAtLength(line2.Length / 2);
							Point3d m3 = line3.PointAtLength(line3.Length / 2);
							Point3d c0 = faceBrep.ClosestPoint(m0);
							Point3d c1 = faceBrep.ClosestPoint(m1);
							Point3d c2 = faceBrep.ClosestPoint(m2);
							Point3d c3 = faceBrep.ClosestPoint(m3);
							if (c0.DistanceTo(m0) < deviation && c1.DistanceTo(m1) < deviation && c2.DistanceTo(m2) < deviation && c3.DistanceTo(m3) < deviation)
							{
								// The centre becomes a new graph vertex with the next free index,
								// and is also entered in vertexMap and the vertex octree.
								Vertex2 centerVertex = new Vertex2(nextVertex, center);
								graph.Vertices[centerVertex.Index] = centerVertex;
								vertexMap[nextVertex] = centerVertex;
								octree.AddPoint(nextVertex, center);
								nextVertex++;
								CreateTriangleFace(graph, v0, v1, centerVertex, faceEdges);
								CreateTriangleFace(graph, v1, v2, centerVertex, faceEdges);
								CreateTriangleFace(graph, v2, v3, centerVertex, faceEdges);
								CreateTriangleFace(graph, v3, v0, centerVertex, faceEdges);
								continue;
							}
						}
						else
						{
							// Closing the uv polyline lets Mesh.CreateFromClosedPolyline
							// triangulate the face's parameter domain.
							parameterPoints.Add(parameterPoints[0]);
							Mesh parameterMesh = Mesh.CreateFromClosedPolyline(parameterPoints);
							if (parameterMesh.IsValid)
							{
								// Flipping keeps the mesh face normals in line with the reversed
								// face orientation.
								if (brepFace.OrientationIsReversed)
									parameterMesh.Flip(true, true, true);
								List<int> vertexIndices = new List<int>();
								foreach (Point3d pt in parameterMesh.Vertices.ToPoint3dArray())
								{
									// Every uv mesh vertex must be one of the boundary uv points.
									// Any other vertex aborts the build.
									TreeNode<int, PointLocation> node = parameterOctree.FindPoint(pt);
									if (node == null)
										return null;
									vertexIndices.Add(node.Item);
								}
								bool outOfTolerance = false;
								Rhino.Geometry.Collections.MeshTopologyEdgeList topologyEdges = parameterMesh.TopologyEdges;
								// Each mesh edge's 3D midpoint must lie within deviation of the
								// face. One edge beyond that drops the mesh, and the face goes on
								// to the handling by sides.
								for (int i = 0; i < topologyEdges.Count; i++)
								{
									IndexPair pair = topologyEdges.GetTopologyVertices(i);
									Point3d mid = (vertexMap[vertexIndices[pair.I]].Point + vertexMap[vertexIndices[pair.J]].Point) / 2;
									if (faceBrep.ClosestPoint(mid).DistanceTo(mid) > deviation)
									{
										outOfTolerance = true;
										break;
									}
								}
								if (!outOfTolerance)
								{
									if (parameterMesh.FaceNormals.Count == 0)
										parameterMesh.FaceNormals.ComputeFaceNormals();
									for (int i = 0; i < parameterMesh.Faces.Count; i++)
									{
										MeshFace meshFace = parameterMesh.Faces[i];
										Face face = new Face(graph, graph.Faces.Count, new Vector3d(parameterMesh.FaceNormals[i]));
										Vertex2 a = vertexMap[vertexIndices[meshFace.A]];
										Vertex2 b = vertexMap[vertexIndices[meshFace.B]];
										Vertex2 c = vertexMap[vertexIndices[meshFace.C]];
										List<Vertex2> faceVertices = new List<Vertex2>() { a, b, c };
										List<Tuple<Vertex2, Vertex2>> pairs = new List<Tuple<Vertex2, Vertex2>>() { new Tuple<Vertex2, Vertex2>(a, b), new Tuple<Vertex2, Vertex2>(b, c) };
										if (meshFace.IsQuad)
										{
											Vertex2 d = vertexMap[vertexIndices[meshFace.D]];
											faceVertices.Add(d);
											pairs.Add(new Tuple<Vertex2, Vertex2>(c, d));
											pairs.Add(new Tuple<Vertex2, Vertex2>(d, a));
										}
										else
											pairs.Add(new Tuple<Vertex2, Vertex2>(c, a));
										List<Edge> faceEdgeList = new List<Edge>();
										foreach (Tuple<Vertex2, Vertex2> vertexPair in pairs)
										{
											// An edge already known from the boundary or an
											// earlier triangle is found by key and gets this face
											// as its adjacent face. New edges are stored so the
											// neighbouring triangle finds them.
											Edge edge = null;
											string key = Edge.GetKey(vertexPair.Item1, vertexPair.Item2);
											if (faceEdges.TryGetValue(key, out edge))
												edge.AdjacentFace = face;
											else
											{
												edge = new Edge(face, vertexPair.Item1, vertexPair.Item2);
												faceEdges[edge.Key] = edge;
											}
											faceEdgeList.Add(edge);
										}
										face.Loops.Add(new FaceLoop(face, faceVertices, faceEdgeList));
									}
									continue;
								}
							}
						}
					}
					// The last run of ordinary edges joins the seam pieces. When there are exactly
					// four pieces, they replace the per-trim sides.
					if (seamSides.Count > 0 && currentSide.Count > 0)
						seamSides.Add(currentSide);
					if (seamSides.Count == 4)
						sides = seamSides;
					// For a reversed face, the order of sides and trims, the order within each
					// side, and each edge's orientation are all flipped.
					if (brepFace.OrientationIsReversed)
					{
						sides.Reverse();
						trims.Reverse();
						foreach (List<OrientedEdge> side in sides)
						{
							side.Reverse();
							foreach (OrientedEdge orientedEdge in side)
								orientedEdge.Orientation = !orientedEdge.Orientation;
						}
					}
					// Only four-sided boundaries continue to the row grid. Any other boundary is
					// triangulated from its edges, or the build returns null.
					if (sides.Count != 4)
					{
						if (TriangulateBoundary(sides, faceBrep, graph, tol, deviation))
							continue;
						return null;
					}
					// A seam side must be a single segment to act as a start or end edge of the
					// grid.
					if (trims[0].TrimType == BrepTrimType.Seam && sides[0].Count > 1)
						return null;
					if (trims[1].TrimType == BrepTrimType.Seam && sides[1].Count > 1)
						return null;
					OrientedEdge startEdge = sides[0][0];
					OrientedEdge endEdge = sides[2][0];
					List<OrientedEdge> leftEdges = new List<OrientedEdge>();
					List<OrientedEdge> rightEdges = new List<OrientedEdge>();
					// The grid needs one pair of opposite sides with one segment each and the
					// other pair with equal counts. Example: sides of 1, 3, 1 and 3 segments give
					// three rows between sides[1] and sides[3]. For 3, 1, 3, 1 the roles turn so
					// sides[3] starts and sides[1] ends.
					if (sides[0].Count == 1 && sides[2].Count == 1 && sides[1].Count == sides[3].Count)
					{
						leftEdges.AddRange(sides[1]);
						rightEdges.AddRange(sides[3]);
					}
					else if (sides[1].Count == 1 && sides[3].Count == 1 && sides[0].Count == sides[2].Count)
					{
						startEdge = sides[3][0];
						leftEdges.AddRange(sides[0]);
						endEdge = sides[1][0];
						rightEdges.AddRange(sides[2]);
					}
					else
					{
						if (TriangulateBoundary(sides, faceBrep, graph, tol, deviation))
							continue;
						return null;
					}
					// Row i pairs left segment i with right segment count-1-i, because the right
					// side runs the opposite way around the loop.
					int count = leftEdges.Count;
					for (int i = 0; i < count; i++)
					{
						OrientedEdge left = leftEdges[i];
						OrientedEdge right = rightEdges[count - i - 1];
						Vertex2 a = right.End;
						Vertex2 b = left.Start;
						Vertex2 c = left.End;
						Vertex2 d = right.Start;
						Plane plane = new Plane(a.Point, b.Point, c.Point);
						Face face = new Face(graph, graph.Faces.Count, plane.Normal);
						// Inner rows close with a new edge from c to d. The last row closes with
						// the end side's edge.
						Edge nextEdge = i + 1 == count ? endEdge.Edge : new Edge(face, c, d);
						Point3d local = Point3d.Unset;
						plane.RemapToPlaneSpace(d.Point, out local);
						// If d is more than tol off the plane through a, b and c, the row splits
						// into triangles a-b-c and a-c-d along a new diagonal. Otherwise it stays
						// one quad.
						if (Math.Abs(local.Z) > tol)
						{
							Edge diagonal = new Edge(face, a, c);
							face.Loops.Add(new FaceLoop(face, new List<int>() { a.Index, b.Index, c.Index }, new List<Edge>() { startEdge.Edge, left.Edge, diagonal }, new Polyline() { a.Point, b.Point, c.Point, a.Point }));
							startEdge.Edge.AddFace(face);
							left.Edge.AddFace(face);
							face = new Face(graph, graph.Faces.Count, new Plane(a.Point, c.Point, d.Point).Normal);
							face.Loops.Add(new FaceLoop(face, new List<int>() { a.Index, c.Index, d.Index }, new List<Edge>() { diagonal, endEdge.Edge, right.Edge }, new Polyline() { a.Point, c.Point, d.Point, a.Point }));
							endEdge.Edge.AddFace(face);
							right.Edge.AddFace(face);
							diagonal.AdjacentFace = face;
						}
						else
						{
							face.Loops.Add(new FaceLoop(face, new List<int>() { a.Index, b.Index, c.Index, d.Index }, new List<Edge>() { startEdge.Edge, left.Edge, nextEdge, right.Edge }, new Polyline() { a.Point, b.Point, c.Point, d.Point, a.Point }));
							startEdge.Edge.AddFace(face);
							left.Edge.AddFace(face);
							nextEdge.AddFace(face);
							right.Edge.AddFace(face);
						}
						// The closing edge becomes the start edge of the next row.
						startEdge = new OrientedEdge(nextEdge, false);
					}
				}
				return graph;
			}
			catch
			{
			}
			// Reached after an exception has been caught, and gives null like any other failure.
			return null;
		}
		/// <summary>
		/// Adds triangle a-b-c with its normal from the three points. An edge already in faceEdges
		/// is reused by key and gets this face as its adjacent face. A new edge is stored so that
		/// the neighbouring triangle shares it.
		/// </summary>
		private static Face CreateTriangleFace(FaceGraph graph, Vertex2 a, Vertex2 b, Vertex2 c, Dictionary<string, Edge> faceEdges)
		{
			Vector3d normal = new Plane(a.Point, b.Point, c.Point).Normal;
			Face face = new Face(graph, graph.Faces.Count, normal);
			List<Vertex2> vertices = new List<Vertex2>() { a, b, c };
			List<Tuple<Vertex2, Vertex2>> pairs = new List<Tuple<Vertex2, Vertex2>>();
			pairs.Add(new Tuple<Vertex2, Vertex2>(a, b));
			pairs.Add(new Tuple<Vertex2, Vertex2>(b, c));
			pairs.Add(new Tuple<Vertex2, Vertex2>(c, a));
			List<Edge> edges = new List<Edge>();
			foreach (Tuple<Vertex2, Vertex2> pair in pairs)
			{
				Edge edge = null;
				string key = Edge.GetKey(pair.Item1, pair.Item2);
				if (faceEdges.TryGetValue(key, out edge))
					edge.AdjacentFace = face;
				else
				{
					edge = new Edge(face, pair.Item1, pair.Item2);
					faceEdges[edge.Key] = edge;
				}
				edges.Add(edge);
			}
			face.Loops.Add(new FaceLoop(face, vertices, edges));
			return face;
		}
		/// <summary>
		/// Fills the band between two rows of edges with quads. Where the fourth point is more than
		/// tol off plane, a cell becomes two triangles instead. The reverse flags choose which end
		/// of each list and which end of each edge is read, so both rows run in step. previous
		/// carries the rung that closes one cell into the next.
		/// </summary>
		private static void BuildStripFaces(FaceGraph graph, List<Edge> firstSide, Edge startEdge, List<Edge> secondSide, Edge endEdge, bool reverseFirst, bool reverseStart, bool forwardSecond, bool reverseEnd, double tol)
		{
			Edge previous = startEdge;
			int count = firstSide.Count;
			int half = count / 2;
			Face unsetFace = new Face(null, -1, Vector3d.Unset);
			for (int i = 0; i < count; i++)
			{
				Edge first = firstSide[reverseFirst ? count - i - 1 : i];
				Edge second = secondSide[forwardSecond ? i : count - i - 1];
				Edge closing = endEdge;
				Vertex2 v = reverseFirst ? first.End : first.Start;
				Vertex2 w = reverseFirst ? first.Start : first.End;
				Vertex2 x = forwardSecond ? second.End : second.Start;
				Vertex2 y = forwardSecond ? second.Start : second.End;
				if (i + 1 < count)
					closing = new Edge(unsetFace, w, x);
				Plane plane = new Plane(v.Point, w.Point, x.Point);
				Point3d closest = plane.ClosestPoint(y.Point);
				if (y.Point.DistanceTo(closest) > tol)
				{
					// The first half of the band splits along w to y and the second half along v
					// to x. Example: 6 cells give half 3, so cells 0 to 2 use w to y and cells 3
					// to 5 use v to x.
					if (i < half)
					{
						Edge diagonal = new Edge(unsetFace, w, y);
						Face face = new Face(graph, graph.Faces.Count, new Plane(w.Point, x.Point, y.Point).Normal);
						face.Loops.Add(new FaceLoop(face, new List<Vertex2>() { w, x, y }, new List<Edge>() { previous, second, diagonal }));
						face = new Face(graph, graph.Faces.Count, new Plane(v.Point, x.Point, y.Point).Normal);
						face.Loops.Add(new FaceLoop(face, new List<Vertex2>() { y, v, w }, new List<Edge>() { closing, first, diagonal }));
					}
					else
					{
						Edge diagonal = new Edge(unsetFace, v, x);
						Face face = new Face(graph, graph.Faces.Count, plane.Normal);
						face.Loops.Add(new FaceLoop(face, new List<Vertex2>() { v, w, x }, new List<Edge>() { first, previous, diagonal }));
						face = new Face(graph, graph.Faces.Count, new Plane(v.Point, x.Point, y.Point).Normal);
						face.Loops.Add(new FaceLoop(face, new List<Vertex2>() { v, x, y }, new List<Edge>() { diagonal, second, closing }));
					}
				}
				else
				{
					Face face = new Face(graph, graph.Faces.Count, plane.Normal);
					face.Loops.Add(new FaceLoop(face, new List<Vertex2>() { v, w, x, y }, new List<Edge>() { first, previous, second, closing }));
				}
				previous = closing;
			}
		}
		/// <summary>
		/// Tessellates a torus face that has four trims. Each trim's edge is segmented through the
		/// shared cache, and opposite sides must have matching segment counts. Each inner row is an
		/// arc from side1 to side3 through a point on one section curve. Strips are then built
		/// between consecutive rows, from side0 through to side2.
		/// </summary>
		private static bool BuildTorusFaces(BrepFace brepFace, Torus torus, FaceGraph graph, GeometryOptions options, int segmentMode, Dictionary<int, Vertex2> vertexMap, Dictionary<int, List<Edge>> edgeSegments, ref int nextVertex)
		{
			Rhino.Geometry.Collections.BrepTrimList trims = brepFace.Loops[0].Trims;
			if (trims.Count != 4)
				return false;
			double tol = options.Tolerance;
			Plane plane = torus.Plane;
			Face unsetFace = new Face(null, -1, Vector3d.Unset);
			BrepTrim trim0 = trims[0], trim1 = trims[1], trim2 = trims[2], trim3 = trims[3];
			if (trim0.Edge == null || trim1.Edge == null || trim2.Edge == null || trim3.Edge == null)
				return false;
			// The bounding boxes are taken in the torus plane. If trim1 spans less along that
			// plane's normal than trim0, the trims rotate by one so that the smaller span leads.
			BoundingBox box0 = trim0.GetBoundingBox(plane);
			BoundingBox box1 = trim1.GetBoundingBox(plane);
			if (box1.Max.Z - box1.Min.Z < box0.Max.Z - box0.Min.Z)
			{
				trim0 = trims[1];
				trim1 = trims[2];
				trim2 = trims[3];
				trim3 = trims[0];
			}
			List<Edge> side0 = GetEdgeSegments(trim0.Edge, graph, unsetFace, options, segmentMode, vertexMap, edgeSegments, ref nextVertex);
			if (side0 == null || side0.Count == 0)
				return false;
			List<Edge> side1 = GetEdgeSegments(trim1.Edge, graph, unsetFace, options, segmentMode, vertexMap, edgeSegments, ref nextVertex);
			if (side1 == null || side1.Count == 0)
				return false;
			List<Edge> side2 = GetEdgeSegments(trim2.Edge, graph, unsetFace, options, segmentMode, vertexMap, edgeSegments, ref nextVertex);
			if (side2 == null || side2.Count == 0)
				return false;
			List<Edge> side3 = GetEdgeSegments(trim3.Edge, graph, unsetFace, options, segmentMode, vertexMap, edgeSegments, ref nextVertex);
			if (side3 == null || side3.Count == 0)
				return false;
			bool reversed0 = trim0.IsReversed();
			bool reversed1 = trim1.IsReversed();
			bool reversed2 = trim2.IsReversed();
			bool reversed3 = trim3.IsReversed();
			if (side0.Count != side2.Count || side3.Count != side1.Count)
				return false;
			Point3d mid0 = trim0.Edge.PointAtNormalizedLength(0.5);
			Point3d mid2 = trim2.Edge.PointAtNormalizedLength(0.5);
			Point3d mid1 = trim1.Edge.PointAtNormalizedLength(0.5);
			Point3d mid3 = trim3.Edge.PointAtNormalizedLength(0.5);
			// The section plane passes through the midpoints of sides 0 and 2 and through the
			// point halfway between the midpoints of sides 1 and 3. It must cut the face in
			// exactly one curve.
			Plane section = new Plane(mid0, mid2, mid1 + 0.5 * (mid3 - mid1));
			Curve[] curves = new Curve[0];
			Point3d[] points = new Point3d[0];
			Rhino.Geometry.Intersect.Intersection.BrepPlane(brepFace.ToBrep(), section, options.Tolerance, out curves, out points);
			if (curves == null || curves.Length != 1)
				return false;
			Curve sectionCurve = curves[0];
			int count = side0.Count;
			int steps = side1.Count;
			List<Edge> previousSide = side0;
			bool previousReversed = reversed0;
			// Builds steps-1 inner rows, and the final strip below reaches side2. Example: side1
			// with 4 segments gives 3 new rows and 4 strips.
			for (int i = 0; i < steps - 1; i++)
			{
				Edge edge1 = side1[reversed1 ? steps - 1 - i : i];
				Edge edge3 = side3[reversed3 ? i : steps - 1 - i];
				Vertex2 start = reversed1 ? edge1.Start : edge1.End;
				Vertex2 end = reversed3 ? edge3.End : edge3.Start;
				double t = 0;
				// Each row's arc passes through the section curve point nearest the middle of the
				// row's chord, so the row follows the face's curvature.
				sectionCurve.ClosestPoint(start.Point + 0.5 * (end.Point - start.Point), out t);
				ArcCurve arc = new ArcCurve(new Arc(start.Point, sectionCurve.PointAt(t), end.Point));
				// A new vertex with the next free index is made at each returned parameter. A
				// final edge closes the row at side3's vertex.
				double[] parameters = arc.DivideByCount(count, false);
				List<Edge> newSide = new List<Edge>();
				Vertex2 previous = start;
				foreach (double parameter in parameters)
				{
					Point3d pt = arc.PointAt(parameter);
					int index = nextVertex++;
					Vertex2 vertex = graph.Vertices[index] = new Vertex2(index, pt);
					newSide.Add(new Edge(unsetFace, previous, vertex));
					previous = vertex;
				}
				Vertex2 last = reversed3 ? edge3.End : edge3.Start;
				newSide.Add(new Edge(unsetFace, previous, last));
				BuildStripFaces(graph, previousSide, edge1, newSide, edge3, previousReversed, reversed1, false, reversed3, tol);
				previousSide = newSide;
				// Rows built in this loop are read with reverseFirst set when they serve as the
				// first side of the next strip.
				previousReversed = true;
			}
			BuildStripFaces(graph, previousSide, reversed1 ? side1[0] : side1.Last(), side2, reversed3 ? side3.Last() : side3.First(), true, reversed1, reversed2, reversed3, tol);
			return true;
		}
		/// <summary>
		/// Fills a boundary given as sides of oriented edges. Four sides of one edge each become
		/// two triangles. Otherwise it starts at the edge with the largest summed turn and works
		/// inward, taking edges from both ends of the boundary. Each step adds a planar quad, or a
		/// triangle toward whichever neighbour's centroid lies nearer the surface. It returns false
		/// when a centroid lies beyond deviation.
		/// </summary>
		private static bool TriangulateBoundary(List<List<OrientedEdge>> sides, Brep faceBrep, FaceGraph graph, double tol, double deviation)
		{
			int startSide = -1;
			OrientedEdge current;
			int previousIndex, nextIndex;
			List<OrientedEdge> previousEdges, nextEdges;
			if (sides.Count == 4)
			{
				List<int> multiple = new List<int>();
				for (int i = 0; i < sides.Count; i++)
				{
					if (sides[i].Count > 1)
						multiple.Add(i);
				}
				if (multiple.Count == 0)
				{
					OrientedEdge e0 = sides[0][0];
					OrientedEdge e1 = sides[1][0];
					OrientedEdge e2 = sides[2][0];
					OrientedEdge e3 = sides[3][0];
					Vertex2 a = e0.Start;
					Vertex2 b = e0.End;
					Vertex2 c = e2.Start;
					Vertex2 d = e2.End;
					// The diagonal is b to d when a lies farther from c than b does, and a to c
					// otherwise. Example: a to c is 5 and b to c is 3, so the split runs along b
					// to d.
					if (a.Point.DistanceTo(c.Point) > b.Point.DistanceTo(c.Point))
					{
						Face face = new Face(graph, graph.Faces.Count, new Plane(a.Point, b.Point, d.Point).Normal);
						Edge diagonal = new Edge(face, b, d);
						face.Loops.Add(new FaceLoop(face, new List<Vertex2>() { a, b, d }, new List<Edge>() { e0.Edge, diagonal, e3.Edge }));
						face = new Face(graph, graph.Faces.Count, new Plane(b.Point, c.Point, d.Point).Normal);
						diagonal.AdjacentFace = face;
						face.Loops.Add(new FaceLoop(face, new List<Vertex2>() { b, c, d }, new List<Edge>() { e1.Edge, e2.Edge, diagonal }));
					}
					else
					{
						Face face = new Face(graph, graph.Faces.Count, new Plane(a.Point, b.Point, c.Point).Normal);
						Edge diagonal = new Edge(face, a, c);
						face.Loops.Add(new FaceLoop(face, new List<Vertex2>() { a, b, c }, new List<Edge>() { e0.Edge, e1.Edge, diagonal }));
						face = new Face(graph, graph.Faces.Count, new Plane(a.Point, c.Point, d.Point).Normal);
						diagonal.AdjacentFace = face;
						face.Loops.Add(new FaceLoop(face, new List<Vertex2>() { a, c, d }, new List<Edge>() { diagonal, e2.Edge, e3.Edge }));
					}
					return true;
				}
			}
			if (startSide < 0)
			{
				// For each side's first edge, the angle adds the turn from the previous side's
				// last edge to the turn toward the following edge. The largest sum marks where the
				// walk starts.
				double maxAngle = double.MinValue;
				for (int i = 0; i < sides.Count; i++)
				{
					OrientedEdge edge = sides[i][0];
					int prev = i == 0 ? sides.Count - 1 : i - 1;
					int next = i == sides.Count - 1 ? 0 : i + 1;
					OrientedEdge before = sides[prev].Last();
					OrientedEdge after = sides[next][0];
					if (sides[i].Count > 1)
						after = sides[i][1];
					Vector3d v0 = before.End.Point - before.Start.Point;
					Vector3d v1 = after.End.Point - after.Start.Point;
					Vector3d v2 = edge.End.Point - edge.Start.Point;
					Vector3d n0 = Vector3d.CrossProduct(v0, v2);
					Vector3d n1 = Vector3d.CrossProduct(v2, v1);
					double angle = BasicOpenNurbs.calcAngleBetweenVectors(n0, v0, v2) + BasicOpenNurbs.calcAngleBetweenVectors(n1, v2, v1);
					if (angle > maxAngle)
					{
						maxAngle = angle;
						startSide = i;
					}
				}
			}
			if (startSide < 0)
				return false;
			current = sides[startSide][0];
			sides[startSide].RemoveAt(0);
			previousIndex = startSide == 0 ? sides.Count - 1 : startSide - 1;
			// After the start edge is removed, a side left empty hands the next front over to the
			// following side.
			nextIndex = sides[startSide].Count == 0 ? (startSide == sides.Count - 1 ? 0 : startSide + 1) : startSide;
			previousEdges = new List<OrientedEdge>(sides[previousIndex]);
			nextEdges = new List<OrientedEdge>(sides[nextIndex]);
			while (previousEdges.Count + nextEdges.Count > 0)
			{
				OrientedEdge previous = previousEdges.Count == 0 ? null : previousEdges.Last();
				OrientedEdge next = nextEdges.Count == 0 ? null : nextEdges[0];
				Polyline polyline = new Polyline() { current.End.Point, current.Start.Point };
				List<int> indices = new List<int>() { current.Start.Index, current.End.Index };
				List<Edge> edges = new List<Edge>() { current.Edge };
				Face face = null;
				Point3d previousPoint = previous == null ? Point3d.Unset : previous.Start.Point;
				Point3d nextPoint = next == null ? Point3d.Unset : next.End.Point;
				Point3d local = Point3d.Unset;
				current.Edge.AdjacentFace = face;
				// A quad is used only when the two far points are distinct and the next point lies
				// within tol of the plane through the current edge and the previous point.
				if (previousPoint.IsValid && nextPoint.IsValid && previousPoint.DistanceTo(nextPoint) > tol)
				{
					Plane plane = new Plane(current.Start.Point, current.End.Point, previousPoint);
					if (plane.RemapToPlaneSpace(nextPoint, out local) && Math.Abs(local.Z) < tol)
					{
						face = new Face(graph, graph.Faces.Count, plane.Normal);
						current.Edge.AdjacentFace = face;
						polyline.Add(nextPoint);
						indices.Add(next.End.Index);
						edges.Add(next.Edge);
						// A new rung from next.End to previous.Start becomes the current edge,
						// which moves the front one step inward.
						current = new OrientedEdge(new Edge(face, next.End, previous.Start), true);
						edges.Add(current.Edge);
						next.Edge.AdjacentFace = face;
						polyline.Add(previousPoint);
						indices.Add(previous.Start.Index);
						edges.Add(previous.Edge);
						previous.Edge.AdjacentFace = face;
						bool finished = false;
						// When a front uses up its side, it moves to the neighbouring side.
						// Reaching the other front or the start side ends that front, and the loop
						// stops once both lists are empty.
						if (previousEdges.Count <= 1)
						{
							previousIndex = previousIndex == 0 ? sides.Count - 1 : previousIndex - 1;
							if (previousIndex == nextIndex || previousIndex == startSide)
							{
								previousEdges = new List<OrientedEdge>();
								if (nextEdges.Count == 1)
								{
									nextEdges = new List<OrientedEdge>();
									finished = true;
								}
							}
							else
							{
								previousEdges = new List<OrientedEdge>(sides[previousIndex]);
								previous = previousEdges.Last();
							}
						}
						else
						{
							previousEdges.RemoveAt(previousEdges.Count - 1);
							previous = previousEdges.Last();
						}
						if (!finished)
						{
							if (nextEdges.Count <= 1)
							{
								nextIndex = nextIndex == sides.Count - 1 ? 0 : nextIndex + 1;
								if (nextIndex == previousIndex || nextIndex == startSide)
								{
									nextEdges = new List<OrientedEdge>();
									if (previousEdges.Count == 1)
										previousEdges = new List<OrientedEdge>();
								}
								else
								{
									nextEdges = new List<OrientedEdge>(sides[nextIndex]);
									next = nextEdges[0];
								}
							}
							else
							{
								nextEdges.RemoveAt(0);
								next = nextEdges[0];
							}
						}
						polyline.Add(polyline[0]);
						face.Loops.Add(new FaceLoop(face, indices, edges, polyline));
						continue;
					}
				}
				// Each candidate triangle is scored by its centroid's distance from the face. A
				// candidate beyond deviation fails the whole triangulation. The nearer candidate
				// is taken, and a tie goes to next.
				Point3d previousCentroid = previous == null ? Point3d.Unset : (current.Start.Point + current.End.Point + previousPoint) / 3;
				Point3d nextCentroid = next == null ? Point3d.Unset : (current.Start.Point + current.End.Point + nextPoint) / 3;
				double previousDistance = double.MaxValue;
				double nextDistance = double.MaxValue;
				if (previousCentroid.IsValid)
				{
					previousDistance = faceBrep.ClosestPoint(previousCentroid).DistanceTo(previousCentroid);
					if (previousDistance > deviation)
						return false;
				}
				if (nextCentroid.IsValid)
				{
					nextDistance = faceBrep.ClosestPoint(nextCentroid).DistanceTo(nextCentroid);
					if (nextDistance > deviation)
						return false;
				}
				if (next == null || previousDistance < nextDistance)
				{
					Plane plane = new Plane(current.Start.Point, current.End.Point, previous.Start.Point);
					face = new Face(graph, graph.Faces.Count, plane.Normal);
					current.Edge.AdjacentFace = face;
					polyline.Add(previous.Start.Point);
					indices.Add(previous.Start.Index);
					current = new OrientedEdge(new Edge(face, current.End, previous.Start), true);
					edges.Add(current.Edge);
					edges.Add(previous.Edge);
					previous.Edge.AdjacentFace = face;
					if (previousEdges.Count <= 1)
					{
						previousIndex = previousIndex == 0 ? sides.Count - 1 : previousIndex - 1;
						if (previousIndex == nextIndex || previousIndex == startSide)
						{
							previousEdges = new List<OrientedEdge>();
							if (nextEdges.Count == 1)
								nextEdges = new List<OrientedEdge>();
						}
						else
						{
							previousEdges = new List<OrientedEdge>(sides[previousIndex]);
							previous = previousEdges.Last();
						}
					}
					else
					{
						previousEdges.RemoveAt(previousEdges.Count - 1);
						previous = previousEdges.Last();
					}
				}
				else
				{
					Plane plane = new Plane(current.Start.Point, current.End.Point, next.End.Point);
					face = new Face(graph, graph.Faces.Count, plane.Normal);
					current.Edge.AdjacentFace = face;
					polyline.Add(next.End.Point);
					indices.Add(next.End.Index);
					edges.Add(next.Edge);
					current = new OrientedEdge(new Edge(face, next.End, current.Start), true);
					edges.Add(current.Edge);
					next.Edge.AdjacentFace = face;
					if (nextEdges.Count <= 1)
					{
						nextIndex = nextIndex == sides.Count - 1 ? 0 : nextIndex + 1;
						if (nextIndex == previousIndex || nextIndex == startSide)
						{
							nextEdges = new List<OrientedEdge>();
							if (previousEdges.Count == 1)
								previousEdges = new List<OrientedEdge>();
						}
						else
						{
							nextEdges = new List<OrientedEdge>(sides[nextIndex]);
							next = nextEdges[0];
						}
					}
					else
					{
						nextEdges.RemoveAt(0);
						next = nextEdges[0];
					}
				}
				polyline.Add(polyline[0]);
				face.Loops.Add(new FaceLoop(face, indices, edges, polyline));
			}
			return true;
		}
		/// <summary>
		/// Returns the polyline segments of a Brep edge. They are built once and cached by
		/// EdgeIndex, so the faces on both sides share the same Edge objects. A later call only
		/// sets the adjacent face and returns a copy of the list. Polyline curves keep their
		/// points, nearly linear curves become one segment, and other curves are approximated
		/// within half the deviation.
		/// </summary>
		private static List<Edge> GetEdgeSegments(BrepEdge edge, FaceGraph graph, Face face, GeometryOptions options, int segmentMode, Dictionary<int, Vertex2> vertexMap, Dictionary<int, List<Edge>> edgeSegments, ref int nextVertex)
		{
			int startIndex = edge.StartVertex.VertexIndex;
			int endIndex = edge.EndVertex.VertexIndex;
			double deviation = options.DeviationTolerance;
			double tol = options.Tolerance;
			List<Edge> existing;
			if (edgeSegments.TryGetValue(edge.EdgeIndex, out existing))
			{
				foreach (Edge segment in existing)
					segment.AdjacentFace = face;
				return new List<Edge>(existing);
			}
			List<Edge> segments = new List<Edge>();
			Curve curve = edge;
			if (curve == null)
				return null;
			// An edge shorter than ShortLineLength gives null and is not cached.
			if (CurveUtilities.GetCurveLength(curve, tol) < options.ShortLineLength)
				return null;
			Polyline polyline = null;
			PolylineCurve polylineCurve = curve as PolylineCurve;
			if (polylineCurve != null)
				polyline = polylineCurve.ToPolyline();
			else if (CurveUtilities.IsNearlyLinear(curve, options.Tolerance))
				polyline = new Polyline() { curve.PointAtStart, curve.PointAtEnd };
			else
				polyline = CurveUtilities.ApproximatePolyline(curve, deviation / 2, tol, options.ShortLineLength, segmentMode, options.AngleTolerance);
			if (polyline == null)
				return null;
			Point3d start = polyline[0];
			Vertex2 previous = vertexMap[startIndex];
			// With a valid face normal, inner points are projected onto the plane through the
			// start point, so planar loops stay flat. Curved faces pass an unset normal and keep
			// their points unchanged.
			Plane plane = face.Normal.IsValid ? new Plane(start, face.Normal) : Plane.Unset;
			for (int i = 1; i < polyline.Count - 1; i++)
			{
				Point3d pt = polyline[i];
				if (plane.IsValid)
					pt = plane.ClosestPoint(pt);
				// Inner points become new vertices numbered from nextVertex. The end points come
				// from vertexMap by Brep vertex index, so they join neighbouring edges.
				Vertex2 vertex = new Vertex2(nextVertex, pt);
				nextVertex = nextVertex + 1;
				graph.Vertices[vertex.Index] = vertex;
				vertexMap[vertex.Index] = vertex;
				segments.Add(new Edge(face, previous, vertex));
				previous = vertex;
			}
			segments.Add(new Edge(face, previous, vertexMap[endIndex]));
			edgeSegments[edge.EdgeIndex] = segments;
			return new List<Edge>(segments);
		}
		/// <summary>
		/// Builds the loop for a planar face by chaining the cached segments of each trim. A
		/// reversed trim has its segment order flipped, and a reversed face has the whole loop
		/// flipped. An inner loop whose edges all lie on one circle and touch only this face and
		/// one neighbour becomes a full circle polyline shared with that neighbour.
		/// </summary>
		private static FaceLoop CreateFaceLoop(BrepLoop loop, FaceGraph graph, Face face, bool reversed, GeometryOptions options, Dictionary<int, Vertex2> vertexMap, Dictionary<int, List<Edge>> edgeSegments, ref int nextVertex)
		{
			List<BrepTrim> trims = loop.Trims.ToList();
			double deviation = options.DeviationTolerance;
			double tol = options.Tolerance;
			double angleTol = options.AngleTolerance;
			List<int> indices = new List<int>();
			Polyline polyline = new Polyline();
			List<Edge> edges = new List<Edge>();
			if (loop.LoopType == BrepLoopType.Inner)
			{
				int first = 0;
				BrepEdge firstEdge = trims[first].Edge;
				// Skips leading trims that have no edge, to find the first real edge.
				while (firstEdge == null)
					firstEdge = trims[++first].Edge;
				if (trims.Count > 1 && !firstEdge.IsLinear(tol))
				{
					Arc arc = Arc.Unset;
					Arc other = Arc.Unset;
					if (firstEdge.TryGetArc(out arc, deviation) || CurveUtilities.TryFitArc(firstEdge.ToNurbsCurve(), deviation, tol, angleTol, out arc))
					{
						int[] adjacent = firstEdge.AdjacentFaces();
						if (adjacent.Length == 2)
						{
							// The neighbour is the other face of the first edge. Every later edge
							// of the loop must lie on the same circle within deviation and touch
							// only this face or that neighbour.
							int otherFace = adjacent[0] == loop.Face.FaceIndex ? adjacent[1] : adjacent[0];
							bool sameArc = true;
							List<BrepEdge> loopEdges = trims.Select(x => x.Edge).ToList();
							foreach (BrepEdge loopEdge in loopEdges.Skip(first + 1))
							{
								if (loopEdge != null)
								{
									if (loopEdge.TryGetArc(out other, deviation) || CurveUtilities.TryFitArc(loopEdge, deviation, tol, angleTol, out other))
									{
										if (arc.Center.DistanceTo(other.Center) > deviation || Math.Abs(arc.Radius - other.Radius) > deviation)
										{
											sameArc = false;
											break;
										}
									}
									else
									{
										sameArc = false;
										break;
									}
									foreach (int faceIndex in loopEdge.AdjacentFaces())
									{
										if (faceIndex != otherFace && faceIndex != loop.Face.FaceIndex)
										{
											sameArc = false;
											break;
										}
									}
								}
							}
							if (sameArc)
							{
								edges = new List<Edge>();
								Polyline arcPolyline = new Polyline();
								List<int> arcIndices = new List<int>();
								// If the neighbour already segmented the first edge, the loop
								// reuses those cached segments, flipped per trim and face
								// orientation, so both faces share the same edges.
								if (edgeSegments.ContainsKey(firstEdge.EdgeIndex))
								{
									foreach (BrepTrim trim in trims)
									{
										BrepEdge trimEdge = trim.Edge;
										if (trimEdge != null)
										{
											List<Edge> segments = edgeSegments[trimEdge.EdgeIndex];
											if (segments.Count != 0)
											{
												bool trimReversed = trim.IsReversed();
												if (reversed)
													trimReversed = !trimReversed;
												if (trimReversed)
												{
													foreach (Edge segment in Enumerable.Reverse(segments))
													{
														arcIndices.Add(segment.End.Index);
														arcPolyline.Add(segment.End.Point);
														segment.AdjacentFace = face;
														edges.Add(segment);
													}
													continue;
												}
												foreach (Edge segment in segments)
												{
													arcIndices.Add(segment.Start.Index);
													arcPolyline.Add(segment.Start.Point);
													segment.AdjacentFace = face;
													edges.Add(segment);
												}
											}
										}
									}
									if (loopEdges.Count > 0)
									{
										arcPolyline.Add(arcPolyline[0]);
										return new FaceLoop(face, arcIndices, edges, arcPolyline);
									}
								}
								// Otherwise a full circle is built from the seam end of the
								// neighbour's outer loop that lies nearer the arc's centre. It
								// starts and ends at that seam vertex and is approximated within
								// half the deviation.
								foreach (BrepTrim trim in loop.Brep.Faces[otherFace].OuterLoop.Trims)
								{
									if (trim.TrimType == BrepTrimType.Seam)
									{
										BrepEdge seam = trim.Edge;
										if (seam != null)
										{
											bool atStart = seam.PointAtStart.DistanceTo(arc.Center) < seam.PointAtEnd.DistanceTo(arc.Center);
											Vector3d direction = (atStart ? seam.PointAtStart : seam.PointAtEnd) - arc.Center;
											arcPolyline = CurveUtilities.ArcToPolyline(new Arc(new Circle(new Plane(arc.Center, direction, Vector3d.CrossProduct(arc.Plane.Normal, direction)), arc.Radius), valleBex.TWOPI), 1, deviation / 2);
											int startIndex = atStart ? seam.StartVertex.VertexIndex : seam.EndVertex.VertexIndex;
											Vertex2 previous = graph.Vertices[startIndex];
											arcIndices.Add(startIndex);
											for (int i = 1; i < arcPolyline.Count - 1; i++)
											{
												Vertex2 vertex = new Vertex2(nextVertex++, arcPolyline[i]);
												graph.Vertices[vertex.Index] = vertex;
												edges.Add(new Edge(face, previous, vertex));
												arcIndices.Add(vertex.Index);
												previous = vertex;
											}
											edges.Add(new Edge(face, previous, graph.Vertices[startIndex]));
											// The circle's segments are cached under the first
											// edge. Later loop edges get empty lists, so faces
											// that read them afterwards add no duplicate points.
											edgeSegments[firstEdge.EdgeIndex] = edges;
											foreach (BrepEdge loopEdge in loopEdges.Skip(1))
											{
												if (loopEdge != null)
													edgeSegments[loopEdge.EdgeIndex] = new List<Edge>();
											}
											if (trims[0].IsReversed())
											{
												arcPolyline.Reverse();
												arcIndices.Reverse();
											}
											return new FaceLoop(face, arcIndices, edges, arcPolyline);
										}
									}
								}
							}
						}
					}
				}
			}
			foreach (BrepTrim trim in trims)
			{
				BrepEdge edge = trim.Edge;
				// Short edges are skipped, so their neighbouring edges meet directly at the shared
				// Brep vertices.
				if (edge != null && !(edge.EdgeCurve.GetLength() < options.ShortLineLength))
				{
					List<Edge> segments = GetEdgeSegments(edge, graph, face, options, 1, vertexMap, edgeSegments, ref nextVertex);
					if (segments != null)
					{
						// A reversed trim reads its segments from last to first and records each
						// segment's end, which is its start in loop order.
						if (trim.IsReversed())
						{
							foreach (Edge segment in Enumerable.Reverse(segments))
							{
								polyline.Add(segment.End.Point);
								indices.Add(segment.End.Index);
								edges.Add(segment);
							}
							continue;
						}
						foreach (Edge segment in segments)
						{
							polyline.Add(segment.Start.Point);
							indices.Add(segment.Start.Index);
							edges.Add(segment);
						}
					}
				}
			}
			// A loop with fewer than three segments gives null, and callers drop it.
			if (edges.Count < 3)
				return null;
			polyline.Add(polyline[0]);
			// A reversed face flips the points, indices and edges so that the loop follows the
			// face normal.
			if (reversed)
			{
				polyline.Reverse();
				indices.Reverse();
				edges.Reverse();
			}
			return new FaceLoop(face, indices, edges, polyline);
		}

		/// <summary>
		/// Appends each face boundary point that is not yet within tolerance of a point in the
		/// octree. The octree item is the point's index in vertices, so both stay aligned when they
		/// are shared across several sets.
		/// </summary>
		internal void CollectUniquePoints(List<Point3d> vertices, NodeOctree ocTree)
		{
			double tol = ModelContext.Tolerance;
			foreach(IfcFace face in CfsFaces)
			{
				foreach(Point3d p in face.GetBoundaryPoints(tol))
				{
					if(ocTree.FindPoint(p) == null)
					{
						ocTree.AddPoint(vertices.Count, p);
						vertices.Add(p);
					}
				}
			}
		}
		/// <summary>
		/// The first call keeps the original graph and faces. The face set is then replaced when
		/// OptimizeFaces produces merged faces. Both paths return null, so the change happens only
		/// in place.
		/// </summary>
		internal override List<IfcRepresentationItem> OptimizeGeometry(GeometryOptimizeOptions options)
		{
			Mesh mesh = ToMesh(new MeshingParameters() { Tolerance = options.DeviationTolerance });
			if(mOriginalBrep == null)
			{
				mOriginalBrep = new FaceGraph(this);
				mOriginalFaces = new SET<IfcFace>(CfsFaces.ToList());
			}
			NodeOctree oct = new NodeOctree(ModelContext.Tolerance);
			List<IfcFace> cfsFaces = OptimizeFaces(options, oct);
			if (cfsFaces == null)
				return null;
			mCfsFaces = new SET<IfcFace>(cfsFaces);
			return null;
		}
		/// <summary>
		/// Runs once per instance. Each face is optimized first. Faces that pass the bound check
		/// are welded into indexed polygons with shared edges and fitted planes, and
		/// MeshConverter.CollapseFaceEdges merges them into outlines. The set is rebuilt only when
		/// that lowers the face count, and faces with holes are carried over with rebuilt loops.
		/// </summary>
		internal List<IfcFace> OptimizeFaces(GeometryOptimizeOptions options, NodeOctree oct)
		{
			if (mOptimized)
				return null;
			mOptimized = true;
			List<IfcFace> loneFaces = new List<IfcFace>();
			foreach (IfcFace cfsFace in CfsFaces)
			{
				if (cfsFace != null)
				{
					cfsFace.Optimize(options, oct);
					// Only the first sorted bound decides. A poly loop with fewer than three
					// points keeps the face out of the merge and out of the rebuilt set.
					IfcPolyLoop loop = cfsFace.GetSortedBounds()[0].Bound as IfcPolyLoop;
					if (loop == null || loop.Polygon.Count >= 3)
						loneFaces.Add(cfsFace);
				}
			}
			double tol = ModelContext.Tolerance;
			FaceGraph mesh = new FaceGraph(this);
			Dictionary<string, MeshConverter.EdgeRecord> edges = new Dictionary<string, MeshConverter.EdgeRecord>();
			List<Point3d> vertices = new List<Point3d>();
			List<MeshConverter.EdgeKey> edgeKeys = new List<MeshConverter.EdgeKey>();
			List<List<int>> faces = new List<List<int>>();
			List<HashSet<int>> facesOfVertexList = new List<HashSet<int>>();
			List<Plane> planes = new List<Plane>();
			// vertices starts with the origin at index 0, so vertex numbers, which start at 1,
			// equal their list positions.
			int vertexCount = 1;
			BoundingBox bb = GetBoundingBox(false, tol);
			NodeOctree ocTree = new NodeOctree(tol, bb); 
			vertices.Add(new Point3d(0, 0, 0));
			List<IfcFace> keepFaces = new List<IfcFace>();
			HashSet<int> hasIncludes = new HashSet<int>();
			for (int i = 0; i < loneFaces.Count; i++)
			{
				IfcFace callingFace = loneFaces[i];
				// Only the first bound of each face is welded here. Faces with more bounds are
				// also added to keepFaces, and their indices are marked in hasIncludes.
				Polyline contour = callingFace.Bounds.First().Bound.Polyline(tol);
				if (contour != null)
				{
					Plane plane = CurveUtilities.FitPolylinePlane(contour, tol);
					// A contour that fits no plane within tol stops the optimization, and the set
					// stays as it was.
					if (!plane.IsValid)
						return null;
					planes.Add(plane);
					HashSet<int> faceInt = new HashSet<int>();
					List<int> FaceList = new List<int>(contour.Count);
					TreeNode<int, PointLocation> nodeStart = ocTree.FindPoint(contour[0]);
					if (nodeStart == null)
					{
						nodeStart = ocTree.AddPoint(vertexCount++, contour[0]);
						vertices.Add(contour[0]);
					}
					FaceList.Add(nodeStart.Item);
					for (int j = 1; j < contour.Count; j++)
					{
						TreeNode<int, PointLocation> nodeEnd = ocTree.FindPoint(contour[j]);
						if (nodeEnd == null)
						{
							nodeEnd = ocTree.AddPoint(vertexCount++, contour[j]);
							vertices.Add(contour[j]);
						}
						FaceList.Add(nodeEnd.Item);
						// The same edge key met for a third face aborts, since each edge record
						// may hold at most two faces.
						MeshConverter.EdgeKey edge = new MeshConverter.EdgeKey(nodeStart.Item, nodeEnd.Item);
						if (edges.TryGetValue(edge.Key, out MeshConverter.EdgeRecord record))
						{
							if (record.FaceIndices.Count > 1)
								return null;
							record.FaceIndices.Add(i);
							faceInt.Add(record.Index);
						}
						else
						{
							// A new edge records its length, its position in edgeKeys and the
							// index of the first face that uses it.
							edges.Add(edge.Key, new MeshConverter.EdgeRecord(nodeStart.vertex.Location.DistanceTo(nodeEnd.vertex.Location), edgeKeys.Count, i));
							faceInt.Add(edgeKeys.Count);
							edgeKeys.Add(edge);
						}
						nodeStart = nodeEnd;
					}
					if(callingFace.Bounds.Count > 1)
					{
						keepFaces.Add(callingFace);
						hasIncludes.Add(facesOfVertexList.Count);
					}
					facesOfVertexList.Add(faceInt);
					faces.Add(FaceList);
				}
			}
			List<List<Polyline>> contours = null;
			if(faces.Count == 0)
				return null;
			try
			{
				contours = MeshConverter.CollapseFaceEdges(edges, vertices, edgeKeys, faces, facesOfVertexList, planes, hasIncludes, bb, options.DeviationTolerance, options.Tolerance);
			}
			catch (Exception) { }
			// A collapse that fails or throws leaves contours null, and the faces are left
			// unchanged.
			if (contours != null)
			{
				// Example: 10 input faces that collapse into 4 outlines plus 1 kept face are
				// applied. 9 outlines plus 1 kept face are not.
				if (contours.Count + keepFaces.Count < loneFaces.Count)
				{
					List<IfcFace> newFaces = new List<IfcFace>();
					NodeOctree oc = new NodeOctree(tol);
					foreach (IfcFace keptFace in keepFaces)
					{
						List<IfcFaceBound> sortedBounds = keptFace.GetSortedBounds();
						List<IfcFaceBound> newBounds = new List<IfcFaceBound>();
						// Kept faces are rebuilt through one shared octree, so their loops reuse
						// points with the new outlines. An outer bound that splits into several
						// loops aborts the rebuild.
						List<IfcPolyLoop> loops = IfcPolyLoop.CreateLoopsFromPolyline(ModelContext, sortedBounds[0].Bound.Polyline(tol), oc, tol, null);
						if (loops.Count != 1)
							return null;
						newBounds.Add(new IfcFaceOuterBound(loops[0], true));
						foreach (IfcFaceBound innerBound in sortedBounds.Skip(1))
						{
							loops = IfcPolyLoop.CreateLoopsFromPolyline(ModelContext, innerBound.Bound.Polyline(tol), oc, tol, null);
							foreach (var innerLoop in loops)
								newBounds.Add(new IfcFaceBound(innerLoop, true));
						}
						newFaces.Add(new IfcFace(newBounds));
					}
					foreach (List<Polyline> outlines in contours)
					{
						List<IfcPolyLoop> pLP = IfcPolyLoop.CreateLoopsFromPolyline(ModelContext, outlines[0], oc, tol, null);
						// An outline that splits into several loops becomes one face per loop.
						// This is allowed only when the outline has no holes.
						if (pLP.Count > 1)
						{
							if (outlines.Count > 1)
								return null;
							newFaces.AddRange(pLP.ConvertAll(x=> new IfcFace(new IfcFaceOuterBound(x, true))));
							continue;
						}
						else if (pLP.Count == 1)
						{
							IfcFaceOuterBound faceI = new IfcFaceOuterBound(pLP[0], true);
							if (outlines.Count == 1)
							{
								newFaces.Add(new IfcFace(faceI));
								continue;
							}
							List<IfcFaceBound> faceB = new List<IfcFaceBound>() { faceI };
							foreach (Polyline hole in outlines.Skip(1))
							{
								List<IfcPolyLoop> pLP2 = IfcPolyLoop.CreateLoopsFromPolyline(ModelContext, hole, oc, tol, null);
								foreach(IfcPolyLoop holeLoop in pLP2)
									faceB.Add(new IfcFaceBound(holeLoop, true));
							}
							newFaces.Add(new IfcFace(faceB));
							continue;
						}
					}
					// The set is replaced in place, and the new list is returned as well.
					CfsFaces.Clear();
					CfsFaces.AddRange(newFaces);
					return newFaces;
				}
			}
			return null;

		}
		/// <summary>
		/// Appends every face's triangles to the given mesh, with vertices shared through the
		/// caller's octree.
		/// </summary>
		public void setMesh(ref Mesh mesh, double tol, NodeOctree ocTree)
		{
			foreach (IfcFace face in CfsFaces)
				face.TriangulateToMesh(mesh, tol, ocTree);
		}
		/// <summary>
		/// Gives one list of curves per face, one curve per bound, in the bound order of each face.
		/// </summary>
		internal List<List<Curve>> GetFaceBoundCurves(double tol)
		{
			List<List<Curve>> bounds = new List<List<Curve>>(mCfsFaces.Count);
			foreach (IfcFace face in CfsFaces)
				bounds.Add(face.Bounds.ToList().ConvertAll<Curve>(x => x.Bound.GetCurve(tol)));
			return bounds;
		}
		/// <summary>
		/// Triangulates every face into one mesh, sharing vertices through the octree, and returns
		/// null when nothing was produced. A copy with planar ngons added is returned instead when
		/// at least one ngon forms and the copy stays valid.
		/// </summary>
		protected override Mesh getMeshWorker(GeometryGenerateOptions options)
		{
			Mesh mesh = new Mesh();
			double tol = options.Tolerance;
			NodeOctree ocTree = new NodeOctree(tol);
			foreach (IfcFace face in CfsFaces)
				face.TriangulateToMesh(mesh, tol, ocTree);
			if (mesh.Faces.Count == 0)
				return null;
			Mesh m2 = mesh.DuplicateMesh();
			if (m2.Ngons.AddPlanarNgons(tol) > 0)
				if (m2.IsValid)
					return m2;
			return mesh;
		}
		/// <summary>
		/// With merging on, coplanar mesh faces are grouped into polyline lists, outline first and
		/// holes after, and each list becomes poly loop faces. A failure or exception falls back to
		/// one face per mesh face. A quad stays a quad unless TriangulateNonPlanarQuads is set and
		/// d lies tol or more off the plane through a, b and c.
		/// </summary>
		internal static List<IfcFace> CreateFacesFromMesh(DatabaseIfc m, Mesh mesh, GeometryToIfcOptions options)
		{
			List<IfcFace> ifcFaces = new List<IfcFace>();
			bool merge = options.MergeMeshCoPlanarFaces;
			while (true)
			{
				if (merge)
				{
					try
					{
						List<List<Polyline>> contours = MeshConverter.BuildMeshEdgeGroups(mesh, true, m.Tolerance, Math.Min(m.Tolerance, 1e-7));
						if (contours != null)
						{
							NodeOctree oc = new NodeOctree(m.Tolerance);
							foreach (List<Polyline> polylist in contours)
							{
								List<IfcPolyLoop> loops = IfcPolyLoop.CreateLoopsFromPolyline(m, polylist[0], oc, options.DeviationTolerance, null);
								if (loops.Count > 1)
									ifcFaces.AddRange(loops.Select(x => new IfcFace(new IfcFaceOuterBound(x, true))));
								else if (loops.Count == 1)
								{
									IfcFaceOuterBound outer = new IfcFaceOuterBound(loops[0], true);
									if (polylist.Count == 1)
									{
										ifcFaces.Add(new IfcFace(outer));
										continue;
									}
									List<IfcFaceBound> bounds = new List<IfcFaceBound>() { outer };
									foreach (Polyline poly in polylist.Skip(1))
										foreach (IfcPolyLoop plylp in IfcPolyLoop.CreateLoopsFromPolyline(m, poly, oc, options.DeviationTolerance, null))
											bounds.Add(new IfcFaceBound(plylp, true));
									ifcFaces.Add(new IfcFace(bounds));
								}
							}
							return ifcFaces;
						}
					}
					catch (Exception) { }
				}
				// The fallback works on a copy with unused vertices removed, so each Cartesian
				// point matches a mesh vertex index one to one.
				mesh = mesh.DuplicateMesh();
				mesh.Vertices.CullUnused();
				List<IfcCartesianPoint> points = new List<IfcCartesianPoint>(mesh.Vertices.Count);
				Point3d[] vertices = mesh.Vertices.ToPoint3dArray();
				double tol = m.Tolerance;
				foreach (Point3d vertex in vertices)
					points.Add(new IfcCartesianPoint(m, vertex));
				for (int meshIndex = 0; meshIndex < mesh.Faces.Count; meshIndex++)
				{
					MeshFace meshFace = mesh.Faces.GetFace(meshIndex);
					IfcPolyLoop loop = null;
					if (meshFace.IsQuad)
					{
						if (!options.TriangulateNonPlanarQuads)
							loop = new IfcPolyLoop(points[meshFace.A], points[meshFace.B], points[meshFace.C], points[meshFace.D]);
						else
						{
							Point3d a = vertices[meshFace.A], b = vertices[meshFace.B], c = vertices[meshFace.C], d = vertices[meshFace.D];
							Plane abc = new Plane(a, b, c);
							if (d.DistanceTo(abc.ClosestPoint(d)) < tol)
								loop = new IfcPolyLoop(points[meshFace.A], points[meshFace.B], points[meshFace.C], points[meshFace.D]);
							else
							{
								// When a to c is shorter than b to d, the quad becomes triangles
								// A-B-D and B-C-D. Otherwise it becomes A-B-C and C-D-A.
								if (a.DistanceTo(c) < b.DistanceTo(d))
								{
									IfcFaceOuterBound b1 = new IfcFaceOuterBound(new IfcPolyLoop(points[meshFace.A], points[meshFace.B], points[meshFace.D]), true);
									ifcFaces.Add(new IfcFace(b1));
									loop = new IfcPolyLoop(points[meshFace.B], points[meshFace.C], points[meshFace.D]);
								}
								else
								{
									IfcFaceOuterBound b1 = new IfcFaceOuterBound(new IfcPolyLoop(points[meshFace.A], points[meshFace.B], points[meshFace.C]), true);
									ifcFaces.Add(new IfcFace(b1));
									loop = new IfcPolyLoop(points[meshFace.C], points[meshFace.D], points[meshFace.A]);
								}
							}
						}
					}
					else
						loop = new IfcPolyLoop(points[meshFace.A], points[meshFace.B], points[meshFace.C]);
					IfcFaceOuterBound bound = new IfcFaceOuterBound(loop, true);
					ifcFaces.Add(new IfcFace(bound));
				}
				return ifcFaces;
			}
		}
		/// <summary>
		/// Uses tol as both the tolerance and the deviation, with the given face limit.
		/// </summary>
		internal Brep ToBrep2(int maxFaces, bool FaceAsServed, double tol, double angTol)
		{
			return GetBrep(new GeometryGenerateOptions(tol, tol, angTol) { MaxFacesFacetedAsBrep = maxFaces }, FaceAsServed) ;
		}
		/// <summary>
		/// Returns a copy of the cached Brep when one exists. A positive MaxFacesFacetedAsBrep
		/// below the face count gives null with a message, and more than 500 faces prints a
		/// warning.
		/// </summary>
		internal Brep GetBrep(GeometryGenerateOptions options, bool FaceAsServed)
		{
			if (mBrep != null)
				return mBrep.DuplicateBrep();
			if (options.MaxFacesFacetedAsBrep > 0 && mCfsFaces.Count > options.MaxFacesFacetedAsBrep)
			{
				valleBex.printMessage("IfcConnectedFaceSet with " + mCfsFaces.Count.ToString() + " faces exceeds MaxFacesFacetedAsBrep of " + options.MaxFacesFacetedAsBrep.ToString() + ". Related Entity: " + StepId.ToString());
				return null;
			}
			if (mCfsFaces.Count > 500)
				valleBex.printMessage("Caching a brep from an IfcConnectedFaceSet with " + mCfsFaces.Count.ToString() + " faces. Related Entity: " + StepId.ToString() + ". Consider setting MaxFacesFacetedAsBrep to optimize.");
			Brep b = createFacedBrep(options, FaceAsServed);
			if (b != null && b.IsValid)
				return b.DuplicateBrep();
			List<IfcFace> faces = mCfsFaces.ToList();
			NodeOctree octree = new NodeOctree(ModelContext.Tolerance);
			b = createFacedBrep(options, FaceAsServed);
			mOptimized = false;
			CfsFaces.Clear();
			CfsFaces.AddRange(faces);
			if (b != null)
				return b.DuplicateBrep();
			return null;
		}
		private Brep createFacedBrep(GeometryGenerateOptions options, bool FaceAsServed)
		{
			List<IfcFace> outer = CfsFaces.ToList();
			return null;
		}
		/// <summary>
		/// Tessellates each face from its sorted bounds into one mesh, with vertices shared through
		/// an octree. One-bound faces first try direct triangles and quads, then a planar Brep at
		/// tol, then projection onto a plane fitted within the deviation. Faces with several bounds
		/// build one planar Brep from all their contours. A face that cannot be handled makes the
		/// whole result null.
		/// </summary>
		internal Mesh GenerateMesh(GeometryGenerateOptions options)
		{
			double tol = options.Tolerance;
			Mesh mesh = new Mesh();
			NodeOctree myOctree = new NodeOctree(tol) { NextIndex = -1 };
			MeshConverter.MeshSettings settings = new MeshConverter.MeshSettings(tol) { MinTolerance = options.DeviationTolerance, ConvertToQuads = false };
			Polyline contour;
			bool appliedBrep;
			Brep[] b;
			Brep brep;
			Plane plane;
			List<int> contourInds;
			foreach (IfcFace face in CfsFaces)
			{
				List<IfcFaceBound> bounds = face.GetSortedBounds();
				if (bounds == null || bounds.Count < 1)
					continue;
				IfcFaceBound faceBound = bounds[0];
				if (bounds.Count == 1)
				{
					IfcLoop loop = faceBound.Bound;
					if (loop == null)
						continue;
					contour = loop.Polyline(tol) ;
					if (contour == null)
						continue;
					// A bound with Orientation false runs against the face, so its contour is
					// reversed.
					if (faceBound.Orientation == false)
						contour.Reverse();
					contour = CurveUtilities.SimplifyPolyline(contour, options.DeviationTolerance);
					// Contours are treated as closed, with the last point repeating the first.
					// Four points make a triangle and five a quad, both added directly. Fewer than
					// four are skipped.
					if (contour.Count < 4)
						continue;
					if (contour.Count < 6)
					{
						contourInds = new List<int>();
						foreach (Point3d p in contour.Take(contour.Count - 1))
						{
							TreeNode<int, PointLocation> node = myOctree.FindPoint(p);
							if (node != null)
								contourInds.Add(node.Item);
							else
							{
								myOctree.AddPoint(myOctree.NextIndex + 1, p);
								mesh.Vertices.Add(p);
								contourInds.Add(myOctree.NextIndex);
							}
						}
						if (contourInds.Count == 3)
							mesh.Faces.AddFace(contourInds[0], contourInds[1], contourInds[2]);
						else
							mesh.Faces.AddFace(contourInds[0], contourInds[1], contourInds[2], contourInds[3]);
						continue;
					}

					brep = null;
					b = Brep.CreatePlanarBreps(new PolylineCurve(contour), tol);
					if (b != null && b.Length == 1)
						brep = b[0];
					plane = CurveUtilities.FitPolylinePlane(contour, tol);
					if (brep != null && plane.IsValid)
					{
						string info = "";
						MeshConverter.TryBuildTessellatedFace(brep, plane, contour,
							new List<IEnumerable<Point3d>>() { contour }, myOctree, settings, null, ref mesh, ref info);
						continue;
					}
					// A contour that is not planar within tol is projected onto a plane fitted
					// within the deviation, and tessellation is tried again.
					plane = CurveUtilities.FitPolylinePlane(contour, options.DeviationTolerance);
					appliedBrep = false;
					if (plane.IsValid)
					{
						List<Point3d> newContour = new List<Point3d>();
						foreach (Point3d pt in contour)
						{
							Point3d cp = plane.ClosestPoint(pt);
							newContour.Add(cp);
						}
						b = Brep.CreatePlanarBreps(new PolylineCurve(newContour), options.DeviationTolerance);
						if (b != null && b.Length == 1)
						{
							brep = b[0];
							string info = "";
							if (MeshConverter.TryBuildTessellatedFace(brep, plane, newContour, new List<IEnumerable<Point3d>>() { contour }, myOctree, settings, contour.ToList(), ref mesh, ref info))
								appliedBrep = true;
						}
					}
					// A face that was not tessellated but still fits some plane is skipped. Only a
					// contour that fits no plane at all abandons the mesh.
					if (appliedBrep || Plane.FitPlaneToPoints(contour, out Plane fitted) != PlaneFitResult.Failure)
						continue;
					return null;
				} else
				{
					List<Polyline> allContours = new List<Polyline>() ;
					foreach(IfcFaceBound bound in bounds)
					{
						IfcLoop loop = bound.Bound;
						if (loop == null)
							continue;
						Polyline cntr = loop.Polyline(tol) ;
						if (cntr == null)
							continue;
						if (bound.Orientation == false)
							cntr.Reverse();
						allContours.Add(cntr);
					}

					// All contours of the face build one planar Brep, and the first contour
					// defines the plane.
					Brep[] bs = Brep.CreatePlanarBreps(allContours.Select<Polyline, PolylineCurve>(x => new PolylineCurve(x)), options.DeviationTolerance);
					Brep br = bs != null && bs.Length > 0 ? bs[0] : null;
					string errorInfo = "";
					Plane p = CurveUtilities.FitPolylinePlane(allContours[0], tol);
					// When that fails, every contour is projected onto a plane fitted within the
					// deviation. If that still gives no single Brep, the mesh is abandoned.
					if (br == null || !p.IsValid)
					{
						p = CurveUtilities.FitPolylinePlane(allContours[0], options.DeviationTolerance);
						if (p.IsValid)
						{
							List<Point3d> points = new List<Point3d>();
							List<Polyline> contours1 = new List<Polyline>();
							foreach (Polyline cont in allContours)
							{
								Polyline cl = new Polyline();
								foreach (Point3d pt in cont)
								{
									Point3d cp = p.ClosestPoint(pt);
									cl.Add(cp);
									points.Add(cp);
								}
								contours1.Add(cl);
							}
							bs = Brep.CreatePlanarBreps(contours1.Select<Polyline, PolylineCurve>(x => new PolylineCurve(x)), options.DeviationTolerance);
							if (bs != null && bs.Length == 1)
							{
								MeshConverter.TryBuildTessellatedFace(bs[0], p, points, contours1.Select<Polyline, Polyline>(x => x), myOctree, settings, allContours.SelectMany<Polyline, Point3d>(x => x).ToList(), ref mesh, ref errorInfo);
								continue;
							}
						}
						return null;
					}
					MeshConverter.TryBuildTessellatedFace(br, p, allContours.SelectMany<Polyline, Point3d>(x=> x), allContours.Select<Polyline, Polyline>(x=> x),
						myOctree, new MeshConverter.MeshSettings(tol) { MinTolerance = tol, ConvertToQuads = false }, null, ref mesh, ref errorInfo);
				}
			}
			// adjustMesh runs once, on the finished mesh, after every face has been added.
			adjustMesh(mesh, options);
			return mesh;
		}
	}
}
