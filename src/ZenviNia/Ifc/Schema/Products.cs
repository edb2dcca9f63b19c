/*
 * Models the IFC products that sit in a building model: objects with a placement and a shape,
 * physical elements with a tag, features that change other elements, and spatial elements such as
 * buildings that hold other products. Every level overrides the same members (STEP text building
 * and parsing, XML writing and reading, duplication, disposal and extraction) by calling its base
 * first and then adding or consuming its own attributes. Attribute order in the STEP string
 * therefore follows the inheritance chain from IfcProduct down to IfcBuilding. A product's
 * placement keeps a back list of the products it places. Spatial containment goes through
 * relationship objects, which disposal and extraction walk to reach the contained products.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcProduct: an object placed in space (ObjectPlacement), with a shape (Representation).</summary>
	[Serializable]
	public abstract partial class IfcProduct : IfcObject
	{
		/// <summary>
		/// The placement that locates this product. Assign it through ObjectPlacement rather than
		/// this field, so the placement's mPlacesObject list stays in step with it.
		/// </summary>
		internal IfcObjectPlacement mObjectPlacement = null;
		/// <summary>
		/// The product's shape. It is a plain field with no back link, so the constructors and
		/// parse assign it directly.
		/// </summary>
		internal IfcProductDefinitionShape mRepresentation = null;
		/// <summary>
		/// The containment relationship that holds this product, if there is one. DisposeWorker
		/// uses it to detach the product from that relationship's RelatedElements.
		/// </summary>
		internal IfcRelContainedInSpatialStructure mContainedInStructure = null;

		public IfcObjectPlacement ObjectPlacement
		{
			get { return mObjectPlacement; }
			// The old placement drops this product before the new one takes it, so the product is
			// listed only under its current placement. A null on either side is skipped by the ?.
			// calls, which means assigning null simply unlinks the product.
			set
			{
				mObjectPlacement?.mPlacesObject.Remove(this);
				mObjectPlacement = value;
				value?.mPlacesObject.Add(this);
			}
		}
		public IfcProductDefinitionShape Representation { get { return mRepresentation; } set { mRepresentation = value; } }

		protected IfcProduct() : base() { }
		protected IfcProduct(DatabaseIfc db) : base(db) { }
		protected IfcProduct(DatabaseIfc db, IfcProduct p, DuplicateOptions options) : base(db, p, options)
		{
			// The placement goes through the property so that the duplicated placement lists the
			// copy rather than the source product; the representation is duplicated the same way
			// but needs no back link.
			ObjectPlacement = db.Factory.Duplicate(p.mObjectPlacement, options);
			mRepresentation = db.Factory.Duplicate(p.mRepresentation, options);
		}
		/// <summary>A product placed in host (contained in a spatial element, else aggregated).</summary>
		protected IfcProduct(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host.ModelContext)
		{
			ObjectPlacement = placement;
			mRepresentation = representation;
			// AddElement is virtual, so the host decides how the product is attached
			// (IfcSpatialElement contains it or aggregates it). It runs last, after placement and
			// representation are already set on the new product.
			host.AddElement(this);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// ObjectPlacement and then Representation are written as STEP links after the
			// inherited attributes; parse must read them back in exactly this order.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mObjectPlacement) + "," + ParserSTEP.ObjToLinkString(mRepresentation);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// The fields are read in the order BuildStringSTEP writes them. The placement goes
			// through the property so that the back link is already made while the file is being
			// parsed.
			ObjectPlacement = ParserIfc.StripLink<IfcObjectPlacement>(str, ref pos, len, dictionary);
			mRepresentation = ParserIfc.StripLink<IfcProductDefinitionShape>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			AppendXml(xml, "ObjectPlacement", mObjectPlacement, processed);
			AppendXml(xml, "Representation", mRepresentation, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// As in parse, the placement is set through the property, so a product read from XML
			// is listed under its placement.
			ObjectPlacement = ReadXmlEntity<IfcObjectPlacement>(xml, "ObjectPlacement");
			mRepresentation = ReadXmlEntity<IfcProductDefinitionShape>(xml, "Representation");
		}
		/// <summary>Also takes the product out of the spatial element containing it and off its placement.</summary>
		protected override bool DisposeWorker(bool children)
		{
			// The product first leaves the relationship that contains it. Clearing ObjectPlacement
			// then also removes it from the placement's mPlacesObject list, and only after both
			// does the base disposal run.
			if (mContainedInStructure != null)
				Detach(mContainedInStructure, mContainedInStructure.RelatedElements);
			ObjectPlacement = null;
			return base.DisposeWorker(children);
		}
		protected override List<T> Extract<T>(Type type)
		{
			// Whatever the representation yields of type T is added to what the base found; a
			// product with no representation adds nothing.
			List<T> result = base.Extract<T>(type);
			if (mRepresentation != null)
				result.AddRange(mRepresentation.Extract<T>());
			return result;
		}
	}

	/// <summary>IfcElement: a physical part of a built facility, with a Tag (e.g. its mark).</summary>
	[Serializable]
	public abstract partial class IfcElement : IfcProduct
	{
		/// <summary>
		/// The Tag setter turns null into "", while parse and ReadXml assign the parsed text
		/// directly.
		/// </summary>
		internal string mTag = "";
		public string Tag { get { return mTag; } set { mTag = value ?? ""; } }

		protected IfcElement() : base() { }
		protected IfcElement(DatabaseIfc db) : base(db) { }
		protected IfcElement(DatabaseIfc db, IfcElement e, DuplicateOptions options) : base(db, e, options) { mTag = e.mTag; }
		protected IfcElement(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { }
		/// <summary>
		/// The tag is written as STEP text after all of the product's attributes.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mTag); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mTag = ParserIfc.StripText(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "Tag", mTag);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// XmlElement.GetAttribute returns "" when the attribute is missing, so an absent Tag
			// reads as an empty tag.
			mTag = xml.GetAttribute("Tag");
		}
	}

	/// <summary>IfcFeatureElement: a feature that changes the shape of an element (an opening, a chamfer …).</summary>
	[Serializable]
	public abstract partial class IfcFeatureElement : IfcElement
	{
		protected IfcFeatureElement() : base() { }
		protected IfcFeatureElement(DatabaseIfc db, IfcFeatureElement e, DuplicateOptions options) : base(db, e, options) { }
	}

	/// <summary>IfcFeatureElementSubtraction: a feature that removes material.</summary>
	[Serializable]
	public abstract partial class IfcFeatureElementSubtraction : IfcFeatureElement
	{
		protected IfcFeatureElementSubtraction() : base() { }
		protected IfcFeatureElementSubtraction(DatabaseIfc db, IfcFeatureElementSubtraction e, DuplicateOptions options) : base(db, e, options) { }
	}

	/// <summary>
	/// IfcSpatialElement: a space in which products are placed (site, building, storey …), with a
	/// LongName; ContainsElements holds the relationships that contain its elements.
	/// </summary>
	[Serializable]
	public abstract partial class IfcSpatialElement : IfcProduct
	{
		internal string mLongName = "";
		/// <summary>
		/// The relationships that contain this element's products. AddElement puts new products
		/// into the first relationship, and disposal and extraction walk every relationship.
		/// </summary>
		internal SET<IfcRelContainedInSpatialStructure> mContainsElements = new SET<IfcRelContainedInSpatialStructure>();

		public SET<IfcRelContainedInSpatialStructure> ContainsElements { get { return mContainsElements; } }

		protected IfcSpatialElement() : base() { }
		protected IfcSpatialElement(DatabaseIfc db) : base(db) { }
		/// <summary>DuplicateDownstream also copies the elements it contains.</summary>
		protected IfcSpatialElement(DatabaseIfc db, IfcSpatialElement e, DuplicateOptions options) : base(db, e, options)
		{
			mLongName = e.mLongName;
			// The contained products are copied only for a downstream duplicate. The loop runs
			// over a snapshot of the source list, so a duplication that changes that collection
			// cannot break the enumeration.
			if (options.DuplicateDownstream)
				foreach (IfcRelContainedInSpatialStructure rel in e.mContainsElements.ToList())
					db.Factory.Duplicate(rel, options);
		}
		protected IfcSpatialElement(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { }
		/// <summary>A spatial element aggregates spatial elements and contains other products.</summary>
		internal override void AddElement(IfcProduct product)
		{
			// Spatial children are aggregated rather than contained. Any other product goes into
			// the first containment relationship. A new IfcRelContainedInSpatialStructure, given
			// this element and the product, is made only while mContainsElements is empty; after
			// that, later products join mContainsElements[0].RelatedElements.
			if (product is IfcSpatialElement)
				AddAggregated(product);
			else if (mContainsElements.Count == 0)
				new IfcRelContainedInSpatialStructure(this, product);
			else
				mContainsElements[0].RelatedElements.Add(product);
		}
		/// <summary>children also removes the elements it contains.</summary>
		protected override bool DisposeWorker(bool children)
		{
			// With children set, each contained product (nulls skipped) is disposed before the
			// element itself. The list is a snapshot because IfcProduct.DisposeWorker detaches
			// each product from RelatedElements while the loop runs.
			if (children)
				foreach (IfcProduct product in mContainsElements.SelectMany(x => x.RelatedElements).Where(x => x != null).ToList())
					product.Dispose(true);
			return base.DisposeWorker(children);
		}
		/// <summary>
		/// LongName follows the product attributes as STEP text.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mLongName); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mLongName = ParserIfc.StripText(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "LongName", mLongName);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mLongName = xml.GetAttribute("LongName");
		}
		protected override List<T> Extract<T>(Type type)
		{
			List<T> result = base.Extract<T>(type);
			// Adds what each contained product extracts of type T, skipping null entries, on top
			// of the element's own results.
			foreach (IfcProduct product in mContainsElements.SelectMany(x => x.RelatedElements).Where(x => x != null))
				result.AddRange(product.Extract<T>());
			return result;
		}
	}

	/// <summary>IfcSpatialStructureElement: a spatial element of the building's hierarchy, whole or part (CompositionType).</summary>
	[Serializable]
	public abstract partial class IfcSpatialStructureElement : IfcSpatialElement
	{
		/// <summary>
		/// Defaults to ELEMENT; parse and ReadXml also fall back to ELEMENT when the value is
		/// missing or unreadable.
		/// </summary>
		internal IfcElementCompositionEnum mCompositionType = IfcElementCompositionEnum.ELEMENT;

		protected IfcSpatialStructureElement() : base() { }
		protected IfcSpatialStructureElement(DatabaseIfc db) : base(db) { }
		protected IfcSpatialStructureElement(DatabaseIfc db, IfcSpatialStructureElement e, DuplicateOptions options) : base(db, e, options) { mCompositionType = e.mCompositionType; }
		protected IfcSpatialStructureElement(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { }
		protected override string BuildStringSTEP(ReleaseVersion release) { return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(mCompositionType); }
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mCompositionType = ParserIfc.StripEnum(str, ref pos, len, IfcElementCompositionEnum.ELEMENT);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			// The enum name is written in lower case in XML.
			xml.SetAttribute("CompositionType", mCompositionType.ToString().ToLowerInvariant());
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mCompositionType = ReadXmlEnum(xml, "CompositionType", IfcElementCompositionEnum.ELEMENT);
		}
	}

	/// <summary>IfcBuilding: a building, with the elevations of its reference height and of the terrain (NaN when unset).</summary>
	[Serializable]
	public partial class IfcBuilding : IfcSpatialStructureElement
	{
		/// <summary>
		/// NaN means unset. BuildStringSTEP writes both values through DoubleOptionalToString, and
		/// XmlDouble handles them the same way for XML.
		/// </summary>
		internal double mElevationOfRefHeight = double.NaN, mElevationOfTerrain = double.NaN;
		internal BaseClassIfc mBuildingAddress = null;

		public double ElevationOfRefHeight { get { return mElevationOfRefHeight; } set { mElevationOfRefHeight = value; } }

		internal IfcBuilding() : base() { }
		/// <summary>
		/// Name is set after the base constructor has registered the building with db.
		/// </summary>
		public IfcBuilding(DatabaseIfc db, string name) : base(db) { Name = name; }
		internal IfcBuilding(DatabaseIfc db, IfcBuilding b, DuplicateOptions options) : base(db, b, options)
		{
			mElevationOfRefHeight = b.mElevationOfRefHeight;
			mElevationOfTerrain = b.mElevationOfTerrain;
			// The address may be any entity, so the factory duplicates it without a type check.
			mBuildingAddress = db.Factory.Duplicate(b.mBuildingAddress, options);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Reference height, terrain elevation and the address link follow CompositionType;
			// parse reads them in this same order.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.DoubleOptionalToString(mElevationOfRefHeight) + "," + ParserSTEP.DoubleOptionalToString(mElevationOfTerrain) + "," +
				ParserSTEP.ObjToLinkString(mBuildingAddress);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mElevationOfRefHeight = ParserSTEP.StripDouble(str, ref pos, len);
			mElevationOfTerrain = ParserSTEP.StripDouble(str, ref pos, len);
			mBuildingAddress = ParserIfc.StripLink<BaseClassIfc>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "ElevationOfRefHeight", XmlDouble(mElevationOfRefHeight));
			setAttribute(xml, "ElevationOfTerrain", XmlDouble(mElevationOfTerrain));
			AppendXml(xml, "BuildingAddress", mBuildingAddress, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mElevationOfRefHeight = ReadXmlDouble(xml, "ElevationOfRefHeight");
			mElevationOfTerrain = ReadXmlDouble(xml, "ElevationOfTerrain");
			mBuildingAddress = ReadXmlEntity<BaseClassIfc>(xml, "BuildingAddress");
		}
	}
}
