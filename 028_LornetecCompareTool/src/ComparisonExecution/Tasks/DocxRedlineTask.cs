/*
 * Produces a redline DOCX from a revision DOCX by sending a DocxRedlineRequest to a runner. Run
 * checks cancellation, then builds redline settings from an optional override or the profile's
 * markup scheme. It overlays the paragraph-marker and hidden-text choices from the profile on top
 * of those settings. The runner's tracked task is passed straight to SetResult without being
 * awaited, so the runner's DocxRedlineResponse is the result unchanged.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.Docx.Common.Settings;
using Lornetec.ExceptionHandling;
using log4net;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

public sealed class DocxRedlineTask : ComparisonTaskBase<DocxRedlineResponse>
{
    public delegate DocxRedlineTask Factory(
        PreprocessedComparisonContext context,
        CancellationToken cancellationToken);

    private static readonly ILog Log = LogManager.GetLogger(typeof(DocxRedlineTask));

    private readonly PreprocessedComparisonContext Context;
    private readonly CancellationToken CancellationToken;
    private readonly IRunnersService RunnersService;

    public DocxRedlineTask(
        PreprocessedComparisonContext context,
        CancellationToken cancellationToken,
        IRunnersService runnersService)
    {
        Context = context;
        CancellationToken = cancellationToken;
        RunnersService = runnersService;
    }

    public override ComparisonStep Name => ComparisonStep.DocxRedline;

    public Task<DocxRedlineResponse> Run(
        Utilities.NetStandard.Files.FilePath revisionDocxFilePath,
        RedlineSettings? redlineSettingsOverride = null)
    {
        return SetResult(Core(revisionDocxFilePath, redlineSettingsOverride));

        // Core is not async, so a cancellation at the check below throws synchronously out of Run
        // before SetResult is reached, unlike the async Core in the redline PDF task.
        Task<DocxRedlineResponse> Core(
            Utilities.NetStandard.Files.FilePath revisionDocxFilePath,
            RedlineSettings? redlineSettingsOverride)
        {
            CancellationToken.ThrowIfCancellationRequested();

            DocxRedlineRequest request = CreateDocxRedlineRequest(revisionDocxFilePath, redlineSettingsOverride);

            return RunnersService
                .RunAsync<DocxRedlineResponse>(request, CancellationToken)
                .WithTracking(CreateTrackingContext());
        }
    }

    private DocxRedlineRequest CreateDocxRedlineRequest(
        Utilities.NetStandard.Files.FilePath revisionDocxFilePath,
        RedlineSettings? redlineSettingsOverride)
    {
        // An override replaces the whole markup scheme, but the with-expression below still
        // overwrites ParagraphMarkerOptions and ShowHiddenText from the profile, so an override
        // cannot set those two.
        RedlineSettings redlineSettings = (redlineSettingsOverride ?? Context.RedlineProfile.RedlineMarkupScheme);

        // The with-expression copies the chosen settings and leaves the override or profile
        // instance as it was. Pilcrows are shown whenever StyleChangeConfig contains
        // LayoutChanges, even if StyleChangesEnabled is false; for example, a config of
        // FontChanges only gives NoMarkup.
        return new(Context.Id)
        {
            DocxRevisionFilePath = revisionDocxFilePath,

            // This contains information about whether, and how, presentation structure changes should be represented
            // in the redline document.
            RedlineSettings = redlineSettings with
            {
                ParagraphMarkerOptions = Context.RedlineProfile.StyleChangeConfig.HasFlag(StyleChangeConfig.LayoutChanges)
                    ? ParagraphMarkerRevisionOptions.ShowPilcrow
                    : ParagraphMarkerRevisionOptions.NoMarkup,
                ShowHiddenText = Context.RedlineProfile.CompareHiddenText,
            },
        };
    }

    /// <summary>
    /// Tags this task's telemetry with the DocxRedlineTask event name.
    /// </summary>
    private TrackingContext CreateTrackingContext() => Telemetry.TrackingContextFactory.ForComparisonTask(
        Log, Context, StatisticsEventName.DocxRedlineTask);
}
