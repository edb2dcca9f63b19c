// Stand-in for RhinoCommon (Rhino's API): Mesh as vertex and face lists, with its normals, topology (vertices
// merged by location, edges between them), ngons, and the data-structure operations called on it; planar
// polygons are triangulated by ear clipping. Meshing a Brep and quad remeshing are kernel operations that are
// not rebuilt: they return null, as RhinoCommon does on failure.
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry.Collections;

namespace Rhino.Geometry
{
  /// <summary>
  /// Keeps a mesh as lists of vertices, faces, vertex and face normals, ngons and colours inside
  /// Mesh, and the collection classes below are thin views that read and write those lists
  /// directly. Most writes to vertices or faces end in Changed, which bumps the version, drops the
  /// cached topology and clears face normals. The next Topo access then rebuilds the
  /// location-merged vertices, edges and edge-to-face lists from scratch. UnifyNormals, Unweld,
  /// GetNakedEdges, ConvertTrianglesToQuads and AddPlanarNgons all walk that topology. Polygon
  /// meshing projects loops into a plane, splices each hole into the outer ring through a bridge
  /// edge, then clips ears from the ring.
  /// </summary>
  public struct MeshFace
  {
    public MeshFace(int a, int b, int c) { A = a; B = b; C = c; D = c; }
    public MeshFace(int a, int b, int c, int d) { A = a; B = b; C = c; D = d; }
    public static MeshFace Unset => new MeshFace(-1, -1, -1, -1);
    public int A { get; set; }
    public int B { get; set; }
    public int C { get; set; }
    public int D { get; set; }
    public bool IsTriangle => C == D;
    public bool IsQuad => C != D;
    public bool IsValid() => A >= 0 && B >= 0 && C >= 0 && D >= 0 && A != B && B != C && C != A && (IsTriangle || (D != A && D != B));
    public bool IsValid(int vertexCount) => IsValid() && A < vertexCount && B < vertexCount && C < vertexCount && D < vertexCount;
    public MeshFace Flip() => IsTriangle ? new MeshFace(A, C, B) : new MeshFace(A, D, C, B);
    internal int[] Corners => IsTriangle ? new[] { A, B, C } : new[] { A, B, C, D };
  }

  public struct IndexPair
  {
    public IndexPair(int i, int j) { I = i; J = j; }
    public int I { get; set; }
    public int J { get; set; }
  }

  /// <summary>An n-gon: an outer boundary of mesh vertices over a set of mesh faces.</summary>
  public class MeshNgon
  {
    uint[] m_boundary, m_faces;
    MeshNgon(uint[] boundary, uint[] faces) { m_boundary = boundary; m_faces = faces; }
    public static MeshNgon Create(IList<int> meshVertexIndexList, IList<int> meshFaceIndexList)
      => meshVertexIndexList == null || meshFaceIndexList == null ? null : new MeshNgon(meshVertexIndexList.Select(i => (uint)i).ToArray(), meshFaceIndexList.Select(i => (uint)i).ToArray());
    public uint[] BoundaryVertexIndexList() => (uint[])m_boundary.Clone();
    public uint[] FaceIndexList() => (uint[])m_faces.Clone();
    internal MeshNgon Offset(int vertexOffset, int faceOffset) => new MeshNgon(m_boundary.Select(v => (uint)(v + vertexOffset)).ToArray(), m_faces.Select(f => (uint)(f + faceOffset)).ToArray());
  }

  /// <summary>Settings for meshing Breps (held; meshing Breps is not rebuilt here).</summary>
  public class MeshingParameters
  {
    public static MeshingParameters Minimal => new MeshingParameters { JaggedSeams = true, RefineGrid = false, SimplePlanes = true, GridMinCount = 16, GridAngle = 0, GridAspectRatio = 6 };
    public bool ComputeCurvature { get; set; }
    public double GridAmplification { get; set; } = 1.0;
    public double GridAngle { get; set; } = 20.0 * Math.PI / 180.0;
    public double GridAspectRatio { get; set; } = 6.0;
    public int GridMaxCount { get; set; }
    public int GridMinCount { get; set; }
    public bool JaggedSeams { get; set; }
    public double MaximumEdgeLength { get; set; }
    public double MinimumEdgeLength { get; set; } = 0.0001;
    public double MinimumTolerance { get; set; }
    public bool RefineGrid { get; set; } = true;
    public double RelativeTolerance { get; set; }
    public bool SimplePlanes { get; set; }
    public double Tolerance { get; set; }
  }

  /// <summary>
  /// Declares no settings here, while the RhinoCommon class carries quad-remeshing options such as
  /// a target quad count; QuadRemesh ignores whatever is passed.
  /// </summary>
  public class QuadRemeshParameters { }

  public class Mesh : GeometryBase
  {
    internal List<Point3d> m_v = new List<Point3d>();
    internal List<MeshFace> m_f = new List<MeshFace>();
    internal List<Vector3f> m_n = new List<Vector3f>();
    internal List<Vector3f> m_fn = new List<Vector3f>();
    internal List<MeshNgon> m_ngons = new List<MeshNgon>();
    internal List<System.Drawing.Color> m_colors = new List<System.Drawing.Color>();
    internal int m_version;
    Topology m_topo;

