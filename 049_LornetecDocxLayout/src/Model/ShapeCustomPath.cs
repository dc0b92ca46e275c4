namespace Lornetec.Docx.Layout.Model;

/// <summary>A free-form path in its own canvas coordinates, with points already materialised.</summary>
/// <param name="Width">Canvas width the path was authored against; the renderer scales into the destination rectangle.</param>
/// <param name="Height">Canvas height the path was authored against.</param>
internal sealed record ShapeCustomPath(
	double Width,
	double Height,
	System.Collections.Generic.IReadOnlyList<ShapePathSegment> Segments);

/// <summary>A single path point on the source canvas, in <see cref="ShapeCustomPath"/>'s coordinate space.</summary>
internal readonly record struct ShapePathPoint(double X, double Y);

/// <summary>
/// A run of points sharing one <see cref="ShapePathVerb"/>.
/// </summary>
internal sealed record ShapePathSegment(
	ShapePathVerb Verb,
	System.Collections.Generic.IReadOnlyList<ShapePathPoint> Points);

