// Stand-in for RhinoCommon (Rhino's API): the document (RhinoDoc) and its tables (layers, objects, instance
// definitions, materials, views), plain in-memory holders: you can add to them and find in them.
using System;
using System.Collections.Generic;
using Color = System.Drawing.Color;
using System.Linq;
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;
using Rhino.Geometry;

namespace Rhino
{
  public enum UnitSystem { None = 0, Microns = 1, Millimeters = 2, Centimeters = 3, Meters = 4, Kilometers = 5, Microinches = 6, Mils = 7, Inches = 8, Feet = 9, Miles = 10, CustomUnits = 11, Angstroms = 12, Nanometers = 13, Decimeters = 14, Dekameters = 15, Hectometers = 16, Megameters = 17, Gigameters = 18, Yards = 19, PrinterPoints = 20, PrinterPicas = 21, NauticalMiles = 22, AstronomicalUnits = 23, LightYears = 24, Parsecs = 25 }

  /// <summary>A document: a plain in-memory holder. It starts with one layer, "Default", as Rhino's documents do.</summary>
  public class RhinoDoc
  {
    public RhinoDoc()
    {
      ActiveDoc = this;
      Layers = new LayerTable(this); Objects = new ObjectTable(this); InstanceDefinitions = new InstanceDefinitionTable(this);
      Materials = new MaterialTable(); Views = new ViewTable();
      Layers.Add(new Layer { Name = "Default" });
    }
    public static RhinoDoc ActiveDoc { get; set; }
    public UnitSystem ModelUnitSystem { get; set; } = UnitSystem.Millimeters;
    public double ModelAbsoluteTolerance { get; set; } = 0.001;
    public double ModelAngleToleranceRadians { get; set; } = Math.PI / 180.0;
    public LayerTable Layers { get; }
    public ObjectTable Objects { get; }
    public InstanceDefinitionTable InstanceDefinitions { get; }
    public MaterialTable Materials { get; }
    public ViewTable Views { get; }
    public ObjectAttributes CreateDefaultAttributes() => new ObjectAttributes { LayerIndex = Layers.CurrentLayerIndex };
  }
}

namespace Rhino.DocObjects
{
  [Flags]
  public enum ObjectType : uint { None = 0, Point = 1, Curve = 4, Surface = 8, Brep = 0x10, Mesh = 0x20, InstanceReference = 0x1000, TextDot = 0x2000, Extrusion = 0x40000000, AnyObject = 0xFFFFFFFF }
  public enum ObjectColorSource { ColorFromLayer = 0, ColorFromObject = 1 }
  public enum ObjectMaterialSource { MaterialFromLayer = 0, MaterialFromObject = 1 }

  public abstract class ModelComponent : Runtime.CommonObject
  {
    public Guid Id { get; set; }
    public virtual string Name { get; set; } = "";
    public int Index { get; internal set; } = -1;
    public bool IsDeleted { get; internal set; }
  }

  public class Layer : ModelComponent
  {
    internal RhinoDoc m_doc;
    public Layer() { }
    public Color Color { get; set; } = Color.Black;
    public bool IsVisible { get; set; } = true;
    public Guid ParentLayerId { get; set; }
    public int LayerIndex => Index;
    public Render.RenderMaterial RenderMaterial { get; set; }
    /// <summary>The layers of the same document whose parent is this layer; null when there are none.</summary>
    public Layer[] GetChildren()
    {
      if (m_doc == null) return null;
      var c = m_doc.Layers.Where(l => !l.IsDeleted && l.ParentLayerId == Id && Id != Guid.Empty).ToArray();
      return c.Length == 0 ? null : c;
    }
    internal Layer Copy() => (Layer)MemberwiseClone();
  }

  public class Material : ModelComponent
  {
    public Color DiffuseColor { get; set; } = Color.White;
  }

