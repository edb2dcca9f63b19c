/*
 * Represents a face as a set of face bounds and keeps each bound's back-reference to its face in
 * step with that set through collection-change events. It reads and writes the bounds as STEP,
 * JSON and XML. GetSortedBounds puts the outer loop first, and OuterBound, TriangulateToMesh and
 * ToBrep all rely on that order. When common geometry is requested, duplication reuses an existing
 * face whose duplicated bounds have the same ids. The internal point and vertex constructors
 * append the step ids they create to a caller-supplied list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Rhino.Geometry;

using ZenviNia.STEP;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using Rhino.Geometry.Intersect;
using System.Collections.Specialized;
using ZenviNia.Geometry;

namespace ZenviNia.Ifc
{
   [Serializable()]
   public class IfcFace : IfcTopologicalRepresentationItem
   {
      /// <summary>
      /// The order of this set is the order of the STEP reference list and of the reuse key in
      /// DuplicateOrReuse.
      /// </summary>
      public SET<IfcFaceBound> Bounds { get { return mBounds; } }
      private SET<IfcFaceBound> mBounds = new SET<IfcFaceBound>();
      public SET<IfcTextureMap> HasTextureMaps { get { return mHasTextureMaps; } }
      private SET<IfcTextureMap> mHasTextureMaps = new SET<IfcTextureMap>();

      internal IfcFace() : base() { }
      internal IfcFace(DatabaseIfc db, IfcFace face, DuplicateOptions options) : base(db, face, options)
      {
         // Each bound is duplicated into db through its factory rather than referencing the source
         // face's bounds directly.
         Bounds.AddRange(face.Bounds.ConvertAll<IfcFaceBound>((x) => db.Factory.Duplicate(x, options)));
      }
      public IfcFace(IfcFaceOuterBound outer) : base(outer.ModelContext) { mBounds.Add(outer); }
      public IfcFace(IfcFaceOuterBound outer, IfcFaceBound inner) : this(outer) { mBounds.Add(inner); }
      /// <summary>
      /// The model context comes from the first bound, so the list must hold at least one item or
      /// indexing throws.
      /// </summary>
      public IfcFace(List<IfcFaceBound> bounds) : base(bounds[0].ModelContext) { mBounds.AddRange(bounds); }
      protected override void initialize()
      {
         base.initialize();
         // Subscribing here means every later Add or Remove on mBounds updates the bound's
         // mBoundOf link.
         mBounds.CollectionChanged += onBoundsChanged;
      }
      private void onBoundsChanged(object sender, NotifyCollectionChangedEventArgs e)
      {
         // Once the model context is disposed, no back-references are updated.
         if (ModelContext != null && ModelContext.IsDisposed())
            return;
         if (e.NewItems != null)
            foreach (Object obj in e.NewItems)
               ((IfcFaceBound)obj).mBoundOf = this;
         if (e.OldItems != null)
            foreach (Object obj in e.OldItems)
            {
               IfcFaceBound bound = (IfcFaceBound)obj;
               // The link is cleared only if it still points at this face, so a bound that already
               // belongs to another face keeps that owner.
               if (bound.mBoundOf == this)
                  bound.mBoundOf = null;
            }
      }
      protected override List<T> Extract<T>(Type type) 
      { 
         // The result gathers the base extraction first, then each bound's extraction in set
         // order.
         List<T> extract = base.Extract<T>(type);
         foreach (IfcFaceBound bound in Bounds)
            extract.AddRange(bound.Extract<T>());
         return extract; 
      }

      internal override void SetFromJson(JObject obj)
      {
         base.SetFromJson(obj);
         // Bounds come from the "Bounds" JSON array and are resolved through the model context.
         Bounds.AddRange(ModelContext.ExtractJsonArray<IfcFaceBound>(obj["Bounds"] as JArray));
      }
      protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
      {
         base.setJSON(obj, host, options);
         createArray(obj, "Bounds", Bounds, this, options);
      }
      /// <summary>
      /// Writes the bound references as one STEP list, e.g. bounds 12 and 15 give "(#12,#15)". An
      /// empty set writes "$,()".
      /// </summary>
      protected override string BuildStringSTEP(ZenviNia.STEP.ReleaseVersion release)
      {
         if (mBounds.Count > 0)
            return "(" + string.Join(",", Bounds.Select(x => "#" + x.StepId.ToString())) + ")";
         return "$,()";
      }
      internal override void parse(string attribute, ref int index, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
      {
         // Each id is looked up in dictionary, so the referenced bounds must already be parsed; an
         // absent id makes the indexer throw, and an entity that is not a bound is added as null.
         Bounds.AddRange(ParserSTEP.StripListLink(attribute, ref index, attribute.Length).Select(x => dictionary[x] as IfcFaceBound));
      }
      internal override void ReadXml(XmlElement xml)
      {
         base.ReadXml(xml);
         // Only child elements named "bounds" are read; each of their children is parsed as a
         // bound, and results that come back null are skipped.
         foreach (XmlNode x in xml.ChildNodes)
         {
            if (string.Compare(x.Name, "bounds") == 0)
            {
               foreach (XmlNode n in x.ChildNodes)
               {
                  IfcFaceBound fb = ModelContext.ParseXml<IfcFaceBound>(n as XmlElement);
                  if (fb != null)
                     Bounds.Add(fb);
               }
            }
         }
      }
      internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> xmlProcessed)
      {
         base.WriteXml(xml, host, xmlProcessed);
         // The "bounds" wrapper element is written even when the set is empty.
         XmlElement b = xml.OwnerDocument.CreateElement("bounds", ModelContext.mXmlNamespace);
         xml.AppendChild(b);
         foreach (IfcFaceBound fb in Bounds)
            b.AppendChild(fb.GetXML(xml.OwnerDocument, "", this, xmlProcessed));
      }
      internal override bool IsGeometricallyEqual(BaseClassIfc other, double tol)
      {
         IfcFace face = other as IfcFace;
         // Bounds are matched as a multiset: each match is removed from others, so duplicates must
         // pair one to one. With A,A against A,B, the second A fails unless it equals B.
         if (face == null || mBounds.Count != face.mBounds.Count) return false;
         List<IfcFaceBound> others = face.Bounds.ToList();
         foreach (IfcFaceBound o in Bounds)
         {
            bool found = false;
            for (int i = 0; i < others.Count; i++)
            {
               if (o.IsGeometricallyEqual(others[i], tol))
               {
                  found = true;
                  others.RemoveAt(i);
                  break;
               }
            }
            if (!found)
               return false;
         }
         // The bound comparison runs first, and only then the base class check.
         return base.IsGeometricallyEqual(other, tol);
      }
      /// <summary>
      /// True only for a face with exactly one bound whose loop is a poly loop of three points.
      /// </summary>
      internal bool IsTriangle()
      {
         SET<IfcFaceBound> bounds = this.Bounds;
         if (bounds.Count == 1)
         {
            IfcPolyLoop pl = bounds.First().Bound as IfcPolyLoop;
            if (pl == null) return false;
            if (pl.Polygon.Count == 3)
               return true;
         }
         return false;

      }
      /// <summary>
      /// As IsTriangle, but it accepts a single poly loop of at most four points.
      /// </summary>
      internal bool IsSmallPolygon()
      {
         SET<IfcFaceBound> b = this.Bounds;
         if (b.Count == 1)
         {
            IfcPolyLoop pl = b.First().Bound as IfcPolyLoop;
            if (pl == null) return false;
            if (pl.Polygon.Count <= 4)
               return true;
         }
         return false;
      }

      /// <summary>
      /// Returns null unless common geometry is enabled, the face has no texture maps and its STEP
      /// name is not the advanced-face name. Otherwise the copy is looked up by its duplicated
      /// bound ids in order, e.g. "12,15". When a face with that key already exists, the new copy's
      /// database slot is cleared and the existing face is returned instead.
      /// </summary>
      internal override BaseClassIfc DuplicateOrReuse(DatabaseIfc db, DuplicateOptions options)
      {
         if (!options.CommonGeometry || mHasTextureMaps.Count > 0)
            return null;
         if (string.Compare(StepClassName, IFC4.IfcAdvancedFace.mStepName, true) == 0)
            return null;
         // The face is duplicated before the key is built because the key uses the step ids of the
         // new bounds.
         IfcFace f = db.Factory.DuplicateWorker(this, options);
         string key = string.Join(",", f.mBounds.Select(x => x.StepId));
         if (options.Cache.FacetedBrepStepFace.TryGetValue(key, out IfcFace oFace))
         {
            // Only the new face's own database slot is cleared here before the cached face is
            // returned.
            db[f.StepId] = null;
            return oFace;
         }
         else
            options.Cache.FacetedBrepStepFace[key] = f;
         return f;
      }
      /// <summary>
      /// Appends to id in this order: the poly loop, its outer bound, then the face, e.g. [loop,
      /// bound, face].
      /// </summary>
      internal IfcFace(IEnumerable<IfcCartesianPoint> pts, List<int> id) : base(pts.First().ModelContext)
      {
         IfcPolyLoop pl = new IfcPolyLoop(pts);
         id.Add(pl.StepId);
         IfcFaceOuterBound outer = new IfcFaceOuterBound(pl, true);
         mBounds.Add(outer);
         id.Add(outer.StepId);
         id.Add(StepId);
      }
      internal IfcFace(List<IfcVertexPoint> vps, List<int> id) : base(vps[0].ModelContext)
      {
         List<IfcCartesianPoint> pts = new List<IfcCartesianPoint>(vps.Count);
         foreach (IfcVertexPoint v in vps)
         {
            IfcCartesianPoint p = v.VertexGeometry as IfcCartesianPoint;
            if (p != null)
               pts.Add(p);
         }
            
         // A poly loop is used only when every vertex carries a Cartesian point; otherwise an edge
         // loop is built over the vertices and also records its ids in id.
         if (pts.Count == vps.Count)
         {
            IfcPolyLoop pl = new IfcPolyLoop(pts);
            id.Add(pl.StepId);
            IfcFaceOuterBound outer = new IfcFaceOuterBound(pl, true);
            Bounds.Add(outer);
            id.Add(outer.StepId);
         }
         else
         {
            IfcFaceOuterBound outer = new IfcFaceOuterBound(new IfcEdgeLoop(vps, id), true);
            Bounds.Add(outer);
            id.Add(outer.StepId);
         }
         id.Add(StepId);
      }
      protected override bool DisposeWorker(bool children)
      {
         if (children)
         {
            // It iterates a copy, so disposing a bound that changes Bounds does not break the
            // loop.
            foreach (IfcFaceBound x in Bounds.ToList())
            {
               if (x != null)
                  x.Dispose(children);
            }
         }
         return base.DisposeWorker(children);
      }
      internal override int LastStepId()
      {
         // Returns the id of the last bound in the set, or the base value when there are no
         // bounds.
         IfcFaceBound fb = Bounds.LastOrDefault();
         IfcRepresentationItem item = fb;
         if (item != null) return item.StepId;
         return base.LastStepId();
      }
      internal IfcFaceBound OuterBound
      {
         get
         {
            // The first sorted bound, or null when the face has no bounds.
            List<IfcFaceBound> f = GetSortedBounds();
            return (f != null && f.Count > 0 ? f[0] : null);
         }
      }
      internal List<Point3d> GetBoundaryPoints(double tol)
      {
         List<Point3d> pts = new List<Point3d>();
         // Points of all bounds are concatenated in set order; a bound whose GetPoints returns
         // null adds nothing.
         foreach (IfcFaceBound fb in Bounds)
         {
            List<Point3d> bpts = fb.Bound.GetPoints(tol);
            if (bpts != null)
               pts.AddRange(bpts);
         }
         return pts;
      }
      internal bool Optimize(IfcRepresentationItem.GeometryOptimizeOptions opt, NodeOctree octree)
      {
         bool changed = false;
         foreach (IfcFaceBound fb in Bounds)
            changed = fb.Optimize(opt, octree) || changed;
         return changed;
      }
      internal List<IfcFaceBound> GetSortedBounds()
      {
         // Falls back to 1e-5 when the face has no model context.
         double tol = (ModelContext == null ? 1e-5 : ModelContext.Tolerance);
         List<IfcFaceBound> bounds = Bounds.ToList();
         // An explicit IfcFaceOuterBound goes to the front. Zero or one bounds, or an outer bound
         // already at index 0, return the list unchanged.
         if (bounds.Count <= 1 || bounds[0] as IfcFaceOuterBound != null) return bounds;
         for (int i = 1; i < bounds.Count; i++)
         {
            IfcFaceOuterBound outer = bounds[i] as IfcFaceOuterBound;
            if (outer != null)
            {
               bounds.RemoveAt(i);
               bounds.Insert(0, outer);
               return bounds;
            }
         }
         // Without any explicit outer bound, the bound with the longest bounding-box diagonal
         // counts as outer. Ties keep the earlier bound, and the rest keep their relative order.
         BoundingBox bb = bounds[0].GetBoundingBox(true, tol);
         int iOuter = 0;
         IfcFaceBound fbb = bounds[0];
         for (int i = 1; i < bounds.Count; i++)
         {
            BoundingBox bbi = bounds[i].GetBoundingBox(true, tol);
            if (bbi.Diagonal.Length > bb.Diagonal.Length)
            {
               iOuter = i;
               bb = bbi;
               fbb = bounds[i];
            }
         }
         if (iOuter != 0)
         {
            bounds.RemoveAt(iOuter);
            bounds.Insert(0, fbb);
         }
         return bounds;
      }
      public override BoundingBox GetBoundingBox(bool accurate, double tol)
      {
         BoundingBox bb = BoundingBox.Empty;
         foreach (IfcFaceBound fb in Bounds)
            bb.Union(fb.GetBoundingBox(accurate, tol));
         return bb;
      }

      internal bool TriangulateToMesh(Mesh mesh, double tol, NodeOctree octree)
      {
         double d = tol;
         // Faces with holes go through a planar Brep and tessellation. A single bound adds its
         // loop to the mesh directly.
         if (Bounds.Count > 1)
         {
            List<Curve> curves = GetSortedBounds().ConvertAll((x) => x.Bound.GetCurve(d));
            // The plane comes from the first sorted curve, which is the outer loop, and fails the
            // whole method when that curve is not planar.
            if (!curves.First().TryGetPlane(out Plane plane, d))
               return false;
            List<Polyline> polys = new List<Polyline>();
            foreach (Curve c in curves)
            {
               if (!c.TryGetPolyline(out Polyline pl))
                  return false;
               // Drops points within d of the last kept point, e.g. with d = 0.001, points (0,0,0)
               // and (0.0005,0,0) collapse into one.
               Polyline plnew = new Polyline();
               Point3d pt = pl[0];
               plnew.Add(pt);
               foreach (Point3d p3 in pl.Skip(1))
               {
                  if (p3.DistanceTo(pt) > d)
                  {
                     pt = p3;
                     plnew.Add(p3);
                  }
               }
               pl = plnew;
               // A loop with fewer than three points, or three nearly collinear points, ends the
               // whole method with true and adds no faces.
               if (pl.Count < 3) return true;
               if (pl.Count == 3)
               {
                  Point3d ptcheck = pl[2];
                  if (new Line(pl[0], pl[1]).ClosestPoint(ptcheck, true).DistanceTo(ptcheck) < d)
                     return true;
               }
               // A point is added to the mesh only when the octree does not already hold it, and
               // the octree stores the new mesh vertex index for it.
               foreach (Point3d pt1 in pl)
               {
                  if (octree.FindPoint(pt1) == null)
                  {
                     int id = mesh.Vertices.Count;
                     mesh.Vertices.Add(pt1);
                     octree.AddPoint(id, pt1);
                  }
               }
               polys.Add(pl);
            }
            // The planar Brep is built from the unfiltered curves, not the de-duplicated
            // polylines, and only its first result is used.
            Brep[] pb = Brep.CreatePlanarBreps(curves, d);
            Brep b = (pb != null && pb.Length > 0 ? pb[0] : null);
            if (b == null)
               return false;
            string str = "";
            return MeshConverter.TryBuildTessellatedFace(b, plane, polys.SelectMany(x => x as IEnumerable<Point3d>), polys.Select(x => x), octree, new MeshConverter.MeshSettings(d) { MinTolerance = d, ConvertToQuads = false }, null, ref mesh, ref str);
         }
         return Bounds.First().Bound.AddToMesh(mesh, octree, tol);
      }
      internal override Brep ToBrep(IfcRepresentationItem.GeometryGenerateOptions opts)
      {
         // Tries, in order: planar Brep from all sorted loops, corner-point surfaces for a single
         // loop, a split of the outer planar Brep by the inner loops, a projected polyline, and
         // finally an edge surface from three or four segments.
         List<IfcFaceBound> bounds = GetSortedBounds();
         List<Curve> curves = new List<Curve>(bounds.Count);
         double tol = opts.Tolerance;
         double deviationTol = opts.DeviationTolerance;
         for (int i = 0; i < bounds.Count; i++)
         {
            Curve c = bounds[i].Bound.GetCurve(tol);
            if (c == null) return null;
            if (c.TryGetPolyline(out Polyline pl))
            {
               try
               {
                  // Short polylines that simplify to two points are degenerate and are skipped. If
                  // simplification throws, the curve is kept.
                  if (pl.Count < 10 && CurveUtilities.SimplifyPolyline(pl, tol).Count == 2)
                     continue;
               }
               catch (Exception) { }
            }
            if (!c.IsClosed)
            {
               // An open curve is closed only when IsClosable allows it within tol, using the
               // model context's tolerance.
               if (c.IsClosable(tol))
                  c.MakeClosed(ModelContext.Tolerance);
            }
            curves.Add(c);
         }
         if (curves.Count == 0)
            return null;
         if (curves.Count == 1)
         {
            Polyline pl = new Polyline();
            if(curves[0].TryGetPolyline(out pl))
            {
               // A closed polyline of five points is a quad whose last point repeats the first, so
               // four corners are passed. Four points is likewise a triangle.
               if (pl.Count == 5)
               {
                  Brep b = Brep.CreateFromCornerPoints(pl[0], pl[1], pl[2], pl[3], tol);
                  if (b != null)
                     return b;
               }
               if (pl.Count == 4)
               {
                  Brep b = Brep.CreateFromCornerPoints(pl[0], pl[1], pl[2], tol);
                  if (b != null)
                     return b;
               }
            }
         }
            
         Brep[] breps = Brep.CreatePlanarBreps(curves, deviationTol);
         // The combined result is accepted only when it is exactly one Brep.
         if (breps != null && breps.Length == 1)
            return breps[0];
         Curve outer = null;
         List<Curve> inner = new List<Curve>();
         // The fallback reads the unsorted Bounds: the last IfcFaceOuterBound gives outer, and
         // inner bounds whose curve is null are dropped.
         foreach(IfcFaceBound fb in Bounds)
         {
            Curve cv = fb.Bound.GetCurve(tol);
            if (fb as IfcFaceOuterBound != null) outer = cv;
            else if(cv != null) inner.Add(cv);
         }
         // Without an outer bound, the inner curve with the longest bounding-box diagonal becomes
         // outer and is removed from inner.
         if (outer == null && inner.Count > 0)
         {
            outer = inner[0];
            if (inner.Count == 1)
               inner.Clear();
            else
            {
               int index = 0;
               double dist = outer.GetBoundingBox(true).Diagonal.Length;
               for (int i = 1; i < inner.Count; i++)
               {
                  double di = inner[i].GetBoundingBox(true).Diagonal.Length;
                  if(di > dist)
                  {
                     index = i;
                     dist = di;
                  }
               }
               outer = inner[index];
               inner.RemoveAt(index);
            }
         }
         if(outer == null)
         {
            valleBex.printMessage("Empty IfcFace: " + ToString());
            return null;
         }
         
         breps = Brep.CreatePlanarBreps(outer, deviationTol);
         if (breps != null)
         {
            Brep f = breps[0];
            if (inner.Count > 0)
            {
               // The outer planar face is split by the inner curves, and the piece with the
               // longest bounding-box diagonal is kept.
               Brep split = f.Faces[0].Split(inner, tol);
               if (split != null)
               {
                  f = split.Faces[0].DuplicateFace(true);
                  double diag = f.GetBoundingBox(true).Diagonal.Length;
                  for (int i = 1; i < split.Faces.Count; i++)
                  {
                     Brep ff = split.Faces[i].DuplicateFace(true);

                     double d = ff.GetBoundingBox(true).Diagonal.Length;
                     if (d > diag)
                     {
                        f = ff;
                        diag = d;
                     }
                  }
               }
            }
            // A result that is not valid falls through to the polyline and polycurve attempts.
            if (f.IsValid)
               return f;
         }
         PolylineCurve pc = outer as PolylineCurve;
         if(pc != null)
         {
            // Point counts follow the same closed-polyline rule as above, with five points giving
            // a quad and four a triangle.
            if (pc.PointCount < 4)
               return null;
            if (pc.PointCount == 5)
               return Brep.CreateFromCornerPoints(pc.Point(0), pc.Point(1), pc.Point(2), pc.Point(3), tol);
            if (pc.PointCount == 4)
               return Brep.CreateFromCornerPoints(pc.Point(0), pc.Point(1), pc.Point(2), tol);
            Plane plane = Plane.WorldXY;
            List<Point3d> pts = new List<Point3d>();
            for (int i = 0; i < pc.PointCount; i++)
               pts.Add(pc.Point(i));
            // Other polylines are projected onto a best-fit plane so that a slightly non-planar
            // loop can still form a planar Brep.
            Plane.FitPlaneToPoints(pts, out plane);
            for (int i = 0; i < pts.Count; i++)
               pts[i] = plane.ClosestPoint(pts[i]);
            breps = Brep.CreatePlanarBreps(new PolylineCurve(pts), tol);
            if (breps != null)
               return breps[0];
            if (CurveUtilities.IsSimpleWithinTolerance(new Polyline(pts), tol))
               return null;
         }
         PolyCurve pcr = outer as PolyCurve;
         // A PolyCurve of three or four segments is turned into an edge surface within the angle
         // tolerance.
         if (pcr != null && (pcr.SegmentCount == 3 || pcr.SegmentCount == 4))
         {
            List<Curve> segs = new List<Curve>();
            for (int i = 0; i < pcr.SegmentCount; i++)
               segs.Add(pcr.SegmentCurve(i));
            Brep b = ExtrusionBuilder.CreateEdgeSurfaceFromCurves(segs, opts.AngleTolerance);
            if (b != null)
               return b;
         }
         
         valleBex.printMessage("IfcFace '" + this.ToString());
         return null;
      }
      /// <summary>
      /// Merges each bound's loop into octree in set order.
      /// </summary>
      internal void AddToOctree(NodeOctree octree)
      {
         foreach (IfcFaceBound fb in Bounds)
            fb.Bound.MergeWithOctree(octree);
      }
   }
}
