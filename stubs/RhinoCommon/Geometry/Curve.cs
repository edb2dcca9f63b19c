// Stand-in for RhinoCommon (Rhino's API): CommonObject, GeometryBase, Point and the Curve base class.
// Lines, polylines and arcs (and poly curves of them) do real math here, through their pieces (straight
// segments and circular arcs, each with the part of the curve's domain it covers). The kernel's heavy curve
// operations (offsets, fitting, simplifying, curve distances, fillets) are not rebuilt: they return what
// RhinoCommon returns when such an operation fails (null or false).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Runtime
{
  public abstract class CommonObject : IDisposable
  {
    public virtual bool IsValid => true;
    public void Dispose() { }
  }
}

namespace Rhino.Geometry
{
  public enum CurveEnd { None = 0, Start = 1, End = 2, Both = 3 }
  public enum CurveExtensionStyle { Line = 0, Smooth = 2 }
  public enum CurveKnotStyle { Uniform = 0, Chord = 1, ChordSquareRoot = 2, UniformPeriodic = 3, ChordSquareRootPeriodic = 5 }
  public enum CurveOffsetCornerStyle { None = 0 }
  [Flags] public enum CurveSimplifyOptions { None = 0, Merge = 32 }
  public enum Continuity { None = 0, C0_continuous = 1, C1_continuous = 2, C2_continuous = 3, G1_continuous = 4, C0_locus_continuous = 11, C1_locus_continuous = 12, G1_locus_continuous = 14 }
  public enum PointContainment { Unset = 0, Inside = 1, Outside = 2, Coincident = 3 }

  public abstract class GeometryBase : Runtime.CommonObject
  {
    public virtual bool Transform(Transform xform) => false;
    public bool Translate(Vector3d translationVector) => Transform(Geometry.Transform.Translation(translationVector));
    public bool Translate(double x, double y, double z) => Translate(new Vector3d(x, y, z));
    public bool Scale(double scaleFactor) => Transform(Geometry.Transform.Scale(Point3d.Origin, scaleFactor));
    public bool Rotate(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter) => Transform(Geometry.Transform.Rotation(angleRadians, rotationAxis, rotationCenter));
    public virtual BoundingBox GetBoundingBox(bool accurate) => BoundingBox.Empty;
    /// <summary>The box of the geometry in the plane's coordinates.</summary>
    public BoundingBox GetBoundingBox(Plane plane)
    {
      var d = Duplicate();
      if (d == null || !d.Transform(Geometry.Transform.ChangeBasis(Plane.WorldXY, plane))) return BoundingBox.Empty;
      return d.GetBoundingBox(true);
    }
    /// <summary>Whether a non-uniform transform can be applied (arcs and surfaces of revolution cannot).</summary>
    public virtual bool IsDeformable => true;
    public virtual bool MakeDeformable() => IsDeformable;
    public virtual GeometryBase Duplicate() => (GeometryBase)MemberwiseClone();
  }

  /// <summary>A point object.</summary>
  public class Point : GeometryBase
  {
    public Point(Point3d location) { Location = location; }
    public Point3d Location { get; set; }
    public override bool IsValid => Location.IsValid;
    public override bool Transform(Transform xform) { Location = xform * Location; return true; }
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(Location, Location);
  }

