using System.Runtime.CompilerServices;

// The backends, the factory and the namespace-over-backend constructor are internal: the settings tests use them directly.
[assembly: InternalsVisibleTo("Lornetec.Common.Tests")]
