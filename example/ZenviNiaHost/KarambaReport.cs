/*
 * Turns a telviRaModel's seven lists, or a single converted section, into console lines and an
 * exit code that Program returns as its own. Print walks the lists in a fixed order, printing a
 * count line and then one indented line per item. Describe picks a format by the item's runtime
 * type, unwrapping the GH_Goo wrapper and handing elements, loads and sections to their own
 * formatters. Every number goes through N, so the output does not change with the machine's
 * culture. Both printers return 0 when something was printed and 1 when they got null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Karamba.CrossSections;
using Karamba.Elements;
using Karamba.Loads;
using Karamba.Loads.Beam;
using Karamba.Materials;
using ZenviNia.Structure;

namespace ZenviNiaHost
{
  /// <summary>
  /// Prints what telviRa hands to Grasshopper: an imported Karamba model as the seven lists of the import
  /// components' outputs (points, elements, supports, loads, sections, materials, joints), or a cross section.
  /// </summary>
  public static class KarambaReport
  {
    /// <summary>Prints the model's lists; a null model (the licence check refused) prints "No model". 0 when there is a model.</summary>
    public static int Print(telviRaModel model)
    {
      // A null model gives 1, so the process exits as failed even though nothing threw.
      if (model == null)
      {
        Console.WriteLine("No model");
        return 1;
      }
      // The order of this array is the order of the printed blocks; an empty list still prints its
      // line, e.g. "Joints: 0".
      var lists = new[] { ("Points", model.mPoints), ("Elements", model.mElements), ("Supports", model.mSupports), ("Loads", model.mLoads),
        ("Sections", model.mSections), ("Materials", model.mMaterials), ("Joints", model.mJoints) };
      foreach (var (name, items) in lists)
      {
        Console.WriteLine(name + ": " + items.Count);
        foreach (object item in items)
          Console.WriteLine("  " + Describe(item));
      }
      return 0;
    }

    /// <summary>Prints a converted cross section; null (text that is no profile) prints "No section". 0 when there is one.</summary>
    public static int PrintSection(object section)
    {
      Console.WriteLine(section == null ? "No section" : "Section: " + Describe(section));
      return section == null ? 1 : 0;
    }

    /// <summary>One item of telviRa's lists: a point, or Karamba's object in its Grasshopper wrapper, in Karamba's units.</summary>
    public static string Describe(object item)
    {
      // Cases are tried top to bottom and the first match wins; a wrapper whose value type matches
      // none, or a plain object, falls to ToString, and a null item prints "null".
      switch (item)
      {
        case Rhino.Geometry.Point3d p: return N(p.X, p.Y, p.Z);
        case Grasshopper.Kernel.Types.GH_Goo<BuilderElement> e: return Element(e.Value);
        case Grasshopper.Kernel.Types.GH_Goo<Karamba.Supports.Support> s:
          // The flags become one digit string with no separators, e.g. three fixed translations
          // and three free rotations give "support node 3 111000".
          return "support node " + s.Value.node_ind + " " + string.Concat(s.Value.Condition.Select(c => c ? "1" : "0"));
        case Grasshopper.Kernel.Types.GH_Goo<Load> l: return Load(l.Value);
        case Grasshopper.Kernel.Types.GH_Goo<CroSec> c: return Section(c.Value);
        case Grasshopper.Kernel.Types.GH_Goo<FemMaterial> m:
          // E, G3 and alphaT are all read at index 0.
          return "material " + m.Value.name + " E " + N(m.Value.E(0)) + " G " + N(m.Value.G3(0)) + " gamma " + N(m.Value.gamma()) + " alphaT " + N(m.Value.alphaT(0));
        case Grasshopper.Kernel.Types.GH_Goo<Karamba.Joints.Joint> j:
          // Each slot of the two condition lists prints its number, or "-" when it has none.
          return "joint " + j.Value.name + " " + string.Join(" ", j.Value.ElemIds) + " start " + Conditions(j.Value.c_condition(0)) + " end " + Conditions(j.Value.c_condition(1));
        default: return item?.ToString() ?? "null";
      }
    }

    static string Element(BuilderElement element)
    {
      // A beam without bending stiffness prints as "truss", the same keyword KarambaModelText
      // reads for one.
      if (element is BuilderBeam beam)
        return (beam.bending_stiff ? "beam " : "truss ") + element.id + " nodes " + string.Join(" ", beam.node_inds);
      // A shell prints its face count, then every vertex as x,y,z separated by "; ".
      if (element is BuilderShell shell)
        return "shell " + element.id + " " + shell.mesh.Faces.Count + " faces, vertices " + string.Join("; ", shell.mesh.Vertices.Select(v => N(v.X, v.Y, v.Z)));
      return element.GetType().Name + " " + element.id;
    }

    static string Load(Load load)
    {
      switch (load)
      {
        // Each load line starts with a keyword and the load-case name; a point load prints its
        // moment too, which KarambaModelText always sets to zero.
        case GravityLoad g: return "gravity " + g.LcName + " " + N(g.force.X, g.force.Y, g.force.Z);
        case PointLoad p: return "pointload " + p.LcName + " node " + p.node_ind + " force " + N(p.force.X, p.force.Y, p.force.Z) + " moment " + N(p.moment.X, p.moment.Y, p.moment.Z);
        // The orientation prints as its enum name, e.g. "global" for a load read from the text
        // format.
        case UniformlyDistLoad_OLD u: return "lineload " + u.LcName + " " + u.ElemId + " " + N(u.Load.X, u.Load.Y, u.Load.Z) + " " + u.LoadOrientation;
        case StrainLoad s: return "strainload " + s.LcName + " " + s.ElemId + " " + N(s.strain.X, s.strain.Y, s.strain.Z);
        case MeshLoad m: return "meshload " + m.LcName + " " + string.Join("; ", m.loads.Select(v => N(v.X, v.Y, v.Z)));
        default: return load.GetType().Name + " " + load.LcName;
      }
    }

    static string Section(CroSec crosec)
    {
      // Without a material the suffix is empty, so the section line still prints.
      string material = crosec.material == null ? "" : " material " + crosec.material.name;
      switch (crosec)
      {
        // Only the upper flange thickness is printed as t; KarambaModelText builds a box with all
        // three thicknesses equal, so it stands for the wall.
        case CroSec_Box box: return "box " + box.name + " h " + N(box._height) + " b " + N(box.uf_width) + " t " + N(box.uf_thick) + " A " + N(box.A) + material;
        // Fields print in the order of the text format's i section: H, B, TW, TF, R, then the
        // area.
        case CroSec_I i: return "i " + i.name + " h " + N(i._height) + " b " + N(i.uf_width) + " tw " + N(i.w_thick) + " tf " + N(i.uf_thick) + " r " + N(i.fillet_r) + " A " + N(i.A) + material;
        case CroSec_Circle c: return "circle " + c.name + " d " + N(c.getHeight()) + " t " + N(c.getThickness()) + " A " + N(c.A) + material;
        case CroSec_Shell s: return "shell " + s.name + " t " + N(s.getHeight()) + material;
        default: return crosec.GetType().Name + " " + crosec.name + material;
      }
    }

    /// <summary>
    /// A missing value prints "-", e.g. [0, null, 1.5] gives "0,-,1.5".
    /// </summary>
    static string Conditions(List<double?> conditions) => string.Join(",", conditions.Select(c => c.HasValue ? N(c.Value) : "-"));

    /// <summary>
    /// At most six decimals, trailing zeros dropped, values joined by commas: 21000 gives "21000",
    /// 1.2e-5 gives "0.000012", 0.1234567 gives "0.123457".
    /// </summary>
    static string N(params double[] values) => string.Join(",", values.Select(v => v.ToString("0.######", CultureInfo.InvariantCulture)));
  }
}