  public abstract class Curve : GeometryBase
  {
    /// <summary>A straight segment or a circular arc of a curve, over the part of the curve's domain it covers.</summary>
    internal sealed class Piece
    {
      public bool IsArc; public Line Line; public Arc Arc; public Interval Dom;
      public Piece(Line line, Interval dom) { Line = line; Dom = dom; }
      public Piece(Arc arc, Interval dom) { IsArc = true; Arc = arc; Dom = dom; }
      double Angle(double t) => Arc.StartAngle + Dom.NormalizedParameterAt(t) * Arc.Angle;
      public Point3d PointAt(double t) => IsArc ? Arc.PointAt(Angle(t)) : Line.PointAt(Dom.NormalizedParameterAt(t));
      public Vector3d TangentAt(double t) => IsArc ? Arc.TangentAt(Angle(t)) : Line.UnitTangent;
      public double Length => IsArc ? Arc.Length : Line.Length;
      public Point3d Start => IsArc ? Arc.StartPoint : Line.From;
      public Point3d End => IsArc ? Arc.EndPoint : Line.To;
      public Vector3d StartTangent => IsArc ? Arc.TangentAt(Arc.StartAngle) : Line.UnitTangent;
      public Vector3d EndTangent => IsArc ? Arc.TangentAt(Arc.EndAngle) : Line.UnitTangent;
      public double Curvature => IsArc ? 1.0 / Arc.Radius : 0.0;
      public double ClosestParameter(Point3d p)
      {
        double s = IsArc ? (Arc.ClosestParameter(p) - Arc.StartAngle) / Arc.Angle : Math.Max(0, Math.Min(1, Line.ClosestParameter(p)));
        return Dom.ParameterAt(s);
      }
      /// <summary>The parameter at a length measured from the piece's start.</summary>
      public double ParameterAtLength(double s) { double l = Length; return Dom.ParameterAt(l > 0 ? s / l : 0); }
      public BoundingBox BoundingBox => IsArc ? Arc.BoundingBox() : Line.BoundingBox;
      /// <summary>This piece over a part of its domain.</summary>
      public Piece Sub(double t0, double t1)
      {
        if (IsArc)
        {
          var a = Arc; a.AngleDomain = new Interval(Angle(t0), Angle(t1));
          return new Piece(a, new Interval(t0, t1));
        }
        return new Piece(new Line(PointAt(t0), PointAt(t1)), new Interval(t0, t1));
      }
      public Curve ToCurve()
      {
        Curve c = IsArc ? (Curve)new ArcCurve(Arc) : new LineCurve(Line);
        c.Domain = Dom; return c;
      }
    }

    /// <summary>The curve as straight and circular pieces; null for a curve that is neither (a general NURBS curve).</summary>
    internal virtual List<Piece> GetPieces() => null;

    internal static double ScaleTolerance(Point3d p) => 1e-10 * (1 + Math.Max(Math.Abs(p.X), Math.Max(Math.Abs(p.Y), Math.Abs(p.Z))));

    public virtual Interval Domain { get; set; }
    public virtual int Degree => 1;
    public virtual int SpanCount => GetPieces()?.Count ?? 1;
    public virtual bool IsPeriodic => false;
    public override bool IsValid { get { var p = GetPieces(); return p != null && p.Count > 0 && GetLength() > 0; } }

    Piece PieceAt(List<Piece> pieces, double t)
    {
      for (int i = 0; i < pieces.Count; i++) if (t <= pieces[i].Dom.Max) return pieces[i];
      return pieces[pieces.Count - 1];
    }
    public virtual Point3d PointAt(double t)
    {
      var p = GetPieces(); if (p == null || p.Count == 0) return Point3d.Unset;
      return PieceAt(p, t).PointAt(t);
    }
    public virtual Vector3d TangentAt(double t)
    {
      var p = GetPieces(); if (p == null || p.Count == 0) return Vector3d.Unset;
      return PieceAt(p, t).TangentAt(t);
    }
    public Point3d PointAtStart => PointAt(Domain.T0);
    public Point3d PointAtEnd => PointAt(Domain.T1);
    public Vector3d TangentAtStart => TangentAt(Domain.T0);
    public Vector3d TangentAtEnd => TangentAt(Domain.T1);

    public virtual double GetLength() { var p = GetPieces(); return p == null ? 0 : p.Sum(q => q.Length); }
    /// <summary>The length of the part of the curve over the sub-domain.</summary>
    public double GetLength(Interval subdomain)
    {
      var c = Trim(subdomain.Min, subdomain.Max);
      return c == null ? 0 : c.GetLength();
    }
    /// <summary>The parameter at a length from the start; false past either end.</summary>
    public virtual bool LengthParameter(double segmentLength, out double t)
    {
      t = RhinoMath.UnsetValue;
      var p = GetPieces(); if (p == null || p.Count == 0) return false;
      double total = GetLength();
      if (segmentLength < -RhinoMath.SqrtEpsilon * total || segmentLength > total * (1 + RhinoMath.SqrtEpsilon)) return false;
      double s = segmentLength;
      foreach (var q in p)
      {
        if (s <= q.Length || q == p[p.Count - 1]) { t = q.ParameterAtLength(Math.Min(s, q.Length)); return true; }
        s -= q.Length;
      }
      return false;
    }
    public bool NormalizedLengthParameter(double s, out double t) => LengthParameter(s * GetLength(), out t);
    public Point3d PointAtLength(double length) => LengthParameter(length, out double t) ? PointAt(t) : Point3d.Unset;
    public Point3d PointAtNormalizedLength(double length) => NormalizedLengthParameter(length, out double t) ? PointAt(t) : Point3d.Unset;

