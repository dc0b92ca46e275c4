/*
 * Asks the runners service to produce the final docx redline from a previously created redline
 * base file. Run checks the token, then builds a DocxRedlineFromBaseRequest. That request applies
 * the same paragraph-marker and hidden-text overrides to the profile's markup scheme as
 * DocxRedlineBaseTask. Run sends the request with tracking attached and gives the pending task to
 * SetResult in ComparisonTaskBase, so the instance can be run only once.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Telemetry;
using Lornetec.Docx.Common.Settings;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

public sealed class DocxRedlineFromBaseTask : ComparisonTaskBase<DocxRedlineResponse>
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DocxRedlineFromBaseTask));

    private readonly PreprocessedComparisonContext context;
    private readonly CancellationToken cancellationToken;
    private readonly IRunnersService runnersService;

    public DocxRedlineFromBaseTask(
        PreprocessedComparisonContext context, CancellationToken cancellationToken,
        IRunnersService runnersService)
    {
        this.context = context;
        this.cancellationToken = cancellationToken;
        this.runnersService = runnersService;
    }

    public override ComparisonStep Name => ComparisonStep.DocxRedline;

    public Task<DocxRedlineResponse> Run(FilePath redlineBaseFilePath)
    {
        return SetResult(RunInternal(redlineBaseFilePath));
    }

    private Task<DocxRedlineResponse> RunInternal(FilePath redlineBaseFilePath)
    {
        // A cancelled token throws here, synchronously from Run, before the instance is recorded
        // as run.
        cancellationToken.ThrowIfCancellationRequested();
        var request = CreateRequest(redlineBaseFilePath);
        return runnersService.RunAsync<DocxRedlineResponse>(request, cancellationToken)
            .WithTracking(TrackingContext());
    }

    private DocxRedlineFromBaseRequest CreateRequest(FilePath redlineBaseFilePath)
    {
        // Copies the markup scheme with two overrides. ShowPilcrow is used when StyleChangeConfig
        // contains LayoutChanges and NoMarkup otherwise, and ShowHiddenText mirrors
        // CompareHiddenText. These overrides must match those in DocxRedlineBaseTask for the base
        // and the final redline to use the same settings.
        return new DocxRedlineFromBaseRequest(context.Id)
        {
            DocxRedlineBase = redlineBaseFilePath,
            RedlineSettings = context.RedlineProfile.RedlineMarkupScheme with
            {
                ParagraphMarkerOptions = context.RedlineProfile.StyleChangeConfig.HasFlag(
                    StyleChangeConfig.LayoutChanges)
                    ? ParagraphMarkerRevisionOptions.ShowPilcrow
                    : ParagraphMarkerRevisionOptions.NoMarkup,
                ShowHiddenText = context.RedlineProfile.CompareHiddenText
            }
        };
    }

    private TrackingContext TrackingContext()
    {
        return TrackingContextFactory.ForComparisonTask(Log, context, StatisticsEventName.RedlineFromBaseAsyncStarted);
    }

    public delegate DocxRedlineFromBaseTask Factory(
        PreprocessedComparisonContext context, CancellationToken cancellationToken);
}
