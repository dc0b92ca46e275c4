/*
 * Asks the runners service to open the two documents in native Office compare. The context's left
 * file is sent as the original and its right file as the revised, with cancellation and telemetry
 * tracking. Run hands the pending runner task to the base class's SetResult, following the same
 * pattern as the other comparison tasks.
 */
using Lornetec.CompareTool.Telemetry;
using Lornetec.ExceptionHandling;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks
{
    /// <summary>
    /// Task responsible for launching native Office compare.
    /// </summary>
    public sealed class NativeOfficeLaunchTask : ComparisonTaskBase<LaunchOfficeCompareResponse>
    {
        public delegate NativeOfficeLaunchTask Factory(PreprocessedComparisonContext context,
                                                        CancellationToken             cancellationToken);

        private static readonly ILog Log = LogManager.GetLogger(typeof(NativeOfficeLaunchTask));

        /// <summary>
        /// The context supplies the request id and both file paths; the token and runner service
        /// are kept for the single call in DoRun.
        /// </summary>
        private readonly PreprocessedComparisonContext              _context;
        private readonly CancellationToken                          _cancellationToken;
        private readonly IRunnersService                            _runnersService;

        public NativeOfficeLaunchTask(PreprocessedComparisonContext context,
                                       CancellationToken             cancellationToken,
                                       IRunnersService               runnersService)
        {
            _context           = context;
            _cancellationToken = cancellationToken;
            _runnersService    = runnersService;
        }

        public override ComparisonStep Name => ComparisonStep.OfficeCompare;

        public Task<LaunchOfficeCompareResponse> Run() => SetResult(DoRun());

        private Task<LaunchOfficeCompareResponse> DoRun()
        {
            // This check runs synchronously inside Run, so a token that is already cancelled
            // throws straight to the caller and no launch request is built or sent.
            _cancellationToken.ThrowIfCancellationRequested();

            var request = CreateLaunchOfficeCompareRequest();

            return _runnersService.RunAsync<LaunchOfficeCompareResponse>(request, _cancellationToken)
                                  .WithTracking(CreateTrackingContext());
        }

        /// <summary>
        /// Left maps to original and right maps to revised, so swapping the context's sides also
        /// swaps the two documents in the Office compare.
        /// </summary>
        private LaunchOfficeCompareRequest CreateLaunchOfficeCompareRequest() =>
            new(_context.Id)
            {
                OriginalFilePath = _context.Left.FilePath,
                RevisedFilePath  = _context.Right.FilePath
            };

        /// <summary>
        /// Tracked under the native-Office-launched statistics event, kept separate from the
        /// redline and viewer events.
        /// </summary>
        private TrackingContext CreateTrackingContext() =>
            TrackingContextFactory.ForComparisonTask(Log, _context, StatisticsEventName.OfficeComparisonNativeOfficeLaunched);
    }
}
