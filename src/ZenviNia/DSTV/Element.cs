/*
 * Holds one structural member record of a DSTV database: two end nodes, an optional reference
 * vertex, two cross-sections and a material. All of these are stored as integer STEP ids and
 * resolved through the owning database whenever the matching property is read. Records come from
 * the constructor or from Parse, and BuildStringSTEP writes the fields back in the order Parse
 * reads them. AddToModel only queues the element; ToStructuralCurveMember later builds the IFC
 * curve member from caller-supplied connections and profile usage, taking its axis from Direction.
 */
using ZenviNia.Ifc;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using static ZenviNia.DSTV.DatabaseDSTV;
using ZenviNia.STEP;
namespace ZenviNia.DSTV
{
    public class Element : BaseClassDSTV
    {
        #region Fields

        public int ElementNumber { get { return nr; } set {  nr = value; } }
        private int nr = int.MinValue;

        private string label;

        /// <summary>
        /// The getter resolves the ids into a new list on every call. The setter writes slots 0 and
        /// 1 only, so nodes must already hold two ids, as after the main constructor or Parse, and
        /// value needs at least two nodes.
        /// </summary>
        public List<Node> Nodes { get { return nodes.ConvertAll(new Converter<int, Node>(convert)); } set { nodes[0] = value[0].StepId; nodes[1] = value[1].StepId; } }
        private List<int> nodes = new List<int>();

        /// <summary>
        /// An entry that is not a Vertex gives null through the as cast; Direction checks for that
        /// null to pick its fallback.
        /// </summary>
        public Vertex ReferenceVertex { get { return database[kid] as Vertex; } set { kid = value.StepId; } }
        private int kid = int.MinValue;

        private double dx = double.NaN;

        private string date;

        private ElementTypeEnum element_type; 

        private int link = int.MinValue;

        public Cross_Section PrimarySection { get { return database[cs1] as Cross_Section; } set { cs1 = value.StepId; } }
        private int cs1 = int.MinValue;

        public Cross_Section SecondarySection { get { return database[cs2] as Cross_Section; } set { cs2 = value.StepId; } }
        private int cs2 = int.MinValue;

        public Material ElementMaterial { get { return database[mat] as Material; } set { mat = value.StepId; } }
        private int mat = int.MinValue;

        #endregion
        #region Constructors
        
