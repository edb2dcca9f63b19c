/*
 * Approximates Rhino curves with arcs and polylines, and provides helpers that convert, close,
 * extend and re-order polylines and polycurves. TryFitArc recognises arcs through a series of
 * tests that get progressively looser. ApproximatePolyline adds the curve's start point and then
 * hands off to AppendPolylinePoints and SubdivideSegment. Those two call each other recursively,
 * and each appends vertices in curve order to the one shared Polyline. Each call appends only the
 * points after its span's start, so the caller must add the start point exactly once before the
 * first call.
 */
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using ZenviNia;
using ZenviNia.Geometry;

static partial class CurveUtilities
{
  /// <summary>
  /// Returns false for curves that are not planar within tol or are linear. tol is a distance,
  /// angleTol is passed as the tolerance to TryGetArc and later compared as a distance, and
  /// parallelTol is used for the end-tangent checks.
  /// </summary>
  internal static bool TryFitArc(Curve cvCrv, double tol, double angleTol, double parallelTol, out Arc arc)
  {
    // Starting unset means the early false returns hand back Arc.Unset.
    arc = Arc.Unset;
    if (cvCrv == null)
      return false;
    if (!cvCrv.TryGetPlane(out Plane plane, tol))
      return false;
    if (cvCrv is ArcCurve ac)
    {
      arc = ac.Arc;
      return true;
    }
    if (cvCrv.IsLinear(angleTol))
      return false;
    // Tries the stricter library arc test with angleTol first, then again with tol.
    if (cvCrv.TryGetArc(out arc, angleTol))
      return true;
    if (cvCrv.TryGetArc(out arc, tol))
      return true;
    bool isClosed = cvCrv.PointAtStart.DistanceTo(cvCrv.PointAtEnd) < tol;
    // Every segment must itself fit an arc whose centre and radius match the first segment's
    // within tol. Nested PolyCurves are handled by the recursion. One arc is then rebuilt from the
    // whole curve.
    if (cvCrv is PolyCurve pc)
    {
      Arc chkArc = Arc.Unset, tmpArc = Arc.Unset;
      if (TryFitArc(pc.SegmentCurve(0), tol, angleTol, parallelTol, out chkArc))
      {
        bool bRet = true;
        for (int i = 1; i < pc.SegmentCount; ++i)
        {
          if (!TryFitArc(pc.SegmentCurve(i), tol, angleTol, parallelTol, out tmpArc))
          {
            bRet = false;
            break;
          }
          if (chkArc.Center.DistanceTo(tmpArc.Center) > tol || Math.Abs(chkArc.Radius - tmpArc.Radius) > tol)
          {
            bRet = false;
            break;
          }
        }
        if (bRet)
        {
          if (isClosed)
          {
            // A closed curve gets an arc from its start point, start tangent and mid-parameter
            // point. That arc is rebuilt on the same plane and radius with the angle
            // valleBex.TWOPI.
            arc = new Arc(cvCrv.PointAtStart, cvCrv.TangentAtStart, cvCrv.PointAt(cvCrv.Domain.Mid));
            arc = new Arc(arc.Plane, arc.Radius, valleBex.TWOPI);
          }
          else
            arc = new Arc(cvCrv.PointAtStart, cvCrv.PointAt(cvCrv.Domain.Mid), cvCrv.PointAtEnd);
          return true;
        }
      }
    }
    // The arc is built as in the PolyCurve case, but here it must pass checks. Both end tangents
    // must point the same way as the curve's (IsParallelTo returns 1), and sampled points must
    // stay within tol of the radius.
    if (cvCrv is NurbsCurve)
    {
      if (isClosed)
      {
        arc = new Arc(cvCrv.PointAtStart, cvCrv.TangentAtStart, cvCrv.PointAt(cvCrv.Domain.Mid));
        arc = new Arc(arc.Plane, arc.Radius, valleBex.TWOPI);
      }
      else
        arc = new Arc(cvCrv.PointAtStart, cvCrv.PointAt(cvCrv.Domain.Mid), cvCrv.PointAtEnd);
      if (arc.IsValid)
      {
        if (arc.TangentAt(arc.AngleDomain.Min).IsParallelTo(cvCrv.TangentAtStart, parallelTol) != 1
         || arc.TangentAt(arc.AngleDomain.Max).IsParallelTo(cvCrv.TangentAtEnd, parallelTol) != 1)
        {
          arc = Arc.Unset;
          return false;
        }
        // Steps the domain in fortieths, so a domain of [0,10] samples every 0.25 from 0 up to,
        // but not including, 10.
        double proportion = cvCrv.Domain.Length / 40;
        double radius = arc.Radius;
        for (double test = cvCrv.Domain.Min; test < cvCrv.Domain.Max; test += proportion)
        {
          if (Math.Abs(cvCrv.PointAt(test).DistanceTo(arc.Center) - radius) > tol)
          {
            arc = Arc.Unset;
            return false;
          }
        }
        return true;
      }
    }
    // This closure test uses angleTol as a distance, unlike the tol test used for isClosed above.
    if (cvCrv.PointAtStart.DistanceTo(cvCrv.PointAtEnd) < angleTol)
    {
      // The bounding box is taken in the curve's plane, so its centre X and Y are plane
      // coordinates. Those coordinates give the circle's centre, and the distance from the start
      // point gives its radius.
      BoundingBox bbox = cvCrv.GetBoundingBox(plane);
      Point3d origin = plane.PointAt(bbox.Center.X, bbox.Center.Y);
      Plane calcPlane = new Plane(origin, plane.Normal);
      arc = new Arc(calcPlane, cvCrv.PointAtStart.DistanceTo(origin), Math.PI * 2);
      if (GetMaxCurveDistance(new ArcCurve(arc), cvCrv, tol) < tol)
      return true;
    }
    else
    {
      // An open curve is accepted only when three tests all come in under tol. Two probes at 33%
      // and 66% of arc length, plus the overall GetMaxCurveDistance, must each be below tol.
      arc = new Arc(cvCrv.PointAtStart, cvCrv.PointAt(cvCrv.Domain.Mid), cvCrv.PointAtEnd);
      Point3d check1 = cvCrv.PointAtNormalizedLength(0.33), check2 = cvCrv.PointAtNormalizedLength(0.66);
      Point3d chk1 = arc.ClosestPoint(check1), chk2 = arc.ClosestPoint(check2);
      double aerr = GetMaxCurveDistance(new ArcCurve(arc), cvCrv, tol);

      double err1 = chk1.DistanceTo(check1);
      double err2 = chk2.DistanceTo(check2);
      if (err1 < tol)
      {
        if (err2 < tol)
        {
          if (aerr < tol)
            return true;
        }
      }
      arc = Arc.Unset;
      return false;
    }
    arc = Arc.Unset;
    return false;
  }
  /// <summary>
  /// Same as ApproximatePolyline with allowPolyIncrement fixed at 1, which lets
  /// AppendPolylinePoints shortcut linear curves.
  /// </summary>
  internal static Polyline FitPolyline(Curve cvCrv, double tol, double angleTol, double deviationTol, double minAngle)
=>     ApproximatePolyline(cvCrv, tol, angleTol, deviationTol, 1, minAngle);
  internal static Polyline ApproximatePolyline(Curve cvCrv, double tol, double angleTol, double deviationTol, int allowPolyIncrement, double minAngle)
  {
    if (cvCrv is PolylineCurve plc)
      return plc.ToPolyline();
    Polyline pl = new Polyline();
    if (cvCrv.TryGetPolyline(out pl))
      return pl;
    pl = new Polyline();
    // The start point is added only here; every later append adds points after a span's start.
    pl.Add(cvCrv.PointAtStart);
    if (AppendPolylinePoints(cvCrv, pl, tol, deviationTol, minAngle, allowPolyIncrement))
      return pl;
    double test = 0;
    // stages holds curve parameters that bound the spans to subdivide, while pts holds sample
    // points used for the straightness test below.
    List<double> stages = new List<double>() { cvCrv.Domain.Min };
    List<Point3d> pts = new List<Point3d>() { cvCrv.PointAt(cvCrv.Domain.Mid) };
    if (cvCrv.GetNextDiscontinuity(Continuity.C2_continuous, cvCrv.Domain.Min, cvCrv.Domain.Max, out test))
    {
      Point3d ptTest = cvCrv.PointAt(test);
      // A C2 discontinuity is kept only if it lies more than 2*tol from both the end and the
      // mid-domain point, so stages reaches three entries only for a split that matters.
      if (ptTest.DistanceTo(cvCrv.PointAtEnd) > 2 * tol && ptTest.DistanceTo(pts[0]) > 2 * tol)
      {
        stages.Add(test);
      }
    }
    pts.Add(cvCrv.PointAt(cvCrv.Domain.Max));
    stages.Add(cvCrv.Domain.Max);
    if (stages.Count > 2)
    {
      for (int i1 = pts.Count - 1; i1 >= 0; --i1)
      {
        int end = i1, start;
        Point3d pt1 = pts[i1];
        // Looks for the earliest earlier point such that the straight line from pts[i1] to it
        // stays within deviationTol of every point between. When one is found, the stages in
        // between are removed and i1 jumps back.
        for (start = i1 - 2; start >= 0; --start)
        {
          Line l = new Line(pt1, pts[start]);
          for (int i2 = start + 1; i2 < i1; ++i2)
          {
            Point3d pt2 = pts[i2];
            if (pt2.DistanceTo(l.ClosestPoint(pts[i2], true)) > deviationTol)
            {
              l = Line.Unset;
              break;
            }

          }
          if (l.IsValid)
            end = start;
        }
        if (end < i1)
        {
          for (int i2 = i1 - 1; i2 > end; --i2)
            stages.RemoveAt(i2);
          i1 = end + 1;
        }
      }
      // Each span between consecutive stages is subdivided on its own, so the discontinuity
      // becomes a vertex. For example, domain [0,10] with a kink at 4 becomes spans [0,4] and
      // [4,10].
      if (stages.Count > 2)
      {
        double tprev = stages[0];
        Point3d pt1 = cvCrv.PointAt(tprev);
        for (int i = 1; i < stages.Count; ++i)
        {
          Point3d pt2 = cvCrv.PointAt(stages[i]);
          SubdivideSegment(cvCrv, pl, tol, deviationTol, minAngle, tprev, stages[i], pt1, pt2);
          tprev = stages[i];
          pt1 = pt2;
        }
        return pl;
      }
    }
    SubdivideSegment(cvCrv, pl, tol, deviationTol, minAngle, cvCrv.Domain.Min, cvCrv.Domain.Max, cvCrv.PointAtStart, cvCrv.PointAtEnd);
    return pl;
  }

