using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json.Linq;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>
	/// An IFC model: its entities by StepId, its release and model view, tolerances and units, and
	/// the project (Context). It reads and writes STEP (.ifc), zipped STEP (.ifczip) and ifcXML
	/// (.ifcxml) files.
	/// </summary>
	public partial class DatabaseIfc : DatabaseSTEP<BaseClassIfc>
	{
		const string XmlNamespaceRoot = "http://standards.buildingsmart.org/IFC/RELEASE/";
		internal ReleaseVersion mRelease = ReleaseVersion.IFC4X3;
		internal ModelView mModelView = ModelView.Ifc4X3NotAssigned;
		/// <summary>True while a file is read: entities then keep no inverse attributes of their own.</summary>
		internal bool mInitializing = false;
		/// <summary>Rooted entities made in a generated model get an owner history.</summary>
		internal bool mGenerate = false;
		internal string mXmlNamespace = XmlNamespaceRoot + "IFC4X3";
		internal double mTolerance = 0.0001, mAngleTolerance = Math.PI / 1800, mScaleSI = 1;
		internal IfcContext mContext = null;
		Dictionary<string, BaseClassIfc> mXmlEntities = new Dictionary<string, BaseClassIfc>();
		HashSet<BaseClassIfc> mXmlRead = new HashSet<BaseClassIfc>();
		Dictionary<int, BaseClassIfc> mJsonEntities = new Dictionary<int, BaseClassIfc>();

		public FactoryIfc Factory { get; }
		public ReleaseVersion Release
		{
			get { return mRelease; }
			set { mRelease = value; mXmlNamespace = XmlNamespaceRoot + SchemaName(value); }
		}
		public ModelView ModelView { get { return mModelView; } set { mModelView = value; } }
		/// <summary>Length tolerance, in the model's length unit.</summary>
		public double Tolerance { get { return mTolerance; } set { mTolerance = value; } }
		public double ToleranceAngleRadians { get { return mAngleTolerance; } set { mAngleTolerance = value; } }
		/// <summary>Metres per model length unit (from the project's units).</summary>
		public double ScaleSI { get { return mScaleSI; } }
		/// <summary>The project (or project library) the model is about.</summary>
		public IfcContext Context { get { return mContext; } }
		public IfcProject Project { get { return mContext as IfcProject; } }

		/// <summary>A new model of a release; generate gives its rooted entities an owner history.</summary>
		public DatabaseIfc(bool generate, ReleaseVersion release) : base()
		{
			Factory = new FactoryIfc(this);
			mGenerate = generate;
			Release = release;
			mModelView = release < ReleaseVersion.IFC4 ? ModelView.Ifc2x3NotAssigned : release < ReleaseVersion.IFC4X3_RC1 ? ModelView.Ifc4NotAssigned : ModelView.Ifc4X3NotAssigned;
		}
		/// <summary>A new model for a model view, in the release the view belongs to.</summary>
		public DatabaseIfc(bool generate, ModelView view) : this(generate, ReleaseOf(view)) { mModelView = view; }
		/// <summary>The model in a file (.ifc, .ifczip, .ifcxml).</summary>
		public DatabaseIfc(string path) : this(false, ReleaseVersion.IFC4X3) { ReadFile(path); }

		/// <summary>Storing an entity makes this its database.</summary>
		public override BaseClassIfc this[int index]
		{
			get { return base[index]; }
			set
			{
				base[index] = value;
				if (value != null)
					value.ModelContext = this;
			}
		}

		#region Releases and views
		internal static ReleaseVersion ReleaseOf(ModelView view)
		{
			switch (view)
			{
				case ModelView.Ifc2x3NotAssigned:
				case ModelView.Ifc2x3_CoordinationView:
					return ReleaseVersion.IFC2x3;
				case ModelView.Ifc4X3NotAssigned:
					return ReleaseVersion.IFC4X3;
				default:
					return ReleaseVersion.IFC4;
			}
		}
		/// <summary>The schema name a file of the release declares.</summary>
		internal static string SchemaName(ReleaseVersion release)
		{
			switch (release)
			{
				case ReleaseVersion.IFC2x2FINAL: return "IFC2X2_FINAL";
				case ReleaseVersion.IFC4A1:
				case ReleaseVersion.IFC4A2: return "IFC4";
				default: return release.ToString().ToUpperInvariant();
			}
		}
		static ReleaseVersion ReleaseOfSchema(string schema, ReleaseVersion otherwise)
		{
			schema = schema.Trim().ToUpperInvariant();
			foreach (ReleaseVersion release in Enum.GetValues(typeof(ReleaseVersion)).Cast<ReleaseVersion>().Reverse())
				if (schema == SchemaName(release))
					return release;
			if (schema.StartsWith("IFC4X3"))
				return ReleaseVersion.IFC4X3;
			return schema.StartsWith("IFC4") ? ReleaseVersion.IFC4 : schema.StartsWith("IFC2X3") ? ReleaseVersion.IFC2x3 : otherwise;
		}
		static string ViewDefinition(ModelView view)
		{
			switch (view)
			{
				case ModelView.Ifc2x3_CoordinationView: return "CoordinationView_V2.0";
				case ModelView.Ifc4Reference: return "ReferenceView_V1.2";
				case ModelView.Ifc4DesignTransfer: return "DesignTransferView_V1.0";
				default: return "notYetAssigned";
			}
		}
		void ReadViewDefinition(string definition)
		{
			if (definition.StartsWith("CoordinationView"))
				mModelView = ModelView.Ifc2x3_CoordinationView;
			else if (definition.StartsWith("ReferenceView"))
				mModelView = ModelView.Ifc4Reference;
			else if (definition.StartsWith("DesignTransferView"))
				mModelView = ModelView.Ifc4DesignTransfer;
			else
				mModelView = mRelease < ReleaseVersion.IFC4 ? ModelView.Ifc2x3NotAssigned : mRelease < ReleaseVersion.IFC4X3_RC1 ? ModelView.Ifc4NotAssigned : ModelView.Ifc4X3NotAssigned;
		}
		#endregion

		#region Writing
		/// <summary>
		/// Writes the model in the format of the file's extension: .ifcxml as ifcXML, .ifczip as
		/// zipped STEP, else STEP text. False when the file could not be written.
		/// </summary>
		public bool WriteFile(string path)
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				FolderPath = Path.GetDirectoryName(Path.GetFullPath(path));
				string extension = Path.GetExtension(path).ToLowerInvariant();
				if (extension == ".ifcxml")
					WriteXmlDoc().Save(path);
				else if (extension == ".ifczip")
				{
					string name = Path.GetFileNameWithoutExtension(path) + ".ifc";
					using (FileStream stream = File.Create(path))
					using (ZipArchive zip = new ZipArchive(stream, ZipArchiveMode.Create))
					using (StreamWriter writer = new StreamWriter(zip.CreateEntry(name).Open()))
						WriteSTEP(writer, name);
				}
				else
					using (StreamWriter writer = new StreamWriter(path))
						WriteSTEP(writer, Path.GetFileName(path));
				return true;
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is ArgumentException || e is NotSupportedException)
			{
				createError("Failed writing " + path + ": " + e.Message);
				return false;
			}
			finally { Thread.CurrentThread.CurrentCulture = culture; }
		}
		/// <summary>The STEP file: header, then every entity written for this release, in StepId order.</summary>
		internal void WriteSTEP(TextWriter writer, string fileName)
		{
			Assembly assembly = typeof(DatabaseIfc).Assembly;
			string system = assembly.GetName().Name + " " + assembly.GetName().Version;
			string organization = assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "";
			writer.WriteLine("ISO-10303-21;");
			writer.WriteLine("HEADER;");
			writer.WriteLine("FILE_DESCRIPTION(('ViewDefinition [" + ViewDefinition(mModelView) + "]'),'2;1');");
			writer.WriteLine("FILE_NAME('" + ParserSTEP.Encode(fileName) + "','" + DateTime.Now.ToString("s") + "',('" + ParserSTEP.Encode(Environment.UserName) + "'),('" +
				ParserSTEP.Encode(organization) + "'),'" + ParserSTEP.Encode(system) + "','" + ParserSTEP.Encode(system) + "','');");
			writer.WriteLine("FILE_SCHEMA(('" + SchemaName(mRelease) + "'));");
			writer.WriteLine("ENDSEC;");
			writer.WriteLine();
			writer.WriteLine("DATA;");
			foreach (BaseClassIfc entity in this)
			{
				string line = entity.StringSTEP(mRelease);
				if (!string.IsNullOrEmpty(line))
					writer.WriteLine(line);
			}
			writer.WriteLine("ENDSEC;");
			writer.WriteLine();
			writer.WriteLine("END-ISO-10303-21;");
		}
		/// <summary>The ifcXML document: every entity not yet written inside another, in StepId order.</summary>
		internal XmlDocument WriteXmlDoc()
		{
			XmlDocument doc = new XmlDocument();
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "UTF-8", null));
			XmlElement root = doc.CreateElement("ifcXML", mXmlNamespace);
			root.SetAttribute("xmlns:xsi", BaseClassIfc.XsiNamespace);
			doc.AppendChild(root);
			Dictionary<string, XmlElement> processed = new Dictionary<string, XmlElement>();
			foreach (BaseClassIfc entity in this)
				if (!processed.ContainsKey("i" + entity.StepId))
					root.AppendChild(entity.GetXML(doc, "", null, processed));
			return doc;
		}
		#endregion

		#region Reading
		internal void ReadFile(string path)
		{
			CultureInfo culture = Thread.CurrentThread.CurrentCulture;
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			try
			{
				FolderPath = Path.GetDirectoryName(Path.GetFullPath(path));
				string extension = Path.GetExtension(path).ToLowerInvariant();
				if (extension == ".ifczip")
				{
					using (ZipArchive zip = new ZipArchive(File.OpenRead(path), ZipArchiveMode.Read))
					{
						ZipArchiveEntry entry = zip.Entries.FirstOrDefault(x => x.Name.EndsWith(".ifc", StringComparison.OrdinalIgnoreCase))
							?? zip.Entries.FirstOrDefault(x => x.Name.EndsWith(".ifcxml", StringComparison.OrdinalIgnoreCase));
						if (entry == null)
							throw new InvalidDataException("No IFC file in " + path);
						using (Stream stream = entry.Open())
						{
							if (entry.Name.EndsWith(".ifcxml", StringComparison.OrdinalIgnoreCase))
								ReadXmlStream(stream);
							else
								using (StreamReader reader = new StreamReader(stream))
									ReadSTEP(reader.ReadToEnd());
						}
					}
				}
				else if (extension == ".ifcxml")
					using (Stream stream = File.OpenRead(path))
						ReadXmlStream(stream);
				else
					ReadSTEP(File.ReadAllText(path));
			}
			finally { Thread.CurrentThread.CurrentCulture = culture; }
		}
		void ReadXmlStream(Stream stream)
		{
			XmlDocument doc = new XmlDocument();
			doc.Load(stream);
			ReadXMLDoc(doc);
		}
		/// <summary>
		/// Reads STEP text: every entity is first created from its keyword (registered under its id),
		/// then its attributes are read and its links resolved. A link to an entity of a keyword no
		/// class reads resolves to null; what fails is recorded (createError) and reading goes on.
		/// </summary>
		internal void ReadSTEP(string text)
		{
			mInitializing = true;
			try
			{
				OriginatingFileInformation = new STEPFileInformation();
				ConcurrentDictionary<int, BaseClassIfc> dictionary = new ConcurrentDictionary<int, BaseClassIfc>();
				dictionary[0] = null;
				List<KeyValuePair<BaseClassIfc, string>> attributes = new List<KeyValuePair<BaseClassIfc, string>>();
				SortedDictionary<string, int> unknown = new SortedDictionary<string, int>();
				bool data = false;
				foreach (string record in Records(text))
				{
					if (!data)
					{
						if (record == "DATA")
							data = true;
						else
							ReadHeaderRecord(record);
						continue;
					}
					if (record == "ENDSEC")
					{
						data = false;
						continue;
					}
					ParserSTEP.SplitLine(record, out int id, out string keyword, out string attributeText);
					BaseClassIfc entity = ParserIfc.Create(keyword);
					if (entity?.GetType() == typeof(IfcStructuralLoadGroup) && mRelease < ReleaseVersion.IFC4 && ParserSTEP.SplitLineFields(attributeText).ElementAtOrDefault(5) == ".LOAD_CASE.")
						entity = new IfcStructuralLoadCase();
					dictionary[id] = entity;
					if (entity == null)
					{
						unknown.TryGetValue(keyword, out int count);
						unknown[keyword] = count + 1;
						continue;
					}
					this[id] = entity;
					attributes.Add(new KeyValuePair<BaseClassIfc, string>(entity, attributeText));
				}
				foreach (KeyValuePair<BaseClassIfc, string> pair in attributes)
				{
					int pos = 0;
					try { pair.Key.parse(pair.Value, ref pos, mRelease, pair.Value.Length, dictionary); }
					catch (Exception e) { createError("Failed reading #" + pair.Key.StepId + "= " + pair.Key.StepClassName + ": " + e.Message); }
				}
				if (unknown.Count > 0)
					createError("Entities not read (no class): " + string.Join(", ", unknown.Select(x => x.Key + " (" + x.Value + ")")));
			}
			finally { mInitializing = false; }
			FinishReading();
		}
		void FinishReading()
		{
			if (mContext == null)
				mContext = this.OfType<IfcProject>().FirstOrDefault() ?? this.OfType<IfcContext>().FirstOrDefault();
			mContext?.UnitsInContext?.InitConversionFactor();
		}
		void ReadHeaderRecord(string record)
		{
			ParserSTEP.SplitLine(record, out int id, out string keyword, out string attributes);
			List<string> fields = ParserSTEP.SplitLineFields(attributes);
			if (fields.Count == 0)
				return;
			if (keyword == "FILE_SCHEMA")
				Release = ReleaseOfSchema(ParserSTEP.SplitLineFields(fields[0].Trim('(', ')')).FirstOrDefault()?.Trim('\'') ?? "", mRelease);
			else if (keyword == "FILE_DESCRIPTION")
			{
				foreach (string description in ParserSTEP.SplitLineFields(fields[0].Trim('(', ')')).Select(x => x.Trim('\'')))
				{
					int open = description.IndexOf('['), close = description.IndexOf(']');
					if (description.StartsWith("ViewDefinition") && open > 0 && close > open)
						ReadViewDefinition(description.Substring(open + 1, close - open - 1).Trim());
				}
			}
			else if (keyword == "FILE_NAME" && fields.Count > 5)
				OriginatingFileInformation.OriginatingSystem = ParserSTEP.Decode(fields[5].Trim('\''));
		}
		/// <summary>The statements of STEP text, split at semicolons outside strings, without comments.</summary>
		static IEnumerable<string> Records(string text)
		{
			StringBuilder record = new StringBuilder();
			bool inString = false;
			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (inString)
				{
					record.Append(c);
					if (c == '\'')
						inString = false;
				}
				else if (c == '\'')
				{
					inString = true;
					record.Append(c);
				}
				else if (c == '/' && i + 1 < text.Length && text[i + 1] == '*')
				{
					int end = text.IndexOf("*/", i + 2, StringComparison.Ordinal);
					i = end < 0 ? text.Length : end + 1;
				}
				else if (c == ';')
				{
					string s = record.ToString().Trim();
					record.Clear();
					if (s.Length > 0)
						yield return s;
				}
				else if (c != '\r' && c != '\n')
					record.Append(c);
			}
		}

		/// <summary>
		/// Reads an ifcXML document: every element with an id is first created from its type (and
		/// registered under the id's number), then read; references ("ref") resolve to them.
		/// </summary>
		public void ReadXMLDoc(XmlDocument doc)
		{
			XmlElement root = doc.DocumentElement;
			if (root == null)
				return;
			mInitializing = true;
			try
			{
				if (root.NamespaceURI.StartsWith(XmlNamespaceRoot))
					Release = ReleaseOfSchema(root.NamespaceURI.Substring(XmlNamespaceRoot.Length), mRelease);
				List<XmlElement> elements = root.GetElementsByTagName("*").OfType<XmlElement>().Where(x => x.HasAttribute("id")).ToList();
				foreach (XmlElement element in elements)
				{
					BaseClassIfc entity = ParserIfc.Create(XmlTypeName(element));
					if (entity == null)
						continue;
					string id = element.GetAttribute("id");
					if (id.Length > 1 && int.TryParse(id.Substring(1), NumberStyles.Integer, CultureInfo.InvariantCulture, out int stepId) && this[stepId] == null)
						this[stepId] = entity;
					else
						Add(entity);
					mXmlEntities[id] = entity;
				}
				foreach (XmlElement element in root.ChildNodes.OfType<XmlElement>().Concat(elements))
				{
					try { ParseXml<BaseClassIfc>(element); }
					catch (Exception e) { createError("Failed reading " + element.LocalName + " " + element.GetAttribute("id") + ": " + e.Message); }
				}
			}
			finally { mInitializing = false; }
			FinishReading();
		}
		static string XmlTypeName(XmlElement element)
		{
			string type = element.GetAttribute("type", BaseClassIfc.XsiNamespace);
			return string.IsNullOrEmpty(type) ? element.LocalName : type.Substring(type.IndexOf(':') + 1);
		}
		/// <summary>
		/// The entity an element stands for: the one its id or ref names, else a new one of its type
		/// (or of T); read from the element the first time.
		/// </summary>
		public T ParseXml<T>(XmlElement element) where T : BaseClassIfc
		{
			if (element == null)
				return null;
			string reference = element.GetAttribute("ref");
			if (!string.IsNullOrEmpty(reference))
				return mXmlEntities.TryGetValue(reference, out BaseClassIfc referenced) ? referenced as T : null;
			string id = element.GetAttribute("id");
			if (string.IsNullOrEmpty(id) || !mXmlEntities.TryGetValue(id, out BaseClassIfc entity))
			{
				entity = ParserIfc.Create(XmlTypeName(element));
				if (entity == null && !typeof(T).IsAbstract)
					entity = ParserIfc.Create(typeof(T).Name);
				if (entity == null)
					return null;
				Add(entity);
				if (!string.IsNullOrEmpty(id))
					mXmlEntities[id] = entity;
			}
			if (mXmlRead.Add(entity))
				entity.ReadXml(element);
			return entity as T;
		}

		/// <summary>An entity from its JSON object (see BaseClassIfc.getJson); a "href" names one read before.</summary>
		public T ParseJsonObject<T>(JObject obj) where T : BaseClassIfc
		{
			if (obj == null)
				return null;
			JToken href = obj["href"];
			if (href != null)
				return mJsonEntities.TryGetValue(href.Value<int>(), out BaseClassIfc referenced) ? referenced as T : null;
			BaseClassIfc entity = ParserIfc.Create(obj["type"]?.ToString() ?? typeof(T).Name);
			if (entity == null)
				return null;
			Add(entity);
			JToken id = obj["id"];
			if (id != null)
				mJsonEntities[id.Value<int>()] = entity;
			entity.SetFromJson(obj);
			return entity as T;
		}
		public List<T> ExtractJsonArray<T>(JArray array) where T : BaseClassIfc
		{
			if (array == null)
				return new List<T>();
			return array.OfType<JObject>().Select(x => ParseJsonObject<T>(x)).Where(x => x != null).ToList();
		}
		#endregion

		#region Comparing revisions
		/// <summary>
		/// What this model (the revised one) changes against a reference: a new model holding a
		/// copy of each rooted entity that is new or changed (owner history ADDED or MODIFIED), of
		/// each one the reference has and this model lacks (DELETED), and of the rooted entities
		/// these link to (NOCHANGE); null when nothing differs.
		/// Rooted entities are matched by GlobalId and compared by their attributes, following links
		/// to unrooted entities.
		/// </summary>
		public DatabaseIfc CalculateDiff(DatabaseIfc reference)
		{
			Dictionary<string, IfcRoot> referenceRoots = new Dictionary<string, IfcRoot>();
			foreach (IfcRoot root in reference.OfType<IfcRoot>())
				referenceRoots[root.GlobalId] = root;
			Dictionary<BaseClassIfc, string> signatures = new Dictionary<BaseClassIfc, string>();
			List<KeyValuePair<IfcRoot, IfcChangeActionEnum>> changes = new List<KeyValuePair<IfcRoot, IfcChangeActionEnum>>();
			HashSet<string> revisedIds = new HashSet<string>();
			foreach (IfcRoot root in this.OfType<IfcRoot>())
			{
				revisedIds.Add(root.GlobalId);
				if (!referenceRoots.TryGetValue(root.GlobalId, out IfcRoot old))
					changes.Add(new KeyValuePair<IfcRoot, IfcChangeActionEnum>(root, IfcChangeActionEnum.ADDED));
				else if (Signature(root, signatures) != Signature(old, signatures))
					changes.Add(new KeyValuePair<IfcRoot, IfcChangeActionEnum>(root, IfcChangeActionEnum.MODIFIED));
			}
			List<IfcRoot> deleted = referenceRoots.Values.Where(x => !revisedIds.Contains(x.GlobalId)).ToList();
			if (changes.Count == 0 && deleted.Count == 0)
				return null;
			DatabaseIfc diff = new DatabaseIfc(false, mRelease) { mModelView = mModelView, mTolerance = mTolerance, mAngleTolerance = mAngleTolerance };
			DuplicateOptions options = new DuplicateOptions(mTolerance) { DuplicateDownstream = false };
			Dictionary<IfcChangeActionEnum, IfcOwnerHistory> histories = new Dictionary<IfcChangeActionEnum, IfcOwnerHistory>();
			// owner histories are not copied: each copy gets the diff's own
			foreach (IfcOwnerHistory history in this.OfType<IfcOwnerHistory>().Concat(reference.OfType<IfcOwnerHistory>()))
				diff.Factory.mDuplicateMapping[history] = null;
			foreach (KeyValuePair<IfcRoot, IfcChangeActionEnum> change in changes)
				Mark(diff.Factory.Duplicate(change.Key, options), change.Value, histories);
			// a deleted entity's links to entities the revised model keeps lead to their copies already made
			foreach (IfcRoot root in this.OfType<IfcRoot>())
				if (referenceRoots.TryGetValue(root.GlobalId, out IfcRoot old) && diff.Factory.mDuplicateMapping.TryGetValue(root, out BaseClassIfc copy))
					diff.Factory.mDuplicateMapping[old] = copy;
			foreach (IfcRoot old in deleted)
				Mark(diff.Factory.Duplicate(old, options), IfcChangeActionEnum.DELETED, histories);
			// what the copies link to came along unchanged
			foreach (IfcRoot root in diff.OfType<IfcRoot>().Where(x => x.OwnerHistory == null).ToList())
				Mark(root, IfcChangeActionEnum.NOCHANGE, histories);
			diff.mScaleSI = mScaleSI;
			return diff;
		}
		static void Mark(IfcRoot copy, IfcChangeActionEnum action, Dictionary<IfcChangeActionEnum, IfcOwnerHistory> histories)
		{
			if (!histories.TryGetValue(action, out IfcOwnerHistory history))
				histories[action] = history = new IfcOwnerHistory(copy.ModelContext, action);
			copy.OwnerHistory = history;
		}
		/// <summary>An entity's attributes with each link replaced by the linked entity's GlobalId (rooted) or signature.</summary>
		static string Signature(BaseClassIfc entity, Dictionary<BaseClassIfc, string> signatures)
		{
			if (entity == null)
				return "$";
			if (signatures.TryGetValue(entity, out string signature))
				return signature;
			signatures[entity] = "#";
			string attributes = entity.StringSTEP(entity.ModelContext.Release);
			int start = attributes.IndexOf('(');
			StringBuilder sb = new StringBuilder(entity.StepClassName);
			bool inString = false;
			for (int i = start < 0 ? attributes.Length : start; i < attributes.Length; i++)
			{
				char c = attributes[i];
				if (c == '\'')
					inString = !inString;
				if (inString || c != '#')
				{
					sb.Append(c);
					continue;
				}
				int end = i + 1;
				while (end < attributes.Length && char.IsDigit(attributes[end]))
					end++;
				BaseClassIfc linked = entity.ModelContext[int.Parse(attributes.Substring(i + 1, end - i - 1), CultureInfo.InvariantCulture)];
				sb.Append(linked is IfcRoot root ? "{" + root.GlobalId + "}" : "{" + Signature(linked, signatures) + "}");
				i = end - 1;
			}
			return signatures[entity] = sb.ToString();
		}
		#endregion
	}
}
