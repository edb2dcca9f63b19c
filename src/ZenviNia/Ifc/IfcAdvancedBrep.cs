/*
 * Models an IFC advanced B-rep solid bounded by advanced faces, and adds topology queries and
 * geometry rewriting on top of its STEP and XML serialization. The edge and vertex queries walk
 * the outer shell from faces to bounds to edge loops to oriented edges, and remove duplicates by
 * StepId. CollapseShortEdges changes that shared topology in place: it moves vertices, detaches
 * oriented edges, removes faces or bounds, and then snaps B-spline end control points back onto
 * the vertex points. CreateExtrudedSolid tries to re-express the solid as a planar profile
 * extrusion, which may be clipped by a half space or have a cylinder subtracted. The void subclass
 * writes, parses and round-trips a list of inner closed shells after the base attributes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using ZenviNia.Geometry;
using ZenviNia.STEP;
using System.Xml;

namespace ZenviNia.Ifc
{
   
    /// <summary>Browser:Class generated from: IfcAdvancedBrep Remarks: If Part 42 is supported</summary>
    /// <remarks><para>An advanced brep describes a manifold solid geometric item that is bounded by faces which are typed by IfcAdvancedFace. Objects and surfaces for the underlying geometry are the generalized surfaces and curves of Part 42. The underlying topological structure is that of the IfcFaceBasedSurfaceModel.</para></remarks>
   [System.Serializable]
   public class IfcAdvancedBrep : IfcManifoldSolidBrep
   {
      internal IfcAdvancedBrep() : base() { }
      /// <summary>
      /// Each advanced face is upcast to IfcFace so the list can seed a new closed shell, which
      /// becomes the outer shell.
      /// </summary>
      public IfcAdvancedBrep(List<IfcAdvancedFace> faces) : base(new IfcClosedShell(faces.ConvertAll<IfcFace>(x => x))) { }
      /// <summary>
      /// Duplication constructor: the base class copies p into database m, following options.
      /// </summary>
      internal IfcAdvancedBrep(DatabaseIfc m, IfcAdvancedBrep p, DuplicateOptions options = null) : base(m, p, options) { }
      /// <summary>Ifc Constructor</summary>
      /// <param name="s"><para>Outer closed shell that completely encloses the volume.</para><para>It has the same orientation sense as the brep.</para></param>
      public IfcAdvancedBrep(IfcClosedShell s) : base(s) { }
   #region Methods
      /// <summary>
      /// From IFC4 on, the output is exactly what the base class writes; this class adds no
      /// attributes of its own.
      /// </summary>
      protected override string BuildStringSTEP(ReleaseVersion release)
      {
         // Releases before IFC4 write nothing for this entity.
         if (release < ReleaseVersion.IFC4)
            return "";
         return base.BuildStringSTEP(release);
      }
      /// <summary>
      /// Gathers the edge element of every oriented edge in every edge loop of the outer shell.
      /// Bounds that are not edge loops are skipped. An edge shared by two faces is returned only
      /// once because entries are keyed by StepId.
      /// </summary>
      internal IEnumerable<IfcEdgeCurve> GetUniqueEdges()
      {
         Dictionary<int, IfcEdgeCurve> dict = new Dictionary<int, IfcEdgeCurve>();
         foreach (IfcEdgeLoop eloop in Outer.CfsFaces.SelectMany(x => x.Bounds).Select(y => y.Bound).OfType<IfcEdgeLoop>())
         {
            foreach (IfcEdgeCurve edge in eloop.EdgeList.Select(x => x.EdgeElement))
            {
               // The first occurrence of a StepId is kept, and later references to the same edge
               // are ignored.
               if (!dict.TryGetValue(edge.StepId, out IfcEdgeCurve existing))
                  dict[edge.StepId] = edge;
            }
         }
         return dict.Values;
      }
      /// <summary>
      /// Derives vertices from the unique edges rather than from the loops. Only IfcVertexPoint
      /// ends are kept, so a vertex shared by three edges appears once.
      /// </summary>
      internal IEnumerable<IfcVertexPoint> GetUniqueVertices()
      {
         Dictionary<int, IfcVertexPoint> dict = new Dictionary<int, IfcVertexPoint>();
         IfcVertexPoint existing = null;
         foreach (IfcEdgeCurve edge in GetUniqueEdges())
         {
            if (edge.EdgeStart is IfcVertexPoint end0)
            {
               int stepid = end0.StepId;
               if (!dict.TryGetValue(stepid, out existing))
                  dict[stepid] = end0;
            }
            if (edge.EdgeEnd is IfcVertexPoint end1)
            {
               int stepid = end1.StepId;
               if (!dict.TryGetValue(stepid, out existing))
                  dict[stepid] = end1;
            }
         }
         return dict.Values;
      }
      /// <summary>
      /// For every edge loop, checks that each oriented edge starts where the previous one ended.
      /// The effective end is EdgeEnd when Orientation is true and EdgeStart otherwise. It also
      /// checks that every edge is used by exactly two oriented edges, as in a closed shell where
      /// each edge borders two faces.
      /// </summary>
      internal bool HasConsistentEdgeLoops()
      {
         foreach (IfcEdgeLoop eloop in Outer.CfsFaces.SelectMany(x => x.Bounds).Select(y => y.Bound).OfType<IfcEdgeLoop>())
         {
            // Seeding with the last edge's end makes the first comparison check the wrap-around.
            // For the loop A→B, B→C, C→A, end starts as A, matches the first start A, then becomes
            // B, and so on.
            IfcOrientedEdge edge = eloop.EdgeList[eloop.EdgeList.Count - 1];
            IfcVertex end = edge.Orientation ? edge.EdgeElement.EdgeEnd : edge.EdgeElement.EdgeStart;
            foreach (IfcOrientedEdge oriented in eloop.EdgeList)
            {
               IfcEdgeCurve edge2 = oriented.EdgeElement as IfcEdgeCurve;
               if (end.StepId != (oriented.Orientation ? edge2.EdgeStart : edge2.EdgeEnd).StepId)
                  return false;
               // mOfEdges holds the oriented edges that use this edge. A count other than 2 means
               // the edge is open or shared by more than two loops.
               if (edge2.mOfEdges.Count != 2)
                  return false;
               end = oriented.Orientation ? edge2.EdgeEnd : edge2.EdgeStart;
            }
         }
         return true;
      }

      /// <summary>
      /// Only when TryToImproveAdvancedBreps is set does the outer shell's optimization result
      /// replace this item; otherwise null is returned.
      /// </summary>
      internal override List<IfcRepresentationItem> CreateOptimizedGeometry(IfcRepresentationItem.GeometryOptimizeOptions options)
      {
         if (options.TryToImproveAdvancedBreps)
            return Outer.OptimizeGeometry(options);
         return null;
      }
      /// <summary>
      /// Builds a Rhino Brep by letting each advanced face add itself. The shared vertex and edge
      /// dictionaries, keyed by StepId, let later faces reuse vertices and edges that earlier faces
      /// created. Returns null as soon as a face is not an IfcAdvancedFace or fails to build.
      /// </summary>
      private Brep constructBrep(double tolerance, double angleTolerance)
      {
         Brep brep = new Brep();
         Dictionary<int, Tuple<BrepEdge, Curve>> dictEdgeCurve = new Dictionary<int, Tuple<BrepEdge, Curve>>();
         Dictionary<int, BrepVertex> vertices = new Dictionary<int, BrepVertex>();
         foreach (IfcFace face in Outer.CfsFaces)
         {
            if (face is IfcAdvancedFace advFace && advFace.createBrepFace(brep, tolerance, angleTolerance, vertices, dictEdgeCurve))
               continue;
            return null;
         }
         // Tolerances, boxes and trim iso flags must be set before IsValid is meaningful. An
         // invalid result is not returned.
         brep.SetTolerancesBoxesAndFlags();
         brep.SetTrimIsoFlags();
         if (brep.IsValid)
            return brep;
         double newTol = 0, newAngle = 0;
         foreach(BrepTrim trim in brep.Trims)
            trim.GetTolerances(ref newTol, ref newAngle);
         return null;
      }
      /// <summary>
      /// Merges the two vertices of every edge that passes IsStraightEnough(tolerance, tolerance),
      /// and detaches that edge's oriented edges from their loops. When both ends meet more than
      /// two edges, it looks for a triangular loop to collapse and picks a direction to slide.
      /// Otherwise end1 is moved onto end0. The method returns false on every path.
      /// </summary>
      internal bool CollapseShortEdges(double tolerance)
      {
         IEnumerable<IfcEdgeCurve> edgeCurves = GetUniqueEdges();
         // ToList takes a snapshot of the candidates, because the loop body edits the loops and
         // edge lists those queries read.
         foreach (IfcEdgeCurve edge in edgeCurves.Where(x => x.IsStraightEnough(tolerance, tolerance)).ToList<IfcEdgeCurve>())
         {
            IfcVertex end0 = edge.EdgeStart;
            IfcVertex end1 = edge.mEdgeEnd;
            // mAttachedEdges holds the edges meeting at a vertex. The sliding logic needs another
            // edge at each end that lies outside the current loop.
            if (end0.mAttachedEdges.Count > 2 && end1.mAttachedEdges.Count > 2)
            {
               bool success = false;
               foreach (IfcOrientedEdge oriented in edge.mOfEdges.ToList<IfcOrientedEdge>())
               {
                  IfcEdgeLoop eloop = oriented.mOfLoop;
                  if (eloop != null)
                  {
                     LIST<IfcOrientedEdge> edges = eloop.EdgeList;
                     int index = edges.ConvertAll<int>(x => x.StepId).IndexOf(oriented.StepId);
                     bool isTri = edges.Count == 3;
                     if (edges.Count == 4)
                     {
                        // Finds the edge opposite index in a four-edge loop: 1→3, 0→2, 2→0, and
                        // 3→1. If that opposite edge is also nearly straight, the quad is treated
                        // like a triangle.
                        int other = index == 1 ? 3 : (index == 0 ? 2 : (index == 2 ? 0 : 1));
                        isTri = (edges[other].EdgeElement as IfcEdgeCurve).IsStraightEnough(tolerance, tolerance);
                     }
                     if (isTri)
                     {
                        IfcFaceBound bound = eloop.mLoopOf;
                        IfcFace face = bound.mBoundOf;
                        HashSet<int> edgeIds = new HashSet<int>(edges.Select(x => x.EdgeElement.StepId));
                        // The slide edges are the first edges at each end that do not belong to
                        // this loop, matched by StepId against the loop's edge set.
                        IfcEdge slideEdge0 = end0.mAttachedEdges.Where<IfcEdge>(x => !edgeIds.Contains(x.StepId)).First<IfcEdge>();
                        IfcEdge slideEdge1 = end1.mAttachedEdges.Where<IfcEdge>(x => !edgeIds.Contains(x.StepId)).First<IfcEdge>();
                        bool slideTo0 = true;
                        Vector3d dir = end1.Location - end0.Location;
                        // If dir is not a valid vector, slideTo0 stays true and end1 moves onto
                        // end0.
                        if (dir.IsValid)
                        {
                           // v0 is the direction of travel along slideEdge0 arriving at end0, and
                           // v1 the direction leaving end1 along slideEdge1. The sign is chosen
                           // from which end of each edge touches the vertex.
                           Vector3d v0 = slideEdge0.mEdgeStart.StepId == end0.StepId ? -slideEdge0.GetTangentAtStart(tolerance) : slideEdge0.GetTangentAtEnd(tolerance);
                           Vector3d v1 = slideEdge1.mEdgeStart.StepId == end1.StepId ? slideEdge1.GetTangentAtStart(tolerance) : -slideEdge1.GetTangentAtEnd(tolerance);
                           // If v1 is closer in angle to end0→end1 than v0 is, end0 moves onto
                           // end1; otherwise, including ties, end1 moves onto end0.
                           if (BasicOpenNurbs.calcAngleBetweenVectors(v1, dir) < BasicOpenNurbs.calcAngleBetweenVectors(v0, dir))
                              slideTo0 = false;
                        }
                        if (slideTo0)
                           end1.movePointTo(end0);
                        else
                           end0.movePointTo(end1);

                        // A three-edge loop cannot survive losing an edge. Its bound is removed,
                        // or the whole face if that bound is its only one.
                        if (edges.Count == 3)
                        {
                           if (face.Bounds.Count == 1)
                              Outer.CfsFaces.Remove(face);
                           else
                              face.Bounds.Remove(bound);
                        }
                        // Every use of the collapsed edge is detached from both the edge and its
                        // loop, so no loop still references it.
                        foreach (IfcOrientedEdge toDelete in edge.mOfEdges.ToList<IfcOrientedEdge>())
                        {
                           edge.mOfEdges.Remove(toDelete);
                           toDelete.mOfLoop.EdgeList.Remove(toDelete);
                        }
                        success = true;
                     }
                  }
               }
               // Once a triangular loop has handled the edge, the fallback below is skipped.
               if (success)
                  continue;
            }
            // Fallback: end1 moves onto end0 regardless of geometry. Uses whose loop is null are
            // still detached from the edge.
            end1.movePointTo(end0);
            foreach (IfcOrientedEdge toDelete in edge.mOfEdges.ToList<IfcOrientedEdge>())
            {
               edge.mOfEdges.Remove(toDelete);
               IfcEdgeLoop eloop = toDelete.mOfLoop;
               eloop?.EdgeList.Remove(toDelete);
            }
        }
         // Iterates the same edge set gathered before the collapse. The B-spline end control
         // points are replaced by the current vertex points, so curves stay attached to moved
         // vertices.
         foreach (IfcEdgeCurve edge in edgeCurves)
         {
            if (edge.EdgeGeometry is IfcBSplineCurve spline)
            {
               // When SameSense is false, the curve runs from EdgeEnd to EdgeStart, so the end
               // points are assigned the other way round.
               if (edge.SameSense)
               {
                  spline.ControlPointsList[0] = (edge.EdgeStart as IfcVertexPoint).VertexGeometry as IfcCartesianPoint;
                  spline.ControlPointsList[spline.ControlPointsList.Count - 1] = (edge.EdgeEnd as IfcVertexPoint).VertexGeometry as IfcCartesianPoint;
               }
               else
               {
                  spline.ControlPointsList[0] = (edge.EdgeEnd as IfcVertexPoint).VertexGeometry as IfcCartesianPoint;
                  spline.ControlPointsList[spline.ControlPointsList.Count - 1] = (edge.EdgeStart as IfcVertexPoint).VertexGeometry as IfcCartesianPoint;
               }
            }
         }
         return false;
      }
      /// <summary>
      /// Tries to recognize the solid as a profile extruded from one planar face toward a single
      /// opposite face. All other faces must be sides running along the extrusion direction.
      /// Returns an IfcExtrudedAreaSolid, a half-space clipping result, a cylinder difference, or
      /// null.
      /// </summary>
      internal IfcGeometricRepresentationItem CreateExtrudedSolid()
      {
         List<IfcAdvancedFace> faces = Outer.CfsFaces.OfType<IfcAdvancedFace>().ToList();
         double length = ModelContext.Tolerance;
         // π/1800 radians is a tenth of a degree, used for all parallel and perpendicular tests
         // below.
         double angleTolerance = Math.PI / 1800;
         List<Tuple<IfcAdvancedFace, Plane>> top = new List<Tuple<IfcAdvancedFace, Plane>>();
         // top keeps the planar faces with the highest edge count, ties included. For counts 4, 6
         // and 6, top ends with the two six-edge faces. B-spline faces count as planar when
         // approximatePlane(length) gives a valid plane.
         int maxCount = 0;
         foreach (IfcAdvancedFace face in faces)
         {
            Plane plane = Plane.Unset;
            IfcSurface surface = face.FaceSurface;
            if (surface is IfcPlane xPlane)
               plane = xPlane.Plane;
            else if (surface is IfcBSplineSurfaceWithKnots spline)
               plane = spline.approximatePlane(length);
            if (plane.IsValid)
            {
               // The edge count is summed over all bounds, so holes in a face add to it.
               int count = face.Bounds.Select(x => (x.Bound as IfcEdgeLoop).EdgeList.Count).Sum();
               if (count == maxCount)
                  top.Add(new Tuple<IfcAdvancedFace, Plane>(face, plane));
               else if (count > maxCount)
               {
                  top.Clear();
                  top.Add(new Tuple<IfcAdvancedFace, Plane>(face, plane));
                  maxCount = count;
               }
            }
         }
         foreach (Tuple<IfcAdvancedFace, Plane> pair in top)
         {
            IfcAdvancedFace face = pair.Item1;
            HashSet<int> ids = new HashSet<int>();
            // For each edge of the candidate face, records the loop on the other side through the
            // edge's other oriented edge. An edge with no partner clears ids and rejects the
            // candidate.
            foreach (IfcOrientedEdge oriented in face.Bounds.Select(x => x.Bound as IfcEdgeLoop).SelectMany(y => y.EdgeList))
            {
               IfcEdge edge = oriented.EdgeElement;
               IfcOrientedEdge oriented2 = (edge as IfcEdgeCurve).mOfEdges.Where(x => x.StepId != oriented.StepId).FirstOrDefault();
               if (oriented2 == null)
               {
                  ids.Clear();
                  break;
               }
               else if (!ids.Contains(oriented2.mOfLoop.StepId))
                  ids.Add(oriented2.mOfLoop.StepId);
            }
            Plane plane = pair.Item2;
            // Every face except the candidate and one opposite cap must border the candidate. For
            // a box with 6 faces, the top borders 4 side loops, which equals 6 − 2.
            if (ids.Count == faces.Count - 2)
            {
               IfcAdvancedFace other = null;
               // Side faces are skipped: planes whose normal is perpendicular to the extrusion,
               // cylinders or linear extrusions whose axis is parallel to it, and B-splines that
               // approximate such a plane or are ruled along the normal. Exactly one face must
               // remain as the cap.
               foreach (IfcAdvancedFace advFace in faces)
               {
                  if (advFace.StepId != face.StepId)
                  {
                     if (advFace.FaceSurface is IfcPlane pf && pf.Plane.Normal.IsPerpendicularTo(plane.Normal, angleTolerance))
                        continue;
                     else if (advFace.FaceSurface is IfcCylindricalSurface cs && cs.Position.Plane().Normal.IsParallelTo(plane.Normal, angleTolerance) != 0)
                        continue;
                     else if (advFace.FaceSurface is IfcSurfaceOfLinearExtrusion ex && ex.Position.Plane().Normal.IsParallelTo(plane.Normal, angleTolerance) != 0)
                        continue;
                     else if (advFace.FaceSurface is IfcBSplineSurfaceWithKnots bs)
                     {
                        Plane plane2 = bs.approximatePlane(length);
                        if (plane2.IsValid && plane2.Normal.IsPerpendicularTo(plane.Normal, angleTolerance))
                           continue;
                        // For degree-1 B-splines, only the first two control rows (UDegree 1) or
                        // the first two points of each row (VDegree 1) are checked. Each
                        // difference must be parallel to the normal.
                        if (bs.UDegree == 1)
                        {
                           bool success = true;
                           for (int index = 0; index < bs.ControlPointsList[0].Count; index++)
                           {
                              if ((bs.ControlPointsList[1][index].Location - bs.ControlPointsList[0][index].Location).IsParallelTo(plane.Normal, angleTolerance) == 0)
                              {
                                 success = false;
                                 break;
                              }
                           }
                           if (success)
                              continue;
                        }
                        else if (bs.VDegree == 1)
                        {
                           bool success = true;
                           foreach (LIST<IfcCartesianPoint> points in bs.ControlPointsList)
                           {
                              if ((points[1].Location - points[0].Location).IsParallelTo(plane.Normal, angleTolerance) == 0)
                              {
                                 success = false;
                                 break;
                              }
                           }
                           if (success)
                              continue;
                        }
                     }
                     // A second face that is not a side face means the shape is not a simple
                     // extrusion, so other is reset and the search stops.
                     if (other == null)
                        other = advFace;
                     else
                     {
                        other = null;
                        break;
                     }
                  }
               }
               if (other != null)
               {
                  BoundingBox bb = GetBoundingBox(false, length);
                  BoundingBox bb2 = other.GetBoundingBox(false, length);
                  Point3d pt = Point3d.Unset;
                  // If the cap's box center lies on the negative side, negating the Y axis
                  // reverses the plane normal so the extrusion points toward the cap.
                  plane.RemapToPlaneSpace(bb2.Center, out pt);
                  if (pt.Z < 0)
                     plane = new Plane(plane.Origin, plane.XAxis, -plane.YAxis);
                  IfcCylindricalSurface ics = other.FaceSurface as IfcCylindricalSurface;
                  // A cylindrical cap whose axis line meets the solid's box is not handled, and
                  // the next candidate is tried.
                  if (ics != null)
                  {
                     Plane plane2 = ics.Position.Plane();
                     Line line = new Line(plane2.Origin, plane2.Origin + plane2.ZAxis);
                     if (line.ExtendThroughBox(bb))
                        continue;
                  }
                  // convertToProfile takes the plane by ref, and the placement below uses the
                  // plane it leaves behind.
                  IfcProfileDef profile = face.convertToProfile(ref plane);
                  if (profile != null)
                  {
                     // The normal line stretched across the solid's box gives the initial
                     // extrusion depth.
                     Line line = new Line(plane.Origin, plane.Origin + plane.ZAxis);// in line with normal
                     line.ExtendThroughBox(bb);
                     Plane plane2 = Plane.Unset;
                     if (other.FaceSurface is IfcPlane ip)
                        plane2 = ip.Plane;
                     else if (other.FaceSurface is IfcBSplineSurfaceWithKnots spline2)
                        plane2 = spline2.approximatePlane(length);
                     IfcAxis2Placement3D placement = new IfcAxis2Placement3D(ModelContext, plane);
                     IfcExtrudedAreaSolid solid = new IfcExtrudedAreaSolid(profile, placement, line.Length);
                     if (plane2.IsValid)
                     {
                        // A cap parallel to the base gives an exact depth: the height of the cap
                        // plane's origin in base-plane coordinates. A tilted cap instead clips the
                        // extrusion with a half space, using other.SameSense as its agreement
                        // flag.
                        if (plane2.Normal.IsParallelTo(plane.Normal, angleTolerance) != 0)
                        {
                           plane.RemapToPlaneSpace(plane2.Origin, out pt);
                           solid.Depth = pt.Z;
                           return solid;
                        }
                        else
                        {
                           IfcHalfSpaceSolid hss = new IfcHalfSpaceSolid(ModelContext, plane2, other.SameSense);
                           return new IfcCsgSolid(new IfcBooleanClippingResult(solid, hss));
                        }
                     }
                     else if (ics != null)
                     {
                        // Cylinder case: the depth grows by a tenth of the radius. The cylinder
                        // axis is stretched across the box and then by 10% of that length at each
                        // end, so a crossing length of 10 gives a cylinder 12 long, which is
                        // subtracted.
                        solid.Depth = line.Length + ics.Radius / 10;
                        Plane axisPlane = ics.Position.Plane();
                        line = new Line(axisPlane.Origin, axisPlane.Origin + axisPlane.ZAxis);// in line with normal
                        line.ExtendThroughBox(bb);
                        line.Extend(line.Length / 10, line.Length / 10);
                        IfcRightCircularCylinder cylinder = new IfcRightCircularCylinder(ModelContext, new Plane(line.From, axisPlane.XAxis, axisPlane.YAxis), ics.Radius, line.Length, new List<int>());
                        return new IfcCsgSolid(new IfcBooleanResult(IfcBooleanOperator.DIFFERENCE, solid, cylinder));
                     }
                  }
               }
            }
         }
         // Reached when no candidate face produces a solid.
         return null;
      }
#endregion
   }

   /// <summary>Browser:Class generated from: IfcAdvancedBrepWithVoids</summary>
   /// <remarks><para>If the void is realized as a separate item, then the IfcManifoldSolidBrep is appropriate.</para></remarks>
   [System.Serializable]
   public class IfcAdvancedBrepWithVoids : IfcAdvancedBrep
   {
      #region Fields
      /// <summary>
      /// Inner closed shells of the solid, kept apart from the outer shell held by the base class.
      /// </summary>
      private SET<IfcClosedShell> mVoids = new SET<IfcClosedShell>();
      public SET<IfcClosedShell> Voids { get { return mVoids; } }
      #endregion
      #region Constructor
      internal IfcAdvancedBrepWithVoids() : base() { }
      /// <summary>
      /// Each void is duplicated into database m through its factory, so the copy does not
      /// reference shells from the source database.
      /// </summary>
      internal IfcAdvancedBrepWithVoids(DatabaseIfc m, IfcAdvancedBrepWithVoids p, DuplicateOptions options = null) : base(m, p, options) { Voids.AddRange(p.Voids.ConvertAll(x => m.Factory.Duplicate(x))); }
      /// <summary>Ifc Constructor</summary>
      /// <param name="voids"><para>Set of closed shells that represent voids (or for space box sweeps) of the solid</para></param>
      public IfcAdvancedBrepWithVoids(IfcClosedShell s, IEnumerable<IfcClosedShell> voids) : base(s) { Voids.AddRange(voids); }
      #endregion
      #region methods
      protected override string BuildStringSTEP(ReleaseVersion release)
      {

         // Appends the void references after the base attributes, for example ",(#12,#15)".
         return base.BuildStringSTEP(release) + ",(" + string.Join(",", mVoids.ConvertAll<string>(x => "#" + x.StepId.ToString())) + ")";
      }
      internal override void parse(string str, ref int pos, ReleaseVersion schema, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
      {
         base.parse(str, ref pos, schema, len, dictionary) ;
         // Parses the trailing reference list and resolves each ID through the dictionary of
         // parsed entities.
         mVoids.AddRange(STEP.ParserSTEP.StripListLink(str, ref pos, len).ConvertAll<IfcClosedShell>(x => (dictionary[x] as IfcClosedShell)));
      }
      internal override void ReadXml(XmlElement xmlElement)
      {
         base.ReadXml(xmlElement);
         // Only the child element named IfcAdvancedBrepWithVoids.Voids is read. Any of its
         // children that do not parse to an IfcClosedShell are ignored.
         foreach (XmlNode node in xmlElement.ChildNodes)
            if (string.Compare(node.Name, "IfcAdvancedBrepWithVoids.Voids") == 0)
               foreach(XmlNode n in node.ChildNodes)
                  if (ModelContext.ParseXml<IfcClosedShell>(n as XmlElement) is IfcClosedShell ics)
                     mVoids.Add(ics);
      }
      internal override void WriteXml(XmlElement xml, BaseClassIfc parent, Dictionary<string, XmlElement> guids)
      {
         base.WriteXml(xml, parent, guids);
         // Uses the same element name that ReadXml looks for, so written voids are read back.
         XmlElement compElement = xml.OwnerDocument.CreateElement("IfcAdvancedBrepWithVoids.Voids", ModelContext.mXmlNamespace);
         xml.AppendChild(compElement);
         foreach (IfcClosedShell face in Voids)
            compElement.AppendChild(face.GetXML(xml.OwnerDocument, "", this, guids));
      }
      #endregion
   }
}
