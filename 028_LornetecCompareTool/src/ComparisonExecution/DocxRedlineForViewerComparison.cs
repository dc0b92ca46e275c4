/*
 * Runs a DOCX comparison that builds a redline for the viewer by chaining several tasks. The
 * revision and redline steps are awaited in turn. The viewer PDF, change list, redline-from-base
 * and redline PDF tasks then start without being awaited, and follow-up work is chained onto two
 * of them. The method returns once a full or preview viewer PDF exists, handing the unfinished
 * tasks to the result.
 */
namespace Lornetec.CompareTool.ComparisonExecution;

using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Threading;
using System.Threading.Tasks;
using CompareRunner.Messages;
using CompareTool.ComparisonExecution.Tasks;
using ComparisonProgress;
using ComparisonProgress.MultipleComparisonProgress;
using Docx.Common.Settings;
using Utilities.NetStandard.Extensions;
using Utilities.NetStandard.Files;

public sealed class DocxRedlineForViewerComparison : ComparisonBase<MultipleComparisonProgress.RedlineComparisonResult>
{
    /// <summary>
    /// Takes only the context and token; the task factories are the constructor's remaining
    /// parameters and are not part of this signature.
    /// </summary>
    public delegate DocxRedlineForViewerComparison Factory(
        PreprocessedComparisonContext context, CancellationToken cancellationToken);

    /// <summary>
    /// Kept for the check after the revision step and passed to both continuations, so cancelling
    /// stops any chained step that has not yet started.
    /// </summary>
    private readonly CancellationToken cancellationToken;

    private readonly DocxRevisionTask revisionTask;
    private readonly DocxViewerPdfTask viewerPdfTask;
    private readonly DocxChangeListTask changeListTask;
    private readonly DocxRedlineTask redlineTask;
    private readonly DocxRedlineFromBaseTask redlineFromBaseTask;
    private readonly DocxRedlinePdfTask redlinePdfTask;
    private readonly DocxThreePaneViewTask threePaneViewTask;


    public DocxRedlineForViewerComparison(
        PreprocessedComparisonContext context, CancellationToken cancellationToken,
        DocxRevisionTask.Factory revisionTaskFactory,
        DocxViewerPdfTask.Factory viewerPdfTaskFactory,
        DocxChangeListTask.Factory changeListTaskFactory,
        DocxRedlineTask.Factory redlineTaskFactory,
        DocxRedlineFromBaseTask.Factory redlineFromBaseTaskFactory,
        DocxRedlinePdfTask.Factory redlinePdfTaskFactory,
        DocxThreePaneViewTask.Factory threePaneViewTaskFactory)
        : base(context)
    {
        this.cancellationToken = cancellationToken;

        // Every task is built from the same context and token, so one token covers the whole
        // comparison.
        revisionTask = revisionTaskFactory(context, cancellationToken);
        viewerPdfTask = viewerPdfTaskFactory(context, cancellationToken);
        changeListTask = changeListTaskFactory(context, cancellationToken);
        redlineTask = redlineTaskFactory(context, cancellationToken);
        redlineFromBaseTask = redlineFromBaseTaskFactory(context, cancellationToken);
        redlinePdfTask = redlinePdfTaskFactory(context, cancellationToken);
        threePaneViewTask = threePaneViewTaskFactory(context, cancellationToken);
    }

    protected override async Task<MultipleComparisonProgress.RedlineComparisonResult> PerformCompare()
    {
        NotifyStart(revisionTask);
        var revisionResponse = await revisionTask.Run().ConfigureAwait(continueOnCapturedContext: false);
        var revisionDocxFilePath = revisionResponse.RevisionDocxFilePath.AssertNotNull();

        // Throw if comparison was cancelled by the user while processing
        cancellationToken.ThrowIfCancellationRequested();

        // Revision lines are removed only for the redline document; the unmodified profile scheme
        // still decides the redline PDF path below.
        var redlineMarkupScheme = Context.RedlineProfile.RedlineMarkupScheme.WithoutRevisionLines();

        NotifyStart(redlineTask);

        var redlineResponse = await redlineTask.Run(revisionDocxFilePath, redlineMarkupScheme)
            .ConfigureAwait(continueOnCapturedContext: false);

        var redlineBaseFilePath = redlineResponse.RedlineBaseFilePath.AssertNotNull();
        var redlineFilePath = redlineResponse.RedlineFilePath.AssertNotNull();

        // Start the viewer PDF before the downstream tasks, so that it can be produced
        // in parallel with the remaining processing.
        NotifyStart(viewerPdfTask);

        var viewerPdfOptions = new DocxViewerPdfOptions
        {
            GeneratePreview = true,
            ShowComments = false,
        };

        // The viewer PDF task is not awaited here. The three-pane view starts only if the viewer
        // PDF completes successfully, so a faulted or cancelled viewer PDF leaves that task never
        // run.
        _ = viewerPdfTask.Run(redlineFilePath, viewerPdfOptions)
            .ContinueWith(viewerPdfResponseTask =>
                {
                    var viewerPdfResponse = viewerPdfResponseTask.Result;

                    threePaneViewTask.Run(viewerPdfResponse.ViewerPdfFilePath.AssertNotNull());
                },
                cancellationToken,
                TaskContinuationOptions.OnlyOnRanToCompletion,
                TaskScheduler.Default);

        // The change list and redline-from-base tasks both read the base file from the redline
        // step and run alongside the viewer PDF.
        var changeListTaskToRun = changeListTask.Run(redlineBaseFilePath);

        redlineFromBaseTask.Run(redlineBaseFilePath);

        // With a revised-line mark the redline PDF needs the change list path, so it waits for the
        // change list; otherwise it starts at once with no change list.
        if (Context.RedlineProfile.RedlineMarkupScheme.RevisedLine.Mark != WordMarkupRevisedLineMark.None)
        {
            // The continuation runs only on success, so a faulted or cancelled change list means
            // the redline PDF task is never run.
            changeListTaskToRun.ContinueWith(changeListResponseTask => 
                    {
                        var changeListResponse = changeListResponseTask.Result;

                        var changeListPath = changeListResponse.ChangeListPath;

                        redlinePdfTask.Run(redlineFilePath, changeListPath);
                    },
                    cancellationToken,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    TaskScheduler.Default);
        }
        else
        {
            redlinePdfTask.Run(redlineFilePath, null);
        }

        // Await the full or preview Revised PDF to determine when to advance and dispose objects.
        _ = await viewerPdfTask.FullOrPreviewViewerPdfTask.ConfigureAwait(continueOnCapturedContext: false);

        // The revision response is complete, but the other tasks may still be running, so they are
        // passed as tasks and an observable for the consumer to await.
        return new MultipleComparisonProgress.RedlineComparisonResult(
            Context,
            revisionResponse,
            changeListTask.ToTask(),
            viewerPdfTask.AsObservable(),
            redlineFromBaseTask.ToTask(),
            redlinePdfTask.ToTask(),
            threePaneViewTask.ToTask(),
            null,
            null);
    }
}
