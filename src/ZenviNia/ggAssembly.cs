using System;
using System.Reflection;
using Rhino.FileIO;
using Rhino.PlugIns;

namespace ZenviNia
{
	public class ggAssembly : PlugIn
	{
		public static Guid mPlugInID;

		internal static string ProductBaseName;

		internal static string ProductName;

		internal static string RequestLicenseName;

		internal static string AssemblyVersion;

		/// <summary>
		/// Loading at startup creates the LicenseChecker before any command runs.
		/// </summary>
		public override PlugInLoadTime LoadTime => PlugInLoadTime.AtStartup;

		protected override LoadReturnCode OnLoad(ref string errorMessage)
		{
			// Only construction happens here; the instance is not kept, and commands later reach
			// it through LicenseChecker.Instance.
			new LicenseChecker();
			return LoadReturnCode.Success;
		}

		protected override void OnShutdown()
		{
		}

		public ggAssembly()
		{
		}

		/// <summary>
		/// <see cref="Rhino.PlugIns.PlugIn.ShouldCallWriteDocument(Rhino.FileIO.FileWriteOptions)" />
		/// </summary>
		/// <param name="options"></param>
		/// <returns></returns>
		protected override bool ShouldCallWriteDocument(FileWriteOptions options)
		{
			// The plug-in never writes data into the 3D document.
			return false;
		}

		static ggAssembly()
		{
			// Identifies the plug-in to the host, so this Guid must stay fixed across releases.
			mPlugInID = new Guid("4a935f1f-f596-49a6-9e55-b7e5c331e156");
			ProductBaseName = "ZenviNia";
			ProductName = StringTable2.ed(26352);
			RequestLicenseName = ProductName + "RequestLicense";
			// Read from the executing assembly's own version metadata.
			AssemblyVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}
	}
}
