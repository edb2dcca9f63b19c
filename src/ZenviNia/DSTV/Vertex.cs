/*
 * Holds a numbered point with X, Y, Z and a fourth value m_T, parsed from and written to a
 * positional STEP-style string. SubStructure and Node read the coordinates, through Point or
 * X/Y/Z, to build planes and place nodes.
 */
using System;
using ZenviNia.STEP;

namespace ZenviNia.DSTV
{
	public class Vertex : BaseClassDSTV
	{
		#region Properties
		public int Number { get { return m_NO; } set { m_NO = value; } }
		private int m_NO;
		public double X { get { return m_X; } set { m_X = value; } }
		public double Y { get { return m_Y; } set { m_Y = value; } }
		public double Z { get { return m_Z; } set { m_Z = value; } }
		/// <summary>
		/// X defaults to 0, while Y, Z and m_T default to NaN until set or parsed.
		/// </summary>
		private double m_X;
		private double m_Y = double.NaN;
		private double m_Z = double.NaN;
		/// <summary>
		/// m_T is only parsed and written back; nothing else here reads it.
		/// </summary>
		private double m_T = double.NaN;
		#endregion
		public Vertex() : base()
		{ }
		internal Vertex(DatabaseDSTV dstv, int no, double x, double y, double z) : base(dstv)
		{
			Number = no;
			X = x;
			Y = y;
			Z = z;
		}
		internal Vertex(DatabaseDSTV dstv, double x, double y, double z) : base(dstv)
		{
			// A vertex created without a number gets int.MinValue, which is written through the
			// optional-int formatter.
			Number = int.MinValue;
			X = x;
			Y = y;
			Z = z;
		}
		protected override string BuildStringSTEP()
		{
			return ParserSTEP.IntOptionalToString(m_NO) + "," + ParserSTEP.DoubleOptionalToString(m_X) + "," + ParserSTEP.DoubleOptionalToString(m_Y) + "," + ParserSTEP.DoubleOptionalToString(m_Z) + "," + ParserSTEP.DoubleOptionalToString(m_T);
		}
		#region Parsing
		internal static Vertex Parse(String str)
		{
			Vertex item = new Vertex();
			int pos = 0;
			item.Parse(str, ref pos, str.Length);
			return item;
		}

		protected virtual void Parse(String str, ref Int32 pos, Int32 len)
		{
			m_NO = ParserSTEP.StripInt(str, ref pos, len);
			m_X = ParserSTEP.StripDouble(str, ref pos, len);
			m_Y = ParserSTEP.StripDouble(str, ref pos, len);
			m_Z = ParserSTEP.StripDouble(str, ref pos, len);
			m_T = ParserSTEP.StripDouble(str, ref pos, len);
		}
		#endregion
		internal Rhino.Geometry.Point3d Point
		{
			// A new point is built on each read from X, Y and Z only; m_T is not included.
			get { return new Rhino.Geometry.Point3d(m_X, m_Y, m_Z); }
		}
	}
}
