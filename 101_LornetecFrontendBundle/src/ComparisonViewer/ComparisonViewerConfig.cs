/*
 * Builds the settings object a comparison viewer is configured from. One constructor fills in all
 * the values it chooses: first a fixed set of defaults, then overrides driven in turn by the
 * viewer mode, the document type, advanced features, telemetry, persisted values and bulk
 * comparison. Later steps can undo earlier ones, so the order of these steps decides the result.
 * Every property also has a public setter, so callers can adjust any value after construction.
 */
using System.Collections.Generic;

using Lornetec.AppInsights;
using Lornetec.Culture.il8n;
using Lornetec.Utilities.NetStandard;

namespace Lornetec.FrontendBundle.ComparisonViewer {
    public class ComparisonViewerConfig : IComparisonViewerConfig {
        /// <summary>
        /// Properties the constructor never assigns keep their language defaults (false, null or
        /// the enum's zero value) until a caller sets them.
        /// </summary>
        public EAppMenuMode AppMenuMode { get; set; }
        public bool DefaultAppMenuCompact { get; set; }
        public double? DefaultFontSizeChangeThreshold { get; set; }
        public bool DefaultIsPlaceholder { get; set; }
        public ELegacyVisibleOperationsKindCustomization DefaultLegacyVisibleChanges { get; set; }
        public EViewType DefaultView { get; set; }
        public ESidePanel? DefaultOpenedSidePanel { get; set; }
        public string DisplayNameModified { get; set; }
        public string DisplayNameOriginal { get; set; }

        public bool EnableChangesReport { get; set; }
        public bool EnableCollapseUnchangedPages { get; set; }
        public bool EnableDownload { get; set; }
        public bool EnableFetchTrackingTelemetry { get; set; }
        public bool EnableFullscreen { get; set; }
        public bool EnableHelp { get; set; }
        public bool EnableOperationNotes { get; set; }
        public bool EnablePrint { get; set; }
        public bool EnableStatusTagging { get; set; }
        public bool EnableTelemetry { get; set; }

        public string LinkData { get; set; }
        public string LinkDocxData { get; set; }
        public string LinkXlsxData { get; set; }
        public string LinkPptxData { get; set; }
        public string LinkInlinePdf { get; set; }
        public string LinkInlineWorkbook { get; set; }
        public string LinkLegacySBSData { get; set; }
        public string LinkOriginalPdf { get; set; }
        public string LinkModifiedPdf { get; set; }
        public string LinkScrollmap { get; set; }
        public string LinkScrollmapModifiedToInline { get; set; }
        public string LinkScrollmapOriginalToInline { get; set; }
        public string LinkSummary { get; set; }
        public IInlineMarkupScheme MarkupSchemeInline { get; set; }
        public string PdfJsCmapsUrl { get; set; }
        public string PdfJsStandardFontsUrl { get; set; }
        public bool ShowAppMenuBar { get; set; }
        public bool ShowBranding { get; set; }
        public bool ShowNavigateChangeControls { get; set; }
        public bool ShowRefreshComparisonButton { get; set; }
        public bool ShowShareButton { get; set; }
        public bool ShowViewModeButtons { get; set; }
        public ISideBySideMarkupScheme MarkupSchemeSideBySide { get; set; }
        public List<IStatusTag> StatusTags { get; set; }
        public string TelemetryHost { get; set; }
        public string TelemetryKey { get; set; }
        public string ThemeOverrides { get; set; }
        public List<INextStepCategory> NextSteps { get; set; }

        public string TelemetrySessionId { get; set; }

        // Stores the persisted values (filters, positional values, etc.) for the viewer.
        public IPersistedViewerValues PersistedValues { get; set; }
        public ERevisionLinePosition? RevisionLinePosition { get; set; }
        public bool EnableComparisonSummaryTopPanel { get; set; }
        public bool? DefaultComparisonSummaryTopPanelExpanded { get; set; }

        public EChangeListVisibility DefaultSidePanelVisibility { get; set; }
        public bool EnableOperationsList { get; set; }
        public string ProfileName { get; set; }
        public IKeyboardShortcuts KeyboardShortcuts { get; set; }

        public ELocale? DefaultLocale { get; set; }
        public bool EnableLanguageSwitcher { get; set; }
        public bool DeduplicateHeaderFooterChanges {get;set;}
        public bool? RememberViewerFilters { get; set; }

