// Stand-in for Karamba3D: its settings file reader (key = value lines of karamba.ini).
using System;
using System.Collections.Generic;
using System.IO;

namespace Karamba.Utilities
{
  public class INIReader
  {
    static INIReader instance;
    readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    /// <summary>The settings: karamba.ini in Karamba's folder; without one every key has its default.</summary>
    public static INIReader Instance()
    {
      if (instance == null)
      {
        instance = new INIReader();
        string path = Path.Combine(Path.GetDirectoryName(typeof(INIReader).Assembly.Location), "karamba.ini");
        if (File.Exists(path))
          foreach (var line in File.ReadAllLines(path))
          {
            int eq = line.IndexOf('=');
            if (eq > 0 && !line.TrimStart().StartsWith("#"))
              instance.values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
          }
      }
      return instance;
    }

    public string asString(string key, string dflt) => key != null && values.TryGetValue(key, out var v) ? v : dflt;
  }
}
