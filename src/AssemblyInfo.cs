using System.Reflection;

[assembly: AssemblyVersion("2015.9.0.8951")]
[assembly: AssemblyFileVersion("2015.9.0.8951")]
