/*
 * Meshes the faces of a Rhino Brep into one combined Mesh, one face at a time. Each three- or
 * four-edged face gets boundary vertex chains spaced near TargetEdgeLength, and these are then
 * filled with rows of quads plus triangles where rows differ in length. AddOrFindVertex welds
 * every new point against all vertices placed so far, so edges shared by faces or by sub-patches
 * reuse the same indices; OutputMesh and VertexCount are the shared state that grows across calls.
 * subdivideFace sets NonPlanarFace before filling, and DivideEdge reads it through
 * ProjectSegmentToFace so interior lines follow a curved surface. FillQuadPatch and
 * FillTriangularPatch recurse into each other for leftover triangular regions, and mergeRowVector
 * emits the faces between adjacent vertex rows.
 */
using System;
using System.Collections.Generic;

using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;

using ZenviNia.SolviFen;
using ZenviNia.Geometry;

using Karamba.GHopper.Geometry;
using Karamba.Geometry;


namespace gardaRia
{
    /// <summary>
    /// One instance builds one mesh: OutputMesh and VertexCount keep growing with every face
    /// meshed, so a second MeshBrep call adds to the same mesh and welds against its vertices.
    /// </summary>
    class BrepMesher
    {
        /// <summary>
        /// Surface of the face currently being meshed when it is curved; null for planar faces, and
        /// then ProjectSegmentToFace returns straight lines.
        /// </summary>
        internal BrepFace NonPlanarFace;
        /// <summary>
        /// TargetEdgeLength sets every segment count by rounding length over it;
        /// VertexMergeTolerance is the weld distance used by AddOrFindVertex.
        /// </summary>
        internal double TargetEdgeLength, VertexMergeTolerance;
        internal Mesh OutputMesh;
        /// <summary>
        /// Number of vertices AddOrFindVertex has placed; new points are written at this index and
        /// only indices below it are searched for merges.
        /// </summary>
        internal int VertexCount;
        internal int SpareIndex;
        internal bool IsDirty;
        internal double IntersectionTolerance = 1e-06;

        internal BrepMesher(double sideLength, double mergeLength)
        {
            OutputMesh = new Mesh();
            TargetEdgeLength = sideLength;
            IntersectionTolerance = mergeLength;
            // The merge distance is 0.001 scaled by SolviFen.mScaleFromCAD. mergeLength sets the
            // plane-intersection tolerance instead.
            VertexMergeTolerance = 0.001 * SolviFen.mScaleFromCAD;
        }

        /// <summary>
        /// Works on a duplicate, so shrinking the underlying surfaces with ShrinkFaces leaves the
        /// caller's brep as it was; each face is then copied out as a one-face Brep and meshed on
        /// its own.
        /// </summary>
        internal void MeshBrep(Brep brep, double maxSidel)
        {
            int count = brep.Faces.Count;
            Brep shrunkBrep = brep.DuplicateBrep();
            shrunkBrep.Faces.ShrinkFaces();

            for (int i = 0; i < count; i++)
            {
                // DuplicateFace(false) yields a Brep holding only this face, so subdivideFace can
                // read Faces[0] and the face's own edges.
                Brep brepPart = shrunkBrep.Faces[i].DuplicateFace(false);
                subdivideFace(brepPart, maxSidel);
            }
        }

