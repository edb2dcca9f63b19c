// Stand-in for Grasshopper: the component base class, its parameters, data access, runtime messages,
// menu items and document. A host solves a component as Grasshopper does: it puts data into the input
// parameters, calls ComputeData, and reads the output parameters and the runtime messages.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using GH_IO.Serialization;

namespace Grasshopper.Kernel
{
  public enum GH_Exposure { primary, secondary, tertiary, hidden }
  public enum GH_ParamAccess { item, list }
  public enum GH_RuntimeMessageLevel { Remark, Warning, Error }

  /// <summary>The document a component sits in; FilePath is empty until the document is saved or opened.</summary>
  public class GH_Document
  {
    public string FilePath { get; set; } = "";
    public void AddObject(GH_Component component) => component.Document = this;
  }

  /// <summary>One input or output of a component, with the data it holds.</summary>
  public class GH_Param
  {
    public GH_Param(string typeName, string name, string nickName, GH_ParamAccess access, object persistentData)
    {
      TypeName = typeName; Name = name; NickName = nickName; Access = access; PersistentData = persistentData;
    }
    /// <summary>Boolean, Text, Generic Data or Point: what the parameter turns its data into.</summary>
    public string TypeName { get; }
    public string Name { get; }
    public string NickName { get; set; }
    public GH_ParamAccess Access { get; }
    /// <summary>The value set in the parameter itself: its default, or what the host gives it.</summary>
    public object PersistentData { get; set; }
    /// <summary>The data of the current solution.</summary>
    public List<object> VolatileData { get; } = new List<object>();

    /// <summary>Converts data to this parameter's type; false when it cannot.</summary>
    public bool Cast(object data, out object result)
    {
      result = null;
      if (data == null)
        return false;
      switch (TypeName)
      {
        case "Boolean":
          if (data is bool) { result = data; return true; }
          if (bool.TryParse(data.ToString().Trim(), out bool b)) { result = b; return true; }
          if (double.TryParse(data.ToString(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double d)) { result = d != 0; return true; }
          return false;
        case "Text":
          result = data.ToString();
          return true;
        case "Point":
          if (data is Rhino.Geometry.Point3d) { result = data; return true; }
          return false;
        default:
          result = data;
          return true;
      }
    }
  }

  public class GH_ComponentParamServer
  {
    public List<GH_Param> Input { get; } = new List<GH_Param>();
    public List<GH_Param> Output { get; } = new List<GH_Param>();
  }

  /// <summary>What SolveInstance reads its inputs from and writes its outputs to.</summary>
  public interface IGH_DataAccess
  {
    bool GetData<T>(int index, ref T destination);
    bool SetData(int index, object data);
  }

  /// <summary>Data access for one solution: the first item of each input, one item per output.</summary>
  class GH_DataAccess : IGH_DataAccess
  {
    readonly GH_Component component;
    public GH_DataAccess(GH_Component component) { this.component = component; }

    public bool GetData<T>(int index, ref T destination)
    {
      if (index < 0 || index >= component.Params.Input.Count)
        throw new IndexOutOfRangeException("Input parameter index " + index + " is out of range");
      var param = component.Params.Input[index];
      if (param.VolatileData.Count == 0)
        return false;
      object data = param.VolatileData[0];
      if (data is T value)
      {
        destination = value;
        return true;
      }
      component.AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + data.GetType().Name + " to " + typeof(T).Name + " (" + param.Name + ")");
      return false;
    }

    public bool SetData(int index, object data)
    {
      if (index < 0 || index >= component.Params.Output.Count)
        throw new IndexOutOfRangeException("Output parameter index " + index + " is out of range");
      var param = component.Params.Output[index];
      if (!param.Cast(data, out object result))
        return false;
      param.VolatileData.Add(result);
      return true;
    }
  }

  public abstract class GH_Component
  {
    readonly List<KeyValuePair<GH_RuntimeMessageLevel, string>> messages = new List<KeyValuePair<GH_RuntimeMessageLevel, string>>();

    /// <summary>Like Grasshopper, the constructor registers the component's parameters.</summary>
    protected GH_Component(string name, string nickname, string description, string category, string subCategory)
    {
      Name = name; NickName = nickname;
      RegisterInputParams(new GH_InputParamManager(Params.Input));
      RegisterOutputParams(new GH_OutputParamManager(Params.Output));
    }

    public string Name { get; }
    public string NickName { get; set; }
    /// <summary>Hidden switches the component's preview off.</summary>
    public bool Hidden { get; set; }
    public GH_ComponentParamServer Params { get; } = new GH_ComponentParamServer();
    internal GH_Document Document { get; set; }

    public virtual GH_Exposure Exposure => GH_Exposure.primary;
    public abstract Guid ComponentGuid { get; }
    protected virtual System.Drawing.Bitmap Icon => null;
    protected abstract void RegisterInputParams(GH_InputParamManager pManager);
    protected abstract void RegisterOutputParams(GH_OutputParamManager pManager);

