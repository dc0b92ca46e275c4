using System.Diagnostics.Contracts;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
///   Specifies the table layout type which the generating application uses to determine the layout
///   for the current table.
/// </summary>
public sealed record TblLayout(TableLayoutType Type) : ReplacementProperty(XNames.W.tblLayout)
{
	/// <summary>Creates a new instance of <see cref="TblLayout"/> from the XML element.</summary>
	/// <param name="element">The element representing the <see cref="TblLayout"/>.</param>
	/// <returns>A new instance of <see cref="TblLayout"/>.</returns>
	[Pure]
	public static TblLayout From(IReadOnlyXElement element) => new(Conversions.ParseEnum<TableLayoutType>(element.Attribute(XNames.W.type)));

	/// <summary>Creates an <see cref="XElement" /> that represents the current instance.</summary>
	/// <returns>An <see cref="XElement" /> that represents the current instance.</returns>
	[Pure]
	public override XElement ToXElement() => new(XName, Conversions.ToAttributeIfNotNull(XNames.W.type, Type));

	/// <summary>
	///   Specifies the type of layout which the table calculation which the generating application shall use when
	///   determining the width of all cells within this table.
	/// </summary>
	public TableLayoutType Type { get; init; } = Type;
}
