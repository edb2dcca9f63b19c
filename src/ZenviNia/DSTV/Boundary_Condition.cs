/*
 * Holds one BOUNDARY_CONDITION record: a node link, three values and seven per-axis conditions,
 * the translations UX, UY, UZ and the rotations MX, MY, MZ, MW. Each condition is either a support
 * keyword with a fixed/free flag or a spring with a stiffness. Parse and BuildStringSTEP read and
 * write the conditions in the same fixed order. AddToModel only collects the record in the lookup
 * tables. ApplyToConnection converts the X, Y and Z conditions into an IfcBoundaryNodeCondition on
 * a point connection, scaling stiffnesses along the way.
 */
namespace ZenviNia.DSTV
{
    /// <summary>
    /// Class representing the BOUNDARY_CONDITION data block
    /// </summary>
    public class Boundary_Condition : BaseClassDSTV
    {
        /// <summary>
        /// Used by the static Parse; no database is handed to the base class here.
        /// </summary>
        internal Boundary_Condition()
        {
        }
        /// <summary>
        /// Builds a record tied to a database, with the index that BuildStringSTEP writes as its
        /// first field.
        /// </summary>
        internal Boundary_Condition(DatabaseDSTV db, int index)
          : base(db)
        {
            mIndex = index;
        }

        /// <summary>
        /// mNodeLink holds the step id of the supported node; the Node setter reads value.StepId,
        /// so assigning null throws.
        /// </summary>
        private int mIndex, mNodeLink;
        private double mValue1, mValue2, mValue3;

        /// <summary>
        /// Node of the Support
        /// </summary>
        public Node Node { get { return database[mNodeLink] as Node; } set { mNodeLink = value.StepId; } }

