using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using ZenviNia.STEP;

namespace ZenviNia.Ifc
{
	/// <summary>
	/// Finds entity and value types by keyword (the class name in upper case, found by reflection
	/// over every BaseClassIfc subclass and IfcValue type of this assembly, so a new class needs no
	/// registration), reads single entities and IFC-specific fields, and makes GlobalIds.
	/// </summary>
	public static partial class ParserIfc
	{
		const string GlobalIdCharacters = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz_$";
		static Dictionary<string, Type> mIfcTypes;

		/// <summary>Keyword to type for every concrete entity class and value type.</summary>
		static Dictionary<string, Type> IfcTypes
		{
			get
			{
				if (mIfcTypes == null)
					mIfcTypes = typeof(BaseClassIfc).Assembly.GetTypes()
						.Where(t => !t.IsAbstract && !t.IsNested && t.Namespace == typeof(BaseClassIfc).Namespace && (typeof(BaseClassIfc).IsAssignableFrom(t) || typeof(IfcValue).IsAssignableFrom(t)))
						.ToDictionary(t => t.Name.ToUpperInvariant(), t => t);
				return mIfcTypes;
			}
		}
		/// <summary>The entity or value type of a keyword (any case), null when there is none.</summary>
		internal static Type IfcType(string keyword)
		{
			if (STEPEntity.mSTEPTypes.TryGetValue(keyword, out Type cached) && cached != null && (typeof(BaseClassIfc).IsAssignableFrom(cached) || typeof(IfcValue).IsAssignableFrom(cached)))
				return cached;
			if (!IfcTypes.TryGetValue(keyword.ToUpperInvariant(), out Type type))
				return null;
			STEPEntity.mSTEPTypes.TryAdd(keyword, type);
			return type;
		}
		/// <summary>The class name for a keyword, e.g. IfcProject for IFCPROJECT; the given type's name when none is known.</summary>
		internal static string TypeName(string keyword, Type fallback)
		{
			Type type = IfcType(keyword);
			return type == null ? fallback.Name : type.Name;
		}
		/// <summary>A new entity of a keyword made with the reader's (parameterless) constructor: registered nowhere. Null for an unknown keyword.</summary>
		internal static BaseClassIfc Create(string keyword)
		{
			Type type = IfcType(keyword);
			if (type == null || !typeof(BaseClassIfc).IsAssignableFrom(type))
				return null;
			ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return constructor == null ? null : constructor.Invoke(null) as BaseClassIfc;
		}
		/// <summary>
		/// One entity from its line ("#12= IFCX(…);"): created, then its attributes read with links
		/// found in dictionary (a new empty one when null).
		/// </summary>
		public static BaseClassIfc Parse(string line, ReleaseVersion release, ConcurrentDictionary<int, BaseClassIfc> dictionary)
		{
			ParserSTEP.SplitLine(line, out int id, out string keyword, out string attributes);
			BaseClassIfc entity = Create(keyword);
			if (entity == null)
				return null;
			entity.StepId = id;
			if (dictionary == null)
				dictionary = new ConcurrentDictionary<int, BaseClassIfc>();
			dictionary.TryAdd(0, null);
			int pos = 0;
			entity.parse(attributes, ref pos, release, attributes.Length, dictionary);
			return entity;
		}
		/// <summary>.T. is TRUE, .F. FALSE, anything else (.U., $) UNKNOWN.</summary>
		public static IfcLogicalEnum StripLogical(string s, ref int pos, int len)
		{
			string field = ParserSTEP.StripField(s, ref pos, len).Trim('.').ToUpperInvariant();
			return field == "T" ? IfcLogicalEnum.TRUE : field == "F" ? IfcLogicalEnum.FALSE : IfcLogicalEnum.UNKNOWN;
		}
		/// <summary>A string attribute: "$" when empty, else quoted and encoded.</summary>
		internal static string TextToString(string value) { return string.IsNullOrEmpty(value) ? "$" : "'" + ParserSTEP.Encode(value) + "'"; }
		/// <summary>A string attribute, decoded; "" for $.</summary>
		internal static string StripText(string s, ref int pos, int len) { return ParserSTEP.Decode(ParserSTEP.StripString(s, ref pos, len)); }
		/// <summary>The entity a link field names: null for $, for an entity of a keyword no class reads, or one missing from the file.</summary>
		internal static T StripLink<T>(string s, ref int pos, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary) where T : class
		{
			return dictionary.TryGetValue(ParserSTEP.StripLink(s, ref pos, len), out BaseClassIfc entity) ? entity as T : null;
		}
		/// <summary>The entities a list field names (see StripLink).</summary>
		internal static List<T> StripListLink<T>(string s, ref int pos, int len, ConcurrentDictionary<int, BaseClassIfc> dictionary) where T : class
		{
			return ParserSTEP.StripListLink(s, ref pos, len).Select(x => dictionary.TryGetValue(x, out BaseClassIfc entity) ? entity as T : null).Where(x => x != null).ToList();
		}
		internal static string ListToString<T>(IEnumerable<T> entities) where T : IBaseClassIfc
		{
			List<T> list = entities.Where(x => x != null).ToList();
			return list.Count == 0 ? "$" : "(" + string.Join(",", list.Select(x => "#" + x.StepId)) + ")";
		}
		internal static string LogicalToString(IfcLogicalEnum value)
		{
			return value == IfcLogicalEnum.TRUE ? ".T." : value == IfcLogicalEnum.FALSE ? ".F." : ".U.";
		}
		/// <summary>An enumeration field (".VALUE."); the default when it is unset or unknown.</summary>
		internal static T StripEnum<T>(string s, ref int pos, int len, T unset) where T : struct
		{
			string field = ParserSTEP.StripField(s, ref pos, len).Replace(".", "");
			return Enum.TryParse(field, true, out T value) ? value : unset;
		}
		internal static string EnumToString<T>(T value) where T : struct { return "." + value.ToString() + "."; }
		/// <summary>A typed value "IFCLENGTHMEASURE(0.3048)"; null for $ or an unknown type.</summary>
		internal static IfcValue ParseValue(string field)
		{
			int open = field.IndexOf('(');
			if (open < 0)
				return null;
			Type type = IfcType(field.Substring(0, open).Trim());
			if (type == null || !typeof(IfcValue).IsAssignableFrom(type))
				return null;
			string inner = field.Substring(open + 1, field.LastIndexOf(')') - open - 1).Trim();
			ConstructorInfo constructor = type.GetConstructor(new Type[] { typeof(double) });
			if (constructor != null)
				return constructor.Invoke(new object[] { double.Parse(inner, NumberStyles.Float, CultureInfo.InvariantCulture) }) as IfcValue;
			constructor = type.GetConstructor(new Type[] { typeof(string) });
			if (constructor != null)
				return constructor.Invoke(new object[] { ParserSTEP.Decode(inner.Substring(1, inner.Length - 2)) }) as IfcValue;
			return null;
		}
		internal static string ValueToString(IfcValue value)
		{
			return value == null ? "$" : value.GetType().Name.ToUpperInvariant() + "(" + value.ValueString + ")";
		}

