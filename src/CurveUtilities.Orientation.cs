/*
 * Orientation and simplification helpers for Rhino curves. They find a curve's plane with its
 * normal set by the winding, test near-circularity and choose a winding in the world YZ plane.
 * They also break curves at tangent breaks, rebuild poly-curves as chains of lines and arcs, build
 * frames from a point and a direction, project to world XY, and test whether a closed polyline
 * folds back onto itself. None of the methods keeps fields, and NormalizePolyCurve reads a static
 * scale factor. NormalizePolyCurve calls ApproximateWithLineSegments and itself,
 * GetPlaneAtParameter passes fixed axis choices to BuildPlaneFromPoints, and the flattening and
 * approximation methods recurse over poly-curve segments.
 */
using System;
using System.Collections.Generic;
using Rhino.Geometry;
using ZenviNia;

static partial class CurveUtilities
{

    /// <summary>
    /// Returns the curve's plane, flipped where needed so its Z axis follows the winding: a
    /// counterclockwise loop seen from +Z keeps the plane. Poly-curves are decided by testing
    /// corners, polyline curves go to FitPolylinePlane, and arcs get a plane built at their start.
    /// If nothing decides, the message is printed and the plane from TryGetPlane is returned.
    /// </summary>
    internal static Plane GetOrientedPlane(Curve curve, double tolerance, double angleTolerance)
    {
        Plane plane = Plane.Unset;
        // A curve that is not planar has no orientation, so the message is printed and the failed
        // plane result is returned.
        if (!curve.TryGetPlane(out plane, tolerance))
        {
            valleBex.printMessage(StringTable.hdl(8272));
            return plane;
        }
        if (curve is PolyCurve)
        {

            // Works on an unnested duplicate so that SegmentCurve indexes flat segments and the
            // caller's curve stays unchanged.
            PolyCurve polyCurve = (curve as PolyCurve).DuplicatePolyCurve();
            polyCurve.RemoveNesting();
            // The probe distance is half the shortest segment, with the last segment left out and
            // the total length as the upper bound; e.g. segments 4, 2 and 6 give 2, halved to 1.
            double halfLength = polyCurve.GetLength();
            for (int i=0; i<polyCurve.SegmentCount-1; i++)
                halfLength = Math.Min(polyCurve.SegmentCurve(i).GetLength(), halfLength);
            halfLength /= 2;
            // The first corner tested is where the last segment meets the first. The reversed last
            // segment is the first "previous", and reversing it makes both pieces start at the
            // shared corner.
            Curve previous = polyCurve.SegmentCurve(polyCurve.SegmentCount-1).DuplicateCurve(); previous.Reverse();
            for (int i=0; i<polyCurve.SegmentCount-1; i++)
            {
                Curve segment = polyCurve.SegmentCurve(i).DuplicateCurve(), reversed = previous.DuplicateCurve();
                // One parameter array is taken from the current segment and one from the reversed
                // previous segment, each measured from the shared corner.
                double[] t0 = segment.DivideByLength(halfLength, false), t1 = reversed.DivideByLength(halfLength, false);
                // If either piece cannot hold a point at halfLength, this corner is skipped.
                if (t0 != null && t1 != null && t0.Length != 0 && t1.Length != 0)
                {
                    // a0 lies halfLength after the corner on the current segment and a1 halfLength
                    // before it; their midpoint sits just off the corner on its concave side.
                    Point3d a0 = segment.PointAt(t0[0]), a1 = reversed.PointAt(t1[0]), testPoint = (Point3d.Add(a0, a1)) / 2;
                    PointContainment containment = curve.Contains(testPoint, plane, tolerance);
                    Vector3d tangent = segment.TangentAt(t0[0]), toTest = testPoint - a0;
                    tangent.Unitize(); toTest.Unitize();
                    // The sign of this cross product shows which way the path turns. Take a
                    // counterclockwise square in XY, at corner (1,0): a0=(1,h), a1=(1−h,0),
                    // tangent +Y, toTest toward (−1,−1). The cross product gives +Z, the test
                    // point is inside, and so a plane with Z = +Z is kept.
                    Vector3d normal = Vector3d.CrossProduct(tangent, toTest);
                    // Inside means the corner turns toward the enclosed region, so a normal along
                    // Z means the plane already matches. Otherwise a plane with negated Y, and
                    // hence negated Z, is returned.
                    if (containment == PointContainment.Inside)
                    {
                        if (normal.IsParallelTo(plane.ZAxis, angleTolerance) == 1)
                            return plane;
                        return new Plane(plane.Origin, plane.XAxis, -plane.YAxis);

                    }
                    else if (containment == PointContainment.Outside)
                    {
                        // An outside test point marks a reflex corner, so the decision is
                        // inverted. A Coincident or Unset result leaves the corner undecided, and
                        // the loop moves on.
                        if (normal.IsParallelTo(plane.ZAxis, angleTolerance) == 1)
                            return new Plane(plane.Origin, plane.XAxis, -plane.YAxis);
                        return plane;
                    }
                }

                // The current segment, reversed, becomes the previous piece for the next corner.
                previous = segment;
                previous.Reverse();
            }
        }
        // Poly-curves whose tested corners all stayed undecided also reach here but match neither
        // cast below, so they end at the message.
        PolylineCurve polylineCurve = curve as PolylineCurve;
        if (polylineCurve != null)
        {
            Polyline polyline = null;
            polylineCurve.TryGetPolyline(out polyline);
            return FitPolylinePlane(polyline, tolerance);
        }
        ArcCurve arcCurve = curve as ArcCurve;
        // X follows the start tangent and Y points toward the domain midpoint, so the arc bends
        // toward +Y and runs counterclockwise about the plane's Z.
        if (arcCurve != null)
            return new Plane(arcCurve.PointAtStart, arcCurve.TangentAtStart, arcCurve.PointAt(arcCurve.Domain.Mid) - arcCurve.PointAtStart);
        valleBex.printMessage(StringTable.hdl(8272));
        return plane;

    }

