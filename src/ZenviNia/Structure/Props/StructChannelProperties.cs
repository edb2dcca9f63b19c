/*
 * Describes a channel section in which ShearCentreY holds the overall depth and ShearCentreZ the
 * flange width, as the constructors fill them, along with web and flange thickness, root and toe
 * fillet radii and an optional flange slope. getCurve traces the outline in the YZ plane, centred
 * on the origin, with the back of the web at Y = −width/2 and the toes at +width/2. The inner
 * flange faces are either parallel or rotated by FlangeAngle degrees. genGeomXSectWorker passes a
 * filleted trace and an unfilleted trace to calcXSectFromCurve. ComputeFilletMeshes builds coarse
 * meshes from the sharp corner points, and CreateProfileDef writes out an IFC U-shape profile.
 */
using System;
using System.Windows.Forms;

using Rhino.Display;
using Rhino.Geometry;
using ZenviNia.Ifc;
using System.Collections.Generic;
using Rhino;

namespace ZenviNia.Structure.Props
{
    public class StructChannelProperties : StructBasePropertiesTypPerim
    {
        /// <summary>
        /// RootFillet and ToeFillet are radii, where zero means a sharp corner. FlangeAngle is in
        /// degrees, since getCurve multiplies it by π/180. RotationOffset is the Y coordinate of
        /// the point about which the inner flange face is rotated.
        /// </summary>
        internal double RootFillet, ToeFillet, FlangeAngle, RotationOffset;
        public double RootRadius { get { return RootFillet; } }
        public double ToeRadius { get { return ToeFillet; } }

        public StructChannelProperties() : base("") { }
        /// <summary>
        /// Depth and width go into ShearCentreY and ShearCentreZ; fillets, flange angle and
        /// rotation offset stay zero.
        /// </summary>
        public StructChannelProperties(string name, double depth, double width, double webThick, double flangeThick) : base(name)
        {
            ShearCentreY = depth;
            ShearCentreZ = width;
            webThickness = webThick;
            flangeThickness = flangeThick;
        }
        internal StructChannelProperties(StructChannelProperties sec) : base(sec)
        {
            webThickness = sec.WebThickness;
            flangeThickness = sec.FlangeThickness;
            RootFillet = sec.RootFillet;
            ToeFillet = sec.ToeFillet;
            FlangeAngle = sec.FlangeAngle;
            RotationOffset = sec.RotationOffset;
        }
        public StructChannelProperties(string name, double depth, double width, double webThick, double flangeThick, double rootRadius, double toeRadius) : this(name, depth, width, webThick, flangeThick)
        {
            RootFillet = rootRadius;
            ToeFillet = toeRadius;
        }
        public StructChannelProperties(string name, double depth, double width, double webThick, double flangeThick, double rootRadius, double toeRadius, double flangeAngle) : this(name, depth, width, webThick, flangeThick, rootRadius, toeRadius)
        {
            FlangeAngle = flangeAngle;
        }
        /// <summary>
        /// Skips the first two characters of the name and splits the rest on 'x' into four
        /// millimetre values stored in metres. For example, a remainder of "200x75x6x10" gives
        /// depth 0.2, width 0.075, web 0.006 and flange 0.01. Fewer than four parts, or text that
        /// does not parse, makes this throw.
        /// </summary>
        internal StructChannelProperties(string name) : base("")
        {
            mName = name;
            string dimstr = name.Substring(2, name.Length - 2);
            string[] dims = dimstr.Split('x');
            ShearCentreY = double.Parse(dims[0], valleBex.CurrentNumberFormat) / 1000;
            ShearCentreZ = double.Parse(dims[1], valleBex.CurrentNumberFormat) / 1000;
            webThickness = double.Parse(dims[2], valleBex.CurrentNumberFormat) / 1000;
            flangeThickness = double.Parse(dims[3], valleBex.CurrentNumberFormat) / 1000;
        }
        /// <summary>
        /// Needs six entries: depth, width, web, flange, root radius and toe radius. When the array
        /// is longer than six, FlangeAngle is read from index 6 and RotationOffset from index 7, so
        /// such an array needs at least eight entries.
        /// </summary>
        internal StructChannelProperties(string name, double[] dims) : base(name)
        {
            ShearCentreY = dims[0];
            ShearCentreZ = dims[1];
            webThickness = dims[2];
            flangeThickness = dims[3];
            RootFillet = dims[4];
            ToeFillet = dims[5];
            if (dims.Length > 6)
            {
                FlangeAngle = dims[6];
                RotationOffset = dims[7];
            }
        }