        internal Element() : base() { }
        /// <summary>
        /// n needs at least two nodes and only the first two are kept. cs1, cs2 and mat are stored
        /// by StepId, so none may be null. Number 7 gives the label MEMBER7.
        /// </summary>
        internal Element(DatabaseDSTV db, int i, ElementTypeEnum elementType, List<Node>n, Cross_Section cs1, Cross_Section cs2, Material mat) : base(db)
        {

            label = "MEMBER" + i.ToString();
            nr = i;
            // In .NET "MM" is month, not minutes, so the date field holds day/month/year.
            date = DateTime.Now.ToString("dd/MM/yyyy");
            element_type = elementType;   
            nodes = new List<int>() { n[0].StepId, n[1].StepId };
            this.cs1 = cs1.StepId;
            this.cs2 = cs2.StepId;
            this.mat = mat.StepId;
        }

        
        #endregion
        #region Methods
        /// <summary>
        /// Field order must match Parse: label, number, date, type, node list, reference, dx, link,
        /// both sections, then material.
        /// </summary>
        protected override string BuildStringSTEP()
        {

            return "'" + label + "'," + ParserSTEP.IntOptionalToString(nr) + ",'" + date + "',." + element_type.ToString() + ".," + ParserSTEP.ListLinksToString(nodes) + "," +
                ParserSTEP.LinkToString(kid) + "," + ParserSTEP.DoubleOptionalToString(dx)+ "," + ParserSTEP.LinkToString(link) + "," + ParserSTEP.LinkToString(cs1) + 
                "," +ParserSTEP.LinkToString(cs2) + "," + ParserSTEP.LinkToString(mat);
        }
        internal static Element Parse(string str)
        {
            Element ret = new Element();
            int pos = 0;
            ret.Parse(str, ref pos, str.Length);
            return ret;
        }
        protected void Parse(string str, ref int pos, int len)
        {
            label = ParserSTEP.StripString(str, ref pos, len);
            nr = ParserSTEP.StripInt(str, ref pos, len);
            date = ParserSTEP.StripString(str, ref pos, len);
            Enum.TryParse<ElementTypeEnum> (ParserSTEP.StripField(str, ref pos, len).Replace(".",""), true, out element_type);
            nodes = ParserSTEP.StripListLink(str, ref pos, len);
            kid = ParserSTEP.StripLink(str, ref pos, len);
            dx = ParserSTEP.StripDouble(str, ref pos, len);
            link= ParserSTEP.StripLink(str, ref pos, len);
            cs1 = ParserSTEP.StripLink(str, ref pos, len);
            cs2 = ParserSTEP.StripLink(str, ref pos, len);
            mat = ParserSTEP.StripLink(str, ref pos, len);
        }
        #endregion
        /// <summary>
        /// Only queues the element; ToStructuralCurveMember builds the IFC member from connections
        /// and a profile usage passed in.
        /// </summary>
        internal override void AddToModel(IfcStructuralAnalysisModel model, LookupTables tables)
        {
            tables.Elements.Add(this);
        }
        internal IfcStructuralCurveMember ToStructuralCurveMember(IfcStructuralAnalysisModel model, IfcStructuralPointConnection pc1, IfcStructuralPointConnection pc2, IfcMaterialProfileSetUsage profSetUsage)
        {
            // EULER and ZERO keep RIGID_JOINED_MEMBER and record their kind in ObjectType instead;
            // any type not listed keeps the default with an empty ObjectType.
            IfcStructuralCurveMemberTypeEnum type = IfcStructuralCurveMemberTypeEnum.RIGID_JOINED_MEMBER;
            string strType = "";
            switch (element_type)
            {
                case ElementTypeEnum.CABLE:
                    type = IfcStructuralCurveMemberTypeEnum.CABLE; break;
                case ElementTypeEnum.COMPRESSION:
                    type = IfcStructuralCurveMemberTypeEnum.COMPRESSION_MEMBER; break;
                case ElementTypeEnum.EULER:
                    strType = "EULER"; break;
                case ElementTypeEnum.TENSION:
                    type = IfcStructuralCurveMemberTypeEnum.TENSION_MEMBER; break;
                case ElementTypeEnum.TRUSS:
                    type = IfcStructuralCurveMemberTypeEnum.PIN_JOINED_MEMBER; break;
                case ElementTypeEnum.ZERO:
                    strType = "ZERO_LENGTH"; break;
            }
            IfcDirection dir = IfcDirection.create(model.ModelContext, Direction);
            IfcStructuralCurveMember ele = new IfcStructuralCurveMember(model, pc1, pc2, profSetUsage, dir, nr) { Name = label, PredefinedType = type, ObjectType = strType };
            // Name already holds the label from the initializer, so both branches leave it there;
            // a positive number also copies the label into Description.
            if (nr > 0)
                ele.Description = label;
            else
                ele.Name = label;
            return ele;
        }

        internal Vector3d Direction
        {
            get
            {
                // With a reference vertex, the result points from the first node to it: a node at
                // (0,0,0) and a vertex at (0,0,5) give (0,0,5). Without one, the normal of the
                // first node's SUB local plane is used.
                Node n1 = Nodes[0];
                Vertex reference = ReferenceVertex;
                if (reference != null)
                    return reference.Point - n1.Position.Point;
                else
                    return n1.SUB.LocalPlane.Normal;
            }
        }
        /// <summary>
        /// An id whose entry is not a Node gives null here.
        /// </summary>
        private Node convert(int id) { return database[id] as Node; }
    }
}
