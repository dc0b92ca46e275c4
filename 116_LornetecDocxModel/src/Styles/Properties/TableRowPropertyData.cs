/*
 * Row-level table properties: a flag that keeps a row from splitting across pages, and a row
 * height with an optional rule that can also be written back to XML.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record CantSplit(bool Value) : OnOffReplacementProperty(XNames.W.cantSplit, Value)
{
    public static CantSplit From(IReadOnlyXElement element) =>
        new(Conversions.CtOnOffToBool(element).Value);
}

public sealed record TrHeight(int? Value, HeightRule? HRule) : ReplacementProperty(XNames.W.trHeight)
{
    public static TrHeight From(IReadOnlyXElement element)
    {
        // Height comes from val through the twips parser and the rule from hRule, and ToXElement
        // writes them back under the same two names.
        return new TrHeight(element.Attribute(XNames.W.val).ParseTwipsOrNull(), element.Attribute(XNames.W.hRule).ParseEnumOrNull<HeightRule>());
    }

    /// <inheritdoc />
    public override XElement ToXElement()
    {
        return new XElement(XName,
            Conversions.ToAttributeIfNotNull(XNames.W.val, Value),
            Conversions.ToAttributeIfNotNull(XNames.W.hRule, HRule));
    }
}
