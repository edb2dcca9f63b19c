// Stand-in for RhinoCommon (Rhino's API): commands, the application's output (to standard output) and host utilities.
using System;

namespace Rhino.Commands
{
  public enum Result { Success = 0, Cancel = 1, Failure = 3, UnknownCommand = 4 }
  public enum RunMode { Interactive = 0 }

  public abstract class Command
  {
    public virtual Guid Id => GetType().GUID;
    public abstract string EnglishName { get; }
    protected abstract Result RunCommand(RhinoDoc doc, RunMode mode);
    /// <summary>What Rhino does when the user types the command's name.</summary>
    public Result Run(RhinoDoc doc, RunMode mode) => RunCommand(doc, mode);
  }
}

namespace Rhino
{
  /// <summary>The application: what it prints goes to standard output.</summary>
  public static class RhinoApp
  {
    public static void Write(string message) => Console.Out.Write(message);
    public static void WriteLine(string message) => Console.Out.WriteLine(message);
    /// <summary>No main window: modal dialogs are shown without an owner.</summary>
    public static System.Windows.Forms.IWin32Window MainApplicationWindow => null;
    /// <summary>A plug-in's scripting object: no plug-in loaded here offers one (PlugIn has no GetPlugInObject to override), so none is found.</summary>
    public static object GetPlugInObject(string pluginName) => null;
  }
}

namespace Rhino.Runtime
{
  public static class HostUtils
  {
    public static bool RunningOnOSX => Environment.OSVersion.Platform == PlatformID.MacOSX;
    /// <summary>This host is Rhino itself, never Rhino.Inside another program.</summary>
    public static bool RunningAsRhinoInside => false;
    public static void GetCurrentProcessInfo(out string processName, out Version processVersion)
    {
      var p = System.Diagnostics.Process.GetCurrentProcess();
      processName = p.ProcessName;
      processVersion = typeof(HostUtils).Assembly.GetName().Version;
    }
    public static void DisplayOleAlerts(bool display) { }
  }
}
