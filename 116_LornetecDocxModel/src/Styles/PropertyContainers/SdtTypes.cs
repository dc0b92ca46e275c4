/*
 * Converts list-style content-control settings between XML elements and immutable records. Each
 * type's From reads an element and its ToXElement writes the same element name back. A combo box
 * reads every w:listItem child through SdtListItem.From, keeping document order, and writes them
 * back in list order.
 */
using System;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using System.Linq;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Styles.PropertyContainers;

public sealed record SdtListItem(string? DisplayText, string Value) : ISdtType
{
    /// <summary>
    /// A missing w:displayText gives a null DisplayText, while w:value must be present to pass
    /// AssertNotNull.
    /// </summary>
    public static SdtListItem From(IReadOnlyXElement element) =>
        new(
            element.Attribute(XNames.W.displayText)?.Value,
            element.Attribute(XNames.W.value).AssertNotNull().Value);

    public XElement ToXElement() => new(
        XNames.W.listItem,
        Conversions.ToAttributeIfNotNull(XNames.W.displayText, DisplayText),
        Conversions.ToAttributeIfNotNull(XNames.W.value, Value));
}

public sealed record SdtComboBox(
    ImmutableList<SdtListItem> ListItems,
    string? LastValue) : ISdtType
{
    public static SdtComboBox From(IReadOnlyXElement element) =>
        new(
            new ImmutableList<SdtListItem>(element.Elements(XNames.W.listItem).Select(SdtListItem.From)),
            element.Attribute(XNames.W.lastValue)?.Value);

    /// <summary>
    /// The optional w:lastValue attribute comes first, followed by one child element per list item.
    /// </summary>
    public XElement ToXElement() => new(
        XNames.W.comboBox,
        Conversions.ToAttributeIfNotNull(XNames.W.lastValue, LastValue),
        ListItems.Select(item => item.ToXElement()).ToArray());
}
