/*
 * Keeps query JSON in memory for one matter at a time. Put stores it and returns its view URL,
 * TryGet maps such a URL back to the JSON, and one lock guards the map, the byte total and the
 * counter.
 */
using System.Security.Cryptography;
using System.Text;

namespace Lornetec.Bind.Engine.Bridge;

/// <summary><c>custom://bind/view/&lt;query&gt;/&lt;hash&gt;@&lt;revision&gt;</c> → the query JSON. Bounded by size, the oldest entry going first; another matter's first entry clears the rest.</summary>
public sealed class ViewUrlStore
{
    private readonly Lock _lock = new();
    private readonly long _capBytes;
    private readonly Dictionary<(string Query, string Hash), Entry> _store = new();
    private string? _matter;
    private long _bytes, _seq;
    public const string Prefix = "custom://bind/view/";
    public ViewUrlStore(long capBytes = 64L << 20) => _capBytes = capBytes;

    /// <returns>The URL the view renders. The hash is of the matter and the request, so the same query with other criteria gets another URL.</returns>
    public string Put(string matterId, string query, ReadOnlySpan<byte> request, long revision, byte[] json)
    {
        var hash = Hash(matterId, request);
        lock (_lock)
        {
            // A Put from any other matter, or the first Put after Clear, empties the store.
            if (_matter != matterId) { _store.Clear(); _bytes = 0; _matter = matterId; }
            if (_store.Remove((query, hash), out var old)) _bytes -= old.Json.Length;
            _store[(query, hash)] = new Entry(revision, json, ++_seq);
            _bytes += json.Length;
            // The entry just added has the highest sequence number, so it is never evicted. A
            // single entry larger than the cap therefore stays.
            while (_bytes > _capBytes && _store.Count > 1)
            {
                var (key, value) = _store.MinBy(x => x.Value.Seq);
                _store.Remove(key);
                _bytes -= value.Json.Length;
            }
        }
        return $"{Prefix}{query}/{hash}@{revision}";
    }

    public bool TryGet(string url, out byte[] json)
    {
        json = Array.Empty<byte>();
        if (!url.StartsWith(Prefix, StringComparison.Ordinal)) return false;
        var rest = url[Prefix.Length..];
        var at = rest.LastIndexOf('@');
        // Splitting on the last '@' and then on the last '/' before it lets the query itself
        // contain '/'.
        if (at < 0 || !long.TryParse(rest[(at + 1)..], out var revision)) return false;
        var slash = rest.LastIndexOf('/', at);
        if (slash < 0) return false;
        // A URL whose revision differs from the stored one misses, so a Put with a new revision
        // makes older URLs for that query and hash miss.
        lock (_lock)
            if (_store.TryGetValue((rest[..slash], rest[(slash + 1)..at]), out var entry) && entry.Revision == revision)
            { json = entry.Json; return true; }
        return false;
    }

    public void Clear() { lock (_lock) { _store.Clear(); _bytes = 0; _matter = null; } }

    private static string Hash(string matterId, ReadOnlySpan<byte> request)
    {
        using var h = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        h.AppendData(Encoding.UTF8.GetBytes(matterId + '\0'));
        h.AppendData(request);
        // Only the first 16 bytes of the SHA-256 digest are kept, giving 32 lowercase hex
        // characters. The NUL byte keeps the matter id apart from the request bytes.
        return Convert.ToHexStringLower(h.GetHashAndReset(), 0, 16);
    }

    private sealed record Entry(long Revision, byte[] Json, long Seq);
}
