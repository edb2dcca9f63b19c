/*
 * Cross-section geometry for structural members. A section comes from a closed polyline, from
 * points encoded in its name string, or from rectangles parsed from a "TFX(" denomination.
 * StructGeomProperties.Parse reads one character of the denomination to pick the subclass.
 * Subclasses turn their shape into IFC profile definitions and add the STEP id of every entity
 * they create to the caller's lins list. The same file holds StructProp, the abstract base that
 * carries a material index, layer indices, a material string and a description.
 */
using Karamba.Materials;
using Karamba.Models;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Rhino.Render;
using ZenviNia.Ifc;
using static ZenviNia.Ifc.DatabaseIfc;
using Newtonsoft.Json.Serialization;

namespace ZenviNia.Structure.Props
{
    /// <summary>
    /// Holds the section outline as a polyline in mPerimeter. The section geometry in mGeom is
    /// built lazily from either that polyline or the name.
    /// </summary>
    public class StructGeoPerim : StructGeomProperties
    {
        private Polyline mPerimeter;
        public Polyline Perimeter { get { return mPerimeter; } set { mPerimeter = value; } }
        /// <summary>
        /// Copies the point list into a new Polyline, so later edits to one object's outline leave
        /// the other's unchanged.
        /// </summary>
        internal StructGeoPerim(StructGeoPerim a) : base(a) { mPerimeter = a.mPerimeter == null ? null : new Polyline(a.mPerimeter); }
        internal StructGeoPerim(Polyline a, double scale) { mPerimeter = new Polyline(a); }
        /// <summary>
        /// Only the first polyline is used, and it is closed by appending its first point. An empty
        /// list leaves mPerimeter null.
        /// </summary>
        internal StructGeoPerim(List<Polyline> polys, double scale, double factor)
        {
            if (polys.Count > 0)
            {
                mPerimeter = new Polyline(polys[0]);
                if (!mPerimeter.IsClosed)
                    mPerimeter.Add(mPerimeter[0]);
            }
        }
        /// <summary>
        /// The outline stays null here. genGeomXSectWorker fills it later by parsing mName.
        /// </summary>
        internal StructGeoPerim(string denom, double scaleFactor) : base(denom, scaleFactor) { }
        /// <summary>
        /// Returns early once mGeom exists, so the geometry is computed at most once. A name
        /// containing an 'X' separator takes precedence over any stored polyline.
        /// </summary>
        protected override void genGeomXSectWorker(bool forceSecCentroid, double tol)
        {
            if (mGeom != null)
                return;
            if (!string.IsNullOrEmpty(mName) && mName.Split('X').Length > 1)
                genPerimeterFromName(tol);
            else
            {
                List<Curve> curves = new List<Curve>();
                curves.Add(new PolylineCurve(mPerimeter));
                mGeom = calcXSectFromCurve(curves, null, forceSecCentroid, tol);
            }
        }
        /// <summary>
        /// Builds one vertex per polyline point and stores index pairs that form edges j to j+1,
        /// plus a final edge from last back to 0. A closed square stored as 5 points gives edges
        /// 0-1, 1-2, 2-3, 3-4 and 4-0. The tendon meshes are copies of the two section meshes.
        /// </summary>
        internal override bool ComputeFilletMeshes(double tol, ref Mesh msh, ref Mesh mshCentroid, ref Mesh mshTendons, ref Mesh mshCentroidTendons)
        {
            if (mPerimeter == null) return false;
            List<int> perim = new List<int>();
            List<int> triangles = new List<int>();
            List<Point3d> verts = new List<Point3d>();
            int last = mPerimeter.Count - 1;
            for (int j = 0; j < last; j++)
            {
                verts.Add(mPerimeter[j]); triangles.Add(j); triangles.Add(j + 1);
            }
            verts.Add(mPerimeter[last]); triangles.Add(last); triangles.Add(0);
            msh = GeomXsect.BuildStructMesh(new StructBaseProperties.StructSectMesh(verts, perim, triangles), 1);
            mshCentroid = GeomXsect.BuildStructMesh(new StructBaseProperties.StructSectMesh(verts, new List<int>(), triangles), 1);
            mshCentroidTendons = mshCentroid.DuplicateMesh();
            mshTendons = msh.DuplicateMesh();
            return true;
        }
        /// <summary>
        /// Segments after the first 'S' are each split on 'X'. The second field, negated, becomes Y
        /// and the third becomes Z, with X fixed at 0. For example, "PX1.5X2" gives (0, -1.5, 2).
        /// Parsing uses the invariant culture, so the decimal separator must be '.'.
        /// </summary>
        private void genPerimeterFromName(double tol)
        {
            string[] pts = mName.Split('S');
            double factor = 1;
            List<Point3d> verts = new List<Point3d>();
            for (int i = 1; i < pts.Length; i++)
            {
                string[] vec = pts[i].Split('X');
                verts.Add(new Point3d(0, -double.Parse(vec[1], System.Globalization.CultureInfo.InvariantCulture) * factor, double.Parse(vec[2], System.Globalization.CultureInfo.InvariantCulture) * factor));
            }
            List<Curve> curves = new List<Curve>();
            mPerimeter = new Polyline(verts);
            curves.Add(new PolylineCurve(mPerimeter));
            mGeom = calcXSectFromCurve(curves, null, false, tol);
        }
        internal override IfcProfileDef CreateProfileDef(DatabaseIfc db, string name, double lfactor, List<int> lins)
        {
            string[] verts = mName.Split('S');
            // Part 0 is a prefix, part 1 is skipped, and vertices start at part 2. At least two
            // vertex parts are required.
            if (verts.Length < 4)
                return null;
            try
            {
                List<Polyline> lines = new List<Polyline>();
                Polyline line = new Polyline();
                char[] splitter = { ',' };
                string str = verts[2];
                // Each vertex part loses its first two characters and its last one, then splits on
                // commas. "P(1.5,2)" becomes "1.5" and "2", giving x = 1.5 and y = 2.
                string[] arr = str.Substring(2, str.Length - 3).Split(splitter);
                double x = 0, y = 0;
                if (!double.TryParse(arr[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x) || !double.TryParse(arr[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y))
                    return null;
                line.Add(x, y, 0);
                for (int i = 3; i < verts.Length; i++)
                {
                    str = verts[i];
                    // A part starting with 'M' closes the current loop and begins a new one. That
                    // part's own point is the new loop's first vertex.
                    if (str[0] == 'M')
                    {
                        lines.Add(line);
                        line = new Polyline();
                    }
                    arr = str.Substring(2, str.Length - 3).Split(splitter);
                    if (!double.TryParse(arr[0].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x) || !double.TryParse(arr[1].Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y))
                        return null;
                    line.Add(x, y, 0);
                }
                lines.Add(line);
                // The shift is taken from the centre of the first loop's bounding box and applied
                // to every loop. The outer loop is therefore centred at the origin, and voids keep
                // their position relative to it.
                line = lines[0];
                BoundingBox box = line.BoundingBox;
                Transform tr = Rhino.Geometry.Transform.Translation(-box.Center.X, -box.Center.Y, 0);
                List<IfcPolyline> icurves = new List<IfcPolyline>();
                foreach (Polyline pl in lines)
                {
                    pl.Transform(tr);
                    // Each loop is closed explicitly by repeating its first point before
                    // conversion to IfcPolyline.
                    pl.Add(pl[0]);
                    icurves.Add(new IfcPolyline(db, pl));
                }
                IfcProfileDef pd = null;
                // The polyline ids go into lins before the profile's id, so referenced entities
                // are listed ahead of the profile.
                lins.AddRange(icurves.Select(c => c.StepId));
                // A single loop gives a plain closed profile. With more loops, the first is the
                // outer boundary and the rest become voids.
                if (icurves.Count == 1)
                    pd = new IfcArbitraryClosedProfileDef(name, icurves[0]);
                else
                {
                    pd = new IfcArbitraryProfileDefWithVoids(name, icurves[0], icurves.Skip(1));
                }
                lins.Add(pd.StepId);
                return pd;
            }
            catch (Exception) { }
            return null;
        }
    }
}
/// <summary>
/// Carries no geometry fields of its own. The shape lives entirely in the encoded mName string.
/// </summary>
internal class StructGeoPolyline : ZenviNia.Structure.Props.StructGeomProperties
{
    internal StructGeoPolyline() { }
    internal StructGeoPolyline(StructGeoPolyline a) : base(a) { }
    internal StructGeoPolyline(string denom, double scaleFactor) : base(denom, scaleFactor) { }
    /// <summary>
    /// Produces "LX&lt;scale&gt;XS&lt;y&gt;X&lt;z&gt;", then "S&lt;y&gt;X&lt;z&gt;" for each later
    /// point, then a closing "X". A point within 0.0005 of the immediately preceding input point is
    /// dropped. With a dot number format and scale 0.01, the points (0,0,0), (0,1,0), (0,1,0.0001)
    /// and (0,1,2) give "LX0.01XS0X0S1X0S1X2X".
    /// </summary>
    internal StructGeoPolyline(Polyline poly, double scale)
    {
        mName = "LX";
        mName += scale.ToString(ZenviNia.valleBex.CurrentNumberFormat) + "XS" + poly[0].Y.ToString(ZenviNia.valleBex.CurrentNumberFormat) + "X" + poly[0].Z.ToString(ZenviNia.valleBex.CurrentNumberFormat);
        for (int j = 1; j < poly.Count; j++)
        {
            if (poly[j].DistanceTo(poly[j - 1]) > 0.0005)
                mName += "S" + poly[j].Y.ToString(ZenviNia.valleBex.CurrentNumberFormat) + "X" + poly[j].Z.ToString(ZenviNia.valleBex.CurrentNumberFormat);
        }
        mName += "X";
    }
    /// <summary>
    /// The starting scale is scales[0], or 0.01 when the list is null or empty. Before each
    /// polyline, a scale differing from the current one by more than 0.0001 inserts
    /// "S&lt;scale&gt;X" and becomes the current scale. Each polyline's point run ends with "X".
    /// </summary>
    internal StructGeoPolyline(List<Polyline> polys, List<double> scales)
    {
        double scale = scales != null && scales.Count >= 1 ? scales[0] : 0.01;
        mName = "LX" + scale.ToString(ZenviNia.valleBex.CurrentNumberFormat) + "X";

        for (int i = 0; i < polys.Count; i++)
        {
            if (scales != null && scales.Count > i)
            {
                double newscale = scales[i];
                if (Math.Abs(newscale - scale) > 0.0001)
                {
                    mName += "S" + newscale.ToString(ZenviNia.valleBex.CurrentNumberFormat) + "X";
                    scale = newscale;
                }
            }
            Polyline poly = polys[i];
            mName = mName + "S" + poly[0].Y.ToString(ZenviNia.valleBex.CurrentNumberFormat) + "X" + poly[0].Z.ToString(ZenviNia.valleBex.CurrentNumberFormat);
            for (int j = 1; j < poly.Count; j++)
            {
                if (poly[j].DistanceTo(poly[j - 1]) > 0.0005)
                    mName = mName + "S" + poly[j].Y.ToString(ZenviNia.valleBex.CurrentNumberFormat) + "X" + poly[j].Z.ToString(ZenviNia.valleBex.CurrentNumberFormat);
            }
            mName += "X";
        }
    }
    /// <summary>
    /// A plain holder of two 2D endpoints and a width.
    /// </summary>
    internal class Segment
    {
        internal Point2d Start;
        internal Point2d End;
        internal double Width;
        internal Segment(Point2d one, Point2d two, double value)
        {
            Start = one;
            End = two;
            Width = value;
        }
    }
}

/// <summary>
/// Models the section as a list of rectangles. Each rectangle is defined by a centre line from
/// Start to End plus a Width.
/// </summary>
internal class StructGeoComposite : ZenviNia.Structure.Props.StructGeomProperties
{
    internal List<CompositeRectangle> Rectangles = new List<CompositeRectangle>();
    internal StructGeoComposite() { }
    internal StructGeoComposite(StructGeoComposite a) : base(a) { }
    internal StructGeoComposite(string denom, double scaleFactor) : base(denom, scaleFactor)
    {
        // Only denominations starting with "TFX(" and at least 6 characters long are parsed.
        // Anything else leaves Rectangles empty.
        if (denom.Length >= 6 && denom.StartsWith("TFX("))
        {
            double unitsFactor = 1;
            // A '(' at index 5 opens a unit name that runs to the first ')'. Values are then
            // divided by that unit's length factor.
            if (denom[5] == '(')
            {
                int index = denom.IndexOf(')');
                ZenviNia.Units.Length units = ZenviNia.Units.ParseLengthUnit(denom.Substring(6, index - 6), 1);
                unitsFactor = 1 / ZenviNia.Units.getLengthUnitFactor(units);
            }
            foreach (string val in denom.Split('X').Skip(1))
            {
                // Each piece loses "L[" and its outer characters, then splits on commas into x1,
                // y1, x2, y2 and width. All five are multiplied by unitsFactor.
                string temp = val.Replace("L[", "");
                string[] sp = temp.Substring(1, temp.Length - 2).Split(',');
                double p1x = parse(sp[0]);
                double p1y = parse(sp[1]);
                double p2x = parse(sp[2]);
                double p2y = parse(sp[3]);
                double value = parse(sp[4]);
                Rectangles.Add(new CompositeRectangle(new Point2d(p1x * unitsFactor, p1y * unitsFactor), new Point2d(p2x * unitsFactor, p2y * unitsFactor), value * unitsFactor));
            }
        }
    }
    /// <summary>
    /// Picks the comma-decimal format when the text contains a comma, otherwise the dot format.
    /// Unparsable text yields 0 instead of throwing.
    /// </summary>
    private double parse(string str)
    {
        double val = 0;
        bool comma = str.Contains(',');
        if (comma)
        {
            if (double.TryParse(str, System.Globalization.NumberStyles.Any, ZenviNia.valleBex.niCOMMA, out val))
                return val;
            return 0;
        }
        else
        {
            if (double.TryParse(str, System.Globalization.NumberStyles.Any, ZenviNia.valleBex.niDOT, out val))
                return val;
            return 0;
        }
    }
    /// <summary>
    /// Rectangles that produce no profile are skipped. If none remain, the base class builds the
    /// profile instead.
    /// </summary>
    internal override ZenviNia.Ifc.IfcProfileDef CreateProfileDef(ZenviNia.Ifc.DatabaseIfc db, string name, double lfactor, List<int> lins)
    {
        List<IfcProfileDef> profs = new List<IfcProfileDef>();
        foreach (CompositeRectangle r in Rectangles)
        {
            IfcProfileDef pf = r.ToRectangleProfile(db, lfactor, lins);
            if (pf != null)
                profs.Add(pf);
        }
        if (profs.Count > 0)
        {
            IfcCompositeProfileDef pd = new IfcCompositeProfileDef(name, profs);
            lins.Add(pd.StepId);
            ApplyStructuralProperties(pd, lfactor, lins);
            return pd;
        }
        return base.CreateProfileDef(db, name, lfactor, lins);
    }
    internal class CompositeRectangle
    {
        internal Point2d Start;
        internal Point2d End;
        internal double Width;
        internal CompositeRectangle(Point2d one, Point2d two, double value)
        {
            Start = one;
            End = two;
            Width = value;
        }
        /// <summary>
        /// The width becomes the rectangle's XDim and the segment length its YDim. Both are placed
        /// at the segment midpoint. RefDirection is tangent × Z, so X runs across the segment. For
        /// Start (0,0), End (0,4) and Width 1, this gives XDim 1, YDim 4, position (0,2) and
        /// direction (1,0).
        /// </summary>
        internal IfcProfileDef ToRectangleProfile(DatabaseIfc db, double lfactor, List<int> lins)
        {
            double x1 = Start.X;
            double y1 = Start.Y;
            double z1 = 0;
            double x2 = End.X;
            double y2 = End.Y;
            double z2 = 0;
            Line ln = new Line(x1, y1, z1, x2, y2, z2);
            IfcRectangleProfileDef rd = new IfcRectangleProfileDef(db, "", Width * lfactor, ln.Length * lfactor);
            Point3d pt1 = (ln.From + ln.To) / 2;
            lins.Add(rd.StepId);
            IfcCartesianPoint pt = new IfcCartesianPoint(db, pt1.X * lfactor, pt1.Y * lfactor);
            lins.Add(pt.StepId);
            IfcAxis2Placement2D plac = new IfcAxis2Placement2D(pt);
            lins.Add(plac.StepId);
            Vector3d dir = Vector3d.CrossProduct(ln.UnitTangent, Vector3d.ZAxis);
            IfcDirection id2 = new IfcDirection(db, dir.X, dir.Y);
            plac.RefDirection = id2;
            lins.Add(id2.StepId);
            rd.Position = plac;
            return rd;
        }
    }
}
namespace ZenviNia.Structure.Props
{
    public abstract class StructGeomProperties : StructBaseProperties
    {
        public double mScaleFactor = 1;
        protected StructGeomProperties() { }
        protected StructGeomProperties(StructGeomProperties p) : base(p) { mScaleFactor = p.mScaleFactor; }
        protected StructGeomProperties(string denom, double ScaleFactor) { mName = denom; mScaleFactor = ScaleFactor; }
        /// <summary>
        /// Dispatches on the fifth character: 'L' gives a polyline section, 'F' a composite, and
        /// anything else a perimeter section. A denomination shorter than 5 characters throws
        /// IndexOutOfRangeException.
        /// </summary>
        internal static StructGeomProperties Parse(string denom, double scaleFactor)
        {
            switch (denom[4])
            {
                case 'L':
                    return new StructGeoPolyline(denom, scaleFactor);
                case 'F':
                    return new StructGeoComposite(denom, scaleFactor);
            }
            return new StructGeoPerim(denom, scaleFactor);
        }
        public override StructBaseProperties scale(double scale)
        {
            return null;
        }
    }