        #region Keyword
        /// <summary>
        /// Type of Keyword for Support
        /// </summary>
        public enum ConditionKeyword
        {
            /// <summary>
            /// Support
            /// </summary>
            LAGER_TYP = 0
            /// <summary>
            /// Spring
            /// </summary>
            , FEDER_TYP = 1
            /// <summary>
            /// Coupling
            /// </summary>
            , KOPPELUNG_TYP = 2
        }
        /// <summary>
        /// Every stiffness starts as NaN, every keyword as FEDER_TYP and every flag false; Parse
        /// overwrites the keyword and flag only for non-spring fields and the stiffness only for
        /// spring fields.
        /// </summary>
        private double mStiffnessUX = double.NaN, mStiffnessUY = double.NaN, mStiffnessUZ = double.NaN, mStiffnessMX = double.NaN, mStiffnessMY = double.NaN, mStiffnessMZ = double.NaN, mStiffnessMW = double.NaN;
        private ConditionKeyword mKeyUX = ConditionKeyword.FEDER_TYP, mKeyUY = ConditionKeyword.FEDER_TYP, mKeyUZ = ConditionKeyword.FEDER_TYP, mKeyMX = ConditionKeyword.FEDER_TYP, mKeyMY = ConditionKeyword.FEDER_TYP, mKeyMZ = ConditionKeyword.FEDER_TYP, mKeyMW = ConditionKeyword.FEDER_TYP;
        private bool mConstrainedUX, mConstrainedUY, mConstrainedUZ, mConstrainedMX, mConstrainedMY, mConstrainedMZ, mConstrainedMW;
        /// <summary>
        /// Constraint/Keyword of Translational Support along axis X
        /// </summary>
        public bool ConstrainedUX { get { return mConstrainedUX; } set { mConstrainedUX = value; } }
        /// <summary>
        /// Constraint/Keyword of Translational Support along axis Y
        /// </summary>
        public bool ConstrainedUY { get { return mConstrainedUY; } set { mConstrainedUY = value; } }
        /// <summary>
        /// Constraint/Keyword of Translational Support along axis Z
        /// </summary>
        public bool ConstrainedUZ { get { return mConstrainedUZ; } set { mConstrainedUZ = value; } }
        /// <summary>
        /// Constraint/Keyword of Rotational Support about axis X
        /// </summary>
        public bool ConstrainedMX { get { return mConstrainedMX; } set { mConstrainedMX = value; } }
        /// <summary>
        /// Constraint/Keyword of Rotational Support about axis Y
        /// </summary>
        public bool ConstrainedMY { get { return mConstrainedMY; } set { mConstrainedMY = value; } }
        /// <summary>
        /// Constraint/Keyword of Rotational Support about axis Z
        /// </summary>
        public bool ConstrainedMZ { get { return mConstrainedMZ; } set { mConstrainedMZ = value; } }
        /// <summary>
        /// Constraint/Keyword of Rotational Support about axis W
        /// </summary>
        public bool ConstrainedMW { get { return mConstrainedMW; } set { mConstrainedMW = value; } }
        /// <summary>
        /// Constraint/Stiffness of Translational Support along axis X
        /// </summary>
        public double UX { get { return mStiffnessUX; } set { mStiffnessUX = value; } }
        /// <summary>
        /// Constraint/Stiffness of Translational Support along axis Y
        /// </summary>
        public double UY { get { return mStiffnessUY; } set { mStiffnessUY = value; } }
        /// <summary>
        /// Constraint/Stiffness of Translational Support along axis Z
        /// </summary>
        public double UZ { get { return mStiffnessUZ; } set { mStiffnessUZ = value; } }
        /// <summary>
        /// Constraint/Stiffness of Rotational Support about axis X
        /// </summary>
        public double MX { get { return mStiffnessMX; } set { mStiffnessMX = value; } }
        /// <summary>
        /// Constraint/Stiffness of Rotational Support about axis Y
        /// </summary>
        public double MY { get { return mStiffnessMY; } set { mStiffnessMY = value; } }
        /// <summary>
        /// Constraint/Stiffness of Rotational Support about axis Z
        /// </summary>
        public double MZ { get { return mStiffnessMZ; } set { mStiffnessMZ = value; } }
        /// <summary>
        /// Constraint/Stiffness of Rotational Support about axis W
        /// </summary>
        public double MW { get { return mStiffnessMW; } set { mStiffnessMW = value; } }
        /// <summary>
        /// Keyword of Translational Support along axis X
        /// </summary>
        public ConditionKeyword KeyUX { get { return mKeyUX; } set { mKeyUX = value; } }
        /// <summary>
        /// Keyword of Translational Support along axis Y
        /// </summary>
        public ConditionKeyword KeyUY { get { return mKeyUY; } set { mKeyUY = value; } }
        /// <summary>
        /// Keyword of Translational Support along axis Z
        /// </summary>
        public ConditionKeyword KeyUZ { get { return mKeyUZ; } set { mKeyUZ = value; } }
        /// <summary>
        /// Keyword of Rotational Support about axis X
        /// </summary>
        public ConditionKeyword KeyMX { get { return mKeyMX; } set { mKeyMX = value; } }
        /// <summary>
        /// Keyword of Rotational Support about axis Y
        /// </summary>
        public ConditionKeyword KeyMY { get { return mKeyMY; } set { mKeyMY = value; } }
        /// <summary>
        /// Keyword of Rotational Support about axis Z
        /// </summary>
        public ConditionKeyword KeyMZ { get { return mKeyMZ; } set { mKeyMZ = value; } }
        /// <summary>
        /// Keyword of Rotational Support about axis W
        /// </summary>
        public ConditionKeyword KeyMW { get { return mKeyMW; } set { mKeyMW = value; } }
        /// <summary>
        /// Renders one axis as the keyword name and a separator, then one of two markers chosen by
        /// constrained for LAGER_TYP, or for any other keyword the stiffness via double.ToString,
        /// which follows the current culture and prints NaN for an unset stiffness; a closing
        /// marker ends the text.
        /// </summary>
        internal static string FormatCondition(ConditionKeyword keyword, bool constrained, double stiffness)
        {

            string str = keyword.ToString() + StringTable.hdl(10921);
            switch (keyword)
            {
                case ConditionKeyword.LAGER_TYP:
                    {
                        str += constrained ? StringTable.hdl(15528) : StringTable.hdl(15499);
                        break;
                    }
                default:
                    {
                        str = str + stiffness.ToString();
                        break;
                    }
            }
            return str + StringTable.hdl(15620);
        }
        #endregion

