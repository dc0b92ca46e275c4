/*
 * Models the endnote settings element. From reads an optional position, number format, start value
 * and restart rule from the w:val attributes of child elements, along with the list of endnote
 * ids. ToXElement writes the same parts back under the same element name, so a parsed element can
 * be emitted again as a replacement property.
 */
using System.Linq;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Numbering.Ordinals;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;


public sealed record EndnotePr(
    EndnotePosition? Pos,
    OrdinalFormat? NumFmt,
    int? NumStart,
    NumberingRestartType? NumRestart,
    ImmutableList<EndnoteId> Endnotes) : ReplacementProperty(XNames.W.endnotePr)
{
    public static EndnotePr From(IReadOnlyXElement element)
    {
        // Each w:endnote child is expected to carry a w:id that parses as an integer, because the
        // nullable parse result is cast straight to int before it becomes an EndnoteId.
        var endnotes = new ImmutableList<EndnoteId>(element.Elements(XNames.W.endnote)
            .Select(f => f.Attribute(XNames.W.id))
            .Select(Conversions.ParseIntOrNull)
            .Cast<int>()
            .Select(EndnoteId.From));
        // Each setting is reached through ?., so an absent child element gives a null property
        // instead of an error.
        return new EndnotePr(
            Pos: Conversions.ParseEnumOrNull<EndnotePosition>(element.Element(XNames.W.pos)?.Attribute(XNames.W.val)),
            NumFmt: Conversions.ParseEnumOrNull<OrdinalFormat>(element.Element(XNames.W.numFmt)?.Attribute(XNames.W.val)),
            NumStart: Conversions.ParseIntOrNull(element.Element(XNames.W.numStart)?.Attribute(XNames.W.val)),
            NumRestart: Conversions.ParseEnumOrNull<NumberingRestartType>(element.Element(XNames.W.numRestart)?.Attribute(XNames.W.val)),
            Endnotes: endnotes
        );
    }

    public override XElement ToXElement()
    {
        // Children are written in a fixed order, with the four settings first and the endnote
        // references last. Each reference becomes an element that holds only its id attribute.
        return new XElement(XName,
            Conversions.ToValElementIfNotNull(XNames.W.pos, Pos),
            Conversions.ToValElementIfNotNull(XNames.W.numFmt, NumFmt),
            Conversions.ToValElementIfNotNull(XNames.W.numStart, NumStart),
            Conversions.ToValElementIfNotNull(XNames.W.numRestart, NumRestart),
            Endnotes.Select(e => new XElement(XNames.W.endnote, Conversions.ToAttributeIfNotNull(XNames.W.id, e))).ToArray()
        );
    }
}
