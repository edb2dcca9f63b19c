/*
 * Holds one ACTION record of a DSTV database. Parse reads its fields from a STEP-style argument
 * string through ParserSTEP, and BuildStringSTEP writes them back out. AddToModel turns the record
 * into an IFC structural load case, using the action type read by Parse to pick the IFC action
 * type and source.
 */
using System;

namespace ZenviNia.DSTV
{
    /// <summary>
    /// Class representing the ACTION data block
    /// </summary>
    public class Action : BaseClassDSTV
    {
        /// <summary> Number/ID of the Action to be assigned Load Cases in Actions File</summary>
        public int NR { get { return mNumber; } set { mNumber = value; } }
        /// <summary> Date of the Action to be assigned Load Cases in Actions File</summary>
        public string Date { get { return mDate; } set { mDate = value; } }
        /// <summary> Type of Action to be assigned Load Cases</summary>
        public ActionTypeEnum Type { get { return mType; } }
        /// <summary>
        /// Values left in place for a record that never goes through Parse: number int.MaxValue,
        /// type PERMANENT and NaN for the four values.
        /// </summary>
        private int mNumber = int.MaxValue;
        private string mLabel
          , mDate;
        private ActionTypeEnum mType = ActionTypeEnum.PERMANENT;
        private double mValue1 = double.NaN, mValue2 = double.NaN
          , mValue3 = double.NaN, mValue4 = double.NaN;
        private string mName;
        internal Action()
        { }

        #region GeneratedCode
        /// <summary>
        /// Method to build STEP string
        /// </summary>
        protected override string BuildStringSTEP()
        {
            // Writes label, date, type name, the four values and name in that order; the number is
            // not among the written fields.
            return StringTable.hdl(11236) + mLabel + StringTable.hdl(11245) + mDate + StringTable.hdl(13656) + mType.ToString() + StringTable.hdl(12311)
              + ZenviNia.STEP.ParserSTEP.DoubleOptionalToString(mValue1) + StringTable.hdl(12304)
              + ZenviNia.STEP.ParserSTEP.DoubleOptionalToString(mValue2) + StringTable.hdl(12304)
              + ZenviNia.STEP.ParserSTEP.DoubleOptionalToString(mValue3) + StringTable.hdl(12304)
              + ZenviNia.STEP.ParserSTEP.DoubleOptionalToString(mValue4) + StringTable.hdl(12306)
              + mName + StringTable.hdl(11236);
        }
        internal static Action Parse(string str)
        {
            Action ent = new Action();
            int pos = 0;
            ent.Parse(str, ref pos, str.Length);
            return ent;
        }
        /// <summary>
        /// Method to extract data from STEP string
        /// </summary>
        protected void Parse(string str, ref int pos, int len)
        {
            // Field order is label, number, date, type, four doubles, name; each Strip call moves
            // pos past the field it reads.
            mLabel = ZenviNia.STEP.ParserSTEP.StripString(str, ref pos, len);
            mNumber = ZenviNia.STEP.ParserSTEP.StripInt(str, ref pos, len);
            mDate = ZenviNia.STEP.ParserSTEP.StripString(str, ref pos, len);
            // Removes a marker text from the field, then matches the rest case-insensitively
            // against ActionTypeEnum; on no match TryParse still writes mType, leaving the enum's
            // default value rather than the PERMANENT initializer.
            Enum.TryParse<ActionTypeEnum>(ZenviNia.STEP.ParserSTEP.StripField(str, ref pos, len).Replace(StringTable.hdl(15659), ""), true, out mType);
            mValue1 = ZenviNia.STEP.ParserSTEP.StripDouble(str, ref pos, len);
            mValue2 = ZenviNia.STEP.ParserSTEP.StripDouble(str, ref pos, len);
            mValue3 = ZenviNia.STEP.ParserSTEP.StripDouble(str, ref pos, len);
            mValue4 = ZenviNia.STEP.ParserSTEP.StripDouble(str, ref pos, len);
            mName = ZenviNia.STEP.ParserSTEP.StripString(str, ref pos, len);
        }

        internal override void AddToModel(ZenviNia.Ifc.IfcStructuralAnalysisModel mdl, DatabaseDSTV.LookupTables tables)
        {
            ZenviNia.Ifc.IfcActionTypeEnum ato = default(ZenviNia.Ifc.IfcActionTypeEnum);
            ZenviNia.Ifc.IfcActionSourceTypeEnum ast = default(ZenviNia.Ifc.IfcActionSourceTypeEnum);
            // PERMANENT and VARIABLE set both an IFC type and source; EXTRAORDINARY sets only the
            // type, so its source keeps the enum default, as do both for any type not handled.
            switch (mType)
            {
                case ActionTypeEnum.PERMANENT:
                    {
                        ato = ZenviNia.Ifc.IfcActionTypeEnum.PERMANENT_G;
                        ast = ZenviNia.Ifc.IfcActionSourceTypeEnum.DEAD_LOAD_G;
                        break;
                    }
                case ActionTypeEnum.VARIABLE:
                    {
                        ato = ZenviNia.Ifc.IfcActionTypeEnum.VARIABLE_Q;
                        ast = ZenviNia.Ifc.IfcActionSourceTypeEnum.LIVE_LOAD_Q;
                        break;
                    }
                case ActionTypeEnum.EXTRAORDINARY:
                    {
                        ato = ZenviNia.Ifc.IfcActionTypeEnum.EXTRAORDINARY_A;
                        break;
                    }
            }
            // IMPERFECTION becomes a permanent action whose source is a system imperfection.
            if (mType == ActionTypeEnum.IMPERFECTION)
            {
                ato = ZenviNia.Ifc.IfcActionTypeEnum.PERMANENT_G;
                ast = ZenviNia.Ifc.IfcActionSourceTypeEnum.SYSTEM_IMPERFECTION;
            }
            // Stored in tables.LoadCases under this record's StepId, with the file number as ID
            // and mName as name.
            tables.LoadCases.Add(StepId, new ZenviNia.Ifc.IfcStructuralLoadCase(mdl, mName) { ID = mNumber, ActionType = ato, ActionSource = ast });
        }
        #endregion
    }
}
