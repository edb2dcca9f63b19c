internal class StringTable {
	/// <summary>
	/// Both texts come from StringTable2.ed; StoredText always returns SecondText, never FirstText.
	/// </summary>
	internal static string FirstText = StringTable2.ed(25116);
	internal static string SecondText = StringTable2.ed(25588);
	/// <summary>
	/// Readers of the hidden string table. Its data is not in the sources, so each id reads as
	/// an empty string.
	/// </summary>
	internal static string hdl(int id) => string.Empty;
	internal static string Get(int id) => string.Empty;
	internal static string GetString(int id) => string.Empty;
	internal static string StoredText
	{
		get
		{
			return SecondText;
		}
	}
}
