// Stand-in for Karamba3D: its own geometry value types (points, vectors, planes, triangle meshes).
// No Mesh, Plane, Transform, Curve or Point here: files that import Karamba.Geometry use Rhino's under those names.
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Karamba.Geometry
{
  public struct Point3
  {
    public Point3(double x, double y, double z) { X = x; Y = y; Z = z; }
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public static Point3 Zero => new Point3(0, 0, 0);
    public static Point3 operator *(Point3 p, double f) => new Point3(p.X * f, p.Y * f, p.Z * f);
    public static Point3 operator +(Point3 p, Vector3 v) => new Point3(p.X + v.X, p.Y + v.Y, p.Z + v.Z);
    public static Vector3 operator -(Point3 a, Point3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public double DistanceTo(Point3 p) => (p - this).Length;
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
  }

  public struct Vector3
  {
    public Vector3(double x, double y, double z) { X = x; Y = y; Z = z; }
    public double X { get; }
    public double Y { get; }
    public double Z { get; }
    public static Vector3 XAxis => new Vector3(1, 0, 0);
    public static Vector3 YAxis => new Vector3(0, 1, 0);
    public static Vector3 ZAxis => new Vector3(0, 0, 1);
    public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
    /// <summary>True when every component is within tolerance of zero.</summary>
    public bool IsTiny(double tolerance) => Math.Abs(X) <= tolerance && Math.Abs(Y) <= tolerance && Math.Abs(Z) <= tolerance;
    public Vector3 Unitized() { double l = Length; return l > 0 ? this * (1 / l) : this; }
    public static Vector3 operator *(Vector3 v, double f) => new Vector3(v.X * f, v.Y * f, v.Z * f);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
    public static double operator *(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
    public static Vector3 CrossProduct(Vector3 a, Vector3 b) => new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "{0},{1},{2}", X, Y, Z);
  }

  /// <summary>A plane through Origin; XAxis is the given x direction unitized, YAxis the given y made perpendicular to it.</summary>
  public struct Plane3
  {
    public Plane3(Point3 origin, Vector3 xAxis, Vector3 yAxis)
    {
      Origin = origin;
      XAxis = xAxis.Unitized();
      YAxis = (yAxis - XAxis * (yAxis * XAxis)).Unitized();
    }
    public Point3 Origin { get; }
    public Vector3 XAxis { get; }
    public Vector3 YAxis { get; }
  }

  public struct Face3
  {
    public Face3(int a, int b, int c) { A = a; B = b; C = c; }
    public int A { get; }
    public int B { get; }
    public int C { get; }
  }

  public interface IMesh
  {
    List<Point3> Vertices { get; }
    List<Face3> Faces { get; }
  }

  /// <summary>A triangle mesh: vertex and face lists.</summary>
  public class Mesh3 : IMesh
  {
    public List<Point3> Vertices { get; } = new List<Point3>();
    public List<Face3> Faces { get; } = new List<Face3>();
    public int AddVertex(double x, double y, double z) { Vertices.Add(new Point3(x, y, z)); return Vertices.Count - 1; }
    public int AddFace(int a, int b, int c) { Faces.Add(new Face3(a, b, c)); return Faces.Count - 1; }
  }
}
