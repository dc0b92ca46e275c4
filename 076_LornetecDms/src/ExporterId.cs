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
    // Exporter ids that the compare tool's next-steps code (icons, help links, policy, extension
    // lists) recognises; no exporter in this build reports them yet.
    AsciiDiffReport,
    CustomDesktopDownload,
    DownloadRemote,
    NotifyDms,
    ImanageCloud,
    NetDocumentsCloud,
    NetDocumentsCabinet,
    NetDocumentsDrive,
    NativeOfficeTrackChanges,
    GoogleDrive,
    OneDrive,
    WebArchive,
    Office,
    OfficeOnline,
    DraftEditor,
    AutoClicker,
    Viewer,
    FileMgmt,
    HomeSiteApi,
    ClassicWorkbook,
    MsoBridgedWorkbook,
    OneSpireWorkbook,
    Microsoft365,
    Word,
    WordOnline,
    GoogleWorkspace,
    GoogleWorkspaceForWord,
    Dropbox,
    Box,
    AzureBlob,
    MicrosoftAddin,
    File,
    SlimDecoratedDocument,
    WordDrive,
    Relativity,
    Velocity,
    CompareLog,
    ChangeList,
}