    /// <summary>
    /// Exact circles pass at once. Otherwise a circle is built from the curve's width in its own
    /// plane, and the largest gap between the curve and that circle must stay below tolerance.
    /// </summary>
    internal static bool IsApproximatelyCircular(Curve curve, double tolerance)
    {
        if (curve.IsCircle(tolerance))
            return true;

        Plane plane = Plane.Unset;
        if (!curve.TryGetPlane(out plane, tolerance))
            return false;
        // The box is in plane coordinates, so its X extent is the width along the plane's X axis
        // and its center must be mapped back to world coordinates. E.g. X from −3 to 7 gives
        // diameter 10 and a test circle of radius 5.
        BoundingBox box = curve.GetBoundingBox(plane);
        double diameter = box.Max.X - box.Min.X;
        Point3d center = box.Center;
        center.Transform(Transform.ChangeBasis(plane, Plane.WorldXY));
        ArcCurve circle = new ArcCurve(new Circle(new Plane(center, plane.XAxis, plane.YAxis), diameter / 2));
        double maxDistance = 0, maxDistanceParameterA = 0, maxDistanceParameterB = 0, minDistance = 0, minDistanceParameterA = 0, minDistanceParameterB = 0;
        // The result is false when the distance computation fails or the largest gap reaches
        // tolerance; an ellipse of the same width fails along its shorter axis.
        if (Curve.GetDistancesBetweenCurves(curve, circle, tolerance, out maxDistance, out maxDistanceParameterA, out maxDistanceParameterB, out minDistance, out minDistanceParameterA, out minDistanceParameterB))
            if (maxDistance < tolerance)
                return true;
        return false;
    }


