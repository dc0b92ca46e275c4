/*
 * Prepares each content hash at most once at a time: the first caller starts the work, and later
 * callers wait for it and then follow its outcome.
 */
namespace Lornetec.Bind.Engine.Jobs;

using Lornetec.Bind.Types;

partial class IntakePreparation
{
    Task ReadAsync(Pending d)
    {
        if (d.Encrypted) {
            Report(d, PreparationState.Locked, DocumentPreparationStage.Downloading);
            return Task.CompletedTask;
        }
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        // A caller that finds another caller's task waits for it and then calls FollowAsync
        // instead of preparing a second time.
        var running = downloading.GetOrAdd(d.Content, done.Task);
        if (running != done.Task)
            return running.ContinueWith(_ => FollowAsync(d), TaskScheduler.Default).Unwrap();
        Report(d, PreparationState.Queued, null);
        engine.Work.Run(async () => {
            try {
                await PrepareAndReportAsync(d, Supporting(d.Session)).ConfigureAwait(false);
            } finally {
                // PrepareAndReportAsync has already removed the map entry and reported, so
                // followers woken here see the final state.
                done.SetResult();
            }
        });
        return running;
    }

    async Task FollowAsync(Pending d)
    {
        // A follower stops if its session is no longer current or the run ended. If the finished
        // generate result holds the content, it records the page count and reports Ready;
        // otherwise it tries again.
        if (!ReferenceEquals(engine.Sessions.Current, d.Session)) return;
        if (engine.Options.Generate is { IsCompletedSuccessfully: true } generate
            && generate.Result.Preparation?.Find(d.Content) is { } prepared)
        {
            await d.Session.RunAsync(_ => ops(d.Session).Learned(d.DocumentId, d.SourceVersion, prepared.PageCount),
                CancellationToken.None).ConfigureAwait(false);
            Report(d, PreparationState.Ready, null);
            return;
        }
        if (engine.Prepared.Of(d.DocumentId, d.SourceVersion) is { State: PreparationState.Ended }) return;
        await ReadAsync(d).ConfigureAwait(false);
    }

    async Task PrepareAndReportAsync(Pending d, CancellationToken ct)
    {
        Ended? ended = null;
        try {
            ended = await PrepareCoreAsync(d, ct).ConfigureAwait(false);
        } finally {
            // Removed even when preparation throws, so a later ReadAsync for the same content can
            // start afresh.
            downloading.TryRemove(d.Content, out _);
        }
        if (ended != null)
            Report(d, ended.State, ended.Stage, ended.Reason, ended.Retryable);
    }
}
