using System;
using System.Collections.Generic;
using Lornetec.AppInsights;
using Lornetec.Culture.il8n;
using Lornetec.Utilities.NetStandard;
using Lornetec.WebFrame.Abstractions;
using Newtonsoft.Json;

namespace ElraVan.WebHost.ComparisonViewer;

/// <summary>
/// Class for providing option and overrides to the main comparison viewer
/// </summary>
public class ComparisonViewerConfig : IComparisonViewerConfig
{
    /// <inheritdoc />
    public EAppMenuMode AppMenuMode { get; set; } = EAppMenuMode.Ribbon;

    /// <inheritdoc />
    public EComparisonKind? ComparisonKind { get; set; }

    /// <inheritdoc />
    public bool? SideBySideViewAvailable { get; set; }

    /// <inheritdoc />
    public bool DefaultAppMenuCompact { get; set; }

    /// <inheritdoc />
    public double? DefaultFontSizeChangeThreshold { get; set; }

    /// <inheritdoc />
    public bool DefaultIsPlaceholder { get; set; }

    /// <inheritdoc />
    public ELegacyVisibleOperationsKindCustomization DefaultLegacyVisibleChanges { get; set; }

    /// <inheritdoc />
    public EViewType DefaultView { get; set; } = EViewType.SideBySide;

    /// <inheritdoc />
    public ESidePanel? DefaultOpenedSidePanel { get; set; }

    /// <inheritdoc />
    public string DisplayNameModified { get; set; }

    /// <inheritdoc />
    public string DisplayNameOriginal { get; set; }

    /// <inheritdoc />
    public bool EnableCollapseUnchangedPages { get; set; } = true;

    /// <inheritdoc />
    public bool EnableDownload { get; set; }

    /// <inheritdoc />
    public bool EnableFetchTrackingTelemetry { get; set; }

    /// <inheritdoc />
    public bool EnableFullscreen { get; set; }

    /// <inheritdoc />
    public bool EnableHelp { get; set; }

    /// <inheritdoc />
    public bool EnableOperationNotes { get; set; }

    /// <inheritdoc />
    public bool EnablePrint { get; set; }

    /// <inheritdoc />
    public bool EnableStatusTagging { get; set; } = true;

    /// <inheritdoc />
    public bool EnableTelemetry { get; set; }

    /// <inheritdoc />
    public string LinkData { get; set; }

    /// <inheritdoc />
    public string LinkDocxData { get; set; }

    /// <inheritdoc />
    public string LinkXlsxData { get; set; }

    /// <inheritdoc />
    public string LinkPptxData { get; set; }

    /// <inheritdoc />
    public string LinkInlinePdf { get; set; }

    /// <inheritdoc />
    public string LinkInlineWorkbook { get; set; }

    /// <inheritdoc />
    public string LinkLegacySBSData { get; set; }

    /// <inheritdoc />
    public string LinkOriginalPdf { get; set; }

    /// <inheritdoc />
    public string LinkModifiedPdf { get; set; }

    /// <inheritdoc />
    public string LinkScrollmap { get; set; }

    /// <inheritdoc />
    public string LinkScrollmapModifiedToInline { get; set; }

    /// <inheritdoc />
    public string LinkScrollmapOriginalToInline { get; set; }

    /// <inheritdoc />
    public string LinkSummary { get; set; }

    /// <inheritdoc />
    [JsonIgnore]
    public IEnumerable<string> RegisteredLinks =>
    [
        LinkData,
        LinkDocxData,
        LinkXlsxData,
        LinkPptxData,
        LinkInlinePdf,
        LinkInlineWorkbook,
        LinkLegacySBSData,
        LinkOriginalPdf,
        LinkModifiedPdf,
        LinkScrollmap,
        LinkScrollmapModifiedToInline,
        LinkScrollmapOriginalToInline,
        LinkSummary
    ];

    /// <inheritdoc />
    public IInlineMarkupScheme MarkupSchemeInline { get; set; }

    /// <inheritdoc />
    public string PdfJsCmapsUrl { get; set; } = "./cmaps/";

    /// <inheritdoc />
    public string PdfJsStandardFontsUrl { get; set; } = "./standard_fonts/";

    /// <inheritdoc />
    public bool ShowAdjustComparisonButton { get; set; } = true;

    /// <inheritdoc />
    public bool ShowAppMenuBar { get; set; } = true;

    /// <inheritdoc />
    public bool ShowBranding { get; set; }

    /// <inheritdoc />
    public bool ShowNavigateChangeControls { get; set; } = true;

    /// <inheritdoc />
    public bool ShowRefreshComparisonButton { get; set; } = true;

    /// <inheritdoc />
    public bool ShowShareButton { get; set; }

    /// <inheritdoc />
    public bool ShowViewModeButtons { get; set; }

    /// <inheritdoc />
    public ISideBySideMarkupScheme MarkupSchemeSideBySide { get; set; }

    /// <inheritdoc />
    public List<IStatusTag> StatusTags { get; set; }

    /// <inheritdoc />
    public string TelemetryHost { get; set; }

    /// <inheritdoc />
    public string TelemetryKey { get; set; }

    /// <inheritdoc />
    public string ThemeOverrides { get; set; }

    /// <inheritdoc />
    public List<INextStepCategory> NextSteps { get; set; }

    /// <inheritdoc />
    public string TelemetrySessionId { get; set; }

    /// <inheritdoc />
    public IPersistedViewerValues PersistedValues { get; set; }

    /// <inheritdoc />
    public ERevisionLinePosition? RevisionLinePosition { get; set; }

    /// <inheritdoc />
    public bool EnableComparisonSummaryTopPanel { get; set; }

