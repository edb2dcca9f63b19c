using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;

using ZenviNia;
using ZenviNia.Geometry;

static class PointCloudTools
{
    /// <summary>
    /// Builds one record per point in points, formatted as "name; " or "name; nearest name;
    /// distance; ". An empty others makes FindClosestIndex return -1, and the
    /// otherLocations[closest] lookup then throws.
    /// </summary>
    internal static string DescribeNearbyObjects(RhinoDoc doc, PointObjectList points, PointObjectList others, double maxDistance)
    {
        List<Point3d> otherLocations = others.GetPointLocations();
        string result = "";
        for (int g = 0; g < points.Count; g++)
        {
            Point3d location = points[g].PointGeometry.Location;

            // This loop body runs exactly once for each point in points.
            for (int i = 0; i < 1; i++)
            {
                RhinoObject obj = doc.Objects.Find(points[g].Id);
                result += obj.Attributes.Name;

                // Only the single closest point in others is tested. If points and others hold the
                // same objects, a point finds itself at distance 0 and gets reported whenever
                // maxDistance is positive.
                int closest = others.FindClosestIndex(location);
                Vector3d offset = otherLocations[closest] - location;
                // The comparison is strict, so a point exactly maxDistance away is not reported.
                if (offset.Length < maxDistance)
                {
                    result += "; " + doc.Objects.Find(others[closest].Id).Attributes.Name + "; " + offset.Length.ToString();
                }
                result += "; ";
            }
        }
        return result;
    }

    /// <summary>
    /// Sort the list of points and remove any duplicates.
    /// </summary>
    /// <returns>A sorted and culled list of points.</returns>
    internal static List<Point3d> CullPoints(List<Point3d> points, double tolerance)
    {
        // The result is a new list, so the caller's list is left untouched.
        return new List<Point3d>(Point3d.SortAndCullPointList(points, tolerance));
    }

    /// <summary>
    /// Points are indexed by their position in points, and depths receives the index output from
    /// GetBoxes. When plane is valid, the work is done in its local frame and the boxes are mapped
    /// back to world afterwards.
    /// </summary>
    internal static List<Box> BuildOctreeBoxes(List<Point3d> points, int maxDivDepth, Plane plane, Point3d farCorner, bool includeLeaveType, double tolerance, ref List<int> depths)
    {
        List<Point3d> localPoints = new List<Point3d>(points.Count);
        // The octree minimum stays at the local origin when a valid farCorner is given; otherwise
        // it is taken from the bounding box of the points.
        Point3d min = new Point3d(0, 0, 0);
        Point3d max = farCorner;

        if (plane.IsValid)
        {
            Transform toLocal = Transform.ChangeBasis(Plane.WorldXY, plane);
            for (int j = 0; j < points.Count; j++)
            {
                Point3d point = points[j];
                point.Transform(toLocal);
                localPoints.Add(point);
            }
            // A valid farCorner is treated as a world point, so it must be moved into the plane
            // frame like the points.
            if (max.IsValid)
            {
                max.Transform(toLocal);
            }
            else
            {
                BoundingBox bounds = new BoundingBox(localPoints);
                min = bounds.Min;
                max = bounds.Max;
            }
        }
        else
        {
            // No plane was given, so localPoints shares the storage of points and no copy is made.
            localPoints = points;
            if (!max.IsValid)
            {
                BoundingBox bounds = new BoundingBox(localPoints);
                min = bounds.Min;
                max = bounds.Max;
            }
        }

        NodeOctree octree = new NodeOctree(tolerance, maxDivDepth, min, max);
        for (int j = 0; j < localPoints.Count; j++)
            octree.AddPoint(j, localPoints[j]);

        List<Box> boxes = octree.GetBoxes(ref depths, includeLeaveType);
        if (plane.IsValid)
        {
            // This is the inverse of toLocal, mapping local boxes back into world space.
            Transform toWorld = Transform.ChangeBasis(plane, Plane.WorldXY);
            for (int j = 0; j < boxes.Count; j++)
            {
                Box box = boxes[j];
                box.Transform(toWorld);
                boxes[j] = box;
            }
        }
        return boxes;
    }

