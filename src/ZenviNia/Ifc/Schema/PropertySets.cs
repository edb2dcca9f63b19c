/*
 * Defines the property types: simple single-value properties, extended properties of resources
 * such as materials, property sets, and IFC4 templates. Each class appends its own fields after
 * base.BuildStringSTEP and reads them in the same order in parse after base.parse. Extended
 * properties are keyed by name, so a later property with the same name replaces an earlier one.
 * Links read from a file wait in a pending list until the first access to Properties. Material
 * properties and set templates write an empty string for releases before IFC4.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	public enum IfcPropertySetTemplateTypeEnum { PSET_TYPEDRIVENONLY, PSET_TYPEDRIVENOVERRIDE, PSET_OCCURRENCEDRIVEN, PSET_PERFORMANCEDRIVEN, QTO_TYPEDRIVENONLY, QTO_TYPEDRIVENOVERRIDE, QTO_OCCURRENCEDRIVEN, NOTDEFINED }

	/// <summary>IfcPropertyAbstraction: a property, or a set of extended properties, of a resource.</summary>
	[Serializable]
	public abstract partial class IfcPropertyAbstraction : BaseClassIfc
	{
		protected IfcPropertyAbstraction() : base() { }
		protected IfcPropertyAbstraction(DatabaseIfc db) : base(db) { }
		protected IfcPropertyAbstraction(DatabaseIfc db, IfcPropertyAbstraction p, DuplicateOptions options) : base(db, p) { }
	}

	/// <summary>IfcProperty: a named property with a description; PartOfPset holds the property sets it is in.</summary>
	[Serializable]
	public abstract partial class IfcProperty : IfcPropertyAbstraction
	{
		internal string mName = "", mDescription = "";
		internal SET<IfcPropertySet> mPartOfPset = new SET<IfcPropertySet>();
		/// <summary>
		/// The setter turns null into "", so names assigned here can be used as dictionary keys by
		/// AddProperty.
		/// </summary>
		public string Name { get { return mName; } set { mName = value ?? ""; } }

		protected IfcProperty() : base() { }
		/// <summary>
		/// Goes through the Name setter, so a null name becomes "".
		/// </summary>
		protected IfcProperty(DatabaseIfc db, string name) : base(db) { Name = name; }
		/// <summary>
		/// Only the name and description are copied; PartOfPset of the copy is not taken from the
		/// source.
		/// </summary>
		protected IfcProperty(DatabaseIfc db, IfcProperty p, DuplicateOptions options) : base(db, p, options)
		{
			mName = p.mName;
			mDescription = p.mDescription;
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName) + "," + ParserIfc.TextToString(mDescription); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
			mDescription = ParserIfc.StripText(str, ref pos, len);
		}
	}

	/// <summary>IfcSimpleProperty: a property of a single value, a list, a range …</summary>
	[Serializable]
	public abstract partial class IfcSimpleProperty : IfcProperty
	{
		protected IfcSimpleProperty() : base() { }
		protected IfcSimpleProperty(DatabaseIfc db, string name) : base(db, name) { }
		protected IfcSimpleProperty(DatabaseIfc db, IfcSimpleProperty p, DuplicateOptions options) : base(db, p, options) { }
	}

	/// <summary>IfcPropertySingleValue: a property of one value (NominalValue), in a Unit (unset: the project's unit).</summary>
	[Serializable]
	public partial class IfcPropertySingleValue : IfcSimpleProperty
	{
		internal IfcValue mNominalValue = null;
		internal IfcUnit mUnit = null;
		public IfcValue NominalValue { get { return mNominalValue; } set { mNominalValue = value; } }

		internal IfcPropertySingleValue() : base() { }
		/// <summary>A property named name of the value.</summary>
		public IfcPropertySingleValue(DatabaseIfc db, string name, IfcValue value) : base(db, name) { mNominalValue = value; }
		internal IfcPropertySingleValue(DatabaseIfc db, IfcPropertySingleValue p, DuplicateOptions options) : base(db, p, options)
		{
			// The value is assigned as it is, while the unit is passed through the factory into
			// db.
			mNominalValue = p.mNominalValue;
			mUnit = db.Factory.Duplicate(p.mUnit, options);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserIfc.ValueToString(mNominalValue) + "," + ParserSTEP.ObjToLinkString(mUnit);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The field is first cut as raw text and only then handed to ParseValue.
			mNominalValue = ParserIfc.ParseValue(ParserSTEP.StripField(str, ref pos, len));
			mUnit = ParserIfc.StripLink<IfcUnit>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>
	/// IfcExtendedProperties (IFC4): named properties of a resource (a material, a profile …),
	/// held by name (Properties), with a Name and a Description.
	/// </summary>
	[Serializable]
	public abstract partial class IfcExtendedProperties : IfcPropertyAbstraction
	{
		internal string mName = "", mDescription = "";
		internal Dictionary<string, IfcProperty> mProperties = new Dictionary<string, IfcProperty>();
		/// <summary>Properties read from a file, keyed once they are read too (a file may hold them after this).</summary>
		List<IfcProperty> mPending = new List<IfcProperty>();
		public string Name { get { return mName; } set { mName = value ?? ""; } }
		/// <summary>The properties by name.</summary>
		public Dictionary<string, IfcProperty> Properties
		{
			get
			{
				// Pending links are keyed only on the first read after parse, when the linked
				// properties can be looked up with their names. For example, if a file lists #10
				// and #11, both named "Width", then #11 is kept.
				if (mPending.Count > 0)
				{
					List<IfcProperty> pending = mPending;
					// A fresh list is swapped in before the loop, so the next read finds it empty
					// and skips this step.
					mPending = new List<IfcProperty>();
					pending.ForEach(x => AddProperty(x));
				}
				return mProperties;
			}
		}

		protected IfcExtendedProperties() : base() { }
		protected IfcExtendedProperties(DatabaseIfc db) : base(db) { }
		protected IfcExtendedProperties(DatabaseIfc db, IfcExtendedProperties p, DuplicateOptions options) : base(db, p, options)
		{
			mName = p.mName;
			mDescription = p.mDescription;
			// Reading p.Properties flushes the source's pending list first, so properties still
			// pending in the source are copied as well.
			foreach (IfcProperty property in p.Properties.Values)
				AddProperty(db.Factory.Duplicate(property, options));
		}
		/// <summary>Adds (or replaces) the property of its name.</summary>
		public void AddProperty(IfcProperty property)
		{
			// A null property is ignored. A property whose name is already a key replaces the old
			// one: adding two properties named "Density" leaves only the second.
			if (property != null)
				mProperties[property.Name] = property;
		}
		protected override bool DisposeWorker(bool children)
		{
			if (children)
				foreach (IfcProperty property in Properties.Values.ToList())
					property.Dispose(true);
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Writing goes through Properties, so pending links are keyed and written; they come
			// out in the dictionary's value order.
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName) + "," + ParserIfc.TextToString(mDescription) + "," + ParserIfc.ListToString(Properties.Values);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
			mDescription = ParserIfc.StripText(str, ref pos, len);
			// The links are only collected here; they are keyed by name on the first read of
			// Properties.
			mPending.AddRange(ParserIfc.StripListLink<IfcProperty>(str, ref pos, len, dictionary));
		}
	}

	/// <summary>IfcMaterialProperties (IFC4): a named set of properties of a material. Left out of IFC2x3 files.</summary>
	[Serializable]
	public partial class IfcMaterialProperties : IfcExtendedProperties
	{
		internal IfcMaterialDefinition mMaterial = null;
		public IfcMaterialDefinition Material
		{
			get { return mMaterial; }
			set
			{
				// Keeps the material's HasProperties in step: this set is removed from the old
				// material and added to the new one, and null on either side is skipped.
				mMaterial?.mHasProperties.Remove(this);
				mMaterial = value;
				value?.mHasProperties.Add(this);
			}
		}

		internal IfcMaterialProperties() : base() { }
		/// <summary>The properties, named name, of the material.</summary>
		public IfcMaterialProperties(string name, IfcMaterialDefinition material, IEnumerable<IfcProperty> properties) : base(material.ModelContext)
		{
			Name = name;
			foreach (IfcProperty property in properties)
				AddProperty(property);
			Material = material;
		}
		internal IfcMaterialProperties(DatabaseIfc db, IfcMaterialProperties p, DuplicateOptions options) : base(db, p, options)
		{
			// The duplicated material is assigned through the setter, so the new material lists
			// this copy in its HasProperties.
			Material = db.Factory.Duplicate(p.mMaterial, options);
		}
		protected override bool DisposeWorker(bool children)
		{
			// Clearing Material before base disposal removes this set from the material's
			// HasProperties.
			Material = null;
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Before IFC4 the empty string leaves the entity out of the file.
			if (release < ReleaseVersion.IFC4)
				return "";
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mMaterial);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The link is assigned through the setter, so the parsed material also lists this set.
			Material = ParserIfc.StripLink<IfcMaterialDefinition>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcPropertySet: named properties (HasProperties) of the objects it is related to.</summary>
	[Serializable]
	public partial class IfcPropertySet : IfcPropertySetDefinition
	{
		internal SET<IfcProperty> mHasProperties = new SET<IfcProperty>();
		public SET<IfcProperty> HasProperties { get { return mHasProperties; } }

		internal IfcPropertySet() : base() { }
		/// <summary>A set named name of the properties (at least one).</summary>
		public IfcPropertySet(string name, List<IfcProperty> properties) : base(properties[0].ModelContext)
		{
			Name = name;
			mHasProperties.AddRange(properties);
		}
		internal IfcPropertySet(DatabaseIfc db, IfcPropertySet s, DuplicateOptions options) : base(db, s, options)
		{
			// Each property is duplicated into db, so the copy does not share properties with the
			// source set.
			mHasProperties.AddRange(s.mHasProperties.Select(x => db.Factory.Duplicate(x, options)));
		}
		protected override void initialize()
		{
			base.initialize();
			// Passes HasProperties, this set and each property's PartOfPset selector to
			// keepInverse, which pairs the list with its inverse.
			keepInverse(mHasProperties, this, (IfcProperty p) => p.mPartOfPset);
		}
		/// <summary>Relates the set to the object (in the set's first relationship, or a new one).</summary>
		public void RelateObjectDefinition(IfcObjectDefinition related)
		{
			// Only the first relationship in mDefinesOccurrence is reused; a new
			// IfcRelDefinesByProperties is made only when there is none.
			IfcRelDefinesByProperties rel = mDefinesOccurrence.FirstOrDefault();
			if (rel == null)
				new IfcRelDefinesByProperties(related, this);
			else
				rel.RelatedObjects.Add(related);
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mHasProperties); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mHasProperties.AddRange(ParserIfc.StripListLink<IfcProperty>(str, ref pos, len, dictionary));
		}
	}

	/// <summary>IfcPropertyTemplateDefinition (IFC4): a template of properties or of a property set.</summary>
	[Serializable]
	public abstract partial class IfcPropertyTemplateDefinition : IfcPropertyDefinition
	{
		protected IfcPropertyTemplateDefinition() : base() { }
		protected IfcPropertyTemplateDefinition(DatabaseIfc db, IfcPropertyTemplateDefinition t, DuplicateOptions options) : base(db, t, options) { }
	}

	/// <summary>IfcPropertyTemplate (IFC4): the template of one property.</summary>
	[Serializable]
	public abstract partial class IfcPropertyTemplate : IfcPropertyTemplateDefinition
	{
		protected IfcPropertyTemplate() : base() { }
		protected IfcPropertyTemplate(DatabaseIfc db, IfcPropertyTemplate t, DuplicateOptions options) : base(db, t, options) { }
	}

	/// <summary>
	/// IfcPropertySetTemplate (IFC4): the template of a property set: its kind (TemplateType),
	/// the entities it applies to and its property templates. Left out of IFC2x3 files.
	/// </summary>
	[Serializable]
	public partial class IfcPropertySetTemplate : IfcPropertyTemplateDefinition
	{
		/// <summary>
		/// Nullable, so an unset field ("$") is kept apart from NOTDEFINED and written back as "$".
		/// </summary>
		internal IfcPropertySetTemplateTypeEnum? mTemplateType = null;
		internal string mApplicableEntity = "";
		internal SET<IfcPropertyTemplate> mHasPropertyTemplates = new SET<IfcPropertyTemplate>();

		internal IfcPropertySetTemplate() : base() { }
		internal IfcPropertySetTemplate(DatabaseIfc db, IfcPropertySetTemplate t, DuplicateOptions options) : base(db, t, options)
		{
			mTemplateType = t.mTemplateType;
			mApplicableEntity = t.mApplicableEntity;
			mHasPropertyTemplates.AddRange(t.mHasPropertyTemplates.Select(x => db.Factory.Duplicate(x, options)));
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			if (release < ReleaseVersion.IFC4)
				return "";
			return base.BuildStringSTEP(release) + "," + (mTemplateType == null ? "$" : ParserIfc.EnumToString(mTemplateType.Value)) + "," + ParserIfc.TextToString(mApplicableEntity) + "," +
				ParserIfc.ListToString(mHasPropertyTemplates);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The STEP dots are stripped and the name is parsed ignoring case, so
			// ".QTO_TYPEDRIVENONLY." gives QTO_TYPEDRIVENONLY. "$" or an unknown name fails
			// TryParse and leaves null.
			string type = ParserSTEP.StripField(str, ref pos, len).Replace(".", "");
			mTemplateType = Enum.TryParse(type, true, out IfcPropertySetTemplateTypeEnum t) ? t : (IfcPropertySetTemplateTypeEnum?)null;
			mApplicableEntity = ParserIfc.StripText(str, ref pos, len);
			mHasPropertyTemplates.AddRange(ParserIfc.StripListLink<IfcPropertyTemplate>(str, ref pos, len, dictionary));
		}
	}
}
