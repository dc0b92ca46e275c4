using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>
/// Glyph ink measurer for stretched strokes: the fraction bar, the surd, stretched operators. Each glyph's ink bounds at font em 1000 is cached per typeface,
/// so any size multiplies to its visible extent without re-rasterising.
/// </summary>
internal static class MathInk
{
    /// <summary>
    /// Glyph metrics are taken at this em size and scaled linearly, so a 12pt request multiplies
    /// the cached value by 12/1000.
    /// </summary>
    private const float UnitSize = 1000f;

    /// <summary>
    /// Keyed weakly on the typeface, so a typeface that is no longer referenced drops its cached
    /// glyph sizes with it.
    /// </summary>
    private static readonly ConditionalWeakTable<SKTypeface, ConcurrentDictionary<ushort, (double Width, double Height)>> Cache = new();

    /// <summary>Ink (Width, Height) of glyph `glyph` of `typeface` at font size `em`.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static (double Width, double Height) Of(SKTypeface typeface, ushort glyph, double em)
    {
        var unit = Cache.GetValue(typeface, _ => new ConcurrentDictionary<ushort, (double, double)>()).GetOrAdd(
            glyph, g => Measure(typeface, g));
        // Example: a cached width of 500 at em 24 gives 500 * 24 / 1000 = 12.
        return (unit.Width * em / UnitSize, unit.Height * em / UnitSize);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static (double Width, double Height) Measure(SKTypeface tf, ushort g)
    {
        using var font = new SKFont(tf, UnitSize);
        // A glyph with no outline measures as an empty path, giving zero ink instead of failing.
        var ink = font.GetGlyphPath(g) ?? new SKPath();
        var b = ink.TightBounds;
        ink.Dispose();
        return (b.Width, b.Height);
    }
}
