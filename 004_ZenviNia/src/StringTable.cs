internal class StringTable {
	/// <summary>
	/// Both texts come from StringTable2.ed; StoredText always returns SecondText, never FirstText.
	/// </summary>
	internal static string FirstText = StringTable2.ed(25116);
	internal static string SecondText = StringTable2.ed(25588);
	internal static string StoredText
	{
		get
		{
			return SecondText;
		}
	}
}
