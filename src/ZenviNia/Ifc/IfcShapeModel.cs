/*
 * Abstract base for shape representations that hold a list of representation items and turn them
 * into Rhino geometry, meshes and bounding boxes. Other methods read those items: they set the
 * representation type string from an item's class, wrap a single item in a new representation, and
 * find a swept profile or guiding curve by recursing through boolean results and mapped items.
 * Optimize rewrites the shared Items list once per instance, guarded by a flag, and may reset the
 * representation type.
 */
using Newtonsoft.Json.Linq;
using Rhino;
using System;
using System.Collections.Generic;
using System.Linq;
namespace ZenviNia.Ifc
{
    [Serializable]
    public abstract partial class IfcShapeModel : IfcRepresentation<IfcRepresentationItem>
    {
        /// <summary>
        /// Copied by the duplicating constructor and written to JSON only when it is non-null.
        /// </summary>
        internal IfcShapeAspect mOfShapeAspect = null;
        /// <summary>
        /// Set at the start of Optimize, even when there are no items, so later calls return at
        /// once.
        /// </summary>
        private bool mOptimized;

        #region Properties
        public IfcShapeAspect OfShapeAspect { get { return mOfShapeAspect; } set { mOfShapeAspect = value; } }
        #endregion

        #region Constructors/Destructors
        protected IfcShapeModel() : base() { }
        /// <summary>
        /// The context comes from the item's own model factory: its Body subcontext.
        /// </summary>
        protected IfcShapeModel(IfcRepresentationItem item) : base(item.ModelContext.Factory.SubContext(IfcGeometricRepresentationSubContext.SubContextIdentifier.Body), item) { }
        protected IfcShapeModel(IfcGeometricRepresentationContext context, IfcRepresentationItem item) : base(context, item) { }
        protected IfcShapeModel(IfcGeometricRepresentationContext context, IEnumerable<IfcRepresentationItem> reps) : base(context, reps) { }
        /// <summary>
        /// The shape aspect is duplicated through the target database's factory, so the copy points
        /// at an aspect in db.
        /// </summary>
        protected IfcShapeModel(DatabaseIfc db, IfcShapeModel m, DuplicateOptions options) : base(db, m, options)
        {
            if (m.OfShapeAspect != null)
                OfShapeAspect = db.Factory.Duplicate(m.mOfShapeAspect);
        }
        #endregion
        /// <summary>
        /// Gives a profile only when there is exactly one item; boolean results and mapped items
        /// recurse into their own profile lookup, and any other count or item type gives null.
        /// </summary>
        internal IfcProfileDef GetSweptAreaProfile()
        {
            switch (Items.Count)
            {
                case 0:
                    return null;
                case 1:
                    IfcRepresentationItem item = Items.First();
                    switch (item)
                    {
                        case IfcSweptAreaSolid sweptAreaSolid: return sweptAreaSolid.SweptArea;
                        case IfcBooleanResult booleanResult: return booleanResult.GetSweptAreaProfile();
                        case IfcMappedItem mapped: return mapped.MappingSource.MappedRepresentation.GetSweptAreaProfile();
                    }
                    break;
            }
            return null;
        }
        protected override void setJSON(JObject obj, BaseClassIfc host, BaseClassIfc.SetJsonOptions options)
        {
            base.setJSON(obj, host, options);
            if (mOfShapeAspect != null)
                obj["OfShapeAspect"] = mOfShapeAspect.getJson(this, options);
        }
        #region Static Functions
        /// <summary>
        /// The first matching case wins, so a type that matches two cases gets the earlier one's
        /// string. Unmatched items return false and leave RepresentationType unchanged.
        /// </summary>
        internal bool SetRepresentationType(IfcRepresentationItem a)
        {
            switch(a)
            {
                case IfcSolidModel solidModel: RepresentationType = "Brep"; return true;
                case IfcBooleanResult booleanResult:
                case IfcCsgPrimitive3D cSGPrimitive3d: RepresentationType = "CSG"; return true;
                case IfcSectionedSpine sectionedSpine: RepresentationType = "SectionedSpine"; return true;
                case IfcFaceBasedSurfaceModel faceBasedSurfaceModel:
                case IfcShellBasedSurfaceModel shellBasedSurfaceModel: RepresentationType = "SurfaceModel"; return true;
                case IfcTessellatedItem tesellated: RepresentationType = "Tessellation"; return true;
                case IfcSurface surface: RepresentationType = "AdvancedSurface"; return true;
                case IfcCurve curve: RepresentationType = "Curve2D"; return true;
                case IfcTextLiteral text: RepresentationType = "Text"; return true;
                case IfcMappedItem mapped: RepresentationType = "MappedRepresentation"; return true;
            }
            return false;
        }
        /// <summary>
        /// A shell is checked before the general geometric item case and is wrapped in a
        /// shell-based surface model. For a shell, b receives that surface model's StepId; for the
        /// other cases it receives the new representation's StepId. Other items add nothing and
        /// give null.
        /// </summary>
        internal static IfcShapeModel CreateRepresentation(IfcRepresentationItem a, List<int> b)
        {
            switch(a)
            {
                case IfcShell shell: IfcShellBasedSurfaceModel sbsm = new IfcShellBasedSurfaceModel(shell); b.Add(sbsm.StepId); return new IfcShapeRepresentation(sbsm);
                case IfcMappedItem mapped: IfcShapeRepresentation mappedShape = new IfcShapeRepresentation(mapped); b.Add(mappedShape.StepId); return mappedShape;
                case IfcGeometricRepresentationItem rep: IfcShapeRepresentation shape = IfcShapeRepresentation.GetRepresentation(rep); b.Add(shape.StepId); return shape;
            }
            return null;
        }
        #endregion
        /// <summary>
        /// Unregisters this representation from its geometric context's list before the base
        /// disposal runs.
        /// </summary>
        protected override bool DisposeWorker(bool children)
        {
            if (ContextOfItems is IfcGeometricRepresentationContext mGeometricContext)
                mGeometricContext.mRepresentationsInContext.Remove(this);
            return base.DisposeWorker(children);
        }
        internal virtual void Optimize(IfcRepresentationItem.GeometryOptimizeOptions h)
        {
            if (mOptimized)
                return;
            mOptimized = true;
            List<IfcRepresentationItem> allOptimizeds = new List<IfcRepresentationItem>();
            List<IfcRepresentationItem> current = Items.ToList();
            if (current.Count == 0)
                return;
            // Holds the first original item's class name; it is cleared as soon as any replacement
            // item has a different name, compared case-insensitively.
            string typeName = current[0].StepClassName;
            foreach (IfcRepresentationItem item in current)
            {
                // A null or empty result leaves the item as it is.
                List<IfcRepresentationItem> optimized = item.OptimizeGeometry(h);
                if (optimized != null && optimized.Count > 0)
                {
                    if (!string.IsNullOrEmpty(typeName))
                    {
                        foreach (IfcRepresentationItem subItem in optimized)
                        {
                            if (string.Compare(typeName, subItem.StepClassName, true) != 0) typeName = "";
                        }
                    }
                    allOptimizeds.AddRange(optimized);
                    // The loop runs over the snapshot in current, so Items can change inside it.
                    // Replacements are appended, so optimized items move to the end of the list.
                    Items.Remove(item);
                    Items.AddRange(optimized);
                }
            }
            // Example: if the first item was swept and its replacements are tessellated, typeName
            // is now empty and the type is taken from the first replacement item.
            if (string.IsNullOrEmpty(typeName))
                SetRepresentationType(allOptimizeds[0]);
            // A new snapshot, so that removing empty face sets does not change the collection
            // being enumerated.
            current = Items.ToList();
            #region Postwork
            foreach (IfcRepresentationItem ii in current)
            {
                // Polygonal face sets left with no faces after optimizing are dropped.
                if (ii is IfcPolygonalFaceSet fs)
                {
                    if (fs.Faces.Count == 0)
                        this.Items.Remove(ii);
                }
            }
            #endregion
        }
        /// <summary>
        /// Starts from an empty box and unions only valid item boxes, so with no items, or none
        /// valid, the result stays Empty.
        /// </summary>
        internal Rhino.Geometry.BoundingBox ComputeBoundingBox(bool exact, double angleTol) { Rhino.Geometry.BoundingBox bb = Rhino.Geometry.BoundingBox.Empty; foreach (IfcRepresentationItem rep in Items) { Rhino.Geometry.BoundingBox b2 = rep.GetBoundingBox(false, angleTol); if (b2.IsValid) bb.Union(b2); } return bb; }

