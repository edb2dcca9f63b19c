/*
 * Abstract base for structural geometry carrying a Mergeable flag, true by default; only the
 * constructor copying another such object carries the source's flag over.
 */
namespace ZenviNia.Structure
{
   public abstract class StructMergeableGeometry : StructObj
   {
      internal bool Mergeable = true;
      protected StructMergeableGeometry() : base() { }
      protected StructMergeableGeometry(IStructObj structObj)
         : base(structObj)
      { }
      protected StructMergeableGeometry(StructMergeableGeometry structObj)
           : base(structObj)
      {
         Mergeable = structObj.Mergeable;
      }
      protected StructMergeableGeometry(int id) : base(id) { }
   }
}
