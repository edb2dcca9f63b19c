using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcBooleanOperand: what a Boolean result combines (solids, half spaces, CSG primitives, results).</summary>
	public interface IfcBooleanOperand : IBaseClassIfc { }

	public enum IfcBooleanOperator { UNION, INTERSECTION, DIFFERENCE }

	public abstract partial class IfcSolidModel
	{
		protected IfcSolidModel(IfcProfileDef profile) : base(profile.ModelContext) { }
	}

	/// <summary>IfcSweptAreaSolid: a profile (SweptArea) swept into a solid, placed by Position.</summary>
	[Serializable]
	public abstract partial class IfcSweptAreaSolid : IfcSolidModel
	{
		internal IfcProfileDef mSweptArea = null;
		internal IfcAxis2Placement3D mPosition = null;

		public IfcProfileDef SweptArea { get { return mSweptArea; } set { mSweptArea = value; } }
		public IfcAxis2Placement3D Position { get { return mPosition; } set { mPosition = value; } }

		protected IfcSweptAreaSolid() : base() { }
		protected IfcSweptAreaSolid(IfcProfileDef profile) : base(profile) { mSweptArea = profile; }
		protected IfcSweptAreaSolid(IfcProfileDef profile, IfcAxis2Placement3D position) : this(profile) { mPosition = position; }
		/// <summary>A profile placed at a plane; genData gets the placement's StepIds.</summary>
		protected IfcSweptAreaSolid(IfcProfileDef profile, Plane plane, List<int> genData) : this(profile) { mPosition = new IfcAxis2Placement3D(ModelContext, plane, genData); }
		protected IfcSweptAreaSolid(DatabaseIfc db, IfcSweptAreaSolid s, DuplicateOptions options) : base(db, s, options)
		{
			mSweptArea = db.Factory.Duplicate(s.mSweptArea, options);
			mPosition = db.Factory.Duplicate(s.mPosition, options);
		}

		/// <summary>The transform from the solid's position to the model's coordinates.</summary>
		internal Transform getRelativeTransform() { return mPosition == null ? Transform.Identity : mPosition.Transform(); }
		/// <summary>The plane of the solid's position in model coordinates, moved by xform.</summary>
		internal virtual Plane GetTransformedPlane(Transform xform, double tol)
		{
			Plane plane = Plane.WorldXY;
			plane.Transform(getRelativeTransform());
			plane.Transform(xform);
			return plane;
		}
		/// <summary>The solid's box moved by xform.</summary>
		internal virtual BoundingBox GetTransformedBoundingBox(Transform xform, double tol)
		{
			BoundingBox box = GetBoundingBox(false, tol);
			if (box.IsValid)
				box.Transform(xform);
			return box;
		}
		/// <summary>The axis the solid is swept along, moved by xform.</summary>
		internal abstract Curve GetTransformedCurve(Transform xform, double tol);
		/// <summary>The StepId that identifies what the solid is swept from (its profile's).</summary>
		internal virtual int getContextId() { return mSweptArea == null ? StepId : mSweptArea.StepId; }
		/// <summary>Snaps the position's axes onto the world's where they are within the model's angle tolerance of it.</summary>
		internal void getConfigurationWorld()
		{
			double tol = ModelContext == null ? 1e-6 : ModelContext.ToleranceAngleRadians;
			mPosition?.Axis?.roundComponents(tol);
			mPosition?.RefDirection?.roundComponents(tol);
		}
		/// <summary>The extrusion a closed Brep is (see ExtrusionBuilder.CreateExtrusionFromBrep); null when it is none.</summary>
		internal static Extrusion extrudeLoop(Brep brep, double tol, bool stackedFaces, double deviation)
		{
			if (brep == null)
				return null;
			return ExtrusionBuilder.CreateExtrusionFromBrep(brep, new ExtrusionBuilder.ExtrusionOptions(deviation) { StackedFaces = stackedFaces }, tol);
		}
		/// <summary>A length as STEP writes it.</summary>
		protected static string formatDouble(double value) { return ParserSTEP.DoubleToString(value); }

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mSweptArea) + "," + ParserSTEP.ObjToLinkString(mPosition);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mSweptArea = ParserIfc.StripLink<IfcProfileDef>(str, ref pos, len, dictionary);
			mPosition = ParserIfc.StripLink<IfcAxis2Placement3D>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(System.Xml.XmlElement xml, BaseClassIfc host, Dictionary<string, System.Xml.XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "SweptArea", mSweptArea, processed);
			AppendXml(xml, "Position", mPosition, processed);
		}
		internal override void ReadXml(System.Xml.XmlElement xml)
		{
			base.ReadXml(xml);
			mSweptArea = ReadXmlEntity<IfcProfileDef>(xml, "SweptArea");
			mPosition = ReadXmlEntity<IfcAxis2Placement3D>(xml, "Position");
		}
	}

	/// <summary>IfcDirectrixDistanceSweptAreaSolid: a profile swept along a directrix, between two parameters of it.</summary>
	public abstract partial class IfcDirectrixDistanceSweptAreaSolid
	{
		internal IfcCurve mDirectrix = null;
		internal double mStartParam = double.NaN, mEndParam = double.NaN;

		protected IfcDirectrixDistanceSweptAreaSolid(IfcProfileDef profile, IfcAxis2Placement3D position, IfcCurve directrix) : base(profile, position) { mDirectrix = directrix; }
		protected IfcDirectrixDistanceSweptAreaSolid(DatabaseIfc db, IfcDirectrixDistanceSweptAreaSolid s, DuplicateOptions options) : base(db, s, options)
		{
			mDirectrix = db.Factory.Duplicate(s.mDirectrix, options);
			mStartParam = s.mStartParam;
			mEndParam = s.mEndParam;
		}
		/// <summary>The directrix placed by the position, moved by xform.</summary>
		internal override Curve GetTransformedCurve(Transform xform, double tol)
		{
			Curve curve = mDirectrix?.ToRhinoCurve(tol, tol);
			if (curve == null)
				return null;
			curve.Transform(xform * getRelativeTransform());
			return curve;
		}
		/// <summary>From IFC4X3 the parameters are typed (a parameter value or a length).</summary>
		static string ParameterString(double value, ReleaseVersion release)
		{
			if (double.IsNaN(value))
				return "$";
			return release < ReleaseVersion.IFC4X3_RC1 ? ParserSTEP.DoubleToString(value) : "IFCPARAMETERVALUE(" + ParserSTEP.DoubleToString(value) + ")";
		}
		static double StripParameter(string str, ref int pos, int len)
		{
			string field = ParserSTEP.StripField(str, ref pos, len);
			int open = field.IndexOf('('), close = field.LastIndexOf(')');
			if (open >= 0 && close > open)
				field = field.Substring(open + 1, close - open - 1);
			return double.TryParse(field, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double value) ? value : double.NaN;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mDirectrix) + "," + ParameterString(mStartParam, release) + "," + ParameterString(mEndParam, release);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mDirectrix = ParserIfc.StripLink<IfcCurve>(str, ref pos, len, dictionary);
			mStartParam = StripParameter(str, ref pos, len);
			mEndParam = StripParameter(str, ref pos, len);
		}
		internal override void WriteXml(System.Xml.XmlElement xml, BaseClassIfc host, Dictionary<string, System.Xml.XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Directrix", mDirectrix, processed);
			setAttribute(xml, "StartParam", XmlDouble(mStartParam));
			setAttribute(xml, "EndParam", XmlDouble(mEndParam));
		}
		internal override void ReadXml(System.Xml.XmlElement xml)
		{
			base.ReadXml(xml);
			mDirectrix = ReadXmlEntity<IfcCurve>(xml, "Directrix");
			mStartParam = ReadXmlDouble(xml, "StartParam");
			mEndParam = ReadXmlDouble(xml, "EndParam");
		}
	}

	/// <summary>IfcManifoldSolidBrep: a solid bounded by a closed shell (Outer).</summary>
	[Serializable]
	public abstract partial class IfcManifoldSolidBrep : IfcSolidModel
	{
		internal IfcClosedShell mOuter = null;
		public IfcClosedShell Outer { get { return mOuter; } set { mOuter = value; } }

		protected IfcManifoldSolidBrep() : base() { }
		protected IfcManifoldSolidBrep(IfcClosedShell outer) : base(outer.ModelContext) { mOuter = outer; }
		protected IfcManifoldSolidBrep(DatabaseIfc db, IfcManifoldSolidBrep b, DuplicateOptions options) : base(db, b, options) { mOuter = db.Factory.Duplicate(b.mOuter, options); }

		/// <summary>The Brep of the outer shell.</summary>
		internal override Brep CreateBrep(GeometryGenerateOptions options) { return mOuter?.ToBrep(options); }
		/// <summary>The mesh of the outer shell's faces.</summary>
		protected override Mesh getMeshWorker(GeometryGenerateOptions options) { return mOuter?.ToMesh(new MeshingParameters() { Tolerance = options.DeviationTolerance }); }
		/// <summary>The box of the outer shell.</summary>
		public override BoundingBox GetBoundingBox(bool accurate, double tol) { return mOuter == null ? BoundingBox.Empty : mOuter.GetBoundingBox(accurate, tol); }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mOuter); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mOuter = ParserIfc.StripLink<IfcClosedShell>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(System.Xml.XmlElement xml, BaseClassIfc host, Dictionary<string, System.Xml.XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "Outer", mOuter, processed);
		}
		internal override void ReadXml(System.Xml.XmlElement xml)
		{
			base.ReadXml(xml);
			mOuter = ReadXmlEntity<IfcClosedShell>(xml, "Outer");
		}
		protected override bool DisposeWorker(bool children)
		{
			if (children)
				mOuter?.Dispose(true);
			return base.DisposeWorker(children);
		}
	}

	/// <summary>IfcSweptDiskSolid: a disk (of Radius, hollow to InnerRadius) swept along a directrix.</summary>
	[Serializable]
	public partial class IfcSweptDiskSolid : IfcSolidModel
	{
		internal IfcCurve mDirectrix = null;
		internal double mRadius = 0, mInnerRadius = double.NaN, mStartParam = double.NaN, mEndParam = double.NaN;

		public IfcCurve Directrix { get { return mDirectrix; } set { mDirectrix = value; } }

		internal IfcSweptDiskSolid() : base() { }
		internal IfcSweptDiskSolid(DatabaseIfc db, IfcSweptDiskSolid s, DuplicateOptions options) : base(db, s, options)
		{
			mDirectrix = db.Factory.Duplicate(s.mDirectrix, options);
			mRadius = s.mRadius;
			mInnerRadius = s.mInnerRadius;
			mStartParam = s.mStartParam;
			mEndParam = s.mEndParam;
		}

		/// <summary>The directrix's box grown by the radius.</summary>
		public override BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			Curve curve = mDirectrix?.ToRhinoCurve(tol, tol);
			if (curve == null)
				return BoundingBox.Empty;
			BoundingBox box = curve.GetBoundingBox(accurate);
			box.Inflate(mRadius);
			return box;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mDirectrix) + "," + ParserSTEP.DoubleToString(mRadius) + "," +
				ParserSTEP.DoubleOptionalToString(mInnerRadius) + "," + ParserSTEP.DoubleOptionalToString(mStartParam) + "," + ParserSTEP.DoubleOptionalToString(mEndParam);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mDirectrix = ParserIfc.StripLink<IfcCurve>(str, ref pos, len, dictionary);
			mRadius = ParserSTEP.StripDouble(str, ref pos, len);
			mInnerRadius = ParserSTEP.StripDouble(str, ref pos, len);
			mStartParam = ParserSTEP.StripDouble(str, ref pos, len);
			mEndParam = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>IfcHalfSpaceSolid: the side of a surface away from its normal (AgreementFlag false) or along it (true).</summary>
	[Serializable]
	public partial class IfcHalfSpaceSolid : IfcGeometricRepresentationItem, IfcBooleanOperand
	{
		internal IfcSurface mBaseSurface = null;
		internal bool mAgreementFlag = false;

		public IfcSurface BaseSurface { get { return mBaseSurface; } set { mBaseSurface = value; } }

		internal IfcHalfSpaceSolid() : base() { }
		internal IfcHalfSpaceSolid(DatabaseIfc db, IfcHalfSpaceSolid h, DuplicateOptions options) : base(db, h, options)
		{
			mBaseSurface = db.Factory.Duplicate(h.mBaseSurface, options);
			mAgreementFlag = h.mAgreementFlag;
		}
		public IfcHalfSpaceSolid(IfcSurface surface, bool agreementFlag) : base(surface.ModelContext) { mBaseSurface = surface; mAgreementFlag = agreementFlag; }
		/// <summary>The half space of a plane; genData gets the StepIds made, the half space's last.</summary>
		public IfcHalfSpaceSolid(DatabaseIfc db, Plane plane, bool agreementFlag, List<int> genData = null) : this(new IfcPlane(db, plane, genData), agreementFlag) { genData?.Add(StepId); }

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mBaseSurface) + "," + ParserSTEP.BoolToString(mAgreementFlag);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mBaseSurface = ParserIfc.StripLink<IfcSurface>(str, ref pos, len, dictionary);
			mAgreementFlag = ParserSTEP.StripBool(str, ref pos, len);
		}
	}

	/// <summary>IfcBooleanResult: the union, intersection or difference of two operands.</summary>
	[Serializable]
	public partial class IfcBooleanResult : IfcGeometricRepresentationItem, IfcBooleanOperand
	{
		internal IfcBooleanOperator mOperator = IfcBooleanOperator.DIFFERENCE;
		internal IfcBooleanOperand mFirstOperand = null, mSecondOperand = null;

		public IfcBooleanOperand FirstOperand { get { return mFirstOperand; } set { mFirstOperand = value; } }
		public IfcBooleanOperand SecondOperand { get { return mSecondOperand; } set { mSecondOperand = value; } }

		internal IfcBooleanResult() : base() { }
		internal IfcBooleanResult(DatabaseIfc db, IfcBooleanResult b, DuplicateOptions options) : base(db, b, options)
		{
			mOperator = b.mOperator;
			mFirstOperand = db.Factory.Duplicate(b.mFirstOperand, options);
			mSecondOperand = db.Factory.Duplicate(b.mSecondOperand, options);
		}
		public IfcBooleanResult(IfcBooleanOperator op, IfcBooleanOperand first, IfcBooleanOperand second) : base(first.ModelContext)
		{
			mOperator = op;
			mFirstOperand = first;
			mSecondOperand = second;
		}

		/// <summary>
		/// The swept area solid the result starts from (following first operands down), with the
		/// second operands met on the way added to others (innermost first); null when the first
		/// operand at the bottom is no swept area solid.
		/// </summary>
		internal IfcSweptAreaSolid childSweptAreaSolid(List<IfcBooleanOperand> others)
		{
			IfcSweptAreaSolid result = mFirstOperand is IfcBooleanResult inner ? inner.childSweptAreaSolid(others) : mFirstOperand as IfcSweptAreaSolid;
			if (mSecondOperand != null)
				others.Add(mSecondOperand);
			return result;
		}
		/// <summary>The profile of the swept area solid the result starts from (null when there is none).</summary>
		internal IfcProfileDef GetSweptAreaProfile() { return childSweptAreaSolid(new List<IfcBooleanOperand>())?.SweptArea; }

		/// <summary>
		/// The Brep of the result. This build has no Brep Boolean, so a difference is never carried
		/// out: with IgnoreUnsuccessfulBooleanDifference the first operand's Brep stands for it,
		/// otherwise the result has none (null), as for a failed Boolean.
		/// </summary>
		internal override Brep CreateBrep(GeometryGenerateOptions options)
		{
			Brep first = (mFirstOperand as IfcRepresentationItem)?.CreateBrep(options);
			if (first == null)
				return null;
			return mOperator == IfcBooleanOperator.DIFFERENCE && options.IgnoreUnsuccessfulBooleanDifference ? first : null;
		}
		/// <summary>
		/// The box holding the result: the first operand's for a difference, the overlap of both
		/// boxes for an intersection, both for a union (a half space has no box of its own).
		/// </summary>
		public override BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			BoundingBox first = (mFirstOperand as IfcRepresentationItem)?.GetBoundingBox(accurate, tol) ?? BoundingBox.Empty;
			BoundingBox second = mSecondOperand is IfcHalfSpaceSolid ? BoundingBox.Empty : (mSecondOperand as IfcRepresentationItem)?.GetBoundingBox(accurate, tol) ?? BoundingBox.Empty;
			switch (mOperator)
			{
				case IfcBooleanOperator.UNION:
					first.Union(second);
					return first;
				case IfcBooleanOperator.INTERSECTION:
					if (!second.IsValid)
						return first;
					return BoundingBox.Intersection(first, second);
				default:
					return first;
			}
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(mOperator) + "," + ParserSTEP.ObjToLinkString(mFirstOperand) + "," + ParserSTEP.ObjToLinkString(mSecondOperand);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mOperator = ParserIfc.StripEnum(str, ref pos, len, IfcBooleanOperator.DIFFERENCE);
			mFirstOperand = ParserIfc.StripLink<IfcBooleanOperand>(str, ref pos, len, dictionary);
			mSecondOperand = ParserIfc.StripLink<IfcBooleanOperand>(str, ref pos, len, dictionary);
		}
		protected override bool DisposeWorker(bool children)
		{
			if (children)
			{
				(mFirstOperand as BaseClassIfc)?.Dispose(true);
				(mSecondOperand as BaseClassIfc)?.Dispose(true);
			}
			return base.DisposeWorker(children);
		}
	}

	/// <summary>IfcBooleanClippingResult: a swept solid (or clipping result) less a half space.</summary>
	[Serializable]
	public partial class IfcBooleanClippingResult : IfcBooleanResult
	{
		internal IfcBooleanClippingResult() : base() { }
		internal IfcBooleanClippingResult(DatabaseIfc db, IfcBooleanClippingResult b, DuplicateOptions options) : base(db, b, options) { }
		public IfcBooleanClippingResult(IfcBooleanOperand solid, IfcHalfSpaceSolid halfSpace) : base(IfcBooleanOperator.DIFFERENCE, solid, halfSpace) { }
	}
}
