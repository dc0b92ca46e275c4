/*
 * Lays out a fenced group with a running x pen: open delimiter, then body, then close delimiter,
 * each moving x on by its width. Enclose works out the height the delimiters must cover and the
 * centre line they align on. GrowDelimiter then draws each side stretched, at natural size, or as
 * a text run when the font lacks the character.
 */
using Lornetec.Docx.Layout.Model;
using HarfBuzzSharp;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>Encloses a laid-out body in paired delimiters. Growing delimiters are stretched
/// to the body's extent; delimiters the font does not cover fall back to a structural run.</summary>
internal sealed class MathFenceComposer
{
    private MathFontMetrics _metrics;
    private MathGlyphComposer _glyphs;
    private MathRunComposer _runs;

    public MathFenceComposer(MathFontMetrics metrics, MathGlyphComposer glyphs, MathRunComposer runs)
    {
        _metrics = metrics;
        _glyphs = glyphs;
        _runs = runs;
    }

    /// <summary>Places open delimiter, body, close delimiter on the enclosure's left edge.</summary>
    public MathFragment Enclose(MathDelimiter delimiter, MathFragment inner, ColorRgb color, MathStyle style)
    {
        var em = _runs.EmAt(style.Level);
        var axis = _metrics.Constant(OpenTypeMathConstant.AxisHeight, em);
        double innerExtent;
        double offset;
        // Match centres the delimiters on the body's own box; other shapes cover the body
        // symmetrically about the math axis. Example: ascent 10, descent 2 and axis 2.5 give
        // extent 12 at centre 4 for Match. Other shapes get 2 × max(7.5, 4.5) = 15 at centre 2.5.
        if (delimiter.Shape == DelimiterShape.Match)
        {
            innerExtent = inner.Ascent + inner.Descent;
            offset = (inner.Ascent - inner.Descent) / 2;
        }
        else
        {
            innerExtent = 2 * Math.Max(inner.Ascent - axis, inner.Descent + axis);
            offset = axis;
        }

        var frag = new MathFragment();
        var x = 0.0;
        x += GrowDelimiter(frag, delimiter.Open, delimiter.Grow, innerExtent, offset, em, color, x, style);
        frag.Place(inner, x, 0);
        x += inner.Width;
        x += GrowDelimiter(frag, delimiter.Close, delimiter.Grow, innerExtent, offset, em, color, x, style);
        frag.Width = x;
        frag.Ascent = Math.Max(frag.Ascent, inner.Ascent);
        frag.Descent = Math.Max(frag.Descent, inner.Descent);
        return frag;
    }

    private double GrowDelimiter(MathFragment frag, string? delimiter, bool grow, double innerExtent,
        double offset, double em, ColorRgb color, double x, MathStyle style)
    {
        // Nothing is drawn and no width is taken, so a fence can be one-sided.
        if (string.IsNullOrEmpty(delimiter) || delimiter == "\u200B")
        {
            return 0;
        }

        var scalar = MathText.FirstScalar(delimiter);
        var glyph = _metrics.GlyphIndex(scalar);
        if (glyph == 0)
        {
            // No font coverage: fall back to the structural text run.
            var runFrag = _runs.Compose(_runs.StructuralRun(delimiter, color, style), style);
            frag.Place(runFrag, x, 0);
            return runFrag.Width;
        }

        MathFragment placed;
        // A zero extent, as for an empty Match body, keeps the glyph at natural size.
        if (grow && innerExtent > 0)
        {
            var v = _glyphs.ComposeStretchyVertical(glyph, innerExtent, em, color);
            // Centres the stretched glyph's box on offset. Example: ascent 9 and descent 3 put the
            // centre at 3, so offset 2.5 gives a shift of -0.5.
            var shift = offset - (v.Ascent - v.Descent) / 2;
            frag.Place(v, x, shift);
            return v.Width;
        }
        else
        {
            placed = _glyphs.ComposeGlyph(glyph, em, color);
            frag.Place(placed, x, 0);
            return placed.Width;
        }
    }
}
