/*
 * Represents a profile swept along a straight direction for a given depth, and converts it to and
 * from STEP, JSON and XML text and Rhino geometry. The STEP, JSON and XML readers each assign the
 * direction through the ExtrudedDirection property, so the direction records this solid in its
 * ReferencedBy set; DisposeWorker removes that link again. Rhino input enters through
 * CreateFromExtrusion, CreateFromClosedCurve or CreateFromCurves. Each reduces the geometry to a
 * planar profile in a local plane plus a direction and a depth, and adds the StepIds of the
 * entities it creates to the lines list. Bounding boxes and axis lines come from mapping the local
 * profile and ExtrusionVector through getRelativeTransform.
 */
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using ZenviNia.Geometry;
using ZenviNia.STEP;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ZenviNia.Utilities;
namespace ZenviNia.Ifc
{
    [Serializable]
    public partial class IfcExtrudedAreaSolid : IfcSweptAreaSolid
    {//https://standards.buildingsmart.org/IFC/RELEASE/IFC4/ADD2_TC1/HTML/schema/ifcgeometricmodelresource/lexical/ifcextrudedareasolid.htm
        /// <summary>
        /// Sweep direction in the solid's local coordinates. ExtrusionVector unitizes it, so only
        /// its orientation affects the geometry.
        /// </summary>
        private IfcDirection mExtrudedDirection;
        /// <summary>
        /// Sweep length along the direction. ExtrusionVector scales the unit direction by this
        /// value.
        /// </summary>
        private double mDepth;
        /// <summary>
        /// Setting a non-null direction also adds this solid to that direction's ReferencedBy set,
        /// which DisposeWorker relies on to detach it later.
        /// </summary>
        public IfcDirection ExtrudedDirection { get { return mExtrudedDirection; } set { mExtrudedDirection = value; if (mExtrudedDirection != null) { mExtrudedDirection.ReferencedBy.Add(this); } } }
        public double Depth { get { return mDepth; } set { mDepth = value; } }
        #region Constructors
        internal IfcExtrudedAreaSolid() : base() { }
        /// <summary>
        /// Copy constructor used when duplicating into database m. The direction is duplicated
        /// through m.Factory with the same options and assigned through the property, so the copy
        /// registers itself on the new direction.
        /// </summary>
        internal IfcExtrudedAreaSolid(DatabaseIfc m, IfcExtrudedAreaSolid i, DuplicateOptions options) : base(m, i, options) 
        {
            ExtrudedDirection = m.Factory.Duplicate(i.ExtrudedDirection, options);
            mDepth = i.mDepth;
        }
        /// <summary>
        /// Without an explicit direction, the sweep uses the model context's shared ZAxis
        /// direction.
        /// </summary>
        public IfcExtrudedAreaSolid(IfcProfileDef prof, double depth) : base(prof) 
        {
            ExtrudedDirection = ModelContext.Factory.ZAxis; 
            mDepth = depth;
        }
        public IfcExtrudedAreaSolid(IfcProfileDef prof, IfcDirection dir, double depth) : base(prof) { mExtrudedDirection = dir; mDepth = depth; }
        /// <summary>
        /// Same default Z direction, but the profile is placed by the given 3D placement.
        /// </summary>
        public IfcExtrudedAreaSolid(IfcProfileDef prof, IfcAxis2Placement3D position, double depth) : base( prof, position) 
        {
            ExtrudedDirection = ModelContext.Factory.ZAxis; 
            mDepth = depth;
        }
        /// <summary>
        /// A null dir leaves the direction field unset instead of falling back to the Z axis.
        /// </summary>
        public IfcExtrudedAreaSolid(IfcProfileDef prof, IfcAxis2Placement3D position, IfcDirection dir, double depth) : base( prof, position) { if (dir != null) { mExtrudedDirection = dir; } mDepth = depth; }
        #endregion
                #region JSON
        /// <summary>
        /// Reads base attributes first, then the nested ExtrudedDirection object if there is one,
        /// then Depth. If the direction object is missing, the current direction is kept.
        /// </summary>
        internal override void SetFromJson(JObject obj) 
        { 
            base.SetFromJson(obj);  
           JObject jo = obj["ExtrudedDirection"] as JObject; 
            if (jo != null) 
            ExtrudedDirection = ModelContext.ParseJsonObject<IfcDirection>(jo); 
            mDepth = extractDouble(obj["Depth"]); 
        }
        /// <summary>
        /// Writes base fields, then the direction as nested JSON, then the depth. ExtrudedDirection
        /// is dereferenced here, so it must be non-null when serializing.
        /// </summary>
        protected override void setJSON(Newtonsoft.Json.Linq.JObject obj, BaseClassIfc host, BaseClassIfc.SetJsonOptions options) 
        { 
            base.setJSON(obj, host, options);
            obj["ExtrudedDirection"] = ExtrudedDirection.getJson(this, options); 
            obj["Depth"] = mDepth; 
        }
        #endregion

