/*
 * Builds planar outlines from Rhino polylines and curves. JoinPolylines merges two polylines into
 * the boundary of their combined region. It first tries a planar-Brep join; failing that, it
 * splices the two polylines at a shared edge, and as a last resort it retries on simplified
 * copies. DeduplicateLines and DeduplicateCurves first give each item a common direction, then
 * drop any that match an item already kept, within tolerance. FilletBuilder breaks a closed curve
 * into segments and moves them onto a best-fit plane, chained head to tail. It checks the enclosed
 * area against circles whose radii are the widths, asks BuildOffsetCurve for the outline, and can
 * extrude that outline into a solid centred on the plane.
 */
using Rhino.Collections;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

internal static partial class CurveUtilities
{
    /// <summary>
    /// Cosine of one degree, about 0.99985. A dot product of two unit vectors at or above this
    /// value means they are less than one degree apart.
    /// </summary>
    internal static double CosOneDegree = Math.Cos(Math.PI / 180.0);

    /// <summary>
    /// Создает замкнутую область между двумя полилиниями
    /// </summary>
    /// <param name="polyA">Первая полилиния (точки в порядке)</param>
    /// <param name="polyB">Вторая полилиния (точки в порядке)</param>
    /// <param name="tolerance">Допуск для совпадения точек</param>
    /// <returns>Полилиния, ограничивающая область между двумя исходными, или null</returns>
    internal static Polyline JoinPolylines(Polyline polyA, Polyline polyB, double tolerance)
    {
        // Starts empty and is filled only by the splice fallback below, which keeps the points of
        // polyA it walks past before the shared edge.
        Polyline result = new Polyline();
        
        // Создаем поверхности из наших полилиний
        Brep[] breps1 = Brep.CreatePlanarBreps(new PolylineCurve(polyA), tolerance);

        // Both polylines must yield planar faces, so each must be closed and planar. If either
        // fails, the code skips straight to the splice fallback.
        Brep[] breps2 = Brep.CreatePlanarBreps(new PolylineCurve(polyB), tolerance);
        
        // Проверяем, удалось ли создать поверхности
        if (breps1 != null && breps1.Length > 0 && breps2 != null && breps2.Length > 0)
        {
            // Объединяем поверхности
            List<Brep> breps = new List<Brep>();
            breps.AddRange(breps1);
            breps.AddRange(breps2);
            // Two faces that share an edge join into a single Brep. Faces that are only touching
            // or apart give more than one Brep, and the code then uses the fallback.
            breps1 = Brep.JoinBreps(breps, tolerance);
        
            // Проверяем, удалось ли объединить поверхности
            if (breps1 != null && breps1.Length == 1)
            {
                // Получаем внешнюю границу объединенной поверхности
                Brep resultSurface = breps1[0];
                
                // Получаем полилинию, описывающую внешнюю границу поверхности
                Curve[] boundaryCurves = resultSurface.DuplicateNakedEdgeCurves(true, false);
                // Only outer naked edges are copied, so holes are ignored. The edge pieces must
                // join into one curve for a single boundary to come out.
                Curve[] joinedBoundary = Curve.JoinCurves(boundaryCurves, tolerance);
                
                // Берём границу, если она собралась в одну кривую
                if (joinedBoundary != null && joinedBoundary.Length == 1)
                {
                    Polyline resPolyline;
                    // The boundary is returned only if it converts to a polyline; a boundary made
                    // of true curves falls through to the fallback.
                    if (joinedBoundary[0].TryGetPolyline(out resPolyline))
                    {
                        return resPolyline;
                    }
                }

                // Clears the point list before the splice fallback runs.
                result = new Polyline();
            }
        }

        // Walks each segment a1–a2 of polyA and looks for a segment of polyB that matches it
        // within tolerance, in either direction.
        for (int i = 1; i < polyA.Count; i++)
        {
            Point3d a1 = polyA[i - 1];
            Point3d a2 = polyA[i];

            for (int j = 1; j < polyB.Count; j++)
            {
                // Same-direction match: a1≈b[j-1] and a2≈b[j]. The output goes around polyB the
                // long way, so the shared edge drops out.
                if (a1.DistanceTo(polyB[j - 1]) < tolerance && a2.DistanceTo(polyB[j]) < tolerance)
                {
                    result.Add(a1);
                    for (int n = j - 2; n >= 0; n--)
                    {
                        result.Add(polyB[n]);
                    }
                    // The last point of polyB is skipped because, for a closed polyline, it
                    // repeats the first. Example with b0..b4 (b4=b0) and j=2: the output is a1,
                    // b0, b3, then a2 onward. The shared edge b1–b2 is left out.
                    for (int n = polyB.Count - 2; n > j; n--)
                    {
                        result.Add(polyB[n]);
                    }
                    for (; i < polyA.Count; i++)
                    {
                        result.Add(polyA[i]);
                    }
                    return result;
                }
                else if (a1.DistanceTo(polyB[j]) < tolerance && a2.DistanceTo(polyB[j - 1]) < tolerance)
                {
                    // Reversed match: a1≈b[j] and a2≈b[j-1]. polyB is walked forward from j+1 and
                    // wraps at index 1 so the repeated closing point is not added twice. Example
                    // with j=2: a1, b3, b4, b1. After that, a2 is skipped because b1 already
                    // stands for it.
                    result.Add(a1);
                    for (int n = j + 1; n < polyB.Count; n++)
                    {
                        result.Add(polyB[n]);
                    }
                    for (int n = 1; n < j; n++)
                    {
                        result.Add(polyB[n]);
                    }
                    // Skips a2, since b[j-1] was just added at the same place.
                    i++;
                    for (; i < polyA.Count; i++)
                    {
                        result.Add(polyA[i]);
                    }
                    return result;
                }
            }

            // No match for this segment, so its start point is kept as part of the output.
            result.Add(a1);
            continue;
        }

        // Упрощаем полилинии и пробуем снова
        Polyline simplifiedA = SimplifyPolyline(polyA, tolerance);
        Polyline simplifiedB = SimplifyPolyline(polyB, tolerance);

        // Retries only when simplifying changed a point count. When neither count changes, the
        // splice has failed, null is returned, and any partial point list built above is
        // discarded.
        if (simplifiedA.Count != polyA.Count || polyB.Count != simplifiedB.Count)
        {
            return JoinPolylines(simplifiedA, simplifiedB, tolerance);
        }

        // Neither the Brep join nor the splice gave an outline.
        return null;
    }

