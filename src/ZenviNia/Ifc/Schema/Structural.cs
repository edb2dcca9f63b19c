using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using ZenviNia.STEP;
using ZenviNia.Structure;

namespace ZenviNia.Ifc
{
	public enum IfcAnalysisModelTypeEnum { IN_PLANE_LOADING_2D, OUT_PLANE_LOADING_2D, LOADING_3D, USERDEFINED, NOTDEFINED }
	public enum IfcStructuralCurveMemberTypeEnum { RIGID_JOINED_MEMBER, PIN_JOINED_MEMBER, CABLE, TENSION_MEMBER, COMPRESSION_MEMBER, USERDEFINED, NOTDEFINED }
	public enum IfcStructuralSurfaceMemberTypeEnum { BENDING_ELEMENT, MEMBRANE_ELEMENT, SHELL, USERDEFINED, NOTDEFINED }

	/// <summary>IfcStructuralActivityAssignmentSelect: what a structural activity acts on (a structural item or an element).</summary>
	public interface IfcStructuralActivityAssignmentSelect : IBaseClassIfc { }

	/// <summary>Three values, e.g. the stiffnesses along (or about) x, y and z.</summary>
	[Serializable]
	public class Triple<T>
	{
		public T X, Y, Z;
		public Triple(T x, T y, T z) { X = x; Y = y; Z = z; }
	}

	public partial class FactoryIfc
	{
		readonly Dictionary<string, IfcBoundaryNodeCondition> mBoundaryNodeConditions = new Dictionary<string, IfcBoundaryNodeCondition>();
		/// <summary>
		/// A node condition with each direction rigid (true) or free (false), made once per
		/// database for the same fixities; support keeps conditions of supports apart from those
		/// of member ends.
		/// </summary>
		public IfcBoundaryNodeCondition FindOrCreateBoundaryNodeCondition(bool support, bool x, bool y, bool z, bool xx, bool yy, bool zz)
		{
			return FindOrCreateBoundaryNodeCondition(support, new Triple<IfcTranslationalStiffnessSelect>(new IfcTranslationalStiffnessSelect(x), new IfcTranslationalStiffnessSelect(y), new IfcTranslationalStiffnessSelect(z)),
				new Triple<IfcRotationalStiffnessSelect>(new IfcRotationalStiffnessSelect(xx), new IfcRotationalStiffnessSelect(yy), new IfcRotationalStiffnessSelect(zz)));
		}
		/// <summary>A node condition of these stiffnesses (null: unset), made once per database for the same values.</summary>
		public IfcBoundaryNodeCondition FindOrCreateBoundaryNodeCondition(bool support, Triple<IfcTranslationalStiffnessSelect> translational, Triple<IfcRotationalStiffnessSelect> rotational)
		{
			string key = (support ? "S" : "R") + "|" + IfcStiffness.Key(translational.X) + "|" + IfcStiffness.Key(translational.Y) + "|" + IfcStiffness.Key(translational.Z) + "|" +
				IfcStiffness.Key(rotational.X) + "|" + IfcStiffness.Key(rotational.Y) + "|" + IfcStiffness.Key(rotational.Z);
			if (mBoundaryNodeConditions.TryGetValue(key, out IfcBoundaryNodeCondition condition) && condition.ModelContext == mDatabase)
				return condition;
			condition = new IfcBoundaryNodeCondition(mDatabase)
			{
				TranslationalStiffnessX = translational.X, TranslationalStiffnessY = translational.Y, TranslationalStiffnessZ = translational.Z,
				RotationalStiffnessX = rotational.X, RotationalStiffnessY = rotational.Y, RotationalStiffnessZ = rotational.Z
			};
			mBoundaryNodeConditions[key] = condition;
			return condition;
		}
	}

	public partial class IfcStructuralAnalysisModel
	{
		/// <summary>
		/// Associates the (first) properties of the profile with the member: IFC2x3 relates
		/// profiles to members so (a profile without properties gets general ones there);
		/// later releases use material profiles, and there the relationship is kept but not
		/// written.
		/// </summary>
		internal void AssociateProfileProperties(IfcStructuralMember member, IfcProfileDef profile, List<int> referenced)
		{
			if (profile == null)
				return;
			IfcProfileProperties properties = profile.HasProperties.FirstOrDefault();
			if (properties == null && ModelContext.Release < ReleaseVersion.IFC4)
			{
				properties = new IfcGeneralProfileProperties(profile);
				referenced?.Add(properties.StepId);
			}
			if (properties == null)
				return;
			if (properties.mAssociates == null)
			{
				properties.mAssociates = new IfcRelAssociatesProfileProperties(properties);
				referenced?.Add(properties.mAssociates.StepId);
			}
			properties.mAssociates.RelatedObjects.Add(member);
		}
	}

	public partial class IfcBuilding
	{
		/// <summary>The structural analysis model serving this building; a new 3D loading model (named like the building) when there is none.</summary>
		public IfcStructuralAnalysisModel CreateOrFindStructAnalysisModel()
		{
			return FindStructAnalysisModel(false) ?? new IfcStructuralAnalysisModel(this, Name, IfcAnalysisModelTypeEnum.LOADING_3D);
		}
	}

	public partial class IfcProject
	{
		/// <summary>The top spatial element the project aggregates (a site or building), null when there is none.</summary>
		public IfcSpatialElement RootElement()
		{
			return mIsDecomposedBy.SelectMany(x => x.RelatedObjects).OfType<IfcSpatialElement>().FirstOrDefault();
		}
		/// <summary>
		/// Adds the SI units of structural analysis to the project's units (made when it has
		/// none): mass (kg), force (N), pressure (Pa), temperature (K), and the derived units of
		/// mass density, moduli, moments, line and area forces, stiffnesses and thermal expansion.
		/// Kinds of quantity that already have a unit keep it.
		/// </summary>
		public void SetStructuralUnits()
		{
			DatabaseIfc db = ModelContext;
			FactoryIfc factory = db.Factory;
			if (UnitsInContext == null)
				UnitsInContext = new IfcUnitAssignment(db, IfcUnitAssignment.Length.Metre);
			IfcUnitAssignment units = UnitsInContext;
			IfcNamedUnit metre = units[IfcUnitEnum.LENGTHUNIT] ?? factory.SILength;
			void named(IfcUnitEnum type, IfcSIPrefix prefix, IfcSIUnitName name)
			{
				if (units[type] == null)
					units.Units.Add(factory.SIUnit(type, prefix, name));
			}
			named(IfcUnitEnum.MASSUNIT, IfcSIPrefix.KILO, IfcSIUnitName.GRAM);
			named(IfcUnitEnum.FORCEUNIT, IfcSIPrefix.NONE, IfcSIUnitName.NEWTON);
			named(IfcUnitEnum.PRESSUREUNIT, IfcSIPrefix.NONE, IfcSIUnitName.PASCAL);
			named(IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT, IfcSIPrefix.NONE, IfcSIUnitName.KELVIN);
			IfcNamedUnit kilogram = units[IfcUnitEnum.MASSUNIT], newton = units[IfcUnitEnum.FORCEUNIT], kelvin = units[IfcUnitEnum.THERMODYNAMICTEMPERATUREUNIT];
			HashSet<IfcDerivedUnitEnum> present = new HashSet<IfcDerivedUnitEnum>(units.Units.OfType<IfcDerivedUnit>().Select(x => x.UnitType));
			void derived(IfcDerivedUnitEnum type, IfcNamedUnit unit, int exponent, IfcNamedUnit unit2, int exponent2)
			{
				if (!present.Add(type))
					return;
				IfcDerivedUnitElement first = new IfcDerivedUnitElement(unit, exponent);
				units.Units.Add(unit2 == null ? new IfcDerivedUnit(first, type) : new IfcDerivedUnit(first, new IfcDerivedUnitElement(unit2, exponent2), type));
			}
			derived(IfcDerivedUnitEnum.MASSDENSITYUNIT, kilogram, 1, metre, -3);
			derived(IfcDerivedUnitEnum.MODULUSOFELASTICITYUNIT, newton, 1, metre, -2);
			derived(IfcDerivedUnitEnum.SHEARMODULUSUNIT, newton, 1, metre, -2);
			derived(IfcDerivedUnitEnum.TORQUEUNIT, newton, 1, metre, 1);
			derived(IfcDerivedUnitEnum.LINEARMOMENTUNIT, newton, 1, null, 0);
			derived(IfcDerivedUnitEnum.LINEARFORCEUNIT, newton, 1, metre, -1);
			derived(IfcDerivedUnitEnum.PLANARFORCEUNIT, newton, 1, metre, -2);
			derived(IfcDerivedUnitEnum.LINEARSTIFFNESSUNIT, newton, 1, metre, -1);
			derived(IfcDerivedUnitEnum.ROTATIONALSTIFFNESSUNIT, newton, 1, metre, 1);
			derived(IfcDerivedUnitEnum.MOMENTOFINERTIAUNIT, metre, 4, null, 0);
			derived(IfcDerivedUnitEnum.THERMALEXPANSIONCOEFFICIENTUNIT, kelvin, -1, null, 0);
		}
	}