        /// <summary>
        /// Steps run in a fixed order and each may overwrite the one before it; the bulk-compare
        /// step runs last, so it wins over both the defaults and the advanced-feature settings.
        /// </summary>
        public ComparisonViewerConfig(
            ComparisonViewerConfigMode mode,
            bool enableAdvancedFeatures,
            bool enableTelementry,
            ComparisonId telemetrySessionId,
            IPersistedViewerValues persistedValues = null,
            bool isBulkCompare = false,
            ERevisionLinePosition revisionLinePosition = ERevisionLinePosition.None,
            DocumentType documentType = DocumentType.Document,
            bool enableComparisonSummaryTopPanel = false,
            bool? defaultComparisonSummaryTopPanelExpanded = false,
            List<IStatusTag> customStatusTags = null
        ) {
            this.AppMenuMode = EAppMenuMode.Ribbon;

            // These baseline values apply to every mode and document type before any of the
            // conditional steps below.
            this.DefaultLegacyVisibleChanges = ELegacyVisibleOperationsKindCustomization.ContentOnly;
            this.DefaultView = EViewType.SideBySide;
            this.EnableCollapseUnchangedPages = true;
            this.EnableStatusTagging = true;
            this.PdfJsCmapsUrl = "./cmaps/";
            this.PdfJsStandardFontsUrl = "./standard_fonts/";
            this.ShowAppMenuBar = true;
            this.ShowNavigateChangeControls = true;
            this.ShowRefreshComparisonButton = true;
            this.EnableOperationsList = true;
            this.EnableComparisonSummaryTopPanel = enableComparisonSummaryTopPanel;
            this.DefaultComparisonSummaryTopPanelExpanded = defaultComparisonSummaryTopPanelExpanded;

            // The default locale follows whatever culture is current when the config is created,
            // not when the viewer is shown.
            this.DefaultLocale = CultureManager.CurrentCulture.ToLocale();

            // Only inline mode sets these. In any other mode DefaultOpenedSidePanel and
            // RevisionLinePosition stay null and the view stays SideBySide, whatever
            // revisionLinePosition was passed.
            if (mode == ComparisonViewerConfigMode.Inline) {
                this.DefaultOpenedSidePanel = ESidePanel.OperationList;

                // Example: Inline mode with DocumentType.Slides gives SlidesInline; an unlisted
                // document type falls to plain Inline.
                this.DefaultView = documentType switch {
                    DocumentType.Workbook => EViewType.WorkbookInline,
                    DocumentType.Slides => EViewType.SlidesInline,
                    _ => EViewType.Inline
                };

                this.RevisionLinePosition = revisionLinePosition;
            }

            this.ShowViewModeButtons = true;

            // Workbooks hide the view mode buttons in every mode, including side-by-side.
            if (documentType == DocumentType.Workbook) {
                this.ShowViewModeButtons = false;
            }

            if (enableAdvancedFeatures) {
                // Even with advanced features on, the changes report stays off for workbooks.
                this.EnableChangesReport = documentType != DocumentType.Workbook;
                this.EnableOperationNotes = true;
                this.EnableStatusTagging = true;

                // A custom list is used only if it is non-null and has at least one entry; an
                // empty list falls back to the six built-in tags, and only the first built-in tag
                // is given a third argument.
                if (customStatusTags != null && customStatusTags.Count > 0) {
                    this.StatusTags = customStatusTags;
                }
                else {
                    this.StatusTags = new List<IStatusTag>() {
                        new StatusTag("#7EF05B", "Reviewed", "r"),
                        new StatusTag("#fd7e14", "Needs Review"),
                        new StatusTag("#dc3545", "High Priority"),
                        new StatusTag("#46c797", "Low Priority"),
                        new StatusTag("#6610f2", "Action Required"),
                        new StatusTag("#4ac8ee", "No Action Required")
                    };
                }
            }

            // The session id is read only here, so when telemetry is off its value is not used at
            // all. Fetch tracking stays off even when telemetry is on.
            if (enableTelementry) {
                this.TelemetryHost = "desktop";
                this.EnableTelemetry = true;
                this.TelemetryKey = TelemetryClientProvider.Current.InstrumentationKey;
                this.EnableFetchTrackingTelemetry = false;
                this.TelemetrySessionId = telemetrySessionId.Value;
            }

            // When no values are passed, PersistedValues keeps its null default.
            if (persistedValues != null) {
                this.PersistedValues = persistedValues;
            }

            // Example: enableAdvancedFeatures and isBulkCompare both true leaves notes, tagging
            // and the changes report off, while StatusTags still holds the list set above.
            if (isBulkCompare) {
                this.EnableChangesReport = false;
                this.EnableOperationsList = false;
                this.ShowNavigateChangeControls = false;
                this.EnableOperationNotes = false;
                this.EnableStatusTagging = false;
            }
        }
    }
}