    /// <summary>
    /// Удаляет дублирующиеся линии с заданным допуском.
    /// </summary>
    /// <param name="lines">Коллекция линий для обработки.</param>
    /// <param name="tolerance">Допуск для определения дубликатов.</param>
    /// <returns>Список линий без дубликатов.</returns>
    internal static List<Line> DeduplicateLines(List<Line> lines, double tolerance)
    {
        // Works in O(n²): each line is checked against every line already kept. Of any duplicates,
        // the first one is kept.
        var result = new List<Line>();
        Point3d tmpTest;

        foreach (var line in lines)
        {
            // Lines shorter than tolerance are dropped as degenerate.
            if (line.Length < tolerance)
            {
                continue;
            }

            var from = line.From;
            var to = line.To;

            // Puts the endpoints in a fixed order: smaller X first, then smaller Y if the X values
            // are within tolerance, then smaller Z. Example: (5,0,0)→(1,0,0) becomes
            // (1,0,0)→(5,0,0), so it matches a line drawn the other way.
            if (Math.Abs(to.X - from.X) < tolerance)
            {
                if (Math.Abs(to.Y - from.Y) < tolerance)
                {
                    if (to.Z < from.Z)
                    {
                        tmpTest = from;
                        from = to;
                        to = tmpTest;
                    }
                }
                else if (to.Y < from.Y)
                {
                    tmpTest = from;
                    from = to;
                    to = tmpTest;
                }
            }
            else if (to.X < from.X)
            {
                tmpTest = from;
                from = to;
                to = tmpTest;
            }

            // Two lines are duplicates only when both ordered endpoints are within tolerance of
            // each other.
            bool isDuplicate = false;
            for (int i = 0; i < result.Count; i++)
            {
                var existingLine = result[i];
                if (from.DistanceTo(existingLine.From) < tolerance && to.DistanceTo(existingLine.To) < tolerance)
                {
                    isDuplicate = true;
                    break;
                }
            }

            if (isDuplicate)
            {
                continue;
            }

            // The ordered copy is stored, so an output line can point the opposite way to its
            // input.
            result.Add(new Line(from, to));
        }
        return result;
    }

