/*
 * Converts between Rhino breps and meshes in three ways. It builds structured quad-and-triangle
 * meshes over three- and four-sided brep patches by dividing their edges and stitching rows of
 * points. It tessellates the planar faces of a brep into one shared mesh whose vertices are welded
 * through a NodeOctree. It rebuilds breps from meshes as a loft, as merged coplanar regions, or
 * face by face. BuildMeshEdgeGroups records every mesh edge with the faces sharing it, and
 * CollapseFaceEdges uses those records to merge coplanar neighbours into boundary polylines for
 * MeshToBrep. BuildCornerLines stands apart, linking hole corners to nearby outline and hole
 * points.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenviNia.Geometry;
using Rhino;
using Rhino.Geometry;

/// <summary>
/// Holds only static methods and nested helper types; no state is kept between calls.
/// </summary>
internal class MeshConverter
{
    /// <summary>
    /// Returns null for a null or empty array. Otherwise the result is the first mesh itself, with
    /// each later mesh appended to it in array order, so meshes[0] is changed and no new mesh is
    /// made. A one-element array returns that mesh unchanged.
    /// </summary>
    internal static Mesh AppendMeshes(Mesh[] meshes)
    {
        // Handle null or empty input array
        if (meshes == null || meshes.Length == 0)
            return null;

        Mesh mesh = meshes[0];
        foreach (Mesh m in meshes.Skip(1))
        {
            mesh.Append(m);
        }

        return mesh;
    }

    /// <summary>
    /// Meshes a three-sided patch. The edges are reordered to run head to tail, and corner and
    /// edge-division vertices are added. Rows of points are laid between the first and third edges
    /// and closed by the second edge, then neighbouring rows are stitched into faces. Returns null
    /// when the edges can't be chained within meshSize / 3. The curves passed in may be reversed in
    /// place.
    /// </summary>
    internal static Mesh MeshThreeEdgePatch(Brep brep, Curve first, Curve second, Curve third, double meshSize)
    {
        double firstLength = first.GetLength();
        double secondLength = second.GetLength();
        double thirdLength = third.GetLength();
        // Corner-matching distance: with meshSize 3, edge ends must meet within 1.
        double tolerance = meshSize / 3.0;

        // Rotate the edges so that the shortest one becomes the second edge
        if (firstLength < secondLength)
        {
            // Every branch rotates the edges cyclically, (f, s, t) becoming (t, f, s) or (s, t,
            // f), so loop order is kept. Lengths 2, 5, 4 take this branch and the edge of length 2
            // becomes second. When the old second edge is already strictly shortest nothing moves.
            // With all three lengths equal, the else-if branch still rotates and moves the old
            // third edge into second place.
            if (firstLength < thirdLength)
            {
                var temp = first;
                first = third;
                third = second;
                second = temp;
            }
            else
            {
                var temp = third;
                third = first;
                first = second;
                second = temp;
            }
        }
        else if (!(secondLength < thirdLength))
        {
            var temp = third;
            third = first;
            first = second;
            second = temp;
        }

        // The first edge is never reversed, so its start and end become vertices 0 and 1 in its
        // own direction, and the other edges are oriented to match it.
        Point3d startOfBaseCurve = first.PointAtStart;
        Point3d endOfBaseCurve = first.PointAtEnd;

        // Ensure the second edge starts at the end of the first edge
        if (second.PointAtStart.DistanceTo(endOfBaseCurve) > tolerance)
        {
            // Candidate ends are tried in a fixed order and the first one within tolerance wins,
            // so a later candidate is never considered even if it lies closer.
            if (second.PointAtEnd.DistanceTo(endOfBaseCurve) < tolerance)
            {
                // Reversing changes the curve object itself, which is the one the caller passed
                // in.
                second.Reverse();
            }
            else if (third.PointAtStart.DistanceTo(endOfBaseCurve) < tolerance)
            {
                // Swap the second and third edges if the third starts at the end of the first
                var temp = third;
                third = second;
                second = temp;
            }
            else if (third.PointAtEnd.DistanceTo(endOfBaseCurve) < tolerance)
            {
                // Swap the edges and reverse the new second edge if the third ends at the end of the first
                var temp = third;
                third = second;
                second = temp;
                second.Reverse();
            }
            else
            {
                // The edges do not form a closed triangle
                return null;
            }
        }

        // Taken after the second edge has been swapped or reversed, so it is the far corner of the
        // triangle.
        Point3d endOfSecondCurve = second.PointAtEnd;

        // Ensure the third edge starts at the end of the second edge
        if (third.PointAtStart.DistanceTo(endOfSecondCurve) > third.PointAtEnd.DistanceTo(endOfSecondCurve))
        {
            third.Reverse();
        }
        // Lengths are measured again because the variables may now hold different curves than when
        // first measured.
        firstLength = first.GetLength();
        secondLength = second.GetLength();
        thirdLength = third.GetLength();
        // Vertices 0, 1 and 2 are the corners: the start of the first edge, the corner shared by
        // the first and second edges, and the end of the second edge.
        Mesh mesh = new Mesh();
        mesh.Vertices.Add(startOfBaseCurve);
        mesh.Vertices.Add(endOfBaseCurve);
        mesh.Vertices.Add(endOfSecondCurve);

        Point3d[] firstPoints = new Point3d[0];
        Point3d[] secondPoints = new Point3d[0];
        Point3d[] thirdPoints = new Point3d[0];
        // Each edge gets at least 3 divisions, and with includeEnds false DivideByCount yields
        // count - 1 interior points. Length 10 with meshSize 3 gives 3.33, floored to 3, so 2
        // points; length 20 gives 6 and 5 points.
        int count = (int)Math.Max(firstLength / meshSize, 3.0);
        first.DivideByCount(count, false, out firstPoints);
        count = (int)Math.Max(thirdLength / meshSize, 3.0);
        third.DivideByCount(count, false, out thirdPoints);
        count = (int)Math.Max(secondLength / meshSize, 3.0);
        second.DivideByCount(count, false, out secondPoints);

        // For an array of n points GetUpperBound(0) is n - 1.
        int firstUpper = firstPoints.GetUpperBound(0);
        int secondUpper = secondPoints.GetUpperBound(0);
        int thirdUpper = thirdPoints.GetUpperBound(0);
        var firstIndices = new List<int>(firstUpper + 1);
        var secondIndices = new List<int>(secondUpper + 1);
        var thirdIndices = new List<int>(thirdUpper + 1);
        // Edge points are numbered from 3 in the order first, second, third. The same counter is
        // captured by BuildRow, which keeps numbering the row vertices it adds after these.
        int vertexIndex = 3;
        for (int index = 0; index <= firstUpper; index++)
        {
            mesh.Vertices.Add(firstPoints[index]);
            firstIndices.Add(vertexIndex++);
        }
        for (int index = 0; index <= secondUpper; index++)
        {
            mesh.Vertices.Add(secondPoints[index]);
            secondIndices.Add(vertexIndex++);
        }
        for (int index = 0; index <= thirdUpper; index++)
        {
            mesh.Vertices.Add(thirdPoints[index]);
            thirdIndices.Add(vertexIndex++);
        }

        // Build rows of vertex indices running from the first edge to the third edge
        var rows = new List<List<int>>();
        // Row 0 is only vertex 0, the corner where the third edge ends and the first begins; the
        // next rows fan out from it.
        var row = new List<int>();
        row.Add(0);
        rows.Add(row);

        int firstIndex = 0;
        int thirdIndex = thirdUpper;
        // First-edge points move away from vertex 0, while the third edge, which ends at vertex 0,
        // is read from its last point backwards. Each pair therefore lies about the same step from
        // that corner. With 2 first points and 4 third points the pairs are (f0, t3) and (f1, t2).
        for (; firstIndex <= firstUpper && thirdIndex >= 0; firstIndex++, thirdIndex--)
        {
            rows.Add(BuildRow(firstIndices[firstIndex], firstPoints[firstIndex], thirdPoints[thirdIndex], thirdIndices[thirdIndex]));
        }
        // Surplus points on the longer edge are each joined to the last point reached on the other
        // edge. The index that the loop's final step moved past the end is first stepped back.
        // Continuing the example, t1 and t0 are both joined to f1.
        if (firstIndex <= firstUpper)
        {
            thirdIndex++;
            for (; firstIndex <= firstUpper; firstIndex++)
            {
                rows.Add(BuildRow(firstIndices[firstIndex], firstPoints[firstIndex], thirdPoints[thirdIndex], thirdIndices[thirdIndex]));
            }
        }
        else if (thirdIndex >= 0)
        {
            firstIndex--;
            for (; thirdIndex >= 0; thirdIndex--)
            {
                rows.Add(BuildRow(firstIndices[firstIndex], firstPoints[firstIndex], thirdPoints[thirdIndex], thirdIndices[thirdIndex]));
            }
        }
        // The closing row runs along the second edge from vertex 1 through its division points to
        // vertex 2.
        row = new List<int>();
        row.Add(1);
        row.AddRange(secondIndices);
        row.Add(2);
        rows.Add(row);

        // Stitch neighbouring rows together with quads and triangles
        for (int rowIndex = 1; rowIndex < rows.Count; rowIndex++)
        {
            // Rows are joined strip by strip. i and j point at the far corner of the current face
            // on each row, starting one past each row's first vertex.
            List<int> previous = rows[rowIndex - 1];
            List<int> next = rows[rowIndex];
            int i = 1;
            int j = 1;
            // When one row is at least two entries longer, an opening triangle absorbs one extra
            // point. Matching pairs then become quads, and points left on the longer row are
            // fanned as triangles to the other row's last used point. Previous [0] and next [a, b,
            // c] differ by 2, giving triangle (0, a, b), then triangle (0, c, b).
            if (previous.Count - next.Count >= 2)
            {
                mesh.Faces.AddFace(previous[i - 1], previous[i], next[j - 1]);
                i++;
            }
            else if (next.Count - previous.Count >= 2)
            {
                mesh.Faces.AddFace(previous[i - 1], next[j - 1], next[j]);
                j++;
            }
            for (; i < previous.Count && j < next.Count; i++, j++)
            {
                mesh.Faces.AddFace(previous[i - 1], previous[i], next[j], next[j - 1]);
            }
            for (; i < previous.Count; i++)
            {
                mesh.Faces.AddFace(previous[i - 1], previous[i], next[j - 1]);
            }
            for (; j < next.Count; j++)
            {
                mesh.Faces.AddFace(previous[i - 1], next[j], next[j - 1]);
            }
        }

        return mesh;

        // Local function sharing mesh, brep, meshSize and vertexIndex with the method. It returns
        // startIndex, then one new vertex per interior division point of the straight line between
        // the two points, each moved to the closest point on brep, then endIndex.
        List<int> BuildRow(int startIndex, Point3d startPoint, Point3d endPoint, int endIndex)
        {
            var newRow = new List<int>();
            newRow.Add(startIndex);
            var rowLine = new LineCurve(startPoint, endPoint);
            // The line is cut into floor(length / meshSize) parts only when that exceeds 1. Length
            // 7 with meshSize 3 gives 2 parts and one new vertex at the midpoint; length 5 gives
            // 1, so the row holds just its two ends.
            int divisionCount = (int)(rowLine.GetLength() / meshSize);
            if (divisionCount > 1)
            {
                Point3d[] linePoints;
                rowLine.DivideByCount(divisionCount, false, out linePoints);
                for (int k = 0; k < linePoints.Length; k++)
                {
                    mesh.Vertices.Add(brep.ClosestPoint(linePoints[k]));
                    newRow.Add(vertexIndex++);
                }
            }
            newRow.Add(endIndex);
            return newRow;
        }
    }

    /// <summary>
    /// Meshes a brep whose faces are all planar into one mesh, with face after face appended to the
    /// same mesh and octree. Additional points lying on a face's plane are fed into that face's
    /// tessellation. Returns null at the first non-planar face, at the first loop that can't be
    /// fitted as a polyline, or at the first failed tessellation, after appending a message and the
    /// face index to errorMgs.
    /// </summary>
    internal static Mesh MeshFromBrepFaces(Brep brep, List<Point3d> additionalPoints, double smallestSurfaceSide, MeshSettings meshingParameters, ref string errorMgs)
    {
        double tolerance = meshingParameters.Tolerance;
        // The allowed fitting deviation is never below MinTolerance, even when Tolerance is
        // smaller.
        double maxDeviation = Math.Max(tolerance, meshingParameters.MinTolerance); // max allowed error
        // One octree spans the brep's bounding box and is built with Tolerance. It is handed to
        // every TryBuildTessellatedFace call, so vertex lookups see points added for earlier
        // faces.
        NodeOctree nodeOctree = new NodeOctree(tolerance, brep.GetBoundingBox(false));
        // Starting at -1 means the first point added is offered index NextIndex + 1 = 0, matching
        // the first vertex appended to mesh.
        nodeOctree.NextIndex = -1;

        Mesh mesh = new Mesh();
        foreach (BrepFace brepFace in brep.Faces)
        {
            Plane plane = Plane.Unset;
            if (!brepFace.TryGetPlane(out plane))
            {
                errorMgs += StringTable.hdl(9992) + brepFace.FaceIndex.ToString();
                return null;
            }

            // Collect the additional points that lie in the plane of the face
            var facePoints = new List<Point3d>();
            Point3d remapped = Point3d.Unset;
            if (additionalPoints != null)
            {
                foreach (Point3d point in additionalPoints)
                {
                    // A point is kept when its plane-space Z, its distance from the plane, is
                    // under tolerance, and points whose remap fails are dropped. The test uses the
                    // face's plane, not its boundary, so a point outside the face but in its plane
                    // is still passed on.
                    if (plane.RemapToPlaneSpace(point, out remapped) && Math.Abs(remapped.Z) < tolerance)
                    {
                        facePoints.Add(point);
                    }
                }
            }

            int[] adjacentEdges = brepFace.AdjacentEdges();
            // The face's adjacent edges are joined within tolerance, giving one curve per separate
            // boundary of the face.
            Curve[] loops = Curve.JoinCurves(adjacentEdges.Select(edgeIndex => brep.Edges[edgeIndex]).ToList(), tolerance);

            List<List<Point3d>> loopPoints = new List<List<Point3d>>();
            // The largest bounding-box diagonal comes first, so the outer boundary, which encloses
            // any holes, is the first entry of loopPoints.
            foreach (Curve loop in loops.OrderByDescending(curve => curve.GetBoundingBox(false).Diagonal.Length))
            {
                Polyline polyline = CurveUtilities.FitPolyline(loop, maxDeviation, tolerance, maxDeviation, meshingParameters.AngleTolerance);
                // A failed fit stops the whole brep, not just this face, and the mesh built so far
                // is discarded.
                if (polyline == null)
                {
                    errorMgs += StringTable.hdl(10022) + brepFace.FaceIndex.ToString();
                    return null;
                }

                var points = new List<Point3d>();
                // The polyline start is added once. After it, each segment adds its division
                // points at spacing smallestSurfaceSide except the first, which Skip(1) leaves
                // out.
                points.Add(polyline[0]);
                for (int index = 1; index < polyline.Count; index++)
                {
                    var segment = new Line(polyline[index - 1], polyline[index]);
                    points.AddRange(CurveUtilities.DivideLineByLength(segment, smallestSurfaceSide).Skip(1));
                }

                loopPoints.Add(points);
            }

            // Select only retypes the lists as IEnumerable<IEnumerable<Point3d>>. cachedPoints is
            // null here, so quad conversion follows the settings, and mesh is the shared result
            // that every face appends to.
            if (!TryBuildTessellatedFace(brep, plane, facePoints, loopPoints.Select(loopPointList => loopPointList), nodeOctree, meshingParameters, null, ref mesh, ref errorMgs))
            {
                return null;
            }
        }

        return mesh;
    }

    internal static bool AcceptBoundary(Polyline polyline, NodeOctree nodeOctree, MeshSettings meshingParameters, ref Mesh mesh, ref string errorMsg)
    {
        return true;
    }

    /// <summary>
    /// Tessellates one planar region from boundary loops and loose points and appends the result to
    /// mesh. Each vertex is either matched to a point already in the octree or added as a new
    /// vertex. Faces are dropped when their corners collapse together or when their centre lies
    /// more than MinTolerance from brepToTessellateOver. Kept faces are grouped into one ngon.
    /// Returns false for an invalid plane, with no message, or for an empty tessellation, with a
    /// message appended to errorMsg.
    /// </summary>
    internal static bool TryBuildTessellatedFace(Brep brepToTessellateOver, Plane planeToTessellateFrom, IEnumerable<Point3d> points, IEnumerable<IEnumerable<Point3d>> loops, NodeOctree nodeOctree, MeshSettings meshingParameters, List<Point3d> cachedPoints, ref Mesh mesh, ref string errorMsg)
    {
        if (!planeToTessellateFrom.IsValid) { return false; }
        double maxDistanceFromBrep = meshingParameters.MinTolerance;

        // Tessellate the face loops
        Mesh meshBase = Mesh.CreateFromTessellation(points, loops,
                planeToTessellateFrom,
                meshingParameters.RelaxTessellation);

        // Also guarantees at least one face, which FaceNormals[0] below relies on.
        if (meshBase == null || meshBase.Faces.Count == 0)
        {
            errorMsg += StringTable.hdl(10224);
            return false;
        }
        // Convert mesh triangles to quads if possible
        if (cachedPoints == null && meshingParameters.ConvertToQuads == true)
        {
            meshBase.Faces.ConvertTrianglesToQuads(meshingParameters.AngleTolerance, meshingParameters.QuadThreshold);
        }
        meshBase.Faces.GetFaceCenter(0);

        // Ensure mesh normals are pointing the same way as the plane
        meshBase.Normals.ComputeNormals();
        var firstFaceNormalOfMesh = meshBase.FaceNormals[0];

        // If that first normal leans away from the plane normal by more than the threshold angle,
        // the whole tessellation is flipped: vertex normals, face normals and face orientation.
        if (BasicOpenNurbs.calcAngleBetweenVectors(planeToTessellateFrom.Normal, new Vector3d(firstFaceNormalOfMesh.X, firstFaceNormalOfMesh.Y, firstFaceNormalOfMesh.Z)) > 0.78539816339744828)
        {
            meshBase.Flip(true, true, true);
        }

        // Map the vertices of the tessellation onto the overall mesh
        var list_vertexIds = new List<int>();

        // These positions are what the faces below index into. list_vertexIds maps each
        // tessellation vertex index to its index in the shared mesh.
        Point3d[] vertices = meshBase.Vertices.ToPoint3dArray();
        for (var itemVertex = 0; itemVertex < vertices.Length; itemVertex++)
        {
            Point3d pointOnTessFilePlane = vertices[itemVertex];

            // If there are cached points to choose from, choose the closest one
            if (cachedPoints != null)
            {
                // Linear search for the nearest cached point. A non-null cachedPoints must hold at
                // least one point, since its first element is read unconditionally. On equal
                // distances the earlier point is kept, because the test is strict.
                var closest = cachedPoints[0];

                var shortestDistanceBetween = closest.DistanceTo(pointOnTessFilePlane);

                foreach (var point in cachedPoints.Skip(1))
                {
                    if (point.DistanceTo(pointOnTessFilePlane) < shortestDistanceBetween)
                    {
                        closest = point;
                        shortestDistanceBetween = point.DistanceTo(pointOnTessFilePlane);
                    }
                }

                pointOnTessFilePlane = closest;
            }

            // Snap to an existing vertex in the octree
            TreeNode<int, PointLocation> pointType = nodeOctree.FindPoint(pointOnTessFilePlane);
            // A point the octree doesn't find is added under NextIndex + 1 and appended to mesh,
            // and the id recorded for it is read from NextIndex after AddPoint. A found node's
            // stored Item is reused, and no vertex is added.
            if (pointType == null)
            {
                nodeOctree.AddPoint(nodeOctree.NextIndex + 1, pointOnTessFilePlane);
                list_vertexIds.Add(nodeOctree.NextIndex);
                mesh.Vertices.Add(pointOnTessFilePlane);
            }
            else
            {
                list_vertexIds.Add(pointType.Item);
            }
        }

        List<int> newFaceList = new List<int>();
        Dictionary<int, int> uniqueVertices = new Dictionary<int, int>();
        for (int m = 0; m < meshBase.Faces.Count; m++)
        {
            MeshFace meshFace = meshBase.Faces[m];

            // Skip faces whose centre lies away from the brep
            if (brepToTessellateOver != null)
            {
                // The centre is the mean of the face's corners: A + B + C, plus D for a quad,
                // divided by 3 or 4. Corners (0,0,0), (3,0,0) and (0,3,0) give (1,1,0). A face
                // whose centre lies farther than MinTolerance from its closest brep point is
                // skipped.
                Point3d point3d = vertices[meshFace.A] + vertices[meshFace.B] + vertices[meshFace.C];
                if (meshFace.IsQuad)
                {
                    point3d += vertices[meshFace.D];
                }
                Point3d point3d2 = point3d / (meshFace.IsQuad ? ((double)4) : ((double)3));
                if (brepToTessellateOver.ClosestPoint(point3d2).DistanceTo(point3d2) > maxDistanceFromBrep)
                {
                    continue;
                }
            }

            int mappedVertex01 = list_vertexIds[meshFace.A];
            int mappedVertex02 = list_vertexIds[meshFace.B];
            int mappedVertex03 = list_vertexIds[meshFace.C];
            // A face is kept only when its mapped corners are distinct. A quad whose fourth corner
            // maps onto another corner is left out entirely rather than added as a triangle.
            if (mappedVertex01 != mappedVertex02 && mappedVertex01 != mappedVertex03 && mappedVertex02 != mappedVertex03)
            {
                uniqueVertices[mappedVertex01] = mappedVertex01;
                uniqueVertices[mappedVertex02] = mappedVertex02;
                uniqueVertices[mappedVertex03] = mappedVertex03;

                if (meshFace.IsQuad)
                {
                    int mappedVertex04 = list_vertexIds[meshFace.D];
                    if (mappedVertex01 != mappedVertex04 && mappedVertex02 != mappedVertex04 && mappedVertex03 != mappedVertex04)
                    {
                        int item2 = mesh.Faces.AddFace(mappedVertex01, mappedVertex02, mappedVertex03, mappedVertex04);
                        // AddFace returns -1 when the mesh rejects the face; only accepted face
                        // indices go into the ngon.
                        if (item2 > -1)
                        {
                            newFaceList.Add(item2);
                        }
                        uniqueVertices[mappedVertex04] = mappedVertex04;
                    }
                }
                else
                {
                    int item3 = mesh.Faces.AddFace(mappedVertex01, mappedVertex02, mappedVertex03);
                    if (item3 > -1)
                    {
                        newFaceList.Add(item3);
                    }
                }
            }
        }
        // All kept faces and their vertices form one ngon. Any exception from Create or AddNgon is
        // swallowed, which leaves the faces in the mesh without an ngon, and the method still
        // returns true.
        try
        {
            MeshNgon meshNgon = MeshNgon.Create(uniqueVertices.Keys.ToList<int>(), newFaceList);
            mesh.Ngons.AddNgon(meshNgon);
        }
        catch
        {
        }
        return true;
    }

    /// <summary>
    /// Chooses a patch mesher by edge count. Three edges go straight to MeshThreeEdgePatch, and any
    /// count other than three or four returns null. A four-sided patch becomes a triangle when an
    /// edge is shorter than minEdgeLength or two neighbouring edges meet almost tangentially.
    /// Otherwise it is meshed as a structured four-sided grid. Edges are used as duplicated curves,
    /// so reversing them leaves the brep's own edges as they are.
    /// </summary>
    internal static Mesh MeshBrepPatch(Brep brep, double meshSize, double minEdgeLength)
    {
        if (brep.Edges.Count == 3)
        {
            return MeshThreeEdgePatch(brep, brep.Edges[0].DuplicateCurve(), brep.Edges[1].DuplicateCurve(), brep.Edges[2].DuplicateCurve(), meshSize);
        }
        if (brep.Edges.Count != 4)
        {
            return null;
        }

        Curve first = brep.Edges[0].DuplicateCurve();
        Curve second = brep.Edges[1].DuplicateCurve();
        Curve third = brep.Edges[2].DuplicateCurve();
        Curve fourth = brep.Edges[3].DuplicateCurve();
        double firstLength = first.GetLength();
        double secondLength = second.GetLength();
        double thirdLength = third.GetLength();
        double fourthLength = fourth.GetLength();
        // Corner-matching distance, as in the three-sided case.
        double tolerance = meshSize / 3.0;

        // A patch with a very short edge is meshed as a triangle
        if (firstLength < minEdgeLength)
            return MeshThreeEdgePatch(brep, second, third, fourth, meshSize);
        // Only the first short edge found, in edge order, is dropped; the other three are passed
        // in their brep order.
        if (secondLength < minEdgeLength)
            return MeshThreeEdgePatch(brep, first, third, fourth, meshSize);
        if (thirdLength < minEdgeLength)
            return MeshThreeEdgePatch(brep, first, second, fourth, meshSize);
        if (fourthLength < minEdgeLength)
            return MeshThreeEdgePatch(brep, first, second, third, meshSize);

        // Move the longest edge into first position
        if (firstLength > secondLength)
        {
            // These are swaps, not rotations, so afterwards the edges are no longer in loop order,
            // and the corner matching below restores head-to-tail order. Ties fall to later edges:
            // with four equal lengths every comparison fails, and first is swapped with fourth.
            if (firstLength > thirdLength)
            {
                if (!(firstLength > fourthLength))
                    (first, fourth) = (fourth, first);
            }
            else if (thirdLength > fourthLength)
                (first, third) = (third, first);
            else
                (first, fourth) = (fourth, first);
        }
        else if (secondLength > thirdLength)
        {
            if (secondLength > fourthLength)
                (first, second) = (second, first);
            else if (thirdLength > fourthLength)
                (first, third) = (third, first);
            else
                (first, fourth) = (fourth, first);
        }
        else if (thirdLength > fourthLength)
            (first, third) = (third, first);
        else
            (first, fourth) = (fourth, first);

        // corner0 and corner1 are the ends of the longest edge in its own direction; that edge is
        // never reversed.
        Point3d corner0 = first.PointAtStart;
        Point3d corner1 = first.PointAtEnd;

        // Ensure the second edge starts at the end of the first edge
        if (second.PointAtStart.DistanceTo(corner1) > tolerance)
        {
            if (second.PointAtEnd.DistanceTo(corner1) < tolerance)
            {
                second.Reverse();
            }
            else if (third.PointAtStart.DistanceTo(corner1) < tolerance)
            {
                (second, third) = (third, second);
            }
            else if (third.PointAtEnd.DistanceTo(corner1) < tolerance)
            {
                (second, third) = (third, second);
                second.Reverse();
            }
            else if (fourth.PointAtStart.DistanceTo(corner1) < tolerance)
            {
                (second, fourth) = (fourth, second);
            }
            else if (fourth.PointAtEnd.DistanceTo(corner1) < tolerance)
            {
                (second, fourth) = (fourth, second);
                second.Reverse();
            }
            else
            {
                return null;
            }
        }
        Point3d corner2 = second.PointAtEnd;

        // Ensure the third edge starts at the end of the second edge
        if (third.PointAtStart.DistanceTo(corner2) > tolerance)
        {
            if (third.PointAtEnd.DistanceTo(corner2) < tolerance)
            {
                third.Reverse();
            }
            else if (fourth.PointAtStart.DistanceTo(corner2) < tolerance)
            {
                (third, fourth) = (fourth, third);
            }
            else if (fourth.PointAtEnd.DistanceTo(corner2) < tolerance)
            {
                (third, fourth) = (fourth, third);
                third.Reverse();
            }
            else
            {
                return null;
            }
        }
        Point3d corner3 = third.PointAtEnd;

        // Ensure the fourth edge starts at the end of the third edge
        if (fourth.PointAtStart.DistanceTo(corner3) > fourth.PointAtEnd.DistanceTo(corner3))
        {
            fourth.Reverse();
        }

        // Edges meeting almost tangentially are joined and the patch is meshed as a triangle
        double maxKinkAngle = 0.3490658503988659;
        // Pairs are tested in the order first-second, second-third, third-fourth, fourth-first,
        // using the tangent at the end of one edge and the start of the next. Only the first pair
        // below maxKinkAngle is joined, and the first curve JoinCurves returns becomes one side of
        // the triangle.
        if (BasicOpenNurbs.calcAngleBetweenVectors(first.TangentAt(first.Domain.Max), second.TangentAt(second.Domain.Min)) < maxKinkAngle)
        {
            first = Curve.JoinCurves(new Curve[] { first, second })[0];
            return MeshThreeEdgePatch(brep, first, third, fourth, meshSize);
        }
        if (BasicOpenNurbs.calcAngleBetweenVectors(second.TangentAt(second.Domain.Max), third.TangentAt(third.Domain.Min)) < maxKinkAngle)
        {
            second = Curve.JoinCurves(new Curve[] { second, third })[0];
            return MeshThreeEdgePatch(brep, first, second, fourth, meshSize);
        }
        if (BasicOpenNurbs.calcAngleBetweenVectors(third.TangentAt(third.Domain.Max), fourth.TangentAt(fourth.Domain.Min)) < maxKinkAngle)
        {
            third = Curve.JoinCurves(new Curve[] { third, fourth })[0];
            return MeshThreeEdgePatch(brep, first, second, third, meshSize);
        }
        if (BasicOpenNurbs.calcAngleBetweenVectors(fourth.TangentAt(fourth.Domain.Max), first.TangentAt(first.Domain.Min)) < maxKinkAngle)
        {
            first = Curve.JoinCurves(new Curve[] { fourth, first })[0];
            return MeshThreeEdgePatch(brep, first, second, third, meshSize);
        }

        // Measured again because swaps have changed which curve each variable holds.
        firstLength = first.GetLength();
        secondLength = second.GetLength();
        thirdLength = third.GetLength();
        fourthLength = fourth.GetLength();
        // Vertices 0 to 3 are the corners in loop order.
        Mesh mesh = new Mesh();
        mesh.Vertices.Add(corner0);
        mesh.Vertices.Add(corner1);
        mesh.Vertices.Add(corner2);
        mesh.Vertices.Add(corner3);

        Point3d[] firstPoints = new Point3d[0];
        Point3d[] secondPoints = new Point3d[0];
        Point3d[] thirdPoints = new Point3d[0];
        Point3d[] fourthPoints = new Point3d[0];
        // Unlike the triangle case there is no minimum. An edge is divided only when floor(length
        // / meshSize) exceeds 1, otherwise its array stays empty with upper bound -1. Length 5
        // with meshSize 3 gives 1 and no points; length 9 gives 3 and two points.
        int count = (int)(firstLength / meshSize);
        if (count > 1)
            first.DivideByCount(count, false, out firstPoints);
        count = (int)(thirdLength / meshSize);
        if (count > 1)
            third.DivideByCount(count, false, out thirdPoints);
        count = (int)(secondLength / meshSize);
        if (count > 1)
            second.DivideByCount(count, false, out secondPoints);
        count = (int)(fourthLength / meshSize);
        if (count > 1)
            fourth.DivideByCount(count, false, out fourthPoints);

        int firstUpper = firstPoints.GetUpperBound(0);
        int secondUpper = secondPoints.GetUpperBound(0);
        int thirdUpper = thirdPoints.GetUpperBound(0);
        int fourthUpper = fourthPoints.GetUpperBound(0);
        var firstIndices = new List<int>(firstUpper + 1);
        var secondIndices = new List<int>(secondUpper + 1);
        var thirdIndices = new List<int>(thirdUpper + 1);
        var fourthIndices = new List<int>(fourthUpper + 1);
        // Division points are numbered from 4 in the order first, second, third, fourth, and
        // BuildRow continues this counter.
        int vertexIndex = 4;
        for (int index = 0; index <= firstUpper; index++)
        {
            mesh.Vertices.Add(firstPoints[index]);
            firstIndices.Add(vertexIndex++);
        }
        for (int index = 0; index <= secondUpper; index++)
        {
            mesh.Vertices.Add(secondPoints[index]);
            secondIndices.Add(vertexIndex++);
        }
        for (int index = 0; index <= thirdUpper; index++)
        {
            mesh.Vertices.Add(thirdPoints[index]);
            thirdIndices.Add(vertexIndex++);
        }
        for (int index = 0; index <= fourthUpper; index++)
        {
            mesh.Vertices.Add(fourthPoints[index]);
            fourthIndices.Add(vertexIndex++);
        }

        // These start as the straight distances across the fourth and second edges. They then act
        // as shrinking limits while division points near those edges are held back from the main
        // pairing.
        double startDistance = corner0.DistanceTo(corner3);
        double endDistance = corner1.DistanceTo(corner2);
        int thirdEnd = thirdUpper;
        int thirdStart = 0;
        int firstEnd = firstUpper;
        int firstStart = 0;
        double distance;

        // Leave out division points near the start corners that lie closer to the opposite corner
        if (thirdEnd >= 0)
        {
            // The third point next to corner3 is tested against corner0. If it lies nearer corner0
            // than the limit, it is held back (thirdEnd drops) and its distance becomes the new
            // limit, and this repeats while each next point is nearer still. With corner0 to
            // corner3 at 4 and that point 3 from corner0, it is held back, and the next one must
            // be under 3. Only when the first test fails are first points near corner0 tested
            // against corner3 in the same way, raising firstStart.
            distance = corner0.DistanceTo(thirdPoints[thirdEnd]);
            if (distance < startDistance)
            {
                startDistance = distance;
                thirdEnd--;
                if (thirdEnd > 0)
                {
                    distance = corner0.DistanceTo(thirdPoints[thirdEnd]);
                    while (distance < startDistance)
                    {
                        startDistance = distance;
                        thirdEnd--;
                        if (thirdEnd < 1)
                            break;
                        distance = corner0.DistanceTo(thirdPoints[thirdEnd]);
                    }
                }
            }
            else if (firstEnd > 0)
            {
                distance = corner3.DistanceTo(firstPoints[firstStart]);
                if (distance < startDistance)
                {
                    firstStart++;
                    startDistance = distance;
                    if (firstStart < firstEnd)
                    {
                        distance = corner3.DistanceTo(firstPoints[firstStart]);
                        while (distance < startDistance)
                        {
                            startDistance = distance;
                            firstStart++;
                            if (firstStart > firstUpper)
                                break;
                            distance = corner3.DistanceTo(firstPoints[firstStart]);
                        }
                    }
                }
            }
        }

        // Leave out division points near the end corners that lie closer to the opposite corner
        if (firstEnd >= 0)
        {
            // Mirror of the block above at the other side. The first point next to corner1 is
            // tested against corner2 and held back by lowering firstEnd. Failing that, third
            // points near corner2 are tested against corner1 and held back by raising thirdStart.
            distance = corner2.DistanceTo(firstPoints[firstEnd]);
            if (distance < endDistance)
            {
                firstEnd--;
                endDistance = distance;
                if (firstEnd > 0)
                {
                    distance = corner2.DistanceTo(firstPoints[firstEnd]);
                    while (distance < endDistance)
                    {
                        endDistance = distance;
                        firstEnd--;
                        if (firstEnd < 0)
                            break;
                        distance = corner2.DistanceTo(firstPoints[firstEnd]);
                    }
                }
            }
            else if (thirdEnd >= 0)
            {
                distance = corner1.DistanceTo(thirdPoints[thirdStart]);
                if (distance < endDistance)
                {
                    thirdStart++;
                    endDistance = distance;
                    if (thirdStart < thirdEnd)
                    {
                        distance = corner1.DistanceTo(thirdPoints[thirdStart]);
                        while (distance < endDistance)
                        {
                            endDistance = distance;
                            thirdStart++;
                            if (thirdStart > thirdUpper)
                                break;
                            distance = corner1.DistanceTo(thirdPoints[thirdStart]);
                        }
                    }
                }
            }
        }

        // Build rows of vertex indices, starting at the fourth edge
        var rows = new List<List<int>>();
        var row = new List<int>();
        // With nothing held back near corner0 and corner3, the first row is the fourth edge
        // itself. It is read from vertex 0 through the fourth points in reverse to vertex 3,
        // because that edge runs from corner3 to corner0.
        if (firstStart == 0 && thirdEnd == thirdUpper)
        {
            row.Add(0);
            var reversedFourth = new List<int>(fourthIndices.ToArray());
            reversedFourth.Reverse();
            row.AddRange(reversedFourth);
            row.Add(3);
            rows.Add(row);
        }
        else if (firstStart == 0)
        {
            // With exactly one third point held back, the fourth edge row stays as it is, and the
            // row added after this block joins that point to vertex 0.
            if (thirdUpper == thirdEnd + 1)
            {
                row.Add(0);
                var reversedFourth = new List<int>(fourthIndices.ToArray());
                reversedFourth.Reverse();
                row.AddRange(reversedFourth);
                row.Add(3);
                rows.Add(row);
            }
            else
            {
                // Fan the left-out third edge points towards the fourth edge
                int thirdIndex = Math.Min(thirdUpper, thirdEnd + 2);
                int fourthIndex = fourthUpper;
                while (thirdIndex <= thirdUpper && fourthIndex >= 0)
                {
                    rows.Insert(0, BuildRow(fourthIndices[fourthIndex], fourthPoints[fourthIndex], thirdPoints[thirdIndex], thirdIndices[thirdIndex]));
                    thirdIndex++;
                    fourthIndex--;
                }
                while (fourthIndex >= 0)
                {
                    rows.Insert(0, BuildRow(fourthIndices[fourthIndex], fourthPoints[fourthIndex], thirdPoints[thirdUpper], thirdIndices[thirdUpper]));
                    fourthIndex--;
                }
                while (thirdIndex <= thirdUpper)
                {
                    rows.Insert(0, BuildRow(fourthIndices[0], fourthPoints[0], thirdPoints[thirdIndex], thirdIndices[thirdIndex]));
                    thirdIndex++;
                }
                row = new List<int>();
                row.Add(3);
                rows.Insert(0, row);
            }
            // The held-back third point nearest the main pairing is joined to vertex 0, bridging
            // to the rows that follow.
            rows.Add(BuildRow(0, corner0, thirdPoints[thirdEnd + 1], thirdIndices[thirdEnd + 1]));
        }
        else
        {
            // Mirror case for first points held back near corner0: with one, the fourth edge row
            // stays. With more, they fan from firstStart - 2 down against fourth points from its
            // start, and the list opens on lone vertex 0.
            if (firstStart == 1)
            {
                row.Add(0);
                var reversedFourth = new List<int>(fourthIndices.ToArray());
                reversedFourth.Reverse();
                row.AddRange(reversedFourth);
                row.Add(3);
                rows.Add(row);
            }
            else
            {
                // Fan the left-out first edge points towards the fourth edge
                int firstIndex = Math.Max(firstStart - 2, 0);
                int fourthIndex = 0;
                while (firstIndex >= 0 && fourthIndex <= fourthUpper)
                {
                    rows.Insert(0, BuildRow(firstIndices[firstIndex], firstPoints[firstIndex], fourthPoints[fourthIndex], fourthIndices[fourthIndex]));
                    firstIndex--;
                    fourthIndex++;
                }
                while (firstIndex >= 0)
                {
                    rows.Insert(0, BuildRow(firstIndices[firstIndex], firstPoints[firstIndex], fourthPoints[fourthUpper], fourthIndices[fourthUpper]));
                    firstIndex--;
                }
                for (; fourthIndex <= fourthUpper; fourthIndex++)
                {
                    rows.Insert(0, BuildRow(firstIndices[0], firstPoints[0], fourthPoints[fourthIndex], fourthIndices[fourthIndex]));
                }
                row = new List<int>();
                row.Add(0);
                rows.Insert(0, row);
            }
            // The last held-back first point is joined to vertex 3 before the main pairing starts
            // at firstStart.
            rows.Add(BuildRow(firstIndices[firstStart - 1], firstPoints[firstStart - 1], corner3, 3));
        }

        // Connect the first edge with the third edge
        while (firstStart <= firstEnd && thirdEnd >= thirdStart)
        {
            rows.Add(BuildRow(firstIndices[firstStart], firstPoints[firstStart], thirdPoints[thirdEnd], thirdIndices[thirdEnd]));
            firstStart++;
            thirdEnd--;
        }
        if (thirdPoints.Length != 0)
        {
            for (; firstStart <= firstEnd; firstStart++)
            {
                rows.Add(BuildRow(firstIndices[firstStart], firstPoints[firstStart], thirdPoints[thirdStart], thirdIndices[thirdStart]));
            }
            for (; thirdEnd >= thirdStart; thirdEnd--)
            {
                rows.Add(BuildRow(firstIndices[firstEnd], firstPoints[firstEnd], thirdPoints[thirdEnd], thirdIndices[thirdEnd]));
            }
        }
        else
        {
            // Without third points, every remaining first point is joined directly to vertex 3.
            for (; firstStart <= firstEnd; firstStart++)
            {
                rows.Add(BuildRow(firstIndices[firstStart], firstPoints[firstStart], corner3, 3));
            }
        }

        // Close the rows at the second edge
        row = new List<int>();
        // With nothing held back near corner1 and corner2, the closing row is the second edge from
        // vertex 1 through its points to vertex 2.
        if (thirdStart == 0 && firstEnd == firstUpper)
        {
            row.Add(1);
            row.AddRange(secondIndices);
            row.Add(2);
            rows.Add(row);
        }
        else if (thirdStart == 0)
        {
            // First points were held back near corner1. The nearest one is joined to vertex 2, and
            // when it is the only one the second edge closes the rows. Otherwise the rest pair
            // with second points from its end backwards, and the list closes on lone vertex 1.
            rows.Add(BuildRow(firstIndices[firstEnd + 1], firstPoints[firstEnd + 1], corner2, 2));
            if (firstEnd + 1 == firstUpper)
            {
                row = new List<int>();
                row.Add(1);
                row.AddRange(secondIndices);
                row.Add(2);
                rows.Add(row);
            }
            else
            {
                int firstIndex = Math.Min(firstEnd + 2, firstUpper);
                int secondIndex = secondUpper;
                while (firstIndex <= firstUpper && secondIndex >= 0)
                {
                    rows.Add(BuildRow(firstIndices[firstIndex], firstPoints[firstIndex], secondPoints[secondIndex], secondIndices[secondIndex]));
                    firstIndex++;
                    secondIndex--;
                }
                while (firstIndex <= firstUpper)
                {
                    rows.Add(BuildRow(firstIndices[firstIndex], firstPoints[firstIndex], secondPoints[0], secondIndices[0]));
                    firstIndex++;
                }
                for (; secondIndex >= 0; secondIndex--)
                {
                    rows.Add(BuildRow(firstIndices[firstUpper], firstPoints[firstUpper], secondPoints[secondIndex], secondIndices[secondIndex]));
                }
                row = new List<int>();
                row.Add(1);
                rows.Add(row);
            }
        }
        else
        {
            // Third points were held back near corner2. The nearest one is joined to vertex 1, and
            // when it is the only one the second edge closes the rows. Otherwise the rest pair
            // with second points from its start, and the list closes on lone vertex 2.
            rows.Add(BuildRow(1, corner1, thirdPoints[thirdStart - 1], thirdIndices[thirdStart - 1]));
            if (thirdStart == 1)
            {
                row = new List<int>();
                row.Add(1);
                row.AddRange(secondIndices);
                row.Add(2);
                rows.Add(row);
            }
            else
            {
                int secondIndex = 0;
                int thirdIndex = Math.Max(thirdStart - 2, 0);
                while (secondIndex <= secondUpper && thirdIndex >= 0)
                {
                    rows.Add(BuildRow(secondIndices[secondIndex], secondPoints[secondIndex], thirdPoints[thirdIndex], thirdIndices[thirdIndex]));
                    secondIndex++;
                    thirdIndex--;
                }
                while (secondIndex <= secondUpper)
                {
                    rows.Add(BuildRow(secondIndices[secondIndex], secondPoints[secondIndex], thirdPoints[0], thirdIndices[0]));
                    secondIndex++;
                }
                for (; thirdIndex >= 0; thirdIndex--)
                {
                    rows.Add(BuildRow(secondIndices[secondUpper], secondPoints[secondUpper], thirdPoints[thirdIndex], thirdIndices[thirdIndex]));
                }
                row = new List<int>();
                row.Add(2);
                rows.Add(row);
            }
        }

        // Stitch neighbouring rows together with quads and triangles
        for (int rowIndex = 1; rowIndex < rows.Count; rowIndex++)
        {
            List<int> previous = rows[rowIndex - 1];
            List<int> next = rows[rowIndex];
            int i = 1;
            int j = 1;
            // Same stitching as the three-sided case, with two additions. When two rows start at
            // the same vertex, as fan rows do, the strip opens with a triangle there, and two rows
            // of two entries each are finished by it. The last face of a strip is a triangle
            // instead of a quad when both rows end at the same vertex.
            if (previous.Count - next.Count >= 2)
            {
                mesh.Faces.AddFace(previous[i - 1], previous[i], next[j - 1]);
                i++;
            }
            else if (next.Count - previous.Count >= 2)
            {
                mesh.Faces.AddFace(previous[i - 1], next[j - 1], next[j]);
                j++;
            }
            else if (previous[0] == next[0])
            {
                mesh.Faces.AddFace(previous[0], previous[i++], next[j++]);
                if (previous.Count == 2 && next.Count == 2)
                    continue;
            }
            // The quad loop stops one short of each row's end, so the final pair goes through the
            // shared-end check below.
            for (int lastPrevious = previous.Count - 1, lastNext = next.Count - 1; i < lastPrevious && j < lastNext; j++, i++)
            {
                mesh.Faces.AddFace(previous[i - 1], previous[i], next[j], next[j - 1]);
            }
            if (i < previous.Count && j < next.Count)
            {
                if (previous[i] == next[j])
                    mesh.Faces.AddFace(previous[i - 1], previous[i], next[j - 1]);
                else
                    mesh.Faces.AddFace(previous[i - 1], previous[i], next[j], next[j - 1]);
                i++;
                j++;
            }
            for (; i < previous.Count; i++)
            {
                mesh.Faces.AddFace(previous[i - 1], previous[i], next[j - 1]);
            }
            for (; j < next.Count; j++)
            {
                mesh.Faces.AddFace(previous[i - 1], next[j], next[j - 1]);
            }
        }

        return mesh;

        // Same local function as in MeshThreeEdgePatch: start index, interior points of the
        // straight line moved onto brep, end index, with new vertices numbered by the shared
        // counter.
        List<int> BuildRow(int startIndex, Point3d startPoint, Point3d endPoint, int endIndex)
        {
            var newRow = new List<int>();
            newRow.Add(startIndex);
            var rowLine = new LineCurve(startPoint, endPoint);
            int divisionCount = (int)(rowLine.GetLength() / meshSize);
            if (divisionCount > 1)
            {
                Point3d[] linePoints;
                rowLine.DivideByCount(divisionCount, false, out linePoints);
                for (int k = 0; k < linePoints.Length; k++)
                {
                    mesh.Vertices.Add(brep.ClosestPoint(linePoints[k]));
                    newRow.Add(vertexIndex++);
                }
            }
            newRow.Add(endIndex);
            return newRow;
        }
    }

    /// <summary>
    /// Rebuilds a brep from a mesh, trying in turn a loft between two boundary rings, merged
    /// coplanar regions, and one brep per mesh face joined together. The work is done on a
    /// duplicate, so BuildMeshEdgeGroups' changes don't reach the caller's mesh. Returns null when
    /// the final JoinBreps returns null.
    /// </summary>
    internal static Brep MeshToBrep(Mesh mesh, bool mergeCoplanarFaces, bool splitNonPlanarQuads, double tolerance, double angleTolerance)
    {
        Mesh duplicate = mesh.DuplicateMesh();
        Polyline[] nakedEdges = duplicate.GetNakedEdges();

        // A ring-shaped mesh between two planar boundaries is rebuilt as a loft
        if (nakedEdges != null && nakedEdges.Length == 2)
        {
            Polyline firstBoundary = nakedEdges[0];
            Polyline secondBoundary = nakedEdges[1];
            Plane firstPlane = Plane.Unset;
            Plane secondPlane = Plane.Unset;
            // Both boundaries must lie in planes within tolerance, and they are then projected
            // exactly onto those planes.
            if (new PolylineCurve(firstBoundary).TryGetPlane(out firstPlane, tolerance) && new PolylineCurve(secondBoundary).TryGetPlane(out secondPlane, tolerance))
            {
                firstBoundary.Transform(Transform.PlanarProjection(firstPlane));
                secondBoundary.Transform(Transform.PlanarProjection(secondPlane));
                // Both rings need more than 5 entries and equal counts, must be closed and planar,
                // and must together hold every mesh vertex. A closed polyline repeats its start,
                // so two rings of 8 vertices give 9 + 9 = 18 = 16 + 2. Any vertex off the
                // boundaries breaks the equality and skips the loft.
                if (firstBoundary.Count > 5 && firstBoundary.Count == secondBoundary.Count && firstBoundary.IsClosed && secondBoundary.IsClosed
                    && new PolylineCurve(firstBoundary).IsPlanar(tolerance) && new PolylineCurve(secondBoundary).IsPlanar(tolerance)
                    && firstBoundary.Count + secondBoundary.Count == mesh.Vertices.Count + 2)
                {
                    // Each ring becomes an arc when FitArcToPolyline gives a valid one, otherwise
                    // a curve from SplitPolylineByAngle.
                    Arc firstArc = CurveUtilities.FitArcToPolyline(firstBoundary, tolerance);
                    Arc secondArc = CurveUtilities.FitArcToPolyline(secondBoundary, tolerance);
                    Curve firstCurve = null;
                    Curve secondCurve = null;
                    if (firstArc.IsValid)
                        firstCurve = new ArcCurve(firstArc);
                    else
                        firstCurve = CurveUtilities.SplitPolylineByAngle(firstBoundary, angleTolerance);
                    if (secondArc.IsValid)
                        secondCurve = new ArcCurve(secondArc);
                    else
                        secondCurve = CurveUtilities.SplitPolylineByAngle(secondBoundary, angleTolerance);
                    // The mesh's IsClosed flag is passed as the loft's closed option. Anything but
                    // exactly one resulting brep falls through to the next approach.
                    Brep[] lofts = Brep.CreateFromLoft(new List<Curve> { firstCurve, secondCurve }, Point3d.Unset, Point3d.Unset, LoftType.Tight, mesh.IsClosed);
                    if (lofts != null && lofts.Length == 1)
                        return lofts[0];
                }
            }
        }

        // Merge coplanar faces into planar breps
        if (mergeCoplanarFaces)
        {
            // Non-planar quads are split, and tolerance serves as both the minimum length and the
            // planarity limit.
            List<List<Polyline>> edgeGroups = BuildMeshEdgeGroups(duplicate, true, tolerance, tolerance);
            if (edgeGroups != null)
            {
                var planarBreps = new List<Brep>();
                foreach (List<Polyline> group in edgeGroups)
                {
                    // Each group holds an outer loop and its holes. Groups for which
                    // CreatePlanarBreps returns null are skipped without error.
                    Brep[] planar = Brep.CreatePlanarBreps(group.ConvertAll(polyline => new PolylineCurve(polyline)));
                    if (planar != null)
                        planarBreps.AddRange(planar);
                }
                Brep[] joined = Brep.JoinBreps(planarBreps, tolerance);
                if (joined != null && joined.Length != 0)
                {
                    // Several joined pieces are merged into one brep. A null result falls through
                    // to the face-by-face path.
                    Brep result = joined.Length == 1 ? joined[0] : Brep.MergeBreps(joined, tolerance);
                    if (result != null)
                        return result;
                }
            }
        }

        // Build a brep from each mesh face
        var faceBreps = new List<Brep>();
        for (int faceIndex = 0; faceIndex < duplicate.Faces.Count; faceIndex++)
        {
            MeshFace face = duplicate.Faces[faceIndex];
            Point3f pointA = duplicate.Vertices[face.A];
            Point3f pointB = duplicate.Vertices[face.B];
            Point3f pointC = duplicate.Vertices[face.C];
            if (face.IsTriangle)
            {
                // Each triangle becomes its own three-corner brep.
                faceBreps.Add(Brep.CreateFromCornerPoints(pointA, pointB, pointC, tolerance));
            }
            else
            {
                Point3f pointD = duplicate.Vertices[face.D];
                // With splitNonPlanarQuads, a quad whose D lies farther than tolerance from the
                // plane through A, B, C becomes triangles ABC and CDA. A quad with an invalid
                // plane, as with collinear A, B, C, or with a failed remap is kept as a
                // four-corner brep.
                if (splitNonPlanarQuads)
                {
                    Point3d remapped = Point3d.Origin;
                    Plane facePlane = new Plane(pointA, pointB, pointC);
                    if (facePlane.IsValid && facePlane.RemapToPlaneSpace(new Point3d(pointD.X, pointD.Y, pointD.Z), out remapped) && Math.Abs(remapped.Z) > tolerance)
                    {
                        faceBreps.Add(Brep.CreateFromCornerPoints(pointA, pointB, pointC, tolerance));
                        faceBreps.Add(Brep.CreateFromCornerPoints(pointC, pointD, pointA, tolerance));
                    }
                    else
                    {
                        faceBreps.Add(Brep.CreateFromCornerPoints(pointA, pointB, pointC, pointD, tolerance));
                    }
                }
                else
                {
                    faceBreps.Add(Brep.CreateFromCornerPoints(pointA, pointB, pointC, pointD, tolerance));
                }
            }
        }
        // One joined piece is returned as it is, and several are merged into a single brep.
        Brep[] joinedFaces = Brep.JoinBreps(faceBreps, tolerance);
        if (joinedFaces == null)
            return null;
        if (joinedFaces.Length != 1)
            return Brep.MergeBreps(joinedFaces, tolerance);
        return joinedFaces[0];
    }

    /// <summary>
    /// Groups mesh faces into coplanar regions and returns each region's boundary polylines, outer
    /// loop first. Returns null when any edge would be shared by more than two faces, or when
    /// CollapseFaceEdges merges nothing or can't form loops. The mesh passed in is changed when
    /// non-planar quads are split.
    /// </summary>
    internal static List<List<Polyline>> BuildMeshEdgeGroups(Mesh mesh, bool splitNonPlanarQuads, double minLength, double planarTolerance)
    {
        var facePlanes = new List<Plane>(mesh.Faces.Count);
        var faceVertices = new List<List<int>>();
        var faceEdges = new List<HashSet<int>>();
        List<Point3d> vertices = mesh.Vertices.ToPoint3dArray().ToList();
        // Edges are looked up by EdgeKey.Key, which is the same from either direction. edgeKeys
        // holds each key at its edge index, which is also EdgeRecord.Index.
        var edgeRecords = new Dictionary<string, EdgeRecord>();
        var edgeKeys = new List<EdgeKey>();
        var splitTriangles = new List<Tuple<int, int, int>>();

        // Collect the face planes, splitting non-planar quads if requested
        for (int faceIndex = 0; faceIndex < mesh.Faces.Count; faceIndex++)
        {
            MeshFace face = mesh.Faces[faceIndex];
            Plane plane = new Plane(mesh.Vertices[face.A], mesh.Vertices[face.B], mesh.Vertices[face.C]);
            if (face.IsQuad)
            {
                Point3d fourthCorner = mesh.Vertices[face.D];
                Point3d remapped = Point3d.Unset;
                // A quad is non-planar when D lies farther than planarTolerance from the plane
                // through A, B, C.
                if (plane.RemapToPlaneSpace(fourthCorner, out remapped) && Math.Abs(remapped.Z) > planarTolerance)
                {
                    if (splitNonPlanarQuads)
                    {
                        // The quad is cut in place to ABC, and triangle CDA is queued. Queued
                        // triangles are added after the loop, so they take the next face indices
                        // in queue order, matching the order their planes are appended to
                        // facePlanes.
                        mesh.Faces.SetFace(faceIndex, face.A, face.B, face.C);
                        splitTriangles.Add(new Tuple<int, int, int>(face.C, face.D, face.A));
                    }
                    else
                    {
                        // An unset plane marks the quad as non-planar, so CollapseFaceEdges never
                        // merges across it.
                        plane = Plane.Unset;
                    }
                }
            }
            facePlanes.Add(plane);
        }
        foreach (Tuple<int, int, int> triangle in splitTriangles)
        {
            mesh.Faces.AddFace(new MeshFace(triangle.Item1, triangle.Item2, triangle.Item3));
            facePlanes.Add(new Plane(mesh.Vertices[triangle.Item1], mesh.Vertices[triangle.Item2], mesh.Vertices[triangle.Item3]));
        }

        // Register the edges of every face
        for (int faceIndex = 0; faceIndex < mesh.Faces.Count; faceIndex++)
        {
            MeshFace face = mesh.Faces[faceIndex];
            // cornerIndices keeps the face's corners in order; quad edges C-D and A-D are
            // registered too, and the key ignores direction.
            var cornerIndices = new List<int> { face.A, face.B, face.C };
            var edgesOfThisFace = new HashSet<int>();
            if (!RegisterEdge(face.A, face.B, faceIndex, edgesOfThisFace) || !RegisterEdge(face.B, face.C, faceIndex, edgesOfThisFace))
                return null;
            if (face.IsTriangle)
            {
                if (!RegisterEdge(face.C, face.A, faceIndex, edgesOfThisFace))
                    return null;
            }
            else
            {
                if (!RegisterEdge(face.C, face.D, faceIndex, edgesOfThisFace) || !RegisterEdge(face.A, face.D, faceIndex, edgesOfThisFace))
                    return null;
                cornerIndices.Add(face.D);
            }
            faceEdges.Add(edgesOfThisFace);
            faceVertices.Add(cornerIndices);
        }
        // excluded is empty here, so nothing is left out. The bounding box and minLength set up
        // the vertex-welding octree.
        return CollapseFaceEdges(edgeRecords, vertices, edgeKeys, faceVertices, faceEdges, facePlanes, new HashSet<int>(), mesh.GetBoundingBox(false), minLength, planarTolerance);

        // An edge shared by more than two faces makes the mesh unusable
        bool RegisterEdge(int edgeStart, int edgeEnd, int owningFace, HashSet<int> edgesOfFace)
        {
            // An edge already seen gains this face, unless it already has two faces, which makes
            // the whole call fail.
            EdgeKey edgeKey = new EdgeKey(edgeStart, edgeEnd);
            EdgeRecord existing;
            // existing is a copy of the struct, but FaceIndices refers to the same list stored in
            // the dictionary, so the Add below is seen through edgeRecords.
            if (edgeRecords.TryGetValue(edgeKey.Key, out existing))
            {
                if (existing.FaceIndices.Count > 1)
                    return false;
                existing.FaceIndices.Add(owningFace);
                edgesOfFace.Add(existing.Index);
            }
            else
            {
                // A new edge takes index edgeKeys.Count before its key is appended, keeping
                // edgeKeys[index] in step with the record.
                edgeRecords.Add(edgeKey.Key, new EdgeRecord(vertices[edgeStart].DistanceTo(vertices[edgeEnd]), edgeKeys.Count, owningFace));
                edgesOfFace.Add(edgeKeys.Count);
                edgeKeys.Add(edgeKey);
            }
            return true;
        }
    }

    /// <summary>
    /// Quad-remeshes the mesh, first computing normals on the input mesh itself when it has none.
    /// Returns the result only when it has fewer faces than the input, otherwise null, including
    /// when QuadRemesh returns null.
    /// </summary>
    internal static Mesh QuadRemeshMesh(Mesh mesh, QuadRemeshParameters parameters)
    {
        if (mesh.Normals.Count == 0)
            mesh.Normals.ComputeNormals();
        Mesh remeshed = mesh.QuadRemesh(parameters);
        if (remeshed != null && remeshed.Faces.Count < mesh.Faces.Count)
            return remeshed;
        return null;
    }

    /// <summary>
    /// Merges coplanar neighbouring faces, then welds vertices and turns each merged region's
    /// outline into polyline loops. faceGroups maps each face to the representative face of its
    /// group, starting as itself. Visited edges merge two groups when the other group's corners lie
    /// in the target's plane, and the target takes over the other's edges. Returns null when no
    /// merge happened or a region's edges can't be joined into polylines.
    /// </summary>
    internal static List<List<Polyline>> CollapseFaceEdges(Dictionary<string, EdgeRecord> edgeRecords, List<Point3d> vertices, List<EdgeKey> edgeKeys, List<List<int>> faceVertices, List<HashSet<int>> faceEdges, List<Plane> facePlanes, HashSet<int> excluded, BoundingBox bounds, double minLength, double planarTolerance)
    {
        bool merged = false;
        var faceGroups = new List<int>(facePlanes.Count);
        for (int faceIndex = 0; faceIndex < facePlanes.Count; faceIndex++)
        {
            faceGroups.Add(faceIndex);
        }

        // Visit the edges from the longest to the shortest
        List<Tuple<int, List<int>>> edgesByLength = edgeRecords.ToList().OrderByDescending(pair => pair.Value.Length).ToList()
            .ConvertAll(pair => new Tuple<int, List<int>>(pair.Value.Index, pair.Value.FaceIndices));
        for (int edgeOrder = 0; edgeOrder < edgesByLength.Count; edgeOrder++)
        {
            Tuple<int, List<int>> edge = edgesByLength[edgeOrder];
            int edgeIndex = edge.Item1;
            EdgeKey edgeKey = edgeKeys[edgeIndex];
            int start = edgeKey.StartVertex;
            int end = edgeKey.EndVertex;
            // Edges touching an excluded vertex are skipped.
            if (excluded.Contains(start) || excluded.Contains(end))
                continue;
            List<int> faces = edge.Item2;
            // Only edges shared by exactly two faces can join faces; boundary edges stay as
            // outline.
            if (faces.Count != 2)
                continue;
            // A face index beyond the face list ends the whole call with null.
            if (faces[0] >= faceGroups.Count || faces[1] >= faceGroups.Count)
                return null;
            int target = faceGroups[faces[0]];
            int other = faceGroups[faces[1]];
            // Both faces already belong to one group, so the edge lies inside the region and is
            // dropped from its edge set.
            if (target == other)
            {
                faceEdges[target].Remove(edgeIndex);
                continue;
            }
            // Only the representatives' planes and original corner lists are used. Corners of
            // faces absorbed later are not checked against further merges.
            Plane plane = facePlanes[target];
            if (!plane.IsValid || !facePlanes[other].IsValid)
                continue;

            List<int> targetVertices = faceVertices[target];
            List<int> otherVertices = faceVertices[other];
            bool coplanar = true;
            // The edge's own endpoints are skipped; every other corner of the other face must lie
            // within planarTolerance of the target plane.
            foreach (int vertexIndex in otherVertices)
            {
                if (vertexIndex != start && vertexIndex != end)
                {
                    Point3d remapped = Point3d.Unset;
                    if (!plane.RemapToPlaneSpace(vertices[vertexIndex], out remapped) || Math.Abs(remapped.Z) > planarTolerance)
                    {
                        coplanar = false;
                        break;
                    }
                }
            }
            // For two triangles the test is retried the other way round, checking the target's
            // free corner against the other's plane. The roles are swapped so that, if it passes,
            // the group is kept under the other representative.
            if (!coplanar && targetVertices.Count == 3 && otherVertices.Count == 3)
            {
                // Try the check the other way round for two triangles
                coplanar = true;
                plane = facePlanes[other];
                int swap = target;
                target = other;
                other = swap;
                foreach (int vertexIndex in targetVertices)
                {
                    if (vertexIndex != start && vertexIndex != end)
                    {
                        Point3d remapped = Point3d.Unset;
                        if (!plane.RemapToPlaneSpace(vertices[vertexIndex], out remapped) || Math.Abs(remapped.Z) > planarTolerance)
                        {
                            coplanar = false;
                            break;
                        }
                    }
                }
            }
            if (coplanar)
            {
                merged = true;
                HashSet<int> targetEdges = faceEdges[target];
                HashSet<int> otherEdges = faceEdges[other];
                targetEdges.Remove(edgeIndex);
                faceEdges[other].Remove(edgeIndex);
                // Edge sets are combined as a symmetric difference, so edges the two faces share
                // cancel. Target {1, 2, 9} and other {9, 4, 5}, sharing edge 9, end as {1, 2, 4,
                // 5}.
                foreach (int otherEdge in otherEdges)
                {
                    if (targetEdges.Contains(otherEdge))
                        targetEdges.Remove(otherEdge);
                    else
                        targetEdges.Add(otherEdge);
                }
                // Every face labelled other is relabelled to target, and other's edge and corner
                // lists become null to mark it absorbed.
                faceEdges[other] = null;
                for (int faceIndex = 0; faceIndex < faceGroups.Count; faceIndex++)
                {
                    if (faceGroups[faceIndex] == other)
                        faceGroups[faceIndex] = target;
                }
                faceVertices[other] = null;
            }
        }
        // No merge at all gives null, which callers treat as a failed grouping.
        if (!merged)
            return null;

        // Merge coincident vertices
        NodeOctree octree = new NodeOctree(minLength, bounds);
        for (int vertexIndex = 0; vertexIndex < vertices.Count; vertexIndex++)
        {
            Point3d point = vertices[vertexIndex];
            TreeNode<int, PointLocation> node = octree.FindPoint(point);
            if (node == null)
                octree.AddPoint(vertexIndex, point);
            else
                vertices[vertexIndex] = node.vertex.Location;
        }

        // Turn the remaining edges of every merged face into boundary polylines
        var result = new List<List<Polyline>>();
        for (int faceIndex = 0; faceIndex < faceVertices.Count; faceIndex++)
        {
            // Absorbed faces, with null edge sets, and excluded indices are skipped, so each
            // remaining entry is one region.
            if (faceEdges[faceIndex] == null || excluded.Contains(faceIndex))
                continue;
            var lines = new List<Line>();
            foreach (int edgeIndex in faceEdges[faceIndex])
            {
                EdgeKey edgeKey = edgeKeys[edgeIndex];
                Line line = new Line(vertices[edgeKey.StartVertex], vertices[edgeKey.EndVertex]);
                // Edges no longer than half of minLength are left out; with minLength 0.01
                // anything up to 0.005 is dropped.
                if (line.Length > minLength / 2.0)
                    lines.Add(line);
            }
            List<Polyline> polylines = CurveUtilities.JoinLinesToPolylines(lines, minLength);
            // A single joined polyline forms a group by itself unless its bounding-box diagonal is
            // under minLength. Otherwise the lines go through JoinCurves, where an empty join or
            // any non-polyline result returns null for the whole call.
            if (polylines != null && polylines.Count == 1)
            {
                Polyline boundary = polylines[0];
                if (!(boundary.BoundingBox.Diagonal.Length < minLength))
                    result.Add(new List<Polyline> { boundary });
            }
            else
            {
                Curve[] joined = Curve.JoinCurves(lines.ConvertAll(line => new LineCurve(line)));
                if (joined == null || joined.Length == 0)
                    return null;
                var loops = new List<Polyline>();
                foreach (Curve curve in joined)
                {
                    Polyline polyline = new Polyline();
                    if (!curve.TryGetPolyline(out polyline))
                        return null;
                    // Kept loops need more than 3 points and a bounding-box diagonal above
                    // minLength, and they are sorted largest first.
                    if (polyline.Count > 3 && polyline.BoundingBox.Diagonal.Length > minLength)
                        loops.Add(polyline);
                }
                loops = loops.OrderByDescending(loop => loop.BoundingBox.Diagonal.Length).ToList();
                // Each loop, largest first, starts a group as its outer boundary. Smaller loops
                // whose first point lies inside it join that group and are removed, so they are
                // not also used as outers. A loop inside no larger loop forms its own group.
                for (int outerIndex = 0; outerIndex < loops.Count; outerIndex++)
                {
                    Polyline outer = loops[outerIndex];
                    var group = new List<Polyline> { outer };
                    for (int innerIndex = loops.Count - 1; innerIndex > outerIndex; innerIndex--)
                    {
                        Polyline inner = loops[innerIndex];
                        if (CurveUtilities.IsPointInPlanarPolygon(outer, inner[0], minLength))
                        {
                            group.Add(inner);
                            loops.RemoveAt(innerIndex);
                        }
                    }
                    result.Add(group);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Splits the outline at turns of more than 25 degrees and finds the corners of each hole the
    /// same way. For every hole corner it returns two lines, from the nearest and second-nearest
    /// candidates to the corner. Candidates are the closest vertex of each outline piece and the
    /// closest corner of each other hole.
    /// </summary>
    internal static List<LineCurve> BuildCornerLines(Polyline outline, List<Polyline> holes, Brep brep)
    {
        double angleLimit = RhinoMath.ToRadians(25.0);
        var segments = new List<Polyline>();
        // For a closed outline last counts the distinct points, since the final entry repeats the
        // first.
        int last = outline.Count;
        if (outline.IsClosed)
            last = outline.Count - 1;

        // Split the outline at its corners
        Vector3d previous = outline[0] - outline[last - 1];
        Polyline segment = new Polyline();
        for (int index = 1; index <= last; index++)
        {
            // index % last wraps to 0 on the final step, so the closing segment's turn is tested
            // too.
            Vector3d direction = outline[index % last] - outline[index - 1];
            if (BasicOpenNurbs.calcAngleBetweenVectors(direction, previous) > angleLimit && segment.Count > 0)
            {
                // A corner point ends one piece and starts the next. A closed square with 5
                // entries gives pieces [p0,p1], [p1,p2], [p2,p3], [p3,p0].
                segment.Add(outline[index - 1]);
                segments.Add(segment);
                segment = new Polyline();
            }
            segment.Add(outline[index - 1]);
            previous = direction;
        }
        segment.Add(outline[0]);
        segments.Add(segment);

        var lines = new List<LineCurve>(outline.Count);

        // Collect the corners of every hole
        var holeCorners = new List<Polyline>(holes.Count);
        for (int holeIndex = 0; holeIndex < holes.Count; holeIndex++)
        {
            var corners = new Polyline();
            Polyline hole = holes[holeIndex];
            // For a closed hole lastIndex is its last distinct point. The turn at hole[0], at each
            // inner point and at hole[lastIndex] is each tested once, and a hole needs at least
            // two entries.
            int lastIndex = hole.Count - 2;
            if (!hole.IsClosed)
                lastIndex = hole.Count - 1;
            previous = hole[0] - hole[lastIndex];
            Vector3d direction = hole[1] - hole[0];
            if (BasicOpenNurbs.calcAngleBetweenVectors(direction, previous) > angleLimit)
                corners.Add(hole[0]);
            previous = direction;
            for (int index = 2; index <= lastIndex; index++)
            {
                direction = hole[index] - hole[index - 1];
                if (BasicOpenNurbs.calcAngleBetweenVectors(direction, previous) > angleLimit)
                    corners.Add(hole[index - 1]);
                previous = direction;
            }
            if (BasicOpenNurbs.calcAngleBetweenVectors(hole[0] - hole[lastIndex], previous) > angleLimit)
                corners.Add(hole[lastIndex]);
            holeCorners.Add(corners);
        }

        // Connect each hole corner with the two nearest points on the outline or the other holes
        for (int holeIndex = 0; holeIndex < holeCorners.Count; holeIndex++)
        {
            Polyline corners = holeCorners[holeIndex];
            for (int cornerIndex = 0; cornerIndex < corners.Count; cornerIndex++)
            {
                Point3d corner = corners[cornerIndex];
                int closest = segments[0].ClosestIndex(corner);
                Point3d nearest = segments[0][closest];
                // secondNearest starts equal to nearest, so with a single candidate both lines are
                // the same.
                Point3d secondNearest = nearest;
                double nearestDistance = nearest.DistanceTo(corner);
                double secondDistance = nearestDistance;
                for (int segmentIndex = 1; segmentIndex < segments.Count; segmentIndex++)
                {
                    closest = segments[segmentIndex].ClosestIndex(corner);
                    Point3d candidate = segments[segmentIndex][closest];
                    double distance = candidate.DistanceTo(corner);
                    if (distance < nearestDistance)
                    {
                        secondDistance = nearestDistance;
                        secondNearest = nearest;
                        nearestDistance = distance;
                        nearest = candidate;
                    }
                    else if (distance < secondDistance)
                    {
                        secondDistance = distance;
                        secondNearest = candidate;
                    }
                }
                for (int otherIndex = 0; otherIndex < holeCorners.Count; otherIndex++)
                {
                    if (otherIndex == holeIndex)
                        continue;
                    closest = holeCorners[otherIndex].ClosestIndex(corner);
                    Point3d candidate = holeCorners[otherIndex][closest];
                    double distance = candidate.DistanceTo(corner);
                    if (distance < nearestDistance)
                    {
                        secondDistance = nearestDistance;
                        secondNearest = nearest;
                        nearestDistance = distance;
                        nearest = candidate;
                    }
                    else if (distance < secondDistance)
                    {
                        secondDistance = distance;
                        secondNearest = candidate;
                    }
                }
                // Each line runs from its candidate point to the hole corner.
                lines.Add(new LineCurve(nearest, corner));
                lines.Add(new LineCurve(secondNearest, corner));
            }
        }
        return lines;
    }

    /// <summary>
    /// Tolerance is set by the constructor. MinTolerance is the floor for the polyline-fitting
    /// deviation and the maximum distance from the brep for kept tessellation faces.
    /// ConvertToQuads, AngleTolerance and QuadThreshold drive the triangle-to-quad conversion.
    /// </summary>
    internal class MeshSettings
    {
        internal bool RelaxTessellation;
        internal bool ConvertToQuads = true;
        internal double MinTolerance = 1e-05;
        internal double AngleTolerance = RhinoMath.DefaultAngleTolerance;
        internal double QuadThreshold = 0.6;
        internal double Tolerance = 1e-05;

        public MeshSettings(double tolerance)
        {
            Tolerance = tolerance;
        }
    }

    /// <summary>
    /// Length and the faces sharing an edge, with Index pointing into edgeKeys. RegisterEdge keeps
    /// FaceIndices to at most two entries, and struct copies share the same list.
    /// </summary>
    internal struct EdgeRecord
    {
        internal double Length;
        internal int Index;
        internal List<int> FaceIndices;

        internal EdgeRecord(double length, int index, int faceIndex)
        {
            Length = length;
            Index = index;
            FaceIndices = new List<int> { faceIndex };
        }
    }

    internal struct EdgeKey
    {
        internal string Key;
        internal int StartVertex;
        internal int EndVertex;

        internal EdgeKey(int startVertex, int endVertex)
        {
            StartVertex = startVertex;
            EndVertex = endVertex;
            // The smaller vertex index goes first, with a separator from StringTable between, so
            // (7, 2) and (2, 7) give the same key. StartVertex and EndVertex keep the order given.
            Key = StartVertex < EndVertex
                ? string.Concat(StartVertex.ToString(), StringTable.hdl(10055), EndVertex.ToString())
                : string.Concat(EndVertex.ToString(), StringTable.hdl(10055), StartVertex.ToString());
        }
    }
}
