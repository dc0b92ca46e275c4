/*
 * Holds a text shaper and two snapping flags that are fixed at construction. Its public entry
 * points take a SkiaSharp canvas together with layout line, run and page frames, a style resource
 * cache and the page height. Glyph outlines are drawn by building one path for a filtered draw run
 * and drawing it with the style's paint. A HarfBuzz-built path is preferred; only when that yields
 * no path are the glyph IDs outlined from a face, first a distinct draw face if one is set and
 * then the base typeface. The painter keeps no state besides its constructor inputs, and callers
 * own and dispose any path it returns.
 */
using System.Collections.Frozen;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Text;
using Lornetec.Docx.Rendering.Fonts;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Painting;

/// <summary>
/// Every method is marked NoInlining, so the JIT keeps each one as its own call frame rather than
/// folding it into callers.
/// </summary>
internal sealed class GlyphPainter(ITextShaper shaper, bool snapGlyphOrigins, bool snapBaselines)
{
    /// <summary>
    /// Copying each primary-constructor parameter into a readonly field of the same name means
    /// members read the field, so these values cannot be reassigned after construction.
    /// </summary>
    private readonly ITextShaper shaper = shaper;
    private readonly bool snapGlyphOrigins = snapGlyphOrigins;
    private readonly bool snapBaselines = snapBaselines;
    private const float GridEpsilon = 0.05f;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void PaintRun(SKCanvas canvas, LineFrame line, RunFrame run, StyleResourceCache styleResources, double pageHeight, GlyphPaintCensus? census = null, TrackedPenContext trackedPen = default, bool scaledTextAsOutlines = false, bool underlineTrailingSpaces = false, bool textAsOutlines = false, SKMatrix? outlineWarp = null)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public List<SKRect> GlyphInkRects(LineFrame line, RunFrame run, StyleResourceCache styleResources, double pageHeight, TrackedPenContext trackedPen = default)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public SKRect? GlyphOutlineBounds(LineFrame line, RunFrame run, StyleResourceCache styleResources, double pageHeight, TrackedPenContext trackedPen = default)
        => null;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private (StyleResources Resources, InvisibleGlyphFilter.DrawRun Draw)? PositionForPaint(LineFrame line, RunFrame run, StyleResourceCache styleResources, double pageHeight, TrackedPenContext trackedPen)
    {
        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void PaintRunHighlight(SKCanvas canvas, LineFrame line, RunFrame run, (double Top, double Bottom)? highlightBand, StyleResourceCache styleResources, double pageHeight, TrackedPenContext trackedPen = default)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void PaintLineNumbers(SKCanvas canvas, PageFrame page, StyleResourceCache styleResources, double pageHeight, GlyphPaintCensus? census = null) { }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private PositionedGlyphRun? DrawGlyphs(SKCanvas canvas, string text, RunProperties style, StyleResources resources, double originX, float baseline, double spaceExpansion, byte level = 0, GlyphPaintCensus? census = null, TrackedPenContext trackedPen = default, bool asOutlines = false, double characterExpansion = 0, string? shapingBefore = null, string? shapingAfter = null, TextEffectInk? effect = null, SKMatrix? outlineWarp = null)
    {
        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void DrawEffectGlyphs(SKCanvas canvas, StyleResources resources, InvisibleGlyphFilter.DrawRun draw,
        TextEffectInk effect, bool asOutlines, GlyphPaintCensus? census, SKMatrix? outlineWarp = null)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void DrawGlyphText(SKCanvas canvas, StyleResources resources, InvisibleGlyphFilter.DrawRun draw, SKPaint paint, GlyphPaintCensus? census)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static bool IsCharacterScaled(RunProperties style) => true;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static float LeaderPitch(double glyphAdvance, double tracking) => 0f;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static float LeaderPitch(double glyphAdvance, double tracking, PageDeviceGrid grid) => 0f;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void DrawGlyphOutlines(SKCanvas canvas, StyleResources resources, InvisibleGlyphFilter.DrawRun draw, SKMatrix? outlineWarp = null)
    {
        // An empty run returns before any path is built, so no path is allocated and nothing is
        // drawn.
        if (draw.Glyphs.Length == 0) return;
        using SKPath? path = GlyphOutlinePath(resources, draw, outlineWarp);
        // A null path means no outline could be produced for these glyphs; the run is then skipped
        // without drawing or throwing.
        if (path is not null) canvas.DrawPath(path, resources.Paint);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static SKPath? GlyphOutlinePath(StyleResources resources, InvisibleGlyphFilter.DrawRun draw, SKMatrix? outlineWarp = null)
    {
        using SKPath? blobPath = HarfBuzzGlyphPath.PathFor(resources, draw, outlineWarp);
        // blobPath is disposed when this method exits, so a non-empty result is copied into a new
        // SKPath that the caller owns. An empty HarfBuzz path returns null at once and does not
        // fall back to the face outlines below.
        if (blobPath is not null) return blobPath.IsEmpty ? null : new SKPath(blobPath);
        // The draw face is tried only when it is set and is a different object from Typeface.
        // ReferenceEquals compares identity, not font equality, so the same face instance is never
        // outlined twice.
        SKPath? faceOutlined = resources.FaceForDraw is { } drawFace
            && !ReferenceEquals(drawFace, resources.Typeface)
            ? WordInkBounds.OutlinePath(drawFace, draw.Glyphs)
            : null;
        // If the draw face gave no path, or was skipped, the base typeface is outlined instead; a
        // null from this call leaves the caller with nothing to draw.
        return faceOutlined ?? WordInkBounds.OutlinePath(resources.Typeface, draw.Glyphs);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SnapOriginsIfEnabled(PositionedGlyphRun glyphRun, RunProperties? style, SKFont font, byte level, TrackedPenContext trackedPen, PageDeviceGrid? grid)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static float? UnderlineRight(LineFrame line, RunFrame run, PositionedGlyphRun glyphRun)
    {
        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static float HighlightFillRight(LineFrame line, RunFrame run, PositionedGlyphRun glyphRun)
    {
        return 0;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void PaintTabHighlights(SKCanvas canvas, LineFrame line, (double Top, double Bottom) band)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool HasVisibleContent(string text)
    {
        return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static int TrailingWhitespaceCount(string text)
    {
        return 0;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static int? FirstGlyphOfTrailingWhitespace(string text, int trailing, PositionedGlyphRun glyphRun)
    {
        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public (double Top, double Bottom) HighlightBandY(LineFrame line, StyleResourceCache styleResources) => default;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void PaintLeaders(SKCanvas canvas, LineFrame line, StyleResourceCache styleResources, double pageHeight)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void PaintTabDecorations(SKCanvas canvas, LineFrame line, StyleResourceCache styleResources, double pageHeight)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public void PaintRunBorders(SKCanvas canvas, LineFrame line, StyleResourceCache styleResources, StrokeFloor floor, double pageHeight)
    {
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static int TrimWhitespaceAfterClosingPad(IReadOnlyList<RunFrame> runs, int start, int end) => 0;

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void StrokeRunBorderSpan(SKCanvas canvas, LineFrame line, IReadOnlyList<RunFrame> runs,
        int start, int end, RunBorder border, StyleResourceCache styleResources, StrokeFloor floor, double pageHeight)
    {
    }
}