    public virtual bool ClosestPoint(Point3d testPoint, out double t)
    {
      t = RhinoMath.UnsetValue;
      var p = GetPieces(); if (p == null || p.Count == 0) return false;
      double best = double.MaxValue;
      foreach (var q in p)
      {
        double tq = q.ClosestParameter(testPoint);
        double d = q.PointAt(tq).DistanceTo(testPoint);
        if (d < best) { best = d; t = tq; }
      }
      return true;
    }
    /// <summary>As ClosestPoint, but false when the curve is further than maximumDistance (0 means no limit).</summary>
    public bool ClosestPoint(Point3d testPoint, out double t, double maximumDistance)
    {
      if (!ClosestPoint(testPoint, out t)) return false;
      if (maximumDistance > 0 && PointAt(t).DistanceTo(testPoint) > maximumDistance) { t = RhinoMath.UnsetValue; return false; }
      return true;
    }

    public virtual bool IsClosed
    {
      get
      {
        var p = GetPieces(); if (p == null || p.Count == 0) return false;
        if (p.Count < 3 && p.All(q => !q.IsArc)) return false;
        var s = PointAtStart; return s.DistanceTo(PointAtEnd) <= ScaleTolerance(s) && GetLength() > 0;
      }
    }
    public virtual bool IsLinear() => IsLinear(RhinoMath.ZeroTolerance);
    /// <summary>Every point of the curve lies within tolerance of the chord from its start to its end.</summary>
    public virtual bool IsLinear(double tolerance)
    {
      var p = GetPieces(); if (p == null || p.Count == 0) return false;
      var chord = new Line(PointAtStart, PointAtEnd);
      if (!(chord.Length > tolerance)) return false;
      foreach (var q in p)
      {
        if (!q.IsArc) { if (chord.DistanceTo(q.Start, false) > tolerance || chord.DistanceTo(q.End, false) > tolerance) return false; continue; }
        for (int i = 0; i <= 64; i++) if (chord.DistanceTo(q.PointAt(q.Dom.ParameterAt(i / 64.0)), false) > tolerance) return false;
      }
      // a linear curve does not turn back on itself
      foreach (var q in p) if (!q.IsArc && q.Line.Direction * chord.Direction < 0 && q.Line.Length > tolerance) return false;
      return true;
    }
    public bool IsPolyline() { var p = GetPieces(); return p != null && p.Count > 0 && p.All(q => !q.IsArc); }
    public bool TryGetPolyline(out Polyline polyline)
    {
      polyline = null;
      if (!IsPolyline()) return false;
      var p = GetPieces();
      polyline = new Polyline(p.Count + 1) { p[0].Start };
      foreach (var q in p) polyline.Add(q.End);
      return true;
    }
    public bool TryGetPolyline(out Polyline polyline, out double[] parameters)
    {
      parameters = null;
      if (!TryGetPolyline(out polyline)) return false;
      var p = GetPieces();
      parameters = new[] { p[0].Dom.T0 }.Concat(p.Select(q => q.Dom.T1)).ToArray();
      return true;
    }
    public bool IsArc(double tolerance) => TryGetArc(out _, tolerance);
    /// <summary>The curve as one arc: its pieces are arcs of one circle, one after the other (or, for a curve with no pieces, every sampled point lies on the arc through its start, middle and end).</summary>
    public virtual bool TryGetArc(out Arc arc, double tolerance)
    {
      arc = Arc.Unset;
      var p = GetPieces();
      double tol = Math.Max(tolerance, RhinoMath.ZeroTolerance);
      if (p == null)
      {
        var a = new Arc(PointAtStart, PointAt(Domain.Mid), PointAtEnd);
        if (!a.IsValid) { var c3 = new Circle(PointAtStart, PointAt(Domain.ParameterAt(1.0 / 3)), PointAt(Domain.ParameterAt(2.0 / 3))); if (!IsClosed || !c3.IsValid) return false; a = new Arc(c3, 2 * Math.PI); }
        for (int i = 0; i <= 32; i++) { var q = PointAt(Domain.ParameterAt(i / 32.0)); if (a.ClosestPoint(q).DistanceTo(q) > tol) return false; }
        arc = a; return true;
      }
      if (p.Count == 0 || p.Any(q => !q.IsArc)) return false;
      var first = p[0].Arc;
      double angle = 0;
      foreach (var q in p)
      {
        if (q.Arc.Center.DistanceTo(first.Center) > tol || Math.Abs(q.Arc.Radius - first.Radius) > tol || q.Arc.Normal * first.Normal < 1 - 1e-9) return false;
        angle += q.Arc.Angle;
      }
      if (angle > 2 * Math.PI + 1e-9) return false;
      arc = new Arc(first.Plane, first.Radius, 0); arc.AngleDomain = new Interval(first.StartAngle, first.StartAngle + angle);
      return true;
    }
    public bool IsCircle(double tolerance) => TryGetCircle(out _, tolerance);
    public bool TryGetCircle(out Circle circle) => TryGetCircle(out circle, RhinoMath.ZeroTolerance);
    public bool TryGetCircle(out Circle circle, double tolerance)
    {
      circle = Circle.Unset;
      if (!IsClosed || !TryGetArc(out var a, tolerance)) return false;
      circle = new Circle(a); return true;
    }