  /// <summary>
  /// Returns true once the whole curve has been appended, and never re-adds the start point.
  /// </summary>
  private static bool AppendPolylinePoints(Curve cvCrv, Polyline pl, double tol, double deviationTol, double minAngle, int allowPolyIncrement)
  {
    // The straight-line shortcut applies only when allowPolyIncrement is 1, and appends just the
    // end point.
    if (allowPolyIncrement == 1 && cvCrv.IsLinear(tol))
    {
      pl.Add(cvCrv.PointAtEnd);
      return true;
    }
    Arc arc = Arc.Unset;
    if (TryFitArc(cvCrv, tol, out arc))
    {
      Polyline pl2 = ArcToPolyline(arc, allowPolyIncrement, tol);
      if (pl2 != null)
      {
        double t = 0;
        // Arc vertices from index 1 on are projected onto the curve, so the appended points lie on
        // the curve rather than on the fitted arc.
        for (int i = 1; i <= pl2.SegmentCount; ++i)
        {
          cvCrv.ClosestPoint(pl2[i], out t);
          pl.Add(cvCrv.PointAt(t));
        }
      }
      return true;
    }
    Polyline testPl = new Polyline();
    if (cvCrv.TryGetPolyline(out testPl))
    {
      pl.AddRange(testPl);
      return true;
    }
    // Each segment is subdivided over its own domain, with its own start and end points as the
    // chord ends.
    if (cvCrv is PolyCurve testPc)
    {
      for (int i = 0; i < testPc.SegmentCount; ++i)
      {
        Curve cvX = testPc.SegmentCurve(i);
        SubdivideSegment(cvX, pl, tol, deviationTol, minAngle, cvX.Domain.Min, cvX.Domain.Max, cvX.PointAtStart, cvX.PointAtEnd);
      }
      return true;
    }
    return false;
  }

