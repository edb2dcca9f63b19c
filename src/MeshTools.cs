/*
 * Static helpers for RhinoCommon meshes. They read topology to list edge lines, naked vertices and
 * naked edges, project vertices onto a brep, split quads along their shorter diagonal, and merge
 * nearby vertices through an octree. The nested MeshTopologyEditor copies the mesh's edge topology
 * into its own tables: for each edge, its sorted vertex pair and its list of faces. CollapseEdge
 * and SplitEdge then edit faces in place and keep those tables up to date. Faces to drop are only
 * recorded in DeletedFaces; RemoveMarkedFaces must be called afterwards to take them out of the
 * mesh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Collections;
using Rhino.Geometry.Intersect;

internal static class MeshTools
{
    /// <summary>
    /// Edits the given mesh in place and returns true in every case. Compact runs before the normal
    /// passes, so normals are computed for the mesh as it is after unused vertices and invalid
    /// faces are removed.
    /// </summary>
    internal static bool RecomputeNormals(Mesh mesh)
    {
        // Compact the mesh first.
        mesh.Compact();
        // Vertex normals come first, then one normal per face. Both write into the same mesh
        // instance.
        mesh.Normals.ComputeNormals();
        mesh.FaceNormals.ComputeFaceNormals();
        return true;
    }

    /// <summary>
    /// Returns one LineCurve per topology edge, in topology edge order. An edge shared by two faces
    /// is therefore listed once, not once per face.
    /// </summary>
    internal static List<LineCurve> GetEdgeLines(Mesh mesh)
    {
        List<LineCurve> result = new List<LineCurve>();
        int edgeCount = mesh.TopologyEdges.Count;
        for (int edgeIndex = 0; edgeIndex < edgeCount; edgeIndex++)
        {
            result.Add(new LineCurve(mesh.TopologyEdges.EdgeLine(edgeIndex)));
        }
        return result;
    }

    /// <summary>
    /// Reports the position of each topology vertex that touches at least one edge with exactly one
    /// connected face. Edges with two faces, or with three or more faces, do not count. A vertex
    /// with no connected vertices is skipped.
    /// </summary>
    internal static List<Point3d> GetNakedVertices(Mesh mesh)
    {
        int i, j;
        Point3d p;
        int[] connected;
        int[] faces;
        List<Point3d> result = new List<Point3d>();
        for (i = 0; i < mesh.TopologyVertices.Count; i++)
        {
            p = (Point3d)mesh.TopologyVertices[i];
            connected = mesh.TopologyVertices.ConnectedTopologyVertices(i);
            if (connected != null)
            {
                for (j = 0; j < connected.Length; j++)
                {
                    faces = mesh.TopologyEdges.GetConnectedFaces(mesh.TopologyEdges.GetEdgeIndex(i, connected[j]));
                    // Edge faces are looked up through the edge between this vertex and each
                    // neighbour. The first edge found with a single face is enough to report the
                    // vertex.
                    if (faces != null && faces.Length == 1)
                    {
                        result.Add(p);
                        // Stops after the first naked edge, so each vertex appears at most once in
                        // the result.
                        break;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Builds a line for each topology edge bounded by exactly one face. Its ends are the positions
    /// of the edge's two topology vertices.
    /// </summary>
    internal static List<LineCurve> GetNakedEdges(Mesh mesh)
    {
        List<LineCurve> result = new List<LineCurve>();
        int i;
        IndexPair vertices;
        int[] faces;
        for (i = 0; i < mesh.TopologyEdges.Count; i++)
        {
            faces = mesh.TopologyEdges.GetConnectedFaces(i);
            if (faces != null)
            {
                // Edges with zero faces or with several faces are left out.
                if (faces.Length == 1)
                {
                    vertices = mesh.TopologyEdges.GetTopologyVertices(i);
                    result.Add(new LineCurve((Point3d)mesh.TopologyVertices[vertices.I], (Point3d)mesh.TopologyVertices[vertices.J]));
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Moves vertices of the given mesh in place and returns that same instance. Each vertex is
    /// projected along the world Z axis onto the single brep, within the given tolerance.
    /// </summary>
    internal static Mesh ProjectVerticesToBreps(Mesh mesh, Brep brep, double tolerance)
    {
        Vector3d direction = Vector3d.ZAxis;
        List<Point3d> points = new List<Point3d>();
        List<Brep> breps = new List<Brep>();
        breps.Add(brep);
        for (int index = 0; index < mesh.Vertices.Count; index++)
        {
            points.Add((Point3d)mesh.Vertices[index]);
        }
        int[] pointIndices;
        // pointIndices maps each result point back to the index of the vertex it came from. One
        // vertex can produce several hits.
        Point3d[] results = Intersection.ProjectPointsToBrepsEx(breps, points, direction, tolerance, out pointIndices);
        if (results != null)
        {
            if (results.Length > 0)
            {
                for (int index = 0; index < results.Length; index++)
                {
                    if (results[index].IsValid)
                    {
                        // Hits are applied in result order. If a vertex has several hits, the last
                        // valid one overwrites the earlier ones.
                        mesh.Vertices.SetVertex(pointIndices[index], results[index]);
                    }
                }
            }
        }

        return mesh;
    }

    /// <summary>
    /// Returns a new all-triangle mesh and only reads the input. Each valid triangle is copied as
    /// it is. Each quad becomes two triangles split along its shorter diagonal. Invalid faces are
    /// dropped.
    /// </summary>
    internal static Mesh TriangulateQuads(Mesh mesh, bool recomputeNormals)
    {
        Mesh result;
        int vertexCount, faceCount;
        vertexCount = mesh.Vertices.Count;
        faceCount = mesh.Faces.Count;
        result = new Mesh();
        //Vertices can already be welded in this mesh instance
        //Lets not weld or we will run the risk of getting Vertal Index is invalid errors
        for (int kk = 0; kk < vertexCount; kk++)
        {
            // Vertices are copied one to one by index, so the original face indices stay valid in
            // the new mesh without remapping.
            result.Vertices.Add(mesh.Vertices[kk]);
        }

        // re-triangulate
        for (int kk = 0; kk < faceCount; kk++)
        {
            MeshFace face = mesh.Faces.GetFace(kk);
            if (face.IsValid())
            {
                int v0 = face.A, v1 = face.B, v2 = face.C;
                if (face.IsTriangle)
                {
                    result.Faces.AddFace(v0, v1, v2);
                }
                else
                {
                    int v3 = face.D;
                    var pt0 = (Point3d)mesh.Vertices[v0];
                    var pt1 = (Point3d)mesh.Vertices[v1];
                    var pt2 = (Point3d)mesh.Vertices[v2];
                    var pt3 = (Point3d)mesh.Vertices[v3];

                    // Compares squared lengths of diagonals 0–2 and 1–3, so no square root is
                    // needed. Example: pt0=(0,0,0), pt1=(2,0,0), pt2=(3,1,0), pt3=(0,1,0) gives 10
                    // for 0–2 and 5 for 1–3. The test fails, so the split runs along 1–3 into
                    // (v0,v1,v3) and (v1,v2,v3). Ties also take the 1–3 diagonal.
                    if (Math.Pow(pt0.X - pt2.X, 2) + Math.Pow(pt0.Y - pt2.Y, 2) + Math.Pow((pt0.Z) - pt2.Z, 2) < Math.Pow(pt1.X - pt3.X, 2) + Math.Pow(pt1.Y - pt3.Y, 2) + Math.Pow((pt1.Z) - pt3.Z, 2))
                    {
                        // Both triangles keep the quad's corner order, so their winding matches
                        // the quad's.
                        result.Faces.AddFace(v0, v1, v2);
                        result.Faces.AddFace(v2, v3, v0);
                    }
                    else
                    {
                        result.Faces.AddFace(v0, v1, v3);
                        result.Faces.AddFace(v1, v2, v3);
                    }
                }
            }
        }

        // Normals are not copied from the input, so the result has none unless they are recomputed
        // here.
        if (recomputeNormals == true)
        {
            RecomputeNormals(result);
        }
        return result;
    }

    /// <summary>
    /// Builds a new mesh in which vertices are merged through an octree built from the tolerance
    /// and the mesh bounds. Vertices are visited in index order, so the first vertex of each group
    /// becomes the kept vertex. vertexMap sends each old vertex index to its index in the result,
    /// and faces are rewritten through it.
    /// </summary>
    internal static Mesh WeldVertices(Mesh mesh, double tolerance)
    {
        BoundingBox bounds = mesh.GetBoundingBox(false);
        Mesh result = new Mesh();
        int[] vertexMap = new int[mesh.Vertices.Count];
        ZenviNia.Geometry.NodeOctree octree = new ZenviNia.Geometry.NodeOctree(tolerance, bounds);
        int nextIndex = 0;
        for (int index = 0; index < mesh.Vertices.Count; index++)
        {
            Point3d point = (Point3d)mesh.Vertices[index];
            ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> node = octree.FindPoint(point);
            // No nearby point has been stored yet, so this vertex is kept. The octree stores the
            // vertex's new index, and later matches read it back through node.Item.
            if (node == null)
            {
                result.Vertices.Add(point);
                octree.AddPoint(nextIndex, point);

                vertexMap[index] = nextIndex++;
            }
            else
            {
                // A matching point already exists, so this vertex is mapped onto that kept
                // vertex's index and adds no vertex of its own.
                vertexMap[index] = node.Item;
            }
        }
        for (int index = 0; index < mesh.Faces.Count; index++)
        {
            MeshFace face = mesh.Faces.GetFace(index);
            // Only valid faces are remapped. A quad stays a quad even if two of its corners now
            // map to the same vertex.
            if (face.IsValid())
            {
                int a = vertexMap[face.A];
                int b = vertexMap[face.B];
                int c = vertexMap[face.C];
                if (face.IsTriangle)
                {
                    result.Faces.AddFace(a, b, c);
                }
                else
                {
                    int d = vertexMap[face.D];
                    result.Faces.AddFace(a, b, c, d);
                }
            }
        }
        // Compacts the new mesh and computes its normals before it is returned.
        RecomputeNormals(result);

        return result;
    }

    /// <summary>
    /// Edits one mesh in place. It keeps its own per-edge tables, which BuildTopology fills from
    /// the mesh topology, so edges can be collapsed or split without rebuilding topology after each
    /// step. Edge indices are positions in EdgeVertices and EdgeFaces. These lists only grow:
    /// SplitQuadFace appends a new diagonal edge each time it runs.
    /// </summary>
    internal class MeshTopologyEditor
    {
        internal Mesh Mesh;
        /// <summary>
        /// Face indices waiting to be taken out by RemoveMarkedFaces. Until then these faces stay
        /// in the mesh.
        /// </summary>
        internal List<int> DeletedFaces = new List<int>();
        /// <summary>
        /// For each edge index, the indices of the faces that use that edge. A collapsed edge is
        /// left with an empty list.
        /// </summary>
        internal List<List<int>> EdgeFaces;
        /// <summary>
        /// For each edge index, its two vertex indices stored smaller first. FindEdge depends on
        /// this order.
        /// </summary>
        internal List<int[]> EdgeVertices;
        /// <summary>
        /// Filled once by BuildTopology and sized by the vertex count at that time.
        /// </summary>
        internal bool[] BoundaryVertices;
        /// <summary>
        /// Number of entries in the edge tables. It grows past the mesh's topology edge count as
        /// quads are split.
        /// </summary>
        internal int EdgeCount;
        internal int VertexCount;
        /// <summary>
        /// Index of the last edge FindEdge found. The next search starts there.
        /// </summary>
        internal int SearchCursor;
        /// <summary>
        /// Static, so every editor instance shares it. CollapseEdge flips it to alternate which
        /// endpoint of an interior edge survives.
        /// </summary>
        internal static bool SplitToggle;

        /// <summary>
        /// The tables are built immediately, so the editor reflects the mesh as it is at
        /// construction.
        /// </summary>
        internal MeshTopologyEditor(Mesh mesh)
        {
            this.Mesh = mesh;
            this.BuildTopology();
        }

        /// <summary>
        /// Replaces all tables with a fresh copy of the mesh's topology edges. Edits made through
        /// the editor before this call are forgotten.
        /// </summary>
        internal void BuildTopology()
        {
            this.EdgeCount = this.Mesh.TopologyEdges.Count;
            this.EdgeVertices = new List<int[]>(this.EdgeCount);
            this.EdgeFaces = new List<List<int>>(this.EdgeCount);
            this.VertexCount = this.Mesh.Vertices.Count;
            this.BoundaryVertices = new bool[this.VertexCount];
            for (int edgeIndex = 0; edgeIndex < this.EdgeCount; edgeIndex++)
            {
                IndexPair indexPair = this.Mesh.TopologyEdges.GetTopologyVertices(edgeIndex);
                int start = indexPair.I;
                int end = indexPair.J;
                // Sorts the pair so each edge has exactly one stored form, whatever order its
                // vertices were listed in.
                if (end < start) { int tmp = start; start = end; end = tmp; }
                this.EdgeVertices.Add(new int[] { start, end });
                int[] connectedFaces = this.Mesh.TopologyEdges.GetConnectedFaces(edgeIndex);
                this.EdgeFaces.Add(new List<int>(connectedFaces));
                // An edge with a single face marks both of its endpoints as boundary vertices.
                if (connectedFaces.Length == 1)
                {
                    this.BoundaryVertices[start] = true;
                    this.BoundaryVertices[end] = true;
                }
            }
        }

        /// <summary>
        /// Indices outside the range captured by BuildTopology, such as a vertex added later by
        /// SplitEdge, are reported as not on the boundary.
        /// </summary>
        internal bool IsBoundaryVertex(int vertex)
        {
            if (vertex >= 0 && vertex < this.VertexCount)
            {
                return this.BoundaryVertices[vertex];
            }
            return false;
        }

        /// <summary>
        /// Returns the edge index for an unordered vertex pair, or -1 if there is none. The search
        /// starts at SearchCursor, so edges near the last hit are found quickly. Each hit moves the
        /// cursor.
        /// </summary>
        internal int FindEdge(int vertexA, int vertexB)
        {
            if (vertexB < vertexA)
            {
                int tmp = vertexA;
                vertexA = vertexB;
                vertexB = tmp;
            }
            // The edge found last time is tried first.
            if (this.EdgeVertices[this.SearchCursor][0] == vertexA && this.EdgeVertices[this.SearchCursor][1] == vertexB)
            {
                return this.SearchCursor;
            }
            // Checks cursor−j and cursor+j for j from 1 while both stay in range. Example:
            // EdgeCount 10 and cursor 3 give range 3. This checks 2, 4, 1 and 5, then index 0
            // below, then 6 to 9 above, so every index is covered once.
            int range = Math.Min(this.SearchCursor, this.EdgeCount - this.SearchCursor);
            for (int j = 1; j < range; j++)
            {
                int candidate = this.SearchCursor - j;
                if (this.EdgeVertices[candidate][0] == vertexA && this.EdgeVertices[candidate][1] == vertexB)
                {
                    this.SearchCursor = candidate;
                    return candidate;
                }
                candidate = this.SearchCursor + j;
                if (this.EdgeVertices[candidate][0] == vertexA && this.EdgeVertices[candidate][1] == vertexB)
                {
                    this.SearchCursor = candidate;
                    return candidate;
                }
            }
            // Scans whatever is left below the outward window, from 0 up to cursor−range.
            int lowerEnd = this.SearchCursor - range;
            for (int k = 0; k <= lowerEnd; k++)
            {
                if (this.EdgeVertices[k][0] == vertexA && this.EdgeVertices[k][1] == vertexB)
                {
                    this.SearchCursor = k;
                    return k;
                }
            }
            // Then scans whatever is left above the window, up to the end of the table.
            int upper = this.SearchCursor + range;
            while (upper < this.EdgeCount)
            {
                if (this.EdgeVertices[upper][0] == vertexA && this.EdgeVertices[upper][1] == vertexB)
                {
                    this.SearchCursor = upper;
                    return upper;
                }
                upper++;
            }
            return -1;
        }

        /// <summary>
        /// Swaps the first occurrence of oldFace in the edge's face list for newFace. Returns false
        /// for an index out of range, including -1 from FindEdge, or when oldFace is not in the
        /// list.
        /// </summary>
        internal bool ReplaceEdgeFace(int edge, int oldFace, int newFace)
        {
            if (edge >= 0 && edge < this.EdgeCount)
            {
                int count = this.EdgeFaces[edge].Count;
                for (int j = 0; j < count; j++)
                {
                    if (this.EdgeFaces[edge][j] == oldFace)
                    {
                        this.EdgeFaces[edge][j] = newFace;
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// List.Remove drops the first occurrence only. The method returns true for any edge in
        /// range, even if the face was not in the list.
        /// </summary>
        internal bool RemoveEdgeFace(int edge, int face)
        {
            if (edge >= 0 && edge < this.EdgeCount)
            {
                this.EdgeFaces[edge].Remove(face);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Out-of-range edges report 0 faces.
        /// </summary>
        internal int FaceCountOnEdge(int edge)
        {
            if (edge >= 0 && edge < this.EdgeCount)
            {
                return this.EdgeFaces[edge].Count;
            }
            return 0;
        }

        /// <summary>
        /// Rewrites face as triangle (B,D,C) and marks removedFace for deletion. It clears the face
        /// lists of clearedEdge and of the A–D edge, replaces removedFace with face on the C–D
        /// edge, and renames the A end of edge to D. It returns true in every case.
        /// </summary>
        internal bool ReassignFace(int vertexA, int vertexB, int vertexC, int vertexD, int face, int removedFace, int edge, int clearedEdge)
        {
            this.EdgeFaces[clearedEdge].Clear();
            this.Mesh.Faces.SetFace(face, vertexB, vertexD, vertexC);
            int edgeAD = this.FindEdge(vertexA, vertexD);
            this.EdgeFaces[edgeAD].Clear();
            int edgeCD = this.FindEdge(vertexC, vertexD);
            this.ReplaceEdgeFace(edgeCD, removedFace, face);
            this.ReplaceEdgeVertex(edge, vertexA, vertexD);
            this.DeletedFaces.Add(removedFace);
            return true;
        }

        /// <summary>
        /// Returns the first of corners A and B that is not in the given pair. Otherwise it returns
        /// C without checking it. Corner D is never looked at.
        /// </summary>
        internal int OppositeVertex(int faceIndex, int vertexA, int vertexB)
        {
            MeshFace face = this.Mesh.Faces[faceIndex];
            int vertex = face.A;
            if (vertex != vertexA && vertex != vertexB)
            {
                return vertex;
            }
            vertex = face.B;
            if (vertex != vertexA && vertex != vertexB)
            {
                return vertex;
            }
            return face.C;
        }

        /// <summary>
        /// Renames one endpoint of an edge and keeps the pair sorted. Example: [2,7] with 2
        /// replaced by 9 becomes [7,9], and [2,7] with 7 replaced by 1 becomes [1,2]. Returns false
        /// if oldVertex is not an endpoint.
        /// </summary>
        private bool ReplaceEdgeVertex(int edge, int oldVertex, int newVertex)
        {
            if (this.EdgeVertices[edge][0] == oldVertex)
            {
                if (newVertex >= this.EdgeVertices[edge][1])
                {
                    this.EdgeVertices[edge][0] = this.EdgeVertices[edge][1];
                    this.EdgeVertices[edge][1] = newVertex;
                    return true;
                }
                this.EdgeVertices[edge][0] = newVertex;
                return true;
            }
            if (this.EdgeVertices[edge][1] == oldVertex)
            {
                if (newVertex > this.EdgeVertices[edge][0])
                {
                    this.EdgeVertices[edge][1] = newVertex;
                    return true;
                }
                this.EdgeVertices[edge][1] = this.EdgeVertices[edge][0];
                this.EdgeVertices[edge][0] = newVertex;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Puts newVertex in place of oldVertex among corners A, B and C. SetFace with three
        /// indices stores the face as a triangle. Returns the corner that is neither the replaced
        /// one nor otherVertex, or -1 if oldVertex is not one of A, B or C.
        /// </summary>
        private int ReplaceFaceVertex(int faceIndex, int oldVertex, int newVertex, int otherVertex)
        {
            MeshFace face = this.Mesh.Faces[faceIndex];
            int a = face.A;
            int b = face.B;
            int c = face.C;
            if (a == oldVertex)
            {
                this.Mesh.Faces.SetFace(faceIndex, newVertex, b, c);
                if (b == otherVertex)
                {
                    return c;
                }
                return b;
            }
            if (b == oldVertex)
            {
                this.Mesh.Faces.SetFace(faceIndex, a, newVertex, c);
                if (a == otherVertex)
                {
                    return c;
                }
                return a;
            }
            if (c == oldVertex)
            {
                this.Mesh.Faces.SetFace(faceIndex, a, b, newVertex);
                if (b == otherVertex)
                {
                    return a;
                }
                return b;
            }
            return -1;
        }

        internal bool RemoveMarkedFaces()
        {
            int count = this.DeletedFaces.Count;
            // After an ascending sort, removing from the highest index down keeps the remaining
            // indices in the list pointing at the same faces.
            this.DeletedFaces.Sort();
            for (int i = count - 1; i >= 0; i--)
            {
                this.Mesh.Faces.RemoveAt(this.DeletedFaces[i]);
            }
            return true;
        }

        /// <summary>
        /// Merges the two endpoints of an edge into one, rewiring faces and edge tables. The
        /// affected faces are only marked for deletion here. Returns false for an index out of
        /// range and for the topology cases rejected below. No vertex is removed from the mesh.
        /// </summary>
        internal bool CollapseEdge(int edge)
        {
            if (edge < 0 || edge >= this.EdgeCount)
            {
                return false;
            }
            int first = this.EdgeVertices[edge][0];
            int second = this.EdgeVertices[edge][1];
            int removed = second;
            int kept = first;
            List<int> pendingEdges = new List<int>();
            int face;
            int opposite;
            // For an edge with two faces, the vertices opposite the edge must both be boundary
            // vertices or both be interior. A mix of one of each returns false.
            if (this.EdgeFaces[edge].Count == 2)
            {
                face = this.EdgeFaces[edge][0];
                opposite = this.OppositeVertex(face, removed, kept);
                if (this.IsBoundaryVertex(opposite))
                {
                    face = this.EdgeFaces[edge][1];
                    opposite = this.OppositeVertex(face, removed, kept);
                    if (!this.IsBoundaryVertex(opposite))
                    {
                        return false;
                    }
                }
                else
                {
                    face = this.EdgeFaces[edge][1];
                    opposite = this.OppositeVertex(face, removed, kept);
                    if (this.IsBoundaryVertex(opposite))
                    {
                        return false;
                    }
                }
            }
            // If both endpoints are on the boundary the edge is refused. If only one is, that
            // endpoint is kept in place, so the boundary vertex never moves.
            if (this.IsBoundaryVertex(first))
            {
                if (this.IsBoundaryVertex(second))
                {
                    return false;
                }
            }
            else if (this.IsBoundaryVertex(second))
            {
                removed = first;
                kept = second;
            }
            else
            {
                // For two interior endpoints, the surviving endpoint is moved to the midpoint.
                // Example: (0,0,0) and (2,0,0) give (1,0,0). SplitToggle alternates between
                // keeping second and keeping first.
                var point3D = (Point3d)this.Mesh.Vertices[first];
                var point3D2 = (Point3d)this.Mesh.Vertices[second];
                var point3D3 = new Point3d((point3D.X + point3D2.X) / 2.0, (point3D.Y + point3D2.Y) / 2.0, (point3D.Z + point3D2.Z) / 2.0);
                if (SplitToggle)
                {
                    this.Mesh.Vertices.SetVertex(second, point3D3);
                    removed = first;
                    kept = second;
                    SplitToggle = false;
                }
                else
                {
                    this.Mesh.Vertices.SetVertex(first, point3D3);
                    SplitToggle = true;
                }
            }
            List<int> handledEdges = new List<int>();
            handledEdges.Add(edge);
            int faceCount = this.EdgeFaces[edge].Count;
            List<int> edgesToClear = new List<int>();
            MeshFace meshFace;
            // Each face on the edge is first reduced to a triangle if it is a quad, then marked
            // deleted. Neighbours across the removed–opposite edge are moved onto the
            // kept–opposite edge, and the edges leading from the removed vertex to those
            // neighbours' third corners are queued.
            for (int h = 0; h < faceCount; h++)
            {
                face = this.EdgeFaces[edge][h];
                meshFace = this.Mesh.Faces[face];
                if (meshFace.IsQuad)
                {
                    this.SplitQuadFace(face, first, second);
                }
                this.DeletedFaces.Add(face);
                opposite = this.OppositeVertex(face, removed, kept);
                int removedEdge = this.FindEdge(removed, opposite);
                int keptEdge = this.FindEdge(kept, opposite);
                handledEdges.Add(keptEdge);
                handledEdges.Add(removedEdge);
                if (removedEdge >= 0)
                {
                    int neighbourCount = this.EdgeFaces[removedEdge].Count;
                    for (int i = 0; i < neighbourCount; i++)
                    {
                        int neighbour = this.EdgeFaces[removedEdge][i];
                        if (neighbour != face)
                        {
                            meshFace = this.Mesh.Faces[neighbour];
                            if (meshFace.IsQuad)
                            {
                                this.SplitQuadFace(neighbour, removed, opposite);
                            }
                            int third = this.OppositeVertex(neighbour, removed, opposite);
                            if (keptEdge >= 0)
                            {
                                this.EdgeFaces[keptEdge].Add(neighbour);
                            }
                            int nextEdge = this.FindEdge(removed, third);
                            if (nextEdge >= 0)
                            {
                                pendingEdges.Add(nextEdge);
                            }
                        }
                    }
                    // The removed side edge is emptied at the end instead of now, because its face
                    // list is still being read in this loop.
                    if (removedEdge != edge)
                    {
                        edgesToClear.Add(removedEdge);
                    }
                    if (keptEdge >= 0)
                    {
                        this.EdgeFaces[keptEdge].Remove(face);
                    }
                }
            }
            // pendingEdges can grow inside the loop, and Count is read again on each pass. This
            // walks outward across the faces around the removed vertex, renaming it to the kept
            // vertex in edge pairs and in faces.
            for (int j = 0; j < pendingEdges.Count; j++)
            {
                int pending = pendingEdges[j];
                int other = this.EdgeVertices[pending][0];
                if (other == removed)
                {
                    other = this.EdgeVertices[pending][1];
                }
                // Edges already handled around the collapsed faces keep their vertex pairs
                // unchanged.
                if (!handledEdges.Contains(pending))
                {
                    this.ReplaceEdgeVertex(pending, removed, kept);
                }
                int pendingFaceCount = this.EdgeFaces[pending].Count;
                for (int k = 0; k < pendingFaceCount; k++)
                {
                    int neighbour = this.EdgeFaces[pending][k];
                    // Faces marked for deletion are skipped, so their corners are left as they
                    // were.
                    if (!this.DeletedFaces.Contains(neighbour))
                    {
                        meshFace = this.Mesh.Faces[neighbour];
                        if (meshFace.IsQuad)
                        {
                            this.SplitQuadFace(neighbour, removed, other);
                        }
                        // The returned corner leads to the next edge around the removed vertex.
                        // That edge is queued only if it is neither queued nor handled yet, so the
                        // walk ends.
                        int next = this.ReplaceFaceVertex(neighbour, removed, kept, other);
                        if (next >= 0)
                        {
                            int nextEdge = this.FindEdge(removed, next);
                            if (nextEdge >= 0 && !pendingEdges.Contains(nextEdge) && !handledEdges.Contains(nextEdge))
                            {
                                pendingEdges.Add(nextEdge);
                            }
                        }
                    }
                }
            }
            // Empties the collapsed edge and the removed side edges, so FaceCountOnEdge reports 0
            // for them from now on.
            this.EdgeFaces[edge].Clear();
            int clearCount = edgesToClear.Count;
            for (int l = 0; l < clearCount; l++)
            {
                this.EdgeFaces[edgesToClear[l]].Clear();
            }
            return true;
        }

        /// <summary>
        /// Splits a quad into two triangles along its shorter diagonal, with ties going to 1–3. The
        /// new triangle is written at index Faces.Count, and SetFace appends a face when given that
        /// index. Returns the new face's index.
        /// </summary>
        internal int SplitQuadFace(int faceIndex, int vertexA, int vertexB)
        {
            int newFace = this.Mesh.Faces.Count;
            MeshFace face = this.Mesh.Faces[faceIndex];
            int v0 = face.A;
            int v1 = face.B;
            int v2 = face.C;
            int v3 = face.D;
            var pt0 = new Point3d(this.Mesh.Vertices[v0]);
            var pt1 = new Point3d(this.Mesh.Vertices[v1]);
            var pt2 = new Point3d(this.Mesh.Vertices[v2]);
            var pt3 = new Point3d(this.Mesh.Vertices[v3]);
            int edgeIndex;
            var keepsEdge = false;
            // keepsEdge is set when the pair (vertexA, vertexB) is a quad side that touches v3.
            // The triangle containing that side stays at faceIndex, so any edge face list that
            // refers to faceIndex for that side stays correct.
            if (pt0.DistanceTo(pt2) < pt1.DistanceTo(pt3))
            {
                if (v0 == vertexA)
                {
                    if (v3 == vertexB)
                    {
                        keepsEdge = true;
                    }
                }
                else if (v0 == vertexB)
                {
                    if (v3 == vertexA)
                    {
                        keepsEdge = true;
                    }
                }
                else if (v2 == vertexA)
                {
                    if (v3 == vertexB)
                    {
                        keepsEdge = true;
                    }
                }
                else if (v2 == vertexB)
                {
                    if (v3 == vertexA)
                    {
                        keepsEdge = true;
                    }
                }
                // Only the two outer sides that move to the new triangle have faceIndex replaced
                // by newFace in their face lists.
                if (keepsEdge)
                {
                    this.Mesh.Faces.SetFace(faceIndex, v0, v2, v3);
                    this.Mesh.Faces.SetFace(newFace, v0, v1, v2);
                    edgeIndex = this.FindEdge(v0, v1);
                    this.ReplaceEdgeFace(edgeIndex, faceIndex, newFace);
                    edgeIndex = this.FindEdge(v1, v2);
                    this.ReplaceEdgeFace(edgeIndex, faceIndex, newFace);
                }
                else
                {
                    this.Mesh.Faces.SetFace(faceIndex, v0, v1, v2);
                    this.Mesh.Faces.SetFace(newFace, v0, v2, v3);
                    edgeIndex = this.FindEdge(v2, v3);
                    this.ReplaceEdgeFace(edgeIndex, faceIndex, newFace);
                    edgeIndex = this.FindEdge(v3, v0);
                    this.ReplaceEdgeFace(edgeIndex, faceIndex, newFace);
                }
                // The diagonal becomes a new edge stored smaller index first, in line with the
                // EdgeVertices order.
                if (v0 < v2)
                {
                    this.EdgeVertices.Add(new int[] { v0, v2 });
                }
                else
                {
                    this.EdgeVertices.Add(new int[] { v2, v0 });
                }
            }
            else
            {
                // Same scheme for the 1–3 diagonal. Here the sides that stay with faceIndex are
                // the ones touching v2.
                if (v1 == vertexA)
                {
                    if (v2 == vertexB)
                    {
                        keepsEdge = true;
                    }
                }
                else if (v1 == vertexB)
                {
                    if (v2 == vertexA)
                    {
                        keepsEdge = true;
                    }
                }
                else if (v3 == vertexA)
                {
                    if (v2 == vertexB)
                    {
                        keepsEdge = true;
                    }
                }
                else if (v3 == vertexB)
                {
                    if (v2 == vertexA)
                    {
                        keepsEdge = true;
                    }
                }
                if (keepsEdge)
                {
                    this.Mesh.Faces.SetFace(faceIndex, v1, v2, v3);
                    this.Mesh.Faces.SetFace(newFace, v0, v1, v3);
                    edgeIndex = this.FindEdge(v0, v1);
                    this.ReplaceEdgeFace(edgeIndex, faceIndex, newFace);
                    edgeIndex = this.FindEdge(v0, v3);
                    this.ReplaceEdgeFace(edgeIndex, faceIndex, newFace);
                }
                else
                {
                    this.Mesh.Faces.SetFace(faceIndex, v0, v1, v3);
                    this.Mesh.Faces.SetFace(newFace, v1, v2, v3);
                    edgeIndex = this.FindEdge(v1, v2);
                    this.ReplaceEdgeFace(edgeIndex, faceIndex, newFace);
                    edgeIndex = this.FindEdge(v2, v3);
                    this.ReplaceEdgeFace(edgeIndex, faceIndex, newFace);
                }
                if (v1 < v3)
                {
                    this.EdgeVertices.Add(new int[] { v1, v3 });
                }
                else
                {
                    this.EdgeVertices.Add(new int[] { v3, v1 });
                }
            }
            // The new diagonal edge's index is the old EdgeCount. Both triangles are listed as its
            // faces.
            this.EdgeCount++;
            this.EdgeFaces.Add(new List<int>(new int[] { faceIndex, newFace }));
            return newFace;
        }

        /// <summary>
        /// Inserts a new vertex at the edge's midpoint and splits each face on the edge into two
        /// triangles that meet at it. Example: an edge from (0,0,0) to (4,0,0) gets (2,0,0). In the
        /// edge tables, only the face list of the edge from the apex to the far end changes.
        /// </summary>
        internal bool SplitEdge(int edge)
        {
            if (edge < 0 || edge >= this.EdgeCount)
            {
                return false;
            }
            int first = this.EdgeVertices[edge][0];
            int second = this.EdgeVertices[edge][1];
            // The midpoint is appended at index Vertices.Count. SetVertex adds a vertex when given
            // that index.
            int midIndex = this.Mesh.Vertices.Count;
            var point3D = (Point3d)this.Mesh.Vertices[first];
            var point3D2 = (Point3d)this.Mesh.Vertices[second];
            var point3D3 = new Point3d((point3D.X + point3D2.X) / 2.0, (point3D.Y + point3D2.Y) / 2.0, (point3D.Z + point3D2.Z) / 2.0);
            this.Mesh.Vertices.SetVertex(midIndex, point3D3);
            // New triangles take consecutive indices from the current face count. newFace is
            // incremented after each one is written.
            int newFace = this.Mesh.Faces.Count;
            int count = this.EdgeFaces[edge].Count;
            for (int i = 0; i < count; i++)
            {
                int faceIndex = this.EdgeFaces[edge][i];
                MeshFace face = this.Mesh.Faces[faceIndex];
                // A quad is split first, and the face is read again so the code below always sees
                // a triangle. The next free face index comes after the triangle the split created.
                if (face.IsQuad)
                {
                    newFace = this.SplitQuadFace(faceIndex, first, second) + 1;
                    face = this.Mesh.Faces[faceIndex];
                }
                int start;
                int end;
                int sharedEdge;
                // Finds the apex, the first of corners A, B and C not on the edge. The original
                // face keeps the half holding the start side. The new face takes the apex–end
                // side, keeping the corner order so winding does not change. Example: apex C gives
                // (A,mid,C) and (mid,B,C).
                int apex = face.A;
                if (apex == first || second == apex)
                {
                    apex = face.B;
                    if (apex == first || second == apex)
                    {
                        apex = face.C;
                        start = face.A;
                        end = face.B;
                        this.Mesh.Faces.SetFace(newFace, midIndex, end, apex);
                        sharedEdge = this.FindEdge(end, apex);
                        this.ReplaceEdgeFace(sharedEdge, faceIndex, newFace++);
                        this.Mesh.Faces.SetFace(faceIndex, start, midIndex, apex);
                    }
                    else
                    {
                        end = face.C;
                        start = face.A;
                        this.Mesh.Faces.SetFace(newFace, apex, end, midIndex);
                        sharedEdge = this.FindEdge(apex, end);
                        this.ReplaceEdgeFace(sharedEdge, faceIndex, newFace++);
                        this.Mesh.Faces.SetFace(faceIndex, start, apex, midIndex);
                    }
                }
                else
                {
                    end = face.C;
                    start = face.B;
                    this.Mesh.Faces.SetFace(newFace, midIndex, end, apex);
                    sharedEdge = this.FindEdge(apex, end);
                    this.ReplaceEdgeFace(sharedEdge, faceIndex, newFace++);
                    this.Mesh.Faces.SetFace(faceIndex, apex, start, midIndex);
                }
            }
            return true;
        }
    }
}
