using System.Runtime.CompilerServices;

// Lornetec.Docx.Format passes its IOpcDiagnosticsObserver through the internal Open/Create seam.
[assembly: InternalsVisibleTo("Lornetec.Docx.Format")]

// Lornetec.Docx.Model reads a part's owning package (OpcPart.Owner).
[assembly: InternalsVisibleTo("Lornetec.Docx.Model")]
