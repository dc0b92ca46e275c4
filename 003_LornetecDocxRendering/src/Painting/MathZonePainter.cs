/*
 * Paints a math zone frame onto a SkiaSharp canvas, configured by two snapping flags and
 * optionally given a font subset session and a page device grid.
 */
using System.Collections.Frozen;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Rendering.Fonts;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Painting;

internal sealed class MathZonePainter(bool snapGlyphInkSizeToWordPpemGrid, bool snapGlyphOriginsToWordDeviceGrid)
{
    /// <summary>
    /// The two constructor flags are kept as readonly fields under shorter names, so they stay
    /// fixed for the painter's lifetime.
    /// </summary>
    private readonly bool snapInkSize = snapGlyphInkSizeToWordPpemGrid;
    private readonly bool snapGlyphOrigins = snapGlyphOriginsToWordDeviceGrid;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void Paint(SKCanvas canvas, MathZoneFrame zone, FontSubsetSession? subsets = null, PageDeviceGrid? pageGrid = null) { }
}
