using System.Runtime.ExceptionServices;
using System.Threading.Channels;
using Lornetec.Bind.Engine.Workers;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// Places tasks onto workers and shepherds each one to completion. A job hands in
/// <see cref="DispatchRequest"/>s, each carrying its memory estimate, model and gates, and
/// this class decides which worker each lands on.
/// <para>
/// It does three things:
/// <list type="number">
///   <item><description>places by affinity: among ready workers, the one whose warm models
///   match the task's model, then the least loaded one;</description></item>
///   <item><description>keeps every worker under 0.8 × <see cref="DispatcherOptions.MemoryCapBytes"/>,
///   counting the memory each placed task is projected to hold against it, and keeps every
///   coordination gate under its limit;</description></item>
///   <item><description>retries work the <em>machine</em> failed (crashes, timeouts, memory
///   overruns) on a different worker.</description></item>
/// </list>
/// </para>
/// <para>
/// The queue is ordered by <see cref="PriorityClass"/>, then, in the highest classes, by the
/// request's order, then by submission order.
/// </para>
/// </summary>
public sealed class TaskDispatcher : IDisposable
{
    private static readonly log4net.ILog logger =
        log4net.LogManager.GetLogger(typeof(TaskDispatcher));

    private readonly IWorkerPool pool;
    private readonly DispatcherOptions options;
    private readonly Lock queueLock = new();
    private readonly List<Pending> queue = [];
    private readonly Dictionary<WorkerId, WorkerSlots> slots = [];
    private int spentBudget;
    private long sequence;

    /// <param name="pool">Owns the workers; must already have <see cref="IWorkerPool.StartAsync"/> called on it.</param>
    public TaskDispatcher(IWorkerPool pool, DispatcherOptions options)
    {
        this.pool = pool;
        this.options = options;
        pool.WorkerChanged += OnWorkerChanged;
    }

    /// <summary>
    /// Runs one task to a terminal outcome, retrying it elsewhere if the machine failed.
    /// </summary>
    /// <param name="progress">
    /// Hears the task's progress events as it runs; a retried task's events are only passed
    /// on once they get past what was already reported.
    /// </param>
    public Task<DispatchOutcome> RunAsync(
        DispatchRequest request, IProgress<TaskEvent.Progress>? progress = null, CancellationToken ct = default
    )
    {
        // With Budget 4, a task above best effort reserves 1, so even 10 tokens clamp to 3. A
        // best-effort task clamps to 4.
        int weight = Weight(request.Priority);
        // A task costs at least one token. Clamping to the budget keeps an oversized
        // request from queueing forever.
        var pending = new Pending(request, Math.Clamp(request.Tokens, 1, options.Budget - weight), progress, ct);

        // A task bigger than the worker it must run on would crash that worker again and again.
        if (Unplaceable(pending) is { } refusal)
        {
            Finish(pending, refusal);
            return pending.Completion.Task;
        }

        // Registered after the checks above, so the callback capturing `pending` can't fire
        // while this method could still return a task nothing will ever complete.
        if (ct.CanBeCanceled)
            pending.Registration = ct.Register(() => CancelQueued(pending));

        lock (queueLock)
            Enqueue(pending);
        PlaceAll();
        return pending.Completion.Task;
    }

    public void Dispose() => pool.WorkerChanged -= OnWorkerChanged;

    /// <summary>
    /// Budget points kept in reserve for a task of this class. Nonzero only above best effort
    /// and when the budget leaves room to share it.
    /// </summary>
    private int Weight(PriorityClass priority) =>
        priority > PriorityClass.BestEffort && options.Budget > 1 ? 1 : 0;

    /// <summary>
    /// Non-null if <paramref name="pending"/> is too big for any worker: its memory estimate
    /// has to leave room under the cap.
    /// </summary>
    private TaskEvent.Failed? Unplaceable(Pending pending)
    {
        // This compares only the estimate with the cap, ignoring what any worker already holds.
        if (pending.Bytes < 0.8 * options.MemoryCapBytes) return null;
        return new TaskEvent.Failed(
            pending.Request.Spec.TaskId, "workerCrashed", Retryable: false,
            Details: $"memory estimate {pending.Bytes >> 20} MB doesn't fit under " +
                     $"{0.8:0.#} × the {options.MemoryCapBytes >> 20} MB cap");
    }

    /// <summary>
    /// Re-runs placement when a worker changes. Without this a queued task could starve: it is
    /// placed at submission time, so workers that free up later would sit idle while the queue
    /// waited for the next task to be submitted.
    /// </summary>
    private void OnWorkerChanged(WorkerInfo _) => PlaceAll();

    #region queue

