using System.Runtime.CompilerServices;

// Bind's ImageMetadata strips image metadata through the engine's ImageCleaner, EmbeddedImages and report builders.
[assembly: InternalsVisibleTo("Lornetec.Bind.Pdf")]
