/*
 * Builds an Excel redline request from the comparison context and sends it to the runners service,
 * with cancellation and telemetry tracking. The left and right file paths come from the context,
 * and the Excel settings come from the context's redline profile. Run passes the pending runner
 * task to the base class's SetResult and returns what SetResult returns.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using Lornetec.CompareTool.Telemetry;
using Lornetec.Docx.Common.Settings;
using Lornetec.ExceptionHandling;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution.Tasks
{
    /// <summary>
    /// Task responsible for generating an Excel redline file.
    /// </summary>
    public sealed class ExcelRedlineTask : ComparisonTaskBase<ExcelRedlineResponse>
    {
        public delegate ExcelRedlineTask Factory(PreprocessedComparisonContext context,
                                                 CancellationToken             cancellationToken);

        /// <summary>
        /// One logger is shared by all instances and handed to the tracking context for every run.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(ExcelRedlineTask));

        private readonly PreprocessedComparisonContext _context;
        private readonly CancellationToken             _cancellationToken;
        private readonly IRunnersService               _runnersService;

        public ExcelRedlineTask(PreprocessedComparisonContext context,
                                CancellationToken             cancellationToken,
                                IRunnersService               runnersService)
        {
            _context           = context;
            _cancellationToken = cancellationToken;
            _runnersService    = runnersService;
        }

        public override ComparisonStep Name => ComparisonStep.ExcelRedline;

        /// <summary>
        /// DoRun is not async, so a token that is already cancelled makes Run itself throw
        /// OperationCanceledException before SetResult is ever called, instead of returning a
        /// faulted task.
        /// </summary>
        public Task<ExcelRedlineResponse> Run() => SetResult(DoRun());

        private Task<ExcelRedlineResponse> DoRun()
        {
            _cancellationToken.ThrowIfCancellationRequested();

            var request = CreateExcelRedlineRequest();

            // The same token is also passed to the runner, so a cancellation after the request is
            // sent still reaches the runner call.
            return _runnersService.RunAsync<ExcelRedlineResponse>(request, _cancellationToken)
                                  .WithTracking(CreateTrackingContext());
        }

        /// <summary>
        /// A change list is requested only when the output type is ComparisonOutput.Redline; for
        /// any other output type GenerateChangeList is false.
        /// </summary>
        private ExcelRedlineRequest CreateExcelRedlineRequest() =>
            new(_context.Id)
            {
                LeftExcelFilePath   = _context.Left.FilePath,
                RightExcelFilePath  = _context.Right.FilePath,
                RedlineSettings     = CreateRedlineSettings(),
                GenerateChangeList  = _context.Settings.OutputType == ComparisonOutput.Redline
            };

        /// <summary>
        /// Uses the Excel settings from the context's redline profile exactly as they are, with no
        /// defaults or adjustments applied here.
        /// </summary>
        private ExcelRedlineSettings CreateRedlineSettings() => _context.Settings.RedlineProfile.ExcelRedlineSettings;

        private TrackingContext CreateTrackingContext() =>
            TrackingContextFactory.ForComparisonTask(Log, _context, StatisticsEventName.OfficeComparisonExcelRedline);
    }
}