    /// <summary>
    /// Rhino command to scale selected points from a base point.
    /// Inputs
    ///    1) Multiple Points
    ///    2) Base Point
    ///    3) Scale Factor Point
    ///    4) Scaled Point
    /// Outputs
    ///    Scaled Points
    /// </summary>
    /// <param name="doc">Document in which the command was run.</param>
    /// <returns>A Rhino command result code.</returns>
    internal static Result ScalePointsAlongLine(RhinoDoc doc)
    {
        GetObject getObjects = new GetObject();
        getObjects.GeometryFilter = ObjectType.Point;
        getObjects.SetCommandPrompt("Select Points");
        getObjects.GetMultiple(1, 0);
        if (getObjects.CommandResult() != Result.Success)
        {
            return getObjects.CommandResult();
        }
        GetPoint getPoint = new GetPoint();
        getPoint.SetCommandPrompt("Select Base Point");
        if (getPoint.Get() != GetResult.Point)
        {
            return Result.Failure;
        }
        Point3d basePoint = getPoint.Point();
        getPoint.SetBasePoint(basePoint, true);
        getPoint.DrawLineFromPoint(basePoint, false);
        getPoint.SetCommandPrompt("Select Scale Factor Point");
        if (getPoint.Get() != GetResult.Point)
        {
            return Result.Failure;
        }
        Point3d factorPoint = getPoint.Point();
        getPoint.SetCommandPrompt("Select Scaled Point");
        if (getPoint.Get() != GetResult.Point)
        {
            return Result.Failure;
        }
        Point3d scaledPoint = getPoint.Point();
        Vector3d direction = scaledPoint - basePoint;
        double factorDistance = factorPoint.DistanceTo(basePoint);
        // This is the scale ratio. For example, if the scale factor point is 2 from the base and
        // the scaled point is 6 from the base, then ratio = 3. If the scale factor point coincides
        // with the base point, factorDistance is 0 and ratio becomes infinite.
        double ratio = scaledPoint.DistanceTo(basePoint) / factorDistance;
        // Only the direction is kept. Every selected point is placed on the ray from the base
        // toward the scaled point, so its original direction from the base is discarded.
        direction.Unitize();
        for (int j = 0; j < getObjects.ObjectCount; j++)
        {
            Point3d location = getObjects.Object(j).Point().Location;
            double distance = location.DistanceTo(basePoint);
            // A point 4 from the base with ratio = 3 ends up 12 along the ray.
            Point3d target = basePoint + direction * (distance * ratio);
            doc.Objects.Transform(getObjects.Object(j).ObjectId, Transform.Translation(target - location), true);
        }
        return Result.Success;
    }

    internal static List<Point3d> SamplePointsOnBrep(Brep brep, double spacing)
    {
        double area = AreaMassProperties.Compute(brep).Area;
        int edgeCount = brep.Edges.Count;
        // The sample count is 1.3 times the area divided by spacing squared. For example, an area
        // of 100 with spacing = 2 gives (100/4)*1.3 = 32 points.
        int sampleCount = (int)((area / spacing / spacing) * 1.3);
        List<Point3d> samples = new List<Point3d>();
        if (sampleCount < 1)
        {
            valleBex.printMessage("Not enough points computed because outer surface too small");
            return samples;
        }

        // Samples closer than spacing/6 to any edge are rejected. For spacing = 2 that is about
        // 0.33.
        double edgeClearance = spacing / 6;
        BoundingBox box = brep.GetBoundingBox(true);
        if (!box.IsValid)
        {
            return null;
        }
        Vector3d padding = box.Max - box.Min;
        // Every axis is padded by 10% of the box diagonal rather than its own extent, which keeps
        // thin boxes from collapsing.
        padding.X = 0.1 * padding.Length;
        padding.Y = padding.X;
        padding.Z = padding.Y;

        box.Union(box.Min - padding);
        box.Union(box.Max + padding);
        double sizeX = box.Max.X - box.Min.X;
        double sizeY = box.Max.Y - box.Min.Y;
        double sizeZ = box.Max.Z - box.Min.Z;

        Random random = new Random();
        int accepted = 0, attempts = 0;
        // The loop stops once sampleCount samples are accepted, or after 100 attempts per sample
        // when projections keep landing on an edge or within edgeClearance of one.
        while (accepted < sampleCount && attempts++ < 100 * sampleCount)
        {
            Point3d trial = new Point3d(box.Min.X + random.NextDouble() * sizeX,
                                        box.Min.Y + random.NextDouble() * sizeY,
                                        box.Min.Z + random.NextDouble() * sizeZ);
            Point3d closest;
            double w = 0;
            double x = 0;

            ComponentIndex component;
            Vector3d normal;
            // Only projections that land on a face interior count. Projections onto edges or
            // vertices are retried.
            if (brep.ClosestPoint(trial, out closest, out component, out w, out x, 0, out normal) && component.ComponentIndexType == ComponentIndexType.BrepFace)
            {
                bool bFree = true;
                for (int s = 0; s < edgeCount; s++)
                {
                    // Edge curves are duplicated again for every sample, so the cost grows with
                    // edge count multiplied by the number of attempts.
                    Curve edge = brep.Edges[s].DuplicateCurve();

                    if (edge != null && edge.ClosestPoint(closest, out x, edgeClearance))
                    {
                        bFree = false;
                        break;
                    }
                }

                if (bFree)
                {
                    accepted++;
                    samples.Add(closest);
                }
            }
        }
        if (accepted < sampleCount)
            valleBex.printMessage("Not enough points computed because outer surface too small");

        return samples;
    }

