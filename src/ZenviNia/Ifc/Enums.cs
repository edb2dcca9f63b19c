/*
 * Type enumerations for IFC schema entities. Most begin with NOTDEFINED and USERDEFINED, giving
 * those values 0 and 1; the alignment segment enums and IfcAheadOrBehind do not, so their first
 * member is 0 and the default. VersionAdded tags whole enums or single members with a schema
 * release.
 */
using System;

namespace ZenviNia.Ifc
{
    [VersionAdded(ReleaseVersion.IFC4)]
    public enum IfcActionRequestTypeEnum
    {
        NOTDEFINED,
        USERDEFINED,
        EMAIL,
        FAX,
        PHONE,
        POST,
        VERBAL,
    }

    [VersionAdded(ReleaseVersion.IFC2x2)]
    public enum IfcActionSourceTypeEnum
    {
        NOTDEFINED,
        USERDEFINED,
        DEAD_LOAD_G,
        COMPLETION_G1,
        LIVE_LOAD_Q,
        SNOW_S,
        WIND_W,
        PRESTRESSING_P,
        SETTLEMENT_U,
        TEMPERATURE_T,
        EARTHQUAKE_E,
        FIRE,
        IMPULSE,
        IMPACT,
        TRANSPORT,
        ERECTION,
        PROPPING,
        SYSTEM_IMPERFECTION,
        SHRINKAGE,
        CREEP,
        LACK_OF_FIT,
        BUOYANCY,
        ICE,
        CURRENT,
        WAVE,
        RAIN,
        BRAKES,
    }

    [VersionAdded(ReleaseVersion.IFC2x2)]
    public enum IfcActionTypeEnum
    {
        NOTDEFINED,
        USERDEFINED,
        PERMANENT_G,
        VARIABLE_Q,
        EXTRAORDINARY_A,
    }

    public enum IfcActuatorTypeEnum
    {
        NOTDEFINED,
        USERDEFINED,
        ELECTRICACTUATOR,
        HANDOPERATEDACTUATOR,
        HYDRAULICACTUATOR,
        PNEUMATICACTUATOR,
        THERMOSTATICACTUATOR,
    }

    public enum IfcAddressTypeEnum
    {
        NOTDEFINED,
        USERDEFINED,
        OFFICE,
        SITE,
        HOME,
        DISTRIBUTIONPOINT,
    }

    /// <summary>
    /// The false argument makes use of this enum a compiler warning, not an error.
    /// </summary>
    [Obsolete("DEPRECATED IFC4", false)]
    public enum IfcAheadOrBehind
    {
        AHEAD,
        BEHIND,
    }

    public enum IfcAirTerminalBoxTypeEnum
    {
        NOTDEFINED,
        USERDEFINED,
        CONSTANTFLOW,
        VARIABLEFLOWPRESSUREDEPENDANT,
        VARIABLEFLOWPRESSUREINDEPENDANT,
    }

    public enum IfcAirTerminalTypeEnum
    {
        NOTDEFINED,
        USERDEFINED,
        GRILLE,
        REGISTER,
        DIFFUSER,
        LOUVRE,
        EYEBALL,
        IRIS,
        LINEARGRILLE,
        LINEARDIFFUSER,
    }

    public enum IfcAirToAirHeatRecoveryTypeEnum
    {
        NOTDEFINED,
        USERDEFINED,
        FIXEDPLATECOUNTERFLOWEXCHANGER,
        FIXEDPLATECROSSFLOWEXCHANGER,
        FIXEDPLATEPARALLELFLOWEXCHANGER,
        ROTARYWHEEL,
        RUNAROUNDCOILLOOP,
        HEATPIPE,
        TWINTOWERENTHALPYRECOVERYLOOPS,
        THERMOSIPHONSEALEDTUBEHEATEXCHANGERS,
        THERMOSIPHONCOILTYPEHEATEXCHANGERS,
    }

    public enum IfcAlarmTypeEnum
    {
        NOTDEFINED,
        USERDEFINED,
        BELL,
        BREAKGLASSBUTTON,
        LIGHT,
        MANUALPULLBOX,
        SIREN,
        WHISTLE,
        /// <summary>
        /// These members carry their own IFC4X3 tag while the enum itself has none, so tags here
        /// are per member.
        /// </summary>
        [VersionAdded(ReleaseVersion.IFC4X3)]
        RAILWAYCROCODILE,
        [VersionAdded(ReleaseVersion.IFC4X3)]
        RAILWAYDETONATOR,
    }

    public enum IfcAlignmentCantSegmentTypeEnum
    {
        CONSTANTCANT,
        LINEARTRANSITION,
        HELMERTCURVE,
        BLOSSCURVE,
        COSINECURVE,
        SINECURVE,
        VIENNESEBEND,
    }

    /// <summary>
    /// Shared names differ in value from the cant enum: HELMERTCURVE is 4 here and 2 there, so
    /// convert between them by name.
    /// </summary>
    public enum IfcAlignmentHorizontalSegmentTypeEnum
    {
        LINE,
        CIRCULARARC,
        CLOTHOID,
        CUBIC,
        HELMERTCURVE,
        BLOSSCURVE,
        COSINECURVE,
        SINECURVE,
        VIENNESEBEND,
    }

    /// <summary>
    /// Holds only the two placeholder members, values 0 and 1.
    /// </summary>
    public enum IfcAlignmentTypeEnum
    {
        NOTDEFINED,
        USERDEFINED,
    }

    /// <summary>
    /// CLOTHOID is 3 here but 2 in the horizontal enum, another name whose value is not shared.
    /// </summary>
    public enum IfcAlignmentVerticalSegmentTypeEnum
    {
        CONSTANTGRADIENT,
        CIRCULARARC,
        PARABOLICARC,
        CLOTHOID,
    }
}
