/*
 * Builds Rhino geometry from a polyhedral IFC boundary representation and repairs its closed
 * shell. Reading starts with toBrep1, which welds nearby vertices through an octree, turns each
 * face into a planar loop, splits faces with exactly one off-plane vertex into triangles plus a
 * planar rest, and joins the face breps. When that yields no closed manifold solid,
 * CreateSolidBrep rewrites the shell's loops in place and then retries the conversion. It welds
 * points into shared instances, splits self-touching loops into outer loops and holes, and turns
 * faces lying inside larger coplanar faces into holes. RemoveDegenerate edits the shell's faces
 * and loops in place in a similar way, and assignSet removes faces that repeat another face's
 * vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ZenviNia.Ifc
{
	//# <summary>A polyhedral boundary representation.</summary>
	[Serializable]
	public class IfcFacetedBrep : IfcManifoldSolidBrep
	{
		#region Constructors
		internal IfcFacetedBrep() : base() { }

		/// <summary>
		/// Duplicating constructor; copying is left entirely to the base class.
		/// </summary>
		internal IfcFacetedBrep(DatabaseIfc db, IfcFacetedBrep f, DuplicateOptions options) : base(db, f, options) { }
		/// <summary>
		/// Uses the given closed shell as the outer boundary of the solid.
		/// </summary>
		public IfcFacetedBrep(IfcClosedShell s) : base(s)
		{
		}
		#endregion

		/// <summary>
		/// Returns false at the first face of the outer shell whose IsSmallPolygon check fails, and
		/// true when all pass; an outer shell with no faces gives true.
		/// </summary>
		internal bool AllFacesValid()
		{
			foreach (IfcFace face in mOuter.mCfsFaces)
			{ if(!face.IsSmallPolygon())
					return false; }
			return true;
		}
		/// <summary>
		/// Returns true only if every face of the outer shell reports IsTriangle, stopping at the
		/// first face that does not; no faces gives true.
		/// </summary>
		internal bool AllFacesOriented()
		{
			foreach (IfcFace face in mOuter.mCfsFaces)
			{
				if (!face.IsTriangle())
					return false;
			}
			return true;		
		}

		#region Methods Conversion
		/// <summary>
		/// Uses conversion options built from the database tolerance.
		/// </summary>
		public IfcFacetedBrep(DatabaseIfc db, Mesh mesh) : this(db, mesh, new IfcRepresentationItem.GeometryToIfcOptions(db.Tolerance, db))
		{
		}
		/// <summary>
		/// The mesh is turned into a closed shell by IfcClosedShell, and that shell becomes the
		/// outer boundary.
		/// </summary>
		internal IfcFacetedBrep(DatabaseIfc db, Mesh mesh, IfcRepresentationItem.GeometryToIfcOptions options) : base(new IfcClosedShell(db, mesh, options))
		{
		}
		#endregion

		#region Methods Reading
		/// <summary>
		/// Tries the faceted conversion first and uses the base implementation when it returns null
		/// or an invalid brep.
		/// </summary>
		internal override Brep CreateBrep(IfcRepresentationItem.GeometryGenerateOptions options)
		{
			Brep brep = toBrep1(options);
			if (brep != null && brep.IsValid)
				return brep;
			return base.CreateBrep(options);
		}

		/// <summary>
		/// Every failure path returns null, including any exception caught at the end, so
		/// CreateBrep can fall back to the base conversion.
		/// </summary>
		private Brep toBrep1(IfcRepresentationItem.GeometryGenerateOptions options)
		{
			IfcClosedShell shell = Outer;
			try
			{
				// The deviation tolerance sets the octree's weld distance, and it is also the
				// tolerance later used to join the face breps.
				double ang = options.DeviationTolerance;
				double tolerance = options.Tolerance;
				List<IfcFace> faces = shell.CfsFaces.ToList();
				// Maps a point's step id to its location, and only for points that were not welded
				// to an earlier one. Every vertex key put into a face is therefore a key of this
				// map, and the lookups further down rely on that.
				Dictionary<int, Point3d> vertIndices = new Dictionary<int, Point3d>();
				ZenviNia.Geometry.NodeOctree tp = new ZenviNia.Geometry.NodeOctree(ang);
				List<CandidateFace> missingFaces = new List<CandidateFace>();
				List<PlanarFace> planarFaces = new List<PlanarFace>();
				foreach (IfcFace face in faces)
				{
					List<IfcFaceBound> bnds = face.GetSortedBounds();
					if (bnds.Count < 1)
						return null;
					// Only the first sorted bound is read as the outer loop here; any other bounds
					// are read further down as holes.
					IfcPolyLoop poly = bnds[0].Bound as IfcPolyLoop;
					if (poly == null)
						return null;
					List<int> verts = new List<int>();
					// Despite its name, this set holds every key already used in this face, across
					// the outer loop and its holes. A repeated or welded vertex is added only
					// once: loop ids 10, 11, 12, 10 give verts 10, 11, 12.
					HashSet<int> lastVert = new HashSet<int>();
					Polyline pl = new Polyline();
					foreach (IfcCartesianPoint vert in poly.Polygon)
					{
						Point3d v = vert.Location;
						int key = vert.StepId;
						// A point already seen by step id reuses its stored location. Otherwise
						// the octree is searched, and a point found within the weld distance takes
						// that node's key and location, so coincident corners of neighbouring
						// faces share one key.
						if (!vertIndices.TryGetValue(vert.StepId, out v))
						{
							v = vert.Location;
							ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> node = tp.FindPoint(v);
							if (node == null)
							{
								vertIndices[vert.StepId] = v;
								tp.AddPoint(key, v);
							}
							else
							{
								key = node.Item;
								v = node.vertex.Location;
							}
						}
						if (lastVert.Add(key))
						{							
							verts.Add(key);
							pl.Add(v);
						}
					}
					// A face left with fewer than three distinct vertices after welding adds no
					// brep at all.
					if (verts.Count > 2)
					{
						// A triangle or quadrilateral with no holes takes the plane through its
						// first three points; the fitted plane is used only when those points are
						// collinear.
						if (verts.Count < 5 && bnds.Count == 1)
						{
							Plane plane = new Plane(pl[0], pl[1], pl[2]);
							if (plane.IsValid)
							{
								planarFaces.Add(new PlanarFace(verts, plane));
								continue;
							}
						}
						#region
						// A plane fitted within tolerance marks the face as planar. If no plane
						// fits, a face with holes aborts the conversion, while a face with one
						// loop becomes a candidate for splitting below.
						Plane tri = CurveUtilities.FitPolylinePlane(pl, tolerance);
						if (tri.IsValid)
						{
							if (bnds.Count == 1)
							{
								planarFaces.Add(new PlanarFace(verts, tri));
							}
							else
							{
								// The outer loop becomes the first entry of ptsi, and each hole
								// loop is collected after it.
								List<List<int>> ptsi = new List<List<int>> { verts };
								verts = new List<int>();
								foreach (IfcFaceBound bnd1 in bnds.Skip(1))
								{
									IfcPolyLoop poly1 = bnd1.Bound as IfcPolyLoop;
									if (poly1 == null)
										return null;
									foreach (IfcCartesianPoint vert in poly1.Polygon)
									{
										Point3d v = Point3d.Unset;
										int key = vert.StepId;
										if (!vertIndices.TryGetValue(vert.StepId, out v))
										{
											v = vert.Location;
											ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> node = tp.FindPoint(v);
											if (node == null)
											{
												vertIndices[vert.StepId] = v;
											}
											else
											{
												key = node.Item;
												v = node.vertex.Location;
											}
										}
										if (lastVert.Add(key))
										{
											// Each hole vertex must lie within tolerance of the
											// outer loop's plane, otherwise the whole conversion
											// returns null.
											Point3d vert1 = tri.ClosestPoint(v);
											if (vert1.DistanceTo(v) > tolerance)
												return null;// Not planar
											verts.Add(key);
										}
									}
									ptsi.Add(verts);
									verts = new List<int>();
								}
								planarFaces.Add(new PlanarFace(ptsi, tri));
							}
						}
						else if (bnds.Count != 1)
							return null;
						else
							missingFaces.Add(new CandidateFace(face, verts));
						#endregion
					}
				}
				// Non-planar faces are handled with the most vertices first. For each one, every
				// triple of vertices is tried as a plane, and a plane is kept only when exactly
				// one other vertex lies farther than tolerance from it. For a pentagon with one
				// lifted corner, any triple of the four flat corners qualifies and names the
				// lifted one.
				foreach (CandidateFace triFace in missingFaces.OrderByDescending(_ => _.PointIndices.Count))
				{
					List<int> pts = triFace.PointIndices;
					List<Tuple<Plane, int>> ptsplane = new List<Tuple<Plane, int>>();
					List<Point3d> ptsi = pts.ConvertAll(_ => vertIndices[_]);
					for (int i = 0; i < pts.Count - 2; i++)
					{
						Point3d p0 = ptsi[i];
						for (int j = i + 1; j < pts.Count - 1; j++)
						{
							Point3d p1 = ptsi[j];
							for (int k = j + 1; k < pts.Count; k++)
							{
								Point3d p2 = ptsi[k];
								Plane plane = new Plane(p0, p1, p2);
								if (plane.IsValid)
								{
									List<int> remaining = new List<int>();
									for (int l = 0; l < pts.Count; l++)
									{
										if (l == i || l == j || l == k)
											continue;
										Point3d pt3d = plane.ClosestPoint(ptsi[l]);
										if (pt3d.DistanceTo(ptsi[l]) > tolerance)
											remaining.Add(pts[l]);
									}
									if (remaining.Count == 1)
										ptsplane.Add(new Tuple<Plane, int>(plane, remaining[0]));
								}
							}
						}
					}
					// No plane leaves exactly one vertex off, for example when two or more are
					// off, so this face cannot be split and the conversion fails.
					if (ptsplane.Count == 0)
						return null;
					// The first qualifying plane is used. All points are projected onto it and the
					// polyline is closed, so pl.Count is pts.Count + 1 and pl.Count - 2 is the
					// last real vertex.
					Plane pln = ptsplane[0].Item1;
					int missing = ptsplane[0].Item2;
					Polyline pl = new Polyline();
					foreach (Point3d p in ptsi)
						pl.Add(pln.ClosestPoint(p));
					pl.Add(pl[0]);
					int index0 = pts.IndexOf(missing);
					// The neighbours of the off-plane vertex wrap around the loop: with five
					// points and index0 = 0, ind0 is 4 and ind1 is 1.
					int ind0 = index0 == 0 ? pl.Count - 2 : index0 - 1;
					int ind1 = index0 == pl.Count - 2 ? 0 : index0 + 1;
					Point3d pt1 = pl[index0], pt2 = pl[ind0], pt3 = pl[ind1];
					Line segment = new Line(pt2, pt3);
					// Tests whether the projected off-plane vertex lies on the segment between its
					// neighbours; if it does, a single triangle cut there would have no area.
					Point3d pt = segment.ClosestPoint(pt1, true);
					if (pt.DistanceTo(pt1) < tolerance)
					{
						// In the collinear case, two triangles are cut instead, each one reaching
						// one vertex further along the loop. The centroid of each triangle must
						// fall inside the projected polygon, which rejects a cut that would lie
						// outside a concave corner.
						int ind00 = ind0 == 0 ? pl.Count - 2 : ind0 - 1;
						int ind11 = ind1 == pl.Count - 2 ? 0 : ind1 + 1;
						Point3d A = pl[ind00], B = pl[ind11];
						Point3d mid0 = (A + pt2 + pt1) / 3, mid1 = (pt1 + pt3 + B) / 3;
						if(!CurveUtilities.IsPointInPlanarPolygon(pl, mid0, tolerance) || !CurveUtilities.IsPointInPlanarPolygon(pl, mid1, tolerance))
							return null;
						planarFaces.Add(new PlanarFace(new List<int> { pts[ind00], pts[ind0], pts[index0] }, Plane.Unset));
						planarFaces.Add(new PlanarFace(new List<int> { pts[index0], pts[ind1], pts[ind11] }, Plane.Unset));
						// Both neighbours are removed from the point list and the polyline. When
						// one of them is at index 0, the polyline's closing point is dropped and
						// added again so the loop stays closed. Otherwise the higher index is
						// removed first so the lower index is still correct.
						if (ind1 == 0)
						{
							pl.RemoveAt(ind0);
							pl.RemoveAt(0);
							pl.RemoveAt(pl.Count - 1);
							pl.Add(pl[0]);
							pts.RemoveAt(ind0);
							pts.RemoveAt(0);
						}
						else if (ind0 == 0)
						{
							pl.RemoveAt(ind1);
							pl.RemoveAt(0);
							pl.RemoveAt(pl.Count - 1);
							pl.Add(pl[0]);
							pts.RemoveAt(ind1);
							pts.RemoveAt(0);
						}
						else if (ind0 < ind1)
						{
							pts.RemoveAt(ind1);
							pts.RemoveAt(ind0);
							pl.RemoveAt(ind1);
							pl.RemoveAt(ind0);
						}
						else
						{
							pts.RemoveAt(ind0);
							pts.RemoveAt(ind1);
							pl.RemoveAt(ind0);
							pl.RemoveAt(ind1);
						}
					}
					else
					{
						// Otherwise the single triangle formed by the vertex and its two
						// neighbours is cut off, after the same centroid check, and the vertex is
						// removed from the loop.
						Point3d mid = (pt1 + pt2 + pt3) / 3;
						if (!CurveUtilities.IsPointInPlanarPolygon(pl, mid, tolerance))
							return null;
						planarFaces.Add(new PlanarFace(new List<int> { pts[ind0], pts[index0], pts[ind1] }, Plane.Unset));
						pts.RemoveAt(index0);
						if (index0 == 0)
						{
							pl.RemoveAt(0);
							pl.RemoveAt(pl.Count - 1);
							pl.Add(pl[0]);
						}
						else
							pl.RemoveAt(index0);
					}
					// pts is the candidate's own PointIndices list, shortened in place, and what
					// is left is recorded as a face on the chosen plane.
					planarFaces.Add(new PlanarFace(pts, pln));
				}
				List<Brep> breps = new List<Brep>();
				foreach (PlanarFace polyFace in planarFaces)
				{
					// Every loop is turned back into coordinates through vertIndices. Three or
					// four points give a corner-point brep; longer single loops and loops with
					// holes are trimmed as planar breps and must give exactly one brep.
					List<List<Point3d>> pts = polyFace.Loops.ConvertAll(_ => _.ConvertAll(__ => vertIndices[__]));					
					Brep brep = null;
					if (pts.Count == 1)
					{
						List<Point3d> vec = pts[0];
						if (vec.Count == 3)
							brep = Brep.CreateFromCornerPoints(vec[0], vec[1], vec[2], tolerance);
						else if (vec.Count == 4)
							brep = Brep.CreateFromCornerPoints(vec[0], vec[1], vec[2], vec[3], tolerance);
						else
						{
							Polyline pl2 = new Polyline(vec);
							pl2.Add(vec[0]);
							Brep[] brep1 = Brep.CreatePlanarBreps(new PolylineCurve(pl2), tolerance);
							if (brep1 == null || brep1.Length != 1)
								return null;
							brep = brep1[0];
						}
					}
					else
					{
						List<Curve> crvs = new List<Curve>();
						foreach(List<Point3d> pt in pts)
						{
							// Empty hole loops are skipped; these can occur when all of a hole's
							// vertices were already used by the outer loop.
							if(pt.Count > 0)
							{
								Polyline pl2 = new Polyline(pt);
								pl2.Add(pt[0]);
								crvs.Add(pl2.ToPolylineCurve());
							}
						}
						Brep[] planarBreps = Brep.CreatePlanarBreps(crvs, tolerance);
						if(planarBreps == null || planarBreps.Length != 1)
							return null;
						brep = planarBreps[0];
					}
					if (brep == null || !brep.IsValid)
						return null;
					breps.Add(brep);
				}
				if (breps.Count == 0)
					return null;
				// Joining uses the deviation tolerance. If more than one piece is left, the pieces
				// are merged into one brep, which must be valid for the method to return it.
				Brep[] brepArr = Brep.JoinBreps(breps, options.DeviationTolerance);
				if (brepArr != null && brepArr.Length > 0)
				{
					Brep brep1 = null;
					if (brepArr.Length == 1)
						brep1 = brepArr[0];
					else 
						brep1 = Brep.MergeBreps(brepArr, options.DeviationTolerance);
					if (brep1 != null && brep1.IsValid)
						return brep1;
				}
				return null;
			}		
			catch(Exception)
			{ }
			return null;
		}

		/// <summary>
		/// Changes the shell itself when the first attempt is not a valid closed manifold. It welds
		/// vertices into shared point instances, removes faces that are absorbed into others, and
		/// adds hole bounds, then converts again.
		/// </summary>
		internal Brep CreateSolidBrep(IfcRepresentationItem.GeometryGenerateOptions options)
		{
			double tolerance = options.Tolerance;
			double deviation = options.DeviationTolerance;
			double angle = options.AngleTolerance;
			Brep brep = CreateBrep(options);
			if (brep != null && brep.IsValid && brep.IsSolid && brep.IsManifold)
				return brep;
			// Uses the plain tolerance as the weld distance here, unlike toBrep1, which uses the
			// deviation tolerance.
			ZenviNia.Geometry.NodeOctree tree = new ZenviNia.Geometry.NodeOctree(tolerance);
			// Maps each step id to the one point instance that stands for its location, so faces
			// meeting at a corner end up holding the same IfcCartesianPoint.
			Dictionary<int, IfcCartesianPoint> points = new Dictionary<int, IfcCartesianPoint>();
			IfcClosedShell shell = Outer;
			List<IfcFace> faces = shell.CfsFaces.ToList();
			List<FaceGroup> groups = new List<FaceGroup>();
			//Replace vertices with equivalent and group faces by plane
			foreach (IfcFace face in faces)
			{
				List<IfcFaceBound> bounds = face.GetSortedBounds();
				if (bounds.Count == 0)
					continue;
				foreach (IfcFaceBound bound in bounds)
				{
					IfcPolyLoop loop = bound.Bound as IfcPolyLoop;
					List<IfcCartesianPoint> loopPoints = new List<IfcCartesianPoint>();
					IfcCartesianPoint last = null;
					foreach (IfcCartesianPoint cp in loop.Polygon)
					{
						IfcCartesianPoint mapped;
						if (!points.TryGetValue(cp.StepId, out mapped))
						{
							Point3d location = cp.Location;
							ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> node = tree.FindPoint(location);
							if (node != null)
							{
								mapped = points[node.Item];
								if (mapped.StepId != cp.StepId)
									points[cp.StepId] = mapped;
							}
							else
							{
								points[cp.StepId] = mapped = cp;
								tree.AddNode(new ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation>(cp.StepId, new ZenviNia.Geometry.PointLocation(location)));
							}
						}
						// Drops consecutive repeats produced by welding, and the next check drops
						// a last point that repeats the first. Later steps compare loops by point
						// identity and step id, and they depend on this rewrite.
						if (last == null || last.StepId != mapped.StepId)
						{
							loopPoints.Add(mapped);
							last = mapped;
						}
					}
					if (loopPoints[0].StepId == last.StepId)
						loopPoints.RemoveAt(loopPoints.Count - 1);
					loop.Polygon.Clear();
					loop.Polygon.AddRange(loopPoints);
				}
				// FaceProfile throws when the outer loop fits no plane; that exception is not
				// caught in this method.
				FaceProfile profile = new FaceProfile(face, options.Tolerance);
				bool grouped = false;
				// A face joins a group when its frame origin is within the deviation of the group
				// plane and its normal is parallel or antiparallel within the angle tolerance. The
				// loop does not stop at the first match, so a face can join several groups.
				foreach (FaceGroup group in groups)
				{
					Point3d closest = group.GroupPlane.ClosestPoint(profile.Frame.Origin);
					if (closest.DistanceTo(profile.Frame.Origin) < deviation)
					{
						if (group.GroupPlane.Normal.IsParallelTo(profile.Frame.Normal, angle) != 0)
						{
							group.Members.Add(profile);
							grouped = true;
						}
					}
				}
				if (!grouped)
					groups.Add(new FaceGroup(profile));
			}
			foreach (FaceGroup group in groups)
			{
				// Larger faces are handled first; Size is the diagonal of the outline's bounding
				// box in the face's own frame.
				List<FaceProfile> profiles = group.Members.OrderByDescending(_ => _.Size).ToList();
				//Split loops that revisit a vertex into an outer loop and a hole
				foreach (FaceProfile profile in profiles)
				{
					IfcPolyLoop loop = profile.Loop;
					List<IfcCartesianPoint> outer = loop.Polygon.ToList();
					bool repeat = true;
					while (repeat)
					{
						// When a step id repeats at i with its first occurrence at first, the loop
						// is split into tail (outer[i..end] followed by outer[0..first-1]) and
						// inner (outer[first..i-1]). For ids A, B, C, D, B, E, this gives inner B,
						// C, D and tail B, E, A, and the part with the larger bounding box becomes
						// the outer loop.
						HashSet<int> visited = new HashSet<int>();
						Dictionary<int, int> indices = new Dictionary<int, int>();
						repeat = false;
						for (int i = 0; i < loop.Polygon.Count; i++)
						{
							IfcCartesianPoint cp = loop.Polygon[i];
							if (!visited.Add(cp.StepId))
							{
								repeat = true;
								int first = indices[cp.StepId];
								List<IfcCartesianPoint> tail = Enumerable.Range(i, outer.Count - i).Select(_ => outer[_]).ToList();
								List<IfcCartesianPoint> head = new List<IfcCartesianPoint>();
								if (first > 0)
									head = Enumerable.Range(0, first).Select(_ => outer[_]).ToList();
								List<IfcCartesianPoint> inner = Enumerable.Range(first, i - first).Select(_ => outer[_]).ToList();
								tail.AddRange(head);
								Polyline tailPolyline = new Polyline(tail.Select(_ => _.Location));
								Polyline innerPolyline = new Polyline(inner.Select(_ => _.Location));
								double tailSize = tailPolyline.BoundingBox.Diagonal.Length;
								double innerSize = innerPolyline.BoundingBox.Diagonal.Length;
								if (tailSize > innerSize)
									outer = tail;
								else
								{
									outer = inner;
									inner = tail;
								}
								// Looks in the same group for the first other face whose loop
								// holds the repeated point; that face is removed once the split is
								// done.
								FaceProfile adjacent = null;
								foreach (FaceProfile other in profiles)
								{
									if (other.Face.StepId != profile.Face.StepId && other.Loop.Polygon.Contains(cp))
									{
										adjacent = other;
										break;
									}
								}
								List<IfcCartesianPoint> adjacentPoints = adjacent.Loop.Polygon.ToList();
								int index = adjacentPoints.IndexOf(cp);
								List<IfcCartesianPoint> bridge = new List<IfcCartesianPoint>();
								// Builds the bridge from the adjacent loop's points, wrapping past
								// the end. With five points and the repeated point at index 2, it
								// takes indices 3 and then 0, and the append below skips the first
								// of these.
								if (adjacentPoints.Count > 3)
								{
									if (index < adjacentPoints.Count - 2)
										bridge.AddRange(Enumerable.Range(index + 1, adjacentPoints.Count - index - 2).Select(_ => adjacentPoints[_]));
									if (index > 1)
										bridge.AddRange(Enumerable.Range(0, index - 1).Select(_ => adjacentPoints[_]));
								}
								// The point after the repeated one in the adjacent loop decides
								// which part, outer or inner, loses its first point and receives
								// the bridge points.
								IfcCartesianPoint next = adjacentPoints[index == adjacentPoints.Count - 1 ? 0 : index + 1];
								if (outer.Contains(next))
								{
									outer.RemoveAt(0);
									foreach (IfcCartesianPoint p in bridge.Skip(1).Take(bridge.Count - 1))
										outer.Add(p);
								}
								else
								{
									inner.RemoveAt(0);
									foreach (IfcCartesianPoint p in bridge.Skip(1).Take(bridge.Count - 1))
										inner.Add(p);
								}
								group.Members.Remove(adjacent);
								shell.CfsFaces.Remove(adjacent.Face);
								loop.Polygon.Clear();
								loop.Polygon.AddRange(outer);
								IfcPolyLoop innerLoop = new IfcPolyLoop(inner);
								// The inner part becomes a new hole bound and hole curve of this
								// face. The break restarts the scan of the rewritten loop, because
								// repeat is now true.
								profile.Face.Bounds.Add(new IfcFaceBound(innerLoop, false));
								Polyline hole = new Polyline(inner.Select(_ => _.Location));
								hole.Add(hole[0]);
								profile.HoleCurves.Add(new PolylineCurve(hole));
								break;
							}
							indices[cp.StepId] = i;
						}
					}
				}
				//Faces lying within larger faces become holes
				profiles = group.Members.OrderByDescending(_ => _.Size).ToList();
				for (int i = 0; i < profiles.Count; i++)
				{
					FaceProfile profile = profiles[i];
					if (profile.HoleCurves.Count == 0)
					{
						Brep faceBrep = profile.Brep;
						// Runs from the end toward i so that RemoveAt(j) shifts only entries that
						// have already been visited.
						for (int j = profiles.Count - 1; j > i; j--)
						{
							FaceProfile other = profiles[j];
							if (other.HoleCurves.Count <= 0)
							{
								bool inside = true;
								Polyline otherPolyline = other.OuterPolyline;
								foreach (Point3d pt in otherPolyline)
								{
									// A smaller face without holes counts as inside when each of
									// its outline vertices lies within the deviation of this
									// face's brep.
									if (faceBrep.ClosestPoint(pt).DistanceTo(pt) > deviation)
									{
										inside = false;
										break;
									}
								}
								if (inside)
								{
									shell.CfsFaces.Remove(other.Face);
									profiles.RemoveAt(j);
									// The contained face is always removed from the shell. It
									// becomes a new hole only if its outline differs from this
									// face's own outline and from every existing hole, so a
									// duplicate face simply disappears.
									if (!CurveUtilities.ArePointsWithinTolerance(profile.OuterPolyline, otherPolyline, tolerance))
									{
										bool matched = false;
										foreach (PolylineCurve holeCurve in profile.HoleCurves)
										{
											if (CurveUtilities.ArePointsWithinTolerance(holeCurve.ToPolyline(), otherPolyline, tolerance))
											{
												matched = true;
												break;
											}
										}
										if (!matched)
										{
											profile.Face.Bounds.Add(new IfcFaceBound(other.Loop, false));
											profile.HoleCurves.Add(other.OuterCurve);
										}
									}
								}
							}
						}
					}
				}
			}
			brep = CreateBrep(options);
			if (brep == null || !brep.IsValid || !brep.IsSolid || !brep.IsManifold)
			{
				// The third attempt sets ShortLineLength and DeviationTolerance to the plain
				// tolerance on the options object, and this tightens welding and joining in
				// toBrep1.
				options.ShortLineLength = options.Tolerance;
				options.DeviationTolerance = options.Tolerance;
				brep = CreateBrep(options);
				if (brep == null)
					return null;
			}
			if (!brep.IsValid || !brep.IsSolid || !brep.IsManifold)
				return null;
			// Merging coplanar faces is tried on a copy, and the copy is returned only if it is
			// still a valid closed manifold solid; otherwise the unmerged brep is returned.
			Brep merged = brep.DuplicateBrep();
			if (merged.MergeCoplanarFaces(tolerance))
			{
				if (merged.IsValid && merged.IsSolid && merged.IsManifold)
					return merged;
			}
			return brep;
		}

		internal override GeometryBase CreateGeometry(IfcRepresentationItem.GeometryGenerateOptions options)
		{
			IfcClosedShell shell = Outer;
			// A mesh is produced when requested, or when MaxFacesFacetedAsBrep is positive and
			// exceeded: with a limit of 500, a shell of 800 faces is meshed, while a limit of 0
			// never forces it.
			if (options.ConnectedFaceSetsAsMesh || (options.MaxFacesFacetedAsBrep > 0 && shell.CfsFaces.Count > options.MaxFacesFacetedAsBrep))
			{
				Mesh mesh = Outer.GenerateMesh(options);
				if (mesh != null && mesh.IsValid)
				{
					// Only the first mesh has its normals unified; the ToMesh fallback is returned
					// as built, and a null result falls through to the base conversion.
					mesh.UnifyNormals();
					return mesh;
				}
				mesh = ToMesh(new MeshingParameters() { Tolerance = options.Tolerance });
				if (mesh != null)
					return mesh;
			}
			return base.CreateGeometry(options);
		}

		/// <summary>
		/// A face ready for brep creation, held as loops of vertex keys into vertIndices, with the
		/// outer loop first. The plane is Plane.Unset for triangles cut from candidate faces.
		/// </summary>
		private class PlanarFace
		{
			internal Plane BasePlane;
			internal List<List<int>> Loops = new List<List<int>>();
			internal PlanarFace(List<int> pts, Plane pln)
			{
				Loops.Add(pts);
				BasePlane = pln;
			}
			internal PlanarFace(List<List<int>> pts, Plane pln)
			{
				Loops.AddRange(pts);
				BasePlane = pln;
			}
		}
		/// <summary>
		/// A single-loop face whose vertices fit no plane; the split step above shortens
		/// PointIndices in place.
		/// </summary>
		internal class CandidateFace
		{
			internal IfcFace Face;
			internal List<int> PointIndices = new List<int>();
			internal CandidateFace(IfcFace f, List<int> pts)
			{
				Face = f;
				PointIndices = pts;
			}
		}
		/// <summary>
		/// The planar description of one face, used by CreateSolidBrep to group, split and nest
		/// faces. It holds the outer loop, a frame fitted to the outline, hole curves projected
		/// onto that frame, and a trimmed brep.
		/// </summary>
		internal class FaceProfile
		{
			internal IfcFace Face;
			internal IfcPolyLoop Loop;
			internal PolylineCurve OuterCurve;
			internal Polyline OuterPolyline;
			internal double Size;
			internal Brep Brep;
			internal Plane Frame = Plane.Unset;
			internal List<PolylineCurve> HoleCurves = new List<PolylineCurve>();

			internal FaceProfile(IfcFace f, double tol)
			{
				Face = f;
				// Every bound is cast to IfcPolyLoop, and the first sorted bound is taken as the
				// outer loop.
				List<IfcPolyLoop> polys = f.GetSortedBounds().ConvertAll(_ => _.Bound as IfcPolyLoop);
				Loop = polys[0];
				OuterPolyline = Loop.Polyline(tol);
				OuterCurve = new PolylineCurve(OuterPolyline);
				Frame = CurveUtilities.FitPolylinePlane(OuterPolyline, tol);
				if (!Frame.IsValid)
					throw new Exception(" invalid plane " + polys[0].ToString());
				foreach(IfcPolyLoop poly in polys.Skip(1))
				{
					Polyline pl = poly.Polyline(tol);
					Polyline pl2 = new Polyline();
					// Hole points are projected onto the outer frame so that planar trimming
					// accepts them.
					foreach (Point3d p in pl)
					{
						Point3d p0 = Frame.ClosestPoint(p);
						pl2.Add(p0);
					} 
					HoleCurves.Add(new PolylineCurve(pl2));
				}
				CreateBrepFromOuter(tol);
				// Size is measured after mapping the outline into its own frame, so it does not
				// depend on the face's orientation. A unit square turned 45 degrees about world Z
				// has a world-box diagonal of 2 but a frame diagonal of about 1.414.
				Transform tf = Transform.ChangeBasis(Plane.WorldXY, Frame);
				Polyline pl1 = OuterPolyline.Duplicate();
				pl1.Transform(tf);
				Size = pl1.BoundingBox.Diagonal.Length;
			}
			/// <summary>
			/// Without holes, a five-point outline is built from its first four points and a
			/// four-point outline from its first three. When there are holes, or no corner brep
			/// comes out, the outline and hole curves are trimmed as planar breps, and any result
			/// other than exactly one brep throws.
			/// </summary>
			internal void CreateBrepFromOuter(double tol)
			{
				if (HoleCurves.Count == 0)
				{
					if (OuterPolyline.Count == 5)
						Brep = Brep.CreateFromCornerPoints(OuterPolyline[0], OuterPolyline[1], OuterPolyline[2], OuterPolyline[3], tol);
					else if (OuterPolyline.Count == 4)
						Brep = Brep.CreateFromCornerPoints(OuterPolyline[0], OuterPolyline[1], OuterPolyline[2], tol);
					if (Brep != null)
						return;
				}
				List<Curve> crvs = new List<Curve>() { OuterCurve };
				crvs.AddRange(HoleCurves);
				Brep[] breps = Brep.CreatePlanarBreps(crvs, tol);
				if (breps == null || breps.Length != 1)
					throw new Exception("Invalid trimming curves in IfcFace" + Face.ToString());
				Brep = breps[0];
			}
			public override string ToString()
			{
				return Face.ToString();
			}
		}
		internal class FaceGroup
		{
			/// <summary>
			/// The plane comes from the group's first member and stays fixed as further faces join.
			/// </summary>
			internal Plane GroupPlane = Plane.Unset;
			internal List<FaceProfile> Members = new List<FaceProfile>();
			internal FaceGroup(FaceProfile profile)
			{
				GroupPlane = profile.Frame; 
				Members.Add(profile);
			}
		}
		#endregion

		#region Methods Bounding Box
        //# <summary>Returns the maximum extend of the shell in world coordinate space.</summary>
        //# <returns>Returns a bounding box.</returns>
        public override BoundingBox GetBoundingBox(bool accurate, double tol)
        {
            // Only each face's first sorted bound is added to the box, and an empty shell gives
            // BoundingBox.Empty.
            BoundingBox bbox = BoundingBox.Empty;
			foreach (IfcFace face in Outer.CfsFaces)
			{
				List<IfcFaceBound> fbs = face.GetSortedBounds();
				bbox.Union(fbs[0].GetBoundingBox(false, tol));
			}
			return bbox;
        }
        //# <summary>Returns the extent of the shell when calculated on a plane.</summary>
        //# <returns>Returns a bounding box.</returns>
        public override BoundingBox GetBoundingBox(Plane plane, bool accurate, double tol)
        {
			// Same as the world-space version, except that each outer bound is measured in the
			// given plane.
			BoundingBox bbox = BoundingBox.Empty;
			foreach (IfcFace face in Outer.CfsFaces)
			{
				List<IfcFaceBound> fbs = face.GetSortedBounds();
				bbox.Union(fbs[0].GetBoundingBox(plane,false, tol));
			}
            return bbox;
        }
        
        internal void TransformPoints(Transform scale)
        {
			// Collects each distinct point once by step id, so that a vertex shared by several
			// faces is scaled only once. Every bound is cast to IfcPolyLoop.
			List<int> ids = new List<int>();
			List<IfcCartesianPoint> pts = new List<IfcCartesianPoint>();
			foreach(IfcFace face in Outer.CfsFaces)
			{
				foreach (IfcLoop loop in face.GetSortedBounds().Select(_ => _.Bound).OfType<IfcLoop>())
				{
					foreach (IfcCartesianPoint cp in ((IfcPolyLoop)loop).Polygon)
					{
						if (ids.Contains(cp.StepId))
							continue;
						ids.Add(cp.StepId);
						pts.Add(cp);
					}
				}
			}
			foreach(IfcCartesianPoint cp in pts)
				cp.scaleLocation(scale);
		}
        #endregion

        #region Methods Validation		
        internal override List<IfcRepresentationItem> CreateOptimizedGeometry(IfcRepresentationItem.GeometryOptimizeOptions options)
        {
			// The while loop runs at most once and acts as a block that can be left early. If the
			// mesh turns into any extrusions, those are returned.
			Mesh msh = Outer.ToMesh(new MeshingParameters() { Tolerance = options.DeviationTolerance });
			while(msh != null)
			{
				if (msh.IsValid)
				{
					IEnumerable<IfcGeometricRepresentationItem> results = IfcSolidModel.ConvertMeshToExtrusions(ModelContext, msh, new IfcRepresentationItem.GeometryToIfcOptions(options.DeviationTolerance, ModelContext), new List<int>());
					if (results != null && results.Count() > 0)
						return results.Select(_ => (IfcRepresentationItem)_).ToList();
				}
				break;
			}
			// Otherwise the shell is optimized in place, and FaceGraph builds the items from it.
			Outer.OptimizeGeometry(options);
			return new FaceGraph(Outer).BuildRepresentationItems(ModelContext, options);
        }
        
        //# <summary>Removes degenerate faces, edges, points in the brep.</summary>
        //# <param name="shortLength">
        //#   <para>An absolute short length value.</para>
        //# </param>
        public void RemoveDegenerate(double shortLength)
        {
			// shortLength is both the octree weld distance and the tolerance for matching edges
			// and finding points on loops.
			IfcClosedShell shell = Outer;
			double deviation = shortLength;
			ZenviNia.Geometry.NodeOctree tp = new ZenviNia.Geometry.NodeOctree(deviation, shell.GetBoundingBox(false, deviation));
			Dictionary<int, IfcCartesianPoint> ev = new Dictionary<int, IfcCartesianPoint>();
            List<Line> lines = new List<Line>();
            List<IfcPolyLoop> loops = new List<IfcPolyLoop>();
            List<IfcFace> faces = new List<IfcFace>();
            //Replace vertices with equivalent; map edges for later
            foreach (IfcFace face in shell.CfsFaces.ToList())
            {
                List<IfcFaceBound> bnds = face.GetSortedBounds();
                if (bnds.Count < 1)
                {
                    // A face with no bounds is removed. A face whose outer bound is not an
                    // IfcPolyLoop is left untouched and takes no part in the later steps.
                    shell.CfsFaces.Remove(face);
                    continue;
                }
                IfcPolyLoop loop = bnds[0].Bound as IfcPolyLoop;
                if (loop == null)
                {
                    continue;
                }
                List<IfcCartesianPoint> pts = new List<IfcCartesianPoint>();
                // Starting from the last point makes the first edge the loop's closing edge.
                Point3d lastVertex = loop.Polygon[loop.Polygon.Count - 1].Location;
                for (int j = 0; j < loop.Polygon.Count; ++j)
                {
                    IfcCartesianPoint vertex = loop.Polygon[j];
                    IfcCartesianPoint cp;
                    if (!ev.TryGetValue(vertex.StepId, out cp))
                    {
                        ZenviNia.Geometry.TreeNode<int, ZenviNia.Geometry.PointLocation> node = tp.FindPoint(vertex.Location);
                        if (node == null)
                        {
                            cp = vertex;
                            tp.AddPoint(vertex.StepId, vertex.Location);
                            ev[vertex.StepId] = cp;
                        }
                        else
                            cp = ev[node.Item];
                    }
                    pts.Add(cp);
                    Line newline = new Line(lastVertex, cp.Location);
                    // Each edge is recorded once, whichever direction it runs: an edge P to Q
                    // matches an earlier Q to P when both ends are within the deviation.
                    foreach (Line l in lines)
                    {
                        if ((l.From.DistanceTo(newline.From) < deviation && l.To.DistanceTo(newline.To) < deviation)
                            || (l.To.DistanceTo(newline.From) < deviation && l.From.DistanceTo(newline.To) < deviation))
                        {
                            newline = Line.Unset;
                            break;
                        }
                    }
                    if (newline.IsValid)
                        lines.Add(newline);
                    lastVertex = cp.Location;
                }
                loops.Add(loop);
                faces.Add(face);
				// The loop now holds the welded point instances; repeats created by welding are
				// removed after the edge pass.
				loop.Polygon.Clear();
				loop.Polygon.AddRange(pts);
			}
            // Maps canonical vertex-id strings to faces; assignSet uses it to find repeated faces.
            Dictionary<string, IfcFace> set = new Dictionary<string, IfcFace>();
            for (int i = 0; i < loops.Count; ++i)
            {
                IfcPolyLoop loop = loops[i];
                IfcFace face = faces[i];
                Polyline pl = loop.Polyline(deviation);
                if (pl == null)
                {
                    shell.CfsFaces.Remove(face);
                    continue;
                }
                Dictionary<int, int> pointsInsert = new Dictionary<int, int>();
                // If both ends of an edge lie on this loop, the loop is split along that edge. If
                // only one end lies on it, that point is queued for insertion at the next vertex
                // index.
                foreach (Line line in lines)
                {
                    double fromCoord = 0;
                    double toCoord = 0;
                    IfcCartesianPoint cFrom = null;
                    IfcCartesianPoint cTo = null;
                    if (CurveUtilities.TryFindPointOnPolyline(pl, line.From, deviation, out fromCoord))
                        cFrom = ev[tp.FindPoint(line.From).Item];
                    if (CurveUtilities.TryFindPointOnPolyline(pl, line.To, deviation, out toCoord))
                        cTo = ev[tp.FindPoint(line.To).Item];
                    if (cFrom != null && cTo != null)
                    {//Insert lines into loop
                        // Orders the two ends by their position on the loop, so that fromCoord is
                        // the smaller value.
                        if (toCoord < fromCoord)
                        {
                            IfcCartesianPoint t = cFrom;
                            cFrom = cTo;
                            cTo = t;
                            double s = fromCoord;
                            fromCoord = toCoord;
                            toCoord = s;
                        }
                        // With six vertices, fromCoord 1 and toCoord 4, the kept loop becomes P0,
                        // from, to, P4, P5 and the new face becomes to, from, P1, P2, P3.
                        List<IfcCartesianPoint> points0 = new List<IfcCartesianPoint>();
                        for (int m = 0; m < fromCoord; ++m)
                            points0.Add(loop.Polygon[m]);
                        points0.Add(cFrom);
                        points0.Add(cTo);
                        for (int m = (int)Math.Ceiling(toCoord); m < loop.Polygon.Count; ++m)
                            points0.Add(loop.Polygon[m]);
                        List<IfcCartesianPoint> points1 = new List<IfcCartesianPoint>();
                        points1.Add(cTo);
                        points1.Add(cFrom);
                        for (int m = (int)Math.Ceiling(fromCoord); m < toCoord; ++m)
                            points1.Add(loop.Polygon[m]);
                        loop.Polygon.Clear();
                        loop.Polygon.AddRange(points0);
                        IfcPolyLoop loop1 = new IfcPolyLoop(points1);
                        IfcFace face1 = new IfcFace(new IfcFaceOuterBound(loop1, true));
                        shell.CfsFaces.Add(face1);
                        // Only the first splitting edge is used, and pending insertions are
                        // dropped. The new face goes straight to assignSet and is not scanned for
                        // further edges.
                        pointsInsert.Clear();
                        assignSet(face1, loop1, shell, set);
                        break;
                    }
                    else if (cFrom != null)
                        pointsInsert[cFrom.StepId] = (int)Math.Ceiling(fromCoord);
                    else if (cTo != null)
                        pointsInsert[cTo.StepId] = (int)Math.Ceiling(toCoord);
                }
                // Each queued point is inserted at the index that was recorded for it.
                foreach (KeyValuePair<int, int> k in pointsInsert)
                    loop.Polygon.Insert(k.Value, ev[k.Key]);

                // Scans backwards so that removing entries never shifts the indices still to be
                // visited. A spike a, b, a loses b and the second a.
                for (int j = loop.Polygon.Count - 1; j > 1; j--)
                {
                    if (loop.Polygon[j - 2].StepId == loop.Polygon[j].StepId)
                    {
                        loop.Polygon.RemoveAt(j);
                        loop.Polygon.RemoveAt(j - 1);
                        j--;
                    }
                }
                // Removes spikes that wrap around the loop's end: ids A, B, C, D, A, E lose E and
                // the final A.
                if (loop.Polygon.Count > 3)//Last edge connecting to first
                {
                    while (loop.Polygon[0].StepId == loop.Polygon[loop.Polygon.Count-2].StepId)
                    {
                        loop.Polygon.RemoveAt(loop.Polygon.Count - 1);
                        loop.Polygon.RemoveAt(loop.Polygon.Count - 1);
                        if (loop.Polygon.Count < 3)
                            break;
                    }
                }
                // A loop left with fewer than three points removes its face; any other face is
                // checked for repeats.
                if (loop.Polygon.Count < 3)
                    shell.CfsFaces.Remove(face);
                else
                    assignSet(face, loop, shell, set);
            }
        }        
        /// <summary>
        /// Rotates the loop to start at the vertex nearest the origin, where the earliest vertex
        /// wins a tie. It builds id strings for both directions and removes both faces when either
        /// string is already registered. Ids 7, 3, 9, with 3 nearest, give "3,9,7" and reversed
        /// "3,7,9".
        /// </summary>
        private void assignSet(IfcFace face, IfcPolyLoop pl, IfcConnectedFaceSet shell, Dictionary<string, IfcFace> set)
        {
            double dist = pl.Polygon[0].Location.DistanceTo(Point3d.Origin);
            List<IfcCartesianPoint> pts = new List<IfcCartesianPoint>();
            List<IfcCartesianPoint> spts = new List<IfcCartesianPoint> { pl.Polygon[0] };
            foreach (IfcCartesianPoint p in pl.Polygon.Skip(1))
            {
                double dist1 = p.Location.DistanceTo(Point3d.Origin);
                if (dist1 < dist)
                {
                    pts.AddRange(spts);
                    spts.Clear();
                    dist = dist1;
                }
                spts.Add(p);
            }
            spts.AddRange(pts);

            string ids = string.Join(",", spts.Select(_ => _.StepId));
            IfcCartesianPoint pt = spts[0];
            spts.RemoveAt(0);
            spts.Reverse();
            spts.Insert(0, pt);
            string ids1 = string.Join(",", spts.Select(_ => _.StepId));
            IfcFace f = null;
            // A match removes both the earlier face and this one, while the set keeps the earlier
            // face's keys.
            if (set.TryGetValue(ids, out f) || set.TryGetValue(ids1, out f))
            {
                shell.CfsFaces.Remove(f);
                shell.CfsFaces.Remove(face);
                return;
            }
            set[ids] = face;
            set[ids1] = face;
        }
		#endregion
	}
}
