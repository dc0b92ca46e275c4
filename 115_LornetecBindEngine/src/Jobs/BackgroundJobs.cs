using System.Collections.Concurrent;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Diagnostics;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;
using log4net;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// Runs background work — scans, exports; so that the request that started it can return at once. Each
/// job's summary row goes through <see cref="ActiveJobs"/>, and a failure's terminal event through the
/// <see cref="Bridge.EventCoalescer"/>.
/// </summary>
public sealed class BackgroundJobs
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(BackgroundJobs));

    private readonly ConcurrentDictionary<string, (CancellationTokenSource Cts, Task Task, Task StartupTask)> _jobs =
        new(StringComparer.Ordinal);

    private readonly ActiveJobs _active;
    private readonly Bridge.EventCoalescer _changes;
    private long _started;

    internal BackgroundJobs(ActiveJobs active, Bridge.EventCoalescer changes)
    {
        _active = active;
        _changes = changes;
    }

    internal event Action? InFlightChanged;

    /// <summary>
    /// Wraps each addition to the in-flight map; by default it just runs the change. Set once in setup,
    /// then only read.
    /// </summary>
    internal Action<Action> Listing { get; set; } = static list => list();

    internal void Start(
        IMatterSession session, string jobId, JobSummaryDto? row, Func<CancellationToken, Task> run, Func<string>? retry = null
    )
    {
        // Counted before the job is listed, so Started can already include a job that Running does
        // not show yet.
        Interlocked.Increment(ref _started);
        if (row is not null) _active.Add(session, row, retry);

        var cts = new CancellationTokenSource();
        // Continuations run asynchronously, so SetResult does not run the job inline on the thread
        // calling Start.
        var published = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        var observer = EngineDiagnostics.Observer;
        var beforeRun = observer?.BeforeJobRuns(jobId) ?? Task.CompletedTask;

        var task = Task.Run(async () =>
        {
            await published.Task.ConfigureAwait(false);

            try
            {
                // The token lets a cancel given while the job is still held end the wait on
                // beforeRun.
                await beforeRun.WaitAsync(cts.Token).ConfigureAwait(false);
                observer?.JobStarted(jobId);
                InFlightChanged?.Invoke();
                await run(cts.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"job {jobId} cancelled");
                _active.Cancelled(jobId);
            }
            catch (Exception e) when (cts.IsCancellationRequested)
            {
                Log.Info($"job {jobId} cancelled, then threw\n{FailureCause.Of(e)}");
                _active.Cancelled(jobId);
            }
            catch (Exception e)
            {
                // Nowhere to throw to: the request that started this already returned (the point of the
                // API being async), so the failure is logged and sent out as an event.
                JobFailures.Log(Log, $"job {jobId} (unreported)", JobErrorKey.Unknown, e);
                try
                {
                    await _changes.FinishAsync("job.failed", jobId, new JobFailedDto
                    {
                        JobId = jobId,
                        ErrorKey = JobErrorKey.Unknown,
                        Retryable = false,
                    }).ConfigureAwait(false);
                }
                catch (ObjectDisposedException)
                {
                    // With the event channel disposed the failure event is dropped; the finally
                    // block still runs.
                    return;
                }
            }
            finally
            {
                _jobs.TryRemove(jobId, out _);
                // Disposed here, so a late Cancel can hit ObjectDisposedException, which Cancel
                // swallows.
                cts.Dispose();
                observer?.JobFinished(jobId);
                InFlightChanged?.Invoke();
            }
        });

        try
        {
            Listing(() =>
            {
                _jobs[jobId] = (cts, task, beforeRun);
                InFlightChanged?.Invoke();
            });
        }
        finally
        {
            // In a finally so that, even if Listing throws, the job is released and runs its own
            // cleanup.
            published.SetResult();
        }
    }

    /// <summary>The summary row a job is shown by at the start — just the parameters; the progress comes later.</summary>
    internal static JobSummaryDto Row(
        string jobId, JobKind kind, IReadOnlyDictionary<string, object?> parameters,
        int? total = null, string? bundleId = null, string? documentId = null
    ) => new()
    {
        JobId = jobId,
        Kind = kind,
        State = JobState.Running,
        Params = parameters,
        BundleId = bundleId,
        DocumentId = documentId,
        Progress = total is { } n ? new JobSummaryProgressDto { Done = 0, Total = n } : null,
        Cancellable = true,
        Retryable = false,
    };

    /// <summary>Asks a background job to stop. An id that is no longer in flight is ignored.</summary>
    public void Cancel(string jobId)
    {
        if (_jobs.TryGetValue(jobId, out var job)) Cancel(job.Cts);
    }

    /// <summary>Asks every background job to stop — an engine that is shutting down.</summary>
    public void CancelAll()
    {
        // Values is a snapshot, so jobs that finish during the loop do not break it.
        foreach (var job in _jobs.Values) Cancel(job.Cts);
    }

    /// <summary>Jobs started over the engine's life — a counter, not the number running now.</summary>
    public long Started => Interlocked.Read(in _started);

    /// <summary>The jobs still in flight — id and whether each is still held before it starts, in no particular order.</summary>
    internal IReadOnlyList<(string JobId, bool Held)> Running =>
        _jobs.Select(j => (j.Key, IsHeld(j.Value))).ToList();

    /// <summary>Waits until nothing is any longer in flight.</summary>
    public Task IdleAsync() => Task.WhenAll(_jobs.Values.Select(j => j.Task));

    /// <summary>Waits for every in-flight job that is not held before it starts.</summary>
    public Task SettledAsync() =>
        Task.WhenAll(_jobs.Values.Where(j => !IsHeld(j)).Select(j => j.Task));

    /// <summary>
    /// A cancelled job is not held: its WaitAsync on the startup task ends at once, so SettledAsync
    /// waits for it.
    /// </summary>
    private static bool IsHeld((CancellationTokenSource Cts, Task Task, Task StartupTask) job) =>
        !job.StartupTask.IsCompleted && !job.Cts.IsCancellationRequested;

    private static void Cancel(CancellationTokenSource cts)
    {
        // Disposed the instant the job finishes; losing that race is nothing to report.
        try
        {
            cts.Cancel();
        }
        catch (ObjectDisposedException) { }
    }
}
