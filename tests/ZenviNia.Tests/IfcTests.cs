/*
 * Tests reading and writing IFC models. A hand-written IFC2x3 text is parsed. A small millimetre
 * model is then written as STEP text, zipped STEP and ifcXML, and read back and compared entity by
 * entity through their STEP lines. SoundSource and Model build fresh databases on every call, so
 * no test shares a model with another. Other tests check what each release writes, and that
 * opening, diffing and extracting throw at the licence check while CalculateDiff and
 * CollectObjects still give the expected results. The last test checks that the host program
 * prints a summary, or returns 1 on unreadable input.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;
using ZenviNia.Ifc;
using ZenviNia.Ifc.Utilities;
using ZenviNia.STEP;

namespace ZenviNia.Tests
{
  public class IfcTests
  {
    /// <summary>An IFC2x3 file as another program writes one: a sound property set, an entity no class reads, a comment, a record over two lines.</summary>
    const string SoundFile = @"ISO-10303-21;
HEADER;
FILE_DESCRIPTION(('ViewDefinition [CoordinationView_V2.0]'),'2;1');
FILE_NAME('sound.ifc','2010-01-01T00:00:00',(''),(''),'','Other; program','');
FILE_SCHEMA(('IFC2X3'));
ENDSEC;
DATA;
/* sound power levels */
#1= IFCSOUNDVALUE('1kTvXnbbzCWw8lcMd1dR4o',$,'63 Hz',$,$,63.,81.5);
#2= IFCSOUNDVALUE('2kTvXnbbzCWw8lcMd1dR4o',$,'125 Hz',$,
  $,125.,$);