    public Mesh() { }
    public MeshVertexList Vertices => new MeshVertexList(this);
    public MeshFaceList Faces => new MeshFaceList(this);
    public MeshVertexNormalList Normals => new MeshVertexNormalList(this);
    public MeshFaceNormalList FaceNormals => new MeshFaceNormalList(this);
    public MeshNgonList Ngons => new MeshNgonList(this);
    public MeshVertexColorList VertexColors => new MeshVertexColorList(this);
    public MeshTopologyVertexList TopologyVertices => new MeshTopologyVertexList(this);
    public MeshTopologyEdgeList TopologyEdges => new MeshTopologyEdgeList(this);

    /// <summary>At least one face; every face valid against the vertex count; normals (if any) one per vertex; ngons within range.</summary>
    public override bool IsValid
      => m_v.Count >= 3 && m_f.Count > 0 && m_f.All(f => f.IsValid(m_v.Count)) && (m_n.Count == 0 || m_n.Count == m_v.Count)
         && m_ngons.All(g => g.FaceIndexList().All(i => i < m_f.Count) && g.BoundaryVertexIndexList().All(i => i < m_v.Count));
    /// <summary>No naked edges: every edge has at least two faces.</summary>
    public bool IsClosed { get { var t = Topo; return m_f.Count > 0 && t.EdgeFaces.All(f => f.Count >= 2); } }
    public Mesh DuplicateMesh() => (Mesh)Duplicate();
    public override GeometryBase Duplicate()
    {
      var m = new Mesh { m_v = m_v.ToList(), m_f = m_f.ToList(), m_n = m_n.ToList(), m_fn = m_fn.ToList(), m_ngons = m_ngons.ToList(), m_colors = m_colors.ToList() };
      return m;
    }
    public override BoundingBox GetBoundingBox(bool accurate) => new BoundingBox(m_v);
    public override bool Transform(Transform xform)
    {
      for (int i = 0; i < m_v.Count; i++) m_v[i] = xform * m_v[i];
      Changed();
      if (m_n.Count > 0) ComputeNormals();
      return true;
    }
    internal void Changed() { m_version++; m_topo = null; m_fn.Clear(); }

