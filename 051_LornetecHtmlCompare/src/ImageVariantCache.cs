/*
 * Maps image data to a shared ImageVariants object in a least-recently-used cache guarded by one
 * lock. The key is the hex SHA-256 of the base64 payload, taken after trimming and dropping
 * anything up to "base64,". A hit moves its node to the front of the list. A miss adds a new,
 * empty ImageVariants at the front and evicts the tail once the count exceeds capacity.
 */
using System.Security.Cryptography;
using System.Text;

namespace Lornetec.Html.Compare;

/// <summary>
/// Caches preloaded display variants for source images used in comparison output.
/// </summary>
public sealed class ImageVariantCache
{
    private readonly int _capacity;
    /// <summary>
    /// Maps each key to its list node, so a hit can find and move its node without scanning the
    /// list. The dictionary and the list always hold the same entries.
    /// </summary>
    private readonly Dictionary<string, LinkedListNode<CacheEntry>> _entriesByKey;
    /// <summary>
    /// The front holds the most recently used entry, and the back holds the next one to be evicted.
    /// </summary>
    private readonly LinkedList<CacheEntry> _lruList;
    private readonly Lock _syncLock = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="ImageVariantCache"/> class.
    /// </summary>
    /// <param name="capacity">The maximum number of source images to retain in cache.</param>
    public ImageVariantCache(int capacity = 50)
    {
        if (capacity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(capacity), "Capacity must be positive.");
        }

        _capacity = capacity;
        _entriesByKey = [];
        _lruList = [];
    }

    /// <summary>
    /// Gets preloaded variants for the supplied source image data and reuses it when unchanged.
    /// </summary>
    public ImageVariants GetOrCreate(string? base64Data)
    {
        // The key depends only on the input, so hashing happens before the lock is taken.
        var key = CreateCacheKey(base64Data);

        lock (_syncLock)
        {
            if (_entriesByKey.TryGetValue(key, out var existingNode))
            {
                Touch(existingNode);
                return existingNode.Value.Variants;
            }

            // A miss hands back a fresh, empty ImageVariants. Later calls with the same data get
            // this same instance for as long as it stays cached.
            var entry = new CacheEntry(key, new ImageVariants());
            var newNode = _lruList.AddFirst(entry);
            _entriesByKey[key] = newNode;

            // With capacity 2, a third distinct key makes the count 3 and the tail is evicted.
            // Capacity is at least 1, so the new entry at the front is never the one removed.
            if (_entriesByKey.Count > _capacity)
            {
                RemoveLeastRecentlyUsed();
            }

            return entry.Variants;
        }
    }

    private static string CreateCacheKey(string? base64Data)
    {
        var normalized = NormalizeBase64(base64Data);
        var bytes = Encoding.UTF8.GetBytes(normalized);
        var hash = SHA256.HashData(bytes);

        var builder = new StringBuilder(hash.Length * 2);
        foreach (var value in hash)
        {
            // Using "X2" with the invariant culture gives 64 upper-case hex characters for the
            // 32-byte hash.
            builder.Append(value.ToString("X2", System.Globalization.CultureInfo.InvariantCulture));
        }

        return builder.ToString();
    }

    private static string NormalizeBase64(string? base64Data)
    {
        // Null, empty and whitespace-only input all hash the same empty string, so they share one
        // entry.
        if (string.IsNullOrWhiteSpace(base64Data))
        {
            return string.Empty;
        }

        var trimmed = base64Data.Trim();
        // The match ignores case, so "data:image/png;BASE64,AAAA" and plain "AAAA" produce the
        // same key.
        var marker = trimmed.IndexOf("base64,", StringComparison.OrdinalIgnoreCase);
        if (marker < 0)
        {
            return trimmed;
        }

        return trimmed[(marker + "base64,".Length)..];
    }

    private void Touch(LinkedListNode<CacheEntry> node)
    {
        // A null List means the node is no longer in the list. A node already at the front needs
        // no move.
        if (node.List is null || node.List.First == node)
        {
            return;
        }

        _lruList.Remove(node);
        _lruList.AddFirst(node);
    }

    private void RemoveLeastRecentlyUsed()
    {
        var node = _lruList.Last;
        if (node is null)
        {
            return;
        }

        // The key and the node are removed together, so the dictionary and the list stay in step.
        _entriesByKey.Remove(node.Value.Key);
        _lruList.RemoveLast();
    }

    private sealed record CacheEntry(string Key, ImageVariants Variants);
}
