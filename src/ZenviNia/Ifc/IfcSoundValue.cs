/*
 * Holds the sound level for one frequency within an IFC2x3 sound property set, as a single value
 * and an optional time series, and reads and writes these in STEP form.
 */
using ZenviNia.STEP;
using System;
using System.Collections.Concurrent;

namespace ZenviNia.Ifc
{
	/// <summary>IfcSoundValue‚ specifies the sound property for one frequency.</summary>
	/// <remarks>Schema: <see href="https://standards.buildingsmart.org/IFC/RELEASE/IFC2X3/TC1/HTML/kernel/lexical/ifcsoundvalue.htm">IfcSoundValue</see> ENTITY</remarks>
	[Obsolete("DEPRECATED IFC4", false)]
	[Serializable]
	public class IfcSoundValue : IfcPropertySetDefinition
	{
		#region Fields
		/// <summary>
		/// Optional; when null, it is written as $.
		/// </summary>
		internal IfcTimeSeries mSoundLevelTimeSeries;
		internal double mFrequency; 
		internal double mSoundLevelSingleValue;
		#endregion
		#region Properties
		public IfcTimeSeries SoundLevelTimeSeries { get { return mSoundLevelTimeSeries; } set { mSoundLevelTimeSeries = value; } }
		#endregion
		#region Constructors
		internal IfcSoundValue() : base() { }
		/// <summary>
		/// The time series is duplicated into the target database only when the source has one;
		/// frequency and single value are copied directly.
		/// </summary>
		internal IfcSoundValue(DatabaseIfc m, IfcSoundValue p, DuplicateOptions options) : base(m, p, options)
		{
			if (p.mSoundLevelTimeSeries != null)
				SoundLevelTimeSeries = m.Factory.Duplicate(p.SoundLevelTimeSeries);
			mFrequency = p.mFrequency;
			mSoundLevelSingleValue = p.mSoundLevelSingleValue;
		}
		#endregion
		#region Methods
		/// <summary>
		/// Writes the time series reference, or $ when absent, then the frequency, then the single
		/// value as an optional number. parse reads the same three fields in this order.
		/// </summary>
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			return base.BuildStringSTEP(release) + (mSoundLevelTimeSeries == null ? ",$" : ",#" + mSoundLevelTimeSeries.StepId) + "," + ParserSTEP.DoubleToString(mFrequency) + "," +
				ParserSTEP.DoubleOptionalToString(mSoundLevelSingleValue);
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mSoundLevelTimeSeries = dictionary[ParserSTEP.StripLink(str, ref pos, len)] as IfcTimeSeries;
			mFrequency = ParserSTEP.StripDouble(str, ref pos, len);
			mSoundLevelSingleValue = ParserSTEP.StripDouble(str, ref pos, len);
		}
		#endregion
	}
}
