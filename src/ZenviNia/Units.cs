/*
 * Provides unit-conversion tables and parsers for the plugin. Each factor array is indexed by the
 * ordinal of its matching enum, so each getter returns the entry at that ordinal, and the array
 * order must follow the enum order. The parse methods turn unit text into enum values, and
 * ParseForceUnit also writes into the shared force tables. An instance only carries a chosen set
 * of units.
 */
using System;

namespace ZenviNia
{
    public class Units
    {
        public enum Force { N, kN, MN, lbf, kip, user};
        public enum Length { m, cm, mm, ft, inch };
        public enum Area { m2, mm2, ft2, inch2, yd2 };
        public enum Volume { m3, cm3, mm3, yd3, ft3, inch3, litre, USgallon };
        public enum Mass { kg, t, kt, g, lb, ton, slug };
        public enum Time { s, ms, min, h, d, user };
        public enum Temperature { K, C, F, user};
        public enum Stress { Pa, kPa, MPa, GPa, Nm2, Nmm2, kipin2, PSI, PSF, ksi, user}
        public enum Moment { Nm, Nmm, kNm, lbfFt, lbfIn, kipIn, user };
        public enum MomentPerLength { NmPERm, NmmPERmm, kNmPERm, lbfFtPerFt, lbfInPerIn, kipInPerIn, user};
        public enum ForcePerLength { NewtonPerMetre, KiloNewtonPerMetre, PoundsPerInch, PoundsPerFoot, KipPerInch, KipPerFoot};
        public enum Acceleration {ms2, cms2, mms2, fts2, ins2, g, pg, mg, Gal, user};


        /// <summary>
        /// Holds force names in Force enum order; the final empty entry is the slot for user and is
        /// overwritten by ParseForceUnit.
        /// </summary>
        private static string[] forceU = new string[] { "N", "kN", "MN", "lb", "kip", "" };
        /// <summary>
        /// Amount of each unit per newton; for example getForceUnitFactor(Force.kN) reads index 1
        /// and returns 0.001. The last entry belongs to user and starts at 0.
        /// </summary>
        internal static double[] ForceFactors = new double[] { 1, 0.001, 0.000001, 0.22480894387, 0.00022480894387, 0 };
        internal static double[] MomentFactors = new double[] {1, 1000, 0.001, 0.73756214728, 8.8507457676, 0.0088507457676, 0 };
        internal static double[] MomentPerLengthFactors = new double[] { 1, 1, 0.001, 0.22480894387, 0.22480894387, 0.00022480894387, 0 };

        public static double getForceUnitFactor(Force f) {
            return ForceFactors[(int)f];
        }
        public static double getMomentUnitFactor(Moment m)
        {
            return MomentFactors[(int)m];
        }
        public static double getMomentPerLengthUnitFactor(MomentPerLength m)
        {
            return MomentPerLengthFactors[(int)m];
        }

        /// <summary>
        /// Static initialisers run in text order, so this must stay above MetreToFeet and
        /// LengthFactors, which read it; MetreToFeet is computed once and does not follow later
        /// changes to this public field.
        /// </summary>
        public static double FeetToMetre = 0.3048;
        public static double MetreToFeet = 1 / FeetToMetre;
        /// <summary>
        /// The trailing empty entry has no Length member and is never compared by ParseLengthUnit.
        /// </summary>
        private static string[] lengthU = new string[] { "m", "cm", "mm", "ft", "inch", "" };
        internal static double[] LengthFactors = new double[] { 1, 100, 1000, MetreToFeet, 39.3708, 0 };
        internal static double[] AreaFactors = new double[] { 1, 1000 * 1000, 10.7639111056, 1550.0031, 1.19599005 };
        internal static double[] VolumeFactors = new double[] { 1, 1000 * 1000, 1000 * 1000 * 1000, 1.30795062, 35.3146667, 61023.7441, 1000, 264.172052 };

        /// <summary>
        /// Amount of each unit per kilogram, in Mass enum order.
        /// </summary>
        internal static double[] MassFactors = new double[] { 1, 0.001, 0.000001, 1000, 2.20462262185, 0.000984207, 0.0685401 };

        internal static double[] TemperatureFactors = new double[] { 1.0, 1.0, 0.55555, 1 };

        /// <summary>
        /// Indexed by Stress, so Nm2 shares the factor of Pa, Nmm2 shares that of MPa, and user
        /// gets 1.
        /// </summary>
        internal static double[] PressureFactors = new double[]{ 1, 1.0 / 1000, 0.000001, 0.000000001, 1, 0.000001, 1.4503773800721813e-07, 0.00014503773800721815, 0.020884417972831127, 1.4503773800721813e-07, 1};
        public static double GetPressureUnitFactor(Stress s) { return PressureFactors[(int)s]; }

        internal static double[] ForcePerLengthFactors = new double[] { 1, 1000, 175.13, 14.59389, 175130, 14594 };
        public static double getForcePerLengthUnitFactor(ForcePerLength s) { return ForcePerLengthFactors[(int)s]; }


        public static double getMassFactor(Mass m) { return MassFactors[(int)m]; }
        
        /// <summary>
        /// Any other Rhino unit system, meters included, falls through to metres.
        /// </summary>
        internal static Length ToLengthUnit(Rhino.UnitSystem u)
        {
            switch (u)
            {
                case Rhino.UnitSystem.Centimeters:
                    return Length.cm;
                case Rhino.UnitSystem.Millimeters:
                    return Length.mm;
                case Rhino.UnitSystem.Feet:
                    return Length.ft;
                case Rhino.UnitSystem.Inches:
                    return Length.inch;
            }
            return Length.m;
        }

