/*
 * Asks the runners service to build a sentence-level change list from a redline base file. Run
 * builds a DocxRedlineChangeListRequest from the comparison context and passes the pending backend
 * task to SetResult in ComparisonTaskBase. That task completes, faults or cancels along with the
 * request. An instance can be run only once.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Telemetry;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

public class DocxChangeListTask : ComparisonTaskBase<DocxRedlineChangeListResponse>
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DocxChangeListTask));

    private readonly PreprocessedComparisonContext context;
    private readonly CancellationToken cancellationToken;
    private readonly IRunnersService runnersServicesService;

    public DocxChangeListTask(
        PreprocessedComparisonContext context, CancellationToken cancellationToken,
        IRunnersService runnersServicesService)
    {
        this.context = context;
        this.cancellationToken = cancellationToken;
        this.runnersServicesService = runnersServicesService;
    }

    public override ComparisonStep Name => ComparisonStep.DocxChangeList;

    public Task<DocxRedlineChangeListResponse> Run(FilePath redlineBaseFilePath)
    {
        return SetResult(RunInternal(redlineBaseFilePath));
    }

    private Task<DocxRedlineChangeListResponse> RunInternal(FilePath redlineBaseFilePath)
    {
        // This check runs before SetResult. If the token is already cancelled, Run throws
        // OperationCanceledException synchronously instead of returning a cancelled task. In that
        // case the task is not marked as run.
        cancellationToken.ThrowIfCancellationRequested();
        var request = CreateRequest(redlineBaseFilePath);
        return runnersServicesService.RunAsync<DocxRedlineChangeListResponse>(request, cancellationToken)
            .WithTracking(TrackingContext());
    }

    private DocxRedlineChangeListRequest CreateRequest(FilePath redlineBaseFilePath)
    {
        // A null RedlineAuthor becomes "Unknown Author". The `with` expression copies the
        // profile's markup scheme, so setting ShowHiddenText here leaves the shared profile
        // unchanged. Clause data is always requested.
        return new DocxRedlineChangeListRequest(context.Id)
        {
            RedlineBaseFilePath = redlineBaseFilePath, Author = context.RedlineAuthor ?? "Unknown Author",
            RedlineSettings = context.RedlineProfile.RedlineMarkupScheme with {ShowHiddenText = context.RedlineProfile.CompareHiddenText},
            IgnoreRunnersInChangedPagesOutput = context.RedlineProfile.IgnoreRunnersInChangedPagesOnly,
            GenerateClausesData = true
        };
    }

    private TrackingContext TrackingContext()
    {
        return TrackingContextFactory.ForComparisonTask(Log, context, StatisticsEventName.SentenceLevelChangeListStarted);
    }

    /// <summary>
    /// Takes only the per-comparison context and token. The runners service the constructor also
    /// needs must be supplied by whatever produces this delegate.
    /// </summary>
    public delegate DocxChangeListTask Factory(
        PreprocessedComparisonContext context, CancellationToken cancellationToken);
}
