/*
 * Models a drop-down content control: its list items in document order plus an optional last
 * value, read by From and written back by ToXElement.
 */
#nullable enable 
namespace Lornetec.Docx.Model.Styles.PropertyContainers;

using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Xml;
using System;
using System.Linq;
using W = Lornetec.Docx.Schema.XNames.W;


public sealed record class SdtDropDownList(
	ImmutableList<SdtListItem> ListItems,
	string? LastValue) : ISdtType
{
	/// <summary>
	/// LastValue comes from an attribute on this element itself, not from a child element; each
	/// listItem child is parsed by SdtListItem.From.
	/// </summary>
	public static SdtDropDownList From(IReadOnlyXElement element) => new(
		ListItems: new ImmutableList<SdtListItem>(element.Elements(W.listItem).Select(SdtListItem.From)),
		LastValue: element.Attribute(W.lastValue)?.Value);

	/// <summary>
	/// The item array is passed as one content object, which XElement flattens into separate child
	/// elements.
	/// </summary>
	public XElement ToXElement() => new(
		W.dropDownList,
		Parsers.Conversions.ToAttributeIfNotNull(W.lastValue, this.LastValue),
		ListItems.Select(item => item.ToXElement()).ToArray<object>());
}
