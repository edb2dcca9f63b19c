/*
 * Builds a plane interactively in three point picks: an origin, then a point the X axis is turned
 * toward, then a point that sets the Y direction. Instead of picking, the user can choose an
 * option: a world plane at the first step, or a plane at the picked origin at the second. Each
 * step is a GetPoint subclass whose mouse-move handler recomputes a preview plane with the same
 * static helpers PickPlane applies to the final point. Each draw handler shows that preview with
 * DrawPlaneGizmo. A cancel, an unmatched option or an invalid result makes PickPlane return
 * Plane.Unset.
 */
using System;
using System.Drawing;
using Rhino;
using Rhino.Commands;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Display;
using ZenviNia.SolviFen;

internal class PlaneCommands {
	public static Plane PickPlane() {
		Plane plane = Plane.Unset;
		PlaneOriginPicker go = new PlaneOriginPicker();
		GetResult res = go.Get();
		if (res == GetResult.Option) {
			if (go.Option().EnglishName == LocalEnglish.mXZ)
				return Plane.WorldZX;
			else if (go.Option().EnglishName == LocalEnglish.mYZ)
				return Plane.WorldYZ;
			else if (go.Option().EnglishName == LocalEnglish.mXY)
				return Plane.WorldXY;
			else
				return Plane.Unset;
		}
		if (res == GetResult.Point) {
			// The construction plane comes from the last mouse move; if the point was typed
			// without a move, the construction plane of the picking view is used.
			plane = go.ConstructionPlane;
			if (!plane.IsValid && go.View() != null)
				plane = go.View().ActiveViewport.ConstructionPlane();
			plane.Origin = go.Point();
		}
		else
			return Plane.Unset;
		Plane prev = plane;
		PlaneRotationPicker gz = new PlaneRotationPicker(plane);
		res = gz.Get();
		if (res == GetResult.Option) {
			string q = gz.Option().EnglishName;
			if (q == LocalEnglish.mPlane)
				return plane;
			else if (q == LocalEnglish.mPlanX)
				return new Plane(plane.Origin, Vector3d.XAxis, Vector3d.YAxis);
			else if (q == LocalEnglish.mPlanY)
				return new Plane(plane.Origin, Vector3d.YAxis, Vector3d.ZAxis);
			else if (q == LocalEnglish.mPlanZ)
				return new Plane(plane.Origin, Vector3d.ZAxis, Vector3d.XAxis);
			else
				return Plane.Unset;
		}
		else if (res == GetResult.Point)
			prev = RotatePlaneToPoint(plane, gz.Point());
		else
			return Plane.Unset;

		Plane webPlane = prev;
		PlaneAxisPicker xo = new PlaneAxisPicker(prev);
		res = xo.Get();
		if (res != GetResult.Point)
			return Plane.Unset;
		webPlane = AlignPlaneToPoint(prev, xo.Point());
		if(!webPlane.IsValid)
			return Plane.Unset;
		return webPlane;
	}
	/// <summary>
	/// Turns the plane's X axis onto the direction from the origin to the point, rotating about the
	/// origin; a point on the origin leaves the plane unchanged.
	/// </summary>
	internal static Plane RotatePlaneToPoint(Plane pl, Point3d pt) {
		Vector3d v = pt - pl.Origin;
		if(!v.IsZero)
			pl.Transform(Transform.Rotation(pl.XAxis, v, pl.Origin));
		return pl;
	}
	internal static Plane AlignPlaneToPoint(Plane pl, Point3d pt) {
		Vector3d v = pt - pl.Origin;
		if (v.IsZero)
			return pl;
		return AlignPlaneToDirection(pl, v);
	}
	/// <summary>
	/// The picked direction becomes Y, X is perpendicular to it and to the old Z, and Z completes
	/// the frame. With Z=+Z and direction -Y, the new X is -X, which is antiparallel to the old +X
	/// within one degree, so X is flipped back to +X and Z becomes -Z. A direction along the old Z
	/// gives a zero cross product and an invalid plane, which PickPlane rejects.
	/// </summary>
	private static Plane AlignPlaneToDirection(Plane pl, Vector3d direction) {
		Vector3d xaxis = Vector3d.CrossProduct(direction, pl.ZAxis);
		Vector3d zaxis = Vector3d.CrossProduct(xaxis, direction);
		xaxis.Unitize();
		direction.Unitize();
		zaxis.Unitize();
		if (pl.XAxis.IsParallelTo(xaxis, Math.PI / 180.0) < 0)
		{
			pl.XAxis = -xaxis;
			pl.YAxis = direction;
			pl.ZAxis = -zaxis;
		}
		else
		{
			pl.XAxis = xaxis;
			pl.YAxis = direction;
			pl.ZAxis = zaxis;
		}
		return pl;
	}
	internal class PlaneOriginPicker : GetPoint {
		/// <summary>
		/// Stays Unset until the first mouse move, so no gizmo is drawn before that.
		/// </summary>
		private Plane mPlane;
		public Plane ConstructionPlane {
			get { return mPlane; }
		}
		public PlaneOriginPicker() {
			mPlane = Rhino.Geometry.Plane.Unset;
			this.SetCommandPrompt(LocalEnglish.mGetOriginPromp);
			this.MouseMove += PointMouseMove;
			this.DynamicDraw += FrameDrawDynamicDraw;
			this.AddOption(LocalEnglish.mXZ);
			this.AddOption(LocalEnglish.mYZ);
			this.AddOption(LocalEnglish.mXY);
		}
		private void PointMouseMove(object sender, GetPointMouseEventArgs e) {
			mPlane = e.Viewport.ConstructionPlane();
			mPlane.Origin = e.Point;
		}
		private void FrameDrawDynamicDraw(object sender, GetPointDrawEventArgs e) {
			if (!mPlane.IsValid)
				return;
			DrawPlaneGizmo(e.Display, e.Viewport, mPlane);
		}
	}

