/*
 * Turns a finished PowerPoint redline comparison into a result for the inline slide viewer. Run
 * unpacks the result and registers the change-list JSON with the web host under an address keyed
 * by the comparison id. When a viewer PDF came back, it registers that too, then gathers the files
 * into a temp files set. It then builds an inline, slides-mode ComparisonViewerConfig from
 * persisted viewer values, licensing, registry settings and the context's redline profile, and
 * returns the set and config together.
 */
using System;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using ElraVan.WebHost;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Processor.SummaryStatistics;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WebFrame;
using log4net;
using Lornetec.CompareTool.ComparisonPostProcessors.InteractivePostProcessors;

namespace Lornetec.CompareTool.ComparisonPostProcessors;

public sealed class PptxRedlinePostProcessor : IPostProcessor<PptxRedlineComparisonResult>
{
    private static readonly ILog s_Logger = LogManager.GetLogger(typeof(PptxRedlinePostProcessor));

    private readonly IDesktopSettingsProvider m_desktopSettingsProvider;
    /// <summary>
    /// Evaluated on each Run, so the advanced viewer flag follows the license state when the viewer
    /// is built, not when this object was constructed.
    /// </summary>
    private readonly Func<LicensedFeatures> m_licensedFeatures;
    private readonly IViewerDefaultStateProvider m_viewerDefaultStateProvider;
    private readonly BundleSchemeHandlerFactory m_webHost;
    private readonly IIdealDataService m_idealDataService;

    public PptxRedlinePostProcessor(
        BundleSchemeHandlerFactory schemeHandlerFactory,
        IRunnersService runnersService,
        IDesktopSettingsProvider desktopSettingsProvider,
        Func<LicensedFeatures> licensedFeatures,
        ITempFileFactory tempFileFactory,
        IViewerDefaultStateProvider viewerDefaultStateProvider,
        IIdealDataService idealDataService)
    {
        m_webHost = schemeHandlerFactory;
        m_desktopSettingsProvider = desktopSettingsProvider;
        m_licensedFeatures = licensedFeatures;
        m_viewerDefaultStateProvider = viewerDefaultStateProvider;
        m_idealDataService = idealDataService;
    }

