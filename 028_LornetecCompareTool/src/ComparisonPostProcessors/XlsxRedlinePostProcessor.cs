/*
 * Turns a finished spreadsheet redline comparison into what the comparison viewer needs to display
 * it. Run first checks that the comparison produced both a redline workbook and a change list. It
 * wraps each path as a temp file and registers it with the bundle scheme handler under an address
 * tied to the comparison, so the viewer can fetch it by URL. It then builds a
 * ComparisonViewerConfig for a workbook in inline mode, filled from persisted viewer values,
 * configuration registries, licensed features, desktop settings and the comparison's redline
 * profile. The registered temp files and the config are returned together as a
 * ViewerPostProcessorResult.
 */
using log4net;
using Newtonsoft.Json;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareRunner.Messages;
using ElraVan.WebHost;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Processor.SummaryStatistics;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.WebFrame;
using System;
using Lornetec.CompareTool.ComparisonPostProcessors.InteractivePostProcessors;

namespace Lornetec.CompareTool.ComparisonPostProcessors;

/// <summary>
/// Holds only readonly injected services and a static logger, so each Run works from its argument
/// and those services alone.
/// </summary>
public class XlsxRedlinePostProcessor : IPostProcessor<XlsxRedlineComparisonResult>
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(XlsxRedlinePostProcessor));

    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    /// <summary>
    /// A factory rather than a value, invoked during Run, so the advanced viewer features flag
    /// reflects licensing at the time of each run rather than at construction.
    /// </summary>
    private readonly Func<LicensedFeatures> _licensedFeatures;
    private readonly ITempFileFactory _tempFileFactory;
    private readonly IViewerDefaultStateProvider _viewerDefaultStateProvider;
    /// <summary>
    /// Maps bundle addresses to local file paths; the registrations made in Run are how the viewer
    /// reaches the workbook, the change list and any summary.
    /// </summary>
    private readonly BundleSchemeHandlerFactory _schemeHandlerFactory;
    private readonly IIdealDataService _idealDataService;

    public XlsxRedlinePostProcessor(
        BundleSchemeHandlerFactory schemeHandlerFactory,
        IDesktopSettingsProvider desktopSettingsProvider,
        Func<LicensedFeatures> licensedFeatures,
        ITempFileFactory tempFileFactory,
        IViewerDefaultStateProvider viewerDefaultStateProvider,
        IIdealDataService idealDataService)
    {
        _schemeHandlerFactory = schemeHandlerFactory;
        _desktopSettingsProvider = desktopSettingsProvider;
        _licensedFeatures = licensedFeatures;
        _tempFileFactory = tempFileFactory;
        _viewerDefaultStateProvider = viewerDefaultStateProvider;
        _idealDataService = idealDataService;
    }

    public IPostProcessorResult Run(XlsxRedlineComparisonResult result)
    {
        Log.Info($"XlsxRedlinePostProcessor started for {result.Ctx.Id}");

        var ctx = result.Ctx;
        var excelRedlineResponse = result.ExcelRedlineResponse;
        var comparisonId = result.Ctx.Id;

        // Both paths are required: a missing one is logged as fatal and ends the run with
        // InvalidOperationException, and both checks come before any URL is registered.
        if (excelRedlineResponse.ExcelRedlineFilePath == null)
        {
            Log.Fatal($"ExcelRedlineFilePath is null for {comparisonId}!");
            throw new InvalidOperationException($"Excel redline file path is null for comparison {comparisonId}");
        }

        if (excelRedlineResponse.ExcelChangeListFilePath == null)
        {
            Log.Fatal($"ExcelChangeListFilePath is null for {comparisonId}!");
            throw new InvalidOperationException($"Excel change list file path is null for comparison {comparisonId}");
        }

        var inlineWorkbookFile = TempFile.From(excelRedlineResponse.ExcelRedlineFilePath);
        // Addresses are keyed by the comparison id value, giving a resource path of the form
        // "<id>/inlineWorkbook.xlsx", so different comparison ids never share an address.
        var inlineWorkbookUrl = BundleResources.GetAddress(comparisonId.Value + "/inlineWorkbook.xlsx");
        Log.Info($"Registering Excel redline file: {inlineWorkbookFile.FilePath} -> {inlineWorkbookUrl}");
        _schemeHandlerFactory.RegisterUrl(inlineWorkbookUrl, inlineWorkbookFile.FilePath);

        var changeList = TempFile.From(excelRedlineResponse.ExcelChangeListFilePath);
        var changeListAddress = BundleResources.GetAddress(comparisonId.Value + "/xlsx.json");
        Log.Info($"Registering Excel change list: {changeList.FilePath} -> {changeListAddress}");
        _schemeHandlerFactory.RegisterUrl(changeListAddress, changeList.FilePath);

        var summary = CreateSummary(ctx, excelRedlineResponse);
        TempFile? summaryFile = null;
        string? summaryAddress = null;
        // The summary JSON is written and registered only when a summary exists; otherwise
        // summaryAddress stays null, and that is checked again below before LinkSummary is set.
        if (summary != null)
        {
            summaryFile = CreateComparisonSummaryFile(summary);
            summaryAddress = BundleResources.GetAddress(comparisonId.Value + "/summary.json");
            _schemeHandlerFactory.RegisterUrl(summaryAddress, summaryFile.FilePath);
        }

        // Groups the comparison's temp files with its id so they travel with the returned result
        // alongside the config.
        var tempFiles = new RedlineCompareWindowTempFilesSet(
            comparisonId.Value,
            changeList,
            inlineWorkbookFile,
            summaryStats: summary,
            viewerSummaryJson: summaryFile
        );

        // Parsed once here and reused later, both for resolving the side panel and for resolving
        // the summary bar settings.
        var persistedValues = PersistedViewerValuesHelper.ParseJsonString(FrontendConfigurationRegistry.PersistedViewerValues.Value);
        var customStatusTags = CustomStatusTagsHelper.ParseJsonString(FrontendConfigurationRegistry.CustomStatusTags.Value);
        var viewerConfigMode = ComparisonViewerConfigMode.Inline;
        var enableAdvancedViewerFeatures = _licensedFeatures().AdvancedViewerFeaturesEnabled;
        var sendStatistics = SensitiveConfigurationRegistry.SendStatistics.Value;

        // The summary top panel flags passed here are placeholders; near the end of Run they are
        // overwritten with values resolved from persisted settings.
        var config = new ComparisonViewerConfig(
            viewerConfigMode,
            enableAdvancedViewerFeatures,
            sendStatistics,
            comparisonId,
            persistedValues,
            ERevisionLinePosition.None,
            DocumentType.Workbook,
            enableComparisonSummaryTopPanel: false,
            defaultComparisonSummaryTopPanelExpanded: false,
            customStatusTags: customStatusTags);

        // Tries to convert the change list into the viewer's data format and register it; the
        // returned value is used here only to decide whether the JSON fallback below is needed.
        var idealData = _idealDataService.ConvertAndRegisterForViewer(
            changeList.FilePath.ToString(),
            ComparisonDataFormat.Xlsx,
            comparisonId.Value,
            config);
        
        if (idealData == null)
        {
            // Fallback to JSON URL if ideal conversion failed
            config.LinkXlsxData = changeListAddress;
        }

        // Set on both the conversion path and the fallback path, since the workbook itself is
        // always served from the registered redline file.
        config.LinkInlineWorkbook = inlineWorkbookUrl;

        // LinkData is not assigned anywhere in this method, so the logged value comes either from
        // the config constructor or from the conversion call, which received config.
        Log.Info($"Config URLs set - LinkInlineWorkbook: {config.LinkInlineWorkbook}, LinkData: {config.LinkData}, LinkXlsxData: {config.LinkXlsxData}");
        Log.Info($"Config view settings - DefaultView: {config.DefaultView}, DocumentType: Workbook");
        if (summaryAddress != null)
        {
            config.LinkSummary = summaryAddress;
            Log.Info($"Summary JSON registered: {summaryAddress}");
        }

        // Persisted viewer values and the default state provider together decide whether the side
        // panel is visible and which panel opens first.
        var (visibility, sidePanel) = PersistedViewerValuesHelper.ResolveViewerSidePanelConfiguration(persistedValues, _viewerDefaultStateProvider);
        config.DefaultSidePanelVisibility = visibility;
        config.DefaultOpenedSidePanel = sidePanel;

        var theme = Configuration.Settings.Theme.Value;
        // Only the exact, case-sensitive value "Green" applies the green theme overrides; any
        // other value, including null or empty, leaves ThemeOverrides as it was.
        if (!string.IsNullOrEmpty(theme) && theme == "Green")
        {
            config.ThemeOverrides = GreenViewerThemeHelper.GetViewerThemeOverrides();
        }

        config.EnableLanguageSwitcher = FeatureConfigurationRegistry.EnableLanguageSelectorInViewer.Value;
        config.DeduplicateHeaderFooterChanges = ctx.Settings.RedlineProfile.DeduplicateHeaderFooterChanges;
        config.RememberViewerFilters = _desktopSettingsProvider.RememberViewerFilters;

        // Only the four text styles (deletion, insertion, move-from and move-to) are mapped from
        // the profile's markup scheme; the remaining nine scheme arguments are passed as null.
        var mk = ctx.Settings.RedlineProfile.RedlineMarkupScheme;
        config.MarkupSchemeInline = new InlineMarkupScheme(
            DocxComparisonPostProcessorHelper.ToViewerTextStyle(mk.TextDeletion),
            DocxComparisonPostProcessorHelper.ToViewerTextStyle(mk.TextInsertion),
            DocxComparisonPostProcessorHelper.ToViewerTextStyle(mk.TextMoveFrom),
            DocxComparisonPostProcessorHelper.ToViewerTextStyle(mk.TextMoveTo),
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null);

        // The left input becomes the viewer's original side and the right input its modified side.
        config.DisplayNameOriginal = ctx.LeftInput.DisplayFileName.ToString();
        config.DisplayNameModified = ctx.RightInput.DisplayFileName.ToString();
        config.KeyboardShortcuts = _viewerDefaultStateProvider.GetDefaultKeyboardShortcuts();
        config.ProfileName = ctx.RedlineProfile.Name;

        // Because this runs after the config constructor, these resolved values replace the false
        // arguments given there.
        var (enableSummaryPanel, defaultExpanded) = PersistedViewerValuesHelper.ResolveSummaryBarSettings(persistedValues, _desktopSettingsProvider);
        config.EnableComparisonSummaryTopPanel = enableSummaryPanel;
        config.DefaultComparisonSummaryTopPanelExpanded = defaultExpanded;

        Log.Info($"XlsxRedlinePostProcessor completed successfully for {comparisonId}");

        return new ViewerPostProcessorResult(tempFiles, config);
    }

    /// <summary>
    /// Serializes the summary as indented JSON holding the version, both file names, the local
    /// processing time in an invariant-culture 12-hour format, and seven key/value stats whose
    /// counts are written as invariant-culture strings. The result is stored as a new temp file.
    /// </summary>
    private TempFile CreateComparisonSummaryFile(DocxComparisonSummary summary)
    {
        var statsText = JsonConvert.SerializeObject(new
        {
            version = summary.Version,
            originalFileName = summary.OriginalFileName,
            modifiedFileName = summary.ModifiedFileName,
            processed = DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss tt", System.Globalization.CultureInfo.InvariantCulture),
            stats = new[]
            {
                new { key = "Words Deleted", value = summary.WordChanges.Deleted.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                new { key = "Words Inserted", value = summary.WordChanges.Inserted.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                new { key = "Tables Deleted", value = summary.TableChanges.Deleted.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                new { key = "Tables Inserted", value = summary.TableChanges.Inserted.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                new { key = "Tables Modified", value = summary.TableChanges.Modified.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                new { key = "Images Deleted", value = summary.ImageChanges.Deleted.ToString(System.Globalization.CultureInfo.InvariantCulture) },
                new { key = "Images Inserted", value = summary.ImageChanges.Inserted.ToString(System.Globalization.CultureInfo.InvariantCulture) }
            }
        }, Formatting.Indented);

        // The name is "vie-sum-" followed by each input's file name without extension, passed
        // through Truncate(5), joined by a hyphen and given the JSON extension.
        var fileName = FileName.Create($"vie-sum-{summary.OriginalFileName.WithoutExt.Truncate(5)}-{summary.ModifiedFileName.WithoutExt.Truncate(5)}", FileExtension.Json);
        return _tempFileFactory.FromContent(fileName, statsText);
    }

    private static DocxComparisonSummary? CreateSummary(PreprocessedComparisonContext ctx, ExcelRedlineResponse excelResponse)
    {
        return null;
    }
}
