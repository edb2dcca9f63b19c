/*
 * Holds one cross-section record of a DSTV database as a flat set of dimensions and section
 * properties, where NaN and int.MinValue mark a value that was never set. A record comes either
 * from a structural section's base properties through FromStructuralProperty, or from the argument
 * text of a STEP line through Parse. BuildStringSTEP writes the same fields back in the same
 * order. AddToModel turns the record into an IFC profile definition that carries only the
 * mechanical properties holding a number, and registers it in the lookup tables under the record's
 * STEP id.
 */
using ZenviNia.Ifc;
using ZenviNia.Structure;
using ZenviNia.Structure.Props;
using Rhino.Geometry;
using System;
using static ZenviNia.DSTV.DatabaseDSTV;
using ZenviNia.STEP;
namespace ZenviNia.DSTV
{
    /// <summary>
    /// BuildStringSTEP and Parse walk the same field sequence, so a field added to one must be
    /// added at the same position in the other.
    /// </summary>
    public class Cross_Section : BaseClassDSTV
    {
        #region Fields
   
        public int SectionNumber { get { return nr; } set { nr = value; } }
        /// <summary>
        /// int.MinValue means no section number has been assigned; it is passed unchanged to
        /// IntOptionalToString when the record is written.
        /// </summary>
        private int nr = int.MinValue;

        public Cross_SectionTypeEnum TYPE { get { return type; } set { type = value; } }
        /// <summary>
        /// Starts as CSE until a constructor initializer or Parse replaces it; a Parse with an
        /// unknown token sets it to the enum's zero value, not back to CSE.
        /// </summary>
        private Cross_SectionTypeEnum type = Cross_SectionTypeEnum.CSE;

        /// <summary>
        /// Only Parse assigns this, so a section built in code writes whatever LinkToString makes
        /// of int.MinValue.
        /// </summary>
        private int userDef = int.MinValue;

        public string Designation { get { return bez; } set { bez = value; } }
        /// <summary>
        /// Defaults to an empty string rather than null, so BuildStringSTEP writes '' for it; only
        /// a null designation is written as $.
        /// </summary>
        private string bez = "";


        public string REIHE { get { return reihe; } set { reihe = value; } }
        /// <summary>
        /// Unlike the designation, an empty series string is written as $.
        /// </summary>
        private string reihe = "";



        /// <summary>
        /// This and every dimension and property below start as NaN, which AddToModel treats as
        /// absent.
        /// </summary>
        private double h = double.NaN;

        private double b = double.NaN;

        private double tw = double.NaN;

        private double tf = double.NaN;

        private double r1 = double.NaN;

        private double r2 = double.NaN;

        private double dim1 = double.NaN;

        private double dim2 = double.NaN;

        private double dim3 = double.NaN;

        private double dim4 = double.NaN;

        private double dim5 = double.NaN;

        private double dim6 = double.NaN;

        private double dim7 = double.NaN;

        private double dim8 = double.NaN;

        private double dim9 = double.NaN;

        /// <summary>
        /// flangeHeight is serialized between dim10 and dim11, not beside the other named
        /// dimensions.
        /// </summary>
        private double flangeHeight = double.NaN;

        private double dim10 = double.NaN;

        private double dim11 = double.NaN;

        private double dim12 = double.NaN;

        private double dim13 = double.NaN;

        private double dim14 = double.NaN;

        private double dim15 = double.NaN;

        /// <summary>
        /// Only area, iy, iz and izy are copied into the IFC property set by AddToModel; the other
        /// properties only round-trip through STEP text.
        /// </summary>
        private double area = double.NaN;

        private double iy = double.NaN;

        private double iz = double.NaN;

        private double i11 = double.NaN;

        private double i22 = double.NaN;

        private double izy = double.NaN;

        private double iw = double.NaN;

        private double wply = double.NaN;

        private double wplz = double.NaN;

        private double wely = double.NaN;

        private double welz = double.NaN;

        private double alphay = double.NaN;

        private double alphaz = double.NaN;

        private double alpha11 = double.NaN;

        private double alpha22 = double.NaN;

        private double av = double.NaN;