    public IPostProcessorResult Run(PptxRedlineComparisonResult result)
    {
        // The viewer PDF response part of the result may be null; the rest of Run branches on it.
        var (ctx, powerPointRedlineResponse, viewerPdfResponse) = result;
        var compareId = ctx.Id;

        // Both runner output paths are wrapped as temp files so they can be handed to the temp
        // files set below.
        var redlineFilePath = TempFile.From(powerPointRedlineResponse.PowerPointRedlineFilePath);
        var comparisonDataFilePath = TempFile.From(powerPointRedlineResponse.PptxChangeListFilePath);

        // register this one with webhost
        var leftPptxLink = BundleResources.GetAddress($"{compareId.Value}/pptx.json");
        // The viewer fetches the change list through this address; for a comparison id of 42 the
        // address is built from 42/pptx.json and maps to the change-list file on disk.
        m_webHost.RegisterUrl(leftPptxLink, comparisonDataFilePath.FilePath.ToString());

        TempFile? pdfTempFile = null;
        string? linkPdf = null;
        // Without a viewer PDF no viewer.pdf address is registered and LinkInlinePdf stays unset
        // further down.
        if (viewerPdfResponse != null)
        {
            pdfTempFile = TempFile.From(viewerPdfResponse.PdfFilePath);
            linkPdf = BundleResources.GetAddress($"{compareId.Value}/viewer.pdf");
            m_webHost.RegisterUrl(linkPdf, pdfTempFile.FilePath);
        }

        var redlineSummary = PostProcessSummaryStatistics(ctx, powerPointRedlineResponse);
        // Only the change list, redline file, optional PDF and summary are supplied; every other
        // slot is passed as null.
        var tempFilesSet = new RedlineCompareWindowTempFilesSet(
            compareId.Value, comparisonDataFilePath, redlineFilePath, viewerPdfResponse == null ? null : pdfTempFile, null, null, redlineSummary, null);

        var appSettings = PersistedViewerValuesHelper.ParseJsonString(FrontendConfigurationRegistry.PersistedViewerValues.Value);
        var customStatusTags = CustomStatusTagsHelper.ParseJsonString(FrontendConfigurationRegistry.CustomStatusTags.Value);

        var config = new ComparisonViewerConfig(
            ComparisonViewerConfigMode.Inline,
            m_licensedFeatures().AdvancedViewerFeaturesEnabled,
            SensitiveConfigurationRegistry.SendStatistics.Value,
            compareId,
            appSettings,
            ERevisionLinePosition.Left,
            DocumentType.Slides,
            false,
            false,
            customStatusTags
        );

        // A non-null return means the data service registered its own converted data for the
        // viewer; only a null return falls back to the raw pptx.json link registered above.
        if (m_idealDataService.ConvertAndRegisterForViewer(comparisonDataFilePath.FilePath.ToString(), ComparisonDataFormat.Pptx, compareId.Value, config) == null)
        {
            config.LinkPptxData = leftPptxLink;
        }
        if (linkPdf != null)
        {
            config.LinkInlinePdf = linkPdf;
        }

        var (changeListVisibility, sidePanelTab) = PersistedViewerValuesHelper.ResolveViewerSidePanelConfiguration(appSettings, m_viewerDefaultStateProvider);
        config.DefaultSidePanelVisibility = changeListVisibility;
        config.DefaultOpenedSidePanel = sidePanelTab;

        var theme = Configuration.Settings.Theme.Value;
        // Only the exact value Green applies the green viewer overrides; an empty or different
        // theme keeps the viewer defaults.
        if (!string.IsNullOrEmpty(theme) && theme == "Green")
        {
            config.ThemeOverrides = GreenViewerThemeHelper.GetViewerThemeOverrides();
        }

        config.EnableLanguageSwitcher = FeatureConfigurationRegistry.EnableLanguageSelectorInViewer.Value;
        config.DeduplicateHeaderFooterChanges = result.Ctx.Settings.RedlineProfile.DeduplicateHeaderFooterChanges;
        config.RememberViewerFilters = m_desktopSettingsProvider.RememberViewerFilters;

        // The null-forgiving operator means a profile without a markup scheme throws here. Only
        // the deletion, insertion, move-from and move-to text styles are carried over, and every
        // other inline scheme slot is null.
        var markupScheme = result.Ctx.Settings.RedlineProfile.RedlineMarkupScheme;
        config.MarkupSchemeInline = new InlineMarkupScheme(
            DocxComparisonPostProcessorHelper.ToViewerTextStyle(markupScheme!.TextDeletion),
            DocxComparisonPostProcessorHelper.ToViewerTextStyle(markupScheme.TextInsertion),
            DocxComparisonPostProcessorHelper.ToViewerTextStyle(markupScheme.TextMoveFrom),
            DocxComparisonPostProcessorHelper.ToViewerTextStyle(markupScheme.TextMoveTo),
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null,
            null
        );

        // Display names come from the left and right inputs rather than the temp file paths.
        config.DisplayNameOriginal = result.Ctx.LeftInput.DisplayFileName.ToString();
        config.DisplayNameModified = result.Ctx.RightInput.DisplayFileName.ToString();
        config.KeyboardShortcuts = m_viewerDefaultStateProvider.GetDefaultKeyboardShortcuts();

        config.ProfileName = result.Ctx.RedlineProfile.Name;

        // Summary bar visibility and its default expanded state are resolved from persisted values
        // together with desktop settings.
        var (enableSummaryBar, summaryExpandedDefault) = PersistedViewerValuesHelper.ResolveSummaryBarSettings(appSettings, m_desktopSettingsProvider);
        config.EnableComparisonSummaryTopPanel = enableSummaryBar;
        config.DefaultComparisonSummaryTopPanelExpanded = summaryExpandedDefault;

        return new ViewerPostProcessorResult(tempFilesSet, config);
    }

    private static DocxComparisonSummary? PostProcessSummaryStatistics(PreprocessedComparisonContext ctx, PowerPointRedlineResponse response)
    {
        return null;
    }
}
