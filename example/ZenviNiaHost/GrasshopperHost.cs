using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GH_IO.Serialization;
using Grasshopper.Kernel;
using Rhino;

namespace ZenviNiaHost
{
  /// <summary>
  /// Plays Grasshopper inside the Rhino that RhinoHost plays: loads the libraries installed with it
  /// (Karamba), runs the plug-in's assembly priority, finds its components, and puts one at a time into a
  /// document to give it inputs, solve it, run its menu items and save or read its settings.
  /// </summary>
  public class GrasshopperHost
  {
    public List<Type> ComponentTypes { get; } = new List<Type>();
    public GH_Document Document { get; private set; }

    public static GrasshopperHost Start(RhinoHost rhino)
    {
      var host = new GrasshopperHost();
      Assembly.Load("Karamba");
      var types = rhino.PlugInAssembly.GetTypes();
      foreach (var t in types.Where(t => typeof(GH_AssemblyPriority).IsAssignableFrom(t) && !t.IsAbstract))
      {
        var instruction = ((GH_AssemblyPriority)Activator.CreateInstance(t)).PriorityLoad();
        if (instruction != GH_LoadingInstruction.Proceed)
        {
          RhinoApp.WriteLine("Grasshopper: " + t.Name + " stops loading " + rhino.PlugInAssembly.GetName().Name);
          return host;
        }
      }
      host.ComponentTypes.AddRange(types.Where(t => typeof(GH_Component).IsAssignableFrom(t) && !t.IsAbstract));
      RhinoApp.WriteLine("Grasshopper: " + host.ComponentTypes.Count + " components");
      return host;
    }

    /// <summary>
    /// Creates the component of that class name, Name or NickName (one not hidden first, as Grasshopper's
    /// search shows) in a new, unsaved document; null when there is none.
    /// </summary>
    public GH_Component Create(string name)
    {
      var component = ComponentTypes.Where(t => t.Name == name).Select(t => (GH_Component)Activator.CreateInstance(t)).FirstOrDefault()
        ?? ComponentTypes.Select(t => (GH_Component)Activator.CreateInstance(t))
          .Where(c => Same(c.Name, name) || Same(c.NickName, name)).OrderBy(c => c.Exposure == GH_Exposure.hidden).FirstOrDefault();
      if (component == null)
        return null;
      Document = new GH_Document();
      Document.AddObject(component);
      return component;
    }

    /// <summary>Sets an input by Name or NickName; for a generic input a file path gives the Karamba model written in it.</summary>
    public bool SetInput(GH_Component component, string name, string value)
    {
      var param = component.Params.Input.FirstOrDefault(p => Same(p.Name, name)) ?? component.Params.Input.FirstOrDefault(p => Same(p.NickName, name));
      if (param == null)
        return false;
      param.PersistentData = param.TypeName == "Generic Data" && File.Exists(value) ? new Karamba.GHopper.Models.GH_Model(KarambaModelText.Read(value)) : (object)value;
      return true;
    }

    /// <summary>Solves the component and prints its outputs and runtime messages.</summary>
    public void Solve(GH_Component component)
    {
      component.ComputeData();
      foreach (var output in component.Params.Output)
        RhinoApp.WriteLine(output.Name + ": " + string.Join(", ", output.VolatileData));
      foreach (GH_RuntimeMessageLevel level in Enum.GetValues(typeof(GH_RuntimeMessageLevel)))
        foreach (string message in component.RuntimeMessages(level))
          RhinoApp.WriteLine(level + ": " + message);
    }

    /// <summary>The component's menu as Grasshopper builds it when it opens: each item with its check mark.</summary>
    public string Menu(GH_Component component)
    {
      using (var menu = new ToolStripDropDown())
      {
        component.AppendAdditionalMenuItems(menu);
        return string.Join(" | ", menu.Items.OfType<ToolStripMenuItem>().Select(i => i.Text + (i.Checked ? " [x]" : " [ ]")));
      }
    }

    /// <summary>Clicks the menu item with that text, as a user would; false when there is no such enabled item.</summary>
    public bool RunMenuItem(GH_Component component, string text)
    {
      using (var menu = new ToolStripDropDown())
      {
        component.AppendAdditionalMenuItems(menu);
        var item = menu.Items.OfType<ToolStripMenuItem>().FirstOrDefault(i => Same(i.Text, text) && i.Enabled);
        item?.PerformClick();
        return item != null;
      }
    }

    /// <summary>Saves the component's settings as a document does; the document then has that file path.</summary>
    public void Save(GH_Component component, string path)
    {
      var chunk = new GH_Chunk(component.ComponentGuid.ToString());
      component.Write(chunk);
      File.WriteAllText(path, chunk.Serialize_Xml());
      Document.FilePath = Path.GetFullPath(path);
    }

    /// <summary>Reads the component's settings from a saved document; the document then has that file path.</summary>
    public void Load(GH_Component component, string path)
    {
      component.Read(GH_Chunk.Deserialize_Xml(File.ReadAllText(path)));
      Document.FilePath = Path.GetFullPath(path);
    }

    /// <summary>gh COMPONENT [name=value …] [--load file] [--menu "item"] [--save file]: load, menu, inputs, solve, save.</summary>
    public int Run(string[] args)
    {
      var component = args.Length > 0 ? Create(args[0]) : null;
      if (component == null)
      {
        RhinoApp.WriteLine(args.Length == 0 ? "usage: ZenviNiaHost gh COMPONENT [name=value ...] [--load file] [--menu \"item\"] [--save file]" : "Unknown component: " + args[0]);
        return 1;
      }
      RhinoApp.WriteLine("Component " + component.GetType().Name + " (" + component.Name + ")");
      string load = null, save = null;
      var menus = new List<string>();
      var inputs = new List<string>();
      for (int i = 1; i < args.Length; i++)
      {
        if (args[i] == "--load" && i + 1 < args.Length) load = args[++i];
        else if (args[i] == "--save" && i + 1 < args.Length) save = args[++i];
        else if (args[i] == "--menu" && i + 1 < args.Length) menus.Add(args[++i]);
        else inputs.Add(args[i]);
      }
      try
      {
        if (load != null)
          Load(component, load);
        foreach (string item in menus)
          if (!RunMenuItem(component, item))
          {
            RhinoApp.WriteLine("No menu item: " + item);
            return 1;
          }
        foreach (string input in inputs)
        {
          int eq = input.IndexOf('=');
          if (eq < 1 || !SetInput(component, input.Substring(0, eq), input.Substring(eq + 1)))
          {
            RhinoApp.WriteLine("Unknown input: " + input);
            return 1;
          }
        }
      }
      catch (Exception e) when (e is IOException || e is FormatException || e is ArgumentException || e is System.Xml.XmlException)
      {
        RhinoApp.WriteLine("Error: " + e.Message);
        return 1;
      }
      Solve(component);
      if (menus.Count > 0)
        RhinoApp.WriteLine("Menu: " + Menu(component));
      try
      {
        if (save != null)
          Save(component, save);
      }
      catch (Exception e) when (e is IOException || e is ArgumentException || e is UnauthorizedAccessException)
      {
        RhinoApp.WriteLine("Error: " + e.Message);
        return 1;
      }
      return 0;
    }

    static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
  }
}
