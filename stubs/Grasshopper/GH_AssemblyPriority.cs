// Stand-in for Grasshopper: the hook a plug-in assembly runs before its components load.
namespace Grasshopper.Kernel
{
  public enum GH_LoadingInstruction { Proceed = 0 }

  public abstract class GH_AssemblyPriority
  {
    public abstract GH_LoadingInstruction PriorityLoad();
  }
}
