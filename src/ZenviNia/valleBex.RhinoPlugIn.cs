using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Rhino;

namespace ZenviNia
{
	/// <summary>
	/// Basic functions shared by the plug-in
	/// </summary>
	public static class valleBex
	{
		public static NumberFormatInfo CurrentNumberFormat;

		public static NumberFormatInfo niDOT;

		public static NumberFormatInfo niCOMMA;

		public static double DEGREES_TO_RADIANS;

		public static double RADIANS_TO_DEGREES;

		public static double TWOPI;

		public static double HALFPI;

		/// <summary>
		/// The static constructor runs before first use of any member, so the number formats below
		/// are ready for every parser here.
		/// </summary>
		static valleBex()
		{
			DEGREES_TO_RADIANS = 0.017453292519943295;
			RADIANS_TO_DEGREES = 57.29577951308232;
			TWOPI = 6.283185307179586;
			HALFPI = 1.5707963267948966;
			CultureInfo dotCulture = new CultureInfo(StringTable2.ed(25552));
			// Clones keep later edits from touching the culture's shared NumberFormatInfo;
			// CurrentNumberFormat starts as a separate copy, not the niDOT instance.
			CurrentNumberFormat = (NumberFormatInfo)dotCulture.NumberFormat.Clone();
			niDOT = (NumberFormatInfo)dotCulture.NumberFormat.Clone();
			niCOMMA = (NumberFormatInfo)new CultureInfo(StringTable2.ed(25551)).NumberFormat.Clone();
		}

		/// <summary>
		/// Enable/Disable Rhino warnings
		/// </summary>
		/// <param name="enable">Rhino internal warning status</param>
		public static void warningsOLE(bool enable)
		{
			Rhino.Runtime.HostUtils.DisplayOleAlerts(enable);
		}

		/// <summary>
		/// Returns string containg only ascii characters of the input string
		/// </summary>
		/// <param name="s">string to filter</param>
		/// <returns></returns>
		public static string ASCII(string s)
		{
			Encoding aSCII = Encoding.ASCII;
			Encoding unicode = Encoding.Unicode;
			// Characters outside ASCII are replaced by the encoder fallback, so length is kept but
			// accented letters change.
			return aSCII.GetString(Encoding.Convert(unicode, aSCII, unicode.GetBytes(s)));
		}

		/// <summary>
		/// Sets the number format info to that with a '.' as the decimal marker
		/// </summary>
		/// <returns>Current number format info</returns>
		public static NumberFormatInfo setDot()
		{
			// Returns the previous format so the caller can restore it after parsing with the dot
			// separator.
			NumberFormatInfo result = CurrentNumberFormat;
			CurrentNumberFormat = niDOT;
			return result;
		}

		/// <summary>
		/// Sets the number format info to that with a ',' as the decimal marker
		/// </summary>
		/// <returns>Current number format info</returns>
		public static NumberFormatInfo setComma()
		{
			// Returns the previous format so the caller can restore it after parsing with the
			// comma separator.
			NumberFormatInfo result = CurrentNumberFormat;
			CurrentNumberFormat = niCOMMA;
			return result;
		}

		internal static IWin32Window MainWindow
		{
			get
			{
				return RhinoApp.MainApplicationWindow;
			}
		}

		/// <summary>
		/// Sets text on the clipboard using System.Windows.Forms.Clipboard
		/// </summary>
		/// <param name="text">Text to be inserted into the clipboard</param>
		public static void SetClipboardText(string text)
		{
			Clipboard.SetText(text);
		}

		/// <summary>
		/// Writes a message line to the Rhino command window
		/// </summary>
		/// <param name="msg">Message to write</param>
		public static void printMessage(string msg)
		{
			RhinoApp.Write(msg + "\r\n");
		}

