/*
 * Builds a PowerPoint redline for the viewer: the redline task writes a redlined presentation, the
 * viewer PDF task then renders that file, and the result carries both the redline output and the
 * rendered previews. The token is stored as a field as well as passed to both tasks, so the class
 * can check it between the two steps. NotifyStart is called for each task just before it runs.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using Lornetec.CompareTool.PreprocessingInformations.PreprocessingResults;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.ComparisonExecution
{
    public sealed class PptxRedlineForViewerComparison : ComparisonBase<PptxRedlineForViewerComparisonResult>
    {
        public delegate PptxRedlineForViewerComparison Factory(PreprocessedComparisonContext context, CancellationToken cancellationToken);

        private readonly CancellationToken mCancellationToken;
        private readonly PowerPointRedlineTask mPowerPointRedlineTask;
        private readonly PptxViewerPdfTask mPptxViewerPdfTask;

        public PptxRedlineForViewerComparison(PreprocessedComparisonContext context,
            CancellationToken cancellationToken,
            PowerPointRedlineTask.Factory redlineTaskFactory,
            PptxViewerPdfTask.Factory viewerPdfTaskFactory) : base(context)
        {
            mCancellationToken = cancellationToken;
            mPowerPointRedlineTask = redlineTaskFactory.Invoke(context, cancellationToken);
            mPptxViewerPdfTask = viewerPdfTaskFactory.Invoke(context, cancellationToken);
        }

        protected override async Task<PptxRedlineForViewerComparisonResult> PerformCompare()
        {
            NotifyStart(mPowerPointRedlineTask);

            var redlineResult = await mPowerPointRedlineTask.Run().ConfigureAwait(false);
            var pptxRedline = redlineResult.PowerPointRedlineFilePath.AssertNotNull();

            // Checked between the steps, so a cancel requested while the redline ran stops the
            // viewer PDF task from starting.
            mCancellationToken.ThrowIfCancellationRequested();

            NotifyStart(mPptxViewerPdfTask);

            // Redlines for Viewer should not show comments.
            var options = new PptxViewerPdfOptions
            {
                GeneratePreview = false,
                ShowComments = false
            };

            // Rendering works from the redlined file path, not the original inputs, and uses the
            // options above with preview generation and comments turned off.
            var previews = await mPptxViewerPdfTask.Run(pptxRedline, options).ConfigureAwait(false);

            return new PptxRedlineForViewerComparisonResult(Context, redlineResult, previews);
        }
    }
}
