using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using System.Collections.Generic;
using System.Linq;

internal static partial class CurveUtilities
{
	//----------------------------------------------------------------------
	//-----------------------Other Definitions------------------------------
	//----------------------------------------------------------------------

	public enum TrimSide
	{
		Start = 0,
		End = 1,
		Both = 2,
		None = 3,
	}

	internal partial class FilletBuilder
	{
		/// <summary>
		/// Builds one outline from the curves in list order. A negative force gives a closed
		/// interpolated curve; otherwise the force is the fillet radius, and zero joins the curves
		/// with sharp corners.
		/// </summary>
		private static Curve BuildOffsetCurve(List<Curve> curves, List<Point3d> referencePoints, double offset, double force, Point3d offsetPoint, Vector3d normal, double tolerance, Plane filletPlane, double spare1, double spare2)
		{
			int count = curves.Count;
			List<Curve> offsetCurves = new List<Curve>();
			List<Point3d> offsetReferencePoints = new List<Point3d>(referencePoints);
			// With a zero or negative offset the input curves are used unchanged, and the final
			// end extension is skipped as well.
			if (offset <= 0)
			{
				offsetCurves.AddRange(curves);
			}
			else
			{
				for (int i = 0; i < count; i++)
				{
					// A curve that yields no offset is dropped together with its reference
					// point, so offsetCurves and offsetReferencePoints stay aligned.
					Curve[] offsets = curves[i].Offset(offsetPoint, normal, offset, tolerance, CurveOffsetCornerStyle.None);
					if (offsets != null && offsets.GetUpperBound(0) >= 0)
					{
						Curve offsetCurve = offsets[0];
						//substitute the offset with a single line or arc where possible
						if (offsetCurve.IsLinear(tolerance))
						{
							offsetCurves.Add(new LineCurve(offsetCurve.PointAtStart, offsetCurve.PointAtEnd));
						}
						else if (offsetCurve.IsArc(tolerance))
						{
							offsetCurves.Add(new ArcCurve(new Arc(offsetCurve.PointAtStart, offsetCurve.PointAt(offsetCurve.Domain.Mid), offsetCurve.PointAtEnd)));
						}
						else
						{
							// If a three-point arc through start, mid and end differs in length
							// from the offset by less than tolerance, the simpler arc replaces it.
							ArcCurve arc = new ArcCurve(new Arc(offsetCurve.PointAtStart, offsetCurve.PointAt(offsetCurve.Domain.Mid), offsetCurve.PointAtEnd));
							if (Math.Abs(offsetCurve.GetLength() - arc.GetLength()) < tolerance)
								offsetCurves.Add(arc);
							else
								offsetCurves.Add(offsetCurve);
						}
					}
					else if (offsetCurves.Count < offsetReferencePoints.Count)
						offsetReferencePoints.RemoveAt(offsetCurves.Count);
				}
			}

			Curve result = null;
			if (force < 0)
			{
				//interpolate a closed curve through the midpoints of the curves
				Curve first = offsetCurves[0];
				Point3d midpoint = first.PointAt(first.Domain.Mid);
				// The first curve's mid tangent is used at both ends of the interpolation, so the
				// seam at the first midpoint stays smooth.
				Vector3d tangent = first.TangentAt(first.Domain.Mid);
				List<Point3d> midpoints = new List<Point3d>(offsetCurves.Count);
				midpoints.Add(midpoint);
				count = offsetCurves.Count;
				for (int i = 1; i < count; i++)
				{
					Curve current = offsetCurves[i];
					midpoint = current.PointAt(current.Domain.Mid);
					midpoints.Add(midpoint);
				}
				// Repeating the first midpoint closes the interpolated curve.
				midpoints.Add(midpoints[0]);
				return Curve.CreateInterpolatedCurve(midpoints, 3, CurveKnotStyle.Chord, tangent, tangent);
			}

			//find the first pair of curves that can be joined
			bool joined = false;
			int next = 0;
			count = offsetCurves.Count;
			// The inner loop runs up to the last curve, so every later curve can be tried as
			// the partner.
			for (int i = 0; i < count - 1; i++)
			{
				result = offsetCurves[i];
				// Extending by the offset distance lets neighbouring offset curves reach each
				// other and intersect.
				result = result.Extend(CurveEnd.End, offset, CurveExtensionStyle.Smooth);
				if (result.IsLinear())
					result = new LineCurve(result.PointAtStart, result.PointAtEnd);
				for (next = i + 1; next < count; next++)
				{
					Curve other = offsetCurves[next];
					other = other.Extend(CurveEnd.Both, offset, CurveExtensionStyle.Smooth);
					if (other.IsLinear())
						other = new LineCurve(other.PointAtStart, other.PointAtEnd);
					if (TrimAndFillet(ref result, other, force, offsetReferencePoints[next], tolerance))
					{
						joined = true;
						break;
					}
				}

				if (joined)
					break;
			}

			//join the remaining curves until the result intersects itself
			for (int i = next + 1; i < count; i++)
			{
				Curve other = offsetCurves[i];
				other = other.Extend(CurveEnd.Both, offset, CurveExtensionStyle.Smooth);
				if (other.IsLinear())
					other = new LineCurve(other.PointAtStart, other.PointAtEnd);
				TrimAndFillet(ref result, other, force, offsetReferencePoints[i], tolerance);

				// Joining stops at the first self-intersection, and any curves left after that
				// point are not added.
				if (Intersection.CurveSelf(result, tolerance).Count > 0)
				{
					break;
				}
			}

			if (offset > 0)
			{
				// Extend returns null when it fails, so the unextended result is kept in that
				// case.
				Curve extended = result.Extend(CurveEnd.End, offset, CurveExtensionStyle.Line);
				if (extended != null)
					result = extended;
			}

			//reduce curve to a fillet if necessary
			FilletSelfIntersecting(ref result, force, tolerance, offsetPoint, filletPlane);

			return result;
		}

