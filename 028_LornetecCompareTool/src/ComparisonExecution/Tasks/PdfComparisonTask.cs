/*
 * Builds a PDF comparison request for the context's left and right files, sends it to a runner and
 * returns the runner's response as a task. Run passes the task from RunInternal to SetResult.
 * RunInternal checks cancellation, builds the request with ToRequest and starts the tracked runner
 * call. The constructor stores everything the task needs, and nothing else changes between calls.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Telemetry;
using Lornetec.ExceptionHandling;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

public class PdfComparisonTask : ComparisonTaskBase<PdfCompareResponse>
{
  private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(PdfComparisonTask));

  /// <summary>
  /// Callers create tasks through this delegate with only a context and a token; the runner service
  /// and the flags provider are constructor parameters outside its signature.
  /// </summary>
  public delegate PdfComparisonTask Factory(PreprocessedComparisonContext context, CancellationToken cancellationToken);

  private readonly PreprocessedComparisonContext _context;
  private readonly CancellationToken _cancellationToken;
  private readonly IRunnersService _runnersService;
  private readonly ICompareRunnerStartFlagsProvider _compareRunnerStartFlagsProvider;

  public PdfComparisonTask(
    PreprocessedComparisonContext context,
    CancellationToken cancellationToken,
    IRunnersService runnersService,
    ICompareRunnerStartFlagsProvider compareRunnerStartFlagsProvider)
  {
    _context = context;
    _cancellationToken = cancellationToken;
    _runnersService = runnersService;
    _compareRunnerStartFlagsProvider = compareRunnerStartFlagsProvider;
  }

  public override ComparisonStep Name => ComparisonStep.PdfCompare;

  public Task<PdfCompareResponse> Run()
  {
    return SetResult(RunInternal());
  }

  private Task<PdfCompareResponse> RunInternal()
  {
    // RunInternal is not async, so a cancelled token throws straight out of Run and SetResult is
    // never called.
    _cancellationToken.ThrowIfCancellationRequested();

    var request = ToRequest(_context);

    return _runnersService
      .RunAsync<PdfCompareResponse>(request, _cancellationToken)
      .WithTracking(TrackingContextFactory.ForComparisonTask(_log, _context, StatisticsEventName.PdfCompare));
  }

  private PdfCompareRequest ToRequest(PreprocessedComparisonContext context)
  {
    // Both PDF settings come from the start flags provider rather than from context.Settings.
    return new PdfCompareRequest(context.Id)
      {
        LeftPdfPath = context.Left.FilePath,
        RightPdfPath = context.Right.FilePath,
        PdfCompareSettings = new PdfCompareSettings
        {
          HeaderFooterEnabled = _compareRunnerStartFlagsProvider.HeaderFooterEnabled,
          DetectMovesEnabled = _compareRunnerStartFlagsProvider.SbsDetectMovesEnabled
        }
      };
  }
}
