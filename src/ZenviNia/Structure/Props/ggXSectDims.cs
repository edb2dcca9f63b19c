using System.Collections.Generic;
using System;
using Rhino.Geometry;
using ZenviNia.Ifc;

namespace ZenviNia.Structure.Props
{
    public class StructRectProperties : StructBasePropertiesTyp
    {
        public StructRectProperties() : this("", 1, 1) { }
        internal StructRectProperties(StructRectProperties a) : base(a) { }
        public override void computeAttributes()
        {
            // Each value is filled in only when still zero, so values set beforehand (for example
            // from a catalogue) are kept.
            if (CrossSectionArea == 0)
                CrossSectionArea = ShearCentreY * ShearCentreZ;
            if (MomentOfInertiaY == 0)
                MomentOfInertiaY = ShearCentreZ * Math.Pow(ShearCentreY, 3) / 12;
            if (MomentOfInertiaZ == 0)
                MomentOfInertiaZ = ShearCentreY * Math.Pow(ShearCentreZ, 3) / 12;
            if (TorsionalConstant == 0)
            {
                // The torsion approximation expects d as the longer side and b as the shorter
                // side, whatever the orientation.
                double d = Math.Max(Width, Depth);
                double b = Math.Min(Width, Depth);
                // For a square with side 1: 1*(1/3 - 0.21*(1 - 1/12)) ≈ 0.1408.
                TorsionalConstant = d * Math.Pow(b, 3) * (1.0 / 3 - 0.21 * b / d * (1.0 - Math.Pow(b, 4) / (12.0 * Math.Pow(d, 4))));
            }
        }
        
