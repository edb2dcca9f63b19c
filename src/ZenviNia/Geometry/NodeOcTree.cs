/*
 * Specializes the generic octree to integer keys at point locations, wrapping each Point3d in a
 * PointLocation before calling the base class's insert and search routines. NextIndex records the
 * highest key handed to AddPoint, and AddPoints builds on it to number only points not already
 * present within Tolerance. GetPoints walks the branches recursively and GetPointsInBox asks the
 * root, so both return plain points without their keys.
 */
using System.Collections.Generic;
using System.Linq;

using Rhino;
using Rhino.Geometry;

namespace ZenviNia.Geometry
{
    public class NodeOctree : OcTree<int, PointLocation>
    {
        /// <summary>
        /// Highest key passed to AddPoint so far; starts at 0 and is never lowered.
        /// </summary>
        internal int NextIndex;
        public NodeOctree(double tol)
            : base(tol)
        { }
        public NodeOctree(double tol, BoundingBox bb)
            : base(tol, bb)
        { }
        
        internal NodeOctree(double tol, int maxLeafCount, Point3d pt0, Point3d pt1) 
            : base(tol, maxLeafCount, pt0, pt1)
        { }

        internal TreeNode<int, PointLocation> AddPoint(int val, Point3d pt)
        {
            TreeNode<int, PointLocation> node = new TreeNode<int, PointLocation>(val, new PointLocation(pt));
            // Raises NextIndex to val; the body runs at most once, since after it val no longer
            // exceeds NextIndex.
            while (val > NextIndex)
                NextIndex = val;
            AddNode(node);
            return node;
        }

        /// <summary>
        /// Same search as FindPointWithTolerance at the tree's own Tolerance.
        /// </summary>
        internal TreeNode<int, PointLocation> FindPoint(Point3d pt)
        {
            return FindWithTolerance(new PointLocation(pt), Tolerance);
        }
        internal TreeNode<int, PointLocation> FindPointInRange(Point3d pt, double xyTol, double zTol)
        {
            return FindInRange(new PointLocation(pt), xyTol, zTol);
        }
        internal TreeNode<int, PointLocation> FindPointWithTolerance(Point3d pt,  double tol)
        {
            return FindWithTolerance(new PointLocation(pt), tol);
        }
        /// <summary>
        /// Adds only points that have no existing node within Tolerance, so duplicates collapse to
        /// one entry. The first point of an empty tree takes NextIndex; any other new point takes the
        /// key after NextIndex, the highest key seen.
        /// </summary>
        internal void AddPoints(IEnumerable<Point3d> pts)
        {
            foreach(Point3d pt in pts)
            {
                PointLocation pl = new PointLocation(pt);
                // Same search as FindPoint, at the tree's own Tolerance.
                TreeNode<int, PointLocation> test = FindPointWithTolerance(pl.Location, Tolerance);
                if (null == test)
                {
                    // Example: in a fresh tree with NextIndex 0, points A, B and a copy of A
                    // within Tolerance give A key 0, B key 1, and the copy no node.
                    bool empty = mRoot == null || (!mRoot.HasChildren && mRoot.Nodes.Count == 0);
                    AddPoint(empty ? NextIndex : NextIndex + 1, pl.Location);
                }
            }
        }
        internal List<Point3d> GetPoints()
        {
            return GetPoints(mRoot);
        }
        private List<Point3d> GetPoints(OcTreeBranch<int, PointLocation> branch)
        {
            List<Point3d> result = new List<Point3d>();
            // A branch with children contributes only through its non-null child slots, visited in
            // this fixed order, which sets the order of the result; its own Nodes are read only
            // when it is a leaf.
            if (branch.HasChildren)
            {
                if (null != branch.ChildLowLowLow)
                    result.AddRange(GetPoints(branch.ChildLowLowLow));
                if (null != branch.ChildHighLowLow)
                    result.AddRange(GetPoints(branch.ChildHighLowLow));
                if (null != branch.ChildHighHighLow)
                    result.AddRange(GetPoints(branch.ChildHighHighLow));
                if (null != branch.ChildLowHighLow)
                    result.AddRange(GetPoints(branch.ChildLowHighLow));
                if (null != branch.ChildLowLowHigh)
                    result.AddRange(GetPoints(branch.ChildLowLowHigh));
                if (null != branch.ChildHighLowHigh)
                    result.AddRange(GetPoints(branch.ChildHighLowHigh));
                if (null != branch.ChildHighHighHigh)
                    result.AddRange(GetPoints(branch.ChildHighHighHigh));
                if (null != branch.ChildLowHighHigh)
                    result.AddRange(GetPoints(branch.ChildLowHighHigh));
            }
            else
            {
                result.AddRange(branch.Nodes.Select(x => x.vertex.Location));
            }
            return result;
        }
        internal List<Point3d> GetPointsInBox(BoundingBox bb)
        {
            if (mRoot == null)
                return new List<Point3d>();
            // An empty tree yields an empty list; otherwise the root collects the nodes and only
            // their locations are kept.
            return mRoot.GetNodesInBox(bb).ConvertAll(x => x.vertex.Location).ToList();
        }
    }
}
