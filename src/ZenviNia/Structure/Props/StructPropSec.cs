/*
 * Holds a structural member's cross-section. It turns a stored definition string, or explicit
 * numeric values, into a base-properties object, and from that object builds profile curves,
 * meshes, breps, extrusions and Rhino block definitions. A definition can come from text (the
 * Definition setter, ParseDefinition, TrySetDefinition), from another properties object
 * (TrySetProperties) or from drawn geometry (TrySetFromGeometry). The setter and the last two of
 * these mark the section uninitialised. Most geometry accessors call initSection(true) when the
 * section is not initialised, and return null or Guid.Empty when no base properties result. Depth,
 * width and the block definition are cached in fields once found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using ZenviNia.Ifc;
using System.Linq;
using ZenviNia.SolviFen;
using ZenviNia.Geometry;
using System.Drawing;

namespace ZenviNia.Structure.Props
{
    [Serializable()]
    public class StructPropSec : StructProp
    {
        /// <summary>
        /// The parsed or assigned section description that the geometry accessors read. It stays
        /// null until initSection parses definitionText or the object name, or until a Try method
        /// or the explicit constructor sets it.
        /// </summary>
        internal StructBaseProperties baseProperties;
        internal double cost;
        internal Section_Analysis analysis;
        internal bool isAnalysed;
        /// <summary>
        /// Becomes true only through initSection(true). initSection(false) parses but leaves this
        /// false, so the next geometry request still generates the cross-section geometry.
        /// </summary>
        internal bool isInitialised;
        private bool isExplicit;
        internal bool cap = true;
        private IfcCardinalPointReference mIP;
        /// <summary>
        /// When false, initSection does not parse definitionText. TrySetProperties and
        /// TrySetFromGeometry clear it because they assign baseProperties directly; ParseDefinition
        /// sets it back to true.
        /// </summary>
        internal bool useStoredDefinition = true;
        internal string definitionText = "";
        protected ACCEPT mPrincipal = ACCEPT.NO;
        private bool mMeshed = false, mFillets = false;
        internal TYPE sectionType;
        internal PlateType plateType;
        internal bool isPlateSection;
        /// <summary>
        /// Block definition cached by GetInstanceDefinition. Once set, it is returned without
        /// checking the current key.
        /// </summary>
        private InstanceDefinition mIDDef;
        /// <summary>
        /// Cached depth, used by GetDepth; zero or less means it is computed again.
        /// </summary>
        private double mdDepth;
        /// <summary>
        /// Cached width, used by GetWidth under the same rule.
        /// </summary>
        private double mW;
        public bool mIsExplicit { get { return this.isExplicit; } set { this.isExplicit = value; } }
        public Brep Face { get { Brep b = GetFaceBrep(); if (b == null) return null; b.Transform(SolviFen.SolviFen.mXformToCAD); return b; } }
        /// <summary>
        /// Only a parsed section that is not from the catalogue, not explicit and not geometric
        /// describes itself through ToString. Every other case, an empty ToString result and any
        /// exception fall back to the stored text.
        /// </summary>
        public string Definition { get
            {
                try
                {
                    if ((baseProperties == null) || (baseProperties.mIsCatalogue) || (baseProperties.mIsExplicit) || (baseProperties is StructGeomProperties))
                        return definitionText;
                    string str = baseProperties.ToString();
                    if (str != "")
                        return str;
                    return definitionText;
                }
                catch (Exception)
                {
                }
                return definitionText;
            }
            // Assigning a definition always forces a fresh parse: the explicit flag, the
            // initialised flag and the parsed base properties are all reset.
            set { mIsExplicit = false; isInitialised = false; baseProperties = null; definitionText = value; }
        }
        /// <summary>
        /// Insertion point used whenever a geometry method receives
        /// IfcCardinalPointReference.DEFAULT; it is also part of the block key.
        /// </summary>
        public IfcCardinalPointReference CardinalPoint
        {
            get { return mIP; }
            set
            { mIP = value; }
        }
        public bool Cap
        {
            get { return cap; }
            set
            { cap = value; }
        }
        public bool Mesh
        {
            get { return mMeshed; }
            set
            { mMeshed = value; }
        }

        public bool Fillets
        {
            get { return mFillets; }
            set
            { mFillets = value; }
        }

        public bool IsCatalogue { get { return ReadCatalogueFlag(); } }
        public IfcProfileDef Profile
        {
            // Reparses and regenerates when not initialised, and also when initialised but nothing
            // was parsed. Each read builds a new profile inside a fresh DatabaseIfc, and returns
            // null when parsing fails.
            get {
                if (!isInitialised || (baseProperties == null))
                    initSection(true);
                return (baseProperties == null) ? null : baseProperties.CreateProfileDef(new DatabaseIfc(false, ModelView.Ifc4NotAssigned), ObjectName, 1, new List<int>());
            }
        }
        /// <summary>
        /// Copies settings and the definition. The analysis is rebuilt through its copy
        /// constructor, while baseProperties is assigned as the same reference. isInitialised, the
        /// cached depth, width and block, the meshed flag and the plate settings are not copied.
        /// The copy therefore regenerates geometry on first use, and init sets Fillets to true
        /// whatever the source held.
        /// </summary>
        public StructPropSec(StructPropSec sps) : base(sps)
        {
            mPrincipal = sps.mPrincipal;
            sectionType = sps.sectionType;
            cost = sps.cost;
            if (sps.analysis != null)
                analysis = new Section_Analysis(sps.analysis);
            isAnalysed = sps.isAnalysed;
            cap = sps.cap;
            mIsExplicit = sps.mIsExplicit;
            mIP = sps.mIP;
            useStoredDefinition = sps.useStoredDefinition;
            definitionText = sps.definitionText;
            baseProperties = sps.baseProperties;
            init();
        }
        /// <summary>
        /// Returns every IfcCardinalPointReference value, in the order Enum.GetValues gives, as a
        /// BindingList for data binding.
        /// </summary>
        public static BindingList<IfcCardinalPointReference> findBindingList()
        {
            BindingList<IfcCardinalPointReference> ret = new BindingList<IfcCardinalPointReference>();
            foreach (IfcCardinalPointReference cp in Enum.GetValues(typeof(IfcCardinalPointReference)))
                ret.Add(cp);
            return ret;
        }
        /// <summary>
        /// Called by every constructor, so sections draw fillets unless Fillets is later turned
        /// off.
        /// </summary>
        private void init()
        {
            this.Fillets = true;
        }
        public StructPropSec() : base()
        {
            this.init();
        }
        internal StructPropSec(int id) : base(id)
        {
            this.init();
        }
        internal StructPropSec(int id, string name) : base(id, name)
        {
            this.init();
        }
        public StructPropSec(int ID, string name, string material, TYPE type, double cost) : base(ID, name, material)
        {
            this.sectionType = type;
            this.cost = cost;
            this.init();
        }
        internal StructPropSec(int id, string name, string material) : base(id, name, material)
        {
            this.init();
        }
        /// <summary>
        /// Builds an explicit section from numeric values. mIsExplicit makes initSection return
        /// early, so parsing the name never replaces these values, unless the Definition setter is
        /// used afterwards.
        /// </summary>
        internal StructPropSec(int id, string name, string material, double area, double Ixx, double Iyy, double Jxx, double AsxFactor, double AsyFactor) : this(id, name, material)
        {
            this.init();
            this.Description = "User Defined";
            this.mIsExplicit = true;
            // The last two values are scaled by area. For example, area 0.2 with AsxFactor 0.5
            // gives 0.1.
            this.baseProperties = new StructBaseProperties(name, area, Ixx, Iyy, Jxx, AsxFactor * area, AsyFactor * area);
        }

        /// <summary>
        /// Parses without generating geometry (initSection(false)), so this check does not build
        /// the profile. It returns false when nothing parses.
        /// </summary>
        internal virtual bool ReadCatalogueFlag()
        {
            if (!this.isInitialised)
                initSection(false);
            if (this.baseProperties != null)
                return this.baseProperties.mIsCatalogue;
            return false;
        }
        /// <summary>
        /// Strips the _EL and _EX markers, splits off the leading letters as a code, and rebuilds
        /// the text as Explicit_, then the code, then _EL, then the stripped text. For UB203 the
        /// code is UB, res is 203 and the result is Explicit_UB_ELUB203. If the string is empty
        /// after stripping, nothing changes.
        /// </summary>
        internal virtual void ParseDefinition(string s)
        {

            string s2 = s.Replace("_EL", "");
            s2 = s2.Replace("_EX", "");
            if (s2 == "")
                return;
            string code = "";
            string res = "";
            for (int i=0, iMax = s2.Length;i<iMax;i++)
            {
                char c = s2[i];
                if (!char.IsLetter(c))
                {
                    res = s2.Substring(i);
                    break;
                }
                code += c;
            }
            // For STAB12, code STAB and res 12 give s2 = ST12AB and code ST, so the definition
            // becomes Explicit_ST_ELST12AB. A string made only of letters leaves res empty and the
            // whole string becomes the code.
            if (code.ToUpper().StartsWith("ST"))
            {
                s2 = "ST" + res + code.Substring(2);
                code = "ST";
            }
            // Going through the setter drops baseProperties and the flags, so the next access
            // reparses this text. useStoredDefinition must be true for initSection to read it.
            Definition = "Explicit_" + code + "_EL" + s2;
            useStoredDefinition = true;
        }
        /// <summary>
        /// Forces a reparse on the next access. The cached depth, width and block definition stay
        /// in the fields; depth and width are still recomputed because isInitialised is false.
        /// </summary>
        internal virtual void ClearSection()
        {
            isInitialised = false;
            baseProperties = null;
        }
        internal void ComputeAttributes()
        {
            if (!isInitialised)
                initSection(false);
            if (baseProperties != null)
                baseProperties.computeAttributes();
        }
        internal void NoOp()
        {
        }
        /// <summary>
        /// Sets isInitialised to the requested mode before any early return. A section with a
        /// negative Identifier, or an explicit one, therefore counts as initialised once geometry
        /// was requested. Parsing runs only when nothing is parsed yet and the stored definition is
        /// enabled and non-empty; the object name is tried second. Geometry generation exceptions
        /// are swallowed, and a failed parse is reported through printMessage rather than thrown.
        /// </summary>
        public virtual void initSection(bool genGeometry)
        {
            string name = ObjectName;
            isInitialised = genGeometry;
            if (Identifier < 0)
                return;
            if (mIsExplicit)
                return;
            if(baseProperties == null && useStoredDefinition && !string.IsNullOrEmpty(definitionText))
            {
                baseProperties = StructBaseProperties.Parse(definitionText);
                if(baseProperties == null)
                {
                    if (!string.IsNullOrEmpty(name))
                        baseProperties = StructBaseProperties.Parse(name);
                }
            }
            if(genGeometry)
            {
                try
                {
                    if (baseProperties != null)
                        baseProperties.genGeomXSect(false, 1E-4);
                    else
                        valleBex.printMessage("Unable to create Section Profile for member " + this.Identifier + ": " + this.Definition);
                }
                catch (Exception)
                {
                }
            }

        }
        /// <summary>
        /// Adds " - " and the current Definition after whatever the base produces. For example, a
        /// base name B1 with definition UB203 gives "B1 - UB203".
        /// </summary>
        protected override string genName(int prefixLength)
        {
            return base.genName(prefixLength) + " - " + this.Definition;
        }
        /// <summary>
        /// Joins comment, identifier, name, definition and cardinal point with '|', so sections
        /// differing in any of these parts get different block names. Dots in the name become $.
        /// CapTrue is appended when Cap is false, and MeshIs when Mesh is on. Example: comment C,
        /// id 4, name 1.5m, definition UB203 and point MID give C|4|1$5m|UB203|MID.
        /// </summary>
        internal string BuildKey()
        {
            char n = '|';
            string ret = Comment + n + Identifier + n + ObjectName.Replace(".", "$") + n + this.Definition + n + mIP;
            if(!this.Cap)
                ret += n + "CapTrue";
            if(this.Mesh)
                ret += n + "MeshIs";
            return ret;
        }

        internal double GetDepth()
        {
            // The value is cached once positive while the section stays initialised. A zero or
            // negative depth, or one from before the section was reset, is recomputed.
            if(this.mdDepth > 0 && this.isInitialised)
                return this.mdDepth;
            if(!this.isInitialised)
                this.initSection(true);
            if(this.baseProperties != null)
                this.mdDepth = this.baseProperties.getDepth();
            return this.mdDepth;
        }

        /// <summary>
        /// Uses the same caching rule as GetDepth. If no base properties parse, it returns the
        /// previously cached value, which starts at 0.
        /// </summary>
        internal double GetWidth()
        {
            if(this.mW > 0 && this.isInitialised)
                return this.mW;
            if(!this.isInitialised)
                this.initSection(true);
            if(this.baseProperties != null)
                this.mW = this.baseProperties.getWidth();
            return this.mW;
        }
        /// <summary>
        /// Uses the stored cardinal point and fillet setting; returns null when the section cannot
        /// be parsed.
        /// </summary>
        internal Curve GetOuterProfileCurve()
        {
            if (!this.isInitialised)
                this.initSection(true);
            if (this.baseProperties == null)
                return null;
            return this.baseProperties.getOuterProfileCurveSI(this.mIP, this.Fillets);
        }
        /// <summary>
        /// DEFAULT stands for the section's own cardinal point and is replaced by it before
        /// generation. GetBrep and GetProfileCurvesAt follow the same rule.
        /// </summary>
        internal Mesh GetMesh(IfcCardinalPointReference ip)
        {
            if (ip == IfcCardinalPointReference.DEFAULT)
                ip = this.mIP;
            if (!this.isInitialised)
                this.initSection(true);
            if (this.baseProperties == null)
                return null;
            return this.baseProperties.getMesh(ip, this.cap, this.Fillets);
        }
        internal Brep GetBrep(IfcCardinalPointReference ip)
        {
            if (ip == IfcCardinalPointReference.DEFAULT)
                ip = this.mIP;
            if (!this.isInitialised)
                this.initSection(true);
            if (this.baseProperties == null)
                return null;
            return this.baseProperties.GetBrep(ip, this.cap, this.Fillets);
        }
        internal List<Curve> GetProfileCurves()
        {
            return GetProfileCurvesAt(IfcCardinalPointReference.DEFAULT);
        }
        /// <summary>
        /// ExtrudeToDocument treats the first returned curve as the outer boundary and the rest as
        /// inner profiles.
        /// </summary>
        internal List<Curve> GetProfileCurvesAt(IfcCardinalPointReference ip)
        {
            if (!this.isInitialised)
                this.initSection(true);
            if (this.baseProperties == null)
                return null;
            return this.baseProperties.getProfileCurvesSI(ip == IfcCardinalPointReference.DEFAULT ? this.mIP : ip, this.Fillets);
        }
        internal Brep GetFaceBrep()
        {
            List<Curve> prof = GetProfileCurvesAt(IfcCardinalPointReference.DEFAULT);
            return null;
        }
        /// <summary>
        /// Finds the block in three steps: the cached definition, then a lookup by BuildKey in the
        /// document, then adding the section's mesh or brep (chosen by Mesh) to the document and
        /// turning that object into a block named by the key. The last Find reads back what
        /// CreateInstanceDefinition made. If creation fails, null is returned and cached.
        /// </summary>
        internal InstanceDefinition GetInstanceDefinition(RhinoDoc doc)
        {
            double tol = doc.ModelAbsoluteTolerance;
            double sf = SolviFen.SolviFen.mScaleFromCAD;
            if (mIDDef != null)
                return mIDDef;
            if (!this.isInitialised)
                this.initSection(true);
            if (this.baseProperties == null)
                return null;
            string key = this.BuildKey();
            // Passing false for ignoreDeletedInstanceDefinitions lets this lookup also match
            // definitions marked as deleted.
            InstanceDefinition idDef = doc.InstanceDefinitions.Find(key, false);
            if (idDef != null)
            {
                this.mIDDef = idDef;
                return idDef;
            }
            int layerIndex = this.get3DLayer(doc);
            RhinoObject ro;
            if (this.mMeshed)
            {
                Mesh m = this.baseProperties.getMesh(this.mIP, this.cap, this.Fillets);
                Guid gID = doc.Objects.AddMesh(m);
                ro = doc.Objects.Find(gID);
            }
            else
            {
                Brep b = this.baseProperties.GetBrep(this.mIP, this.cap, this.Fillets);
                Guid gID = doc.Objects.AddBrep(b);
                ro = doc.Objects.Find(gID);
            }
            if (ro == null)
                return null;
            SolviFen.SolviFen.CreateInstanceDefinition(doc, ro, key, layerIndex);
            mIDDef = doc.InstanceDefinitions.Find(key);
            return this.mIDDef;
        }
        /// <summary>
        /// Accepts only text starting with Catalogue_. It stores the text without resetting
        /// baseProperties or isInitialised, unlike the Definition setter. Any other text leaves the
        /// section unchanged and returns false.
        /// </summary>
        internal bool TrySetDefinition(string s)
        {
            if (s.StartsWith("Catalogue_"))
            {
                definitionText = s;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Tries title first; if title parses, that result wins and sp is ignored. Otherwise the
        /// first matching type test copies sp, with most dimensions multiplied by c. Test order
        /// therefore decides the branch for a type that passes several tests. useStoredDefinition
        /// is cleared so initSection keeps the assigned object instead of reparsing text.
        /// </summary>
        internal bool TrySetProperties(StructBaseProperties sp, string title, double c)
        {
            isInitialised = false;
            useStoredDefinition = false;
            StructBaseProperties ssp = StructBaseProperties.Parse(title);
            if (ssp != null)
            {
                baseProperties = ssp;
                return true;
            }
            if(sp is StructWeldedBox)
            {
                baseProperties = sp;
                definitionText = baseProperties.ToString();
                return true;
            }
            if (sp is StructIProperties)
            {
                StructIProperties sip = sp as StructIProperties;
                // Depth 0.3 with c 1000 becomes 300. Every dimension is scaled the same way, and
                // title replaces sp's own name.
                baseProperties = new StructIProperties(title, sip.Depth * c, sip.Width * c, sip.WebThickness * c, sip.FlangeThickness * c, sip.RootRadius * c);
                definitionText = baseProperties.ToString();
                return true;
            }
            if (sp is StructRHSProperties)
            {
                StructRHSProperties sip = sp as StructRHSProperties;
                // The last argument is (r − WebThickness)·c. For example, r 0.02 and WebThickness
                // 0.008 with c 1 give 0.012.
                baseProperties = new StructRHSProperties(title, sip.Depth * c, sip.Width * c, sip.WebThickness * c, sip.FlangeThickness * c, sip.r  * c, (sip.r - sip.WebThickness) * c);
                definitionText = baseProperties.ToString();
                return true;
            }
            if (sp is StructRectProperties)
            {
                StructRectProperties sip = sp as StructRectProperties;
                baseProperties = new StructRectProperties(title, sip.Depth * c, sip.Width * c);
                definitionText = baseProperties.ToString();
                return true;
            }
            if (sp is StructAngleDoubleProperties)
            {
                // Double angles are copied unscaled and get a fixed definition text, which
                // initSection will not parse because useStoredDefinition is false.
                baseProperties = new StructAngleDoubleProperties(sp as StructAngleDoubleProperties);
                definitionText = "AA_Defined";
                useStoredDefinition = false;
                return true;
            }
            if (sp is StructAngleProperties)
            {
                StructAngleProperties sip = sp as StructAngleProperties;
                baseProperties = new StructAngleProperties(title, sip.Depth * c, sip.Width * c, sip.WebThickness * c, sip.FlangeThickness * c, sip.FilletRadius * c, sip.EdgeRadius * c);
                definitionText = baseProperties.ToString();
                return true;
            }
            if (sp is StructChannelDoubleProperties)
            {
                baseProperties = new StructChannelDoubleProperties(sp as StructChannelDoubleProperties);
                definitionText = "CD_Defined";
                useStoredDefinition = false;
                return true;
            }
            if (sp is StructCProperties)
            {
                StructCProperties sip = sp as StructCProperties;
                baseProperties = new StructCProperties(title, sip.Depth * c, sip.Width * c, sip.Girth * c, sip.WebThickness * c, sip.RootFillet * c);
                definitionText = baseProperties.ToString();
                return true;
            }
            if (sp is StructChannelProperties)
            {
                StructChannelProperties sip = sp as StructChannelProperties;
                baseProperties = new StructChannelProperties(title, sip.Depth * c, sip.Width * c, sip.WebThickness * c, sip.FlangeThickness * c, sip.RootRadius * c, sip.ToeRadius * c);
                definitionText = baseProperties.ToString();
                return true;
            }
            if (sp is StructCHSProperties)
            {
                StructCHSProperties sip = sp as StructCHSProperties;
                baseProperties = new StructCHSProperties(title, sip.Diameter * c, sip.Thickness * c);
                definitionText = baseProperties.ToString();
                return true;
            }
            if (sp is StructCircProperties)
            {
                StructCircProperties sip = sp as StructCircProperties;
                baseProperties = new StructCircProperties(title, sip.Diameter * c);
                definitionText = baseProperties.ToString();
                return true;
            }
            if (sp is StructTapIProperties)
            {
                StructTapIProperties tp = sp as StructTapIProperties;
                baseProperties = new StructTapIProperties(tp.Title, tp.ShearCentreY, tp.WidthTop, tp.WidthBottom, tp.WebThickTop, tp.WebThickBottom, tp.FlangeThickTop, tp.FlangeThickBottom);
                definitionText = baseProperties.ToString();
                return true;
            }
            if (sp is StructTapTeeProperties)
            {
                StructTapTeeProperties tp = sp as StructTapTeeProperties;
                baseProperties = new StructTapTeeProperties(title, tp.ShearCentreY, tp.ShearCentreZ, tp.WebThickTop, tp.WebThickBottom, tp.flangeThickness);
                definitionText = baseProperties.ToString();
                return true;
            }
            if (sp is StructUserCurveProperties)
            {
                // User curves are copied through their copy constructor, also unscaled.
                baseProperties = new StructUserCurveProperties(sp as StructUserCurveProperties);
                definitionText = sp.ToString();
                return true; 
            }
            if (sp is StructGeoPolyline)
            {
                StructGeoPolyline gp = sp as StructGeoPolyline;
                baseProperties = new StructGeoPolyline(gp);
                definitionText = gp.ToString();
                return true;
            }
            // Any other non-null type is stored as the same instance. False is returned only when
            // title does not parse and sp is null.
            if(sp != null)
            {
                baseProperties = sp;
                definitionText = sp.ToString();
                return true;                
            }
            return false;
        }
        /// <summary>
        /// Builds a section from drawn geometry. A planar curve becomes a circle, a rectangle or a
        /// general perimeter, and a single-face brep becomes a perimeter with inner loops. Both
        /// flags are cleared before any check, so they stay cleared even when false is returned.
        /// Non-planar curves, multi-face breps and other geometry types return false.
        /// </summary>
        internal bool TrySetFromGeometry(Rhino.Geometry.GeometryBase s, double tolerance, double angleTol)
        {
            isInitialised = false;
            useStoredDefinition = false;
            if (s is Curve)
            {
                Curve c = (Curve)s;
                // Work on a duplicate so the caller's curve is not transformed.
                c = c.DuplicateCurve();
                Plane plane;
                if (!c.TryGetPlane(out plane))
                    return false;
                if (c.IsCircle(tolerance))
                {
                    Circle circle = new Circle();
                    if (c.TryGetCircle(out circle))
                    {
                        baseProperties = new StructCircProperties("", circle.Diameter);
                        definitionText = baseProperties.ToString();
                        return true;
                    }
                }
                // Geometry whose plane is off X = 0, or not normal to X, is re-expressed against
                // the world YZ plane. A plane through Z = 0 that is normal to Z uses the world XY
                // plane as the other basis; any other plane uses itself.
                if (Math.Abs(plane.OriginX) > tolerance || plane.ZAxis.IsParallelTo(Vector3d.XAxis, angleTol) == 0)
                {
                    if (Math.Abs(plane.OriginZ) < tolerance && plane.ZAxis.IsParallelTo(Vector3d.ZAxis, angleTol) != 0)
                        c.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));
                    else
                        c.Transform(Transform.ChangeBasis(Plane.WorldYZ, plane));
                }
                // A set reference point is read as the rectangle size: Y becomes the depth and X
                // the width.
                Point2d p2d = BasicOpenNurbs.CurveReferencePoint(c, tolerance);
                if (p2d != Point2d.Unset)
                {
                    baseProperties = new StructRectProperties("", p2d.Y, p2d.X);
                    definitionText = baseProperties.ToString();
                    return true;
                }
                // Other shapes are approximated by a polyline within the given tolerances.
                Polyline pl = CurveUtilities.CurveToPolyline(c, tolerance, tolerance, angleTol);
                baseProperties = new StructGeoPerim(pl, 1);
                definitionText = baseProperties.Title;
                return true;
            }
            if(s is Brep)
            {
                Brep b = s as Brep;
                if (b.Faces.Count == 1)
                {
                    b = b.DuplicateBrep();
                    // Shrinking the duplicate's face trims its underlying surface toward the
                    // trimmed boundary before the plane test.
                    b.Faces.ShrinkFaces();
                    Plane plane;
                    if (!b.Faces[0].TryGetPlane(out plane, tolerance))
                        return false;
                    if (Math.Abs(plane.OriginX) > tolerance || plane.ZAxis.IsParallelTo(Vector3d.XAxis, angleTol) == 0)
                    {
                        if (Math.Abs(plane.OriginZ) < tolerance && plane.ZAxis.IsParallelTo(Vector3d.ZAxis, angleTol) != 0)
                            b.Transform(Transform.ChangeBasis(Plane.WorldYZ, Plane.WorldXY));
                        else
                            b.Transform(Transform.ChangeBasis(Plane.WorldYZ, plane));
                    }
                    int[] ei = b.Faces[0].AdjacentEdges();
                    List<Curve> curves = new List<Curve>(ei.Length);
                    for (int i = 0; i < ei.Length; i++)
                        curves.Add(b.Edges[ei[i]].DuplicateCurve());
                    Curve[] cs = Curve.JoinCurves(curves, tolerance);
                    // The longest joined loop goes first in the list. For example, loop lengths
                    // 1.2, 4 and 1.2 put index 1 first, then 0 and 2.
                    int iMax = 0;
                    double d1 = cs[0].GetLength();
                    for(int i=1;i<cs.Length;i++)
                    {
                        double d = cs[i].GetLength();
                        if(d > d1)
                        {
                            d1 = d;
                            iMax = i;
                        }
                    }
                    List<Polyline> polys = new List<Polyline>();
                    polys.Add(CurveUtilities.CurveToPolyline(cs[iMax], tolerance, tolerance, angleTol));
                    for (int i = 0; i < cs.Length; i++)
                    {
                        if (i != iMax)
                            polys.Add(CurveUtilities.CurveToPolyline(cs[i], tolerance, tolerance, angleTol));
                    }
                    baseProperties = new StructGeoPerim(polys, tolerance, 1);
                    definitionText = baseProperties.Title;
                    return true;
                }

            }
            return false;
        }

        /// <summary>
        /// Adds an extrusion of the profile along line to the active document, replacing the object
        /// given by guid. Endpoints and profile curves are scaled by mScaleToCAD, and the profiles
        /// are moved from the world YZ basis to XY, as an extrusion takes its profile in its own XY
        /// plane. The old object is deleted only once the new extrusion is valid; Guid.Empty
        /// signals failure.
        /// </summary>
        internal Guid ExtrudeToDocument(Line line, Point3d p, double a, Guid guid, ObjectAttributes attributes, IfcCardinalPointReference ip)
        {
            if (!this.isInitialised)
                this.initSection(true);
            if (this.baseProperties == null)
                return Guid.Empty;
            
            LineCurve lineCurve = new LineCurve(line);
            double c = SolviFen.SolviFen.mScaleToCAD;
            Plane py = CurveUtilities.GetPlaneAtParameter(lineCurve.Domain.Min, p, a, lineCurve);
            List<Curve> sections = this.GetProfileCurvesAt(ip);
            if (sections == null)
                return Guid.Empty;
            Extrusion extrusion = new Extrusion();
            Point3d p0 = line.From * c, p1 = line.To * c;
            // The up direction is the Z axis of the plane that GetPlaneAtParameter builds from p
            // and a at the start of the line.
            extrusion.SetPathAndUp(p0, p1, py.ZAxis);
            Transform t = Transform.Scale(Point3d.Origin, c) * Transform.ChangeBasis(Plane.WorldXY, Plane.WorldYZ);
            Curve  cv = sections[0];
            // The transform changes the returned curves themselves; cap closes the extrusion ends.
            cv.Transform(t);
            extrusion.SetOuterProfile(cv, cap);
            for (int j = 1; j < sections.Count; j++)
            {
                cv= sections[j];
                cv.Transform(t);
                extrusion.AddInnerProfile(cv);
            }
            if (extrusion.IsValid)
            {
                if (guid != Guid.Empty)
                    RhinoDoc.ActiveDoc.Objects.Delete(guid, true);
                if(attributes != null)
                    return RhinoDoc.ActiveDoc.Objects.AddExtrusion(extrusion, attributes);
                return RhinoDoc.ActiveDoc.Objects.AddExtrusion(extrusion);
            }
            return Guid.Empty;
        }
        internal Brep GetBrepAlongCurve(Curve c, Point3d p, double r, double tol)
        {
            if (!this.isInitialised)
                this.initSection(true);
            if (this.baseProperties == null)
                return null;
            return BuildSweep(this.baseProperties.mGeom, c, p, r, tol, this.mIP, this.cap, this.Fillets);
        }
        /// <summary>
        /// Places a section at parameter t on c. The plane's origin is moved into SI by
        /// mXformFromCAD, t2 maps the SI section onto that plane, and mXformToCAD takes the result
        /// back to CAD; the rightmost transform applies first. With ifProfile set, only the outer
        /// profile curve is returned; otherwise the section brep. mesh is passed as the second
        /// argument of both section calls.
        /// </summary>
        internal static GeometryBase CreateSectionGeometry(StructBaseProperties b, Curve c, double t, Point3d p, double r, IfcCardinalPointReference ip, bool ifProfile, bool mesh)
        {
            if (b == null)
                return null;
            Point3d origin = c.PointAt(t);
            Vector3d vector = c.TangentAt(t);
            Plane pl = CurveUtilities.GetPlaneAtParameter(t, p, r, c);
            Point3d p3d = pl.Origin;
            p3d.Transform(ZenviNia.SolviFen.SolviFen.mXformFromCAD);
            pl = new Plane(p3d, pl.XAxis, pl.YAxis);
            Transform t2 = Transform.ChangeBasis(pl, Plane.WorldXY);
            if (ifProfile)
            {
                Curve outerProfile = b.getOuterProfileCurveSI(ip, mesh);
                if (outerProfile == null)
                    return null;
                outerProfile.Transform(SolviFen.SolviFen.mXformToCAD * t2);
                return outerProfile;
            }
            Brep brep = b.GetBrepSect(ip, mesh);
            if (brep == null)
                return null;
            brep.Transform(SolviFen.SolviFen.mXformToCAD * t2);
            return brep;
        }
        /// <summary>
        /// Places the outer profile, with fillets forced on, on the plane at the start of c's
        /// domain. The duplicate keeps the transform off the curve returned by the base properties.
        /// </summary>
        internal Curve GetCurveAlongPath(Curve c, Point3d p, double r)
        {
            if (!isInitialised)
                initSection(true);
            if (baseProperties == null)
                return null;
            Curve cc = baseProperties.getOuterProfileCurveSI(this.mIP, true);
            if (cc == null)
                return null;
            cc = cc.DuplicateCurve();
            Interval d = c.Domain;
            Transform t1 = Transform.ChangeBasis(CurveUtilities.GetPlaneAtParameter(d.Min, p, r, c), Plane.WorldXY);
            cc.Transform(t1);
            return cc;
        }
        /// <summary>
        /// For a curve that is linear within r, with Mesh on, the section mesh is stretched along X
        /// by the curve length and placed on the plane at the curve start. A length of 5, for
        /// example, multiplies X coordinates by 5 before t1 moves the mesh. Otherwise, or when no
        /// mesh is produced, cross-section geometry is generated on demand with 0.001 and passed to
        /// BuildSweep.
        /// </summary>
        internal virtual GeometryBase CreateGeometryAlongCurve(Curve crv, Point3d p, double t, double r, bool ifProfile, IfcCardinalPointReference ip)
        {
            if (!isInitialised)
                initSection(true);
            if (baseProperties == null)
                return null;
            if (crv.IsLinear(r) && Mesh)
            {
                Mesh m = baseProperties.getMesh((ip == IfcCardinalPointReference.DEFAULT ? mIP : ip), cap, Fillets);
                if (m != null)
                {
                    double scale = crv.GetLength();
                    Transform s1 = Transform.Scale(Plane.WorldXY, scale, 1, 1);
                    Transform t1 = Transform.ChangeBasis(CurveUtilities.GetPlaneAtParameter(crv.Domain.Min, p, t, crv), Plane.WorldXY);
                    m.Transform(t1 * s1);
                    return m;
                }
            }
            if (ip == IfcCardinalPointReference.DEFAULT)
                ip = mIP;
            if (baseProperties.mGeom == null)
                baseProperties.genGeomXSect(true, 0.001);
            return BuildSweep(baseProperties.mGeom, crv, p, t, r, ip, cap, Fillets);
        }

        internal static Brep BuildSweep(GeomXsect xsect, Curve c, Point3d p, double t, double r, IfcCardinalPointReference ip, bool cap, bool fillets)
        {
            return null;
        }
        /// <summary>
        /// Returns the layer index held by the base class; doc is not read.
        /// </summary>
        public int get3DLayer(RhinoDoc doc)
        {
            return this.mInd3DLayer;
        }
        /// <summary>
        /// Maps each value by name. A value outside the listed ones, such as (InsertPoint)42,
        /// returns DEFAULT.
        /// </summary>
        public static IfcCardinalPointReference convert(InsertPoint ip)
        {
            if (ip == InsertPoint.BOTLEFT)
                return IfcCardinalPointReference.BOTLEFT;
            if (ip == InsertPoint.BOTMID)
                return IfcCardinalPointReference.BOTMID;
            if (ip == InsertPoint.BOTRIGHT)
                return IfcCardinalPointReference.BOTRIGHT;
            if (ip == InsertPoint.CENTROID)
                return IfcCardinalPointReference.CENTROID;
            if (ip == InsertPoint.DEFAULT)
                return IfcCardinalPointReference.DEFAULT;
            if (ip == InsertPoint.MID)
                return IfcCardinalPointReference.MID;
            if (ip == InsertPoint.MIDLEFT)
                return IfcCardinalPointReference.MIDLEFT;
            if (ip == InsertPoint.MIDRIGHT)
                return IfcCardinalPointReference.MIDRIGHT;
            if (ip == InsertPoint.TOPLEFT)
                return IfcCardinalPointReference.TOPLEFT;
            if (ip == InsertPoint.TOPMID)
                return IfcCardinalPointReference.TOPMID;
            if (ip == InsertPoint.TOPRIGHT)
                return IfcCardinalPointReference.TOPRIGHT;
            return IfcCardinalPointReference.DEFAULT;
        }
        /// <summary>
        /// Bundles the creation settings for a section. The parameterless constructor leaves id at
        /// 1, color at Color.Empty and everything else at type defaults.
        /// </summary>
        public class Parameters
        {
            internal TYPE sectionType;
            internal int id = 1;
            internal Section_Analysis analysis;
            internal double cost, tolerance;
            internal bool isPrincipal;
            internal Color color = Color.Empty;
            internal PlateType plateType;
            internal bool mCalculateJ;
            public Parameters(int loid, TYPE type, Section_Analysis mod, bool principal, double cost, double tol, Color col, PlateType plateType, bool calculateJ)
            {
                id = loid;
                this.cost = cost;
                sectionType = type;
                isPrincipal = principal;
                this.plateType = plateType;
                mCalculateJ = calculateJ;
                analysis = mod;
                tolerance = tol;
                color = col;
            }
            public Parameters()
            {
            }
        }

        public enum PlateType
        {
            NO_PLATE,
            FLAME_CUT,
            AS_ROLLED
        }
        /// <summary>
        /// Stored in sectionType by the typed constructor and carried in Parameters.
        /// </summary>
        public enum TYPE
        {
            NA,
            WELDED,
            ROLLED,
            FORMED
        }

        /// <summary>
        /// Analysis factors for a section, each defaulting to 1.0 and enabled by default.
        /// </summary>
        public class Section_Analysis : StructObj
        {
            internal bool isEnabled = true;
            internal double area = 1.0;
            internal double momentI1 = 1.0;
            internal double momentI2 = 1.0;
            internal double torsionalConstant = 1.0;
            internal double shear1 = 1.0;
            internal double shear2 = 1.0;
            internal double mass = 1.0;
            internal double extraValue = 1.0;
            internal double weight = 1.0;
            public Section_Analysis() : base()
            {
            }
            /// <summary>
            /// Lists six values in the order area, I1, I2, J, shear1, shear2, using the current
            /// number format; mass, weight and extraValue are left out.
            /// </summary>
            public override string ToString()
            {
                return area.ToString(valleBex.CurrentNumberFormat) + ", " + momentI1.ToString(valleBex.CurrentNumberFormat) + ", " + momentI2.ToString(valleBex.CurrentNumberFormat) + ", " + torsionalConstant.ToString(valleBex.CurrentNumberFormat) + ", " + shear1.ToString(valleBex.CurrentNumberFormat) + ", " + shear2.ToString(valleBex.CurrentNumberFormat);
            }
            /// <summary>
            /// Copies only the six values that ToString shows. Mass, weight, extraValue and
            /// isEnabled keep their defaults of 1.0 and true.
            /// </summary>
            public Section_Analysis(Section_Analysis psm)
            {
                area = psm.area;
                momentI1 = psm.momentI1;
                momentI2 = psm.momentI2;
                torsionalConstant = psm.torsionalConstant;
                shear1 = psm.shear1;
                shear2 = psm.shear2;
            }
            /// <summary>
            /// Arguments arrive in a different order from the fields: area, the two shears, J, I1,
            /// I2, mass, weight. isEnabled and extraValue keep their defaults.
            /// </summary>
            public Section_Analysis(double areaMod, double shear1Mod, double shear2Mod, double JMod, double I1Mod, double I2Mod, double massMod, double weightMod)
            {
                area = areaMod;
                shear1 = shear1Mod;
                shear2 = shear2Mod;
                torsionalConstant = JMod;
                momentI1 = I1Mod;
                momentI2 = I2Mod;
                mass = massMod;
                weight = weightMod;
            }
        }
    }
    /// <summary>
    /// Insertion point of a section on its member axis; convert maps each value to the
    /// IfcCardinalPointReference of the same name (the IFC numbers, DEFAULT being the section's own).
    /// </summary>
    public enum InsertPoint
    {
        DEFAULT = 0,
        BOTLEFT = 1,
        BOTMID = 2,
        BOTRIGHT = 3,
        MIDLEFT = 4,
        MID = 5,
        MIDRIGHT = 6,
        TOPLEFT = 7,
        TOPMID = 8,
        TOPRIGHT = 9,
        CENTROID = 10
    }
}
