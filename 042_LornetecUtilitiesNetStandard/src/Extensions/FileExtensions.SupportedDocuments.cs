namespace Lornetec.Utilities.NetStandard.Extensions;

/// <summary>
/// The document types the comparison accepts, as extensions without the leading dot.
/// </summary>
public static partial class FileExtensions
{
    private static readonly (string Description, string Extension)[] s_documentTypes =
    {
        ("Word 97-2003 Documents", "doc"),
        ("Word Documents", "docx"),
        ("PDF Files", "pdf"),
        ("Text Files", "txt"),
        ("Rich Text Files", "rtf"),
        ("OpenDocument Text", "odt"),
        ("Excel 97-2003 Workbooks", "xls"),
        ("Excel Workbooks", "xlsx"),
        ("Excel Macro-Enabled Workbooks", "xlsm"),
        ("CSV Files", "csv"),
        ("PowerPoint 97-2003 Presentations", "ppt"),
        ("PowerPoint Presentations", "pptx"),
        ("PowerPoint Macro-Enabled Presentations", "pptm"),
    };

    /// <summary>Extensions of the supported document types, e.g. "docx".</summary>
    public static IReadOnlyList<string> SupportedDocumentExtensions { get; } =
        s_documentTypes.Select(t => t.Extension).ToArray();

    /// <summary>
    /// One file-dialog filter per supported type, "Description (*.ext)|ext". Shorter extensions come
    /// before the longer ones they prefix ("doc" before "docx"), so a search by extension finds its own
    /// entry first.
    /// </summary>
    public static IReadOnlyList<string> SupportedDocumentExtensionsWithExplanation { get; } =
        s_documentTypes.Select(t => $"{t.Description} (*.{t.Extension})|{t.Extension}").ToArray();
}
