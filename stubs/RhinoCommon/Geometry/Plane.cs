// Stand-in for RhinoCommon (Rhino's API): a plane with an orthonormal frame, with real math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public struct Plane : IEquatable<Plane>
  {
    Point3d m_origin; Vector3d m_x, m_y, m_z;

    public Plane(Point3d origin, Vector3d normal) : this()
    {
      m_origin = origin; m_z = normal; m_z.Unitize();
      m_x = new Vector3d(); m_x.PerpendicularTo(m_z); m_x.Unitize();
      m_y = Vector3d.CrossProduct(m_z, m_x); m_y.Unitize();
    }
    /// <summary>X along xDirection; Y the part of yDirection perpendicular to it.</summary>
    public Plane(Point3d origin, Vector3d xDirection, Vector3d yDirection) : this()
    {
      m_origin = origin;
      m_x = xDirection; m_x.Unitize();
      m_y = yDirection - (yDirection * m_x) * m_x; m_y.Unitize();
      m_z = Vector3d.CrossProduct(m_x, m_y); m_z.Unitize();
    }
    internal Plane(Point3d origin, Vector3d x, Vector3d y, Vector3d z) : this() { m_origin = origin; m_x = x; m_y = y; m_z = z; }
    public Plane(Point3d origin, Point3d xPoint, Point3d yPoint) : this(origin, xPoint - origin, yPoint - origin) { }

    public Point3d Origin { get => m_origin; set => m_origin = value; }
    public double OriginX { get => m_origin.X; set => m_origin.X = value; }
    public double OriginY { get => m_origin.Y; set => m_origin.Y = value; }
    public double OriginZ { get => m_origin.Z; set => m_origin.Z = value; }
    public Vector3d XAxis { get => m_x; set => m_x = value; }
    public Vector3d YAxis { get => m_y; set => m_y = value; }
    public Vector3d ZAxis { get => m_z; set => m_z = value; }
    public Vector3d Normal => m_z;
    public static Plane WorldXY => new Plane(Point3d.Origin, Vector3d.XAxis, Vector3d.YAxis, Vector3d.ZAxis);
    public static Plane WorldYZ => new Plane(Point3d.Origin, Vector3d.YAxis, Vector3d.ZAxis, Vector3d.XAxis);
    public static Plane WorldZX => new Plane(Point3d.Origin, Vector3d.ZAxis, Vector3d.XAxis, Vector3d.YAxis);
    public static Plane Unset => new Plane(Point3d.Unset, Vector3d.Unset, Vector3d.Unset, Vector3d.Unset);
    public bool IsValid => m_origin.IsValid && m_x.IsValid && m_y.IsValid && m_z.IsValid
      && Math.Abs(m_x.Length - 1) < 1e-6 && Math.Abs(m_y.Length - 1) < 1e-6 && Math.Abs(m_z.Length - 1) < 1e-6
      && Math.Abs(m_x * m_y) < 1e-6 && Math.Abs(m_y * m_z) < 1e-6 && Math.Abs(m_z * m_x) < 1e-6;

    public Point3d PointAt(double u, double v) => m_origin + u * m_x + v * m_y;
    public Point3d PointAt(double u, double v, double w) => m_origin + u * m_x + v * m_y + w * m_z;
    public bool ClosestParameter(Point3d testPoint, out double s, out double t)
    {
      var d = testPoint - m_origin; s = d * m_x; t = d * m_y; return true;
    }
    public Point3d ClosestPoint(Point3d testPoint) { ClosestParameter(testPoint, out double s, out double t); return PointAt(s, t); }
    public double DistanceTo(Point3d testPoint) => (testPoint - m_origin) * m_z;
    public bool RemapToPlaneSpace(Point3d ptSample, out Point3d ptPlane)
    {
      var d = ptSample - m_origin; ptPlane = new Point3d(d * m_x, d * m_y, d * m_z); return true;
    }
    public bool Transform(Transform xform)
    {
      var o = xform * m_origin;
      var x = xform * (m_origin + m_x) - o;
      var y = xform * (m_origin + m_y) - o;
      var p = new Plane(o, x, y);
      if (!p.IsValid) return false;
      this = p; return true;
    }
    public void Flip() { var t = m_x; m_x = m_y; m_y = t; m_z = -m_z; }
    public bool Rotate(double angle, Vector3d axis) => Rotate(angle, axis, m_origin);
    public bool Rotate(double angle, Vector3d axis, Point3d centerOfRotation) => Transform(Geometry.Transform.Rotation(angle, axis, centerOfRotation));
    public bool EpsilonEquals(Plane other, double epsilon) => m_origin.EpsilonEquals(other.m_origin, epsilon) && m_x.EpsilonEquals(other.m_x, epsilon) && m_y.EpsilonEquals(other.m_y, epsilon) && m_z.EpsilonEquals(other.m_z, epsilon);

    /// <summary>
    /// The least-squares plane through the points: origin at their centroid, normal along the covariance's
    /// smallest eigenvector (turned to agree with the points' running order), X along the largest. Points on one
    /// line (or in one spot) give a plane through them that is not unique: Inconclusive.
    /// </summary>
    public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane)
    {
      var pts = points?.Where(q => q.IsValid).ToList() ?? new List<Point3d>(); plane = Unset;
      if (pts.Count == 0) return PlaneFitResult.Failure;
      var c = new Point3d(pts.Average(q => q.X), pts.Average(q => q.Y), pts.Average(q => q.Z));
      var m = new double[3, 3];
      foreach (var p in pts) { var d = p - c; for (int i = 0; i < 3; i++) for (int j = 0; j < 3; j++) m[i, j] += d[i] * d[j]; }
      SymmetricEigen(m, out var values, out var vectors);
      int[] order = { 0, 1, 2 }; Array.Sort(order, (i, j) => values[j].CompareTo(values[i]));
      var x = vectors[order[0]]; var n = vectors[order[2]];
      double scale = values[order[0]];
      if (scale <= 0) { plane = new Plane(c, Vector3d.XAxis, Vector3d.YAxis); return PlaneFitResult.Inconclusive; }
      if (values[order[1]] <= 1e-20 * scale) { plane = new Plane(c, x, Vector3d.CrossProduct(Vector3d.CrossProduct(x, n), x)); return PlaneFitResult.Inconclusive; }
      var newell = new Vector3d();
      for (int i = 0; i < pts.Count; i++) newell += Vector3d.CrossProduct(pts[i] - c, pts[(i + 1) % pts.Count] - c);
      if (newell * n < 0) n = -n;
      plane = new Plane(c, x, Vector3d.CrossProduct(n, x));
      return PlaneFitResult.Success;
    }
    /// <summary>Eigenvalues and unit eigenvectors of a symmetric 3x3 matrix (Jacobi rotations).</summary>
    static void SymmetricEigen(double[,] a, out double[] values, out Vector3d[] vectors)
    {
      var v = new double[3, 3]; for (int i = 0; i < 3; i++) v[i, i] = 1;
      for (int sweep = 0; sweep < 50; sweep++)
      {
        double off = Math.Abs(a[0, 1]) + Math.Abs(a[0, 2]) + Math.Abs(a[1, 2]);
        if (off <= 1e-30 * (Math.Abs(a[0, 0]) + Math.Abs(a[1, 1]) + Math.Abs(a[2, 2]) + 1e-300)) break;
        for (int p = 0; p < 2; p++)
          for (int q = p + 1; q < 3; q++)
          {
            if (a[p, q] == 0) continue;
            double theta = (a[q, q] - a[p, p]) / (2 * a[p, q]);
            double t = Math.Sign(theta) / (Math.Abs(theta) + Math.Sqrt(theta * theta + 1)); if (theta == 0) t = 1;
            double cs = 1 / Math.Sqrt(t * t + 1), sn = t * cs;
            for (int k = 0; k < 3; k++) { double akp = a[k, p], akq = a[k, q]; a[k, p] = cs * akp - sn * akq; a[k, q] = sn * akp + cs * akq; }
            for (int k = 0; k < 3; k++) { double apk = a[p, k], aqk = a[q, k]; a[p, k] = cs * apk - sn * aqk; a[q, k] = sn * apk + cs * aqk; }
            for (int k = 0; k < 3; k++) { double vkp = v[k, p], vkq = v[k, q]; v[k, p] = cs * vkp - sn * vkq; v[k, q] = sn * vkp + cs * vkq; }
          }
      }
      values = new[] { a[0, 0], a[1, 1], a[2, 2] };
      vectors = new Vector3d[3];
      for (int i = 0; i < 3; i++) { vectors[i] = new Vector3d(v[0, i], v[1, i], v[2, i]); vectors[i].Unitize(); }
    }

    public static bool operator ==(Plane a, Plane b) => a.m_origin == b.m_origin && a.m_x == b.m_x && a.m_y == b.m_y && a.m_z == b.m_z;
    public static bool operator !=(Plane a, Plane b) => !(a == b);
    public bool Equals(Plane other) => this == other;
    public override bool Equals(object obj) => obj is Plane p && this == p;
    public override int GetHashCode() => m_origin.GetHashCode() ^ m_z.GetHashCode();
    public override string ToString() => "Origin=" + m_origin + " XAxis=" + m_x + ", YAxis=" + m_y + ", ZAxis=" + m_z;
  }

  public enum PlaneFitResult { Success = 0, Inconclusive = 1, Failure = -1 }
}
