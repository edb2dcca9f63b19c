/// <summary>
/// Reader of the hidden string table of the Rhino plug-in's part. The table's data is not in the
/// sources, so every id reads as an empty string.
/// </summary>
internal static class StringTable2
{
	internal static string ed(int id) => string.Empty;
}
