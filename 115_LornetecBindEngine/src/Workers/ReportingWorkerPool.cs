using System.Collections.Concurrent;
using System.Diagnostics;
using Lornetec.Bind.Engine.Jobs;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Workers;

/// <summary>
/// Wraps a pool and reports worker faults: a worker crash or a stuck worker, a crashed
/// worker state with a new fault, and a task's Failed line whose key is not one the
/// Worker speaks for.
/// </summary>
public sealed class ReportingWorkerPool : IWorkerPool
{
    /// <summary>
    /// Errors the Worker speaks for: the task's own outcome, or the user's cancel. These
    /// are not reported. Any other key is a fault of the Worker's own making and reports.
    /// </summary>
    private static readonly HashSet<string> DomainClicks = new(StringComparer.Ordinal)
    {
        "cancelled", "corrupt", "unsupported", "needsPassword", "redactUnsafe", "workerUnavailable",
    };

    /// <summary>Fault key for a crash that came from a stuck worker.</summary>
    public const string WorkerStuck = "workerStuck";

    private readonly IWorkerPool _inner;
    private readonly Action<WorkerFault> _report;
    private readonly Lock _lock = new();
    private readonly Dictionary<WorkerId, string> _lastEmitted = new();

    // Task id -> its kind, while the task is in flight. Read by the crash path, so a
    // crashed worker faults as the job that took it down.
    private readonly ConcurrentDictionary<string, string> _kindByTask = new(StringComparer.Ordinal);

    // Task ids a worker crash took down. The crash is already reported, so the task's
    // own Failed line that follows is not reported again.
    private readonly ConcurrentDictionary<string, bool> _crashed = new(StringComparer.Ordinal);

    public ReportingWorkerPool(IWorkerPool inner, Action<WorkerFault> report)
    {
        _inner = inner;
        _report = report;
        // The wrapper hears the inner pool's raw events; DisposeAsync removes these same two
        // handlers.
        _inner.WorkerChanged += OnWorkerChanged;
        _inner.WorkerCrashed += ReportCrash;
    }

    public IReadOnlyList<WorkerInfo> Workers => _inner.Workers;

    /// <summary>
    /// Outside handlers attach straight to the inner pool, so they see every change and crash,
    /// reported or not.
    /// </summary>
    public event Action<WorkerInfo>? WorkerChanged
    {
        add => _inner.WorkerChanged += value;
        remove => _inner.WorkerChanged -= value;
    }

    public event Action<WorkerCrash>? WorkerCrashed
    {
        add => _inner.WorkerCrashed += value;
        remove => _inner.WorkerCrashed -= value;
    }

    public Task StartAsync(int count, CancellationToken ct) =>
        _inner.StartAsync(count, ct);

    public Task Drain(WorkerId id) => _inner.Drain(id);

    public Task Kill(WorkerId id) => _inner.Kill(id);

    public async IAsyncEnumerable<TaskEvent> RunAsync(
        WorkerId worker,
        TaskSpec spec,
        [System.Runtime.CompilerServices.EnumeratorCancellation] CancellationToken ct)
    {
        // The body runs on the first MoveNextAsync, not at the call, so a crash before enumeration
        // finds no kind for this task.
        _kindByTask[spec.TaskId] = spec.Kind;

        try
        {
            await using var enumerator = _inner.RunAsync(worker, spec, ct)
                .ConfigureAwait(false).GetAsyncEnumerator();

            while (await enumerator.MoveNextAsync())
            {
                var evt = enumerator.Current;

                if (evt is TaskEvent.Failed failed)
                {
                    // A line from a task whose worker crashed was already reported by
                    // the crash path; otherwise only keys outside DomainClicks report.
                    if (!_crashed.TryRemove(spec.TaskId, out _)
                        && !DomainClicks.Contains(failed.ErrorKey))
                    {
                        Report(new WorkerFault(
                            spec.Kind,
                            failed.ErrorKey,
                            WorkerExit.ClassOf(failed.Details)));
                    }
                }

                yield return evt;
            }
        }
        finally
        {
            // Runs on completion, on error or when the caller disposes early, so neither map keeps
            // an entry for a finished task.
            _kindByTask.TryRemove(spec.TaskId, out _);
            _crashed.TryRemove(spec.TaskId, out _);
        }
    }

    public ValueTask DisposeAsync()
    {
        _inner.WorkerChanged -= OnWorkerChanged;
        _inner.WorkerCrashed -= ReportCrash;
        return _inner.DisposeAsync();
    }

    private void ReportCrash(WorkerCrash crash)
    {
        // Mark every task the crash took down, so its own late Failed line does not
        // report a second time.
        foreach (var taskId in crash.InFlight)
        {
            _crashed[taskId] = true;
        }

        // Kind of the first in-flight task with a recorded kind; null when InFlight is empty or no
        // kind is known.
        var spec = crash.InFlight.Select(id => _kindByTask.GetValueOrDefault(id))
            .FirstOrDefault(k => k is not null);

        // A stuck worker reports as such; any other crash reports its exit.
        Report(crash.Stuck is null
            ? new WorkerFault(spec, "workerCrashed", WorkerExit.Identifier(crash.Exit),
                crash.Idle, crash.Age)
            : new WorkerFault(spec, WorkerStuck, crash.Stuck, crash.Idle, crash.Age));
    }

    private void OnWorkerChanged(WorkerInfo info)
    {
        var fault = info.Fault;

        lock (_lock)
        {
            if (fault is null)
            {
                _lastEmitted.Remove(info.Id);
                return;
            }

            // Only a Crashed state reports, and the same fault string on the same worker reports
            // once until the fault clears.
            if (info.State != WorkerState.Crashed ||
                _lastEmitted.GetValueOrDefault(info.Id) == fault)
            {
                return;
            }

            _lastEmitted[info.Id] = fault;
        }

        // Reported after the lock is released. The key is the text before the first ':' ("a:b"
        // gives "a"); with no ':' it is the whole string.
        Report(new WorkerFault(null, fault.Split(':')[0], WorkerExit.ClassOf(fault)));
    }

    /// <summary>Report through the wire, holding back a sink that throws.</summary>
    private void Report(WorkerFault fault)
    {
        try
        {
            // A throwing sink must not break the task's event stream or the inner pool's event
            // raise.
            _report(fault);
        }
        catch (Exception ex)
        {
            Trace.TraceWarning($"Reporting a worker fault threw ({ex.GetType().Name})");
        }
    }
}
