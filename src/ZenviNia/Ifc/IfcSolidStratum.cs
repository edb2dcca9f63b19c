/*
 * Represents a solid geotechnical stratum whose predefined type every constructor sets to SOLID;
 * its STEP name depends on the model release.
 */
using System;

namespace ZenviNia.Ifc
{
	/// <summary>A stratum taking a solid form in three dimensions defined with certainty.</summary>
	/// <remarks>Schema: <see href="https://standards.buildingsmart.org/IFC/RELEASE/IFC4_3/HTML/lexical/IfcSolidStratum.htm">IfcSolidStratum</see> ENTITY</remarks>
	[Serializable]
	[Obsolete("RELEASE CANDIDATE IFC4X3", false), VersionAdded(ReleaseVersion.IFC4X3)]
	public class IfcSolidStratum : IfcGeotechnicalStratum
	{
		/// <summary>
		/// Releases before IFC4X3_RC4 write the entity under the base class's STEP name; later
		/// releases use its own.
		/// </summary>
		public override string StepClassName
		{
			get
			{
				if (ModelContext.mRelease < ReleaseVersion.IFC4X3_RC4)
					return base.StepClassName;
				return "IFCSOLIDSTRATUM";
			}
		}
		/// <summary>
		/// Each constructor sets PredefinedType to SOLID after the base constructor runs, so even a
		/// duplicate is SOLID whatever the source held.
		/// </summary>
		internal IfcSolidStratum() 
		{
			PredefinedType = IfcGeotechnicalStratumTypeEnum.SOLID;
		}

		internal IfcSolidStratum(DatabaseIfc db) : base(db)
		{
			PredefinedType = IfcGeotechnicalStratumTypeEnum.SOLID;
		}
		internal IfcSolidStratum(DatabaseIfc db, IfcSolidStratum el, DuplicateOptions options) : base(db, el, options)
		{
			PredefinedType = IfcGeotechnicalStratumTypeEnum.SOLID;
		}
		internal IfcSolidStratum(IfcObjectDefinition host, IfcObjectPlacement objectPlacement, IfcProductDefinitionShape representation ) : base(host, objectPlacement, representation)
		{
			PredefinedType = IfcGeotechnicalStratumTypeEnum.SOLID;
		}
	}
}