    public void Append(Mesh other)
    {
      if (other == null) return;
      if (other == this) other = other.DuplicateMesh();
      int vo = m_v.Count, fo = m_f.Count;
      bool normals = m_n.Count == m_v.Count && other.m_n.Count == other.m_v.Count && (m_v.Count > 0 || other.m_n.Count > 0);
      m_v.AddRange(other.m_v);
      m_f.AddRange(other.m_f.Select(f => new MeshFace(f.A + vo, f.B + vo, f.C + vo, f.D + vo)));
      if (normals) m_n.AddRange(other.m_n); else m_n.Clear();
      if (m_colors.Count == vo && other.m_colors.Count == other.m_v.Count) m_colors.AddRange(other.m_colors); else m_colors.Clear();
      m_ngons.AddRange(other.m_ngons.Select(g => g.Offset(vo, fo)));
      Changed();
    }
    /// <summary>Removes invalid faces and unused vertices.</summary>
    public bool Compact()
    {
      int n = m_f.Count;
      var keep = Enumerable.Range(0, n).Where(i => m_f[i].IsValid(m_v.Count)).ToList();
      if (keep.Count != n) { m_f = keep.Select(i => m_f[i]).ToList(); m_ngons.Clear(); Changed(); }
      Vertices.CullUnused();
      return true;
    }
    public bool Flip(bool vertexNormals, bool faceNormals, bool faceOrientation)
    {
      if (vertexNormals) for (int i = 0; i < m_n.Count; i++) m_n[i] = new Vector3f(-m_n[i].X, -m_n[i].Y, -m_n[i].Z);
      if (faceOrientation)
      {
        for (int i = 0; i < m_f.Count; i++) m_f[i] = m_f[i].Flip();
        m_ngons = m_ngons.Select(g => MeshNgon.Create(g.BoundaryVertexIndexList().Reverse().Select(v => (int)v).ToList(), g.FaceIndexList().Select(f => (int)f).ToList())).ToList();
        m_version++; m_topo = null;
      }
      if (faceNormals) for (int i = 0; i < m_fn.Count; i++) m_fn[i] = new Vector3f(-m_fn[i].X, -m_fn[i].Y, -m_fn[i].Z);
      return true;
    }
    internal Vector3d FaceNormal(MeshFace f)
    {
      var c = f.Corners; var n = new Vector3d();
      for (int i = 0; i < c.Length; i++) n += Vector3d.CrossProduct(new Vector3d(m_v[c[i]]), new Vector3d(m_v[c[(i + 1) % c.Length]]));
      return n;
    }
    static Vector3f UnitF(Vector3d n) { n.Unitize(); return new Vector3f((float)n.X, (float)n.Y, (float)n.Z); }
    internal bool ComputeFaceNormals()
    {
      m_fn = m_f.Select(f => UnitF(FaceNormal(f))).ToList();
      return m_f.Count > 0;
    }
    /// <summary>Vertex normals: the area-weighted normals of the faces around each vertex (face normals too).</summary>
    internal bool ComputeNormals()
    {
      var acc = new Vector3d[m_v.Count];
      foreach (var f in m_f) { if (!f.IsValid(m_v.Count)) continue; var n = FaceNormal(f); foreach (var c in f.Corners) acc[c] += n; }
      m_n = acc.Select(UnitF).ToList();
      ComputeFaceNormals();
      return m_v.Count > 0;
    }
    /// <summary>Turns faces so that neighbours run their shared edge in opposite directions. Returns the number of faces turned.</summary>
    public int UnifyNormals()
    {
      var t = Topo; int flipped = 0;
      var seen = new bool[m_f.Count];
      for (int s = 0; s < m_f.Count; s++)
      {
        if (seen[s]) continue;
        seen[s] = true;
        var queue = new Queue<int>(); queue.Enqueue(s);
        while (queue.Count > 0)
        {
          int f = queue.Dequeue();
          foreach (var e in t.FaceEdges[f])
            foreach (var g in t.EdgeFaces[e])
            {
              if (seen[g]) continue;
              seen[g] = true;
              if (t.Direction(this, f, e) == t.Direction(this, g, e)) { m_f[g] = m_f[g].Flip(); flipped++; }
              queue.Enqueue(g);
            }
        }
      }
      if (flipped > 0) { Changed(); if (m_n.Count > 0) ComputeNormals(); }
      return flipped;
    }
    /// <summary>1 when a closed mesh's faces point out, -1 when in, 0 when it is not closed (sign of the enclosed volume).</summary>
    public int SolidOrientation()
    {
      if (!IsClosed) return 0;
      double v = 0;
      foreach (var f in m_f)
      {
        var c = f.Corners;
        for (int i = 1; i + 1 < c.Length; i++) v += new Vector3d(m_v[c[0]]) * Vector3d.CrossProduct(new Vector3d(m_v[c[i]]), new Vector3d(m_v[c[i + 1]]));
      }
      return v > 0 ? 1 : v < 0 ? -1 : 0;
    }
    /// <summary>Gives faces their own copies of a vertex where the faces around it meet at more than the angle.</summary>
    public void Unweld(double angleToleranceRadians, bool modifyNormals)
    {
      var t = Topo;
      var parent = new Dictionary<(int face, int vertex), (int, int)>();
      (int, int) Find((int, int) k) { while (parent[k] != k) k = parent[k] = parent[parent[k]]; return k; }
      for (int f = 0; f < m_f.Count; f++) foreach (var v in m_f[f].Corners) parent[(f, v)] = (f, v);
      var fn = m_f.Select(FaceNormal).ToList();
      for (int e = 0; e < t.EdgeVertices.Count; e++)
      {
        var faces = t.EdgeFaces[e];
        for (int i = 0; i < faces.Count; i++)
          for (int j = i + 1; j < faces.Count; j++)
          {
            double a = Vector3d.VectorAngle(fn[faces[i]], fn[faces[j]]);
            if (!(a <= angleToleranceRadians)) continue;
            foreach (var tv in new[] { t.EdgeVertices[e].I, t.EdgeVertices[e].J })
              foreach (var vi in m_f[faces[i]].Corners.Where(c => t.VertexTopo[c] == tv))
                if (m_f[faces[j]].Corners.Contains(vi)) parent[Find((faces[i], vi))] = Find((faces[j], vi));
          }
      }
      var newIndex = new Dictionary<(int, int), int>(); var used = new HashSet<int>();
      for (int f = 0; f < m_f.Count; f++)
      {
        var c = m_f[f].Corners; var nc = new int[c.Length];
        for (int k = 0; k < c.Length; k++)
        {
          var root = Find((f, c[k]));
          if (!newIndex.TryGetValue(root, out int idx))
          {
            if (used.Add(c[k])) idx = c[k];
            else { idx = m_v.Count; if (m_colors.Count == m_v.Count) m_colors.Add(m_colors[c[k]]); m_v.Add(m_v[c[k]]); if (m_n.Count > 0) m_n.Add(m_n[c[k]]); }
            newIndex[root] = idx;
          }
          nc[k] = idx;
        }
        m_f[f] = nc.Length == 3 ? new MeshFace(nc[0], nc[1], nc[2]) : new MeshFace(nc[0], nc[1], nc[2], nc[3]);
      }
      Changed();
      if (modifyNormals || m_n.Count > 0) ComputeNormals();
    }
    /// <summary>The outlines of the naked edges (edges with one face), chained in the faces' direction.</summary>
    public Polyline[] GetNakedEdges()
    {
      var t = Topo;
      var next = new Dictionary<int, List<int>>();
      var directed = new List<(int a, int b)>();
      for (int e = 0; e < t.EdgeVertices.Count; e++)
        if (t.EdgeFaces[e].Count == 1)
        {
          var d = t.Direction(this, t.EdgeFaces[e][0], e) ? (t.EdgeVertices[e].I, t.EdgeVertices[e].J) : (t.EdgeVertices[e].J, t.EdgeVertices[e].I);
          directed.Add(d);
        }
      if (directed.Count == 0) return null;
      var outgoing = directed.GroupBy(d => d.a).ToDictionary(g => g.Key, g => new Queue<int>(g.Select(d => d.b)));
      var result = new List<Polyline>();
      foreach (var start in directed)
      {
        if (!outgoing.TryGetValue(start.a, out var q0) || q0.Count == 0 || !q0.Contains(start.b)) continue;
        var pl = new Polyline { t.Locations[start.a] };
        int cur = start.a;
        while (outgoing.TryGetValue(cur, out var q) && q.Count > 0)
        {
          cur = q.Dequeue(); pl.Add(t.Locations[cur]);
          if (cur == start.a) break;
        }
        result.Add(pl);
      }
      return result.ToArray();
    }
    /// <summary>The closest point on the faces (quads as two triangles); the face index, or -1 past maximumDistance (0: no limit).</summary>
    public int ClosestPoint(Point3d testPoint, out Point3d pointOnMesh, double maximumDistance)
    {
      pointOnMesh = Point3d.Unset; int best = -1; double bd = double.MaxValue;
      for (int i = 0; i < m_f.Count; i++)
      {
        var c = m_f[i].Corners; if (!m_f[i].IsValid(m_v.Count)) continue;
        for (int k = 1; k + 1 < c.Length; k++)
        {
          var q = ClosestOnTriangle(testPoint, m_v[c[0]], m_v[c[k]], m_v[c[k + 1]]);
          double d = q.DistanceTo(testPoint);
          if (d < bd) { bd = d; best = i; pointOnMesh = q; }
        }
      }
      if (best >= 0 && maximumDistance > 0 && bd > maximumDistance) { pointOnMesh = Point3d.Unset; return -1; }
      return best;
    }
    static Point3d ClosestOnTriangle(Point3d p, Point3d a, Point3d b, Point3d c)
    {
      var ab = b - a; var ac = c - a; var ap = p - a;
      double d1 = ab * ap, d2 = ac * ap; if (d1 <= 0 && d2 <= 0) return a;
      var bp = p - b; double d3 = ab * bp, d4 = ac * bp; if (d3 >= 0 && d4 <= d3) return b;
      double vc = d1 * d4 - d3 * d2; if (vc <= 0 && d1 >= 0 && d3 <= 0) return a + d1 / (d1 - d3) * ab;
      var cp = p - c; double d5 = ab * cp, d6 = ac * cp; if (d6 >= 0 && d5 <= d6) return c;
      double vb = d5 * d2 - d1 * d6; if (vb <= 0 && d2 >= 0 && d6 <= 0) return a + d2 / (d2 - d6) * ac;
      double va = d3 * d6 - d5 * d4; if (va <= 0 && (d4 - d3) >= 0 && (d5 - d6) >= 0) return b + (d4 - d3) / ((d4 - d3) + (d5 - d6)) * (c - b);
      double den = 1 / (va + vb + vc);
      return a + ab * (vb * den) + ac * (vc * den);
    }
    public IEnumerable<MeshNgon> GetNgonAndFacesEnumerable()
    {
      var inNgon = new HashSet<uint>(m_ngons.SelectMany(g => g.FaceIndexList()));
      foreach (var g in m_ngons) yield return g;
      for (int i = 0; i < m_f.Count; i++) if (!inNgon.Contains((uint)i)) yield return MeshNgon.Create(m_f[i].Corners, new[] { i });
    }

