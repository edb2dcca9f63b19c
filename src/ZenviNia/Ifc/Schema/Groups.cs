/*
 * Groups, systems and the relationship entities that link IFC definitions, together with the
 * back-reference sets each relationship keeps on the objects it links. A relationship sets its
 * single relating end through a property setter that leaves the old target's set and joins the new
 * one. During initialize it registers its related-object set with keepInverse, and DisposeWorker
 * detaches both ends before the base dispose runs. STEP output appends each relationship's
 * attributes after the base ones, and parse reads them back in the same order through the same
 * setters. Duplicating constructors copy linked entities through db.Factory.Duplicate, adjusting
 * DuplicateOptions to limit how far copying spreads.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>
	/// Values for IfcRelAssigns' optional RelatedObjectsType.
	/// </summary>
	public enum IfcObjectTypeEnum { PRODUCT, PROCESS, CONTROL, RESOURCE, ACTOR, GROUP, PROJECT, NOTDEFINED }

	public abstract partial class BaseClassIfc
	{
		/// <summary>
		/// The predefined type as a release can hold it: a value (or an enumeration) that came
		/// after the release (VersionAdded) becomes NOTDEFINED.
		/// </summary>
		internal T validPredefinedType<T>(T value, ReleaseVersion release) where T : struct, Enum
		{
			// The VersionAdded attribute of the value's own enum member is used first; if the
			// member has none, or the value names no single member, the attribute on the enum type
			// applies.
			VersionAddedAttribute added = typeof(T).GetField(value.ToString())?.GetCustomAttribute<VersionAddedAttribute>() ?? typeof(T).GetCustomAttribute<VersionAddedAttribute>();
			// When the enum has no NOTDEFINED member, TryParse fails and the value is returned
			// unchanged even if the release predates it; for example a member added in IFC4 passed
			// with IFC2x3 becomes NOTDEFINED.
			if (added != null && added.Release > release && Enum.TryParse("NOTDEFINED", out T notDefined))
				return notDefined;
			return value;
		}
	}

	/// <summary>Reads JSON values for the entities' JSON readers.</summary>
	public static class JsonExtensionsIfc
	{
		/// <summary>The token's value as T (default for null).</summary>
		public static T GetValue<T>(this JToken token) { return token == null ? default(T) : token.Value<T>(); }
	}

	public abstract partial class IfcObjectDefinition
	{
		/// <summary>
		/// Inverse sets: filled by the keepInverse registrations of IfcRelAssociates and
		/// IfcRelAssigns on their RelatedObjects.
		/// </summary>
		internal SET<IfcRelAssociates> mHasAssociations = new SET<IfcRelAssociates>();
		internal SET<IfcRelAssigns> mHasAssignments = new SET<IfcRelAssigns>();
	}

	public abstract partial class IfcSpatialElement
	{
		/// <summary>
		/// Filled by IfcRelServicesBuildings' keepInverse registration; FindStructAnalysisModel
		/// reads it.
		/// </summary>
		internal SET<IfcRelServicesBuildings> mServicedBySystems = new SET<IfcRelServicesBuildings>();

		/// <summary>
		/// The structural analysis model that serves this spatial element, null when there is
		/// none; decomposed also searches the spatial elements it is made of.
		/// </summary>
		public IfcStructuralAnalysisModel FindStructAnalysisModel(bool decomposed)
		{
			// Takes the first structural analysis model among the systems serving this element, in
			// set order, if several do.
			IfcStructuralAnalysisModel model = mServicedBySystems.Select(x => x.RelatingSystem).OfType<IfcStructuralAnalysisModel>().FirstOrDefault();
			// A direct match wins over any found in parts; without decomposed, no direct match
			// gives null.
			if (model != null || !decomposed)
				return model;
			// Depth-first through the parts of every decomposing relationship: for a site split
			// into a building and the building into a storey served by a model, the model is found
			// two recursive calls down, and the first part that yields one ends the search.
			foreach (IfcSpatialElement part in mIsDecomposedBy.SelectMany(x => x.RelatedObjects).OfType<IfcSpatialElement>())
			{
				model = part.FindStructAnalysisModel(true);
				if (model != null)
					return model;
			}
			return null;
		}
	}

	/// <summary>IfcGroup: objects gathered for a purpose (a system, a load group …); IsGroupedBy assigns them.</summary>
	[Serializable]
	public partial class IfcGroup : IfcObject
	{
		/// <summary>
		/// Kept by IfcRelAssignsToGroup.RelatingGroup, whose setter adds and removes the
		/// relationship here.
		/// </summary>
		internal SET<IfcRelAssignsToGroup> mIsGroupedBy = new SET<IfcRelAssignsToGroup>();
		/// <summary>The relationships that assign objects to this group; kept by the relationships.</summary>
		public SET<IfcRelAssignsToGroup> IsGroupedBy { get { return mIsGroupedBy; } }

		internal IfcGroup() : base() { }
		protected IfcGroup(DatabaseIfc db) : base(db) { }
		/// <summary>DuplicateDownstream also copies the assignment of the grouped objects.</summary>
		internal IfcGroup(DatabaseIfc db, IfcGroup g, DuplicateOptions options) : base(db, g, options)
		{
			// Loops over a copied list, so making duplicates does not change the sequence being
			// walked.
			if (options.DuplicateDownstream)
				foreach (IfcRelAssignsToGroup rel in g.mIsGroupedBy.ToList())
					db.Factory.Duplicate(rel, options);
		}
		/// <summary>Assigns the object to this group (in the group's first assignment, made when there is none).</summary>
		internal void AddRelated(IfcObjectDefinition related)
		{
			// With no assignment a new relationship is created; otherwise the object joins only
			// the first one and any later assignments are left alone.
			if (mIsGroupedBy.Count == 0)
				new IfcRelAssignsToGroup(this, related);
			else
				mIsGroupedBy[0].RelatedObjects.Add(related);
		}
	}

	/// <summary>IfcSystem: a group of objects that serve a purpose together, serving buildings (ServicesBuildings).</summary>
	[Serializable]
	public partial class IfcSystem : IfcGroup
	{
		internal const string JSON_PREDEFINEDTYPE = "PredefinedType";
		internal SET<IfcRelServicesBuildings> mServicesBuildings = new SET<IfcRelServicesBuildings>();

		internal IfcSystem() : base() { }
		/// <summary>A system named name that serves the facility.</summary>
		public IfcSystem(IfcSpatialElement facility, string name) : base(facility.ModelContext)
		{
			Name = name;
			// The relationship's RelatingSystem setter records it in this system's
			// mServicesBuildings.
			new IfcRelServicesBuildings(this, facility);
		}
		/// <summary>A copy also serves the copies of the facilities the system serves.</summary>
		internal IfcSystem(DatabaseIfc db, IfcSystem s, DuplicateOptions options) : base(db, s, options)
		{
			// Runs whatever the options say; each relationship duplicates its system and buildings
			// itself, with DuplicateDownstream off.
			foreach (IfcRelServicesBuildings rel in s.mServicesBuildings.ToList())
				db.Factory.Duplicate(rel, options);
		}
	}

	/// <summary>IfcRelServicesBuildings: the spatial elements (RelatedBuildings) a system (RelatingSystem) serves.</summary>
	[Serializable]
	public partial class IfcRelServicesBuildings : IfcRelConnects
	{
		internal IfcSystem mRelatingSystem = null;
		internal SET<IfcSpatialElement> mRelatedBuildings = new SET<IfcSpatialElement>();

		public IfcSystem RelatingSystem
		{
			get { return mRelatingSystem; }
			set
			{
				// Leaves the old system's set before joining the new one; null detaches, and
				// setting the same system removes and then re-adds the relationship.
				mRelatingSystem?.mServicesBuildings.Remove(this);
				mRelatingSystem = value;
				value?.mServicesBuildings.Add(this);
			}
		}

		internal IfcRelServicesBuildings() : base() { }
		internal IfcRelServicesBuildings(IfcSystem system, IfcSpatialElement building) : base(system.ModelContext)
		{
			RelatingSystem = system;
			mRelatedBuildings.Add(building);
		}
		internal IfcRelServicesBuildings(DatabaseIfc db, IfcRelServicesBuildings r, DuplicateOptions options) : base(db, r, options)
		{
			// Both ends are copied with DuplicateDownstream off, which keeps an IfcGroup end from
			// duplicating its group assignments again.
			DuplicateOptions host = new DuplicateOptions(options) { DuplicateDownstream = false };
			RelatingSystem = db.Factory.Duplicate(r.mRelatingSystem, host);
			mRelatedBuildings.AddRange(r.mRelatedBuildings.ToList().Select(x => db.Factory.Duplicate(x, host)));
		}
		protected override void initialize()
		{
			base.initialize();
			// Keeps each building's mServicedBySystems in step with mRelatedBuildings, which
			// FindStructAnalysisModel relies on.
			keepInverse(mRelatedBuildings, this, (IfcSpatialElement s) => s.mServicedBySystems);
		}
		protected override bool DisposeWorker(bool children)
		{
			// Detaching the system and clearing the buildings before the base dispose takes this
			// relationship out of the sets on both ends.
			RelatingSystem = null;
			mRelatedBuildings.Clear();
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// STEP order: base attributes, then the system link, then the building list; parse
			// reads them in that order.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mRelatingSystem) + "," + ParserIfc.ListToString(mRelatedBuildings);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The setter is used here, not the field, so the parsed system's mServicesBuildings
			// gains this relationship.
			RelatingSystem = ParserIfc.StripLink<IfcSystem>(str, ref pos, len, dictionary);
			mRelatedBuildings.AddRange(ParserIfc.StripListLink<IfcSpatialElement>(str, ref pos, len, dictionary));
		}
	}

	/// <summary>IfcRelAssigns: objects (RelatedObjects) assigned to another object, of a kind (RelatedObjectsType).</summary>
	[Serializable]
	public abstract partial class IfcRelAssigns : IfcRelationship
	{
		internal SET<IfcObjectDefinition> mRelatedObjects = new SET<IfcObjectDefinition>();
		/// <summary>
		/// Null when unset; written as "$".
		/// </summary>
		internal IfcObjectTypeEnum? mRelatedObjectsType = null;

		public SET<IfcObjectDefinition> RelatedObjects { get { return mRelatedObjects; } }

		protected IfcRelAssigns() : base() { }
		protected IfcRelAssigns(DatabaseIfc db) : base(db) { }
		protected IfcRelAssigns(DatabaseIfc db, IfcRelAssigns r, DuplicateOptions options) : base(db, r, options)
		{
			// Related objects are duplicated with DuplicateHost off, and any that come back null
			// are dropped from the copy.
			DuplicateOptions related = new DuplicateOptions(options) { DuplicateHost = false };
			mRelatedObjects.AddRange(r.mRelatedObjects.ToList().Select(x => db.Factory.Duplicate(x, related)).Where(x => x != null));
			mRelatedObjectsType = r.mRelatedObjectsType;
		}
		protected override void initialize()
		{
			base.initialize();
			keepInverse(mRelatedObjects, this, (IfcObjectDefinition o) => o.mHasAssignments);
		}
		protected override bool DisposeWorker(bool children)
		{
			mRelatedObjects.Clear();
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// An unset type is written as "$", otherwise as the enum value.
			return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mRelatedObjects) + "," + (mRelatedObjectsType == null ? "$" : ParserIfc.EnumToString(mRelatedObjectsType.Value));
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRelatedObjects.AddRange(ParserIfc.StripListLink<IfcObjectDefinition>(str, ref pos, len, dictionary));
			string type = ParserSTEP.StripField(str, ref pos, len);
			// Dots are stripped and case ignored, so ".PRODUCT." parses to PRODUCT, while "$" or
			// an unknown word fails and leaves null.
			mRelatedObjectsType = Enum.TryParse(type.Replace(".", ""), true, out IfcObjectTypeEnum t) ? t : (IfcObjectTypeEnum?)null;
		}
	}

	/// <summary>IfcRelAssignsToGroup: objects assigned to a group (RelatingGroup); the group's IsGroupedBy follows it.</summary>
	[Serializable]
	public partial class IfcRelAssignsToGroup : IfcRelAssigns
	{
		internal IfcGroup mRelatingGroup = null;
		public IfcGroup RelatingGroup
		{
			get { return mRelatingGroup; }
			set
			{
				// Same pattern as RelatingSystem: leave the old group's IsGroupedBy, then join the
				// new one; null detaches.
				mRelatingGroup?.mIsGroupedBy.Remove(this);
				mRelatingGroup = value;
				value?.mIsGroupedBy.Add(this);
			}
		}

		internal IfcRelAssignsToGroup() : base() { }
		internal IfcRelAssignsToGroup(IfcGroup group, IfcObjectDefinition related) : base(group.ModelContext)
		{
			RelatingGroup = group;
			// A null object gives an assignment with no related objects.
			if (related != null)
				mRelatedObjects.Add(related);
		}
		internal IfcRelAssignsToGroup(DatabaseIfc db, IfcRelAssignsToGroup r, DuplicateOptions options) : base(db, r, options)
		{
			// The group is copied with DuplicateDownstream off, so IfcGroup's constructor does not
			// copy its assignments again.
			RelatingGroup = db.Factory.Duplicate(r.mRelatingGroup, new DuplicateOptions(options) { DuplicateDownstream = false });
		}
		protected override bool DisposeWorker(bool children)
		{
			RelatingGroup = null;
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mRelatingGroup); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			RelatingGroup = ParserIfc.StripLink<IfcGroup>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcRelAssociates: external information (material, profile properties …) associated with definitions (RelatedObjects).</summary>
	[Serializable]
	public abstract partial class IfcRelAssociates : IfcRelationship
	{
		internal SET<IfcDefinitionSelect> mRelatedObjects = new SET<IfcDefinitionSelect>();
		public SET<IfcDefinitionSelect> RelatedObjects { get { return mRelatedObjects; } }

		protected IfcRelAssociates() : base() { }
		protected IfcRelAssociates(DatabaseIfc db) : base(db) { }
		protected IfcRelAssociates(DatabaseIfc db, IfcRelAssociates r, DuplicateOptions options) : base(db, r, options)
		{
			// Only with DuplicateDownstream are the related objects copied, each without
			// downstream and with nulls dropped; otherwise the copy has none.
			if (options.DuplicateDownstream)
				mRelatedObjects.AddRange(r.mRelatedObjects.ToList().Select(x => db.Factory.Duplicate(x, new DuplicateOptions(options) { DuplicateDownstream = false })).Where(x => x != null));
		}
		protected override void initialize()
		{
			base.initialize();
			// Registers mHasAssociations on the related objects as the inverse set.
			keepInverse(mRelatedObjects, this, (IfcObjectDefinition o) => o.mHasAssociations);
		}
		protected override bool DisposeWorker(bool children)
		{
			mRelatedObjects.Clear();
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mRelatedObjects); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRelatedObjects.AddRange(ParserIfc.StripListLink<IfcDefinitionSelect>(str, ref pos, len, dictionary));
		}
	}

	/// <summary>
	/// IfcRelAssociatesProfileProperties (IFC2x3): profile properties associated with objects,
	/// at a section location and with an orientation. Later releases associate profiles through
	/// material profiles; there it is not written.
	/// </summary>
	[Serializable]
	public partial class IfcRelAssociatesProfileProperties : IfcRelAssociates
	{
		internal IfcProfileProperties mRelatingProfileProperties = null;
		internal BaseClassIfc mProfileSectionLocation = null;
		/// <summary>
		/// Raw STEP field text; "$" is the unset field and is written back verbatim.
		/// </summary>
		internal string mProfileOrientation = "$";

		public IfcProfileProperties RelatingProfileProperties { get { return mRelatingProfileProperties; } set { mRelatingProfileProperties = value; } }

		internal IfcRelAssociatesProfileProperties() : base() { }
		internal IfcRelAssociatesProfileProperties(IfcProfileProperties properties) : base(properties.ModelContext) { mRelatingProfileProperties = properties; }
		internal IfcRelAssociatesProfileProperties(DatabaseIfc db, IfcRelAssociatesProfileProperties r, DuplicateOptions options) : base(db, r, options)
		{
			// Unlike the other ends in this file, the properties and location are duplicated with
			// the unchanged options.
			mRelatingProfileProperties = db.Factory.Duplicate(r.mRelatingProfileProperties, options);
			mProfileSectionLocation = db.Factory.Duplicate(r.mProfileSectionLocation, options);
			mProfileOrientation = r.mProfileOrientation;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Releases after IFC2x3 get an empty string, base attributes included.
			if (release > ReleaseVersion.IFC2x3)
				return "";
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mRelatingProfileProperties) + "," + ParserSTEP.ObjToLinkString(mProfileSectionLocation) + "," + mProfileOrientation;
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRelatingProfileProperties = ParserIfc.StripLink<IfcProfileProperties>(str, ref pos, len, dictionary);
			mProfileSectionLocation = ParserIfc.StripLink<BaseClassIfc>(str, ref pos, len, dictionary);
			// Kept as raw text rather than parsed, so it round-trips exactly.
			mProfileOrientation = ParserSTEP.StripField(str, ref pos, len);
			// The properties are linked back only if they have no association yet, so the first
			// relationship parsed keeps the link.
			if (mRelatingProfileProperties != null && mRelatingProfileProperties.mAssociates == null)
				mRelatingProfileProperties.mAssociates = this;
		}
	}

	/// <summary>IfcRelDefinesByType: objects (RelatedObjects) whose type is RelatingType; the type's Types follows it.</summary>
	[Serializable]
	public partial class IfcRelDefinesByType : IfcRelDefines
	{
		internal SET<IfcObject> mRelatedObjects = new SET<IfcObject>();
		internal IfcTypeObject mRelatingType = null;

		public SET<IfcObject> RelatedObjects { get { return mRelatedObjects; } }
		public IfcTypeObject RelatingType
		{
			get { return mRelatingType; }
			set
			{
				// A type holds a single mTypes; it is cleared only while it still points here, so
				// another relationship that has since claimed the type keeps it.
				if (mRelatingType != null && mRelatingType.mTypes == this)
					mRelatingType.mTypes = null;
				mRelatingType = value;
				if (value != null)
					value.mTypes = this;
			}
		}

		internal IfcRelDefinesByType() : base() { }
		internal IfcRelDefinesByType(IfcObject related, IfcTypeObject type) : base(type.ModelContext)
		{
			RelatingType = type;
			mRelatedObjects.Add(related);
		}
		internal IfcRelDefinesByType(DatabaseIfc db, IfcRelDefinesByType r, DuplicateOptions options) : base(db, r, options)
		{
			RelatingType = db.Factory.Duplicate(r.mRelatingType, options);
			mRelatedObjects.AddRange(r.mRelatedObjects.ToList().Select(x => db.Factory.Duplicate(x, new DuplicateOptions(options) { DuplicateDownstream = false })));
		}
		protected override void initialize()
		{
			base.initialize();
			// A handler is used instead of keepInverse because each object holds a single
			// mIsTypedBy, not a set.
			mRelatedObjects.CollectionChanged += relatedObjectsChanged;
		}
		void relatedObjectsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (e.NewItems != null)
				foreach (IfcObject o in e.NewItems.OfType<IfcObject>())
				{
					// If o is typed by A and B adds it, B removes o from A, A's handler sees
					// mIsTypedBy still equal to A and clears it, and the next line then sets it to
					// B, so an object ends up in one typing relationship.
					if (o.mIsTypedBy != null && o.mIsTypedBy != this)
						o.mIsTypedBy.mRelatedObjects.Remove(o);
					o.mIsTypedBy = this;
				}
			if (e.OldItems != null)
				foreach (IfcObject o in e.OldItems.OfType<IfcObject>().Where(x => x.mIsTypedBy == this))
					o.mIsTypedBy = null;
		}
		protected override bool DisposeWorker(bool children)
		{
			RelatingType = null;
			mRelatedObjects.Clear();
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// STEP order here is the related list before the type link, the reverse of
			// IfcRelServicesBuildings; parse mirrors it.
			return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mRelatedObjects) + "," + ParserSTEP.ObjToLinkString(mRelatingType);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRelatedObjects.AddRange(ParserIfc.StripListLink<IfcObject>(str, ref pos, len, dictionary));
			// The setter is used so the parsed type's mTypes points at this relationship.
			RelatingType = ParserIfc.StripLink<IfcTypeObject>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcRelDefinesByProperties: objects (RelatedObjects) a property set (RelatingPropertyDefinition) applies to.</summary>
	[Serializable]
	public partial class IfcRelDefinesByProperties : IfcRelDefines
	{
		internal SET<IfcObjectDefinition> mRelatedObjects = new SET<IfcObjectDefinition>();
		internal IfcPropertySetDefinition mRelatingPropertyDefinition = null;

		public SET<IfcObjectDefinition> RelatedObjects { get { return mRelatedObjects; } }
		public IfcPropertySetDefinition RelatingPropertyDefinition
		{
			get { return mRelatingPropertyDefinition; }
			set
			{
				// Same leave-then-join pattern on the property set's mDefinesOccurrence; null
				// detaches.
				mRelatingPropertyDefinition?.mDefinesOccurrence.Remove(this);
				mRelatingPropertyDefinition = value;
				value?.mDefinesOccurrence.Add(this);
			}
		}

		internal IfcRelDefinesByProperties() : base() { }
		internal IfcRelDefinesByProperties(IfcObjectDefinition related, IfcPropertySetDefinition properties) : base(properties.ModelContext)
		{
			RelatingPropertyDefinition = properties;
			mRelatedObjects.Add(related);
		}
		internal IfcRelDefinesByProperties(DatabaseIfc db, IfcRelDefinesByProperties r, DuplicateOptions options) : base(db, r, options)
		{
			RelatingPropertyDefinition = db.Factory.Duplicate(r.mRelatingPropertyDefinition, options);
			mRelatedObjects.AddRange(r.mRelatedObjects.ToList().Select(x => db.Factory.Duplicate(x, new DuplicateOptions(options) { DuplicateDownstream = false })));
		}
		protected override void initialize()
		{
			base.initialize();
			// Keeps each related object's mIsDefinedBy in step with mRelatedObjects.
			keepInverse(mRelatedObjects, this, (IfcObjectDefinition o) => o.mIsDefinedBy);
		}
		protected override bool DisposeWorker(bool children)
		{
			// Detaches the property set and clears the objects before the base dispose.
			RelatingPropertyDefinition = null;
			mRelatedObjects.Clear();
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mRelatedObjects) + "," + ParserSTEP.ObjToLinkString(mRelatingPropertyDefinition);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRelatedObjects.AddRange(ParserIfc.StripListLink<IfcObjectDefinition>(str, ref pos, len, dictionary));
			// Set through the property so the parsed property set's mDefinesOccurrence gains this
			// relationship.
			RelatingPropertyDefinition = ParserIfc.StripLink<IfcPropertySetDefinition>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcRelDefines: objects defined by a type or a property set.</summary>
	[Serializable]
	public abstract partial class IfcRelDefines : IfcRelationship
	{
		protected IfcRelDefines() : base() { }
		protected IfcRelDefines(DatabaseIfc db) : base(db) { }
		protected IfcRelDefines(DatabaseIfc db, IfcRelDefines r, DuplicateOptions options) : base(db, r, options) { }
	}

	public abstract partial class IfcObject
	{
		/// <summary>
		/// Set and cleared only by IfcRelDefinesByType's collection handler.
		/// </summary>
		internal IfcRelDefinesByType mIsTypedBy = null;
		/// <summary>The type object of this object, null when it has none.</summary>
		public IfcTypeObject RelatingType() { return mIsTypedBy?.RelatingType; }
	}

	public abstract partial class IfcObjectDefinition
	{
		/// <summary>
		/// Inverse set kept by IfcRelDefinesByProperties' keepInverse registration.
		/// </summary>
		internal SET<IfcRelDefinesByProperties> mIsDefinedBy = new SET<IfcRelDefinesByProperties>();
	}

	public abstract partial class IfcPropertySetDefinition
	{
		/// <summary>
		/// Kept by IfcRelDefinesByProperties.RelatingPropertyDefinition's setter.
		/// </summary>
		internal SET<IfcRelDefinesByProperties> mDefinesOccurrence = new SET<IfcRelDefinesByProperties>();
	}
}