    /// <summary>
    /// Удаляет дублирующиеся кривые с заданным допуском.
    /// </summary>
    /// <param name="curves">Коллекция кривых для обработки.</param>
    /// <param name="tolerance">Допуск для определения дубликатов.</param>
    /// <returns>Список кривых без дубликатов.</returns>
    internal static List<Curve> DeduplicateCurves(List<Curve> curves, double tolerance)
    {
        // Kept curves are compared in three separate groups: straight curves by endpoints, closed
        // curves, and open curves. Each group is only compared with itself.
        var result = new List<Curve>();
        var openCurves = new List<Curve>();
        var closedCurves = new List<Curve>();
        var lines = new List<Line>();

        foreach (var curve in curves)
        {
            if (curve.GetLength() < tolerance)
            {
                continue;
            }

            var start = curve.PointAtStart;
            var end = curve.PointAtEnd;
            bool isReversed = false;

            // Uses the same X-then-Y-then-Z ordering rule as DeduplicateLines, but only sets a
            // flag here; the curve itself is not touched yet.
            if (Math.Abs(end.X - start.X) < tolerance)
            {
                if (Math.Abs(end.Y - start.Y) < tolerance)
                {
                    if (end.Z < start.Z)
                    {
                        isReversed = true;
                    }
                }
                else if (end.Y < start.Y)
                {
                    isReversed = true;
                }
            }
            else if (end.X < start.X)
            {
                isReversed = true;
            }

            bool isDuplicate = false;

            // Прямые сравниваем по концам
            if (curve.IsLinear(tolerance))
            {
                // Curves that are straight within tolerance, whatever their type, are compared
                // only by their ordered endpoints.
                if (isReversed)
                {
                    start = curve.PointAtEnd;
                    end = curve.PointAtStart;
                }

                for (int i = 0; i < lines.Count; i++)
                {
                    var existingLine = lines[i];
                    if (start.DistanceTo(existingLine.From) < tolerance && end.DistanceTo(existingLine.To) < tolerance)
                    {
                        isDuplicate = true;
                        break;
                    }
                }

                if (isDuplicate)
                {
                    continue;
                }

                // The result keeps the input curve in its own direction; only the ordered endpoint
                // pair goes into lines.
                result.Add(curve);
                lines.Add(new Line(start, end));
                continue;
            }

            // Замкнутые кривые сравниваем только с замкнутыми
            if (curve.IsClosed)
            {
                // Closed curves have no start/end order to normalise, so each one is compared
                // directly with the closed curves kept so far.
                foreach (var existingCurve in closedCurves)
                {
                    if (AreCurvesCoincident(existingCurve, curve, tolerance, true))
                    {
                        isDuplicate = true;
                        break;
                    }
                }

                if (isDuplicate)
                {
                    continue;
                }

                result.Add(curve);
                closedCurves.Add(curve);
                continue;
            }

            // Открытые кривые сравниваем в едином направлении
            Curve orientedCurve = curve;
            // A reversed copy is made so the input curve is not changed. The copy is used only for
            // comparison and storage in openCurves.
            if (isReversed)
            {
                orientedCurve = curve.DuplicateCurve();
                orientedCurve.Reverse();
            }

            foreach (var existingCurve in openCurves)
            {
                if (AreCurvesCoincident(orientedCurve, existingCurve, tolerance, false))
                {
                    isDuplicate = true;
                    break;
                }
            }

            if (isDuplicate)
            {
                continue;
            }

            // openCurves holds the copy in the common direction, while result gets the original
            // curve.
            openCurves.Add(orientedCurve);
            result.Add(curve);
        }
        return result;
    }

    internal partial class FilletBuilder
    {
        internal static List<Curve> ScratchCurves;

        internal static bool UseCachedCurves;

        /// <summary>
        /// Создает замкнутую поверхность из кривой с заданными параметрами
        /// </summary>
        /// <param name="curve">Замкнутая кривая для создания поверхности</param>
        /// <param name="inWidthIn">Внутренняя ширина</param>
        /// <param name="outWidthOut">Внешняя ширина (смещение контура)</param>
        /// <param name="z_offsetIn">Высота выдавливания</param>
        /// <param name="tolerance">Допуск</param>
        /// <param name="z_offsetOut">Минимальная длина учитываемого сегмента</param>
        /// <param name="angleTolerance">Допуск угла</param>
        /// <returns>Замкнутая поверхность или null в случае ошибки</returns>
        internal static Brep BrepFromClosedCurve
        (
            Curve curve,
            double inWidthIn,
            double outWidthOut,
            double z_offsetIn,
            double tolerance,
            double z_offsetOut,
            double angleTolerance
        )
        {
            // Open curves give null. Closed curves are split into segments and passed to
            // ExtrudeCurvesToBrep, with the tolerance and height in the order that method expects.
            if (!curve.IsClosed)
                return null;

            // A closed curve that is neither a polyline nor a PolyCurve splits into an empty list,
            // and the chain of calls then returns null.
            var curves = ExplodeToCurves(curve);

            return ExtrudeCurvesToBrep(curves, inWidthIn, outWidthOut, tolerance, z_offsetIn, z_offsetOut, angleTolerance);
        }

