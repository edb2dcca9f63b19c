/*
 * Loads the ZenviNia assembly the way Rhino would and keeps its plug-in, load result, one document
 * and a table of its commands; GrasshopperHost reads PlugInAssembly from it. The table is filled
 * while loading, so Start comes before RunCommand. RunCommand runs a command interactively against
 * the shared Document and gives file dialogs an answer only while that command runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;

namespace ZenviNiaHost
{
  /// <summary>
  /// Plays Rhino for the plug-in: loads the ZenviNia assembly and its PlugIn subclass as Rhino does
  /// (static data, LoadTime, OnLoad), registers its commands by EnglishName, and runs them against
  /// a document.
  /// </summary>
  public class RhinoHost
  {
    public Assembly PlugInAssembly { get; private set; }
    public PlugIn PlugIn { get; private set; }
    public LoadReturnCode LoadResult { get; private set; }
    public RhinoDoc Document { get; } = new RhinoDoc();
    /// <summary>
    /// Names match without regard to case; two commands with the same EnglishName leave only the
    /// later one.
    /// </summary>
    public Dictionary<string, Command> Commands { get; } = new Dictionary<string, Command>(StringComparer.OrdinalIgnoreCase);

    public static RhinoHost Start()
    {
      var host = new RhinoHost();
      host.Load(Assembly.Load("ZenviNia"));
      return host;
    }

    void Load(Assembly assembly)
    {
      PlugInAssembly = assembly;
      var types = assembly.GetTypes();
      // First throws when the assembly has no concrete PlugIn subclass; only the first one found
      // is used.
      var plugInType = types.First(t => typeof(PlugIn).IsAssignableFrom(t) && !t.IsAbstract);
      PlugIn = (PlugIn)Activator.CreateInstance(plugInType);
      var guid = assembly.GetCustomAttribute<System.Runtime.InteropServices.GuidAttribute>();
      // The assembly's Guid attribute takes precedence over the type's GUID.
      PlugIn.RegisterPlugInInfo(new PlugInInfo(guid == null ? plugInType.GUID : new Guid(guid.Value), assembly.GetName().Version.ToString()));
      // Load runs only for AtStartup plug-ins; otherwise LoadResult keeps its default value.
      if (PlugIn.LoadTime == PlugInLoadTime.AtStartup)
      {
        string error = "";
        LoadResult = PlugIn.Load(ref error);
        RhinoApp.WriteLine("Loaded " + plugInType.Name + ": " + LoadResult + (string.IsNullOrEmpty(error) ? "" : " " + error));
      }
      foreach (var t in types.Where(t => typeof(Command).IsAssignableFrom(t) && !t.IsAbstract))
      {
        var command = (Command)Activator.CreateInstance(t);
        string id;
        // A command whose Id throws still gets registered, with the error text in place of its id.
        try { id = command.Id.ToString(); }
        catch (Exception e) { id = "unreadable id (" + e.Message + ")"; }
        Commands[command.EnglishName] = command;
        RhinoApp.WriteLine("Registered command " + command.EnglishName + " " + id);
      }
    }

    /// <summary>Runs a command by name; an error it throws is printed and the host goes on.</summary>
    public Result RunCommand(string name, string fileForDialogs = null)
    {
      if (!Commands.TryGetValue(name, out var command))
      {
        RhinoApp.WriteLine("Unknown command: " + name);
        return Result.UnknownCommand;
      }
      // A null answer makes the dialog cancel; the finally clears it so a later command never sees
      // this file, even after a failure.
      Rhino.UI.OpenFileDialog.HostAnswer = fileForDialogs;
      Result result;
      try { result = command.Run(Document, RunMode.Interactive); }
      catch (Exception e)
      {
        // Errors from reflection calls are unwrapped so the printed type and message are the
        // command's own.
        var inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
        RhinoApp.WriteLine("Command " + name + " error: " + inner.GetType().Name + ": " + inner.Message);
        result = Result.Failure;
      }
      finally { Rhino.UI.OpenFileDialog.HostAnswer = null; }
      RhinoApp.WriteLine(name + ": " + result);
      return result;
    }
  }
}
