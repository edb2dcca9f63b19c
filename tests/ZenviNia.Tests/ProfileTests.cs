/*
 * Builds IFC profiles, solids and curves in a DatabaseIfc, writes them to a temporary .ifc or
 * .ifcxml file, reads the file into a new database and checks both the stored attributes and the
 * Rhino geometry derived from them. Most tests loop over schema releases, because the entity types
 * written differ between IFC2x3, IFC4 and the IFC4X3 releases. WriteAndRead is the shared round
 * trip, and every check on geometry goes through Box or a direct distance compared against Tol.
 * Each test makes its own databases, so no state is shared between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using Xunit;
using ZenviNia.Ifc;
using ZenviNia.STEP;

namespace ZenviNia.Tests
{
  public class ProfileTests
  {
    /// <summary>
    /// Absolute distance, in model units, within which two points count as equal. Box and the
    /// direct DistanceTo checks use it.
    /// </summary>
    const double Tol = 1e-6;

    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so each call yields a fresh name. The
    /// extension is how these tests choose between STEP and XML output.
    /// </summary>
    static string TempFile(string extension) { return Path.Combine(Path.GetTempPath(), "zenvinia-profile-" + Guid.NewGuid().ToString("N") + extension); }

    /// <summary>
    /// Returns a new database parsed from the written file, never the one passed in, so later
    /// assertions see only what survived the file.
    /// </summary>
    static DatabaseIfc WriteAndRead(DatabaseIfc db, string extension)
    {
      string path = TempFile(extension);
      // A failed write stops the test here, before a missing or partial file is read.
      Assert.True(db.WriteFile(path));
      var read = new DatabaseIfc(path);
      // Read problems would otherwise show up later as confusing missing entities.
      Assert.Empty(read.mErrors);
      return read;
    }

    /// <summary>
    /// Both corners are compared with points at z = 0, so a box with any Z extent also fails. The
    /// message shows the actual corners.
    /// </summary>
    static void Box(BoundingBox box, double x0, double y0, double x1, double y1)
    {
      Assert.True(new Point3d(x0, y0, 0).DistanceTo(box.Min) < Tol && new Point3d(x1, y1, 0).DistanceTo(box.Max) < Tol, "box " + box.Min + " " + box.Max);
    }

    /// <summary>
    /// Takes flat x, y pairs. With an odd count, the last x has no y and xy[i + 1] throws. A closed
    /// outline must repeat its first pair at the end, as the callers do.
    /// </summary>
    static Polyline Points(params double[] xy)
    {
      var polyline = new Polyline();
      for (int i = 0; i < xy.Length; i += 2)
        polyline.Add(new Point3d(xy[i], xy[i + 1], 0));
      return polyline;
    }

    [Fact]
    public void ParametricProfilesWrittenReadBackWithTheirDimensionsAndOutlines()
    {
      foreach (ReleaseVersion release in new[] { ReleaseVersion.IFC4, ReleaseVersion.IFC2x3 })
      {
        var db = new DatabaseIfc(false, release);
        // The constructors register each profile in db. The instances are not kept, because the
        // test finds them again with OfType after reading back.
        new IfcIShapeProfileDef(db, "IPE 200", 100, 200, 5.6, 8.5) { FilletRadius = 12, FlangeEdgeRadius = 2 };
        new IfcRectangleHollowProfileDef(db, "RHS", 200, 100, 10) { OuterFilletRadius = 20, InnerFilletRadius = 10 };
        new IfcCircleHollowProfileDef(db, "CHS", 50, 5) { Position = new IfcAxis2Placement2D(db, new Point2d(10, 20), new Vector2d(1, 0)) };
        var read = WriteAndRead(db, ".ifc");

        var i = read.OfType<IfcIShapeProfileDef>().Single();
        // Arrays of doubles are compared exactly, so the round trip must reproduce each value bit
        // for bit.
        Assert.Equal(new[] { 100, 200, 5.6, 8.5, 12 }, new[] { i.OverallWidth, i.OverallDepth, i.WebThickness, i.FlangeThickness, i.FilletRadius });
        // IFC2x3 has no flange edge radius
        Assert.Equal(release == ReleaseVersion.IFC2x3, double.IsNaN(i.FlangeEdgeRadius));
        var rhs = read.OfType<IfcRectangleHollowProfileDef>().Single();
        Assert.Equal(new[] { 200, 100, 10, 20, 10.0 }, new[] { rhs.XDim, rhs.YDim, rhs.WallThickness, rhs.OuterFilletRadius, rhs.InnerFilletRadius });
        var chs = read.OfType<IfcCircleHollowProfileDef>().Single();
        Assert.Equal(new[] { "CHS", "RHS", "IPE 200" }, new IfcProfileDef[] { chs, rhs, i }.Select(x => x.Name));
        Assert.Equal(new[] { 50, 5.0 }, new[] { chs.Radius, chs.WallThickness });

        // outlines: in the profile's own XY, the position applied by the bounding box
        Box(i.GetPerimeter(true, 0.01).GetBoundingBox(true), -50, -100, 50, 100);
        Assert.True(i.GetPerimeter(true, 0.01).IsClosed);
        Box(rhs.GetPerimeter(true, 0.01).GetBoundingBox(true), -100, -50, 100, 50);
        // CHS of radius 50 with its position at (10, 20): the box runs from -40 to 60 in x and
        // from -30 to 70 in y.
        Box(chs.GetBoundingBox(true, Transform.Identity, 0.01), -40, -30, 60, 70);
        // One ring for the outer boundary and one for the void.
        List<Polyline> rings = rhs.CalcPolylines(true, 0.01);
        Assert.Equal(2, rings.Count);
        // The void is inset by the wall of 10: 200 - 20 = 180 by 100 - 20 = 80.
        Box(rings[1].BoundingBox, -90, -40, 90, 40);
        // Outer and inner circle, even when the fillets are not asked for.
        Assert.Equal(2, chs.CalcPolylines(false, 0.01).Count);
        // The inner circle has radius 50 - 5 = 45. It is centred on the origin although Position
        // is (10, 20): GetCurves stays in the profile's own XY.
        Box(chs.GetCurves(true, 0.01)[1].GetBoundingBox(true), -45, -45, 45, 45);
      }
    }

    [Fact]
    public void RoundedCornersOfAnOutlineAreTangentArcs()
    {
      var db = new DatabaseIfc(false, ReleaseVersion.IFC4);
      // Width 100, depth 200, web 6, flange 5. The web's clear height is therefore 200 - 2·5 =
      // 190.
      var i = new IfcIShapeProfileDef(db, "I", 100, 200, 6, 5) { FilletRadius = 8, FlangeEdgeRadius = 2 };
      // the exact area: flanges and web, plus the four root fillets, less the four edge roundings
      double area = 2 * 100 * 5 + 6 * 190 + 4 * (8 * 8 - Math.PI * 8 * 8 / 4) - 4 * (2 * 2 - Math.PI * 2 * 2 / 4);
      // The fine tolerance keeps the chords close enough to the arcs for the area to match to one
      // decimal.
      Polyline fine = i.CalcPolylines(true, 1e-4)[0];
      double shoelace = 0;
      // The loop stops one short of the end, because the last point repeats the first, so the
      // closing edge is already one of the pairs.
      for (int n = 0; n < fine.Count - 1; n++)
        shoelace += fine[n].X * fine[n + 1].Y - fine[n + 1].X * fine[n].Y;
      // The sum is taken with its sign, so the test passes only for a counter-clockwise outline.
      Assert.Equal(area, shoelace / 2, 1);
      // exact: 12 lines and 8 arcs; coarse: each rounding one chord (20 corners, closed)
      var exact = (PolyCurve)i.GetPerimeter(true, 0.01);
      Assert.Equal(20, exact.SegmentCount);
      Assert.Equal(8, Enumerable.Range(0, 20).Count(n => exact.SegmentCurve(n) is ArcCurve));
      Assert.Equal(21, i.CalcPolylines(false, 0.01)[0].Count);
    }

    [Fact]
    public void ProfileTextAsStepLineJsonAndXmlGivesTheSameProfile()
    {
      // a STEP line read alone (as telviRa and the section library read a profile): IFC2x3 reads five dimensions
      var line = ParserIfc.Parse("#7= IFCISHAPEPROFILEDEF(.AREA.,'HEA 100',$,100.,96.,5.,8.,12.,3.,$);", ReleaseVersion.IFC2x3, null) as IfcIShapeProfileDef;
      Assert.Equal(new[] { 100, 96, 5, 8, 12.0 }, new[] { line.OverallWidth, line.OverallDepth, line.WebThickness, line.FlangeThickness, line.FilletRadius });
      Assert.True(double.IsNaN(line.FlangeEdgeRadius));
      Assert.Equal("HEA 100", line.Name);

      var db = new DatabaseIfc(false, ReleaseVersion.IFC4);
      // Depth 100, width 50, thickness 8. EdgeRadius is never set.
      var l = new IfcLShapeProfileDef(db, "L 100x50x8", 100, 50, 8) { FilletRadius = 10 };
      // The JSON is parsed into a separate, fresh database. An unset radius must still come back
      // as NaN.
      var json = new DatabaseIfc(false, ModelView.Ifc4NotAssigned).ParseJsonObject<IfcProfileDef>(JObject.Parse(l.ToJSON())) as IfcLShapeProfileDef;
      Assert.Equal(new[] { 100, 50, 8, 10.0 }, new[] { json.Depth, json.Width, json.Thickness, json.FilletRadius });
      Assert.True(double.IsNaN(json.EdgeRadius));
      Assert.Equal("L 100x50x8", json.Name);

      // The L profile is looked up at 1 in the read database. The cast uses as, so any other
      // entity there gives null and the next line throws.
      var xml = WriteAndRead(db, ".ifcxml")[1] as IfcLShapeProfileDef;
      Assert.Equal(new[] { 100, 50, 8, 10.0 }, new[] { xml.Depth, xml.Width, xml.Thickness, xml.FilletRadius });
      // The outline is centred on its bounding box, not on the corner of the angle: width 50 gives
      // ±25 and depth 100 gives ±50.
      Box(xml.GetPerimeter(false, 0.01).GetBoundingBox(true), -25, -50, 25, 50);
    }

    [Fact]
    public void ClosedPolylineBecomesArbitraryClosedProfileAndBack()
    {
      // Six corners of an L, plus the first point repeated as a seventh.
      Polyline outline = Points(0, 0, 4, 0, 4, 1, 1, 1, 1, 3, 0, 3, 0, 0);
      foreach (ReleaseVersion release in new[] { ReleaseVersion.IFC2x3, ReleaseVersion.IFC4 })
      {
        var db = new DatabaseIfc(false, release);
        var ids = new List<int>();
        // ids collects the step ids of the entities created. The profile comes last, after the
        // curve it refers to.
        var profile = IfcProfileDef.defineProfile(db, "L", new PolylineCurve(outline), new IfcRepresentationItem.ConvertCurveOptions(db), ids) as IfcArbitraryClosedProfileDef;
        Assert.Equal(profile.StepId, ids.Last());
        // before IFC4 a polyline of 2D points closed by its first point; from IFC4 an indexed poly curve over a 2D point list
        if (release == ReleaseVersion.IFC2x3)
        {
          var polyline = Assert.IsType<IfcPolyline>(profile.OuterCurve);
          // The closing point is the same object as the first point, not a copy with equal
          // coordinates.
          Assert.Same(polyline.Points[0], polyline.Points[6]);
          Assert.True(polyline.Points[3].Is2D);
        }
        else
          Assert.IsType<IfcCartesianPointList2D>(Assert.IsType<IfcIndexedPolyCurve>(profile.OuterCurve).Points);

        var read = WriteAndRead(db, ".ifc").OfType<IfcArbitraryClosedProfileDef>().Single();
        // Each release writes its own curve type, and reading must give back that same type.
        Assert.Equal(profile.OuterCurve.GetType(), read.OuterCurve.GetType());
        // The coordinates must come back exactly equal after the round trip.
        Assert.Equal(outline.ToArray(), read.CalcPolylines(false, 0.001)[0].ToArray());
        Assert.True(read.GetPerimeter(true, 0.001).IsClosed);
      }
      // a rectangle and a circle are recognised as parametric profiles, placed at their centres
      var db4 = new DatabaseIfc(false, ReleaseVersion.IFC4);
      var options = new IfcRepresentationItem.ConvertCurveOptions(db4);
      // Corners 10..110 by 20..70 give XDim 100 and YDim 50 about the centre (60, 45).
      var rectangle = Assert.IsType<IfcRectangleProfileDef>(IfcProfileDef.defineProfile(db4, "R", new PolylineCurve(Points(10, 20, 110, 20, 110, 70, 10, 70, 10, 20)), options, null));
      Assert.Equal(new Point3d(60, 45, 0), rectangle.Position.Plane().Origin);
      Box(rectangle.GetBoundingBox(true, Transform.Identity, 0.01), 10, 20, 110, 70);
      // The circle is centred on the origin, so no placement is written.
      var circle = Assert.IsType<IfcCircleProfileDef>(IfcProfileDef.defineProfile(db4, "C", new ArcCurve(new Circle(25)), options, null));
      Assert.Null(circle.Position);
      Assert.Equal(25, circle.Radius, 9);
      // a profile with voids left without inner curves is written as a closed profile
      var square = new IfcPolyline(db4, new[] { (0.0, 0.0), (1.0, 0.0), (1.0, 1.0), (0.0, 0.0) }.Select(x => Tuple.Create(x.Item1, x.Item2)));
      new IfcArbitraryProfileDefWithVoids("W", square, new List<IfcCurve>());
      // The lookup filters by name, because db4 also holds the R and C profiles.
      Assert.IsType<IfcArbitraryClosedProfileDef>(WriteAndRead(db4, ".ifc").OfType<IfcArbitraryClosedProfileDef>().Single(x => x.Name == "W"));
    }

    [Fact]
    public void NestedCurvesBecomeHollowProfilesWhenTheirWallIsEven()
    {
      var db = new DatabaseIfc(false, ReleaseVersion.IFC4);
      var options = new IfcRepresentationItem.ConvertCurveOptions(db);
      // The inner circle is given first. The result still takes the outer radius 50, with wall 50
      // - 45 = 5.
      var tube = IfcProfileDef.CreateFromCurves(db, "CHS", new List<Curve> { new ArcCurve(new Circle(45)), new ArcCurve(new Circle(50)) }, options, new List<int>()).Single();
      Assert.Equal(new[] { 50, 5.0 }, new[] { ((IfcCircleHollowProfileDef)tube).Radius, ((IfcCircleHollowProfileDef)tube).WallThickness });
      // Outer 200 by 100 and inner 180 by 80 give a wall of 10 on every side.
      var box = IfcProfileDef.CreateFromCurves(db, "RHS", new List<Curve> { new PolylineCurve(Points(-100, -50, 100, -50, 100, 50, -100, 50, -100, -50)), new PolylineCurve(Points(-90, -40, 90, -40, 90, 40, -90, 40, -90, -40)) }, options, new List<int>()).Single();
      Assert.Equal(10, Assert.IsType<IfcRectangleHollowProfileDef>(box).WallThickness, 9);
      Box(box.GetBoundingBox(true, Transform.Identity, 0.01), -100, -50, 100, 50);
      // Both rectangles are centred on the origin, so no placement is needed.
      Assert.Null(((IfcRectangleHollowProfileDef)box).Position);
      // a wall of 10 on one side and 20 on the other keeps the two curves, the inner one a void
      var uneven = IfcProfileDef.CreateFromCurves(db, "", new List<Curve> { new PolylineCurve(Points(-100, -50, 100, -50, 100, 50, -100, 50, -100, -50)), new PolylineCurve(Points(-90, -30, 90, -30, 90, 30, -90, 30, -90, -30)) }, options, new List<int>()).Single();
      Assert.Single(Assert.IsType<IfcArbitraryProfileDefWithVoids>(uneven).InnerCurves);
      Assert.Equal(2, uneven.CalcPolylines(false, 0.001).Count);
    }

    [Fact]
    public void MirroredAndCompositeProfilesPlaceTheirParts()
    {
      foreach (ReleaseVersion release in new[] { ReleaseVersion.IFC4, ReleaseVersion.IFC2x3 })
      {
        var db = new DatabaseIfc(false, release);
        // a channel 200 deep with 80 wide flanges, its web's back moved onto the Y axis; the mirror faces the other way
        var channel = new IfcUShapeProfileDef(db, "U", 200, 80, 6, 10) { Position = new IfcAxis2Placement2D(db, new Point2d(40, 0), new Vector2d(1, 0)) };
        new IfcCompositeProfileDef("2U", channel, new IfcMirroredProfileDef(channel, "U mirrored"));
        var composite = WriteAndRead(db, ".ifc").OfType<IfcCompositeProfileDef>().Single();
        // Together the two channels span -80..80.
        Box(composite.GetBoundingBox(true, Transform.Identity, 0.01), -80, -100, 80, 100);
        // IFC2x3 has no mirrored profile: a derived profile with the mirroring operator
        var mirrored = composite.Profiles.OfType<IfcDerivedProfileDef>().Single();
        Assert.Equal(release == ReleaseVersion.IFC2x3 ? typeof(IfcDerivedProfileDef) : typeof(IfcMirroredProfileDef), mirrored.GetType());
        Box(mirrored.GetBoundingBox(true, Transform.Identity, 0.01), -80, -100, 0, 100);
        // One polyline for each part.
        Assert.Equal(2, composite.CalcPolylines(false, 0.01).Count);
      }
    }

    [Fact]
    public void MechanicalValuesOfAProfileTravelAsItsPsetFromIfc4AndAsStructuralPropertiesBefore()
    {
      foreach (ReleaseVersion release in new[] { ReleaseVersion.IFC4, ReleaseVersion.IFC2x3 })
      {
        var db = new DatabaseIfc(false, release);
        // 7854 ≈ π·50², the area of the circle of radius 50.
        new Pset_ProfileMechanical(new IfcCircleProfileDef(db, "D100", 50)) { CrossSectionArea = 7854, MomentOfInertiaY = 4.9e6, ShearAreaY = 7000 };
        IfcProfileProperties properties = WriteAndRead(db, ".ifc").OfType<IfcCircleProfileDef>().Single().HasProperties.Single();
        if (release == ReleaseVersion.IFC2x3)
        {
          var values = Assert.IsType<IfcStructuralProfileProperties>(properties);
          // ShearAreaY is read back as ShearDeformationAreaY.
          Assert.Equal(new[] { 7854, 4.9e6, 7000 }, new[] { values.CrossSectionArea, values.MomentOfInertiaY, values.ShearDeformationAreaY });
          // A value never set comes back as NaN.
          Assert.True(double.IsNaN(values.MomentOfInertiaZ));
          // In IFC2x3 the properties carry the profile's name, not the property set's name.
          Assert.Equal("D100", values.Name);
        }
        else
        {
          Assert.Equal("Pset_ProfileMechanical", properties.Name);
          // Only the three values that were set are written.
          Assert.Equal(new[] { "CrossSectionArea", "MomentOfInertiaY", "ShearAreaY" }, properties.Properties.Keys.OrderBy(x => x));
          Assert.Equal(4.9e6, ((IfcMeasureValue)((IfcPropertySingleValue)properties.Properties["MomentOfInertiaY"]).NominalValue).Measure);
        }
      }
    }

    [Fact]
    public void ExtrudedAreaSolidWrittenReadBackAndConvertedForRhino()
    {
      var db = new DatabaseIfc(false, ReleaseVersion.IFC4);
      // XDim 200 and YDim 100.
      var profile = new IfcRectangleProfileDef(db, "200x100", 200, 100);
      // a plane at x = 1000 facing world X: the profile's X runs along world Y, its Y along world Z
      var placement = new IfcAxis2Placement3D(db, new Plane(new Point3d(1000, 0, 0), Vector3d.YAxis, Vector3d.ZAxis));
      // No direction is given, so the extrusion runs along the placement's Z, as the next checks
      // confirm.
      new IfcExtrudedAreaSolid(profile, placement, 3000);
      var solid = WriteAndRead(db, ".ifc").OfType<IfcExtrudedAreaSolid>().Single();
      Assert.Equal(3000, solid.Depth);
      Assert.Equal(new Vector3d(0, 0, 1), solid.ExtrudedDirection.Vector3d);
      Assert.Equal(new[] { 200, 100.0 }, new[] { ((IfcRectangleProfileDef)solid.SweptArea).XDim, ((IfcRectangleProfileDef)solid.SweptArea).YDim });

      BoundingBox box = solid.GetBoundingBox(true, 0.01);
      // The placement's Z is Y × Z = world X, so the solid runs from x = 1000 to 1000 + 3000. Its
      // cross section spans ±100 in world Y and ±50 in world Z.
      Assert.True(new Point3d(1000, -100, -50).DistanceTo(box.Min) < Tol && new Point3d(4000, 100, 50).DistanceTo(box.Max) < Tol);
      Assert.True(new Point3d(4000, 0, 0).DistanceTo(solid.ExtrusionLine.To) < Tol && new Point3d(1000, 0, 0).DistanceTo(solid.ExtrusionLine.From) < Tol);
      Extrusion extrusion = solid.CreateExtrusion(0.01);
      Assert.True(new Point3d(4000, 0, 0).DistanceTo(extrusion.PathEnd) < Tol);
      // The profile at the start of the path lies in the plane x = 1000.
      BoundingBox start = extrusion.Profile3d(0, 0).GetBoundingBox(true);
      Assert.True(new Point3d(1000, -100, -50).DistanceTo(start.Min) < Tol && new Point3d(1000, 100, 50).DistanceTo(start.Max) < Tol);
      // the stand-in's kernel does not turn an extrusion into a Brep: it answers null, as Rhino does when that fails
      Assert.Null(solid.CreateBrep(new IfcRepresentationItem.GeometryGenerateOptions(new IfcRepresentationItem.ConvertCurveOptions(db), true)));
      // a direction oblique to the profile makes no extrusion
      solid.ExtrudedDirection = new IfcDirection(db, 0, 1, 1);
      // (0, 1, 1) is not perpendicular to the profile plane.
      Assert.Null(solid.CreateExtrusion(0.01));
      // direction ratios are no length: (0, 0, 2) extrudes by the depth, in memory and read back from .ifc and .ifcxml
      solid.ExtrudedDirection = new IfcDirection(solid.ModelContext, 0, 0, 2);
      // The in-memory solid comes first, then the .ifc and the .ifcxml copies. Each must end at
      // 4000, not at 1000 + 2·3000.
      foreach (IfcExtrudedAreaSolid s in new[] { ".ifc", ".ifcxml" }.Select(x => WriteAndRead(solid.ModelContext, x).OfType<IfcExtrudedAreaSolid>().Single()).Prepend(solid))
        Assert.True(new Point3d(4000, 100, 50).DistanceTo(s.GetBoundingBox(true, 0.01).Max) < Tol && new Point3d(4000, 0, 0).DistanceTo(s.ExtrusionLine.To) < Tol);
    }

    /// <summary>
    /// A line of unit direction from the origin, used from parameter 0 to length and placed at (x,
    /// y) facing (dx, dy).
    /// </summary>
    static IfcCurveSegment Straight(DatabaseIfc db, double x, double y, double dx, double dy, double length)
    {
      var line = new IfcLine(new IfcCartesianPoint(db, 0, 0), new IfcVector(db, new Vector3d(1, 0, 0)));
      return new IfcCurveSegment(TransitionCode.CONTINUOUS, new IfcAxis2Placement2D(db, new Point2d(x, y), new Vector2d(dx, dy)), 0, length, line);
    }

    [Fact]
    public void GradientCurveOverItsPlanCurveWrittenReadBackAndDrawnIn3D()
    {
      foreach (ReleaseVersion release in new[] { ReleaseVersion.IFC4X3, ReleaseVersion.IFC4X3_RC2 })
      {
        var db = new DatabaseIfc(false, release);
        // Along X from 0 to 100, then from 100 to 150.
        var plan = new IfcCompositeCurve(new IfcSegment[] { Straight(db, 0, 0, 1, 0, 100), Straight(db, 100, 0, 1, 0, 50) });
        // level at 10 for 60, then rising 1 in 10 (segment lengths along the slope)
        new IfcGradientCurve(plan, new[] { Straight(db, 0, 10, 1, 0, 60), Straight(db, 60, 10, 1, 0.1, Math.Sqrt(90 * 90 + 9 * 9)) });
        var read = WriteAndRead(db, ".ifc").OfType<IfcGradientCurve>().Single();
        Assert.Equal(2, read.Segments.Count);
        Assert.Equal(2, ((IfcCompositeCurve)read.BaseCurve).Segments.Count);
        // one section per stretch where neither plan nor profile changes segment: 0-60, 60-100, 100-150
        Assert.Equal(new[] { 60, 100, 150.0 }, read.GetSections(0.001, double.NaN, double.NaN).Select(x => Math.Round(x.Path.Last().X, 6)));
        // from a start inside a profile segment: that segment's stretch first, from the elevation there
        Assert.Equal(new[] { 60, 100, 150.0 }, read.GetSections(0.001, 30, double.NaN).Select(x => Math.Round(x.Path.Last().X, 6)));
        // Elevation 10 + (80 - 60)·0.1 = 12.
        Assert.Equal(12, read.GetSections(0.001, 80, double.NaN).First().Path.First().Z, 6);
        Curve curve = read.ToRhinoCurve(0.001, 0.001);
        // The end point (150, 0, 19) follows from the level stretch plus the rise of 9.
        Assert.True(new Point3d(0, 0, 10).DistanceTo(curve.PointAtStart) < Tol && new Point3d(150, 0, 19).DistanceTo(curve.PointAtEnd) < Tol, curve.PointAtEnd.ToString());
      }
      // an RC1 file holds no inherited attributes: the base curve and end point are read as written
      string path = TempFile(".ifc");
      // Two arguments are given: the polyline as base curve and a 2D placement as end point.
      File.WriteAllText(path, "ISO-10303-21;\nHEADER;\nFILE_DESCRIPTION(('ViewDefinition [notYetAssigned]'),'2;1');\nFILE_NAME('rc1.ifc','2020-01-01T00:00:00',(''),(''),'','','');\nFILE_SCHEMA(('IFC4X3_RC1'));\nENDSEC;\nDATA;\n"
        + "#1= IFCCARTESIANPOINT((0.,0.));\n#2= IFCCARTESIANPOINT((100.,0.));\n#3= IFCPOLYLINE((#1,#2));\n#4= IFCAXIS2PLACEMENT2D(#2,$);\n#5= IFCGRADIENTCURVE(#3,#4);\nENDSEC;\nEND-ISO-10303-21;\n");
      // The file is read directly, so its errors are not asserted empty as in WriteAndRead.
      var rc1 = new DatabaseIfc(path).OfType<IfcGradientCurve>().Single();
      Assert.IsType<IfcPolyline>(rc1.BaseCurve);
      Assert.IsType<IfcAxis2Placement2D>(rc1.EndPoint);
    }

    [Fact]
    public void PolylineDropsRepeatedAndBacktrackingPointsAndClosesOnItsFirstPoint()
    {
      var db = new DatabaseIfc(false, ReleaseVersion.IFC2x3);
      // Eight points. The third and the last lie within 0.00005 of the third-before and of the
      // first point.
      var polyline = new IfcPolyline(db, new List<Tuple<double, double, double>> {
        Tuple.Create(0.0, 0.0, 0.0), Tuple.Create(10.0, 0.0, 0.0), Tuple.Create(10.0, 0.00005, 0.0), Tuple.Create(20.0, 0.0, 0.0),
        Tuple.Create(15.0, 0.0, 0.0), Tuple.Create(15.0, 5.0, 0.0), Tuple.Create(0.0, 5.0, 0.0), Tuple.Create(0.0, 0.00005, 0.0) });
      // within tolerance the repeated point; the spike to x = 20 (its return lies on the way out); a point ahead on the line stays
      polyline.RemoveCollinearPoints(0.001);
      // Six points remain: (10, 0.00005) and (20, 0) are dropped, while the point at 10, ahead on
      // the line, and (0, 0.00005) stay.
      Assert.Equal(new[] { 0, 10, 15, 15, 0, 0.0 }, polyline.Points.Select(x => x.Location.X));
      // The last point is still a separate object, even though it lies within tolerance of the
      // first.
      Assert.NotSame(polyline.Points[0], polyline.Points.Last());
      // The near-duplicate last point is replaced by the first point rather than a new point being
      // appended, as the six Y values read back below show.
      polyline.SnapClosingPoint();
      Assert.Same(polyline.Points[0], polyline.Points.Last());
      Assert.True(polyline.ToRhinoCurve(0.001, 0.001).IsClosed);
      // the Rhino polyline leaves out points within the model's tolerance of the one before
      var near = new IfcPolyline(db, new List<Tuple<double, double, double>> { Tuple.Create(0.0, 0.0, 0.0), Tuple.Create(0.00005, 0.0, 0.0), Tuple.Create(1.0, 0.0, 0.0) });
      Assert.Equal(2, near.ToPolyline().Count);
      // written and read back (IFC2x3): the points and the shared closing point
      var read = WriteAndRead(db, ".ifc").OfType<IfcPolyline>().First(x => x.Points.Count == 6);
      // The shared closing point survives the write and read as one object.
      Assert.Same(read.Points[0], read.Points.Last());
      Assert.Equal(new[] { 0, 0, 0, 5, 5, 0.0 }, read.Points.Select(x => x.Location.Y));
    }
  }
}
