namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Stamp every page, or only the first page of each document.
/// </summary>
public enum StampScope
{
    EveryPage = 0,
    FirstPageOfDocument = 1,
}
