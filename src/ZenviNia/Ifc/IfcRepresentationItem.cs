/*
 * Shared base behaviour for IFC geometric items. It links an item to one presentation layer and
 * one styled item, carries those links through duplication, JSON and XML, and compares styling
 * when testing equivalence. Items become RhinoCommon geometry through a chain of virtual hooks
 * that subclasses override: CollectGeometry calls CreateGeometry, which calls CreateBrep, and
 * CreateMesh calls getMeshWorker and then adjustMesh. It also replaces items with simpler
 * equivalents, packs polyloop faces into indexed face sets, and moves items in place through a
 * PointTransformer that stops shared points from moving twice. The nested option classes hold
 * tolerances and switches for these conversions, and copy constructors and Clone pass the settings
 * between them.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ZenviNia.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
    [Serializable]
    public abstract partial class IfcRepresentationItem : BaseClassIfc, IfcLayeredItem
    {
        /// <summary>
        /// Layer assignment that holds this item. Disposal removes the item from that assignment's
        /// list, and OptimizeGeometry adds replacement items to it.
        /// </summary>
        private IfcPresentationLayerAssignment mLayerAssignment = null;
        public IfcPresentationLayerAssignment LayerAssignment { get { return mLayerAssignment; } set { mLayerAssignment = value; } }
        internal IfcStyledItem mStyledByItem = null;
        /// <summary>
        /// A non-null value is linked by setting its Item to this item, so the field is filled from
        /// the styled item's side rather than here. Null only clears this item's field.
        /// </summary>
        public IfcStyledItem StyledByItem { get { return mStyledByItem; } set { if (value != null) value.Item = this; else mStyledByItem = null; } }

        /// <summary>
        /// Shape models that list this item. The getter returns the live set itself, so callers
        /// edit it directly.
        /// </summary>
        public HashSet<IfcShapeModel> Represents { get { return mRepresents; } } HashSet<IfcShapeModel> mRepresents = new HashSet<IfcShapeModel>(); 

        protected IfcRepresentationItem() : base() { }
        /// <summary>
        /// Copy constructor. Styling is carried over only when DuplicatePresentationStyling is set.
        /// </summary>
        protected IfcRepresentationItem(DatabaseIfc db, IfcRepresentationItem i, DuplicateOptions options) : base(db, i) 
        {
            if (options.DuplicatePresentationStyling)
            {
                // The layer is duplicated with DuplicateDownstream turned off and the target
                // database's tolerance, not the caller's options. This new item is then added to
                // the copy's assigned items.
                if (i.mLayerAssignment != null)
                    db.Factory.Duplicate(i.mLayerAssignment, new DuplicateOptions(db.Tolerance) { DuplicateDownstream = false }).AssignedItems.Add(this);
                // The styled item is duplicated with the caller's options and then pointed at this
                // copy.
                if (i.mStyledByItem != null)
                    db.Factory.Duplicate(i.mStyledByItem, options).Item = this;
            }   
        }
        protected IfcRepresentationItem(DatabaseIfc db) : base(db) { }
        /// <summary>
        /// Equivalence requires the other object to be a representation item with matching styling.
        /// Either both have no styled item, or both have styled items that are equivalent within
        /// tol. The layer assignment is not compared, and the remaining checks are left to the base
        /// class.
        /// </summary>
        internal override bool IsEquivalentTo(BaseClassIfc e, double tol)
        {
            if (e is IfcRepresentationItem bci)
            {
                if(mStyledByItem != null)
                {
                    if (bci.mStyledByItem == null)
                        return false;
                    if (!mStyledByItem.IsEquivalentTo(bci.mStyledByItem, tol))
                        return false;
                }
                else if (bci.mStyledByItem != null)
                    return false;
            }
            else
                return false;
            return base.IsEquivalentTo(e, tol);
        }
        /// <summary>
        /// Lets a subclass build its own copy through DuplicateWorker. When the worker returns
        /// null, the general factory duplicate is used instead.
        /// </summary>
        internal IfcRepresentationItem Duplicate(DatabaseIfc db, DuplicateOptions options)
        {
            IfcRepresentationItem ans = DuplicateWorker(db, options);
            if (ans == null)
                return db.Factory.Duplicate(this, options);
            // On the worker path the styled item is duplicated with default options. The copy
            // constructor instead passes the caller's options.
            if (mStyledByItem != null)
                db.Factory.Duplicate(mStyledByItem).Item = ans;
            return ans;
        }
        /// <summary>
        /// The default returns null, which sends Duplicate to the factory.
        /// </summary>
        protected virtual IfcRepresentationItem DuplicateWorker(DatabaseIfc db, DuplicateOptions options)
        {
            return null;
        }
        internal override void SetFromJson(JObject obj)
        {
            base.SetFromJson(obj);
            // Layer assignments are read as an array, matching setJSON, which writes the single
            // assignment wrapped in a one-element array. Each parsed layer gains this item.
            foreach (IfcPresentationLayerAssignment pla in ModelContext.ExtractJsonArray<IfcPresentationLayerAssignment>(obj["LayerAssignment"] as JArray))
                pla.AssignedItems.Add(this);
            // The styled item object is optional. When present, it is linked through the
            // StyledByItem setter.
            JObject jo = obj["StyledByItem"] as JObject;
            if (jo != null)
                StyledByItem = ModelContext.ParseJsonObject<IfcStyledItem>(jo);
        }
        protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
        {
            base.setJSON(obj, host, options);
            // The assignment is wrapped in a one-element JArray so that SetFromJson can read it
            // back as an array.
            if (mLayerAssignment != null)
                obj["LayerAssignment"] = new JArray(mLayerAssignment.getJson(this, options));
            if (mStyledByItem != null)
                obj["StyledByItem"] = mStyledByItem.getJson(this, options);
        }
        internal override void ReadXml(XmlElement xElement)
        {
            base.ReadXml(xElement);
            // Only child elements named exactly LayerAssignment or StyledByItem are handled, and
            // other names are ignored. Each of those is a wrapper whose own children are parsed.
            foreach (XmlNode xn in xElement.ChildNodes)
            {
                string str = xn.Name;
                if(string.Compare(str, "LayerAssignment")==0)
                {
                    foreach (XmlNode child in xn.ChildNodes)
                    {
                        // A child that is not an XmlElement is passed on as null, and a null
                        // result is skipped.
                        IfcPresentationLayerAssignment layer = ModelContext.ParseXml<IfcPresentationLayerAssignment>(child as XmlElement);
                        if (layer != null)
                            layer.AssignedItems.Add(this);
                    }
                }
                else if(string.Compare(str, "StyledByItem")==0)
                {
                    foreach (XmlNode child in xn.ChildNodes)
                    {
                        // Each parsed styled item is linked by setting its Item to this item, the
                        // same route the StyledByItem setter takes.
                        IfcStyledItem si = ModelContext.ParseXml<IfcStyledItem>(child as XmlElement);
                        if (si != null)
                            si.Item = this;               
                    }
                }
            }
        }
        internal override void WriteXml(XmlElement xElement, BaseClassIfc host, Dictionary<string, XmlElement> dictionary)
        {
            base.WriteXml(xElement, host, dictionary);
            if (mLayerAssignment != null)
            {
                // Each link is written inside a wrapper element in the model's XML namespace, the
                // shape ReadXml expects. The dictionary is passed on to GetXML so it is shared
                // with the rest of the write.
                XmlElement xmlSet = xElement.OwnerDocument.CreateElement("LayerAssignment", mXmlNamespace);
                xElement.AppendChild(xmlSet);
                xmlSet.AppendChild(mLayerAssignment.GetXML(xElement.OwnerDocument, "", this, dictionary));
            }
            if (mStyledByItem != null)
            {
                XmlElement xmlStyled = xElement.OwnerDocument.CreateElement("StyledByItem", mXmlNamespace);
                xElement.AppendChild(xmlStyled);
                xmlStyled.AppendChild(mStyledByItem.GetXML(xElement.OwnerDocument, "", this, dictionary));
            }
        }
        /// <summary>
        /// Virtual so subclasses can report another id. The base returns the item's own StepId.
        /// </summary>
        internal virtual int getStepId()
        {
            return StepId;
        }
        /// <summary>
        /// This runs the full optimization. Besides answering, it creates replacement items, their
        /// styled items and their layer entries in the model.
        /// </summary>
        internal virtual bool HasOptimizedGeometry(GeometryOptimizeOptions options)
        {
            return OptimizeGeometry(options) != null;
        }
        /// <summary>
        /// Throws, with the license status text and the log file path, unless the license check
        /// reports Licensed. Otherwise returns whatever CreateBrep builds, which is null for the
        /// base class.
        /// </summary>
        public Brep GetBrep(GeometryGenerateOptions options)
        {
            string result = "";
            if (LicenseChecker.Instance.GetLicenseStatus(ref result) != LicenseChecker.LicenseStatus.Licensed)
                throw new Exception(result + " " + AppInfo.LogFilePath + " cannot be used to create Brep");
            return CreateBrep(options);
        }
        /// <summary>
        /// Same license gate as GetBrep. The curve counter starts at zero and is dropped once
        /// CollectGeometry returns, and the list may be null when nothing is produced.
        /// </summary>
        public List<GeometryBase> GetGeometry(GeometryGenerateOptions options)
        {
            string result = "";
            if (LicenseChecker.Instance.GetLicenseStatus(ref result) != LicenseChecker.LicenseStatus.Licensed)
                throw new Exception(result + " " + AppInfo.LogFilePath + " does not define geometry");
            int cnt = 0;
            return CollectGeometry(options, ref cnt);
        }
        /// <summary>
        /// Returns replacement items, or null when nothing better is found. The replacements
        /// inherit this item's styling and layer, and this item itself is left in place.
        /// </summary>
        internal List<IfcRepresentationItem> OptimizeGeometry(GeometryOptimizeOptions options)
        {
            List<IfcRepresentationItem> ans = new List<IfcRepresentationItem>();
            // Special case: a shell-based surface model with exactly one shell, holding exactly
            // one advanced face that fits a cylinder, becomes a circle profile extruded as a
            // surface.
            if (this is IfcShellBasedSurfaceModel ssvm)
            {
                List<IfcShell> shells = ssvm.SbsmBoundary.ToList();
                if (shells.Count == 1)
                {
                    List<IfcFace> faces = shells[0].CfsFaces.ToList();
                    if (faces.Count == 1 && faces[0] is IfcAdvancedFace iaf)
                    {
                        BoundingBox bb = iaf.GetBoundingBox(true, options.Tolerance);
                        // The fit uses the face's bounding box, computed with the model tolerance,
                        // with the deviation tolerance as the allowed error. An invalid cylinder
                        // means no fit.
                        Cylinder cyl = iaf.getCylinder(bb, options.DeviationTolerance);
                        if (cyl.IsValid)
                        {
                            // The placement plane is the cylinder's base plane moved along its
                            // normal by Height1, keeping the base axes. For example, origin
                            // (0,0,0), normal +Z and Height1 = 2 give a plane at z = 2. The
                            // extrusion then runs TotalHeight from there.
                            Plane plane = new Plane(cyl.BasePlane.Origin + cyl.BasePlane.Normal * cyl.Height1, cyl.BasePlane.XAxis, cyl.BasePlane.YAxis);
                            ans.Add(new IfcSurfaceOfLinearExtrusion(new IfcCircleProfileDef(ModelContext, "", cyl.Radius), new IfcAxis2Placement3D(ModelContext, plane), cyl.TotalHeight));
                        }        
                    }
                }
            }
            if (ans.Count == 0)
            {
                // Faceted kinds are only optimized when OptimizeFaceted is set: shell-based and
                // face-based surface models, faceted breps and tessellated face sets. Otherwise
                // null is returned before the subclass hook runs.
                if (!options.OptimizeFaceted && (this is IfcShellBasedSurfaceModel || this is IfcFacetedBrep || this is IfcFaceBasedSurfaceModel || this is IfcTessellatedFaceSet))
                    return null;
                // Reached only when the cylinder case produced nothing.
                ans = CreateOptimizedGeometry(options);
            }               
            if (ans == null || ans.Count == 0)
                return null;
            // Each replacement gets its own new styled item, sharing this item's style list and
            // name.
            if (mStyledByItem != null)
            {
                foreach (IfcRepresentationItem item in ans)
                {
                    IfcStyledItem sty = new IfcStyledItem(item, mStyledByItem.Styles);
                    sty.Name = mStyledByItem.Name;
                }
            }
            // Adds every replacement to the same layer assignment as this item.
            if (mLayerAssignment != null)
                mLayerAssignment.AssignedItems.AddRange(ans);
            return ans;
        }
        /// <summary>
        /// Subclass hook. The base returns null, which OptimizeGeometry treats as no result.
        /// </summary>
        internal virtual List<IfcRepresentationItem> CreateOptimizedGeometry(GeometryOptimizeOptions options) 
        { 
            return null; 
        }
        /// <summary>
        /// Disposes the styled item with the same children flag and removes this item from its
        /// layer before the base disposal. The layer assignment itself stays.
        /// </summary>
        protected override bool DisposeWorker(bool children)
        {
            if (mStyledByItem != null)
                mStyledByItem.Dispose(children);
            if (mLayerAssignment != null)
                mLayerAssignment.mAssignedItems.Remove(this);
            return base.DisposeWorker(children);
        }

        /// <summary>
        /// Converts polyloop faces into an indexed face set that shares one point list. A first
        /// pass tries to build a triangulated set. Any face with more than one bound, or a loop
        /// without exactly three points, abandons that pass for a polygonal set built in a second
        /// pass. Returns null when an outer bound is not a polyloop or when no triangle survives.
        /// </summary>
        internal static IfcTessellatedFaceSet BuildFaceSet(DatabaseIfc db, IEnumerable<IfcFace> faces, IfcLogicalEnum close, double deviationTolerance)
        {
            // One indexer serves both passes. Points indexed during an abandoned first pass keep
            // their indices and are reused in the second pass.
            PointIndexer indexer = new PointIndexer(deviationTolerance);
            List<Tuple<int,int,int>> triangles = new List<Tuple<int, int, int>>();
            foreach (IfcFace face in faces)
            {
                SET<IfcFaceBound> bounds = face.Bounds;
                // Setting triangles to null marks the fallback to polygonal faces.
                if (bounds.Count > 1)
                {
                    triangles = null;
                    break;
                }
                IfcPolyLoop plCurr = bounds.First().Bound as IfcPolyLoop;
                // A non-polyloop bound here returns null for the whole set at once.
                if (plCurr == null)
                    return null;
                LIST<IfcCartesianPoint> pts = plCurr.Polygon;
                if (pts.Count != 3)
                {
                    triangles = null;
                    break;
                }
                // Points that merge in the indexer give repeated indices, and a triangle with two
                // equal indices is degenerate and dropped. For example, corners whose points map
                // to 4, 4, 7 add nothing.
                int id0 = indexer.GetPointIndex(pts[0]), id1 = indexer.GetPointIndex(pts[1]), id2 = indexer.GetPointIndex(pts[2]);
                if (id0 == id1)
                    continue;
                if (id1 == id2)
                    continue;
                if (id2 == id0)
                    continue;
                triangles.Add(new Tuple<int, int, int>(id0, id1, id2));
            }
            if(triangles != null)
            {
                // If every triangle was degenerate, or no faces were given, the result is null
                // rather than an empty set.
                if (triangles.Count == 0)
                    return null;
                // Indices are 1-based, because the indexer returns the list count after adding, as
                // IFC coordinate indices require.
                return new IfcTriangulatedFaceSet(new IfcCartesianPointList3D(db, indexer.points), triangles) { mClosed = close };
            }
            List<IfcIndexedPolygonalFace> f = new List<IfcIndexedPolygonalFace>();
            foreach (IfcFace face in faces)
            {
                // The first sorted bound is used as the outer loop and the rest as voids.
                List<IfcFaceBound> loops = face.GetSortedBounds();
                List<int> loop0 = new List<int>();
                if (loops[0].Bound is IfcPolyLoop pl)
                {
                    int prev = -1;
                    // Consecutive repeated indices are collapsed, so points mapping to 1, 2, 2, 3,
                    // 1 become 1, 2, 3, 1. Dropping the closing repeat below then gives 1, 2, 3.
                    foreach (IfcCartesianPoint pt in pl.Polygon)
                    {
                        int id = indexer.GetPointIndex(pt);
                        if (id != prev)
                        {
                            loop0.Add(id);
                            prev = id;
                        }
                    }
                }
                else
                    return null;
                if(loop0.Count >= 1)
                {
                    if (loop0[0] == loop0[loop0.Count - 1])
                        loop0.RemoveAt(loop0.Count - 1);
                    // Faces with fewer than three distinct outer indices are dropped without an
                    // error.
                    if(loop0.Count >= 3)
                    {
                        if (loops.Count == 1)
                            f.Add(new IfcIndexedPolygonalFace(db, loop0));
                        else
                        {
                            List<List<int>> loop = new List<List<int>>();
                            foreach (IfcFaceBound fb in loops.Skip(1))
                            {
                                if(fb.Bound is IfcPolyLoop plLoop)
                                {
                                    // Inner loops keep every index as given, with no removal of
                                    // repeats.
                                    List<int> v = new List<int>();
                                    foreach (IfcCartesianPoint pt in plLoop.Polygon)
                                    {
                                        int id = indexer.GetPointIndex(pt);
                                        v.Add(id);
                                    }
                                    loop.Add(v);
                                }
                                else
                                    return null;
                            }
                            f.Add(new IfcIndexedPolygonalFaceWithVoids(db, loop0, loop));
                        }
                    }
                }
            }
            return new IfcPolygonalFaceSet(new IfcCartesianPointList3D(db, indexer.points), f) { mClosed = close };
        }
        /// <summary>
        /// Maps IFC points to 1-based indices in a shared coordinate list. A point reuses an index
        /// when its StepId was seen before, or when the spatial tree built with the given tolerance
        /// finds an already stored location.
        /// </summary>
        internal class PointIndexer
        {
            NodeOctree ot;
            internal List<Point3d> points = new List<Point3d>();
            /// <summary>
            /// Cache from point StepId to index, so a point entity used by many faces is resolved
            /// once.
            /// </summary>
            Dictionary<int, int> stepId2Id = new Dictionary<int, int>();
            internal PointIndexer(double tol)
            {
                ot = new NodeOctree(tol);
            }
            internal int GetPointIndex(IfcCartesianPoint cp)
            {
                int index;
                if (stepId2Id.TryGetValue(cp.StepId, out index))
                    return index;
                // A location found in the tree takes that earlier point's index, and the StepId is
                // cached against it.
                TreeNode<int,PointLocation> ptNode = ot.FindPoint(cp.Location);
                if(ptNode != null)
                    return stepId2Id[cp.StepId] = ptNode.Item;
                points.Add(cp.Location);
                // The index is the count after adding, so the first point gets 1 and each index is
                // its position in points plus one.
                index = points.Count;
                ot.AddPoint(index, cp.Location);
                stepId2Id[cp.StepId] = index;
                return index;
            }
        }
        /// <summary>
        /// True for a curve, and for a mapped item whose mapped representation items are all curve
        /// based, checked recursively. Also true for a geometric set whose elements are all curves
        /// directly, with no recursion. An empty mapped representation or an empty set also gives
        /// true; anything else is false.
        /// </summary>
        internal bool IsCurveBased()
        {
            if (this is IfcCurve)
                return true;
            else if (this is IfcMappedItem imi)
            {
                foreach (IfcRepresentationItem iri in imi.MappingSource.MappedRepresentation.Items)
                    if (!iri.IsCurveBased())
                        return false;
                return true;
            }
            else if (this is IfcGeometricSet igs)
            {
                foreach (IfcGeometricSetSelect igss in igs.Elements)
                    if (!(igss is IfcCurve))
                        return false;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The default geometry is the brep. Subclasses that produce curves or meshes override
        /// this.
        /// </summary>
        internal virtual GeometryBase CreateGeometry(GeometryGenerateOptions options)
        {
            return CreateBrep(options);
        }
        internal virtual Brep CreateBrep(GeometryGenerateOptions options)
        {
            return null;
        }
        /// <summary>
        /// A null result increments idxCrv so that callers can count items that produced nothing. A
        /// single created geometry is returned as a one-element list.
        /// </summary>
        internal virtual List<GeometryBase> CollectGeometry(GeometryGenerateOptions options, ref int idxCrv)
        {
            GeometryBase gb = CreateGeometry(options);
            if (gb != null)
                return new List<GeometryBase>() { gb };
            idxCrv++;
            return null;
        }
        /// <summary>
        /// Tidies a mesh from getMeshWorker. An invalid mesh first has its ngons cleared and is
        /// checked again. If it is still invalid, it is returned unchanged with no further steps.
        /// </summary>
        protected Mesh adjustMesh(Mesh mesh, GeometryGenerateOptions options)
        {
            if (mesh == null)
                return mesh;
            if (!mesh.IsValid)
            {
                MeshNgonList ngons = mesh.Ngons;
                if (ngons != null)
                    ngons.Clear();
            }
            if (!mesh.IsValid)
                return mesh;
            // Unused vertices are culled before normals are unified. A closed mesh that
            // RhinoCommon reports as inward-oriented (SolidOrientation -1) is then flipped so its
            // normals face outward.
            mesh.Vertices.CullUnused();
            mesh.UnifyNormals();
            if (mesh.IsClosed && mesh.SolidOrientation() == -1)
                mesh.Flip(true, true, true);
            // A positive angle unwelds edges sharper than it, giving hard edges. Zero or less
            // skips the step.
            if (options.MeshUnweldAngleRadians > 0)
                mesh.Unweld(options.MeshUnweldAngleRadians, false);
            return mesh;
        }
        internal virtual Mesh CreateMesh(GeometryGenerateOptions options)
        {
            Mesh mesh = getMeshWorker(options);
            return adjustMesh(mesh, options);
        }
        protected virtual Mesh getMeshWorker(GeometryGenerateOptions options) { return null; }
        /// <summary>
        /// Meshes via the brep rather than CreateMesh. The meshing parameters' tolerance becomes
        /// the deviation tolerance and the model's tolerances fill the rest. RhinoCommon's per-face
        /// meshes are appended into one mesh, and the result is null when there is no brep.
        /// </summary>
        internal Mesh ToMesh(MeshingParameters mp)
        {
            GeometryGenerateOptions options = new GeometryGenerateOptions(mp.Tolerance, ModelContext.Tolerance, ModelContext.ToleranceAngleRadians);
            Brep brep = CreateBrep(options);
            if (brep == null)
                return null;
            return MeshConverter.AppendMeshes(Mesh.CreateFromBrep(brep, mp));
        }
        public BoundingBox GetBoundingBox(bool accurate)
        {
            // Without a model context the tolerance falls back to 0.00001.
            return GetBoundingBox(accurate, ModelContext == null ? 0.00001 : ModelContext.Tolerance);
        }
        /// <summary>
        /// Collects all geometry with tol as both tolerances and accurate as the precise flag, then
        /// unions each piece's box. With no geometry the result stays BoundingBox.Empty, which is
        /// not valid.
        /// </summary>
        public virtual BoundingBox GetBoundingBox(bool accurate, double tol)
        {
            BoundingBox bb = BoundingBox.Empty;
            int idx = 0;
            List<GeometryBase> geom = CollectGeometry(new GeometryGenerateOptions(tol, tol, ModelContext == null ? 0.0017453292519943296 : ModelContext.ToleranceAngleRadians) { Precise = accurate }, ref idx);
            if (geom != null)
            {
                foreach (GeometryBase gb in geom)
                {
                    bb.Union(gb.GetBoundingBox(accurate));
                }
            }              
            return bb;
        }
        /// <summary>
        /// Same collection as the world-aligned overload, but each piece's box is taken aligned to
        /// plane before the union.
        /// </summary>
        public virtual BoundingBox GetBoundingBox(Plane plane, bool accurate, double tol)
        {
            int dum = 0;
            List<GeometryBase> drawCrvs = CollectGeometry(new GeometryGenerateOptions(tol, tol, ModelContext == null ? 0.0017453292519943296 : ModelContext.ToleranceAngleRadians) { Precise = accurate }, ref dum);
            BoundingBox bb = BoundingBox.Empty;
            if (drawCrvs != null && drawCrvs.Count > 0)
            {
                foreach (GeometryBase gb in drawCrvs)
                    bb.Union(gb.GetBoundingBox(plane));
            }
            return bb;
        }
        /// <summary>
        /// Moves this item's geometry in place by the transformer's transform, choosing a branch by
        /// concrete type. Points go through the transformer, which records the points and point
        /// lists it has handled so shared ones move once. Placements, lines and mapping operators
        /// are replaced by new entities, and types not listed throw NotImplementedException.
        /// </summary>
        internal void ApplyTransform(PointTransformer trans)
        {
            // Fixed angle tolerance for TransformPlaneWithMirror, rather than one taken from the
            // model.
            double angTol = 0.0017453292519943296;
            // Clipping results are tested before the general boolean result branch. Both branches
            // recurse into both operands.
            if (this is IfcBooleanClippingResult ibcr)
            {
                (ibcr.FirstOperand as IfcRepresentationItem).ApplyTransform(trans);
                (ibcr.SecondOperand as IfcRepresentationItem).ApplyTransform(trans);
            }
            else if (this is IfcBoundingBox ibb)
                trans.TransformPoint(ibb.Corner);
            else if (this is IfcCartesianPoint icp)
                trans.TransformPoint(icp);
            else if (this is IfcCartesianPointList2D icpl2d)
                trans.TransformPointList(icpl2d);
            else if (this is IfcCartesianPointList3D icpl3d)
                trans.TransformPointList(icpl3d);
            else if (this is IfcConnectedFaceSet || this is IfcFaceBasedSurfaceModel || this is IfcShellBasedSurfaceModel)
            {
                // Every Cartesian point reached from these face sets goes through the shared
                // transformer, so points used by several faces move once.
                foreach (IfcCartesianPoint ipt in Extract<IfcCartesianPoint>())
                    trans.TransformPoint(ipt);
            }
            else if (this is IfcExtrudedAreaSolid iexa)
            {
                // The solid's position absorbs the transform, and xFormPosition is what remains to
                // apply to the profile. With no position, the full transform goes to the profile.
                // An invalid remainder leaves the profile untouched.
                Transform transform = trans.transform, xFormPosition = Transform.Unset;
                IfcAxis2Placement3D ia3 = iexa.Position;
                if (ia3 != null)
                {
                    Plane newPos = BasicOpenNurbs.TransformPlaneWithMirror(ia3.Plane(), trans.transform, angTol, out xFormPosition);
                    iexa.Position = new IfcAxis2Placement3D(ModelContext, newPos);
                    transform = xFormPosition.IsValid ? xFormPosition : Transform.Unset;
                }
                if (transform.IsValid)
                {
                    // A fresh transformer is used because the profile receives a different
                    // transform from the caller's points, and it keeps its own record of moved
                    // points.
                    PointTransformer transformerNew = new PointTransformer(transform);
                    IfcProfileDef pd = iexa.SweptArea;
                    if (pd is IfcParameterizedProfileDef ipp)
                    {
                        IfcAxis2Placement2D ia2 = ipp.Position;
                        if (ia2 != null)
                        {
                            Plane newPos = BasicOpenNurbs.TransformPlaneWithMirror(ia2.Plane(), transform, angTol, out xFormPosition);
                            // Only X and Y of the transformed plane's origin and x axis are kept
                            // for the 2D placement.
                            ipp.Position = new IfcAxis2Placement2D(ModelContext, new Point2d(newPos.Origin.X, newPos.Origin.Y), new Vector2d(newPos.XAxis.X, newPos.XAxis.Y));
                        }
                    }
                    else if (pd is IfcArbitraryClosedProfileDef iacpd)
                    {
                        // Any other profile type falls through to NotImplementedException below.
                        iacpd.OuterCurve.ApplyTransform(transformerNew);
                        if (iacpd is IfcArbitraryProfileDefWithVoids iapdv)
                        {
                            foreach (IfcCurve crv in iapdv.InnerCurves)
                                crv.ApplyTransform(transformerNew);
                        }
                    }
                    else
                        throw new NotImplementedException("Transform not implemented for " + pd.ToString());
                }
            }
            else if (this is IfcGeometricSet igs)
            {
                foreach (IfcGeometricSetSelect igss in igs.Elements)
                    (igss as IfcRepresentationItem).ApplyTransform(trans);
            }
            else if (this is IfcHalfSpaceSolid ihss)
                ihss.BaseSurface.ApplyTransform(trans);
            else if (this is IfcBooleanResult ibr)
            {
                (ibr.FirstOperand as IfcRepresentationItem).ApplyTransform(trans);
                (ibr.SecondOperand as IfcRepresentationItem).ApplyTransform(trans);
            }
            else if (this is IfcIndexedPolyCurve iipc)
                iipc.Points.ApplyTransform(trans);
            else if (this is IfcManifoldSolidBrep imsb)
                imsb.Outer.ApplyTransform(trans);
            else if (this is IfcSweptDiskSolid isds)
                isds.Directrix.ApplyTransform(trans);
            else if (this is IfcMappedItem imi)
            {
                // The new target is the caller's transform times the old target, so the old
                // mapping applies first and the caller's transform after. The operator entity is
                // replaced, not edited.
                Transform transform = trans.transform;
                IfcCartesianTransformationOperator ictoTarget = imi.MappingTarget;
                if (ictoTarget != null)
                    transform = transform * ictoTarget.Transform();
                imi.MappingTarget = IfcCartesianTransformationOperator3D.create(ModelContext, transform, new List<int>());
            }
            else if (this is IfcPlane ip)
            {
                // The plane is replaced by a new placement. The mirror remainder is not used for
                // planes.
                Plane plane = BasicOpenNurbs.TransformPlaneWithMirror(ip.Position.Plane(), trans.transform, angTol, out Transform xFormPosition);
                ip.Position = new IfcAxis2Placement3D(ModelContext, plane);
            }
            else if (this is IfcPolyline ipl)
            {
                foreach (IfcCartesianPoint ipt in ipl.Points)
                    trans.TransformPoint(ipt);
            }
            else if (this is IfcCompositeCurve icc)
            {
                foreach (IfcSegment seg in icc.Segments)
                    seg.ApplyTransform(trans);
            }
            else if (this is IfcCompositeCurveSegment iccs)
                iccs.ParentCurve.ApplyTransform(trans);
            else if (this is IfcTessellatedFaceSet itfs)
                itfs.Coordinates.ApplyTransform(trans);
            else if (this is IfcConic ic)
            {
                Plane plane = BasicOpenNurbs.TransformPlaneWithMirror(ic.Position.Plane(), trans.transform, angTol, out Transform xFormPosition);
                ic.Position = new IfcAxis2Placement3D(ModelContext, plane);
            }
            else if (this is IfcLine il)
            {
                // The line is rebuilt from its transformed end points: a new start point, and a
                // new vector from the transformed start to the transformed end.
                Line line = il.Line();
                line.Transform(trans.transform);
                il.Pnt = new IfcCartesianPoint(ModelContext, line.From);
                il.mDir = new IfcVector(ModelContext, line.To - line.From);
            }
            else if (this is IfcTrimmedCurve it)
            {
                Arc arc;
                // When the trimmed curve can be read as an arc, a temporary trimmed curve is built
                // from the transformed arc. Its trim parameters, sense and basis curve are then
                // copied onto this curve, and any trim points are moved as well.
                if (it.getTransformedArc(out arc, ModelContext.Tolerance))
                {
                    Arc transArc = new Arc(new Circle(arc.Plane, arc.Radius), arc.AngleDomain); transArc.Transform(trans.transform);
                    bool trim1 = it.IsStartPointFlagged();
                    IfcTrimmedCurve trimmedArc = new IfcTrimmedCurve(ModelContext, transArc, trim1);
                    it.mTrim1.ParameterValue = trimmedArc.Trim1.ParameterValue;
                    it.mTrim2.ParameterValue = trimmedArc.Trim2.ParameterValue;
                    it.SenseAgreement = trimmedArc.SenseAgreement;
                    IfcTrimmingSelect ifcTrim = it.Trim1;
                    if (ifcTrim.CartesianPoint != null)
                        ifcTrim.CartesianPoint.ApplyTransform(trans);
                    ifcTrim = it.Trim2;
                    if (ifcTrim.CartesianPoint != null)
                        ifcTrim.CartesianPoint.ApplyTransform(trans);
                    it.BasisCurve = trimmedArc.BasisCurve;
                    // Disposed with children false, so the basis curve now used by this item stays
                    // in the model.
                    trimmedArc.Dispose(false);
                }
                else
                {
                    // Otherwise the trim points and the basis curve are moved in place.
                    IfcTrimmingSelect ifcTrim = it.Trim1;
                    if (ifcTrim.CartesianPoint != null)
                        ifcTrim.CartesianPoint.ApplyTransform(trans);
                    ifcTrim = it.Trim2;
                    if (ifcTrim.CartesianPoint != null)
                        ifcTrim.CartesianPoint.ApplyTransform(trans);
                    it.BasisCurve.ApplyTransform(trans);
                }
            }
            else if (this is IfcTextLiteralWithExtent itle)
            {
                IfcAxis2Placement ia = itle.Placement;
                // A missing placement passes Plane.Unset to the plane transform. The result always
                // becomes a 3D placement.
                Plane newPos = BasicOpenNurbs.TransformPlaneWithMirror(ia == null ? Plane.Unset : ia.Plane(), trans.transform, angTol, out Transform xFormPosition);
                itle.Placement = new IfcAxis2Placement3D(ModelContext, newPos);
            }
            else if (this is IfcAnnotationFillArea iafa)
            {
                // The outer boundary and every inner boundary curve are moved.
                iafa.OuterBoundary.ApplyTransform(trans);
                foreach (IfcCurve curve in iafa.mInnerBoundaries)
                    curve.ApplyTransform(trans);
            }
            else
                throw new NotImplementedException("Transform not implemented for " + StepClassName);
        }

        /// <summary>
        /// Switches for writing RhinoCommon curves as IFC curves. ExportLines defaults to true and
        /// the other switches to false.
        /// </summary>
        public class ConvertCurveOptions : GeometryOptions
        {
            bool mExportArcs = false, mExportSplines = false, mExportBounds = false;
            internal bool ExportArcs { get => mExportArcs; set => mExportArcs = value; }
            internal bool ExportSplines { get => mExportSplines; set => mExportSplines = value; }
            internal bool ExportLines { get => mExportLines; set => mExportLines = value; }
            internal bool ExportBounds { get => mExportBounds; set => mExportBounds = value; }
            bool mExportLines = true;
            bool mFitArcs = false, mFitLines = false, mNoCurve2D = false, mMakeClosed = false;
            /// <summary>Arcs are fitted (an arc within the deviation tolerance is written as one) whatever ExportArcs says.</summary>
            internal bool FitArcs { get => mFitArcs; set => mFitArcs = value; }
            /// <summary>Polyline vertices closer than the tolerance are merged.</summary>
            internal bool FitLines { get => mFitLines; set => mFitLines = value; }
            /// <summary>A curve in the XY plane is still written with 3D points.</summary>
            internal bool NoCurve2D { get => mNoCurve2D; set => mNoCurve2D = value; }
            /// <summary>A nearly closed curve is closed before it is written.</summary>
            internal bool MakeClosed { get => mMakeClosed; set => mMakeClosed = value; }

            internal ConvertCurveOptions(DatabaseIfc db) : base(db.Tolerance, db.Tolerance, db.ToleranceAngleRadians) { }
            internal ConvertCurveOptions(double deviationTolerance, double tolerance, double angTol) : base(deviationTolerance, tolerance, angTol) { }
            /// <summary>
            /// Copies every switch when given another ConvertCurveOptions. From any other options
            /// type, only the base settings come across.
            /// </summary>
            public ConvertCurveOptions(GeometryOptions options) : base(options)
            {
                if (options is ConvertCurveOptions ccOptions)
                {
                    ExportArcs = ccOptions.ExportArcs;
                    ExportSplines = ccOptions.ExportSplines;
                    ExportLines = ccOptions.ExportLines;
                    ExportBounds = ccOptions.ExportBounds;
                    FitArcs = ccOptions.FitArcs;
                    FitLines = ccOptions.FitLines;
                    NoCurve2D = ccOptions.NoCurve2D;
                    MakeClosed = ccOptions.MakeClosed;
                }
            }
            internal override GeometryOptions Clone()
            { 
                // The copy constructor already copies these switches, and the base copies
                // MaxArcRadius, so the initializer sets the same values again.
                return new ConvertCurveOptions(this) { ExportArcs = ExportArcs, ExportSplines = ExportSplines, 
                    ExportLines = ExportLines, ExportBounds = ExportBounds, MaxArcRadius = MaxArcRadius }; 
            }
        }
        /// <summary>Settings for building extruded solids from faces (FaceGraph): how far apart face groups may turn.</summary>
        public class ExtrusionOptions : GeometryOptions
        {
            /// <summary>
            /// Defaults are a group angle of π/6 and a deviation of 6.
            /// </summary>
            double mMinGroupAngle = Math.PI / 6, mMinExtrusiveDeviation = 6;
            public double MinGroupAngle { get { return mMinGroupAngle; } set { mMinGroupAngle = value; } }
            /// <summary>The largest ratio of consecutive segment lengths still fitted as one arc (CurveUtilities.ApproximateCurve; 6 as in LegacyGeometryOptions).</summary>
            public double MinExtrusiveDeviation { get { return mMinExtrusiveDeviation; } set { mMinExtrusiveDeviation = value; } }
            /// <summary>
            /// The two extrusion settings are copied only when the source is also ExtrusionOptions.
            /// </summary>
            public ExtrusionOptions(GeometryOptions options) : base(options)
            {
                if (options is ExtrusionOptions extrusionOptions)
                {
                    mMinGroupAngle = extrusionOptions.mMinGroupAngle;
                    mMinExtrusiveDeviation = extrusionOptions.mMinExtrusiveDeviation;
                }
            }
            internal override GeometryOptions Clone() { return new ExtrusionOptions(this); }
        }
        public class GeometryOptimizeOptions : GeometryOptions
        {
            /// <summary>
            /// When false, OptimizeGeometry returns null for faceted items.
            /// </summary>
            bool mOptimizeFaceted = false;
            public bool OptimizeFaceted { get { return mOptimizeFaceted; } set { mOptimizeFaceted = value; } }
            internal bool copyFlag = false;
            public GeometryOptimizeOptions(DatabaseIfc db) : base(db.Tolerance, db.Tolerance, db.ToleranceAngleRadians) { }
            public GeometryOptimizeOptions(double deviationTolerance, double tolerance, double angTol) : base(deviationTolerance, tolerance, angTol) { }
            /// <summary>
            /// Copies OptimizeFaceted and copyFlag. The GeometryOptions overload below keeps their
            /// defaults.
            /// </summary>
            public GeometryOptimizeOptions(GeometryOptimizeOptions options) : base(options)
            {
                OptimizeFaceted = options.OptimizeFaceted; copyFlag = options.copyFlag;
            }
            public GeometryOptimizeOptions(GeometryOptions options) : base(options) { }
            internal override GeometryOptions Clone() { return new GeometryOptimizeOptions(this); }
        }
        /// <summary>
        /// Base settings shared by all option types. Defaults are a deviation tolerance of 0.1 and
        /// a model tolerance of 1e-6. NaN marks TargetExtrusionDepth and MaxArcRadius as unset.
        /// </summary>
        public abstract class GeometryOptions
        {
            double mDeviationTolerance = 0.1, mShortLineLength = 0, mTolerance = 1e-6, mAngleTolerance = 0.0017453292519943296;
            double mTargetExtrusionDepth = double.NaN, mMeshUnweldAngleRadians = 0.3839724354387525, mMaxArcRadius = double.NaN;
            bool mExtrusionFaceBased = false;
            protected bool mPermanentChange = false;
            IfcProfileDef mNominatedProfile = null;
            int mMaxFacesFacetedAsBrep = 0, mSplitKinkyMaximumFaceCount = 100;
            bool mGenerateAdvancedBreps = false, mForceVertical = false, mTryToImproveAdvancedBreps = false;
            internal Guid id = Guid.Empty;
            bool mApplyLayering = true;

            internal abstract GeometryOptions Clone();
            internal bool ApplyLayering { get { return mApplyLayering; } set { mApplyLayering = value; } }
            public double DeviationTolerance { get { return mDeviationTolerance; } set { mDeviationTolerance = value; } }
            public double AngleTolerance { get { return mAngleTolerance; } set { mAngleTolerance = value; } }
            public double ShortLineLength { get { return mShortLineLength; } set { mShortLineLength = value; } }
            public double Tolerance { get { return mTolerance; } set { mTolerance = value; } }
            public double TargetExtrusionDepth { get { return mTargetExtrusionDepth; } set { mTargetExtrusionDepth = value; } }
            public double MaxArcRadius { get { return mMaxArcRadius; } set { mMaxArcRadius = value; } }
            public bool ExtrusionFaceBased { get { return mExtrusionFaceBased; } set { mExtrusionFaceBased = value; } }
            /// <summary>
            /// Setting a non-null nominated profile turns ExtrusionFaceBased off. Setting null
            /// leaves that flag alone.
            /// </summary>
            public IfcProfileDef NominatedProfile
            {
                get { return mNominatedProfile; }
                set
                {
                    if (value != null)
                        mExtrusionFaceBased = false;
                    mNominatedProfile = value;
                }
            }
            public int MaxFacesFacetedAsBrep { get { return mMaxFacesFacetedAsBrep; } set { mMaxFacesFacetedAsBrep = value; } }
            public double MeshUnweldAngleRadians { get { return mMeshUnweldAngleRadians; } set { mMeshUnweldAngleRadians = value; } }
            public bool GenerateAdvancedBreps { get { return mGenerateAdvancedBreps; } set { mGenerateAdvancedBreps = value; } }
            public bool ForceVertical { get { return mForceVertical; } set { mForceVertical = value; } }
            public bool TryToImproveAdvancedBreps { get { return mTryToImproveAdvancedBreps; } set { mTryToImproveAdvancedBreps = value; } }
            public int SplitKinkyMaximumFaceCount { get { return mSplitKinkyMaximumFaceCount; } set { mSplitKinkyMaximumFaceCount = value; } }

            protected GeometryOptions() { }
            /// <summary>
            /// ShortLineLength starts equal to the deviation tolerance. The parameterless
            /// constructor leaves it at 0.
            /// </summary>
            protected GeometryOptions(double deviationTolerance, double tolerance, double angTolerance)
            {
                mDeviationTolerance = deviationTolerance;
                mTolerance = tolerance;
                mShortLineLength = deviationTolerance;
                mAngleTolerance = angTolerance;
            }
            /// <summary>
            /// Copies the shared settings. id and ApplyLayering are not copied and keep their
            /// defaults in the copy.
            /// </summary>
            protected GeometryOptions(GeometryOptions options)
            {
                mTolerance = options.mTolerance;
                mDeviationTolerance = options.mDeviationTolerance;
                mAngleTolerance = options.mAngleTolerance;
                mShortLineLength = options.mShortLineLength;
                mExtrusionFaceBased = options.mExtrusionFaceBased;
                mPermanentChange = options.mPermanentChange;
                mTargetExtrusionDepth = options.mTargetExtrusionDepth;
                mNominatedProfile = options.mNominatedProfile;
                mGenerateAdvancedBreps = options.mGenerateAdvancedBreps;
                mForceVertical = options.mForceVertical;
                mMeshUnweldAngleRadians = options.mMeshUnweldAngleRadians;
                MaxArcRadius = options.MaxArcRadius;
                SplitKinkyMaximumFaceCount = options.SplitKinkyMaximumFaceCount;
                mMaxFacesFacetedAsBrep = options.mMaxFacesFacetedAsBrep;
                mTryToImproveAdvancedBreps = options.mTryToImproveAdvancedBreps;
            }
            public override string ToString()
            {
                // Serializes the options with Json.NET on a single line.
                return JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.None);
            }
        }
        /// <summary>
        /// Handling the translation from IFC -> Rhino Geometry
        /// </summary>
        public class GeometryGenerateOptions : GeometryOptions
        {
            /// <summary>
            /// Precise defaults to true. The other generation switches default to false, and there
            /// is no style cache.
            /// </summary>
            bool mConnectedFaceSetsAsMesh = false;
            bool mFixAndImproveGeometry = false;
            IfcStyledItem.StyleCache mStyleSource = null;
            bool mIgnoreUnsuccessfulBooleanDifference = false;
            internal IfcStyledItem.StyleCache StyleSource { get { return mStyleSource; } set { mStyleSource = value; } }
            public bool ConnectedFaceSetsAsMesh { get { return mConnectedFaceSetsAsMesh; } set { mConnectedFaceSetsAsMesh = value; } }
            bool mPrecise = true;
            public bool Precise { get { return mPrecise; } set { mPrecise = value; } }
            public bool FixAndImproveGeometry { get { return mFixAndImproveGeometry; } set { mFixAndImproveGeometry = value; } }
            public bool IgnoreUnsuccessfulBooleanDifference { get { return mIgnoreUnsuccessfulBooleanDifference; } set { mIgnoreUnsuccessfulBooleanDifference = value; } }
            public GeometryGenerateOptions(DatabaseIfc db) : base(db.Tolerance, db.Tolerance, db.ToleranceAngleRadians) { }
            public GeometryGenerateOptions(double deviationTolerance, double tolerance, double angTol) : base(deviationTolerance, tolerance, angTol) { }
            /// <summary>
            /// Precise is set from the argument. Generation-specific switches keep their defaults
            /// even when options is a GeometryGenerateOptions.
            /// </summary>
            public GeometryGenerateOptions(GeometryOptions options, bool precise) : base(options) { Precise = precise; }
            /// <summary>
            /// Copies every generation switch, including the reference to the shared style cache.
            /// </summary>
            public GeometryGenerateOptions(GeometryGenerateOptions options) : base(options) 
            { 
                mConnectedFaceSetsAsMesh = options.mConnectedFaceSetsAsMesh;
                mPrecise = options.mPrecise; 
                mFixAndImproveGeometry = options.mFixAndImproveGeometry; StyleSource = options.StyleSource; IgnoreUnsuccessfulBooleanDifference = options.IgnoreUnsuccessfulBooleanDifference;
            }
            internal override GeometryOptions Clone() { return new GeometryGenerateOptions(this); }
        }
        /// <summary>
        /// Settings for processing Rhino Geometry -> IFC
        /// </summary>
        public class GeometryToIfcOptions : GeometryOptions
        {
            MeshingParameters mMeshingParameters;
            public MeshingParameters MeshingParameters { get { return mMeshingParameters; } set { mMeshingParameters = value; } }
            /// <summary>
            /// Voiding and extrusion detection, swept solids, mesh optimization and both
            /// triangulation switches default on. Merging coplanar faces defaults off. A NaN edge
            /// length means no target.
            /// </summary>
            bool mDetectVoidingFeatures = true, mDetectExtrusions = true, mGenerateSweptSolids = true, mMergeMeshCoPlanarFaces = false, mOptimizeMesh = true,
                mTriangulateNonPlanarQuads = true, mTriangulateAllFaces = true;
            double mMeshTargetEdgeLength = double.NaN;
            public bool DetectVoidingFeatures { get { return mDetectVoidingFeatures; } set { mDetectVoidingFeatures = value; } }
            public bool DetectExtrusions { get { return mDetectExtrusions; } set { mDetectExtrusions = value; } }
            public bool GenerateSweptSolids { get { return mGenerateSweptSolids; } set { mGenerateSweptSolids = value; } }
            public bool MergeMeshCoPlanarFaces { get { return mMergeMeshCoPlanarFaces; } set { mMergeMeshCoPlanarFaces = value; } }
            public bool OptimizeMesh { get { return mOptimizeMesh; } set { mOptimizeMesh = value; } }
            public bool TriangulateNonPlanarQuads { get { return mTriangulateNonPlanarQuads; } set { mTriangulateNonPlanarQuads = value; } }
            public bool TriangulateAllFaces { get { return mTriangulateAllFaces; } set { mTriangulateAllFaces = value; } }
            public double MeshTargetEdgeLength { get { return mMeshTargetEdgeLength; } set { mMeshTargetEdgeLength = value; } }
            bool mExportCurves = false, mExportText = false, mIsReferenceModelView = false, mDetectToleranceBasedOnEdgeLength = false;
            public bool ExportCurves { get { return mExportCurves; } set { mExportCurves = value; } }
            public bool ExportText { get { return mExportText; } set { mExportText = value; } }
            public bool IsReferenceModelView { get { return mIsReferenceModelView; } set { mIsReferenceModelView = value; } }
            public bool DetectToleranceBasedOnEdgeLength { get { return mDetectToleranceBasedOnEdgeLength; } set { mDetectToleranceBasedOnEdgeLength = value; } }
            internal GeometryToIfcOptions() : base() { }
            public GeometryToIfcOptions(double deviationTolerance, double tolerance, double angTolerance, ModelView modelView)
                : base(deviationTolerance, tolerance, angTolerance) 
            { 
                ApplyModelView(modelView);
            }
            /// <summary>
            /// A null database falls back to 1e-6, the fixed angle tolerance and
            /// ModelView.Ifc4X3NotAssigned.
            /// </summary>
            public GeometryToIfcOptions(double deviationTolerance, DatabaseIfc db) 
            : this(deviationTolerance, db == null ? 1e-6 : db.Tolerance, 
                  db == null ? 0.0017453292519943296 : db.ToleranceAngleRadians, db == null ? ModelView.Ifc4X3NotAssigned : db.ModelView) { }
            /// <summary>
            /// With a null database the model view is not applied, so the advanced brep and
            /// reference flags keep their defaults.
            /// </summary>
            public GeometryToIfcOptions(double deviationTolerance, MeshingParameters meshingParameters, DatabaseIfc db)
                : base(deviationTolerance, db == null ? 1e-6 : db.Tolerance, db == null ? 0.0017453292519943296 : db.ToleranceAngleRadians) 
            { 
                MeshingParameters = meshingParameters;
                if(db!=null)
                    ApplyModelView(db.ModelView);
            }
            public GeometryToIfcOptions(GeometryToIfcOptions options) : base(options) 
            { 
                MeshingParameters = options.MeshingParameters;
                DetectVoidingFeatures = options.DetectVoidingFeatures;
                DetectExtrusions = options.DetectExtrusions;
                GenerateSweptSolids = options.GenerateSweptSolids;
                MergeMeshCoPlanarFaces = options.MergeMeshCoPlanarFaces;
                OptimizeMesh = options.OptimizeMesh;
                TriangulateNonPlanarQuads = options.TriangulateNonPlanarQuads;
                TriangulateAllFaces = options.TriangulateAllFaces;
                MeshTargetEdgeLength = options.MeshTargetEdgeLength;
                ExportCurves = options.ExportCurves;
                ExportText = options.ExportText;
                IsReferenceModelView = options.IsReferenceModelView;
                DetectToleranceBasedOnEdgeLength = options.DetectToleranceBasedOnEdgeLength;
            }
            /// <summary>
            /// Advanced breps are generated only for Ifc4DesignTransfer, and IsReferenceModelView
            /// is true only for Ifc4Reference. Each call overwrites both flags.
            /// </summary>
            internal void ApplyModelView(ModelView m)
            {
                GenerateAdvancedBreps = m == ModelView.Ifc4DesignTransfer;
                IsReferenceModelView = m == ModelView.Ifc4Reference; 
            }
            internal override GeometryOptions Clone() { return new GeometryToIfcOptions(this); }
        }

        internal class LegacyGeometryOptions : GeometryOptions
        {
            internal bool flagO, flagP;
            internal double profileTolerance = 0.01;
            internal double angleDegrees = 6;
            /// <summary>
            /// The four legacy fields come across only when the source is also
            /// LegacyGeometryOptions.
            /// </summary>
            internal LegacyGeometryOptions(GeometryOptions options) : base(options)
            {
                if(options is LegacyGeometryOptions lgo)
                {
                    flagO = lgo.flagO;
                    flagP = lgo.flagP;
                    profileTolerance = lgo.profileTolerance;
                    angleDegrees = lgo.angleDegrees;
                }
            }
            /// <summary>
            /// Built on the parameterless base, so ShortLineLength stays 0 instead of following the
            /// deviation tolerance. vd becomes profileTolerance.
            /// </summary>
            internal LegacyGeometryOptions(double tolerance, double tolAng, double deviationTolerance, double vd) : base()
            {
                Tolerance = tolerance;
                AngleTolerance = tolAng;
                DeviationTolerance = deviationTolerance;
                profileTolerance = vd;
            }
            internal override GeometryOptions Clone()  {  return new LegacyGeometryOptions(this);  }
        }
        /// <summary>
        /// Applies one transform to IFC points and point lists in place. Each is recorded by
        /// StepId, so a point or list reached through several items moves once per transformer.
        /// </summary>
        internal class PointTransformer
        {
            Dictionary<int, IfcCartesianPoint> icpDict = new Dictionary<int, IfcCartesianPoint>();
            Dictionary<int, IfcCartesianPointList> icplDict = new Dictionary<int, IfcCartesianPointList>();
            internal Transform transform = Transform.Identity;
            internal PointTransformer(Transform t)
            {
                transform = t;
            }
            /// <summary>
            /// A StepId already recorded returns at once, leaving the point as it is.
            /// </summary>
            internal void TransformPoint(IfcCartesianPoint icp)
            {
                if (icpDict.ContainsKey(icp.StepId))
                    return;
                Point3d pt = icp.Location;
                pt.Transform(transform);
                icp.Location = pt;
                icpDict[icp.StepId] = icp;
            }
            /// <summary>
            /// 3D and 2D lists share one record keyed by StepId. New coordinates are built first,
            /// and then the list's contents are replaced.
            /// </summary>
            internal void TransformPointList(IfcCartesianPointList3D icpl)
            {
                if (icplDict.ContainsKey(icpl.StepId))
                    return;
                List<Tuple<double, double, double>> newCoordList = new List<Tuple<double, double, double>>();
                foreach (Point3d pIn in icpl.Points())
                {
                    Point3d point = pIn; point.Transform(transform);
                    newCoordList.Add(new Tuple<double, double, double>(point.X, point.Y, point.Z));
                }
                icplDict[icpl.StepId] = icpl;
                icpl.CoordList.Clear(); icpl.CoordList.AddRange(newCoordList);
            }
            internal void TransformPointList(IfcCartesianPointList2D icpl)
            {
                if (icplDict.ContainsKey(icpl.StepId))
                    return;
                List<Tuple<double, double>> newCoordList = new List<Tuple<double, double>>();
                foreach (Tuple<double,double> cd in icpl.CoordList)
                {
                    // 2D coordinates are lifted to z = 0, transformed, and the resulting Z is
                    // dropped. For example, (1, 0) under a 90° turn about Z becomes (0, 1).
                    Point3d point = new Point3d(cd.Item1, cd.Item2, 0); point.Transform(transform);
                    newCoordList.Add(new Tuple<double, double>(point.X, point.Y));
                }
                icplDict[icpl.StepId] = icpl;
                icpl.CoordList.Clear(); icpl.CoordList.AddRange(newCoordList);
            }
        }
    }
}
