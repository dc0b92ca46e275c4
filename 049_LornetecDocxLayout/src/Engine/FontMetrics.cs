namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Line-height contributions of one font at a given size: distance from the
/// baseline up to the ascent line, down to the descent line, and any extra gap
/// (line gap) that joins stacked lines — all in points.
/// </summary>
internal readonly record struct FontMetrics(double Ascent, double Descent, double LineGap)
{
    /// <summary>Full Word line height: ascent + descent + line gap.</summary>
    public double Height => Ascent + Descent + LineGap;

    /// <summary>
    /// Combines two metric sets that contribute to the same text line, Word
    /// style: the tallest ascent (including its line gap) defines where the
    /// baseline sits, and the tallest descent defines how far the line
    /// extends below it.
    /// </summary>
    public FontMetrics CombineLine(FontMetrics other) => new(
        Math.Max(Ascent + LineGap, other.Ascent + other.LineGap),
        Math.Max(Descent, other.Descent),
        0);
}
