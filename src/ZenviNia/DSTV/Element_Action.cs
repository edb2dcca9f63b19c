/*
 * Holds one element load record read from a comma-separated STEP-style parameter string, writes it
 * back in the same field order, and later turns it into IFC structural actions on curve members.
 * Parse fills the fields strictly by position, and BuildStringSTEP emits them in that same order.
 * AddToModel only queues the record in tables.ElementActions. CreateLoads runs afterwards and
 * needs the load case for m_ACT in tables.LoadCases and every listed member number in the
 * curveMembers dictionary. It builds a point load or a uniform line load depending on the loaded
 * length.
 */
using System;
using System.Collections.Generic;
using ZenviNia.Ifc;
using ZenviNia.STEP;

namespace ZenviNia.DSTV
{
	public class Element_Action : BaseClassDSTV
	{
		#region Properties
		/// <summary>
		/// Stays int.MaxValue until Parse replaces it, and is written through the optional-int
		/// formatter.
		/// </summary>
		private int m_NR = int.MaxValue;
		public int Number { get { return m_NR; } }

		/// <summary>
		/// Numbers of the loaded curve members; CreateLoads indexes curveMembers with each one, so
		/// a number missing from that dictionary throws.
		/// </summary>
		private List<int> m_BE_NR = new List<int>();

		private int m_ACT;
		private Element_ActionKSEnum m_KS;
		private double m_OX;
		private double m_L;
		private Element_ActionRIEnum m_RI;
		private Element_ActionTypeEnum m_TYPE;
		private double m_Py;
		/// <summary>
		/// NaN means no second value, and CreateLoads then applies the load; a parsed value
		/// differing from m_Py by 1e-6 or more makes CreateLoads skip the whole record.
		/// </summary>
		private double m_Pz = double.NaN;
		#endregion
		internal Element_Action() : base()
		{ }

		/// <summary>
		/// The field order here must match Parse exactly, with enum fields wrapped in dots.
		/// </summary>
		protected override string BuildStringSTEP()
		{
			return ParserSTEP.IntOptionalToString(m_NR) + "," + ParserSTEP.ListLinksToString(m_BE_NR) + "," + ParserSTEP.LinkToString(m_ACT) + ",." + m_KS.ToString() + ".," + ParserSTEP.DoubleToString(m_OX) + "," + ParserSTEP.DoubleToString(m_L) + ",." + m_RI.ToString() + ".,." + m_TYPE + ".," + ParserSTEP.DoubleToString(m_Py) + "," + ParserSTEP.DoubleOptionalToString(m_Pz);
		}
		#region Parsing
		internal static Element_Action Parse(String str)
		{
			Element_Action item = new Element_Action();
			int pos = 0;
			item.Parse(str, ref pos, str.Length);
			return item;
		}

