using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Geometry;
using Xunit;
using ZenviNia.Ifc;
using ZenviNia.STEP;

namespace ZenviNia.Tests
{
  public class GeometryTests
  {
    const double Tol = 1e-9;

    static void Near(Point3d expected, Point3d actual) { Assert.True(expected.DistanceTo(actual) < 1e-6, "expected " + expected + ", got " + actual); }

    [Fact]
    public void PlacementsGiveBackTheirPlaneAndOperatorsMoveWhereIfcSays()
    {
      var db = new DatabaseIfc(false, ReleaseVersion.IFC4X3);
      var plane = new Plane(new Point3d(1, 2, 3), new Vector3d(1, 1, 0), new Vector3d(-1, 1, 1));
      var placement = new IfcAxis2Placement3D(db, plane);
      Assert.True(placement.Plane().EpsilonEquals(plane, Tol));
      Near(plane.PointAt(2, 0, 1), placement.Transform() * new Point3d(2, 0, 1));
      // the world's plane writes no axes; a RefDirection leaning on the Axis is made orthogonal to it
      Assert.Null(new IfcAxis2Placement3D(db, Plane.WorldXY).Axis);
      var leaning = new IfcAxis2Placement3D(new IfcCartesianPoint(db, 0, 0, 0)) { Axis = new IfcDirection(db, 0, 0, 2), RefDirection = new IfcDirection(db, 1, 0, 1) };
      Assert.True(leaning.Plane().EpsilonEquals(Plane.WorldXY, Tol));

      // U3 = Axis3 (Z), U1 = Axis1 (Y), U2 = U3 x U1 (-X): (1,0,0) goes to the origin + 2 U1, (0,1,0) to the origin + 2 U2
      var op = new IfcCartesianTransformationOperator3D(new IfcCartesianPoint(db, 10, 0, 0)) { Axis1 = new IfcDirection(db, 0, 1, 0), Axis3 = new IfcDirection(db, 0, 0, 1), Scale = 2 };
      Near(new Point3d(10, 2, 0), op.Transform() * new Point3d(1, 0, 0));
      Near(new Point3d(8, 0, 0), op.Transform() * new Point3d(0, 1, 0));
      // in 2D, U2 is U1's complement turned to Axis2's side: with Axis2 against it the operator mirrors, without it turns
      var mirror = new IfcCartesianTransformationOperator2D(db) { Axis1 = new IfcDirection(db, -1, 0), Axis2 = new IfcDirection(db, 0, 1) };
      Near(new Point3d(-1, 2, 0), mirror.Transform() * new Point3d(1, 2, 0));
      mirror.Axis2 = null;
      Near(new Point3d(-1, -2, 0), mirror.Transform() * new Point3d(1, 2, 0));
      // an operator made from a transform gives that transform back
      Transform t = Transform.Translation(1, 2, 3) * Transform.Rotation(0.3, new Vector3d(1, 2, 2), Point3d.Origin) * Transform.Scale(Point3d.Origin, 1.5);
      var ids = new List<int>();
      var made = IfcCartesianTransformationOperator3D.create(db, t, ids);
      Assert.Equal(made.StepId, ids.Last());
      Near(t * new Point3d(4, -5, 6), made.Transform() * new Point3d(4, -5, 6));
      // read back from ifcXML with its origin, axes and scale
      string path = Path.Combine(Path.GetTempPath(), "zenvinia-" + Guid.NewGuid().ToString("N") + ".ifcxml");
      Assert.True(db.WriteFile(path));
      Near(t * new Point3d(4, -5, 6), ((IfcCartesianTransformationOperator3D)new DatabaseIfc(path)[made.StepId]).Transform() * new Point3d(4, -5, 6));
    }