        #region STEP
        /// <summary>
        /// Field order is base fields, then the direction reference, then the depth. parse
        /// reads them in the same order.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",#" + mExtrudedDirection.StepId.ToString()
            + ","+ formatDouble(mDepth); }
        /// <summary>
        /// Consumes the fields in the same order BuildStringSTEP writes them. The direction's link
        /// id is looked up in the dictionary by indexer, so the referenced direction must already
        /// have been parsed.
        /// </summary>
        internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        { base.parse(str, ref pos, release, len, dictionary);
            ExtrudedDirection = dictionary[ParserSTEP.StripLink(str, ref pos, len)] as IfcDirection;
            mDepth = ParserSTEP.StripDouble(str, ref pos, len);
        }
        #endregion
        #region XML
        /// <summary>
        /// Child elements are matched by name, ignoring case. The Depth attribute is read after the
        /// children, so when both are present the attribute value wins.
        /// </summary>
        internal override void ReadXml(XmlElement element)
        {
            base.ReadXml(element);
            foreach (XmlNode xn in element.ChildNodes)
            {
                string str = xn.Name;
                if (string.Compare(str, "ExtrudedDirection", true) == 0)
                    ExtrudedDirection = ModelContext.ParseXml<IfcDirection>(xn as XmlElement);
                else if (string.Compare(str, "Depth", true) == 0)
                    mDepth = double.Parse(xn.InnerText);
            }
            // Attribute form written by WriteXml. double.Parse uses the current culture, matching
            // the culture of ToString in WriteXml.
            if (element.HasAttribute("Depth"))
                mDepth = double.Parse(element.Attributes["Depth"].Value);
        }
        /// <summary>
        /// Writes the direction as a child element named ExtrudedDirection and the depth as an
        /// attribute, which is the form ReadXml reads back.
        /// </summary>
        internal override void WriteXml(System.Xml.XmlElement ele, BaseClassIfc host, Dictionary<string, System.Xml.XmlElement> map)
        {
            base.WriteXml(ele, host, map);
            ele.AppendChild(ExtrudedDirection.GetXML(ele.OwnerDocument, "ExtrudedDirection", this, map));
            ele.SetAttribute("Depth", mDepth.ToString());
        }
        #endregion
        /// <summary>
        /// Equal only when obj is also an extruded solid, the depths differ by at most
        /// ModelContext.Tolerance, the directions are equivalent at the given scale, and the base
        /// comparison agrees. The depth test is not scaled: with tolerance 0.001, depths 3.0 and
        /// 3.0005 pass, while 3.0 and 3.002 fail.
        /// </summary>
        internal override bool IsGeometricallyEqual(BaseClassIfc obj, double scale)
        {
            IfcExtrudedAreaSolid ss = obj as IfcExtrudedAreaSolid;
            if (ss != null)
            {
                if (Math.Abs(mDepth - ss.mDepth) > ModelContext.Tolerance)
                    return false;
                IfcDirection dir = ExtrudedDirection, odir = ss.ExtrudedDirection;
                if (dir.IsEquivalentTo(odir, scale))
                    return base.IsGeometricallyEqual(obj, scale);
            }
            return false;
        }
        /// <summary>
        /// Returns the operand itself when it is a non-tapered extruded solid. It returns null for
        /// tapered solids and for any other operand type. A minDepth of zero or less returns the
        /// solid immediately.
        /// </summary>
        internal static IfcExtrudedAreaSolid FromBooleanOperand(IfcBooleanOperand operand, double minDepth)
        {
            IfcExtrudedAreaSolid eas = operand as IfcExtrudedAreaSolid;
            if (eas != null)
            {
                // A tapered solid still passes the cast above, so it has to be rejected by this
                // explicit type check.
                if (eas is IfcExtrudedAreaSolidTapered)
                    return null;
                else if (minDepth <= 0)
                    return eas;
                Vector3d v = eas.ExtrudedDirection.Vector3d;
                v.IsParallelTo(Vector3d.ZAxis, minDepth);
                return eas;
            }
            return null;
        }
        #region Rhino
        /// <summary>
        /// Rhino-side constructor. It records this solid's StepId in lines, then assigns the
        /// default Z direction.
        /// </summary>
        internal IfcExtrudedAreaSolid(IfcProfileDef prof, IfcAxis2Placement3D position, double depth, List<int> lines) : base(prof, position) { lines.Add(StepId);
            ExtrudedDirection = ModelContext.Factory.ZAxis; mDepth = depth; }
        /// <summary>
        /// Removes this solid from its direction's ReferencedBy set before base disposal. When
        /// children is true, the direction itself is disposed as well.
        /// </summary>
        protected override bool DisposeWorker(bool children)
        {
            var dir = ExtrudedDirection;
            if (dir != null)
            {
                dir.ReferencedBy.Remove(this);
                if (children)
                    dir.Dispose(true);
            }
            return base.DisposeWorker(children);
        }
        /// <summary>
        /// Rounds the depth to the given number of digits, then rounds the placement's RefDirection
        /// and Axis components using a scale of 10^(-digits-1) divided by the already rounded
        /// depth. Example: digits 3 and depth 2.0 give 0.0001 / 2 = 0.00005, so deeper solids get a
        /// finer scale.
        /// </summary>
        public override void roundDimensions(int digits)
        {
            base.roundDimensions(digits);
            mDepth = Math.Round(mDepth, digits);
            IfcAxis2Placement3D pos = Position;
            if (pos != null)
            {
                double scale = Math.Pow(10, -digits - 1) / mDepth;
                IfcDirection dir = pos.RefDirection;
                if (dir != null)
                    dir.roundComponents(scale);
                dir = pos.Axis;
                if (dir != null)
                    dir.roundComponents(scale);
            }
        }
        /// <summary>
        /// Uses the direction's StepId when a direction is set; otherwise defers to the base
        /// implementation.
        /// </summary>
        internal override int getContextId()
        {
            IfcDirection dir = ExtrudedDirection;
            if (dir != null)
                return dir.StepId;
            return base.getContextId();
        }
        /// <summary>
        /// Obtains a Z-axis direction from IfcDirection.GetDirection, which also receives lines,
        /// and delegates to the plane-and-direction constructor.
        /// </summary>
        internal IfcExtrudedAreaSolid(IfcProfileDef prof, Plane pln, double depth, List<int> lines) : this(prof, pln, IfcDirection.GetDirection(prof.ModelContext,Vector3d.ZAxis, lines), depth, lines) { }
        /// <summary>
        /// The base constructor places the profile on the Rhino plane and also receives lines.
        /// </summary>
        internal IfcExtrudedAreaSolid(IfcProfileDef prof, Plane pln, IfcDirection dir, double depth, List<int> lines) : base(prof, pln, lines) { mExtrudedDirection = dir; mDepth = depth; }
        /// <summary>
        /// Extrudes a planar curve symmetrically about its own plane. A copy of the curve is moved
        /// back half the depth along the unit plane normal, then extruded by the full depth.
        /// Example: depth 4 shifts the copy 2 units along the negative normal, so the solid spans
        /// -2 to +2 about the original curve. A non-planar curve prints a message and returns null.
        /// </summary>
        internal static IfcExtrudedAreaSolid CreateFromCurve(DatabaseIfc m, Curve crv, double depth, List<int> lines, double tol)
        {
            Plane pln = CurveUtilities.GetCurvePlane(crv, tol);
            if (pln.IsValid)
            {
                Curve c = crv.DuplicateCurve();
                Vector3d d = pln.ZAxis;
                d.Unitize();
                c.Translate(-d * depth / 2);
                return CreateFromClosedCurve(m, c, d * depth, "", lines, tol);
            }
            valleBex.printMessage("Failed to generate extrusion");
            return null;
        }
        /// <summary>
        /// Turns a closed or closable planar curve and an extent vector into a solid. A rectangular
        /// four-corner polyline becomes a rectangle profile placed on its own centred plane.
        /// Otherwise the curve is mapped into a local frame and becomes a circle profile if it fits
        /// a circle, or an arbitrary closed profile if not. The direction is the extent expressed
        /// in the profile frame and unitized; the depth is the extent's world length.
        /// </summary>
        internal static IfcExtrudedAreaSolid CreateFromClosedCurve(DatabaseIfc m, Curve curve, Vector3d extent, string name, List<int> lines, double tol)
        {
            Curve c = curve.DuplicateCurve();
            // An open curve is closed within tol when Rhino allows it; if it cannot be closed, no
            // solid is made.
            if (c.IsClosed == false)
            {
                if (c.IsClosable(tol))
                    c.MakeClosed(tol);
                else
                    return null;
            }
            // If no plane fits the curve, a polyline of 4 points still works. Since the curve is
            // closed, those points form a triangle, and the plane passes through its first three
            // points. Any other shape fails.
            Plane pln = CurveUtilities.GetCurvePlane(c, tol);
            if (pln.IsValid == false)
            {
                Polyline polyline = new Polyline();
                if (c.TryGetPolyline( out polyline))
                {
                    if (polyline.Count == 4)
                        pln = new Plane(polyline[0], polyline[1], polyline[2]);
                    else
                        return null;
                }
                else
                    return null;
            }
            // Negating Y while keeping X reverses the plane normal. This flips a plane whose
            // normal is more than 90 degrees away from the extent, so the extent points to the
            // plane's positive side.
            if (Geometry.BasicOpenNurbs.calcAngleBetweenVectors(pln.ZAxis, extent) > Math.PI / 2)
                pln = new Plane(pln.Origin, pln.XAxis, -pln.YAxis);
            Polyline pol = new Polyline();
            IfcProfileDef prof = null;
            IfcAxis2Placement3D position = null;
            // A closed polyline with 5 points is a quadrilateral. Its plane is centred on the
            // average of the four corners, with X along p0 to p1 and Y toward p3, flipped the same
            // way as above when needed.
            if (c.TryGetPolyline( out pol) && pol.Count == 5)
            {
                Point3d p0 = pol[0], p1 = pol[1], p2 = pol[2], p3 = pol[3];
                Point3d center = new Point3d((p0.X + p1.X + p2.X + p3.X) / 4, (p0.Y + p1.Y + p2.Y + p3.Y) / 4, (p0.Z + p1.Z + p2.Z + p3.Z) / 4);
                Plane pln2 = new Plane(center, p1 - p0, p3 - p0);
                if (Geometry.BasicOpenNurbs.calcAngleBetweenVectors(pln2.ZAxis, extent) > Math.PI / 2)
                    pln = new Plane(pln2.Origin, pln2.XAxis, -pln2.YAxis);
                else
                    pln = pln2;
                // The fourth corner p2 must lie within tol of this plane, which confirms the four
                // corners are coplanar before the rectangle test runs.
                Point3d pp = pln.ClosestPoint(p2);
                if (pp.DistanceTo(p2) < tol)
                {
                    Transform xForm = Transform.ChangeBasis(Plane.WorldXY, pln);
                    p0.Transform(xForm); p1.Transform(xForm); p2.Transform(xForm); p3.Transform(xForm);
                    // In plane coordinates the quad is an axis-aligned rectangle when p0 and p3
                    // share X, p0 and p1 share Y, p1 and p2 share X, and p2 and p3 share Y.
                    // Example: corners (-1,-0.5), (1,-0.5), (1,0.5), (-1,0.5) give 1 (from p3.Y -
                    // p0.Y) and 2 (from p1.X - p0.X), passed to the profile in that order.
                    if (Math.Abs(p0.X - p3.X) < tol && Math.Abs(p0.Y - p1.Y) < tol && Math.Abs(p1.X - p2.X) < tol && Math.Abs(p2.Y - p3.Y) < tol)
                    {
                        prof = new IfcRectangleProfileDef(m, name, Math.Abs(p3.Y - p0.Y), Math.Abs(p1.X - p0.X), lines);
                        position = new IfcAxis2Placement3D(m, pln, lines);
                    }
                }
            }
            // extent2 holds the extent as seen from the profile's frame. extent keeps the world
            // vector, and its length becomes the depth.
            Vector3d extent2 = extent;
            if (prof==null)
            {
                // Rhino's IsParallelTo returns 1 for the same direction, -1 for opposite and 0
                // otherwise. A plane at world Z = 0 with a vertical normal is replaced by WorldXY,
                // and the curve and extent stay in world coordinates.
                int parallel = pln.ZAxis.IsParallelTo(Vector3d.ZAxis);
                if (Math.Abs(pln.Origin.Z) < tol && parallel != 0)
                    pln = Plane.WorldXY;
                else if (Math.Abs(pln.Origin.Z) > tol && parallel == -1)
                {
                    // A plane with a downward normal away from Z = 0 is replaced by an upward
                    // horizontal plane at the same height. The curve is moved down to Z = 0, and
                    // that plane becomes the placement.
                    parallel = 1;
                    pln = new Plane(new Point3d(0, 0, pln.Origin.Z), Vector3d.XAxis, Vector3d.YAxis);
                    Transform xForm = Transform.Translation(new Vector3d(0, 0, -pln.Origin.Z));
                    c.Transform(xForm);
                    position = new IfcAxis2Placement3D(m, pln, lines);
                }
                else if (Math.Abs(pln.Origin.Z) > tol || parallel != 1)
                {
                    // For any other tilted or offset plane, both the curve and the extent's tip
                    // (origin + extent) are mapped into plane coordinates. Because the origin maps
                    // to zero, the mapped tip is the extent relative to the placement.
                    Transform xForm = Transform.ChangeBasis(Plane.WorldXY, pln);
                    c.Transform(xForm);
                    Point3d p = pln.Origin + extent2;
                    p.Transform(xForm);
                    extent2 = new Vector3d(p.X, p.Y, p.Z);
                    position = new IfcAxis2Placement3D(m, pln, lines);
                }
                // The curve now lies in local XY, so a fitted circle's centre becomes the profile
                // offset. A centre within the model tolerance of the origin leaves the profile's
                // Position null.
                Circle circ = Circle.Unset;
                if (c.TryGetCircle(out circ, tol))
                {
                    prof = new IfcCircleProfileDef(m, "", circ.Radius, lines);
                    IfcCircleProfileDef cprof = (IfcCircleProfileDef)prof;
                    cprof.Position = circ.Center.DistanceTo(Point3d.Origin) < m.Tolerance ? null : new IfcAxis2Placement2D(m, new Point2d(circ.Center.X, circ.Center.Y), lines);
                }
                else
                {
                    // Other shapes become a bounded curve, with arcs and splines allowed and a
                    // one-degree angle tolerance. If conversion fails, the method returns null.
                    IfcBoundedCurve crv = IfcBoundedCurve.Construct(m, c, new IfcRepresentationItem.ConvertCurveOptions(tol, tol, Math.PI / 180) { ExportArcs = true, ExportSplines = true }, lines);
                    if (crv == null)
                        return null;
                    prof = new IfcArbitraryClosedProfileDef(name, crv);
                    lines.Add(prof.StepId);
                }
            }
            else
            {
                // In the rectangle case the profile is already placed on pln, so only the extent
                // needs to be mapped into that plane's coordinates.
                Point3d p = pln.Origin + extent;
                p.Transform(Transform.ChangeBasis(Plane.WorldXY, pln));
                extent2 = new Vector3d(p.X, p.Y, p.Z);
            }
            if (prof == null)
                return null;
            lines.Add(prof.StepId);
            extent2.Unitize();
            // Mapping into an orthonormal plane keeps lengths unchanged, so extent.Length is still
            // the correct depth for the local direction.
            IfcDirection dir = IfcDirection.CreateDirection(m, extent2, lines);
            // When no placement was created, the plane-based constructor places the profile on
            // pln.
            if (position == null)
                return new IfcExtrudedAreaSolid(prof, pln, dir, extent.Length, lines);
            else
            {
                IfcExtrudedAreaSolid extrusion = new IfcExtrudedAreaSolid(prof, position, dir, extent.Length);
                lines.Add(extrusion.StepId);
                return extrusion;
            }

        }
        /// <summary>
        /// Builds a profile with voids from several planar curves. The curve with the largest
        /// bounding-box diagonal becomes the outer boundary and all the others become voids, each
        /// mapped into pln's coordinates first. A single curve goes through CreateFromClosedCurve
        /// with the depth along pln's normal, and an empty array returns null. An empty name is
        /// replaced by a new GUID string.
        /// </summary>
        internal static IfcExtrudedAreaSolid CreateFromCurves(DatabaseIfc m, Plane pln, Curve[] crvs, double depth, string name, List<int> lines, double tol)
        {
            if (crvs.Length == 1)
            {
                Vector3d v = pln.ZAxis;
                v.Unitize();
                return CreateFromClosedCurve(m, crvs[0], v * depth, name, lines, tol);
            }
            else if (crvs.Length == 0)
                return null;
            // Linear scan for the largest bounding-box diagonal. On a tie, the earlier curve stays
            // the outer boundary.
            int longest=0;
            BoundingBox bb =  crvs[0].GetBoundingBox(true);
            Vector3d diag = bb.Diagonal;
            double longestDim = diag.Length;
            for (int i =1; i<crvs.Length;i++)
            {
                bb = crvs[i].GetBoundingBox(true);
                diag = bb.Diagonal;
                double thisdim = diag.Length;
                if(thisdim > longestDim)
                {
                    longest = i; longestDim = thisdim;
                }
            }
                
            // Maps world geometry into pln's local frame, so the outer and void curves lie in
            // local XY.
            Transform projection = Transform.ChangeBasis(Plane.WorldXY, pln);
            Curve c = crvs[longest].DuplicateCurve();
            c.Transform(projection);
            IfcRepresentationItem.ConvertCurveOptions options = new IfcRepresentationItem.ConvertCurveOptions(tol, tol, Math.PI / 180) { ExportArcs = true, ExportSplines = true };
            IfcBoundedCurve outer = IfcBoundedCurve.Construct(m, c, options, lines);
            List<IfcCurve> inners = new List<IfcCurve>(crvs.Length - 1);
            for (int i = 0; i < crvs.Length; i++)
                if (i != longest)
                {
                    c = crvs[i].DuplicateCurve();
                    c.Transform(projection);
                    inners.Add(IfcBoundedCurve.Construct(m, c, options, lines));
                }
            IfcArbitraryProfileDefWithVoids prof = new IfcArbitraryProfileDefWithVoids(string.IsNullOrEmpty(name) ? Guid.NewGuid().ToString() : name, outer, inners);
            lines.Add(prof.StepId);
            // Extrudes along the Z direction of pln's frame, with the profile placed on pln.
            return new IfcExtrudedAreaSolid(prof, pln, depth, lines);
        }
        /// <summary>
        /// Start and end of the extrusion axis after getRelativeTransform: the local origin and the
        /// tip of ExtrusionVector.
        /// </summary>
        internal Line ExtrusionLine
        {
            get
            {
                Point3d ori = Point3d.Origin;
                Vector3d v2 = ExtrusionVector;
                Point3d pp = new Point3d(v2.X, v2.Y, v2.Z);
                Transform transform = getRelativeTransform();
                ori.Transform(transform);
                pp.Transform(transform);
                return new Line(ori, pp);
            }
        }
        /// <summary>
        /// The unit direction scaled by the depth. Example: direction (0,0,2) with depth 3 gives
        /// (0,0,3).
        /// </summary>
        internal Vector3d ExtrusionVector { get { Vector3d v = ExtrudedDirection.Vector3d; v.Unitize(); return v * mDepth; } }
        /// <summary>
        /// Carries local WorldXY through getRelativeTransform and then through xform. The depth
        /// does not affect the result.
        /// </summary>
        override internal Plane GetTransformedPlane(Transform xform, double tol)
        {
            Plane pln = Plane.WorldXY;
            pln.Transform(getRelativeTransform());
            pln.Transform(xform);
            return pln;
        }
        /// <summary>
        /// Unions the profile's placed box with its eight corners shifted by the placed extrusion
        /// vector, so the box covers both end faces. The shift is the difference between the
        /// transformed line ends, so the translation part of the transform cancels out. An invalid
        /// profile box returns Empty.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate, double tol)
        {
            Transform transformTo = getRelativeTransform();
            BoundingBox bb = SweptArea.GetBoundingBox(accurate, transformTo, tol);
            if (!bb.IsValid)
                return BoundingBox.Empty;
            Line l = new Line(Point3d.Origin, Point3d.Origin + ExtrusionVector);
            l.Transform(transformTo);
            Vector3d tt = l.To - l.From;
            Point3d[] pts = bb.GetCorners();
            for (int i = 0; i < pts.Length; i++)
            {
                Point3d p = pts[i];
                bb.Union(p + tt);
            }
            return bb;
        }
        /// <summary>
        /// Box in plane coordinates. It is the profile box plus only the remapped tip of
        /// ExtrusionVector, not the shifted profile corners.
        /// </summary>
        public override BoundingBox GetBoundingBox(Plane plane, bool accurate, double tol)
        {
            Transform transformTo = getRelativeTransform();
            BoundingBox bb = SweptArea.GetBoundingBox(plane, transformTo, tol);
            Point3d p = Point3d.Origin + ExtrusionVector;
            p.Transform(transformTo);
            Point3d pp = Point3d.Unset;
            if (plane.RemapToPlaneSpace(p, out pp))
                bb.Union(pp);
            return bb;
        }
        /// <summary>
        /// Coarse box: the profile box (with accurate set to false) unioned with the placed
        /// extrusion tip, then transformed by xform. The box is re-fitted to the world axes
        /// afterward, so it can grow under rotation.
        /// </summary>
        internal override BoundingBox GetTransformedBoundingBox(Transform xform, double tol)
        {
            Transform transformTo = getRelativeTransform();
            BoundingBox bb = SweptArea.GetBoundingBox(false, transformTo, tol);
            Point3d p = Point3d.Origin + ExtrusionVector;
            p.Transform(transformTo);
            bb.Union(p);
            bb.Transform(xform);
            return bb;
        }
        /// <summary>
        /// The axis from ExtrusionLine, moved by xform and returned as a line curve.
        /// </summary>
        internal override Curve GetTransformedCurve(Transform xform, double tol)
        {
            Line axis = ExtrusionLine;
            axis.Transform(xform);
            return new LineCurve(axis.From, axis.To);
        }
        /// <summary>
        /// Converts a Rhino Extrusion into an extruded solid, or into an IfcCsgSolid when either
        /// end is mitred. GetProfileCurves supplies the profiles in a local plane together with the
        /// path axis. A nominated profile from options can replace the computed profile and shift
        /// the axis. Mitred ends stretch the axis over the extrusion's full extent and then cut it
        /// back with half-space solids on the end-profile planes. A too-small model, non-planar end
        /// profiles or a failed profile conversion print a message or return null.
        /// </summary>
        internal static IfcGeometricRepresentationItem CreateFromExtrusion(DatabaseIfc m, Extrusion i, IfcRepresentationItem.GeometryOptions options, Guid id, List<int> lines, List<BaseClassIfc> dictionary)
        {
            double tol = options.Tolerance, ang = 0.0017453292519943296;
            IfcProfileDef profile = null;
            BoundingBox bb = i.GetBoundingBox(true);
            Vector3d diag = bb.Diagonal;
            // An extrusion with no thickness along some world axis is rejected.
            if (Math.Abs(diag.X) < tol || Math.Abs(diag.Y) < tol || Math.Abs(diag.Z) < tol)
            {
                valleBex.printMessage("IfcExtrudedAreaSolid - Model Extent too small" + (id != Guid.Empty ? " ID: "+ id.ToString() :"")); 
                return null;
            }
            Plane extrusionPlane = Plane.Unset;
            Line axis = Line.Unset;
            List<Curve> crvs = GetProfileCurves(i, out axis, out extrusionPlane, m.Tolerance, ang);
            if (crvs == null || crvs.Count == 0)
                return null;
            // The first curve is the largest, because GetProfileCurves sorts by diagonal in
            // descending order. It must have size in both local X and local Y.
            bb = crvs.First().GetBoundingBox(true);
            diag = bb.Diagonal;
            if (Math.Abs(diag.X) < tol || Math.Abs(diag.Y) < tol)
            {
                valleBex.printMessage("IfcExtrudedAreaSolid - Model Extent too small" + (id != Guid.Empty ? " ID: " + id.ToString() : ""));
                return null;
            }
            Vector3d centerLine = axis.To - axis.From;
            // The profiles at path parameters 0 and 1 give the planes for the start and end cuts.
            Curve start = i.Profile3d(0, 0);
            Curve end = i.Profile3d(0,1);
            Plane stpln = Plane.WorldXY;
            Plane endpln = Plane.WorldXY;
            if (start.TryGetPlane( out stpln, tol) == false)
            {
                valleBex.printMessage("IfcExtrudedAreaSolid - Swap failed on profile");
                return null;
            }
            if (end.TryGetPlane( out endpln, tol) == false)
            {
                valleBex.printMessage("IfcExtrudedAreaSolid - Swap failed on profile");
                return null;
            }
            // After these flips the start normal points along the path and the end normal points
            // against it, so both face the solid's interior.
            if (Geometry.BasicOpenNurbs.calcAngleBetweenVectors(centerLine, stpln.ZAxis) > Math.PI / 2)
                stpln = new Plane(stpln.Origin, stpln.XAxis, -stpln.YAxis);
            if (Geometry.BasicOpenNurbs.calcAngleBetweenVectors(centerLine, endpln.ZAxis) < Math.PI / 2)
                endpln = new Plane(endpln.Origin, endpln.XAxis, -endpln.YAxis);
            // A nominated profile is used only if it can orient itself to the first curve. If its
            // plane is off the origin or rotated, the axis moves by the profile origin's negated
            // offset within the extrusion plane. The extrusion plane is then rebuilt around the
            // profile's X axis, so the nominated profile lines up with the computed curve.
            if (options.NominatedProfile != null)
            {
                Plane pln = options.NominatedProfile.GetOrientationPlane(new List<Curve>() { crvs[0] });
                if (pln.IsValid)
                {
                    profile = options.NominatedProfile;
                    if (pln.Origin.DistanceTo(Point3d.Origin) > tol || pln.XAxis.IsParallelTo(Vector3d.XAxis, ang) != 1)
                    {
                        Vector3d v = extrusionPlane.PointAt(-pln.Origin.X, -pln.Origin.Y) - extrusionPlane.Origin;
                        axis.Transform(Transform.Translation(v));
                        Vector3d x = pln.XAxis, y = Vector3d.CrossProduct(Vector3d.ZAxis, x);
                        Vector3d p= extrusionPlane.PointAt(x.X,x.Y) - extrusionPlane.Origin, p2 = extrusionPlane.PointAt(y.X, y.Y) - extrusionPlane.Origin;
                        extrusionPlane = new Plane(extrusionPlane.Origin + v, p, p2);
                    }
                }
            }
            // For mitred ends, the axis is stretched to the extrusion's bounding box measured
            // along the plane normal, inflated in Z by 1/200 of the axis length. Example: axis
            // length 10 adds 0.05 at each end. The nearer box end to bbp1 decides which box end
            // replaces which axis end.
            if (i.IsMiteredAtStart || i.IsMiteredAtEnd)
            {
                BoundingBox bbe = i.GetBoundingBox(extrusionPlane);
                bbe.Inflate(0, 0, axis.Length / 200);
                Point3d bbp1 = extrusionPlane.PointAt(0, 0, bbe.Min.Z);
                Point3d bbp2 = extrusionPlane.PointAt(0, 0, bbe.Max.Z);
                if (i.IsMiteredAtStart)
                {
                    if (i.IsMiteredAtEnd)
                    {
                        if (bbp1.DistanceTo(axis.From) < bbp1.DistanceTo(axis.To))
                            axis = new Line(axis.ClosestPoint(bbp1, false), axis.ClosestPoint(bbp2, false));
                        else
                            axis = new Line(axis.ClosestPoint(bbp2, false), axis.ClosestPoint(bbp1, false));
                    }
                    else if (bbp1.DistanceTo(axis.From) < bbp1.DistanceTo(axis.To))
                        axis = new Line(axis.ClosestPoint(bbp1, false), axis.To);
                    else
                        axis = new Line(axis.ClosestPoint(bbp2, false), axis.To);
                }
                else if (bbp1.DistanceTo(axis.From) < bbp1.DistanceTo(axis.To))
                    axis = new Line(axis.From, axis.ClosestPoint(bbp2, false));
                else
                    axis = new Line(axis.From, axis.ClosestPoint(bbp1, false));
                centerLine = axis.To - axis.From;
            }

            // Without a nominated profile, one is built from the computed curves.
            if (profile == null)
            {
                IfcRepresentationItem.ConvertCurveOptions opt = new IfcRepresentationItem.ConvertCurveOptions(options) { ExportArcs = true, ExportSplines = true };
                // With one profile whose ends are more than tol apart, the polyline is closed. Its
                // last point is kept only if it lies farther than the deviation tolerance from the
                // first point, and then the first point is appended.
                if (i.ProfileCount == 1)
                {
                    Curve crv = crvs[0];
                    if (crv.PointAtStart.DistanceTo(crv.PointAtEnd)> tol)
                    {
                        Polyline pl = new Polyline();
                        if (crv.TryGetPolyline( out pl))
                        {
                            Polyline plc = new Polyline(pl.Take(pl.Count-1));
                            Point3d pt = pl.Last();
                            if(pt.DistanceTo(pl[0]) > options.DeviationTolerance)
                                plc.Add(pt);
                            plc.Add(plc[0]);
                            crv = new PolylineCurve(plc);
                        }
                    }
                    profile = IfcProfileDef.defineProfile(m, "", crv,opt, lines);
                }
                else
                {
                    // Two circular profiles centred at the local origin become a tube. For the
                    // Ifc2x3 coordination view this is a profile with voids made of two IfcCircle
                    // entities; otherwise it is a hollow circle profile whose wall thickness is
                    // the radius difference. Example: radii 50 and 45 give a thickness of 5. The
                    // curves are sorted largest first, so arc1 is the outer circle.
                    if (crvs.Count == 2)
                    {
                        Arc arc1 = Arc.Unset, arc2 = Arc.Unset;
                        if (CurveUtilities.TryFitArc(crvs[0], tol, out arc1) && CurveUtilities.TryFitArc(crvs[1], tol, out arc2))
                        {
                            if (arc2.Center.DistanceTo(Point3d.Origin) < tol && arc1.Center.DistanceTo(Point3d.Origin) < tol)
                            {
                                if (m.ModelView == ModelView.Ifc2x3_CoordinationView)
                                {
                                    IfcCircle c = new IfcCircle(m, arc1.Radius), c2 = new IfcCircle(m, arc2.Radius);
                                    profile = new IfcArbitraryProfileDefWithVoids("", c, c2);
                                }
                                else
                                    profile = new IfcCircleHollowProfileDef(m, "", arc1.Radius, arc1.Radius - arc2.Radius);
                            }
                        }
                    }
                    // General case: the first curve is the outer boundary and the remaining
                    // profiles become voids. If the outer curve cannot be converted, the method
                    // returns null.
                    if (profile == null)
                    {
                        IfcBoundedCurve crv = IfcBoundedCurve.Construct(m, crvs[0], opt, lines);
                        if (crv == null)
                            return null;
                        List<IfcCurve> inners = new List<IfcCurve>();
                        for (int j = 1; j < i.ProfileCount; j++)
                            inners.Add(IfcCurve.Construct(m, crvs[j], opt, lines));
                        profile = new IfcArbitraryProfileDefWithVoids("", crv, inners, lines);
                    }
                }
            }
            if (profile == null)
                return null;
            // Additions to lines in this method check for null first.
            if(lines!=null)
                lines.Add(profile.StepId);
            // Start mitre: the extrusion runs from axis.From in the extrusion plane's X/Y frame
            // and is clipped by the start half-space. If the end is also mitred, the result is
            // clipped again by the end half-space. The final result is wrapped in an IfcCsgSolid.
            if(i.IsMiteredAtStart)
            {
                IfcBooleanClippingResult clip = new IfcBooleanClippingResult(new IfcExtrudedAreaSolid(profile, new Plane(axis.From, extrusionPlane.XAxis, extrusionPlane.YAxis), axis.Length, lines), new IfcHalfSpaceSolid(m, stpln, true, lines));
                if (lines != null)
                    lines.Add(clip.StepId);
                if (i.IsMiteredAtEnd)
                {
                    clip = new IfcBooleanClippingResult(clip, new IfcHalfSpaceSolid(m, endpln, true, lines));
                    if (lines != null)
                        lines.Add(clip.StepId);
                }
                IfcCsgSolid csg = new IfcCsgSolid(clip);
                if (lines != null)
                    lines.Add(csg.StepId);
                return csg;
            }
            else if (i.IsMiteredAtEnd)
            {
                // End mitre only: a single clip by the end half-space, wrapped in an IfcCsgSolid.
                IfcBooleanClippingResult clip = new IfcBooleanClippingResult(new IfcExtrudedAreaSolid(profile, new Plane(axis.From, extrusionPlane.XAxis, extrusionPlane.YAxis), axis.Length, lines), new IfcHalfSpaceSolid(m, endpln, true, lines));
                IfcCsgSolid csg = new IfcCsgSolid(clip);
                if (lines != null)
                {
                    lines.Add(clip.StepId);
                    lines.Add(csg.StepId);
                }
                return csg;
            }
            // No mitre: a plain extrusion from axis.From, with the axis length as depth.
            return new IfcExtrudedAreaSolid(profile, new Plane(axis.From, extrusionPlane.XAxis, extrusionPlane.YAxis), axis.Length, lines);
        }
        /// <summary>
        /// Prepares profile curves from a Rhino Extrusion. The mid-path profile defines a local
        /// plane centred on its bounding box, and every profile is mapped into that plane's
        /// coordinates. The returned axis is the path, shifted by the same offset as the plane
        /// origin. Curves come back largest first by bounding-box diagonal. A null mid-path profile
        /// returns null, with axis set to the unshifted path and pln left Unset.
        /// </summary>
        internal static List<Curve> GetProfileCurves(Extrusion extrusion, out Line axis, out Plane pln, double tol, double angleTol) 
        {
            Vector3d path = extrusion.PathEnd - extrusion.PathStart;
            Curve p0 = extrusion.Profile3d(0, 0.5);
            pln = Plane.Unset;
            axis = new Line(extrusion.PathStart, extrusion.PathEnd);
            if (p0 == null)
                return null;
            pln = extrusion.GetPathPlane(0.5);
            Plane p0pln = Plane.Unset;
            p0 = p0.DuplicateCurve();
            p0.TryGetPlane(out p0pln, tol);
            Polyline pl = new Polyline();
            // For a vertical path, the plane's X axis is reset to world X when any profile segment
            // runs along world X or Y. Y is signed by para, so the plane normal follows the path
            // direction.
            int para = path.IsParallelTo(Vector3d.ZAxis, angleTol);
            if (para != 0)
            {
                if (p0.TryGetPolyline( out pl))
                {
                    for (int i = 0; i < pl.SegmentCount; i++)
                    {
                        Line l = pl.SegmentAt(i);
                        Vector3d v = l.Direction;
                        if (v.IsParallelTo(Vector3d.XAxis, angleTol) != 0 || v.IsParallelTo(Vector3d.YAxis, angleTol) != 0)
                        {
                            pln = new Plane(pln.Origin, Vector3d.XAxis, para * Vector3d.YAxis);
                            break;
                        }
                    }
                    
                }
                else if (p0 is PolyCurve)
                {
                    PolyCurve pc = p0 as PolyCurve;
                    for (int i = 0; i < pc.SegmentCount; i++)
                    {
                        Vector3d v = pc.SegmentCurve(i).TangentAtStart;
                        if (v.IsParallelTo(Vector3d.XAxis, angleTol) != 0 || v.IsParallelTo(Vector3d.YAxis, angleTol) != 0)
                        {
                            pln = new Plane(pln.Origin, Vector3d.XAxis, para * Vector3d.YAxis);
                            break;
                        }
                    }
                }
            }
            // When the profile's own normal is not parallel to the path, the plane is rebuilt
            // perpendicular to the path and the profile is projected flat onto it.
            Vector3d pv = p0pln.ZAxis;
            if (pv.IsParallelTo(path, angleTol) == 0)
            {
                pln = new Plane(pln.Origin, path);
                p0.Transform(Transform.PlanarProjection(pln));
            }
            // Re-centres the plane on the middle of the profile's box in plane coordinates and
            // shifts the axis by the same vector. The profile is then mapped into this centred
            // frame.
            BoundingBox bb = p0.GetBoundingBox(pln);
            Point3d center = pln.PointAt(bb.Center.X, bb.Center.Y);
            Vector3d trans = center - pln.Origin;
            axis.Transform(Transform.Translation(trans));
            pln = new Plane(center, pln.XAxis, pln.YAxis);
            p0.Transform(Transform.ChangeBasis(Plane.WorldXY, pln));
            List<Curve> curves = new List<Curve>();
            curves.Add(p0);
            // The remaining profiles are also taken at mid-path, projected onto the plane, and
            // mapped into the same frame.
            Transform xform = Transform.PlanarProjection(pln), rever = Transform.ChangeBasis(Plane.WorldXY, pln);
            for (int i = 1; i < extrusion.ProfileCount; i++)
            {
                p0 = extrusion.Profile3d(i, 0.5);
                p0.Transform(xform);
                p0.Transform(rever);
                curves.Add(p0);
            }
            return curves.OrderByDescending(x => { BoundingBox b = x.GetBoundingBox(true); return b.Diagonal.Length; }).ToList();
        }
        /// <summary>
        /// Fits a Rhino Extrusion to a copy of the brep through ExtrusionBuilder, after optionally
        /// merging coplanar faces and splitting kinky faces. Breps with 150 or more faces are not
        /// tried, and any failure returns null.
        /// </summary>
        internal static Extrusion ExtrusionFromBrep(Brep brepToFit, double minDim, bool mergeCoplanar, double tol)
        {
            Brep brep = brepToFit.DuplicateBrep();
            if (brep != null)
            {
                int iCount = brep.Faces.Count;
                const int iSplitKinkyMax = 150;
                if (iCount < iSplitKinkyMax)
                {
                    if (mergeCoplanar)
                        brep.MergeCoplanarFaces(minDim);
                    brep.Faces.SplitKinkyFaces();
                    Extrusion extrusion = ExtrusionBuilder.CreateExtrusionFromBrep(brep, new ExtrusionBuilder.ExtrusionOptions(minDim) { SortDescending = true }, tol);
                    if (extrusion != null)
                        return extrusion;
                }
            }
            return null;
        }
        internal static IfcExtrudedAreaSolid CreateFromMesh(DatabaseIfc m, Mesh mesh, double minDim, double tol)
        {
            BoundingBox bb = mesh.GetBoundingBox(true);
            return null;
        }
        #endregion
    }
}
