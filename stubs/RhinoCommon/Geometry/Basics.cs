// Stand-in for RhinoCommon (Rhino's API): intervals, lines, bounding boxes, boxes, spheres, circles, arcs,
// ellipses and rectangles, with real math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Rhino.Geometry
{
  public struct Interval : IEquatable<Interval>
  {
    double m_t0, m_t1;
    public Interval(double t0, double t1) { m_t0 = t0; m_t1 = t1; }
    public static Interval Unset => new Interval(RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public double T0 { get => m_t0; set => m_t0 = value; }
    public double T1 { get => m_t1; set => m_t1 = value; }
    /// <summary>
    /// Any index of 0 or below gives T0 and any other gives T1 in this stub, unlike RhinoCommon,
    /// which accepts only 0 and 1 and throws for any other index.
    /// </summary>
    public double this[int index] { get => index <= 0 ? m_t0 : m_t1; set { if (index <= 0) m_t0 = value; else m_t1 = value; } }
    public double Min => Math.Min(m_t0, m_t1);
    public double Max => Math.Max(m_t0, m_t1);
    public double Mid => 0.5 * (m_t0 + m_t1);
    public double Length => m_t1 - m_t0;
    public bool IsValid => RhinoMath.IsValidDouble(m_t0) && RhinoMath.IsValidDouble(m_t1);
    public bool IsIncreasing => IsValid && m_t0 < m_t1;
    /// <summary>The parameter at a normalized position (0 = T0, 1 = T1).</summary>
    public double ParameterAt(double normalizedParameter) => m_t0 + normalizedParameter * (m_t1 - m_t0);
    public double NormalizedParameterAt(double intervalParameter) => m_t1 == m_t0 ? 0 : (intervalParameter - m_t0) / (m_t1 - m_t0);
    public bool IncludesParameter(double t) => Min <= t && t <= Max;
    public bool IncludesParameter(double t, bool strict) => strict ? Min < t && t < Max : IncludesParameter(t);
    public void Swap() { var t = m_t0; m_t0 = m_t1; m_t1 = t; }
    public void MakeIncreasing() { if (m_t0 > m_t1) Swap(); }
    public static bool operator ==(Interval a, Interval b) => a.m_t0 == b.m_t0 && a.m_t1 == b.m_t1;
    public static bool operator !=(Interval a, Interval b) => !(a == b);
    public bool Equals(Interval other) => this == other;
    public override bool Equals(object obj) => obj is Interval i && this == i;
    public override int GetHashCode() => m_t0.GetHashCode() ^ (m_t1.GetHashCode() * 397);
    public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0},{1}", m_t0, m_t1);
  }

  public struct Line : IEquatable<Line>
  {
    Point3d m_from, m_to;
    public Line(Point3d from, Point3d to) { m_from = from; m_to = to; }
    public Line(Point3d start, Vector3d span) { m_from = start; m_to = start + span; }
    public Line(double x0, double y0, double z0, double x1, double y1, double z1) { m_from = new Point3d(x0, y0, z0); m_to = new Point3d(x1, y1, z1); }
    public static Line Unset => new Line(Point3d.Unset, Point3d.Unset);
    public Point3d From { get => m_from; set => m_from = value; }
    public Point3d To { get => m_to; set => m_to = value; }
    public double FromX { get => m_from.X; set => m_from.X = value; }
    public double FromY { get => m_from.Y; set => m_from.Y = value; }
    public double FromZ { get => m_from.Z; set => m_from.Z = value; }
    public double ToX { get => m_to.X; set => m_to.X = value; }
    public double ToY { get => m_to.Y; set => m_to.Y = value; }
    public double ToZ { get => m_to.Z; set => m_to.Z = value; }
    public bool IsValid => m_from.IsValid && m_to.IsValid && m_from != m_to;
    public double Length { get => m_from.DistanceTo(m_to); set { var d = UnitTangent; m_to = m_from + d * value; } }
    public Vector3d Direction => m_to - m_from;
    public Vector3d UnitTangent { get { var d = Direction; d.Unitize(); return d; } }
    public BoundingBox BoundingBox => new BoundingBox(new[] { m_from, m_to });
    public Point3d PointAt(double t) => (1 - t) * m_from + t * m_to;
    /// <summary>The point at a distance from From toward To.</summary>
    public Point3d PointAtLength(double distance) => m_from + UnitTangent * distance;
    /// <summary>Makes the line the part of its infinite line inside the box (longer by additionalLength at each end); false when it misses the box.</summary>
    public bool ExtendThroughBox(BoundingBox box) => ExtendThroughBox(box, 0.0);
    public bool ExtendThroughBox(BoundingBox box, double additionalLength)
    {
      var d = Direction; if (!box.IsValid || d.IsZero) return false;
      double t0 = double.NegativeInfinity, t1 = double.PositiveInfinity;
      for (int k = 0; k < 3; k++)
      {
        if (d[k] == 0) { if (m_from[k] < box.Min[k] || m_from[k] > box.Max[k]) return false; continue; }
        double a = (box.Min[k] - m_from[k]) / d[k], b = (box.Max[k] - m_from[k]) / d[k];
        t0 = Math.Max(t0, Math.Min(a, b)); t1 = Math.Min(t1, Math.Max(a, b));
      }
      if (t0 > t1) return false;
      var from = PointAt(t0); var to = PointAt(t1);
      m_from = from; m_to = to;
      if (additionalLength != 0) Extend(additionalLength, additionalLength);
      return true;
    }
    public double ClosestParameter(Point3d testPoint)
    {
      var d = Direction; double l2 = d.SquareLength;
      return l2 <= 0 ? 0 : ((testPoint - m_from) * d) / l2;
    }
    public Point3d ClosestPoint(Point3d testPoint, bool limitToFiniteSegment)
    {
      double t = ClosestParameter(testPoint);
      if (limitToFiniteSegment) t = Math.Max(0, Math.Min(1, t));
      return PointAt(t);
    }
    public double DistanceTo(Point3d testPoint, bool limitToFiniteSegment) => ClosestPoint(testPoint, limitToFiniteSegment).DistanceTo(testPoint);
    /// <summary>Moves the ends outward along the line (negative lengths shorten it).</summary>
    public bool Extend(double startLength, double endLength)
    {
      var d = UnitTangent; if (!d.IsValid || d.IsZero) return false;
      m_from -= d * startLength; m_to += d * endLength; return true;
    }
    public void Flip() { var t = m_from; m_from = m_to; m_to = t; }
    public bool Transform(Transform xform) { m_from = xform * m_from; m_to = xform * m_to; return true; }
    public static bool operator ==(Line a, Line b) => a.m_from == b.m_from && a.m_to == b.m_to;
    public static bool operator !=(Line a, Line b) => !(a == b);
    public bool Equals(Line other) => this == other;
    public override bool Equals(object obj) => obj is Line l && this == l;
    public override int GetHashCode() => m_from.GetHashCode() ^ (m_to.GetHashCode() * 31);
    public override string ToString() => m_from + "," + m_to;
  }

  public struct BoundingBox
  {
    Point3d m_min, m_max;
    public BoundingBox(Point3d min, Point3d max) { m_min = min; m_max = max; }
    public BoundingBox(double minX, double minY, double minZ, double maxX, double maxY, double maxZ) { m_min = new Point3d(minX, minY, minZ); m_max = new Point3d(maxX, maxY, maxZ); }
    public BoundingBox(IEnumerable<Point3d> points) : this(points, Geometry.Transform.Identity) { }
    public BoundingBox(IEnumerable<Point3d> points, Transform xform)
    {
      m_min = new Point3d(1, 0, 0); m_max = new Point3d(-1, 0, 0);
      if (points == null) return;
      bool first = true;
      foreach (var q in points)
      {
        var p = xform * q;
        if (!p.IsValid) continue;
        if (first) { m_min = p; m_max = p; first = false; continue; }
        m_min = new Point3d(Math.Min(m_min.X, p.X), Math.Min(m_min.Y, p.Y), Math.Min(m_min.Z, p.Z));
        m_max = new Point3d(Math.Max(m_max.X, p.X), Math.Max(m_max.Y, p.Y), Math.Max(m_max.Z, p.Z));
      }
    }
    /// <summary>An empty box (Min above Max): not valid, and a union with it gives the other box.</summary>
    public static BoundingBox Empty => new BoundingBox(new Point3d(1, 0, 0), new Point3d(-1, 0, 0));
    public static BoundingBox Unset => new BoundingBox(Point3d.Unset, Point3d.Unset);
    public Point3d Min { get => m_min; set => m_min = value; }
    public Point3d Max { get => m_max; set => m_max = value; }
    public bool IsValid => m_min.IsValid && m_max.IsValid && m_min.X <= m_max.X && m_min.Y <= m_max.Y && m_min.Z <= m_max.Z;
    public Point3d Center => 0.5 * (m_min + m_max);
    public Vector3d Diagonal => m_max - m_min;
    public Point3d Corner(bool minX, bool minY, bool minZ) => new Point3d(minX ? m_min.X : m_max.X, minY ? m_min.Y : m_max.Y, minZ ? m_min.Z : m_max.Z);
    /// <summary>The 8 corners: the bottom (min Z) four counter-clockwise from Min, then the top four.</summary>
    public Point3d[] GetCorners()
    {
      if (!IsValid) return null;
      return new[] { Corner(true, true, true), Corner(false, true, true), Corner(false, false, true), Corner(true, false, true),
                     Corner(true, true, false), Corner(false, true, false), Corner(false, false, false), Corner(true, false, false) };
    }
    public Point3d ClosestPoint(Point3d point) => new Point3d(Math.Max(m_min.X, Math.Min(m_max.X, point.X)), Math.Max(m_min.Y, Math.Min(m_max.Y, point.Y)), Math.Max(m_min.Z, Math.Min(m_max.Z, point.Z)));
    public bool Contains(Point3d point) => Contains(point, false);
    public bool Contains(Point3d point, bool strict)
    {
      if (!IsValid || !point.IsValid) return false;
      if (strict) return m_min.X < point.X && point.X < m_max.X && m_min.Y < point.Y && point.Y < m_max.Y && m_min.Z < point.Z && point.Z < m_max.Z;
      return m_min.X <= point.X && point.X <= m_max.X && m_min.Y <= point.Y && point.Y <= m_max.Y && m_min.Z <= point.Z && point.Z <= m_max.Z;
    }
    public bool Contains(BoundingBox box) => Contains(box, false);
    public bool Contains(BoundingBox box, bool strict) => box.IsValid && Contains(box.m_min, strict) && Contains(box.m_max, strict);
    public void Inflate(double amount) => Inflate(amount, amount, amount);
    public void Inflate(double xAmount, double yAmount, double zAmount)
    {
      if (!IsValid) return;
      m_min = new Point3d(m_min.X - xAmount, m_min.Y - yAmount, m_min.Z - zAmount);
      m_max = new Point3d(m_max.X + xAmount, m_max.Y + yAmount, m_max.Z + zAmount);
    }
    public void Union(BoundingBox other) => this = Union(this, other);
    public void Union(Point3d point) => this = Union(this, point);
    public static BoundingBox Union(BoundingBox a, BoundingBox b)
    {
      if (!a.IsValid) return b;
      if (!b.IsValid) return a;
      return new BoundingBox(Math.Min(a.m_min.X, b.m_min.X), Math.Min(a.m_min.Y, b.m_min.Y), Math.Min(a.m_min.Z, b.m_min.Z),
                             Math.Max(a.m_max.X, b.m_max.X), Math.Max(a.m_max.Y, b.m_max.Y), Math.Max(a.m_max.Z, b.m_max.Z));
    }
    public static BoundingBox Union(BoundingBox box, Point3d point) => point.IsValid ? Union(box, new BoundingBox(point, point)) : box;
    /// <summary>The overlap of two boxes; Empty when they do not overlap.</summary>
    public static BoundingBox Intersection(BoundingBox a, BoundingBox b)
    {
      if (!a.IsValid || !b.IsValid) return Empty;
      var r = new BoundingBox(Math.Max(a.m_min.X, b.m_min.X), Math.Max(a.m_min.Y, b.m_min.Y), Math.Max(a.m_min.Z, b.m_min.Z),
                              Math.Min(a.m_max.X, b.m_max.X), Math.Min(a.m_max.Y, b.m_max.Y), Math.Min(a.m_max.Z, b.m_max.Z));
      return r.IsValid ? r : Empty;
    }
    public bool Transform(Transform xform)
    {
      var c = GetCorners(); if (c == null) return false;
      this = new BoundingBox(c, xform); return IsValid;
    }
    /// <summary>Brep topology is not rebuilt by this stand-in: no Brep (null).</summary>
    public Brep ToBrep() => null;
    public override string ToString() => m_min + " - " + m_max;
  }

  public struct Box
  {
    Plane m_plane; Interval m_x, m_y, m_z;
    public Box(Plane basePlane, Interval xSize, Interval ySize, Interval zSize) { m_plane = basePlane; m_x = xSize; m_y = ySize; m_z = zSize; }
    public Box(BoundingBox bbox) { m_plane = Plane.WorldXY; m_x = new Interval(bbox.Min.X, bbox.Max.X); m_y = new Interval(bbox.Min.Y, bbox.Max.Y); m_z = new Interval(bbox.Min.Z, bbox.Max.Z); }
    public static Box Unset => new Box(Plane.Unset, Interval.Unset, Interval.Unset, Interval.Unset);
    public Plane Plane { get => m_plane; set => m_plane = value; }
    public Interval X { get => m_x; set => m_x = value; }
    public Interval Y { get => m_y; set => m_y = value; }
    public Interval Z { get => m_z; set => m_z = value; }
    public bool IsValid => m_plane.IsValid && m_x.IsValid && m_y.IsValid && m_z.IsValid && m_x.Length >= 0 && m_y.Length >= 0 && m_z.Length >= 0;
    public BoundingBox BoundingBox => IsValid ? new BoundingBox(GetCorners()) : BoundingBox.Empty;
    /// <summary>The 8 corners in the same order as BoundingBox.GetCorners, in the box's plane.</summary>
    public Point3d[] GetCorners()
    {
      if (!IsValid) return null;
      return new[] { m_plane.PointAt(m_x.T0, m_y.T0, m_z.T0), m_plane.PointAt(m_x.T1, m_y.T0, m_z.T0), m_plane.PointAt(m_x.T1, m_y.T1, m_z.T0), m_plane.PointAt(m_x.T0, m_y.T1, m_z.T0),
                     m_plane.PointAt(m_x.T0, m_y.T0, m_z.T1), m_plane.PointAt(m_x.T1, m_y.T0, m_z.T1), m_plane.PointAt(m_x.T1, m_y.T1, m_z.T1), m_plane.PointAt(m_x.T0, m_y.T1, m_z.T1) };
    }
    public bool Contains(Point3d point) => Contains(point, false);
    public bool Contains(Point3d point, bool strict)
    {
      if (!IsValid) return false;
      m_plane.RemapToPlaneSpace(point, out var q);
      return m_x.IncludesParameter(q.X, strict) && m_y.IncludesParameter(q.Y, strict) && m_z.IncludesParameter(q.Z, strict);
    }
    /// <summary>Moves the box; a transform that does not keep the axes at right angles fails.</summary>
    public bool Transform(Transform xform)
    {
      var o = xform * m_plane.Origin;
      var x = xform * (m_plane.Origin + m_plane.XAxis) - o; var y = xform * (m_plane.Origin + m_plane.YAxis) - o; var z = xform * (m_plane.Origin + m_plane.ZAxis) - o;
      double lx = x.Length, ly = y.Length, lz = z.Length;
      if (lx <= 0 || ly <= 0 || lz <= 0) return false;
      if (Math.Abs(x * y) > 1e-9 * lx * ly || Math.Abs(y * z) > 1e-9 * ly * lz || Math.Abs(z * x) > 1e-9 * lz * lx) return false;
      var p = new Plane(o, x, y);
      // a mirror flips Z: keep the box on the same side
      double sz = (Vector3d.CrossProduct(x, y) * z) < 0 ? -1 : 1;
      m_plane = p; m_x = new Interval(m_x.T0 * lx, m_x.T1 * lx); m_y = new Interval(m_y.T0 * ly, m_y.T1 * ly); m_z = new Interval(m_z.T0 * lz * sz, m_z.T1 * lz * sz);
      if (sz < 0) m_z.MakeIncreasing();
      return true;
    }
    /// <summary>Brep topology is not rebuilt by this stand-in: no Brep (null).</summary>
    public Brep ToBrep() => null;
  }

  public struct Sphere
  {
    Plane m_plane; double m_radius;
    public Sphere(Point3d center, double radius) { m_plane = new Plane(center, Vector3d.XAxis, Vector3d.YAxis); m_radius = radius; }
    public Point3d Center { get => m_plane.Origin; set => m_plane.Origin = value; }
    public double Radius { get => m_radius; set => m_radius = value; }
  }

  public struct Circle
  {
    Plane m_plane; double m_radius;
    public Circle(Plane plane, double radius) { m_plane = plane; m_radius = radius; }
    public Circle(double radius) : this(Plane.WorldXY, radius) { }
    public Circle(Arc arc) { m_plane = arc.Plane; m_radius = arc.Radius; }
    /// <summary>The circle through three points; it runs from the first through the second to the third.</summary>
    public Circle(Point3d point1, Point3d point2, Point3d point3)
    {
      this = Unset;
      if (Arc.Circumcircle(point1, point2, point3, out var c, out var n))
      {
        var x = point1 - c; m_radius = x.Length;
        m_plane = new Plane(c, x, Vector3d.CrossProduct(n, x));
      }
    }
    public static Circle Unset => new Circle(Plane.Unset, RhinoMath.UnsetValue);
    public Plane Plane { get => m_plane; set => m_plane = value; }
    public double Radius { get => m_radius; set => m_radius = value; }
    public double Diameter { get => 2 * m_radius; set => m_radius = 0.5 * value; }
    public Point3d Center { get => m_plane.Origin; set => m_plane.Origin = value; }
    public BoundingBox BoundingBox => new Arc(this, 2 * Math.PI).BoundingBox();
    public bool IsValid => m_plane.IsValid && m_radius > 0 && RhinoMath.IsValidDouble(m_radius);
    public Point3d PointAt(double t) => m_plane.Origin + m_radius * Math.Cos(t) * m_plane.XAxis + m_radius * Math.Sin(t) * m_plane.YAxis;
    public Vector3d TangentAt(double t) { var v = -Math.Sin(t) * m_plane.XAxis + Math.Cos(t) * m_plane.YAxis; v.Unitize(); return v; }
    public bool ClosestParameter(Point3d testPoint, out double t)
    {
      m_plane.ClosestParameter(testPoint, out double u, out double v);
      t = (u == 0 && v == 0) ? 0 : Math.Atan2(v, u);
      if (t < 0) t += 2 * Math.PI;
      return IsValid;
    }
    public Point3d ClosestPoint(Point3d testPoint) => ClosestParameter(testPoint, out double t) ? PointAt(t) : Point3d.Unset;
    public void Reverse() { m_plane.YAxis = -m_plane.YAxis; m_plane.ZAxis = -m_plane.ZAxis; }
  }

  public struct Arc
  {
    Plane m_plane; double m_radius; Interval m_angle;
    public Arc(Circle circle, double angleRadians) : this(circle.Plane, circle.Radius, angleRadians) { }
    public Arc(Circle circle, Interval angleIntervalRadians) { m_plane = circle.Plane; m_radius = circle.Radius; m_angle = angleIntervalRadians; }
    public Arc(Plane plane, double radius, double angleRadians) { m_plane = plane; m_radius = radius; m_angle = new Interval(0, angleRadians); }
    /// <summary>The arc from startPoint through pointOnInterior to endPoint.</summary>
    public Arc(Point3d startPoint, Point3d pointOnInterior, Point3d endPoint)
    {
      this = Unset;
      if (!Circumcircle(startPoint, pointOnInterior, endPoint, out var c, out var n)) return;
      var x = startPoint - c; double r = x.Length;
      var plane = new Plane(c, x, Vector3d.CrossProduct(n, x));
      m_plane = plane; m_radius = r; m_angle = new Interval(0, AngleOf(plane, endPoint));
    }
    /// <summary>The arc that leaves startPoint along tangentStart and ends at endPoint.</summary>
    public Arc(Point3d pointA, Vector3d tangentA, Point3d pointB)
    {
      this = Unset;
      var t = tangentA; if (!t.Unitize()) return;
      var d = pointB - pointA;
      var n = Vector3d.CrossProduct(t, d); if (!n.Unitize()) return;
      var m = Vector3d.CrossProduct(n, t); m.Unitize();
      double dm = d * m; if (Math.Abs(dm) < 1e-300) return;
      double r = d.SquareLength / (2 * dm);
      var c = pointA + r * m;
      var plane = new Plane(c, pointA - c, t);
      m_plane = plane; m_radius = Math.Abs(r); m_angle = new Interval(0, AngleOf(plane, pointB));
    }
    internal static bool Circumcircle(Point3d a, Point3d b, Point3d c, out Point3d center, out Vector3d normal)
    {
      var u = b - a; var v = c - a; var w = Vector3d.CrossProduct(u, v);
      double w2 = w.SquareLength;
      center = Point3d.Unset; normal = w;
      if (!(w2 > 1e-24 * u.SquareLength * v.SquareLength) || w2 == 0) return false;
      center = a + Vector3d.CrossProduct(u.SquareLength * v - v.SquareLength * u, w) / (2 * w2);
      normal.Unitize();
      return true;
    }
    /// <summary>The angle of a point about the plane's Z axis, from its X axis, in (0, 2π].</summary>
    static double AngleOf(Plane plane, Point3d p)
    {
      plane.ClosestParameter(p, out double u, out double v);
      double a = Math.Atan2(v, u);
      if (a <= 0) a += 2 * Math.PI;
      return a;
    }
    public static Arc Unset => new Arc(Plane.Unset, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public Plane Plane { get => m_plane; set => m_plane = value; }
    public double Radius { get => m_radius; set => m_radius = value; }
    public Point3d Center { get => m_plane.Origin; set => m_plane.Origin = value; }
    public Vector3d Normal => m_plane.ZAxis;
    public Interval AngleDomain { get => m_angle; set => m_angle = value; }
    public double StartAngle { get => m_angle.T0; set => m_angle.T0 = value; }
    public double EndAngle { get => m_angle.T1; set => m_angle.T1 = value; }
    public double Angle { get => m_angle.Length; set => m_angle.T1 = m_angle.T0 + value; }
    public bool IsValid => m_plane.IsValid && m_radius > 0 && RhinoMath.IsValidDouble(m_radius) && m_angle.IsValid && Angle > RhinoMath.ZeroTolerance && Angle <= 2 * Math.PI + RhinoMath.ZeroTolerance;
    public bool IsCircle => Math.Abs(Math.Abs(Angle) - 2 * Math.PI) <= RhinoMath.ZeroTolerance;
    public double Length => Math.Abs(Angle * m_radius);
    public Point3d StartPoint => PointAt(m_angle.T0);
    public Point3d MidPoint => PointAt(m_angle.Mid);
    public Point3d EndPoint => PointAt(m_angle.T1);
    public Point3d PointAt(double t) => new Circle(m_plane, m_radius).PointAt(t);
    public Vector3d TangentAt(double t) => new Circle(m_plane, m_radius).TangentAt(t);
    /// <summary>The angle turned by whole turns to lie from StartAngle to StartAngle + 2π.</summary>
    internal double InSweep(double angle)
    {
      while (angle < m_angle.T0) angle += 2 * Math.PI;
      while (angle > m_angle.T0 + 2 * Math.PI) angle -= 2 * Math.PI;
      return angle;
    }
    /// <summary>The angle of the arc point closest to the test point (an end when it lies outside the arc's sweep).</summary>
    public double ClosestParameter(Point3d testPoint)
    {
      m_plane.ClosestParameter(testPoint, out double u, out double v);
      if (u == 0 && v == 0) return m_angle.T0;
      double a = Math.Atan2(v, u);
      double t0 = m_angle.T0, t1 = m_angle.T1;
      while (a < t0) a += 2 * Math.PI;
      while (a >= t0 + 2 * Math.PI) a -= 2 * Math.PI;
      if (a <= t1) return a;
      return PointAt(t0).DistanceTo(testPoint) <= PointAt(t1).DistanceTo(testPoint) ? t0 : t1;
    }
    public Point3d ClosestPoint(Point3d testPoint) => PointAt(ClosestParameter(testPoint));
    /// <summary>The exact bounding box of the arc (extremes of each coordinate inside the sweep).</summary>
    public BoundingBox BoundingBox()
    {
      var pts = new List<Point3d> { StartPoint, EndPoint };
      var x = m_plane.XAxis; var y = m_plane.YAxis;
      for (int k = 0; k < 3; k++)
      {
        double a = Math.Atan2(y[k], x[k]);
        for (int s = 0; s < 2; s++)
        {
          double th = InSweep(a + s * Math.PI);
          if (th <= m_angle.T1) pts.Add(PointAt(th));
        }
      }
      return new BoundingBox(pts);
    }
    /// <summary>Moves the arc; a transform that does not keep it circular (non-uniform scale) fails.</summary>
    public bool Transform(Transform xform)
    {
      var o = xform * m_plane.Origin;
      var x = xform * (m_plane.Origin + m_radius * m_plane.XAxis) - o;
      var y = xform * (m_plane.Origin + m_radius * m_plane.YAxis) - o;
      double lx = x.Length, ly = y.Length;
      if (lx <= 0 || Math.Abs(lx - ly) > 1e-9 * lx || Math.Abs(x * y) > 1e-9 * lx * ly) return false;
      m_plane = new Plane(o, x, y); m_radius = lx; return true;
    }
    public void Reverse()
    {
      m_angle = new Interval(-m_angle.T1, -m_angle.T0);
      m_plane.YAxis = -m_plane.YAxis; m_plane.ZAxis = -m_plane.ZAxis;
    }
  }

  public struct Ellipse
  {
    Plane m_plane; double m_r1, m_r2;
    public Ellipse(Plane plane, double radius1, double radius2) { m_plane = plane; m_r1 = radius1; m_r2 = radius2; }
    public Plane Plane { get => m_plane; set => m_plane = value; }
    public double Radius1 { get => m_r1; set => m_r1 = value; }
    public double Radius2 { get => m_r2; set => m_r2 = value; }
    public bool IsValid => m_plane.IsValid && m_r1 > 0 && m_r2 > 0;
    /// <summary>The ellipse as an exact rational quadratic curve (a circle scaled along the plane's Y axis).</summary>
    public NurbsCurve ToNurbsCurve()
    {
      if (!IsValid) return null;
      var c = NurbsCurve.FromArc(new Arc(new Circle(Plane.WorldXY, 1.0), 2 * Math.PI));
      var xf = Geometry.Transform.PlaneToPlane(Plane.WorldXY, m_plane) * Geometry.Transform.Scale(Plane.WorldXY, m_r1, m_r2, 1);
      c.Transform(xf);
      return c;
    }
  }

  public struct Rectangle3d
  {
    Plane m_plane; Interval m_x, m_y;
    public Rectangle3d(Plane plane, Interval width, Interval height) { m_plane = plane; m_x = width; m_y = height; }
    public Rectangle3d(Plane plane, Point3d cornerA, Point3d cornerB)
    {
      m_plane = plane; plane.ClosestParameter(cornerA, out double a0, out double a1); plane.ClosestParameter(cornerB, out double b0, out double b1);
      m_x = new Interval(a0, b0); m_y = new Interval(a1, b1);
    }
    public static Rectangle3d Unset => new Rectangle3d(Plane.Unset, Interval.Unset, Interval.Unset);
    public Plane Plane { get => m_plane; set => m_plane = value; }
    public Interval X { get => m_x; set => m_x = value; }
    public Interval Y { get => m_y; set => m_y = value; }
    public double Width => Math.Abs(m_x.Length);
    public double Height => Math.Abs(m_y.Length);
    public Point3d Center => m_plane.PointAt(m_x.Mid, m_y.Mid);
    public bool IsValid => m_plane.IsValid && m_x.IsValid && m_y.IsValid && m_x.Length != 0 && m_y.Length != 0;
    /// <summary>Corner 0 at (X.T0, Y.T0), then counter-clockwise in the plane: 1 (X.T1, Y.T0), 2 (X.T1, Y.T1), 3 (X.T0, Y.T1).</summary>
    public Point3d Corner(int index)
    {
      switch (index)
      {
        case 0: return m_plane.PointAt(m_x.T0, m_y.T0);
        case 1: return m_plane.PointAt(m_x.T1, m_y.T0);
        case 2: return m_plane.PointAt(m_x.T1, m_y.T1);
        case 3: return m_plane.PointAt(m_x.T0, m_y.T1);
        default: return Point3d.Unset;
      }
    }
    /// <summary>
    /// The rectangle through the first four points of a polyline: corner 0 at the first point, X toward the second,
    /// Y toward the fourth; deviation is the largest distance of a point from its rectangle corner, angleDeviation
    /// the largest departure of a corner angle from a right angle.
    /// </summary>
    public static Rectangle3d CreateFromPolyline(IEnumerable<Point3d> polyline, out double deviation, out double angleDeviation)
    {
      deviation = 0; angleDeviation = 0;
      var pts = polyline?.ToList() ?? new List<Point3d>();
      if (pts.Count > 4 && pts[0].DistanceTo(pts[pts.Count - 1]) <= RhinoMath.ZeroTolerance) pts.RemoveAt(pts.Count - 1);
      if (pts.Count != 4) return Unset;
      var x = pts[1] - pts[0]; var y = pts[3] - pts[0];
      if (x.Length <= 0 || y.Length <= 0) return Unset;
      var plane = new Plane(pts[0], x, y);
      if (!plane.IsValid) return Unset;
      plane.ClosestParameter(pts[1], out double u1, out double _);
      plane.ClosestParameter(pts[2], out double u2, out double v2);
      plane.ClosestParameter(pts[3], out double _, out double v3);
      double w = (u1 + u2) / 2, h = (v2 + v3) / 2;
      var r = new Rectangle3d(plane, new Interval(0, w), new Interval(0, h));
      for (int i = 0; i < 4; i++)
      {
        deviation = Math.Max(deviation, r.Corner(i).DistanceTo(pts[i]));
        var a = pts[(i + 3) % 4] - pts[i]; var b = pts[(i + 1) % 4] - pts[i];
        double ang = Vector3d.VectorAngle(a, b);
        if (RhinoMath.IsValidDouble(ang)) angleDeviation = Math.Max(angleDeviation, Math.Abs(ang - Math.PI / 2));
      }
      return r;
    }
  }

  /// <summary>A cylinder: a circle's plane and radius, and the heights of its ends along the plane's normal.</summary>
  public struct Cylinder
  {
    public Cylinder(Circle baseCircle, double height) { BasePlane = baseCircle.Plane; Radius = baseCircle.Radius; Height1 = height < 0 ? height : 0; Height2 = height < 0 ? 0 : height; }
    public static Cylinder Unset => new Cylinder(new Circle(Plane.Unset, RhinoMath.UnsetValue), 0);
    public Plane BasePlane { get; set; }
    public double Radius { get; set; }
    public double Height1 { get; set; }
    public double Height2 { get; set; }
    public double TotalHeight => Height2 - Height1;
    public bool IsValid => BasePlane.IsValid && Radius > 0 && RhinoMath.IsValidDouble(Radius) && Height1 < Height2;
    /// <summary>A closed cylinder as a Brep is the kernel's work, not rebuilt here: null.</summary>
    public Brep ToBrep(bool capBottom, bool capTop) => null;
  }

  public struct Torus
  {
    public Torus(Plane basePlane, double majorRadius, double minorRadius) { Plane = basePlane; MajorRadius = majorRadius; MinorRadius = minorRadius; }
    public static Torus Unset => new Torus(Plane.Unset, RhinoMath.UnsetValue, RhinoMath.UnsetValue);
    public Plane Plane { get; set; }
    public double MajorRadius { get; set; }
    public double MinorRadius { get; set; }
    public bool IsValid => Plane.IsValid && MajorRadius > 0 && MinorRadius > 0;
  }
}
