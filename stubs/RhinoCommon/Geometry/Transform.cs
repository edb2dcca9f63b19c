// Stand-in for RhinoCommon (Rhino's API): 4x4 transformation matrix, with real math.
using System;

namespace Rhino.Geometry
{
  public struct Transform : IEquatable<Transform>
  {
    public double M00, M01, M02, M03, M10, M11, M12, M13, M20, M21, M22, M23, M30, M31, M32, M33;

    public Transform(double diagonalValue) : this()
    {
      M00 = M11 = M22 = diagonalValue; M33 = 1.0;
    }

    /// <summary>
    /// Row and column are not range-checked in this stub: the flat index row * 4 + column picks the
    /// field, so (0, 5) reaches M11 and any index below 0 or above 14 falls to M33, for reading and
    /// writing alike, unlike RhinoCommon, which throws IndexOutOfRangeException for an index
    /// outside 0 to 3.
    /// </summary>
    public double this[int row, int column]
    {
      get
      {
        switch (row * 4 + column)
        {
          case 0: return M00; case 1: return M01; case 2: return M02; case 3: return M03;
          case 4: return M10; case 5: return M11; case 6: return M12; case 7: return M13;
          case 8: return M20; case 9: return M21; case 10: return M22; case 11: return M23;
          case 12: return M30; case 13: return M31; case 14: return M32; default: return M33;
        }
      }
      set
      {
        switch (row * 4 + column)
        {
          case 0: M00 = value; break; case 1: M01 = value; break; case 2: M02 = value; break; case 3: M03 = value; break;
          case 4: M10 = value; break; case 5: M11 = value; break; case 6: M12 = value; break; case 7: M13 = value; break;
          case 8: M20 = value; break; case 9: M21 = value; break; case 10: M22 = value; break; case 11: M23 = value; break;
          case 12: M30 = value; break; case 13: M31 = value; break; case 14: M32 = value; break; default: M33 = value; break;
        }
      }
    }

    public static Transform Identity => new Transform(1.0);
    public static Transform ZeroTransformation => new Transform();
    public static Transform Unset
    {
      get { var t = new Transform(); for (int i = 0; i < 16; i++) t[i / 4, i % 4] = RhinoMath.UnsetValue; return t; }
    }
    public bool IsValid { get { for (int i = 0; i < 16; i++) if (!RhinoMath.IsValidDouble(this[i / 4, i % 4])) return false; return true; } }

    public static Transform Translation(Vector3d motion)
    {
      var t = Identity; t.M03 = motion.X; t.M13 = motion.Y; t.M23 = motion.Z; return t;
    }
    public static Transform Translation(double dx, double dy, double dz) => Translation(new Vector3d(dx, dy, dz));
    public static Transform Scale(Point3d anchor, double scaleFactor) => Scale(new Plane(anchor, Vector3d.XAxis, Vector3d.YAxis), scaleFactor, scaleFactor, scaleFactor);
    public static Transform Scale(Plane plane, double xScale, double yScale, double zScale)
    {
      var s = Identity; s.M00 = xScale; s.M11 = yScale; s.M22 = zScale;
      return PlaneToPlane(Plane.WorldXY, plane) * s * PlaneToPlane(plane, Plane.WorldXY);
    }
    /// <summary>Rotation about an axis through a centre (right-hand rule).</summary>
    public static Transform Rotation(double angleRadians, Vector3d rotationAxis, Point3d rotationCenter)
    {
      var a = rotationAxis; a.Unitize();
      double c = Math.Cos(angleRadians), s = Math.Sin(angleRadians), t = 1 - c;
      var r = Identity;
      r.M00 = t * a.X * a.X + c; r.M01 = t * a.X * a.Y - s * a.Z; r.M02 = t * a.X * a.Z + s * a.Y;
      r.M10 = t * a.X * a.Y + s * a.Z; r.M11 = t * a.Y * a.Y + c; r.M12 = t * a.Y * a.Z - s * a.X;
      r.M20 = t * a.X * a.Z - s * a.Y; r.M21 = t * a.Y * a.Z + s * a.X; r.M22 = t * a.Z * a.Z + c;
      return Translation(new Vector3d(rotationCenter)) * r * Translation(-new Vector3d(rotationCenter));
    }
    public static Transform Rotation(double angleRadians, Point3d rotationCenter) => Rotation(angleRadians, Vector3d.ZAxis, rotationCenter);
    /// <summary>The rotation that turns startDirection onto endDirection about the centre.</summary>
    public static Transform Rotation(Vector3d startDirection, Vector3d endDirection, Point3d rotationCenter)
    {
      var a = startDirection; var b = endDirection;
      if (!a.Unitize() || !b.Unitize()) return Identity;
      var axis = Vector3d.CrossProduct(a, b);
      double angle = Math.Atan2(axis.Length, a * b);
      if (axis.Length < 1e-12)
      {
        if (a * b > 0) return Identity;
        axis.PerpendicularTo(a);
      }
      return Rotation(angle, axis, rotationCenter);
    }
    /// <summary>Maps the initial plane's frame onto the final plane's frame.</summary>
    public static Transform PlaneToPlane(Plane plane0, Plane plane1) => ChangeBasis(plane1, Plane.WorldXY) * ChangeBasis(Plane.WorldXY, plane0);
    /// <summary>Mirror across a plane.</summary>
    public static Transform Mirror(Plane mirrorPlane)
    {
      var n = mirrorPlane.ZAxis; n.Unitize();
      var m = Identity;
      m.M00 = 1 - 2 * n.X * n.X; m.M01 = -2 * n.X * n.Y; m.M02 = -2 * n.X * n.Z;
      m.M10 = -2 * n.Y * n.X; m.M11 = 1 - 2 * n.Y * n.Y; m.M12 = -2 * n.Y * n.Z;
      m.M20 = -2 * n.Z * n.X; m.M21 = -2 * n.Z * n.Y; m.M22 = 1 - 2 * n.Z * n.Z;
      var o = new Vector3d(mirrorPlane.Origin);
      return Translation(o) * m * Translation(-o);
    }
    /// <summary>
    /// A change of basis: geometry described in plane0's coordinates comes out described in plane1's coordinates
    /// (ChangeBasis(WorldXY, plane) takes world points into the plane's coordinates).
    /// </summary>
    public static Transform ChangeBasis(Plane plane0, Plane plane1)
    {
      // P = O0 + a.x X0 + a.y Y0 + a.z Z0 (coordinates a in plane0), then the coordinates of P in plane1
      Transform FromPlane(Plane p)
      {
        var m = Identity;
        m.M00 = p.XAxis.X; m.M01 = p.YAxis.X; m.M02 = p.ZAxis.X; m.M03 = p.Origin.X;
        m.M10 = p.XAxis.Y; m.M11 = p.YAxis.Y; m.M12 = p.ZAxis.Y; m.M13 = p.Origin.Y;
        m.M20 = p.XAxis.Z; m.M21 = p.YAxis.Z; m.M22 = p.ZAxis.Z; m.M23 = p.Origin.Z;
        return m;
      }
      FromPlane(plane1).TryGetInverse(out var toPlane1);
      return toPlane1 * FromPlane(plane0);
    }
    /// <summary>The projection onto a plane along its normal.</summary>
    public static Transform PlanarProjection(Plane plane)
    {
      var n = plane.ZAxis; n.Unitize();
      var p = Identity;
      p.M00 = 1 - n.X * n.X; p.M01 = -n.X * n.Y; p.M02 = -n.X * n.Z;
      p.M10 = -n.Y * n.X; p.M11 = 1 - n.Y * n.Y; p.M12 = -n.Y * n.Z;
      p.M20 = -n.Z * n.X; p.M21 = -n.Z * n.Y; p.M22 = 1 - n.Z * n.Z;
      var o = new Vector3d(plane.Origin); double d = o * n;
      p.M03 = d * n.X; p.M13 = d * n.Y; p.M23 = d * n.Z;
      return p;
    }

