namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// The inline fill a text run paints its glyphs with, from the run's <c>w14:textFill</c>
/// element.
/// </summary>
/// <param name="ColorHex">
/// Six uppercase hex digits. Meaningful only when <paramref name="NoFill"/> is false.
/// </param>
/// <param name="Alpha">
/// The fraction of the glyph paint that lands. Meaningful only when <paramref name="NoFill"/> is false.
/// </param>
internal sealed record TextFillPaint(bool NoFill, string ColorHex, double Alpha)
{
    /// <summary>
    /// The run fills nothing of its own — the paragraph mark's properties paint the glyphs,
    /// exactly as for a run that carries no fill element at all.
    /// </summary>
    public static TextFillPaint None { get; } = new TextFillPaint(NoFill: true, null, 0.0);
}
