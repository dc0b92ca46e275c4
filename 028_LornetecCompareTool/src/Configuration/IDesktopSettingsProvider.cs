using Lornetec.CompareRunner;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Dms;
using Lornetec.Office.Word;
using Lornetec.Docx.Common;

namespace Lornetec.CompareTool.Configuration;

/// <summary>
/// Maps the singleton AppSettings to useful fields for consumption elsewhere.
/// Supports dependency injection and backward compatibility during migration from AppSettings static access.
/// </summary>
public interface IDesktopSettingsProvider
{
    /// <summary>
    /// Gets a value indicating whether viewer format export is enabled.
    /// </summary>
    bool ViewerFormatExportSetting { get; }
    
    /// <summary>
    /// Gets a value indicating whether output config UI is shown.
    /// </summary>
    bool OutputConfigSetting { get; }
    
    /// <summary>
    /// Gets the markup settings as a string.
    /// </summary>
    string MarkupSettings { get; }

    /// <summary>
    /// Gets or sets the default comparison output.
    /// </summary>
    ComparisonOutput DefaultComparisonOutput { get; set; }
    
    /// <summary>
    /// Indicates whether the user has explicitly chosen a default comparison output.
    /// </summary>
    bool HasExplicitDefaultComparisonOutput { get; }

    /// <summary>
    /// Gets or sets how the enabled file type index for new comparisons is determined.
    /// <see cref="ComparisonOutputStrategy.RememberLast"/> reuses the last selected index;
    /// <see cref="ComparisonOutputStrategy.Fixed"/> always uses the per-input-type default.
    /// </summary>
    ComparisonOutputStrategy DefaultComparisonOutputStrategy { get; set; }

    /// <summary>
    /// Indicates whether the output format is enforced by admin policy and therefore read-only.
    /// </summary>
    bool DefaultComparisonOutputIsReadOnly { get; }

    /// <summary>
    /// Admin settings <c>output_default</c>.
    /// </summary>
    ComparisonOutput? AdminDefaultComparisonOutput { get; }

    /// <summary>Admin settings <c>output_default_strategy</c>.</summary>
    AdminComparisonOutputStrategy AdminDefaultComparisonOutputStrategy { get; }
    
    /// <summary>
    /// Gets a value indicating whether statistics should be sent.
    /// </summary>
    bool SendStatistics { get; }
    
    /// <summary>
    /// Gets a value indicating whether Lornetec project file extension is enabled.
    /// </summary>
    bool LornetecProjectFileExtensionEnabled { get; }
    
    /// <summary>
    /// Gets a value indicating whether OneDrive is enabled.
    /// </summary>
    bool IsOneDriveEnabled { get; }

    /// <summary>
    /// Gets whether "hide minor versions by default" is enabled for SharePoint.
    /// </summary>
    bool IsSharePointHideMinorVersionsByDefaultEnabled { get; }

    /// <summary>
    /// Gets a value indicating whether MIP is enabled.
    /// </summary>
    bool IsMipEnabled { get; }

    /// <summary>
    /// Gets the MIP client ID.
    /// </summary>
    string MipClientId { get; }

    /// <summary>
    /// Gets the MIP authority.
    /// </summary>
    string MipAuthority { get; }
    
    /// <summary>
    /// Gets a value indicating whether iManage persistent session is enabled.
    /// </summary>
    bool ImanagePersistentSessionEnabled { get; }
    
    /// <summary>
    /// Gets a value indicating whether Word VSTO add-in is enabled.
    /// </summary>
    bool WordVstoAddInEnabledSetting { get; }

    /// <summary>
    /// Gets a value indicating whether Outlook VSTO add-in is enabled.
    /// </summary>
    bool OutlookVstoAddInEnabledSetting { get; }
    
    /// <summary>
    /// Gets a value indicating whether Excel VSTO add-in is enabled.
    /// </summary>
    bool ExcelVstoAddInEnabledSetting { get; }
    
    /// <summary>
    /// Gets a value indicating whether clear files after compare is enabled.
    /// </summary>
    bool ClearFilesAfterCompare { get; }

