// Stand-in for RhinoCommon (Rhino's API): surfaces, Breps, extrusions, sweeps and mass properties.
// The CAD kernel's surface and Brep operations are not rebuilt: every one that would build or analyse a
// NURBS surface or Brep topology returns what RhinoCommon returns when it fails (null, false, an empty
// array). No Brep here ever has faces; the types hold the members called, plainly. A plane surface and the
// area of a closed planar curve are simple math and are real.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  /// <summary>
  /// Imitates RhinoCommon geometry types so that code calling them compiles and runs; the enums
  /// carry only the members that code uses. The surface, extrusion and Brep classes keep what they
  /// are given in fields, lists and properties, and the collection wrappers at the end read those
  /// lists back. Only Append fills a Brep's lists, by taking other Breps' lists, and nothing in
  /// this file creates a face, so these Breps stay faceless and IsValid stays false. PlaneSurface,
  /// the curve and plane-surface cases of AreaMassProperties, and Extrusion's profile placement do
  /// real math; most other members give fixed, empty or unset values.
  /// </summary>
  public enum LoftType { Normal = 0, Tight = 2 }
  public enum BrepLoopType { Unknown = 0, Outer = 1, Inner = 2 }
  public enum BrepSolidOrientation { None = 0, Inward = -1 }
  public enum BrepTrimType { Unknown = 0, Seam = 3 }
  public enum ComponentIndexType { InvalidType = 0, BrepFace = 3 }

  public struct ComponentIndex
  {
    public ComponentIndex(ComponentIndexType type, int index) { ComponentIndexType = type; Index = index; }
    public static ComponentIndex Unset => new ComponentIndex(ComponentIndexType.InvalidType, -1);
    public ComponentIndexType ComponentIndexType { get; }
    public int Index { get; }
  }

  public abstract class Surface : GeometryBase
  {
    public virtual Interval Domain(int direction) => Interval.Unset;
    public virtual int Degree(int direction) => 0;
    public virtual Point3d PointAt(double u, double v) => Point3d.Unset;
    public virtual Vector3d NormalAt(double u, double v) => Vector3d.Unset;
    public virtual bool ClosestPoint(Point3d testPoint, out double u, out double v) { u = v = RhinoMath.UnsetValue; return false; }
    public bool IsPlanar() => IsPlanar(RhinoMath.ZeroTolerance);
    public bool IsPlanar(double tolerance) => TryGetPlane(out _, tolerance);
    public bool TryGetPlane(out Plane plane) => TryGetPlane(out plane, RhinoMath.ZeroTolerance);
    public virtual bool TryGetPlane(out Plane plane, double tolerance) { plane = Plane.Unset; return false; }
    public bool TryGetTorus(out Torus torus, double tolerance) { torus = Torus.Unset; return false; }
    /// <summary>NURBS surfaces are not rebuilt here: null.</summary>
    public NurbsSurface ToNurbsSurface() => null;
    /// <summary>
    /// Always false, even for a surface that is a cylinder, whereas RhinoCommon tests the surface's
    /// shape against the tolerance.
    /// </summary>
    public bool IsCylinder(double tolerance) => false;
    public Curve IsoCurve(int direction, double constantParameter) => null;
    /// <summary>Surfaces become Breps through Brep topology, not rebuilt here: null.</summary>
    public virtual Brep ToBrep() => null;
    public static Surface CreateExtrusion(Curve profile, Vector3d direction) => null;
  }

  public class NurbsSurface : Surface { }

  public class RevSurface : Surface
  {
    public Line Axis { get; set; } = Line.Unset;
    public Curve Curve { get; set; }
  }

  /// <summary>A rectangle of a plane: real math.</summary>
  public class PlaneSurface : Surface
  {
    Plane m_plane; Interval m_u, m_v;
    public PlaneSurface(Plane plane, Interval xExtents, Interval yExtents) { m_plane = plane; m_u = xExtents; m_v = yExtents; }
    /// <summary>The part of the plane that covers the box seen along the plane's normal.</summary>
    public static PlaneSurface CreateThroughBox(Plane plane, BoundingBox box)
    {
      if (!plane.IsValid || !box.IsValid) return null;
      double u0 = double.MaxValue, u1 = double.MinValue, v0 = double.MaxValue, v1 = double.MinValue;
      foreach (var c in box.GetCorners()) { plane.ClosestParameter(c, out double u, out double v); u0 = Math.Min(u0, u); u1 = Math.Max(u1, u); v0 = Math.Min(v0, v); v1 = Math.Max(v1, v); }
      return new PlaneSurface(plane, new Interval(u0, u1), new Interval(v0, v1));
    }
    public override bool IsValid => m_plane.IsValid && m_u.IsIncreasing && m_v.IsIncreasing;
    public override Interval Domain(int direction) => direction == 0 ? m_u : m_v;
    public override int Degree(int direction) => 1;
    public override Point3d PointAt(double u, double v) => m_plane.PointAt(u, v);
    public override Vector3d NormalAt(double u, double v) => m_plane.ZAxis;
    public override bool ClosestPoint(Point3d testPoint, out double u, out double v)
    {
      m_plane.ClosestParameter(testPoint, out u, out v);
      u = RhinoMath.Clamp(u, m_u.T0, m_u.T1); v = RhinoMath.Clamp(v, m_v.T0, m_v.T1); return true;
    }
    public override bool TryGetPlane(out Plane plane, double tolerance) { plane = m_plane; return true; }
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(new[] { PointAt(m_u.T0, m_v.T0), PointAt(m_u.T1, m_v.T0), PointAt(m_u.T1, m_v.T1), PointAt(m_u.T0, m_v.T1) });
    /// <summary>A rigid or uniformly scaled move keeps it a plane rectangle; anything else fails.</summary>
    public override bool Transform(Transform xform)
    {
      var o = xform * m_plane.Origin; var x = xform * (m_plane.Origin + m_plane.XAxis) - o; var y = xform * (m_plane.Origin + m_plane.YAxis) - o;
      double lx = x.Length, ly = y.Length;
      if (lx <= 0 || ly <= 0 || Math.Abs(x * y) > 1e-9 * lx * ly) return false;
      m_plane = new Plane(o, x, y); m_u = new Interval(m_u.T0 * lx, m_u.T1 * lx); m_v = new Interval(m_v.T0 * ly, m_v.T1 * ly); return true;
    }
  }

  /// <summary>An extrusion: held as given (profiles, path, up direction, miter normals); turning it into a Brep is not rebuilt.</summary>
  public class Extrusion : Surface
  {
    readonly List<Curve> m_profiles = new List<Curve>();
    public Extrusion() { }
    public Point3d PathStart { get; private set; } = Point3d.Unset;
    public Point3d PathEnd { get; private set; } = Point3d.Unset;
    public Vector3d PathTangent { get { var d = PathEnd - PathStart; d.Unitize(); return d; } }
    public Vector3d MiterPlaneNormalAtStart { get; set; } = Vector3d.ZAxis;
    public Vector3d MiterPlaneNormalAtEnd { get; set; } = Vector3d.ZAxis;
    public bool IsCappedAtBottom { get; private set; }
    public bool IsCappedAtTop { get; private set; }
    public int ProfileCount => m_profiles.Count;
    public Vector3d UpDirection { get; private set; } = Vector3d.Unset;
    public override bool IsValid => m_profiles.Count > 0 && PathStart.IsValid && PathEnd.IsValid && PathStart != PathEnd;
    /// <summary>The path runs from a to b; the profile plane's Y axis is the up direction (which must not run along the path).</summary>
    public bool SetPathAndUp(Point3d a, Point3d b, Vector3d up)
    {
      var d = b - a;
      if (!a.IsValid || !b.IsValid || d.IsTiny() || !up.IsValid || up.IsTiny() || up.IsParallelTo(d) != 0) return false;
      PathStart = a; PathEnd = b; UpDirection = up; return true;
    }
    /// <summary>The outer profile: a closed planar curve (or an open one without caps).</summary>
    public bool SetOuterProfile(Curve outerProfile, bool cap)
    {
      if (outerProfile == null || (cap && !outerProfile.IsClosed) || !outerProfile.IsPlanar()) return false;
      m_profiles.Clear(); m_profiles.Add(outerProfile.DuplicateCurve());
      IsCappedAtBottom = IsCappedAtTop = cap && outerProfile.IsClosed; return true;
    }
    public bool AddInnerProfile(Curve innerProfile)
    {
      if (innerProfile == null || m_profiles.Count == 0 || !innerProfile.IsClosed || !innerProfile.IsPlanar()) return false;
      m_profiles.Add(innerProfile.DuplicateCurve()); return true;
    }
    public Curve Profile(int profileIndex) => profileIndex >= 0 && profileIndex < m_profiles.Count ? m_profiles[profileIndex] : null;
    public bool IsMiteredAtStart => !IsNoMiter(MiterPlaneNormalAtStart);
    public bool IsMiteredAtEnd => !IsNoMiter(MiterPlaneNormalAtEnd);
    static bool IsNoMiter(Vector3d n) => !n.IsValid || n.IsZero || n.IsParallelTo(Vector3d.ZAxis, 1e-9) == 1;
    /// <summary>The plane across the path at a normalized position: Z along the path, Y the up direction made square to it.</summary>
    public Plane GetPathPlane(double s)
    {
      if (!IsValid) return Plane.Unset;
      var z = PathTangent; var y = UpDirection - (UpDirection * z) * z; y.Unitize();
      return new Plane(PathStart + s * (PathEnd - PathStart), Vector3d.CrossProduct(y, z), y);
    }
    /// <summary>
    /// A profile (given in the XY plane) placed across the path at a normalized position; at a mitered end it is
    /// slid along the path onto the miter plane (whose normal is given in the profile's coordinates).
    /// </summary>
    public Curve Profile3d(int profileIndex, double s)
    {
      var p = Profile(profileIndex); if (p == null || !IsValid) return null;
      var c = p.DuplicateCurve();
      var miter = s <= 0 ? MiterPlaneNormalAtStart : s >= 1 ? MiterPlaneNormalAtEnd : Vector3d.ZAxis;
      if (!IsNoMiter(miter) && Math.Abs(miter.Z) > 1e-12)
      {
        var shear = Geometry.Transform.Identity; shear.M20 = -miter.X / miter.Z; shear.M21 = -miter.Y / miter.Z;
        if (!c.Transform(shear)) { c = c.ToNurbsCurve(); if (c == null || !c.Transform(shear)) return null; }
      }
      return c.Transform(Geometry.Transform.PlaneToPlane(Plane.WorldXY, GetPathPlane(s))) ? c : null;
    }
    public override GeometryBase Duplicate()
    {
      var e = new Extrusion { PathStart = PathStart, PathEnd = PathEnd, UpDirection = UpDirection, MiterPlaneNormalAtStart = MiterPlaneNormalAtStart, MiterPlaneNormalAtEnd = MiterPlaneNormalAtEnd, IsCappedAtBottom = IsCappedAtBottom, IsCappedAtTop = IsCappedAtTop };
      e.m_profiles.AddRange(m_profiles.Select(p => p.DuplicateCurve()));
      return e;
    }
    public override Brep ToBrep() => null;
    public Brep ToBrep(bool splitKinkyFaces) => null;
  }

  public class Brep : GeometryBase
  {
    internal readonly List<BrepFace> m_faces = new List<BrepFace>();
    internal readonly List<BrepEdge> m_edges = new List<BrepEdge>();
    internal readonly List<BrepLoop> m_loops = new List<BrepLoop>();
    internal readonly List<BrepTrim> m_trims = new List<BrepTrim>();
    internal readonly List<Surface> m_surfaces = new List<Surface>();
    internal readonly List<Curve> m_curves = new List<Curve>();
    public Brep() { }
    public BrepFaceList Faces => new BrepFaceList(m_faces);
    public BrepEdgeList Edges => new BrepEdgeList(m_edges);
    public BrepTrimList Trims => new BrepTrimList(m_trims);
    public BrepSurfaceList Surfaces => new BrepSurfaceList(m_surfaces);
    public BrepCurveList Curves3D => new BrepCurveList(m_curves);
    /// <summary>
    /// Always an empty list, unlike RhinoCommon, which lists the Brep's vertices.
    /// </summary>
    public BrepVertexList Vertices => new BrepVertexList(new List<BrepVertex>());
    public Point3d[] DuplicateVertices() => new Point3d[0];
    /// <summary>
    /// Empty body; RhinoCommon recomputes the Brep's tolerances, bounding boxes and flags here.
    /// </summary>
    public void SetTolerancesBoxesAndFlags() { }
    public void SetTrimIsoFlags() { }
    public override bool IsValid => m_faces.Count > 0;
    public bool IsSolid => false;
    public bool IsManifold => false;
    public BrepSolidOrientation SolidOrientation => BrepSolidOrientation.None;
    /// <summary>
    /// Returns true without moving anything, unlike RhinoCommon, which applies the transform to the
    /// Brep's geometry.
    /// </summary>
    public override bool Transform(Transform xform) => true;
    /// <summary>
    /// Gives a new empty Brep instead of a copy of this one, unlike RhinoCommon; Duplicate below
    /// does the same.
    /// </summary>
    public Brep DuplicateBrep() => new Brep();
    /// <summary>Adds other's faces, edges, loops, trims, surfaces and curves to this Brep.</summary>
    public void Append(Brep other)
    {
      if (other == null) return;
      // Adds the other Brep's component objects to this Brep's lists as they are, with their index
      // properties unchanged.
      m_faces.AddRange(other.m_faces); m_edges.AddRange(other.m_edges); m_loops.AddRange(other.m_loops);
      m_trims.AddRange(other.m_trims); m_surfaces.AddRange(other.m_surfaces); m_curves.AddRange(other.m_curves);
    }
    public override GeometryBase Duplicate() => new Brep();
    public Curve[] DuplicateEdgeCurves() => new Curve[0];
    public Curve[] DuplicateNakedEdgeCurves(bool nakedOuter, bool nakedInner) => new Curve[0];
    public bool Compact() => true;
    /// <summary>
    /// Empty body, whereas RhinoCommon reverses the orientation of the Brep's faces.
    /// </summary>
    public void Flip() { }
    public double GetArea() => 0;
    public double GetArea(double relativeTolerance, double absoluteTolerance) => 0;
    public Point3d ClosestPoint(Point3d testPoint) => Point3d.Unset;
    public bool ClosestPoint(Point3d testPoint, out Point3d closestPoint, out ComponentIndex ci, out double s, out double t, double maximumDistance, out Vector3d normal)
    {
      closestPoint = Point3d.Unset; ci = ComponentIndex.Unset; s = t = RhinoMath.UnsetValue; normal = Vector3d.Unset; return false;
    }
    public bool IsPointInside(Point3d point, double tolerance, bool strictlyIn) => false;
    public Brep CapPlanarHoles(double tolerance) => null;
    public bool MergeCoplanarFaces(double tolerance) => false;
    public Brep RemoveHoles(double tolerance) => null;
    // Brep builders: the kernel's work, not rebuilt; they fail as RhinoCommon does.
    public static Brep[] CreatePlanarBreps(Curve inputLoop, double tolerance) => null;
    public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops) => null;
    public static Brep[] CreatePlanarBreps(IEnumerable<Curve> inputLoops, double tolerance) => null;
    public static Brep[] CreateFromLoft(IEnumerable<Curve> curves, Point3d start, Point3d end, LoftType loftType, bool closed) => new Brep[0];
    public static Brep CreateEdgeSurface(IEnumerable<Curve> curves) => null;
    public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, double tolerance) => null;
    public static Brep CreateFromCornerPoints(Point3d corner1, Point3d corner2, Point3d corner3, Point3d corner4, double tolerance) => null;
    public static Brep CreateFromSurface(Surface surface) => null;
    public static Brep[] JoinBreps(IEnumerable<Brep> brepsToJoin, double tolerance) => null;
    public static Brep MergeBreps(IEnumerable<Brep> brepsToMerge, double tolerance) => null;
  }

  public class BrepFace : Surface
  {
    internal BrepFace() { }
    public int FaceIndex { get; internal set; } = -1;
    public int SurfaceIndex { get; internal set; } = -1;
    public bool OrientationIsReversed { get; set; }
    public BrepLoopList Loops => new BrepLoopList(new List<BrepLoop>());
    public BrepLoop OuterLoop => null;
    public int[] AdjacentEdges() => new int[0];
    public int[] AdjacentFaces() => new int[0];
    public Brep DuplicateFace(bool duplicateMeshes) => null;
    public Brep Split(IEnumerable<Curve> curves, double tolerance) => null;
    public Surface UnderlyingSurface() => null;
    public bool ShrinkFace(ShrinkDisableSide disableSide) => false;
    public enum ShrinkDisableSide { ShrinkAllSides = 0 }
  }

  public class BrepEdge : Curve
  {
    internal BrepEdge() { }
    public int EdgeIndex { get; internal set; } = -1;
    public int TrimCount => 0;
    public double Tolerance { get; set; }
    public BrepVertex StartVertex => null;
    public BrepVertex EndVertex => null;
    public Curve EdgeCurve => null;
    public int[] TrimIndices() => new int[0];
    public int[] AdjacentFaces() => new int[0];
  }

  public class BrepTrim : Curve
  {
    internal BrepTrim() { }
    public BrepEdge Edge => null;
    public BrepLoop Loop => null;
    public BrepTrimType TrimType => BrepTrimType.Unknown;
    public bool IsReversed() => false;
    public void GetTolerances(ref double toleranceU, ref double toleranceV) { }
  }

  public class BrepLoop : GeometryBase
  {
    internal BrepLoop() { }
    public int LoopIndex { get; internal set; } = -1;
    public BrepLoopType LoopType => BrepLoopType.Unknown;
    public BrepFace Face => null;
    public Brep Brep => null;
    public BrepTrimList Trims => new BrepTrimList(new List<BrepTrim>());
    public Curve To3dCurve() => null;
  }

  public class BrepVertex : Point
  {
    internal BrepVertex(Point3d location) : base(location) { }
    public int VertexIndex { get; internal set; } = -1;
  }

  /// <summary>A sweep of shapes along one rail: held settings; the sweep itself is not rebuilt (no Breps).</summary>
  public class SweepOneRail
  {
    public double AngleToleranceRadians { get; set; } = Math.PI / 180.0;
    public bool ClosedSweep { get; set; }
    public bool GlobalShapeBlending { get; set; }
    public int MiterType { get; set; }
    public double SweepTolerance { get; set; } = 0.01;
    public Vector3d RoadlikeUpDirection { get; private set; } = Vector3d.Unset;
    public void SetRoadlikeUpDirection(Vector3d up) => RoadlikeUpDirection = up;
    public Brep[] PerformSweep(Curve rail, Curve crossSection) => new Brep[0];
    public Brep[] PerformSweep(Curve rail, IEnumerable<Curve> crossSections) => new Brep[0];
  }

  /// <summary>Area and centroid: real for closed planar curves (Green's theorem) and plane surfaces; null for Breps and other surfaces.</summary>
  public class AreaMassProperties
  {
    AreaMassProperties(double area, Point3d centroid) { Area = area; Centroid = centroid; }
    public double Area { get; }
    public Point3d Centroid { get; }
    public static AreaMassProperties Compute(Curve closedPlanarCurve) => Compute(closedPlanarCurve, 1e-6);
    public static AreaMassProperties Compute(Curve closedPlanarCurve, double planarTolerance)
    {
      if (closedPlanarCurve == null || !closedPlanarCurve.IsClosed || !closedPlanarCurve.TryGetPlane(out var plane, planarTolerance)) return null;
      if (!closedPlanarCurve.SignedAreaAndCentroid(plane, out double a, out var c)) return null;
      return new AreaMassProperties(Math.Abs(a), c);
    }
    public static AreaMassProperties Compute(Surface surface)
    {
      if (!(surface is PlaneSurface ps) || !ps.IsValid) return null;
      var u = ps.Domain(0); var v = ps.Domain(1);
      return new AreaMassProperties(u.Length * v.Length, ps.PointAt(u.Mid, v.Mid));
    }
    public static AreaMassProperties Compute(Brep brep) => null;
  }

  /// <summary>Volume of Breps: not rebuilt (null).</summary>
  public class VolumeMassProperties
  {
    VolumeMassProperties() { }
    public double Volume => 0;
    public Point3d Centroid => Point3d.Unset;
    public static VolumeMassProperties Compute(Brep brep) => null;
  }
}

