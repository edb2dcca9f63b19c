using System;
using System.Collections.Generic;
using Rhino.Collections;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using ZenviNia.Ifc;

namespace ZenviNia.Geometry
{
  /// <summary>
  /// Base for entities that provide referenceing for Ifc Product instances
  /// </summary>
  public abstract class DispatchDefinition
  {
    /// <summary>
    /// Function assigned that governs whether Element is valid reference
    /// </summary>
    public Func<IfcProduct, bool> DelegateAcceptProductBoundingBoxMid;
    /// <summary>
    /// Function assigned that governs whether Element is valid reference
    /// </summary>
    public Func<IfcElement, bool> DelegateAcceptElementAsIntersect;
    /// <summary>
    /// Function assigned that governs whether Element is to be excluded
    /// </summary>
    public Func<IfcElement, bool> DelegateIsExcludedElement;
    /// <summary>
    /// Name used within Rhino display
    /// </summary>
    public string Name = "";
    /// <summary>
    /// Description used within Rhino display
    /// </summary>
    public string Description = "";
    /// <summary>
    /// In model units; AdjustScale multiplies it with the geometry so the two stay consistent.
    /// </summary>
    internal double searchDistance;
    /// <summary>
    /// Tests whether point is associated with dispatch definition
    /// </summary>
    /// <param name="pt"></param>
    /// <returns></returns>
    public abstract bool testPoint(Point3d pt);
    /// <summary>
    /// Tests whether BoundingBox is disjoint from Definition, within tollerance
    /// </summary>
    /// <param name="boundingBox"></param>
    /// <param name="tol"></param>
    /// <returns></returns>
    public abstract bool IsDisjoint(BoundingBox boundingBox, double tol);
    /// <summary>
    /// Provides Brep(s) defining region of space to return 
    /// </summary>
    /// <param name="boundingBox">BoundingBox provided to further limit region, if empty box provided, implementing methods shoudl return unlimited region</param>
    /// <returns></returns>
    public abstract List<Brep> GetBreps(BoundingBox boundingBox);
    /// <summary>
    /// Returns a new definition with geometry and search distance multiplied by scale; the original
    /// is left as it is.
    /// </summary>
    internal abstract DispatchDefinition AdjustScale(double scale);
    protected DispatchDefinition(double searchDistance)
    {
      this.searchDistance = searchDistance;
    }
    /// <summary>
    /// Copies only Name and Description; the delegates are not carried over to the copy.
    /// </summary>
    protected DispatchDefinition(DispatchDefinition definition, double searchDistance)
    {
      this.Name = definition.Name;
      this.Description = definition.Description;
      this.searchDistance = searchDistance;
    }
    /// <summary>
    /// Name or "Unnamed" if name not set
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      // Empty and null names both show as "Unnamed".
      return string.IsNullOrEmpty(Name) ? "Unnamed" : Name;
    }
  }
}
