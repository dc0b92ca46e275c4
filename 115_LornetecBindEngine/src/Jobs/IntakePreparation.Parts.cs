/*
 * Prepares a reopened matter's documents again in the background once the generate task finishes.
 * Documents never downloaded get a retryable download failure, and the rest go to InUse.
 */
namespace Lornetec.Bind.Engine.Jobs;

using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

partial class IntakePreparation {
    public void Reopened(MatterSession session) {
        var generate = engine.Options.Generate;
        // Without a generate task or an intake source nothing can be prepared, so no job starts.
        if (generate == null || engine.Options.Intake == null) return;
        engine.Work.Run(async () => {
            // Disposal or cancellation, as when the engine stops, ends the job silently; any other
            // failure is logged and skips the remaining documents.
            try {
                await generate.WaitAsync(engine.Work.Stopping).ConfigureAwait(false);
                var documents = await session.RunAsync(_ => Documents(session), CancellationToken.None).ConfigureAwait(false);
                foreach (var (doc, version) in documents) {
                    if (NeverDownloaded(doc, version)) {
                        Report(session, MatterJson.Str(doc, "id"), 1, PreparationState.Ended,
                            DocumentPreparationStage.Downloading, PrepareFailureReason.Download, retryable: true);
                    } else {
                        InUse(session, MatterJson.Str(doc, "id"), version, doc);
                    }
                }
            } catch (Exception e) when (e is ObjectDisposedException || e is OperationCanceledException) {
            } catch (Exception e) {
                log.Warn($"preparing {session.MatterId}'s documents again failed\n{FailureCause.Of(e)}");
            }
        });
    }

    /// <summary>
    /// Outcome of a preparation run, which PrepareAndReportAsync turns into a report; Reason and
    /// Retryable default to null.
    /// </summary>
    private sealed record Ended(PreparationState State, DocumentPreparationStage? Stage,
        PrepareFailureReason? Reason = null, bool? Retryable = null);
}
