using System.Runtime.CompilerServices;

// Lornetec.Docx.Format passes its IOpcDiagnosticsObserver through the internal Open/Create seam.
[assembly: InternalsVisibleTo("Lornetec.Docx.Format")]
