namespace Lornetec.Docx.Layout.Text;

public readonly record struct VerticalMetrics(double AscentPoints, double DescentPoints, double LeadingPoints)
{
    /// <summary>
    /// Sum of ascent, descent and leading, all in points.
    /// </summary>
    public double NaturalHeightPoints => AscentPoints + DescentPoints + LeadingPoints;
}