    /// <summary>
    /// Chooses the winding of a closed curve lying in the world YZ plane. It returns either the
    /// curve itself or a reversed duplicate, depending on the X sign of a corner normal and on
    /// positive. Polyline vertices are tried first, then poly-curve segments, and with no usable
    /// corner the input comes back unchanged.
    /// </summary>
    internal static Curve EnsureConsistentOrientation(Curve curve, bool positive)
    {

        Polyline polyline = new Polyline();
        if (curve.TryGetPolyline(out polyline))
        {
            // Each triple of consecutive vertices is a candidate corner. Only one whose chord
            // midpoint is inside is used; straight corners give a midpoint on the curve and reflex
            // ones give one outside.
            for (int i = 0; i < polyline.Count - 2; i++)
            {
                Point3d first = polyline[i], second = polyline[i + 1], third = polyline[i + 2], midPoint = (first + third) / 2;
                if (curve.Contains(midPoint, Plane.WorldYZ) == PointContainment.Inside)
                {
                    Vector3d normal = second - first, diagonal = third - first;
                    normal.Unitize(); diagonal.Unitize();
                    normal = Vector3d.CrossProduct(normal, diagonal);
                    // With X above zero the curve is kept when positive is false and reversed when
                    // it is true; otherwise the choice is swapped, so the two flag values give
                    // opposite windings.
                    if (normal.X > 0) { if (!positive) return curve; else { curve = curve.DuplicateCurve(); curve.Reverse(); return curve; } }
                    else { if (positive) return curve; else { curve = curve.DuplicateCurve(); curve.Reverse(); return curve; } }

                }
            }
        }
        PolyCurve polyCurve = curve as PolyCurve;
        if (polyCurve != null)
        {
            // Segment i's start and end and segment i+2's start form the corner, so curved
            // segments are judged only by their end points.
            for (int i = 0; i < polyCurve.SegmentCount - 2; i++)
            {
                Curve segment = polyCurve.SegmentCurve(i); Point3d first = segment.PointAtStart, second = segment.PointAtEnd, third = polyCurve.SegmentCurve(i + 2).PointAtStart, midPoint = (first + third) / 2;
                if (curve.Contains(midPoint, Plane.WorldYZ) == PointContainment.Inside)
                {
                    Vector3d normal = second - first, diagonal = third - first; normal.Unitize(); diagonal.Unitize(); normal = Vector3d.CrossProduct(normal, diagonal);
                    if (normal.X > 0) { if (!positive) return curve; else { curve = curve.DuplicateCurve(); curve.Reverse(); return curve; } }
                    else { if (positive) return curve; else { curve = curve.DuplicateCurve(); curve.Reverse(); } return curve; }

                }
            }
        }
        return curve;
    }

