/*
 * Holds one nodal load record, parsed from and written to a positional STEP-style string.
 * AddToModel only queues it in tables.NodalActions. CreateLoads later builds a single force or
 * moment and attaches it to every listed node. It does this through an IfcStructuralPointAction on
 * the point connection that Node.AddToModel stored under that node's StepId. So node records must
 * be added before CreateLoads runs, and m_ACT must already have a load case in tables.LoadCases.
 */
using System;
using System.Collections.Generic;
using ZenviNia.Ifc;
using ZenviNia.STEP;

namespace ZenviNia.DSTV
{
	public class Nodal_Action : BaseClassDSTV
	{
		#region Properties
		private int m_NR = int.MinValue;
		public int Number { get { return m_NR; } set { m_NR = value; } }

		/// <summary>
		/// StepIds of the loaded nodes; each one must be a key of tables.PointConnections when
		/// CreateLoads runs.
		/// </summary>
		private List<int> m_KP_NR = new List<int>();
		private int m_ACT;
		/// <summary>
		/// The getter looks up m_ACT in the database and casts with as, so it gives null when that
		/// entry is not an Action.
		/// </summary>
		public Action ACT { get { return database[m_ACT] as Action; } set { m_ACT = value.StepId; } }
		private Nodal_ActionKSEnum m_KS;
		private Nodal_ActionRIEnum m_RI;
		private Nodal_ActionTypeEnum m_TYPE;
		private double m_Py = double.NaN;
		#endregion
		internal Nodal_Action() : base()
		{ }

		protected override string BuildStringSTEP()
		{
			// Unlike the other records, the number is written with IntToString rather than the
			// optional formatter; the field order matches Parse.
			return ParserSTEP.IntToString(m_NR) + "," + ParserSTEP.ListLinksToString(m_KP_NR) + "," + ParserSTEP.LinkToString(m_ACT) + ",." + m_KS.ToString() + ".,." + m_RI.ToString() + ".,." + m_TYPE.ToString() + ".," + ParserSTEP.DoubleToString(m_Py);
		}
		#region Parsing
		internal static Nodal_Action Parse(String str)
		{
			Nodal_Action item = new Nodal_Action();
			int pos = 0;
			item.Parse(str, ref pos, str.Length);
			return item;
		}

		protected void Parse(String str, ref Int32 pos, Int32 len)
		{
			m_NR = ParserSTEP.StripInt(str, ref pos, len);
			m_KP_NR = ParserSTEP.StripListLink(str, ref pos, len);
			m_ACT = ParserSTEP.StripLink(str, ref pos, len);
			// Dotted enum tokens are stripped of dots and parsed case-insensitively; a failed
			// parse leaves the enum's zero value.
			Enum.TryParse(ParserSTEP.StripField(str, ref pos, len).Replace(".", ""), true, out m_KS);
			Enum.TryParse(ParserSTEP.StripField(str, ref pos, len).Replace(".", ""), true, out m_RI);
			Enum.TryParse(ParserSTEP.StripField(str, ref pos, len).Replace(".", ""), true, out m_TYPE);
			m_Py = ParserSTEP.StripDouble(str, ref pos, len);
		}
		#endregion
		internal override void AddToModel(IfcStructuralAnalysisModel model, DatabaseDSTV.LookupTables tables)
		{
			tables.NodalActions.Add(this);
		}
		internal void CreateLoads(DatabaseIfc model, DatabaseDSTV.LookupTables tables)
		{
			IfcStructuralLoadCase loadCase = tables.LoadCases[m_ACT];
			IfcStructuralLoadSingleForce singleForce = null;
			// The direction picks the single force or moment component that carries m_Py; the
			// others stay unset.
			if (m_RI == Nodal_ActionRIEnum.UX)
				singleForce = new IfcStructuralLoadSingleForce(model) { ForceX = m_Py };
			else if (m_RI == Nodal_ActionRIEnum.UY)
				singleForce = new IfcStructuralLoadSingleForce(model) { ForceY = m_Py };
			else if (m_RI == Nodal_ActionRIEnum.UZ)
				singleForce = new IfcStructuralLoadSingleForce(model) { ForceZ = m_Py };
			else if (m_RI == Nodal_ActionRIEnum.MX)
				singleForce = new IfcStructuralLoadSingleForce(model) { MomentX = m_Py };
			else if (m_RI == Nodal_ActionRIEnum.MY)
				singleForce = new IfcStructuralLoadSingleForce(model) { MomentY = m_Py };
			else if (m_RI == Nodal_ActionRIEnum.MZ)
				singleForce = new IfcStructuralLoadSingleForce(model) { MomentZ = m_Py };
			// All nodes share one load object; the last argument is true only for WCS, whereas
			// Element_Action passes its flag as true for CYS or SCS.
			m_KP_NR.ForEach((a) => { new IfcStructuralPointAction(loadCase, tables.PointConnections[a], singleForce, m_KS == Nodal_ActionKSEnum.WCS); });
		}
	}
}
