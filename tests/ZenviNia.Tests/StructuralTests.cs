/*
 * Tests building structural analysis models under IFC2x3 and IFC4. Building creates a fresh
 * database holding a placed building and a project in metres; each test then creates or finds an
 * analysis model under it. The tests write models to STEP or ifcXML and read them back to compare
 * supports, members, materials and loads. They derive analytical members from columns and a beam
 * through MemberClassifier, and create materials, styles and members through GenerationFactory.
 * Finally they check that boundary conditions are shared for equal fixities and that a predefined
 * type from a later release becomes NOTDEFINED.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using Rhino.Geometry;
using Xunit;
using ZenviNia.Ifc;
using ZenviNia.STEP;

namespace ZenviNia.Tests
{
  public class StructuralTests
  {
    static string TempFile(string extension) { return Path.Combine(Path.GetTempPath(), "zenvinia-" + Guid.NewGuid().ToString("N") + extension); }

    /// <summary>A building placed at the origin with a project in metres and the structural units.</summary>
    static IfcBuilding Building(ReleaseVersion release)
    {
      var db = new DatabaseIfc(true, release);
      // The building sits on the world plane, so the coordinates of the nodes and members checked
      // later are world coordinates.
      var building = new IfcBuilding(db, "Frame") { ObjectPlacement = new IfcLocalPlacement(new IfcAxis2Placement3D(db, Plane.WorldXY), null) };
      // Metres make ScaleSI 1, so the coordinates, section sizes and tolerances below are taken as
      // metres.
      new IfcProject(building, "Structure", IfcUnitAssignment.Length.Metre).SetStructuralUnits();
      return building;
    }

    /// <summary>
    /// Reads the six stiffnesses in the order translational X, Y, Z then rotational X, Y, Z,
    /// keeping only Rigid. A spring counts as not rigid, so support b yields true, true, false
    /// followed by three false.
    /// </summary>
    static bool[] Fixities(IfcBoundaryNodeCondition c)
    {
      return new IfcStiffness[] { c.TranslationalStiffnessX, c.TranslationalStiffnessY, c.TranslationalStiffnessZ, c.RotationalStiffnessX, c.RotationalStiffnessY, c.RotationalStiffnessZ }.Select(x => x.Rigid).ToArray();
    }

    [Theory]
    [InlineData(ReleaseVersion.IFC2x3)]
    [InlineData(ReleaseVersion.IFC4)]
    public void AnalysisModelWithSupportsMemberAndLoadsReadsBack(ReleaseVersion release)
    {
      var building = Building(release);
      var db = building.ModelContext;
      var model = building.CreateOrFindStructAnalysisModel();
      var spring = new IfcTranslationalStiffnessSelect(5000.0);
      // The six flags after the first are the translational then rotational fixities, matching the
      // Triple form used for pinned and compared in
      // BoundaryNodeConditionFoundAgainForSameFixities.
      var fixedSupport = db.Factory.FindOrCreateBoundaryNodeCondition(true, true, true, true, true, true, true);
      var pinned = db.Factory.FindOrCreateBoundaryNodeCondition(true, new Triple<IfcTranslationalStiffnessSelect>(new IfcTranslationalStiffnessSelect(true), new IfcTranslationalStiffnessSelect(true), spring),
        new Triple<IfcRotationalStiffnessSelect>(new IfcRotationalStiffnessSelect(false), new IfcRotationalStiffnessSelect(false), new IfcRotationalStiffnessSelect(false)));
      // The last argument becomes the point's ID; the read-back check sorts points by ID, so a
      // comes first (1) and b second (2).
      var a = model.FindOrCreatePoint(new Point3d(0, 0, 0), fixedSupport, db.Tolerance, 1);
      var b = model.FindOrCreatePoint(new Point3d(6, 0, 0), pinned, db.Tolerance, 2);
      // A point 0.00001 from b lies within the 0.001 tolerance, so b is returned; the null
      // condition and ID 3 are not applied.
      Assert.Same(b, model.FindOrCreatePoint(new Point3d(6, 0, 0.00001), null, 0.001, 3));
      var material = new IfcMaterial(db, "S355");
      // Of these values the test reads back only Young's modulus (2.1e11) and the density (7850).
      material.SetMechanical(0, 2.1e11, 8.1e10, 0.3, 1.2e-5, 7850, null);
      var profile = new IfcRectangleProfileDef(db, "RHS 100x200", 0.1, 0.2);
      // The last argument, 7, is the member's ID, checked after reading.
      var member = new IfcStructuralCurveMember(model, a, null, b, null, new IfcMaterialProfile("S355 RHS", material, profile), Vector3d.ZAxis, 7) { PredefinedType = IfcStructuralCurveMemberTypeEnum.RIGID_JOINED_MEMBER };
      // IFC2x3 does not keep this vector: for that release the read load case has Vector3d.Zero.
      var loadCase = new IfcStructuralLoadCase(model, "Live") { SelfWeightVector = new Vector3d(0, 0, -1) };
      // With true, the point action reads back as GLOBAL; the linear action below, made with false
      // flags, reads back as LOCAL_COORDS.
      new IfcStructuralPointAction(loadCase, b, new IfcStructuralLoadSingleForce(db) { ForceZ = -10000 }, true);
      new IfcStructuralLinearAction(loadCase, member, new IfcStructuralLoadLinearForce(db) { LinearForceZ = -2000 }, false, false);

      string path = TempFile(".ifc");
      Assert.True(db.WriteFile(path));
      var read = new DatabaseIfc(path);
      Assert.Empty(read.mErrors);
      // Entities not written for this release give an empty STEP line, so empty lines are dropped
      // on both sides and only what was written is compared.
      Assert.Equal(db.Select(x => x.StringSTEP()).Where(x => x != ""), read.Select(x => x.StringSTEP()).Where(x => x != ""));

      var sam = read.Project.RootElement().FindStructAnalysisModel(true);
      Assert.Equal(IfcAnalysisModelTypeEnum.LOADING_3D, sam.PredefinedType);
      // Sorting by ID restores creation order: a at the origin, then b at (6,0,0).
      var points = sam.IsGroupedBy.SelectMany(x => x.RelatedObjects).OfType<IfcStructuralPointConnection>().OrderBy(x => x.ID).ToList();
      Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(6, 0, 0) }, points.Select(x => x.Coordinates));
      Assert.Equal(new[] { true, true, true, true, true, true }, Fixities(points[0].AppliedCondition));
      Assert.Equal(new[] { true, true, false, false, false, false }, Fixities(points[1].AppliedCondition));
      // The Z spring keeps its value, while a free rotation has no stiffness at all rather than a
      // zero one.
      Assert.Equal(5000, points[1].AppliedCondition.TranslationalStiffnessZ.Stiffness.Measure);
      Assert.Null(points[1].AppliedCondition.RotationalStiffnessX.Stiffness);

      var curve = sam.IsGroupedBy.SelectMany(x => x.RelatedObjects).OfType<IfcStructuralCurveMember>().Single();
      Assert.Equal(7, curve.ID);
      // The member connects to the start point, then to the end point, the same order as points.
      Assert.Equal(points, curve.ConnectedBy.Select(x => x.RelatedStructuralConnection));
      curve.MaterialProfile(out IfcMaterial readMaterial, out IfcProfileDef readProfile);
      Assert.Equal("S355", readMaterial.Name);
      Assert.Equal(2.1e11, readMaterial.convert().YoungsModulus);
      Assert.Equal(7850, readMaterial.convert().ρ);
      Assert.Equal(0.2, ((IfcRectangleProfileDef)readProfile).YDim);
      // The member's line runs from (0,0,0) to (6,0,0), so its length is 6.
      Assert.Equal(6, curve.Line(read.Tolerance).Length, 6);

      var group = sam.LoadedBy.Single();
      Assert.Equal(IfcLoadGroupTypeEnum.LOAD_CASE, group.PredefinedType);
      Assert.Equal("Live", group.Name);
      Assert.Equal(release < ReleaseVersion.IFC4 ? Vector3d.Zero : new Vector3d(0, 0, -1), ((IfcStructuralLoadCase)group).SelfWeightVector);
      var actions = group.IsGroupedBy.SelectMany(x => x.RelatedObjects).OfType<IfcStructuralAction>().ToList();
      var pointAction = actions.OfType<IfcStructuralPointAction>().Single();
      Assert.Same(points[1], pointAction.AssignedToStructuralItem.RelatingElement);
      Assert.Equal(-10000, ((IfcStructuralLoadSingleForce)pointAction.AppliedLoad).ForceZ);
      Assert.Equal(IfcGlobalOrLocalEnum.GLOBAL, pointAction.GlobalOrLocal);
      var lineAction = actions.OfType<IfcStructuralLinearAction>().Single();
      Assert.Same(curve, lineAction.AssignedToStructuralItem.RelatingElement);
      // The three load components combine into one vector, here (0,0,-2000).
      Assert.Equal(new Vector3d(0, 0, -2000), ((IfcStructuralLoadLinearForce)lineAction.AppliedLoad).LinearForce);
      Assert.Equal(IfcGlobalOrLocalEnum.LOCAL_COORDS, lineAction.GlobalOrLocal);
    }

    [Fact]
    public void AnalysisModelDerivedFromColumnsAndBeamOfStorey()
    {
      var building = Building(ReleaseVersion.IFC4);
      var db = building.ModelContext;
      var storey = new IfcBuildingStorey(building, "Ground", 0);
      var profile = new IfcRectangleProfileDef(db, "SHS 200", 0.2, 0.2);
      var steel = new IfcMaterial(db, "Steel");
      var columnType = new IfcColumnType("SHS 200", new IfcMaterialProfile("SHS 200", steel, profile), IfcColumnTypeEnum.COLUMN);
      var beamType = new IfcBeamType("SHS 200", new IfcMaterialProfile("SHS 200", steel, profile), IfcBeamTypeEnum.BEAM);
      // The columns are vertical, 3 long at x=0 and x=5, and the beam joins their tops at z=3.
      var left = new IfcColumn(storey, columnType, new Line(0, 0, 0, 0, 0, 3), Vector3d.YAxis, IfcCardinalPointReference.MID, null) { Name = "C1" };
      var right = new IfcColumn(storey, columnType, new Line(5, 0, 0, 5, 0, 3), Vector3d.YAxis, IfcCardinalPointReference.MID, null) { Name = "C2" };
      var beam = new IfcBeam(storey, beamType, new Line(0, 0, 3, 5, 0, 3), Vector3d.ZAxis, IfcCardinalPointReference.MID, null) { Name = "B1" };

      var model = building.CreateOrFindStructAnalysisModel();
      var options = new IfcStructuralAnalysisModel.ConvertFromIfcOptions(db.ScaleSI);
      var data = new IfcObjectDefinition.SolidsData(new IfcStructuralAnalysisModel.PlaneDetectionContext(building, options.mDetect));
      var classifier = new IfcStructuralAnalysisModel.MemberClassifier();
      // BuildMembers uses what the ClassifyElement calls gathered in data, so it must run after
      // every element has been classified.
      foreach (IfcElement element in building.Extract<IfcElement>().Where(x => classifier.ShouldIncludeProduct(x, options)))
        classifier.ClassifyElement(element, data, db.Tolerance, Transform.Identity);
      // Each element gets exactly one analytical member, checked below.
      classifier.BuildMembers(model, data, Transform.Identity);

      foreach (IfcBuiltElement element in new IfcBuiltElement[] { left, right, beam })
        Assert.Single(element.AnalyticalMembers);
      var nodes = model.StructuralItems.OfType<IfcStructuralPointConnection>().Select(x => x.Coordinates).OrderBy(x => x.X).ThenBy(x => x.Z).ToList();
      // The column tops coincide with the beam ends, so the three members share four nodes rather
      // than six.
      Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(0, 0, 3), new Point3d(5, 0, 0), new Point3d(5, 0, 3) }, nodes);
      var beamMember = (IfcStructuralCurveMember)beam.AnalyticalMembers.Single();
      Assert.Equal(new Line(0, 0, 3, 5, 0, 3), beamMember.Line(db.Tolerance));
      beamMember.MaterialProfile(out IfcMaterial material, out IfcProfileDef memberProfile);
      // The derived member reuses the element type's material and profile instances instead of
      // copies.
      Assert.Same(steel, material);
      Assert.Same(profile, memberProfile);

      // read back from ifcXML the elements keep their placements, chained through the storey's and the building's
      string path = TempFile(".ifcxml");
      Assert.True(db.WriteFile(path));
      var read = new DatabaseIfc(path);
      foreach (IfcBuiltElement element in new IfcBuiltElement[] { left, right, beam })
        Assert.True(element.ObjectPlacement.GetPlane().EpsilonEquals(((IfcProduct)read[element.StepId]).ObjectPlacement.GetPlane(), 1e-9));

      // a column outline whose opposite sides differ a little is fitted by the rectangle of their mean
      var uneven = new IfcArbitraryClosedProfileDef("Wall", new IfcPolyline(db, new List<Tuple<double, double>> { Tuple.Create(0.0, 0.0), Tuple.Create(1.0, 0.0), Tuple.Create(1.0, 0.2), Tuple.Create(0.0, 0.22), Tuple.Create(0.0, 0.0) }));
      // Opposite sides of 0.2 and 0.22 average to 0.21 and the length is 1, giving 1 by 0.21;
      // rounding to nine places absorbs floating error.
      Rectangle3d fitted = uneven.FitRectangle(db.Tolerance);
      Assert.Equal(new[] { 1, 0.21 }, new[] { fitted.X.Length, fitted.Y.Length }.Select(x => Math.Round(x, 9)));

      // a column that the include filter names is still left out by a matching exclude filter
      var filtered = new IfcStructuralAnalysisModel.ConvertFromIfcOptions(db.ScaleSI);
      // "C" matches both C1 and C2; the exclude filter on "2" removes C2, and the beam, matched by
      // no include filter, is left out as well.
      filtered.includedFilterList.Add(new IfcStructuralAnalysisModel.ConvertFromIfcOptions.ClassFilter(new ApplicableFilter(typeof(IfcColumn))) { nameContains = new List<string> { "C" } });
      filtered.excludedFilterList.Add(new IfcStructuralAnalysisModel.ConvertFromIfcOptions.ClassFilter(new ApplicableFilter(typeof(IfcColumn))) { nameContains = new List<string> { "2" } });
      Assert.Same(left, building.Extract<IfcElement>().Single(x => classifier.ShouldIncludeProduct(x, filtered)));
    }

    [Fact]
    public void GenerationFactoryMaterialsStylesAndMembersFromParameters()
    {
      foreach (ReleaseVersion release in new[] { ReleaseVersion.IFC2x3, ReleaseVersion.IFC4 })
      {
        var building = Building(release);
        var db = building.ModelContext;
        var model = building.CreateOrFindStructAnalysisModel();
        var factory = new GenerationFactory(false);
        var material = factory.GetOrCreateMaterial(db, new Rhino.DocObjects.Material { Name = "Steel", DiffuseColor = Color.Red });
        // The lookup ignores the case of the name, so "STEEL" finds the Steel material and its
        // first colour, red, is kept.
        Assert.Same(material, factory.GetOrCreateMaterial(db, new Rhino.DocObjects.Material { Name = "STEEL", DiffuseColor = Color.Blue }));
        var styled = (IfcStyledRepresentation)material.HasRepresentation.Single().Representations.Single();
        var surfaceStyle = (IfcSurfaceStyle)styled.Items.Single().Styles.Single();
        Assert.Equal("Steel", surfaceStyle.Name);
        Assert.Equal(Color.Red.ToArgb(), ((IfcSurfaceStyleShading)surfaceStyle.Styles.Single()).SurfaceColour.Colour.ToArgb());
        var attributes = new Rhino.DocObjects.ObjectAttributes { ColorSource = Rhino.DocObjects.ObjectColorSource.ColorFromObject, ObjectColor = Color.Blue };
        var style = factory.GetStyleAssignment(db, null, attributes, null);
        // A duplicate of the same attributes finds the existing style. The style's type depends on
        // the release: IfcPresentationStyleAssignment before IFC4, IfcSurfaceStyle from IFC4 on.
        Assert.Same(style, factory.GetStyleAssignment(db, null, attributes.Duplicate(), null));
        Assert.IsType(release < ReleaseVersion.IFC4 ? typeof(IfcPresentationStyleAssignment) : typeof(IfcSurfaceStyle), style);

        var curveParams = new StructuralCurveMemberParams(IfcStructuralCurveMemberTypeEnum.PIN_JOINED_MEMBER, new IfcStructuralCurveMember.ExtremityAttributes { BoundaryCondition = db.Factory.FindOrCreateBoundaryNodeCondition(false, true, false, false, false, false, false) },
          null, 2, 1, 1, 0, new List<Point3d>(), new List<Curve>() { new LineCurve(new Point3d(0, 0, 0), new Point3d(4, 0, 0)) });
        var materialProfile = new IfcMaterialProfile("Steel CHS", material, new IfcCircleProfileDef(db, "CHS 100", 0.05));
        // One member is created for each curve; only the start extremity carries a boundary
        // condition, so the end connection has none.
        var created = curveParams.Curves.Select(c => model.CreateCurveMember(c, materialProfile, Vector3d.ZAxis, new IfcStructuralCurveMember.CreationOptions
          { StartAttributes = curveParams.StartExtremity, EndAttributes = curveParams.EndExtremity, PredefinedType = curveParams.MemberType }, new List<int>())).ToList();
        var member = created.Single();
        Assert.Equal(IfcStructuralCurveMemberTypeEnum.PIN_JOINED_MEMBER, member.PredefinedType);
        Assert.Same(curveParams.StartExtremity.BoundaryCondition, member.ConnectedBy.First().AppliedCondition);
        Assert.Null(member.ConnectedBy.Last().AppliedCondition);
        member.MaterialProfile(out IfcMaterial memberMaterial, out IfcProfileDef memberProfile);
        Assert.Same(material, memberMaterial);

        var surfaceParams = new StructuralSurfaceMemberParams(IfcStructuralSurfaceMemberTypeEnum.SHELL, true, new List<StructuralSurfaceMemberEdgeParams>(), 1, null);
        var mesh = new Mesh();
        mesh.Vertices.Add(0, 0, 0); mesh.Vertices.Add(4, 0, 0); mesh.Vertices.Add(4, 3, 0); mesh.Vertices.Add(0, 3, 0);
        mesh.Faces.AddFace(0, 1, 2, 3);
        // The single 4 by 3 quad becomes one shell with a connection at each of its four corners.
        var shells = model.CreateSurfaceMembersFromMesh("Deck", "", mesh, surfaceParams.MemberType, 0.25, material, db.Tolerance, 1, 10, new List<int>());
        var shell = shells.Single();
        Assert.Equal(IfcStructuralSurfaceMemberTypeEnum.SHELL, shell.PredefinedType);
        Assert.Equal(0.25, shell.Thickness);
        Assert.Same(material, shell.MaterialSelect);
        Assert.Equal(4, shell.ConnectedBy.Count);
        // The node at (4,0,0) is shared by the curve member's end and a shell corner, so it
        // connects two members.
        Assert.Contains(model.StructuralItems.OfType<IfcStructuralPointConnection>(), x => x.Coordinates == new Point3d(4, 0, 0) && x.ConnectsStructuralMembers.Count == 2);
        var corners = new List<IfcCartesianPoint>() { new IfcCartesianPoint(db, 0, 0, 3), new IfcCartesianPoint(db, 4, 0, 3), new IfcCartesianPoint(db, 4, 3, 3) };
        Assert.Same(material, new IfcStructuralSurfaceMember(model, new IfcFace(new IfcFaceOuterBound(new IfcPolyLoop(corners), true)), surfaceParams.MemberType, 0.2, material, 2).MaterialSelect);

        var instances = new List<BaseClassIfc>();
        // The factory reports only what it created, in order; the repeated material and style
        // lookups added nothing.
        factory.CollectInstances(instances);
        Assert.Equal(new BaseClassIfc[] { material, (BaseClassIfc)style }, instances);
      }
    }

    [Fact]
    public void BoundaryNodeConditionFoundAgainForSameFixities()
    {
      var db = new DatabaseIfc(true, ReleaseVersion.IFC4);
      var pinned = db.Factory.FindOrCreateBoundaryNodeCondition(true, true, true, true, false, false, false);
      var again = db.Factory.FindOrCreateBoundaryNodeCondition(true, new Triple<IfcTranslationalStiffnessSelect>(new IfcTranslationalStiffnessSelect(true), new IfcTranslationalStiffnessSelect(true), new IfcTranslationalStiffnessSelect(true)),
        new Triple<IfcRotationalStiffnessSelect>(new IfcRotationalStiffnessSelect(false), new IfcRotationalStiffnessSelect(false), new IfcRotationalStiffnessSelect(false)));
      // The flag form and the Triple form with equal fixities find the same condition instance.
      Assert.Same(pinned, again);
      Assert.NotSame(pinned, db.Factory.FindOrCreateBoundaryNodeCondition(true, true, true, true, true, false, false));
      Assert.NotSame(pinned, db.Factory.FindOrCreateBoundaryNodeCondition(false, true, true, true, false, false, false));
      // A rigid rotation about X, or a different first flag, gives a new condition, so three exist
      // in all.
      Assert.Equal(3, db.OfType<IfcBoundaryNodeCondition>().Count());
    }

    [Fact]
    public void PredefinedTypeOfALaterReleaseIsNotDefined()
    {
      var db = new DatabaseIfc(true, ReleaseVersion.IFC4);
      var profile = new IfcMaterialProfile("I", null, new IfcRectangleProfileDef(db, "R", 0.1, 0.2));
      // GIRDER_SEGMENT is not a value IFC4 accepts, so the type is stored as NOTDEFINED, while
      // JOIST is kept.
      Assert.Equal(IfcBeamTypeEnum.NOTDEFINED, new IfcBeamType("Girder", profile, IfcBeamTypeEnum.GIRDER_SEGMENT).PredefinedType);
      Assert.Equal(IfcBeamTypeEnum.JOIST, new IfcBeamType("Joist", profile, IfcBeamTypeEnum.JOIST).PredefinedType);
      var building = new IfcBuilding(db, "B");
      Assert.Equal(IfcAnalysisModelTypeEnum.LOADING_3D, building.CreateOrFindStructAnalysisModel().PredefinedType);
      // a part made without a type is not defined, written $
      Assert.EndsWith(",$);", new IfcBuildingElementPart(building, null, null).StringSTEP());
    }
  }
}
