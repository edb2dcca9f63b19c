/*
 * Defines a constructive solid geometry solid and its cylinder primitive, with each class writing
 * and reading its own attributes after those of its base class. The same order is kept in STEP
 * text, in XML and when copying an entity into another database. A solid holds one root
 * expression, a primitive holds a placement, and the cylinder adds a height and a radius. A solid
 * gets its Brep from its root, and a cylinder builds its Brep from a Rhino cylinder in the plane
 * of its placement.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcCsgSolid: a solid given by a tree of boolean results over primitives (its root, TreeRootExpression).</summary>
	[Serializable]
	public partial class IfcCsgSolid : IfcSolidModel
	{
		/// <summary>IfcCsgSelect: an IfcBooleanResult or an IfcCsgPrimitive3D.</summary>
		internal IfcGeometricRepresentationItem mTreeRootExpression = null;

		internal IfcCsgSolid() : base() { }
		internal IfcCsgSolid(DatabaseIfc db, IfcCsgSolid s, DuplicateOptions options) : base(db, s, options)
		{
			// The root goes through the target database's factory, so the copy refers to an entity
			// of db and not to one of the source model.
			mTreeRootExpression = db.Factory.Duplicate(s.mTreeRootExpression, options);
		}
		public IfcCsgSolid(IfcBooleanResult booleanResult) : base(booleanResult.ModelContext) { mTreeRootExpression = booleanResult; }

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The root link follows the base attributes, the order in which parse reads them back.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mTreeRootExpression);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			IfcGeometricRepresentationItem root = ParserIfc.StripLink<IfcGeometricRepresentationItem>(str, ref pos, len, dictionary);
			// Any linked entity that is neither a boolean result nor a primitive is dropped, and
			// CreateBrep then returns null for this solid.
			mTreeRootExpression = root is IfcBooleanResult || root is IfcCsgPrimitive3D ? root : null;
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "TreeRootExpression", mTreeRootExpression, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mTreeRootExpression = ReadXmlEntity<IfcGeometricRepresentationItem>(xml, "TreeRootExpression");
		}
		protected override List<T> Extract<T>(Type type)
		{
			// The result starts with what the base classes find, then takes in what the root
			// expression's tree yields for T.
			List<T> result = base.Extract<T>(type);
			if (mTreeRootExpression != null)
				result.AddRange(mTreeRootExpression.Extract<T>());
			return result;
		}
		/// <summary>The solid of its root expression.</summary>
		internal override Brep CreateBrep(GeometryGenerateOptions options) { return mTreeRootExpression?.CreateBrep(options); }
	}

	/// <summary>IfcCsgPrimitive3D: a primitive solid placed by Position (its local origin and axes).</summary>
	[Serializable]
	public abstract partial class IfcCsgPrimitive3D : IfcGeometricRepresentationItem, IfcBooleanOperand
	{
		internal IfcAxis2Placement3D mPosition = null;

		protected IfcCsgPrimitive3D() : base() { }
		protected IfcCsgPrimitive3D(DatabaseIfc db, IfcCsgPrimitive3D p, DuplicateOptions options) : base(db, p, options)
		{
			// The placement is copied into db through the same factory as the other attributes.
			mPosition = db.Factory.Duplicate(p.mPosition, options);
		}
		protected IfcCsgPrimitive3D(IfcAxis2Placement3D position) : base(position.ModelContext) { mPosition = position; }

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mPosition);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The position is read right after the base attributes, so pos reaches the subtype's
			// own values next.
			mPosition = ParserIfc.StripLink<IfcAxis2Placement3D>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Position", mPosition, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mPosition = ReadXmlEntity<IfcAxis2Placement3D>(xml, "Position");
		}
		/// <summary>The primitive's local frame (WorldXY without a position).</summary>
		internal Plane PositionPlane() { return mPosition == null ? Plane.WorldXY : mPosition.Plane(); }
	}

	/// <summary>IfcRightCircularCylinder: a cylinder standing on the XY plane of its position, along its Z axis.</summary>
	[Serializable]
	public partial class IfcRightCircularCylinder : IfcCsgPrimitive3D
	{
		internal double mHeight = 0, mRadius = 0;

		internal IfcRightCircularCylinder() : base() { }
		internal IfcRightCircularCylinder(DatabaseIfc db, IfcRightCircularCylinder c, DuplicateOptions options) : base(db, c, options)
		{
			// The base constructor has already copied the placement, so only the two dimensions
			// are left to copy here.
			mHeight = c.mHeight;
			mRadius = c.mRadius;
		}
		/// <summary>A cylinder standing on plane; genData gets the StepIds of the placement and the cylinder.</summary>
		public IfcRightCircularCylinder(DatabaseIfc db, Plane plane, double radius, double height, List<int> genData) : base(new IfcAxis2Placement3D(db, plane, genData))
		{
			mRadius = radius;
			mHeight = height;
			// The placement's constructor runs first in the base call, so genData holds the
			// placement's ids before the cylinder's own StepId.
			genData?.Add(StepId);
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Height is written before Radius, and parse strips them in that order.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.DoubleToString(mHeight) + "," + ParserSTEP.DoubleToString(mRadius);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mHeight = ParserSTEP.StripDouble(str, ref pos, len);
			mRadius = ParserSTEP.StripDouble(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			xml.SetAttribute("Height", XmlDouble(mHeight));
			xml.SetAttribute("Radius", XmlDouble(mRadius));
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mHeight = ReadXmlDouble(xml, "Height");
			mRadius = ReadXmlDouble(xml, "Radius");
		}
		public override void roundDimensions(int digits)
		{
			// Both dimensions round to the given number of decimals, so with digits 2 a radius of
			// 0.12345 becomes 0.12.
			mHeight = Math.Round(mHeight, digits);
			mRadius = Math.Round(mRadius, digits);
		}
		/// <summary>
		/// The circle of mRadius lies in the position plane, and the cylinder runs mHeight along
		/// that plane's Z axis.
		/// </summary>
		internal Cylinder Cylinder() { return new Cylinder(new Circle(PositionPlane(), mRadius), mHeight); }
		/// <summary>The closed cylinder (a Brep: the CAD kernel's work).</summary>
		internal override Brep CreateBrep(GeometryGenerateOptions options) { return Cylinder().ToBrep(true, true); }
		public override BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			Plane plane = PositionPlane();
			BoundingBox box = BoundingBox.Empty;
			// A cylinder lies within the union of its two end circles' boxes. With WorldXY, radius
			// 1 and height 2, the box spans (-1,-1,0) to (1,1,2).
			foreach (double height in new[] { 0, mHeight })
			{
				// The end plane keeps the base plane's X and Y axes and is moved along Z by the
				// height.
				Plane end = new Plane(plane.Origin + plane.ZAxis * height, plane.XAxis, plane.YAxis);
				box.Union(new Circle(end, mRadius).BoundingBox);
			}
			return box;
		}
	}
}