        #region GeneratedCode
        /// <summary>
        /// Method to build STEP string
        /// </summary>
        protected override string BuildStringSTEP()
        {
            // Writes index, node link and the three values, then the seven conditions in the order
            // UX, UY, UZ, MX, MY, MZ, MW with one delimiter between each; Parse reads them back in
            // this order.
            return ZenviNia.STEP.ParserSTEP.IntOptionalToString(mIndex) + StringTable.hdl(15622)
              + ZenviNia.STEP.ParserSTEP.LinkToString(mNodeLink) + StringTable.hdl(15622)
              + ZenviNia.STEP.ParserSTEP.DoubleOptionalToString(mValue1) + StringTable.hdl(15622)
              + ZenviNia.STEP.ParserSTEP.DoubleOptionalToString(mValue2) + StringTable.hdl(15622)
              + ZenviNia.STEP.ParserSTEP.DoubleOptionalToString(mValue3) + StringTable.hdl(15622)
              + FormatCondition(mKeyUX, mConstrainedUX, mStiffnessUX) + StringTable.hdl(15622) + FormatCondition(mKeyUY, mConstrainedUY, mStiffnessUY) + StringTable.hdl(15622) + FormatCondition(mKeyUZ, mConstrainedUZ, mStiffnessUZ) + StringTable.hdl(15622)
              + FormatCondition(mKeyMX, mConstrainedMX, mStiffnessMX) + StringTable.hdl(15622) + FormatCondition(mKeyMY, mConstrainedMY, mStiffnessMY) + StringTable.hdl(15622) + FormatCondition(mKeyMZ, mConstrainedMZ, mStiffnessMZ) + StringTable.hdl(15622) + FormatCondition(mKeyMW, mConstrainedMW, mStiffnessMW);
        }
        internal static Boundary_Condition Parse(string str)
        {
            Boundary_Condition ent = new Boundary_Condition();
            int pos = 0;
            ent.Parse(str, ref pos, str.Length);
            return ent;
        }
        /// <summary>
        /// Method to extract data from STEP string
        /// </summary>
        protected void Parse(string str, ref int pos, int len)
        {
            // Fields are consumed strictly in order, so the seven condition fields must follow the
            // three values.
            mIndex = ZenviNia.STEP.ParserSTEP.StripInt(str, ref pos, len);
            mNodeLink = ZenviNia.STEP.ParserSTEP.StripLink(str, ref pos, len);
            mValue1 = ZenviNia.STEP.ParserSTEP.StripDouble(str, ref pos, len);
            mValue2 = ZenviNia.STEP.ParserSTEP.StripDouble(str, ref pos, len);
            mValue3 = ZenviNia.STEP.ParserSTEP.StripDouble(str, ref pos, len);
            // A field whose upper-cased text starts with the prefix keeps keyword FEDER_TYP and
            // takes its stiffness from index 10 up to, but excluding, the last character: a
            // 15-character field yields Substring(10, 4). A matching field shorter than 11
            // characters makes Substring throw, and text that fails double.TryParse sets the
            // stiffness to 0, not NaN.
            string val = ZenviNia.STEP.ParserSTEP.StripField(str, ref pos, len);
            if (val.ToUpper().StartsWith(StringTable.hdl(15635)))
                double.TryParse(val.Substring(10, val.Length - 11), out mStiffnessUX);
            else
            {
                // Any other field, including an empty one, becomes a LAGER_TYP support that is
                // constrained only when the text equals one marker exactly, case-sensitively, and
                // is free otherwise.
                mKeyUX = ConditionKeyword.LAGER_TYP;
                mConstrainedUX = val == StringTable.hdl(15671);
            }
            // The remaining six fields repeat the same rule for UY, UZ, MX, MY, MZ and MW in turn.
            val = ZenviNia.STEP.ParserSTEP.StripField(str, ref pos, len);
            if (val.ToUpper().StartsWith(StringTable.hdl(15635)))
                double.TryParse(val.Substring(10, val.Length - 11), out mStiffnessUY);
            else
            {
                mKeyUY = ConditionKeyword.LAGER_TYP;
                mConstrainedUY = val == StringTable.hdl(15671);
            }
            val = ZenviNia.STEP.ParserSTEP.StripField(str, ref pos, len);
            if (val.ToUpper().StartsWith(StringTable.hdl(15635)))
                double.TryParse(val.Substring(10, val.Length - 11), out mStiffnessUZ);
            else
            {
                mKeyUZ = ConditionKeyword.LAGER_TYP;
                mConstrainedUZ = val == StringTable.hdl(15671);
            }
            val = ZenviNia.STEP.ParserSTEP.StripField(str, ref pos, len);
            if (val.ToUpper().StartsWith(StringTable.hdl(15635)))
                double.TryParse(val.Substring(10, val.Length - 11), out mStiffnessMX);
            else
            {
                mKeyMX = ConditionKeyword.LAGER_TYP;
                mConstrainedMX = val == StringTable.hdl(15671);
            }
            val = ZenviNia.STEP.ParserSTEP.StripField(str, ref pos, len);
            if (val.ToUpper().StartsWith(StringTable.hdl(15635)))
                double.TryParse(val.Substring(10, val.Length - 11), out mStiffnessMY);
            else
            {
                mKeyMY = ConditionKeyword.LAGER_TYP;
                mConstrainedMY = val == StringTable.hdl(15671);
            }
            val = ZenviNia.STEP.ParserSTEP.StripField(str, ref pos, len);
            if (val.ToUpper().StartsWith(StringTable.hdl(15635)))
                double.TryParse(val.Substring(10, val.Length - 11), out mStiffnessMZ);
            else
            {
                mKeyMZ = ConditionKeyword.LAGER_TYP;
                mConstrainedMZ = val == StringTable.hdl(15671);
            }
            val = ZenviNia.STEP.ParserSTEP.StripField(str, ref pos, len);
            if (val.ToUpper().StartsWith(StringTable.hdl(15635)))
                double.TryParse(val.Substring(10, val.Length - 11), out mStiffnessMW);
            else
            {
                mKeyMW = ConditionKeyword.LAGER_TYP;
                mConstrainedMW = val == StringTable.hdl(15671);
            }
        }
        /// <summary>
        /// Transfers the translational and rotational X, Y and Z conditions to an IFC point
        /// connection; MW and its flag are not read here.
        /// </summary>
        internal void ApplyToConnection(ZenviNia.Ifc.IfcStructuralPointConnection ifcSPC)
        {
            double tol = 1e-9;
            bool constrainedTranslation = mConstrainedUX || mConstrainedUY || mConstrainedUZ;
            bool constrainedRotation = mConstrainedMX || mConstrainedMY || mConstrainedMZ;
            // Leaves the connection untouched when nothing is constrained and all six stiffness
            // magnitudes are below tol. A NaN stiffness fails the < tol test, so a record with
            // unset stiffnesses does not return here and instead gets a condition whose
            // unconstrained axes are all null.
            if (!constrainedTranslation && !constrainedRotation && (System.Math.Abs(mStiffnessUX) < tol)
                && (System.Math.Abs(mStiffnessUY) < tol) && (System.Math.Abs(mStiffnessUZ) < tol) && (System.Math.Abs(mStiffnessMX) < tol)
                && (System.Math.Abs(mStiffnessMY) < tol) && (System.Math.Abs(mStiffnessMZ) < tol))
                return;
            // Creates the condition in the connection's own model context and assigns it to
            // AppliedCondition in one step, replacing any condition set there before.
            ZenviNia.Ifc.IfcBoundaryNodeCondition support = ifcSPC.AppliedCondition = new ZenviNia.Ifc.IfcBoundaryNodeCondition(ifcSPC.ModelContext);
            // Per axis a constraint wins and becomes a rigid select; otherwise a stiffness above
            // tol becomes a spring value, and anything else, including 0 or NaN, becomes null.
            // Translational stiffness is multiplied by 1000, so 2.5 becomes 2500.
            support.TranslationalStiffnessX = mConstrainedUX ? new ZenviNia.Ifc.IfcTranslationalStiffnessSelect(true) : (System.Math.Abs(mStiffnessUX) > tol) ? new ZenviNia.Ifc.IfcTranslationalStiffnessSelect(mStiffnessUX * 1000) : null;
            support.TranslationalStiffnessY = mConstrainedUY ? new ZenviNia.Ifc.IfcTranslationalStiffnessSelect(true) : (System.Math.Abs(mStiffnessUY) > tol) ? new ZenviNia.Ifc.IfcTranslationalStiffnessSelect(mStiffnessUY * 1000) : null;
            support.TranslationalStiffnessZ = mConstrainedUZ ? new ZenviNia.Ifc.IfcTranslationalStiffnessSelect(true) : (System.Math.Abs(mStiffnessUZ) > tol) ? new ZenviNia.Ifc.IfcTranslationalStiffnessSelect(mStiffnessUZ * 1000) : null;
            // Rotational stiffness is multiplied by 180/π, the degrees-per-radian factor, so 1.0
            // becomes about 57.2958.
            support.RotationalStiffnessX = mConstrainedMX ? new ZenviNia.Ifc.IfcRotationalStiffnessSelect(true) : (System.Math.Abs(mStiffnessMX) > tol) ? new ZenviNia.Ifc.IfcRotationalStiffnessSelect(mStiffnessMX * 180 / System.Math.PI) : null;
            support.RotationalStiffnessY = mConstrainedMY ? new ZenviNia.Ifc.IfcRotationalStiffnessSelect(true) : (System.Math.Abs(mStiffnessMY) > tol) ? new ZenviNia.Ifc.IfcRotationalStiffnessSelect(mStiffnessMY * 180 / System.Math.PI) : null;
            support.RotationalStiffnessZ = mConstrainedMZ ? new ZenviNia.Ifc.IfcRotationalStiffnessSelect(true) : (System.Math.Abs(mStiffnessMZ) > tol) ? new ZenviNia.Ifc.IfcRotationalStiffnessSelect(mStiffnessMZ * 180 / System.Math.PI) : null;
        }
        /// <summary>
        /// Only adds this record to tables.BoundaryConditions; unlike Action.AddToModel, no IFC
        /// entity is created here.
        /// </summary>
        internal override void AddToModel(ZenviNia.Ifc.IfcStructuralAnalysisModel mdl, DatabaseDSTV.LookupTables tables)
        {
            tables.BoundaryConditions.Add(this);
        }
        #endregion
    }
}
