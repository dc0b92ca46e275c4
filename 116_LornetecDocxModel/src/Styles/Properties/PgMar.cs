using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Specifies the page margin measured from different edges of the parent text container. This
/// includes the distance of the top, left, bottom, and right page margin as well as the header,
/// footer, and gutter.
/// <para>
/// <b>Note:</b>
/// All target/rendering platforms include content from any surrounding page borders in the margin
/// area if they're present. A page border almost always includes padding unless it's using the art
/// "None" option, which prevents exterior content from being allowed in the margin area.
/// </para>
/// </summary>
// CT_PageMar
public sealed record PgMar(
    int? Top,
    int? Right,
    int? Bottom,
    int? Left,
    int? Header,
    int? Footer,
    int? Gutter) : ReplacementProperty(XNames.W.pgMar)
{
    /// <summary><inheritdoc cref="Types.XmlElement.From"/></summary>
    public new static PgMar From(IReadOnlyXElement element) => new(
        element.Attribute(XNames.W.top).ParseTwipsOrNull(),
        element.Attribute(XNames.W.right).ParseTwipsOrNull(),
        element.Attribute(XNames.W.bottom).ParseTwipsOrNull(),
        element.Attribute(XNames.W.left).ParseTwipsOrNull(),
        element.Attribute(XNames.W.header).ParseTwipsOrNull(),
        element.Attribute(XNames.W.footer).ParseTwipsOrNull(),
        element.Attribute(XNames.W.gutter).ParseTwipsOrNull());

    /// <inheritdoc/>
    public override XElement ToXElement() => new(XName,
        XNames.W.top.ToAttributeIfNotNull(Top),
        XNames.W.right.ToAttributeIfNotNull(Right),
        XNames.W.bottom.ToAttributeIfNotNull(Bottom),
        XNames.W.left.ToAttributeIfNotNull(Left),
        XNames.W.header.ToAttributeIfNotNull(Header),
        XNames.W.footer.ToAttributeIfNotNull(Footer),
        XNames.W.gutter.ToAttributeIfNotNull(Gutter));
}
