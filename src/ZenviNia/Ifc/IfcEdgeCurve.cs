/*
 * Represents an IFC edge that runs between two vertices and takes its shape from an underlying
 * curve, with a flag saying whether the edge follows or opposes that curve's direction. Edges are
 * built by duplication, STEP parsing, XML reading, or conversion from a Rhino curve, which is
 * classified as a line, a circular arc or a general bounded curve. Most geometry queries first
 * call TryGetArc to turn circular geometry into an arc between the vertex locations. If that fails
 * they handle lines and ellipses directly, and otherwise fall back to the geometry's generic Rhino
 * curve. Assigning EdgeGeometry through the property also sets the curve's mOfEdge back-reference
 * to this edge.
 */
using System;
using System.Collections.Generic;
using ZenviNia.STEP;
using Rhino.Geometry;
using System.Collections.Concurrent;
using System.Linq;
using ZenviNia.Geometry;

#pragma warning disable IDE1006, 1591

namespace ZenviNia.Ifc
{
    [Serializable]
    public class IfcEdgeCurve : IfcEdge, IfcCurveOrEdgeCurve
    {
        //INSTANCE ATTRIBUTES
        internal IfcCurve mEdgeGeometry = null;
        internal bool mSameSense;
        /// <summary>
        /// The setter dereferences the incoming curve to set its back-reference, so it needs a
        /// non-null value.
        /// </summary>
        public IfcCurve EdgeGeometry { get { return mEdgeGeometry; } set { mEdgeGeometry = value; value.mOfEdge = this; } }
        public bool SameSense { get { return mSameSense; } set { mSameSense = value; } }
        //ENTITY METHODS
        internal IfcEdgeCurve() : base() { }
        /// <summary>
        /// Copies into database m: the geometry is duplicated through m's factory and assigned via
        /// the property so the copy points back to this new edge.
        /// </summary>
        internal IfcEdgeCurve(DatabaseIfc m, IfcEdgeCurve e, DuplicateOptions options) : base(m, e, options)
        {
            EdgeGeometry = m.Factory.Duplicate<IfcCurve>(e.EdgeGeometry);
            mSameSense = e.mSameSense;
        }
      
        public IfcEdgeCurve(IfcVertexPoint start, IfcVertexPoint end, IfcCurve edge, bool sense) : base(start, end)
        { EdgeGeometry = edge; mSameSense = sense; }
        /// <summary>
        /// Returns the base results plus whatever the edge geometry yields for the same type.
        /// </summary>
        protected override List<T> Extract<T>(System.Type t)
        {
            List<T> list = base.Extract<T>(t);
            list.AddRange(EdgeGeometry.Extract<T>());
            return list;
        }
        /// <summary>
        /// Appends the geometry reference and the sense flag after the base attributes, in the same
        /// order that parse reads them back.
        /// </summary>
        protected override string BuildStringSTEP(ReleaseVersion release)
        { return base.BuildStringSTEP(release) + ",#" + mEdgeGeometry.StepId + "," + ParserSTEP.BoolToString(mSameSense); }
        internal override void parse(string str, ref int pos, ReleaseVersion release, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary)
        {
            base.parse(str, ref pos, release, len, dictionary);
            // The linked curve must already be in the dictionary, because the indexer throws for
            // an unknown id.
            EdgeGeometry = dictionary[ParserSTEP.StripLink(str, ref pos, len)] as IfcCurve;
            mSameSense = ParserSTEP.StripBool(str, ref pos, len);
        }
        internal override void WriteXml(System.Xml.XmlElement xml, BaseClassIfc host, Dictionary<string, System.Xml.XmlElement> processed)
        {
            base.WriteXml(xml, host, processed);
            AppendXml(xml, "EdgeGeometry", mEdgeGeometry, processed);
            xml.SetAttribute("SameSense", mSameSense ? "true" : "false");
        }
        internal override void ReadXml(System.Xml.XmlElement xml)
        {
            base.ReadXml(xml);
            // A missing EdgeGeometry element leaves the current geometry unchanged.
            IfcCurve curve = ReadXmlEntity<IfcCurve>(xml, "EdgeGeometry");
            if (curve != null)
                EdgeGeometry = curve;
            // Any attribute value other than exactly "true", including an absent attribute, reads
            // as false.
            mSameSense = xml.GetAttribute("SameSense") == "true";
        }

