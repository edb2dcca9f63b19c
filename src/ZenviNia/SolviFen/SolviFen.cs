/*
 * Shared geometry and layer helpers for a Rhino document. Static fields hold a model-to-metre
 * scale factor, its inverse and matching scale transforms; setScales fills them in, and they stay
 * at 1 or identity until it is called. The brep helpers turn breps into naked-border curves or a
 * single merged mesh, and build lofts and one-rail sweeps that return null when Rhino gives no
 * result. The layer helpers find or create child layers by case-insensitive name, recolour nested
 * sublayers by their position in sorted order, and test whether two objects' layers lie in one
 * layer tree. findLayer hands creation to CreateLayer, which goes through updateLayer and
 * setLayerProperties.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;


using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;


namespace ZenviNia.SolviFen
{
    public static class SolviFen
    {
        /// <summary>
        /// The fields below change together in setScales. mXformFromCAD scales by mScaleFromCAD
        /// about the world origin, and mXformToCAD scales by its inverse.
        /// </summary>
        public static Transform mUnitXform = Transform.Identity;
        public static Transform mXformFromCAD = Transform.Identity;
        public static Transform mXformToCAD = Transform.Identity;
        public static double mScaleToCAD = 1;
        public static double mScaleFromCAD = 1;

        /// <summary>
        /// Maps the active document's model units to Units.Length. Millimetres, centimetres, inches
        /// and feet map directly; every other unit system, and a missing document, falls back to
        /// metres.
        /// </summary>
        public static Units.Length ActiveUnits
        {
            get
            {
                RhinoDoc doc = RhinoDoc.ActiveDoc;
                if (doc != null)
                {
                    switch (doc.ModelUnitSystem)
                    {
                        case UnitSystem.Millimeters:
                            return Units.Length.mm;
                        case UnitSystem.Centimeters:
                            return Units.Length.cm;
                        case UnitSystem.Inches:
                            return Units.Length.inch;
                        case UnitSystem.Feet:
                            return Units.Length.ft;
                    }
                }
                return Units.Length.m;
            }
        }
        public static bool setScales(RhinoDoc doc)
        {
            if (doc == null)
                return false;
            return setScales(doc.ModelUnitSystem);
        }
        /// <summary>
        /// dToCAD is the length in metres of one model unit, so millimetres give 0.001 and set
        /// mScaleFromCAD = 0.001 and mScaleToCAD = 1000. Custom units are taken as 1. If the unit
        /// conversion throws, the fields are left as they were and false is returned.
        /// </summary>
        public static bool setScales(UnitSystem unitSystem)
        {
            try
            {
                double dToCAD = .001;
                switch (unitSystem)
                {
                    case UnitSystem.CustomUnits:
                        dToCAD = 1;
                        break;
                    default:
                        dToCAD = RhinoMath.UnitScale(unitSystem, UnitSystem.Meters);
                        break;
                }
                mScaleFromCAD = dToCAD;
                mScaleToCAD = 1 / dToCAD;
                mXformFromCAD = Transform.Scale(Point3d.Origin, mScaleFromCAD);
                mXformToCAD = Transform.Scale(Point3d.Origin, mScaleToCAD);
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        internal static double GetScaleFromCAD()
        {
            return mScaleFromCAD;
        }
        static SolviFen()
        {
            // A uniform scale of 1 about WorldXY, which leaves geometry unchanged.
            mUnitXform = Transform.Scale(Plane.WorldXY, 1, 1, 1);

        }
        /// <summary>
        /// Returns the naked edges of the brep joined into curves, with one chosen curve placed
        /// first. Edges with a single trim belong to only one face.
        /// </summary>
        public static List<Curve> duplicateBrepBorders(Brep brep)
        {
            List<Curve> borderCurves = new List<Curve>();
            for (int i = 0; i < brep.Edges.Count; i++)
            {
                BrepEdge edge = brep.Edges[i];
                if (edge.TrimCount == 1)//edge is on boundry of brep
                    borderCurves.Add(edge.DuplicateCurve());
            }
            // Joins the single-trim edges at the document tolerance, floored at 1e-5 so a zero or
            // tiny tolerance still lets touching ends join. Needs an active document; a closed
            // brep with no naked edges has no borders and gives an empty list.
            double tol = Math.Max(.00001, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance);
            Curve[] curves = Curve.JoinCurves(borderCurves, tol);
            if (curves.Length == 0)
                return new List<Curve>();
            // The first joined curve is the starting candidate. A later curve replaces it only
            // when its score is strictly greater, so on a tie the earlier curve is kept.
            BoundingBox bb = curves[0].GetBoundingBox(false);
            int indexOutline = 0;
            int lastIndex = curves.GetUpperBound(0);
            double maxDistance = bb.Max.DistanceTo(bb.Min);
            for (int i = 1; i <= lastIndex; i++)
            {
                BoundingBox bb2 = curves[i].GetBoundingBox(false);
                double distance = bb2.Max.DistanceTo(bb.Min);
                if (distance > maxDistance)
                {
                    maxDistance = distance;
                    indexOutline = i;
                }
            }
            // The curve at indexOutline goes first, and the remaining curves follow in the order
            // JoinCurves returned them.
            List<Curve> sorted = new List<Curve>();
            sorted.Add(curves[indexOutline]);
            for (int i = 0; i <= lastIndex; i++)
            {
                if (i != indexOutline)
                    sorted.Add(curves[i]);
            }
            return sorted;
        }
        /// <summary>
        /// Starts from the Minimal preset and applies a grid-refined setup: a 20 degree grid angle
        /// converted to radians, grid counts from 16 to 400, and zero relative, minimum and
        /// maximum-edge limits.
        /// </summary>
        public static MeshingParameters MeshingParameters
        {
            get
            {
                MeshingParameters meshingParameters = MeshingParameters.Minimal;
                meshingParameters.JaggedSeams = false;
                meshingParameters.SimplePlanes = true;
                meshingParameters.RefineGrid = true;
                meshingParameters.GridAspectRatio = 5;
                meshingParameters.GridMinCount = 16;
                meshingParameters.GridMaxCount = 400;
                meshingParameters.GridAngle = 20.0 * Math.PI / 180.0;
                meshingParameters.MinimumTolerance = 0;
                meshingParameters.RelativeTolerance = 0;
                meshingParameters.ComputeCurvature = false;
                meshingParameters.GridAmplification = 1;
                meshingParameters.MaximumEdgeLength = 0;
                return meshingParameters;
            }
        }
        public static Mesh BrepToMesh(Brep b, MeshingParameters meshingParameters)
        {
            // Raises a minimum edge length that is below the tolerance to five times the
            // tolerance. For example, tolerance 0.01 and minimum edge 0 give 0.05. The caller's
            // MeshingParameters object is changed in place.
            if (meshingParameters.MinimumEdgeLength < meshingParameters.Tolerance)
                meshingParameters.MinimumEdgeLength = 5.0 * meshingParameters.Tolerance;
            Mesh[] meshArray = Rhino.Geometry.Mesh.CreateFromBrep(b, meshingParameters);
            if (meshArray == null || meshArray.Length == 0)
                return null;
            int len = meshArray.GetUpperBound(0) + 1;
            // The face meshes are appended into the first array element, and that element is what
            // gets returned.
            Mesh myMesh = meshArray[0];
            for (int i = 1; i < len; i++)
                myMesh.Append(meshArray[i]);
            return myMesh;
        }
        /// <summary>
        /// Meshes with fixed parameters where only the grid aspect ratio and minimum edge length
        /// come from the caller. Tolerance, grid counts and grid angle are all zero, and there is
        /// no refinement.
        /// </summary>
        public static Mesh BrepToMesh(Brep b, double ratio, double minEdgeLen)
        {
            MeshingParameters mp = MeshingParameters.Minimal;
            mp.ComputeCurvature = false;
            mp.GridAngle = 0;
            mp.GridAmplification = 1;
            mp.GridAspectRatio = ratio;
            mp.GridMaxCount = 0;
            mp.GridMinCount = 0;
            mp.JaggedSeams = false;
            mp.MaximumEdgeLength = 0;
            mp.MinimumEdgeLength = minEdgeLen;
            mp.MinimumTolerance = 0;
            mp.RefineGrid = false;
            mp.SimplePlanes = true;
            mp.Tolerance = 0;
            Mesh[] meshArray = Rhino.Geometry.Mesh.CreateFromBrep(b, mp);
            if (meshArray == null || meshArray.Length == 0)
                return null;
            int len = meshArray.GetUpperBound(0) + 1;
            Mesh myMesh = meshArray[0];
            for (int i = 1; i < len; i++)
                myMesh.Append(meshArray[i]);
            return myMesh;
        }
        public static Layer findLayer(RhinoDoc doc, string name, Layer container, bool createLayer)
        {
            return findLayer(doc, name, container, createLayer, Color.Empty);
        }
        /// <summary>
        /// Searches only the direct children of container, comparing the trimmed name without
        /// regard to case. With a null container nothing is searched. When createLayer is set,
        /// CreateLayer receives the trimmed name, and an empty colour there becomes the default
        /// layer colour.
        /// </summary>
        public static Layer findLayer(RhinoDoc doc, string name, Layer container, bool createLayer, Color color)
        {
            string layerName = name.Trim();
            if (container != null)
            {
                Layer[] children = container.GetChildren();
                if (children != null && children.Length > 0)
                {
                    foreach (Layer child in children)
                    {
                        if (String.Compare(layerName, child.Name, true) == 0)
                            return child;
                    }
                }
            }
            if (createLayer)
                return CreateLayer(doc, layerName, container, color);
            return null;
        }
        /// <summary>
        /// Recolours the child layers of parent in name order, then recurses into any child that
        /// has children of its own. With no children it changes nothing and still returns true.
        /// </summary>
        public static bool contourSubLayers(RhinoDoc doc, Layer parent, bool color, double lo, double diff)
        {
            if (parent == null)
                return false;
            LayerList layers = new LayerList();
            Guid id = parent.Id;
            for (int j = 0; j < doc.Layers.Count; j++)
            {
                Layer o = doc.Layers[j];
                if (o != null && o.ParentLayerId == id && o.IsValid)
                    layers.Add(o);
            }
            layers.SortByName();
            if (color)
            {
                for (int i = 0; i < layers.Count; i++)
                {
                    Layer layer = layers[i];
                    // Layer i receives lo + diff*i/n. For example, with lo 0, diff 1 and four
                    // layers, the values are 0, 0.25, 0.5 and 0.75, and children of layer 1 share
                    // the range 0.25 to 0.5.
                    layer.Color = valleBex.contourColour(lo + diff * i / layers.Count);
                    doc.Layers.Modify(layer, layer.LayerIndex, true);
                    bool children = false;
                    // Scans every document layer for one whose parent is this layer, only to
                    // decide whether to recurse.
                    for (int j = 0; j < doc.Layers.Count; j++)
                    {
                        Layer o = doc.Layers[j];
                        if (o != null && o.ParentLayerId == layer.Id && o.IsValid)
                        {
                            children = true;
                            break;
                        }
                    }
                    if (children)
                    {
                        // The children share this layer's slot, from dLo to dHi.
                        double dLo = lo + diff * i / layers.Count;
                        double dHi = lo + diff * (i + 1) / layers.Count;
                        contourSubLayers(doc, layer, color, dLo, dHi - dLo);
                    }
                }
            }
            else
            {
                for (int i = 0; i < layers.Count; i++)
                {
                    Layer layer = layers[i];
                    // Grey values are lifted into the range 0.3 to 1. With lo 0, diff 1 and four
                    // layers, layer 0 gets 0.3 + 0.7*(1/6) ≈ 0.417, and layer 3 gets 0.3 +
                    // 0.7*(4/6) ≈ 0.767.
                    layer.Color = valleBex.contourGrey(.3 + .7 * (lo + diff * (i + 1) / (layers.Count + 2)));
                    doc.Layers.Modify(layer, layer.LayerIndex, true);
                    bool children = false;
                    for (int j = 0; j < doc.Layers.Count; j++)
                    {
                        Layer o = doc.Layers[j];
                        if (o != null && o.ParentLayerId == layer.Id && o.IsValid)
                        {
                            children = true;
                            break;
                        }
                    }
                    if (children)
                    {
                        double dLo = lo + diff * i / layers.Count;
                        double dHi = lo + diff * (i + 1) / layers.Count;
                        contourSubLayers(doc, layer, color, dLo, dHi - dLo);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Starts at obj2's layer and walks down through children and up through parents looking
        /// for obj1's layer. The walk covers the whole tree that holds obj2's layer. For example,
        /// objects on two children of one top-level layer give true, while objects under two
        /// separate top-level layers give false. Both objects are assumed to be in obj1's document.
        /// </summary>
        public static bool CommonParent(RhinoObject obj1, RhinoObject obj2)
        {
            RhinoDoc doc = obj1.Document;
            Layer layer2 = doc.Layers[obj2.Attributes.LayerIndex];
            return Layer1HasParentLayer2(doc, layer2, -1, obj1.Attributes.LayerIndex);
        }
        private static bool Layer1HasParentLayer2(RhinoDoc doc, Layer layer, int previousLayer, int soughtLayer)
        {
            // previousLayer is the layer the recursion arrived from. It is skipped so the search
            // does not step straight back and loop between a parent and its child.
            if (layer.LayerIndex == soughtLayer)
                return true;
            Layer[] children = layer.GetChildren();
            // A layer with no children skips the downward search and goes on to its parent.
            if (children != null && children.Length > 0)
            foreach (Layer child in children)
            {
                if (child.LayerIndex != previousLayer && Layer1HasParentLayer2(doc, child, layer.LayerIndex, soughtLayer))
                    return true;
            }
            Guid parentId = layer.ParentLayerId;
            if (parentId != Guid.Empty)
            {
                // The lookup skips deleted layers. A parent that is not found ends the upward
                // walk.
                int i = doc.Layers.Find(parentId, true);
                if (i >= 0)
                {
                    // Arriving here from the parent would mean that branch has already been
                    // searched.
                    if (i == previousLayer)
                        return false;
                    if (Layer1HasParentLayer2(doc, doc.Layers[i], layer.LayerIndex, soughtLayer))
                        return true;
                }
            }
            return false;
        }
        public static Layer CreateLayer(RhinoDoc doc, string name, Layer parent, Color col)
        {
            return CreateLayer(doc, name, parent, col, true, Guid.Empty);
        }
        public static Layer CreateLayer(RhinoDoc doc, string name, Layer parent, Color col, bool visible)
        {
            return CreateLayer(doc, name, parent, col, visible, Guid.Empty);
        }
        /// <summary>
        /// Creates or reuses a layer under parent. The trimmed name has two strings removed. A
        /// non-empty id that matches an existing layer makes that layer the one to update instead
        /// of adding a new one.
        /// </summary>
        public static Layer CreateLayer(RhinoDoc doc, string layerName, Layer parent, Color col, bool visible, Guid id)
        {
            Layer duplicate = null;
            Layer layer = new Layer();
            string name = layerName.Trim().Replace(StringTable.hdl(9709), "").Replace(StringTable.hdl(9628), "");
            if (id != Guid.Empty)
            {
                Layer o = doc.Layers.FindId(id);
                if (o != null)
                    duplicate = o;
            }
            if (duplicate != null)
                layer = duplicate;
            if (parent != null)
            {
                Layer[] children = parent.GetChildren();
                if (children != null && children.Length > 0)
                {
                    foreach (Layer child in children)
                    {
                        // Children listed after the reused layer itself are not compared.
                        if (child == duplicate)
                            break;
                        if (!child.IsDeleted && string.Compare(child.Name, name, true) == 0)
                        {
                            // With no reused layer, an existing live child of the same name is
                            // returned after setting its colour, visibility and id; its name is
                            // not rewritten.
                            if (duplicate == null)
                            {
                                setLayerProperties(child, col, visible, id);
                                return child;
                            }
                            // A same-name sibling is replaced: the new layer is added, the
                            // sibling's child layers and objects are moved onto it, and then the
                            // sibling is deleted.
                            int i = doc.Layers.Add(layer);
                            duplicate = layer = doc.Layers[i];

                            Layer[] childsChildren = child.GetChildren();
                            if (childsChildren != null)
                            {
                                foreach (Layer childs in childsChildren)
                                    childs.ParentLayerId = layer.Id;
                            }
                            RhinoObject[] childObjs = doc.Objects.FindByLayer(child);
                            if (childObjs != null)
                            {
                                foreach (RhinoObject obj in childObjs)
                                {
                                    ObjectAttributes a = obj.Attributes;
                                    a.LayerIndex = layer.LayerIndex;
                                    doc.Objects.ModifyAttributes(obj, a, true);
                                }
                            }
                            doc.Layers.Delete(child);
                            break;
                        }
                    }
                }
                // Moves the layer under parent only when it is not already there.
                if (parent.Id != layer.ParentLayerId)
                {
                    updateLayer(layer, name, col, visible, id);
                    layer.ParentLayerId = parent.Id;
                }
            }
            updateLayer(layer, name, col, visible, id);
            // A fresh layer is added to the table, and the document's copy is returned rather than
            // the local object.
            if (duplicate == null)
            {
                int index = doc.Layers.Add(layer);
                layer = doc.Layers[index];
            }
            return layer;
        }
        /// <summary>
        /// Renames only when the names differ, with a case-sensitive comparison. Four strings in
        /// the new name are each replaced by one other string. If setting the name throws, the old
        /// name stays, but colour, visibility and id are still applied.
        /// </summary>
        private static void updateLayer(Layer layer, string name, Color col, bool visible, Guid id)
        {
            if (string.Compare(layer.Name, name) != 0)
            {
                try
                {
                    layer.Name = name.Replace(StringTable.hdl(9809), StringTable.hdl(9753)).Replace(StringTable.hdl(9755), StringTable.hdl(9753)).Replace(StringTable.hdl(9765), StringTable.hdl(9753)).Replace(StringTable.hdl(9767), StringTable.hdl(9753));
                }
                catch (Exception) { }
            }
            setLayerProperties(layer, col, visible, id);
        }
        private static void setLayerProperties(Layer layer, Color col, bool visible, Guid id)
        {
            // Color.Empty selects the application's default layer colour. The id is only
            // overwritten when a non-empty one is given.
            layer.Color = (col.IsEmpty ? Rhino.ApplicationSettings.AppearanceSettings.DefaultLayerColor : col);
            layer.IsVisible = visible;
            if (id != Guid.Empty)
                layer.Id = id;
        }
        /// <summary>
        /// Because of the Conditional attribute, calls to this method are left out unless the
        /// calling code defines DEBUG.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void printDebug(string str)
        {
        }

        public static void printMessage(string msg)
        {
            // Writes without adding a line break, so callers supply their own newline.
            RhinoApp.Write(msg);
        }
        /// <summary>
        /// Makes a tight, uncapped loft. A single result is returned as is; several results are
        /// merged at tol rather than joined.
        /// </summary>
        internal static Brep LoftCurves(List<Curve> curves, double tol)
        {
            Brep[] breps = Brep.CreateFromLoft(curves, Point3d.Unset, Point3d.Unset, LoftType.Tight, false);
            if (breps == null) return null;
            if (breps.Length == 1)
                return breps[0];
            return Brep.MergeBreps(breps, tol);
        }
        internal static InstanceDefinition CreateInstanceDefinition(RhinoDoc doc, RhinoObject obj, string desc, int layerIndex)
        {
            ObjectAttributes attributes = doc.CreateDefaultAttributes();
            attributes.LayerIndex = layerIndex;
            // The definition uses obj's geometry with a base point at the world origin. The object
            // is deleted only after the definition is added, so a failed add returns null and
            // leaves the object in the document.
            int idx = doc.InstanceDefinitions.Add(desc, "", Point3d.Origin, obj.Geometry, attributes);
            if (idx < 0) return null;
            doc.Objects.Delete(obj.Id, true);
            return doc.InstanceDefinitions[idx];
        }
        /// <summary>
        /// closed asks for planar caps and only applies to an open rail; the sweep itself is closed
        /// exactly when the rail is. If capping returns null, the uncapped first brep is returned.
        /// An invalid upVector, such as Vector3d.Unset, skips the road-like orientation.
        /// </summary>
        internal static Brep SweepAlongRail(Curve rail, Curve shape, bool closed, Vector3d upVector, double tol, double angleTol)
        {
            if (rail == null) return null;
            SweepOneRail sweep = new SweepOneRail();
            sweep.ClosedSweep = rail.IsClosed;
            sweep.SweepTolerance = tol;
            sweep.AngleToleranceRadians = angleTol;
            sweep.MiterType = 1;
            if (upVector.IsValid)
                sweep.SetRoadlikeUpDirection(upVector);
            Brep[] breps = sweep.PerformSweep(rail, shape);
            if (breps == null || breps.Length == 0)
                return null;
            Brep b = (closed && !rail.IsClosed ? breps[0].CapPlanarHoles(tol) : null);
            return (b == null ? breps[0] : b);
        }
        /// <summary>
        /// Tries up to three rails in turn: the given rail, then for a PolyCurve the result of
        /// CurveUtilities.SimplifyPolyCurve, then a curve from
        /// CurveUtilities.InterpolateSegmentsCurve. A rail that is not a PolyCurve gets a single
        /// attempt.
        /// </summary>
        internal static Brep SweepWithFallback(Curve rail, List<Curve> shapes, bool closed, Vector3d upVector, double tol, double angleTol)
        {
            Brep brep = _SweepBrep(rail, shapes, closed, upVector, tol, angleTol);
            if (brep == null && rail is PolyCurve polyCurve)
            {
                PolyCurve rebuilt = CurveUtilities.SimplifyPolyCurve(polyCurve, tol, angleTol);
                brep = _SweepBrep(rebuilt, shapes, closed, upVector, tol, angleTol);
                if (brep == null)
                {
                    Curve TangentContinuous = CurveUtilities.InterpolateSegmentsCurve(rebuilt, tol, angleTol);
                    if (TangentContinuous != null)
                        brep = _SweepBrep(TangentContinuous, shapes, closed, upVector, tol, angleTol);
                }
            }
            return brep;
        }
        private static Brep _SweepBrep(Curve rail, List<Curve> shapes, bool closed, Vector3d upVector, double tol, double angleTol)
        {
            SweepOneRail sweep = new SweepOneRail();
            sweep.ClosedSweep = rail.IsClosed;
            sweep.SweepTolerance = tol;
            sweep.AngleToleranceRadians = angleTol;
            sweep.MiterType = 1;
            // Global shape blending is switched on only when exactly two shapes are given.
            sweep.GlobalShapeBlending = (shapes.Count == 2);
            if (upVector.IsValid)
                sweep.SetRoadlikeUpDirection(upVector);
            Brep[] breps = sweep.PerformSweep(rail, shapes);
            Brep cap = null;
            // Unlike SweepAlongRail, this accepts only a sweep that yields exactly one brep; zero
            // or several count as failure.
            if (breps == null || breps.Length != 1)
                return null;
            if (closed && rail.IsClosed == false)
                cap = breps[0].CapPlanarHoles(tol);
            return (cap == null ? breps[0] : cap);
        }
        /// <summary>
        /// Holds a value range, a step and the colour to use for that range.
        /// </summary>
        internal class ContourBand
        {
            internal double Lower; internal double Upper; internal double Step;
            internal Color Colour;
            internal ContourBand(double lower, double upper, double step, Color colour)
            { Lower = lower; Upper = upper; Step = step; Colour = colour; }
        }
        internal enum ContourKind : int
        {
            Default = 0,
            Grey = 1,
            Spectrum = 2,
        }
        ///<summary>
        ///Makes a Loft from rails, v-lines and Vertical line
        ///Does not modify original input
        ///</summary>
        internal static Brep LoftAligned(List<Curve> inputs, LoftType loftType, bool cap, double tolerance, out List<Curve> adjusted)
        {
            // adjusted starts with the first input unchanged, and later inputs are duplicates, so
            // the caller's curves are not altered. If the inputs mix open and closed curves, a
            // message is printed and null is returned, with adjusted holding only the first curve.
            adjusted = new List<Curve>();
            bool closed = inputs[0].IsClosed;
            adjusted.Add(inputs[0]);
            for (int i = 1; i < inputs.Count; i++)
            {
                if (closed != inputs[i].IsClosed)
                {
                    valleBex.printMessage(StringTable.hdl(9768));
                    return null;
                }
            }
            // pt and tan are the reference that each following curve aligns to. After each curve
            // they move to that curve's aligned point, so curves are matched one after another
            // rather than all against the first.
            Point3d pt = inputs[0].PointAtStart;
            Vector3d tan = inputs[0].TangentAtStart;
            for (int i = 1; i < inputs.Count; i++)
            {
                Curve output = inputs[i].DuplicateCurve();
                if (output.IsClosed)
                {
                    output.ClosestPoint(pt, out double off);
                    Point3d o = output.PointAt(off);
                    Vector3d oTan = output.TangentAt(off);
                    // With a 90 degree tolerance, -1 means the closest-point tangent points
                    // against the reference direction. The curve is then reversed, its parameter
                    // at the same point is found again, and the tangent is flipped to match.
                    if (tan.IsParallelTo(oTan, .5 * Math.PI) < 0)
                    {
                        output.Reverse();
                        output.ClosestPoint(pt, out off);
                        oTan = -oTan;
                    }
                    double pScore = output.PointAtStart.DistanceTo(o), length = output.GetLength();
                    // The seam moves only when the start is more than 1% of the length away. For
                    // example, on a curve of length 200, a start 3 units away is moved (3 > 2),
                    // while one 1.5 units away is kept.
                    if (pScore > .01 * length)
                        output.ChangeClosedCurveSeam(off);
                    pt = o;
                    tan = oTan;
                }
                else
                {
                    pt = output.PointAtStart;
                    tan = output.TangentAtStart;
                }
                adjusted.Add(output);
            }
            return LoftToBrep(adjusted, loftType, cap, tolerance);
        }
        internal static Brep LoftToBrep(List<Curve> inputs, LoftType loftType, bool cap, double tolerance)
        {
            // A single loft result is used directly. Several are joined at the tolerance and the
            // first joined brep is kept. Faces of the result are then split at kinks.
            Brep[] breps = Brep.CreateFromLoft(inputs, Point3d.Unset, Point3d.Unset, loftType, cap);
            if (breps == null || breps.Length == 0) return null;
            Brep b = null;
            if (breps.Length == 1)
                b = breps[0];
            else
            {
                Brep[] joins = Brep.JoinBreps(breps, tolerance);
                b = joins[0];
            }
            if (b != null)
                b.Faces.SplitKinkyFaces();
            return b;
        }
    }
}
