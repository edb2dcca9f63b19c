/*
 * Declares an enum whose three members X, Y and Z take the values 0, 1 and 2.
 */
namespace ZenviNia.Structure
{
    public enum CARTAXIS { X, Y, Z }
}
