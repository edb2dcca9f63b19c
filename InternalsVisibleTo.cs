// The start (example/ZenviNiaHost) and the tests reach the plug-in's internal classes.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ZenviNiaHost")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ZenviNia.Tests")]
