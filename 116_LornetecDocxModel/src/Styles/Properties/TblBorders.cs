using System.Diagnostics.Contracts;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>Collection of borders that shall apply to just the aggregate table border edges or inside edges of a table.</summary>
public sealed record TblBorders(
	Border? Top,
	Border? Start,
	Border? Left,
	Border? Bottom,
	Border? End,
	Border? Right,
	Border? InsideH,
	Border? InsideV
) : ReplacementProperty(XNames.W.tblBorders)
{
	/// <summary>Creates a new instance of <see cref="TblBorders"/> from the XML element.</summary>
	/// <param name="element">The element representing the <see cref="TblBorders"/>.</param>
	/// <returns>A new instance of <see cref="TblBorders"/>.</returns>
	[Pure]
	public static TblBorders From(IReadOnlyXElement element) => new(
		 Border.From(element.Element(XNames.W.top)),
		 Border.From(element.Element(XNames.W.start)),
		 Border.From(element.Element(XNames.W.left)),
		 Border.From(element.Element(XNames.W.bottom)),
		 Border.From(element.Element(XNames.W.end)),
		 Border.From(element.Element(XNames.W.right)),
		 Border.From(element.Element(XNames.W.insideH)),
		 Border.From(element.Element(XNames.W.insideV))
	);

	/// <summary>Creates an <see cref="XElement"/> that represents the current instance.</summary>
	/// <returns>An <see cref="XElement"/> that represents the current instance.</returns>
	[Pure]
	public override XElement ToXElement() => new(XName,
		 Top?.ToXElement(XNames.W.top),
		 Start?.ToXElement(XNames.W.start),
		 Left?.ToXElement(XNames.W.left),
		 Bottom?.ToXElement(XNames.W.bottom),
		 End?.ToXElement(XNames.W.end),
		 Right?.ToXElement(XNames.W.right),
		 InsideH?.ToXElement(XNames.W.insideH),
		 InsideV?.ToXElement(XNames.W.insideV)
	);

	/// <summary>Border representing the top edge of the table.</summary>
	public Border? Top { get; init; } = Top;

	/// <summary>Border representing the start edge of the table.</summary>
	public Border? Start { get; init; } = Start;

	/// <summary>Border representing the left edge of the table.</summary>
	public Border? Left { get; init; } = Left;

	/// <summary>Border representing the bottom edge of the table.</summary>
	public Border? Bottom { get; init; } = Bottom;

	/// <summary>Border representing the end edge of the table.</summary>
	public Border? End { get; init; } = End;

	/// <summary>Border representing the right edge of the table.</summary>
	public Border? Right { get; init; } = Right;

	/// <summary>Border representing the inside horizontal edges of all table cells within the table.</summary>
	public Border? InsideH { get; init; } = InsideH;

	/// <summary>Border representing the inside vertical edges of all table cells within the table.</summary>
	public Border? InsideV { get; init; } = InsideV;
}
