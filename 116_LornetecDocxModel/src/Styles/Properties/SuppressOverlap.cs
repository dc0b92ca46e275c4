/*
 * Wraps the suppressOverlap on/off flag; From reads it from an element via CtOnOffToBool and keeps
 * the resulting Value.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Xml;

    public sealed record SuppressOverlap(bool Value) : OnOffReplacementProperty(XNames.W.suppressOverlap, Value)
    {
        public static SuppressOverlap From(IReadOnlyXElement element)
        {
            return new SuppressOverlap(element.CtOnOffToBool().Value);
        }
    }
}
