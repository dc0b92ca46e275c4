/*
 * Models page size. From requires width and height, parsed as twips, and treats orientation and
 * paper code as optional; ToXElement writes all four back as attributes.
 */
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;


public sealed record PgSz(
    int Width,
    int Height,
    PageOrientation? Orientation,
    int? Code) : ReplacementProperty(XNames.W.pgSz)
{
    public static PgSz From(IReadOnlyXElement element)
    {
        // AssertNotNull makes a missing w or h attribute fail, while a missing orient or code just
        // becomes null.
        return new PgSz(
            Width: Conversions.ParseTwips(element.Attribute(XNames.W.w).AssertNotNull()),
            Height: Conversions.ParseTwips(element.Attribute(XNames.W.h).AssertNotNull()),
            Orientation: Conversions.ParseEnumOrNull<PageOrientation>(element.Attribute(XNames.W.orient)),
            Code: Conversions.ParseIntOrNull(element.Attribute(XNames.W.code)));
    }

    public override XElement ToXElement()
    {
        // Width and Height are non-nullable ints, so unlike Orientation and Code they are always
        // written.
        return new XElement(XName,
            Conversions.ToAttributeIfNotNull(XNames.W.w, Width),
            Conversions.ToAttributeIfNotNull(XNames.W.h, Height),
            Conversions.ToAttributeIfNotNull(XNames.W.orient, Orientation),
            Conversions.ToAttributeIfNotNull(XNames.W.code, Code)
        );
    }
}
