/*
 * Declares the abstract bases for property definitions and property set definitions, whose
 * constructors only pass their arguments to the base, and the time series entity. IfcTimeSeries
 * handles the same attributes, in the same order, in each of its four paths: duplication, STEP
 * text, STEP parsing and XML. Start and end times are kept as raw field text, so they are written
 * back exactly as they were read.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Xml;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>IfcPropertyDefinition: a definition of properties (a property set, or a template of one).</summary>
	[Serializable]
	public abstract partial class IfcPropertyDefinition : IfcRoot, IfcDefinitionSelect
	{
		protected IfcPropertyDefinition() : base() { }
		protected IfcPropertyDefinition(DatabaseIfc db) : base(db) { }
		protected IfcPropertyDefinition(DatabaseIfc db, IfcPropertyDefinition p, DuplicateOptions options) : base(db, p, options) { }
	}

	/// <summary>IfcPropertySetDefinition: a set of properties that objects share.</summary>
	[Serializable]
	public abstract partial class IfcPropertySetDefinition : IfcPropertyDefinition
	{
		protected IfcPropertySetDefinition() : base() { }
		protected IfcPropertySetDefinition(DatabaseIfc db) : base(db) { }
		protected IfcPropertySetDefinition(DatabaseIfc db, IfcPropertySetDefinition p, DuplicateOptions options) : base(db, p, options) { }
	}

	/// <summary>
	/// IfcTimeSeries: values over a time span, with the kind of data and its origin. StartTime and
	/// EndTime are kept as written (a date-time in IFC4, a link in IFC2x3).
	/// </summary>
	[Serializable]
	public abstract partial class IfcTimeSeries : BaseClassIfc
	{
		/// <summary>
		/// StartTime and EndTime default to "$", the STEP mark for an unset field, and are written
		/// back verbatim, so a quoted date-time or a #link read by parse comes out unchanged.
		/// </summary>
		internal string mName = "", mDescription = "", mStartTime = "$", mEndTime = "$", mUserDefinedDataOrigin = "";
		internal IfcTimeSeriesDataTypeEnum mTimeSeriesDataType = IfcTimeSeriesDataTypeEnum.NOTDEFINED;
		internal IfcDataOriginEnum mDataOrigin = IfcDataOriginEnum.NOTDEFINED;
		internal IfcUnit mUnit = null;

		protected IfcTimeSeries() : base() { }
		/// <summary>
		/// The plain fields are copied as they are; the unit is the only entity, so it goes through
		/// the factory's Duplicate with the same options, into db.
		/// </summary>
		protected IfcTimeSeries(DatabaseIfc db, IfcTimeSeries t, DuplicateOptions options) : base(db, t)
		{
			mName = t.mName;
			mDescription = t.mDescription;
			mStartTime = t.mStartTime;
			mEndTime = t.mEndTime;
			mTimeSeriesDataType = t.mTimeSeriesDataType;
			mDataOrigin = t.mDataOrigin;
			mUserDefinedDataOrigin = t.mUserDefinedDataOrigin;
			mUnit = db.Factory.Duplicate(t.mUnit, options);
		}
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// The fields follow the order parse reads them in; start and end are appended as
			// stored, without TextToString, because they already hold field text.
			return base.BuildStringSTEP(release) + "," + ParserIfc.TextToString(mName) + "," + ParserIfc.TextToString(mDescription) + "," + mStartTime + "," + mEndTime + "," +
				ParserIfc.EnumToString(mTimeSeriesDataType) + "," + ParserIfc.EnumToString(mDataOrigin) + "," + ParserIfc.TextToString(mUserDefinedDataOrigin) + "," + ParserSTEP.ObjToLinkString(mUnit);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			// Each Strip call moves pos past one field, so moving any line here shifts every later
			// field onto the wrong attribute.
			base.parse(str, ref pos, release, len, dictionary);
			mName = ParserIfc.StripText(str, ref pos, len);
			mDescription = ParserIfc.StripText(str, ref pos, len);
			// StripField keeps the raw field text, whatever kind of value it holds.
			mStartTime = ParserSTEP.StripField(str, ref pos, len);
			mEndTime = ParserSTEP.StripField(str, ref pos, len);
			mTimeSeriesDataType = ParserIfc.StripEnum(str, ref pos, len, IfcTimeSeriesDataTypeEnum.NOTDEFINED);
			mDataOrigin = ParserIfc.StripEnum(str, ref pos, len, IfcDataOriginEnum.NOTDEFINED);
			mUserDefinedDataOrigin = ParserIfc.StripText(str, ref pos, len);
			mUnit = ParserIfc.StripLink<IfcUnit>(str, ref pos, len, dictionary);
		}
		internal override void WriteXml(XmlElement xml, BaseClassIfc host, Dictionary<string, XmlElement> processed)
		{
			base.WriteXml(xml, host, processed);
			setAttribute(xml, "Name", mName);
			setAttribute(xml, "Description", mDescription);
			setAttribute(xml, "StartTime", mStartTime);
			setAttribute(xml, "EndTime", mEndTime);
			xml.SetAttribute("TimeSeriesDataType", mTimeSeriesDataType.ToString().ToLowerInvariant());
			xml.SetAttribute("DataOrigin", mDataOrigin.ToString().ToLowerInvariant());
			setAttribute(xml, "UserDefinedDataOrigin", mUserDefinedDataOrigin);
			AppendXml(xml, "Unit", mUnit as BaseClassIfc, processed);
		}
		internal override void ReadXml(XmlElement xml)
		{
			base.ReadXml(xml);
			mName = xml.GetAttribute("Name");
			mDescription = xml.GetAttribute("Description");
			// A missing attribute falls back to "$", the same as the field default, so an absent
			// time is still written as unset in STEP.
			mStartTime = xml.HasAttribute("StartTime") ? xml.GetAttribute("StartTime") : "$";
			mEndTime = xml.HasAttribute("EndTime") ? xml.GetAttribute("EndTime") : "$";
			mTimeSeriesDataType = ReadXmlEnum(xml, "TimeSeriesDataType", IfcTimeSeriesDataTypeEnum.NOTDEFINED);
			mDataOrigin = ReadXmlEnum(xml, "DataOrigin", IfcDataOriginEnum.NOTDEFINED);
			mUserDefinedDataOrigin = xml.GetAttribute("UserDefinedDataOrigin");
			// The linked entity is read as BaseClassIfc and then cast; anything that is not an
			// IfcUnit gives null through the as cast.
			mUnit = ReadXmlEntity<BaseClassIfc>(xml, "Unit") as IfcUnit;
		}
	}
}
