/*
 * Turns closed Brep solids into Rhino Extrusion objects by finding two parallel planar faces whose
 * boundary loops match after a translation or a projection, then building a profile in the base
 * face's plane and a path to the opposite face. CreateExtrusionFromBrep works on a copy of the
 * solid. It gives every face a plane, pairs faces, checks the side faces, and then tries four
 * strategies in turn, returning the first valid extrusion. ConvertBrepsToExtrusions is the
 * interactive command: it checks each selected solid against a rebuilt extruded brep and replaces
 * document objects. The remaining helpers cap holes, fit planes, and extrude loops or faces into
 * breps, with small nested classes holding per-face data and options.
 */
using ZenviNia;
using ZenviNia.Ifc;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using System;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino;

internal static class ExtrusionBuilder
{
	/// <summary>
	/// Tries three ways to get a plane, each stricter in its fallback: the face's own plane, the
	/// plane after shrinking the face to its trims, and a plane fitted to the outer loop. The
	/// fitted plane is only accepted when the whole face lies within tolerance of it. Returns
	/// Plane.Unset when every attempt fails.
	/// </summary>
	internal static Plane GetFacePlane(BrepFace face, double tolerance)
	{
		Plane plane = Plane.Unset;
		if (!face.TryGetPlane(out plane, tolerance))
		{
			// Shrinking changes the face inside its owning brep, not a copy. It trims the
			// underlying surface to the trimmed region, which can let the second TryGetPlane
			// succeed.
			face.ShrinkFace(BrepFace.ShrinkDisableSide.ShrinkAllSides);
			if (!face.TryGetPlane(out plane, tolerance))
			{
				Curve cu = face.OuterLoop.To3dCurve();
				if (null == cu)
					return Plane.Unset;
				plane = CurveUtilities.GetCurvePlane(cu, tolerance);
				if (!plane.IsValid)
					return Plane.Unset;
				// The box is measured in plane coordinates, so Min.Z and Max.Z are signed
				// distances from the plane. For example, with tolerance 0.01 a face bulging 0.02
				// off the fitted plane is rejected.
				BoundingBox bb = face.GetBoundingBox(plane);
				if (Math.Abs(bb.Min.Z) > tolerance || Math.Abs(bb.Max.Z) > tolerance)
					return Plane.Unset;
			}
		}
		return plane;
	}
	/// <summary>
	/// Brep.CreateEdgeSurface accepts at most four curves. When more are given, consecutive curves
	/// that continue in the same direction are merged into polycurves; for example, six segments
	/// where 1–2 and 4–5 run straight on become four bundles. Returns null if there are still more
	/// than four.
	/// </summary>
	internal static Brep CreateEdgeSurfaceFromCurves(List<Curve> curves, double tolerance)
	{
		if (curves.Count > 4)
		{
			List<Curve> res = new List<Curve>();
			PolyCurve crvBundle = new PolyCurve();
			crvBundle.Append(curves[0]);
			foreach (Curve c in curves.Skip(1))
			{
				// IsParallelTo returns 1 only for same-direction tangents, -1 for opposite and 0
				// otherwise, so a reversal starts a new bundle. The tolerance argument is read as
				// an angle in radians here.
				if (c.TangentAtStart.IsParallelTo(crvBundle.TangentAtEnd, tolerance) == 1)
					crvBundle.Append(c);
				else
				{
					res.Add(crvBundle);
					crvBundle = new PolyCurve();
					crvBundle.Append(c);
				}
			}
			// The last open bundle is flushed after the loop. The last bundle is never joined to
			// the first one, even when it continues into it.
			res.Add(crvBundle);
			curves = res;
		}
		if (curves.Count <= 4)
			return Brep.CreateEdgeSurface(curves);
		return null;
	}
	/// <summary>
	/// Works on a duplicate, so the source brep is left unchanged. Faces are split at tangent kinks
	/// and shrunk before Compact drops the unused surfaces and curves.
	/// </summary>
	internal static Brep CleanBrep(Brep source, double tolerance)
	{
		Brep brep = source.DuplicateBrep();
		brep.Faces.SplitFacesAtTangents();
		brep.Faces.ShrinkFaces();
		brep.Compact();
		return brep;
	}
	/// <summary>
	/// For a manifold brep, each inner loop made of a single trim is treated as a hole bored by one
	/// neighbouring face. That neighbour becomes a closed plug brep, made either by planar capping
	/// or, for ruled NURBS faces, by extruding the projected loop. Returns the hole-free copy at
	/// index 0 followed by the plugs, or null when the brep is non-manifold, any plug fails, or
	/// RemoveHoles fails.
	/// </summary>
	internal static List<Brep> CapHoleBreps(Brep source, double tolerance)
	{
		if (source.IsManifold)
		{
			Brep brep = source.DuplicateBrep();
			// Holds the loop indices already handled, so the loop at the far end of the same plug,
			// such as the bottom opening of a through-hole, is not processed a second time.
			HashSet<int> hashSet = new HashSet<int>();
			List<Brep> res = new List<Brep>();

			for (int j = 0; j < brep.Faces.Count; j++)
			{
				BrepFace face = brep.Faces[j];
				if (face.Loops.Count <= 1)
					continue;

				for (int i = 0; i < face.Loops.Count; i++)
				{
					BrepLoop loop = face.Loops[i];
					if (!hashSet.Contains(loop.LoopIndex) && loop.LoopType != BrepLoopType.Outer && loop.Trims.Count == 1)
					{
						int[] af = loop.Trims[0].Edge.AdjacentFaces();
						// On a manifold brep the loop's edge has two adjacent faces; this picks
						// the one that is not the current face.
						BrepFace bf = brep.Faces[af[0] == face.FaceIndex ? af[1] : af[0]];
                        Brep brepFace = null;
                        brepFace = bf.ToBrep();
						// CapPlanarHoles returns null when the open boundary of the neighbour
						// cannot be closed with planar caps, for example when an opening is not
						// planar.
						Brep bc = brepFace.CapPlanarHoles(tolerance);
						if (bc == null)
						{
							if (bf.UnderlyingSurface() is NurbsSurface nbl)
							{
								int degU = nbl.Degree(0);
								int degV = nbl.Degree(1);
								// A degree of 1 in either direction means straight rulings in that
								// direction, so the loop can be swept along a straight edge of the
								// face.
								if (degU == 1 || degV == 1)
								{
									Curve cL = loop.To3dCurve();
									foreach (int i2 in bf.AdjacentEdges())
									{
										BrepEdge be = source.Edges[i2];
										if (be.IsLinear(tolerance))
										{
											// The plane is perpendicular to this straight edge, so
											// the Z range of the face's bounding box measured in
											// it is the face's extent along the edge.
											Plane p = new Plane(be.PointAtStart, be.PointAtEnd - be.PointAtStart);
											BoundingBox bb = bf.GetBoundingBox(p);
											// The box grows by one twentieth of its diagonal on
											// every side; for example, a diagonal of 10 adds 0.5.
											// This makes the plug reach slightly past both ends of
											// the face.
											bb.Inflate(bb.Diagonal.Length / 20);
											p = new Plane(bb.Min, p.Normal);
											if (cL.Transform(Transform.PlanarProjection(p)))
											{
												// The extrusion length is the inflated Z span,
												// measured along the plane normal from the projected
												// loop.
												bc = Surface.CreateExtrusion(cL, p.Normal * (bb.Max.Z - bb.Min.Z)).ToBrep();
												bc = bc.CapPlanarHoles(tolerance);
												break;
											}
										}
									}
								}
							}
							// A single plug that cannot be built makes the whole method return
							// null instead of a partial list.
							if (null == bc)
								return null;
							brepFace = bc;
						}
						else
						{
                            brepFace = bc;
                        }
						// Marks every loop that uses any edge of the plug face, which covers both
						// openings of a through-hole.
						foreach (int i2 in bf.AdjacentEdges())
						{
							foreach (int ti in brep.Edges[i2].TrimIndices())
							{
								BrepTrim bt = source.Trims[ti];
								if (!hashSet.Contains(bt.Loop.LoopIndex))
									hashSet.Add(bt.Loop.LoopIndex);
							}
						}
						res.Add(brepFace);
					}
				}
			}
			// RemoveHoles drops the inner loops from the copy. The result goes first in the list
			// so callers can find the main body at index 0.
			Brep bres = brep.RemoveHoles(tolerance);
			if (bres != null)
			{
				res.Insert(0, bres);
				return res;
			}
		}
		return null;
	}
	/// <summary>
	/// Pairs a face with its plane and takes a snapshot of its adjacent face indices when it is
	/// constructed.
	/// </summary>
	internal class PlanarFace
	{
		internal BrepFace Face;
		internal Plane Plane = Plane.Unset;
		internal List<int> AdjacentFaceIndices = new List<int>();
		internal PlanarFace(BrepFace face, Plane plane)
		{
			Face = face;
			AdjacentFaceIndices.AddRange(face.AdjacentFaces());
			Plane = plane;
		}
	};
	/// <summary>
	/// Offset is the perpendicular separation from this face's plane to the opposite plane's
	/// origin, pointing toward the opposite face. For example, plane z=0 and opposite origin
	/// (3,4,10) give the closest point (3,4,0) and Offset (0,0,10).
	/// </summary>
	internal class ExtrusionFace : PlanarFace
	{
		internal BrepFace OppositeFace;
		internal Vector3d Offset = Vector3d.Unset;
		internal ExtrusionFace(BrepFace face, Plane plane, BrepFace oppositeFace, Plane oppositePlane) : base(face, plane)
		{
			Offset = oppositePlane.Origin - plane.ClosestPoint(oppositePlane.Origin);
			OppositeFace = oppositeFace;
		}
	};
	internal class ExtrusionOptions
	{
		internal double Tolerance;
		/// <summary>
		/// In radians, as expected by the IsParallelTo checks that use it.
		/// </summary>
		internal double AngleTolerance = 0.0017453292519943296;
		internal bool SortDescending;
		internal bool MergeCoplanar;
		/// <summary>
		/// NaN means no preferred depth. Otherwise candidate pairs are reordered by how close their
		/// offset length is to this value.
		/// </summary>
		internal double MaxOffset = double.NaN;
		internal IfcProfileDef ProfileDef;
		internal bool StackedFaces;

