/*
 * Converts Rhino meshes into IFC representation items. It tries extruded area solids first, then
 * tessellated face sets, faceted Breps or face-based surface models. ConvertMeshToExtrusions fits
 * a plane to every mesh face, then tries each world axis and finally the largest face's normal as
 * the extrusion direction. ExtrudeBetweenPlanes tests one direction: it gathers faces lying on a
 * base and a top plane, traces the base boundary into closed polylines, and checks that every
 * other vertex projects onto those outlines. The first direction that passes yields one extruded
 * solid per profile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ZenviNia.Ifc
{
	[Serializable]
	public abstract partial class IfcSolidModel : IfcGeometricRepresentationItem, IfcBooleanOperand, IfcSolidOrShell
	{
		protected IfcSolidModel() { }
		protected IfcSolidModel(DatabaseIfc db) : base(db) { }
		protected IfcSolidModel(DatabaseIfc db, IfcSolidModel p, DuplicateOptions options) : base(db, p, options) { }

		/// <summary>
		/// Returns BoundingBox.Unset unless a derived solid overrides it, so solids without an
		/// override report an invalid box.
		/// </summary>
		internal virtual BoundingBox ComputeBoundingBox(Transform transform, double tolerance)
		{
			return BoundingBox.Unset;
		}
		/// <summary>
		/// Solids are rendered as Breps, so geometry creation is routed to CreateBrep for every
		/// subtype that does not override this.
		/// </summary>
		internal override GeometryBase CreateGeometry(IfcRepresentationItem.GeometryGenerateOptions options)
		{
			return CreateBrep(options);
		}

		internal static IEnumerable<IfcGeometricRepresentationItem> ConvertMeshToIfc(DatabaseIfc db, Mesh mesh, IfcRepresentationItem.GeometryToIfcOptions options, bool allowOpen)
		{
			return ConvertMeshInternal(db, mesh, options, allowOpen, null, null);
		}
		/// <summary>
		/// ids and createdItems may be null. createdItems receives only a faceted Brep or surface
		/// model made here; extrusions and face sets are returned without being recorded in it.
		/// </summary>
		internal static IEnumerable<IfcGeometricRepresentationItem> ConvertMeshInternal(DatabaseIfc db, Mesh mesh, IfcRepresentationItem.GeometryToIfcOptions options, bool allowOpen, List<int> ids, List<BaseClassIfc> createdItems)
		{
			if (mesh == null)
				return null;
			// An open mesh is refused unless allowOpen is set; a closed mesh passes either way.
			if (!allowOpen && !mesh.IsClosed)
				return null;
			IEnumerable<IfcGeometricRepresentationItem> extrusions = ConvertMeshToExtrusions(db, mesh, options, ids);
			if (extrusions != null)
				return extrusions;
			// Tessellated face sets are tried only for releases after IFC2x3. Under IFC2x3 a mesh
			// that fails extrusion goes straight to the Brep or surface model branches.
			if (db.Release > ReleaseVersion.IFC2x3)
			{
				IfcTessellatedFaceSet faceSet = IfcTessellatedFaceSet.FromMesh(db, mesh, options, ids);
				if (faceSet != null)
					return new List<IfcGeometricRepresentationItem>() { faceSet };
			}
			if (mesh.IsClosed)
			{
				IfcFacetedBrep brep = new IfcFacetedBrep(db, mesh, options);
				if (createdItems != null)
					createdItems.Add(brep);
				return new List<IfcGeometricRepresentationItem>() { brep };
			}
			// Reached only by open meshes, which cannot bound a solid, so their faces become an
			// open shell wrapped in a surface model.
			IfcFaceBasedSurfaceModel surfaceModel = new IfcFaceBasedSurfaceModel(new IfcOpenShell(db, mesh, options));
			if (createdItems != null)
				createdItems.Add(surfaceModel);
			return new List<IfcGeometricRepresentationItem>() { surfaceModel };
		}
		/// <summary>
		/// Returns null when no tried direction reproduces the mesh as extrusions.
		/// </summary>
		internal static IEnumerable<IfcGeometricRepresentationItem> ConvertMeshToExtrusions(DatabaseIfc db, Mesh mesh, IfcRepresentationItem.GeometryToIfcOptions options, List<int> ids)
		{
			double angleTolerance = options.AngleTolerance;
			BoundingBox bounds = mesh.GetBoundingBox(true);
			Vector3d diagonal = bounds.Diagonal;
			char[] axes = new char[] { 'X', 'Y', 'Z' };
			// Orders the axes from the bounding-box extents: face-based mode tries the shortest
			// extent first, otherwise the longest comes first. For a diagonal of (10, 2, 5),
			// face-based mode gives Y, Z, X and the other mode gives X, Y, Z.
			if (options.ExtrusionFaceBased)
			{
				if (diagonal.Z < diagonal.X)
				{
					if (diagonal.Z < diagonal.Y)
						axes = new char[] { 'Z', 'X', 'Y' };
					else
						axes = new char[] { 'Y', 'Z', 'X' };
				}
				else if (diagonal.X > diagonal.Y)
					axes = new char[] { 'Y', 'X', 'Z' };
			}
			else if (diagonal.Z > diagonal.X)
			{
				if (diagonal.Z > diagonal.Y)
					axes = new char[] { 'Z', 'X', 'Y' };
				else
					axes = new char[] { 'Y', 'Z', 'X' };
			}
			else if (diagonal.X < diagonal.Y)
				axes = new char[] { 'Y', 'X', 'Z' };

			// Each face gets a plane whose origin is used later to decide which cap plane the face
			// lies on.
			Point3d[] points = mesh.Vertices.ToPoint3dArray();
			List<MeshFaceFrame> frames = new List<MeshFaceFrame>();
			foreach (MeshFace face in mesh.Faces)
			{
				Point3d a = points[face.A];
				Point3d b = points[face.B];
				Point3d c = points[face.C];
				Polyline polyline = new Polyline();
				polyline.Add(a);
				polyline.Add(b);
				polyline.Add(c);
				Plane plane = new Plane(a, b, c);
				// Quads get a plane fitted to all four corners; if fitting fails, the plane
				// through the first three corners is kept.
				if (face.IsQuad)
				{
					polyline.Add(points[face.D]);
					if (Plane.FitPlaneToPoints(polyline, out plane) != PlaneFitResult.Success)
						plane = new Plane(a, b, c);
				}
				frames.Add(new MeshFaceFrame(face, plane));
			}
			IfcRepresentationItem.LegacyGeometryOptions geometryOptions = new IfcRepresentationItem.LegacyGeometryOptions(options);
			// The first axis that gives a valid extrusion wins, and the remaining axes are not
			// tried.
			foreach (char axis in axes)
			{
				List<IfcExtrudedAreaSolid> axisExtrusions = ExtrudeAlongAxis(db, frames, points, axis, bounds, geometryOptions, ids);
				if (axisExtrusions != null)
					return axisExtrusions;
			}

			// Fallback direction: the face with the largest area, measured on its A, B, C triangle
			// even for quads.
			MeshFace largestFace = mesh.Faces.OrderByDescending(x => ZenviNia.Geometry.BasicOpenNurbs.TriangleArea(points[x.A], points[x.B], points[x.C])).First();
			Plane basePlane = new Plane(points[largestFace.A], points[largestFace.B], points[largestFace.C]);
			Plane topPlane;
			// A face that is vertical within the angle tolerance has its normal flattened to
			// exactly horizontal, so the extrusion runs level.
			if (basePlane.Normal.IsPerpendicularTo(Vector3d.ZAxis, angleTolerance))
				basePlane = new Plane(basePlane.Origin, new Vector3d(basePlane.Normal.X, basePlane.Normal.Y, 0));
			BoundingBox planeBounds = mesh.GetBoundingBox(basePlane);
			// Extrudes toward the side of the base plane where the mesh reaches farther. Negating
			// the Y axis flips the normal, so in the else branch the top lies along the new normal
			// at distance |Min.Z|. For example, Min.Z -4 and Max.Z 1 give a flipped base and a top
			// 4 units away.
			if (Math.Abs(planeBounds.Max.Z) > Math.Abs(planeBounds.Min.Z))
				topPlane = new Plane(basePlane.Origin + basePlane.Normal * planeBounds.Max.Z, basePlane.XAxis, basePlane.YAxis);
			else
			{
				basePlane = new Plane(basePlane.Origin, basePlane.XAxis, -basePlane.YAxis);
				topPlane = new Plane(basePlane.Origin - basePlane.Normal * planeBounds.Min.Z, basePlane.XAxis, basePlane.YAxis);
			}
			List<IfcExtrudedAreaSolid> extrusions = ExtrudeBetweenPlanes(db, frames, points, geometryOptions, basePlane, topPlane, ids);
			if (extrusions != null && extrusions.Count > 0)
				return extrusions;
			return null;
		}
		private static List<IfcExtrudedAreaSolid> ExtrudeAlongAxis(DatabaseIfc db, List<MeshFaceFrame> frames, Point3d[] points, char axis, BoundingBox bounds, IfcRepresentationItem.LegacyGeometryOptions options, List<int> ids)
		{
			Plane basePlane, topPlane;
			if (axis == 'X')
			{
				// Each base plane's normal points along the positive axis (Y×Z for X, −X×Z for Y,
				// X×Y for Z), so the top plane at the bounds maximum lies at positive depth. For X
				// with Min.X 2 and Max.X 7, the depth is 5.
				basePlane = new Plane(new Point3d(bounds.Min.X, 0, 0), Vector3d.YAxis, Vector3d.ZAxis);
				topPlane = new Plane(new Point3d(bounds.Max.X, 0, 0), Vector3d.YAxis, Vector3d.ZAxis);
			}
			else if (axis == 'Y')
			{
				basePlane = new Plane(new Point3d(0, bounds.Min.Y, 0), new Vector3d(-1, 0, 0), Vector3d.ZAxis);
				topPlane = new Plane(new Point3d(0, bounds.Max.Y, 0), new Vector3d(-1, 0, 0), Vector3d.ZAxis);
			}
			else
			{
				basePlane = new Plane(new Point3d(0, 0, bounds.Min.Z), Vector3d.XAxis, Vector3d.YAxis);
				topPlane = new Plane(new Point3d(0, 0, bounds.Max.Z), Vector3d.XAxis, Vector3d.YAxis);
			}
			return ExtrudeBetweenPlanes(db, frames, points, options, basePlane, topPlane, ids);
		}
		/// <summary>
		/// Returns null whenever the mesh is not a prism between basePlane and topPlane; otherwise
		/// returns one extruded solid per profile.
		/// </summary>
		private static List<IfcExtrudedAreaSolid> ExtrudeBetweenPlanes(DatabaseIfc db, List<MeshFaceFrame> frames, Point3d[] points, IfcRepresentationItem.LegacyGeometryOptions options, Plane basePlane, Plane topPlane, List<int> ids)
		{
			double tolerance = options.Tolerance;
			double angleTolerance = options.AngleTolerance;
			double deviationTolerance = options.DeviationTolerance;
			IfcRepresentationItem.ConvertCurveOptions curveOptions = new IfcRepresentationItem.ConvertCurveOptions(options);
			Mesh baseMesh = new Mesh();
			Mesh topMesh = new Mesh();
			// Vertices are projected onto both planes in their original order, so faces copied
			// from the source mesh keep valid indices in baseMesh and topMesh.
			Transform baseProjection = Transform.PlanarProjection(basePlane);
			Transform topProjection = Transform.PlanarProjection(topPlane);
			foreach (Point3d point in points)
			{
				Point3d projected = point;
				projected.Transform(baseProjection);
				baseMesh.Vertices.Add(projected);
				projected = point;
				projected.Transform(topProjection);
				topMesh.Vertices.Add(projected);
			}
			Vector3d normal = basePlane.Normal;
			foreach (MeshFaceFrame frame in frames)
			{
				// IsParallelTo is nonzero for both same and opposite directions, so cap faces
				// facing either way count.
				if (normal.IsParallelTo(frame.Frame.Normal, angleTolerance) != 0)
				{
					Point3d origin = frame.Frame.Origin;
					Point3d baseLocal, topLocal;
					// A face near the base plane is assigned there only; the top plane is checked
					// only when the base test fails.
					if (basePlane.RemapToPlaneSpace(origin, out baseLocal) && Math.Abs(baseLocal.Z) < deviationTolerance)
						baseMesh.Faces.AddFace(frame.Face);
					else if (topPlane.RemapToPlaneSpace(origin, out topLocal) && Math.Abs(topLocal.Z) < deviationTolerance)
						topMesh.Faces.AddFace(frame.Face);
				}
			}
			// An extrusion needs faces on both caps.
			if (baseMesh.Faces.Count <= 0 || topMesh.Faces.Count <= 0)
				return null;
			FaceGraph baseGraph = new FaceGraph(baseMesh, tolerance);
			FaceGraph topGraph = new FaceGraph(topMesh, tolerance);
			List<Line> baseLines = baseGraph.GetBoundaryLines();
			List<Line> topLines = topGraph.GetBoundaryLines();
			if (baseLines.Count == 0 || topLines.Count == 0)
				return null;
			// Sorting by bounding-box diagonal puts larger outlines first; the nominated profile
			// check below pairs polylines by this order.
			List<Polyline> boundaries = CurveUtilities.JoinLinesToPolylines(baseLines, tolerance).OrderByDescending(x => x.BoundingBox.Diagonal.Length).ToList();
			foreach (Polyline boundary in boundaries)
			{
				// Any open boundary chain rejects the extrusion.
				if (!boundary.IsClosedWithinTolerance(tolerance))
					return null;
			}
			foreach (Point3d point in points)
			{
				Point3d local;
				if (!basePlane.RemapToPlaneSpace(point, out local))
					return null;
				// Every vertex off the base plane must project onto some base outline within the
				// deviation tolerance. A vertex projecting elsewhere means the sides are not
				// straight extrusions, and the mesh is rejected.
				if (Math.Abs(local.Z) > tolerance)
				{
					local = basePlane.PointAt(local.X, local.Y);
					bool found = false;
					foreach (Polyline boundary in boundaries)
					{
						if (boundary.ClosestPoint(local).DistanceTo(local) < deviationTolerance)
						{
							found = true;
							break;
						}
					}
					if (!found)
						return null;
				}
			}
			// Boundaries are re-expressed from basePlane to world XY, since the resulting solid
			// places its profile with basePlane.
			Transform toWorldXY = Transform.ChangeBasis(Plane.WorldXY, basePlane);
			foreach (Polyline boundary in boundaries)
				boundary.Transform(toWorldXY);

			IfcProfileDef profile = options.NominatedProfile;
			if (profile != null)
			{
				List<Polyline> profilePolylines = profile.CalcPolylines(false, tolerance);
				// A nominated profile is kept only when it has as many polylines as there are
				// boundaries and every point of polyline i lies within the deviation tolerance of
				// boundary i. Otherwise it is discarded and profiles are built from the
				// boundaries.
				if (profilePolylines == null || profilePolylines.Count != boundaries.Count)
					profile = null;
				else
				{
					for (int i = 0; i < profilePolylines.Count; i++)
					{
						Polyline boundary = boundaries[i];
						foreach (Point3d point in profilePolylines[i])
						{
							if (boundary.ClosestPoint(point).DistanceTo(point) > deviationTolerance)
							{
								profile = null;
								break;
							}
						}
						if (profile == null)
							break;
					}
				}
			}
			List<IfcProfileDef> profiles = new List<IfcProfileDef>();
			if (profile == null)
			{
				List<Curve> curves = new List<Curve>();
				foreach (Polyline boundary in boundaries)
				{
					// Each boundary is approximated into a PolyCurve; if that returns null, the
					// raw polyline is used.
					PolyCurve approximated = CurveUtilities.ApproximateCurve(boundary, angleTolerance, deviationTolerance, options.angleDegrees);
					if (approximated == null)
						curves.Add(new PolylineCurve(boundary));
					else
						curves.Add(approximated);
				}
				profiles.AddRange(IfcProfileDef.CreateFromCurves(db, "", curves, curveOptions, ids));
			}
			else
				profiles.Add(profile);
			if (profiles.Count == 0)
				return null;
			Point3d topOrigin;
			// The depth is the top plane origin's height in basePlane coordinates, and every
			// profile shares it.
			basePlane.RemapToPlaneSpace(topPlane.Origin, out topOrigin);
			return profiles.ConvertAll(x => new IfcExtrudedAreaSolid(x, basePlane, topOrigin.Z, ids));
		}
	}
}
