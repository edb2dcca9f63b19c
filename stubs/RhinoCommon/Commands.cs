// Stand-in for RhinoCommon (Rhino's API): commands, the application's output (to standard output) and host utilities.
using System;
using System.Collections.Generic;

namespace Rhino.Commands
{
  public enum Result { Success = 0, Cancel = 1, Nothing = 2, Failure = 3, UnknownCommand = 4, CancelModalLoop = 5, ExitRhino = 0xFFFFFFF }
  public enum RunMode { Interactive = 0, Scripted = 1 }

  public abstract class Command
  {
    public virtual Guid Id => GetType().GUID;
    public abstract string EnglishName { get; }
    public virtual string LocalName => EnglishName;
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
    static readonly Dictionary<string, object> plugInObjects = new Dictionary<string, object>();
    public static void Write(string message) => Console.Out.Write(message);
    public static void Write(string format, object arg0) => Console.Out.Write(format, arg0);
    public static void WriteLine(string message) => Console.Out.WriteLine(message);
    public static void WriteLine() => Console.Out.WriteLine();
    public static void WriteLine(string format, params object[] args) => Console.Out.WriteLine(format, args);
    /// <summary>No main window: modal dialogs are shown without an owner.</summary>
    public static System.Windows.Forms.IWin32Window MainApplicationWindow => null;
    public static IntPtr MainWindowHandle() => IntPtr.Zero;
    /// <summary>The host registers a plug-in's scripting object here under the plug-in's name.</summary>
    public static void SetPlugInObject(string pluginName, object value) => plugInObjects[pluginName] = value;
    public static object GetPlugInObject(string pluginName) => plugInObjects.TryGetValue(pluginName, out var o) ? o : null;
    public static object GetPlugInObject(Guid pluginId) => null;
  }
}

namespace Rhino.Runtime
{
  public static class HostUtils
  {
    public static bool RunningOnOSX => Environment.OSVersion.Platform == PlatformID.MacOSX;
    public static bool RunningOnWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;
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
