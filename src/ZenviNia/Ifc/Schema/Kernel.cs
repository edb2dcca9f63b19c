/*
 * Defines the IFC kernel entities from IfcRoot down to IfcProject, plus IfcOwnerHistory, as a
 * chain of abstract partial classes in which each level adds its own attributes. Each class has a
 * creating constructor and a copying constructor, and the copying one sends every referenced
 * entity through db.Factory.Duplicate. Each class also has paired writers and readers for STEP
 * text and XML, and IfcRoot adds JSON. Every override calls its base first, so base attributes
 * always come before derived ones, and parse must read fields in exactly the order BuildStringSTEP
 * writes them. Whole–part structure is held in aggregation and nesting relationships, which
 * disposal, copying and extraction walk.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcRoot: what is identified by a GlobalId, with an owner history, a name and a description.</summary>
	[Serializable]
	public abstract partial class IfcRoot : BaseClassIfc
	{
		/// <summary>
		/// The GlobalId is kept only in its encoded string form; the Guid property converts to and
		/// from it through ParserIfc on every get and set.
		/// </summary>
		internal string mGlobalId = "";
		/// <summary>
		/// Null when the entity has no owner history; a generating model fills it in when the
		/// entity is made.
		/// </summary>
		internal IfcOwnerHistory mOwnerHistory = null;
		/// <summary>
		/// Name and Description never become null through their setters, which turn null into an
		/// empty string; parse and ReadXml assign the fields directly.
		/// </summary>
		internal string mName = "", mDescription = "";

		/// <summary>
		/// The setter stores the string as given, with no check of its form or uniqueness.
		/// </summary>
		public string GlobalId { get { return mGlobalId; } set { mGlobalId = value; } }
		/// <summary>The GlobalId as a Guid.</summary>
		public Guid Guid { get { return ParserIfc.DecodeGlobalId(mGlobalId); } set { mGlobalId = ParserIfc.EncodeGuid(value); } }
		public IfcOwnerHistory OwnerHistory { get { return mOwnerHistory; } set { mOwnerHistory = value; } }
		public string Name { get { return mName; } set { mName = value ?? ""; } }
		public string Description { get { return mDescription; } set { mDescription = value ?? ""; } }

		/// <summary>
		/// Keeps the defaults: an empty GlobalId, name and description, and no owner history.
		/// </summary>
		protected IfcRoot() : base() { }
		/// <summary>A new entity with a new GlobalId (and, in a generated model, the model's owner history).</summary>
		protected IfcRoot(DatabaseIfc db) : base(db)
		{
			// Every newly made root entity gets a fresh GlobalId, even when db is null.
			mGlobalId = ParserIfc.NewGlobalId();
			// Only a model with mGenerate set attaches the factory's OwnerHistoryAdded; otherwise
			// the owner history stays null.
			if (db != null && db.mGenerate)
				mOwnerHistory = db.Factory.OwnerHistoryAdded;
		}
		/// <summary>A copy keeps the GlobalId in another model and gets a new one in the same model.</summary>
		protected IfcRoot(DatabaseIfc db, IfcRoot r, DuplicateOptions options) : base(db, r)
		{
			// GlobalIds must not repeat within one model. A copy into the source's own model
			// therefore gets a new id, while a copy into another model keeps the source's id, so
			// both models name the same object.
			mGlobalId = db == r.ModelContext ? ParserIfc.NewGlobalId() : r.mGlobalId;
			// A source owner history is copied into db through the factory. The copy takes db's
			// OwnerHistoryAdded only when the source has none and db generates.
			if (r.mOwnerHistory != null)
				mOwnerHistory = db.Factory.Duplicate(r.mOwnerHistory, options);
			else if (db.mGenerate)
				mOwnerHistory = db.Factory.OwnerHistoryAdded;
			mName = r.mName;
			mDescription = r.mDescription;
		}
		/// <summary>
		/// The IfcRoot attributes follow the base text in IFC order: GlobalId, the owner history
		/// link, Name, then Description.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// GlobalId goes between quotes as stored, while Name and Description go through
			// TextToString.
			return base.BuildStringSTEP(release) + ",'" + mGlobalId + "'," + ParserSTEP.ObjToLinkString(mOwnerHistory) + "," + ParserIfc.TextToString(mName) + "," + ParserIfc.TextToString(mDescription);
		}
		/// <summary>
		/// Reads the four fields in the order BuildStringSTEP writes them. pos moves past each
		/// field, so reordering any read here or in the base shifts every field after it.
		/// </summary>
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mGlobalId = ParserIfc.StripText(str, ref pos, len);
			// The link is resolved through dictionary, the map from STEP ids to entities.
			mOwnerHistory = ParserIfc.StripLink<IfcOwnerHistory>(str, ref pos, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
			mDescription = ParserIfc.StripText(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			// The three text values become attributes of the element; the owner history is added
			// below as a child through AppendXml, with processed passed along.
			setAttribute(xml, "GlobalId", mGlobalId);
			setAttribute(xml, "Name", mName);
			setAttribute(xml, "Description", mDescription);
			AppendXml(xml, "OwnerHistory", mOwnerHistory, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// XmlElement.GetAttribute gives an empty string for a missing attribute, so these
			// fields stay non-null after reading.
			mGlobalId = xml.GetAttribute("GlobalId");
			mName = xml.GetAttribute("Name");
			mDescription = xml.GetAttribute("Description");
			mOwnerHistory = ReadXmlEntity<IfcOwnerHistory>(xml, "OwnerHistory");
		}
		protected override void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options)
		{
			// JSON carries GlobalId, Name and Description; no owner history is written here.
			base.setJSON(obj, host, options);
			setAttribute(obj, "GlobalId", mGlobalId);
			setAttribute(obj, "Name", mName);
			setAttribute(obj, "Description", mDescription);
		}
		internal override void SetFromJson(JObject obj)
		{
			base.SetFromJson(obj);
			// A JSON object without a GlobalId gets a fresh one, and a missing Name or Description
			// becomes empty.
			mGlobalId = obj["GlobalId"]?.ToString() ?? ParserIfc.NewGlobalId();
			mName = obj["Name"]?.ToString() ?? "";
			mDescription = obj["Description"]?.ToString() ?? "";
		}
	}

	/// <summary>IfcObjectDefinition: an object or object type, which may be decomposed into parts (aggregated or nested).</summary>
	[Serializable]
	public abstract partial class IfcObjectDefinition : IfcRoot, IfcDefinitionSelect
	{
		/// <summary>
		/// The aggregations in which this object is the whole.
		/// </summary>
		internal SET<IfcRelAggregates> mIsDecomposedBy = new SET<IfcRelAggregates>();
		/// <summary>
		/// The aggregation in which this object is a part; null if it is part of none.
		/// </summary>
		internal IfcRelAggregates mDecomposes = null;
		/// <summary>
		/// The nestings in which this object is the host.
		/// </summary>
		internal SET<IfcRelNests> mIsNestedBy = new SET<IfcRelNests>();
		/// <summary>
		/// The nesting in which this object is nested; null if none.
		/// </summary>
		internal IfcRelNests mNests = null;

		public SET<IfcRelAggregates> IsDecomposedBy { get { return mIsDecomposedBy; } }
		public SET<IfcRelNests> IsNestedBy { get { return mIsNestedBy; } }

		protected IfcObjectDefinition() : base() { }
		protected IfcObjectDefinition(DatabaseIfc db) : base(db) { }
		/// <summary>DuplicateDownstream also copies the parts; DuplicateHost also copies the whole this is part of.</summary>
		protected IfcObjectDefinition(DatabaseIfc db, IfcObjectDefinition o, DuplicateOptions options) : base(db, o, options)
		{
			// With DuplicateDownstream, each aggregation and nesting in which the source is the
			// whole is handed to the factory. The loops run over ToList snapshots of the source's
			// sets.
			if (options.DuplicateDownstream)
			{
				foreach (IfcRelAggregates rel in o.mIsDecomposedBy.ToList())
					db.Factory.Duplicate(rel, options);
				foreach (IfcRelNests rel in o.mIsNestedBy.ToList())
					db.Factory.Duplicate(rel, options);
			}
			// The whole is copied with DuplicateDownstream turned off, so its other parts are not
			// copied, and this new object is then added to that copy as a part. Copying options
			// first leaves the caller's options unchanged.
			if (options.DuplicateHost && o.mDecomposes != null && o.mDecomposes.RelatingObject != null)
				db.Factory.Duplicate(o.mDecomposes.RelatingObject, new DuplicateOptions(options) { DuplicateDownstream = false }).AddAggregated(this);
		}
		/// <summary>Makes the object a part of this one (in this one's aggregation, made when there is none).</summary>
		internal void AddAggregated(IfcObjectDefinition part)
		{
			// Example: a whole with no aggregation gets a new IfcRelAggregates(this, part). A
			// whole with two aggregations puts the part into the one at index 0 and leaves the
			// second untouched.
			if (mIsDecomposedBy.Count == 0)
				new IfcRelAggregates(this, part);
			else
				mIsDecomposedBy[0].RelatedObjects.Add(part);
		}
		/// <summary>Takes the object out of the whole it is part of (a relationship left without parts goes too); children also removes its parts.</summary>
		protected override bool DisposeWorker(bool children)
		{
			// Parts from both aggregations and nestings are first collected into a list, with
			// nulls skipped. Each part is then disposed with its own parts, before this object
			// leaves the whole it belongs to.
			if (children)
				foreach (IfcObjectDefinition part in mIsDecomposedBy.SelectMany(x => x.RelatedObjects).Concat(mIsNestedBy.SelectMany(x => x.RelatedObjects)).Where(x => x != null).ToList())
					part.Dispose(true);
			// Detach removes this from the relationship's parts. It disposes the relationship only
			// if that left it empty, so an aggregation that still has other parts stays.
			if (mDecomposes != null)
				Detach(mDecomposes, mDecomposes.RelatedObjects);
			if (mNests != null)
				Detach(mNests, mNests.RelatedObjects);
			return base.DisposeWorker(children);
		}
		/// <summary>Removes this from a relationship's related objects, and the relationship once they are empty.</summary>
		internal void Detach<T>(IfcRelationship relationship, System.Collections.ObjectModel.ObservableCollection<T> related) where T : IfcObjectDefinition
		{
			// Example: in a nesting of A and B, detaching A leaves B and the nesting stays;
			// detaching B afterwards empties it, and the nesting is disposed.
			related.Remove(this as T);
			// Dispose is called with children false, so only the emptied relationship itself goes.
			if (related.Count == 0)
				relationship.Dispose(false);
		}
		/// <summary>Places a product in this object: a spatial element contains elements, others aggregate.</summary>
		internal virtual void AddElement(IfcProduct product) { AddAggregated(product); }
		protected override List<T> Extract<T>(Type type)
		{
			// Starts from what the base finds on this object, then adds what Extract<T>() returns
			// for each non-null part of every aggregation and nesting.
			List<T> result = base.Extract<T>(type);
			foreach (IfcObjectDefinition part in mIsDecomposedBy.SelectMany(x => x.RelatedObjects).Concat(mIsNestedBy.SelectMany(x => x.RelatedObjects)).Where(x => x != null))
				result.AddRange(part.Extract<T>());
			return result;
		}
	}

	/// <summary>IfcObject: an occurrence (a product, process, group …), typed by ObjectType.</summary>
	[Serializable]
	public abstract partial class IfcObject : IfcObjectDefinition
	{
		/// <summary>
		/// Never null through the setter; parse and ReadXml assign it directly.
		/// </summary>
		internal string mObjectType = "";
		public string ObjectType { get { return mObjectType; } set { mObjectType = value ?? ""; } }

		protected IfcObject() : base() { }
		protected IfcObject(DatabaseIfc db) : base(db) { }
		/// <summary>
		/// ObjectType is copied after the base constructors have set GlobalId, owner history and,
		/// if asked, the parts.
		/// </summary>
		protected IfcObject(DatabaseIfc db, IfcObject o, DuplicateOptions options) : base(db, o, options) { mObjectType = o.mObjectType; }
		/// <summary>
		/// ObjectType is written after all the IfcRoot attributes, and parse reads it in the same
		/// place.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mObjectType); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mObjectType = ParserIfc.StripText(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "ObjectType", mObjectType);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mObjectType = xml.GetAttribute("ObjectType");
		}
	}

	/// <summary>
	/// IfcContext: what a model is about (a project or project library), with the units and
	/// representation contexts its objects use. The first one made in a database is its Context.
	/// </summary>
	[Serializable]
	public abstract partial class IfcContext : IfcObjectDefinition
	{
		/// <summary>
		/// IfcContext keeps its own ObjectType, LongName and Phase fields, written as text after
		/// the IfcRoot attributes.
		/// </summary>
		internal string mObjectType = "", mLongName = "", mPhase = "";
		/// <summary>
		/// Typed as BaseClassIfc, so any entity can be held; the copying constructor skips nulls in
		/// it.
		/// </summary>
		internal SET<BaseClassIfc> mRepresentationContexts = new SET<BaseClassIfc>();
		internal IfcUnitAssignment mUnitsInContext = null;

		public SET<BaseClassIfc> RepresentationContexts { get { return mRepresentationContexts; } }
		/// <summary>The model's units; setting those of the model's context sets its ScaleSI.</summary>
		public IfcUnitAssignment UnitsInContext
		{
			get { return mUnitsInContext; }
			set
			{
				mUnitsInContext = value;
				// Only the context that is the model's Context initializes the conversion factor.
				// Units given to any other context are stored without touching the model's scale,
				// and assigning null just clears the field.
				if (value != null && ModelContext != null && ModelContext.mContext == this)
					value.InitConversionFactor();
			}
		}

		protected IfcContext() : base() { }
		protected IfcContext(DatabaseIfc db) : base(db)
		{
			// The first context made in a database becomes db.mContext; later contexts leave it
			// unchanged.
			if (db != null && db.mContext == null)
				db.mContext = this;
		}
		protected IfcContext(DatabaseIfc db, IfcContext c, DuplicateOptions options) : base(db, c, options)
		{
			// db.mContext must be set before UnitsInContext below, because the setter initializes
			// the conversion factor only when this is already the model's context.
			if (db.mContext == null)
				db.mContext = this;
			mObjectType = c.mObjectType;
			mLongName = c.mLongName;
			mPhase = c.mPhase;
			// Each non-null representation context is duplicated into db, keeping the source's
			// order.
			mRepresentationContexts.AddRange(c.mRepresentationContexts.Where(x => x != null).Select(x => db.Factory.Duplicate(x, options)));
			if (c.mUnitsInContext != null)
				UnitsInContext = db.Factory.Duplicate(c.mUnitsInContext, options);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The context attributes end with the list of representation contexts and the units
			// link; parse reads them in this order.
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mObjectType) + "," + ParserIfc.TextToString(mLongName) + "," + ParserIfc.TextToString(mPhase) + "," +
				ParserIfc.ListToString(mRepresentationContexts) + "," + ParserSTEP.ObjToLinkString(mUnitsInContext);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mObjectType = ParserIfc.StripText(str, ref pos, len);
			mLongName = ParserIfc.StripText(str, ref pos, len);
			mPhase = ParserIfc.StripText(str, ref pos, len);
			// AddRange appends, so entries already in the set are kept.
			mRepresentationContexts.AddRange(ParserIfc.StripListLink<BaseClassIfc>(str, ref pos, len, dictionary));
			mUnitsInContext = ParserIfc.StripLink<IfcUnitAssignment>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "ObjectType", mObjectType);
			setAttribute(xml, "LongName", mLongName);
			setAttribute(xml, "Phase", mPhase);
			AppendXml(xml, "RepresentationContexts", mRepresentationContexts, processed);
			AppendXml(xml, "UnitsInContext", mUnitsInContext, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mObjectType = xml.GetAttribute("ObjectType");
			mLongName = xml.GetAttribute("LongName");
			mPhase = xml.GetAttribute("Phase");
			// As in parse, the read contexts are appended to the set.
			mRepresentationContexts.AddRange(ReadXmlList<BaseClassIfc>(xml, "RepresentationContexts"));
			mUnitsInContext = ReadXmlEntity<IfcUnitAssignment>(xml, "UnitsInContext");
		}
	}

	/// <summary>IfcProject: the context of a building model; it aggregates the model's top spatial element.</summary>
	[Serializable]
	public partial class IfcProject : IfcContext
	{
		internal IfcProject() : base() { }
		internal IfcProject(DatabaseIfc db, IfcProject p, DuplicateOptions options) : base(db, p, options) { }
		/// <summary>A project named name that aggregates the building; it has no units until UnitsInContext is set.</summary>
		public IfcProject(IfcBuilding building, string name) : base(building.ModelContext)
		{
			// Name goes through the setter, so a null name is stored as empty. building must not
			// be null, since its ModelContext is the project's database.
			Name = name;
			// The building becomes a part of the project through the project's first aggregation,
			// which is made here because a new project has none.
			AddAggregated(building);
		}
		/// <summary>A project with the usual units for a length unit (areas and volumes to match, plane angles as the factory's options say).</summary>
		public IfcProject(IfcBuilding building, string name, IfcUnitAssignment.Length length) : this(building, name)
		{
			// The units are set after the project exists. If the project is its model's first
			// context, the UnitsInContext setter therefore initializes the conversion factor.
			UnitsInContext = new IfcUnitAssignment(ModelContext, length);
		}
	}

	/// <summary>IfcOwnerHistory: who made or changed an object, with which application, how and when.</summary>
	[Serializable]
	public partial class IfcOwnerHistory : BaseClassIfc
	{
		/// <summary>
		/// The owning user and application come from the factory when an owner history is made; the
		/// last-modifying ones are filled only by copying, parse or ReadXml.
		/// </summary>
		internal IfcPersonAndOrganization mOwningUser = null, mLastModifyingUser = null;
		internal IfcApplication mOwningApplication = null, mLastModifyingApplication = null;
		/// <summary>
		/// Null when unset: written as $ in STEP and left out of XML.
		/// </summary>
		internal IfcStateEnum? mState = null;
		/// <summary>
		/// NOTDEFINED is also the fallback that parse and ReadXml use.
		/// </summary>
		internal IfcChangeActionEnum mChangeAction = IfcChangeActionEnum.NOTDEFINED;
		/// <summary>Seconds since 1970-01-01 UTC (IfcTimeStamp); int.MinValue when unset.</summary>
		internal int mLastModifiedDate = int.MinValue, mCreationDate = 0;

		public IfcChangeActionEnum ChangeAction { get { return mChangeAction; } set { mChangeAction = value; } }
		/// <summary>
		/// The getter turns the stored seconds into local time. The setter goes through
		/// DateTimeOffset, which treats a Local or Unspecified DateTime as local time, and drops
		/// fractions of a second: a time 90.7 seconds past the Unix epoch stores 90.
		/// </summary>
		public DateTime CreationDate
		{
			get { return DateTimeOffset.FromUnixTimeSeconds(mCreationDate).LocalDateTime; }
			set { mCreationDate = (int)new DateTimeOffset(value).ToUnixTimeSeconds(); }
		}

		internal IfcOwnerHistory() : base() { }
		/// <summary>An owner history of the database's user and application, made now; a change is also dated now.</summary>
		internal IfcOwnerHistory(DatabaseIfc db, IfcChangeActionEnum changeAction) : base(db)
		{
			mOwningUser = db.Factory.OwningUser;
			mOwningApplication = db.Factory.OwningApplication;
			mChangeAction = changeAction;
			// Set through the property, so the value is the current time in whole seconds, and the
			// last modified date below reuses that same value.
			CreationDate = DateTime.Now;
			// a change is dated (IFC4 requires a date with any change action but NOCHANGE and NOTDEFINED)
			if (changeAction != IfcChangeActionEnum.NOCHANGE && changeAction != IfcChangeActionEnum.NOTDEFINED)
				mLastModifiedDate = mCreationDate;
		}
		/// <summary>
		/// The copy duplicates users and applications into db through the factory and takes the
		/// state, change action and both dates unchanged.
		/// </summary>
		internal IfcOwnerHistory(DatabaseIfc db, IfcOwnerHistory h, DuplicateOptions options) : base(db, h)
		{
			mOwningUser = db.Factory.Duplicate(h.mOwningUser, options);
			mOwningApplication = db.Factory.Duplicate(h.mOwningApplication, options);
			mState = h.mState;
			mChangeAction = h.mChangeAction;
			mLastModifiedDate = h.mLastModifiedDate;
			mLastModifyingUser = db.Factory.Duplicate(h.mLastModifyingUser, options);
			mLastModifyingApplication = db.Factory.Duplicate(h.mLastModifyingApplication, options);
			mCreationDate = h.mCreationDate;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The order is: owning user, owning application, state ($ when null), change action,
			// last modified date, last modifying user, last modifying application, creation date.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mOwningUser) + "," + ParserSTEP.ObjToLinkString(mOwningApplication) + "," +
				(mState == null ? "$" : ParserIfc.EnumToString(mState.Value)) + "," + ParserIfc.EnumToString(mChangeAction) + "," + ParserSTEP.IntOptionalToString(mLastModifiedDate) + "," +
				ParserSTEP.ObjToLinkString(mLastModifyingUser) + "," + ParserSTEP.ObjToLinkString(mLastModifyingApplication) + "," + ParserSTEP.IntToString(mCreationDate);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mOwningUser = ParserIfc.StripLink<IfcPersonAndOrganization>(str, ref pos, len, dictionary);
			mOwningApplication = ParserIfc.StripLink<IfcApplication>(str, ref pos, len, dictionary);
			// A STEP enumeration such as .NAME. loses its dots and is matched ignoring case. An
			// unset $ matches no member, so the state stays null.
			string state = ParserSTEP.StripField(str, ref pos, len).Replace(".", "");
			mState = Enum.TryParse(state, true, out IfcStateEnum s) ? s : (IfcStateEnum?)null;
			mChangeAction = ParserIfc.StripEnum(str, ref pos, len, IfcChangeActionEnum.NOTDEFINED);
			mLastModifiedDate = ParserSTEP.StripInt(str, ref pos, len);
			mLastModifyingUser = ParserIfc.StripLink<IfcPersonAndOrganization>(str, ref pos, len, dictionary);
			mLastModifyingApplication = ParserIfc.StripLink<IfcApplication>(str, ref pos, len, dictionary);
			// The creation date is read last, matching the last attribute BuildStringSTEP writes.
			mCreationDate = ParserSTEP.StripInt(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			// XML writes enums in lower case and leaves out an unset state and last modified date;
			// ReadXml matches the enums ignoring case.
			if (mState != null)
				xml.SetAttribute("State", mState.Value.ToString().ToLowerInvariant());
			xml.SetAttribute("ChangeAction", mChangeAction.ToString().ToLowerInvariant());
			if (mLastModifiedDate != int.MinValue)
				xml.SetAttribute("LastModifiedDate", ParserSTEP.IntToString(mLastModifiedDate));
			xml.SetAttribute("CreationDate", ParserSTEP.IntToString(mCreationDate));
			AppendXml(xml, "OwningUser", mOwningUser, processed);
			AppendXml(xml, "OwningApplication", mOwningApplication, processed);
			AppendXml(xml, "LastModifyingUser", mLastModifyingUser, processed);
			AppendXml(xml, "LastModifyingApplication", mLastModifyingApplication, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mState = Enum.TryParse(xml.GetAttribute("State"), true, out IfcStateEnum s) ? s : (IfcStateEnum?)null;
			mChangeAction = ReadXmlEnum(xml, "ChangeAction", IfcChangeActionEnum.NOTDEFINED);
			// A missing or non-numeric LastModifiedDate becomes int.MinValue, the unset value.
			mLastModifiedDate = int.TryParse(xml.GetAttribute("LastModifiedDate"), out int modified) ? modified : int.MinValue;
			// int.TryParse writes 0 into mCreationDate when it fails, so a missing CreationDate
			// reads as 0.
			int.TryParse(xml.GetAttribute("CreationDate"), out mCreationDate);
			mOwningUser = ReadXmlEntity<IfcPersonAndOrganization>(xml, "OwningUser");
			mOwningApplication = ReadXmlEntity<IfcApplication>(xml, "OwningApplication");
			mLastModifyingUser = ReadXmlEntity<IfcPersonAndOrganization>(xml, "LastModifyingUser");
			mLastModifyingApplication = ReadXmlEntity<IfcApplication>(xml, "LastModifyingApplication");
		}
	}
}
