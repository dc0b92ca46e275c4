using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

/// <summary>Composes math runs into <see cref="MathFragment"/>s: maps letters through the math alphabet unless the
/// run is normal text, shapes them with the math typeface (or the run's own font for normal text), and scales them
/// by script level.</summary>
internal sealed class MathRunComposer
{
    private readonly IFontEnvironment _fonts;
    private readonly SKTypeface _mathTypeface;
    private readonly MathFontMetrics _metrics;
    private readonly string _mathFontFamily;
    /// <summary>
    /// Starts at 12 points until SetBaseSize is called.
    /// </summary>
    private double _baseFontSize = 12;
    private readonly double _level1Percent;
    private readonly double _level2Percent;

    public MathRunComposer(IFontEnvironment fonts, SKTypeface mathTypeface, MathFontMetrics metrics, string mathFontFamily)
    {
        _fonts = fonts;
        _mathTypeface = mathTypeface;
        _metrics = metrics;
        _mathFontFamily = mathFontFamily;
        // The script percents are read once from the font's MATH constants and reused for every
        // level.
        _level1Percent = metrics.Percent(HarfBuzzSharp.OpenTypeMathConstant.ScriptPercentScaleDown);
        _level2Percent = metrics.Percent(HarfBuzzSharp.OpenTypeMathConstant.ScriptScriptPercentScaleDown);
    }

    /// <summary>Sets the base size used for structural runs and level scaling (12 points when not positive).</summary>
    public void SetBaseSize(double baseFontSize) => _baseFontSize = baseFontSize > 0 ? baseFontSize : 12;

    /// <summary>The em size of a level (level 0 is the base size; level 1 scales by the script percent, deeper levels
    /// by the script-script percent).</summary>
    public double EmAt(int level) => _baseFontSize * (level <= 0 ? 1 : (level == 1 ? _level1Percent : _level2Percent));

    /// <summary>Composes a math run into a fragment (empty fragment for a run with no characters).</summary>
    public MathFragment Compose(MathRun run, MathStyle style)
    {
        if (run.Text.Length == 0)
        {
            return MathFragment.Empty();
        }

        bool normal = run.MathStyle.Normal;
        // Normal-text runs keep their characters unmapped and are shaped with the run's own font.
        string text = normal ? run.Text : MathAlphabet.MapText(run.Text, run.MathStyle);
        SKTypeface typeface = normal
            ? _fonts.Resolve(run.Properties.FontFamily, run.Properties.Bold, run.Properties.Italic).Typeface
            : _mathTypeface;
        // This scales the run's own font size, not the base size that EmAt uses.
        double em = run.Properties.FontSize * (style.Level <= 0 ? 1 : (style.Level == 1 ? _level1Percent : _level2Percent));
        using SKFont font = new(typeface, (float)em, scaleX: 1f, skewX: 0);
        // Each character maps directly to one glyph, without shaping, so glyph i lines up with
        // advance i and bound i.
        ushort[] glyphs = font.GetGlyphs(text);
        if (glyphs.Length == 0)
        {
            return MathFragment.Empty();
        }

        float[] advances = font.GetGlyphWidths(glyphs, out SKRect[] bounds);
        MathFragment fragment = new();
        double pen = 0, ascent = 0, descent = 0;
        for (int i = 0; i < glyphs.Length; i++)
        {
            fragment.Glyphs.Add(new MathGlyph(glyphs[i], pen, 0, em, advances[i],
                run.Properties.Color, typeface, run.Properties.AutomaticColor));
            // Ascent and descent start at 0, so the fragment always includes the baseline even if
            // the ink sits wholly above or below it.
            ascent = Math.Max(ascent, -bounds[i].Top);
            descent = Math.Max(descent, bounds[i].Bottom);
            pen += advances[i];
        }

        fragment.Width = pen;
        fragment.Ascent = ascent;
        fragment.Descent = descent;
        // Normal-text runs get no italic correction; math runs take it from the last glyph only.
        fragment.ItalicCorrection = normal ? 0 : _metrics.ItalicCorrection(glyphs[^1], em);
        return fragment;
    }

    /// <summary>A math run carrying literal <paramref name="text"/>, set as normal text in the math font at the base
    /// size.</summary>
    public MathRun StructuralRun(string text, ColorRgb color, MathStyle style) =>
        new(text, MathRunStyle.Default with { Normal = true }, new RunProperties
        {
            FontFamily = _mathFontFamily,
            FontSize = _baseFontSize,
            Color = color,
        });
}