        /// <summary>
        /// Same mapping as ToLengthUnit but to IFC length units, again defaulting to metres.
        /// </summary>
        internal static ZenviNia.Ifc.IfcUnitAssignment.Length ToIfcLengthUnit(Rhino.UnitSystem u)
        {
            switch (u)
            {
                case Rhino.UnitSystem.Centimeters:
                    return ZenviNia.Ifc.IfcUnitAssignment.Length.Centimetre;
                case Rhino.UnitSystem.Millimeters:
                    return ZenviNia.Ifc.IfcUnitAssignment.Length.Millimetre;
                case Rhino.UnitSystem.Feet:
                    return ZenviNia.Ifc.IfcUnitAssignment.Length.Foot;
                case Rhino.UnitSystem.Inches:
                    return ZenviNia.Ifc.IfcUnitAssignment.Length.Inch;
            }
            return ZenviNia.Ifc.IfcUnitAssignment.Length.Metre;
        }
        
        public static double getLengthUnitFactor(Length l) { return LengthFactors[(int)l]; }
        public static double getAreaUnitFactor(Area a) { return AreaFactors[(int)a]; }
        public static double getVolumeUnitFactor(Volume v) { return VolumeFactors[(int)v]; }
        

        public Units() { }
        internal Force ForceUnit;
        internal Length LengthLarge, LengthSmall, LengthSect;
        internal Mass MassUnit;
        internal Time TimeUnit;
        internal Temperature TemperatureUnit;
        internal Stress StressUnit;
        internal Acceleration AccelerationUnit;
        internal UnitSlot Slot;
        /// <summary>
        /// Time, acceleration and slot are not set here and keep their first enum members: s, ms2
        /// and Slot0.
        /// </summary>
        public Units(Force forceUnit, Length lengthLarge, Length lengthSmall, Length lengthSect, Stress stress, Mass mass, Temperature temp) { ForceUnit = forceUnit; LengthLarge = lengthLarge; LengthSmall = lengthSmall; LengthSect = lengthSect; StressUnit = stress; MassUnit = mass; TemperatureUnit = temp; }
        public override string ToString()
        {
            // Omits the small and section lengths, temperature, time and acceleration.
            return "length: " + LengthLarge.ToString() + ", force: " + ForceUnit.ToString() + ", stress: " + StressUnit.ToString() + ", mass: " + MassUnit.ToString();
        }

        internal static Length ParseLengthUnit(string strUnit, double v)
        {
            // GetUpperBound is 5, so indices 0 to 4 are compared and the empty last entry is
            // skipped; matching ignores case, so "MM" returns Length.mm.
            for (int lUi = 0; lUi < lengthU.GetUpperBound(0); ++lUi)
                if (string.Compare(strUnit, lengthU[lUi], true) == 0)
                    return (Length)lUi;
            // Aliases not in lengthU; anything still unmatched, including empty text, becomes
            // metres.
            if (string.Compare(strUnit, "in", true) == 0)
                return Length.inch;
            if (string.Compare(strUnit, "`", true) == 0)
                return Length.ft;
            if (string.Compare(strUnit, "'", true) == 0)
                return Length.ft;
            return Length.m;
        }

        /// <summary>
        /// A name with no match is written into the last slot of forceU and ForceFactors, together
        /// with its magnitude, and this is shared static state. Matching uses GetUpperBound, so
        /// that slot is never compared, and the method then returns user, which maps to the stored slot.
        /// </summary>
        internal static Force ParseForceUnit(string strUnit, double magnitude)
        {
            int ind = 0;
            for (; ind < forceU.GetUpperBound(0); ++ind)
                if (string.Compare(strUnit, forceU[ind], true) == 0)
                    return (Force)ind;
            // A second unknown name overwrites the first, so every Force.user lookup then uses the
            // latest magnitude.
            forceU[ind] = strUnit;
            ForceFactors[ind] = magnitude;
            return Force.user;
        }

        internal static Stress ParseStressUnit(string strUnit, double magnitude)
        {
            try
            {
                // Enum.Parse here is case-sensitive, so "mpa" fails and returns user, while
                // numeric text such as "2" parses to MPa.
                return (Stress)Enum.Parse(typeof(Stress),strUnit);
            }
            catch (Exception) {}
            return Stress.user;
        }

        public static double getXformUnitToSI(string strUnit)
        {
            // The result is metres per given unit; for example " FT " trims to "ft" and yields
            // 0.3048.
            string unit = strUnit.Trim();
            double xformUnitToSI = 1;

            if (string.Compare("mm", unit, true) == 0)
                xformUnitToSI = 0.001;
            if (string.Compare("cm", unit, true) == 0)
                xformUnitToSI = 0.01;
            if (string.Compare("ft", unit, true) == 0)
                xformUnitToSI = FeetToMetre;
            if (string.Compare("in", unit, true) == 0)
                xformUnitToSI = 0.0254;
            // A factor still at 1 means no match, so any text other than "m", such as "inch",
            // prints a warning and is treated as metres.
            if (xformUnitToSI == 1)
                if (string.Compare("m", unit, true) != 0)
                    valleBex.printMessage("xformUnitToSI:  unknown units " + unit + " ... cannot exactly convert to SI.");
            return xformUnitToSI;
        }

        internal enum UnitSlot { Slot0, Slot1, Slot2, Slot3, Slot4, Slot5, Slot6, Slot7, Slot8 }
    }
}