        /// <summary>
        /// Builds boundary vertex chains for a three- or four-edged face and passes them to a patch
        /// filler; a face with any other edge count adds nothing to the mesh.
        /// </summary>
        private void subdivideFace(Brep face, double maxSidel)
        {
            BrepFace surface = face.Faces[0];
            // NonPlanarFace is only ever assigned here. A planar face clears the field.
            NonPlanarFace = null;
            if (surface != null)
                if (!surface.IsPlanar())
                    NonPlanarFace = surface;

            double side1 = 0.0;
            double side2 = 0.0;
            double side3 = 0.0;
            double diagonal = 0.0;

            // The swaps below leave the two edges whose lengths are closest in edge0 and edge1,
            // edge0 the shorter, and the odd one in edge2. Example lengths 3, 5, 3.2: the first
            // swap moves 3.2 to edge0 (diff 1.8), the second moves 3 to edge1 (diff 0.2), the
            // third orders them, giving edge0 3, edge1 3.2, edge2 5.
            if (face.Edges.Count == 3)
            {
                Curve edge0 = face.Edges[0].DuplicateCurve();
                Curve edge1 = face.Edges[1].DuplicateCurve();
                Curve edge2 = face.Edges[2].DuplicateCurve();
                side1 = edge0.GetLength();
                side2 = edge1.GetLength();
                side3 = edge2.GetLength();

                double diff = Math.Abs(side1 - side2);
                double test = Math.Abs(side3 - side2);

                if (test < diff)
                {
                    diff = test;
                    Curve temp = edge0;
                    edge0 = edge2;
                    edge2 = temp;
                    double tempS = side1;
                    side1 = side3;
                    side3 = tempS;
                }
                
                test = Math.Abs(side3 - side1);
                if (test < diff)
                {
                    Curve temp = edge1;
                    edge1 = edge2;
                    edge2 = temp;
                    double tempS = side2;
                    side2 = side3;
                    side3 = tempS;
                }
                
                if (side2 < side1)
                {
                    double tempDist = side1;
                    side1 = side2;
                    side2 = tempDist;
                    Curve temp = edge0;
                    edge0 = edge1;
                    edge1 = temp;
                }

                // Finds the nearest pair of endpoints of edge0 and edge1 and reverses one or both
                // so that both start at that shared corner, which becomes v1; on ties the earlier
                // test wins.
                diff = edge0.PointAtStart.DistanceTo(edge1.PointAtStart);
                test = edge0.PointAtStart.DistanceTo(edge1.PointAtEnd);
                double test1 = edge0.PointAtEnd.DistanceTo(edge1.PointAtStart);
                double test2 = edge0.PointAtEnd.DistanceTo(edge1.PointAtEnd);
                diff = Math.Min(diff, test);
                diff = Math.Min(diff, test1);
                diff = Math.Min(diff, test2);
                if (diff == test)
                    edge1.Reverse();
                else if (diff == test1)
                    edge0.Reverse();
                else if (diff == test2)
                {
                    edge0.Reverse();
                    edge1.Reverse();
                }

                // Turns edge2 so it starts at edge0's end, making it run from v2 to v3.
                if (edge0.PointAtEnd.DistanceTo(edge2.PointAtEnd) < edge0.PointAtEnd.DistanceTo(edge2.PointAtStart))
                    edge2.Reverse();

                int v1 = AddOrFindVertex(edge0.PointAtStart);
                int v2 = AddOrFindVertex(edge0.PointAtEnd);
                int v3 = AddOrFindVertex(edge1.PointAtEnd);

                List<int> bottomEdge = new List<int>();
                List<int> rightEdge = new List<int>();
                List<int> leftEdge = new List<int>();
                
                // Segment counts round to nearest: side1 2.6 with TargetEdgeLength 1 gives
                // (int)3.1 = 3, and DivideByCount without ends yields the 2 interior points, so
                // bottomEdge is v1, two points, v2. Under half a target length numSeg is 0, p1
                // stays empty and the chain is only its two corners.
                int numSeg = (int)(side1 / TargetEdgeLength + 0.5);
                Point3d[] p1, p2, p3;
                p1 = new Point3d[0];
                p2 = new Point3d[0];
                p3 = new Point3d[0];
                if (numSeg > 0)
                    edge0.DivideByCount(numSeg, false, out p1);
                int n1 = p1.GetUpperBound(0) + 1;
                bottomEdge.Add(v1);
                for (int i = 0; i < n1; i++)
                    bottomEdge.Add(AddOrFindVertex(p1[i]));
                bottomEdge.Add(v2);

                numSeg = (int)(side3 / TargetEdgeLength + 0.5);
                if (numSeg > 0)
                    edge2.DivideByCount(numSeg, false, out p3);
                int n3 = p3.GetUpperBound(0) + 1;
                leftEdge.Add(v2);
                for (int i = 0; i < n3; i++)
                    leftEdge.Add(AddOrFindVertex(p3[i]));
                leftEdge.Add(v3);

                // The edge1 count is capped at n1 + n3, the interior points of the other two sides
                // together; with n1 = 2 and n3 = 1 it gets at most 3 segments.
                numSeg = Math.Min((int)(side2 / TargetEdgeLength + 0.5), n1 + n3);
                if (numSeg > 0)
                    edge1.DivideByCount(numSeg, false, out p2);
                int n2 = p2.GetUpperBound(0) + 1;
                rightEdge.Add(v1);
                for (int i = 0; i < n2; i++)
                    rightEdge.Add(AddOrFindVertex(p2[i]));
                rightEdge.Add(v3);

                // Chains go in as bottom v1 to v2, right v1 to v3, left v2 to v3: bottom and right
                // share their first vertex and left runs from bottom's last to right's last, the
                // layout FillTriangularPatch walks.
                FillTriangularPatch(bottomEdge, rightEdge, leftEdge);
            }
            else if (face.Edges.Count == 4)
            {
                Curve[] edges = new Curve[4];
                for (int i = 0; i < 4; i++)
                    edges[i] = face.Edges[i].DuplicateCurve();

                // Links the four edges end to start within a fixed absolute gap of 0.0001: for
                // each slot i, the first later edge touching the end of edge i-1 is reversed if it
                // touches with its end and swapped into slot i; j equal to i means it is already
                // in place. edge0 keeps its own direction.
                double maxDistance = 0.0001;
                for (int i = 1; i <= 3; i++)
                {
                    Point3d point = edges[i - 1].PointAtEnd;
                    for (int j = i; j <= 3; j++)
                        if (point.DistanceTo(edges[j].PointAtStart) < maxDistance)
                        {
                            if (j <= i)
                                break;
                            Curve temp = edges[i];
                            edges[i] = edges[j];
                            edges[j] = temp;
                            break;
                        }
                        else if (point.DistanceTo(edges[j].PointAtEnd) < maxDistance)
                        {
                            edges[j].Reverse();
                            if (j <= i)
                                break;
                            Curve temp = edges[i];
                            edges[i] = edges[j];
                            edges[j] = temp;
                            break;
                        }
                }

                Curve edge0 = edges[0];
                Curve edge1 = edges[1];
                Curve edge2 = edges[2];
                Curve edge3 = edges[3];
                side1 = edge0.GetLength();
                side2 = edge1.GetLength();
                side3 = edge2.GetLength();
                double side4 = edge3.GetLength();

                // Rotates the loop without changing its order so that edge0 is a longest edge; on
                // equal lengths side2, then side3, then side4 is preferred over side1.
                if (side2 >= Math.Max(side1, Math.Max(side3, side4)))
                {
                    Curve temp = edge0;
                    double tempS = side1;

                    edge0 = edge1;
                    edge1 = edge2;
                    edge2 = edge3;
                    edge3 = temp;

                    side1 = side2;
                    side2 = side3;
                    side3 = side4;
                    side4 = tempS;
                }
                else if (side3 >= Math.Max(side1,Math.Max(side2, side4)))
                {
                    Curve temp = edge0;
                    double tempS = side1;

                    edge0 = edge2;
                    edge2 = temp;
                    temp = edge3;
                    edge3 = edge1;
                    edge1 = temp;

                    side1 = side3;
                    side3 = tempS;
                    tempS = side4;
                    side4 = side2;
                    side2 = tempS;
                }
                else if (side4 >= Math.Max(side1, Math.Max(side3, side2)))
                {
                    Curve temp = edge0;

                    double tempS = side1;
                    edge0 = edge3;
                    edge3 = edge2;
                    edge2 = edge1;
                    edge1 = temp;

                    side1 = side4;
                    side4 = side3;
                    side3 = side2;
                    side2 = tempS;
                }

                // Corners in loop order; the four chains built next run v1 to v2, v2 to v3, v3 to
                // v4 and v4 to v1, the closed loop FillQuadPatch expects.
                int v1 = AddOrFindVertex(edge0.PointAtStart);
                int v2 = AddOrFindVertex(edge0.PointAtEnd);
                int v3 = AddOrFindVertex(edge1.PointAtEnd);
                int v4 = AddOrFindVertex(edge2.PointAtEnd);

                 List<int> bottomEdge = new List<int>();
                List<int> rightEdge = new List<int>();
                List<int> topEdge = new List<int>();
                List<int> leftEdge = new List<int>();

                int numSeg = (int)(side1 / TargetEdgeLength + 0.5);
                Point3d[] p1, p2, p3, p4;
                p1 = new Point3d[0];
                p2 = new Point3d[0];
                p3 = new Point3d[0];
                p4 = new Point3d[0];
                if (numSeg > 0)
                    edge0.DivideByCount(numSeg, false, out p1);
                int n1 = p1.GetUpperBound(0) + 1;
                bottomEdge.Add(v1);
                for (int i = 0; i < n1; i++)
                    bottomEdge.Add(AddOrFindVertex(p1[i]));
                bottomEdge.Add(v2);

                numSeg = (int)(side2 / TargetEdgeLength + 0.5);
                if (numSeg > 0)
                    edge1.DivideByCount(numSeg, false, out p2);
                int n2 = p2.GetUpperBound(0) + 1;
                rightEdge.Add(v2);
                for (int i = 0; i < n2; i++)
                    rightEdge.Add(AddOrFindVertex(p2[i]));
                rightEdge.Add(v3);

                numSeg = (int)(side3 / TargetEdgeLength + 0.5);
                if (numSeg > 0)
                    edge2.DivideByCount(numSeg, false, out p3);
                int n3 = p3.GetUpperBound(0) + 1;
                topEdge.Add(v3);
                for (int i = 0; i < n3; i++)
                    topEdge.Add(AddOrFindVertex(p3[i]));
                topEdge.Add(v4);

                numSeg = (int)(side4 / TargetEdgeLength + 0.5);
                if (numSeg > 0)
                    edge3.DivideByCount(numSeg, false, out p4);
                int n4 = p4.GetUpperBound(0) + 1;
                leftEdge.Add(v4);
                for (int i = 0; i < n4; i++)
                    leftEdge.Add(AddOrFindVertex(p4[i]));
                leftEdge.Add(v1);

                FillQuadPatch(bottomEdge, rightEdge, topEdge, leftEdge);
            }
        }

