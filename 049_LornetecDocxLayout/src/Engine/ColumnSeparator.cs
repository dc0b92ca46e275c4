namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// A vertical separator rule drawn between adjacent columns, in absolute PDF points with a top-left
/// origin (the painter flips to PDF's native bottom-left). Horizontal rules are delivered as
/// bordered paragraph frames; only vertical rules need a dedicated frame type.
/// </summary>
public sealed record ColumnSeparator(double X, double Top, double Bottom, double ThicknessPoints);
