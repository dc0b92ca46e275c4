/*
 * Runs a strictly sequential chain of tasks that turns the comparison context into a departures
 * table. It builds a revision document, then a redline base from that document, then a change list
 * with clause data from the base, then the departures table from those two files, and finally a
 * metadata annotation pass over the table. Each task is created once per comparison from its
 * factory with the shared context and cancellation token, and each step awaits the output path of
 * the step before it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CompareTool.ComparisonExecution
{
    public class DocxDeparturesTableComparison : ComparisonBase<DocxDeparturesTableComparisonResult>
    {
        private readonly CancellationToken _cancellationToken;
        private readonly DocxRevisionTask _revisionTask;
        private readonly DocxRedlineBaseTask _redlineTask;
        private readonly DocxChangeListTask _changeListTask;
        private readonly DocxRedlineDeparturesTableTask _departuresTableTask;
        private readonly AnnotateMetadataTask _annotationTask;

        public DocxDeparturesTableComparison(
            PreprocessedComparisonContext context,
            CancellationToken cancellationToken,
            DocxRevisionTask.Factory revisionTaskFactory,
            DocxRedlineBaseTask.Factory redlineTaskFactory,
            DocxChangeListTask.Factory changeListTaskFactory,
            DocxRedlineDeparturesTableTask.Factory departuresTableTaskFactory,
            AnnotateMetadataTask.Factory annotationTaskFactory
        ) : base(context)
        {
            _cancellationToken = cancellationToken;
            _revisionTask = revisionTaskFactory(context, cancellationToken);
            _redlineTask = redlineTaskFactory(context, cancellationToken);
            _changeListTask = changeListTaskFactory(context, cancellationToken);
            _departuresTableTask = departuresTableTaskFactory(context, cancellationToken);
            _annotationTask = annotationTaskFactory(context, cancellationToken);
        }

        /// <summary>
        /// Delegate that takes only the context and the token; the task factories the constructor
        /// also needs are supplied by whatever binds this delegate.
        /// </summary>
        public delegate DocxDeparturesTableComparison Factory(
            PreprocessedComparisonContext context,
            CancellationToken cancellationToken
        );

        protected override async Task<DocxDeparturesTableComparisonResult> PerformCompare()
        {
            NotifyStart(_revisionTask);
            var result = await _revisionTask.Run().ConfigureAwait(false);
            var revisionDocxFilePath = result.RevisionDocxFilePath.AssertNotNull();
            // Cancellation is checked explicitly only here, between the revision step and the
            // redline step; the later steps get the token only through their factories.
            _cancellationToken.ThrowIfCancellationRequested();

            NotifyStart(_redlineTask);
            var redlineTaskResponse = await _redlineTask.Run(revisionDocxFilePath).ConfigureAwait(false);

            // Progress is reported once for the change-list and departures-table pair, under the
            // departures table task; the change list step gets no notification of its own.
            NotifyStart(_departuresTableTask);
            var documentChangeListResponse = await _changeListTask.Run(redlineTaskResponse.RedlineBaseFilePath)
                .ConfigureAwait(false);
            // AssertNotNull on ClausesPath makes the comparison fail here if the change list step
            // produced no clauses file, while ChangeListPath is passed on unchecked.
            var departuresTableResponse = await _departuresTableTask.Run(
                    documentChangeListResponse.ChangeListPath,
                    documentChangeListResponse.ClausesPath.AssertNotNull()
                )
                .ConfigureAwait(false);
            var annotatedDeparturesTable = await _annotationTask.Run(
                      departuresTableResponse.DeparturesTablePath
                  )
                .ConfigureAwait(false);

            // Because the annotation is awaited above, it has finished before this result is
            // built, yet the result holds the departures table response itself.
            return new DocxDeparturesTableComparisonResult(Context, departuresTableResponse);
        }
    }
}
