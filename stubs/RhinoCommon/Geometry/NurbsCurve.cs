// Stand-in for RhinoCommon (Rhino's API): NurbsCurve with its control point and knot lists. Real math for what
// is simple: evaluation (de Boor in homogeneous coordinates), length (Gauss-Legendre), closest point, trimming
// (knot insertion), reversing, transforming, curves through or on points. Knots follow Rhino's count:
// control points + degree - 1 (the outermost knot at each end of the full vector is left out).
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  public struct ControlPoint
  {
    public ControlPoint(Point3d location, double weight) { Location = location; Weight = weight; }
    public Point3d Location { get; set; }
    public double Weight { get; set; }
  }

  public class NurbsCurve : Curve
  {
    internal int m_degree;
    internal List<Point3d> m_cv;   // euclidean locations
    internal List<double> m_w;     // weights
    internal List<double> m_knots; // Rhino's knot list

    public NurbsCurve(int degree, int pointCount)
    {
      m_degree = degree; m_cv = Enumerable.Repeat(Point3d.Origin, pointCount).ToList(); m_w = Enumerable.Repeat(1.0, pointCount).ToList();
      m_knots = Enumerable.Range(0, Math.Max(0, pointCount + degree - 1)).Select(i => (double)Math.Max(0, Math.Min(i - degree + 1, pointCount - degree))).ToList();
    }
    internal NurbsCurve(int degree, List<Point3d> cv, List<double> w, List<double> knots) { m_degree = degree; m_cv = cv; m_w = w; m_knots = knots; }
    public NurbsCurve(NurbsCurve other) : this(other.m_degree, other.m_cv.ToList(), other.m_w.ToList(), other.m_knots.ToList()) { }

    public override int Degree => m_degree;
    public NurbsCurvePointList Points => new NurbsCurvePointList(this);
    public NurbsCurveKnotList Knots => new NurbsCurveKnotList(this);
    public override GeometryBase Duplicate() => new NurbsCurve(this);
    public override int SpanCount => Spans().Count();
    public override bool IsValid => m_degree >= 1 && m_cv.Count > m_degree && m_knots.Count == m_cv.Count + m_degree - 1 && Domain.IsIncreasing && m_w.All(w => w > 0);
    public override Interval Domain
    {
      get => m_knots.Count == 0 ? Interval.Unset : new Interval(m_knots[m_degree - 1], m_knots[m_cv.Count - 1]);
      set { var d = Domain; for (int i = 0; i < m_knots.Count; i++) m_knots[i] = value.ParameterAt(d.NormalizedParameterAt(m_knots[i])); }
    }
    /// <summary>Periodic: closed with its ends not clamped (the first knots do not repeat degree times).</summary>
    public override bool IsPeriodic => m_degree > 1 && m_knots.Count > m_degree && m_knots[0] != m_knots[m_degree - 1] && IsClosed;
    public override bool IsClosed { get { var s = PointAtStart; return m_cv.Count > m_degree + 1 && s.DistanceTo(PointAtEnd) <= ScaleTolerance(s); } }

    /// <summary>Degree-1 curves whose weights are all equal are straight pieces between their control points.</summary>
    internal override List<Piece> GetPieces()
    {
      if (m_degree != 1 || m_w.Any(w => w != m_w[0])) return null;
      var r = new List<Piece>();
      for (int i = 0; i + 1 < m_cv.Count; i++) if (m_knots[i + 1] > m_knots[i]) r.Add(new Piece(new Line(m_cv[i], m_cv[i + 1]), new Interval(m_knots[i], m_knots[i + 1])));
      return r;
    }

    double[] FullKnots()
    {
      var u = new double[m_knots.Count + 2];
      u[0] = m_knots[0]; for (int i = 0; i < m_knots.Count; i++) u[i + 1] = m_knots[i]; u[u.Length - 1] = m_knots[m_knots.Count - 1];
      return u;
    }
    double[][] Homogeneous() => m_cv.Select((p, i) => new[] { p.X * m_w[i], p.Y * m_w[i], p.Z * m_w[i], m_w[i] }).ToArray();
    static double[] DeBoor(double[][] p, double[] u, int deg, double t)
    {
      int n = p.Length;
      int k = deg;
      while (k < n - 1 && t >= u[k + 1]) k++;
      var d = new double[deg + 1][];
      for (int j = 0; j <= deg; j++) d[j] = (double[])p[j + k - deg].Clone();
      for (int r = 1; r <= deg; r++)
        for (int j = deg; j >= r; j--)
        {
          double den = u[j + 1 + k - r] - u[j + k - deg];
          double a = den == 0 ? 0 : (t - u[j + k - deg]) / den;
          for (int c = 0; c < 4; c++) d[j][c] = (1 - a) * d[j - 1][c] + a * d[j][c];
        }
      return d[deg];
    }
    /// <summary>Point and first derivative at t.</summary>
    void Evaluate(double t, out Point3d point, out Vector3d derivative)
    {
      var u = FullKnots(); var p = Homogeneous();
      var a = DeBoor(p, u, m_degree, t);
      point = new Point3d(a[0] / a[3], a[1] / a[3], a[2] / a[3]);
      var q = new double[p.Length - 1][];
      for (int i = 0; i + 1 < p.Length; i++)
      {
        double den = u[i + m_degree + 1] - u[i + 1];
        q[i] = new double[4];
        for (int c = 0; c < 4; c++) q[i][c] = den == 0 ? 0 : m_degree * (p[i + 1][c] - p[i][c]) / den;
      }
      var da = DeBoor(q, u.Skip(1).Take(u.Length - 2).ToArray(), m_degree - 1, t);
      derivative = new Vector3d((da[0] - da[3] * point.X) / a[3], (da[1] - da[3] * point.Y) / a[3], (da[2] - da[3] * point.Z) / a[3]);
    }
    public override Point3d PointAt(double t) { if (!IsValid) return Point3d.Unset; Evaluate(t, out var p, out _); return p; }
    public override Vector3d TangentAt(double t) { if (!IsValid) return Vector3d.Unset; Evaluate(t, out _, out var d); d.Unitize(); return d; }
    internal Vector3d DerivativeAt(double t) { Evaluate(t, out _, out var d); return d; }

    IEnumerable<Interval> Spans()
    {
      for (int i = m_degree - 1; i + 1 < m_cv.Count; i++) if (m_knots[i + 1] > m_knots[i]) yield return new Interval(m_knots[i], m_knots[i + 1]);
    }
    double LengthOver(double a, double b)
    {
      double l = 0; const int sub = 4;
      for (int k = 0; k < sub; k++)
      {
        double t0 = a + (b - a) * k / sub, t1 = a + (b - a) * (k + 1) / sub;
        for (int g = 0; g < Gauss.X.Length; g++) l += 0.5 * (t1 - t0) * Gauss.W[g] * DerivativeAt(0.5 * (t0 + t1) + 0.5 * (t1 - t0) * Gauss.X[g]).Length;
      }
      return l;
    }
    public override double GetLength() => IsValid ? Spans().Sum(s => LengthOver(s.T0, s.T1)) : 0;
    public override bool LengthParameter(double segmentLength, out double t)
    {
      t = RhinoMath.UnsetValue;
      if (!IsValid) return false;
      double total = GetLength();
      if (segmentLength < 0 || segmentLength > total * (1 + 1e-9)) return false;
      double s = segmentLength;
      foreach (var sp in Spans())
      {
        double l = LengthOver(sp.T0, sp.T1);
        if (s > l) { s -= l; continue; }
        double lo = sp.T0, hi = sp.T1;
        for (int i = 0; i < 60; i++) { double mid = 0.5 * (lo + hi); if (LengthOver(sp.T0, mid) < s) lo = mid; else hi = mid; }
        t = 0.5 * (lo + hi); return true;
      }
      t = Domain.T1; return true;
    }
    /// <summary>Samples each span, then refines the best sample by Newton steps on the distance.</summary>
    public override bool ClosestPoint(Point3d testPoint, out double t)
    {
      t = RhinoMath.UnsetValue;
      if (!IsValid) return false;
      double best = double.MaxValue; var dom = Domain;
      foreach (var sp in Spans())
        for (int i = 0; i <= 16 * m_degree; i++)
        {
          double ti = sp.ParameterAt(i / (16.0 * m_degree));
          double d = PointAt(ti).DistanceToSquared(testPoint);
          if (d < best) { best = d; t = ti; }
        }
      for (int it = 0; it < 50; it++)
      {
        Evaluate(t, out var p, out var d1);
        double den = d1.SquareLength; if (den <= 0) break;
        double step = (d1 * (p - testPoint)) / den;
        double tn = Math.Max(dom.Min, Math.Min(dom.Max, t - step));
        if (PointAt(tn).DistanceToSquared(testPoint) > p.DistanceToSquared(testPoint)) break;
        if (Math.Abs(tn - t) <= 1e-15 * (1 + Math.Abs(t))) { t = tn; break; }
        t = tn;
      }
      return true;
    }
    /// <summary>
    /// The accurate argument is ignored in this stub, so the box always spans the control points.
    /// That box holds the curve but can be larger than it. RhinoCommon with accurate set to true
    /// gives a tight box around the curve itself.
    /// </summary>
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(m_cv);
    public override bool Transform(Transform xform) { for (int i = 0; i < m_cv.Count; i++) m_cv[i] = xform * m_cv[i]; return true; }
    public override bool Reverse()
    {
      double a = m_knots[0], b = m_knots[m_knots.Count - 1];
      m_cv.Reverse(); m_w.Reverse(); m_knots = m_knots.Select(k => a + b - k).Reverse().ToList();
      return true;
    }
    public override bool SetStartPoint(Point3d point) { if (m_knots[0] != m_knots[m_degree - 1]) return false; m_cv[0] = point; return true; }
    public override bool SetEndPoint(Point3d point) { int n = m_knots.Count; if (m_knots[n - 1] != m_knots[n - m_degree]) return false; m_cv[m_cv.Count - 1] = point; return true; }

    /// <summary>Inserts knot t into full knot vector u and homogeneous points p (one insertion).</summary>
    static void InsertKnot(ref double[] u, ref double[][] p, int deg, double t)
    {
      int n = p.Length, k = deg;
      while (k < n - 1 && t >= u[k + 1]) k++;
      var q = new double[n + 1][];
      for (int i = 0; i <= n; i++)
      {
        if (i <= k - deg) q[i] = p[i];
        else if (i > k) q[i] = p[i - 1];
        else
        {
          double den = u[i + deg] - u[i], a = den == 0 ? 0 : (t - u[i]) / den;
          q[i] = new double[4]; for (int c = 0; c < 4; c++) q[i][c] = (1 - a) * p[i - 1][c] + a * p[i][c];
        }
      }
      var nu = new List<double>(u); nu.Insert(k + 1, t);
      u = nu.ToArray(); p = q;
    }
    /// <summary>The part of the curve between two parameters (knots inserted up to full multiplicity at both).</summary>
    public override Curve Trim(double t0, double t1)
    {
      if (!IsValid) return null;
      var dom = Domain;
      if (t0 >= t1 && IsClosed)
      {
        var a = Trim(t0, dom.T1); var b = Trim(dom.T0, t1);
        if (a == null) return b; if (b == null) return a;
        b.Domain = new Interval(b.Domain.T0 + dom.Length, b.Domain.T1 + dom.Length);
        var pc = new PolyCurve(); pc.Append(a); pc.Append(b); return pc;
      }
      t0 = Math.Max(t0, dom.Min); t1 = Math.Min(t1, dom.Max);
      if (!(t1 - t0 > RhinoMath.ZeroTolerance)) return null;
      var u = FullKnots(); var p = Homogeneous(); int deg = m_degree;
      foreach (var t in new[] { t0, t1 })
        while (u.Count(x => x == t) < deg) InsertKnot(ref u, ref p, deg, t);
      int i0 = Array.LastIndexOf(u, t0) - deg, i1 = Array.IndexOf(u, t1) - 1;
      if (i0 < 0 || i1 >= p.Length || i1 - i0 < deg) return null;
      var cv = new List<Point3d>(); var w = new List<double>();
      for (int i = i0; i <= i1; i++) { w.Add(p[i][3]); cv.Add(new Point3d(p[i][0] / p[i][3], p[i][1] / p[i][3], p[i][2] / p[i][3])); }
      var knots = Enumerable.Repeat(t0, deg).Concat(u.Where(x => x > t0 && x < t1)).Concat(Enumerable.Repeat(t1, deg)).ToList();
      if (knots.Count != cv.Count + deg - 1) return null;
      return new NurbsCurve(deg, cv, w, knots);
    }

    /// <summary>A clamped curve on the points: degree 1 with the given parameters as knots, else uniform knots.</summary>
    internal static NurbsCurve FromPoints(IList<Point3d> points, int degree, IList<double> parameters)
    {
      int n = points.Count, d = Math.Min(degree, n - 1);
      List<double> knots;
      if (d == 1 && parameters != null) knots = parameters.ToList();
      else knots = Enumerable.Repeat(0.0, d).Concat(Enumerable.Range(1, n - d - 1).Select(i => (double)i)).Concat(Enumerable.Repeat((double)(n - d), d)).ToList();
      return new NurbsCurve(d, points.ToList(), Enumerable.Repeat(1.0, n).ToList(), knots);
    }
    /// <summary>An arc as an exact rational quadratic curve: one span per quarter turn or less; domain 0 to its length.</summary>
    internal static NurbsCurve FromArc(Arc arc)
    {
      int spans = Math.Max(1, (int)Math.Ceiling(Math.Abs(arc.Angle) / (Math.PI / 2) - 1e-9));
      double da = arc.Angle / spans, w = Math.Cos(da / 2), len = arc.Length;
      var cv = new List<Point3d>(); var wt = new List<double>(); var knots = new List<double>();
      for (int i = 0; i < spans; i++)
      {
        double a0 = arc.StartAngle + i * da;
        if (i == 0) { cv.Add(arc.PointAt(a0)); wt.Add(1); }
        var mid = arc.Center + (arc.Radius / w) * (Math.Cos(a0 + da / 2) * arc.Plane.XAxis + Math.Sin(a0 + da / 2) * arc.Plane.YAxis);
        cv.Add(mid); wt.Add(w);
        cv.Add(arc.PointAt(a0 + da)); wt.Add(1);
      }
      for (int i = 0; i <= spans; i++) { knots.Add(len * i / spans); knots.Add(len * i / spans); }
      return new NurbsCurve(2, cv, wt, knots);
    }
    /// <summary>Global interpolation: a clamped curve of the degree through the points, with end tangents when given.</summary>
    internal static Curve Interpolate(List<Point3d> pts, int degree, CurveKnotStyle style, Vector3d startTangent, Vector3d endTangent)
    {
      if (pts == null || pts.Count < 2 || degree < 1) return null;
      int n = pts.Count;
      var prm = new double[n];
      for (int i = 1; i < n; i++)
      {
        double d = pts[i].DistanceTo(pts[i - 1]);
        prm[i] = prm[i - 1] + (style == CurveKnotStyle.Uniform || style == CurveKnotStyle.UniformPeriodic ? 1 : style == CurveKnotStyle.ChordSquareRoot || style == CurveKnotStyle.ChordSquareRootPeriodic ? Math.Sqrt(d) : d);
      }
      if (!(prm[n - 1] > 0)) return null;
      bool tangents = startTangent.IsValid && endTangent.IsValid && !startTangent.IsZero && !endTangent.IsZero;
      int deg = Math.Min(degree, tangents ? n + 1 : n - 1);
      if (deg == 1) return new PolylineCurve(pts, prm);
      int m = tangents ? n + 2 : n; // control points
      // full knot vector by averaging the parameters
      var u = new double[m + deg + 1];
      for (int i = 0; i <= deg; i++) { u[i] = prm[0]; u[m + i] = prm[n - 1]; }
      for (int j = 1; j < m - deg; j++)
      {
        double s = 0;
        if (tangents) { for (int i = j - 1; i <= j + deg - 2; i++) s += prm[Math.Max(0, Math.Min(n - 1, i))]; }
        else for (int i = j; i <= j + deg - 1; i++) s += prm[i];
        u[j + deg] = s / deg;
      }
      var A = new double[m, m]; var rhs = new double[m, 3];
      var rows = new List<(double t, int kind, Vector3d v)>();
      for (int k = 0; k < n; k++)
      {
        rows.Add((prm[k], 0, new Vector3d(pts[k])));
        if (tangents && k == 0) { var t0 = startTangent; t0.Unitize(); rows.Add((prm[0], 1, t0 * prm[n - 1])); }
        if (tangents && k == n - 2) { var t1 = endTangent; t1.Unitize(); rows.Add((prm[n - 1], 2, t1 * prm[n - 1])); }
      }
      for (int r = 0; r < m; r++)
      {
        var (t, kind, v) = rows[r];
        if (kind == 0) { var b = Basis(u, deg, m, t); for (int c = 0; c < m; c++) A[r, c] = b[c]; }
        else if (kind == 1) { double f = deg / (u[deg + 1] - u[1]); A[r, 0] = -f; A[r, 1] = f; }
        else { double f = deg / (u[m + deg - 1] - u[m - 1]); A[r, m - 2] = -f; A[r, m - 1] = f; }
        rhs[r, 0] = v.X; rhs[r, 1] = v.Y; rhs[r, 2] = v.Z;
      }
      if (!Solve(A, rhs, m)) return null;
      var cv = Enumerable.Range(0, m).Select(i => new Point3d(rhs[i, 0], rhs[i, 1], rhs[i, 2])).ToList();
      return new NurbsCurve(deg, cv, Enumerable.Repeat(1.0, m).ToList(), u.Skip(1).Take(u.Length - 2).ToList());
    }
    /// <summary>The values of all m basis functions of the degree at t (Cox-de Boor).</summary>
    static double[] Basis(double[] u, int deg, int m, double t)
    {
      var n = new double[u.Length - 1];
      int span = deg; while (span < m - 1 && t >= u[span + 1]) span++;
      n[span] = 1;
      for (int p = 1; p <= deg; p++)
        for (int i = 0; i + p < u.Length - 1; i++)
        {
          double a = u[i + p] - u[i], b = u[i + p + 1] - u[i + 1];
          n[i] = (a == 0 ? 0 : (t - u[i]) / a * n[i]) + (b == 0 ? 0 : (u[i + p + 1] - t) / b * n[i + 1]);
        }
      return n.Take(m).ToArray();
    }
    /// <summary>Gaussian elimination with partial pivoting, three right-hand sides, solved in place.</summary>
    static bool Solve(double[,] a, double[,] b, int n)
    {
      for (int c = 0; c < n; c++)
      {
        int p = c; for (int r = c + 1; r < n; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
        if (Math.Abs(a[p, c]) < 1e-14) return false;
        if (p != c) { for (int j = 0; j < n; j++) { var t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t; } for (int j = 0; j < 3; j++) { var t = b[c, j]; b[c, j] = b[p, j]; b[p, j] = t; } }
        for (int r = c + 1; r < n; r++)
        {
          double f = a[r, c] / a[c, c]; if (f == 0) continue;
          for (int j = c; j < n; j++) a[r, j] -= f * a[c, j];
          for (int j = 0; j < 3; j++) b[r, j] -= f * b[c, j];
        }
      }
      for (int r = n - 1; r >= 0; r--)
        for (int j = 0; j < 3; j++)
        {
          double s = b[r, j]; for (int c = r + 1; c < n; c++) s -= a[r, c] * b[c, j];
          b[r, j] = s / a[r, r];
        }
      return true;
    }
  }
}