		/// <summary>
		/// Parses a date string of the form yyyyMMdd with an optional _HHmm time suffix
		/// </summary>
		/// <param name="dateString">String to parse</param>
		/// <param name="date">Parsed date</param>
		/// <returns>True if the string could be read as a date</returns>
		public static bool parseSSIDate(string dateString, ref DateTime date)
		{
			// Null input throws here. Only the part before the first underscore is checked for
			// length.
			string[] array = dateString.Split("_".ToCharArray());
			string[] array2 = array;
			string text = array2[0];
			string text2 = "";
			if (array2.GetUpperBound(0) > 0)
			{
				text2 = array2[1];
			}
			if (text.Length < 8)
			{
				return false;
			}
			// Reads from dateString, not the date part, so "20250923_1957" gives 2025-09-23.
			// Non-digits or an invalid month or day throw rather than returning false.
			date = new DateTime(int.Parse(dateString.Substring(0, 4)), int.Parse(dateString.Substring(4, 2)), int.Parse(dateString.Substring(6, 2)));
			if (text2 != "")
			{
				// The time part needs at least four digits, HHmm; a shorter suffix throws.
				date = new DateTime(date.Year, date.Month, date.Day, int.Parse(text2.Substring(0, 2)), int.Parse(text2.Substring(2, 2)), 0);
			}
			return true;
		}

		/// <summary>
		/// Create a string representing a date
		/// </summary>
		/// <param name="ggDate"></param>
		/// <param name="incTime">Whether the time of day is included in the string</param>
		/// <returns></returns>
		public static string ggDateToString(DateTime ggDate, bool incTime)
		{
			string text2 = "";
			// Manual zero padding gives yyyyMMdd, and yyyyMMdd_HHmm when incTime is set, the same
			// shape parseSSIDate reads.
			if (ggDate.Month < 10)
			{
				text2 = "0";
			}
			string text3 = "";
			if (ggDate.Day < 10)
			{
				text3 = "0";
			}
			string text4 = ggDate.Year.ToString() + text2 + ggDate.Month.ToString() + text3 + ggDate.Day.ToString();
			if (incTime)
			{
				string text5 = "";
				string text6 = "";
				if (ggDate.Hour < 10)
				{
					text5 = "0";
				}
				if (ggDate.Minute < 10)
				{
					text6 = "0";
				}
				text4 = text4 + "_" + text5 + ggDate.Hour.ToString() + text6 + ggDate.Minute.ToString();
			}
			return text4;
		}

		/// <summary>
		/// Convert feet and inches string to number
		/// </summary>
		/// <param name="value">String in the format: [X']X[/X]</param>
		/// <returns></returns>
		public static double FractionalFeetToNumber(string value)
		{
			double result = 0.0;
			double num2 = 1.0;
			// Backslashes are dropped before parsing. Empty or whitespace input returns 0; null
			// throws.
			value = value.Trim().Replace("\\", "");
			if (string.IsNullOrEmpty(value))
			{
				return 0.0;
			}
			// Only a leading minus sets the sign; the minus after the feet mark separates whole
			// inches from the fraction.
			if (value[0] == '-')
			{
				num2 = -1.0;
				value = value.Substring(1);
			}
			int num3 = value.IndexOf('\'');
			if (num3 >= 0)
			{
				if (num3 > 0)
				{
					// Feet that fail to parse count as 0 rather than raising an error.
					double.TryParse(value.Substring(0, num3).Trim(), out result);
				}
				value = value.Substring(num3 + 1);
			}
			double result3 = 0.0;
			string text2 = "";
			num3 = value.IndexOf('-');
			if (num3 >= 0)
			{
				if (num3 > 0)
				{
					double.TryParse(value.Substring(0, num3).Trim(), out result3);
				}
				text2 = value.Substring(num3 + 1);
			}
			else
			{
				// Without a dash, a slash marks a bare fraction such as "3/4"; otherwise the text
				// is whole inches.
				num3 = value.IndexOf("/");
				if (num3 > 0)
				{
					text2 = value;
				}
				else
				{
					double.TryParse(value.Trim(), out result3);
				}
			}
			if (!string.IsNullOrEmpty(text2))
			{
				num3 = text2.IndexOf("/");
				if (num3 > 0)
				{
					double result4 = 0.0;
					double result5 = 0.0;
					string text3 = text2.Substring(0, num3).Trim();
					int num4 = text3.LastIndexOf(' ');
					if (num4 > 0)
					{
						double result6 = 0.0;
						if (double.TryParse(text3.Substring(0, num4).Trim(), out result6))
						{
							result3 += result6;
						}
						text3 = text3.Substring(num4 + 1).Trim();
					}
					// A zero denominator gives infinity here, because double division does not
					// throw.
					if (double.TryParse(text3, out result4) && double.TryParse(text2.Substring(num3 + 1).Trim(), out result5))
					{
						result3 += result4 / result5;
					}
				}
			}
			// Inches become feet: "5'6-1/2" gives 5 + 6.5/12 = 5.5417.
			return num2 * (result + result3 / 12.0);
		}

