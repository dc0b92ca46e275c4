using System.Runtime.CompilerServices;

// The library's types are internal: the DOCX renderer and the layout tests use them directly.
[assembly: InternalsVisibleTo("Lornetec.Docx.Rendering")]
[assembly: InternalsVisibleTo("Lornetec.Layout.Tests")]
