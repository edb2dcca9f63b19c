// KarambaModelText: a Karamba model written as plain text, built with the Karamba stand-in's own classes
// (the part Karamba's components play in Grasshopper before a model reaches ZenviNia's components).
//
// One item per line, fields separated by blanks, '#' starts a comment. Numbers use '.' and stand as they
// are, in Karamba's own units. A name is defined on an earlier line than where it is used.
//
//   node X Y Z                               a node; nodes are numbered 0, 1, 2 ... in their order
//   material NAME FAMILY E G GAMMA FY ALPHAT  an isotropic material (E, shear modulus G, specific weight,
//                                            yield stress, thermal expansion)
//   section NAME MATERIAL i H B TW TF R      an I section: height, flange width, web and flange thickness, fillet
//   section NAME MATERIAL box H B T          a box of wall thickness T (T = 0: a solid rectangle)
//   section NAME MATERIAL circle D T         a tube of wall thickness T (T = 0: a solid circle)
//   beam ID N0 N1 SECTION [truss]            a beam from node N0 to node N1; truss: no bending stiffness
//   support N TX TY TZ RX RY RZ              a support at node N; 1 fixed, 0 free
//   gravity LC GX GY GZ                      self weight in load case LC
//   pointload LC N FX FY FZ                  a force at node N
//   lineload LC ID QX QY QZ                  a uniform force per length on beam ID, in global axes
//
// Example: a portal frame
//   node 0 0 0
//   node 0 0 3
//   node 5 0 3
//   node 5 0 0
//   material S235 Steel 21000 8076 78.5 23.5 1.2e-5
//   section HEA200 S235 i 19 20 0.65 1 1.8
//   beam c1 0 1 HEA200
//   beam b1 1 2 HEA200
//   beam c2 3 2 HEA200
//   support 0 1 1 1 1 1 1
//   support 3 1 1 1 1 1 1
//   gravity LC1 0 0 -1
//   lineload LC1 b1 0 0 -5
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using Karamba.CrossSections;
using Karamba.Elements;
using Karamba.Geometry;
using Karamba.Joints;
using Karamba.Loads;
using Karamba.Materials;
using Karamba.Supports;

namespace ZenviNiaHost
{
  public static class KarambaModelText
  {
    public static Karamba.Models.Model Read(string path) => Parse(File.ReadAllLines(path));

    public static Karamba.Models.Model Parse(IEnumerable<string> lines)
    {
      var points = new List<Point3>();
      var materials = new Dictionary<string, FemMaterial>();
      var sections = new Dictionary<string, CroSec>();
      var elements = new List<BuilderElement>();
      var supports = new List<Support>();
      var loads = new List<Load>();
      int number = 0;
      foreach (string raw in lines)
      {
        number++;
        int hash = raw.IndexOf('#');
        string[] f = (hash < 0 ? raw : raw.Substring(0, hash)).Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
        if (f.Length == 0)
          continue;
        try
        {
          switch (f[0])
          {
            case "node":
              Count(f, 4);
              points.Add(new Point3(D(f[1]), D(f[2]), D(f[3])));
              break;
            case "material":
              Count(f, 8);
              materials[f[1]] = new FemMaterial_Isotrop(f[2], f[1], D(f[3]), D(f[4]), D(f[4]), D(f[5]), D(f[6]), 0,
                FemMaterial.FlowHypothesis.max_principal_stress_criterion, D(f[7]), Color.Empty);
              break;
            case "section":
              sections[f[1]] = Section(f, Find(materials, f[2], "material"));
              break;
            case "beam":
              if (f.Length != 5 && !(f.Length == 6 && f[5] == "truss"))
                throw new FormatException("beam ID N0 N1 SECTION [truss]");
              if (elements.Any(e => e.id == f[1]))
                throw new FormatException("beam " + f[1] + " is defined twice");
              elements.Add(new BuilderBeam(Node(f[2], points), Node(f[3], points)) { id = f[1], bending_stiff = f.Length == 5 });
              Find(sections, f[4], "section").AddElemId(f[1]);
              break;
            case "support":
              Count(f, 8);
              int n = Node(f[1], points);
              supports.Add(new Support(n, f.Skip(2).Select(c => c == "1" ? true : c == "0" ? false : throw new FormatException("1 or 0 expected: " + c)).ToList(),
                new Plane3(points[n], Vector3.XAxis, Vector3.YAxis)));
              break;
            case "gravity":
              Count(f, 5);
              loads.Add(new GravityLoad(V(f, 2), f[1]));
              break;
            case "pointload":
              Count(f, 6);
              loads.Add(new PointLoad(Node(f[2], points), V(f, 3), new Vector3(0, 0, 0), f[1], false));
              break;
            case "lineload":
              Count(f, 6);
              if (!elements.Any(e => e.id == f[2]))
                throw new FormatException("no beam " + f[2]);
              loads.Add(new Karamba.Loads.Beam.UniformlyDistLoad_OLD(f[2], V(f, 3), LoadOrientation.global, f[1]));
              break;
            default:
              throw new FormatException("unknown item " + f[0]);
          }
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException)
        {
          throw new FormatException("line " + number + ": " + e.Message, e);
        }
      }
      return new KarambaCommon.Toolkit.ModelBuilder().Assemble(points, elements, supports, loads, sections.Values.ToList(), materials.Values.ToList(), new List<Joint>());
    }

    static CroSec Section(string[] f, FemMaterial material)
    {
      string kind = f.Length > 3 ? f[3] : "";
      if (kind == "i" && f.Length == 9)
        return new CroSec_I("", f[1], "", Color.Empty, material, D(f[4]), D(f[5]), D(f[5]), D(f[7]), D(f[7]), D(f[6]), D(f[8]), 0, 0);
      if (kind == "box" && f.Length == 7)
        return new CroSec_Box("", f[1], "", Color.Empty, material, D(f[4]), D(f[5]), D(f[5]), D(f[6]), D(f[6]), D(f[6]), 0, -1);
      if (kind == "circle" && f.Length == 6)
        return new CroSec_Circle("", f[1], "", Color.Empty, material, D(f[4]), D(f[5]));
      throw new FormatException("section NAME MATERIAL i H B TW TF R | box H B T | circle D T");
    }

    static void Count(string[] f, int count)
    {
      if (f.Length != count)
        throw new FormatException(f[0] + " takes " + (count - 1) + " values");
    }

    static double D(string s) => double.Parse(s, NumberStyles.Float, CultureInfo.InvariantCulture);

    static Vector3 V(string[] f, int i) => new Vector3(D(f[i]), D(f[i + 1]), D(f[i + 2]));

    static int Node(string s, List<Point3> points)
    {
      int n = int.Parse(s, CultureInfo.InvariantCulture);
      if (n < 0 || n >= points.Count)
        throw new FormatException("no node " + n);
      return n;
    }

    static T Find<T>(Dictionary<string, T> items, string name, string what) =>
      items.TryGetValue(name, out T item) ? item : throw new FormatException("no " + what + " " + name);
  }
}