        public StructRectProperties(string name, double depth, double width) : base(name) { ShearCentreY = depth;  ShearCentreZ = width; }
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructRectProperties p = (StructRectProperties)sect2;
            // A scale of 0 gives this section, 1 gives sect2, and values outside 0..1 extrapolate
            // linearly; sect2 must be a StructRectProperties or the cast throws.
            double d2 = Depth + (p.Depth - Depth) * scale;
            double b2 = Width + (p.Width - Width) * scale;
            return new StructRectProperties("", d2, b2);
        }
        public override StructBaseProperties extrapSect2d(double scale) { return new StructRectProperties("", ShearCentreY * scale, ShearCentreZ * scale); }
        public override StructBaseProperties scale(double scale) { return new StructRectProperties("", ShearCentreY * scale, ShearCentreZ * scale); }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            List<Point3d> pts = new List<Point3d>(5);
            // The outline is centred on the origin in the YZ plane, and the first point is
            // repeated at the end to close the polyline.
            pts.Add(new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2));
            pts.Add(new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2));
            pts.Add(new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2));
            pts.Add(new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2));
            pts.Add(new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2));
            List<Curve> crvs = new List<Curve>();
            crvs.Add(new PolylineCurve(pts));
            mGeom = calcXSectFromCurve(crvs, null, forceSecCentroid, tol);
        }

        internal override bool ComputeFilletMeshes(double eps, ref Mesh intMesh, ref Mesh wEndMesh, ref Mesh sEndMesh, ref Mesh wMesh)
        {
            List<Point3d> pts = new List<Point3d>(4);
            pts.Add(new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2));
            pts.Add(new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2));
            pts.Add(new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2));
            pts.Add(new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2));
            List<int> ai = new List<int>(new int[] { 0, 1, 2, 3 });
            List<int> li = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 0 });
            StructBaseProperties.StructSectMesh m = new StructBaseProperties.StructSectMesh(pts, ai, li);
            Mesh mesh = GeomXsect.BuildStructMesh(m, eps);
            // The second mesh reuses the same points and edges but has no faces, so it carries
            // only the outline.
            m = new StructBaseProperties.StructSectMesh(pts, new List<int>(), li);
            Mesh mesh2 = GeomXsect.BuildStructMesh(m, eps);
            intMesh = mesh;
            wEndMesh = mesh2;
            // The start-end and web meshes are copies, so changing one output does not change
            // another.
            sEndMesh = intMesh.DuplicateMesh();
            wMesh = wEndMesh.DuplicateMesh();
            return true;
        }
        public override string ToString()
        {
            // Catalogue sections show their catalogue name instead of dimensions.
            if (mIsCatalogue)
                return mName;
            return "bxd = " + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + "x" + ShearCentreZ.ToString(valleBex.CurrentNumberFormat);
        }

        internal override IfcProfileDef CreateProfileDef(DatabaseIfc db, string name, double scale, List<int> implementationIds)
        {
            // The exchange profile takes X as the width and Y as the depth, both multiplied by the
            // unit scale.
            return new IfcRectangleProfileDef(db, name, Width * scale, Depth * scale);
        }
        internal override bool isEqual(StructBaseProperties other, double eps)
        {
            while (other is StructRectProperties prop)
            {
                // A hollow rectangular section derives from this class but never equals a solid
                // one.
                if (other is StructRHSProperties)
                    break;
                // The argument's properties are compared with this section's raw fields; they hold
                // the same values.
                if (Math.Abs(ShearCentreY - prop.Depth) < eps)
                    return Math.Abs(ShearCentreZ - prop.Width) < eps;
                break;
            }
            return false;
        }
    }
    public class StructCircProperties : StructBaseProperties
    {
        internal double diameter;
        public double Diameter { get { return diameter; } }
        public StructCircProperties() { }
        internal StructCircProperties(StructCircProperties a) : base(a) { diameter = a.diameter; }
        public override void computeAttributes()
        {
            if (CrossSectionArea == 0)
                CrossSectionArea = Math.PI * Math.Pow(diameter, 2) / 4;
            // Both axes get the same inertia, pi*D^4/64; the Z value is set only when Y is still
            // zero.
            if (MomentOfInertiaY == 0)
                MomentOfInertiaY = MomentOfInertiaZ = Math.PI * Math.Pow(diameter, 4) / 64;
            if (TorsionalConstant == 0)
                TorsionalConstant = Math.PI * Math.Pow(diameter, 4) / 32;
            if (Asy == 0)
                Asy = 0.85714 * CrossSectionArea;
            if (Asz == 0)
                Asz = Asy;
        }
        public StructCircProperties(string name, double Diameter) : base(name) { diameter = Diameter; }
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructCircProperties p = (StructCircProperties)sect2;
            return new StructCircProperties("", diameter + (p.diameter - diameter) * scale);
        }
        public override StructBaseProperties extrapSect2d(double scale) { return new StructCircProperties("", diameter * scale); }
        public override StructBaseProperties scale(double scale) { return new StructCircProperties("", diameter * scale); }
        internal override bool isEqual(StructBaseProperties other, double eps)
        {
            while (other is StructCircProperties oPerim)
            {
                // After the diameter matches, base.isEqual decides on the remaining properties.
                if (Math.Abs(diameter - oPerim.diameter) < eps)
                    return base.isEqual(other, eps);
                break;
            }
            return false;
        }
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            // Three points on the circle in the YZ plane: both ends of the horizontal diameter and
            // the top point.
            Circle crvC = new Circle(new Point3d(0, -diameter / 2, 0), new Point3d(0, diameter / 2, 0), new Point3d(0, 0, diameter / 2));
            List<Curve> crv = new List<Curve>();
            crv.Add(new ArcCurve(crvC));
            mGeom = calcXSectFromCurve(crv, null, forceSecCentroid, tol);
        }
        internal override bool ComputeFilletMeshes(double eps, ref Mesh intMesh, ref Mesh wEndMesh, ref Mesh sEndMesh, ref Mesh wMesh)
        {

            List<Point3d> pts = new List<Point3d>(4);
            double z = diameter / 2;
            // The eight points lie at 45-degree steps around the circle with radius z.
            double y = z * Math.Cos(Math.PI / 4);
            pts.Add(new Point3d(0, 0, z));
            pts.Add(new Point3d(0, y, y));
            pts.Add(new Point3d(0, z, 0));
            pts.Add(new Point3d(0, y, -y));
            pts.Add(new Point3d(0, 0, -z));
            pts.Add(new Point3d(0, -y, -y));
            pts.Add(new Point3d(0, -z, 0));
            pts.Add(new Point3d(0, -y, y));
            // The index list has 16 entries; entries such as 7,7 or 4,4 repeat a vertex, which
            // suggests quads that fold into triangles.
            List<int> ai = new List<int>(new int[] {0, 1, 7, 7, 7, 1, 2, 6, 6, 2, 3, 5, 5, 3, 4, 4 });
            List<int> li = new List<int>(new int[] {0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 0 });
            StructBaseProperties.StructSectMesh m = new StructBaseProperties.StructSectMesh(pts, ai, li);
            Mesh mesh = GeomXsect.BuildStructMesh(m, eps);
            m = new StructBaseProperties.StructSectMesh(pts, new List<int>(), li);
            Mesh mesh2 = GeomXsect.BuildStructMesh(m, eps);
            intMesh = mesh;
            wEndMesh = mesh2;
            sEndMesh = intMesh.DuplicateMesh();
            wMesh = wEndMesh.DuplicateMesh();
            return true;
        }
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            return "D = " + diameter.ToString(valleBex.CurrentNumberFormat);
        }

        internal override IfcProfileDef CreateProfileDef(DatabaseIfc db, string name, double scale, List<int> implementationIds)
        {
            IfcCircleProfileDef ipd = new IfcCircleProfileDef(db, name, Diameter / 2 * scale);
            // The profile's step id is recorded in implementationIds; the rectangle profile does
            // not do this.
            implementationIds.Add(ipd.StepId);
            return ipd;
        }
        /// <summary>
        /// Depth and width are both the diameter.
        /// </summary>
        public override double getDepth() { return diameter; }
        public override double getWidth() { return diameter; }
    }
}
