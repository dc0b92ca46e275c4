/*
 * Holds the suppressAutoHyphens on/off flag as a record; From converts the element with
 * CtOnOffToBool and stores the resulting Value.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Xml;

    public sealed record SuppressAutoHyphens(bool Value) : OnOffReplacementProperty(XNames.W.suppressAutoHyphens, Value)
    {
        public static SuppressAutoHyphens From(IReadOnlyXElement element)
        {
            return new SuppressAutoHyphens(element.CtOnOffToBool().Value);
        }
    }
}
