namespace Lornetec.Docx.Compare.LayoutAgnostic;

using Lornetec.Docx.Compare.Preprocessing;
using Lornetec.Docx.Format;

/// <summary>
/// The shared content-side normalisation entry point.
/// </summary>
public static class LayoutAgnosticContentSource
{
    /// <summary>
    /// Replaces numbering styles with the actual numbering and removes UUIDs
    /// from the markup of the content parts, in place.
    /// </summary>
    public static void HardCodeNumbering(DocxDocument document)
    {
        // Numbering is hard-coded first so the numbers become literal text before markup cleanup.
        NumberingHardCoder.ReplaceNumberingStylesWithActualNumbering(document);
        UuidUtils.RemoveUuidsFromMarkupInContentParts(document);
    }
}