        /// <summary>
        /// Interpolates depth and width linearly toward sect2 (scale 0 gives this section, 1 gives
        /// sect2) and keeps this section's thicknesses. Fillets and flange angle are not passed on,
        /// so the result is sharp with parallel flanges. sect2 must be a channel, or the cast
        /// throws.
        /// </summary>
        public override StructBaseProperties extrapSect2d(StructBaseProperties sect2, double scale)
        {
            StructChannelProperties prop2 = (StructChannelProperties)sect2;
            double depth = ShearCentreY + (prop2.ShearCentreY - ShearCentreY) * scale, width = ShearCentreZ + (prop2.ShearCentreZ - ShearCentreZ) * scale;
            return new StructChannelProperties("", depth, width, WebThickness, FlangeThickness);
        }
        public override StructBaseProperties extrapSect2d(double scale)
        {
            return new StructChannelProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickness, FlangeThickness);
        }
        /// <summary>
        /// Scales the four main dimensions; fillet radii, flange angle and rotation offset are not
        /// passed and start at zero.
        /// </summary>
        public override StructBaseProperties scale(double scale)
        {
            return new StructChannelProperties("", ShearCentreY * scale, ShearCentreZ * scale, WebThickness * scale, FlangeThickness * scale);
        }

        /// <summary>
        /// The filleted trace goes in the outer list and the trace without fillets in the holes
        /// list.
        /// </summary>
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            Curve c = getCurve(true);
            List<Curve> outer = new List<Curve>(new Curve[] { c });
            c = getCurve(false);
            List<Curve> holes = new List<Curve>(new Curve[] { c });
            mGeom = calcXSectFromCurve(outer, holes, forceSecCentroid, tol);
        }
        /// <summary>
        /// With parallel flanges the trace starts and ends at the top outer toe corner; with sloped
        /// flanges it starts and ends at the bottom back corner. Passing false for fillets drops
        /// the radii.
        /// </summary>
        protected virtual Curve getCurve(bool fillets)
        {
            Curve c = null;
            if (FlangeAngle == 0)
            {
                // Sharp outline of nine points, the last repeating the first: top toe, top back,
                // bottom back, bottom toe, up by the flange thickness, across to the web inner
                // face, up to the top flange inner face, then out to the top toe. For example,
                // depth 0.2, width 0.075, web 0.006 and flange 0.01 put the web inner face at Y =
                // −0.0315 and the inner flange faces at Z = ±0.09.
                if(!fillets || (ToeFillet ==0 && RootFillet == 0))
                    c = new PolylineCurve(new List<Point3d>() {
                    new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2),
                    new Point3d(0,-ShearCentreZ/2,ShearCentreY/2), new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2), new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2), new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2 +FlangeThickness), new Point3d(0, -ShearCentreZ / 2 + WebThickness, -ShearCentreY / 2 + FlangeThickness), new Point3d(0, -ShearCentreZ / 2 + WebThickness, ShearCentreY / 2 - FlangeThickness), new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2 - FlangeThickness), new Point3d(0, ShearCentreZ/2,ShearCentreY/2)});
                else
                {
                    // Follows the same path as the polyline, but each inner corner may be rounded.
                    // Each Arc is built from its start point, the tangent direction there and its
                    // end point, so the tangents follow the direction of travel.
                    PolyCurve c2 = new PolyCurve();
                    Point3d top = new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2), bot = new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2);
                    c2.Append(new Line(top, bot));
                    Point3d prev = bot;
                    bot = new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2);
                    c2.Append(new Line(prev, bot));
                    prev = bot;
                    bot = new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2);
                    c2.Append(new Line(prev, bot));
                    // Bottom toe: the vertical toe line stops ToeFillet short of the inner flange
                    // face, and an arc leaving upward along +Z turns inward onto that face.
                    if (ToeFillet == 0)
                    {
                        prev = bot;
                        bot = new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2 + FlangeThickness);
                        c2.Append(new Line(prev, bot));
                    }
                    else
                    {
                        prev = bot;
                        bot = new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2 + FlangeThickness - ToeFillet);
                        c2.Append(new Line(prev, bot));
                        prev = bot;
                        bot = new Point3d(0, ShearCentreZ / 2 - ToeFillet, -ShearCentreY / 2 + FlangeThickness);
                        c2.Append(new Arc(prev, Vector3d.ZAxis, bot));
                    }
                    if (RootFillet == 0)
                    {
                        prev = bot;
                        bot = new Point3d(0, -ShearCentreZ / 2 + WebThickness, -ShearCentreY / 2 + FlangeThickness);
                        c2.Append(new Line(prev, bot));
                        prev = bot;
                        bot = new Point3d(0, -ShearCentreZ / 2 + WebThickness, ShearCentreY / 2 - FlangeThickness);
                        c2.Append(new Line(prev, bot));
                    }
                    else
                    {
                        // Root fillets: the bottom arc leaves the flange face heading −Y and meets
                        // the web face RootFillet above the flange. The web line then runs to the
                        // same point with Z negated, and the top arc, leaving along +Z, turns out
                        // onto the upper flange face.
                        prev = bot;
                        bot = new Point3d(0, -ShearCentreZ / 2 + WebThickness + RootFillet, -ShearCentreY / 2 + FlangeThickness);
                        c2.Append(new Line(prev, bot));
                        prev = bot;
                        bot = new Point3d(0, -ShearCentreZ / 2 + WebThickness, -ShearCentreY / 2 + FlangeThickness + RootFillet);
                        c2.Append(new Arc(prev, new Vector3d(0, -1, 0), bot));
                        prev = bot;
                        bot = new Point3d(0, bot.Y, -bot.Z);
                        c2.Append(new Line(prev, bot));
                        prev = bot;
                        bot = new Point3d(0, -ShearCentreZ / 2 + WebThickness + RootFillet, ShearCentreY / 2 - FlangeThickness);
                        c2.Append(new Arc(prev, Vector3d.ZAxis, bot));
                    }
                    if (ToeFillet == 0)
                    {
                        prev = bot;
                        bot = new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2 - FlangeThickness);
                        c2.Append(new Line(prev, bot));
                    }
                    else
                    {
                        // Top toe: the flange face stops ToeFillet short of the toe, and an arc
                        // leaving along +Y turns up onto the toe line; the closing line then
                        // carries the trace to the top corner.
                        prev = bot;
                        bot = new Point3d(0, ShearCentreZ / 2 - ToeFillet, ShearCentreY / 2 - FlangeThickness);
                        c2.Append(new Line(prev, bot));
                        prev = bot;
                        bot = new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2 - FlangeThickness + ToeFillet);
                        c2.Append(new Arc(prev, Vector3d.YAxis, bot));
                    }
                    c2.Append(new Line(bot, new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2)));
                    c = c2;
                }
            }
            else
            {
                // When fillets is false, the fields themselves are zeroed so the fillet calls
                // below see zero radii. They are restored before the closing edges are appended.
                double savedToeFillet = ToeFillet, savedRootFillet = RootFillet;
                if (!fillets)
                {
                    ToeFillet = 0;
                    RootFillet = 0;
                }
                Point3d p0;
                PolyCurve pc = new PolyCurve();
                p0 = new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2);
                Point3d p1 = new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2);
                pc.Append(new Line(p0, p1));
                Curve c1 = new LineCurve(p1, new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2 + FlangeThickness));
                // c2 starts as a horizontal line at the inner flange level, running from the back
                // of the web to Y = width, past the toe. This length lets it still cross the toe
                // line once it is rotated by −FlangeAngle degrees about the X axis through
                // (RotationOffset, −depth/2 + flange thickness).
                Curve c2 = new LineCurve(new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2 + FlangeThickness), new Point3d(0, ShearCentreZ, -ShearCentreY / 2 + FlangeThickness));
                Point3d ctr = new Point3d(0, RotationOffset, -ShearCentreY / 2 + FlangeThickness);
                Transform trans = Rhino.Geometry.Transform.Rotation(-FlangeAngle * Math.PI / 180, Vector3d.XAxis, ctr);
                c2.Transform(trans);
                double t1, t2;
                Plane p;
                // If no toe fillet points are found, the toe, inner flange faces and web inner
                // face are added with sharp corners.
                if (Curve.GetFilletPoints(c1, c2, ToeFillet, c1.Domain.Min, c2.Domain.Min, out t1, out t2, out p))
                {
                    Line l = new Line(p1, c1.PointAt(t1));
                    pc.Append(l);
                    p1 = c2.PointAt(t2);
                    Arc a = new Arc(c1.PointAt(t1), Vector3d.ZAxis, p1);
                    pc.Append(a);
                    // Root fillet between the web inner face and the sloped face. The arc is built
                    // from the web side, then rebuilt through its midpoint in reverse so it runs
                    // from the flange face to the web like the rest of the trace.
                    Curve edge = new LineCurve(new Point3d(0, -ShearCentreZ / 2 + WebThickness, -ShearCentreY / 2), new Point3d(0, -ShearCentreZ / 2 + WebThickness, ShearCentreY / 2));
                    double t3, t4;
                    Curve.GetFilletPoints(edge, c2, RootFillet, edge.Domain.Mid, c2.Domain.Mid, out t3, out t4, out p);
                    Line l1 = new Line(p1, c2.PointAt(t4));
                    Point3d bot = edge.PointAt(t3);
                    pc.Append(l1);
                    Arc root = new Arc(bot, new Vector3d(0, 0, -1), c2.PointAt(t4));
                    Arc rootRev = new Arc(root.EndPoint, root.MidPoint, root.StartPoint);
                    pc.Append(rootRev);
                    // Mirroring in the world XY plane negates Z, which turns the bottom flange
                    // pieces into the top flange. The root arc keeps its web-to-flange direction,
                    // while the sloped face, toe arc and toe line are reversed before mirroring,
                    // so the top half continues in the direction of travel and ends at the top
                    // outer toe corner.
                    trans = Rhino.Geometry.Transform.Mirror(Plane.WorldXY);
                    // Web inner face, from the end of the bottom root fillet to the same point
                    // with Z negated.
                    Line web = new Line(bot, new Point3d(0, bot.Y, -bot.Z));
                    pc.Append(web);
                    root.Transform(trans);
                    pc.Append(root);
                    Line l2 = new Line(c2.PointAt(t4), p1);
                    l2.Transform(trans);
                    pc.Append(l2);
                    Arc a1 = new Arc(a.EndPoint, a.MidPoint, a.StartPoint);
                    a1.Transform(trans);
                    pc.Append(a1);
                    Line l3 = new Line(l.To, l.From);
                    l3.Transform(trans);
                    pc.Append(l3);
                }
                else
                {
                    Line toeLine = new Line(p1, new Point3d(0, ShearCentreZ / 2, -ShearCentreY / 2 + FlangeThickness));
                    Line face = ((LineCurve)c2).Line;
                    Line webLine = new Line(new Point3d(0, -ShearCentreZ / 2 + WebThickness, -ShearCentreY / 2), new Point3d(0, -ShearCentreZ / 2 + WebThickness, ShearCentreY / 2));
                    double ta, tb, tc, td;
                    // Intersecting the unbounded lines gives the sharp toe and root corners on the
                    // sloped face; their top counterparts are the same points with Z negated.
                    Rhino.Geometry.Intersect.Intersection.LineLine(toeLine, face, out ta, out tb);
                    Rhino.Geometry.Intersect.Intersection.LineLine(webLine, face, out tc, out td);
                    Point3d toeIn = toeLine.PointAt(ta), rootIn = webLine.PointAt(tc);
                    Point3d toeTop = new Point3d(0, toeIn.Y, -toeIn.Z), rootTop = new Point3d(0, rootIn.Y, -rootIn.Z);
                    pc.Append(new Line(p1, toeIn));
                    pc.Append(new Line(toeIn, rootIn));
                    pc.Append(new Line(rootIn, rootTop));
                    pc.Append(new Line(rootTop, toeTop));
                    pc.Append(new Line(toeTop, new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2)));
                }
                RootFillet = savedRootFillet;
                ToeFillet = savedToeFillet;
                // The top outer edge from toe to web back, then the back of the web down to the
                // bottom corner, close the trace at p0.
                pc.Append(new Line(new Point3d(0, ShearCentreZ / 2, ShearCentreY / 2), new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2)));
                pc.Append(new Line(new Point3d(0, -ShearCentreZ / 2, ShearCentreY / 2), new Point3d(0, -ShearCentreZ / 2, -ShearCentreY / 2)));
                c = pc;
            }
            return c;
        }

        /// <summary>
        /// e and f are half the width and half the depth; −g is the Y of the web inner face and ±h
        /// the Z of the inner flange faces. The eight points follow the order of the sharp outline.
        /// </summary>
        internal override bool ComputeFilletMeshes(double meshSize, ref Mesh quad0, ref Mesh quad6, ref Mesh quad3, ref Mesh tri)
        {
            double e = ShearCentreZ / 2;
            double f = ShearCentreY / 2;
            double g = ShearCentreZ / 2 - WebThickness;
            double h = ShearCentreY / 2 - FlangeThickness;
            List<Point3d> pts = new List<Point3d>(8);
            pts.Add(new Point3d(0, e, f));
            pts.Add(new Point3d(0, -e, f));
            pts.Add(new Point3d(0, -e, -f));
            pts.Add(new Point3d(0, e, -f));
            pts.Add(new Point3d(0, e, -h));
            pts.Add(new Point3d(0, -g, -h));

            pts.Add(new Point3d(0, -g, h));
            pts.Add(new Point3d(0, e, h));

            // Three quads: top flange (0,1,6,7), web (1,2,5,6) and bottom flange (2,3,4,5). The
            // edges close the eight-point loop.
            List<int> f1 = new List<int>(new int[] { 0, 1, 6, 7, 1, 2, 5, 6, 2, 3, 4, 5 });
            List<int> f2 = new List<int>(new int[] { 0, 1, 1, 2, 2, 3, 3, 4, 4, 5, 5, 6, 6, 7, 7, 0 });
            StructSectMesh mesh = new StructSectMesh(pts, f1, f2);
            quad0 = GeomXsect.BuildStructMesh(mesh, 1);

            // An outline-only mesh with no faces gives quad6; copies of the two meshes fill quad3
            // and tri.
            mesh = new StructSectMesh(pts, new List<int>(), f2);
            quad6 = GeomXsect.BuildStructMesh(mesh, 1);

            quad3 = quad0.DuplicateMesh();
            tri = quad6.DuplicateMesh();
            return true;
        }
        public override string ToString()
        {
            if (mIsCatalogue)
                return mName;
            // Sections not from the catalogue print depth, width, web and flange in stored units,
            // separated by 'x', after a single "C".
            return "C" + ShearCentreY.ToString(valleBex.CurrentNumberFormat) + "x" + ShearCentreZ.ToString(valleBex.CurrentNumberFormat) + "x" + WebThickness.ToString(valleBex.CurrentNumberFormat) + "x" + FlangeThickness.ToString(valleBex.CurrentNumberFormat);
        }
        /// <summary>
        /// Depth, flange width, web thickness and flange thickness are scaled and passed in that
        /// order; the root radius becomes FilletRadius and the toe radius EdgeRadius. The entity's
        /// StepId is appended to pds.
        /// </summary>
        internal override IfcProfileDef CreateProfileDef(DatabaseIfc m, string name, double scaling, List<int> pds)
        {
            IfcUShapeProfileDef U = new IfcUShapeProfileDef(m, name, ShearCentreY * scaling, ShearCentreZ * scaling, WebThickness * scaling, FlangeThickness * scaling);
            U.FilletRadius = RootFillet * scaling;
            U.EdgeRadius = ToeFillet * scaling;
            pds.Add(U.StepId);
            return U;
        }
    }
}
