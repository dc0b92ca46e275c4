namespace Lornetec.Bind.Pdf;

using Lornetec.Bind.Text;
using UglyToad.PdfPig.Graphics;
using UglyToad.PdfPig.Graphics.Colors;
using UglyToad.PdfPig.Graphics.Operations;
using TextRenderingMode = UglyToad.PdfPig.Core.TextRenderingMode;

/// <summary>
/// Decides whether a glyph whose code proved to a writer as shown was also seen, so that presence becomes a measured property rather
/// than a consequence of the code being shown.
/// </summary>
internal static class Unseen
{
    /// <summary>How completely a later paint must cover a glyph before it is taken to hide it.</summary>
    public const double Covering = 0.99;

    /// <summary>The reason recorded for a glyph drawn while an enclosing marked-content group is hidden from view.</summary>
    public const string OffLayer = "offLayer";

    private static readonly double[] white = [1, 1, 1];

    /// <summary>Why a glyph was never drawn, decided from its graphics state alone.</summary>
    /// <param name="state">The state in force when the glyph was shown.</param>
    /// <param name="softMasked">Whether a soft mask was current.</param>
    /// <param name="clip">The current clipping path's bounding rectangle, or <c>null</c> when none is set.</param>
    /// <param name="clipShaped">
    /// Whether the current clipping path is more than the rectangle given above, so the glyph's real coverage cannot be established by inspection.
    /// </param>
    /// <param name="box">The glyph's quad, in the same user-space coordinates as <paramref name="clip" />.</param>
    /// <returns>
    /// The reason it is unseen, or <c>null</c> when it was not decided unseen from the state alone — the decision past it, whether a later paint covers it, is <see cref="ByPaints" />.
    /// </returns>
    public static string? ByState(CurrentGraphicsState state, bool softMasked, (double Left, double Bottom, double Right, double Top)? clip, bool clipShaped, Text.Quad box)
    {
        TextRenderingMode mode = state.FontState.TextRenderingMode;
        (float left, float bottom, float right, float top) = GlyphHitTest.Bounds(box);

        // These modes paint nothing, so no alpha, mask or clip needs consulting.
        if (mode is TextRenderingMode.Neither or TextRenderingMode.NeitherClip)
        {
            return "invisible";
        }

        // An alpha constant under ten percent is near enough zero that calling the glyph unseen is right.
        bool fill = RendersFill(mode);
        bool stroke = RendersStroke(mode);

        // Only the components the mode renders are tested, so a fill-only glyph is transparent on
        // its fill alpha alone, whatever the stroking alpha.
        if ((!fill || state.AlphaConstantNonStroking < 0.1) && (!stroke || state.AlphaConstantStroking < 0.1))
        {
            return "transparent";
        }

        // The soft mask itself is not inspected; being current is enough to decide the glyph
        // unseen.
        if (softMasked)
        {
            return "softMask";
        }

        // Edges that only touch count as outside, so a glyph abutting the clip is clipped. A glyph
        // within a shaped clip's rectangle is still reported, since its coverage cannot be told.
        return clip is ({ } l, { } b, { } r, { } t) && (left >= r || right <= l || top <= b || bottom >= t) ? "clipped"
            : clipShaped ? "clipShape"
            : null;
    }

    /// <summary>
    /// Whether a paint hides the glyph: a later opaque paint over its centre, or a paint beneath it in the glyph's own colour.
    /// </summary>
    /// <param name="box">The glyph's quad, in user-space coordinates.</param>
    /// <param name="rgb">
    /// The colour a glyph's own showing would paint in — <c>null</c> where it is not known.
    /// </param>
    /// <param name="before">The index of the first paint drawn after the glyph.</param>
    /// <param name="paints">The page's paints, in drawing order.</param>
    /// <returns>The reason the glyph is unseen, or <c>null</c> when no paint is known to hide it.</returns>
    public static string? ByPaints(Text.Quad box, double[]? rgb, int before, IReadOnlyList<Paint> paints)
    {
        // Only the centre is tested, so a paint covering most of the glyph but missing its centre
        // does not hide it.
        PdfPoint c = GlyphHitTest.Centre(box);

        // Any later opaque paint over the glyph's centre hides it.
        for (int j = before; j < paints.Count; j++)
        {
            if (paints[j].Opaque && paints[j].Contains(c))
            {
                return "covered";
            }
        }

        Paint? latest = null;

        // Only the nearest earlier paint under the centre is taken, opaque or not; anything
        // beneath that is ignored.
        for (int j = before - 1; j >= 0 && latest is null; j--)
        {
            if (paints[j].Contains(c))
            {
                latest = paints[j];
            }
        }

        // Without the glyph's own colour, any paint beneath it leaves the question open.
        if (rgb is null)
        {
            return latest is not null ? "colourUnknown" : null;
        }

        // With nothing painted beneath the centre, or an image there, white is assumed beneath.
        double[]? under = latest is null || latest.Image ? white : latest.Rgb;

        // A paint beneath of unknown colour leaves the question open unless it is free of content.
        if (under is null)
        {
            return latest!.ContentFree ? null : "colourUnknown";
        }

        // Each component must lie within 0.06: a glyph at (0.96, 0.96, 0.96) over white matches,
        // one at (0.9, 0.9, 0.9) does not.
        return rgb.Zip(under).All(static x => Math.Abs(x.First - x.Second) <= 0.06) ? "backgroundColour" : null;
    }

