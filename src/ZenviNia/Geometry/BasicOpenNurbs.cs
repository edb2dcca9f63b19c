/*
 * Static helpers for Rhino geometry: comparing and re-expressing planes, carrying planes through
 * mirroring transforms, box–plane intersections, tangent arcs, vector angles, text round-trips for
 * vectors and transforms, plane fitting, polyline splitting, bounding-box tests, and walking
 * layers and block definitions for mesh content. The methods keep no mutable state, and
 * UnitScaleTransform is the only field. A few build on one another: CreateTangentArc uses
 * calcMidPoint, SplitPolylineByAngle uses calcAngleBetweenVectors, calcAngleBetweenXYVectors
 * delegates to the three-vector overload, and AddExplodedObjects asks ContainsMeshObjects whether
 * to recurse into a nested block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Geometry.Intersect;
using Rhino;

namespace ZenviNia.Geometry
{
    ///<summary>Class contains helper methods for basic geometric operations and comparisons not contained in Rhino Core</summary>
    public static class BasicOpenNurbs
    {
        /// <summary>
        /// Treats planes as equal when the origins are within tol and the X and Y axes both point
        /// the same way (IsParallelTo returns 1, not -1). The Z axis is not compared because X and
        /// Y fix it. The axis test uses IsParallelTo's default angle tolerance, not tol.
        /// </summary>
        internal static bool ArePlanesEqual(Plane a, Plane b, double tol)
        {
            if (a.Origin.DistanceTo(b.Origin) > tol)
                return false;
            if (a.XAxis.IsParallelTo(b.XAxis) != 1)
                return false;
            if (a.YAxis.IsParallelTo(b.YAxis) != 1)
                return false;
            return true;
        }
        /// <summary>
        /// Expresses plane b in the local coordinates of plane a by remapping b's origin and the
        /// tips of its unit X and Y axes. For example, with a being WorldXY moved to (5,0,0) and b
        /// a world-aligned plane at (6,0,0), the result is a world-aligned plane at (1,0,0).
        /// </summary>
        internal static Plane PlaneInPlaneSpace(Plane a, Plane b)
        {
            Point3d ptOrigin;
            a.RemapToPlaneSpace(b.Origin, out ptOrigin);
            a.RemapToPlaneSpace(b.Origin + b.XAxis, out Point3d ptXAxis);
            a.RemapToPlaneSpace(b.Origin + b.YAxis, out Point3d ptYAxis);
            return new Plane(ptOrigin, ptXAxis, ptYAxis);
        }
        /// <summary>
        /// Transforms a plane by carrying its origin and its three unit-axis tips through xf, then
        /// rebuilding the plane from the transformed X and Y. A mirroring xf flips handedness, so
        /// the transformed Z ends up opposite the rebuilt plane's normal. In that case one axis is
        /// negated to keep the plane right-handed, and rot returns the mirror that accounts for it.
        /// Example: mirroring WorldXY across YZ gives x=(-1,0,0) and y=(0,1,0), so the normal is
        /// (0,0,-1) while Z stays at (0,0,1). Because M00 is -1, x is flipped back and rot is the
        /// YZ mirror.
        /// </summary>
        internal static Plane TransformPlaneWithMirror(Plane pl_old, Transform xf, double tol, out Transform rot)
        {
            //Get three vectors from old Plane
            Point3d pt000 = pl_old.Origin;
            Point3d pt_x = pt000 + pl_old.XAxis;
            Point3d pt_y = pt000 + pl_old.YAxis;
            Point3d pt_Z = pt000 + pl_old.ZAxis;

            //Transform vectors
            pt000.Transform(xf);
            pt_x.Transform(xf);
            pt_y.Transform(xf);
            pt_Z.Transform(xf);

            // Differences of transformed points give the transformed axes, translation included.
            // These are not unit vectors if xf scales.
            Vector3d trans_x = pt_x - pt000;
            Vector3d trans_y = pt_y - pt000;
            Vector3d trans_Z = pt_Z - pt000;

            Plane pl_new = new Plane(pt000, trans_x, trans_y);

            // Stays identity unless a handedness flip is detected below.
            rot = Transform.Identity;
            //check if right oder: x, y, Z
            if (trans_Z.IsParallelTo(pl_new.ZAxis, tol) == -1)
            {
                // The sign of M00 picks which axis to negate: X when the transform reverses world
                // X, otherwise Y.
                if (xf.M00 < 0)
                {
                    pl_new = new Plane(pt000, -trans_x, trans_y);
                    rot = Transform.Mirror(Plane.WorldYZ);

                }
                else
                {
                    pl_new = new Plane(pt000, trans_x, -trans_y);
                    rot = Transform.Mirror(Plane.WorldZX);

                }

            }

            return pl_new;

        }
        ///<summary>Get points of intersection between bounding box and plane</summary>
        /// <param name="bb">Bounding box</param>
        /// <param name="pln">Plane</param>
        /// <param name="infiniteLine">False for intersection to lie on bounding box</param>
        public static List<Point3d> intersectBBPlane(BoundingBox bb, Plane pln, bool infiniteLine)
        {
            List<Point3d> rc = new List<Point3d>();
            // Corner(minX, minY, minZ) flags. pA..pD are the bottom (min Z) face in order around
            // it, and pE..pH are the top face directly above them.
            Point3d pA = bb.Corner(true, true, true);
            Point3d pB = bb.Corner(false, true, true);
            Point3d pC = bb.Corner(false, false, true);
            Point3d pD = bb.Corner(true, false, true);
            Point3d pE = bb.Corner(true, true, false);
            Point3d pF = bb.Corner(false, true, false);
            Point3d pG = bb.Corner(false, false, false);
            Point3d pH = bb.Corner(true, false, false);

            // The twelve box edges are tested in turn: four bottom, four vertical, then four top.
            // Each intersection that passes the filter adds one point.
            Line l = new Line(pA, pB);

            double t = 0;

            // LinePlane returns false for an edge parallel to the plane, and that edge adds
            // nothing. With infiniteLine false, only t in [0,1] (on the edge itself) counts. A
            // plane through a corner meets several edges there, so the same point can appear more
            // than once.
            if (Intersection.LinePlane(l, pln, out t))
                if (infiniteLine || (t >= 0 && t <= 1))
                    rc.Add(l.PointAt(t));
            l = new Line(pB, pC);
            if (Intersection.LinePlane(l, pln, out t))
                if (infiniteLine || (t >= 0 && t <= 1))
                    rc.Add(l.PointAt(t));
            l = new Line(pC, pD);
            if (Intersection.LinePlane(l, pln, out t))
                if (infiniteLine || (t >= 0 && t <= 1))
                    rc.Add(l.PointAt(t));
            l = new Line(pD, pA);
            if (Intersection.LinePlane(l, pln, out t))
                if (infiniteLine || (t >= 0 && t <= 1))
                    rc.Add(l.PointAt(t));
            l = new Line(pA, pE);
            if (Intersection.LinePlane(l, pln, out t))
                if (infiniteLine || (t >= 0 && t <= 1))
                    rc.Add(l.PointAt(t));
            l = new Line(pB, pF);
            if (Intersection.LinePlane(l, pln, out t))
                if (infiniteLine || (t >= 0 && t <= 1))
                    rc.Add(l.PointAt(t));
            l = new Line(pC, pG);
            if (Intersection.LinePlane(l, pln, out t))
                if (infiniteLine || (t >= 0 && t <= 1))
                    rc.Add(l.PointAt(t));
            l = new Line(pD, pH);
            if (Intersection.LinePlane(l, pln, out t))
                if (infiniteLine || (t >= 0 && t <= 1))
                    rc.Add(l.PointAt(t));
            l = new Line(pE, pF);
            if (Intersection.LinePlane(l, pln, out t))
                if (infiniteLine || (t >= 0 && t <= 1))
                    rc.Add(l.PointAt(t));
            l = new Line(pF, pG);
            if (Intersection.LinePlane(l, pln, out t))
                if (infiniteLine || (t >= 0 && t <= 1))
                    rc.Add(l.PointAt(t));
            l = new Line(pG, pH);
            if (Intersection.LinePlane(l, pln, out t))
                if (infiniteLine || (t >= 0 && t <= 1))
                    rc.Add(l.PointAt(t));
            l = new Line(pH, pE);
            if (Intersection.LinePlane(l, pln, out t))
                if (infiniteLine || (t >= 0 && t <= 1))
                    rc.Add(l.PointAt(t));

            // Holds up to twelve points in edge order. They are not sorted around the section and
            // not deduplicated.
            return rc;


        }

        // resulting arc starts and ends exactly on ptStart and ptEnd

        internal static Arc CreateTangentArc(Point3d ptStart, Vector3d vTangent, Point3d ptEnd)
        {
            // create segment between start and end point
            Vector3d vStartEnd = ptEnd - ptStart;

            // tangent and segment vector must not be parallel
            if (Math.Abs(vTangent.IsParallelTo(vStartEnd)) == 1)
                return Arc.Unset;

            // get length of start-end segment
            double dSegLength = vStartEnd.Length;

            // angle between tangent and segment of start-end 
            double dAngle = Math.Acos(Vector3d.Multiply(vTangent, vStartEnd) / vTangent.Length / dSegLength);

            // curve midpoint
            Point3d ptCrvMid = calcMidPoint(ptStart, ptEnd);

            // vertical vector, pointing to the center of curv.
            Vector3d vVert = Vector3d.CrossProduct(vStartEnd, -Vector3d.CrossProduct(vStartEnd, vTangent));
            // vVert is perpendicular to the chord, lies in the plane of chord and tangent, and
            // points to the side the tangent turns toward, which is where the arc bulges. Example:
            // chord (2,0,0) with tangent (0,1,0) gives (0,1,0).
            vVert.Unitize();

            // dC is the curvature 1/r, since the chord length equals 2·r·sin(angle). Example:
            // start (0,0,0), end (2,0,0), tangent (0,1,0) gives angle π/2 and dC = 2·1/2 = 1, so r
            // = 1. The sagitta is then 1, the midpoint on the arc is (1,1,0), and the result is a
            // half circle about (1,0,0).
            double dC = 2 * Math.Sin(dAngle) / dSegLength;

            // The sagitta is r·(1 − cos(angle)) with r = 1/dC.
            Point3d ptCrv = ptCrvMid + vVert / dC * (1 - Math.Cos(dAngle));

            // create new arc
            return new Arc(ptStart, ptCrv, ptEnd);
        }

        /// <summary>
        /// Heron's formula on the three side lengths. For sides 3, 4 and 5, s = 6 and the area is
        /// √(6·3·2·1) = 6.
        /// </summary>
        internal static double TriangleArea(Point3d ptA, Point3d ptB, Point3d ptC)
        {
            double a = ptA.DistanceTo(ptB);
            double b = ptB.DistanceTo(ptC);
            double c = ptC.DistanceTo(ptA);
            double s = (a + b + c) / 2.0;
            return Math.Sqrt(s * (s - a) * (s - b) * (s - c));
        }

        /// <summary>
        /// Union of the two points makes the box independent of which opposite corners are given
        /// and in which order.
        /// </summary>
        public static Brep genBrepBox(Point3d pt1, Point3d pt2)
        {
            BoundingBox bb = BoundingBox.Empty;
            bb.Union(pt1);
            bb.Union(pt2);
            return bb.ToBrep();
        }

        /// <summary>
        /// Returns null for a null brep, otherwise every edge of the brep, each added as its curve.
        /// </summary>
        public static List<Curve> getEdges(Brep brep)
        {
            if (brep == null)
                return null;
            List<Curve> rc = new List<Curve>();
            for (int i = 0; i < brep.Edges.Count; i++)
                rc.Add(brep.Edges[i]);
            return rc;
        }

        /// <summary>
        /// An edge with exactly one trim is used by only one face, so it lies on an open boundary.
        /// Returns null for a null brep.
        /// </summary>
        public static List<Curve> GetNakedEdgeCurves(Brep brep)
        {
            if (brep == null)
                return null;
            List<Curve> rc = new List<Curve>();
            for (int i = 0; i < brep.Edges.Count; i++)
            {
                BrepEdge edge = brep.Edges[i];
                if (edge.TrimCount == 1)
                    rc.Add(edge);
            }
            return rc;
        }

        // General
        public static double distSq(Point3d p1, Point3d p2)
        {
            // Squared distance without a square root. Suits comparing distances where only their
            // order matters.
            return Math.Pow(p1.X - p2.X, 2.0) + Math.Pow(p1.Y - p2.Y, 2.0) + Math.Pow(p1.Z - p2.Z, 2.0);
        }
        public static Point3d calcMidPoint(Point3d pt1, Point3d pt2)
        {
            return new Point3d((pt1.X + pt2.X) / 2.0, (pt1.Y + pt2.Y) / 2.0, (pt1.Z + pt2.Z) / 2.0);
        }
        public static double calcAngleBetweenVectors(Vector3d x, Vector3d y)
        {
            // The cosine is clamped to [-1,1] before Acos, so rounding just outside that range
            // cannot produce NaN. The result lies in [0, π] and carries no sense of direction.
            double dotProduct = Vector3d.Multiply(x, y) / x.Length / y.Length;
            return Math.Acos(Math.Max(-1.0, Math.Min(1.0, dotProduct)));

        }
        /// <summary>
        /// Measures the turn from xy1 to xy2 counterclockwise around Z, in [0, 2π). It builds a
        /// frame with X = xy1 and Y = Z × xy1, then takes atan2 of xy2's local coordinates.
        /// Example: Z=(0,0,1), xy1=(1,0,0), xy2=(0,-1,0) gives local (0,-1) and atan2 −π/2,
        /// returned as 3π/2.
        /// </summary>
        public static double calcAngleBetweenVectors(Vector3d Z, Vector3d xy1, Vector3d xy2)
        {
            Point3d O = Point3d.Origin;
            Vector3d X = xy1;
            Vector3d Y = Vector3d.CrossProduct(Z, xy1);
            Plane plane = new Plane(O, X, Y);
            Point3d remap = Point3d.Unset;
            plane.RemapToPlaneSpace(new Point3d(xy2.X, xy2.Y, xy2.Z), out remap);
            double angle = Math.Atan2(remap.Y, remap.X);
            return angle < 0.0 ? valleBex.TWOPI + angle : angle;
        }
        /// <summary>
        /// Same frame and remap as calcAngleBetweenVectors(Z, xy1, xy2), but returns the signed
        /// atan2 result in (−π, π] without wrapping negatives.
        /// </summary>
        public static double calcAngleBetweenVectors2(Vector3d Z, Vector3d xy1, Vector3d xy2)
        {

            Point3d O = Point3d.Origin;
            Vector3d X = xy1;
            Vector3d Y = Vector3d.CrossProduct(Z, xy1);
            Plane plane = new Plane(O, X, Y);
            Point3d remap = Point3d.Unset;
            plane.RemapToPlaneSpace(new Point3d(xy2.X, xy2.Y, xy2.Z), out remap);
            return Math.Atan2(remap.Y, remap.X);


        }
        /// <summary>
        /// Drops the Z components and measures counterclockwise around world Z, so the result is in
        /// [0, 2π).
        /// </summary>
        public static double calcAngleBetweenXYVectors(Vector3d v1, Vector3d v2)
        {
            return calcAngleBetweenVectors(Vector3d.ZAxis, new Vector3d(v1.X, v1.Y, 0), new Vector3d(v2.X, v2.Y, 0));
        }
        private static double getAngle(Vector3d a, Vector3d b)
        {
            a.Unitize();
            b.Unitize();
            double dotProduct = Vector3d.Multiply(a, b);
            if (dotProduct < -1.0)
                dotProduct = -1.0;
            else if (dotProduct > 1.0)
                dotProduct = 1.0;
            return Math.Acos(dotProduct);
        }

        /// <summary>
        /// Writes X,Y,Z separated by commas using the valleBex.niDOT format provider. VecFromString
        /// reads the same layout back.
        /// </summary>
        public static string VecToString(Vector3d vec)
        {
            return vec.X.ToString(valleBex.niDOT) + "," + vec.Y.ToString(valleBex.niDOT) + "," + vec.Z.ToString(valleBex.niDOT);
        }

        public static Vector3d VecFromString(string str)
        {
            // Null or empty text yields Vector3d.Unset rather than an exception. Any text with
            // fewer than three comma-separated parts fails at the index.
            if (str == null || str == "")
                return Vector3d.Unset;
            string[] parts = str.Split(",".ToCharArray());
            return new Vector3d(double.Parse(parts[0], valleBex.niDOT), double.Parse(parts[1], valleBex.niDOT), double.Parse(parts[2], valleBex.niDOT));
        }

        /// <summary>
        /// Writes all sixteen matrix entries row by row, separated by the string-table entry 10136.
        /// </summary>
        public static string XFormToString(Transform xform)
        {
            string sep = StringTable.hdl(10136);
            return xform[0, 0].ToString(valleBex.niDOT) + sep + xform[0, 1].ToString(valleBex.niDOT) + sep + xform[0, 2].ToString(valleBex.niDOT) + sep + xform[0, 3].ToString(valleBex.niDOT) + sep +
                xform[1, 0].ToString(valleBex.niDOT) + sep + xform[1, 1].ToString(valleBex.niDOT) + sep + xform[1, 2].ToString(valleBex.niDOT) + sep + xform[1, 3].ToString(valleBex.niDOT) + sep +
                xform[2, 0].ToString(valleBex.niDOT) + sep + xform[2, 1].ToString(valleBex.niDOT) + sep + xform[2, 2].ToString(valleBex.niDOT) + sep + xform[2, 3].ToString(valleBex.niDOT) + sep +
                xform[3, 0].ToString(valleBex.niDOT) + sep + xform[3, 1].ToString(valleBex.niDOT) + sep + xform[3, 2].ToString(valleBex.niDOT) + sep + xform[3, 3].ToString(valleBex.niDOT);
        }

        /// <summary>
        /// Reads sixteen values in the same row-major order XFormToString writes, splitting on each
        /// character of string-table entry 8306. Null or empty text gives the identity transform.
        /// </summary>
        public static Transform XFormFromString(string str)
        {
            if (str == null || str == "")
                return Transform.Identity;
            string[] parts = str.Split(StringTable.hdl(8306).ToCharArray());
            // Every entry is overwritten by the loop, so the starting matrix values do not matter.
            Transform xform = new Transform();
            for (int row = 0; row < 4; row++)
            {
                for (int col = 0; col < 4; col++)
                    xform[row, col] = double.Parse(parts[row * 4 + col], valleBex.niDOT);
            }
            return xform;
        }

        /// <summary>
        /// Rotates the world X and Y axes by trueNorthAngle about Z. The origin is the base point
        /// rotated by that same angle and then negated in all three coordinates. Example: base
        /// point (1,0,0) with angle π/2 rotates to (0,1,0), giving origin (0,-1,0).
        /// </summary>
        public static Plane FromBasePoint(Point3d basePoint, double trueNorthAngle)
        {
            Vector3d X = Vector3d.XAxis;
            Vector3d Y = Vector3d.YAxis;
            X.Rotate(trueNorthAngle, Vector3d.ZAxis);
            Y.Rotate(trueNorthAngle, Vector3d.ZAxis);
            double sin = Math.Sin(trueNorthAngle);
            double cos = Math.Cos(trueNorthAngle);

            return new Plane(-new Point3d(basePoint.X * cos - basePoint.Y * sin, basePoint.X * sin + basePoint.Y * cos, basePoint.Z), X, Y);

        }

        public static Plane FitPlane(IEnumerable<Point3d> points)
        {
            Plane plane = Plane.Unset;
            // Rhino's own fit is tried first. The covariance method below runs only when it
            // reports Failure.
            if (Plane.FitPlaneToPoints(points, out plane) != PlaneFitResult.Failure)
                return plane;
            int count = points.Count();
            if (count < 3)
                return Plane.Unset;

            // points is enumerated again here and below, so it must give the same sequence on each
            // pass.
            Point3d sum = Point3d.Origin;
            foreach (Point3d pt in points)
                sum = new Point3d(sum.X + pt.X, sum.Y + pt.Y, sum.Z + pt.Z);
            Point3d centroid = sum / count;

            // Sums of the centred coordinate products form the 3×3 covariance matrix of the
            // points.
            double xx = 0, xy = 0, xz = 0, yy = 0, yz = 0, zz = 0;
            foreach (Point3d pt in points)
            {
                Vector3d r = pt - centroid;
                xx += r.X * r.X;
                xy += r.X * r.Y;
                xz += r.X * r.Z;
                yy += r.Y * r.Y;
                yz += r.Y * r.Z;
                zz += r.Z * r.Z;
            }
            // Each det is a 2×2 minor of that matrix. The largest one marks the coordinate best
            // suited to normalize the normal, and all of them being zero or negative leaves no
            // plane to return.
            double detX = yy * zz - yz * yz;
            double detY = xx * zz - xz * xz;
            double detZ = xx * yy - xy * xy;
            double detMax = Math.Max(Math.Max(detX, detY), detZ);
            if (detMax <= 0)
                return Plane.Unset;

            Vector3d normal;
            // The normal is a row of cofactors that matches the chosen minor. The 0.001 margin
            // decides which minor counts as the largest when values are close.
            if (Math.Abs(detMax - detX) < 0.001)
                normal = new Vector3d(detX, xz * yz - xy * zz, xy * yz - xz * yy);
            else if (Math.Abs(detMax - detY) < 0.001)
                normal = new Vector3d(xz * yz - xy * zz, detY, xy * xz - yz * xx);
            else
                normal = new Vector3d(xy * yz - xz * yy, xy * xz - yz * xx, detZ);

            // Angle tolerance in radians, as IsParallelTo and IsPerpendicularTo take it.
            double angleTol = 0.0017453292519943296;
            // A normal near ±Z gets a world-aligned plane at the centroid. A normal near
            // horizontal gets a vertical plane whose Y axis is world Z.
            if (normal.IsParallelTo(Vector3d.ZAxis, angleTol) != 0)
                return new Plane(centroid, Vector3d.XAxis, Vector3d.YAxis);
            if (normal.IsPerpendicularTo(Vector3d.ZAxis, angleTol))
                return new Plane(centroid, Vector3d.CrossProduct(normal, Vector3d.ZAxis), Vector3d.ZAxis);
            return new Plane(centroid, normal);
        }

        internal static Point2d CurveReferencePoint(Curve c, double dist)
        {
            return Point2d.Unset;
        }


        /// <summary>
        /// Breaks a polyline wherever consecutive segments turn by more than maxAngle radians. Each
        /// piece ends on the break vertex, and the next piece starts on it too. Example:
        /// p0,p1,p2,p3 with 90° turns at p1 and p2 and maxAngle π/4 yields [p0,p1], [p1,p2] and
        /// [p2,p3]. The polyline needs at least two points because ply[1] is read first.
        /// </summary>
        internal static List<Polyline> SplitPolylineByAngle(Polyline ply, double maxAngle)
        {
            List<Polyline> rc = new List<Polyline>();
            List<Point3d> pts = new List<Point3d>();

            pts.Add(ply[0]);
            Vector3d v1 = ply[1] - ply[0];

            for (int i = 1; i < ply.Count - 1; i++)
            {
                Vector3d v2 = ply[i + 1] - ply[i];

                double test = calcAngleBetweenVectors(v1, v2);
                pts.Add(ply[i]);

                if (test > maxAngle)
                {
                    rc.Add(new Polyline(pts));
                    pts.Clear();
                    pts.Add(ply[i]);
                }
                v1 = v2;
            }
            pts.Add(ply.Last);
            rc.Add(new Polyline(pts));

            return rc;
        }

        /// <summary>
        /// A positive tol makes this stricter about overlap: boxes that overlap by less than tol on
        /// any axis count as disjoint. Example: A.Min.X = 10, B.Max.X = 10.005 and tol 0.01 give
        /// 10.01 &gt; 10.005, so the result is true.
        /// </summary>
        internal static bool AreBoxesDisjoint(BoundingBox bbA, BoundingBox bbB, double tol)
        {
            Point3d maxA = bbA.Max;
            Point3d minA = bbA.Min;

            Point3d maxB = bbB.Max;
            Point3d minB = bbB.Min;

            if (minA.X + tol > maxB.X || minA.Y + tol > maxB.Y || minA.Z + tol > maxB.Z)
                return true;
            if (maxA.X + tol < minB.X || maxA.Y + tol < minB.Y || maxA.Z + tol < minB.Z)
                return true;
            return false;
        }
        internal static Transform UnitScaleTransform = Transform.Scale(Point3d.Origin, 1);
        /// <summary>
        /// Carries the world origin and the unit axis tips through a, and separately carries the
        /// WorldXY plane through a. Each transformed point must lie within tol of the matching
        /// point on the transformed plane.
        /// </summary>
        internal static bool IsWorldAligned(Transform a, double tol)
        {
            Point3d origin = Point3d.Origin;
            Point3d xAxis = new Point3d(1, 0, 0);
            Point3d yAxis = new Point3d(0, 1, 0);
            Point3d zAxis = new Point3d(0, 0, 1);

            origin.Transform(a);
            xAxis.Transform(a);
            yAxis.Transform(a);
            zAxis.Transform(a);

            Plane pln = Plane.WorldXY;
            pln.Transform(a);

            if (origin.DistanceTo(pln.Origin) > tol) return false;

            if (xAxis.DistanceTo(pln.PointAt(1, 0, 0)) > tol) return false;
            if (yAxis.DistanceTo(pln.PointAt(0, 1, 0)) > tol) return false;
            if (zAxis.DistanceTo(pln.PointAt(0, 0, 1)) > tol) return false;

            return true;
        }

        /// <summary>
        /// Depth-first over the layer tree. Returns true at the first layer, this one or any
        /// descendant, that has objects.
        /// </summary>
        internal static bool LayerHasObjects(RhinoDoc doc, Rhino.DocObjects.Layer currLayer)
        {
            RhinoObject[] rhObjs = doc.Objects.FindByLayer(currLayer);
            if (rhObjs != null && rhObjs.Length != 0)
                return true;
            Rhino.DocObjects.Layer[] childLayers = currLayer.GetChildren();
            if (childLayers != null && childLayers.Length != 0)
            {
                foreach (Rhino.DocObjects.Layer layer in childLayers)
                {
                    if (LayerHasObjects(doc, layer))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Here tol enlarges the boxes: a gap of up to tol on every axis still counts as overlap.
        /// Example: A.Max.X = 5, B.Min.X = 5.005 and tol 0.01 give 5.01 ≥ 5.005, so the X test
        /// passes.
        /// </summary>
        internal static bool AreBoxesOverlapping(BoundingBox bbA, BoundingBox bbB, double tol)
        {
            if (bbA.Max.X + tol < bbB.Min.X)
                return false;
            if (bbA.Min.X > bbB.Max.X + tol)
                return false;
            if (bbA.Max.Y + tol < bbB.Min.Y)
                return false;
            if (bbA.Min.Y > bbB.Max.Y + tol)
                return false;
            if (bbA.Max.Z + tol < bbB.Min.Z)
                return false;
            if (bbA.Min.Z > bbB.Max.Z + tol)
                return false;
            return true;
        }

        internal static bool BoundingBoxesOverlap(BoundingBox bbA, BoundingBox bbB)
        {
            // A corner of B inside A, boundary included, settles it quickly. Otherwise a valid
            // intersection box covers cases where boxes cross without any corner of B lying in A.
            foreach (Point3d pt in bbB.GetCorners())
            {
                if (bbA.Contains(pt, false))
                    return true;
            }
            BoundingBox bb = BoundingBox.Intersection(bbA, bbB);
            return bb.IsValid;
        }
        /// <summary>
        /// Tests the corners of b against the oriented box a. If none lies inside, it falls back to
        /// intersecting the two boxes' world-axis bounding boxes.
        /// </summary>
        internal static bool BoxesOverlap(Box a, Box b, double tolerance)
        {
            foreach (Point3d pt in b.GetCorners())
            {
                if (a.Contains(pt, false))
                    return true;
            }
            BoundingBox bb = BoundingBox.Intersection(a.BoundingBox, b.BoundingBox);
            return bb.IsValid;
        }
        /// <summary>
        /// Recurses into nested block definitions and returns true at the first mesh found at any
        /// depth.
        /// </summary>
        internal static bool ContainsMeshObjects(InstanceDefinition def)
        {
            foreach (RhinoObject obj in def.GetObjects())
            {
                InstanceObject ins = obj as InstanceObject;
                if (obj is MeshObject) return true;
                if (ins != null && ContainsMeshObjects(ins.InstanceDefinition))
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Adds the contents of a block definition to the document with inXForm applied. Nested
        /// blocks that contain meshes are expanded recursively with the composed transform inXForm
        /// * InstanceXform, so the inner placement applies first. Other nested blocks are added
        /// back as references. Meshes are added as breps built through MeshConverter.MeshToBrep,
        /// and any other geometry is added directly with its source attributes. Returns the ids of
        /// everything added.
        /// </summary>
        internal static List<Guid> AddExplodedObjects(RhinoDoc doc, InstanceDefinition definition, Transform inXForm)
        {
            if (definition == null) return new List<Guid>();
            List<Guid> guids = new List<Guid>();
            foreach (RhinoObject obj in definition.GetObjects())
            {
                if (obj == null)
                    continue;
                if (obj is InstanceObject)
                {
                    InstanceObject ins = (InstanceObject)obj;
                    if (ContainsMeshObjects(ins.InstanceDefinition))
                        guids.AddRange(AddExplodedObjects(doc, ins.InstanceDefinition, inXForm * ins.InstanceXform));
                    else
                        guids.Add(doc.Objects.AddInstanceObject(ins.InstanceDefinition.Index, inXForm * ins.InstanceXform, ins.Attributes));
                }
                else if (obj is MeshObject)
                {
                    Mesh mesh = ((MeshObject)obj).MeshGeometry;
                    mesh.Transform(inXForm);
                    // The second argument is true only for meshes with fewer than 150 faces. A
                    // null result adds nothing for that mesh.
                    Brep brep = MeshConverter.MeshToBrep(mesh, mesh.Faces.Count < 150, false, doc.ModelAbsoluteTolerance, Math.PI / 3);
                    if (brep != null)
                        guids.Add(doc.Objects.AddBrep(brep, obj.Attributes));
                }
                else
                {
                    Rhino.Geometry.GeometryBase g = obj.Geometry;
                    g.Transform(inXForm);
                    guids.Add(doc.Objects.Add(g, obj.Attributes));
                }
            }
            return guids;
        }
    }
}
