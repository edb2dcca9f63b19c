using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Generic = System.Collections.Generic;
using ZenviNia.Ifc;

namespace ZenviNia.Structure.Props
{
    /// <summary>
    /// Catalogued tapered I section
    /// </summary>
    public class StructTapIProperties : StructBasePropertiesTypPerim
    {
        internal double WidthTop = 0, WidthBottom = 0, WebThickTop = 0, WebThickBottom = 0, FlangeThickBottom = 0, FlangeThickTop = 0;
        /// <summary>
        /// base(p) copies the inherited state, including the depth held in ShearCentreY; the six
        /// I-specific dimensions are then copied one by one.
        /// </summary>
        public StructTapIProperties(StructTapIProperties p) : base(p)
        {
            WidthTop = p.WidthTop; WidthBottom = p.WidthBottom; WebThickTop = p.WebThickTop; WebThickBottom = p.WebThickBottom; FlangeThickBottom = p.FlangeThickBottom; FlangeThickTop = p.FlangeThickTop; 
        }
        public StructTapIProperties(string name, double depth, double widthTop, double widthBot, double webThickTop, double webThickBot, double FlangeThickTop, double FlangeThickBot) : base(name)
        {
            // The depth argument is stored in ShearCentreY; every outline, interpolation and
            // string in this class reads depth from there.
            ShearCentreY = depth; WidthTop = widthTop; WidthBottom = widthBot; WebThickTop = webThickTop; WebThickBottom = webThickBot;
            // The inherited webThickness is set only when both web values agree within 0.00001,
            // for example 8 and 8.000005. For a real taper such as 8 and 12 it keeps whatever the
            // base constructor left.
            if (Math.Abs(webThickTop - webThickBot) < 0.00001)
                webThickness = WebThickTop;
            this.FlangeThickTop = FlangeThickTop; FlangeThickBottom = FlangeThickBot;
        }
        /// <summary>
        /// Interpolates linearly toward sect2. Scale 0 gives this section's sizes, 1 gives sect2's,
        /// and values outside 0 to 1 extrapolate; depths 300 and 400 at scale 0.5 give 350. Only
        /// the depth and the two flange widths move, while all four thicknesses are copied from
        /// this section. sect2 must be a StructTapIProperties: otherwise the as-cast yields null
        /// and reading its fields throws.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        { StructTapIProperties s2 = sect2 as StructTapIProperties;
            double depth = ShearCentreY + (s2.ShearCentreY - ShearCentreY) * scale,
                   width = WidthTop + (s2.WidthTop - WidthTop) * scale,
                   width2 = WidthBottom + (s2.WidthBottom - WidthBottom) * scale;
            return new StructTapIProperties("", depth, width, width2, WebThickTop, WebThickBottom, FlangeThickTop, FlangeThickBottom);
        }
        /// <summary>
        /// Multiplies the depth and both flange widths but keeps every plate thickness. Scale 0.5
        /// on a 400 deep section with 200 wide flanges gives 200 by 100 with unchanged plates. The
        /// result is unnamed.
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructTapIProperties("", ShearCentreY * scale, WidthTop * scale, WidthBottom * scale, WebThickTop, WebThickBottom, FlangeThickTop, FlangeThickBottom);
        }
        /// <summary>
        /// Unlike the single-argument extrapSect2d, this multiplies every dimension, thicknesses
        /// included, so the whole section grows or shrinks in proportion.
        /// </summary>
        public override StructBaseProperties scale(double scale)
        {
            return new StructTapIProperties("", ShearCentreY * scale, WidthTop * scale, WidthBottom * scale, WebThickTop * scale, WebThickBottom * scale, FlangeThickTop * scale, FlangeThickBottom * scale);
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            // The outline lies at X = 0, with Y across the width and Z up the depth, centred on
            // the web axis and on mid-depth. It runs clockwise from the top-left corner: across
            // the top, down the right side through both web roots, across the bottom and back up
            // the left side. It repeats the first point so the curve is closed.
            PolylineCurve pl = new PolylineCurve(new Generic.List<Point3d>()
                                            {new Point3d(0, -WidthTop/2, ShearCentreY/2),
                                                new Point3d(0, WidthTop/2, ShearCentreY/2),
                                                new Point3d(0, WidthTop/2, ShearCentreY/2-FlangeThickTop),
                                                new Point3d(0, WebThickTop/2, ShearCentreY/2-FlangeThickTop),
                                                new Point3d(0, WebThickBottom/2, -ShearCentreY/2+FlangeThickBottom),
                                                new Point3d(0, WidthBottom/2, -ShearCentreY/2+FlangeThickBottom),
                                                new Point3d(0, WidthBottom/2, -ShearCentreY/2),
                                                new Point3d(0, -WidthBottom/2, -ShearCentreY/2),
                                                new Point3d(0, -WidthBottom/2, -ShearCentreY/2+FlangeThickBottom),
                                                new Point3d(0, -WebThickBottom/2, -ShearCentreY/2+FlangeThickBottom),
                                                new Point3d(0, -WebThickTop/2, ShearCentreY/2-FlangeThickTop),
                                                new Point3d(0, -WidthTop/2, ShearCentreY/2-FlangeThickTop),
                                                new Point3d(0, -WidthTop/2, ShearCentreY/2) });
            Generic.List<Curve> crvs = new Generic.List<Curve>(new Curve[] { pl });
            // The single closed outline is passed on with forceSecCentroid and tol unchanged, and
            // the result replaces mGeom.
            mGeom = calcXSectFromCurve(crvs, null, forceSecCentroid, tol);
        }
        internal override bool ComputeFilletMeshes(double scale, ref Mesh fullMesh, ref Mesh openMesh, ref Mesh fullMeshSm, ref Mesh openMeshSm)
        {
            // Uses the same twelve corners, in the same order as the outline, without the closing
            // repeat. The edge pairs chain each vertex to the next and 11 back to 0.
            Generic.List<Point3d> vertices = new Generic.List<Point3d>(12);
            vertices.Add( new Point3d(0, -WidthTop/2, ShearCentreY/2));
            vertices.Add(                          new Point3d(0, WidthTop/2, ShearCentreY/2));
            vertices.Add(                          new Point3d(0, WidthTop/2, ShearCentreY/2-FlangeThickTop));
            vertices.Add(                          new Point3d(0, WebThickTop/2, ShearCentreY/2-FlangeThickTop));
            vertices.Add(                          new Point3d(0, WebThickBottom/2, -ShearCentreY/2+FlangeThickBottom));
            vertices.Add(                          new Point3d(0, WidthBottom/2, -ShearCentreY/2+FlangeThickBottom));
            vertices.Add(                          new Point3d(0, WidthBottom/2, -ShearCentreY/2));
            vertices.Add(                         new Point3d(0, -WidthBottom/2, -ShearCentreY/2));
            vertices.Add(                          new Point3d(0, -WidthBottom/2, -ShearCentreY/2+FlangeThickBottom));
            vertices.Add(                          new Point3d(0, -WebThickBottom/2, -ShearCentreY/2+FlangeThickBottom));
            vertices.Add(                          new Point3d(0, -WebThickTop/2, ShearCentreY/2-FlangeThickTop));
            vertices.Add(                         new Point3d(0, -WidthTop/2, ShearCentreY/2-FlangeThickTop) );
            Generic.List<int> faces = new Generic.List<int>(new int[] { 0,1,2, 11,10,3, 4,9,8, 5,6,7 });
            Generic.List<int> edges = new Generic.List<int>(new int[] { 0,1, 1,2, 2,3, 3,4, 4,5, 5,6, 6,7, 7,8, 8,9, 9,10, 10,11, 11,0 });
            // fullMesh gets the face indices, while openMesh gets the same vertices and edges with
            // an empty face list. Both Sm outputs are separate duplicates, so later changes to one
            // mesh do not reach its partner.
            fullMesh = GeomXsect.BuildStructMesh(new StructBaseProperties.StructSectMesh(vertices, faces, edges), 1);
            openMesh = GeomXsect.BuildStructMesh(new StructBaseProperties.StructSectMesh(vertices, new Generic.List<int>(), edges), 1);
            fullMeshSm = fullMesh.DuplicateMesh();
            openMeshSm = openMesh.DuplicateMesh();
            return true;
        }
        public override string ToString()
        {
            // Sections loaded from a catalogue show their catalogue name and nothing else.
            if (mIsCatalogue)
                return mName;
            // This exact comparison differs from the 0.00001 tolerance in the constructor and in
            // CreateProfileDef. Two web values that differ by a rounding error still print as
            // tapered here.
            bool symmetric = WebThickTop == WebThickBottom;
            // The prefix depends on whether the web is uniform. The values then follow in this
            // order, with the separator string after each one except the last: depth, top width,
            // bottom width, top web thickness, bottom web thickness (only when tapered), top
            // flange thickness, bottom flange thickness. All values use the current number format.
            return (symmetric ? StringTable.hdl(10477) : StringTable.hdl(10434)) + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + StringTable.hdl(11057) + WidthTop.ToString(valleBex.CurrentNumberFormat) + StringTable.hdl(11057) + WidthBottom.ToString(valleBex.CurrentNumberFormat) + StringTable.hdl(11057) + WebThickTop.ToString(valleBex.CurrentNumberFormat) + StringTable.hdl(11057) + (symmetric ? "" : WebThickBottom.ToString(valleBex.CurrentNumberFormat) + StringTable.hdl(11057)) + FlangeThickTop.ToString(valleBex.CurrentNumberFormat) + StringTable.hdl(11057) + FlangeThickBottom.ToString(valleBex.CurrentNumberFormat);
        }
        internal override IfcProfileDef CreateProfileDef(DatabaseIfc m, string name, double scale, Generic.List<int> stepIDs)
        {
            // The IFC database supplies the tolerance; 0.00001 is used when m is null.
            double tol = m == null ? 0.00001 : m.Tolerance;
            if (Math.Abs(WebThickBottom - WebThickTop) < tol)
            {
                // Arguments, each multiplied by scale: bottom width, Depth, web thickness, bottom
                // flange thickness, top width. The top flange thickness is written only when it
                // differs from the bottom one by more than tol.
                IfcAsymmetricIShapeProfileDef ssp = new IfcAsymmetricIShapeProfileDef(m, name, WidthBottom * scale, Depth * scale, WebThickBottom * scale, FlangeThickBottom * scale, WidthTop * scale);
                if (Math.Abs(FlangeThickTop - FlangeThickBottom) > tol)
                    ssp.TopFlangeThickness = FlangeThickTop * scale;
                return ssp;
            }
            else
            {
                // A tapered web is written as an explicit closed polyline. X runs across the width
                // and Y up the depth, centred as in the Rhino outline. The 13 points run
                // counter-clockwise from the bottom-right web root, up the right face of the web
                // and round the top flange, and return to that same point to close the loop.
                Generic.List<IfcCartesianPoint> profile = new Generic.List<IfcCartesianPoint>();
                profile.Add(new IfcCartesianPoint(m, new Point2d(WebThickBottom / 2 * scale, (-Depth / 2 + FlangeThickBottom) * scale)));
                profile.Add(new IfcCartesianPoint(m, new Point2d(WebThickTop / 2 * scale, (Depth / 2 - FlangeThickTop) * scale)));
                profile.Add(new IfcCartesianPoint(m, new Point2d(WidthTop / 2 * scale, (Depth / 2 - FlangeThickTop) * scale)));
                profile.Add(new IfcCartesianPoint(m, new Point2d(WidthTop / 2 * scale, Depth / 2 * scale)));
                profile.Add(new IfcCartesianPoint(m, new Point2d(-WidthTop / 2 * scale, Depth / 2 * scale)));
                profile.Add(new IfcCartesianPoint(m, new Point2d(-WidthTop / 2 * scale, (Depth / 2 - FlangeThickTop) * scale)));
                profile.Add(new IfcCartesianPoint(m, new Point2d(-WebThickTop / 2 * scale, (Depth / 2 - FlangeThickTop) * scale)));
                profile.Add(new IfcCartesianPoint(m, new Point2d(-WebThickBottom / 2 * scale, (-Depth / 2 + FlangeThickBottom) * scale)));
                profile.Add(new IfcCartesianPoint(m, new Point2d(-WidthBottom / 2 * scale, (-Depth / 2 + FlangeThickBottom) * scale)));
                profile.Add(new IfcCartesianPoint(m, new Point2d(-WidthBottom / 2 * scale, -Depth / 2 * scale)));
                profile.Add(new IfcCartesianPoint(m, new Point2d(WidthBottom / 2 * scale, -Depth / 2 * scale)));
                profile.Add(new IfcCartesianPoint(m, new Point2d(WidthBottom / 2 * scale, (-Depth / 2 + FlangeThickBottom) * scale)));
                profile.Add(new IfcCartesianPoint(m, new Point2d(WebThickBottom / 2 * scale, (-Depth / 2 + FlangeThickBottom) * scale)));
                // Step ids are appended in creation order: all points, then the polyline, then the
                // profile.
                stepIDs.AddRange(profile.ConvertAll(x => x.StepId));
                IfcPolyline polyline = new IfcPolyline(profile);
                stepIDs.Add(polyline.StepId);
                IfcProfileDef profileDef = new IfcArbitraryClosedProfileDef(name, polyline);
                stepIDs.Add(profileDef.StepId);
                return profileDef;
            }
        }
    }
    /// <summary>
    /// Catalogued tapered Tee section
    /// </summary>
    public class StructTapTeeProperties : StructBasePropertiesTypPerim
    {
        /// <summary>
        /// Web thickness just under the flange and at the web tip. The flange thickness is held in
        /// the inherited flangeThickness, depth in ShearCentreY and flange width in ShearCentreZ.
        /// </summary>
        internal double WebThickTop = 0, WebThickBottom = 0;
        public StructTapTeeProperties(StructTapTeeProperties p) : base(p)
        {
            // The flange thickness is read through the FlangeThickness property of p and stored in
            // the flangeThickness field.
            WebThickTop = p.WebThickTop; WebThickBottom = p.WebThickBottom; flangeThickness = p.FlangeThickness;
        }
        public StructTapTeeProperties(string name, double depth, double width, double webThickTop, double webThickBot, double flangeThick) : base(name)
        {
            ShearCentreY = depth; ShearCentreZ = width; WebThickTop = webThickTop; WebThickBottom = webThickBot; flangeThickness = flangeThick;
        }
        /// <summary>
        /// Fills the section from one catalogue row whose columns are indexed by IG.tapTNames. The
        /// row has a single web column, tw1, so both web values receive it and the section is
        /// stored untapered. The remaining columns are section constants taken as given. dims needs
        /// at least 18 entries, because Iw is index 17.
        /// </summary>
        public StructTapTeeProperties(string name, double[] dims) : base(name)
        {
            weight = dims[(int)IG.tapTNames.weight_tap];
            ShearCentreY = dims[(int)IG.tapTNames.h];
            ShearCentreZ = dims[(int)IG.tapTNames.bf];
            WebThickBottom = WebThickTop = dims[(int)IG.tapTNames.tw1];
            flangeThickness = dims[(int)IG.tapTNames.tf];
            CrossSectionArea = dims[(int)IG.tapTNames.A];
            MomentOfInertiaY = dims[(int)IG.tapTNames.Iy];
            Welyy = dims[(int)IG.tapTNames.Wely];
            Wplyy = dims[(int)IG.tapTNames.Wply];
            RadiusOfGyrationY = dims[(int)IG.tapTNames.iy];
            ShearAreaZ = dims[(int)IG.tapTNames.Avz_tap];
            MomentOfInertiaZ = dims[(int)IG.tapTNames.Iz];
            Welzz = dims[(int)IG.tapTNames.Welz];
            PlasticSectionModulusZ = dims[(int)IG.tapTNames.Wplz];
            RadiusOfGyrationZ = dims[(int)IG.tapTNames.iz];
            SectionShapeFactor = dims[(int)IG.tapTNames.Wt];
            TorsionalConstant = dims[(int)IG.tapTNames.It];
            WarpingConstant = dims[(int)IG.tapTNames.Iw];
        }
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructTapTeeProperties s2 = sect2 as StructTapTeeProperties;
            double depth = ShearCentreY + (s2.ShearCentreY - ShearCentreY) * scale,
                   width = ShearCentreZ + (s2.ShearCentreZ - ShearCentreZ) * scale;
            return new StructTapTeeProperties("", depth, width, WebThickTop, WebThickBottom, flangeThickness);
        }
        public override StructBaseProperties extrapSect2d(double scale)
        {
            // Scales the depth and flange width and keeps the web and flange thicknesses; scale
            // below scales all five.
            return new StructTapTeeProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickTop, WebThickBottom, flangeThickness);
        }
        public override StructBaseProperties scale(double scale)
        {
            return new StructTapTeeProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickTop * scale, WebThickBottom * scale, flangeThickness * scale);
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            // The flange is at the top and Z is centred on mid-depth. The outline starts at the
            // top-right corner and runs across the top to the left, down the flange edge, then
            // down the left face of the web to its tip. It crosses the tip and climbs the right
            // face, where the web is WebThickBottom wide at the tip and WebThickTop under the
            // flange. The first point is repeated to close.
            Generic.List<Point3d> corners = new Generic.List<Point3d>();
            corners.Add(new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2));
            corners.Add(new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2));
            corners.Add(new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2 - FlangeThickness));
            corners.Add(new Point3d(0, -WebThickTop / 2, ShearCentreY / 2 - FlangeThickness));
            corners.Add(new Point3d(0, -WebThickBottom / 2, -ShearCentreY / 2));
            corners.Add(new Point3d(0, WebThickBottom / 2, -ShearCentreY / 2));
            corners.Add(new Point3d(0, WebThickTop / 2, ShearCentreY / 2 - FlangeThickness));
            corners.Add(new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2 - FlangeThickness));
            corners.Add(new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2));
            Generic.List<Curve> crvs = new Generic.List<Curve>(new Curve[] { new PolylineCurve(corners) });
            mGeom = calcXSectFromCurve(crvs, null, forceSecCentroid, tol);
        }
        internal override bool ComputeFilletMeshes(double scale, ref Mesh fullMesh, ref Mesh openMesh, ref Mesh fullMeshSm, ref Mesh openMeshSm)
        {
            // The eight outline corners, without the closing repeat; the edge pairs chain them in
            // order and 7 back to 0.
            Generic.List<Point3d> vertices = new Generic.List<Point3d>(8);
            vertices.Add(new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2));
            vertices.Add(new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2));
            vertices.Add(new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2 - FlangeThickness));
            vertices.Add(new Point3d(0, -WebThickTop / 2, ShearCentreY / 2 - FlangeThickness));
            vertices.Add(new Point3d(0, -WebThickBottom / 2, -ShearCentreY / 2));
            vertices.Add(new Point3d(0, WebThickBottom / 2, -ShearCentreY / 2));
            vertices.Add(new Point3d(0, WebThickTop / 2, ShearCentreY / 2 - FlangeThickness));
            vertices.Add(new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2 - FlangeThickness));

            Generic.List<int> faces = new Generic.List<int>(new int[] { 0,1,2, 7,3, 4,5,6 });
            Generic.List<int> edges = new Generic.List<int>(new int[] { 0,1, 1,2, 2,3, 3,4, 4,5, 5,6, 6,7, 7,0 });
            fullMesh = GeomXsect.BuildStructMesh(new StructBaseProperties.StructSectMesh(vertices, faces, edges), 1);
            openMesh = GeomXsect.BuildStructMesh(new StructBaseProperties.StructSectMesh(vertices, new Generic.List<int>(), edges), 1);
            fullMeshSm = fullMesh.DuplicateMesh();
            openMeshSm = openMesh.DuplicateMesh();
            return true;
        }
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            bool symmetric = WebThickTop == WebThickBottom;
            // Here the separator comes before the optional bottom web value, so the text stays
            // evenly separated either way: prefix, depth, flange width, top web, bottom web if
            // tapered, then flange thickness.
            return (symmetric ? StringTable.hdl(10486) : StringTable.hdl(10456)) + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + StringTable.hdl(10540) + ShearCentreZ.ToString(valleBex.CurrentNumberFormat) + StringTable.hdl(10540) + WebThickTop.ToString(valleBex.CurrentNumberFormat) + (symmetric ? "" : StringTable.hdl(10540) + WebThickBottom.ToString(valleBex.CurrentNumberFormat)) + StringTable.hdl(10540) + FlangeThickness.ToString(valleBex.CurrentNumberFormat);
        }
        internal override IfcProfileDef CreateProfileDef(DatabaseIfc m, string name, double scale, Generic.List<int> stepIDs)
        {
            // A tapered web has no parametric IFC form here. The method returns null and adds
            // nothing to stepIDs, so callers must expect null. The fixed 0.00001 tolerance does
            // not use m.
            if (Math.Abs((WebThickTop) - WebThickBottom) >= 0.00001)
                return null;
            // Arguments, each multiplied by scale: depth, flange width, web thickness, flange
            // thickness.
            IfcTShapeProfileDef profileDef = new IfcTShapeProfileDef(m, name, ShearCentreY * scale, ShearCentreZ * scale, WebThickBottom * scale, flangeThickness * scale);
            stepIDs.Add(profileDef.StepId);
            return profileDef;
        }
    }
    /// <summary>
    /// Catalogued tapered angle section
    /// </summary>
    public class StructTapAngProperties : StructBasePropertiesTypPerim
    {
        /// <summary>
        /// Thickness of the upright leg at its tip and where it meets the horizontal leg. The
        /// upright leg length is held in ShearCentreY and the horizontal leg length in
        /// ShearCentreZ.
        /// </summary>
        internal double WebThickTop = 0, WebThickBottom = 0;
        public StructTapAngProperties(StructTapAngProperties p) : base(p)
        {
            WebThickTop = p.WebThickTop; WebThickBottom = p.WebThickBottom; flangeThickness = p.FlangeThickness;
        }
        public StructTapAngProperties(string name, double depth, double width, double webThickTop, double webThickBot, double flangeThick) : base(name)
        {
            ShearCentreY = depth; ShearCentreZ = width; WebThickTop = webThickTop; WebThickBottom = webThickBot; flangeThickness = flangeThick;
        }
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            // Interpolates only the two leg lengths and keeps all thicknesses; sect2 must be a
            // StructTapAngProperties.
            StructTapAngProperties s2 = sect2 as StructTapAngProperties;
            double depth = ShearCentreY + (s2.ShearCentreY - ShearCentreY) * scale, width = ShearCentreZ + (s2.ShearCentreZ - ShearCentreZ) * scale;
            return new StructTapAngProperties("", depth, width, WebThickTop, WebThickBottom, flangeThickness);
        }
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructTapAngProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickTop, WebThickBottom, flangeThickness);
        }
        public override StructBaseProperties scale(double scale)
        {
            return new StructTapAngProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickTop * scale, WebThickBottom * scale, flangeThickness * scale);
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            Generic.List<Point3d> corners = new Generic.List<Point3d>();
            corners.Add(new Point3d(0, -WebThickTop, ShearCentreY));
            corners.Add(new Point3d(0, 0, ShearCentreY));
            corners.Add(new Point3d(0, 0, 0));
            corners.Add(new Point3d(0, -ShearCentreZ, 0));
            corners.Add(new Point3d(0, -ShearCentreZ, flangeThickness));
            corners.Add(new Point3d(0, -WebThickBottom, flangeThickness));
            corners.Add(new Point3d(0, -WebThickTop, ShearCentreY));
            Generic.List<Curve> crvs = new Generic.List<Curve>(new Curve[] { new PolylineCurve(corners) });
            mGeom = calcXSectFromCurve(crvs, null, forceSecCentroid, tol);
        }
        internal override bool ComputeFilletMeshes(double scale, ref Mesh fullMesh, ref Mesh openMesh, ref Mesh fullMeshSm, ref Mesh openMeshSm)
        {
            Generic.List<Point3d> vertices = new Generic.List<Point3d>(6);
            vertices.Add(new Point3d(0, -WebThickTop, ShearCentreY));
            vertices.Add(new Point3d(0, 0, ShearCentreY));
            vertices.Add(new Point3d(0, 0, 0));
            vertices.Add(new Point3d(0, -ShearCentreZ, 0));
            vertices.Add(new Point3d(0, -ShearCentreZ, flangeThickness));
            vertices.Add(new Point3d(0, -WebThickBottom, flangeThickness));
            vertices.Add(new Point3d(0, -WebThickTop, ShearCentreY));
            // The face indices form two groups of four that share the line from vertex 2, the
            // outer corner, to vertex 5, the inner corner. Group 0,1,2,5 covers the upright leg
            // and group 5,2,3,4 covers the horizontal leg.
            Generic.List<int> faces = new Generic.List<int>(new int[] { 0, 1, 2, 5, 5, 2, 3, 4 });
            // The edges chain vertices 0 to 5 and close with 5 back to 0.
            Generic.List<int> edges = new Generic.List<int>(new int[] { 0,1, 1,2, 2,3, 3,4, 4,5, 5,0 });
            fullMesh = GeomXsect.BuildStructMesh(new StructBaseProperties.StructSectMesh(vertices, faces, edges), 1);
            openMesh = GeomXsect.BuildStructMesh(new StructBaseProperties.StructSectMesh(vertices, new Generic.List<int>(), edges), 1);
            fullMeshSm = fullMesh.DuplicateMesh();
            openMeshSm = openMesh.DuplicateMesh();
            return true;
        }
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            return StringTable.hdl(10565) + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + StringTable.hdl(13327) + ShearCentreZ.ToString(valleBex.CurrentNumberFormat) + StringTable.hdl(13327) + WebThickTop.ToString(valleBex.CurrentNumberFormat) + StringTable.hdl(13327) + WebThickBottom.ToString(valleBex.CurrentNumberFormat) + StringTable.hdl(13327) + flangeThickness.ToString(valleBex.CurrentNumberFormat);
        }
    }
  /// <summary>
  /// Column layout of a tapered section's catalogue row (the dims array): weight, section sizes,
  /// then the section constants in the order the I-section catalogue row uses.
  /// </summary>
  internal static class IG
  {
    /// <summary>
    /// Each member's position is the column index read by the StructTapTeeProperties array
    /// constructor, from weight_tap at 0 to Iw at 17. Reordering or inserting members changes which
    /// value lands in which property.
    /// </summary>
    internal enum tapTNames
    {
      weight_tap, h, bf, tw1, tf, A, Iy, Wely, Wply, iy, Avz_tap, Iz, Welz, Wplz, iz, Wt, It, Iw
    }
  }
}