        internal static Curve CloseCurve(Curve curveAreaCreation, double inWidth, double outWidth, double ToleranceHeightWidth, double Z_CurveOffsetOut_FE, double tolerAngle)
        {
            // Works on a copy, so the caller's curve stays unchanged.
            Curve areaCreaser = curveAreaCreation.DuplicateCurve();

            if (!areaCreaser.IsClosed)
            {
                // If MakeClosed cannot close the gap within tolerance, a straight segment from end
                // to start is joined on instead.
                if (!areaCreaser.MakeClosed(ToleranceHeightWidth))
                {
                    // The closing line runs from the end back to the start, so it connects head to
                    // tail with the copy.
                    LineCurve extensionLine = new LineCurve(areaCreaser.PointAtEnd, areaCreaser.PointAtStart);
                    Curve[] joinedCurves = Curve.JoinCurves(new Curve[] { areaCreaser, extensionLine });

                    if (joinedCurves != null && joinedCurves.Length > 0)
                    {
                        areaCreaser = joinedCurves[0];
                    }
                }
            }

            // Checked again because the join above may still fail to give a closed curve, in which
            // case null is returned.
            if (areaCreaser.IsClosed)
            {
                return BuildPlanarCurve(ExplodeToCurves(areaCreaser), inWidth, outWidth, ToleranceHeightWidth, Z_CurveOffsetOut_FE, tolerAngle);
            }

            return null;
        }

        /// <summary>
        /// Разбивает кривую на сегменты
        /// </summary>
        private static List<Curve> ExplodeToCurves(Curve curve)
        {
            // Null input gives null, not an empty list.
            if (curve == null)
                return null;

            List<Curve> segments = new List<Curve>();
            
            // Tested before the PolyCurve case, so a PolyCurve made only of lines is split into
            // LineCurves between consecutive vertices.
            if (curve.IsPolyline())
            {
                Polyline polyline;
                bool success = curve.TryGetPolyline(out polyline);
                
                if (success)
                {
                    for (int i = 1; i < polyline.Count; i++)
                    {
                        segments.Add(new LineCurve(polyline[i - 1], polyline[i]));
                    }
                }
            }
            else if (curve is PolyCurve polyCurve)
            {
                // Any other kind of curve, such as a single arc or NURBS curve, adds nothing, and
                // an empty list is returned.
                segments.AddRange(polyCurve.Explode());
            }
            
            // Callers need at least two segments here for ProjectAndJoinCurves to go on.
            return segments;
        }

        /// <summary>
        /// Создает замкнутый плоский контур из набора кривых с учетом смещения
        /// </summary>
        internal static Curve BuildPlanarCurve(List<Curve> formationPred, double inWidth, double outWidth, double ToleranceHeightWidth, double Z_CurveOffsetOut_FE, double tolerAngle)
        {
            // The plane normal and area centroid that ProjectAndJoinCurves writes out are not used
            // by this caller.
            Vector3d surfaceTempf = Vector3d.Unset;
            Point3d originSurfaceTemp = Point3d.Unset;
            return ProjectAndJoinCurves(formationPred, inWidth, outWidth, ToleranceHeightWidth, ref surfaceTempf, ref originSurfaceTemp, Z_CurveOffsetOut_FE, tolerAngle);
        }