    /// <summary>
    /// A curve that already is a polyline comes back as a polyline curve. Other single curves are
    /// split at tangent breaks into a poly-curve of their own pieces. Poly-curves are rebuilt as
    /// one polyline only if all their approximated segments join into one; otherwise the input
    /// poly-curve is returned.
    /// </summary>
    internal static Curve ApproximateWithLineSegments(Curve curve, double tolerance, double angleTolerance)
    {
        Polyline polyline = null;
        if (curve.TryGetPolyline(out polyline))
            return new PolylineCurve(polyline);
        PolyCurve polyCurve = curve as PolyCurve;
        if (polyCurve != null)
        {
            PolyCurve joined = new PolyCurve();
            for (int i = 0; i < polyCurve.SegmentCount; i++)
            {
                Curve segment = polyCurve.SegmentCurve(i);
                Curve approximated = ApproximateWithLineSegments(segment, tolerance, angleTolerance);
                if (approximated != null)
                    joined.Append(approximated);
                else
                    joined.Append(segment);
            }
            if (joined.TryGetPolyline(out polyline))
                return new PolylineCurve(polyline);
            return polyCurve;
        }
        // The step is the smallest advance used to search past a break that left a too-short first
        // piece; a domain of [0, 10] gives 0.02.
        double step = curve.Domain.Length / 500;
        double discontinuity = 0;
        // A curve with no C1 break in its domain is returned unchanged, which also ends the
        // recursion.
        if (!curve.GetNextDiscontinuity(Continuity.C1_continuous, curve.Domain.Min, curve.Domain.Max, out discontinuity))
            return curve;
        PolyCurve result = new PolyCurve();
        bool found = true;
        Curve start = curve.Trim(curve.Domain.Min, discontinuity);
        double length = start.GetLength();
        // A first piece shorter than tolerance is not kept alone. The next break is looked for and
        // the piece grows to it from the domain start, and if no later break exists the whole
        // curve is returned.
        while (length < tolerance)
        {
            if (!curve.GetNextDiscontinuity(Continuity.C1_continuous, discontinuity + step, curve.Domain.Max, out discontinuity))
            {
                found = false;
                break;
            }
            start = curve.DuplicateCurve();
            start = start.Trim(curve.Domain.Min, discontinuity);
            length = start.GetLength();
        }
        if (!found)
            return curve;
        result.Append(start);
        // The rest after the break is handled recursively, and its segments are spliced in so that
        // the result stays a flat list.
        Curve remainder = curve.DuplicateCurve().Trim(discontinuity, curve.Domain.Max);
        Curve approximatedRemainder = ApproximateWithLineSegments(remainder, tolerance, angleTolerance);
        if (approximatedRemainder == null)
        {
            result.Append(remainder);
            return result;
        }
        PolyCurve remainderPolyCurve = approximatedRemainder as PolyCurve;
        if (remainderPolyCurve != null)
        {
            for (int i = 0; i < remainderPolyCurve.SegmentCount; i++)
                result.Append(remainderPolyCurve.SegmentCurve(i));
            return result;
        }
        // A polyline result is appended as one line per pair of neighbouring vertices.
        Polyline remainderPolyline = null;
        if (approximatedRemainder.TryGetPolyline(out remainderPolyline))
        {
            for (int i = 1; i < remainderPolyline.Count; i++)
                result.Append(new Line(remainderPolyline[i - 1], remainderPolyline[i]));
        }
        else
            result.Append(approximatedRemainder);
        return result;
    }

    /// <summary>
    /// Forwards to NormalizePolyCurve with NaN as arc tolerance; the two signatures order
    /// scaleFromCAD differently.
    /// </summary>
    internal static PolyCurve NormalizePolyCurveTolerances(PolyCurve polyCurve, bool approximateNurbs, bool scaleFromCAD, double tolerance, double angleTolerance)
    {
        return NormalizePolyCurve(polyCurve, approximateNurbs, tolerance, angleTolerance, double.NaN, scaleFromCAD);
    }

