using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.Geometry;

/// <summary>
/// This is a list of point objects with nearest-point lookup and coordinate-ordered sorting.
/// </summary>
internal class PointObjectList : List<PointObject>
{
    /// <summary>
    /// Initializes a new instance.
    /// </summary>
    internal PointObjectList()
    {
        // This is only a preallocation, so more items can still be added.
        Capacity = 64;
    }

    /// <summary>
    /// Initializes a new instance using an array to set the initial items.
    /// </summary>
    internal PointObjectList(PointObject[] items)
    {
        // A null array throws here.
        Capacity = items.Length;
        for (int i = 0; i < items.Length; i++)
        {
            Add(items[i]);
        }
    }
    internal PointObjectList(List<PointObject> items)
    {
        Capacity = items.Count;
        for (int i = 0; i < items.Count; i++)
        {
            Add(items[i]);
        }
    }

    /// <summary>
    /// Converts to an array.
    /// </summary>
    /// <returns>An array of PointObjects.</returns>
    internal PointObject[] ToPointArray()
    {
        PointObject[] points = new PointObject[Count];
        for (int i = 0; i < Count; i++)
        {
            points[i] = this[i];
        }
        return points;
    }

    /// <summary>
    /// Converts to a list of Point3D.
    /// </summary>
    /// <returns>A list of Point3D.</returns>
    internal List<Point3d> GetPointLocations()
    {
        // The result is a fresh list with one location per item, in list order.
        List<Point3d> points = new List<Point3d>();
        for (int i = 0; i < Count; i++)
        {
            points.Add(this[i].PointGeometry.Location);
        }
        return points;
    }

    /// <summary>
    /// Gets the closest point object to a given point.
    /// </summary>
    /// <param name="pnt">The point.</param>
    /// <returns>The closest point.  If the list is empty then null.</returns>
    internal PointObject FindClosestPoint(Point3d pnt)
    {
        if (Count == 0)
        {
            return null;
        }
        Point3d location = this[0].PointGeometry.Location;
        double minDist = location.DistanceTo(pnt);

        PointObject result = this[0];
        for (int i = 1; i < Count; i++)
        {
            location = this[i].PointGeometry.Location;
            double dist = location.DistanceTo(pnt);
            if (dist < minDist)
            {
                minDist = dist;
                result = this[i];
            }
        }
        return result;
    }

    /// <summary>
    /// Gets the closest point to a given point.
    /// </summary>
    /// <param name="pnt">The point.</param>
    /// <returns>The index of the closest point.  If the list is empty then -1.</returns>
    internal int FindClosestIndex(Point3d pnt)
    {
        if (Count == 0)
        {
            return -1;
        }
        Point3d location = this[0].PointGeometry.Location;
        double minDist = location.DistanceTo(pnt);

        int minIndex = 0;
        for (int i = 1; i < Count; i++)
        {
            location = this[i].PointGeometry.Location;
            double dist = location.DistanceTo(pnt);
            if (dist < minDist)
            {
                minDist = dist;
                minIndex = i;
            }
        }
        return minIndex;
    }

    /// <summary>
    /// Sorts the point locations and removes duplicates that are within a given tolerance of each other.
    /// </summary>
    /// <param name="tolerance">The tolerance. Any points closer than this will be removed.</param>
    /// <returns>A list of 3D points without duplicates.</returns>
    internal List<Point3d> CullLocations(double tolerance)
    {
        // Culling works on copied locations, so the point objects in this list are left unchanged.
        return new List<Point3d>(Point3d.SortAndCullPointList(this.GetPointLocations(), tolerance));
    }
    /// <summary>
    /// Sorts the points in the x direction, then the y direction, then the z direction.
    /// </summary>
    internal void SortByPosition()
    {
        // List.Sort is unstable, so points at identical positions may end up in any order.
        base.Sort(CompareAscending);
    }
    /// <summary>
    /// Sorts the points in descending order in the x direction, then the y direction, then the z direction.
    /// </summary>
    internal void SortByPositionDescending()
    {
        base.Sort(CompareDescending);
    }

    /// <summary>
    /// Private method used to sort points.
    /// Order the points in the x direction, then the y direction, then the z direction.
    /// </summary>
    /// <param name="a">Point A.</param>
    /// <param name="b">Point B.</param>
    /// <returns>An integer for use in ordering.</returns>
    private static int CompareAscending(PointObject a, PointObject b)
    {
        Point3d ppA = a.PointGeometry.Location;
        Point3d ppB = b.PointGeometry.Location;
        if (ppA.X < ppB.X)
            return -1;
        if (ppA.X > ppB.X)
            return 1;
        if (ppA.Y < ppB.Y)
            return -1;
        if (ppA.Y > ppB.Y)
            return 1;
        if (ppA.Z < ppB.Z)
            return -1;
        if (ppA.Z > ppB.Z)
            return 1;
        return 0;
    }

    /// <summary>
    /// Private method used to sort points.
    /// Order the points descending in the x direction, then the y direction, then the z direction.
    /// </summary>
    /// <param name="a">Point A.</param>
    /// <param name="b">Point B.</param>
    /// <returns>An integer for use in ordering.</returns>
    private static int CompareDescending(PointObject a, PointObject b)
    {
        Point3d ppA = a.PointGeometry.Location;
        Point3d ppB = b.PointGeometry.Location;
        if (ppA.X > ppB.X)
            return -1;
        if (ppA.X < ppB.X)
            return 1;
        if (ppA.Y > ppB.Y)
            return -1;
        if (ppA.Y < ppB.Y)
            return 1;
        if (ppA.Z > ppB.Z)
            return -1;
        if (ppA.Z < ppB.Z)
            return 1;
        return 0;
    }
}
