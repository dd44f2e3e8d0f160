using System.Reflection;

[assembly: AssemblyTitle("ImageGear19.Web.dll")]
[assembly: AssemblyVersion("19.1.1003.8411")]
