// Stand-in for RhinoCommon (Rhino's API): LineCurve, PolylineCurve, ArcCurve and PolyCurve, with real math.
// Default domains: a line or an arc runs from 0 to its length, a polyline from 0 to its segment count
// (one per segment), a poly curve's segments follow one another (each keeps its domain length).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public class LineCurve : Curve
  {
    Line m_line; Interval m_dom;
    public LineCurve(Line line) { m_line = line; m_dom = new Interval(0, line.Length); }
    public LineCurve(Point3d from, Point3d to) : this(new Line(from, to)) { }
    public LineCurve(Line line, double t0, double t1) { m_line = line; m_dom = new Interval(t0, t1); }
    public Line Line => m_line;
    public override Interval Domain { get => m_dom; set => m_dom = value; }
    internal override List<Piece> GetPieces() => new List<Piece> { new Piece(m_line, m_dom) };
    public override bool IsValid => m_line.IsValid && m_dom.IsIncreasing;
    public override bool IsClosed => false;
    public override bool Transform(Transform xform) => m_line.Transform(xform);
    /// <summary>
    /// The line is flipped but the domain is kept, so a domain of [0, 5] is still [0, 5]
    /// afterwards; RhinoCommon's Reverse negates the domain instead, giving [-5, 0].
    /// </summary>
    public override bool Reverse() { m_line.Flip(); return true; }
    public override Curve Trim(double t0, double t1)
    {
      t0 = Math.Max(t0, m_dom.Min); t1 = Math.Min(t1, m_dom.Max);
      if (!(t1 - t0 > RhinoMath.ZeroTolerance)) return null;
      return new LineCurve(new Line(PointAt(t0), PointAt(t1)), t0, t1);
    }
    public override bool SetStartPoint(Point3d point) { m_line.From = point; return true; }
    public override bool SetEndPoint(Point3d point) { m_line.To = point; return true; }
  }

  public class PolylineCurve : Curve
  {
    List<Point3d> m_pts; List<double> m_t;
    public PolylineCurve(IEnumerable<Point3d> points) : this(points, null) { }
    public PolylineCurve(IEnumerable<Point3d> points, IEnumerable<double> parameters)
    {
      m_pts = points?.ToList() ?? new List<Point3d>();
      m_t = parameters?.ToList() ?? Enumerable.Range(0, m_pts.Count).Select(i => (double)i).ToList();
    }
    public int PointCount => m_pts.Count;
    public Point3d Point(int index) => m_pts[index];
    public Polyline ToPolyline() => new Polyline(m_pts);
    public override Interval Domain
    {
      get => m_t.Count == 0 ? new Interval(0, 0) : new Interval(m_t[0], m_t[m_t.Count - 1]);
      set { var d = Domain; for (int i = 0; i < m_t.Count; i++) m_t[i] = value.ParameterAt(d.NormalizedParameterAt(m_t[i])); }
    }
    internal override List<Piece> GetPieces()
    {
      var r = new List<Piece>();
      for (int i = 0; i + 1 < m_pts.Count; i++) r.Add(new Piece(new Line(m_pts[i], m_pts[i + 1]), new Interval(m_t[i], m_t[i + 1])));
      return r;
    }
    public override bool IsValid => m_pts.Count >= 2 && GetLength() > 0;
    public override bool IsClosed => m_pts.Count >= 4 && m_pts[0].DistanceTo(m_pts[m_pts.Count - 1]) <= ScaleTolerance(m_pts[0]);
    public override GeometryBase Duplicate() => new PolylineCurve(m_pts, m_t);
    public override bool Transform(Transform xform) { for (int i = 0; i < m_pts.Count; i++) m_pts[i] = xform * m_pts[i]; return true; }
    public override bool Reverse()
    {
      if (m_pts.Count == 0) return false;
      double a = m_t[0], b = m_t[m_t.Count - 1];
      // Each parameter t maps to a + b - t and the list is reversed, so the domain keeps its ends;
      // for parameters 0, 1, 3 this gives 0, 2, 3. RhinoCommon's Reverse negates the domain
      // instead, giving -3, -2, 0.
      m_pts.Reverse(); m_t = m_t.Select(t => a + b - t).Reverse().ToList();
      return true;
    }
    public override Curve Trim(double t0, double t1)
    {
      var d = Domain;
      if (t0 >= t1 && IsClosed)
      {
        var a = (PolylineCurve)Trim(t0, d.T1); var b = (PolylineCurve)Trim(d.T0, t1);
        if (a == null) return b; if (b == null) return a;
        var pts = a.m_pts.Concat(b.m_pts.Skip(1)); var prm = a.m_t.Concat(b.m_t.Skip(1).Select(t => t + d.Length));
        return new PolylineCurve(pts, prm);
      }
      t0 = Math.Max(t0, d.Min); t1 = Math.Min(t1, d.Max);
      if (!(t1 - t0 > RhinoMath.ZeroTolerance)) return null;
      var p = new List<Point3d> { PointAt(t0) }; var tp = new List<double> { t0 };
      for (int i = 0; i < m_pts.Count; i++) if (m_t[i] > t0 && m_t[i] < t1) { p.Add(m_pts[i]); tp.Add(m_t[i]); }
      p.Add(PointAt(t1)); tp.Add(t1);
      return new PolylineCurve(p, tp);
    }
    public override bool SetStartPoint(Point3d point) { if (m_pts.Count < 2) return false; m_pts[0] = point; return true; }
    public override bool SetEndPoint(Point3d point) { if (m_pts.Count < 2) return false; m_pts[m_pts.Count - 1] = point; return true; }
    /// <summary>Moves the start and end of a closed polyline to the point at t.</summary>
    public override bool ChangeClosedCurveSeam(double t)
    {
      if (!IsClosed || !Domain.IncludesParameter(t)) return false;
      if (t == Domain.T0 || t == Domain.T1) return true;
      var c = (PolylineCurve)Trim(t, t);
      if (c == null) return false;
      m_pts = c.m_pts; m_t = c.m_t; m_pts[m_pts.Count - 1] = m_pts[0];
      return true;
    }
  }

  public class ArcCurve : Curve
  {
    Arc m_arc; Interval m_dom;
    public ArcCurve(Arc arc) { m_arc = arc; m_dom = new Interval(0, arc.Length); }
    public ArcCurve(Arc arc, double t0, double t1) { m_arc = arc; m_dom = new Interval(t0, t1); }
    public ArcCurve(Circle circle) : this(new Arc(circle, 2 * Math.PI)) { }
    public Arc Arc => m_arc;
    public override Interval Domain { get => m_dom; set => m_dom = value; }
    public override int Degree => 2;
    internal override List<Piece> GetPieces() => new List<Piece> { new Piece(m_arc, m_dom) };
    public override bool IsValid => m_arc.IsValid && m_dom.IsIncreasing;
    public override bool IsClosed => m_arc.IsCircle;
    public override bool IsDeformable => false;
    public override bool Transform(Transform xform) => m_arc.Transform(xform);
    /// <summary>
    /// The domain is left as it was, unlike RhinoCommon, where reversing a curve negates its
    /// domain, so [0, L] becomes [-L, 0].
    /// </summary>
    public override bool Reverse() { m_arc.Reverse(); return true; }
    public override Curve Trim(double t0, double t1)
    {
      var piece = GetPieces()[0];
      if (t0 >= t1 && IsClosed)
      {
        var a = m_arc; double a0 = a.StartAngle + m_dom.NormalizedParameterAt(t0) * a.Angle, a1 = a.StartAngle + (1 + m_dom.NormalizedParameterAt(t1)) * a.Angle;
        a.AngleDomain = new Interval(a0, a1);
        return a.Angle > RhinoMath.ZeroTolerance ? new ArcCurve(a, t0, t1 + m_dom.Length) : null;
      }
      t0 = Math.Max(t0, m_dom.Min); t1 = Math.Min(t1, m_dom.Max);
      if (!(t1 - t0 > RhinoMath.ZeroTolerance)) return null;
      var sub = piece.Sub(t0, t1);
      return new ArcCurve(sub.Arc, t0, t1);
    }
    /// <summary>The arc through the new start, the old middle and the old end.</summary>
    public override bool SetStartPoint(Point3d point)
    {
      var a = new Arc(point, m_arc.MidPoint, m_arc.EndPoint); if (!a.IsValid) return false;
      m_arc = a; return true;
    }
    public override bool SetEndPoint(Point3d point)
    {
      var a = new Arc(m_arc.StartPoint, m_arc.MidPoint, point); if (!a.IsValid) return false;
      m_arc = a; return true;
    }
    public override bool ChangeClosedCurveSeam(double t)
    {
      if (!IsClosed) return false;
      double a0 = m_arc.StartAngle + m_dom.NormalizedParameterAt(t) * m_arc.Angle;
      m_arc.AngleDomain = new Interval(a0, a0 + 2 * Math.PI);
      return true;
    }
  }

  public class PolyCurve : Curve
  {
    // Each segment's own domain is its part of the poly curve's domain.
    List<Curve> m_segs = new List<Curve>();
    public PolyCurve() { }
    public int SegmentCount => m_segs.Count;
    public Curve SegmentCurve(int index) => index >= 0 && index < m_segs.Count ? m_segs[index] : null;
    public Interval SegmentDomain(int index) => index >= 0 && index < m_segs.Count ? m_segs[index].Domain : Interval.Unset;
    public int SegmentIndex(double polycurveParameter)
    {
      for (int i = 0; i < m_segs.Count; i++) if (polycurveParameter <= m_segs[i].Domain.Max) return i;
      return m_segs.Count - 1;
    }
    public bool IsNested => m_segs.Any(s => s is PolyCurve);
    public Curve[] Explode() => m_segs.Select(s => s.DuplicateCurve()).ToArray();
    public PolyCurve DuplicatePolyCurve() => (PolyCurve)Duplicate();
    public override GeometryBase Duplicate() { var p = new PolyCurve(); p.m_segs = m_segs.Select(s => s.DuplicateCurve()).ToList(); return p; }
    public override Interval Domain
    {
      get => m_segs.Count == 0 ? new Interval(0, 0) : new Interval(m_segs[0].Domain.T0, m_segs[m_segs.Count - 1].Domain.T1);
      set
      {
        var d = Domain;
        foreach (var s in m_segs) { var sd = s.Domain; s.Domain = new Interval(value.ParameterAt(d.NormalizedParameterAt(sd.T0)), value.ParameterAt(d.NormalizedParameterAt(sd.T1))); }
      }
    }
    public override int Degree => m_segs.Count == 0 ? 1 : m_segs.Max(s => s.Degree);
    internal override List<Piece> GetPieces()
    {
      var r = new List<Piece>();
      foreach (var s in m_segs) { var p = s.GetPieces(); if (p == null) return null; r.AddRange(p); }
      return r;
    }
    public override bool IsValid => m_segs.Count > 0 && m_segs.All(s => s.IsValid);
    public override bool IsDeformable => m_segs.All(s => s.IsDeformable);
    public override Point3d PointAt(double t) => m_segs.Count == 0 ? Point3d.Unset : m_segs[SegmentIndex(t)].PointAt(t);
    public override Vector3d TangentAt(double t) => m_segs.Count == 0 ? Vector3d.Unset : m_segs[SegmentIndex(t)].TangentAt(t);
    public override double GetLength() => m_segs.Sum(s => s.GetLength());
    public override bool LengthParameter(double segmentLength, out double t)
    {
      t = RhinoMath.UnsetValue;
      if (m_segs.Count == 0 || segmentLength < 0) return false;
      double s = segmentLength;
      for (int i = 0; i < m_segs.Count; i++)
      {
        double l = m_segs[i].GetLength();
        if (s <= l || i == m_segs.Count - 1) return m_segs[i].LengthParameter(Math.Min(s, l), out t);
        s -= l;
      }
      return false;
    }
    public override bool ClosestPoint(Point3d testPoint, out double t)
    {
      t = RhinoMath.UnsetValue; double best = double.MaxValue;
      foreach (var s in m_segs)
        if (s.ClosestPoint(testPoint, out double ts)) { double d = s.PointAt(ts).DistanceTo(testPoint); if (d < best) { best = d; t = ts; } }
      return best < double.MaxValue;
    }
    public override BoundingBox GetBoundingBox(bool accurate)
    {
      var bb = BoundingBox.Empty; foreach (var s in m_segs) bb.Union(s.GetBoundingBox(accurate)); return bb;
    }
    public override bool IsClosed
    {
      get
      {
        if (m_segs.Count == 0) return false;
        if (m_segs.Count == 1) return m_segs[0].IsClosed;
        if (m_segs.Count == 2 && m_segs.All(s => s.GetPieces() != null && s.GetPieces().All(q => !q.IsArc) && s.GetPieces().Count == 1)) return false;
        var p = PointAtStart; return p.DistanceTo(PointAtEnd) <= ScaleTolerance(p);
      }
    }
    public override bool Transform(Transform xform) { bool ok = true; foreach (var s in m_segs) ok &= s.Transform(xform); return ok; }
    public override bool Reverse()
    {
      var d = Domain;
      m_segs.Reverse();
      // Each reversed segment is mirrored within the poly curve's domain, so that domain keeps its
      // ends; with segments on [0, 2] and [2, 5], the reversed ones lie on [0, 3] and [3, 5].
      // RhinoCommon negates the domain instead.
      foreach (var s in m_segs) { var sd = s.Domain; s.Reverse(); s.Domain = new Interval(d.T0 + d.T1 - sd.T1, d.T0 + d.T1 - sd.T0); }
      return true;
    }
    public override Curve Trim(double t0, double t1)
    {
      var d = Domain;
      if (t0 >= t1 && IsClosed)
      {
        var a = (PolyCurve)Trim(t0, d.T1); var b = (PolyCurve)Trim(d.T0, t1);
        if (a == null) return b; if (b == null) return a;
        foreach (var s in b.m_segs) { var c = s.DuplicateCurve(); c.Domain = new Interval(s.Domain.T0 + d.Length, s.Domain.T1 + d.Length); a.m_segs.Add(c); }
        return a;
      }
      t0 = Math.Max(t0, d.Min); t1 = Math.Min(t1, d.Max);
      if (!(t1 - t0 > RhinoMath.ZeroTolerance)) return null;
      var r = new PolyCurve();
      foreach (var s in m_segs)
      {
        var sd = s.Domain;
        if (sd.T1 <= t0 || sd.T0 >= t1) continue;
        var c = (sd.T0 >= t0 && sd.T1 <= t1) ? s.DuplicateCurve() : s.Trim(Math.Max(t0, sd.T0), Math.Min(t1, sd.T1));
        if (c != null) r.m_segs.Add(c);
      }
      return r.m_segs.Count == 0 ? null : r;
    }
    public override bool SetStartPoint(Point3d point) => m_segs.Count > 0 && m_segs[0].SetStartPoint(point);
    public override bool SetEndPoint(Point3d point) => m_segs.Count > 0 && m_segs[m_segs.Count - 1].SetEndPoint(point);
    public override bool ChangeClosedCurveSeam(double t)
    {
      if (!IsClosed || !Domain.IncludesParameter(t)) return false;
      if (t == Domain.T0 || t == Domain.T1) return true;
      var c = (PolyCurve)Trim(t, t);
      if (c == null) return false;
      m_segs = c.m_segs; return true;
    }
    /// <summary>Appends a copy of the curve after the last segment; its start is moved onto the poly curve's end where they differ.</summary>
    public bool Append(Curve curve)
    {
      if (curve == null || curve == this) return false;
      var c = curve.DuplicateCurve();
      double start = 0;
      if (m_segs.Count > 0)
      {
        // Only a closed poly curve is refused here; a closed curve appended to a non-empty poly
        // curve is still added, whereas RhinoCommon's Append fails in that case.
        if (IsClosed) return false;
        var end = PointAtEnd;
        if (c.PointAtStart.DistanceTo(end) > 0) c.SetStartPoint(end);
        start = Domain.T1;
      }
      var cd = c.Domain;
      c.Domain = new Interval(start, start + Math.Abs(cd.Length));
      m_segs.Add(c);
      return true;
    }
    public bool Append(Line line) => Append(new LineCurve(line));
    public bool Append(Arc arc) => Append(new ArcCurve(arc));
    /// <summary>Replaces nested poly curves by their segments; true when there were any.</summary>
    public bool RemoveNesting()
    {
      if (!IsNested) return false;
      var flat = new List<Curve>();
      foreach (var s in m_segs)
        if (s is PolyCurve pc) { pc.RemoveNesting(); flat.AddRange(pc.m_segs); }
        else flat.Add(s);
      m_segs = flat; return true;
    }
  }
}
