/*
 * Keeps the latest PrepareChanged event for each document and source version, accepting events
 * only from the session that the resolver reports as current. Set and Clear update the map under a
 * single lock and complete the pending Changed task, then raise InFlightChanged after the lock is
 * released.
 */
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Matter;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

// Tracks in-flight PrepareChanged events per (document, version) for the current matter session.
internal sealed class PreparationStates
{
    private readonly IMatterSessionResolver sessions;
    private readonly Lock gate = new();
    private readonly Dictionary<(string DocumentId, int SourceVersion), PrepareChangedEvent> inFlight = new();
    private TaskCompletionSource changed = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private Action? inFlightChanged;

    public PreparationStates(IMatterSessionResolver sessions)
    {
        this.sessions = sessions;
    }

    public Task Changed
    {
        // Read under the lock because SignalChanged replaces the source; an awaiter sees one
        // completion and must fetch Changed again to wait for the next change.
        get { lock (gate) return changed.Task; }
    }

    public void Set(IMatterSession session, PrepareChangedEvent state)
    {
        lock (gate)
        {
            // Compares by reference, so events from any session other than the current one are
            // dropped without touching the map.
            if (ReferenceEquals(sessions.Current, session))
            {
                // A later event for the same document and version overwrites the earlier one.
                inFlight[(state.DocumentId, state.SourceVersion)] = state;
                SignalChanged();
            }
        }

        inFlightChanged?.Invoke();
    }

    public event Action? InFlightChanged
    {
        add
        {
            Action? current = inFlightChanged;
            Action? originalValue;
            do
            {
                originalValue = current;
                // Retries the compare-exchange until no other add or remove changed the delegate
                // in between, so concurrent subscriptions are not lost.
                var updated = (Action?)Delegate.Combine(originalValue, value);
                current = System.Threading.Interlocked.CompareExchange(ref inFlightChanged, updated, originalValue);
            }
            while (!ReferenceEquals(current, originalValue));
        }
        remove
        {
            Action? current = inFlightChanged;
            Action? originalValue;
            do
            {
                originalValue = current;
                var updated = (Action?)Delegate.Remove(originalValue, value);
                current = System.Threading.Interlocked.CompareExchange(ref inFlightChanged, updated, originalValue);
            }
            while (!ReferenceEquals(current, originalValue));
        }
    }

    public PrepareChangedEvent? Of(string documentId, int sourceVersion)
    {
        lock (gate)
        {
            return inFlight.GetValueOrDefault((documentId, sourceVersion));
        }
    }

    public List<PrepareChangedEvent> All()
    {
        lock (gate)
        {
            // Copies the values so callers can enumerate them after the lock is released.
            return inFlight.Values.ToList();
        }
    }

    public void Clear()
    {
        lock (gate)
        {
            inFlight.Clear();
            SignalChanged();
        }

        inFlightChanged?.Invoke();
    }

    private void SignalChanged()
    {
        // Runs under gate; asynchronous continuations keep awaiters from running inside the lock.
        changed.SetResult();
        changed = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