    public static Transform operator *(Transform a, Transform b)
    {
      var r = new Transform();
      for (int i = 0; i < 4; i++)
        for (int j = 0; j < 4; j++)
        {
          double s = 0;
          for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
          r[i, j] = s;
        }
      return r;
    }
    public static Point3d operator *(Transform m, Point3d p)
    {
      double x = m.M00 * p.X + m.M01 * p.Y + m.M02 * p.Z + m.M03;
      double y = m.M10 * p.X + m.M11 * p.Y + m.M12 * p.Z + m.M13;
      double z = m.M20 * p.X + m.M21 * p.Y + m.M22 * p.Z + m.M23;
      double w = m.M30 * p.X + m.M31 * p.Y + m.M32 * p.Z + m.M33;
      if (w != 0 && w != 1) { x /= w; y /= w; z /= w; }
      return new Point3d(x, y, z);
    }
    public static Vector3d operator *(Transform m, Vector3d v) => new Vector3d(
      m.M00 * v.X + m.M01 * v.Y + m.M02 * v.Z,
      m.M10 * v.X + m.M11 * v.Y + m.M12 * v.Z,
      m.M20 * v.X + m.M21 * v.Y + m.M22 * v.Z);
    public static bool operator ==(Transform a, Transform b) { for (int i = 0; i < 16; i++) if (a[i / 4, i % 4] != b[i / 4, i % 4]) return false; return true; }
    public static bool operator !=(Transform a, Transform b) => !(a == b);
    public bool Equals(Transform other) => this == other;
    public override bool Equals(object obj) => obj is Transform t && this == t;
    public override int GetHashCode() { int h = 17; for (int i = 0; i < 16; i++) h = h * 31 + this[i / 4, i % 4].GetHashCode(); return h; }

    public double[] ToArray() { var a = new double[16]; for (int i = 0; i < 16; i++) a[i] = this[i / 4, i % 4]; return a; }

    /// <summary>Gauss-Jordan inversion with partial pivoting.</summary>
    public bool TryGetInverse(out Transform inverseTransform)
    {
      var a = new double[4, 8];
      for (int i = 0; i < 4; i++) { for (int j = 0; j < 4; j++) a[i, j] = this[i, j]; a[i, 4 + i] = 1; }
      for (int c = 0; c < 4; c++)
      {
        int p = c; for (int r = c + 1; r < 4; r++) if (Math.Abs(a[r, c]) > Math.Abs(a[p, c])) p = r;
        if (Math.Abs(a[p, c]) < 1e-300) { inverseTransform = ZeroTransformation; return false; }
        if (p != c) for (int j = 0; j < 8; j++) { var t = a[c, j]; a[c, j] = a[p, j]; a[p, j] = t; }
        double d = a[c, c];
        for (int j = 0; j < 8; j++) a[c, j] /= d;
        for (int r = 0; r < 4; r++)
          if (r != c) { double f = a[r, c]; if (f != 0) for (int j = 0; j < 8; j++) a[r, j] -= f * a[c, j]; }
      }
      inverseTransform = new Transform();
      for (int i = 0; i < 4; i++) for (int j = 0; j < 4; j++) inverseTransform[i, j] = a[i, 4 + j];
      return true;
    }

    public override string ToString() => string.Join(",", ToArray());
  }
}