    /// <summary>
    /// Finds the points lying near the four quadrant mirror images of a reference location
    /// and moves them onto the matching mirror images of a target location.
    /// </summary>
    /// <param name="doc">Document in which the command was run.</param>
    /// <returns>A Rhino command result code.</returns>
    internal static Result AlignPointsToQuadrants(RhinoObject reference, RhinoDoc doc, Point3d referenceLocation, Point3d targetLocation, double tolerance, Plane plane)
    {
        // When reference is null, the name falls back to "Reference". The later
        // obj.Id != reference.Id test still dereferences it, though.
        string name = reference?.Attributes.Name ?? "";

        if (string.IsNullOrEmpty(name))
        {
            name = "Reference";
        }

        Transform toLocal = Transform.ChangeBasis(Plane.WorldXY, plane);
        Transform toWorld = Transform.ChangeBasis(plane, Plane.WorldXY);

        List<PointObject>[] groups = new List<PointObject>[4];

        groups[0] = new List<PointObject>();
        groups[1] = new List<PointObject>();
        groups[2] = new List<PointObject>();
        groups[3] = new List<PointObject>();

        Point3d localReference = referenceLocation;
        localReference.Transform(toLocal);

        Point3d[] images = new Point3d[4];

        // The first image is referenceLocation itself. The others are mirrored across the plane's
        // local Y and X axes and then mapped back to world.
        images[0] = new Point3d(referenceLocation);
        images[1] = new Point3d(-localReference.X, localReference.Y, localReference.Z);
        images[2] = new Point3d(-localReference.X, -localReference.Y, localReference.Z);
        images[3] = new Point3d(localReference.X, -localReference.Y, localReference.Z);

        images[1].Transform(toWorld);
        images[2].Transform(toWorld);
        images[3].Transform(toWorld);

        Point3d[] targets = new Point3d[4];

        targets[0] = targetLocation;

        Point3d localTarget = targetLocation;
        localTarget.Transform(toLocal);

        Point3d target = new Point3d(-localTarget.X, localTarget.Y, localTarget.Z);
        target.Transform(toWorld);
        targets[1] = target;

        target = new Point3d(-localTarget.X, -localTarget.Y, localTarget.Z);
        target.Transform(toWorld);
        targets[2] = target;

        target = new Point3d(localTarget.X, -localTarget.Y, localTarget.Z);

        target.Transform(toWorld);
        targets[3] = target;

        ObjectEnumeratorSettings settings = new ObjectEnumeratorSettings();
        settings.NormalObjects = true;
        settings.ObjectTypeFilter = Rhino.DocObjects.ObjectType.Point;
        foreach (RhinoObject obj in doc.Objects.GetObjectList(settings))
        {
            // The reference object is excluded so it is never moved onto its own target.
            if (obj.Id != reference.Id)
            {
                // The enumeration filters to point objects only, so the cast is expected to
                // succeed.
                PointObject point = obj as PointObject;
                for (int w = 0; w < 4; w++)
                {
                    // A point may be within tolerance of several images, in which case it is added
                    // to more than one group and moved once per group, in order 0 to 3.
                    if (images[w].DistanceTo(point.PointGeometry.Location) < tolerance)
                    {
                        groups[w].Add(point);
                        doc.Objects.Select(obj.Id);
                    }
                }
            }
        }
        valleBex.printMessage("Selecting Name=" + name + StringTable.hdl(11515));
        valleBex.printMessage("------------------------");
        valleBex.printMessage(DescribePointGroup("origin", groups[0]) + StringTable.hdl(11120));
        valleBex.printMessage(DescribePointGroup("Y goes negative", groups[1]) + StringTable.hdl(11120));
        valleBex.printMessage(DescribePointGroup("-X,-Y", groups[2]) + StringTable.hdl(11120));
        valleBex.printMessage(DescribePointGroup("X goes negative", groups[3]) + StringTable.hdl(11120));
        // Group 0 goes to targetLocation directly, which equals targets[0].
        MovePointsTo(targetLocation, groups[0], doc);
        MovePointsTo(targets[1], groups[1], doc);
        MovePointsTo(targets[2], groups[2], doc);
        MovePointsTo(targets[3], groups[3], doc);
        return Result.Success;
    }

