/*
 * Geometric helpers on RhinoCommon curves and polylines do several jobs: they join loose lines
 * into polylines, reduce a point sequence to fewer vertices within a tolerance, test whether two
 * curves lie on each other, measure the largest gap between two curves, and recognise uniform knot
 * vectors and rectangles. The methods keep no shared state. Each compares distances against a
 * tolerance that the caller supplies. Several comparisons fall back from RhinoCommon's
 * curve-distance query to cheaper vertex or segment sampling, and GetMaxCurveDistance calls both
 * itself and PolylineHausdorffDistance. Non-linear segments in the polycurve comparisons go
 * through TryFitArc, and most failures come back as null, Unset, false or double.MaxValue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

internal static partial class CurveUtilities
{
    /// <summary>
    /// Joins line segments end to end into polylines. It returns null, not an empty list, when
    /// nothing joins, when any joined curve is not a polyline, or when the join throws, so callers
    /// must test for null. The tolerance is used only by DeduplicateLines; JoinCurves is called
    /// without one.
    /// </summary>
    internal static List<Rhino.Geometry.Polyline> JoinLinesToPolylines(List<Rhino.Geometry.Line> lines, double tolerance)
    {
        var uniqueLines = DeduplicateLines(lines, tolerance);
        var polylines = new List<Rhino.Geometry.Polyline>();

        try
        {
            // Results in exceptions, so is wrapped in a try block
            var joined = Rhino.Geometry.Curve.JoinCurves(uniqueLines.Select(o => new LineCurve(o)));

            if (joined == null || joined.Length == 0)
                return null;

            foreach (var curve in joined)
            {
                // One joined curve that is not a polyline discards the whole result, including
                // polylines already collected.
                if (curve.TryGetPolyline(out var polyline))
                    polylines.Add(polyline);
                else
                    return null; // Too tough for this method if we don't end up with polylines!
            }

            return polylines;
        }
        catch
        {
            return null;
        }
    }

    /// <summary>
    /// Expresses each vertex in the plane's own coordinates and grows a box around them, so the
    /// box's X and Y run along the plane axes and Z is the height above the plane. Vertices that
    /// cannot be remapped are skipped. If none can be remapped, the result stays BoundingBox.Empty,
    /// which is not valid.
    /// </summary>
    internal static BoundingBox GetBoundingBoxInPlane(Polyline polyline, Plane plane)
    {
        var box = BoundingBox.Empty;

        foreach (var point in polyline)
        {
            if (plane.RemapToPlaneSpace(point, out var mapped))
                box.Union(mapped);
        }

        return box;
    }

    /// <summary>
    /// Reduces a point sequence to fewer vertices, keeping every dropped point within tolerance of
    /// the kept path. Two and three points are handled directly, and a run that fits one straight
    /// line becomes a two-point line. Otherwise a greedy pass extends each segment as far as it
    /// can. For (0,0), (1,0.01), (2,0), (2,1) with tolerance 0.1, the result is (0,0), (2,0),
    /// (2,1).
    /// </summary>
    internal static Polyline SimplifyPolyline(IEnumerable<Rhino.Geometry.Point3d> points, double tolerance)
    {
        // The calculator holds the first point as its reference for the distance ranking below.
        var calculator = new PointDistanceCalculator();

        var source = new Polyline(points); // Make a polyline out of the collection of points.
        var result = new Polyline();

        switch (source.Count)
        {
            // Two points cannot be reduced, so a copy of both is returned.
            case 2:
                result.Add(source[0]);
                result.Add(source[1]);
                return result;
            case 3:
            {
                // With three points, the middle one is dropped only when it lies within tolerance
                // of the chord between the ends; otherwise the input polyline itself is returned.
                var chord = new Rhino.Geometry.Line(source[0], source[2]);
                if (chord.ClosestPoint(source[1], true).DistanceTo(source[1]) > tolerance)
                    return source;
                result.Add(source[0]);
                result.Add(source[2]);
                return result;
            }
        }

        // The ranking below enumerates the original points argument again, not the Polyline built
        // from it.
        calculator.Reference = source[0];

        // Now lets get the most extreme opposing points, which is as good a choice as any for our second (arbitrary) point.
        var farthest = points.OrderByDescending(p => calculator.DistanceFromReference(p)).First();

        // Make the baseline line and our first polyline points
        var baseline = new Rhino.Geometry.Line(calculator.Reference, farthest);

        // Now check if the baseline approximates the polyline.  If so, we don't need to simplify, and can simply return the baseline polyline as the simplified (or summarised) representation.
        double minParameter = 1, maxParameter = 0;
        // minParameter starts at 1 and maxParameter at 0, so any parameter seen widens the range.
        // The baseline runs from parameter 0 at the first point to 1 at the farthest point. For
        // points 0, 5 and 10 along x, the parameters are 0, 0.5 and 1, so the result spans x = 0 to x
        // = 10 by way of PointAt.
        var withinTolerance = true;

        for (var index = 0; index < source.Count; index++)
        {
            // ClosestParameter works on the infinite line, so points beyond either end give
            // parameters below 0 or above 1 and can still pass the distance test.
            var parameter = baseline.ClosestParameter(source[index]);

            // If the closest point between our test point and our original polyline is greater than the tolerance to be simplified, break out and return as is.
            if (source[index].DistanceTo(baseline.PointAt(parameter)) > tolerance)
            {
                withinTolerance = false;
                break;
            }

            if (parameter < minParameter)
                minParameter = parameter;
            else if (parameter > maxParameter) maxParameter = parameter;
        }

        // Every point lies near the baseline's line, so the two-point result spans the parameters
        // seen rather than the original end points.
        if (withinTolerance)
        {
            var simplified = new Polyline();

            simplified.Add(baseline.PointAt(minParameter));
            simplified.Add(baseline.PointAt(maxParameter));

            return simplified;
        }

        // Walks back from the last point while points stay within tolerance of the first. The flag
        // is set as soon as the last point is near the start, meaning the sequence returns to
        // where it began.
        var closesOnItself = false;

        for (var index = source.Count - 1; index > 0; index--)
        {
            if (source[index].DistanceTo(source[0]) > tolerance)
                break;

            closesOnItself = true;
        }

        // A closing sequence goes through TrimAtSharpestCorner before the greedy pass, so source
        // and its first point may differ from here on.
        if (closesOnItself) source = TrimAtSharpestCorner(source);

        // anchor is the index of the last kept vertex. current is the furthest index known to be
        // reachable from anchor in one straight segment.
        var anchor = 0;
        var current = 1;

        result.Add(source[0]);

        while (current < source.Count)
        {
            // We can skip up-front, all the points within the tolerance
            while (current < source.Count - 1 &&
                   source[current].DistanceTo(result[result.Count - 1]) < tolerance)
                ++current;

            // Extends the segment from anchor to later candidates while every point strictly
            // between lies within tolerance of the line through anchor and candidate. ClosestPoint
            // with false measures to the infinite line, not the finite segment, and the first
            // failure stops the extension.
            for (var candidate = current + 1; candidate < source.Count; candidate++)
            {
                var segment = new Rhino.Geometry.Line(source[anchor], source[candidate]);

                withinTolerance = true;

                for (var between = anchor + 1; between < candidate; between++)
                {
                    if (segment.ClosestPoint(source[between], false).DistanceTo(source[between]) > tolerance)
                    {
                        withinTolerance = false;
                        break;
                    }
                }

                if (withinTolerance == false)
                    break;

                current = candidate;
            }

            // The furthest good candidate becomes the next vertex and the new anchor. The last
            // point is always kept: once current reaches the final index, the inner loops do
            // nothing and it is added.
            result.Add(source[current]);

            anchor = current;

            ++current;
        }

        return result;
    }

    /// <summary>
    /// Tests whether two curves trace the same path within tolerance. With checkReversed, an open
    /// curveA whose start meets curveB's end is compared against a reversed copy of curveB, and
    /// that answer is returned directly. Otherwise the bounding boxes are compared first, then
    /// polyline vertices in order, and last RhinoCommon's deviation between the curves.
    /// </summary>
    internal static bool AreCurvesCoincident(Rhino.Geometry.Curve curveA, Rhino.Geometry.Curve curveB, double tolerance, bool checkReversed)
    {
        if (checkReversed)
        {
            var start = curveA.PointAtStart;

            if (start.DistanceTo(curveB.PointAtEnd) < tolerance)
            {
                if (!curveA.IsClosed)
                {
                    // Duplicating leaves curveB unchanged, and the recursive call passes false so
                    // it cannot reverse again.
                    var reversed = curveB.DuplicateCurve();
                    reversed.Reverse();
                    return AreCurvesCoincident(curveA, reversed, tolerance, false);
                }
            }
        }

        var boxA = curveA.GetBoundingBox(true);
        var boxB = curveB.GetBoundingBox(true);

        // Matching bounding box corners is a quick necessary test: curves whose extents differ by
        // more than tolerance at either corner cannot coincide.
        if (boxA.Min.DistanceTo(boxB.Min) > tolerance || boxA.Max.DistanceTo(boxB.Max) > tolerance) return false;

        // Because && short-circuits, curveB's polyline is requested only when curveA converts.
        if (curveA.TryGetPolyline(out var polylineA) && curveB.TryGetPolyline(out var polylineB))
        {
            if (polylineA.Count != polylineB.Count || polylineA.IsClosed != polylineB.IsClosed)
                return false;

            // Vertices are compared index by index only when the start vertices agree. A closed
            // pair with different starts may be the same loop begun elsewhere, so it falls through
            // to the general distance test, while an open pair with different starts is rejected.
            if (polylineA[0].DistanceTo(polylineB[0]) > tolerance)
            {
                if (!polylineA.IsClosed)
                    return false;
            }
            else
            {
                for (var index = 1; index < polylineA.Count; index++)
                {
                    if (polylineA[index].DistanceTo(polylineB[index]) > tolerance)
                        return false;
                }

                return true;
            }
        }

        // The first out value is the largest deviation found between the curves. If the call
        // fails, the curves count as not coincident.
        if (Rhino.Geometry.Curve.GetDistancesBetweenCurves(curveA, curveB, tolerance, out var maxDistance, out _, out _, out _, out _, out _))
        {
            if (maxDistance < tolerance)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Two-way check that every vertex of each polyline is within tolerance of the other polyline.
    /// Only vertices are tested, so points inside segments are not sampled.
    /// </summary>
    internal static bool ArePointsWithinTolerance(Polyline first, Polyline second, double tolerance)
    {
        foreach (var point in first)
        {
            if (second.ClosestPoint(point).DistanceTo(point) > tolerance)
                return false;
        }

        foreach (var point in second)
        {
            if (first.ClosestPoint(point).DistanceTo(point) > tolerance)
                return false;
        }

        return true;
    }

    /// <summary>
    /// Returns the point on the polycurve nearest to point, or Point3d.Unset when the closest-point
    /// query fails; callers detect that through IsValid.
    /// </summary>
    internal static Rhino.Geometry.Point3d ClosestPointOnPolyCurve(PolyCurve curve, Rhino.Geometry.Point3d point, double tolerance)
    {
        if (curve.ClosestPoint(point, out double parameter))
            return curve.PointAt(parameter);

        return Rhino.Geometry.Point3d.Unset;
    }

    /// <summary>
    /// Samples three points on every segment of each polycurve and requires each point to lie
    /// within tolerance of the other polycurve. Straight segments use start, end and chord
    /// midpoint; curved ones use start, end and midpoint of the fitted arc. A curved segment that
    /// TryFitArc cannot fit makes the whole test fail.
    /// </summary>
    internal static bool ArePolyCurvesCoincident(PolyCurve first, PolyCurve second, double tolerance)
    {
        for (var index = 0; index < first.SegmentCount; ++index)
        {
            var segment = first.SegmentCurve(index);

            if (segment.IsLinear(tolerance))
            {
                var closest = ClosestPointOnPolyCurve(second, segment.PointAtStart, tolerance);

                if (!closest.IsValid || closest.DistanceTo(segment.PointAtStart) > tolerance)
                    return false;

                closest = ClosestPointOnPolyCurve(second, segment.PointAtEnd, tolerance);

                if (!closest.IsValid || closest.DistanceTo(segment.PointAtEnd) > tolerance)
                    return false;

                // For a linear segment the midpoint of its end points lies on the segment, adding
                // a check between the ends.
                var midPoint = (segment.PointAtStart + segment.PointAtEnd) / 2.0;

                closest = ClosestPointOnPolyCurve(second, midPoint, tolerance);

                if (!closest.IsValid || closest.DistanceTo(midPoint) > tolerance)
                    return false;
            }
            else
            {
                var arc = Rhino.Geometry.Arc.Unset;

                if (TryFitArc(segment, tolerance, out arc))
                {
                    var closest = ClosestPointOnPolyCurve(second, arc.StartPoint, tolerance);

                    if (!closest.IsValid || closest.DistanceTo(arc.StartPoint) > tolerance)
                        return false;

                    closest = ClosestPointOnPolyCurve(second, arc.EndPoint, tolerance);

                    if (!closest.IsValid || closest.DistanceTo(arc.EndPoint) > tolerance)
                        return false;

                    closest = ClosestPointOnPolyCurve(second, arc.MidPoint, tolerance);

                    if (!closest.IsValid || closest.DistanceTo(arc.MidPoint) > tolerance)
                        return false;
                }
                else
                    return false;
            }
        }

        // The same sampling with the roles swapped, so a segment present only in second is also
        // caught.
        for (var index = 0; index < second.SegmentCount; ++index)
        {
            var segment = second.SegmentCurve(index);

            if (segment.IsLinear(tolerance))
            {
                var closest = ClosestPointOnPolyCurve(first, segment.PointAtStart, tolerance);

                if (!closest.IsValid || closest.DistanceTo(segment.PointAtStart) > tolerance)
                    return false;

                closest = ClosestPointOnPolyCurve(first, segment.PointAtEnd, tolerance);

                if (!closest.IsValid || closest.DistanceTo(segment.PointAtEnd) > tolerance)
                    return false;

                var midPoint = (segment.PointAtStart + segment.PointAtEnd) / 2.0;

                closest = ClosestPointOnPolyCurve(first, midPoint, tolerance);

                if (!closest.IsValid || closest.DistanceTo(midPoint) > tolerance)
                    return false;
            }
            else
            {
                var arc = Rhino.Geometry.Arc.Unset;

                if (TryFitArc(segment, tolerance, out arc))
                {
                    var closest = ClosestPointOnPolyCurve(first, arc.StartPoint, tolerance);

                    if (!closest.IsValid || closest.DistanceTo(arc.StartPoint) > tolerance)
                        return false;

                    closest = ClosestPointOnPolyCurve(first, arc.EndPoint, tolerance);

                    if (!closest.IsValid || closest.DistanceTo(arc.EndPoint) > tolerance)
                        return false;

                    closest = ClosestPointOnPolyCurve(first, arc.MidPoint, tolerance);

                    if (!closest.IsValid || closest.DistanceTo(arc.MidPoint) > tolerance)
                        return false;
                }
                else
                    return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Largest separation between two polylines. RhinoCommon's curve distance is used when it
    /// succeeds; otherwise the result is the larger of the two directed vertex-to-polyline maxima.
    /// For a unit square against the same square with (1,1) moved to (1.3,1), the fallback returns
    /// 0.3.
    /// </summary>
    internal static double PolylineHausdorffDistance(Polyline first, Polyline second, double tolerance)
    {
        double maxDistance, maxParameterA, maxParameterB;
        double minDistance = 0, minParameterA = 0, minParameterB = 0;

        if (Rhino.Geometry.Curve.GetDistancesBetweenCurves(new PolylineCurve(first), new PolylineCurve(second), tolerance, out maxDistance, out maxParameterA, out maxParameterB, out minDistance, out minParameterA, out minParameterB))
            return maxDistance;

        var result = 0.0;

        foreach (var point in first)
        {
            result = Math.Max(second.ClosestPoint(point).DistanceTo(point), result);
        }

        foreach (var point in second)
        {
            result = Math.Max(first.ClosestPoint(point).DistanceTo(point), result);
        }

        return result;
    }

    /// <summary>
    /// Measures the largest distance between two curves and returns double.MaxValue when two
    /// polycurves cannot be paired segment by segment. It tries RhinoCommon's measure first, then
    /// segment matching for two polycurves, then polyline comparison, and last a coarse
    /// parameter-by-parameter sampling.
    /// </summary>
    internal static double GetMaxCurveDistance(Rhino.Geometry.Curve first, Rhino.Geometry.Curve second, double tolerance)
    {
        double result = 0.0, maxDistance, maxParameterA, maxParameterB, minDistance, minParameterA, minParameterB;

        if (Rhino.Geometry.Curve.GetDistancesBetweenCurves(first, second, tolerance, out maxDistance, out maxParameterA, out maxParameterB, out minDistance, out minParameterA, out minParameterB))
            return maxDistance;

        // When both curves are polycurves, first's segments are sorted into lines, fitted arcs and
        // other curves. Each segment of second must then claim a distinct piece of the same kind.
        Rhino.Geometry.PolyCurve polyCurveA = first as Rhino.Geometry.PolyCurve;

        if (polyCurveA != null)
        {
            Rhino.Geometry.PolyCurve polyCurveB = second as Rhino.Geometry.PolyCurve;

            if (polyCurveB != null)
            {
                var lines = new List<Rhino.Geometry.Line>();
                var arcs = new List<Rhino.Geometry.Arc>();
                var others = new List<Rhino.Geometry.Curve>();

                for (var index = 0; index < polyCurveA.SegmentCount; ++index)
                {
                    Rhino.Geometry.Curve segment = polyCurveA.SegmentCurve(index);

                    if (segment.IsLinear(tolerance))
                    {
                        lines.Add(new Rhino.Geometry.Line(segment.PointAtStart, segment.PointAtEnd));
                    }
                    else
                    {
                        var arc = Rhino.Geometry.Arc.Unset;

                        if (TryFitArc(segment, tolerance, out arc))
                        {
                            arcs.Add(arc);
                        }
                        else
                            others.Add(segment);
                    }
                }

                for (var index = 0; index < polyCurveB.SegmentCount; ++index)
                {
                    Rhino.Geometry.Curve segment = polyCurveB.SegmentCurve(index);
                    var start = segment.PointAtStart;
                    var end = segment.PointAtEnd;

                    if (segment.IsLinear(tolerance))
                    {
                        var found = false;

                        // Ends are first paired start to start. The reversed pairing is tried only
                        // when both forward distances exceed tolerance, which covers a segment
                        // drawn the other way.
                        for (var lineIndex = 0; lineIndex < lines.Count; ++lineIndex)
                        {
                            var line = lines[lineIndex];

                            var point = line.From;
                            var startDistance = point.DistanceTo(start);

                            point = line.To;
                            var endDistance = point.DistanceTo(end);

                            if (startDistance > tolerance && endDistance > tolerance)
                            {
                                point = line.From;
                                startDistance = point.DistanceTo(end);

                                point = line.To;
                                endDistance = point.DistanceTo(start);
                            }

                            if (startDistance < tolerance && endDistance < tolerance)
                            {
                                result = Math.Max(endDistance, Math.Max(startDistance, result));
                                // Removing the matched line stops one line from answering for two
                                // segments of second. Pieces of first still unclaimed at the end
                                // do not change the result.
                                lines.RemoveAt(lineIndex);
                                found = true;
                                break;
                            }
                        }

                        // A line with no partner is reported as double.MaxValue, ending the
                        // comparison at once.
                        if (found == false) return double.MaxValue;
                    }
                    else
                    {
                        var segmentArc = Rhino.Geometry.Arc.Unset;

                        if (TryFitArc(segment, tolerance, out segmentArc))
                        {
                            var found = false;

                            for (var arcIndex = 0; arcIndex < arcs.Count; ++arcIndex)
                            {
                                var candidate = arcs[arcIndex];

                                var point = candidate.StartPoint;
                                var startDistance = point.DistanceTo(start);

                                point = candidate.EndPoint;
                                var endDistance = point.DistanceTo(end);

                                if (startDistance > tolerance && endDistance > tolerance)
                                {
                                    point = candidate.StartPoint;
                                    startDistance = point.DistanceTo(end);

                                    point = candidate.EndPoint;
                                    endDistance = point.DistanceTo(start);
                                }

                                if (startDistance < tolerance && endDistance < tolerance)
                                {
                                    // Arcs with matching ends can still bulge differently, so
                                    // their midpoints must agree too.
                                    point = candidate.MidPoint;
                                    var midDistance = point.DistanceTo(segmentArc.MidPoint);

                                    if (midDistance < tolerance)
                                    {
                                        result = Math.Max(midDistance, Math.Max(endDistance, Math.Max(startDistance, result)));
                                        arcs.RemoveAt(arcIndex);
                                        found = true;
                                        break;
                                    }
                                }
                            }

                            if (found == false) return double.MaxValue;
                        }
                        else
                        {
                            var found = false;

                            for (var curveIndex = 0; curveIndex < others.Count; ++curveIndex)
                            {
                                // Other curves are compared by recursion, and a match requires
                                // their own maximum distance to be below tolerance. That distance
                                // does not enter result.
                                if (GetMaxCurveDistance(segment, others[curveIndex], tolerance) < tolerance)
                                {
                                    found = true;
                                    others.RemoveAt(curveIndex);
                                    break;
                                }
                            }

                            if (found == false) return double.MaxValue;
                        }
                    }
                }

                // result holds the largest end or midpoint gap among the matched lines and arcs.
                return result;
            }
        }

        Rhino.Geometry.Polyline polylineA = null;
        Rhino.Geometry.Polyline polylineB = null;

        // Reached when RhinoCommon's measure failed and the curves are not both polycurves. Curves
        // that convert to polylines use PolylineHausdorffDistance.
        if (first.TryGetPolyline(out polylineA) && second.TryGetPolyline(out polylineB))
        {
            return PolylineHausdorffDistance(polylineA, polylineB, tolerance);
        }

        var startA = first.PointAtStart;
        var startB = second.PointAtStart;

        result = startA.DistanceTo(startB);

        var endA = first.PointAtEnd;
        var endB = second.PointAtEnd;

        result = Math.Max(endA.DistanceTo(endB), result);

        // This fallback pairs points at equal fractions of each domain, so it depends on how both
        // curves are parameterised. On a domain of [0, 10] the step is 0.5 and samples run from
        // 0.5 to 9.0, since the loop stops at 18; the ends were measured above.
        var sampleCount = 20;
        var stepA = (first.Domain.Max - first.Domain.Min) / sampleCount;
        var stepB = (second.Domain.Max - second.Domain.Min) / sampleCount;

        for (var sample = 1; sample < sampleCount - 1; ++sample)
        {
            var pointA = first.PointAt(first.Domain.Min + stepA * sample);
            var pointB = second.PointAt(second.Domain.Min + stepB * sample);

            result = Math.Max(pointA.DistanceTo(pointB), result);
        }

        return result;
    }

    /// <summary>
    /// Reports whether a NURBS curve's knots are evenly spaced, with clamped ends for non-periodic
    /// curves. RhinoCommon stores points + degree − 1 knots, so any other count is rejected.
    /// </summary>
    internal static bool IsKnotVectorUniform(Rhino.Geometry.NurbsCurve curve)
    {
        int knotCount = curve.Knots.Count;
        int expectedCount = curve.Points.Count + curve.Degree - 1;

        if (knotCount != expectedCount) return false;

        // For periodic curves, every gap is compared with the first one. A gap fails when it
        // exceeds the first by more than one hundredth of the first gap.
        if (curve.IsPeriodic)
        {
            double span = curve.Knots[1] - curve.Knots[0];
            int count = curve.Knots.Count;
            double allowance = span / 100.0;
            for (int index = 2; index < count; ++index)
            {
                if (curve.Knots[index] - curve.Knots[index - 1] - span > allowance) return false;
            }
        }
        else
        {
            // Non-periodic curves must be clamped: the first and last knots each repeat exactly
            // degree times.
            if (curve.Knots.KnotMultiplicity(0) != curve.Degree || curve.Knots.KnotMultiplicity(curve.Knots.Count - 1) != curve.Degree)
                return false;

            // The first interior span sets the reference. For degree 3 and knots 0,0,0,1,2,3,3,3
            // (six points), span is 1 and lastIndex is 4. The loop then checks the gaps ending at
            // indices 4 and 5, both 1, so the curve counts as uniform.
            double span = (curve.Knots[curve.Degree] - curve.Knots[curve.Degree - 1]);

            int lastIndex = curve.Knots.Count - curve.Degree - 1;
            double allowance = span / 100;

            for (int index = curve.Degree + 1; index <= lastIndex + 1; ++index)
            {
                if (curve.Knots[index] - curve.Knots[index - 1] - span > allowance) return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the rectangle that a closed four-segment polyline describes when it fits within
    /// tolerance and lies flat in the world XY plane. Otherwise it returns Rectangle3d.Unset, which
    /// callers detect through IsValid.
    /// </summary>
    internal static Rhino.Geometry.Rectangle3d GetFlatRectangle(Polyline polyline, double tolerance)
    {
        if (polyline.IsClosed)
        {
            if (polyline.SegmentCount == 4)
            {
                double deviation = 0.0;
                // deviation measures how far the polyline is from the fitted rectangle;
                // angleDeviation is not checked afterwards.
                var rectangle = Rhino.Geometry.Rectangle3d.CreateFromPolyline(polyline, out deviation, out double angleDeviation);

                if (rectangle.IsValid && deviation < tolerance)
                {
                    // The rectangle's plane origin must sit near world Z = 0, and its normal must
                    // be parallel to world Z within the given angle. IsParallelTo returns 1 or -1
                    // for either direction, so a downward-facing normal is accepted.
                    if (Math.Abs(rectangle.Plane.OriginZ) < tolerance && rectangle.Plane.ZAxis.IsParallelTo(Vector3d.ZAxis, 0.0017453292519943296) != 0)
                    {
                        // Each fitted corner must also have a polyline vertex within tolerance, so
                        // a shape that fits loosely overall but has a displaced corner is
                        // rejected.
                        for (int cornerIndex = 0; cornerIndex < 4; ++cornerIndex)
                        {
                            Rhino.Geometry.Point3d corner = rectangle.Corner(cornerIndex);

                            if (polyline[polyline.ClosestIndex(corner)].DistanceTo(corner) > tolerance)
                                return Rhino.Geometry.Rectangle3d.Unset;
                        }

                        return rectangle;
                    }
                }
            }
        }

        return Rhino.Geometry.Rectangle3d.Unset;
    }
    
    /// <summary>
    /// Uses the same fit and corner checks as GetFlatRectangle, but the rectangle may lie in any
    /// plane and at any height.
    /// </summary>
    internal static Rhino.Geometry.Rectangle3d GetRectangleFromPolyline(Polyline polyline, double tolerance)
    {
        if (polyline.IsClosed)
        {
            if (polyline.SegmentCount == 4)
            {
                double deviation = 0.0;
                var rectangle = Rhino.Geometry.Rectangle3d.CreateFromPolyline(polyline, out deviation, out double angleDeviation);

                if (rectangle.IsValid && deviation < tolerance)
                {
                    for (int cornerIndex = 0; cornerIndex < 4; ++cornerIndex)
                    {
                        Rhino.Geometry.Point3d corner = rectangle.Corner(cornerIndex);

                        if (polyline[polyline.ClosestIndex(corner)].DistanceTo(corner) > tolerance)
                            return Rhino.Geometry.Rectangle3d.Unset;
                    }

                    return rectangle;
                }
            }
        }

        return Rhino.Geometry.Rectangle3d.Unset;
    }
}
