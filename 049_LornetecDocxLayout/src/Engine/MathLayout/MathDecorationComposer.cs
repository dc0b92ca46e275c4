/*
 * Decorates an already laid-out base fragment: Accent sets one accent glyph above it and Bar draws
 * a rule above or below it. Both take their sizes from the metrics at the style level's em and
 * copy the base in at the origin. Both keep the base's width and grow only the ascent or the
 * descent.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>Builds placed fragments for accents and over/under bars.</summary>
internal sealed class MathDecorationComposer
{
    private MathFontMetrics _metrics;
    private MathGlyphComposer _glyphs;
    private MathRunComposer _runs;
    private SkiaSharp.SKTypeface _mathTypeface;

    public MathDecorationComposer(MathFontMetrics metrics, MathGlyphComposer glyphs, MathRunComposer runs, SkiaSharp.SKTypeface mathTypeface)
    {
        _metrics = metrics;
        _glyphs = glyphs;
        _runs = runs;
        _mathTypeface = mathTypeface;
    }

    /// <summary>Places the accent over the base, shifted horizontally to the top-accent
    /// attachment point (or centred when the font gives none).</summary>
    public MathFragment Accent(MathAccent accent, MathFragment baseFrag, ColorRgb color, MathStyle style)
    {
        const int combiningCircumflex = 0x0302;
        var em = _runs.EmAt(style.Level);
        // A missing or empty accent string falls back to a circumflex; otherwise only the string's
        // first scalar is drawn.
        var scalar = string.IsNullOrEmpty(accent.Accent) ? combiningCircumflex : MathText.FirstScalar(accent.Accent);
        var glyph = _metrics.GlyphIndex(scalar);
        // Glyph 0 means the font cannot draw the accent, so the base is returned as it is, not
        // wrapped.
        if (glyph == 0)
        {
            return baseFrag;
        }

        var ink = _glyphs.GlyphInk(glyph, em);
        var attach = _metrics.TopAccentAttachment(glyph, em);
        var baseCenter = baseFrag.Width / 2.0;
        // Puts the accent's attachment point over the base's centre, or the glyph's midpoint when
        // the attachment is negative. The `is var` pattern always matches, so the result is the
        // base centre minus that point. Example: base width 10 and attachment 3 give origin x 2;
        // no attachment and advance 4 give 3.
        var accentOriginX = (attach >= 0 ? attach : ink.Advance / 2.0) is var ax ? baseCenter - ax : 0;
        var gap = _metrics.Constant(HarfBuzzSharp.OpenTypeMathConstant.AccentBaseHeight, em);
        // A base no taller than the accent base height leaves the accent at y 0, and a taller one
        // lifts it by the excess. Example: ascent 7 and gap 4.5 give 2.5, while ascent 3 gives 0.
        var accentY = baseFrag.Ascent - Math.Min(baseFrag.Ascent, gap);

        var frag = new MathFragment();
        frag.Place(baseFrag, 0, 0);
        frag.Glyphs.Add(new MathGlyph(glyph, accentOriginX, accentY, em, ink.Advance, color, _mathTypeface, true));
        frag.Width = baseFrag.Width;
        frag.Ascent = Math.Max(baseFrag.Ascent, accentY + ink.Ascent);
        frag.Descent = baseFrag.Descent;
        return frag;
    }

    /// <summary>Adds an over/under bar using the font's bar gap, rule thickness and extra
    /// ascender/descender.</summary>
    public MathFragment Bar(MathBar bar, MathFragment baseFrag, ColorRgb color, MathStyle style)
    {
        var em = _runs.EmAt(style.Level);
        var thickness = _metrics.Constant(bar.Under ? HarfBuzzSharp.OpenTypeMathConstant.UnderbarRuleThickness : HarfBuzzSharp.OpenTypeMathConstant.OverbarRuleThickness, em);
        var gap = _metrics.Constant(bar.Under ? HarfBuzzSharp.OpenTypeMathConstant.UnderbarVerticalGap : HarfBuzzSharp.OpenTypeMathConstant.OverbarVerticalGap, em);
        var extra = _metrics.Constant(bar.Under ? HarfBuzzSharp.OpenTypeMathConstant.UnderbarExtraDescender : HarfBuzzSharp.OpenTypeMathConstant.OverbarExtraAscender, em);
        var frag = new MathFragment();
        frag.Place(baseFrag, 0, 0);
        if (bar.Under)
        {
            // The rule's top sits one gap below the descent. Example: descent 2 and gap 0.5 give y
            // -2.5; with thickness 0.2 and extra 0.2 the descent grows to 2.9.
            var y = -(baseFrag.Descent + gap);
            frag.Rules.Add(new MathRule(0, y, baseFrag.Width, thickness, color, true));
            frag.Descent = Math.Max(frag.Descent, baseFrag.Descent + gap + thickness + extra);
        }
        else
        {
            // y is the rule's top edge, so adding the thickness leaves its bottom exactly one gap
            // above the ascent. Example: ascent 7, gap 0.5 and thickness 0.2 give y 7.7.
            var y = baseFrag.Ascent + gap + thickness;
            frag.Rules.Add(new MathRule(0, y, baseFrag.Width, thickness, color, true));
            frag.Ascent = Math.Max(frag.Ascent, y + extra);
        }

        frag.Width = baseFrag.Width;
        return frag;
    }
}
