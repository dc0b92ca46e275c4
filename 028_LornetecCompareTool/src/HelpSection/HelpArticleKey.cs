/*
 * Names the help articles the desktop UI links to, covering help pages, settings, panel options,
 * license links and known issues.
 */
namespace Lornetec.CompareTool.HelpSection;

/// <summary>
/// Logical help article keys used across the desktop UI. Absolute help URLs should
/// be resolved from the current HelpArtUrl at point-of-use.
/// </summary>
public enum HelpArticleKey
{
    /// <summary>
    /// Unknown is pinned to zero, so a default-initialized key reads as Unknown; later members
    /// count up in declaration order, so new keys belong at the end to keep existing values.
    /// </summary>
    Unknown = 0,

    HelpPage,

    Launcher,

    RedlineSetting,

    RedlineHome,

    IntegrationSettings,

    StreamlinePanelEmailOption,

    StreamlinePanelSaveOption,

    StreamlinePanelPrintOption,

    StreamlinePanelSaveImanageOption,

    EnterpriseDeployment,

    RedlinePermissionsForPdfToWordConversion,

    LicenseBuyUrl,

    ProLicenseBuyUrl,

    ProLicenseTrialUrl,

    StandardLicenseBuyUrl,

    StandardLicenseTrialUrl,

    PrivacyPolicy,

    ClassicOutlookNotDetected,

    ImanageInteractionConnectionIssue,

    ContextMenuInstallationIssue,

    WordSettingOverride,

    Office16NotFoundIssue,

    SbsCompareIssue,

    WordComAddInInstallationIssue,

    SideBySideMarkupChanged,

    StreamlinePanelSaveNetDocumentsOption,

    NetDocumentsAdminIntegrationGuide,

    BulkCompare,

    QuickCompareSettings,

    ThreePaneViewInfo,

    RedlineChangeListInfo,

    ComparisonTypeInfo,

    EmailingComparisonOutputs,

    StreamlinePanelRedlineOpenOutput,

    StreamlinePanelCopyToClipboardOption,

    StreamlinePanelSaveWorldoxOption,

    StreamlinePanelSaveSharePointOption,

    StreamlinePanelSaveRenvobexOption,

    RedlineInOutlookArticle,

    LornetecOutlookAddInArticle,

    LornetecAcademy,

    /// <summary>
    /// Last member; adding keys after it leaves every existing integer value unchanged.
    /// </summary>
    Win11ContextMenu
}
