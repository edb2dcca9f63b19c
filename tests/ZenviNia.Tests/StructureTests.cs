using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;

namespace ZenviNia.Tests
{
  public class StructureTests
  {
    /// <summary>Each value equal to the expected one up to 1e-12 of its size.</summary>
    static void Near(double[] expected, params double[] actual)
    {
      Assert.Equal(expected.Length, actual.Length);
      for (int k = 0; k < expected.Length; k++)
        Assert.Equal(expected[k], actual[k], Math.Abs(expected[k]) * 1e-12);
    }

    static T Parsed<T>(string text) where T : StructBaseProperties
    {
      var section = Assert.IsType<T>(StructBaseProperties.Parse(text));
      section.computeAttributes();
      return section;
    }

    /// <summary>I: depth, width, flange, web in mm; the I-section formulas (bounding box less the voids beside the web).</summary>
    [Fact]
    public void ISectionFromTextGivesDimensionsAndSectionValues()
    {
      var i = Parsed<StructIProperties>("200X100X10X6");
      Near(new[] { 0.2, 0.1, 0.006, 0.010 }, i.Depth, i.Width, i.WebThickness, i.FlangeThickness);
      Assert.Equal(2 * 0.1 * 0.010 + 0.006 * 0.18, i.CrossSectionArea, 12);
      Assert.Equal((0.1 * Math.Pow(0.2, 3) - 0.094 * Math.Pow(0.18, 3)) / 12, i.MomentOfInertiaY, 12);
      Assert.Equal((2 * 0.010 * Math.Pow(0.1, 3) + 0.18 * Math.Pow(0.006, 3)) / 12, i.MomentOfInertiaZ, 12);
    }

    /// <summary>Tapered I ("CENTROID shape.units start : end"): two I ends in mm, and the section between them.</summary>
    [Fact]
    public void TaperedISectionFromTextGivesBothEndsAndTheSectionBetween()
    {
      var taper = Assert.IsType<StructNonPrismaticProperties>(StructBaseProperties.Parse("CENTROID I.MM 400 200 10 16 : 300 200 10 16"));
      var start = Assert.IsType<StructIProperties>(taper.StartProperties);
      var end = Assert.IsType<StructIProperties>(taper.EndProperties);
      Near(new[] { 0.4, 0.2, 0.010, 0.016 }, start.Depth, start.Width, start.WebThickness, start.FlangeThickness);
      Assert.Equal(0.3, end.Depth, 12);
      end.computeAttributes();
      Assert.Equal(2 * 0.2 * 0.016 + 0.010 * (0.3 - 0.032), end.CrossSectionArea, 12);
      Assert.Equal(0.35, ((StructIProperties)start.extrapSect2d(end, 0.5)).Depth, 12);
      var z = (StructZProperties)new StructZProperties("", 0.2, 0.1, 0.006, 0.01, 0.008, 0.004).extrapSect2d(new StructZProperties("", 0.3, 0.12, 0.006, 0.01, 0.008, 0.004), 0.5);
      Near(new[] { 0.25, 0.11 }, z.Depth, z.Width);
      var u = (StructChannelProperties)new StructChannelProperties("", 0.2, 0.075, 0.008, 0.011).extrapSect2d(new StructChannelProperties("", 0.3, 0.1, 0.008, 0.011), 0.5);
      Near(new[] { 0.25, 0.0875 }, u.Depth, u.Width);
      var asym = (StructAsymmetricIProperties)new StructAsymmetricIProperties("", 0.4, 0.2, 0.3, 0.01, 0.016, 0.02).extrapSect2d(new StructAsymmetricIProperties("", 0.5, 0.3, 0.4, 0.01, 0.016, 0.02), 0.5);
      Near(new[] { 0.45, 0.25, 0.35 }, asym.Depth, asym.FlangeWidthTop, asym.FlangeWidthBottom);
      // an angle keeps its root and edge radii, scaled with the rest
      var angle = new StructAngleProperties("", 0.1, 0.075, 0.008, 0.008, 0.01, 0.005);
      var between = (StructAngleProperties)angle.extrapSect2d(new StructAngleProperties("", 0.12, 0.08, 0.008, 0.008, 0.01, 0.005), 0.5);
      var twice = (StructAngleProperties)angle.scale(2);
      Near(new[] { 0.01, 0.005, 0.02, 0.01 }, between.FilletRadius, between.EdgeRadius, twice.FilletRadius, twice.EdgeRadius);
      // a sloped-flange I made deeper and wider keeps its flange's arc points
      var inu = new StructINUFlange(0.3, 0.125, 0.0108, 0.0162, 0.0108, 0.0065, 0.241, 0.028) { Arc1Y = 0.012, Arc1Z = 0.122, Arc2Y = 0.05, Arc2Z = 0.13, Arc3Y = 0.058, Arc3Z = 0.136, Arc4Y = 0.0625, Arc4Z = 0.14 };
      var deeper = (StructINUFlange)inu.extrapSect2d(1.1);
      Near(new[] { 0.012, 0.122, 0.05, 0.13, 0.058, 0.136, 0.0625, 0.14 }, deeper.Arc1Y, deeper.Arc1Z, deeper.Arc2Y, deeper.Arc2Z, deeper.Arc3Y, deeper.Arc3Z, deeper.Arc4Y, deeper.Arc4Z);
    }