    /// <summary>Quad remeshing is a kernel operation not rebuilt here: null.</summary>
    public Mesh QuadRemesh(QuadRemeshParameters parameters) => null;
    /// <summary>Meshing a Brep is a kernel operation not rebuilt here: null.</summary>
    public static Mesh[] CreateFromBrep(Brep brep, MeshingParameters meshingParameters) => null;
    /// <summary>A closed planar polyline triangulated by ear clipping; null when it cannot be.</summary>
    public static Mesh CreateFromClosedPolyline(Polyline polyline)
    {
      if (polyline == null || !polyline.IsClosed) return null;
      var loop = polyline.Take(polyline.Count - 1).ToList();
      if (!new PolylineCurve(polyline).TryGetPlane(out var plane, 1e-6 * (1 + polyline.BoundingBox.Diagonal.Length))) return null;
      return Triangulate(new List<List<Point3d>> { loop }, null, plane);
    }
    /// <summary>
    /// The region inside the outer loop (the largest) and outside the others, seen in the plane, triangulated by
    /// ear clipping; extra points inside split the triangle they fall in.
    /// </summary>
    public static Mesh CreateFromTessellation(IEnumerable<Point3d> points, IEnumerable<IEnumerable<Point3d>> edges, Plane plane, bool allowNewVertices)
    {
      if (edges == null || !plane.IsValid) return null;
      var loops = edges.Select(e => e.ToList()).Where(l => l.Count >= 3).Select(l => l[0].DistanceTo(l[l.Count - 1]) <= RhinoMath.ZeroTolerance ? l.Take(l.Count - 1).ToList() : l).Where(l => l.Count >= 3).ToList();
      if (loops.Count == 0) return null;
      return Triangulate(loops, points?.ToList(), plane);
    }
    static Mesh Triangulate(List<List<Point3d>> loops, List<Point3d> extra, Plane plane)
    {
      var mesh = new Mesh();
      var uv = new List<Point2d>();
      var loopIdx = new List<List<int>>();
      foreach (var l in loops)
      {
        var idx = new List<int>();
        foreach (var p in l) { plane.ClosestParameter(p, out double u, out double v); idx.Add(mesh.m_v.Count); mesh.m_v.Add(p); uv.Add(new Point2d(u, v)); }
        loopIdx.Add(idx);
      }
      double Area(List<int> l) { double a = 0; for (int i = 0; i < l.Count; i++) { var p = uv[l[i]]; var q = uv[l[(i + 1) % l.Count]]; a += p.X * q.Y - q.X * p.Y; } return a / 2; }
      var outer = loopIdx.OrderByDescending(l => Math.Abs(Area(l))).First();
      if (Area(outer) < 0) outer.Reverse();
      var ring = outer.ToList();
      foreach (var hole in loopIdx.Where(l => l != outer).OrderByDescending(l => l.Max(i => uv[i].X)))
      {
        if (Area(hole) > 0) hole.Reverse();
        if (!Bridge(ring, hole, uv)) return null;
      }
      var tris = EarClip(ring, uv);
      if (tris == null) return null;
      foreach (var t in tris) mesh.m_f.Add(new MeshFace(t.Item1, t.Item2, t.Item3));
      if (extra != null)
        foreach (var p in extra)
        {
          plane.ClosestParameter(p, out double u, out double v); var q = new Point2d(u, v);
          if (mesh.m_v.Any(x => x.DistanceTo(p) <= RhinoMath.SqrtEpsilon)) continue;
          for (int i = 0; i < mesh.m_f.Count; i++)
          {
            var f = mesh.m_f[i];
            if (Cross(uv[f.A], uv[f.B], q) > 0 && Cross(uv[f.B], uv[f.C], q) > 0 && Cross(uv[f.C], uv[f.A], q) > 0)
            {
              int k = mesh.m_v.Count; mesh.m_v.Add(p); uv.Add(q);
              mesh.m_f[i] = new MeshFace(f.A, f.B, k); mesh.m_f.Add(new MeshFace(f.B, f.C, k)); mesh.m_f.Add(new MeshFace(f.C, f.A, k));
              break;
            }
          }
        }
      mesh.Changed();
      return mesh;
    }
    static double Cross(Point2d a, Point2d b, Point2d c) => (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
    static bool InTriangle(Point2d p, Point2d a, Point2d b, Point2d c) => Cross(a, b, p) >= 0 && Cross(b, c, p) >= 0 && Cross(c, a, p) >= 0;
    /// <summary>Joins a clockwise hole into the counter-clockwise ring through a vertex pair that sees each other.</summary>
    static bool Bridge(List<int> ring, List<int> hole, List<Point2d> uv)
    {
      int hm = hole.OrderByDescending(i => uv[i].X).First();
      var m = uv[hm];
      double bestX = double.MaxValue; int edge = -1;
      for (int i = 0; i < ring.Count; i++)
      {
        var a = uv[ring[i]]; var b = uv[ring[(i + 1) % ring.Count]];
        if (a.Y == b.Y || m.Y < Math.Min(a.Y, b.Y) || m.Y > Math.Max(a.Y, b.Y)) continue;
        double x = a.X + (m.Y - a.Y) * (b.X - a.X) / (b.Y - a.Y);
        if (x >= m.X && x < bestX) { bestX = x; edge = i; }
      }
      if (edge < 0) return false;
      int pi = uv[ring[edge]].X > uv[ring[(edge + 1) % ring.Count]].X ? edge : (edge + 1) % ring.Count;
      var hit = new Point2d(bestX, m.Y); var pv = uv[ring[pi]];
      double bestAngle = double.MaxValue;
      for (int i = 0; i < ring.Count; i++)
      {
        var r = uv[ring[i]]; if (i == pi || r.X < m.X) continue;
        var prev = uv[ring[(i + ring.Count - 1) % ring.Count]]; var nxt = uv[ring[(i + 1) % ring.Count]];
        bool reflex = Cross(prev, r, nxt) < 0;
        if (!reflex) continue;
        bool inside = Cross(m, hit, pv) > 0 ? InTriangle(r, m, hit, pv) : InTriangle(r, m, pv, hit);
        if (!inside) continue;
        double ang = Math.Abs(Math.Atan2(r.Y - m.Y, r.X - m.X));
        if (ang < bestAngle) { bestAngle = ang; pi = i; }
      }
      int start = hole.IndexOf(hm);
      var splice = new List<int>();
      for (int k = 0; k <= hole.Count; k++) splice.Add(hole[(start + k) % hole.Count]);
      splice.Add(ring[pi]);
      ring.InsertRange(pi + 1, splice);
      return true;
    }
    static List<Tuple<int, int, int>> EarClip(List<int> ring, List<Point2d> uv)
    {
      var r = ring.ToList(); var tris = new List<Tuple<int, int, int>>();
      double size = ring.Max(i => Math.Max(Math.Abs(uv[i].X), Math.Abs(uv[i].Y))), eps = 1e-14 * (1 + size * size);
      int guard = 0;
      while (r.Count > 3 && guard < 10 * ring.Count * ring.Count + 100)
      {
        bool clipped = false;
        for (int i = 0; i < r.Count && !clipped; i++)
        {
          int ia = r[(i + r.Count - 1) % r.Count], ib = r[i], ic = r[(i + 1) % r.Count];
          var a = uv[ia]; var b = uv[ib]; var c = uv[ic];
          double cr = Cross(a, b, c);
          if (cr <= eps) continue;
          bool ear = true;
          foreach (int j in r)
          {
            if (j == ia || j == ib || j == ic) continue;
            var p = uv[j];
            if ((p.X == a.X && p.Y == a.Y) || (p.X == b.X && p.Y == b.Y) || (p.X == c.X && p.Y == c.Y)) continue;
            if (InTriangle(p, a, b, c)) { ear = false; break; }
          }
          if (!ear) continue;
          tris.Add(Tuple.Create(ia, ib, ic)); r.RemoveAt(i); clipped = true;
        }
        if (!clipped)
        {
          // drop a straight (collinear) vertex; with none left the ring cannot be clipped
          int k = -1;
          for (int i = 0; i < r.Count && k < 0; i++)
            if (Math.Abs(Cross(uv[r[(i + r.Count - 1) % r.Count]], uv[r[i]], uv[r[(i + 1) % r.Count]])) <= eps) k = i;
          if (k < 0) return null;
          r.RemoveAt(k);
        }
        guard++;
      }
      if (r.Count == 3 && Cross(uv[r[0]], uv[r[1]], uv[r[2]]) > 0) tris.Add(Tuple.Create(r[0], r[1], r[2]));
      return tris.Count == 0 ? null : tris;
    }

    internal Topology Topo => m_topo ?? (m_topo = new Topology(this));

    /// <summary>Mesh vertices merged by location (topology vertices) and the edges of the faces between them.</summary>
    internal sealed class Topology
    {
      public int[] VertexTopo;
      public List<Point3d> Locations = new List<Point3d>();
      public List<List<int>> TopoMeshVertices = new List<List<int>>();
      public List<IndexPair> EdgeVertices = new List<IndexPair>();
      public List<List<int>> EdgeFaces = new List<List<int>>();
      public List<List<int>> FaceEdges = new List<List<int>>();
      public Dictionary<(int, int), int> EdgeIndex = new Dictionary<(int, int), int>();
      public Topology(Mesh m)
      {
        VertexTopo = new int[m.m_v.Count];
        var byLocation = new Dictionary<Point3d, int>();
        for (int i = 0; i < m.m_v.Count; i++)
        {
          if (!byLocation.TryGetValue(m.m_v[i], out int t)) { t = Locations.Count; byLocation[m.m_v[i]] = t; Locations.Add(m.m_v[i]); TopoMeshVertices.Add(new List<int>()); }
          VertexTopo[i] = t; TopoMeshVertices[t].Add(i);
        }
        for (int f = 0; f < m.m_f.Count; f++)
        {
          var list = new List<int>(); FaceEdges.Add(list);
          if (!m.m_f[f].IsValid(m.m_v.Count)) continue;
          var c = m.m_f[f].Corners;
          for (int k = 0; k < c.Length; k++)
          {
            int a = VertexTopo[c[k]], b = VertexTopo[c[(k + 1) % c.Length]];
            if (a == b) continue;
            var key = (Math.Min(a, b), Math.Max(a, b));
            if (!EdgeIndex.TryGetValue(key, out int e)) { e = EdgeVertices.Count; EdgeIndex[key] = e; EdgeVertices.Add(new IndexPair(key.Item1, key.Item2)); EdgeFaces.Add(new List<int>()); }
            if (!EdgeFaces[e].Contains(f)) EdgeFaces[e].Add(f);
            list.Add(e);
          }
        }
      }
      /// <summary>Whether the face runs the edge from its I to its J topology vertex.</summary>
      public bool Direction(Mesh m, int face, int edge)
      {
        var c = m.m_f[face].Corners;
        for (int k = 0; k < c.Length; k++)
          if (VertexTopo[c[k]] == EdgeVertices[edge].I && VertexTopo[c[(k + 1) % c.Length]] == EdgeVertices[edge].J) return true;
        return false;
      }
    }
  }
}

namespace Rhino.Geometry.Collections
{
  public class MeshVertexList : IEnumerable<Point3f>
  {
    readonly Mesh m;
    internal MeshVertexList(Mesh mesh) { m = mesh; }
    public int Count => m.m_v.Count;
    public Point3f this[int index] { get => (Point3f)m.m_v[index]; set { m.m_v[index] = value; m.Changed(); } }
    public int Add(Point3d vertex) { m.m_v.Add(vertex); if (m.m_n.Count > 0) m.m_n.Add(new Vector3f()); m.Changed(); return m.m_v.Count - 1; }
    public int Add(Point3f vertex) => Add((Point3d)vertex);
    public int Add(double x, double y, double z) => Add(new Point3d(x, y, z));
    public void AddVertices(IEnumerable<Point3d> vertices) { foreach (var v in vertices) Add(v); }
    public bool SetVertex(int index, Point3d vertex) { if (index < 0 || index >= Count) return false; m.m_v[index] = vertex; m.Changed(); return true; }
    public Point3d[] ToPoint3dArray() => m.m_v.ToArray();
    /// <summary>Removes vertices no face uses and renumbers the faces. Returns the number removed.</summary>
    public int CullUnused()
    {
      var used = new bool[m.m_v.Count];
      foreach (var f in m.m_f) foreach (var c in f.Corners) if (c >= 0 && c < used.Length) used[c] = true;
      int removed = used.Count(u => !u);
      if (removed == 0) return 0;
      var map = new int[used.Length]; var nv = new List<Point3d>(); var nn = new List<Vector3f>();
      for (int i = 0; i < used.Length; i++) { map[i] = used[i] ? nv.Count : -1; if (used[i]) { nv.Add(m.m_v[i]); if (m.m_n.Count == used.Length) nn.Add(m.m_n[i]); } }
      m.m_colors = m.m_colors.Count == used.Length ? m.m_colors.Where((c, i) => used[i]).ToList() : new List<System.Drawing.Color>();
      m.m_v = nv; m.m_n = nn;
      m.m_f = m.m_f.Select(f => f.IsTriangle ? new MeshFace(map[f.A], map[f.B], map[f.C]) : new MeshFace(map[f.A], map[f.B], map[f.C], map[f.D])).ToList();
      m.m_ngons = m.m_ngons.Select(g => MeshNgon.Create(g.BoundaryVertexIndexList().Select(v => map[v]).ToList(), g.FaceIndexList().Select(f => (int)f).ToList())).ToList();
      m.Changed();
      return removed;
    }
    public IEnumerator<Point3f> GetEnumerator() { for (int i = 0; i < Count; i++) yield return this[i]; }
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class MeshFaceList : IEnumerable<MeshFace>
  {
    readonly Mesh m;
    internal MeshFaceList(Mesh mesh) { m = mesh; }
    public int Count => m.m_f.Count;
    public MeshFace this[int index] { get => m.m_f[index]; set { m.m_f[index] = value; m.Changed(); } }
    public int AddFace(MeshFace face) { m.m_f.Add(face); m.Changed(); return m.m_f.Count - 1; }
    public int AddFace(int vertex1, int vertex2, int vertex3) => AddFace(new MeshFace(vertex1, vertex2, vertex3));
    public int AddFace(int vertex1, int vertex2, int vertex3, int vertex4) => AddFace(new MeshFace(vertex1, vertex2, vertex3, vertex4));
    public MeshFace GetFace(int index) => m.m_f[index];
    public bool SetFace(int index, MeshFace face) { if (index < 0 || index >= Count) return false; m.m_f[index] = face; m.Changed(); return true; }
    public bool SetFace(int index, int vertex1, int vertex2, int vertex3) => SetFace(index, new MeshFace(vertex1, vertex2, vertex3));
    public void RemoveAt(int index) { m.m_f.RemoveAt(index); m.m_ngons.Clear(); m.Changed(); }
    public void Clear() { m.m_f.Clear(); m.m_ngons.Clear(); m.Changed(); }
    public Point3d GetFaceCenter(int faceIndex)
    {
      var c = m.m_f[faceIndex].Corners; var s = Point3d.Origin; foreach (var i in c) s += m.m_v[i]; return s / c.Length;
    }
    /// <summary>
    /// Joins pairs of triangles that share an edge into quads where their normals differ by at most the angle and the
    /// shorter diagonal is at least the ratio of the longer.
    /// </summary>
    public bool ConvertTrianglesToQuads(double angleToleranceRadians, double minimumDiagonalLengthRatio)
    {
      var t = m.Topo; var done = new bool[m.m_f.Count]; var replace = new Dictionary<int, MeshFace>(); var remove = new HashSet<int>();
      for (int f = 0; f < m.m_f.Count; f++)
      {
        if (done[f] || !m.m_f[f].IsTriangle || !m.m_f[f].IsValid(m.m_v.Count)) continue;
        foreach (var e in t.FaceEdges[f])
        {
          var other = t.EdgeFaces[e].Where(g => g != f && !done[g] && m.m_f[g].IsTriangle).ToList();
          if (t.EdgeFaces[e].Count != 2 || other.Count != 1) continue;
          int g2 = other[0];
          if (!(Vector3d.VectorAngle(m.FaceNormal(m.m_f[f]), m.FaceNormal(m.m_f[g2])) <= angleToleranceRadians)) continue;
          var a = m.m_f[f].Corners; var b = m.m_f[g2].Corners; var ev = t.EdgeVertices[e];
          bool OnEdge(int v) => t.VertexTopo[v] == ev.I || t.VertexTopo[v] == ev.J;
          int k = Array.FindIndex(a, v => !OnEdge(v)), opp = b.First(v => !OnEdge(v));
          var quad = new MeshFace(a[k], a[(k + 1) % 3], opp, a[(k + 2) % 3]);
          double d1 = m.m_v[quad.A].DistanceTo(m.m_v[quad.C]), d2 = m.m_v[quad.B].DistanceTo(m.m_v[quad.D]);
          if (Math.Min(d1, d2) < minimumDiagonalLengthRatio * Math.Max(d1, d2)) continue;
          replace[f] = quad; remove.Add(g2); done[f] = done[g2] = true; break;
        }
      }
      if (replace.Count == 0) return false;
      m.m_f = Enumerable.Range(0, m.m_f.Count).Where(i => !remove.Contains(i)).Select(i => replace.TryGetValue(i, out var q) ? q : m.m_f[i]).ToList();
      m.m_ngons.Clear(); m.Changed();
      return true;
    }
    public IEnumerator<MeshFace> GetEnumerator() => m.m_f.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>One colour per vertex (when set).</summary>
  public class MeshVertexColorList
  {
    readonly Mesh m;
    internal MeshVertexColorList(Mesh mesh) { m = mesh; }
    public int Add(System.Drawing.Color color) { m.m_colors.Add(color); return m.m_colors.Count - 1; }
  }

  public class MeshVertexNormalList
  {
    readonly Mesh m;
    internal MeshVertexNormalList(Mesh mesh) { m = mesh; }
    public int Count => m.m_n.Count;
    public bool ComputeNormals() => m.ComputeNormals();
  }

  public class MeshFaceNormalList
  {
    readonly Mesh m;
    internal MeshFaceNormalList(Mesh mesh) { m = mesh; }
    public int Count => m.m_fn.Count;
    public Vector3f this[int index] => m.m_fn[index];
    public bool ComputeFaceNormals() => m.ComputeFaceNormals();
  }

  public class MeshNgonList
  {
    readonly Mesh m;
    internal MeshNgonList(Mesh mesh) { m = mesh; }
    public int Count => m.m_ngons.Count;
    public int AddNgon(MeshNgon ngon) { if (ngon == null) return -1; m.m_ngons.Add(ngon); return m.m_ngons.Count - 1; }
    public void Clear() => m.m_ngons.Clear();
    /// <summary>
    /// Groups neighbouring faces that lie in one plane (within tolerance) into ngons, where a group of two or more
    /// faces is bounded by one outline. Returns the number of ngons added.
    /// </summary>
    public int AddPlanarNgons(double planarTolerance)
    {
      var t = m.Topo; var inNgon = new HashSet<int>(m.m_ngons.SelectMany(g => g.FaceIndexList()).Select(i => (int)i));
      var group = new int[m.m_f.Count]; for (int i = 0; i < group.Length; i++) group[i] = -1;
      int added = 0;
      for (int s = 0; s < m.m_f.Count; s++)
      {
        if (group[s] >= 0 || inNgon.Contains(s) || !m.m_f[s].IsValid(m.m_v.Count)) continue;
        var n = m.FaceNormal(m.m_f[s]); if (!n.Unitize()) continue;
        var plane = new Plane(m.m_v[m.m_f[s].A], n);
        var faces = new List<int> { s }; group[s] = s;
        for (int k = 0; k < faces.Count; k++)
          foreach (var e in t.FaceEdges[faces[k]])
            foreach (var g in t.EdgeFaces[e])
            {
              if (group[g] >= 0 || inNgon.Contains(g) || t.EdgeFaces[e].Count != 2) continue;
              var ng = m.FaceNormal(m.m_f[g]); if (!ng.Unitize() || ng * n < 1 - 1e-9) continue;
              if (m.m_f[g].Corners.Any(c => Math.Abs(plane.DistanceTo(m.m_v[c])) > planarTolerance)) continue;
              group[g] = s; faces.Add(g);
            }
        if (faces.Count < 2) continue;
        var set = new HashSet<int>(faces);
        var next = new Dictionary<int, int>(); var meshVertex = new Dictionary<int, int>(); bool simple = true;
        foreach (var f in faces)
        {
          var c = m.m_f[f].Corners;
          for (int k = 0; k < c.Length; k++)
          {
            int a = t.VertexTopo[c[k]], b = t.VertexTopo[c[(k + 1) % c.Length]];
            if (a == b) continue;
            int e = t.EdgeIndex[(Math.Min(a, b), Math.Max(a, b))];
            if (t.EdgeFaces[e].Count(x => set.Contains(x)) != 1) continue;
            if (next.ContainsKey(a)) simple = false;
            next[a] = b; meshVertex[a] = c[k];
          }
        }
        if (!simple || next.Count < 3) continue;
        var loop = new List<int>(); int start = next.Keys.First(), cur = start;
        do { loop.Add(meshVertex[cur]); if (!next.TryGetValue(cur, out cur)) { simple = false; break; } } while (cur != start && loop.Count <= next.Count);
        if (!simple || loop.Count != next.Count) continue;
        m.m_ngons.Add(MeshNgon.Create(loop, faces)); added++;
      }
      return added;
    }
  }

  public class MeshTopologyVertexList
  {
    readonly Mesh m;
    internal MeshTopologyVertexList(Mesh mesh) { m = mesh; }
    public int Count => m.Topo.Locations.Count;
    public Point3f this[int index] => (Point3f)m.Topo.Locations[index];
    public int[] ConnectedTopologyVertices(int topologyVertexIndex)
    {
      var t = m.Topo;
      return t.EdgeVertices.Where(e => e.I == topologyVertexIndex || e.J == topologyVertexIndex).Select(e => e.I == topologyVertexIndex ? e.J : e.I).ToArray();
    }
  }

  public class MeshTopologyEdgeList
  {
    readonly Mesh m;
    internal MeshTopologyEdgeList(Mesh mesh) { m = mesh; }
    public int Count => m.Topo.EdgeVertices.Count;
    public IndexPair GetTopologyVertices(int topologyEdgeIndex) => m.Topo.EdgeVertices[topologyEdgeIndex];
    public Line EdgeLine(int topologyEdgeIndex) { var t = m.Topo; var e = t.EdgeVertices[topologyEdgeIndex]; return new Line(t.Locations[e.I], t.Locations[e.J]); }
    public int[] GetConnectedFaces(int topologyEdgeIndex) => m.Topo.EdgeFaces[topologyEdgeIndex].ToArray();
    public int GetEdgeIndex(int topologyVertex1, int topologyVertex2) => m.Topo.EdgeIndex.TryGetValue((Math.Min(topologyVertex1, topologyVertex2), Math.Max(topologyVertex1, topologyVertex2)), out int e) ? e : -1;
  }
}
