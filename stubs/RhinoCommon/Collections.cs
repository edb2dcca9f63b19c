// Stand-in for RhinoCommon (Rhino's API): Rhino.Collections (RhinoList, Point3dList, CurveList) and the
// Polyline built on them, with real math.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace Rhino.Collections
{
  /// <summary>A list with the members Rhino's own list offers.</summary>
  public class RhinoList<T> : IList<T>, IReadOnlyList<T>
  {
    internal List<T> m_items;
    public RhinoList() { m_items = new List<T>(); }
    public RhinoList(int initialCapacity) { m_items = new List<T>(Math.Max(0, initialCapacity)); }
    public RhinoList(IEnumerable<T> collection) { m_items = collection == null ? new List<T>() : new List<T>(collection); }
    public int Count => m_items.Count;
    public bool IsReadOnly => false;
    public T this[int index] { get => m_items[index]; set => m_items[index] = value; }
    public T Last => m_items.Count > 0 ? m_items[m_items.Count - 1] : default(T);
    public void Add(T item) => m_items.Add(item);
    public void AddRange(IEnumerable<T> collection) { if (collection != null) m_items.AddRange(collection.ToList()); }
    public void Insert(int index, T item) => m_items.Insert(index, item);
    public bool Remove(T item) => m_items.Remove(item);
    public void RemoveAt(int index) => m_items.RemoveAt(index);
    public void Clear() => m_items.Clear();
    public bool Contains(T item) => m_items.Contains(item);
    public int IndexOf(T item) => m_items.IndexOf(item);
    public void CopyTo(T[] array, int arrayIndex) => m_items.CopyTo(array, arrayIndex);
    public RhinoList<TOutput> ConvertAll<TOutput>(Converter<T, TOutput> converter) => new RhinoList<TOutput>(m_items.ConvertAll(converter));
    public RhinoList<T> GetRange(int index, int count) => new RhinoList<T>(m_items.GetRange(index, count));
    public void Reverse() => m_items.Reverse();
    public T[] ToArray() => m_items.ToArray();
    public IEnumerator<T> GetEnumerator() => m_items.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => m_items.GetEnumerator();
  }

  public class Point3dList : RhinoList<Point3d>
  {
    public Point3dList() { }
    public Point3dList(int initialCapacity) : base(initialCapacity) { }
    public Point3dList(IEnumerable<Point3d> collection) : base(collection) { }
    public void Add(double x, double y, double z) => Add(new Point3d(x, y, z));
    public BoundingBox BoundingBox => new BoundingBox(m_items);
    /// <summary>The index of the point nearest to testPoint; -1 for an empty list.</summary>
    public int ClosestIndex(Point3d testPoint)
    {
      int best = -1; double d = double.MaxValue;
      for (int i = 0; i < m_items.Count; i++) { double di = m_items[i].DistanceToSquared(testPoint); if (di < d) { d = di; best = i; } }
      return best;
    }
    public void Transform(Transform xform) { for (int i = 0; i < m_items.Count; i++) m_items[i] = xform * m_items[i]; }
  }

  public class CurveList : RhinoList<Curve>
  {
    public CurveList(IEnumerable<Curve> collection) : base(collection) { }
  }
}

namespace Rhino.Geometry
{
  using Rhino.Collections;

  /// <summary>An ordered list of points joined by straight segments.</summary>
  public class Polyline : Point3dList
  {
    public Polyline() { }
    public Polyline(int initialCapacity) : base(initialCapacity) { }
    public Polyline(IEnumerable<Point3d> collection) : base(collection) { }
    public bool IsValid => Count >= 2 && m_items.All(p => p.IsValid) && Length > 0;
    public int SegmentCount => Math.Max(0, Count - 1);
    /// <summary>At least four points and the last one equal to the first.</summary>
    public bool IsClosed => Count >= 4 && m_items[0] == m_items[Count - 1];
    public bool IsClosedWithinTolerance(double tolerance) => Count >= 4 && m_items[0].DistanceTo(m_items[Count - 1]) <= tolerance;
    public double Length { get { double l = 0; for (int i = 1; i < Count; i++) l += m_items[i - 1].DistanceTo(m_items[i]); return l; } }
    public Line SegmentAt(int index) => index < 0 || index >= SegmentCount ? Line.Unset : new Line(m_items[index], m_items[index + 1]);
    /// <summary>Parameter t runs from 0 at the first point to SegmentCount at the last, one per segment (as its PolylineCurve's).</summary>
    public Point3d PointAt(double t) => Count == 1 ? m_items[0] : ToPolylineCurve().PointAt(t);
    public double ClosestParameter(Point3d testPoint)
    {
      if (Count == 1) return 0;
      return ToPolylineCurve().ClosestPoint(testPoint, out double t) ? t : RhinoMath.UnsetValue;
    }
    public Point3d ClosestPoint(Point3d testPoint) => PointAt(ClosestParameter(testPoint));
    /// <summary>The part of the polyline between two parameters (one per segment).</summary>
    public Polyline Trim(Interval domain)
    {
      double t0 = Math.Max(0, domain.Min), t1 = Math.Min(SegmentCount, domain.Max);
      if (Count < 2 || !(t1 > t0)) return new Polyline();
      var r = new Polyline { PointAt(t0) };
      for (int i = (int)Math.Floor(t0) + 1; i < t1; i++) r.Add(m_items[i]);
      r.Add(PointAt(t1));
      return r;
    }
    /// <summary>
    /// Collapses segments shorter than the tolerance: an inner short segment becomes its mid point, one at an end
    /// keeps the end point. Returns the number of segments collapsed.
    /// </summary>
    public int CollapseShortSegments(double tolerance)
    {
      int n = 0;
      for (int i = 0; i < Count - 1 && Count > 2;)
      {
        if (m_items[i].DistanceTo(m_items[i + 1]) >= tolerance) { i++; continue; }
        if (i == 0) m_items.RemoveAt(1);
        else if (i + 1 == Count - 1) m_items.RemoveAt(i);
        else { m_items[i] = 0.5 * (m_items[i] + m_items[i + 1]); m_items.RemoveAt(i + 1); }
        n++;
      }
      return n;
    }
    public Polyline Duplicate() => new Polyline(m_items);
    public PolylineCurve ToPolylineCurve() => new PolylineCurve(m_items);
  }
}
