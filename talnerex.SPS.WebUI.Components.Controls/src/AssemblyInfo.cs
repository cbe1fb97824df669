using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("")]
[assembly: AssemblyCulture("")]
[assembly: AssemblyTrademark("")]

[assembly: ComVisible(false)]

[assembly: Guid("f7c17024-1519-4437-9fb8-42676409a8c9")]

[assembly: AssemblyVersion("12.0.1.1174")]
