/*
 * Turns a finished spreadsheet redline into the temp files and viewer configuration that display
 * it. Run wraps the redlined workbook and the change list as TempFiles and registers each under a
 * per-comparison address with the scheme handler factory, so the viewer can load them through
 * LinkInlineWorkbook and LinkXlsxData. A summary JSON file is added the same way when a summary
 * exists. The temp files go into a RedlineCompareWindowTempFilesSet, and the viewer settings are
 * built from registry values, desktop settings and the default state provider.
 */
using System;
using System.IO;
using System.Reflection;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.Docx.Processor.SummaryStatistics;
using Lornetec.FrontendBundle;
using Lornetec.FrontendBundle.ComparisonViewer;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;
using Newtonsoft.Json;
using Lornetec.Json;

namespace Lornetec.CompareTool.CompareSelector;

public class RedlineWorkbookComparisonPostProcessor : IPostProcessor<RedlineWorkbookComparisonResult>
{
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    private readonly SessionTempFileFactory _tempFileFactory;
    private readonly IViewerDefaultStateProvider _viewerDefaultStateProvider;
    private readonly ComparisonSchemeHandlerFactory _schemeHandlerFactory;

    public RedlineWorkbookComparisonPostProcessor(ComparisonSchemeHandlerFactory schemeHandlerFactory,
        IDesktopSettingsProvider desktopSettingsProvider,
        SessionTempFileFactory tempFileFactory,
        IViewerDefaultStateProvider viewerDefaultStateProvider)
    {
        _schemeHandlerFactory = schemeHandlerFactory;
        _desktopSettingsProvider = desktopSettingsProvider;
        _tempFileFactory = tempFileFactory;
        _viewerDefaultStateProvider = viewerDefaultStateProvider;
    }

    public ICompareResultConfiguration Run(RedlineWorkbookComparisonResult result)
    {
        var ctx = result.Ctx;
        var redlineResponse = result.ExcelRedlineResponse;
        var comparisonId = result.Ctx.Id;

        var excelInline = TempFile.From(redlineResponse.ExcelRedlineFilePath);
        // Each address is built from the comparison id plus a fixed file name, so comparisons with
        // different ids get separate addresses.
        var inlineAddressXlsx = BundleResources.GetAddress(comparisonId.Value + "/inlineWorkbook.xlsx");
        _schemeHandlerFactory.RegisterUrl(inlineAddressXlsx, excelInline.FilePath);

        var changeListTemp = TempFile.From(redlineResponse.ExcelChangeListFilePath);
        var linkXlsx = BundleResources.GetAddress(comparisonId.Value + "/xlsx.json");
        _schemeHandlerFactory.RegisterUrl(linkXlsx, changeListTemp.FilePath);

        var docxSummary = GetExcelCompareSummary(ctx, redlineResponse);

        // Both stay null when there is no summary, in which case the viewer gets no LinkSummary
        // and the temp file set gets no summary file.
        TempFile inlineAddressSummary = null;
        string linkSummaryUrl = null;

        if (docxSummary != null)
        {
            inlineAddressSummary = CreateInlineSummaryFile(docxSummary);
            linkSummaryUrl = BundleResources.GetAddress(comparisonId.Value + "/summary.json");
            _schemeHandlerFactory.RegisterUrl(linkSummaryUrl, inlineAddressSummary.FilePath);
        }

        var tempFileSet = new RedlineCompareWindowTempFilesSet(
            comparisonId.Value,
            changeListTemp,
            excelInline,
            null,
            null,
            null,
            docxSummary,
            inlineAddressSummary);

        // Both values are JSON strings held in configuration registries. The parsed viewer values
        // are also reused below to resolve the side panel and summary bar state.
        var persistedViewerValues = PersistedViewerValuesHelper.ParseJsonString(FrontendConfigurationRegistry.PersistedViewerValues.Value);
        var statusTags = CustomStatusTagsHelper.ParseJsonString(FrontendConfigurationRegistry.CustomStatusTags.Value);

        // These settings are fixed for workbooks: two-document mode, Workbook type, a left
        // revision line, and both initial scan and comparison settings turned off. Redline
        // settings options are hidden during bulk compare.
        var viewerConfig = new ComparisonViewerConfig(
            ComparisonViewerConfigMode.TwoDocumentCompare,
            _desktopSettingsProvider.AdvancedViewerFeaturesEnabled,
            Settings.SendStatistics.Value,
            ctx.Id,
            persistedViewerValues,
            hideRedlineSettingsOptions: ctx.Settings.BulkCompare,
            DefaultRevisionLinePosition: ERevisionLinePosition.Left,
            DocumentType: DocumentType.Workbook,
            InitialScanDocumentEnabled: false,
            allowComparisonSettings: false,
            customStatusTags: statusTags)
        {
            LinkXlsxData = linkXlsx,
            LinkInlineWorkbook = inlineAddressXlsx
        };

        if (linkSummaryUrl != null)
        {
            viewerConfig.LinkSummary = linkSummaryUrl;
        }

        // Side panel visibility and the panel that starts open are resolved together from the
        // persisted values and the default state provider.
        var (viewerSidePanel, openedSidePanel) = PersistedViewerValuesHelper
            .ResolveViewerSidePanelConfiguration(persistedViewerValues, _viewerDefaultStateProvider);

        viewerConfig.DefaultSidePanelVisibility = viewerSidePanel;
        viewerConfig.DefaultOpenedSidePanel = openedSidePanel;

        var theme = Settings.Theme.Value;
        // The comparison is exact and case-sensitive, so only the value "Green" applies the theme
        // overrides and the side-by-side markup colors.
        if (!string.IsNullOrEmpty(theme) && theme == "Green")
        {
            viewerConfig.ThemeOverrides = GreenViewerThemeHelper.GetViewerThemeOverrides();
            viewerConfig.MarkupSchemeSideBySide = GreenViewerThemeHelper.GetSimpleColorCustomization();
        }

        viewerConfig.EnableLanguageSwitcher = FeatureConfigurationRegistry.EnableLanguageSelectorInViewer.Value;

        // Custom inline markup is applied only when the markup settings are non-blank. The JSON is
        // read as a MarkupScheme, and its four text styles are converted for the viewer.
        if (!string.IsNullOrWhiteSpace(_desktopSettingsProvider.MarkupSettings))
        {
            var markupScheme = _desktopSettingsProvider.MarkupSettings.FromJson<MarkupScheme>();

            var textDeletion = DocxComparisonPostProcessorHelper.ToViewerTextStyle(markupScheme.TextDeletion);
            var textInsertion = DocxComparisonPostProcessorHelper.ToViewerTextStyle(markupScheme.TextInsertion);
            var textMoveFrom = DocxComparisonPostProcessorHelper.ToViewerTextStyle(markupScheme.TextMoveFrom);
            var textMoveTo = DocxComparisonPostProcessorHelper.ToViewerTextStyle(markupScheme.TextMoveTo);

            viewerConfig.MarkupSchemeInline = new InlineMarkupScheme(
                textDeletion, textInsertion, textMoveFrom, textMoveTo);
        }

        // Display names come from the left and right inputs of the preprocessed context, used as
        // original and modified.
        viewerConfig.DisplayNameOriginal = ctx.LeftInput.DisplayFileName.ToString();
        viewerConfig.DisplayNameModified = ctx.RightInput.DisplayFileName.ToString();

        viewerConfig.KeyboardShortcuts = _viewerDefaultStateProvider.GetDefaultKeyboardShortcuts();

        viewerConfig.ProfileName = ctx.RedlineProfile.Name;

        // Whether the summary bar shows, and whether it starts expanded, is decided from the
        // persisted viewer values together with the desktop settings.
        var (showSummaryTopPanel, expandSummaryTopPanel) = PersistedViewerValuesHelper.ResolveSummaryBarSettings(
            persistedViewerValues, _desktopSettingsProvider);

        viewerConfig.EnableComparisonSummaryTopPanel = showSummaryTopPanel;
        viewerConfig.DefaultComparisonSummaryTopPanelExpanded = expandSummaryTopPanel;

        return new CompareResultConfiguration(tempFileSet, viewerConfig);
    }

