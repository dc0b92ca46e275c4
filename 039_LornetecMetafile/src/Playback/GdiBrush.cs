/*
 * Models a logical GDI brush as a style, colour, hatch and optional pattern image, with a
 * solid-colour factory and one shared null brush; SameAs decides whether two brushes would paint
 * alike.
 */
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>A logical GDI brush (CreateBrushIndirect / CreateSolidBrush /
/// CreatePatternBrush / CreateDIBPatternBrushPt).</summary>
internal sealed class GdiBrush : GdiObject
{
    public const uint BsSolid = 0, BsNull = 1, BsHatched = 2, BsPattern = 3, BsDibPattern = 5, BsDibPatternPt = 6;

    public uint Style { get; init; }
    public SKColor Color { get; init; }
    public uint Hatch { get; init; }
    public SKImage? Pattern { get; init; }
    public bool MonoPattern { get; init; }

    public bool IsNull => Style == BsNull;

    public static GdiBrush Solid(SKColor color) => new() { Style = BsSolid, Color = color };

    public bool SameAs(GdiBrush other)
    {
        if (ReferenceEquals(this, other))
        {
            return true;
        }
        // Pattern images match only when they are the same instance, and MonoPattern is left out
        // of the comparison.
        return Style == other.Style && Color == other.Color && Hatch == other.Hatch &&
               ReferenceEquals(Pattern, other.Pattern);
    }

    public static readonly GdiBrush NullBrush = new() { Style = BsNull };
}
