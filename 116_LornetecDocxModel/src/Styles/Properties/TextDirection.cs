/*
 * Wraps the textDirection property's enum value; From parses the element's val attribute with
 * ParseEnum into a TextDirectionValue and hands it to EnumValueReplacementProperty with the
 * element name.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Docx.Schema;
    using Lornetec.Xml;

    public sealed record TextDirection(TextDirectionValue Value) : EnumValueReplacementProperty<TextDirectionValue>(XNames.W.textDirection, Value)
    {
        public static TextDirection From(IReadOnlyXElement element)
        {
            return new TextDirection(element.Attribute(XNames.W.val).ParseEnum<TextDirectionValue>());
        }
    }
}
