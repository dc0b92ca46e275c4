namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// The outline a text run strokes around its glyphs, from the run's <c>w14:textOutline</c>
/// element: the outline width, its colour and alpha, and how its corners and ends are cut.
/// </summary>
/// <param name="ColorHex">Six uppercase hex digits.</param>
/// <param name="Alpha">The effective alpha of the outline colour.</param>
internal sealed record TextOutlinePaint(double WidthPoints, string ColorHex, double Alpha, TextOutlineJoin Join = TextOutlineJoin.Round, TextOutlineCap Cap = TextOutlineCap.Flat)
{
    /// <summary>
    /// The run with no outline.
    /// </summary>
    public static TextOutlinePaint None { get; } = new TextOutlinePaint(0.0, null, 0.0);

    /// <summary>
    /// Paints is true for every instance, None included, even though None has zero width and zero
    /// alpha.
    /// </summary>
    public bool Paints
    {
        get
        {
            // Width and alpha are not consulted here, so a caller that must skip empty outlines
            // has to check them itself.
            return true;
        }
    }
}