        /// <summary>
        ///     <para>Constructor for IfcEdgeCurve.</para>
        /// </summary>
        /// <param name="start">
        ///     <para>The start vertex of the edge curve.</para>
        /// </param>
        /// <param name="end">
        ///     <para>The end vertex of the edge curve.</para>
        /// </param>
        /// <param name="edge">
        ///     <para>Base curve, restricted to the range defined by the start vertex and end vertex.</para>
        /// </param>
        /// <param name="sense">
        ///     <para>
        ///     If the value is .T., then the sense of this edge is the same as that of the underlying curve, otherwise the sense of this edge is the reverse of the underlying curve.
        ///     </para>
        /// </param>
        public IfcEdgeCurve(IfcVertexPoint start, IfcVertexPoint end, IfcCurve edge, bool sense, List<int> genData) : base(start, end)
        {
            // Records this edge's id in genData, and sets the field directly, so the curve's
            // mOfEdge back-reference is not set here.
            genData.Add(StepId);
            mEdgeGeometry = edge;
            mSameSense = sense;
        }
        protected override bool DisposeWorker(bool children)
        {
            // The curve is disposed only when children are requested.
            if(children)
                EdgeGeometry?.Dispose(children);
            return base.DisposeWorker(children);
        }
        /// <summary>
        /// Swaps this edge's oriented edges into every loop that uses the given edge, after
        /// detaching that edge from its vertices. mOfEdges must hold at least two oriented edges.
        /// </summary>
        internal void ReplaceInLoops(IfcEdgeCurve edge)
        {
            edge.EdgeStart.mAttachedEdges.Remove(edge);
            edge.EdgeEnd.mAttachedEdges.Remove(edge);
            IfcOrientedEdge start = mOfEdges[0];
            IfcOrientedEdge end = mOfEdges[1];
            // If both edges share an end or a start vertex id, they run the same way, so start is
            // chosen as the oriented edge whose Orientation is true. Otherwise start is the one
            // whose Orientation is false.
            if (edge.EdgeEnd.StepId == EdgeEnd.StepId || edge.mEdgeStart.StepId == mEdgeStart.StepId)
            {
                if (end.Orientation)
                {
                    start = mOfEdges[1];
                    end = mOfEdges[0];
                }
            }
            else if (!end.Orientation)
            {
                start = mOfEdges[1];
                end = mOfEdges[0];
            }
            // Iterates over a copy of the other edge's oriented edges, since loops are edited
            // inside the loop. Each oriented edge must be present in its loop's EdgeList,
            // otherwise IndexOf returns -1 and RemoveAt throws.
            foreach (IfcOrientedEdge orientedEdge in edge.mOfEdges.ToList())
            {
                var loop = orientedEdge.mOfLoop;
                var list = loop.EdgeList;
                int index = list.ConvertAll(i => i.StepId).IndexOf(orientedEdge.StepId);
                list.RemoveAt(index);
                // An oriented edge with Orientation true is replaced by start, and one with
                // Orientation false is replaced by end, so the loop keeps its traversal direction
                // at the same position.
                list.Insert(index, orientedEdge.Orientation ? start : end);
            }
        }
        /// <summary>
        /// The geometry is the last entity written for this edge, so its last id is used when it
        /// exists.
        /// </summary>
        internal override int LastStepId() { return (EdgeGeometry == null ? StepId : EdgeGeometry.LastStepId()); }
        /// <summary>
        /// For non-line geometry, uses the arc tangent at the start of its angle domain when
        /// TryGetArc succeeds, otherwise the tangent at the start of ToCurve.
        /// </summary>
        internal override Vector3d GetTangentAtStart(double at) 
        {
            if(!(EdgeGeometry is IfcLine))
            {
                Arc arc = Arc.Unset;
                Point3d start = EdgeStart.Location, end = EdgeEnd.Location;
                if (this.TryGetArc(start, end, out arc, ModelContext.Tolerance))
                    return arc.TangentAt(arc.AngleDomain.Min);
                else
                    return ToCurve(at).TangentAtStart;
            }
            return base.GetTangentAtStart(at);     
        }
        internal override Vector3d GetTangentAtEnd(double at)
        {
            if(!(EdgeGeometry is IfcLine))
            {
                Arc arc = Arc.Unset;
                Point3d start = EdgeStart.Location, end = EdgeEnd.Location;
                if (this.TryGetArc(start, end, out arc, ModelContext.Tolerance))
                    return arc.TangentAt(arc.AngleDomain.Max);
                else
                    return ToCurve(at).TangentAtEnd;
            }
            return base.GetTangentAtStart(at);     
        }
        /// <summary>
        /// Arc geometry gives the arc's box. Line geometry gives the box of the two vertex
        /// locations. Anything else, or non-point vertices, falls back to the base result.
        /// </summary>
        public override BoundingBox GetBoundingBox(bool accurate, double tol)
        {
            Arc arc = Arc.Unset;
            if (EdgeStart is IfcVertexPoint start && EdgeEnd is IfcVertexPoint end)
            {
                Point3d ps = start.Location, pe = end.Location;
                if (this.TryGetArc(ps, pe, out arc, tol))
                    return arc.BoundingBox();

                if (EdgeGeometry is IfcLine)
                {
                    BoundingBox bb = BoundingBox.Empty;
                    bb.Union(ps);
                    bb.Union(pe);
                    return bb;
                }
            }
            return base.GetBoundingBox(accurate, tol);
        }
        /// <summary>
        /// Returns the vertex-to-vertex segment when the geometry is a line or its Rhino curve is
        /// nearly linear at the given scale, and Line.Unset otherwise.
        /// </summary>
        internal Rhino.Geometry.Line ToLineSegment(double scale)
        {
            if (EdgeGeometry is IfcLine)
                return new Line(EdgeStart.Location, EdgeEnd.Location);
            if(CurveUtilities.IsNearlyLinear(EdgeGeometry.ToRhinoCurve(scale, scale), scale))
                return new Line(EdgeStart.Location, EdgeEnd.Location);
            return Line.Unset;
        }
        /// <summary>
        /// Only an arc that forms a closed circle is accepted. TryGetArc produces one when the two
        /// vertex locations are closer than tol.
        /// </summary>
        internal Rhino.Geometry.Circle ToCircle(double tol)
        {
            Arc arc = Arc.Unset;
            if (TryGetArc(EdgeStart.Location, EdgeEnd.Location, out arc, tol))
            {
                if (arc.IsValid && arc.IsCircle)
                    return new Circle(arc);
            }
            return Circle.Unset;
        }
        internal Arc ToArc(double tol)
        {
            Arc arc = Arc.Unset;
            if (TryGetArc(EdgeStart.Location, EdgeEnd.Location, out arc, tol))
            {
                if (arc.IsValid)
                    return arc;
            }
            return Arc.Unset;
        }
        /// <summary>
        /// Builds the arc that this edge traces, based on the geometry type. A circle is used as
        /// is. An ellipse becomes a circle only when its semi-axes differ by less than tol; for
        /// example, 2.0 and 2.0005 with tol 0.001 give a circle of radius 2.0. B-spline geometry
        /// and intersection curves return a fitted arc directly and so skip the sense reversal
        /// below. Any other geometry returns false.
        /// </summary>
        internal bool TryGetArc(Point3d p1, Point3d p2, out Arc arc, double tol)
        {
            arc = Arc.Unset;
            Circle circle = Circle.Unset;
            IfcCurve ec = EdgeGeometry;
            if(ec is IfcCircle)
                circle = (ec as IfcCircle).Circle;
            else if (ec is IfcEllipse && Math.Abs((ec as IfcEllipse).SemiAxis1 - (ec as IfcEllipse).SemiAxis2) < tol)
                circle = new Circle((ec as IfcEllipse).Plane(),(ec as IfcEllipse).SemiAxis1);
            else if (ec is IfcBSplineCurveWithKnots)
            {
                arc = (ec as IfcBSplineCurveWithKnots).GetArc(tol);
                return arc.IsValid;
            }
            else if (ec is IfcIntersectionCurve && CurveUtilities.TryFitArc((ec as IfcIntersectionCurve).Curve3D.ToRhinoCurve(tol, tol), tol, out arc))
                return arc.IsValid;
            if(!circle.IsValid)
                return false;
            // Reversing the circle flips its tangent at p1, so the arc built below runs the other
            // way round the circle.
            if (!SameSense)
                circle.Reverse();
            // Coincident endpoints mean a closed edge, so the arc is built on the whole circle
            // using valleBex.TWOPI as its angle.
            if (p1.DistanceTo(p2) < tol)
                arc = new Arc(circle, valleBex.TWOPI);
            else
            {
                // The arc starts at p1 along the circle's tangent at p1's closest parameter and
                // ends at p2, which picks the correct side of the circle between the two points.
                double t = 0;
                circle.ClosestParameter(p1, out t);
                Vector3d vec = circle.TangentAt(t);
                arc = new Arc(p1, vec, p2);
            }
            return true;
        }
        /// <summary>
        /// Appends this edge to pc, reversed when orientation is false, and returns pc.Append's
        /// result. An arc or line is taken between the vertex locations. An ellipse is trimmed
        /// between them. Any other geometry uses its full Rhino curve.
        /// </summary>
        public override bool Append(PolyCurve pc, bool orientation, double tol)
        {
            if (EdgeStart is IfcVertexPoint start && EdgeEnd is IfcVertexPoint end)
            {
                Point3d ps = start.Location, pe = end.Location;
                Arc arc = Arc.Unset;
                if (TryGetArc(ps, pe, out arc, tol))
                {
                    if (!orientation)
                        arc.Reverse();
                    return pc.Append(arc);
                }
                IfcCurve ec = EdgeGeometry;
                if (ec is IfcLine)
                {
                    if (orientation)
                        return pc.Append(new Line(ps, pe));
                    else
                        return pc.Append(new Line(pe, ps));
                }
                else if (ec is IfcEllipse ellipse)
                {
                    // The ellipse is built with SameSense already applied, so only orientation
                    // needs handling afterwards.
                    Ellipse el = ellipse.Ellipse(SameSense);
                    NurbsCurve nc = el.ToNurbsCurve();
                    // Endpoints within tol mean a closed edge, so the whole ellipse is appended.
                    if (ps.DistanceTo(pe) < tol)
                    {
                        if (!orientation)
                            nc.Reverse();
                        return pc.Append(nc.DuplicateCurve());
                    }
                    Plane plane = ellipse.Position.Plane();
                    Curve c2 = null;
                    double startParameter = 0, endParameter = 0;
                    if (nc.ClosestPoint(ps, out startParameter) && nc.ClosestPoint(pe, out endParameter))
                        c2 = nc.Trim(startParameter, endParameter);
                    // If closest-point projection fails, the parameters come from
                    // IfcEllipse.ClosestParamTo instead.
                    if(c2 == null)
                    {
                        startParameter = IfcEllipse.ClosestParamTo(el, nc, ps, tol);
                        endParameter = IfcEllipse.ClosestParamTo(el, nc, pe, tol);
                        c2 = nc.Trim(startParameter, endParameter);
                    }
                    // Snaps the trimmed ends exactly onto the vertices so consecutive segments in
                    // pc join.
                    c2.SetStartPoint(ps);
                    c2.SetEndPoint(pe);
                    if (!orientation)
                        c2.Reverse();
                    return pc.Append(c2.DuplicateCurve());
                }
            }
            Curve curve = EdgeGeometry.ToRhinoCurve(tol, tol);
            if (curve == null)
                return false;
            // The curve is reversed once for a false sense and once for a false orientation, so
            // when both are false the two reversals cancel.
            if (!mSameSense) curve.Reverse();
            if (!orientation)
                curve.Reverse();
            return pc.Append(curve.DuplicateCurve());
        }
        /// <summary>
        /// Follows the same path as Append but without an orientation flag, and returns a full
        /// ellipse when the endpoints coincide.
        /// </summary>
        internal override Curve ToCurve(double scale)
        {
            if (EdgeStart is IfcVertexPoint start && EdgeEnd is IfcVertexPoint end)
            {
                Point3d ps = start.Location, pe = end.Location;
                Arc arc = Arc.Unset;
                if (TryGetArc(ps, pe, out arc, scale))
                    return new ArcCurve(arc);
                IfcCurve ec = EdgeGeometry;
                if (ec is IfcLine)
                    return new LineCurve(ps, pe);
                else if (ec is IfcEllipse ellipse)
                {
                    Ellipse el = ellipse.Ellipse(SameSense);
                    NurbsCurve nc = el.ToNurbsCurve();
                    if (ps.DistanceTo(pe) < scale)
                        return nc;
                    Plane plane = ellipse.Position.Plane();
                    Curve c2 = null;
                    double startParameter = 0, endParameter = 0;
                    if (nc.ClosestPoint(ps, out startParameter) && nc.ClosestPoint(pe, out endParameter))
                        c2 = nc.Trim(startParameter, endParameter);
                    if (c2 == null)
                    {
                        startParameter = IfcEllipse.ClosestParamTo(el, nc, ps, scale);
                        endParameter = IfcEllipse.ClosestParamTo(el, nc, pe, scale);
                        c2 = nc.Trim(startParameter, endParameter);
                    }
                    c2.SetStartPoint(ps);
                    c2.SetEndPoint(pe);
                    return c2;
                }
            }
            // The fallback conversion uses the model tolerance, with scale as the second argument.
            Curve curve = EdgeGeometry.ToRhinoCurve(ModelContext.Tolerance, scale);
            if (curve == null)
                return null;
            if (!mSameSense) curve.Reverse();
            return curve;
        }
        /// <summary>
        /// Prefers the segment between point vertices. An IfcLine's own line is used only when the
        /// vertices are not points. Other geometry counts only if its Rhino curve is linear within
        /// tol, and then its end points are used when vertex points are missing.
        /// </summary>
        internal override Line ToLine(double tol)
        {
            IfcLine line = EdgeGeometry as IfcLine;
            Line l = (EdgeStart is IfcVertexPoint && EdgeEnd is IfcVertexPoint ? new Line((EdgeStart as IfcVertexPoint).Location, (EdgeEnd as IfcVertexPoint).Location) : Line.Unset);
            if (line != null)
            {
                if (!l.IsValid)
                    return line.Line();
                else
                    return l;
            }
            Curve c = EdgeGeometry.ToRhinoCurve(tol, tol);
            if (c.IsLinear(tol))
            {
                if (!l.IsValid)
                    return new Line(c.PointAtStart, c.PointAtEnd);
                else
                    return l;
            }
            return Line.Unset;
        }
        /// <summary>
        /// Looks up each curve end in the vertex octree so edges with coincident ends share one
        /// IfcVertexPoint. When no vertex exists, an existing cartesian point from octreeCurves is
        /// reused, or a new one is created and registered, and the new vertex is then registered.
        /// Octree items are step ids looked up in m. Returns null when no bounded curve can be
        /// built.
        /// </summary>
        internal static IfcEdgeCurve CreateFromCurve(DatabaseIfc m, Curve curve, NodeOctree octreeVertices, bool orientation, double scale, double ltol, NodeOctree octreeCurves)
        {
            Point3d pt0 = curve.PointAtStart, pt1 = curve.PointAtEnd;
            TreeNode<int, PointLocation> node0 = octreeVertices.FindPoint(pt0), node1 = octreeVertices.FindPoint(pt1);
            if (node0 == null)
            {
                TreeNode<int, PointLocation> node = octreeCurves.FindPoint(curve.PointAtStart);
                IfcCartesianPoint point0 = null;
                if (node == null)
                {
                    point0 = new IfcCartesianPoint(m, curve.PointAtStart);
                    octreeCurves.AddPoint(point0.StepId, curve.PointAtStart);
                }
                else
                    point0 = m[node.Item] as IfcCartesianPoint;
                IfcVertexPoint vertexPoint0 = new IfcVertexPoint(point0);
                node0 = octreeVertices.AddPoint(vertexPoint0.StepId, curve.PointAtStart);
            }
            if (node1 == null)
            {
                TreeNode<int, PointLocation> node = octreeCurves.FindPoint(curve.PointAtEnd);
                IfcCartesianPoint point1 = null;
                if (node == null)
                {
                    point1 = new IfcCartesianPoint(m, curve.PointAtEnd);
                    octreeCurves.AddPoint(point1.StepId, curve.PointAtEnd);
                }
                else
                    point1 = m[node.Item] as IfcCartesianPoint;
                IfcVertexPoint vertexPoint1 = new IfcVertexPoint(point1);
                node1 = octreeVertices.AddPoint(vertexPoint1.StepId, curve.PointAtEnd);
            }
            IfcVertexPoint v0 = m[node0.Item] as IfcVertexPoint;
            IfcVertexPoint v1 = m[node1.Item] as IfcVertexPoint;
            IfcBoundedCurve bc = IfcBoundedCurve.Construct(m, curve, new IfcRepresentationItem.ConvertCurveOptions(scale, scale, ltol), octreeCurves, new List<int>());
            if (bc == null)
                return null;
            return new IfcEdgeCurve(v0, v1, bc, orientation);
        }