	private class PlaneRotationPicker : GetPoint {
		/// <summary>
		/// Holds the input plane so each mouse move rotates from it rather than from the last
		/// preview, keeping rotations from accumulating.
		/// </summary>
		private Plane mWorkingPlane;
		private Plane mPlane;
		public PlaneRotationPicker(Plane plane) {
			mWorkingPlane = plane;
			mPlane = plane;
			this.SetCommandPrompt(LocalEnglish.mGetOriginPromp);
			this.MouseMove += MouseMoveHandler;
			this.DynamicDraw += DynamicDrawHandler;
			this.SetBasePoint(plane.Origin, false);
			this.AddOption(LocalEnglish.mPlane);
			this.AddOption(LocalEnglish.mPlanX);
			this.AddOption(LocalEnglish.mPlanY);
			this.AddOption(LocalEnglish.mPlanZ);
		}
		public Plane CurrentPlane {
			get { return mPlane; }
		}
		private void MouseMoveHandler(object sender, GetPointMouseEventArgs e) {
			mPlane = RotatePlaneToPoint(mWorkingPlane, e.Point);
		}
		private void DynamicDrawHandler(object sender, GetPointDrawEventArgs e) {
			if (!mPlane.IsValid)
				return;
			DrawPlaneGizmo(e.Display, e.Viewport, mPlane);
		}
	}

	private class PlaneAxisPicker : GetPoint	{
		private Plane mWorkingPlane;
		private Plane mPlane;
		public PlaneAxisPicker(Plane plane) {
			mWorkingPlane = plane;
			mPlane = plane;
			this.SetCommandPrompt(LocalEnglish.mGetOriginPromp);
			MouseMove += MouseMoveHandler;
			DynamicDraw += DynamicDrawHandler;
			this.SetBasePoint(plane.Origin, false);
			// Constraining to the plane through the origin normal to X keeps the picked direction
			// perpendicular to the X axis, so alignment changes only Y and Z.
			Rhino.Geometry.Plane constrainPlane = new Rhino.Geometry.Plane(plane.Origin, plane.XAxis);
			this.Constrain(constrainPlane, false);
		}
		public Plane AxisPlane {
			get { return mPlane; }
		}

		private void MouseMoveHandler(object sender, GetPointMouseEventArgs e) {
			mPlane = AlignPlaneToPoint(mWorkingPlane, e.Point);
		}
		private void DynamicDrawHandler(object sender, GetPointDrawEventArgs e) {
			if (!mPlane.IsValid)
				return;
			DrawPlaneGizmo(e.Display, e.Viewport, mPlane);
		}
	}
	/// <summary>
	/// Draws an 11 by 11 grid of gray lines on the plane, with the positive X half-axis as a thick
	/// dark red arrow and the positive Y half-axis as a dark green one.
	/// </summary>
	internal static void DrawPlaneGizmo(DisplayPipeline display, RhinoViewport viewport, Plane plane) {
		double screenScale;
		if (!viewport.GetWorldToScreenScale(plane.Origin, out screenScale))
			return;
		// The gizmo is 10 world units unless that is under 20 pixels. For example, at 0.5 pixels
		// per unit, 10 units would be 5 pixels, so length becomes 40 and scale becomes 8. The grid
		// then spans -40 to 40 in each direction.
		double length = 10.0;
		if (length * screenScale < 20.0)
			length = 20.0 / screenScale;
		double scale = length * 0.2;
		int i;
		for (i = -5; i <= 5; i++) {
			Point3d a = plane.PointAt(-5 * scale, i * scale);
			Point3d b = plane.PointAt(5 * scale, i * scale);
			// The centre line is split so that only its positive half gets the colored arrow, with
			// a triangular head just past the grid edge.
			if (i == 0) {
				Point3d origin = plane.Origin;
				Point3d pt = plane.PointAt(5.5 * scale, i * scale);
				Point3d pt2 = plane.PointAt(5.0 * scale, (i - 0.25) * scale);
				Point3d pt3 = plane.PointAt(5.0 * scale, (i + 0.25) * scale);
				display.DrawLine(a, origin, Color.Gray);
				display.DrawLine(origin, b, Color.DarkRed, 3);
				display.DrawPolygon(new Point3d[] { pt2, pt, pt3 }, Color.DarkRed, true);
			}
			else
				display.DrawLine(a, b, Color.Gray);
		}
		for (i = -5; i <= 5; i++) {
			Point3d a = plane.PointAt(i * scale, -5 * scale);
			Point3d b = plane.PointAt(i * scale, 5 * scale);
			if (i == 0) {
				Point3d origin = plane.Origin;
				Point3d pt =  plane.PointAt(i * scale, 5.5 * scale);
				Point3d pt2 =  plane.PointAt((i - 0.25) * scale, 5.0 * scale);
				Point3d pt3 = plane.PointAt((i + 0.25) * scale, 5.0 * scale);
				display.DrawLine(a, origin, Color.Gray);
				display.DrawLine(origin, b, Color.DarkGreen, 3);
				display.DrawPolygon(new Point3d[] { pt2, pt, pt3 }, Color.DarkGreen, true);
			}
			else
				display.DrawLine(a, b, Color.Gray);
		}
	}
}
