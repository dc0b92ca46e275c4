namespace Lornetec.Bind.Engine.Diagnostics;

using Lornetec.Bind.Engine.Time;

/// What the engine surfaces through its ambient observer. The engine
/// stays decoupled from every consumer: production installs none, so
/// the calls below cost an atomic load apiece and nothing more.
internal interface IEngineObserver
{
    /// A job has been put to the matter's queue. Carries a default
    /// no-op body so a consumer only implements what it uses.
    void JobQueued(string jobId) { }

    /// A job runner is about to run a job. The awaited version exists
    /// so a test can hold a handler until an asynchronous step outside
    /// the engine has landed. Carries a body returning a completed
    /// task, so implementing this interface does not force every
    /// consumer to build a task it never awaits.
    System.Threading.Tasks.Task BeforeJobRuns(string jobId) => System.Threading.Tasks.Task.CompletedTask;
    /// A job runner has picked a job up.
    void JobStarted(string jobId) { }
    /// A job has left its runner -- it succeeded, failed, or was
    /// cancelled.
    void JobFinished(string jobId) { }
    /// A handler has raised an event. Name is the event name;
    /// payload is its JSON form.
    void EventRaised(string name, System.Text.Json.Nodes.JsonNode? payload) { }
    /// A one-shot retry timer was armed to fire after the given time.
    void TimerArmed(System.TimeSpan due) { }
    /// A one-shot retry timer has fired. Paired with the TimerArmed of
    /// the same interval.
    void TimerFired(System.TimeSpan due) { }
}

/// The ambient observation surface the engine's work reports through:
/// a static reference that is simply null unless something listens.
/// Null-conditional calls throughout the engine make the unattended
/// case free. AsyncLocal so that each flow has its own observer.
internal static class EngineDiagnostics
{
    /// The observer for the current flow, else null.
    private static readonly System.Threading.AsyncLocal<IEngineObserver?> s_observer = new();

    /// The observer for the current flow, else null.
    public static IEngineObserver? Observer => s_observer.Value;

    /// Installs `observer` for the enclosing flow; end the scope to
    /// restore what was already installed.
    public static System.IDisposable Begin(IEngineObserver observer)
    {
        // Keep the replaced observer so nested scopes unwind in reverse order. Each scope restores
        // only what it saw when it began.
        var previous = s_observer.Value;
        s_observer.Value = observer;
        return new OrEnder(previous);
    }

    /// Restores the observer the scope replaced.
    private sealed class OrEnder(IEngineObserver? previous) : System.IDisposable
    {
        /// <summary>
        /// Writes back the saved observer rather than null, so ending an inner scope leaves the
        /// outer one in place. A second Dispose writes the same value again.
        /// </summary>
        public void Dispose() => s_observer.Value = previous;
    }
}

/// A scheduler that reports its timers to the ambient observer and
/// signals a change once a timer is armed and once it has fired.
internal sealed class ObservedScheduler : IScheduler
{
    private readonly IScheduler _inner;
    private readonly System.Action _changed;

    public ObservedScheduler(IScheduler inner, System.Action changed)
    {
        _inner = inner;
        _changed = changed;
    }

    public System.IDisposable Schedule(System.TimeSpan due, System.Action action)
    {
        // The observer is read once, when the timer is armed. Its fire is reported to the flow
        // that armed it, even if the callback runs after that scope has ended.
        var observer = EngineDiagnostics.Observer;
        observer?.TimerArmed(due);

        void Act()
        {
            // TimerFired comes before the action and the change signal after it, so a listener
            // woken by the signal sees the action's effects. If the action throws, no change is
            // signalled.
            observer?.TimerFired(due);
            action();
            _changed();
        }

        var token = _inner.Schedule(due, Act);
        // The change is signalled once the inner timer is registered. The inner token is returned
        // as is, so disposing it cancels the inner timer.
        _changed();
        return token;
    }
}
