using System.Runtime.CompilerServices;

// The loader's constructor and its load steps are internal: the config tests use them directly.
[assembly: InternalsVisibleTo("Lornetec.Common.Tests")]