    /// <inheritdoc />
    public bool? DefaultComparisonSummaryTopPanelExpanded { get; set; }

    /// <inheritdoc />
    public EChangeListVisibility DefaultSidePanelVisibility { get; set; }

    /// <inheritdoc />
    public bool EnableOperationsList { get; set; } = true;

    /// <inheritdoc />
    public string ProfileName { get; set; }

    /// <inheritdoc />
    public IKeyboardShortcuts KeyboardShortcuts { get; set; }

    /// <inheritdoc />
    public ELocale? DefaultLocale { get; set; }

    /// <inheritdoc />
    public bool EnableLanguageSwitcher { get; set; }

    /// <inheritdoc />
    public bool DeduplicateHeaderFooterChanges { get; set; }

    /// <inheritdoc />
    public bool? RememberViewerFilters { get; set; }

    /// <summary>
    /// Configure a new Comparison Viewer for the provided configuration
    /// </summary>
    /// <param name="mode">The configuration mode</param>
    /// <param name="enableAdvancedFeatures">If true, the premiere viewer features will be enabled</param>
    /// <param name="enableTelementry">If true, telemetry will be enabled and routed to the current
    /// App Insights instance.</param>
    /// <param name="telemetrySessionId">Unique session ID used for telemetry</param>
    /// <param name="persistedValues">The config values that persisted since the last time the viewer ran.</param>
    /// <param name="revisionLinePosition">Determines viewer behavior for the "Revision Line" highlight mode.</param>
    /// <param name="documentType">The type of document being compared</param>
    /// <param name="enableComparisonSummaryTopPanel">If true, the comparison summary panel will show up as a scrollable
    /// panel at the top, as opposed to on its own column</param>
    /// <param name="defaultComparisonSummaryTopPanelExpanded">If true, the comparison summary scrollable panel at the
    /// top will be expanded by default</param>
    /// <param name="customStatusTags">Custom dictionaries of statuses</param>
    public ComparisonViewerConfig(
        ComparisonViewerConfigMode mode,
        bool enableAdvancedFeatures,
        bool enableTelementry,
        ComparisonId telemetrySessionId,
        IPersistedViewerValues persistedValues = null,
        ERevisionLinePosition revisionLinePosition = ERevisionLinePosition.None,
        DocumentType documentType = DocumentType.Document,
        bool enableComparisonSummaryTopPanel = false,
        bool? defaultComparisonSummaryTopPanelExpanded = false,
        List<IStatusTag> customStatusTags = null)
    {
        EnableComparisonSummaryTopPanel = enableComparisonSummaryTopPanel;
        DefaultComparisonSummaryTopPanelExpanded = defaultComparisonSummaryTopPanelExpanded;
        DefaultLocale = CultureManager.CurrentCulture.ToLocale();

        // Only Inline mode changes the default view, opened side panel, legacy visible changes and
        // revision line position; any other mode keeps the property initialisers, so DefaultView
        // stays SideBySide and RevisionLinePosition stays null even when a revisionLinePosition
        // argument is passed.
        if(mode == ComparisonViewerConfigMode.Inline)
        {
            DefaultOpenedSidePanel = ESidePanel.OperationList;
            DefaultLegacyVisibleChanges = ELegacyVisibleOperationsKindCustomization.ContentOnly;
            // Workbook and Slides get their own inline views; every other document type, including
            // Document, falls back to the plain Inline view.
            DefaultView = documentType switch
            {
                DocumentType.Workbook => EViewType.WorkbookInline,
                DocumentType.Slides => EViewType.SlidesInline,
                _ => EViewType.Inline
            };
            RevisionLinePosition = revisionLinePosition;
        }

        // View mode buttons are shown for every document type except Workbook, whatever the mode.
        ShowViewModeButtons = true;
        if(documentType == DocumentType.Workbook)
        {
            ShowViewModeButtons = false;
        }

        // When advanced features are off, StatusTags stays null and EnableOperationNotes stays
        // false, while EnableStatusTagging keeps its initialiser value of true.
        if(enableAdvancedFeatures)
        {
            EnableOperationNotes = true;
            EnableStatusTagging = true;
            // A null or empty customStatusTags list both fall through to the built-in tags, so an
            // empty list cannot be used to switch tagging off.
            if (customStatusTags is { Count: > 0 })
            {
                // The caller's list is assigned as is, so changes the caller makes to it later
                // also show up in this config.
                StatusTags = customStatusTags;
            }
            else
            {
                // Built-in tags, in display order. Only "Reviewed" is given the third argument.
                StatusTags = new List<IStatusTag>
                {
                    new StatusTag("#7EF05B", "Reviewed", "r"),
                    new StatusTag("#fd7e14", "Needs Review"),
                    new StatusTag("#dc3545", "High Priority"),
                    new StatusTag("#46c797", "Low Priority"),
                    new StatusTag("#6610f2", "Action Required"),
                    new StatusTag("#4ac8ee", "No Action Required")
                };
            }
        }

        // With telemetry off, the host, key and session ID stay null and the telemetrySessionId
        // argument is ignored.
        if (enableTelementry)
        {
            TelemetryHost = "desktop";
            EnableTelemetry = true;
            // The key is read from the current Application Insights client at construction time,
            // so the provider must be set up before this constructor runs.
            TelemetryKey = TelemetryClientProvider.Current.InstrumentationKey;
            // Fetch tracking stays off even when telemetry is on.
            EnableFetchTrackingTelemetry = false;
            TelemetrySessionId = telemetrySessionId.Value;
        }

        // When persistedValues is null, PersistedValues is left unassigned and stays null.
        if (persistedValues != null)
        {
            PersistedValues = persistedValues;
        }
    }
}
