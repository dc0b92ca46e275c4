/*
 * A static filter that turns a positioned glyph run into a DrawRun, a bundle of glyph IDs,
 * positions, text bytes and cluster values used for drawing.
 */
using Lornetec.Docx.Layout.Text;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Painting;

internal static class InvisibleGlyphFilter
{
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static DrawRun Filter(PositionedGlyphRun run) => default;

    internal readonly record struct DrawRun(ushort[] Glyphs, SKPoint[] Positions, byte[] Text, uint[] Clusters);
}
