/*
 * Runs one PDF comparison task and pairs its response with the context. The background-job flag is
 * read from the settings once, at construction. It only adds log lines before and after the run
 * and never changes what is compared or returned.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

namespace Lornetec.CompareTool.ComparisonExecution;

public class SideBySidePdfComparison : ComparisonBase<SideBySidePdfComparisonResult>
{
    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(SideBySidePdfComparison));
    
    private readonly PdfComparisonTask _compareTask;
    private readonly bool _isBackgroundJob;

    public SideBySidePdfComparison(
        PreprocessedComparisonContext context,
        CancellationToken cancellationToken,
        PdfComparisonTask.Factory compareTaskFactory)
        : base(context)
    {
        // The flag is copied here, so settings changes after construction do not affect the
        // logging.
        _isBackgroundJob = context.Settings.IsBackgroundJob;

        _compareTask = compareTaskFactory.Invoke(context, cancellationToken);
    }

    protected override async Task<SideBySidePdfComparisonResult> PerformCompare()
    {
        if (_isBackgroundJob)
        {
            _log.Info($"Running side-by-side PDF comparison in background mode for job {Context.Id} - no additional artifacts to defer");
        }

        // Progress is announced before awaiting, so listeners see the step start even if the task
        // fails.
        NotifyStart(_compareTask);

        PdfCompareResponse response = await _compareTask.Run().ConfigureAwait(false);

        if (_isBackgroundJob)
        {
            _log.Info($"Side-by-side PDF comparison completed for background job {Context.Id} - result ready for on-demand exports");
        }

        return new(Context, response);
    }

    public delegate SideBySidePdfComparison Factory(
        PreprocessedComparisonContext context, CancellationToken cancellationToken);
}
