/*
 * Stores items under comparable keys at point locations in an octree. Its root branch either comes
 * from a constructor or is built by the first AddNode as a cube of side 2 × mInitHalfWidth around
 * that point. AddNode is the only path that grows the tree: for a point outside the root, it
 * either refits a leaf root that still has room or stacks new parent branches over the root until
 * the point fits, then inserts into the root. The Find methods and FindAllWithin return null or an
 * empty list when there is no root and otherwise delegate to it, using Tolerance unless the caller
 * passes its own limits.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
    /// <summary>
    /// TItem is each node's key and must be comparable; each node's position is read as
    /// vertex.Location.
    /// </summary>
    public class OcTree<TItem, TLocation> where TItem: IComparable where TLocation : NodeGeometry<TLocation>
    {
        /// <summary>
        /// Null until a constructor builds it or AddNode meets its first point; the derived
        /// NodeOctree reads it directly.
        /// </summary>
        protected OcTreeBranch<TItem, TLocation> mRoot = null;
        /// <summary>
        /// Every constructor passes through the one-argument constructor, which overwrites this
        /// with a value of at least 1e-8.
        /// </summary>
        internal double Tolerance = 0.00000001;
        /// <summary>
        /// Node count a branch may hold before it splits. The internal constructor overwrites it
        /// with its maxLeafCount argument.
        /// </summary>
        internal int MaxLeafCount = 20;

        /// <summary>
        /// Half the side of the cube AddNode builds around the first point when there is no root: a
        /// point at the origin gets a root from -50 to 50 on each axis.
        /// </summary>
        protected double mInitHalfWidth = 50;

        public OcTree(double tol)
        {
            // A zero or negative tol becomes 1e-8.
            Tolerance = Math.Max(0.00000001, tol);
        }
        public OcTree(double tol, BoundingBox bb)
            : this(tol)
        {
            // An invalid box, or one whose X or Y extent is within 10 × tol, leaves mRoot null so
            // AddNode builds its default cube later; a flat Z extent is accepted.
            if (!bb.IsValid)
                return;

            Vector3d v = bb.Diagonal;
            if (Math.Abs(v.X) <= 10 * tol)
                return;
            if (Math.Abs(v.Y) <= 10 * tol)
                return;
            mRoot = new OcTreeBranch<TItem, TLocation>(bb.Min.X, bb.Max.X, bb.Min.Y, bb.Max.Y, bb.Min.Z, bb.Max.Z);
        }
        
        internal OcTree(double tol, int maxLeafCount, Point3d pt0, Point3d pt1) 
            : this(tol)
        {
            MaxLeafCount = maxLeafCount;

            // Reorders the corners so p0 holds every minimum and p1 every maximum, whichever order
            // the arguments came in.
            Point3d p0 = new Point3d(Math.Min(pt0.X, pt1.X), Math.Min(pt0.Y, pt1.Y), Math.Min(pt0.Z, pt1.Z));
            Point3d p1 = new Point3d(Math.Max(pt0.X, pt1.X), Math.Max(pt0.Y, pt1.Y), Math.Max(pt0.Z, pt1.Z));
            double x = Math.Abs(p0.X - p1.X);
            double y = Math.Abs(p0.Y - p1.Y);
            double z = Math.Abs(p0.Z - p1.Z);
            // Pads each extent below tol using the others: if all three are flat, the result is a
            // cube of side 10 × tol at p0; a single non-flat extent is copied to both flat axes; a
            // single flat axis takes the smaller of the other two. Example: corners (0,0,0) and
            // (4,0,2) give x 4, y 0, z 2, so p1.Y grows by 2 and the root spans 4 × 2 × 2.
            if (x < tol)
            {
                if (y < tol)
                {
                    if(z < tol)
                        p1 = p0 + new Vector3d(10 * tol, 10 * tol, 10 * tol);
                    else
                    {
                        p1.X += z;
                        p1.Y += z;
                    }
                }
                else
                {
                    if (z < tol)
                    {
                        p1.X += y;
                        p1.Z += y;
                    }
                    else
                        p1.X += Math.Min(y, z);
                }
            }
            else if (y < tol)
            {
                if(z < tol)
                {
                    p1.Y += x;
                    p1.Z += x;
                }
                else
                    p1.Y += Math.Min(x, z);
            }
            else if(z < tol)
                p1.Z += Math.Min(x, y);
            mRoot = new OcTreeBranch<TItem, TLocation>(p0.X, p1.X, p0.Y, p1.Y, p0.Z, p1.Z);
        }
        internal void AddNode(TreeNode<TItem, TLocation> Node)
        {
            Point3d NodePt = Node.vertex.Location;
            double PtX = NodePt.X;
            double PtY = NodePt.Y;
            double PtZ = NodePt.Z;
            // First node with no root: the root becomes a cube of side 2 × mInitHalfWidth centered
            // on the point, and the node goes straight in.
            if (mRoot == null)
            {
                double minX = PtX - mInitHalfWidth;
                double maxX= PtX + mInitHalfWidth;
                double minY = PtY - mInitHalfWidth;
                double maxY = PtY + mInitHalfWidth;
                double minZ = PtZ - mInitHalfWidth;
                double maxZ = PtZ + mInitHalfWidth;
                mRoot = new OcTreeBranch<TItem, TLocation>(minX, maxX, minY, maxY, minZ, maxZ);
                mRoot.Insert(Node, Tolerance, MaxLeafCount);
            }
            else if (!mRoot.Contains(NodePt, Tolerance))
            {
                // A root that has children or is already full is not rebounded; it is wrapped in
                // larger parents instead, while a leaf root with room takes the refit path below.
                if (mRoot.HasChildren || mRoot.Nodes.Count >= MaxLeafCount)
                {
                    // Each pass replaces the root with a parent that doubles every extent. An axis
                    // grows downward when the point is at, below or within Tolerance above its
                    // minimum, and upward otherwise. Z is tested first, then Y, then X, and the
                    // old root is hung in the one child slot fixed for that case. Example: a root
                    // of [0,100] on each axis and a point (250,50,50) take the last branch, giving
                    // [0,200] and then [0,400], whose X range covers 250 after two passes.
                    while (!mRoot.Contains(NodePt, Tolerance))
                    {
                        double mwidth = mRoot.X1 - mRoot.X0;
                        double mheight = mRoot.Y1 - mRoot.Y0;
                        double mdepth = mRoot.Z1 - mRoot.Z0;
                        // A flat Z extent borrows the smaller of the X and Y extents, as the
                        // internal constructor does, so that doubling can reach the point.
                        if (mdepth < Tolerance)
                            mdepth = Math.Min(mwidth, mheight);
                        // Point at or near the bottom in Z: the parent extends Z0 downward by
                        // mdepth.
                        if (PtZ <= mRoot.Z0 || PtZ - mRoot.Z0 <= Tolerance)
                        {
                            if (PtY <= mRoot.Y0 || PtY - mRoot.Y0 <= Tolerance)
                            {
                                if(PtX <= mRoot.X0 || PtX - mRoot.X0 <= Tolerance)
                                {
                                    OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - mwidth, mRoot.X1, mRoot.Y0 - mheight, mRoot.Y1, mRoot.Z0 - mdepth, mRoot.Z1);
                                    parent.ChildLowHighHigh = mRoot;
                                    parent.HasChildren = true;
                                    mRoot = parent;
                                }
                                else
                                {
                                    OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + mwidth, mRoot.Y0 - mheight, mRoot.Y1, mRoot.Z0 - mdepth, mRoot.Z1);
                                    parent.ChildHighHighHigh = mRoot;
                                    parent.HasChildren = true;
                                    mRoot = parent;
                                }
                            }
                            else
                            {
                                if(PtX <= mRoot.X0 || PtX - mRoot.X0 <= Tolerance)
                                {
                                    OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - mwidth, mRoot.X1, mRoot.Y0, mRoot.Y1 + mheight, mRoot.Z0 - mdepth, mRoot.Z1);
                                    parent.ChildHighLowHigh = mRoot;
                                    parent.HasChildren = true;
                                    mRoot = parent;
                                }
                                else
                                {
                                    OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + mwidth, mRoot.Y0, mRoot.Y1 + mheight, mRoot.Z0 - mdepth, mRoot.Z1);
                                    parent.ChildLowLowHigh = mRoot;
                                    parent.HasChildren = true;
                                    mRoot = parent;
                                }
                            }
                        }
                        else if (PtZ > mRoot.Z1)
                        {
                            if (PtY <= mRoot.Y0 || PtY - mRoot.Y0 <= Tolerance)
                            {
                                if (PtX <= mRoot.X0 || PtX - mRoot.X0 <= Tolerance)
                                {
                                    OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - mwidth, mRoot.X1, mRoot.Y0 - mheight, mRoot.Y1, mRoot.Z0, mRoot.Z1 + mdepth);
                                    parent.ChildLowHighLow = mRoot;
                                    parent.HasChildren = true;
                                    mRoot = parent;
                                }
                                else
                                {
                                    OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + mwidth, mRoot.Y0 - mheight, mRoot.Y1, mRoot.Z0, mRoot.Z1 + mdepth);
                                    parent.ChildHighHighLow = mRoot;
                                    parent.HasChildren = true;
                                    mRoot = parent;
                                }
                            }
                            else
                            {
                                if (PtX <= mRoot.X0 || PtX - mRoot.X0 <= Tolerance)
                                {
                                    OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - mwidth, mRoot.X1, mRoot.Y0, mRoot.Y1 + mheight, mRoot.Z0, mRoot.Z1 + mdepth);
                                    parent.ChildHighLowLow = mRoot;
                                    parent.HasChildren = true;
                                    mRoot = parent;
                                }
                                else
                                {
                                    OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + mwidth, mRoot.Y0, mRoot.Y1 + mheight, mRoot.Z0, mRoot.Z1 + mdepth);
                                    parent.ChildLowLowLow = mRoot;
                                    parent.HasChildren = true;
                                    mRoot = parent;
                                }
                            }
                        }
                        else if (PtY <= mRoot.Y0 || PtY - mRoot.Y0 <= Tolerance)
                        {
                            if (PtX <= mRoot.X0 || PtX - mRoot.X0 <= Tolerance)
                            {
                                OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - mwidth, mRoot.X1, mRoot.Y0 - mheight, mRoot.Y1, mRoot.Z0, mRoot.Z1 + mdepth);
                                parent.ChildLowHighLow = mRoot;
                                parent.HasChildren = true;
                                mRoot = parent;
                            }
                            else
                            {
                                OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + mwidth, mRoot.Y0 - mheight, mRoot.Y1, mRoot.Z0, mRoot.Z1 + mdepth);
                                parent.ChildHighHighLow = mRoot;
                                parent.HasChildren = true;
                                mRoot = parent;
                            }
                        }
                        else if (PtY > mRoot.Y1)
                        {
                            if (PtX <= mRoot.X0 || PtX - mRoot.X0 <= Tolerance)
                            {
                                OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - mwidth, mRoot.X1, mRoot.Y0, mRoot.Y1 + mheight, mRoot.Z0, mRoot.Z1 + mdepth);
                                parent.ChildHighLowLow = mRoot;
                                parent.HasChildren = true;
                                mRoot = parent;
                            }
                            else
                            {
                                OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + mwidth, mRoot.Y0, mRoot.Y1 + mheight, mRoot.Z0, mRoot.Z1 + mdepth);
                                parent.ChildLowLowLow = mRoot;
                                parent.HasChildren = true;
                                mRoot = parent;
                            }
                        }
                        else if (PtX <= mRoot.X0|| PtX - mRoot.X0 <= Tolerance)
                        {
                            OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0 - mwidth, mRoot.X1, mRoot.Y0, mRoot.Y1 + mheight, mRoot.Z0, mRoot.Z1 + mdepth);
                            parent.ChildHighLowLow = mRoot;
                            parent.HasChildren = true;
                            mRoot = parent;
                        }
                        else
                        {
                            OcTreeBranch<TItem, TLocation> parent = new OcTreeBranch<TItem, TLocation>(mRoot.X0, mRoot.X1 + mwidth, mRoot.Y0, mRoot.Y1 + mheight, mRoot.Z0, mRoot.Z1 + mdepth);
                            parent.ChildLowLowLow = mRoot;
                            parent.HasChildren = true;
                            mRoot = parent;
                        }
                    }
                    // The new root is marked as having children before the node is inserted into
                    // it.
                    mRoot.HasChildren = true;
                    mRoot.Insert(Node, Tolerance, MaxLeafCount);
                }
                else
                {
                    // Leaf root with room: its bounds are replaced by the box around its nodes and
                    // the new point, inflated on every side by a tenth of that box's diagonal.
                    // Example: an existing node at (0,0,0) and a new point at (3,4,0) give a
                    // diagonal of length 5, so the root becomes [-0.5,3.5] × [-0.5,4.5] ×
                    // [-0.5,0.5].
                    BoundingBox bb = BoundingBox.Empty;
                    bb.Union(NodePt);
                    foreach (TreeNode<TItem, TLocation> existing in mRoot.Nodes)
                        bb.Union(existing.vertex.Location);
                    Vector3d v = bb.Diagonal;
                    bb.Inflate(v.Length / 10);
                    mRoot.Initialize(bb.Min.X, bb.Max.X, bb.Min.Y, bb.Max.Y, bb.Min.Z, bb.Max.Z);
                    mRoot.Insert(Node, Tolerance, MaxLeafCount);
                }
            }
            else
                mRoot.Insert(Node, Tolerance, MaxLeafCount);
        }

        /// <summary>
        /// Replaces depths with a new list and has the root fill it alongside the boxes; the root
        /// must exist, as mRoot is used without a null check.
        /// </summary>
        internal List<Box> GetBoxes(ref List<int> depths, bool includeLeaveType)
        {
            List<Box> result = new List<Box>();
            depths = new List<int>();
            mRoot.CollectBoxes(ref result, ref depths, includeLeaveType);
            return result;
        }
        /// <summary>
        /// Looks for a node that coincides with location within the tree's Tolerance. Returns null
        /// when the tree is empty.
        /// </summary>
        internal TreeNode<TItem, TLocation> Find(TLocation location)
        {
            if (mRoot != null)
                return mRoot.FindCoincidentNode(location, Tolerance);
            else
                return null;
        }
        /// <summary>
        /// Searches with separate limits, xyTol for the horizontal coordinates and zTol for height,
        /// instead of one tolerance.
        /// </summary>
        internal TreeNode<TItem, TLocation> FindInRange(TLocation location, double xyTol, double zTol)
        {
            if (mRoot != null)
                return mRoot.FindNearNode(location, xyTol, zTol);
            else
                return null;
        }
        /// <summary>
        /// Same as Find but with a caller-given tolerance in place of Tolerance.
        /// </summary>
        internal TreeNode<TItem, TLocation> FindWithTolerance(TLocation location, double tol)
        {
            if (mRoot != null)
                return mRoot.FindCoincidentNode(location, tol);
            else
                return null;
        }
        /// <summary>
        /// Collects the nodes the root reports between heights z0 and z1, with Tolerance passed
        /// along; an empty tree gives an empty list.
        /// </summary>
        internal List<TreeNode<TItem, TLocation>> FindAllWithin(double z0, double z1)
        {
            if (mRoot == null)
                return new List<TreeNode<TItem, TLocation>>();
            else 
                return mRoot.FindInZRange(z0, z1, Tolerance);
        }
        /// <summary>
        /// A null node, or one whose location lies outside the root's bounds, is ignored; a
        /// non-null node needs an existing root, since mRoot is used without a null check.
        /// </summary>
        internal void RemoveNode(TreeNode<TItem, TLocation> Node)
        {
            if (Node != null && mRoot.Contains(Node.vertex.Location, Tolerance))
                mRoot.Remove(Node, Tolerance);
        }
    }
}
