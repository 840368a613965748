using System.Runtime.CompilerServices;

// The tests point FlowContext's folders at a folder of their own.
[assembly: InternalsVisibleTo("Flow.Tests")]
