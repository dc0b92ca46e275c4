using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Border applied to a page.
/// </summary>
/// <param name="Border">Border styling</param>
/// <param name="Id">Art option for the border.</param>
// CT_PageBorder
public record PageBorder(Border Border, RelationshipId Id)
{
    /// <summary><inheritdoc cref="Types.XmlElement.From"/></summary>
    [return: NotNullIfNotNull(nameof(element))]
    public static PageBorder? From(IReadOnlyXElement? element) => element is null ? null : new(
        Border.From(element),
        element.Attribute(XNames.R.id).ParseRelationshipId());

    /// <summary><inheritdoc cref="Types.XmlElement.ToXElement"/></summary>
    public XElement ToXElement(XName name)
    {
        // The border's own element is built first so the relationship attribute can be appended to
        // it; the caller's name is passed through because the same border styling serves several
        // page edges.
        var xElement = Border.ToXElement(name);

        // Id is a non-nullable parameter, yet the null-skipping helper is still used, so the
        // attribute is dropped whenever the value turns out absent.
        xElement.Add(XNames.R.id.ToAttributeIfNotNull(Id));

        return xElement;
    }
}

/// <summary>
/// Border applied to the upper edge of a page
/// </summary>
/// <param name="Border">Border styling</param>
/// <param name="TopLeft">
/// Topleft corner image replacement for the border.
/// </param>
/// <param name="TopRight">
/// Topright corner image replacement for the border.
/// </param>
// CT_TopPageBorder
public record TopPageBorder(Border Border, RelationshipId? TopLeft, RelationshipId? TopRight)
{
    /// <summary><inheritdoc cref="Types.XmlElement.From"/></summary>
    [return: NotNullIfNotNull(nameof(element))]
    public static TopPageBorder? From(IReadOnlyXElement? element) => element is null ? null : new(
        Border.From(element),
        element.Attribute(XNames.R.topLeft).ParseRelationshipId(),
        element.Attribute(XNames.R.topRight).ParseRelationshipId());

    /// <summary><inheritdoc cref="Types.XmlElement.ToXElement"/></summary>
    public XElement ToXElement(XName name)
    {
        // Styling attributes come from the shared Border element, and the corner images are
        // layered on afterwards as extra attributes.
        var xElement = Border.ToXElement(name);

        // Each corner image is optional; a missing one adds no attribute, so reading and writing
        // back keeps the element free of empty corner references.
        xElement.Add(XNames.R.topLeft.ToAttributeIfNotNull(TopLeft));
        xElement.Add(XNames.R.topRight.ToAttributeIfNotNull(TopRight));

        return xElement;
    }
}

/// <summary>
/// Border applied to the lower edge of a page
/// </summary>
/// <param name="Border">Border styling</param>
/// <param name="BottomLeft">
/// Bottom left corner image replacement for the border.
/// </param>
/// <param name="BottomRight">
/// Bottom right corner image replacement for the border.
/// </param>
// CT_BottomPageBorder
public record BottomPageBorder(Border Border, RelationshipId? BottomLeft, RelationshipId? BottomRight)
{
    /// <summary><inheritdoc cref="Types.XmlElement.From"/></summary>
    [return: NotNullIfNotNull(nameof(element))]
    public static BottomPageBorder? From(IReadOnlyXElement? element) => element is null ? null : new(
        Border.From(element),
        element.Attribute(XNames.R.bottomLeft).ParseRelationshipId(),
        element.Attribute(XNames.R.bottomRight).ParseRelationshipId());

    /// <summary><inheritdoc cref="Types.XmlElement.ToXElement"/></summary>
    public XElement ToXElement(XName name)
    {
        var xElement = Border.ToXElement(name);

        // Mirrors the top border: absent corner images add nothing, so an element with no corner
        // art round-trips unchanged.
        xElement.Add(XNames.R.bottomLeft.ToAttributeIfNotNull(BottomLeft));
        xElement.Add(XNames.R.bottomRight.ToAttributeIfNotNull(BottomRight));

        return xElement;
    }
}
