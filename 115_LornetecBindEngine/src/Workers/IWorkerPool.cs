/*
 * A pool of workers, started with a count. Each worker can be drained or killed by id, and a task
 * spec runs on a chosen worker as an event stream. The pool raises events when a worker changes or
 * crashes.
 */
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Workers;

public interface IWorkerPool : IAsyncDisposable
{
    IReadOnlyList<WorkerInfo> Workers { get; }
    event Action<WorkerInfo>? WorkerChanged;
    /// <summary>Raised when a member dies.</summary>
    event Action<WorkerCrash>? WorkerCrashed;
    Task StartAsync(int count, CancellationToken ct);
    Task Drain(WorkerId id);
    Task Kill(WorkerId id);
    IAsyncEnumerable<TaskEvent> RunAsync(WorkerId worker, TaskSpec spec, CancellationToken ct);
}
