// Stand-in for Karamba3D: materials (an isotropic material with its moduli, specific weight, yield stress).
using System;
using System.Drawing;

namespace Karamba.Materials
{
  public abstract class FemMaterial
  {
    public enum FlowHypothesis { max_principal_stress_criterion }

    protected FemMaterial(string family, string name, Color color)
    {
      this.family = family; this.name = name;
    }
    public string family;
    public string name;
    public Guid guid = Guid.NewGuid();

    /// <summary>Young's modulus in direction i.</summary>
    public abstract double E(int i);
    /// <summary>Out-of-plane shear modulus in direction i.</summary>
    public abstract double G3(int i);
    /// <summary>Specific weight.</summary>
    public abstract double gamma();
    /// <summary>Coefficient of thermal expansion in direction i.</summary>
    public abstract double alphaT(int i);
    public override string ToString() => name;
  }

  /// <summary>The same properties in every direction.</summary>
  public class FemMaterial_Isotrop : FemMaterial
  {
    /// <param name="extra">a further value the callers give as 0; not used here</param>
    public FemMaterial_Isotrop(string family, string name, double E, double G12, double G3, double gamma, double fy, double extra,
      FlowHypothesis flowHypothesis, double alphaT, Color color) : base(family, name, color)
    {
      this.e = E; this.g3 = G3; this.specificWeight = gamma; this.alpha = alphaT;
    }
    readonly double e, g3, specificWeight, alpha;

    public override double E(int i) => e;
    public override double G3(int i) => g3;
    public override double gamma() => specificWeight;
    public override double alphaT(int i) => alpha;
  }
}
