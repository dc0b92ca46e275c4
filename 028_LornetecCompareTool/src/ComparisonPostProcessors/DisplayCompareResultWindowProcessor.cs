/*
 * Turns a side-by-side PDF comparison result into the configuration for the comparison viewer
 * window. Run first checks that both source PDFs exist. It then has
 * CompareWindowTempFilesSetBuilder write the scroll-map and change-list temp files, and registers
 * those two plus both PDFs with the scheme handler factory under URLs built from the set's
 * TempLocationId. Next it fills a ComparisonViewerConfig from persisted viewer values, custom
 * status tags, global settings, theme choices and the default-state providers, pointing its links
 * at the same URLs. It returns the config together with the file set.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using CefSharp;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.CompareTool.Configuration;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.FrontendBundle;
using Lornetec.FrontendBundle.ComparisonViewer;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Office;
using log4net;

namespace Lornetec.CompareTool.ComparisonPostProcessors
{
  public class DisplayCompareResultWindowProcessor
    : IPostProcessor<SbsComparisonResult>
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

    private readonly ComparisonSchemeHandlerFactory _schemeHandlerFactory;
    private readonly IViewerDefaultStateProvider _viewerDefaultStateProvider;
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    private readonly CompareWindowTempFilesSetBuilder _compareWindowTempFilesSetBuilder;

    public DisplayCompareResultWindowProcessor(
      ComparisonSchemeHandlerFactory schemeHandlerFactory,
      IViewerDefaultStateProvider viewerDefaultStateProvider,
      IDesktopSettingsProvider desktopSettingsProvider,
      CompareWindowTempFilesSetBuilder compareWindowTempFilesSetBuilder)
    {
      _schemeHandlerFactory = schemeHandlerFactory;
      _viewerDefaultStateProvider = viewerDefaultStateProvider;
      _desktopSettingsProvider = desktopSettingsProvider;
      _compareWindowTempFilesSetBuilder = compareWindowTempFilesSetBuilder;
    }

    // INFO: Stop is not supported here because this operation is short enough
    public ICompareResultConfiguration Run(SbsComparisonResult result)
    {
      // Delegates with CancellationToken.None, so callers of the interface method cannot cancel.
      return Run(result, CancellationToken.None);
    }

    public CompareResultConfiguration Run(SbsComparisonResult result, CancellationToken cancellationToken)
    {
      PreprocessedComparisonContext ctx = result.Ctx;
      PdfCompareResponse response = result.Response;

      FilePath leftDocPath = ctx.Left.FilePath;
      FilePath rightDocPath = ctx.Right.FilePath;

      // Checking before registration means no temp files are written and no URLs are registered
      // when a source PDF is missing.
      ThrowIfDocumentFileNotFound(leftDocPath);
      ThrowIfDocumentFileNotFound(rightDocPath);

      var filesSet = RegisterTempFilesToViewer(ctx, response, leftDocPath, rightDocPath);

      // Either parse can yield null, and the resolvers below receive that null.
      IPersistedViewerValues? persistedViewerValues =
        PersistedViewerValuesHelper.ParseJsonString(FrontendConfigurationRegistry.PersistedViewerValues.Value);

      List<IStatusTag>? customStatusTags =
        CustomStatusTagsHelper.ParseJsonString(FrontendConfigurationRegistry.CustomStatusTags.Value);

      var config = new ComparisonViewerConfig(
        ComparisonViewerConfigMode.Desktop,
        _desktopSettingsProvider.AdvancedViewerFeaturesEnabled,
        Settings.SendStatistics.Value,
        ctx.Id,
        persistedViewerValues,
        ctx.Settings.BulkCompare,
        ERevisionLinePosition.Right,
        DocumentType.Unknown,
        supportsPrint: false,
        policySupportsPrintAsOpenXml: false,
        customStatusTags: customStatusTags);

      var viewerTheme = Settings.Theme.Value;
      // Only the exact, case-sensitive value "Green" switches the viewer theme. Any other value
      // keeps the default theme.
      if (!string.IsNullOrEmpty(viewerTheme) && viewerTheme == "Green")
      {
        config.ThemeOverrides = GreenViewerThemeHelper.GetViewerThemeOverrides();
      }

      var themeMarkup = Settings.ChangesTheme.Value;
      // Same exact-match rule, applied separately to the side-by-side markup colours.
      if (!string.IsNullOrEmpty(themeMarkup) && themeMarkup == "Green")
      {
        config.MarkupSchemeSideBySide = GreenViewerThemeHelper.GetSimpleColorCustomization();
      }

      // These link suffixes mirror the names registered in RegisterTempFilesToViewer. Change both
      // together, or the viewer requests URLs that have no registered file.
      string host = BundleResources.GetAddress(filesSet.TempLocationId);
      config.LinkLegacySBSData = host + "/changes.json";
      config.LinkOriginalPdf = host + "/left.pdf";
      config.LinkModifiedPdf = host + "/right.pdf";
      config.LinkScrollmap = host + "/scrollmap.json";
      config.DisplayNameOriginal = ctx.LeftInput.DisplayFileName.ToString();
      config.DisplayNameModified = ctx.RightInput.DisplayFileName.ToString();

      // The side-panel visibility and the panel opened first come from persisted values, with the
      // default-state provider as the other source.
      var (changeListVis, openSidePanel) = PersistedViewerValuesHelper.ResolveViewerSidePanelConfiguration(persistedViewerValues, _viewerDefaultStateProvider);
      config.DefaultSidePanelVisibility = changeListVis;
      config.DefaultOpenedSidePanel = openSidePanel;

      config.DefaultFontSizeChangeThreshold = _viewerDefaultStateProvider.GetFontSizeChangeThreshold();
      config.DefaultLegacyVisibleChanges = _viewerDefaultStateProvider.GetDefaultChangesType();
      config.DefaultView = _viewerDefaultStateProvider.GetDefaultViewMode();
      config.KeyboardShortcuts = _viewerDefaultStateProvider.GetDefaultKeyboardShortcuts();
      config.EnableLanguageSwitcher = FeatureConfigurationRegistry.EnableLanguageSelectorInViewer.Value;

      // Whether the summary bar is shown and starts expanded is resolved the same way, using the
      // desktop settings provider.
      var (enableComparisonSummaryTopPanel, defaultComparisonSummaryTopPanelExpanded) = PersistedViewerValuesHelper.ResolveSummaryBarSettings(persistedViewerValues, _desktopSettingsProvider);
      config.EnableComparisonSummaryTopPanel = enableComparisonSummaryTopPanel;
      config.DefaultComparisonSummaryTopPanelExpanded = defaultComparisonSummaryTopPanelExpanded;
    
      return new CompareResultConfiguration(filesSet, config);
    }

    /// <summary>
    /// Throws FileNotFoundException naming the missing path, which stops Run before any viewer
    /// setup.
    /// </summary>
    private static void ThrowIfDocumentFileNotFound(string filePath)
    {
      if (!File.Exists(filePath))
      {
        throw new FileNotFoundException("Could not find expected file: " + filePath);
      }
    }

    private CompareWindowTempFilesSet RegisterTempFilesToViewer(
      PreprocessedComparisonContext ctx,
      PdfCompareResponse response,
      FilePath pathToLeftDoc,
      FilePath pathToRightDoc)
    {
      // The builder writes the scroll map and change list first, and its TempLocationId becomes
      // the prefix of every registered URL.
      var filesSet = _compareWindowTempFilesSetBuilder.Build(ctx, response);

      var leftUrl = BundleResources.GetAddress(filesSet.TempLocationId + "/left.pdf");
      // The PDFs are served from their existing locations. Only the scroll map and change list
      // live in session temp files.
      _schemeHandlerFactory.RegisterUrl(leftUrl, pathToLeftDoc);

      var rightUrl = BundleResources.GetAddress(filesSet.TempLocationId + "/right.pdf");
      _schemeHandlerFactory.RegisterUrl(rightUrl, pathToRightDoc);

      var scrollmapUrl = BundleResources.GetAddress(filesSet.TempLocationId + "/scrollmap.json");
      _schemeHandlerFactory.RegisterUrl(scrollmapUrl, filesSet.Scrollmap.FilePath);

      var changelistUrl = BundleResources.GetAddress(filesSet.TempLocationId + "/changes.json");
      _schemeHandlerFactory.RegisterUrl(changelistUrl, filesSet.Changelist.FilePath);

      return filesSet;
    }
  }
}
