/*
 * Inspects drawing or VML elements for images: whether a text box is inside, whether the element
 * carries an image outside any text box, and which relationship its image refers to.
 */
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Shared classification of image-carrying elements (a:blip / v:imagedata).
/// </summary>
internal static class ImageEmbeds
{
    public static bool HasTextBox(IReadOnlyXElement element)
    {
        return element.Descendants(XNames.W.txbxContent).Any();
    }

    public static bool HasOwnImage(IReadOnlyXElement element)
    {
        // The predicate on w:txbxContent leaves text-box content out; only a:blip or v:imagedata
        // count as an image of its own.
        return element.Descendants(null, child => child.Name != XNames.W.txbxContent)
            .Any(descendant => descendant.Name == XNames.A.blip || descendant.Name == XNames.VML.imagedata);
    }

    /// <summary>
    /// An a:blip takes precedence over v:imagedata. A blip that has neither attribute yields null
    /// without checking for imagedata.
    /// </summary>
    public static (string relationship, bool isEmbed)? ImageRelationship(IReadOnlyXElement embed)
    {
        var relationshipRefs = embed.Descendants(null, child => child.Name != XNames.W.txbxContent).ToList();
        var embedded = relationshipRefs.FirstOrDefault(descendant => descendant.Name == XNames.A.blip);
        if (embedded != null)
        {
            return RelationshipOfElement(embedded, XNames.R.embed);
        }

        var image = relationshipRefs.FirstOrDefault(descendant => descendant.Name == XNames.VML.imagedata);
        if (image != null)
        {
            return RelationshipOfElement(image, XNames.R.id);
        }

        return null;
    }

    /// <summary>
    /// Returns the embed attribute with isEmbed true if present; otherwise returns r:link with
    /// isEmbed false; null when neither exists.
    /// </summary>
    private static (string relationship, bool isEmbed)? RelationshipOfElement(IReadOnlyXElement element, XName embedName)
    {
        var relationship = element.Attributes(embedName).FirstOrDefault()?.Value;
        if (relationship != null)
        {
            return (relationship, true);
        }

        var legacy = element.Attributes(XNames.R.link).FirstOrDefault()?.Value;

        return legacy != null ? (legacy, false) : null;
    }
}
