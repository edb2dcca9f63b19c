using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using ZenviNia.Ifc;

namespace ZenviNia.Geometry
{
  /// <summary>
  /// Entity used to reference Ifc Product instances that overlay defined Plane
  /// </summary>
  public class DispatchHalfSpaced : DispatchDefinition
  {
    /// <summary>
    /// Instantiate a dispatch
    /// </summary>
    /// <param name="plane">Reference Plane</param>
    /// <param name="searchDistance">Search distance for intersections</param>
    public DispatchHalfSpaced(Plane plane, double searchDistance):base(searchDistance)
    {
      // The plane is moved back along its normal by searchDistance, so points up to that distance
      // behind the given plane still test as positive. Example: normal +Z, origin Z=10, distance
      // 0.5 gives a stored origin at Z=9.5.
      this.mPlane = new Plane(plane.Origin - searchDistance * plane.Normal, plane.XAxis, plane.YAxis);
    }
    private DispatchHalfSpaced(DispatchHalfSpaced dispatch, double scale) : 
      base(dispatch, dispatch.searchDistance * scale)
    {
      // The stored origin is already offset and is scaled about the world origin; the axes stay as
      // they are.
      this.mPlane = new Plane(dispatch.mPlane.Origin * scale, dispatch.mPlane.XAxis, dispatch.mPlane.YAxis);
    }
    internal Plane mPlane = Plane.Unset;
    /// <summary>
    /// Tests whether point is on the positive side of defining Plane
    /// </summary>
    /// <param name="pt"></param>
    /// <returns></returns>
    public override bool testPoint(Point3d pt)
    {
      Point3d test = Point3d.Unset;
      // If the remap fails the point is rejected.
      if (this.mPlane.RemapToPlaneSpace(pt, out test))
        return (test.Z > 0);
      return false;
    }
    /// <summary>
    /// Provides Brep representing Region that Dispatch defines
    /// </summary>
    /// <param name="boundingBox"></param>
    /// <returns></returns>
    public override List<Brep> GetBreps(BoundingBox boundingBox)
    {
      // The box limits the size of the plane patch; the result stands for the plane itself, not
      // for a solid half-space.
      return new List<Brep>() { PlaneSurface.CreateThroughBox(mPlane, boundingBox).ToBrep() };
    }
    /// <summary>
    /// Tests whether Given BoundingBox is disjoint from reference region
    /// The bounding box provided defines the BoundingBox of the object being test, i.e. testing against ProductRep for [Rel]Contained elements,
    /// or ProductRep.BoundingBox for non-contained elements
    /// </summary>
    /// <param name="boundingBox"></param>
    /// <param name="tol"></param>
    /// <returns></returns>
    public override bool IsDisjoint(BoundingBox boundingBox, double tol)
    {
      // An invalid box counts as not disjoint, so the product stays a candidate.
      Brep bb = boundingBox.IsValid ? boundingBox.ToBrep() : null;
      if (bb == null)
        return false;
      Curve[] sc;
      Point3d[] pp;
      // Disjoint means the box does not cross the plane, even when the box lies wholly on the
      // positive side.
      return Intersection.BrepPlane(bb, mPlane, tol, out sc, out pp) == false;
    }

    internal override DispatchDefinition AdjustScale(double scale)
    {
      return new DispatchHalfSpaced(this, scale);
    }
  }
}