        /// <summary>
        /// Items rejected by StyleSource are skipped. Mapped items and geometric sets collect
        /// recursively, with a cycle counter reset to 0 for each item. Face-based surface models
        /// appear only when ConnectedFaceSetsAsMesh is set. With that flag, a faceted brep is
        /// meshed, and if its mesh is null it falls back to CollectGeometry.
        /// </summary>
        internal List<Rhino.Geometry.GeometryBase> GenerateGeometry(IfcRepresentationItem.GeometryGenerateOptions h) { List<Rhino.Geometry.GeometryBase> geos = new List<Rhino.Geometry.GeometryBase>(); foreach (IfcRepresentationItem item in Items) { if (item != null) { if (h.StyleSource != null && !h.StyleSource.IsStyled(item)) continue; int cycles = 0; if (item is IfcMappedItem ifcMappedItem) { List<Rhino.Geometry.GeometryBase> geoList = ifcMappedItem.CollectGeometry(h, ref cycles); if (geoList != null && geoList.Count > 0) geos.AddRange(geoList); } else if (item is IfcGeometricSet ifcGeSet) { geos.AddRange(ifcGeSet.CollectGeometry(h, ref cycles)); } else if (item is IfcFaceBasedSurfaceModel ifcFbsm) { if (h.ConnectedFaceSetsAsMesh == false) continue; Rhino.Geometry.Mesh m = ifcFbsm.CreateMesh(h); if (m != null) geos.Add(m); } else { if (h.ConnectedFaceSetsAsMesh) { if (item is IfcFacetedBrep ifcFb) { Rhino.Geometry.Mesh m = ifcFb.CreateMesh(h); if (m != null) { geos.Add(m); continue; } } } List<Rhino.Geometry.GeometryBase> geoList = item.CollectGeometry(h, ref cycles); if (geoList != null) { if (geoList.Count > 0) geos.AddRange(geoList); } } } }return geos; }
        /// <summary>
        /// Null items and items whose mesh is null are skipped, so the list can be shorter than
        /// Items.
        /// </summary>
        internal List<Rhino.Geometry.Mesh> GenerateMeshes(Rhino.Geometry.MeshingParameters a) { List<Rhino.Geometry.Mesh> ms = new List<Rhino.Geometry.Mesh>(); foreach (IfcRepresentationItem i in Items) { if (i != null) { Rhino.Geometry.Mesh m = i.ToMesh(a); if (m != null) ms.Add(m); } }return ms; }
        /// <summary>
        /// Same filtering as GenerateMeshes, but each mesh comes from CreateMesh with the generate
        /// options.
        /// </summary>
        internal List<Rhino.Geometry.Mesh> GenerateMeshesWithOptions(IfcRepresentationItem.GeometryGenerateOptions a) { List<Rhino.Geometry.Mesh> ms = new List<Rhino.Geometry.Mesh>(); foreach (IfcRepresentationItem i in Items) { if (i != null) { Rhino.Geometry.Mesh m = i.CreateMesh(a); if (m != null) ms.Add(m); } } return ms; }

