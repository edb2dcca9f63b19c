using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Display;
using ZenviNia.Ifc;
using Karamba.Geometry;
using Karamba.CrossSections;
using Rhino.Collections;


namespace ZenviNia.Structure.Props
{
    /// <summary>
    /// A pair of base angles placed back to back. The second angle is a mirror copy across the ZX
    /// plane, and the two are pushed apart by Spacing.
    /// </summary>
    public class StructAngleDoubleProperties : StructAngleProperties
    {
        /// <summary>
        /// Gap between the two angles. The geometry moves each copy by half of it, so zero leaves
        /// them touching at the mirror plane.
        /// </summary>
        internal double Spacing;
        public StructAngleDoubleProperties() : base() { }
        public StructAngleDoubleProperties(string name, double depth, double width, double webThick, double flangeThick, double spacing) : base(name, depth, width, webThick, flangeThick) { Spacing = spacing; }
        public StructAngleDoubleProperties(StructAngleDoubleProperties p) : base(p) { Spacing = p.Spacing; }
        /// <summary>
        /// dims needs at least seven entries, in the order depth, width, web thickness, flange
        /// thickness, fillet radius, edge radius, spacing. This constructor sets mName directly
        /// instead of passing the name to a base constructor.
        /// </summary>
        public StructAngleDoubleProperties(string name, double[] dims) { mName = name; ShearCentreY = dims[0]; ShearCentreZ = dims[1]; webThickness = dims[2]; flangeThickness = dims[3]; FilletRadiusValue = dims[4]; EdgeRadiusValue = dims[5]; Spacing = dims[6]; }
        /// <summary>
        /// Linear interpolation between this section and sect2. Depth 100 and 200 with scale 0.5
        /// gives 100 + 100 * 0.5 = 150. Thicknesses and Spacing are kept from this section, and the
        /// cast throws if sect2 is a different type.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructAngleDoubleProperties p2 = (StructAngleDoubleProperties)sect2;
            double d = ShearCentreY + (p2.ShearCentreY - ShearCentreY) * scale;
            double c = ShearCentreZ + (p2.ShearCentreZ - ShearCentreZ) * scale;
            double w = WebThickness, f = FlangeThickness;
            return new StructAngleDoubleProperties("", d, c, w, f, Spacing);
        }
        /// <summary>
        /// Only depth and width are multiplied; thicknesses and Spacing stay as they are.
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructAngleDoubleProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickness, FlangeThickness, Spacing);
        }
        /// <summary>
        /// Multiplies all five dimensions by the same factor. The new instance gets an empty name
        /// and does not take the fillet or edge radius, because this constructor has no parameters
        /// for them.
        /// </summary>
        public override StructBaseProperties scale(double scale)
        {
            return new StructAngleDoubleProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickness * scale, FlangeThickness * scale, Spacing * scale);
        }
        /// <summary>
        /// Builds both angles from the base angle curve. The first list passed to
        /// calcXSectFromCurve holds the getCurve(true) copies and the second holds the
        /// getCurve(false) copies.
        /// </summary>
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            Curve curve = getCurve(true);
            // Mirroring in WorldXY flips Z. The shift then moves the angle by half the width in Y,
            // so that the mirror across WorldZX lands the second copy on the opposite side.
            curve.Transform(Rhino.Geometry.Transform.Mirror(Plane.WorldXY));
            curve.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(0, ShearCentreZ / 2, 0)));
            // The duplicate is taken before the Spacing shift, so it mirrors about Y = 0. Each
            // copy then moves half the gap away from the other. With width 80 and Spacing 10, the
            // offsets are +40 + 5 = +45 and -40 - 5 = -45.
            Curve curve2 = curve.DuplicateCurve();
            curve2.Transform(Rhino.Geometry.Transform.Mirror(Plane.WorldZX));
            if (Spacing != 0)
            {
                curve.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(0, Spacing / 2, 0)));
                curve2.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(0, -Spacing / 2, 0)));
            }
            List<Curve> list = new List<Curve>(new Curve[] { curve, curve2 });
            // Repeats the same mirror, offset and spacing steps for the getCurve(false) curve.
            // This keeps both lists aligned.
            curve = getCurve(false);
            curve.Transform(Rhino.Geometry.Transform.Mirror(Plane.WorldXY));
            curve.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(0, ShearCentreZ / 2, 0)));
            curve2 = curve.DuplicateCurve();
            curve2.Transform(Rhino.Geometry.Transform.Mirror(Plane.WorldZX));
            if (Spacing != 0)
            {
                curve.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(0, Spacing / 2, 0)));

                curve2.Transform(Rhino.Geometry.Transform.Translation(new Vector3d(0, -Spacing / 2, 0)));
            }
            mGeom = calcXSectFromCurve(list, new List<Curve>(new Curve[] { curve, curve2 }), forceSecCentroid, tol);
        }

        /// <summary>
        /// Approximates the section with an eight-point T-shaped outline in the YZ plane at x = 0.
        /// It does not use Spacing. part and outer get the interior grouping, inner and ptsMesh get
        /// an empty one, and the method always returns true.
        /// </summary>
        internal override bool ComputeFilletMeshes(double scale, ref Mesh part, ref Mesh inner, ref Mesh outer, ref Mesh ptsMesh)
        {
            List<Point3d> pts = new List<Point3d>(8);
            // The top edge spans -ShearCentreZ to +ShearCentreZ, which is twice the half-width
            // used in genGeomXSectWorker. The web runs from the underside of the flange down to
            // -ShearCentreY/2.
            pts.Add(new Point3d(0, -ShearCentreZ, ShearCentreY / 2));
            pts.Add(new Point3d(0, ShearCentreZ, ShearCentreY / 2));
            pts.Add(new Point3d(0, ShearCentreZ, ShearCentreY/2 - FlangeThickness));
            pts.Add(new Point3d(0, WebThickness, ShearCentreY / 2 - FlangeThickness));
            pts.Add(new Point3d(0, WebThickness, -ShearCentreY/2));
            pts.Add(new Point3d(0, -WebThickness, -ShearCentreY / 2));
            pts.Add(new Point3d(0, -WebThickness, ShearCentreY/2 - FlangeThickness));
            pts.Add(new Point3d(0, -ShearCentreZ, ShearCentreY / 2 - FlangeThickness));
            // Points 0, 1, 2, 7 bound the flange rectangle and points 3, 4, 5, 6 bound the web
            // rectangle below it.
            List<int> intmesh = new List<int>(new int[] { 0, 1, 2, 7, 3, 4, 5, 6 });
            // Pairs of consecutive point indices form eight edges, and the last edge, 7 to 0,
            // closes the loop.
            List<int> crvIndices = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 0} );
            StructSectMesh sm = new StructSectMesh(pts, intmesh, crvIndices);
            part = GeomXsect.BuildStructMesh(sm, scale);
            sm = new StructSectMesh(pts, new List<int>(), crvIndices);
            inner = GeomXsect.BuildStructMesh(sm, scale);
            // ptsMesh and outer are copies, so later changes to one mesh do not touch the other.
            ptsMesh = inner.DuplicateMesh();
            outer = part.DuplicateMesh();
            return true;
        }
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            // Non-catalogue label in the form "L depth x width x web x flange". Spacing does not
            // appear, so two double angles that differ only in gap get the same label.
            return "L " + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + " x "+ ShearCentreZ.ToString(valleBex.CurrentNumberFormat) + " x "+ WebThickness.ToString(valleBex.CurrentNumberFormat) + " x "+ FlangeThickness.ToString(valleBex.CurrentNumberFormat);
        }
        /// <summary>
        /// Places the base angle profile, named "LEGA", with its origin at -(Spacing + width) / 2 *
        /// scale and its x direction reversed. For example, Spacing 10, width 80 and scale 0.001
        /// give -0.045. A mirrored copy named "LEGB" is added, and both are wrapped in a composite
        /// under name.
        /// </summary>
        internal override IfcProfileDef CreateProfileDef(DatabaseIfc m, string name, double scale, List<int> owhList)
        {
            IfcCartesianPoint cp = new IfcCartesianPoint(m, -(Spacing + ShearCentreZ) / 2 * scale, 0);
            IfcDirection id = new IfcDirection(m, -1, 0);
            IfcAxis2Placement2D axis = new IfcAxis2Placement2D(cp); axis.RefDirection = id;
            IfcParameterizedProfileDef p1 = base.CreateProfileDef(m, "LEGA", scale, owhList) as IfcParameterizedProfileDef;
            p1.Position = axis;
            // Each new entity's StepId is appended in creation order after whatever the base call
            // added. The composite profile comes last.
            owhList.Add(cp.StepId); owhList.Add(id.StepId); owhList.Add(axis.StepId);
            IfcMirroredProfileDef p2 = new IfcMirroredProfileDef(p1, "LEGB");
            owhList.Add(p2.StepId);
            IfcCompositeProfileDef p = new IfcCompositeProfileDef(name, p1, p2);
            owhList.Add(p.StepId);
            return p;
        }
    }
    public class StructIProperties : StructBasePropertiesTypPerim
    {
        /// <summary>
        /// Fixed at 0, so CreateProfileDef never sets a flange edge radius.
        /// </summary>
        public double FlangeEdgeRadius { get { return 0; } }
        public double RootRadius { get { return RootRadiusValue; } }
        internal double RootRadiusValue;//RootFilletRadius
        internal StructPropSec.TYPE WeldType = StructPropSec.TYPE.WELDED;
        public StructIProperties() : base("") { } 
        public StructIProperties(StructIProperties p) : base(p) { RootRadiusValue = p.RootRadiusValue; }
        /// <summary>
        /// Fills in only properties that are still zero, so catalogue values read from dims are
        /// kept. For depth 200, width 100, web 6, flange 10 and radius 0: area = 2 * 100 * 10 + 6 *
        /// 180 = 3080.
        /// </summary>
        public override void computeAttributes()
        {
            // The last term adds the four root-fillet corners, each a square of side r minus a
            // quarter circle of radius r.
            if (CrossSectionArea == 0)
                CrossSectionArea = 2 * ShearCentreZ * flangeThickness + webThickness * (ShearCentreY - 2 * flangeThickness) + 4 * (Math.Pow(RootRadius, 2) * (1 - Math.PI / 4));
            // Full bounding rectangle minus the two side voids. With the numbers above: (100 *
            // 200^3 - 94 * 180^3) / 12 ≈ 2.098e7.
            if (MomentOfInertiaY == 0)
                MomentOfInertiaY = (ShearCentreZ * Math.Pow(ShearCentreY, 3) - (ShearCentreZ - webThickness) * Math.Pow((ShearCentreY - 2 * flangeThickness), 3)) / 12;
            if (MomentOfInertiaZ == 0)
                MomentOfInertiaZ = (2 * flangeThickness * Math.Pow(ShearCentreZ, 3) + (ShearCentreY - 2 * flangeThickness) * Math.Pow(webThickness, 3) ) / 12;
            // Thin-wall sum of b t^3 / 3. Here the web length is taken as depth minus one flange
            // thickness.
            if (TorsionalConstant == 0)
                TorsionalConstant = (2 * ShearCentreZ * Math.Pow(flangeThickness, 3) + (ShearCentreY - flangeThickness) * Math.Pow(webThickness, 3)) / 3;
            if (Asz == 0)
                Asz = 0.8616666666666667 * webThickness * (ShearCentreY - flangeThickness);
            // Five-sixths of the combined area of the two flanges.
            if (Asy == 0)
                Asy = 5.0 / 6 * flangeThickness * 2 * ShearCentreZ;
        }
        public StructIProperties(string name, double depth, double width, double webThick, double FlangeThick, double rootRadius) : base(name)
        { ShearCentreY = depth; ShearCentreZ = width; webThickness = webThick; flangeThickness = FlangeThick; RootRadiusValue = rootRadius; }
        /// <summary>
        /// dims starts with weight, depth, width, web, flange and root radius. Any longer array
        /// must reach index 18, because it also supplies area, the section moduli, the radii of
        /// gyration, the shape factor, and the torsion and warping constants.
        /// </summary>
        public StructIProperties(string name, double[] dims) : base(name)
        {
            weight = dims[0]; ShearCentreY = dims[1]; ShearCentreZ = dims[2]; webThickness = dims[3]; flangeThickness = dims[4]; RootRadiusValue = dims[5];
            if (dims.Length > 6)
            {
                CrossSectionArea = dims[6]; MomentOfInertiaY = dims[7]; Welyy = dims[8]; Wplyy = dims[9]; RadiusOfGyrationY = dims[10]; ShearAreaZ = dims[11];
                MomentOfInertiaZ = dims[12]; Welzz = dims[13]; PlasticSectionModulusZ = dims[14]; RadiusOfGyrationZ = dims[15]; SectionShapeFactor = dims[16];
                TorsionalConstant = dims[17]; WarpingConstant = dims[18];
            }
        }
        /// <summary>
        /// Interpolates depth and width only. Web, flange and root radius are taken from this
        /// section.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale) 
        {
            StructIProperties p2 = (StructIProperties)sect2;
            double d = ShearCentreY + (p2.ShearCentreY - ShearCentreY) * scale;
            double f = ShearCentreZ + (p2.ShearCentreZ - ShearCentreZ) * scale;
            return new StructIProperties("", d, f, webThickness, flangeThickness, RootRadiusValue);
        }
        public override StructBaseProperties extrapSect2d(double scale) { return new StructIProperties("", ShearCentreY * scale, ShearCentreZ * scale, webThickness, flangeThickness, RootRadiusValue); }
        public override StructBaseProperties scale(double scale)
        {
            return new StructIProperties("", ShearCentreY * scale, ShearCentreZ * scale, webThickness * scale, flangeThickness * scale, RootRadiusValue * scale);
        }
        /// <summary>
        /// Area and Perimeter carry the Z extents +depth/2 and -depth/2, and Ordinates holds the
        /// inner flange faces. For depth 200 and flange 10 this gives 100, -100 and {90, -90}.
        /// </summary>
        internal override SectionBuffer GetProfileData()
        {
            SectionBuffer t1 = new SectionBuffer();            
            { t1.Area = 0.5 * ShearCentreY; t1.Perimeter = -0.5 * ShearCentreY; t1.Ordinates = new double[] { 0.5 * ShearCentreY - flangeThickness, -0.5 * ShearCentreY + flangeThickness }; }
            return t1;
        }
        /// <summary>
        /// The same layout across Y: ±width/2 as the extents and the two web faces at ±web/2.
        /// </summary>
        internal override SectionBuffer GetSectionGeometry()
        {
            SectionBuffer t1 = new SectionBuffer();
            { t1.Area = 0.5 * ShearCentreZ; t1.Perimeter = -0.5 * ShearCentreZ; t1.Ordinates = new double[] { webThickness * 0.5, -webThickness * 0.5 }; }
            return t1;
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            PolyCurve edgeArc = new PolyCurve();
            double d = double.IsNaN(RootRadiusValue) ? 0 : RootRadiusValue;
            Point3d p = new Point3d(0, webThickness / 2, -ShearCentreY / 2 + flangeThickness + d);
            Point3d p2 = new Point3d(0, webThickness / 2, ShearCentreY / 2 - flangeThickness - d);
            LineCurve lc = new LineCurve(p, p2);
            edgeArc.Append(lc);
            // Each fillet is a three-point arc through a midpoint inset by d *
            // MathConstants.InsetFraction along both axes. When d is 0 the arc is skipped, and p
            // is set to the corner so the next line starts there.
            if (d > 0)
            {
                Point3d mid = new Point3d(0, webThickness / 2 + d * MathConstants.InsetFraction, ShearCentreY / 2 - flangeThickness - d * MathConstants.InsetFraction);
                p = new Point3d(0, webThickness / 2 + d, ShearCentreY / 2 - flangeThickness);
                ArcCurve arc = new ArcCurve(new Arc(p2, mid, p));
                edgeArc.Append(arc);
            }
            else
                p = p2;
            p2 = new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2 - flangeThickness);
            lc = new LineCurve(p, p2);
            edgeArc.Append(lc);
            p = new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2);
            lc = new LineCurve(p2, p);
            edgeArc.Append(lc);
            p2 = new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2);
            lc = new LineCurve(p, p2);
            edgeArc.Append(lc);
            p = new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2 - flangeThickness);
            lc = new LineCurve(p2, p);
            edgeArc.Append(lc);
            p2 = new Point3d(0, -webThickness / 2 - d, ShearCentreY / 2 - flangeThickness);
            lc = new LineCurve(p, p2);
            edgeArc.Append(lc);
            if (d > 0)
            {
                Point3d mid = new Point3d(0, -webThickness / 2 - d * MathConstants.InsetFraction, ShearCentreY / 2 - flangeThickness - d * MathConstants.InsetFraction);
                p = new Point3d(0, -webThickness / 2, ShearCentreY / 2 - flangeThickness - d);
                ArcCurve arc = new ArcCurve(new Arc(p2, mid, p));
                edgeArc.Append(arc);
            }
            else
                p = p2;
            p2 = new Point3d(0, -webThickness / 2, -ShearCentreY / 2 + flangeThickness + d);
            lc = new LineCurve(p, p2);
            edgeArc.Append(lc);
            if (d > 0)
            {
                Point3d mid = new Point3d(0, -webThickness / 2 - d * MathConstants.InsetFraction, -ShearCentreY / 2 + flangeThickness + d * MathConstants.InsetFraction);
                p = new Point3d(0, -webThickness / 2 - d, -ShearCentreY / 2 + flangeThickness);
                ArcCurve arc = new ArcCurve(new Arc(p2, mid, p));
                edgeArc.Append(arc);
            }
            else
                p = p2;
            p2 = new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2 + flangeThickness);
            lc = new LineCurve(p, p2);
            edgeArc.Append(lc);
            p = new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2);
            lc = new LineCurve(p2, p);
            edgeArc.Append(lc);
            p2 = new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2);
            lc = new LineCurve(p, p2);
            edgeArc.Append(lc);
            p = new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2 + flangeThickness);
            lc = new LineCurve(p2, p);
            edgeArc.Append(lc);
            p2 = new Point3d(0, webThickness / 2 + d, -ShearCentreY / 2 + flangeThickness);
            lc = new LineCurve(p, p2);
            edgeArc.Append(lc);
            if (d > 0)
            {
                Point3d mid = new Point3d(0, webThickness / 2 + d * MathConstants.InsetFraction, -ShearCentreY / 2 + flangeThickness + d * MathConstants.InsetFraction);
                // The last arc ends exactly at the first point of the outline, which closes the
                // PolyCurve without an extra segment.
                ArcCurve arc = new ArcCurve(new Arc(p2, mid, new Point3d(0, webThickness / 2, -ShearCentreY / 2 + flangeThickness + d)));
                edgeArc.Append(arc);
            }
            List<Curve> curves = new List<Curve>(new Curve[] { edgeArc});
            // Inner outline made of the same vertices as the outer one, with each arc replaced by
            // its chord. In both branches the last point added equals the first, so the polyline
            // is closed.
            Polyline intMesh = new Polyline();
            intMesh.Add(new Point3d(0, webThickness / 2, -ShearCentreY / 2 + flangeThickness + d));
            intMesh.Add(new Point3d(0, webThickness / 2, ShearCentreY / 2 - flangeThickness - d));
            if (d > 0) intMesh.Add(new Point3d(0, webThickness / 2 + d, ShearCentreY / 2 - flangeThickness));
            intMesh.Add(new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2 - flangeThickness));
            intMesh.Add(new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2));
            intMesh.Add(new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2));
            intMesh.Add(new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2 - flangeThickness));
            intMesh.Add(new Point3d(0, -webThickness / 2 - d, ShearCentreY / 2 - flangeThickness));
            if (d > 0) intMesh.Add(new Point3d(0, -webThickness / 2, ShearCentreY / 2 - flangeThickness - d));
            intMesh.Add(new Point3d(0, -webThickness / 2, -ShearCentreY / 2 + flangeThickness + d));
            if (d > 0) intMesh.Add(new Point3d(0, -webThickness / 2 - d, -ShearCentreY / 2 + flangeThickness));
            intMesh.Add(new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2 + flangeThickness));
            intMesh.Add(new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2));
            intMesh.Add(new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2));
            intMesh.Add(new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2 + flangeThickness));
            intMesh.Add(new Point3d(0, webThickness / 2 + d, -ShearCentreY / 2 + flangeThickness));
            if (d > 0) intMesh.Add(new Point3d(0, webThickness / 2, -ShearCentreY / 2 + flangeThickness + d));
            mGeom = calcXSectFromCurve(curves, new List<Curve>(new Curve[] { new PolylineCurve(intMesh) }), forceSecCentroid, tol);
        }

        /// <summary>
        /// Builds a sharp twelve-point outline for cl, with interior groups, and for pts, without
        /// them. When the root radius is zero or NaN, inner and outer are plain copies of these and
        /// the method returns early.
        /// </summary>
        internal override bool ComputeFilletMeshes(double scale, ref Mesh outer, ref Mesh inner, ref Mesh cl, ref Mesh pts)
        {
            List<int> crvIndices = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 0 });
            double yy = ShearCentreZ / 2;
            double zz = ShearCentreY / 2;
            // Despite its name, zz2 is the web half-thickness along Y, and zz3 is the Z level of
            // the flange undersides.
            double zz2 = webThickness / 2;
            double zz3 = ShearCentreY / 2 - flangeThickness;
            List<Point3d> pts1 = new List<Point3d>(12);
            pts1.Add(new Point3d(0, -yy, zz));
            pts1.Add(new Point3d(0, yy, zz));
            pts1.Add(new Point3d(0, yy, zz3));
            pts1.Add(new Point3d(0, zz2, zz3));
            pts1.Add(new Point3d(0, zz2, -zz3));
            pts1.Add(new Point3d(0, yy, -zz3));
            pts1.Add(new Point3d(0, yy, -zz));
            pts1.Add(new Point3d(0, -yy, -zz));
            pts1.Add(new Point3d(0, -yy, -zz3));
            pts1.Add(new Point3d(0, -zz2, -zz3));
            pts1.Add(new Point3d(0, -zz2, zz3));
            pts1.Add(new Point3d(0, -yy, zz3));
            // Groups of four: 0, 1, 2, 11 is the top flange, 10, 3, 4, 9 the web and 8, 5, 6, 7
            // the bottom flange.
            List<int> intmesh = new List<int>(new int[] { 0, 1, 2, 11, 10, 3, 4, 9, 8, 5, 6, 7 });
            StructSectMesh sm = new StructSectMesh(pts1, intmesh, crvIndices);
            cl = GeomXsect.BuildStructMesh(sm, scale);
            sm = new StructSectMesh(pts1, new List<int>(), crvIndices);
            pts = GeomXsect.BuildStructMesh(sm, scale);
            double rad = double.IsNaN(RootRadiusValue) ? 0 : RootRadiusValue;
            if (rad == 0)
            {
                inner = pts.DuplicateMesh();
                outer = cl.DuplicateMesh();
                return true;
            }
            // With fillets, each inner corner is cut by a chord from (±(zz2 + rad), ±zz3) to
            // (±zz2, ±zzz). This brings the outline to sixteen points.
            double zz4 = zz2 + rad;
            double zzz = ShearCentreY / 2 - flangeThickness - rad;
            pts1 = new List<Point3d>(16);
            pts1.Add(new Point3d(0, -yy, zz));
            pts1.Add(new Point3d(0, yy, zz));
            pts1.Add(new Point3d(0, yy, zz3));
            pts1.Add(new Point3d(0, zz4, zz3));
            pts1.Add(new Point3d(0, zz2, zzz));
            pts1.Add(new Point3d(0, zz2, -zzz));
            pts1.Add(new Point3d(0, zz4, -zz3));
            pts1.Add(new Point3d(0, yy, -zz3));
            pts1.Add(new Point3d(0, yy, -zz));
            pts1.Add(new Point3d(0, -yy, -zz));
            pts1.Add(new Point3d(0, -yy, -zz3));
            pts1.Add(new Point3d(0, -zz4, -zz3));
            pts1.Add(new Point3d(0, -zz2, -zzz));
            pts1.Add(new Point3d(0, -zz2, zzz));
            pts1.Add(new Point3d(0, -zz4, zz3));
            pts1.Add(new Point3d(0, -yy, zz3));
            crvIndices = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 8, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13, 14, 14, 15, 15, 0 });
            // Five groups of four: the top flange, the upper fillet band, the web, the lower
            // fillet band and the bottom flange. The groups share points 4, 5, 12 and 13.
            intmesh = new List<int>(new int[] { 0, 1, 2, 15, 14, 3, 4, 13, 13, 4, 5, 12, 12, 5, 6, 11, 10, 7, 8, 9 });
            sm = new StructSectMesh(pts1, intmesh, crvIndices);
            outer = GeomXsect.BuildStructMesh(sm, scale);
            sm = new StructSectMesh(pts1, new List<int>(), crvIndices);
            inner = GeomXsect.BuildStructMesh(sm, scale);
            return true;
        }
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            // Non-catalogue label in the form "UC depth x width x web x flange".
            return "UC " + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + " x " + ShearCentreZ.ToString(valleBex.CurrentNumberFormat) + " x " + webThickness.ToString(valleBex.CurrentNumberFormat) + " x " + flangeThickness.ToString(valleBex.CurrentNumberFormat);
        }
        internal override IfcProfileDef CreateProfileDef(DatabaseIfc m, string name, double scale, List<int> owhList)
        {
            // The IFC constructor receives the width (ShearCentreZ) before the depth
            // (ShearCentreY), both multiplied by scale.
            IfcIShapeProfileDef p = new IfcIShapeProfileDef(m, name, ShearCentreZ * scale, ShearCentreY * scale, webThickness * scale, flangeThickness * scale);
            owhList.Add(p.StepId);
            // The threshold skips zero radii. It also skips NaN, because any comparison with NaN
            // is false.
            if (RootRadius > 1e-06)
                p.FilletRadius = RootRadius * scale;
            if (FlangeEdgeRadius > 1e-06)
                p.FlangeEdgeRadius = FlangeEdgeRadius * scale;
            // The finished profile goes through ApplyStructuralProperties with the same owhList,
            // after its own StepId has been recorded.
            return ApplyStructuralProperties(p, scale, owhList);
        }
    }
}
