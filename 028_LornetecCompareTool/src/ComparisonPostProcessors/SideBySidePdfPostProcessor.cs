/*
 * Prepares a finished PDF side-by-side comparison for the viewer. Run first checks that both input
 * files exist, has the temp files builder produce the set, and registers left.pdf, right.pdf,
 * scrollmap.json and changes.json under the set's temp location id. It then builds a side-by-side
 * ComparisonViewerConfig whose links are rebuilt from the same id and file names, so those names
 * must stay in step between Run and PrepareSideBySidePdfViewerTempFiles. Finally it fills in
 * theme, markup, filter, side panel and summary bar defaults.
 */
using System;
using System.IO;
using System.Threading;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareRunner.Messages;
using ElraVan.WebHost;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WebFrame;
using log4net;
using Lornetec.CompareTool.ComparisonPostProcessors.InteractivePostProcessors;

namespace Lornetec.CompareTool.ComparisonPostProcessors;

public class SideBySidePdfPostProcessor : IPostProcessor<SideBySidePdfComparisonResult>
{
    private static readonly ILog s_Logger = LogManager.GetLogger(typeof(SideBySidePdfPostProcessor));

    private readonly BundleSchemeHandlerFactory m_webHost;
    private readonly IViewerDefaultStateProvider m_viewerDefaultStateProvider;
    private readonly IDesktopSettingsProvider m_desktopSettingsProvider;
    /// <summary>
    /// Called on each Run so the advanced feature flag follows the current license.
    /// </summary>
    private readonly Func<LicensedFeatures> m_licensedFeatures;
    private readonly CompareWindowTempFilesSetBuilder m_compareWindowTempFilesSetBuilder;
    private readonly IIdealDataService m_idealDataService;

    public SideBySidePdfPostProcessor(
        BundleSchemeHandlerFactory schemeHandlerFactory,
        IViewerDefaultStateProvider viewerDefaultStateProvider,
        IDesktopSettingsProvider desktopSettingsProvider,
        Func<LicensedFeatures> licensedFeatures,
        CompareWindowTempFilesSetBuilder compareWindowTempFilesSetBuilder,
        IIdealDataService idealDataService)
    {
        m_webHost = schemeHandlerFactory;
        m_viewerDefaultStateProvider = viewerDefaultStateProvider;
        m_desktopSettingsProvider = desktopSettingsProvider;
        m_licensedFeatures = licensedFeatures;
        m_compareWindowTempFilesSetBuilder = compareWindowTempFilesSetBuilder;
        m_idealDataService = idealDataService;
    }

    public IPostProcessorResult Run(SideBySidePdfComparisonResult result)
    {
        // The interface overload forwards with CancellationToken.None, so callers going through
        // IPostProcessor pass no cancellation.
        return Run(result, CancellationToken.None);
    }

    public ViewerPostProcessorResult Run(
        SideBySidePdfComparisonResult result,
        CancellationToken cancellationToken)
    {
        var (ctx, response) = result;

        // The input documents themselves, not files from the response, are what get registered as
        // left.pdf and right.pdf.
        var leftDoc = ctx.Left.FilePath;
        var rightDoc = ctx.Right.FilePath;

        // Checked before any temp files are built or addresses registered, so a missing input
        // throws FileNotFoundException with nothing registered.
        AssertFileExists(leftDoc);
        AssertFileExists(rightDoc);

        var tempFilesSet = PrepareSideBySidePdfViewerTempFiles(ctx, response, leftDoc, rightDoc);

        var appSettings = PersistedViewerValuesHelper.ParseJsonString(FrontendConfigurationRegistry.PersistedViewerValues.Value);
        var customStatusTags = CustomStatusTagsHelper.ParseJsonString(FrontendConfigurationRegistry.CustomStatusTags.Value);

        var config = new ComparisonViewerConfig(
            ComparisonViewerConfigMode.SideBySide,
            m_licensedFeatures().AdvancedViewerFeaturesEnabled,
            SensitiveConfigurationRegistry.SendStatistics.Value,
            ctx.Id,
            appSettings,
            ERevisionLinePosition.Left,
            DocumentType.Document,
            false,
            false,
            customStatusTags
        );

        var theme = Configuration.Settings.Theme.Value;
        // Theme only controls the viewer's chrome overrides, and only the exact value Green
        // applies them.
        if (!string.IsNullOrEmpty(theme) && theme == "Green")
        {
            config.ThemeOverrides = GreenViewerThemeHelper.GetViewerThemeOverrides();
        }

        // This call also applies the change filters, so the font size threshold and visible change
        // types are set even when no green markup scheme is chosen.
        ApplySideBySideMarkupScheme(config, m_viewerDefaultStateProvider);

        var comparisonId = tempFilesSet.TempLocationId;
        // Every viewer link below is this base plus a file name; for a temp location id of t1, the
        // original PDF link is the t1 address followed by /left.pdf.
        var linkForBundle = BundleResources.GetAddress(comparisonId);

        // A non-null return means the data service registered its own converted data; only on null
        // does the viewer fall back to the legacy changes.json registered earlier.
        if (m_idealDataService.ConvertAndRegisterForViewer(
                tempFilesSet.Changelist.FilePath.ToString(),
                ComparisonDataFormat.Legacy,
                comparisonId,
                config) == null)
        {
            config.LinkLegacySBSData = linkForBundle + "/changes.json";
        }
        config.LinkOriginalPdf = linkForBundle + "/left.pdf";
        config.LinkModifiedPdf = linkForBundle + "/right.pdf";
        config.LinkScrollmap = linkForBundle + "/scrollmap.json";
        config.DisplayNameOriginal = result.Ctx.LeftInput.DisplayFileName.ToString();
        config.DisplayNameModified = result.Ctx.RightInput.DisplayFileName.ToString();

        var (changeListVisibility, sidePanelTab) = PersistedViewerValuesHelper.ResolveViewerSidePanelConfiguration(appSettings, m_viewerDefaultStateProvider);
        config.DefaultSidePanelVisibility = changeListVisibility;
        config.DefaultOpenedSidePanel = sidePanelTab;

        var viewMode = m_viewerDefaultStateProvider.GetDefaultViewMode();
        // Any default view other than Inline becomes SideBySide.
        config.DefaultView = viewMode == EViewType.Inline ? EViewType.Inline : EViewType.SideBySide;

        config.KeyboardShortcuts = m_viewerDefaultStateProvider.GetDefaultKeyboardShortcuts();
        config.EnableLanguageSwitcher = FeatureConfigurationRegistry.EnableLanguageSelectorInViewer.Value;
        config.DeduplicateHeaderFooterChanges = result.Ctx.Settings.RedlineProfile.DeduplicateHeaderFooterChanges;
        config.RememberViewerFilters = m_desktopSettingsProvider.RememberViewerFilters;

        var (enableSummaryBar, summaryExpandedDefault) = PersistedViewerValuesHelper.ResolveSummaryBarSettings(appSettings, m_desktopSettingsProvider);
        config.EnableComparisonSummaryTopPanel = enableSummaryBar;
        config.DefaultComparisonSummaryTopPanelExpanded = summaryExpandedDefault;

        return new ViewerPostProcessorResult(tempFilesSet, config);
    }

