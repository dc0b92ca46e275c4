using System.Collections.Generic;
using System.Linq;

using UglyToad.PdfPig.Core;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// An axis-aligned PDF-space rectangle.
/// </summary>
internal readonly record struct Extent(double X0, double Y0, double X1, double Y1)
{
	/// <summary>The horizontal size.</summary>
	public double Width => X1 - X0;
	/// <summary>The vertical size.</summary>
	public double Height => Y1 - Y0;

	/// <summary>Whether the rectangles overlap (strict interiors — edges may touch).</summary>
	public bool Intersects(Extent o) => X0 < o.X1 && o.X0 < X1 && Y0 < o.Y1 && o.Y0 < Y1;
	/// <summary>Grows the rectangle by <paramref name="d"/> on every side.</summary>
	public Extent Inflate(double d) => new(X0 - d, Y0 - d, X1 + d, Y1 + d);

	/// <summary>The extent of a PdfPig rectangle.</summary>
	public static Extent Of(PdfRectangle r) => new(r.Left, r.Bottom, r.Right, r.Top);

	/// <summary>The corner bounds of the given points, as an extent.</summary>
	public static Extent Around(IEnumerable<(double X, double Y)> points)
	{
		// The points are materialised once so the four Min/Max passes don't re-enumerate them. An
		// empty sequence throws from Min.
		var p = points.ToList();
		return new(p.Min(t => t.X), p.Min(t => t.Y), p.Max(t => t.X), p.Max(t => t.Y));
	}

	/// <summary>This extent's four corners mapped through an <see cref="Affine"/>, re-boxed.</summary>
	public Extent Transform(Affine m) => Around(
	[
		m.Apply(X0, Y0), m.Apply(X1, Y0), m.Apply(X1, Y1), m.Apply(X0, Y1),
	]);

	/// <summary>A text line/paragraph quad as its corner bounds.</summary>
	public static Extent Of(Lornetec.Bind.Text.Quad q) => Around(
	[
		(q.P0.X, q.P0.Y), (q.P1.X, q.P1.Y), (q.P2.X, q.P2.Y), (q.P3.X, q.P3.Y),
	]);
}
