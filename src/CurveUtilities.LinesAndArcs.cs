/*
 * Fits a sequence of points with a PolyCurve of lines and arcs, and provides several polyline
 * helpers. ApproximateCurve tries a series of fits in turn. It first tries one line, then a full
 * circle for closed input or a single arc for open input. Failing those, it builds a chain of arcs
 * found by FindNextArc, with straight pieces from SimplifyPolyline filling the gaps between them.
 * Closed input that fits no circle is opened by TrimAtSharpestCorner before the arc search. The
 * remaining methods are independent of that path: pairing points across a closed polyline,
 * building planes along segments, reducing points to a short polyline, and finding a point inside
 * a planar outline by counting ray crossings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using ZenviNia.Geometry;

/// <summary>
/// Helpers for approximating polylines with lines and arcs.
/// </summary>
internal static partial class CurveUtilities
{
  /// <summary>
  /// Approximates a polyline with lines and arcs.
  /// </summary>
  /// <param name="_points">The points to fit.</param>
  /// <param name="_maxAngle">The largest angle between consecutive segments within an arc.</param>
  /// <param name="_tol">The allowable tolerance between _points and fitted curve.</param>
  /// <param name="_minLengthRatio">The largest allowed ratio between consecutive segment lengths within an arc.</param>
  internal static PolyCurve ApproximateCurve(
    Polyline _points, double _maxAngle, double _tol, double _minLengthRatio)
  {
    PolyCurve result = null;

    // The chord from the first to the last point; if every interior point lies within _tol of it,
    // the whole input becomes this one line.
    Line _line = new Line(_points[0], _points[_points.Count - 1]);
    bool _lineable = true;
    // Half of _tol, used for the closure test and the first circle test; later tests use _tol or
    // 2*_tol.
    double _lineTol = _tol / 2;
    for (int i = 1; i < _points.Count - 1; i++)
    {
      if (_line.ClosestPoint(_points[i], true).DistanceTo(_points[i]) > _tol)
      {
        _lineable = false;
        break;
      }
    }

    if (_lineable)
    {
      result = new PolyCurve();
      result.Append(_line);
      return result;
    }

    Polyline _unclosedPoints = _points;
    Arc _arc = Arc.Unset;
    // Closed input of eight or fewer points skips both circle tests and the single-arc test, and
    // goes straight to the arc search.
    if (_points.IsClosedWithinTolerance(_lineTol) && _points.Count > 8)
    {

      // The trial circle passes through indices 0, Count/3 and 2*Count/3; for 12 points these are
      // 0, 4 and 8.
      _arc = new Arc(_points[0], _points[(int)(_points.Count / 3.0)], _points[_points.Count * 2 / 3]);
      Circle _circle = new Circle(_arc);
      bool _circular = true;
      // The loop over i keeps running after a rebuild, so _circular ends as the result of the last
      // recheck, or true if no point was off the circle.
      for (int i = 0; i < _points.Count; i++)
      {
        Point3d p = _points[i];
        if (p.DistanceTo(_circle.ClosestPoint(p)) > _lineTol)
        {
          // When a point is off the circle, the arc is rebuilt through the first point, the
          // midpoint between that point and its projection, and the point at two thirds of the
          // list, and then it is checked again.
          _arc = new Arc(_points[0], (p + _circle.ClosestPoint(p)) / 2, _points[_points.Count * 2 / 3]);
          _circle = new Circle(_arc);
          _circular = true;
          for (int j = 1; j < _points.Count - 1; j++)
          {
            p = _points[j];
            if (p.DistanceTo(_circle.ClosestPoint(p)) > _lineTol)
            {
              _circular = false;
              break;
            }
          }
        }
      }
      // Passing the per-point test alone is not enough; AllPointsNearCircle also checks the
      // midpoints of the segments.
      if (_circular && AllPointsNearCircle(_points, _circle, _tol))
      {
        result = new PolyCurve();
        result.Append(new ArcCurve(_circle));
        return result;
      }

      bool _secircular = true;
      // Finds the longest line from a point in the first half to one of the three points around
      // index Count/2; for 20 points these are indices 9, 10 and 11. On a circle this approximates
      // a diameter, and its midpoint and half length give a centre and radius.
      Line _sec = new Line(_points[0], _points[_points.Count/2]);
      for (int i = 0; i < _points.Count / 2; i++)
      {
        Point3d p = _points[i];
        Line _local = new Line(p, _points[_points.Count / 2 - 1]);
        if (_local.Length > _sec.Length)
          _sec = _local;
        _local = new Line(p, _points[_points.Count / 2]);
        if (_local.Length > _sec.Length)
          _sec = _local;
        _local = new Line(p, _points[_points.Count / 2 + 1]);
        if (_local.Length > _sec.Length)
          _sec = _local;
      }

      double _secRadius = _sec.Length / 2;
      Point3d _secCen = (_sec.From + _sec.To) / 2;
      for (int i = 0; i < _points.Count - 1; i++)
      {
        // A point whose distance from the estimated centre differs from the radius by more than
        // 2*_tol rejects this circle; the last point, which closes onto the first, is not tested.
        if (Math.Abs(_points[i].DistanceTo(_secCen) - _secRadius) > 2*_tol)
        {
          _secircular = false;
          break;
        }
      }

      if (_secircular)
      {
        // The plane is spanned from the centre towards points 0 and Count/4, so the circle lies in
        // the plane of the points.
        Circle _seccle = new Circle(new Plane(_secCen, _points[0], _points[_points.Count / 4]), _secRadius);
        if (AllPointsNearCircle(_points, _seccle, _tol))
        {
          PolyCurve _polyc = new PolyCurve();
          _polyc.Append(new ArcCurve(_seccle));
          return _polyc;
        }
      }

      // The arc search below runs on this opened sequence instead of the closed input.
      _unclosedPoints = TrimAtSharpestCorner(_points);
    }
    else if (_unclosedPoints.Count > 8)
    {
      // Open input of more than eight points gets a single arc through the first, middle and last
      // point. If a point is off the arc, the arc's middle is moved to the midpoint between that
      // point and its projection, and the points are checked again.
      _arc = new Arc(_unclosedPoints[0], _unclosedPoints[_unclosedPoints.Count / 2], _unclosedPoints[_unclosedPoints.Count - 1]);
      bool _circular = true;
      for (int i = 1; i < _points.Count - 1; i++)
      {
        Point3d p = _points[i];
        if (p.DistanceTo(_arc.ClosestPoint(p)) > _tol)
        {
          _arc = new Arc(_unclosedPoints[0], (p + _arc.ClosestPoint(p)) / 2, _unclosedPoints[_points.Count - 1]);
          _circular = true;
          for (int j = 1; j < _points.Count - 1; j++)
          {
            p = _points[j];
            if (p.DistanceTo(_arc.ClosestPoint(p)) > _tol)
            {
              _arc = new Arc(_unclosedPoints[0], (p + _arc.ClosestPoint(p)) / 2, _unclosedPoints[_points.Count - 1]);
              for (int k = 1; k < _points.Count - 1; k++)
              {
                p = _points[k];
                if (p.DistanceTo(_arc.ClosestPoint(p)) > _tol)
                {
                  _circular = false;
                  break;
                }
              }
            }
          }
        }
      }
      if (_circular)
      {
        result = new PolyCurve();
        result.Append(_arc);
        return result;
      }
    }

    int startIndex = 0;
    int endIndex = 0;
    // On success FindNextArc sets startIndex and endIndex to the arc's first and last point
    // indices. If no arc is found, the original input is returned as plain segments.
    _arc = FindNextArc(_unclosedPoints, ref startIndex, ref endIndex, _tol, _minLengthRatio, _maxAngle);
    if (!_arc.IsValid)
    {
      return PolylineToPolyCurve(_points);
    }
    result = new PolyCurve();

    if (startIndex > 0)
    {
      // Points 0 to startIndex inclusive become lines, so the chain starts at the first point; for
      // example, startIndex 3 takes four points.
      Polyline _adds = SimplifyPolyline(_unclosedPoints.Take(startIndex + 1), _tol);
      if (_adds != null)
      {
        for (int i = 1; i < _adds.Count; i++)
        {
          result.Append(new Line(_adds[i - 1], _adds[i]));
        }
      }
    }

    result.Append(_arc);
    int previousEndIndex = endIndex;

    // Each search resumes at the previous arc's end, so consecutive arcs can share their end
    // point.
    startIndex = endIndex;
    _arc = FindNextArc(_unclosedPoints, ref startIndex, ref endIndex, _tol, _minLengthRatio, _maxAngle);


    while (_arc.IsValid)
    {
      if (previousEndIndex < startIndex)
      {
        // The gap from previousEndIndex to startIndex inclusive becomes lines; for example, 10 and
        // 14 give GetRange(10, 5), which is points 10 to 14.
        Polyline xPolyLine = SimplifyPolyline(_unclosedPoints.GetRange(previousEndIndex, startIndex - previousEndIndex + 1), _tol);
        if (xPolyLine != null)
        {
          for (int i = 1; i < xPolyLine.Count; i++)
          {
            result.Append(new Line(xPolyLine[i - 1], xPolyLine[i]));
          }
        }
      }
      result.Append(_arc);
      previousEndIndex = endIndex;
      startIndex = endIndex;
      _arc = FindNextArc(
        _unclosedPoints,
        ref startIndex, ref endIndex, _tol, _minLengthRatio, _maxAngle);
    }

    // A failed FindNextArc leaves endIndex unchanged, so here it is the last arc's end. Any points
    // after it are joined to it as trailing lines.
    if ((endIndex + 1) < _unclosedPoints.Count)
    {
      Polyline xEPolyline = SimplifyPolyline(_unclosedPoints.Skip(endIndex), _tol);

      if (xEPolyline != null)
      {
        for (int i = 1; i < xEPolyline.Count; i++)
        {
          result.Append(new Line(xEPolyline[i - 1], xEPolyline[i]));
        }
      }
    }

    return result;
  }

  /// <summary>
  /// Tests the midpoint of each segment against the circle. For points on a true circle these
  /// midpoints lie within the segment's sagitta of it, so this rejects a circle fitted across a
  /// long straight segment.
  /// </summary>
  private static bool AllPointsNearCircle(Polyline _points, Circle circle, double tol)
  {
    Point3d p0 = _points[0];
    // On the first pass p equals p0, so the first point itself is tested before the segment
    // midpoints.
    foreach (Point3d p in _points)
    {
      Point3d pCenter = (p + p0) / 2.0;
      Point3d closestPoint = circle.ClosestPoint(pCenter);
      if (pCenter.DistanceTo(closestPoint) > tol)
        return false;
      p0 = p;
    }
    return true;
  }

  /// <summary>
  /// Scans start indices from startIndex for a run whose turns and length ratios stay within
  /// limits. It then fits arcs from that start to ever earlier end points until one keeps all
  /// interior points within _tol. On success it sets startIndex and endIndex and returns the arc;
  /// otherwise it returns Arc.Unset and leaves both refs unchanged.
  /// </summary>
  private static Arc FindNextArc(Polyline _points, ref int startIndex, ref int endIndex, double _tol, double _minRatio, double _maxAngle)
  {
    // check arc feasibility
    double lineMin = 3 * _tol;
    // A candidate arc needs at least four points, so i stops three short of the end.
    for (int i = startIndex; i < _points.Count - 3; i++)
    {
      // first three points define start of potential arc
      Point3d p0 = _points[i];
      Point3d p1 = _points[i + 1];
      Point3d p2 = _points[i + 2];

      // Length and angle checks
      Vector3d vec1 = p2 - p1;
      Vector3d vec0 = p1 - p0;
      // Flags a jump in segment length. With _minRatio 2 and both segments longer than lineMin,
      // lengths 1 and 3 fail because 3 > 2*1. Segments no longer than lineMin, or any _minRatio of
      // 1 or less, never fail this test.
      bool c2 = _minRatio > 1 && vec0.Length > lineMin && vec1.Length > lineMin
        && (vec1.Length > _minRatio * vec0.Length || vec0.Length > _minRatio * vec1.Length);
      if ((c2) || BasicOpenNurbs.calcAngleBetweenVectors(vec0, vec1) > _maxAngle)
        continue;

      // second segment
      vec0 = vec1;
      vec1 = _points[i + 3] - p2;
      c2 = _minRatio > 1 && vec0.Length > lineMin && vec1.Length > lineMin
        && (vec1.Length > _minRatio * vec0.Length || vec0.Length > _minRatio * vec1.Length);
      if ((c2) || BasicOpenNurbs.calcAngleBetweenVectors(vec0, vec1) > _maxAngle)
        continue;

      // extend while consecutive segments stay smooth
      int _m0 = 0;
      // _m0 stops at the first point where the turn or length ratio is out of limits, or at
      // Count-1; that index is the furthest candidate end.
      for (_m0 = i + 3; _m0 < _points.Count - 1; _m0++)
      {
        p0 = _points[_m0 - 1];
        p1 = _points[_m0];
        Point3d p2_2 = _points[_m0 + 1];

        // Length and angle checks
        vec0 = p1 - p0;
        vec1 = p2_2 - p1;
        c2 = _minRatio > 1 && vec0.Length > lineMin && vec1.Length > lineMin
        && (vec1.Length > _minRatio * vec0.Length || vec0.Length > _minRatio * vec1.Length);
        if ((c2) || BasicOpenNurbs.calcAngleBetweenVectors(vec0, vec1) > _maxAngle)
          break;
      }
      int lineEnd = _m0;

      // Candidate ends run from _m0 down to i+3, so the longest arc that fits is returned.
      for (int _m = _m0; _m > i + 2; _m--)
      {
        Point3d pEnd = _points[_m];
        // The middle guess is halfway by index; for example, i 2 and _m 9 give index 5.
        Point3d pMid = _points[(_m + i) / 2];

        // skip where the run is straight
        Line _chord = new Line(_points[i], pEnd);
        // A middle point within _tol of the chord marks this stretch as straight, so no arc is
        // fitted to it.
        if (_chord.ClosestPoint(pMid, true).DistanceTo(pMid) < _tol)
          continue;

        // Circular arc from three points
        Arc _result = new Arc(_points[i], pMid, pEnd);

        // move the middle point towards the largest deviation
        double maxDist = 0.0;
        // The arc is refitted through the midpoint between the worst interior point and its
        // projection onto the first arc.
        for (int k = _m - 1; k > i; k--)
        {
          Point3d checkPoint = _points[k];
          Point3d closestPoint = _result.ClosestPoint(checkPoint);
          double dist = checkPoint.DistanceTo(closestPoint);
          if (dist > maxDist)
          {
            maxDist = dist;
            pMid = (checkPoint + closestPoint) / 2.0;
          }
        }

        _result = new Arc(_points[i], pMid, pEnd);

        // check the refined arc
        bool _goodArc = true;
        for (int k = _m - 1; k > i; k--)
        {
          if (_result.ClosestPoint(_points[k]).DistanceTo(_points[k]) > _tol)
          {
            _goodArc = false;
            // When the full run fails, _m drops by two plus the loop decrement, so the next
            // candidate end is lineEnd-3.
            if (_m == lineEnd)
              _m -= 2;
            break;
          }
        }

        if (_goodArc)
        {
          endIndex = _m;
          startIndex = i;
          return _result;
        }
      }
    }

    return Arc.Unset;
  }

  /// <summary>
  /// Treats _points as closed, with the last point repeating the first. It finds the shortest
  /// segment and walks away from it in both directions, averaging pairs of points from opposite
  /// sides to give (Count-1)/2 points. For example, with Count 9 and the shortest segment ending at
  /// index 3, the pairs are (3,2), (4,1), (5,0) and (6,7).
  /// </summary>
  internal static Polyline CreateMidpointPolyline(Polyline _points)
  {
    Point3d pCurrent = _points[1];
    double minDist = pCurrent.DistanceTo(_points[0]);
    int minPl = 1;
    for (int iPt = 2; iPt < _points.Count; iPt++)
    {
      pCurrent = _points[iPt];
      double dist = pCurrent.DistanceTo(_points[iPt - 1]);
      if (dist < minDist)
      {
        minDist = dist;
        minPl = iPt;
      }
    }

    Polyline otherPL = new Polyline();
    int minp = (_points.Count - 1) / 2;
    // When the shortest segment ends at the last point, which repeats point 0, lp starts at 0
    // instead.
    int lp = minPl == _points.Count - 1 ? 0 : minPl;
    int rp = minPl - 1;
    for (int loopC = 0; loopC < minp; loopC++)
    {
      otherPL.Add((_points[lp] + _points[rp]) / 2.0);
      lp++;
      rp--;
      // The indices wrap past the repeated last point, so each distinct point is used once.
      if (lp == _points.Count - 1) { lp = 0; }
      if (rp < 0) { rp = _points.Count - 2; }
    }
    return otherPL;
  }

  /// <summary>
  /// For each segment, builds a plane at its midpoint whose normal is the segment direction crossed
  /// with the fitted plane's normal. The plane therefore contains the segment and stands
  /// perpendicular to the fitted plane. Returns null when no plane fits, or when
  /// calcAngleBetweenVectors returns more than π. That call is given the normal and the previous
  /// and current segment directions; the first previous direction runs from the last point to the
  /// first.
  /// </summary>
  internal static List<Plane> GetSegmentPlanes(Polyline _points, double _tol)
  {
    Plane p0 = FitPolylinePlane(_points, _tol);

    if (p0.IsValid)
    {
      double maxa = Math.PI;

      Vector3d v0 = _points[0] - _points[_points.Count - 1];
      Vector3d vN = p0.Normal;
      List<Plane> _result = new List<Plane>();
      for (int i = 1; i < _points.Count; i++)
      {
        Point3d pcur = _points[i];
        Point3d plast = _points[i - 1];
        Vector3d v = pcur - plast;
        if (BasicOpenNurbs.calcAngleBetweenVectors(vN, v0, v) > maxa)
          return null;
        v0 = v;
        Vector3d y = Vector3d.CrossProduct(v, vN);
        _result.Add(new Plane((pcur + plast) / 2, y));
      }
      return _result;
    }

    return null;
  }


  /// <summary>
  /// Reduces points to a short polyline; fewer than two points give null, and exactly two are kept.
  /// With three, the point nearest the midpoint of the other two goes in the middle. With more,
  /// points all within _tol of the line from the first point to the point farthest from it collapse
  /// to the two extreme projections on that line; otherwise they are sorted and culled at _tol.
  /// </summary>
  internal static Polyline FitPolyline(IEnumerable<Point3d> _points, double _tol)
  {
    int cnt = _points.Count();
    for (int i = cnt; i >= 2; i--)
    {
      if (i == 2)
      {
        return new Polyline(_points);
      }
      else if (i == 3)
      {
        Point3d pA = _points.ElementAt(0);
        Point3d pB = _points.ElementAt(1);
        Point3d pC = _points.ElementAt(2);
        Point3d pm0 = (pA + pB) / 2;
        Point3d pm1 = (pB + pC) / 2;
        Point3d pm2 = (pC + pA) / 2;
        double a = pC.DistanceTo(pm0);
        double b = pA.DistanceTo(pm1);
        double c = pB.DistanceTo(pm2);

        if (a < b)
        {
          if (a < c)
          {
            return new Polyline() { pA, pC, pB };
          }
          else
          {
            return new Polyline() { pA, pB, pC };
          }
        }
        else if (b < c)
        {
          return new Polyline() { pB, pA, pC };
        }
        else
        {
          return new Polyline() { pA, pB, pC };
        }
      }

      var pt = _points.First();
      var line = new Line(pt, _points.OrderByDescending(p => p.DistanceTo(pt)).First());
      bool isLine = true;
      double tMin = 1;
      double tMax = 0;
      foreach (Point3d p in _points)
      {
        double t = line.ClosestParameter(p);
        if (t < tMin)
          tMin = t;
        else if (t > tMax)
          tMax = t;

        if (line.PointAt(t).DistanceTo(p) > _tol)
        {
          isLine = false;
          break;
        }
      }
      if (isLine)
      {
        return new Polyline() { line.PointAt(tMin), line.PointAt(tMax) };
      }

      // Cull points
      var culledPoints = Point3d.SortAndCullPointList(_points, _tol);
      if (culledPoints == null || culledPoints.Length == 0)
        return null;
      return new Polyline(culledPoints);
    }
    return null;
  }

  internal static Point3d FindInteriorPoint(Polyline _pl, double _tol)
  {
    Plane p0 = FitPolylinePlane(_pl, _tol);

    if (!p0.IsValid)
    {
      return Point3d.Unset;
    }

    // A fitted plane near the world origin whose normal lies within π/1800 (0.1 degree) of world
    // Z, in either direction, is replaced by WorldXY.
    double zVal = Math.Abs(p0.OriginZ);
    if (zVal < _tol)
    {
      if (p0.ZAxis.IsParallelTo(Vector3d.ZAxis, Math.PI / 1800) != 0)
      {
        p0 = Plane.WorldXY;
      }
    }

    Polyline _localOutline = new Polyline(_pl);
    // Expresses the outline in p0's frame so it lies near the local XY plane; the returned point
    // is mapped back with the inverse basis change.
    _localOutline.Transform(Transform.ChangeBasis(Plane.WorldXY, p0));

    BoundingBox _bBox = new PolylineCurve(_localOutline).GetBoundingBox(true);

    Point3d _climbTarget = _bBox.Center;

    // Fractions along the line from an edge midpoint to the box centre; 1.0 is the centre itself
    // and smaller values lie closer to the edge.
    List<double> _parameters = new List<double>() { 1.0, 0.5, 0.25, 0.1, 0.05 };

    List<Line> segs = new List<Line>(_localOutline.Count);
    for (int i = 1; i < _localOutline.Count; i++)
    {
      segs.Add(new Line(_localOutline[i - 1], _localOutline[i]));
    }

    for (int i = 1; i < _localOutline.Count; i++)
    {
      Point3d midPoint = (_localOutline[i - 1] + _localOutline[i]) / 2.0;
      Line pToBox = new Line(midPoint, _climbTarget);
      // The box bounds the outline, so each segment midpoint lies inside it and this is the
      // midpoint itself.
      Point3d closestToBox = _bBox.ClosestPoint(midPoint);

      for (int iTry = 0; iTry < _parameters.Count; iTry++)
      {
        Point3d testPoint = pToBox.PointAt(_parameters[iTry]);
        Line testRay = new Line(closestToBox, testPoint);
        zVal = _bBox.Diagonal.Length;
        // Extending the start by the box diagonal moves it outside the outline, while the end
        // stays at testPoint.
        testRay.Extend(zVal, 0.0);
        int nInt = 0;

        for (int iSeg = 0; iSeg < segs.Count; iSeg++)
        {
          Line _seg = segs[iSeg];
          if (Intersection.LineLine(testRay, _seg, out double rayParam, out double segParam, _tol, true))
          {
            // Crossings within _tol of testPoint are not counted, so an edge that the test point
            // sits on adds nothing to the count.
            if (_seg.PointAt(segParam).DistanceTo(testRay.To) > _tol)
            {
              nInt++;
            }
          }
        }
        // An odd number of crossings from outside means testPoint lies inside the outline.
        if (nInt % 2 == 1)
        {
          testPoint.Transform(Transform.ChangeBasis(p0, Plane.WorldXY));
          return testPoint;
        }
      }
    }

    // When no test point passes, the box centre is returned in world coordinates.
    _climbTarget.Transform(Transform.ChangeBasis(p0, Plane.WorldXY));
    return _climbTarget;
  }
}
