// Stand-in for RhinoCommon (Rhino's API): Rhino.Input and Rhino.Input.Custom. There is no user at a command
// prompt here, so every Get* call answers Cancel (the honest answer) and picks nothing.
using System;
using System.Collections.Generic;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Rhino.Input
{
  public enum GetResult { NoResult = 0, Cancel = 1, Option = 3, Point = 8 }
}

namespace Rhino.Input.Custom
{
  public class CommandLineOption
  {
    internal CommandLineOption(int index, string englishName) { Index = index; EnglishName = englishName; }
    public int Index { get; }
    public string EnglishName { get; }
  }

  public class OptionDouble
  {
    public OptionDouble(double initialValue) { CurrentValue = initialValue; }
    public double CurrentValue { get; set; }
  }

  public class OptionInteger
  {
    public OptionInteger(int initialValue) { CurrentValue = initialValue; }
    public int CurrentValue { get; set; }
  }

  /// <summary>A command-line prompt with options. Nobody answers here: the result is Cancel.</summary>
  public abstract class GetBaseClass : IDisposable
  {
    readonly List<CommandLineOption> m_options = new List<CommandLineOption>();
    public string Prompt { get; private set; } = "";
    public void SetCommandPrompt(string prompt) => Prompt = prompt ?? "";
    /// <summary>Adds an option; its index (counted from 1).</summary>
    public int AddOption(string englishOption) { m_options.Add(new CommandLineOption(m_options.Count + 1, englishOption)); return m_options.Count; }
    public int AddOptionDouble(string englishName, ref OptionDouble numberValue) => AddOption(englishName);
    public int AddOptionDouble(string englishName, ref OptionDouble numberValue, string prompt) => AddOption(englishName);
    public int AddOptionInteger(string englishName, ref OptionInteger intValue) => AddOption(englishName);
    /// <summary>The option picked by the last answer; none here.</summary>
    public CommandLineOption Option() => null;
    public Point3d Point() => Point3d.Unset;
    /// <summary>The view the answer was picked in; none here.</summary>
    public RhinoView View() => null;
    public Commands.Result CommandResult() => Commands.Result.Cancel;
    public void Dispose() { }
  }

  public class GetPointMouseEventArgs : EventArgs
  {
    internal GetPointMouseEventArgs() { }
    public Point3d Point => Point3d.Unset;
    public RhinoViewport Viewport => null;
  }

  public class GetPointDrawEventArgs : EventArgs
  {
    internal GetPointDrawEventArgs() { }
    public DisplayPipeline Display => null;
    public RhinoViewport Viewport => null;
  }

  /// <summary>Asks for a point: no one picks one here (Cancel); the mouse and draw events never fire.</summary>
  public class GetPoint : GetBaseClass
  {
    public event EventHandler<GetPointMouseEventArgs> MouseMove { add { } remove { } }
    public event EventHandler<GetPointDrawEventArgs> DynamicDraw { add { } remove { } }
    public bool Constrain(Plane plane, bool allowElevator) => plane.IsValid;
    public void SetBasePoint(Point3d basePoint, bool showDistanceInStatusBar) { }
    public void DrawLineFromPoint(Point3d startPoint, bool showDistanceInStatusBar) { }
    public GetResult Get() => GetResult.Cancel;
  }

  /// <summary>Asks for objects: no one picks any here (Cancel).</summary>
  public class GetObject : GetBaseClass
  {
    public ObjectType GeometryFilter { get; set; } = ObjectType.AnyObject;
    public bool SubObjectSelect { get; set; }
    public void DisablePreSelect() { }
    public virtual bool CustomGeometryFilter(RhinoObject rhObject, GeometryBase geometry, ComponentIndex componentIndex) => true;
    public GetResult GetMultiple(int minimumNumber, int maximumNumber) => GetResult.Cancel;
    public int ObjectCount => 0;
    public ObjRef Object(int index) => null;
  }
}
