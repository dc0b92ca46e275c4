using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Xml;
using System.Linq;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// <c>w:cols</c> defines number of columns used to lay out text within a section (they are contiguous in the layout).
/// </summary>
/// <remarks>Does not exist on table style so the members are nullable.</remarks>
/// <remarks>
/// Description of ECMA-376 5th Edition Part 1, 19-739
/// </remarks>
[SuppressMessage("ReSharper", "RedundantExtendsListEntry")]
public sealed record Cols(
	bool? EqualWidth,
	int? Space,
	int? Num,
	bool? Sep,
	ImmutableList<Column> Values
) : ReplacementProperty(XNames.W.cols)
{
	/// <summary>
	/// Absent attributes stay null so that writing back omits them. Child w:col elements are kept
	/// in document order, and an element with no children gives an empty list.
	/// </summary>
	public static Cols From(IReadOnlyXElement element)
		=> new(
			element.Attribute(XNames.W.equalWidth).StOnOffToBool(),
			element.Attribute(XNames.W.space).ParseTwipsOrNull(),
			element.Attribute(XNames.W.num).ParseIntOrNull(),
			element.Attribute(XNames.W.sep).StOnOffToBool(),
			new ImmutableList<Column>(element.Elements(XNames.W.col).Select(Column.From))
		);


	/// <summary>
	/// Attributes are written in the order equalWidth, space, num, sep, and then the columns. Only
	/// non-null attributes are emitted, so a record that was read and then written keeps the same
	/// attribute set.
	/// </summary>
	public override XElement ToXElement()
		=> new(
			XName,
			Conversions.ToAttributeIfNotNull(XNames.W.equalWidth, EqualWidth),
			Conversions.ToAttributeIfNotNull(XNames.W.space, Space),
			Conversions.ToAttributeIfNotNull(XNames.W.num, Num),
			Conversions.ToAttributeIfNotNull(XNames.W.sep, Sep),
			Values.Select(c => c.ToXElement(XNames.W.col)).ToArray()
		);
}
