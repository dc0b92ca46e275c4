using SkiaSharp;
using Lornetec.Docx.Layout.Text;

namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// The SkiaSharp-backed <see cref="IFontMetricsProvider"/>: vertical metrics and cached
/// per-point-size glyph widths.
/// </summary>
internal sealed class SkiaFontMetricsProvider : IFontMetricsProvider
{
    /// <summary>
    /// DOCX_SNAP_ADVANCES=1 — snap each glyph width to a 1/20 pt (twip) increment before
    /// summing. Opt-in.
    /// </summary>
    private static readonly bool SnapAdvances =
        Environment.GetEnvironmentVariable("DOCX_SNAP_ADVANCES") == "1";

    /// <summary>Snap a glyph width to the twip grid when DOCX_SNAP_ADVANCES is set.</summary>
    private static double SnapAdvance(double advance) =>
        SnapAdvances ? Math.Round(advance * 20.0) / 20.0 : advance;
    /// <inheritdoc />
    public VerticalMetrics GetVerticalMetrics(SKTypeface typeface, double sizePoints)
    {
        ArgumentNullException.ThrowIfNull(typeface);

        SKFont font = SkFontCache.Get(typeface, sizePoints);
        SKFontMetrics skiaMetrics = font.Metrics;
        // Skia reports ascent as a negative offset above the baseline, so it is negated to give a
        // positive ascent.
        return new VerticalMetrics(AscentPoints: -skiaMetrics.Ascent, DescentPoints: skiaMetrics.Descent, LeadingPoints: skiaMetrics.Leading);
    }

    /// <inheritdoc />
    public void GetAdvances(
        SKTypeface typeface,
        double sizePoints,
        ReadOnlySpan<ushort> glyphIds,
        Span<double> advancesPoints)
    {
        ArgumentNullException.ThrowIfNull(typeface);

        // An empty run returns before any font is fetched, leaving advancesPoints untouched.
        if (glyphIds.Length == 0)
            return;

        // One bulk call for the whole run.
        float[] widths = SkFontCache.Get(typeface, sizePoints).GetGlyphWidths(glyphIds);
        // Unlike MeasureAdvanceWidth, these advances are neither snapped nor given fixed-space
        // overrides; advancesPoints must hold at least glyphIds.Length entries.
        for (int i = 0; i < glyphIds.Length; i++)
            advancesPoints[i] = i < widths.Length ? widths[i] : 0f;
    }

    /// <inheritdoc />
    public double MeasureAdvanceWidth(SKTypeface typeface, double sizePoints, string text, out int glyphCount)
    {
        ArgumentNullException.ThrowIfNull(typeface);
        ArgumentNullException.ThrowIfNull(text);

        SKFont font = SkFontCache.Get(typeface, sizePoints);

        ushort[] glyphs = font.GetGlyphs(text);
        glyphCount = glyphs.Length;
        if (glyphCount == 0)
            return 0;

        // GetGlyphs maps cmap 1:1 (no shaping) — glyphs[i] is text[i]'s own mapping when the
        // counts match. A surrogate pair or other multi-unit char would break the 1:1 — skip the
        // per-character path then rather than pair glyphs to characters by position.
        float[] advances = font.GetGlyphWidths(glyphs);
        // Fixed-space overrides need glyphs[i] to belong to text[i]; a mismatch leaves every glyph
        // at its measured width.
        bool oneGlyphPerChar = glyphs.Length == text.Length;

        double width = 0;
        for (int i = 0; i < glyphs.Length; i++)
        {
            // A short widths array counts missing glyphs as zero width.
            double advance = i < advances.Length ? advances[i] : 0f;

            // A .notdef glyph standing for a fixed-width space takes that space's fixed advance.
            if (oneGlyphPerChar && glyphs[i] == 0 && Text.FixedWidthSpaces.AdvancePoints(text[i], sizePoints) is double fixedAdvance)
                advance = fixedAdvance;

            // Snapping each glyph before summing means three widths of 0.333 become 0.35 each,
            // totalling 1.05 rather than 1.0.
            width += SnapAdvance(advance);
        }

        return width;
    }
}
