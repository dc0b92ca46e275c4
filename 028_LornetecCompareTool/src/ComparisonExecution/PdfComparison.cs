/*
 * Runs a PDF comparison as a single task and wraps the task's output with the context in a
 * SbsComparisonResult.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

namespace Lornetec.CompareTool.ComparisonExecution
{
    public class PdfComparison : ComparisonBase<SbsComparisonResult>
    {
        /// <summary>
        /// Delegate signature for creating an instance from a context and token; the constructor's
        /// task factory parameter is not in it, so whatever binds the delegate must supply that
        /// factory.
        /// </summary>
        public delegate PdfComparison Factory(PreprocessedComparisonContext context, CancellationToken cancellationToken);

        private readonly PdfComparisonTask mPdfCompareTask;

        public PdfComparison(PreprocessedComparisonContext context,
            CancellationToken cancellationToken,
            PdfComparisonTask.Factory compareTaskFactory) : base(context)
        {
            mPdfCompareTask = compareTaskFactory.Invoke(context, cancellationToken);
        }

        protected override async Task<SbsComparisonResult> PerformCompare()
        {
            NotifyStart(mPdfCompareTask);
            var result = await mPdfCompareTask.Run().ConfigureAwait(false);

            return new SbsComparisonResult(Context, result);
        }
    }
}
