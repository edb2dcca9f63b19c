// Stand-in for Karamba3D: the attributes by which ZenviNia's telviRaDetect finds a loaded Karamba
// (assembly Guid, product name) and reads its version; 3.1 is the newest it knows (KarambaReference.Latest).
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Karamba")]
[assembly: AssemblyProduct("Karamba3D")]
[assembly: Guid("bc862cda-098e-4d35-b817-d7a4f8ff0e3d")]
[assembly: AssemblyVersion("3.1.0.0")]
[assembly: AssemblyFileVersion("3.1.0.0")]
