/*
 * Holds a footnote properties element as an immutable record that is read from XML and written
 * back. From reads the val attribute of the pos, numFmt, numStart and numRestart children and the
 * id of each footnote child. ToXElement rebuilds the element from those fields in the same child
 * order.
 */
using System.Linq;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Numbering.Ordinals;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties
{
    public sealed record FootnotePr(
        FootnotePosition? Pos,
        OrdinalFormat? NumFmt,
        int? NumStart,
        NumberingRestartType? NumRestart,
        ImmutableList<FootnoteId> Footnotes
    ) : ReplacementProperty(XNames.W.footnotePr)
    {
        public static FootnotePr From(IReadOnlyXElement element)
        {
            // The id attribute of each footnote child is parsed as an integer and wrapped as a
            // FootnoteId, in the order the children appear in the document.
            var footnotes = new ImmutableList<FootnoteId>(
                element
                    .Elements(XNames.W.footnote)
                    .Select(f => f.Attribute(XNames.W.id))
                    .Select(Conversions.ParseIntOrNull)
                    .Cast<int>()
                    .Select(FootnoteId.From)
            );

            // The ?. chains turn a missing child into null rather than an exception, so any absent
            // setting stays null in the record.
            return new FootnotePr(
                Conversions.ParseEnumOrNull<FootnotePosition>(element.Element(XNames.W.pos)?.Attribute(XNames.W.val)),
                Conversions.ParseEnumOrNull<OrdinalFormat>(element.Element(XNames.W.numFmt)?.Attribute(XNames.W.val)),
                Conversions.ParseIntOrNull(element.Element(XNames.W.numStart)?.Attribute(XNames.W.val)),
                Conversions.ParseEnumOrNull<NumberingRestartType>(element.Element(XNames.W.numRestart)?.Attribute(XNames.W.val)),
                footnotes
            );
        }

        public override XElement ToXElement()
        {
            // The footnote entries are written after the four settings, each as a footnote element
            // whose only content is its id attribute.
            return new XElement(XName,
                Conversions.ToValElementIfNotNull(XNames.W.pos, Pos),
                Conversions.ToValElementIfNotNull(XNames.W.numFmt, NumFmt),
                Conversions.ToValElementIfNotNull(XNames.W.numStart, NumStart),
                Conversions.ToValElementIfNotNull(XNames.W.numRestart, NumRestart),
                Footnotes
                    .Select(f => new XElement(XNames.W.footnote,
                        Conversions.ToAttributeIfNotNull(XNames.W.id, f)))
                    .ToArray()
            );
        }
    }
}
