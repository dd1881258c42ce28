// Stand-in for WPF's PresentationFramework at run time under Mono (see the project file).
using System.Reflection;

[assembly: AssemblyVersion("4.0.0.0")]
