namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// One resolved page-border edge: a <see cref="TableBorderStyle"/> plus this
/// edge's specific width, space, and color.
/// </summary>
public readonly record struct PageBorderEdge(
    TableBorderStyle Style,
    double WidthPoints,
    double SpacePoints,
    string? ColorHex)
{
    /// <summary>True when this edge actually draws something.</summary>
    public bool IsVisible => Style != TableBorderStyle.None && WidthPoints > 0;

    /// <summary>
    /// Perpendicular band this edge's border occupies — see
    /// <see cref="BorderExtent"/>.
    /// </summary>
    public double ExtentPoints => IsVisible ? BorderExtent.Of(Style, WidthPoints) : 0;
}