    /// <summary>Points that fix the curve's shape: the ends of straight pieces and five points on each arc.</summary>
    internal List<Point3d> ShapePoints()
    {
      var p = GetPieces();
      if (p == null) return Enumerable.Range(0, 65).Select(i => PointAt(Domain.ParameterAt(i / 64.0))).ToList();
      var pts = new List<Point3d>();
      foreach (var q in p)
      {
        pts.Add(q.Start);
        if (q.IsArc) for (int i = 1; i < 5; i++) pts.Add(q.PointAt(q.Dom.ParameterAt(i / 5.0)));
      }
      if (p.Count > 0) pts.Add(p[p.Count - 1].End);
      return pts;
    }
    public bool IsPlanar() => IsPlanar(RhinoMath.ZeroTolerance);
    public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);
    public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoMath.ZeroTolerance);
    /// <summary>
    /// The plane of a planar curve: origin at the start, X toward the point furthest from it; a closed curve runs
    /// counter-clockwise about the normal. A straight curve gets a plane through it.
    /// </summary>
    public virtual bool TryGetPlane(out Plane plane, double tolerance)
    {
      plane = Plane.Unset;
      var pts = ShapePoints();
      if (pts.Count < 2) return false;
      double tol = Math.Max(tolerance, RhinoMath.ZeroTolerance);
      var o = pts[0];
      var far = pts.OrderByDescending(q => q.DistanceToSquared(o)).First();
      var x = far - o;
      if (x.Length <= tol) return false;
      var axis = new Line(o, far);
      var off = pts.OrderByDescending(q => axis.DistanceTo(q, false)).First();
      Vector3d n;
      if (axis.DistanceTo(off, false) <= tol) { n = new Vector3d(); n.PerpendicularTo(x); }
      else
      {
        n = Vector3d.CrossProduct(x, off - o);
        if (IsClosed)
        {
          var newell = new Vector3d();
          for (int i = 0; i + 1 < pts.Count; i++) newell += Vector3d.CrossProduct(new Vector3d(pts[i]), new Vector3d(pts[i + 1]));
          if (newell * n < 0) n = -n;
        }
      }
      var pl = new Plane(o, x, Vector3d.CrossProduct(n, x));
      if (pts.Any(q => Math.Abs(pl.DistanceTo(q)) > tol)) return false;
      plane = pl; return true;
    }

    /// <summary>The signed area of a closed curve seen in the plane (Green's theorem over its pieces, Gauss-Legendre per piece).</summary>
    internal bool SignedAreaAndCentroid(Plane plane, out double area, out Point3d centroid)
    {
      area = 0; centroid = Point3d.Unset;
      var p = GetPieces(); if (p == null || p.Count == 0 || !IsClosed) return false;
      double a = 0, mx = 0, my = 0;
      foreach (var q in p)
      {
        int sub = q.IsArc ? Math.Max(1, (int)Math.Ceiling(Math.Abs(q.Arc.Angle) / (Math.PI / 8))) : 1;
        for (int k = 0; k < sub; k++)
        {
          double t0 = q.Dom.ParameterAt((double)k / sub), t1 = q.Dom.ParameterAt((double)(k + 1) / sub);
          for (int g = 0; g < Gauss.X.Length; g++)
          {
            double t = 0.5 * (t0 + t1) + 0.5 * (t1 - t0) * Gauss.X[g], w = 0.5 * (t1 - t0) * Gauss.W[g];
            plane.ClosestParameter(q.PointAt(t), out double x, out double y);
            var d = q.TangentAt(t) * (q.Length / q.Dom.Length);
            double dx = d * plane.XAxis, dy = d * plane.YAxis;
            a += 0.5 * (x * dy - y * dx) * w;
            mx += 0.5 * x * x * dy * w;
            my -= 0.5 * y * y * dx * w;
          }
        }
      }
      area = a;
      if (a == 0) return false;
      centroid = plane.PointAt(mx / a, my / a);
      return true;
    }
    public PointContainment Contains(Point3d testPoint, Plane plane) => Contains(testPoint, plane, RhinoMath.ZeroTolerance);
    /// <summary>Where a point lies against a closed planar curve, seen in the plane: counts the crossings of a ray with its pieces.</summary>
    public PointContainment Contains(Point3d testPoint, Plane plane, double tolerance)
    {
      var p = GetPieces();
      if (p == null || p.Count == 0 || !IsClosed || !plane.IsValid) return PointContainment.Unset;
      plane.ClosestParameter(testPoint, out double px, out double py);
      // the ray leaves the point at an odd angle, so that it meets no vertex exactly
      double ang = 0.3183098861837907, ca = Math.Cos(ang), sa = Math.Sin(ang);
      int crossings = 0;
      foreach (var q in p)
      {
        var sp = new Point3d(px, py, 0);
        if (q.IsArc)
        {
          var a = q.Arc;
          plane.ClosestParameter(a.Center, out double cx, out double cy);
          plane.ClosestParameter(a.Center + a.Plane.XAxis, out double xx, out double xy); xx -= cx; xy -= cy;
          plane.ClosestParameter(a.Center + a.Plane.YAxis, out double yx, out double yy); yx -= cx; yy -= cy;
          double r = a.Radius;
          var onArc = q.PointAt(q.ClosestParameter(plane.PointAt(px, py)));
          plane.ClosestParameter(onArc, out double ox, out double oy);
          if (Math.Sqrt((ox - px) * (ox - px) + (oy - py) * (oy - py)) <= tolerance) return PointContainment.Coincident;
          // ray P + s(ca, sa), s > 0, against |X - C| = r
          double fx = px - cx, fy = py - cy, b = fx * ca + fy * sa, c = fx * fx + fy * fy - r * r, disc = b * b - c;
          if (disc <= 0) continue;
          foreach (double s in new[] { -b - Math.Sqrt(disc), -b + Math.Sqrt(disc) })
          {
            if (s <= 0) continue;
            double hx = fx + s * ca, hy = fy + s * sa;
            // angle of the hit in the arc's own frame
            double u = hx * xx + hy * xy, v = hx * yx + hy * yy;
            if (a.InSweep(Math.Atan2(v, u)) <= a.EndAngle) crossings++;
          }
        }
        else
        {
          plane.ClosestParameter(q.Start, out double x0, out double y0);
          plane.ClosestParameter(q.End, out double x1, out double y1);
          var seg = new Line(new Point3d(x0, y0, 0), new Point3d(x1, y1, 0));
          if (seg.DistanceTo(sp, true) <= tolerance) return PointContainment.Coincident;
          double ex = x1 - x0, ey = y1 - y0, den = ca * ey - sa * ex;
          if (den == 0) continue;
          double s = ((x0 - px) * ey - (y0 - py) * ex) / den;
          double u = ((x0 - px) * sa - (y0 - py) * ca) / den;
          if (s > 0 && u >= 0 && u < 1) crossings++;
        }
      }
      return crossings % 2 == 1 ? PointContainment.Inside : PointContainment.Outside;
    }

    public override BoundingBox GetBoundingBox(bool accurate)
    {
      var p = GetPieces(); var bb = BoundingBox.Empty;
      if (p == null) return bb;
      foreach (var q in p) bb.Union(q.BoundingBox);
      return bb;
    }

    /// <summary>Parameters that divide the curve into segmentCount parts of equal length.</summary>
    public double[] DivideByCount(int segmentCount, bool includeEnds)
    {
      if (segmentCount < 1) return null;
      double len = GetLength(); if (!(len > 0)) return null;
      var r = new List<double>();
      int first = includeEnds ? 0 : 1, last = includeEnds && !IsClosed ? segmentCount : segmentCount - 1;
      for (int i = first; i <= last; i++)
      {
        if (i == 0) r.Add(Domain.T0);
        else if (i == segmentCount) r.Add(Domain.T1);
        else if (LengthParameter(len * i / segmentCount, out double t)) r.Add(t);
      }
      return r.ToArray();
    }
    public double[] DivideByCount(int segmentCount, bool includeEnds, out Point3d[] points)
    {
      var t = DivideByCount(segmentCount, includeEnds);
      points = t?.Select(PointAt).ToArray();
      return t;
    }
    public double[] DivideByLength(double segmentLength, bool includeEnds) => DivideByLength(segmentLength, includeEnds, false);
    /// <summary>Parameters every segmentLength along the curve (from the end when reversed); includeEnds adds the start.</summary>
    public double[] DivideByLength(double segmentLength, bool includeEnds, bool reverse)
    {
      double len = GetLength();
      if (!(segmentLength > 0) || !(len > 0) || segmentLength > len) return null;
      var r = new List<double>();
      if (includeEnds) r.Add(reverse ? Domain.T1 : Domain.T0);
      for (double s = segmentLength; s <= len * (1 + 1e-12); s += segmentLength)
        if (LengthParameter(reverse ? len - s : s, out double t)) r.Add(t);
      return r.ToArray();
    }

    /// <summary>The first place after t0 (up to t1, the end excluded) where the curve's pieces meet with less than the continuity asked for.</summary>
    public bool GetNextDiscontinuity(Continuity continuityType, double t0, double t1, out double t)
    {
      t = RhinoMath.UnsetValue;
      var p = GetPieces(); if (p == null) return false;
      for (int i = 0; i + 1 < p.Count; i++)
      {
        double tj = p[i].Dom.T1;
        if (tj <= t0 || tj >= t1) continue;
        bool c0 = p[i].End.DistanceTo(p[i + 1].Start) > RhinoMath.SqrtEpsilon;
        bool c1 = c0 || p[i].EndTangent.IsParallelTo(p[i + 1].StartTangent, 1e-6) != 1;
        bool c2 = c1 || Math.Abs(p[i].Curvature - p[i + 1].Curvature) > 1e-9 || (p[i].IsArc && p[i + 1].IsArc && p[i].Arc.Center.DistanceTo(p[i + 1].Arc.Center) > RhinoMath.SqrtEpsilon);
        bool found;
        switch (continuityType)
        {
          case Continuity.C0_continuous: case Continuity.C0_locus_continuous: found = c0; break;
          case Continuity.C1_continuous: case Continuity.C1_locus_continuous: case Continuity.G1_continuous: case Continuity.G1_locus_continuous: found = c1; break;
          default: found = c2; break;
        }
        if (found) { t = tj; return true; }
      }
      return false;
    }

    /// <summary>A copy of the curve with its domain reversed in direction.</summary>
    public virtual bool Reverse() => false;
    public virtual Curve Trim(double t0, double t1) => null;
    public Curve Trim(Interval domain) => Trim(domain.T0, domain.T1);
    public virtual bool SetStartPoint(Point3d point) => false;
    public virtual bool SetEndPoint(Point3d point) => false;
    /// <summary>Moves the end onto the start when the gap is within tolerance (0: any gap).</summary>
    public virtual bool MakeClosed(double tolerance)
    {
      if (IsClosed) return true;
      double gap = PointAtStart.DistanceTo(PointAtEnd);
      if (tolerance > 0 && gap > tolerance) return false;
      return SetEndPoint(PointAtStart) && IsClosed;
    }
    public virtual bool ChangeClosedCurveSeam(double t) => false;
    public bool IsClosable(double tolerance) => IsClosable(tolerance, 0, 10);
    /// <summary>Whether moving the end onto the start would close it: the gap within tolerance, and the curve longer than minimumAbsoluteSize and than minimumRelativeSize times the gap.</summary>
    public bool IsClosable(double tolerance, double minimumAbsoluteSize, double minimumRelativeSize)
    {
      if (IsClosed) return true;
      double gap = PointAtStart.DistanceTo(PointAtEnd), len = GetLength();
      return gap <= tolerance && len > minimumAbsoluteSize && len > minimumRelativeSize * gap && !IsLinear();
    }
    /// <summary>Lengthens an end: straight ends run on along their direction; an arc end runs on around its circle (or, with the Line style, as a tangent line).</summary>
    public Curve Extend(CurveEnd side, double length, CurveExtensionStyle style)
    {
      var p = GetPieces();
      if (p == null || p.Count == 0 || side == CurveEnd.None || !(length > 0) || IsClosed) return null;
      var segs = p.Select(q => q).ToList();
      var result = new List<Piece>();
      if ((side & CurveEnd.Start) != 0)
      {
        var q = segs[0];
        if (!q.IsArc) { var l = q.Line; l.Extend(length, 0); segs[0] = new Piece(l, q.Dom); }
        else if (style == CurveExtensionStyle.Line) result.Add(new Piece(new Line(q.Start - q.StartTangent * length, q.Start), new Interval(q.Dom.T0 - length, q.Dom.T0)));
        else { var a = q.Arc; a.StartAngle -= length / a.Radius; if (a.Angle > 2 * Math.PI) return null; segs[0] = new Piece(a, q.Dom); }
      }
      if ((side & CurveEnd.End) != 0)
      {
        int k = segs.Count - 1; var q = segs[k];
        if (!q.IsArc) { var l = q.Line; l.Extend(0, length); segs[k] = new Piece(l, q.Dom); }
        else if (style != CurveExtensionStyle.Line) { var a = q.Arc; a.EndAngle += length / a.Radius; if (a.Angle > 2 * Math.PI) return null; segs[k] = new Piece(a, q.Dom); }
      }
      result.AddRange(segs);
      if ((side & CurveEnd.End) != 0 && segs[segs.Count - 1].IsArc && style == CurveExtensionStyle.Line)
      {
        var q = segs[segs.Count - 1];
        result.Add(new Piece(new Line(q.End, q.End + q.EndTangent * length), new Interval(q.Dom.T1, q.Dom.T1 + length)));
      }
      if (this is LineCurve && result.Count == 1) return result[0].ToCurve();
      if (this is ArcCurve && result.Count == 1) return result[0].ToCurve();
      if (result.All(q => !q.IsArc)) return new PolylineCurve(new[] { result[0].Start }.Concat(result.Select(q => q.End)));
      var pc = new PolyCurve();
      foreach (var q in result) pc.Append(q.ToCurve());
      return pc;
    }
    /// <summary>An extension to the nearest of the given objects is a kernel operation not rebuilt here: null.</summary>
    public Curve ExtendByLine(CurveEnd side, IEnumerable<GeometryBase> geometry) => null;
    public Curve DuplicateCurve() => (Curve)Duplicate();
    /// <summary>The curve as NURBS: lines and polylines exactly (degree 1), arcs as rational quadratics; pieces of several kinds are not merged (null).</summary>
    public virtual NurbsCurve ToNurbsCurve()
    {
      var p = GetPieces(); if (p == null || p.Count == 0) return null;
      if (p.All(q => !q.IsArc))
      {
        TryGetPolyline(out var pl, out var prm);
        return NurbsCurve.FromPoints(pl, 1, prm);
      }
      if (p.Count == 1) { var n = NurbsCurve.FromArc(p[0].Arc); n.Domain = p[0].Dom; return n; }
      return null;
    }
    /// <summary>The curve as a poly curve of its own lines and arcs (exact); a curve of other kinds is not approximated here (null).</summary>
    public PolyCurve ToArcsAndLines(double tolerance, double angleTolerance, double minimumLength, double maximumLength)
    {
      var p = GetPieces(); if (p == null || p.Count == 0) return null;
      var pc = new PolyCurve();
      foreach (var q in p) pc.Append(q.ToCurve());
      return pc;
    }
    // The kernel's approximation and distance operations: not rebuilt, they fail as RhinoCommon does.
    public Curve[] Offset(Point3d directionPoint, Vector3d normal, double distance, double tolerance, CurveOffsetCornerStyle cornerStyle) => null;
    public Curve Fit(int degree, double fitTolerance, double angleTolerance) => null;
    public Curve Simplify(CurveSimplifyOptions options, double distanceTolerance, double angleToleranceRadians) => null;
    public static bool GetDistancesBetweenCurves(Curve curveA, Curve curveB, double tolerance, out double maxDistance, out double maxDistanceParameterA, out double maxDistanceParameterB, out double minDistance, out double minDistanceParameterA, out double minDistanceParameterB)
    {
      maxDistance = maxDistanceParameterA = maxDistanceParameterB = minDistance = minDistanceParameterA = minDistanceParameterB = RhinoMath.UnsetValue;
      return false;
    }
    public static bool GetFilletPoints(Curve curve0, Curve curve1, double radius, double t0Base, double t1Base, out double t0, out double t1, out Plane filletPlane)
    {
      t0 = t1 = RhinoMath.UnsetValue; filletPlane = Plane.Unset; return false;
    }

    /// <summary>
    /// Joins curves end to start (reversing where needed, unless preserveDirection) where the ends lie within
    /// tolerance. A chain of straight curves becomes a PolylineCurve, any other chain a PolyCurve.
    /// </summary>
    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves) => JoinCurves(inputCurves, 0.0, false);
    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance) => JoinCurves(inputCurves, joinTolerance, false);
    public static Curve[] JoinCurves(IEnumerable<Curve> inputCurves, double joinTolerance, bool preserveDirection)
    {
      if (inputCurves == null) return new Curve[0];
      double tol = joinTolerance > 0 ? joinTolerance : RhinoMath.SqrtEpsilon;
      var rest = inputCurves.Where(c => c != null).Select(c => c.DuplicateCurve()).ToList();
      var result = new List<Curve>();
      while (rest.Count > 0)
      {
        var chain = new LinkedList<Curve>(); chain.AddLast(rest[0]); rest.RemoveAt(0);
        bool grown = true;
        while (grown && !(chain.Count > 1 && chain.Last.Value.PointAtEnd.DistanceTo(chain.First.Value.PointAtStart) <= tol) && !chain.First.Value.IsClosed)
        {
          grown = false;
          var end = chain.Last.Value.PointAtEnd; var start = chain.First.Value.PointAtStart;
          for (int i = 0; i < rest.Count && !grown; i++)
          {
            var c = rest[i];
            if (c.IsClosed) continue;
            if (c.PointAtStart.DistanceTo(end) <= tol) { chain.AddLast(c); grown = true; }
            else if (!preserveDirection && c.PointAtEnd.DistanceTo(end) <= tol) { c.Reverse(); chain.AddLast(c); grown = true; }
            else if (c.PointAtEnd.DistanceTo(start) <= tol) { chain.AddFirst(c); grown = true; }
            else if (!preserveDirection && c.PointAtStart.DistanceTo(start) <= tol) { c.Reverse(); chain.AddFirst(c); grown = true; }
            if (grown) rest.RemoveAt(i);
          }
        }
        if (chain.Count == 1) { result.Add(chain.First.Value); continue; }
        var pieces = chain.SelectMany(c => c.GetPieces() ?? new List<Piece>()).ToList();
        bool closed = chain.Last.Value.PointAtEnd.DistanceTo(chain.First.Value.PointAtStart) <= tol;
        if (chain.All(c => c.GetPieces() != null) && pieces.All(q => !q.IsArc))
        {
          var pts = new List<Point3d> { pieces[0].Start };
          foreach (var q in pieces) pts.Add(q.End);
          if (closed) pts[pts.Count - 1] = pts[0];
          result.Add(new PolylineCurve(pts));
          continue;
        }
        var pc = new PolyCurve();
        foreach (var c in chain) pc.Append(c);
        if (closed) pc.MakeClosed(tol);
        result.Add(pc);
      }
      return result.ToArray();
    }

    public static Curve CreateControlPointCurve(IEnumerable<Point3d> points) => CreateControlPointCurve(points, 3);
    /// <summary>A clamped B-spline with the points as control points (degree lowered to fit the count).</summary>
    public static Curve CreateControlPointCurve(IEnumerable<Point3d> points, int degree)
    {
      var pts = points?.ToList(); if (pts == null || pts.Count < 2 || degree < 1) return null;
      int d = Math.Min(degree, pts.Count - 1);
      if (d == 1) return new PolylineCurve(pts);
      return NurbsCurve.FromPoints(pts, d, null);
    }
    public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree) => CreateInterpolatedCurve(points, degree, CurveKnotStyle.Uniform);
    public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots) => CreateInterpolatedCurve(points, degree, knots, Vector3d.Unset, Vector3d.Unset);
    /// <summary>A clamped B-spline through the points (global interpolation), with optional end tangents.</summary>
    public static Curve CreateInterpolatedCurve(IEnumerable<Point3d> points, int degree, CurveKnotStyle knots, Vector3d startTangent, Vector3d endTangent)
      => NurbsCurve.Interpolate(points?.ToList(), degree, knots, startTangent, endTangent);
  }

  /// <summary>Gauss-Legendre nodes and weights (10 points) on [-1, 1].</summary>
  internal static class Gauss
  {
    public static readonly double[] X = { -0.9739065285171717, -0.8650633666889845, -0.6794095682990244, -0.4333953941292472, -0.1488743389816312, 0.1488743389816312, 0.4333953941292472, 0.6794095682990244, 0.8650633666889845, 0.9739065285171717 };
    public static readonly double[] W = { 0.0666713443086881, 0.1494513491505806, 0.2190863625159820, 0.2692667193099963, 0.2955242247147529, 0.2955242247147529, 0.2692667193099963, 0.2190863625159820, 0.1494513491505806, 0.0666713443086881 };
  }
}