        private double awebb = double.NaN;

        private double at = double.NaN;
                                

        private double pb = double.NaN; 

        private double epsk = double.NaN;

        private double extra1 = double.NaN;

        private double extra2 = double.NaN;

        private double extra3 = double.NaN;

        #endregion
        #region Constructors

        internal Cross_Section() : base() { }
        /// <summary>
        /// Only the designation comes from the name; every other value keeps its unset default
        /// until an object initializer fills it.
        /// </summary>
        internal Cross_Section (DatabaseDSTV db, string name ) : base(db)  
        {
            bez = name;
            
        }
 
        internal static Cross_Section FromStructuralProperty(DatabaseDSTV db, StructPropSec sec)
        {
            
            StructBaseProperties prop = sec.baseProperties;
            switch (prop)
            {
                case StructIProperties i:
                    {
                        switch(i)
                        {
                            case StructINUFlange inu:
                                {
                                    // flangeHeight is the depth not taken by the web, split evenly
                                    // between top and bottom: Depth 300 and DWeb 260 give (300 -
                                    // 260) / 2 = 20.
                                    return new Cross_Section(db, sec.Name) { type = Cross_SectionTypeEnum.I, h = inu.Depth, b = inu.Width, tf = inu.FlangeThickness, tw = inu.WebThickness, r1 = inu.RootRadius, r2 = inu.Radius2, flangeHeight = (inu.Depth - inu.DWeb) / 2 };
                                }
                            default:
                                return new Cross_Section(db, sec.Name) { type = Cross_SectionTypeEnum.I, h = i.Depth, b = i.Width, tf = i.FlangeThickness, tw = i.WebThickness, r1 = i.RootRadius };
                        }
                      }
                case StructAngleProperties a:
                    {
                        return new Cross_Section(db,sec.Name) { type = Cross_SectionTypeEnum.L, h = a.Depth, b = a.Width, tw = a.WebThickness, r1 = a.FilletRadiusValue, r2 = a.EdgeRadiusValue };
                        }
                case StructCProperties c:
                    {
                        // This assignment changes the passed-in properties object, not the new
                        // section.
                        c.Girth = 15;
                        return new Cross_Section(db, sec.Name) { type = Cross_SectionTypeEnum.C, h = c.Depth, b = c.Width, tw = c.WebThickness, r1 = c.RootFillet };
                    }
                case StructChannelProperties c:
                    {
                        return new Cross_Section(db, sec.Name) { type = Cross_SectionTypeEnum.U, h = c.Depth, b = c.Width, tw = c.WebThickness, tf = c.FlangeThickness, r1 = c.RootFillet };
                    }
                case StructCHSProperties chs:
                    {
                        // For a hollow round section, h carries the diameter and b the wall
                        // thickness.
                        return new Cross_Section(db, sec.Name) { type = Cross_SectionTypeEnum.RO, h = chs.Diameter, b = chs.Thickness };
                    }
                case StructCircProperties circ:
                    {
                        return new Cross_Section(db, sec.Name) { type = Cross_SectionTypeEnum.RU, h = circ.Diameter };
                    }
                default:
                    // Any other profile becomes SO, with h and b holding the shear-centre Y and Z
                    // coordinates rather than dimensions.
                    return new Cross_Section(db, sec.Name) { type = Cross_SectionTypeEnum.SO, h = sec.baseProperties.ShearCentreY, b = sec.baseProperties.ShearCentreZ };
            }
        }
        #endregion
        #region Methods

