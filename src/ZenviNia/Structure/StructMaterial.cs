/*
 * Describes structural materials: a base record of isotropic mechanical values (E, ν, G, density,
 * thermal expansion, damping, plus yield and hardening data), an elastic isotropic subtype that
 * can be read from a tokenized MATERIAL line, and a fabric subtype with separate stiffnesses in
 * two directions. Materials are built from explicit values, from a catalogue type name through
 * CreateFromName, or from text through getFields and the Parse methods. ToIfcMaterial turns a
 * material into an IfcMaterial and caches it by name in a ModelDictionaries, so each name is
 * exported once per dictionaries instance.
 */
using System;
using System.Collections.Generic;
using ZenviNia.Ifc;
using static ZenviNia.Structure.StructMaterial;

namespace ZenviNia.Structure
{
   public class StructMaterial : StructObj
   {
      #region Fields
      public bool IsCatalouge;
      internal string DescriptionText;
      internal double ElasticModulus;
      internal double PoissonRatioValue = 0.3;
      internal double ShearModulusValue;
      internal double DensityValue;
      internal double ThermalExpansionValue;

      internal double UltimateStrength;
      internal double HardeningModulus;
      internal double StrainHardeningFactor;
      internal double DampingValue;
      internal double YieldStrength;

      /// <summary>
      /// Stays UNDEF unless the catalogue constructor or the typed elastic constructor sets it;
      /// ToIfcMaterial writes its name as the IFC category.
      /// </summary>
      internal MaterialTypes MaterialType = MaterialTypes.UNDEF;
      #endregion

      public double YoungsModulus { get { return ElasticModulus; } set { ElasticModulus = value; } }
      public double ν { get { return PoissonRatioValue; } set { PoissonRatioValue = value; } }
      public double ShearModulus { get { return ShearModulusValue; } set { ShearModulusValue = value; } }
      public double ρ { get { return DensityValue; } set { DensityValue = value; } }
      public double Yield { get { return YieldStrength; } set { YieldStrength = value; } }
      public double α { get { return ThermalExpansionValue; } set { ThermalExpansionValue = value; } }
      public double DampingRatio { get { return DampingValue; } set { DampingValue = value; } }
      public string Description { get { return DescriptionText; } set { DescriptionText = value; } }
      #region Constructors
      public StructMaterial() : base() { }
      public StructMaterial(int id, string name) : base(id, name) { }
      /// <summary>
      /// Builds a catalogue entry named after the enum member, e.g. MaterialTypes.STEEL gives the
      /// name "STEEL"; no mechanical values are set, so E, G, density and the rest stay 0 and ν
      /// stays 0.3.
      /// </summary>
      public StructMaterial(MaterialTypes type) : base()
      {
         ObjectName = type.ToString();
         IsCatalouge = true;
         MaterialType = type;
      }


      public StructMaterial(int id, string Name, double E, double ν, double G, double ρ, double α, double DampingRatio)
           : base(id, Name)
      {
         // A G of zero or below is derived from isotropy as E / (2(1 + ν)); for E = 2.05e11 and ν
         // = 0.3 that is 2.05e11 / 2.6 ≈ 7.88e10.
         ElasticModulus = E; PoissonRatioValue = ν; if (G > 0) ShearModulusValue = G; else ShearModulusValue = E / (2 * (1 + ν)); DensityValue = ρ; ThermalExpansionValue = α;
         DampingValue = DampingRatio;
      }
      #endregion
      #region ToString, Parse
      public static StructMaterial Default()
      {
         // Returns a new instance on every call through the twelve-argument elastic constructor,
         // so yield, ultimate strength, hardening modulus, β and damping are all 0 and the type
         // stays UNDEF.
         return new StructMaterialElasticIso(0, "Default", 2.05e11, 0.3, 2.05e11 / (2 * (1 + 0.3)), 7850, 1.2e-5, 0, 0,0,0,0);
      }
      public static StructMaterial Parse(string str)
      {
         // getFields returns null when the text has no tokens, and parseFields then returns null
         // as well.
         return parseFields(getFields(str));
      }

