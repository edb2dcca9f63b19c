/*
 * Shared helpers for a Rhino plug-in: number formats and angle constants, date, feet-and-inch and
 * token parsing, wildcard matching, colour ramps, name-based GUIDs and settings persistence. The
 * XML settings classes reflect over their own declared fields. They write each non-null value as
 * an element named after its field, and read it back by passing the element text to the field
 * type's static Parse(string), which FromString finds. The XML read and write paths switch the
 * thread culture to en-US while they work, so numbers round-trip with a dot decimal separator.
 * AppSettings<T> is a separate JSON route through Newtonsoft.Json.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Xml;
using Rhino.Geometry;
using Rhino;
using System.Reflection;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Linq;

namespace ZenviNia {
  /// <summary>
  /// The static constructor prepares the three NumberFormatInfo fields before any member runs.
  /// </summary>
  public static class valleBex {
    internal static IWin32Window MainWindow => RhinoApp.MainApplicationWindow;

    /// <summary>
    /// Format used by extractInitialNumber; setDot and setComma replace it and hand back the
    /// previous one so the caller can restore it.
    /// </summary>
    public static NumberFormatInfo CurrentNumberFormat;
    public static NumberFormatInfo niDOT;
    public static NumberFormatInfo niCOMMA;
    /// <summary>
    /// These factors are pi/180, 180/pi, 2pi and pi/2, held as writable static fields rather than
    /// constants.
    /// </summary>
    public static double DEGREES_TO_RADIANS = 0.017453292519943295;
    public static double RADIANS_TO_DEGREES = 57.29577951308232;
    public static double TWOPI = 6.283185307179586;
    public static double HALFPI = 1.5707963267948966;
    // Text markers of the STEP-form files the DSTV reader reads and writes: path separators, a
    // comment's opening and closing, the end of a record and the start of a commented-out line.
    public const string gs_sBackslash = "\\";
    public const string gs_sForwardSlash = "/";
    public const string gs_cComment = "/*";
    public const string gs_cCommentClose = "*/";
    public const string gs_cLineEnd = ";";
    public const string gs_sCommentAttribute = "//";
    public static void warningsOLE(bool enable) => Rhino.Runtime.HostUtils.DisplayOleAlerts(enable);

    /// <summary>
    /// Round-trips through ASCII, so any character outside 0–127 comes back as '?'.
    /// </summary>
    public static string ASCII(string s) => Encoding.ASCII.GetString(Encoding.ASCII.GetBytes(s));

    public static void SetClipboardText(string text) => Clipboard.SetText(text);
    /// <summary>
    /// Returns the format that was current so the caller can assign it back to CurrentNumberFormat
    /// after parsing.
    /// </summary>
    public static NumberFormatInfo setDot() {
      NumberFormatInfo temp = CurrentNumberFormat;
      CurrentNumberFormat = niDOT;
      return temp;
    }
    public static NumberFormatInfo setComma() {
      NumberFormatInfo temp = CurrentNumberFormat;
      CurrentNumberFormat = niCOMMA;
      return temp;
    }

    static valleBex() {
      CultureInfo defaultCulture = new CultureInfo("en-US");
      // Each format is a clone, so CurrentNumberFormat starts as an en-US object separate from
      // niDOT, and changing one does not change the other.
      CurrentNumberFormat = (NumberFormatInfo)defaultCulture.NumberFormat.Clone();// en-US numberformat
      niDOT = (NumberFormatInfo)defaultCulture.NumberFormat.Clone();
      niCOMMA = (NumberFormatInfo)new CultureInfo("de-DE").NumberFormat.Clone();
    }
    public static void printMessage(string msg) => RhinoApp.Write(msg + Environment.NewLine);

    /// <summary>
    /// Expects yyyyMMdd, optionally followed by ':' and HHmm. Returns false without touching date
    /// when the part before the first ':' is shorter than 8 characters. Text that is not digits
    /// makes int.Parse throw rather than return false. The date fields are read from the start of
    /// the whole string, and the hour and minute from the first four characters after the colon.
    /// Seconds are set to zero.
    /// </summary>
    public static bool parseSSIDate(string dateString, ref DateTime date) {
      string[] vals = dateString.Split(':');
      string ymd = vals[0];
      string hm = "";
      if (vals.GetUpperBound(0) > 0)
        hm = vals[1];
      if (ymd.Length < 8)
        return false;
      date = new DateTime(int.Parse(dateString.Substring(0, 4)), int.Parse(dateString.Substring(4, 2)), int.Parse(dateString.Substring(6, 2)));
      if (hm != "")
        date = new DateTime(date.Year, date.Month, date.Day, int.Parse(hm.Substring(0, 2)), int.Parse(hm.Substring(2, 2)), 0);
      return true;
    }
    /// <summary>
    /// Builds yyyyMMdd by giving months and days below 10 a leading zero; with incTime it appends
    /// 't' and then HHmm, padded the same way.
    /// </summary>
    public static string ggDateToString(DateTime ggDate, bool incTime) {
      string s = "";
      string t = "";
      if (ggDate.Month < 10)
        t = "0";
      string m = ggDate.Year.ToString() + t + ggDate.Month;
      // t is reset here because it may still hold the month's padding.
      if (ggDate.Day < 10)
        t = "0";
      else t = "";
      m += t + ggDate.Day;
      if (incTime) {
        if (ggDate.Hour < 10)
          s = "0";
        string u = "";
        if (ggDate.Minute < 10)
          u = "0";
        m += "t" + s + ggDate.Hour + u + ggDate.Minute;
      }
      return m;
    }
    /// <summary>
    /// Returns feet from text such as an optional '-', feet before an apostrophe, then inches,
    /// where a '-' separates whole inches from a fraction. Inch marks are stripped first and
    /// unparseable pieces count as zero. Example: "5' 6-1/2" gives feet 5 and inches 6 + 1/2 = 6.5,
    /// so the result is 5 + 6.5/12 ≈ 5.5417.
    /// </summary>
    public static double FractionalFeetToNumber(string value) {
      double feet = 0;
      double sign = 1;

      value = value.Trim().Replace("\"", "");

      if (string.IsNullOrEmpty(value)) return 0;

      // The sign is removed here, so the later '-' search only finds the separator between whole
      // inches and the fraction.
      if (value[0] == '-') {
        sign = -1;
        value = value.Substring(1);
      }

      int index = value.IndexOf('\'');

      if (index >= 0) {
        if (index > 0)
          double.TryParse(value.Substring(0, index).Trim(), out feet);

        value = value.Substring(index + 1);
      }

      double inches = 0;
      string bit = "";

      index = value.IndexOf('-');

      if (index >= 0) {
        if (index > 0)
          double.TryParse(value.Substring(0, index).Trim(), out inches);

        bit = value.Substring(index + 1);
      } else {
        // Without a '-', a remainder with '/' after its first character is treated wholly as a
        // fraction: "3 1/4" gives whole 3 plus 1/4, so 3.25 inches. Otherwise the whole remainder
        // is plain inches.
        index = value.IndexOf("/");

        if (index > 0)
          bit = value;
        else
          double.TryParse(value.Trim(), out inches);
      }

      if (!string.IsNullOrEmpty(bit)) {
        index = bit.IndexOf("/");
        if (index > 0) {
          double numer = 0;
          double denom = 0;

          string numerText = bit.Substring(0, index).Trim();
          // A space inside the numerator text splits off a whole-inch count in front of the
          // fraction.
          int space = numerText.LastIndexOf(' ');
          if (space > 0) {
            double whole = 0;
            if (double.TryParse(numerText.Substring(0, space).Trim(), out whole))
              inches += whole;
            numerText = numerText.Substring(space + 1).Trim();
          }
          // A zero denominator yields an infinite or NaN result, since double division does not
          // throw.
          if (double.TryParse(numerText, out numer))
            if (double.TryParse(bit.Substring(index + 1).Trim(), out denom))
              inches += numer / denom;
        }
      }

      return sign * (feet + inches / 12);
    }
    /// <summary>
    /// Skips to the first character that can start a number. It then lengthens a substring one
    /// character at a time while it still parses under CurrentNumberFormat with NumberStyles.Any,
    /// keeping the last value that parsed. Example: for "ab12x", start is 2, "1" and "12" parse and
    /// "12x" fails at length 3, so it returns 12 and sets index to 5. A string with no such
    /// character throws IndexOutOfRangeException.
    /// </summary>
    public static double extractInitialNumber(string str, ref int index) {
      int pos;
      for (pos = 0; !"0123456789-.+".Contains(str[pos].ToString()); pos++) ;
      int start = pos;
      double value = 0;
      for (pos = 1; pos <= str.Length - start; pos++) {
        if (!double.TryParse(str.Substring(start, pos), NumberStyles.Any, CurrentNumberFormat, out double result))
          break;
        value = result;
      }
      index = start + pos;
      return value;
    }

    /// <summary>
    /// '.' is escaped before '?' becomes '.', and '*' becomes '.*' after that, so the dots these
    /// produce stay wildcards. Other regex characters pass through as they are. The regex is not
    /// anchored, so a match anywhere counts: "a*" matches "xa".
    /// </summary>
    public static bool WildCardMatch(string pattern, string text, bool caseSensitive) {
      pattern = pattern.Replace(@".", @"\.");
      pattern = pattern.Replace(@"?", @".");
      pattern = pattern.Replace("*", @".*");
      pattern = pattern.Replace(@"(", @"\(");
      pattern = pattern.Replace(@")", @"\)");
      return new Regex(pattern, caseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase).IsMatch(text);
    }
    /// <summary>
    /// Splits on tabs and keeps empty tokens between consecutive tabs, but drops a trailing empty
    /// one. A '"' discards the token built so far and is then appended itself. A '\' skips the rest
    /// of its line, the newline and any tabs after it, and the current token continues after the
    /// skipped text.
    /// </summary>
    public static string[] split(string text) {
      string sofarToken = "";
      List<string> tokens = new List<string>();
      char inch;
      for (int c = 0; c < text.Length; c++) {
        inch = text[c];
        if (inch == 34) //"
          sofarToken = "";
        if (text[c] == '\t') {
          tokens.Add(sofarToken);
          sofarToken = "";
        } else if (text[c] == '\\') {
          while ((++c) < text.Length) {
            if (text[c] == 10) //"\n"
              break;
          }
          while ((++c) < text.Length) {
            if (text[c] != '\t')
              break;
          }
          // Steps back one so the loop's increment lands on the first character that was not
          // skipped.
          c--;
        } else
          sofarToken += text[c];
      }
      if (sofarToken != "")
        tokens.Add(sofarToken);
      return tokens.ToArray();
    }
    /// <summary>
    /// Works like split but splits on any char in delims and does not skip lines. Runs of
    /// delimiters give no empty tokens, so "a,,b" with ',' gives "a" and "b". A '"' still discards
    /// the token so far and is kept unless it is itself a delimiter.
    /// </summary>
    public static string[] splitIgnoreConsequtive(string text, char[] delims) {
      string sofarToken = "";
      List<string> tokens = new List<string>();
      bool bFound;
      char inch;
      for (int c = 0; c < text.Length; c++) {
        inch = text[c];
        if (inch == 34) //"
          sofarToken = "";
        bFound = false;
        char b = text[c];
        for (int a = 0; a < delims.Length; a++) {
          if (b == delims[a]) {
            bFound = true;
            break;
          }
        }
        if (bFound) {
          if (sofarToken != "") {
            tokens.Add(sofarToken);
            sofarToken = "";
          }
        } else
          sofarToken += text[c];
      }
      if (sofarToken != "")
        tokens.Add(sofarToken);
      return tokens.ToArray();
    }

    /// <summary>
    /// Finds a public static Parse(string) on the type and invokes it. Types whose Parse reads the
    /// thread culture are why the settings readers switch to en-US first. Exceptions thrown by
    /// Parse arrive wrapped in TargetInvocationException.
    /// </summary>
    public static object FromString(Type type, string value) {
      MethodInfo parse = type.GetMethod("Parse", new Type[] { typeof(string) });
      if (parse == null)
        throw new InvalidOperationException("Can't parse ");

      return parse.Invoke(null, new object[] { value });
    }
    /// <summary>
    /// Paths starting with '.' are resolved against basePath, taken as a directory unless it has
    /// an extension; other paths are returned as they are.
    /// </summary>
    internal static string ResolvePath(string path, string basePath) {
      if (string.IsNullOrEmpty(path))
        return "";
      else if (path[0] == '.')
        return Path.GetFullPath(Path.Combine((Path.HasExtension(basePath) ? Path.GetDirectoryName(basePath) : basePath), path));
      else return path;
    }

    /// <summary>
    /// Packs as 0xRRGGBB, so R 255, G 128, B 0 gives 16711680 + 32768 + 0 = 16744448. An empty
    /// colour gives 0, the same as black.
    /// </summary>
    public static int ToRGB(Color color) {
      if (!color.IsEmpty)
        return 65536 * color.R + 256 * color.G + color.B;
      return 0;
    }
    /// <summary>
    /// An empty colour gives an empty string, and alpha is left out of the text.
    /// </summary>
    public static string colorString(Color color) {
      string s = "";
      if (color != Color.Empty)
        s = "System.Drawing.Color [R=" + String.Format("{0}, G={1}, B={2}", color.R, color.G, color.B) + "]";
      return s;
    }

    /// <summary>
    /// Maps 0..1 to hue 270 down to 0 at full saturation and value, clamping outside that range.
    /// For example, 0.5 gives hue 135, which HSVtoRGB turns into (0, 255, 63).
    /// </summary>
    public static Color contourColour(double percent) {
      if (percent <= 0)
        return HSVtoRGB(270, 100, 100); // Violet
      else if (percent >= 1)
        return HSVtoRGB(0, 100, 100); // Red
      else return HSVtoRGB((1 - percent) * 270, 100, 100);
    }
    /// <summary>
    /// Linear grey ramp, truncated, so 0.5 gives 127 in each channel.
    /// </summary>
    public static Color contourGrey(double percent) {
      if (percent <= 0)
        return Color.FromArgb(0, 0, 0);
      else if (percent >= 1)
        return Color.FromArgb(255, 255, 255); // White
      else return Color.FromArgb((int)(255 * percent), (int)(255 * percent), (int)(255 * percent));
    }
    /// <summary>
    /// H is in degrees and clamped to 0–360, S and V are in percent and clamped to 0–100. The hue
    /// is cut into 60-degree sectors: i picks the sector and f is the position inside it. For
    /// example, H 120, S 100, V 50 gives i 2, f 0, p 0 and t 0, so the result is (0, 127, 0).
    /// </summary>
    public static Color HSVtoRGB(double H, double S, double V) {
      double hue = Math.Max(0, Math.Min(360, H));
      double saturation = Math.Max(0, Math.Min(100, S));
      double value = Math.Max(0, Math.Min(100, V));

      saturation /= 100.0;
      value /= 100.0;
      double r, g, b;
      // With no saturation the hue has no effect and every channel equals the value.
      if (saturation == 0) {
        r = g = b = value;
      } else {
        hue /= 60.0;
        int i = (int)Math.Floor(hue);
        double f = hue - i;
        double p = value * (1 - saturation);
        double q = value * (1 - saturation * f);
        double t = value * (1 - saturation * (1 - f));
        switch (i) {
          case 0:
            r = value; g = t; b = p;
            break;
          case 1:
            r = q; g = value; b = p;
            break;
          case 2:
            r = p; g = value; b = t;
            break;
          case 3:
            r = p; g = q; b = value;
            break;
          case 4:
            r = t; g = p; b = value;
            break;
          default:
            r = value; g = p; b = q;
            break;
        }
      }
      return Color.FromArgb((int)(r * 255), (int)(g * 255), (int)(b * 255));
    }

    #region Guid
    /// <summary>
    /// Name-based GUIDs in the RFC 4122 scheme: version 3 hashes with MD5, version 5 with SHA-1,
    /// and the overloads without a version use 5.
    /// </summary>
    public static Guid Create(Guid namespaceId, String name) => Create(namespaceId, name, 5);
    public static Guid Create(Guid namespaceId, String name, int version) {
      if (name == null)
        throw new ArgumentNullException("name");

      // The name is encoded as UTF-8, so a given string and namespace give the same GUID on each
      // call.
      return Create(namespaceId, Encoding.UTF8.GetBytes(name), version);
    }
    public static Guid Create(Guid namespaceId, byte[] nameBytes) => Create(namespaceId, nameBytes, 5);
    public static Guid Create(Guid namespaceId, byte[] nameBytes, int version) {
      if (version != 3 && version != 5)
        throw new ArgumentOutOfRangeException("version", "version must be either 3 or 5.");

      byte[] namespaceBytes = namespaceId.ToByteArray();
      // Guid.ToByteArray stores the first three fields little-endian; the swap puts the namespace
      // into network byte order before hashing.
      SwapGuidByteOrder(namespaceBytes);
      byte[] data = namespaceBytes.Concat(nameBytes).ToArray();

      HashAlgorithm algorithm;
      if (version == 3) {
        algorithm = MD5.Create();
      } else {
        algorithm = SHA1.Create();
      }

      byte[] hash;
      using (algorithm)
        hash = algorithm.ComputeHash(data);

      byte[] newGuid = new byte[16];
      // Only the first 16 bytes of the hash are kept, while SHA-1 produces 20.
      Array.Copy(hash, 0, newGuid, 0, 16);

      // Puts the version in the high four bits of byte 6 and sets the top two bits of byte 8 to
      // binary 10, the variant.
      newGuid[6] = (byte)((newGuid[6] & 0x0F) | (version << 4));
      newGuid[8] = (byte)((newGuid[8] & 0x3F) | 0x80);
      // Swaps back, because the Guid constructor reads its first three fields little-endian.
      SwapGuidByteOrder(newGuid);
      return new Guid(newGuid);
    }
    /// <summary>
    /// Reverses, in place, bytes 0–3, 4–5 and 6–7, which are the first three GUID fields. Applying
    /// it twice restores the array.
    /// </summary>
    internal static void SwapGuidByteOrder(byte[] guid) {
      swap(guid, 0, 3);
      swap(guid, 1, 2);
      swap(guid, 4, 5);
      swap(guid, 6, 7);
    }
    private static void swap(byte[] array, int from, int to) {
      byte tempValue = array[from];
      array[from] = array[to];
      array[to] = tempValue;
    }
    #endregion
  }
  /// <summary>
  /// The instance Save writes this object indented, and the static Save writes the given settings
  /// unindented. Load returns a new T when the file is missing; a file holding JSON null loads as
  /// null.
  /// </summary>
  public class AppSettings<T> where T : new() {
    public void Save(string fileName) => File.WriteAllText(fileName, Newtonsoft.Json.JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented));
    public static void Save(T settings, string fileName) => File.WriteAllText(fileName, Newtonsoft.Json.JsonConvert.SerializeObject(settings));

    public static T Load(string fileName) {
      T ret = new T();
      if (File.Exists(fileName))
        ret = Newtonsoft.Json.JsonConvert.DeserializeObject<T>(File.ReadAllText(fileName));
      return ret;
    }
  }
  /// <summary>
  /// XML settings with one root element named after the runtime type. Under it is one element for
  /// each non-public field, instance or static, declared directly on that type. Public fields and
  /// fields inherited from base classes are skipped.
  /// </summary>
  public abstract class ggSettings {
    /// <summary>
    /// Returns true after applying an existing file. A missing file is written from the current
    /// field values and false is returned. Each field takes the first element with its name
    /// anywhere in the document. A value that fails to parse leaves its field unchanged. Load
    /// errors are printed to the Rhino command line and give false.
    /// </summary>
    public bool ReadSettings(string filePath) {
      try {
        if (File.Exists(filePath)) {
          CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
          System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
          XmlDocument doc = new XmlDocument();
          doc.Load(filePath);
          FieldInfo[] fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly | BindingFlags.GetProperty);
          foreach (FieldInfo field in fields) {
            XmlNodeList n = doc.GetElementsByTagName(field.Name);
            // The first field with no element ends reading and returns false, so fields after it
            // keep their current values even when the file holds them.
            if (n != null) {
              // On this early return the thread culture is restored first.
              if (n.Count == 0) {
                System.Threading.Thread.CurrentThread.CurrentCulture = ci;
                return false;
              }
              try {
                string value = n[0].InnerText;
                // The type name is compared without regard to case, so String fields take the text
                // directly and other types go through Parse.
                if (string.Compare(field.FieldType.Name, "string", true) == 0)
                  field.SetValue(this, value);
                else {
                  object obj = valleBex.FromString(field.FieldType, value);
                  field.SetValue(this, obj);
                }

              } catch (Exception) {
              }
            }
          }
          System.Threading.Thread.CurrentThread.CurrentCulture = ci;
          return true;
        }
        // Reached only when the file does not exist; it writes the current values and falls
        // through to return false.
        SaveSettingsFile(filePath);
      } catch (Exception e2) {
        valleBex.printMessage("aa " + e2.StackTrace);
        valleBex.printMessage(e2.Message);
      }
      return false;
    }
    /// <summary>
    /// Writes indented UTF-8. Write failures are swallowed and the path is returned either way, so
    /// the return value does not show whether anything was written.
    /// </summary>
    public string SaveSettingsFile(string filePath) {
      XmlDocument doc = convertToXML();
      try {
        XmlTextWriter writer = new XmlTextWriter(filePath, Encoding.UTF8);
        writer.Formatting = Formatting.Indented;
        try {
          doc.WriteTo(writer);
        } finally {
          writer.Flush();
          writer.Close();
        }
      } catch (Exception) {
      }
      return filePath;
    }
    /// <summary>
    /// Values are written with ToString under en-US, so they use the '.' decimal that the readers
    /// parse back. Null fields get no element.
    /// </summary>
    protected XmlDocument convertToXML() {
      CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
      System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
      XmlDocument doc = new XmlDocument();
      XmlNode node = null;
      string type = GetType().Name;
      try {
        node = doc.AppendChild(doc.CreateElement(type));
      } catch (Exception e) {
        valleBex.printMessage("Error creating xml " + type + ": " + e.StackTrace);
        throw e;
      }
      FieldInfo[] fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly | BindingFlags.GetProperty);
      foreach (FieldInfo field in fields) {
        object obj = field.GetValue(this);
        if (obj != null) {
          try {
            XmlNode dataNode = node.AppendChild(doc.CreateElement(field.Name));
            string value = obj.ToString();
            dataNode.InnerText = value;
          } catch (Exception e) {
            valleBex.printMessage("1 " + e.StackTrace + " : XMLfailure");
            valleBex.printMessage(e.Message + " : XMLfailure");
          }
        }
      }
      System.Threading.Thread.CurrentThread.CurrentCulture = ci;
      return doc;
    }
  }
  public abstract class appSettings : ggSettings {
    /// <summary>
    /// Loads as soon as it is constructed. A derived class's field initializers have already run by
    /// then, so they give the defaults written when the file is missing, but its constructor body
    /// runs afterwards and can overwrite loaded values.
    /// </summary>
    public appSettings() => GetAppSettingsFile(ResourceStrings.AppSettingsFileName);
    /// <summary>
    /// Reads text such as getXMLString returns. Unlike ReadSettings, a missing element only skips
    /// that field. An empty string leaves every field as initialised.
    /// </summary>
    public appSettings(string xmlString) {
      if (xmlString != "") {
        CultureInfo ci = System.Threading.Thread.CurrentThread.CurrentCulture;
        System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
        XmlDocument doc = new XmlDocument();
        doc.LoadXml(xmlString);
        FieldInfo[] fields = GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.DeclaredOnly | BindingFlags.GetProperty);
        foreach (FieldInfo field in fields) {
          XmlNodeList n = doc.GetElementsByTagName(field.Name);
          if (n != null) {
            try {
              if (n.Count > 0) {
                object obj = null;
                if (field.FieldType == typeof(string))
                  obj = n[0].InnerText;
                else
                  obj = valleBex.FromString(field.FieldType, n[0].InnerText);
                field.SetValue(this, obj);
              }
            } catch (Exception) {
            }
          }
        }
        System.Threading.Thread.CurrentThread.CurrentCulture = ci;
      }
    }
    /// <summary>
    /// Passes on ReadSettings' result, which is also false when the file had to be created.
    /// </summary>
    public bool GetAppSettingsFile(string app) {
      string s = ResolveSettingsPath(app);
      return ReadSettings(s);
    }
    /// <summary>
    /// Unindented XML that the string constructor can read back.
    /// </summary>
    public string getXMLString() {
      XmlDocument doc = convertToXML();
      StringWriter sw = new StringWriter();
      XmlTextWriter xw = new XmlTextWriter(sw);
      doc.WriteTo(xw);
      return sw.ToString();
    }
    public string SaveAppSettingsFile(string app) => SaveSettingsFile(ResolveSettingsPath(app));

    /// <summary>
    /// Creates the folder under the user's application data if needed and returns app plus ".xml"
    /// inside it. Any failure returns an empty string; ReadSettings then finds no file and
    /// SaveSettingsFile's writer fails inside its own catch, so nothing is written.
    /// </summary>
    internal string ResolveSettingsPath(string app) {
      try {
        string distFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ZenviNia");
        if (!Directory.Exists(distFolder))
          Directory.CreateDirectory(distFolder);
        return Path.Combine(distFolder, app + ".xml");
      } catch (Exception) { }
      return "";
    }
  }
}
internal class ResourceStrings {
  /// <summary>
  /// Base name for appSettings' parameterless constructor, which adds ".xml".
  /// </summary>
  internal static string AppSettingsFileName = "solviFen_COMPutility7";
  internal static string DisplayValue = "ggDisplay.gh";
  internal static string DisplayName => DisplayValue;
}
internal static partial class MathConstants {
  /// <summary>
  /// Evaluates to about 0.2929.
  /// </summary>
  internal static double InsetFraction = 1 - 1 / Math.Sqrt(2);
}
