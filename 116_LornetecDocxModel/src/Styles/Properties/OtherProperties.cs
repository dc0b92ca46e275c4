/*
 * Reads and writes two structured document tag properties: a placeholder that lists document part
 * names, and a data binding given by an XPath and a store item ID. Each record's static From
 * parses an element, and ToXElement rebuilds one under the XName passed to the ReplacementProperty
 * base, so a parsed value can be written back.
 */
using System;
using System.Linq;

using Lornetec.Xml;
using Lornetec.Docx.Schema;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

#nullable enable annotations

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// https://c-rex.net/projects/samples/ooxml/e1/Part4/schema/CT_SdtPlaceholderData.html
/// </summary>
public sealed record SdtPlaceholder(ImmutableList<string>? DocParts) : ReplacementProperty(XNames.W.placeholder)
{
    public static SdtPlaceholder From(IReadOnlyXElement element)
    {
        // Each docPart child becomes one entry, kept in document order.
        return new SdtPlaceholder(
            new ImmutableList<string>(element.Elements(XNames.W.docPart).Select(Conversions.FromCtString).Cast<string>()));
    }

    public override XElement ToXElement()
    {
        return new XElement(XName, DocParts.Select(d => Conversions.ToCtString(XNames.W.docPart, d)).ToArray());
    }
}

public sealed record SdtDataBinding(string? PrefixMappings, string XPath, string StoreItemId) : ReplacementProperty(XNames.W.dataBinding)
{
    public static SdtDataBinding From(IReadOnlyXElement element)
    {
        // The prefixMappings attribute may be missing and then stays null, but xpath and
        // storeItemID must be present, which AssertNotNull checks.
        return new SdtDataBinding(
            element.Attribute(XNames.W.prefixMappings)?.Value,
            element.Attribute(XNames.W.xpath).AssertNotNull().Value,
            element.Attribute(XNames.W.storeItemID).AssertNotNull().Value);
    }

    public override XElement ToXElement()
    {
        // The attributes are written in the order prefixMappings, xpath, storeItemID.
        return new XElement(XName,
            Conversions.ToAttributeIfNotNull(XNames.W.prefixMappings, PrefixMappings),
            Conversions.ToAttributeIfNotNull(XNames.W.xpath, XPath),
            Conversions.ToAttributeIfNotNull(XNames.W.storeItemID, StoreItemId));
    }
}