      public static StructMaterial parseFields(List<string> arrText)
      {
         if (arrText == null)
            return null;
         int type = 0;
         TextParsing.ParseNameAndIndex(arrText[0], ref type);
         return null;
      }
      internal static string[] GetMaterialTypeNames()
      {
         return Enum.GetNames(typeof(MaterialTypes));
      }
      internal static StructMaterial CreateFromName(string name)
      {
         // Names are compared case-insensitively against five of the enum names; any other name
         // that parses as an integer becomes an uncatalogued material with that ID, e.g. "12"
         // gives ID 12 named "Catalogue Material x12", and anything else gives a blank material.
         if (string.Compare("STEEL", name, true) == 0)
            return new StructMaterial(MaterialTypes.STEEL);
         else if (string.Compare("CONCRETE", name, true) == 0)
            return new StructMaterial(MaterialTypes.CONCRETE);
         else if (string.Compare("ALUMINIUM", name, true) == 0)
            return new StructMaterial(MaterialTypes.ALUMINIUM);
         else if (string.Compare("UNDEF", name, true) == 0)
            return new StructMaterial(MaterialTypes.UNDEF);
         else if (string.Compare("TIMBER", name, true) == 0)
            return new StructMaterial(MaterialTypes.TIMBER);
         else
         {
            int i = 0;
            if (Int32.TryParse(name, out i))
               return new StructMaterial(i, "Catalogue Material x" + name);
            else
               return new StructMaterial();
         }
      }
      internal static string MapStandardName(string name)
      {
         // Each branch maps either of two case-insensitive aliases from the string table to one
         // standard name; a name matching none of them is returned unchanged.
         if (string.Compare(StringTable.hdl(11697), name, true) == 0 || string.Compare(StringTable.hdl(11705), name, true) == 0)
            return StringTable.hdl(11881);
         else if (string.Compare(StringTable.hdl(10418), name, true) == 0 || string.Compare(StringTable.hdl(10424), name, true) == 0)
            return StringTable.hdl(10571);
         else if (string.Compare(StringTable.hdl(10588), name, true) == 0 || string.Compare(StringTable.hdl(10584), name, true) == 0)
            return StringTable.hdl(10601);
         else if (string.Compare(StringTable.hdl(10611), name, true) == 0 || string.Compare(StringTable.hdl(10623), name, true) == 0)
            return StringTable.hdl(10616);
         else if (string.Compare(StringTable.hdl(10498), name, true) == 0 || string.Compare(StringTable.hdl(10510), name, true) == 0)
            return StringTable.hdl(10507);
         else if (string.Compare(StringTable.hdl(10513), name, true) == 0 || string.Compare(StringTable.hdl(10525), name, true) == 0)
            return StringTable.hdl(10526);
         return name;
      }
      public override string ToString()
      {
         return ObjectName;
      }
      #endregion
      public enum MaterialTypes
      {
         STEEL,
         CONCRETE,
         ALUMINIUM,
         GLASS,
         TIMBER,
         UNDEF,
         FRP,
         REBAR
      }
      public enum StandardMaterials
      {
         STEEL,
         CONC_SHORT,
         CONC_LONG,
         ALUMINIUM,
         GLASS,           // Glass material
         TIMBER
      }


      internal IfcMaterial ToIfcMaterial(DatabaseIfc model, StructureModel.ModelDictionaries dictionaries)
      {
         string sName = ObjectName;
         // The cache key is only the name, so a later material with the same name but different
         // values receives the IfcMaterial created first.
         if (dictionaries.MaterialsByName.TryGetValue(sName, out IfcMaterial matIFC))
            return matIFC;
         matIFC = new IfcMaterial(model, sName) { Description = DescriptionText, Category = MaterialType.ToString() };
         // Writes E, G, ν, α and density into the IFC mechanical properties; yield and hardening
         // values are not passed.
         matIFC.SetMechanical(0, ElasticModulus, ShearModulusValue, PoissonRatioValue, ThermalExpansionValue, DensityValue, new List<int>());
         dictionaries.MaterialsByName[sName] = matIFC;
         return matIFC;
      }
   }

