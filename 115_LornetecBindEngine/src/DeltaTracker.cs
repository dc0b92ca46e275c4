using System.Text.Json;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine;

/// <summary>
/// What a view endpoint sent at each revision. A poll that names an earlier revision
/// can then be answered with only the rows changed since that revision and the ids
/// removed since, instead of the whole view.
///
/// At most <see cref="Revisions"/> revisions are kept for each view key. At most
/// <see cref="KeysPerKind"/> keys are kept for each kind, and the least recently served
/// key goes first. A revision that is no longer remembered gets the whole view.
/// </summary>
internal sealed class DeltaTracker
{
    /// <summary>The revisions of each view key remembered; older ones are forgotten.</summary>
    public const int Revisions = 32;

    /// <summary>The keys remembered for each kind; the rest are forgotten.</summary>
    public const int KeysPerKind = 16;

    // view key → (revision → (row id → hash of the row as served at that revision)).
    private readonly Dictionary<string, SortedDictionary<int, Dictionary<string, ulong>>>
        history = new(StringComparer.Ordinal);

    // kind → its served view keys, most recently served first.
    private readonly Dictionary<string, LinkedList<string>> served = new(StringComparer.Ordinal);

    /// <summary>
    /// The rows of <paramref name="view"/> that changed since revision <paramref name="since"/>
    /// and the ids removed since then. Where that revision is not remembered, this returns
    /// the whole view and no removals.
    /// </summary>
    public (IReadOnlyList<T>? Rows, IReadOnlyList<string>? Removed) Delta<T>(
        string view, int revision, IReadOnlyList<T> rows, Func<T, string> idOf, int? since)
    {
        // A repeated id keeps the hash of its last row.
        Dictionary<string, ulong> now = new(StringComparer.Ordinal);
        foreach (T r in rows)
            now[idOf(r)] = Hash(JsonSerializer.SerializeToUtf8Bytes(r, BindJson.Options));

        // Touch runs first so this key sits at the front and can't be evicted by the trimming it
        // triggers.
        Touch(view);
        if (!history.TryGetValue(view, out SortedDictionary<int, Dictionary<string, ulong>>? byRev))
            history[view] = byRev = new();
        // Re-serving a revision replaces its snapshot. A poll with since equal to it then gets no
        // rows.
        byRev[revision] = now;
        // Revisions are sorted ascending, so this drops the lowest. A revision stored below all 32
        // others is dropped at once.
        while (byRev.Count > Revisions)
            byRev.Remove(byRev.First().Key);

        // Only when the client's own revision is still remembered — else a full view,
        // which is never wrong, just the old size.
        if (since is not { } s || !byRev.TryGetValue(s, out Dictionary<string, ulong>? was))
            return (rows, null);

        // A row counts as changed when its id is new or its hash differs. Equal hashes count as
        // unchanged.
        return (
            rows.Where(r => !was.TryGetValue(idOf(r), out ulong h) || h != now[idOf(r)]).ToList(),
            was.Keys.Where(id => !now.ContainsKey(id)).ToList());
    }

    /// <summary>How many view keys of <paramref name="kind"/> are remembered.</summary>
    public int Kept(string kind) => served.TryGetValue(kind, out LinkedList<string>? k) ? k.Count : 0;

    /// <summary>Marks a served key as the kind's most recent, forgetting its deltas once over <see cref="KeysPerKind"/>.</summary>
    private void Touch(string view)
    {
        // The kind is the text before the first ':', so "bundle:7" is kind "bundle". A key with no
        // ':' is its own kind.
        int at = view.IndexOf(':', StringComparison.Ordinal);
        string kind = at < 0 ? view : view[..at];
        if (!served.TryGetValue(kind, out LinkedList<string>? keys))
            served[kind] = keys = new();
        // Remove then AddFirst keeps each key once in the list, moved to the front.
        keys.Remove(view);
        keys.AddFirst(view);
        while (keys.Count > KeysPerKind)
        {
            // An evicted key loses all its revisions, so its next poll gets the whole view.
            history.Remove(keys.Last!.Value);
            keys.RemoveLast();
        }
    }

    /// <summary>The 64-bit FNV-1a hash of a serialised row.</summary>
    private static ulong Hash(ReadOnlySpan<byte> bytes)
    {
        // The FNV-1a 64-bit offset basis and prime. The multiply relies on unchecked arithmetic
        // wrapping modulo 2^64.
        ulong hash = 14695981039346656037ul;
        foreach (byte b in bytes)
            hash = (hash ^ b) * 1099511628211ul;
        return hash;
    }
}
