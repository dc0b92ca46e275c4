/*
 * Prepares a PowerPoint redline result for the comparison viewer. The redline file and the change
 * list are wrapped as temp files. The change list, and the viewer PDF when one was produced, are
 * registered with the scheme handler factory under addresses built from the comparison id. A
 * ComparisonViewerConfig for Pptx in PrecomputedChangesFile mode then links to those addresses.
 * Viewer options are layered on from persisted viewer values, status tags, theme, feature flags,
 * desktop markup settings and the comparison context. The files and the config are returned
 * together as one CompareResultConfiguration.
 */
using System.Reflection;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.FrontendBundle;
using Lornetec.FrontendBundle.ComparisonViewer;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.CompareSelector
{
    public sealed class PptxRedlineForViewerComparisonPostProcessor : IPostProcessor<PptxRedlineForViewerComparisonResult>
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Supplies the advanced-feature flag, the markup settings JSON and the summary bar
        /// defaults read in Run.
        /// </summary>
        private readonly IDesktopSettingsProvider _desktopSettingsProvider;
        /// <summary>
        /// Resolves the side panel defaults and the keyboard shortcuts for the viewer.
        /// </summary>
        private readonly IViewerDefaultStateProvider _viewerDefaultStateProvider;
        /// <summary>
        /// Maps bundle addresses to file paths on disk so the viewer can load the change list and
        /// the PDF.
        /// </summary>
        private readonly ComparisonSchemeHandlerFactory _schemeHandlerFactory;

        public PptxRedlineForViewerComparisonPostProcessor(
            ComparisonSchemeHandlerFactory schemeHandlerFactory,
            IRunnersService runnersService,
            IDesktopSettingsProvider desktopSettingsProvider,
            SessionTempFileFactory tempFileFactory,
            IViewerDefaultStateProvider viewerDefaultStateProvider)
        {
            _schemeHandlerFactory = schemeHandlerFactory;
            _desktopSettingsProvider = desktopSettingsProvider;
            _viewerDefaultStateProvider = viewerDefaultStateProvider;
        }

        public ICompareResultConfiguration Run(PptxRedlineForViewerComparisonResult result)
        {
            var ctx = result.Ctx;
            var powerPointRedlineResponse = result.PowerPointRedlineResponse;
            var pptxViewerPdfResponse = result.ViewerPdfResponse;

            var comparisonId = ctx.Id;

            // The redline presentation goes into the set as its second file, after the change
            // list.
            var oldFile = TempFile.From(powerPointRedlineResponse.PowerPointRedlineFilePath);
            var changeListFile = TempFile.From(powerPointRedlineResponse.PptxChangeListFilePath);
            // The address embeds the comparison id, so each comparison gets its own path; an id of
            // 42 yields the address for "42/pptx.json". The same address is later set as
            // config.LinkPptxData, so both must stay in step.
            var changeListAddress = BundleResources.GetAddress($"{comparisonId.Value}/pptx.json");
            _schemeHandlerFactory.RegisterUrl(changeListAddress, changeListFile.FilePath.ToString());

            // Both stay null when the runner returned no viewer PDF; LinkInlinePdf is then left
            // unset at the check further down.
            TempFile? viewerPdf = null;
            string? viewerPdfAddress = null;

            if (pptxViewerPdfResponse != null)
            {
                viewerPdf = TempFile.From(pptxViewerPdfResponse.PdfFilePath);
                viewerPdfAddress = BundleResources.GetAddress($"{comparisonId.Value}/viewer.pdf");
                _schemeHandlerFactory.RegisterUrl(viewerPdfAddress, viewerPdf.FilePath);
            }

            // GetSummaryStatistics returns null for every input, so summaryData is null in the
            // set.
            var summary = GetSummaryStatistics(ctx, powerPointRedlineResponse);

            // Markdown, status messages and the comparison summary file are not produced for
            // presentations and are passed as null.
            var tempFileSet = new RedlineCompareWindowTempFilesSet(
                comparisonId.Value,
                changeListFile,
                oldFile,
                viewerPdf: viewerPdf,
                markdown: null,
                statusMessageList: null,
                summaryData: summary,
                comparisonSummaryData: null);

            // May be null when nothing is stored; the helpers for the side panel and the summary
            // bar both receive the value as parsed.
            IPersistedViewerValues? persistedValues = PersistedViewerValuesHelper.ParseJsonString(FrontendConfigurationRegistry.PersistedViewerValues.Value);
            System.Collections.Generic.List<Lornetec.FrontendBundle.IStatusTag>? customStatusTags = Lornetec.FrontendBundle.ComparisonViewer.CustomStatusTagsHelper.ParseJsonString(FrontendConfigurationRegistry.CustomStatusTags.Value);
            // The revision line position is fixed to Side here rather than read from the redline
            // profile, and the summary bar stays off.
            var config = new ComparisonViewerConfig(
                mode: ComparisonViewerConfigMode.PrecomputedChangesFile,
                advanced: _desktopSettingsProvider.AdvancedViewerFeaturesEnabled,
                sendStatistics: Settings.SendStatistics.Value,
                id: ctx.Id,
                persistedViewerValues: persistedValues,
                bulkCompare: ctx.Settings.BulkCompare,
                redlineLinesPosition: ERevisionLinePosition.Side,
                documentType: DocumentType.Pptx,
                forceSenderElementDrillDown: false,
                enableSummaryBar: false,
                customStatusTags: customStatusTags);
            config.LinkPptxData = changeListAddress;
            if (viewerPdfAddress != null)
                config.LinkInlinePdf = viewerPdfAddress;

            var (defaultSidePanel, defaultOpenedSidePanel) =
                PersistedViewerValuesHelper.ResolveViewerSidePanelConfiguration(persistedValues, _viewerDefaultStateProvider);
            config.DefaultSidePanelVisibility = defaultSidePanel;
            config.DefaultOpenedSidePanel = defaultOpenedSidePanel;

            var selectedTheme = Settings.Theme.Value;
            // Theme overrides and side-by-side markup colours are applied only when the setting is
            // exactly "Green"; any other value keeps the viewer defaults.
            if (!string.IsNullOrEmpty(selectedTheme) && selectedTheme == "Green")
            {
                config.ThemeOverrides = GreenViewerThemeHelper.GetViewerThemeOverrides();
                config.MarkupSchemeSideBySide = GreenViewerThemeHelper.GetSimpleColorCustomization();
            }

            config.EnableLanguageSwitcher = FeatureConfigurationRegistry.EnableLanguageSelectorInViewer.Value;

            // Only the four text styles are taken from the desktop markup scheme; all cell,
            // header/footer and total-indicator styles are null. If Json.NET deserializes the
            // settings to null, MarkupSchemeInline is left unset.
            if (!string.IsNullOrWhiteSpace(_desktopSettingsProvider.MarkupSettings))
            {
                var markupSettings = _desktopSettingsProvider.MarkupSettings;
                if (markupSettings != null)
                {
                    var scheme = JsonConvert.DeserializeObject<MarkupScheme>(markupSettings);

                    if (scheme != null)
                    {
                        var textDeletion = DocxComparisonPostProcessorHelper.ToViewerTextStyle(scheme.TextDeletion);
                        var textInsertion = DocxComparisonPostProcessorHelper.ToViewerTextStyle(scheme.TextInsertion);
                        var textMoveFrom = DocxComparisonPostProcessorHelper.ToViewerTextStyle(scheme.TextMoveFrom);
                        var textMoveTo = DocxComparisonPostProcessorHelper.ToViewerTextStyle(scheme.TextMoveTo);

                        config.MarkupSchemeInline = new InlineMarkupScheme(
                            textDeletion: textDeletion,
                            textInsertion: textInsertion,
                            textMoveFrom: textMoveFrom,
                            textMoveTo: textMoveTo,
                            cellDeletion: null,
                            cellInsertion: null,
                            cellMoveFrom: null,
                            cellMoveTo: null,
                            headerAndFooter: null,
                            totalIndicatorCellDeletion: null,
                            totalIndicatorCellInsertion: null,
                            totalIndicatorCellMoveFrom: null,
                            totalIndicatorCellMoveTo: null);
                    }
                }
            }

            // Display names come from the left input (original) and the right input (modified).
            config.DisplayNameOriginal = ctx.LeftInput.DisplayFileName.ToString();
            config.DisplayNameModified = ctx.RightInput.DisplayFileName.ToString();
            config.KeyboardShortcuts = _viewerDefaultStateProvider.GetDefaultKeyboardShortcuts();
            config.ProfileName = ctx.RedlineProfile.Name;

            // The persisted values take part in deciding whether the summary top panel is shown
            // and whether it starts expanded.
            var (enableComparisonSummaryTopPanel, defaultComparisonSummaryTopPanelExpanded) =
                PersistedViewerValuesHelper.ResolveSummaryBarSettings(persistedValues, _desktopSettingsProvider);
            config.EnableComparisonSummaryTopPanel = enableComparisonSummaryTopPanel;
            config.DefaultComparisonSummaryTopPanelExpanded = defaultComparisonSummaryTopPanelExpanded;

            return new CompareResultConfiguration(tempFileSet, config);
        }

        /// <summary>
        /// Returns null whatever context and response it is given.
        /// </summary>
        private static Lornetec.Docx.Processor.SummaryStatistics.DocxComparisonSummary? GetSummaryStatistics(
            PreprocessedComparisonContext ctx,
            PowerPointRedlineResponse response)
        {
            return null;
        }
    }
}
