using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Rhino.Geometry;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	public enum IfcBeamTypeEnum
	{
		BEAM, JOIST, HOLLOWCORE, LINTEL, SPANDREL, T_BEAM, [VersionAdded(ReleaseVersion.IFC4X3)] GIRDER_SEGMENT, [VersionAdded(ReleaseVersion.IFC4X3)] DIAPHRAGM,
		[VersionAdded(ReleaseVersion.IFC4X3)] PIERCAP, [VersionAdded(ReleaseVersion.IFC4X3)] HATSTONE, [VersionAdded(ReleaseVersion.IFC4X3)] CORNICE, [VersionAdded(ReleaseVersion.IFC4X3)] EDGEBEAM, USERDEFINED, NOTDEFINED
	}
	public enum IfcColumnTypeEnum { COLUMN, [VersionAdded(ReleaseVersion.IFC4X3)] PILASTER, [VersionAdded(ReleaseVersion.IFC4X3)] PIERSTEM, [VersionAdded(ReleaseVersion.IFC4X3)] PIERSTEM_SEGMENT, [VersionAdded(ReleaseVersion.IFC4X3)] STANDCOLUMN, USERDEFINED, NOTDEFINED }
	public enum IfcMemberTypeEnum
	{
		BRACE, CHORD, COLLAR, MEMBER, MULLION, PLATE, POST, PURLIN, RAFTER, STRINGER, STRUT, STUD, [VersionAdded(ReleaseVersion.IFC4X3)] STIFFENING_RIB,
		[VersionAdded(ReleaseVersion.IFC4X3)] ARCH_SEGMENT, [VersionAdded(ReleaseVersion.IFC4X3)] SUSPENSION_CABLE, [VersionAdded(ReleaseVersion.IFC4X3)] SUSPENDER,
		[VersionAdded(ReleaseVersion.IFC4X3)] STAY_CABLE, [VersionAdded(ReleaseVersion.IFC4X3)] STRUCTURALCABLE, [VersionAdded(ReleaseVersion.IFC4X3)] TIEBAR, USERDEFINED, NOTDEFINED
	}
	public enum IfcSlabTypeEnum
	{
		FLOOR, ROOF, LANDING, BASESLAB, [VersionAdded(ReleaseVersion.IFC4X3)] APPROACH_SLAB, [VersionAdded(ReleaseVersion.IFC4X3)] PAVING, [VersionAdded(ReleaseVersion.IFC4X3)] WEARING,
		[VersionAdded(ReleaseVersion.IFC4X3)] SIDEWALK, [VersionAdded(ReleaseVersion.IFC4X3)] TRACKSLAB, USERDEFINED, NOTDEFINED
	}
	public enum IfcWallTypeEnum
	{
		MOVABLE, PARAPET, PARTITIONING, PLUMBINGWALL, SHEAR, SOLIDWALL, STANDARD, POLYGONAL, ELEMENTEDWALL, [VersionAdded(ReleaseVersion.IFC4X3)] RETAININGWALL,
		[VersionAdded(ReleaseVersion.IFC4X3)] WAVEWALL, USERDEFINED, NOTDEFINED
	}
	public enum IfcPileTypeEnum { BORED, DRIVEN, JETGROUTING, COHESION, FRICTION, SUPPORT, USERDEFINED, NOTDEFINED }
	public enum IfcPileConstructionEnum { CAST_IN_PLACE, COMPOSITE, PRECAST_CONCRETE, PREFAB_STEEL, USERDEFINED, NOTDEFINED }
	public enum IfcDiscreteAccessoryTypeEnum { ANCHORPLATE, BRACKET, SHOE, [VersionAdded(ReleaseVersion.IFC4X3)] EXPANSION_JOINT_DEVICE, USERDEFINED, NOTDEFINED }
	public enum IfcBuildingElementPartTypeEnum { INSULATION, PRECASTPANEL, [VersionAdded(ReleaseVersion.IFC4X3)] APRON, [VersionAdded(ReleaseVersion.IFC4X3)] ARMOURUNIT, [VersionAdded(ReleaseVersion.IFC4X3)] SAFETYCAGE, USERDEFINED, NOTDEFINED }
	public enum IfcGridTypeEnum { RECTANGULAR, RADIAL, TRIANGULAR, IRREGULAR, USERDEFINED, NOTDEFINED }

	/// <summary>Tells whether a product is of a class (a filter of the products an analysis model is derived from).</summary>
	public class ApplicableFilter
	{
		readonly Type mType;
		/// <summary>A filter of the class (subclasses included).</summary>
		public ApplicableFilter(Type type) { mType = type; }
		public bool IsApplicable(IfcProduct product) { return product != null && mType.IsInstanceOfType(product); }
	}

	/// <summary>Writes an optional enumeration: NOTDEFINED (or null) as $.</summary>
	internal static class OptionalEnum
	{
		internal static string ToStep<T>(T value) where T : struct, Enum { return value.ToString() == "NOTDEFINED" ? "$" : ParserIfc.EnumToString(value); }
	}

	public abstract partial class IfcObjectDefinition
	{
		/// <summary>What the analysis model's derivation from elements shares: the detection context and the material profiles made.</summary>
		internal class SolidsData
		{
			internal IfcStructuralAnalysisModel.PlaneDetectionContext DetectionContext;
			internal List<IfcMaterialProfile> MaterialProfiles = new List<IfcMaterialProfile>();
			internal SolidsData(IfcStructuralAnalysisModel.PlaneDetectionContext context) { DetectionContext = context; }
		}
	}

	public abstract partial class IfcObjectPlacement
	{
		internal HashSet<IfcStructuralAnalysisModel> mPlacesAnalysisModels = new HashSet<IfcStructuralAnalysisModel>();
		internal HashSet<IfcLocalPlacement> mReferencedByPlacements = new HashSet<IfcLocalPlacement>();
		/// <summary>The transform from the placement's coordinates to the world's.</summary>
		public abstract Transform Transform();
		/// <summary>The placement's XY plane in world coordinates.</summary>
		public Plane GetPlane()
		{
			Plane plane = Plane.WorldXY;
			plane.Transform(Transform());
			return plane;
		}
	}

	/// <summary>IfcLocalPlacement: a placement (RelativePlacement) relative to another (PlacementRelTo), else to the world.</summary>
	[Serializable]
	public partial class IfcLocalPlacement : IfcObjectPlacement
	{
		internal IfcObjectPlacement mPlacementRelTo = null;
		internal IfcAxis2Placement mRelativePlacement = null;
		public IfcObjectPlacement PlacementRelTo
		{
			get { return mPlacementRelTo; }
			set
			{
				mPlacementRelTo?.mReferencedByPlacements.Remove(this);
				mPlacementRelTo = value;
				value?.mReferencedByPlacements.Add(this);
			}
		}
		public IfcAxis2Placement RelativePlacement { get { return mRelativePlacement; } set { mRelativePlacement = value; } }

		internal IfcLocalPlacement() : base() { }
		/// <summary>A placement relative to the world.</summary>
		public IfcLocalPlacement(IfcAxis2Placement3D placement, List<int> genData) : base(placement.ModelContext)
		{
			mRelativePlacement = placement;
			genData?.Add(StepId);
		}
		/// <summary>A placement relative to relativeTo (the world for null).</summary>
		public IfcLocalPlacement(IfcObjectPlacement relativeTo, IfcAxis2Placement3D placement) : base(placement.ModelContext)
		{
			PlacementRelTo = relativeTo;
			mRelativePlacement = placement;
		}
		internal IfcLocalPlacement(DatabaseIfc db, IfcLocalPlacement p, DuplicateOptions options) : base(db, p, options)
		{
			PlacementRelTo = db.Factory.Duplicate(p.mPlacementRelTo, options);
			mRelativePlacement = db.Factory.Duplicate(p.mRelativePlacement, options);
		}
		public override Transform Transform()
		{
			Transform relative = mRelativePlacement == null ? Rhino.Geometry.Transform.Identity : mRelativePlacement.Transform();
			return mPlacementRelTo == null ? relative : mPlacementRelTo.Transform() * relative;
		}
		protected override bool DisposeWorker(bool children)
		{
			PlacementRelTo = null;
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mPlacementRelTo) + "," + ParserSTEP.ObjToLinkString(mRelativePlacement);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			PlacementRelTo = ParserIfc.StripLink<IfcObjectPlacement>(str, ref pos, len, dictionary);
			mRelativePlacement = ParserIfc.StripLink<IfcAxis2Placement>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(System.Xml.XmlElement xml, BaseClassIfc host, Dictionary<string, System.Xml.XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "PlacementRelTo", mPlacementRelTo, processed);
			AppendXml(xml, "RelativePlacement", mRelativePlacement as BaseClassIfc, processed);
		}
		internal override void ReadXml(System.Xml.XmlElement xml)
		{
			base.ReadXml(xml);
			PlacementRelTo = ReadXmlEntity<IfcObjectPlacement>(xml, "PlacementRelTo");
			mRelativePlacement = ReadXmlEntity<IfcPlacement>(xml, "RelativePlacement") as IfcAxis2Placement;
		}
	}

	public abstract partial class IfcProduct
	{
		/// <summary>
		/// A placement relative to this product's placement at the plane (given in world
		/// coordinates) for a product hosted by this one; genData collects the ids made.
		/// </summary>
		internal IfcObjectPlacement getInsertPoint(Plane plane, List<int> genData)
		{
			Plane local = plane;
			if (mObjectPlacement != null && mObjectPlacement.Transform().TryGetInverse(out Transform inverse))
				local.Transform(inverse);
			IfcLocalPlacement placement = new IfcLocalPlacement(mObjectPlacement, new IfcAxis2Placement3D(ModelContext, local, genData));
			genData?.Add(placement.StepId);
			return placement;
		}
	}

	public abstract partial class IfcSpatialStructureElement
	{
		/// <summary>The box of the elements this spatial element is made of (Empty when it has none).</summary>
		public BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			BoundingBox box = BoundingBox.Empty;
			foreach (IfcElement element in Extract<IfcElement>())
				box.Union(element.GetBoundingBox(accurate, tol));
			return box;
		}
	}

	/// <summary>IfcBuildingStorey: a level of a building at an Elevation; its placement plane is the level.</summary>
	[Serializable]
	public partial class IfcBuildingStorey : IfcSpatialStructureElement
	{
		internal double mElevation = double.NaN;
		/// <summary>The storey's plane: its placement's plane, or the world XY plane at its elevation when it has no placement.</summary>
		internal Plane mPlacementPlane
		{
			get { return mObjectPlacement != null ? mObjectPlacement.GetPlane() : new Plane(new Point3d(0, 0, double.IsNaN(mElevation) ? 0 : mElevation), Vector3d.ZAxis); }
		}

		internal IfcBuildingStorey() : base() { }
		/// <summary>A storey of the host named name, placed at the elevation above the host's placement.</summary>
		public IfcBuildingStorey(IfcSpatialStructureElement host, string name, double elevation)
			: base(host, new IfcLocalPlacement(host.ObjectPlacement, new IfcAxis2Placement3D(host.ModelContext, new Plane(new Point3d(0, 0, elevation), Vector3d.ZAxis))), null)
		{
			Name = name;
			mElevation = elevation;
		}
		internal IfcBuildingStorey(DatabaseIfc db, IfcBuildingStorey s, DuplicateOptions options) : base(db, s, options) { mElevation = s.mElevation; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.DoubleOptionalToString(mElevation); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mElevation = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>IfcGrid: axes in up to three directions (U, V, W), of a kind (PredefinedType, from IFC4).</summary>
	[Serializable]
	public partial class IfcGrid : IfcPositioningElement
	{
		internal LIST<IfcGridAxis> mUAxes = new LIST<IfcGridAxis>(), mVAxes = new LIST<IfcGridAxis>(), mWAxes = new LIST<IfcGridAxis>();
		internal IfcGridTypeEnum mPredefinedType = IfcGridTypeEnum.NOTDEFINED;
		public LIST<IfcGridAxis> UAxes { get { return mUAxes; } }
		public LIST<IfcGridAxis> VAxes { get { return mVAxes; } }
		public LIST<IfcGridAxis> WAxes { get { return mWAxes; } }
		public IfcGridTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = value; } }

		internal IfcGrid() : base() { }
		internal IfcGrid(DatabaseIfc db, IfcGrid g, DuplicateOptions options) : base(db, g, options)
		{
			mUAxes.AddRange(g.mUAxes.Select(x => db.Factory.Duplicate(x, options)));
			mVAxes.AddRange(g.mVAxes.Select(x => db.Factory.Duplicate(x, options)));
			mWAxes.AddRange(g.mWAxes.Select(x => db.Factory.Duplicate(x, options)));
			mPredefinedType = g.mPredefinedType;
		}
		protected override void initialize()
		{
			base.initialize();
			NotifyCollectionChangedEventHandler handler = (sender, e) =>
			{
				if (e.NewItems != null)
					foreach (IfcGridAxis axis in e.NewItems.OfType<IfcGridAxis>())
						axis.mPartOfGrid = this;
			};
			mUAxes.CollectionChanged += handler;
			mVAxes.CollectionChanged += handler;
			mWAxes.CollectionChanged += handler;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mUAxes) + "," + ParserIfc.ListToString(mVAxes) + "," + ParserIfc.ListToString(mWAxes) +
				(release < ReleaseVersion.IFC4 ? "" : "," + OptionalEnum.ToStep(mPredefinedType));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mUAxes.AddRange(ParserIfc.StripListLink<IfcGridAxis>(str, ref pos, len, dictionary));
			mVAxes.AddRange(ParserIfc.StripListLink<IfcGridAxis>(str, ref pos, len, dictionary));
			mWAxes.AddRange(ParserIfc.StripListLink<IfcGridAxis>(str, ref pos, len, dictionary));
			if (release >= ReleaseVersion.IFC4)
				mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcGridTypeEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcGridAxis: an axis of a grid, tagged, along a curve (in the grid's coordinates), in or against its sense.</summary>
	[Serializable]
	public partial class IfcGridAxis : BaseClassIfc
	{
		internal string mAxisTag = "";
		internal IfcCurve mAxisCurve = null;
		internal bool mSameSense = true;
		internal IfcGrid mPartOfGrid = null;

		internal IfcGridAxis() : base() { }
		internal IfcGridAxis(DatabaseIfc db, IfcGridAxis a, DuplicateOptions options) : base(db, a)
		{
			mAxisTag = a.mAxisTag;
			mAxisCurve = db.Factory.Duplicate(a.mAxisCurve, options);
			mSameSense = a.mSameSense;
		}
		/// <summary>The axis in world coordinates (placed by its grid), in its sense; null when it has no curve.</summary>
		public Curve Axis(double tol)
		{
			Curve curve = mAxisCurve?.ToRhinoCurve(tol, tol);
			if (curve == null)
				return null;
			if (!mSameSense)
				curve.Reverse();
			if (mPartOfGrid?.ObjectPlacement != null)
				curve.Transform(mPartOfGrid.ObjectPlacement.Transform());
			return curve;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mAxisTag) + "," + ParserSTEP.ObjToLinkString(mAxisCurve) + "," + ParserSTEP.BoolToString(mSameSense);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mAxisTag = ParserIfc.StripText(str, ref pos, len);
			mAxisCurve = ParserIfc.StripLink<IfcCurve>(str, ref pos, len, dictionary);
			mSameSense = ParserSTEP.StripBool(str, ref pos, len);
		}
	}

	public partial class IfcProject
	{
		/// <summary>Declares the type in the project (IFC4: a relationship that lists the project's types).</summary>
		public void AddDeclared(IfcTypeObject type)
		{
			IfcRelDeclares rel = mDeclares.FirstOrDefault();
			if (rel == null)
				new IfcRelDeclares(this, type);
			else
				rel.RelatedDefinitions.Add(type);
		}
	}

	public abstract partial class IfcContext
	{
		internal SET<IfcRelDeclares> mDeclares = new SET<IfcRelDeclares>();
	}

	/// <summary>IfcRelDeclares (IFC4): the definitions (types, property templates) a context declares. Left out of IFC2x3 files.</summary>
	[Serializable]
	public partial class IfcRelDeclares : IfcRelationship
	{
		internal IfcContext mRelatingContext = null;
		internal SET<IfcDefinitionSelect> mRelatedDefinitions = new SET<IfcDefinitionSelect>();
		public IfcContext RelatingContext
		{
			get { return mRelatingContext; }
			set
			{
				mRelatingContext?.mDeclares.Remove(this);
				mRelatingContext = value;
				value?.mDeclares.Add(this);
			}
		}
		public SET<IfcDefinitionSelect> RelatedDefinitions { get { return mRelatedDefinitions; } }

		internal IfcRelDeclares() : base() { }
		internal IfcRelDeclares(IfcContext context, IfcDefinitionSelect definition) : base(context.ModelContext)
		{
			RelatingContext = context;
			mRelatedDefinitions.Add(definition);
		}
		internal IfcRelDeclares(DatabaseIfc db, IfcRelDeclares r, DuplicateOptions options) : base(db, r, options)
		{
			RelatingContext = db.Factory.Duplicate(r.mRelatingContext, new DuplicateOptions(options) { DuplicateDownstream = false });
			mRelatedDefinitions.AddRange(r.mRelatedDefinitions.Select(x => db.Factory.Duplicate(x, options)));
		}
		protected override bool DisposeWorker(bool children)
		{
			RelatingContext = null;
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			if (release < ReleaseVersion.IFC4)
				return "";
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mRelatingContext) + "," + ParserIfc.ListToString(mRelatedDefinitions);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			RelatingContext = ParserIfc.StripLink<IfcContext>(str, ref pos, len, dictionary);
			mRelatedDefinitions.AddRange(ParserIfc.StripListLink<IfcDefinitionSelect>(str, ref pos, len, dictionary));
		}
	}

	/// <summary>IfcTypeObject: a type shared by objects, where it applies (ApplicableOccurrence) and its property sets.</summary>
	[Serializable]
	public abstract partial class IfcTypeObject : IfcObjectDefinition
	{
		internal string mApplicableOccurrence = "";
		internal SET<IfcPropertySetDefinition> mHasPropertySets = new SET<IfcPropertySetDefinition>();
		internal IfcRelDefinesByType mTypes = null;
		public SET<IfcPropertySetDefinition> HasPropertySets { get { return mHasPropertySets; } }

		protected IfcTypeObject() : base() { }
		protected IfcTypeObject(DatabaseIfc db) : base(db) { }
		protected IfcTypeObject(DatabaseIfc db, IfcTypeObject t, DuplicateOptions options) : base(db, t, options)
		{
			mApplicableOccurrence = t.mApplicableOccurrence;
			mHasPropertySets.AddRange(t.mHasPropertySets.Select(x => db.Factory.Duplicate(x, options)));
			foreach (IfcRelAssociates rel in t.mHasAssociations.ToList())
				db.Factory.Duplicate(rel, new DuplicateOptions(options) { DuplicateDownstream = false })?.RelatedObjects.Add(this);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mApplicableOccurrence) + "," + ParserIfc.ListToString(mHasPropertySets);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mApplicableOccurrence = ParserIfc.StripText(str, ref pos, len);
			mHasPropertySets.AddRange(ParserIfc.StripListLink<IfcPropertySetDefinition>(str, ref pos, len, dictionary));
		}
	}

	/// <summary>IfcTypeProduct: a product type, with representation maps and a Tag.</summary>
	[Serializable]
	public abstract partial class IfcTypeProduct : IfcTypeObject
	{
		internal LIST<IfcRepresentationMap> mRepresentationMaps = new LIST<IfcRepresentationMap>();
		internal string mTag = "";

		protected IfcTypeProduct() : base() { }
		protected IfcTypeProduct(DatabaseIfc db) : base(db) { }
		protected IfcTypeProduct(DatabaseIfc db, IfcTypeProduct t, DuplicateOptions options) : base(db, t, options)
		{
			mRepresentationMaps.AddRange(t.mRepresentationMaps.Select(x => db.Factory.Duplicate(x, options)));
			mTag = t.mTag;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mRepresentationMaps) + "," + ParserIfc.TextToString(mTag);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRepresentationMaps.AddRange(ParserIfc.StripListLink<IfcRepresentationMap>(str, ref pos, len, dictionary));
			mTag = ParserIfc.StripText(str, ref pos, len);
		}
	}

	/// <summary>IfcElementType: an element type, of a kind (ElementType).</summary>
	[Serializable]
	public abstract partial class IfcElementType : IfcTypeProduct
	{
		internal string mElementType = "";
		protected IfcElementType() : base() { }
		protected IfcElementType(DatabaseIfc db) : base(db) { }
		protected IfcElementType(DatabaseIfc db, IfcElementType t, DuplicateOptions options) : base(db, t, options) { mElementType = t.mElementType; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mElementType); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mElementType = ParserIfc.StripText(str, ref pos, len);
		}
	}

	/// <summary>IfcBuiltElementType (IfcBuildingElementType before IFC4X3): a type of built elements.</summary>
	[Serializable]
	public abstract partial class IfcBuiltElementType : IfcElementType
	{
		protected IfcBuiltElementType() : base() { }
		/// <summary>A type named name whose elements have the material profile (in a set of it named so).</summary>
		protected IfcBuiltElementType(string name, IfcMaterialProfile materialProfile) : base(materialProfile.ModelContext)
		{
			Name = name;
			IfcRelAssociatesMaterial.Associate(new IfcMaterialProfileSet(name, materialProfile), this);
		}
		protected IfcBuiltElementType(DatabaseIfc db, IfcBuiltElementType t, DuplicateOptions options) : base(db, t, options) { }
		/// <summary>The material profile set of the type, null when it has none.</summary>
		public IfcMaterialProfileSet getMaterialProfileSet()
		{
			IfcMaterialSelect material = mHasAssociations.OfType<IfcRelAssociatesMaterial>().Select(x => x.RelatingMaterial).FirstOrDefault(x => x is IfcMaterialProfileSet || x is IfcMaterialProfileSetUsage);
			return material as IfcMaterialProfileSet ?? (material as IfcMaterialProfileSetUsage)?.ForProfileSet;
		}
	}

	/// <summary>IfcBeamType: a type of beams (PredefinedType).</summary>
	[Serializable]
	public partial class IfcBeamType : IfcBuiltElementType
	{
		internal IfcBeamTypeEnum mPredefinedType = IfcBeamTypeEnum.NOTDEFINED;
		public IfcBeamTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }
		internal IfcBeamType() : base() { }
		public IfcBeamType(string name, IfcMaterialProfile materialProfile, IfcBeamTypeEnum type) : base(name, materialProfile) { PredefinedType = type; }
		internal IfcBeamType(DatabaseIfc db, IfcBeamType t, DuplicateOptions options) : base(db, t, options) { PredefinedType = t.mPredefinedType; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(mPredefinedType); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcBeamTypeEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcColumnType: a type of columns (PredefinedType).</summary>
	[Serializable]
	public partial class IfcColumnType : IfcBuiltElementType
	{
		internal IfcColumnTypeEnum mPredefinedType = IfcColumnTypeEnum.NOTDEFINED;
		public IfcColumnTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }
		internal IfcColumnType() : base() { }
		public IfcColumnType(string name, IfcMaterialProfile materialProfile, IfcColumnTypeEnum type) : base(name, materialProfile) { PredefinedType = type; }
		internal IfcColumnType(DatabaseIfc db, IfcColumnType t, DuplicateOptions options) : base(db, t, options) { PredefinedType = t.mPredefinedType; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(mPredefinedType); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcColumnTypeEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcMemberType: a type of members (PredefinedType).</summary>
	[Serializable]
	public partial class IfcMemberType : IfcBuiltElementType
	{
		internal IfcMemberTypeEnum mPredefinedType = IfcMemberTypeEnum.NOTDEFINED;
		public IfcMemberTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }
		internal IfcMemberType() : base() { }
		internal IfcMemberType(DatabaseIfc db, IfcMemberType t, DuplicateOptions options) : base(db, t, options) { PredefinedType = t.mPredefinedType; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(mPredefinedType); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcMemberTypeEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcSlabType: a type of slabs (PredefinedType), e.g. of a material layer set.</summary>
	[Serializable]
	public partial class IfcSlabType : IfcBuiltElementType
	{
		internal IfcSlabTypeEnum mPredefinedType = IfcSlabTypeEnum.NOTDEFINED;
		public IfcSlabTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }
		internal IfcSlabType() : base() { }
		internal IfcSlabType(DatabaseIfc db, IfcSlabType t, DuplicateOptions options) : base(db, t, options) { PredefinedType = t.mPredefinedType; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(mPredefinedType); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcSlabTypeEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcWallType: a type of walls (PredefinedType), e.g. of a material layer set.</summary>
	[Serializable]
	public partial class IfcWallType : IfcBuiltElementType
	{
		internal IfcWallTypeEnum mPredefinedType = IfcWallTypeEnum.NOTDEFINED;
		public IfcWallTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }
		internal IfcWallType() : base() { }
		internal IfcWallType(DatabaseIfc db, IfcWallType t, DuplicateOptions options) : base(db, t, options) { PredefinedType = t.mPredefinedType; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(mPredefinedType); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcWallTypeEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcElementComponentType: a type of small parts of elements.</summary>
	[Serializable]
	public abstract partial class IfcElementComponentType : IfcElementType
	{
		protected IfcElementComponentType() : base() { }
		protected IfcElementComponentType(DatabaseIfc db) : base(db) { }
		protected IfcElementComponentType(DatabaseIfc db, IfcElementComponentType t, DuplicateOptions options) : base(db, t, options) { }
	}

	/// <summary>IfcElementComponent: a small part of an element (a part, an accessory, a fastener …).</summary>
	[Serializable]
	public abstract partial class IfcElementComponent : IfcElement
	{
		protected IfcElementComponent() : base() { }
		protected IfcElementComponent(DatabaseIfc db, IfcElementComponent c, DuplicateOptions options) : base(db, c, options) { }
		protected IfcElementComponent(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { }
	}

	/// <summary>IfcDiscreteAccessory: an accessory (plate, bracket, shoe …), of a kind (PredefinedType, from IFC4).</summary>
	[Serializable]
	public partial class IfcDiscreteAccessory : IfcElementComponent
	{
		internal IfcDiscreteAccessoryTypeEnum mPredefinedType = IfcDiscreteAccessoryTypeEnum.NOTDEFINED;
		public IfcDiscreteAccessoryTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }
		internal IfcDiscreteAccessory() : base() { }
		internal IfcDiscreteAccessory(DatabaseIfc db, IfcDiscreteAccessory a, DuplicateOptions options) : base(db, a, options) { PredefinedType = a.mPredefinedType; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + (release < ReleaseVersion.IFC4 ? "" : "," + OptionalEnum.ToStep(mPredefinedType)); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			if (release >= ReleaseVersion.IFC4)
				mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcDiscreteAccessoryTypeEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcBeam: a horizontal (or nearly so) member bearing loads in bending, of a kind (PredefinedType, from IFC4).</summary>
	[Serializable]
	public partial class IfcBeam : IfcBuiltElement
	{
		internal IfcBeamTypeEnum mPredefinedType = IfcBeamTypeEnum.NOTDEFINED;
		public IfcBeamTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }
		internal IfcBeam() : base() { }
		/// <summary>A beam of the type along the line, its profile's y axis towards orientation, at the cardinal point, clipped by the planes (may be null).</summary>
		public IfcBeam(IfcSpatialStructureElement host, IfcBeamType type, Line line, Vector3d orientation, IfcCardinalPointReference cardinal, List<Plane> clippings)
			: base(host, type, line, orientation, cardinal, clippings, new List<int>()) { }
		internal IfcBeam(DatabaseIfc db, IfcBeam b, DuplicateOptions options) : base(db, b, options) { PredefinedType = b.mPredefinedType; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + (release < ReleaseVersion.IFC4 ? "" : "," + OptionalEnum.ToStep(mPredefinedType)); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			if (release >= ReleaseVersion.IFC4)
				mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcBeamTypeEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcColumn: a vertical (or nearly so) member bearing loads in compression, of a kind (PredefinedType, from IFC4).</summary>
	[Serializable]
	public partial class IfcColumn : IfcBuiltElement
	{
		internal IfcColumnTypeEnum mPredefinedType = IfcColumnTypeEnum.NOTDEFINED;
		public IfcColumnTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }
		internal IfcColumn() : base() { }
		/// <summary>A column of the type along the line, its profile's y axis towards orientation, at the cardinal point, clipped by the planes (may be null).</summary>
		public IfcColumn(IfcSpatialStructureElement host, IfcColumnType type, Line line, Vector3d orientation, IfcCardinalPointReference cardinal, List<Plane> clippings)
			: base(host, type, line, orientation, cardinal, clippings, new List<int>()) { }
		internal IfcColumn(DatabaseIfc db, IfcColumn c, DuplicateOptions options) : base(db, c, options) { PredefinedType = c.mPredefinedType; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + (release < ReleaseVersion.IFC4 ? "" : "," + OptionalEnum.ToStep(mPredefinedType)); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			if (release >= ReleaseVersion.IFC4)
				mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcColumnTypeEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcMember: a linear member (brace, post, rafter …), of a kind (PredefinedType, from IFC4).</summary>
	[Serializable]
	public partial class IfcMember : IfcBuiltElement
	{
		internal IfcMemberTypeEnum mPredefinedType = IfcMemberTypeEnum.NOTDEFINED;
		public IfcMemberTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }
		internal IfcMember() : base() { }
		internal IfcMember(DatabaseIfc db, IfcMember m, DuplicateOptions options) : base(db, m, options) { PredefinedType = m.mPredefinedType; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + (release < ReleaseVersion.IFC4 ? "" : "," + OptionalEnum.ToStep(mPredefinedType)); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			if (release >= ReleaseVersion.IFC4)
				mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcMemberTypeEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcPile: a deep foundation element, of a kind (PredefinedType) and construction.</summary>
	[Serializable]
	public partial class IfcPile : IfcBuiltElement
	{
		internal IfcPileTypeEnum mPredefinedType = IfcPileTypeEnum.NOTDEFINED;
		internal IfcPileConstructionEnum mConstructionType = IfcPileConstructionEnum.NOTDEFINED;
		public IfcPileTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = value; } }
		internal IfcPile() : base() { }
		internal IfcPile(DatabaseIfc db, IfcPile p, DuplicateOptions options) : base(db, p, options)
		{
			mPredefinedType = p.mPredefinedType;
			mConstructionType = p.mConstructionType;
		}
		/// <summary>IFC2x3 requires the predefined type.</summary>
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + (release < ReleaseVersion.IFC4 ? ParserIfc.EnumToString(mPredefinedType) : OptionalEnum.ToStep(mPredefinedType)) + "," + OptionalEnum.ToStep(mConstructionType);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcPileTypeEnum.NOTDEFINED);
			mConstructionType = ParserIfc.StripEnum(str, ref pos, len, IfcPileConstructionEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcSlab: a horizontal (or nearly so) plate, of a kind (PredefinedType).</summary>
	[Serializable]
	public partial class IfcSlab : IfcBuiltElement
	{
		internal IfcSlabTypeEnum mPredefinedType = IfcSlabTypeEnum.NOTDEFINED;
		public IfcSlabTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }
		internal IfcSlab() : base() { }
		internal IfcSlab(DatabaseIfc db, IfcSlab s, DuplicateOptions options) : base(db, s, options) { PredefinedType = s.mPredefinedType; }
		/// <summary>
		/// Adds a shell member over the slab's outline at the base of its extrusion (the corners
		/// snapped by the detection context), as thick as the extrusion, of the slab's material.
		/// </summary>
		internal void CreateAnalyticModel(IfcStructuralAnalysisModel model, IfcStructuralAnalysisModel.PlaneDetectionContext context, Transform modelTransform, double tol)
		{
			Plane plane = Plane.WorldXY;
			IfcSweptAreaSolid sweep = null;
			find(ref plane, ref sweep, new List<IfcBooleanOperand>());
			IfcExtrudedAreaSolid extrusion = sweep as IfcExtrudedAreaSolid;
			Curve outline = extrusion?.SweptArea?.GetPerimeter(false, tol);
			if (outline == null || !outline.TryGetPolyline(out Polyline polyline))
				return;
			Transform transform = modelTransform * PlacementTransform() * Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY, plane) * extrusion.SweptArea.Transform();
			polyline.Transform(transform);
			if (polyline.Count > 1 && polyline.IsClosed)
				polyline.RemoveAt(polyline.Count - 1);
			List<IfcCartesianPoint> points = new List<IfcCartesianPoint>();
			foreach (Point3d pt in polyline)
			{
				IfcCartesianPoint point = context.GetOrCreatePointAt(pt);
				if (!points.Contains(point))
					points.Add(point);
			}
			if (points.Count < 3)
				return;
			IfcFace face = new IfcFace(new IfcFaceOuterBound(new IfcPolyLoop(points), true));
			AddMember(new IfcStructuralSurfaceMember(model, face, IfcStructuralSurfaceMemberTypeEnum.SHELL, extrusion.Depth, Material(), -1));
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + OptionalEnum.ToStep(mPredefinedType); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcSlabTypeEnum.NOTDEFINED);
		}
	}

	/// <summary>IfcWall: a vertical (or nearly so) construction enclosing or dividing spaces, of a kind (PredefinedType, from IFC4).</summary>
	[Serializable]
	public partial class IfcWall : IfcBuiltElement
	{
		internal IfcWallTypeEnum mPredefinedType = IfcWallTypeEnum.NOTDEFINED;
		public IfcWallTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = validPredefinedType(value, ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); } }
		internal IfcWall() : base() { }
		internal IfcWall(DatabaseIfc db, IfcWall w, DuplicateOptions options) : base(db, w, options) { PredefinedType = w.mPredefinedType; }
		/// <summary>
		/// The wall's axis at its base in world coordinates: the middle line of the longer side of
		/// its extruded profile's box; height is the extrusion's depth, thickness the shorter side,
		/// offset the distance of the axis from the profile's origin across it, alongX whether the
		/// axis runs along the profile's x axis. Null when the wall is no extrusion.
		/// </summary>
		public Curve GetAxisCurve(ref double height, ref double offset, ref double thickness, ref bool alongX, double tol)
		{
			Plane plane = Plane.WorldXY;
			IfcSweptAreaSolid sweep = null;
			find(ref plane, ref sweep, new List<IfcBooleanOperand>());
			IfcExtrudedAreaSolid extrusion = sweep as IfcExtrudedAreaSolid;
			Curve outline = extrusion?.SweptArea?.GetPerimeter(false, tol);
			if (outline == null)
				return null;
			outline.Transform(extrusion.SweptArea.Transform());
			BoundingBox box = outline.GetBoundingBox(true);
			height = extrusion.Depth;
			Vector3d diagonal = box.Diagonal;
			alongX = diagonal.X >= diagonal.Y;
			thickness = alongX ? diagonal.Y : diagonal.X;
			Point3d centre = box.Center;
			offset = alongX ? centre.Y : centre.X;
			Line axis = alongX ? new Line(new Point3d(box.Min.X, centre.Y, 0), new Point3d(box.Max.X, centre.Y, 0)) : new Line(new Point3d(centre.X, box.Min.Y, 0), new Point3d(centre.X, box.Max.Y, 0));
			axis.Transform(PlacementTransform() * Rhino.Geometry.Transform.PlaneToPlane(Plane.WorldXY, plane));
			return new LineCurve(axis);
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + (release < ReleaseVersion.IFC4 ? "" : "," + OptionalEnum.ToStep(mPredefinedType)); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			if (release >= ReleaseVersion.IFC4)
				mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcWallTypeEnum.NOTDEFINED);
		}
	}

	public abstract partial class IfcElement : IfcStructuralActivityAssignmentSelect
	{
		internal SET<IfcRelConnectsStructuralElement> mHasStructuralMember = new SET<IfcRelConnectsStructuralElement>();
		BoundingBox mBoundingBox = BoundingBox.Unset;
		/// <summary>The structural members representing this element.</summary>
		public List<IfcStructuralMember> AnalyticalMembers { get { return mHasStructuralMember.Select(x => x.RelatedStructuralMember).Where(x => x != null).ToList(); } }
		/// <summary>Whether the element's body is described by faces (a brep, a face based or tessellated model) rather than a sweep.</summary>
		public bool HasFaceBasedExtrusion
		{
			get
			{
				return mRepresentation != null && mRepresentation.Representations.OfType<IfcShapeModel>().SelectMany(x => x.Items)
					.Any(x => x is IfcManifoldSolidBrep || x is IfcFaceBasedSurfaceModel || x is IfcShellBasedSurfaceModel || x is IfcTessellatedItem);
			}
		}

		/// <summary>Relates the structural member to this element (the element it represents).</summary>
		public void AddMember(IfcStructuralMember member) { new IfcRelConnectsStructuralElement(this, member); }
		/// <summary>The transform of the element's placement (identity without one).</summary>
		public Transform PlacementTransform() { return mObjectPlacement == null ? Rhino.Geometry.Transform.Identity : mObjectPlacement.Transform(); }
		/// <summary>Forgets what was derived from the shape (its box), after the representation changed.</summary>
		internal void representationModified() { mBoundingBox = BoundingBox.Unset; }
		/// <summary>The box of the element's shape in world coordinates (Empty when it has none).</summary>
		public BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			if (mBoundingBox.IsValid && !accurate)
				return mBoundingBox;
			BoundingBox box = BoundingBox.Empty;
			if (mRepresentation != null)
				foreach (IfcShapeModel model in mRepresentation.Representations.OfType<IfcShapeModel>())
					box.Union(model.ComputeBoundingBox(accurate, ModelContext.ToleranceAngleRadians));
			if (box.IsValid)
				box.Transform(PlacementTransform());
			if (!accurate)
				mBoundingBox = box;
			return box;
		}
		/// <summary>The product this element is placed in or part of: the whole aggregating it, else the spatial element containing it.</summary>
		internal IfcProduct getHost() { return (mDecomposes?.RelatingObject as IfcProduct) ?? mContainedInStructure?.RelatingStructure; }
		/// <summary>Types this element by the type (replacing its former type).</summary>
		internal void setRelatingType(IfcTypeObject type)
		{
			if (type == null)
				return;
			if (type.mTypes != null)
				type.mTypes.RelatedObjects.Add(this);
			else
				new IfcRelDefinesByType(this, type);
		}
		/// <summary>The predefined type of the element (of its type, when it has none and fromType), "" when neither has one.</summary>
		internal string GetPredefinedType(bool fromType)
		{
			string type = predefinedType(this);
			if (string.IsNullOrEmpty(type) && fromType)
				type = predefinedType(RelatingType());
			return type ?? "";
		}
		static string predefinedType(BaseClassIfc entity)
		{
			object value = entity?.GetType().GetProperty("PredefinedType", BindingFlags.Public | BindingFlags.Instance)?.GetValue(entity);
			string s = value?.ToString();
			return s == "NOTDEFINED" ? "" : s;
		}
		/// <summary>The single value property of the name in the element's property sets (else its type's), null when there is none.</summary>
		internal IfcPropertySingleValue FindProperty(string name)
		{
			IEnumerable<IfcPropertySet> sets = mIsDefinedBy.Select(x => x.RelatingPropertyDefinition).OfType<IfcPropertySet>();
			IfcTypeObject type = RelatingType();
			if (type != null)
				sets = sets.Concat(type.HasPropertySets.OfType<IfcPropertySet>());
			return sets.SelectMany(x => x.HasProperties).OfType<IfcPropertySingleValue>().FirstOrDefault(x => x.Name == name);
		}
		/// <summary>The material of the element (its association, else its type's), null when it has none.</summary>
		public IfcMaterial Material()
		{
			IfcMaterial material = mHasAssociations.OfType<IfcRelAssociatesMaterial>().Select(x => IfcMaterialSelectExtensions.PrimaryMaterial(x.RelatingMaterial)).FirstOrDefault(x => x != null);
			if (material != null)
				return material;
			IfcTypeObject type = RelatingType();
			return type?.mHasAssociations.OfType<IfcRelAssociatesMaterial>().Select(x => IfcMaterialSelectExtensions.PrimaryMaterial(x.RelatingMaterial)).FirstOrDefault(x => x != null);
		}
		/// <summary>The material profiles associated with the element (else with its type).</summary>
		IEnumerable<IfcMaterialProfile> materialProfiles()
		{
			IEnumerable<IfcMaterialSelect> selects = mHasAssociations.OfType<IfcRelAssociatesMaterial>().Select(x => x.RelatingMaterial);
			IfcTypeObject type = RelatingType();
			if (type != null)
				selects = selects.Concat(type.mHasAssociations.OfType<IfcRelAssociatesMaterial>().Select(x => x.RelatingMaterial));
			foreach (IfcMaterialSelect select in selects)
			{
				if (select is IfcMaterialProfile profile)
					yield return profile;
				IfcMaterialProfileSet set = select as IfcMaterialProfileSet ?? (select as IfcMaterialProfileSetUsage)?.ForProfileSet;
				if (set != null)
					foreach (IfcMaterialProfile p in set.MaterialProfiles)
						yield return p;
			}
		}
		/// <summary>
		/// The material profile of the element's sweep: the associated one of the sweep's profile,
		/// else one made before of that profile and the element's material (in data), else a new one.
		/// </summary>
		internal IfcMaterialProfile getMaterialProfile(IfcSweptAreaSolid sweep, SolidsData data)
		{
			IfcProfileDef profile = sweep?.SweptArea;
			IfcMaterialProfile materialProfile = materialProfiles().FirstOrDefault(x => x.Profile == profile);
			if (materialProfile != null || profile == null)
				return materialProfile;
			IfcMaterial material = Material();
			materialProfile = data.MaterialProfiles.FirstOrDefault(x => x.Profile == profile && x.Material == material);
			if (materialProfile == null)
			{
				materialProfile = new IfcMaterialProfile(profile.Name, material, profile);
				data.MaterialProfiles.Add(materialProfile);
			}
			return materialProfile;
		}
		/// <summary>The sweep of the element's shape (its plane in element coordinates and the clippings of it).</summary>
		internal void find(ref Plane plane, ref IfcSweptAreaSolid sweep, List<IfcBooleanOperand> clippings) { findAxis(ref plane, ref sweep, clippings); }
		/// <summary>The axis curve of the element's shape, null when it has none; sweep and plane get the shape's sweep and its plane.</summary>
		internal IfcBoundedCurve findAxis(ref Plane plane, ref IfcSweptAreaSolid sweep, List<IfcBooleanOperand> clippings)
		{
			IfcBoundedCurve axis = null;
			if (mRepresentation == null)
				return null;
			foreach (IfcShapeModel model in mRepresentation.Representations.OfType<IfcShapeModel>())
			{
				IfcBoundedCurve curve = model.GetCurve(ref plane, ref sweep, clippings, Rhino.Geometry.Transform.Identity, ModelContext.Tolerance);
				if (curve != null && axis == null)
					axis = curve;
			}
			return axis;
		}

		/// <summary>
		/// The plane of a member along direction from origin: z along the member, y towards
		/// orientation (world z for horizontal members, world y for vertical ones when it is not
		/// valid or is along the member).
		/// </summary>
		internal static Plane MemberPlane(Point3d origin, Vector3d direction, Vector3d orientation)
		{
			direction.Unitize();
			Vector3d y = orientation;
			if (!y.IsValid || y.IsTiny() || y.IsParallelTo(direction, Math.PI / 180) != 0)
				y = direction.IsParallelTo(Vector3d.ZAxis, Math.PI / 180) != 0 ? Vector3d.YAxis : Vector3d.ZAxis;
			Vector3d x = Vector3d.CrossProduct(y, direction);
			x.Unitize();
			y = Vector3d.CrossProduct(direction, x);
			return new Plane(origin, x, y);
		}
		/// <summary>Places the element at the plane: relative to its host's placement, else to the world.</summary>
		void placeAt(Plane plane, List<int> genData)
		{
			IfcProduct host = getHost();
			ObjectPlacement = host == null ? new IfcLocalPlacement(new IfcAxis2Placement3D(ModelContext, plane, genData), genData) : host.getInsertPoint(plane, genData);
		}
		/// <summary>Makes the solid the element's Body, clipped by the planes (given in world coordinates).</summary>
		void setBody(IfcBooleanOperand solid, Plane plane, List<Plane> clippings, List<int> genData)
		{
			IfcRepresentationItem body = solid as IfcRepresentationItem;
			if (clippings != null && clippings.Count > 0)
			{
				Transform toLocal = Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, plane);
				IfcBooleanOperand result = solid;
				foreach (Plane clipping in clippings)
				{
					Plane local = clipping;
					local.Transform(toLocal);
					IfcBooleanClippingResult clipped = new IfcBooleanClippingResult(result, new IfcHalfSpaceSolid(ModelContext, local, false, genData));
					genData?.Add(clipped.StepId);
					result = clipped;
				}
				body = result as IfcRepresentationItem;
			}
			IfcShapeRepresentation shape = new IfcShapeRepresentation(body);
			genData?.Add(shape.StepId);
			Representation = new IfcProductDefinitionShape(shape);
			genData?.Add(Representation.StepId);
			representationModified();
		}
		/// <summary>The profile of the type's material profile set (null when it has none), used at the cardinal point.</summary>
		IfcProfileDef typeProfile(IfcTypeProduct type, IfcCardinalPointReference cardinal, List<int> genData)
		{
			IfcMaterialProfileSet profileSet = (type as IfcBuiltElementType)?.getMaterialProfileSet();
			IfcProfileDef profile = profileSet?.MaterialProfiles.FirstOrDefault()?.Profile;
			if (profile == null)
				return null;
			IfcMaterialProfileSetUsage usage = new IfcMaterialProfileSetUsage(profileSet) { CardinalPoint = cardinal };
			genData?.Add(usage.StepId);
			IfcRelAssociatesMaterial.Associate(usage, this);
			return profile;
		}
		/// <summary>
		/// An element in host of the type along the curve (in world coordinates): an extrusion
		/// when it is straight, else the profile swept along it with the profile's x axis fixed
		/// (the cardinal point places extrusions only); options convert the curve.
		/// </summary>
		protected IfcElement(IfcObjectDefinition host, IfcTypeProduct type, Curve curve, Vector3d orientation, IfcCardinalPointReference cardinal, List<Plane> clippings,
			IfcRepresentationItem.ConvertCurveOptions options, List<int> genData) : base(host, null, null)
		{
			setRelatingType(type);
			DatabaseIfc db = ModelContext;
			Plane plane = MemberPlane(curve.PointAtStart, curve.TangentAtStart, orientation);
			placeAt(plane, genData);
			IfcProfileDef profile = typeProfile(type, cardinal, genData);
			if (profile == null)
				return;
			IfcSweptAreaSolid solid;
			if (curve.IsLinear(db.Tolerance))
			{
				IfcAxis2Placement3D position = cardinal == IfcCardinalPointReference.DEFAULT ? null : profile.GetCardinalPointPlacement(cardinal);
				double length = curve.PointAtStart.DistanceTo(curve.PointAtEnd);
				solid = position == null ? new IfcExtrudedAreaSolid(profile, length) : new IfcExtrudedAreaSolid(profile, position, length);
			}
			else
			{
				Curve local = curve.DuplicateCurve();
				local.Transform(Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, plane));
				solid = new IfcFixedReferenceSweptAreaSolid(profile, IfcCurve.Construct(db, local, options, genData), new IfcDirection(db, Vector3d.XAxis));
			}
			genData?.Add(solid.StepId);
			setBody(solid, plane, clippings, genData);
		}
		/// <summary>An element in host of the type along the arc (see the curve form).</summary>
		protected IfcElement(IfcObjectDefinition host, IfcTypeProduct type, Arc arc, Vector3d orientation, IfcCardinalPointReference cardinal, List<Plane> clippings, List<int> genData)
			: this(host, type, new ArcCurve(arc), orientation, cardinal, clippings,
				  new IfcRepresentationItem.ConvertCurveOptions(host.ModelContext.Tolerance, host.ModelContext.Tolerance, host.ModelContext.ToleranceAngleRadians), genData) { }
		/// <summary>
		/// An element in host of the usage's profile, at the placement (in host's coordinates),
		/// curved from the placement's origin about the point arcOrigin (x, y in the placement's
		/// plane) through arcAngle (radians): its path leaves along the placement's z axis in the
		/// plane of z and arcOrigin.
		/// </summary>
		protected IfcElement(IfcProduct host, IfcMaterialProfileSetUsage usage, IfcAxis2Placement3D placement, Tuple<double, double> arcOrigin, double arcAngle)
			: base(host, new IfcLocalPlacement(host.ObjectPlacement, placement), null)
		{
			IfcRelAssociatesMaterial.Associate(usage, this);
			IfcProfileDef profile = usage.ForProfileSet?.MaterialProfiles.FirstOrDefault()?.Profile;
			Point3d centre = new Point3d(arcOrigin.Item1, arcOrigin.Item2, 0);
			Vector3d toStart = Point3d.Origin - centre;
			if (profile == null || !toStart.Unitize())
				return;
			DatabaseIfc db = ModelContext;
			Arc arc = new Arc(new Circle(new Plane(centre, toStart, Vector3d.ZAxis), centre.DistanceTo(Point3d.Origin)), new Interval(0, arcAngle));
			Vector3d normal = Vector3d.CrossProduct(toStart, Vector3d.ZAxis);
			IfcCurve directrix = IfcCurve.Construct(db, new ArcCurve(arc), new IfcRepresentationItem.ConvertCurveOptions(db.Tolerance, db.Tolerance, db.ToleranceAngleRadians));
			IfcFixedReferenceSweptAreaSolid solid = new IfcFixedReferenceSweptAreaSolid(profile, directrix, new IfcDirection(db, normal));
			Representation = new IfcProductDefinitionShape(new IfcShapeRepresentation(solid));
		}
		/// <summary>
		/// An element in host of the type (its material profile set) along the line, its
		/// profile's y axis towards orientation, at the profile's cardinal point, clipped by the
		/// planes (may be null); genData collects the ids of what is made.
		/// </summary>
		protected IfcElement(IfcObjectDefinition host, IfcTypeProduct type, Line line, Vector3d orientation, IfcCardinalPointReference cardinal, List<Plane> clippings, List<int> genData)
			: base(host, null, null)
		{
			setRelatingType(type);
			Plane plane = MemberPlane(line.From, line.Direction, orientation);
			placeAt(plane, genData);
			IfcProfileDef profile = typeProfile(type, cardinal, genData);
			if (profile == null)
				return;
			IfcAxis2Placement3D position = cardinal == IfcCardinalPointReference.DEFAULT ? null : profile.GetCardinalPointPlacement(cardinal);
			IfcExtrudedAreaSolid solid = position == null ? new IfcExtrudedAreaSolid(profile, line.Length) : new IfcExtrudedAreaSolid(profile, position, line.Length);
			genData?.Add(solid.StepId);
			setBody(solid, plane, clippings, genData);
		}
		/// <summary>An element in host of the usage's profile, at the placement (in host's coordinates), extruded along its z axis by length.</summary>
		protected IfcElement(IfcProduct host, IfcMaterialProfileSetUsage usage, IfcAxis2Placement3D placement, double length)
			: base(host, new IfcLocalPlacement(host.ObjectPlacement, placement), null)
		{
			IfcRelAssociatesMaterial.Associate(usage, this);
			IfcProfileDef profile = usage.ForProfileSet?.MaterialProfiles.FirstOrDefault()?.Profile;
			if (profile == null)
				return;
			IfcAxis2Placement3D position = usage.CardinalPoint == IfcCardinalPointReference.DEFAULT ? null : profile.GetCardinalPointPlacement(usage.CardinalPoint);
			IfcExtrudedAreaSolid solid = position == null ? new IfcExtrudedAreaSolid(profile, length) : new IfcExtrudedAreaSolid(profile, position, length);
			Representation = new IfcProductDefinitionShape(new IfcShapeRepresentation(solid));
		}
	}
}