    /// <summary>
    /// Inserts in priority-class order, then submission order.
    /// </summary>
    private void Enqueue(Pending pending)
    {
        pending.Sequence = sequence++;
        queue.Add(pending);
        queue.Sort(static (a, b) =>
        {
            int byClass = a.Request.Priority.CompareTo(b.Request.Priority);
            if (byClass != 0) return byClass;
            // The request's order inside the class, where the class uses it.
            if (a.Request.Priority >= PriorityClass.Pinned)
            {
                int byOrder = a.Request.Order.CompareTo(b.Request.Order);
                if (byOrder != 0) return byOrder;
            }
            // List.Sort isn't stable, so Sequence is the final key. A requeued retry gets a new
            // Sequence and goes behind earlier submissions of its class.
            return a.Sequence.CompareTo(b.Sequence);
        });
    }

    private void CancelQueued(Pending pending)
    {
        bool removed;
        // A false result means the task was already placed or finished, and the running attempt
        // sees the token instead.
        lock (queueLock) removed = queue.Remove(pending);
        if (removed)
            Finish(pending, new TaskEvent.Failed(
                pending.Request.Spec.TaskId, "cancelled", Retryable: false, Details: "cancelled while queued"));
    }

    /// <summary>
    /// Fills as many workers as fit under the memory cap, in queue order. A task nothing can
    /// take right now waits until a running one ends.
    /// </summary>
    private void PlaceAll()
    {
        // This takes one snapshot per pass, so every decision sees the same worker list.
        IReadOnlyList<WorkerInfo> workers = pool.Workers;
        var started = new List<(Pending, WorkerId)>();
        var queueThrough = new List<Pending>();
        lock (queueLock)
        {
            // An empty pool is still starting, not failed: the queue is only failed outright
            // when every worker is crash-looping.
            if (workers.Count > 0 && workers.All(IsCrashLooping))
            {
                queueThrough.AddRange(queue);
                queue.Clear();
            }
            // This loops over a copy because placed tasks are removed from queue inside the loop.
            foreach (Pending pending in queue.ToList())
            {
                // Stop at the first task the budget can't take, so later ones don't jump it.
                if (pending.Weight > options.Budget - spentBudget - Weight(pending.Request.Priority))
                    break;
                // A task no worker can take is skipped rather than stopping the pass, so later
                // tasks may go ahead of it. Only the budget halts the pass.
                if (PickWorker(pending, workers) is { } worker)
                {
                    queue.Remove(pending);
                    Charge(pending, worker);
                    started.Add((pending, worker));
                }
            }
        }
        // Tasks are finished outside queueLock. Finish disposes the cancellation registration,
        // which waits for a CancelQueued callback already running, and that callback takes
        // queueLock.
        foreach (Pending pending in queueThrough)
            Finish(pending, new TaskEvent.Failed(
                pending.Request.Spec.TaskId, "workerUnavailable", Retryable: true,
                Details: "every worker is crash-looping"));
        foreach ((Pending pending, WorkerId worker) in started)
            _ = Task.Run(() => Execute(pending, worker));
    }

    private static bool IsCrashLooping(WorkerInfo w) =>
        w is not null && w.State == WorkerState.Retired && w.Fault is not null;

    /// <summary>
    /// Chooses the worker a task should run on, or <see langword="null"/> to keep it queued.
    /// Projected memory must stay under the cap and every gate under its limit; where adding
    /// this task would breach either, the task waits behind running ones instead.
    /// </summary>
    /// <remarks>
    /// Projections count bytes already charged to placed tasks, so two tasks are never charged
    /// the same headroom. Among admissible workers a warm one wins, then the least loaded.
    /// </remarks>
    private Lornetec.Bind.Worker.Contracts.WorkerId? PickWorker(
        Pending pending, IReadOnlyList<WorkerInfo> workers)
    {
        DispatchRequest request = pending.Request;
        // Ready workers this task hasn't already failed on. If every worker is either excluded
        // or crash-looping, the exclusion can wait.
        var ready = workers.Where(w => w.State == WorkerState.Ready).ToList();
        var candidates = ready
            .Where(w => !pending.Excluded.Contains(w.Id))
            .ToList();
        // This falls back to excluded workers only when no other worker, in any state, is neither
        // excluded nor crash-looping. Otherwise the task waits.
        if (candidates.Count == 0 && !workers.Any(w => !pending.Excluded.Contains(w.Id) && !IsCrashLooping(w)))
            candidates = ready;

        var admissible = candidates
            .Where(w => GatesAllow(w.Id, request)
                        && w.PrivateBytes + SlotsFor(w.Id).Projected + pending.Bytes < 0.8 * options.MemoryCapBytes);

        return admissible
            .OrderByDescending(w => request.Model is { } model && w.WarmModels.Contains(model))
            .ThenBy(w => SlotsFor(w.Id).Tasks)
            .ThenBy(w => w.Id.Value)
            .Select(w => (WorkerId?)w.Id)
            .FirstOrDefault();
    }

