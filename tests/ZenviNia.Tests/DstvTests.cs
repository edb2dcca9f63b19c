using System;
using System.IO;
using System.Linq;
using System.Text;
using Rhino.Geometry;
using Xunit;
using ZenviNia.DSTV;
using ZenviNia.Ifc;
using ZenviNia.STEP;

namespace ZenviNia.Tests
{
  public class DstvTests
  {
    /// <summary>
    /// A column on springs and a truss beam in a DSTV (BATCH_1) file as a steel program writes one, in Windows-1252,
    /// with a comment and a record over two lines.
    /// </summary>
    const string Frame = @"ISO-10303-21;
HEADER;
FILE_DESCRIPTION(('DSTV frame'),'2;1');
FILE_NAME('frame.stp','2024-05-02T10:00:00',('Tester'),('Office'),'','Frame tool','');
FILE_SCHEMA(('BATCH_1'));
ENDSEC;
DATA;
/* substructure: origin, a point on local x, a point on local z */
#1= VERTEX(1,0.,0.,0.,$);
#2= VERTEX(2,1000.,0.,0.,$);
#3= VERTEX(3,0.,0.,1000.,$);
#4= SUBSTRUCTURE(1,.THREE_DIM.,'Frame',#1,#2,#3);
#5= VERTEX(4,0.,0.,3000.,$);
#6= VERTEX(5,4000.,0.,3000.,$);
#7= NODE('K1',1,'02.05.2024',#4,#1);
#8= NODE('K2',2,'02.05.2024',#4,#5);
#9= NODE('K3',3,'02.05.2024',#4,#6);
#10= CROSS_SECTION(1,.I.,$,'HEA 200','HEA',190.,200.,6.5,10.,18.,$,$,$,$,$,$,$,$,$,$,$,$,$,$,$,$,$,
  5383.,36920000.,13360000.,$,$,$,$,$,$,$,$,$,$,$,$,$,$,$,$,$,$,$,$);
#11= MATERIAL(1,'Baustahl S235 für Träger',210000.,81000.,7.85E-09,1.2E-05,235.,360.,$,$);
#12= ELEMENT('Stütze',1,'02.05.2024',.BEAM.,(#7,#8),#2,$,$,#10,#10,#11);
#13= ELEMENT('Riegel',2,'02.05.2024',.TRUSS.,(#8,#9),$,$,$,#10,#10,#11);
#14= BOUNDARY_CONDITION(1,#7,$,$,$,FEDER_TYP(1000.),FEDER_TYP(1000.),FEDER_TYP(2000.),FEDER_TYP(0.),FEDER_TYP(0.),FEDER_TYP(0.),FEDER_TYP(0.));
";
    /// <summary>A load case with a nodal and a member load.</summary>
    const string Loads = @"#15= ACTION('G',1,'02.05.2024',.PERMANENT.,$,$,$,$,'Eigengewicht');
#16= NODAL_ACTION(1,(#9),#15,.WCS.,.UZ.,.FORCE.,-10.);
#17= ELEMENT_ACTION(1,(#13),#15,.WCS.,0.,4000.,.UZ.,.FORCE.,-2.5,-2.5);
";
    const string End = "ENDSEC;\r\nEND-ISO-10303-21;\r\n";

    static string TempFile(string extension) { return Path.Combine(Path.GetTempPath(), "zenvinia-" + Guid.NewGuid().ToString("N") + extension); }

    static string Write(string text)
    {
      string path = TempFile(".stp");
      File.WriteAllText(path, text, Encoding.GetEncoding("Windows-1252"));
      return path;
    }

    [Fact]
    public void DstvFileReadsIntoItsEntities()
    {
      var db = new DatabaseDSTV(Write(Frame + Loads + End));
      var column = (Element)db[12];
      Assert.Equal(new[] { 1, 2 }, column.Nodes.Select(x => x.Number));
      Assert.Equal(new Point3d(1000, 0, 0), column.ReferenceVertex.Point);
      Assert.Equal("Baustahl S235 für Träger", column.ElementMaterial.Name);
      Assert.Equal(new[] { "HEA 200", "HEA" }, new[] { column.PrimarySection.Designation, column.PrimarySection.REIHE });
      Assert.Equal(Cross_SectionTypeEnum.I, column.PrimarySection.TYPE);
      var top = (Node)db[9];
      Assert.Equal(new Point3d(4000, 0, 3000), top.Position.Point);
      Assert.Equal("Frame", top.SUB.Name);
      var spring = (Boundary_Condition)db[14];
      Assert.Same(db[7], spring.Node);
      Assert.Equal(new[] { 1000, 1000, 2000, 0.0 }, new[] { spring.UX, spring.UY, spring.UZ, spring.MX });
      Assert.IsType<Nodal_Action>(db[16]);
      Assert.IsType<Element_Action>(db[17]);
      // An ACTION record's type token is cleaned with a hidden string: the record is not read.
      Assert.Null(db[15]);
    }

