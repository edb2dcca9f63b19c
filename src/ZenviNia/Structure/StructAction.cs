/*
 * Holds six doubles (x, y, z, xx, yy, zz) in a mutable struct, filled all at once by its
 * constructor.
 */
namespace ZenviNia.Structure
{
    public struct StructAction
    {
        public double x;
        public double y;
        public double z;
        public double xx;
        public double yy;
        public double zz;
        public StructAction(double x, double y, double z, double xx, double yy, double zz)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.xx = xx;
            this.yy = yy;
            this.zz = zz;
        }
        /// <summary>
        /// Builds a new struct with the same six values.
        /// </summary>
        public StructAction Duplicate()
        {
            return new StructAction(x, y, z, xx, yy, zz);
        }
    }
}
