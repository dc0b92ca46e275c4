/*
 * Describes a laid-out math zone as positioned glyph boxes and rule rectangles, each with a color
 * and an automatic-color flag defaulting to true.
 */
using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Layout.Engine;

internal sealed record MathZoneFrame(
    int MathIndex,
    LayoutRect Bounds,
    double Baseline,
    IReadOnlyList<MathGlyphBox> Glyphs,
    IReadOnlyList<MathRuleRect> Rules);

internal readonly record struct MathGlyphBox(
    ushort GlyphId,
    double X,
    double BaselineY,
    double Advance,
    double EmPoints,
    ColorRgb Color,
    SKTypeface? Typeface,
    bool AutomaticColor = true)
{
    /// <summary>
    /// The box starts 0.72 em above the baseline and is one em high; baseline 100 with EmPoints 10
    /// gives 92.8.
    /// </summary>
    public LayoutRect Bounds =>
        new(X, BaselineY - EmPoints * 0.72, Advance, EmPoints);
}

internal readonly record struct MathRuleRect(
    LayoutRect Bounds,
    ColorRgb Color,
    bool AutomaticColor = true);
