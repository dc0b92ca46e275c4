using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Lornetec.Dms.SharePoint.Ui")]
[assembly: AssemblyProduct("Lornetec.Dms.SharePoint.Ui")]
[assembly: AssemblyCompany("Lornetec Ltd")]
[assembly: AssemblyCopyright("©Lornetec Ltd 2026")]
[assembly: AssemblyCulture("")]
[assembly: NeutralResourcesLanguage("en-US")]

[assembly: ComVisible(false)]

[assembly: AssemblyVersion("26.10.1.0")]
[assembly: AssemblyFileVersion("26.10.1.0")]
