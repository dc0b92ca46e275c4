using log4net;

using System.Collections.Concurrent;

namespace Lornetec.Sweeper.UI.Ipc;

/// <summary>
/// Bounded, TTL-limited memory of file origins keyed by an opaque
/// token. All access is serialized under a single lock.
/// </summary>
internal sealed class CleanOriginStore
{
    private static readonly ILog _log = LogManager.GetLogger(typeof(CleanOriginStore));

    /// <summary>
    /// Eviction runs whenever either bound is exceeded, so each store leaves at most 40 entries and
    /// at most 128 MiB (134,217,728 bytes) counted by array length.
    /// </summary>
    private const int MaxEntries = 40;
    private const long MaxBytes = 128L * 1024 * 1024;

    private static readonly TimeSpan EntryTimeToLive = TimeSpan.FromMinutes(30);
    private readonly Dictionary<string, Entry> _entries =
        new Dictionary<string, Entry>(StringComparer.Ordinal);
    private readonly object _sync = new();
    private readonly Func<DateTime> _utcNow;

    private long _bytes;

    internal CleanOriginStore(Func<DateTime> utcNow)
    {
        _utcNow = utcNow;
    }

    /// <summary>
    /// Store an origin and return the token that names it.
    /// </summary>
    /// <param name="original">Bytes to retain.</param>
    /// <returns>Opaque token for later lookup.</returns>
    public string Put(byte[] original)
    {
        string token = Guid.NewGuid().ToString("N");
        lock (_sync)
        {
            _entries[token] = new Entry
            {
                Bytes = original,
                Stored = _utcNow(),
            };
            // The running byte total must rise and fall exactly as entries are added and removed;
            // Remove only subtracts when the key was really present.
            _bytes += original.Length;
            EvictLocked();
        }

        return token;
    }

    /// <summary>
    /// Look an origin up and report whether it was still present.
    /// </summary>
    /// <param name="token">Token previously returned by Put.</param>
    /// <param name="original">Stored bytes when present.</param>
    /// <returns>True when the token was found and not expired.</returns>
    public bool TryGet(string token, out byte[] original)
    {
        lock (_sync)
        {
            // An entry exactly 30 minutes old still counts as live; expiry needs strictly more.
            if (_entries.TryGetValue(token, out Entry? entry)
                && _utcNow() - entry.Stored <= EntryTimeToLive)
            {
                // Reads are activity too: an origin is retained across a
                // whole editing session disjoint from its cleaning, so
                // storage ordering would evict actively-used origins.
                entry.Stored = _utcNow();
                original = entry.Bytes;
                return true;
            }

            // An expired entry is dropped on the read that finds it, so it stops counting against
            // the bounds.
            if (entry != null)
            {
                Remove(token, entry);
            }
        }

        original = Array.Empty<byte>();
        return false;
    }

    /// <summary>
    /// Drop one origin immediately. Missing tokens are a benign no-op.
    /// </summary>
    /// <param name="token">Token to forget.</param>
    public void Forget(string token)
    {
        lock (_sync)
        {
            if (_entries.TryGetValue(token, out Entry? entry))
            {
                Remove(token, entry);
            }
        }
    }

    private void EvictLocked()
    {
        DateTime now = _utcNow();
        // ToList snapshots the expired entries first, because removing from the dictionary while
        // enumerating it would throw.
        foreach (KeyValuePair<string, Entry> kv in
            _entries.Where(kv => now - kv.Value.Stored > EntryTimeToLive).ToList())
        {
            Remove(kv.Key, kv.Value);
        }

        // Oldest Stored goes first, and reads refresh Stored, so this evicts the least recently
        // used. A single origin larger than MaxBytes evicts everything, including itself, and its
        // token is then never found.
        while (_entries.Count > MaxEntries || _bytes > MaxBytes)
        {
            KeyValuePair<string, Entry> first =
                _entries.OrderBy(kv => kv.Value.Stored).FirstOrDefault();
            // A default pair has a null key, which only happens when the dictionary is empty;
            // breaking stops an endless loop.
            if (first.Key == null)
            {
                break;
            }

            _log.Info($"[CleanOrigin] Evicting {first.Key} to stay within bounds " +
                       $"(entries={_entries.Count}, bytes={_bytes})");
            Remove(first.Key, first.Value);
        }
    }

    private void Remove(string token, Entry entry)
    {
        if (_entries.Remove(token))
        {
            _bytes -= entry.Bytes.Length;
        }
    }

    private sealed class Entry
    {
        public byte[] Bytes { get; init; } = Array.Empty<byte>();
        public DateTime Stored { get; set; }
    }
}
