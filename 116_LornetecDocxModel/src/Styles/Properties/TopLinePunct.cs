/*
 * Holds the topLinePunct on/off flag as a record; From reads the element through CtOnOffToBool and
 * keeps its Value.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Xml;

    public sealed record TopLinePunct(bool Value) : OnOffReplacementProperty(XNames.W.topLinePunct, Value)
    {
        public static TopLinePunct From(IReadOnlyXElement element)
        {
            return new TopLinePunct(element.CtOnOffToBool().Value);
        }
    }
}