    private static string DescribePointGroup(string label, List<PointObject> points)
    {
        string text = points.Count + " " + label + ":";
        for (int i = 0; i < points.Count; i++)
        {
            string name = points[i].Attributes.Name;

            if (name != "") text = text + name + StringTable.hdl(13413);
            else text += StringTable.hdl(13410);
        }
        return text;

    }

    private static void MovePointsTo(Point3d target, List<PointObject> points, RhinoDoc doc)
    {
        for (int i = 0; i < points.Count; i++)
        {
            doc.Objects.Transform(points[i].Id, Transform.Translation(target - points[i].PointGeometry.Location), true);
        }
    }

    /// <summary>
    /// The user picks a base and a second point, and every point within dTolerance of the base
    /// moves along that vector scaled by a linear falloff.
    /// </summary>
    internal static Result ApplyFalloffMove(RhinoDoc doc)
    {
        GetPoint startGetBasepoint = new GetPoint();

        double dTolerance = 5.0 * ZenviNia.SolviFen.SolviFen.mScaleFromCAD;
        OptionDouble tolerancePointsToMove = new OptionDouble(dTolerance);
        int m_PointsToMoveTol = startGetBasepoint.AddOptionDouble("PointsToMoveDistBaseUnit", ref tolerancePointsToMove, StringTable.hdl(14044));
        startGetBasepoint.SetCommandPrompt("Select base point");

        GetResult getResult = startGetBasepoint.Get();
        // Each option change re-reads the radius and prompts again.
        while (getResult == GetResult.Option)
        {
            dTolerance = tolerancePointsToMove.CurrentValue;
            getResult = startGetBasepoint.Get();
        }

        if (startGetBasepoint.CommandResult() != Result.Success) return startGetBasepoint.CommandResult();
        startGetBasepoint.SetCommandPrompt("find movement vector from work point");
        Point3d basePoint = startGetBasepoint.Point();

        getResult = startGetBasepoint.Get();
        while (getResult == GetResult.Option)
        {
            dTolerance = tolerancePointsToMove.CurrentValue;
            getResult = startGetBasepoint.Get();
        }
        if (startGetBasepoint.CommandResult() != Result.Success) return startGetBasepoint.CommandResult();
        Vector3d vecPath = startGetBasepoint.Point() - basePoint;
        double vecPathLength = vecPath.Length;
        vecPath.Unitize();

        ObjectEnumeratorSettings rhOE = new ObjectEnumeratorSettings();
        rhOE.ObjectTypeFilter = ObjectType.Point;
        rhOE.NormalObjects = true;

        IEnumerable<RhinoObject> listPoints = doc.Objects.GetObjectList(rhOE);

        foreach (var curObj in listPoints)
        {
            PointObject curPoint = curObj as PointObject;
            if (curPoint != null)
            {
                // check distance of point to the base point

                double dDist = curPoint.PointGeometry.Location.DistanceTo(basePoint);
                if (dDist < dTolerance)
                {
                    // move object

                    var xformMove = Transform.Translation((vecPath * (1.0 - dDist / dTolerance)) * vecPathLength);
                    doc.Objects.Transform(curPoint.Id, xformMove, true);
                }
            }
        }
        doc.Views.Redraw();

        return Result.Success;
    }
}
