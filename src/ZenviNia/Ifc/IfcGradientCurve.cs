/*
 * Models an alignment's 3D curve as a horizontal base curve plus vertical profile segments whose
 * Rhino curves use X for distance along and Y for elevation. The class reads and writes itself as
 * JSON, STEP and XML, and builds geometry from both curve sets. ToRhinoCurve asks the nested
 * SectionBuilder for polyline sections, then smooths each one and joins them into one PolyCurve.
 * GetPlaneAtDistance and GetBoundingBox combine the base curve's plan position with elevations
 * taken from the segments. TrimByLength cuts the built 3D curve with planes normal to the base
 * curve.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino.Geometry;
using Rhino.Geometry.Intersect;

using ZenviNia.Geometry;

namespace ZenviNia.Ifc
{
    [Serializable]
    public class IfcGradientCurve : IfcCompositeCurve
    {
        /// <summary>
        /// Horizontal reference curve. Section building and GetHorizontalLength need it to be an
        /// IfcCompositeCurve and return null or NaN otherwise.
        /// </summary>
        private IfcBoundedCurve mBaseCurve;
        /// <summary>
        /// Optional. When null it is written as "$" in STEP and left out of JSON and XML.
        /// </summary>
        private IfcPlacement mEndPoint;
        public IfcBoundedCurve BaseCurve { get { return mBaseCurve; } set { mBaseCurve = value; } }
        public IfcPlacement EndPoint { get { return mEndPoint; } set { mEndPoint = value; } }
        public IfcGradientCurve() : base() { }
        /// <summary>
        /// Along with the two curve references, the linear element found through p.OwningProduct is
        /// duplicated with its host. Only when there is none is a positioning element duplicated in
        /// its place.
        /// </summary>
        internal IfcGradientCurve(DatabaseIfc m, IfcGradientCurve p, DuplicateOptions op) : base(m, p, op)
        {
            mBaseCurve = m.Factory.Duplicate(p.mBaseCurve);
            mEndPoint = m.Factory.Duplicate(p.mEndPoint);
            IfcLinearElement ile = p.OwningProduct<IfcLinearElement>();
            if (ile != null)
                m.Factory.Duplicate(ile, new DuplicateOptions(op) { DuplicateHost = true });
            else
            {
                IfcPositioningElement pe = p.OwningProduct<IfcPositioningElement>();
                if (pe != null)
                    m.Factory.Duplicate(pe, new DuplicateOptions(op) { DuplicateHost = true });
            }
        }
        /// <summary>
        /// EndPoint stays null here. The segments are the vertical profile pieces held by the base
        /// class.
        /// </summary>
        public IfcGradientCurve(IfcBoundedCurve baseCurve, IEnumerable<IfcCurveSegment> segments) : base(segments) { BaseCurve = baseCurve; }
        /// <summary>
        /// BaseCurve is read without a null check, so it must be set before serializing. EndPoint
        /// is written only when present.
        /// </summary>
        protected override void setJSON(Newtonsoft.Json.Linq.JObject obj, BaseClassIfc host, SetJsonOptions options)
        {
            base.setJSON(obj, host, options);
            obj["BaseCurve"] = BaseCurve.getJson(this, options);
            if (EndPoint != null)
                obj["EndPoint"] = EndPoint.getJson(this, options);
        }
        internal override void SetFromJson(Newtonsoft.Json.Linq.JObject obj)
        {
            base.SetFromJson(obj);
            // The "as" cast gives null when the key is missing or not an object, so absent
            // properties keep their current values.
            Newtonsoft.Json.Linq.JObject jo = obj["BaseCurve"] as Newtonsoft.Json.Linq.JObject;
            if (jo != null)
                BaseCurve = ModelContext.ParseJsonObject<IfcBoundedCurve>(jo);
            jo = obj["EndPoint"] as Newtonsoft.Json.Linq.JObject;
            if (jo != null)
                EndPoint = ModelContext.ParseJsonObject<IfcPlacement>(jo);
        }
        /// <summary>
        /// With BaseCurve #12, segments #3 and #4 and no EndPoint, RC2 gives ",#12,(#3,#4),$",
        /// while a later release with base string S gives "S,#12,$".
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        {
            // For IFC4X3_RC2 and earlier the inherited attributes are not written. For IFC4X3_RC2
            // alone the segment list is written inline after BaseCurve. Attribute order must match
            // parse.
            return (release <= ReleaseVersion.IFC4X3_RC2 ? "" : base.BuildStringSTEP(release)) + ",#" + mBaseCurve.StepId + (release == ReleaseVersion.IFC4X3_RC2 ? ",(#" + string.Join(",#", Segments.ConvertAll(x => x.StepId.ToString())) + ")" : "") + (mEndPoint == null ? ",$" : ",#" + mEndPoint.StepId);
        }
        internal override void parse(string str, ref int pos, ReleaseVersion release, int len, System.Collections.Concurrent.ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            // This mirrors BuildStringSTEP. Files of RC2 and earlier hold no inherited attributes; in
            // RC2 files the segments follow BaseCurve instead, so they are appended here.
            if (release > ReleaseVersion.IFC4X3_RC2)
                base.parse(str, ref pos, release, len, dictionary);
            // Each StripLink call reads one reference and moves pos forward, so the reads must
            // stay in the written order.
            BaseCurve = dictionary[STEP.ParserSTEP.StripLink(str, ref pos, len)] as IfcBoundedCurve;
            if (release == ReleaseVersion.IFC4X3_RC2)
                Segments.AddRange(STEP.ParserSTEP.StripListLink(str, ref pos, len).ConvertAll(x => dictionary[x] as IfcCurveSegment));
            EndPoint = dictionary[STEP.ParserSTEP.StripLink(str, ref pos, len)] as IfcPlacement;
        }
        internal override void WriteXml(System.Xml.XmlElement node, BaseClassIfc host, Dictionary<string, System.Xml.XmlElement> dictionary)
        {
            base.WriteXml(node, host, dictionary);
            node.AppendChild(BaseCurve.GetXML(node.OwnerDocument, "BaseCurve", this, dictionary));
            if (EndPoint != null)
                node.AppendChild(EndPoint.GetXML(node.OwnerDocument, "EndPoint", this, dictionary));
        }
        internal override void ReadXml(System.Xml.XmlElement a)
        {
            base.ReadXml(a);
            // Child names are compared without regard to case. Unknown children are ignored, and a
            // repeated name overwrites the earlier value.
            foreach (System.Xml.XmlNode x in a.ChildNodes)
            {
                string s = x.Name;
                if (string.Compare(s, "BaseCurve", true) == 0)
                    BaseCurve = ModelContext.ParseXml<IfcBoundedCurve>(x as System.Xml.XmlElement);
                else if (string.Compare(s, "EndPoint", true) == 0)
                    EndPoint = ModelContext.ParseXml<IfcPlacement>(x as System.Xml.XmlElement);
            }
        }
        /// <summary>
        /// Sums SegmentLength over the IfcAlignmentHorizontal that owns the base curve. It returns
        /// NaN when the base is not a composite curve or has no such owner.
        /// </summary>
        internal double GetHorizontalLength()
        {
            IfcCompositeCurve cc = BaseCurve as IfcCompositeCurve;
            if (cc == null)
                return double.NaN;
            IfcAlignmentHorizontal ah = cc.OwningProduct<IfcAlignmentHorizontal>();
            if (ah != null)
                return ah.HorizontalSegments.Sum(x => x.SegmentLength);
            return double.NaN;
        }
        internal override Curve ToRhinoCurve(double tol, double curveTol)
        {
            // NaN for both bounds makes the builder span the profile from its first start X to its
            // last end X.
            List<PolylineHolder> sections = GetSections(tol, double.NaN, double.NaN);
            if (sections == null || sections.Count == 0)
                return null;
            // Falls back to one degree when there is no model context.
            double angleTol = ModelContext != null ? ModelContext.ToleranceAngleRadians : Math.PI / 180;
            PolyCurve polyCurve = new PolyCurve();
            foreach (PolylineHolder section in sections)
            {
                // Both distance tolerances use tol, so the smoothed curve may deviate from the
                // section polyline by up to tol.
                Curve c = CurveUtilities.PolylineToSmoothCurve(section, tol, tol, angleTol);
                polyCurve.Append(c);
            }
            return polyCurve;
        }
        /// <summary>
        /// Single-use walker over two lists: horizontal curves measured by accumulated arc length,
        /// and profile curves placed by their own X. BuildSections positions the state, then
        /// NextSection is called repeatedly. Each call emits one section and leaves the fields
        /// where the next section starts, so a fresh instance is needed for every run.
        /// </summary>
        internal class SectionBuilder
        {
            IfcGradientCurve mGradient;
            List<Curve> mHorizontalCurves = new List<Curve>();
            List<Curve> mVerticalCurves = new List<Curve>();
            int mHorizontalIndex, mVerticalIndex;
            /// <summary>
            /// mPosition is the distance along where the next section begins. mHorizontalStart and
            /// mHorizontalEnd bound the current horizontal curve in that same distance.
            /// </summary>
            double mHorizontalStart, mVerticalStart, mPosition, mEnd;
            /// <summary>
            /// Start point of the next section, carried over from the last point of the previous
            /// one.
            /// </summary>
            Point3d mPoint = Point3d.Unset;
            Vector3d mHorizontalTangent = Vector3d.Unset, mVerticalTangent = Vector3d.Unset;
            Curve mHorizontalCurve = null, mVerticalCurve = null;
            double mHorizontalEnd;
            internal SectionBuilder(IfcGradientCurve p) { mGradient = p; }
            internal List<PolylineHolder> BuildSections(double tol, double lengthStart, double lengthEnd)
            {
                IfcCompositeCurve cc = mGradient.BaseCurve as IfcCompositeCurve;
                if (cc == null)
                    return null;
                // Segments are converted with the base curve's model tolerance, while tol sets the
                // curve-conversion tolerance.
                double modelTol = cc.ModelContext.Tolerance;
                List<Curve> curves = cc.Segments.ConvertAll(x => x.ToRhinoCurve(modelTol, tol));
                // Only a null last curve is dropped; a null elsewhere in the list is kept.
                if (curves.Last() == null)
                    curves.RemoveAt(curves.Count - 1);
                foreach (Curve c in curves)
                    mHorizontalCurves.Add(c);
                mVerticalCurves = mGradient.Segments.ConvertAll(x => x.ToRhinoCurve(modelTol, tol));
                if (mVerticalCurves.Last() == null)
                    mVerticalCurves.RemoveAt(mVerticalCurves.Count - 1);
                if (!double.IsNaN(lengthStart))
                    mPosition = lengthStart;
                else
                    mPosition = mVerticalCurves.First().PointAtStart.X;
                // Skips whole horizontal curves until the one holding mPosition. With lengths 100
                // and 50 and a position of 120, the loop moves to index 1 with mHorizontalStart
                // 100.
                double lenProfile = mHorizontalCurves[mHorizontalIndex].GetLength();
                while (mHorizontalStart + lenProfile + tol < mPosition)
                {
                    mHorizontalStart += lenProfile;
                    lenProfile = mHorizontalCurves[++mHorizontalIndex].GetLength();
                }
                mHorizontalCurve = mHorizontalCurves[mHorizontalIndex];
                mHorizontalEnd = mHorizontalStart + mHorizontalCurve.GetLength();
                mPoint = mHorizontalCurve.PointAtStart;
                mHorizontalTangent = mHorizontalCurve.TangentAtStart;
                // Within tol of the curve start, the start point and tangent are used unchanged,
                // which avoids a length lookup at almost zero.
                if (mPosition > mHorizontalStart + tol)
                {
                    mHorizontalCurve.LengthParameter(mPosition - mHorizontalStart, out double pp);
                    mPoint = mHorizontalCurve.PointAt(pp);
                    mHorizontalTangent = mHorizontalCurve.TangentAt(pp);
                }
                if (double.IsNaN(lengthEnd))
                    mEnd = mVerticalCurves.Last().PointAtEnd.X;
                else
                    mEnd = lengthEnd;
                // Finds the first profile curve whose end X is not before the position, stopping
                // at the last curve.
                while (mVerticalCurves[mVerticalIndex].PointAtEnd.X + tol < mPosition && mVerticalIndex + 1 < mVerticalCurves.Count)
                    mVerticalIndex++;
                mVerticalCurve = mVerticalCurves[mVerticalIndex];
                // The profile's Y is the elevation, so it becomes the point's Z.
                mPoint.Z = mVerticalCurve.PointAtStart.Y;
                mVerticalTangent = mVerticalCurve.TangentAtStart;
                if (mPosition > mVerticalCurve.PointAtStart.X + tol)
                {
                    mPoint.Z = GetElevation(mPosition, tol, out double pp);
                    mVerticalTangent = mVerticalCurve.TangentAt(pp);
                }
                List<PolylineHolder> lines = new List<PolylineHolder>();
                // Sections are collected until NextSection signals the end with null.
                PolylineHolder bl = NextSection(tol);
                while (bl != null)
                {
                    lines.Add(bl);
                    bl = NextSection(tol);
                }
                return lines;
            }
            /// <summary>
            /// Evaluates only the current profile curve. Positions within tol of either end snap to
            /// that end's Y and domain bound. Otherwise the curve is cut with the plane X = pos
            /// (spanned by Y and Z), and the first hit supplies the parameter and Y. With a curve
            /// spanning X 100..200, pos 199.995 and tol 0.01, max is 200.005, so the end Y is
            /// returned. When no hit is found, both outputs are NaN.
            /// </summary>
            private double GetElevation(double pos, double tol, out double parameter)
            {
                double max = pos + tol;
                if (max > mVerticalCurve.PointAtEnd.X)
                {
                    parameter = mVerticalCurve.Domain.Max;
                    return mVerticalCurve.PointAtEnd.Y;
                }
                double minProfile = pos - tol;
                if (minProfile < mVerticalCurve.PointAtStart.X)
                {
                    parameter = mVerticalCurve.Domain.Min;
                    return mVerticalCurve.PointAtStart.Y;
                }
                Plane p = new Plane(new Point3d(pos, 0, 0), Vector3d.YAxis, Vector3d.ZAxis);
                CurveIntersections cIntersects = Intersection.CurvePlane(mVerticalCurve, p, tol);
                if (cIntersects != null && cIntersects.Count > 0)
                {
                    parameter = cIntersects[0].ParameterA;
                    return cIntersects[0].PointA.Y;
                }
                parameter = double.NaN;
                return double.NaN;
            }
            /// <summary>
            /// Emits the next piece up to whichever ends first, the current horizontal curve or the
            /// current profile curve, so that no section crosses a break in either. It returns null
            /// at mEnd or when either list runs out.
            /// </summary>
            private PolylineHolder NextSection(double tol)
            {
                if (mPosition + tol > mEnd)
                    return null;
                // mPosition has reached the horizontal curve's end, so the walk moves to the next
                // curve, whose start continues from the previous end.
                if (mPosition + tol > mHorizontalEnd)
                {
                    if (++mHorizontalIndex == mHorizontalCurves.Count)
                        return null;
                    mHorizontalCurve = mHorizontalCurves[mHorizontalIndex];
                    mHorizontalStart = mHorizontalEnd;
                    mHorizontalEnd = mHorizontalStart + mHorizontalCurve.GetLength();
                    if (mHorizontalStart > mEnd - tol)
                        return null;
                }
                // Likewise for the profile. Here the start comes from the curve's own X rather
                // than from accumulated length.
                if (mPosition > mVerticalCurve.PointAtEnd.X - tol)
                {
                    if (++mVerticalIndex == mVerticalCurves.Count)
                        return null;
                    mVerticalCurve = mVerticalCurves[mVerticalIndex];
                    mVerticalStart = mVerticalCurve.PointAtStart.X;
                    if (mVerticalStart > mEnd - tol)
                        return null;
                }
                Point3d pnt = mHorizontalCurve.PointAtEnd;
                Vector3d sectionTangent = mHorizontalTangent, profileTangent = mVerticalTangent;
                // A straight profile has one slope, so its start tangent stands for the whole
                // piece.
                if (mVerticalCurve is LineCurve)
                    profileTangent = mVerticalCurve.TangentAtStart;
                Vector3d profileTangentEnd = mHorizontalCurve.TangentAtEnd;
                Vector3d tangentAlignmentOrginal = Vector3d.XAxis;
                double lenP = mHorizontalEnd;
                double aStart = double.NaN, aEnd = double.NaN, pStart = double.NaN, pEnd = double.NaN;
                Curve curveP = mHorizontalCurve, curveA = mVerticalCurve;
                // aStart is set only when the section begins inside the horizontal curve; NaN
                // means the curve's domain start.
                if (mHorizontalStart < mPosition - tol)
                    curveP.LengthParameter(mPosition - mHorizontalStart, out aStart);
                if (mVerticalStart < mPosition - tol)
                {
                    GetElevation(mPosition, tol, out pStart);
                    profileTangent = mVerticalCurve.TangentAt(pStart);
                }
                // The horizontal curve ends first. The end point is the next horizontal curve's
                // start when one exists, and its elevation is read from the profile at
                // mHorizontalEnd. lenP keeps the value mHorizontalEnd.
                if (mHorizontalEnd < mVerticalCurve.PointAtEnd.X)
                {
                    if (mHorizontalIndex + 1 < mHorizontalCurves.Count)
                    {
                        pnt = mHorizontalCurves[mHorizontalIndex + 1].PointAtStart;
                        profileTangentEnd = mHorizontalCurves[mHorizontalIndex + 1].TangentAtStart;
                    }
                    pnt.Z = GetElevation(mHorizontalEnd, tol, out pEnd);
                    tangentAlignmentOrginal = mVerticalCurve.TangentAt(pEnd);
                }
                else
                {
                    // The profile ends first or at the same place. Example: a horizontal curve
                    // starting at 100 with length 50 and a profile ending at 130 give lenSeg 30.
                    // The difference of 20 exceeds 5*tol, so the curve is trimmed at length 30. A
                    // difference under 5*tol snaps to the curve's end instead of making a sliver.
                    double lenProfile = curveP.GetLength();
                    lenP = mVerticalCurve.PointAtEnd.X;
                    double lenSeg = lenP - mHorizontalStart;
                    if (Math.Abs(lenProfile - lenSeg) < 5 * tol)
                    {
                        aEnd = double.NaN;
                        pnt = mHorizontalCurve.PointAtEnd;
                        profileTangentEnd = mHorizontalCurve.TangentAtEnd;
                    }
                    else
                    {
                        curveP.LengthParameter(lenP - mHorizontalStart, out aEnd);
                        pnt = mHorizontalCurve.PointAt(aEnd);
                        profileTangentEnd = mHorizontalCurve.TangentAt(aEnd);
                    }
                    pnt.Z = mVerticalCurve.PointAtEnd.Y;
                    tangentAlignmentOrginal = mVerticalCurve.TangentAtEnd;
                }
                // Trims only when one bound was found; a NaN bound falls back to the domain end.
                if (!double.IsNaN(aStart) || !double.IsNaN(aEnd))
                    curveP = curveP.Trim(double.IsNaN(aStart) ? curveP.Domain.Min : aStart, double.IsNaN(aEnd) ? curveP.Domain.Max : aEnd);
                if (!double.IsNaN(pStart) || !double.IsNaN(pEnd))
                {
                    double pS = double.IsNaN(pStart) ? curveA.Domain.Min : pStart;
                    double pE = double.IsNaN(pEnd) ? curveA.Domain.Max : pEnd;
                    curveA = curveA.Trim(pS, pE);
                }
                // Both pieces are sampled with a 2 degree angle tolerance.
                Polyline polyP = CurveUtilities.CurveToPolyline(curveP, tol, tol, 2d / 180 * Math.PI);
                Polyline polyA = CurveUtilities.CurveToPolyline(curveA, tol, tol, 2d / 180 * Math.PI);
                // xSep is one tenth of the horizontal polyline's length. Profile vertices closer
                // than this to a horizontal vertex are dropped, so the two samplings do not crowd
                // each other.
                double xSep = polyP.Length / 10;
                List<Point3d> pnts = new List<Point3d>();
                // The section starts at the carried point, so consecutive sections share their
                // joint.
                pnts.Add(mPoint);
                int x = 1;
                Point3d pntA = polyA[x];
                // Interior horizontal vertices only; mPoint and pnt supply the two ends. For each
                // vertex, its distance along (xP) is found. Profile vertices more than xSep before
                // xP are first placed on the horizontal curve with their elevation. Those within
                // xSep are skipped, and then the vertex itself gets its elevation from
                // GetElevation.
                for (int i = 1; i < polyP.Count - 1; i++)
                {
                    mHorizontalCurve.ClosestPoint(polyP[i], out double paramP);
                    double xP = mHorizontalStart + mHorizontalCurve.GetLength((new Interval(mHorizontalCurve.Domain.Min, paramP)));
                    while (pntA.X + xSep < xP)
                    {
                        // PointAtLength works on the untrimmed horizontal curve, so the profile X
                        // is shifted by mHorizontalStart.
                        Point3d pn = mHorizontalCurve.PointAtLength(pntA.X - mHorizontalStart);
                        pn.Z = pntA.Y;
                        pnts.Add(pn);
                        pntA = polyA[++x];
                    }
                    while (pntA.X < xP + xSep)
                    {
                        if (++x >= polyA.Count)
                            break;
                        pntA = polyA[x];
                    }
                    Point3d pOff = polyP[i];
                    pOff.Z = GetElevation(xP, tol, out paramP);
                    pnts.Add(pOff);
                }

                // Adds the profile vertices left after the last horizontal vertex, again keeping
                // them xSep clear of the section end.
                while (pntA.X + xSep < lenP)
                {
                    Point3d pn = mHorizontalCurve.PointAtLength(pntA.X - mHorizontalStart);
                    pn.Z = pntA.Y;
                    pnts.Add(pn);
                    if (++x >= polyA.Count)
                        break;
                    pntA = polyA[x];
                }

                pnts.Add(pnt);

                // Tilts each planar tangent about its horizontal normal by the profile slope angle
                // measured in the XY plane. That slope is the start slope for the section's start
                // and the end slope for its end.
                double rot = Vector3d.VectorAngle(Vector3d.XAxis, profileTangent, Plane.WorldXY);
                // Vector3d is a value type, so this keeps the unrotated planar tangent for the
                // next section before profileTangentEnd is rotated below.
                mHorizontalTangent = profileTangentEnd;
                Vector3d axis = Vector3d.CrossProduct(sectionTangent, Vector3d.ZAxis);
                sectionTangent.Rotate(rot, axis);
                rot = Vector3d.VectorAngle(Vector3d.XAxis, tangentAlignmentOrginal, Plane.WorldXY);
                axis = Vector3d.CrossProduct(profileTangentEnd, Vector3d.ZAxis);
                profileTangentEnd.Rotate(rot, axis);

                mPoint = pnts.Last();
                mVerticalTangent = tangentAlignmentOrginal;
                // The next section starts where this one ended.
                mPosition = lenP;

                return new PolylineHolder(new Polyline(pnts), sectionTangent, profileTangentEnd);
            }
        }
        /// <summary>
        /// Takes the plan position and frame from the base curve at distance x and the elevation
        /// from the profile segment holding x. It picks the last segment whose placement X is at or
        /// before x minus tol, or else the first. Converted curves are cached in dictCurves by
        /// StepId, so repeated calls share them.
        /// </summary>
        internal override Plane GetPlaneAtDistance(double x, out Point3d pnt, out Vector3d tangent, double tol, Dictionary<int, Curve> dictCurves)
        {
            pnt = Point3d.Unset;
            tangent = Vector3d.Unset;
            IfcCurve ver = BaseCurve;
            if (ver == null)
                return Plane.Unset;
            Plane p = ver.GetPlaneAtDistance(x, out pnt, out tangent, tol, dictCurves);
            if (!p.IsValid)
                return Plane.Unset;
            IfcCurveSegment seg = Segments.First() as IfcCurveSegment;
            foreach (IfcCurveSegment s in Segments.Skip(1))
            {
                if (s.Placement.Plane().Origin.X + tol > x)
                    break;
                seg = s;
            }
            Curve cSeg = null;
            if (!dictCurves.TryGetValue(seg.StepId, out cSeg))
            {
                cSeg = seg.ToRhinoCurve(ModelContext.Tolerance, tol);
                dictCurves[seg.StepId] = cSeg;
            }
            // The same null curve is cached, so later calls for this segment also return
            // Plane.Unset.
            if (cSeg == null || !cSeg.IsValid)
                return Plane.Unset;
            double y = cSeg.PointAtStart.Y;
            tangent = cSeg.TangentAtStart;
            if (x > cSeg.PointAtStart.X + tol)
            {
                // Within tol of either end, the end values are used directly. Between the ends,
                // exactly one intersection with the plane X = x is required, and zero or several
                // give Plane.Unset.
                if (Math.Abs(x - cSeg.PointAtEnd.X) < tol)
                {
                    y = cSeg.PointAtEnd.Y;
                    tangent = cSeg.TangentAtEnd;
                }
                else
                {
                    CurveIntersections cIntersects = Intersection.CurvePlane(cSeg, new Plane(new Point3d(x, 0, 0), Vector3d.YAxis, Vector3d.ZAxis), tol);
                    if (cIntersects?.Count == 1)
                    {
                        IntersectionEvent e = cIntersects.First();
                        y = e.PointA.Y;
                        tangent = cSeg.TangentAt(e.ParameterA);
                    }
                    else
                        return Plane.Unset;
                }
            }
            // Keeps the base curve's plan coordinates and replaces only the height with the
            // profile elevation.
            pnt = new Point3d(p.Origin.X, p.Origin.Y, y);
            double rot = BasicOpenNurbs.calcAngleBetweenXYVectors(tangent, Vector3d.XAxis);
            Plane plane = new Plane(pnt, p.XAxis, p.YAxis);
            // Pitches the base frame about its Y axis by the profile slope, while the returned
            // tangent stays the unpitched base X axis.
            plane.Rotate(rot, p.YAxis);
            tangent = p.XAxis;
            return plane;
        }
        internal List<PolylineHolder> GetSections(double tol, double lengthStart, double lengthEnd)
        {
            // Creates a new builder on each call because the builder's state is single-use.
            return new SectionBuilder(this).BuildSections(tol, lengthStart, lengthEnd);
        }
        public override Rhino.Geometry.BoundingBox GetBoundingBox(bool accurate, double tol)
        {
            // The XY extent comes from the base curve's quick box. Z spans the segments' placement
            // Y values, which are their start elevations. Segments starting at elevations 10, 12
            // and 8 give a Z range of 8 to 12.
            if (accurate)
            {
                BoundingBox bb = BaseCurve.GetBoundingBox(false, tol);
                double minelev = double.MaxValue, maxelev = double.MinValue;
                foreach (IfcCurveSegment x in Segments)
                {
                    double p = x.Placement.mLocation.Y;
                    minelev = Math.Min(p, minelev);
                    maxelev = Math.Max(p, maxelev);
                }
                return new BoundingBox(new Point3d(bb.Min.X, bb.Min.Y, minelev), new Point3d(bb.Max.X, bb.Max.Y, maxelev));
            }
            return base.GetBoundingBox(accurate, tol);
        }
        /// <summary>
        /// Distances are measured along the horizontal base curve. The 3D gradient curve is cut by
        /// planes normal to the base tangent at those distances. The result is null when either
        /// distance is off the base curve, the gradient cannot be built, or an intersection result
        /// is null.
        /// </summary>
        internal Curve TrimByLength(IfcNonNegativeLengthMeasure startDistAlong, IfcNonNegativeLengthMeasure endDistAlong, double tol)
        {
            Curve baseCurve = BaseCurve.ToRhinoCurve(tol, tol);
            if (baseCurve != null)
            {
                if (!baseCurve.LengthParameter(startDistAlong.Measure, out double sParameter) || !baseCurve.LengthParameter(endDistAlong.Measure, out double eParameter))
                    return null;
                Curve gradient = ToRhinoCurve(tol, tol);
                if (gradient == null)
                    return null;
                Vector3d vStart = baseCurve.TangentAt(sParameter), vEnd = baseCurve.TangentAt(eParameter);
                Plane pStart = new Plane(baseCurve.PointAt(sParameter), vStart), pEnd = new Plane(baseCurve.PointAt(eParameter), vEnd);
                CurveIntersections iStart = Intersection.CurvePlane(gradient, pStart, tol), iEnd = Intersection.CurvePlane(gradient, pEnd, tol);
                if (iStart == null || iEnd == null)
                    return null;
                // With several hits, the one nearest to the base point is taken, measuring
                // distance in 3D including elevation.
                double pStart1 = iStart.Count == 1 ? iStart[0].ParameterA : iStart.OrderBy(x => gradient.PointAt(x.ParameterA).DistanceTo(pStart.Origin)).First().ParameterA;
                double pEnd1 = iEnd.Count == 1 ? iEnd[0].ParameterA : iEnd.OrderBy(x => gradient.PointAt(x.ParameterA).DistanceTo(pEnd.Origin)).First().ParameterA;
                return gradient.Trim(pStart1, pEnd1);
            }
            return null;
        }
    }
}
