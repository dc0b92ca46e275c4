namespace Lornetec.Docx.Layout.Text;

public readonly record struct VerticalMetrics(double AscentPoints, double DescentPoints, double LeadingPoints)
{
    /// <summary>
    /// Sum of ascent, descent and leading, all in points.
    /// </summary>
    public double NaturalHeightPoints => AscentPoints + DescentPoints + LeadingPoints;

    /// <summary>
    /// Scales font design units to points at <paramref name="sizePoints"/>: a 1638-unit ascent
    /// in a 2048-unit em at 10 pt is 8 pt.
    /// </summary>
    public static VerticalMetrics FromDesign(int ascent, int descent, int lineGap, int unitsPerEm, double sizePoints)
    {
        double scale = sizePoints / unitsPerEm;
        return new VerticalMetrics(ascent * scale, descent * scale, lineGap * scale);
    }
}
