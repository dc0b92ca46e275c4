using System.Runtime.CompilerServices;

// The worker's render.thumbs and text.extract read pages through Verify.PdfiumFile and FontTable.
[assembly: InternalsVisibleTo("Lornetec.Bind.Worker")]
