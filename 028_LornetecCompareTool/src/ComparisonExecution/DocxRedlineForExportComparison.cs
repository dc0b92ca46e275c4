/*
 * Produces an annotated redline DOCX from the context by running three tasks in order: a revision
 * task, a redline task on the revision output, and a metadata annotation task on the redline file.
 * The tasks are created once in the constructor from DI factories that share the context and
 * cancellation token. PerformCompare runs them strictly in sequence because each step needs the
 * previous step's file path.
 */
using System;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using System.Threading;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonExecution
{
    /// <summary>
    /// Comparison that generates a annotated DOCX from two DOCXs.
    /// </summary>
    public class DocxRedlineForExportComparison 
    : ComparisonBase<RedlineDocxComparisonResult>
    {
        /// <summary>
        /// A factory method for creating this comparison. Used by DI.
        /// </summary>
        public delegate DocxRedlineForExportComparison Factory(PreprocessedComparisonContext context,
            CancellationToken cancellationToken);
        
        private readonly DocxRevisionTask _revisionTask;
        private readonly DocxRedlineTask _redlineTask;
        private readonly CancellationToken _cancellationToken;
        private readonly AnnotateMetadataTask _annotateMetadataTask;
        
        public DocxRedlineForExportComparison(PreprocessedComparisonContext context,
            CancellationToken cancellationToken,
            DocxRevisionTask.Factory revisionTaskFactory,
            DocxRedlineTask.Factory redlineTaskFactory,
            AnnotateMetadataTask.Factory annotationTaskFactory)
            : base(context)
        {
            _cancellationToken = cancellationToken;
            _revisionTask = revisionTaskFactory(context, cancellationToken);
            _redlineTask = redlineTaskFactory(context, cancellationToken);
            _annotateMetadataTask = annotationTaskFactory(context, cancellationToken);
        }

        protected override async Task<RedlineDocxComparisonResult> PerformCompare()
        {
            NotifyStart(_revisionTask);

            DocxCompareResponse revisionResult = await _revisionTask.Run().ConfigureAwait(false);
            var convertedDocument = revisionResult.RevisionDocxFilePath.AssertNotNull();

            // Cancellation is checked explicitly only between the revision and redline steps; the
            // other steps depend on the token passed to each task.
            _cancellationToken.ThrowIfCancellationRequested();

            NotifyStart(_redlineTask);

            // Unlike the changed-pages comparison, this call passes null instead of redline
            // settings.
            var redlineResult = await _redlineTask.Run(convertedDocument, null).ConfigureAwait(false);

            // The annotation task's return value is discarded, and the method returns
            // redlineResult exactly as the redline step produced it.
            await _annotateMetadataTask.Run(redlineResult.RedlineFilePath);

            return new RedlineDocxComparisonResult(Context, revisionResult, redlineResult);
        }
    }
}
