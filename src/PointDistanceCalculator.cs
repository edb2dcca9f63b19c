using Rhino.Geometry;

/// <summary>
/// Distance from a fixed reference point; CurveUtilities.SimplifyPolyline orders points by it.
/// </summary>
internal class PointDistanceCalculator
{
    internal Point3d Reference;

    internal double DistanceFromReference(Point3d point)
    {
        return Reference.DistanceTo(point);
    }
}
