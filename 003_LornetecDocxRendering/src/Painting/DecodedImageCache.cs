using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using SkiaSharp;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Rendering.Painting;

/// <summary>
/// Decodes raster image references at their target resolution for drawing, caching one surface per distinct target and the prepared
/// metafile per vector graphic. The cache is keyed weakly by the image bytes, so entries drop with their document.
/// </summary>
internal static class DecodedImageCache
{
    /// <summary>
    /// All members are guarded by Gate; Direct keeps null results too, so an undecodable target is
    /// not decoded again.
    /// </summary>
    private sealed class Entry
    {
        public readonly object Gate = new();
        public PreparedMetafile? Metafile;
        public readonly Dictionary<int, SKImage?> Direct = new();
    }

    /// <summary>
    /// Keyed weakly by the byte array instance, so two equal copies of the same bytes get separate
    /// entries.
    /// </summary>
    private static readonly ConditionalWeakTable<byte[], Entry> Cache = new();

    /// <summary>
    /// Gets the shared decoded surface for an image at its display and density target, or null when the bytes are not a decodable raster; repeated frames of one loaded document reuse one decode.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static SKImage? GetOrDecode(ImageRef imageRef, float widthPoints, float heightPoints, ImageDensity density)
    {
        Entry entry = Cache.GetValue(imageRef.Bytes, static bytes => new Entry());
        double scale = density.ScaleFor(widthPoints, heightPoints);
        // The key combines scale and both flips, so a flipped image is decoded separately; two
        // targets whose hashes collide share one entry.
        int directKey = HashCode.Combine(scale, imageRef.HorizontalFlip, imageRef.VerticalFlip);
        lock (entry.Gate)
        {
            if (entry.Direct.TryGetValue(directKey, out SKImage? cached))
            {
                return cached;
            }

            // The decode runs under the entry's lock, so concurrent callers for the same bytes
            // wait and then reuse the single result.
            SKImage? decoded = ImageDecodeGeometry.Decode(imageRef, entry.Metafile, scale);
            entry.Direct[directKey] = decoded;
            return decoded;
        }
    }

    /// <summary>
    /// Gets the shared metafile prepared for display, or null when the bytes are not a recorded vector graphic.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static PreparedMetafile? GetMetafile(ImageRef imageRef)
    {
        Entry entry = Cache.GetValue(imageRef.Bytes, static bytes => new Entry());
        lock (entry.Gate)
        {
            return entry.Metafile;
        }
    }

    /// <summary>Reports whether <see cref="GetOrDecode"/> has produced a raster for this target.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static bool HasRasterDecode(ImageRef imageRef, float widthPoints, float heightPoints, ImageDensity density)
    {
        // Uses TryGetValue rather than GetValue, so asking never creates an entry.
        if (!Cache.TryGetValue(imageRef.Bytes, out Entry? entry))
        {
            return false;
        }

        double scale = density.ScaleFor(widthPoints, heightPoints);
        lock (entry.Gate)
        {
            return entry.Direct.TryGetValue(HashCode.Combine(scale, imageRef.HorizontalFlip, imageRef.VerticalFlip), out SKImage? image) && image is not null;
        }
    }
}
