/*
 * Wraps the textAlignment property's enum value; From parses the element's val attribute with
 * ParseEnum into a TextAlignmentValue and hands it to EnumValueReplacementProperty with the
 * element name.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Docx.Schema;
    using Lornetec.Xml;

    public sealed record TextAlignment(TextAlignmentValue Value) : EnumValueReplacementProperty<TextAlignmentValue>(XNames.W.textAlignment, Value)
    {
        public static TextAlignment From(IReadOnlyXElement element)
        {
            return new TextAlignment(element.Attribute(XNames.W.val).ParseEnum<TextAlignmentValue>());
        }
    }
}