namespace Rhino.Geometry.Collections
{
  public class BrepFaceList : IEnumerable<BrepFace>
  {
    readonly List<BrepFace> m;
    internal BrepFaceList(List<BrepFace> faces) { m = faces; }
    public int Count => m.Count;
    public BrepFace this[int index] => m[index];
    public bool ShrinkFaces() => false;
    public bool SplitKinkyFaces() => false;
    public bool SplitFacesAtTangents() => false;
    public IEnumerator<BrepFace> GetEnumerator() => m.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
  public class BrepEdgeList : IEnumerable<BrepEdge>
  {
    readonly List<BrepEdge> m;
    internal BrepEdgeList(List<BrepEdge> edges) { m = edges; }
    public int Count => m.Count;
    public BrepEdge this[int index] => m[index];
    /// <summary>Splitting edges is Brep topology, not rebuilt here: no split (0).</summary>
    public int SplitEdgeAtParameters(int edgeIndex, IEnumerable<double> edgeParameters) => 0;
    public IEnumerator<BrepEdge> GetEnumerator() => m.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
  public class BrepLoopList : IEnumerable<BrepLoop>
  {
    readonly List<BrepLoop> m;
    internal BrepLoopList(List<BrepLoop> loops) { m = loops; }
    public int Count => m.Count;
    public BrepLoop this[int index] => m[index];
    public IEnumerator<BrepLoop> GetEnumerator() => m.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
  public class BrepTrimList : IEnumerable<BrepTrim>
  {
    readonly List<BrepTrim> m;
    internal BrepTrimList(List<BrepTrim> trims) { m = trims; }
    public int Count => m.Count;
    public BrepTrim this[int index] => m[index];
    public IEnumerator<BrepTrim> GetEnumerator() => m.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
  public class BrepSurfaceList : IEnumerable<Surface>
  {
    readonly List<Surface> m;
    internal BrepSurfaceList(List<Surface> surfaces) { m = surfaces; }
    public Surface this[int index] => m[index];
    public IEnumerator<Surface> GetEnumerator() => m.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
  public class BrepVertexList : IEnumerable<BrepVertex>
  {
    readonly List<BrepVertex> m;
    internal BrepVertexList(List<BrepVertex> vertices) { m = vertices; }
    public IEnumerator<BrepVertex> GetEnumerator() => m.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
  public class BrepCurveList : IEnumerable<Curve>
  {
    readonly List<Curve> m;
    internal BrepCurveList(List<Curve> curves) { m = curves; }
    public int Count => m.Count;
    public Curve this[int index] => m[index];
    public IEnumerator<Curve> GetEnumerator() => m.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