    /// <param name="state">The graphics state at the glyph's showing.</param>
    /// <returns>The text's RGB — non-stroking where it is filled, stroking otherwise — or <c>null</c> when that colour is a pattern.</returns>
    public static double[]? TextRgb(CurrentGraphicsState state) =>
        RendersFill(state.FontState.TextRenderingMode)
            ? state.ColorSpaceContext.CurrentNonStrokingColorSpace?.Type != ColorSpace.Pattern
                ? Rgb(state.CurrentNonStrokingColor)
                : null
        : state.ColorSpaceContext.CurrentStrokingColorSpace?.Type != ColorSpace.Pattern
            ? Rgb(state.CurrentStrokingColor)
            : null;

    /// <param name="colour">A colour in some colour space, or <c>null</c>.</param>
    /// <returns>Its RGB components, black where there is no colour, or <c>null</c> where its value cannot be read.</returns>
    public static double[]? Rgb(IColor? colour)
    {
        if (colour is null)
        {
            // No colour reads as black, the PDF initial colour.
            return [0, 0, 0];
        }

        try
        {
            (double r, double g, double b) = colour.ToRGBValues();

            return [r, g, b];
        }
        catch (Exception e) when (e is InvalidOperationException or NotSupportedException or NotImplementedException)
        {
            // Only these three failures count as unreadable; any other exception propagates.
            return null;
        }
    }

    private static bool RendersFill(TextRenderingMode mode) =>
        mode is TextRenderingMode.Fill or TextRenderingMode.FillThenStroke or TextRenderingMode.FillClip or TextRenderingMode.FillThenStrokeClip;

    private static bool RendersStroke(TextRenderingMode mode) =>
        mode is TextRenderingMode.Stroke or TextRenderingMode.FillThenStroke or TextRenderingMode.StrokeClip or TextRenderingMode.FillThenStrokeClip;

    /// <summary>
    /// The coverage of every range in a removal that holds a glyph the page's map does not index, or records as unseen.
    /// </summary>
    /// <param name="map">The page's letters, glyphs and forms.</param>
    /// <param name="redaction">What the consumer asked to remove.</param>
    /// <returns>The coverage quads of those ranges.</returns>
    public static IReadOnlyList<Text.Quad> Beneath(LetterMap map, PageRedaction redaction)
    {
        if (redaction.Ranges.Count == 0)
        {
            return [];
        }

        // ToDictionary throws if two glyphs share an id.
        Dictionary<GlyphId, int> index = Index(map);
        // A range counts if any of its glyphs is missing from the index or recorded unseen, and
        // then all of its coverage is taken.
        List<Text.Quad> beneath = [.. redaction.Ranges.Where(r => r.Glyphs.Any(id => !index.TryGetValue(id, out int at) || map.Glyphs[at].UnseenBecause is not null)).SelectMany(static r => r.Coverage)];

        return [.. beneath];
    }

    /// <summary>Every glyph in the page's letters and forms, keyed by its address.</summary>
    public static Dictionary<GlyphId, int> Index(LetterMap map) => Enumerable.Range(0, map.Glyphs.Count).ToDictionary(map.IdOf);

    /// <summary>A paint on the page: its bounds, its colour and whether it is opaque.</summary>
    internal sealed record Paint(double X0, double Y0, double X1, double Y1, double[]? Rgb, bool Opaque)
    {
        /// <summary>
        /// An image beneath a glyph is compared as white, whatever it shows.
        /// </summary>
        public bool Image { get; init; }

        /// <summary>
        /// Lets a paint of unknown colour beneath a glyph be settled as not hiding it.
        /// </summary>
        public bool ContentFree { get; init; }

        /// <summary>Whether <paramref name="p" /> lies inside this paint's bounds.</summary>
        public bool Contains(PdfPoint p) => p.X >= this.X0 && p.X <= this.X1 && p.Y >= this.Y0 && p.Y <= this.Y1;
    }
}
