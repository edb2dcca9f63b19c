/*
 * Models ground elements: an abstract base that passes each way of building one (empty, into a
 * database, as a duplicate, placed under a host) straight to IfcElement, and a stratum that adds
 * one predefined-type value. The stratum carries that value through STEP writing and parsing and
 * through XML writing and reading. In each of the four the base class handles its own attributes
 * first, so the predefined type always comes after them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml;

namespace ZenviNia.Ifc
{
	/// <summary>IfcGeotechnicalElement: an element of the ground (IFC4.3).</summary>
	[Serializable]
	public abstract partial class IfcGeotechnicalElement : IfcElement
	{
		protected IfcGeotechnicalElement() : base() { }
		protected IfcGeotechnicalElement(DatabaseIfc db) : base(db) { }
		protected IfcGeotechnicalElement(DatabaseIfc db, IfcGeotechnicalElement e, DuplicateOptions options) : base(db, e, options) { }
		protected IfcGeotechnicalElement(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { }
	}

	/// <summary>
	/// IfcGeotechnicalStratum: a layer of the ground, of some kind (PredefinedType). No release
	/// before the IFC4.3 drafts has geotechnical elements, so files of those releases leave it out.
	/// </summary>
	[Serializable]
	public partial class IfcGeotechnicalStratum : IfcGeotechnicalElement
	{
		/// <summary>
		/// Every constructor but the duplicating one leaves this at NOTDEFINED until it is set,
		/// parsed or read from XML.
		/// </summary>
		internal IfcGeotechnicalStratumTypeEnum mPredefinedType = IfcGeotechnicalStratumTypeEnum.NOTDEFINED;
		public IfcGeotechnicalStratumTypeEnum PredefinedType { get { return mPredefinedType; } set { mPredefinedType = value; } }

		internal IfcGeotechnicalStratum() : base() { }
		internal IfcGeotechnicalStratum(DatabaseIfc db) : base(db) { }
		internal IfcGeotechnicalStratum(DatabaseIfc db, IfcGeotechnicalStratum s, DuplicateOptions options) : base(db, s, options) { mPredefinedType = s.mPredefinedType; }
		internal IfcGeotechnicalStratum(IfcObjectDefinition host, IfcObjectPlacement placement, IfcProductDefinitionShape representation) : base(host, placement, representation) { }
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// For any release earlier than IFC4X3_RC1 this returns an empty string, so none of the
			// base attributes are produced either.
			if (release < ReleaseVersion.IFC4X3_RC1)
				return "";
			return base.BuildStringSTEP(release) + "," + ParserIfc.EnumToString(mPredefinedType);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			// Read last, after the base attributes, to mirror the order BuildStringSTEP writes
			// them; NOTDEFINED is the value passed for the fallback.
			mPredefinedType = ParserIfc.StripEnum(str, ref pos, len, IfcGeotechnicalStratumTypeEnum.NOTDEFINED);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			// Written as the lower-cased enum name, for example SOLID becomes "solid".
			xml.SetAttribute("PredefinedType", mPredefinedType.ToString().ToLowerInvariant());
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			// Read back with NOTDEFINED as the value passed for the fallback, matching the field's
			// default.
			mPredefinedType = ReadXmlEnum(xml, "PredefinedType", IfcGeotechnicalStratumTypeEnum.NOTDEFINED);
		}
	}
}
