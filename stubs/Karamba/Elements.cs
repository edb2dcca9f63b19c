// Stand-in for Karamba3D: nodes, supports, joints, and elements - the builders a model is assembled from
// and the elements of an assembled model.
using System;
using System.Collections.Generic;
using System.Linq;
using Karamba.CrossSections;
using Karamba.Geometry;
using Karamba.Joints;
using Karamba.Loads;

namespace Karamba.Nodes
{
  public class Node
  {
    public Node(int ind, Point3 pos) { this.ind = ind; this.pos = pos; }
    public int ind;
    public Point3 pos;
  }
}

namespace Karamba.Supports
{
  /// <summary>A support at a node: six conditions (true = fixed: x, y, z, rx, ry, rz) in the support's plane.</summary>
  public class Support
  {
    public Support(int nodeInd, List<bool> conditions, Plane3 plane)
    {
      if (conditions.Count != 6)
        throw new ArgumentException("A support has six conditions");
      node_ind = nodeInd; Condition = new List<bool>(conditions); _plane = plane;
    }
    public int node_ind;
    public List<bool> Condition { get; }
    /// <summary>Prescribed displacements in the six directions.</summary>
    public List<double> _displacement = new List<double> { 0, 0, 0, 0, 0, 0 };
    readonly Plane3 _plane;
    public Plane3 plane() => _plane;
  }
}

namespace Karamba.Joints
{
  /// <summary>
  /// Releases at the ends of beams: twelve values (six per end: x, y, z, rx, ry, rz); null is rigid,
  /// a value is a spring stiffness (0 = free).
  /// </summary>
  public class Joint
  {
    public Joint(double?[] conditions)
    {
      if (conditions.Length != 12)
        throw new ArgumentException("A joint has twelve conditions");
      this.conditions = (double?[])conditions.Clone();
    }
    readonly double?[] conditions;
    public string name = "";
    public List<string> ElemIds { get; } = new List<string>();
    public void AddElemId(string id)
    {
      if (!ElemIds.Contains(id))
        ElemIds.Add(id);
    }
    /// <summary>The six conditions at end 0 (start) or 1 (end).</summary>
    public List<double?> c_condition(int end) => conditions.Skip(6 * end).Take(6).ToList();
  }
}

namespace Karamba.Elements
{
  public abstract class BuilderElement
  {
    public string id = "";
  }

  /// <summary>A beam between two nodes (by index); without bending stiffness it is a truss.</summary>
  public class BuilderBeam : BuilderElement
  {
    public BuilderBeam(int n0, int n1) { node_inds = new List<int> { n0, n1 }; }
    public List<int> node_inds;
    public bool bending_stiff = true;
  }

  /// <summary>A shell on a mesh; its vertices become nodes when the model is assembled.</summary>
  public class BuilderShell : BuilderElement
  {
    public BuilderShell(Mesh3 mesh) { this.mesh = mesh; }
    public Mesh3 mesh;
  }

  /// <summary>An element of an assembled model.</summary>
  public abstract class ModelElement
  {
    public bool IsActive { get; set; } = true;
    public string id;
    public int ind, fe_id;
    public List<int> node_inds = new List<int>();
    public CroSec crosec;
    /// <summary>Eccentricity in the element's local axes and in global axes.</summary>
    public Vector3 ecce_loc, ecce_glo;
    public List<ElementLoad> Elem_loads { get; } = new List<ElementLoad>();

    /// <summary>
    /// The point one unit along the local z axis from the first node: z is the global Z made perpendicular
    /// to the axis from the first to the last node, or the global X for an element along Z.
    /// </summary>
    public Point3 referencePointOnZAxis(Models.Model model)
    {
      Point3 a = model.nodes[node_inds[0]].pos, b = model.nodes[node_inds[node_inds.Count - 1]].pos;
      Vector3 x = (b - a).Unitized();
      Vector3 up = Math.Abs(x * Vector3.ZAxis) > 1 - 1e-9 ? Vector3.XAxis : Vector3.ZAxis;
      return a + (up - x * (up * x)).Unitized();
    }
  }

  public class ModelBeam : ModelElement
  {
    public Joint joint;
  }

  public class ModelTruss : ModelElement { }

  public class ModelSpring : ModelElement { }

  public class ModelShell : ModelElement { }
}
