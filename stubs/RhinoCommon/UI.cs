// Stand-in for RhinoCommon (Rhino's API): file dialogs and message boxes.
// A file dialog answers with the file the host was given for it (as a user would pick it), else "cancelled".
using System;

namespace Rhino.UI
{
  public enum ShowMessageButton { OK = 0 }
  public enum ShowMessageIcon { None = 0, Error = 16, Information = 64 }
  public enum ShowMessageResult { None = 0, OK = 1 }

  public class OpenFileDialog
  {
    /// <summary>The file the host picks when a dialog asks; null or empty means the user cancels.</summary>
    public static string HostAnswer { get; set; }
    public string Filter { get; set; } = "";
    public string FileName { get; set; } = "";
    public bool ShowOpenDialog()
    {
      if (string.IsNullOrEmpty(HostAnswer)) return false;
      FileName = HostAnswer;
      return true;
    }
  }

  public class SaveFileDialog
  {
    public string Filter { get; set; } = "";
    public string FileName { get; set; } = "";
    public bool ShowSaveDialog()
    {
      if (string.IsNullOrEmpty(OpenFileDialog.HostAnswer)) return false;
      FileName = OpenFileDialog.HostAnswer;
      return true;
    }
  }

  public static class Dialogs
  {
    /// <summary>Printed to standard output, answered with OK.</summary>
    public static ShowMessageResult ShowMessage(string message, string title, ShowMessageButton buttons, ShowMessageIcon icon)
    {
      RhinoApp.WriteLine(title + ": " + message);
      return ShowMessageResult.OK;
    }
  }
}
