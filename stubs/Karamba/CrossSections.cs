// Stand-in for Karamba3D: cross sections. A beam section carries its dimensions and the section values
// computed from them (area, shear areas, moments of inertia, torsion constant) in props; a shell section
// its layers; a spring section its six stiffnesses. Fillets and rounded corners are left out of the values.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Karamba.Materials;

namespace Karamba.CrossSections
{
  public abstract class CroSec
  {
    protected CroSec(string family, string name, string country, Color color, FemMaterial material)
    {
      this.name = name; this.material = material;
    }
    public string name;
    public FemMaterial material;
    public Guid guid = Guid.NewGuid();
    /// <summary>Section values by slot (see CroSec_Beam); null for a section that has none.</summary>
    public double?[] props;
    /// <summary>Ids of the elements that use this section.</summary>
    public List<string> ElemIds { get; } = new List<string>();

    public void AddElemId(string id)
    {
      if (!ElemIds.Contains(id))
        ElemIds.Add(id);
    }
    public abstract double getHeight();
    public override string ToString() => GetType().Name + " " + name;
  }

  /// <summary>A beam section; its values sit in props: [1] A, [2] Ay, [3] Az, [4] Iyy, [9] Izz, [13] Ipp.</summary>
  public abstract class CroSec_Beam : CroSec
  {
    protected CroSec_Beam(string family, string name, string country, Color color, FemMaterial material)
      : base(family, name, country, color, material) { props = new double?[14]; }

    public double A { get => props[1] ?? 0; set => props[1] = value; }
    public double Ay { get => props[2] ?? 0; set => props[2] = value; }
    public double Az { get => props[3] ?? 0; set => props[3] = value; }
    public double Iyy { get => props[4] ?? 0; set => props[4] = value; }
    public double Izz { get => props[9] ?? 0; set => props[9] = value; }
    public double Ipp { get => props[13] ?? 0; set => props[13] = value; }

    /// <summary>Area and moments of inertia about the centroid of rectangles (width b along y, depth t along z, centre y, z).</summary>
    protected void SetFromRectangles(params (double b, double t, double y, double z)[] parts)
    {
      A = parts.Sum(p => p.b * p.t);
      double yc = A > 0 ? parts.Sum(p => p.b * p.t * p.y) / A : 0, zc = A > 0 ? parts.Sum(p => p.b * p.t * p.z) / A : 0;
      Iyy = parts.Sum(p => p.b * Math.Pow(p.t, 3) / 12 + p.b * p.t * (p.z - zc) * (p.z - zc));
      Izz = parts.Sum(p => p.t * Math.Pow(p.b, 3) / 12 + p.b * p.t * (p.y - yc) * (p.y - yc));
    }

    /// <summary>Torsion constant of a solid rectangle.</summary>
    protected static double SolidRectangleTorsion(double b, double h)
    {
      double a = Math.Max(b, h), c = Math.Min(b, h);
      return a <= 0 ? 0 : a * Math.Pow(c, 3) * (1.0 / 3 - 0.21 * c / a * (1 - Math.Pow(c / a, 4) / 12));
    }
  }

  /// <summary>An I section: height, upper and lower flange widths and thicknesses, web thickness, fillet radius.</summary>
  public class CroSec_I : CroSec_Beam
  {
    /// <param name="extra1">further dimensions the callers give as 0; not used here</param>
    public CroSec_I(string family, string name, string country, Color color, FemMaterial material, double height, double uf_width, double lf_width,
      double uf_thick, double lf_thick, double w_thick, double fillet_r, double extra1, double extra2)
      : base(family, name, country, color, material)
    {
      SetDimensions(height, uf_width, lf_width, uf_thick, lf_thick, w_thick, fillet_r);
      double hw = height - uf_thick - lf_thick;
      SetFromRectangles((uf_width, uf_thick, 0, height - uf_thick / 2), (lf_width, lf_thick, 0, lf_thick / 2), (w_thick, hw, 0, lf_thick + hw / 2));
      Ipp = (uf_width * Math.Pow(uf_thick, 3) + lf_width * Math.Pow(lf_thick, 3) + hw * Math.Pow(w_thick, 3)) / 3;
      Az = hw * w_thick;
      Ay = uf_width * uf_thick + lf_width * lf_thick;
    }
    protected CroSec_I(string family, string name, string country, Color color, FemMaterial material) : base(family, name, country, color, material) { }

    public double _height, uf_width, lf_width, uf_thick, w_thick, fillet_r;

    protected void SetDimensions(double height, double uf_width, double lf_width, double uf_thick, double lf_thick, double w_thick, double fillet_r)
    {
      _height = height; this.uf_width = uf_width; this.lf_width = lf_width; this.uf_thick = uf_thick;
      this.w_thick = w_thick; this.fillet_r = fillet_r;
    }
    public override double getHeight() => _height;
  }

