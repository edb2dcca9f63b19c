/*
 * Turns raw text from a file, the clipboard or a string into lines, tokens, vectors and number
 * tuples, and reads or edits inline {name:value} groups. File and clipboard text both pass through
 * SplitLines, which breaks at every LineSeparators character, and then through
 * JoinContinuationLines, which merges lines ending in ContinuationChar. The static char fields are
 * writable settings shared by every caller. ContainsTerminator and JoinContinuationLines do no
 * work while these fields keep their initial values. The three {name:value} helpers scan the same
 * way: up to '{', then the name up to ':', then the value up to '}'. The tuple parsers read
 * numbers with valleBex.niDOT, and double.Parse raises an exception on text it cannot read.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using ZenviNia;
using Rhino.Geometry;

internal static class TextParsing
{
    /// <summary>
    /// JoinContinuationLines puts this between a line and the continuation line it absorbs.
    /// </summary>
    internal static char NewLineChar = '\n';
    /// <summary>
    /// While this keeps its initial '\n', ContainsTerminator returns false without scanning.
    /// </summary>
    internal static char TerminatorChar = '\n';
    /// <summary>
    /// While this stays '~', JoinContinuationLines hands the lines back untouched; any other value
    /// makes a line ending in it join the next one.
    /// </summary>
    internal static char ContinuationChar = '~';
    /// <summary>
    /// Each of these characters ends a line in SplitLines, so brackets, commas, braces, tabs,
    /// vertical tabs and backslashes split text just as newlines do.
    /// </summary>
    internal static char[] LineSeparators = "(),{}\t\v\r\n\\".ToCharArray();

    /// <summary>
    /// Splits "name--index-rest" into a name and an index. "Beam--3-x" gives "Beam" with 3,
    /// "Beam--x" gives "Beam" with 1 because "x" fails to parse, and "Beam-x" gives "Beam" with 1.
    /// Text with no '-' comes back whole, with index 1.
    /// </summary>
    internal static string ParseNameAndIndex(string text, ref int index)
    {
        int start = text.IndexOf("--");
        if (start >= 0)
        {
            // The number ends at the next single '-'; if there is none, everything after "--" is
            // read as the number.
            int end = text.IndexOf("-", start + 2);
            string number = (end < 0 ? text.Substring(start + 2) : text.Substring(start + 2, end - start - 2));
            if (!int.TryParse(number, out index))
                index = 1;
            return text.Substring(0, start);
        }
        index = 1;
        start = text.IndexOf("-");
        if (start >= 0)
            return text.Substring(0, start);
        return text;
    }

    /// <summary>
    /// Returns the text before the first '~', or the whole text if there is none: "ab~cd" gives
    /// "ab".
    /// </summary>
    internal static string TruncateAtFirstMarker(string text)
    {
        int marker = text.IndexOf("~");
        if (marker < 0)
        {
            marker = text.IndexOf("~");
            if (marker < 0)
                return text;
        }
        return text.Substring(0, marker);
    }

    /// <summary>
    /// Tokenizes with TokenizeCommandLine and rejoins with single spaces, dropping count + 1
    /// trailing tokens: five tokens with count 1 keep the first three. GetRange throws if there are
    /// fewer than count + 1 tokens, and JoinTokens throws if none remain.
    /// </summary>
    internal static string JoinAllButLast(string text, int count)
    {
        List<string> tokens = TokenizeCommandLine(text);
        return JoinTokens(tokens.GetRange(0, tokens.Count - count - 1));
    }

    /// <summary>
    /// Puts exactly one space between tokens. Quotes that TokenizeCommandLine removed are not put
    /// back, and an empty list throws at tokens[0].
    /// </summary>
    internal static string JoinTokens(List<string> tokens)
    {
        string joined = tokens[0];
        for (int i = 1; i < tokens.Count; i++)
            joined += (" " + tokens[i]);
        return joined;
    }

    /// <summary>
    /// Expects exactly three numbers split by '&lt;' or '&gt;', such as "1&lt;2&lt;3". The numbers
    /// are read with valleBex.CurrentNumberFormat. Any other part count, or any part that fails to
    /// parse, gives Vector3d.Unset.
    /// </summary>
    internal static Vector3d ParseVector3d(string text)
    {
        // Both '<' and '>' split, so "1<2>3" and "1>2>3" read the same, and "<1<2" gives an empty
        // first part that fails to parse.
        string[] parts = text.Split("<>".ToCharArray());
        // An upper bound of 2 means exactly three parts.
        if (parts.GetUpperBound(0) == 2)
        {
            Vector3d vector = new Vector3d();
            if (!(double.TryParse(parts[0], NumberStyles.Any, valleBex.CurrentNumberFormat, out double x)))
                return Vector3d.Unset;
            else
                vector.X = x;
            if (!(double.TryParse(parts[1], NumberStyles.Any, valleBex.CurrentNumberFormat, out double y)))
                return Vector3d.Unset;
            else
                vector.Y = y;
            if (!(double.TryParse(parts[2], NumberStyles.Any, valleBex.CurrentNumberFormat, out double z)))
                return Vector3d.Unset;
            else
                vector.Z = z;
            return vector;
        }
        return Vector3d.Unset;
    }

    /// <summary>
    /// Skips any leading non-letters and returns the first run of letters: "12ab3cd" gives "ab".
    /// Text with no letter gives "".
    /// </summary>
    internal static string ReadLeadingLetters(string text)
    {
        for (int i = 0; i < text.Length;)
        {
            char c = text[i++];
            if (char.IsLetter(c))
            {
                string letters = c.ToString();
                for (; i < text.Length;)
                {
                    c = text[i++];
                    if (!char.IsLetter(c))
                        return letters;
                    letters += c.ToString();
                }
                return letters;
            }
        }
        return "";
    }

    /// <summary>
    /// Inserts one space wherever a digit run meets a letter run, in either order, and copies every
    /// other character. "ab12cd" gives "ab 12 cd", while "a-1" stays "a-1" because the '-' clears
    /// both flags.
    /// </summary>
    internal static string SeparateLetterDigitRuns(string text)
    {
        string result = "";
        bool inDigits = false;
        bool inLetters = false;
        int j = 0;
        while (j < text.Length)
        {
            char c = text[j];
            if (char.IsDigit(c))
            {
                inDigits = true;
                if (inLetters)
                {
                    inLetters = false;
                    result = result + " " + c;
                }
                else
                {
                    result += c;
                }
            }
            else if (char.IsLetter(c))
            {
                inLetters = true;
                if (inDigits)
                {
                    inDigits = false;
                    result = result + " " + c;
                }
                else
                {
                    result += c;
                }
            }
            else
            {
                inDigits = false;
                inLetters = false;
                result += c;
            }
            j++;
        }
        return result;
    }

    /// <summary>
    /// Returns the text before the first ')' that closes no '(' inside this text, or "" if there is
    /// none: "a(b)c)d" gives "a(b)c". Paired with TextAfterFirstMarker, "f(a(b)c)d" yields "a(b)c",
    /// the contents of the first bracket.
    /// </summary>
    public static string TrimToMatchingParen(string text)
    {
        int depth = 0;
        for (int j = 0; j < text.Length; j++)
        {
            char c = text[j];
            if (c == '(')
                depth++;
            if (c == ')')
            {
                if (depth == 0)
                    return text.Substring(0, j);
                depth--;
            }
        }
        return "";
    }

    /// <summary>
    /// Splits on whitespace and keeps double-quoted runs together with their quotes removed. The
    /// input "a  \"b c\" d" gives a, b c and d, and an empty pair of quotes gives an empty token.
    /// </summary>
    internal static List<string> TokenizeCommandLine(string text)
    {
        string token = "";
        List<string> list = new List<string>();
        // Every '~' is deleted before scanning, so none can appear in a token, even inside quotes.
        text = text.Replace("~", "");
        int length = text.Length;
        int j = 0;
        while (j < length)
        {
            if (char.IsWhiteSpace(text[j]))
                j++;
            else
                break;
        }
        while (j < length)
        {
            if (text[j] == '"')
            {
                j++;
                while (j < length && text[j] != '\"')
                    token += text[j++];
            }
            // An unclosed quote runs to the end of the text; the check after the loop still adds
            // what was read.
            if (j >= length)
                break;
            // A closing quote ends the token just as whitespace does, so text right after a quote
            // starts a new token.
            if (char.IsWhiteSpace(text[j]) || text[j] == '"')
            {
                list.Add(token.Trim());
                token = "";
                j++;
                while (j < length)
                {
                    if (!char.IsWhiteSpace(text[j]))
                        break;
                    j++;
                }
                // Steps back one place so that the j++ below lands on the first non-blank
                // character instead of skipping it.
                if (j < length && !char.IsWhiteSpace(text[j]))
                    j--;
            }
            else
                token += text[j];
            j++;
        }
        // Adds the last token, since no whitespace follows it to end it.
        if (token != "")
            list.Add(token.Trim());
        return list;
    }

    /// <summary>
    /// Splits on delimiter after deleting every 'ƹ' and skipping leading whitespace. A run of
    /// delimiters counts as one: "a,,b,c" with ',' gives a, b and c. A leading delimiter gives an
    /// empty first value, a trailing one adds nothing, and whitespace inside values is kept.
    /// </summary>
    internal static List<string> SplitByDelimiter(string text, char delimiter)
    {
        string value = "";
        List<string> list = new List<string>();
        text = text.Replace("ƹ", "");
        int length = text.Length;
        int j = 0;
        while (j < length)
        {
            if (char.IsWhiteSpace(text[j]))
                j++;
            else
                break;
        }
        while (j < length)
        {
            if (text[j] == '"')
            {
                value = "";
                while (j < text.Length && text[j] != '\"')
                    value += text[j++];
            }
            if (text[j] == delimiter)
            {
                list.Add(value);
                value = "";
                j++;
                while (j < length)
                {
                    if (text[j] != delimiter)
                        break;
                    j++;
                }
                // Steps back so that the j++ below lands on the first character after the run of
                // delimiters.
                j--;
            }
            else if (j < length)
                value += text[j];
            j++;
        }
        if (value != "")
            list.Add(value);
        return list;
    }

    /// <summary>
    /// Removes one leading and one trailing '"' independently of each other: "\"ab\"" and "\"ab"
    /// both give ab.
    /// </summary>
    internal static string UnquoteString(string text)
    {
        string result = text;
        if (text.StartsWith("\""))
            result = text.Substring(1);
        if (text.EndsWith("\""))
            result = result.Substring(0, result.Length - 1);
        return result;
    }

    /// <summary>
    /// Ignores its argument and returns true for every line.
    /// </summary>
    internal static bool AcceptAnyLine(string line)
    {
        return true;
    }

    /// <summary>
    /// True only when TerminatorChar comes before any non-whitespace character. With ';' set, "
    /// ;x" is true and "x;" is false.
    /// </summary>
    internal static bool ContainsTerminator(string text)
    {
        if (TerminatorChar == '\n')
            return false;
        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (c == TerminatorChar)
                return true;
            if (!char.IsWhiteSpace(c))
                return false;
        }
        return false;
    }

    /// <summary>
    /// Reads the whole file as ISO-8859-1 and splits it with SplitLines. An empty path, or a path
    /// with no file, gives null rather than an empty list.
    /// </summary>
    internal static List<string> ReadLinesFromFile(string path)
    {
        if (!string.IsNullOrEmpty(path) && File.Exists(path))
        {
            StreamReader streamReader = new StreamReader(path, Encoding.GetEncoding("ISO-8859-1"));
            string text = streamReader.ReadToEnd();
            streamReader.Close();
            return SplitLines(text);
        }
        return null;
    }
    /// <summary>
    /// Passes actionMessage to the dialog as its filter and returns the chosen path through
    /// fileName. A cancelled dialog yields "" for the path and null for the lines.
    /// </summary>
    internal static List<string> BrowseForLines(string actionMessage, out string fileName)
    {
        fileName = ShowOpenFileDialog(actionMessage);
        return ReadLinesFromFile(fileName);
    }

    /// <summary>
    /// filter must use the OpenFileDialog Filter form, such as "Text|*.txt", or setting it throws
    /// ArgumentException. Returns "" unless the user confirms an existing file.
    /// </summary>
    internal static string ShowOpenFileDialog(string filter)
    {
        OpenFileDialog openFileDialog;
        (openFileDialog = new OpenFileDialog()).CheckFileExists = true;
        openFileDialog.Filter = filter;
        if(DialogResult.OK == openFileDialog.ShowDialog())
            return openFileDialog.FileName;
        return "";
    }

    /// <summary>
    /// Clipboard access needs an STA thread. With no data or no text on the clipboard,
    /// Convert.ToString(null) gives "", and the result is a list of one empty line.
    /// </summary>
    internal static List<string> ReadClipboardLines()
    {
        IDataObject dataObject = Clipboard.GetDataObject();
        return SplitLines(Convert.ToString(dataObject?.GetData(DataFormats.Text)));
    }
    internal static List<string> SplitLines(string text)
    { 
        // Removes '\r' first, then splits at each separator while keeping empty pieces: "a(b)\nc"
        // gives a, b, "" and c.
        return JoinContinuationLines(text.Replace("\r", string.Empty).Split(LineSeparators));
    }
    /// <summary>
    /// Trims each line. A line ending in ContinuationChar loses that character and takes in the
    /// next trimmed line after NewLineChar, repeating while the result still ends in it. With '+',
    /// the lines "a+", "b+", "c" and "d" give "a\nb\nc" and "d".
    /// </summary>
    internal static List<string> JoinContinuationLines(string[] lines)
    {
        List<string> list = new List<string>();
        int upperBound = lines.GetUpperBound(0);
        // The default '~' turns joining off, so lines come back untrimmed and unmerged.
        if (ContinuationChar == '~')
        {
            list.AddRange(lines);
            return list;
        }
        string continuation = ContinuationChar.ToString();
        for (int i = 0; i <= upperBound; i++)
        {
            string text = lines[i].Trim();
            while (text.EndsWith(continuation))
            {
                text = text.Substring(0, text.Length - 1);
                i++;
                // A continuation on the last line only loses its marker.
                if (i > upperBound)
                {
                    break;
                }
                text = text + NewLineChar.ToString() + lines[i].Trim();
            }
            list.Add(text);
        }
        return list;
    }
    /// <summary>
    /// Returns everything after the first '(', or "" if there is none: "f(a)b" gives "a)b".
    /// </summary>
    internal static string TextAfterFirstMarker(string text)
    {
        int i = text.IndexOf('(');
        if (i < 0)
            return "";
        i++;
        return text.Substring(i);
    }
    /// <summary>
    /// Scans the {name:value} groups in order and returns the value of the first whose name
    /// matches, ignoring case. For "{W:5}{h:7}" and "H" it gives "7". Names are not trimmed, so
    /// spaces count. Null or empty text gives "", and no match gives null.
    /// </summary>
    internal static string FindBracedValue(string text, string name)
    {
        if (string.IsNullOrEmpty(text))
            return "";
        for (int i = 0; i < text.Length; )
        {
            while (i < text.Length)
            {
                char c = text[i++];
                if ('{' == c)
                    break;
            }
            string identifier = "";
            while (i < text.Length)
            {
                char c = text[i++];
                if (':' == c)
                    break;
                identifier += c.ToString();
            }
            string values = "";
            while (i < text.Length)
            {
                char c = text[i++];
                if ('}' == c)
                    break;
                values += c.ToString();
            }
            if (string.Compare(identifier, name, true) == 0)
                return values;
        }
        return null;
    }
    /// <summary>
    /// Copies the text but leaves out every group whose name matches, ignoring case: "a{W:5}b{H:7}"
    /// with "w" gives "ab{H:7}". The groups that are kept are rebuilt as "{name:value}".
    /// </summary>
    internal static string ReplaceBracedTokens(string text, string name)
    {
        string str = "";
        for (int i = 0; i < text.Length; )
        {
            string letters = "";
            while (i < text.Length)
            {
                char c = text[i++];
                if ('{' == c)
                    break;
                letters += c.ToString();
            }
            str += letters;
            // A final piece with no '{' has been copied above and ends the scan.
            if (text[i - 1] != '{')
                break;

            string identifier = "";
            while (i < text.Length)
            {
                char c = text[i++];
                if (':' == c)
                    break;
                identifier += c.ToString();
            }

            string values = "";
            while (i < text.Length)
            {
                char c = text[i++];
                if ('}' == c)
                    break;
                values += c.ToString();
            }
            if (string.Compare(identifier, name, true) == 0)
                continue;
            str += "{" + identifier + ":" + values + "}";
        }
        return str;
    }
    /// <summary>
    /// Sets the value of every group whose name matches, ignoring case, and appends a new group if
    /// none matched. "a{W:5}" with "w" and "9" gives "a{W:9}", keeping the group's own spelling of
    /// the name, and "a" with "H" and "7" gives "a{H:7}".
    /// </summary>
    internal static string ReplaceNamedToken(string text, string name, string value)
    {
        string str = "";
        bool replaced = false;
        for (int i = 0; i < text.Length; )
        {
            string letters = "";
            while (i < text.Length)
            {
                char c = text[i++];
                if ('{' == c)
                    break;
                letters += c.ToString();
            }
            if (text[i - 1] != '{')
            {
                str += letters;
                break;
            }

            string identifier = "";
            while (i < text.Length)
            {
                char c = text[i++];
                if (':' == c)
                    break;
                identifier += c.ToString();
            }
            str += letters + "{" + identifier + ":";
            string values = "";
            while (i < text.Length)
            {
                char c = text[i++];
                if ('}' == c)
                    break;
                values += c.ToString();
            }
            if (string.Compare(identifier, name, true) == 0)
            {
                replaced = true;
                str += value + "}";
                continue;
            }
            str += values + "}";
        }
        if (!replaced)
            str += "{" + name + ":" + value + "}";
        return str;
    }
    /// <summary>
    /// Reads "((1,2,3),(4,5,6))" into two triples. Parsing starts at index 2, after the opening
    /// "((". Numbers use valleBex.niDOT.
    /// </summary>
    internal static Tuple<double, double, double>[] ParsePoint3dTuples(string text)
    {
        // Results collect in a scratch array. When it fills, capacity is multiplied by 100 (100,
        // then 10000) and the filled slots are copied across.
        int capacity = 100;
        int count = 0;
        int i = 2;
        int n = text.Length;
        Tuple<double, double, double>[] array = new Tuple<double, double, double>[capacity];
        // This returns the 100-slot scratch array itself, whose entries are all null.
        if (text == "MASK_L")
            return array;
        string value = "";
        while (true)
        {
            char c;
            double x = 0.0;
            double y = 0.0;
            double z = 0.0;
            // Reads x up to the next ',', then y up to the next ',', then z up to ')'.
            while (true)
            {
                c = text[i];
                if (c == ',')
                {
                    x = double.Parse(value, valleBex.niDOT);
                    value = "";
                    break;
                }
                value += c.ToString();
                i++;
            }
            i++;
            while (i < n)
            {
                c = text[i];
                if (c == ',')
                {
                    y = double.Parse(value, valleBex.niDOT);
                    value = "";
                    break;
                }
                value += c.ToString();
                i++;
            }
            i++;
            while (i < n)
            {
                c = text[i];
                if (c == ')')
                {
                    z = double.Parse(value, valleBex.niDOT);
                    value = "";
                    if (count == capacity)
                    {
                        Tuple<double, double, double>[] previous = array;
                        capacity *= 100;
                        array = new Tuple<double, double, double>[capacity];
                        previous.CopyTo(array, 0);
                    }
                    array[count++] = new Tuple<double, double, double>(x, y, z);
                    break;
                }
                value += c.ToString();
                i++;
            }
            // The character after ')' decides what follows: a second ')' ends the list, otherwise
            // it must be the ',' of "),(" and the two increments skip to the next x. For
            // "((1,2,3),(4,5,6))" the scan goes from index 8 to index 10.
            c = text[++i];
            if (c == ')')
                break;
            i++;
            i++;
        }
        // Copies only the filled slots into a result of exact size.
        Tuple<double, double, double>[] result = new Tuple<double, double, double>[count];
        for (int j = 0; j < count; j++)
            result[j] = array[j];
        return result;
    }

    /// <summary>
    /// Works like ParsePoint3dTuples but reads pairs: "((1,2),(3,4))" gives (1,2) and (3,4). It
    /// starts at index 2, grows its buffer the same way, and returns the null-filled 100-slot array
    /// for "MASK_L".
    /// </summary>
    internal static Tuple<double, double>[] ParsePoint2dTuples(string text)
    {
        int capacity = 100;
        int count = 0;
        int i = 2;
        int n = text.Length;
        Tuple<double, double>[] array = new Tuple<double, double>[capacity];
        if (text == "MASK_L")
            return array;
        string value = "";
        while (true)
        {
            char c;
            double item = 0.0;
            double item2 = 0.0;
            while (true)
            {
                c = text[i];
                if (c == ',')
                {
                    item = double.Parse(value, valleBex.niDOT);
                    value = "";
                    break;
                }
                value += c.ToString();
                i++;
            }
            i++;
            while (i < n)
            {
                c = text[i];
                if (c == ')')
                {
                    item2 = double.Parse(value, valleBex.niDOT);
                    value = "";
                    if (count == capacity)
                    {
                        Tuple<double, double>[] previous = array;
                        capacity *= 100;
                        array = new Tuple<double, double>[capacity];
                        previous.CopyTo(array, 0);
                    }
                    array[count++] = new Tuple<double, double>(item, item2);
                    break;
                }
                value += c.ToString();
                i++;
            }
            c = text[++i];
            if (c == ')')
                break;
            i++;
            i++;
        }
        Tuple<double, double>[] result = new Tuple<double, double>[count];
        for (int j = 0; j < count; j++)
            result[j] = array[j];
        return result;
    }
    /// <summary>
    /// Reads "((1,2,3),(4,5,6))" into triples with valleBex.niDOT, ignoring whitespace around the
    /// whole text. "NO COEFFS", blank text, or text that does not start with '(' gives an empty
    /// list.
    /// </summary>
    internal static List<Tuple<double, double, double>> ParseTripleList(string text)
    {
        List<Tuple<double, double, double>> list = new List<Tuple<double, double, double>>();
        if (text == "NO COEFFS")
            return list;
        if (text.Trim().Length == 0)
            return list;
        string value = "";
        int n = text.Length;
        int i = 0;
        while (char.IsWhiteSpace(text[i]))
        {
            i++;
            if (i >= n)
                break;
        }
        // Blank text was rejected above, so both trimming loops stop at a non-whitespace
        // character.
        while (char.IsWhiteSpace(text[n - 1]))
            n--;
        char c = text[i];
        if (c != '(')
            return list;
        // The first '(' is taken as the outer bracket, so a single "(1,2,3)" yields no triples.
        i++;
        // Any characters between groups are skipped until the next '(', so spaces after the commas
        // are accepted here.
        while (i < n)
        {
            c = text[i];
            if (c == '(')
            {
                double item = 0.0;
                double item2 = 0.0;
                double item3 = 0.0;
                i++;
                while (i < n)
                {
                    c = text[i];
                    if (c == ',')
                    {
                        item = double.Parse(value, valleBex.niDOT);
                        value = "";
                        break;
                    }
                    value += c.ToString();
                    i++;
                }
                i++;
                while (i < n)
                {
                    c = text[i];
                    if (c == ',')
                    {
                        item2 = double.Parse(value, valleBex.niDOT);
                        value = "";
                        break;
                    }
                    value += c.ToString();
                    i++;
                }
                i++;
                while (i < n)
                {
                    c = text[i];
                    if (c == ')')
                    {
                        item3 = double.Parse(value, valleBex.niDOT);
                        value = "";
                        list.Add(new Tuple<double, double, double>(item, item2, item3));
                        break;
                    }
                    value += c.ToString();
                    i++;
                }
            }
            i++;
        }
        return list;
    }
    /// <summary>
    /// Reads the digits right after a leading '#': "#12a" gives 12. Text shorter than two
    /// characters, or not starting with '#', gives 0. A '#' with no digits after it makes
    /// int.Parse("") throw FormatException, and too many digits throw OverflowException.
    /// </summary>
    internal static int ParseHashNumber(string text)
    {
        int length = text.Length;
        if (length >= 2)
        {
            char c = text[0];
            if (c == '#')
            {
                string digits = "";
                for (int i = 1; i < length; i++)
                {
                    char c2 = text[i];
                    if (!char.IsDigit(c2))
                        break;
                    digits += c2.ToString();
                }
                return int.Parse(digits);
            }
        }
        return 0;
    }
}
