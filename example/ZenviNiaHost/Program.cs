using System;
using System.Linq;

namespace ZenviNiaHost
{
  /// <summary>
  /// ZenviNiaHost COMMAND [file]   runs a Rhino command of the plug-in (a file dialog picks file, else it is cancelled)
  /// ZenviNiaHost gh COMPONENT [name=value …] [--load file] [--menu "item"] [--save file]
  ///                               solves a Grasshopper component of the plug-in (see GrasshopperHost.Run)
  /// ZenviNiaHost FILE.ifc          reads an IFC file (.ifc, .ifczip, .ifcxml) and prints what it holds
  /// </summary>
  public static class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      if (args.Length == 0)
      {
        Console.WriteLine("usage: ZenviNiaHost COMMAND [file] | ZenviNiaHost FILE.ifc | ZenviNiaHost gh COMPONENT [name=value ...] [--load file] [--menu \"item\"] [--save file]");
        return 2;
      }
      var host = RhinoHost.Start();
      if (args[0] == "gh")
        return GrasshopperHost.Start(host).Run(args.Skip(1).ToArray());
      if (IfcReport.IsIfcFile(args[0]))
        return IfcReport.Print(args[0]) ? 0 : 1;
      var result = host.RunCommand(args[0], args.Length > 1 ? args[1] : null);
      return result == Rhino.Commands.Result.UnknownCommand ? 1 : 0;
    }
  }
}
