/*
 * Tries to re-express a closed shell of IFC faces as a simpler solid: either an IFC extruded area
 * solid (optionally clipped by half-spaces) or a Rhino Extrusion for display. Both OptimizeToSolid
 * and GenerateExtrusion first merge faces through OptimizeFaces with a NodeOctree. They then run
 * geometric tests on the merged faces and always put the original face list back before returning.
 * GenerateExtrusion hands the merged set to extrusion, which tries these in turn: a circular
 * extrusion, faces with several bounds, prisms with two matching caps, six-faced quadrilateral
 * boxes, and finally a Brep loop extrusion. Any test that does not hold returns null or falls
 * through to the next strategy.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZenviNia.STEP;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
using Rhino.Geometry.Intersect;
using ZenviNia.Geometry;

namespace ZenviNia.Ifc
{
	/// <summary>
	/// Closed shell of connected faces, usable as a shell or as a solid-or-shell item.
	/// </summary>
	[Serializable]
	public class IfcClosedShell : IfcConnectedFaceSet, IfcShell, IfcSolidOrShell
	{
		internal IfcClosedShell() : base() { }
		internal IfcClosedShell(DatabaseIfc m, IfcClosedShell p, DuplicateOptions options) : base(m, p, options) { }
		/// <summary>Constructor for IfcClosedShell</summary>
		/// <param name="faces">A list of <see cref="IfcFace">IfcFaces</see> defining the closed shell.</param>
		public IfcClosedShell(IEnumerable<IfcFace> faces) : base(faces) { }


		/// <summary>
		/// Keeps only faces whose surface is an IfcPlane; faces with plain bounds and no explicit
		/// surface are not included.
		/// </summary>
		internal List<IfcFace> GetPlanarFaces()
		{
			List<IfcFace> results = new List<IfcFace>();
			foreach (IfcFace face in CfsFaces)
			{
				{
					if (face is IfcFaceSurface fs && fs.FaceSurface is IfcPlane)
						results.Add(face);
				}
			}
			return results;
		}


		internal IfcClosedShell(DatabaseIfc m, Mesh mesh) : base(m, mesh) { }
		internal IfcClosedShell(DatabaseIfc m, Mesh t, GeometryToIfcOptions options) : base(m, t, options) { }

		/// <summary>
		/// Delegates to ToBrep2 with the flag argument fixed to false.
		/// </summary>
		public Brep getBrep(int maxFaces, double tol, double angTol)
		{
			return ToBrep2(maxFaces, false, tol, angTol);
		}


		/// <summary>
		/// Returns an extruded (and possibly clipped) solid, or null when no face pair qualifies.
		/// CfsFaces is temporarily replaced by the optimized faces and restored at the restore
		/// label on every path.
		/// </summary>
		internal IfcGeometricRepresentationItem OptimizeToSolid(GeometryOptions options)
		{
			IfcGeometricRepresentationItem geometry = null;
			List<IfcFace> storedFaces = CfsFaces.ToList();
			NodeOctree octree = new Geometry.NodeOctree(ModelContext.Tolerance);
			List<IfcFace> results = OptimizeFaces(new GeometryOptimizeOptions(options), octree);
			if (results != null)
			{
				mCfsFaces.Clear();
				mCfsFaces.AddRange(results);
			}
			SET<IfcFace> faces = CfsFaces;
			double angTol = options.AngleTolerance, tol = options.Tolerance;
			List<Plane> planes = new List<Plane>();
			List<Polyline> plines = new List<Polyline>();
			List<double> areas = new List<double>();
			ConvertCurveOptions xOptions = new ConvertCurveOptions(options);
			Polyline profile;
			Plane pl;
			double area;
			// Fills three parallel lists sorted by descending outer-bound area, so the search
			// below tries the largest faces first as extrusion profiles.
			foreach (IfcFace face in faces)
			{
				profile = face.GetSortedBounds()[0].Bound.Polyline(tol);
				if (profile != null)
				{
					pl = CurveUtilities.FitPolylinePlane(profile, tol);
					if (pl.IsValid)
					{
						area = AreaMassProperties.Compute(new PolylineCurve(profile)).Area;
						int index = 0;
						// Linear insertion point: the first entry smaller than the new area. For
						// existing areas 10 and 4, a new area of 6 lands at index 1.
						for (; index < areas.Count; index++)
						{
							if (areas[index] < area)
								break;
						}
						areas.Insert(index, area); plines.Insert(index, profile); planes.Insert(index, pl);
					}
				}
			}
			for (int i = 0; i < plines.Count && geometry == null; i++)
			{
				Polyline pline = plines[i];
				// A prism with an n-segment profile has n side faces plus two caps. For example, a
				// closed 4-segment outline needs exactly 6 faces.
				if (pline.SegmentCount + 2 == faces.Count)
				{
					Plane plane = planes[i];
					for (int j = i + 1; j < plines.Count; j++)
					{
						if (plines[j].SegmentCount == pline.SegmentCount)
						{
							{
								// A partner cap must have the same segment count and a parallel
								// normal within the angle tolerance.
								if (planes[j].Normal.IsParallelTo(plane.Normal, angTol) != 0)
								{
									Point3d testPt = Point3d.Unset;
									plane.RemapToPlaneSpace(plines[j][0], out testPt);
									// Flipping the Y axis reverses the plane normal, so the
									// extrusion runs towards the opposite cap. The depth below
									// uses Math.Abs, so the sign of testPt.Z does not matter.
									if (testPt.Z < 0)
										plane = new Plane(plane.Origin, plane.XAxis, -plane.YAxis);
									// Moves the profile into the local coordinates of the base
									// plane, which is what IfcProfileDef and the Axis2Placement
									// expect.
									pline.Transform(Transform.ChangeBasis(Plane.WorldXY, plane));
									List<Plane> halfPlanes = new List<Plane>();
									for (int r = i + 1; r < plines.Count; r++)
									{
										if (r != j)
										{
											Plane p = planes[r];
											// Side faces of a right prism are perpendicular to the
											// cap. Any other face is kept as a clipping
											// half-space, but only for quadrilateral profiles;
											// otherwise the method gives up and restores the
											// faces.
											if (!p.Normal.IsPerpendicularTo(plane.Normal))
											{
												if (pline.SegmentCount != 4)
													goto restore;
												halfPlanes.Add(p);
											}
										}
									}
									IfcExtrudedAreaSolid extruded = new IfcExtrudedAreaSolid(IfcProfileDef.defineProfile(ModelContext, "",
										new PolylineCurve(pline), xOptions, new List<int>()), new IfcAxis2Placement3D(ModelContext, plane, new List<int>()), Math.Abs(testPt.Z));
									geometry = extruded;
									if (halfPlanes.Count > 0)
									{
										// Clips are chained: each IfcBooleanClippingResult wraps
										// the previous one, so three half-spaces give three nested
										// results.
										IfcBooleanClippingResult result = new IfcBooleanClippingResult(extruded, new IfcHalfSpaceSolid(ModelContext, halfPlanes[0], false, new List<int>()));
										geometry = result;
										for (int r = 1; r < halfPlanes.Count; r++)
										{
											result = new IfcBooleanClippingResult(result, new IfcHalfSpaceSolid(ModelContext, halfPlanes[r], false, new List<int>()));
											geometry = result;
										}
									}
									break;
								}
							}
						}
					}
				}
			}
			restore:
			CfsFaces.Clear();
			CfsFaces.AddRange(storedFaces);
			return geometry;
		}


		/// <summary>
		/// Builds the display extrusion from the optimized faces, needing at least three faces. It
		/// restores the original faces and clears mOptimized afterwards, so the shell's own state
		/// is unchanged. shell may receive a Brep built along the way.
		/// </summary>
		internal Rhino.Geometry.Extrusion GenerateExtrusion(Double scale, Transform xTransform, ref Brep shell, GeometryGenerateOptions options)
		{
			List<IfcFace> storedFaces = CfsFaces.ToList();
			NodeOctree octree = new Geometry.NodeOctree(ModelContext.Tolerance);
			List<IfcFace> ff = OptimizeFaces(new GeometryOptimizeOptions(options), octree);
			if (ff != null)
			{
				CfsFaces.Clear();
				CfsFaces.AddRange(ff);
			}
			Extrusion result = null;
			if (mCfsFaces != null && mCfsFaces.Count > 2)
				result = extrusion(scale, xTransform, ref shell, options);
			CfsFaces.Clear();
			CfsFaces.AddRange(storedFaces);
			mOptimized = false;
			return result;
		}
		/// <summary>
		/// Exceptions anywhere in the attempt are swallowed and result in null.
		/// </summary>
		private Extrusion extrusion(Double scale, Transform xTransform, ref Brep shell, GeometryGenerateOptions options)
		{
			try
			{
				Extrusion result = TryBuildCircularExtrusion(scale, xTransform, options);
				if (result != null)
					return result;
				SET<IfcFace> faces = CfsFaces;
				List<Polyline> plines = new List<Polyline>();
				List<Polyline> pOuter = new List<Polyline>();
				List<Plane> planes = new List<Plane>();
				bool forwardOnly = true;
				bool includeFaceBased = false;
				double angTol = options.AngleTolerance, tol = options.Tolerance;
				// Sorts single-bound faces into 5-point closed polylines (quadrilaterals: plines)
				// and larger polylines (caps: pOuter, at most two). Faces with several bounds go
				// to extrusionBounds. Faces that cannot be converted or fitted to a plane enable
				// the face-based fallback.
				foreach (IfcFace face in faces)
				{
					List<IfcFaceBound> bounds = face.GetSortedBounds();
					if (bounds.Count != 1)
					{
						result = extrusionBounds(faces, options);
						if (result != null)
						{
							result.Transform(xTransform);
							return result;
						}
						forwardOnly = false;
						includeFaceBased = true;
						break;
					}
					Polyline pl = bounds[0].Bound.Polyline(tol);
					if (pl == null)
					{
						forwardOnly = false;
						includeFaceBased = true;
						break;
					}

					Plane plane = CurveUtilities.FitPolylinePlane(pl, tol);
					if (!plane.IsValid)
					{
						forwardOnly = false;
						includeFaceBased = true;
						break;
					}
					if (pl.Count == 5)
						plines.Add(pl);
					else if (pl.Count > 5)
					{
						if (pOuter.Count == 2)
						{
							forwardOnly = false;
							break;
						}
						planes.Add(plane);
						pOuter.Add(pl);
					}
					else
						forwardOnly = false;
				}
				bool faceProcessed = false;
				// When some side faces are not quadrilaterals (for example triangles), the shape
				// still counts as a prism if every vertex of every small face lies on one of the
				// two cap planes.
				if (!forwardOnly && !includeFaceBased && pOuter.Count == 2)
				{
					forwardOnly = true;
					foreach (IfcFace f in faces)
					{
						Polyline pl = f.Bounds.First().Bound.Polyline(tol);
						if (pl.Count < 6)
						{
							Point3d testLo = Point3d.Unset, testHi = Point3d.Unset;
							foreach (Point3d pt in pl)
							{
								planes[0].RemapToPlaneSpace(pt, out testLo);
								planes[1].RemapToPlaneSpace(pt, out testHi);
								if (Math.Abs(testLo.Z) > tol && Math.Abs(testHi.Z) > tol)
								{
									forwardOnly = false;
									break;
								}
							}
							if (!forwardOnly)
								break;
						}
					}
					if (forwardOnly)
						faceProcessed = true;
				}
				if (forwardOnly)
				{
					if (pOuter.Count == 2)
					{
						Vector3d ndir = planes[0].ZAxis;
						// Math.PI / 1800 is 0.1 degrees, so the caps must be parallel to within
						// that angle.
						if (ndir.IsParallelTo(planes[1].ZAxis, Math.PI / 1800) != 0)
						{
							Polyline p1 = pOuter[0], p2 = pOuter[1];
							// Caps with different vertex counts are compared after approximating
							// them with arcs (segments up to π/6). The second cap is then
							// translated onto the first plane, and the two must coincide within
							// tol.
							if (p1.SegmentCount != p2.SegmentCount)
							{
								PolyCurve r1 = CurveUtilities.ApproximateCurve(p1, 0.5 * Math.PI / 3, tol, 1.5), r2 = CurveUtilities.ApproximateCurve(p2, 0.5 * Math.PI / 3, tol, 1.5);
								if (r1 != null && r2 != null && r1.SegmentCount == r2.SegmentCount)
								{
									Point3d dist = Point3d.Unset;
									Plane pln = planes[0];
									pln.RemapToPlaneSpace(planes[1].Origin, out dist);
									if (dist.Z < 0)
									{
										pln = new Plane(pln.Origin, pln.XAxis, -pln.YAxis);
										dist.Z *= -1.0;
									}
									r2.Translate(-pln.ZAxis * dist.Z);
									double rms = CurveUtilities.GetMaxCurveDistance(r1, r2, tol);
									if (rms < tol)
									{
										r1.Transform(Transform.ChangeBasis(Plane.WorldXY, pln));
										Extrusion result2 = new Extrusion();
										result2.SetOuterProfile(CurveUtilities.FlattenToXYPlane(r1, tol), true);
										result2.SetPathAndUp(pln.Origin, pln.Origin + pln.Normal * dist.Z, pln.YAxis);
										return result2;
									}
								}
								goto done;
							}
							else
							{
								// For a hexagonal prism, p1 has 6 segments, plines holds 6
								// quadrilaterals and there are 8 faces. Any mismatch means the
								// faces do not describe this prism.
								if (!faceProcessed && (p1.SegmentCount != plines.Count || faces.Count != plines.Count + 2))
									goto done;
								// Vector from the first base vertex to the nearest vertex of the
								// other cap. It must be parallel to the cap normal, so only right
								// (not oblique) prisms pass.
								Vector3d ptInner = p2[p2.ClosestIndex(p1[0])] - p1[0];
								ndir = planes[0].ZAxis;
								if (ndir.IsParallelTo(ptInner, Math.PI / 1800) == 0)
									goto done;
								p2.Transform(Transform.Translation(-ptInner));
								forwardOnly = CurveUtilities.PolylineHausdorffDistance(p1, p2, tol) < tol;
								if (!forwardOnly)
									goto done;
								// X runs along the first edge and Y is ptInner × edge. Since
								// ptInner is perpendicular to that edge, the plane's Z axis
								// follows ptInner and the profile flattens to z = 0.
								Plane pln = new Plane(p1[0], p1[1] - p1[0], Vector3d.CrossProduct(ptInner, p1[1] - p1[0]));
								p1.Transform(Transform.ChangeBasis(Plane.WorldXY, pln));
								p1 = new Polyline(p1.Select(x => new Point3d(x.X, x.Y, 0)));
								Extrusion extruded = new Extrusion();
								PolyCurve pl = CurveUtilities.ApproximateCurve(p1, 0.5 * Math.PI / 3, tol, 1.3);
								if (pl != null)
									extruded.SetOuterProfile(pl, true);
								else
									extruded.SetOuterProfile(new PolylineCurve(p1), true);
								extruded.SetPathAndUp(pln.Origin, pln.Origin + ptInner, pln.YAxis);
								extruded.Transform(xTransform);
								extruded.Scale(scale);
								return extruded;
							}
						}
					}
					// Six quadrilaterals: a box-like solid. Faces are ordered by bounding-box
					// diagonal, smallest first, or largest first when ExtrusionFaceBased is set.
					// The first parallel pair whose vertex distances match the plane offset
					// becomes the profile and path.
					if (plines.Count == 6)
					{
						Func<Polyline, double> f = (Polyline x) =>
						{
							BoundingBox bb = x.BoundingBox;
							return bb.Diagonal.Length;
						};
						plines = plines.OrderBy(f).ToList();
						if (options.ExtrusionFaceBased)
							plines.Reverse();
						List<Plane> pss = new List<Plane>(6);
						for (int i = 0; i < 6; i++)
							pss.Add(CurveUtilities.FitPolylinePlane(plines[i], tol));
						for (int i = 0; i < 5; i++)
						{
							Plane pi = pss[i];
							Polyline poly = plines[i];
							for (int j = i + 1; j < 6; j++)
							{
								Plane pj = pss[j];
								Vector3d ndir = pi.ZAxis;
								if (ndir.IsParallelTo(pj.ZAxis, angTol) != 0)
								{
									Polyline polyJ = plines[j];
									Point3d ptJ = Point3d.Unset;
									pi.RemapToPlaneSpace(polyJ[0], out ptJ);
									Vector3d ptOffset = pi.Normal * ptJ.Z;
									forwardOnly = true;
									// Checks vertices 1 to 3 of face i against face j. All three
									// must lie at the plane offset distance within tol, otherwise
									// the search moves on to the next i.
									for (int k = 1; k < 4; k++)
									{
										Point3d pt = polyJ.ClosestPoint(poly[k]);
										if (Math.Abs(pt.DistanceTo(poly[k]) - ptOffset.Length) > tol)
										{
											forwardOnly = false;
											break;
										}
									}
									if (!forwardOnly)
										break;
									// If the offset points down in world Z, the opposite face is
									// used as the profile instead, so the path runs upwards.
									if (ptOffset.IsParallelTo(Vector3d.ZAxis, Math.PI / 1800) == -1)
									{
										ptOffset = -ptOffset;
										poly = polyJ;
										pi = pj;
									}
									poly.Transform(xTransform);
									PolylineCurve innerPolyCrv = new PolylineCurve(poly);
									innerPolyCrv.Scale(scale);
									Point3d pt1 = pi.Origin, pt2 = pt1 + ptOffset;
									pt1.Transform(xTransform);
									pt2.Transform(xTransform);
									pt2 *= scale;
									Plane pln = new Plane(pt1 * scale, pt2 - pt1 * scale);
									innerPolyCrv.Transform(Transform.ChangeBasis(Plane.WorldXY, pln));
									Extrusion extruded = new Extrusion();
									extruded.SetOuterProfile(CurveUtilities.FlattenToXYPlane(innerPolyCrv, tol), true);
									extruded.SetPathAndUp(pln.Origin, pt2, pln.YAxis);
									return extruded;
								}
							}
						}
						shell = GetBrep(options, false);
						shell.Transform(xTransform);
					}
				}
				// Shells with fewer than 150 faces fall back to converting the transformed and
				// scaled Brep through extrudeLoop.
				done:
				if (faces.Count < 150)
				{
					shell = GetBrep(options, false);
					if (shell != null)
					{
						shell.Transform(xTransform);
						shell.Scale(scale);
						result = IfcExtrudedAreaSolid.extrudeLoop(shell, tol, false, options.DeviationTolerance);
						if (result != null)
							return result;
					}
				}
			}
			catch (Exception ) { }
			return null;
		}

		/// <summary>
		/// Detects a cylinder or tube: exactly two caps with more than 6 points, optionally each
		/// with one hole of at least 7 points. All other faces must be single-bound side faces.
		/// Returns a circular extrusion, or null.
		/// </summary>
		internal Extrusion TryBuildCircularExtrusion(double scale, Transform xTransform, GeometryOptions options)
		{
			SET<IfcFace> faces = CfsFaces;
			List<Polyline> polyOuters = new List<Polyline>(), polyInners = new List<Polyline>();
			List<Polyline> profiles = new List<Polyline>();
			double tol = options.Tolerance;
			foreach (IfcFace face in faces)
			{
				List<IfcFaceBound> bounds = face.GetSortedBounds();
				if (bounds.Count > 2)
					return null;
				Polyline poly = bounds[0].Bound.Polyline(tol);
				if (poly == null)
					return null;
				if (poly.Count > 6)
				{
					polyOuters.Add(poly);
					if (bounds.Count > 1)
					{
						poly = bounds[1].Bound.Polyline(tol);
						if (poly == null || poly.Count < 7)
							return null;
						profiles.Add(poly);
					}
					else
						profiles.Add(null);
				}
				else
				{
					if (bounds.Count > 1)
						return null;
					polyInners.Add(poly);
				}
			}
			if (polyOuters.Count != 2)
				return null;
			Polyline polyOuter = polyOuters[0];
			// Picks three spread vertices to define the arc. For 24 segments these are vertices 0,
			// 12 and 18.
			int mid = polyOuter.SegmentCount / 2, fourthQ = (int)(polyOuter.SegmentCount * 3 / 4.0);
			Arc arcOuter = new Arc(polyOuter[0], polyOuter[mid], polyOuter[fourthQ]);
			Arc arcInner = Arc.Unset;
			BoundingBox db = new PolylineCurve(polyOuter).GetBoundingBox(arcOuter.Plane);
			double maxOuter = db.Max.X - db.Min.X, deviation;
			if (maxOuter < options.DeviationTolerance)
				return null;
			// Width-to-height ratio of the cap in the arc plane must be within 5% of 1, which
			// rejects ellipses and partial outlines.
			deviation = (db.Max.Y - db.Min.Y) / maxOuter;
			if (deviation < .95 || deviation > 1.05)
				return null;
			for (int i = 1; i < polyOuter.Count - 1; i++)
			{
				if (Math.Abs(polyOuter[i].DistanceTo(arcOuter.Center) - arcOuter.Radius) > options.DeviationTolerance)
					return null;
			}
			// Axis direction is the cap normal. Its length is set below by intersecting it with
			// the second cap's plane.
			Line axis = new Line(arcOuter.Center, arcOuter.Plane.Normal);
			polyOuter = polyOuters[1];
			mid = polyOuter.SegmentCount / 2;
			fourthQ = (int)(polyOuter.SegmentCount * 3 / 4.0);
			Plane plane = new Plane(polyOuter[0], polyOuter[mid], polyOuter[fourthQ]);
			Vector3d ndir = plane.ZAxis;
			if (ndir.IsParallelTo(arcOuter.Plane.ZAxis, Math.PI / 1800) == 0)
				return null;
			double param = 0;
			Intersection.LinePlane(axis, plane, out param);
			axis = new Line(arcOuter.Center, axis.PointAt(param));
			for (int i = 0; i < polyOuter.Count; i++)
			{
				// Every vertex of the second cap must lie at the outer radius from the axis
				// segment.
				if (Math.Abs(polyOuter[i].DistanceTo(axis.ClosestPoint(polyOuter[i], false)) - arcOuter.Radius) > options.DeviationTolerance)
					return null;
			}
			Extrusion result = new Extrusion();
			result.SetOuterProfile(new ArcCurve(new Circle(Plane.WorldXY, arcOuter.Radius * scale)), true);
			Point3d start = arcOuter.Center, end = axis.To, up = arcOuter.Center + arcOuter.Plane.YAxis;
			// Only the first cap's hole is used to build the inner circle, which must share the
			// outer centre.
			polyOuter = profiles[0];
			if (polyOuter != null)
			{
				mid = polyOuter.SegmentCount / 2;
				fourthQ = (int)(polyOuter.SegmentCount * 3 / 4.0);
				arcInner = new Arc(polyOuter[0], polyOuter[mid], polyOuter[fourthQ]);
				if (arcInner.Center.DistanceTo(arcOuter.Center) > options.DeviationTolerance)
					return null;
				db = new PolylineCurve(polyOuter).GetBoundingBox(arcInner.Plane);
				maxOuter = db.Max.X - db.Min.X;
				if (maxOuter < options.DeviationTolerance)
					return null;
				deviation = (db.Max.Y - db.Min.Y) / maxOuter;
				if (deviation < .95 || deviation > 1.05)
					return null;
				for (int i = 1; i < polyOuter.Count - 1; i++)
				{
					if (Math.Abs(polyOuter[i].DistanceTo(arcOuter.Center) - arcInner.Radius) > options.DeviationTolerance)
						return null;
				}
				result.AddInnerProfile(new ArcCurve(new Circle(Plane.WorldXY, arcInner.Radius * scale)));
			}
			// Every side-face vertex must lie on the outer cylinder or, when a hole exists, on the
			// inner one.
			for (int j = 0; j < polyInners.Count; j++)
			{
				polyOuter = polyInners[j];
				for (int i = 0; i < polyOuter.Count; i++)
				{
					Point3d pt = polyOuter[i];
					Point3d pt2 = axis.ClosestPoint(pt, true);
					double distance = pt.DistanceTo(pt2);
					if (Math.Abs(distance - arcOuter.Radius) > options.DeviationTolerance)
					{
						if (!arcInner.IsValid || Math.Abs(distance - arcInner.Radius) > options.DeviationTolerance)
							return null;
					}
				}
			}
			start.Transform(xTransform);
			end.Transform(xTransform);
			up.Transform(xTransform);
			// Start and end are transformed and then scaled. The up direction is the transformed
			// offset of the arc plane's Y axis, left unscaled.
			result.SetPathAndUp(start * scale, end * scale, up - start);
			return result;
		}

		/// <summary>
		/// Handles shells with exactly two multi-bound faces (caps with holes) holding the same
		/// number of bounds. Every vertex of the single-bound faces must lie on one of the two cap
		/// planes.
		/// </summary>
		private Extrusion extrusionBounds(SET<IfcFace> faces, GeometryOptions options)
		{
			double tol = options.Tolerance;
			List<List<IfcFaceBound>> loops = new List<List<IfcFaceBound>>();
			NodeOctree points = new NodeOctree(tol);
			foreach (IfcFace f in faces)
			{
				List<IfcFaceBound> fbs = f.GetSortedBounds();
				if (fbs.Count == 1)
				{
					Polyline pl = fbs[0].Bound.Polyline(tol);
					if (pl == null)
						return null;
					points.AddPoints(pl);
				}
				else
					loops.Add(fbs.ToList());
			}
			if (loops.Count == 2 && loops[0].Count == loops[1].Count)
			{
				Polyline polyLo = loops[0][0].Bound.Polyline(tol), polyHi = loops[1][0].Bound.Polyline(tol);
				if (polyLo != null && polyHi != null)
				{
					Plane pln1 = CurveUtilities.FitPolylinePlane(polyLo, options.DeviationTolerance), pln2 = CurveUtilities.FitPolylinePlane(polyHi, options.DeviationTolerance);
					if (!pln1.IsValid || !pln2.IsValid)
						return null;
					Point3d testPoint = Point3d.Unset;
					foreach (Point3d pt in points.GetPoints())
					{
						pln1.RemapToPlaneSpace(pt, out testPoint);
						if (Math.Abs(testPoint.Z) > options.Tolerance)
						{
							pln2.RemapToPlaneSpace(pt, out testPoint);
							if (Math.Abs(testPoint.Z) > options.Tolerance)
							{
								return null;
							}
						}
					}
					List<Polyline> loopsHi = loops[0].ConvertAll(x => x.Bound.Polyline(tol)),
						loopsLo = loops[1].ConvertAll(x => x.Bound.Polyline(tol));

					// Tries the first cap as the base. If that fails and the caps are not
					// parallel, it retries with the second cap as the base.
					Extrusion extrusion = extrusionBounds(pln1, polyLo, loopsHi, polyHi, loopsLo, pln2, options);
					if (extrusion == null && pln1.Normal.IsParallelTo(pln2.Normal, Math.PI / 1800) == 0)
						extrusion = extrusionBounds(pln2, polyHi, loopsLo, polyLo, loopsHi, pln1, options);

					return extrusion;
				}
			}
			return null;
		}
		/// <summary>
		/// Projects the high cap onto the low plane and requires its outer outline and each hole to
		/// match the low cap within DeviationTolerance. Matching is done by arc approximation or,
		/// failing that, by Hausdorff distance. Index 0 of each loop list is the outer bound.
		/// </summary>
		private Extrusion extrusionBounds(Plane loPln, Polyline loPoly, List<Polyline> loLoops, Polyline hiPoly, List<Polyline> hiLoops, Plane hiPln, GeometryOptions options)
		{
			Transform xform = Transform.PlanarProjection(loPln);
			Polyline poly = new Polyline(hiPoly);
			poly.Transform(xform);
			if (loLoops.Count != hiLoops.Count)
				return null;
			double arc = 0.5 * Math.PI / 3, chordMax = 5;
			PolyCurve crvLo = CurveUtilities.ApproximateCurve(loPoly, arc, options.DeviationTolerance, chordMax),
				crvHi = CurveUtilities.ApproximateCurve(poly, arc, options.DeviationTolerance, chordMax);
			if (crvLo == null || crvHi == null || CurveUtilities.GetMaxCurveDistance(crvLo, crvHi, options.DeviationTolerance) >= options.DeviationTolerance)
			{
				if (CurveUtilities.PolylineHausdorffDistance(loPoly, poly, options.DeviationTolerance) > options.DeviationTolerance)
					return null;
			}
			List<Polyline> hlo = new List<Polyline>();
			hlo.AddRange(loLoops);
			List<PolyCurve> hcLo = new List<PolyCurve>(), hcHi = new List<PolyCurve>();

			for (int i = 1; i < loLoops.Count; i++)
			{
				if (loLoops[i] == null)
					return null;
				if (hiLoops[i] == null)
					return null;
				hcLo.Add(CurveUtilities.ApproximateCurve(loLoops[i], arc, options.DeviationTolerance, chordMax));
			}
			// hcHi and hlo form a pool of unmatched low holes, kept aligned by offset one because
			// hlo still holds the outer loop at index 0. Each matched entry is removed, so no low
			// hole is used twice.
			hcHi.AddRange(hcLo);
			for (int i = 1; i < hiLoops.Count; i++)
			{
				Polyline hiLoop = new Polyline(hiLoops[i]);
				hiLoop.Transform(xform);
				bool found = false;
				for (int j = 1; j < hlo.Count; j++)
				{
					Polyline loPoly2 = hlo[j];
					PolyCurve loCrv = hcHi[j - 1], hiCrv = CurveUtilities.ApproximateCurve(hiLoop, arc, options.DeviationTolerance, chordMax);
					if (loCrv != null && hiCrv != null && CurveUtilities.GetMaxCurveDistance(loCrv, hiCrv, options.DeviationTolerance) < options.DeviationTolerance)
					{
						found = true;
					}
					else if (CurveUtilities.PolylineHausdorffDistance(hiLoop, loPoly2, options.DeviationTolerance) < options.DeviationTolerance)
					{
						found = true;
					}
					if (found)
					{
						hlo.RemoveAt(j);
						hcHi.RemoveAt(j - 1);
						break;
					}

				}
				if (!found)
					return null;
			}

			// The path end is where the low plane's normal line meets the high plane. If that
			// point lies below the low plane, the plane is flipped so the profile faces along the
			// path.
			double param = 0;
			Line axis = new Line(loPln.Origin, loPln.Origin + loPln.Normal);
			Intersection.LinePlane(axis, hiPln, out param);
			Point3d pt = axis.PointAt(param), testPoint = Point3d.Unset;
			loPln.RemapToPlaneSpace(pt, out testPoint);
			if (testPoint.Z < -options.Tolerance)
				loPln = new Plane(loPln.Origin, loPln.XAxis, -loPln.YAxis);
			Extrusion result = new Extrusion();
			if (crvLo != null)
			{
				crvLo.Transform(Transform.ChangeBasis(Plane.WorldXY, loPln));
				result.SetOuterProfile(CurveUtilities.FlattenToXYPlane(crvLo, options.Tolerance), true);
			}
			else
			{
				loPoly.Transform(Transform.ChangeBasis(Plane.WorldXY, loPln));
				result.SetOuterProfile(CurveUtilities.FlattenToXYPlane(new PolylineCurve(loPoly), options.Tolerance), true);
			}
			for (int i = 1; i < loLoops.Count; i++)
			{
				PolyCurve plc = hcLo[i - 1];
				if (plc != null)
				{
					plc.Transform(Transform.ChangeBasis(Plane.WorldXY, loPln));
					result.AddInnerProfile(CurveUtilities.FlattenToXYPlane(plc, options.Tolerance));
				}
				else
				{
					Polyline poly2 = new Polyline(loLoops[i]);
					poly2.Transform(Transform.ChangeBasis(Plane.WorldXY, loPln));
					result.AddInnerProfile(new PolylineCurve(poly2.ConvertAll(x => new Point3d(x.X, x.Y, 0))));
				}
			}
			result.SetPathAndUp(loPln.Origin, pt, loPln.YAxis);
			// For non-parallel caps the end is mitred. The high normal, expressed in low-plane
			// coordinates (origin plus normal, remapped), gives the miter normal.
			if (loPln.Normal.IsParallelTo(hiPln.Normal, Math.PI / 1800) == 0)
			{
				Point3d minUp = loPln.Origin + hiPln.Normal;
				loPln.RemapToPlaneSpace(minUp, out minUp);
				result.MiterPlaneNormalAtEnd = new Vector3d(minUp.X, minUp.Y, minUp.Z);
			}
			return result;
		}
	}
}
