namespace Lornetec.Docx.Rendering.Painting;

/// <summary>
/// The thinnest stroke the output can show, as the size of one device pixel in points: a
/// stroke thinner than that is drawn one pixel wide, and widths given in pixels convert to
/// points through it.
/// </summary>
internal readonly record struct StrokeFloor(double PixelPoints)
{
    /// <summary>The drawn width of a stroke of <paramref name="widthPoints"/>, never below one pixel.</summary>
    public double WidthOf(double widthPoints) => Math.Max(widthPoints, PixelPoints);

    /// <summary><paramref name="pixels"/> device pixels in points.</summary>
    public float Points(double pixels) => (float)(pixels * PixelPoints);
}