    /// <summary>
    /// Rebuilds a poly-curve as a flat chain of lines, fitted arcs and, if approximateNurbs is set,
    /// approximated NURBS pieces. Straight segments run from the previous segment's end point to
    /// their own end, so a gap between them is bridged. A null or empty input gives null.
    /// </summary>
    internal static PolyCurve NormalizePolyCurve(PolyCurve polyCurve, bool approximateNurbs, double tolerance, double angleTolerance, double arcTolerance, bool scaleFromCAD)
    {
        if (polyCurve == null)
            return null;
        PolyCurve unnested = polyCurve.DuplicatePolyCurve();
        unnested.RemoveNesting();
        Curve[] segments = unnested.Explode();
        if (segments == null || segments.Length == 0)
            return null;
        // For a closed input the chain starts from the curve's end point, so it begins where it
        // will finish.
        Point3d start = polyCurve.IsClosed ? polyCurve.PointAtEnd : polyCurve.PointAtStart;
        PolyCurve result = new PolyCurve();
        for (int i = 0; i < segments.Length; i++)
        {
            Curve segment = segments[i];
            Point3d end = segment.PointAtEnd;
            Polyline polyline = null;
            Arc arc;
            // The first test that succeeds decides how the segment is rebuilt: straight line,
            // fitted arc, polyline, then approximation.
            if (segment.IsLinear(tolerance))
                result.Append(new Line(start, end));
            else if (TryFitArc(segment, tolerance, out arc))
                AppendArcSegments(result, arc, tolerance, arcTolerance);
            else if (segment.TryGetPolyline(out polyline))
            {
                // The last vertex is replaced by the segment's exact end point.
                for (int j = 1; j < polyline.Count; j++)
                    result.Append(new Line(start, j + 1 == polyline.Count ? end : polyline[j]));
            }
            else
            {
                // Segments that fit none of these are first split at tangent breaks, and a
                // poly-curve result is normalized again recursively.
                Curve approximated = ApproximateWithLineSegments(segment, tolerance, angleTolerance);
                if (approximated != null)
                    segment = approximated;
                PolyCurve nested = segment as PolyCurve;
                if (nested != null)
                {
                    nested = NormalizePolyCurve(nested, approximateNurbs, tolerance, angleTolerance, arcTolerance, scaleFromCAD);
                    for (int j = 0; j < nested.SegmentCount; j++)
                        result.Append(nested.SegmentCurve(j));
                }
                else if (segment.TryGetPolyline(out polyline))
                {
                    for (int j = 1; j < polyline.Count; j++)
                        result.Append(new Line(start, polyline[j]));
                }
                else
                {
                    NurbsCurve nurbs = segment as NurbsCurve;
                    if (nurbs != null && approximateNurbs)
                    {
                        // With scaleFromCAD set, tolerance is multiplied by the static CAD scale
                        // factor; tolerance 0.01 with a factor of 1000 gives 10 for both distance
                        // arguments.
                        double scale = scaleFromCAD ? ZenviNia.SolviFen.SolviFen.mScaleFromCAD : 1;
                        segment = ApproximateCurve(nurbs, tolerance * scale, tolerance * scale, angleTolerance, false, arcTolerance);
                        PolyCurve approximatedPolyCurve = segment as PolyCurve;
                        if (approximatedPolyCurve != null && approximatedPolyCurve.SegmentCount > 0)
                        {
                            for (int j = 0; j < approximatedPolyCurve.SegmentCount; j++)
                                result.Append(approximatedPolyCurve.SegmentCurve(j));
                        }
                        else
                            result.Append(segment);
                    }
                    else
                        result.Append(segment);
                }
            }
            // The next start comes from segment, which by now may be the approximated curve rather
            // than the exploded piece.
            start = segment.PointAtEnd;
        }
        // Closure is restored only when the input was closed and the remaining gap is within
        // tolerance.
        if (polyCurve.IsClosed && !result.IsClosed && result.IsClosable(tolerance))
            result.MakeClosed(tolerance);
        return result;
    }

    /// <summary>
    /// X follows the tangent, and because the default axis passed is Z, a valid orientation point
    /// sets the normal's direction. Without one, world Z becomes the normal, or world Y the Y axis
    /// if the tangent is near vertical. A tangent along world X gives X=world X and Y=world Y; a
    /// vertical tangent gives Y=world Y and normal −X.
    /// </summary>
    internal static Plane GetPlaneAtParameter(double parameter, Point3d orientationPoint, double rotation, Curve curve)
    {
        Vector3d tangent = curve.TangentAt(parameter);
        Point3d point = curve.PointAt(parameter);
        return BuildPlaneFromPoints(point, point + tangent, orientationPoint, Vector3d.Unset, rotation, Vector3d.ZAxis, Vector3d.YAxis, AXIS.Y, Vector3d.ZAxis, AXIS.Z, CosOneDegree);
    }

