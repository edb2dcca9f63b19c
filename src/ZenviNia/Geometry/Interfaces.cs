/*
 * Contracts for objects with a Point3d location: tolerance-based coincidence tests, and sorting
 * into octree zones against a branch's bounds and mid-planes.
 */
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
    public interface ICoincident<T>
    {
        bool Coincident(T other, double tol);
        bool Coincident(T other, double xyTol, double zTol);
    }

    public interface ILocation
    {
        Point3d Location { get; }
        OcTreeZone Zone(IOcTreeBranch branch);
    }

    public interface IOcTreeBranch
    {
        double X0 { get; }
        double X1 { get; }
        double Y0 { get; }
        double Y1 { get; }
        double Z0 { get; }
        double Z1 { get; }
        double XMid { get; }
        double YMid { get; }
        double ZMid { get; }
    }

    /// <summary>
    /// The redeclared Coincident matches the inherited signature, so one public method in an
    /// implementer serves both.
    /// </summary>
    public interface NodeGeometry<T> : ICoincident<T>, ILocation
    {
        bool Coincident(T other, double tol);
    }

    public enum OcTreeZone
    {
        A,
        B,
        C,
        D,
        E,
        F,
        G,
        H,
        Multiple,
    }
}
