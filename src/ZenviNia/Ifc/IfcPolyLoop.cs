/*
 * Represents a closed polygon loop as an ordered list of Cartesian points and converts it between
 * STEP text, JSON, XML and Rhino geometry. Points come from existing points, from duplication into
 * another database, or from Rhino polylines, where a closing point that repeats the first is
 * dropped. CreateLoopsFromPolyline splits a self-touching polyline into several loops and uses an
 * octree so that coincident vertices share one point entity. The geometry methods read the point
 * locations and treat the edge from the last point back to the first as implied. MergeWithOctree
 * and DuplicateOrReuse swap in existing equivalent points or loops so that identical geometry is
 * shared.
 */
using Rhino.Display;
using Rhino.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using ZenviNia.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    [Serializable]
    public class IfcPolyLoop : IfcLoop
    {
        // ENTITY IfcPolyLoop SUBTYPE OF IfcLoop;
        public LIST<IfcCartesianPoint> Polygon { get { return mPolygon; } }
        /// <summary>
        /// Vertices in loop order; the closing edge from the last point back to the first is
        /// implied, not stored as a repeated point.
        /// </summary>
        private LIST<IfcCartesianPoint> mPolygon = new LIST<IfcCartesianPoint>();
        internal IfcPolyLoop()
        {
        }
        internal IfcPolyLoop(DatabaseIfc db, IfcPolyLoop p, DuplicateOptions options) : base(db, p, options)    
        {
            // Each point is duplicated through the target database's factory, so the copy refers
            // to points in db rather than to the source's points.
            mPolygon.AddRange(p.Polygon.ConvertAll(x => db.Factory.Duplicate(x, options))); 
        }
        /// <summary>
        /// The model context comes from the first point, so the sequence must not be empty; First
        /// throws on an empty sequence.
        /// </summary>
        public IfcPolyLoop(IEnumerable<IfcCartesianPoint> polygon) : base(polygon.First().ModelContext)
        {
            mPolygon.AddRange(polygon);
        }
        public IfcPolyLoop(IfcCartesianPoint cp1, IfcCartesianPoint cp2, IfcCartesianPoint cp3) : base(cp1.ModelContext)
        {
            mPolygon.Add(cp1);
            mPolygon.Add(cp2);
            mPolygon.Add(cp3);
        }
        /// <summary>
        /// Chains to the three-point constructor, so the fourth point is appended after the first
        /// three.
        /// </summary>
        public IfcPolyLoop(IfcCartesianPoint cp1, IfcCartesianPoint cp2, IfcCartesianPoint cp3, IfcCartesianPoint cp4) : this(cp1,cp2,cp3)
        {
            mPolygon.Add(cp4);
        }
        protected override List<T> Extract<T>(Type type)
        {
            // Base results come first, then the matches found in each point in loop order.
            List<T> list = base.Extract<T>(type);
            foreach (IfcCartesianPoint cp in Polygon)
                list.AddRange(cp.Extract<T>());
            return list;
        }
        internal override void SetFromJson(JObject obj)
        {
            base.SetFromJson(obj);
            // The Polygon array's points are appended to whatever the list already holds.
            mPolygon.AddRange(ModelContext.ExtractJsonArray<IfcCartesianPoint>(obj["Polygon"] as Newtonsoft.Json.Linq.JArray));
        }
        protected override void setJSON(Newtonsoft.Json.Linq.JObject obj, BaseClassIfc host, SetJsonOptions options)
        {
            base.setJSON(obj, host, options);
            createArray(obj, "Polygon", Polygon, this, options);
        }

        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Writes the attribute as a parenthesised list of point references; points with ids 5,
            // 6 and 7 give "(#5,#6,#7)".
            return "(" + String.Join(",", mPolygon.ConvertAll(x => "#" + x.StepId.ToString())) + ")";
        }
        internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            // Each referenced id is looked up in the dictionary; an entry that is not an
            // IfcCartesianPoint becomes null through the as cast.
            mPolygon.AddRange(ParserSTEP.StripListLink(str, ref pos, len).ConvertAll(x => dictionary[x] as IfcCartesianPoint));
        }
        internal override void ReadXml(XmlElement e)
        {
            base.ReadXml(e);
            foreach (XmlNode node in e.ChildNodes)
            {
                // Only children named Polygon are read, and a child that parses to null is
                // skipped, so the list can hold fewer points than the XML has.
                if (string.Compare(node.Name, "Polygon") == 0)
                {
                    foreach (XmlNode subnode in node.ChildNodes)
                    {
                        IfcCartesianPoint cp = ModelContext.ParseXml<IfcCartesianPoint>(subnode as XmlElement);
                        if (cp != null)
                            mPolygon.Add(cp);
                    }
                }
            }
        }
        internal override void WriteXml(XmlElement e, BaseClassIfc host, Dictionary<string, XmlElement> dictionary)
        {
            base.WriteXml(e, host, dictionary);
            // All points are nested under one Polygon element in the model namespace, which is the
            // shape ReadXml reads back.
            XmlElement polyElem = e.OwnerDocument.CreateElement("Polygon", ModelContext.mXmlNamespace);
            e.AppendChild(polyElem);
            foreach (IfcCartesianPoint cp in Polygon)
                polyElem.AppendChild(cp.GetXML(e.OwnerDocument, "", this, dictionary));
        }
        internal override bool IsEquivalentTo(BaseClassIfc obj, double tol)
        {
            // Needs the same count and pairwise equivalent points at the same positions, so the
            // same ring rotated or reversed does not match; only then is the base comparison made.
            if (!(obj is IfcPolyLoop entity))
                return false;
            LIST<IfcCartesianPoint> pl1 = Polygon;
            LIST<IfcCartesianPoint> pl2 = entity.Polygon;
            if (pl1.Count != pl2.Count)
                return false;
            for (int index = 0; index < pl1.Count; index++)
            {
                if (!pl1[index].IsEquivalentTo(pl2[index], tol))
                    return false;
            }
            return base.IsEquivalentTo(obj, tol);
        }

        internal override int RelevantPointID()
        {
            // Uses the last point's id when there is one, and the loop's own id for an empty loop.
            IfcCartesianPoint baseCP = Polygon.LastOrDefault();
            if (baseCP != null)
                return baseCP.RelevantPointID();
            return StepId;
        }
        internal override BaseClassIfc DuplicateOrReuse(DatabaseIfc db, DuplicateOptions options)
        {
            // Reuse applies only with CommonGeometry and fewer than 30 points; otherwise null is
            // returned. The key joins the duplicated points' ids with ";", for example "12;13;14",
            // so two loops whose points duplicate to the same points share a key. On a hit the new
            // duplicate's database slot is set to null and the cached loop is returned.
            if (options.CommonGeometry)
            {
                if (mPolygon.Count < 30)
                {
                    IfcPolyLoop pl = db.Factory.DuplicateWorker(this, options);
                    string s = String.Join(";", pl.mPolygon.Select(x => x.StepId));
                    if (options.Cache.PolyLookup.TryGetValue(s, out IfcPolyLoop plo))
                    {
                        db[pl.StepId] = null;
                        return plo;
                    }
                    options.Cache.PolyLookup[s] = pl;
                    return pl;
                }
            }
            return null;
        }
        protected override bool DisposeWorker(bool children)
        {
            // With children set, every point is disposed before the base disposal runs.
            if (children)
            {
                foreach (IfcCartesianPoint cp in Polygon)
                    cp.Dispose(true);
            }
            return base.DisposeWorker(children);
        }

        /// <summary>
        /// Records the loop's id first, then the ids of its newly created points.
        /// </summary>
        internal IfcPolyLoop(DatabaseIfc model, Polyline poly, List<int> createdIDs) : this(model, poly)
        {
            createdIDs.Add(StepId);
            createdIDs.AddRange(mPolygon.Select(x => x.StepId));
        }
        internal IfcPolyLoop(DatabaseIfc model, Polyline poly) : base(model)
        {
            // All points but the last are added; the last is added only when it lies farther than
            // the model tolerance from the first. A closed five-point polyline whose end equals
            // its start gives four loop points.
            for (int i = 0; i < poly.Count - 1; i++)
            {
                mPolygon.Add(new IfcCartesianPoint(model, poly[i]));
            }
            if (poly[poly.Count - 1].DistanceTo(poly[0]) > ModelContext.Tolerance)
                mPolygon.Add(new IfcCartesianPoint(model, poly[poly.Count - 1]));
        }

        /// <summary>
        /// Walks every polyline point but the last and reuses any point the octree finds at that
        /// location, so coincident vertices share one entity. addedIPs remembers every point id
        /// seen so far, and a repeated id triggers a split. New points and new loops are appended
        /// to createdIDs when it is not null.
        /// </summary>
        internal static List<IfcPolyLoop> CreateLoopsFromPolyline(DatabaseIfc model, Polyline poly, NodeOctree tree, double tol, List<int> createdIDs)
        {
            List<IfcCartesianPoint> currentPoly = new List<IfcCartesianPoint>();
            List<IfcPolyLoop> listPolys = new List<IfcPolyLoop>();
            HashSet<int> addedIPs = new HashSet<int>();
            IfcCartesianPoint lastCp = null;
            for (int i = 0; i < poly.Count - 1; ++i)
            {
                Point3d loc = poly[i];

                TreeNode<int, PointLocation> finder = tree.FindPoint(loc);
                IfcCartesianPoint addCp = null;
                if (finder == null)
                {
                    addCp = new IfcCartesianPoint(model, loc);
                    // The tree stores point ids, which are later used as indexes into model to get
                    // the point back.
                    tree.AddPoint(addCp.StepId, loc);
                    if (createdIDs != null)
                        createdIDs.Add(addCp.StepId);
                }
                else
                    addCp = model[finder.Item] as IfcCartesianPoint;
                // A vertex that resolves to the same point as the one before it is skipped, which
                // removes zero-length edges.
                if (lastCp != null && lastCp.StepId == addCp.StepId)
                    continue;
                if (addedIPs.Add(addCp.StepId))     // Only add unique point to currentPoly
                    currentPoly.Add(addCp);
                else // point already found
                {
                    int index = -1;
                    for (int i2 = 0; i2 < currentPoly.Count; i2++)
                    {
                        if (currentPoly[i2].StepId == addCp.StepId)
                        {
                            index = i2;
                            break;
                        }
                    }
                    // A point that an earlier split took out of the current loop is added again.
                    // Coming back to the first point closes the current loop. The loop then
                    // restarts from that point so the following vertices form the next loop.
                    if (index < 0)
                        currentPoly.Add(addCp);
                    else if (index == 0)
                    {  // Close poly at this point
                        if (currentPoly.Count > 2)
                        {
                            IfcPolyLoop polyAdd = new IfcPolyLoop(currentPoly);
                            listPolys.Add(polyAdd);
                            if (createdIDs != null)
                                createdIDs.Add(polyAdd.StepId);
                        }
                        currentPoly.Clear();
                        currentPoly.Add(addCp);
                    }
                    else
                    {
                        // The repeat is at a middle position, so the vertices from there to the
                        // end form a closed sub-loop, emitted only with at least three points. The
                        // current loop is then cut back to end at the repeated point. For A B C D
                        // B, the second B has index 1: B C D becomes a loop and the current loop
                        // becomes A B.
                        List<IfcCartesianPoint> radPoints = new List<IfcCartesianPoint>();
                        for (int i2 = index; i2 < currentPoly.Count; i2++)
                        {
                            radPoints.Add(currentPoly[i2]);
                        }
                        if (radPoints.Count > 2)
                        {
                            IfcPolyLoop polyAdd = new IfcPolyLoop(radPoints);
                            listPolys.Add(polyAdd);
                            if (createdIDs != null)
                                createdIDs.Add(polyAdd.StepId);
                        }
                        currentPoly = new List<IfcCartesianPoint>(currentPoly.Take(index + 1));
                    }
                }
            }
            // The last polyline point is used only when it does not close onto the first within
            // tol. It is reused from the tree or created, and it is appended without the repeat
            // checks.
            Point3d locF = poly[poly.Count - 1];
            if (locF.DistanceTo(poly[0]) > tol)
            {
                TreeNode<int, PointLocation> finderF = tree.FindPoint(locF);
                if (finderF != null)
                    currentPoly.Add(model[finderF.Item] as IfcCartesianPoint);
                else
                {
                    IfcCartesianPoint addCpF = new IfcCartesianPoint(model, locF);
                    tree.AddPoint(addCpF.StepId, locF);
                    if (createdIDs != null)
                        createdIDs.Add(addCpF.StepId);
                    currentPoly.Add(addCpF);
                }
            }

            // Whatever remains becomes the final loop.
            if (currentPoly.Count > 2)  // i.e., triangle at least
            {
                IfcPolyLoop polyAdd = new IfcPolyLoop(currentPoly);
                listPolys.Add(polyAdd);
                if (createdIDs != null)
                    createdIDs.Add(polyAdd.StepId);
            }
            return listPolys;
        }

        /// <summary>
        /// Same rule as the Polyline constructor. The list must hold at least one point, because
        /// its last element is read.
        /// </summary>
        internal IfcPolyLoop(DatabaseIfc model, List<Point3d> poly) : base(model)
        {
            for (int i = 0; i < poly.Count - 1; i++)
            {
                mPolygon.Add(new IfcCartesianPoint(model, poly[i]));
            }
            if (poly[poly.Count - 1].DistanceTo(poly[0]) > ModelContext.Tolerance)
                mPolygon.Add(new IfcCartesianPoint(model, poly[poly.Count - 1]));
        }
        internal override List<Point3d> GetPoints(double tol)
        {
            // An empty loop gives null, which Polyline and GetLines check for.
            if (mPolygon.Count < 1)
                return null;
            return Polygon.ToList().ConvertAll(x => x.Location);
        }

        internal override Polyline Polyline(double tol)
        {
            List<Point3d> points = GetPoints(tol);
            if (points == null)
                return null;
            // Drops each vertex within tol of the last kept one, then closes the polyline
            // explicitly. For (0,0) (1,0) (1,1) (0,1) (0,0.0001) with tol 0.001, the last point
            // ends within tol of the first and is replaced by it, giving five points.
            Polyline poly = new Polyline();
            Point3d last = points[0];
            poly.Add(last);
            foreach (Point3d p in points.Skip(1))
            {
                if (p.DistanceTo(last) > tol)
                {
                    poly.Add(p);
                    last = p;
                }
            }
            // Fewer than two distinct vertices cannot form a curve.
            if (poly.Count < 2)
                return null;
            if (poly[poly.Count - 1].DistanceTo(poly[0]) < tol)
                poly[poly.Count - 1] = poly[0];
            else
                poly.Add(poly[0]);
            return poly;
        }
        internal override Curve GetCurve(double tol)
        {
            // A null polyline gives a null curve.
            Polyline p = Polyline(tol);
            if (p == null)
                return null;
            return new PolylineCurve(p);
        }

        internal override Curve[] GetEdgeCurves(double tol)
        {
            List<Curve> curves = new List<Curve>(mPolygon.Count);
            // Starts at the last point, so the first curve is the closing edge. A, B, C gives C-A,
            // A-B, B-C, one line per point.
            Point3d basePoint = mPolygon[mPolygon.Count - 1].Location;
            for (int i = 0; i < mPolygon.Count; i++)
            {
                Point3d second = mPolygon[i].Location;
                curves.Add(new LineCurve(basePoint, second));
                basePoint = second;
            }
            return curves.ToArray();
        }
        public override BoundingBox GetBoundingBox(bool accurate, double tol)
        {
            // Grows the box point by point; an empty loop gives BoundingBox.Empty.
            BoundingBox bbox = BoundingBox.Empty;
            foreach (IfcCartesianPoint cp in Polygon)
                bbox.Union(cp.Location);
            return bbox;
        }
        public override BoundingBox GetBoundingBox(Plane plane, bool accurate, double tol)
        {
            BoundingBox bbox = BoundingBox.Empty;
            Point3d basePoint = Point3d.Unset;
            foreach (IfcCartesianPoint cp in Polygon)
            {
                // Each location is mapped into plane coordinates, so the box is aligned to the
                // plane's axes.
                plane.RemapToPlaneSpace(cp.Location, out basePoint);
                bbox.Union(basePoint);
            }
            return bbox;
        }
        internal override GeometryBase CreateGeometry(IfcRepresentationItem.GeometryGenerateOptions options)
        {
            // The polyline is cleaned with the options' tolerance.
            return new PolylineCurve(Polyline(options.Tolerance));
        }

        internal override bool AddToMesh(Mesh mesh, NodeOctree tree, double tol)
        {
            // Loops of two to four points become a single face. In this method the tree holds mesh
            // vertex indexes, not point ids, so vertices shared with earlier faces are reused.
            // Points that collapse onto one vertex count once, so a face is added only for three
            // or four distinct vertices and false is returned otherwise; two-point loops always
            // give false.
            switch (mPolygon.Count)
            {
                case 0:
                case 1:
                    return false;
                case 2:
                case 3:
                case 4:
                    HashSet<int> ids = new HashSet<int>();
                    foreach (IfcCartesianPoint cp2 in Polygon)
                    {
                        Point3d p = cp2.Location;
                        TreeNode<int, PointLocation> finder = tree.FindPoint(p);
                        if (finder != null)
                        { if (!ids.Contains(finder.Item))
                                ids.Add(finder.Item);
                        }
                        else
                        {
                            int index = mesh.Vertices.Count;
                            mesh.Vertices.Add(p);
                            tree.AddPoint(index, p);
                            ids.Add(index);
                        }
                    }
                    List<int> idd = ids.ToList();
                    if (ids.Count == 3)
                    {
                        mesh.Faces.AddFace(idd[0], idd[1], idd[2]);
                    }
                    else if (ids.Count == 4)
                    {
                        mesh.Faces.AddFace(idd[0], idd[1], idd[2], idd[3]);
                    }
                    else
                        return false;
                    break;
                default:
                    // Longer loops are cleaned into a closed polyline and handed to MeshPerimeter.
                    Polyline poly = Polyline(tol);
                    return MeshPerimeter(poly, mesh, tree, tol);
            }
            return true;
        }

        internal override List<IfcRepresentationItem> CreateOptimizedGeometry(IfcRepresentationItem.GeometryOptimizeOptions options)
        {
            // Removes points within tolerance of the first point and keeps index 0. The loop runs
            // from the end so that removals do not shift indexes still to be checked. For A B C A2
            // with A2 near A, A2 is removed.
            List<Point3d> points = Polygon.ConvertAll(x => x.Location).ToList();
            Point3d last = points[0];
            for (int i = points.Count - 1; i > 0; i--)
            {
                if (points[i].DistanceTo(last) < options.Tolerance)
                    Polygon.RemoveAt(i);
            }
            return base.CreateOptimizedGeometry(options);
        }

        internal override void MergeWithOctree(NodeOctree tree)
        {
            // Rebuilds the list in order. A point the tree has not seen is kept and registered
            // under its own id. If the tree hit is a Cartesian point, that point replaces the
            // original. If the hit is a structural point connection, its vertex's Cartesian point
            // is used when it has one; any other hit keeps the original.
            List<IfcCartesianPoint> newPolygon = new List<IfcCartesianPoint>();
            foreach (IfcCartesianPoint cp in Polygon)
            {
                TreeNode<int, PointLocation> finder = tree.FindPoint(cp.Location);
                if (finder == null)
                {
                    newPolygon.Add(cp);
                    tree.AddPoint(cp.StepId, cp.Location);
                    continue;
                }
                if (ModelContext[finder.Item] is IfcCartesianPoint replacement)
                {
                    newPolygon.Add(replacement);
                    continue;
                }
                IfcCartesianPoint item = cp;
                if (ModelContext[finder.Item] is IfcStructuralPointConnection spc)
                {
                    IfcVertexPoint vertex = spc.Vertex;
                    if (vertex != null && vertex.VertexGeometry is IfcCartesianPoint cpVertex)
                        item = cpVertex;
                }
                newPolygon.Add(item);
            }
            Polygon.Clear();
            Polygon.AddRange(newPolygon);
        }
        internal override List<Line> GetLines(double tol)
        {
            // An empty loop gives an empty list, not null. Appending the first point closes the
            // ring, so A, B, C gives A-B, B-C, C-A.
            List<Point3d> points = GetPoints(tol);
            if (points == null)
                return new List<Line>();
            List<Line> lines = new List<Line>(points.Count);
            points.Add(points[0]);
            for (int index = 1; index < points.Count; index++)
                lines.Add(new Line(points[index - 1], points[index]));
            return lines;
        }
    }
}
