/*
 * Runs a three-step DOCX comparison: a revision task produces a revised DOCX, a redline task marks
 * it up, and an annotation task then runs on the redline file. All three tasks are built in the
 * constructor from factories that share the comparison context and cancellation token.
 * PerformCompare chains each step's output path into the next.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Lornetec.CompareRunner.Messages;
using JetBrains.Annotations;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.ComparisonExecution
{
    public class DocxRedlineExportComparison : ComparisonBase<DocxRedlineExportComparisonResult>
    {
        private readonly CancellationToken _cancellationToken;

        private readonly DocxRevisionTask revisionTask;
        private readonly DocxRedlineTask redlineTask;
        private readonly AnnotateMetadataTask annotationTask;

        public DocxRedlineExportComparison([NotNull, ItemNotNull] PreprocessedComparisonContext context, CancellationToken cancellationToken, DocxRevisionTask.Factory revisionTaskFactory, DocxRedlineTask.Factory redlineTaskFactory, AnnotateMetadataTask.Factory annotationTaskFactory) :
            base(context)
        {
            _cancellationToken = cancellationToken;
            revisionTask = revisionTaskFactory.Invoke(context, cancellationToken);
            redlineTask = redlineTaskFactory.Invoke(context, cancellationToken);
            annotationTask = annotationTaskFactory.Invoke(context, cancellationToken);
        }

        protected override async Task<DocxRedlineExportComparisonResult> PerformCompare()
        {
            NotifyStart(revisionTask);
            DocxCompareResponse revisionResponse = await revisionTask.Run().ConfigureAwait(false);

            // The redline step needs a file path, so a missing revision path is stopped here by
            // AssertNotNull before any redline work starts.
            var docxFile = revisionResponse.RevisionDocxFilePath.AssertNotNull();

            // Checked between steps, so a cancellation that arrives after the revision finishes
            // skips the redline and annotation work.
            _cancellationToken.ThrowIfCancellationRequested();
            
            NotifyStart(redlineTask);
            var redlineResponse = await redlineTask.Run(docxFile).ConfigureAwait(false);

            // The annotation response is discarded; only the revision and redline responses go
            // into the result.
            await annotationTask.Run(redlineResponse.RedlineFilePath);
            
            return new DocxRedlineExportComparisonResult(Context, revisionResponse, redlineResponse);
        }

        /// <summary>
        /// Takes only the per-comparison context and token, while the task factories arrive through
        /// the constructor.
        /// </summary>
        public delegate DocxRedlineExportComparison Factory(PreprocessedComparisonContext context, CancellationToken cancellationToken);
    }
}
