// Stand-in for RhinoCommon (Rhino's API): file dialogs and message boxes.
// A file dialog answers with the file the host was given for it (as a user would pick it), else "cancelled".
using System;

namespace Rhino.UI
{
  public enum ShowMessageButton { OK = 0, OKCancel = 1, AbortRetryIgnore = 2, YesNoCancel = 3, YesNo = 4, RetryCancel = 5 }
  public enum ShowMessageIcon { None = 0, Error = 16, Question = 32, Warning = 48, Information = 64 }
  public enum ShowMessageResult { None = 0, OK = 1, Cancel = 2, Abort = 3, Retry = 4, Ignore = 5, Yes = 6, No = 7 }

  public class OpenFileDialog
  {
    /// <summary>The file the host picks when a dialog asks; null or empty means the user cancels.</summary>
    public static string HostAnswer { get; set; }
    public string Filter { get; set; } = "";
    public string Title { get; set; } = "";
    public string FileName { get; set; } = "";
    public string InitialDirectory { get; set; } = "";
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
    public string Title { get; set; } = "";
    public string FileName { get; set; } = "";
    public string DefaultExt { get; set; } = "";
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
    public static ShowMessageResult ShowMessage(string message, string title) => ShowMessage(message, title, ShowMessageButton.OK, ShowMessageIcon.None);
  }
}
