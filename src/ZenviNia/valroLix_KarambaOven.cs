/*
 * Finds which Karamba plug-in is available and turns that into a KarambaReference, which the
 * export components use to pick a code path; the file also declares the IFC file import component.
 * Detection runs once per session. The first call to CheckKaramba or getKarambaVersion sets
 * mCheckedVersion and caches the result in mKarambaVersion, so later calls return the same answer
 * even if the first attempt found nothing. detectKaramba tries four sources in order: a loaded
 * assembly carrying Karamba's GUID attribute, a loaded .gha whose product is Karamba3D, the
 * registered Rhino plug-in version, and a Karamba.gha file in fixed install folders.
 */
using System;
using System.Collections.Generic;
using System.IO;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;

using Rhino.Geometry;
using Rhino;

using ZenviNia.Serial;

namespace ZenviNia
{
	internal static class telviRaDetect
	{
		static bool mCheckedVersion = false;
        static KarambaVersion mKarambaVersion = KarambaVersion.None;
		internal static string category = "GeomGymAnalysis";
		/// <summary>
		/// subcategoryImport is initialized from subcategory, so import and export components land
		/// in the same Karamba subcategory.
		/// </summary>
		internal static string subcategory = "Karamba", subcategoryImport = subcategory;
		/// <summary>
		/// Maps the cached version to a reference: v3_0 gives Latest, v2_3 Penultimate, v2_2
		/// Antepenultimate and v1_15 Preantepenultimate, each clearing log. Any other detected
		/// value, such as v2_1 or v1_2, gives None with an incompatibility message. When nothing
		/// was found, the result is None and the message ends with the detection log; on later
		/// calls that tail is only whatever log the caller passed in, since detection is not
		/// repeated.
		/// </summary>
		internal static KarambaReference CheckKaramba(ref string log)
		{
			if (!mCheckedVersion)
				mKarambaVersion = detectKaramba(ref log);
			if (mKarambaVersion == KarambaVersion.None)
			{
				log = "Can't locate Karamba Installation, please install or contact support@plugin-vendor.example " + log;
				return KarambaReference.None;
			}
			else if (mKarambaVersion == KarambaVersion.v3_0)
			{
                log = "";
                return KarambaReference.Latest;
            }
            else if (mKarambaVersion == KarambaVersion.v2_3)
            {
                log = "";
                return KarambaReference.Penultimate;
            }
            else if (mKarambaVersion == KarambaVersion.v2_2)
            {
                log = "";
                return KarambaReference.Antepenultimate;
            }
            else if(mKarambaVersion == KarambaVersion.v1_15)
            {
                log = "";
                return KarambaReference.Preantepenultimate;
            }
            log = "Incompatible Karamba Installed " + mKarambaVersion.ToString() + ", please contact support@plugin-vendor.example";
            return KarambaReference.None;
        }
        /// <summary>
        /// Same one-time detection as CheckKaramba, but returns the raw KarambaVersion without
        /// mapping it, and leaves log untouched once cached.
        /// </summary>
        internal static KarambaVersion getKarambaVersion(ref string log)
        {
            if (!mCheckedVersion)
                mKarambaVersion = detectKaramba(ref log);
            return mKarambaVersion;
        }
        private static KarambaVersion detectKaramba(ref string log)
        {
            try
            {
                // Set before searching so that a detection which fails or throws is not retried on
                // later calls.
                mCheckedVersion = true;
                string version = "";
                System.Reflection.Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
                Guid karambaId = new Guid("bc862cda-098e-4d35-b817-d7a4f8ff0e3d");
                // First pass: an assembly whose first Guid attribute equals Karamba's id.
                // Assemblies without the attribute, or whose value is not a valid GUID, are passed
                // over by the empty catches.
                foreach (var assembly in assemblies)
                {
                    try
                    {
                        object[] guidAttributes = assembly.GetCustomAttributes(typeof(System.Runtime.InteropServices.GuidAttribute), true);
                        if (guidAttributes != null && guidAttributes.Length > 0)
                        {
                            System.Runtime.InteropServices.GuidAttribute guid = guidAttributes[0] as System.Runtime.InteropServices.GuidAttribute;
                            if (guid != null)
                            {
                                try
                                {
                                    Guid testId = new Guid(guid.Value);
                                    if (karambaId == testId)
                                    {
                                        // On a match the version is returned at once; if reading
                                        // it throws, the error goes to log and the search moves on
                                        // through the remaining assemblies and passes.
                                        try { KarambaVersion kVer = getKarambaVersion(assembly, ref version); log = "Sourcing Karamba version at " + assembly.CodeBase + " " + version; return kVer; }
                                        catch (Exception e) { log = "gha Exception " + assembly.CodeBase + " " + e.Message; }
                                    }
                                }
                                catch { }
                            }
                        }
                    }
                    catch { }
                }

                // Second pass: a loaded .gha whose product attribute equals Karamba3D, ignoring
                // case. The first such assembly decides the result, and log records its location
                // and version only when that result is None.
                foreach (var assembly in assemblies)
                {
                    try
                    {
                        if (assembly.CodeBase.ToLower().EndsWith(".gha"))
                        {
                            object[] productAttributes = assembly.GetCustomAttributes(typeof(System.Reflection.AssemblyProductAttribute), true);
                            if (productAttributes != null && productAttributes.Length > 0)
                            {
                                System.Reflection.AssemblyProductAttribute product = productAttributes[0] as System.Reflection.AssemblyProductAttribute;
                                if (product != null && String.Compare(product.Product, "Karamba3D", true) == 0)
                                {
                                    KarambaVersion kVer = getKarambaVersion(assembly, ref version);
                                    if (kVer == KarambaVersion.None)
                                        log = "Sourcing Karamba version at " + assembly.CodeBase + " " + version;
                                    return kVer;
                                }
                            }
                        }
                    }
                    catch { }
                }

                // Third pass reads the version of the Rhino plug-in with this id as an enum name.
                // Example: 2.2.0. loses its trailing dot, v2_2_0 fails to parse, so the string is
                // cut at the second dot to 2.2 and parses as v2_2.
                var plugIn = Rhino.PlugIns.PlugIn.GetPlugInInfo(new Guid("06bb1e79-5456-47a1-ad6d-111118cd894b"));
                if (plugIn != null)
                {
                    try
                    {
                        string strVersion = plugIn.Version;
                        if (strVersion.EndsWith("."))
                            strVersion = strVersion.Substring(0, strVersion.Length - 1);
                        log = "Found Rhino plugin v" + strVersion;
                        KarambaVersion kVer = KarambaVersion.None;
                        if (Enum.TryParse<KarambaVersion>("v" + strVersion.Replace('.', '_'), out kVer))
                            return kVer;
                        int index = strVersion.IndexOf('.');
                        if (index > 0)
                        {
                            index = strVersion.IndexOf('.', index + 1);
                            if (index > 0)
                                strVersion = strVersion.Substring(0, index);
                        }
                        kVer = KarambaVersion.None;
                        if (Enum.TryParse<KarambaVersion>("v" + strVersion.Replace('.', '_'), out kVer))
                            return kVer;
                    }
                    catch { }
                }

                // Last pass looks for Karamba.gha in four fixed folders in turn. paths collects
                // each of the first three that was missing, and karambaPath ends empty when none
                // of them exists.
                HashSet<string> paths = new HashSet<string>();
                string karambaPath = System.IO.Path.Combine(Rhino.ApplicationSettings.FileSettings.InstallFolder.FullName, "Plug-ins", "Karamba", "Karamba.gha");
                if (!System.IO.File.Exists(karambaPath))
                {
                    paths.Add(karambaPath);
                    karambaPath = System.IO.Path.Combine(Rhino.ApplicationSettings.FileSettings.InstallFolder.FullName, "Plug-ins","Karamba.gha");
                    if (!System.IO.File.Exists(karambaPath))
                    {
                        paths.Add(karambaPath);
                        karambaPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Grasshopper", "Libraries", "Karamba.gha");
                        if (!System.IO.File.Exists(karambaPath))
                        {
                            paths.Add(karambaPath);
                            karambaPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "Grasshopper", "Libraries", "Karamba.gha");
                            if (!System.IO.File.Exists(karambaPath))
                                karambaPath = "";
                        }
                    }
                }
                if (!string.IsNullOrEmpty(karambaPath))
                {
                    // A file found on disk counts only if its file version starts with 1.15; any
                    // other version falls through to None.
                    try { if (System.Diagnostics.FileVersionInfo.GetVersionInfo(karambaPath).FileVersion.StartsWith("1.15")) return KarambaVersion.v1_15; }
                    catch (Exception ex) { log = "Problem extracting version from " + karambaPath + " " + ex.Message; }
                }
                // Replaces any earlier log text, including an error from the file-version check.
                if (paths.Count > 0)
                    log = "Paths checked when searching for Karamba : " + string.Join(", ", paths);
            }
            catch(Exception e) { log = e.Message; }
            return KarambaVersion.None;
        }
        /// <summary>
        /// Maps major and minor assembly version to KarambaVersion. For example, 1.2 gives v1_2 and
        /// 1.3 or higher gives v1_15; 2.1 gives v2_1 after printing an update notice, and 2.4 gives
        /// v2_2. 3.0 gives v2_3 and 3.1 gives v3_0. For any other major version, versionString gets
        /// that version, e.g. 4.0, and None is also stored in the cached field.
        /// </summary>
        private static KarambaVersion getKarambaVersion(System.Reflection.Assembly a, ref string versionString)
        {
            System.Reflection.AssemblyName an = a.GetName();
            int major = an.Version.Major;
            int minor = an.Version.Minor;
            if (major == 1)
            {
                if (minor == 0)
                    return KarambaVersion.v1_0;
                else if (minor == 1)
                    return KarambaVersion.v1_1;
                if (minor == 2)
                    return KarambaVersion.v1_2;
                return KarambaVersion.v1_15;
            }
            else if (major == 2)
            {
                if (minor < 2)
                {
                    valleBex.printMessage("!!! Please update to Karamba v2.2 or newer");
                    return KarambaVersion.v2_1;
                }
                return KarambaVersion.v2_2;
            }
            else if (major == 3)
            {
                if (minor == 0)
                    return KarambaVersion.v2_3;
                return KarambaVersion.v3_0;
            }
            versionString = major.ToString() + "." + minor.ToString();
            return mKarambaVersion = KarambaVersion.None;
        }
    }
	
    /// <summary>
    /// Hidden component in the import subcategory that takes an IFC file path and offers the same
    /// seven list outputs as the DSTV import, with supports at index 2 and sections at index 4,
    /// both nicknamed S.
    /// </summary>
    public class valroLixImportKarambaFile : GH_Component
    {
        public valroLixImportKarambaFile() : base("ggIFCFileToKaramba", "ggIFCToKaramba", "Import IFC model into Karamba from file", telviRaDetect.category, telviRaDetect.subcategoryImport){ Hidden=true; }

        /// <summary>
        /// Secondary exposure places it in the second group of the subcategory's toolbar.
        /// </summary>
        public override GH_Exposure Exposure { get { return GH_Exposure.secondary; } }        
        protected override void RegisterInputParams(GH_InputParamManager pManager)
        {
            pManager.AddTextParameter("FilePath", "P", "FilePath", GH_ParamAccess.item);
        }

        protected override void RegisterOutputParams(GH_OutputParamManager pManager)
        {
            pManager.AddPointParameter("Points", "P", "Points", GH_ParamAccess.list);
            pManager.AddGenericParameter("Elements", "E", "Elements", GH_ParamAccess.list);
            pManager.AddGenericParameter("Supports", "S", "Supports", GH_ParamAccess.list);
            pManager.AddGenericParameter("Loads", "L", "Loads", GH_ParamAccess.list);
            pManager.AddGenericParameter("Sections", "S", "Sections", GH_ParamAccess.list);
            pManager.AddGenericParameter("Materials", "M", "Materials", GH_ParamAccess.list);
            pManager.AddGenericParameter("Joints", "J", "Joints", GH_ParamAccess.list);
        }

        /// <summary>
        /// Fixed GUID that binds saved instances to this class.
        /// </summary>
        public override Guid ComponentGuid { get { return new Guid("{3EA8B3CD-C0B8-4AA1-8DCC-0DDC716B0550}"); } }
        protected override System.Drawing.Bitmap Icon { get { return Properties.Resources.SSI_IFC; } }
    }
}