		protected void Parse(String str, ref Int32 pos, Int32 len)
		{
			m_NR = ParserSTEP.StripInt(str, ref pos, len);
			m_BE_NR = ParserSTEP.StripListLink(str, ref pos, len);
			m_ACT = ParserSTEP.StripLink(str, ref pos, len);
			// Enum fields arrive as dotted tokens such as .CYS., so the dots are removed before a
			// case-insensitive parse; if parsing fails, the field gets the enum's zero value.
			Enum.TryParse(ParserSTEP.StripField(str, ref pos, len).Replace(".", ""), true, out m_KS);
			m_OX = ParserSTEP.StripDouble(str, ref pos, len);
			m_L = ParserSTEP.StripDouble(str, ref pos, len);
			Enum.TryParse(ParserSTEP.StripField(str, ref pos, len).Replace(".", ""), true, out m_RI);
			Enum.TryParse(ParserSTEP.StripField(str, ref pos, len).Replace(".", ""), true, out m_TYPE);
			m_Py = ParserSTEP.StripDouble(str, ref pos, len);
			m_Pz = ParserSTEP.StripDouble(str, ref pos, len);
		}
		#endregion
		internal override void AddToModel(IfcStructuralAnalysisModel model, DatabaseDSTV.LookupTables tables)
		{
			tables.ElementActions.Add(this);
		}
		internal void CreateLoads(DatabaseIfc model, DatabaseDSTV.LookupTables tables, Dictionary<int, IfcStructuralCurveMember> curveMembers)
		{
			IfcStructuralLoadCase loadCase = tables.LoadCases[m_ACT];
			// Only the CYS and SCS systems set the local-system flag passed to every action
			// created below.
			bool isLocalSystem = (m_KS == Element_ActionKSEnum.CYS || m_KS == Element_ActionKSEnum.SCS);
			const double refTol = 0.001;
			double tol = model.Tolerance;
			// Only uniform loads are handled: Py=2 with Pz=3 returns without creating anything,
			// while Pz=NaN or Pz=2 continues.
			if(!double.IsNaN(m_Pz) && !(Math.Abs(m_Pz - m_Py) < 1e-6))
				return;
			// A loaded length under 0.001 is treated as a concentrated load at offset m_OX along
			// each member.
			if(m_L < refTol)
			{
				IfcStructuralLoadSingleForce pointLoad = null;
				// The direction picks the single force or moment component that carries m_Py; the
				// other components are left unset.
				if(m_RI == Element_ActionRIEnum.UX)
					pointLoad = new IfcStructuralLoadSingleForce(model) { ForceX = m_Py };
				else if(m_RI == Element_ActionRIEnum.UY)
					pointLoad = new IfcStructuralLoadSingleForce(model) { ForceY = m_Py };
				else if(m_RI == Element_ActionRIEnum.UZ)
					pointLoad = new IfcStructuralLoadSingleForce(model) { ForceZ = m_Py };
				else if(m_RI == Element_ActionRIEnum.MX)
					pointLoad = new IfcStructuralLoadSingleForce(model) { MomentX = m_Py };
				else if(m_RI == Element_ActionRIEnum.MY)
					pointLoad = new IfcStructuralLoadSingleForce(model) { MomentY = m_Py };
				else if(m_RI == Element_ActionRIEnum.MZ)
					pointLoad = new IfcStructuralLoadSingleForce(model) { MomentZ = m_Py };
				IfcStructuralLoadConfiguration configuration = new IfcStructuralLoadConfiguration(pointLoad, m_OX);
				// One discrete curve action is created per listed member, all sharing the same
				// configuration and load.
				m_BE_NR.ForEach((a) => { new IfcStructuralCurveAction(loadCase, curveMembers[a], configuration, isLocalSystem, false, IfcStructuralCurveActivityTypeEnum.DISCRETE); });
				return;
			}
			IfcStructuralLoadLinearForce linearForce = null;
			// Force components are multiplied by 1000 while moment components are not, so Py=2.5
			// in UZ gives LinearForceZ=2500 but Py=2.5 in MZ gives LinearMomentZ=2.5.
			if(m_RI == Element_ActionRIEnum.UX)
				linearForce = new IfcStructuralLoadLinearForce(model) { LinearForceX = m_Py * 1000 };
			else if(m_RI == Element_ActionRIEnum.UY)
				linearForce = new IfcStructuralLoadLinearForce(model) { LinearForceY = m_Py * 1000 };
			else if(m_RI == Element_ActionRIEnum.UZ)
				linearForce = new IfcStructuralLoadLinearForce(model) { LinearForceZ = m_Py * 1000 };
			else if(m_RI == Element_ActionRIEnum.MX)
				linearForce = new IfcStructuralLoadLinearForce(model) { LinearMomentX = m_Py };
			else if(m_RI == Element_ActionRIEnum.MY)
				linearForce = new IfcStructuralLoadLinearForce(model) { LinearMomentY = m_Py };
			else if(m_RI == Element_ActionRIEnum.MZ)
				linearForce = new IfcStructuralLoadLinearForce(model) { LinearMomentZ = m_Py };
			List<IfcStructuralCurveMember> others = new List<IfcStructuralCurveMember>();
			// With zero offset, a member whose line length matches m_L within 0.001 gets a
			// whole-member linear action; for m_L=5, a length of 5.0004 qualifies and a length of
			// 6 goes to others.
			if(m_OX < refTol)
			{
				foreach(int i in m_BE_NR)
				{
					IfcStructuralCurveMember scm = curveMembers[i];
					if(Math.Abs(m_L - scm.Line(tol).Length) < refTol)
						new IfcStructuralLinearAction(loadCase, curveMembers[i], linearForce, isLocalSystem, false);
					else
						others.Add(curveMembers[i]);
				}
			}
			else
				others.AddRange(m_BE_NR.ConvertAll(new Converter<int, IfcStructuralCurveMember>((a) => { return curveMembers[a]; })));
			if (others.Count > 0)
			{
				// The same load is used at both ends, so the span is uniform; for m_OX=1 and m_L=2
				// it covers positions 1 to 3.
				IfcStructuralLoadConfiguration configuration = new IfcStructuralLoadConfiguration(linearForce, m_OX, linearForce, m_OX + m_L);
				others.ForEach((a) => { new IfcStructuralCurveAction(loadCase, a, configuration, isLocalSystem, false, IfcStructuralCurveActivityTypeEnum.LINEAR); });
			}
		}
	}
}
