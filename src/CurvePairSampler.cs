using Rhino.Geometry;

/// <summary>
/// The two halves of a curve that CurveUtilities.DivideCurveByLength divides apart, with a point
/// lookup on each for the parameters it gets back.
/// </summary>
internal class CurvePairSampler
{
    internal Curve FirstCurve;
    internal Curve SecondCurve;

    internal Point3d PointOnFirst(double t)
    {
        return FirstCurve.PointAt(t);
    }

    internal Point3d PointOnSecond(double t)
    {
        return SecondCurve.PointAt(t);
    }
}
