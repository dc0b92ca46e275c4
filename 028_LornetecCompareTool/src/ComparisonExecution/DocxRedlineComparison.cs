/*
 * Runs a DOCX redline comparison as a chain of tasks that share one comparison context and one
 * cancellation token. A revision document is produced first, then a redline of it. The work then
 * splits: background jobs build only the change list and return finished tasks plus nulls for the
 * deferred outputs. Interactive runs start the viewer PDF, change list, redline from base and
 * redline PDF, and sometimes the three-pane view and view documents, chaining the dependent ones
 * with continuations. Only the viewer PDF is awaited before the result returns, so the other tasks
 * may still be running when the caller receives it.
 */
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareTool.ComparisonExecution
{
    /// <summary>
    /// Comparison whose result holds the revision response plus a set of per-output tasks, some of
    /// them null depending on mode and inputs.
    /// </summary>
    public sealed class DocxRedlineComparison : ComparisonBase<DocxRedlineComparisonResult>
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DocxRedlineComparison));

        public delegate DocxRedlineComparison Factory(
            // The comparison context which has everything we need to
            // perform the comparison apart from our dependencies
            // which are included in whatever happens to implement the
            // factory.
            PreprocessedComparisonContext context,
            // Token which will be set to canceled if the user someday
            // requests that we stop the comparison.
            CancellationToken cancellationToken);

        /// <summary>
        /// When true, this is running as a background job. Skip viewer PDF,
        /// redline PDF, and redline from base work.
        /// </summary>
        private readonly bool _isBackgroundJob;
        /// <summary>
        /// Checked once between the revision and redline stages; every task and the interactive
        /// continuations also receive it.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        private readonly DocxRevisionTask _docxRevisionTask;
        private readonly DocxViewerPdfTask _viewerPdfTask;
        private readonly DocxChangeListTask _changeListTask;
        private readonly DocxRedlineTask _docxRedlineTask;
        private readonly DocxRedlineFromBaseTask _redlineFromBaseTask;
        private readonly DocxRedlinePdfTask _docxRedlinePdfTask;
        private readonly DocxThreePaneViewTask _threePaneViewTask;
        private readonly RedlineViewDocumentsTask _redlineViewDocumentsTask;

        /// <summary>
        /// Builds every task once from its factory with the same context and token, so each Run
        /// call in the compare methods works on these shared instances.
        /// </summary>
        public DocxRedlineComparison(
            PreprocessedComparisonContext context,
            CancellationToken cancellationToken,
            DocxRevisionTask.Factory revisionTaskFactory,
            DocxViewerPdfTask.Factory viewerPdfTaskFactory,
            DocxChangeListTask.Factory changeListTaskFactory,
            DocxRedlineTask.Factory redlineTaskFactory,
            DocxRedlineFromBaseTask.Factory redlineFromBaseTaskFactory,
            DocxRedlinePdfTask.Factory redlinePdfTaskFactory,
            DocxThreePaneViewTask.Factory threePaneViewTaskFactory,
            RedlineViewDocumentsTask.Factory viewDocumentsTaskFactory)
            : base(context)
        {
            // Read once here, so the mode is fixed for the life of this comparison.
            _isBackgroundJob = context.Settings.IsBackgroundJob;
            _cancellationToken = cancellationToken;
            _docxRevisionTask = revisionTaskFactory.Invoke(context, cancellationToken);
            _viewerPdfTask = viewerPdfTaskFactory.Invoke(context, cancellationToken);
            _changeListTask = changeListTaskFactory.Invoke(context, cancellationToken);
            _docxRedlineTask = redlineTaskFactory.Invoke(context, cancellationToken);
            _redlineFromBaseTask = redlineFromBaseTaskFactory.Invoke(context, cancellationToken);
            _docxRedlinePdfTask = redlinePdfTaskFactory.Invoke(context, cancellationToken);
            _threePaneViewTask = threePaneViewTaskFactory.Invoke(context, cancellationToken);
            _redlineViewDocumentsTask = viewDocumentsTaskFactory.Invoke(context, cancellationToken);
        }

        /// <summary>
        /// The revision and redline stages run one after the other because the redline needs the
        /// revision DOCX. Both response paths must be non-null before the method continues.
        /// </summary>
        protected override async Task<DocxRedlineComparisonResult> PerformCompare()
        {
            NotifyStart(_docxRevisionTask);
            DocxCompareResponse revisionResponse =
                await _docxRevisionTask.Run().ConfigureAwait(false);
            FilePath revisionDocx = revisionResponse.RevisionDocxFilePath.AssertNotNull();

            // Stops before the redline stage if cancellation was requested during the revision
            // stage; later stages rely on the token held by each task.
            _cancellationToken.ThrowIfCancellationRequested();

            // Derived from the profile's markup scheme with revision lines removed, so the redline
            // file produced below lacks them. That is why the redline PDF step gets the change
            // list separately.
            RedlineSettings redlineSettings =
                RedlineSettingsExtensions.WithoutRevisionLines(Context.RedlineProfile.RedlineMarkupScheme);
            NotifyStart(_docxRedlineTask);
            DocxRedlineResponse redlineResponse =
                await _docxRedlineTask.Run(revisionDocx, redlineSettings).ConfigureAwait(false);
            FilePath redlineBase = redlineResponse.RedlineBaseFilePath.AssertNotNull();
            FilePath redlineWithoutRevisionLines = redlineResponse.RedlineFilePath.AssertNotNull();

            // Both modes receive the redline base and the redline without revision lines as
            // strings; only background mode also needs the redline response.
            if (_isBackgroundJob)
            {
                return await PerformBackgroundMode(
                    (string)redlineBase,
                    (string)redlineWithoutRevisionLines,
                    revisionResponse,
                    redlineResponse).ConfigureAwait(false);
            }

            return await PerformInteractiveMode(
                (string)redlineBase,
                (string)redlineWithoutRevisionLines,
                revisionResponse).ConfigureAwait(false);
        }

        /// <summary>
        /// Awaits only the change list, so the returned result carries completed tasks for the
        /// change list and redline and null for every other output.
        /// </summary>
        private async Task<DocxRedlineComparisonResult> PerformBackgroundMode(
            string redlineBase,
            string redlineWithoutRevisionLines,
            DocxCompareResponse revisionResponse,
            DocxRedlineResponse redlineResponse)
        {
            Log.Info($"Running redline comparison in minimal background mode for job {Context.Id}");

            // Perform only the essential work: the change list. The viewer
            // PDF, redline PDF and redline from base are deferred.
            NotifyStart(_changeListTask);
            // The change list is built from the redline base file, not from the redline without
            // revision lines.
            DocxRedlineChangeListResponse changeListResponse =
                await _changeListTask.Run((FilePath)redlineBase).ConfigureAwait(false);

            Log.Info($"Minimal background comparison completed for job {Context.Id} - deferring viewer PDF, redline PDF, and redline from base");

            // Return a minimal result that contains only the revision,
            // the redline and the change list.
            return new DocxRedlineComparisonResult(
                Context,
                revisionResponse,
                Task.FromResult(changeListResponse),
                /*optional*/ null,
                Task.FromResult(redlineResponse),
                /*optional, deferred*/ null,
                /*require input*/ null,
                /*require input*/ null,
                /*require input*/ null,
                /*optional*/ null);
        }

        /// <summary>
        /// Starts most tasks without awaiting them and returns once the viewer PDF's
        /// full-or-preview task finishes.
        /// </summary>
        private async Task<DocxRedlineComparisonResult> PerformInteractiveMode(
            string redlineBase,
            string redlineWithoutRevisionLines,
            DocxCompareResponse revisionResponse)
        {
            // Perform the full interactive comparison work
            NotifyStart(_viewerPdfTask);
            // Started but not awaited, so its task can serve as the trigger for the continuations
            // below.
            Task<DocxViewerPdfResponse> viewerPdfTask = _viewerPdfTask.Run(
                (FilePath)redlineWithoutRevisionLines,
                new DocxViewerPdfOptions
                {
                    GeneratePreview = true,
                    ShowComments = false
                });

            // Created only when routing says the revision was compared for view, otherwise null.
            // It runs after the viewer PDF ends in any state, because no continuation options are
            // given. Unwrap turns the nested task into one that finishes with the view documents.
            Task<RedlineViewDocuments> redlineViewDocumentsTask =
                RedlineViewRouting.ComparedForView(revisionResponse)
                    ? viewerPdfTask.ContinueWith(
                        r => _redlineViewDocumentsTask.Run(revisionResponse),
                        TaskScheduler.Default).Unwrap()
                    : null;

            bool hasInputFiles = Context.HasInputFiles();
            if (hasInputFiles)
            {
                // Runs only if the viewer PDF completed successfully and needs its file path. The
                // returned continuation is discarded; the result reads this output through the
                // task object instead. A null view-documents task is passed through as is.
                _ = viewerPdfTask.ContinueWith(
                        r => _threePaneViewTask.Run(r.Result.ViewerPdfFilePath.AssertNotNull(), redlineViewDocumentsTask),
                        _cancellationToken,
                        TaskContinuationOptions.OnlyOnRanToCompletion,
                        TaskScheduler.Default);
            }

            // The change list and redline from base both read the redline base and run
            // concurrently with the viewer PDF.
            Task<DocxRedlineChangeListResponse> changeListTask = _changeListTask.Run((FilePath)redlineBase);
            // Not awaited here; the result picks it up later through the task object.
            _redlineFromBaseTask.Run((FilePath)redlineBase);

            // With a revised-line mark, the redline PDF waits for a successful change list and
            // uses its path to draw the marks. With no mark, it starts at once with a null change
            // list path.
            if (Context.RedlineProfile.RedlineMarkupScheme.RevisedLine.Mark !=
                WordMarkupRevisedLineMark.None)
            {
                _ = changeListTask.ContinueWith(
                    r => _docxRedlinePdfTask.Run((FilePath)redlineWithoutRevisionLines, r.Result.ChangeListPath),
                    _cancellationToken,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.Default);
            }
            else
            {
                _docxRedlinePdfTask.Run((FilePath)redlineWithoutRevisionLines, null);
            }

            // We return the full result that includes the viewer PDF task when it is done.
            // The other tasks keep running concurrently.
            await _viewerPdfTask
                .FullOrPreviewViewerPdfTask
                .ConfigureAwait(false);
            // Built from the task objects rather than the local tasks. The three-pane slot is null
            // when the context has no input files, matching the skipped continuation above.
            return new DocxRedlineComparisonResult(
                Context,
                revisionResponse,
                _changeListTask.ToTask(),
                _viewerPdfTask.AsObservable(),
                _redlineFromBaseTask.ToTask(),
                _docxRedlinePdfTask.ToTask(),
                hasInputFiles
                    ? _threePaneViewTask.ToTask()
                    : null,
                /*optional*/ null,
                /*optional*/ null,
                /*optional*/ redlineViewDocumentsTask);
        }
    }
}
