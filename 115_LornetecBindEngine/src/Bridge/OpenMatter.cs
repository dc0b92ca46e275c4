using Lornetec.Bind.Engine.Matter;

namespace Lornetec.Bind.Engine.Bridge;

/// <summary>
/// Ownership of the one matter session an embedder hosts: open, switch, close and delete.
/// A close or delete that finds no session is a no-op. Owns the view-URL store's life
/// span (cleared on every close) and is the <see cref="IMatterSessionResolver"/> a binder
/// injects.
/// </summary>
public sealed partial class OpenMatter : IMatterSessionResolver, IAsyncDisposable
{
    private MatterStore mStore;
    private ViewUrlStore tViews;
    /// <summary>
    /// Count 1 lets a single holder in at a time; the switch, close and delete methods don't take
    /// it themselves.
    /// </summary>
    private readonly SemaphoreSlim tGate = new(1, 1);

    /// <summary>A session was opened, just before it becomes <see cref="Current"/>.</summary>
    public event Action<MatterSession>? Opened;

    /// <summary>An open session is about to close — quiesce in-flight work.</summary>
    public event Func<Task>? Closing;

    /// <summary>The session closed; the view-URL store was cleared.</summary>
    public event Action? Closed;

    private volatile MatterSession? tCurrent;

    public OpenMatter(MatterStore store, ViewUrlStore views)
    {
        mStore = store;
        tViews = views;
    }

    /// <summary>The one store a matter spans.</summary>
    public MatterStore Store => mStore;

    /// <summary>The session an embedder opened, or null while none is held. Thread-safe
    /// reader: the session may be swapped from any thread, so the reference is read and
    /// written volatilely.</summary>
    public MatterSession? Current => Volatile.Read(ref tCurrent);

    IMatterSession? IMatterSessionResolver.Current => Current;

    /// <summary>Runs one command under the gate, one at a time.</summary>
    public async Task<T> SerialAsync<T>(Func<Task<T>> step)
    {
        await tGate.WaitAsync().ConfigureAwait(false);
        try
        {
            return await step().ConfigureAwait(false);
        }
        finally
        {
            // Released in finally so a throwing step doesn't keep the gate and block every later
            // command.
            tGate.Release();
        }
    }

    /// <summary>Closes the open session (refusing first when it changed —
    /// <see cref="Engine.Matter.MatterStore.RefuseCloseIfChangedAsync"/>) then opens one by
    /// <paramref name="open"/>.</summary>
    public async Task<MatterSession> SwitchToAsync(Func<Task<MatterSession>> open)
    {
        // A refused close throws here, so open never runs and the old session stays current.
        await CloseAsync().ConfigureAwait(false);
        MatterSession session = await open().ConfigureAwait(false);
        // Handlers run while Current is still null, before the new session is published.
        Opened?.Invoke(session);
        Volatile.Write(ref tCurrent, session);
        return session;
    }

    /// <summary>Refuse-if-changed first, then the closing hooks, then close. No session:
    /// a no-op.</summary>
    public async Task CloseAsync()
    {
        // The refusal check precedes the closing hooks, so a refused close runs no hooks; delete
        // skips this check.
        if (Current is { } session)
            await MatterStore.RefuseCloseIfChangedAsync(session).ConfigureAwait(false);
        await EndSessionAsync(mStore.CloseAsync).ConfigureAwait(false);
    }

    /// <summary>Deletes the open matter after running the closing hooks. No session:
    /// a no-op.</summary>
    public Task DeleteAsync() => EndSessionAsync(mStore.DeleteAsync);

    public async ValueTask DisposeAsync()
    {
        await SerialAsync<int>(DisposeSessionAsync).ConfigureAwait(false);
        // Disposed only after SerialAsync released it, so any in-flight command has already
        // finished.
        tGate.Dispose();
    }

    private async Task EndSessionAsync(Func<MatterSession, Task> end)
    {
        if (Current is not { } session)
            return;
        // Each hook is awaited in turn; invoking the delegate directly would await only the last
        // one's task. A throwing hook stops the rest and leaves the session current.
        if (Closing is { } closing)
            foreach (Func<Task> hook in closing.GetInvocationList())
                await hook().ConfigureAwait(false);
        await end(session).ConfigureAwait(false);
        // Cleared only after end succeeds; if end throws, the session and its views remain.
        Volatile.Write(ref tCurrent, null);
        tViews.Clear();
        Closed?.Invoke();
    }
}
