/*
 * Holds the canvas and the services one page's content is painted through: stroke floor, style
 * cache, glyph, math and WordArt painters, font subsets, glyph census, diagnostics, metafile
 * context and paint settings. TextStretch maps an arch-up warped text box's laid-out children onto
 * the box rectangle with a scale-and-translate matrix, so that the natural content bounds fill the
 * frame exactly.
 */
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Rendering.Fonts;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Painting;

internal sealed class PageContentPainter
{
    private SKCanvas canvas;
    private StrokeFloor floor;
    private StyleResourceCache styleResources;
    private GlyphPainter glyphPainter;
    private MathZonePainter mathZonePainter;
    private WordArtPainter wordArtPainter;
    private FontSubsetSession? subsets;
    private GlyphPaintCensus census;
    private RenderDiagnostics? diagnostics;
    private MetafilePaintContext? metafiles;
    private bool underlineTrailingSpaces;
    private bool legacyWordArtPlacement;
    private PaintSettings settings;
    /// <summary>
    /// Only the page height is kept from the bounds passed to the constructor.
    /// </summary>
    private readonly double currentPageHeight;
    private readonly SKRect sheet;
    private readonly Dictionary<RunFrame, TrackedPenContext> trackedPen = new();
    private int drawingMlGroupDepth;
    private int warpedTextBoxDepth;

    private static readonly AnchoredPlaceholderContent InlineImagePlaceholder = new("inline-image");

    /// <summary>
    /// Both axes set to Inline; PaintAnchoredContent's own default for this pair is default, not
    /// this value.
    /// </summary>
    private static readonly (FloatingAlignment, FloatingAlignment) InlineAnchorAlignment =
        (FloatingAlignment.Inline, FloatingAlignment.Inline);

    public PageContentPainter(SKCanvas canvas, LayoutRect pageBounds, StrokeFloor floor,
        StyleResourceCache styleResources, GlyphPainter glyphPainter, MathZonePainter mathZonePainter,
        WordArtPainter wordArtPainter, FontSubsetSession? subsets = null,
        GlyphPaintCensus? census = null, RenderDiagnostics? diagnostics = null,
        MetafilePaintContext? metafiles = null, bool underlineTrailingSpaces = false,
        bool legacyWordArtPlacement = false, PaintSettings settings = default)
    {
        this.canvas = canvas;
        this.floor = floor;
        this.styleResources = styleResources;
        this.glyphPainter = glyphPainter;
        this.mathZonePainter = mathZonePainter;
        this.wordArtPainter = wordArtPainter;
        this.subsets = subsets;
        // With no census passed, a fresh one is created, so the field is non-null for every
        // instance.
        this.census = census ?? new(new());
        this.diagnostics = diagnostics;
        this.metafiles = metafiles;
        this.underlineTrailingSpaces = underlineTrailingSpaces;
        this.legacyWordArtPlacement = legacyWordArtPlacement;
        this.settings = settings;
        currentPageHeight = pageBounds.Height;
    }

    /// <summary>
    /// Init-only, defaulting to an empty dictionary, so lookups work when the caller sets no
    /// highlights.
    /// </summary>
    public IReadOnlyDictionary<LineFrame, List<CommentRangeHighlight>> CommentHighlights { get; init; }
        = new Dictionary<LineFrame, List<CommentRangeHighlight>>();

    public void PaintFloatingObject(FloatingObjectFrame floating)
    {
    }

    public void PaintBlocks(IEnumerable<BlockFrame> blocks)
    {
    }

    private HashSet<LineFrame>? LinesOfCellsBesideSheet(TableFrame table)
    {
        return null;
    }

    private void ClipLineToCell(LayoutRect clip, LineFrame line)
    {
    }

    private bool WordArtMissesSheet(SKRect rect, ShapeTransform transform)
    {
        return true;
    }

    private void PaintLine(LineFrame line)
    {
    }

    private void PaintTextBox(LayoutRect bounds, AnchoredTextBoxContent textBox,
        IReadOnlyList<BlockFrame>? children)
    {
    }

    private SKMatrix? TextStretch(AnchoredTextBoxContent textBox, SKRect rect,
        IReadOnlyList<BlockFrame>? children)
    {
        // Only an arch-up curve with intensity above 0 and at most 1, on a wrap-none shape with a
        // children list, is stretched; anything else gets no matrix.
        if (textBox.Warp is not { Kind: TextWarpKind.ArchUpCurve, Intensity: > 0d and <= 1d }
            || !textBox.Shape.HasWrapNone || children is null)
        {
            return null;
        }

        // Natural bounds are the union of group children's text box bounds and the decorated
        // bounds of non-empty lines; other frames add nothing.
        var natural = children
            .SelectMany(b => b switch
            {
                IReadOnlyGroupFrame { TextBoxBounds: { } childBounds } => new[] { childBounds },
                LineFrame { Bounds.IsEmptyRect: false, BoundsIncludingDecorations: var bounds } => new[] { bounds },
                _ => []
            })
            .Aggregate((Left: double.MaxValue, Top: double.MaxValue, Right: double.MinValue, Bottom: double.MinValue),
                (r, b) => (Math.Min(r.Left, b.Left), Math.Min(r.Top, b.Top), Math.Max(r.Right, b.Right),
                    Math.Max(r.Bottom, b.Bottom)));
        var naturalWidth = natural.Right - natural.Left;
        var naturalHeight = natural.Bottom - natural.Top;
        // With no contributing child the seed stays at max/min values, so the width is negative
        // and no matrix is made.
        if (naturalWidth <= 0 || naturalHeight <= 0)
            return null;

        // A zero, negative or NaN box size also yields null. Otherwise scale is box size over
        // natural size and the translation maps natural left/top onto box left/top: natural x
        // 10..60 onto box left 100, width 200 gives scale 4 and shift 60, so 10 maps to 100 and 60
        // to 300.
        return rect.Width is <= 0 or float.NaN || rect.Height is <= 0 or float.NaN
            ? null
            : SKMatrix.CreateScaleTranslation((float)(rect.Width / naturalWidth), (float)(rect.Height / naturalHeight),
                (float)(rect.Left - natural.Left * (rect.Width / naturalWidth)),
                (float)(rect.Top - natural.Top * (rect.Height / naturalHeight)));
    }

    private void EmitOverflowLines(IReadOnlyList<BlockFrame> children, SKRect clipRect)
    {
    }

    private void PaintAnchoredContent(AnchoredObjectContent content, LayoutRect bounds,
        IReadOnlyList<BlockFrame>? textBoxChildren, IReadOnlyList<GroupChildFrame>? groupChildren,
        (FloatingAlignment, FloatingAlignment) anchorAlignment = default)
    {
    }

    private void PaintGroup(LayoutRect bounds, ShapeTransform transform, IReadOnlyList<GroupChildFrame> children)
    {
    }
}
