/*
 * Describes three structural cross-sections and turns each into a closed outline drawn in the YZ
 * plane (x = 0), which calcXSectFromCurve converts into the section geometry stored in mGeom. The
 * rounded-end rectangle and the Z-section build their outlines from a few stored dimensions with
 * lines and three-point arcs, while the user-curve section keeps caller-supplied curves.
 * Interpolation and scaling return new instances with empty names rather than changing the current
 * one. The Z and user-curve sections also build IFC profile definitions and append each new
 * entity's StepId to the lExisting list they are given.
 */
using ZenviNia.Ifc;
using Rhino.Geometry;
using System;
using System.Collections.Generic;

namespace ZenviNia.Structure.Props
{
    /// <summary>
    /// Rounded-end rectangle: the constructors store depth in ShearCentreY and width in
    /// ShearCentreZ, and the three-argument constructor leaves Radius at zero.
    /// </summary>
    public class StructRectCircProperties : StructBasePropertiesTyp
    {
        internal double Radius;
        public StructRectCircProperties(StructRectCircProperties p) : base(p)
        {
            Radius =p.Radius;
        }
        public StructRectCircProperties(string name, double depth, double width) : base  (name)
        {
            ShearCentreY=depth;
            ShearCentreZ=width;
        }
        public StructRectCircProperties(string name, double depth, double width, double radius) : this(name,depth, width)
        {
            Radius = radius;
        }

