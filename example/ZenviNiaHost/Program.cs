using System;
using System.Linq;

namespace ZenviNiaHost
{
  /// <summary>
  /// ZenviNiaHost COMMAND [file]   runs a Rhino command of the plug-in (a file dialog picks file, else it is cancelled)
  /// ZenviNiaHost gh COMPONENT [name=value …] [--load file] [--menu "item"] [--save file]
  ///                               solves a Grasshopper component of the plug-in (see GrasshopperHost.Run)
  /// ZenviNiaHost FILE.ifc          reads an IFC file (.ifc, .ifczip, .ifcxml) and prints what it holds
  /// ZenviNiaHost karamba FILE.ifc  imports the file's structural analysis model into Karamba (telviRa.importKarambaIFC)
  ///                               and prints the seven lists, or "No model" when the licence check refuses
  /// ZenviNiaHost dstv FILE         imports a DSTV file's structural model into Karamba (telviRaDSTV.importKarambaDSTV), printed as above
  /// ZenviNiaHost profile TEXT      converts an IFC profile (STEP line, JSON or XML) into a Karamba cross section
  ///                               at the document's units (telviRa.Convert)
  /// </summary>
  public static class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      if (args.Length == 0)
      {
        Console.WriteLine("usage: ZenviNiaHost COMMAND [file] | ZenviNiaHost FILE.ifc | ZenviNiaHost karamba FILE.ifc | ZenviNiaHost dstv FILE | ZenviNiaHost profile TEXT | ZenviNiaHost gh COMPONENT [name=value ...] [--load file] [--menu \"item\"] [--save file]");
        return 2;
      }
      var host = RhinoHost.Start();
      if (args[0] == "gh")
        return GrasshopperHost.Start(host).Run(args.Skip(1).ToArray());
      if (args[0] == "karamba" && args.Length > 1)
        return KarambaReport.Print(ZenviNia.telviRa.importKarambaIFC(args[1]));
      if (args[0] == "dstv" && args.Length > 1)
        return KarambaReport.Print(ZenviNia.telviRaDSTV.importKarambaDSTV(args[1]));
      if (args[0] == "profile" && args.Length > 1)
      {
        try { return KarambaReport.PrintSection(ZenviNia.telviRa.Convert(args[1])); }
        catch (Exception e) when (e is FormatException || e is Newtonsoft.Json.JsonException || e is System.Xml.XmlException)
        {
          Console.WriteLine("Error: " + e.Message);
          return 1;
        }
      }
      if (IfcReport.IsIfcFile(args[0]))
        return IfcReport.Print(args[0]) ? 0 : 1;
      var result = host.RunCommand(args[0], args.Length > 1 ? args[1] : null);
      return result == Rhino.Commands.Result.UnknownCommand ? 1 : 0;
    }
  }
}