    /// <summary>A component that defines no solution leaves its outputs empty and says so.</summary>
    protected virtual void SolveInstance(IGH_DataAccess DA)
    {
      AddRuntimeMessage(GH_RuntimeMessageLevel.Remark, Name + " has no solution; its outputs stay empty");
    }

    public GH_Document OnPingDocument() => Document;

    public void AddRuntimeMessage(GH_RuntimeMessageLevel level, string text) => messages.Add(new KeyValuePair<GH_RuntimeMessageLevel, string>(level, text));
    public IList<string> RuntimeMessages(GH_RuntimeMessageLevel level) => messages.Where(m => m.Key == level).Select(m => m.Value).ToList();

    /// <summary>
    /// One solution, as Grasshopper runs it: each input collects its data (the value set in it, converted to
    /// its type); an item input with no data stops the solution with a warning; otherwise SolveInstance runs
    /// and an exception it throws becomes an error message.
    /// </summary>
    public void ComputeData()
    {
      messages.Clear();
      foreach (var output in Params.Output)
        output.VolatileData.Clear();
      foreach (var input in Params.Input)
      {
        input.VolatileData.Clear();
        if (input.PersistentData != null)
        {
          if (!input.Cast(input.PersistentData, out object data))
          {
            AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Data conversion failed from " + input.PersistentData.GetType().Name + " to " + input.TypeName + " (" + input.Name + ")");
            return;
          }
          input.VolatileData.Add(data);
        }
        else if (input.Access == GH_ParamAccess.item)
        {
          AddRuntimeMessage(GH_RuntimeMessageLevel.Warning, "Input parameter " + input.NickName + " failed to collect data");
          return;
        }
      }
      try { SolveInstance(new GH_DataAccess(this)); }
      catch (Exception e) { AddRuntimeMessage(GH_RuntimeMessageLevel.Error, "Solution exception:" + e.Message); }
    }

    /// <summary>Grasshopper's own item (Preview) comes first; a component that overrides this replaces it.</summary>
    public virtual void AppendAdditionalMenuItems(ToolStripDropDown menu)
    {
      Menu_AppendItem(menu, "Preview", (s, e) => Hidden = !Hidden, true, !Hidden);
    }

    public static ToolStripMenuItem Menu_AppendItem(ToolStripDropDown menu, string text, EventHandler click, bool enabled, bool @checked)
    {
      var item = new ToolStripMenuItem(text) { Enabled = enabled, Checked = @checked };
      if (click != null)
        item.Click += click;
      menu.Items.Add(item);
      return item;
    }

    public static ToolStripSeparator Menu_AppendSeparator(ToolStripDropDown menu)
    {
      var separator = new ToolStripSeparator();
      menu.Items.Add(separator);
      return separator;
    }

    /// <summary>What a saved document holds for this component besides what the component writes itself.</summary>
    public virtual bool Write(GH_IWriter writer)
    {
      writer.SetString("Name", Name);
      writer.SetString("NickName", NickName);
      writer.SetBoolean("Hidden", Hidden);
      return true;
    }

    public virtual bool Read(GH_IReader reader)
    {
      string nickName = NickName;
      bool hidden = Hidden;
      if (reader.TryGetString("NickName", ref nickName))
        NickName = nickName;
      if (reader.TryGetBoolean("Hidden", ref hidden))
        Hidden = hidden;
      return true;
    }

    public class GH_InputParamManager
    {
      readonly List<GH_Param> list;
      internal GH_InputParamManager(List<GH_Param> list) { this.list = list; }

      int Add(string typeName, string name, string nickname, GH_ParamAccess access, object dflt)
      {
        list.Add(new GH_Param(typeName, name, nickname, access, dflt));
        return list.Count - 1;
      }
      public int AddBooleanParameter(string name, string nickname, string description, GH_ParamAccess access, bool @default) => Add("Boolean", name, nickname, access, @default);
      public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Generic Data", name, nickname, access, null);
      public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Text", name, nickname, access, null);
      public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access, string @default) => Add("Text", name, nickname, access, @default);
    }

    public class GH_OutputParamManager
    {
      readonly List<GH_Param> list;
      internal GH_OutputParamManager(List<GH_Param> list) { this.list = list; }

      int Add(string typeName, string name, string nickname, GH_ParamAccess access)
      {
        list.Add(new GH_Param(typeName, name, nickname, access, null));
        return list.Count - 1;
      }
      public int AddTextParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Text", name, nickname, access);
      public int AddGenericParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Generic Data", name, nickname, access);
      public int AddPointParameter(string name, string nickname, string description, GH_ParamAccess access) => Add("Point", name, nickname, access);
    }
  }
}
