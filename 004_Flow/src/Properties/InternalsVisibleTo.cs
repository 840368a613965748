using System.Runtime.CompilerServices;

// The tests reach the program's own internal classes (the online gallery builder, for one).
[assembly: InternalsVisibleTo("Flow.Tests")]
