using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties
{
    /// <summary>
    /// Hide-mark is an on/off flag for the cell's mark.
    /// </summary>
    public sealed record HideMark(bool Value) : OnOffReplacementProperty(XNames.W.hideMark, Value)
    {
        /// <summary>
        /// Creates a new <see cref="HideMark" /> instance from an XML
        /// element for editing.
        /// </summary>
        ///
        /// <param name="element">XML Element.</param>
        /// <returns>New <see cref="HideMark" /> instance.</returns>
        public static new HideMark From(IReadOnlyXElement element)
        {
            // As with fit-text, a null result from the on/off converter would throw when Value is
            // read.
            return new HideMark(Conversions.CtOnOffToBool(element)!.Value);
        }
    }
}
