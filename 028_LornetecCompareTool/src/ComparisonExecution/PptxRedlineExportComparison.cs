/*
 * Produces a PowerPoint redline export in two steps. The redline task runs first and yields the
 * redline file path, then the metadata-annotation task runs on that file. Both tasks are built in
 * the constructor from factories and share the context and the cancellation token. The result
 * pairs the context with the redline response.
 */
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.ComparisonExecution;

public class PptxRedlineExportComparison : ComparisonBase<PptxRedlineExportComparisonResult>
{
    private readonly PowerPointRedlineTask _pptRedlineExportTask;
    private readonly AnnotateMetadataTask _annotateMetadataTask;

    public PptxRedlineExportComparison(
        PreprocessedComparisonContext context,
        CancellationToken cancellationToken,
        PowerPointRedlineTask.Factory redlineTaskFactory,
        AnnotateMetadataTask.Factory annotateTaskFactory) : base(context)
    {
        _pptRedlineExportTask = redlineTaskFactory.Invoke(context, cancellationToken);
        _annotateMetadataTask = annotateTaskFactory.Invoke(Context, cancellationToken);
    }

    protected override async Task<PptxRedlineExportComparisonResult> PerformCompare()
    {
        NotifyStart(_pptRedlineExportTask);
        var redlineResponse = await _pptRedlineExportTask.Run().ConfigureAwait(false);
        // Annotation works on the redline file, so the path is asserted non-null before it is
        // handed on.
        var redlineFilePath = redlineResponse.PowerPointRedlineFilePath.AssertNotNull();

        await _annotateMetadataTask.Run(redlineFilePath)
            .ConfigureAwait(false);

        // The annotation response is awaited only for completion; the result carries only the
        // redline response.
        return new(Context, redlineResponse);
    }

    public delegate PptxRedlineExportComparison Factory(
        PreprocessedComparisonContext context, CancellationToken cancellationToken);
}
