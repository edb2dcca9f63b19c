// Stand-in for Karamba3D: the assembled model, its finite-element mesh of shells (namespace feb), and the
// toolkit's model builder that assembles a model from nodes, elements, supports, loads, sections,
// materials and joints.
using System;
using System.Collections.Generic;
using System.Linq;
using Karamba.CrossSections;
using Karamba.Elements;
using Karamba.Geometry;
using Karamba.Joints;
using Karamba.Loads;
using Karamba.Materials;
using Karamba.Supports;

namespace Karamba.Models
{
  public class Model
  {
    /// <summary>Gravity by load case name.</summary>
    public Dictionary<string, GravityLoad> gravities = new Dictionary<string, GravityLoad>();
    public List<FemMaterial> materials = new List<FemMaterial>();
    public List<CroSec> crosecs = new List<CroSec>();
    public List<Nodes.Node> nodes = new List<Nodes.Node>();
    public List<PointLoad> ploads = new List<PointLoad>();
    public List<Support> supports = new List<Support>();
    public List<ModelElement> elems = new List<ModelElement>();
    public feb.Model febmodel = new feb.Model();
    public override string ToString() => "Model: " + nodes.Count + " nodes, " + elems.Count + " elements, " + supports.Count + " supports";
  }
}

namespace feb
{
  public class Node
  {
    readonly int index;
    readonly double px, py, pz;
    public Node(int ind, double x, double y, double z) { index = ind; px = x; py = y; pz = z; }
    public int ind() => index;
    public double x() => px;
    public double y() => py;
    public double z() => pz;
  }

  public class TriMembrane3D
  {
    readonly Node[] nodes;
    public TriMembrane3D(Node n0, Node n1, Node n2) { nodes = new[] { n0, n1, n2 }; }
    public Node node(int i) => nodes[i];
  }

  public class ShellMesh
  {
    public List<TriMembrane3D> elems = new List<TriMembrane3D>();
    public int numberOfElems() => elems.Count;
    public TriMembrane3D elem(int i) => elems[i];
  }

  /// <summary>The finite-element side of a model: the triangle mesh of each shell by the shell's fe_id.</summary>
  public class Model
  {
    public Dictionary<int, ShellMesh> shellMeshes = new Dictionary<int, ShellMesh>();
    public ShellMesh triMesh(int fe_id) => shellMeshes[fe_id];
  }
}

namespace KarambaCommon.Toolkit
{
  /// <summary>Assembles a model: what Karamba's Assemble component does with its inputs.</summary>
  public class ModelBuilder
  {
    /// <summary>Distance within which a shell's mesh vertex is taken to be an existing node.</summary>
    public double Tolerance = 1e-6;

    /// <summary>
    /// Nodes are the points in order; each builder element becomes a model element (a beam, a truss when it
    /// has no bending stiffness, a spring when its section is a spring, a shell with a node per mesh vertex)
    /// and takes the section and joint that list its id; gravity is kept per load case, point loads and the
    /// vertex loads of mesh loads act on nodes, element loads on the elements they name.
    /// </summary>
    public Karamba.Models.Model Assemble(List<Point3> points, List<BuilderElement> elements, List<Support> supports, List<Load> loads,
      List<CroSec> crosecs, List<FemMaterial> materials, List<Joint> joints)
    {
      var model = new Karamba.Models.Model();
      foreach (var p in points)
        model.nodes.Add(new Karamba.Nodes.Node(model.nodes.Count, p));
      for (int i = 0; i < elements.Count; i++)
      {
        BuilderElement builder = elements[i];
        CroSec crosec = crosecs.FirstOrDefault(c => c.ElemIds.Contains(builder.id));
        ModelElement element;
        if (builder is BuilderBeam beam)
        {
          foreach (int n in beam.node_inds)
            CheckNode(model, n, "Element " + builder.id);
          if (crosec is CroSec_Spring)
            element = new ModelSpring();
          else if (!beam.bending_stiff)
            element = new ModelTruss();
          else
            element = new ModelBeam { joint = joints.FirstOrDefault(j => j.ElemIds.Contains(builder.id)) };
          element.node_inds.AddRange(beam.node_inds);
        }
        else if (builder is BuilderShell shell)
        {
          element = new ModelShell();
          var mesh = new feb.ShellMesh();
          var vertexNodes = shell.mesh.Vertices.Select(v => FindOrAddNode(model, v)).ToList();
          foreach (var f in shell.mesh.Faces)
            mesh.elems.Add(new feb.TriMembrane3D(FebNode(vertexNodes[f.A]), FebNode(vertexNodes[f.B]), FebNode(vertexNodes[f.C])));
          element.node_inds.AddRange(vertexNodes.Select(n => n.ind).Distinct());
          model.febmodel.shellMeshes[i] = mesh;
        }
        else
          throw new ArgumentException("Unknown element " + builder.GetType().Name);
        element.id = builder.id;
        element.ind = element.fe_id = i;
        element.crosec = crosec;
        model.elems.Add(element);
      }
      model.crosecs.AddRange(crosecs);
      model.materials.AddRange(materials);
      foreach (var c in crosecs)
        if (c.material != null && !model.materials.Contains(c.material))
          model.materials.Add(c.material);
      foreach (var s in supports)
        CheckNode(model, s.node_ind, "Support");
      model.supports.AddRange(supports);
      foreach (var load in loads)
      {
        if (load is GravityLoad gravity)
          model.gravities[gravity.LcName] = gravity;
        else if (load is PointLoad pload)
        {
          CheckNode(model, pload.node_ind, "Point load");
          model.ploads.Add(pload);
        }
        else if (load is ElementLoad eload)
        {
          var loaded = model.elems.Where(e => e.id == eload.ElemId).ToList();
          if (loaded.Count == 0)
            throw new ArgumentException("Load case " + load.LcName + ": no element " + eload.ElemId);
          foreach (var e in loaded)
            e.Elem_loads.Add(eload);
        }
        else if (load is MeshLoad mload && mload.modelUnitLoads != null)
        {
          MeshUnitLoad unit = mload.modelUnitLoads.meshUnitLoad;
          if (unit.vertexLoads.Count != unit.mesh.Vertices.Count)
            unit.calculateMeshVertexLoads();
          for (int v = 0; v < unit.mesh.Vertices.Count; v++)
            model.ploads.Add(new PointLoad(FindOrAddNode(model, unit.mesh.Vertices[v]).ind, unit.vertexLoads[v], new Vector3(0, 0, 0), mload.LcName, false));
        }
        else
          throw new ArgumentException("Load case " + load.LcName + ": a " + load.GetType().Name + " cannot be assembled");
      }
      return model;
    }

    static void CheckNode(Karamba.Models.Model model, int n, string what)
    {
      if (n < 0 || n >= model.nodes.Count)
        throw new ArgumentException(what + " refers to node " + n + ", which does not exist");
    }

    Karamba.Nodes.Node FindOrAddNode(Karamba.Models.Model model, Point3 p)
    {
      var node = model.nodes.FirstOrDefault(n => n.pos.DistanceTo(p) <= Tolerance);
      if (node == null)
        model.nodes.Add(node = new Karamba.Nodes.Node(model.nodes.Count, p));
      return node;
    }

    static feb.Node FebNode(Karamba.Nodes.Node n) => new feb.Node(n.ind, n.pos.X, n.pos.Y, n.pos.Z);
  }
}
