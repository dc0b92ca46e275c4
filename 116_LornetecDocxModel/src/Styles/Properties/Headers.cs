/*
 * Holds the ordered header string values of a headers element. It reads each header child through
 * FromCtString and writes each value back as a header element carrying a val attribute.
 */
using System.Linq;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties
{
    public sealed record Headers(ImmutableList<string> Values) : ReplacementProperty(XNames.W.headers)
    {
        public static Headers From(IReadOnlyXElement element)
        {
            return new Headers(
                new ImmutableList<string>(
                    element
                        .Elements(XNames.W.header)
                        .Select(Conversions.FromCtString)
                        .Cast<string>()
                )
            );
        }

        public override XElement ToXElement()
        {
            // Values are written in list order, so an unchanged list reproduces the same sequence
            // of header elements.
            return new XElement(XNames.W.headers,
                Values.Select(val =>
                    new XElement(XNames.W.header,
                        new XAttribute(XNames.W.val, val)
                    )
                ).ToArray()
            );
        }
    }
}
