/*
 * Actor and application entities of the IFC schema: people, organisations, a person paired with an
 * organisation, and the application with its developer organisation. Each class keeps its
 * attributes in internal fields and carries them through four paths that must agree. A duplicate
 * constructor copies them into another DatabaseIfc, BuildStringSTEP writes the STEP fields, and
 * parse reads them back in the same order after the base class has consumed its own. WriteXml and
 * ReadXml carry the same values as named XML attributes and child elements. Text fields start as
 * "" and are written as $ when empty, and link fields are looked up in the dictionary of entities
 * already read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcPerson: a person by identification and name (roles, addresses, middle names and titles are not held).</summary>
	[Serializable]
	public partial class IfcPerson : BaseClassIfc
	{
		/// <summary>
		/// Only these three of the person's text attributes are held; starting them at "" makes
		/// BuildStringSTEP write $ for any that is never set.
		/// </summary>
		internal string mIdentification = "", mFamilyName = "", mGivenName = "";
		/// <summary>
		/// A null value is stored as "", so the field stays non-null for TextToString and the XML
		/// writer.
		/// </summary>
		public string FamilyName { get { return mFamilyName; } set { mFamilyName = value ?? ""; } }

		/// <summary>
		/// Used when reading: ParserIfc.Create finds this parameterless constructor by reflection,
		/// including non-public ones, and parse then fills the fields.
		/// </summary>
		internal IfcPerson() : base() { }
		internal IfcPerson(DatabaseIfc db, string familyName) : base(db) { FamilyName = familyName; }
		/// <summary>
		/// Strings are immutable, so they are assigned directly; a person holds no links that would
		/// need duplicating through the factory.
		/// </summary>
		internal IfcPerson(DatabaseIfc db, IfcPerson p, DuplicateOptions options) : base(db, p)
		{
			mIdentification = p.mIdentification;
			mFamilyName = p.mFamilyName;
			mGivenName = p.mGivenName;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// After the base fields come the three held texts, then $ for MiddleNames,
			// PrefixTitles, SuffixTitles, Roles and Addresses, which this class does not hold.
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mIdentification) + "," + ParserIfc.TextToString(mFamilyName) + "," + ParserIfc.TextToString(mGivenName) + ",$,$,$,$,$";
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			// The base fields come first on the line, so base.parse must run before these strips.
			// Each strip advances pos past one field, so their order must match BuildStringSTEP.
			base.parse(str, ref pos, release, len, dictionary);
			mIdentification = ParserIfc.StripText(str, ref pos, len);
			mFamilyName = ParserIfc.StripText(str, ref pos, len);
			// The fields after GivenName are not read, since this class keeps none of them.
			mGivenName = ParserIfc.StripText(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "Identification", mIdentification);
			setAttribute(xml, "FamilyName", mFamilyName);
			setAttribute(xml, "GivenName", mGivenName);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// XmlElement.GetAttribute returns "" for a missing attribute, so these fields never
			// become null here.
			mIdentification = xml.GetAttribute("Identification");
			mFamilyName = xml.GetAttribute("FamilyName");
			mGivenName = xml.GetAttribute("GivenName");
		}
	}

	/// <summary>IfcOrganization: an organisation by identification, name and description (roles and addresses are not held).</summary>
	[Serializable]
	public partial class IfcOrganization : BaseClassIfc
	{
		internal string mIdentification = "", mName = "", mDescription = "";
		public string Name { get { return mName; } set { mName = value ?? ""; } }

		internal IfcOrganization() : base() { }
		internal IfcOrganization(DatabaseIfc db, string name) : base(db) { Name = name; }
		internal IfcOrganization(DatabaseIfc db, IfcOrganization o, DuplicateOptions options) : base(db, o)
		{
			mIdentification = o.mIdentification;
			mName = o.mName;
			mDescription = o.mDescription;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Identification, Name and Description, then $ for Roles and Addresses, which are not
			// held.
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mIdentification) + "," + ParserIfc.TextToString(mName) + "," + ParserIfc.TextToString(mDescription) + ",$,$";
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Same order as BuildStringSTEP; the Roles and Addresses fields after Description are
			// left unread.
			mIdentification = ParserIfc.StripText(str, ref pos, len);
			mName = ParserIfc.StripText(str, ref pos, len);
			mDescription = ParserIfc.StripText(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "Identification", mIdentification);
			setAttribute(xml, "Name", mName);
			setAttribute(xml, "Description", mDescription);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mIdentification = xml.GetAttribute("Identification");
			mName = xml.GetAttribute("Name");
			mDescription = xml.GetAttribute("Description");
		}
	}

	/// <summary>IfcPersonAndOrganization: a person acting for an organisation.</summary>
	[Serializable]
	public partial class IfcPersonAndOrganization : BaseClassIfc
	{
		/// <summary>
		/// After parse, either link is null when its #id is not in the dictionary or names an
		/// entity of another type, because StripLink casts with "as".
		/// </summary>
		internal IfcPerson mThePerson = null;
		internal IfcOrganization mTheOrganization = null;

		internal IfcPersonAndOrganization() : base() { }
		/// <summary>
		/// The model is taken from the person, so person must not be null; organization is stored
		/// as given.
		/// </summary>
		internal IfcPersonAndOrganization(IfcPerson person, IfcOrganization organization) : base(person.ModelContext)
		{
			mThePerson = person;
			mTheOrganization = organization;
		}
		internal IfcPersonAndOrganization(DatabaseIfc db, IfcPersonAndOrganization p, DuplicateOptions options) : base(db, p)
		{
			// The links go through db.Factory.Duplicate instead of being copied as references, so
			// the new entity points at what the factory returns for db.
			mThePerson = db.Factory.Duplicate(p.mThePerson, options);
			mTheOrganization = db.Factory.Duplicate(p.mTheOrganization, options);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// ThePerson and TheOrganization as #links, then $ for Roles, which is not held.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mThePerson) + "," + ParserSTEP.ObjToLinkString(mTheOrganization) + ",$";
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mThePerson = ParserIfc.StripLink<IfcPerson>(str, ref pos, len, dictionary);
			mTheOrganization = ParserIfc.StripLink<IfcOrganization>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			// Each link is written as a child element named after its attribute, and ReadXmlEntity
			// reads it back by that same name.
			AppendXml(xml, "ThePerson", mThePerson, processed);
			AppendXml(xml, "TheOrganization", mTheOrganization, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mThePerson = ReadXmlEntity<IfcPerson>(xml, "ThePerson");
			mTheOrganization = ReadXmlEntity<IfcOrganization>(xml, "TheOrganization");
		}
	}

	/// <summary>IfcApplication: the software that made or changed the data, with its developer.</summary>
	[Serializable]
	public partial class IfcApplication : BaseClassIfc
	{
		internal IfcOrganization mApplicationDeveloper = null;
		internal string mVersion = "", mApplicationFullName = "", mApplicationIdentifier = "";

		internal IfcApplication() : base() { }
		/// <summary>
		/// The model is taken from the developer, so developer must not be null.
		/// </summary>
		internal IfcApplication(IfcOrganization developer, string version, string fullName, string identifier) : base(developer.ModelContext)
		{
			mApplicationDeveloper = developer;
			mVersion = version;
			mApplicationFullName = fullName;
			mApplicationIdentifier = identifier;
		}
		internal IfcApplication(DatabaseIfc db, IfcApplication a, DuplicateOptions options) : base(db, a)
		{
			mApplicationDeveloper = db.Factory.Duplicate(a.mApplicationDeveloper, options);
			mVersion = a.mVersion;
			mApplicationFullName = a.mApplicationFullName;
			mApplicationIdentifier = a.mApplicationIdentifier;
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Developer link first, then Version, ApplicationFullName and ApplicationIdentifier,
			// which is the order parse reads them in.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.ObjToLinkString(mApplicationDeveloper) + "," + ParserIfc.TextToString(mVersion) + "," +
				ParserIfc.TextToString(mApplicationFullName) + "," + ParserIfc.TextToString(mApplicationIdentifier);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mApplicationDeveloper = ParserIfc.StripLink<IfcOrganization>(str, ref pos, len, dictionary);
			mVersion = ParserIfc.StripText(str, ref pos, len);
			mApplicationFullName = ParserIfc.StripText(str, ref pos, len);
			mApplicationIdentifier = ParserIfc.StripText(str, ref pos, len);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "Version", mVersion);
			setAttribute(xml, "ApplicationFullName", mApplicationFullName);
			setAttribute(xml, "ApplicationIdentifier", mApplicationIdentifier);
			// Here the developer comes after the three attributes; ReadXml looks everything up by
			// name, so this order need not follow the STEP order.
			AppendXml(xml, "ApplicationDeveloper", mApplicationDeveloper, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mVersion = xml.GetAttribute("Version");
			mApplicationFullName = xml.GetAttribute("ApplicationFullName");
			mApplicationIdentifier = xml.GetAttribute("ApplicationIdentifier");
			mApplicationDeveloper = ReadXmlEntity<IfcOrganization>(xml, "ApplicationDeveloper");
		}
	}
}
