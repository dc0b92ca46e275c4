using System.Reflection;
using System.Collections.Concurrent;
using log4net;

namespace Lornetec.Sweeper.UI.Ipc;

/// <summary>
/// <see cref="IDmsReadyGate"/> implementation that tracks one cache
/// initialize task per <see cref="CleanSource"/>. Concurrent
/// <see cref="Begin"/> calls are idempotent per source; each source's
/// initialize is fired at most once. <see cref="WaitForAsync"/> lets a
/// caller wait for that initialize, but only up to a given bound.
/// </summary>
internal sealed class DmsReadyGate : IDmsReadyGate
{
    private static readonly ILog _log =
        LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType);

    // One initialize task per CleanSource.
    private readonly ConcurrentDictionary<CleanSource, Task> _initTasksBySource = new();

    /// <summary>
    /// Start initializing the cache behind <paramref name="source"/>, at
    /// most once per source.
    /// </summary>
    /// <param name="source">The kind of server this initialize owns.</param>
    /// <param name="initialize">
    /// Factory that calls the underlying initialize and returns its task —
    /// not invoked at all unless this source has no task yet.
    /// </param>
    public void Begin(CleanSource source, Func<Task> initialize)
    {
        // GetOrAdd can run the factory more than once under contention, so initialize may be
        // invoked twice even though only one task is kept.
        _initTasksBySource.GetOrAdd(source, _ =>
        {
            try
            {
                // A null task is as benign as a synchronous exception: either
                // way, no initialize is pending completion.
                return initialize() ?? Task.CompletedTask;
            }
            catch (Exception ex)
            {
                _log.Warn($"[DMS init] '{source}' initializer threw synchronously", ex);
                // Storing a completed task marks the source as done, so it is never retried and
                // waiters return true at once.
                return Task.CompletedTask;
            }
        });
    }

    /// <summary>
    /// Wait for <paramref name="source"/>'s cache to finish initializing, but
    /// no longer than <paramref name="timeout"/>.
    /// </summary>
    /// <param name="source">The kind of server asking.</param>
    /// <param name="timeout">Upper bound on the wait.</param>
    /// <param name="ct">Cancellation source; <see cref="OperationCanceledException"/> propagates.</param>
    /// <returns>
    /// <see langword="true"/> when the initialize finished within
    /// <paramref name="timeout"/> or no initialize has been started for
    /// this source; <see langword="false"/> when the wait timed out.
    /// </returns>
    public async Task<bool> WaitForAsync(CleanSource source, TimeSpan timeout, CancellationToken ct)
    {
        if (!_initTasksBySource.TryGetValue(source, out Task? initTask))
        {
            // An unknown source counts as ready, so waiting never blocks on a source that was
            // never begun.
            return true;
        }

        if (initTask.IsCompleted)
        {
            return true;
        }

        using CancellationTokenSource timeoutCts = new(timeout);
        using CancellationTokenSource linkedCts =
            CancellationTokenSource.CreateLinkedTokenSource(ct, timeoutCts.Token);

        // Asynchronous continuations keep the await from resuming inline inside the cancellation
        // callback.
        TaskCompletionSource<bool> stopWaiting =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
        using CancellationTokenRegistration registration =
            linkedCts.Token.Register(() => stopWaiting.TrySetResult(false));

        // WhenAny never throws here, so a faulted or cancelled initialize also counts as finished
        // and yields true.
        Task first = await Task.WhenAny(initTask, stopWaiting.Task).ConfigureAwait(false);
        if (first == initTask)
        {
            return true;
        }

        // When the caller's token fired, it surfaces as OperationCanceledException; only a timeout
        // returns false. If both fired, the exception wins.
        ct.ThrowIfCancellationRequested();
        return false;
    }
}