    /// <summary>
    /// Gets the changes color setting.
    /// </summary>
    string ChangesTheme { get; }

    /// <summary>
    /// Gets the Word interop instance policy.
    /// </summary>
    WordInteropInstancePolicy WordInteropInstancePolicy { get; }

    /// <summary>
    /// Gets the chosen DOCX to PDF conversion engine.
    /// </summary>
    DocxToPdfConversionEngineDto DocxToPdfConversionEngineDto { get; }

    /// <summary>
    /// Gets the chosen PDF to DOCX conversion engine.
    /// </summary>
    PdfToDocxConversionEngineDto PdfToDocxConversionEngineDto { get; }

    /// <summary>
    /// Gets the task runner type options for comparison execution.
    /// </summary>
    TaskRunnerTypeOption TaskRunnerTypeOption { get; }
    
    /// <summary>
    /// Gets a value indicating whether error reporting is enabled.
    /// </summary>
    bool ErrorReporting { get; }

    /// <summary>
    /// Gets the custom error contact info setting.
    /// </summary>
    string CustomErrorContactInfoSetting { get; }
    
    /// <summary>
    /// Gets the export initial directory policy.
    /// </summary>
    ExportInitialDirectoryPolicy ExportInitialDirectoryPolicy { get; }
    
    /// <summary>
    /// Gets a value indicating whether to open compared documents after iManage export.
    /// </summary>
    bool ImanageOpenDocumentAfterExport { get; }

    /// <summary>
    /// Gets the Windows start on startup options.
    /// </summary>
    WindowsStartOnStartupOptions WindowsStartOnStartupOptions { get; }

    /// <summary>
    /// Gets a value indicating whether DMS comparison should load the latest version pair.
    /// </summary>
    bool IsLoadLatestDmsPairEnabled { get; }

    /// <summary>
    /// Gets the quick compare descriptor.
    /// </summary>
    CompareDescriptor QuickCompare { get; }
    
    /// <summary>
    /// Gets the free text font.
    /// </summary>
    string FreeTextFont { get; }

    /// <summary>
    /// Gets the custom compare error message.
    /// </summary>
    string CustomCompareErrorMessage { get; }

    /// <summary>
    /// Gets a value indicating whether to allow email logs in compare error window.
    /// </summary>
    bool CompareErrorWindowAllowsToEmailLogs { get; }

    /// <summary>
    /// Gets a value indicating whether to never share obfuscated documents.
    /// </summary>
    bool NeverShareObfuscatedDocuments { get; }

    /// <summary>
    /// Gets the custom email support message.
    /// </summary>
    string CustomEmailSupportMessage { get; }
    
    /// <summary>
    /// Gets a value indicating whether one-click export options are enabled.
    /// </summary>
    bool OneClickExportOptionsEnabled { get; }
    
    /// <summary>
    /// Gets a value indicating whether to hide one-click tab.
    /// </summary>
    bool HideOneClickTab { get; }
    
    /// <summary>
    /// Gets the last system verification run timestamp.
    /// </summary>
    string LastSystemVerificationRun { get; }
    
    /// <summary>
    /// Gets or sets the date of first Lornetec launch.
    /// </summary>
    System.DateTime? LornetecFirstLaunchDate { get; set; }

    /// <summary>
    /// Gets a value indicating whether side-by-side comparison type is enabled.
    /// </summary>
    bool IsSideBySideComparisonTypeEnabled { get; }
    
    /// <summary>
    /// Negative flag: true suppresses the welcome balloon rather than showing it.
    /// </summary>
    bool NotShowWelcomeBalloonNotification { get; }

    /// <summary>
    /// Gets the custom email subject for compare errors.
    /// </summary>
    string CustomEmailSubject { get; }
    
    /// <summary>
    /// How the comparison window handles the settings page: admin-enforced
    /// expanded/collapsed, or user-controlled hidden/remember-between-sessions.
    /// </summary>
    CompareWindowSummaryPolicy CompareWindowSummaryPolicySetting { get; }
    
    /// <summary>
    /// Gets a value indicating whether NetDocuments check-in is on.
    /// </summary>
    bool NetDocsCheckInOn { get; }

