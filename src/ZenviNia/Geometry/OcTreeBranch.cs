/*
 * Stores TreeNode entries in an octree. Each branch covers an axis-aligned box X0..X1, Y0..Y1,
 * Z0..Z1, splits at its midpoints, and creates its up to eight child branches only when nodes need
 * them. Insert sends a node down through branches that have children, using the node's GetZone
 * answer for that branch. A leaf that grows past groupSize with nodes that are not all coincident
 * calls SubDivide, which spreads its nodes over new children. A node whose zone matches no octant
 * stays in the branch's own Nodes list, so each query checks a branch's Nodes before it visits any
 * children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// One box of the tree, holding its bounds, the nodes kept directly at this level, and
    /// references to its octant children. The same type is used for the root and for every
    /// descendant.
    /// </summary>
    public class OcTreeBranch<TItem, TLocation> : IOcTreeBranch where TItem : IComparable where TLocation : NodeGeometry<TLocation>
    {
        /// <summary>
        /// The eight octant children. Insert and SubDivide give them these bounds: ChildLowLowLow
        /// X0..XMid, Y0..YMid; ChildHighLowLow XMid..X1, Y0..YMid; ChildHighHighLow X0..XMid,
        /// YMid..Y1; ChildLowHighLow XMid..X1, YMid..Y1. All four use Z0..ZMid, and the four
        /// ...High fields repeat the same X and Y spans over ZMid..Z1. A null field means that
        /// octant has not been created yet.
        /// </summary>
        internal OcTreeBranch<TItem, TLocation> ChildLowLowLow, ChildHighLowLow, ChildHighHighLow, ChildLowHighLow, ChildLowLowHigh, ChildHighLowHigh, ChildHighHighHigh, ChildLowHighHigh;
        /// <summary>
        /// Set by SubDivide when this branch splits. Insert reads it to choose between routing a
        /// node to a child and keeping it locally, and the queries read it before they descend into
        /// children.
        /// </summary>
        internal bool HasChildren = false;
        public override string ToString()
        {
            // Formats three groups: the lower corner, the upper corner and the midpoint. Each
            // group lists its X, Y and Z values joined by dashes.
            return "X:" + X0.ToString() + "-" + Y0.ToString() + "-" + Z0.ToString() + ", X:" + X1.ToString() + "-" + Y1.ToString() + "-" + Z1.ToString() + ", X:" + XMid.ToString() + "-" + YMid.ToString() + "-" + ZMid.ToString();
        }
        /// <summary>
        /// Box bounds for this branch, written by Initialize. Every method in this class assumes
        /// each lower value is at most its upper value.
        /// </summary>
        private double _x0;
        private double _x1;
        private double _y0;
        private double _y1;
        private double _z0;
        private double _z1;
        /// <summary>
        /// Centre of the box on each axis, cached by Initialize. These are the planes that split
        /// the box into octants. For example, X0 0 and X1 10 give XMid 5.
        /// </summary>
        private double _xMid;
        private double _yMid;
        private double _zMid;
        public double X0 { get { return _x0; } private set { _x0 = value; } }
        public double X1 { get { return _x1; } private set { _x1 = value; } }
        public double Y0 { get { return _y0; } private set { _y0 = value; } }
        public double Y1 { get { return _y1; } private set { _y1 = value; } }
        public double Z0 { get { return _z0; } private set { _z0 = value; } }
        public double Z1 { get { return _z1; } private set { _z1 = value; } }
        public double XMid { get { return _xMid; } private set { _xMid = value; } }
        public double YMid { get { return _yMid; } private set { _yMid = value; } }
        public double ZMid { get { return _zMid; } private set { _zMid = value; } }

        /// <summary>
        /// Nodes stored directly on this branch. In a leaf these are all of its nodes. In a branch
        /// with children, this list holds only nodes whose zone fell into the default case.
        /// </summary>
        internal List<TreeNode<TItem, TLocation>> Nodes = new List<TreeNode<TItem, TLocation>>();
        /// <summary>
        /// Box used by GetNodesInBox for pruning. It is filled only by the six-argument
        /// constructor, so a branch made with the empty constructor keeps BoundingBox.Unset here.
        /// </summary>
        private BoundingBox bb = BoundingBox.Unset;
        public OcTreeBranch() { }
        /// <summary>
        /// Creates a branch covering the given box. Callers pass each axis as a low and high pair,
        /// in the order x, then y, then z.
        /// </summary>
        public OcTreeBranch(double x0, double x1, double y0, double y1, double z0, double z1)
        {
            Initialize(x0, x1, y0, y1, z0, z1);
            // Mirrors the bounds into a Rhino BoundingBox so GetNodesInBox can use the library's
            // containment and intersection tests.
            bb = new BoundingBox(new Point3d( x0, y0, z0), new Point3d(x1, y1, z1));

        }
        /// <summary>
        /// Clears all eight child references and sets the bounds and midpoints. It does not touch
        /// Nodes or HasChildren.
        /// </summary>
        internal void Initialize(double x0, double x1, double y0, double y1, double z0, double z1)
        {
            ChildLowLowLow = null;
            ChildHighLowLow = null;
            ChildHighHighLow = null;
            ChildLowHighLow = null;
            ChildLowLowHigh = null;
            ChildHighLowHigh = null;
            ChildHighHighHigh = null;
            ChildLowHighHigh = null;
            X0 = x0; X1 = x1; Y0 = y0; Y1 = y1; Z0 = z0; Z1 = z1;
            // Midpoints are plain averages. For example, x0 -4 and x1 6 give XMid 1.
            XMid = (x0 + x1) / 2;
            YMid = (y0 + y1) / 2;
            ZMid = (z0 + z1) / 2;
        }
        /// <summary>
        /// Box test with separate slack for the horizontal axes and the vertical axis. A point
        /// fails only if it lies outside a face by more than that axis's tolerance, so points on a
        /// face or within tolerance count as inside.
        /// </summary>
        public bool Contains(Point3d p, double xyTol, double zTol)
        {
            // For example, X0 0, xyTol 0.1 and p.X -0.05 pass this test, because the 0.05
            // overshoot is within tolerance. With p.X -0.2 the point is rejected.
            if (p.X < X0 && X0 - p.X > xyTol)
                return false;
            if (p.X > X1 && p.X - X1 > xyTol)
                return false;
            if (p.Y < Y0 && Y0 - p.Y > xyTol)
                return false;
            if (p.Y > Y1 && p.Y - Y1 > xyTol)
                return false;
            if (p.Z < Z0 && Z0 - p.Z > zTol)
                return false;
            if (p.Z > Z1 && p.Z - Z1 > zTol)
                return false;
            return true;
        }
        /// <summary>
        /// Same test as the overload above, but one tolerance is applied on all three axes.
        /// </summary>
        public bool Contains(Point3d p, double tol)
        {
            if (p.X < X0 && X0 - p.X > tol)
                return false;
            if (p.X > X1 && p.X - X1 > tol)
                return false;
            if (p.Y < Y0 && Y0 - p.Y > tol)
                return false;
            if (p.Y > Y1 && p.Y - Y1 > tol)
                return false;
            if (p.Z < Z0 && Z0 - p.Z > tol)
                return false;
            if (p.Z > Z1 && p.Z - Z1 > tol)
                return false;
            return true;
        }
        private void SetSubBranches()
        {
            ChildLowLowLow = new OcTreeBranch<TItem, TLocation>(X0, XMid, Y0, YMid, Z0, ZMid);
            ChildHighLowLow = new OcTreeBranch<TItem, TLocation>(XMid, X1, Y0, YMid, Z0, ZMid);
            ChildHighHighLow = new OcTreeBranch<TItem, TLocation>(XMid, X1, YMid, Y1, Z0, ZMid);
            ChildLowHighLow = new OcTreeBranch<TItem, TLocation>(X0, XMid, YMid, Y1, Z0, ZMid);
            ChildLowLowHigh = new OcTreeBranch<TItem, TLocation>(X0, XMid, Y0, YMid, ZMid, Z1);
            ChildHighLowHigh = new OcTreeBranch<TItem, TLocation>(XMid, X1, Y0, YMid, ZMid, Z1);
            ChildHighHighHigh = new OcTreeBranch<TItem, TLocation>(XMid, X1, YMid, Y1, ZMid, Z1);
            ChildLowHighHigh = new OcTreeBranch<TItem, TLocation>(X0, XMid, YMid, Y1, ZMid, Z1);
        }
        /// <summary>
        /// Collects every node in this branch and its descendants whose Z lies in z0..z1, widened
        /// by tol at both ends. X and Y are ignored. Results follow the order of this branch's own
        /// nodes first, then the children in their fixed field order.
        /// </summary>
        internal List<TreeNode<TItem, TLocation>> FindInZRange(double z0, double z1, double tol)
        {
            List<TreeNode<TItem, TLocation>> list = new List<TreeNode<TItem, TLocation>>();
            foreach(TreeNode < TItem, TLocation > t in Nodes)
            {
                Point3d p = t.vertex.Location;
                // Keeps Z values in z0 - tol .. z1 + tol, ends included. For example, z0 5, z1 10
                // and tol 0.5 keep Z 10.4 and skip Z 10.6.
                if (p.Z + tol < z0 || p.Z > z1 + tol)
                    continue;
                list.Add(t);
            }
            if (HasChildren)
            {
                // A child is searched if its height span overlaps the range widened by tol on both
                // ends. The tests are inclusive, so a child whose span only touches the range
                // within tol is still searched.
                if (ChildLowLowLow != null && ChildLowLowLow.Z0 - tol <= z1 && ChildLowLowLow.Z1 + tol >= z0)
                    list.AddRange(ChildLowLowLow.FindInZRange(z0, z1, tol));
                if (ChildHighLowLow != null && ChildHighLowLow.Z0 - tol <= z1 && ChildHighLowLow.Z1 + tol >= z0)
                    list.AddRange(ChildHighLowLow.FindInZRange(z0, z1, tol));
                if (ChildHighHighLow != null && ChildHighHighLow.Z0 - tol <= z1 && ChildHighHighLow.Z1 + tol >= z0)
                    list.AddRange(ChildHighHighLow.FindInZRange(z0, z1, tol));
                if (ChildLowHighLow != null && ChildLowHighLow.Z0 - tol <= z1 && ChildLowHighLow.Z1 + tol >= z0)
                    list.AddRange(ChildLowHighLow.FindInZRange(z0, z1, tol));
                if (ChildLowLowHigh != null && ChildLowLowHigh.Z0 - tol <= z1 && ChildLowLowHigh.Z1 + tol >= z0)
                    list.AddRange(ChildLowLowHigh.FindInZRange(z0, z1, tol));
                if (ChildHighLowHigh != null && ChildHighLowHigh.Z0 - tol <= z1 && ChildHighLowHigh.Z1 + tol >= z0)
                    list.AddRange(ChildHighLowHigh.FindInZRange(z0, z1, tol));
                if (ChildHighHighHigh != null && ChildHighHighHigh.Z0 - tol <= z1 && ChildHighHighHigh.Z1 + tol >= z0)
                    list.AddRange(ChildHighHighHigh.FindInZRange(z0, z1, tol));
                if (ChildLowHighHigh != null && ChildLowHighHigh.Z0 - tol <= z1 && ChildLowHighHigh.Z1 + tol >= z0)
                    list.AddRange(ChildLowHighHigh.FindInZRange(z0, z1, tol));
            }
            return list;
        }
        /// <summary>
        /// Appends one box per leaf, or per absent octant, to boxes, and appends the matching node
        /// count to nodeCounts at the same index. The two lists therefore stay parallel. Boxes are
        /// built on Plane.WorldXY from the branch bounds.
        /// </summary>
        internal void CollectBoxes(ref List<Box> boxes, ref List<int> nodeCounts, bool includeEmpty)
        {
            // A branch with children adds no box of its own. Each octant either recurses into its
            // existing child or, when includeEmpty is set, adds a zero-count box for the empty
            // octant.
            if(this.HasChildren)
            {
                if (ChildLowLowLow != null)
                    ChildLowLowLow.CollectBoxes(ref boxes, ref nodeCounts, includeEmpty);
                else if(includeEmpty)
                {
                    // Placeholder box for an octant that has no branch. It is built from this
                    // branch's bounds and midpoints because no child exists to supply them.
                    boxes.Add(new Box(Plane.WorldXY, new Interval(X0, XMid), new Interval(Y0, YMid), new Interval(Z0, ZMid)));
                    nodeCounts.Add(0);
                }
                if (ChildHighLowLow != null)
                    ChildHighLowLow.CollectBoxes(ref boxes, ref nodeCounts, includeEmpty);
                else if (includeEmpty)
                {
                    boxes.Add(new Box(Plane.WorldXY, new Interval(XMid, X1), new Interval(Y0, YMid), new Interval(Z0, ZMid)));
                    nodeCounts.Add(0);
                }
                if (ChildHighHighLow != null)
                    ChildHighHighLow.CollectBoxes(ref boxes, ref nodeCounts, includeEmpty);
                else if (includeEmpty)
                {
                    boxes.Add(new Box(Plane.WorldXY, new Interval(X0, XMid), new Interval(YMid, Y1), new Interval(Z0, ZMid)));
                    nodeCounts.Add(0);
                }
                if (ChildLowHighLow != null)
                    ChildLowHighLow.CollectBoxes(ref boxes, ref nodeCounts, includeEmpty);
                else if (includeEmpty)
                {
                    boxes.Add(new Box(Plane.WorldXY, new Interval(XMid, X1), new Interval(YMid, Y1), new Interval(Z0, ZMid)));
                    nodeCounts.Add(0);
                }
                if (ChildLowLowHigh != null)
                    ChildLowLowHigh.CollectBoxes(ref boxes, ref nodeCounts, includeEmpty);
                else if (includeEmpty)
                {
                    boxes.Add(new Box(Plane.WorldXY, new Interval(X0, XMid), new Interval(Y0, YMid), new Interval(ZMid, Z1)));
                    nodeCounts.Add(0);
                }
                if (ChildHighLowHigh != null)
                    ChildHighLowHigh.CollectBoxes(ref boxes, ref nodeCounts, includeEmpty);
                else if (includeEmpty)
                {
                    boxes.Add(new Box(Plane.WorldXY, new Interval(XMid, X1), new Interval(Y0, YMid), new Interval(ZMid, Z1)));
                    nodeCounts.Add(0);
                }
                if (ChildHighHighHigh != null)
                    ChildHighHighHigh.CollectBoxes(ref boxes, ref nodeCounts, includeEmpty);
                else if (includeEmpty)
                {
                    boxes.Add(new Box(Plane.WorldXY, new Interval(X0, XMid), new Interval(YMid, Y1), new Interval(ZMid, Z1)));
                    nodeCounts.Add(0);
                }
                if (ChildLowHighHigh != null)
                    ChildLowHighHigh.CollectBoxes(ref boxes, ref nodeCounts, includeEmpty);
                else if (includeEmpty)
                {
                    boxes.Add(new Box(Plane.WorldXY, new Interval(XMid, X1), new Interval(YMid, Y1), new Interval(ZMid, Z1)));
                    nodeCounts.Add(0);
                }
            }
            else if(includeEmpty || Nodes.Count>0)
            {
                // A leaf reports its whole box with its node count. An empty leaf is skipped
                // unless includeEmpty is set.
                Box b = new Box(Plane.WorldXY, new Interval(X0, X1), new Interval(Y0, Y1), new Interval(Z0, Z1));
                boxes.Add(b);
                nodeCounts.Add(Nodes.Count);
            }
        }
        /// <summary>
        /// Adds a node below this branch. groupSize is the leaf capacity that triggers a split, and
        /// tol is the coincidence distance that can prevent one. A node whose Item equals one
        /// already in the target leaf is silently dropped.
        /// </summary>
        public void Insert(TreeNode<TItem, TLocation> node, double tol, int groupSize)
        {
            // When the branch already has children, the node is only routed. The branch's own
            // Nodes grows here only through the default case.
            if (this.HasChildren)
            {
                // GetZone decides the octant for this branch. The child for that zone is created
                // on first use with the same bounds SubDivide gives it, and the node then recurses
                // into it.
                OcTreeZone z = node.GetZone(this);
                switch (z)
                {
                    case OcTreeZone.A:
                        if (ChildLowLowLow == null)
                            ChildLowLowLow = new OcTreeBranch<TItem, TLocation>(X0, XMid, Y0, YMid, Z0, ZMid);
                        ChildLowLowLow.Insert(node, tol, groupSize);
                        break;
                    case OcTreeZone.B:
                        if (ChildHighLowLow == null)
                            ChildHighLowLow = new OcTreeBranch<TItem, TLocation>(XMid, X1, Y0, YMid, Z0, ZMid);
                        ChildHighLowLow.Insert(node, tol, groupSize);
                        break;
                    case OcTreeZone.C:
                        if (ChildHighHighLow == null)
                            ChildHighHighLow = new OcTreeBranch<TItem, TLocation>(X0, XMid, YMid, Y1, Z0, ZMid);
                        ChildHighHighLow.Insert(node, tol, groupSize);
                        break;
                    case OcTreeZone.D:
                        if (ChildLowHighLow == null)
                            ChildLowHighLow = new OcTreeBranch<TItem, TLocation>(XMid, X1, YMid, Y1, Z0, ZMid);
                        ChildLowHighLow.Insert(node, tol, groupSize);
                        break;
                    case OcTreeZone.E:
                        if (ChildLowLowHigh == null)
                            ChildLowLowHigh = new OcTreeBranch<TItem, TLocation>(X0, XMid, Y0, YMid, ZMid, Z1);
                        ChildLowLowHigh.Insert(node, tol, groupSize);
                        break;
                    case OcTreeZone.F:
                        if (ChildHighLowHigh == null)
                            ChildHighLowHigh = new OcTreeBranch<TItem, TLocation>(XMid, X1, Y0, YMid, ZMid, Z1);
                        ChildHighLowHigh.Insert(node, tol, groupSize);
                        break;
                    case OcTreeZone.G:
                        if (ChildHighHighHigh == null)
                            ChildHighHighHigh = new OcTreeBranch<TItem, TLocation>(X0, XMid, YMid, Y1, ZMid, Z1);
                        ChildHighHighHigh.Insert(node, tol, groupSize);
                        break;
                    case OcTreeZone.H:
                        if (ChildLowHighHigh == null)
                            ChildLowHighHigh = new OcTreeBranch<TItem, TLocation>(XMid, X1, YMid, Y1, ZMid, Z1);
                        ChildLowHighHigh.Insert(node, tol, groupSize);
                        break;
                    // A zone outside A to H keeps the node at this level instead of in any child.
                    default:
                        Nodes.Add(node);
                        break;
                }
            }
            else
            {
                // Starts true, so an empty leaf always accepts the first node without splitting.
                bool allCoincident = true;
                foreach (TreeNode<TItem, TLocation> tn in this.Nodes)
                {
                    // Duplicate check by Item equality. This runs before any split and leaves the
                    // tree unchanged.
                    if (tn.Item.Equals(node.Item))
                        return;
                    // Once a single existing node is found outside tol of the new one, the flag
                    // stays false for the rest of the loop. Only the duplicate check keeps
                    // running.
                    if (allCoincident && !tn.vertex.Coincident(node.vertex, tol))
                        allCoincident = false;
                }
                // A leaf where every node sits at one location within tol never splits, however
                // many nodes it holds. This stops endless subdivision of stacked points. Otherwise
                // the leaf grows until it holds groupSize nodes.
                if (allCoincident || Nodes.Count < groupSize)
                    Nodes.Add(node);
                else
                {
                    // The new node is added first so SubDivide redistributes it with the rest. For
                    // example, with groupSize 4, a fifth distinct node makes a list of 5, which is
                    // more than 4, so the leaf splits.
                    Nodes.Add(node);
                    SubDivide(Nodes, 0, tol, groupSize);
                }
            }
        }
        /// <summary>
        /// Removes the first node whose Item equals node.Item. It checks this branch's own Nodes
        /// first, then descends only into the child for the node's current zone. If GetZone now
        /// gives a different zone than at insertion, the node is not found and the method returns
        /// false. Emptied children remain in place.
        /// </summary>
        public bool Remove(TreeNode<TItem, TLocation> node, double tol)
        {
            TItem element = node.Item;
            // Items are matched by Equals, not by location. A node kept on this level through the
            // default zone is found here before any child is searched.
            for(int i=0; i<Nodes.Count; i++)
                if (Nodes[i].Item.Equals(element))
                {
                    Nodes.Remove(Nodes[i]);
                    return true;
                }
            // At most one child is searched, because only the condition whose zone matches can be
            // true.
            OcTreeZone z = node.GetZone(this);
            if (z == OcTreeZone.A && ChildLowLowLow != null && ChildLowLowLow.Remove(node, tol))
                return true;
            if (z == OcTreeZone.B && ChildHighLowLow != null && ChildHighLowLow.Remove(node, tol))
                return true;
            if (z == OcTreeZone.C && ChildHighHighLow != null && ChildHighHighLow.Remove(node, tol))
                return true;
            if (z == OcTreeZone.D && ChildLowHighLow != null && ChildLowHighLow.Remove(node, tol))
                return true;
            if (z == OcTreeZone.E && ChildLowLowHigh != null && ChildLowLowHigh.Remove(node, tol))
                return true;
            if (z == OcTreeZone.F && ChildHighLowHigh != null && ChildHighLowHigh.Remove(node, tol))
                return true;
            if (z == OcTreeZone.G && ChildHighHighHigh != null && ChildHighHighHigh.Remove(node, tol))
                return true;
            if (z == OcTreeZone.H && ChildLowHighHigh != null && ChildLowHighHigh.Remove(node, tol))
                return true;
            // Returns false when no matching item exists in this branch or in the zone's child.
            return false;
        }

        /// <summary>
        /// Subdivide nodes until there is a maximum of groupSize in every subsection
        /// </summary>
        /// <param name="groupSize">Maximum number of nodes in a leaf</param>
        public void SubDivide(List<TreeNode<TItem, TLocation>> listnodes, int level, double tol, int groupSize) 
        {
            // listnodes is copied first because Insert passes this branch's own Nodes list.
            // Clearing Nodes on the next line would otherwise empty the list about to be
            // distributed.
            System.Collections.Generic.List<TreeNode<TItem, TLocation>> keep = new List<TreeNode<TItem, TLocation>>();
            keep.AddRange(listnodes);
            Nodes.Clear();
            this.ChildLowLowLow = null;
            this.ChildHighLowLow = null;
            this.ChildHighHighLow = null;
            this.ChildLowHighLow = null;
            this.ChildLowLowHigh = null;
            this.ChildHighLowHigh = null;
            this.ChildHighHighHigh = null;
            this.ChildLowHighHigh = null;
            // Earlier children and state are discarded, so the branch is rebuilt only from the
            // given list.
            this.HasChildren = false;
            // At or under capacity the branch stays a leaf. For example, with groupSize 4, a list
            // of 4 is stored here, while 5 splits.
            if (keep.Count <= groupSize)
            {
                for (int i = 0; i < keep.Count; i++)
                    this.Nodes.Add(keep[i]);
                return;
            }
            else
                HasChildren = true;
            // One bucket per octant zone. Nodes are sorted into these buckets before any child
            // branch is created.
            List<TreeNode<TItem, TLocation>> listA = new List<TreeNode<TItem, TLocation>>();
            List<TreeNode<TItem, TLocation>> listB = new List<TreeNode<TItem, TLocation>>();
            List<TreeNode<TItem, TLocation>> listC = new List<TreeNode<TItem, TLocation>>();
            List<TreeNode<TItem, TLocation>> listD = new List<TreeNode<TItem, TLocation>>();
            List<TreeNode<TItem, TLocation>> listE = new List<TreeNode<TItem, TLocation>>();
            List<TreeNode<TItem, TLocation>> listF = new List<TreeNode<TItem, TLocation>>();
            List<TreeNode<TItem, TLocation>> listG = new List<TreeNode<TItem, TLocation>>();
            List<TreeNode<TItem, TLocation>> listH = new List<TreeNode<TItem, TLocation>>();
            // Each node is bucketed by its GetZone answer for this branch.
            for(int i=0; i<keep.Count; i++)
            {
                OcTreeZone zone = keep[i].GetZone(this);
                switch (zone)
                {
                    case OcTreeZone.A:
                        listA.Add(keep[i]);
                        continue;
                    case OcTreeZone.B:
                        listB.Add(keep[i]);
                        continue;
                    case OcTreeZone.C:
                        listC.Add(keep[i]);
                        continue;
                    case OcTreeZone.D:
                        listD.Add(keep[i]);
                        continue;
                    case OcTreeZone.E:
                        listE.Add(keep[i]);
                        continue;
                    case OcTreeZone.F:
                        listF.Add(keep[i]);
                        continue;
                    case OcTreeZone.G:
                        listG.Add(keep[i]);
                        continue;
                    case OcTreeZone.H:
                        listH.Add(keep[i]);
                        continue;
                    // A node with no octant zone stays on this branch, which has HasChildren set.
                    default:
                        this.Nodes.Add(keep[i]);
                        continue;
                }
            }
            // A child is created only when its bucket is non-empty. It then subdivides its own
            // list recursively, so a full bucket keeps splitting until every leaf holds groupSize
            // or fewer.
            if(listA.Count > 0)
            {
                ChildLowLowLow = new OcTreeBranch<TItem, TLocation>(X0, XMid, Y0, YMid, Z0, ZMid);
                this.HasChildren = true;
                ChildLowLowLow.SubDivide(listA, level + 1, tol, groupSize);
            }
            if(listB.Count > 0)
            {
                ChildHighLowLow = new OcTreeBranch<TItem, TLocation>(XMid, X1, Y0, YMid, Z0, ZMid);
                this.HasChildren = true;
                ChildHighLowLow.SubDivide(listB, level+1, tol, groupSize);
            }
            if (listC.Count > 0)
            {
                ChildHighHighLow = new OcTreeBranch<TItem, TLocation>(X0, XMid, YMid, Y1, Z0, ZMid);
                this.HasChildren = true;
                ChildHighHighLow.SubDivide(listC, level + 1, tol, groupSize);
            }
            if (listD.Count > 0)
            {
                ChildLowHighLow = new OcTreeBranch<TItem, TLocation>(XMid, X1, YMid, Y1, Z0, ZMid);
                this.HasChildren = true;
                ChildLowHighLow.SubDivide(listD, level + 1, tol, groupSize);
            }
            if (listE.Count > 0)
            {
                ChildLowLowHigh = new OcTreeBranch<TItem, TLocation>(X0, XMid, Y0, YMid, ZMid, Z1);
                this.HasChildren = true;
                ChildLowLowHigh.SubDivide(listE, level + 1, tol, groupSize);
            }
            if (listF.Count > 0)
            {
                ChildHighLowHigh = new OcTreeBranch<TItem, TLocation>(XMid, X1, Y0, YMid, ZMid, Z1);
                this.HasChildren = true;
                ChildHighLowHigh.SubDivide(listF, level + 1, tol, groupSize);
            }
            if (listG.Count > 0)
            {
                ChildHighHighHigh = new OcTreeBranch<TItem, TLocation>(X0, XMid, YMid, Y1, ZMid, Z1);
                this.HasChildren = true;
                ChildHighHighHigh.SubDivide(listG, level + 1, tol, groupSize);
            }
            if (listH.Count > 0)
            {
                ChildLowHighHigh = new OcTreeBranch<TItem, TLocation>(XMid, X1, YMid, Y1, ZMid, Z1);
                this.HasChildren = true;
                ChildLowHighHigh.SubDivide(listH, level + 1, tol, groupSize);
            }
        }
        /// <summary>
        /// Calculates the maximum distance from a point to the bounding box of the OcTreeBranch.
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <param name="z">z coordinate</param>
        public double MaximumDistance(double x, double y, double z)
        {
            return Math.Sqrt(MaximumDistanceSquared(x, y, z));
        }
        /// <summary>
        /// Calculates the square of the maximum distance from a point to the bounding box of the OcTreeBranch. This method is faster than the MaximumDistance since it does not calculate the sqrt.
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <param name="z">z coordinate</param>
        public double MaximumDistanceSquared(double x, double y, double z)
        {
            // These defaults are half-widths and apply only when the coordinate sits exactly on
            // the midpoint, where both faces are equally far.
            double a = XMid - X0; //x0,y0,z0 and x1,y1,z1 are corners, it determines longest distance to point x,y,z
            double b = YMid - Y0;
            double c = ZMid - Z0;

            // The farthest face on each axis is the one on the other side of the midpoint. For
            // example, X0 0, X1 10 and x 2 give a = 8. An outside point with x -3 gives a = 13.
            if (x < XMid) a = X1 - x; else if (x > XMid) a = x - X0;
            if (y < YMid) b = Y1 - y; else if (y > YMid) b = y - Y0;
            if (z < ZMid) c = Z1 - z; else if (z > ZMid) c = z - Z0;
            // Squared distance to the farthest corner. MaximumDistance takes the square root of
            // this value.
            return (a * a + b * b + c * c);
        }

        /// <summary>
        /// Calculates the minimum distance from a point to the OcTreeBranch.
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <param name="z">z coordinate</param>
        public double MinimumDistance(double x, double y, double z)
        {
            return Math.Sqrt(MinimumDistanceSquared(x, y, z));
        }

        /// <summary>
        /// Calculates the square of the minimum distance from a point to the OcTreeBranch.
        /// This method is faster than the MinimumDistance since it does not calculate the sqrt.
        /// </summary>
        /// <param name="x">X coordinate</param>
        /// <param name="y">y coordinate</param>
        /// <param name="z">z coordinate</param>
        public double MinimumDistanceSquared(double x, double y, double z)
        {
            // Each axis gap stays 0 while the coordinate lies within that axis's bounds, so a
            // point inside the box gives 0.
            double dx = 0;
            double dy = 0;
            double dz = 0;

            // The gap is measured to the nearer face when the point is outside. For example, X0 0,
            // X1 10 and x 13 give dx 3. Together with dy 4 and dz 0, the squared result is 25.
            if (x < X0) dx = X0 - x; else if (x > X1) dx = x - X1;
            if (y < Y0) dy = Y0 - y; else if (y > Y1) dy = y - Y1;
            if (z < Z0) dz = Z0 - z; else if (z > Z1) dz = z - Z1;
            return (dx * dx + dy* dy + dz * dz);
        }

        /// <summary>
        /// Finds a node coincident with the location within the tolerance.
        /// </summary>
        /// <param name="location">The location.</param>
        /// <param name="tol">The tolerance.</param>
        internal TreeNode<TItem, TLocation> FindCoincidentNode(TLocation location, double tol)
        {
            // Returns the first node found within tol of location, not the nearest one. The search
            // covers this branch's own nodes first, then the octants in a fixed order.
            TreeNode<TItem, TLocation> node = null;
            for (int i = 0; i < Nodes.Count; i++)
            {
                TreeNode<TItem, TLocation> tn = Nodes[i];
                if (tn.vertex.Coincident(location, tol))
                    return tn;
            }
            // Octant selection uses the branch midpoints with tolerance. A child covering the
            // other side of a midplane is skipped only when the point is more than tol beyond that
            // plane.
            if (HasChildren)
            {
                Point3d pt = location.Location;
                // Each half is visited when the point is on that side or within tol of the
                // midplane. With ZMid 10, tol 0.01 and Z 10.005, both the low and the high
                // octants are searched, so a match just across the split is still found.
                if (pt.Z <= ZMid || pt.Z - ZMid <= tol)
                {
                    if (pt.Y <= YMid || pt.Y - YMid <= tol)
                    {
                        if (pt.X <= XMid || pt.X - XMid <= tol)
                            if (ChildLowLowLow != null)
                            {
                                node = ChildLowLowLow.FindCoincidentNode(location, tol);
                                if (node != null)
                                    return node;
                            }
                        if (pt.X > XMid || XMid - pt.X <= tol)
                            if (ChildHighLowLow != null)
                            {
                                node = ChildHighLowLow.FindCoincidentNode(location, tol);
                                if (node != null)
                                    return node;
                            }
                    }
                    if (pt.Y > YMid || YMid - pt.Y <= tol)
                    {
                        if (pt.X <= XMid || pt.X - XMid <= tol)
                            if (ChildHighHighLow != null)
                            {
                                node = ChildHighHighLow.FindCoincidentNode(location, tol);
                                if (node != null)
                                    return node;
                            }
                        if (pt.X > XMid || XMid - pt.X <= tol)
                            if (ChildLowHighLow != null)
                            {
                                node = ChildLowHighLow.FindCoincidentNode(location, tol);
                                if (node != null)
                                    return node;
                            }
                    }
                }
                if(pt.Z > ZMid || ZMid - pt.Z <= tol)
                {
                    if (pt.Y <= YMid || pt.Y - YMid <= tol)
                    {
                        if (pt.X <= XMid || pt.X - XMid <= tol)
                            if (ChildLowLowHigh != null)
                            {
                                node = ChildLowLowHigh.FindCoincidentNode(location, tol);
                                if (node != null)
                                    return node;
                            }
                        if (pt.X > XMid || XMid - pt.X <= tol)
                            if (ChildHighLowHigh != null)
                            {
                                node = ChildHighLowHigh.FindCoincidentNode(location, tol);
                                if (node != null)
                                    return node;
                            }
                    }
                    if (pt.Y > YMid || YMid - pt.Y <= tol)
                    {
                        if (pt.X <= XMid || pt.X - XMid <= tol)
                            if (ChildHighHighHigh != null)
                            {
                                node = ChildHighHighHigh.FindCoincidentNode(location, tol);
                                if (node != null)
                                    return node;
                            }
                        if (pt.X > XMid || XMid - pt.X <= tol)
                        {
                            // The last octant's result is returned directly. If it finds nothing,
                            // it returns null, just as the final return does.
                            if (ChildLowHighHigh != null)
                                return ChildLowHighHigh.FindCoincidentNode(location, tol);
                        }
                    }
                }
            }
            return null;
        }
        /// <summary>
        /// Works like FindCoincidentNode but uses xyTol for X and Y and zTol for Z, both in the
        /// coincidence test and when deciding which halves lie close enough to a midplane to be
        /// searched.
        /// </summary>
        internal TreeNode<TItem, TLocation> FindNearNode(TLocation location, double xyTol, double zTol)
        {
            for(int i=0; i<Nodes.Count; i++)
            {
                TreeNode<TItem, TLocation> tn = Nodes[i];
                if (tn.vertex.Coincident(location, xyTol, zTol))
                    return tn;
            }
            if (HasChildren)
            {
                Point3d pt = location.Location;
                // Both Z halves are searched when the point is within zTol of ZMid. For example,
                // ZMid 10, zTol 0.2 and Z 10.1 search the low and the high octants.
                if (pt.Z <= ZMid || pt.Z - ZMid <= zTol)
                {
                    if (pt.Y <= YMid || pt.Y - YMid <= xyTol)
                    {
                        if (pt.X <= XMid || pt.X - XMid <= xyTol)
                            if (ChildLowLowLow != null)
                            {
                                TreeNode<TItem, TLocation> node = ChildLowLowLow.FindNearNode(location, xyTol, zTol);
                                if (node != null)
                                    return node;
                            }
                        if (pt.X > XMid || XMid - pt.X <= xyTol)
                            if (ChildHighLowLow != null)
                            {
                                TreeNode<TItem, TLocation> node = ChildHighLowLow.FindNearNode(location, xyTol, zTol);
                                if (node != null)
                                    return node;
                            }
                    }
                    if (pt.Y > YMid || YMid - pt.Y <= xyTol)
                    {
                        if (pt.X <= XMid || pt.X - XMid <= xyTol)
                            if (ChildHighHighLow != null)
                            {
                                TreeNode<TItem, TLocation> node = ChildHighHighLow.FindNearNode(location, xyTol, zTol);
                                if (node != null)
                                    return node;
                            }
                        if (pt.X > XMid || XMid - pt.X <= xyTol)
                            if (ChildLowHighLow != null)
                            {
                                TreeNode<TItem, TLocation> node = ChildLowHighLow.FindNearNode(location, xyTol, zTol);
                                if (node != null)
                                    return node;
                            }
                    }
                }
                if (pt.Z > ZMid || ZMid - pt.Z <= zTol)
                {
                    if (pt.Y <= YMid || pt.Y - YMid <= xyTol)
                    {
                        if (pt.X <= XMid || pt.X - XMid <= xyTol)
                            if (ChildLowLowHigh != null)
                            {
                                TreeNode<TItem, TLocation> node = ChildLowLowHigh.FindNearNode(location, xyTol, zTol);
                                if (node != null)
                                    return node;
                            }
                        if (pt.X > XMid || XMid - pt.X <= xyTol)
                            if (ChildHighLowHigh != null)
                            {
                                TreeNode<TItem, TLocation> node = ChildHighLowHigh.FindNearNode(location, xyTol, zTol);
                                if (node != null)
                                    return node;
                            }
                    }
                    if (pt.Y > YMid || YMid - pt.Y <= xyTol)
                    {
                        if (pt.X <= XMid || pt.X - XMid <= xyTol)
                            if (ChildHighHighHigh != null)
                            {
                                TreeNode<TItem, TLocation> node = ChildHighHighHigh.FindNearNode(location, xyTol, zTol);
                                if (node != null)
                                    return node;
                            }
                        if (pt.X > XMid || XMid - pt.X <= xyTol)
                        {
                            // As in FindCoincidentNode, the last octant's result is returned
                            // directly, so null means no match was found anywhere.
                            if (ChildLowHighHigh != null)
                                return ChildLowHighHigh.FindNearNode(location, xyTol, zTol);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every node under this branch whose location lies inside b, with b's faces
        /// included. Branches whose stored box does not overlap b are skipped along with their
        /// whole subtree.
        /// </summary>
        internal List<TreeNode<TItem, TLocation>> GetNodesInBox(BoundingBox b)
        {
            List<TreeNode<TItem, TLocation>> found = new List<TreeNode<TItem, TLocation>>();
            // When b is fully inside this branch's box, overlap is certain and the intersection
            // step is skipped.
            if(!bb.Contains(b, false))
            {
                // An invalid intersection means the boxes do not overlap, so neither this branch
                // nor its children can hold a match.
                BoundingBox t = BoundingBox.Intersection(bb, b);
                if (!t.IsValid)
                    return found;
            }
            // Each node is still tested on its own, because overlapping boxes do not mean every
            // node inside this branch lies in b.
            foreach (TreeNode<TItem, TLocation> tn in this.Nodes)
            {
                Point3d p = tn.vertex.Location;
                if (b.Contains(p, false))
                    found.Add(tn);
            }
            // Children are visited without checking their bounds here. Each child applies its own
            // box test on entry.
            if(HasChildren)
            {
                if (ChildLowLowLow != null)
                    found.AddRange(ChildLowLowLow.GetNodesInBox(b));
                if (ChildHighLowLow != null)
                    found.AddRange(ChildHighLowLow.GetNodesInBox(b));
                if (ChildHighHighLow != null)
                    found.AddRange(ChildHighHighLow.GetNodesInBox(b));
                if (ChildLowHighLow != null)
                    found.AddRange(ChildLowHighLow.GetNodesInBox(b));
                if (ChildLowLowHigh != null)
                    found.AddRange(ChildLowLowHigh.GetNodesInBox(b));
                if (ChildHighLowHigh != null)
                    found.AddRange(ChildHighLowHigh.GetNodesInBox(b));
                if (ChildHighHighHigh != null)
                    found.AddRange(ChildHighHighHigh.GetNodesInBox(b));
                if (ChildLowHighHigh != null)
                    found.AddRange(ChildLowHighHigh.GetNodesInBox(b));
            }
            return found;
        }
    }
}
