/*
 * Represents a face's boundary loop as vertex indices, edges and a closed polyline. It can also
 * find a direction from a four-sided neighbouring face that shares a side with this loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;

internal class FaceLoop
{
  internal Face face;
  internal Rhino.Geometry.Polyline boundary;
  internal List<int> CoordIndices = new List<int>();
  internal List<Edge> Edges = new List<Edge>();

  internal FaceLoop(Face face, List<Vertex2> vertices, List<Edge> edges)
  {
    this.face = face;
    this.CoordIndices.AddRange(vertices.Select(x => x.Index));
    this.Edges.AddRange(edges);
    this.boundary = new Rhino.Geometry.Polyline(vertices.Select(x => x.Point));
    // The first point is appended again to close the polyline. The other constructor uses the
    // given boundary as it is.
    this.boundary.Add(this.boundary[0]);
  }
  internal FaceLoop(Face face, List<int> vertIndices, List<Edge> edges, Rhino.Geometry.Polyline bound)
  {
    this.face = face;
    this.CoordIndices.AddRange(vertIndices);
    this.Edges.AddRange(edges);
    this.boundary = bound;
  }

  internal Rhino.Geometry.Vector3d getVector(double tol)
  {
    Rhino.Geometry.Polyline b = this.boundary;
    // The angle tolerance is π/1800 radians, a tenth of a degree. Only a result of 0 is rejected,
    // so parallel and antiparallel sides both pass.
    double ang = Math.PI / 1800.0;
    foreach (Edge te in this.Edges)
    {
      Face neighbour = te.Face == this.face ? te.AdjacentFace : te.Face;
      // One edge without a face on the other side ends the whole search with Unset, even if a
      // later edge would match.
      if (neighbour == null)
        return Rhino.Geometry.Vector3d.Unset;
      Rhino.Geometry.Polyline poly = CurveUtilities.SimplifyPolyline(neighbour.Loops[0].boundary, tol);
      // Five points mean a closed polyline with four corners, the last repeating the first.
      if (poly.Count != 5)
        continue;
      // Each branch checks that two consecutive corners lie on this boundary, then compares the
      // two sides leaving that shared side. For example, with poly[0] and poly[1] on it,
      // poly[1]→poly[2] is compared with poly[0]→poly[3].
      Rhino.Geometry.Point3d p = b.ClosestPoint(poly[0]);
      if (p.DistanceTo(poly[0]) < tol)
      {
        p = b.ClosestPoint(poly[1]);
        if (p.DistanceTo(poly[1]) < tol)
        {
          Rhino.Geometry.Vector3d v1 = poly[2] - poly[1];
          Rhino.Geometry.Vector3d v2 = poly[3] - poly[4];
          if (v1.IsParallelTo(v2, ang) != 0)
            return v1;
        }
        else
        {
          p = b.ClosestPoint(poly[3]);
          if (p.DistanceTo(poly[3]) < tol)
          {
            Rhino.Geometry.Vector3d v1 = poly[1] - poly[0];
            Rhino.Geometry.Vector3d v2 = poly[2] - poly[3];
            if (v1.IsParallelTo(v2, ang) != 0)
              return v1;
          }
        }
      }
      p = b.ClosestPoint(poly[1]);
      if (p.DistanceTo(poly[1]) < tol)
      {
        p = b.ClosestPoint(poly[2]);
        if (p.DistanceTo(poly[2]) < tol)
        {
          Rhino.Geometry.Vector3d v1 = poly[0] - poly[1];
          Rhino.Geometry.Vector3d v2 = poly[3] - poly[2];
          if (v1.IsParallelTo(v2, ang) != 0)
            return v1;
        }
      }
      p = b.ClosestPoint(poly[2]);
      if (p.DistanceTo(poly[2]) < tol)
      {
        p = b.ClosestPoint(poly[3]);
        if (p.DistanceTo(poly[3]) < tol)
        {
          Rhino.Geometry.Vector3d v1 = poly[0] - poly[3];
          Rhino.Geometry.Vector3d v2 = poly[1] - poly[2];
          if (v1.IsParallelTo(v2, ang) != 0)
            return v1;
        }
      }
    }
    return Rhino.Geometry.Vector3d.Unset;
  }
}
