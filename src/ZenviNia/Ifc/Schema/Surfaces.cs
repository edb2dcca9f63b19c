using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcSurface: a surface; Convert makes one from a Rhino surface.</summary>
	[Serializable]
	public abstract partial class IfcSurface : IfcGeometricRepresentationItem, IfcGeometricSetSelect
	{
		protected IfcSurface() : base() { }
		protected IfcSurface(DatabaseIfc db) : base(db) { }
		protected IfcSurface(DatabaseIfc db, IfcSurface s, DuplicateOptions options) : base(db, s, options) { }

		/// <summary>The surface of a Brep face (see Convert for a surface).</summary>
		internal static IfcSurface Convert(DatabaseIfc db, BrepFace face, GeometryToIfcOptions options, List<int> genData)
		{
			return Convert(db, (Surface)face, options, genData);
		}
		/// <summary>
		/// The IFC surface of a Rhino surface: a plane within the tolerance becomes an IfcPlane;
		/// null for a surface that is not planar (no other kind is converted).
		/// </summary>
		internal static IfcSurface Convert(DatabaseIfc db, Surface surface, GeometryToIfcOptions options, List<int> genData)
		{
			if (surface == null)
				return null;
			if (surface.TryGetPlane(out Plane plane, options.Tolerance))
				return new IfcPlane(db, plane, genData);
			return null;
		}
	}

	/// <summary>IfcBoundedSurface: a surface of finite area.</summary>
	[Serializable]
	public abstract partial class IfcBoundedSurface : IfcSurface
	{
		protected IfcBoundedSurface() : base() { }
		protected IfcBoundedSurface(DatabaseIfc db, IfcBoundedSurface s, DuplicateOptions options) : base(db, s, options) { }
	}

	/// <summary>IfcElementarySurface: a plane, cylinder, cone or sphere placed by Position.</summary>
	[Serializable]
	public abstract partial class IfcElementarySurface : IfcSurface
	{
		internal IfcAxis2Placement3D mPosition = null;
		public IfcAxis2Placement3D Position { get { return mPosition; } set { mPosition = value; } }

		protected IfcElementarySurface() : base() { }
		protected IfcElementarySurface(IfcAxis2Placement3D position) : base(position.ModelContext) { mPosition = position; }
		protected IfcElementarySurface(DatabaseIfc db, IfcElementarySurface s, DuplicateOptions options) : base(db, s, options) { mPosition = db.Factory.Duplicate(s.mPosition, options); }

		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mPosition); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPosition = ParserIfc.StripLink<IfcAxis2Placement3D>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(System.Xml.XmlElement xml, BaseClassIfc host, Dictionary<string, System.Xml.XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Position", mPosition, processed);
		}
		internal override void ReadXml(System.Xml.XmlElement xml)
		{
			base.ReadXml(xml);
			mPosition = ReadXmlEntity<IfcAxis2Placement3D>(xml, "Position");
		}
	}

	/// <summary>IfcPlane: the XY plane of its position.</summary>
	[Serializable]
	public partial class IfcPlane : IfcElementarySurface
	{
		/// <summary>The plane in model coordinates.</summary>
		public Plane Plane { get { return mPosition == null ? Plane.WorldXY : mPosition.Plane(); } }

		internal IfcPlane() : base() { }
		internal IfcPlane(DatabaseIfc db, IfcPlane p, DuplicateOptions options) : base(db, p, options) { }
		/// <summary>The IFC plane of a Rhino plane; genData gets the StepIds made, the plane's last.</summary>
		public IfcPlane(DatabaseIfc db, Plane plane, List<int> genData) : base(new IfcAxis2Placement3D(db, plane, genData)) { genData?.Add(StepId); }

		internal override bool IsGeometricallyEqual(BaseClassIfc e, double tol)
		{
			if (!(e is IfcPlane p))
				return false;
			Plane a = Plane, b = p.Plane;
			return Math.Abs(b.DistanceTo(a.Origin)) <= tol && a.ZAxis.IsParallelTo(b.ZAxis, tol) == 1;
		}
	}

	/// <summary>IfcSweptSurface: a profile's curve swept; SweptCurve is placed by Position.</summary>
	[Serializable]
	public abstract partial class IfcSweptSurface : IfcSurface
	{
		internal IfcProfileDef mSweptCurve = null;
		internal IfcAxis2Placement3D mPosition = null;

		public IfcAxis2Placement3D Position { get { return mPosition; } set { mPosition = value; } }

		protected IfcSweptSurface() : base() { }
		protected IfcSweptSurface(IfcProfileDef sweptCurve, IfcAxis2Placement3D position) : base(sweptCurve.ModelContext) { mSweptCurve = sweptCurve; mPosition = position; }
		protected IfcSweptSurface(DatabaseIfc db, IfcSweptSurface s, DuplicateOptions options) : base(db, s, options)
		{
			mSweptCurve = db.Factory.Duplicate(s.mSweptCurve, options);
			mPosition = db.Factory.Duplicate(s.mPosition, options);
		}
		/// <summary>The transform from the position's coordinates to the model's (the profile's own position comes before it).</summary>
		internal Transform PositionTransform() { return mPosition == null ? Transform.Identity : mPosition.Transform(); }
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mSweptCurve) + "," + ParserSTEP.ObjToLinkString(mPosition);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mSweptCurve = ParserIfc.StripLink<IfcProfileDef>(str, ref pos, len, dictionary);
			mPosition = ParserIfc.StripLink<IfcAxis2Placement3D>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcSurfaceOfLinearExtrusion: a profile's curve extruded along ExtrudedDirection by Depth.</summary>
	[Serializable]
	public partial class IfcSurfaceOfLinearExtrusion : IfcSweptSurface
	{
		internal IfcDirection mExtrudedDirection = null;
		internal double mDepth = 0;

		internal IfcSurfaceOfLinearExtrusion() : base() { }
		internal IfcSurfaceOfLinearExtrusion(DatabaseIfc db, IfcSurfaceOfLinearExtrusion s, DuplicateOptions options) : base(db, s, options)
		{
			mExtrudedDirection = db.Factory.Duplicate(s.mExtrudedDirection, options);
			mDepth = s.mDepth;
		}
		/// <summary>A profile extruded up its position's Z axis by depth.</summary>
		public IfcSurfaceOfLinearExtrusion(IfcProfileDef sweptCurve, IfcAxis2Placement3D position, double depth) : base(sweptCurve, position)
		{
			mExtrudedDirection = ModelContext.Factory.ZAxis;
			mDepth = depth;
		}

		/// <summary>The extrusion of the profile's curves (an extrusion surface; null when the profile gives no curve).</summary>
		internal override GeometryBase CreateGeometry(GeometryGenerateOptions options)
		{
			List<Curve> curves = mSweptCurve?.GetCurves(options.Precise, options.Tolerance);
			if (curves == null || curves.Count == 0)
				return null;
			Transform transform = PositionTransform() * mSweptCurve.Transform();
			Vector3d direction = (mExtrudedDirection == null ? Vector3d.ZAxis : mExtrudedDirection.Vector3d);
			direction.Unitize();
			direction = PositionTransform() * (direction * mDepth);
			Curve profile = curves[0].DuplicateCurve();
			profile.Transform(transform);
			return Surface.CreateExtrusion(profile, direction);
		}
		/// <summary>The box of the profile's curves and of them moved by the extrusion.</summary>
		public override BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			List<Curve> curves = mSweptCurve?.GetCurves(accurate, tol);
			BoundingBox box = BoundingBox.Empty;
			if (curves == null)
				return box;
			Transform transform = PositionTransform() * mSweptCurve.Transform();
			Vector3d direction = mExtrudedDirection == null ? Vector3d.ZAxis : mExtrudedDirection.Vector3d;
			direction.Unitize();
			direction = PositionTransform() * (direction * mDepth);
			foreach (Curve curve in curves)
			{
				Curve c = curve.DuplicateCurve();
				c.Transform(transform);
				BoundingBox b = c.GetBoundingBox(accurate);
				box.Union(b);
				b.Transform(Transform.Translation(direction));
				box.Union(b);
			}
			return box;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mExtrudedDirection) + "," + ParserSTEP.DoubleToString(mDepth);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mExtrudedDirection = ParserIfc.StripLink<IfcDirection>(str, ref pos, len, dictionary);
			mDepth = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}
}
