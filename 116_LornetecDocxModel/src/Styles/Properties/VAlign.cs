using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties
{
    public sealed record VAlign(string Value) : StringReplacementProperty(XNames.W.vAlign, Value)
    {
        /// <summary>
        /// Creates a new <see cref="VAlign" /> instance from an XML
        /// element for editing.
        /// </summary>
        ///
        /// <param name="element">XML Element.</param>
        /// <returns>New <see cref="VAlign" /> instance.</returns>
        public static new VAlign From(IReadOnlyXElement element)
        {
            // The vertical alignment keyword is kept as a plain string, so values are not checked
            // against a fixed set here.
            return new VAlign(Conversions.FromCtString(element));
        }
    }
}
