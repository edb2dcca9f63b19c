/*
 * Holds the assembly version string and a load-priority hook whose PriorityLoad returns Proceed
 * every time Grasshopper calls it.
 */
namespace ZenviNia
{
    #region GHassemblyInfo
    internal class ggAssemblyInfo
    {
        internal static string mVersion = "25.6.11.8";
    }
    #endregion

    #region priority
    public class priority : Grasshopper.Kernel.GH_AssemblyPriority
    {
        public override Grasshopper.Kernel.GH_LoadingInstruction PriorityLoad()
        {
            return Grasshopper.Kernel.GH_LoadingInstruction.Proceed;
        }
    }
    #endregion

}