        /// <summary>
        /// Gives a curve from p1 to p2: the straight line when NonPlanarFace is null, otherwise the
        /// part of the face's section by a plane through p1, p2 and the surface normal at the point
        /// nearest their midpoint. The while loop runs at most once. With no section curves the
        /// straight line is returned, and if Trim fails the whole first section curve is kept.
        /// </summary>
        internal Curve ProjectSegmentToFace(Point3d p1, Point3d p2)
        {
            Point3d m = BasicOpenNurbs.calcMidPoint(p1, p2);

            Point3d closest = m;
            Curve segment = new LineCurve(p1, p2);
            BrepFace face = NonPlanarFace;
            while (face != null)
            {
                double u = 0;
                double v = 0;
                // u and v first hold surface parameters for the normal and are later reused as
                // parameters on the section curve.
                NonPlanarFace.ClosestPoint(closest, out u, out v);
                Vector3d vector = NonPlanarFace.NormalAt(u, v);

                Plane plane = new Plane(p1, p2, p1 + vector);
                Curve[] sections = new Curve[0];
                Point3d[] dummy2 = new Point3d[0];

                // Only the first section curve is used, even when the plane cuts the face in
                // several pieces.
                Intersection.BrepPlane(NonPlanarFace.DuplicateFace(false), plane, IntersectionTolerance, out sections, out dummy2);
                if (sections == null || sections.Length == 0)
                    break;

                segment = sections[0];
                segment.ClosestPoint(p1, out v);
                segment.ClosestPoint(p2, out u);
                Curve trimmed;
                // Trim needs increasing parameters, so the smaller of the two closest-point
                // parameters is passed first.
                if (u < v)
                    trimmed = segment.Trim(u, v);
                else
                    trimmed = segment.Trim(v, u);
                if (trimmed != null)
                    segment = trimmed;

                // Orients the result to start near p1, so DivideEdge's interior points run from
                // vertex1 towards vertex2.
                if (segment.PointAtEnd.DistanceTo(p1) < segment.PointAtStart.DistanceTo(p1))
                    segment.Reverse();

                break;
            }

            return segment;
        }

