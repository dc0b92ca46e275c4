/*
 * Sends an annotate-metadata request for one output file to the runners service. Run passes the
 * task built by CreateTask to the base SetResult. CreateTask checks cancellation, builds the
 * request from the context, then runs it with telemetry tracking. The request carries the
 * comparison id, the current normalized version, both inputs and the given output path.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Telemetry;
using Lornetec.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks;

public sealed class AnnotateMetadataTask : ComparisonTaskBase<AnnotateMetadataResponse>
{
    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(AnnotateMetadataTask));
    
    private readonly PreprocessedComparisonContext _context;
    private readonly CancellationToken _cancellationToken;
    private readonly IRunnersService _runnersService;

    public AnnotateMetadataTask(PreprocessedComparisonContext context, CancellationToken cancellationToken, IRunnersService runnersService)
    {
        _context = context;
        _cancellationToken = cancellationToken;
        _runnersService = runnersService;
    }

    public override ComparisonStep Name => ComparisonStep.AnnotateMetadata;

    public Task<AnnotateMetadataResponse> Run(FilePath outputFilePath) => SetResult(CreateTask(outputFilePath));

    private Task<AnnotateMetadataResponse> CreateTask(FilePath outputFilePath)
    {
        // Checking cancellation here means no request is built or sent once cancellation has
        // already been requested.
        _cancellationToken.ThrowIfCancellationRequested();
        
        var request = CreateRequest(outputFilePath);

        return _runnersService.RunAsync<AnnotateMetadataResponse>(request, _cancellationToken).WithTracking(TrackingContext);
    }
    
    private AnnotateMetadataRequest CreateRequest(FilePath outputFolderPath)
    {
        // Local input file paths are sent only when the context has input files; otherwise both
        // path arguments are null and only the input descriptors go.
        var hasPaths = _context.HasInputFiles();

        return AnnotateMetadataRequest.Create(
            _context.Id,
            VersionProvider.CurrentVersion.ToNormalizedString(),
            _context.LeftInput, hasPaths ? _context.Left.FilePath : null,
            _context.RightInput, hasPaths ? _context.Right.FilePath : null,
            outputFolderPath);
    }

    /// <summary>
    /// The tracking context is rebuilt on each access from the logger, the context and the
    /// annotate-metadata statistics event.
    /// </summary>
    private TrackingContext TrackingContext => TrackingContextFactory.ForComparisonTask(
        _log,
        _context,
        StatisticsEventName.TCAnnotateMetadata);

    /// <summary>
    /// The new modifier hides the Factory member inherited from the base task type.
    /// </summary>
    public new delegate AnnotateMetadataTask Factory(
        PreprocessedComparisonContext context,
        CancellationToken cancellationToken);
}