		/// <summary>
		/// Extract a number from the start of a string
		/// </summary>
		/// <param name="str">String to read number from</param>
		/// <param name="index">Sub-string index after the initial number</param>
		/// <returns></returns>
		public static double extractInitialNumber(string str, ref int index)
		{
			double result = 0.0;
			double parsed;
			int num = 0;
			string text = "0123456789.-";
			// Skips to the first digit, '.' or '-'. With none of these present, the start is the
			// end of the string and 0 is returned.
			while (num < str.Length && !text.Contains(str[num].ToString()))
			{
				num++;
			}
			int startIndex = num;
			num = 1;
			int num2 = str.Length - startIndex;
			// Grows the substring one character at a time while it still parses, keeping the
			// longest numeric prefix.
			while (num <= num2 && double.TryParse(str.Substring(startIndex, num), NumberStyles.Any, CurrentNumberFormat, out parsed))
			{
				result = parsed;
				num++;
			}
			// The loop exits one past the last good length, so index points one character beyond
			// the parsed number.
			index = startIndex + num;
			return result;
		}

		/// <summary>
		/// Returns true if the string matches the given wildcard pattern
		/// </summary>
		/// <param name="pattern">pattern to match (contains '*', '+', '?' chars)</param>
		/// <param name="text">input string to match with the pattern</param>
		/// <param name="caseSensitive">Whether the matching should be case sensitive</param>
		/// <returns></returns>
		public static bool WildCardMatch(string pattern, string text, bool caseSensitive)
		{
			pattern = pattern.Replace(StringTable2.ed(24576), StringTable2.ed(24676));
			pattern = pattern.Replace(StringTable2.ed(24660), StringTable2.ed(24576));
			pattern = pattern.Replace(StringTable2.ed(24654), StringTable2.ed(26298));
			pattern = pattern.Replace(StringTable2.ed(25773), StringTable2.ed(25844));
			pattern = pattern.Replace(StringTable2.ed(25839), StringTable2.ed(25825));
			// The rewritten pattern is not anchored by this method, so a match anywhere in text
			// counts.
			RegexOptions options = (caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
			return new Regex(pattern, options).IsMatch(text);
		}

		/// <summary>
		/// Splits tab separated text into its fields
		/// </summary>
		/// <param name="text">Text to split</param>
		/// <returns></returns>
		public static string[] split(string text)
		{
			string text2 = "";
			List<string> list = new List<string>();
			int i = 0;
			while (i < text.Length)
			{
				// A quote resets the field to a fixed text before the quote itself is added.
				if (text[i] == '"')
				{
					text2 = StringTable2.ed(25644);
				}
				char c = text[i];
				if (c == '\t')
				{
					list.Add(text2);
					text2 = "";
				}
				else if (c == '\\')
				{
					while (++i < text.Length)
					{
						if (text[i] == '\n')
						{
							break;
						}
					}
					while (++i < text.Length && text[i] == '\t')
					{
					}
					i--;
				}
				else
				{
					text2 += text[i].ToString();
				}
				i++;
			}
			// A trailing empty field is not added, so "a\t" yields one field, not two.
			if (text2 != "")
			{
				list.Add(text2);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Splits text at the given delimiters, skipping empty entries
		/// </summary>
		/// <param name="text">Text to split</param>
		/// <param name="delims"> delimiters that indicate the end of a string</param>
		/// <returns></returns>
		public static string[] splitIgnoreConsequtive(string text, char[] delims)
		{
			string text2 = "";
			List<string> list = new List<string>();
			int i = 0;
			while (i < text.Length)
			{
				if (text[i] == '"')
				{
					text2 = StringTable2.ed(25646);
				}
				bool flag = false;
				char c = text[i];
				for (int j = 0; j < delims.Length; j++)
				{
					if (c == delims[j])
					{
						flag = true;
						break;
					}
				}
				// Runs of delimiters produce no empty fields: "a,,b" yields two fields.
				if (flag)
				{
					if (text2 != "")
					{
						list.Add(text2);
						text2 = "";
					}
				}
				else
				{
					text2 += text[i].ToString();
				}
				i++;
			}
			if (text2 != "")
			{
				list.Add(text2);
			}
			return list.ToArray();
		}

		/// <summary>
		/// Returns a instance of a type constructed using its default constructor and a string
		/// </summary>
		/// <param name="type">Type of instance to construct</param>
		/// <param name="value">Value to use in construction</param>
		/// <returns>New instance of the specified type </returns>
		public static object FromString(Type type, string value)
		{
			// Finds only a public Parse(string); exceptions from Parse come back wrapped by
			// reflection.
			MethodInfo method = type.GetMethod("Parse", new Type[1] { typeof(string) });
			if (method == null)
			{
				throw new InvalidOperationException("Type must contain a static Parse(string) method");
			}
			return method.Invoke(null, new object[1] { value });
		}

		internal static string ResolvePath(string relativePath, string basePath)
		{
			if (string.IsNullOrEmpty(relativePath))
			{
				return "";
			}
			// Only paths beginning with '.' are resolved; all others are returned unchanged.
			if (relativePath[0] != '.')
			{
				return relativePath;
			}
			// A base path with an extension is taken as a file, so its folder is used.
			if (Path.HasExtension(basePath))
			{
				basePath = Path.GetDirectoryName(basePath);
			}
			return Path.GetFullPath(Path.Combine(basePath, relativePath));
		}

		/// <summary>
		/// Returns Color converted to an integer
		/// </summary>
		/// <param name="color">Color to convert</param>
		/// <returns></returns>
		public static int ToRGB(Color color)
		{
			if (!color.IsEmpty)
			{
				// Packs as 0xRRGGBB with alpha dropped: red 255 gives 16711680.
				return color.R * 256 * 256 + color.G * 256 + color.B;
			}
			return 0;
		}

		/// <summary>
		/// Convert colour to string
		/// </summary>
		/// <param name="color"></param>
		/// <returns></returns>
		public static string colorString(Color color)
		{
			string text = "kNone";
			// Color.Empty is written as "kNone" rather than an RGB value.
			if (color != Color.Empty)
			{
				text = "RGB(" + string.Format("{0:0}", color.R) + "," + string.Format("{0:0}", color.G) + "," + string.Format("{0:0}", color.B) + ")";
			}
			return text;
		}

		/// <summary>
		/// Sets a contour colour range from purple to red
		/// </summary>
		/// <param name="percent">Percentage location in range 0 to 1</param>
		/// <returns></returns>
		public static Color contourColour(double percent)
		{
			if (percent <= 0.0)
			{
				return HSVtoRGB(270.0, 100.0, 100.0);
			}
			if (percent >= 1.0)
			{
				return HSVtoRGB(0.0, 100.0, 100.0);
			}
			// Hue runs from 270 at 0 to 0 at 1, so 0.5 maps to hue 135.
			return HSVtoRGB((1.0 - percent) * 270.0, 100.0, 100.0);
		}

		/// <summary>
		/// Sets a contour colour range from black to white
		/// </summary>
		/// <param name="percent">Percentage location in range 0 to 1</param>
		/// <returns></returns>
		public static Color contourGrey(double percent)
		{
			if (percent <= 0.0)
			{
				return Color.FromArgb(0, 0, 0);
			}
			if (percent >= 1.0)
			{
				return Color.FromArgb(255, 255, 255);
			}
			// Channels are truncated, so 0.5 gives 127 on each.
			return Color.FromArgb((int)(255.0 * percent), (int)(255.0 * percent), (int)(255.0 * percent));
		}

		/// <summary>
		/// Convert from colour in Hue, saturation, value coordinates ot Red Green and Blue
		/// </summary>
		/// <param name="H">Hue</param>
		/// <param name="S">Saturation</param>
		/// <param name="V">Value</param>
		/// <returns></returns>
		public static Color HSVtoRGB(double H, double S, double V)
		{
			// Inputs are clamped to H 0-360 and S, V 0-100.
			H = Math.Max(0.0, Math.Min(360.0, H));
			S = Math.Max(0.0, Math.Min(100.0, S));
			double num = Math.Max(0.0, Math.Min(100.0, V));
			S /= 100.0;
			num /= 100.0;
			if (S == 0.0)
			{
				double num2 = num;
				double num3 = num2;
				double item = num2;
				return Color.FromArgb((int)(item * 255.0), (int)(num3 * 255.0), (int)(num2 * 255.0));
			}
			H /= 60.0;
			// H = 360 gives sector 6, which takes the default branch and reads as red, the same as
			// hue 0.
			int num4 = (int)Math.Floor(H);
			double num5 = H - (double)num4;
			double item2 = num * (1.0 - S);
			double item3 = num * (1.0 - S * num5);
			double item4 = num * (1.0 - S * (1.0 - num5));
			double item5;
			double item6;
			double item7;
			switch (num4)
			{
			case 0:
				item5 = num;
				item6 = item4;
				item7 = item2;
				break;
			case 1:
				item5 = item3;
				item6 = num;
				item7 = item2;
				break;
			case 2:
				item5 = item2;
				item6 = num;
				item7 = item4;
				break;
			case 3:
				item5 = item2;
				item6 = item3;
				item7 = num;
				break;
			case 4:
				item5 = item4;
				item6 = item2;
				item7 = num;
				break;
			default:
				item5 = num;
				item6 = item2;
				item7 = item3;
				break;
			}
			return Color.FromArgb((int)(item5 * 255.0), (int)(item6 * 255.0), (int)(item7 * 255.0));
		}

		/// <summary>
		/// Create a deterministic <see cref="T:System.Guid" /> as described in https://tools.ietf.org/html/rfc4122#section-4.3
		/// </summary>
		/// <param name="namespaceId">Unique Identifier for the namespace of this <see cref="T:System.Guid" /></param>
		/// <param name="name">A string that will be used to create a <see cref="T:System.Guid" /></param>
		/// <returns>A deterministic <see cref="T:System.Guid" /> generated from the given <paramref name="namespaceId" /> and <paramref name="name" /></returns>
		public static Guid Create(Guid namespaceId, string name)
		{
			// Defaults to version 5, which hashes with SHA-1.
			return Create(namespaceId, name, 5);
		}

		/// <summary>
		/// Create a deterministic <see cref="T:System.Guid" /> as described in https://tools.ietf.org/html/rfc4122#section-4.3
		/// </summary>
		/// <param name="namespaceId">Unique Identifier for the namespace of this <see cref="T:System.Guid" /></param>
		/// <param name="name">A string that will be used to create a <see cref="T:System.Guid" /></param>
		/// <param name="version">Version 5 '<see cref="T:System.Guid" />s are generated using SHA1 or version 3 '<see cref="T:System.Guid" />s are generated using MD5</param>
		/// <returns>A deterministic <see cref="T:System.Guid" /> generated from the given <paramref name="namespaceId" /> and <paramref name="name" /></returns>
		public static Guid Create(Guid namespaceId, string name, int version)
		{
			if (name == null)
			{
				throw new ArgumentNullException("name");
			}
			return Create(namespaceId, Encoding.UTF8.GetBytes(name), version);
		}

		/// <summary>
		/// Create a deterministic <see cref="T:System.Guid" /> as described in https://tools.ietf.org/html/rfc4122#section-4.3 from the given byte array (instead of from an encoded string)
		/// </summary>
		/// <param name="namespaceId">Unique Identifier for the namespace of this <see cref="T:System.Guid" /></param>
		/// <param name="nameBytes">An array containing the bytes that will be used to create a <see cref="T:System.Guid" /></param>
		/// <returns>A deterministic <see cref="T:System.Guid" /> generated from the given <paramref name="namespaceId" /> and <paramref name="nameBytes" /></returns>
		public static Guid Create(Guid namespaceId, byte[] nameBytes)
		{
			return Create(namespaceId, nameBytes, 5);
		}

		/// <summary>
		/// Create a deterministic <see cref="T:System.Guid" /> as described in https://tools.ietf.org/html/rfc4122#section-4.3 from the given byte array (instead of from an encoded string)
		/// </summary>
		/// <param name="namespaceId">Unique Identifier for the namespace of this <see cref="T:System.Guid" /></param>
		/// <param name="nameBytes">An array containing the bytes that will be used to create a <see cref="T:System.Guid" /></param>
		/// <param name="version">Version 5 '<see cref="T:System.Guid" />s are generated using SHA1 or version 3 '<see cref="T:System.Guid" />s are generated using MD5</param>
		/// <returns>A deterministic <see cref="T:System.Guid" /> generated from the given <paramref name="namespaceId" /> and <paramref name="nameBytes" /></returns>
		public static Guid Create(Guid namespaceId, byte[] nameBytes, int version)
		{
			if (version != 3 && version != 5)
			{
				throw new ArgumentOutOfRangeException("version", "version must be either 3 or 5.");
			}
			byte[] array = namespaceId.ToByteArray();
			// .NET stores the first three Guid fields little-endian; swapping gives the network
			// byte order the hash is defined over.
			SwapGuidByteOrder(array);
			byte[] array2 = array.Concat(nameBytes).ToArray();
			HashAlgorithm hashAlgorithm;
			if (version != 3)
			{
				hashAlgorithm = SHA1.Create();
			}
			else
			{
				hashAlgorithm = MD5.Create();
			}
			byte[] array3;
			using (HashAlgorithm hashAlgorithm2 = hashAlgorithm)
			{
				array3 = hashAlgorithm2.ComputeHash(array2);
			}
			byte[] array4 = new byte[16];
			Array.Copy(array3, 0, array4, 0, 16);
			// The version number goes into the high nibble of byte 6.
			array4[6] = (byte)((array4[6] & 0xF) | (version << 4));
			// Sets the variant bits to binary 10xxxxxx.
			array4[8] = (byte)((array4[8] & 0x3F) | 0x80);
			// Swaps back so the Guid constructor reads the big-endian layout correctly.
			SwapGuidByteOrder(array4);
			return new Guid(array4);
		}

		internal static void SwapGuidByteOrder(byte[] s)
		{
			byte[] array = s;
			// Reverses bytes 0-3, then 4-5 and 6-7, matching the Guid field widths.
			SwapBytes(s, 1, 2);
			SwapBytes(array, 0, 3);
			SwapBytes(s, 4, 5);
			SwapBytes(s, 6, 7);
		}

		private static void SwapBytes(byte[] s, int first, int second)
		{
			byte b = s[first];
			s[first] = s[second];
			s[second] = b;
		}
	}
}
