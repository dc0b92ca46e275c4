using System.Runtime.CompilerServices;

// The renderer and the layout wrapper read the layout's internal frame, model and text types.
[assembly: InternalsVisibleTo("Lornetec.Docx.Rendering")]
[assembly: InternalsVisibleTo("Lornetec.DocxLayoutWrapper")]