		/// <summary>
		/// Trims two curves at their intersection closest to a reference point and joins them,
		/// with a fillet arc of the given radius unless the radius is zero.
		/// </summary>
		/// <param name="first"></param>
		/// <param name="second"></param>
		/// <param name="radius"></param>
		/// <param name="reference"></param>
		/// <param name="tolerance"></param>
		/// <returns></returns>
		private static bool TrimAndFillet(ref Curve first, Curve second, double radius, Point3d reference, double tolerance)
		{
			// Among all intersection events, the one whose PointA lies closest to the reference
			// wins.
			double minDistance = double.MaxValue;
			var intersection = Point3d.Unset;
			double joinTolerance = 2.1 * tolerance;
			Point3d corner = reference;
			double firstParameter = 0;
			double secondParameter = 0;

			//get intersection
			var events = Intersection.CurveCurve(first, second, tolerance, tolerance);

			if (events.Count > 0)
			{
				for (int i = 0; i < events.Count; i++)
				{
					var intersectionEvent = events[i];
					Point3d pointA = intersectionEvent.PointA;
					Point3d pointB = intersectionEvent.PointB;
					if (pointA.DistanceTo(reference) < minDistance)
					{
						minDistance = pointA.DistanceTo(reference);
						// If the two event points are further apart than joinTolerance, their
						// midpoint is used as the corner.
						if (pointA.DistanceTo(pointB) < joinTolerance)
						{
							intersection = pointA;
							corner = intersection;
						}
						else
						{
							corner = new Point3d((pointA.X + pointB.X) / 2, (pointA.Y + pointB.Y) / 2, (pointA.Z + pointB.Z) / 2);
							intersection = corner;
						}
					}
				}

				first.ClosestPoint(intersection, out firstParameter);
				second.ClosestPoint(intersection, out secondParameter);
				// With a radius, an intersection before the middle of first and after the middle
				// of second is ignored. The curves then meet end to start and are not trimmed.
				if (radius > 0 && first.Domain.Mid > firstParameter && second.Domain.Mid < secondParameter)
				{
					firstParameter = first.Domain.Max;
					secondParameter = second.Domain.Min;
				}
				else
				{
					//trim first and second
					first = first.Trim(first.Domain.Min, firstParameter);
					second = second.Trim(secondParameter, second.Domain.Max);
				}
			}
			else
			{
				// Without an intersection, a sharp join is impossible, but a fillet can still be
				// attempted between first's end and second's start.
				if (radius == 0)
					return false;
				firstParameter = first.Domain.Max;
				secondParameter = second.Domain.Min;
			}
			Curve[] joined;
			//without a radius, join the curves directly
			if (radius == 0)
			{
				joined = Curve.JoinCurves(new Rhino.Collections.CurveList(new Curve[] { first, second }), joinTolerance);
				if (joined.GetUpperBound(0) >= 0)
					first = joined[0];
				// This reports success even if JoinCurves returns nothing, and first is then left
				// trimmed but not joined.
				return true;
			}

			var firstTangent = first.TangentAt(firstParameter);
			var secondTangent = second.TangentAt(secondParameter);
			// The reversed first tangent points back along first, away from the corner, as
			// second's tangent does.
			firstTangent.Reverse();

			firstTangent.Unitize();
			secondTangent.Unitize();

			if (intersection == Point3d.Unset)
			{
				// Probing 1.5 radii from the corner gives GetFilletPoints a seed parameter beyond
				// the fillet's tangent point. This only runs when no intersection was stored.
				var probe = corner + firstTangent * radius * 1.5;
				first.ClosestPoint(probe, out firstParameter);
				probe = corner + secondTangent * radius * 1.5;
				second.ClosestPoint(probe, out secondParameter);
			}

			//get fillet points and plane
			double filletStart = 0;
			double filletEnd = 0;
			Plane filletplane;
			// If no fillet fits, the method returns false with first unchanged, and the caller
			// moves on.
			if (!Curve.GetFilletPoints(first, second, radius, firstParameter, secondParameter, out filletStart, out filletEnd, out filletplane))
				return false;

			//trim
			first = first.Trim(first.Domain.Min, filletStart);
			second = second.Trim(filletEnd, second.Domain.Max);

			Point3d startPoint = first.PointAt(filletStart);
			Point3d endPoint = second.PointAt(filletEnd);

			//derive arc by angle
			firstTangent = startPoint - filletplane.Origin;
			secondTangent = endPoint - filletplane.Origin;
			firstTangent.Unitize();
			secondTangent.Unitize();
			// The arc sweep equals the angle between the two radii to the tangent points. For
			// example, perpendicular radii give acos(0) = π/2.
			double angle = Math.Acos(Vector3d.Multiply(firstTangent, secondTangent));
			ArcCurve arc = new ArcCurve(new Arc(filletplane, radius, angle));

			//these shenanigans try to establish the correct arc defintion
			//first set
			if (arc.PointAtStart.DistanceTo(startPoint) < joinTolerance)
			{
				if (arc.PointAtEnd.DistanceTo(endPoint) > joinTolerance)
					arc = new ArcCurve(new Arc(filletplane, radius, -angle));
			}
			else if (arc.PointAtStart.DistanceTo(endPoint) < joinTolerance)
			{
				if (arc.PointAtEnd.DistanceTo(startPoint) > joinTolerance)
					arc = new ArcCurve(new Arc(filletplane, radius, -angle));
			}
			//second set
			else if (arc.PointAtEnd.DistanceTo(startPoint) < joinTolerance)
			{
				if (arc.PointAtStart.DistanceTo(endPoint) > joinTolerance)
					arc = new ArcCurve(new Arc(filletplane, radius, -angle));
			}
			else if (arc.PointAtEnd.DistanceTo(endPoint) < joinTolerance)
			{
				if (arc.PointAtStart.DistanceTo(startPoint) > joinTolerance)
					arc = new ArcCurve(new Arc(filletplane, radius, -angle));
			}


			//concatenate
			joined = Curve.JoinCurves(
				new Rhino.Collections.CurveList(new Curve[] { first, arc, second }), tolerance);

			if (joined.GetUpperBound(0) >= 0)
				first = joined[0];
			return true;
		}

