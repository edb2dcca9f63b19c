/*
 * Drives the Grasshopper components through a GrasshopperHost that is started once on the shared
 * Rhino host. Each component gets a text portal-frame model written to a temporary file and is
 * checked through its Log output and runtime errors. Other tests call telviRa's Karamba exporter
 * and importer directly, or run Program.Main with its console output captured.
 * StructuralFileInMillimetres writes an IFC portal frame in millimetres, which the import test
 * reads back and compares against metre and centimetre values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Grasshopper.Kernel;
using Rhino.Geometry;
using Xunit;
using ZenviNia.Ifc;
using ZenviNia.STEP;
using ZenviNia.Structure;
using ZenviNiaHost;

namespace ZenviNia.Tests
{
  /// <summary>The Grasshopper components and telviRa's exchange of Karamba models with IFC, as Grasshopper and a caller reach them.</summary>
  public class KarambaTests
  {
    /// <summary>
    /// One host is shared by every test in the class. The assembly runs its tests one at a time, so
    /// this lazy start is never raced.
    /// </summary>
    static GrasshopperHost gh;
    /// <summary>Grasshopper loads its libraries (Karamba) at start, before any component looks for Karamba.</summary>
    static GrasshopperHost Gh => gh ?? (gh = GrasshopperHost.Start(Host.Rhino));

    /// <summary>
    /// Four nodes make a portal 5 wide and 3 high. Beams refer to node indices, and supports sit at
    /// nodes 0 and 3.
    /// </summary>
    static readonly string[] Frame = {
      "node 0 0 0", "node 0 0 3", "node 5 0 3", "node 5 0 0",
      "material S235 Steel 21000 8076 78.5 23.5 1.2e-5",
      "section HEA200 S235 i 19 20 0.65 1 1.8",
      "beam c1 0 1 HEA200", "beam b1 1 2 HEA200", "beam c2 3 2 HEA200",
      "support 0 1 1 1 1 1 1", "support 3 1 1 1 1 1 1",
      "gravity LC1 0 0 -1", "lineload LC1 b1 0 0 -5" };

    /// <summary>
    /// GUID names keep runs from colliding. With no extension, the path serves as a new folder
    /// name.
    /// </summary>
    static string TempPath(string extension = "") => Path.Combine(Path.GetTempPath(), "zenvinia-" + Guid.NewGuid().ToString("N") + extension);

    /// <summary>
    /// Each call writes a fresh copy of Frame to its own file and sets that file as the Model
    /// input.
    /// </summary>
    static GH_Component Component(string name)
    {
      var component = Gh.Create(name);
      string model = TempPath(".txt");
      File.WriteAllLines(model, Frame);
      Gh.SetInput(component, "Model", model);
      return component;
    }

    /// <summary>
    /// Joins the first output's values with "|", so an empty output gives "".
    /// </summary>
    static string Log(GH_Component c) => string.Join("|", c.Params.Output[0].VolatileData);

    static IList<string> Errors(GH_Component c) => c.RuntimeMessages(GH_RuntimeMessageLevel.Error);

    [Fact]
    public void ExportFindsKarambaAppliesThePathRulesThenTheLicenceRefuses()
    {
      var c = Component("telviRaExport");
      c.ComputeData();
      // Without the Enabled input the component only logs "Disabled", with no errors.
      Assert.Equal("Disabled", Log(c));
      Assert.Empty(Errors(c));

      Gh.SetInput(c, "Enabled", "true");
      c.ComputeData();
      // With export enabled but no FilePath, an unsaved document has no folder to fall back on.
      Assert.Equal("Solution exception:GH Document not saved, please do so or define file path", Assert.Single(Errors(c)));
      string dir = TempPath();
      Directory.CreateDirectory(dir);
      // A file inside a folder that does not exist is rejected, and the error names that folder.
      Gh.SetInput(c, "FilePath", Path.Combine(dir, "missing", "frame.ifc"));
      c.ComputeData();
      Assert.Equal("Solution exception:Directory not found! " + Path.Combine(dir, "missing"), Assert.Single(Errors(c)));

      // a folder in a saved document: the file is named after the document; the licence check refuses it
      Gh.Save(c, Path.Combine(dir, "frame.gh"));
      Gh.SetInput(c, "FilePath", dir);
      c.ComputeData();
      // The refusal is a single error ending in the log file's path. No output is produced and no
      // IFC file is written.
      Assert.EndsWith(AppInfo.LogFilePath, Assert.Single(Errors(c)));
      Assert.Empty(c.Params.Output[0].VolatileData);
      Assert.False(File.Exists(Path.Combine(dir, "frame.ifc")));
      string log = "";
      // CheckKaramba reports the Karamba that Grasshopper loaded as the latest reference.
      Assert.Equal(KarambaReference.Latest, telviRaDetect.CheckKaramba(ref log));
    }

    [Fact]
    public void ExportBehindTheLicenceStopsWhereItReadsTheModelThroughAHiddenName()
    {
      var model = new Karamba.GHopper.Models.GH_Model(KarambaModelText.Parse(Frame));
      var exporter = new telviRa.KarambaExporter(new ExportOptions { GenerateVerticalColumns = true });
      Assert.Throws<NullReferenceException>(() => exporter.Export(model));
      // the building, its project and units and the analysis model are made; nothing of the model is
      var db = (DatabaseIfc)typeof(telviRa.KarambaExporter).GetField("mDatabase", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(exporter);
      Assert.Equal(ReleaseVersion.IFC4A1, db.Release);
      Assert.Single(db.OfType<IfcStructuralAnalysisModel>());
      Assert.NotNull(db.Project.UnitsInContext);
      Assert.Empty(db.OfType<IfcMaterial>());
    }

    [Fact]
    public void VerticalAsColumnsTogglesAndTravelsThroughASavedDocument()
    {
      foreach (string name in new[] { "telviRaExport", "telviRaExportRevit" })
      {
        var c = Gh.Create(name);
        // A new component starts with the option ticked.
        Assert.Equal("Vertical As Columns [x]", Gh.Menu(c));
        // The "on" file is saved before the toggle and the "off" file after it.
        string on = TempPath(".gh"), off = TempPath(".gh");
        Gh.Save(c, on);
        Assert.True(Gh.RunMenuItem(c, "Vertical As Columns"));
        Assert.Equal("Vertical As Columns [ ]", Gh.Menu(c));
        Gh.Save(c, off);
        var d = Gh.Create(name);
        // The fresh component takes its state from each file it loads, in either order, so the
        // state comes from the file rather than staying from the component.
        Gh.Load(d, off);
        Assert.Equal("Vertical As Columns [ ]", Gh.Menu(d));
        Gh.Load(d, on);
        Assert.Equal("Vertical As Columns [x]", Gh.Menu(d));
      }
    }

    [Fact]
    public void RevitExportFindsKarambaThenAsksForRhinoInsideRevit()
    {
      var c = Component("telviRaExportRevit");
      c.ComputeData();
      Assert.Equal("Disabled", Log(c));
      Gh.SetInput(c, "Enabled", "true");
      c.ComputeData();
      // Outside Rhino Inside Revit the log is empty rather than "Disabled".
      Assert.Equal("Must be running Rhino Inside Revit!", Assert.Single(Errors(c)));
      Assert.Equal("", Log(c));
    }

    [Fact]
    public void LoadingProceedsAndThePlaceholdersRegisterTheirParameters()
    {
      Assert.Equal(GH_LoadingInstruction.Proceed, new priority().PriorityLoad());
      // Six component types are registered.
      Assert.Equal(6, Gh.ComponentTypes.Count);
      string model = "Points,Elements,Supports,Loads,Sections,Materials,Joints";
      // Each tuple holds a component name with its input and output names, joined by commas.
      foreach (var (name, inputs, outputs) in new[] { ("ggIFCToKaramba", "FilePath", model), ("ggDSTVToKaramba", "FilePath", model),
        ("ggProfileToKaramba", "Profile", "Section"), (nameof(valroLixExportKarambaSS), "Enabled,Model,FilePath", "Log") })
      {
        var c = Gh.Create(name);
        // Only valroLixExportKarambaSS is hidden.
        Assert.Equal(GH_Exposure.hidden == c.Exposure, name == nameof(valroLixExportKarambaSS));
        Assert.Equal(inputs, string.Join(",", c.Params.Input.Select(p => p.Name)));
        Assert.Equal(outputs, string.Join(",", c.Params.Output.Select(p => p.Name)));
      }
      // the icons are blank placeholders read from the plug-in's resources
      Assert.Equal(24, Properties.Resources.SSI_IFC.Width);
      Assert.Equal(24, Properties.Resources.props.Height);
    }

    /// <summary>A portal frame in millimetres as the IFC structural classes write it: fixed column foot, HEA200 members, a shell, loads.</summary>
    static string StructuralFileInMillimetres(ReleaseVersion release = ReleaseVersion.IFC4)
    {
      // The model's length unit is millimetres, so every coordinate and profile size below is in
      // millimetres.
      var db = new DatabaseIfc(true, release);
      var building = new IfcBuilding(db, "Hall");
      new IfcProject(building, "Frame", IfcUnitAssignment.Length.Millimetre);
      var sam = building.CreateOrFindStructAnalysisModel();
      var steel = new IfcMaterial(db, "S235");
      steel.SetMechanical(0, 210e9, 81e9, 0.3, 1.2e-5, 7850, new List<int>());
      var usage = new IfcMaterialProfileSetUsage(new IfcMaterialProfileSet("HEA200", new IfcMaterialProfile("HEA200", steel, new IfcIShapeProfileDef(db, "HEA200", 200, 190, 6.5, 10) { FilletRadius = 18 })));
      // The foot is fully restrained. The points get ids 1, 2 and 3.
      var foot = sam.FindOrCreatePoint(new Point3d(0, 0, 0), db.Factory.FindOrCreateBoundaryNodeCondition(true, true, true, true, true, true, true), db.Tolerance, 1);
      var top = sam.FindOrCreatePoint(new Point3d(0, 0, 3000), null, db.Tolerance, 2);
      var end = sam.FindOrCreatePoint(new Point3d(5000, 0, 3000), null, db.Tolerance, 3);
      // A column runs from the foot to the top, and a beam from the top to the end.
      new IfcStructuralCurveMember(sam, foot, top, usage, new IfcDirection(db, Vector3d.XAxis), 1);
      var beam = new IfcStructuralCurveMember(sam, top, end, usage, new IfcDirection(db, Vector3d.ZAxis), 2);
      // Three corners of a horizontal triangle at 3000 mm, which the shell uses as its face.
      var corners = new[] { new Point3d(0, 0, 3000), new Point3d(5000, 0, 3000), new Point3d(5000, 4000, 3000) }.Select(p => new IfcCartesianPoint(db, p)).ToList();
      new IfcStructuralSurfaceMember(sam, new IfcFace(new IfcFaceOuterBound(new IfcPolyLoop(corners), true)), IfcStructuralSurfaceMemberTypeEnum.SHELL, 200, steel, 3);
      var loadCase = new IfcStructuralLoadCase(sam, "LC1") { SelfWeightVector = new Vector3d(0, 0, -1) };
      // A 2000 point force in X at the beam's end, and a −5000 linear force in Z along the beam.
      new IfcStructuralPointAction(loadCase, end, new IfcStructuralLoadSingleForce(db) { ForceX = 2000 }, true);
      new IfcStructuralLinearAction(loadCase, beam, new IfcStructuralLoadLinearForce(db) { LinearForceZ = -5000 }, true, false);
      string path = TempPath(".ifc");
      Assert.True(db.WriteFile(path));
      return path;
    }

    [Fact]
    public void ImportGivesTheKarambaModelOfAStructuralFileAtItsScale()
    {
      // behind the licence check of importKarambaIFC(path): the file's analysis model, as that reads it
      var sam = new DatabaseIfc(StructuralFileInMillimetres()).Project.RootElement().FindStructAnalysisModel(true);
      // Lengths come back in metres: 3000 mm becomes 3, and 5000 mm becomes 5.
      telviRaModel model = telviRa.importKarambaIFC(sam);
      string Lines(List<object> items) => string.Join("\n", items.Select(KarambaReport.Describe));
      Assert.Equal("0,0,0\n0,0,3\n5,0,3", Lines(model.mPoints));
      // Elements are named gg_ plus the member's id.
      Assert.Equal("beam gg_1 nodes 0 1\nbeam gg_2 nodes 1 2\nshell gg_3 1 faces, vertices 0,0,3; 5,0,3; 5,4,3", Lines(model.mElements));
      // All six restraints fixed give 111111.
      Assert.Equal("support node 0 111111", Lines(model.mSupports));
      Assert.Equal("gravity LC1 0,0,-1\npointload LC1 node 2 force 2,0,0 moment 0,0,0\nlineload LC1 gg_2 0,0,-5 global", Lines(model.mLoads));
      // sections in cm; the shell's section is its thickness with the member's material
      Assert.Equal("i HEA200 h 19 b 20 tw 0.65 tf 1 r 1.8 A 51.05 material S235", KarambaReport.Describe(model.mSections[0]));
      Assert.StartsWith("shell EK200 ", KarambaReport.Describe(model.mSections[1]));
      Assert.EndsWith(" material S235", KarambaReport.Describe(model.mSections[1]));
      // The E and G given as 210e9 and 81e9 come back divided by 1000.
      Assert.Equal("material S235 E 210000000 G 81000000 gamma 76.9771 alphaT 0.000012", Lines(model.mMaterials));
      Assert.Empty(model.mJoints);
      // IFC2x3 holds the load case as a load group of that kind: the same loads but the self weight, which it cannot hold
      sam = new DatabaseIfc(StructuralFileInMillimetres(ReleaseVersion.IFC2x3)).Project.RootElement().FindStructAnalysisModel(true);
      Assert.Equal("pointload LC1 node 2 force 2,0,0 moment 0,0,0\nlineload LC1 gg_2 0,0,-5 global", Lines(telviRa.importKarambaIFC(sam).mLoads));
      // so does an IFC4 file that holds it as a plain load group of that kind
      string path = StructuralFileInMillimetres();
      // The regex renames the entity and drops its last parenthesised attribute, the self-weight
      // coefficients, keeping the leading attributes.
      File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), @"IFCSTRUCTURALLOADCASE\((.*),\([^()]*\)\);", "IFCSTRUCTURALLOADGROUP($1);"));
      sam = new DatabaseIfc(path).Project.RootElement().FindStructAnalysisModel(true);
      Assert.Equal("pointload LC1 node 2 force 2,0,0 moment 0,0,0\nlineload LC1 gg_2 0,0,-5 global", Lines(telviRa.importKarambaIFC(sam).mLoads));
    }

    [Fact]
    public void ConvertTurnsAStepJsonOrXmlProfileIntoACrossSectionAtTheDocumentsUnits()
    {
      var db = new DatabaseIfc(false, ReleaseVersion.IFC2x3);
      var profile = new IfcIShapeProfileDef(db, "IPE300", 150, 300, 7.1, 10.7) { FilletRadius = 15 };
      // The same profile in three forms: a STEP line, its JSON and the model's ifcXML.
      foreach (string text in new[] { profile.StringSTEP(ReleaseVersion.IFC2x3), profile.getJson(null, new BaseClassIfc.SetJsonOptions()).ToString(), db.WriteXmlDoc().OuterXml })
      {
        int code = 1;
        // code starts at 1, so a Main that never returns 0 fails the test.
        string output = Host.Capture(() => code = Program.Main(new[] { "profile", text }));
        Assert.Equal(0, code);
        // Millimetres become centimetres: 300 → 30, 150 → 15, 7.1 → 0.71, 10.7 → 1.07, 15 → 1.5.
        Assert.EndsWith("Section: i IPE300 h 30 b 15 tw 0.71 tf 1.07 r 1.5 A 51.8806" + Environment.NewLine, output);
      }
    }

    [Fact]
    public void ImportFromAFileIsRefusedWithoutALicence()
    {
      // code starts at 0, so only a returned 1 passes.
      int code = 0;
      // The path is a new name that no file has been written to.
      string output = Host.Capture(() => code = Program.Main(new[] { "karamba", TempPath(".ifc") }));
      Assert.Equal(1, code);
      Assert.EndsWith("No model" + Environment.NewLine, output);
    }
  }
}