  /// <summary>
  /// Appends the vertices for the span [start,end] of cvCrv, finishing at vtx2, and expects vtx1 to
  /// already be in pl. vTol is a distance, dTol is both a length floor and the chord-length slack,
  /// and angleTol is an angle.
  /// </summary>
  private static void SubdivideSegment(Curve cvCrv, Polyline pl, double vTol, double dTol, double angleTol, double start, double end, Point3d vtx1, Point3d vtx2)
  {
    Curve piece = cvCrv.Trim(start, end);
    if (piece == null)
      return;
    // Pieces shorter than dTol append nothing, which also bounds the recursion depth.
    if (GetCurveLength(piece, vTol) < dTol)
      return;
    if (AppendPolylinePoints(piece, pl, vTol, dTol, angleTol, 1))
      return;
    double dMid = (start + end) / 2;
    Line l = new Line(vtx1, vtx2);
    // When the span covers a whole closed curve, vtx1 and vtx2 nearly coincide, so the chord tests
    // are bypassed and the span goes on to be split.
    if (cvCrv.IsClosed && cvCrv.PointAtStart.DistanceTo(cvCrv.PointAt(start)) < vTol && cvCrv.PointAtEnd.DistanceTo(cvCrv.PointAt(end)) < vTol )
    {
      // skip this
    } else if (piece.IsLinear(vTol))
    {
      pl.Add(vtx2);
      return;
    }
    else
    {
      double pieceLength = piece.GetLength();
      // An arc length close to the chord length suggests a straight piece. Ten division parameters
      // are then checked against the infinite chord line.
      if(Math.Abs(pieceLength - l.Length) < dTol)
      {
        double[] vals = piece.DivideByCount(10, false);
        bool bOK = true;
        foreach (double t in vals)
        {
          Point3d pt = piece.PointAt(t);
          Point3d chk = l.ClosestPoint(pt, true);
          if (pt.DistanceTo(chk) > vTol)
          {
            bOK = false;
            break;
          }
        }
        if (bOK)
        {
          pl.Add(vtx2);
          return;
        }
      }
    }
    // Compares the chord with the start tangent of cvCrv, not of the piece. Nine interior samples
    // at tenths of the piece's domain are tested against the finite chord.
    if (BasicOpenNurbs.calcAngleBetweenVectors(l.Direction, cvCrv.TangentAtStart) < angleTol)
    {
      double incr = (piece.Domain.Max - piece.Domain.Min) / 10;
      bool found = false;
      for (double test = piece.Domain.Min + incr; test < piece.Domain.Max; test += incr)
      {
        Point3d pt = piece.PointAt(test);
        Point3d chk = l.ClosestPoint(pt, false);
        if (pt.DistanceTo(chk) > vTol)
        {
          found = true;
          break;
        }
      }
      if (!found)
      {
        pl.Add(vtx2);
        return;
      }
    }
    // Splits at the parameter midpoint. The left half recurses first so vertices append in curve
    // order, and pt2 is shared as the end of one half and the start of the other.
    Point3d pt2 = cvCrv.PointAt(dMid);
    SubdivideSegment(cvCrv, pl, vTol, dTol, angleTol, start, dMid, vtx1, pt2);
    SubdivideSegment(cvCrv, pl, vTol, dTol, angleTol, dMid, end, pt2, vtx2);
  }
  internal static PolyCurve PolylineToPolyCurve(Polyline pl)
  {
    PolyCurve pc = new PolyCurve();
    // A polyline with fewer than two points yields an empty PolyCurve.
    for (int i = 1; i < pl.Count; ++i)
      pc.Append(new Line(pl[i - 1], pl[i]));
    return pc;
  }
  /// <summary>
  /// Closes pc by appending segments from its end back to its start, and always returns true.
  /// </summary>
  internal static bool AppendBoxRoute(PolyCurve pc, Vector3d vLength, double depth, BoundingBox bbox)
  {
    BoundingBox bb = pc.GetBoundingBox(true);
    Point3d pN1 = pc.PointAtStart, pN2 = pc.PointAtEnd;
    if (bbox.IsValid)
    {
      Point3d pA1 = bbox.Min, pA2 = bbox.Max;
      // If both ends lie on the same outer side of bbox in X or Y, a single straight closing line
      // is used.
      if (pN2.Y < pA1.Y && pN1.Y < pA1.Y || pN2.Y > pA2.Y && pN1.Y > pA2.Y ||
        pN2.X < pA1.X && pN1.X < pA1.X || pN2.X > pA2.X && pN1.X > pA2.X)
      {
        pc.Append(new Line(pN2, pN1));
        return true;
      }
    }
    Point3d pt0 = bb.Min, pt1 = bb.Min;
    // mSq and tmpSq hold plain distances from the start (pN1) and end (pN2) to the nearest corner
    // found so far. Four corners of pc's own bounding box are compared, and pt1 ends nearest the
    // start, pt0 nearest the end.
    double mSq = pN1.DistanceTo(bb.Min), tmpSq = pN2.DistanceTo(bb.Min);
    double tt = pN1.DistanceTo(bb.Max);
    if (tt < mSq)
    {
      mSq = tt;
      pt1 = bb.Max;
    }
    tt = pN2.DistanceTo(bb.Max);
    if (tt < tmpSq)
    {
      tmpSq = tt;
      pt0 = bb.Max;
    }
    Point3d testPt = bb.Corner(false, true, false);
    tt = pN1.DistanceTo(testPt);
    if (tt < mSq)
    {
      mSq = tt;
      pt1 = testPt;
    }
    tt = pN2.DistanceTo(testPt);
    if (tt < tmpSq)
    {
      tmpSq = tt;
      pt0 = testPt;
    }
    testPt = bb.Corner(true, false, false);
    tt = pN1.DistanceTo(testPt);
    if (tt < mSq)
    {
      mSq = tt;
      pt1 = testPt;
    }
    tt = pN2.DistanceTo(testPt);
    if (tt < tmpSq)
    {
      tmpSq = tt;
      pt0 = testPt;
    }
    // When the two nearest corners are closer than depth, the route goes end, corner nearest the
    // start, then start.
    if (pt1.DistanceTo(pt0) < depth)
    {
      pc.Append(new Line(pN2, pt1));
      pc.Append(new Line(pt1, pN1));
      return true;
    }
    Vector3d vx = vLength;
    vx.Unitize();
    // A result other than 0 means the end-to-start chord is parallel or antiparallel to vLength,
    // so a straight closing line is enough.
    if ((pN2 - pN1).IsParallelTo(vLength, 0.0017453292519943296) != 0)
    {
      pc.Append(new Line(pN2, pN1));
      return true;
    }
    // Both ends are pushed out along the unitised vLength by 1.2 times the box diagonal; a
    // diagonal of 10 gives an offset of 12.
    Point3d pt2 = pc.PointAtEnd + vx * bb.Diagonal.Length * 1.2,
      pt3 = pc.PointAtStart + vx * bb.Diagonal.Length * 1.2;
    pc.Append(new Line(pc.PointAtEnd, pt2));
    pc.Append(new Line(pt2, pt3));
    pc.Append(new Line(pt3, pc.PointAtStart));
    return true;
  }
  internal static Arc ExtendArc(Arc arc, CurveEnd ce, double length)
  {
    // Converts arc length to angle. Radius 5 and length 2 give 0.4 radians added at each chosen
    // end.
    double dAngle = length / arc.Radius;
    Arc nArc = arc;
    if (ce == CurveEnd.Start || ce == CurveEnd.Both)
      nArc.StartAngle -= dAngle;
    if (ce == CurveEnd.End || ce == CurveEnd.Both)
      nArc.EndAngle += dAngle;
    return nArc;
  }