  public class ObjectAttributes
  {
    public string Name { get; set; } = "";
    public int LayerIndex { get; set; }
    public Color ObjectColor { get; set; } = Color.Black;
    public ObjectColorSource ColorSource { get; set; } = ObjectColorSource.ColorFromLayer;
    public ObjectMaterialSource MaterialSource { get; set; } = ObjectMaterialSource.MaterialFromLayer;
    public int MaterialIndex { get; set; } = -1;
    public ObjectAttributes Duplicate() => (ObjectAttributes)MemberwiseClone();
  }

  public class ObjectEnumeratorSettings
  {
    public bool NormalObjects { get; set; } = true;
    public bool DeletedObjects { get; set; }
    public ObjectType ObjectTypeFilter { get; set; } = ObjectType.AnyObject;
    public int LayerIndexFilter { get; set; } = -1;
  }

  /// <summary>An object of a document: its geometry and attributes.</summary>
  public class RhinoObject : ModelComponent
  {
    internal RhinoObject(RhinoDoc doc, GeometryBase geometry, ObjectAttributes attributes)
    {
      Document = doc; Geometry = geometry; Attributes = attributes?.Duplicate() ?? doc?.CreateDefaultAttributes() ?? new ObjectAttributes(); Id = Guid.NewGuid();
    }
    public RhinoDoc Document { get; }
    public GeometryBase Geometry { get; internal set; }
    public ObjectAttributes Attributes { get; set; }
    public bool IsSelected { get; internal set; }
    public ObjectType ObjectType
      => Geometry is Point ? ObjectType.Point : Geometry is Curve ? ObjectType.Curve : Geometry is Extrusion ? ObjectType.Extrusion : Geometry is Brep ? ObjectType.Brep
       : Geometry is Surface ? ObjectType.Surface : Geometry is Mesh ? ObjectType.Mesh : this is InstanceObject ? ObjectType.InstanceReference : this is TextDotObject ? ObjectType.TextDot : ObjectType.None;
    /// <summary>The material the object renders with: from the object's own index or its layer's, null when there is none.</summary>
    public Material GetMaterial(bool frontMaterial)
    {
      if (Document == null) return null;
      // The frontMaterial argument is ignored. A MaterialFromLayer source gives index -1, so the
      // result is null, whereas Rhino returns the layer's material in that case.
      int index = Attributes.MaterialSource == ObjectMaterialSource.MaterialFromObject ? Attributes.MaterialIndex : -1;
      return Document.Materials[index];
    }
    /// <summary>
    /// Only points and meshes get their own subclass here. Curves, breps and everything else become
    /// a plain RhinoObject, whereas Rhino gives CurveObject, BrepObject and so on.
    /// </summary>
    internal static RhinoObject Create(RhinoDoc doc, GeometryBase g, ObjectAttributes a)
      => g is Point ? new PointObject(doc, g, a) : g is Mesh ? new MeshObject(doc, g, a) : new RhinoObject(doc, g, a);
  }
  public class PointObject : RhinoObject
  {
    internal PointObject(RhinoDoc doc, GeometryBase g, ObjectAttributes a) : base(doc, g, a) { }
    public Point PointGeometry => Geometry as Point;
  }
  public class MeshObject : RhinoObject
  {
    internal MeshObject(RhinoDoc doc, GeometryBase g, ObjectAttributes a) : base(doc, g, a) { }
    public Mesh MeshGeometry => Geometry as Mesh;
  }
  public class TextDotObject : RhinoObject
  {
    /// <summary>
    /// The text is dropped and the geometry is a Point at the location. ObjectType therefore
    /// reports Point, because Point is tested before TextDot, and the text cannot be read back. In
    /// Rhino the geometry is a TextDot holding the text, and the type is TextDot.
    /// </summary>
    internal TextDotObject(RhinoDoc doc, string text, Point3d location, ObjectAttributes a) : base(doc, new Point(location), a) { }
  }
  public class InstanceObject : RhinoObject
  {
    /// <summary>
    /// Geometry stays null, so ObjRef.Geometry() gives null and ObjectType falls through to
    /// InstanceReference. In Rhino the geometry is an InstanceReferenceGeometry. Moves go through
    /// InstanceXform in ObjectTable.Transform.
    /// </summary>
    internal InstanceObject(RhinoDoc doc, InstanceDefinition definition, Transform xform, ObjectAttributes a) : base(doc, null, a) { InstanceDefinition = definition; InstanceXform = xform; }
    public InstanceDefinition InstanceDefinition { get; }
    public Transform InstanceXform { get; internal set; }
  }

