using System;
using System.IO;
using Xunit;
using ZenviNiaHost;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZenviNia.Tests
{
  /// <summary>The plug-in loaded once by the host, as Rhino loads it; output is captured per call.</summary>
  public static class Host
  {
    static RhinoHost rhino;
    public static RhinoHost Rhino => rhino ?? (rhino = RhinoHost.Start());

    /// <summary>Runs an action and returns what it printed.</summary>
    public static string Capture(Action action)
    {
      var old = Console.Out;
      var writer = new StringWriter();
      Console.SetOut(writer);
      try { action(); }
      finally { Console.SetOut(old); }
      return writer.ToString();
    }
  }
}
