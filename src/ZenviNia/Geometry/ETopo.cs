/*
 * Value types pairing integers. ETopoWithV holds an index and a list of ETopo, which only its
 * constructor creates. Each ETopo stores two integers.
 */
using System.Collections.Generic;
using Rhino.DocObjects;
using Rhino.Geometry;
namespace ZenviNia.Geometry
{
  public struct ETopoWithV
  {
    internal List<ETopo> meshFaceVNormals;
    internal int vi;
    internal ETopoWithV(int i)
    {
      vi = i;
      meshFaceVNormals = new List<ETopo>();
    }
  }

  /// <summary>
  /// ETopo
  /// </summary>
  public struct ETopo
  {
    internal int mvi;
    internal int matti;
    internal ETopo(int vi, int atti)
    {
      mvi = vi;
      matti = atti;
    }
  }
}
