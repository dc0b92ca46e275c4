using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content;

/// <summary>
/// Shared reading of alt text from DrawingML and VML elements.
/// DrawingML: wp:docPr (picture), pic:cNvPr (shape in group).
/// VML: v:shape, v:imagedata, v:group, v:rect.
/// </summary>
internal static class AltTextReader
{
    public static readonly IReadOnlyList<XName> VmlElements =
    [
            XNames.VML.shape,
            XNames.VML.imagedata,
            XNames.VML.group,
            XNames.VML.rect,
    ];

    public static readonly IReadOnlyList<XName> DrawingMlElements =
    [
            XNames.WP.docPr,
            XNames.PIC.cNvPr,
    ];

    /// <summary>
    /// Attribute order sets priority: every matching element is tried for the first attribute
    /// before any for the second. Blank or whitespace-only values are skipped, the found value is
    /// trimmed, and null comes back when nothing matches.
    /// </summary>
    public static string Read(
        IReadOnlyXElement root,
        IReadOnlyList<XName> elements,
        params XName[] attributes)
    {
        // Includes the root itself, so a root that is already docPr or a VML shape is read too.
        var getting = root.DescendantsAndSelf()
            .Where(e => elements.Contains(e.Name))
            .ToList();

        foreach (var attributeName in attributes)
        {
            foreach (var e in getting)
            {
                var value = e.Attribute(attributeName)?.Value;

                if (!string.IsNullOrWhiteSpace(value))
                    return value.Trim();
            }
        }

        return null;
    }
}
