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
    public Plane(Plane other) : this() { this = other; }
    public Plane(double a, double b, double c, double d) : this()
    {
      var n = new Vector3d(a, b, c); double l = n.Length;
      m_origin = new Point3d(-a * d / (l * l), -b * d / (l * l), -c * d / (l * l));
      this = new Plane(m_origin, n);
    }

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
    public bool Translate(Vector3d delta) { m_origin += delta; return true; }
    public bool EpsilonEquals(Plane other, double epsilon) => m_origin.EpsilonEquals(other.m_origin, epsilon) && m_x.EpsilonEquals(other.m_x, epsilon) && m_y.EpsilonEquals(other.m_y, epsilon) && m_z.EpsilonEquals(other.m_z, epsilon);
    public Plane Clone() => this;

    /// <summary>Least-squares plane through points (normal from the smallest eigenvector of the covariance).</summary>
    public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane)
    {
      var pts = points.ToList(); plane = Unset;
      if (pts.Count < 3) return PlaneFitResult.Failure;
      var c = new Point3d(pts.Average(q => q.X), pts.Average(q => q.Y), pts.Average(q => q.Z));
      double xx = 0, xy = 0, xz = 0, yy = 0, yz = 0, zz = 0;
      foreach (var p in pts) { var d = p - c; xx += d.X * d.X; xy += d.X * d.Y; xz += d.X * d.Z; yy += d.Y * d.Y; yz += d.Y * d.Z; zz += d.Z * d.Z; }
      // Newell-like choice: pick the normal of the largest determinant
      double detX = yy * zz - yz * yz, detY = xx * zz - xz * xz, detZ = xx * yy - xy * xy;
      double max = Math.Max(detX, Math.Max(detY, detZ));
      if (max <= 0) return PlaneFitResult.Failure;
      Vector3d n;
      if (max == detX) n = new Vector3d(detX, xz * yz - xy * zz, xy * yz - xz * yy);
      else if (max == detY) n = new Vector3d(xz * yz - xy * zz, detY, xy * xz - yz * xx);
      else n = new Vector3d(xy * yz - xz * yy, xy * xz - yz * xx, detZ);
      var fit = new Plane(c, n);
      plane = fit;
      bool inPlane = pts.All(q => Math.Abs(fit.DistanceTo(q)) < 1e-9);
      return inPlane ? PlaneFitResult.Success : PlaneFitResult.Inconclusive;
    }
    public static PlaneFitResult FitPlaneToPoints(IEnumerable<Point3d> points, out Plane plane, out double maximumDeviation)
    {
      var r = FitPlaneToPoints(points, out plane); var pl = plane;
      maximumDeviation = r == PlaneFitResult.Failure ? 0 : points.Max(p => Math.Abs(pl.DistanceTo(p)));
      return r;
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
