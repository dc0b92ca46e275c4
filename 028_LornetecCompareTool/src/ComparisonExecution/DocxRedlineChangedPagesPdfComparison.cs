/*
 * Turns a preprocessed comparison context into a PDF of the redline that keeps only changed pages.
 * It runs five tasks in a fixed chain, each using the file paths of the one before: a revision
 * DOCX, then redline and redline-base DOCXs, a change list built from the base, a PDF rendered
 * from the redline plus that list, and a page filter driven by the list's page indices. Each task
 * is built once in the constructor from its DI factory with the same context and cancellation
 * token. NotifyStart reports progress before four of the tasks; the change list step has no
 * notification of its own.
 */
using System;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using System.Threading;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonExecution
{
    /// <summary>
    /// Comparison that generates a PDF from a redline DOCX, followed by a list of page numbers with changes.
    /// </summary>
    public sealed class DocxRedlineChangedPagesPdfComparison 
    : ComparisonBase<RedlinePdfChangedPagesResult>
    {
        /// <summary>
        /// A factory method for creating this comparison. Used by DI.
        /// </summary>
        public delegate DocxRedlineChangedPagesPdfComparison Factory(PreprocessedComparisonContext context, CancellationToken cancellationToken);
        
        private readonly DocxRevisionTask _revisionTask;
        private readonly DocxRedlineTask _redlineTask;
        private readonly DocxRedlinePdfTask _redlinePdfTask;
        private readonly DocxChangeListTask _changeListTask;       
        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// The page filter is the last task run; it works on the PDF produced by _redlinePdfTask.
        /// </summary>
        private readonly DocxRedlinePdfFilterPagesTask _changedPagesTask;

        public DocxRedlineChangedPagesPdfComparison(
            PreprocessedComparisonContext context,
            CancellationToken cancellationToken,
            DocxRevisionTask.Factory revisionTaskFactory,
            DocxRedlineTask.Factory redlineTaskFactory,
            DocxRedlinePdfTask.Factory redlinePdfTaskFactory,
            DocxChangeListTask.Factory changeListTaskFactory,
            DocxRedlinePdfFilterPagesTask.Factory changedPagesTaskFactory)
            : base(context)
        {
            _cancellationToken = cancellationToken;
            _revisionTask = revisionTaskFactory(context, cancellationToken);
            _redlineTask = redlineTaskFactory(context, cancellationToken);
            _redlinePdfTask = redlinePdfTaskFactory(context, cancellationToken);
            _changeListTask = changeListTaskFactory(context, cancellationToken);
            _changedPagesTask = changedPagesTaskFactory(context, cancellationToken);
        }

        protected override async Task<RedlinePdfChangedPagesResult> PerformCompare()
        {
            NotifyStart(_revisionTask);

            DocxCompareResponse revisionResult = await _revisionTask.Run().ConfigureAwait(false);
            // AssertNotNull guards each path handed to a later task, so a missing output stops the
            // chain at that point.
            var convertedDocument = revisionResult.RevisionDocxFilePath.AssertNotNull();

            // This is the method's only explicit cancellation check; later steps depend on the
            // token each task received at construction.
            _cancellationToken.ThrowIfCancellationRequested();

            var redlineSettings = RedlineSettingsExtensions.WithoutRevisionLines(Context.RedlineProfile.RedlineMarkupScheme);

            NotifyStart(_redlineTask);

            var redlineResult = await _redlineTask.Run(convertedDocument, redlineSettings).ConfigureAwait(false);

            var redlineBaseFilePath = redlineResult.RedlineBaseFilePath.AssertNotNull();
            var redlineFilePath = redlineResult.RedlineFilePath.AssertNotNull();

            // The change list comes from the base file, not the redline file. Its path feeds the
            // PDF step, and its ChangedPageIndices feed the page filter.
            var changeListResult = await _changeListTask.Run(redlineBaseFilePath).ConfigureAwait(false);
            var changeListPath = changeListResult.ChangeListPath;

            NotifyStart(_redlinePdfTask);
            var redlinePdfResult = await _redlinePdfTask.Run(redlineFilePath, changeListPath).ConfigureAwait(false);

            NotifyStart(_changedPagesTask);
            var changedPagesResult = await _changedPagesTask.Run(redlinePdfResult.RedlinePdfFilePath.AssertNotNull(), changeListResult.ChangedPageIndices);

            // The result carries the revision response and the filtered pages; the redline and
            // change list results are not passed on.
            return new RedlinePdfChangedPagesResult(Context, revisionResult, changedPagesResult);
        }
    }
}
