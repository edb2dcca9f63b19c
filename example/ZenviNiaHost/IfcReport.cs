using System;
using System.IO;
using System.Linq;
using ZenviNia.Ifc;

namespace ZenviNiaHost
{
  /// <summary>Reads an IFC file (.ifc, .ifczip, .ifcxml) as a caller of the library does and prints what it holds.</summary>
  public static class IfcReport
  {
    public static bool IsIfcFile(string path)
    {
      string extension = Path.GetExtension(path).ToLowerInvariant();
      return extension == ".ifc" || extension == ".ifczip" || extension == ".ifcxml";
    }

    /// <summary>Prints the file's release, its project's name and how many entities of each type it holds; false when it cannot be read.</summary>
    public static bool Print(string path)
    {
      DatabaseIfc db;
      try { db = new DatabaseIfc(path); }
      catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is System.Xml.XmlException || e is InvalidDataException)
      {
        Console.WriteLine("Cannot read " + path + ": " + e.Message);
        return false;
      }
      Console.WriteLine("File: " + Path.GetFileName(path));
      Console.WriteLine("Release: " + db.Release);
      Console.WriteLine("Project: " + (db.Project == null ? "(none)" : db.Project.Name));
      var counts = db.GroupBy(x => x.GetType().Name).OrderBy(x => x.Key, StringComparer.Ordinal).ToList();
      Console.WriteLine("Entities: " + counts.Sum(x => x.Count()));
      foreach (var group in counts)
        Console.WriteLine("  " + group.Key + " " + group.Count());
      return true;
    }
  }
}
