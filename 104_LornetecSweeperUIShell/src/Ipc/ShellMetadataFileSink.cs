using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia.Threading;
using Lornetec.Sweeper.UI.Ipc;
using Lornetec.Sweeper.Types.Transport;
using log4net;

namespace Lornetec.Sweeper.UI.Shell.Ipc;

/// <summary>
/// Shell implementation of <see cref="IMetadataFileSink"/>.
/// Forwards each delivery to <see cref="ShellServices.AddFilesHandler"/> or
/// <see cref="ShellServices.AddFileErrorsHandler"/> on the UI thread.
/// </summary>
/// <remarks>
/// Deliveries can arrive before the handlers are registered. Every delivery captures a
/// resolve-then-invoke binding and, while the handler is not available or a backlog exists,
/// is appended to a bounded FIFO queue. A single drain loop dispatches queued items in strict
/// order as soon as each one resolves.
/// </remarks>
internal sealed class ShellMetadataFileSink : IMetadataFileSink
{
    private static readonly ILog Log =
        LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    /// <summary>
    /// When the queue holds this many items, the oldest is dropped to make room, so a burst before
    /// the UI is ready loses its earliest deliveries first.
    /// </summary>
    private const int MaxQueued = 256;

    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(100);
    /// <summary>
    /// With nothing resolving, a warning is logged at most once per interval, never on every poll.
    /// </summary>
    private static readonly TimeSpan StallWarnInterval = TimeSpan.FromSeconds(15);
    private static readonly object Gate = new();
    private static readonly Queue<PendingDelivery> Pending = new();
    /// <summary>
    /// Read and written only under Gate; true while a drain task owns the queue, so at most one
    /// drain loop runs at a time.
    /// </summary>
    private static bool _draining;

    public void AddFiles(IReadOnlyList<StagedFileDto> files)
    {
        if (files.Count == 0)
        {
            return;
        }

        Deliver(
            bind: Bind<Action<IReadOnlyList<StagedFileDto>>>(
                () => ShellServices.AddFilesHandler,
                h => h(files)),
            what: $"{files.Count} file(s)");
    }

    public void AddFileErrors(IReadOnlyList<FailedToken> failures)
    {
        if (failures.Count == 0)
        {
            return;
        }

        // Copies the failures into tuples now, so the queued delivery holds its own list of token
        // and reason pairs.
        var errors = new List<(string Token, string Reason)>(failures.Count);
        foreach (FailedToken f in failures)
        {
            errors.Add((f.Token, f.Reason));
        }

        Deliver(
            bind: Bind<Action<IReadOnlyList<(string Token, string Reason)>>>(
                () => ShellServices.AddFileErrorsHandler,
                h => h(errors)),
            what: $"{errors.Count} error(s)");
    }

    /// <summary>
    /// Captures a resolve-then-invoke binding: the lookup runs each time it is asked, so a later
    /// registration of the handler wins for everything still queued, and a null lookup simply
    /// leaves the item queued.
    /// </summary>
    private static Func<Action?> Bind<THandler>(
        Func<THandler?> lookup,
        Action<THandler> invoke)
        where THandler : class
        => () =>
        {
            THandler? handler = lookup();
            return handler is null ? null : () => invoke(handler);
        };

    /// <summary>
    /// Posts the delivery directly when nothing is queued and the handler is available; otherwise
    /// enqueues it (dropping the OLDEST on cap overflow) and starts a drain task when none is active.
    /// </summary>
    private static void Deliver(Func<Action?> bind, string what)
    {
        Action? inline;
        lock (Gate)
        {
            // Fast path: no backlog and the handler is already registered.
            // While any item is pending this is skipped, so this item queues behind it.
            inline = Pending.Count == 0 ? bind() : null;
            if (inline is null)
            {
                if (Pending.Count == MaxQueued)
                {
                    PendingDelivery dropped = Pending.Dequeue();
                    Log.Error($"[IPC] Delivery queue full ({MaxQueued}); discarding {dropped.What}.");
                }

                Pending.Enqueue(new PendingDelivery(bind, what));

                if (_draining)
                {
                    return; // the running drain loop will pick this up
                }

                // Set inside the lock before the task starts, so a concurrent delivery sees the
                // flag and does not start a second drain.
                _draining = true;
            }
        }

        if (inline is not null)
        {
            // Posted outside the lock; only the queued path needs posting under the lock to keep
            // its order.
            Post(inline, what);
            return;
        }

        _ = Task.Run(Drain);
    }

    /// <summary>
    /// Drains the queue IN ORDER, stopping at the first item whose handler is not yet registered,
    /// and polls until the queue is empty. Items are resolved and posted to the dispatcher inside
    /// the same critical section, so the dispatcher receives posts in the exact resolve order.
    /// </summary>
    private static async Task Drain()
    {
        Stopwatch stalled = Stopwatch.StartNew();
        while (true)
        {
            var ready = new List<(Action Invoke, string What)>();
            int pending;
            lock (Gate)
            {
                while (Pending.Count > 0)
                {
                    PendingDelivery item = Pending.Peek();
                    Action? invoke = item.Resolve();
                    if (invoke is null)
                    {
                        // Stops at the first unresolved item instead of skipping it, so later
                        // deliveries never run before earlier ones.
                        break;
                    }

                    Pending.Dequeue();
                    ready.Add((invoke, item.What));
                }

                pending = Pending.Count;
                if (pending == 0)
                {
                    // Cleared under the same lock that enqueues, so an item added after this point
                    // starts a new drain and is never stranded.
                    _draining = false;
                }

                // Posting while still holding Gate keeps these posts ahead of any inline post from
                // a delivery that finds the queue empty just after.
                foreach ((Action invoke, string what) in ready)
                {
                    Post(invoke, what);
                }
            }

            if (ready.Count > 0)
            {
                ready.Clear();
                // Any progress resets the stall timer, so the warning reflects time without
                // progress and not total time queued.
                stalled.Restart();
            }

            if (pending == 0)
            {
                return;
            }

            if (stalled.Elapsed >= StallWarnInterval)
            {
                stalled.Restart();
                Log.Warn($"[IPC] Bundle not ready; {pending} delivery(ies) still queued.");
            }

            // The loop ends only once the queue is empty; until a handler registers, it polls at
            // this interval.
            await Task.Delay(PollInterval).ConfigureAwait(false);
        }
    }

    private static void Post(Action invoke, string what)
    {
        Dispatcher.UIThread.Post(() =>
        {
            // Exceptions from a handler are logged here so one failed delivery does not escape
            // onto the dispatcher or stop later ones.
            try
            {
                invoke();
            }
            catch (Exception ex)
            {
                Log.Error($"[IPC] Failed to deliver {what} to the bundle", ex);
            }
        });
    }

    private sealed record PendingDelivery(Func<Action?> Resolve, string What);
}