        /// <summary>
        /// Scans every placed vertex, so meshing n vertices costs on the order of n squared
        /// distance checks; the first one closer than VertexMergeTolerance is reused, which is how
        /// adjacent faces and sub-patches end up sharing indices. Mesh vertices are single
        /// precision, so the comparison uses their float-rounded coordinates.
        /// </summary>
        internal int AddOrFindVertex(Point3d point)
        {
            for (int i = 0; i < VertexCount; i++)
            {
                Point3d test1 = (Point3d)OutputMesh.Vertices[i];
                double test = test1.DistanceTo(point);
                if (test < VertexMergeTolerance)
                {
                    return i;
                }
            }

            // Writes at index VertexCount and then advances it; the post-increment returns the
            // index just written.
            OutputMesh.Vertices.SetVertex(VertexCount, point);
            return VertexCount++;
        }

        /// <summary>
        /// Returns vertex indices from vertex1 to vertex2 along the projected curve, with
        /// round(length / TargetEdgeLength) segments. Example: length 2.4 with target 1 gives 2
        /// segments, one interior point and the list vertex1, new, vertex2; any length under 1.5
        /// gives only the two ends.
        /// </summary>
        internal List<int> DivideEdge(int vertex1, int vertex2)
        {
            Point3d p1 = (Point3d)OutputMesh.Vertices[vertex1];
            Point3d p2 = (Point3d)OutputMesh.Vertices[vertex2];

            Curve edge = ProjectSegmentToFace(p1, p2);
            int numSeg = (int)(edge.GetLength() / TargetEdgeLength + 0.5);
            List<int> list = new List<int>(numSeg + 1);
            list.Add(vertex1);
            if (numSeg > 1)
            {
                double[] t = edge.DivideByCount(numSeg, false);
                // DivideByCount without ends returns numSeg - 1 parameters, hence the decrement
                // before the loop.
                numSeg--;
                for (int i = 0; i < numSeg; i++)
                    list.Add(AddOrFindVertex(edge.PointAt(t[i])));
            }

            list.Add(vertex2);

            return list;
        }

