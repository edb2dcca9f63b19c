/*
 * Builds a face adjacency graph from an IFC connected face set, an IFC polygonal face set or a
 * Rhino mesh, and turns it back into IFC faces, a polygonal face set or a simpler solid. Each
 * constructor passes face loops to AddLoop, which resolves corners to shared vertices by index and
 * then by an octree position search, records edges by key and links the two faces on either side
 * of a reused edge. BuildRepresentationItems splits the graph into connected components and asks
 * each one for a solid through BuildSolid. BuildSolid tries extrusions between pairs of cap faces
 * through simpleExtrusion and, if none works, a sweep along the rings found by completeLocalPath.
 * Each solid-building step returns null when its test fails, and a single null component makes the
 * whole result null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenviNia.Ifc;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using ZenviNia.Geometry;

/// <summary>
/// Faces link to each other through AdjacentFaces, which is filled only in AddLoop when a later
/// loop reuses an edge key, so adjacency follows shared vertex pairs after vertex merging.
/// </summary>
class FaceGraph
{
    /// <summary>
    /// Holds the transform passed to the IFC constructors; the other constructors leave it at
    /// identity.
    /// </summary>
    private Transform _Transform = Transform.Identity;
    /// <summary>
    /// Keyed by Edge.GetKey. An edge whose AdjacentFace is still null was reached by only one loop,
    /// which is what IsClosed and GetBoundaryLines test.
    /// </summary>
    internal Dictionary<string, Edge> Edges = new Dictionary<string, Edge>();
    /// <summary>
    /// Several keys can point at one Vertex2, because AddLoop also stores a merged vertex under the
    /// incoming index, so Values can repeat an instance while loops record only the surviving
    /// vertex's own Index.
    /// </summary>
    internal Dictionary<int, Vertex2> Vertices = new Dictionary<int, Vertex2>();
    internal Dictionary<int, Face> Faces = new Dictionary<int, Face>();

    internal FaceGraph(IfcConnectedFaceSet fs) : this(fs, Transform.Identity)
    {
    }
    internal FaceGraph(IfcConnectedFaceSet fs, Transform fsTrans)
    {
        _Transform = fsTrans;
        // Falls back to 0.00001 when the face set has no model context; the same value sets both
        // the octree merge distance and the plane-fit tolerance.
        double tol = (fs.ModelContext == null ? 0.00001 : fs.ModelContext.Tolerance);
        NodeOctree tree = new NodeOctree(tol);
        foreach (IfcFace f in fs.CfsFaces)
        {
            // Only the first sorted bound decides the face plane, but every bound is later added
            // as a loop in sorted order, so Loops[0] is that first bound.
            List<IfcFaceBound> bounds = f.GetSortedBounds();
            if (bounds[0].Bound != null)
            {
                Polyline pl = bounds[0].Bound.Polyline(tol);
                // A closed triangle has four polyline points, so fewer than four means fewer than
                // three corners and the face is dropped with no loop.
                if (pl == null || pl.Count < 4)
                    continue;
                Plane pln = CurveUtilities.FitPolylinePlane(pl, tol);
                // An outline with no fittable plane still makes a face, with Vector3d.Unset as its
                // normal.
                Face fc = new Face(this, f.StepId, pln.IsValid ? pln.Normal : Vector3d.Unset);
                foreach (IfcFaceBound fb in bounds)
                {
                    // One bound that is not an IfcPolyLoop empties Faces and stops construction,
                    // so BuildRepresentationItems later returns null; Vertices and Edges keep
                    // whatever was added before.
                    if (!(fb.Bound is IfcPolyLoop pLoop))
                    {
                        Faces.Clear();
                        return;
                    }
                    // Each vertex takes the StepId of its IfcCartesianPoint as index, so a point
                    // shared by two faces resolves by key before any distance test.
                    List<Vertex2> fVertices = pLoop.Polygon.Select(x => new Vertex2(x.StepId, x.Location)).ToList();
                    // Points stay untransformed here; AddLoop applies fsTrans only for octree
                    // matching and for the loop polyline.
                    AddLoop(fc, fVertices, tree, fsTrans);
                }
            }
        }
    }

    internal FaceGraph(IfcPolygonalFaceSet pfs, Transform fsTrans)
    {
        // Item1 holds the coordinates and Item2 one Vertex2 per coordinate, in the same order.
        Tuple<List<Point3d>, List<Vertex2>> pfsData = new Tuple<List<Point3d>, List<Vertex2>>(pfs.Coordinates.Points(), new List<Vertex2>());
        _Transform = fsTrans;
        double tol = (pfs.ModelContext == null ? 0.00001 : pfs.ModelContext.Tolerance);
        NodeOctree tree = new NodeOctree(tol);
        // Numbering starts at 1 to match CoordIndex, which is read below as x - 1; CoordIndex 3
        // picks Item1[2] and the vertex numbered 3.
        int c = 1;
        foreach (Point3d pt in pfsData.Item1) //This seems to be a 1-based array
        {
            Vertex2 fVert = new Vertex2(c++, pt);
            pfsData.Item2.Add(fVert);
            // Every coordinate is registered and put in the octree before any face is read, so
            // AddLoop finds each corner by key and never merges two coordinates of this set by
            // distance.
            Vertices[fVert.Index] = fVert;
            tree.AddNode(new TreeNode<int, PointLocation>(fVert.Index, new PointLocation(pt)));
        }
        foreach (IfcIndexedPolygonalFace ipf in pfs.Faces)
        {
            Polyline pl = new Polyline(ipf.CoordIndex.Select(x => pfsData.Item1[x - 1]));
            // Repeating the first point closes the outline, so the plane fit sees a closed polygon
            // and the four-point test means at least three corners.
            pl.Add(pl[0]);
            if (pl == null || pl.Count < 4)
                continue;
            Plane pln = CurveUtilities.FitPolylinePlane(pl, tol);
            Face fc = new Face(this, ipf.StepId, pln.IsValid ? pln.Normal : Vector3d.Unset);
            List<Vertex2> fVertices = ipf.CoordIndex.ConvertAll(x => pfsData.Item2[x - 1]);
            // The outer loop goes in first, so Loops[0] is the outer boundary and each void
            // follows as a later loop of the same Face.
            AddLoop(fc, fVertices, tree, fsTrans);
            if (ipf is IfcIndexedPolygonalFaceWithVoids)
            {
                foreach (List<int> coords in ((IfcIndexedPolygonalFaceWithVoids)ipf).InnerCoordIndices)
                {
                    fVertices = coords.ConvertAll(x => pfsData.Item2[x - 1]);
                    AddLoop(fc, fVertices, tree, fsTrans);
                }
            }
        }
    }

    internal FaceGraph(Mesh mesh, double tol)
    {
        // Mesh vertices are numbered from 0 and all registered up front, so AddLoop matches every
        // corner by key, the octree stays empty, and coincident but distinct mesh vertices stay
        // separate.
        Point3d[] points = mesh.Vertices.ToPoint3dArray();
        int c = 0;
        foreach (Point3d pt in points)
        {
            Vertices[c] = new Vertex2(c, pt);
            c++;
        }
        NodeOctree tree = new NodeOctree(tol);
        c = 0;
        // With ngons present, GetNgonAndFacesEnumerable yields each ngon plus each face outside
        // any ngon, and the early return skips the per-face loop below.
        if (mesh.Ngons.Count > 0)
        {
            foreach (MeshNgon ngon in mesh.GetNgonAndFacesEnumerable())
            {
                List<Vertex2> fVertices = new List<Vertex2>();
                foreach (uint index in ngon.BoundaryVertexIndexList())
                    fVertices.Add(Vertices[(int)index]);
                // The normal comes from the first three boundary vertices only; collinear ones
                // give an invalid plane, whose normal is stored as it is. Face ids are the running
                // counter c.
                Plane pln = new Plane(fVertices[0].Point, fVertices[1].Point, fVertices[2].Point);
                Face fc = new Face(this, c, pln.Normal);
                AddLoop(fc, fVertices, tree, Transform.Identity);
                c++;
            }
            return;
        }
        foreach (MeshFace mf in mesh.Faces)
        {
            List<Vertex2> fVertices = new List<Vertex2>();
            fVertices.Add(Vertices[mf.A]);
            fVertices.Add(Vertices[mf.B]);
            fVertices.Add(Vertices[mf.C]);
            // A quad adds its fourth corner; a triangle's D is not used.
            if (mf.IsQuad)
                fVertices.Add(Vertices[mf.D]);
            Plane pln = new Plane(fVertices[0].Point, fVertices[1].Point, fVertices[2].Point);
            Face fc = new Face(this, c, pln.Normal);
            AddLoop(fc, fVertices, tree, Transform.Identity);
            c++;
        }
    }

    internal FaceGraph()
    {
    }

    /// <summary>
    /// True when every edge has a second face; a graph with no edges counts as closed.
    /// </summary>
    internal bool IsClosed()
    {
        foreach (Edge edge in Edges.Values)
        {
            if (edge.AdjacentFace == null)
                return false;
        }
        return true;
    }

    /// <summary>
    /// Flood-fills faces through segFinder, which receives the component being built and the
    /// visited set; segFinderCheck is shared by all components, so no face is placed in two
    /// results.
    /// </summary>
    internal List<FaceGraph> SplitComponents()
    {
        HashSet<int> segFinderCheck = new HashSet<int>();
        HashSet<int> remaining = new HashSet<int>();
        foreach (int key in Faces.Keys)
            remaining.Add(key);
        List<FaceGraph> results = new List<FaceGraph>();
        while (remaining.Count > 0)
        {
            FaceGraph subface = new FaceGraph();
            // Each outer pass seeds a new component from any face not yet visited.
            int start = remaining.First();
            segFinderCheck.Add(start);
            remaining.Remove(start);
            Face seg = Faces[start];
            subface.Faces[start] = seg;
            List<int> indices = seg.segFinder(subface, segFinderCheck);
            HashSet<int> pending = new HashSet<int>();
            foreach (int x in indices)
                pending.Add(x);
            while (pending.Count > 0)
            {
                int i = pending.First();
                pending.Remove(i);
                // segFinder may return faces that were already visited; these are skipped, so the
                // fill ends once no new face appears.
                if (!segFinderCheck.Contains(i))
                {
                    seg = Faces[i];
                    segFinderCheck.Add(i);
                    remaining.Remove(i);
                    subface.Faces[i] = seg;
                    indices = seg.segFinder(subface, segFinderCheck);
                    foreach (int x in indices)
                        pending.Add(x);
                }
            }
            results.Add(subface);
            foreach (int x in indices)
                remaining.Remove(x);
        }
        return results;
    }

    /// <summary>
    /// Draws the graph into a Rhino document for inspection: a named point and dot per vertex key,
    /// a line per edge with its key placed a quarter of the way from Start so the label shows
    /// direction, and each face's first loop as a polyline.
    /// </summary>
    internal void BakeToDocument(RhinoDoc doc)
    {
        // One attributes object is reused and only its Name changes between adds; merged vertex
        // keys draw the same point again under each key.
        ObjectAttributes attributes = doc.CreateDefaultAttributes();
        foreach (Vertex2 vertex in Vertices.Values)
        {
            attributes.Name = vertex.Index.ToString();
            doc.Objects.AddPoint(vertex.Point, attributes);
            doc.Objects.AddTextDot(attributes.Name, vertex.Point);
        }
        foreach (Edge edge in Edges.Values)
        {
            attributes.Name = edge.Key;
            doc.Objects.AddLine(edge.Start.Point, edge.End.Point, attributes);
            Vector3d vector = edge.End.Point - edge.Start.Point;
            doc.Objects.AddTextDot(attributes.Name, edge.Start.Point + 0.25 * vector);
        }
        foreach (Face face in Faces.Values)
        {
            attributes.Name = StringTable.Get(10130) + face.StepId.ToString();
            doc.Objects.AddPolyline(face.Loops[0].boundary, attributes);
        }
    }

    /// <summary>
    /// Renumbers vertices to consecutive 1-based indices in dictionary order, then appends to
    /// stepIds the ids of the point list, each written face and the face set, in that order.
    /// </summary>
    internal IfcPolygonalFaceSet ToPolygonalFaceSet(DatabaseIfc m, List<int> stepIds)
    {
        Dictionary<int, int> indexMap = new Dictionary<int, int>();
        List<Point3d> points = new List<Point3d>();
        int index = 1;
        // Every key gets its own point, so a vertex stored under extra keys is written once per
        // key; loops reference only the surviving index.
        foreach (Vertex2 vertex in Vertices.Values)
        {
            points.Add(vertex.Point);
            indexMap[vertex.Index] = index++;
        }
        IfcCartesianPointList3D pointList = new IfcCartesianPointList3D(m, points);
        stepIds.Add(pointList.StepId);
        List<IfcIndexedPolygonalFace> faces = new List<IfcIndexedPolygonalFace>(Faces.Count);
        foreach (Face face in Faces.Values)
        {
            List<List<int>> inner = new List<List<int>>();
            List<int> outer = null;
            foreach (FaceLoop loop in face.Loops)
            {
                List<int> indices = new List<int>();
                int last = -1;
                // Unmapped indices and consecutive repeats are dropped. With 5→1, 7→2, 9→3, the
                // indices [5,7,7,9,5] give [1,2,3,1], and the step below trims this to [1,2,3].
                foreach (int i in loop.CoordIndices)
                {
                    int mapped;
                    if (indexMap.TryGetValue(i, out mapped) && last != mapped)
                        indices.Add(mapped);
                    last = mapped;
                }
                // Drops a closing repeat of the first index.
                if (indices[indices.Count - 1] == indices[0])
                    indices.RemoveAt(indices.Count - 1);
                // Loops with fewer than three indices are discarded; the first loop that survives
                // becomes the outer boundary, even when Loops[0] itself was discarded.
                if (indices.Count >= 3)
                {
                    if (outer == null)
                        outer = indices;
                    else
                        inner.Add(indices);
                }
            }
            if (outer != null)
            {
                if (inner.Count > 0)
                    faces.Add(new IfcIndexedPolygonalFaceWithVoids(m, outer, inner));
                else if (outer.Count > 2)
                    faces.Add(new IfcIndexedPolygonalFace(m, outer));
            }
            else if (inner.Count == 1 && inner[0].Count > 2)
                faces.Add(new IfcIndexedPolygonalFace(m, inner[0]));
        }
        stepIds.AddRange(faces.ConvertAll(x => x.StepId));
        IfcPolygonalFaceSet result = new IfcPolygonalFaceSet(pointList, faces);
        // The Closed flag is set only when every edge has two faces.
        if (IsClosed())
            result.Closed = true;
        stepIds.Add(result.StepId);
        return result;
    }

    /// <summary>
    /// Creates one IfcCartesianPoint per vertex key, then one IfcFace per face, with the first loop
    /// as the outer bound and the others as inner bounds.
    /// </summary>
    internal List<IfcFace> ToIfcFaces(DatabaseIfc m)
    {
        Dictionary<int, IfcCartesianPoint> points = new Dictionary<int, IfcCartesianPoint>();
        foreach (Vertex2 vertex in Vertices.Values)
        {
            IfcCartesianPoint cp = new IfcCartesianPoint(m, vertex.Point);
            points[vertex.Index] = cp;
        }
        List<IfcFace> result = new List<IfcFace>();
        foreach (Face face in Faces.Values)
        {
            if (face.Loops.Count == 0)
                continue;
            FaceLoop outer = face.Loops[0];
            List<IfcCartesianPoint> loopPoints = new List<IfcCartesianPoint>();
            // Seeding last with the final index drops a closing repeat. [3,4,4,6,3] yields 4,6,3,
            // while an open [3,4,6] keeps all three.
            int last = outer.CoordIndices.Last();
            foreach (int i in outer.CoordIndices)
            {
                if (last != i)
                {
                    loopPoints.Add(points[i]);
                    last = i;
                }
            }
            // Fewer than three distinct outer points gives no face at all, voids included.
            if (loopPoints.Count <= 2)
                continue;
            IfcFace ifcFace = new IfcFace(new IfcFaceOuterBound(new IfcPolyLoop(loopPoints), true));
            foreach (FaceLoop loop in face.Loops.Skip(1))
            {
                // Inner bounds are written as stored, without the repeat filtering used for the
                // outer bound.
                IfcFaceBound bound = new IfcFaceBound(new IfcPolyLoop(loop.CoordIndices.Select(x => points[x])), true);
                ifcFace.Bounds.Add(bound);
            }
            result.Add(ifcFace);
        }
        return result;
    }

    /// <summary>
    /// Collects edges that only one loop used; the list is empty exactly when IsClosed returns
    /// true.
    /// </summary>
    internal List<Line> GetBoundaryLines()
    {
        List<Line> result = new List<Line>();
        foreach (Edge edge in Edges.Values)
        {
            if (edge.AdjacentFace == null)
                result.Add(new Line(edge.Start.Point, edge.End.Point));
        }
        return result;
    }

    /// <summary>
    /// Adds one closed loop to fc. Each corner is resolved by Vertices key, then by an octree point
    /// near the remapped position; a hit also stores the found vertex under the new key. Each
    /// segment from the previous corner becomes an edge, and the loop stores indices, edges and the
    /// remapped polyline, while vertex points stay untransformed.
    /// </summary>
    internal void AddLoop(Face fc, List<Vertex2> fVertices, NodeOctree tree, Transform remap)
    {
        // Loops with fewer than three corners are ignored and leave fc without that loop.
        if (fVertices.Count < 3)
            return;
        // The walk starts from the last corner, so the first segment closes the loop: corners
        // a,b,c give the segments c-a, a-b and b-c.
        Vertex2 vi = fVertices[fVertices.Count - 1];
        Vertex2 found = null;
        if (Vertices.TryGetValue(vi.Index, out found))
            vi = found;
        else
        {
            Point3d pt = vi.Point;
            pt.Transform(remap);
            TreeNode<int, PointLocation> testNode = tree.FindPoint(pt);
            if (testNode == null)
            {
                Vertices.Add(vi.Index, vi);
                // The tree holds remapped positions, so later matches are measured in the
                // transformed frame.
                tree.AddPoint(vi.Index, pt);
            }
            else
            {
                Vertices.Add(vi.Index, Vertices[testNode.Item]);
                vi = Vertices[testNode.Item];
            }
        }
        List<int> coordIndices = new List<int>();
        List<Edge> fEdges = new List<Edge>();
        Polyline pl = new Polyline();
        for (int j = 0; j < fVertices.Count; ++j)
        {
            Vertex2 vj = fVertices[j];
            Point3d pt = vj.Point;
            pt.Transform(remap);
            if (Vertices.TryGetValue(vj.Index, out found))
                vj = found;
            else
            {
                TreeNode<int, PointLocation> testNode = tree.FindPoint(pt);
                if (testNode == null)
                {
                    Vertices.Add(vj.Index, vj);
                    tree.AddPoint(vj.Index, pt);
                }
                else
                {
                    Vertices.Add(vj.Index, Vertices[testNode.Item]);
                    vj = Vertices[testNode.Item];
                }
            }
            // The index is recorded even when the segment is skipped below, so CoordIndices can
            // hold consecutive repeats, which both exporters filter out.
            coordIndices.Add(vj.Index);
            int i1 = 0, i2 = 0;
            // GetKey also fills i1 and i2 with the vertex keys used when a new edge is built.
            string name = Edge.GetKey(vi, vj, ref i1, ref i2);
            // An empty key skips the segment and leaves vi unchanged, so the next segment starts
            // from the same earlier corner and the polyline gets no point for vj.
            if (!string.IsNullOrEmpty(name))
            {
                Edge edge = null;
                // A key that already exists means an earlier loop produced this edge. fc becomes
                // its second face and the two faces are linked both ways, once; a third loop on
                // the same key overwrites AdjacentFace.
                if (Edges.TryGetValue(name, out edge))
                {
                    edge.AdjacentFace = fc;
                    if (!fc.AdjacentFaces.Contains(edge.Face))
                    {
                        fc.AdjacentFaces.Add(edge.Face);
                        edge.Face.AdjacentFaces.Add(fc);
                    }
                }
                else
                    edge = new Edge(fc, Vertices[i1], Vertices[i2]);
                fEdges.Add(edge);
                pl.Add(pt);
                vi = vj;
            }
        }
        // A loop whose segments were all skipped is not stored, so code that reads Loops[0] relies
        // on at least one segment surviving.
        if (pl.Count > 0)
        {
            pl.Add(pl[0]);
            fc.Loops.Add(new FaceLoop(fc, coordIndices, fEdges, pl));
        }
    }

    /// <summary>
    /// Builds one solid per connected component. The π/6 (30°) grouping angle is passed on to
    /// ApproximateCurve. A component that yields no solid makes the whole call return null instead
    /// of a partial list.
    /// </summary>
    internal List<ZenviNia.Ifc.IfcRepresentationItem> BuildRepresentationItems(DatabaseIfc m, ZenviNia.Ifc.IfcRepresentationItem.GeometryOptimizeOptions options)
    {
        double minGroupAngle = Math.PI / 6;
        if (Faces.Count == 0)
            return null;
        List<FaceGraph> faces = SplitComponents();
        List<ZenviNia.Ifc.IfcRepresentationItem> result = new List<ZenviNia.Ifc.IfcRepresentationItem>();
        ZenviNia.Ifc.IfcRepresentationItem.ExtrusionOptions opt = new ZenviNia.Ifc.IfcRepresentationItem.ExtrusionOptions(options) { MinGroupAngle = minGroupAngle };
        opt.ExtrusionFaceBased = options.ExtrusionFaceBased;
        opt.ForceVertical = options.ForceVertical;
        foreach (FaceGraph face in faces)
        {
            ZenviNia.Ifc.IfcRepresentationItem ip = face.BuildSolid(m, opt);
            if (ip == null)
                return null;
            result.Add(ip);
        }
        return result;
    }

    /// <summary>
    /// Tries solid forms in a fixed order and returns the first that works: caps with voids,
    /// horizontal caps when ForceVertical is set, caps across the three longest edge directions,
    /// then the three front faces of contours against a non-neighbour, and finally a
    /// fixed-reference sweep. contours is reordered as the stages run, so later stages pick faces
    /// from the order the previous stage left.
    /// </summary>
    internal ZenviNia.Ifc.IfcRepresentationItem BuildSolid(DatabaseIfc m, ZenviNia.Ifc.IfcRepresentationItem.ExtrusionOptions options)
    {
        ZenviNia.Ifc.IfcRepresentationItem.ConvertCurveOptions curveOptions = new ZenviNia.Ifc.IfcRepresentationItem.ConvertCurveOptions(options);
        double tol = options.Tolerance;
        double tol2 = options.DeviationTolerance;
        double angleTol = options.AngleTolerance;
        // Faces sorted by neighbour count, most connected first; this order is used by the void
        // and fallback stages.
        List<Face> contours = Faces.Values.OrderByDescending(x => x.AdjacentFaces.Count).ToList();
        List<Face> multiLoopContours = contours.Where(x => x.Loops.Count > 1).ToList();
        // Faces with inner loops are treated as the two caps of an extrusion with holes. Any other
        // count of such faces, or a failed attempt, ends the search with null and skips the later
        // stages.
        if (multiLoopContours.Count > 0)
        {
            if (multiLoopContours.Count == 2)
            {
                ZenviNia.Ifc.IfcRepresentationItem result = simpleExtrusion(multiLoopContours[0], multiLoopContours[1], contours, m, options);
                if (result != null)
                    return result;
            }
            return null;
        }
        if (options.ForceVertical)
        {
            // Faces whose normal is parallel or opposite to Z, sorted by the Z of their first
            // outline point, so the lowest and the highest become the caps; only these horizontal
            // faces are passed as contours.
            List<Face> horizontal = Faces.Values.Where(x => x.Normal.IsParallelTo(Vector3d.ZAxis, options.AngleTolerance) != 0).OrderBy(x => x.Loops[0].boundary[0].Z).ToList();
            if (horizontal.Count > 1)
            {
                ZenviNia.Ifc.IfcRepresentationItem result = simpleExtrusion(horizontal[0], horizontal[horizontal.Count - 1], horizontal, m, options);
                if (result != null)
                    return result;
                return null;
            }
        }
        ZenviNia.Ifc.IfcRepresentationItem fr;
        if (!options.ExtrusionFaceBased)
        {
            // Candidate directions are the three longest edge vectors. A 4 × 2 × 1 box has four
            // edges of length 4, so all three candidates lie along that one axis.
            List<Vector3d> normals = Edges.Values.Select(x => x.End.Point - x.Start.Point).OrderByDescending(x => x.Length).Take(3).ToList();
            for (int i = 0; i < normals.Count; ++i)
            {
                Vector3d direction = normals[i];
                contours.Clear();
                // minAngle is 0 for a face square to the direction, so each ordering puts the
                // likeliest caps first; after the loop, contours keeps the ordering from the last
                // direction tried.
                contours = Faces.Values.OrderBy(x => minAngle(x.Loops[0].boundary, direction, options.DeviationTolerance)).ToList();
                if (contours.Count > 1)
                {
                    fr = simpleExtrusion(contours[0], contours[1], contours, m, options);
                    if (fr != null)
                        return fr;
                }
            }
        }
        // Pairs each of the first three faces with the first later face that is neither itself nor
        // one of its neighbours; when no such partner exists, the search ends with null.
        for (int i = 0; i < 3; ++i)
        {
            Face reference = contours[i];
            Face other = contours.Skip(i + 1).Where(x => x.StepId != reference.StepId && !reference.AdjacentFaces.Contains(x)).FirstOrDefault();
            if (other == null)
                return null;
            fr = simpleExtrusion(reference, other, contours, m, options);
            if (fr != null)
                return fr;
        }
        List<Polyline> sections = completeLocalPath(tol);
        // The sweep needs rings from completeLocalPath and a schema release after IFC2x3.
        if (sections == null || m.Release <= ReleaseVersion.IFC2x3)
            return null;
        // The directrix runs through the first point of each ring, in ring order.
        Curve path = CurveUtilities.PolylineToCurve(new Polyline(sections.Select(x => x[0])), tol, tol2, angleTol);
        Vector3d tangent = path.TangentAtStart;
        // The profile plane's axes are cross2 = cross × tangent and cross = tangent × Z, so its
        // normal lies along the start tangent and its X axis is the part of world Z square to that
        // tangent.
        Vector3d cross = Vector3d.CrossProduct(tangent, Vector3d.ZAxis);
        Vector3d cross2 = Vector3d.CrossProduct(cross, tangent);
        Plane profilePlane = new Plane(path.PointAtStart, cross2, cross);
        Polyline profile = sections[0];
        // Projecting onto the plane and then mapping to world XY leaves the first ring as 2D
        // coordinates for the profile.
        profile.Transform(Transform.PlanarProjection(profilePlane));
        profile.Transform(Transform.ChangeBasis(Plane.WorldXY, profilePlane));
        IfcProfileDef profileDef = IfcProfileDef.defineProfile(m, "", new PolylineCurve(profile), curveOptions, new List<int>());
        IfcCurve directrix = IfcBoundedCurve.Construct(m, path, new ZenviNia.Ifc.IfcRepresentationItem.ConvertCurveOptions(tol2, tol, angleTol), new List<int>());
        return new IfcFixedReferenceSweptAreaSolid(profileDef, directrix, m.Factory.ZAxis);
    }

    /// <summary>
    /// Extrudes cap c0 toward c1 along the vector that getVector gives for c0's outer loop, or
    /// returns null when the faces in contours do not fit. Outlines are compared in nPlane, a plane
    /// normal to that vector. When the caps differ, the difference is rebuilt as cutting solids:
    /// side-view cutters when fullCheck is set, or one cut surface in the !success branch.
    /// </summary>
    private ZenviNia.Ifc.IfcRepresentationItem simpleExtrusion(Face c0, Face c1, List<Face> contours, DatabaseIfc m, ZenviNia.Ifc.IfcRepresentationItem.ExtrusionOptions pOptions)
    {
        ZenviNia.Ifc.IfcRepresentationItem.ConvertCurveOptions curveOptions = new ZenviNia.Ifc.IfcRepresentationItem.ConvertCurveOptions(pOptions);
        double tol = pOptions.Tolerance;
        double angleTol = pOptions.AngleTolerance;
        double tol2 = pOptions.DeviationTolerance;
        double groupAngle = pOptions.MinGroupAngle;
        double minExtrDeviation = pOptions.MinExtrusiveDeviation;
        Polyline base0 = c0.Loops[0].boundary;
        Polyline base1 = c1.Loops[0].boundary;
        Plane pln0 = CurveUtilities.FitPolylinePlane(base0, tol);
        Plane pln1 = CurveUtilities.FitPolylinePlane(base1, tol);
        // A failed fit at Tolerance is retried with the looser DeviationTolerance before the
        // method gives up.
        if (!pln0.IsValid)
            pln0 = CurveUtilities.FitPolylinePlane(base0, tol2);
        if (!pln0.IsValid)
            return null;
        if (!pln1.IsValid)
            pln1 = CurveUtilities.FitPolylinePlane(base1, tol2);
        if (!pln1.IsValid)
            return null;
        Plane nPlane = pln0;
        Vector3d v = c0.Loops[0].getVector(tol2);
        if (!v.IsValid)
            return null;
        // IsParallelTo returns 1 for the same direction, -1 for the opposite direction and 0
        // otherwise.
        int parallelPipeSign = v.IsParallelTo(pln0.ZAxis, angleTol);
        if (parallelPipeSign == 0)
        {
            // For an oblique vector the axes are cross = v × YAxis and v × cross; both are square
            // to v, so nPlane's normal lies along v.
            Vector3d cross = Vector3d.CrossProduct(v, pln0.YAxis);
            nPlane = new Plane(pln0.Origin, cross, Vector3d.CrossProduct(v, cross));
        }
        else if (parallelPipeSign == -1)
        {
            // Reversing Y reverses the normal so that it points along v; pln0 takes the same
            // flipped plane, and the later half-space sides are judged from it.
            nPlane = new Plane(pln0.Origin, pln0.XAxis, -pln0.YAxis);
            pln0 = nPlane;
        }
        // A horizontal v rebuilds nPlane with X = Z × v, a horizontal axis, and the normal still
        // along v.
        if (v.IsPerpendicularTo(Vector3d.ZAxis))
        {
            Vector3d cross = Vector3d.CrossProduct(Vector3d.ZAxis, v);
            nPlane = new Plane(pln0.Origin, cross, Vector3d.CrossProduct(v, cross));
        }

        // xForm followed by ChangeBasis to WorldXY gives nPlane coordinates, in which Z is the
        // height along v; the 2D comparisons below work in these coordinates.
        Transform xForm = Transform.PlanarProjection(nPlane);

        List<Polyline> plCurves = new List<Polyline>();
        foreach (FaceLoop fs in c0.Loops)
        {
            Polyline pl = new Polyline(fs.boundary);
            pl.Transform(xForm);
            pl.Transform(Transform.ChangeBasis(Plane.WorldXY, nPlane));

            plCurves.Add(pl);
        }
        Polyline opl = new Polyline(base1);
        opl.Transform(xForm);
        opl.Transform(Transform.ChangeBasis(Plane.WorldXY, nPlane));
        // Both approximations use half the deviation tolerance; either may be null, and the later
        // checks test for that.
        PolyCurve pc0 = CurveUtilities.ApproximateCurve(plCurves[0], groupAngle, tol2 / 2, minExtrDeviation);
        PolyCurve pc1 = CurveUtilities.ApproximateCurve(opl, groupAngle, tol2 / 2, minExtrDeviation);
        List<ZenviNia.Ifc.IfcExtrudedAreaSolid> subtractions = new List<ZenviNia.Ifc.IfcExtrudedAreaSolid>();
        bool success = false, fullCheck = false;
        // Quick acceptance. For a hexagonal prism, 8 faces, each cap has 6 neighbours and 6 + 2 =
        // 8. For a box, the 8 vertices equal 4 + 4 cap indices, so no vertex lies off the caps.
        if (c0.AdjacentFaces.Count + 2 == contours.Count && c1.AdjacentFaces.Count + 2 == contours.Count)
            success = true;
        else if (Vertices.Count == c0.Loops.Sum(x => x.CoordIndices.Count) + c1.Loops.Sum(x => x.CoordIndices.Count))
            success = true;
        else
        {
            // Otherwise c1 becomes the face whose lowest point lies highest along pln0's normal,
            // starting from c1's own value, and its projected outline and approximation are
            // rebuilt to match.
            BoundingBox bb = CurveUtilities.GetBoundingBoxInPlane(base1, pln0);
            foreach (Face candidate in contours)
            {
                if (candidate.StepId == c0.StepId || candidate.StepId == c1.StepId)
                    continue;
                BoundingBox bbTest = CurveUtilities.GetBoundingBoxInPlane(candidate.Loops[0].boundary, pln0);
                Point3d min = bbTest.Min;
                if (min.Z > bb.Min.Z)
                {
                    bb = bbTest;
                    c1 = candidate;
                    base1 = candidate.Loops[0].boundary;
                    pln1 = CurveUtilities.FitPolylinePlane(base1, tol);
                    opl = new Polyline(base1);
                    opl.Transform(xForm);
                    opl.Transform(Transform.ChangeBasis(Plane.WorldXY, nPlane));
                    pc1 = CurveUtilities.ApproximateCurve(opl, groupAngle, tol2 / 2, minExtrDeviation);
                }
            }
            // basePlane is a side view: its X axis runs along v and its normal along -nPlane.X, so
            // cuts across the extrusion appear as curves in it.
            Plane basePlane = new Plane(nPlane.Origin, nPlane.ZAxis, nPlane.YAxis);
            bool success90 = true;
            double angleDiff = RhinoMath.ToRadians(5);
            // Only side faces with more than five points after simplification, meaning at least
            // five corners, are checked.
            List<Plane> planesTotest = contours.Where(x => x.StepId != c0.StepId && x.StepId != c1.StepId).Select(x => CurveUtilities.SimplifyPolyline(x.Loops[0].boundary, tol2)).Where(x => x.Count > 5).Select(x => CurveUtilities.FitPolylinePlane(x, tol)).ToList();
            foreach (Plane pln in planesTotest)
            {
                Vector3d vect = pln.Normal;
                // A face whose normal is within 5° of square to the view direction is seen
                // edge-on. The view then switches to nPlane's X axis as Y, with its normal along
                // nPlane's Y, and an edge-on face in that view too rejects the shape.
                if (vect.IsPerpendicularTo(basePlane.ZAxis, angleDiff))
                {
                    success90 = false;
                    break;
                }
            }
            if (!success90)
            {
                basePlane = new Plane(nPlane.Origin, nPlane.ZAxis, nPlane.XAxis);
                foreach (Plane pln in planesTotest)
                {
                    Vector3d vect = pln.Normal;
                    if (vect.IsPerpendicularTo(basePlane.ZAxis, angleDiff))
                        return null;
                }
            }

            NodeOctree nTree = new NodeOctree(tol2);
            NodeOctree nTree2 = new NodeOctree(tol2);
            // Caps whose projected outlines coincide make a plain extrusion.
            if (CurveUtilities.ArePointsWithinTolerance(plCurves[0], opl, tol2) || (pc0 != null && pc1 != null && CurveUtilities.ArePolyCurvesCoincident(pc0, pc1, tol2)))
            {
                success = true;
            }
            else if (CurveUtilities.SimplifyPolyline(base1, tol2).Count > 6)
            {
                Polyline testPoly = base0;
                Polyline drawPoly = base1;
                Transform toTest = Transform.PlanarProjection(pln0);
                // The cap with the larger projected diagonal becomes testPoly and the smaller
                // becomes drawPoly; when they swap, plCurves and pc0 switch to c1's loops.
                if (plCurves[0].BoundingBox.Diagonal.Length < opl.BoundingBox.Diagonal.Length)
                {
                    Polyline temp = drawPoly;
                    drawPoly = testPoly;
                    testPoly = temp;
                    toTest = Transform.PlanarProjection(pln1);
                    plCurves.Clear();
                    foreach (FaceLoop fs in c1.Loops)
                    {
                        Polyline pl = new Polyline(fs.boundary);
                        pl.Transform(xForm);
                        pl.Transform(Transform.ChangeBasis(Plane.WorldXY, nPlane));
                        plCurves.Add(pl);
                    }
                    pc0 = pc1;
                }
                // Count - 2 is the last distinct point of the closed polyline, so the first pass
                // tests the closing segment.
                Point3d last = drawPoly[drawPoly.Count - 2];
                foreach (Point3d p in drawPoly)
                {
                    Point3d work = p;
                    work.Transform(toTest);
                    Point3d last2 = last;
                    last2.Transform(toTest);
                    Point3d work2 = (last2 + work) / 2;//this is to get it on the line
                    Point3d nClosestP = testPoly.ClosestPoint(work2);
                    if (nClosestP.DistanceTo(work2) > tol2) //we have a line in between
                    {
                        // A segment lying on one of c0's voids is not counted; for each other
                        // off-outline segment, both endpoints, seen from the side and merged
                        // within tol2, go to nTree2.
                        bool failure = false;
                        for (int j = 1; j < c0.Loops.Count; ++j)
                        {
                            Point3d closestPoint = c0.Loops[j].boundary.ClosestPoint(work2);
                            if (closestPoint.DistanceTo(work2) < tol2)
                            {
                                failure = true;
                                break;
                            }
                        }
                        if (!failure)
                        {
                            Point3d opoint = p;
                            opoint.Transform(Transform.PlanarProjection(basePlane));
                            if (nTree2.FindPoint(opoint) == null)
                            {
                                nTree2.AddPoint(nTree2.NextIndex + 1, opoint);
                            }
                            Point3d opoint2 = last;
                            opoint2.Transform(Transform.PlanarProjection(basePlane));
                            if (nTree2.FindPoint(opoint2) == null)
                            {
                                nTree2.AddPoint(nTree2.NextIndex + 1, opoint2);
                            }
                        }
                    }
                    last = p;
                }
                // Fewer than five side points count as a small cut for the fullCheck pass to
                // rebuild; more rejects the shape.
                if (nTree2.NextIndex < 5)
                    success = true;
                else
                    return null;
            }
            if (success)
            {
                fullCheck = true;
                // nTree starts with every cap point, so these are never treated as cut points.
                foreach (Polyline loopCurve in c0.Loops.Select(x => x.boundary))
                    nTree.AddPoints(loopCurve);
                nTree.AddPoints(base1);

                NodeOctree nTree3 = new NodeOctree(tol2);
                List<Polyline> extend1 = new List<Polyline>();
                // A side face with a void stops this pass and clears success, so the !success
                // branch below runs instead.
                foreach (Face fc in Faces.Values)
                {
                    if (fc.StepId == c0.StepId || fc.StepId == c1.StepId)
                        continue;
                    else if (fc.Loops.Count > 1)
                    {
                        success = false;
                        break;
                    }
                    Polyline testPolyline = CurveUtilities.SimplifyPolyline(fc.Loops[0].boundary, tol);
                    foreach (int index in fc.Loops[0].CoordIndices)
                    {
                        Point3d testPt = Vertices[index].Point;
                        int nIndex = testPolyline.ClosestIndex(testPt);
                        Point3d pointi = testPolyline[nIndex];
                        // Corners that simplification removed, farther than tol2 from the nearest
                        // kept point, are marked as handled so that only real corners are tested
                        // later.
                        if (pointi.DistanceTo(testPt) > tol2 && nTree.FindPoint(testPt) == null)
                        {
                            nTree.AddPoint(nTree.NextIndex + 1, testPt);
                        }
                    }
                    // Skip(1) drops the first point, which a closed polyline repeats at its end.
                    extend1.Add(new Polyline(testPolyline.Skip(1)));
                }
                foreach (Polyline pl in extend1)
                {
                    foreach (Point3d pt in pl)
                    {
                        if (nTree.FindPoint(pt) != null)
                            continue;
                        // Each untested side corner is mapped into nPlane coordinates. A corner on
                        // a cap outline or on pc0 joins the side-view outline in nTree2, one
                        // strictly inside the base outline goes to nTree3, and one outside it
                        // rejects the shape.
                        Point3d pt3 = pt;
                        pt3.Transform(xForm);
                        pt3.Transform(Transform.ChangeBasis(Plane.WorldXY, nPlane));
                        bool failure = false;
                        foreach (Polyline pl1 in plCurves)
                        {
                            Point3d closestPoint = pl1.ClosestPoint(pt3);
                            if (closestPoint.DistanceTo(pt3) < tol2)
                            {
                                failure = true;
                                break;
                            }
                        }
                        if (!failure)
                        {
                            Point3d onC0 = CurveUtilities.ClosestPointOnPolyCurve(pc0, pt3, tol2);
                            if (onC0.DistanceTo(pt3) > tol2)
                            {
                                if (!CurveUtilities.IsPointInPlanarPolygon(plCurves[0], pt3, tol2))
                                    return null;
                                Point3d disPoint2 = pt;
                                disPoint2.Transform(Transform.PlanarProjection(basePlane));
                                if (nTree3.FindPoint(disPoint2) == null)
                                    nTree3.AddPoint(nTree3.NextIndex + 1, disPoint2);
                                continue;
                            }
                        }
                        nTree.AddPoint(nTree.NextIndex + 1, pt);
                        Point3d dPt = pt;
                        dPt.Transform(Transform.PlanarProjection(basePlane));
                        if (nTree2.FindPoint(dPt) == null)
                            nTree2.AddPoint(nTree2.NextIndex + 1, dPt);
                    }
                }
                // With more than four interior corners, each must also appear among the side-view
                // points, or the shape is rejected.
                if (nTree3.NextIndex > 4)
                {
                    foreach (Point3d pt in nTree3.GetPoints())
                    {
                        if (nTree2.FindPoint(pt) == null)
                            return null;
                    }
                }
                if (success && nTree2.NextIndex > 0)
                {
                    // Side faces whose perimeter is under 2000 × tol2 are ignored in the check
                    // below. Example: with tol2 = 0.001, the limit is 2.
                    double minSideLength = 500 * tol2;
                    // A side face above the size limit whose every point shows up among the
                    // side-view cut points rejects the shape.
                    foreach (Polyline pl in extend1.ConvertAll(x => CurveUtilities.SimplifyPolyline(x, tol2)))
                    {
                        if (pl.Count < 4 || pl.Length < (4 * minSideLength))
                            continue;
                        bool test = true;
                        foreach (Point3d p in pl)
                        {
                            Point3d testP = p;
                            testP.Transform(Transform.PlanarProjection(basePlane));
                            if (nTree2.FindPoint(testP) == null)
                            {
                                test = false;
                                break;
                            }
                        }
                        if (test)
                            return null;
                    }
                    // FitPolyline joins the side-view cut points into one polyline; fewer than
                    // three points rejects the shape.
                    Polyline pl2 = CurveUtilities.FitPolyline(nTree2.GetPoints(), tol2);
                    if (pl2 == null || pl2.Count < 3)
                        return null;
                    success = true;
                    // The box holds both caps in side-view coordinates and bounds every cutter.
                    BoundingBox projectBox = new PolylineCurve(base0).GetBoundingBox(basePlane);
                    projectBox.Union(new PolylineCurve(base1).GetBoundingBox(basePlane));
                    Polyline cur = new Polyline();
                    cur.Add(pl2[0]);
                    // Points whose local Y lies inside the box's Y range, by more than tol2,
                    // extend the current run. A point at the box side, or the last point, closes
                    // the run, and runs of three or more points become a cutter.
                    for (int i = 1; i < pl2.Count; ++i)
                    {
                        cur.Add(pl2[i]);
                        Point3d nPoint = pl2[i];
                        Point3d nPointRemap = Point3d.Unset;
                        basePlane.RemapToPlaneSpace(nPoint, out nPointRemap);
                        if (i + 1 != pl2.Count)
                        {
                            if ((nPointRemap.Y >= projectBox.Min.Y + tol2 && nPointRemap.Y <= projectBox.Max.Y - tol2))
                                continue;
                        }
                        if (cur.Count > 2)
                        {
                            PolyCurve pc = CurveUtilities.ApproximateCurve(cur, groupAngle, tol2, minExtrDeviation);
                            pc.Transform(Transform.ChangeBasis(Plane.WorldXY, basePlane));
                            // The run is extended by a twentieth of its length at each end and
                            // closed along the box by AppendBoxRoute before it becomes a profile.
                            pc = CurveUtilities.ExtendPolyCurve(pc, CurveEnd.Both, cur.Length / 20, CurveExtensionStyle.Smooth, tol);
                            CurveUtilities.AppendBoxRoute(pc, Vector3d.XAxis, tol, projectBox);
                            ZenviNia.Ifc.IfcProfileDef nDefined = IfcProfileDef.defineProfile(m, "", pc, curveOptions, new List<int>());
                            // The cutter starts 10% of the box depth below its minimum and runs
                            // 1.2 times that depth, so it passes both faces: a depth from 0 to 10
                            // starts at -1 and ends at 11.
                            var nAx = new IfcAxis2Placement3D(m, new Plane(basePlane.Origin + (projectBox.Min.Z - 0.1 * (projectBox.Max.Z - projectBox.Min.Z)) * basePlane.ZAxis, basePlane.XAxis, basePlane.YAxis));
                            var nEA = new ZenviNia.Ifc.IfcExtrudedAreaSolid(nDefined, nAx, (projectBox.Max.Z - projectBox.Min.Z) * 1.2, new List<int>());
                            subtractions.Add(nEA);
                            cur = new Polyline();
                            // The next run starts from the point after the break, and i moves past
                            // it.
                            if (i + 1 < pl2.Count)
                                cur.Add(pl2[++i]);
                        }
                    }
                }
            }
            if (!success)
            {
                // Fallback. Faces that touch c0, as neighbours or through a shared vertex, must be
                // straight walls over c0's outline; the remaining faces are taken as one cut
                // surface and removed by a single cutter.
                HashSet<int> fcVertIndices = new HashSet<int>();
                foreach (FaceLoop fs1 in c0.Loops)
                {
                    foreach (int ind in fs1.CoordIndices)
                        fcVertIndices.Add(ind);
                }
                HashSet<int> contoursCurrent = new HashSet<int>();
                foreach (Face fc in c0.AdjacentFaces)
                    contoursCurrent.Add(fc.StepId);
                List<Face> remainingContours = new List<Face>();
                foreach (Face fc in Faces.Values)
                {
                    if (fc.StepId == c0.StepId)
                        continue;
                    if (contoursCurrent.Contains(fc.StepId))
                        continue;
                    // A face with a void outside the walls around c0 rejects this branch.
                    if (fc.Loops.Count > 1)
                        return null;
                    FaceLoop fs = fc.Loops[0];
                    bool notPart = true;
                    foreach (int ind in fs.CoordIndices)
                    {
                        if (fcVertIndices.Contains(ind))
                        {
                            notPart = false;
                            contoursCurrent.Add(fc.StepId);
                            break;
                        }
                    }

                    if (notPart)
                        remainingContours.Add(fc);
                }
                //check to see if the leftover contours are contained in the base
                HashSet<int> seenVertices = new HashSet<int>();
                NodeOctree pos = new NodeOctree(tol2);
                foreach (Face fc in Faces.Values)
                {
                    if (!contoursCurrent.Contains(fc.StepId))
                        continue;
                    // Each wall vertex off the base, projected onto nPlane, must lie within tol2
                    // of a base loop or of pc0, or the shape is rejected; pos also collects these
                    // vertices for the cut fit.
                    foreach (int i in fc.Loops[0].CoordIndices)
                    {
                        if (seenVertices.Contains(i) || fcVertIndices.Contains(i))
                            continue;
                        Point3d pt = Vertices[i].Point;
                        seenVertices.Add(i);
                        pos.AddPoint(i, pt);
                        pt.Transform(Transform.PlanarProjection(nPlane)); //project to the base's plane
                        pt.Transform(Transform.ChangeBasis(Plane.WorldXY, nPlane));
                        bool testSuccess = false;
                        foreach (Polyline pl in plCurves)//this is a check against the segments of the base
                        {
                            Point3d closestPlPoint = pl.ClosestPoint(pt);
                            if (closestPlPoint.DistanceTo(pt) < tol2)
                            {
                                testSuccess = true;
                                break;
                            }
                        }
                        if (testSuccess)
                            continue;
                        if (pc0 != null)
                        {
                            Point3d pc0Closest = CurveUtilities.ClosestPointOnPolyCurve(pc0, pt, tol2);
                            if (pc0Closest.DistanceTo(pt) <= tol2)
                                continue;
                        }
                        return null;
                    }
                }
                HashSet<string> ls = new HashSet<string>();
                int detachedCount = 0;
                List<Line> soleLines = new List<Line>();
                foreach (Face fc in remainingContours)
                {
                    bool isAttached = false;
                    foreach (Face remainingContour in fc.AdjacentFaces)
                    {
                        if (contoursCurrent.Contains(remainingContour.StepId))
                        {
                            isAttached = true;
                            break;
                        }
                    }
                    if (!isAttached)
                    {
                        // A detached remaining face with an unseen vertex counts once. More than
                        // max(2, seen/20) such faces rejects the shape: 100 seen vertices allow 5,
                        // and 20 allow 2.
                        foreach (int ind in fc.Loops[0].CoordIndices)
                        {
                            if (!seenVertices.Contains(ind))
                            {
                                detachedCount++;
                                break;
                            }
                        }
                        if (detachedCount > Math.Max(2, seenVertices.Count / 20.0))
                            return null;
                    }
                    // Each edge is collected once by key, and its vertices join pos.
                    foreach (Edge fs in fc.Loops[0].Edges)
                    {
                        if (ls.Contains(fs.Key))
                            continue;
                        ls.Add(fs.Key);
                        soleLines.Add(new Line(fs.Start.Point, fs.End.Point));
                        if (!seenVertices.Contains(fs.Start.Index))
                        {
                            seenVertices.Add(fs.Start.Index);
                            pos.AddPoint(fs.Start.Index, fs.Start.Point);
                        }
                        if (!seenVertices.Contains(fs.End.Index))
                        {
                            seenVertices.Add(fs.End.Index);
                            pos.AddPoint(fs.End.Index, fs.End.Point);
                        }
                    }
                }
                List<Point3d> pts = new List<Point3d>();
                Plane boundPlane = Plane.Unset;
                double minZ = 0;
                // Only the longest quarter of the cut edges act as viewing directions; the count
                // uses integer division, so fewer than four edges give none.
                foreach (Line l in soleLines.OrderByDescending(x => x.Length).Take(soleLines.Count / 4).ToList())
                {
                    Vector3d vector = l.To - l.From;
                    // n3Plane has Y = nPlane.Z × l and X = l × Y, so its normal lies along the
                    // line and pos is projected as seen down it.
                    Vector3d cross = Vector3d.CrossProduct(nPlane.ZAxis, vector);
                    Vector3d cross2 = Vector3d.CrossProduct(vector, cross);
                    Plane n3Plane = new Plane(l.From, cross2, cross);

                    NodeOctree oPoints = new NodeOctree(tol2);
                    Point3d drp = Point3d.Unset;
                    double minLocalZ = 0;
                    foreach (Point3d p in pos.GetPoints())
                    {
                        // minLocalZ ends as the largest height of a pos point above nPlane, and
                        // never falls below 0.
                        if (nPlane.RemapToPlaneSpace(p, out drp))
                        {
                            if (drp.Z > minLocalZ)
                                minLocalZ = drp.Z;
                        }
                        if (n3Plane.RemapToPlaneSpace(p, out drp))
                        {
                            drp = n3Plane.PointAt(drp.X, drp.Y);
                            if (oPoints.FindPoint(drp) == null)
                                oPoints.AddPoint(oPoints.NextIndex + 1, drp);
                        }
                    }
                    // The line whose view merges pos, within tol2, into the fewest distinct points
                    // is kept, together with its plane and height.
                    if (pts.Count == 0 || oPoints.NextIndex < pts.Count)
                    {
                        pts = oPoints.GetPoints();
                        boundPlane = n3Plane;
                        minZ = minLocalZ;
                    }
                }
                if (pts.Count > 0)
                {
                    // The projected points are fitted to a polyline, which needs more than three
                    // points.
                    Polyline cvHull = CurveUtilities.FitPolyline(pts, tol2);
                    if (cvHull != null && cvHull.Count > 3)
                    {
                        PolyCurve bd = CurveUtilities.ApproximateCurve(cvHull, groupAngle, tol2, 10);
                        BoundingBox pbb = BoundingBox.Empty;
                        Arc arc = Arc.Unset;
                        IfcBooleanOperand fb = null;
                        // A single-segment approximation is first tried as an arc. The arc is
                        // dropped when its box in the view starts above the centre's height in
                        // nPlane, or when the centre lies more than 10 times minZ away.
                        if (bd != null && bd.SegmentCount == 1)
                        {
                            var segCurveToTest = bd.SegmentCurve(0);
                            if (CurveUtilities.TryFitArc(segCurveToTest, tol, out arc))
                            {
                                Point3d planePosition = Point3d.Unset;
                                nPlane.RemapToPlaneSpace(arc.Center, out planePosition);
                                pbb = new ArcCurve(arc).GetBoundingBox(boundPlane);
                                if (pbb.Min.Z > planePosition.Z || Math.Abs(planePosition.Z) > 10 * minZ)
                                    arc = Arc.Unset;
                            }
                            else if (segCurveToTest.IsLinear(tol2))
                            {
                                // A straight single segment becomes a half-space whose plane holds
                                // the segment and the view normal. The flag is true when stepping
                                // along that plane's normal from the segment start lands closer to
                                // pln0's origin than stepping against it.
                                Point3d pt3 = segCurveToTest.PointAtStart;
                                Vector3d vc = segCurveToTest.PointAtEnd - pt3;
                                Plane toUse = new Plane(pt3, vc, boundPlane.Normal);
                                fb = new IfcHalfSpaceSolid(m, toUse, (pt3 + toUse.Normal).DistanceTo(pln0.Origin) < (pt3 - toUse.Normal).DistanceTo(pln0.Origin));
                            }
                        }
                        if (fb == null)
                        {
                            pbb = new PolylineCurve(base0).GetBoundingBox(boundPlane);
                            if (arc.IsValid)
                            {
                                Point3d orig = arc.Plane.Origin;
                                Vector3d vt = boundPlane.Normal;
                                // The cylinder starts 10% of the base's extent below it in the
                                // view and runs 1.2 times that extent; minZ grows by a quarter of
                                // the radius when fullCheck is not set.
                                Point3d adjusted = orig + vt * (pbb.Min.Z - 0.1 * (pbb.Max.Z - pbb.Min.Z));
                                var ip = new IfcCircleProfileDef(m, "", arc.Radius);
                                var ax2 = new IfcAxis2Placement3D(m, new Plane(adjusted, boundPlane.Normal));
                                fb = new IfcExtrudedAreaSolid(ip, ax2, (pbb.Max.Z - pbb.Min.Z) * 1.2);
                                if (!fullCheck)
                                    minZ += arc.Radius / 4;
                            }
                            else if (bd != null)
                            {
                                // The cut curve is extended by a tenth of the hull length at each
                                // end and closed by a box offset along the view's X axis by its
                                // diagonal. minZ becomes the curve's top in nPlane plus a fifth of
                                // that diagonal, which sets the base extrusion height.
                                double ex = cvHull.Length / 10;
                                bd = CurveUtilities.ExtendPolyCurve(bd, CurveEnd.Both, ex, CurveExtensionStyle.Smooth, tol);
                                BoundingBox rbb = bd.GetBoundingBox(boundPlane);
                                BoundingBox cbb = bd.GetBoundingBox(nPlane);
                                minZ = cbb.Max.Z + (rbb.Diagonal.Length / 5);
                                Point3d end1 = bd.PointAtEnd + (rbb.Diagonal.Length * boundPlane.XAxis);
                                Point3d end2 = bd.PointAtStart + (rbb.Diagonal.Length * boundPlane.XAxis);
                                bd.Append(new Line(bd.PointAtEnd, end1));
                                bd.Append(new Line(end1, end2));
                                bd.Append(new Line(end2, bd.PointAtStart));
                                bd.Transform(Transform.ChangeBasis(Plane.WorldXY, boundPlane));
                                Point3d adjusted = boundPlane.Origin + boundPlane.Normal * (pbb.Min.Z - 0.1 * (pbb.Max.Z - pbb.Min.Z));
                                IfcProfileDef ipd = IfcProfileDef.defineProfile(m, "", bd, curveOptions, new List<int>());
                                var ax2 = new IfcAxis2Placement3D(m, new Plane(adjusted, boundPlane.XAxis, boundPlane.YAxis));
                                fb = new IfcExtrudedAreaSolid(ipd, ax2, 1.2 * (pbb.Max.Z - pbb.Min.Z));
                            }
                        }
                        if (fb != null)
                        {
                            IfcProfileDef profile = null;
                            if (pc0 != null)
                                profile = IfcProfileDef.defineProfile(m, "", pc0, curveOptions, new List<int>());
                            else
                                profile = IfcProfileDef.defineProfile(m, "", new PolylineCurve(plCurves[0]), curveOptions, new List<int>());
                            if (profile != null)
                            {
                                // For an oblique v the origin moves along nPlane's normal to the
                                // base's lowest point, less a tenth of |v|, so the extrusion
                                // begins before the slanted base.
                                Point3d localOrigin = nPlane.Origin;
                                if (pln0.Normal.IsParallelTo(v, angleTol) == 0)
                                {
                                    BoundingBox bb4 = new PolylineCurve(base0).GetBoundingBox(nPlane);
                                    localOrigin += (nPlane.ZAxis * (bb4.Min.Z - 0.1 * v.Length));
                                }
                                Plane n4Plane = new Plane(localOrigin, nPlane.XAxis, nPlane.YAxis);
                                // The extrusion depth is minZ measured from this shifted origin.
                                n4Plane.RemapToPlaneSpace(nPlane.PointAt(0, 0, minZ), out Point3d resultLocation);
                                var nAx2 = new IfcAxis2Placement3D(m, n4Plane);
                                var nIfcEA = new IfcExtrudedAreaSolid(profile, nAx2, resultLocation.Z);
                                // The result is the base extrusion minus the cutter, wrapped as a
                                // CSG solid.
                                return new IfcCsgSolid(new IfcBooleanResult(IfcBooleanOperator.DIFFERENCE, nIfcEA, fb));
                            }
                        }
                    }
                }
            }
        }
        // When neither success nor fullCheck is set, caps with different loop counts are rejected.
        if (!(success || fullCheck) && c0.Loops.Count != c1.Loops.Count)
            return null;
        // The final extrusion needs fullCheck, or caps whose outlines coincide. success alone is
        // not enough, and any other case reaches the null at the end.
        if (fullCheck || CurveUtilities.ArePointsWithinTolerance(base0, base1, tol2) || (pc0 != null && pc1 != null && CurveUtilities.ArePolyCurvesCoincident(pc0, pc1, tol2)))
        {
            List<Curve> lc = new List<Curve>();
            List<FaceLoop> fcSegs = c1.Loops.Skip(1).ToList();
            for (int i = 1; i < c0.Loops.Count; ++i)
            {
                FaceLoop fs = c0.Loops[i];
                Plane basePlaneAngle = nPlane;
                // Each void has its own vector. An invalid one falls back to v, and one oblique to
                // nPlane gets its own tilted projection plane.
                Vector3d rVector = fs.getVector(tol);
                Polyline ci = new Polyline(fs.boundary);
                if (!rVector.IsValid)
                    rVector = v;
                else if (rVector.IsParallelTo(nPlane.ZAxis, angleTol) == 0)
                {
                    Vector3d cross = Vector3d.CrossProduct(rVector, nPlane.YAxis);
                    basePlaneAngle = new Plane(nPlane.Origin, cross, Vector3d.CrossProduct(rVector, cross));
                }
                xForm = Transform.PlanarProjection(basePlaneAngle);
                ci.Transform(xForm);//rotate projection
                FaceLoop matchSegment = null;
                Polyline matchPolyline = null;
                // The first remaining c1 void that passes within tol2 of ci's first point is
                // paired and removed, so each c1 void pairs only once.
                for (int j = 0; j < fcSegs.Count; ++j)
                {
                    Polyline compare = new Polyline(fcSegs[j].boundary);
                    compare.Transform(xForm);
                    Point3d pointI = compare.ClosestPoint(ci[0]);
                    if (pointI.DistanceTo(ci[0]) < tol2)
                    {
                        matchSegment = fcSegs[j];
                        fcSegs.RemoveAt(j);
                        matchPolyline = compare;
                        break;
                    }
                }
                ci.Transform(Transform.ChangeBasis(Plane.WorldXY, basePlaneAngle));
                PolyCurve pci = CurveUtilities.ApproximateCurve(ci, groupAngle, tol2, minExtrDeviation);
                if (matchSegment == null)
                {
                    // An unpaired void is kept as a hole only after fullCheck; otherwise the shape
                    // is rejected.
                    if (fullCheck)
                    {
                        if (pci != null)
                            lc.Add(pci);
                        else
                            lc.Add(new PolylineCurve(ci));
                    }
                    else
                        return null;
                }
                else
                {
                    matchPolyline.Transform(Transform.ChangeBasis(Plane.WorldXY, basePlaneAngle));
                    PolyCurve pComp = CurveUtilities.ApproximateCurve(matchPolyline, groupAngle, tol2, minExtrDeviation);
                    if (CurveUtilities.ArePointsWithinTolerance(ci, matchPolyline, tol2) || (pci != null && pComp != null && CurveUtilities.ArePolyCurvesCoincident(pci, pComp, tol2)))
                    {
                        // A paired void whose direction differs from v becomes its own extrusion,
                        // from base0's lowest to base1's highest point in its tilted plane, and is
                        // subtracted later; a parallel one becomes a hole in the profile.
                        if (v.IsParallelTo(rVector, angleTol) == 0)
                        {
                            Curve winnerOfMatch = pci;
                            if (winnerOfMatch == null)
                                winnerOfMatch = new PolylineCurve(ci);
                            BoundingBox start = new PolylineCurve(base0).GetBoundingBox(basePlaneAngle);
                            BoundingBox end = new PolylineCurve(base1).GetBoundingBox(basePlaneAngle);
                            var ax = new IfcAxis2Placement3D(m, new Plane(basePlaneAngle.Origin + start.Min.Z * basePlaneAngle.ZAxis, basePlaneAngle.XAxis, basePlaneAngle.YAxis));
                            var ip = new IfcExtrudedAreaSolid(IfcProfileDef.defineProfile(m, "", winnerOfMatch, curveOptions, new List<int>()), ax, end.Max.Z - start.Min.Z);
                            subtractions.Add(ip);
                        }
                        else
                        {
                            if (pci != null)
                                lc.Add(pci);
                            else
                                lc.Add(new PolylineCurve(ci));
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            Curve ic = pc0;
            if (ic == null)
                ic = new PolylineCurve(plCurves[0]);
            // Arc and line fitting is turned on only for the voided profile built from ic and lc.
            ZenviNia.Ifc.IfcRepresentationItem.ConvertCurveOptions profileOptions = new ZenviNia.Ifc.IfcRepresentationItem.ConvertCurveOptions(pOptions.DeviationTolerance, pOptions.Tolerance, angleTol) { FitArcs = true, FitLines = true };
            IfcProfileDef defined = null;
            if (lc.Count > 0)
                defined = new IfcArbitraryProfileDefWithVoids("", IfcBoundedCurve.Construct(m, ic, profileOptions), lc.ConvertAll(x => IfcCurve.Construct(m, x, profileOptions, new List<int>())));
            else
                defined = IfcProfileDef.defineProfile(m, "", ic, curveOptions, new List<int>());
            Point3d localOrigin = nPlane.Origin;
            if (pln0.Normal.IsParallelTo(v, angleTol) == 0)
            {
                BoundingBox bb4 = new PolylineCurve(base0).GetBoundingBox(nPlane);
                localOrigin += (nPlane.ZAxis * (bb4.Min.Z - 0.1 * v.Length));
            }
            Plane n4Plane = new Plane(localOrigin, nPlane.XAxis, nPlane.YAxis);
            var nAx2 = new IfcAxis2Placement3D(m, n4Plane);
            BoundingBox bb3 = new PolylineCurve(base1).GetBoundingBox(n4Plane);
            // The depth is base1's highest point along the normal of the shifted plane.
            var nIfcEA = new IfcExtrudedAreaSolid(defined, nAx2, bb3.Max.Z);
            IfcBooleanResult res = null;
            // A slanted end is trimmed by a half-space on its own plane. The flag compares the
            // angle between that plane's normal and nPlane's normal with 90°, and the test is
            // reversed for the far end.
            if (pln0.Normal.IsParallelTo(v, angleTol) == 0)
            {
                res = new IfcBooleanResult(IfcBooleanOperator.DIFFERENCE, nIfcEA, new IfcHalfSpaceSolid(m, pln0, BasicOpenNurbs.calcAngleBetweenVectors(pln0.Normal, nPlane.Normal) < Math.PI / 2));
            }
            if (pln1.Normal.IsParallelTo(v, angleTol) == 0)
            {
                // The depth grows by 10% before the far end is trimmed, so the body reaches past
                // pln1.
                nIfcEA.Depth *= 1.1;
                if (res == null)
                    res = new IfcBooleanResult(IfcBooleanOperator.DIFFERENCE, nIfcEA, new IfcHalfSpaceSolid(m, pln1, BasicOpenNurbs.calcAngleBetweenVectors(pln1.Normal, nPlane.Normal) > Math.PI / 2));
                else
                    res = new IfcBooleanResult(IfcBooleanOperator.DIFFERENCE, res, new IfcHalfSpaceSolid(m, pln1, BasicOpenNurbs.calcAngleBetweenVectors(pln1.Normal, nPlane.Normal) > Math.PI / 2));
            }
            // With no subtractions, the bare extrusion or boolean result is returned without an
            // IfcCsgSolid around it.
            if (subtractions.Count == 0)
            {
                if (res == null)
                    return nIfcEA;
                else
                    return res;
            }
            // Subtractions are chained as nested differences in list order, and the result is then
            // wrapped.
            if (res == null)
                res = new IfcBooleanResult(IfcBooleanOperator.DIFFERENCE, nIfcEA, subtractions[0]);
            else
                res = new IfcBooleanResult(IfcBooleanOperator.DIFFERENCE, res, subtractions[0]);
            for (int i = 1; i < subtractions.Count; ++i)
            {
                res = new IfcBooleanResult(IfcBooleanOperator.DIFFERENCE, res, subtractions[i]);
            }
            return new IfcCsgSolid(res);
        }
        return null;
    }

    /// <summary>
    /// Finds the cross-section rings of a tube whose side faces are quadrilaterals between two
    /// caps. It returns one closed polyline per vertex ring, starting with the initial cap's
    /// outline, or null when the topology does not fit.
    /// </summary>
    private List<Polyline> completeLocalPath(double tol)
    {
        List<Face> facesByAdjacency = Faces.Values.OrderByDescending(x => x.AdjacentFaces.Count).ToList();
        Face initialCF = facesByAdjacency[0];
        Face finalCF = facesByAdjacency[1];
        List<Edge> initialEdges = initialCF.Loops[0].Edges;
        List<Edge> finalEdges = finalCF.Loops[0].Edges;
        // The two best-connected faces are the caps. They need equal edge counts and one neighbour
        // per edge, and the side count must be a multiple of that count: a square tube of 3
        // segments has 12 side faces for 4 cap edges.
        if ((facesByAdjacency.Count - 2) % initialEdges.Count != 0 || initialEdges.Count != finalCF.Loops[0].Edges.Count || initialCF.AdjacentFaces.Count != initialEdges.Count || finalCF.AdjacentFaces.Count != finalEdges.Count)
            return null;
        foreach (Face face in facesByAdjacency.Skip(2))
        {
            // Every side face needs exactly four neighbours, because the opposite-edge step below
            // assumes four edges per loop.
            if (face.AdjacentFaces.Count != 4)
                return null;
        }
        FaceLoop initialLoop = initialCF.Loops[0];
        List<Face> nxt = new List<Face>();
        List<Edge> prevFS = initialLoop.Edges;
        // nxt holds the side face across each cap edge, in edge order.
        foreach (Edge edge in prevFS)
            nxt.Add(edge.Face == initialCF ? edge.AdjacentFace : edge.Face);
        Edge edge0 = prevFS[0];
        Edge edge1 = prevFS[1];
        int fF = edge0.Start.Index;
        int fL = edge0.End.Index;
        Vertex2 realVertex = null;
        List<int> matchPath = new List<int>();
        // Sets the walk direction. For cap edges (a,b),(b,c),(c,d),(d,a), a is not on the second
        // edge, so the path starts a,b and grows c,d,a; the final repeat is then removed, leaving
        // a,b,c,d.
        if (fF == edge1.Start.Index || fF == edge1.End.Index)
        {
            realVertex = edge0.Start;
            matchPath.Add(fL);
            matchPath.Add(fF);
        }
        else
        {
            realVertex = edge0.End;
            matchPath.Add(fF);
            matchPath.Add(fL);
        }
        foreach (Edge edge in prevFS.Skip(1))
        {
            realVertex = edge.End == realVertex ? edge.Start : edge.End;
            matchPath.Add(realVertex.Index);
        }
        matchPath.RemoveAt(matchPath.Count - 1);

        List<Polyline> print = new List<Polyline>();
        // The first ring is the cap outline, closed by repeating its first point.
        Polyline revise = new Polyline(matchPath.Select(x => findPoint(x)));
        revise.Add(revise[0]);
        print.Add(revise);
        bool cont = false;
        while (!cont)
        {
            List<Face> next = new List<Face>();
            List<Edge> prev2 = new List<Edge>();
            List<int> matchPath2 = new List<int>();
            // previous starts at the ring's last face, so the first face's shared edge is found
            // against its ring neighbour.
            Face previous = nxt.Last();
            revise = new Polyline();
            for (int j = 0; j < matchPath.Count; ++j)
            {
                Face nc = nxt[j];
                FaceLoop ncLoop = nc.Loops[0];
                Edge fsPrev = prevFS[j];
                int p1Compare = matchPath[j];
                Edge fsn = null;
                foreach (Edge edge in ncLoop.Edges)
                {
                    if (edge.Face == previous && edge.AdjacentFace == nc)
                    {
                        fsn = edge;
                        break;
                    }
                    if (edge.Face == nc && edge.AdjacentFace == previous)
                    {
                        fsn = edge;
                        break;
                    }
                }
                if (fsn == null)
                    return null;
                // The shared side edge joins the current ring's vertex to the next ring's vertex;
                // pF is its other end.
                Vertex2 pF = fsn.Start.Index == p1Compare ? fsn.End : fsn.Start;
                matchPath2.Add(pF.Index);
                revise.Add(pF.Point);
                Edge opposite = null;
                // In a four-edge loop, the edge opposite the one entered through sits two places
                // away, and the face across it belongs to the next ring.
                if (ncLoop.Edges[0] == fsPrev)
                    opposite = ncLoop.Edges[2];
                else if (ncLoop.Edges[1] == fsPrev)
                    opposite = ncLoop.Edges[3];
                else if (ncLoop.Edges[2] == fsPrev)
                    opposite = ncLoop.Edges[0];
                else if (ncLoop.Edges[3] == fsPrev)
                    opposite = ncLoop.Edges[1];
                next.Add(opposite.Face == nc ? opposite.AdjacentFace : opposite.Face);
                prev2.Add(opposite);
                previous = nc;
            }
            // The walk stops once the first face of the next ring is the final cap.
            if (next[0] == finalCF)
                cont = true;
            nxt = next;
            prevFS = prev2;
            matchPath = matchPath2;
            revise.Add(revise[0]);
            print.Add(revise);
        }
        return print;
    }

    /// <summary>
    /// Angle between a face's fitted normal and a direction, ignoring orientation, so it lies
    /// between 0 and π/2; 0 means the face is square to the direction.
    /// </summary>
    private static double minAngle(Polyline pl, Vector3d direction, double tol)
    {
        Plane pln = CurveUtilities.FitPolylinePlane(pl, tol);
        return Math.Min(BasicOpenNurbs.calcAngleBetweenVectors(pln.Normal, direction), BasicOpenNurbs.calcAngleBetweenVectors(-pln.Normal, direction));
    }

    /// <summary>
    /// A key lookup, so an index that is not in Vertices throws KeyNotFoundException.
    /// </summary>
    private Point3d findPoint(int vertexIndex)
    {
        return Vertices[vertexIndex].Point;
    }
}
