using log4net;

using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine;

/// <summary>
/// The one place that names "the engine is settled": each Check completes the current Changed task, and when the settled
/// state has flipped it raises engine.settled with the next revision for the wire.
/// </summary>
public sealed class EngineSettledSignal
{
  private static readonly ILog Log = LogManager.GetLogger(typeof(EngineSettledSignal));

  private readonly BindEngine _engine;
  private readonly Lock _lock = new();
  /// <summary>
  /// This starts at true, so the first event goes out only when the engine is first seen working.
  /// </summary>
  private bool _lastSettled = true;
  private int _revision;
  private TaskCompletionSource _changed = new(TaskCreationOptions.RunContinuationsAsynchronously);

  internal EngineSettledSignal(BindEngine engine) =>
    _engine = engine;

  /// <summary>Completed by the next Check, which replaces it with a fresh task.</summary>
  public Task Changed { get { lock (_lock) return _changed.Task; } }

  /// <summary>Not settled: a non-generate job is running, a preparation is queued or running (while generating, at any stage;
  /// otherwise only while reading), or the people tree still has work outstanding.</summary>
  public bool Working
  {
    get
    {
      bool generating = _engine.Options.Generate is not null;
      return _engine.RunningJobs.Running.Any(j => !j.generateOnly)
        || _engine.Prepared.All().Any(p => p.State is PreparationState.Queued or PreparationState.Running
          && (generating || p.Stage is DocumentPreparationStage.Reading))
        || !_engine.People.IdleAsync().IsCompleted;
    }
  }

  public bool Settled => !Working && !_engine.Changes.FrameOpen && !_engine.Active.FramePending && !_engine.People.Armed;

  /// <summary>Runs a transition of state under the signal's lock.</summary>
  internal void Atomically(Action change) { lock (_lock) change(); }

  /// <summary>Completes the Changed task and, when the settled state differs from the last one sent, raises engine.settled with
  /// the next revision. If the router is already disposed nothing is sent and nothing is recorded.</summary>
  internal void Check()
  {
    lock (_lock)
    {
      // Every Check wakes waiters, even when the settled state hasn't flipped. The fresh task is
      // swapped in under the lock, so no waiter can miss the next Check.
      _changed.SetResult();
      _changed = new(TaskCreationOptions.RunContinuationsAsynchronously);
      bool settled = Settled;
      if (settled == _lastSettled)
        return;
      Task line;
      try
      {
        // The first event carries revision 1. State is recorded only after this call returns, so a
        // disposed router leaves the revision and last state unchanged.
        line = _engine.Router.RaiseAheadAsync("engine.settled", new EngineSettledEvent { Settled = settled, Revision = _revision + 1 }, CancellationToken.None);
      }
      catch (ObjectDisposedException) { return; }
      _lastSettled = settled;
      _revision++;
      // A failed send is only logged. Its revision stays used and is not sent again.
      line.ContinueWith(t => Log.Warn("engine.settled not sent\n" + (t.Exception is { } e ? FailureCause.Of(e) : "")), CancellationToken.None, TaskContinuationOptions.OnlyOnFaulted, TaskScheduler.Default);
    }
  }
}
