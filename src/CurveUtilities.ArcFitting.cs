/*
 * Builds and repairs Rhino curves. Arcs, lines or smooth NURBS curves replace segment chains,
 * polylines and polycurves wherever they stay within the given tolerances. RepairPolyCurve drops
 * short segments and closes the gaps that leaves by extending neighbours to meet
 * (ExtendToIntersection). FitArcsToPolyCurve merges runs of tangent arcs into single arcs,
 * carrying a running start point so every appended piece meets the previous one.
 * PolylineToSmoothCurve interpolates a polyline, then simplifies the result to a line or arc when
 * it can. The remaining helpers fit arcs, fillets and interpolations, or locate points on
 * polylines.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal static partial class CurveUtilities
{
    /// <summary>
    /// Keeps only segments whose GetCurveLength exceeds maxAngle, then closes each gap between
    /// neighbours, including the wrap from last to first. Returns null when fewer than three
    /// segments survive, when none were dropped, or when anything throws. Returns the untouched
    /// input when some gap cannot be bridged.
    /// </summary>
    internal static Rhino.Geometry.PolyCurve RepairPolyCurve(Rhino.Geometry.PolyCurve pl, double maxAngle, double tolerance)
    {
        try
        {
            List<Rhino.Geometry.Curve> crvs = new List<Rhino.Geometry.Curve>();
            for (int i = 0; i < pl.SegmentCount; i++)
            {
                Rhino.Geometry.Curve crv = pl.SegmentCurve(i);
                if (crv == null)
                    continue;
                if (GetCurveLength(crv, tolerance) > maxAngle)
                    crvs.Add(crv);
            }
            if (crvs.Count < 3 || crvs.Count == pl.SegmentCount)
                return null;
            double dist = tolerance / 10;
            // Starting from the last segment makes the first pass (i == 0) check the seam between
            // the last and first segments.
            Rhino.Geometry.Curve previousCrv = crvs[crvs.Count - 1];
            for (int i = 0; i < crvs.Count; i++)
            {
                Rhino.Geometry.Curve currentCrv = crvs[i];
                if (((previousCrv.PointAtEnd).DistanceTo(currentCrv.PointAtStart)) > dist)
                {
                    // A failed extension may already have replaced the ref curves, so the original
                    // polycurve is returned rather than a partly edited list.
                    if (!ExtendToIntersection(ref previousCrv, ref currentCrv, tolerance, maxAngle))
                        return pl;
                    if (previousCrv != null)
                        crvs[i == 0 ? crvs.Count - 1 : i - 1] = previousCrv;
                    if (currentCrv != null)
                        crvs[i] = currentCrv;
                }
                previousCrv = currentCrv;
            }
            Rhino.Geometry.Curve probablyFirst = crvs[0];
            // After the loop previousCrv is the last segment, so the seam back to the first is
            // tested again using the possibly trimmed curves.
            if (((previousCrv.PointAtEnd).DistanceTo(probablyFirst.PointAtStart)) > dist)
            {
                if (!ExtendToIntersection(ref previousCrv, ref probablyFirst, tolerance, maxAngle))
                    return pl;
                crvs[crvs.Count - 1] = previousCrv;
                crvs[0] = probablyFirst;
            }
            Rhino.Geometry.PolyCurve ret = new Rhino.Geometry.PolyCurve();
            foreach (Rhino.Geometry.Curve crv in crvs)
                ret.Append(crv);
            // Only an input that was closed gets its rebuilt result closed, and only if the ends
            // lie within tolerance.
            if (!pl.IsClosed)
                return ret;
            if (!ret.IsClosed && ret.IsClosable(tolerance))
                ret.MakeClosed(tolerance);
            return ret;
        }
        catch
        {
        }
        return null;
    }


    /// <summary>
    /// Builds a fillet of the given radius in the XY plane for the corner at p2. Each leg is offset
    /// inward by radius, and the offset lines meet at the centre. Example: p1 (0,0), p2 (10,0), p3
    /// (10,10), radius 2 gives v3 (0,2), v4 (-2,0), offset lines through (0,2) and (8,0), centre
    /// (8,2), tangent points (8,0) and (10,2).
    /// </summary>
    internal static Rhino.Geometry.Arc FilletArc(Rhino.Geometry.Point2d p1, Rhino.Geometry.Point2d p2, Rhino.Geometry.Point2d p3, double radius)
    {
        Rhino.Geometry.Vector3d v1 = new Rhino.Geometry.Vector3d(p2.X - p1.X, p2.Y - p1.Y, 0);

        Rhino.Geometry.Vector3d v2 = new Rhino.Geometry.Vector3d(p3.X - p2.X, p3.Y - p2.Y, 0);

        bool unitized = v1.Unitize();
        v2.Unitize();//Now unitized.

        Rhino.Geometry.Vector3d axis = Rhino.Geometry.Vector3d.CrossProduct(v1, v2);//Plane normal

        // Crossing the plane normal with each unit direction turns it 90 degrees toward the inside
        // of the turn, for left and right turns alike, because the normal's sign flips with the
        // turn.
        Rhino.Geometry.Vector3d v3 = Rhino.Geometry.Vector3d.CrossProduct(axis, v1);
        Rhino.Geometry.Vector3d v4 = Rhino.Geometry.Vector3d.CrossProduct(axis, v2);
        v3.Unitize();
        v4.Unitize();

        v3 *= radius;
        v4 *= radius;

        Rhino.Geometry.Line l1 = new Rhino.Geometry.Line(new Rhino.Geometry.Point3d(p1.X + v3.X, p1.Y + v3.Y, 0), v1);
        Rhino.Geometry.Line l2 = new Rhino.Geometry.Line(new Rhino.Geometry.Point3d(p2.X + v4.X, p2.Y + v4.Y, 0), v2);

        double a, b;
        Rhino.Geometry.Intersect.Intersection.LineLine(l1, l2, out a, out b);

        Rhino.Geometry.Point3d cp = l1.PointAt(a);
        Rhino.Geometry.Point3d sp = new Rhino.Geometry.Point3d(cp.X - v3.X, cp.Y - v3.Y, 0);
        Rhino.Geometry.Point3d ep = new Rhino.Geometry.Point3d(cp.X - v4.X, cp.Y - v4.Y, 0);
        Rhino.Geometry.Vector3d sv = sp - cp;
        Rhino.Geometry.Vector3d ev = ep - cp;

        // The plane's X axis points from the centre to the start tangent point, so the arc sweep
        // starts at sp.
        Rhino.Geometry.Plane plane = new Rhino.Geometry.Plane(cp, sv, ev);

        double angle = ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(ev, sv);

        return new Rhino.Geometry.Arc(new Rhino.Geometry.Circle(plane, radius), angle);
    }

    /// <summary>
    /// Extends c0 at its end and c1 at its start by max with smooth extensions, then trims both to
    /// the intersection that comes first along c1. If the first extension finds no intersection,
    /// both are extended once more (2 * max in total). On a false return the ref curves may already
    /// hold extended curves or null.
    /// </summary>
    private static bool ExtendToIntersection(ref Rhino.Geometry.Curve c0, ref Rhino.Geometry.Curve c1, double tol, double max)
    {
        c0 = c0.Extend(Rhino.Geometry.CurveEnd.End, max, Rhino.Geometry.CurveExtensionStyle.Smooth);
        c1 = c1.Extend(Rhino.Geometry.CurveEnd.Start, max, Rhino.Geometry.CurveExtensionStyle.Smooth);
        if (c0 == null || c1 == null)
            return false;
        Rhino.Geometry.Intersect.CurveIntersections x = Rhino.Geometry.Intersect.Intersection.CurveCurve(c0, c1, tol, tol);
        if (x == null || x.Count == 0)
        {
            c0 = c0.Extend(Rhino.Geometry.CurveEnd.End, max, Rhino.Geometry.CurveExtensionStyle.Smooth);
            c1 = c1.Extend(Rhino.Geometry.CurveEnd.Start, max, Rhino.Geometry.CurveExtensionStyle.Smooth);
            if (c0 == null || c1 == null)
                return false;
            x = Rhino.Geometry.Intersect.Intersection.CurveCurve(c0, c1, tol, tol);
        }
        if (x == null || x.Count == 0)
            return false;

        // Ordering by ParameterB picks the crossing nearest c1's start, keeping as much of c1 as
        // possible.
        Rhino.Geometry.Intersect.IntersectionEvent i = (from e in x orderby e.ParameterB select e).First();

        c0 = c0.Trim(c0.Domain.Min, i.ParameterA);
        c1 = c1.Trim(i.ParameterB, c1.Domain.Max);
        return true;
    }

    /// <summary>
    /// Plain interpolation with no end tangents, via the Unset tangent path below.
    /// </summary>
    internal static Rhino.Geometry.Curve InterpolateCurve(Rhino.Geometry.Curve crv, int maxPoints, double tol)
    {
        return InterpolateCurveWithTangents(crv, maxPoints, tol, Rhino.Geometry.Vector3d.Unset, Rhino.Geometry.Vector3d.Unset);
    }

    /// <summary>
    /// Samples the curve at n = 2, 4, 8, … up to maxPoints spans, adding both endpoints, and fits a
    /// degree-3 interpolated curve each time. The first fit whose length is within tol of the
    /// original is returned, otherwise the original curve. For example, maxPoints 16 tries n = 2,
    /// 4, 8, 16. A maxPoints below 2 returns crv unchanged.
    /// </summary>
    internal static Rhino.Geometry.Curve InterpolateCurveWithTangents(Rhino.Geometry.Curve crv, int maxPoints, double tol, Rhino.Geometry.Vector3d start, Rhino.Geometry.Vector3d end)
    {
        double len = crv.GetLength();
        for (int n = 2; n <= maxPoints; n *= 2)
        {
            double[] ts = crv.DivideByCount(n, false);
            List<Rhino.Geometry.Point3d> pts = new List<Rhino.Geometry.Point3d>();
            pts.Add(crv.PointAtStart);
            foreach (double t in ts)
                pts.Add(crv.PointAt(t));
            pts.Add(crv.PointAtEnd);
            // End tangents are used only when start is valid; end is then passed as given.
            Rhino.Geometry.Curve newCrv = (start.IsValid) ? Rhino.Geometry.Curve.CreateInterpolatedCurve(pts, 3, Rhino.Geometry.CurveKnotStyle.Uniform, start, end) : Rhino.Geometry.Curve.CreateInterpolatedCurve(pts, 3);
            if (Math.Abs(newCrv.GetLength() - len) < tol)
                return newCrv;
        }
        return crv;
    }




    /// <summary>
    /// Walks the normalized, exploded segments, merging consecutive arcs into one arc while
    /// tangents continue and the single arc stays within tolerance. Other segments are appended
    /// with their start snapped to the running point pt. An empty explode result yields an empty
    /// polycurve.
    /// </summary>
    internal static Rhino.Geometry.PolyCurve FitArcsToPolyCurve(Rhino.Geometry.PolyCurve spc, double tolerance, double angleTolerance)
    {
        Rhino.Geometry.PolyCurve ret = new Rhino.Geometry.PolyCurve();
        Rhino.Geometry.Curve[] res = NormalizePolyCurveTolerances(spc, false, false, tolerance, angleTolerance).Explode();
        // The running start point begins at the curve's start point, and each appended
        // piece is pulled to meet the previous one.
        Rhino.Geometry.Point3d pt = spc.PointAtStart;
        int i;
        for (i = 0; i < res.Length - 1; ++i)
        {
            Rhino.Geometry.Curve probablyArc = res[i];
            // A skipped segment is not appended and pt is not advanced, so the next appended piece
            // starts where the skipped one began.
            if (probablyArc.GetLength() < tolerance)
                continue; // Ignore small segments
            Rhino.Geometry.Arc arc = Rhino.Geometry.Arc.Unset;
            if (TryFitArc(probablyArc, tolerance, out arc))
            {
                // Rebuilding the arc from pt keeps it attached to the previous piece while keeping
                // its own midpoint and end.
                arc = new Rhino.Geometry.Arc(pt, arc.MidPoint, arc.EndPoint);
                Rhino.Geometry.Arc tmpArc = arc;
                Rhino.Geometry.PolyCurve tmpPc = new Rhino.Geometry.PolyCurve();
                tmpPc.Append(arc);
                int ii;
                Rhino.Geometry.ArcCurve afterTrimming = null;
                // Each pass tests the next segment: it must fit an arc, its start tangent must
                // point the same way as the previous arc's end tangent (IsParallelTo returns 1),
                // and one three-point arc from pt through the merged chain's domain midpoint to
                // its end must stay within tolerance. afterTrimming keeps the last arc that
                // passed.
                for (ii = i + 1; TryFitArc(res[ii], tolerance, out arc); )
                {
                    Rhino.Geometry.Vector3d tangent = arc.TangentAt(0);
                    if (tangent.IsParallelTo(tmpArc.TangentAt(tmpArc.EndAngle), angleTolerance) != 1)
                        break;
                    tmpPc.Append(arc);
                    Rhino.Geometry.ArcCurve trimmedArcCurve = new Rhino.Geometry.ArcCurve(new Rhino.Geometry.Arc(pt, tmpPc.PointAt(tmpPc.Domain.Mid), tmpPc.PointAtEnd));
                    if (GetMaxCurveDistance(trimmedArcCurve, tmpPc, tolerance) >= tolerance)
                        break;
                    afterTrimming = trimmedArcCurve;
                    // Running off the end leaves ii == res.Length, so i becomes res.Length - 1,
                    // the outer loop stops, and the final block below is skipped because
                    // everything is consumed.
                    if ((++ii) >= res.Length)
                        break;
                    tmpArc = arc;
                }
                if (afterTrimming != null)
                {
                    ret.Append(afterTrimming);
                    // The outer ++i resumes at ii, the first segment that was not merged.
                    i = ii - 1;
                    pt = afterTrimming.PointAtEnd;
                    continue;
                }
            }
            probablyArc.SetStartPoint(pt);
            ret.Append(probablyArc);
            pt = probablyArc.PointAtEnd;
        }
        // Normally i is res.Length - 1 here, so the last segment is appended snapped to pt without
        // the length or arc checks. A single-segment input lands here directly.
        if (i < res.Length)
        {
            Rhino.Geometry.Curve lastCrv = res[i];
            lastCrv.SetStartPoint(pt);
            ret.Append(lastCrv);
        }
        return ret;
    }

    /// <summary>
    /// Replaces crv with arcs whose radius stays below maxLen where possible, splitting the domain
    /// in half recursively when no arc fits. NaN, a limit below tol, or double.MaxValue returns crv
    /// unchanged.
    /// </summary>
    private static Rhino.Geometry.PolyCurve SplitIntoArcs(Rhino.Geometry.Curve crv, double tol, double maxLenMult)
    {
        Rhino.Geometry.PolyCurve pc = new Rhino.Geometry.PolyCurve();
        if (double.IsNaN(maxLenMult))
        {
            pc.Append(crv);
            return pc;
        }
        double maxLen = maxLenMult;
        double minLen = tol;
        if (maxLen < minLen || maxLen == double.MaxValue)
        {
            pc.Append(crv);
            return pc;
        }
        Rhino.Geometry.Curve circleCrv = crv;

        Rhino.Geometry.Point3d pt = circleCrv.PointAt(circleCrv.Domain.Mid);
        Rhino.Geometry.Point3d ip0 = Rhino.Geometry.Point3d.Unset, ip1 = Rhino.Geometry.Point3d.Unset;
        // Three-point arc through start, domain midpoint and end. If its radius is already under
        // maxLen, it is used directly.
        Rhino.Geometry.Arc arc = new Rhino.Geometry.Arc(crv.PointAtStart, pt, crv.PointAtEnd);
        if (arc.Radius < maxLen)
        {
            pc.Append(arc);
            return pc;
        }
        // A sphere of radius maxLen at the start point is intersected with the line from the arc
        // centre through the midpoint. Of two hits, the one nearer the centre is used.
        Rhino.Geometry.Sphere sph = new Rhino.Geometry.Sphere(crv.PointAtStart, maxLen);
        Rhino.Geometry.Line l = new Rhino.Geometry.Line(arc.Center, pt);
        Rhino.Geometry.Intersect.LineSphereIntersection lsi = Rhino.Geometry.Intersect.Intersection.LineSphere(l, sph, out ip0, out ip1);
        if (lsi == Rhino.Geometry.Intersect.LineSphereIntersection.None)
        {
            pc.Append(crv);
            return pc;
        }
        if (lsi == Rhino.Geometry.Intersect.LineSphereIntersection.Multiple)
            ip0 = ip0.DistanceTo(arc.Center) < ip1.DistanceTo(arc.Center) ? ip0 : ip1;
        Rhino.Geometry.Vector3d v = l.To - l.From;
        v.Unitize();
        // The candidate middle point lies maxLen beyond the hit, along the centre-to-midpoint
        // direction, and the arc through it is kept only if it stays within tol of crv.
        Rhino.Geometry.Point3d probablyEndPt = ip0 + v * maxLen;
        Rhino.Geometry.Arc probablyArc = new Rhino.Geometry.Arc(crv.PointAtStart, probablyEndPt, crv.PointAtEnd);
        Rhino.Geometry.ArcCurve arcCrv = new Rhino.Geometry.ArcCurve(probablyArc);
        if (GetMaxCurveDistance(crv, arcCrv, tol) < tol)
        {
            pc.Append(probablyArc);
            return pc;
        }
        Rhino.Geometry.PolyCurve pc0 = SplitIntoArcs(circleCrv.Trim(circleCrv.Domain.Min, circleCrv.Domain.Mid), tol, maxLenMult);
        for (int i = 0; i < pc0.SegmentCount; ++i)
            pc.Append(pc0.SegmentCurve(i));
        Rhino.Geometry.PolyCurve pc1 = SplitIntoArcs(circleCrv.Trim(circleCrv.Domain.Mid, circleCrv.Domain.Max), tol, maxLenMult);
        for (int i = 0; i < pc1.SegmentCount; ++i)
            pc.Append(pc1.SegmentCurve(i));
        return pc;
    }


    /// <summary>
    /// Refits the curve at its own degree and rejects the result if it is null, invalid, or its
    /// length differs from the original by more than 1%. Example: an original of 100 against a fit
    /// of 101.5 gives |100/101.5 - 1| ≈ 0.0148, rejected; a fit of 100.5 gives ≈ 0.005, kept.
    /// </summary>
    private static Rhino.Geometry.Curve FitCurveWithinTolerance(Rhino.Geometry.Curve originalCrv, double tol, double max)
    {
        double origLen = originalCrv.GetLength();
        Rhino.Geometry.Curve crv = originalCrv.Fit(originalCrv.Degree, tol, max);
        if (crv == null)
            return null;
        if (!crv.IsValid)
            return null;
        double crvLen = crv.GetLength();
        if (Math.Abs(origLen / crvLen - 1) > 0.01)
            return null;
        return crv;
    }

    internal static Rhino.Geometry.Curve PolylineToCurve(Rhino.Geometry.Polyline pl, double tol, double zTol, double angleTol)
    {
        return PolylineToSmoothCurve(new PolylineHolder(pl), tol, zTol, angleTol);
    }

    /// <summary>
    /// A two-point path becomes a line when each given tangent is absent or points along it.
    /// Otherwise a chord-parameterized cubic through the points, honouring the tangents, is refit.
    /// If refitting fails, resampled approximations are tried. The result collapses to a line or
    /// arc when within tol.
    /// </summary>
    internal static Rhino.Geometry.Curve PolylineToSmoothCurve(PolylineHolder pd, double tol, double zTol, double angleTol)
    {
        Rhino.Geometry.Polyline pl = pd.Path;
        if (pl.Count() == 2)
        {
            Rhino.Geometry.Point3d p0 = pl[0], p1 = pl[1];
            Rhino.Geometry.Line l = new Rhino.Geometry.Line(p0, p1);
            if (!pd.StartTangent.IsValid || pd.StartTangent.IsParallelTo(l.UnitTangent) == 1)
                if (!pd.EndTangent.IsValid || pd.EndTangent.IsParallelTo(l.UnitTangent) == 1)
                    return new Rhino.Geometry.LineCurve(l);
        }
        Rhino.Geometry.CurveKnotStyle knot = Rhino.Geometry.CurveKnotStyle.Chord;
        Rhino.Geometry.Curve pc = Rhino.Geometry.Curve.CreateInterpolatedCurve(pl, 3, knot, pd.StartTangent, pd.EndTangent);
        Rhino.Geometry.Curve convertedCrv = null;
        Rhino.Geometry.Curve approximation = FitCurveWithinTolerance(pc, zTol, angleTol);
        if (approximation == null)
        {
            double ll = pc.GetLength();
            double maxErr = zTol / 2;
            // Ten passes with maxControlPoints 512, 256, …, 1. The first candidate that passes
            // within zTol / 2 of every polyline vertex after the first is kept. If none passes,
            // the last candidate remains. These candidates are interpolated without the end
            // tangents.
            for (int maxControlPoints = 512; maxControlPoints > 0; maxControlPoints /= 2)
            {
                Rhino.Geometry.Polyline apl = null;
                if (maxControlPoints == 1)
                    apl = ResamplePolyline(pc, zTol, zTol, angleTol * 2);
                else
                {
                    apl = ResamplePolyline(pc, maxControlPoints * zTol, zTol, angleTol * 5);
                }
                approximation = Rhino.Geometry.Curve.CreateInterpolatedCurve(apl, 3, knot);
                bool keepGoodCurve = true;
                foreach (Rhino.Geometry.Point3d pt in pl.Skip(1))
                {
                    double t;
                    approximation.ClosestPoint(pt, out t);
                    Rhino.Geometry.Point3d pOnCrv = approximation.PointAt(t);
                    if (pOnCrv.DistanceTo(pt) > maxErr)
                    {
                        keepGoodCurve = false;
                        break;
                    }
                }
                if (keepGoodCurve)
                    break;
            }
            // A second refit with the tighter maxErr is applied only if it succeeds.
            Rhino.Geometry.Curve newApproximation = FitCurveWithinTolerance(approximation, maxErr, angleTol);
            if (newApproximation != null)
                approximation = newApproximation;
            convertedCrv = approximation;
        }
        else convertedCrv = approximation;
        if (IsNearlyLinear(convertedCrv, tol))
            return new Rhino.Geometry.LineCurve(convertedCrv.PointAtStart, convertedCrv.PointAtEnd);
        Rhino.Geometry.Arc probablyArc = Rhino.Geometry.Arc.Unset;
        if (TryFitArc(convertedCrv, tol, out probablyArc))
            return new Rhino.Geometry.ArcCurve(probablyArc);
        return convertedCrv;
    }
    /// <summary>
    /// Needs at least two points. A run is closed whenever the turn between consecutive segment
    /// directions exceeds the angle tolerance. Example: on a polyline with a 90-degree corner and a
    /// smaller tolerance, the corner point ends one piece and starts the next.
    /// </summary>
    internal static Rhino.Geometry.Curve SplitPolylineByAngle(Rhino.Geometry.Polyline pl, double angleToleranceRadians)
    {//Create an interpolated curve from a Rhino Polyline
        System.Collections.Generic.List<Rhino.Geometry.Curve> curves = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
        List<Rhino.Geometry.Point3d> tmpPoints = new List<Rhino.Geometry.Point3d>();
        Rhino.Geometry.Vector3d previousVector = pl[1] - pl[0]; //Start vector
        tmpPoints.Add(pl[0]);//Add start Point3d
        tmpPoints.Add(pl[1]);//Add the second Point3d
        for (int i = 2; i < pl.Count; i++)
        {
            Rhino.Geometry.Point3d previousPt = pl[i - 1], currentPt = pl[i];
            Rhino.Geometry.Vector3d currentVector = currentPt - previousPt;//Current vector
            double angle = ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(previousVector, currentVector);
            if (Math.Abs(angle) > angleToleranceRadians)
            {//Check current angle (in radians) with tolerance angle and split curve if applicable
                if (tmpPoints.Count == 2)
                    curves.Add(new Rhino.Geometry.LineCurve(tmpPoints[0], tmpPoints[1]));
                else
                    curves.Add(Rhino.Geometry.Curve.CreateInterpolatedCurve(tmpPoints, 3));
                tmpPoints.Clear();
                tmpPoints.Add(previousPt);
            }
            tmpPoints.Add(currentPt);//Add current point3d to the list
            previousVector = currentVector;//Set the current vector as the previous vector for the next cycle
        }
        //Finalize last point3ds into a Nurbs curve and add it to the collection or add the last line to the collection
        if (tmpPoints.Count == 2)
            curves.Add(new Rhino.Geometry.LineCurve(tmpPoints[0], tmpPoints[1]));
        else if (tmpPoints.Count > 2)
            curves.Add(Rhino.Geometry.Curve.CreateInterpolatedCurve(tmpPoints, 3));

        if (curves.Count == 1)
            return curves[0];

        Rhino.Geometry.PolyCurve resPoly = new Rhino.Geometry.PolyCurve();
        foreach (Rhino.Geometry.Curve crv in curves)
            resPoly.Append(crv);

        return resPoly;
    }

    /// <summary>
    /// On success d is a polyline parameter: segment index plus fraction along it. Points farther
    /// than tol from the polyline fail. Points clear of every vertex by more than tol return the
    /// closest parameter directly.
    /// </summary>
    internal static bool TryFindPointOnPolyline(Rhino.Geometry.Polyline pl, Rhino.Geometry.Point3d pt, double tol, out double d)
    {//Get the proper curve parameter for a point on a polyline
        d = pl.ClosestParameter(pt);
        if (pt.DistanceTo(pl.PointAt(d)) > tol)
            return false;
        Rhino.Geometry.Point3d closestPt = pl[pl.ClosestIndex(pt)];
        if (closestPt.DistanceTo(pt) > tol)
            return true;
        // A point within tol of a vertex succeeds only if some segment projects it strictly inside
        // that segment, within tol of the point and more than tol from both ends. A point sitting
        // on a vertex therefore returns false.
        for (int i = 1; i < pl.Count; ++i)
        {
            Rhino.Geometry.Line line = new Rhino.Geometry.Line(pl[i - 1], pl[i]);
            double dd = line.ClosestParameter(pt);
            if (dd > 0 && dd < 1)
            {
                Rhino.Geometry.Point3d ptOnLine = line.PointAt(dd);
                if (ptOnLine.DistanceTo(pt) < tol)
                {
                    if (line.From.DistanceTo(ptOnLine) > tol)
                    {
                        if (line.To.DistanceTo(ptOnLine) > tol)
                        {
                            // Example: segment (0,0) to (10,0) at i = 1 with dd 0.5 gives d = 0.5.
                            d = (double)(i - 1) + dd;
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Returns Arc.Unset for fewer than three points, non-planar input, or any point off the fitted
    /// shape by more than tolerance.
    /// </summary>
    internal static Rhino.Geometry.Arc FitArcToPolyline(Rhino.Geometry.Polyline pl, double tolerance)
    {//Polyline to arc
        if (pl.Count < 3)
            return Rhino.Geometry.Arc.Unset;
        Rhino.Geometry.Plane planar = Rhino.Geometry.Plane.Unset;
        if (new Rhino.Geometry.PolylineCurve(pl).TryGetPlane(out planar, tolerance) == false)
            return Rhino.Geometry.Arc.Unset;
        if (pl[0].DistanceTo(pl[pl.Count - 1]) < tolerance)
        {//Closed polyline - fit a full circle around the average of the points
            // Index 0 is skipped because it repeats the last point of a closed polyline. The
            // centre is the mean of the rest, and the radius is their mean distance from it.
            double sumX = 0, sumY = 0, sumZ = 0;
            for (int i = 1; i < pl.Count; ++i)
            {
                Rhino.Geometry.Point3d ptAt = pl[i];
                sumX += ptAt.X;
                sumY += ptAt.Y;
                sumZ += ptAt.Z;
            }
            int pointCount = pl.Count - 1;
            Rhino.Geometry.Point3d centerLocation = new Rhino.Geometry.Point3d(sumX / pointCount, sumY / pointCount, sumZ / pointCount);
            double sumDist = 0;
            for (int i = 1; i < pl.Count; ++i)
                sumDist += pl[i].DistanceTo(centerLocation);
            double ranged = sumDist / pointCount;
            for (int i = 1; i < pl.Count; ++i)
            {
                if (Math.Abs(pl[i].DistanceTo(centerLocation) - ranged) > tolerance)
                    return Rhino.Geometry.Arc.Unset;
            }
            Rhino.Geometry.Plane ppp = new Rhino.Geometry.Plane(centerLocation, planar.Normal);
            return new Rhino.Geometry.Arc(ppp, ranged, Math.PI * 2);
        }
        {
            // Open case: arc through the first, middle (Count / 2, e.g. index 2 of 5) and last
            // points, and every interior point must lie within tolerance of it.
            Rhino.Geometry.Arc arcPts = new Rhino.Geometry.Arc(pl[0], pl[pl.Count / 2], pl[pl.Count - 1]);
            for (int i = 1; i < pl.Count - 1; ++i)
            {
                if (arcPts.ClosestPoint(pl[i]).DistanceTo(pl[i]) > tolerance)
                    return Rhino.Geometry.Arc.Unset;
            }
            return arcPts;
        }
    }

    /// <summary>
    /// Uses tolerance for both distance arguments of the fuller overload, with Rhino's default
    /// angle tolerance.
    /// </summary>
    internal static bool TryFitArc(Rhino.Geometry.Curve crv, double tolerance, out Rhino.Geometry.Arc arc)
    {
        return TryFitArc(crv, tolerance, tolerance, Rhino.RhinoMath.DefaultAngleTolerance, out arc);
    }
}
