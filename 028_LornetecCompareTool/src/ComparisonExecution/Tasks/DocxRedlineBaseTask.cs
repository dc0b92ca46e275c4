/*
 * Asks the runners service to produce a redline base file from a docx revision file. Run checks
 * the token first, then builds a DocxRedlineBaseRequest whose markup settings come from the
 * comparison's redline profile. It sends the request with tracking attached and hands the pending
 * task to SetResult in ComparisonTaskBase. The returned task mirrors the backend outcome, and a
 * second Run on the same instance yields a faulted task.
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

public sealed class DocxRedlineBaseTask : ComparisonTaskBase<DocxRedlineBaseResponse>
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DocxRedlineBaseTask));

    private readonly PreprocessedComparisonContext context;
    private readonly CancellationToken cancellationToken;
    private readonly IRunnersService runnersService;

    public DocxRedlineBaseTask(
        PreprocessedComparisonContext context, CancellationToken cancellationToken,
        IRunnersService runnersService)
    {
        this.context = context;
        this.cancellationToken = cancellationToken;
        this.runnersService = runnersService;
    }

    public override ComparisonStep Name => ComparisonStep.DocxRedlineBase;

    public Task<DocxRedlineBaseResponse> Run(FilePath revisionFilePath)
    {
        return SetResult(RunInternal(revisionFilePath));
    }

    private Task<DocxRedlineBaseResponse> RunInternal(FilePath revisionFilePath)
    {
        // An already-cancelled token makes Run throw synchronously, before SetResult marks the
        // instance as run.
        cancellationToken.ThrowIfCancellationRequested();
        var request = CreateRequest(revisionFilePath);
        return runnersService.RunAsync<DocxRedlineBaseResponse>(request, cancellationToken)
            .WithTracking(TrackingContext());
    }

    private DocxRedlineBaseRequest CreateRequest(FilePath revisionFilePath)
    {
        // The markup scheme is copied with two overrides. Paragraph markers depend on whether
        // StyleChangeConfig includes the LayoutChanges flag: a config with that flag set, even
        // alongside other flags, gives ShowPilcrow, and one without it gives NoMarkup. Hidden text
        // follows CompareHiddenText. The profile's own scheme is not modified.
        return new DocxRedlineBaseRequest(context.Id)
        {
            DocxRevisionFilePath = revisionFilePath,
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
        return TrackingContextFactory.ForComparisonTask(Log, context, StatisticsEventName.RedlineFromBaseStarted);
    }

    public delegate DocxRedlineBaseTask Factory(
        PreprocessedComparisonContext context, CancellationToken cancellationToken);
}
