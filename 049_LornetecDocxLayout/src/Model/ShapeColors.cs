/*
 * Copies a fallback hex color into a shape fill or outline that has none, keeping the other
 * properties. With no fill or outline at all, the result is null unless a fallback exists.
 */
namespace Lornetec.Docx.Layout.Model;

/// <summary>Applies fallback colors to shape fills and outlines.</summary>
internal static class ShapeColors
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static ShapeFill? EffectiveFill(ShapeFill? fill, string? fallbackHex)
    {
        if (fill is null) return fallbackHex is null ? null : new(fallbackHex);
        return new(ColorHex: fill.ColorHex ?? fallbackHex, Alpha: fill.Alpha,
            Gradient: fill.Gradient);
    }

    /// <summary>
    /// With no outline but a fallback color, a new solid outline 0.75 wide is made in that color.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static ShapeOutline? EffectiveOutline(ShapeOutline? outline, string? fallbackHex) =>
        outline is not null ? new(outline.WidthPt, outline.ColorHex ?? fallbackHex, outline.DashStyle,
                outline.KnownDash, outline.JoinStyle) :
            fallbackHex is null ? null : new(0.75, fallbackHex, DashStyle.Solid);
}