        /// <summary>
        /// Создает замкнутый плоский контур из набора кривых с учетом смещения и возвращает нормаль и центр области
        /// </summary>
        private static Curve ProjectAndJoinCurves(List<Curve> formationPred, double inWidth, double outWidth, double ToleranceHeightWidth, ref Vector3d _surfaceTemp, ref Point3d _originSurfaceTemp, double Z_CurveOffsetOut_FE, double tolerAngle)
        {
            // At least two segments are needed to build a closed region.
            if (formationPred.Count < 2)
                return null;

            Curve curveOut = null;
            Plane plane = new Plane();
            Plane tempPlane = new Plane();
            
            // The best-fit plane is fitted through the start and end points of every segment, so
            // inner points of curved segments play no part.
            List<Point3d> allPoints = new List<Point3d>(formationPred.Count * 2);
            for (int i = 0; i < formationPred.Count; i++)
            {
                allPoints.Add(formationPred[i].PointAtStart);
                allPoints.Add(formationPred[i].PointAtEnd);
            }
            Plane.FitPlaneToPoints(allPoints, out plane);
            
            int index = 0;
            
            // This projection is used for curved segments; straight ones are rebuilt from the
            // closest points on the plane instead.
            Transform toPlaneXInt = Transform.PlanarProjection(plane);
            
            List<Curve> processedCurves = new List<Curve>();

            // Segments shorter than this value are skipped. Example: inWidth 2 and outWidth 1 give
            // min(0.5, 1) = 0.5. A positive Z_CurveOffsetOut_FE replaces it, and a negative
            // outWidth with no override gives a negative value, so nothing is skipped.
            double minDistanceThreshold = System.Math.Min(inWidth / 4, outWidth);
            // Z_CurveOffsetOut_FE is used here only as a minimum segment length.
            if (0 < Z_CurveOffsetOut_FE)
            {
                minDistanceThreshold = Z_CurveOffsetOut_FE;
            }
            
            // Runs until the first segment longer than the threshold is found and added, then
            // leaves at the break. If every segment is too short, processedCurves stays empty.
            while (index < formationPred.Count)
            {
                Curve firstCurve = formationPred[index].DuplicateCurve();
                
                // Here a segment exactly at the threshold is skipped, while the later loop keeps
                // it because it uses a strict less-than.
                if (firstCurve.GetLength() <= minDistanceThreshold)
                {
                    index++;
                    continue;
                }
                
                // Straight segments are rebuilt as a LineCurve between the closest points of their
                // ends on the plane.
                if (firstCurve.IsLinear(ToleranceHeightWidth))
                {
                    processedCurves.Add(new LineCurve(plane.ClosestPoint(firstCurve.PointAtStart), plane.ClosestPoint(firstCurve.PointAtEnd)));
                }
                else
                {
                    // A planar curve is kept unchanged when its plane lies on the fitted plane
                    // within tolerance. IsParallelTo returns non-zero for both parallel and
                    // opposite normals, so either facing counts.
                    bool doProjection = true;
                    if (firstCurve.TryGetPlane(out tempPlane))
                    {
                        Point3d pt = plane.ClosestPoint(tempPlane.Origin);
                        
                        if (pt.DistanceTo(tempPlane.Origin) < ToleranceHeightWidth)
                        {
                            Vector3d planeZAxis = plane.ZAxis;
                            
                            if (planeZAxis.IsParallelTo(tempPlane.ZAxis, tolerAngle) != 0)
                            {
                                processedCurves.Add(firstCurve);
                                doProjection = false;
                            }
                        }
                    }
                    
                    if (doProjection)
                    {
                        // Curves that are not deformable have to be made deformable before the
                        // projection transform. If that fails, the curve is replaced by the chord
                        // between its projected endpoints.
                        if (!firstCurve.IsDeformable)
                        {
                            if (!firstCurve.MakeDeformable())
                            {
                                Point3d startPoint = firstCurve.PointAtStart;
                                Point3d endPoint = firstCurve.PointAtEnd;
                                startPoint.Transform(toPlaneXInt);
                                endPoint.Transform(toPlaneXInt);
                                firstCurve = new LineCurve(startPoint, endPoint);
                            }
                            else
                            {
                                firstCurve.Transform(toPlaneXInt);
                            }
                        }
                        else
                        {
                            firstCurve.Transform(toPlaneXInt);
                        }

                        processedCurves.Add(firstCurve);
                    }
                }
                
                // Orients the first kept segment so its end faces the next input segment: if its
                // start is nearer that segment, it is reversed. This is skipped when the first
                // kept segment is the last input segment.
                if (index + 1 < formationPred.Count)
                {
                    // processedCurves[0] is the segment added in this pass, since nothing was
                    // added before it.
                    Point3d startNK1 = processedCurves[0].PointAtStart, endNK1 = processedCurves[0].PointAtEnd;
                    Point3d startNK2 = formationPred[index + 1].PointAtStart, endNK2 = formationPred[index + 1].PointAtEnd;
                    if( System.Math.Min(startNK1.DistanceTo(startNK2), startNK1.DistanceTo(endNK2)) < System.Math.Min(endNK1.DistanceTo(startNK2), endNK1.DistanceTo(endNK2)))
                    {
                        processedCurves[0].Reverse();
                    }
                }
                // Ends the search once the first kept segment is in place.
                break;
            }

            // previousIndex always points at the last entry of processedCurves, because each later
            // pass adds exactly one curve and then increments it.
            int previousIndex = 0;
            
            // Later segments start right after the first kept one; segments skipped before it are
            // not revisited.
            ++index;

            Curve tempCurveChange;
            Point3d tempCurveChange1, tempCurveChange2;
            for (; index < formationPred.Count; index++)
            {
                tempCurveChange = formationPred[index].DuplicateCurve();
                
                // Uses the same length threshold as above, so segments shorter than it leave a gap
                // in the chain.
                if (tempCurveChange.GetLength() < minDistanceThreshold)
                    continue;
                    
                tempCurveChange1 = tempCurveChange.PointAtEnd;
                tempCurveChange2 = tempCurveChange.PointAtStart;
                // Flips each later segment so its start follows the end of the previous kept one;
                // previousIndex tracks that previous entry, so the output forms a head-to-tail
                // chain.
                if ( tempCurveChange1.DistanceTo(processedCurves[previousIndex].PointAtEnd) < tempCurveChange2.DistanceTo(processedCurves[previousIndex].PointAtEnd))
                {
                    // The orientation test uses the segment before it is projected, measured
                    // against the end of the previous kept segment, which has already been
                    // projected.
                    tempCurveChange.Reverse();
                }
                
                // Each kept segment is made planar in the same way as the first one.
                if (tempCurveChange.IsLinear(ToleranceHeightWidth))
                {
                    processedCurves.Add(new LineCurve(plane.ClosestPoint(tempCurveChange.PointAtStart),  plane.ClosestPoint(tempCurveChange.PointAtEnd)));
                }
                else
                {
                    // Same planar-curve check as for the first segment, so curves already on the
                    // plane are not changed.
                    bool doProjection = true;
                    if (tempCurveChange.TryGetPlane(out tempPlane))
                    {
                        if (plane.ClosestPoint(tempPlane.Origin).DistanceTo(tempPlane.Origin) < ToleranceHeightWidth)
                        {
                            Vector3d planeZAxis = plane.ZAxis;
                            
                            if (planeZAxis.IsParallelTo(tempPlane.ZAxis, tolerAngle) != 0)
                            {
                                processedCurves.Add(tempCurveChange);
                                doProjection = false;
                            }
                        }
                    }
                    
                    if (doProjection)
                    {
                        if (!tempCurveChange.IsDeformable)
                        {
                            if (!tempCurveChange.MakeDeformable())
                            {
                                Point3d startPoint = tempCurveChange.PointAtStart;
                                Point3d endPoint = tempCurveChange.PointAtEnd;
                                startPoint.Transform(toPlaneXInt);
                                endPoint.Transform(toPlaneXInt);
                                tempCurveChange = new LineCurve(startPoint, endPoint);
                            }
                            else
                            {
                                tempCurveChange.Transform(toPlaneXInt);
                            }
                        }
                        else
                        {
                            tempCurveChange.Transform(toPlaneXInt);
                        }
                        
                        processedCurves.Add(tempCurveChange);
                    }
                }

                // Every branch above adds exactly one curve, so this keeps previousIndex in step
                // with the list.
                previousIndex++;
            }

            // The plane normal is written out before any curve can be returned, so callers who get
            // a curve also get a valid normal.
            _surfaceTemp = plane.ZAxis;
            Brep[] joinBreps = null;

            // With no positive widths, no offset is made: the chain is joined and returned only if
            // it closes.
            if (inWidth <= 0 && outWidth == 0)
            {
                Curve[] tmp = Curve.JoinCurves(processedCurves, ToleranceHeightWidth);
                if (tmp != null && tmp.Length > 0 && tmp[0].IsClosed)
                    return tmp[0];
                return null;
            }

            // Too few segments were longer than the threshold to enclose an area.
            if (processedCurves.Count < 2)
                return null;

            List<Point3d> points = new List<Point3d>();

            // For an outward offset, runs of segments whose ends meet at a matching tangent are
            // joined into single curves, and points gets the start of each merged curve.
            if (outWidth > 0)
            {
                // The projected chain is kept aside, and processedCurves is refilled with the
                // merged curves.
                List<Curve> savedCurves = processedCurves;
                processedCurves = new List<Curve>();
                int saveCount = savedCurves.Count - 1;
                
                Curve savedCrv = savedCurves[0];
                
                int savedCurvesIndex = 0;
                Curve[] resArray = new Curve[0];
                Vector3d tangent;
                
                // savedCurvesIndex moves forward both here and inside the merge loop, so each
                // input segment is used once.
                for (; savedCurvesIndex < saveCount; savedCurvesIndex++)
                {
                    savedCrv = savedCurves[savedCurvesIndex];
                    Curve curSaveCurve = savedCurves[savedCurvesIndex + 1];

                    for(; ;)
                    {
                        // Compares the start tangent of the next segment with the end tangent of
                        // the current run, within tolerAngle.
                        tangent = curSaveCurve.TangentAt(curSaveCurve.Domain.Min);
                        
                        // IsParallelTo returns 0 for a real corner, which ends the run. Both
                        // parallel and opposite tangents allow a merge.
                        if (tangent.IsParallelTo(savedCrv.TangentAt(savedCrv.Domain.Max), tolerAngle) == 0) 
                            break;
  
                        // If the two pieces do not join within tolerance, the run ends and the
                        // next segment starts a new one.
                        resArray = Curve.JoinCurves(new CurveList(new Curve[] { savedCrv, curSaveCurve }), ToleranceHeightWidth);
                            
                        if (resArray.GetUpperBound(0) < 0) 
                            break;
                            
                        savedCrv = resArray[0];
                        // The next segment has now been joined in; the loop then looks at the one
                        // after it, or stops at the last.
                        savedCurvesIndex++;
                            
                        if (savedCurvesIndex < saveCount)
                        {
                            curSaveCurve = savedCurves[savedCurvesIndex + 1];
                        }
                        else
                        {
                            break;
                        }
                    }

                    // Each merged run adds one corner point, its start, to the polygon used for
                    // area checks.
                    points.Add(savedCrv.PointAtStart);
                    processedCurves.Add(savedCrv);
                }
                
                // Adds the last segment only when the merge loop has not already used it. Example:
                // three segments where the first two merge give two curves and two points.
                if (savedCurvesIndex <= saveCount)
                {
                    processedCurves.Add(savedCurves[saveCount]);
                    points.Add(savedCurves[saveCount].PointAtStart);
                }
        
                // Checks the seam where the last curve meets the first, so a straight side split
                // across the start is joined too.
                saveCount = processedCurves.Count - 1;
                savedCrv = processedCurves[0];
                Curve lastSavedCrv = processedCurves[saveCount];
        
                tangent = lastSavedCrv.TangentAt(lastSavedCrv.Domain.Max);                
                // Uses the IsParallelTo overload without an angle argument, unlike the run merging
                // above.
                if (Convert.ToBoolean(tangent.IsParallelTo(savedCrv.TangentAt(savedCrv.Domain.Min))))
                {
                    // The merged seam curve replaces the first entry, the last curve and its point
                    // are removed, and points[0] moves to the merged start.
                    resArray = Curve.JoinCurves(new CurveList(new Curve[] { lastSavedCrv, savedCrv }), ToleranceHeightWidth);
                    if (resArray.Length != 0)
                    {
                        processedCurves.RemoveAt(saveCount);
                        points.RemoveAt(saveCount);
                        
                        if (processedCurves.Count == 0)
                        {
                            processedCurves.Add(resArray[0]);
                            points.Add(resArray[0].PointAtStart);
                        }
                        else
                        {
                            processedCurves[0] = resArray[0];
                        }

                        points[0] = resArray[0].PointAtStart;
                    }
                }
                // Repeats the first point so the polygon closes.
                points.Add(points[0]);
            }
            else
            {
                // Without an outward offset there is no merging, so the polygon is the start of
                // the first segment followed by the end of each segment.
                points.Add(processedCurves[0].PointAtStart);
                for (int j = 0; j < processedCurves.Count; j++)
                {
                    points.Add(processedCurves[j].PointAtEnd);
                }
            }

            // Merging may have left a single curve, which cannot outline a region.
            if (processedCurves.Count < 2)
                return null;

            double buffer = 0;

            tempCurveChange1 = points[0];
            // Closes the polygon only if its ends are further apart than tolerance.
            if (tempCurveChange1.DistanceTo(points[points.Count - 1]) > ToleranceHeightWidth) 
            { 
                points.Add(points[0]);
            }
             
            // This planar face is built from corner points only, so curved sides are treated as
            // chords when area and centroid are measured.
            joinBreps = Brep.CreatePlanarBreps(new PolylineCurve(new Polyline(points)), ToleranceHeightWidth);
            
            if (joinBreps == null)
                return null;

            if (joinBreps.GetUpperBound(0) >= 0)
            {
                // The centroid is written out to the caller and passed to BuildOffsetCurve, and
                // the absolute area is used for the size checks.
                AreaMassProperties amp = AreaMassProperties.Compute(joinBreps[0]);
                _originSurfaceTemp = amp.Centroid;
                double test = Math.Abs(amp.Area);

                // A negative outWidth goes straight to the offset with no area checks.
                if (outWidth < 0)
                {
                    curveOut = BuildOffsetCurve(processedCurves, points, inWidth, outWidth, _originSurfaceTemp, _surfaceTemp, ToleranceHeightWidth, plane, minDistanceThreshold, tolerAngle);
                }
                else
                {
                    // buffer is the area of a circle with radius outWidth. Example: outWidth 1
                    // gives about 3.14.
                    buffer += Math.PI * outWidth * outWidth;
                    // With only an inward width, the region must cover at least π·inWidth².
                    // Example: inWidth 1 needs about 3.14, so a 1.5 by 2 rectangle (area 3) is
                    // rejected. buffer is then reset to 0.
                    if (outWidth == 0)
                    {
                        buffer += Math.PI * inWidth * inWidth;
                        if (test < buffer)
                            return null;
                        buffer = 0;
                        curveOut = BuildOffsetCurve(processedCurves, points, inWidth, 0, _originSurfaceTemp, _surfaceTemp, ToleranceHeightWidth, plane, minDistanceThreshold, tolerAngle);
                    }
                    else if (test < buffer)
                    {
                        return null;
                    }
                    else
                    {
                        // A region smaller than twice the circle area first gets an inward-only
                        // offset. That offset must close and still cover the circle area before
                        // the full offset is made.
                        if (test < 2 * buffer)
                        {
                            curveOut = BuildOffsetCurve(processedCurves, points, inWidth, 0, _originSurfaceTemp, _surfaceTemp, ToleranceHeightWidth, plane, minDistanceThreshold, tolerAngle);
                            if (curveOut == null || !curveOut.IsClosed)
                                return null;

                            // Area of the inward-only offset curve, checked against the same
                            // circle area.
                            test = Math.Abs(AreaMassProperties.Compute(curveOut).Area);
                            if (test - buffer < 0)
                                return null;
                        }
                        curveOut = BuildOffsetCurve(processedCurves, points, inWidth, outWidth, _originSurfaceTemp, _surfaceTemp, ToleranceHeightWidth, plane, minDistanceThreshold, tolerAngle);
                    }
                }

                if (curveOut == null || !curveOut.IsClosed)
                    return null;

                // For outward offsets, the final outline must still enclose at least π·outWidth².
                if (0 < outWidth) 
                {
                    AreaMassProperties curveAmp = AreaMassProperties.Compute(curveOut);
                    
                    if (curveAmp == null)
                    {
                        return null;
                    }
                    if (Math.Abs(curveAmp.Area) < buffer)
                        return null;
                }
                
                // Closed outline that passed every area check.
                return curveOut;
            }

            // No planar face could be made from the polygon.
            return null;
        }

