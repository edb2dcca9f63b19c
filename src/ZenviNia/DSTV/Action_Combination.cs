/*
 * Holds one ACTION_COMBINATION record, parsed in order as its number, a link to another record, a
 * list of linked actions, a list of factors, a verification kind, a name and a value. Only NR is
 * exposed; the links and factors stay in private fields.
 */
using System;
using System.Collections.Generic;

namespace ZenviNia.DSTV
{
    /// <summary>
    /// Class representing the ACTION_COMBINATION data block
    /// </summary>
    public class Action_Combination : BaseClassDSTV
    {
        /// <summary> Number/ID of Limit State Combination to be assigned Load Cases in Limit State</summary>
        public int NR { get { return mNumber; } }
        private int mNumber = int.MaxValue;
        private List<int> mActionLinks = new List<int>();
        private List<double> mFactors = new List<double>();
        private ActionVerfEnum mVerification = ActionVerfEnum.E_TH_II_O;
        private int mReference;
        private double mValue = double.NaN;
        private string mName;
        internal static Action_Combination Parse(string str)
        {
            Action_Combination ent = new Action_Combination();
            int pos = 0;
            ent.Parse(str, ref pos, str.Length);
            return ent;
        }
        /// <summary>
        /// Method to extract data from STEP string
        /// </summary>
        protected void Parse(string str, ref int pos, int len)
        {
            mNumber = ZenviNia.STEP.ParserSTEP.StripInt(str, ref pos, len);
            mReference = ZenviNia.STEP.ParserSTEP.StripLink(str, ref pos, len);
            mActionLinks = ZenviNia.STEP.ParserSTEP.StripListLink(str, ref pos, len);
            mFactors = ZenviNia.STEP.ParserSTEP.StripListDouble(str, ref pos, len);
            // A marker text is removed and the rest matched case-insensitively to ActionVerfEnum;
            // on no match mVerification takes the enum's default value, not the E_TH_II_O
            // initializer.
            Enum.TryParse<ActionVerfEnum>(ZenviNia.STEP.ParserSTEP.StripField(str, ref pos, len).Replace(StringTable.hdl(10885), ""), true, out mVerification);
            mName = ZenviNia.STEP.ParserSTEP.StripString(str, ref pos, len);
            mValue = ZenviNia.STEP.ParserSTEP.StripDouble(str, ref pos, len);
        }
    }
}
