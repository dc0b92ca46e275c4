using SkiaSharp;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>One positioned glyph on the shared math baseline: <paramref name="X"/> is in points from the fragment's
/// left edge; <paramref name="BaselineUp"/> is written up from the baseline.</summary>
internal readonly record struct MathGlyph(
    ushort GlyphId,
    double X,
    double BaselineUp,
    double EmPoints,
    double Advance,
    Model.ColorRgb Color,
    SKTypeface Typeface,
    bool AutomaticColor = true);

/// <summary>One positioned filled rectangle (a bar or radical rule) on the shared math baseline.</summary>
internal readonly record struct MathRule(
    double X,
    double TopUp,
    double Width,
    double Height,
    Model.ColorRgb Color,
    bool AutomaticColor = true);

/// <summary>A laid-out math item's ink (<see cref="MathGlyph"/>s and <see cref="MathRule"/>s) on its own baseline
/// coordinates (y up, baseline 0), plus its metrics in points.</summary>
internal sealed class MathFragment
{
    /// <summary>Horizontal advance of the composed item, in points.</summary>
    public double Width { get; set; }

    /// <summary>Ink height above the baseline, in points (0 for an item with no ink).</summary>
    public double Ascent { get; set; }

    /// <summary>Ink depth below the baseline, in points (positive).</summary>
    public double Descent { get; set; }

    /// <summary>The trailing italic correction measured at the composition size (0 for upright items), in points.</summary>
    public double ItalicCorrection { get; set; }

    /// <summary>
    /// Glyphs in fragment coordinates; Place copies them with X and BaselineUp shifted, so the
    /// child list is left unchanged.
    /// </summary>
    public List<MathGlyph> Glyphs { get; } = [];

    public List<MathRule> Rules { get; } = [];

    /// <summary>An item with no ink and no horizontal advance.</summary>
    public static MathFragment Empty() => new();

    /// <summary>The fragment's ink height (ascent plus descent).</summary>
    public double Height => Ascent + Descent;

    /// <summary>Copies a child fragment's ink into this one, shifted by (<paramref name="dx"/>, <paramref name="up"/>).</summary>
    public void Place(MathFragment child, double dx, double up)
    {
        // Only ink is merged here; Width and ItalicCorrection stay the caller's to set after
        // placing.
        foreach (MathGlyph glyph in child.Glyphs)
        {
            Glyphs.Add(glyph with { X = glyph.X + dx, BaselineUp = glyph.BaselineUp + up });
        }

        foreach (MathRule rule in child.Rules)
        {
            Rules.Add(rule with { X = rule.X + dx, TopUp = rule.TopUp + up });
        }

        // The child's ascent is raised by the shift: a child with ascent 5 placed at up 3 reaches
        // 8 above this baseline.
        Ascent = Math.Max(Ascent, child.Ascent + up);
        // Raising a child reduces its depth below this baseline: descent 4 placed at up 3 gives 1,
        // and existing larger extents are kept.
        Descent = Math.Max(Descent, child.Descent - up);
    }
}