  public class InstanceDefinition : ModelComponent
  {
    internal readonly List<RhinoObject> m_objects = new List<RhinoObject>();
    public RhinoObject[] GetObjects() => m_objects.ToArray();
  }

  /// <summary>A reference to a document object, by its id.</summary>
  public class ObjRef
  {
    readonly RhinoDoc m_doc;
    public ObjRef(RhinoDoc doc, Guid id) { m_doc = doc; ObjectId = id; }
    public Guid ObjectId { get; }
    public RhinoObject Object() => m_doc?.Objects.Find(ObjectId);
    public GeometryBase Geometry() => Object()?.Geometry;
    public Brep Brep() => Geometry() as Brep;
    public Curve Curve() => Geometry() as Curve;
    public Point Point() => Geometry() as Point;
  }
}

namespace Rhino.DocObjects.Tables
{
  public class LayerTable : IEnumerable<Layer>
  {
    readonly RhinoDoc m_doc; readonly List<Layer> m = new List<Layer>();
    internal LayerTable(RhinoDoc doc) { m_doc = doc; }
    public int Count => m.Count;
    public int CurrentLayerIndex { get; set; }
    /// <summary>The layer at the index; null past the table.</summary>
    public Layer this[int index] => index >= 0 && index < m.Count ? m[index] : null;
    /// <summary>Adds a copy of the layer; -1 when its name is empty or already taken under the same parent.</summary>
    public int Add(Layer layer)
    {
      if (layer == null || string.IsNullOrEmpty(layer.Name) || m.Any(l => !l.IsDeleted && l.ParentLayerId == layer.ParentLayerId && string.Equals(l.Name, layer.Name, StringComparison.OrdinalIgnoreCase))) return -1;
      var c = layer.Copy(); c.m_doc = m_doc; c.Index = m.Count; c.IsDeleted = false;
      if (c.Id == Guid.Empty) c.Id = Guid.NewGuid();
      m.Add(c); return c.Index;
    }
    /// <summary>Copies the settings of the layer into the table's layer at the index.</summary>
    public bool Modify(Layer newSettings, int layerIndex, bool quiet)
    {
      var l = this[layerIndex]; if (l == null || newSettings == null) return false;
      l.Name = newSettings.Name; l.Color = newSettings.Color; l.IsVisible = newSettings.IsVisible; l.ParentLayerId = newSettings.ParentLayerId; l.RenderMaterial = newSettings.RenderMaterial;
      return true;
    }
    public bool Delete(int layerIndex, bool quiet)
    {
      var l = this[layerIndex]; if (l == null || l.IsDeleted || m.Count(x => !x.IsDeleted) <= 1 || layerIndex == CurrentLayerIndex) return false;
      l.IsDeleted = true; return true;
    }
    public bool Delete(Layer layer) => layer != null && Delete(layer.Index, true);
    /// <summary>The index of the layer with the id; -1 when there is none.</summary>
    public int Find(Guid layerId, bool ignoreDeletedLayers) => m.FindIndex(l => l.Id == layerId && !(ignoreDeletedLayers && l.IsDeleted));
    public Layer FindId(Guid layerId) => m.FirstOrDefault(l => l.Id == layerId && !l.IsDeleted);
    public IEnumerator<Layer> GetEnumerator() => m.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class ObjectTable : IEnumerable<RhinoObject>
  {
    readonly RhinoDoc m_doc; readonly List<RhinoObject> m = new List<RhinoObject>();
    internal ObjectTable(RhinoDoc doc) { m_doc = doc; }
    Guid Add(RhinoObject o) { m.Add(o); o.Index = m.Count - 1; return o.Id; }
    /// <summary>Adds a copy of valid geometry; Guid.Empty for null or invalid geometry.</summary>
    public Guid Add(GeometryBase geometry, ObjectAttributes attributes)
    {
      if (geometry == null || !geometry.IsValid) return Guid.Empty;
      return Add(RhinoObject.Create(m_doc, geometry.Duplicate(), attributes));
    }
    public Guid AddPoint(Point3d point, ObjectAttributes attributes) => Add(new Point(point), attributes);
    public Guid AddLine(Point3d from, Point3d to) => AddLine(from, to, null);
    public Guid AddLine(Point3d from, Point3d to, ObjectAttributes attributes) => Add(new LineCurve(from, to), attributes);
    public Guid AddPolyline(IEnumerable<Point3d> points, ObjectAttributes attributes) => Add(new PolylineCurve(points), attributes);
    public Guid AddCurve(Curve curve) => Add(curve, null);
    public Guid AddBrep(Brep brep) => Add(brep, null);
    public Guid AddBrep(Brep brep, ObjectAttributes attributes) => Add(brep, attributes);
    public Guid AddExtrusion(Extrusion extrusion) => Add(extrusion, null);
    public Guid AddExtrusion(Extrusion extrusion, ObjectAttributes attributes) => Add(extrusion, attributes);
    public Guid AddMesh(Mesh mesh) => Add(mesh, null);
    public Guid AddTextDot(string text, Point3d location) => AddTextDot(text, location, null);
    public Guid AddTextDot(string text, Point3d location, ObjectAttributes attributes) => location.IsValid ? Add(new TextDotObject(m_doc, text, location, attributes)) : Guid.Empty;
    /// <summary>A placement of the instance definition at the index; Guid.Empty when there is none.</summary>
    public Guid AddInstanceObject(int instanceDefinitionIndex, Transform instanceXform, ObjectAttributes attributes)
    {
      var d = m_doc.InstanceDefinitions[instanceDefinitionIndex];
      return d == null || !instanceXform.IsValid ? Guid.Empty : Add(new InstanceObject(m_doc, d, instanceXform, attributes));
    }
    public RhinoObject Find(Guid objectId) => m.FirstOrDefault(o => o.Id == objectId && !o.IsDeleted);
    public RhinoObject[] FindByLayer(Layer layer) => layer == null ? new RhinoObject[0] : m.Where(o => !o.IsDeleted && o.Attributes.LayerIndex == layer.Index).ToArray();
    /// <summary>
    /// NormalObjects is never consulted, so non-deleted objects are listed even when it is false,
    /// whereas Rhino then leaves normal objects out.
    /// </summary>
    public IEnumerable<RhinoObject> GetObjectList(ObjectEnumeratorSettings settings)
      => m.Where(o => (settings.DeletedObjects || !o.IsDeleted) && (settings.ObjectTypeFilter & o.ObjectType) != 0 && (settings.LayerIndexFilter < 0 || o.Attributes.LayerIndex == settings.LayerIndexFilter)).ToList();
    public bool Delete(Guid objectId, bool quiet) { var o = Find(objectId); if (o == null) return false; o.IsDeleted = true; return true; }
    public bool ModifyAttributes(RhinoObject obj, ObjectAttributes newAttributes, bool quiet)
    {
      if (obj == null || newAttributes == null || Find(obj.Id) == null) return false;
      obj.Attributes = newAttributes.Duplicate(); return true;
    }
    public bool Replace(Guid objectId, GeometryBase geometry)
    {
      var o = Find(objectId); if (o == null || geometry == null || !geometry.IsValid) return false;
      o.Geometry = geometry.Duplicate(); return true;
    }
    public bool Replace(Guid objectId, Extrusion extrusion) => Replace(objectId, (GeometryBase)extrusion);
    public bool Select(Guid objectId) { var o = Find(objectId); if (o == null) return false; o.IsSelected = true; return true; }
    public bool Select(ObjRef objref) => objref != null && Select(objref.ObjectId);
    public int UnselectAll() { int n = m.Count(o => o.IsSelected); foreach (var o in m) o.IsSelected = false; return n; }
    /// <summary>Moves the object (or a moved copy of it); the id of the result, Guid.Empty when it cannot be moved.</summary>
    public Guid Transform(Guid objectId, Transform xform, bool deleteOriginal)
    {
      var o = Find(objectId); if (o == null) return Guid.Empty;
      if (o is InstanceObject io)
      {
        if (deleteOriginal) { io.InstanceXform = xform * io.InstanceXform; return io.Id; }
        return AddInstanceObject(io.InstanceDefinition.Index, xform * io.InstanceXform, io.Attributes);
      }
      var g = o.Geometry?.Duplicate(); if (g == null || !g.Transform(xform)) return Guid.Empty;
      if (deleteOriginal) { o.Geometry = g; return o.Id; }
      return Add(g, o.Attributes);
    }
    public IEnumerator<RhinoObject> GetEnumerator() => m.Where(o => !o.IsDeleted).GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class InstanceDefinitionTable : IEnumerable<InstanceDefinition>
  {
    readonly RhinoDoc m_doc; readonly List<InstanceDefinition> m = new List<InstanceDefinition>();
    internal InstanceDefinitionTable(RhinoDoc doc) { m_doc = doc; }
    public InstanceDefinition this[int index] => index >= 0 && index < m.Count ? m[index] : null;
    /// <summary>A definition of the geometry moved so that the base point is at the origin; -1 when the name is taken.</summary>
    public int Add(string name, string description, Point3d basePoint, GeometryBase geometry, ObjectAttributes attributes)
      => Add(name, description, basePoint, new[] { geometry }, new[] { attributes });
    public int Add(string name, string description, Point3d basePoint, IEnumerable<GeometryBase> geometry, IEnumerable<ObjectAttributes> attributes)
    {
      if (string.IsNullOrEmpty(name) || Find(name) != null || geometry == null) return -1;
      // The description argument is dropped, whereas Rhino keeps it as the definition's
      // Description.
      var d = new InstanceDefinition { Name = name, Id = Guid.NewGuid(), Index = m.Count };
      var atts = attributes?.ToList() ?? new List<ObjectAttributes>();
      int i = 0;
      foreach (var g in geometry)
      {
        var a = i < atts.Count ? atts[i] : null; i++;
        if (g == null || !g.IsValid) continue;
        var c = g.Duplicate(); c.Transform(Geometry.Transform.Translation(-new Vector3d(basePoint)));
        d.m_objects.Add(RhinoObject.Create(m_doc, c, a));
      }
      if (d.m_objects.Count == 0) return -1;
      m.Add(d); return d.Index;
    }
    public InstanceDefinition Find(string instanceDefinitionName) => Find(instanceDefinitionName, true);
    public InstanceDefinition Find(string instanceDefinitionName, bool ignoreDeletedInstanceDefinitions)
      => m.FirstOrDefault(d => string.Equals(d.Name, instanceDefinitionName, StringComparison.OrdinalIgnoreCase) && !(ignoreDeletedInstanceDefinitions && d.IsDeleted));
    public IEnumerator<InstanceDefinition> GetEnumerator() => m.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public class MaterialTable : IEnumerable<Material>
  {
    readonly List<Material> m = new List<Material>();
    /// <summary>The material at the index; null past the table.</summary>
    public Material this[int index] => index >= 0 && index < m.Count ? m[index] : null;
    public IEnumerator<Material> GetEnumerator() => m.GetEnumerator();
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
  }

  /// <summary>No views are drawn here: redrawing does nothing.</summary>
  public class ViewTable
  {
    public void Redraw() { }
  }
}
