using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rhino.Geometry;
using Xunit;
using ZenviNia.Geometry;
using ZenviNia.Ifc;
using ZenviNia.STEP;

namespace ZenviNia.Tests
{
  /// <summary>IFC topology: meshes to faceted Breps and tessellated face sets and back, advanced Breps read from a file, points shared through the octree.</summary>
  public class TopologyTests
  {
    static readonly Point3d[] Corners = { new Point3d(0, 0, 0), new Point3d(2, 0, 0), new Point3d(2, 1, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 3), new Point3d(2, 0, 3), new Point3d(2, 1, 3), new Point3d(0, 1, 3) };
    static readonly int[][] Sides = { new[] { 0, 3, 2, 1 }, new[] { 4, 5, 6, 7 }, new[] { 0, 1, 5, 4 }, new[] { 1, 2, 6, 5 }, new[] { 2, 3, 7, 6 }, new[] { 3, 0, 4, 7 } };

    /// <summary>A closed 2 x 1 x 3 box: six quads, or twelve triangles.</summary>
    static Mesh Box(bool quads)
    {
      var mesh = new Mesh();
      foreach (Point3d p in Corners)
        mesh.Vertices.Add(p);
      foreach (int[] s in Sides)
      {
        if (quads)
          mesh.Faces.AddFace(s[0], s[1], s[2], s[3]);
        else
        {
          mesh.Faces.AddFace(s[0], s[1], s[2]);
          mesh.Faces.AddFace(s[0], s[2], s[3]);
        }
      }
      return mesh;
    }

    static string[] Sorted(IEnumerable<Point3d> points) => points.Select(p => $"{p.X:0.###} {p.Y:0.###} {p.Z:0.###}").Distinct().OrderBy(x => x).ToArray();

    /// <summary>The model written as ifcXML and as STEP and read back to the same entities; the STEP one is returned.</summary>
    static DatabaseIfc WriteAndRead(DatabaseIfc db)
    {
      DatabaseIfc read = null;
      foreach (string extension in new[] { ".ifcxml", ".ifc" })
      {
        string path = Path.Combine(Path.GetTempPath(), "zenvinia-" + Guid.NewGuid().ToString("N") + extension);
        Assert.True(db.WriteFile(path));
        read = new DatabaseIfc(path);
        Assert.Empty(read.mErrors);
        Assert.Equal(db.Select(x => x.StringSTEP()), read.Select(x => x.StringSTEP()));
      }
      return read;
    }

    static IfcRepresentationItem.GeometryGenerateOptions Welded(DatabaseIfc db) => new IfcRepresentationItem.GeometryGenerateOptions(db) { MeshUnweldAngleRadians = 0 };

