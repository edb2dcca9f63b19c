/*
 * Holds a node record with its text UID, number, date stamp and links to a SubStructure and a
 * Vertex, parsed from and written to a positional STEP-style string. AddToModel maps the vertex
 * coordinates through the substructure's local plane into a global point and creates an
 * IfcStructuralPointConnection there. It stores the connection in tables.PointConnections under
 * this record's StepId, where Nodal_Action.CreateLoads looks it up.
 */
using System;
using ZenviNia.Ifc;
using ZenviNia.STEP;
using Rhino.Geometry;

namespace ZenviNia.DSTV
{
	public class Node : BaseClassDSTV
	{
		#region Properties
		private int m_NR = int.MinValue;
		public int Number { get { return m_NR; } set { m_NR = value; } }
		private string m_UID;
		public SubStructure SUB { get { return database[m_SUB] as SubStructure; } set { m_SUB = value.StepId; } }
		private int m_SUB;

		public Vertex Position { get { return database[m_K] as Vertex; } set { m_K = value.StepId; } }
		private int m_K;
		public string UID { get { return m_UID; } set { m_UID = value; } }
		public string Date { get { return m_Date; } set { m_Date = value; } }
		private string m_Date = "";
		#endregion
		internal Node() : base()
		{ }
		internal Node(DSTV.DatabaseDSTV dstv, int nr, SubStructure sub, Vertex k) : base(dstv)
		{
			// A node built in code gets a UID of "#" plus its number, so number 7 gives "#7".
			m_UID = "#" + nr;
			m_Date = System.DateTime.Now.ToString("yyyy.MM.dd hh:mm:ss");
			m_NR = nr;
			m_SUB = sub.StepId;
			m_K = k.StepId;
		}
		protected override string BuildStringSTEP()
		{
			// The UID comes first here, matching the order Parse reads the fields.
			return "'" + m_UID + "'," + ParserSTEP.IntOptionalToString(m_NR) + ",'" + m_Date + "'," + ParserSTEP.LinkToString(m_SUB) + "," + ParserSTEP.LinkToString(m_K);
		}
		#region Parsing
		internal static Node Parse(String str)
		{
			Node item = new Node();
			int pos = 0;
			item.Parse(str, ref pos, str.Length);
			return item;
		}

		protected void Parse(String str, ref Int32 pos, Int32 len)
		{
			m_UID = ParserSTEP.StripString(str, ref pos, len);
			m_NR = ParserSTEP.StripInt(str, ref pos, len);
			m_Date = ParserSTEP.StripString(str, ref pos, len);
			m_SUB = ParserSTEP.StripLink(str, ref pos, len);
			m_K = ParserSTEP.StripLink(str, ref pos, len);
		}
		#endregion
		internal override void AddToModel(IfcStructuralAnalysisModel model, DatabaseDSTV.LookupTables tables)
		{
			Vertex v = Position;
			Plane localPlane = SUB.LocalPlane;
			// PointAt treats the vertex coordinates as distances along the plane's axes from its
			// origin; with origin (10,0,0), world-aligned axes and vertex (1,2,3), the point is
			// (11,2,3).
			Point3d p = localPlane.PointAt(v.X, v.Y, v.Z);
			IfcStructuralPointConnection point = new IfcStructuralPointConnection(model, new IfcVertexPoint(new IfcCartesianPoint(model.ModelContext, p)));
			// A positive number becomes the connection's name with the UID kept as description; a
			// number of 0 or int.MinValue leaves the UID as the name.
			if(m_NR > 0)
			{
				point.Name = m_NR.ToString();
				point.Description = m_UID;
			}
			else
				point.Name = m_UID;
			tables.PointConnections.Add(StepId, point);
		}
	}
}
