using ZenviNia.STEP;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;

namespace ZenviNia.Ifc
{
	/// <summary>IfcSoundProperties‚ is a collection of sound values within a property set. The set of sound values create a spectrum table, whereby each sound value pair specifies the sound power level or sound pressure for the given frequency value (corresponds to the band center frequency).</summary>
	/// <remarks>Schema: <see href="https://standards.buildingsmart.org/IFC/RELEASE/IFC2X3/TC1/HTML/ifcsharedbldgelements/lexical/ifcsoundproperties.htm">IfcSoundProperties</see> ENTITY</remarks>
	[Obsolete("DEPRECATED IFC4", false)]
	[Serializable]
	public class IfcSoundProperties : IfcPropertySetDefinition
	{
		#region Fields
		internal bool mIsAttenuating;
		internal IfcSoundScaleEnum mSoundScale;
		internal LIST<IfcSoundValue> mSoundValues = new LIST<IfcSoundValue>();
		#endregion
		#region Properties
		public LIST<IfcSoundValue> SoundValues { get { return mSoundValues; } }
		#endregion
		#region Constructors
		internal IfcSoundProperties() : base()
		{
		}
		internal IfcSoundProperties(DatabaseIfc m, IfcSoundProperties p, DuplicateOptions options) : base(m, p, options)
		{
			mIsAttenuating = p.mIsAttenuating;
			mSoundScale = p.mSoundScale;
			// Each sound value is duplicated into the target database, not shared with the source.
			SoundValues.AddRange(p.SoundValues.Select(x => m.Factory.Duplicate(x)));
		}
		#endregion
		#region Methods
		protected override string BuildStringSTEP(ReleaseVersion release)
		{
			// Attributes are written in schema order: IsAttenuating, the SoundScale enumeration
			// between dots, then the list of value references. parse must read them in this
			// same order.
			return base.BuildStringSTEP(release) + "," + ParserSTEP.BoolToString(mIsAttenuating) + ",." + mSoundScale.ToString() + ".,(" + string.Join(",",
				mSoundValues.Select(x => "#" + x.StepId)) + ")";
		}
		internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			base.parse(str, ref pos, release, len, dictionary);
			mIsAttenuating = ParserSTEP.StripBool(str, ref pos, len);
			string f = ParserSTEP.StripField(str, ref pos, len);
			// The scale is read only from a dotted enumeration field. If the field is not dotted,
			// the scale keeps its current value. If the text does not match a member, TryParse
			// resets it to the enum default. Case is ignored.
			if (f.StartsWith("."))
				Enum.TryParse(f.Replace(".", ""), true, out mSoundScale);
			// Every referenced id must already be in the dictionary, or the indexer throws. An
			// entry of another type becomes null in the list.
			mSoundValues.AddRange(ParserSTEP.StripListLink(str, ref pos, len).Select(x=> dictionary[x]  as IfcSoundValue));
		}
		#endregion
	}
}
