/// <summary>
/// Post-processing of a hidden string (StringTable.hdl). It only ever receives such a string, and
/// gives back what it is given.
/// </summary>
internal static class cq
{
    internal static string bab(string text) => text;
}
