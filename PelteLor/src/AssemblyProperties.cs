using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("PelteLor")]
[assembly: AssemblyDescription("ObroVik 2009 .NET for Internet Explorer install helper")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Corp")]
[assembly: AssemblyProduct("ObroVik 2009 .NET for Internet Explorer")]
[assembly: AssemblyCopyright("Copyright © Example Corp 2009")]
[assembly: AssemblyTrademark("ObroVik")]
[assembly: AssemblyCulture("")]

[assembly: AssemblyVersion("5.0.251.0")]

[assembly: ComVisible(false)]

[assembly: System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.RequestMinimum, Execution=true)]
[assembly: System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.RequestMinimum, Name="FullTrust")]
