using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// <c>w:docGrid</c> specifies extra size adjustment of the text line placement on a grid based on document content.
/// </summary>
/// <remarks>
/// Description of ECMA-376 5th Edition Part 1, 17.6.5
/// </remarks>
[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public sealed record DocGrid(
	DocGridType? Type,
	int? LinePitch,
	int? CharSpace
) : ReplacementProperty(XNames.W.docGrid)
{
	/// <summary>
	/// Each attribute is parsed on its own, and a missing one stays null. Type must match a
	/// DocGridType member for ParseEnumOrNull to return a value.
	/// </summary>
	public static DocGrid From(IReadOnlyXElement element)
		=> new(
			element.Attribute(XNames.W.type).ParseEnumOrNull<DocGridType>(),
			element.Attribute(XNames.W.linePitch).ParseIntOrNull(),
			element.Attribute(XNames.W.charSpace).ParseIntOrNull()
		);


	/// <summary>
	/// Null members are skipped, so only the attributes that were present on input are written
	/// back.
	/// </summary>
	public override XElement ToXElement()
		=> new(
			XName,
			Conversions.ToAttributeIfNotNull(XNames.W.type, Type),
			Conversions.ToAttributeIfNotNull(XNames.W.linePitch, LinePitch),
			Conversions.ToAttributeIfNotNull(XNames.W.charSpace, CharSpace)
		);
}
