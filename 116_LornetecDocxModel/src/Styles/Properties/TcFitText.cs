using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties
{
    /// <summary>
    /// Fit-text is an on/off flag, read from the element's toggle value.
    /// </summary>
    public sealed record TcFitText(bool Value) : OnOffReplacementProperty(XNames.W.tcFitText, Value)
    {
        /// <summary>
        /// Creates a new <see cref="TcFitText" /> instance from an XML
        /// element for editing.
        /// </summary>
        ///
        /// <param name="element">XML Element.</param>
        /// <returns>New <see cref="TcFitText" /> instance.</returns>
        public static new TcFitText From(IReadOnlyXElement element)
        {
            // The null-forgiving Value assumes the converter gives a result for any present
            // element; a null there would throw here.
            return new TcFitText(Conversions.CtOnOffToBool(element)!.Value);
        }
    }
}
