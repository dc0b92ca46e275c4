/*
 * Keeps a process-wide, thread-safe set of trusted export entries, keyed by name plus lowercased
 * hash, each expiring after a time-to-live. Announce and GetPending both drop expired entries
 * first. Announce then inserts or replaces the given entries and, if the count exceeds the cap,
 * evicts the ones expiring soonest.
 */
using System.Collections.Concurrent;

namespace Lornetec.HttpListener.Sweeper;

/// <summary>
/// In-memory store for desktop export trust announcements.
/// </summary>
public sealed class DesktopExportTrustStore
{
    private static readonly DesktopExportTrustStore s_instance = new DesktopExportTrustStore();

    public static DesktopExportTrustStore Instance => s_instance;

    /// <summary>
    /// Applied by CreateEntry when the caller passes no ttl.
    /// </summary>
    private static readonly TimeSpan s_defaultTtl = TimeSpan.FromMinutes(10);

    public const int MaxEntries = 1000;

    private readonly ConcurrentDictionary<string, DesktopExportTrustEntry> _entries = new();

    public void Announce(IEnumerable<DesktopExportTrustEntry> entries)
    {
        PruneExpired();

        foreach (DesktopExportTrustEntry entry in entries)
            _entries[Key(entry.Name, entry.Sha256)] = entry;

        EnforceCap();
    }

    public IReadOnlyList<DesktopExportTrustEntry> GetPending()
    {
        PruneExpired();
        // Returns a copied array, so later announcements or pruning don't change what the caller
        // holds.
        return _entries.Values.ToArray();
    }

    public void ClearForTests() => _entries.Clear();

    public static DesktopExportTrustEntry CreateEntry(
        string name,
        string sha256,
        string? profileId,
        string? exportId,
        TimeSpan? ttl = null)
    {
        return new DesktopExportTrustEntry(
            Name: name,
            Sha256: sha256.ToLowerInvariant(),
            ProfileId: profileId,
            ExportId: exportId,
            ExpiresAtUtc: DateTime.UtcNow + (ttl ?? s_defaultTtl));
    }

    private void PruneExpired()
    {
        DateTime now = DateTime.UtcNow;
        // ConcurrentDictionary allows removal while it is being enumerated, so expired entries are
        // removed in the same pass.
        foreach (KeyValuePair<string, DesktopExportTrustEntry> kv in _entries)
        {
            if (kv.Value.ExpiresAtUtc <= now)
                _entries.TryRemove(kv.Key, out _);
        }
    }

    private void EnforceCap()
    {
        if (_entries.Count <= MaxEntries)
            return;

        KeyValuePair<string, DesktopExportTrustEntry>[] all = _entries.ToArray();
        // Example: 1005 entries after an announce gives an overflow of 5, so the five entries with
        // the earliest expiry are removed.
        int overflow = all.Length - MaxEntries;
        foreach (KeyValuePair<string, DesktopExportTrustEntry> kv in
            all.OrderBy(kv => kv.Value.ExpiresAtUtc).Take(overflow))
        {
            _entries.TryRemove(kv.Key, out _);
        }
    }

    private static string Key(string name, string sha256)
        => name + sha256.ToLowerInvariant();
}
