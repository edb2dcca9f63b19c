using System;
using System.Collections.Generic;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using ZenviNia.Ifc;

namespace ZenviNia.Geometry
{
  /// <summary>
  /// Entity used to reference Ifc Product instances that overlay defined Brep
  /// </summary>
  public class DispatchBrep : DispatchDefinition
  {
    private List<BoundingBox> mBoundingBoxes = new List<BoundingBox>();
    private List<Brep> mBreps = new List<Brep>();

    /// <summary>
    /// Instantiate a dispatch
    /// </summary>
    /// <param name="brep">Brep defining referenece region</param>
    /// <param name="searchDistance">Search distance for intersections</param>
    public DispatchBrep(Brep brep, double searchDistance):base(searchDistance)
    {
      mBreps.Add(brep);
      BoundingBox bb = brep.GetBoundingBox(true);
      // Inflated by twice the search distance, so the quick box test never rejects a point that
      // the closest-point test would accept.
      bb.Inflate(2* searchDistance);
      mBoundingBoxes.Add(bb);
    }
    private DispatchBrep(DispatchBrep dispatch, double scale) : 
      base(dispatch, dispatch.searchDistance * scale)
    {
      foreach (Brep brep in dispatch.mBreps)
      {
        Brep b = brep.DuplicateBrep();
        b.Scale(scale);
        this.mBreps.Add(b);
        // Inflated by twice the search distance, as in the other constructors.
        BoundingBox bb = b.GetBoundingBox(true);
        bb.Inflate(2 * this.searchDistance);
        this.mBoundingBoxes.Add(bb);
      }
    }
    /// <summary>
    /// mBreps and mBoundingBoxes are filled together; index i in one matches index i in the other.
    /// </summary>
    internal DispatchBrep(IEnumerable<Brep> breps, double searchDistance) : base(searchDistance)
    {
      foreach(Brep brep in breps)
      {
        this.mBreps.Add(brep);
        BoundingBox bb = brep.GetBoundingBox(true);
        bb.Inflate(2 * searchDistance);
        this.mBoundingBoxes.Add(bb);
      }
    }
    /// <summary>
    /// Tests whether point is withing, or on boundary, of Dispatch defined instance
    /// </summary>
    /// <param name="pt"></param>
    /// <returns></returns>
    public override bool testPoint(Point3d pt)
    {
      for(int i=0; i<mBreps.Count; i++)
      {
        // Cheap box test first; the closest-point and inside tests are run only for points inside
        // the inflated box.
        if (mBoundingBoxes[i].Contains(pt))
        {
          Brep b = mBreps[i];
          Point3d ptb = b.ClosestPoint(pt);
          if (ptb.DistanceTo(pt) < searchDistance)
            return true;
          // Catches points deep inside a solid that lie farther than searchDistance from its
          // surface.
          if (b.IsPointInside(pt, this.searchDistance, false))
            return true;
        }
      }
      return false;
    }
    /// <summary>
    /// Tests whether given BoundingBox is disjoint from region defined by dispatch
    /// </summary>
    /// <param name="boundingBox"></param>
    /// <param name="tol"></param>
    /// <returns></returns>
    public override bool IsDisjoint(BoundingBox boundingBox, double tol)
    {
      // Disjoint only if disjoint from every box; an empty list gives true.
      foreach(BoundingBox b in mBoundingBoxes)
      {
        if (BasicOpenNurbs.AreBoxesDisjoint(boundingBox, b, tol))
          continue;
        return false;
      }
      return true;
    }
    /// <summary>
    /// Provides Brep representing Region that Dispatch defines
    /// </summary>
    /// <param name="boundingBox"></param>
    /// <returns></returns>
    public override List<Brep> GetBreps(BoundingBox boundingBox)
    {
      // Returns the internal list itself, so callers that change it change this definition; the
      // box argument is ignored.
      return mBreps;
    }

    internal override DispatchDefinition AdjustScale(double scale)
    {
      return new DispatchBrep(this, scale);
    }
  }
}
