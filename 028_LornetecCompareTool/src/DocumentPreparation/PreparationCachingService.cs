using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard.DataStructures;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.CompareTool.DocumentPreparation;

/// <summary>
/// Cache for the output of preparation operations. It supports a variable number of concurrent requests for each
/// resource (based on reference-counting). The precondition is that there are no asynchronous operations between the
/// Acquire and Release calls.
/// </summary>
public sealed class PreparationCachingService
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(PreparationCachingService));

    /// <summary>
    /// A key lives in at most one of these two collections; moving between them happens only under
    /// _heldLock.
    /// </summary>
    private readonly Dictionary<object, PreparationCacheEntry> _heldEntries;
    private readonly LruCache<object, PreparationCacheEntry> _releasedEntries;
    private readonly object _heldLock;

    public PreparationCachingService()
    {
        _heldEntries = new();
        _heldLock = new();
        // Holds up to 50 completed, unreferenced entries; evicting one disposes its
        // CancellationTokenSource.
        _releasedEntries = new(50, e => e.Cts.Dispose());
    }

    // The factory gets a CancellationToken which will be cancelled when the resource is released (and so its useful
    // life is over, e.g. cancel work only it uses, or stop cache accumulation).
    public PreparationCacheLease Acquire(
        object key,
        Func<CancellationToken, Task<IPreparationResult>> factory)
    {
        Task<Task<IPreparationResult>> slowPath;
        PreparationCacheEntry entry;

        lock (_heldLock)
        {
            // A hit in the released cache moves the entry back to held, so its reference count
            // restarts from zero before the increment.
            if (_heldEntries.TryGetValue(key, out var held) || TryGetReleased(key, out held))
            {
                held.RefCount++;
                Log.Debug($"[CACHE] Retrieving value for key {key.GetHashCode()}");
                return new(held.Task, () => Release(key, held));
            }

            // Slow path - creation
            // Note: the following code is very intentional and carefully orchestrated to prevent accidentally
            // executing arbitrary user code under a lock (calling into user code that calls `Acquire` or `Release` is a
            // recipe for a deadlock)
            CancellationTokenSource cts = new();
            CancellationToken ct = cts.Token;
            // The factory is wrapped in an unstarted task so the entry can be published under the
            // lock while the factory itself runs outside it.
            slowPath = new(() => factory(ct));
            entry = new PreparationCacheEntry(slowPath.Unwrap(), cts);
            _heldEntries[key] = entry;
        }

        // Runs the factory on the calling thread up to its first await; concurrent callers already
        // see the entry and share its task.
        slowPath.RunSynchronously(TaskScheduler.Default);

        return new(entry.Task, ReleaseClosure);

        void ReleaseClosure() => Release(key, entry);
    }

    private bool TryGetReleased(object key, [NotNullWhen(true)] out PreparationCacheEntry? entry)
    {
        // Important: for LRU, the retrieval itself is an interaction that impacts the cache ordering
        if (!_releasedEntries.TryGet(key, out entry))
        {
            return false;
        }

        // The entry leaves the LRU before being held again, so eviction cannot dispose the token
        // source of an entry in use.
        _releasedEntries.Remove(key);
        _heldEntries[key] = entry;
        return true;
    }

    /// <summary>
    /// Drops the key from both collections without cancelling or disposing the entry; outstanding
    /// leases still release it normally.
    /// </summary>
    public void Remove(object key)
    {
        lock (_heldLock)
        {
            _heldEntries.Remove(key);
            _releasedEntries.Remove(key);
        }
    }

    internal int GetRefCountForTest(object key)
    {
        lock (_heldLock)
        {
            // Returns the reference count when held, 0 when only in the released cache, and -1
            // when the key is unknown.
            return _heldEntries.TryGetValue(key, out var held)
                ? held.RefCount
                : _releasedEntries.TryGet(key, out _)
                    ? 0
                    : -1;
        }
    }

    internal int HeldCountForTest { get { lock (_heldLock) return _heldEntries.Count; } }

    private void Release(
        object key,
        PreparationCacheEntry entry)
    {
        CancellationTokenSource? cancel = null;

        lock (_heldLock)
        {
            // Idempotent Release
            if (entry.SelfCancelled)
            {
                return;
            }

            entry.RefCount--;

            if (entry.RefCount is not 0)
            {
                return;
            }

            // The key may already hold a different entry after Remove and re-acquire; only the
            // entry being released is taken out.
            var heldEntry = _heldEntries.TryGetValue(key, out var held) && held == entry;
            if (heldEntry)
            {
                _heldEntries.Remove(key);
            }

            // This resource will never be usable, so cancel the work and clean-up
            if (!entry.Task.IsCompleted)
            {
                entry.SelfCancelled = true;
                cancel = entry.Cts;
            }
            else
            {
                // Only completed entries that were still held under this key are cached; removed
                // entries are simply dropped.
                if (heldEntry)
                {
                    var added = false;
                    _releasedEntries.GetOrAdd(key, () => entry, ref added);
                }
            }
        }

        // Cancel runs outside the lock, because its callbacks may call back into Acquire or
        // Release.
        if (cancel != null)
        {
            try
            {
                cancel.Cancel();
            }
            catch (ObjectDisposedException) { }

            cancel.Dispose();
        }
    }
}

internal sealed class PreparationCacheEntry
{
    public int RefCount;
    public bool SelfCancelled;

    private readonly Task<IPreparationResult> _task;
    private readonly CancellationTokenSource _cts;

    public Task<IPreparationResult> Task => _task;
    public CancellationTokenSource Cts => _cts;

    public PreparationCacheEntry(Task<IPreparationResult> task, CancellationTokenSource cts)
    {
        _task = task;
        _cts = cts;
        // Starts at 1 for the creating caller, matching the lease returned from the slow path.
        RefCount = 1;
    }
}

/// <summary>
/// Each lease must have Release called exactly once, after the caller is done with Task.
/// </summary>
public readonly struct PreparationCacheLease
{
    private readonly Task<IPreparationResult> _task;
    private readonly Action _release;

    public Task<IPreparationResult> Task => _task;
    public Action Release => _release;

    public PreparationCacheLease(Task<IPreparationResult> task, Action release)
    {
        _task = task;
        _release = release;
    }
}

/// <summary>
/// Convenience wrapper around <see cref="PreparationCacheLease"/> to ensure exception safe
/// resource release, i.e. `using cacheLease ...` to release once the object is no longer needed.
/// </summary>
public sealed class PreparationLeases : IDisposable
{
    private readonly object _lock;
    private readonly List<PreparationCacheLease> _leases;
    private readonly CancellationTokenRegistration _cancellationTokenRegistration;
    private bool _disposed;

    public PreparationLeases(CancellationToken cancellationToken)
    {
        _lock = new();
        _leases = new();
        // Cancelling the token releases every lease added so far.
        _cancellationTokenRegistration = cancellationToken.Register(Dispose);
    }

    public void Add(PreparationCacheLease lease)
    {
        lock (_lock)
        {
            if (!_disposed)
            {
                _leases.Add(lease);
                return;
            }
        }

        // Leases added after disposal are released at once so their references are never leaked.
        lease.Release();
    }

    public void Dispose()
    {
        PreparationCacheLease[] leases;
        lock (_lock)
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            leases = _leases.ToArray();
            _leases.Clear();
        }
        // Unregistering first keeps the token callback from running Dispose again; the _disposed
        // flag already makes a second call return early.
        _cancellationTokenRegistration.Unregister();
        foreach (var lease in leases)
        {
            lease.Release();
        }
    }
}
