namespace Lornetec.Dms;

/// <summary>
/// Identifies an output exporter.
/// </summary>
public enum ExporterId
{
    Save,
    QuickSave,
    Worldox,
    ImanageFile,
    ImanageOutputExporter,
    ImanageOutputWithRelatedExporter,
    Renvobex,
    SharePoint,
    NetDocumentsFile,
    NetDocumentsAttachment,
    NetDocumentsAttachmentToOlder,
    NetDocumentsAttachmentToNewer,
    CopyToClipboard,
    External,
    Email,
    Print,
    TempFile,
    Quaritra,
    /// <summary>
    /// No exporter: the comparison has no follow-up action.
    /// </summary>
    None,
    /// <summary>
    /// The redline output exporter: its file name follows the chosen output file name, so it is
    /// never offered in the list of exporters.
    /// </summary>
    Redline,
}