    /// <summary>
    /// Pairs the section properties at a member's start with those at its end.
    /// </summary>
    public class StructNonPrismaticProperties : StructBaseProperties
    {
        internal StructBaseProperties StartProperties, EndProperties;
        internal StructNonPrismaticProperties(StructBaseProperties a, StructBaseProperties b) { StartProperties = a; EndProperties = b; }
    }
    /// <summary>
    /// Base for structural properties. The layer indices use -1 as their unset value.
    /// </summary>
    public abstract class StructProp : StructObj
    {
        public int mMatIndex;
        protected int mIndCLLayer = -1, mInd3DLayer = -1;
        protected string mStrMaterial = "";

        public string Description { get { return mDescription; } set { mDescription = value; } }
        private string mDescription = "";

        protected string getMaterial() { return mStrMaterial; }
        /// <summary>
        /// Copies only identifier, name, Guid and material index. Description, material string and
        /// layer indices keep their defaults.
        /// </summary>
        protected StructProp(StructProp p) { Identifier = p.ID; ObjectName = p.Name; Guid = p.Guid; mMatIndex = p.mMatIndex; }
        protected StructProp() { }
        protected StructProp(int id) : base(id, "") { }
        protected StructProp(int id, string name) : base(id, name) { }
        /// <summary>
        /// An empty material string leaves mStrMaterial at its default of "".
        /// </summary>
        protected StructProp(int ID, string name, string material) : base(ID, name) { if (material != "") mStrMaterial = material; }
        /// <summary>
        /// Left-pads the identifier so positive ids line up in a column. Spaces added equal
        /// prefixLength minus floor(log10(id)). With prefixLength 3, id 7 gets three spaces and id
        /// 123 gets one.
        /// </summary>
        protected virtual string genName(int prefixLength)
        {
            string res = "";
            for (int i =0; i < prefixLength - Math.Floor(Math.Log10(Identifier)); i++)
                res += " ";
            return res + Identifier.ToString() + ": " + ObjectName;
        }
        internal IfcMaterial CreateMaterial(DatabaseIfc db, StructureAnalysisModel model, StructureModel.ModelDictionaries dictionaries)
        {
            return null;
        }
    }
}
