using System.Runtime.CompilerServices;

// Lornetec.Docx.Compare opens its documents through the internal document factory.
[assembly: InternalsVisibleTo("Lornetec.Docx.Compare")]