    [Fact]
    public void ClosedMesh_BecomesFacetedBrepOfSixPlanarFaces_AndAMeshAgain()
    {
      var db = new DatabaseIfc(false, ReleaseVersion.IFC4X3);
      var options = new IfcRepresentationItem.GeometryToIfcOptions(db.Tolerance, db) { MergeMeshCoPlanarFaces = true };
      new IfcFacetedBrep(db, Box(false), options);

      IfcFacetedBrep brep = WriteAndRead(db).OfType<IfcFacetedBrep>().Single();
      List<IfcFace> faces = brep.Outer.CfsFaces.ToList();
      Assert.Equal(6, faces.Count);
      foreach (IfcFace face in faces)
      {
        var loop = (IfcPolyLoop)face.Bounds.Single().Bound;
        Assert.Equal(4, loop.Polygon.Count);
        Assert.True(CurveUtilities.FitPolylinePlane(loop.Polyline(1e-6), 1e-6).IsValid);
      }
      // the corners are shared: eight points for 24 face corners
      Assert.Equal(8, faces.SelectMany(f => ((IfcPolyLoop)f.Bounds.Single().Bound).Polygon).Distinct().Count());

      // as a mesh (how a representation shows connected face sets): the box's eight corners, closed
      var generate = Welded(brep.ModelContext);
      generate.ConnectedFaceSetsAsMesh = true;
      var mesh = (Mesh)brep.CreateGeometry(generate);
      Assert.Equal(Sorted(Corners), Sorted(mesh.Vertices.ToPoint3dArray()));
      Assert.Equal(8, mesh.Vertices.Count);
      Assert.True(mesh.IsClosed);

      // clean-up splits faces only along edges: a quad touching the square at two corners it joins by no edge leaves it whole
      IfcFace Face(params Point3d[] corners) => new IfcFace(new IfcFaceOuterBound(new IfcPolyLoop(corners.Select(p => new IfcCartesianPoint(db, p))), true));
      var square = Face(new Point3d(0, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 4, 0), new Point3d(0, 4, 0));
      var cleaned = new IfcFacetedBrep(new IfcClosedShell(new[] { square, Face(new Point3d(1, 4, -3), new Point3d(1, 0, 0), new Point3d(3, 0, -3), new Point3d(3, 4, 0)) }));
      cleaned.RemoveDegenerate(1e-3);
      Assert.Equal(2, cleaned.Outer.CfsFaces.Count());
      // the touching corners become points of the square's boundary
      Assert.Equal(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(4, 0, 0), new Point3d(4, 4, 0), new Point3d(3, 4, 0), new Point3d(0, 4, 0) }, ((IfcPolyLoop)square.Bounds.Single().Bound).Polygon.Select(p => p.Location));
      // a face without bounds is dropped; a spike out to (4,6) and back is cut off, and the vertex after two merged ones stays
      var empty = Face(new Point3d(9, 9, 9), new Point3d(9, 10, 9), new Point3d(10, 10, 9));
      empty.Bounds.Clear();
      var spiked = Face(new Point3d(0, 0, 5), new Point3d(4, 0, 5), new Point3d(4, 0.0005, 5), new Point3d(4, 4, 5), new Point3d(4, 6, 5), new Point3d(4, 4.0005, 5), new Point3d(0, 4, 5));
      cleaned = new IfcFacetedBrep(new IfcClosedShell(new[] { spiked, empty }));
      cleaned.RemoveDegenerate(1e-3);
      Assert.Same(spiked, cleaned.Outer.CfsFaces.Single());
      Assert.Equal(new[] { new Point3d(0, 0, 5), new Point3d(4, 0, 5), new Point3d(4, 4, 5), new Point3d(0, 4, 5) }, ((IfcPolyLoop)spiked.Bounds.Single().Bound).Polygon.Select(p => p.Location).Distinct());
      // copied into another model, two faces on one bound become one face
      var bound = (IfcFaceOuterBound)spiked.Bounds.Single();
      var copy = new DatabaseIfc(false, ReleaseVersion.IFC4X3);
      var duplicating = new DuplicateOptions(copy.Tolerance);
      foreach (IfcFace face in new[] { new IfcFace(bound), new IfcFace(bound) })
        copy.Factory.Duplicate(new IfcFacetedBrep(new IfcClosedShell(new[] { face })), duplicating);
      Assert.Single(copy.OfType<IfcFace>());
    }

