/*
 * Runs one Excel redline task and pairs its response with the context. The background-job flag is
 * read from the settings at construction. It only adds log lines before and after the run, so
 * background and foreground jobs compare and return the same way.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

namespace Lornetec.CompareTool.ComparisonExecution;

public class XlsxRedlineComparison : ComparisonBase<XlsxRedlineComparisonResult>
{
    private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(XlsxRedlineComparison));
    
    private readonly ExcelRedlineTask _compareTask;
    private readonly bool _isBackgroundJob;

    public XlsxRedlineComparison(
        PreprocessedComparisonContext context,
        CancellationToken cancellationToken,
        ExcelRedlineTask.Factory compareTaskFactory)
        : base(context)
    {
        _isBackgroundJob = context.Settings.IsBackgroundJob;

        _compareTask = compareTaskFactory.Invoke(context, cancellationToken);
    }

    protected override async Task<XlsxRedlineComparisonResult> PerformCompare()
    {
        if (_isBackgroundJob)
        {
            _log.Info($"Running Excel redline comparison in minimal background mode for job {Context.Id}");
        }

        // Progress is announced before awaiting, so listeners see the step start even if the task
        // fails.
        NotifyStart(_compareTask);

        ExcelRedlineResponse response = await _compareTask.Run();

        if (_isBackgroundJob)
        {
            _log.Info($"Minimal XLSX background comparison completed for job {Context.Id} - Excel file ready");
        }

        return new(Context, response);
    }

    public delegate XlsxRedlineComparison Factory(
        PreprocessedComparisonContext context, CancellationToken cancellationToken);
}