    /// <summary>
    /// Whether placing <paramref name="task"/> on <paramref name="worker"/> stays under every
    /// coordination gate's limit.
    /// </summary>
    private bool GatesAllow(WorkerId worker, DispatchRequest task)
    {
        WorkerSlots load = SlotsFor(worker);
        return task.Gates.All(g =>
            load.Gates.GetValueOrDefault(g) < options.GateLimits.GetValueOrDefault(g, int.MaxValue));
    }

    /// <summary>Counts a task toward its worker and the dispatcher's budget from the moment it's placed.</summary>
    private void Charge(Pending pending, WorkerId worker)
    {
        WorkerSlots load = SlotsFor(worker);
        spentBudget += pending.Weight;
        load.Tasks += pending.Weight;
        load.Projected += pending.Bytes;
        foreach (WorkerGate gate in pending.Request.Gates)
            load.Gates[gate] = load.Gates.GetValueOrDefault(gate) + 1;
    }

    /// <summary>Releases the budget, the gate and the memory projection when a task stops.</summary>
    private void Release(Pending pending, WorkerId worker)
    {
        WorkerSlots load = SlotsFor(worker);
        spentBudget -= pending.Weight;
        load.Tasks -= pending.Weight;
        load.Projected -= pending.Bytes;
        foreach (WorkerGate gate in pending.Request.Gates) load.Gates[gate]--;
    }

    /// <summary>
    /// Dictionary isn't thread-safe, and every caller holds queueLock. Entries are never removed.
    /// </summary>
    private WorkerSlots SlotsFor(WorkerId worker)
    {
        if (!slots.TryGetValue(worker, out WorkerSlots? load))
            slots[worker] = load = new WorkerSlots();
        return load;
    }

    #endregion

    #region execution

    private async Task Execute(Pending pending, WorkerId worker)
    {
        string taskId = pending.Request.Spec.TaskId;
        // If the stream ends without a terminal event, the run counts as a retryable crash.
        TaskEvent terminal = new TaskEvent.Failed(taskId, "workerCrashed", true, "no terminal event");

        try
        {
            if (pending.Cancel.IsCancellationRequested)
            {
                terminal = new TaskEvent.Failed(
                    taskId, "cancelled", Retryable: false, Details: "cancelled before it started");
                // Returning still runs the finally block, which releases the charge taken at
                // placement. Visited stays unchanged.
                return;
            }
            // Recorded before running, so a worker the task went down with still counts.
            pending.Visited.Add(worker);

            await foreach (TaskEvent e in pool.RunAsync(worker, pending.Request.Spec, pending.Cancel).ConfigureAwait(false))
            {
                // Report swallows observer exceptions. Otherwise the catch below would turn them
                // into a worker crash and a retry.
                if (e is TaskEvent.Progress progress) Report(pending, progress);
                else terminal = e;
            }
        }
        catch (Exception e)
        {
            logger.Error($"Worker pool threw running {taskId} on {worker}\n{FailureCause.Of(e)}");
            terminal = new TaskEvent.Failed(
                taskId, "workerCrashed", Retryable: true, $"pool threw {e.GetType().Name}: {e.Message}");
        }
        finally
        {
            bool retrying;
            lock (queueLock)
            {
                // Release comes before the retry decision because TryRetryElsewhere can double
                // Bytes. Releasing afterwards would subtract more than Charge added and leave
                // Projected below zero.
                Release(pending, worker);
                retrying = TryRetryElsewhere(pending, worker, terminal);
                if (retrying) Enqueue(pending);
                else terminal = MarkSuspectIfCrossTalk(pending, terminal);
            }

            // Outside the lock for the same reason as in PlaceAll. PlaceAll runs afterwards so the
            // capacity just released can be used.
            if (!retrying) Finish(pending, terminal);
            PlaceAll();
        }
    }

    /// <summary>
    /// Forwards a progress event to whoever asked, but never backwards: a retried task
    /// starts again at zero, and a count that walks down is worse than one that waits for
    /// the new attempt to catch up.
    /// </summary>
    private static void Report(Pending pending, TaskEvent.Progress progress)
    {
        // Total 0 divides by 1, so Done 3 gives 3.0 rather than a division by zero.
        var fraction = (double)progress.Done / Math.Max(1, progress.Total);
        lock (pending)
        {
            // An equal fraction is still forwarded, so repeated events at the same point pass.
            if (fraction < pending.Fraction) return;
            pending.Fraction = fraction;
        }
        try { pending.Progress?.Report(progress); }
        catch (Exception e) { logger.Warn($"Progress observer for {pending.Request.Spec.TaskId} " +
                                          $"threw; ignored\n{FailureCause.Of(e)}"); }
    }

