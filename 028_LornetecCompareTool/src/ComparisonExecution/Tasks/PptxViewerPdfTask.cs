using System.Threading;
using System.Threading.Tasks;
using log4net;
using Lornetec.CompareTool.Telemetry;
using Lornetec.ExceptionHandling;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

/// <summary>
/// Sends a <see cref="PptxViewerPdfRequest"/> (converts a single .pptx to PDF).
/// </summary>
public sealed class PptxViewerPdfTask : ComparisonTaskBase<PptxViewerPdfResponse>
{
  public delegate PptxViewerPdfTask Factory(
    PreprocessedComparisonContext context,
    CancellationToken cancellationToken);

  private static readonly ILog _log = LogManager.GetLogger(typeof(PptxViewerPdfTask));

  private readonly PreprocessedComparisonContext _context;
  private readonly CancellationToken _cancellationToken;
  private readonly IRunnersService _runnersService;
  /// <summary>
  /// Holds only the latest run; calling Run again replaces it, so earlier in-flight tasks are no
  /// longer reachable through FullOrPreviewViewerPdfTask.
  /// </summary>
  private Task<PptxViewerPdfResponse>? _fullOrPreviewViewerPdfTask;

  public PptxViewerPdfTask(
    PreprocessedComparisonContext context,
    CancellationToken cancellationToken,
    IRunnersService runnersService)
  {
    _context = context;
    _cancellationToken = cancellationToken;
    _runnersService = runnersService;
  }

  public override ComparisonStep Name => ComparisonStep.ViewerPdfGeneration;

  /// <summary>The most recent viewer-PDF task started, or a completed null-result task if none has run.</summary>
  public Task<PptxViewerPdfResponse> FullOrPreviewViewerPdfTask => _fullOrPreviewViewerPdfTask ?? Task.FromResult<PptxViewerPdfResponse>(null);

  /// <summary>Sends the request to the runner and records the result on the task.</summary>
  public Task<PptxViewerPdfResponse> Run(string redlinePath, PptxViewerPdfOptions options)
  {
    return SetResult(RunInternal(redlinePath, options));
  }

  private Task<PptxViewerPdfResponse> RunInternal(string redlinePath, PptxViewerPdfOptions options)
  {
    // A cancellation thrown here happens before the field is assigned, so
    // FullOrPreviewViewerPdfTask keeps pointing at the previous run.
    _cancellationToken.ThrowIfCancellationRequested();
    var request = ToPptxViewerPdfRequest(redlinePath, options);
    _fullOrPreviewViewerPdfTask = _runnersService
      .RunAsync<PptxViewerPdfResponse>(request, _cancellationToken)
      .WithTracking(TrackingContextFactory.ForComparisonTask(_log, _context, StatisticsEventName.PptxViewerPdf));
    return _fullOrPreviewViewerPdfTask;
  }

  private PptxViewerPdfRequest ToPptxViewerPdfRequest(string redlinePath, PptxViewerPdfOptions options)
  {
    return new PptxViewerPdfRequest(_context.Id)
    {
      InputFilePath = (FilePath)redlinePath, GeneratePreview = options.GeneratePreview, ShowComments = options.ShowComments
    };
  }
}

/// <summary>PowerPoint viewer-PDF conversion options.</summary>
public class PptxViewerPdfOptions
{
  /// <summary>Requests a preview PDF as well.</summary>
  public bool GeneratePreview { get; init; }

  /// <summary>Shows comments in the viewer PDF.</summary>
  public bool ShowComments { get; init; }
}
