// Stand-in for Karamba3D: loads. Each belongs to a load case (LcName); element loads name the element
// they act on; a mesh load spreads a load per area over the vertices of a mesh.
using System;
using System.Collections.Generic;
using Karamba.Geometry;

namespace Karamba.Loads
{
  public enum LoadOrientation { global, local, proj }

  public abstract class Load
  {
    protected Load(string lcName) { LcName = lcName; }
    public string LcName { get; set; }
  }

  /// <summary>Self weight of the whole model, acting along force.</summary>
  public class GravityLoad : Load
  {
    public GravityLoad(Vector3 force, string lcName) : base(lcName) { this.force = force; }
    public Vector3 force;
  }

  public class PointLoad : Load
  {
    public PointLoad(int nodeInd, Vector3 force, Vector3 moment, string lcName, bool local) : base(lcName)
    {
      node_ind = nodeInd; this.force = force; this.moment = moment;
    }
    public int node_ind;
    public Vector3 force, moment;
  }

  /// <summary>A load on one element, named by its id.</summary>
  public abstract class ElementLoad : Load
  {
    protected ElementLoad(string elemId, string lcName) : base(lcName) { ElemId = elemId; }
    public string ElemId { get; set; }
  }

  /// <summary>An initial strain and curvature of an element.</summary>
  public class StrainLoad : ElementLoad
  {
    public StrainLoad(string elemId, Vector3 strain, Vector3 curvature, string lcName) : base(elemId, lcName)
    {
      this.strain = strain;
    }
    public Vector3 strain;
  }

  /// <summary>Loads per area on a mesh, turned into loads at its vertices.</summary>
  public class MeshUnitLoad
  {
    public MeshUnitLoad(IMesh mesh, LoadOrientation orientation, List<Vector3> loads, List<bool> flags)
    {
      this.mesh = mesh; this.orientation = orientation; this.loads = loads;
    }
    public IMesh mesh;
    public LoadOrientation orientation;
    /// <summary>Load per area: one for all faces, or one per face.</summary>
    public List<Vector3> loads;
    public List<Vector3> vertexLoads = new List<Vector3>();

    /// <summary>
    /// Each face takes its load times its area (global), times its area projected across the load
    /// (proj), or with the load's x, y, z along the face's first edge, across it and its normal (local);
    /// a third of that goes to each of its vertices.
    /// </summary>
    public void calculateMeshVertexLoads()
    {
      vertexLoads = new List<Vector3>();
      foreach (var v in mesh.Vertices)
        vertexLoads.Add(new Vector3(0, 0, 0));
      for (int i = 0; i < mesh.Faces.Count; i++)
      {
        Face3 f = mesh.Faces[i];
        Vector3 q = loads.Count == 0 ? new Vector3(0, 0, 0) : loads[Math.Min(i, loads.Count - 1)];
        Point3 a = mesh.Vertices[f.A], b = mesh.Vertices[f.B], c = mesh.Vertices[f.C];
        Vector3 n = Vector3.CrossProduct(b - a, c - a);
        double area = n.Length / 2;
        n = n.Unitized();
        Vector3 force;
        if (orientation == LoadOrientation.local)
        {
          Vector3 x = (b - a).Unitized(), y = Vector3.CrossProduct(n, x);
          force = (x * q.X + y * q.Y + n * q.Z) * area;
        }
        else if (orientation == LoadOrientation.proj)
          force = q * (area * Math.Abs(n * q.Unitized()));
        else
          force = q * area;
        foreach (int k in new[] { f.A, f.B, f.C })
          vertexLoads[k] = vertexLoads[k] + force * (1.0 / 3);
      }
    }
  }

  /// <summary>Where a mesh load acts: points, element ids and the unit load that spreads it.</summary>
  public class ModelUnitLoads
  {
    public ModelUnitLoads(List<Point3> points, List<string> elemIds, MeshUnitLoad meshUnitLoad)
    {
      this.meshUnitLoad = meshUnitLoad;
    }
    public MeshUnitLoad meshUnitLoad;
  }

  public class MeshLoad : Load
  {
    public MeshLoad(List<Vector3> loads, string lcName) : base(lcName) { this.loads = loads; }
    public List<Vector3> loads;
    public ModelUnitLoads modelUnitLoads;
    public void SetModelUnitLoads(ModelUnitLoads unitLoads) => modelUnitLoads = unitLoads;
  }
}

namespace Karamba.Loads.Beam
{
  public abstract class DistributedLoad : ElementLoad
  {
    protected DistributedLoad(string elemId, string lcName) : base(elemId, lcName) { }
  }

  /// <summary>A force per length along Direction, with Values at relative Positions (0 start, 1 end) of the element.</summary>
  public class DistributedForce : DistributedLoad
  {
    public DistributedForce(string elemId, Vector3 direction, List<double> positions, List<double> values, LoadOrientation orientation, string lcName)
      : base(elemId, lcName)
    {
      if (positions.Count != values.Count)
        throw new ArgumentException("One value per position");
      Direction = direction; Positions = positions; Values = values; LoadOrientation = orientation;
    }
    public List<double> Positions { get; }
    public List<double> Values { get; }
    public Vector3 Direction { get; }
    public LoadOrientation LoadOrientation { get; }
  }

  /// <summary>A constant force per length over the whole element.</summary>
  public class UniformlyDistLoad_OLD : ElementLoad
  {
    public UniformlyDistLoad_OLD(string elemId, Vector3 load, LoadOrientation orientation, string lcName) : base(elemId, lcName)
    {
      Load = load; LoadOrientation = orientation;
    }
    public Vector3 Load { get; }
    public LoadOrientation LoadOrientation { get; }
  }

  /// <summary>A force at a relative Position (0 start, 1 end) of the element.</summary>
  public class ConcentratedForce : ElementLoad
  {
    public ConcentratedForce(string elemId, Vector3 values, double position, string lcName) : base(elemId, lcName)
    {
      Values = values; Position = position;
    }
    public Vector3 Values { get; }
    public double Position { get; }
  }
}
