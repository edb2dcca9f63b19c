/*
 * Turns curves into simpler or approximated forms: polylines, lines, arcs and interpolated curves.
 * It also has a grouping helper that splits each curve against all the others, and an interactive
 * command that draws zigzag lines between two divided curves. ApproximateCurveCore is the central
 * path. It returns a line for nearly straight input, a polyline built by SubdivideSegment when
 * smoothing is asked for, or a single fitted arc when one fits. Otherwise it rebuilds the curve
 * piece by piece through the recursive AppendApproximatedSegments, which splits at sharp C1 breaks
 * and at midpoints until each piece fits as a line or arc. Arcs go through AppendArcSegments,
 * which splits those above maxRadius with SplitIntoArcs; a NaN maxRadius turns that limit off
 * everywhere.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Commands;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Runtime;
using Rhino.Input.Custom;
using Rhino.Input;
using Point = Rhino.Geometry.Point;
using ObjectType = Rhino.DocObjects.ObjectType;

internal static partial class CurveUtilities
{
	/// <summary>
	/// Each shreds1 curve is split against all of shreds2 plus every other shreds1 curve, and the
	/// result keeps shreds1's order. For example, with three curves and null shreds2, curve 0 is
	/// cut only by curves 1 and 2.
	/// </summary>
	internal static List<List<Curve>> SplitCurveGroups(List<Curve> shreds1, double tol, double groupStep, bool splitAtVertices, List<Curve> shreds2)
	{
		List<List<Curve>> rings = new List<List<Curve>>();
		for (int i = 0; i < shreds1.Count; i++)
		{
			List<Curve> shredsCompared = new List<Curve>();
			if (shreds2 != null)
				shredsCompared.AddRange(shreds2);
			for (int j = 0; j < shreds1.Count; j++)
			{
				if (j != i)
					shredsCompared.Add(shreds1[j]);
			}
			rings.Add(SplitCurveAtIntersections(shreds1[i], shredsCompared, tol, groupStep, splitAtVertices));
		}

		return rings;
	}



	//CURVE UTILITIES//

	internal static Rhino.Commands.Result DivideAndJoinCommand(RhinoDoc doc)
	{
		// Prompts for two curves, each prompt carrying the same integer option, divides each curve
		// by a count, and adds zigzag lines between their division points to the document.
		GetObject getR = new GetObject();
		int iR = 25;
		OptionInteger optR = new OptionInteger(iR);
		int optN = getR.AddOptionInteger(StringTable.hdl(9773), ref optR);
		getR.GeometryFilter = ObjectType.Curve;
		getR.SetCommandPrompt(StringTable.hdl(9864));
		int lastOption = optN;
		// GetMultiple returns Option whenever the user edits the count, so the loop keeps
		// prompting until a curve is picked or the command ends.
		GetResult res = getR.GetMultiple(1, 1);
		while (res == Rhino.Input.GetResult.Option)
		{
			if (getR.Option().Index == lastOption)
				iR = optR.CurrentValue;
			res = getR.GetMultiple(1, 1);
		}
		if (getR.CommandResult() != Rhino.Commands.Result.Success)
			return getR.CommandResult();
		// firstCount freezes the count in effect when the first curve was picked; the second
		// prompt may still change iR.
		int firstCount = iR;
		Curve crv1 = getR.Object(0).Curve();
		// Disabling preselection makes the second prompt ask for a new pick instead of reusing the
		// first selection.
		getR.DisablePreSelect();
		getR.SetCommandPrompt(StringTable.hdl(9896));
		res = getR.GetMultiple(1, 1);
		while (res == Rhino.Input.GetResult.Option)
		{
			if (getR.Option().Index == lastOption)
				iR = optR.CurrentValue;
			res = getR.GetMultiple(1, 1);
		}
		if (getR.CommandResult() != Rhino.Commands.Result.Success)
			return getR.CommandResult();
		Curve crv2 = getR.Object(0).Curve();

		Point3d[] paramSpan1 = new Point3d[0];
		Point3d[] paramSpan2 = new Point3d[0];
		// With ends included, DivideByCount returns count+1 points on an open curve and count
		// points on a closed one.
		crv1.DivideByCount(firstCount, true, out paramSpan1);
		crv2.DivideByCount(iR, true, out paramSpan2);

		// Zigzag: even points of the first curve link to odd points of the second and back to the
		// next even point. Both curves are divided with the same count, since firstCount equals
		// iR before the second pick changes it. A closed curve's division has no end point, so its
		// last index wraps to its start.
		for (int i = 0; i < Math.Min(iR, firstCount); i += 2)
		{
			doc.Objects.AddLine(paramSpan1[i], paramSpan2[(i + 1) % paramSpan2.Length]);
			// Keeps the return link inside both counts. With both counts 25 on open curves, the
			// last pass has i = 24: it links paramSpan1[24] to paramSpan2[25], and since 26 > 25
			// it adds no return line.
			if (i + 2 <= firstCount && i + 1 < iR)
			{
				doc.Objects.AddLine(paramSpan2[i + 1], paramSpan1[(i + 2) % paramSpan1.Length]);
			}
		}

		return Rhino.Commands.Result.Success;
	}
	/// <summary>
	/// Wraps the circle as a full-turn arc so that ArcToPolyline's circle branch spaces the points
	/// evenly.
	/// </summary>
	internal static Polyline CircleToPolyline(Circle c, int N, double d)
	{
		return ArcToPolyline(new Arc(c, Math.PI * 2.0), N, d);
	}

	internal static Polyline ArcToPolyline(Arc ar, int minSegments, double maxTolerance)
	{
		// Arcs shorter than maxTolerance yield null, so callers must handle a null polyline.
		if (ar.Length < maxTolerance)
			return null;
		Interval domain = ar.AngleDomain;

		// Step angle whose chord sags by exactly maxTolerance, from sagitta = r(1 - cos(θ/2)).
		// Example: r = 10 and tol = 0.1 give θ = 2·acos(0.99) ≈ 0.283 rad. The sign follows the
		// direction of the angle domain.
		double currAngle = 2 * Math.Acos(1 - maxTolerance / ar.Radius) * (domain.Max > domain.Min ? 1 : -1);
		double angle = currAngle;
		double eps = domain.Min;
		// Truncated segment count, never below minSegments. A quarter arc (≈1.571 rad) with that
		// 0.283 step gives 1 + 5.55, so n = 6.
		int n = Math.Max((int)(1 + ar.Angle / angle), minSegments);

		if (ar.IsCircle)
		{
			// Full circles get at least 8 segments, spaced evenly over the whole turn.
			n = Math.Max(n, Math.Max(minSegments, 8));
			angle = ZenviNia.valleBex.TWOPI / n;
		}
		else
		{
			// With two segments, the start, midpoint and end points give the result directly.
			if (n == 2)
			{
				Polyline ln = new Polyline();
				ln.Add(ar.StartPoint);
				ln.Add(ar.MidPoint);
				ln.Add(ar.EndPoint);
				return ln;
			}

			Interval dom = ar.AngleDomain;
			angle = dom.Length / n;
		}
		Polyline ll = new Polyline();
		ll.Add(ar.StartPoint);

		// Interior points step from the domain start. The exact EndPoint is appended afterwards,
		// so accumulated angle error cannot move the last vertex.
		for (int i = 1; i < n; i++)
		{
			ll.Add(ar.PointAt(eps + i * angle));
		}
		ll.Add(ar.EndPoint);
		return ll;
	}

	/// <summary>
	/// Rebuilds each segment as a line, a three-point arc or a copy. Each piece starts at the end
	/// of the one before, so the result stays connected.
	/// </summary>
	internal static PolyCurve SimplifyPolyCurve(PolyCurve pc, double tol, double AngleTol)
	{
		PolyCurve simplified = new PolyCurve();
		Point3d endPoint = pc.PointAtStart;
		for (int i = 0; i < pc.SegmentCount; i++)
		{
			Arc tempArc = Arc.Unset;
			Curve iCrv = pc.SegmentCurve(i);
			// The arc from TryFitArc only decides which case applies; the appended arc is rebuilt
			// through endPoint, the segment's mid-parameter point and its end.
			if (IsNearlyLinear(iCrv, tol))
				simplified.Append(new Line(endPoint, iCrv.PointAtEnd));
			else if (TryFitArc(iCrv, tol, out tempArc))
				simplified.Append(new Arc(endPoint, iCrv.PointAt(iCrv.Domain.Mid), iCrv.PointAtEnd));
			else
			{
				Curve newCrv = iCrv.DuplicateCurve();
				newCrv.SetStartPoint(endPoint);
				simplified.Append(newCrv);
			}
			endPoint = iCrv.PointAtEnd;
		}
		return simplified;
	}

	internal static Curve InterpolateSegmentsCurve(PolyCurve pc, double tol, double AngleTol)
	{
		// Half the tolerance serves both as the sample-check distance and as the final fitting
		// tolerance.
		double mid = tol / 2.0;
		int count = pc.SegmentCount;
		List<Curve> segments = new List<Curve>(count);
		for (int i = 0; i < count; i++)
			segments.Add(pc.SegmentCurve(i));
		// Every segment starts with 4 spans, and a span count only changes by doubling.
		var spanCount = Enumerable.Repeat(4, count).ToList();
		Point3d endPoint = pc.PointAtStart;
		for (int n = 0; n < 6; n++)
		{
			List<Point3d> pts = new List<Point3d>();
			pts.Add(endPoint);
			for (int q = 0; q < count; q++)
			{
				Curve curve = segments[q];
				// Skip(1) drops each segment's start point, which repeats the previous segment's
				// end.
				pts.AddRange(curve.DivideByCount(spanCount[q], true).Skip(1).Select(r => curve.PointAt(r)));
			}
			Curve curveInterpolated = Curve.CreateInterpolatedCurve(pts, 3);
			if (curveInterpolated == null)
				return null;
			bool allWithinTolerance = true;
			for (int i = 0; i < count; i++)
			{
				Curve crv = segments[i];
				// Dividing into twice the spans puts the odd indices halfway between the
				// interpolation samples. With 4 spans, t[1], t[3], t[5] and t[7] are checked.
				int pointCount = spanCount[i] * 2;
				double[] t = crv.DivideByCount(pointCount, true);
				for (int j = 1; j < t.Length; j += 2)
				{
					double param = t[j], close = 0;
					Point3d pt = crv.PointAt(param);
					// ClosestPoint fails when no curve point lies within mid. The segment's span
					// count then doubles for the next round, and the rest of that segment's checks
					// are skipped.
					if (!curveInterpolated.ClosestPoint(pt, out close, mid))
					{
						spanCount[i] = pointCount;
						allWithinTolerance = false;
						break;
					}
				}
			}
			// Any failed segment triggers another round. After six rounds, 4 spans can grow to
			// 128; if checks still fail, the method returns null.
			if (!allWithinTolerance)
				continue;
			Curve c = FitCurveWithinTolerance(curveInterpolated, mid, AngleTol);
			// The fitted curve is preferred, with the plain interpolation as the fallback when
			// fitting returns null.
			return c == null ? curveInterpolated : c;
		}
		return null;
	}

	/// <summary>
	/// Inserts extra points so that no polyline edge is longer than five times its shortest edge,
	/// then snaps each new point onto the curve.
	/// </summary>
	internal static Polyline ResamplePolyline(Curve crv, double d, double minLength, double angleTol)
	{
		Polyline pln = CurveToPolyline(crv, d, minLength, angleTol);
		double shortestSegment = double.MaxValue;
		// pln must be non-null and non-empty here, because its first point is read directly.
		Point3d pt = pln[0], prev;
		prev = pt;
		foreach (Point3d pt1 in pln.Skip(1))
		{
			double v1 = pt1.DistanceTo(prev);
			if (v1 < shortestSegment)
				shortestSegment = v1;
			prev = pt1;
		}
		double tol = 5 * shortestSegment;
		double ml = 0.0;
		List<Point3d> pts = new List<Point3d>();
		pts.Add(pt);
		prev = pt;
		foreach (Point3d pt1 in pln.Skip(1))
		{
			double dist = pt1.DistanceTo(prev) / tol;
			if (dist > 1)
			{
				// Example: tol = 1 and an edge of length 3.4 give N = 4. Points are inserted at
				// 1/4, 2/4 and 3/4 of the edge, and each is moved to its closest curve point.
				int N = 1 + (int)dist;
				Vector3d vect = pt1 - prev;
				for (int i = 1; i < N; i++)
				{
					Point3d pt2 = prev + vect * (i / (double)N);
					crv.ClosestPoint(pt2, out ml);
					pt2 = crv.PointAt(ml);
					pts.Add(pt2);
				}
			}
			pts.Add(pt1);
			prev = pt1;
		}
		return new Polyline(pts);
	}
	/// <summary>
	/// Returns the curve's own polyline when it already is one. Otherwise it runs the smooth
	/// approximation, which yields a PolylineCurve, and extracts its vertices; the result is null
	/// when either step fails.
	/// </summary>
	internal static Polyline CurveToPolyline(Curve crv, double tol, double minLength, double angleTol)
	{
		if (crv == null)
			return null;
		Polyline pl = new Polyline();
		if (crv.TryGetPolyline(out pl))
			return pl;
		pl = new Polyline();
		pl.Add(crv.PointAtStart);
		Curve c = null;
		c = ApproximateCurve(crv, tol, minLength, angleTol, true, double.NaN);
		if (c == null)
			return null;
		if (c.TryGetPolyline(out pl))
			return pl;
		return null;
	}
	/// <summary>
	/// Both overloads start at the curve's own start point; this one passes NaN, so arcs have no
	/// radius limit.
	/// </summary>
	internal static Curve ApproximateCurve(Curve crv, double tol, double minLength, double angleTol, bool smooth)
	{
		return ApproximateCurveCore(crv, tol, minLength, angleTol, crv.PointAtStart, smooth, double.NaN);
	}
	internal static Curve ApproximateCurve(Curve crv, double tol, double minLength, double angleTol, bool smooth, double maxRadius)
	{
		return ApproximateCurveCore(crv, tol, minLength, angleTol, crv.PointAtStart, smooth, maxRadius);
	}
	/// <summary>
	/// Falls back to comparing length with chord length. With tol = 0.01, a curve passes only if
	/// its length exceeds the chord by less than 0.00001.
	/// </summary>
	internal static bool IsNearlyLinear(Curve crv, double tol)
	{
		if (crv.IsLinear(tol))
			return true;
		Point3d pt0 = crv.PointAtStart, pt1 = crv.PointAtEnd;
		Line line = new Line(pt0, pt1);
		// For arc curves, the analytic arc length is compared first.
		if (crv as ArcCurve != null)
		{
			Arc a = ((ArcCurve)crv).Arc;
			// An arc whose length is close to its chord is accepted as a straight run. The 1000
			// factor makes this test far stricter than tol.
			if (Math.Abs(a.Length - line.Length) * 1000 < tol)
				return true;
		}
		if (Math.Abs(crv.GetLength() - line.Length) * 1000 < tol)
			return true;
		return false;
	}

	private static Curve ApproximateCurveCore(Curve crv, double tol, double minLength, double angleTol, Point3d startPoint, bool smooth, double maxRadius)
	{
		bool linear = IsNearlyLinear(crv, tol);
		if (linear)
		{
			return new LineCurve(crv.PointAtStart, crv.PointAtEnd);
		}

		// Smooth mode always returns a PolylineCurve, whose vertices come from SubdivideSegment.
		if (smooth)
		{
			Polyline polyline = new Polyline();
			polyline.Add(crv.PointAtStart);
			if (crv as PolyCurve != null)
			{
				PolyCurve pc = (PolyCurve)crv;
				for (int i = 0; i < pc.SegmentCount; i++)
				{
					Curve iCrv = pc.SegmentCurve(i);
					// A skipped short segment adds no points, so the next kept segment's points
					// join straight from the last kept vertex.
					if (GetCurveLength(iCrv, tol) < minLength)
						continue;
					Polyline pl = new Polyline();
					pl.Add(iCrv.PointAtStart);
					SubdivideSegment(iCrv, pl, tol, minLength, angleTol, iCrv.Domain.Min, iCrv.Domain.Max, iCrv.PointAtStart, iCrv.PointAtEnd);

					// Skip(1) avoids repeating the shared start vertex.
					if (pl.Count > 1)
						polyline.AddRange(pl.Skip(1));
				}
				return new PolylineCurve(polyline);
			}

			SubdivideSegment(crv, polyline, tol, minLength, angleTol, crv.Domain.Min, crv.Domain.Max, crv.PointAtStart, crv.PointAtEnd);
			
				return new PolylineCurve(polyline);
		}

		Arc arc;
		// The whole curve as one arc is tried first; an arc over maxRadius is split instead.
		if (TryFitArc(crv, tol, out arc))
		{
			if (!double.IsNaN(maxRadius) && arc.Radius > maxRadius)
				return SplitIntoArcs(crv, tol, maxRadius);
			else
				return new ArcCurve(arc);
		}

		//if its not an arc, seperate the pieces into linear and arc-like segments, append the converted arcs  
	
		PolyCurve pc1 = crv as PolyCurve;
		List<Curve> segments = new List<Curve>();
		if (pc1 != null)
		{
			// The duplicate protects the caller's curve. RemoveNesting flattens nested polycurves
			// so that every SegmentCurve is a single piece.
			pc1 = pc1.DuplicatePolyCurve();
			pc1.RemoveNesting();
			// previousEnd carries the last emitted end point, so every replacement segment starts
			// where the previous one ended.
			Point3d previousEnd = startPoint;
			for (int i = 0; i < pc1.SegmentCount; i++)
			{
				Curve iCrv = pc1.SegmentCurve(i);
				// Tests run from cheapest to most costly: strictly linear, within tol of its
				// chord, a true arc, and finally the recursive approximation.
				if (iCrv.IsLinear(tol))
				{
					segments.Add(new LineCurve(previousEnd, iCrv.PointAtEnd));
					previousEnd = iCrv.PointAtEnd;
				}
				else if (GetMaxCurveDistance(new LineCurve(previousEnd, iCrv.PointAtEnd), iCrv, tol) < tol)
				{
					segments.Add(new LineCurve(previousEnd, iCrv.PointAtEnd));
					previousEnd = iCrv.PointAtEnd;
				}
				else if (iCrv.IsArc(tol))
				{
					// The arc is rebuilt through previousEnd so that it meets the piece before it.
					arc = new Arc(previousEnd, iCrv.PointAt(iCrv.Domain.Mid), iCrv.PointAtEnd);
					if (!double.IsNaN(maxRadius) && arc.Radius > maxRadius)
					{
						PolyCurve pcs = SplitIntoArcs(iCrv, tol, maxRadius);
						for (int k = 0; k < pcs.SegmentCount; k++)
							segments.Add(pcs.SegmentCurve(k));
					}
					else
						segments.Add(new ArcCurve(arc));
					previousEnd = iCrv.PointAtEnd;
				}
				else
				{
					PolyCurve pc0 = new PolyCurve();
					AppendApproximatedSegments(iCrv, pc0, tol, angleTol, iCrv.Domain.Min, iCrv.Domain.Max, previousEnd, iCrv.PointAtEnd, maxRadius, minLength);
					for (int k = 0; k < pc0.SegmentCount; k++)
						segments.Add(pc0.SegmentCurve(k));
					previousEnd = pc0.PointAtEnd;
				}
			}
			// Only the first joined curve is returned.
			Curve[] cres = Curve.JoinCurves(segments, tol);
			if (cres == null || cres.Length < 1)
				return null;
			return cres[0];
		}

		double len = crv.GetLength();
		// Try and convert as much of the curve into arcs and lines as possible
		pc1 = crv.ToArcsAndLines(tol, angleTol, minLength, len);
		if (pc1 != null && pc1.IsValid)
			return pc1;

		pc1 = new PolyCurve();
		// A closed curve starts and ends at startPoint; if the pieces leave a gap, the end is
		// moved onto the start.
		if (crv.IsClosed)
		{
			AppendApproximatedSegments(crv, pc1, tol, angleTol, crv.Domain.Min, crv.Domain.Max, startPoint, startPoint, maxRadius, minLength);
			if (!pc1.IsClosed)
				pc1.SetEndPoint(pc1.PointAtStart);
		}
		else
		{
			AppendApproximatedSegments(crv, pc1, tol, angleTol, crv.Domain.Min, crv.Domain.Max, startPoint, crv.PointAtEnd, maxRadius, minLength);
			// If nothing was appended, a single three-point arc (or split arcs) stands in for the
			// curve.
			if (pc1.SegmentCount == 0)
			{
				Point3d pt0 = crv.PointAtStart;
				arc = new Arc(pt0, crv.PointAt(crv.Domain.Mid), crv.PointAtEnd);
				if (!double.IsNaN(maxRadius) && arc.Radius > maxRadius)
				{
					PolyCurve pc0 = SplitIntoArcs(crv, tol, maxRadius);
					for (int i = 0; i < pc0.SegmentCount; i++)
						pc1.Append(pc0.SegmentCurve(i));
				}
				else
					pc1.Append(arc);
			}
		}
		return pc1;
	}

	/// <summary>
	/// Approximates the parameter range [start, end] from pt0 to pt1 and returns the parameter
	/// where it stopped, so a caller's second recursive call continues from exactly there.
	/// </summary>
	private static double AppendApproximatedSegments(Curve crv, PolyCurve pc, double tol, double angleTol, double start, double end, Point3d pt0, Point3d pt1, double maxRadius, double minLength)
	{
		Interval domain = crv.Domain;
		// One step is 1/1000 of the domain; it both skips breaks too close to start and samples
		// tangents on either side of a break.
		double step = domain.Length / 1000.0;
		double startParam = 0;
		double param = (start + end) / 2.0;
		if (crv.GetNextDiscontinuity(Continuity.C1_continuous, start + step, end, out startParam))
		{
			if (end - startParam > step)
			{
				Curve c = crv.DuplicateCurve().Trim(start, startParam);
				if (c != null)
				{
					double cLen = c.PointAtStart.DistanceTo(c.PointAtEnd);
					bool complete = true;
					// Moves on to later C1 breaks while the chord from start to the break is under
					// tol, so tiny first pieces are not split off.
					while (cLen < tol)
					{
						if (!crv.GetNextDiscontinuity(Continuity.C1_continuous, startParam + step, end, out startParam))
						{
							complete = false;
							break;
						}
						c = crv.DuplicateCurve().Trim(start, startParam);
						if (c == null)
						{
							complete = false;
							break;
						}
						cLen = c.PointAtStart.DistanceTo(c.PointAtEnd);
					}
					c = crv.Trim(startParam, end);
					double d1 = c.GetLength();
					if (complete && d1 > tol)
					{
						Vector3d v1 = crv.TangentAt(startParam - step);
						Vector3d v2 = crv.TangentAt(startParam + step);
						// A split happens only at a real kink, where the tangents just before and
						// after the break are not parallel within angleTol. Both halves then share
						// pt2.
						if (v1.IsParallelTo(v2, angleTol) != 1)
						{
							Point3d pt2 = crv.PointAt(startParam);
							startParam = AppendApproximatedSegments(crv, pc, tol, angleTol, start, startParam, pt0, pt2, maxRadius, minLength);
							return AppendApproximatedSegments(crv, pc, tol, angleTol, startParam, end, pt2, pt1, maxRadius, minLength);
						}
					}
				}
			}
		}

		// Trims only when the range differs from the full domain by more than 0.00001.
		Curve c3 = crv.DuplicateCurve();
		if (Math.Abs(start - c3.Domain.Min) > 0.00001 || Math.Abs(end - c3.Domain.Max) > 0.00001)
			c3 = c3.Trim(start, end);
		double clen = c3.GetLength();
		Point3d pt = crv.PointAt(param);
		// This three-point arc through the mid-parameter point is the candidate used by every
		// later test.
		Arc arc = new Arc(pt0, pt, pt1);
		// Pieces shorter than 2·minLength end the recursion: they become an arc, or a line when
		// the three points give no valid arc.
		if (clen < 2 * minLength)
		{
			if (arc.IsValid)
				AppendArcSegments(pc, arc, tol, maxRadius);
			else
				pc.Append(new Line(pt0, pt1));
			return end;
		}

		// Line shortcuts apply only to open curves.
		if (!crv.IsClosed)
		{
			Line line = new Line(pt0, pt1);
			if (c3.IsLinear(tol))
			{
				// A collinear run is merged: if pt0 lies within tol of the line from the previous
				// segment's start to pt1, the previous line is extended instead of adding a new
				// one.
				if (pc.SegmentCount > 0)
				{
					Curve segment = pc.SegmentCurve(pc.SegmentCount - 1);
					if (segment.IsLinear(tol))
					{
						Line l2 = new Line(segment.PointAtStart, pt1);
						if ((pt0.DistanceTo(l2.ClosestPoint(pt0, true))) < tol
							&& pc.SetEndPoint(pt1))
						{
							line = Line.Unset;
						}
					}
				}
				if (line.IsValid)
					pc.Append(new LineCurve(line));
				return end;
			}

			if (GetMaxCurveDistance(new LineCurve(line), c3, tol) < tol)
			{
				pc.Append(line);
				return end;
			}
		}

		Arc fitted = Arc.Unset;
		// A range narrower than two steps is accepted as an arc anyway, so the halving always
		// stops.
		if (TryFitArc(c3, tol, out fitted) || (end - start < 2 * step))
		{
			Arc aNext;
			if (pc.SegmentCount > 0)
			{
				if (pc.SegmentCurve(pc.SegmentCount - 1).TryGetArc(out aNext, tol))
				{
					// When the previous arc shares this arc's center within tol, the previous arc
					// is extended to pt1 instead.
					if (aNext.Center.DistanceTo(arc.Center) < tol && pc.SetEndPoint(pt1))
						arc = Arc.Unset;
				}
			}
			if (arc.IsValid)
			{
				AppendArcSegments(pc, arc, tol, maxRadius);
				return end;
			}
		}

		// Second chance for the arc: the tangents must match at both ends and the piece must
		// deviate from the arc by less than tol.
		Vector3d tanS = arc.TangentAt(arc.StartAngle);
		Vector3d tanE = arc.TangentAt(arc.EndAngle);
		if ((tanS.IsParallelTo(c3.TangentAtStart, angleTol) == 1) && (tanE.IsParallelTo(c3.TangentAtEnd, angleTol) == 1) //is tangenty
			&& (GetMaxCurveDistance(new ArcCurve(arc), c3, tol) < tol))
		{
			if (pc.SegmentCount > 0)
			{
				Curve asegg = pc.SegmentCurve(pc.SegmentCount - 1);
				Arc aseg = Arc.Unset;
				if (asegg.TryGetArc(out aseg, tol))
				{
					if (aseg.Center.DistanceTo(arc.Center) < tol && pc.SetEndPoint(pt1))
						arc = Arc.Unset;
				}
			}
			if (arc.IsValid)
				AppendArcSegments(pc, arc, tol, maxRadius);
			return end;
		}

		// Otherwise the range is halved at param, and the first half's returned parameter starts
		// the second half.
		param = AppendApproximatedSegments(crv, pc, tol, angleTol, start, param, pt0, pt, maxRadius, minLength);
		return AppendApproximatedSegments(crv, pc, tol, angleTol, param, end, pt, pt1, maxRadius, minLength);
	}
	/// <summary>
	/// With a NaN maxRadius the arc is appended as is; otherwise an arc above maxRadius is replaced
	/// by the pieces from SplitIntoArcs.
	/// </summary>
	private static void AppendArcSegments(PolyCurve pc, Arc ar, double tol, double maxRadius)
	{
		if (double.IsNaN(maxRadius))
		{
			pc.Append(ar);
			return;
		}

		if (ar.Radius > maxRadius)
		{
			PolyCurve pc0 = SplitIntoArcs(new ArcCurve(ar), tol, maxRadius);
			for (int j = 0; j < pc0.SegmentCount; j++)
				pc.Append(pc0.SegmentCurve(j));
		}
		else
			pc.Append(ar);
	}
}
