using System.Runtime.CompilerServices;

// The tests drive the simulated broker and a trading system's broker-side start, which are internal.
[assembly: InternalsVisibleTo("LORRIRIA.Tests")]
