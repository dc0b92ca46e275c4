/*
 * Produces a PowerPoint redline for export: the redline task runs first, its output path is
 * asserted non-null, and the metadata task then annotates that file before the redline result is
 * wrapped with the context. Both tasks are created in the constructor and share one cancellation
 * token.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.Utilities.NetStandard.Extensions;
using PPRs = Lornetec.CompareTool.PreprocessingInformations.PreprocessingResults.IPreprocessingResult;

namespace Lornetec.CompareTool.ComparisonExecution
{
    public class PptxRedlineForExportComparison : ComparisonBase<PptxRedlineForExportComparisonResult>
    {
        public delegate PptxRedlineForExportComparison Factory(PreprocessedComparisonContext context, CancellationToken cancellationToken);

        private readonly PowerPointRedlineTask mPowerPointRedlineTask;
        private readonly AnnotateMetadataTask mAnnotateMetadataTask;

        public PptxRedlineForExportComparison(PreprocessedComparisonContext context,
            CancellationToken cancellationToken,
            PowerPointRedlineTask.Factory redlineTaskFactory,
            AnnotateMetadataTask.Factory annotateTaskFactory) : base(context)
        {
            mPowerPointRedlineTask = redlineTaskFactory.Invoke(context, cancellationToken);
            mAnnotateMetadataTask = annotateTaskFactory.Invoke(Context, cancellationToken);
        }

        protected override async Task<PptxRedlineForExportComparisonResult> PerformCompare()
        {
            NotifyStart(mPowerPointRedlineTask);

            var redlineResult = await mPowerPointRedlineTask.Run().ConfigureAwait(false);
            // The path is checked before annotation because that step needs an actual redline file
            // to work on.
            var pptxRedline = redlineResult.PowerPointRedlineFilePath.AssertNotNull();

            await mAnnotateMetadataTask.Run(pptxRedline).ConfigureAwait(false);

            // Only the redline output goes into the result; whatever the annotation task returns
            // is not kept.
            return new PptxRedlineForExportComparisonResult(Context, redlineResult);
        }
    }
}
