/*
 * Produces an Excel redline export in two steps. The redline task runs first, then the annotation
 * task runs on the redline file path from its response. The two tasks are created from factories
 * with the same context and cancellation token. The result carries only the redline response.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;

namespace Lornetec.CompareTool.ComparisonExecution;

public class XlsxRedlineExportComparison : ComparisonBase<XlsxRedlineExportComparisonResult>
{
    private readonly ExcelRedlineTask _compareTask;
    private readonly AnnotateMetadataTask _annotationTask;

    public XlsxRedlineExportComparison(
        PreprocessedComparisonContext context,
        CancellationToken cancellationToken,
        ExcelRedlineTask.Factory compareTaskFactory, 
        AnnotateMetadataTask.Factory annotationTaskFactory)
        : base(context)
    {
        _compareTask = compareTaskFactory.Invoke(context, cancellationToken);
        _annotationTask = annotationTaskFactory.Invoke(context, cancellationToken);
    }

    protected override async Task<XlsxRedlineExportComparisonResult> PerformCompare()
    {
        NotifyStart(_compareTask);

        var response = await _compareTask.Run().ConfigureAwait(false);

        // The path from the response is passed to annotation as is, and annotation finishes before
        // the result is returned.
        await _annotationTask.Run(response.ExcelRedlineFilePath)
            .ConfigureAwait(false);
        
        return new(Context, response);
    }

    public delegate XlsxRedlineExportComparison Factory(
        PreprocessedComparisonContext context, CancellationToken cancellationToken);
}