    private TempFile CreateInlineSummaryFile(DocxComparisonSummary summary)
    {
        // The JSON carries the version, both file names, a local timestamp and seven counters as
        // key/value pairs with string values. In the format string, hh is a 12-hour clock paired
        // with tt for the AM/PM designator, and / is replaced by the current culture's date
        // separator.
        var jsonString = JsonConvert.SerializeObject(
            new
            {
                version = summary.Version,
                original = summary.OriginalFileName,
                modified = summary.ModifiedFileName,
                date = DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss tt"),
                data = new[]
                {
                    new { key = "Words Deleted", value = summary.WordChanges.Deleted.ToString() },
                    new { key = "Words Inserted", value = summary.WordChanges.Inserted.ToString() },
                    new { key = "Tables Deleted", value = summary.TableChanges.Deleted.ToString() },
                    new { key = "Tables Inserted", value = summary.TableChanges.Inserted.ToString() },
                    new { key = "Tables Modified", value = summary.TableChanges.Modified.ToString() },
                    new { key = "Images Deleted", value = summary.ImageChanges.Deleted.ToString() },
                    new { key = "Images Inserted", value = summary.ImageChanges.Inserted.ToString() }
                }
            },
            Formatting.Indented);

        // The temp file name joins "vie-sum-" with both file names, each with its extension
        // removed and passed through Truncate(5), and gets a JSON extension.
        var original = summary.OriginalFileName.WithoutExt.Truncate(5);
        var modified = summary.ModifiedFileName.WithoutExt.Truncate(5);
        var fileName = FileName.Create($"vie-sum-{original}-{modified}", FileExtension.Json);
        return _tempFileFactory.FromContent(fileName, jsonString);
    }

    private DocxComparisonSummary GetExcelCompareSummary(
        PreprocessedComparisonContext context, ExcelRedlineResponse response)
    {
        return null;
    }
}