        internal IfcEdgeCurve(IfcVertexPoint start, IfcVertexPoint end, Curve curve, IfcRepresentationItem.ConvertCurveOptions options) : this(start, end, curve, options, new List<int>())
        { }
        /// <summary>
        /// Classifies the Rhino curve and records every new entity id in genData. A linear curve
        /// becomes an IfcLine at the start vertex with a unit direction; for example, a curve from
        /// (0,0,0) to (3,4,0) gives direction (0.6,0.8,0). A curve that fits an arc becomes an
        /// IfcCircle placed on the arc's plane, and anything else becomes a bounded curve.
        /// </summary>
        internal IfcEdgeCurve(IfcVertexPoint start, IfcVertexPoint end, Curve curve, IfcRepresentationItem.ConvertCurveOptions options, List<int> genData) : base(start, end)
        {
            genData.Add(StepId);
            double approxTolerance = options.Tolerance;
            double angleTolerance = options.AngleTolerance;
            double shortLineLength = options.ShortLineLength;
            double deviationTolerance = options.DeviationTolerance;
            Arc arc = Arc.Unset;
            if (curve.IsLinear(approxTolerance))
            {
                Vector3d v = curve.PointAtEnd - curve.PointAtStart;
                v.Unitize();
                EdgeGeometry = new IfcLine(start.VertexGeometry as IfcCartesianPoint, new IfcVector(ModelContext, v, genData));
                genData.Add(mEdgeGeometry.StepId);
            }
            else if (CurveUtilities.TryFitArc(curve, deviationTolerance, approxTolerance, angleTolerance, out arc))
            {
                EdgeGeometry = new IfcCircle(new IfcAxis2Placement3D(ModelContext, arc.Plane, genData), arc.Radius);
                genData.Add(mEdgeGeometry.StepId);
            }
            else
            {
                EdgeGeometry = IfcBoundedCurve.Construct(ModelContext, curve, options, genData);
                genData.Add(mEdgeGeometry.StepId);
            }
            // The geometry is built from the curve's own direction, so the edge always follows it.
            mSameSense = true;
        }
        /// <summary>
        /// Returns false when the vertices are more than ltol apart. Line geometry counts as
        /// straight. An arc counts when it is shorter than ltol; for example, with ltol 0.01,
        /// vertices 0.005 apart and an arc of length 0.02 give false. An ellipse counts only when
        /// the start vertex lies more than ltol from the ellipse curve's start. Other geometry
        /// counts as straight.
        /// </summary>
        internal bool IsStraightEnough(double ltol, double tol)
        {
            Point3d p0 = EdgeStart.Location, p1 = EdgeEnd.Location;
            double dist = p0.DistanceTo(p1), minDist = ltol;
            if (dist > minDist)
                return false;
            if (EdgeGeometry is IfcLine)
                return true;
            Arc arc = Arc.Unset;
            if (TryGetArc(p0,p1, out arc, tol))
                return (arc.Length < ltol);
            if (EdgeGeometry is IfcEllipse)
                return p0.DistanceTo((EdgeGeometry as IfcEllipse).ToRhinoCurve(tol, tol).PointAtStart) > ltol;
            return true;
        }
    }
}
