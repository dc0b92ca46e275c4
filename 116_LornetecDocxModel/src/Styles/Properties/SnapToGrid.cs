/*
 * Wraps the snapToGrid on/off flag; From reads it from an element through CtOnOffToBool and keeps
 * its Value.
 */
namespace Lornetec.Docx.Model.Styles.Properties
{
    using Lornetec.Docx.Model.Parsers;
    using Lornetec.Xml;

    public sealed record SnapToGrid(bool Value) : OnOffReplacementProperty(XNames.W.snapToGrid, Value)
    {
        public static SnapToGrid From(IReadOnlyXElement element)
        {
            return new SnapToGrid(element.CtOnOffToBool().Value);
        }
    }
}
