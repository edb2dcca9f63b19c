/*
 * Tests for the plain geometry helpers: the static SolviFen unit scales and layer tools,
 * BasicOpenNurbs vector and arc math, the CurveUtilities checks and simplifiers, and the
 * NodeOctree point index. Each test builds its own RhinoDoc, points or curves and checks results
 * against values worked out by hand. The SolviFen scales are static and shared by every caller, so
 * the units test restores metres in a finally block. The layer test adds all its layers and
 * objects to one document and checks colours and parent lookups against that tree.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Xunit;
using ZenviNia.Geometry;
using Fen = ZenviNia.SolviFen.SolviFen;

namespace ZenviNia.Tests
{
  /// <summary>The plain geometry tools: SolviFen's units and layers, BasicOpenNurbs, CurveUtilities, the point octree.</summary>
  public class GeometryToolsTests
  {
    [Fact]
    public void Scales_FollowTheDocumentUnits()
    {
      var doc = new RhinoDoc { ModelUnitSystem = UnitSystem.Millimeters };
      // setScales stores its result in static state that later tests read, so whatever this block
      // asserts, the finally resets the scales to metres.
      try
      {
        Assert.True(Fen.setScales(doc));
        Assert.Equal(0.001, Fen.GetScaleFromCAD(), 12);
        Point3d p = new Point3d(1, 2, 0);
        // GetScaleFromCAD is 0.001 for millimetres, so mXformToCAD scales by 1 / 0.001: a point at
        // X = 1 moves to X = 1000.
        p.Transform(Fen.mXformToCAD);
        Assert.Equal(1000, p.X, 6);
        Assert.Equal(Units.Length.mm, Fen.ActiveUnits);
        doc.ModelUnitSystem = UnitSystem.Feet;
        // ActiveUnits reports feet as soon as the document changes, before setScales runs again.
        Assert.Equal(Units.Length.ft, Fen.ActiveUnits);
        Assert.True(Fen.setScales(doc));
        // One foot is 0.3048 of a metre, so that is the new scale.
        Assert.Equal(0.3048, Fen.GetScaleFromCAD(), 12);
        Assert.True(Fen.setScales(UnitSystem.CustomUnits));
        // Custom units get a scale of 1.
        Assert.Equal(1, Fen.GetScaleFromCAD());
        Assert.False(Fen.setScales((RhinoDoc)null));
        // With no active document, ActiveUnits falls back to metres.
        RhinoDoc.ActiveDoc = null;
        Assert.Equal(Units.Length.m, Fen.ActiveUnits);
      }
      finally { Fen.setScales(UnitSystem.Meters); }
    }

    /// <summary>
    /// Add returns the new layer's index, which is used to fetch the stored layer. A null parent
    /// gives Guid.Empty, which makes a top-level layer.
    /// </summary>
    static Layer AddLayer(RhinoDoc doc, string name, Layer parent)
      => doc.Layers[doc.Layers.Add(new Layer { Name = name, ParentLayerId = parent?.Id ?? Guid.Empty })];

    [Fact]
    public void Layers_FoundUnderAParent_ColouredByName_SharedParents()
    {
      var doc = new RhinoDoc();
      // The tree is Parent with children A and B, and A with children A1 and A2.
      Layer parent = AddLayer(doc, "Parent", null), a = AddLayer(doc, "A", parent), b = AddLayer(doc, "B", parent);
      Layer a1 = AddLayer(doc, "A1", a), a2 = AddLayer(doc, "A2", a);

      // The lookup ignores the surrounding spaces and the case of " a ".
      Assert.Same(a, Fen.findLayer(doc, " a ", parent, false));
      Assert.Null(Fen.findLayer(doc, "C", parent, false));
      // Creating strips two hidden marker strings from the name; they are empty here, so the job stops.
      Assert.Throws<ArgumentException>(() => Fen.findLayer(doc, "C", parent, true));

      // Children sort A to Z: A takes 0, B takes 1/2; A's children share A's slot [0, 1/2).
      Assert.True(Fen.contourSubLayers(doc, parent, true, 0, 1));
      // The range [0, 1] is split evenly among the two children, so A starts at 0 and B at 0.5.
      // A's half is then split among its two children, so A1 starts at 0 and A2 at 0.25.
      Assert.Equal(valleBex.contourColour(0), a.Color);
      Assert.Equal(valleBex.contourColour(0.5), b.Color);
      Assert.Equal(valleBex.contourColour(0), a1.Color);
      Assert.Equal(valleBex.contourColour(0.25), a2.Color);
      Assert.True(Fen.contourSubLayers(doc, parent, false, 0, 1));
      // In grey mode A2's position 0.25 is mapped into [0.3, 1]: 0.3 + 0.7 × 0.25 = 0.475.
      Assert.Equal(valleBex.contourGrey(.3 + .7 * (0.5 * 2 / 4)), a2.Color);
      // With no parent layer, nothing is coloured and the call returns false.
      Assert.False(Fen.contourSubLayers(doc, null, true, 0, 1));

      // Adds a point on the given layer and returns the object, so CommonParent can compare the
      // layers of two objects.
      RhinoObject On(Layer l) => doc.Objects.Find(doc.Objects.AddPoint(Point3d.Origin, new ObjectAttributes { LayerIndex = l.LayerIndex }));
      Assert.True(Fen.CommonParent(On(a1), On(parent)));
      Assert.True(Fen.CommonParent(On(b), On(a)));
      // b is a leaf layer: its parent is searched too, and A1 lies under it.
      Assert.True(Fen.CommonParent(On(a1), On(b)));
      // A second top-level layer shares no ancestor with A1.
      Assert.False(Fen.CommonParent(On(a1), On(AddLayer(doc, "Other", null))));
      // a brep without naked edges has no borders
      Assert.Empty(Fen.duplicateBrepBorders(new Brep()));
    }

    [Fact]
    public void BasicOpenNurbs_BoxCut_Angles_Midpoints_Distances()
    {
      var bb = new BoundingBox(Point3d.Origin, new Point3d(2, 2, 2));
      // The plane z = 1 cuts the four vertical edges of the 2 × 2 × 2 box, one point at each
      // corner column.
      List<Point3d> cut = BasicOpenNurbs.intersectBBPlane(bb, new Plane(new Point3d(0, 0, 1), Vector3d.ZAxis), false);
      Assert.Equal(4, cut.Count);
      Assert.All(cut, p => Assert.Equal(1, p.Z, 9));
      Assert.Equal(4, cut.Select(p => (p.X, p.Y)).Distinct().Count());
      var above = new Plane(new Point3d(0, 0, 3), Vector3d.ZAxis);
      Assert.Empty(BasicOpenNurbs.intersectBBPlane(bb, above, false));
      // The plane z = 3 misses the box. With the flag set to true, four points still come back.
      Assert.Equal(4, BasicOpenNurbs.intersectBBPlane(bb, above, true).Count);

      Assert.Equal(Math.PI / 2, BasicOpenNurbs.calcAngleBetweenVectors(Vector3d.XAxis, new Vector3d(0, 3, 0)), 9);
      // Measured with −Y as the reference normal, the first method gives 1.5π for Z to X, and the
      // second gives the signed −π/2.
      Assert.Equal(1.5 * Math.PI, BasicOpenNurbs.calcAngleBetweenVectors(Vector3d.ZAxis, Vector3d.XAxis, -Vector3d.YAxis), 9);
      Assert.Equal(-Math.PI / 2, BasicOpenNurbs.calcAngleBetweenVectors2(Vector3d.ZAxis, Vector3d.XAxis, -Vector3d.YAxis), 9);
      // Only the X and Y parts count: (1, 0) against (0, 1) is π/2, whatever the Z values.
      Assert.Equal(Math.PI / 2, BasicOpenNurbs.calcAngleBetweenXYVectors(new Vector3d(1, 0, 5), new Vector3d(0, 1, -3)), 9);

      Assert.Equal(new Point3d(1, 2, 3), BasicOpenNurbs.calcMidPoint(Point3d.Origin, new Point3d(2, 4, 6)));
      // 2² + 4² + 6² = 56. The triangle is a 3-4 right triangle, so its area is 3 × 4 / 2 = 6.
      Assert.Equal(56, BasicOpenNurbs.distSq(Point3d.Origin, new Point3d(2, 4, 6)), 9);
      Assert.Equal(6, BasicOpenNurbs.TriangleArea(Point3d.Origin, new Point3d(3, 0, 0), new Point3d(0, 4, 0)), 9);

      // The arc leaving (0,0,0) along (1,1,0) to (4,0,0) has radius 2·√2 and its mid point 2·√2 − 2 above the chord.
      Arc arc = BasicOpenNurbs.CreateTangentArc(Point3d.Origin, new Vector3d(1, 1, 0), new Point3d(4, 0, 0));
      // The centre lies along (1, −1) from the start and on the chord's bisector x = 2, so it is
      // (2, −2) and the radius is √8.
      Assert.Equal(2 * Math.Sqrt(2), arc.Radius, 6);
      Assert.Equal(2 * Math.Sqrt(2) - 2, arc.MidPoint.Y, 6);
      // A tangent that points straight at the end point gives no arc, so the result is invalid.
      Assert.False(BasicOpenNurbs.CreateTangentArc(Point3d.Origin, Vector3d.XAxis, new Point3d(4, 0, 0)).IsValid);
    }

    [Fact]
    public void CurveUtilities_IsNearlyLinear_TakesFlatArcsNotBentOnes()
    {
      Assert.True(CurveUtilities.IsNearlyLinear(new LineCurve(Point3d.Origin, new Point3d(5, 0, 0)), 0.01));
      // An arc of about 217° is twice as long as its chord: bent, not straight.
      double angle = 3.79098853;
      var bent = new ArcCurve(new Arc(Plane.WorldXY, 1, angle));
      // This arc has radius 1 and starts at angle 0 in WorldXY. Its length is about 3.79 over a
      // chord of about 1.90, so the tolerance 0.01 refuses it.
      Assert.False(CurveUtilities.IsNearlyLinear(bent, 0.01));
      // The arc bulges only 1e-4 over its 100-long chord, so it passes as nearly linear.
      var flat = new ArcCurve(new Arc(new Point3d(0, 0, 0), new Point3d(50, 1e-4, 0), new Point3d(100, 0, 0)));
      Assert.True(CurveUtilities.IsNearlyLinear(flat, 0.01));
    }

    [Fact]
    public void CurveUtilities_ApproximateCurve_TakesAClosedRoundOutlineAsOneCircle_AHalfRoundNot()
    {
      // 24 segments of radius 10 stray 0.086 from the circle at their midpoints: within 0.1.
      var round = new Polyline(Enumerable.Range(0, 25).Select(i => new Point3d(10 * Math.Cos(i * Math.PI / 12), 10 * Math.Sin(i * Math.PI / 12), 0)));
      // The outline closes on itself: point 24, at angle 2π, repeats point 0.
      PolyCurve circle = CurveUtilities.ApproximateCurve(round, Math.PI / 6, 0.1, 6);
      Assert.Equal(1, circle.SegmentCount);
      Assert.True(circle.SegmentCurve(0).TryGetCircle(out Circle c, 1e-6));
      Assert.Equal(10, c.Radius, 6);
      // Its vertices lie on a circle too, but the straight side runs through the centre.
      var halfRound = new Polyline(round.Take(13)) { round[0] };
      Assert.NotEqual(1, CurveUtilities.ApproximateCurve(halfRound, Math.PI / 6, 0.1, 6).SegmentCount);
    }

    [Fact]
    public void CurveUtilities_IntersectPolylineWithPlane_ReportsAVertexOnThePlaneOnce()
    {
      var poly = new Polyline(new[] { new Point3d(0, 0, -1), new Point3d(0, 0, 0), new Point3d(0, 0, 1) });
      // Both segments end at the vertex (0, 0, 0) on the plane, but only one point is reported.
      Assert.Single(CurveUtilities.IntersectPolylineWithPlane(poly, Plane.WorldXY, 0.001));
      // a segment lying in the plane reports nothing, so the vertex where the polyline leaves it is reported
      poly = new Polyline(new[] { new Point3d(0, 0, -1), new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 0, 1) });
      Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0) }, CurveUtilities.IntersectPolylineWithPlane(poly, Plane.WorldXY, 0.001));
    }

    [Fact]
    public void CurveUtilities_SimplifyPolyline_StraightChainKeepsItsStart()
    {
      var points = new[] { new Point3d(0, 0, 0), new Point3d(5, 0, 0), new Point3d(10, 0, 0), new Point3d(15, 0, 0) };
      // The interior points lie on the line, so only the two ends are kept.
      Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(15, 0, 0) }, CurveUtilities.SimplifyPolyline(points, 0.01));
    }

    [Fact]
    public void CurveUtilities_GetOrientedPlane_FollowsTheWinding()
    {
      // A 4 × 1 rectangle, counter-clockwise seen from above. In the reversed loop, i = 0 gives
      // corner 0 to corner 3, so it runs clockwise.
      var corners = new[] { new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 1, 0), new Point3d(0, 1, 0) };
      foreach (bool reversed in new[] { false, true })
      {
        var polyCurve = new PolyCurve();
        for (int i = 0; i < 4; i++)
          polyCurve.Append(reversed ? new Line(corners[(4 - i) % 4], corners[3 - i]) : new Line(corners[i], corners[(i + 1) % 4]));
        // The plane's normal points up for a counter-clockwise winding and down for a clockwise
        // one.
        Assert.Equal(reversed ? -1 : 1, Math.Sign(CurveUtilities.GetOrientedPlane(polyCurve, 0.001, 0.01).ZAxis.Z));
      }
    }

    [Fact]
    public void CurveUtilities_BuildPlanarCurve_SegmentsUnderTheMinimumLength_GiveNoCurve()
    {
      // Builds a line in the XY plane. The fifth argument, 0.5, is the minimum length named in the
      // comments below.
      Curve L(double x0, double y0, double x1, double y1) => new LineCurve(new Point3d(x0, y0, 0), new Point3d(x1, y1, 0));
      // only the last segment is longer than the minimum length 0.5
      Assert.Null(CurveUtilities.FilletBuilder.BuildPlanarCurve(new List<Curve> { L(0, 0, 0.1, 0), L(0.1, 0, 0.1, 0.1), L(0.1, 0.1, 5, 5) }, 0, 0, 0.001, 0.5, 0.01));
      // no segment is longer than it
      Assert.Null(CurveUtilities.FilletBuilder.BuildPlanarCurve(new List<Curve> { L(0, 0, 0.1, 0), L(0.1, 0, 0.1, 0.1), L(0.1, 0.1, 0, 0) }, 0, 0, 0.001, 0.5, 0.01));
    }

    [Fact]
    public void CurveUtilities_ChainLinesToCurves_GrowsBothWaysAlongShortEdges()
    {
      // unit edges along x from 0 to 21 and one edge ten long, far off: each step is then 0.31 of the tolerance
      var edges = Enumerable.Range(0, 21).Select(i => new Line(i, 0, 0, i + 1, 0, 0)).ToList();
      edges.Add(new Line(10, 50, 0, 20, 50, 0));
      // The tolerance is 1 / 0.31 ≈ 3.23. The result is a single curve.
      Curve curve = Assert.Single(CurveUtilities.ChainLinesToCurves(edges, null, 1 / 0.31));
      Assert.Equal(new Point3d(0, 0, 0), curve.PointAtStart);
      Assert.Equal(new Point3d(20, 0, 0), curve.PointAtEnd);
    }

    [Fact]
    public void NodeOctree_MergesCoincidentPoints_KeepsDistinctOnes()
    {
      var tree = new NodeOctree(0.01);
      // (0.005, 0, 0) lies within 0.01 of the origin and merges with it, so items 0, 1 and 2
      // remain.
      tree.AddPoints(new[] { new Point3d(0, 0, 0), new Point3d(0.005, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 0, 500) });
      Assert.Equal(3, tree.GetPoints().Count);
      // The probe lies about 0.0057 from the origin, inside the tolerance.
      Assert.Equal(0, tree.FindPoint(new Point3d(0.004, 0.004, 0)).Item);
      Assert.Equal(1, tree.FindPoint(new Point3d(1, 0, 0.001)).Item);
      // The probe at x = 0.5 lies far from every point, so nothing is found.
      Assert.Null(tree.FindPoint(new Point3d(0.5, 0, 0)));
      Assert.Equal(2, tree.FindPoint(new Point3d(0, 0, 500)).Item);
      // These points use explicit items 11 to 50. Point i is (7i, −3i, i), so (273, −117, 39) is i
      // = 39, which is item 49.
      for (int i = 1; i <= 40; i++)
        tree.AddPoint(10 + i, new Point3d(i * 7, -i * 3, i));
      Assert.Equal(43, tree.GetPoints().Count);
      Assert.Equal(49, tree.FindPoint(new Point3d(273, -117, 39)).Item);
      Assert.Equal(50, tree.FindPoint(new Point3d(280, -120, 40)).Item);
      // The height range 400 to 600 holds only the z = 500 point. The added points reach z = 40 at
      // most.
      Assert.Equal(new Point3d(0, 0, 500), tree.FindAllWithin(400, 600).Single().vertex.Location);
      tree.AddPoints(new[] { new Point3d(-5, -5, -5) });
      // AddPoints numbers the new point after the highest item so far (50), not after the count
      // (43).
      Assert.Equal(51, tree.FindPoint(new Point3d(-5, -5, -5)).Item);
      TreeNode<int, PointLocation> node = tree.FindPoint(new Point3d(1, 0, 0));
      tree.RemoveNode(node);
      // RemoveNode takes the point out of the tree, so a later lookup finds nothing.
      Assert.Null(tree.FindPoint(new Point3d(1, 0, 0)));
      // A flat root that has split grows in Z to take a point above it.
      var flat = new NodeOctree(0.01, new BoundingBox(new Point3d(0, 0, 0), new Point3d(10, 10, 0)));
      for (int i = 0; i < 21; i++)
        flat.AddPoint(i, new Point3d(i * 0.4, i * 0.45, 0));
      // The 5-second wait makes the test fail rather than hang if growing the root never ends.
      Assert.True(Task.Run(() => flat.AddPoint(99, new Point3d(5, 5, 3))).Wait(5000));
      Assert.Equal(99, flat.FindPoint(new Point3d(5, 5, 3)).Item);
      // A height range that starts just below a child's top still finds the node there.
      var box = new NodeOctree(0.01, new BoundingBox(new Point3d(0, 0, 0), new Point3d(10, 10, 10)));
      for (int i = 0; i < 21; i++)
        box.AddPoint(i, new Point3d(i * 0.45, i * 0.45, i == 20 ? 4.998 : 1));
      Assert.Equal(20, box.FindAllWithin(4.995, 6).Single().Item);
    }
  }
}
