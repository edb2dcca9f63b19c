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
		internal HashSet<IfcProduct> mPlacesObject = new HashSet<IfcProduct>();
		public HashSet<IfcProduct> PlacesObject { get { return mPlacesObject; } }

		protected IfcObjectPlacement() : base() { }
		protected IfcObjectPlacement(DatabaseIfc db) : base(db) { }
		protected IfcObjectPlacement(DatabaseIfc db, IfcObjectPlacement p, DuplicateOptions options) : base(db, p) { }
	}

	/// <summary>IfcProductRepresentation: a product's representations, with a name and a description.</summary>
	[Serializable]
	public abstract partial class IfcProductRepresentation : BaseClassIfc
	{
		internal string mName = "", mDescription = "";
		internal LIST<BaseClassIfc> mRepresentations = new LIST<BaseClassIfc>();

		public string Name { get { return mName; } set { mName = value ?? ""; } }
		public string Description { get { return mDescription; } set { mDescription = value ?? ""; } }
		public LIST<BaseClassIfc> Representations { get { return mRepresentations; } }

		protected IfcProductRepresentation() : base() { }
		protected IfcProductRepresentation(DatabaseIfc db) : base(db) { }
		protected IfcProductRepresentation(DatabaseIfc db, IfcProductRepresentation r, DuplicateOptions options) : base(db, r)
		{
			mName = r.mName;
			mDescription = r.mDescription;
			mRepresentations.AddRange(r.mRepresentations.Where(x => x != null).Select(x => db.Factory.Duplicate(x, options)));
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName) + "," + ParserIfc.TextToString(mDescription) + "," +
				"(" + string.Join(",", mRepresentations.Where(x => x != null).Select(x => "#" + x.StepId)) + ")";
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
			mDescription = ParserIfc.StripText(str, ref pos, len);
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
	}
}
