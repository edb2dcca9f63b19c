/*
 * Describes a circular hollow section by its outer diameter and wall thickness, on top of the
 * circular base section. computeAttributes fills the section constants from closed-form ring
 * formulas and skips a group only when its values are already non-zero, so constants given through
 * the six-value constructor are kept. Instances come from explicit dimensions, from a name read by
 * TryParse, or from interpolating or scaling another instance. genGeomXSectWorker and
 * ComputeFilletMeshes turn the dimensions into curves and meshes in the YZ plane, and
 * CreateProfileDef writes them out as an IFC circle-hollow profile.
 */
using System;
using System.Globalization;

using Rhino.Display;
using Rhino.Geometry;
using Rhino;
using ZenviNia.Ifc;
using System.Collections.Generic;

namespace ZenviNia.Structure.Props
{
    public class StructCHSProperties : StructCircProperties
    {
        /// <summary>
        /// Copy constructor: the base copies the shared circular data, and only the wall thickness
        /// is added here.
        /// </summary>
        internal StructCHSProperties(StructCHSProperties sec): base(sec)
        {
            WallThickness = sec.WallThickness;
        }
        internal double WallThickness;
        public double Thickness { get { return WallThickness; } }
        #region Constructors
        /// <summary>
        /// Area is computed first because the shear areas at the end are taken as half of it. For D
        /// = 0.1 and t = 0.005 the inner diameter is 0.09, which gives area ≈ 0.001492, I = π(1e-4
        /// − 6.561e-5)/64 ≈ 1.688e-6 and J = π·0.095³·0.005/4 ≈ 3.367e-6.
        /// </summary>
        public override void computeAttributes()
        {
            if (CrossSectionArea == 0)
                CrossSectionArea = Math.PI * (Math.Pow(diameter, 2) - Math.Pow(diameter - 2 * WallThickness, 2)) / 4;
            // If either inertia is zero, both are overwritten with the same ring value, since the
            // section is symmetric.
            if (MomentOfInertiaY == 0 || MomentOfInertiaZ == 0)
                MomentOfInertiaY = MomentOfInertiaZ = Math.PI * (Math.Pow(diameter, 4) - Math.Pow(diameter - 2 * WallThickness, 4)) / 64;
            if (TorsionalConstant == 0)
                TorsionalConstant = Math.PI * Math.Pow(diameter - WallThickness, 3) * WallThickness / 4;
            if (Asy == 0 || Asz == 0)
                Asy = Asz = 0.5 * CrossSectionArea;
        }
        public StructCHSProperties() { }
        public StructCHSProperties(string name, double diam, double thickness) : base(name, diam) { WallThickness = thickness; }
        /// <summary>
        /// Skips the first three characters and expects two numbers separated by 'x', read in
        /// millimetres and stored in metres. For example, "CHS168.3x5" gives diameter 0.1683 and
        /// thickness 0.005, and the whole string becomes the name. Any other shape, or a number
        /// that does not parse, returns null; a string shorter than three characters makes
        /// Substring throw.
        /// </summary>
        public static StructCHSProperties TryParse(string str)
        {
            string[] split = str.Substring(3, str.Length - 3).Split('x');
            if (split.Length == 2)
            {
                double f1;
                if (double.TryParse(split[0], NumberStyles.Any, valleBex.niDOT, out f1))
                {
                    double f2;
                    if (double.TryParse(split[1], NumberStyles.Any, valleBex.niDOT, out f2))
                        return new StructCHSProperties(str, f1 / 1000, f2 / 1000);
                }
            }
            return null;
        }

        /// <summary>
        /// Needs at least six values: diameter, thickness, area, Iy, Iz and torsional constant.
        /// Shear areas are left for computeAttributes, which keeps the non-zero values set here.
        /// </summary>
        public StructCHSProperties(String name, double[] dims)
        {
            mName = name;
            diameter = dims[0];
            WallThickness = dims[1];
            CrossSectionArea = dims[2];
            MomentOfInertiaY = dims[3];
            MomentOfInertiaZ = dims[4];
            TorsionalConstant = dims[5];
        }
        #endregion

