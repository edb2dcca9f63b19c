using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>
	/// Base of every IFC entity. A constructor given a database (directly or through another
	/// entity's ModelContext) registers the entity there under the next StepId; the parameterless
	/// constructors are the reader's and register nothing. Each subclass writes its own attributes
	/// after its base class's, in schema order (BuildStringSTEP: base + "," + attribute …), reads
	/// them back in the same order (parse), and may add them to ifcXML (WriteXml/ReadXml) and JSON
	/// (setJSON/SetFromJson). A copy constructor (DatabaseIfc db, X source, DuplicateOptions options)
	/// serves FactoryIfc.Duplicate.
	/// </summary>
	[Serializable]
	public abstract partial class BaseClassIfc : STEPEntity, IBaseClassIfc
	{
		internal const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

		/// <summary>The database the entity is registered in.</summary>
		public DatabaseIfc ModelContext { get; internal set; }

		protected BaseClassIfc() : base() { initialize(); }
		protected BaseClassIfc(DatabaseIfc db) : this()
		{
			if (db != null)
				db.Add(this);
		}
		/// <summary>A copy of e registered in db; later references to e duplicated into db find this copy.</summary>
		protected BaseClassIfc(DatabaseIfc db, BaseClassIfc e) : this(db)
		{
			if (db != null && e != null)
				db.Factory.mDuplicateMapping[e] = this;
		}
		/// <summary>Runs in every constructor, before the subclass's constructor body.</summary>
		protected virtual void initialize() { }

		#region STEP
		static readonly ConcurrentDictionary<Tuple<Type, ReleaseVersion>, string> mClassNames = new ConcurrentDictionary<Tuple<Type, ReleaseVersion>, string>();
		/// <summary>
		/// The keyword: the name of the entity's class, or of the nearest base class its model's
		/// release has when the class came later (VersionAdded).
		/// </summary>
		public override string StepClassName
		{
			get
			{
				ReleaseVersion release = ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.mRelease;
				return mClassNames.GetOrAdd(Tuple.Create(GetType(), release), key =>
				{
					Type type = key.Item1;
					while (type.BaseType != typeof(BaseClassIfc) && type.GetCustomAttribute<VersionAddedAttribute>(false) is VersionAddedAttribute added && added.Release > key.Item2)
						type = type.BaseType;
					return type.Name.ToUpperInvariant();
				});
			}
		}
		/// <summary>The attributes for a release; "" leaves the entity out of a file of that release.</summary>
		protected virtual string BuildStringSTEP(ReleaseVersion release) { return ""; }
		protected override string BuildStringSTEP() { return BuildStringSTEP(ModelContext == null ? ReleaseVersion.IFC4X3 : ModelContext.Release); }
		internal string StringSTEP(ReleaseVersion release) { return StringSTEP(BuildStringSTEP(release)); }
		/// <summary>
		/// Reads the entity's attributes from str (the text between the parentheses) starting at
		/// pos, in the order BuildStringSTEP writes them; links are found in dictionary.
		/// </summary>
		internal virtual void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary) { }
		#endregion

		#region XML
		/// <summary>Adds the entity's attributes (XML attributes) and references (child elements) to xml.</summary>
		internal virtual void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed) { }
		/// <summary>Reads what WriteXml wrote.</summary>
		internal virtual void ReadXml(XmlElement xml) { }
		/// <summary>
		/// The entity as an element: named by its type, or by name with the type in xsi:type. The
		/// first time the entity is written in full with its id; after that it is a reference.
		/// </summary>
		internal XmlElement GetXML(XmlDocument doc, string name, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			string typeName = ParserIfc.TypeName(StepClassName, GetType());
			string ns = ModelContext == null ? "" : ModelContext.mXmlNamespace;
			XmlElement element = doc.CreateElement(string.IsNullOrEmpty(name) ? typeName : name, ns);
			if (!string.IsNullOrEmpty(name))
				element.SetAttribute("type", XsiNamespace, typeName);
			string id = "i" + StepId;
			if (processed.ContainsKey(id))
			{
				element.SetAttribute("ref", id);
				element.SetAttribute("nil", XsiNamespace, "true");
				return element;
			}
			element.SetAttribute("id", id);
			processed[id] = element;
			WriteXml(element, host, processed);
			return element;
		}
		/// <summary>Sets an XML attribute unless the value is empty.</summary>
		internal void setAttribute(XmlElement xml, string name, string value)
		{
			if (!string.IsNullOrEmpty(value))
				xml.SetAttribute(name, value);
		}
		internal static string XmlDouble(double value) { return double.IsNaN(value) ? "" : value.ToString("R", CultureInfo.InvariantCulture); }
		/// <summary>A real XML attribute; NaN when it is absent.</summary>
		internal static double ReadXmlDouble(XmlElement xml, string name)
		{
			return double.TryParse(xml.GetAttribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : double.NaN;
		}
		/// <summary>An enumeration XML attribute (any case); otherwise when it is absent or unknown.</summary>
		internal static T ReadXmlEnum<T>(XmlElement xml, string name, T otherwise) where T : struct
		{
			return Enum.TryParse(xml.GetAttribute(name), true, out T value) ? value : otherwise;
		}
		/// <summary>Appends a child element named by the attribute holding the entity (nothing for null).</summary>
		internal void AppendXml(XmlElement xml, string attributeName, BaseClassIfc entity, Dictionary<string, XmlElement> processed)
		{
			if (entity != null)
				xml.AppendChild(entity.GetXML(xml.OwnerDocument, attributeName, this, processed));
		}
		/// <summary>Appends a child element named by the attribute holding the entities, one element each.</summary>
		internal void AppendXml<T>(XmlElement xml, string attributeName, IEnumerable<T> entities, Dictionary<string, XmlElement> processed) where T : IBaseClassIfc
		{
			List<BaseClassIfc> list = entities.OfType<BaseClassIfc>().ToList();
			if (list.Count == 0)
				return;
			XmlElement collection = xml.OwnerDocument.CreateElement(attributeName, ModelContext.mXmlNamespace);
			foreach (BaseClassIfc entity in list)
				collection.AppendChild(entity.GetXML(xml.OwnerDocument, "", this, processed));
			xml.AppendChild(collection);
		}
		/// <summary>The entities held by a child element of xml named like the attribute.</summary>
		internal List<T> ReadXmlList<T>(XmlElement xml, string attributeName) where T : BaseClassIfc
		{
			List<T> result = new List<T>();
			foreach (XmlElement child in xml.ChildNodes.OfType<XmlElement>().Where(x => x.LocalName == attributeName))
				result.AddRange(child.ChildNodes.OfType<XmlElement>().Select(x => ModelContext.ParseXml<T>(x)).Where(x => x != null));
			return result;
		}
		/// <summary>The entity held by a child element of xml named like the attribute, null when there is none.</summary>
		internal T ReadXmlEntity<T>(XmlElement xml, string attributeName) where T : BaseClassIfc
		{
			XmlElement child = xml.ChildNodes.OfType<XmlElement>().FirstOrDefault(x => x.LocalName == attributeName);
			return child == null ? null : ModelContext.ParseXml<T>(child);
		}
		#endregion

		#region JSON
		public class SetJsonOptions
		{
			internal HashSet<BaseClassIfc> Encountered = new HashSet<BaseClassIfc>();
			public SetJsonOptions() { }
		}
		/// <summary>The entity as a JSON object; an entity met before in the same options is only referenced ("href").</summary>
		public JObject getJson(BaseClassIfc host, SetJsonOptions options)
		{
			JObject obj = new JObject();
			if (!options.Encountered.Add(this))
			{
				obj["href"] = StepId;
				return obj;
			}
			obj["type"] = ParserIfc.TypeName(StepClassName, GetType());
			obj["id"] = StepId;
			setJSON(obj, host, options);
			return obj;
		}
		/// <summary>Adds the entity's attributes to obj.</summary>
		protected virtual void setJSON(JObject obj, BaseClassIfc host, SetJsonOptions options) { }
		/// <summary>Reads what setJSON wrote.</summary>
		internal virtual void SetFromJson(JObject obj) { }
		/// <summary>A number read from JSON; NaN when it is absent.</summary>
		protected static double extractDouble(JToken token) { return token == null || token.Type == JTokenType.Null ? double.NaN : token.Value<double>(); }
		internal void setAttribute(JObject obj, string name, string value)
		{
			if (!string.IsNullOrEmpty(value))
				obj[name] = value;
		}
		protected void createArray<T>(JObject obj, string name, IEnumerable<T> items, BaseClassIfc host, SetJsonOptions options) where T : IBaseClassIfc
		{
			JArray array = new JArray(items.Where(x => x != null).Select(x => x.getJson(host, options)));
			if (array.Count > 0)
				obj[name] = array;
		}
		#endregion

		#region Inverse attributes
		/// <summary>Keeps an inverse set: each T added to the collection gets self in inverse(item), each one removed loses it.</summary>
		internal static void keepInverse<T, R>(INotifyCollectionChanged collection, R self, Func<T, ICollection<R>> inverse)
		{
			collection.CollectionChanged += (sender, e) =>
			{
				if (e.NewItems != null)
					foreach (T item in e.NewItems.OfType<T>())
						inverse(item).Add(self);
				if (e.OldItems != null)
					foreach (T item in e.OldItems.OfType<T>())
						inverse(item).Remove(self);
			};
		}
		/// <summary>Keeps a single inverse: each T added to the collection gets self (set), each one removed that still has it (get) gets null.</summary>
		internal static void keepInverse<T, R>(INotifyCollectionChanged collection, R self, Func<T, R> get, Action<T, R> set) where R : class
		{
			collection.CollectionChanged += (sender, e) =>
			{
				if (e.NewItems != null)
					foreach (T item in e.NewItems.OfType<T>())
						set(item, self);
				if (e.OldItems != null)
					foreach (T item in e.OldItems.OfType<T>().Where(x => get(x) == self))
						set(item, null);
			};
		}
		#endregion

		#region Duplicate, dispose, extract
		/// <summary>
		/// An instance FactoryIfc.Duplicate uses instead of a plain copy (e.g. one shared by
		/// identical entities); null for none.
		/// </summary>
		internal virtual BaseClassIfc DuplicateOrReuse(DatabaseIfc db, DuplicateOptions options) { return null; }
		/// <summary>Removes the entity from its database; children asks subclasses to remove what only it uses.</summary>
		public bool Dispose(bool children) { return DisposeWorker(children); }
		protected virtual bool DisposeWorker(bool children)
		{
			if (ModelContext != null && ModelContext[StepId] == this)
				ModelContext[StepId] = null;
			return true;
		}
		/// <summary>This entity and those it is made of (decomposition, containment, representation) that are T.</summary>
		public List<T> Extract<T>() where T : IBaseClassIfc { return Extract<T>(typeof(T)); }
		protected virtual List<T> Extract<T>(Type type) where T : IBaseClassIfc
		{
			List<T> result = new List<T>();
			if (this is T t)
				result.Add(t);
			return result;
		}
		#endregion
	}
}