namespace Rhino.Geometry.Collections
{
  public class NurbsCurvePointList : IEnumerable<ControlPoint>
  {
    readonly NurbsCurve m_curve;
    internal NurbsCurvePointList(NurbsCurve curve) { m_curve = curve; }
    public int Count => m_curve.m_cv.Count;
    public ControlPoint this[int index]
    {
      get => new ControlPoint(m_curve.m_cv[index], m_curve.m_w[index]);
      set { m_curve.m_cv[index] = value.Location; m_curve.m_w[index] = value.Weight; }
    }
    public bool SetPoint(int index, Point3d point) { m_curve.m_cv[index] = point; return true; }
    public IEnumerator<ControlPoint> GetEnumerator() { for (int i = 0; i < Count; i++) yield return this[i]; }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class NurbsCurveKnotList : IEnumerable<double>
  {
    readonly NurbsCurve m_curve;
    internal NurbsCurveKnotList(NurbsCurve curve) { m_curve = curve; }
    public int Count => m_curve.m_knots.Count;
    public double this[int index] { get => m_curve.m_knots[index]; set => m_curve.m_knots[index] = value; }
    /// <summary>How many knots share the value of the knot at index.</summary>
    public int KnotMultiplicity(int index) { double k = m_curve.m_knots[index]; return m_curve.m_knots.Count(x => x == k); }
    public IEnumerator<double> GetEnumerator() => m_curve.m_knots.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