   public class StructMaterialElasticIso : StructMaterial
   {
      public StructMaterialElasticIso()
            : base()
      { }
      internal StructMaterialElasticIso(int id) : base(id, "") { }
      public StructMaterialElasticIso(int id, string Name, double E, double ν, double G, double ρ, double α, double DampingRatio)
           : base(id, Name, E, ν, G, ρ, α, DampingRatio)
      { }

      /// <summary>
      /// Takes density, thermal expansion and G in a different order from the other constructors
      /// and reorders them when forwarding, then tags the material type.
      /// </summary>
      public StructMaterialElasticIso(int id, string name, MaterialTypes type, double E, double ν, double ρ, double α, double G,
            double DampingRatio)
            : this(id, name, E, ν, G, ρ, α, DampingRatio)
      {
         MaterialType = type;
      }
      /// <summary>
      /// Chains to the eight-argument constructor, so the G ≤ 0 rule still applies, then stores the
      /// plastic data.
      /// </summary>
      public StructMaterialElasticIso(int id, string Name, double E, double ν, double G, double ρ, double α, double Yield,
           double Ultimate, double Eh, double β, double Damp)
           : this(id, Name, E, ν, G, ρ, α, Damp)
      {
         YieldStrength = Yield;
         UltimateStrength = Ultimate;
         HardeningModulus = Eh;
         StrainHardeningFactor = β;
      }


      internal static StructMaterialElasticIso Parse(string str)
      {
         return ParseElasticIsoFields(getFields(str));
      }
      internal static StructMaterialElasticIso ParseElasticIsoFields(List<string> arrText)
      {
         if (arrText == null)
            return null;
         // The first token, cut at its first marker by TruncateAtFirstMarker, must read MATERIAL
         // in any letter case; otherwise null is returned.
         if (string.Compare(TextParsing.TruncateAtFirstMarker(arrText[0]), "MATERIAL", true) != 0)
            return null;
         // Token layout: 1 ID, 2 description, 3 name, then 4 to 13 are E, ν, G, ρ, α, yield,
         // ultimate, hardening modulus, β and damping, parsed with the current number format.
         // Fewer than 14 tokens throws ArgumentOutOfRangeException and a non-numeric value throws
         // FormatException; a G token of 0 is replaced by the isotropic value.
         return new StructMaterialElasticIso(Int32.Parse(arrText[1]), arrText[3], Double.Parse(arrText[4], valleBex.CurrentNumberFormat),
             Double.Parse(arrText[5], valleBex.CurrentNumberFormat), Double.Parse(arrText[6], valleBex.CurrentNumberFormat), Double.Parse(arrText[7], valleBex.CurrentNumberFormat), Double.Parse(arrText[8], valleBex.CurrentNumberFormat),
             Double.Parse(arrText[9], valleBex.CurrentNumberFormat), Double.Parse(arrText[10], valleBex.CurrentNumberFormat), Double.Parse(arrText[11], valleBex.CurrentNumberFormat), Double.Parse(arrText[12], valleBex.CurrentNumberFormat),
             Double.Parse(arrText[13], valleBex.CurrentNumberFormat))
         {
            DescriptionText = arrText[2]
         };
      }

   }
   public class StructMaterialFabric : StructMaterial
   {
      #region Fields
      internal double StiffnessX;
      internal double StiffnessY;
      private bool mCompression;
      #endregion
      #region Constructors
      public StructMaterialFabric() : base() { }
      public StructMaterialFabric(int id, string Name, double Ex, double Ey, double ν, double G, bool compression)
      {
         // Sets the identity fields directly instead of chaining to the base (id, name)
         // constructor, so slashes in the name are kept as given; Ex and Ey go to StiffnessX and
         // StiffnessY while ElasticModulus stays 0.
         Identifier = id; ObjectName = Name; StiffnessX = Ex; StiffnessY = Ey; PoissonRatioValue = ν; ShearModulusValue = G;
         mCompression = compression;
      }

      #endregion
   }
}
