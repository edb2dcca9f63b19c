using System;
using Rhino.Geometry;
namespace ZenviNia.Geometry
{
  /// <summary>
  /// Class that contains item stored in Octree, and location used to determine item within region
  /// </summary>
  public class TreeNode<TItem, TLocation>
    where TItem : IComparable
    where TLocation : NodeGeometry<TLocation>
  {
    internal TItem Item;
    internal TLocation vertex;
    internal TreeNode() { }
    internal TreeNode(TItem i, TLocation l) { Item = i; vertex = l; }
    /// <summary>
    /// Delegates to the location's own zone test, so the zone rules live in the location type and
    /// not in the node.
    /// </summary>
    internal OcTreeZone GetZone(IOcTreeBranch branch) { return vertex.Zone(branch); }
    /// <summary>
    /// Provides description of the item and its location
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      // Throws NullReferenceException if the item or the location is null; the default constructor
      // leaves both unset.
      return Item.ToString() + " " + vertex.ToString();
    }
  }

  /// <summary>
  /// Class providing Octree Location consisting of a Line
  /// </summary>
  public class LineLocation : NodeGeometry<LineLocation>, ICoincident<LineLocation>, ILocation
  {
    /// <summary>
    /// Starts as Line.Unset, so Location and Zone give unset-based results until a line is
    /// assigned.
    /// </summary>
    internal Line line = Line.Unset;
    /// <summary>
    /// Instantiate an Octree Location instance
    /// </summary>
    public LineLocation() { }
    #region ILocation
    /// <summary>
    /// Location of Node used to place in OcTree
    /// </summary>
    public Point3d Location { get { return line.PointAt(0.5); } }
    #endregion
    #region ICoincident
    /// <summary>
    /// Tests to determine whether two LineLocations are equal, either true if both start and end points coincide within tolerance, or vice versa
    /// </summary>
    /// <param name="location"></param>
    /// <param name="tol"></param>
    /// <returns></returns>
    public bool Coincident(LineLocation location, double tol)
    {
      // Direction does not matter: the first test matches From-From and To-To, the second matches
      // the line reversed.
      Line other = location.line;
      if (line.From.DistanceTo(other.From) < tol && line.To.DistanceTo(other.To) < tol)
        return true;
      if (line.From.DistanceTo(other.To) < tol && line.To.DistanceTo(other.From) < tol)
        return true;
      return false;
    }
    /// <summary>
    /// Tests to determine whether two LineLocations are equal in X and Y plane within tolerance
    /// </summary>
    /// <param name="location"></param>
    /// <param name="xyTol">Tolerance to determine whether line is coincident in x and y planes</param>
    /// <param name="zTol">Tolerance to determine whether line is coincident in z plane</param>
    /// <returns></returns>
    public bool Coincident(LineLocation location, double xyTol, double zTol)
    {
      Line other = location.line;
      Point3d a = line.From;
      Point3d b = line.To;
      Point3d c = other.From;
      Point3d d = other.To;
      // Z and XY are checked apart, so a line can pass with a plan offset just under xyTol and a
      // height offset just under zTol at once.
      if (System.Math.Abs(a.Z - c.Z) < zTol && new Point3d(a.X, a.Y, 0).DistanceTo(new Point3d(c.X, c.Y, 0)) < xyTol 
        && System.Math.Abs(b.Z - d.Z) < zTol && new Point3d(b.X, b.Y, 0).DistanceTo(new Point3d(d.X, d.Y, 0)) < xyTol)
        return true;
      // Reversed match: our From against their To, then our To against their From.
      if (System.Math.Abs(a.Z - d.Z) < zTol && new Point3d(a.X, a.Y, 0).DistanceTo(new Point3d(d.X, d.Y, 0)) < xyTol)
      {
        if (System.Math.Abs(b.Z - c.Z) < zTol && new Point3d(b.X, b.Y, 0).DistanceTo(new Point3d(c.X, c.Y, 0)) < xyTol)
          return true;
      }
      return false;
    }
    #endregion
    #region OcTree Division
    /// <summary>
    /// Provides Octree zone of Location, if Location spans more than one returns multiple
    /// </summary>
    /// <param name="branch"></param>
    /// <returns></returns>
    public OcTreeZone Zone(IOcTreeBranch branch)
    {
      Point3d ptFrom = line.From;
      Point3d ptTo = line.To;
      // A line fits one octant only when both ends are on the same side of every mid-plane;
      // otherwise it is Multiple and stays at the branch.
      if (ptFrom.Z <= branch.ZMid)
      {
        if (ptTo.Z > branch.ZMid)
          return OcTreeZone.Multiple;
        if (ptFrom.Y <= branch.YMid)
        {
          if (ptTo.Y > branch.YMid)
            return OcTreeZone.Multiple;
          // An end exactly on XMid counts as the low side here, but the high branch below uses >=,
          // so a To on XMid with From above it still gives B.
          if (ptFrom.X <= branch.XMid)
            return ptTo.X <= branch.XMid ? OcTreeZone.A : OcTreeZone.Multiple;
          else
            return ptTo.X >= branch.XMid ? OcTreeZone.B : OcTreeZone.Multiple;
        }
        else
        {
          // Strict < means a To exactly on YMid is still kept in the upper half when From is above
          // it.
          if (ptTo.Y < branch.YMid)
            return OcTreeZone.Multiple;
          if (ptFrom.X <= branch.XMid)
            return ptTo.X <= branch.XMid ? OcTreeZone.C : OcTreeZone.Multiple;
          else
            return ptTo.X >= branch.XMid ? OcTreeZone.D : OcTreeZone.Multiple;
        }
      }
      else
      {
        // Upper half: a From above ZMid with a To exactly on ZMid is not split off.
        if (ptTo.Z < branch.ZMid)
          return OcTreeZone.Multiple;
        if (ptFrom.Y <= branch.YMid)
        {
          if (ptTo.Y > branch.YMid)
            return OcTreeZone.Multiple;
          if (ptFrom.X <= branch.XMid)
            return ptTo.X <= branch.XMid ? OcTreeZone.E : OcTreeZone.Multiple;
          else
            return ptTo.X >= branch.XMid ? OcTreeZone.F : OcTreeZone.Multiple;
        }
        else
        {
          if (ptTo.Y < branch.YMid)
            return OcTreeZone.Multiple;
          if (ptFrom.X <= branch.XMid)
            return ptTo.X <= branch.XMid ? OcTreeZone.G : OcTreeZone.Multiple;
          else
            return ptTo.X >= branch.XMid ? OcTreeZone.H : OcTreeZone.Multiple;
        }
      }
    }
    #endregion
  }

  /// <summary>
  /// Class providing Octree Location consisting of a zero dimensional Point
  /// </summary>
  public class PointLocation : NodeGeometry<PointLocation>, ICoincident<PointLocation>, ILocation
  {
    /// <summary>
    /// Instantiate an Octree Location instance
    /// </summary>
    public PointLocation(double x, double y, double z) { Location = new Point3d(x, y, z); }
    /// <summary>
    /// Instantiate an Octree Location instance
    /// </summary>
    public PointLocation(Point3d location) { Location = location; }
    #region ILocation
    /// <summary>
    /// Unset until a constructor or the setter assigns a point.
    /// </summary>
    private Point3d mLocation = Point3d.Unset;
    /// <summary>
    /// Location of Node used to place in OcTree
    /// </summary>
    public Point3d Location { get { return mLocation; } set { mLocation = value; } }
    #endregion
    #region ICoincident
    /// <summary>
    /// Tests to determine whether two PointLocations are equal within tolerance
    /// </summary>
    /// <param name="other"></param>
    /// <param name="tol"></param>
    /// <returns></returns>
    public bool Coincident(PointLocation other, double tol) { return (Location.DistanceTo(other.Location) < tol); }
    /// <summary>
    /// Tests to determine whether two PointLocations are equal in X and Y plane within tolerance
    /// </summary>
    /// <param name="location"></param>
    /// <param name="xyTol">Tolerance to determine whether line is coincident in x and y planes</param>
    /// <param name="zTol">Tolerance to determine whether line is coincident in z plane</param>
    /// <returns></returns>
    public bool Coincident(PointLocation location, double xyTol, double zTol)
    {
      Point3d test = location.Location;
      Point3d here = Location;
      // Strict < on both tests: points exactly xyTol apart in plan are not coincident.
      if (System.Math.Abs(test.Z - here.Z) < zTol && new Point3d(here.X, here.Y, 0).DistanceTo(new Point3d(test.X, test.Y, 0.0)) < xyTol)
        return true;
      return false;
    }
    #endregion
    #region OcTree Division
    /// <summary>
    /// Provides Octree zone of Location
    /// </summary>
    /// <param name="branch"></param>
    /// <returns></returns>
    public OcTreeZone Zone(IOcTreeBranch branch)
    {
      Point3d t = Location;
      // Points on a mid-plane always go to the low side, so a point gives exactly one zone and
      // never Multiple.
      if (t.Z <= branch.ZMid)
      {
        if (t.Y <= branch.YMid)
          return (t.X <= branch.XMid) ? OcTreeZone.A : OcTreeZone.B;
        else
          return (t.X <= branch.XMid) ? OcTreeZone.C : OcTreeZone.D;
      }
      else
      {
        if (t.Y <= branch.YMid)
          return (t.X <= branch.XMid) ? OcTreeZone.E : OcTreeZone.F;
        else
          return (t.X <= branch.XMid) ? OcTreeZone.G : OcTreeZone.H;
      }
    }
    #endregion
    /// <summary>
    /// Provides description of the item and its location
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      return Location.ToString();
    }
  }
}
