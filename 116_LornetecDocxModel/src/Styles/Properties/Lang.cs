/*
 * Reads the w:lang style property's three optional language attributes into a record, writes them
 * back as an element and merges a child style's values over a parent's.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;


namespace Lornetec.Docx.Model.Styles.Properties;


public sealed record Lang(string? Value, string? EastAsia, string? BiDi) : StyleProperty(XNames.W.lang)
{
    public static Lang From(IReadOnlyXElement element)
    {
        return new Lang(
            element.Attribute(XNames.W.val)?.Value,
            element.Attribute(XNames.W.eastAsia)?.Value,
            element.Attribute(XNames.W.bidi)?.Value);
    }


    public override XElement ToXElement()
    {
        return new XElement(
            this.XName,
            Conversions.ToAttributeIfNotNull(XNames.W.val, this.Value),
            Conversions.ToAttributeIfNotNull(XNames.W.eastAsia, this.EastAsia),
            Conversions.ToAttributeIfNotNull(XNames.W.bidi, this.BiDi));
    }


    internal override StyleProperty Merge(StyleProperty other)
    {
        // Throws InvalidCastException when other is not a Lang.
        Lang child = (Lang)other;
        // Each attribute comes from the child when it is non-null and from the parent otherwise,
        // so a child that sets only EastAsia keeps the parent's Value and BiDi.
        return new Lang(child.Value ?? this.Value, child.EastAsia ?? this.EastAsia, child.BiDi ?? this.BiDi);
    }
}