    private static void ApplySideBySideMarkupScheme(
        ComparisonViewerConfig config,
        IViewerDefaultStateProvider viewerDefaultStateProvider)
    {
        // ChangesTheme is separate from the viewer Theme and only selects the side-by-side change
        // colours; any other value leaves MarkupSchemeSideBySide as the config created it.
        var theme = Configuration.Settings.ChangesTheme.Value;
        if (!string.IsNullOrEmpty(theme) && theme == "Green")
        {
            config.MarkupSchemeSideBySide = GreenViewerThemeHelper.GetSimpleColorCustomization();
        }

        ApplySideBySideChangeFilters(config, viewerDefaultStateProvider);
    }

    /// <summary>
    /// Sets the default font size change threshold and which legacy change types are visible, both
    /// taken from the default state provider.
    /// </summary>
    internal static void ApplySideBySideChangeFilters(
        ComparisonViewerConfig config,
        IViewerDefaultStateProvider viewerDefaultStateProvider)
    {
        config.DefaultFontSizeChangeThreshold = viewerDefaultStateProvider.GetFontSizeChangeThreshold();
        config.DefaultLegacyVisibleChanges = viewerDefaultStateProvider.GetDefaultChangesType();
    }

    /// <summary>
    /// Throws FileNotFoundException naming the path when the file is absent and returns silently
    /// otherwise.
    /// </summary>
    private static void AssertFileExists(string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new FileNotFoundException($"Could not find expected file: {filePath}");
        }
    }

    /// <summary>
    /// Builds the temp files set from the context and response, then registers the four files the
    /// viewer loads under its TempLocationId. Run reuses the returned set's id and change list
    /// path.
    /// </summary>
    private CompareWindowTempFilesSet PrepareSideBySidePdfViewerTempFiles(PreprocessedComparisonContext ctx, PdfCompareResponse response, FilePath left, FilePath right)
    {
        var tempFilesSet = m_compareWindowTempFilesSetBuilder.Build(ctx, response);

        var linkLeftPdf = BundleResources.GetAddress($"{tempFilesSet.TempLocationId}/left.pdf");
        m_webHost.RegisterUrl(linkLeftPdf, left);

        var linkRightPdf = BundleResources.GetAddress($"{tempFilesSet.TempLocationId}/right.pdf");
        m_webHost.RegisterUrl(linkRightPdf, right);

        var linkScrollmap = BundleResources.GetAddress($"{tempFilesSet.TempLocationId}/scrollmap.json");
        m_webHost.RegisterUrl(linkScrollmap, tempFilesSet.Scrollmap.FilePath);

        var linkChanges = BundleResources.GetAddress($"{tempFilesSet.TempLocationId}/changes.json");
        m_webHost.RegisterUrl(linkChanges, tempFilesSet.Changelist.FilePath);

        return tempFilesSet;
    }
}
