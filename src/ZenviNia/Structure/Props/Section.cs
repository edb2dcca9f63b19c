using Rhino.Geometry;
using System.Collections.Generic;

namespace ZenviNia.Structure.Props
{
	/// <summary>
	/// Class to represent Section Properties
	/// </summary>
	public class Section : StructPropSec
	{
		protected override void initFromFields(List<string> arrText)
		{
			// Only a first field whose text before the first marker is "ID" sets the identifier,
			// and it is parsed from the field that follows.
			if (string.Compare(TextParsing.TruncateAtFirstMarker(arrText[0]), "ID", true) == 0)
				Identifier = int.Parse(arrText[1]);
		}
	}
}
