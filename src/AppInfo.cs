/*
 * Holds static application settings filled once by the static constructor; the log and data file
 * names are built by appending an extension to the base name.
 */
using System;

internal class AppInfo
{
    internal static string BaseName;
    public static Guid ApplicationId;
    internal static string Title;
    internal static string LogFilePath;
    internal static string DataFilePath;

    static AppInfo()
    {
        BaseName = "ZenviNia";
        ApplicationId = new Guid("dee50d27-d147-493d-9f4f-4668f0e435d6");
        Title = "ZenviNia Limited";
        // For example, this gives "ZenviNia.log".
        LogFilePath = BaseName + ".log";
        DataFilePath = BaseName + ".example";
    }
}