	/// <summary>
	/// IfcTopologyRepresentation: the topology (a vertex, an edge or a face) of a structural
	/// item, in the Reference context.
	/// </summary>
	[Serializable]
	public partial class IfcTopologyRepresentation : IfcShapeModel
	{
		internal IfcTopologyRepresentation() : base() { }
		internal IfcTopologyRepresentation(IfcTopologicalRepresentationItem item) : base(item.ModelContext.Factory.SubContext(IfcGeometricRepresentationSubContext.SubContextIdentifier.Reference), item)
		{
			RepresentationIdentifier = "Reference";
			RepresentationType = item is IfcVertex ? "Vertex" : item is IfcEdge ? "Edge" : item is IfcFace ? "Face" : "Undefined";
		}
		internal IfcTopologyRepresentation(DatabaseIfc db, IfcTopologyRepresentation r, DuplicateOptions options) : base(db, r, options) { }
	}

	/// <summary>
	/// IfcStructuralItem: a member or connection of a structural analysis model; the model
	/// groups it and places it (its shared placement).
	/// </summary>
	[Serializable]
	public abstract partial class IfcStructuralItem : IfcProduct, IfcStructuralActivityAssignmentSelect
	{
		internal SET<IfcRelConnectsStructuralActivity> mAssignedStructuralActivity = new SET<IfcRelConnectsStructuralActivity>();
		internal int mID = 0;
		/// <summary>The item's number in its model (the Name when that is a number, after reading a file).</summary>
		public int ID { get { return mID; } set { mID = value; } }
		/// <summary>A placeholder item (not part of the analysis).</summary>
		public bool Dummy { get; set; } = false;

