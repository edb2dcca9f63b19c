/*
 * Declares two enums numbered from zero, so DIRECTION.ZZ equals 5.
 */
namespace ZenviNia.Structure
{
    public enum STRUCTAXISTYPE { CART, CYL, SPH }
    public enum DIRECTION { X, Y, Z, XX, YY, ZZ }
}