  /// <summary>A box: flanges of the I's widths and two webs; with no wall thickness, a solid rectangle.</summary>
  public class CroSec_Box : CroSec_I
  {
    /// <param name="extra1">a further dimension the callers give as -1; not used here</param>
    public CroSec_Box(string family, string name, string country, Color color, FemMaterial material, double height, double uf_width, double lf_width,
      double uf_thick, double lf_thick, double w_thick, double fillet_r, double extra1)
      : base(family, name, country, color, material)
    {
      SetDimensions(height, uf_width, lf_width, uf_thick, lf_thick, w_thick, fillet_r);
      if (uf_thick <= 0 && lf_thick <= 0 && w_thick <= 0)
      {
        SetFromRectangles((uf_width, height, 0, height / 2));
        Ipp = SolidRectangleTorsion(uf_width, height);
        Ay = Az = A * 5 / 6;
        return;
      }
      double hw = height - uf_thick - lf_thick, y = (uf_width - w_thick) / 2;
      SetFromRectangles((uf_width, uf_thick, 0, height - uf_thick / 2), (lf_width, lf_thick, 0, lf_thick / 2),
        (w_thick, hw, -y, lf_thick + hw / 2), (w_thick, hw, y, lf_thick + hw / 2));
      // closed thin-walled section: 4 Am² / ∮ds/t along the wall's mid line
      double bm = uf_width - w_thick, hm = height - (uf_thick + lf_thick) / 2;
      Ipp = 4 * bm * bm * hm * hm / (bm / uf_thick + bm / lf_thick + 2 * hm / w_thick);
      Az = 2 * hw * w_thick;
      Ay = uf_width * uf_thick + lf_width * lf_thick;
    }
    protected CroSec_Box(string family, string name, string country, Color color, FemMaterial material) : base(family, name, country, color, material) { }
  }

  /// <summary>A solid trapezoid: height, upper and lower widths.</summary>
  public class CroSec_Trapezoid : CroSec_Box
  {
    public CroSec_Trapezoid(string family, string name, string country, Color color, FemMaterial material, double height, double uf_width, double lf_width)
      : base(family, name, country, color, material)
    {
      SetDimensions(height, uf_width, lf_width, 0, 0, 0, 0);
      double a = uf_width, b = lf_width;
      A = height * (a + b) / 2;
      Iyy = a + b > 0 ? Math.Pow(height, 3) * (a * a + 4 * a * b + b * b) / (36 * (a + b)) : 0;
      Izz = height * (a + b) * (a * a + b * b) / 48;
      Ipp = SolidRectangleTorsion((a + b) / 2, height);
      Ay = Az = A * 5 / 6;
    }
  }

  /// <summary>A circle of the given diameter; hollow with a wall thickness above zero.</summary>
  public class CroSec_Circle : CroSec_Beam
  {
    public CroSec_Circle(string family, string name, string country, Color color, FemMaterial material, double diameter, double thickness)
      : base(family, name, country, color, material)
    {
      this.diameter = diameter; this.thickness = thickness;
      bool hollow = thickness > 0 && 2 * thickness < diameter;
      double d = hollow ? diameter - 2 * thickness : 0;
      A = Math.PI * (diameter * diameter - d * d) / 4;
      Iyy = Izz = Math.PI * (Math.Pow(diameter, 4) - Math.Pow(d, 4)) / 64;
      Ipp = 2 * Iyy;
      Ay = Az = hollow ? A / 2 : A * 0.9;
    }
    readonly double diameter, thickness;
    public override double getHeight() => diameter;
    public double getThickness() => thickness;
  }

  /// <summary>A spring: six stiffnesses (three translational, three rotational) in props.</summary>
  public class CroSec_Spring : CroSec
  {
    public CroSec_Spring(string family, string name, string country, Color color, double?[] stiffnesses)
      : base(family, name, country, color, null)
    {
      if (stiffnesses == null || stiffnesses.Length != 6)
        throw new ArgumentException("A spring has six stiffnesses");
      props = (double?[])stiffnesses.Clone();
    }
    public override double getHeight() => 0;
  }

  /// <summary>One layer of a shell section.</summary>
  public class CroSec_Shell_ElemData
  {
    /// <param name="extra">a further value the callers give as 0; not used here</param>
    public CroSec_Shell_ElemData(double thickness, double extra, FemMaterial material)
    {
      this.thickness = thickness; this.material = material;
    }
    public double thickness;
    public FemMaterial material;
  }

  /// <summary>A shell section: its layers; its height is their total thickness, its material the first layer's.</summary>
  public class CroSec_Shell : CroSec
  {
    public CroSec_Shell(string family, string name, string country, Color color, List<CroSec_Shell_ElemData> elemData)
      : base(family, name, country, color, elemData.Count > 0 ? elemData[0].material : null)
    {
      this.elemData = elemData;
    }
    public List<CroSec_Shell_ElemData> elemData;
    public override double getHeight() => elemData.Sum(e => e.thickness);
  }
}
