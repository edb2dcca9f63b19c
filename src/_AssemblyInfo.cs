using System.Reflection;

[assembly: AssemblyTitle(AssemblyInfoC.mname)]
[assembly: AssemblyDescription(AssemblyInfoC.mdesc)]
[assembly: AssemblyProduct(AssemblyInfoC.mproduct)]
[assembly: AssemblyCopyright(AssemblyInfoC.mcopyright)]
[assembly: AssemblyTrademark(AssemblyInfoC.mtrademark)]
[assembly: AssemblyCompany(AssemblyInfoC.mcompany)]
[assembly: AssemblyVersion(AssemblyInfoC.mversion)]
[assembly: AssemblyFileVersion(AssemblyInfoC.mfileversion)]