    [Fact]
    public void Mesh_BecomesTriangulatedAndPolygonalFaceSets_AndMeshesAgain()
    {
      foreach (ReleaseVersion release in new[] { ReleaseVersion.IFC4, ReleaseVersion.IFC4X3 })
      {
        var db = new DatabaseIfc(false, release);
        var triangulated = (IfcTriangulatedFaceSet)IfcTessellatedFaceSet.FromMesh(db, Box(false), new IfcRepresentationItem.GeometryToIfcOptions(db.Tolerance, db), null);
        triangulated.Closed = true;
        IfcPolygonalFaceSet polygonal = new FaceGraph(Box(true), db.Tolerance).ToPolygonalFaceSet(db, new List<int>());
        Assert.True(polygonal.Closed);

        DatabaseIfc read = WriteAndRead(db);
        var triangles = read.OfType<IfcTriangulatedFaceSet>().Single();
        Assert.True(triangles.Closed);
        Assert.Equal(Sorted(Corners), Sorted(triangles.Coordinates.Points()));
        Assert.Equal(8, triangles.Coordinates.Points().Count);
        Assert.Equal(12, triangles.CoordIndex.Count());
        Assert.All(triangles.CoordIndex, t => Assert.True(new[] { t.Item1, t.Item2, t.Item3 }.All(i => i >= 1 && i <= 8)));
        Mesh mesh = triangles.CreateMesh(Welded(read));
        Assert.Equal(12, mesh.Faces.Count);
        Assert.True(mesh.IsClosed);

        var polygons = read.OfType<IfcPolygonalFaceSet>().Single();
        // Closed follows the coordinates in both releases: a boolean, then the faces
        Assert.Matches(@"= IFCPOLYGONALFACESET\(#\d+,\.T\.,\(#\d+", polygons.StringSTEP());
        Assert.True(polygons.Closed);
        Assert.Equal(6, polygons.Faces.Count);
        // each quad keeps its corners, as one-based indices into the coordinates
        List<Point3d> points = polygons.Coordinates.Points();
        Assert.Equal(Sides.Select(s => Sorted(s.Select(i => Corners[i]))), polygons.Faces.Select(f => Sorted(f.CoordIndex.Select(i => points[i - 1]))));
        mesh = polygons.CreateMesh(Welded(read));
        Assert.Equal(6, mesh.Faces.Count(f => f.IsQuad));
        Assert.Equal(Sorted(Corners), Sorted(mesh.Vertices.ToPoint3dArray()));
      }
      // IFC2x3 has no face sets: neither the set nor its point list is written
      var ifc2x3 = new DatabaseIfc(false, ReleaseVersion.IFC2x3);
      new IfcTriangulatedFaceSet(new IfcCartesianPointList3D(ifc2x3, Corners), new[] { Tuple.Create(1, 2, 3) });
      Assert.Empty(ifc2x3.Select(x => x.StringSTEP()).Where(x => x != ""));

      // back to faces: a quad with two corners within tolerance gives a loop of three points
      var faceDb = new DatabaseIfc(false, ReleaseVersion.IFC4X3);
      var quad = new IfcPolyLoop(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(1, 1e-9, 0), new Point3d(0, 1, 0) }.Select(p => new IfcCartesianPoint(faceDb, p)));
      var graph = new FaceGraph(new IfcConnectedFaceSet(new[] { new IfcFace(new IfcFaceOuterBound(quad, true)) }));
      Assert.Equal(3, ((IfcPolyLoop)graph.ToIfcFaces(faceDb).Single().Bounds.Single().Bound).Polygon.Count);
    }

    /// <summary>A tetrahedron as an advanced Brep: four plane faces bounded by edge loops of six edge curves (written by another program).</summary>
    const string Tetrahedron = @"ISO-10303-21;
