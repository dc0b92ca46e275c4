namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// The sections of the settings page.
/// </summary>
public enum SettingsTab
{
    RedlineProfiles,
    SideBySide,
    CompareSelector,
    CompareViewer,
    ScannedDocuments,
    OpeningSavingFiles,
    QuickCompare,
    DmsConnections,
    AddIns,
    LanguageStartupPrivacy,
    License,
    HelpTroubleshooting,
    Internal,
}
