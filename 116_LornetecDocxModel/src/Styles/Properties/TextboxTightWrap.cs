/*
 * Wraps the textboxTightWrap property's enum value; From parses the element's val attribute with
 * ParseEnum into a TextboxTightWrapValue and hands it to EnumValueReplacementProperty along with
 * the element name.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Docx.Schema;
    using Lornetec.Xml;

    public sealed record TextboxTightWrap(TextboxTightWrapValue Value) : EnumValueReplacementProperty<TextboxTightWrapValue>(XNames.W.textboxTightWrap, Value)
    {
        public static TextboxTightWrap From(IReadOnlyXElement element)
        {
            return new TextboxTightWrap(element.Attribute(XNames.W.val).ParseEnum<TextboxTightWrapValue>());
        }
    }
}