HEADER;
FILE_DESCRIPTION(('ViewDefinition [DesignTransferView_V1.0]'),'2;1');
FILE_NAME('tetra.ifc','2020-01-01T00:00:00',(''),(''),'','','');
FILE_SCHEMA(('IFC4'));
ENDSEC;
DATA;
#1= IFCCARTESIANPOINT((0.,0.,0.));
#2= IFCCARTESIANPOINT((1.,0.,0.));
#3= IFCCARTESIANPOINT((0.,1.,0.));
#4= IFCCARTESIANPOINT((0.,0.,1.));
#5= IFCVERTEXPOINT(#1);
#6= IFCVERTEXPOINT(#2);
#7= IFCVERTEXPOINT(#3);
#8= IFCVERTEXPOINT(#4);
#9= IFCPOLYLINE((#1,#2));
#10= IFCPOLYLINE((#2,#3));
#11= IFCPOLYLINE((#3,#1));
#12= IFCPOLYLINE((#1,#4));
#13= IFCPOLYLINE((#2,#4));
#14= IFCPOLYLINE((#3,#4));
#15= IFCEDGECURVE(#5,#6,#9,.T.);
#16= IFCEDGECURVE(#6,#7,#10,.T.);
#17= IFCEDGECURVE(#7,#5,#11,.T.);
#18= IFCEDGECURVE(#5,#8,#12,.T.);
#19= IFCEDGECURVE(#6,#8,#13,.T.);
#20= IFCEDGECURVE(#7,#8,#14,.T.);
/* bottom 1-3-2, front 1-2-4, side 1-4-3, slope 2-3-4 */
#21= IFCORIENTEDEDGE(*,*,#17,.F.);
#22= IFCORIENTEDEDGE(*,*,#16,.F.);
#23= IFCORIENTEDEDGE(*,*,#15,.F.);
#24= IFCORIENTEDEDGE(*,*,#15,.T.);
#25= IFCORIENTEDEDGE(*,*,#19,.T.);
#26= IFCORIENTEDEDGE(*,*,#18,.F.);
#27= IFCORIENTEDEDGE(*,*,#18,.T.);
#28= IFCORIENTEDEDGE(*,*,#20,.F.);
#29= IFCORIENTEDEDGE(*,*,#17,.T.);
#30= IFCORIENTEDEDGE(*,*,#16,.T.);
#31= IFCORIENTEDEDGE(*,*,#20,.T.);
#32= IFCORIENTEDEDGE(*,*,#19,.F.);
#33= IFCEDGELOOP((#21,#22,#23));
#34= IFCEDGELOOP((#24,#25,#26));
#35= IFCEDGELOOP((#27,#28,#29));
#36= IFCEDGELOOP((#30,#31,#32));
#37= IFCFACEOUTERBOUND(#33,.T.);
#38= IFCFACEOUTERBOUND(#34,.T.);
#39= IFCFACEOUTERBOUND(#35,.T.);
#40= IFCFACEOUTERBOUND(#36,.T.);
#41= IFCDIRECTION((0.,0.,-1.));
#42= IFCDIRECTION((0.,-1.,0.));
#43= IFCDIRECTION((-1.,0.,0.));
#44= IFCDIRECTION((1.,1.,1.));
#46= IFCAXIS2PLACEMENT3D(#1,#41,$);
#47= IFCAXIS2PLACEMENT3D(#1,#42,$);
#48= IFCAXIS2PLACEMENT3D(#1,#43,$);
#49= IFCAXIS2PLACEMENT3D(#2,#44,$);
#50= IFCPLANE(#46);
#51= IFCPLANE(#47);
#52= IFCPLANE(#48);
#53= IFCPLANE(#49);
#54= IFCADVANCEDFACE((#37),#50,.T.);
#55= IFCADVANCEDFACE((#38),#51,.T.);
#56= IFCADVANCEDFACE((#39),#52,.T.);
#57= IFCADVANCEDFACE((#40),#53,.T.);
#58= IFCCLOSEDSHELL((#54,#55,#56,#57));
#59= IFCADVANCEDBREP(#58);
ENDSEC;
END-ISO-10303-21;
";

    [Fact]
    public void AdvancedBrepReadFromAFile_HasUniqueEdgesAndVertices_AndConsistentLoops()
    {
      string path = Path.Combine(Path.GetTempPath(), "zenvinia-" + Guid.NewGuid().ToString("N") + ".ifc");
      File.WriteAllText(path, Tetrahedron);
      var db = new DatabaseIfc(path);
      Assert.Empty(db.mErrors);
      // written again and read back, the Brep keeps its topology
      foreach (DatabaseIfc model in new[] { db, WriteAndRead(db) })
      {
        IfcAdvancedBrep brep = model.OfType<IfcAdvancedBrep>().Single();
        Assert.Equal(6, brep.GetUniqueEdges().Count());
        Assert.Equal(4, brep.GetUniqueVertices().Count());
        Assert.Equal(Sorted(new[] { new Point3d(0, 0, 0), new Point3d(1, 0, 0), new Point3d(0, 1, 0), new Point3d(0, 0, 1) }), Sorted(brep.GetUniqueVertices().Select(v => v.Location)));
        Assert.True(brep.HasConsistentEdgeLoops());
      }
      // an edge used in the wrong direction breaks its loop
      IfcOrientedEdge flipped = db.OfType<IfcOrientedEdge>().First();
      flipped.Orientation = !flipped.Orientation;
      Assert.False(db.OfType<IfcAdvancedBrep>().Single().HasConsistentEdgeLoops());
    }

    [Fact]
    public void Octree_SharesPointsWithinTolerance_KeepsOthersApart()
    {
      var db = new DatabaseIfc(false, ReleaseVersion.IFC4X3);
      double tol = 0.01;
      Point3d a = new Point3d(0, 0, 0), b = new Point3d(5, 0, 0), c = new Point3d(6, 2, 0), d = new Point3d(4, 2, 0), e = new Point3d(5.03, -3, 0);
      // the outline comes back to b (within the tolerance) before going on to e and closing at a
      var outline = new Polyline(new[] { a, b, c, d, b + new Vector3d(0.004, 0.004, 0), e, a });
      var ids = new List<int>();
      List<IfcPolyLoop> loops = IfcPolyLoop.CreateLoopsFromPolyline(db, outline, new NodeOctree(tol), tol, ids);

      Assert.Equal(2, loops.Count);
      Assert.Equal(new[] { b, c, d }, loops[0].Polygon.Select(p => p.Location));
      Assert.Equal(new[] { a, b, e }, loops[1].Polygon.Select(p => p.Location));
      Assert.Same(loops[0].Polygon[0], loops[1].Polygon[1]);
      Assert.Equal(5, db.OfType<IfcCartesianPoint>().Count());
      // coming back along b-c, cut off with the first loop: c joins the rest again
      loops = IfcPolyLoop.CreateLoopsFromPolyline(db, new Polyline(new[] { a, b, c, d, b, c, e, a }), new NodeOctree(tol), tol, null);
      Assert.Equal(new[] { a, b, c, e }, loops[1].Polygon.Select(p => p.Location));
    }

    [Fact]
    public void TwistedTube_OptimizedIntoASweep_KeepsEveryCornerOfItsSection()
    {
      // a hexagonal tube of two rings of side faces, each ring turned 20° further: no extrusion
      // fits, so the faceted Brep becomes a swept solid through its cross-sections. The corners
      // are numbered out of order around the ring (StepIds 2,1,4,3,6,5 …).
      var db = new DatabaseIfc(false, ReleaseVersion.IFC4X3);
      int n = 6;
      int[] order = { 1, 0, 3, 2, 5, 4 };
      var corners = new IfcCartesianPoint[3, n];
      for (int r = 0; r < 3; r++)
        foreach (int k in order)
        {
          double angle = 2 * Math.PI * k / n + 0.35 * r;
          corners[r, k] = new IfcCartesianPoint(db, new Point3d(Math.Cos(angle), Math.Sin(angle), 2 * r));
        }
      var faces = new List<IfcFace>();
      foreach (int r in new[] { 0, 2 })
        faces.Add(new IfcFace(new IfcFaceOuterBound(new IfcPolyLoop(Enumerable.Range(0, n).Select(k => corners[r, k])), true)));
      for (int r = 0; r < 2; r++)
        for (int k = 0; k < n; k++)
          faces.Add(new IfcFace(new IfcFaceOuterBound(new IfcPolyLoop(corners[r, k], corners[r, (k + 1) % n], corners[r + 1, (k + 1) % n], corners[r + 1, k]), true)));
      var brep = new IfcFacetedBrep(new IfcClosedShell(faces));

      var sweep = (IfcFixedReferenceSweptAreaSolid)brep.OptimizeGeometry(new IfcRepresentationItem.GeometryOptimizeOptions(db) { OptimizeFaceted = true }).Single();
      Curve profile = ((IfcArbitraryClosedProfileDef)sweep.SweptArea).OuterCurve.ToRhinoCurve(db.Tolerance, db.Tolerance);
      Assert.True(profile.TryGetPolyline(out Polyline section));
      Assert.Equal(n + 1, section.Count);
      // the six corners of the hexagon (sides 1) seen square to the slightly leaning path: none repeated, none skipped
      Assert.All(Enumerable.Range(1, n), i => Assert.InRange(section[i].DistanceTo(section[i - 1]), 0.95, 1.000001));

      // forced vertical, face based, on a box turned 45° about X (no horizontal face): extruded between its end faces
      var turned = new DatabaseIfc(false, ReleaseVersion.IFC4X3);
      var rotation = Transform.Rotation(Math.PI / 4, Vector3d.XAxis, Point3d.Origin);
      IfcCartesianPoint[] points = Corners.Select(p => { p.Transform(rotation); return new IfcCartesianPoint(turned, p); }).ToArray();
      var box = new IfcFacetedBrep(new IfcClosedShell(Sides.Select(s => new IfcFace(new IfcFaceOuterBound(new IfcPolyLoop(s.Select(i => points[i])), true)))));
      var options = new IfcRepresentationItem.GeometryOptimizeOptions(turned) { OptimizeFaceted = true, ForceVertical = true, ExtrusionFaceBased = true };
      Assert.IsType<IfcExtrudedAreaSolid>(box.OptimizeGeometry(options).Single());
    }
  }
}
