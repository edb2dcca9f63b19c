using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	public partial class IfcExtrudedAreaSolid
	{
		/// <summary>The solid as a Rhino Brep: the extrusion (see CreateExtrusion) turned into one; null where that fails.</summary>
		internal override Brep CreateBrep(IfcRepresentationItem.GeometryGenerateOptions options) { return CreateExtrusion(options.Tolerance)?.ToBrep(true); }
		/// <summary>
		/// The solid as a Rhino extrusion: the profile's curves (placed by the profile's own
		/// position) swept Depth along ExtrudedDirection from the solid's position, capped for an
		/// area profile. Null without a profile or curves, and for a direction oblique to the
		/// profile's plane, which an extrusion cannot hold.
		/// </summary>
		internal Extrusion CreateExtrusion(double tol)
		{
			if (SweptArea == null || ExtrudedDirection == null || mDepth <= 0)
				return null;
			List<Curve> curves = SweptArea.GetCurves(true, tol);
			if (curves == null || curves.Count == 0 || curves.Any(x => x == null))
				return null;
			double angleTol = ModelContext == null ? Math.PI / 1800 : ModelContext.ToleranceAngleRadians;
			int parallel = ExtrudedDirection.Vector3d.IsParallelTo(Vector3d.ZAxis, angleTol);
			if (parallel == 0)
				return null;
			Plane plane = GetTransformedPlane(Rhino.Geometry.Transform.Identity, tol);
			Point3d start = plane.Origin, end = plane.Origin + plane.ZAxis * mDepth;
			Extrusion extrusion = new Extrusion();
			// Against the profile's normal the same solid runs from the far end back to the profile.
			if (!extrusion.SetPathAndUp(parallel > 0 ? start : end - 2 * mDepth * plane.ZAxis, parallel > 0 ? end : start, plane.YAxis))
				return null;
			Rhino.Geometry.Transform profile = SweptArea.Transform();
			foreach (Curve curve in curves)
				curve.Transform(profile);
			if (!extrusion.SetOuterProfile(curves[0], SweptArea.ProfileType == IfcProfileTypeEnum.AREA))
				return null;
			foreach (Curve inner in curves.Skip(1))
				extrusion.AddInnerProfile(inner);
			return extrusion;
		}
	}

	/// <summary>IfcExtrudedAreaSolidTapered (IFC4): an extrusion whose profile changes from SweptArea at the start to EndSweptArea at Depth.</summary>
	[Serializable]
	[VersionAdded(ReleaseVersion.IFC4)]
	public partial class IfcExtrudedAreaSolidTapered : IfcExtrudedAreaSolid
	{
		internal IfcProfileDef mEndSweptArea;

		internal IfcExtrudedAreaSolidTapered() : base() { }
		internal IfcExtrudedAreaSolidTapered(DatabaseIfc db, IfcExtrudedAreaSolidTapered s, DuplicateOptions options) : base(db, s, options) { mEndSweptArea = db.Factory.Duplicate(s.mEndSweptArea, options); }

		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mEndSweptArea); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mEndSweptArea = ParserIfc.StripLink<IfcProfileDef>(str, ref pos, len, dictionary);
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			base.setJSON(obj, host, options);
			if (mEndSweptArea != null)
				obj["EndSweptArea"] = mEndSweptArea.getJson(this, options);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			mEndSweptArea = ModelContext.ParseJsonObject<IfcProfileDef>(obj["EndSweptArea"] as JObject);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "EndSweptArea", mEndSweptArea, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mEndSweptArea = ReadXmlEntity<IfcProfileDef>(xml, "EndSweptArea");
		}
	}

	/// <summary>
	/// IfcFixedReferenceSweptAreaSolid (IFC4): a profile swept along a directrix, its X axis kept
	/// towards FixedReference projected normal to the directrix.
	/// </summary>
	[Serializable]
	[VersionAdded(ReleaseVersion.IFC4)]
	public partial class IfcFixedReferenceSweptAreaSolid : IfcDirectrixDistanceSweptAreaSolid
	{
		internal IfcDirection mFixedReference;

		internal IfcFixedReferenceSweptAreaSolid() : base() { }
		internal IfcFixedReferenceSweptAreaSolid(DatabaseIfc db, IfcFixedReferenceSweptAreaSolid s, DuplicateOptions options) : base(db, s, options) { mFixedReference = db.Factory.Duplicate(s.mFixedReference, options); }
		public IfcFixedReferenceSweptAreaSolid(IfcProfileDef sweptArea, IfcCurve directrix, IfcDirection fixedReference) : base(sweptArea, null, directrix) { mFixedReference = fixedReference; }

		/// <summary>
		/// The plane the profile is swept from: at the directrix's StartParam (its start when
		/// unset), Z along the directrix, X towards FixedReference made square to it; placed by the
		/// position and moved by xform. Unset when the directrix has no Rhino curve.
		/// </summary>
		internal override Plane GetTransformedPlane(Rhino.Geometry.Transform xform, double tol)
		{
			Curve directrix = mDirectrix?.ToRhinoCurve(tol, tol);
			if (directrix == null)
				return Plane.Unset;
			double t = double.IsNaN(mStartParam) || !directrix.Domain.IncludesParameter(mStartParam) ? directrix.Domain.Min : mStartParam;
			Vector3d z = directrix.TangentAt(t);
			Vector3d x = IfcPlacement.ProjectAxis(mFixedReference, Math.Abs(z.X) < 0.9 ? Vector3d.XAxis : Vector3d.YAxis, z);
			Plane plane = new Plane(directrix.PointAt(t), x, Vector3d.CrossProduct(z, x));
			plane.Transform(getRelativeTransform());
			plane.Transform(xform);
			return plane;
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mFixedReference); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mFixedReference = ParserIfc.StripLink<IfcDirection>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "FixedReference", mFixedReference, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mFixedReference = ReadXmlEntity<IfcDirection>(xml, "FixedReference");
		}
	}

	/// <summary>IfcSectionedSpine: cross sections placed at positions along a spine curve, the solid passing through them.</summary>
	[Serializable]
	public partial class IfcSectionedSpine : IfcGeometricRepresentationItem
	{
		internal IfcCompositeCurve mSpineCurve;
		internal LIST<IfcProfileDef> mCrossSections = new LIST<IfcProfileDef>();
		internal LIST<IfcAxis2Placement3D> mCrossSectionPositions = new LIST<IfcAxis2Placement3D>();

		internal IfcSectionedSpine() : base() { }
		internal IfcSectionedSpine(DatabaseIfc db, IfcSectionedSpine s, DuplicateOptions options) : base(db, s, options)
		{
			mSpineCurve = db.Factory.Duplicate(s.mSpineCurve, options);
			mCrossSections.AddRange(s.mCrossSections.Select(x => db.Factory.Duplicate(x, options)));
			mCrossSectionPositions.AddRange(s.mCrossSectionPositions.Select(x => db.Factory.Duplicate(x, options)));
		}

		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mSpineCurve) + "," + ParserIfc.ListToString(mCrossSections) + "," + ParserIfc.ListToString(mCrossSectionPositions);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mSpineCurve = ParserIfc.StripLink<IfcCompositeCurve>(str, ref pos, len, dictionary);
			mCrossSections.AddRange(ParserIfc.StripListLink<IfcProfileDef>(str, ref pos, len, dictionary));
			mCrossSectionPositions.AddRange(ParserIfc.StripListLink<IfcAxis2Placement3D>(str, ref pos, len, dictionary));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "SpineCurve", mSpineCurve, processed);
			AppendXml(xml, "CrossSections", mCrossSections, processed);
			AppendXml(xml, "CrossSectionPositions", mCrossSectionPositions, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mSpineCurve = ReadXmlEntity<IfcCompositeCurve>(xml, "SpineCurve");
			mCrossSections.AddRange(ReadXmlList<IfcProfileDef>(xml, "CrossSections"));
			mCrossSectionPositions.AddRange(ReadXmlList<IfcAxis2Placement3D>(xml, "CrossSectionPositions"));
		}
	}
}

// IfcExtrudedAreaSolid.cs names this namespace (using ZenviNia.Utilities;); nothing else declares it.
namespace ZenviNia.Utilities { }