  /// <summary>
  /// Only the first and last segments are extended; interior segments are reused as they are. A
  /// null result from Extend keeps the original segment. CurveEnd.None returns the input itself
  /// rather than a new PolyCurve.
  /// </summary>
  internal static PolyCurve ExtendPolyCurve(PolyCurve pc, CurveEnd ce, double length, CurveExtensionStyle style, double minAngle)
  {
    switch (ce)
    {
      case CurveEnd.None:
        return pc;
    }
    PolyCurve rPC = new PolyCurve();
    Curve tmpCVStart = pc.SegmentCurve(0), tmpCVEnd;
    if (pc.SegmentCount == 1)
    {
      tmpCVEnd = tmpCVStart.Extend(ce, length, style);
      if (tmpCVEnd == null)
        rPC.Append(tmpCVStart);
      else
        rPC.Append(tmpCVEnd);
      return rPC;
    }
    if (ce == CurveEnd.Start || ce == CurveEnd.Both)
    {
      Curve tmpStart = tmpCVStart.Extend(CurveEnd.Start, length, style);
      if (tmpStart == null)
        rPC.Append(tmpCVStart);
      else
        rPC.Append(tmpStart);
    }
    else
      rPC.Append(tmpCVStart);
    for(int i=1;i < pc.SegmentCount - 1; ++i)
      rPC.Append(pc.SegmentCurve(i));
    tmpCVEnd = pc.SegmentCurve(pc.SegmentCount - 1);
    if (ce == CurveEnd.Both || ce == CurveEnd.End)
    {
      Curve tmpEnd = tmpCVEnd.Extend(CurveEnd.End, length, style);
      if (tmpEnd == null)
        rPC.Append(tmpCVEnd);
      else
        rPC.Append(tmpEnd);
    }
    else
      rPC.Append(tmpCVEnd);
    return rPC;
  }
  internal static Polyline TrimAtSharpestCorner(Polyline pl)
  {
    int startVtx = 0;
    // existingVector changes only when the direction turns, so runs of same-direction edges count
    // as one edge.
    Vector3d existingVector = pl[1] - pl[0];
    double maxAngle = 0;
    for (int i = 2; i < pl.Count; ++i)
    {
      Vector3d v = pl[i] - pl[i - 1];
      if (v.IsParallelTo(existingVector, 0.0017453292519943296) != 1)
      {
        double calc = BasicOpenNurbs.calcAngleBetweenVectors(existingVector, v);
        if (calc > maxAngle)
        {
          startVtx = i - 1;
          maxAngle = calc;
        }
        existingVector = v;
      }
    }
    // startVtx stays 0 when no turn is found, and vertex 0 is never chosen, so the input is
    // returned unchanged.
    if (startVtx == 0)
      return pl;
    Polyline rPL = new Polyline();
    for (int i = startVtx; i < pl.Count; ++i)
      rPL.Add(pl[i]);
    // For a closed polyline whose first point equals its last, this rebuilds the same loop
    // starting and ending at the sharpest corner. A, B, C, D, A with C sharpest becomes C, D, A,
    // B, C, with pl[0] skipped because it repeats the last vertex.
    for (int i = 1; i <= startVtx; ++i)
    {
      rPL.Add(pl[i]);
    }
    return rPL;
  }
}
