/*
 * Defines a local coordinate frame from three linked vertices (an origin, a point along the x
 * direction and a reference point) along with a number, type and name. It is parsed from and
 * written to a positional STEP-style string. Node.AddToModel reads LocalPlane to turn vertex
 * coordinates into global points. The plane is built once on first access and then served from
 * cachedPlane.
 */
using System;
using ZenviNia.Ifc;
using ZenviNia.STEP;
using Rhino.Geometry;

namespace ZenviNia.DSTV
{
	public class SubStructure : BaseClassDSTV
	{
		#region Properties
		private int m_NR = int.MinValue;
		public int Number { get { return m_NR; } set { m_NR = value; } }
		public string Name { get { return m_BEZ; } set { m_BEZ = value; } }
		private string m_BEZ;
		private SubStructureTypeEnum m_TYPE = SubStructureTypeEnum.THREE_DIM;

		private int m_KI;
		public Vertex OriginVertex { get { return database[m_KI] as Vertex; } set { m_KI = value.StepId; } }
		private int m_KJ;
		public Vertex XVertex { get { return database[m_KJ] as Vertex; } set { m_KJ = value.StepId; } }
		private int m_KR;
		public Vertex YVertex { get { return database[m_KR] as Vertex; } set { m_KR = value.StepId; } }
		#endregion
		internal Rhino.Geometry.Plane LocalPlane
		{
			get
			{
				// cachedPlane starts as Plane.Unset, which is invalid, so the first read builds
				// it; changing OriginVertex, XVertex or YVertex afterwards does not reset it.
				if (!cachedPlane.IsValid)
				{
					Point3d orig = OriginVertex.Point;
					Vector3d b = XVertex.Point - orig;
					Vector3d r = YVertex.Point - orig;
					// The y direction given is r cross b; with origin (0,0,0), x point (1,0,0) and
					// reference point (0,1,0), b=(1,0,0), r=(0,1,0), and the y direction is
					// (0,0,-1), which makes the plane's normal (0,1,0).
					cachedPlane = new Plane(orig, b, Vector3d.CrossProduct(r, b));
				}
				return cachedPlane;
			}
		}

		internal Plane cachedPlane = Plane.Unset;

		internal SubStructure() : base()
		{ }

		internal SubStructure(DatabaseDSTV dstv, int nr, SubStructureTypeEnum type, String bez, Vertex ki, Vertex kj, Vertex kr) : base(dstv)
		{
			m_NR = nr;
			m_BEZ = bez;
			m_TYPE = type;
			m_KI = ki.StepId;
			m_KJ = kj.StepId;
			m_KR = kr.StepId;
		}
		protected override string BuildStringSTEP()
		{
			// The type is written as a dotted token and the name in quotes, in the order Parse
			// reads them.
			return ParserSTEP.IntOptionalToString(m_NR) + ",." + m_TYPE.ToString() + ".,'" + m_BEZ.ToString() + "'," + ParserSTEP.LinkToString(m_KI) + "," + ParserSTEP.LinkToString(m_KJ) + "," + ParserSTEP.LinkToString(m_KR);
		}
		#region Parsing
		internal static SubStructure Parse(String str)
		{
			SubStructure item = new SubStructure();
			int pos = 0;
			item.Parse(str, ref pos, str.Length);
			return item;
		}

		protected void Parse(String str, ref Int32 pos, Int32 len)
		{
			m_NR = ParserSTEP.StripInt(str, ref pos, len);
			// A failed parse sets m_TYPE to the enum's zero value, replacing the THREE_DIM
			// initializer.
			Enum.TryParse(ParserSTEP.StripField(str, ref pos, len).Replace(".", ""), true, out m_TYPE);
			m_BEZ = ParserSTEP.StripString(str, ref pos, len);
			m_KI = ParserSTEP.StripLink(str, ref pos, len);
			m_KJ = ParserSTEP.StripLink(str, ref pos, len);
			m_KR = ParserSTEP.StripLink(str, ref pos, len);
		}
		#endregion
	}
}
