/*
 * Holds the suppressLineNumbers on/off flag as a record; From converts the element with
 * CtOnOffToBool and stores the resulting Value.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Xml;

    public sealed record SuppressLineNumbers(bool Value) : OnOffReplacementProperty(XNames.W.suppressLineNumbers, Value)
    {
        public static SuppressLineNumbers From(IReadOnlyXElement element)
        {
            return new SuppressLineNumbers(element.CtOnOffToBool().Value);
        }
    }
}
