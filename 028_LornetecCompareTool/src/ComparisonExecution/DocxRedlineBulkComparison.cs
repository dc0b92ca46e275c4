/*
 * Produces a redline comparison in which some outputs are awaited before the result is returned
 * and others are handed over as handles. The revision document is built and annotated, then
 * redlined with settings passed through WithoutRevisionLines, and the resulting redline base is
 * annotated as well. After that, the viewer PDF, a redline rebuilt from the base, the change list
 * and the redline PDF are launched. The redline PDF waits for the change list when the scheme
 * marks revised lines. Only the viewer PDF is awaited, and the other outputs reach the result as
 * task or observable handles.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Extensions;


namespace Lornetec.CompareTool.ComparisonExecution
{
    public sealed class DocxRedlineBulkComparison : ComparisonBase<DocxRedlineComparisonResult>
    {
        public delegate DocxRedlineBulkComparison Factory(
            PreprocessedComparisonContext context,
            CancellationToken cancellationToken
        );

        private readonly CancellationToken _cancellationToken;
        private readonly DocxRevisionTask _revisionTask;
        private readonly DocxViewerPdfTask _viewerPdfTask;
        private readonly DocxRedlineTask _redlineTask;
        private readonly DocxRedlineFromBaseTask _redlineFromBaseTask;
        private readonly DocxRedlinePdfTask _docxRedlinePdfTask;
        private readonly DocxChangeListTask _docxChangeListTask;
        private readonly AnnotateMetadataTask _beforeAnnotationTask;
        private readonly AnnotateMetadataTask _afterAnnotationTask;

        public DocxRedlineBulkComparison(
            PreprocessedComparisonContext context,
            CancellationToken cancellationToken,
            DocxRevisionTask.Factory revisionTaskFactory,
            DocxViewerPdfTask.Factory viewerPdfTaskFactory,
            DocxRedlineTask.Factory redlineTask,
            DocxRedlineFromBaseTask.Factory redlineFromBaseTask,
            DocxRedlinePdfTask.Factory docxRedlinePdfTaskFactory,
            DocxChangeListTask.Factory changeListTaskFactory,
            AnnotateMetadataTask.Factory annotationTaskFactory
        ) : base(context)
        {
            _cancellationToken = cancellationToken;
            _revisionTask = revisionTaskFactory(context, cancellationToken);
            _viewerPdfTask = viewerPdfTaskFactory(context, cancellationToken);
            _redlineTask = redlineTask(context, cancellationToken);
            _redlineFromBaseTask = redlineFromBaseTask(context, cancellationToken);
            _docxChangeListTask = changeListTaskFactory(context, cancellationToken);
            // Two annotation instances come from the same factory: one is run on the revision
            // document and the other on the redline base file.
            _beforeAnnotationTask = annotationTaskFactory(context, cancellationToken);
            _afterAnnotationTask = annotationTaskFactory(context, cancellationToken);
            _docxRedlinePdfTask = docxRedlinePdfTaskFactory(context, cancellationToken);
        }

        protected override async Task<DocxRedlineComparisonResult> PerformCompare()
        {
            NotifyStart(_revisionTask);
            var response = await _revisionTask.Run().ConfigureAwait(false);
            var revisionDocxFilePath = response.RevisionDocxFilePath.AssertNotNull();

            await _beforeAnnotationTask.Run(revisionDocxFilePath).ConfigureAwait(false);

            // Cancellation is checked after the revision document is built and annotated, and
            // before redlining starts.
            _cancellationToken.ThrowIfCancellationRequested();

            // Redlining uses the profile's scheme passed through WithoutRevisionLines, while the
            // revised-line check below reads RevisedLine from the profile's scheme directly.
            var redlineSettings = Context.RedlineProfile.RedlineMarkupScheme.WithoutRevisionLines();
            NotifyStart(_redlineTask);
            var redlineResponse = await _redlineTask.Run(revisionDocxFilePath, redlineSettings)
                .ConfigureAwait(false);
            // Both paths are asserted, so a redline step that yields no base file or no redline
            // file stops the comparison here, before any later task starts.
            var redlineBaseFilePath = redlineResponse.RedlineBaseFilePath.AssertNotNull();
            var redlineFilePath = redlineResponse.RedlineFilePath.AssertNotNull();

            await _afterAnnotationTask.Run(redlineBaseFilePath).ConfigureAwait(false);

            {
                NotifyStart(_viewerPdfTask);
                var pdfTask = _viewerPdfTask.Run(redlineFilePath, new DocxViewerPdfOptions
                {
                    GeneratePreview = false,
                    ShowComments = false
                });

                // The value Run returns is not awaited here; the result below takes this task's
                // outcome through ToTask.
                _redlineFromBaseTask.Run(redlineBaseFilePath);


                var changeListTask = _docxChangeListTask.Run(redlineBaseFilePath);

                // When the scheme marks revised lines, the redline PDF needs the change list path,
                // so it starts in a continuation; with mark None it starts at once with a null
                // path.
                if (Context.RedlineProfile.RedlineMarkupScheme.RevisedLine.Mark !=
                    WordMarkupRevisedLineMark.None)
                {
                    // OnlyOnRanToCompletion means a faulted or cancelled change list never starts
                    // the redline PDF, so task.Result is read only after success; the token can
                    // also cancel the continuation before it runs.
                    changeListTask.ContinueWith(
                        task =>
                        {
                            var pdfPath = task.Result.ChangeListPath;
                            _docxRedlinePdfTask.Run(redlineFilePath, pdfPath);
                        },
                        _cancellationToken,
                        TaskContinuationOptions.OnlyOnRanToCompletion,
                        TaskScheduler.Default
                    );
                }
                else
                {
                    _docxRedlinePdfTask.Run(redlineFilePath, null);
                }

                // Only the viewer PDF is awaited before returning, so the change list, the rebuilt
                // redline and the redline PDF may still be running when the result is built.
                await pdfTask.ConfigureAwait(false);
            }

            // The result gets the revision response plus handles to the other outputs: task
            // handles for the change list, the rebuilt redline and the redline PDF, and an
            // observable for the viewer PDF.
            return new DocxRedlineComparisonResult(
                Context,
                response,
                _docxChangeListTask.ToTask(),
                _viewerPdfTask.AsObservable(),
                _redlineFromBaseTask.ToTask(),
                _docxRedlinePdfTask.ToTask()
            );
        }
    }
}
