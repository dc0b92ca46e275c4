/*
 * Prepares a Word (docx) redline result for the comparison viewer. It writes a comparisonData.json
 * whose change arrays are all empty and registers the revision docx under an address built from
 * the comparison id. It then tries to compute summary statistics from that docx; when this
 * succeeds, the summary is written as indented JSON, registered and linked in the config. The
 * ComparisonViewerConfig is built for Docx in PrecomputedChangesFile mode, with the revision line
 * position mapped from the profile's revised-line mark. Persisted values, theme, markup settings,
 * display names and the default view are then applied before the files and config are returned as
 * a CompareResultConfiguration.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Text;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.CompareTool.Configuration;
using Lornetec.Culture;
using Lornetec.Docx.Processor.SummaryStatistics;
using Lornetec.FrontendBundle;
using Lornetec.FrontendBundle.ComparisonViewer;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Newtonsoft.Json;
using Lornetec.Json;

namespace Lornetec.CompareTool.CompareSelector
{
    public class RedlineComparisonPostProcessor : IPostProcessor<RedlineComparisonResult>
    {
        /// <summary>
        /// Used by GetSummaryStatistics to log each request for summary statistics.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IDesktopSettingsProvider _desktopSettingsProvider;
        /// <summary>
        /// Creates the comparisonData.json temp file and the summary JSON temp file in Run.
        /// </summary>
        private readonly SessionTempFileFactory _tempFileFactory;

        private readonly IRunnersService _runnersService;

        /// <summary>
        /// Provides the default values related to the viewer state (current keyboard shortcuts etc.).
        /// </summary>
        private readonly IViewerDefaultStateProvider _viewerDefaultStateProvider;

        /// <summary>
        /// Used to register URLs to the temporary files.
        /// </summary>
        private readonly ComparisonSchemeHandlerFactory _schemeHandlerFactory;

        public RedlineComparisonPostProcessor(
            ComparisonSchemeHandlerFactory schemeHandlerFactory,
            IRunnersService runnersService,
            IDesktopSettingsProvider desktopSettingsProvider,
            SessionTempFileFactory tempFileFactory,
            IViewerDefaultStateProvider viewerDefaultStateProvider)
        {
            _schemeHandlerFactory = schemeHandlerFactory;
            _runnersService = runnersService;
            _desktopSettingsProvider = desktopSettingsProvider;
            _tempFileFactory = tempFileFactory;
            _viewerDefaultStateProvider = viewerDefaultStateProvider;
        }

        public ICompareResultConfiguration Run(RedlineComparisonResult result)
        {
            var ctx = result.Ctx;
            var response = result.Response;
            var comparisonId = result.Ctx.Id;

            // One empty array is shared by every key, so the serialized object has original {o,
            // x}, revised {r, z, i} and modified {o, x}, each holding an empty list.
            var changesZ = Array.Empty<string>();
            var comparisonData = new
            {
                original = new { o = changesZ, x = changesZ },
                revised = new { r = changesZ, z = changesZ, i = changesZ },
                modified = new { o = changesZ, x = changesZ },
            };

            // Despite its name, this wraps the revision docx; it is registered as the RevisionDocx
            // resource and becomes the set's second file.
            var changeListFile = TempFile.From(response.RevisionDocxFilePath);
            // The anonymous object is serialized with ToJson and stored as UTF-8 bytes under the
            // fixed name comparisonData.json.
            var changeListTempFile = _tempFileFactory.FromBytes(FileName.Parse("comparisonData.json"), Encoding.UTF8.GetBytes(comparisonData.ToJson()));

            // Null whenever statistics generation throws; everything that depends on the summary
            // checks for that.
            var summary = GetSummaryStatistics(ctx, response);

            var changeListAddress = BundleResources.GetAddress(
                DocxComparisonPostProcessorHelper.GetUrlToPath(DocxComparisonResultResourceType.RevisionDocx, comparisonId.Value));
            _schemeHandlerFactory.RegisterUrl(changeListAddress, changeListFile.FilePath);

            // Both are set only when a summary exists, so summaryAddress is non-null exactly when
            // summary is non-null, which the LinkSummary check below relies on.
            TempFile? summaryFile = null;
            string? summaryAddress = null;
            if (summary != null)
            {
                summaryFile = GetSummaryAsTempFile(summary);
                summaryAddress = BundleResources.GetAddress(
                    DocxComparisonPostProcessorHelper.GetUrlToPath(DocxComparisonResultResourceType.RedlineSummary, comparisonId.Value));

                _schemeHandlerFactory.RegisterUrl(summaryAddress, summaryFile.FilePath);
            }

            // Order matters: the generated comparisonData.json comes first and the revision docx
            // second. The summary JSON file, or null, goes in as comparisonSummaryData.
            var tempFileSet = new RedlineCompareWindowTempFilesSet(
                comparisonId.Value,
                changeListTempFile,
                changeListFile,
                viewerPdf: null,
                markdown: null,
                statusMessageList: null,
                summaryData: summary,
                comparisonSummaryData: summaryFile);

            IPersistedViewerValues? persistedValues = PersistedViewerValuesHelper.ParseJsonString(FrontendConfigurationRegistry.PersistedViewerValues.Value);
            System.Collections.Generic.List<Lornetec.FrontendBundle.IStatusTag>? customStatusTags = Lornetec.FrontendBundle.ComparisonViewer.CustomStatusTagsHelper.ParseJsonString(FrontendConfigurationRegistry.CustomStatusTags.Value);

            // The revision line position comes from the profile's revised-line mark via
            // ReverseERevisionLinePosition, so an unmapped mark throws here and Run does not
            // return.
            var config = new ComparisonViewerConfig(
                ComparisonViewerConfigMode.PrecomputedChangesFile,
                _desktopSettingsProvider.AdvancedViewerFeaturesEnabled,
                Settings.SendStatistics.Value,
                id: ctx.Id,
                persistedViewerValues: persistedValues,
                ctx.Settings.BulkCompare,
                redlineLinesPosition: ReverseERevisionLinePosition(ctx.Settings.RedlineProfile.RedlineMarkupScheme.RevisedLine.Mark),
                documentType: DocumentType.Docx,
                forceSenderElementDrillDown: false,
                enableSummaryBar: false,
                customStatusTags: customStatusTags);

            // Without a summary, LinkSummary stays unset and the viewer gets no summary address.
            if (summary != null)
            {
                config.LinkSummary = summaryAddress;
            }

            var (defaultSidePanel, defaultOpenedSidePanel) =
                PersistedViewerValuesHelper.ResolveViewerSidePanelConfiguration(persistedValues, _viewerDefaultStateProvider);
            config.DefaultSidePanelVisibility = defaultSidePanel;
            config.DefaultOpenedSidePanel = defaultOpenedSidePanel;

            var selectedTheme = Settings.Theme.Value;
            // Theme overrides and side-by-side colours apply only when the setting is exactly
            // "Green".
            if (!string.IsNullOrEmpty(selectedTheme) && selectedTheme == "Green")
            {
                config.ThemeOverrides = GreenViewerThemeHelper.GetViewerThemeOverrides();
                config.MarkupSchemeSideBySide = GreenViewerThemeHelper.GetSimpleColorCustomization();
            }

            config.EnableLanguageSwitcher = FeatureConfigurationRegistry.EnableLanguageSelectorInViewer.Value;

            // Whitespace-only settings are skipped; otherwise only the four text styles are
            // mapped, and cell, header/footer and total-indicator styles stay null.
            if (!string.IsNullOrWhiteSpace(_desktopSettingsProvider.MarkupSettings))
            {
                var markupSettings = _desktopSettingsProvider.MarkupSettings.FromJson<MarkupScheme>();
                var textDeletion = DocxComparisonPostProcessorHelper.ToViewerTextStyle(markupSettings.TextDeletion);
                var textInsertion = DocxComparisonPostProcessorHelper.ToViewerTextStyle(markupSettings.TextInsertion);
                var textMoveFrom = DocxComparisonPostProcessorHelper.ToViewerTextStyle(markupSettings.TextMoveFrom);
                var textMoveTo = DocxComparisonPostProcessorHelper.ToViewerTextStyle(markupSettings.TextMoveTo);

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

            config.DisplayNameOriginal = ctx.LeftInput.DisplayFileName.ToString();
            config.DisplayNameModified = ctx.RightInput.DisplayFileName.ToString();
            // The profile's default view mode is converted to the viewer's form with ToBundle.
            config.DefaultView = ctx.RedlineProfile.DefaultViewMode.ToBundle();
            config.KeyboardShortcuts = _viewerDefaultStateProvider.GetDefaultKeyboardShortcuts();

            // Persisted values and desktop settings together decide whether the summary top panel
            // is shown and whether it starts expanded.
            var (enableComparisonSummaryTopPanel, defaultComparisonSummaryTopPanelExpanded) =
                PersistedViewerValuesHelper.ResolveSummaryBarSettings(persistedValues, _desktopSettingsProvider);
            config.EnableComparisonSummaryTopPanel = enableComparisonSummaryTopPanel;
            config.DefaultComparisonSummaryTopPanelExpanded = defaultComparisonSummaryTopPanelExpanded;

            config.ProfileName = ctx.RedlineProfile.Name;

            return new CompareResultConfiguration(tempFileSet, config);
        }

        /// <summary>
        /// Maps Leftline to Side, Rightline to None and Inline to Inline. Any other value throws
        /// ArgumentOutOfRangeException, carrying the offending mark.
        /// </summary>
        private static ERevisionLinePosition ReverseERevisionLinePosition(Docx.Common.Settings.WordMarkupRevisedLineMark revisedLineMark)
        {
            switch (revisedLineMark)
            {
                case Docx.Common.Settings.WordMarkupRevisedLineMark.Leftline:
                    return ERevisionLinePosition.Side;
                case Docx.Common.Settings.WordMarkupRevisedLineMark.Rightline:
                    return ERevisionLinePosition.None;
                case Docx.Common.Settings.WordMarkupRevisedLineMark.Inline:
                    return ERevisionLinePosition.Inline;
                default:
                    throw new ArgumentOutOfRangeException(nameof(revisedLineMark), revisedLineMark, null);
            }
        }

        /// <summary>
        /// Builds the summary JSON: version, both file names, a local timestamp formatted with the
        /// current culture in the pattern "yyyy/MM/dd hh:mm:ss tt" (12-hour clock with designator),
        /// and a list of labelled counts.
        /// </summary>
        private TempFile GetSummaryAsTempFile(DocxComparisonSummary comparisonSummary)
        {
            var summaryObject = new
            {
                version = comparisonSummary.Version,
                originalFileName = comparisonSummary.OriginalFileName,
                modifiedFileName = comparisonSummary.ModifiedFileName,
                timestamp = DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss tt", CultureInfo.CurrentCulture),
                changes = new[]
                {
                    new
                    {
                        // Seven rows in fixed order: words deleted, words inserted, tables
                        // deleted, tables inserted, tables modified, images deleted, images
                        // inserted. Labels come from the Export resources, and counts are
                        // formatted with the current culture.
                        key = Export.ComparisonSummary_WordsDeleted_Label,
                        value = comparisonSummary.WordChanges.Deleted.ToString(CultureInfo.CurrentCulture),
                    },
                    new
                    {
                        key = Export.ComparisonSummary_WordsInserted_Label,
                        value = comparisonSummary.WordChanges.Inserted.ToString(CultureInfo.CurrentCulture),
                    },
                    new
                    {
                        key = Export.ComparisonSummary_TablesDeleted_Label,
                        value = comparisonSummary.TableChanges.Deleted.ToString(CultureInfo.CurrentCulture),
                    },
                    new
                    {
                        key = Export.ComparisonSummary_TablesInserted_Label,
                        value = comparisonSummary.TableChanges.Inserted.ToString(CultureInfo.CurrentCulture),
                    },
                    new
                    {
                        key = Export.ComparisonSummary_TablesModified_Label,
                        value = comparisonSummary.TableChanges.Modified.ToString(CultureInfo.CurrentCulture),
                    },
                    new
                    {
                        key = Export.ComparisonSummary_ImagesDeleted_Label,
                        value = comparisonSummary.ImageChanges.Deleted.ToString(CultureInfo.CurrentCulture),
                    },
                    new
                    {
                        key = Export.ComparisonSummary_ImagesInserted_Label,
                        value = comparisonSummary.ImageChanges.Inserted.ToString(CultureInfo.CurrentCulture),
                    },
                },
            };

            // Indented formatting affects only the layout of the file, not its content.
            var jsonContent = JsonConvert.SerializeObject(summaryObject, Formatting.Indented);

            // Each name loses its extension and is passed through Truncate(5) before going into
            // the temp file name.
            var truncatedOriginalFileName = comparisonSummary.OriginalFileName.WithoutExt.Truncate(5);
            var truncatedModifiedFileName = comparisonSummary.ModifiedFileName.WithoutExt.Truncate(5);

            // For inputs "Alpha.docx" and "Beta.docx", the name is built from "Alpha" and "Beta"
            // after truncation, giving vie-sum-{original}-{modified}.json.
            var fileName = FileName.Parse($"vie-sum-{truncatedOriginalFileName}-{truncatedModifiedFileName}.json");
            var tempFile = _tempFileFactory.FromContent(fileName, jsonContent);

            return tempFile;
        }

        /// <summary>
        /// Any exception from the generator is swallowed and turned into null, so a failed summary
        /// only removes the summary file and link; the comparison itself still opens.
        /// </summary>
        private DocxComparisonSummary? GetSummaryStatistics(PreprocessedComparisonContext ctx, DocxCompareResponse response)
        {
            Logger.Info("requesting summary statistics");

            try
            {
                // Statistics are read from the revision docx, with the left and right display
                // names used as the original and modified names.
                return ComparisonSummaryStatisticsGenerator.Generate(response.RevisionDocxFilePath, ctx.LeftInput.DisplayFileName, ctx.RightInput.DisplayFileName);
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