        /// <summary>
        /// Создает замкнутую поверхность из набора кривых с учетом смещения и возвращает Brep
        /// </summary>
        /// <param name="formationPred">Набор кривых</param>
        /// <param name="inWidth">Внутренняя ширина</param>
        /// <param name="outWidth">Внешняя ширина (смещение контура)</param>
        /// <param name="ToleranceHeightWidth">Допуск</param>
        /// <param name="Z_CurveOffsetIn_FE">Высота выдавливания (0 — плоская поверхность)</param>
        /// <param name="Z_CurveOffsetOut_FE">Минимальная длина учитываемого сегмента</param>
        /// <param name="tolerAngle">Допуск угла</param>
        /// <returns>Brep или null в случае ошибки</returns>
        internal static Brep ExtrudeCurvesToBrep(List<Curve> formationPred, double inWidth, double outWidth, double ToleranceHeightWidth, double Z_CurveOffsetIn_FE, double Z_CurveOffsetOut_FE, double tolerAngle)
        {
            // Filled by ProjectAndJoinCurves with the fitted plane's normal and the centroid; only
            // the normal is used here.
            Vector3d _surfaceTemp = Vector3d.Unset;
            Point3d _originSurfaceTemp = Point3d.Unset;
            
            // The outline is built exactly as in BuildPlanarCurve, but the plane normal is kept
            // for the extrusion direction.
            Curve curve = ProjectAndJoinCurves(formationPred, inWidth, outWidth, ToleranceHeightWidth, ref _surfaceTemp, ref _originSurfaceTemp, Z_CurveOffsetOut_FE, tolerAngle);
            
            if (curve == null)
                return null;
                
            // Turns the closed planar outline into a flat face.
            Brep[] breps = Brep.CreatePlanarBreps(curve, ToleranceHeightWidth);
            
            if (breps == null)
                return null;
                
            // Zero height returns the first flat face instead of a solid.
            if (Z_CurveOffsetIn_FE == 0)
                return breps[0];
                
            // Copies the normal, makes it unit length and scales it to the height, so the sign of
            // the height chooses the side.
            Vector3d extrusion = new Vector3d(_surfaceTemp.X, _surfaceTemp.Y, _surfaceTemp.Z);
            
            extrusion.Unitize();
            extrusion *= Z_CurveOffsetIn_FE;
            
            // The outline is swept along the scaled normal and its planar ends are capped to form
            // a closed solid.
            Brep drySurface = Brep.CreateFromSurface(Surface.CreateExtrusion(curve, extrusion));
            drySurface = drySurface.CapPlanarHoles(ToleranceHeightWidth);
            
            // Flips the solid if its faces point inward, so its normals face outward.
            if (drySurface.SolidOrientation == BrepSolidOrientation.Inward)
                drySurface.Flip();
                
            // Moves the solid back by half its height so it is centred on the outline's plane.
            // Example: height 10 spans −5 to +5 along the normal.
            extrusion *= -0.5;
            
            Transform translation = Transform.Translation(extrusion);

            drySurface.Transform(translation);
            return drySurface;
        }
    }
}
