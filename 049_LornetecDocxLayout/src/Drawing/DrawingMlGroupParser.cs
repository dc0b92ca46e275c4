/*
 * Walks a group's children once, mapping each child's offset and extent from the group's child
 * space onto its extent. Each child is then dispatched by element name to the shape, text-box,
 * picture or group parsers. A nested group is parsed recursively with its scaled width and height
 * as its own extent, so scaling composes down the tree.
 */
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;
namespace Lornetec.Docx.Layout.Drawing;

/// <summary>
/// Reads a DrawingML group (<c>wpg:wgp</c> or <c>a:grpSp</c>): each child shape, text box,
/// picture or nested group, placed in the group's box. The group's child coordinate space
/// (<c>a:chOff</c>/<c>a:chExt</c>) is scaled onto the group's own extent, so child frames come
/// out in points relative to the group's top-left corner.
/// </summary>
internal static class DrawingMlGroupParser
{
    internal static AnchoredGroupContent ParseDrawingGroup(
        OpenXmlElement group,
        long cx,
        long cy,
        string sourcePath,
        List<Diagnostic> diagnostics,
        AnchoredObjectParser.StoryParser parseStory,
        AnchoredObjectParser.ImageResolver resolveImage,
        ThemeColors theme)
    {
        var xfrm = DrawingXml.DirectChild(DrawingXml.DirectChild(group, "grpSpPr"), "xfrm");
        var (chX, chY) = DrawingXml.Offset(DrawingXml.DirectChild(xfrm, "chOff"));
        var (chCx, chCy) = DrawingXml.Extent(DrawingXml.DirectChild(xfrm, "chExt"));
        // Without a child extent the child space is the group's own extent, unscaled.
        double scaleX = chCx is > 0 ? (double)cx / chCx.Value : 1d;
        double scaleY = chCy is > 0 ? (double)cy / chCy.Value : 1d;

        var children = new List<GroupChild>();
        int index = 0;
        foreach (var child in group.ChildElements)
        {
            // The path index counts only children that produced content, so property elements such
            // as grpSpPr do not shift it.
            string childPath = $"{sourcePath}/{child.LocalName}[{index}]";
            // A nested group keeps its transform under grpSpPr, and every other child keeps it
            // under spPr.
            var childXfrm = child.LocalName is "grpSp"
                ? DrawingXml.DirectChild(DrawingXml.DirectChild(child, "grpSpPr"), "xfrm")
                : DrawingXml.DirectChild(DrawingXml.DirectChild(child, "spPr"), "xfrm");
            var (x, y) = DrawingXml.Offset(DrawingXml.DirectChild(childXfrm, "off"));
            var (childCx, childCy) = DrawingXml.Extent(DrawingXml.DirectChild(childXfrm, "ext"));
            // Missing offsets and extents count as 0. Example: group extent 200 over child extent
            // 100 gives scaleX 2, so a child at off 60 with chOff 10 and ext 30 lands at x 100
            // with width 60 EMU, before conversion to points.
            long width = (long)Math.Round((childCx ?? 0) * scaleX);
            long height = (long)Math.Round((childCy ?? 0) * scaleY);
            var frame = new ChildFrame(
                DrawingXml.EmuToPt((long)Math.Round(((x ?? 0) - (chX ?? 0)) * scaleX)),
                DrawingXml.EmuToPt((long)Math.Round(((y ?? 0) - (chY ?? 0)) * scaleY)),
                DrawingXml.EmuToPt(width),
                DrawingXml.EmuToPt(height));

            // A wsp or sp with a txbxContent anywhere beneath it becomes a text box, its story
            // laid out through parseStory; otherwise it becomes a plain shape. Unknown names give
            // null.
            AnchoredObjectContent? content = child.LocalName switch
            {
                "wsp" or "sp" => DrawingXml.FirstDescendant(child, "txbxContent") is { } textBox
                    ? DrawingMlShapeContentParser.ParseDrawingTextBox(child, parseStory(textBox, childPath + "/txbxContent"),
                        childPath, diagnostics, theme)
                    : DrawingMlShapeContentParser.ParseDrawingShape(child, childPath, diagnostics, theme),
                "pic" => Picture(child, childPath, resolveImage),
                "grpSp" => ParseDrawingGroup(child, width, height, childPath, diagnostics, parseStory, resolveImage, theme),
                _ => null,
            };

            if (content is not null)
            {
                children.Add(new GroupChild(content, frame));
                index++;
            }
            else if (child.LocalName is not ("nvGrpSpPr" or "cNvGrpSpPr" or "grpSpPr" or "cNvPr" or "extLst"))
            {
                // Only children outside the known property and extension names are reported, and
                // the remaining children still render.
                diagnostics.Add(new Diagnostic(
                    "drawing-group-child-unsupported",
                    DiagnosticSeverity.Info,
                    $"A '{child.LocalName}' element inside a drawing group is not rendered.",
                    childPath));
            }
        }

        // The group's own transform is read from its xfrm separately from the child scaling above.
        return new AnchoredGroupContent
        {
            Children = children,
            Transform = DrawingMlShapeStyleParser.ParseDrawingTransform(xfrm),
        };
    }

    private static AnchoredPictureContent Picture(OpenXmlElement picture, string sourcePath, AnchoredObjectParser.ImageResolver resolveImage)
    {
        // The image is looked up by its blip embed reference. A null result still yields picture
        // content, with no content type.
        var embed = DrawingMlShapeContentParser.BlipEmbed(picture);
        var image = resolveImage(embed, sourcePath);
        return new AnchoredPictureContent(embed, image?.ContentType)
        {
            Image = image,
            Drawing = DrawingImagePropertiesParser.ParseDrawingMl(picture),
        };
    }
}