		internal ExtrusionOptions(double tolerance)
		{ Tolerance = tolerance; }
		internal ExtrusionOptions(ExtrusionOptions other)
		{
			Tolerance = other.Tolerance;
			SortDescending = other.SortDescending;
			MergeCoplanar = other.MergeCoplanar;
			MaxOffset = other.MaxOffset;
			ProfileDef = other.ProfileDef;
			StackedFaces = other.StackedFaces;
		}
	};
	/// <summary>
	/// Approximates each boundary loop with line segments. The loop with the largest bounding-box
	/// diagonal becomes Profile, and the rest go into InnerCurves in ascending length order.
	/// Example: diagonals 5, 12, 3 with lengths 15, 40, 9 give Profile = loop 1, then loop 0 is
	/// demoted and inserted, then loop 2 (length 9) goes before it, so InnerCurves = [loop 2, loop
	/// 0].
	/// </summary>
	internal class ProfileCurves
	{
		internal Curve Profile;
		internal List<Curve> InnerCurves = new List<Curve>();
		internal ProfileCurves(Curve[] curves, double tolerance, double angleTolerance)
		{
			Profile = CurveUtilities.ApproximateWithLineSegments(curves[0], tolerance, angleTolerance);
			// lncd follows the current Profile's length, so a demoted profile is inserted using
			// its own length rather than the new one's.
			double lncd = Profile.GetLength();
			List<double> lde = new List<double>();
			BoundingBox bb = Profile.GetBoundingBox(true);
			double md = bb.Diagonal.Length;
			for (int i = 1; i < curves.Length; i++)
			{
				Curve c1 = CurveUtilities.ApproximateWithLineSegments(curves[i], tolerance, angleTolerance);
				double cd = c1.GetLength();
				bb = c1.GetBoundingBox(true);
				if (bb.Diagonal.Length > md)
				{
					md = bb.Diagonal.Length;
					Curve ct = Profile;
					double l = lncd;
					Profile = c1;
					lncd = cd;
					c1 = ct;
					cd = l;
				}
				int j = 0;
				for (; j < InnerCurves.Count; j++)
				{
					// lde is a parallel list of lengths used for insertion sorting. The strict
					// comparison keeps loops of equal length in arrival order.
					if (lde[j] > cd)
						break;
				}
				InnerCurves.Insert(j, c1);
				lde.Insert(j, cd);
			}
		}
	};
	/// <summary>
	/// Needs a valid closed solid with at least three faces and works on a duplicate. The passes
	/// run in order: pairs of parallel caps with translated matching loops; prisms with straight
	/// parallel side edges and possibly mitered caps; a retry without ProfileDef; and finally caps
	/// without a parallel partner, matched by projection along a side edge. Returns null when none
	/// yields a valid Extrusion.
	/// </summary>
	internal static Extrusion CreateExtrusionFromBrep(Brep source, ExtrusionOptions options, double tolerance)
	{
		if (source == null || !source.IsValid || source.Faces.Count < 3)
			return null;
		if (!source.IsSolid)
			return null;
		double adTOL = options.Tolerance;
		double angleTol = options.AngleTolerance;
		List<Plane> lp = new List<Plane>();
		Brep brep = source.DuplicateBrep();
		// Merging coplanar faces can turn a cap split into several pieces back into one face, so
		// the topology counts below can succeed.
		if (options.MergeCoplanar)
			brep.MergeCoplanarFaces(adTOL);
		brep.Faces.ShrinkFaces();

		for (int i = 0; i < brep.Faces.Count; i++)
		{
			Plane fp = Plane.Unset;
			BrepFace bf = brep.Faces[i];
			// A non-planar surface with a single loop can still be flat after trimming. Its edges
			// are joined, and a plane fitted to one closed loop is accepted when the face stays
			// within tolerance of it.
			if (!bf.TryGetPlane(out fp, tolerance) && bf.Loops.Count == 1)
			{
				fp = Plane.Unset;
				Curve[] cs = Curve.JoinCurves(bf.DuplicateFace(false).Edges, adTOL);
				if (cs.Length == 1)
				{
					fp = CurveUtilities.GetCurvePlane(cs[0], tolerance);
					if (fp.IsValid)
					{
						BoundingBox db = bf.GetBoundingBox(fp);
						if (Math.Abs(db.Min.Z) > tolerance || Math.Abs(db.Max.Z) > tolerance)
							fp = Plane.Unset;
					}
				}
			}
			// lp is indexed like brep.Faces, and Plane.Unset marks faces that are not planar.
			lp.Add(fp);
		}
		// ln collects candidate cap pairs, planarFaces every planar face that was examined, hs the
		// face indices already paired, and li planar faces without a parallel partner.
		List<ExtrusionFace> ln = new List<ExtrusionFace>();
		List<PlanarFace> planarFaces = new List<PlanarFace>();
		HashSet<int> hs = new HashSet<int>();
		List<int> li = new List<int>();
		for (int i = 0; i < lp.Count; i++)
		{
			if (hs.Contains(i))
				continue;

			Plane p = lp[i];
			if (!p.IsValid)
				continue;

			Vector3d v = p.ZAxis;
			List<int> li2 = new List<int>();
			for (int j = i + 1; j < lp.Count; j++)
			{
				Plane p2 = lp[j];
				if (p2.IsValid)
				{
					// A nonzero result accepts normals that are either parallel or antiparallel,
					// because opposite caps of a solid face away from each other.
					if (p2.ZAxis.IsParallelTo(v, angleTol) != 0)
						li2.Add(j);
				}
			}
			// Only the first parallel face after i is taken as its partner.
			int i3 = (li2.Count > 0 ? li2[0] : -1);
			int i0 = i, i1 = i3;
			BrepFace bf0 = brep.Faces[i0];
			BrepFace bf1 = (i1 >= 0 ? brep.Faces[i1] : null);
			// With StackedFaces, the face whose plane origin is lower in Z becomes the base, so
			// the path runs upward. The swap keeps i0/i1 and bf0/bf1 consistent.
			if (bf1 != null && options.StackedFaces && p.OriginZ > lp[i1].OriginZ)
			{
				bf1 = bf0;
				bf0 = brep.Faces[i1];
				p = lp[i1];
				i0 = i1;
				i1 = i;
			}
			planarFaces.Add(new PlanarFace(bf0, p));
			List<int> li3 = bf0.AdjacentEdges().ToList();
			List<int> li4 = bf0.AdjacentFaces().ToList();

			// A prism cap touches every face except itself and the opposite cap. For a box, 4
			// neighbours + 2 = 6 faces. Faces failing this test stay in planarFaces for the second
			// pass.
			if (li4.Count + 2 != brep.Faces.Count)
				continue;

			bool b = false;
			if (li2.Count == 0)
				li.Add(i);
			else if (li2.Count == 1)
			{
				// A single side face wraps the whole boundary, as on a cylinder. It is accepted if
				// ruled, or if its area equals perimeter × cap distance; for example, a circle of
				// length 6.283 and height 3 needs an area of about 18.85.
				if (li4.Count == 1)
				{
					BrepFace bf = brep.Faces[li4[0]];
					int degU = bf.Degree(0);
					int degV = bf.Degree(1);
					if (degU == 1 || degV == 1)
						b = true;
					else
					{
						double d1 = bf.DuplicateFace(true).GetArea(adTOL, adTOL);
						Curve[] cs = Curve.JoinCurves(li3.ConvertAll(ei => brep.Edges[ei]), adTOL);
						Point3d pt0 = lp[i1].Origin;
						if (cs != null && cs.Count() == 1)
						{
							double l = cs[0].GetLength();
							Point3d pt = p.ClosestPoint(pt0);
							if (Math.Abs(l * pt.DistanceTo(pt0) - d1) < adTOL)
								b = true;
						}
					}
				}
				else
				{
					// With several side faces, faces along straight base edges must be bilinear or
					// planar. Faces along curved edges must be ruled in one direction, or have
					// exactly two straight edges whose product with the curved edge length matches
					// their area.
					b = true;
					foreach (int ei in li3)
					{
						BrepEdge be = brep.Edges[ei];
						foreach (int fi in be.AdjacentFaces())
						{
							if (fi != bf0.FaceIndex)
							{
								BrepFace bf2 = brep.Faces[fi];
								int degU = bf2.Degree(0);
								int degV = bf2.Degree(1);
								if (CurveUtilities.IsNearlyLinear(be, adTOL))
								{
									if (degU != 1 || degV != 1)
									{
										Plane pl = Plane.WorldXY;
										if (!bf2.TryGetPlane(out pl, adTOL))
											b = false;
									}
								}
								else
								{
									if (degU != 1 && degV != 1)
									{
										b = false;
										int[] edgesIndex = bf2.AdjacentEdges();
										List<Line> lines = new List<Line>();
										foreach (int bei in edgesIndex)
										{
											BrepEdge edge = brep.Edges[bei];
											if (edge.IsLinear(adTOL))
												lines.Add(new Line(edge.PointAtStart, edge.PointAtEnd));
										}
										if (lines.Count == 2)
										{
											// Example: an arc edge of length 4 and straight edges
											// of length 2 accept a side face of area 8 within
											// adTOL.
											double a1 = AreaMassProperties.Compute(bf2.ToBrep()).Area;
											double d2 = be.GetLength() * lines[0].Length;
											if (Math.Abs(a1 - d2) < adTOL)
												b = true;
										}
									}
								}
							}
						}
					}
				}
				if (b)
				{
					// Reached only when exactly one partner exists, so i1 is a valid index and bf1
					// is not null.
					ln.Add(new ExtrusionFace(bf0, p, bf1, lp[i1]));
					hs.Add(i0);
					hs.Add(i1);
				}
			}
		}
		if (ln.Count < 1 && li.Count < 1)
			return null;
		// Keeps only pairs where some straight edge of the face gives an in-plane frame in which
		// the face's box matches the profile perimeter's width and height. That frame replaces
		// ef.Plane, so the profile's X axis follows the edge. The loop runs backward so RemoveAt
		// does not skip entries.
		if (options.ProfileDef != null)
		{
			BoundingBox boundingBox = options.ProfileDef.GetPerimeter(true, adTOL).GetBoundingBox(true);
			double boundingWidth = boundingBox.Max.Y - boundingBox.Min.Y;
			double boundingHeight = boundingBox.Max.X - boundingBox.Min.X;
			for (int i = ln.Count - 1; i >= 0; i--)
			{
				ExtrusionFace ef = ln[i];
				Brep faceBrep = ef.Face.ToBrep();
				Plane facePlane = ef.Plane;
				bool aligned = false;
				for (int j = 0; j < faceBrep.Edges.Count; j++)
				{
					BrepEdge edge = faceBrep.Edges[j];
					if (edge.IsLinear(adTOL))
					{
						Vector3d edgeDir = edge.PointAtEnd - edge.PointAtStart;
						Plane tmpPlane = new Plane(facePlane.Origin, edgeDir, Vector3d.CrossProduct(facePlane.ZAxis, edgeDir));
						BoundingBox tmpBoundingBox = faceBrep.GetBoundingBox(tmpPlane);
						double tmpWidth = tmpBoundingBox.Max.Y - tmpBoundingBox.Min.Y;
						double tmpHeight = tmpBoundingBox.Max.X - tmpBoundingBox.Min.X;
						if (Math.Abs(tmpWidth - boundingWidth) < adTOL && Math.Abs(tmpHeight - boundingHeight) < adTOL)
						{
							ef.Plane = tmpPlane;
							aligned = true;
							break;
						}
					}
				}
				if (!aligned)
					ln.RemoveAt(i);
			}
		}

		// LINQ ordering is stable, so the later MaxOffset and StackedFaces sorts take priority
		// while keeping the size order among ties.
		if (options.SortDescending)
			ln = ln.OrderByDescending(ef => ef.Face.GetBoundingBox(true).Diagonal.Length).ToList();
		else
			ln = ln.OrderBy(ef => ef.Face.GetBoundingBox(true).Diagonal.Length).ToList();

		if (!double.IsNaN(options.MaxOffset) && options.MaxOffset > adTOL)
			ln = ln.OrderBy(ef => Math.Abs(ef.Offset.Length - options.MaxOffset)).ToList();

		if (options.StackedFaces)
			ln = ln.OrderByDescending(ef => ef.Offset.Z).ToList();

		for (int i = 0; i < ln.Count; i++)
		{
			ExtrusionFace ob = ln[i];
			BrepFace bf0 = ob.Face;
			BrepFace bf1 = ob.OppositeFace;
			Plane p = ob.Plane;
			// The first join uses the default tolerance and the second rejoins the pieces at the
			// model tolerance.
			Curve[] cs0 = Curve.JoinCurves(bf0.DuplicateFace(false).DuplicateEdgeCurves());
			cs0 = Curve.JoinCurves(cs0, adTOL);
			if (cs0 == null || cs0.Length == 0)
				continue;

			Curve[] cs1 = Curve.JoinCurves(bf1.DuplicateFace(false).DuplicateEdgeCurves(), adTOL);
			// Both caps must have the same number of loops before the loops are compared.
			if (cs0.Length != cs1.Length)
				continue;

			ProfileCurves cc0 = new ProfileCurves(cs0, adTOL, angleTol);
			ProfileCurves cc1 = new ProfileCurves(cs1, adTOL, angleTol);

			// The opposite cap's loops are moved back by Offset onto the base plane, so matching
			// loops should coincide within adTOL.
			foreach (Curve c in cc1.InnerCurves)
				c.Translate(-ob.Offset);

			Curve c2 = cc0.Profile.DuplicateCurve();
			Curve c3 = cc1.Profile.DuplicateCurve();
			c3.Translate(-ob.Offset);

			if (!(CurveUtilities.GetMaxCurveDistance(c2, c3, adTOL) > adTOL))
			{
				bool b = true;
				// Inner loops are first compared in their length-sorted order. If a pair differs,
				// for example two equal-length holes in swapped order, an unordered match lets
				// each base loop claim the first unclaimed opposite loop within tolerance.
				for (int j = 0; j < cc0.InnerCurves.Count; j++)
				{
					c2 = cc0.InnerCurves[j];
					c3 = cc1.InnerCurves[j];
					if (CurveUtilities.GetMaxCurveDistance(c2, c3, adTOL) > adTOL)
					{
						b = false;
						break;
					}
				}
				if (!b)
				{
					b = true;
					List<Curve> remaining = new List<Curve>();
					remaining.AddRange(cc1.InnerCurves);
					for (int j = 0; j < cc0.InnerCurves.Count; j++)
					{
						bool found = false;
						c2 = cc0.InnerCurves[j];
						for (int k = 0; k < remaining.Count; k++)
						{
							c3 = remaining[k];
							if (CurveUtilities.GetMaxCurveDistance(c2, c3, adTOL) < adTOL)
							{
								remaining.RemoveAt(k);
								found = true;
								break;
							}
						}
						if (!found)
						{
							b = false;
							break;
						}
					}
				}
				if (b)
				{
					Curve c = cc0.Profile;
					List<Curve> lc = new List<Curve>();
					lc.AddRange(cc0.InnerCurves);
					{
						// The plane is moved to the point nearest the profile start. Its Y axis is
						// negated when Offset opposes the normal (IsParallelTo gives -1), so the
						// new normal points along the path. For example, normal (0,0,1) and Offset
						// (0,0,-5) flip Y, making Z (0,0,-1).
						Point3d pt = p.ClosestPoint(c.PointAtStart);
						Vector3d v = p.XAxis;
						Vector3d v0 = p.ZAxis;
						p = new Plane(pt, v, v0.IsParallelTo(ob.Offset, angleTol) * p.YAxis);
					}

					Extrusion res = new Extrusion();
					// Extrusion profiles must lie in world XY, so each curve is mapped from p into
					// WorldXY and flattened to drop residual Z before it is added.
					res.SetPathAndUp(p.Origin, p.Origin + ob.Offset, p.YAxis);
					Transform transform = Transform.ChangeBasis(Plane.WorldXY, p);
					c.Transform(transform);
					c = CurveUtilities.FlattenToXYPlane(c, adTOL);
					res.SetOuterProfile(c, true);
					for (int j = 0; j < lc.Count; j++)
					{
						lc[j].Transform(transform);
						Curve c4 = CurveUtilities.FlattenToXYPlane(lc[j], adTOL);
						res.AddInnerProfile(c4);
					}
					// An invalid result falls through to the next candidate pair.
					if (res.IsValid)
						return res;
				}
			}
		}
		// Second pass: for each planar face, look for a non-adjacent planar face where every edge
		// on neither face is straight and parallel. This describes a prism whose caps may be
		// oblique.
		for (int i = 0; i < planarFaces.Count; i++)
		{
			PlanarFace ma = planarFaces[i];
			{
				BrepFace bf = ma.Face;
				Plane plane = ma.Plane;
				HashSet<int> li2 = new HashSet<int>();

				foreach (int ei in bf.AdjacentEdges())
					li2.Add(ei);

				HashSet<int> li3 = new HashSet<int>();
				foreach (int fi in bf.AdjacentFaces())
					li3.Add(fi);
				// If the only neighbour is a surface of revolution, its profile must be a straight
				// line at equal distance from the axis at both ends, as on a cylinder wall.
				// Otherwise the whole method returns null.
				if (li3.Count == 1)
				{
					BrepFace bf1 = brep.Faces[li3.First()];
					if (brep.Surfaces[bf1.SurfaceIndex] is RevSurface rs)
					{
						Curve c = rs.Curve;
						Line line = rs.Axis;
						if (!CurveUtilities.IsNearlyLinear(c, tolerance))
							return null;
						Point3d pt = line.ClosestPoint(c.PointAtStart, false);
						Point3d pt2 = line.ClosestPoint(c.PointAtEnd, false);
						if (Math.Abs(c.PointAtStart.DistanceTo(pt) - c.PointAtEnd.DistanceTo(pt2)) > tolerance)
							return null;
					}
				}
				for (int j = 0; j < brep.Faces.Count; j++)
				{
					if (j == bf.FaceIndex || li3.Contains(j))
						continue;

					Plane p1 = lp[j];
					// A non-planar face here stops the search over the remaining faces for this
					// base face.
					if (!p1.IsValid)
						break;
					// After these two flips the far plane's normal points away from the base and
					// the base normal points toward the far plane, so both normals share one
					// direction.
					Point3d pt0 = Point3d.Unset;
					p1.RemapToPlaneSpace(plane.Origin, out pt0);
					if (pt0.Z > 0)
						p1 = new Plane(p1.Origin, p1.XAxis, -p1.YAxis);

					plane.RemapToPlaneSpace(p1.Origin, out pt0);
					if (pt0.Z < 0)
						plane = new Plane(plane.Origin, plane.XAxis, -plane.YAxis);

					HashSet<int> li4 = new HashSet<int>();

					foreach (int ei in brep.Faces[j].AdjacentEdges())
						li4.Add(ei);
					bool b1 = true;
					Vector3d v = Vector3d.Unset;
					Line axis = Line.Unset;
					// The first eligible edge defines the axis, and every later edge must be
					// parallel to it. Any curved side edge rejects the pair.
					for (int j2 = 0; j2 < brep.Edges.Count; j2++)
					{
						if (li2.Contains(j2) || li4.Contains(j2))
							continue;

						BrepEdge be = brep.Edges[j2];
						if (!be.IsLinear(adTOL))
						{
							b1 = false;
							break;
						}
						Vector3d vc = be.PointAtEnd - be.PointAtStart;
						if (v.IsValid)
						{
							if (vc.IsParallelTo(v, angleTol) == 0)
							{
								b1 = false;
								break;
							}
						}
						else
						{
							axis = new Line(be.PointAtStart, be.PointAtEnd);
							double l1 = 0;
							double l2 = 0;

							// The axis is cut to where its line meets both cap planes, so its
							// length is the true path length from cap to cap.
							Intersection.LinePlane(axis, plane, out l1);
							Intersection.LinePlane(axis, p1, out l2);
							axis = new Line(axis.PointAt(l1), axis.PointAt(l2));

							v = axis.To - axis.From;
						}
					}
					if (b1)
					{
						// p0 is perpendicular to the axis. Projecting the base loops onto it gives
						// the real cross-section, which differs from the cap outline when a cap is
						// mitered.
						Plane p0 = new Plane(axis.From, v);

						Transform transform = Transform.PlanarProjection(p0);
						Curve[] cs = bf.DuplicateFace(false).DuplicateEdgeCurves();
						Curve[] cs1 = null;
						if (cs.Length == 1)
							cs1 = new Curve[] { cs[0] };
						else
							cs1 = Curve.JoinCurves(cs, adTOL);
						List<Curve> lc1 = new List<Curve>();
						Curve c = cs1[0];
						c.Transform(transform);

						BoundingBox bbox = c.GetBoundingBox(p0);
						Vector3d sz = bbox.Diagonal;
						double d1 = sz.Length;

						for (int j1 = 1; j1 < cs1.Length; j1++)
						{
							Curve c1 = cs1[j1];
							c1.Transform(transform);

							bbox = c1.GetBoundingBox(p0);
							sz = bbox.Diagonal;

							// When a loop with a larger projected diagonal appears, the previous
							// outer loop is demoted to the inner list.
							if (sz.Length > d1)
							{
								lc1.Add(c);
								sz = bbox.Diagonal;
								d1 = sz.Length;
								c = c1;
							}
							else
								lc1.Add(c1);
						}
						// With ProfileDef set, p0 is rebuilt only if some straight boundary edge
						// gives a frame in which the projected outline's box matches the profile's
						// width and height. The plane and axis are then centred on that box. If
						// nothing matches, p0 stays Unset and this pair produces nothing.
						if (options.ProfileDef != null)
						{
							BoundingBox boundingBox = options.ProfileDef.GetBoundingBox(true, Transform.Identity, adTOL);
							double boundingWidth = boundingBox.Max.Y - boundingBox.Min.Y;
							double boundingHeight = boundingBox.Max.X - boundingBox.Min.X;
							Vector3d v1 = p0.ZAxis;
							Point3d origin = p0.Origin;
							p0 = Plane.Unset;

							for (int j1 = 0; j1 < cs.Length; j1++)
							{
								Curve c1 = cs[j1];
								c1.Transform(transform);
								if (c1.IsLinear(adTOL))
								{
									Vector3d vc = c1.PointAtEnd - c1.PointAtStart;
									Plane tmpPlane = new Plane(origin, vc, Vector3d.CrossProduct(v1, vc));
									BoundingBox tmpBoundingBox = c.GetBoundingBox(tmpPlane);
									double tmpWidth = tmpBoundingBox.Max.Y - tmpBoundingBox.Min.Y;
									double tmpHeight = tmpBoundingBox.Max.X - tmpBoundingBox.Min.X;
									if (Math.Abs(tmpWidth - boundingWidth) < adTOL && Math.Abs(tmpHeight - boundingHeight) < adTOL)
									{
										Point3d center = tmpBoundingBox.Center;
										// The X axis follows the matching edge and the origin is
										// the centre of the outline box, so the profile sits
										// centred on the path.
										p0 = new Plane(tmpPlane.PointAt(center.X, center.Y), vc, tmpPlane.YAxis);
										axis = new Line(tmpPlane.PointAt(center.X, center.Y), tmpPlane.PointAt(center.X, center.Y) + axis.Direction);
										double l1 = 0;
										double l2 = 0;

										Intersection.LinePlane(axis, plane, out l1);
										Intersection.LinePlane(axis, p1, out l2);
										axis = new Line(axis.PointAt(l1), axis.PointAt(l2));
										v = axis.To - axis.From;
										break;
									}
								}
							}
						}
						if (p0.IsValid)
						{
							Transform trx = Transform.ChangeBasis(Plane.WorldXY, p0);
							c.Transform(trx);
							Extrusion extr = new Extrusion();
							extr.SetPathAndUp(axis.From, axis.To, p0.YAxis);
							Curve a1 = CurveUtilities.FlattenToXYPlane(c, adTOL);
							extr.SetOuterProfile(a1, true);
							for (int j2 = 0; j2 < lc1.Count; j2++)
							{
								lc1[j2].Transform(trx);
								Curve a3 = CurveUtilities.FlattenToXYPlane(lc1[j2], adTOL);
								extr.AddInnerProfile(a3);
							}
							// The base plane's normal is expressed in p0 coordinates, with its
							// sign forced toward +Z. If the result is not along Z, the cap is
							// oblique and becomes the start miter normal; for example, a
							// perpendicular cap gives (0,0,1) and no miter.
							Point3d pt = Point3d.Unset;
							p0.RemapToPlaneSpace(p0.Origin + plane.ZAxis, out pt);
							Vector3d u = (pt.Z < 0 ? -1 : 1) * new Vector3d(pt.X, pt.Y, pt.Z);
							if (u.IsParallelTo(Vector3d.ZAxis, angleTol) == 0)
								extr.MiterPlaneNormalAtStart = u;
							// The same test is applied at the far end, using the far plane's
							// normal measured from the axis end point.
							p0.Origin = axis.To;
							p0.RemapToPlaneSpace(axis.To + p1.ZAxis, out pt);
							u = (pt.Z < 0 ? -1 : 1) * new Vector3d(pt.X, pt.Y, pt.Z);
							if (u.IsParallelTo(Vector3d.ZAxis, angleTol) == 0)
								extr.MiterPlaneNormalAtEnd = u;
							return extr;
						}
					}
				}
			}
		}
		// When no pair matched the profile dimensions, the search runs again with ProfileDef
		// cleared. This recursion goes only one level deep because the copy has no ProfileDef.
		if (options.ProfileDef != null)
			return CreateExtrusionFromBrep(brep, new ExtrusionOptions(options) { ProfileDef = null }, tolerance);

		// Last pass: faces without a parallel partner are paired with later planar faces. A
		// straight edge on neither face sets the direction, oriented away from the base plane's
		// origin.
		foreach (int i in li)
		{
			Plane p = lp[i];
			BrepFace bf = brep.Faces[i];
			List<int> li2 = bf.AdjacentEdges().ToList();
			List<int> li3 = bf.AdjacentFaces().ToList();
			for (int j = i + 1; j < lp.Count; j++)
			{
				Plane p1 = lp[j];
				if (!p1.IsValid)
					continue;
				BrepFace bf1 = brep.Faces[j];
				if (bf1.AdjacentFaces().Length + 2 != brep.Faces.Count)
					continue;
				List<int> li4 = li2.ToList();
				li4.AddRange(bf1.AdjacentEdges());
				for (int k = 0; k < brep.Edges.Count; k++)
				{
					if (li4.Contains(k))
						continue;

					BrepEdge be = brep.Edges[k];
					if (be.IsLinear(tolerance))
					{
						Line l3 = new Line(be.PointAtStart, be.PointAtEnd);
						if (p.Origin.DistanceTo(l3.To) < p.Origin.DistanceTo(l3.From))
							l3 = new Line(l3.To, l3.From);
						Vector3d vec = l3.To - l3.From;
						Curve[] cs1 = Curve.JoinCurves(bf.DuplicateFace(false).DuplicateEdgeCurves());
						// Loops are sorted by box diagonal in descending order, so index 0 is
						// treated as the outer loop.
						List<Curve> lc = cs1.ToList().OrderByDescending(cv => cv.GetBoundingBox(true).Diagonal.Length).ToList();
						List<Curve> lc1 = Curve.JoinCurves(bf1.DuplicateFace(false).DuplicateEdgeCurves()).ToList().OrderByDescending(cv => cv.GetBoundingBox(true).Diagonal.Length).ToList();
						// vx is perpendicular to both the edge direction and the outer loop's
						// start tangent, so the plane spanned by vx × vec and vx has a normal
						// along vec. That makes p0 a cross-section plane.
						Vector3d vx = Vector3d.CrossProduct(vec, lc[0].TangentAtStart);
						Plane p0 = new Plane(l3.From, Vector3d.CrossProduct(vx, vec), vx);
						Transform trx = Transform.PlanarProjection(p0);
						for (int l = 0; l < lc1.Count; l++)
						{
							Curve c = lc1[l];
							c.Transform(trx);
							if (c is PolyCurve)
							{
								PolyCurve c2 = CurveUtilities.NormalizePolyCurveTolerances(c as PolyCurve, false, false, options.Tolerance, options.AngleTolerance);
								if (c2 != null)
									c = c2;

								lc1[l] = c;
							}
						}
						// Each projected base loop must claim a distinct projected far loop within
						// tolerance, and the loop counts must match.
						bool b = lc.Count == lc1.Count;
						for (int l = 0; l < lc.Count; l++)
						{
							Curve c = lc[l];
							c.Transform(trx);
							if (c is PolyCurve)
							{
								Curve c2 = CurveUtilities.NormalizePolyCurveTolerances(c as PolyCurve, false, false, options.Tolerance, options.AngleTolerance);
								if (c2 != null)
									c = c2;
							}
							bool b0 = false;
							foreach (Curve c1 in lc1.ToList())
							{
								if (CurveUtilities.GetMaxCurveDistance(c, c1, adTOL) < tolerance)
								{
									b0 = true;
									lc1.Remove(c1);
									break;
								}
							}
							if (!b0)
							{
								b = false;
								break;
							}
						}
						if (b)
						{
							// Every side face must have four edges, and its two edges away from
							// the caps must be straight and parallel to the path. A side face that
							// is not planar must have an area within 1% of an edge surface built
							// from those four edges; for example, 10.05 against 10 passes.
							foreach (int fi in li3)
							{
								BrepFace bf0 = brep.Faces[fi];
								int[] edgesIndex = bf0.AdjacentEdges();
								if (edgesIndex.Length != 4)
								{
									b = false;
									break;
								}
								Curve c = null;
								Curve c1 = null;
								Curve c2 = null;
								Curve c3 = null;
								// This relies on edge order: if edge 0 lies on a cap, edges 1 and
								// 3 are the side rails, otherwise edges 0 and 2 are.
								if (li4.Contains(edgesIndex[0]))
								{
									c2 = brep.Edges[edgesIndex[1]].DuplicateCurve();
									c3 = brep.Edges[edgesIndex[3]].DuplicateCurve();
									c = brep.Edges[edgesIndex[0]].DuplicateCurve();
									c1 = brep.Edges[edgesIndex[2]].DuplicateCurve();
								}
								else
								{
									c2 = brep.Edges[edgesIndex[0]].DuplicateCurve();
									c3 = brep.Edges[edgesIndex[2]].DuplicateCurve();
									c = brep.Edges[edgesIndex[1]].DuplicateCurve();
									c1 = brep.Edges[edgesIndex[3]].DuplicateCurve();
								}

								if (!CurveUtilities.IsNearlyLinear(c2, tolerance) || !CurveUtilities.IsNearlyLinear(c3, tolerance))
								{
									b = false;
									break;
								}

								Vector3d v1 = c2.PointAtEnd - c2.PointAtStart;
								Vector3d v2 = c3.PointAtEnd - c3.PointAtStart;
								if (vec.IsParallelTo(v1, angleTol) == 0)
								{
									b = false;
									break;
								}
								if (vec.IsParallelTo(v2, angleTol) == 0)
								{
									b = false;
									break;
								}
								int degU = bf0.Degree(0);
								int degV = bf0.Degree(1);
								Brep dupFace = bf0.DuplicateFace(false);
								if (degU != 1 || degV != 0)
								{
									Plane pl = Plane.Unset;
									if (!dupFace.Faces[0].TryGetPlane(out pl, adTOL))
									{
										Brep bcp = Brep.CreateEdgeSurface(new List<Curve>() { c2, c, c3, c1 });
										if (bcp == null)
										{
											b = false;
											break;
										}
										double d1 = bf0.DuplicateFace(false).GetArea();
										double d2 = bcp.GetArea();
										if (Math.Abs(d1 / d2 - 1) > 0.01)
										{
											b = false;
											break;
										}
									}
								}
							}
							if (b)
							{
								Extrusion extr = new Extrusion();

								// The loops are already projected onto p0, so a change of basis
								// alone puts them in world XY. The miters are derived as in the
								// second pass.
								Transform trxBasis = Transform.ChangeBasis(Plane.WorldXY, p0);
								lc[0].Transform(trxBasis);
								extr.SetOuterProfile(lc[0], true);

								foreach (Curve c in lc.Skip(1))
								{
									c.Transform(trxBasis);
									extr.AddInnerProfile(c);
								}
								extr.SetPathAndUp(l3.From, l3.To, p0.YAxis);
								Point3d pt = Point3d.Unset;
								p0.RemapToPlaneSpace(p0.Origin + p.ZAxis, out pt);
								Vector3d u = (pt.Z < 0 ? -1 : 1) * new Vector3d(pt.X, pt.Y, pt.Z);
								if (u.IsParallelTo(Vector3d.ZAxis, angleTol) == 0)
									extr.MiterPlaneNormalAtStart = u;
								p0.Origin = l3.To;
								p0.RemapToPlaneSpace(l3.To + p1.ZAxis, out pt);
								u = (pt.Z < 0 ? -1 : 1) * new Vector3d(pt.X, pt.Y, pt.Z);
								if (u.IsParallelTo(Vector3d.ZAxis, angleTol) == 0)
									extr.MiterPlaneNormalAtEnd = u;
								return extr;
							}
						}
					}
				}
			}
		}
		return null;
	}
	/// <summary>
	/// Changes the given brep by shrinking its faces. Planar faces are sorted by area in descending
	/// order. A face touching all but two faces is paired with a parallel, non-adjacent planar
	/// face; loops from both are sorted by length, and each opposite loop is moved onto its base
	/// loop and compared. On success, profile is the loop with the largest diagonal, innerCurves
	/// gets the rest, and offset holds the translation from the last loop pair checked.
	/// </summary>
	internal static bool TryFindProfileCurves(Brep brep, ref Curve profile, List<Curve> innerCurves, ref Vector3d offset, double tolerance, double angleTolerance)
	{
		if (innerCurves == null)
			innerCurves = new List<Curve>();
		Plane p = Plane.Unset;
		double ma = 0;
		List<double> af = new List<double>();
		List<BrepFace> bf = new List<BrepFace>();
		List<Plane> cp = new List<Plane>();
		List<Plane> cp1 = new List<Plane>();
		int i = 0;
		p = Plane.WorldXY;
		brep.Faces.ShrinkFaces();

		for (; i < brep.Faces.Count; i++)
		{
			BrepFace bf0 = brep.Faces[i];
			AreaMassProperties amp = AreaMassProperties.Compute(bf0);
			if (amp == null)
				continue;

			if (bf0.TryGetPlane(out p, tolerance))
			{
				int j = 0;
				for (; j < af.Count; j++)
				{
					// Inserts before the first area that is smaller or equal, which keeps bf and
					// cp in descending area order.
					if (amp.Area >= af[j])
						break;
				}
				af.Insert(j, amp.Area);
				bf.Insert(j, bf0);
				cp.Insert(j, p);
				// cp1 is indexed by face index, while cp follows the sorted order of bf.
				cp1.Add(p);
			}
			else
			{
				cp1.Add(Plane.Unset);
				if (amp.Area > ma)
					ma = amp.Area;
			}
		}
		if (bf.Count < 2)
			return false;

		for (int j = 0; j < bf.Count; j++)
		{
			BrepFace duo = bf[j];
			Plane p2 = cp[j];
			int[] di = duo.AdjacentEdges();
			List<int> li = new List<int>(duo.AdjacentFaces());
			// Same topology rule as in CreateExtrusionFromBrep: the cap touches every face except
			// itself and its opposite.
			if (li.Count != brep.Faces.Count - 2)
				continue;
			for (int k = 0; k < brep.Faces.Count; k++)
			{
				if (k == duo.FaceIndex || li.Contains(k))
					continue;

				Plane p3 = cp1[k];
				if (!p3.IsValid)
					continue;

				if (p3.ZAxis.IsParallelTo(p2.ZAxis, angleTolerance) == 0)
					continue;

				bool b1 = true;
				foreach (int i1 in di)
				{
					BrepEdge be = brep.Edges[i1];
					foreach (int fi in be.AdjacentFaces())
					{
						if (fi != duo.FaceIndex)
						{
							BrepFace bf2 = brep.Faces[fi];
							if (be.IsLinear(tolerance))
							{
								if (bf2.Degree(0) != 1 || bf2.Degree(1) != 1)
								{
									Plane pl = Plane.WorldXY;
									if (!bf2.TryGetPlane(out pl, tolerance))
										b1 = false;
								}
							}
							else
							{
								if (bf2.Degree(0) != 1 && bf2.Degree(1) != 1)
									b1 = false;
							}
						}
					}
				}
				if (!b1)
					continue;

				BrepFace db1 = brep.Faces[k];
				Curve[] cs = Curve.JoinCurves(duo.DuplicateFace(false).DuplicateEdgeCurves());
				cs = Curve.JoinCurves(cs, tolerance);
				if (cs == null || cs.Length == 0)
					continue;

				Curve[] cs1 = Curve.JoinCurves(db1.DuplicateFace(false).DuplicateEdgeCurves(), tolerance);
				if (cs.Length != cs1.Length)
					continue;
				List<Curve> lc = new List<Curve>();
				List<Curve> lc1 = new List<Curve>();

				profile = cs[0];
				BoundingBox bb = profile.GetBoundingBox(true);
				double mclc = bb.Diagonal.Length;
				foreach (Curve c1 in cs)
				{
					int i1 = 0;
					double ld = c1.GetLength();
					bb = c1.GetBoundingBox(true);
					if (bb.Diagonal.Length > mclc)
					{
						mclc = bb.Diagonal.Length;
						profile = c1;
					}
					for (; i1 < lc.Count; i1++)
					{
						if (lc[i1].GetLength() > ld)
							break;
					}
					lc.Insert(i1, c1);
				}

				foreach (Curve c1 in cs1)
				{
					int i1 = 0;
					double ld = c1.GetLength();
					for (; i1 < lc1.Count; i1++)
					{
						if (lc1[i1].GetLength() > ld)
							break;
					}
					lc1.Insert(i1, c1);
				}

				bool alsm = true;
				for (int l = 0; l < lc.Count; l++)
				{
					Curve c1 = lc[l];
					Curve c2 = lc1[l].DuplicateCurve();
					double c3 = 0;
					// The offset runs from the base loop's start to the closest point on the
					// opposite loop. Pairs already within tolerance are treated as matching
					// without a distance check.
					c2.ClosestPoint(c1.PointAtStart, out c3);

					Point3d pt0 = c2.PointAt(c3);
					offset = pt0 - c1.PointAtStart;
					if (offset.Length < tolerance)
						continue;
					c2.Translate(-offset);
					if (CurveUtilities.GetMaxCurveDistance(c1, c2, tolerance) > tolerance)
						alsm = false;
				}
				if (alsm)
				{
					lc.Remove(profile);
					innerCurves.AddRange(lc);
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Interactive command that prompts for breps and a maximum volume deviation, which defaults to
	/// twice the absolute tolerance. For each solid, parallel planar face pairs are tried: one
	/// face's loops are extruded across to the other plane and compared by bounding box, centroid
	/// and volume. The first match is replaced by an Extrusion. Returns the number of replaced
	/// objects.
	/// </summary>
	internal static int ConvertBrepsToExtrusions(RhinoDoc doc)
	{
		GetObject g = new GetObject();
		g.SetCommandPrompt(StringTable.hdl(9955));
		g.GeometryFilter = Rhino.DocObjects.ObjectType.Brep;
		g.SubObjectSelect = true;
		double adTOL = 0.0001;
		double angleTol = System.Math.PI / 180;
		if (doc != null)
		{
			adTOL = doc.ModelAbsoluteTolerance;
			// The angle tolerance is twice the document's setting, which makes face normals easier
			// to accept as parallel.
			angleTol = 2 * doc.ModelAngleToleranceRadians;
		}
		OptionDouble od = new OptionDouble(2 * adTOL);
		g.AddOptionDouble(StringTable.hdl(9892), ref od);
		// GetMultiple(1, 0) needs at least one object with no upper limit. It returns Option
		// whenever the user edits the option, so the prompt repeats until objects are picked or
		// the command is cancelled.
		GetResult r = g.GetMultiple(1, 0);
		while (r == GetResult.Option)
		{
			r = g.GetMultiple(1, 0);
		}
		if (g.CommandResult() != Rhino.Commands.Result.Success)
			return 0;

		int i = 0;
		doc.Objects.UnselectAll();

		double maxVolDeviation = od.CurrentValue;
		for (int k = 0; k < g.ObjectCount; ++k)
		{
			Rhino.DocObjects.ObjRef cr = g.Object(k);
			Brep bb = cr.Brep().DuplicateBrep();
			if (null == bb)
				continue;

			bb.Faces.ShrinkFaces();
			if (!bb.IsSolid)
			{
				valleBex.printMessage(StringTable.hdl(10049));
				doc.Objects.Select(cr);
				continue;
			}
			try
			{
				List<Plane> planes = new List<Plane>(bb.Faces.Count);
				List<int> index = new List<int>(bb.Faces.Count);
				Plane plane;
				for (int i3 = 0; i3 < bb.Faces.Count; i3++)
				{
					if (bb.Faces[i3].TryGetPlane(out plane, adTOL))
					{
						planes.Add(plane);
						index.Add(i3);
					}
				}
				if (planes.Count > 1)
				{
					bool lbc = false;
					// i2 is fixed at the last index, and lbc ends the search over face pairs after
					// the first replacement.
					for (int i2 = planes.Count - 1, i1 = 0; i1 < i2; i1++)
					{
						if (lbc)
							break;
						Vector3d v = planes[i1].ZAxis;
						v.Unitize();
						for (int i3 = i1 + 1; i3 < planes.Count; i3++)
						{
							Vector3d v1 = planes[i3].ZAxis;
							v1.Unitize();

							if (v.IsParallelTo(v1, angleTol) == 0)
								continue;

							int[] edgesIndex = bb.Faces[index[i1]].AdjacentEdges();
							List<Curve> lc3 = new List<Curve>(edgesIndex.Length);
							foreach (int ei in edgesIndex)
								lc3.Add(bb.Edges[ei].DuplicateCurve());

							// Joining all edges of the first face yields its outer loop and any
							// hole loops.
							Curve[] cs = Curve.JoinCurves(lc3);
							if (cs == null || cs.Length == 0)
								continue;

							// v2 runs perpendicular from the first plane to the second plane's
							// origin, so it is the extrusion vector.
							Point3d pt = planes[i1].ClosestPoint(planes[i3].Origin);
							Vector3d v2 = planes[i3].Origin - pt;
							Brep brep = ExtrudeCurvesToBrep(cs, v2, adTOL);
							if (brep == null)
								continue;

							BoundingBox bb0 = bb.GetBoundingBox(true);
							BoundingBox bb1 = brep.GetBoundingBox(true);

							// Box corners that differ by adTOL or more reject the pair cheaply
							// before mass properties are computed.
							if (bb0.Min.DistanceTo(bb1.Min) >= adTOL || bb0.Max.DistanceTo(bb1.Max) >= adTOL)
								continue;

							VolumeMassProperties vmp = VolumeMassProperties.Compute(bb);
							VolumeMassProperties vmp1 = VolumeMassProperties.Compute(brep);

							if (vmp.Centroid.DistanceTo(vmp1.Centroid) >= adTOL || Math.Abs(vmp.Volume - vmp1.Volume) >= maxVolDeviation)
								continue;
							Extrusion extr = new Extrusion();
							// The Vector3d product is a dot product. When v2 opposes the face
							// normal, Y is negated so the profile plane's normal points along the
							// path.
							Plane profilePlane = new Plane(planes[i1].Origin, planes[i1].XAxis, (v * v2 < 0 ? -planes[i1].YAxis : planes[i1].YAxis));
							Transform transform = Transform.ChangeBasis(Plane.WorldXY, profilePlane);
							Curve c1;
							// The longest joined loop becomes the outer profile and every other
							// loop becomes an inner profile.
							if (edgesIndex.Length > 1)
							{
								double d1 = cs[0].GetLength();
								int di = 0;
								for (int i4 = 1; i4 < cs.Length; i4++)
								{
									double d0 = cs[i4].GetLength();
									if (d0 > d1)
									{
										d1 = d0;
										di = i4;
									}
								}

								c1 = cs[di].DuplicateCurve();
								c1.Transform(transform);
								extr.SetOuterProfile(c1, true);

								for (int i4 = 0; i4 < cs.Length; i4++)
								{
									if (i4 != di)
									{
										c1 = cs[i4].DuplicateCurve();
										c1.Transform(transform);
										extr.AddInnerProfile(c1);
									}
								}
							}
							else
							{
								c1 = cs[0].DuplicateCurve();
								c1.Transform(transform);
								extr.SetOuterProfile(c1, true);
							}

							// The path starts at the origin of the profile plane on the first face
							// plane, so its length is the perpendicular distance
							// between the two parallel planes.
							extr.SetPathAndUp(profilePlane.Origin, profilePlane.Origin + v2, profilePlane.YAxis);
							++i;
							if (null != doc)
							{
								doc.Objects.Replace(cr.ObjectId, extr);
								lbc = true;
								break;
							}
						}
					}
				}
			}
			catch (Exception)
			{

			}
			// Every processed object is reselected at the end, whether or not it was converted.
			doc.Objects.Select(cr);
		}
		valleBex.printMessage(i.ToString() + StringTable.hdl(10011) + g.ObjectCount.ToString() + StringTable.hdl(10041));
		return i;
	}
	/// <summary>
	/// Each curve is simplified, and the simplified curve is written back into the caller's array
	/// so walls and caps use the same geometry. Each loop is extruded into a wall. Planar caps are
	/// built from all loops and also copied to the far end. The parts are then joined; more than
	/// one joined piece is merged into one brep without joining.
	/// </summary>
	internal static Brep ExtrudeCurvesToBrep(Curve[] curves, Vector3d direction, double tolerance)
	{
		List<Brep> lb = new List<Brep>(curves.Length + 2);
		for (int i = 0; i < curves.Length; i++)
		{
			Curve c1 = curves[i];
			Curve o = c1.Simplify(CurveSimplifyOptions.Merge, tolerance, RhinoMath.ToRadians(5));
			if (o != null)
			{
				c1 = o;
				curves[i] = o;
			}

			Surface sf = Surface.CreateExtrusion(c1, direction);
			if (sf != null)
			{
				Brep br = sf.ToBrep();
				if (br != null)
					lb.Add(br);
			}
		}
		// CreatePlanarBreps groups nested loops, so an outer loop with holes becomes a single cap
		// face with inner boundaries.
		Brep[] lbb = Brep.CreatePlanarBreps(curves, tolerance);
		if (lbb != null)
		{
			for (int i = 0; i < lbb.Length; i++)
			{
				Brep br = lbb[i];
				lb.Add(br);
				br = br.DuplicateBrep();
				br.Transform(Transform.Translation(direction));
				lb.Add(br);
			}
		}
		Brep[] lBrep = Brep.JoinBreps(lb, tolerance);
		if (lBrep == null)
			return null;

		if (lBrep.Length == 1)
			return lBrep[0];

		return Brep.MergeBreps(lBrep, tolerance);
	}
	/// <summary>
	/// The direction is the first face's normal at the middle of its parameter domain, scaled by
	/// distance. A negative distance extrudes against the normal.
	/// </summary>
	internal static Brep ExtrudeAlongNormal(Brep brep, double distance, double tolerance)
	{
		Vector3d norm = brep.Faces[0].NormalAt(brep.Faces[0].Domain(0).Mid, brep.Faces[0].Domain(1).Mid);
		norm.Unitize();

		return ExtrudeFacesToBrep(brep, distance * norm, true, tolerance);
	}
	/// <summary>
	/// With one face, only its boundary loops are extruded and the cap flag has no effect. With
	/// several faces, each face is extruded separately, optionally capped and turned to face
	/// outward, and the results are merged without joining. Returns null when no face produced a
	/// brep.
	/// </summary>
	internal static Brep ExtrudeFacesToBrep(Brep brep, Vector3d direction, bool cap, double tolerance)
	{
		int nc = brep.Faces.Count;
		if (nc == 1)
		{
			int[] edgesIndex = brep.Faces[0].AdjacentEdges();
			List<Curve> lc = new List<Curve>(edgesIndex.Length);
			foreach (int ei in edgesIndex)
				lc.Add(brep.Edges[ei].DuplicateCurve());

			return ExtrudeCurvesToBrep(Curve.JoinCurves(lc, tolerance), direction, tolerance);
		}
		List<Brep> lb = new List<Brep>(brep.Faces.Count);
		for (int i = 0; i < brep.Faces.Count; i++)
		{
			int[] edgesIndex = brep.Faces[i].AdjacentEdges();
			List<Curve> lc = new List<Curve>(edgesIndex.Length);
			foreach (int ei in edgesIndex)
				lc.Add(brep.Edges[ei].DuplicateCurve());

			Brep b0 = ExtrudeCurvesToBrep(Curve.JoinCurves(lc, tolerance), direction, tolerance);
			if (b0 != null)
			{
				if (cap)
				{
					Brep b1 = b0.CapPlanarHoles(tolerance);
					if (b1 != null)
					{
						// Flipping an inward-facing solid makes its normals point outward, so
						// later volume calculations come out positive.
						if (BrepSolidOrientation.Inward == b1.SolidOrientation)
							b1.Flip();
						b0 = b1;
					}
				}
				lb.Add(b0);
			}
		}
		if (0 == lb.Count)
			return null;

		return Brep.MergeBreps(lb, tolerance);
	}
}