#3= IFCSOUNDPROPERTIES('3kTvXnbbzCWw8lcMd1dR4o',$,'Fan; noise',$,.T.,.DBA.,(#1,#2));
#4= IFCCHIMNEY('4kTvXnbbzCWw8lcMd1dR4o',$,'Chimney',$,$,$,$,$);
ENDSEC;
END-ISO-10303-21;
";

    /// <summary>
    /// The GUID in "N" form keeps names unique across tests and runs. The file is only named here,
    /// not created, and nothing deletes it later; with an empty extension the name serves as a
    /// folder that does not exist.
    /// </summary>
    static string TempFile(string extension) { return Path.Combine(Path.GetTempPath(), "zenvinia-" + Guid.NewGuid().ToString("N") + extension); }

    /// <summary>
    /// Each call writes and parses the text again, so every caller gets its own database and may
    /// change it freely.
    /// </summary>
    static DatabaseIfc SoundSource()
    {
      string path = TempFile(".ifc");
      File.WriteAllText(path, SoundFile);
      return new DatabaseIfc(path);
    }

    /// <summary>A project in millimetres with a building holding a clay and a sand stratum, and the sound property set copied from another file.</summary>
    static DatabaseIfc Model()
    {
      var db = new DatabaseIfc(true, ReleaseVersion.IFC4X3);
      // The apostrophes and non-ASCII letters in the name make the round trip exercise both STEP
      // string escaping and character encoding, since the name is compared exactly after reading.
      var building = new IfcBuilding(db, "Hall 'A' – Süd") { ElevationOfRefHeight = 2.5 };
      // Millimetres give ScaleSI 0.001, which must survive every format.
      new IfcProject(building, "Noise study", IfcUnitAssignment.Length.Millimetre);
      // Only Clay gets a Tag, so one stratum writes the optional attribute and the other writes it
      // unset.
      new IfcSolidStratum(building, null, null) { Name = "Clay", Tag = "S1" };
      new IfcSolidStratum(building, null, null) { Name = "Sand" };
      // Duplicate copies the property set from the IFC2x3 source into this IFC4X3 database,
      // including its two sound values; that is why later counts and diffs see IfcSoundValue
      // entities.
      db.Factory.Duplicate(SoundSource().OfType<IfcSoundProperties>().Single());
      return db;
    }

    /// <summary>Each entity's line (id, keyword, attributes); in ifcXML only what the entities' XML hooks write (the sound property sets have none).</summary>
    static string[] Lines(DatabaseIfc db, bool xml) { return db.Select(x => xml && x.GetType().Name.StartsWith("IfcSound") ? x.GetType().Name + " " + ((IfcRoot)x).Name : x.StringSTEP()).ToArray(); }

    [Fact]
    public void ModelWrittenAsIfcIfczipAndIfcxmlReadsBackToTheSameEntities()
    {
      var source = SoundSource();
      Assert.Equal(ReleaseVersion.IFC2x3, source.Release);
      Assert.Equal(ModelView.Ifc2x3_CoordinationView, source.ModelView);
      Assert.Equal("Other; program", source.OriginatingFileInformation.OriginatingSystem);
      // DATA holds four records but only three entities exist: IFCCHIMNEY is skipped and reported
      // in mErrors, while the comment and the record split over two lines parse without any error.
      Assert.Equal(3, source.Count());
      Assert.Contains(source.mErrors, x => x.Contains("IFCCHIMNEY (1)"));

      var db = Model();
      Assert.Equal(0.001, db.ScaleSI);
      foreach (string extension in new[] { ".ifc", ".ifczip", ".ifcxml" })
      {
        string path = TempFile(extension);
        Assert.True(db.WriteFile(path));
        var read = new DatabaseIfc(path);
        Assert.Empty(read.mErrors);
        // Lines covers every entity in order, so ids, keywords and every written attribute must
        // match exactly after the round trip, not just the checks that follow.
        Assert.Equal(Lines(db, extension == ".ifcxml"), Lines(read, extension == ".ifcxml"));
        Assert.Equal("Noise study", read.Project.Name);
        Assert.Equal(0.001, read.ScaleSI);
        var building = read.OfType<IfcBuilding>().Single();
        Assert.Equal("Hall 'A' – Süd", building.Name);
        Assert.Same(building, read.Project.IsDecomposedBy.Single().RelatedObjects.Single());
        Assert.Equal(new[] { "Clay", "Sand" }, building.ContainsElements.Single().RelatedElements.Select(x => x.Name));
        Assert.Equal(IfcGeotechnicalStratumTypeEnum.SOLID, read.OfType<IfcSolidStratum>().First().PredefinedType);
        // ifcXML writes no attributes for the sound property set, so its attribute checks apply
        // only to .ifc and .ifczip.
        if (extension == ".ifcxml")
          continue;
        var sound = read.OfType<IfcSoundProperties>().Single();
        Assert.Equal("Fan; noise", sound.Name);
        Assert.True(sound.mIsAttenuating);
        Assert.Equal(IfcSoundScaleEnum.DBA, sound.mSoundScale);
        Assert.Equal(new[] { 63, 125.0 }, sound.SoundValues.Select(x => x.mFrequency));
        Assert.Equal(81.5, sound.SoundValues[0].mSoundLevelSingleValue);
        // The level written as $ in the source record reads back as NaN, not 0.
        Assert.True(double.IsNaN(sound.SoundValues[1].mSoundLevelSingleValue));
      }
      // The parent folder does not exist, and WriteFile reports this by returning false rather
      // than throwing.
      Assert.False(db.WriteFile(Path.Combine(TempFile(""), "missing", "model.ifc")));

      // a text with quotes at its ends keeps them: reading removes only the enclosing pair
      var quoted = new DatabaseIfc(false, ReleaseVersion.IFC4X3);
      // STEP doubles each apostrophe inside a string, so the label 'Nord' with its quotes is
      // written as '''Nord''' and must read back with both quotes.
      new IfcPropertySingleValue(quoted, "Zitat", new IfcLabel("'Nord'"));
      // The same quoting is checked on a string held in a list attribute.
      new IfcCartesianPointList3D(quoted, new[] { Rhino.Geometry.Point3d.Origin }).mTagList.Add("'A'");
      string quotedPath = TempFile(".ifc");
      quoted.WriteFile(quotedPath);
      Assert.Contains("IFCLABEL('''Nord''')", File.ReadAllText(quotedPath));
      Assert.Equal(Lines(quoted, false), Lines(new DatabaseIfc(quotedPath), false));
    }

    [Fact]
    public void EachReleaseWritesWhatTheEntitiesSayForIt()
    {
      var db = Model();
      // Each call changes db.Release on the one shared model before writing, so the three texts
      // differ only by release.
      string Text(ReleaseVersion release)
      {
        db.Release = release;
        string path = TempFile(".ifc");
        db.WriteFile(path);
        return File.ReadAllText(path);
      }
      string ifc2x3 = Text(ReleaseVersion.IFC2x3), rc2 = Text(ReleaseVersion.IFC4X3_RC2), ifc4x3 = Text(ReleaseVersion.IFC4X3);
      Assert.Contains("FILE_SCHEMA(('IFC2X3'));", ifc2x3);
      // IFC2x3 has no geotechnical elements: the strata (BuildStringSTEP "") are left out
      Assert.DoesNotContain("STRATUM(", ifc2x3);
      // The referenced ids follow the order in which Model creates entities: #2 sits in the
      // OwnerHistory position, and the copied sound values are #18 and #19.
      Assert.Contains("IFCSOUNDPROPERTIES('3kTvXnbbzCWw8lcMd1dR4o',#2,'Fan; noise',$,.T.,.DBA.,(#18,#19));", ifc2x3);
      // before IFC4X3_RC4 a solid stratum is written under its base class's name
      Assert.Equal(2, rc2.Split(new[] { "= IFCGEOTECHNICALSTRATUM(" }, StringSplitOptions.None).Length - 1);
      Assert.DoesNotContain("IFCSOLIDSTRATUM(", rc2);
      Assert.Equal(2, ifc4x3.Split(new[] { "= IFCSOLIDSTRATUM(" }, StringSplitOptions.None).Length - 1);
    }

    [Fact]
    public void OpeningComparingAndExtractingStayBehindTheLicenceCheck()
    {
      var host = Host.Rhino;
      var reference = Model();
      string path = TempFile(".ifc");
      reference.WriteFile(path);
      // The test host is not licensed, so each entry point throws before doing any work.
      Assert.Throws<Exception>(() => UtilityIFC.OpenModel(path));
      DatabaseIfc revised = null, diff = null;
      Assert.Throws<Exception>(() => UtilityIFC.DiffIFC(ref revised, ref diff));
      var building = reference.OfType<IfcBuilding>().Single();
      var filter = new FilterExtractProducts<IfcElement>(new FilterDelegate<IfcElement>("clay", x => x.Name == "Clay"), null);
      var unpopulated = new List<IfcElement>();
      Assert.Throws<Exception>(() => filter.Extract(building, ref unpopulated));

      // behind the checks: what OpenModel returns after it, the diff DiffIFC saves, the products a filter selects
      revised = new DatabaseIfc(path);
      Assert.IsType<IfcProject>(revised.Context);
      Assert.Null(revised.CalculateDiff(reference));
      revised.OfType<IfcBuilding>().Single().Name = "Hall B";
      new IfcSolidStratum(revised.OfType<IfcBuilding>().Single(), null, null) { Name = "Gravel" };
      revised.OfType<IfcSoundProperties>().Single().Dispose(false);
      revised.OfType<IfcSolidStratum>().Single(x => x.Name == "Sand").Dispose(false);
      diff = revised.CalculateDiff(reference);
      // Collects the diff's rooted entities whose owner history carries the given change action,
      // as sorted "CLASS:Name" pairs.
      string Changed(IfcChangeActionEnum action) => string.Join(",", diff.OfType<IfcRoot>().Where(x => x.OwnerHistory.ChangeAction == action).Select(x => x.StepClassName + ":" + x.Name).OrderBy(x => x));
      // The containment relation counts as modified because its elements changed (Sand out, Gravel
      // in); it has no name, hence the trailing colon.
      Assert.Equal("IFCBUILDING:Hall B,IFCRELCONTAINEDINSPATIALSTRUCTURE:", Changed(IfcChangeActionEnum.MODIFIED));
      Assert.Equal("IFCSOLIDSTRATUM:Gravel", Changed(IfcChangeActionEnum.ADDED));
      Assert.Equal("IFCSOLIDSTRATUM:Sand,IFCSOUNDPROPERTIES:Fan; noise", Changed(IfcChangeActionEnum.DELETED));
      // The sound values stay in the diff as NOCHANGE, even though their property set is reported
      // deleted.
      Assert.Equal("IFCSOLIDSTRATUM:Clay,IFCSOUNDVALUE:125 Hz,IFCSOUNDVALUE:63 Hz", Changed(IfcChangeActionEnum.NOCHANGE));
      Assert.Equal(new[] { "Clay", "Gravel" }, diff.OfType<IfcRelContainedInSpatialStructure>().Single().RelatedElements.Select(x => x.Name));

      // Run on the reference building: Clay passes the filter, and Sand, which passes none, is
      // handed back through unpopulated.
      List<FilteredObjects<IfcElement>> found = filter.CollectObjects(building, ref unpopulated);
      Assert.Equal(new[] { "Clay" }, found.Single().Objects.Select(x => x.Name));
      Assert.Equal(new[] { "Sand" }, unpopulated.Select(x => x.Name));
    }

    [Fact]
    public void HostGivenAnIfcFilePrintsItsReleaseProjectAndEntityCounts()
    {
      string path = TempFile(".ifczip");
      Model().WriteFile(path);
      int code = -1;
      // Capture swaps Console.Out only for the duration of the call, so the printed summary is
      // returned while the exit code is taken from Main.
      string output = Host.Capture(() => code = ZenviNiaHost.Program.Main(new[] { path }));
      Assert.Equal(0, code);
      Assert.Contains("Release: IFC4X3" + Environment.NewLine + "Project: Noise study", output);
      Assert.Contains("  IfcSolidStratum 2" + Environment.NewLine, output);
      Assert.Contains("  IfcSoundValue 2" + Environment.NewLine, output);
      // The path was only named, never written, so Main fails with 1.
      Assert.Equal(1, ZenviNiaHost.Program.Main(new[] { TempFile(".ifc") }));
      string broken = TempFile(".ifczip");
      File.WriteAllText(broken, "no zip");
      output = Host.Capture(() => code = ZenviNiaHost.Program.Main(new[] { broken }));
      Assert.Equal(1, code);
      Assert.Contains("Cannot read " + broken, output);
    }
  }
}
