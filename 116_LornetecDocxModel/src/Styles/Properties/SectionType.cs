/*
 * Wraps a section mark enum as a replacement property named w:type.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record SectionType(SectionMark Value) : EnumValueReplacementProperty<SectionMark>(XNames.W.type, Value)
{
    public static SectionType From(IReadOnlyXElement element)
    {
        // ParseEnum, not an OrNull variant, so w:val is treated as required.
        return new SectionType(Conversions.ParseEnum<SectionMark>(element.Attribute(XNames.W.val)));
    }
}
