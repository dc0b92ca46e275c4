/*
 * Models floating anchored objects: their wrap outline, their relative sizing and their picture or
 * shape content. FloatingWrapPolygon answers two queries over its outline: the overall bounding
 * box, and the horizontal span the outline covers within a vertical band. Picture and shape
 * content records take optional constructor strings and derive defaults for their internal
 * properties from them, unless those properties are set by init.
 */
namespace Lornetec.Docx.Layout.Model;

public readonly record struct FloatingWrapPoint(double X, double Y);

/// <summary>
/// Native representation of a wp:wrapPolygon. Points are in the exact positioned
/// object's local coordinates before any DrawingML rotation/flip transform is applied.
/// </summary>
public sealed record FloatingWrapPolygon(
    IReadOnlyList<FloatingWrapPoint> Points)
{
    /// <summary>
    /// Axis-aligned box found in one min/max pass over all points; null when the polygon has no
    /// points.
    /// </summary>
    public (double Left, double Top, double Right, double Bottom)? Bounds
    {
        get
        {
            if (Points.Count == 0)
            {
                return null;
            }
            double left = double.PositiveInfinity, top = double.PositiveInfinity;
            double right = double.NegativeInfinity, bottom = double.NegativeInfinity;
            foreach (FloatingWrapPoint point in Points)
            {
                left = Math.Min(left, point.X); top = Math.Min(top, point.Y);
                right = Math.Max(right, point.X); bottom = Math.Max(bottom, point.Y);
            }
            return (left, top, right, bottom);
        }
    }

    /// <summary>
    /// The band limits may be given in either order. Each edge that reaches the band adds the x
    /// where it enters and leaves the band, including the closing edge from the last point back to
    /// the first. The result is the min and max of those values, so it is one interval even across
    /// gaps in the outline.
    /// </summary>
    public (double Left, double Right)? HorizontalExtent(double y0, double y1)
    {
        if (Points.Count == 0)
        {
            return null;
        }
        double lowY = Math.Min(y0, y1), highY = Math.Max(y0, y1);
        double min = double.PositiveInfinity, max = double.NegativeInfinity;

        void Include(double x)
        {
            min = Math.Min(min, x);
            max = Math.Max(max, x);
        }

        for (int i = 0; i < Points.Count; ++i)
        {
            FloatingWrapPoint a = Points[i];
            FloatingWrapPoint b = Points[(i + 1) % Points.Count];
            double ay = a.Y, by = b.Y;
            // Skip edges lying wholly above or wholly below the band.
            if ((ay < lowY && by < lowY) || (ay > highY && by > highY))
            {
                continue;
            }
            // A flat edge would divide by almost zero, so both of its endpoints count instead.
            if (Math.Abs(by - ay) < 1e-12)
            {
                Include(a.X);
                Include(b.X);
                continue;
            }
            // Conservative convex interval inside a non-convex polygon.
            double tMin = Math.Clamp((lowY - ay) / (by - ay), 0, 1);
            double tMax = Math.Clamp((highY - ay) / (by - ay), 0, 1);
            Include(a.X + (b.X - a.X) * tMin);
            Include(a.X + (b.X - a.X) * tMax);
        }
        // Still infinite only if every edge was skipped.
        return double.IsPositiveInfinity(min) ? null : (min, max);
    }
}

/// <summary>
/// Percent and source axis for wp:sizeRelH/wp:sizeRelV. <c>null</c> means absolute size is unknown.
/// </summary>
public sealed record FloatingRelativeSize(
    FloatingRelativeFrom? WidthFrom,
    double? WidthPercent,
    FloatingRelativeFrom? HeightFrom,
    double? HeightPercent);

public abstract record AnchoredObjectContent;

public sealed record AnchoredPictureContent(
    string ImageRelationshipId,
    string? ContentType = null) : AnchoredObjectContent
{
    /// <summary>
    /// Without init, the image starts with an empty collection and the given content type, or an
    /// empty string if none was given.
    /// </summary>
    internal ImageRef Image { get; init; } = new([], ContentType ?? string.Empty);
    internal DrawingImageProperties Drawing { get; init; } = DrawingImageProperties.Default;
}

public sealed record AnchoredShapeContent(
    string? PresetGeometry = null,
    string? FillColorHex = null,
    string? OutlineColorHex = null) : AnchoredObjectContent
{
    /// <summary>
    /// A missing preset falls back to "rect".
    /// </summary>
    internal ShapeGeometry Geometry { get; init; } = ShapeGeometry.Preset(PresetGeometry ?? "rect");
    /// <summary>
    /// No colour means no fill.
    /// </summary>
    internal ShapeFill Fill { get; init; } = FillColorHex is null ? ShapeFill.None : ShapeFill.Solid(FillColorHex);
    /// <summary>
    /// The outline width is fixed at 0.75; its colour may be null.
    /// </summary>
    internal ShapeOutline Outline { get; init; } = new(OutlineColorHex, 0.75);
    internal ShapeTransform Transform { get; init; } = default;
}
