using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace ZenviNia.STEP
{
	/// <summary>
	/// Writes attribute values in STEP (ISO 10303-21) form and reads them back. The Strip methods
	/// read the field that starts at pos (up to the next comma outside strings and parentheses,
	/// before len) and move pos past that comma. An unset field ($) reads as 0 for a link, NaN for
	/// a real, int.MinValue for an integer, "" for a string and an empty list for a list.
	/// </summary>
	public static class ParserSTEP
	{
		static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;

		#region writing
		public static string BoolToString(bool value) { return value ? ".T." : ".F."; }
		/// <summary>A real always carries a decimal point, e.g. 2 is written "2." and 1E-05 "1.E-05".</summary>
		public static string DoubleToString(double value)
		{
			string s = value.ToString("R", Invariant);
			int e = s.IndexOf('E');
			if (e < 0)
				return s.Contains('.') ? s : s + ".";
			return s.Substring(0, e).Contains('.') ? s : s.Insert(e, ".");
		}
		/// <summary>NaN (unset) is written "$".</summary>
		public static string DoubleOptionalToString(double value) { return double.IsNaN(value) ? "$" : DoubleToString(value); }
		public static string IntToString(int value) { return value.ToString(Invariant); }
		/// <summary>int.MinValue (unset) is written "$".</summary>
		public static string IntOptionalToString(int value) { return value == int.MinValue ? "$" : IntToString(value); }
		/// <summary>An id of 0 or less (no entity) is written "$".</summary>
		public static string LinkToString(int id) { return id > 0 ? "#" + id : "$"; }
		public static string ObjToLinkString(ISTEPEntity entity) { return entity == null ? "$" : "#" + entity.StepId; }
		public static string ListLinksToString(IEnumerable<int> ids) { return "(" + string.Join(",", ids.Select(x => "#" + x)) + ")"; }
		/// <summary>
		/// Text for a STEP string (without its quotes): an apostrophe and a backslash are doubled,
		/// characters outside printable ASCII are written as \X2\hhhh\X0\.
		/// </summary>
		public static string Encode(string value)
		{
			if (string.IsNullOrEmpty(value))
				return "";
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (c >= 32 && c < 127)
				{
					if (c == '\'' || c == '\\')
						sb.Append(c);
					sb.Append(c);
					continue;
				}
				sb.Append("\\X2\\");
				for (; i < value.Length && (value[i] < 32 || value[i] >= 127); i++)
					sb.Append(((int)value[i]).ToString("X4"));
				i--;
				sb.Append("\\X0\\");
			}
			return sb.ToString();
		}
		/// <summary>Reverses Encode, and also reads \X\hh, \X4\hhhhhhhh\X0\ and \S\c.</summary>
		public static string Decode(string value)
		{
			if (string.IsNullOrEmpty(value))
				return value;
			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < value.Length; i++)
			{
				char c = value[i];
				if (c == '\'' && i + 1 < value.Length && value[i + 1] == '\'')
				{
					sb.Append('\'');
					i++;
				}
				else if (c != '\\' || i + 1 >= value.Length)
					sb.Append(c);
				else if (value[i + 1] == '\\')
				{
					sb.Append('\\');
					i++;
				}
				else if (string.CompareOrdinal(value, i, "\\X2\\", 0, 4) == 0 || string.CompareOrdinal(value, i, "\\X4\\", 0, 4) == 0)
				{
					int digits = value[i + 2] == '2' ? 4 : 8;
					int end = value.IndexOf("\\X0\\", i + 4, StringComparison.Ordinal);
					if (end < 0)
						end = value.Length;
					for (int j = i + 4; j + digits <= end; j += digits)
					{
						int code = int.Parse(value.Substring(j, digits), NumberStyles.HexNumber);
						sb.Append(digits == 4 ? ((char)code).ToString() : char.ConvertFromUtf32(code));
					}
					i = end + 3;
				}
				else if (string.CompareOrdinal(value, i, "\\X\\", 0, 3) == 0 && i + 5 <= value.Length)
				{
					sb.Append((char)int.Parse(value.Substring(i + 3, 2), NumberStyles.HexNumber));
					i += 4;
				}
				else if (string.CompareOrdinal(value, i, "\\S\\", 0, 3) == 0 && i + 3 < value.Length)
				{
					sb.Append((char)(value[i + 3] + 128));
					i += 3;
				}
				else
					sb.Append(c);
			}
			return sb.ToString();
		}
		#endregion

		#region reading
		/// <summary>
		/// Splits a line "#12= IFCWALL(a,b);" into its id (12), keyword (IFCWALL) and attributes
		/// without the outer parentheses ("a,b"). A line without '#' gives id 0.
		/// </summary>
		public static void SplitLine(string line, out int id, out string keyword, out string attributes)
		{
			id = 0;
			keyword = "";
			attributes = "";
			string s = line.Trim();
			int eq = s.IndexOf('=');
			if (s.StartsWith("#") && eq > 0)
			{
				int.TryParse(s.Substring(1, eq - 1).Trim(), NumberStyles.Integer, Invariant, out id);
				s = s.Substring(eq + 1).Trim();
			}
			int open = s.IndexOf('(');
			if (open < 0)
			{
				keyword = s.TrimEnd(';').Trim();
				return;
			}
			keyword = s.Substring(0, open).Trim();
			int close = s.LastIndexOf(')');
			attributes = close > open ? s.Substring(open + 1, close - open - 1) : s.Substring(open + 1);
		}
		/// <summary>The top-level fields of an attribute list, e.g. "'a',(#1,#2),$" gives three.</summary>
		public static List<string> SplitLineFields(string line)
		{
			List<string> fields = new List<string>();
			int pos = 0, len = line.Length;
			while (pos < len)
				fields.Add(StripField(line, ref pos, len));
			return fields;
		}
		/// <summary>The ids of a list field, e.g. "(#1,#2)".</summary>
		public static List<int> SplitListLinks(string field)
		{
			return ListItems(field).Select(x => LinkId(x)).Where(x => x > 0).ToList();
		}
		public static string StripField(string s, ref int pos, int len)
		{
			if (len > s.Length)
				len = s.Length;
			while (pos < len && char.IsWhiteSpace(s[pos]))
				pos++;
			int start = pos, depth = 0;
			bool inString = false;
			for (; pos < len; pos++)
			{
				char c = s[pos];
				if (inString)
				{
					if (c == '\'')
					{
						if (pos + 1 < len && s[pos + 1] == '\'')
							pos++;
						else
							inString = false;
					}
				}
				else if (c == '\'')
					inString = true;
				else if (c == '(')
					depth++;
				else if (c == ')')
					depth--;
				else if (c == ',' && depth == 0)
					break;
			}
			string field = s.Substring(start, pos - start).Trim();
			if (pos < len)
				pos++;
			return field;
		}
		public static int StripLink(string s, ref int pos, int len) { return LinkId(StripField(s, ref pos, len)); }
		public static List<int> StripListLink(string s, ref int pos, int len) { return SplitListLinks(StripField(s, ref pos, len)); }
		public static double StripDouble(string s, ref int pos, int len) { return ParseDouble(StripField(s, ref pos, len)); }
		public static List<double> StripListDouble(string s, ref int pos, int len) { return ListItems(StripField(s, ref pos, len)).Select(x => ParseDouble(x)).ToList(); }
		public static int StripInt(string s, ref int pos, int len)
		{
			string field = StripField(s, ref pos, len);
			if (int.TryParse(field, NumberStyles.Integer, Invariant, out int result))
				return result;
			double d = ParseDouble(field);
			return double.IsNaN(d) ? int.MinValue : (int)Math.Round(d);
		}
		/// <summary>.T. is true; .F., .U. and $ are false.</summary>
		public static bool StripBool(string s, ref int pos, int len)
		{
			return string.Compare(StripField(s, ref pos, len).Trim('.'), "T", true) == 0;
		}
		/// <summary>The text between the quotes, still encoded (see Decode); "" for $.</summary>
		public static string StripString(string s, ref int pos, int len)
		{
			string field = StripField(s, ref pos, len);
			if (field.Length >= 2 && field[0] == '\'' && field[field.Length - 1] == '\'')
				return field.Substring(1, field.Length - 2);
			return "";
		}

		static int LinkId(string field)
		{
			field = field.Trim();
			if (field.StartsWith("#") && int.TryParse(field.Substring(1), NumberStyles.Integer, Invariant, out int id))
				return id;
			return 0;
		}
		static double ParseDouble(string field)
		{
			if (double.TryParse(field, NumberStyles.Float, Invariant, out double d))
				return d;
			return double.NaN;
		}
		/// <summary>The items of a list field "(a,b)"; none for $ or ().</summary>
		internal static List<string> ListItems(string field)
		{
			field = field.Trim();
			if (field.Length < 2 || field[0] != '(')
				return new List<string>();
			return SplitLineFields(field.Substring(1, field.Length - 2)).Where(x => x.Length > 0).ToList();
		}
		#endregion
	}
}
