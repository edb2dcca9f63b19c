/*
 * Planar-geometry helpers built on RhinoCommon: a point-in-polygon test done by counting crossings
 * in the polygon's own plane, a walk that collects where a polyline meets a plane, and a cascade
 * of strategies that finds a plane for a curve. GetCurvePlane hands polyline-like curves to
 * GetPolylineCurvePlane and FitPolylinePlane and recurses into PolyCurve segments.
 * SnapPolylineToAxes first simplifies through SimplifyPolyline and then edits vertices in place.
 * The remaining methods split lines and curves into evenly spaced points and trim two overlapping
 * or crossing lines so they meet at one point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

internal static partial class CurveUtilities
{
    /// <summary>
    /// Returns true only when the vertices are coplanar within tolerance and the point's ray from
    /// outside the box crosses the edges an odd number of times; it returns false when no three
    /// vertices give a valid plane.
    /// </summary>
    internal static bool IsPointInPlanarPolygon(Polyline polyline, Point3d intersectionPoint, double tolerance)
    {
        // The first three vertices give the plane when they are not collinear; otherwise every
        // triple i < j < k is tried in turn and the first valid plane is kept.
        Plane plane = new Plane(polyline[0], polyline[1], polyline[2]);

        if (!plane.IsValid)
        {
            for (int i = 0; i < polyline.Count - 2; i++)
            {
                for (int j = i + 1; j < polyline.Count - 1; j++)
                {
                    for (int k = j + 1; k < polyline.Count; k++)
                    {
                        plane = new Plane(polyline[i], polyline[j], polyline[k]);

                        if (plane.IsValid)
                            break;
                    }

                    if (plane.IsValid)
                        break;
                }

                if (plane.IsValid)
                    break;
            }

            // Reached when every triple is collinear or coincident, for example when all vertices
            // lie on one line.
            if (!plane.IsValid)
                return false;
        }

        // Z in plane space is the signed offset from the plane, so any vertex more than tolerance
        // off it rejects the polygon.
        for (int i = 3; i < polyline.Count; i++)
        {
            Point3d pointProjectedToPlane = Point3d.Unset;

            if (!plane.RemapToPlaneSpace(polyline[i], out pointProjectedToPlane) || Math.Abs(pointProjectedToPlane.Z) > tolerance)
                return false;
        }

        // Transforming a new Polyline leaves the caller's vertices unmoved.
        Polyline polyLine = new Polyline(polyline);

        // The polygon copy and the test point receive the same change of basis, so the crossing
        // count runs in one frame in which the polygon lies near z = 0.
        polyLine.Transform(Transform.ChangeBasis(Plane.WorldXY, plane));

        BoundingBox bbox = new PolylineCurve(polyLine).GetBoundingBox(true);

        // Growing the box in X and Y only puts bbox.Min strictly outside the polygon, for example
        // a margin of 1.0 when tolerance is 0.01.
        double inflate = 100 * tolerance;

        bbox.Inflate(inflate, inflate, 0);

        Point3d tempPointBase = intersectionPoint;

        tempPointBase.Transform(Transform.ChangeBasis(Plane.WorldXY, plane));

        Line test = new Line(bbox.Min, tempPointBase);

        int intersectCount = 0;

        // Edges are consecutive vertex pairs, so the closing edge is tested only when the last
        // vertex repeats the first.
        for (int i = 1; i < polyLine.Count; i++)
        {
            Line l = new Line(polyLine[i - 1], polyLine[i]);

            double t0;
            double t1;

            // With finite segments, a pair that does not meet within tolerance adds no crossing.
            if (!Intersection.LineLine(test, l, out t0, out t1, tolerance, true))
                continue;

            Point3d pMatchL = l.PointAt(t1);

            // A hit at an edge's end vertex is left to the next edge, whose start it is, so a
            // crossing through a vertex counts once; a hit at the test point itself is not
            // counted.
            if (pMatchL.DistanceTo(l.To) <= tolerance || pMatchL.DistanceTo(test.To) <= tolerance)
                continue;

            intersectCount++;
        }

        // For a point inside a square the ray crosses one edge, giving true; an outside point
        // crosses 0 or 2 edges, giving false.
        return intersectCount % 2 == 1; //odd number check
    }

    /// <summary>
    /// Walks the segments in order and returns crossing points in that order; a segment lying
    /// wholly in the plane adds no point.
    /// </summary>
    internal static List<Point3d> IntersectPolylineWithPlane(Polyline poly, Rhino.Geometry.Plane panelPlane, double tol)
    {
        List<Point3d> intersectionPoints = new List<Point3d>();

        for (int i = 1; i < poly.Count; i++)
        {
            Line line = new Line(poly[i - 1], poly[i]);

            double a;

            // If a segment starts on the plane and the previous segment started off it, that start
            // point was already reported as the previous segment's end, so only a crossing
            // strictly away from the start is added here.
            Point3d pointProjectedToPanel = panelPlane.ClosestPoint(line.From);

            if (pointProjectedToPanel.DistanceTo(line.From) < tol)
            {
                // Example: with A off the plane, B on it and C off it, segment A-B adds B as its
                // end, so here for B-C startReported is true and B is not added again.
                bool startReported = i > 1 && panelPlane.ClosestPoint(poly[i - 2]).DistanceTo(poly[i - 2]) >= tol;

                pointProjectedToPanel = panelPlane.ClosestPoint(line.To);

                // LinePlane works on the infinite line, so a is 0 at From and 1 at To; when both
                // ends are on the plane this branch adds nothing.
                if (pointProjectedToPanel.DistanceTo(line.To) >= tol && Intersection.LinePlane(line, panelPlane, out a))
                {
                    Point3d pointOnLine = line.PointAt(a);

                    if (a > 0 && a < 1 && (!startReported || pointOnLine.DistanceTo(line.From) >= tol))
                    {
                        intersectionPoints.Add(pointOnLine);
                    }
                    else if ((!startReported && pointOnLine.DistanceTo(line.From) < tol) || pointOnLine.DistanceTo(line.To) < tol)
                    {
                        intersectionPoints.Add(pointOnLine);
                    }
                }
            }
            else if (Intersection.LinePlane(line, panelPlane, out a))
            {
                Point3d pointOnLine = line.PointAt(a);

                if (a > 0 && a < 1)
                {
                    intersectionPoints.Add(pointOnLine);
                }
                else if (pointOnLine.DistanceTo(line.From) < tol || pointOnLine.DistanceTo(line.To) < tol)
                {
                    intersectionPoints.Add(pointOnLine);
                }
            }
        }

        return intersectionPoints;
    }
    /// <summary>
    /// Tries strategies in order: polyline curves, curves convertible to polylines, the curve's own
    /// plane, a near-straight curve, an arc fit, and finally a plane fitted to sampled points and
    /// then checked against the curve's extent.
    /// </summary>
    internal static Plane GetCurvePlane(Curve curve, double tol)
    {
        PolylineCurve polyCurve = curve as PolylineCurve;

        if (polyCurve != null)
            return GetPolylineCurvePlane(polyCurve, tol);

        Polyline poly = new Polyline();

        if (curve.TryGetPolyline(out poly))
            return FitPolylinePlane(poly, tol);

        Plane plane = Plane.Unset;

        if (curve.TryGetPlane(out plane, tol))
            return plane;

        if (IsNearlyLinear(curve, tol))
        {
            Vector3d v = curve.PointAtEnd - curve.PointAtStart;

            // The plane contains the chord v; its second axis is Z x v, so a chord along X gives Z
            // x X = (0,1,0) and a horizontal plane, while a chord parallel or antiparallel to Z
            // uses the X axis instead.
            return new Plane(curve.PointAtStart, v, v.IsParallelTo(Vector3d.ZAxis, 0.0017453292519943296) != 0 ? Vector3d.XAxis : Vector3d.CrossProduct(Vector3d.ZAxis, v));
        }


        Arc arc = Arc.Unset;

        if (TryFitArc(curve, tol, out arc))
        {
            return arc.Plane;
        }

        List<Point3d> points = new List<Point3d>();

        PolyCurve pCurve = curve as PolyCurve;
        if (pCurve != null)
        {
            // Each segment contributes its start point, and curved segments add their mid-domain
            // point so their bulge affects the fit.
            for (int j = 0; j < pCurve.SegmentCount; j++)
            {
                Curve c = pCurve.SegmentCurve(j);

                points.Add(c.PointAtStart);

                if (!IsNearlyLinear(c, tol))
                {
                    if (!TryFitArc(c, tol, out arc))
                    {
                        // The recursive result is used only as a gate: a segment without a valid
                        // plane makes the whole curve return Unset.
                        Plane p = GetCurvePlane(c, tol);

                        if (!p.IsValid)
                            return Plane.Unset;
                    }

                    points.Add(c.PointAt(c.Domain.Mid));
                }
            }
        }

        // The fit status is ignored; validity is checked on the resulting plane instead.
        Plane.FitPlaneToPoints(points, out plane);

        if (!plane.IsValid)
            return plane;

        // A bounding box taken in plane coordinates has Min.Z and Max.Z bounding the curve's
        // signed distance from the plane, so with tol 0.01 a Max.Z of 0.02 rejects the plane.
        BoundingBox bbox = curve.GetBoundingBox(plane);

        Point3d pp = bbox.Min;

        if (Math.Abs(pp.Z) > tol) return Plane.Unset;

        pp = bbox.Max;

        if (Math.Abs(pp.Z) > tol) return Plane.Unset;

        return plane;
    }

    /// <summary>
    /// The curve's own plane test comes first; FitPolylinePlane's vertex-based searches run only if
    /// it fails.
    /// </summary>
    internal static Plane GetPolylineCurvePlane(PolylineCurve polyCurve, double tol)
    {
        Plane fitPlane;

        if (polyCurve.TryGetPlane(out fitPlane, tol))
            return fitPlane;

        return FitPolylinePlane(polyCurve.ToPolyline(), tol);
    }
    /// <summary>
    /// Falls through increasingly broad searches: the curve's own plane, a triangle shortcut,
    /// consecutive-vertex bases aligned to a least-squares fit, all vertex triples for fewer than
    /// 50 vertices, and a last pass without the interior test.
    /// </summary>
    internal static Plane FitPolylinePlane(Polyline poly, double tol)
    {
        PolylineCurve polyLine = new PolylineCurve(poly);

        Plane fitPlane;

        if (polyLine.TryGetPlane(out fitPlane, tol))
            return fitPlane;

        Point3d polypoint = poly[0];

        if (poly.Count < 3) return Plane.Unset;

        // Three points, or four with the last closing onto the first, form a triangle whose plane
        // is taken directly.
        if (poly.Count == 3 || (poly.Count == 4 && poly[0].DistanceTo(poly[3]) < tol))
            return new Plane(polypoint, poly[1], poly[2]);

        // This is an angle of 5 degrees in radians. Vertex pairs closer to parallel than this are
        // skipped as a poor basis.
        double parallelAngle = 5 * (Math.PI / 180); // 5 degrees

        Plane.FitPlaneToPoints(poly, out fitPlane);

        for (int i = 0; i < poly.Count; i++)
        {
            Point3d p0 = poly[i];
            // Wraps past the end; a closed polyline skips index 0 because it duplicates the last
            // vertex, so with Count 5 closed and i = 4 the basis uses indices 1 and 2.
            Vector3d v01 = poly[i + 1 < poly.Count ? i + 1 : poly.IsClosed ? 1 : 0] - p0;
            Vector3d v02 = poly[i + 2 < poly.Count ? i + 2 : poly.IsClosed ? i + 2 - poly.Count + 1 : i + 2 - poly.Count] - p0;

            if(v01.IsParallelTo(v02, parallelAngle) == 0)
            {
                // The chord midpoint is taken before v02 is unitized, which would otherwise shrink
                // it.
                Point3d testpoint = p0 + 0.5 * v02;

                v02.Unitize();

                Plane plane02 = new Plane(p0, v01, v02);

                // Requiring the chord midpoint to lie inside the polygon in that plane keeps only
                // corners whose chord runs through the interior.
                if (plane02.IsValid && polyLine.Contains(testpoint, plane02, tol) == PointContainment.Inside)
                {
                    if(fitPlane.IsValid)
                    {
                        // Projecting the vertex and both basis tips onto the fitted plane keeps
                        // this corner's orientation while placing the plane on the least-squares
                        // fit; a collapsed projection moves on to the next vertex.
                        Point3d q0 = poly[i] + v01;
                        Point3d q1 = poly[i] + v02;

                        p0 = fitPlane.ClosestPoint(poly[i]);
                        q0 = fitPlane.ClosestPoint(q0);
                        q1 = fitPlane.ClosestPoint(q1);

                        plane02 = new Plane(p0, q0 - p0, q1 - p0);

                        if (!plane02.IsValid)
                            continue;
                    }

                    bool allWithinTolerance = true;

                    for (int k = 0; k < poly.Count; k++)
                    {
                        Point3d p99 = poly[k];
                        testpoint = plane02.ClosestPoint(p99);

                        if (testpoint.DistanceTo(p99) > tol)
                        {
                            allWithinTolerance = false;
                        }
                    }

                    if (allWithinTolerance)
                        return plane02;
                }
            }
        }

        // The triple search is cubic: 50 vertices already give 19600 triples, each followed by a
        // check over every vertex.
        if (poly.Count >= 50)
            return Plane.Unset;

        // Unlike the loop above, any three vertices may form the basis and no fitted-plane
        // alignment is applied; the first triple that passes is returned.
        for (int i = 0; i < poly.Count - 2; i++)
        {
            for (int j = i + 1; j < poly.Count - 1; j++)
            {
                for (int k = j + 1; k < poly.Count; k++)
                {
                    Point3d p0 = poly[i];
                    Vector3d v01 = poly[j] - p0;
                    Vector3d v02 = poly[k] - p0;

                    if (v01.IsParallelTo(v02, parallelAngle) == 0)
                    {
                        Point3d testpoint = p0 + 0.5 * v02;

                        v02.Unitize();

                        Plane plane02 = new Plane(p0, v01, v02);

                        if (plane02.IsValid && polyLine.Contains(testpoint, plane02, tol) == PointContainment.Inside)
                        {
                            bool allWithinTolerance = true;

                            for (int m = 0; m < poly.Count; m++)
                            {
                                testpoint = plane02.ClosestPoint(poly[m]);

                                if (testpoint.DistanceTo(poly[m]) > tol)
                                {
                                    allWithinTolerance = false;
                                }
                            }

                            if (allWithinTolerance)
                                return plane02;
                        }
                    }
                }
            }
        }

        // Last pass over consecutive-vertex bases without the interior test; the first basis with
        // every vertex within tol is returned.
        for (int m = 0; m < poly.Count; m++)
        {
            Point3d p0 = poly[m];
            Vector3d v01 = poly[m + 1 < poly.Count ? m + 1 : poly.IsClosed ? 1 : 0] - p0;
            Vector3d v02 = poly[m + 2 < poly.Count ? m + 2 : poly.IsClosed ? m + 2 - poly.Count + 1 : m + 2 - poly.Count] - p0;

            if (v01.IsParallelTo(v02, parallelAngle) != 0) continue;

            Point3d tempPoint = new Point3d();

            Plane plane0 = new Plane(p0, v01, v02);

            if (!plane0.IsValid) continue;

            bool flag = true;

            for (int i = 0; i < poly.Count; i++)
            {
                plane0.RemapToPlaneSpace(poly[i], out tempPoint);
                if (Math.Abs(tempPoint.Z) > tol)
                {
                    flag = false;
                    break;
                }
            }
            if (!flag) continue;

            return plane0;
        }
        return Plane.Unset;
    }
    /// <summary>
    /// Each step looks at the segment ending at the current vertex, starting with the segment from
    /// the last vertex to the first, and may move the current vertex onto the axis line through the
    /// previous one.
    /// </summary>
    internal static Polyline SnapPolylineToAxes(Polyline poly, double otherTol, double xAxisTol)
    {
        Polyline polyline = SimplifyPolyline(poly, otherTol);

        Point3d previousPoint = polyline[polyline.Count - 1];

        Point3d currentPoint = polyline[0];

        Vector3d segmentVector = currentPoint - previousPoint;
        double parameter = 0;
        int j = 1;
        while (j < polyline.Count)
        {
            Point3d nextPoint = polyline[j];
            // A segment near the X direction with Y change under otherTol; for example prev
            // (0,0,0) and current (10,0.003,0) with otherTol 0.01 moves the current vertex to
            // (10,0,0).
            if (Math.Abs(currentPoint.Y - previousPoint.Y) < otherTol && segmentVector.IsParallelTo(Vector3d.XAxis, xAxisTol) != 0)
            {
                if (segmentVector.IsParallelTo(Vector3d.YAxis, xAxisTol) != 0)
                {
                    // Meeting the line along Y through nextPoint with the plane y =
                    // previousPoint.Y gives (next.X, prev.Y, next.Z).
                    Plane plane = new Plane(previousPoint, Vector3d.XAxis, Vector3d.ZAxis);
                    Line line = new Line(nextPoint, nextPoint + Vector3d.YAxis);
                    if (Intersection.LinePlane(line, plane, out parameter))
                    {
                        polyline[j - 1] = line.PointAt(parameter);
                    }
                }
                else
                {
                    polyline[j - 1] = new Point3d(currentPoint.X, previousPoint.Y, currentPoint.Z);
                }
            }
            else if (Math.Abs(currentPoint.X - previousPoint.X) < otherTol && segmentVector.IsParallelTo(Vector3d.YAxis, xAxisTol) != 0)
            {
                if (segmentVector.IsParallelTo(Vector3d.XAxis, xAxisTol) != 0)
                {
                    // Meeting the line along X through nextPoint with the plane x =
                    // previousPoint.X gives (prev.X, next.Y, next.Z).
                    Plane plane2 = new Plane(previousPoint, Vector3d.YAxis, Vector3d.ZAxis);
                    Line line2 = new Line(nextPoint, nextPoint + Vector3d.XAxis);
                    if (Intersection.LinePlane(line2, plane2, out parameter))
                    {
                        polyline[j - 1] = line2.PointAt(parameter);
                    }
                }
                else
                {
                    polyline[j - 1] = new Point3d(previousPoint.X, currentPoint.Y, currentPoint.Z);
                }
            }
            // Comparisons use these locals, which hold the vertices as read before any write-back;
            // the last vertex is never written.
            previousPoint = currentPoint;
            currentPoint = nextPoint;
            segmentVector = currentPoint - previousPoint;
            j++;
        }

        return polyline;
    }

    internal static List<Point3d> DivideLineByLength(Line line, double limitareaLength)
    {
        // Adding 0.25 before rounding makes a ratio with fraction above 0.25 round up: 10 / 4 =
        // 2.5 gives 3 segments, while 10 / 5 = 2 gives 2.
        int segmentCount = (int)Math.Round(line.Length / limitareaLength + 0.25);
        List<Point3d> list = new List<Point3d>();
        list.Add(line.From);
        Vector3d direction = line.To - line.From;
        int index = 1;
        while (index < segmentCount)
        {
            // Points are evenly spaced by length / segmentCount, which can be shorter than
            // limitareaLength; one segment or fewer yields only the two ends.
            list.Add(line.From + direction * index / segmentCount);
            index++;
        }
        list.Add(line.To);
        return list;
    }

    /// <summary>
    /// Counts segments by plain rounding, then divides outward from the curve's length midpoint so
    /// that spacing is measured from the middle of the curve.
    /// </summary>
    internal static List<Point3d> DivideCurveByLength(Curve curve, double limitareaLength)
    {
        CurvePairSampler sampler = new CurvePairSampler();
        int segmentCount = (int)Math.Round(curve.GetLength() / limitareaLength);
        if (segmentCount < 2)
        {
            return new List<Point3d>
            {
                curve.PointAtStart,
                curve.PointAtEnd
            };
        }
        Point3d midPoint = curve.PointAtNormalizedLength(0.5);
        if (segmentCount == 2)
        {
            return new List<Point3d>
            {
                curve.PointAtStart,
                midPoint,
                curve.PointAtEnd
            };
        }
        // Dividing into two with ends excluded returns the single interior parameter at the length
        // midpoint, where the curve is split into two halves.
        double t = curve.DivideByCount(2, false)[0];
        sampler.FirstCurve = curve.Trim(curve.Domain.Min, t);
        sampler.SecondCurve = curve.Trim(t, curve.Domain.Max);
        List<Point3d> list = new List<Point3d>();
        if (segmentCount % 2 == 0)
        {
            // The first half is divided from its end, the curve's midpoint; the second half's
            // first parameter is that same midpoint and is skipped so it is not listed twice.
            double[] parameters = sampler.FirstCurve.DivideByLength(limitareaLength, true, true);
            list.AddRange(parameters.Select(new Func<double, Point3d>(sampler.PointOnFirst)));
            parameters = sampler.SecondCurve.DivideByLength(limitareaLength, true);
            list.AddRange(parameters.Skip(1).Select(new Func<double, Point3d>(sampler.PointOnSecond)));
        }
        else
        {
            // An odd count centres one segment on the midpoint, so half-step divisions are taken
            // and only alternate points kept.
            double[] parameters = sampler.FirstCurve.DivideByLength(limitareaLength / 2.0, false, true);
            list.Add(curve.PointAtStart);
            for (int i = 1; i < parameters.Length; i += 2)
            {
                list.Add(sampler.FirstCurve.PointAt(parameters[i]));
            }
            parameters = sampler.SecondCurve.DivideByLength(limitareaLength / 2.0, false);
            // Even indices keep the second half's points at half a step, one and a half steps, and
            // so on, from the midpoint.
            for (int j = 0; j < parameters.Length; j += 2)
            {
                list.Add(sampler.SecondCurve.PointAt(parameters[j]));
            }
            list.Add(curve.PointAtEnd);
        }
        return list;
    }

    /// <summary>
    /// Item1 is line0's result and Item2 is line1's; both lines come back unchanged when line0
    /// projects onto line1 within tolerance of a single point or when no case below applies.
    /// </summary>
    private static Tuple<Line, Line> ResolveLineOverlap(Line line0, Line line1, double tolerance)
    {
        Point3d fromOnLine1 = line1.ClosestPoint(line0.From, true);
        Point3d toOnLine1 = line1.ClosestPoint(line0.To, true);
        double projectedLength = fromOnLine1.DistanceTo(toOnLine1);
        if (projectedLength < tolerance)
        {
            return new Tuple<Line, Line>(line0, line1);
        }
        // line0's start lies on line1: a fully contained line0 becomes Line.Unset, otherwise the
        // overlap is resolved at the midpoint between line0's start and the nearer line1 end.
        if (fromOnLine1.DistanceTo(line0.From) < tolerance)
        {
            if (toOnLine1.DistanceTo(line0.To) < tolerance)
            {
                return new Tuple<Line, Line>(Line.Unset, line1);
            }
            if (line0.To.DistanceTo(line1.To) < line0.To.DistanceTo(line1.From))
            {
                Point3d midPoint = (line1.To + line0.From) / 2.0;
                return new Tuple<Line, Line>(new Line(midPoint, line0.To), new Line(line1.From, midPoint));
            }
            Point3d startMidPoint = (line1.From + line0.From) / 2.0;
            return new Tuple<Line, Line>(new Line(startMidPoint, line0.To), new Line(startMidPoint, line1.To));
        }
        else
        {
            // line0's end lies on line1, handled the same way with the overlap resolved around
            // line0's end.
            if (toOnLine1.DistanceTo(line0.To) < tolerance)
            {
                if (line0.From.DistanceTo(line1.To) < line0.From.DistanceTo(line1.From))
                {
                    Point3d endMidPoint = (line0.To + line1.To) / 2.0;
                    return new Tuple<Line, Line>(new Line(line0.From, endMidPoint), new Line(line1.From, endMidPoint));
                }
                Point3d crossMidPoint = (line0.To + line1.From) / 2.0;
                return new Tuple<Line, Line>(new Line(line0.From, crossMidPoint), new Line(crossMidPoint, line1.To));
            }
            else
            {
                double t0 = 0.0;
                double t1 = 0.0;
                // Neither end touches: crossing segments are trimmed at their intersection, each
                // keeping the piece toward its farther end.
                if (Intersection.LineLine(line0, line1, out t0, out t1, tolerance, true))
                {
                    Point3d intersectionPoint = line0.PointAt(t0);
                    if (intersectionPoint.DistanceTo(line0.To) < intersectionPoint.DistanceTo(line0.From))
                    {
                        if (intersectionPoint.DistanceTo(line1.To) < intersectionPoint.DistanceTo(line1.From))
                        {
                            return new Tuple<Line, Line>(new Line(line0.From, intersectionPoint), new Line(line1.From, intersectionPoint));
                        }
                        return new Tuple<Line, Line>(new Line(line0.From, intersectionPoint), new Line(intersectionPoint, line1.To));
                    }
                    else
                    {
                        if (intersectionPoint.DistanceTo(line1.To) < intersectionPoint.DistanceTo(line1.From))
                        {
                            return new Tuple<Line, Line>(new Line(intersectionPoint, line0.To), new Line(line1.From, intersectionPoint));
                        }
                        return new Tuple<Line, Line>(new Line(intersectionPoint, line0.To), new Line(intersectionPoint, line1.To));
                    }
                }
                return new Tuple<Line, Line>(line0, line1);
            }
        }
    }
}
