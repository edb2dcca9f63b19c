/*
 * Models a planar profile bounded by one outer curve, and converts it to and from STEP text, JSON,
 * XML and Rhino geometry. Copying, parsing, writing, rounding and disposal each call the base
 * class first and then handle the outer curve. FromBrep flattens a single planar Brep face into
 * local XY coordinates and hands it to FromCurves. FromCurves joins the face's edges into loops,
 * takes the largest loop as the outer boundary and turns the rest into voids. TryImprove
 * simplifies a composite-curve outline in place, and FitRectangle recovers an axis-aligned
 * rectangle from the outline's polyline.
 */
using Rhino.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using ZenviNia.STEP;
using Newtonsoft.Json.Linq;

namespace ZenviNia.Ifc
{
	[Serializable]
	public class IfcArbitraryClosedProfileDef : IfcProfileDef
	{
		/// <summary>
		/// Boundary of the profile; every geometric method below reads it without a null check.
		/// </summary>
		private IfcCurve mOuterCurve;
		public IfcCurve OuterCurve { get { return mOuterCurve; } set {  mOuterCurve = value; } }
		internal IfcArbitraryClosedProfileDef()
		{
		}
		/// <summary>
		/// Copy constructor: the outer curve is duplicated into the target database together with
		/// the base data.
		/// </summary>
		internal IfcArbitraryClosedProfileDef(DatabaseIfc db, IfcArbitraryClosedProfileDef p, DuplicateOptions options)
			: base(db, p, options)
		{
			OuterCurve = p.OuterCurve.Duplicate(db, options) as IfcCurve;
		}
		public IfcArbitraryClosedProfileDef(string name, IfcCurve boundedCurve)
			: base(boundedCurve.ModelContext, name)
		{
			mOuterCurve = boundedCurve;
		}
		/// <summary>
		/// An instance of the with-voids subclass that has no inner curves reports itself under
		/// this plain class name.
		/// </summary>
		public override string StepClassName { get { return (this is IfcArbitraryProfileDefWithVoids && (this as IfcArbitraryProfileDefWithVoids).InnerCurves.Count == 0) ? "IfcArbitraryClosedProfileDef" : base.StepClassName; } }
		internal override void SetFromJson(JObject jProp)
		{
			base.SetFromJson(jProp);
			OuterCurve = ModelContext.ParseJsonObject<IfcBoundedCurve>(jProp["OuterCurve"] as JObject);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, BaseClassIfc.SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			obj["OuterCurve"] = OuterCurve.getJson(this, options);
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + ",#" + mOuterCurve.StepId.ToString(); }
		internal override void parse(string str, ref int ipos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref ipos, release, len, dictionary);
			// The STEP reference is resolved through the dictionary, so the referenced curve must
			// already have been parsed.
			mOuterCurve = dictionary[ParserSTEP.StripLink(str, ref ipos, len)] as IfcCurve;
		}
		internal override void ReadXml(System.Xml.XmlElement element)
		{
			base.ReadXml(element);
			foreach (XmlNode node in element.ChildNodes)
			{
				// Only child nodes named exactly "OuterCurve" are read; any others are ignored
				// here and left to the base class.
				if (string.Compare(node.Name, "OuterCurve") == 0)
					OuterCurve = ModelContext.ParseXml<IfcBoundedCurve>(node as System.Xml.XmlElement);
			}
		}
		internal override void WriteXml(XmlElement element, BaseClassIfc host, Dictionary<string, XmlElement> reObjects)
		{
			base.WriteXml(element, host, reObjects);
			element.AppendChild(OuterCurve.GetXML(element.OwnerDocument, "OuterCurve", this, reObjects));
		}
		internal override bool IsEquivalentTo(BaseClassIfc obj, double tol)
		{
			IfcArbitraryClosedProfileDef aPD = obj as IfcArbitraryClosedProfileDef;
			if (aPD == null)
				return false;
			// The same curve instance counts as equivalent at once; otherwise the two curves are
			// compared geometrically within the tolerance.
			if (aPD.mOuterCurve != mOuterCurve && !OuterCurve.IsEquivalentTo(aPD.OuterCurve, tol))
				return false;
			return base.IsEquivalentTo(obj, tol);
		}
		public IfcArbitraryClosedProfileDef(string name, IfcCurve boundedCurve, List<int> genData)
			: base(boundedCurve.ModelContext, genData)
		{
			Name = name;
			mOuterCurve = boundedCurve;
		}
		internal override void roundDimensions(int decimals)
		{
			base.roundDimensions(decimals);
			OuterCurve.roundDimensions(decimals);
		}
		/// <summary>
		/// The outer curve is disposed only when children are disposed too, so a shared curve
		/// survives when only the profile is removed.
		/// </summary>
		protected override bool DisposeWorker(bool children)
		{
			if (children)
				OuterCurve?.Dispose(children);
			return base.DisposeWorker(children);
		}
		/// <summary>
		/// If the converted curve is open but can be read as a polyline, its first point is
		/// appended to close it. An open curve that is not a polyline is returned as it is.
		/// </summary>
		protected override Curve calcPerimeter(bool precise, double tol)
		{
			Curve curve = OuterCurve.ToRhinoCurve(tol, tol);
			if(curve.IsClosed == false)
			{
				if(curve.TryGetPolyline(out Polyline pl))
				{
					pl.Add(pl[0]);
					return new PolylineCurve(pl);
				}
			}
			return curve;
		}
		/// <summary>
		/// Returns null when the outer curve cannot be expressed as a polyline.
		/// </summary>
		protected override Polyline Polyline(bool accurate, double tol)
		{
			if (OuterCurve is IfcPolyline)
				return (OuterCurve as IfcPolyline).ToPolyline();
			Polyline curve = new Polyline();
			Curve polyline = null;
			// In the fast path each composite segment adds only its end point, so arcs become
			// single chords. For example, a rectangle with one rounded corner gives five corner
			// points.
			if (!accurate)
			{
				if (OuterCurve is IfcCompositeCurve)
				{
					PolyCurve pc = (OuterCurve as IfcCompositeCurve).DefinitionPolycurve(tol, tol);
					curve.Add(pc.PointAtStart);
					for (int icrv = 0; icrv < pc.SegmentCount ; icrv++)
							curve.Add(pc.SegmentCurve(icrv).PointAtEnd);
					return curve;
				}
			}
			// The accurate path converts the whole curve and succeeds only if Rhino can read the
			// result as a polyline.
			polyline = OuterCurve.ToRhinoCurve(tol, tol);

			if (polyline != null && polyline.TryGetPolyline(out curve))
					return curve;
			return null;
		}
		internal IfcArbitraryClosedProfileDef(DatabaseIfc db, string name, Polyline pLine, List<int> genData)
			: base(db, genData)
		{
			Name = name;
			// Releases before IFC4 store the outline as an IfcPolyline. Later releases use a point
			// list with an indexed poly curve, and both new step ids are recorded in genData.
			if (db.Release < ReleaseVersion.IFC4)
				mOuterCurve = new IfcPolyline(db, pLine, genData);
			else
			{
				IfcCartesianPointList3D pl = new IfcCartesianPointList3D(db, pLine) ;
				genData.Add(pl.StepId);
				mOuterCurve = new IfcIndexedPolyCurve(pl);
				genData.Add((mOuterCurve as IfcIndexedPolyCurve).StepId);
			}
		}
		/// <summary>
		/// The 2D vertices are lifted to z = 0, and the curve is built with arc export on and an
		/// angle tolerance of one degree.
		/// </summary>
		public IfcArbitraryClosedProfileDef(DatabaseIfc db, string name, List<Point2d> vertex)
			: this(name, IfcBoundedCurve.Construct(db, new PolylineCurve(vertex.ConvertAll(o => new Point3d(o.X, o.Y, 0))), new IfcRepresentationItem.ConvertCurveOptions(db.Tolerance, db.Tolerance, Math.PI / 180) { ExportArcs = true }, new List<int>()))
		{
		}
		/// <summary>
		/// The box is computed in the curve's own coordinates and then transformed by wcs.
		/// </summary>
		internal override BoundingBox GetBoundingBox(bool accurate, Rhino.Geometry.Transform wcs, double tol) { BoundingBox bb = OuterCurve.GetBoundingBox(accurate, tol); bb.Transform(wcs); return bb; }
		/// <summary>
		/// Rejects a null Brep or one with more than one face, and returns null if the face is not
		/// planar within the tolerance. The out plane p is where the profile is placed.
		/// </summary>
		internal static IfcProfileDef FromBrep(DatabaseIfc db, string name, Brep brep, IfcRepresentationItem.ConvertCurveOptions options, Vector3d normal, List<int> entities, out Plane p)
		{
			double tol = options.Tolerance;
			p = Plane.Unset;
			if (brep == null)
				return null;
			Brep copy = brep.DuplicateBrep();
			if (copy.Faces.Count > 1)
				return null;
			if (copy.Faces[0].TryGetPlane(out p, tol) == false)
				return null;
			// If the face normal points more than 90 degrees away from the requested normal,
			// negating the Y axis flips the plane's Z axis.
			if (normal.IsValid && ZenviNia.Geometry.BasicOpenNurbs.calcAngleBetweenVectors(normal, p.ZAxis) > Math.PI / 2)
				p = new Plane(p.Origin, p.XAxis, -p.YAxis);

			BoundingBox bb = copy.Faces[0].GetBoundingBox(p);
			Plane pWorld = Plane.WorldXY;
			Point3d pt = pWorld.ClosestPoint(p.Origin);
			// A face already lying in world XY, with its origin within tolerance and Z pointing
			// the same way within 0.1 degree, keeps WorldXY and no transform.
			if (pt.DistanceTo(p.Origin) < tol && p.ZAxis.IsParallelTo(Vector3d.ZAxis, Math.PI / 1800) == 1)
				p = Plane.WorldXY;
			else
			{
				// bb was measured in plane coordinates, so its centre is mapped back to world
				// coordinates before it becomes the plane origin. The copy is then moved into that
				// plane's local XY.
				Point3d pCenter = bb.Center;
				pCenter.Transform(Rhino.Geometry.Transform.ChangeBasis(p, Plane.WorldXY));
				p = new Plane(pCenter, p.XAxis, p.YAxis);
				copy.Transform(Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, p));
			}
			return FromCurves(db, name, copy, options, entities);
		}
		internal static IfcProfileDef FromCurves(DatabaseIfc db, string name, Brep brep, IfcRepresentationItem.ConvertCurveOptions options, List<int> entities)
		{
			double tol = options.Tolerance;

			// Every edge bounding the face is duplicated and joined within the tolerance, giving
			// one closed curve per loop.
			int[] edges = brep.Faces[0].AdjacentEdges();
			List<Curve> edgeCurves = new List<Curve>(edges.Length);
			foreach (int edge in edges)
				edgeCurves.Add(brep.Edges[edge].DuplicateCurve());

			Curve[] curves = Curve.JoinCurves(edgeCurves, tol);
			if (curves == null || curves.Length == 0)
				return null;
			for (int icurve = 0; icurve < curves.Length; icurve++)
			{
				Curve crv = curves[icurve];
				Polyline pLine = new Polyline();
				if (crv.TryGetPolyline(out pLine))
				{
					// Polyline loops are snapped to the axes with an angle tolerance of 2.5
					// degrees; a null result leaves the original loop in place.
					pLine = CurveUtilities.SnapPolylineToAxes(pLine, tol, Math.PI / 72);
					if (pLine != null)
						curves[icurve] = new PolylineCurve(pLine);
				}
			}
			IfcRepresentationItem.ConvertCurveOptions options2 = new IfcRepresentationItem.ConvertCurveOptions(options) { ExportArcs = true, ExportSplines = true };
			// With a single loop a simple closed profile is built, and a PolyCurve is normalized
			// first so arcs and lines are merged.
			if(curves.Length == 1)
			{
				Curve c = curves[0];
				if (c is PolyCurve pc)
					c = CurveUtilities.NormalizePolyCurve(pc, false, tol, options.AngleTolerance, options.MaxArcRadius, true);
				IfcArbitraryClosedProfileDef p1 = new IfcArbitraryClosedProfileDef(name, IfcBoundedCurve.Construct(db, c, options2, entities));
				entities.Add(p1.StepId);
				return p1;
			}
			// The loop with the longest bounding-box diagonal is taken as the outer boundary. For
			// example, diagonals of 10 and 3 make loop 0 the outer loop and loop 1 a void.
			int iMax = 0;
			Curve crvMax = curves[0];
			double dMax = crvMax.GetBoundingBox(true).Diagonal.Length;
			for (int icurve = 1; icurve < curves.Length; icurve++)
			{
				crvMax = curves[icurve];
				double d = crvMax.GetBoundingBox(true).Diagonal.Length;
				if (d > dMax)
				{
					dMax = d;
					iMax = icurve;
				}
			}
			crvMax = curves[iMax];
			IfcBoundedCurve cMax = IfcBoundedCurve.Construct(db, crvMax, options2, entities);
			List<IfcCurve> innerCrvs = new List<IfcCurve>(curves.Length - 1);
			for(int icurve = 0; icurve < curves.Length; icurve++)
			{
				if (icurve != iMax)
				{
					Curve crv = curves[icurve];
					Polyline pl = null;
					// A polyline of three points has only two segments and encloses no area, so
					// such a loop is not kept as a void.
					if(!(crv.TryGetPolyline(out pl) && pl.Count == 3))
					innerCrvs.Add(IfcCurve.Construct(db, crv, options2, entities));
				}
			}
			// If every candidate void was dropped, the profile falls back to a plain closed
			// profile.
			if(innerCrvs.Count == 0)
			{
				IfcArbitraryClosedProfileDef profile = new IfcArbitraryClosedProfileDef(name, cMax);
				entities.Add(profile.StepId);
				return profile;
			}
			return new IfcArbitraryProfileDefWithVoids(name, cMax, innerCrvs, entities);
		}
		public bool Improve(double tol, double angTol) { return TryImprove(tol, angTol); }
		internal override void ImproveWithDefaults()
		{
			TryImprove(ModelContext.Tolerance, Math.PI / 180);
		}
		/// <summary>
		/// Returns true only when the outline was rebuilt. A polyline outline only refreshes its 2D
		/// points, and anything that is not a composite curve made entirely of
		/// IfcCompositeCurveSegment is left untouched.
		/// </summary>
		internal bool TryImprove(double tol, double angTol)
		{
			IfcCurve outer = OuterCurve;
			if(outer is IfcPolyline)
			{
				(outer as IfcPolyline).UpdatePoint2Ds();
				return false;
			}
			if (!(outer is IfcCompositeCurve))
				return false;
			IfcCompositeCurve cc = outer as IfcCompositeCurve;
			List<IfcCompositeCurveSegment> segments = cc.Segments.OfType<IfcCompositeCurveSegment>().ToList();
			if (segments.Count != cc.Segments.Count)
				return false;
			List<Curve> curves = segments.ToList().ConvertAll(o => o.ToRhinoCurve(tol, tol));
			PolyCurve pc = new PolyCurve();
			bool changed = false;
			// Starting from the end of the last segment makes the first pass also check the gap
			// where the loop closes.
			Point3d pt_last = curves[curves.Count - 1].PointAtEnd;
			IfcCompositeCurveSegment seg_last = segments[segments.Count - 1];
			cc.IsStartPointFlagged();
			for (int icurve = 0; icurve < curves.Count; icurve++)
			{
				Curve crv = curves[icurve];
				IfcCompositeCurveSegment seg = segments[icurve];
				if (seg.ParentCurve is IfcPolyline)
				{
					IfcPolyline ip = seg.ParentCurve as IfcPolyline;
					int numPoints = ip.GetPointCount();
					// Collinear points are removed first; any change in the point count marks the
					// outline as changed.
					ip.RemoveCollinearPoints(tol);
					if (ip.GetPointCount() != numPoints)
						changed = true;

					crv = curves[icurve] = ip.ToRhinoCurve(tol, tol);
					if (icurve > 0)
					{
						List<IfcCartesianPoint> cps = ip.Points.ToList();
						// Walking back from the end toward index 1 drops points that lie within
						// tolerance of the curve built so far, which removes overlap with earlier
						// segments. On the final segment the last point is kept because it closes
						// the loop.
						for (int ipt = cps.Count - (icurve + 1 == curves.Count ? 2 : 1); ipt >= 1; ipt--)
						{
							Point3d pt = cps[ipt].Location;
							if (pc.ClosestPoint(pt, out double t))
							{
								Point3d ptClose = pc.PointAt(t);
								if (ptClose.DistanceTo(pt) < tol)
								{
									cps.RemoveAt(ipt);
									changed = true;
								}
							}
						}
						// A segment with fewer than two points left is dropped from the rebuilt
						// curve.
						if (cps.Count < 2)
						{
							changed = true;
							continue;
						}
						if(ip.Points.Count != cps.Count)
						{
							ip.Points.Clear();
							ip.Points.AddRange(cps);
							crv = ip.ToRhinoCurve(tol, tol);
							changed = true;
						}
					}
				}
				pc.Append(crv);
				Point3d pt2 = crv.PointAtStart;
				// A gap larger than the tolerance after a non-discontinuous transition also forces
				// a rebuild.
				if (seg_last.Transition != ZenviNia.Ifc.TransitionCode.DISCONTINUOUS && pt_last.DistanceTo(pt2) > tol)
					changed = true;
				pt_last = crv.PointAtEnd;
				seg_last = seg;
			}
			if (!changed)
				return false;
			Geometry.NodeOctree octree = new Geometry.NodeOctree(tol);
			// The old segments are cleared and then rebuilt from the accumulated PolyCurve, using
			// the model's curve options.
			cc.Segments.Clear();

			cc.ConstructSegments(pc, new IfcRepresentationItem.ConvertCurveOptions(ModelContext), octree, new List<int>());
			return true;
		}
		internal IfcParameterizedProfileDef ToRectangleProfile()
		{
			if (this is IfcArbitraryProfileDefWithVoids)
				return null;
			double tol = ModelContext.Tolerance;
			BoundingBox bb = GetBoundingBox(true, Rhino.Geometry.Transform.Identity, tol);
			// Continues only when the bounding box is centred on the origin within tolerance, that
			// is when Min mirrors Max.
			if ((-1 * bb.Min).DistanceTo(bb.Max) > tol)
				return null;
			Polyline pl = Polyline(true, tol);
			if (pl != null && pl.Count == 17)
			{
				if (CurveUtilities.FitPolylinePlane(pl, tol).Normal.Z < 0)
					pl.Reverse();
				if (pl[0].DistanceTo(bb.Min) < tol)
					pl.RemoveAt(pl.Count - 1);
				else
				{
					int istart = 1;
					for (; istart < pl.Count; istart++)
						if (pl[istart].DistanceTo(bb.Min) < tol)
							break;
					if (istart > -pl.Count)
						return null;
					Polyline pLine = new Polyline();
					for (int i = istart; i < pl.Count; i++)
						pLine.Add(pl[i]);
					for (int i = 1; i < istart; i++)
						pLine.Add(pl[i]);
					pl = pLine;

				}
				return null;
			}
			return null;
		}
		/// <summary>
		/// Returns Rectangle3d.Unset when no polyline is available, and an invalid rectangle when
		/// no rule below matches.
		/// </summary>
		internal Rectangle3d FitRectangle(double tol)
		{
			Polyline pLine = Polyline(true, tol);
			if (pLine == null)
				return Rectangle3d.Unset;
			Rectangle3d rectangle = CurveUtilities.GetFlatRectangle(pLine, tol);
			if (rectangle.IsValid)
				return rectangle;
			double angTol = Math.PI / 180;
			bool isParallel(Vector3d v, Vector3d axis) { return v.IsParallelTo(axis, angTol) != 0; }
			if (pLine.Count < 5)
				return rectangle;
			Vector3d v01 = pLine[1] - pLine[0];
			Vector3d v12 = pLine[2] - pLine[1];
			Vector3d v23 = pLine[3] - pLine[2];
			Vector3d v34 = pLine[4] - pLine[3];
			// A closed five-point polyline has four sides, and opposite sides are averaged to find
			// the far corner. For (0,0),(4,0),(4,2),(0,2),(0,0), v12 = (0,2) and v34 = (0,-2), so
			// the corner is (4,0)+(0,2) = (4,2).
			if (pLine.Count == 5)
			{
				if (isParallel(v01, Vector3d.XAxis))
				{
					if (isParallel(v12, Vector3d.YAxis))
					{
						if (isParallel(v34, Vector3d.YAxis))
							return new Rectangle3d(Plane.WorldXY, pLine[0], pLine[1] + (v12 - v34) / 2);
						if (!isParallel(v23, Vector3d.XAxis))
							return rectangle;
						return new Rectangle3d(Plane.WorldXY, pLine[1], pLine[2] + (v23 - v01) / 2);
					}
					if (!isParallel(v34, Vector3d.YAxis) || !isParallel(v23, Vector3d.XAxis))
						return rectangle;
					return new Rectangle3d(Plane.WorldXY, pLine[0], pLine[3] + (v01 - v23) / 2);
				}
				if (isParallel(v01, Vector3d.YAxis))
				{
					if (isParallel(v12, Vector3d.XAxis))
					{
						if (isParallel(v34, Vector3d.XAxis))
							return new Rectangle3d(Plane.WorldXY, pLine[0], pLine[1] + (v12 - v34) / 2);
						if (!isParallel(v23, Vector3d.YAxis))
							return rectangle;
						return new Rectangle3d(Plane.WorldXY, pLine[1], pLine[2] + (v23 - v01) / 2);
					}
					if (!isParallel(v34, Vector3d.XAxis) || !isParallel(v23, Vector3d.YAxis))
						return rectangle;
					return new Rectangle3d(Plane.WorldXY, pLine[0], pLine[3] + (v01 - v23) / 2);
				}
				if (isParallel(v12, Vector3d.XAxis) && isParallel(v34, Vector3d.XAxis) && isParallel(v23, Vector3d.YAxis))
					return new Rectangle3d(Plane.WorldXY, pLine[2], pLine[3] + (v34 - v12) / 2);
				if (!isParallel(v12, Vector3d.YAxis) || !isParallel(v34, Vector3d.YAxis) || !isParallel(v23, Vector3d.XAxis))
					return rectangle;
				return new Rectangle3d(Plane.WorldXY, pLine[2], pLine[3] + (v34 - v12) / 2);
			}
			// A six-point polyline is accepted only when exactly one of its five segments is
			// neither horizontal nor vertical.
			if (pLine.Count != 6)
				return rectangle;
			int skewSegments = 0;
			for (int ipt = 1; ipt < pLine.Count; ipt++)
			{
				Vector3d segment = pLine[ipt] - pLine[ipt - 1];
				if (!isParallel(segment, Vector3d.XAxis) && !isParallel(segment, Vector3d.YAxis))
					skewSegments++;
			}
			if (skewSegments != 1)
				return rectangle;
			// The rectangle keeps the polyline's area and centroid, and its aspect comes from the
			// bounding box. With an area of 7 and a 4 by 2 box, aspect 0.5 gives width sqrt(14) ≈
			// 3.742 and height ≈ 1.871.
			AreaMassProperties amp = AreaMassProperties.Compute(new PolylineCurve(pLine));
			BoundingBox bb = pLine.BoundingBox;
			double aspect = bb.Diagonal.Y / bb.Diagonal.X;
			double width = Math.Sqrt(amp.Area / aspect);
			double height = amp.Area / width;
			Vector3d halfSize = new Vector3d(width / 2, height / 2, 0);
			return new Rectangle3d(Plane.WorldXY, amp.Centroid - halfSize, amp.Centroid + halfSize);
		}
	}
}
