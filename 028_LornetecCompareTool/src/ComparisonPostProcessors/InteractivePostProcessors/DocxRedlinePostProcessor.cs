/*
 * Builds the inline viewer for a Word redline comparison. Run first writes the comparison data,
 * revision document and optional summary JSON as temp files and registers their bundle URLs with
 * the scheme handler. It then collects those files into a temp-file set keyed by the comparison
 * id. Next it fills a ComparisonViewerConfig from the redline profile, persisted viewer values,
 * desktop settings and configuration registries. Summary statistics are optional: if generating
 * them throws, no summary file or link is registered and the viewer still opens.
 */
using System.Globalization;
using System.Text;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.Activation;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonExecution;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Configuration;
using Lornetec.Culture;
using ElraVan.WebHost;
using ElraVan.WebHost.ComparisonViewer;
using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Processor.SummaryStatistics;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.WebFrame;
using log4net;
using Newtonsoft.Json;

namespace Lornetec.CompareTool.ComparisonPostProcessors.InteractivePostProcessors;

public class DocxRedlinePostProcessor(
    BundleSchemeHandlerFactory schemeHandlerFactory,
    IDesktopSettingsProvider desktopSettingsProvider,
    Func<LicensedFeatures> licensedFeatures,
    ITempFileFactory tempFileFactory,
    IViewerDefaultStateProvider viewerDefaultStateProvider
) : IPostProcessor<DocxRedlineComparisonResult>
{
    /// <summary>
    ///     Logger for the current class.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger(typeof(DocxRedlinePostProcessor));

    public IPostProcessorResult Run(DocxRedlineComparisonResult result)
    {
        var ctx = result.Ctx;
        var response = result.Response;
        var id = result.Ctx.Id;
        // One shared empty array backs every segment list, so comparisonData.json always holds an
        // empty skeleton of Word, Redline and Move segment lists.
        var emptySegments = Array.Empty<string>();

        var comparisonData = new
        {
            Word = new
            {
                Inserted = emptySegments,
                Deleted = emptySegments
            },
            Redline = new
            {
                ModifiedSegments = emptySegments,
                OriginalSegments = emptySegments,
                UnchangedSegments = emptySegments
            },
            Move = new
            {
                ModifiedSegments = emptySegments,
                OriginalSegments = emptySegments
            }
        };

        // Temp files to store comparison data
        var revisionDocx = TempFile.From(response.RevisionDocxFilePath, null);
        var comparisonDataJsonTemp = tempFileFactory.FromBytes(FileName.Parse("comparisonData.json"), Encoding.UTF8.GetBytes(comparisonData.ToJson()));
        // Null when the statistics generator throws, and that null decides whether a summary file
        // and link are produced below.
        var summaryStatistics = GetComparisonSummaryStatistics(ctx, response);
        var revisionUrl = BundleResources.GetAddress(DocxComparisonPostProcessorHelper.GetUrlToPath(DocxComparisonResultResourceType.RevisionDocx, id.Value));
        // Maps the bundle URL to the revision document's path so the viewer can load the document
        // through the bundle scheme.
        schemeHandlerFactory.RegisterUrl(revisionUrl, (string)revisionDocx.FilePath);

        // Stays null unless statistics exist, and the temp-file set accepts that null as "no
        // summary file".
        TempFile? redlineSummaryJson = null!;
        string? summaryLink = null;
        if (summaryStatistics is not null)
        {
            redlineSummaryJson = GenerateRedlineSummaryJson(summaryStatistics);

            summaryLink = BundleResources.GetAddress(DocxComparisonPostProcessorHelper.GetUrlToPath(DocxComparisonResultResourceType.RedlineSummary, id.Value));
            schemeHandlerFactory.RegisterUrl(summaryLink, (string)redlineSummaryJson.FilePath);
        }

        // Ties the generated files to the comparison id. The summary statistics and the summary
        // JSON may both be null here.
        RedlineCompareWindowTempFilesSet temps = new(
            id.Value,
            comparisonDataJsonTemp!,
            revisionDocx!,
            null,
            null,
            null,
            summaryStatistics,
            redlineSummaryJson
        );

        // Parsed once and reused for the side-panel and summary-bar decisions, so restoring
        // earlier viewer state depends on this one registry string.
        var previousViewerValues = PersistedViewerValuesHelper.ParseJsonString(FrontendConfigurationRegistry.PersistedViewerValues.Value);
        var customStatusTags = CustomStatusTagsHelper.ParseJsonString(FrontendConfigurationRegistry.CustomStatusTags.Value);

        // The summary top panel starts disabled and collapsed here, and both values are
        // overwritten later from the persisted values.
        ComparisonViewerConfig config = new(
            ComparisonViewerConfigMode.Inline,
            licensedFeatures.Invoke().AdvancedViewerFeaturesEnabled,
            SensitiveConfigurationRegistry.SendStatistics.Value,
            ctx.Id,
            previousViewerValues,
            ToRevisionLinePosition(ctx.Settings.RedlineProfile.RedlineMarkupScheme.RevisedLine.Mark),
            DocumentType.Document,
            enableComparisonSummaryTopPanel: false,
            defaultComparisonSummaryTopPanelExpanded: false,
            customStatusTags: customStatusTags
        );

        // A summary link is set only when its URL was registered, so the viewer never points at an
        // unregistered address.
        if (summaryLink != null)
        {
            config.LinkSummary = summaryLink;
        }

        var (changeListVisible, activeSidePanel) = PersistedViewerValuesHelper.ResolveViewerSidePanelConfiguration(previousViewerValues, viewerDefaultStateProvider);
        config.DefaultSidePanelVisibility = changeListVisible;
        config.DefaultOpenedSidePanel = activeSidePanel;

        var theme = Configuration.Settings.Theme.Value;
        // Exact, case-sensitive match: only the value "Green" applies the theme overrides, and any
        // other value keeps the default theme.
        if (!string.IsNullOrEmpty(theme) && theme == "Green")
        {
            config.ThemeOverrides = GreenViewerThemeHelper.GetViewerThemeOverrides();
        }

        config.EnableLanguageSwitcher = FeatureConfigurationRegistry.EnableLanguageSelectorInViewer.Value;
        config.DeduplicateHeaderFooterChanges = ctx.Settings.RedlineProfile.DeduplicateHeaderFooterChanges;
        config.RememberViewerFilters = desktopSettingsProvider.RememberViewerFilters;
        var markup = ctx.Settings.RedlineProfile.RedlineMarkupScheme;
        // The argument order is deletion, insertion, move-from, move-to, taken from the profile's
        // markup scheme.
        config.MarkupSchemeInline = new InlineMarkupScheme(
            DocxComparisonPostProcessorHelper.ToViewerTextStyle(markup.TextDeletion),
            DocxComparisonPostProcessorHelper.ToViewerTextStyle(markup.TextInsertion),
            DocxComparisonPostProcessorHelper.ToViewerTextStyle(markup.TextMoveFrom),
            DocxComparisonPostProcessorHelper.ToViewerTextStyle(markup.TextMoveTo)
        );

        config.DisplayNameOriginal = ctx.LeftInput.DisplayFileName.ToString();
        config.DisplayNameModified = ctx.RightInput.DisplayFileName.ToString();

        // Document type and mode restriction
        config.ComparisonKind = EComparisonKind.Redline;

        // The configured default view is clamped to the views a redline comparison allows.
        config.DefaultView = DocxComparisonPostProcessorHelper.ClampRedlineDefaultView(Configuration.Settings.DefaultViewerViewMode.Value.ToBundle());
        // Without input files only the redline document exists. This branch overrides the clamped
        // default with the single-document view and hides the view-mode and adjust-comparison
        // buttons.
        if (!ctx.HasInputFiles())
        {
            config.ShowViewModeButtons = false;
            config.DefaultView = EViewType.SingleDocument;
            config.ShowAdjustComparisonButton = false;
        }

        config.KeyboardShortcuts = viewerDefaultStateProvider.GetDefaultKeyboardShortcuts();

        // Top summary bar config
        var (isTopBarEnabled, topBarExpandedByDefault) = PersistedViewerValuesHelper.ResolveSummaryBarSettings(previousViewerValues, desktopSettingsProvider);

        // Replaces the false placeholders passed to the constructor with the resolved persisted or
        // desktop values.
        config.EnableComparisonSummaryTopPanel = isTopBarEnabled;
        config.DefaultComparisonSummaryTopPanelExpanded = topBarExpandedByDefault;

        config.ProfileName = ctx.RedlineProfile.Name;

        // The side-by-side view, its colors and its change filters are configured only when
        // routing reports such a view for this result.
        if (RedlineViewRouting.HasView(result))
        {
            config.SideBySideViewAvailable = true;
            config.MarkupSchemeSideBySide = RedlineSideBySideColors.ToMarkupScheme(markup);
            SideBySidePdfPostProcessor.ApplySideBySideChangeFilters(config, viewerDefaultStateProvider);
        }

        return new ViewerPostProcessorResult(
            temps,
            config
        );
    }

    /// <summary>
    /// Any mark value without a case here throws ArgumentOutOfRangeException, so a new
    /// WordMarkupRevisedLineMark member needs a mapping before Run can handle it.
    /// </summary>
    private static ERevisionLinePosition ToRevisionLinePosition(WordMarkupRevisedLineMark revisedLineMark)
    {
        return revisedLineMark switch
        {
            WordMarkupRevisedLineMark.Left => ERevisionLinePosition.Left,
            WordMarkupRevisedLineMark.Right => ERevisionLinePosition.Right,
            WordMarkupRevisedLineMark.None => ERevisionLinePosition.None,
            _ => throw new ArgumentOutOfRangeException(nameof(revisedLineMark), revisedLineMark, null!),
        };
    }

    /// <summary>
    /// Writes indented JSON with the version, both file names, a local timestamp and change counts.
    /// The count labels are localized Export strings and the values are formatted in the current
    /// culture. The temp file name embeds both input names without extensions, each passed through
    /// Truncate(5).
    /// </summary>
    private TempFile GenerateRedlineSummaryJson(DocxComparisonSummary comparisonSummaryStatistics)
    {
        var jsonContents = JsonConvert.SerializeObject(new
        {
            comparisonSummaryStatistics.Version,
            OriginalFileName = comparisonSummaryStatistics.OriginalFileName,
            ModifiedFileName = comparisonSummaryStatistics.ModifiedFileName,
            Timestamp = DateTime.Now.ToString("yyyy/MM/dd hh:mm:ss tt", CultureInfo.CurrentCulture),
            Counts = new[]
            {
                new { Type = Export.ComparisonSummary_WordsDeleted_Label, Value = comparisonSummaryStatistics.WordChanges.Deleted.ToString(CultureInfo.CurrentCulture) },
                new { Type = Export.ComparisonSummary_WordsInserted_Label, Value = comparisonSummaryStatistics.WordChanges.Inserted.ToString(CultureInfo.CurrentCulture) },
                new { Type = Export.ComparisonSummary_TablesDeleted_Label, Value = comparisonSummaryStatistics.TableChanges.Deleted.ToString(CultureInfo.CurrentCulture) },
                new { Type = Export.ComparisonSummary_TablesInserted_Label, Value = comparisonSummaryStatistics.TableChanges.Inserted.ToString(CultureInfo.CurrentCulture) },
                new { Type = Export.ComparisonSummary_TablesModified_Label, Value = comparisonSummaryStatistics.TableChanges.Modified.ToString(CultureInfo.CurrentCulture) },
                new { Type = Export.ComparisonSummary_ImagesDeleted_Label, Value = comparisonSummaryStatistics.ImageChanges.Deleted.ToString(CultureInfo.CurrentCulture) },
                new { Type = Export.ComparisonSummary_ImagesInserted_Label, Value = comparisonSummaryStatistics.ImageChanges.Inserted.ToString(CultureInfo.CurrentCulture) }
            }
        }, Formatting.Indented);

        var originalFileName = comparisonSummaryStatistics.OriginalFileName.WithoutExt.Truncate(5);
        var modifiedFileName = comparisonSummaryStatistics.ModifiedFileName.WithoutExt.Truncate(5);
        var tempFileName = FileName.Parse($"vie-sum-{originalFileName}-{modifiedFileName}.json");

        return tempFileFactory.FromContent(tempFileName, jsonContents);
    }

    /// <summary>
    /// Any exception from the generator is caught and returned as null, which Run treats as a
    /// comparison without a summary.
    /// </summary>
    private static DocxComparisonSummary? GetComparisonSummaryStatistics(
        PreprocessedComparisonContext ctx,
        DocxCompareResponse response
    )
    {
        Logger.Info("requesting summary statistics");
        try
        {
            var comparisonSummaryStatistics = ComparisonSummaryStatisticsGenerator
                .Generate(response.RevisionDocxFilePath, ctx.LeftInput.DisplayFileName, ctx.RightInput.DisplayFileName);
            return comparisonSummaryStatistics;
        }
        catch (Exception)
        {
            return null;
        }
    }
}
