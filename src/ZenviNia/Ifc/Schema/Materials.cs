/*
 * Models IFC materials: single materials, their layered and profiled compositions, the usages that
 * place these on elements, and the relationship that associates any of them with objects.
 * Back-references are kept by property setters that remove the entity from the old target's set
 * and add it to the new one's. IfcRelAssociatesMaterial fills mAssociatedTo, the IFC2x3 property
 * classes fill IfcMaterial.mProperties2x3, and IfcMaterialDefinitionRepresentation fills
 * mHasRepresentation. Each class writes and reads STEP text in one attribute order chosen by
 * release; profile entities return an empty string for IFC2x3, and the IFC2x3 property classes do
 * so for IFC4. SetMechanical stores mechanical values in the release's form, and MechanicalValue
 * and convert read back either form.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZenviNia.STEP;
using ZenviNia.Structure;

namespace ZenviNia.Ifc
{
	/// <summary>
	/// Written by name through ParserIfc.EnumToString; AXIS3 is the value a layer set usage starts
	/// with and the one parse falls back to.
	/// </summary>
	public enum IfcLayerSetDirectionEnum { AXIS1, AXIS2, AXIS3 }
	/// <summary>
	/// POSITIVE is the starting value and the parse fallback for a layer set usage.
	/// </summary>
	public enum IfcDirectionSenseEnum { POSITIVE, NEGATIVE }

	/// <summary>IfcMaterialSelect: a material, a composition of materials or the usage of one.</summary>
	public interface IfcMaterialSelect : IBaseClassIfc { }

	/// <summary>
	/// Helpers for the material select types; definitions and usages keep their associations in
	/// separate base classes, so the helpers test both.
	/// </summary>
	internal static class IfcMaterialSelectExtensions
	{
		/// <summary>The (first) material a material select is made of, null when there is none.</summary>
		internal static IfcMaterial PrimaryMaterial(IfcMaterialSelect select)
		{
			// Switches on the runtime type; a null select, or one of any other type, falls through
			// to null.
			switch (select)
			{
				case IfcMaterial material: return material;
				case IfcMaterialLayer layer: return layer.Material;
				// Example: layers with no material, brick and mortar give brick, the first
				// non-null material. A set with no layers, or with none that has a material, gives
				// null.
				case IfcMaterialLayerSet layerSet: return layerSet.MaterialLayers.Select(x => x.Material).FirstOrDefault(x => x != null);
				// A usage defers to its set; a usage with no set falls through to null on the
				// recursive call.
				case IfcMaterialLayerSetUsage layerUsage: return PrimaryMaterial(layerUsage.ForLayerSet);
				case IfcMaterialProfile profile: return profile.Material;
				case IfcMaterialProfileSet profileSet: return profileSet.MaterialProfiles.Select(x => x.Material).FirstOrDefault(x => x != null);
				case IfcMaterialProfileSetUsage profileUsage: return PrimaryMaterial(profileUsage.ForProfileSet);
			}
			return null;
		}
		/// <summary>The relationships associating the material select with objects.</summary>
		internal static SET<IfcRelAssociatesMaterial> AssociatedTo(IfcMaterialSelect select)
		{
			// The two casts pick whichever mAssociatedTo set the type has. Any other type, or
			// null, gives null, which callers guard with ?..
			return (select as IfcMaterialDefinition)?.mAssociatedTo ?? (select as IfcMaterialUsageDefinition)?.mAssociatedTo;
		}
	}

	/// <summary>IfcMaterialDefinition: a material or a composition of materials, with its property sets (HasProperties).</summary>
	[Serializable]
	public abstract partial class IfcMaterialDefinition : BaseClassIfc, IfcMaterialSelect
	{
		/// <summary>
		/// Filled through IfcRelAssociatesMaterial.RelatingMaterial.
		/// </summary>
		internal SET<IfcRelAssociatesMaterial> mAssociatedTo = new SET<IfcRelAssociatesMaterial>();
		/// <summary>
		/// Searched by SetMechanical (by set name) and by MechanicalValue (by property name).
		/// </summary>
		internal SET<IfcMaterialProperties> mHasProperties = new SET<IfcMaterialProperties>();

		protected IfcMaterialDefinition() : base() { }
		protected IfcMaterialDefinition(DatabaseIfc db) : base(db) { }
		/// <summary>
		/// Each property set of the source is duplicated through the factory, over a ToList
		/// snapshot.
		/// </summary>
		protected IfcMaterialDefinition(DatabaseIfc db, IfcMaterialDefinition m, DuplicateOptions options) : base(db, m)
		{
			foreach (IfcMaterialProperties properties in m.mHasProperties.ToList())
				db.Factory.Duplicate(properties, options);
		}
	}

	/// <summary>
	/// IfcMaterial: a material by Name, with (from IFC4) a Description and a Category. Its
	/// mechanical values are property sets (IFC4) or material properties (IFC2x3).
	/// </summary>
	[Serializable]
	public partial class IfcMaterial : IfcMaterialDefinition
	{
		/// <summary>
		/// Description and Category are written and read only for IFC4 and later; the IFC2x3 text
		/// holds just the name.
		/// </summary>
		internal string mName = "", mDescription = "", mCategory = "";
		internal SET<IfcMaterialDefinitionRepresentation> mHasRepresentation = new SET<IfcMaterialDefinitionRepresentation>();
		/// <summary>
		/// The IFC2x3 mechanical and general property entities of this material, kept in step by
		/// their Material setters.
		/// </summary>
		internal List<BaseClassIfc> mProperties2x3 = new List<BaseClassIfc>();
		/// <summary>The number given with the mechanical values (the StructMaterial's number).</summary>
		internal int mMechanicalId = 0;

		public string Name { get { return mName; } set { mName = value ?? ""; } }
		public string Description { get { return mDescription; } set { mDescription = value ?? ""; } }
		public string Category { get { return mCategory; } set { mCategory = value ?? ""; } }
		/// <summary>Its presentation (styles); kept by the representations.</summary>
		public SET<IfcMaterialDefinitionRepresentation> HasRepresentation { get { return mHasRepresentation; } }

		internal IfcMaterial() : base() { }
		/// <summary>
		/// The new material has no mechanical values until SetMechanical is called.
		/// </summary>
		public IfcMaterial(DatabaseIfc db, string name) : base(db) { Name = name; }
		internal IfcMaterial(DatabaseIfc db, IfcMaterial m, DuplicateOptions options) : base(db, m, options)
		{
			mName = m.mName;
			mDescription = m.mDescription;
			mCategory = m.mCategory;
			mMechanicalId = m.mMechanicalId;
			// Styling is copied only on request; IfcMaterialDefinitionRepresentation turns this
			// option off when it copies a material.
			if (options.DuplicatePresentationStyling)
				foreach (IfcMaterialDefinitionRepresentation representation in m.mHasRepresentation.ToList())
					db.Factory.Duplicate(representation, options);
			// Each IFC2x3 property entity is duplicated and added to the copy's list directly.
			foreach (BaseClassIfc properties in m.mProperties2x3)
				mProperties2x3.Add(db.Factory.Duplicate(properties, options));
		}
		/// <summary>
		/// Sets the mechanical values: Young's and shear moduli, Poisson's ratio, thermal
		/// expansion coefficient and mass density (id is the material's number). IFC4 and later
		/// hold them in the property sets Pset_MaterialMechanical and Pset_MaterialCommon, IFC2x3
		/// in mechanical and general material properties; genData collects the ids of what is
		/// made. Values set before are replaced.
		/// </summary>
		public void SetMechanical(int id, double youngs, double shear, double poisson, double expansion, double density, List<int> genData)
		{
			// The model's Release decides which form the values take below.
			DatabaseIfc db = ModelContext;
			mMechanicalId = id;
			// Only the two sets this method makes are removed, found by name over a snapshot; any
			// other property sets of the material stay.
			foreach (IfcMaterialProperties properties in mHasProperties.Where(x => x.Name == "Pset_MaterialMechanical" || x.Name == "Pset_MaterialCommon").ToList())
				properties.Dispose(true);
			foreach (BaseClassIfc properties in mProperties2x3)
				properties.Dispose(true);
			// Emptied after its entries are disposed, so none of the old IFC2x3 entities stays
			// listed.
			mProperties2x3.Clear();
			// Example: in an IFC2x3 model this branch makes two entities, adds their ids to
			// genData (which may be null) and returns before the IFC4 code.
			if (db.Release < ReleaseVersion.IFC4)
			{
				// Passing this sets Material, whose setter adds the entity to mProperties2x3,
				// where MechanicalValue finds it; dynamic viscosity stays NaN.
				IfcMechanicalMaterialProperties mechanical = new IfcMechanicalMaterialProperties(this) { mYoungModulus = youngs, mShearModulus = shear, mPoissonRatio = poisson, mThermalExpansionCoefficient = expansion };
				// Likewise registered with the material; molecular weight and porosity stay NaN.
				IfcGeneralMaterialProperties general = new IfcGeneralMaterialProperties(this) { mMassDensity = density };
				genData?.Add(mechanical.StepId);
				genData?.Add(general.StepId);
				return;
			}
			// The four mechanical values go into Pset_MaterialMechanical, while mass density goes
			// alone into Pset_MaterialCommon.
			List<IfcProperty> values = new List<IfcProperty>()
			{
				new IfcPropertySingleValue(db, "YoungModulus", new IfcModulusOfElasticityMeasure(youngs)),
				new IfcPropertySingleValue(db, "ShearModulus", new IfcModulusOfElasticityMeasure(shear)),
				new IfcPropertySingleValue(db, "PoissonRatio", new IfcPositiveRatioMeasure(poisson)),
				new IfcPropertySingleValue(db, "ThermalExpansionCoefficient", new IfcThermalExpansionCoefficientMeasure(expansion)),
			};
			IfcPropertySingleValue massDensity = new IfcPropertySingleValue(db, "MassDensity", new IfcMassDensityMeasure(density));
			// genData receives the property ids first and the two set ids after, in the order they
			// are made.
			genData?.AddRange(values.Select(x => x.StepId));
			genData?.Add(massDensity.StepId);
			// Each set is made for this material with its list of properties.
			IfcMaterialProperties mechanicalSet = new IfcMaterialProperties("Pset_MaterialMechanical", this, values);
			IfcMaterialProperties commonSet = new IfcMaterialProperties("Pset_MaterialCommon", this, new List<IfcProperty>() { massDensity });
			genData?.Add(mechanicalSet.StepId);
			genData?.Add(commonSet.StepId);
		}
		/// <summary>A mechanical value: the property of the name in the material's property sets, else of the IFC2x3 properties; NaN when absent.</summary>
		internal double MechanicalValue(string name)
		{
			// Searches every property set of the material, not only the two that SetMechanical
			// makes, and takes the first single value with the name and a measure value.
			IfcPropertySingleValue value = mHasProperties.SelectMany(x => x.Properties.Values).OfType<IfcPropertySingleValue>().FirstOrDefault(x => x.Name == name && x.NominalValue is IfcMeasureValue);
			// Example: after SetMechanical with a density of 7850 in an IFC4 model,
			// MechanicalValue("MassDensity") returns 7850 from Pset_MaterialCommon.
			if (value != null)
				return ((IfcMeasureValue)value.NominalValue).Measure;
			// Only the first entity of each kind in the IFC2x3 list is read.
			IfcMechanicalMaterialProperties mechanical = mProperties2x3.OfType<IfcMechanicalMaterialProperties>().FirstOrDefault();
			IfcGeneralMaterialProperties general = mProperties2x3.OfType<IfcGeneralMaterialProperties>().FirstOrDefault();
			// A missing entity gives NaN, and so does an unset field, since these fields start as
			// NaN.
			switch (name)
			{
				case "YoungModulus": return mechanical?.mYoungModulus ?? double.NaN;
				case "ShearModulus": return mechanical?.mShearModulus ?? double.NaN;
				case "PoissonRatio": return mechanical?.mPoissonRatio ?? double.NaN;
				case "ThermalExpansionCoefficient": return mechanical?.mThermalExpansionCoefficient ?? double.NaN;
				case "MassDensity": return general?.mMassDensity ?? double.NaN;
			}
			// Any other name gives NaN.
			return double.NaN;
		}
		/// <summary>The material as a structural material (its name, description and mechanical values; absent values are 0, Poisson's ratio 0.3).</summary>
		public StructMaterial convert()
		{
			// Local helper that replaces a NaN from MechanicalValue with the fallback. Example: a
			// material with only a density of 7850 converts to YoungsModulus 0, ShearModulus 0, ν
			// 0.3, α 0 and ρ 7850.
			double value(string name, double otherwise) { double v = MechanicalValue(name); return double.IsNaN(v) ? otherwise : v; }
			// The structural material's number is mMechanicalId, so a material converted before
			// any SetMechanical call gets number 0.
			return new StructMaterial(mMechanicalId, mName)
			{
				Description = mDescription,
				YoungsModulus = value("YoungModulus", 0),
				ShearModulus = value("ShearModulus", 0),
				ν = value("PoissonRatio", 0.3),
				α = value("ThermalExpansionCoefficient", 0),
				ρ = value("MassDensity", 0),
			};
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// IFC2x3 writes the name alone; IFC4 and later add Description and Category, matching
			// parse.
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName) + (release < ReleaseVersion.IFC4 ? "" : "," + ParserIfc.TextToString(mDescription) + "," + ParserIfc.TextToString(mCategory));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
			// IFC2x3 text ends after the name.
			if (release < ReleaseVersion.IFC4)
				return;
			mDescription = ParserIfc.StripText(str, ref pos, len);
			mCategory = ParserIfc.StripText(str, ref pos, len);
		}
	}

	/// <summary>IfcMechanicalMaterialProperties (IFC2x3): the mechanical values of a material (NaN unset).</summary>
	[Serializable]
	public partial class IfcMechanicalMaterialProperties : BaseClassIfc
	{
		/// <summary>
		/// Set through Material, which keeps the material's mProperties2x3 in step.
		/// </summary>
		internal IfcMaterial mMaterial = null;
		/// <summary>
		/// NaN marks an unset value.
		/// </summary>
		internal double mDynamicViscosity = double.NaN, mYoungModulus = double.NaN, mShearModulus = double.NaN, mPoissonRatio = double.NaN, mThermalExpansionCoefficient = double.NaN;
		internal IfcMechanicalMaterialProperties() : base() { }
		internal IfcMechanicalMaterialProperties(IfcMaterial material) : base(material.ModelContext) { Material = material; }
		internal IfcMechanicalMaterialProperties(DatabaseIfc db, IfcMechanicalMaterialProperties p, DuplicateOptions options) : base(db, p)
		{
			mMaterial = db.Factory.Duplicate(p.mMaterial, options);
			mDynamicViscosity = p.mDynamicViscosity; mYoungModulus = p.mYoungModulus; mShearModulus = p.mShearModulus;
			mPoissonRatio = p.mPoissonRatio; mThermalExpansionCoefficient = p.mThermalExpansionCoefficient;
		}
		internal IfcMaterial Material
		{
			get { return mMaterial; }
			// Removes this from the old material's list before adding it to the new one's, so
			// changing the material does not leave it listed under both; null detaches it.
			set { mMaterial?.mProperties2x3.Remove(this); mMaterial = value; value?.mProperties2x3.Add(this); }
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Gives an empty string for IFC4 and later, where these values live in property sets.
			if (release >= ReleaseVersion.IFC4)
				return "";
			// The five values follow the material link in the order parse reads them.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mMaterial) + "," + IfcStructuralLoadStatic.Components(mDynamicViscosity, mYoungModulus, mShearModulus, mPoissonRatio, mThermalExpansionCoefficient);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Assigning through the property adds the parsed entity to its material's list.
			Material = ParserIfc.StripLink<IfcMaterial>(str, ref pos, len, dictionary);
			mDynamicViscosity = ParserSTEP.StripDouble(str, ref pos, len);
			mYoungModulus = ParserSTEP.StripDouble(str, ref pos, len);
			mShearModulus = ParserSTEP.StripDouble(str, ref pos, len);
			mPoissonRatio = ParserSTEP.StripDouble(str, ref pos, len);
			mThermalExpansionCoefficient = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>IfcGeneralMaterialProperties (IFC2x3): molecular weight, porosity and mass density of a material (NaN unset).</summary>
	[Serializable]
	public partial class IfcGeneralMaterialProperties : BaseClassIfc
	{
		internal IfcMaterial mMaterial = null;
		/// <summary>
		/// NaN marks an unset value.
		/// </summary>
		internal double mMolecularWeight = double.NaN, mPorosity = double.NaN, mMassDensity = double.NaN;
		internal IfcGeneralMaterialProperties() : base() { }
		internal IfcGeneralMaterialProperties(IfcMaterial material) : base(material.ModelContext) { Material = material; }
		internal IfcGeneralMaterialProperties(DatabaseIfc db, IfcGeneralMaterialProperties p, DuplicateOptions options) : base(db, p)
		{
			mMaterial = db.Factory.Duplicate(p.mMaterial, options);
			mMolecularWeight = p.mMolecularWeight; mPorosity = p.mPorosity; mMassDensity = p.mMassDensity;
		}
		internal IfcMaterial Material
		{
			get { return mMaterial; }
			// The same two-sided bookkeeping as for the mechanical properties.
			set { mMaterial?.mProperties2x3.Remove(this); mMaterial = value; value?.mProperties2x3.Add(this); }
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Empty for IFC4 and later, as with the mechanical properties.
			if (release >= ReleaseVersion.IFC4)
				return "";
			// Molecular weight, porosity and mass density follow the material link in parse order.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mMaterial) + "," + IfcStructuralLoadStatic.Components(mMolecularWeight, mPorosity, mMassDensity);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			Material = ParserIfc.StripLink<IfcMaterial>(str, ref pos, len, dictionary);
			mMolecularWeight = ParserSTEP.StripDouble(str, ref pos, len);
			mPorosity = ParserSTEP.StripDouble(str, ref pos, len);
			mMassDensity = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>
	/// IfcMaterialLayer: a layer of a material (may be unset) and a thickness, maybe ventilated,
	/// with (from IFC4) a Name, Description, Category and Priority.
	/// </summary>
	[Serializable]
	public partial class IfcMaterialLayer : IfcMaterialDefinition
	{
		/// <summary>
		/// The layer's material; the setter keeps no back-reference on the material.
		/// </summary>
		internal IfcMaterial mMaterial = null;
		/// <summary>
		/// Summed by IfcMaterialLayerSet.TotalThickness.
		/// </summary>
		internal double mLayerThickness = 0;
		/// <summary>
		/// UNKNOWN is written as $.
		/// </summary>
		internal IfcLogicalEnum mIsVentilated = IfcLogicalEnum.UNKNOWN;
		/// <summary>
		/// Only Name has a null-safe setter; Description and Category come from copying or parsing,
		/// and all three are written and read only for IFC4 and later.
		/// </summary>
		internal string mName = "", mDescription = "", mCategory = "";
		/// <summary>
		/// int.MinValue marks an unset priority and is passed to IntOptionalToString when written.
		/// </summary>
		internal int mPriority = int.MinValue;

		public IfcMaterial Material { get { return mMaterial; } set { mMaterial = value; } }
		public double LayerThickness { get { return mLayerThickness; } set { mLayerThickness = value; } }
		public string Name { get { return mName; } set { mName = value ?? ""; } }

		internal IfcMaterialLayer() : base() { }
		/// <summary>A layer of the material, thickness thick, named name.</summary>
		public IfcMaterialLayer(IfcMaterial material, double thickness, string name) : base(material.ModelContext)
		{
			mMaterial = material;
			mLayerThickness = thickness;
			Name = name;
		}
		/// <summary>
		/// The copy duplicates its material into db and takes the other values unchanged.
		/// </summary>
		internal IfcMaterialLayer(DatabaseIfc db, IfcMaterialLayer l, DuplicateOptions options) : base(db, l, options)
		{
			mMaterial = db.Factory.Duplicate(l.mMaterial, options);
			mLayerThickness = l.mLayerThickness;
			mIsVentilated = l.mIsVentilated;
			mName = l.mName; mDescription = l.mDescription; mCategory = l.mCategory;
			mPriority = l.mPriority;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The material link, thickness and ventilation are written for every release.
			string s = base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mMaterial) + "," + ParserSTEP.DoubleToString(mLayerThickness) + "," +
				(mIsVentilated == IfcLogicalEnum.UNKNOWN ? "$" : ParserIfc.LogicalToString(mIsVentilated));
			// IFC2x3 text ends after IsVentilated.
			if (release < ReleaseVersion.IFC4)
				return s;
			return s + "," + ParserIfc.TextToString(mName) + "," + ParserIfc.TextToString(mDescription) + "," + ParserIfc.TextToString(mCategory) + "," + ParserSTEP.IntOptionalToString(mPriority);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mMaterial = ParserIfc.StripLink<IfcMaterial>(str, ref pos, len, dictionary);
			mLayerThickness = ParserSTEP.StripDouble(str, ref pos, len);
			// IsVentilated is read for every release; the four IFC4 attributes follow only for
			// IFC4 and later.
			mIsVentilated = ParserIfc.StripLogical(str, ref pos, len);
			if (release < ReleaseVersion.IFC4)
				return;
			mName = ParserIfc.StripText(str, ref pos, len);
			mDescription = ParserIfc.StripText(str, ref pos, len);
			mCategory = ParserIfc.StripText(str, ref pos, len);
			mPriority = ParserSTEP.StripInt(str, ref pos, len);
		}
	}

	/// <summary>IfcMaterialLayerSet: layers in order, with a name and (from IFC4) a description; TotalThickness adds them up.</summary>
	[Serializable]
	public partial class IfcMaterialLayerSet : IfcMaterialDefinition
	{
		internal LIST<IfcMaterialLayer> mMaterialLayers = new LIST<IfcMaterialLayer>();
		internal string mLayerSetName = "", mDescription = "";

		public LIST<IfcMaterialLayer> MaterialLayers { get { return mMaterialLayers; } }
		/// <summary>
		/// Example: layers of 0.1, 0.05 and 0.2 give 0.35; an empty set gives 0.
		/// </summary>
		public double TotalThickness { get { return mMaterialLayers.Sum(x => x.LayerThickness); } }

		internal IfcMaterialLayerSet() : base() { }
		internal IfcMaterialLayerSet(DatabaseIfc db, IfcMaterialLayerSet s, DuplicateOptions options) : base(db, s, options)
		{
			// Each layer is duplicated through the factory, keeping the order.
			mMaterialLayers.AddRange(s.mMaterialLayers.Select(x => db.Factory.Duplicate(x, options)));
			mLayerSetName = s.mLayerSetName;
			mDescription = s.mDescription;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The description is added only for IFC4 and later.
			return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mMaterialLayers) + "," + ParserIfc.TextToString(mLayerSetName) + (release < ReleaseVersion.IFC4 ? "" : "," + ParserIfc.TextToString(mDescription));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mMaterialLayers.AddRange(ParserIfc.StripListLink<IfcMaterialLayer>(str, ref pos, len, dictionary));
			mLayerSetName = ParserIfc.StripText(str, ref pos, len);
			// Layers are appended to the list; the description is read only for IFC4 and later.
			if (release >= ReleaseVersion.IFC4)
				mDescription = ParserIfc.StripText(str, ref pos, len);
		}
	}

	/// <summary>IfcMaterialUsageDefinition: how a material set is used by an element.</summary>
	[Serializable]
	public abstract partial class IfcMaterialUsageDefinition : BaseClassIfc, IfcMaterialSelect
	{
		/// <summary>
		/// Filled through IfcRelAssociatesMaterial.RelatingMaterial, like the set of the same name
		/// on IfcMaterialDefinition.
		/// </summary>
		internal SET<IfcRelAssociatesMaterial> mAssociatedTo = new SET<IfcRelAssociatesMaterial>();
		protected IfcMaterialUsageDefinition() : base() { }
		protected IfcMaterialUsageDefinition(DatabaseIfc db) : base(db) { }
		protected IfcMaterialUsageDefinition(DatabaseIfc db, IfcMaterialUsageDefinition u, DuplicateOptions options) : base(db, u) { }
	}

	/// <summary>
	/// IfcMaterialLayerSetUsage: a layer set laid along an axis of an element, in a sense, at an
	/// offset from its reference line (and, from IFC4, with a reference extent).
	/// </summary>
	[Serializable]
	public partial class IfcMaterialLayerSetUsage : IfcMaterialUsageDefinition
	{
		/// <summary>
		/// PrimaryMaterial follows this link to the set's first material.
		/// </summary>
		internal IfcMaterialLayerSet mForLayerSet = null;
		internal IfcLayerSetDirectionEnum mLayerSetDirection = IfcLayerSetDirectionEnum.AXIS3;
		internal IfcDirectionSenseEnum mDirectionSense = IfcDirectionSenseEnum.POSITIVE;
		/// <summary>
		/// NaN marks an unset reference extent, which is written only for IFC4 and later, through
		/// DoubleOptionalToString.
		/// </summary>
		internal double mOffsetFromReferenceLine = 0, mReferenceExtent = double.NaN;

		public IfcMaterialLayerSet ForLayerSet { get { return mForLayerSet; } set { mForLayerSet = value; } }

		internal IfcMaterialLayerSetUsage() : base() { }
		/// <summary>
		/// layerSet must not be null, since its model is used; the reference extent stays unset.
		/// </summary>
		public IfcMaterialLayerSetUsage(IfcMaterialLayerSet layerSet, IfcLayerSetDirectionEnum direction, IfcDirectionSenseEnum sense, double offset) : base(layerSet.ModelContext)
		{
			mForLayerSet = layerSet;
			mLayerSetDirection = direction;
			mDirectionSense = sense;
			mOffsetFromReferenceLine = offset;
		}
		internal IfcMaterialLayerSetUsage(DatabaseIfc db, IfcMaterialLayerSetUsage u, DuplicateOptions options) : base(db, u, options)
		{
			mForLayerSet = db.Factory.Duplicate(u.mForLayerSet, options);
			mLayerSetDirection = u.mLayerSetDirection;
			mDirectionSense = u.mDirectionSense;
			mOffsetFromReferenceLine = u.mOffsetFromReferenceLine;
			mReferenceExtent = u.mReferenceExtent;
		}
		/// <summary>Associates the usage with the element (replacing the element's other material associations).</summary>
		public void Associate(IfcBuiltElement element)
		{
			// Each material association of the element loses the element, over a snapshot of its
			// associations; the relationships themselves are not disposed here.
			foreach (IfcRelAssociatesMaterial rel in element.mHasAssociations.OfType<IfcRelAssociatesMaterial>().ToList())
				rel.RelatedObjects.Remove(element);
			// The element then joins this usage's first association, or a new one.
			IfcRelAssociatesMaterial.Associate(this, element);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// IFC2x3 text ends with the offset; IFC4 and later add the reference extent.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mForLayerSet) + "," + ParserIfc.EnumToString(mLayerSetDirection) + "," + ParserIfc.EnumToString(mDirectionSense) + "," +
				ParserSTEP.DoubleToString(mOffsetFromReferenceLine) + (release < ReleaseVersion.IFC4 ? "" : "," + ParserSTEP.DoubleOptionalToString(mReferenceExtent));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mForLayerSet = ParserIfc.StripLink<IfcMaterialLayerSet>(str, ref pos, len, dictionary);
			mLayerSetDirection = ParserIfc.StripEnum(str, ref pos, len, IfcLayerSetDirectionEnum.AXIS3);
			mDirectionSense = ParserIfc.StripEnum(str, ref pos, len, IfcDirectionSenseEnum.POSITIVE);
			mOffsetFromReferenceLine = ParserSTEP.StripDouble(str, ref pos, len);
			// The reference extent is read only for IFC4 and later, matching BuildStringSTEP.
			if (release >= ReleaseVersion.IFC4)
				mReferenceExtent = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>
	/// IfcMaterialProfile (IFC4): a profile of a material, with a name, description, priority
	/// and category. IFC2x3 has none: it is left out there (an association writes its material).
	/// </summary>
	[Serializable]
	public partial class IfcMaterialProfile : IfcMaterialDefinition
	{
		/// <summary>
		/// Only Name has a setter; Description and Category come from copying or parsing.
		/// </summary>
		internal string mName = "", mDescription = "", mCategory = "";
		internal IfcMaterial mMaterial = null;
		internal IfcProfileDef mProfile = null;
		/// <summary>
		/// int.MinValue marks an unset priority.
		/// </summary>
		internal int mPriority = int.MinValue;

		public string Name { get { return mName; } set { mName = value ?? ""; } }
		public IfcMaterial Material { get { return mMaterial; } set { mMaterial = value; } }
		public IfcProfileDef Profile { get { return mProfile; } set { mProfile = value; } }

		internal IfcMaterialProfile() : base() { }
		/// <summary>The profile, of the material (may be null), named name.</summary>
		public IfcMaterialProfile(string name, IfcMaterial material, IfcProfileDef profile) : base(profile.ModelContext)
		{
			// profile must not be null, since its model is used; material may be null.
			Name = name;
			mMaterial = material;
			mProfile = profile;
		}
		/// <summary>
		/// The material and the profile are both duplicated into db through the factory.
		/// </summary>
		internal IfcMaterialProfile(DatabaseIfc db, IfcMaterialProfile p, DuplicateOptions options) : base(db, p, options)
		{
			mName = p.mName; mDescription = p.mDescription; mCategory = p.mCategory;
			mMaterial = db.Factory.Duplicate(p.mMaterial, options);
			mProfile = db.Factory.Duplicate(p.mProfile, options);
			mPriority = p.mPriority;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Gives an empty string for IFC2x3; there, IfcRelAssociatesMaterial writes the
			// profile's material instead.
			if (release < ReleaseVersion.IFC4)
				return "";
			// Unlike a layer, name and description come first and category last; parse follows the
			// same order.
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName) + "," + ParserIfc.TextToString(mDescription) + "," + ParserSTEP.ObjToLinkString(mMaterial) + "," +
				ParserSTEP.ObjToLinkString(mProfile) + "," + ParserSTEP.IntOptionalToString(mPriority) + "," + ParserIfc.TextToString(mCategory);
		}
		/// <summary>
		/// Reads the IFC4 attributes with no release check.
		/// </summary>
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
			mDescription = ParserIfc.StripText(str, ref pos, len);
			mMaterial = ParserIfc.StripLink<IfcMaterial>(str, ref pos, len, dictionary);
			mProfile = ParserIfc.StripLink<IfcProfileDef>(str, ref pos, len, dictionary);
			mPriority = ParserSTEP.StripInt(str, ref pos, len);
			mCategory = ParserIfc.StripText(str, ref pos, len);
		}
	}

	/// <summary>IfcMaterialProfileSet (IFC4): material profiles in order, with a name, a description and a composite profile.</summary>
	[Serializable]
	public partial class IfcMaterialProfileSet : IfcMaterialDefinition
	{
		internal string mName = "", mDescription = "";
		/// <summary>
		/// Profiles in order; PrimaryMaterial takes the first one that has a material.
		/// </summary>
		internal LIST<IfcMaterialProfile> mMaterialProfiles = new LIST<IfcMaterialProfile>();
		internal IfcProfileDef mCompositeProfile = null;

		public string Name { get { return mName; } set { mName = value ?? ""; } }
		public LIST<IfcMaterialProfile> MaterialProfiles { get { return mMaterialProfiles; } }

		internal IfcMaterialProfileSet() : base() { }
		/// <summary>A set of one material profile, named name.</summary>
		public IfcMaterialProfileSet(string name, IfcMaterialProfile profile) : base(profile.ModelContext)
		{
			// The given profile becomes the set's only entry; more can be added through
			// MaterialProfiles.
			Name = name;
			mMaterialProfiles.Add(profile);
		}
		/// <summary>
		/// Profiles are copied in order, and the composite profile through the factory.
		/// </summary>
		internal IfcMaterialProfileSet(DatabaseIfc db, IfcMaterialProfileSet s, DuplicateOptions options) : base(db, s, options)
		{
			mName = s.mName;
			mDescription = s.mDescription;
			mMaterialProfiles.AddRange(s.mMaterialProfiles.Select(x => db.Factory.Duplicate(x, options)));
			mCompositeProfile = db.Factory.Duplicate(s.mCompositeProfile, options);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Empty for IFC2x3, like the profiles the set holds.
			if (release < ReleaseVersion.IFC4)
				return "";
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName) + "," + ParserIfc.TextToString(mDescription) + "," + ParserIfc.ListToString(mMaterialProfiles) + "," + ParserSTEP.ObjToLinkString(mCompositeProfile);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
			mDescription = ParserIfc.StripText(str, ref pos, len);
			mMaterialProfiles.AddRange(ParserIfc.StripListLink<IfcMaterialProfile>(str, ref pos, len, dictionary));
			mCompositeProfile = ParserIfc.StripLink<IfcProfileDef>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>
	/// IfcMaterialProfileSetUsage (IFC4): a profile set used by a member, placed by a cardinal
	/// point (written as its number), with a reference extent. IFC2x3 has none.
	/// </summary>
	[Serializable]
	public partial class IfcMaterialProfileSetUsage : IfcMaterialUsageDefinition
	{
		internal IfcMaterialProfileSet mForProfileSet = null;
		/// <summary>
		/// DEFAULT stands for no cardinal point given.
		/// </summary>
		internal IfcCardinalPointReference mCardinalPoint = IfcCardinalPointReference.DEFAULT;
		/// <summary>
		/// NaN when unset.
		/// </summary>
		internal double mReferenceExtent = double.NaN;

		public IfcMaterialProfileSet ForProfileSet { get { return mForProfileSet; } set { mForProfileSet = value; } }
		public IfcCardinalPointReference CardinalPoint { get { return mCardinalPoint; } set { mCardinalPoint = value; } }

		internal IfcMaterialProfileSetUsage() : base() { }
		/// <summary>
		/// profileSet must not be null; the cardinal point stays DEFAULT and the reference extent
		/// unset.
		/// </summary>
		public IfcMaterialProfileSetUsage(IfcMaterialProfileSet profileSet) : base(profileSet.ModelContext) { mForProfileSet = profileSet; }
		internal IfcMaterialProfileSetUsage(DatabaseIfc db, IfcMaterialProfileSetUsage u, DuplicateOptions options) : base(db, u, options)
		{
			mForProfileSet = db.Factory.Duplicate(u.mForProfileSet, options);
			mCardinalPoint = u.mCardinalPoint;
			mReferenceExtent = u.mReferenceExtent;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			if (release < ReleaseVersion.IFC4)
				return "";
			// DEFAULT is written as $, and any other cardinal point as its integer value.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mForProfileSet) + "," + (mCardinalPoint == IfcCardinalPointReference.DEFAULT ? "$" : ParserSTEP.IntToString((int)mCardinalPoint)) + "," +
				ParserSTEP.DoubleOptionalToString(mReferenceExtent);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mForProfileSet = ParserIfc.StripLink<IfcMaterialProfileSet>(str, ref pos, len, dictionary);
			int cardinal = ParserSTEP.StripInt(str, ref pos, len);
			// The unset value int.MinValue maps back to DEFAULT; any other integer is cast to the
			// enum.
			mCardinalPoint = cardinal == int.MinValue ? IfcCardinalPointReference.DEFAULT : (IfcCardinalPointReference)cardinal;
			mReferenceExtent = ParserSTEP.StripDouble(str, ref pos, len);
		}
	}

	/// <summary>
	/// IfcRelAssociatesMaterial: a material (RelatingMaterial) associated with objects. IFC2x3
	/// knows no material profiles: there the material of a profile (set, usage) is written.
	/// </summary>
	[Serializable]
	public partial class IfcRelAssociatesMaterial : IfcRelAssociates
	{
		/// <summary>
		/// Set through RelatingMaterial, so the material's association set lists this relationship.
		/// </summary>
		internal IfcMaterialSelect mRelatingMaterial = null;
		public IfcMaterialSelect RelatingMaterial
		{
			get { return mRelatingMaterial; }
			set
			{
				// The relationship leaves the old material's association set before joining the
				// new one's. A null on either side is skipped, because AssociatedTo gives null for
				// it.
				IfcMaterialSelectExtensions.AssociatedTo(mRelatingMaterial)?.Remove(this);
				mRelatingMaterial = value;
				IfcMaterialSelectExtensions.AssociatedTo(value)?.Add(this);
			}
		}

		internal IfcRelAssociatesMaterial() : base() { }
		/// <summary>
		/// material must not be null, since its model is used; a null related object leaves the
		/// relationship with no related objects.
		/// </summary>
		public IfcRelAssociatesMaterial(IfcMaterialSelect material, IfcDefinitionSelect related) : base(material.ModelContext)
		{
			RelatingMaterial = material;
			if (related != null)
				mRelatedObjects.Add(related);
		}
		internal IfcRelAssociatesMaterial(DatabaseIfc db, IfcRelAssociatesMaterial r, DuplicateOptions options) : base(db, r, options)
		{
			// The duplicated material is assigned through the property, so the copied material
			// lists the new relationship.
			RelatingMaterial = db.Factory.Duplicate(r.mRelatingMaterial, options);
		}
		/// <summary>Associates the material with the object: in the material's first association, or a new one.</summary>
		internal static IfcRelAssociatesMaterial Associate(IfcMaterialSelect material, IfcDefinitionSelect related)
		{
			// Example: a material already in two associations gets the object added to the first
			// one; a material with none gets a new relationship.
			IfcRelAssociatesMaterial rel = IfcMaterialSelectExtensions.AssociatedTo(material)?.FirstOrDefault();
			if (rel == null)
				return new IfcRelAssociatesMaterial(material, related);
			rel.RelatedObjects.Add(related);
			return rel;
		}
		protected override bool DisposeWorker(bool children)
		{
			// Clearing RelatingMaterial first takes this relationship out of the material's
			// association set.
			RelatingMaterial = null;
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			IfcMaterialSelect material = mRelatingMaterial;
			// IFC2x3 has no profile entities, so a profile, profile set or profile set usage is
			// replaced by its first material.
			if (release < ReleaseVersion.IFC4 && (material is IfcMaterialProfile || material is IfcMaterialProfileSet || material is IfcMaterialProfileSetUsage))
				material = IfcMaterialSelectExtensions.PrimaryMaterial(material);
			// Example: in IFC2x3, a profile set whose profiles have no material leaves nothing to
			// write and gives an empty string, as does an association with no material.
			if (material == null)
				return "";
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(material);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Assigning through RelatingMaterial registers the relationship with the parsed
			// material.
			RelatingMaterial = ParserIfc.StripLink<IfcMaterialSelect>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcMaterialDefinitionRepresentation: the presentation (styled representations) of a material (RepresentedMaterial).</summary>
	[Serializable]
	public partial class IfcMaterialDefinitionRepresentation : IfcProductRepresentation
	{
		/// <summary>
		/// Set through RepresentedMaterial, so the material's HasRepresentation stays in step.
		/// </summary>
		internal IfcMaterial mRepresentedMaterial = null;
		public IfcMaterial RepresentedMaterial
		{
			get { return mRepresentedMaterial; }
			set
			{
				// Leaves the old material's set before joining the new one's; a null on either
				// side is skipped.
				mRepresentedMaterial?.mHasRepresentation.Remove(this);
				mRepresentedMaterial = value;
				value?.mHasRepresentation.Add(this);
			}
		}

		internal IfcMaterialDefinitionRepresentation() : base() { }
		/// <summary>
		/// material must not be null, since its model is used; the styled representation is added
		/// before the material is set.
		/// </summary>
		public IfcMaterialDefinitionRepresentation(IfcStyledRepresentation representation, IfcMaterial material) : base(material.ModelContext)
		{
			mRepresentations.Add(representation);
			RepresentedMaterial = material;
		}
		internal IfcMaterialDefinitionRepresentation(DatabaseIfc db, IfcMaterialDefinitionRepresentation r, DuplicateOptions options) : base(db, r, options)
		{
			// The material is copied with DuplicatePresentationStyling off, so that copy does not
			// duplicate the material's representations again, this one among them.
			RepresentedMaterial = db.Factory.Duplicate(r.mRepresentedMaterial, new DuplicateOptions(options) { DuplicatePresentationStyling = false });
		}
		/// <summary>
		/// The material link follows the base representation attributes; parse reads it in the same
		/// place.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mRepresentedMaterial); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			RepresentedMaterial = ParserIfc.StripLink<IfcMaterial>(str, ref pos, len, dictionary);
		}
	}
}