    internal static Plane BuildPlaneFromPoints(Point3d origin, Point3d xPoint, Point3d orientationPoint, Vector3d orientationVector, double rotation, Vector3d verticalReference, Vector3d verticalFallback, AXIS verticalFallbackAxis, Vector3d defaultVector, AXIS defaultAxis, double parallelThreshold)
    {
        // The orientation direction comes from the first available source: given point, given
        // vector, then vertical fallback or default vector. Each AXIS argument says whether its
        // direction is meant as the plane's Y axis or its Z axis.
        Vector3d xAxis = xPoint - origin;
        xAxis.Unitize();
        Vector3d direction;
        double dot;
        if (orientationPoint.IsValid)
        {
            direction = orientationPoint - origin;
            direction.Unitize();
            dot = Vector3d.Multiply(xAxis, direction);
            // Clamping keeps rounding from pushing the dot product of two unit vectors past ±1.
            dot = dot < -1 ? -1 : dot > 1 ? 1 : dot;
            // A direction within the threshold of the X axis cannot span a plane, so it is dropped
            // and the next source is tried.
            if (Math.Abs(dot) > parallelThreshold)
                orientationPoint = Point3d.Unset;
            else if (defaultAxis == AXIS.Z)
            {
                // Crossing the intended normal with X gives the Y of a right-handed frame: normal
                // +Z and X along +X yield +Y.
                direction = Vector3d.CrossProduct(direction, xAxis);
                orientationPoint = origin + direction;
            }
        }
        if (!orientationPoint.IsValid && orientationVector.IsValid)
        {
            orientationPoint = origin + orientationVector;
            if (defaultAxis == AXIS.Z)
            {
                direction = orientationPoint - origin;
                direction = Vector3d.CrossProduct(direction, xAxis);
                orientationPoint = origin + direction;
            }
        }
        if (!orientationPoint.IsValid)
        {
            dot = Vector3d.Multiply(xAxis, verticalReference);
            dot = dot < -1 ? -1 : dot > 1 ? 1 : dot;
            // If X is close to the vertical reference, the default vector would be nearly parallel
            // to it, so the fallback and its axis meaning are used instead.
            if (Math.Abs(dot) > parallelThreshold)
            {
                orientationPoint = origin + verticalFallback;
                if (verticalFallbackAxis == AXIS.Z)
                {
                    direction = orientationPoint - origin;
                    direction = Vector3d.CrossProduct(direction, xAxis);
                    orientationPoint = origin + direction;
                }
            }
            else
            {
                orientationPoint = origin + defaultVector;
                if (defaultAxis == AXIS.Z)
                {
                    direction = orientationPoint - origin;
                    direction = Vector3d.CrossProduct(direction, xAxis);
                    orientationPoint = origin + direction;
                }
            }
        }
        // The plane takes X toward xPoint and Y from orientationPoint, made perpendicular to X.
        Plane plane = new Plane(origin, xPoint, orientationPoint);
        // Rotation is given in degrees and turns the frame about its own X axis through the
        // origin.
        if (rotation != 0)
            plane.Rotate(rotation * valleBex.DEGREES_TO_RADIANS, xAxis);
        return plane;
    }