        /// <summary>
        /// Linear interpolation between this section and sect2: scale 0 gives this depth and width,
        /// scale 1 gives sect2's, so depths 100 and 200 at scale 0.5 give 150. sect2 must be a
        /// StructRectCircProperties or the cast throws.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructRectCircProperties prop = (StructRectCircProperties)sect2;
            double depth = ShearCentreY + (prop.ShearCentreY - ShearCentreY) * scale, width = ShearCentreZ + (prop.ShearCentreZ - ShearCentreZ) * scale;
            return new StructRectCircProperties("", depth, width);
        }
        /// <summary>
        /// Multiplies depth, width and Radius by scale; the result matches scale().
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructRectCircProperties("", ShearCentreY * scale, ShearCentreZ * scale, Radius * scale);
        }
        public override StructBaseProperties scale(double scale)
        {
            return new StructRectCircProperties("", ShearCentreY * scale, ShearCentreZ * scale, Radius * scale);
        }

        /// <summary>
        /// Draws the outline as two straight sides joined by two semicircular ends, with each
        /// semicircle built from two three-point arcs whose middle points sit at 45 degrees.
        /// </summary>
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            PolyCurve pc = new PolyCurve();
            double r = Radius, dist = 0;
            double half = ShearCentreY / 2, halfz = ShearCentreZ / 2;
            // With a positive Radius, or when depth is less than width, the straight sides run
            // along Y at z = ±depth/2; otherwise they run along Z at y = ±width/2.
            if (r > dist || ShearCentreY < ShearCentreZ)
            {
                // step is half the length of each straight side along Y, so the semicircular ends
                // reach y = ±width/2.
                double step = (ShearCentreZ - ShearCentreY) / 2, d2;
                if(Radius > 0)
                    d2 = Radius;
                else
                    d2 = ShearCentreY / 2;

                // Example with depth 100, width 300 and no Radius: step 100, d2 50, radReduc about
                // 35.36 and z about 135.36, so the first arc runs from (100, 50) through (135.36,
                // 35.36) to (150, 0).
                double radReduc = d2 / Math.Sqrt(2), z = step + d2 / Math.Sqrt(2);
                Point3d p0 = new Point3d(0, -step, half), p1 = new Point3d(0, step, half);
                LineCurve line = new LineCurve(p0, p1);
                pc.Append(line);
                p0 = p1;
                p1 = new Point3d(0, z, radReduc);
                Point3d p2 = new Point3d(0, halfz, 0);
                Arc arc = new Arc(p0, p1, p2);
                pc.Append(new ArcCurve(arc));
                p0 = p2;
                p1 = new Point3d(0, z, -radReduc);
                p2 = new Point3d(0, step, -half);
                arc = new Arc(p0, p1, p2);
                pc.Append(new ArcCurve(arc));
                p0 = p2;
                p2 = new Point3d(0, -step, -half);
                line = new LineCurve(p0, p2);
                pc.Append(line);
                p0 = p2;
                p1 = new Point3d(0, -z, -radReduc);
                p2 = new Point3d(0, -halfz, 0);
                arc = new Arc(p0, p1, p2);
                pc.Append(new ArcCurve(arc));
                // The last arc ends at the start of the first line, which closes the PolyCurve.
                arc = new Arc(p2, new Point3d(0, -z, radReduc), new Point3d(0, -step, half));
                pc.Append(new ArcCurve(arc));
            }
            else
            {
                // Tall case: horzCtr is half the length of each vertical side. For depth 300 and
                // width 100, the sides run from z = -100 to 100 at y = ±50, and the cap arc runs
                // from (-50, 100) through about (-35.36, 135.36) to (0, 150).
                double width = ShearCentreZ / 2, horzCtr = (ShearCentreY - ShearCentreZ) / 2, depth = ShearCentreY / 2;
                double radReduc = halfz / Math.Sqrt(2), z = horzCtr + halfz / Math.Sqrt(2);

                Point3d p0 = new Point3d(0, -width, -horzCtr), p1 = new Point3d(0, -width, horzCtr);
                LineCurve line = new LineCurve(p0, p1);
                pc.Append(line);

                p0 = p1;
                p1 = new Point3d(0, -radReduc, z);
                Point3d p2 = new Point3d(0,0, depth);
                Arc arc = new Arc(p0, p1, p2);
                pc.Append(new ArcCurve(arc));

                p0 = p2;
                p1 = new Point3d(0, radReduc, z);
                p2 = new Point3d(0, width, horzCtr);
                arc = new Arc(p0, p1, p2);
                pc.Append(new ArcCurve(arc));

                p0 = p2;
                p2 = new Point3d(0, width, -horzCtr);
                line = new LineCurve(p0, p2);
                pc.Append(line);

                p0 = p2;
                p1 = new Point3d(0, radReduc, -z);
                p2 = new Point3d(0, 0, -depth);
                arc = new Arc(p0, p1, p2);
                pc.Append(new ArcCurve(arc));

                arc = new Arc(p2 , new Point3d(0, -radReduc, -z), new Point3d(0, -width, -horzCtr));
                pc.Append(new ArcCurve(arc));
            }
            List<Curve> lCrv = new List<Curve>() { pc };
            // Only the outer outline is passed, with no second curve list.
            mGeom = calcXSectFromCurve(lCrv, null , forceSecCentroid, tol);

        }
        public override string ToString()
        {
            // Catalogue sections show their stored name; the others show depth x width in the
            // current number format.
            if (mIsCatalogue)
                return mName;
            return "RECT CIRC " + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + "x" + ShearCentreZ.ToString(valleBex.CurrentNumberFormat) ;
        }
    }
    /// <summary>
    /// Z-section with a central web, a top flange reaching to negative Y and a bottom flange
    /// reaching to positive Y. RootRadius rounds the web-to-flange corners and ToeRadius rounds the
    /// flange tips.
    /// </summary>
    public class StructZProperties : StructBasePropertiesTypPerim
    {
        internal double RootRadius, ToeRadius;
        /// <summary>
        /// The thicknesses are read through the WebThickness and FlangeThickness properties and
        /// written to the backing fields.
        /// </summary>
        public StructZProperties(StructZProperties p) : base(p)
        {
            webThickness = p.WebThickness;
            flangeThickness = p.FlangeThickness;
            RootRadius = p.RootRadius;
            ToeRadius = p.ToeRadius;
        }
        public StructZProperties(string name, double depth, double width, double webThick, double flangeThick, double rootRadius, double toeRadius) : base(name)
        {
            ShearCentreY = depth;
            ShearCentreZ = width;
            webThickness = webThick;
            flangeThickness = flangeThick;
            RootRadius = rootRadius;
            ToeRadius = toeRadius;
        }

        /// <summary>
        /// Only depth and width are interpolated; the thicknesses and radii are copied unchanged
        /// from this section.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructZProperties rp = (StructZProperties)sect2;
            double depth = ShearCentreY + (rp.ShearCentreY - ShearCentreY) * scale, width = ShearCentreZ + (rp.ShearCentreZ - ShearCentreZ) * scale;
            return new StructZProperties("", depth, width, WebThickness, FlangeThickness, RootRadius, ToeRadius);
        }
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructZProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickness, FlangeThickness, RootRadius, ToeRadius);
        }
        public override StructBaseProperties scale(double scale)
        {
            return new StructZProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickness, FlangeThickness, RootRadius, ToeRadius);
        }

        /// <summary>
        /// Every dimension is multiplied by scale, the fillet and edge radii are set after
        /// construction, and the new profile's StepId is appended to lExisting.
        /// </summary>
        internal override IfcProfileDef CreateProfileDef(DatabaseIfc m, string name, double scale, List<int> lExisting)
        {
            IfcZShapeProfileDef ip = new IfcZShapeProfileDef(m, name, ShearCentreY * scale, ShearCentreZ * scale, WebThickness * scale, FlangeThickness * scale);
            ip.mFilletRadius = RootRadius * scale;
            ip.mEdgeRadius = ToeRadius * scale;
            lExisting.Add(ip.StepId);
            return ip;
        }

        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            Curve crv;
            // Coordinates, for example depth 200, width 150, web 6, flange 10, RootRadius 8 and
            // ToeRadius 4: half 100, halfz 75, bddg 90 (underside of the top flange), cx 82 (where
            // the root fillet leaves the web), dx 3, fx 11, thkz 71 and bflangetoeZ 94.
            double halfz = ShearCentreZ / 2, half = ShearCentreY / 2;
            double bflangetoeZ = half - flangeThickness + ToeRadius;
            double bddg = half - flangeThickness;
            double cx = bddg - RootRadius;
            double dx = WebThickness / 2;
            double fx = dx + RootRadius;
            double thkz = halfz - ToeRadius;

            // small is 1 minus MathConstants.InsetFraction. It sets how far each arc's middle
            // point lies from the fillet centre.
            double small = 1.0 - MathConstants.InsetFraction;
            if (RootRadius > 0 || ToeRadius > 0)
            {
                // Each arc's middle point is offset from its fillet centre by radius*small along
                // both axes. The root fillet centre is (-fx, cx) and the toe centre is (-thkz,
                // bflangetoeZ), with signs flipped for the opposite flange.
                double rootROffset = (fx - RootRadius * small);
                double toeROffset = (cx + RootRadius * small);
                double rootXOffset = (thkz + ToeRadius * small);
                double filletXOffset = (bflangetoeZ - ToeRadius * small);
                PolyCurve pc = new PolyCurve();
                // The outline goes up the left face of the web, around the root and toe of the top
                // flange, across the top, down the right face of the web, then around the bottom
                // flange and back to the start.
                pc.Append(new LineCurve(new Point3d(0, -dx, -half), new Point3d(0, -dx, cx)));
                pc.Append(new ArcCurve(new Arc(new Point3d(0, -dx, cx), new Point3d(0, -rootROffset, toeROffset), new Point3d(0, -fx, bddg))));
                pc.Append(new LineCurve(new Point3d(0, -fx, bddg), new Point3d(0, -thkz, bddg)));
                pc.Append(new ArcCurve(new Arc(new Point3d(0, -thkz, bddg), new Point3d(0, -rootXOffset, filletXOffset), new Point3d(0, -halfz, bflangetoeZ))));
                pc.Append(new LineCurve(new Point3d(0, -halfz, bflangetoeZ), new Point3d(0, -halfz, half)));
                pc.Append(new LineCurve(new Point3d(0, -halfz, half), new Point3d(0, dx, half)));
                pc.Append(new LineCurve(new Point3d(0, dx, half), new Point3d(0, dx, -cx)));
                pc.Append(new ArcCurve(new Arc(new Point3d(0, dx, -cx), new Point3d(0, rootROffset, -toeROffset), new Point3d(0, fx, -bddg))));
                pc.Append(new LineCurve(new Point3d(0, fx, -bddg), new Point3d(0, thkz, -bddg)));
                pc.Append(new ArcCurve(new Arc(new Point3d(0, thkz, -bddg), new Point3d(0, rootXOffset, -filletXOffset), new Point3d(0, halfz, -bflangetoeZ))));
                pc.Append(new LineCurve(new Point3d(0, halfz, -bflangetoeZ), new Point3d(0, halfz, -half)));
                pc.Append(new LineCurve(new Point3d(0, halfz, -half), new Point3d(0, -dx, -half)));
                crv = pc;


                // A twin outline with the same vertices, in which each arc is replaced by a
                // straight chord between its ends. It is passed as the second curve list.
                pc = new PolyCurve();
                pc.Append(new LineCurve(new Point3d(0, -dx, -half), new Point3d(0, -dx, cx)));
                pc.Append(new LineCurve(new Point3d(0, -dx, cx), new Point3d(0, -fx, bddg)));
                pc.Append(new LineCurve(new Point3d(0, -fx, bddg), new Point3d(0, -thkz, bddg)));
                pc.Append(new LineCurve(new Point3d(0, -thkz, bddg), new Point3d(0, -halfz, bflangetoeZ)));
                pc.Append(new LineCurve(new Point3d(0, -halfz, bflangetoeZ), new Point3d(0, -halfz, half)));
                pc.Append(new LineCurve(new Point3d(0, -halfz, half), new Point3d(0, dx, half)));
                pc.Append(new LineCurve(new Point3d(0, dx, half), new Point3d(0, dx, -cx)));
                pc.Append(new LineCurve(new Point3d(0, dx, -cx), new Point3d(0, fx, -bddg)));
                pc.Append(new LineCurve(new Point3d(0, fx, -bddg), new Point3d(0, thkz, -bddg)));
                pc.Append(new LineCurve(new Point3d(0, thkz, -bddg), new Point3d(0, halfz, -bflangetoeZ)));
                pc.Append(new LineCurve(new Point3d(0, halfz, -bflangetoeZ), new Point3d(0, halfz, -half)));
                pc.Append(new LineCurve(new Point3d(0, halfz, -half), new Point3d(0, -dx, -half)));
                mGeom = calcXSectFromCurve(new List<Curve>() { crv }, new List<Curve>() { pc }, forceSecCentroid, tol);
            }
            else
            {
                // With no radii, the outline is nine points with square corners, and the last
                // point repeats the first to close it.
                Polyline pl = new Polyline();
                pl.Add(new Point3d(0, -dx, -half));
                pl.Add(new Point3d(0, -dx, bddg));
                pl.Add(new Point3d(0, -halfz, bddg));
                pl.Add(new Point3d(0, -halfz, half));
                pl.Add(new Point3d(0, dx, half));
                pl.Add(new Point3d(0, dx, -bddg));
                pl.Add(new Point3d(0, halfz, -bddg));
                pl.Add(new Point3d(0, halfz, -half));
                pl.Add(new Point3d(0, -dx, -half));
                crv = new PolylineCurve(pl);
                mGeom = calcXSectFromCurve(new List<Curve>() { crv }, null, forceSecCentroid, tol);
            }

        }
    }
    /// <summary>
    /// Section defined directly by caller curves. The first curve is the outer boundary, and
    /// CreateProfileDef treats any further curves as voids.
    /// </summary>
    public class StructUserCurveProperties : StructBaseProperties
    {
        internal List<Rhino.Geometry.Curve> Curves = new List<Rhino.Geometry.Curve>();
        internal StructUserCurveProperties(StructUserCurveProperties p) : base(p)
        {
            // Each curve is duplicated, so the instances never share curve objects.
            Curves = new List<Rhino.Geometry.Curve>(p.Curves.Count);
            for (int i = 0; i < p.Curves.Count; i++)
                Curves.Add(p.Curves[i].DuplicateCurve());
        }
        internal StructUserCurveProperties(string name, List<Curve> curves)
        {
            mName = name;
            int len = curves.Count;
            for(int i=0;i<len;i++)
                Curves.Add( curves[i].DuplicateCurve());
        }
        /// <summary>
        /// Approximates the first curve as a polyline and builds one mesh from it. The other three
        /// outputs are duplicates of that mesh, and the method returns true.
        /// </summary>
        internal override bool ComputeFilletMeshes(double mesh, ref Mesh mesh0, ref Mesh mesh1, ref Mesh mesh2, ref Mesh mesh3)
        {
            Polyline pl = CurveUtilities.CurveToPolyline(Curves[0], 0.001, 0.001, 0.08726646259971647);
            List<int> lE0 = new List<int>(), lE1= new List<int>();
            List<Point3d> lPts= new List<Point3d>();
            // Drops the polyline's final point, which matches the first on a closed curve, and
            // links the points in a loop. A closed square with 5 points gives points 0 to 3 and
            // edges 0-1, 1-2, 2-3 and 3-0; lE0 stays empty.
            for(int i = 0;i<pl.Count-2;i++)
            {
                lPts.Add(pl[i]);
                lE1.Add(i); lE1.Add(i + 1);
            }
            lPts.Add(pl[pl.Count - 2]);
            lE1.Add(pl.Count - 2);lE1.Add(0);
            StructSectMesh ssm = new StructSectMesh(lPts, lE0, lE1);
            mesh0 = GeomXsect.BuildStructMesh(ssm, mesh);
            mesh1 = mesh0.DuplicateMesh();
            mesh2 = mesh0.DuplicateMesh();
            mesh3 = mesh0.DuplicateMesh();
            return true;
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            mGeom = calcXSectFromCurve(Curves, null , forceSecCentroid, tol);
        }
        /// <summary>
        /// Returns null when there are no curves. The copy of the outer curve is scaled, then moved
        /// by a change of basis between WorldXY and WorldYZ unless it is planar with a normal
        /// parallel to world Z.
        /// </summary>
        internal override IfcProfileDef CreateProfileDef(DatabaseIfc model, string name, double scale, List<int> lExisting)
        {
            int len = Curves.Count;
            if (len == 0)
                return null;
            Curve outer = Curves[0].DuplicateCurve();
            Plane plane = Plane.Unset;
            Transform trans = Rhino.Geometry.Transform.Identity;
            outer.Scale(scale);
            // If the curve is not planar within 0.0001, trans stays the identity.
            if(outer.TryGetPlane(out plane, 0.0001))
            {
                Vector3d dir = plane.ZAxis;
                if(dir.IsParallelTo(Vector3d.ZAxis, 0.01) == 0)
                    trans = Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, Plane.WorldYZ);
            }
            outer.Transform(trans);
            // Conversion uses the model tolerance, a one-degree angle tolerance, no 2D curves, and
            // forced closing.
            IfcRepresentationItem.ConvertCurveOptions options = new IfcRepresentationItem.ConvertCurveOptions(model.Tolerance, model.Tolerance, Math.PI / 180) { NoCurve2D = true, MakeClosed = true };
            IfcBoundedCurve bc = IfcBoundedCurve.Construct(model, outer, options, lExisting);
            // A single curve gives a closed or open arbitrary profile, depending on whether the
            // scaled and transformed outer curve is closed.
            if (Curves.Count == 1)
            {
                IfcProfileDef p = null;
                if (outer.IsClosed)
                    p = new IfcArbitraryClosedProfileDef(name, bc);
                else
                    p = new IfcArbitraryOpenProfileDef(name, bc);
                lExisting.Add(p.StepId);
                return p;
            }
            // Each remaining curve becomes a void and is scaled and moved by the same trans as the
            // outer curve, so all curves stay aligned.
            List<IfcCurve> curves = new List<IfcCurve>(Curves.Count - 1);
            for (int i = 1; i < Curves.Count; i++)
            {
                Curve crv = Curves[i].DuplicateCurve();
                crv.Scale(scale);
                crv.Transform(trans);
                curves.Add(IfcBoundedCurve.Construct(model, crv, options, lExisting));
            }
            IfcArbitraryProfileDefWithVoids ava = new IfcArbitraryProfileDefWithVoids(name, bc, curves);
            lExisting.Add(ava.StepId) ;
            return ava ;
        }
    }
}
