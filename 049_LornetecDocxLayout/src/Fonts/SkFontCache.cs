using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// Memoizes one SKFont per typeface instance, keyed by point size.
/// </summary>
internal static class SkFontCache
{
    /// <summary>
    /// Typeface → size → font. Weak at the typeface end only: the per-size fonts handed out
    /// here are never disposed, and entries die with the typeface. Each size's font is built
    /// under its own Lazy so no caller is handed a font another thread is still constructing.
    /// </summary>
    private static readonly ConditionalWeakTable<SKTypeface, ConcurrentDictionary<float, Lazy<SKFont>>> FontsByTypeface = new();

    /// <summary>The font for <paramref name="typeface"/> at <paramref name="sizePoints"/> — built once, shared.</summary>
    public static SKFont Get(SKTypeface typeface, double sizePoints)
    {
        ArgumentNullException.ThrowIfNull(typeface);

        // One dictionary per typeface instance, not per family, so two loads of the same face get
        // separate caches.
        ConcurrentDictionary<float, Lazy<SKFont>> bySize = FontsByTypeface.GetValue(typeface, static _ => new ConcurrentDictionary<float, Lazy<SKFont>>());

        // The size key is the float the font is built with, so doubles that round to the same
        // float share one font; Lazy stops two racing adders from each building a font.
        return bySize.GetOrAdd((float)sizePoints, static (size, face) => new Lazy<SKFont>(() => SkFontFactory.Create(face, size)), typeface).Value;
    }
}
