using System.Collections.Concurrent;
using System.Security.Cryptography;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// Process-wide store of decoded embedded fonts, keyed by a hash of the font's bytes.
/// </summary>
/// <remarks>
/// Each distinct payload is decoded once and the typeface is kept for the life of the process.
/// Entries are never evicted.
/// </remarks>
internal static class EmbeddedFontStore
{
    /// <summary>
    /// One <see cref="Lazy{T}"/> per distinct font payload, so its decode runs exactly once.
    /// </summary>
    /// <remarks>
    /// <para>
    /// ConcurrentDictionary.GetOrAdd may run its value factory more than once for a contended key and
    /// discard the losers, so the factory must stay side-effect free. Handing it the lazy wrapper
    /// rather than the decoded typeface confines that to creating (never running) a wrapper; the
    /// discarded ones are dereferenced without ever being forced.
    /// </para>
    /// <para>
    /// The key is a SHA-256 digest rather than the raw bytes so the dictionary does not pin a second
    /// copy of every font it has ever seen purely to answer "have I decoded this already".
    /// </para>
    /// </remarks>
    private static readonly ConcurrentDictionary<string, Lazy<SKTypeface?>> Cache = new(StringComparer.Ordinal);

    /// <summary>
    /// Decodes the payload once and returns the typeface for every later call with the same bytes.
    /// </summary>
    /// <param name="fontBytes">The OpenType font.</param>
    /// <returns>The decoded typeface, or <c>null</c> when the bytes are empty or not a font Skia accepts.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="fontBytes"/> is <c>null</c>.</exception>
    public static SKTypeface? Load(byte[] fontBytes)
    {
        // Null is a caller error and throws, while an empty array is an ordinary "no font" answer
        // and never touches the cache.
        ArgumentNullException.ThrowIfNull(fontBytes);
        if (fontBytes.Length == 0)
            return null;

        // Identical payloads from different documents share one key, so each distinct font is
        // hashed on every call but decoded only once.
        var key = Convert.ToHexString(SHA256.HashData(fontBytes));

        // Forcing Value outside GetOrAdd means only the wrapper that won the insert ever decodes;
        // a failed decode caches null, so a rejected payload is never retried.
        return Cache.GetOrAdd(key, _ => new(() => Decode(fontBytes), isThreadSafe: true)).Value;
    }

    /// <summary>
    /// Decodes the payload, or gives up cleanly.
    /// </summary>
    private static SKTypeface? Decode(byte[] fontBytes)
    {
        try
        {
            // SKData copies the bytes so the cached face never depends on the caller's array.
            using var data = SKData.CreateCopy(fontBytes);
            // Disposing the SKData here is fine because the typeface holds its own reference to
            // the copied bytes.
            return SKTypeface.FromData(data);
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException)
        {
            // A payload Skia rejects is treated like one it cannot decode.
            return null;
        }
    }
}
