using System.Diagnostics.Contracts;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>Represents the default margin settings that shall apply to all table cells in all rows within this table.</summary>
public sealed record TblCellMar(
	TableWidth? Top,
	TableWidth? Start,
	TableWidth? Left,
	TableWidth? Bottom,
	TableWidth? End,
	TableWidth? Right
) : ReplacementProperty(XNames.W.tblCellMar)
{
	/// <summary>Creates a new instance of <see cref="TblCellMar"/> from the XML element.</summary>
	/// <param name="element">The element representing the <see cref="TblCellMar"/>.</param>
	/// <returns>A new instance of <see cref="TblCellMar"/>.</returns>
	[Pure]
	public static TblCellMar From(IReadOnlyXElement element) => new(
		 TableWidth.From(element.Element(XNames.W.top)),
		 TableWidth.From(element.Element(XNames.W.start)),
		 TableWidth.From(element.Element(XNames.W.left)),
		 TableWidth.From(element.Element(XNames.W.bottom)),
		 TableWidth.From(element.Element(XNames.W.end)),
		 TableWidth.From(element.Element(XNames.W.right))
	);

	/// <summary>Creates an <see cref="XElement" /> that represents the current instance.</summary>
	/// <returns>An <see cref="XElement" /> that represents the current instance.</returns>
	[Pure]
	public override XElement ToXElement() => new(XName,
		 Top?.ToXElement(XNames.W.top),
		 Start?.ToXElement(XNames.W.start),
		 Left?.ToXElement(XNames.W.left),
		 Bottom?.ToXElement(XNames.W.bottom),
		 End?.ToXElement(XNames.W.end),
		 Right?.ToXElement(XNames.W.right)
	);

	/// <summary>Specifies the top table cell margin width and the table cell margin width measure type within a table.</summary>
	public TableWidth? Top { get; init; } = Top;

	/// <summary>Specifies the start/left table cell margin width and the table cell margin width measure type within a table.</summary>
	public TableWidth? Start { get; init; } = Start;

	/// <summary>Specifies the left table cell margin width and the table cell margin width measure type within a table.</summary>
	public TableWidth? Left { get; init; } = Left;

	/// <summary>Specifies the bottom table cell margin width and the table cell margin width measure type within a table.</summary>
	public TableWidth? Bottom { get; init; } = Bottom;

	/// <summary>Specifies the end/right table cell margin width and the table cell margin width measure type within a table.</summary>
	public TableWidth? End { get; init; } = End;

	/// <summary>Specifies the right table cell margin width and the table cell margin width measure type within a table.</summary>
	public TableWidth? Right { get; init; } = Right;
}
