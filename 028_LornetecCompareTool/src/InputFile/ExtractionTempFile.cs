using System.IO;

namespace Lornetec.CompareTool.InputFile;

/// <summary>
/// Naming for on-disk temp files produced by document extraction.
/// </summary>
public static class ExtractionTempFile
{
    /// <summary>Deterministic base name for an extraction output.</summary>
    /// <param name="sourcePath">Path to the source document.</param>
    /// <param name="kind">Kind of the extraction output.</param>
    /// <param name="detail">Detail of the extraction output.</param>
    /// <param name="extension">Output extension without dot, e.g. <c>pdf</c> or <c>docx</c>.</param>
    public static string Name(string sourcePath, string kind, string detail, string extension)
    {
        // Same inputs always give the same name. Example: "C:\docs\report.docx", "page", "3",
        // "pdf" gives "report_page_3.pdf". Only the file name part is kept, so sources with equal
        // names in different folders collide.
        return $"{Path.GetFileNameWithoutExtension(sourcePath)}_{kind}_{detail}.{extension}";
    }
}