		protected IfcStructuralItem() : base() { }
		/// <summary>An item of the model, numbered id (named by it when id is positive), placed at the model's placement.</summary>
		protected IfcStructuralItem(IfcStructuralAnalysisModel model, int id) : base(model.ModelContext)
		{
			mID = id;
			if (id > 0)
				Name = id.ToString();
			model.AddRelated(this);
			ObjectPlacement = model.GetPlacementForRelease();
		}
		protected IfcStructuralItem(DatabaseIfc db, IfcStructuralItem i, DuplicateOptions options) : base(db, i, options) { mID = i.mID; Dummy = i.Dummy; }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			int.TryParse(Name, out mID);
		}
		/// <summary>The analysis model this item is assigned to, null when it is in none.</summary>
		internal IfcStructuralAnalysisModel AnalysisModel
		{
			get { return mHasAssignments.OfType<IfcRelAssignsToGroup>().Select(x => x.RelatingGroup).OfType<IfcStructuralAnalysisModel>().FirstOrDefault(); }
		}
		/// <summary>The topological item of the item's topology representation (vertex, edge or face), null when it has none.</summary>
		internal T TopologyItem<T>() where T : class
		{
			if (Representation == null)
				return null;
			return Representation.Representations.OfType<IfcShapeModel>().SelectMany(x => x.Items).OfType<T>().FirstOrDefault();
		}
		/// <summary>The box of the item's points; Empty when it has none.</summary>
		public virtual BoundingBox GetBoundingBox(bool accurate, double tol)
		{
			return new BoundingBox(ItemPoints(tol));
		}
		internal abstract IEnumerable<Point3d> ItemPoints(double tol);
		/// <summary>Also takes the item out of the groups it is assigned to.</summary>
		protected override bool DisposeWorker(bool children)
		{
			foreach (IfcRelAssigns rel in mHasAssignments.ToList())
				Detach(rel, rel.RelatedObjects);
			foreach (IfcRelConnectsStructuralActivity rel in mAssignedStructuralActivity.ToList())
				rel.Dispose(children);
			return base.DisposeWorker(children);
		}
		/// <summary>Removes the item from its database (IDisposable).</summary>
		public void Dispose() { Dispose(true); }
	}

	/// <summary>IfcStructuralMember: a structural member (curve or surface), connected by ConnectedBy to connections.</summary>
	[Serializable]
	public abstract partial class IfcStructuralMember : IfcStructuralItem
	{
		internal SET<IfcRelConnectsStructuralMember> mConnectedBy = new SET<IfcRelConnectsStructuralMember>();
		internal SET<IfcRelConnectsStructuralElement> mReferencesElement = new SET<IfcRelConnectsStructuralElement>();
		/// <summary>The connections of the member (start first for a curve member); kept by the relationships.</summary>
		public SET<IfcRelConnectsStructuralMember> ConnectedBy { get { return mConnectedBy; } }

		/// <summary>The axis line of a built element, found from its shape.</summary>
		public class MemberAxis
		{
			internal IfcBuiltElement mElement;
			internal Line mLine = Line.Unset;
			internal MemberAxis(IfcBuiltElement element) { mElement = element; }
		}

		protected IfcStructuralMember() : base() { }
		protected IfcStructuralMember(IfcStructuralAnalysisModel model, int id) : base(model, id) { }
		protected IfcStructuralMember(DatabaseIfc db, IfcStructuralMember m, DuplicateOptions options) : base(db, m, options)
		{
			if (options.DuplicateDownstream)
				foreach (IfcRelConnectsStructuralMember rel in m.mConnectedBy.ToList())
					db.Factory.Duplicate(rel, options);
		}
		/// <summary>The material associated with the member, null when none is.</summary>
		internal IfcMaterialSelect AssociatedMaterial()
		{
			return mHasAssociations.OfType<IfcRelAssociatesMaterial>().Select(x => x.RelatingMaterial).FirstOrDefault(x => x != null);
		}
		/// <summary>Connects the member to a connection, with the condition of the connection at the member.</summary>
		internal IfcRelConnectsStructuralMember Connect(IfcStructuralConnection connection, IfcStructuralCurveMember.ExtremityAttributes attributes, List<int> referenced)
		{
			IfcRelConnectsStructuralMember rel;
			if (attributes?.Eccentricity != null && connection is IfcStructuralPointConnection point && point.Vertex != null)
			{
				IfcConnectionPointEccentricity eccentricity = new IfcConnectionPointEccentricity(point.Vertex, attributes.Eccentricity);
				referenced?.Add(eccentricity.StepId);
				rel = new IfcRelConnectsWithEccentricity(this, connection, eccentricity);
			}
			else
				rel = new IfcRelConnectsStructuralMember(this, connection);
			if (attributes?.BoundaryCondition != null)
				rel.AppliedCondition = attributes.BoundaryCondition;
			referenced?.Add(rel.StepId);
			return rel;
		}
	}

	/// <summary>
	/// IfcStructuralCurveMember: a member along an edge between two point connections, of a
	/// kind (PredefinedType), with its local z axis (Axis, from IFC4) and a material profile.
	/// </summary>
	[Serializable]
	public partial class IfcStructuralCurveMember : IfcStructuralMember, IStructObj, IDisposable
	{
		internal IfcStructuralCurveMemberTypeEnum mPredefinedType = IfcStructuralCurveMemberTypeEnum.NOTDEFINED;
		internal IfcDirection mAxis = null;
		public IfcStructuralCurveMemberTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = value; } }
		/// <summary>The member's local z axis.</summary>
		public IfcDirection Axis { get { return mAxis; } set { mAxis = value; } }

		/// <summary>What a member end has: the condition of its connection and its offset from the node.</summary>
		public class ExtremityAttributes
		{
			public IfcBoundaryNodeCondition BoundaryCondition = null;
			/// <summary>The offset of the member end from its node (x, y, z), null for none.</summary>
			public Tuple<double, double, double> Eccentricity = null;
			public ExtremityAttributes() { }
			/// <summary>A copy (of nothing for null).</summary>
			public ExtremityAttributes(ExtremityAttributes attributes)
			{
				if (attributes != null)
				{
					BoundaryCondition = attributes.BoundaryCondition;
					Eccentricity = attributes.Eccentricity;
				}
			}
		}
		/// <summary>How IfcStructuralAnalysisModel.CreateCurveMember makes a member.</summary>
		public class CreationOptions
		{
			public ExtremityAttributes StartAttributes = null, EndAttributes = null;
			/// <summary>The first numbers tried for the member and for new nodes.</summary>
			public int MemberId = 1, NodeId = 1;
			public IfcStructuralCurveMemberTypeEnum PredefinedType = IfcStructuralCurveMemberTypeEnum.RIGID_JOINED_MEMBER;
			/// <summary>The distance within which an end finds an existing node.</summary>
			public double Tolerance = 0.001;
			public CreationOptions() { }
		}

		public IfcStructuralCurveMember() : base() { }
		internal IfcStructuralCurveMember(DatabaseIfc db, IfcStructuralCurveMember m, DuplicateOptions options) : base(db, m, options)
		{
			mPredefinedType = m.mPredefinedType;
			mAxis = db.Factory.Duplicate(m.mAxis, options);
		}
		/// <summary>
		/// A member along edge from start to end (their conditions and eccentricities in the
		/// extremity attributes, which may be null), of the material profile (may be null), with
		/// orientation as its local z axis (none when not valid); referenced collects the ids of
		/// what is made.
		/// </summary>
		public IfcStructuralCurveMember(IfcStructuralAnalysisModel model, IfcEdge edge, IfcStructuralPointConnection start, ExtremityAttributes startAttributes, IfcStructuralPointConnection end,
			ExtremityAttributes endAttributes, IfcMaterialProfile materialProfile, Vector3d orientation, int id, List<int> referenced) : base(model, id)
		{
			setTopology(edge, referenced);
			Connect(start, startAttributes, referenced);
			Connect(end, endAttributes, referenced);
			if (orientation.IsValid && orientation.Length > 0)
			{
				mAxis = new IfcDirection(ModelContext, orientation);
				referenced?.Add(mAxis.StepId);
			}
			if (materialProfile != null)
			{
				IfcRelAssociatesMaterial association = IfcRelAssociatesMaterial.Associate(materialProfile, this);
				referenced?.Add(association.StepId);
			}
			model.AssociateProfileProperties(this, materialProfile?.Profile, referenced);
			referenced?.Add(StepId);
		}
		public IfcStructuralCurveMember(IfcStructuralAnalysisModel model, IfcStructuralPointConnection start, ExtremityAttributes startAttributes, IfcStructuralPointConnection end,
			ExtremityAttributes endAttributes, IfcMaterialProfile materialProfile, Vector3d orientation, int id, List<int> referenced)
			: this(model, new IfcEdge(start.Vertex, end.Vertex), start, startAttributes, end, endAttributes, materialProfile, orientation, id, referenced) { }
		public IfcStructuralCurveMember(IfcStructuralAnalysisModel model, IfcStructuralPointConnection start, ExtremityAttributes startAttributes, IfcStructuralPointConnection end,
			ExtremityAttributes endAttributes, IfcMaterialProfile materialProfile, Vector3d orientation, int id)
			: this(model, start, startAttributes, end, endAttributes, materialProfile, orientation, id, new List<int>()) { }
		/// <summary>A member from start to end with the local z axis, without material.</summary>
		public IfcStructuralCurveMember(IfcStructuralAnalysisModel model, IfcStructuralPointConnection start, IfcStructuralPointConnection end, IfcDirection axis, int id) : base(model, id)
		{
			setTopology(new IfcEdge(start.Vertex, end.Vertex), null);
			Connect(start, null, null);
			Connect(end, null, null);
			mAxis = axis;
		}
		/// <summary>A member from start to end with the local z axis, of the material profile set usage.</summary>
		public IfcStructuralCurveMember(IfcStructuralAnalysisModel model, IfcStructuralPointConnection start, IfcStructuralPointConnection end, IfcMaterialProfileSetUsage usage, IfcDirection axis, int id)
			: this(model, start, end, axis, id)
		{
			if (usage != null)
			{
				IfcRelAssociatesMaterial.Associate(usage, this);
				model.AssociateProfileProperties(this, usage.ForProfileSet?.MaterialProfiles.FirstOrDefault()?.Profile, null);
			}
		}
		void setTopology(IfcEdge edge, List<int> referenced)
		{
			referenced?.Add(edge.StepId);
			IfcTopologyRepresentation topology = new IfcTopologyRepresentation(edge);
			Representation = new IfcProductDefinitionShape(topology);
			referenced?.Add(topology.StepId);
			referenced?.Add(Representation.StepId);
		}
		/// <summary>The edge of the member, null when it has none.</summary>
		internal IfcEdge Edge { get { return TopologyItem<IfcEdge>(); } }
		/// <summary>The member's line from its first to its second connection (or its edge's ends).</summary>
		public Line Line(double tol)
		{
			List<Point3d> points = mConnectedBy.Select(x => x.RelatedStructuralConnection).OfType<IfcStructuralPointConnection>().Select(x => x.Coordinates).Take(2).ToList();
			if (points.Count < 2)
			{
				IfcEdge edge = Edge;
				if (edge?.EdgeStart == null || edge.EdgeEnd == null)
					return Rhino.Geometry.Line.Unset;
				points = new List<Point3d>() { edge.EdgeStart.Location, edge.EdgeEnd.Location };
			}
			return new Line(points[0], points[1]);
		}
		internal override IEnumerable<Point3d> ItemPoints(double tol)
		{
			Line line = Line(tol);
			return line.IsValid ? new Point3d[] { line.From, line.To } : new Point3d[0];
		}
		/// <summary>
		/// The member's material and profile: of its material profile (set or usage) association,
		/// else its material and (IFC2x3) the profile of its profile properties.
		/// </summary>
		public void MaterialProfile(out IfcMaterial material, out IfcProfileDef profile)
		{
			material = null;
			profile = null;
			IfcMaterialSelect select = AssociatedMaterial();
			IfcMaterialProfile materialProfile = select as IfcMaterialProfile ?? (select as IfcMaterialProfileSet)?.MaterialProfiles.FirstOrDefault() ?? (select as IfcMaterialProfileSetUsage)?.ForProfileSet?.MaterialProfiles.FirstOrDefault();
			if (materialProfile != null)
			{
				material = materialProfile.Material;
				profile = materialProfile.Profile;
				return;
			}
			material = IfcMaterialSelectExtensions.PrimaryMaterial(select);
			profile = mHasAssociations.OfType<IfcRelAssociatesProfileProperties>().Select(x => x.RelatingProfileProperties?.ProfileDefinition).FirstOrDefault(x => x != null);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(mPredefinedType) + (release < ReleaseVersion.IFC4 ? "" : "," + ParserSTEP.ObjToLinkString(mAxis));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcStructuralCurveMemberTypeEnum.NOTDEFINED);
			if (release >= ReleaseVersion.IFC4)
				mAxis = ParserIfc.StripLink<IfcDirection>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcStructuralSurfaceMember: a member over a face, of a kind (PredefinedType) and a Thickness.</summary>
	[Serializable]
	public partial class IfcStructuralSurfaceMember : IfcStructuralMember, IStructObj, IDisposable
	{
		internal IfcStructuralSurfaceMemberTypeEnum mPredefinedType = IfcStructuralSurfaceMemberTypeEnum.NOTDEFINED;
		internal double mThickness = double.NaN;
		public IfcStructuralSurfaceMemberTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = value; } }
		/// <summary>The thickness, null when unset.</summary>
		public double? Thickness { get { return double.IsNaN(mThickness) ? (double?)null : mThickness; } set { mThickness = value ?? double.NaN; } }
		/// <summary>The member's material: the associated material, or the material of an associated layer.</summary>
		public IfcMaterialSelect MaterialSelect
		{
			get
			{
				IfcMaterialSelect select = AssociatedMaterial();
				return select is IfcMaterialLayer layer ? layer.Material : select;
			}
		}

		public IfcStructuralSurfaceMember() : base() { }
		internal IfcStructuralSurfaceMember(DatabaseIfc db, IfcStructuralSurfaceMember m, DuplicateOptions options) : base(db, m, options)
		{
			mPredefinedType = m.mPredefinedType;
			mThickness = m.mThickness;
		}
		IfcStructuralSurfaceMember(IfcStructuralAnalysisModel model, IfcRepresentationItem item, IfcStructuralSurfaceMemberTypeEnum type, double thickness, IfcMaterialSelect material, int id, List<int> referenced) : base(model, id)
		{
			mPredefinedType = type;
			mThickness = thickness;
			IfcShapeModel shape = item is IfcTopologicalRepresentationItem topology ? (IfcShapeModel)new IfcTopologyRepresentation(topology) : IfcShapeRepresentation.GetRepresentation(item as IfcGeometricRepresentationItem);
			Representation = new IfcProductDefinitionShape(shape);
			referenced?.Add(shape.StepId);
			referenced?.Add(Representation.StepId);
			if (material != null)
			{
				IfcRelAssociatesMaterial association = IfcRelAssociatesMaterial.Associate(material, this);
				referenced?.Add(association.StepId);
			}
			referenced?.Add(StepId);
		}
		/// <summary>A member over the face, of the thickness and material.</summary>
		public IfcStructuralSurfaceMember(IfcStructuralAnalysisModel model, IfcFace face, IfcStructuralSurfaceMemberTypeEnum type, double thickness, IfcMaterial material, int id)
			: this(model, face, type, thickness, material, id, null) { }
		public IfcStructuralSurfaceMember(IfcStructuralAnalysisModel model, IfcFaceSurface face, IfcStructuralSurfaceMemberTypeEnum type, double thickness, IfcMaterial material, int id, List<int> referenced)
			: this(model, (IfcRepresentationItem)face, type, thickness, material, id, referenced) { }
		/// <summary>A member over the triangles of the face set, of the layer's material and thickness.</summary>
		public IfcStructuralSurfaceMember(IfcStructuralAnalysisModel model, IfcTriangulatedFaceSet faceSet, IfcStructuralSurfaceMemberTypeEnum type, IfcMaterialLayer layer, int id)
			: this(model, faceSet, type, layer == null ? double.NaN : layer.LayerThickness, layer, id, null) { }
		/// <summary>A member over the face, placed at placement, of the layer's material and thickness.</summary>
		public IfcStructuralSurfaceMember(IfcStructuralAnalysisModel model, IfcObjectPlacement placement, IfcFace face, IfcStructuralSurfaceMemberTypeEnum type, IfcMaterialLayer layer, int id)
			: this(model, face, type, layer == null ? double.NaN : layer.LayerThickness, layer, id, null)
		{
			if (placement != null)
				ObjectPlacement = placement;
		}
		/// <summary>The face of the member, null when it has none.</summary>
		internal IfcFace Face { get { return TopologyItem<IfcFace>(); } }
		internal override IEnumerable<Point3d> ItemPoints(double tol)
		{
			IfcFace face = Face;
			if (face == null)
				return new Point3d[0];
			return face.Bounds.Where(x => x.Bound != null).SelectMany(x => x.Bound.GetPoints(tol)).ToList();
		}
		/// <summary>The wall this member represents, null when it represents none.</summary>
		public IfcWall associatedElement()
		{
			return mReferencesElement.Select(x => x.RelatingElement).OfType<IfcWall>().FirstOrDefault();
		}
		/// <summary>The face's outer polygon (closed), null when the member has no face.</summary>
		Polyline outline(double tol)
		{
			IfcFaceBound bound = Face?.Bounds.FirstOrDefault(x => x is IfcFaceOuterBound) ?? Face?.Bounds.FirstOrDefault();
			if (bound?.Bound == null)
				return null;
			Polyline polyline = new Polyline(bound.Bound.GetPoints(tol));
			if (polyline.Count > 2 && !polyline.IsClosed)
				polyline.Add(polyline[0]);
			return polyline;
		}
		/// <summary>
		/// Connects the member to every point connection of the octree (ids of the model's
		/// point connections) that lies on the face's outline; members thinner than
		/// flagThickness only at their corners. limitArea is the tolerance of lying on it.
		/// </summary>
		public void CreateFiniteElements(double limitArea, double flagThickness, ZenviNia.Geometry.NodeOctree octree)
		{
			Polyline polyline = outline(limitArea);
			if (polyline == null)
				return;
			bool cornersOnly = Thickness != null && Thickness.Value < flagThickness;
			HashSet<IfcStructuralConnection> connected = new HashSet<IfcStructuralConnection>(mConnectedBy.Select(x => x.RelatedStructuralConnection));
			BoundingBox box = polyline.BoundingBox;
			box.Inflate(limitArea);
			foreach (IfcStructuralPointConnection point in AnalysisModel?.StructuralItems.OfType<IfcStructuralPointConnection>() ?? Enumerable.Empty<IfcStructuralPointConnection>())
			{
				if (connected.Contains(point) || point.Vertex == null || octree.FindPoint(point.Coordinates) == null)
					continue;
				Point3d pt = point.Coordinates;
				if (!box.Contains(pt))
					continue;
				bool onOutline = cornersOnly ? polyline.Any(x => x.DistanceTo(pt) < limitArea) : polyline.ClosestPoint(pt).DistanceTo(pt) < limitArea;
				if (onOutline && connected.Add(point))
					new IfcRelConnectsStructuralMember(this, point);
			}
		}
		/// <summary>
		/// Connects the member (a wall) to nodes where the storeys' levels within the box cross
		/// its outline, making the nodes that are missing.
		/// </summary>
		public void CreateFiniteElements(double limitArea, BoundingBox bb, List<IfcBuildingStorey> stories, IfcStructuralAnalysisModel model, ZenviNia.Geometry.NodeOctree octree)
		{
			Polyline polyline = outline(limitArea);
			if (polyline == null)
				return;
			HashSet<IfcStructuralConnection> connected = new HashSet<IfcStructuralConnection>(mConnectedBy.Select(x => x.RelatedStructuralConnection));
			foreach (IfcBuildingStorey storey in stories)
			{
				double z = storey.mPlacementPlane.OriginZ;
				if (z < bb.Min.Z - limitArea || z > bb.Max.Z + limitArea)
					continue;
				Plane level = new Plane(new Point3d(0, 0, z), Vector3d.ZAxis);
				for (int i = 0; i + 1 < polyline.Count; i++)
				{
					Line segment = new Line(polyline[i], polyline[i + 1]);
					if (!Rhino.Geometry.Intersect.Intersection.LinePlane(segment, level, out double t) || t < 0 || t > 1)
						continue;
					Point3d pt = segment.PointAt(t);
					IfcStructuralPointConnection point = model.FindOrCreatePoint(pt, null, limitArea, model.mPoints.Last + 1);
					if (octree.FindPoint(pt) == null)
						octree.AddPoint(point.StepId, pt);
					if (connected.Add(point))
						new IfcRelConnectsStructuralMember(this, point);
				}
			}
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(mPredefinedType) + "," + ParserSTEP.DoubleOptionalToString(mThickness);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcStructuralSurfaceMemberTypeEnum.NOTDEFINED);
			mThickness = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>IfcStructuralConnection: a connection of structural members, supported by a condition (AppliedCondition).</summary>
	[Serializable]
	public abstract partial class IfcStructuralConnection : IfcStructuralItem
	{
		internal IfcBoundaryCondition mAppliedCondition = null;
		internal SET<IfcRelConnectsStructuralMember> mConnectsStructuralMembers = new SET<IfcRelConnectsStructuralMember>();
		/// <summary>The members this connection connects; kept by the relationships.</summary>
		public SET<IfcRelConnectsStructuralMember> ConnectsStructuralMembers { get { return mConnectsStructuralMembers; } }

		protected IfcStructuralConnection() : base() { }
		protected IfcStructuralConnection(IfcStructuralAnalysisModel model, int id) : base(model, id) { }
		protected IfcStructuralConnection(DatabaseIfc db, IfcStructuralConnection c, DuplicateOptions options) : base(db, c, options)
		{
			mAppliedCondition = db.Factory.Duplicate(c.mAppliedCondition, options);
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mAppliedCondition); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mAppliedCondition = ParserIfc.StripLink<IfcBoundaryCondition>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>
	/// IfcStructuralPointConnection: a node at a vertex, with a node condition and (from IFC4)
	/// the coordinate system the condition is given in. The model finds its nodes by location.
	/// </summary>
	[Serializable]
	public partial class IfcStructuralPointConnection : IfcStructuralConnection, IStructObj, IDisposable
	{
		internal IfcAxis2Placement3D mConditionCoordinateSystem = null;
		public IfcAxis2Placement3D ConditionCoordinateSystem { get { return mConditionCoordinateSystem; } set { mConditionCoordinateSystem = value; } }
		/// <summary>The node condition of the connection.</summary>
		public new IfcBoundaryNodeCondition AppliedCondition { get { return mAppliedCondition as IfcBoundaryNodeCondition; } set { mAppliedCondition = value; } }
		/// <summary>The vertex of the connection, null when it has none.</summary>
		public IfcVertexPoint Vertex { get { return TopologyItem<IfcVertexPoint>(); } }
		/// <summary>The location of the vertex; Unset when there is none.</summary>
		public Point3d Coordinates { get { IfcVertexPoint vertex = Vertex; return vertex == null ? Point3d.Unset : vertex.Location; } }

		public IfcStructuralPointConnection() : base() { }
		internal IfcStructuralPointConnection(DatabaseIfc db, IfcStructuralPointConnection c, DuplicateOptions options) : base(db, c, options)
		{
			mConditionCoordinateSystem = db.Factory.Duplicate(c.mConditionCoordinateSystem, options);
		}
		/// <summary>A node of the model at the vertex.</summary>
		public IfcStructuralPointConnection(IfcStructuralAnalysisModel model, IfcVertexPoint vertex) : this(model, vertex, 0, null) { }
		/// <summary>A node of the model at the vertex, numbered id; referenced collects the ids of what is made.</summary>
		public IfcStructuralPointConnection(IfcStructuralAnalysisModel model, IfcVertexPoint vertex, int id, List<int> referenced) : base(model, id)
		{
			IfcTopologyRepresentation topology = new IfcTopologyRepresentation(vertex);
			Representation = new IfcProductDefinitionShape(topology);
			referenced?.Add(vertex.StepId);
			referenced?.Add(topology.StepId);
			referenced?.Add(Representation.StepId);
			referenced?.Add(StepId);
			model.mOcTree.AddPoint(StepId, vertex.Location);
		}
		internal override IEnumerable<Point3d> ItemPoints(double tol)
		{
			Point3d pt = Coordinates;
			return pt.IsValid ? new Point3d[] { pt } : new Point3d[0];
		}
		/// <summary>Also takes the node out of its model's search tree.</summary>
		protected override bool DisposeWorker(bool children)
		{
			AnalysisModel?.RemovePointNode(this);
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + (release < ReleaseVersion.IFC4 ? "" : "," + ParserSTEP.ObjToLinkString(mConditionCoordinateSystem));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			if (release >= ReleaseVersion.IFC4)
				mConditionCoordinateSystem = ParserIfc.StripLink<IfcAxis2Placement3D>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>
	/// IfcRelConnectsStructuralMember: a member (RelatingStructuralMember) connected to a
	/// connection (RelatedStructuralConnection), with the condition at the member
	/// (AppliedCondition), further conditions, the supported length and the condition's
	/// coordinate system.
	/// </summary>
	[Serializable]
	public partial class IfcRelConnectsStructuralMember : IfcRelConnects
	{
		internal IfcStructuralMember mRelatingStructuralMember = null;
		internal IfcStructuralConnection mRelatedStructuralConnection = null;
		internal IfcBoundaryCondition mAppliedCondition = null;
		internal IfcStructuralConnectionCondition mAdditionalConditions = null;
		internal double mSupportedLength = double.NaN;
		internal IfcAxis2Placement3D mConditionCoordinateSystem = null;

		public IfcStructuralMember RelatingStructuralMember
		{
			get { return mRelatingStructuralMember; }
			set
			{
				mRelatingStructuralMember?.mConnectedBy.Remove(this);
				mRelatingStructuralMember = value;
				value?.mConnectedBy.Add(this);
			}
		}
		public IfcStructuralConnection RelatedStructuralConnection
		{
			get { return mRelatedStructuralConnection; }
			set
			{
				mRelatedStructuralConnection?.mConnectsStructuralMembers.Remove(this);
				mRelatedStructuralConnection = value;
				value?.mConnectsStructuralMembers.Add(this);
			}
		}
		public IfcBoundaryCondition AppliedCondition { get { return mAppliedCondition; } set { mAppliedCondition = value; } }

		internal IfcRelConnectsStructuralMember() : base() { }
		public IfcRelConnectsStructuralMember(IfcStructuralMember member, IfcStructuralConnection connection) : base(member.ModelContext)
		{
			RelatingStructuralMember = member;
			RelatedStructuralConnection = connection;
		}
		internal IfcRelConnectsStructuralMember(DatabaseIfc db, IfcRelConnectsStructuralMember r, DuplicateOptions options) : base(db, r, options)
		{
			DuplicateOptions related = new DuplicateOptions(options) { DuplicateDownstream = false };
			RelatingStructuralMember = db.Factory.Duplicate(r.mRelatingStructuralMember, related);
			RelatedStructuralConnection = db.Factory.Duplicate(r.mRelatedStructuralConnection, related);
			mAppliedCondition = db.Factory.Duplicate(r.mAppliedCondition, options);
			mAdditionalConditions = db.Factory.Duplicate(r.mAdditionalConditions, options);
			mSupportedLength = r.mSupportedLength;
			mConditionCoordinateSystem = db.Factory.Duplicate(r.mConditionCoordinateSystem, options);
		}
		protected override bool DisposeWorker(bool children)
		{
			RelatingStructuralMember = null;
			RelatedStructuralConnection = null;
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mRelatingStructuralMember) + "," + ParserSTEP.ObjToLinkString(mRelatedStructuralConnection) + "," +
				ParserSTEP.ObjToLinkString(mAppliedCondition) + "," + ParserSTEP.ObjToLinkString(mAdditionalConditions) + "," + ParserSTEP.DoubleOptionalToString(mSupportedLength) + "," +
				ParserSTEP.ObjToLinkString(mConditionCoordinateSystem);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			RelatingStructuralMember = ParserIfc.StripLink<IfcStructuralMember>(str, ref pos, len, dictionary);
			RelatedStructuralConnection = ParserIfc.StripLink<IfcStructuralConnection>(str, ref pos, len, dictionary);
			mAppliedCondition = ParserIfc.StripLink<IfcBoundaryCondition>(str, ref pos, len, dictionary);
			mAdditionalConditions = ParserIfc.StripLink<IfcStructuralConnectionCondition>(str, ref pos, len, dictionary);
			mSupportedLength = ParserSTEP.StripDouble(str, ref pos, len);
			mConditionCoordinateSystem = ParserIfc.StripLink<IfcAxis2Placement3D>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcRelConnectsWithEccentricity: a member connected at an offset from the connection (ConnectionConstraint).</summary>
	[Serializable]
	public partial class IfcRelConnectsWithEccentricity : IfcRelConnectsStructuralMember
	{
		internal IfcConnectionGeometry mConnectionConstraint = null;

		internal IfcRelConnectsWithEccentricity() : base() { }
		public IfcRelConnectsWithEccentricity(IfcStructuralMember member, IfcStructuralConnection connection, IfcConnectionGeometry constraint) : base(member, connection) { mConnectionConstraint = constraint; }
		internal IfcRelConnectsWithEccentricity(DatabaseIfc db, IfcRelConnectsWithEccentricity r, DuplicateOptions options) : base(db, r, options)
		{
			mConnectionConstraint = db.Factory.Duplicate(r.mConnectionConstraint, options);
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mConnectionConstraint); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mConnectionConstraint = ParserIfc.StripLink<IfcConnectionGeometry>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcConnectionGeometry: where two connected objects meet.</summary>
	[Serializable]
	public abstract partial class IfcConnectionGeometry : BaseClassIfc
	{
		protected IfcConnectionGeometry() : base() { }
		protected IfcConnectionGeometry(DatabaseIfc db) : base(db) { }
		protected IfcConnectionGeometry(DatabaseIfc db, IfcConnectionGeometry g, DuplicateOptions options) : base(db, g) { }
	}

	/// <summary>IfcConnectionPointGeometry: connected objects meeting at a point (or vertex) of each.</summary>
	[Serializable]
	public partial class IfcConnectionPointGeometry : IfcConnectionGeometry
	{
		internal BaseClassIfc mPointOnRelatingElement = null, mPointOnRelatedElement = null;

		internal IfcConnectionPointGeometry() : base() { }
		internal IfcConnectionPointGeometry(BaseClassIfc pointOnRelating) : base(pointOnRelating.ModelContext) { mPointOnRelatingElement = pointOnRelating; }
		internal IfcConnectionPointGeometry(DatabaseIfc db, IfcConnectionPointGeometry g, DuplicateOptions options) : base(db, g, options)
		{
			mPointOnRelatingElement = db.Factory.Duplicate(g.mPointOnRelatingElement, options);
			mPointOnRelatedElement = db.Factory.Duplicate(g.mPointOnRelatedElement, options);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mPointOnRelatingElement) + "," + ParserSTEP.ObjToLinkString(mPointOnRelatedElement);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mPointOnRelatingElement = ParserIfc.StripLink<BaseClassIfc>(str, ref pos, len, dictionary);
			mPointOnRelatedElement = ParserIfc.StripLink<BaseClassIfc>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcConnectionPointEccentricity: a connection point with the offset (x, y, z; NaN unset) between the connected objects.</summary>
	[Serializable]
	public partial class IfcConnectionPointEccentricity : IfcConnectionPointGeometry
	{
		internal double mEccentricityInX = double.NaN, mEccentricityInY = double.NaN, mEccentricityInZ = double.NaN;

		internal IfcConnectionPointEccentricity() : base() { }
		internal IfcConnectionPointEccentricity(BaseClassIfc pointOnRelating, Tuple<double, double, double> eccentricity) : base(pointOnRelating)
		{
			mEccentricityInX = eccentricity.Item1;
			mEccentricityInY = eccentricity.Item2;
			mEccentricityInZ = eccentricity.Item3;
		}
		internal IfcConnectionPointEccentricity(DatabaseIfc db, IfcConnectionPointEccentricity e, DuplicateOptions options) : base(db, e, options)
		{
			mEccentricityInX = e.mEccentricityInX;
			mEccentricityInY = e.mEccentricityInY;
			mEccentricityInZ = e.mEccentricityInZ;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.DoubleOptionalToString(mEccentricityInX) + "," + ParserSTEP.DoubleOptionalToString(mEccentricityInY) + "," + ParserSTEP.DoubleOptionalToString(mEccentricityInZ);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mEccentricityInX = ParserSTEP.StripDouble(str, ref pos, len);
			mEccentricityInY = ParserSTEP.StripDouble(str, ref pos, len);
			mEccentricityInZ = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>IfcRelConnectsStructuralElement: a physical element (RelatingElement) and the structural member representing it.</summary>
	[Serializable]
	public partial class IfcRelConnectsStructuralElement : IfcRelConnects
	{
		internal IfcElement mRelatingElement = null;
		internal IfcStructuralMember mRelatedStructuralMember = null;
		public IfcElement RelatingElement
		{
			get { return mRelatingElement; }
			set
			{
				mRelatingElement?.mHasStructuralMember.Remove(this);
				mRelatingElement = value;
				value?.mHasStructuralMember.Add(this);
			}
		}
		public IfcStructuralMember RelatedStructuralMember
		{
			get { return mRelatedStructuralMember; }
			set
			{
				mRelatedStructuralMember?.mReferencesElement.Remove(this);
				mRelatedStructuralMember = value;
				value?.mReferencesElement.Add(this);
			}
		}

		internal IfcRelConnectsStructuralElement() : base() { }
		internal IfcRelConnectsStructuralElement(IfcElement element, IfcStructuralMember member) : base(element.ModelContext)
		{
			RelatingElement = element;
			RelatedStructuralMember = member;
		}
		internal IfcRelConnectsStructuralElement(DatabaseIfc db, IfcRelConnectsStructuralElement r, DuplicateOptions options) : base(db, r, options)
		{
			DuplicateOptions related = new DuplicateOptions(options) { DuplicateDownstream = false };
			RelatingElement = db.Factory.Duplicate(r.mRelatingElement, related);
			RelatedStructuralMember = db.Factory.Duplicate(r.mRelatedStructuralMember, related);
		}
		protected override bool DisposeWorker(bool children)
		{
			RelatingElement = null;
			RelatedStructuralMember = null;
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mRelatingElement) + "," + ParserSTEP.ObjToLinkString(mRelatedStructuralMember);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			RelatingElement = ParserIfc.StripLink<IfcElement>(str, ref pos, len, dictionary);
			RelatedStructuralMember = ParserIfc.StripLink<IfcStructuralMember>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcRelConnectsStructuralActivity: an activity (load) acting on an item or element (RelatingElement).</summary>
	[Serializable]
	public partial class IfcRelConnectsStructuralActivity : IfcRelConnects
	{
		internal IfcStructuralActivityAssignmentSelect mRelatingElement = null;
		internal IfcStructuralActivity mRelatedStructuralActivity = null;
		public IfcStructuralActivityAssignmentSelect RelatingElement
		{
			get { return mRelatingElement; }
			set
			{
				(mRelatingElement as IfcStructuralItem)?.mAssignedStructuralActivity.Remove(this);
				mRelatingElement = value;
				(value as IfcStructuralItem)?.mAssignedStructuralActivity.Add(this);
			}
		}
		public IfcStructuralActivity RelatedStructuralActivity
		{
			get { return mRelatedStructuralActivity; }
			set
			{
				if (mRelatedStructuralActivity != null && mRelatedStructuralActivity.mAssignedToStructuralItem == this)
					mRelatedStructuralActivity.mAssignedToStructuralItem = null;
				mRelatedStructuralActivity = value;
				if (value != null)
					value.mAssignedToStructuralItem = this;
			}
		}

		internal IfcRelConnectsStructuralActivity() : base() { }
		internal IfcRelConnectsStructuralActivity(IfcStructuralActivityAssignmentSelect item, IfcStructuralActivity activity) : base(activity.ModelContext)
		{
			RelatingElement = item;
			RelatedStructuralActivity = activity;
		}
		internal IfcRelConnectsStructuralActivity(DatabaseIfc db, IfcRelConnectsStructuralActivity r, DuplicateOptions options) : base(db, r, options)
		{
			DuplicateOptions related = new DuplicateOptions(options) { DuplicateDownstream = false };
			RelatingElement = db.Factory.Duplicate(r.mRelatingElement, related);
			RelatedStructuralActivity = db.Factory.Duplicate(r.mRelatedStructuralActivity, related);
		}
		protected override bool DisposeWorker(bool children)
		{
			RelatingElement = null;
			RelatedStructuralActivity = null;
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mRelatingElement) + "," + ParserSTEP.ObjToLinkString(mRelatedStructuralActivity);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			RelatingElement = ParserIfc.StripLink<IfcStructuralActivityAssignmentSelect>(str, ref pos, len, dictionary);
			RelatedStructuralActivity = ParserIfc.StripLink<IfcStructuralActivity>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>
	/// A stiffness select (IfcTranslationalStiffnessSelect, IfcRotationalStiffnessSelect,
	/// IfcModulusOfSubgradeReactionSelect): rigid (true), free (false) or a stiffness. IFC4
	/// writes IFCBOOLEAN(.T.|.F.) or the typed measure; IFC2x3 has only the measure, where a
	/// rigid direction is written as -1 and a free one as 0.
	/// </summary>
	[Serializable]
	public abstract class IfcStiffness
	{
		internal bool mRigid = false;
		internal MeasureValue mStiffness = null;
		/// <summary>Rigid, else free or elastic (Stiffness).</summary>
		public bool Rigid { get { return mRigid; } }
		protected IfcStiffness(bool rigid) { mRigid = rigid; }
		protected IfcStiffness(MeasureValue stiffness) { mStiffness = stiffness; }
		internal string ToStep(ReleaseVersion release)
		{
			if (release < ReleaseVersion.IFC4)
				return ParserSTEP.DoubleToString(mStiffness != null ? mStiffness.Measure : mRigid ? -1 : 0);
			return mStiffness != null ? ParserIfc.ValueToString(mStiffness) : "IFCBOOLEAN(" + ParserSTEP.BoolToString(mRigid) + ")";
		}
		/// <summary>The cache key of a select: R (rigid), F (free), the stiffness, or - for null.</summary>
		internal static string Key(IfcStiffness stiffness)
		{
			return stiffness == null ? "-" : stiffness.mStiffness != null ? ParserSTEP.DoubleToString(stiffness.mStiffness.Measure) : stiffness.mRigid ? "R" : "F";
		}
		/// <summary>Reads a select field: null for $; a bare number (IFC2x3) is rigid when negative, free when 0.</summary>
		internal static T Parse<T>(string field, Func<bool, T> fromBool, Func<double, T> fromValue) where T : IfcStiffness
		{
			field = field.Trim();
			if (field == "$" || field.Length == 0)
				return null;
			if (field.StartsWith("IFCBOOLEAN", StringComparison.OrdinalIgnoreCase))
				return fromBool(field.ToUpperInvariant().Contains(".T."));
			IfcValue value = ParserIfc.ParseValue(field);
			double d = value is IfcMeasureValue measure ? measure.Measure : double.Parse(field, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture);
			if (value == null && d < 0)
				return fromBool(true);
			if (value == null && d == 0)
				return fromBool(false);
			return fromValue(d);
		}
	}
	/// <summary>IfcTranslationalStiffnessSelect: a direction rigid, free or of a linear stiffness.</summary>
	[Serializable]
	public class IfcTranslationalStiffnessSelect : IfcStiffness
	{
		public IfcLinearStiffnessMeasure Stiffness { get { return mStiffness as IfcLinearStiffnessMeasure; } }
		public IfcTranslationalStiffnessSelect(bool rigid) : base(rigid) { }
		public IfcTranslationalStiffnessSelect(double stiffness) : base(new IfcLinearStiffnessMeasure(stiffness)) { }
		internal static IfcTranslationalStiffnessSelect Parse(string field) { return Parse(field, x => new IfcTranslationalStiffnessSelect(x), x => new IfcTranslationalStiffnessSelect(x)); }
	}
	/// <summary>IfcRotationalStiffnessSelect: a rotation rigid, free or of a rotational stiffness.</summary>
	[Serializable]
	public class IfcRotationalStiffnessSelect : IfcStiffness
	{
		public IfcRotationalStiffnessMeasure Stiffness { get { return mStiffness as IfcRotationalStiffnessMeasure; } }
		public IfcRotationalStiffnessSelect(bool rigid) : base(rigid) { }
		public IfcRotationalStiffnessSelect(double stiffness) : base(new IfcRotationalStiffnessMeasure(stiffness)) { }
		internal static IfcRotationalStiffnessSelect Parse(string field) { return Parse(field, x => new IfcRotationalStiffnessSelect(x), x => new IfcRotationalStiffnessSelect(x)); }
	}
	/// <summary>IfcModulusOfSubgradeReactionSelect: a face support rigid, free or of a subgrade reaction modulus.</summary>
	[Serializable]
	public class IfcModulusOfSubgradeReactionSelect : IfcStiffness
	{
		public IfcModulusOfSubgradeReactionSelect(bool rigid) : base(rigid) { }
		public IfcModulusOfSubgradeReactionSelect(double stiffness) : base(new IfcModulusOfSubgradeReactionMeasure(stiffness)) { }
		internal static IfcModulusOfSubgradeReactionSelect Parse(string field) { return Parse(field, x => new IfcModulusOfSubgradeReactionSelect(x), x => new IfcModulusOfSubgradeReactionSelect(x)); }
	}

	/// <summary>IfcBoundaryCondition: how a connection is supported, with a Name.</summary>
	[Serializable]
	public abstract partial class IfcBoundaryCondition : BaseClassIfc
	{
		internal string mName = "";
		protected IfcBoundaryCondition() : base() { }
		protected IfcBoundaryCondition(DatabaseIfc db) : base(db) { }
		protected IfcBoundaryCondition(DatabaseIfc db, IfcBoundaryCondition c, DuplicateOptions options) : base(db, c) { mName = c.mName; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
		}
	}

	/// <summary>IfcBoundaryNodeCondition: a node's support along and about x, y and z (null: unset).</summary>
	[Serializable]
	public partial class IfcBoundaryNodeCondition : IfcBoundaryCondition
	{
		public IfcTranslationalStiffnessSelect TranslationalStiffnessX { get; set; }
		public IfcTranslationalStiffnessSelect TranslationalStiffnessY { get; set; }
		public IfcTranslationalStiffnessSelect TranslationalStiffnessZ { get; set; }
		public IfcRotationalStiffnessSelect RotationalStiffnessX { get; set; }
		public IfcRotationalStiffnessSelect RotationalStiffnessY { get; set; }
		public IfcRotationalStiffnessSelect RotationalStiffnessZ { get; set; }

		internal IfcBoundaryNodeCondition() : base() { }
		public IfcBoundaryNodeCondition(DatabaseIfc db) : base(db) { }
		internal IfcBoundaryNodeCondition(DatabaseIfc db, IfcBoundaryNodeCondition c, DuplicateOptions options) : base(db, c, options)
		{
			TranslationalStiffnessX = c.TranslationalStiffnessX;
			TranslationalStiffnessY = c.TranslationalStiffnessY;
			TranslationalStiffnessZ = c.TranslationalStiffnessZ;
			RotationalStiffnessX = c.RotationalStiffnessX;
			RotationalStiffnessY = c.RotationalStiffnessY;
			RotationalStiffnessZ = c.RotationalStiffnessZ;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + string.Join(",", new IfcStiffness[] { TranslationalStiffnessX, TranslationalStiffnessY, TranslationalStiffnessZ,
				RotationalStiffnessX, RotationalStiffnessY, RotationalStiffnessZ }.Select(x => x == null ? "$" : x.ToStep(release)));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			TranslationalStiffnessX = IfcTranslationalStiffnessSelect.Parse(ParserSTEP.StripField(str, ref pos, len));
			TranslationalStiffnessY = IfcTranslationalStiffnessSelect.Parse(ParserSTEP.StripField(str, ref pos, len));
			TranslationalStiffnessZ = IfcTranslationalStiffnessSelect.Parse(ParserSTEP.StripField(str, ref pos, len));
			RotationalStiffnessX = IfcRotationalStiffnessSelect.Parse(ParserSTEP.StripField(str, ref pos, len));
			RotationalStiffnessY = IfcRotationalStiffnessSelect.Parse(ParserSTEP.StripField(str, ref pos, len));
			RotationalStiffnessZ = IfcRotationalStiffnessSelect.Parse(ParserSTEP.StripField(str, ref pos, len));
		}
	}

	/// <summary>IfcBoundaryFaceCondition: a face's support per area along x, y and z (null: unset).</summary>
	[Serializable]
	public partial class IfcBoundaryFaceCondition : IfcBoundaryCondition
	{
		public IfcModulusOfSubgradeReactionSelect TranslationalStiffnessByAreaX { get; set; }
		public IfcModulusOfSubgradeReactionSelect TranslationalStiffnessByAreaY { get; set; }
		public IfcModulusOfSubgradeReactionSelect TranslationalStiffnessByAreaZ { get; set; }

		internal IfcBoundaryFaceCondition() : base() { }
		internal IfcBoundaryFaceCondition(DatabaseIfc db, IfcBoundaryFaceCondition c, DuplicateOptions options) : base(db, c, options)
		{
			TranslationalStiffnessByAreaX = c.TranslationalStiffnessByAreaX;
			TranslationalStiffnessByAreaY = c.TranslationalStiffnessByAreaY;
			TranslationalStiffnessByAreaZ = c.TranslationalStiffnessByAreaZ;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + string.Join(",", new IfcStiffness[] { TranslationalStiffnessByAreaX, TranslationalStiffnessByAreaY, TranslationalStiffnessByAreaZ }.Select(x => x == null ? "$" : x.ToStep(release)));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			TranslationalStiffnessByAreaX = IfcModulusOfSubgradeReactionSelect.Parse(ParserSTEP.StripField(str, ref pos, len));
			TranslationalStiffnessByAreaY = IfcModulusOfSubgradeReactionSelect.Parse(ParserSTEP.StripField(str, ref pos, len));
			TranslationalStiffnessByAreaZ = IfcModulusOfSubgradeReactionSelect.Parse(ParserSTEP.StripField(str, ref pos, len));
		}
	}

	/// <summary>IfcStructuralConnectionCondition: a further condition of a connection (slippage, failure …), with a Name.</summary>
	[Serializable]
	public abstract partial class IfcStructuralConnectionCondition : BaseClassIfc
	{
		internal string mName = "";
		protected IfcStructuralConnectionCondition() : base() { }
		protected IfcStructuralConnectionCondition(DatabaseIfc db, IfcStructuralConnectionCondition c, DuplicateOptions options) : base(db, c) { mName = c.mName; }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
		}
	}
}