    /// <summary>Whether the task has a retry budget left, keyed by why it failed.</summary>
    private bool TryRetryElsewhere(Pending pending, WorkerId worker, TaskEvent terminal)
    {
        if (terminal is not TaskEvent.Failed failed || !failed.Retryable
            || pending.Cancel.IsCancellationRequested)
            return false;

        switch (failed.ErrorKey)
        {
            case "workerCrashed":
            case "memoryCap":
                // One retry, on a different worker.
                if (++pending.Crashed >= 2) return false;
                break;
            case "timeout":
                // One retry, on a different worker.
                if (++pending.TimedOut >= 2) return false;
                break;
            case "workerUnavailable":
                // No machine ran this: roll the placement back rather than recording the
                // worker as already tried.
                pending.Visited.RemoveAt(pending.Visited.Count - 1);
                return true;
            default:
                return false;
        }

        if (failed.ErrorKey == "memoryCap")
        {
            pending.Bytes *= 2; // it exceeded what we estimated; assume the estimate was low
            // With a 1000 MB cap, an estimate of 300 MB retries at 600 MB, but 450 MB doubles to
            // 900 MB, which is at or above 800 MB, so retrying stops.
            if (Unplaceable(pending) is not null) return false;
        }
        pending.Excluded.Add(worker);
        return true;
    }

    /// <summary>
    /// Reclassifies a machine failure that has run out of retries. A task that was in flight
    /// during repeated crashes is marked suspect, since its verdict may not be a clean reading
    /// of its own execution.
    /// </summary>
    private TaskEvent MarkSuspectIfCrossTalk(Pending pending, TaskEvent terminal)
    {
        switch (terminal)
        {
            // This is reached only when no retry follows, and the crash counter here covers memory
            // overruns too.
            case TaskEvent.Failed { ErrorKey: "workerCrashed" or "memoryCap" } failed
                when pending.Crashed >= 2:
                pending.Suspect = true;
                return failed with
                {
                    ErrorKey = "workerCrashed", Retryable = false,
                    Details = $"suspect: in flight during {pending.Crashed} crashes; {failed.Details}",
                };
            // This covers a memory overrun with fewer than two crashes: the doubled estimate no
            // longer fits, or the failure wasn't retryable or was cancelled. The detail uses the
            // doubled estimate.
            case TaskEvent.Failed { ErrorKey: "memoryCap" } failed:
                // Gave up on a memory cap: report it as a crash, carrying the cap detail.
                return failed with
                {
                    ErrorKey = "workerCrashed", Retryable = false,
                    Details = (Unplaceable(pending)?.Details ?? "memory cap") + "; " + failed.Details,
                };
            default:
                return terminal;
        }
    }

    private static void Finish(Pending pending, TaskEvent terminal)
    {
        pending.Registration.Dispose();
        // TrySetResult makes any later Finish for the same task a no-op.
        pending.Completion.TrySetResult(new DispatchOutcome(
            terminal, pending.Visited.ToList(), pending.Suspect));
    }

    #endregion

    /// <summary>One task's journey through the dispatcher: its placement record, budget and retry counts.</summary>
    private sealed class Pending(
        DispatchRequest request, int weight, IProgress<TaskEvent.Progress>? progress, CancellationToken ct)
    {
        public DispatchRequest Request { get; } = request;
        /// <summary>Budget points this task holds while it runs; the request's tokens, clamped.</summary>
        public int Weight { get; } = weight;
        /// <summary>
        /// This grows when a memory overrun is retried, and Charge and Release must see the same
        /// value.
        /// </summary>
        public long Bytes { get; set; } = request.EstimateBytes;
        /// <summary>Receives every progress event the task's instance emits.</summary>
        public IProgress<TaskEvent.Progress>? Progress { get; } = progress;
        /// <summary>The highest done-fraction reported: retries re-emit from zero.</summary>
        public double Fraction;
        public CancellationToken Cancel { get; } = ct;
        public CancellationTokenRegistration Registration { get; set; }
        /// <summary>
        /// Awaiters resume elsewhere instead of inline on the thread calling Finish.
        /// </summary>
        public TaskCompletionSource<DispatchOutcome> Completion { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);
        public List<WorkerId> Visited { get; } = [];
        /// <summary>
        /// Excluded grows only on crash, timeout or memory overrun, while Visited records every
        /// worker that ran the task.
        /// </summary>
        public HashSet<WorkerId> Excluded { get; } = [];
        public long Sequence;
        public int Crashed;
        public int TimedOut;
        /// <summary>Set once a worker died under this instance more than retrying can fix.</summary>
        public bool Suspect;
    }

    /// <summary>
    /// What a worker is carrying right now: task weight, projected memory and gate holds.
    /// </summary>
    private sealed class WorkerSlots
    {
        public int Tasks;
        public long Projected;
        public readonly Dictionary<WorkerGate, int> Gates = [];
    }
}
