namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// A run's border box, as configured by <c>w:bdr</c> in the run's <c>rPr</c>: the stroke
/// pattern, thickness, the gap between text and border, and the trim flags.
/// </summary>
public readonly record struct RunBorder(
    TableBorderStyle Style,
    double WidthPoints,
    double SpacePoints,
    string? ColorHex,
    bool Frame,
    bool Shadow)
{
    /// <summary>True when the border is drawn.</summary>
    public bool IsVisible => Style != TableBorderStyle.None;

    /// <summary>
    /// How far the border's stroke reaches, in points; zero when the border is not drawn.
    /// </summary>
    public double ExtentPoints => IsVisible ? BorderExtent.Of(Style, WidthPoints) : 0d;
}
