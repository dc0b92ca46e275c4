/*
 * Describes a logical GDI pen whose Style packs the line style, end cap and join into one value,
 * which the derived properties split apart by masking.
 */
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>A logical GDI pen (CreatePen / CreatePenIndirect /
/// ExtCreatePen).</summary>
internal sealed class GdiPen : GdiObject
{
    public const uint PsSolid = 0x00000000, PsDash = 0x00000001, PsDot = 0x00000002,
        PsDashDot = 0x00000003, PsDashDotDot = 0x00000004, PsNull = 0x00000005,
        PsInsideFrame = 0x00000006, PsUserStyle = 0x00000007, PsAlternate = 0x00000008;
    public const uint EndCapRound = 0x00000000, EndCapSquare = 0x00000100, EndCapFlat = 0x00000200;
    public const uint JoinRound = 0x00000000, JoinBevel = 0x00001000, JoinMiter = 0x00002000;
    public const uint TypeGeometric = 0x00010000;

    public uint Style { get; init; }
    public float Width { get; init; }
    public SKColor Color { get; init; }
    public bool Cosmetic { get; init; }
    public float[]? UserStyle { get; init; }
    public bool NonSolidBrush { get; init; }

    /// <summary>
    /// For a Style of 0x00012101, LineStyle is 1 (PsDash), EndCap is 0x100 (square) and Join is
    /// 0x2000 (miter); the TypeGeometric bit lies outside all three masks.
    /// </summary>
    public uint LineStyle => Style & 0x0F;
    public uint EndCap => Style & 0x0F00;
    public uint Join => Style & 0xF000;
    /// <summary>
    /// Only the line-style nibble decides this, so PsNull combined with any cap or join bits still
    /// counts as null.
    /// </summary>
    public bool IsNull => LineStyle == PsNull;

    public static GdiPen Stock(SKColor color) =>
        new() { Style = PsSolid, Width = 0, Color = color, Cosmetic = true };

    public static readonly GdiPen NullPen = new() { Style = PsNull, Cosmetic = true };
}