    /// <summary>Hollow rectangles ("RHS_d_b_t", "SHS d x tw x tf x b") and the hollow circle ("CHS d x t", also its own parser), in mm.</summary>
    [Fact]
    public void HollowSectionsFromTextGiveDimensionsAndSectionValues()
    {
      var rhs = Parsed<StructRHSProperties>("RHS_200_100_6");
      Near(new[] { 0.2, 0.1, 0.006, 0.006 }, rhs.Depth, rhs.Width, rhs.WebThickness, rhs.FlangeThickness);
      Assert.Equal(0.2 * 0.1 - 0.188 * 0.088, rhs.CrossSectionArea, 12);
      Assert.Equal((0.1 * Math.Pow(0.2, 3) - 0.088 * Math.Pow(0.188, 3)) / 12, rhs.MomentOfInertiaY, 12);
      Assert.Equal((0.2 * Math.Pow(0.1, 3) - 0.188 * Math.Pow(0.088, 3)) / 12, rhs.MomentOfInertiaZ, 12);

      foreach (string text in new[] { "SHS200x6x8x100", "SHS200x6x8x100x12" })
      {
        var shs = Parsed<StructRHSProperties>(text);
        Near(new[] { 0.2, 0.1, 0.006, 0.008 }, shs.Depth, shs.Width, shs.WebThickness, shs.FlangeThickness);
      }

      foreach (var chs in new[] { Parsed<StructCHSProperties>("CHS114.3x6"), StructCHSProperties.TryParse("CHS114.3x6") })
      {
        chs.computeAttributes();
        Near(new[] { 0.1143, 0.006 }, chs.Diameter, chs.Thickness);
        Assert.Equal(Math.PI * (0.1143 * 0.1143 - 0.1023 * 0.1023) / 4, chs.CrossSectionArea, 12);
        Assert.Equal(Math.PI * (Math.Pow(0.1143, 4) - Math.Pow(0.1023, 4)) / 64, chs.MomentOfInertiaZ, 12);
        Assert.Equal(Math.PI * Math.Pow(0.1083, 3) * 0.006 / 4, chs.TorsionalConstant, 12);
      }
      // a bare diameter behind the "CHS" prefix or before the suffix is a solid circle of that diameter
      Near(new[] { 0.1143, 0.1143 }, Parsed<StructCircProperties>("CHS114.3").Diameter, Parsed<StructCircProperties>("114.3CHS").Diameter);
    }

