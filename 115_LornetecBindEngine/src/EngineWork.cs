namespace Lornetec.Bind.Engine;

/// <summary>
/// Background work joined in StopAsync, so nothing unordered runs against disposed state.
/// </summary>
internal sealed class EngineWork : IDisposable
{
  private readonly CancellationTokenSource _stopping = new();
  private readonly Lock _gate = new();
  private readonly HashSet<Task> _outstanding = [];
  private long _started;

  /// <summary>Cancelled when this engine stops.</summary>
  public CancellationToken Stopping => _stopping.Token;

  /// <summary>How many pieces of this engine's work were ever tracked. Strictly increasing.</summary>
  public long Started { get { lock (_gate) return _started; } }

  public Task Run(Func<Task> work) => Track(Task.Run(work));

  public Task Track(Task task)
  {
    lock (_gate)
    {
      _outstanding.Add(task);
      // This counts every call, including a task that is already tracked, which the set keeps only
      // once.
      _started++;
    }
    // A task that has already completed is added and then removed again right away.
    task.ContinueWith(_ => { lock (_gate) _outstanding.Remove(task); }, CancellationToken.None, TaskContinuationOptions.ExecuteSynchronously, TaskScheduler.Default);
    return task;
  }

  /// <summary>
  /// Completes when the work outstanding at the time of the call has finished, whatever its outcome.
  /// </summary>
  public Task IdleAsync()
  {
    Task[] tasks;
    lock (_gate)
      tasks = _outstanding.ToArray();
    // The empty continuation swallows faults and cancellations, so the returned task always
    // completes successfully.
    return Task.WhenAll(tasks).ContinueWith(_ => { }, TaskScheduler.Default);
  }

  /// <summary>
  /// Cancels Stopping, then waits until no tracked work is still running, including work started meanwhile.
  /// </summary>
  public async Task StopAsync()
  {
    await _stopping.CancelAsync().ConfigureAwait(false);
    // This loops because work tracked during a wait is not in that pass's snapshot. Each pass
    // waits only on tasks still running.
    while (true)
    {
      Task[] tasks;
      lock (_gate)
        tasks = _outstanding.Where(t => !t.IsCompleted).ToArray();
      if (tasks.Length == 0)
        return;
      await Task.WhenAll(tasks).ContinueWith(_ => { }, TaskScheduler.Default).ConfigureAwait(false);
    }
  }

  public void Dispose() => _stopping.Dispose();
}
