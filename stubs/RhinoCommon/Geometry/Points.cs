// Stand-in for RhinoCommon (Rhino's API): points and vectors, with real math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public struct Point3d : IEquatable<Point3d>
  {
    public double X, Y, Z;
    public Point3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Point3d(Point3d p) { X = p.X; Y = p.Y; Z = p.Z; }
    public Point3d(Point3f p) { X = p.X; Y = p.Y; Z = p.Z; }
    public static Point3d Origin => new Point3d(0, 0, 0);
    public static Point3d Unset => new Point3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
    /// <summary>
    /// Any index other than 0 or 1 reads and writes Z in this stub, so 3 or -1 act as Z.
    /// RhinoCommon's Point3d indexer throws IndexOutOfRangeException for any index outside 0 to 2.
    /// </summary>
    public double this[int i] { get => i == 0 ? X : i == 1 ? Y : Z; set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; } }
    public double DistanceTo(Point3d other) => Math.Sqrt(DistanceToSquared(other));
    public double DistanceToSquared(Point3d other) { double dx = X - other.X, dy = Y - other.Y, dz = Z - other.Z; return dx * dx + dy * dy + dz * dz; }
    public void Transform(Transform xform) => this = xform * this;
    public bool EpsilonEquals(Point3d other, double epsilon) => Math.Abs(X - other.X) <= epsilon && Math.Abs(Y - other.Y) <= epsilon && Math.Abs(Z - other.Z) <= epsilon;
    public static Point3d Add(Point3d a, Point3d b) => a + b;
    /// <summary>Sorts the points by X, then Y, then Z, and drops any within tolerance of the one kept before it.</summary>
    public static Point3d[] SortAndCullPointList(IEnumerable<Point3d> points, double minimumDistance)
    {
      var sorted = points.OrderBy(p => p.X).ThenBy(p => p.Y).ThenBy(p => p.Z).ToList();
      var kept = new List<Point3d>();
      foreach (var p in sorted)
        if (!kept.Any(k => k.DistanceTo(p) <= minimumDistance)) kept.Add(p);
      return kept.ToArray();
    }
    public static Point3d operator +(Point3d a, Point3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Point3d operator +(Point3d a, Vector3d b) => new Point3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3d operator -(Point3d a, Point3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Point3d operator -(Point3d a, Vector3d b) => new Point3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Point3d operator -(Point3d a) => new Point3d(-a.X, -a.Y, -a.Z);
    public static Point3d operator *(Point3d a, double d) => new Point3d(a.X * d, a.Y * d, a.Z * d);
    public static Point3d operator *(double d, Point3d a) => new Point3d(a.X * d, a.Y * d, a.Z * d);
    public static Point3d operator /(Point3d a, double d) => new Point3d(a.X / d, a.Y / d, a.Z / d);
    public static bool operator ==(Point3d a, Point3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Point3d a, Point3d b) => !(a == b);
    public static implicit operator Point3d(Point3f p) => new Point3d(p.X, p.Y, p.Z);
    public bool Equals(Point3d other) => this == other;
    public override bool Equals(object obj) => obj is Point3d p && this == p;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
    public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
  }

  public struct Vector3d : IEquatable<Vector3d>
  {
    public double X, Y, Z;
    public Vector3d(double x, double y, double z) { X = x; Y = y; Z = z; }
    public Vector3d(Point3d p) { X = p.X; Y = p.Y; Z = p.Z; }
    public Vector3d(Vector3f v) { X = v.X; Y = v.Y; Z = v.Z; }
    public static Vector3d Zero => new Vector3d(0, 0, 0);
    public static Vector3d XAxis => new Vector3d(1, 0, 0);
    public static Vector3d YAxis => new Vector3d(0, 1, 0);
    public static Vector3d ZAxis => new Vector3d(0, 0, 1);
    public static Vector3d Unset => new Vector3d(RhinoMath.UnsetValue, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    /// <summary>
    /// As with Point3d, any index other than 0 or 1 maps to Z here. RhinoCommon's Vector3d indexer
    /// throws IndexOutOfRangeException for an index outside 0 to 2.
    /// </summary>
    public double this[int i] { get => i == 0 ? X : i == 1 ? Y : Z; set { if (i == 0) X = value; else if (i == 1) Y = value; else Z = value; } }
    public bool IsValid => RhinoMath.IsValidDouble(X) && RhinoMath.IsValidDouble(Y) && RhinoMath.IsValidDouble(Z);
    public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
    public double SquareLength => X * X + Y * Y + Z * Z;
    public bool IsZero => X == 0 && Y == 0 && Z == 0;
    public bool IsTiny(double tolerance) => Math.Abs(X) <= tolerance && Math.Abs(Y) <= tolerance && Math.Abs(Z) <= tolerance;
    public bool IsTiny() => IsTiny(RhinoMath.ZeroTolerance);
    public bool Unitize()
    {
      double l = Length;
      if (!IsValid || l <= 0) return false;
      X /= l; Y /= l; Z /= l;
      return true;
    }
    public bool Reverse() { X = -X; Y = -Y; Z = -Z; return true; }
    public bool Rotate(double angleRadians, Vector3d rotationAxis)
    {
      if (!rotationAxis.Unitize()) return false;
      this = Geometry.Transform.Rotation(angleRadians, rotationAxis, Point3d.Origin) * this;
      return true;
    }
    /// <summary>A unit vector square to other: the world axis least along it, with its part along other taken off (the Z axis gives the X axis).</summary>
    public bool PerpendicularTo(Vector3d other)
    {
      var n = other; if (!n.Unitize()) { this = Zero; return false; }
      double x = Math.Abs(n.X), y = Math.Abs(n.Y), z = Math.Abs(n.Z);
      var axis = x <= y && x <= z ? XAxis : y <= z ? YAxis : ZAxis;
      this = axis - (axis * n) * n; return Unitize();
    }
    /// <summary>1 parallel, -1 antiparallel, 0 otherwise (angle tolerance in radians).</summary>
    public int IsParallelTo(Vector3d other, double angleTolerance)
    {
      if (Length <= 0 || other.Length <= 0) return 0;
      // the angle between them, measured where it stays exact for small angles
      double angle = Math.Atan2(CrossProduct(this, other).Length, Multiply(this, other));
      if (angle <= angleTolerance) return 1;
      if (Math.PI - angle <= angleTolerance) return -1;
      return 0;
    }
    public int IsParallelTo(Vector3d other) => IsParallelTo(other, RhinoMath.DefaultAngleTolerance);
    public bool IsPerpendicularTo(Vector3d other, double angleTolerance)
    {
      if (Length <= 0 || other.Length <= 0) return false;
      return Math.Abs(Math.PI / 2 - Math.Atan2(CrossProduct(this, other).Length, Multiply(this, other))) <= angleTolerance;
    }
    public bool IsPerpendicularTo(Vector3d other) => IsPerpendicularTo(other, RhinoMath.DefaultAngleTolerance);
    public bool EpsilonEquals(Vector3d other, double epsilon) => Math.Abs(X - other.X) <= epsilon && Math.Abs(Y - other.Y) <= epsilon && Math.Abs(Z - other.Z) <= epsilon;
    public static Vector3d CrossProduct(Vector3d a, Vector3d b) => new Vector3d(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
    public static double Multiply(Vector3d a, Vector3d b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    public static double VectorAngle(Vector3d a, Vector3d b)
    {
      if (!a.Unitize() || !b.Unitize()) return RhinoMath.UnsetValue;
      double d = Math.Max(-1.0, Math.Min(1.0, Multiply(a, b)));
      return Math.Acos(d);
    }
    /// <summary>The angle from a to b seen in the plane, measured counter-clockwise about its normal (0 to 2π).</summary>
    public static double VectorAngle(Vector3d a, Vector3d b, Plane plane)
    {
      var pa = new Vector3d(Multiply(a, plane.XAxis), Multiply(a, plane.YAxis), 0);
      var pb = new Vector3d(Multiply(b, plane.XAxis), Multiply(b, plane.YAxis), 0);
      if (!pa.Unitize() || !pb.Unitize()) return RhinoMath.UnsetValue;
      double angle = Math.Atan2(pb.Y, pb.X) - Math.Atan2(pa.Y, pa.X);
      if (angle < 0) angle += 2 * Math.PI;
      return angle;
    }
    public static Vector3d operator +(Vector3d a, Vector3d b) => new Vector3d(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3d operator -(Vector3d a, Vector3d b) => new Vector3d(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static Vector3d operator -(Vector3d a) => new Vector3d(-a.X, -a.Y, -a.Z);
    public static Vector3d operator *(Vector3d a, double d) => new Vector3d(a.X * d, a.Y * d, a.Z * d);
    public static Vector3d operator *(double d, Vector3d a) => new Vector3d(a.X * d, a.Y * d, a.Z * d);
    public static double operator *(Vector3d a, Vector3d b) => Multiply(a, b);
    public static Vector3d operator /(Vector3d a, double d) => new Vector3d(a.X / d, a.Y / d, a.Z / d);
    public static bool operator ==(Vector3d a, Vector3d b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
    public static bool operator !=(Vector3d a, Vector3d b) => !(a == b);
    public bool Equals(Vector3d other) => this == other;
    public override bool Equals(object obj) => obj is Vector3d v && this == v;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
    public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
  }

  public struct Point2d : IEquatable<Point2d>
  {
    public double X, Y;
    public Point2d(double x, double y) { X = x; Y = y; }
    public static Point2d Unset => new Point2d(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public double DistanceTo(Point2d other) => Math.Sqrt((X - other.X) * (X - other.X) + (Y - other.Y) * (Y - other.Y));
    public static bool operator ==(Point2d a, Point2d b) => a.X == b.X && a.Y == b.Y;
    public static bool operator !=(Point2d a, Point2d b) => !(a == b);
    public bool Equals(Point2d other) => this == other;
    public override bool Equals(object obj) => obj is Point2d p && this == p;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
    public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", X, Y);
  }

  public struct Vector2d : IEquatable<Vector2d>
  {
    public double X, Y;
    public Vector2d(double x, double y) { X = x; Y = y; }
    public double Length => Math.Sqrt(X * X + Y * Y);
    public bool Unitize() { double l = Length; if (l <= 0) return false; X /= l; Y /= l; return true; }
    public static bool operator ==(Vector2d a, Vector2d b) => a.X == b.X && a.Y == b.Y;
    public static bool operator !=(Vector2d a, Vector2d b) => !(a == b);
    public bool Equals(Vector2d other) => this == other;
    public override bool Equals(object obj) => obj is Vector2d v && this == v;
    public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
  }

  public struct Point3f
  {
    public float X, Y, Z;
    public Point3f(float x, float y, float z) { X = x; Y = y; Z = z; }
    public static explicit operator Point3f(Point3d p) => new Point3f((float)p.X, (float)p.Y, (float)p.Z);
    public double DistanceTo(Point3f other) => ((Point3d)this).DistanceTo(other);
  }

  public struct Vector3f
  {
    public float X, Y, Z;
    public Vector3f(float x, float y, float z) { X = x; Y = y; Z = z; }
  }
}