    /// <summary>Angle ("L a X b X t", and its own "L 90X90X8") and channel ("U d X b X t", and its own "C d x b x tw x tf"), in mm.</summary>
    [Fact]
    public void AngleAndChannelFromTextGiveTheirDimensions()
    {
      var angle = Parsed<StructAngleProperties>("L100X75X8");
      Near(new[] { 0.1, 0.075, 0.008, 0.008 }, angle.Depth, angle.Width, angle.WebThickness, angle.FlangeThickness);
      var equal = new StructAngleProperties("L 90X90X8");
      Near(new[] { 0.09, 0.09, 0.008 }, equal.Depth, equal.Width, equal.FlangeThickness);

      var channel = Parsed<StructChannelProperties>("U200X75X8");
      Near(new[] { 0.2, 0.075, 0.008, 0.008 }, channel.Depth, channel.Width, channel.WebThickness, channel.FlangeThickness);
      var pfc = new StructChannelProperties("C 200x75x8x11");
      Near(new[] { 0.2, 0.075, 0.008, 0.011 }, pfc.Depth, pfc.Width, pfc.WebThickness, pfc.FlangeThickness);
    }

    /// <summary>Each section to its IFC profile, written as a STEP line and read back by Parse, keeps its dimensions (a tapered I with one web comes back as an asymmetric I).</summary>
    [Fact]
    public void SectionToIfcProfileAndBackKeepsItsDimensions()
    {
      var db = new DatabaseIfc(false, ModelView.Ifc4NotAssigned);
      StructBaseProperties Back(StructBaseProperties s)
      {
        IfcProfileDef profile = s.GetIFC(db, 1);
        Assert.NotNull(profile);
        return StructBaseProperties.Parse(profile.StringSTEP());
      }
      var i = Assert.IsType<StructIProperties>(Back(new StructIProperties("", 0.2, 0.1, 0.006, 0.010, 0.012)));
      Near(new[] { 0.2, 0.1, 0.006, 0.010, 0.012 }, i.Depth, i.Width, i.WebThickness, i.FlangeThickness, i.RootRadius);
      var rhs = Assert.IsType<StructRHSProperties>(Back(new StructRHSProperties("", 0.2, 0.1, 0.006, 0.006, 0.012, 0.006)));
      Near(new[] { 0.2, 0.1, 0.006, 0.006, 0.012, 0.006 }, rhs.Depth, rhs.Width, rhs.WebThickness, rhs.FlangeThickness, rhs.r, rhs.InnerRadius);
      var chs = Assert.IsType<StructCHSProperties>(Back(new StructCHSProperties("", 0.1143, 0.006)));
      Near(new[] { 0.1143, 0.006 }, chs.Diameter, chs.Thickness);
      var angle = Assert.IsType<StructAngleProperties>(Back(new StructAngleProperties("", 0.1, 0.075, 0.008, 0.008)));
      Near(new[] { 0.1, 0.075, 0.008, 0.008 }, angle.Depth, angle.Width, angle.WebThickness, angle.FlangeThickness);
      var channel = Assert.IsType<StructChannelProperties>(Back(new StructChannelProperties("", 0.2, 0.075, 0.008, 0.011)));
      Near(new[] { 0.2, 0.075, 0.008, 0.011 }, channel.Depth, channel.Width, channel.WebThickness, channel.FlangeThickness);
      var asym = Assert.IsType<StructAsymmetricIProperties>(Back(new StructTapIProperties("", 0.4, 0.2, 0.3, 0.01, 0.01, 0.016, 0.02)));
      Near(new[] { 0.4, 0.2, 0.3, 0.01, 0.016, 0.02 }, asym.Depth, asym.FlangeWidthTop, asym.FlangeWidthBottom, asym.WebThickness, asym.FlangeThickTop, asym.FlangeThickBottom);
      // at a scale (metres to millimetres) the top flange's thickness is scaled with the rest
      var mm = (IfcAsymmetricIShapeProfileDef)new StructAsymmetricIProperties("", 0.45, 0.2, 0.3, 0.01, 0.014, 0.02).GetIFC(db, 1000);
      Near(new[] { 450, 14.0, 20 }, mm.OverallDepth, mm.TopFlangeThickness, mm.BottomFlangeThickness);
      // a rounded rectangle read from its IFC profile keeps its rounding radius
      var rounded = Assert.IsType<StructRectCircProperties>(StructBaseProperties.Parse("#1= IFCROUNDEDRECTANGLEPROFILEDEF(.AREA.,'RR',$,300.,100.,20.);"));
      Near(new[] { 100, 300.0, 20 }, rounded.ShearCentreY, rounded.ShearCentreZ, rounded.Radius);
      // a plate of a composite section is placed at its scaled midpoint, like its scaled size
      var plates = (IfcCompositeProfileDef)new StructGeoComposite("TFX(0.1,0,0.3,0,0.01)", 1).GetIFC(db, 1000);
      var plate = (IfcRectangleProfileDef)plates.Profiles.First();
      Near(new[] { 10, 200.0, 200, 0 }, plate.XDim, plate.YDim, plate.Position.mLocation.X, plate.Position.mLocation.Y);
    }

