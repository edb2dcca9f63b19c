// Stand-in for Grasshopper's GH_IO: the named values a component writes into a saved document and reads back.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Linq;

namespace GH_IO.Serialization
{
  /// <summary>
  /// Only boolean and string items exist in this stub, while Grasshopper's GH_IWriter also writes
  /// numbers and other value types and can create nested chunks.
  /// </summary>
  public interface GH_IWriter
  {
    void SetBoolean(string itemName, bool itemValue);
    void SetString(string itemName, string itemValue);
  }

  public interface GH_IReader
  {
    bool TryGetBoolean(string itemName, ref bool value);
    bool TryGetString(string itemName, ref string value);
  }

  /// <summary>A chunk of a document: named, typed items, kept in memory and saved as XML.</summary>
  public class GH_Chunk : GH_IWriter, GH_IReader
  {
    readonly Dictionary<string, object> items = new Dictionary<string, object>();

    public GH_Chunk(string name) { Name = name; }
    public string Name { get; }

    public void SetBoolean(string itemName, bool itemValue) => items[itemName] = itemValue;
    public void SetString(string itemName, string itemValue) => items[itemName] = itemValue;

    public bool TryGetBoolean(string itemName, ref bool value)
    {
      if (!items.TryGetValue(itemName, out object o) || !(o is bool b))
        return false;
      value = b;
      return true;
    }

    public bool TryGetString(string itemName, ref string value)
    {
      if (!items.TryGetValue(itemName, out object o) || !(o is string s))
        return false;
      value = s;
      return true;
    }

    public string Serialize_Xml()
    {
      var chunk = new XElement("chunk", new XAttribute("name", Name));
      foreach (var item in items)
        chunk.Add(new XElement("item", new XAttribute("name", item.Key), new XAttribute("type_name", item.Value is bool ? "gh_bool" : "gh_string"),
          item.Value is bool b ? b.ToString(CultureInfo.InvariantCulture) : (string)item.Value));
      return new XDocument(new XElement("Archive", chunk)).ToString();
    }

    public static GH_Chunk Deserialize_Xml(string xml)
    {
      var element = XDocument.Parse(xml).Root.Element("chunk") ?? throw new FormatException("No chunk in the archive");
      var chunk = new GH_Chunk((string)element.Attribute("name"));
      foreach (var item in element.Elements("item"))
      {
        string name = (string)item.Attribute("name");
        if ((string)item.Attribute("type_name") == "gh_bool")
          chunk.SetBoolean(name, bool.Parse(item.Value));
        else
          chunk.SetString(name, item.Value);
      }
      return chunk;
    }
  }
}
