/*
 * Defines relationship entities that tie one relating object to a collection of related objects
 * and keep the inverse collections on both ends in step. The relating side is set through its
 * property, which takes the relationship off the old object's inverse set and puts it on the new
 * one. The related side is handed to keepInverse in initialize, together with a getter and a
 * setter for each related object's back reference. Each concrete class writes and reads its
 * attributes in STEP text and XML in one fixed order. Duplication copies the relating object with
 * DuplicateDownstream off and the related objects with DuplicateHost off, and disposal detaches
 * the relating side before the base disposal runs.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcRelationship: an objectified relationship between objects.</summary>
	[Serializable]
	public abstract partial class IfcRelationship : IfcRoot
	{
		protected IfcRelationship() : base() { }
		protected IfcRelationship(DatabaseIfc db) : base(db) { }
		protected IfcRelationship(DatabaseIfc db, IfcRelationship r, DuplicateOptions options) : base(db, r, options) { }
	}

	/// <summary>IfcRelDecomposes: a whole and its parts.</summary>
	[Serializable]
	public abstract partial class IfcRelDecomposes : IfcRelationship
	{
		protected IfcRelDecomposes() : base() { }
		protected IfcRelDecomposes(DatabaseIfc db) : base(db) { }
		protected IfcRelDecomposes(DatabaseIfc db, IfcRelDecomposes r, DuplicateOptions options) : base(db, r, options) { }
	}

	/// <summary>
	/// IfcRelAggregates: a whole (RelatingObject) made of parts (RelatedObjects). The objects'
	/// IsDecomposedBy and Decomposes follow the relationship's attributes.
	/// </summary>
	[Serializable]
	public partial class IfcRelAggregates : IfcRelDecomposes
	{
		/// <summary>
		/// The whole. Assign it through RelatingObject so that the object's mIsDecomposedBy inverse
		/// stays in step; writing the field directly skips that bookkeeping.
		/// </summary>
		internal IfcObjectDefinition mRelatingObject = null;
		internal SET<IfcObjectDefinition> mRelatedObjects = new SET<IfcObjectDefinition>();

		public IfcObjectDefinition RelatingObject
		{
			get { return mRelatingObject; }
			set
			{
				// The old whole drops this relationship before the field changes, so it stops
				// listing it. A null on either side is skipped, which means assigning null only
				// detaches.
				mRelatingObject?.mIsDecomposedBy.Remove(this);
				mRelatingObject = value;
				value?.mIsDecomposedBy.Add(this);
			}
		}
		public SET<IfcObjectDefinition> RelatedObjects { get { return mRelatedObjects; } }

		internal IfcRelAggregates() : base() { }
		/// <summary>
		/// relatingObject must not be null, because its ModelContext is read before the body runs.
		/// </summary>
		internal IfcRelAggregates(IfcObjectDefinition relatingObject, IfcObjectDefinition relatedObject) : base(relatingObject.ModelContext)
		{
			RelatingObject = relatingObject;
			mRelatedObjects.Add(relatedObject);
		}
		internal IfcRelAggregates(DatabaseIfc db, IfcRelAggregates r, DuplicateOptions options) : base(db, r, options)
		{
			// There are two option sets. The parts are duplicated with DuplicateHost off, and the
			// whole is duplicated with DuplicateDownstream off.
			DuplicateOptions parts = new DuplicateOptions(options) { DuplicateHost = false };
			RelatingObject = db.Factory.Duplicate(r.mRelatingObject, new DuplicateOptions(options) { DuplicateDownstream = false });
			// ToList copies the source set first, so Duplicate runs over a snapshot and not over
			// the live set.
			mRelatedObjects.AddRange(r.mRelatedObjects.ToList().Select(x => db.Factory.Duplicate(x, parts)));
		}
		protected override void initialize()
		{
			base.initialize();
			// The related side's inverse is kept by keepInverse, using each object's mDecomposes.
			// The relating side's inverse is handled by the property setter instead.
			keepInverse(mRelatedObjects, this, (IfcObjectDefinition o) => o.mDecomposes, (o, r) => o.mDecomposes = r);
		}
		/// <summary>Also takes the relationship off its relating object.</summary>
		protected override bool DisposeWorker(bool children)
		{
			// Going through the property removes this relationship from the whole's
			// mIsDecomposedBy before base disposal.
			RelatingObject = null;
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// After the root attributes, the STEP order is the relating object and then the
			// related list. parse must read them back in this same order.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mRelatingObject) + "," + ParserIfc.ListToString(mRelatedObjects);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Assigning through the property while parsing also registers this relationship in the
			// parsed object's mIsDecomposedBy.
			RelatingObject = ParserIfc.StripLink<IfcObjectDefinition>(str, ref pos, len, dictionary);
			mRelatedObjects.AddRange(ParserIfc.StripListLink<IfcObjectDefinition>(str, ref pos, len, dictionary));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "RelatingObject", mRelatingObject, processed);
			AppendXml(xml, "RelatedObjects", mRelatedObjects, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			RelatingObject = ReadXmlEntity<IfcObjectDefinition>(xml, "RelatingObject");
			mRelatedObjects.AddRange(ReadXmlList<IfcObjectDefinition>(xml, "RelatedObjects"));
		}
	}

	/// <summary>
	/// IfcRelNests: an object and the parts nested in it, in order. The objects' IsNestedBy and
	/// Nests follow the relationship's attributes.
	/// </summary>
	[Serializable]
	public partial class IfcRelNests : IfcRelDecomposes
	{
		internal IfcObjectDefinition mRelatingObject = null;
		/// <summary>
		/// A LIST rather than a SET, so the nested parts keep their order through STEP, XML and
		/// duplication.
		/// </summary>
		internal LIST<IfcObjectDefinition> mRelatedObjects = new LIST<IfcObjectDefinition>();

		public IfcObjectDefinition RelatingObject
		{
			get { return mRelatingObject; }
			set
			{
				// Same detach-then-attach order as for aggregation, here on mIsNestedBy; a null is
				// skipped on either side.
				mRelatingObject?.mIsNestedBy.Remove(this);
				mRelatingObject = value;
				value?.mIsNestedBy.Add(this);
			}
		}
		public LIST<IfcObjectDefinition> RelatedObjects { get { return mRelatedObjects; } }

		internal IfcRelNests() : base() { }
		internal IfcRelNests(DatabaseIfc db, IfcRelNests r, DuplicateOptions options) : base(db, r, options)
		{
			DuplicateOptions parts = new DuplicateOptions(options) { DuplicateHost = false };
			RelatingObject = db.Factory.Duplicate(r.mRelatingObject, new DuplicateOptions(options) { DuplicateDownstream = false });
			// The parts are duplicated in their list order from a snapshot, so the copy keeps the
			// same sequence.
			mRelatedObjects.AddRange(r.mRelatedObjects.ToList().Select(x => db.Factory.Duplicate(x, parts)));
		}
		protected override void initialize()
		{
			base.initialize();
			// Each nested part's mNests back reference is maintained through keepInverse.
			keepInverse(mRelatedObjects, this, (IfcObjectDefinition o) => o.mNests, (o, r) => o.mNests = r);
		}
		/// <summary>Also takes the relationship off its relating object.</summary>
		protected override bool DisposeWorker(bool children)
		{
			RelatingObject = null;
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mRelatingObject) + "," + ParserIfc.ListToString(mRelatedObjects);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			RelatingObject = ParserIfc.StripLink<IfcObjectDefinition>(str, ref pos, len, dictionary);
			mRelatedObjects.AddRange(ParserIfc.StripListLink<IfcObjectDefinition>(str, ref pos, len, dictionary));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "RelatingObject", mRelatingObject, processed);
			AppendXml(xml, "RelatedObjects", mRelatedObjects, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			RelatingObject = ReadXmlEntity<IfcObjectDefinition>(xml, "RelatingObject");
			mRelatedObjects.AddRange(ReadXmlList<IfcObjectDefinition>(xml, "RelatedObjects"));
		}
	}

	/// <summary>IfcRelConnects: objects connected to each other.</summary>
	[Serializable]
	public abstract partial class IfcRelConnects : IfcRelationship
	{
		protected IfcRelConnects() : base() { }
		protected IfcRelConnects(DatabaseIfc db) : base(db) { }
		protected IfcRelConnects(DatabaseIfc db, IfcRelConnects r, DuplicateOptions options) : base(db, r, options) { }
	}

	/// <summary>
	/// IfcRelContainedInSpatialStructure: the elements a spatial element contains. The spatial
	/// element's ContainsElements and the products' ContainedInStructure follow its attributes.
	/// </summary>
	[Serializable]
	public partial class IfcRelContainedInSpatialStructure : IfcRelConnects
	{
		/// <summary>
		/// The contained products, whose mContainedInStructure is kept by keepInverse in
		/// initialize.
		/// </summary>
		internal SET<IfcProduct> mRelatedElements = new SET<IfcProduct>();
		internal IfcSpatialElement mRelatingStructure = null;

		public SET<IfcProduct> RelatedElements { get { return mRelatedElements; } }
		public IfcSpatialElement RelatingStructure
		{
			get { return mRelatingStructure; }
			set
			{
				// The old structure's mContainsElements loses this relationship before the new
				// structure's gains it; a null is skipped on either side.
				mRelatingStructure?.mContainsElements.Remove(this);
				mRelatingStructure = value;
				value?.mContainsElements.Add(this);
			}
		}

		internal IfcRelContainedInSpatialStructure() : base() { }
		/// <summary>
		/// structure must not be null, because its ModelContext is read first.
		/// </summary>
		internal IfcRelContainedInSpatialStructure(IfcSpatialElement structure, IfcProduct element) : base(structure.ModelContext)
		{
			RelatingStructure = structure;
			mRelatedElements.Add(element);
		}
		internal IfcRelContainedInSpatialStructure(DatabaseIfc db, IfcRelContainedInSpatialStructure r, DuplicateOptions options) : base(db, r, options)
		{
			DuplicateOptions parts = new DuplicateOptions(options) { DuplicateHost = false };
			// Unlike the decomposition relationships, the related elements are duplicated before
			// the relating structure.
			mRelatedElements.AddRange(r.mRelatedElements.ToList().Select(x => db.Factory.Duplicate(x, parts)));
			RelatingStructure = db.Factory.Duplicate(r.mRelatingStructure, new DuplicateOptions(options) { DuplicateDownstream = false });
		}
		protected override void initialize()
		{
			base.initialize();
			keepInverse(mRelatedElements, this, (IfcProduct p) => p.mContainedInStructure, (p, r) => p.mContainedInStructure = r);
		}
		/// <summary>Also takes the relationship off its relating object.</summary>
		protected override bool DisposeWorker(bool children)
		{
			RelatingStructure = null;
			return base.DisposeWorker(children);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The attribute order is reversed here: the related elements come first and the
			// relating structure second. parse and the XML methods follow that order.
			return base.BuildStringSTEP(release) + "," + ParserIfc.ListToString(mRelatedElements) + "," + ParserSTEP.ObjToLinkString(mRelatingStructure);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mRelatedElements.AddRange(ParserIfc.StripListLink<IfcProduct>(str, ref pos, len, dictionary));
			// The structure is read after the element list, matching the order in which
			// BuildStringSTEP writes them.
			RelatingStructure = ParserIfc.StripLink<IfcSpatialElement>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "RelatedElements", mRelatedElements, processed);
			AppendXml(xml, "RelatingStructure", mRelatingStructure, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mRelatedElements.AddRange(ReadXmlList<IfcProduct>(xml, "RelatedElements"));
			RelatingStructure = ReadXmlEntity<IfcSpatialElement>(xml, "RelatingStructure");
		}
	}
}