        /// <summary>
        /// Only styled items write to attrs, so later styled items overwrite what earlier ones set.
        /// </summary>
        internal void ApplyStyles(Rhino.DocObjects.ObjectAttributes attrs) { foreach (IfcRepresentationItem i in Items) { if (i is IfcStyledItem styled) styled.SetAtts(attrs); } }

        /// <summary>
        /// Scans direct items first. A later curve overwrites an earlier one, and a curve set
        /// counts only if it has one element. A swept disk returns its directrix at once. Swept and
        /// boolean solids fill sas and sweptPlane through ref. Mapped items are tried only when
        /// neither a curve nor a solid was found. Each one recurses with transform times its
        /// mapping target transform, and the search stops at the first one that yields either.
        /// </summary>
        internal IfcBoundedCurve GetCurve(ref Rhino.Geometry.Plane sweptPlane, ref IfcSweptAreaSolid sas, List<IfcBooleanOperand> clippings, Rhino.Geometry.Transform transform, double tol) { IfcBoundedCurve c = null;List<IfcMappedItem> mappeds = new List<IfcMappedItem>();foreach (IfcRepresentationItem i in Items) { if(i is IfcBoundedCurve curve) { c = curve; continue; } else if (i is IfcGeometricCurveSet icgs) { if (icgs.Elements.Count != 1) continue; c = icgs.Elements.First() as IfcBoundedCurve; continue; } else if (i is IfcSweptAreaSolid areaSolid) { sas = areaSolid; sweptPlane = areaSolid.GetTransformedPlane(transform, tol); continue; } else if (i is IfcSweptDiskSolid diskSolid) { return diskSolid.Directrix as IfcBoundedCurve; } else if (i is IfcBooleanResult form) { sas = form.childSweptAreaSolid(clippings); if (sas != null) sweptPlane = sas.GetTransformedPlane(transform, tol); } else if (i is IfcMappedItem mItem) mappeds.Add(mItem); } if (sas == null && c == null) { foreach (IfcMappedItem mapped in mappeds) { if (mapped.MappingSource.MappedRepresentation is IfcShapeRepresentation sr) { c = sr.GetCurve(ref sweptPlane, ref sas, clippings, transform * mapped.MappingTarget.Transform(), tol); if (c != null || sas != null) return c; } } } return c; }
    }
}
