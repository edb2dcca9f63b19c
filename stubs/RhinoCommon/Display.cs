// Stand-in for RhinoCommon (Rhino's API): the display pipeline and viewports (nothing is drawn here), render
// materials, and the application settings the code reads.
using System;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.Display
{
  /// <summary>A drawing pipeline: there is no screen here, so drawing does nothing.</summary>
  public class DisplayPipeline
  {
    internal DisplayPipeline() { }
    public void DrawLine(Point3d from, Point3d to, Color color) { }
    public void DrawLine(Point3d from, Point3d to, Color color, int thickness) { }
    public void DrawPolygon(System.Collections.Generic.IEnumerable<Point3d> polygon, Color color, bool filled) { }
  }

  /// <summary>A view of the document: its one viewport.</summary>
  public class RhinoView
  {
    internal RhinoView() { }
    public RhinoViewport ActiveViewport { get; } = new RhinoViewport();
  }

  /// <summary>A viewport with the world XY construction plane and no screen.</summary>
  public class RhinoViewport
  {
    internal RhinoViewport() { }
    public Plane ConstructionPlane() => Plane.WorldXY;
    /// <summary>No screen: no scale (false).</summary>
    public bool GetWorldToScreenScale(Point3d pointInFrustum, out double pixelsPerUnit) { pixelsPerUnit = 0; return false; }
  }
}

namespace Rhino.Render
{
  public abstract class RenderContent { }
  public abstract class RenderTexture : RenderContent
  {
    public enum TextureGeneration { Disallow = 1 }
  }
  /// <summary>A render material: its simulation as a plain material.</summary>
  public abstract class RenderMaterial : RenderContent
  {
    public abstract DocObjects.Material SimulatedMaterial(RenderTexture.TextureGeneration tg);
  }
}

namespace Rhino.Render.Fields
{
  /// <summary>The fields of render content (the namespace is imported by the code; no member is called).</summary>
  public class FieldDictionary { }
}

namespace Rhino.ApplicationSettings
{
  public static class AppearanceSettings
  {
    public static Color DefaultLayerColor { get; set; } = Color.Black;
  }
  public static class FileSettings
  {
    /// <summary>The folder Rhino runs from: here, the folder of this RhinoCommon assembly.</summary>
    public static System.IO.DirectoryInfo InstallFolder => new System.IO.DirectoryInfo(System.IO.Path.GetDirectoryName(typeof(FileSettings).Assembly.Location));
  }
}
