using System.Reflection;

namespace ZenviNia.Ifc
{
	public partial class IfcOrganization
	{
		/// <summary>The organisation writing files (the assembly's company, as DatabaseIfc writes it in a STEP header); the DSTV header names it.</summary>
		internal static string Organization { get { return typeof(IfcOrganization).Assembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? ""; } }
	}
}