    [Fact]
    public void MaterialFromItsNameOrTypeGivesItsProperties()
    {
      var steel = StructMaterial.CreateFromName("steel");
      Assert.Equal("STEEL", steel.Name);
      Assert.True(steel.IsCatalouge);
      Assert.Equal(StructMaterial.MaterialTypes.STEEL, steel.MaterialType);
      var numbered = StructMaterial.CreateFromName("12");
      Assert.Equal(12, numbered.ID);
      Assert.Equal("Catalogue Material x12", numbered.Name);
      Assert.Equal("", StructMaterial.CreateFromName("Oak").Name);

      // A shear modulus of 0 is derived from E and ν.
      var s355 = StructMaterialElasticIso.Parse("MATERIAL 7 \"Structural steel\" S355 2.1e11 0.3 0 7850 1.2e-5 3.55e8 5.1e8 0 0 0.02");
      Assert.Equal(7, s355.ID);
      Assert.Equal("S355", s355.Name);
      Assert.Equal("Structural steel", s355.Description);
      Near(new[] { 2.1e11, 0.3, 2.1e11 / 2.6, 7850, 1.2e-5, 3.55e8, 0.02 }, s355.YoungsModulus, s355.ν, s355.ShearModulus, s355.ρ, s355.α, s355.Yield, s355.DampingRatio);
      Assert.Null(StructMaterialElasticIso.Parse("SECTION 7 a b 1 2 3 4 5 6 7 8 9 10"));
      // A material name carries its index after "--".
      int index = 0;
      Assert.Equal("S355", TextParsing.ParseNameAndIndex("S355--2", ref index));
      Assert.Equal(2, index);
    }

    [Fact]
    public void StructureArrayAddsFindsFreeIdsAndReadsByIdAndName()
    {
      var materials = new StructureArray<StructMaterial>(3);
      Assert.True(materials.Add(new StructMaterial(1, "S235")));
      Assert.True(materials.Add(new StructMaterial(3, "C30")));
      Assert.False(materials.Add(new StructMaterial(0, "Unnumbered")));
      Assert.Equal(2, materials.FindFreeId(1));
      Assert.Equal(4, materials.FindFreeId(3));
      Assert.Equal("C30", materials[3].Name);
      Assert.Same(materials[1], materials.getByName("S235"));
      Assert.Same(materials[3], materials["c30"]);

      // Setting by name stores the object at its own ID when that name is held (here in the last slot).
      var c35 = new StructMaterial(3, "C35");
      materials["C30"] = c35;
      Assert.Same(c35, materials[3]);
      materials["Timber"] = new StructMaterial(2, "Timber");
      Assert.Null(materials[2]);

      Assert.True(materials.Add(new StructMaterial(10, "Glass")));
      Assert.Equal(new[] { 1, 3, 10 }, materials.GetAllIDs());
      Assert.Equal(10, materials.Last);
    }

    [Fact]
    public void SharedModelHasTheToleranceItWasGiven()
    {
      Assert.NotNull(global::ModelHost.Model);
      Assert.Equal(0.0001, global::ModelHost.Model.Tolerance);
    }
  }
}