        /// <summary>
        /// Expects bottom and right to start at the same corner and left to run from bottom's last
        /// vertex to right's last. Columns are drawn from bottom[c] to right[c]; the region is then
        /// closed with left or by recursing on the leftover triangle, and neighbouring columns are
        /// stitched by mergeRowVector.
        /// </summary>
        internal void FillTriangularPatch(List<int> bottomEdge, List<int> rightEdge, List<int> leftEdge)
        {
            int numBottom = bottomEdge.Count;
            int numRight = rightEdge.Count;
            int numLeft = leftEdge.Count;
            int numSeg;
            List<int> temp;

            // These branches rename the three chains so that right has the most vertices and
            // bottom at least as many as left; reversals are done on copies, so the caller's lists
            // are never changed here.
            if (numBottom > numRight)
                if (numBottom > numLeft)
                    if (numRight > numLeft)
                    {
                        numSeg = numRight;
                        temp = rightEdge;
                        numRight = numBottom;
                        rightEdge = bottomEdge;
                        numBottom = numSeg;
                        bottomEdge = temp;
                        leftEdge = new List<int>(leftEdge);
                        leftEdge.Reverse();
                    }
                    else
                    {
                        numSeg = numRight;
                        temp = rightEdge;
                        numRight = numBottom;
                        rightEdge = new List<int>(bottomEdge);
                        rightEdge.Reverse();
                        numBottom = numLeft;
                        bottomEdge = leftEdge;
                        numLeft = numSeg;
                        leftEdge = new List<int>(temp);
                        leftEdge.Reverse();
                    }
                else
                {
                    numSeg = numRight;
                    temp = rightEdge;
                    bottomEdge = new List<int>(bottomEdge);
                    bottomEdge.Reverse();
                    numRight = numLeft;
                    rightEdge = new List<int>(leftEdge);
                    rightEdge.Reverse();
                    numLeft = numSeg;
                    leftEdge = new List<int>(temp);
                    leftEdge.Reverse();
                }
            else if (numRight >= numLeft)
            {
                if (numBottom < numLeft)
                {
                    numSeg = numBottom;
                    temp = new List<int>(bottomEdge);
                    temp.Reverse();
                    numBottom = numLeft;
                    bottomEdge = new List<int>(leftEdge);
                    bottomEdge.Reverse();
                    numLeft = numSeg;
                    leftEdge = temp;
                    rightEdge = new List<int>(rightEdge);
                    rightEdge.Reverse();
                }
            }
            else
            {
                numSeg = numBottom;
                temp = new List<int>(bottomEdge);
                temp.Reverse();
                bottomEdge = new List<int>(rightEdge);
                bottomEdge.Reverse();
                numBottom = numRight;
                numRight = numLeft;
                rightEdge = new List<int>(leftEdge);
                rightEdge.Reverse();
                numLeft = numSeg;
                leftEdge = temp;
            }

            // Column 0 is the shared corner alone, so mergeRowVector fans the first strip into
            // triangles.
            List<List<int>> gridPoints = new List<List<int>>();
            gridPoints.Add(new List<int>(1));
            gridPoints[0].Add(bottomEdge[0]);
            int column;
            // Column c joins bottom[c] to right[c]; bottom being no longer than right keeps these
            // indices in range.
            for (column = 1; column < numBottom - 1; column++)
                gridPoints.Add(DivideEdge(bottomEdge[column], rightEdge[column]));

            // If right has no more vertices than bottom, left is the last column. Otherwise the
            // strip stops at column numBottom - 1 and the rest is a triangle of newRow (left's
            // first vertex to right[column]), left and right's remaining vertices, filled by
            // recursion. Example: counts 3, 5, 2 draw one column bottom[1] to right[1], then
            // recurse on newRow, left and right[2..4].
            if (column >= numRight - 1)
                gridPoints.Add(leftEdge);
            else
            {
                List<int> newRow = DivideEdge(leftEdge[0], rightEdge[column]);
                gridPoints.Add(newRow);
                List<int> newBottomEdge = new List<int>();
                for (int rr = column; rr < numRight; rr++)
                    newBottomEdge.Add(rightEdge[rr]);
                FillTriangularPatch(newRow, leftEdge, newBottomEdge);
            }

            // Faces of the recursive call above are added before these strips.
            int upperBound = gridPoints.Count - 1;

            for (column = 0; column < upperBound; column++)
                mergeRowVector(gridPoints[column], gridPoints[column + 1]);
        }

