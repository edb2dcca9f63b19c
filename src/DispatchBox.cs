using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using ZenviNia.Ifc;
using ZenviNia.Geometry;

/// <summary>
/// Entity used to reference Ifc Product instances that overlay defined Box
/// </summary>
internal class DispatchBox : DispatchDefinition
{
  internal Box mBox = Box.Unset;

  internal DispatchBox(Box box, double searchDistance):base(searchDistance)
  {
    // Each interval is grown by searchDistance at both ends, so a 2-unit box with distance 0.1
    // becomes 2.2 units along that axis.
    Interval x = new Interval(box.X.Min - searchDistance, box.X.Max + searchDistance);
    Interval y = new Interval(box.Y.Min - searchDistance, box.Y.Max + searchDistance);
    Interval z = new Interval(box.Z.Min - searchDistance, box.Z.Max + searchDistance);
    this.mBox = new Box(box.Plane, x, y, z);
  }
  private DispatchBox(DispatchBox dispatch, double scale) : 
    base(dispatch, dispatch.searchDistance * scale)
  {
    Box box = dispatch.mBox;
    // Scaling is about the world origin, so the box moves as well as grows, the same as the other
    // definitions.
    box.Transform(Transform.Scale(Point3d.Origin, scale));
    this.mBox = box;
  }
  /// <summary>
  /// Tests whether point is within, or on boundary, of Box
  /// </summary>
  /// <param name="pt"></param>
  /// <returns></returns>
  public override bool testPoint(Point3d pt)
  {
    // Uses the box grown by searchDistance.
    return mBox.Contains(pt);
  }
  /// <summary>
  /// Tests whether BoundingBox intersects Box
  /// The bounding box provided defines the BoundingBox of the object being test, i.e. testing against ProductRep for [Rel]Contained elements,
  /// or ProductRep.BoundingBox for non-contained elements
  /// </summary>
  /// <param name="boundingBox"></param>
  /// <param name="tol"></param>
  /// <returns></returns>
  public override bool IsDisjoint(BoundingBox boundingBox, double tol)
  {
    // Compares against the world-aligned bounding box of a box that may be rotated, so this test
    // is coarse.
    return BasicOpenNurbs.AreBoxesDisjoint(boundingBox, mBox.BoundingBox, tol);
  }
  /// <summary>
  /// Provides Brep representing Region that Dispatch defines
  /// </summary>
  /// <param name="boundingBox"></param>
  /// <returns></returns>
  public override List<Brep> GetBreps(BoundingBox boundingBox)
  {
    return new List<Brep>() { mBox.ToBrep() };
  }

  internal override DispatchDefinition AdjustScale(double scale)
  {
    return new DispatchBox(this, scale);
  }
}
