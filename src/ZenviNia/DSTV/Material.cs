/*
 * Stores a material record's name and mechanical values, read from and written to a positional
 * STEP-style string. Unset numbers stay NaN and are written through the optional-double formatter.
 * AddToModel creates an IfcMaterial with the name and passes the stiffness, expansion and density
 * values to SetMechanical. It registers the material in tables.Materials under this record's
 * StepId.
 */
using System;
using System.Collections.Generic;
using ZenviNia.Ifc;
using ZenviNia.STEP;

namespace ZenviNia.DSTV
{
	public class Material : BaseClassDSTV
	{
		#region Properties
		/// <summary>
		/// Stays int.MinValue until Parse replaces it.
		/// </summary>
		private int m_NR = int.MinValue;
		public string Name { get { return m_BEZ; } set { m_BEZ = value; } }
		private string m_BEZ = "";

		public double YoungsModulus { get { return m_E; } set { m_E = value; } }
		private double m_E = double.NaN;
		public double ShearModulus { get { return m_G; } set { m_G = value; } }
		private double m_G = double.NaN;
		public double Density { get { return m_RHO; } set { m_RHO = value; } }
		private double m_RHO = double.NaN;
		public double ALPHA_T { get { return m_ALPHA_T; } set { m_ALPHA_T = value; } }
		private double m_ALPHA_T = double.NaN;

		private double m_F_Y = double.NaN;
		private double m_F_U = double.NaN;
		private double m_E_C_U = double.NaN;
		private double m_EPSILON_U = double.NaN;
		#endregion
		public Material() : base()
		{ }
		internal Material(ZenviNia.DSTV.DatabaseDSTV dstv, string bez) : base(dstv)
		{
			m_BEZ = bez;
		}
		protected override string BuildStringSTEP()
		{
			// The name is written between single quotes, and the field order matches Parse.
			return ParserSTEP.IntOptionalToString(m_NR) + ",'" + Name + "'," + ParserSTEP.DoubleOptionalToString(m_E) + "," + ParserSTEP.DoubleOptionalToString(m_G) + "," + ParserSTEP.DoubleOptionalToString(m_RHO) + "," + ParserSTEP.DoubleOptionalToString(m_ALPHA_T) + "," + ParserSTEP.DoubleOptionalToString(m_F_Y) + "," + ParserSTEP.DoubleOptionalToString(m_F_U) + "," + ParserSTEP.DoubleOptionalToString(m_E_C_U) + "," + ParserSTEP.DoubleOptionalToString(m_EPSILON_U);
		}
		#region Parsing
		internal static Material Parse(String str)
		{
			Material item = new Material();
			int pos = 0;
			item.Parse(str, ref pos, str.Length);
			return item;
		}

		protected void Parse(String str, ref Int32 pos, Int32 len)
		{
			m_NR = ParserSTEP.StripInt(str, ref pos, len);
			// The name is read as a quoted string, in the same position BuildStringSTEP writes it.
			m_BEZ = ParserSTEP.StripString(str, ref pos, len);
			m_E = ParserSTEP.StripDouble(str, ref pos, len);
			m_G = ParserSTEP.StripDouble(str, ref pos, len);
			m_RHO = ParserSTEP.StripDouble(str, ref pos, len);
			m_ALPHA_T = ParserSTEP.StripDouble(str, ref pos, len);
			m_F_Y = ParserSTEP.StripDouble(str, ref pos, len);
			m_F_U = ParserSTEP.StripDouble(str, ref pos, len);
			m_E_C_U = ParserSTEP.StripDouble(str, ref pos, len);
			m_EPSILON_U = ParserSTEP.StripDouble(str, ref pos, len);
		}
		#endregion
		internal override void AddToModel(IfcStructuralAnalysisModel model, DatabaseDSTV.LookupTables tables)
		{
			IfcMaterial mat = new IfcMaterial(model.ModelContext, Name);
			// Only Young's modulus, shear modulus, ALPHA_T and density reach SetMechanical, with 0
			// in the first and fourth positions and an empty list; the four strength and strain
			// fields parsed above are not used here.
			mat.SetMechanical(0, YoungsModulus, ShearModulus, 0, ALPHA_T, Density, new List<int>());
			// Other records look the material up by this record's StepId, not by m_NR.
			tables.Materials.Add(StepId, mat);
		}
	}
}