    [Fact]
    public void PolylineArcAndCompositeCurveWriteReadAndComeBackAsTheSameCurves()
    {
      var polyline = new PolylineCurve(new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 3, 0) });
      var arc = new ArcCurve(new Arc(new Point3d(0, 0, 1), new Point3d(1, 1, 1), new Point3d(2, 0, 1)));
      // a line, then an arc turning clockwise seen from above: in 2D it is an upward circle run against its sense
      var composite = new PolyCurve();
      composite.Append(new Line(new Point3d(0, 5, 0), new Point3d(2, 5, 0)));
      composite.Append(new Arc(new Point3d(2, 5, 0), new Point3d(3, 4, 0), new Point3d(4, 5, 0)));
      Curve[] curves = { polyline, arc, composite };
      foreach (ReleaseVersion release in new[] { ReleaseVersion.IFC4X3, ReleaseVersion.IFC2x3 })
      {
        var db = new DatabaseIfc(false, release);
        var options = new IfcRepresentationItem.ConvertCurveOptions(db) { ExportArcs = true };
        int[] ids = curves.Select(x => IfcBoundedCurve.Construct(db, x, options).StepId).ToArray();
        Assert.IsType<IfcTrimmedCurve>(db[ids[1]]);
        Assert.IsType<IfcCompositeCurve>(db[ids[2]]);
        Assert.IsType(release == ReleaseVersion.IFC2x3 ? typeof(IfcPolyline) : typeof(IfcIndexedPolyCurve), db[ids[0]]);
        var read = new List<IfcCurve[]>();
        foreach (string extension in new[] { ".ifc", ".ifcxml" })
        {
          string path = Path.Combine(Path.GetTempPath(), "zenvinia-" + Guid.NewGuid().ToString("N") + extension);
          Assert.True(db.WriteFile(path));
          var file = new DatabaseIfc(path);
          Assert.Empty(file.mErrors);
          read.Add(ids.Select(x => (IfcCurve)file[x]).ToArray());
        }
        // and as JSON (how profiles are exchanged), read into another model
        var json = new DatabaseIfc(false, release);
        read.Add(ids.Select(x => json.ParseJsonObject<IfcCurve>(db[x].getJson(null, new BaseClassIfc.SetJsonOptions()))).ToArray());
        for (int i = 0; i < curves.Length; i++)
        foreach (IfcCurve ifc in read.Select(x => x[i]))
        {
          Curve back = ifc.ToRhinoCurve(db.Tolerance, db.Tolerance);
          Assert.Equal(curves[i].GetLength(), back.GetLength(), 6);
          foreach (double s in new[] { 0, 0.3, 0.5, 0.8, 1 })
            Near(curves[i].PointAtNormalizedLength(s), back.PointAtNormalizedLength(s));
        }
      }
    }

    [Fact]
    public void ApplyTransformMovesItemsOnceAndTheirBoxesFollow()
    {
      var db = new DatabaseIfc(false, ReleaseVersion.IFC4X3);
      var options = new IfcRepresentationItem.ConvertCurveOptions(db) { ExportArcs = true, NoCurve2D = true };
      var arc = (IfcTrimmedCurve)IfcBoundedCurve.Construct(db, new ArcCurve(new Arc(new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(-1, 0, 0))), options);
      var box = new IfcBoundingBox(db, new BoundingBox(new Point3d(0, 0, 0), new Point3d(1, 2, 3)));
      var corner = box.Corner;
      var mapped = new IfcMappedItem(new IfcRepresentationMap(new IfcShapeRepresentation(box)), null);
      Transform t = Transform.Translation(10, 0, 0) * Transform.Rotation(Math.PI / 2, Point3d.Origin);
      var transformer = new IfcRepresentationItem.PointTransformer(t);
      arc.ApplyTransform(transformer);
      box.ApplyTransform(transformer);
      // the same transformer moves a point it has moved only once
      transformer.TransformPoint(corner);
      mapped.ApplyTransform(transformer);
      // two face sets, or two curves, on one point list: the list moves once
      var shared = new IfcCartesianPointList3D(db, new[] { new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 1) });
      foreach (var set in new[] { new IfcTriangulatedFaceSet(shared, new[] { Tuple.Create(1, 2, 3) }), new IfcTriangulatedFaceSet(shared, new[] { Tuple.Create(1, 3, 2) }) })
        set.ApplyTransform(transformer);
      Near(t * new Point3d(1, 0, 0), shared.Points()[0]);
      var shared2d = new IfcCartesianPointList2D(db, new[] { new Point2d(1, 0), new Point2d(0, 1) });
      foreach (var curve in new[] { new IfcIndexedPolyCurve(shared2d), new IfcIndexedPolyCurve(shared2d) })
        curve.ApplyTransform(transformer);
      Near(t * new Point3d(1, 0, 0), new Point3d(shared2d.CoordList[0].Item1, shared2d.CoordList[0].Item2, 0));

      Curve moved = arc.ToRhinoCurve(Tol, Tol);
      Near(new Point3d(10, 1, 0), moved.PointAtStart);
      Near(new Point3d(10, -1, 0), moved.PointAtEnd);
      BoundingBox arcBox = arc.GetBoundingBox(true);
      Near(new Point3d(9, -1, 0), arcBox.Min);
      Near(new Point3d(10, 1, 0), arcBox.Max);
      Near(new Point3d(10, 0, 0), corner.Location);
      Near(new Point3d(10, 0, 0), box.GetBoundingBox(true).Min);
      // a mapped item keeps its source and gets the transform as its target
      Near(t * new Point3d(1, 1, 1), mapped.MappingTarget.Transform() * new Point3d(1, 1, 1));
    }

    [Fact]
    public void ItemsAreEquivalentByTheirAttributesWithinToleranceAndByTheirStyles()
    {
      var db = new DatabaseIfc(false, ReleaseVersion.IFC4X3);
      var options = new IfcRepresentationItem.ConvertCurveOptions(db) { ExportArcs = true };
      IfcBoundedCurve Arc(double y) => IfcBoundedCurve.Construct(db, new ArcCurve(new Arc(new Point3d(0, y, 1), new Point3d(1, y + 1, 1), new Point3d(2, y, 1))), options);
      IfcBoundedCurve a = Arc(0), b = Arc(1e-5), c = Arc(0.1);
      Assert.True(a.IsEquivalentTo(b, 1e-4));
      Assert.False(a.IsEquivalentTo(b, 1e-6));
      Assert.False(a.IsEquivalentTo(c, 1e-4));
      Assert.False(a.IsEquivalentTo(new IfcBoundingBox(db, new BoundingBox(Point3d.Origin, new Point3d(1, 1, 1))), 1e-4));
      // an item is equivalent only to one styled alike
      new IfcStyledItem(a, new IfcStyleAssignmentSelect[0]) { Name = "red" };
      Assert.False(a.IsEquivalentTo(b, 1e-4));
      new IfcStyledItem(b, new IfcStyleAssignmentSelect[0]) { Name = "red" };
      Assert.True(a.IsEquivalentTo(b, 1e-4));
    }

    [Fact]
    public void GeometryIsRefusedAtTheLicenceCheckAndComputedBehindIt()
    {
      var host = Host.Rhino;
      var db = new DatabaseIfc(false, ReleaseVersion.IFC4X3);
      var generate = new IfcRepresentationItem.GeometryGenerateOptions(db);
      var curve = IfcBoundedCurve.Construct(db, new LineCurve(new Point3d(0, 0, 1), new Point3d(3, 4, 1)), new IfcRepresentationItem.ConvertCurveOptions(db));
      var box = new IfcBoundingBox(db, new BoundingBox(new Point3d(0, 0, 0), new Point3d(1, 2, 3)));
      Assert.Throws<Exception>(() => curve.GetGeometry(generate));
      Assert.Throws<Exception>(() => box.GetBrep(generate));

      // behind the check: a curve gives its curve, and mapped it is moved to the mapping target
      int missing = 0;
      var line = (Curve)curve.CollectGeometry(generate, ref missing).Single();
      Assert.Equal(5, line.GetLength(), 9);
      var target = IfcCartesianTransformationOperator3D.create(db, Transform.Translation(0, 0, 5), null);
      var mapped = (Curve)new IfcMappedItem(new IfcRepresentationMap(new IfcShapeRepresentation(curve)), target).CollectGeometry(generate, ref missing).Single();
      Near(new Point3d(3, 4, 6), mapped.PointAtEnd);
      // a face set gives its mesh
      var faces = new IfcTriangulatedFaceSet(new IfcCartesianPointList3D(db, new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0) }), new[] { Tuple.Create(1, 2, 3) });
      Assert.Equal(1, faces.CreateMesh(generate).Faces.Count);
      // a box's Brep is the kernel's (Box.ToBrep, which fails here): no geometry, counted as missing; its box stays
      Assert.Null(box.CollectGeometry(generate, ref missing));
      Assert.Equal(1, missing);
      Assert.Equal(3, box.GetBoundingBox(true).Max.Z);
    }
  }
}