		#region GlobalId
		/// <summary>A new GlobalId (a Guid in the 22 characters of the IFC encoding).</summary>
		internal static string NewGlobalId() { return EncodeGuid(Guid.NewGuid()); }
		/// <summary>A GlobalId that is the same for the same text, e.g. to identify an element split from another.</summary>
		public static string HashGlobalID(string text)
		{
			using (MD5 md5 = MD5.Create())
				return EncodeGuid(new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? ""))));
		}
		/// <summary>The Guid's 128 bits (as written in hex) in 22 characters of 6 bits, the first holding 2.</summary>
		internal static string EncodeGuid(Guid guid)
		{
			string hex = guid.ToString("N");
			char[] result = new char[22];
			for (int i = 0; i < 22; i++)
			{
				int value = 0;
				for (int k = 0; k < 6; k++)
				{
					int bit = i * 6 + k - 4;
					int b = bit < 0 ? 0 : (Convert.ToInt32(hex.Substring(bit / 4, 1), 16) >> (3 - bit % 4)) & 1;
					value = value << 1 | b;
				}
				result[i] = GlobalIdCharacters[value];
			}
			return new string(result);
		}
		/// <summary>The Guid of a GlobalId; Guid.Empty when it is not one.</summary>
		internal static Guid DecodeGlobalId(string globalId)
		{
			if (string.IsNullOrEmpty(globalId) || globalId.Length != 22)
				return Guid.Empty;
			int[] nibbles = new int[32];
			for (int i = 0; i < 22; i++)
			{
				int value = GlobalIdCharacters.IndexOf(globalId[i]);
				if (value < 0)
					return Guid.Empty;
				for (int k = 0; k < 6; k++)
				{
					int bit = i * 6 + k - 4;
					if (bit >= 0 && ((value >> (5 - k)) & 1) == 1)
						nibbles[bit / 4] |= 1 << (3 - bit % 4);
				}
			}
			return new Guid(string.Concat(nibbles.Select(x => x.ToString("x"))));
		}
		#endregion
	}
}
