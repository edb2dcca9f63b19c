/*
 * Geometry helpers built on RhinoCommon that turn lines, points, curves and breps into new curves
 * or lines. ChainLinesToCurves walks short segments that carry a direction into smooth control
 * point curves, and can pull each step onto a mesh. SplitCurvePairPoints divides two curves into
 * rows of points and passes them to ZipPointsToLines, which joins the rows with a zigzag of lines;
 * BuildLayerLines joins the points with equal index in successive point sets. HatchBrepWithCurves
 * cuts a brep with three families of parallel planes at equal spacing and calls IsBoxBehind to
 * stop stepping once the planes have passed its bounding box. RemoveOverlappingLines and
 * SplitCurveAtIntersections clean up and split lines and curves; the methods share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using System.Diagnostics;
using Rhino.Geometry.Intersect;

internal static partial class CurveUtilities
{
    /// <summary>
    /// Chains an unordered collection of lines into control point curves,
    /// following the direction of each line and optionally pulling the points to a mesh.
    /// </summary>
    /// <param name="edges">Unordered List of Lines</param>
    /// <param name="mesh">Optional mesh the points are pulled to</param>
    /// <param name="tolerance">Maximum distance used to match points</param>
    internal static List<Curve> ChainLinesToCurves(List<Line> edges, Mesh mesh, double tolerance)
    {
        // Fewer than two lines return null rather than an empty list, so callers must check for
        // null.
        if (edges.Count < 2)
            return null;

        // points holds the start point of each edge and vectors holds its scaled direction. The
        // two lists stay index-aligned throughout, so every RemoveAt on one is repeated on the
        // other.
        List<Point3d> points = new List<Point3d>(edges.Count);
        List<Vector3d> vectors = new List<Vector3d>(edges.Count);

        Point3d pointC = new Point3d();
        double lengthLongest = edges[0].Length;
        Vector3d vector;

        // One pass sums the start points for the centroid and finds the longest edge, which sets
        // the step scale below.
        for (int i = 0; i < edges.Count; i++)
        {
            Point3d pointi = edges[i].From;
            pointC = pointC + pointi;

            if (edges[i].Length > lengthLongest)
            {
                lengthLongest = edges[i].Length;
            }

            points.Add(pointi);
        }

        // Each step vector points along its edge and has length tolerance/4 plus tolerance times
        // length/(5/3 of the longest edge), so steps run from a quarter of the tolerance up to
        // 0.85 of it. Example: tolerance 1 and longest edge 3 give VectorConstant 5; an edge of
        // length 3 steps 0.25 + 0.6 = 0.85 and one of length 1.5 steps 0.25 + 0.3 = 0.55.
        double VectorConstant = (lengthLongest * 5 / 3);
        double addition = tolerance / 4;

        for (int i = 0; i < edges.Count; i++)
        {
            vector = edges[i].To - edges[i].From;

            double lengthi = vector.Length;
            vector.Unitize();
            vector *= (addition + (lengthi / VectorConstant * tolerance));

            vectors.Add(vector);
        }

        // Chaining starts at the start point nearest the centroid of all start points.
        Point3d pointCentral = pointC / edges.Count;
        Point3d pointStart = points[0];
        double distanceStart = pointStart.DistanceTo(pointCentral);
        int indexStart = 0;

        for (int i = 1; i < points.Count; i++)
        {
            double dist = points[i].DistanceTo(pointCentral);
            if (dist < distanceStart)
            {
                distanceStart = dist;
                indexStart = i;
            }
        }

        List<Curve> lineCurves = new List<Curve>();
        // A predicted step counts as landing on a remaining point only if it comes within half the
        // tolerance of it.
        double radius = tolerance / 2;

        #region McLoops
        // Each pass grows one curve from the current seed, first forward along its vector and then
        // backward. The loop stops when three or fewer points remain, and those leftover points
        // are not turned into curves.
        while (points.Count > 3)
        {
            pointStart = points[indexStart];

            // vec keeps the seed direction for the backward pass, because vector is overwritten as
            // the forward walk proceeds.
            var vec = vector = vectors[indexStart];

            // temp_startPoint keeps the seed position for the backward pass and then serves as
            // that pass's previous point.
            Point3d temp_startPoint = pointStart;

            points.RemoveAt(indexStart);
            vectors.RemoveAt(indexStart);

            List<Point3d> newLine = new List<Point3d>();

            newLine.Add(pointStart);

            Vector3d temp_vector = vector;
            Point3d temp_point = pointStart;

            // The first forward step goes straight along the seed vector. The line stores this
            // predicted position, not the input point that matched it.
            pointStart = pointStart + vector;

            distanceStart = points[0].DistanceTo(pointStart);
            indexStart = 0;

            for (int j = 1; j < points.Count; j++)
            {
                double dist = points[j].DistanceTo(pointStart);

                if (dist < distanceStart)
                {
                    distanceStart = dist;
                    indexStart = j;
                }
            }

            Curve temp_curve;
            double tocurve;

            // Without a match within radius the forward walk is skipped, and the line holds only
            // the seed point.
            if (distanceStart < radius)
            {
                #region Process
                // The matched point's vector sets the direction of the first blended step, and the
                // matched point and its vector are consumed.
                vector = vectors[indexStart];

                //Remove
                points.RemoveAt(indexStart);
                vectors.RemoveAt(indexStart);
                
                newLine.Add(pointStart);

                //Loop
                for (int i = 0; i < 10000; i++)
                {
                    // The next step blends three quarters of the matched point's vector with a
                    // quarter of the previous step. Both signs of the matched vector are tried,
                    // and the candidate farther from the previous point wins, so the walk keeps
                    // moving forward even when neighbouring edges point opposite ways; temp_vector
                    // records the chosen sign for the next blend.
                    Vector3d vector1 = vector * 0.75 + temp_vector / 4;
                    Vector3d vector2 = temp_vector / 4 - vector * 0.75;

                    var point1 = pointStart + vector1;
                    var point2 = pointStart + vector2;

                    if (temp_point.DistanceTo(point1) < temp_point.DistanceTo(point2))
                    {
                        temp_point = pointStart;
                        pointStart = point2;

                        temp_vector = -vector;
                    }
                    else
                    {
                        temp_point = pointStart;
                        pointStart = point1;

                        temp_vector = vector;
                    }

                    // Once every point is consumed the walk ends, and the step just computed is
                    // not added.
                    if (points.Count < 1)
                        break;

                    // The position pulled onto the mesh replaces the prediction; the search
                    // reaches at most tolerance from it.
                    if (mesh != null)
                    {
                        Point3d ClosestPoint;

                        mesh.ClosestPoint(pointStart, out ClosestPoint, tolerance);

                        pointStart = ClosestPoint;
                    }

                    indexStart = 0;
                    // A linear scan finds the remaining point nearest the new position; its vector
                    // steers the next step.
                    distanceStart = points[0].DistanceTo(pointStart);

                    for (int j = 1; j < points.Count; j++)
                    {
                        double dist = points[j].DistanceTo(pointStart);

                        if (dist < distanceStart)
                        {
                            indexStart = j;
                            distanceStart = dist;
                        }
                    }

                    // The walk ends when no remaining point lies within radius of the step.
                    if (distanceStart > radius)
                        break;

                    vector = vectors[indexStart];

                    // Closure test: a step that comes within tolerance of an earlier point of the
                    // line ends the walk. The last three points are excluded because consecutive
                    // steps are usually closer together than the tolerance.
                    bool check = false;

                    for (int j = 0; j < newLine.Count - 3; j++)
                    {
                        if (newLine[j].DistanceTo(pointStart) < tolerance)
                        {
                            check = true;
                            break;
                        }
                    }

                    if (check)
                        break;

                    // An accepted step records its position and consumes the matched point and its
                    // vector.
                    newLine.Add(pointStart);

                    points.RemoveAt(indexStart);
                    vectors.RemoveAt(indexStart);
                }
                #endregion
            }

            // Backward pass: it starts one seed vector behind the seed position and uses the
            // reversed seed vector as the previous step. It runs even when the forward pass found
            // no match.
            if (points.Count > 0)
            {
                pointStart = temp_startPoint - vec;
                temp_vector = -vec;

                distanceStart = points[0].DistanceTo(pointStart);
                indexStart = 0;

                for (int i = 1; i < points.Count; i++)
                {
                    double dist = points[i].DistanceTo(pointStart);

                    if (dist < distanceStart)
                    {
                        distanceStart = dist;
                        indexStart = i;
                    }
                }

                if (distanceStart < radius)
                {
                    #region Process
                    vector = vectors[indexStart];

                    //Remove
                    points.RemoveAt(indexStart);
                    vectors.RemoveAt(indexStart);

                    // Backward points are inserted at the front, so the line stays ordered from
                    // its backward end to its forward end.
                    newLine.Insert(0, pointStart);

                    //Loop
                    for (int i = 0; i < 10000; i++)
                    {
                        Vector3d vector1 = vector * 0.75 + temp_vector / 4;
                        Vector3d vector2 = temp_vector / 4 - vector * 0.75;

                        Point3d point1 = pointStart + vector1;
                        Point3d point2 = pointStart + vector2;

                        // The direction choice matches the forward walk but is measured from the
                        // previous backward position held in temp_startPoint.
                        if (temp_startPoint.DistanceTo(point1) < temp_startPoint.DistanceTo(point2))
                        {
                            temp_startPoint = pointStart;
                            pointStart = point2;

                            temp_vector = -vector;
                        }
                        else
                        {
                            temp_startPoint = pointStart;
                            pointStart = point1;

                            temp_vector = vector;
                        }

                        if (points.Count < 1)
                            break;

                        if (mesh != null)
                        {
                            Point3d ClosestPoint;

                            mesh.ClosestPoint(pointStart, out ClosestPoint, tolerance);

                            pointStart = ClosestPoint;
                        }

                        indexStart = 0;
                        distanceStart = points[0].DistanceTo(pointStart);

                        for (int j = 1; j < points.Count; j++)
                        {
                            double dist = points[j].DistanceTo(pointStart);

                            if (dist < distanceStart)
                            {
                                indexStart = j;
                                distanceStart = dist;
                            }
                        }

                        if (distanceStart > radius)
                            break;

                        vector = vectors[indexStart];

                        bool check = false;

                        // The first three points are skipped here, because the front of the list
                        // is where points are being added.
                        for (int j = 3; j < newLine.Count; j++)
                        {
                            if (newLine[j].DistanceTo(pointStart) < tolerance)
                            {
                                check = true;
                                break;
                            }
                        }

                        if (check)
                            break;

                        newLine.Insert(0, pointStart);

                        points.RemoveAt(indexStart);
                        vectors.RemoveAt(indexStart);
                    }
                    #endregion
                }
            }

            // The ordered positions become a control point curve. When this yields null, nothing
            // is added and the outer loop continues from the current indexStart.
            temp_curve = Curve.CreateControlPointCurve(newLine);

            if (temp_curve != null)
            {
                lineCurves.Add(temp_curve);

                // Fewer than three remaining points end chaining right after a curve is added.
                if (points.Count < 3)
                    break;

                indexStart = 0;

                // Remaining points within radius of the new curve count as covered and are
                // consumed. Iterating backwards keeps the indices of unvisited entries valid while
                // items are removed.
                for (int i = points.Count - 1; i >= 0; i--)
                {
                    if (temp_curve.ClosestPoint(points[i], out tocurve, radius))
                    {
                        points.RemoveAt(i);
                        vectors.RemoveAt(i);
                    }
                }

                // The next seed is chosen by distance to the curves found so far. distanceStart
                // first becomes the distance from points[0] to its nearest curve, and indexStart
                // defaults to 0.
                distanceStart = double.MaxValue;
                indexStart = 0;

                if (points.Count > 0)
                {
                    var temporary_point = points[0];

                    for (int i = 0; i < lineCurves.Count; i++)
                    {
                        lineCurves[i].ClosestPoint(temporary_point, out tocurve);

                        double d1 = lineCurves[i].PointAt(tocurve).DistanceTo(temporary_point);

                        if (d1 < distanceStart)
                        {
                            distanceStart = d1;
                        }
                    }

                    for (int i = 1; i < points.Count; i++)
                    {
                        temporary_point = points[i];

                        bool check = true;

                        lineCurves[0].ClosestPoint(temporary_point, out tocurve);
                        double d2 = lineCurves[0].PointAt(tocurve).DistanceTo(temporary_point);

                        // A later point is a candidate only if it lies farther from the first
                        // curve than the current best.
                        if (d2 > distanceStart)
                        {
                            double maximum = distanceStart;
                            double current = d2;

                            for (int j = 1; j < lineCurves.Count; j++)
                            {
                                lineCurves[j].ClosestPoint(temporary_point, out tocurve);
                                d2 = lineCurves[j].PointAt(tocurve).DistanceTo(temporary_point);

                                // Any other curve closer to the candidate than the current best
                                // rules the candidate out.
                                if (d2 < distanceStart)
                                {
                                    check = false;
                                    break;
                                }
                                else
                                {
                                    // current is the running minimum over the curves, so maximum
                                    // ends up as the minimum of the candidate's distances to the
                                    // first two curves, or stays at the best. With a single curve
                                    // this loop does not run and the seed stays at index 0.
                                    current = Math.Min(d2, current);

                                    if (current > maximum)
                                    {
                                        maximum = current;
                                    }
                                }
                            }

                            if (check)
                            {
                                if (maximum > distanceStart)
                                {
                                    distanceStart = maximum;
                                    indexStart = i;
                                }
                            }
                        }
                    }
                }
            }
        }
        #endregion

        // Curves are returned in the order they were grown.
        return lineCurves;
    }

    /// <summary>
    /// Creates zigzag lines alternating between two point sequences
    /// </summary>
    /// <param name="skip">Number of points skipped between connections</param>
    /// <param name="main">Culls the points with the tolerance and aligns their directions first</param>
    internal static List<Line> ZipPointsToLines(List<Point3d> first, List<Point3d> second, int skip, bool main, double Tol)
    {
        List<Point3d> firstPoints = new List<Point3d>();
        List<Point3d> secondPoints = new List<Point3d>();

        // With main set, both lists are culled by PointCloudTools.CullPoints using Tol. The second
        // list is reversed when its first point lies closer to the end of the first list than to
        // its start, so both rows run the same way before zipping.
        if (main)
        {
            firstPoints = PointCloudTools.CullPoints(first, Tol);

            secondPoints = PointCloudTools.CullPoints(second, Tol);

            if (firstPoints[0].DistanceTo(secondPoints[0]) > firstPoints[firstPoints.Count - 1].DistanceTo(secondPoints[0]))
            {
                secondPoints.Reverse();
            }
        }
        else
        {
            // Without main the inputs are copied as given, so their order must already match.
            firstPoints.AddRange(first);

            secondPoints.AddRange(second);
        }

        List<Line> lines = new List<Line>();

        // The zigzag visits every (skip+1)-th point of each row, with the second row offset by
        // skip. Example: skip 1 and six points per row give f0-s1, s1-f2, f2-s3 and s3-f4 from the
        // loop, then f4-s5 from the final check.
        int firstIndex = 0;
        int secondIndex = skip;
        int skip1 = skip + 1;

        // Maxx keeps firstIndex + skip + 1 inside the first list, because each pass reads
        // firstPoints at the advanced index.
        int Maxx = firstPoints.Count - skip1;
        int secondCount = secondPoints.Count;

        for (; firstIndex < Maxx && secondIndex < secondCount;)
        {
            lines.Add(new Line(firstPoints[firstIndex], secondPoints[secondIndex]));

            firstIndex += skip1;

            lines.Add(new Line(secondPoints[secondIndex], firstPoints[firstIndex]));

            secondIndex += skip1;
        }

        // One more first-to-second line is added when both indices are still in range.
        if(firstIndex < firstPoints.Count && secondIndex < secondCount)
        {
            lines.Add(new Line(firstPoints[firstIndex], secondPoints[secondIndex]));
        }

        return lines;
    }

    /// <summary>
    /// Connects the points of consecutive point sets, grouping the lines by point index
    /// </summary>
    /// <param name="set">Point sets</param>
    /// <param name="main">Connects the last set to the first one</param>
    internal static List<List<Line>> BuildLayerLines(List<List<Point3d>> set, bool main)
    {
        List<Point3d> previousPoints = new List<Point3d>();

        // With main, the last set seeds previousPoints, so the first set connects back to it and
        // the layers form a closed ring.
        if (main)
        {
            previousPoints = set[set.Count - 1];
        }

        List<List<Line>> lines = new List<List<Line>>();

        for (int i = 0; i < set.Count; i++)
        {
            List<Point3d> currentPoints = set[i];

            if (currentPoints != null)
            {
                // Only indices present in both sets are connected; extra points of the longer set
                // get no line.
                int max = Math.Min(currentPoints.Count, previousPoints.Count);

                for (int j = 0; j < max; j++)
                {
                    // lines[j] gathers the line from every layer for point index j. Because j
                    // counts up from 0, a new group is needed only when j reaches the current
                    // group count.
                    if (j >= lines.Count)
                    {
                        lines.Add(new List<Line>());
                    }

                    lines[j].Add(new Line(previousPoints[j], currentPoints[j]));
                }

                previousPoints = currentPoints;
            }
            else
            {
                // A null set breaks the chain: the next set has an empty predecessor and gets no
                // lines.
                previousPoints = new List<Point3d>();
            }
        }

        return lines;
    }

    /// <summary>
    /// Divides two curves at the given split points and connects the division points with zigzag lines
    /// </summary>
    /// <param name="curveA">First curve</param>
    /// <param name="curveB">Second curve</param>
    /// <param name="spacingA">Division length on the first curve</param>
    /// <param name="spacingB">Division length on the second curve</param>
    /// <param name="skip">Number of points skipped between connections</param>
    /// <param name="splitPoints">Points the curves are split at</param>
    /// <param name="tolerance">Maximum distance of a split point from a curve</param>
    /// <param name="allPoints">Division points of both curves</param>
    internal static List<Line> SplitCurvePairPoints(Curve curveA, Curve curveB, double spacingA, double spacingB, int skip, List<Point3d> splitPoints, double tolerance, out List<Point3d> allPoints)
    {
        List<double> parametersA = new List<double>();
        List<double> parametersB = new List<double>();

        // Both domain ends are always break parameters, so each curve is covered from its start to
        // its end.
        parametersA.Add(curveA.Domain.Min);
        parametersA.Add(curveA.Domain.Max);

        parametersB.Add(curveB.Domain.Min);
        parametersB.Add(curveB.Domain.Max);

        double parameter = 0;
        int max = splitPoints.Count;

        for (int i = 0; i < max; i++)
        {
            Point3d splitPoint = splitPoints[i];

            // A split point adds a parameter only to a curve it lies within tolerance of; one
            // point can split both curves.
            if (curveA.ClosestPoint(splitPoint, out parameter, tolerance))
            {
                parametersA.Add(parameter);
            }

            if (curveB.ClosestPoint(splitPoint, out parameter, tolerance))
            {
                parametersB.Add(parameter);
            }
        }

        // Sorting makes each pair of consecutive parameters bound one piece trimmed below.
        parametersA.Sort();
        parametersB.Sort();

        List<Point3d> pointsA = new List<Point3d>();
        List<Point3d> pointsB = new List<Point3d>();

        Point3d[] divisions = new Point3d[0];

        max = parametersA.Count;

        for (int i = 1; i < max; i++)
        {
            // Each piece adds its start point and then its interior division points, and
            // floor(length / spacingA) sets the division count. Example: a piece of length 10 with
            // spacingA 3 gives count 3, so DivideByCount without ends adds two points, 3.33 and
            // 6.67 along it.
            Curve segment = curveA.Trim(parametersA[i - 1], parametersA[i]);

            // Pieces that Trim cannot produce are skipped, and their span adds no points.
            if (segment == null)
                continue;

            pointsA.Add(segment.PointAtStart);

            int count = (int)(segment.GetLength() / spacingA);

            if (count > 0 && segment.DivideByCount(count, false, out divisions) != null)
            {
                pointsA.AddRange(divisions);
            }
        }

        // The curve's end point is added once after the loop, because pieces add only their start.
        pointsA.Add(curveA.PointAtEnd);

        max = parametersB.Count;
        divisions = new Point3d[0];

        for (int i = 1; i < max; i++)
        {
            Curve segment = curveB.Trim(parametersB[i - 1], parametersB[i]);

            if (segment == null)
                continue;

            pointsB.Add(segment.PointAtStart);

            // curveB is divided the same way, with spacingB.
            int count = (int)(segment.GetLength() / spacingB);

            if (count > 0 && segment.DivideByCount(count, false, out divisions) != null)
            {
                pointsB.AddRange(divisions);
            }
        }

        pointsB.Add(curveB.PointAtEnd);

        // allPoints returns both rows, with curveA's points first.
        allPoints = new List<Point3d>();
        allPoints.AddRange(pointsA);
        allPoints.AddRange(pointsB);

        // The rows are zipped as given, without culling or reordering.
        return ZipPointsToLines(pointsA, pointsB, skip, false, tolerance);
    }

    /// <summary>
    /// This function gets curves from brep by sectioning it with three families of planes
    /// </summary>
    internal static List<Curve> HatchBrepWithCurves(Brep cutter, Plane plane, double tolerance)
    {
        // Neighbouring planes in every family are sqrt(3)/2 of the tolerance apart. Three families
        // of such cuts at 60 degrees to each other outline equilateral triangles whose sides equal
        // the tolerance.
        double vertical = Math.Sqrt(3) * 0.5 * tolerance;

        // The section tolerance is four orders of magnitude finer than the tolerance that sets the
        // hatch spacing.
        double intersectTolerance = tolerance / 10000;

        // A copy of the brep is mapped by a change of basis between the plane and world XY, so the
        // cutting planes below can be laid out in world coordinates. The reverse change of basis,
        // built next, takes each section curve back.
        Transform xform = Transform.ChangeBasis(Plane.WorldXY, plane);

        Brep brep = cutter.DuplicateBrep();
        brep.Transform(xform);

        xform = Transform.ChangeBasis(plane, Plane.WorldXY);

        // The bounding box is taken in the mapped coordinates and limits how far each family
        // steps; its brep form tests whether a plane still meets the box.
        BoundingBox bbox = brep.GetBoundingBox(true);
        Brep bbox_brep = bbox.ToBrep();

        List<Curve> lines = new List<Curve>();
        List<Curve> list = new List<Curve>();
        double yhorizontal = 0;

        #region Plane detecion and line creation
        // First family: planes normal to Y, stepping down from y = 0 and then up from one step
        // above 0. Inserting the downward half at the front leaves the family ordered by
        // increasing y.
        while (yhorizontal > bbox.Min.Y)
        {
            Plane pln = new Plane(new Point3d(0, yhorizontal, 0), Vector3d.YAxis);

            Curve[] cc;
            Point3d[] pp;

            if (Intersection.BrepPlane(brep, pln, intersectTolerance, out cc, out pp))
            {
                int max = cc.GetUpperBound(0) + 1;

                for (int i = 0; i < max; i++)
                {
                    var curves = cc[i];

                    // Section curves are transformed in place back into the original frame before
                    // they are stored.
                    curves.Transform(xform);

                    list.Insert(0, curves);
                }
            }

            yhorizontal -= vertical;
        }

        yhorizontal = vertical;

        while (yhorizontal < bbox.Max.Y)
        {
            Plane pln = new Plane(new Point3d(0, yhorizontal, 0), Vector3d.YAxis);

            Curve[] cc;
            Point3d[] pp;

            if (Intersection.BrepPlane(brep, pln, intersectTolerance, out cc, out pp))
            {
                int max = cc.GetUpperBound(0) + 1;

                for (int i = 0; i < max; i++)
                {
                    var curves = cc[i];

                    curves.Transform(xform);

                    list.Add(curves);
                }
            }

            yhorizontal += vertical;
        }

        lines.AddRange(list);
        list.Clear();

        #endregion

        // Second family: moverplace2 is the plane normal, at 30 degrees to X, and its reverse
        // moverplace1 is the step. The step length is tolerance * sqrt(9/16 + 3/16) = sqrt(3)/2 *
        // tolerance, the same spacing as the first family.
        Point3d pointplace1 = new Point3d(0, 0, 0);
        Vector3d moverplace1 = new Vector3d(-tolerance * 3 / 4, -tolerance * Math.Sqrt(3) / 4, 0);
        Vector3d moverplace2 = new Vector3d(tolerance * 3 / 4, tolerance * Math.Sqrt(3) / 4, 0);

        #region Left Upwards
        while (true)
        {
            Plane pln = new Plane(pointplace1, moverplace2);

            Curve[] cc;
            Point3d[] pp;

            // When the brep section reports no result, the sweep stops only if the box section
            // also reports none and the whole box lies behind the origin along the step. Otherwise
            // stepping continues, which carries the planes across empty space until they reach the
            // box.
            if (Intersection.BrepPlane(brep, pln, intersectTolerance, out cc, out pp))
            {
                int max = cc.GetUpperBound(0) + 1;

                for (int i = 0; i < max; i++)
                {
                    var curves = cc[i];

                    curves.Transform(xform);

                    list.Insert(0, curves);
                }
            }
            else if (!Intersection.BrepPlane(bbox_brep, pln, intersectTolerance, out cc, out pp) && IsBoxBehind(bbox, pointplace1, moverplace1))
            {
                break;
            }

            pointplace1 += moverplace1;
        }

        // The second half steps the other way and starts one step from the origin, so the plane
        // through the origin is not cut twice.
        moverplace1.Reverse();

        pointplace1 = new Point3d();

        pointplace1 += moverplace1;

        while (true)
        {
            Plane pln = new Plane(pointplace1, moverplace2);

            Curve[] cc;
            Point3d[] pp;

            if (Intersection.BrepPlane(brep, pln, intersectTolerance, out cc, out pp))
            {
                int max = cc.GetUpperBound(0) + 1;

                for (int i = 0; i < max; i++)
                {
                    var curves = cc[i];

                    curves.Transform(xform);

                    list.Add(curves);
                }
            }
            else if (!Intersection.BrepPlane(bbox_brep, pln, intersectTolerance, out cc, out pp) && IsBoxBehind(bbox, pointplace1, moverplace1))
            {
                break;
            }

            pointplace1 += moverplace1;
        }

        lines.AddRange(list);
        list.Clear();
        #endregion

        pointplace1 = new Point3d(0, 0, 0);
        // Third family: the normal is at 150 degrees to X, mirroring the second family across the
        // Y axis, with the same spacing and the same two-sided sweep.
        moverplace1 = new Vector3d(tolerance * 3 / 4, -tolerance * Math.Sqrt(3) / 4, 0);
        moverplace2 = new Vector3d(-tolerance * 3 / 4, tolerance * Math.Sqrt(3) / 4, 0);

        #region Right Upwards

        while (true)
        {
            Plane pln = new Plane(pointplace1, moverplace2);

            Curve[] cc;
            Point3d[] pp;

            if (Intersection.BrepPlane(brep, pln, intersectTolerance, out cc, out pp))
            {
                int max = cc.GetUpperBound(0) + 1;

                for (int i = 0; i < max; i++)
                {
                    var curves = cc[i];

                    curves.Transform(xform);

                    list.Insert(0, curves);
                }
            }
            else if (!Intersection.BrepPlane(bbox_brep, pln, intersectTolerance, out cc, out pp) && IsBoxBehind(bbox, pointplace1, moverplace1))
            {
                break;
            }

            pointplace1 += moverplace1;
        }

        moverplace1.Reverse();

        pointplace1 = new Point3d();
        pointplace1 += moverplace1;

        while (true)
        {
            Plane pln = new Plane(pointplace1, moverplace2);

            Curve[] cc;
            Point3d[] pp;

            if (Intersection.BrepPlane(brep, pln, intersectTolerance, out cc, out pp))
            {
                int max = cc.GetUpperBound(0) + 1;

                for (int i = 0; i < max; i++)
                {
                    var curves = cc[i];

                    curves.Transform(xform);

                    list.Add(curves);
                }
            }
            else if (!Intersection.BrepPlane(bbox_brep, pln, intersectTolerance, out cc, out pp) && IsBoxBehind(bbox, pointplace1, moverplace1))
            {
                break;
            }

            pointplace1 += moverplace1;
        }

        lines.AddRange(list);

        #endregion
        // The result holds the first family, then the second, then the third, each ordered along
        // its plane normal.
        return lines;
    }

    /// <summary>
    /// This function removes lines shorter than the tolerance and duplicate lines,
    /// and splits overlapping parallel lines into pieces
    /// </summary>
    internal static List<Line> RemoveOverlappingLines(List<Line> lines, double tolerance)
    {
        if (lines == null || lines.Count < 0)
        {
            return new List<Line>();
        }

        // Sorting by increasing length lets short lines be dropped as a prefix and leaves the
        // longest line last.
        var sorted = lines.OrderBy(p3 => p3.Length).ToList();
        var lineA = new List<Line>();

        int index;
        int max;

        #region Ignore Lines
        // index stops at the first line at least tolerance long; every line before it is
        // discarded.
        for (index = 0; index < sorted.Count; index++)
        {
            Line line = sorted[index];

            if (line.Length >= tolerance)
            {
                break;
            }
        }

        max = sorted.Count;

        for (; index < max; index++)
        {
            lineA.Add(sorted[index]);
        }
        #endregion

        var lineB = new List<Line>();
        // Angle tolerance in radians passed to IsParallelTo.
        double parallelAngle = 0.0017453292519943296;

        // Each pass takes the last line as lineT and rebuilds lineA without it into newlines. If
        // lineT overlaps a parallel line, both are replaced by their non-overlapping pieces and
        // lineT is not kept; otherwise lineT is final and goes to lineB.
        while (lineA.Count > 0)
        {
            var lineT = lineA[lineA.Count - 1];

            bool check = false;

            var newlines = new List<Line>();

            for (index = 0; index < lineA.Count - 1; index++)
            {
                var lineE = lineA[index];

                // Lines shorter than tolerance are dropped here, including tiny pieces made by
                // earlier splits.
                if (lineE.Length < tolerance)
                {
                    continue;
                }
                else
                {
                    // After lineT has been split once in this pass, later lines are only cleared
                    // of duplicates of lineT and otherwise kept; their overlaps are handled in
                    // later passes.
                    if (check)
                    {
                        if (lineT.From.DistanceTo(lineE.From) < tolerance && lineT.To.DistanceTo(lineE.To) < tolerance)
                            continue;

                        if (lineT.From.DistanceTo(lineE.To) < tolerance && lineT.To.DistanceTo(lineE.From) < tolerance)
                            continue;

                        newlines.Add(lineA[index]);
                    }
                    else
                    {
                        //This skips duplicates of the current line
                        if (lineT.From.DistanceTo(lineE.From) < tolerance && lineT.To.DistanceTo(lineE.To) < tolerance)
                            continue;

                        // Reversed duplicates are skipped too.
                        if (lineT.From.DistanceTo(lineE.To) < tolerance && lineT.To.DistanceTo(lineE.From) < tolerance)
                            continue;

                        Vector3d directionT = lineT.To - lineT.From;
                        Vector3d directionE = lineE.To - lineE.From;

                        directionT.Unitize();
                        directionE.Unitize();

                        // lineE is a local copy of a struct, so flipping it to match lineT's
                        // direction leaves lineA unchanged.
                        if (directionT.IsParallelTo(directionE, parallelAngle) != 0)
                        {
                            if (directionT.IsParallelTo(directionE, parallelAngle) == -1)
                            {
                                lineE.Flip();
                            }

                            // Both ends of lineE are projected onto the finite segment lineT. A
                            // projection within tolerance of the end it came from means that end
                            // lies on lineT.
                            Point3d temp_fromPoint = lineT.ClosestPoint(lineE.From, true);
                            Point3d temp_toPoint = lineT.ClosestPoint(lineE.To, true);

                            // This branch handles lineE starting on lineT before lineT's end.
                            // Example with tolerance 0.01 and lineT (0,0,0)-(10,0,0): lineE
                            // (4,0,0)-(6,0,0) gives pieces 0-4, 4-6 and 6-10, while lineE
                            // (8,0,0)-(14,0,0) gives 0-8, then 8-10 and 10-14 from the inner else.
                            if (temp_fromPoint.DistanceTo(lineT.To) > tolerance && temp_fromPoint.DistanceTo(lineE.From) < tolerance)
                            {
                                if (temp_fromPoint.DistanceTo(lineT.From) > tolerance)
                                {
                                    newlines.Add(new Line(lineT.From, temp_fromPoint));
                                }

                                if (temp_toPoint.DistanceTo(lineE.To) < tolerance)
                                {
                                    newlines.Add(new Line(temp_fromPoint, temp_toPoint));

                                    if (temp_toPoint.DistanceTo(lineT.To) > tolerance)
                                    {
                                        newlines.Add(new Line(temp_toPoint, lineT.To));
                                    }

                                    check = true;

                                    continue;
                                }
                                else
                                {
                                    newlines.Add(new Line(temp_fromPoint, lineT.To));
                                    newlines.Add(new Line(lineT.To, lineE.To));

                                    check = true;

                                    continue;
                                }
                            }
                            else
                            {
                                // This branch handles lineE ending on lineT after starting before
                                // lineT.From: the pieces run from lineE's start to lineT's start
                                // and then along lineT.
                                if (temp_toPoint.DistanceTo(lineE.To) < tolerance && temp_toPoint.DistanceTo(lineT.From) > tolerance)
                                {
                                    newlines.Add(new Line(lineE.From, lineT.From));

                                    if (temp_toPoint.DistanceTo(lineT.To) > tolerance)
                                    {
                                        newlines.Add(new Line(lineT.From, temp_toPoint));
                                    }

                                    newlines.Add(new Line(temp_toPoint, lineT.To));

                                    check = true;

                                    continue;
                                }
                            }
                        }

                        //This adds lines
                        newlines.Add(lineE);
                    }
                }
            }

            // A split lineT is dropped, because its pieces are in newlines and are processed like
            // any other line.
            if (!check)
            {
                lineB.Add(lineT);
            }

            // newlines is not re-sorted, so the next lineT is whichever line ended up last, not
            // necessarily the longest.
            lineA = newlines;
        }

        return lineB;
    }

    /// <summary>
    /// This function splits a curve at its intersections with other curves and at its kinks
    /// </summary>
    /// <param name="mainCurve">Curve to split</param>
    /// <param name="subCurves">Curves that split the main curve</param>
    /// <param name="tol">Intersection tolerance and minimum piece length</param>
    /// <param name="group_step">Pieces that deviate less than this from a straight line become lines</param>
    /// <param name="splitAtVertices">Also splits at the polyline vertices or polycurve segments</param>
    internal static List<Curve> SplitCurveAtIntersections(Curve mainCurve, List<Curve> subCurves, double tol, double group_step, bool splitAtVertices)
    {
        List<Curve> collection = new List<Curve>();

        List<double> main_points = new List<double>();

        double a = 0;

        // Parameters on mainCurve are gathered from every sub curve. A point intersection gives
        // its parameter, and an overlap gives both ends of its interval; tol serves as both the
        // intersection and the overlap tolerance.
        for (int j = 0; j < subCurves.Count; j++)
        {
            var events = Intersection.CurveCurve(mainCurve, subCurves[j], tol, tol);

            if (events != null)
            {
                var count = events.Count;

                if (count != 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        var temp_even = events[i];

                        if (temp_even.IsPoint)
                        {
                            main_points.Add(temp_even.ParameterA);
                        }
                        else
                        {
                            main_points.Add(temp_even.OverlapA[0]);
                            main_points.Add(temp_even.OverlapA[1]);
                        }
                    }
                }
            }
        }

        double tempI;

        double startI = mainCurve.Domain.Min;
        double endI = mainCurve.Domain.Max;
        tempI = startI;

        // Each C0 discontinuity found by walking from the last one to the domain end also becomes
        // a split parameter.
        while(mainCurve.GetNextDiscontinuity(Continuity.C0_continuous, startI, endI, out tempI))
        {
            main_points.Add(tempI);
            startI = tempI;
        }

        if (splitAtVertices)
        {
            // For a polyline, each vertex is mapped back to a parameter through ClosestPoint. For
            // a PolyCurve, each segment's end parameter is added, including the last segment's.
            if (mainCurve.IsPolyline())
            {
                Polyline polycurve = null;

                if (mainCurve.TryGetPolyline(out polycurve))
                {
                    for (int k = 0; k < polycurve.Count; k++)
                    {
                        double closest;
                        mainCurve.ClosestPoint(polycurve[k], out closest);
                        main_points.Add(closest);
                    }
                }
            }
            else
            {
                PolyCurve PolyCrv = mainCurve as PolyCurve;

                if (PolyCrv != null)
                {
                    int count = PolyCrv.SegmentCount;

                    for (int k = 0; k < count; k++)
                    {
                        main_points.Add(PolyCrv.SegmentDomain(k).Max);
                    }
                }
            }
        }

        // Sorting lets the pieces be trimmed in order; duplicate parameters do no harm because of
        // the distance test below.
        main_points.Sort();

        Point3d startP = mainCurve.PointAtStart;

        int first_c = 0;

        tempI = mainCurve.Domain.Min;

        // A parameter equal to the domain start would make an empty first piece, so it is skipped.
        if (main_points.Count > 0)
        {
            if(main_points[0] == tempI)
            {
                first_c = 1;
            }
        }

        int count_c = main_points.Count;

        for (; first_c < count_c; first_c++)
        {
            endI = main_points[first_c];

            var temp_d = mainCurve.PointAt(endI);

            // Split points closer than tol to the last accepted point are ignored, which merges
            // duplicates and near-coincident parameters. Example: parameters 3, 3.0001 and 7 on a
            // straight curve of length 10 with tol 0.01 give pieces 0-3 and 3-7, and the tail
            // below adds 7-10.
            if (temp_d.DistanceTo(startP) > tol)
            {
                var temper = mainCurve.Trim(tempI, endI);

                double dist_step = temper.GetLength();

                a = temper.PointAtStart.DistanceTo(temper.PointAtEnd);

                // A piece whose length exceeds its chord by less than group_step is nearly
                // straight and is replaced by a LineCurve between its ends. A straight piece has a
                // length equal to its chord, so it is converted whenever group_step is positive.
                if (dist_step - a < group_step)
                {
                    temper = new LineCurve(temper.PointAtStart, temper.PointAtEnd);
                }

                collection.Add(temper);

                startP = temp_d;
                tempI = endI;
            }
        }

        var last_d = mainCurve.PointAtEnd;

        // The tail from the last accepted parameter to the domain end is added unless the end
        // point lies within tol of the last split point. Unlike inner pieces, the tail is not
        // straightened.
        if (last_d.DistanceTo(startP) > tol)
        {
            collection.Add(mainCurve.Trim(tempI, mainCurve.Domain.Max));
        }

        return collection;
    }

    /// <summary>
    /// Reports whether every corner of box lies strictly behind origin along step, that is, (corner
    /// - origin) · step &lt; 0 for all eight corners; a corner on the plane counts as not behind.
    /// Example: origin (5,0,0), step (1,0,0) and a box spanning x from 0 to 4 give true, so a sweep
    /// moving along +x can no longer reach the box.
    /// </summary>
    private static bool IsBoxBehind(BoundingBox box, Point3d origin, Vector3d step)
    {
        foreach (Point3d corner in box.GetCorners())
        {
            if ((corner - origin) * step >= 0)
                return false;
        }

        return true;
    }
}