        /// <summary>
        /// Interpolates the diameter linearly toward sect2 (scale 0 gives this diameter, 1 gives
        /// sect2's; 0.1 and 0.2 at 0.5 give 0.15) and keeps this wall thickness. sect2 must be a
        /// StructCHSProperties, or the cast throws.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructCHSProperties CHS = (StructCHSProperties)sect2;
            double diam = diameter + (CHS.diameter - diameter) * scale;
            return new StructCHSProperties("", diam, WallThickness);
        }
        /// <summary>
        /// Only the diameter follows the factor; scale below changes the thickness as well.
        /// </summary>
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructCHSProperties("", diameter * scale, WallThickness);
        }
        public override StructBaseProperties scale(double scale)
        {
            return new StructCHSProperties("", diameter * scale, WallThickness * scale);
        }
        /// <summary>
        /// Both circles pass through three points in the YZ plane at X = 0 and are centred on the
        /// origin. Outer and inner circles go together in the first list given to
        /// calcXSectFromCurve; a thickness of zero or less gives a solid disc from the outer circle
        /// alone.
        /// </summary>
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            ArcCurve outC = new ArcCurve(new Circle(new Point3d(0, -diameter / 2, 0), new Point3d(0, diameter / 2, 0), new Point3d(0, 0, diameter / 2)));
            List<Curve> holes;
            if (WallThickness > 0)
            {
                Curve inside = new ArcCurve(new Circle(new Point3d(0, -diameter / 2 + WallThickness, 0), new Point3d(0, diameter / 2 - WallThickness, 0), new Point3d(0, 0, diameter / 2 - WallThickness)));
                holes = new List<Curve>(new Curve[] { outC, inside });
                mGeom = calcXSectFromCurve(holes, null, forceSecCentroid, tol);
            }
            else
            {
                holes = new List<Curve>(new Curve[] { outC });
                mGeom = calcXSectFromCurve(holes, null, forceSecCentroid, tol);
            }
        }
        /// <summary>
        /// Places eight points at 45° steps around the outer circle, with y = r·cos45°. The first
        /// mesh has no faces and eight outline edges, the last closing 7 back to 0; it fills quad6,
        /// and a copy goes to tri.
        /// </summary>
        internal override bool ComputeFilletMeshes(double meshSize, ref Mesh quad0, ref Mesh quad6, ref Mesh quad3, ref Mesh tri)
        {
            List<Point3d> pts = new List<Point3d>(4);
            double r1 = diameter / 2;
            double y = r1 * Math.Cos(Math.PI / 4);
            List<int> f1, f2;
            pts.Add(new Point3d(0, 0, r1));
            pts.Add(new Point3d(0, y, y));
            pts.Add(new Point3d(0, r1, 0));
            pts.Add(new Point3d(0, y, -y));
            pts.Add(new Point3d(0, 0, -r1));
            pts.Add(new Point3d(0, -y, -y));
            pts.Add(new Point3d(0, -r1, 0));
            pts.Add(new Point3d(0, -y, y));
            f1 = new List<int>();
            f2 = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 0 });
            StructSectMesh m = new StructSectMesh(pts, f1, f2);
            quad6 = GeomXsect.BuildStructMesh(m, 1);
            tri = quad6.DuplicateMesh();

            // The outer ring is added again unchanged, since r1 and y are not yet reduced; the
            // next eight points lie on the inner radius r1 − t.
            pts.Clear();
            pts.Add(new Point3d(0, 0, r1));
            pts.Add(new Point3d(0, y, y));
            pts.Add(new Point3d(0, r1, 0));
            pts.Add(new Point3d(0, y, -y));
            pts.Add(new Point3d(0, 0, -r1));
            pts.Add(new Point3d(0, -y, -y));
            pts.Add(new Point3d(0, -r1, 0));
            pts.Add(new Point3d(0, -y, y));
            r1 -= WallThickness;
            y = r1 * Math.Cos(Math.PI / 4);
            pts.Add(new Point3d(0, 0, r1));
            pts.Add(new Point3d(0, y, y));
            pts.Add(new Point3d(0, r1, 0));
            pts.Add(new Point3d(0, y, -y));
            pts.Add(new Point3d(0, 0, -r1));
            pts.Add(new Point3d(0, -y, -y));
            pts.Add(new Point3d(0, -r1, 0));
            pts.Add(new Point3d(0, -y, y));
            // Each quad i, i+1, i+9, i+8 joins an outer arc to the matching inner arc, and the
            // last one wraps as 7, 0, 8, 15, so the eight quads close the ring. The edge list
            // holds both loops.
            f1 = new List<int>(new int[] { 0, 1, 9, 8, 1, 2, 10, 9, 2, 3, 11, 10, 3, 4, 12, 11, 4, 5, 13, 12, 5, 6, 14, 13, 6, 7, 15, 14, 7, 0, 8, 15 });
            f2 = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 0, 8, 9, 9, 10, 10, 11, 11, 12, 12, 13, 13, 14, 14, 15, 15, 8 });
            m = new StructSectMesh(pts, f1, f2);
            quad0 = GeomXsect.BuildStructMesh(m, 1);
            quad3 = quad0.DuplicateMesh();
            return true;
        }
        /// <summary>
        /// Catalogue sections keep their name; others print the stored dimensions in
        /// valleBex.CurrentNumberFormat with no unit conversion.
        /// </summary>
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            return "CHS" + diameter.ToString(valleBex.CurrentNumberFormat) + "x" + WallThickness.ToString(valleBex.CurrentNumberFormat);
        }
        /// <summary>
        /// The IFC profile takes a radius, so half of Diameter is scaled; the new entity's StepId
        /// is appended to pds for the caller.
        /// </summary>
        internal override IfcProfileDef CreateProfileDef(DatabaseIfc m, string name, double scaling, List<int> pds)
        {
            IfcCircleHollowProfileDef cir = new IfcCircleHollowProfileDef(m, name, Diameter / 2 * scaling, Thickness * scaling);
            pds.Add(cir.StepId);
            return cir;
        }
    }
}
