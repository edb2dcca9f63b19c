using System;
using System.Collections.Concurrent;

namespace ZenviNia.STEP
{
	public interface ISTEPEntity
	{
		int StepId { get; }
	}

	/// <summary>
	/// One entity instance of a STEP (ISO 10303-21) exchange file: a line "#id= KEYWORD(attributes);".
	/// Each subclass writes its own attributes (BuildStringSTEP) and reads them back.
	/// </summary>
	[Serializable]
	public abstract class STEPEntity : ISTEPEntity
	{
		/// <summary>Keyword (as written in a file) to type, filled by the readers as they meet keywords.</summary>
		internal static ConcurrentDictionary<string, Type> mSTEPTypes = new ConcurrentDictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

		internal int mStepId = 0;
		/// <summary>The entity's instance name (#id) in its database, 0 while it is in none.</summary>
		public int StepId { get { return mStepId; } internal set { mStepId = value; } }
		/// <summary>The instance number read from a file's line: the StepId the entity is stored under.</summary>
		public int LineNumber { get { return mStepId; } set { mStepId = value; } }
		/// <summary>The keyword written for this entity.</summary>
		public virtual string StepClassName { get { return GetType().Name.ToUpperInvariant(); } }

		protected STEPEntity() { }

		/// <summary>The attributes between the parentheses; an empty string leaves the entity out of the file.</summary>
		protected virtual string BuildStringSTEP() { return ""; }
		public string StringSTEP() { return StringSTEP(BuildStringSTEP()); }
		/// <summary>
		/// The entity's line for the given attributes, "" when there are none. A leading comma (the
		/// first attribute appended after an empty base) is dropped.
		/// </summary>
		internal string StringSTEP(string attributes)
		{
			if (string.IsNullOrEmpty(attributes))
				return "";
			if (attributes[0] == ',')
				attributes = attributes.Substring(1);
			return "#" + StepId + "= " + StepClassName.ToUpperInvariant() + "(" + attributes + ");";
		}
		public override string ToString() { return StringSTEP(); }
	}
}