        /// <summary>
        /// Expects four chains forming a closed loop in the order bottom, right, top, left, each
        /// starting where the previous one ends.
        /// </summary>
        internal void FillQuadPatch(List<int> bottomEdge, List<int> rightEdge, List<int> topEdge, List<int> leftEdge)
        {
            int numBottom = bottomEdge.Count;
            int numRight = rightEdge.Count;
            int numTop = topEdge.Count;
            int numLeft = leftEdge.Count;
            int numSeg;
            List<int> temp;

            // Each branch rotates the loop by one, two or three places, or leaves it, so that
            // bottom ends up with the most vertices while the loop order is kept; lists are
            // reassigned, not copied.
            if (numBottom > numRight)
                if (numBottom > numTop)
                {
                    if (numBottom <= numLeft)
                    {
                        numSeg = numBottom;
                        temp = bottomEdge;
                        numBottom = numLeft;
                        bottomEdge = leftEdge;
                        numLeft = numTop;
                        leftEdge = topEdge;
                        numTop = numRight;
                        topEdge = rightEdge;
                        numRight = numSeg;
                        rightEdge = temp;
                    }
                }
                else if (numTop > numLeft)
                {
                    numSeg = numBottom;
                    temp = bottomEdge;
                    numBottom = numTop;
                    bottomEdge = topEdge;
                    numTop = numSeg;
                    topEdge = temp;
                    numSeg = numRight;
                    temp = rightEdge;
                    numRight = numLeft;
                    rightEdge = leftEdge;
                    numLeft = numSeg;
                    leftEdge = temp;
                }
                else
                {
                    numSeg = numBottom;
                    temp = bottomEdge;
                    numBottom = numLeft;
                    bottomEdge = leftEdge;
                    numLeft = numTop;
                    leftEdge = topEdge;
                    numTop = numRight;
                    topEdge = rightEdge;
                    numRight = numSeg;
                    rightEdge = temp;
                }
            else if (numRight > numTop)
                if (numRight > numLeft)
                {
                    numSeg = numBottom;
                    temp = bottomEdge;
                    numBottom = numRight;
                    bottomEdge = rightEdge;
                    numRight = numTop;
                    rightEdge = topEdge;
                    numTop = numLeft;
                    topEdge = leftEdge;
                    numLeft = numSeg;
                    leftEdge = temp;
                }
                else
                {
                    numSeg = numBottom;
                    temp = bottomEdge;
                    numBottom = numLeft;
                    bottomEdge = leftEdge;
                    numLeft = numTop;
                    leftEdge = topEdge;
                    numTop = numRight;
                    topEdge = rightEdge;
                    numRight = numSeg;
                    rightEdge = temp;
                }
            else if (numTop > numLeft)
            {
                numSeg = numBottom;
                temp = bottomEdge;
                numBottom = numTop;
                bottomEdge = topEdge;
                numTop = numSeg;
                topEdge = temp;
                numSeg = numRight;
                temp = rightEdge;
                numRight = numLeft;
                rightEdge = leftEdge;
                numLeft = numSeg;
                leftEdge = temp;
            }
            else
            {
                numSeg = numBottom;
                temp = bottomEdge;
                numBottom = numLeft;
                bottomEdge = leftEdge;
                numLeft = numTop;
                leftEdge = topEdge;
                numTop = numRight;
                topEdge = rightEdge;
                numRight = numSeg;
                rightEdge = temp;
            }

            List<List<int>> gridPoints = new List<List<int>>(numTop);

            // Equal opposite sides: columns run from top down to bottom, the i-th counted from
            // top's far end matching bottom[i], bounded by leftEdge and a reversed copy of
            // rightEdge, which also run top to bottom.
            if(numTop == numBottom)
            {
                // With no interior points on left or right the face is a single strip, so top is
                // reversed to run alongside bottom and the two rows are stitched directly.
                if(numLeft == 2 && numRight == 2)
                {
                    topEdge = new List<int>(topEdge);
                    topEdge.Reverse();
                    mergeRowVector(bottomEdge, topEdge);
                    return;
                }

                gridPoints.Add(leftEdge);
                for (int i = 1; i < numBottom - 1; i++)
                    gridPoints.Add(DivideEdge(topEdge[numTop - 1 - i], bottomEdge[i]));

                rightEdge = new List<int>(rightEdge);
                rightEdge.Reverse();
                gridPoints.Add(rightEdge);

                for (int i = 0; i < numBottom - 1; i++)
                    mergeRowVector(gridPoints[i], gridPoints[i + 1]);

                return;
            }

            // Same single-strip case when bottom is longer; mergeRowVector fans bottom's extra
            // vertices into triangles.
            if (numLeft == 2 && numRight == 2)
            {
                topEdge = new List<int>(topEdge);
                topEdge.Reverse();
                mergeRowVector(bottomEdge, topEdge);
                return;
            }

            // Centres top's span over bottom, giving the first splitNum bottom segments to a left
            // triangle and the rest past the last column to a right triangle. Example: 7 bottom
            // and 3 top vertices give splitNum 2; columns run v4 to bottom[2], top[1] to bottom[3]
            // and v3 to bottom[4], leaving bottom[4..6] on the right.
            int splitNum = (numBottom - numTop) / 2;
            List<int> temp1 = new List<int>();
            for (int i = splitNum; i >= 0; i--)
                temp1.Add(bottomEdge[i]);

            List<int> gridPoint0 = DivideEdge(leftEdge[0], bottomEdge[splitNum]);
            // Left triangle: gridPoint0 from v4, leftEdge from v4 to v1, and bottom[splitNum..0]
            // ending at v1, matching FillTriangularPatch's layout.
            if (splitNum > 0)
                FillTriangularPatch(gridPoint0, leftEdge, temp1);

            gridPoints.Add(gridPoint0);
            for (int i = 1; i < numTop; i++)
                gridPoints.Add(DivideEdge(topEdge[numTop - i - 1], bottomEdge[splitNum + i]));

            int upperBound = gridPoints.Count - 1;
            for (int i = 0; i < upperBound; i++)
                mergeRowVector(gridPoints[i], gridPoints[i + 1]);

            temp1 = new List<int>();
            for (int i = splitNum + numTop - 1; i < numBottom; i++)
                temp1.Add(bottomEdge[i]);

            // Reverses in place, so whichever list became rightEdge is also changed for its owner;
            // it then runs v3 to v2, starting where the last column starts.
            rightEdge.Reverse();
            // The right triangle exists only when bottom vertices remain past the last column;
            // with 7 and 3 that is 7 - 2 - 3 = 2.
            if ((numBottom - splitNum - numTop) > 0)
                FillTriangularPatch(gridPoints[numTop - 1], rightEdge, temp1);
        }

        /// <summary>
        /// Stitches two rows that run side by side from the same end: a quad for each step shared
        /// by both rows, then the longer row's extra vertices fanned as triangles to the shorter
        /// row's last vertex. Example: rows of 5 and 3 give 2 quads and 2 triangles.
        /// </summary>
        private void mergeRowVector(List<int> v1, List<int> v2)
        {
            int numA = v1.Count;
            int numB = v2.Count;
            int numSeg = Math.Min(numA, numB);

            // The order v1[i], v1[i-1], v2[i-1], v2[i] sets the winding of every face added here.
            for (int i = 1; i < numSeg; i++)
                OutputMesh.Faces.AddFace(v1[i], v1[i - 1], v2[i - 1], v2[i]);

            if (numA > numSeg)
            {
                for (int i = numSeg; i < numA; i++)
                    OutputMesh.Faces.AddFace(v1[i], v1[i - 1], v2[numSeg - 1]);
            }
            else
            {
                for (int i = numSeg; i < numB; i++)
                    OutputMesh.Faces.AddFace(v1[numSeg - 1], v2[i - 1], v2[i]);
            }

        }
    }
}