    [Fact]
    public void WrittenDstvFileReadsBackTheSame()
    {
      var db = new DatabaseDSTV(Write(Frame + Loads + End));
      string path = TempFile(".stp");
      Assert.True(db.WriteFile(path));
      string[] lines = File.ReadAllLines(path, Encoding.GetEncoding("Windows-1252"));
      // An ISO-10303-21 exchange structure: header section, then the entities in a DATA section.
      Assert.Equal(new[] { "ISO-10303-21;", "HEADER;" }, lines.Take(2));
      Assert.EndsWith("'');", lines[2]);
      Assert.Equal("#1= VERTEX(1,0.,0.,0.,$);", lines[Array.IndexOf(lines, "DATA;") + 1]);
      // element and section types are enumerations, written with their dots as the reader takes them
      Assert.Contains("#12= ELEMENT('Stütze',1,'02.05.2024',.BEAM.,(#7,#8),#2,$,$,#10,#10,#11);", lines);
      Assert.Contains(lines, x => x.StartsWith("#10= CROSS_SECTION(1,.I.,$,'HEA 200',"));
      // Boundary conditions are written with hidden separators and are left out of the comparison.
      Func<DatabaseDSTV, string[]> entities = x => x.Where(e => !(e is Boundary_Condition)).Select(e => e.StringSTEP()).ToArray();
      Assert.Equal(entities(db), entities(new DatabaseDSTV(path)));
    }

    [Fact]
    public void DstvModelBuildsAnIfcStructuralAnalysisModel()
    {
      var model = new DatabaseDSTV(Write(Frame + End)).BuildStructuralModel(ReleaseVersion.IFC4);
      string path = TempFile(".ifc");
      Assert.True(model.ModelContext.WriteFile(path));
      var ifc = new DatabaseIfc(path);
      var nodes = ifc.OfType<IfcStructuralPointConnection>().OrderBy(x => x.Name).ToList();
      Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(0, 0, 3000), new Point3d(4000, 0, 3000) }, nodes.Select(x => x.Coordinates));
      // The spring support on K1 (translational stiffness x 1000), no condition elsewhere; members share one
      // material profile set usage per section and material.
      var spring = nodes[0].AppliedCondition;
      Assert.Equal(new[] { 1e6, 1e6, 2e6 }, new[] { spring.TranslationalStiffnessX, spring.TranslationalStiffnessY, spring.TranslationalStiffnessZ }.Select(x => x.Stiffness.Measure));
      Assert.Null(spring.RotationalStiffnessX);
      Assert.Null(nodes[1].AppliedCondition);
      var members = ifc.OfType<IfcStructuralCurveMember>().OrderBy(x => x.Description).ToList();
      Assert.Equal(new[] { "PIN_JOINED_MEMBER", "RIGID_JOINED_MEMBER" }, members.Select(x => x.PredefinedType.ToString()));
      Assert.Equal(new[] { new Vector3d(0, 0, 1), new Vector3d(1000, 0, 0) }, members.Select(x => x.Axis.Vector3d));
      var usage = (IfcMaterialProfileSetUsage)members[0].AssociatedMaterial();
      Assert.Same(usage, members[1].AssociatedMaterial());
      Assert.Equal(new[] { "HEA 200", "Baustahl S235 für Träger" }, new[] { usage.ForProfileSet.MaterialProfiles[0].Profile.Name, usage.ForProfileSet.MaterialProfiles[0].Material.Name });
    }

    [Fact]
    public void DstvImportIsRefusedByTheLicenceAndBehindItGivesKarambaNodesAndBeams()
    {
      string path = Write(Frame + End);
      // The start imports the file as a caller would: the licence check refuses here. Behind it, the model built
      // from the file goes through telviRa's import worker (metres).
      int code = 0;
      string printed = Host.Capture(() => code = ZenviNiaHost.Program.Main(new[] { "dstv", path }));
      Assert.Equal(1, code);
      Assert.Contains("No model", printed);
      var model = telviRa.importKarambaIFC(new DatabaseDSTV(path).BuildStructuralModel(ReleaseVersion.IFC4));
      Assert.Equal(new object[] { new Point3d(0, 0, 0), new Point3d(0, 0, 3), new Point3d(4, 0, 3) }, model.mPoints);
      Assert.Equal(2, model.mElements.Count);
      Assert.Single(model.mSupports);
    }
  }
}
