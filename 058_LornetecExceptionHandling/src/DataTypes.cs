/*
 * Declares five plain enumerations: features that were clicked, where a file selection came from,
 * standard versus bulk selection, and the type and source of start arguments. No member is given
 * an explicit number, so each value is its position counting from zero, and inserting or
 * reordering members shifts every later value.
 */
namespace Lornetec.ExceptionHandling;

public enum FeatureClickedType
{
    /// <summary>
    /// Being first, ExportToPdf is 0 and is what an unset FeatureClickedType field holds.
    /// </summary>
    ExportToPdf,
    ExportToTrackChanges,
    SaveSide,
    PrintSide,
    ChangesTypeSwitch,
    ViewModeSwitch,
    OpenedSidePanelSwitch,
    SyncScrollToggle,
    SwapDocuments,
    EmailLogs,
    SaveLogs,
    SystemVerification,
    FileObfuscation,
    CombinedDeparturesTableExport,
    DropErrorLogsAndFile,
    EmailLogsClicked,
    ErrorDialog_DiagStartHyperlink,
    ErrorDialog_ObfuscatedLogSucceed,
    Feedback,
    LogsSaved,
    ObfuscateSetupDialogCancelled,
    SystemCheckStarted
}

public enum FileSelectionSource
{
    /// <summary>
    /// Unknown is 0, so default(FileSelectionSource) reads as Unknown.
    /// </summary>
    Unknown,
    BrowseDialog,
    DragAndDrop,
    DragAndDropMultiple,
    DragAndDropOutlook,
    DragAndDropImanage,
    DmsImanage,
    Cli,
    TextInput,
    Recent,
    SwitchToSideBySide,
    ImanageIntegration,
    VersionSelect,
    Drag,
    FileDialog,
    LaunchParams,
    RecentFiles,
    UI_FILE_SELECT,
    VersionPicker
}

public enum FileSelectionMode
{
    /// <summary>
    /// Standard is 0 and therefore the default mode.
    /// </summary>
    Standard,
    Bulk,
}

// Downstream this values must match the destination enum names values.
public enum StartArgsType
{
    // NOTE: Append additional values only at the end of this enum. This is because
    // the underlying integer value is used in instrumentation data.
    Unknown,
    /// <summary>
    /// Follows Unknown (0), so OfficeAddIn is 1.
    /// </summary>
    OfficeAddIn,
    VstoAddIn,
    Path,
    Paths,
    Compare,
    ProjectExtension,
    Imanage,
    NetDocuemnts,
    Bulk,
    QuickCompare,
    Renvobex,
    Worldox,
    Silent,
    OpenRedline,
    EmptyMessage,
    SilentStart,
    UriSourceAsJsonQuickCompareWithResourceIds,
    UriSourceAsJsonWithResourceIds,
    UtilityExecutableOpenApp,
    UtilityExecutableSilent,
    UtilityViaCliArgs,
    /// <summary>
    /// Currently the last member with value 22, so the next appended member becomes 23.
    /// </summary>
    UtilityViaJsClickEvent
}

public enum StartArgSource
{
    /// <summary>
    /// Unknown is 0 and doubles as the default source.
    /// </summary>
    Unknown,
    Windows,
    Outlook,
    PowerPoint,
    Word,
    Cli,
    UrlScheme,
    Imanage,
    ALPHA_SERVICE_IPC,
    CliArgs,
    CustomProtocol,
    IpcPipe,
    Reg,
    TestHarness
}
