/*
 * Reads a STEP-style text file into a database of entities, writes them back between a generated
 * header and footer, and turns them into an IFC4 structural analysis model. Reading strips
 * comments and joins multi-line records, then ParseLine handles header records itself and passes
 * the rest through ParserDSTV to BaseClassDSTV.CreateEntity, which resolves the type by name in
 * the ZenviNia.DSTV namespace and invokes its static Parse(string). Model building shares one
 * LookupTables: each entity's AddToModel fills it, then supports, members, nodal loads and element
 * loads are created from it in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Globalization;
using System.Reflection;

using ZenviNia.STEP;
using ZenviNia.Ifc;

using static ZenviNia.valleBex;
using System.Runtime.CompilerServices;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Render.Fields;

using static ZenviNia.DSTV.BaseClassDSTV;
using static ZenviNia.DSTV.Nodal_Action;
using static ZenviNia.DSTV.Element_Action;

namespace ZenviNia.DSTV
{
	public class DatabaseDSTV : DatabaseSTEP<BaseClassDSTV>
	{
		public DatabaseDSTV() : base()
		{
		}
		/// <summary>
		/// The file is read immediately, as Windows-1252 text.
		/// </summary>
		public DatabaseDSTV(string fileName) : this()
		{
			ReadFile(fileName);
		}
		/// <summary>
		/// Builds the ISO-10303-21 header, with gs_sBackslash in the file name replaced by
		/// gs_sForwardSlash and a local timestamp, ending with DATA; so entity lines can follow
		/// directly.
		/// </summary>
		internal string BuildHeader(string filename)
		{
			string s = "ISO-10303-21;\n";
			s += "HEADER;\n";
			s += "FILE_DESCRIPTION(('STEP ver. 6.4.2001, Batch Data Exchange (from Rhino.Detailing)'), '');\nFILE_NAME('" + filename.Replace(valleBex.gs_sBackslash, valleBex.gs_sForwardSlash) + "'";
			DateTime dtm = DateTime.Now;
			// Each part below 10 gets a leading zero, so a minute of 7 prints as 07.
			s += ", '" + dtm.Year.ToString() + "-" + (dtm.Month < 10 ? "0" : "") + dtm.Month.ToString() + "-" + (dtm.Day < 10 ? "0" : "") + dtm.Day.ToString() + "T" + (dtm.Hour < 10 ? "0" : "") + dtm.Hour.ToString() + ":" + (dtm.Minute < 10 ? "0" : "") + dtm.Minute.ToString() + ":" + (dtm.Second < 10 ? "0" : "") + dtm.Second.ToString() + "'";
			s += ", '" + Environment.UserName + "'";
			s += ", '" + Ifc.IfcOrganization.Organization + "'";
			s += ", '', '', '');\n";
			s += "FILE_SCHEMA(('BATCH_1'));\n";
			s += "ENDSEC;\nDATA;";
			return s;
		}
		internal string GetFooter()
		{
			return "ENDSEC;\nEND-ISO-10303-21;";
		}
		/// <summary>
		/// Setting an entry also links a non-null entity back to this database, which is how parsed
		/// entities learn their owner.
		/// </summary>
		public override BaseClassDSTV this[int index]
		{
			set { base[index] = value; if (value != null) value.database = this; }
		}
		internal void ReadFile(string fileName)
		{
			readFile(new StreamReader(fileName, Encoding.GetEncoding("Windows-1252")));
		}
		/// <summary>
		/// Splits the text into whole records and passes each to ParseLine: comments are cut out,
		/// blank lines and bare header keywords are skipped, and lines are joined until the record
		/// ends with gs_cLineEnd.
		/// </summary>
		void readFile(TextReader tr)
		{
			// lets set the culture string so it's an InvariantCulture
			CultureInfo cuCurrent = System.Threading.Thread.CurrentThread.CurrentCulture;
			// The invariant culture keeps number parsing independent of the user's locale; each
			// normal return below restores the saved culture.
			System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("");
			if (tr.Peek() < 0)
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = cuCurrent;
				return;
			}
			string sLine = tr.ReadLine();
			if (sLine == null)
			{
				System.Threading.Thread.CurrentThread.CurrentCulture = cuCurrent;
				return;
			}
			const string iso = "ISO-10303";
			// A trimmed line under 20 characters that equals one of these names, ignoring case, is
			// skipped without parsing.
			HashSet<string> hsNames = new HashSet<string>() { iso, "HEADER", "FILE_DESCRIPTION", "FILE_SCHEMA", "ENDSEC" };
			while (sLine != null)
			{
				// Text from the comment opener up to the closer is removed, reading further lines
				// when the closer is on a later line; if the closer starts at index 5, text from
				// index 7 on is kept after the text before the opener.
				int iComment = sLine.IndexOf(valleBex.gs_cComment);
				if (iComment >= 0)
				{
					string sStart = "";
					string sRest = sLine;
					if (iComment > 0)
						sStart = sLine.Substring(0, iComment);
					int iEnd = sRest.IndexOf(valleBex.gs_cCommentClose);
					while (iEnd < 0)
					{
						sRest = tr.ReadLine();
						if (sRest == null)
							break;
						iEnd = sRest.IndexOf(valleBex.gs_cCommentClose);
					}
					sLine = sStart;
					// If input ends before a closer is found, only the text before the opener
					// remains.
					if (sRest != null && iEnd + 2 < sRest.Length)
						sLine += sRest.Substring(iEnd + 2);
				}
				sLine = sLine.Trim();
				if (string.IsNullOrEmpty(sLine))
				{
					sLine = tr.ReadLine();
					continue;
				}
				else if (sLine.Length < 20 && hsNames.Contains(sLine.ToUpper()))
				{
					sLine = tr.ReadLine();
					continue;
				}
				// Following lines are appended, with their comments cut the same way, until the
				// text ends with gs_cLineEnd; at end of input gs_cLineEnd is appended so the
				// partial record is still parsed.
				while (!sLine.EndsWith(valleBex.gs_cLineEnd))
				{
					string sNewLine = tr.ReadLine();
					if (sNewLine == null)
					{
						sLine = sLine.Trim();
						sLine += valleBex.gs_cLineEnd;
						break;
					}
					int iC = sNewLine.IndexOf(valleBex.gs_cComment);
					if (iC >= 0)
					{
						string s1 = "";
						string sT = sNewLine;
						if (iC > 0)
							s1 = sNewLine.Substring(0, iC);
						int iClose = sT.IndexOf(valleBex.gs_cCommentClose);
						while (iClose < 0)
						{
							sT = tr.ReadLine();
							if (sT == null)
								break;
							iClose = sT.IndexOf(valleBex.gs_cCommentClose);
						}
						sNewLine = s1;
						if (sT != null && iClose + 2 < sT.Length)
						{
							sNewLine += sT.Substring(iClose + 2);
						}
					}
					// Lines are joined with no separator, so a token broken across lines is
					// rejoined.
					sLine += sNewLine;
					sLine = sLine.Trim();
				}
				// A record that throws is reported through createError and reading goes on with
				// the next line.
				try
				{
					ParseLine(sLine);

				}
				catch (Exception e)
				{
					createError("Failed parsing: '" + sLine + "' - " + e.Message);
				}
				sLine = tr.ReadLine();
			}
			tr.Close();
			System.Threading.Thread.CurrentThread.CurrentCulture = cuCurrent;
		}
		/// <summary>
		/// Returns null for comment attributes, ENDSEC, END-ISO and FILE_NAME records and for
		/// records no entity type accepts; any other record becomes an entity stored through the
		/// indexer under its StepId.
		/// </summary>
		internal BaseClassDSTV ParseLine(string resource)
		{
			if (resource.StartsWith(valleBex.gs_sCommentAttribute))
				return null;
			string sTr = resource.Trim().Replace(gs_sLineFeed, "");
			if (sTr.StartsWith("END-ISO", true, CultureInfo.CurrentCulture))
				return null;
			if (sTr.StartsWith("ENDSEC", true, CultureInfo.CurrentCulture))
				return null;
			if (sTr.StartsWith("FILE_NAME", true, CultureInfo.CurrentCulture))
			{
				if (OriginatingFileInformation == null)
					OriginatingFileInformation = new STEPFileInformation();
				// The substring drops the 10 characters of FILE_NAME( and the final two; the
				// originating system is field 5, read only when there are at least seven fields,
				// with a literal substring removed.
				List<string> sa = ParserSTEP.SplitLineFields(sTr.Substring(10, sTr.Length - 12));
				OriginatingFileInformation.OriginatingSystem = (sa.Count > 6 ? sa[5].Replace("IfcOpenShell", "") : "");
				return null;
			}
			BaseClassDSTV step = ParserDSTV.ParseEntity(resource);
			if (step == null)
			{
				int iLineNumber = 0; string sType = "", sKey = "";
				ParserSTEP.SplitLine(resource, out iLineNumber, out sType, out sKey);
				if (string.IsNullOrEmpty(sType))
					return null;
			}
			// A record with no matching entity type is dropped.
			if (step == null)
				return null;
			this[step.StepId] = step;
			return step;
		}
		/// <summary>
		/// Creates a fresh IFC4 database using degrees, a building, a project in millimetres and a
		/// 3D loading analysis model.
		/// </summary>
		internal IfcStructuralAnalysisModel BuildStructuralModel(ReleaseVersion schema)
		{
			DatabaseIfc db = new DatabaseIfc(true, ReleaseVersion.IFC4);
			db.Factory.mOptions.AngleUnitsInRadians = false;
			IfcBuilding building = new IfcBuilding(db, "Building");
			IfcProject project = new IfcProject(building, "", IfcUnitAssignment.Length.Millimetre);
			project.UnitsInContext.InitConversionFactor();
			IfcStructuralAnalysisModel am = new IfcStructuralAnalysisModel(building, "", IfcAnalysisModelTypeEnum.LOADING_3D);
			LookupTables tables = new LookupTables();
			// The loops below read only what these calls put in the tables, so every node, section
			// and material an element uses must be registered here or the lookups throw.
			foreach (BaseClassDSTV step in this)
				step.AddToModel(am, tables); // find creator functions in particular construct classes
			// Supports are applied only after all entities are added, through the point connection
			// keyed by the node's StepId.
			foreach (Boundary_Condition bound in tables.BoundaryConditions) // assign supports in correct order
			{
				bound.ApplyToConnection(tables.PointConnections[bound.Node.StepId]);
			}
			Dictionary<string, IfcMaterialProfileSetUsage> dicAnalysisMaterialProfile = new Dictionary<string, IfcMaterialProfileSetUsage>();
			Dictionary<int, IfcStructuralCurveMember> dicIFCMembers = new Dictionary<int, IfcStructuralCurveMember>();
			foreach (Element element in tables.Elements) // members
			{
				Material mat = element.ElementMaterial;
				Cross_Section section = element.PrimarySection;
				// The key pairs section and material ids, so section 12 with material 3 gives
				// "12-3" and all elements sharing that pair reuse one profile set usage.
				string sMember = section.StepId.ToString() + "-" + mat.StepId.ToString();
				IfcMaterialProfileSetUsage profileUsage = null;
				if (dicAnalysisMaterialProfile.ContainsKey(sMember))
					profileUsage = dicAnalysisMaterialProfile[sMember];
				else
				{
					IfcProfileDef ipDef = tables.ProfileDefs[section.StepId];
					IfcMaterial im = tables.Materials[mat.StepId];
					profileUsage = new IfcMaterialProfileSetUsage(new IfcMaterialProfileSet(ipDef.Name, new IfcMaterialProfile(ipDef.Name, im, ipDef)));
					dicAnalysisMaterialProfile.Add(sMember, profileUsage);
				}
				// The first two nodes are the member's ends, so each element needs at least two
				// nodes; a repeated element StepId makes Add throw.
				List<Node> daNodes = element.Nodes;
				dicIFCMembers.Add(element.StepId, element.ToStructuralCurveMember(am, tables.PointConnections[daNodes[0].StepId], tables.PointConnections[daNodes[1].StepId], profileUsage));
			}
			// Loads come after members because element actions look up their members in
			// dicIFCMembers.
			foreach (Nodal_Action nodalAction in tables.NodalActions) // node loads
			{
				nodalAction.CreateLoads(db, tables);
			}
			foreach (Element_Action elementAction in tables.ElementActions)
			{
				elementAction.CreateLoads(db, tables, dicIFCMembers);
			}
			return am;
		}
		/// <summary>
		/// Shared state keyed by DSTV StepId, filled by AddToModel and read by
		/// BuildStructuralModel.
		/// </summary>
		internal class LookupTables
		{
			internal Dictionary<int, IfcStructuralPointConnection> PointConnections = new Dictionary<int, IfcStructuralPointConnection>();
			internal List<Element> Elements = new List<Element>();
			internal List<Boundary_Condition> BoundaryConditions = new List<Boundary_Condition>();
			internal List<Nodal_Action> NodalActions = new List<Nodal_Action>();
			internal List<Element_Action> ElementActions = new List<Element_Action>();
			internal Dictionary<int, IfcProfileDef> ProfileDefs = new Dictionary<int, IfcProfileDef>();
			internal Dictionary<int, IfcMaterial> Materials = new Dictionary<int, IfcMaterial>();
			internal Dictionary<int, IfcStructuralLoadCase> LoadCases = new Dictionary<int, IfcStructuralLoadCase>();
			internal Dictionary<int, IfcStructuralLoadGroup> LoadGroups = new Dictionary<int, IfcStructuralLoadGroup>();
			internal LookupTables()
			{
			}
		}
		/// <summary>
		/// Writes into the directory of filename and sets FolderPath to it; invalid characters in
		/// the base name become '_', so "a?b" is written as "a_b", while the header quotes the name
		/// unchanged.
		/// </summary>
		public bool WriteFile(string filename)
		{
			StreamWriter stm = null;
			string path = Path.GetDirectoryName(filename);
			FolderPath = path;
			string f = Path.GetFileNameWithoutExtension(filename);

			foreach (char ch in Path.GetInvalidFileNameChars())
				f = f.Replace(ch, '_');
			stm = new StreamWriter(Path.Combine(FolderPath, f + Path.GetExtension(filename)), false, Encoding.GetEncoding("Windows-1252"));
			CultureInfo cuCurrent = System.Threading.Thread.CurrentThread.CurrentCulture;
			System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo("");
			stm.Write(BuildHeader(filename) + '\n');
			// Null entities, those with empty text and those whose StringSTEP throws are skipped
			// silently, and true is returned regardless.
			foreach (BaseClassDSTV step in this)
			{
				if (step == null)
					continue;
				try
				{
					string sl = step.StringSTEP();
					if (!string.IsNullOrEmpty(sl))
						stm.WriteLine(sl);
				}
				catch (Exception)
				{
				}
			}
			stm.Write(GetFooter());
			stm.Close();
			System.Threading.Thread.CurrentThread.CurrentCulture = cuCurrent;
			return true;
		}
    }
    public class ParserDSTV
	{
		/// <summary>
		/// Rejects null, empty, short or comment lines, splits the rest into line number, type and
		/// argument text, and records the line number on the created entity.
		/// </summary>
		internal static BaseClassDSTV ParseEntity(string sLine)
		{
			if (string.IsNullOrEmpty(sLine))
				return null;
			if (sLine.Length < 5 || sLine.StartsWith(valleBex.gs_sCommentAttribute))
				return null;
			int iLineNumber = 0; string sType = "", sKey = "";
			ParserSTEP.SplitLine(sLine, out iLineNumber, out sType, out sKey);
			if (string.IsNullOrEmpty(sType))
				return null;
			sKey = sKey.Trim();
			BaseClassDSTV step = BaseClassDSTV.CreateEntity(sType, sKey);
			if (step == null)
				return null;
			step.LineNumber = iLineNumber;
			return step;
		}
	}
	public abstract class BaseClassDSTV : STEPEntity
	{
		/// <summary>
		/// Set by the DatabaseDSTV indexer and read through Database.
		/// </summary>
		internal DatabaseDSTV database = null;
		public DatabaseDSTV Database
		{
			get { return database; }
		}
		public BaseClassDSTV() : base()
		{
		}
		/// <summary>
		/// Passing a database adds the entity to it at construction.
		/// </summary>
		protected BaseClassDSTV(DatabaseDSTV db) : this()
		{
			if (db != null)
				db.Add(this);
		}
		/// <summary>
		/// Parameter signature used to find a Parse method taking one string.
		/// </summary>
		static Type[] s_construct = new Type[] { typeof(string) };
		/// <summary>
		/// Resolves sType case-insensitively as a ZenviNia.DSTV type, caching it in mSTEPTypes,
		/// then invokes its static non-public Parse(string); an unknown type, a type without that
		/// method or a result that is not a BaseClassDSTV gives null.
		/// </summary>
		internal static BaseClassDSTV CreateEntity(string sType, string sKey)
		{
			Type t = null;
			if (mSTEPTypes.ContainsKey(sType))
				t = mSTEPTypes[sType];
			else
			{
				t = Type.GetType("ZenviNia.DSTV." + sType, false, true);
				if (t != null)
					mSTEPTypes.TryAdd(sType, t);
			}
			if (t != null)
			{
				MethodInfo mi = t.GetMethod("Parse", BindingFlags.Static | BindingFlags.NonPublic, null, CallingConventions.Any, s_construct, null);
				if (mi != null)
					return mi.Invoke(null, new object[] { sKey }) as BaseClassDSTV;
			}
			return null;
		}
		/// <summary>
		/// Does nothing by default, so an entity type that does not override it adds nothing to the
		/// model.
		/// </summary>
		internal virtual void AddToModel(IfcStructuralAnalysisModel am, DatabaseDSTV.LookupTables tables)
		{ }
	}
}
