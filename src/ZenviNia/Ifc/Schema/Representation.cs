/*
 * Models how products get their shape: placements, product representations that hold shape models,
 * representations of items within a context, shape aspects, and geometric contexts with their
 * subcontexts. It also holds the factory members that create the shared placement, Z axis, model
 * context and subcontexts once per model. A representation registers itself in its context's
 * inverse set through the ContextOfItems setter, and a shape model keeps each item's Represents in
 * step through a collection-changed handler. A subcontext takes its parent's dimension, precision,
 * world coordinate system and true north, writes those four as derived "*" in STEP, and after
 * parsing copies them from its parent. Each entity writes STEP and XML in its attribute order and
 * reads them back in that same order.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcObjectPlacement: where products are placed; PlacesObject holds the products it places.</summary>
	[Serializable]
	public abstract partial class IfcObjectPlacement : BaseClassIfc
	{
		/// <summary>
		/// The products this placement places. It is a HashSet, so a product is held at most once.
		/// </summary>
		internal HashSet<IfcProduct> mPlacesObject = new HashSet<IfcProduct>();

		protected IfcObjectPlacement() : base() { }
		protected IfcObjectPlacement(DatabaseIfc db) : base(db) { }
		protected IfcObjectPlacement(DatabaseIfc db, IfcObjectPlacement p, DuplicateOptions options) : base(db, p) { }
	}

	/// <summary>IfcProductRepresentation: a product's representations, with a name and a description.</summary>
	[Serializable]
	public abstract partial class IfcProductRepresentation : BaseClassIfc
	{
		/// <summary>
		/// Kept non-null: the Name setter turns a null into "". ReadXml uses
		/// XmlElement.GetAttribute, which returns "" when the attribute is missing.
		/// </summary>
		internal string mName = "", mDescription = "";
		/// <summary>
		/// Entries may be null. Duplication, BuildStringSTEP and Extract all skip null entries.
		/// </summary>
		internal LIST<BaseClassIfc> mRepresentations = new LIST<BaseClassIfc>();

		public string Name { get { return mName; } set { mName = value ?? ""; } }
		public LIST<BaseClassIfc> Representations { get { return mRepresentations; } }

		protected IfcProductRepresentation() : base() { }
		protected IfcProductRepresentation(DatabaseIfc db) : base(db) { }
		protected IfcProductRepresentation(DatabaseIfc db, IfcProductRepresentation r, DuplicateOptions options) : base(db, r)
		{
			mName = r.mName;
			mDescription = r.mDescription;
			// Nulls are dropped before duplication, so a copy can hold fewer entries than its
			// source.
			mRepresentations.AddRange(r.mRepresentations.Where(x => x != null).Select(x => db.Factory.Duplicate(x, options)));
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The representations are written as a parenthesised link list. For example, ids 12
			// and 15 give "(#12,#15)", and an empty list gives "()".
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName) + "," + ParserIfc.TextToString(mDescription) + "," +
				"(" + string.Join(",", mRepresentations.Where(x => x != null).Select(x => "#" + x.StepId)) + ")";
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
			mDescription = ParserIfc.StripText(str, ref pos, len);
			// The representation links come last, after the name and the description.
			mRepresentations.AddRange(ParserIfc.StripListLink<BaseClassIfc>(str, ref pos, len, dictionary));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "Name", mName);
			setAttribute(xml, "Description", mDescription);
			AppendXml(xml, "Representations", mRepresentations, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mName = xml.GetAttribute("Name");
			mDescription = xml.GetAttribute("Description");
			mRepresentations.AddRange(ReadXmlList<BaseClassIfc>(xml, "Representations"));
		}
		protected override List<T> Extract<T>(Type type)
		{
			// Results from the base come first, and each non-null representation's own Extract
			// results are appended after them.
			List<T> result = base.Extract<T>(type);
			foreach (BaseClassIfc representation in mRepresentations.Where(x => x != null))
				result.AddRange(representation.Extract<T>());
			return result;
		}
	}

	/// <summary>IfcProductDefinitionShape: the shape representations of a product.</summary>
	[Serializable]
	public partial class IfcProductDefinitionShape : IfcProductRepresentation
	{
		internal IfcProductDefinitionShape() : base() { }
		internal IfcProductDefinitionShape(DatabaseIfc db, IfcProductDefinitionShape s, DuplicateOptions options) : base(db, s, options) { }
		/// <summary>A product shape of one representation.</summary>
		public IfcProductDefinitionShape(IfcShapeModel representation) : base(representation.ModelContext) { mRepresentations.Add(representation); }

		/// <summary>
		/// The shape model a product's geometry is read and changed through: its Body
		/// representation, else its first shape model; null when it has none.
		/// </summary>
		internal IfcShapeModel freeShapeModel()
		{
			List<IfcShapeModel> models = mRepresentations.OfType<IfcShapeModel>().ToList();
			// The match ignores case, so "body" also matches. For example, models [Axis, Body]
			// return Body, and [Axis, Profile] return Axis. With no shape models the result is
			// null.
			return models.FirstOrDefault(x => string.Compare(x.RepresentationIdentifier, "Body", true) == 0) ?? models.FirstOrDefault();
		}
		/// <summary>Optimizes every shape model (faceted items become extrusions where they can, see IfcShapeModel.Optimize).</summary>
		internal void updateFaceBased(IfcRepresentationItem.GeometryOptimizeOptions options)
		{
			// Runs over a snapshot list of the shape models rather than over the live
			// representation list.
			foreach (IfcShapeModel model in mRepresentations.OfType<IfcShapeModel>().ToList())
				model.Optimize(options);
		}
	}

	/// <summary>IfcRepresentation: items of one kind (RepresentationType) in a representation context, named by RepresentationIdentifier.</summary>
	[Serializable]
	public abstract partial class IfcRepresentation<T> : BaseClassIfc, IfcLayeredItem where T : IfcRepresentationItem
	{
		/// <summary>
		/// Assign through ContextOfItems so that the context's mRepresentationsInContext stays in
		/// step.
		/// </summary>
		internal IfcRepresentationContext mContextOfItems = null;
		internal string mRepresentationIdentifier = "", mRepresentationType = "";
		internal SET<T> mItems = new SET<T>();

		public IfcRepresentationContext ContextOfItems
		{
			get { return mContextOfItems; }
			set
			{
				// The old context loses this representation before the new one gains it; a null is
				// skipped on either side.
				mContextOfItems?.mRepresentationsInContext.Remove(this);
				mContextOfItems = value;
				value?.mRepresentationsInContext.Add(this);
			}
		}
		public string RepresentationIdentifier { get { return mRepresentationIdentifier; } set { mRepresentationIdentifier = value ?? ""; } }
		public string RepresentationType { get { return mRepresentationType; } set { mRepresentationType = value ?? ""; } }
		/// <summary>The items; an item of a shape model knows it in Represents.</summary>
		public SET<T> Items { get { return mItems; } }

		protected IfcRepresentation() : base() { }
		/// <summary>
		/// Wraps the single item in an array and passes it to the constructor that takes many
		/// items.
		/// </summary>
		protected IfcRepresentation(IfcRepresentationContext context, T item) : this(context, new T[] { item }) { }
		/// <summary>
		/// context must not be null, because its ModelContext is read first.
		/// </summary>
		protected IfcRepresentation(IfcRepresentationContext context, IEnumerable<T> items) : base(context.ModelContext)
		{
			ContextOfItems = context;
			// Under a subcontext, the identifier starts as the subcontext's ContextIdentifier; for
			// example, a Body subcontext gives "Body", which freeShapeModel matches. Under any
			// other context it stays "".
			if (context is IfcGeometricRepresentationSubContext sub)
				mRepresentationIdentifier = sub.ContextIdentifier;
			// Null items are dropped, so passing a single null item gives an empty set.
			mItems.AddRange(items.Where(x => x != null));
		}
		protected IfcRepresentation(DatabaseIfc db, IfcRepresentation<T> r, DuplicateOptions options) : base(db, r)
		{
			ContextOfItems = db.Factory.Duplicate(r.mContextOfItems, options);
			mRepresentationIdentifier = r.mRepresentationIdentifier;
			mRepresentationType = r.mRepresentationType;
			mItems.AddRange(r.mItems.Where(x => x != null).Select(x => db.Factory.Duplicate(x, options)));
		}
		protected override void initialize()
		{
			base.initialize();
			// The handler applies only to shape models; for other representations, such as style
			// models, it returns at once. Removed items have this model taken out of their
			// Represents before added items have it put in.
			mItems.CollectionChanged += (sender, e) =>
			{
				if (!(this is IfcShapeModel model))
					return;
				if (e.OldItems != null)
					foreach (T item in e.OldItems)
						item.Represents.Remove(model);
				if (e.NewItems != null)
					foreach (T item in e.NewItems)
						item.Represents.Add(model);
			};
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// STEP order is context, identifier, type and then item links. Items are written like
			// representations, for example "(#3,#7)", with nulls skipped.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mContextOfItems) + "," + ParserIfc.TextToString(mRepresentationIdentifier) + "," +
				ParserIfc.TextToString(mRepresentationType) + ",(" + string.Join(",", mItems.Where(x => x != null).Select(x => "#" + x.StepId)) + ")";
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			ContextOfItems = ParserIfc.StripLink<IfcRepresentationContext>(str, ref pos, len, dictionary);
			mRepresentationIdentifier = ParserIfc.StripText(str, ref pos, len);
			mRepresentationType = ParserIfc.StripText(str, ref pos, len);
			mItems.AddRange(ParserIfc.StripListLink<T>(str, ref pos, len, dictionary));
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "RepresentationIdentifier", mRepresentationIdentifier);
			setAttribute(xml, "RepresentationType", mRepresentationType);
			// The identifier and the type become XML attributes, while the context and the items
			// become child elements.
			AppendXml(xml, "ContextOfItems", mContextOfItems, processed);
			AppendXml(xml, "Items", mItems, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// A missing attribute reads as "", so both strings stay non-null.
			mRepresentationIdentifier = xml.GetAttribute("RepresentationIdentifier");
			mRepresentationType = xml.GetAttribute("RepresentationType");
			ContextOfItems = ReadXmlEntity<IfcRepresentationContext>(xml, "ContextOfItems");
			mItems.AddRange(ReadXmlList<T>(xml, "Items"));
		}
		protected override List<TE> Extract<TE>(Type type)
		{
			List<TE> result = base.Extract<TE>(type);
			// Appends each non-null item's Extract results after the base's results.
			foreach (T item in mItems.Where(x => x != null))
				result.AddRange(item.Extract<TE>());
			return result;
		}
	}

	/// <summary>IfcShapeRepresentation: a shape model of geometric items (or mapped items).</summary>
	[Serializable]
	public partial class IfcShapeRepresentation : IfcShapeModel
	{
		internal IfcShapeRepresentation() : base() { }
		internal IfcShapeRepresentation(DatabaseIfc db, IfcShapeRepresentation r, DuplicateOptions options) : base(db, r, options) { }
		/// <summary>The Body representation of an item, its RepresentationType from the item's kind.</summary>
		public IfcShapeRepresentation(IfcRepresentationItem item) : base(item) { SetRepresentationType(item); }
		/// <summary>The Body representation of a geometric item.</summary>
		internal static IfcShapeRepresentation GetRepresentation(IfcGeometricRepresentationItem item) { return new IfcShapeRepresentation(item); }
	}

	/// <summary>IfcStyleModel: a representation of styled items (a material's or a product's look).</summary>
	[Serializable]
	public abstract partial class IfcStyleModel : IfcRepresentation<IfcStyledItem>
	{
		protected IfcStyleModel() : base() { }
		protected IfcStyleModel(IfcRepresentationContext context, IfcStyledItem item) : base(context, item) { }
		protected IfcStyleModel(DatabaseIfc db, IfcStyleModel m, DuplicateOptions options) : base(db, m, options) { }
	}

	/// <summary>IfcShapeAspect: a named part of a product's shape (its own representations).</summary>
	[Serializable]
	public partial class IfcShapeAspect : BaseClassIfc
	{
		/// <summary>
		/// The aspect's shape models. When parsing, each one gets mOfShapeAspect set to this
		/// aspect.
		/// </summary>
		internal LIST<IfcShapeModel> mShapeRepresentations = new LIST<IfcShapeModel>();
		internal string mName = "", mDescription = "";
		internal IfcLogicalEnum mProductDefinitional = IfcLogicalEnum.UNKNOWN;
		/// <summary>
		/// Typed as BaseClassIfc and written as a single link. It is parsed after the logical flag.
		/// </summary>
		internal BaseClassIfc mPartOfProductDefinitionShape = null;

		internal IfcShapeAspect() : base() { }
		internal IfcShapeAspect(DatabaseIfc db, IfcShapeAspect a, DuplicateOptions options) : base(db, a)
		{
			mShapeRepresentations.AddRange(a.mShapeRepresentations.Select(x => db.Factory.Duplicate(x, options)));
			mName = a.mName;
			mDescription = a.mDescription;
			mProductDefinitional = a.mProductDefinitional;
			mPartOfProductDefinitionShape = db.Factory.Duplicate(a.mPartOfProductDefinitionShape, options);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Each shape representation is written as "#" plus its StepId with no null filter, so
			// every entry must be non-null here.
			return base.BuildStringSTEP(release) + ",(" + string.Join(",", mShapeRepresentations.Select(x => "#" + x.StepId)) + ")," + ParserIfc.TextToString(mName) + "," +
				ParserIfc.TextToString(mDescription) + "," + ParserIfc.LogicalToString(mProductDefinitional) + "," + ParserSTEP.ObjToLinkString(mPartOfProductDefinitionShape);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			foreach (IfcShapeModel model in ParserIfc.StripListLink<IfcShapeModel>(str, ref pos, len, dictionary))
			{
				mShapeRepresentations.Add(model);
				// Sets the back reference from each parsed model to the aspect that lists it.
				model.mOfShapeAspect = this;
			}
			mName = ParserIfc.StripText(str, ref pos, len);
			mDescription = ParserIfc.StripText(str, ref pos, len);
			// A three-valued logical; it starts as UNKNOWN until parsed or copied.
			mProductDefinitional = ParserIfc.StripLogical(str, ref pos, len);
			mPartOfProductDefinitionShape = ParserIfc.StripLink<BaseClassIfc>(str, ref pos, len, dictionary);
		}
	}

	/// <summary>IfcRepresentationContext: the context (identifier and type) representations are made in; mRepresentationsInContext holds those representations.</summary>
	[Serializable]
	public abstract partial class IfcRepresentationContext : BaseClassIfc
	{
		internal string mContextIdentifier = "", mContextType = "";
		/// <summary>The representations in this context (RepresentationsInContext).</summary>
		internal HashSet<BaseClassIfc> mRepresentationsInContext = new HashSet<BaseClassIfc>();

		/// <summary>
		/// Both context strings are kept non-null: the setters turn a null into "".
		/// </summary>
		public string ContextIdentifier { get { return mContextIdentifier; } set { mContextIdentifier = value ?? ""; } }
		public string ContextType { get { return mContextType; } set { mContextType = value ?? ""; } }

		protected IfcRepresentationContext() : base() { }
		protected IfcRepresentationContext(DatabaseIfc db) : base(db) { }
		protected IfcRepresentationContext(DatabaseIfc db, IfcRepresentationContext c, DuplicateOptions options) : base(db, c)
		{
			mContextIdentifier = c.mContextIdentifier;
			mContextType = c.mContextType;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mContextIdentifier) + "," + ParserIfc.TextToString(mContextType);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mContextIdentifier = ParserIfc.StripText(str, ref pos, len);
			mContextType = ParserIfc.StripText(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "ContextIdentifier", mContextIdentifier);
			setAttribute(xml, "ContextType", mContextType);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mContextIdentifier = xml.GetAttribute("ContextIdentifier");
			mContextType = xml.GetAttribute("ContextType");
		}
	}

	/// <summary>
	/// The target view of a subcontext. A new subcontext takes MODEL_VIEW or PLAN_VIEW, and parsing
	/// falls back to NOTDEFINED.
	/// </summary>
	public enum IfcGeometricProjectionEnum { GRAPH_VIEW, SKETCH_VIEW, MODEL_VIEW, PLAN_VIEW, REFLECTED_PLAN_VIEW, SECTION_VIEW, ELEVATION_VIEW, USERDEFINED, NOTDEFINED }

	/// <summary>
	/// IfcGeometricRepresentationContext: a coordinate space (its dimension, precision, world
	/// coordinate system and true north) for geometric representations.
	/// </summary>
	[Serializable]
	public partial class IfcGeometricRepresentationContext : IfcRepresentationContext
	{
		/// <summary>
		/// Defaults to 3. This value is kept when parsing finds no integer, which StripInt signals
		/// with int.MinValue.
		/// </summary>
		internal int mCoordinateSpaceDimension = 3;
		/// <summary>
		/// NaN until it is set. It is written through DoubleOptionalToString.
		/// </summary>
		internal double mPrecision = double.NaN;
		internal IfcAxis2Placement mWorldCoordinateSystem = null;
		internal IfcDirection mTrueNorth = null;

		internal IfcGeometricRepresentationContext() : base() { }
		internal IfcGeometricRepresentationContext(DatabaseIfc db, IfcGeometricRepresentationContext c, DuplicateOptions options) : base(db, c, options)
		{
			mCoordinateSpaceDimension = c.mCoordinateSpaceDimension;
			mPrecision = c.mPrecision;
			mWorldCoordinateSystem = db.Factory.Duplicate(c.mWorldCoordinateSystem, options);
			mTrueNorth = db.Factory.Duplicate(c.mTrueNorth, options);
		}
		/// <summary>A context of a dimension with its precision, its world coordinate system the model's XY plane placement.</summary>
		public IfcGeometricRepresentationContext(DatabaseIfc db, int dimension, double precision) : base(db)
		{
			mCoordinateSpaceDimension = dimension;
			mPrecision = precision;
			// Shares the factory's single XY plane placement instead of creating a new one.
			mWorldCoordinateSystem = db.Factory.XYPlanePlacement;
		}
		/// <summary>
		/// Copies the parent's values when the subcontext is built. The placement and the direction
		/// are the parent's own instances, not duplicates.
		/// </summary>
		protected IfcGeometricRepresentationContext(IfcGeometricRepresentationContext parent) : base(parent.ModelContext)
		{
			mCoordinateSpaceDimension = parent.mCoordinateSpaceDimension;
			mPrecision = parent.mPrecision;
			mWorldCoordinateSystem = parent.mWorldCoordinateSystem;
			mTrueNorth = parent.mTrueNorth;
		}
		/// <summary>A subcontext writes the four attributes as derived from its parent ("*").</summary>
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// A subcontext's line holds "*,*,*,*" in place of dimension, precision, world system
			// and north, followed by its own attributes.
			if (this is IfcGeometricRepresentationSubContext)
				return base.BuildStringSTEP(release) + ",*,*,*,*";
			return base.BuildStringSTEP(release) + "," + ParserSTEP.IntToString(mCoordinateSpaceDimension) + "," + ParserSTEP.DoubleOptionalToString(mPrecision) + "," +
				ParserSTEP.ObjToLinkString(mWorldCoordinateSystem) + "," + ParserSTEP.ObjToLinkString(mTrueNorth);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			int dimension = ParserSTEP.StripInt(str, ref pos, len);
			// The int.MinValue sentinel means no integer was read, so the default dimension stays.
			if (dimension != int.MinValue)
				mCoordinateSpaceDimension = dimension;
			mPrecision = ParserSTEP.StripDouble(str, ref pos, len);
			IfcAxis2Placement world = ParserIfc.StripLink<IfcAxis2Placement>(str, ref pos, len, dictionary);
			IfcDirection north = ParserIfc.StripLink<IfcDirection>(str, ref pos, len, dictionary);
			// A subcontext throws away the world system and north it read. Its own parse then
			// takes all four values from the parent once this base parse returns.
			if (!(this is IfcGeometricRepresentationSubContext))
			{
				mWorldCoordinateSystem = world;
				mTrueNorth = north;
			}
		}
	}

	/// <summary>IfcGeometricRepresentationSubContext: a view of its parent context (Body, Axis …) for a target view and scale.</summary>
	[Serializable]
	public partial class IfcGeometricRepresentationSubContext : IfcGeometricRepresentationContext
	{
		/// <summary>The usual context identifiers.</summary>
		public enum SubContextIdentifier { Annotation, Axis, Box, FootPrint, Reference, Body, Clearance, CoG, Lighting, Profile, SurveyPoints }

		/// <summary>
		/// The context this subcontext derives its coordinate space from. It is null only if
		/// nothing is set or parsed.
		/// </summary>
		internal IfcGeometricRepresentationContext mParentContext = null;
		internal double mTargetScale = double.NaN;
		internal IfcGeometricProjectionEnum mTargetView = IfcGeometricProjectionEnum.MODEL_VIEW;
		internal string mUserDefinedTargetView = "";

		internal IfcGeometricRepresentationSubContext() : base() { }
		internal IfcGeometricRepresentationSubContext(DatabaseIfc db, IfcGeometricRepresentationSubContext c, DuplicateOptions options) : base(db, c, options)
		{
			mParentContext = db.Factory.Duplicate(c.mParentContext, options);
			mTargetScale = c.mTargetScale;
			mTargetView = c.mTargetView;
			mUserDefinedTargetView = c.mUserDefinedTargetView;
		}
		/// <summary>A subcontext of a parent for an identifier (its ContextType the parent's), a model view; a plan view for the foot print and annotation.</summary>
		public IfcGeometricRepresentationSubContext(IfcGeometricRepresentationContext parent, SubContextIdentifier identifier) : base(parent)
		{
			mParentContext = parent;
			// The enum name becomes the identifier; for example, SubContextIdentifier.Body gives
			// "Body".
			mContextIdentifier = identifier.ToString();
			mContextType = parent.ContextType;
			// FootPrint and Annotation target the plan view; every other identifier keeps
			// MODEL_VIEW.
			if (identifier == SubContextIdentifier.FootPrint || identifier == SubContextIdentifier.Annotation)
				mTargetView = IfcGeometricProjectionEnum.PLAN_VIEW;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mParentContext) + "," + ParserSTEP.DoubleOptionalToString(mTargetScale) + "," +
				ParserIfc.EnumToString(mTargetView) + "," + ParserIfc.TextToString(mUserDefinedTargetView);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mParentContext = ParserIfc.StripLink<IfcGeometricRepresentationContext>(str, ref pos, len, dictionary);
			mTargetScale = ParserSTEP.StripDouble(str, ref pos, len);
			// When the value cannot be read, the parse falls back to NOTDEFINED.
			mTargetView = ParserIfc.StripEnum(str, ref pos, len, IfcGeometricProjectionEnum.NOTDEFINED);
			mUserDefinedTargetView = ParserIfc.StripText(str, ref pos, len);
			// The parent's values are copied at parse time, so later reassignments on the parent
			// do not reach this subcontext. Without a parent, the values left by the base parse
			// stay.
			if (mParentContext != null)
			{
				mCoordinateSpaceDimension = mParentContext.mCoordinateSpaceDimension;
				mPrecision = mParentContext.mPrecision;
				mWorldCoordinateSystem = mParentContext.mWorldCoordinateSystem;
				mTrueNorth = mParentContext.mTrueNorth;
			}
		}
	}

	/// <summary>The standard entities a model's geometry shares: the XY plane placement, the Z axis and the representation contexts.</summary>
	public partial class FactoryIfc
	{
		/// <summary>
		/// Created lazily on first use through its property and then reused for the whole model.
		/// </summary>
		IfcAxis2Placement3D mXYPlanePlacement;
		IfcDirection mZAxis;
		IfcGeometricRepresentationContext mModelContext;
		/// <summary>
		/// Caches one subcontext per identifier, filled by SubContext.
		/// </summary>
		readonly Dictionary<IfcGeometricRepresentationSubContext.SubContextIdentifier, IfcGeometricRepresentationSubContext> mSubContexts = new Dictionary<IfcGeometricRepresentationSubContext.SubContextIdentifier, IfcGeometricRepresentationSubContext>();

		/// <summary>The placement at the origin with the world's axes, made once per model.</summary>
		public IfcAxis2Placement3D XYPlanePlacement { get { return mXYPlanePlacement ?? (mXYPlanePlacement = new IfcAxis2Placement3D(new IfcCartesianPoint(mDatabase, 0, 0, 0))); } }
		/// <summary>The direction (0,0,1), made once per model.</summary>
		public IfcDirection ZAxis { get { return mZAxis ?? (mZAxis = new IfcDirection(mDatabase, 0, 0, 1)); } }
		/// <summary>The model's 3D "Model" context (made once, its precision the model's tolerance), in the project's contexts once there is a project.</summary>
		internal IfcGeometricRepresentationContext GeometricRepresentationContext
		{
			get
			{
				if (mModelContext == null)
					mModelContext = new IfcGeometricRepresentationContext(mDatabase, 3, mDatabase.Tolerance) { ContextType = "Model" };
				// Checked on every access. A context made before the project exists is therefore
				// added to it on the first access afterwards, and Contains stops it from being
				// added twice.
				if (mDatabase.Context != null && !mDatabase.Context.RepresentationContexts.Contains(mModelContext))
					mDatabase.Context.RepresentationContexts.Add(mModelContext);
				return mModelContext;
			}
		}
		/// <summary>The subcontext of the model context for an identifier (Body, Axis …), made once per model.</summary>
		public IfcGeometricRepresentationSubContext SubContext(IfcGeometricRepresentationSubContext.SubContextIdentifier identifier)
		{
			// Reading the model context first makes sure it exists, and is registered with any
			// project, before a subcontext is built from it.
			IfcGeometricRepresentationContext parent = GeometricRepresentationContext;
			// For example, two calls for Body return the same instance, while a call for Axis
			// builds and caches a second subcontext.
			if (!mSubContexts.TryGetValue(identifier, out IfcGeometricRepresentationSubContext sub))
				mSubContexts[identifier] = sub = new IfcGeometricRepresentationSubContext(parent, identifier);
			return sub;
		}
	}
}
