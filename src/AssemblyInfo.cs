using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using Rhino.PlugIns;

[assembly: CLSCompliant(true)]
[assembly: Guid("c3656c3a-30ae-4a75-a22d-0190cc483b72")]
[assembly: PlugInDescription(DescriptionType.Organization, "ZenviNia")]
[assembly: PlugInDescription(DescriptionType.Website, "www.vendor.example")]
[assembly: PlugInDescription(DescriptionType.Email, "support@vendor.example")]
[assembly: PlugInDescription(DescriptionType.Icon, "gardaRia.resources.smallNewGGicon.ico")]
[assembly: PlugInDescription(DescriptionType.UpdateUrl, "http://vendor.example/plugin")]
[assembly: AssemblyCompany("ZenviNia")]
[assembly: AssemblyConfiguration("Release")]
[assembly: AssemblyCopyright("Copyright ZenviNia 2014-2025")]
[assembly: AssemblyDescription("telviRaAntepenultimate")]
[assembly:
    AssemblyFileVersion("25.6.11.8")]
[assembly: AssemblyInformationalVersion("25.6.11.8")]
[assembly: AssemblyTitle("telviRaAntepenultimate")]
[assembly: AssemblyTrademark("")]
[assembly:
    AssemblyVersion("25.6.11.8")]
[assembly: TargetFramework(".NETFramework,Version=v4.8", FrameworkDisplayName = ".NET Framework 4.8")]
