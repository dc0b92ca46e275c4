using System.Collections.Concurrent;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Logging;
using log4net;
using log4net.Config;

namespace Lornetec.Bind.Worker;

/// <summary>
/// The process loop of a pipe worker: say hello, warm up, then relay submissions (each on its
/// own thread) and cancellations from the parent while streaming progress and results back.
/// </summary>
internal sealed class WorkerHost : IDisposable
{
    readonly WorkerPipe _pipe;
    readonly TimeSpan _heartbeatInterval;
    readonly string? _warmUpFixture;
    readonly string? _scratchRoot;

    static readonly ILog Log = LogManager.GetLogger(typeof(WorkerHost));

    // task-id -> its cancellation source; read by the submission threads and cancel requests.
    readonly ConcurrentDictionary<string, CancellationTokenSource> _pending = new(StringComparer.Ordinal);

    readonly TaskExecutor _executor = new();

    public WorkerHost(
        WorkerPipe pipe,
        TimeSpan heartbeatInterval,
        string? warmUpFixture,
        string? scratchRoot)
    {
        _pipe = pipe;
        _heartbeatInterval = heartbeatInterval;
        _warmUpFixture = warmUpFixture;
        _scratchRoot = scratchRoot;
    }

    /// <summary>Runs the loop until the parent says <c>shutdown</c> (or closes the pipe).</summary>
    public async Task RunAsync(string? secret)
    {
        // Hello goes out before warm-up and carries the secret as Auth, so the parent hears from
        // the worker even if warm-up fails.
        await _pipe.SendMessageAsync(new WireMessage { Hello = TaskExecutor.Hello(), Auth = secret })
                   .ConfigureAwait(false);

        try
        {
            TaskExecutor.WarmUp(_warmUpFixture);
        }
        catch (Exception exception) when (!(exception is OutOfMemoryException))
        {
            // Exit code 20 marks failed warm-up; OutOfMemoryException is not caught here and
            // escapes RunAsync.
            Log.Error("Warm-up failed on " + _warmUpFixture!.SanitizeFilePath() + "\n" + FailureCause.Of(exception));
            Environment.Exit(20);
        }

        await SendHeartbeatAsync().ConfigureAwait(false);

        _ = Task.Run(HeartbeatLoop);
        if (_scratchRoot is { } root)
        {
            // A worker from a dead parent would otherwise leave its scratch folders behind.
            _ = Task.Run(() => Sweep(root));
        }

        while (true)
        {
            var message = await _pipe.ReceiveMessageAsync(WorkerPipe.MaxFrameBytes, CancellationToken.None).ConfigureAwait(false);
            if (message.Shutdown)
            {
                return;
            }

            if (message.Submit is { Kind: "fake.crash" } crash &&
                crash.Options.GetValueOrDefault("mode") == "pipe")
            {
                // Test hook: drop the pipe and hang, as a wedged worker would.
                _pipe.Dispose();
                await Task.Delay(Timeout.Infinite).ConfigureAwait(false);
            }

            if (message.Submit is { } spec)
            {
                // One thread per submission.
                var source = new CancellationTokenSource();
                // A task id that is already pending drops the new submission; the running one
                // keeps its source.
                if (_pending.TryAdd(spec.TaskId, source))
                {
                    _ = Task.Run(() => RunSubmissionAsync(spec, source));
                }
            }
            else if (message.Cancel is { } taskId &&
                     _pending.TryGetValue(taskId, out var source))
            {
                // Cancels for unknown or finished task ids are ignored.
                try
                {
                    await source.CancelAsync().ConfigureAwait(false);
                }
                catch (ObjectDisposedException)
                {
                    // The task finished and released its source between the lookup and the cancel.
                }
            }
        }
    }

    async Task RunSubmissionAsync(TaskSpec spec, CancellationTokenSource source)
    {
        // Progress sends are not awaited, so the executor never waits on the pipe; SendAsync
        // swallows pipe errors, so the discarded tasks don't fault on them.
        var @event = await _executor.RunAsync(
            spec,
            p => _ = SendAsync(new WireMessage { Progress = p }),
            source.Token).ConfigureAwait(false);

        // Removed before the result goes out, so later heartbeats no longer list this task.
        _pending.TryRemove(spec.TaskId, out _);
        source.Dispose();

        try
        {
            await SendAsync(WireMessage.Of(@event)).ConfigureAwait(false);
        }
        finally
        {
            if (TaskExecutor.EndsTheWorker(@event))
            {
                // Its memory is spent: the event went out (above, if the pipe is up), and the
                // process exits, so the parent recycles it.
                Environment.FailFast("Bind worker out of memory");
            }
        }

        // Reports the shrunken pending list without waiting for the next tick.
        await SendHeartbeatAsync().ConfigureAwait(false);
    }

    async Task HeartbeatLoop()
    {
        using var timer = new PeriodicTimer(_heartbeatInterval);
        // The timer is never disposed while looping, so ticks last for the process lifetime; the
        // interval must be positive or PeriodicTimer throws.
        while (await timer.WaitForNextTickAsync().ConfigureAwait(false))
        {
            await SendHeartbeatAsync().ConfigureAwait(false);
        }
    }

    Task SendHeartbeatAsync()
    {
        // While the executor reports hung, no heartbeats go out, timed or post-task.
        if (_executor.Hung)
        {
            return Task.CompletedTask;
        }

        return SendAsync(new WireMessage
        {
            Heartbeat = new Heartbeat(_pending.Keys.ToArray(), _executor.WarmModels),
        });
    }

    async Task SendAsync(WireMessage message)
    {
        try
        {
            await _pipe.SendMessageAsync(message).ConfigureAwait(false);
        }
        catch (Exception exception) when (exception is
                      IOException
                      or ObjectDisposedException
                      or InvalidOperationException)
        {
            // The parent is gone, or the pipe was closed under us; a lost message just means
            // no one is listening.
        }
    }

    public void Dispose() => _executor.Dispose();

    static void Sweep(string scratchRoot)
    {
        try
        {
            // Only one level down: each child of the root is scanned for .work-* folders, and the
            // first I/O or access error ends the whole sweep.
            foreach (var directory in Directory.GetDirectories(scratchRoot))
            {
                ScratchFolders.Sweep(directory, ".work-*");
            }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
        {
        }
    }
}