		/// <summary>
		/// Trims a self-intersecting curve to the closed branch at the intersection closest to the given point
		/// and closes it with a fillet arc of the given radius.
		/// </summary>
		/// <param name="curve"></param>
		/// <param name="radius"></param>
		/// <param name="tolerance"></param>
		/// <param name="reference"></param>
		/// <param name="filletplane"></param>
		/// <returns></returns>
		private static bool FilletSelfIntersecting(ref Curve curve, double radius, double tolerance, Point3d reference, Plane filletplane)
		{
			double start;
			double end;
			//if curve intersects itself, take the intersection closest to the point provided
			double firstCandidate = 0;
			double secondCandidate = 0;

			var selfIntersections = Intersection.CurveSelf(curve, tolerance);

			if (selfIntersections.Count > 0)
			{
				int closest = 0;

				double closestDistance = selfIntersections[0].PointA.DistanceTo(reference);

				for (int i = 1; i < selfIntersections.Count; i++)
				{
					double distance = selfIntersections[i].PointA.DistanceTo(reference);
					if (distance < closestDistance)
					{
						closestDistance = distance;
						closest = i;
					}
				}

				start = selfIntersections[closest].ParameterA;
				end = selfIntersections[closest].ParameterB;
				Point3d crossing = selfIntersections[closest].PointA;

				// Trimming between the two crossing parameters keeps the loop, so the new domain
				// ends meet at the crossing.
				curve = curve.Trim(start, end);//only returns the closed branch

				//the new min and the new max are where the curve has to start and end
				start = curve.Domain.Min;
				end = curve.Domain.Max;

				//this part of the method should only run if radius > 0

				if (radius == 0)
					return true;

				//see whether the curve already makes a nice sharp turn in the right direction

				Vector3d tgt1 = curve.TangentAt(start);
				Vector3d tgt2 = curve.TangentAt(end);

				Vector3d tangentDifference = tgt1 - tgt2;

				// Equal end tangents mean the loop is already smooth at the seam, so no existing
				// fillet is searched for.
				if (!tangentDifference.IsTiny(tolerance))
				{
					tgt1.Reverse();
					tgt1.Unitize();
					tgt2.Unitize();

					var cosine = Vector3d.Multiply(tgt1, tgt2);
					var offsetNormal = Vector3d.CrossProduct(tgt1, tgt2);
					var bisector = tgt1 + tgt2;
					Point3d vertex = curve.PointAt(start);
					LineCurve lc = new LineCurve(vertex, vertex + bisector);
					Curve[] curvelist;

					firstCandidate = start;
					secondCandidate = start;


					var objs = new GeometryBase[] { curve };
					bool found = true;

					// The offset distance is radius·cos². For a right angle, cosine is 0, so both
					// offsets lie on the bisector.
					curvelist = lc.Offset(vertex, offsetNormal, radius * cosine * cosine, tolerance, CurveOffsetCornerStyle.None);
					if (curvelist == null)
					{
						found = false;
					}
					else
					{
						if (curvelist.GetUpperBound(0) >= 0)
						{

							Curve tan = curvelist[0];
							found = true;
							var extendedCurve = tan.ExtendByLine(CurveEnd.Start, objs);

							if (extendedCurve != null) tan = extendedCurve;

							if (tan == null) found = false;
							else if (!curve.ClosestPoint(tan.PointAtStart, out firstCandidate, 2 * tolerance)) found = false;
						}

						curvelist = lc.Offset(vertex, offsetNormal, -radius * cosine * cosine, tolerance, CurveOffsetCornerStyle.None);

						if (found && curvelist != null && curvelist.GetUpperBound(0) >= 0)
						{
							Curve tan = curvelist[0];
							var extendedCurve = tan.ExtendByLine(CurveEnd.Start, objs);
							if (extendedCurve != null) tan = extendedCurve;


							if (tan == null) found = false;
							else if (!curve.ClosestPoint(tan.PointAtStart, out secondCandidate, 2 * tolerance)) found = false;
						}

					}
					if (found)
					{
						// If both candidates lie past the start, the loop is cut between them;
						// otherwise only the nearer end is moved.
						if (firstCandidate > start && secondCandidate > start)
						{
							start = Math.Min(firstCandidate, secondCandidate);
							end = Math.Max(firstCandidate, secondCandidate);
						}
						else
						{
							if (firstCandidate > start)
							{
								if (firstCandidate - start < end - firstCandidate)
								{
									start = firstCandidate;
								}
								else end = firstCandidate;
							}
							else if (secondCandidate > start)
							{
								if (secondCandidate - start < end - secondCandidate)
								{
									start = secondCandidate;
								}
								else end = secondCandidate;
							}

						}
					}
					else //if attempting to find an existing fillet fails, create it
					{
						// The fallback circle has the given radius, is centred on the crossing and
						// lies parallel to the fillet plane.
						ArcCurve filler = new ArcCurve(
							new Circle(
								new Plane(filletplane.Origin, filletplane.ZAxis)
								{ Origin = crossing },
								radius));
						var fillerIntersections = Intersection.CurveCurve(curve, filler, tolerance, tolerance);

						if (fillerIntersections.Count > 0)
						{
							start = fillerIntersections[0].ParameterA;
							end = firstCandidate;
							// This loop starts at 1, so the closest intersection at index 0 is not
							// considered.
							for (int i = 1; i < selfIntersections.Count; i++)
							{
								double parameter = selfIntersections[i].ParameterA;
								if (parameter < start)
								{
									start = parameter;
								}
								if (parameter > secondCandidate)
								{
									end = parameter;
								}
							}
						}
					}
				}
			}
			else //no self-intersection, use the whole curve
			{
				start = curve.Domain.Min;
				end = curve.Domain.Max;
				if (radius == 0)
					return true;
			}

			double filletStart = 0;
			double filletEnd = 0;

			ArcCurve af;

			// Fillet points closer than 1/200 of the domain count as degenerate. For example, a
			// domain of 0 to 10 has a gap limit of 0.05.
			double minimumGap = (curve.Domain.Max - curve.Domain.Min) / 200;

			if (!Curve.GetFilletPoints(curve, curve, radius, start, end, out filletStart, out filletEnd, out filletplane) || (Math.Abs(filletStart - filletEnd) < minimumGap))
			{
				// As a retry, the seeds are moved half a radius inside each end of the domain.
				if (!Curve.GetFilletPoints(curve, curve, radius, curve.Domain.Min + radius / 2, curve.Domain.Max - radius / 2, out filletStart, out filletEnd, out filletplane))
				{
					curve = null;
					return false;
				}
			}

			double mid = curve.Domain.Mid;

			// When both fillet points fall on the same side of the domain middle and the candidates
			// differ, the curve is cut down to the candidate span and the fillet is recomputed.
			if (firstCandidate != secondCandidate && (filletStart > mid && filletEnd > mid || filletStart < mid && filletEnd < mid))
			{
				curve = curve.Trim(firstCandidate, secondCandidate);
				//reapply the above
				if (!Curve.GetFilletPoints(curve, curve, radius, start, end, out filletStart, out filletEnd, out filletplane))
				{
					return false;
				}
			}

			Point3d startPoint = curve.PointAt(filletStart);
			Point3d endPoint = curve.PointAt(filletEnd);
			curve = curve.Trim(filletStart, filletEnd);
			//derive arc by angle
			Vector3d toStart = startPoint - filletplane.Origin;
			Vector3d toEnd = endPoint - filletplane.Origin;
			toStart.Unitize();
			toEnd.Unitize();
			double angle = Math.Acos(Vector3d.Multiply(toStart, toEnd));
			af = new ArcCurve(new Arc(filletplane, radius, angle));

			//these shenanigans try to establish the correct arc defintion
			//first set
			double joinTolerance = 2.1 * tolerance;
			if (af.PointAtStart.DistanceTo(startPoint) < joinTolerance)
			{
				if (af.PointAtEnd.DistanceTo(endPoint) > joinTolerance)
					af = new ArcCurve(new Arc(filletplane, radius, -angle));
			}
			else if (af.PointAtStart.DistanceTo(endPoint) < joinTolerance)
			{
				if (af.PointAtEnd.DistanceTo(startPoint) > joinTolerance)
					af = new ArcCurve(new Arc(filletplane, radius, -angle));
			}
			//second set
			else if (af.PointAtEnd.DistanceTo(startPoint) < joinTolerance)
			{
				if (af.PointAtStart.DistanceTo(endPoint) > joinTolerance)
					af = new ArcCurve(new Arc(filletplane, radius, -angle));
			}
			else if (af.PointAtEnd.DistanceTo(endPoint) < joinTolerance)
			{
				if (af.PointAtStart.DistanceTo(startPoint) > joinTolerance)
					af = new ArcCurve(new Arc(filletplane, radius, -angle));
			}

			// This uses the same 2.1 × tolerance as the arc end checks, so an arc accepted there
			// can join.
			var joinedCurves = Curve.JoinCurves(
				new Rhino.Collections.CurveList(new Curve[] { curve, af }), joinTolerance);
			if (joinedCurves.GetUpperBound(0) >= 0)
				curve = joinedCurves[0];
			return true;
		}

		internal static void AddBreps(List<Brep> list, RhinoDoc doc)
		{
			for (int i = 0; i < list.Count; i++)
			{
				var brep = list[i];
				if (brep != null)
					doc.Objects.AddBrep(brep);
			}
		}

		internal static void AddCurves(List<Curve> list, RhinoDoc doc)
		{
			for (int i = 0; i < list.Count; i++)
			{
				var crv = list[i];
				if (crv != null)
					doc.Objects.AddCurve(crv);
			}
		}
	}
}
