/*
 * Holds the shared point list, closed flag, colour map and texture maps of an indexed face set,
 * writes and reads them as STEP, JSON and XML, and converts between Rhino meshes and IFC face
 * sets. FromMesh turns a Rhino mesh into 1-based index lists, optionally welding vertices, and
 * builds an IfcPolygonalFaceSet if any face keeps four indices, otherwise an
 * IfcTriangulatedFaceSet. getMeshWorker goes the other way: with several colours it gives every
 * face its own vertices so each face is coloured on its own; otherwise it shares the point list
 * and sends faces with voids or more than four corners through planar breps and MeshConverter.
 * Bounding boxes count only points that faces reference.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace ZenviNia.Ifc
{
    [Serializable]
    public abstract class IfcTessellatedFaceSet : IfcTessellatedItem, IfcBooleanOperand, IBaseClassIfc
    {
        public IfcCartesianPointList Coordinates { get { return mCoordinates; } set { mCoordinates = value; } }
        /// <summary>
        /// UNKNOWN reads as false here, and the setter only ever stores TRUE or FALSE, so once this
        /// property is set the IFC4X3 output can no longer be "$".
        /// </summary>
        public bool Closed { get { return mClosed == IfcLogicalEnum.TRUE; } set { mClosed = value ? IfcLogicalEnum.TRUE : IfcLogicalEnum.FALSE; } }   
        public IfcIndexedColourMap HasColours { get { return mHasColours; } set { mHasColours = value; } }
        /// <summary>
        /// Read-only; texture maps are added to or removed from the returned set itself.
        /// </summary>
        public STEP.SET<IfcIndexedTextureMap> HasTextures { get { return mHasTextures; }  }
        internal IfcCartesianPointList mCoordinates = null;
        internal IfcLogicalEnum mClosed = IfcLogicalEnum.UNKNOWN;
        internal IfcIndexedColourMap mHasColours = null;
        internal STEP.SET<IfcIndexedTextureMap> mHasTextures = new STEP.SET<IfcIndexedTextureMap>();
        protected IfcTessellatedFaceSet() : base()
        { }
        /// <summary>
        /// Copies the point list into the target database through its factory, so the copy points
        /// at a point list owned by db.
        /// </summary>
        protected IfcTessellatedFaceSet(DatabaseIfc db, IfcTessellatedFaceSet s, DuplicateOptions options) : base(db, s, options)
        {
            Coordinates = db.Factory.Duplicate<IfcCartesianPointList>(s.Coordinates);
        }

        protected IfcTessellatedFaceSet(IfcCartesianPointList pl) : base(pl.ModelContext)
        {
            Coordinates = pl;
        }
        /// <summary>
        /// Coordinates must be set, since getJson is called on it without a null check; colours and
        /// textures are written only when present, and an empty texture set leaves the key out.
        /// </summary>
        protected override void setJSON(Newtonsoft.Json.Linq.JObject obj, BaseClassIfc host, SetJsonOptions options)
        {
            base.setJSON(obj, host, options);
            obj["Coordinates"] = Coordinates.getJson(this, options);
            if (mHasColours != null)
                obj["HasColours"] = mHasColours.getJson(this, options);
            if (mHasTextures.Count > 0)
            {
                Newtonsoft.Json.Linq.JArray ja = new Newtonsoft.Json.Linq.JArray();
                foreach (IfcIndexedTextureMap m in HasTextures)
                    ja.Add(m.getJson(this, options));
                obj["HasTextures"] = ja;
            }
        }
        /// <summary>
        /// Writes the coordinates reference, then the Closed attribute only for IFC4X3, as "$"
        /// while it is UNKNOWN.
        /// </summary>
        protected virtual void WriteStepLineWorker(System.IO.TextWriter textWriter, ReleaseVersion release)
        {
            textWriter.Write(",#" + mCoordinates.StepId.ToString());
            if (release == ReleaseVersion.IFC4X3)
            textWriter.Write(mClosed == IfcLogicalEnum.UNKNOWN ? ",$" : ",." + STEP.ParserSTEP.BoolToString(Closed));
        }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // For a point list with StepId 12: IFC4X3 with UNKNOWN gives ",#12,$", IFC4X3 with a
            // set flag gives ",#12," plus the BoolToString text, and any other release gives
            // ",#12".
            return ",#" + mCoordinates.StepId.ToString() + (release == ReleaseVersion.IFC4X3 ? (mClosed == IfcLogicalEnum.UNKNOWN ? ",$" : "," + STEP.ParserSTEP.BoolToString(Closed)) : ""); 
        }
        
        /// <summary>
        /// Reads the fields in the order BuildStringSTEP writes them. The referenced point list
        /// must already be in the dictionary, or the ConcurrentDictionary indexer throws; an entity
        /// of another type becomes null through the "as" cast.
        /// </summary>
        internal override void parse(string line, ref int ipos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            mCoordinates = dictionary[STEP.ParserSTEP.StripLink(line, ref ipos, len)] as IfcCartesianPointList;
            if(release == ReleaseVersion.IFC4X3)
                mClosed = ParserIfc.StripLogical(line, ref ipos, len);
        }

        /// <summary>
        /// Only Coordinates is written at this level; other attributes go through the base call.
        /// </summary>
        internal override void WriteXml(System.Xml.XmlElement element, BaseClassIfc host, Dictionary<string, System.Xml.XmlElement> map)
        {
            base.WriteXml(element, host, map);
            element.AppendChild(Coordinates.GetXML(element.OwnerDocument, "Coordinates", this, map));
        }
        internal override void ReadXml(System.Xml.XmlElement element)
        {
            base.ReadXml(element);
            mCoordinates = ReadXmlEntity<IfcCartesianPointList>(element, "Coordinates");
        }

        /// <summary>
        /// Different types fail at once, the base attributes are compared next, and the point
        /// lists, compared within tol, decide the result.
        /// </summary>
        internal override bool IsEquivalentTo(BaseClassIfc other, double tol)
        {
            if (!(other is IfcTessellatedFaceSet t))
                return false;
            if (!base.IsEquivalentTo(other, tol))
                return false;
            return Coordinates.IsEquivalentTo(t.Coordinates, tol);
        }
        /// <summary>
        /// Ordering is delegated to the point list; with no point list the StepId itself is
        /// returned.
        /// </summary>
        internal override int compareTo(BaseClassIfc other)
        {
            IfcRepresentationItem i = Coordinates;
            if (i != null)
                return i.compareTo(other);
            return StepId;
        }
        /// <summary>
        /// The point list is disposed only when children are included, and before the base class
        /// disposes this item.
        /// </summary>
        protected override bool DisposeWorker(bool children)
        {
            if (children)
                Coordinates.Dispose(children);
            return base.DisposeWorker(children);
        }
        /// <summary>
        /// Gathers the 1-based indices used by the faces, so points in the list that no face uses
        /// do not widen the box. With 5 points and one triangle (1,2,3), only the first three
        /// points count.
        /// </summary>
        public override Rhino.Geometry.BoundingBox GetBoundingBox(bool accurate, double tol)
        {
            List<Rhino.Geometry.Point3d> ptsAll = Coordinates.Points();
            HashSet<int> inds = new HashSet<int>();
            if (this is IfcTriangulatedFaceSet tf)
            {
                foreach (Tuple<int, int, int> face in tf.CoordIndex)
                {
                    inds.Add(face.Item1);
                    inds.Add(face.Item2);
                    inds.Add(face.Item3);
                }
            }
            else if (this is IfcPolygonalFaceSet pfs)
            {
                if (pfs != null)
                {
                    foreach (IfcIndexedPolygonalFace face in pfs.Faces)
                        foreach (int i in face.CoordIndex)
                            inds.Add(i);
                }
            }
            Rhino.Geometry.BoundingBox bb = Rhino.Geometry.BoundingBox.Empty;
            // No indices were found (no faces, or a subtype not handled above), so every point in
            // the list is used; the index loop below then has nothing to add.
            if (inds.Count == 0)
            {
                foreach (Rhino.Geometry.Point3d pt in ptsAll)
                    bb.Union( pt);
            }
            foreach (int i in inds)
                bb.Union(ptsAll[i-1]);
            return bb;
        }

        /// <summary>
        /// Unlike the overload above, this one measures every point in the list, used by faces or
        /// not.
        /// </summary>
        public override Rhino.Geometry.BoundingBox GetBoundingBox(Rhino.Geometry.Plane plane, bool accurate, double tol)
        {
            return Coordinates.GetBoundingBox(plane, accurate, tol);
        }


        /// <summary>
        /// Adds all points in list order, so mesh vertex k is IFC index k+1; the shared-vertex
        /// branch of getMeshWorker relies on this.
        /// </summary>
        protected void setVertices(Rhino.Geometry.Mesh m)
        {
            m.Vertices.AddVertices(Coordinates.Points());
        }
        internal override Rhino.Geometry.GeometryBase CreateGeometry(GeometryGenerateOptions options)
        {
            return GetBrep(options);
        }

        /// <summary>
        /// Returns null before IFC4 or when every face is dropped. When set is not null it receives
        /// the StepIds of the entities created here, point list first, then any polygonal faces,
        /// then the face set.
        /// </summary>
        internal static IfcTessellatedFaceSet FromMesh(DatabaseIfc m, Rhino.Geometry.Mesh mesh, GeometryToIfcOptions options, List<int> set)
        {
            if (m.Release < ReleaseVersion.IFC4)
                return null;
            bool all = options.TriangulateAllFaces;
            // Quads may be kept only when not all faces are to be triangulated and the release is
            // later than IFC4A1; this flag is consulted only in the welding branch below.
            bool allowQuads = !all && m.Release > ReleaseVersion.IFC4A1;
            double tol = m.Tolerance;
            List<Rhino.Geometry.Point3d> vertices = new List<Rhino.Geometry.Point3d>();
            List<List<int>> indices = new List<List<int>>();
            // Welding branch: points closer than DeviationTolerance are merged through the octree
            // before faces are rebuilt.
            if (options.OptimizeMesh)
            {
                Geometry.NodeOctree octree = new Geometry.NodeOctree(options.DeviationTolerance);
                octree.NextIndex = -1;// it is indexed from 1 in IFC
                List<int> reindex = new List<int>();
                Rhino.Geometry.Point3d[] pts = mesh.Vertices.ToPoint3dArray();
                // reindex maps each original mesh vertex to an entry of vertices; those entries
                // are used below as 0-based positions in vertices and, plus one, as IFC indices.
                foreach (Rhino.Geometry.Point3d pt in pts)
                {
                    // A found node is a point already stored within tolerance, so its index is
                    // reused and the coincident vertices merge.
                    Geometry.TreeNode<int, Geometry.PointLocation> n = octree.FindPoint(pt);
                    if (n != null)
                        reindex.Add(n.Item);
                    else
                    {
                        int iPt = octree.NextIndex + 1;
                        octree.AddPoint(iPt, pt);
                        reindex.Add(iPt);
                        vertices.Add(pt);
                    }
                }
                foreach (Rhino.Geometry.MeshFace f in mesh.Faces)
                {
                    int a = reindex[f.A];
                    int b = reindex[f.B];
                    int c = reindex[f.C];
                    // Welding can make two corners of a face equal; such faces have no area and
                    // are dropped.
                    if (a == b || b == c || a == c)
                        continue;
                    List<int> list = new List<int>() { a + 1, b + 1, c + 1 };
                    if (f.IsQuad)
                    {
                        int d = reindex[f.D];
                        // A quad whose fourth corner merged into another one stays the triangle
                        // a,b,c.
                        if (d != a && b != d && c != d)
                        {
                            Rhino.Geometry.Point3d ptA = vertices[a], ptB = vertices[b], ptC = vertices[c], ptD = vertices[d];
                            bool triangulate = false;
                            if (!allowQuads)
                                triangulate = true;
                            // Non-planar test: D is mapped into the plane through A, B and C, and
                            // a height above the model tolerance counts as non-planar.
                            if (!triangulate && options.TriangulateNonPlanarQuads)
                            {
                                Rhino.Geometry.Plane pl = new Rhino.Geometry.Plane(ptA, ptB, ptC);
                                if (pl.IsValid && pl.RemapToPlaneSpace(ptD, out Rhino.Geometry.Point3d ptCheck) && Math.Abs(ptCheck.Z) > tol)
                                    triangulate = true;
                            }
                            if (triangulate)
                            {
                                // When AC is shorter than BD the quad is cut along BD into (a,b,d)
                                // and (b,c,d); otherwise it is cut along AC into (c,d,a) and the
                                // existing (a,b,c).
                                if (ptA.DistanceTo(ptC) < ptB.DistanceTo(ptD))
                                {
                                    indices.Add(new List<int>() { a + 1, b + 1, d + 1 });
                                    list = new List<int>() { b + 1, c + 1, d + 1 };
                                }
                                else
                                {
                                    indices.Add(new List<int>() { c + 1, d + 1, a + 1 });
                                }
                            }
                            else
                                list.Add(d + 1);
                        }
                    }
                    indices.Add(list);
                }
            }
            else
            {
                // Unwelded branch: vertices are copied as they are, faces are dropped only when
                // two indices are equal, and quads are kept as quads.
                vertices = new List<Rhino.Geometry.Point3d>(mesh.Vertices.ToPoint3dArray());
                foreach (Rhino.Geometry.MeshFace f in mesh.Faces)
                {
                    int a = f.A, b = f.B, c = f.C;
                    if (a == b || b == c || a == c)
                        continue;
                    List<int> list = new List<int>() { a + 1, b + 1, c + 1 };
                    if (f.IsQuad)
                    {
                        int d = f.D;
                        if (d != a && b != d && c != d)
                            list.Add(d +1);
                    }
                    indices.Add(list);
                }
            }
            
            if (indices.Count == 0)
                return null;
            IfcCartesianPointList3D coords = new IfcCartesianPointList3D(m, vertices);
            if (set != null)
                set.Add(coords.StepId);
            // A single face of four indices switches the whole result to a polygonal face set, and
            // each face becomes its own IfcIndexedPolygonalFace entity.
            if (indices.Where(l => l.Count > 3).FirstOrDefault() != null)
            {
                List<IfcIndexedPolygonalFace> faces = indices.ConvertAll(l => new IfcIndexedPolygonalFace(m, l));
                IfcPolygonalFaceSet ifc = new IfcPolygonalFaceSet(coords, faces);
                if (set != null)
                {
                    set.AddRange(faces.Select(l => l.StepId));
                    set.Add(ifc.StepId);
                }
                return ifc;
            }
            // All lists have exactly three entries here, so the first three make the triangle.
            IEnumerable<Tuple<int, int, int>> triangles = indices.Select(l => new Tuple<int, int, int>(l[0], l[1], l[2]));
            IfcTriangulatedFaceSet its = new IfcTriangulatedFaceSet(coords, triangles); 
            if (set != null)
                set.Add(its.StepId);
            return its;
        }
        /// <summary>
        /// Edge between two vertex indices whose string key does not depend on direction: (7,3) and
        /// (3,7) both give "3_7".
        /// </summary>
        private class EdgeKey
        {
            int start;
            internal int Start { get { return start; } private set {  start = value; } }
            int end;
            internal int End { get { return end; } private set { end = value; } }
            internal EdgeKey(int a, int b) { Start = a; End = b; }
            internal string GetKey()
            {
                if (Start < End)
                    return Start.ToString() + "_" + End.ToString();
                return End.ToString() + "_" + Start.ToString();
            }
        }
        /// <summary>
        /// Groups edges by their undirected key, so the list for one key holds every directed copy
        /// of that edge that was passed in.
        /// </summary>
        private void edge(int a, int b, Dictionary<string, List<EdgeKey>> edgeList)
        {
            EdgeKey z = new EdgeKey(a, b);
            string key = z.GetKey();
            if (!edgeList.TryGetValue(key, out List<EdgeKey> list))
                edgeList[key] = new List<EdgeKey>() { z };
            else
                list.Add(z);
        }
        /// <summary>
        /// Chooses a coloured path, where every face gets its own vertices, or a shared-vertex path
        /// that uses the point list directly.
        /// </summary>
        protected override Rhino.Geometry.Mesh getMeshWorker(GeometryGenerateOptions options)
        {
            Rhino.Geometry.Mesh m = new Rhino.Geometry.Mesh();
            bool colors = false;
            // A single colour does not need per-face vertices; faces with voids or with more than
            // four corners cannot be built by the coloured path, so they turn it off.
            if (mHasColours != null && mHasColours.mColours.mColourList.Count > 1)
                colors = true;
            if (colors)
            {
                if (this is IfcPolygonalFaceSet ps)
                {
                    if (ps.Faces.OfType<IfcIndexedPolygonalFaceWithVoids>().FirstOrDefault() != null)
                        colors = false;
                    else if (ps.Faces.Where(f => f.CoordIndex.Count > 4).FirstOrDefault() != null)
                        colors = false;

                }
            }
            if(colors)
            {
                // Colour indices are 1-based and are looked up per face position i.
                List<System.Drawing.Color> cs = mHasColours.Colours.GetColours();
                List<Rhino.Geometry.Point3d> pts = Coordinates.Points();
                if (this is IfcTriangulatedFaceSet tfs)
                {
                    if (this is IfcTriangulatedIrregularNetwork tin)
                    {
                        // Faces flagged -1 or -2 are skipped, but i still advances, so the colour
                        // index stays aligned with the face position.
                        for (int i = 0; i < tfs.mCoordIndex.Count; i++)
                        {
                            int flag = tin.mFlags[i];
                            if (flag == -2 || flag == -1)
                                continue;
                            Tuple<int, int, int> face = tfs.mCoordIndex[i];
                            // Each face adds three new vertices, and three matching vertex colours
                            // are added with them, so vertex and colour counts stay equal.
                            int a = m.Vertices.Add(pts[face.Item1 - 1]);
                            int b = m.Vertices.Add(pts[face.Item2 - 1]);
                            int c = m.Vertices.Add(pts[face.Item3 - 1]);
                            m.Faces.AddFace(a, b, c);
                            System.Drawing.Color col = cs[mHasColours.mColourIndex[i] - 1];
                            m.VertexColors.Add(col);
                            m.VertexColors.Add(col);
                            m.VertexColors.Add(col);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < tfs.mCoordIndex.Count; i++)
                        {
                            Tuple<int, int, int> face = tfs.mCoordIndex[i];
                            int a = m.Vertices.Add(pts[face.Item1 - 1]);
                            int b = m.Vertices.Add(pts[face.Item2 - 1]);
                            int c = m.Vertices.Add(pts[face.Item3 - 1]);
                            m.Faces.AddFace(a, b, c);
                            System.Drawing.Color col = cs[mHasColours.mColourIndex[i] - 1];
                            m.VertexColors.Add(col);
                            m.VertexColors.Add(col);
                            m.VertexColors.Add(col);
                        }
                    }
                }
                else if(this is IfcPolygonalFaceSet fs)
                {
                    // This path uses options.Tolerance; the shared-vertex path below uses
                    // DeviationTolerance.
                    double tol = options.Tolerance;
                    for (int i = 0; i < fs.mFaces.Count; i++)
                    {
                        List<int> c = fs.mFaces[i].mCoordIndex;
                        int a = m.Vertices.Add(pts[c[0] - 1]);
                        int b = m.Vertices.Add(pts[c[1] - 1]);
                        int d = m.Vertices.Add(pts[c[2] - 1]);
                        System.Drawing.Color col = cs[mHasColours.mColourIndex[i] - 1];
                        m.VertexColors.Add(col);
                        m.VertexColors.Add(col);
                        m.VertexColors.Add(col);
                        if (c.Count == 3)
                            m.Faces.AddFace(a, b, d);
                        else if (c.Count == 4)
                        {
                            // The fourth vertex and its colour are added even when the quad
                            // becomes a triangle, so the colour list stays in step with the
                            // vertices.
                            int e = m.Vertices.Add(pts[c[3] - 1]);
                            m.VertexColors.Add(col);
                            int ii = c[0] - 1, j = c[1] - 1, k = c[2] - 1,l=c[3]-1;
                            Rhino.Geometry.Point3d ptA = pts[ii], ptB = pts[j], ptC = pts[k],ptD = pts[l];
                            // A quad with one collapsed edge becomes a triangle of the other three
                            // corners; if A lies within tol of B, the face uses A, C and D (mesh
                            // vertices a, d, e).
                            if (ptA.DistanceTo(ptB) < tol)
                                m.Faces.AddFace(a, d, e);
                            else if (ptA.DistanceTo(ptD) < tol)
                                m.Faces.AddFace(a, b, d);
                            else if (ptB.DistanceTo(ptC) < tol)
                                m.Faces.AddFace(a, d, e);
                            else if (ptC.DistanceTo(ptD) < tol)
                                m.Faces.AddFace(a, b, d);
                            else
                                m.Faces.AddFace(a, b, d, e);
                        }
                    }
                }
            }
            else
            {
                // Shared-vertex path: an IFC index n is mesh vertex n-1.
                setVertices(m);
                if (this is IfcTriangulatedFaceSet tfs)
                {
                    if (this is IfcTriangulatedIrregularNetwork tin)
                    {
                        for (int i = 0; i < tfs.mCoordIndex.Count; i++)
                        {
                            int flag = tin.mFlags[i];
                            if (flag == -2 || flag == -1)
                                continue;
                            Tuple<int, int, int> face = tfs.mCoordIndex[i];
                            m.Faces.AddFace(face.Item1 - 1, face.Item2 - 1, face.Item3 - 1);
                        }
                    }
                    else
                    {
                        foreach (Tuple<int, int, int> face in tfs.mCoordIndex)
                            m.Faces.AddFace(face.Item1 - 1, face.Item2 - 1, face.Item3 - 1);

                        // Only the plain triangulated set gives up here; a network with all faces
                        // flagged still reaches the validity check.
                        if (m.Faces.Count == 0)
                            return null;
                    }
                    // Rebuilds an invalid mesh, leaving out faces with repeated indices or with an
                    // edge shorter than DeviationTolerance, and returns null if none remain.
                    if (!m.IsValid)
                    {
                        m.Faces.Clear();
                        double tol = options.DeviationTolerance;
                        foreach (Tuple<int, int, int> face in tfs.mCoordIndex)
                        {

                            if (face.Item1 == face.Item2 || face.Item2 == face.Item3 || face.Item1 == face.Item3)
                                continue;
                            Rhino.Geometry.Point3f ptA = m.Vertices[face.Item1 - 1], ptB = m.Vertices[face.Item2 - 1], ptC = m.Vertices[face.Item3 - 1];
                            if (ptA.DistanceTo(ptB) < tol || ptB.DistanceTo(ptC) < tol || ptC.DistanceTo(ptA) < tol)
                                continue;
                            else
                                m.Faces.AddFace(face.Item1 - 1, face.Item2 - 1, face.Item3 - 1);
                        }
                        if (m.Faces.Count == 0)
                            return null;
                    }
                }
                else if (this is IfcPolygonalFaceSet pfs)
                {
                    // Triangles go in directly. Quads with a collapsed edge become triangles, as
                    // in the coloured path, and faces with voids or more than four corners are
                    // tessellated through a planar brep.
                    double tol = options.DeviationTolerance;
                    Geometry.NodeOctree octree = null;
                    List<Rhino.Geometry.Point3d> pts = Coordinates.Points();
                    string msg = "";
                    foreach (IfcIndexedPolygonalFace face in pfs.mFaces)
                    {
                        List<int> coords = face.mCoordIndex;
                        IfcIndexedPolygonalFaceWithVoids ifcFaceWithVoids = face as IfcIndexedPolygonalFaceWithVoids;
                        if (ifcFaceWithVoids == null && coords.Count == 3)
                            m.Faces.AddFace(coords[0] - 1, coords[1] - 1, coords[2] - 1);
                        else if (ifcFaceWithVoids == null && coords.Count == 4)
                        {
                            int a = coords[0] - 1;
                            int b = coords[1] - 1;
                            int c = coords[2] - 1;
                            int d = coords[3] - 1;
                            Rhino.Geometry.Point3d ptA = pts[a], ptB = pts[b], ptC = pts[c], ptD = pts[d];
                            if (ptA.DistanceTo(ptB) < tol)
                                m.Faces.AddFace(a, c, d);
                            else if (ptA.DistanceTo(ptD) < tol)
                                m.Faces.AddFace(a, b, c);
                            else if (ptB.DistanceTo(ptC) < tol)
                                m.Faces.AddFace(a, c, d);
                            else if (ptC.DistanceTo(ptD) < tol)
                                m.Faces.AddFace(a, b, c);
                            else
                                m.Faces.AddFace(a, b, c, d);
                        }
                        else
                        {
                            // The octree is built once, on the first face that needs it, over all
                            // points with 0-based indices, and is then shared by later faces.
                            if (octree == null)
                            {
                                octree = new Geometry.NodeOctree(tol);
                                int index = 0;
                                foreach (Rhino.Geometry.Point3d pt in pts)
                                    octree.AddPoint(index++, pt);
                            }
                            List<Rhino.Geometry.Point3d> boundary = new List<Rhino.Geometry.Point3d>();
                            foreach (int i in coords)
                                boundary.Add(pts[i - 1]);
                            // The loop is closed by repeating its first point, which PolylineCurve
                            // needs for a closed boundary.
                            boundary.Add(boundary[0]);
                            List<List<Rhino.Geometry.Point3d>> br = new List<List<Rhino.Geometry.Point3d>>() { boundary };
                            Rhino.Geometry.Line l = new Rhino.Geometry.Line(boundary[0], boundary[1]);
                            Rhino.Geometry.Point3d pt2 = boundary[2];
                            // The third plane point is the boundary point farthest from the line
                            // through the first two, so a nearly collinear start does not give a
                            // degenerate plane; the closing point repeats the first and has
                            // distance zero.
                            double dist = l.ClosestPoint(pt2, false).DistanceTo(pt2);
                            for(int i = 2; i < boundary.Count; i++)
                            {
                                Rhino.Geometry.Point3d ptB = boundary[i];
                                double distB = l.ClosestPoint(ptB, false).DistanceTo(ptB);
                                if (distB > dist)
                                {
                                    pt2 = ptB;
                                    dist = distB;
                                }
                            }
                            Rhino.Geometry.Plane pl = new Rhino.Geometry.Plane(boundary[0], boundary[1], pt2);
                            bool planar = pl.IsValid;
                            if (ifcFaceWithVoids != null)
                            {
                                // Each inner loop is closed the same way and added after the outer
                                // boundary.
                                foreach (List<int> ptcoords in ifcFaceWithVoids.InnerCoordIndices)
                                {
                                    List<Rhino.Geometry.Point3d> desc = new List<Rhino.Geometry.Point3d>();
                                    foreach (int i in ptcoords)
                                        desc.Add(pts[i - 1]);
                                    desc.Add(desc[0]);
                                    br.Add(desc);
                                }
                            }
                            // Only the first brep is tessellated; if CreatePlanarBreps fails or
                            // returns nothing, the face is left out of the mesh.
                            Rhino.Geometry.Brep[] breps = Rhino.Geometry.Brep.CreatePlanarBreps(br.Select(loop=>new Rhino.Geometry.PolylineCurve(loop)), options.DeviationTolerance);
                            Rhino.Geometry.Brep fbrep = breps == null || breps.Length < 1 ? null : breps[0];
                            if (fbrep != null)
                            {
                                // Appends the face to m through the ref parameter, passing the
                                // plane, every loop point and the shared octree; any message lands
                                // in msg.
                                MeshConverter.TryBuildTessellatedFace(fbrep, pl, br.SelectMany(loop => loop), br, octree, new MeshConverter.MeshSettings(tol) { MinTolerance = options.DeviationTolerance, ConvertToQuads = false }, null, ref m, ref msg);
                            }
                        }
                    }
                }
            }
            // A valid open mesh is returned as it is, unless it comes from a triangulated set
            // marked Closed; closed meshes and those have their normals unified. An invalid mesh
            // is returned unchanged.
            if (m.IsValid)
            {
                if (!m.IsClosed)
                {
                    if (!(this is IfcTriangulatedFaceSet tf && tf.Closed))
                        return m;
                }
                m.UnifyNormals();
            }
            return m;

            
        }
    }
}