        protected override string BuildStringSTEP()
        {
            return ParserSTEP.IntOptionalToString(nr) + ",." + type.ToString() + ".," + ParserSTEP.LinkToString(userDef) + "," + (bez == null ? "$" : "'" + bez + "'") + "," + (reihe == "" ? "$" : "'" + reihe + "'") + "," +
                ParserSTEP.DoubleOptionalToString(h) + "," + ParserSTEP.DoubleOptionalToString(b) + "," + ParserSTEP.DoubleOptionalToString(tw) + "," + ParserSTEP.DoubleOptionalToString(tf) + "," + 
                ParserSTEP.DoubleOptionalToString(r1) + "," + ParserSTEP.DoubleOptionalToString(r2) + "," +
                ParserSTEP.DoubleOptionalToString(dim1) + "," + ParserSTEP.DoubleOptionalToString(dim2) + "," + ParserSTEP.DoubleOptionalToString(dim3) + "," + ParserSTEP.DoubleOptionalToString(dim4) + "," + ParserSTEP.DoubleOptionalToString(dim5) + "," +
                ParserSTEP.DoubleOptionalToString(dim6) + "," + ParserSTEP.DoubleOptionalToString(dim7) + "," + ParserSTEP.DoubleOptionalToString(dim8) + "," + ParserSTEP.DoubleOptionalToString(dim9) + "," + ParserSTEP.DoubleOptionalToString(dim10) + "," +
                ParserSTEP.DoubleOptionalToString(flangeHeight) + "," + ParserSTEP.DoubleOptionalToString(dim11) + "," + ParserSTEP.DoubleOptionalToString(dim12) + "," + ParserSTEP.DoubleOptionalToString(dim13) + "," + ParserSTEP.DoubleOptionalToString(dim14) + "," +
                ParserSTEP.DoubleOptionalToString(dim15) + ","+ParserSTEP.DoubleOptionalToString(area)+","+ ParserSTEP.DoubleOptionalToString(iy) + "," + ParserSTEP.DoubleOptionalToString(iz) + "," +
                ParserSTEP.DoubleOptionalToString(i11) + "," + ParserSTEP.DoubleOptionalToString(i22) + "," + ParserSTEP.DoubleOptionalToString(izy) + "," + ParserSTEP.DoubleOptionalToString(iw) + "," + ParserSTEP.DoubleOptionalToString(wply) + "," +
                ParserSTEP.DoubleOptionalToString(wplz) + "," + ParserSTEP.DoubleOptionalToString(wely) + "," + ParserSTEP.DoubleOptionalToString(welz) + "," + ParserSTEP.DoubleOptionalToString(alphay) + "," + ParserSTEP.DoubleOptionalToString(alphaz) + "," +
                ParserSTEP.DoubleOptionalToString(alpha11) + "," + ParserSTEP.DoubleOptionalToString(alpha22) + "," + ParserSTEP.DoubleOptionalToString(av) + "," + ParserSTEP.DoubleOptionalToString(awebb)+","+ParserSTEP.DoubleOptionalToString(at) +","+
                ParserSTEP.DoubleOptionalToString(pb) + "," + ParserSTEP.DoubleOptionalToString(epsk) + "," + ParserSTEP.DoubleOptionalToString(extra1) + "," + ParserSTEP.DoubleOptionalToString(extra2) + "," + ParserSTEP.DoubleOptionalToString(extra3);
        }
        /// <summary>
        /// Builds an instance with no database attached and fills it from str, starting at position
        /// 0.
        /// </summary>
        internal static Cross_Section Parse(string str)
        {
            Cross_Section ret = new Cross_Section();
            int pos = 0;
            ret.Parse(str, ref pos, str.Length);
            return ret;
        }
        /// <summary>
        /// Each Strip call reads one field at pos and advances pos past it, so these reads must
        /// follow BuildStringSTEP's field order exactly; a missing or extra field shifts every
        /// later value.
        /// </summary>
        protected void Parse(string str, ref int pos, int len)
        {
            nr = ParserSTEP.StripInt(str, ref pos, len);
            // The dots around the enum token are removed and case is ignored, so .ro. maps to RO.
            Enum.TryParse<Cross_SectionTypeEnum>(ParserSTEP.StripField(str, ref pos, len).Replace(".", ""), true, out type);
            userDef = ParserSTEP.StripLink(str, ref pos, len);
            bez = ParserSTEP.StripString(str, ref pos, len);
            reihe = ParserSTEP.StripString(str, ref pos, len);
            h = ParserSTEP.StripDouble(str, ref pos, len);
            b = ParserSTEP.StripDouble(str, ref pos, len);
            tw = ParserSTEP.StripDouble(str, ref pos, len);
            tf = ParserSTEP.StripDouble(str, ref pos, len);
            r1 = ParserSTEP.StripDouble(str, ref pos, len);
            r2 = ParserSTEP.StripDouble(str, ref pos, len);
            dim1 = ParserSTEP.StripDouble(str, ref pos, len);
            dim2 = ParserSTEP.StripDouble(str, ref pos, len);
            dim3 = ParserSTEP.StripDouble(str, ref pos, len);
            dim4 = ParserSTEP.StripDouble(str, ref pos, len);
            dim5 = ParserSTEP.StripDouble(str, ref pos, len);
            dim6 = ParserSTEP.StripDouble(str, ref pos, len);
            dim7 = ParserSTEP.StripDouble(str, ref pos, len);
            dim8 = ParserSTEP.StripDouble(str, ref pos, len);
            dim9 = ParserSTEP.StripDouble(str, ref pos, len);
            dim10 = ParserSTEP.StripDouble(str, ref pos, len);
            flangeHeight = ParserSTEP.StripDouble(str, ref pos, len);
            dim11 = ParserSTEP.StripDouble(str, ref pos, len);
            dim12 = ParserSTEP.StripDouble(str, ref pos, len);
            dim13 = ParserSTEP.StripDouble(str, ref pos, len);
            dim14 = ParserSTEP.StripDouble(str, ref pos, len);
            dim15 = ParserSTEP.StripDouble(str, ref pos, len);
            area = ParserSTEP.StripDouble(str, ref pos, len);
            iy = ParserSTEP.StripDouble(str, ref pos, len);
            iz = ParserSTEP.StripDouble(str, ref pos, len);
            i11 = ParserSTEP.StripDouble(str, ref pos, len);
            i22= ParserSTEP.StripDouble(str, ref pos, len);
            izy= ParserSTEP.StripDouble(str, ref pos, len);
            iw= ParserSTEP.StripDouble(str, ref pos, len);
            wply= ParserSTEP.StripDouble(str, ref pos, len);
            wplz= ParserSTEP.StripDouble(str, ref pos, len);
            wely= ParserSTEP.StripDouble(str, ref pos, len);
            welz= ParserSTEP.StripDouble(str, ref pos, len);
            alphay= ParserSTEP.StripDouble(str, ref pos, len);
            alphaz= ParserSTEP.StripDouble(str, ref pos, len);
            alpha11= ParserSTEP.StripDouble(str, ref pos, len);
            alpha22= ParserSTEP.StripDouble(str, ref pos, len);
            av= ParserSTEP.StripDouble(str, ref pos, len);
            awebb= ParserSTEP.StripDouble(str, ref pos, len);
            at=ParserSTEP.StripDouble(str, ref pos, len);
            pb= ParserSTEP.StripDouble(str, ref pos, len);
            epsk = ParserSTEP.StripDouble(str, ref pos, len);
            extra1 = ParserSTEP.StripDouble(str, ref pos, len);
            extra2 = ParserSTEP.StripDouble(str, ref pos, len);
            extra3 = ParserSTEP.StripDouble(str, ref pos, len);
           
        }

        internal override void AddToModel(IfcStructuralAnalysisModel model, LookupTables tables)
        {
            
            // The profile name falls back to the series when the designation is null or empty.
            IfcProfileDef prof = new IfcProfileDef(model.ModelContext, string.IsNullOrEmpty(Designation) ? REIHE : Designation);

            Pset_ProfileMechanical properties = new Pset_ProfileMechanical(prof); 
            // Each property is copied only when it holds a number, so unset NaN values never reach
            // the property set.
            if (!double.IsNaN(area))
                properties.CrossSectionArea= area;

            if (!double.IsNaN(iy))
                properties.MomentOfInertiaY = iy;
            if (!double.IsNaN(iz))
               
                properties.MomentOfInertiaZ = iz;
            if (!double.IsNaN(izy))
            {

                properties.MomentOfInertiaYZ = izy;

                
            }
            
                // The key is this record's StepId, the same id that elements store in their
                // section links.
                tables.ProfileDefs.Add(StepId, prof);
        }
        #endregion
    }
}
