/*
 * Table-level style properties are read from OOXML elements by static From factories. The
 * positioning record is also written back by ToXElement. Justification and overlap take the enum
 * held in the element's val attribute, and the right-to-left visual flag goes through the on/off
 * conversion. The floating-table positioning record keeps ten optional attributes. From parses
 * them one by one, and ToXElement emits them in the same order, so the two methods must change
 * together.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

public sealed record TblJustification(TblJustificationValue Value) : EnumValueReplacementProperty<TblJustificationValue>(XNames.W.jc, Value)
{
    public static TblJustification From(IReadOnlyXElement element)
    {
        // The val attribute goes to ParseEnum with no null check here, so ParseEnum decides what a
        // missing val does.
        return new(Conversions.ParseEnum<TblJustificationValue>(element.Attribute(XNames.W.val)));
    }
}

public sealed record TblPPr(
    int? LeftFromText,
    int? RightFromText,
    int? TopFromText,
    int? BottomFromText,
    Anchor? VertAnchor,
    Anchor? HorzAnchor,
    XAlign? TblpXSpec,
    int? TblpX,
    YAlign? TblpYSpec,
    int? TblpY) : ReplacementProperty(XNames.W.tblpPr)
{
    public static TblPPr From(IReadOnlyXElement element)
    {
        // Each attribute is parsed on its own, so a missing distance or anchor does not affect the
        // others. Distances and coordinates use the twips parser, and anchors and alignments use
        // the nullable enum parser.
        return new TblPPr(element.Attribute(XNames.W.leftFromText).ParseTwipsOrNull(),
                          element.Attribute(XNames.W.rightFromText).ParseTwipsOrNull(),
                          element.Attribute(XNames.W.topFromText).ParseTwipsOrNull(),
                          element.Attribute(XNames.W.bottomFromText).ParseTwipsOrNull(),
                          element.Attribute(XNames.W.vertAnchor).ParseEnumOrNull<Anchor>(),
                          element.Attribute(XNames.W.horzAnchor).ParseEnumOrNull<Anchor>(),
                          element.Attribute(XNames.W.tblpXSpec).ParseEnumOrNull<XAlign>(),
                          element.Attribute(XNames.W.tblpX).ParseTwipsOrNull(),
                          element.Attribute(XNames.W.tblpYSpec).ParseEnumOrNull<YAlign>(),
                          element.Attribute(XNames.W.tblpY).ParseTwipsOrNull());
    }

    /// <inheritdoc />
    public override XElement ToXElement()
    {
        // Arguments follow the constructor order used in From, so keep both lists aligned when
        // adding an attribute.
        return new XElement(XName,
            Conversions.ToAttributeIfNotNull(XNames.W.leftFromText, LeftFromText),
            Conversions.ToAttributeIfNotNull(XNames.W.rightFromText, RightFromText),
            Conversions.ToAttributeIfNotNull(XNames.W.topFromText, TopFromText),
            Conversions.ToAttributeIfNotNull(XNames.W.bottomFromText, BottomFromText),
            Conversions.ToAttributeIfNotNull(XNames.W.vertAnchor, VertAnchor),
            Conversions.ToAttributeIfNotNull(XNames.W.horzAnchor, HorzAnchor),
            Conversions.ToAttributeIfNotNull(XNames.W.tblpXSpec, TblpXSpec),
            Conversions.ToAttributeIfNotNull(XNames.W.tblpX, TblpX),
            Conversions.ToAttributeIfNotNull(XNames.W.tblpYSpec, TblpYSpec),
            Conversions.ToAttributeIfNotNull(XNames.W.tblpY, TblpY));
    }
}

public sealed record TblOverlap(TableOverlap Value) : EnumValueReplacementProperty<TableOverlap>(XNames.W.tblOverlap, Value)
{
    public static TblOverlap From(IReadOnlyXElement element)
    {
        return new(Conversions.ParseEnum<TableOverlap>(element.Attribute(XNames.W.val)));
    }
}

public sealed record BidiVisual(bool Value) : OnOffReplacementProperty(XNames.W.bidiVisual, Value)
{
    public static BidiVisual From(IReadOnlyXElement element) =>
        new(Conversions.CtOnOffToBool(element).Value);
}
