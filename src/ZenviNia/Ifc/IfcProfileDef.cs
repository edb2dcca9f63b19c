/*
 * Represents a 2D profile definition that other geometry in the model refers to, and keeps its own
 * copy of the profile type, name and two-way links to external references and profile properties.
 * It reads and writes that data as STEP, JSON and XML text, and copies or reuses profiles across
 * databases. It also builds Rhino curves from a profile and caches them. The static helpers go the
 * other way: they turn Rhino curves into the most specific profile they can detect, such as a
 * circle, rectangle, hollow section or arbitrary profile. Geometry results are cached in private
 * fields, and callers always receive duplicates of them.
 */
using ZenviNia.Geometry;
using ZenviNia.STEP;
using Microsoft.Win32.SafeHandles;
using Newtonsoft.Json.Linq;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace ZenviNia.Ifc
{
    /// <summary>
    /// Base of all profile kinds; subclasses override ProfileWidth, ProfileDepth, Transform,
    /// Polyline, CalcPolylines or calcPerimeter to supply their own size and geometry.
    /// </summary>
    [Serializable]
    public class IfcProfileDef : BaseClassIfc, IfcResourceObjectSelect, NamedObjectIfc
    {
        /// <summary>
        /// Defaults to AREA, so a profile parsed or read without a type field keeps AREA.
        /// </summary>
        internal IfcProfileTypeEnum mProfileType = IfcProfileTypeEnum.AREA;
        private string mProfileName = "";
        /// <summary>
        /// Links are kept on both sides: the handler attached in initialize adds or removes this
        /// profile in each relationship's RelatedResourceObjects.
        /// </summary>
        private SET<IfcExternalReferenceRelationship> mHasExternalReference = new SET<IfcExternalReferenceRelationship>();
        internal SET<IfcProfileProperties> mHasProperties = new SET<IfcProfileProperties>();
        internal SET<IfcResourceConstraintRelationship> mHasConstraintRelationships = new SET<IfcResourceConstraintRelationship>();
        /// <summary>
        /// Lazy caches filled by GetPerimeter, one for the precise curve and one for the coarse
        /// curve; once set they are never cleared here.
        /// </summary>
        private Curve mPerimeter, mPerimeterCoarse;
        /// <summary>
        /// Lazy caches filled by GetCurves; mCurvesSimp may end up as the same list object as
        /// mCurves.
        /// </summary>
        private List<Curve> mCurves, mCurvesSimp;
        protected Brep mExtrusion, mExtrusionSimp;
        internal SET<IfcResourceConstraintRelationship> ConstraintRelationships { get { return mHasConstraintRelationships; } }
        public IfcProfileTypeEnum ProfileType { get { return mProfileType; } set { mProfileType = value; } }
        public string ProfileName { get { return mProfileName; } set { mProfileName = value; } }
        public string Name { get { return ProfileName; } set { ProfileName = value; } }
        public SET<IfcExternalReferenceRelationship> HasExternalReference { get { return mHasExternalReference; } }
        public SET<IfcProfileProperties> HasProperties { get { return mHasProperties; } set { mHasProperties = value; } }
        protected IfcProfileDef() : base() { }
        /// <summary>
        /// Copies type and name, then duplicates each profile property into db and points it at the
        /// new profile; external references are not copied.
        /// </summary>
        protected IfcProfileDef(DatabaseIfc db, IfcProfileDef p, DuplicateOptions options) : base(db, p)
        {
            mProfileType = p.mProfileType; mProfileName = p.mProfileName;
            foreach (IfcProfileProperties pp in p.mHasProperties)
                db.Factory.Duplicate(pp, options).ProfileDefinition = this;
        }
        public IfcProfileDef(DatabaseIfc db, string name) : base(db) { ProfileName = name; }
        /// <summary>
        /// Subscribes to changes in the external reference set, so additions made after
        /// construction keep the reverse links in step.
        /// </summary>
        protected override void initialize()
        {
            base.initialize();
            mHasExternalReference.CollectionChanged += MHasExternalReference_CollectionChanged;
        }
        /// <summary>
        /// Mirrors additions and removals in HasExternalReference onto each relationship's
        /// RelatedResourceObjects, adding only when absent so that no duplicates appear.
        /// </summary>
        private void MHasExternalReference_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // While the model is still loading, the relationships fill their own side, so nothing
            // is mirrored here.
            if (ModelContext != null && ModelContext.mInitializing)
                return;
            if (e.NewItems != null)
            {
                foreach (IfcExternalReferenceRelationship v in e.NewItems)
                {
                    if (!v.RelatedResourceObjects.Contains(this))
                        v.RelatedResourceObjects.Add(this);
                }
            }
            if (e.OldItems != null)
            {
                foreach (Object v in e.OldItems)
                {
                    IfcExternalReferenceRelationship xr = (IfcExternalReferenceRelationship)v;
                    xr.RelatedResourceObjects.Remove(this);
                }
            }
        }
        /// <summary>
        /// Returns the placement that moves the given cardinal point onto the origin, so the offset
        /// is the negated point. With ProfileDepth 200 and ProfileWidth 100, BOTLEFT gives (50,
        /// 100, 0). Any reference not listed returns null.
        /// </summary>
        internal IfcAxis2Placement3D GetCardinalPointPlacement(IfcCardinalPointReference loc)
        {
            // The base ProfileWidth and ProfileDepth are 0, so for a plain IfcProfileDef every
            // listed cardinal point yields a placement at the origin.
            double cw = ProfileWidth / 2, ch = ProfileDepth / 2;
            switch (loc)
            {
                case IfcCardinalPointReference.BOTLEFT: return new IfcAxis2Placement3D(new IfcCartesianPoint(ModelContext, cw, ch, 0));
                case IfcCardinalPointReference.BOTMID: return new IfcAxis2Placement3D(new IfcCartesianPoint(ModelContext, 0, ch, 0));
                case IfcCardinalPointReference.BOTRIGHT: return new IfcAxis2Placement3D(new IfcCartesianPoint(ModelContext, -cw, ch, 0));
                case IfcCardinalPointReference.MIDLEFT: return new IfcAxis2Placement3D(new IfcCartesianPoint(ModelContext, cw, 0, 0));
                case IfcCardinalPointReference.MIDRIGHT: return new IfcAxis2Placement3D(new IfcCartesianPoint(ModelContext, -cw, 0, 0));
                case IfcCardinalPointReference.TOPLEFT: return new IfcAxis2Placement3D(new IfcCartesianPoint(ModelContext, cw, -ch, 0));
                case IfcCardinalPointReference.TOPMID: return new IfcAxis2Placement3D(new IfcCartesianPoint(ModelContext, 0, -ch, 0));
                case IfcCardinalPointReference.TOPRIGHT: return new IfcAxis2Placement3D(new IfcCartesianPoint(ModelContext, -cw, -ch, 0));
            }
            return null;
        }
        /// <summary>
        /// Overridden by sized subclasses; read by GetCardinalPointPlacement to find the half width
        /// and half depth.
        /// </summary>
        internal virtual double ProfileWidth { get { return 0; } }
        internal virtual double ProfileDepth { get { return 0; } }
        public void AddConstraintRelationShip(IfcResourceConstraintRelationship constraintRelationship) { mHasConstraintRelationships.Add(constraintRelationship); }
        internal override void SetFromJson(JObject jobject)
        {
            base.SetFromJson(jobject);
            // Enum.TryParse writes its out argument even when it fails, so an unrecognised
            // ProfileType string sets mProfileType to the enum's zero value.
            JToken jToken = jobject[nameof(ProfileType)];
            if (jToken != null)
                Enum.TryParse(jToken.GetValue<string>(), true, out mProfileType);
            jToken = jobject[nameof(ProfileName)];
            if (jToken != null)
                ProfileName = jToken.GetValue<string>();
            // ExtractJsonArray receives null when the key is missing or is not an array; each
            // extracted relationship is added through the set, which fires the linking handler.
            HasExternalReference.AddRange(ModelContext.ExtractJsonArray<IfcExternalReferenceRelationship>(jobject[nameof(HasExternalReference)] as JArray));
            HasProperties.AddRange(ModelContext.ExtractJsonArray<IfcProfileProperties>(jobject[nameof(HasProperties)] as JArray));
        }
        protected override void setJSON(JObject obj, BaseClassIfc host, BaseClassIfc.SetJsonOptions options)
        {
            base.setJSON(obj, host, options);
            obj[nameof(ProfileType)] = mProfileType.ToString();
            setAttribute(obj, nameof(ProfileName), ProfileName);
            // Releases older than IFC2x3 write only type and name, without the inverse
            // collections.
            if (ModelContext != null && ModelContext.Release < ReleaseVersion.IFC2x3)
                return;
            JArray ja = new JArray();
            foreach (IfcExternalReferenceRelationship hp in mHasExternalReference)
            {
                // Skips the relationship that is already serialising this profile as its host, so
                // the output does not loop back into it.
                if(hp != host)
                    ja.Add(hp.getJson(this, options));
            }
            if (ja.Count > 0)
                obj[nameof(HasExternalReference)] = ja;
            JArray jProps = new JArray();
            foreach (IfcProfileProperties hp in mHasProperties)
                jProps.Add(hp.getJson(this, options));
            if(jProps.Count > 0)
                obj[nameof(HasProperties)] = jProps;
        }
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // Produces the two STEP fields, for example .AREA.,'Beam' for a named profile, or
            // .AREA.,$ when the name is null or empty.
            return "." + mProfileType.ToString() + (string.IsNullOrEmpty(mProfileName) ? ".,$" : ".,'" + ParserSTEP.Encode(mProfileName) + "'");
        }
        internal override void parse(string s, ref int pos, ReleaseVersion r, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            string sEnum = ParserSTEP.StripField(s, ref pos, len);
            // Only a dotted enumeration token such as .CURVE. is parsed; a $ or any other token
            // leaves the current type in place.
            if (sEnum.StartsWith("."))
                Enum.TryParse(sEnum.Replace(".", ""), true, out mProfileType);
            // StripString advances pos past the name field, so the fields must be read in this
            // order.
            ProfileName = ParserSTEP.Decode(ParserSTEP.StripString(s, ref pos, len));
        }
        internal override void ReadXml(XmlElement xmlElement)
        {
            base.ReadXml(xmlElement);
            // Attributes are read first; matching child elements found later overwrite them.
            if (xmlElement.HasAttribute(nameof(ProfileType)))
                Enum.TryParse(xmlElement.Attributes[nameof(ProfileType)].Value, true, out mProfileType);
            if (xmlElement.HasAttribute(nameof(ProfileName)))
                ProfileName = xmlElement.Attributes[nameof(ProfileName)].Value;
            foreach (XmlNode x in xmlElement.ChildNodes)
            {
                string s = x.Name;
                // Element names are compared case-insensitively, so both profiletype and
                // ProfileType are accepted.
                if (string.Compare(s, nameof(ProfileType), true) == 0)
                    Enum.TryParse(x.InnerText, true, out mProfileType);
                else if (string.Compare(s, nameof(ProfileName), true) == 0)
                    ProfileName = x.InnerText;
            }
        }
        internal override void WriteXml(XmlElement xmlElement, BaseClassIfc host, Dictionary<string, XmlElement> options)
        {
            base.WriteXml(xmlElement, host, options);
            // Writes the enum in lower case; ReadXml parses case-insensitively, so the value reads
            // back.
            xmlElement.SetAttribute(nameof(ProfileType), mProfileType.ToString().ToLower());
            setAttribute(xmlElement, nameof(ProfileName), ProfileName);
            // As in setJSON, releases before IFC2x3 stop after the two plain attributes.
            if (ModelContext.Release < ReleaseVersion.IFC2x3)
                return;
            XmlElement xmlChildren = xmlElement.OwnerDocument.CreateElement(nameof(HasExternalReference), ModelContext.mXmlNamespace);
            foreach (IfcExternalReferenceRelationship hp in mHasExternalReference)
            {
                if(hp != host)
                {
                    XmlElement xmlHP = hp.GetXML(xmlElement.OwnerDocument, "", this, options);
                    if (xmlHP != null)
                        xmlChildren.AppendChild(xmlHP);
                }
            }
            // The wrapper element is added only if at least one child was written.
            if (xmlChildren.ChildNodes.Count > 0)
                xmlElement.AppendChild(xmlChildren);
            XmlElement xmlProps = xmlElement.OwnerDocument.CreateElement(nameof(HasProperties), ModelContext.mXmlNamespace);
            foreach (IfcProfileProperties hp in mHasProperties)
            {
                XmlElement xmlHP = hp.GetXML(xmlElement.OwnerDocument, "", this, options);
                if (xmlHP != null)
                    xmlProps.AppendChild(xmlHP);
            }
            if (xmlProps.ChildNodes.Count > 0)
                xmlElement.AppendChild(xmlProps);
        }
        /// <summary>
        /// Placement of the profile inside its own 2D space; the base returns identity, and
        /// GetBoundingBox applies it before the model transform.
        /// </summary>
        internal virtual Transform Transform() { return Rhino.Geometry.Transform.Identity; }
        /// <summary>
        /// Equivalence needs the same type and a case-insensitive name match before the base
        /// comparison runs, so Beam and BEAM can match.
        /// </summary>
        internal override bool IsEquivalentTo(BaseClassIfc obj, double tol)
        {
            IfcProfileDef p = obj as IfcProfileDef;
            if (p == null)
                return false;
            if (mProfileType != p.mProfileType)
                return false;
            if (string.Compare(ProfileName, p.ProfileName, true) != 0)
                return false;
            return base.IsEquivalentTo(obj, tol);
        }
        public string ToJSON() { return getJson(null, new BaseClassIfc.SetJsonOptions()).ToString(); }
        /// <summary>
        /// Before IFC4, every new profile gets an IfcGeneralProfileProperties companion whose id is
        /// recorded ahead of the profile's own id in genData.
        /// </summary>
        protected internal IfcProfileDef(DatabaseIfc db, List<int> genData)
            : base(db)
        {
            if (db != null && db.mRelease < ReleaseVersion.IFC4)
            {
                IfcGeneralProfileProperties gpp = new IfcGeneralProfileProperties(this);
                genData?.Add(gpp.StepId);
            }
            genData?.Add(StepId);
        }
        /// <summary>
        /// Returns a shared profile when options.CommonGeometry is set and the profile carries no
        /// external references or properties; otherwise it returns null and the caller handles the
        /// copy.
        /// </summary>
        internal override BaseClassIfc DuplicateOrReuse(DatabaseIfc db, DuplicateOptions options)
        {
            if (options.CommonGeometry)
            {
                if (HasExternalReference.Count == 0 && HasProperties.Count == 0)
                {
                    // The profile is duplicated first so that its STEP text is built for the
                    // target release and can serve as the cache key.
                    IfcProfileDef p2 = db.Factory.Duplicate(this, options);
                    string s2 = p2.BuildStringSTEP(db.Release);
                    // Two profiles whose attribute strings are the same text share one instance,
                    // e.g. two unnamed AREA profiles of the same kind and sizes.
                    if (options.Cache.normalisedProfiles.TryGetValue(s2, out IfcProfileDef p))
                    {
                        // Clears the database slot taken by the fresh duplicate, so the reused
                        // profile replaces it.
                        db[p2.StepId] = null;
                        return p;
                    }
                    else
                        options.Cache.normalisedProfiles[s2] = p2;
                    return p2;
                }
            }
            return null;
        }
        /// <summary>
        /// Finds the step id of the curve that defines this profile, following arbitrary, composite
        /// and derived profiles down to a curve; other kinds return their own StepId.
        /// </summary>
        internal int GetCurveStepId()
        {
            if (this is IfcArbitraryClosedProfileDef)
            {
                IfcArbitraryClosedProfileDef cp = this as IfcArbitraryClosedProfileDef;
                if (cp is IfcArbitraryProfileDefWithVoids)
                {
                    IfcArbitraryProfileDefWithVoids voids = (IfcArbitraryProfileDefWithVoids)cp;
                    // With voids, the result comes from the last inner curve rather than the outer
                    // curve.
                    return voids.InnerCurves.LastOrDefault().LastStepId();
                }
                return cp.OuterCurve.LastStepId();
            }
            else if (this is IfcArbitraryOpenProfileDef)
                return ((IfcArbitraryOpenProfileDef)this).Curve.LastStepId();
            else if (this is IfcCompositeProfileDef)
            {
                IfcCompositeProfileDef cp = this as IfcCompositeProfileDef;
                // A composite with no profiles falls through to return its own StepId.
                IfcProfileDef pd = cp.Profiles.LastOrDefault();
                if (pd != null)
                    return pd.GetCurveStepId();
            }
            else if (this is IfcDerivedProfileDef dp)
                return dp.ParentProfile.GetCurveStepId();
            return StepId;
        }
        internal virtual void roundDimensions(int digits) { }
        /// <summary>
        /// Multiplies each length parameter in place, e.g. a circle of radius 50 scaled by 0.001
        /// becomes 0.05; for arbitrary closed profiles every point of the outer and inner curves is
        /// scaled instead.
        /// </summary>
        internal virtual void ScaleDimensions(double scale)
        {
            if (this is IfcAsymmetricIShapeProfileDef)
            {
                IfcAsymmetricIShapeProfileDef aip = this as IfcAsymmetricIShapeProfileDef;
                aip.OverallDepth = aip.OverallDepth * scale;
                aip.WebThickness = aip.WebThickness * scale;
                aip.BottomFlangeWidth = aip.BottomFlangeWidth * scale;
                aip.BottomFlangeThickness = aip.BottomFlangeThickness * scale;
                aip.BottomFlangeFilletRadius = aip.BottomFlangeFilletRadius * scale;
                aip.TopFlangeWidth = aip.TopFlangeWidth * scale;
                aip.TopFlangeThickness = aip.TopFlangeThickness * scale;
                aip.TopFlangeFilletRadius = aip.TopFlangeFilletRadius * scale;
                aip.BottomFlangeEdgeRadius = aip.BottomFlangeEdgeRadius * scale;
                aip.TopFlangeEdgeRadius = aip.TopFlangeEdgeRadius * scale;
            }
            else if(this is IfcCShapeProfileDef)
            {
                IfcCShapeProfileDef cp = this as IfcCShapeProfileDef;
                cp.Depth = cp.Depth * scale;
                cp.Width = cp.Width * scale;
                cp.WallThickness = cp.WallThickness * scale;
                cp.Girth = cp.Girth * scale;
                cp.InternalFilletRadius = cp.InternalFilletRadius * scale;
            }
            else if(this is IfcCenterLineProfileDef)
            {
                IfcCenterLineProfileDef cp = this as IfcCenterLineProfileDef;
                cp.Thickness = cp.Thickness * scale;
            }
            else if(this is IfcCircleProfileDef)
            {
                IfcCircleProfileDef cp = this as IfcCircleProfileDef;
                cp.Radius = cp.Radius * scale;
                if(this is IfcCircleHollowProfileDef)
                {
                    IfcCircleHollowProfileDef cp2 = this as IfcCircleHollowProfileDef;
                    cp2.WallThickness = cp2.WallThickness * scale;
                }
            }
            else if(this is IfcArbitraryClosedProfileDef)
            {
                IfcArbitraryClosedProfileDef cp = this as IfcArbitraryClosedProfileDef;
                cp.OuterCurve.ScaleAllPoints(scale);
                if(cp is IfcArbitraryProfileDefWithVoids)
                {
                    foreach (IfcCurve c in ((IfcArbitraryProfileDefWithVoids)cp).InnerCurves)
                        c.ScaleAllPoints(scale);
                }
            }
            else
                throw new Exception("Not handled: " + StepClassName);
        }
        protected override bool DisposeWorker(bool children)
        {
            // Iterates a snapshot list, so the set may change while each property is disposed.
            foreach (IfcProfileProperties p in mHasProperties.ToList())
                p.Dispose(children);
            return base.DisposeWorker(children);
        }
        internal virtual bool paramaterisedProfile() { return false; }
        /// <summary>
        /// Computes each perimeter once per precision and hands out a duplicate, so callers such as
        /// GetBoundingBox can transform the result without changing the cache; null results are
        /// retried on the next call.
        /// </summary>
        internal Curve GetPerimeter(bool precise, double tol)
        {
            if (precise)
            {
                if (mPerimeter == null)
                    mPerimeter = calcPerimeter(true, tol);
                if(mPerimeter != null)
                    return mPerimeter.DuplicateCurve();
            }
            else
            {
                if (mPerimeterCoarse == null)
                    mPerimeterCoarse = calcPerimeter(false, tol);
                if (mPerimeterCoarse != null)
                    return mPerimeterCoarse.DuplicateCurve();
            }
            return null;
        }
        /// <summary>
        /// The base version ignores precise and builds a PolylineCurve from the first polyline that
        /// CalcPolylines returns with precise set to false.
        /// </summary>
        protected virtual Curve calcPerimeter(bool precise, double tol)
        {
            List<Polyline> polylines = CalcPolylines(false, tol);
            if (polylines != null && polylines.Count > 0)
                return new PolylineCurve(polylines[0]);
            return null;
        }
        /// <summary>
        /// The base version wraps the single Polyline from the overridable Polyline method; both
        /// return null when no polyline is defined.
        /// </summary>
        internal virtual List<Polyline> CalcPolylines(bool precise, double tol)
        {
            Polyline profilePolyline = Polyline(precise, tol);
            if (profilePolyline != null)
                return new List<Polyline>() { profilePolyline };
            return null;
        }
        protected virtual Polyline Polyline(bool accurate, double tol) { return null; }
        /// <summary>
        /// Returns duplicated curves from a lazy cache, or null when no curves can be built.
        /// </summary>
        internal List<Curve> GetCurves(bool precise, double tol)
        {
            if (precise)
            {
                if (mCurves == null)
                    mCurves = getProfileCurves(true, tol);
                return mCurves?.ConvertAll((x) => x.DuplicateCurve());
            }
            else
            {
                if (mCurvesSimp == null)
                {
                    mCurvesSimp = getProfileCurves(false, tol);
                    // An empty or missing coarse result falls back to the precise curves if they
                    // were already computed, sharing that list.
                    if (mCurvesSimp == null || mCurvesSimp.Count == 0)
                    {
                        if (mCurves != null)
                            mCurvesSimp = mCurves;
                    }
                }
                return mCurvesSimp?.ConvertAll((x) => x.DuplicateCurve());
            }
        }
        /// <summary>
        /// The base version returns the perimeter as the only curve.
        /// </summary>
        protected virtual List<Curve> getProfileCurves(bool precise, double tol)
        {
            Curve c = calcPerimeter(precise, tol);
            if (c != null)
                return new List<Curve>() { c };
            return null;
        }
        /// <summary>
        /// Combines the profile's own Transform with the model transform, model last; a profile
        /// without a perimeter yields BoundingBox.Empty.
        /// </summary>
        internal virtual BoundingBox GetBoundingBox(bool precise, Transform model, double tol)
        {
            Curve crv = GetPerimeter(precise, tol);
            if (crv == null)
                return BoundingBox.Empty;
            crv.Transform(model * Transform());
            return crv.GetBoundingBox(true);
        }
        /// <summary>
        /// Uses the coarse perimeter and measures the box in the axes of pln.
        /// </summary>
        internal virtual BoundingBox GetBoundingBox(Plane pln, Transform model, double tol)
        {
            Curve crv = GetPerimeter(false, tol);
            if (crv == null)
                return BoundingBox.Empty;
            crv.Transform(model * Transform());
            return crv.GetBoundingBox(pln);
        }
        internal static IfcProfileDef CreateProfile(DatabaseIfc db, string name, Curve basisCurve, IfcProfileTypeEnum type, double tol)
        {
            return null;
        }
        /// <summary>
        /// Converts one Rhino curve to a profile, trying in order a circle, then an axis-aligned or
        /// rotated rectangle, then an arbitrary closed or open profile; it returns null for a null
        /// curve or one that cannot be flattened or converted.
        /// </summary>
        internal static IfcProfileDef defineProfile(DatabaseIfc db, string name, Curve basisCurve, IfcRepresentationItem.ConvertCurveOptions options, List<int> genData)
        {
            // The copy forces splines and arcs on without changing the caller's options.
            IfcRepresentationItem.ConvertCurveOptions workingOptions = new IfcRepresentationItem.ConvertCurveOptions(options)
            {
                ExportSplines = true,
                ExportArcs = true
            };
            double planeTol = workingOptions.Tolerance;
            double dTolerance = workingOptions.DeviationTolerance, angleTolerance = workingOptions.AngleTolerance;
            if (basisCurve == null)
                return null;
            // Everything after this works on the flattened curve, not on basisCurve.
            Curve crv = CurveUtilities.FlattenToXYPlane(basisCurve, planeTol);
            if (crv == null)
                return null;
            // Under the GeometricCurveSet model view, circles become arbitrary profiles built on
            // an IfcCircle instead of a parametric circle profile.
            if (crv.TryGetCircle(out Circle c, dTolerance))
            {
                if(db.ModelView == ModelView.GeometricCurveSet)
                    return new IfcArbitraryClosedProfileDef(name, new IfcCircle(db, c.Radius));
                IfcCircleProfileDef circle = new IfcCircleProfileDef(db, name, c.Radius, genData);
                // A Position is set only when the centre lies more than planeTol from the origin,
                // e.g. a circle centred at (0.0001, 0) with planeTol 0.001 has none.
                circle.Position = c.Center.DistanceTo(Point3d.Origin) > planeTol ? new IfcAxis2Placement2D(db, new Point2d(c.Center.X, c.Center.Y), genData) : null;
                return circle;
            }
            Polyline polyline = null;
            IfcBoundedCurve cc = null;
            if (crv.TryGetPolyline(out polyline))
            {
                if (db.ModelView != ModelView.GeometricCurveSet)
                {
                    // A polyline that does not form a flat rectangle within dTolerance falls
                    // through to the IfcPolyline branch below.
                    Rectangle3d r = CurveUtilities.GetFlatRectangle(polyline, dTolerance);
                    if (r.IsValid)
                    {
                        IfcRectangleProfileDef rect = new IfcRectangleProfileDef(db, name, r.Height, r.Width, genData);
                        // The rectangle's centre is found from its plane origin plus the mid
                        // values of its X and Y intervals along its axes.
                        Point3d rLoc = r.Plane.Origin + r.X.Mid * r.Plane.XAxis + r.Y.Mid * r.Plane.YAxis;
                        // Position is null only when the centre is at the origin and the X axis is
                        // parallel or anti-parallel to world X; RefDirection is added only when
                        // the axis is more than 0.1 degree away from world X.
                        rect.Position = (rLoc.DistanceTo(Point3d.Origin) <= planeTol && r.Plane.XAxis.IsParallelTo(Vector3d.XAxis, angleTolerance) != 0) ? null :
                            new IfcAxis2Placement2D(new IfcCartesianPoint(db, new Point2d(rLoc.X, rLoc.Y), genData)) { RefDirection = (r.Plane.XAxis.IsParallelTo(Vector3d.XAxis, 0.1 * valleBex.DEGREES_TO_RADIANS) == 0 ? new IfcDirection(db, new Vector2d(r.Plane.XAxis.X, r.Plane.XAxis.Y), genData) : null) };
                        return rect;
                    }
                }
                cc = IfcPolyline.CreateFromPolyline(db, polyline, true, new NodeOctree(dTolerance), planeTol, genData);
            }
            else
                cc = IfcBoundedCurve.Construct(db, crv, workingOptions, genData);
            if (cc == null)
                return null;
            IfcProfileDef pd = null;
            // The curve counts as closed when Rhino reports it closed, or when its ends lie within
            // planeTol, e.g. ends 0.0005 apart with planeTol 0.001.
            if (crv.IsClosed || crv.PointAtStart.DistanceTo(crv.PointAtEnd) < planeTol)
            {
                pd = new IfcArbitraryClosedProfileDef(name, cc);
            }
            else
                pd = new IfcArbitraryOpenProfileDef(name, cc);
            if (genData != null)
                genData.Add(pd.StepId);
            return pd;
        }
        /// <summary>
        /// Converts a set of curves to profiles: one curve goes through defineProfile, nested
        /// curves become one profile with voids, a hollow circle or a hollow rectangle, and other
        /// sets become one closed profile per curve.
        /// </summary>
        internal static List<IfcProfileDef> CreateFromCurves(DatabaseIfc db, string name, List<Curve> curves, IfcRepresentationItem.ConvertCurveOptions options, List<int> genData)
        {
            IfcRepresentationItem.ConvertCurveOptions workingOptions = new IfcRepresentationItem.ConvertCurveOptions(options)
            {
                ExportArcs = true,
                ExportSplines = true
            };
            if (curves == null || curves.Count == 0)
                return null;
            // For a single curve the list can hold a null entry if defineProfile fails.
            if (curves.Count == 1)
                return new List<IfcProfileDef>() { defineProfile(db, name, curves[0], workingOptions, genData) };
            int iOuter = 0;
            List<Curve> cs = new List<Curve>();
            List<BoundingBox> boxes = new List<BoundingBox>();
            BoundingBox bbOuter = BoundingBox.Unset;
            // Orders the curves so the one with the largest bounding box diagonal comes first,
            // e.g. diagonals 5, 10, 3 are stored as 10, 5, 3; the first is treated as the outer
            // boundary.
            for(int icurve = 0; icurve < curves.Count; icurve++)
            {
                Curve crv = curves[icurve];
                bbOuter = crv.GetBoundingBox(true);
                if (cs.Count == 0 || bbOuter.Diagonal.Length <= boxes[0].Diagonal.Length)
                {
                    cs.Add(crv);
                    boxes.Add(bbOuter);
                }
                else
                {
                    cs.Insert(0, crv);
                    boxes.Insert(0, bbOuter);
                }
            }
            Curve cOuter = cs[iOuter];
            BoundingBox bb = boxes[0];
            bool nested = true;
            // Curves are nested only if every other bounding box lies inside the first one.
            foreach (BoundingBox bb2 in boxes.Skip(1))
            {
                if(!bb.Contains(bb2))
                {
                    nested = false;
                    break;
                }
            }
            if(nested)
            {
                double tol = workingOptions.Tolerance, angleTol = 0.1 * valleBex.DEGREES_TO_RADIANS;
                List<Curve> inner = cs.Skip(1).ToList();
                if(db.ModelView != ModelView.GeometricCurveSet)
                {
                    if (inner.Count == 1)
                    {
                        // Two circles give a hollow circle when their centres coincide within tol;
                        // otherwise the result is an arbitrary profile with the inner circle as a
                        // void.
                        if (cOuter.TryGetCircle(out Circle cir0, tol) && inner[0].TryGetCircle(out Circle cir1, tol))
                        {
                            if (db.ModelView != ModelView.GeometricCurveSet && cir0.Plane.Origin.DistanceTo(cir1.Plane.Origin) < tol)
                            {
                                List<IfcProfileDef> pds = new List<IfcProfileDef>();
                                // Wall thickness is the radius difference, e.g. outer 50 and inner
                                // 45 give 5.
                                pds.Add(new IfcCircleHollowProfileDef(db, name, cir0.Radius, cir0.Radius - cir1.Radius, genData) { Position = cir0.Plane.Origin.DistanceTo(Point3d.Origin) <= tol ? null : new IfcAxis2Placement2D(db, new Point2d(cir0.Center.X, cir0.Center.Y), genData) });
                                return pds;
                            }
                            return new List<IfcProfileDef>() { new IfcArbitraryProfileDefWithVoids(name, new IfcCircle(db, cir0), new IfcCircle(db, cir1)) };
                        }
                        else if(db.ModelView != ModelView.GeometricCurveSet)
                        {
                            Polyline p0 = null, poly1 = null;
                            if(cOuter.TryGetPolyline(out p0) && inner[0].TryGetPolyline(out poly1))
                            {
                                Rectangle3d b0 = CurveUtilities.GetFlatRectangle(p0, tol), b1 = CurveUtilities.GetFlatRectangle(poly1, tol);
                                if(b0.IsValid && b1.IsValid)
                                {
                                    // Needs equal wall thickness on both axes, e.g. outer 200 by
                                    // 100 and inner 180 by 80 give 20 minus 20, which is 0.
                                    if(Math.Abs((b0.X.Length-b1.X.Length) - (b0.Y.Length-b1.Y.Length)) < tol)
                                    {
                                        if (b0.Center.DistanceTo(b1.Center) < tol &&
                                                b0.Plane.XAxis.IsParallelTo(b1.Plane.XAxis, angleTol) != 0)
                                        {
                                            Point3d ptCentre = b0.Plane.Origin + b0.X.Mid * b0.Plane.XAxis + b0.Y.Mid * b0.Plane.YAxis;
                                            IfcAxis2Placement2D position = (ptCentre.DistanceTo(Point3d.Origin) <= tol && b0.Plane.XAxis.IsParallelTo(Vector3d.XAxis, angleTol) != 0) ?
                                                    null : new IfcAxis2Placement2D(db, new Point2d(ptCentre.X, ptCentre.Y), genData) { RefDirection = (b0.Plane.XAxis.IsParallelTo(Vector3d.XAxis, angleTol) == 0 ?
                                                        new IfcDirection(db, new Vector2d(b0.Plane.XAxis.X, b0.Plane.XAxis.Y), genData) : null) };
                                            List<IfcProfileDef> lProfs = new List<IfcProfileDef>();
                                            // Depth comes from the Y extent and width from the X
                                            // extent; the wall is half the Y difference, e.g. (100
                                            // - 80) / 2 = 10.
                                            lProfs.Add(new IfcRectangleHollowProfileDef(db, name, b0.Y.Length, b0.X.Length, (b0.Y.Length - b1.Y.Length) / 2, genData) { Position = position });
                                            return lProfs;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Any other nested set, or any set under GeometricCurveSet, becomes an unnamed
                // profile with voids.
                IfcArbitraryProfileDefWithVoids profileDef = new IfcArbitraryProfileDefWithVoids("", IfcBoundedCurve.Construct(db, cOuter, workingOptions, genData), inner.ConvertAll((x) => IfcCurve.Construct(db, x, workingOptions, genData)));
                if (genData != null)
                    genData.Add(profileDef.StepId);
                return new List<IfcProfileDef>() { profileDef };
            }
            // Curves that are not nested each become an unnamed closed profile, listed largest
            // first.
            return cs.ConvertAll<IfcProfileDef>((x) => new IfcArbitraryClosedProfileDef("", IfcBoundedCurve.Construct(db, x, workingOptions, genData)));
        }
        /// <summary>
        /// Returns a copy laid into the world XY plane when the curve lies in a plane whose normal
        /// is along world Z, X or Y; a curve in any other plane is returned copied but not moved.
        /// </summary>
        internal static Curve ProjectCurveToXY(Curve crv, double tol)
        {
            if (crv == null)
                return null;
            crv = crv.DuplicateCurve();
            // A curve without a plane is accepted only when all of it is within tol of Z = 0.
            if (!crv.TryGetPlane(out Plane p, tol))
            {
                BoundingBox bb = crv.GetBoundingBox(true);
                if (bb.Max.Z > tol || bb.Min.Z < -tol)
                    return null;
            }
            if (p.ZAxis.IsParallelTo(Vector3d.ZAxis) != 0)
            {
                // ChangeBasis re-expresses the curve in the offset plane's coordinates, e.g. a
                // point (1, 2, 5) on the plane at Z = 5 becomes (1, 2, 0).
                if (Math.Abs(p.Origin.Z) > tol)
                    crv.Transform(Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, new Plane(new Point3d(0, 0, p.Origin.Z), Vector3d.XAxis, Vector3d.YAxis)));
            }
            else if (p.ZAxis.IsParallelTo(Vector3d.XAxis) != 0)
                crv.Transform(Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, new Plane(new Point3d(p.Origin.X, 0, 0), Vector3d.YAxis, Vector3d.ZAxis)));
            else if (p.ZAxis.IsParallelTo(Vector3d.YAxis) != 0)
                crv.Transform(Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, new Plane(new Point3d(0, p.Origin.Y, 0), Vector3d.XAxis, Vector3d.ZAxis)));
            return crv;
        }
        /// <summary>
        /// Same projection as ProjectCurveToXY, applied to a copy of a brep and based on the plane
        /// of its first face; a non-planar first face returns null.
        /// </summary>
        internal static Brep ProjectBrepToXY(Brep brep, double tol)
        {
            if (brep == null)
                return null;
            brep = brep.DuplicateBrep();
            if (!brep.Faces[0].TryGetPlane(out Plane p, tol))
                return null;
            if (p.ZAxis.IsParallelTo(Vector3d.ZAxis) != 0)
            {
                if (Math.Abs(p.Origin.Z) > tol)
                    brep.Transform(Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, new Plane(new Point3d(0, 0, p.Origin.Z), Vector3d.XAxis, Vector3d.YAxis)));
            }
            else if (p.ZAxis.IsParallelTo(Vector3d.XAxis) != 0)
                brep.Transform(Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, new Plane(new Point3d(p.Origin.X, 0, 0), Vector3d.YAxis, Vector3d.ZAxis)));
            else if (p.ZAxis.IsParallelTo(Vector3d.YAxis) != 0)
                brep.Transform(Rhino.Geometry.Transform.ChangeBasis(Plane.WorldXY, new Plane(new Point3d(0, p.Origin.Y, 0), Vector3d.XAxis, Vector3d.ZAxis)));
            return brep;
        }
        /// <summary>
        /// Overridable hook that by default calls detectOrientationPlane.
        /// </summary>
        internal virtual Plane GetOrientationPlane(List<Curve> profileCurves)
        {
            return detectOrientationPlane(profileCurves);
        }
        /// <summary>
        /// Finds the plane that places this profile's own geometry onto the first given curve, by
        /// comparing their bounding boxes; returns Plane.Unset for no curves or when no match is
        /// found.
        /// </summary>
        protected Plane detectOrientationPlane(List<Curve> profileCurves)
        {
            if (profileCurves == null || profileCurves.Count == 0)
                return Plane.Unset;
            // The comparison limit is the model tolerance, or the Rhino document's absolute
            // tolerance when a document is open.
            double tol = ModelContext.Tolerance, limit = tol;
            if (RhinoDoc.ActiveDoc != null)
                limit = RhinoDoc.ActiveDoc.ModelAbsoluteTolerance;
            Plane pln = Plane.WorldXY;
            Curve profile = profileCurves[0];
            BoundingBox bbProfile = GetBoundingBox(true, Rhino.Geometry.Transform.Identity, tol);
            BoundingBox pbb = profile.GetBoundingBox(true);
            // Per Rhino's corner order, corners 1 and 3 lie one X extent and one Y extent from
            // corner 0, so those distances give the box width and depth.
            Point3d[] cProfile = bbProfile.GetCorners();
            Point3d[] cScaled = pbb.GetCorners();
            // If the minimum corners already agree, the plane stays WorldXY.
            if (cProfile[0].DistanceTo(cScaled[0]) > limit)
            {
                // Equal sizes on both axes mean a pure translation, so the plane is moved to the
                // offset between box centres.
                if (Math.Abs(cScaled[1].DistanceTo(cScaled[0]) - cProfile[1].DistanceTo(cProfile[0])) < limit && Math.Abs(cScaled[3].DistanceTo(cScaled[0]) - cProfile[3].DistanceTo(cProfile[0])) < limit)
                {
                    Vector3d moveBy = pbb.Center - bbProfile.Center;
                    pln = new Plane(new Point3d(moveBy.X, moveBy.Y, 0), Vector3d.XAxis, Vector3d.YAxis);
                    pbb.Transform(Rhino.Geometry.Transform.Translation(-moveBy));
                }
                else
                {
                    // Otherwise each straight segment of the curve is tried as the profile's X
                    // axis, using the polyline edges or the linear segments of an approximation.
                    List<Line> polyline = new List<Line>();
                    Polyline poly = new Polyline();
                    if (profile.TryGetPolyline(out poly))
                    {
                        for (int i = 1; i < poly.Count; i++)
                            polyline.Add(new Line(poly[i - 1], poly[i]));
                    }
                    else if (CurveUtilities.ApproximateCurve(profile, tol, tol, 0.1 * valleBex.DEGREES_TO_RADIANS, false) is PolyCurve pc)
                    {
                        for (int i = 0; i < pc.SegmentCount; i++)
                        {
                            Curve c = pc.SegmentCurve(i);
                            if (c.IsLinear(tol))
                                polyline.Add(new Line(c.PointAtStart, c.PointAtEnd));
                        }
                    }
                    for (int i = 0; i < polyline.Count; i++)
                    {
                        Line l = polyline[i];
                        // The candidate plane lies along the segment, with its Y axis at right
                        // angles to it within XY.
                        Plane p = new Plane(l.From, l.To - l.From, Vector3d.CrossProduct(Vector3d.ZAxis, l.To - l.From));
                        BoundingBox bb = profile.GetBoundingBox(p);
                        cScaled = bb.GetCorners();
                        if (Math.Abs(cScaled[1].DistanceTo(cScaled[0]) - cProfile[1].DistanceTo(cProfile[0])) < limit && Math.Abs(cScaled[3].DistanceTo(cScaled[0]) - cProfile[3].DistanceTo(cProfile[0])) < limit)
                        {
                            // The first segment whose box sizes match is used; the translation and
                            // rotation are applied to profileCurves[0] itself, so the caller's
                            // curve is changed.
                            Point3d moveBy = p.PointAt(bb.Center.X, bb.Center.Y);
                            profile.Translate(-moveBy.X, -moveBy.Y, 0);
                            Vector3d v = l.To - l.From;
                            double angle = BasicOpenNurbs.calcAngleBetweenVectors(Vector3d.ZAxis, v, Vector3d.XAxis);
                            profile.Rotate(angle, Vector3d.ZAxis, Point3d.Origin);
                            pln = new Plane(moveBy, v, Vector3d.CrossProduct(Vector3d.ZAxis, v));
                            pbb = profile.GetBoundingBox(true);
                            break;
                        }
                    }
                }
            }
            // The result holds only if both the minimum and maximum corners agree within limit
            // after the alignment.
            if (bbProfile.Corner(true, true, true).DistanceTo(pbb.Corner(true, true, true)) <= limit &&
                    bbProfile.Corner(false, false, false).DistanceTo(pbb.Corner(false, false, false)) <= limit)
                return pln;
            return Plane.Unset;
        }
    }
}