    /// <summary>
    /// Gets the custom email body for compare errors.
    /// </summary>
    string CustomEmailBody { get; }
    
    /// <summary>
    /// Gets a value indicating whether comparisons open in a new tab.
    /// </summary>
    bool OpenComparisonInNewTab { get; }

    /// <summary>
    /// Gets a value indicating whether the utility compare selector is used.
    /// </summary>
    bool UseUtilityCompareSelector { get; }

    /// <summary>
    /// Gets or sets a value indicating whether the compare selector window should be used.
    /// </summary>
    bool UseCompareSelectorInWindow { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the compare selector mode is shown in the tray/open compare actions.
    /// </summary>
    bool ShowOpenCompareSelectorInWindow { get; set; }

    /// <summary>
    /// Gets a value indicating whether viewer filters are remembered.
    /// </summary>
    bool RememberViewerFilters { get; }
    
    /// <summary>
    /// Gets a value indicating whether the logs button is shown.
    /// </summary>
    bool ShowLogsButton { get; }
    
    /// <summary>
    /// Gets the summary page position.
    /// </summary>
    NewPagePosition SummaryPagePosition { get; set; }

    /// <summary>
    /// Indicates whether the user has explicitly chosen a summary-page position.
    /// </summary>
    bool HasExplicitSummaryPagePosition { get; }

    /// <summary>
    /// Gets the after compare action setting.
    /// </summary>
    string AfterCompareAction { get; set; }
    
    /// <summary>
    /// Indicates whether the after-compare action is enforced by admin policy and therefore read-only.
    /// </summary>
    bool AfterCompareActionIsReadOnly { get; }

    /// <summary>
    /// Gets the include changed pages first page setting.
    /// </summary>
    bool IncludeChangedPagesFirstPage { get; }

    /// <summary>
    /// Gets a value indicating whether the full clause text is shown in the departures table.
    /// </summary>
    bool DeparturesFullClauseText { get; }

    /// <summary>
    /// User preference for which Word interop mode opens comparisons and exports.
    /// </summary>
    WordOpenMode WordOpenMode { get; }
    
    /// <summary>
    /// Default OCR policy used for comparison/preprocess requests.
    /// </summary>
    OcrUiOption DefaultOcrOption { get; }
    
    /// <summary>
    /// Gets a value indicating whether suppressing cell revision markers in Show Changes is enabled.
    /// </summary>
    bool SuppressCellRevisionMarkersEnabled { get; }
    
    /// <summary>
    /// Gets a value indicating whether Word comments are preserved in PDF conversion.
    /// </summary>
    bool PreserveWordCommentsInPdfConversion { get; }

    /// <summary>
    /// Gets or sets a value indicating whether PDF line numbers are stripped globally.
    /// </summary>
    bool StripPdfLineNumbersGlobal { get; set; }

    /// <summary>
    /// Gets a value indicating whether automatic version ordering is enabled.
    /// </summary>
    bool AutomaticVersionOrderingEnabled { get; }
    
    /// <summary>
    /// DMS version selection mode, backed by a <see cref="DmsPreviousVersionStrategy"/>
    /// that persists across app restarts.
    /// </summary>
    DmsPreviousVersionStrategy DmsVersionSelectionStrategy { get; }

    /// <summary>
    /// Gets or sets a value indicating whether internal features are enabled.
    /// </summary>
    bool InternalFeaturesEnabled { get; set; }

    /// <summary>
    /// Gets the mode this product renders in (Legal with a legal-edition licence, Default otherwise).
    /// </summary>
    CompareToolMode CompareToolMode { get; }

    /// <summary>
    /// Gets a value indicating whether the redline settings are shown in the settings UI.
    /// </summary>
    bool RedlineSettingsVisible { get; }

    /// <summary>
    /// Gets a value indicating whether the settings Integration tab is shown.
    /// </summary>
    bool IsSettingsIntegrationTabVisible { get; }

    /// <summary>
    /// Whether the given action is currently allowed from the given source.
    /// </summary>
    bool IsActionEnabled(ExporterId action, ActionSource source);

}
