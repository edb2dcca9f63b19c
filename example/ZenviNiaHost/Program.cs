using System;

namespace ZenviNiaHost
{
  /// <summary>
  /// ZenviNiaHost COMMAND [file]   runs a Rhino command of the plug-in (a file dialog picks file, else it is cancelled)
  /// </summary>
  public static class Program
  {
    [STAThread]
    public static int Main(string[] args)
    {
      if (args.Length == 0)
      {
        Console.WriteLine("usage: ZenviNiaHost COMMAND [file]");
        return 2;
      }
      var host = RhinoHost.Start();
      var result = host.RunCommand(args[0], args.Length > 1 ? args[1] : null);
      return result == Rhino.Commands.Result.UnknownCommand ? 1 : 0;
    }
  }
}
