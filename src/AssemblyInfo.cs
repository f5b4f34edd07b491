using System.Reflection;
using System.Runtime.CompilerServices;

[assembly: AssemblyVersion("0.0.0.0")]
[assembly: InternalsVisibleTo("EqLmbd4C3m10n200.Tests")]
