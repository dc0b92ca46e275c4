namespace Lornetec.Docx.Layout.Fonts;

/// <summary>
/// The per-glyph advance an engine widens for simulated bold — synthesized from the
/// regular face's own outline.
/// </summary>
internal static class SimulatedBoldAdvance
{
    /// <summary>
    /// The advance widening per glyph, in points.
    /// </summary>
    public static double WideningPerGlyph(ResolvedFont font, double fontSizePoints)
    {
        // Linear in size and independent of the font: 12 pt widens each glyph by 0.864 pt.
        return fontSizePoints * 0.072;
    }
}
