// Stand-in for RhinoCommon (Rhino's API): Rhino.Geometry.Intersect. Line/line, line/plane, plane/plane,
// line/sphere and the intersections of lines, polylines and arcs (curve/curve, curve/self, curve/plane) are
// simple math and are real; a NURBS curve is cut by a plane numerically (sign changes refined by bisection).
// Brep intersections are kernel operations not rebuilt here: they fail as RhinoCommon does.
using System;
using System.Collections.Generic;
using System.Linq;
using Piece = Rhino.Geometry.Curve.Piece;

namespace Rhino.Geometry.Intersect
{
  public enum LineSphereIntersection { None = 0, Single = 1, Multiple = 2 }

  public class IntersectionEvent
  {
    public bool IsPoint => !IsOverlap;
    public bool IsOverlap { get; internal set; }
    public Point3d PointA { get; internal set; }
    public Point3d PointB { get; internal set; }
    public double ParameterA { get; internal set; }
    public double ParameterB { get; internal set; }
    public Interval OverlapA { get; internal set; }
  }

  public class CurveIntersections : IEnumerable<IntersectionEvent>
  {
    readonly List<IntersectionEvent> m;
    internal CurveIntersections(List<IntersectionEvent> events) { m = events; }
    public int Count => m.Count;
    public IntersectionEvent this[int index] => m[index];
    public IEnumerator<IntersectionEvent> GetEnumerator() => m.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public static class Intersection
  {
    /// <summary>The parameters of the closest points of two infinite lines; false when they are parallel.</summary>
    public static bool LineLine(Line lineA, Line lineB, out double a, out double b)
    {
      a = b = RhinoMath.UnsetValue;
      var u = lineA.Direction; var v = lineB.Direction; var w = lineA.From - lineB.From;
      double uu = u * u, uv = u * v, vv = v * v, uw = u * w, vw = v * w, den = uu * vv - uv * uv;
      if (uu <= 0 || vv <= 0 || den <= 1e-14 * uu * vv) return false;
      a = (uv * vw - vv * uw) / den; b = (uu * vw - uv * uw) / den;
      return true;
    }
    /// <summary>As LineLine; with finiteSegments the parameters stay on the segments, and with a tolerance above 0 the closest points must lie within it.</summary>
    public static bool LineLine(Line lineA, Line lineB, out double a, out double b, double tolerance, bool finiteSegments)
    {
      if (!LineLine(lineA, lineB, out a, out b)) return false;
      if (finiteSegments && (a < 0 || a > 1 || b < 0 || b > 1))
      {
        a = Math.Max(0, Math.Min(1, a)); b = Math.Max(0, Math.Min(1, lineB.ClosestParameter(lineA.PointAt(a))));
        b = Math.Max(0, Math.Min(1, b)); a = Math.Max(0, Math.Min(1, lineA.ClosestParameter(lineB.PointAt(b))));
      }
      return !(tolerance > 0) || lineA.PointAt(a).DistanceTo(lineB.PointAt(b)) <= tolerance;
    }
    /// <summary>The line parameter where the infinite line meets the plane; false when parallel.</summary>
    public static bool LinePlane(Line line, Plane plane, out double lineParameter)
    {
      lineParameter = RhinoMath.UnsetValue;
      double d = line.Direction * plane.ZAxis;
      if (Math.Abs(d) <= 1e-14 * line.Length) return false;
      lineParameter = ((plane.Origin - line.From) * plane.ZAxis) / d;
      return true;
    }
    public static bool PlanePlane(Plane planeA, Plane planeB, out Line intersectionLine)
    {
      intersectionLine = Line.Unset;
      var d = Vector3d.CrossProduct(planeA.ZAxis, planeB.ZAxis);
      if (d.Length <= 1e-12) return false;
      // the point of both planes nearest planeA's origin
      var inA = Vector3d.CrossProduct(d, planeA.ZAxis);
      if (!LinePlane(new Line(planeA.Origin, inA), planeB, out double t)) return false;
      var p = planeA.Origin + t * inA; d.Unitize();
      intersectionLine = new Line(p, p + d); return true;
    }
    public static LineSphereIntersection LineSphere(Line line, Sphere sphere, out Point3d intersectionPoint1, out Point3d intersectionPoint2)
    {
      intersectionPoint1 = intersectionPoint2 = Point3d.Unset;
      var d = line.Direction; var f = line.From - sphere.Center;
      double a = d * d, b = 2 * (f * d), c = f * f - sphere.Radius * sphere.Radius, disc = b * b - 4 * a * c;
      if (a <= 0) return LineSphereIntersection.None;
      if (Math.Abs(disc) <= 1e-12 * b * b) { intersectionPoint1 = intersectionPoint2 = line.PointAt(-b / (2 * a)); return LineSphereIntersection.Single; }
      if (disc < 0) { intersectionPoint1 = intersectionPoint2 = line.PointAt(-b / (2 * a)); return LineSphereIntersection.None; }
      intersectionPoint1 = line.PointAt((-b - Math.Sqrt(disc)) / (2 * a)); intersectionPoint2 = line.PointAt((-b + Math.Sqrt(disc)) / (2 * a));
      return LineSphereIntersection.Multiple;
    }

    /// <summary>Where a curve meets a plane (points, or overlaps where a piece lies in it); null when there are none.</summary>
    public static CurveIntersections CurvePlane(Curve curve, Plane plane, double tolerance)
    {
      if (curve == null || !plane.IsValid) return null;
      var events = new List<IntersectionEvent>();
      var pieces = curve.GetPieces();
      if (pieces == null)
      {
        // general curve: sign changes of the distance over dense samples, refined by bisection
        var dom = curve.Domain; int n = 64 * Math.Max(1, curve.SpanCount);
        double tp = dom.T0, fp = plane.DistanceTo(curve.PointAt(tp));
        for (int i = 1; i <= n; i++)
        {
          double t = dom.ParameterAt((double)i / n), f = plane.DistanceTo(curve.PointAt(t));
          if (Math.Abs(fp) <= tolerance && i == 1) AddPoint(events, curve.PointAt(tp), tp, tolerance);
          if (Math.Abs(f) <= tolerance || (fp < 0) != (f < 0))
          {
            double lo = tp, hi = t, flo = fp;
            for (int k = 0; k < 60 && (flo < 0) != (f < 0); k++)
            {
              double mid = 0.5 * (lo + hi), fm = plane.DistanceTo(curve.PointAt(mid));
              if ((fm < 0) == (flo < 0)) { lo = mid; flo = fm; } else hi = mid;
            }
            double tr = Math.Abs(f) <= tolerance && (fp < 0) == (f < 0) ? t : 0.5 * (lo + hi);
            AddPoint(events, curve.PointAt(tr), tr, tolerance);
          }
          tp = t; fp = f;
        }
        return events.Count == 0 ? null : new CurveIntersections(events);
      }
      foreach (var q in pieces)
      {
        if (!q.IsArc)
        {
          double d0 = plane.DistanceTo(q.Start), d1 = plane.DistanceTo(q.End);
          if (Math.Abs(d0) <= tolerance && Math.Abs(d1) <= tolerance)
          {
            events.Add(new IntersectionEvent { IsOverlap = true, PointA = q.Start, PointB = plane.ClosestPoint(q.Start), ParameterA = q.Dom.T0, OverlapA = q.Dom });
            continue;
          }
          if (Math.Abs(d0) <= tolerance) AddPoint(events, q.Start, q.Dom.T0, tolerance);
          else if (Math.Abs(d1) <= tolerance) AddPoint(events, q.End, q.Dom.T1, tolerance);
          else if ((d0 < 0) != (d1 < 0)) { double s = d0 / (d0 - d1); AddPoint(events, q.Line.PointAt(s), q.Dom.ParameterAt(s), tolerance); }
        }
        else
        {
          var a = q.Arc;
          if (Math.Abs(plane.DistanceTo(a.Center)) <= tolerance && a.Normal.IsParallelTo(plane.ZAxis, 1e-9) != 0)
          {
            events.Add(new IntersectionEvent { IsOverlap = true, PointA = q.Start, PointB = q.Start, ParameterA = q.Dom.T0, OverlapA = q.Dom });
            continue;
          }
          // distance along the arc: c + r(cos θ X + sin θ Y) against the plane: A cos θ + B sin θ + C = 0
          double A = a.Radius * (a.Plane.XAxis * plane.ZAxis), B = a.Radius * (a.Plane.YAxis * plane.ZAxis), C = plane.DistanceTo(a.Center);
          double R = Math.Sqrt(A * A + B * B);
          if (R <= 0 || Math.Abs(C) > R + tolerance) continue;
          double phi = Math.Atan2(B, A), delta = Math.Acos(Math.Max(-1, Math.Min(1, -C / R)));
          foreach (var th in new[] { phi + delta, phi - delta })
          {
            double t = a.InSweep(th);
            if (t > a.EndAngle + 1e-12) continue;
            double prm = q.Dom.ParameterAt((t - a.StartAngle) / a.Angle);
            AddPoint(events, a.PointAt(t), prm, tolerance);
          }
        }
      }
      foreach (var e in events) if (!e.IsOverlap) e.PointB = plane.ClosestPoint(e.PointA);
      return events.Count == 0 ? null : new CurveIntersections(events.OrderBy(e => e.ParameterA).ToList());
    }
    static void AddPoint(List<IntersectionEvent> events, Point3d p, double t, double tolerance)
    {
      if (events.Any(e => e.PointA.DistanceTo(p) <= Math.Max(tolerance, RhinoMath.ZeroTolerance))) return;
      events.Add(new IntersectionEvent { PointA = p, PointB = p, ParameterA = t });
    }

    /// <summary>Where two curves made of lines and arcs meet (points, and overlaps longer than overlapTolerance); null for other curves.</summary>
    public static CurveIntersections CurveCurve(Curve curveA, Curve curveB, double tolerance, double overlapTolerance)
    {
      var pa = curveA?.GetPieces(); var pb = curveB?.GetPieces();
      if (pa == null || pb == null) return null;
      var events = new List<IntersectionEvent>();
      foreach (var a in pa) foreach (var b in pb) PiecePiece(a, b, tolerance, overlapTolerance, events);
      return new CurveIntersections(Merge(events, tolerance));
    }
    /// <summary>Where a curve of lines and arcs crosses itself (pieces that do not follow one another); null for other curves.</summary>
    public static CurveIntersections CurveSelf(Curve curve, double tolerance)
    {
      var p = curve?.GetPieces(); if (p == null) return null;
      bool closed = curve.IsClosed;
      var events = new List<IntersectionEvent>();
      for (int i = 0; i < p.Count; i++)
        for (int j = i + 1; j < p.Count; j++)
        {
          var found = new List<IntersectionEvent>();
          PiecePiece(p[i], p[j], tolerance, tolerance, found);
          bool adjacent = j == i + 1 || (closed && i == 0 && j == p.Count - 1);
          // the shared end of neighbouring pieces is no crossing
          if (adjacent) found.RemoveAll(e => e.IsPoint && (e.PointA.DistanceTo(p[i].End) <= tolerance && j == i + 1 || e.PointA.DistanceTo(p[i].Start) <= tolerance && i == 0 && j == p.Count - 1));
          events.AddRange(found);
        }
      return new CurveIntersections(Merge(events, tolerance));
    }
    static List<IntersectionEvent> Merge(List<IntersectionEvent> events, double tolerance)
    {
      var r = new List<IntersectionEvent>();
      foreach (var e in events.OrderBy(e => e.ParameterA))
        if (e.IsOverlap || !r.Any(x => x.IsPoint && x.PointA.DistanceTo(e.PointA) <= Math.Max(tolerance, RhinoMath.ZeroTolerance) && x.PointB.DistanceTo(e.PointB) <= Math.Max(tolerance, RhinoMath.ZeroTolerance))) r.Add(e);
      return r;
    }

    static void PiecePiece(Piece a, Piece b, double tol, double overlapTol, List<IntersectionEvent> events)
    {
      tol = Math.Max(tol, RhinoMath.ZeroTolerance);
      // overlaps: two segments along one line, or two arcs of one circle
      if (TryOverlap(a, b, tol, overlapTol, events)) return;
      var candidates = new List<Point3d>();
      if (!a.IsArc && !b.IsArc)
      {
        if (LineLine(a.Line, b.Line, out double s, out double t, 0, true)) candidates.Add(a.Line.PointAt(s));
        else { candidates.Add(a.Start); candidates.Add(a.End); candidates.Add(b.Start); candidates.Add(b.End); }
      }
      else if (a.IsArc != b.IsArc) candidates.AddRange(LineCircle(a.IsArc ? b.Line : a.Line, a.IsArc ? a.Arc : b.Arc, tol));
      else candidates.AddRange(CircleCircle(a.Arc, b.Arc, tol));
      candidates.AddRange(new[] { a.Start, a.End, b.Start, b.End });
      foreach (var c in candidates)
      {
        double ta = a.ClosestParameter(c), tb = b.ClosestParameter(c);
        var qa = a.PointAt(ta); var qb = b.PointAt(tb);
        // refine the pair by alternating projections
        for (int k = 0; k < 8; k++) { tb = b.ClosestParameter(qa); qb = b.PointAt(tb); ta = a.ClosestParameter(qb); qa = a.PointAt(ta); }
        if (qa.DistanceTo(qb) <= tol && !events.Any(e => e.PointA.DistanceTo(qa) <= tol))
          events.Add(new IntersectionEvent { PointA = qa, PointB = qb, ParameterA = ta, ParameterB = tb });
      }
    }
    static bool TryOverlap(Piece a, Piece b, double tol, double overlapTol, List<IntersectionEvent> events)
    {
      if (a.IsArc != b.IsArc) return false;
      bool same = a.IsArc
        ? a.Arc.Center.DistanceTo(b.Arc.Center) <= tol && Math.Abs(a.Arc.Radius - b.Arc.Radius) <= tol && a.Arc.Normal.IsParallelTo(b.Arc.Normal, 1e-6) != 0
        : a.Line.DistanceTo(b.Start, false) <= tol && a.Line.DistanceTo(b.End, false) <= tol;
      if (!same) return false;
      double tb0 = a.ClosestParameter(b.Start), tb1 = a.ClosestParameter(b.End);
      // the part of a covered by b: ends of a that lie on b, and ends of b that lie on a
      var onA = new List<double>();
      if (b.PointAt(b.ClosestParameter(a.Start)).DistanceTo(a.Start) <= tol) onA.Add(a.Dom.T0);
      if (b.PointAt(b.ClosestParameter(a.End)).DistanceTo(a.End) <= tol) onA.Add(a.Dom.T1);
      if (a.PointAt(tb0).DistanceTo(b.Start) <= tol) onA.Add(tb0);
      if (a.PointAt(tb1).DistanceTo(b.End) <= tol) onA.Add(tb1);
      if (onA.Count == 0) return true;
      double lo = onA.Min(), hi = onA.Max();
      var p0 = a.PointAt(lo); var p1 = a.PointAt(hi);
      if (p0.DistanceTo(p1) <= Math.Max(overlapTol, tol))
      {
        events.Add(new IntersectionEvent { PointA = p0, PointB = b.PointAt(b.ClosestParameter(p0)), ParameterA = lo, ParameterB = b.ClosestParameter(p0) });
        return true;
      }
      double u0 = b.ClosestParameter(p0);
      events.Add(new IntersectionEvent { IsOverlap = true, PointA = p0, PointB = b.PointAt(u0), ParameterA = lo, ParameterB = u0, OverlapA = new Interval(lo, hi) });
      return true;
    }
    /// <summary>Points of a line near a circle: where it crosses the circle's plane, or (in the plane) the two roots.</summary>
    static IEnumerable<Point3d> LineCircle(Line line, Arc arc, double tol)
    {
      var plane = arc.Plane;
      if (LinePlane(line, plane, out double t) && Math.Abs(line.Direction * plane.ZAxis) > 1e-9 * line.Length)
      {
        yield return line.PointAt(t);
        yield break;
      }
      plane.ClosestParameter(line.From, out double x0, out double y0);
      plane.ClosestParameter(line.To, out double x1, out double y1);
      double dx = x1 - x0, dy = y1 - y0, a = dx * dx + dy * dy, b = 2 * (x0 * dx + y0 * dy), c = x0 * x0 + y0 * y0 - arc.Radius * arc.Radius;
      if (a <= 0) yield break;
      double disc = b * b - 4 * a * c;
      if (disc < 0) { yield return line.PointAt(-b / (2 * a)); yield break; }
      yield return line.PointAt((-b - Math.Sqrt(disc)) / (2 * a));
      yield return line.PointAt((-b + Math.Sqrt(disc)) / (2 * a));
    }
    /// <summary>Points common to two circles: in one plane the two crossings, else where each meets the other's plane.</summary>
    static IEnumerable<Point3d> CircleCircle(Arc a, Arc b, double tol)
    {
      if (a.Normal.IsParallelTo(b.Normal, 1e-9) != 0 && Math.Abs(a.Plane.DistanceTo(b.Center)) <= tol)
      {
        var d = b.Center - a.Center; d -= (d * a.Normal) * a.Normal; double l = d.Length;
        if (l <= 0) yield break;
        double x = (l * l + a.Radius * a.Radius - b.Radius * b.Radius) / (2 * l), h2 = a.Radius * a.Radius - x * x;
        var u = d / l; var v = Vector3d.CrossProduct(a.Normal, u);
        double h = h2 > 0 ? Math.Sqrt(h2) : 0;
        yield return a.Center + x * u + h * v;
        yield return a.Center + x * u - h * v;
        yield break;
      }
      if (!PlanePlane(a.Plane, b.Plane, out var line)) yield break;
      foreach (var p in LineCircle(line, a, tol)) yield return p;
      foreach (var p in LineCircle(line, b, tol)) yield return p;
    }

    /// <summary>Brep/plane sections are kernel operations not rebuilt here: false, nothing found.</summary>
    public static bool BrepPlane(Brep brep, Plane plane, double tolerance, out Curve[] intersectionCurves, out Point3d[] intersectionPoints)
    {
      intersectionCurves = null; intersectionPoints = null; return false;
    }
    /// <summary>The Breps here have no faces, so no point lands on one.</summary>
    public static Point3d[] ProjectPointsToBreps(IEnumerable<Brep> breps, IEnumerable<Point3d> points, Vector3d direction, double tolerance) => new Point3d[0];
    public static Point3d[] ProjectPointsToBrepsEx(IEnumerable<Brep> breps, IEnumerable<Point3d> points, Vector3d direction, double tolerance, out int[] indices)
    {
      indices = new int[0]; return new Point3d[0];
    }
  }
}
