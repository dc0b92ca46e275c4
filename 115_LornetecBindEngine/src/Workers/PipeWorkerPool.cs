using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Security.Cryptography;
using System.Threading.Channels;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.CompareRunner.Supervision;
using Lornetec.Utilities.NetStandard.Disposable;
using log4net;

namespace Lornetec.Bind.Engine.Workers;

/// <summary>
/// A pool of worker processes, each in its own slot, that talk to the host over a named pipe.
///
/// A slot respawns its worker after every death.  It backs off when its restart history
/// reports a crash loop and stays down after a startup fault.  Workers are watched by
/// heartbeat and are recycled after a number of tasks or past a share of the memory cap.
/// <see cref="Drain"/> takes a worker out of rotation at once and lets its running task
/// finish.
///
/// State writes and snapshots are taken under one <see cref="Lock"/>.  The events are
/// raised outside it, and a subscriber that throws is logged rather than propagated.
/// </summary>
public sealed class PipeWorkerPool : IWorkerPool, IAsyncDisposable
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(PipeWorkerPool));

    /// <summary>
    /// This is the largest due time that Timer accepts, 4294967294 ms; ClampDue keeps deadlines and
    /// graces within it.
    /// </summary>
    private static readonly TimeSpan MaxTimerDue = TimeSpan.FromMilliseconds(uint.MaxValue - 1);

    private readonly PipeWorkerPoolOptions _options;

    private readonly IChildSupervisor _supervisor;

    private readonly CancellationTokenSource _disposeCts = new CancellationTokenSource();

    private readonly Lock _lock = new Lock();

    private readonly List<Slot> _slots = new List<Slot>();

    private readonly List<Task> _slotTasks = new List<Task>();

    private readonly HashSet<string> _suspectTaskIds = new HashSet<string>(StringComparer.Ordinal);

    private readonly SuspendDetector _suspendDetector = new SuspendDetector();

    private readonly Timer _heartbeatTimer;

    /// <summary>
    /// Creates an empty pool; <see cref="StartAsync"/> adds the workers.
    /// </summary>
    public PipeWorkerPool(PipeWorkerPoolOptions options)
    {
        _options = options;

        _supervisor = ChildSupervisor.Create(options.MemoryLimit);

        // The watch ticks four times per heartbeat interval, but never faster than every 50 ms. A
        // 2 s interval gives 500 ms; 100 ms gives 50 ms.
        var tick = TimeSpan.FromMilliseconds(Math.Max(50, options.HeartbeatInterval.TotalMilliseconds / 4.0));
        _heartbeatTimer = new Timer(OnTick, null, tick, tick);
    }

    /// <summary>
    /// A worker changed state or reported a heartbeat.
    /// </summary>
    public event Action<WorkerInfo>? WorkerChanged;

    /// <summary>
    /// A worker died unexpectedly or got stuck; carries its exit classification and the
    /// tasks it held.
    /// </summary>
    public event Action<WorkerCrash>? WorkerCrashed;

    /// <summary>
    /// The version report of the most recently accepted worker, or <see langword="null"/>
    /// before the first one.
    /// </summary>
    public Hello? Hello { get; private set; }

    /// <summary>
    /// A snapshot of every slot.
    /// </summary>
    public IReadOnlyList<WorkerInfo> Workers
    {
        get
        {
            using (_lock.EnterScope())
            {
                return _slots.Select(Describe).ToList();
            }
        }
    }

    /// <summary>
    /// Adds <paramref name="count"/> more workers.  The first two start together; each
    /// further one is started once the ones before it are ready.
    /// </summary>
    public async Task StartAsync(int count, CancellationToken ct)
    {
        Slot[] slots;
        using (_lock.EnterScope())
        {
            // New ids continue from the current count. Slots are only appended, so an id's value
            // is always its index, and SlotOf relies on that.
            slots = Enumerable.Range(_slots.Count, count).Select(i => new Slot(new WorkerId(i))).ToArray();
            _slots.AddRange(slots);
        }

        for (var i = 0; i < slots.Length; i++)
        {
            var slot = slots[i];
            // CancellationToken.None makes the slot loop start even if ct is already cancelled; ct
            // only limits how long StartAsync waits.
            var task = Task.Run(() => RunSlotAsync(slot), CancellationToken.None);
            using (_lock.EnterScope())
            {
                _slotTasks.Add(task);
            }

            // The wait is skipped only for the first of several slots, so slots 0 and 1 start
            // together. With count 3, i = 1 waits for slots 0 and 1, and i = 2 waits for slots 0
            // to 2. With count 1 it waits for slot 0.
            if (i != 0 || slots.Length <= 1)
            {
                // Ready is also set after every incarnation ends, so a worker that never activates
                // cannot hold this wait forever. ct cancels only the wait; the slots keep running.
                await Task.WhenAll(slots.Take(i + 1).Select(s => s.Ready.Task)).WaitAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }

    /// <summary>
    /// Takes a worker out of rotation without waiting for its task; it shuts down once idle.
    /// </summary>
    public Task Drain(WorkerId id)
    {
        Incarnation? inc;
        using (_lock.EnterScope())
        {
            var s = SlotOf(id);
            inc = s?.Current;
            // Only an active worker can be drained. Starting, warming, retiring and ended workers
            // are left as they are.
            if (s == null || inc == null || s.State != WorkerState.Active)
            {
                return Task.CompletedTask;
            }

            s.State = WorkerState.Retiring;
        }

        RaiseChanged(inc.Slot);
        _ = SendAsync(inc, new WireMessage
        {
            Drain = true,
        });
        // When no task is running, shutdown goes out at once.
        RetireIfIdle(inc);

        return Task.CompletedTask;
    }

    /// <summary>
    /// Stops a worker now; the returned task completes when it has ended.
    /// </summary>
    public Task Kill(WorkerId id)
    {
        Incarnation? inc;
        using (_lock.EnterScope())
        {
            inc = SlotOf(id)?.Current;
        }

        if (inc == null)
        {
            return Task.CompletedTask;
        }

        EndIncarnation(inc, "workerCrashed", quiet: false, "killed by the dispatcher", killNow: true);

        // Ended completes only after the background reap in EndIncarnation.
        return inc.Ended.Task;
    }

    /// <summary>
    /// Runs <paramref name="spec"/> on <paramref name="worker"/>, which must be active, and
    /// yields its events as they arrive.  A cancel sent after the deadline passed without
    /// progress is reported as a timeout, and completed outputs are verified before they
    /// are passed on.
    /// </summary>
    public async IAsyncEnumerable<TaskEvent> RunAsync(WorkerId worker, TaskSpec spec, [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
    {
        // The call is registered before the submit is sent, so a reply that comes back at once
        // finds its waiter.
        var (inc, call) = Register(worker, spec);
        if (inc == null || call == null)
        {
            yield return new TaskEvent.Failed(spec.TaskId, "workerUnavailable", retryable: true, $"{worker} is not ready");

            yield break;
        }

        // Cancellation is checked after registering, so the waiter must be removed by hand.
        // TasksRun is not counted for this call.
        if (ct.IsCancellationRequested)
        {
            inc.Pending.TryRemove(spec.TaskId, out _);
            call.Dispose();
            RetireIfIdle(inc);

            yield return new TaskEvent.Failed(spec.TaskId, "cancelled", retryable: false, "cancelled before submit");

            yield break;
        }

        await SendAsync(inc, new WireMessage
        {
            Submit = spec,
        }).ConfigureAwait(continueOnCapturedContext: false);

        // If ct was cancelled after the check above, Register runs CancelCall at once on this
        // thread.
        using var registration = ct.Register(() => CancelCall(inc, call, deadline: false));
        using var deadlineTimer = new Timer(_ => CancelCall(inc, call, deadline: true), null, ClampDue(spec.Deadline), Timeout.InfiniteTimeSpan);

        try
        {
            await foreach (var item in call.Events.Reader.ReadAllAsync(CancellationToken.None).ConfigureAwait(continueOnCapturedContext: false))
            {
                // Each progress event restarts the deadline, so the deadline is a window without
                // progress, not a total run time. Once the call has timed out, a late progress
                // event no longer revives it.
                if (item is TaskEvent.Progress && !call.TimedOut)
                {
                    deadlineTimer.Change(ClampDue(spec.Deadline), Timeout.InfiniteTimeSpan);
                }

                // When the deadline timer sent the cancel, the worker's "cancelled" reply is
                // reported as a retryable timeout instead.
                yield return item switch
                {
                    TaskEvent.Failed failed when failed.ErrorKey == "cancelled" && call.TimedOut => failed with
                    {
                        ErrorKey = "timeout",
                        Retryable = true,
                        Details = $"no progress for its {spec.Deadline} deadline"
                    },
                    TaskEvent.Completed completed => VerifyOutputs(spec, completed),
                    _ => item,
                };
            }
        }
        finally
        {
            // This succeeds only when no final event arrived, for example when the consumer stops
            // enumerating early. Only then is the worker told to cancel.
            if (call.TryComplete(new TaskEvent.Failed(spec.TaskId, "cancelled", retryable: false, "abandoned")))
            {
                _ = SendAsync(inc, new WireMessage
                {
                    Cancel = spec.TaskId,
                });
            }

            call.Dispose();
            // Unregister runs for every submitted call, whatever its outcome, so failed and
            // abandoned calls also count toward RecycleAfterTasks.
            Unregister(inc, spec.TaskId);
        }
    }

    /// <summary>
    /// Stops everything: stops respawning and the heartbeat watch, ends every worker and
    /// waits up to ten seconds for the slots to stop.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        if (!_disposeCts.IsCancellationRequested)
        {
            await _disposeCts.CancelAsync().ConfigureAwait(continueOnCapturedContext: false);
        }

        // Timer.DisposeAsync waits for a running tick, so no heartbeat check races the shutdown
        // below.
        await _heartbeatTimer.DisposeAsync().ConfigureAwait(continueOnCapturedContext: false);

        List<Incarnation> incs;
        Task[] array;
        using (_lock.EnterScope())
        {
            incs = _slots.Select(s => s.Current).OfType<Incarnation>().ToList();
            array = _slotTasks.ToArray();
        }

        foreach (var item in incs)
        {
            // Quiet ends mark the slots Stopped and raise no crash events; pending calls fail as
            // workerUnavailable.
            EndIncarnation(item, "workerUnavailable", quiet: true, "pool disposed");
        }

        try
        {
            await Task.WhenAll(array).WaitAsync(TimeSpan.FromSeconds(10.0)).ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (TimeoutException)
        {
            Log.Warn("Worker slots did not stop within 10 s of dispose");
        }

        _supervisor.Dispose();
    }

    /// <summary>
    /// Keeps a slot's worker alive until the pool is disposed or the slot faults at startup,
    /// pausing between respawns while the restart history reports a crash loop.
    /// </summary>
    private async Task RunSlotAsync(Slot slot)
    {
        while (!_disposeCts.IsCancellationRequested)
        {
            var end = await RunIncarnationAsync(slot).ConfigureAwait(continueOnCapturedContext: false);
            // This is set after every end, so StartAsync's wait also finishes for a slot that
            // never became active.
            slot.Ready.TrySetResult();
            if (_disposeCts.IsCancellationRequested || slot.Faulted)
            {
                return;
            }

            // Only Failure advances the restart history and can pause. Quiet and SuspectCrash ends
            // respawn with no delay.
            var (delay, looping) = end == WorkerEnd.Failure ? slot.Restarts.Failed(null) : (TimeSpan.Zero, false);
            if (looping)
            {
                using (_lock.EnterScope())
                {
                    // This fault is cleared when the next incarnation starts.
                    slot.Fault = "crashLoop: " + slot.LastDeath;
                }

                Log.Warn($"Worker {slot.Id} is crash-looping ({slot.LastDeath}); pausing respawn for {delay}");
                RaiseChanged(slot);
            }

            try
            {
                await Task.Delay(delay, _disposeCts.Token).ConfigureAwait(continueOnCapturedContext: false);
            }
            catch (OperationCanceledException)
            {
                return;
            }
        }
    }

    /// <summary>
    /// One life of a worker: spawn it, authenticate its hello, wait for its warm-up and
    /// then read its messages until it ends.  Every death goes through
    /// <see cref="EndIncarnation"/>, whose result this returns.
    /// </summary>
    private async Task<WorkerEnd> RunIncarnationAsync(Slot slot)
    {
        var inc = new Incarnation(slot);
        using (_lock.EnterScope())
        {
            // Current is set before the spawn so Kill and dispose can reach a worker that is still
            // starting.
            slot.Current = inc;
            slot.State = WorkerState.Starting;
            slot.Fault = null;
        }

        RaiseChanged(slot);

        try
        {
            var workerPipe = await SpawnAsync(inc).ConfigureAwait(continueOnCapturedContext: false);
            // A null result means SpawnAsync has already ended the incarnation; its end result
            // comes from Ended.
            if (workerPipe == null)
            {
                return await inc.Ended.Task.ConfigureAwait(continueOnCapturedContext: false);
            }

            inc.Pipe = workerPipe;

            var first = await ReceiveWithinAsync(inc, "hello", 64 * 1024, _options.StartTimeout).ConfigureAwait(continueOnCapturedContext: false);
            if (first == null)
            {
                return await inc.Ended.Task.ConfigureAwait(continueOnCapturedContext: false);
            }

            // A startup fault stops the slot for good; RunSlotAsync does not respawn it.
            var fault = StartupFault(first, inc.Secret, _options.ExpectedVersion);
            if (fault != null)
            {
                return await FaultStartupAsync(inc, fault).ConfigureAwait(continueOnCapturedContext: false);
            }

            Hello = first.Hello;
            SetState(inc, WorkerState.Warming);

            var warm = await ReceiveWithinAsync(inc, "warm-up", 16 * 1024 * 1024, _options.WarmUpTimeout).ConfigureAwait(continueOnCapturedContext: false);
            // A null warm-up has already ended the worker. Awaiting Ended first lets the fault
            // name the LastDeath that the reap recorded.
            if (warm?.Heartbeat == null)
            {
                if (warm == null)
                {
                    await inc.Ended.Task.ConfigureAwait(continueOnCapturedContext: false);
                }

                return await FaultStartupAsync(inc, "warmUpFailed: " + (warm == null ? slot.LastDeath : "first message after hello was not a heartbeat")).ConfigureAwait(continueOnCapturedContext: false);
            }

            OnMessage(inc, warm);
            SetState(inc, WorkerState.Active);
            slot.Ready.TrySetResult();

            while (!inc.IsEnded)
            {
                var message = await workerPipe.ReceiveMessageAsync(16 * 1024 * 1024, inc.Cancellation.Token).ConfigureAwait(continueOnCapturedContext: false);
                OnMessage(inc, message);
            }
        }
        catch (Exception e)
        {
            // A lost pipe after shutdown was sent is expected and so stays quiet. An IOException
            // is reaped with the dying grace, so the process can exit and show its code; any other
            // exception kills at once.
            EndIncarnation(inc, "workerCrashed", inc.ShutdownSent, "task pipe lost (" + e.GetType().Name + ")", e is not System.IO.IOException);
        }

        return await inc.Ended.Task.ConfigureAwait(continueOnCapturedContext: false);
    }

    /// <summary>
    /// Marks the slot as faulted, so it is not respawned, and ends its worker.
    /// </summary>
    private async Task<WorkerEnd> FaultStartupAsync(Incarnation inc, string fault)
    {
        using (_lock.EnterScope())
        {
            inc.Slot.Faulted = true;
            inc.Slot.Fault = fault;
        }

        Log.Error($"Worker {inc.Slot.Id} startup fault: {fault}");

        EndIncarnation(inc, "workerUnavailable", quiet: false, fault, killNow: true);

        await inc.Ended.Task.ConfigureAwait(continueOnCapturedContext: false);
        RaiseChanged(inc.Slot);

        return WorkerEnd.Failure;
    }

    /// <summary>
    /// Starts a worker process with a fresh secret and waits for it to connect to its task
    /// pipe.  <see langword="null"/> when it could not be started or did not connect in time.
    /// </summary>
    private async Task<WorkerPipe?> SpawnAsync(Incarnation inc)
    {
        // Every spawn gets a fresh 32-byte secret. The worker must return it, base64-encoded, as
        // the Auth of its hello.
        var secret = RandomNumberGenerator.GetBytes(32);

        inc.Secret = Convert.ToBase64String(secret);

        var pipeName = WorkerPipe.NewName();
        // Accepting starts before the process does, so the worker cannot try to connect before the
        // pipe is listening.
        var accept = WorkerPipe.AcceptAsync(pipeName, inc.Cancellation.Token);

        try
        {
            var watchdog = _supervisor.ReserveWatchdog(Task.FromResult((ReadOnlyMemory<byte>)secret));
            var executable = System.IO.Path.GetFullPath(_options.WorkerPath);
            var list = new List<string>
            {
                "--watchdog-pipe",
                watchdog,
                "--task-pipe",
                pipeName,
                "--heartbeat-ms",
                ((int)_options.HeartbeatInterval.TotalMilliseconds).ToString(CultureInfo.InvariantCulture),
                "--memory-limit",
                _options.MemoryLimit.ToString(CultureInfo.InvariantCulture),
            };

            var warmUpFixture = _options.WarmUpFixture;
            if (warmUpFixture != null)
            {
                list.AddRange(["--warmup-fixture", warmUpFixture]);
            }

            var scratchRoot = _options.ScratchRoot;
            if (scratchRoot != null)
            {
                list.AddRange(["--scratch-root", scratchRoot]);
            }

            // The start is counted before the process starts, so a start that throws is counted
            // too.
            inc.Slot.Restarts.Started();
            var process = _supervisor.Start(executable, System.IO.Path.GetDirectoryName(executable), list, watchdog);
            inc.Process = process;
            process.Exited += (_, _) => EndIncarnation(inc, "workerCrashed", inc.ShutdownSent, "worker exited");
            // The incarnation may have ended while it was spawning, for example through Kill or
            // dispose. When that happens, EndIncarnation may have found no process to reap, so the
            // new process is killed here.
            if (inc.IsEnded)
            {
                WorkerExit.KillQuietly(process);
            }

            // An exit before the Exited handler was attached is caught here.
            if (process.HasExited)
            {
                EndIncarnation(inc, "workerCrashed", quiet: false, "worker exited at spawn");
            }
        }
        catch (Exception e)
        {
            EndIncarnation(inc, "workerUnavailable", quiet: false, $"spawn failed: {e.GetType().Name} 0x{e.HResult:X8}");

            return null;
        }

        // When the incarnation ends, its token cancels the delay. The EndIncarnation below then
        // returns at TryEnd.
        var task = await Task.WhenAny(accept, inc.Ended.Task, Task.Delay(_options.StartTimeout, inc.Cancellation.Token)).ConfigureAwait(continueOnCapturedContext: false);

        // Only a completed and successful accept counts; a faulted accept is treated like a
        // timeout.
        if (task == accept && accept.IsCompletedSuccessfully)
        {
            return accept.Result;
        }

        EndIncarnation(inc, "workerCrashed", quiet: false, "no connection within the start timeout", killNow: true);

        return null;
    }

    /// <summary>
    /// Reads one message within <paramref name="within"/>; ends the worker and returns
    /// <see langword="null"/> when none comes.
    /// </summary>
    private async Task<WireMessage?> ReceiveWithinAsync(Incarnation inc, string what, int maxBytes, TimeSpan within)
    {
        using var timeout = CancellationTokenSource.CreateLinkedTokenSource(inc.Cancellation.Token);
        timeout.CancelAfter(within);

        try
        {
            return await inc.Pipe!.ReceiveMessageAsync(maxBytes, timeout.Token).ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (Exception e)
        {
            // A timeout or other non-IO failure kills at once; a broken pipe gets the dying grace.
            EndIncarnation(inc, "workerCrashed", quiet: false, $"no {what} ({e.GetType().Name})", e is not System.IO.IOException);

            return null;
        }
    }

    /// <summary>The heartbeat timer's tick.</summary>
    private void OnTick(object? state)
    {
        CheckHeartbeats();
    }

    /// <returns>
    /// <see langword="null"/> when the worker may activate, naming the fault otherwise.
    /// The hello must carry the spawn secret, compared in constant time, and report the
    /// expected protocol and worker version.
    /// </returns>
    internal static string? StartupFault(WireMessage first, string secret, string expectedVersion)
    {
        var hello = first.Hello;
        if (hello == null)
        {
            return "protocol: first message was not hello";
        }

        // The buffer is exactly the secret's length. A longer Auth fails to decode into it, and a
        // shorter one fails the bytesWritten check, so FixedTimeEquals only ever compares equal
        // lengths.
        var num2 = Convert.FromBase64String(secret);
        var array = new byte[num2.Length];
        if (first.Auth == null || !Convert.TryFromBase64String(first.Auth, array, out var bytesWritten) || bytesWritten != num2.Length || !CryptographicOperations.FixedTimeEquals(array, num2))
        {
            return "authFailed: hello did not carry the spawn secret";
        }

        if (hello.Protocol != 1)
        {
            return $"versionMismatch: protocol {hello.Protocol}, app expects {1}";
        }

        if (hello.WorkerVersion != expectedVersion)
        {
            return "versionMismatch: worker " + hello.WorkerVersion + ", app " + expectedVersion;
        }

        return null;
    }

    /// <summary>
    /// Holds a completed task's outputs accountable before they travel: each must sit
    /// inside the task's own <c>outDir</c> and its bytes must hash to the digest the
    /// worker reported.
    /// </summary>
    /// <remarks>
    /// A task that names no <c>outDir</c> may carry no outputs, and one whose outputs
    /// cannot be verified is turned into a retryable failure.
    /// </remarks>
    internal static TaskEvent VerifyOutputs(TaskSpec spec, TaskEvent.Completed completed)
    {
        try
        {
            // Null outputs count as none, and a completion with no outputs passes even without an
            // outDir.
            var outputs = completed.Outputs ?? Array.Empty<TaskOutput>();
            if (outputs.Length == 0)
            {
                return completed;
            }

            if (!spec.Options.TryGetValue("outDir", out var value))
            {
                return Refuse("outputs from a task with no outDir");
            }

            foreach (var taskOutput in outputs)
            {
                // Containment is checked before the file is opened, so nothing outside outDir is
                // read for hashing.
                var text = OutsideFault(value, taskOutput.TempPath);
                if (text != null)
                {
                    return Refuse(text);
                }

                var path = System.IO.Path.GetFullPath(taskOutput.TempPath);
                string text2;
                try
                {
                    using var stream = System.IO.File.OpenRead(path);
                    text2 = Sha256Hex.Of(stream);
                }
                catch (Exception e) when (e is System.IO.IOException || e is UnauthorizedAccessException)
                {
                    return Refuse($"output {System.IO.Path.GetFileName(path)} unreadable ({e.GetType().Name})");
                }

                // Exact string equality means the worker must report the digest in the same form
                // that Sha256Hex.Of produces.
                if (text2 != taskOutput.Hash)
                {
                    return Refuse($"output {System.IO.Path.GetFileName(path)} hash {text2}, worker said {taskOutput.Hash}");
                }
            }

            return completed;
        }
        catch (Exception e)
        {
            return Refuse($"outputs unverifiable ({e.GetType().Name}: {e.Message})");
        }

        TaskEvent.Failed Refuse(string why) => new TaskEvent.Failed(completed.TaskId, "workerCrashed", retryable: true, why);
    }

    /// <returns>
    /// <see langword="null"/> when <c>path</c> lies inside <c>outDir</c>, naming the
    /// fault otherwise.  The containment is tested on the full paths, ordinally on Linux
    /// and ignoring case elsewhere; the file and every directory between it and
    /// <c>outDir</c> must not be a reparse point, so a junction or link planted below the
    /// task directory cannot lead its bytes outside it.
    /// </returns>
    internal static string? OutsideFault(string outDir, string path)
    {
        // The trailing separator keeps a sibling from matching. For outDir "/tmp/out",
        // "/tmp/output/a" fails the prefix test, and so does outDir itself.
        var str = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(outDir)) + System.IO.Path.DirectorySeparatorChar;
        var stringComparison = System.OperatingSystem.IsLinux() ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
        path = System.IO.Path.GetFullPath(path);
        if (!path.StartsWith(str, stringComparison))
        {
            return "output " + path + " outside " + str;
        }

        // This walks from the file up to, but not including, outDir. For "/tmp/out/a/b.pdf" it
        // checks "/tmp/out/a/b.pdf" and then "/tmp/out/a". GetAttributes throws for a missing
        // file, which VerifyOutputs turns into a refusal.
        for (var fulls = path; fulls.Length > str.Length; fulls = System.IO.Path.GetDirectoryName(fulls)!)
        {
            if (System.IO.File.GetAttributes(fulls).HasFlag(System.IO.FileAttributes.ReparsePoint))
            {
                return "output " + path + " passes through a link at " + fulls;
            }
        }

        return null;
    }

    /// <summary>
    /// Records one wire message from the worker.
    /// </summary>
    private void OnMessage(Incarnation inc, WireMessage wireMessage)
    {
        // Task events also count as signs of life for the heartbeat watch.
        if (wireMessage.AsTaskEvent() is TaskEvent taskEvent)
        {
            PendingCall? value;
            using (_lock.EnterScope())
            {
                inc.LastSeen = AwakeClock.Now;
            }

            // Events for task ids that have no waiter, including finished ones, are dropped.
            if (!inc.Pending.TryGetValue(taskEvent.TaskId, out value))
            {
                return;
            }

            if (taskEvent is TaskEvent.Progress vals)
            {
                value.Report(vals);
            }
            else
            {
                value.TryComplete(taskEvent);
            }

            return;
        }

        if (wireMessage.Heartbeat is Heartbeat heartbeat)
        {
            // Memory stays 0 when the process is unknown or its usage cannot be read.
            long num = 0L;
            try
            {
                var process = inc.Process;
                if (process != null)
                {
                    num = (long)ChildMemory.Usage(process);
                }
            }
            catch (Exception e) when (e is InvalidOperationException || e is System.ComponentModel.Win32Exception)
            {
            }

            using (_lock.EnterScope())
            {
                inc.LastSeen = AwakeClock.Now;
                inc.WarmModels = heartbeat.WarmModels ?? Array.Empty<string>();
                inc.MemoryBytes = num;
            }

            RaiseChanged(inc.Slot);
        }
    }

    /// <summary>
    /// Registers a call before its message leaves, so a reply that comes quickly back
    /// finds its waiter.  <see langword="null"/> when the worker is not active or the id is taken.
    /// </summary>
    private (Incarnation?, PendingCall?) Register(WorkerId a, TaskSpec b)
    {
        using (_lock.EnterScope())
        {
            var s = SlotOf(a);
            var inc = s?.Current;
            if (inc == null || inc.IsEnded || s!.State != WorkerState.Active)
            {
                return (null, null);
            }

            var call = new PendingCall(b.TaskId);
            // A task id that is already running on this worker is refused, and the caller gets
            // workerUnavailable.
            if (!inc.Pending.TryAdd(b.TaskId, call))
            {
                return (null, null);
            }

            return (inc, call);
        }
    }

    /// <summary>
    /// Asks the worker to cancel a call.  If the call has not ended after the grace, it is
    /// failed and the worker is retired and killed once idle.
    /// </summary>
    private void CancelCall(Incarnation inc, PendingCall waiter, bool deadline)
    {
        if (waiter.IsCompleted)
        {
            return;
        }

        if (deadline)
        {
            // TimedOut is set before the cancel is sent, so the worker's "cancelled" reply is
            // already rewritten as a timeout.
            waiter.TimedOut = true;
        }

        _ = SendAsync(inc, new WireMessage
        {
            Cancel = waiter.TaskId,
        });

        // Only the first AfterGrace arms a timer. If both ct and the deadline cancel, the first
        // one's grace and deadline flag decide the outcome.
        waiter.AfterGrace(_options.CancelGrace, delegate
        {
            var taskEvent = deadline ? new TaskEvent.Failed(waiter.TaskId, "timeout", retryable: true, "ignored cancel after its deadline") : new TaskEvent.Failed(waiter.TaskId, "cancelled", retryable: false, "ignored cancel");
            // The worker answered within the grace, so it is neither failed nor killed.
            if (!waiter.TryComplete(taskEvent))
            {
                return;
            }

            using (_lock.EnterScope())
            {
                // A worker that ignored a cancel is killed once idle rather than shut down. The
                // completed call stays in Pending until RunAsync unregisters it.
                inc.KillPending = true;
                if (inc.Slot.Current == inc && inc.Slot.State == WorkerState.Active)
                {
                    inc.Slot.State = WorkerState.Retiring;
                }
            }

            RaiseChanged(inc.Slot);
            RetireIfIdle(inc);
        });
    }

    /// <summary>
    /// Removes a waiter and retires the worker once it has run enough tasks or uses more
    /// than its share of the memory cap.
    /// </summary>
    private void Unregister(Incarnation inc, string taskId)
    {
        // The waiter is removed first so the RetireIfIdle call below can see the worker as idle.
        inc.Pending.TryRemove(taskId, out _);

        var flag = false;
        using (_lock.EnterScope())
        {
            inc.TasksRun++;
            // MemoryBytes comes from the last heartbeat. With a fraction of 0.8 and a 4 GiB cap,
            // the worker recycles above 3.2 GiB.
            var overCap = inc.MemoryBytes > _options.RecycleAtFractionOfCap * _options.MemoryLimit;
            if (inc.Slot.Current == inc && inc.Slot.State == WorkerState.Active && (inc.TasksRun >= _options.RecycleAfterTasks || overCap))
            {
                inc.Slot.State = WorkerState.Retiring;
                flag = true;
            }
        }

        if (flag)
        {
            RaiseChanged(inc.Slot);
        }

        RetireIfIdle(inc);
    }

    /// <summary>
    /// Once nothing is running on a worker, kills it if a cancel was ignored, or sends a
    /// retiring worker shutdown and ends it if it has not exited five seconds later.
    /// </summary>
    private void RetireIfIdle(Incarnation inc)
    {
        bool kill;
        bool shutdown;
        using (_lock.EnterScope())
        {
            // An ended worker or one with calls still pending is left alone.
            var idle = !inc.IsEnded && inc.Pending.IsEmpty;
            kill = idle && inc.KillPending;
            // ShutdownSent makes sure an incarnation gets only one shutdown message and one
            // five-second timer.
            shutdown = idle && !kill && inc.Slot.State == WorkerState.Retiring && !inc.ShutdownSent;
            if (shutdown)
            {
                inc.ShutdownSent = true;
            }
        }

        if (kill)
        {
            EndIncarnation(inc, "workerCrashed", quiet: true, "killed after an ignored cancel");
        }

        if (!shutdown)
        {
            return;
        }

        _ = SendAsync(inc, new WireMessage
        {
            Shutdown = true,
        });
        // If the worker exits within five seconds, it has already ended and this call returns at
        // TryEnd.
        Task.Delay(TimeSpan.FromSeconds(5)).ContinueWith(_ => EndIncarnation(inc, "workerCrashed", quiet: true, "no exit after shutdown"), TaskScheduler.Default);
    }

    /// <summary>
    /// Ends every active or retiring worker that missed its heartbeats.  Right after the
    /// machine resumed from a suspend, the clocks are reset instead.
    /// </summary>
    private void CheckHeartbeats()
    {
        var now = AwakeClock.Now;
        // While the suspend detector reports its grace, the heartbeat clocks are reset instead of
        // checked, so time spent suspended never counts as missed heartbeats.
        var suspended = _suspendDetector.InGrace(now, DateTime.UtcNow);
        // For example, a 1 s interval with 3 missed heartbeats gives a 3 s limit.
        var limit = _options.HeartbeatInterval * (double)_options.MissedHeartbeats;
        List<Incarnation> hung;
        using (_lock.EnterScope())
        {
            // Starting and warming workers are not watched here; their start and warm-up timeouts
            // cover them.
            var watched = _slots
                .Where(s => s.State is WorkerState.Active or WorkerState.Retiring)
                .Select(s => s.Current)
                .OfType<Incarnation>()
                .Where(i => !i.IsEnded)
                .ToList();
            if (suspended)
            {
                foreach (var inc in watched)
                {
                    inc.LastSeen = now;
                }

                return;
            }

            hung = watched.Where(i => now - i.LastSeen > limit).ToList();
        }

        foreach (var inc in hung)
        {
            // The stuck value "hang" makes EndIncarnation raise WorkerCrashed for this death.
            EndIncarnation(inc, "timeout", quiet: false, $"hung: no heartbeat for {limit.TotalSeconds:0.#} s", killNow: true, stuck: "hang");
        }
    }

    /// <summary>
    /// Sends one message; a failed write ends the worker.
    /// </summary>
    private async Task SendAsync(Incarnation inc, WireMessage message)
    {
        var pipe = inc.Pipe;
        if (pipe == null || inc.IsEnded)
        {
            return;
        }

        try
        {
            await pipe.SendMessageAsync(message).ConfigureAwait(continueOnCapturedContext: false);
        }
        catch (Exception ex)
        {
            EndIncarnation(inc, "workerCrashed", inc.ShutdownSent, "task pipe write failed (" + ex.GetType().Name + ")");
        }
    }

    /// <summary>
    /// Ends a worker once: reaps its process, fails its pending calls, reports an
    /// unexplained or stuck death to <see cref="WorkerCrashed"/> and completes
    /// <see cref="Incarnation.Ended"/>.  A task that was pending in an earlier suspect
    /// crash as well makes this one a <see cref="WorkerEnd.SuspectCrash"/>.
    /// </summary>
    private void EndIncarnation(Incarnation inc, string reason, bool quiet, string details, bool killNow = false, string? stuck = null)
    {
        // TryEnd lets only the first caller through, so a worker ends once. Later calls return
        // here, and their reason and details are dropped.
        if (!inc.TryEnd())
        {
            return;
        }

        using (_lock.EnterScope())
        {
            // The state is written only while this incarnation still owns the slot.
            if (inc.Slot.Current == inc)
            {
                inc.Slot.State = quiet ? WorkerState.Stopped : WorkerState.Crashed;
            }
        }

        RaiseChanged(inc.Slot);

        // Reaping can wait for the dying grace, so it runs off the caller's thread. Callers
        // include the Exited handler, timer callbacks and the read loop.
        _ = Task.Run(async () =>
        {
            var process = inc.Process;
            var (why, kind, suspect) = process != null
                ? await WorkerExit.ReapAsync(process, details, reason, quiet || killNow ? TimeSpan.Zero : WorkerExit.DyingGrace).ConfigureAwait(continueOnCapturedContext: false)
                : (details, reason, false);

            // The token is cancelled after the reap. This stops the read loop and any pending
            // timeouts for this incarnation.
            inc.Cancellation.Cancel();
            ((DisposableBase?)inc.Pipe)?.Dispose();

            var pending = inc.Pending.Values.ToList();

            // Only unexpected deaths that the reap marks suspect are reported, and a memory-cap
            // kill is not.
            var unexplained = !quiet && !killNow && suspect && kind != "memoryCap";
            if (stuck == null)
            {
                // An unexpected death that is not suspect, and that has a process, is reported as
                // a broken pipe.
                stuck = !quiet && !killNow && !suspect && inc.Process != null ? "pipeBroken" : null;
            }

            if (unexplained || stuck != null)
            {
                var code = WorkerExit.CodeOf(inc.Process);
                // The crash event is raised only when an exit code can be read.
                if (code.HasValue)
                {
                    RaiseCrashed(new WorkerCrash(inc.Slot.Id, WorkerExit.Classify(code.GetValueOrDefault()), pending.Select(r => r.TaskId).Order(StringComparer.Ordinal).ToArray(), Stopwatch.GetElapsedTime(inc.StartedAt), stuck));
                }
            }

            var end = quiet ? WorkerEnd.Quiet : WorkerEnd.Failure;
            using (_lock.EnterScope())
            {
                // Select is forced by ToList so every pending id is added, with no stop at the
                // first repeat. A false from Add means that task was also pending in an earlier
                // suspect crash, and this end becomes SuspectCrash. RunSlotAsync respawns after a
                // SuspectCrash with no backoff, because only Failure feeds the restart history.
                if (suspect && (kind == "workerCrashed" || kind == "memoryCap") && pending.Count > 0 && pending.Select(r => _suspectTaskIds.Add(r.TaskId)).ToList().Contains(false))
                {
                    end = WorkerEnd.SuspectCrash;
                }

                // LastDeath is set before Ended completes, so startup code awaiting Ended can read
                // it.
                inc.Slot.LastDeath = why;
            }

            foreach (var call in pending)
            {
                call.TryComplete(new TaskEvent.Failed(call.TaskId, kind, retryable: true, why));
            }

            if (!quiet)
            {
                Log.Warn($"Worker {inc.Slot.Id} lost: {why}");
            }

            RaiseChanged(inc.Slot);
            // This completes last, so anyone awaiting the end sees the final state, LastDeath and
            // the failed calls.
            inc.Ended.TrySetResult(end);
        });
    }

    /// <summary>
    /// Delivers a death that is otherwise told only to the pending callers.
    /// </summary>
    private void RaiseCrashed(WorkerCrash a)
    {
        try
        {
            WorkerCrashed?.Invoke(a);
        }
        catch (Exception exception)
        {
            Log.Error(string.Format("A WorkerCrashed subscriber threw for {0}\n{1}", a.Id, FailureCause.Of(exception)));
        }
    }

    private void RaiseChanged(Slot s)
    {
        WorkerInfo workerInfo;
        using (_lock.EnterScope())
        {
            workerInfo = Describe(s);
        }

        try
        {
            WorkerChanged?.Invoke(workerInfo);
        }
        catch (Exception exception)
        {
            Log.Error($"A WorkerChanged subscriber threw for {s.Id}\n{FailureCause.Of(exception)}");
        }
    }

    private void SetState(Incarnation inc, WorkerState state)
    {
        using (_lock.EnterScope())
        {
            // Updates from an ended or replaced incarnation are ignored.
            if (inc.IsEnded || inc.Slot.Current != inc)
            {
                return;
            }

            inc.Slot.State = state;
            inc.LastSeen = AwakeClock.Now;
        }

        RaiseChanged(inc.Slot);
    }

    private static WorkerInfo Describe(Slot s)
    {
        var inc = s.Current;
        var id = s.Id;
        var state = s.State;
        var num = inc?.MemoryBytes ?? 0;
        var array = inc?.WarmModels;
        if (array == null)
        {
            array = Array.Empty<string>();
        }

        var array2 = inc?.Pending.Keys.Order(StringComparer.Ordinal).ToArray();
        if (array2 == null)
        {
            array2 = Array.Empty<string>();
        }

        return new WorkerInfo(id, state, num, array, array2, s.Fault);
    }

    private Slot? SlotOf(WorkerId a)
    {
        if (a.Value >= 0 && a.Value < _slots.Count)
        {
            return _slots[a.Value];
        }

        return null;
    }

    /// <summary>
    /// Clamps into the range <see cref="Timer"/> accepts.
    /// </summary>
    private static TimeSpan ClampDue(TimeSpan timeSpan)
    {
        if (timeSpan < TimeSpan.Zero)
        {
            return TimeSpan.Zero;
        }

        if (timeSpan > MaxTimerDue)
        {
            return MaxTimerDue;
        }

        return timeSpan;
    }

    /// <summary>
    /// One place in the pool; holds one worker at a time.
    /// </summary>
    private sealed class Slot
    {
        public Slot(WorkerId id)
        {
            Id = id;
        }

        public WorkerId Id { get; }

        public WorkerState State { get; set; }

        public string? Fault { get; set; }

        public bool Faulted { get; set; }

        public string? LastDeath { get; set; }

        public Incarnation? Current { get; set; }

        public RestartHistory Restarts { get; } = new RestartHistory(null);

        public TaskCompletionSource Ready { get; } = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
    }

    /// <summary>
    /// One spawned worker process and its pipe.
    /// </summary>
    private sealed class Incarnation
    {
        private int _ended;

        public Incarnation(Slot slot)
        {
            Slot = slot;
        }

        public Slot Slot { get; }

        public long StartedAt { get; } = Stopwatch.GetTimestamp();

        public CancellationTokenSource Cancellation { get; } = new CancellationTokenSource();

        public TaskCompletionSource<WorkerEnd> Ended { get; } = new TaskCompletionSource<WorkerEnd>(TaskCreationOptions.RunContinuationsAsynchronously);

        public ConcurrentDictionary<string, PendingCall> Pending { get; } = new ConcurrentDictionary<string, PendingCall>(StringComparer.Ordinal);

        public string Secret { get; set; } = "";

        public Process? Process { get; set; }

        public WorkerPipe? Pipe { get; set; }

        public TimeSpan LastSeen { get; set; } = AwakeClock.Now;

        public string[] WarmModels { get; set; } = Array.Empty<string>();

        public long MemoryBytes { get; set; }

        public int TasksRun { get; set; }

        public bool KillPending { get; set; }

        public bool ShutdownSent { get; set; }

        public bool IsEnded => Volatile.Read(ref _ended) == 1;

        public bool TryEnd()
        {
            return Interlocked.Exchange(ref _ended, 1) == 0;
        }
    }

    /// <summary>
    /// A task submitted to a worker and the channel its events arrive on.
    /// </summary>
    private sealed class PendingCall : IDisposable
    {
        private int _completed;

        private Timer? _graceTimer;

        public volatile bool TimedOut;

        public PendingCall(string taskId)
        {
            TaskId = taskId;
        }

        public string TaskId { get; }

        /// <summary>
        /// Only RunAsync reads the channel.
        /// </summary>
        public Channel<TaskEvent> Events { get; } = Channel.CreateUnbounded<TaskEvent>(new UnboundedChannelOptions
        {
            SingleReader = true,
        });

        public bool IsCompleted => Volatile.Read(ref _completed) == 1;

        public void Report(TaskEvent.Progress progress)
        {
            // The lock is shared with TryComplete, so no progress event can be written after the
            // final one.
            lock (Events)
            {
                if (!IsCompleted)
                {
                    Events.Writer.TryWrite(progress);
                }
            }
        }

        public bool TryComplete(TaskEvent last)
        {
            lock (Events)
            {
                // The first completer wins; later final events are dropped.
                if (Interlocked.Exchange(ref _completed, 1) == 1)
                {
                    return false;
                }

                Events.Writer.TryWrite(last);
                Events.Writer.TryComplete();
                return true;
            }
        }

        public void AfterGrace(TimeSpan grace, Action action)
        {
            // The timer is created without a due time and armed only if it is the first; otherwise
            // it is disposed unused.
            var timer = new Timer(_ => action());
            if (Interlocked.CompareExchange(ref _graceTimer, timer, null) == null)
            {
                timer.Change(ClampDue(grace), Timeout.InfiniteTimeSpan);
                return;
            }

            timer.Dispose();
        }

        public void Dispose()
        {
            // Disposing the call stops a grace action that has not yet run.
            _graceTimer?.Dispose();
        }
    }
}