    /// <summary>
    /// Returns the curve projected onto world XY. Lines, circles, arcs and polylines are rebuilt
    /// with Z set to zero, poly-curves are flattened segment by segment, and any other curve is
    /// projected by a transform.
    /// </summary>
    internal static Curve FlattenToXYPlane(Curve curve, double tolerance)
    {
        if (curve.IsLinear(tolerance))
            return new LineCurve(new Point3d(curve.PointAtStart.X, curve.PointAtStart.Y, 0), new Point3d(curve.PointAtEnd.X, curve.PointAtEnd.Y, 0));
        Circle circle = Circle.Unset;
        // A circle keeps its radius; only its center moves to Z=0, in a world-aligned plane.
        if (curve.TryGetCircle(out circle, tolerance))
            return new ArcCurve(new Circle(new Plane(new Point3d(circle.Plane.OriginX, circle.Plane.OriginY, 0), Vector3d.XAxis, Vector3d.YAxis), circle.Radius));
        Arc arc = Arc.Unset;
        if (TryFitArc(curve, tolerance, out arc))
        {
            if (arc.IsCircle)
                return new ArcCurve(new Circle(new Plane(new Point3d(arc.Plane.OriginX, arc.Plane.OriginY, 0), Vector3d.XAxis, Vector3d.YAxis), arc.Radius));
            // An arc that is not a full circle is redrawn through its projected start, mid and end
            // points.
            Point3d start = arc.StartPoint, mid = arc.MidPoint, end = arc.EndPoint;
            return new ArcCurve(new Arc(new Point3d(start.X, start.Y, 0), new Point3d(mid.X, mid.Y, 0), new Point3d(end.X, end.Y, 0)));
        }
        Polyline polyline = new Polyline();
        if (curve.TryGetPolyline(out polyline))
        {
            for (int i = 0; i < polyline.Count; i++)
            {
                Point3d point = polyline[i];
                polyline[i] = new Point3d(point.X, point.Y, 0);
            }
            return new PolylineCurve(polyline);
        }
        PolyCurve polyCurve = curve as PolyCurve;
        if (polyCurve != null)
        {
            PolyCurve result = new PolyCurve();
            for (int i = 0; i < polyCurve.SegmentCount; i++)
                result.Append(FlattenToXYPlane(polyCurve.SegmentCurve(i), tolerance));
            return result;
        }
        Curve flattened = curve.DuplicateCurve();
        // MakeDeformable lets the non-uniform projection act accurately on curves such as arcs.
        flattened.MakeDeformable();
        flattened.Transform(Transform.PlanarProjection(Plane.WorldXY));
        return flattened;
    }

    internal static double GetCurveLength(Curve curve, double tolerance)
    {
        return curve.GetLength();
    }

    /// <summary>
    /// After collapsing short segments, this is true only if a closed polyline just retraces its
    /// own path; open polylines give false, and a closed three-point polyline gives true.
    /// </summary>
    internal static bool IsSimpleWithinTolerance(Polyline polyline, double tolerance)
    {
        Polyline simplified = new Polyline(polyline);
        simplified.CollapseShortSegments(tolerance);
        if (simplified[0].DistanceTo(simplified[simplified.Count - 1]) > tolerance)
            return false;
        if (simplified.Count == 3)
            return true;
        // Vertices go on a stack. A point that returns to an earlier vertex pops it and everything
        // after it, as long as those vertices lie on the line from the point to the vertex after
        // the match. For A,B,C,B,A the stack [B,C] is cleared when B returns, so the result is
        // true.
        List<Point3d> remaining = new List<Point3d>();
        remaining.Add(simplified[1]);
        remaining.Add(simplified[2]);
        // The last vertex is skipped since it coincides with the first.
        for (int i = 3; i < simplified.Count - 1; i++)
        {
            Point3d point = simplified[i];
            bool found = false;
            for (int j = remaining.Count - 1; j >= 0; j--)
            {
                if (remaining[j].DistanceTo(point) < tolerance)
                {
                    found = true;
                    // A match with the top of the stack is a repeated vertex; it is neither pushed
                    // nor pops anything.
                    if (j + 1 == remaining.Count)
                        break;
                    Line line = new Line(point, remaining[j + 1]);
                    for (int k = j + 1; k < remaining.Count; k++)
                    {
                        if (line.ClosestPoint(remaining[k], false).DistanceTo(remaining[k]) > tolerance)
                            return false;
                    }
                    remaining.RemoveRange(j, remaining.Count - j);
                    break;
                }
            }
            if (!found)
                remaining.Add(point);
        }
        return remaining.Count == 0;
    }
}
