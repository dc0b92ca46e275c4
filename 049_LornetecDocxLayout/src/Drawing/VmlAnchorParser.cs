/*
 * Turns the VML inside a w:pict or w:object into layout models: an inline text box, an inline
 * shape, or a floating anchor. Each entry point takes the first VML shape below the element,
 * parses its style attribute into a CSS map, and routes on position:absolute. The inline parsers
 * return null for absolute shapes and ParsePict returns null for the rest, so a caller can offer
 * one element to both sides. Extents come from CSS width/height in points, or from a line's own
 * box, and a shape without a positive extent is dropped with a Warning added to the shared
 * diagnostics list. BuildContent resolves what is drawn and recurses through groups via
 * BuildGroupContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;

namespace Lornetec.Docx.Layout.Drawing;

internal static class VmlAnchorParser
{
    /// <summary>
    /// Returns null, with no diagnostic, when there is no VML shape, no txbxContent anywhere below
    /// it, or the shape is absolutely positioned. A diagnostic is added only when a text box is
    /// found but lacks a usable extent.
    /// </summary>
    public static InlineTextBoxModel? ParseInlineVmlTextBox(
        DocumentFormat.OpenXml.OpenXmlElement pict,
        string sourcePath,
        List<Diagnostic> diagnostics,
        AnchoredObjectParser.StoryParser parseStory)
    {
        DocumentFormat.OpenXml.OpenXmlElement? vmlShape = VmlShape(pict);
        DocumentFormat.OpenXml.OpenXmlElement? textbox;
        // Short-circuit evaluation means textbox is only searched for, and assigned, once a shape
        // was found. The search covers all descendants of the shape, so a txbxContent nested at
        // any depth qualifies.
        if (vmlShape == null || (textbox = DrawingXml.FirstDescendant(vmlShape, "txbxContent")) == null)
        {
            return null;
        }

        IReadOnlyDictionary<string, string> style = VmlCss.ParseStyle(DrawingXml.Attr(vmlShape, "style"));
        // A VML shape positioned with style="position:absolute" is a floating presentation even
        // when it appears in an inline run context; leave it to the floating parser.
        if (style.TryGetValue("position", out string? position)
            && string.Equals(position, "absolute", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        double? width = VmlCss.LengthToPoints(style.GetValueOrDefault("width"));
        double? height = VmlCss.LengthToPoints(style.GetValueOrDefault("height"));
        // The negated pattern is true for null as well as for zero or negative values, so a
        // missing width, "0pt" or "auto" (no number, so null) all drop the box.
        if (width is not > 0d || height is not > 0d)
        {
            diagnostics.Add(new Diagnostic("inline-textbox-no-extent", DiagnosticSeverity.Warning,
                "An inline VML text box has no positive width/height; it was dropped.", sourcePath));
            return null;
        }

        AnchoredTextBoxContent box = VmlTextBoxParser.ParseVmlTextBox(vmlShape, textbox, sourcePath, diagnostics, parseStory);
        // width.Value and height.Value cannot throw here because the pattern check above rejected
        // null.
        return new InlineTextBoxModel(box, width.Value, height.Value) { SourcePath = sourcePath, Vocabulary = DrawingVocabulary.Vml };
    }

    /// <summary>
    /// Parses an inline VML shape or group that carries no text box. Shapes with a text box are
    /// handled by <see cref="ParseInlineVmlTextBox"/>; absolutely positioned shapes are left to
    /// the floating parser.
    /// </summary>
    public static InlineShapeModel? ParseInlineVmlShape(
        DocumentFormat.OpenXml.OpenXmlElement pict,
        string sourcePath,
        List<Diagnostic> diagnostics,
        AnchoredObjectParser.StoryParser parseStory,
        AnchoredObjectParser.ImageResolver resolveImage)
    {
        // The checks run in a fixed order: no shape, text box present, absolute position, then
        // non-group image data. Each of these returns null without a diagnostic, leaving the
        // element to another parser.
        DocumentFormat.OpenXml.OpenXmlElement? vmlShape = VmlShape(pict);
        if (vmlShape == null)
        {
            return null;
        }

        // Text-bearing shapes are handled by the text-box path.
        if (DrawingXml.FirstDescendant(vmlShape, "txbxContent") != null)
        {
            return null;
        }

        IReadOnlyDictionary<string, string> style = VmlCss.ParseStyle(DrawingXml.Attr(vmlShape, "style"));
        if (style.TryGetValue("position", out string? position)
            && string.Equals(position, "absolute", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // A non-group shape carrying image data is left to the picture path.
        if (vmlShape.LocalName != "group"
            && DrawingXml.FirstDescendant(vmlShape, "imagedata") != null)
        {
            return null;
        }

        double? width = VmlCss.LengthToPoints(style.GetValueOrDefault("width"));
        double? height = VmlCss.LengthToPoints(style.GetValueOrDefault("height"));
        if (width is not > 0d || height is not > 0d)
        {
            diagnostics.Add(new Diagnostic("inline-shape-no-extent", DiagnosticSeverity.Warning,
                "An inline VML shape/group has no positive width/height; it was dropped.", sourcePath));
            return null;
        }

        // The CSS extent is passed on so that a group whose own style gives no absolute width or
        // height can use it as its coordinate view.
        AnchoredObjectContent content = BuildContent(vmlShape, width.Value, height.Value, sourcePath, diagnostics, parseStory, resolveImage);
        return new InlineShapeModel(content, width.Value, height.Value) { SourcePath = sourcePath, Vocabulary = DrawingVocabulary.Vml };
    }
    /// <summary>Builds the floating anchor for a <c>w:pict</c> whose VML shape is positioned
    /// with style="position:absolute".</summary>
    public static FloatingAnchor? ParsePict(
        DocumentFormat.OpenXml.OpenXmlElement pict,
        string sourcePath,
        List<Diagnostic> diagnostics,
        AnchoredObjectParser.StoryParser parseStory,
        AnchoredObjectParser.ImageResolver resolveImage)
    {
        DocumentFormat.OpenXml.OpenXmlElement? vmlShape = VmlShape(pict);
        if (vmlShape == null)
        {
            diagnostics.Add(new Diagnostic("floating-vml-unsupported", DiagnosticSeverity.Info,
                "A w:pict carried no recognizable VML shape; it was dropped.", sourcePath));
            return null;
        }

        IReadOnlyDictionary<string, string> style = VmlCss.ParseStyle(DrawingXml.Attr(vmlShape, "style"));
        // The inverse of the inline parsers' check: only an absolutely positioned shape gets a
        // floating frame, and any other shape returns null without a diagnostic.
        if (!style.TryGetValue("position", out string? position)
            || !string.Equals(position, "absolute", StringComparison.OrdinalIgnoreCase))
        {
            // A VML shape that is not absolutely positioned has no floating frame.
            return null;
        }

        double width;
        double height;
        // A line element takes its extent and offset from VmlLineBoxPoints instead of CSS
        // width/height. When that returns null, the line falls back to the CSS path below.
        bool sourceLine = vmlShape.LocalName == "line";
        (double X, double Y, double Width, double Height)? vmlLine = sourceLine ? VmlGroupGeometry.VmlLineBoxPoints(vmlShape) : null;
        if (vmlLine is { } lineBox)
        {
            width = lineBox.Width;
            height = lineBox.Height;
            // Only a box with both sides zero is dropped, so a horizontal line of zero height or a
            // vertical line of zero width is kept.
            if (lineBox.Width == 0d && lineBox.Height == 0d)
            {
                diagnostics.Add(new Diagnostic("floating-object-no-extent", DiagnosticSeverity.Warning,
                    "An absolutely-positioned VML shape has no positive width/height; it was dropped.", sourcePath));
                return null;
            }
        }
        else
        {
            double? styleWidth = VmlCss.LengthToPoints(style.GetValueOrDefault("width"));
            double? styleHeight = VmlCss.LengthToPoints(style.GetValueOrDefault("height"));
            if (styleWidth is not > 0d || styleHeight is not > 0d)
            {
                diagnostics.Add(new Diagnostic("floating-object-no-extent", DiagnosticSeverity.Warning,
                    "An absolutely-positioned VML shape has no positive width/height; it was dropped.", sourcePath));
                return null;
            }
            width = styleWidth.Value;
            height = styleHeight.Value;
        }

        // A missing or non-numeric z-index gives null, which is neither behind the text nor a
        // nonzero relative height.
        int? zIndex = DrawingXml.ParseInt(style.GetValueOrDefault("z-index"));
        // A negative z-index places the shape behind the text.
        bool behindDoc = zIndex is < 0;

        AnchoredObjectContent content = BuildContent(vmlShape, width, height, sourcePath, diagnostics, parseStory, resolveImage);

        // For a line, the box origin is added to the CSS offset and the alignment is forced to
        // Offset. For example, a CSS offset of 10pt plus box.X of 5pt places the frame at 15pt.
        FloatingAnchorPosition horizontal = VmlStyleMapping.MapVmlPosition(style, horizontal: true);
        FloatingAnchorPosition vertical = VmlStyleMapping.MapVmlPosition(style, horizontal: false);
        if (vmlLine is { } box)
        {
            horizontal = horizontal with { Alignment = FloatingAlignment.Offset, OffsetPoints = horizontal.OffsetPoints + box.X };
            vertical = vertical with { Alignment = FloatingAlignment.Offset, OffsetPoints = vertical.OffsetPoints + box.Y };
        }
        // True when the horizontal position is relative to the margin or the vertical position is
        // relative to the page; it only feeds the wrap mapping.
        bool topZero = horizontal.RelativeFrom == FloatingRelativeFrom.Margin || vertical.RelativeFrom == FloatingRelativeFrom.Page;

        // Wrap settings are read only from a w:wrap that is a direct child of the shape.
        FloatingWrap wrap = VmlStyleMapping.MapVmlWrap(DrawingXml.DirectChild(vmlShape, "wrap"), topZero, behindDoc);
        // AutoFitHeight is set only when mso-fit-shape-to-text parses as true. LayoutInCell stays
        // on unless allowincell is explicitly false, so a missing attribute counts as true.
        FloatingAnchor anchor = new(new AnchoredObject(content, width, height)
        {
            Horizontal = horizontal,
            Vertical = vertical,
            Wrap = wrap,
            WrapSide = VmlStyleMapping.MapVmlWrapSide(DrawingXml.DirectChild(vmlShape, "wrap")),
            WrapPolygon = VmlStyleMapping.MapVmlWrapPolygon(vmlShape, wrap),
            Distances = VmlStyleMapping.MapVmlWrapDistances(style),
            BehindDoc = behindDoc,
            RelativeHeight = ZIndexToRelativeHeight(zIndex),
            AutoFitHeight = DrawingXml.ParseBool(style.GetValueOrDefault("mso-fit-shape-to-text")) == true,
            LayoutInCell = DrawingXml.AttrBool(vmlShape, "allowincell") != false,
            SourcePath = sourcePath,
        })
        { SourcePath = sourcePath };
        return anchor;
    }

    /// <summary>
    /// Takes the magnitude of z-index through long so that int.MinValue does not overflow: -5 and 5
    /// both give 5, and null gives 0. The sign is carried separately by BehindDoc.
    /// </summary>
    private static uint ZIndexToRelativeHeight(int? zIndex)
        => zIndex is { } value ? (uint)Math.Abs((long)value) : 0u;

    /// <summary>Parses a <c>w:object</c> through its VML presentation, when it carries one.</summary>
    public static FloatingAnchor? ParseObject(
        DocumentFormat.OpenXml.OpenXmlElement obj,
        string sourcePath,
        List<Diagnostic> diagnostics,
        AnchoredObjectParser.StoryParser parseStory,
        AnchoredObjectParser.ImageResolver resolveImage)
    {
        // The shape search runs again inside ParsePict. A VML object that is not absolutely
        // positioned comes back null from ParsePict without the diagnostic below.
        if (VmlShape(obj) != null)
        {
            return ParsePict(obj, sourcePath, diagnostics, parseStory, resolveImage);
        }
        // A w:object without a VML presentation is reported and dropped.
        diagnostics.Add(new Diagnostic("floating-content-unsupported", DiagnosticSeverity.Info,
            "A w:object carried no floating VML presentation; it was dropped.", sourcePath));
        return null;
    }

    /// <summary>Resolves the content of a VML shape: a group's children, an image, a text box,
    /// a text path, an image fill, or otherwise the plain shape.</summary>
    private static AnchoredObjectContent BuildContent(
        DocumentFormat.OpenXml.OpenXmlElement vmlShape,
        double width,
        double height,
        string sourcePath,
        List<Diagnostic> diagnostics,
        AnchoredObjectParser.StoryParser parseStory,
        AnchoredObjectParser.ImageResolver resolveImage)
    {
        // Precedence runs group children, image data, text box, text path, fill image, then plain
        // shape. A group with no usable children falls through, and because the later checks
        // search all descendants, it can still become a picture or text box from something nested
        // inside it.
        if (vmlShape.LocalName == "group")
        {
            AnchoredGroupContent group = BuildGroupContent(vmlShape, width, height, sourcePath, diagnostics, parseStory, resolveImage);
            if (group.ChildCount > 0)
            {
                return group;
            }
        }

        if (DrawingXml.FirstDescendant(vmlShape, "imagedata") is { } imagedata)
        {
            // The id attribute is preferred, and relid is used only when id is absent.
            string? imageRelationshipId = DrawingXml.Attr(imagedata, "id") ?? DrawingXml.Attr(imagedata, "relid");
            ImageRef? vmlImage = resolveImage(imageRelationshipId, sourcePath);
            return new AnchoredPictureContent(imageRelationshipId, vmlImage?.ContentType) { Image = vmlImage, Drawing = DrawingImagePropertiesParser.ParseVmlPicture(vmlShape, imagedata) };
        }

        if (DrawingXml.FirstDescendant(vmlShape, "txbxContent") is { } textbox)
        {
            return VmlTextBoxParser.ParseVmlTextBox(vmlShape, textbox, sourcePath, diagnostics, parseStory);
        }

        if (VmlTextPathParser.TryParseVmlTextPath(vmlShape) is { } vmlTextPath)
        {
            return vmlTextPath;
        }

        if (DrawingXml.VmlFillImageRelationshipId(vmlShape) is { } vmlRelationshipId)
        {
            // A shape whose fill references an image is drawn as a picture.
            ImageRef? vmlImage = resolveImage(vmlRelationshipId, sourcePath);
            // Here imagedata may be absent, and a null element is passed to the picture-properties
            // parser as it is.
            return new AnchoredPictureContent(vmlRelationshipId, vmlImage?.ContentType) { Image = vmlImage, Drawing = DrawingImagePropertiesParser.ParseVmlPicture(vmlShape, DrawingXml.FirstDescendant(vmlShape, "imagedata")) };
        }

        return VmlShapeStyleParser.ParseVmlShape(vmlShape, sourcePath, diagnostics);
    }

    private static AnchoredGroupContent BuildGroupContent(
        DocumentFormat.OpenXml.OpenXmlElement group,
        double width,
        double height,
        string sourcePath,
        List<Diagnostic> diagnostics,
        AnchoredObjectParser.StoryParser parseStory,
        AnchoredObjectParser.ImageResolver resolveImage)
    {
        // AbsoluteLengthToPoints rejects unit-less numbers. A nested group styled "width:1000" in
        // its parent's coordinate units therefore uses the frame width it was given instead.
        IReadOnlyDictionary<string, string> style = VmlCss.ParseStyle(DrawingXml.Attr(group, "style"));
        double viewWidth = VmlCss.AbsoluteLengthToPoints(style.GetValueOrDefault("width")) ?? width;
        double viewHeight = VmlCss.AbsoluteLengthToPoints(style.GetValueOrDefault("height")) ?? height;
        VmlGroupGeometry.VmlCoordinateMap coords = VmlGroupGeometry.VmlGroupMap(group, viewWidth, viewHeight);
        List<GroupChild> children = [];
        // Only elements accepted by IsVmlGroupChild are considered, and a child whose frame cannot
        // be mapped is skipped silently. Nested groups recurse through BuildContent with their
        // mapped frame as the extent.
        foreach (DocumentFormat.OpenXml.OpenXmlElement childElement in group.ChildElements.Where(VmlGroupGeometry.IsVmlGroupChild))
        {
            if (VmlGroupGeometry.VmlChildFrame(childElement, coords) is not { } frame)
            {
                continue;
            }

            AnchoredObjectContent content = BuildContent(childElement, frame.Width, frame.Height, sourcePath, diagnostics, parseStory, resolveImage);
            children.Add(new GroupChild(content, frame));
        }
        // An empty group is still returned; BuildContent sees zero children and tries the other
        // content kinds.
        if (children.Count == 0)
        {
            diagnostics.Add(new Diagnostic("floating-group-unsupported", DiagnosticSeverity.Info,
                "A VML group carried no renderable child shapes; the older whole-frame fallback was used when possible.", sourcePath));
        }
        // The group's CSS rotation and flips become the group transform.
        return new AnchoredGroupContent
        {
            Children = children,
            Transform = VmlShapeStyleParser.ParseVmlTransform(style),
        };
    }

    // Finds the first VML shape element below the given element by its local name.
    private static DocumentFormat.OpenXml.OpenXmlElement? VmlShape(DocumentFormat.OpenXml.OpenXmlElement pict)
        => pict.Descendants().FirstOrDefault(static e => e.LocalName is
            "shape" or "curve" or "group" or "image" or "rect" or "oval" or "line"
                or "roundrect" or "polyline" or "arc");
}
