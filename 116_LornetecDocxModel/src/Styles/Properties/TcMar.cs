/*
 * Models a table cell margin element with one optional width for each side. Each named child is
 * handed to TableWidth.From when reading, and each width that is present is written back under the
 * same child name.
 */
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties
{
    public sealed record TcMar(
        TableWidth? Top,
        TableWidth? Start,
        TableWidth? Left,
        TableWidth? Bottom,
        TableWidth? End,
        TableWidth? Right
    ) : ReplacementProperty(XNames.W.tcMar)
    {
        public static TcMar From(IReadOnlyXElement element)
        {
            // Start and left, and end and right, are read from separate children into separate
            // fields, so each pair keeps both values on a round trip.
            return new TcMar(
                TableWidth.From(element.Element(XNames.W.top)),
                TableWidth.From(element.Element(XNames.W.start)),
                TableWidth.From(element.Element(XNames.W.left)),
                TableWidth.From(element.Element(XNames.W.bottom)),
                TableWidth.From(element.Element(XNames.W.end)),
                TableWidth.From(element.Element(XNames.W.right))
            );
        }

        public override XElement ToXElement()
        {
            // A null side makes its ?. expression null instead of producing an element.
            return new XElement(XName,
                Top?.ToXElement(XNames.W.top),
                Start?.ToXElement(XNames.W.start),
                Left?.ToXElement(XNames.W.left),
                Bottom?.ToXElement(XNames.W.bottom),
                End?.ToXElement(XNames.W.end),
                Right?.ToXElement(XNames.W.right)
            );
        }
    }
}
