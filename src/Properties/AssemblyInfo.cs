using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Pelretix")]
[assembly: AssemblyProduct("Pelretix")]
[assembly: ComVisible(false)]
[assembly: Guid("5c1f3a52-8a0e-4d8b-9a36-2f7e6b1d4c90")]
[assembly: AssemblyVersion("1.0.2.0")]
[assembly: AssemblyFileVersion("1.0.2.0")]
[assembly: NeutralResourcesLanguageAttribute("zh-CN")]
