/*
 * Turns legacy VML pictures, embedded objects and horizontal-rule shapes from Word content into
 * layout models. Inline pictures and objects follow the same path. The code chooses a v:shape and
 * its v:imagedata, and drops absolutely positioned shapes. It then resolves a display size in
 * points from the shape's CSS style, loads the image through ImageLoader by relationship id, and
 * wraps it in an ImageRunModel tagged as VML. Unitless style lengths are read as group child
 * coordinates and scaled through the nearest ancestor group's own size. Problems are appended to
 * the caller's diagnostics list instead of being thrown.
 */
using System.Globalization;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;
using Lornetec.Docx.Layout.Units;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Vml;

namespace Lornetec.Docx.Layout.Drawing;

internal static class VmlPictureParser
{
    /// <summary>
    /// Uses the sized imagedata candidate with the largest area. If no candidate has a size, it
    /// falls back to the picture's first shape so that the floating check and the no-size warning
    /// still apply.
    /// </summary>
    public static ImageRunModel? ParseInlinePicture(
        DocumentFormat.OpenXml.Wordprocessing.Picture picture,
        OpenXmlPart storyPart,
        string sourcePath,
        List<Diagnostic> diagnostics)
    {
        var (imageData, shape, _) = Best(picture);
        shape ??= picture.Descendants<Shape>().FirstOrDefault();

        // An absolutely positioned shape returns null here with no diagnostic, so this parser
        // never yields a floating picture.
        if (Floats(shape?.Style?.Value))
        {
            return null;
        }

        if (shape is null || !TryShapeDisplaySize(shape, out double widthPt, out double heightPt))
        {
            diagnostics.Add(new Diagnostic(
                "vml-picture-no-size",
                DiagnosticSeverity.Warning,
                "VML picture has no display size; omitted.",
                sourcePath));
            return null;
        }

        // The r:id attribute is tried first and o:relid second. Loading failures are reported by
        // ImageLoader itself, so a null image just returns null here.
        string? relId = imageData?.RelationshipId?.Value ?? imageData?.RelId?.Value;
        var image = ImageLoader.LoadImage(
            relId, storyPart, sourcePath, diagnostics,
            ImageLoader.ImageAnchoring.Inline, ImageLoader.ImageFallback.Dropped);
        if (image is null)
        {
            return null;
        }

        return new ImageRunModel(
                image,
                widthPt,
                heightPt,
                DrawingImagePropertiesParser.ParseVmlPicture(shape, imageData))
            { SourcePath = sourcePath, Vocabulary = DrawingVocabulary.Vml };
    }

    /// <summary>
    /// The comparison is strict, so on equal areas the earlier candidate in document order wins,
    /// and unsized shapes never win. For example, a 100x50pt shape (area 5000) loses to a 72x72pt
    /// shape (area 5184). With no sized candidate, the result has null image data, a null shape and
    /// area 0.
    /// </summary>
    private static VmlImageCandidate Best(OpenXmlElement picture)
    {
        var best = new VmlImageCandidate(null, null, 0d);
        foreach (var imageData in picture.Descendants<ImageData>())
        {
            var shape = imageData.Ancestors<Shape>().FirstOrDefault();
            if (shape is not null && TryShapeDisplaySize(shape, out double widthPt, out double heightPt))
            {
                double area = widthPt * heightPt;
                if (area > best.AreaPoints)
                {
                    best = new VmlImageCandidate(imageData, shape, area);
                }
            }
        }

        return best;
    }

    public static HorizontalRuleModel? TryParseHorizontalRule(
        OpenXmlElement pict,
        string sourcePath,
        List<Diagnostic> diagnostics)
    {
        // Takes the first rect, roundrect or shape in document order whose hr attribute is true.
        // Other VML shapes marked as rules are ignored.
        var ruleShape = pict.Descendants()
            .FirstOrDefault(a => a.LocalName is "rect" or "roundrect" or "shape"
                && DrawingXml.AttrBool(a, "hr") == true);
        if (ruleShape is null)
        {
            return null;
        }

        // The thickness comes from the CSS height in the style. A missing, unparsable, zero or
        // negative height falls back to 1.5pt.
        double thickness = VmlCss.AbsoluteLengthToPoints(
            VmlCss.ParseStyle(DrawingXml.Attr(ruleShape, "style")).GetValueOrDefault("height")) is { } h && h > 0d ? h : 1.5d;
        var width = HrWidth(ruleShape);
        string colour = ShapeStyleBuilder.NormalizeColor(DrawingXml.Attr(ruleShape, "fillcolor")) ?? "808080";
        // A missing hralign value, or any value other than center or right, gives left alignment.
        var alignment = DrawingXml.Attr(ruleShape, "hralign") switch
        {
            "center" => HorizontalRuleAlignment.Center,
            "right" => HorizontalRuleAlignment.Right,
            _ => HorizontalRuleAlignment.Left,
        };

        // The rule is still returned when hrstd is absent or false. The info diagnostic only
        // records that the rule was drawn as a flat bar.
        if (DrawingXml.AttrBool(ruleShape, "hrstd") != true)
        {
            diagnostics.Add(new Diagnostic(
                "vml-hr-3d-approximated",
                DiagnosticSeverity.Info,
                "A 3D/engraved VML horizontal rule (o:hrstd absent) was approximated as a flat filled bar.",
                sourcePath));
        }

        return new HorizontalRuleModel(width, thickness, colour, alignment);
    }

    /// <summary>
    /// hrpct is in tenths of a percent, so 500 becomes Percent(0.5). A value that is zero, 1000 or
    /// more, or unparsable gives the full width.
    /// </summary>
    private static HorizontalRuleWidth HrWidth(OpenXmlElement ruleShape)
    {
        if (DrawingXml.Attr(ruleShape, "hrpct") is { } pct
            && double.TryParse(pct, NumberStyles.Float, CultureInfo.InvariantCulture, out double tenths)
            && tenths > 0d && tenths < 1000d)
        {
            return HorizontalRuleWidth.Percent(tenths / 1000d);
        }

        return HorizontalRuleWidth.Full;
    }

    /// <summary>
    /// Reads only the style of the first VML shape-like descendant. Later shapes in the object do
    /// not affect the result.
    /// </summary>
    public static bool IsFloatingObject(OpenXmlElement embeddedObject)
    {
        var shape = embeddedObject.Descendants().FirstOrDefault(DrawingXml.IsVmlShapeLike);
        return Floats(DrawingXml.Attr(shape, "style"));
    }

    public static ImageRunModel? ParseInlineObject(
        OpenXmlElement embeddedObject,
        OpenXmlPart storyPart,
        string sourcePath,
        List<Diagnostic> diagnostics)
    {
        var imageData = embeddedObject.Descendants<ImageData>().FirstOrDefault();
        if (imageData is null)
        {
            diagnostics.Add(new Diagnostic(
                "object-no-static-presentation",
                DiagnosticSeverity.Info,
                "A w:object has no VML v:imagedata static presentation to render (only the OLE binary); nothing was placed.",
                sourcePath));
            return null;
        }

        // Prefers the shape that encloses the imagedata. Otherwise it uses the object's first
        // shape, which may be unrelated to the image.
        var shape = imageData.Ancestors<Shape>().FirstOrDefault()
            ?? embeddedObject.Descendants<Shape>().FirstOrDefault();
        if (Floats(shape?.Style?.Value))
        {
            return null;
        }

        // The shape's CSS size is tried first. The object's original twip size is used only when
        // the shape gives no positive width and height.
        double widthPt = 0, heightPt = 0;
        bool sized = shape is not null && TryShapeDisplaySize(shape, out widthPt, out heightPt);
        if (!sized)
        {
            sized = TryOriginalDxaSize(embeddedObject, out widthPt, out heightPt);
        }

        if (!sized)
        {
            diagnostics.Add(new Diagnostic(
                "vml-object-no-size",
                DiagnosticSeverity.Warning,
                "A w:object VML presentation has no resolvable size (no shape width/height and no w:dxaOrig/w:dyaOrig); it was omitted.",
                sourcePath));
            return null;
        }

        string? relId = imageData.RelationshipId?.Value ?? imageData.RelId?.Value;
        var image = ImageLoader.LoadImage(
            relId, storyPart, sourcePath, diagnostics,
            ImageLoader.ImageAnchoring.Inline, ImageLoader.ImageFallback.Dropped);
        if (image is null)
        {
            return null;
        }

        return new ImageRunModel(
                image,
                widthPt,
                heightPt,
                DrawingImagePropertiesParser.ParseVmlPicture(shape, imageData))
            { SourcePath = sourcePath, Vocabulary = DrawingVocabulary.Vml };
    }

    /// <summary>
    /// Both dimensions must convert to positive points. A single missing or zero attribute makes
    /// the whole fallback fail.
    /// </summary>
    private static bool TryOriginalDxaSize(OpenXmlElement embeddedObject, out double widthPt, out double heightPt)
    {
        widthPt = DxaAttribute(embeddedObject, "dxaOrig");
        heightPt = DxaAttribute(embeddedObject, "dyaOrig");
        return widthPt > 0 && heightPt > 0;
    }

    /// <summary>
    /// Matches attributes by local name alone, in any namespace. The first match that converts to a
    /// positive value wins, and non-positive or unparsable values are skipped, so 0 means "not
    /// found".
    /// </summary>
    private static double DxaAttribute(OpenXmlElement element, string localName)
    {
        foreach (var attr in element.GetAttributes())
        {
            if (string.Equals(attr.LocalName, localName, StringComparison.Ordinal)
                && OoxmlMeasure.SignedTwipsOrUniversalToPoints(attr.Value) is { } pt
                && pt > 0)
            {
                return pt;
            }
        }

        return 0d;
    }

    private static bool Floats(string? style) => VmlCss.IsAbsolutePosition(style);

    /// <summary>
    /// Width and height are parsed independently, and a failed one stays 0. The method succeeds
    /// only when both are positive.
    /// </summary>
    private static bool TryShapeDisplaySize(OpenXmlElement shape, out double widthPt, out double heightPt)
    {
        widthPt = 0;
        heightPt = 0;
        var style = VmlCss.ParseStyle(DrawingXml.Attr(shape, "style"));
        if (style.TryGetValue("width", out string? widthText) && TryCssLengthPt(widthText, shape, horizontal: true, out double shapeWidthPt))
        {
            widthPt = shapeWidthPt;
        }

        if (style.TryGetValue("height", out string? heightText) && TryCssLengthPt(heightText, shape, horizontal: false, out double shapeHeightPt))
        {
            heightPt = shapeHeightPt;
        }

        return widthPt > 0 && heightPt > 0;
    }

    private static bool TryCssLengthPt(string cssLength, OpenXmlElement shape, bool horizontal, out double points)
    {
        points = 0;
        string text = cssLength.Trim();
        if (text.Length == 0)
        {
            return false;
        }

        var (number, unit) = VmlCss.SplitNumberUnit(text);
        if (number is not { } value)
        {
            return false;
        }

        // A bare number is in the coordinate space of an enclosing group. For example, width:2000
        // inside a group whose ScaleX is 0.05 gives 100pt. With no usable group, the number is
        // taken as points unchanged.
        if (unit.Length == 0)
        {
            points = TryGroupChildCoordinatePerPointScale(shape, horizontal, out double scale)
                ? value * scale
                : value;
        }
        else
        {
            // With a unit, the whole trimmed text is converted again by LengthToPoints rather than
            // by combining the already split number and unit.
            if (VmlCss.LengthToPoints(text) is { } p) points = p;
            else {
                return false;
            }
        }

        return points > 0;
    }

    /// <summary>
    /// Walks up the parent chain to the nearest v:group. That group's own size goes back through
    /// TryShapeDisplaySize, so unitless group sizes are resolved through outer groups in turn.
    /// Fails if any group lacks a positive size or the mapped scale is not positive.
    /// </summary>
    private static bool TryGroupChildCoordinatePerPointScale(OpenXmlElement shape, bool horizontal, out double scale)
    {
        scale = 0;
        OpenXmlElement? group = shape.Parent;
        while (group is not null && group.LocalName != "group")
        {
            group = group.Parent;
        }

        if (group is null || !TryShapeDisplaySize(group, out double groupWidthPt, out double groupHeightPt))
        {
            return false;
        }

        VmlGroupGeometry.VmlCoordinateMap map = VmlGroupGeometry.VmlGroupMap(group, groupWidthPt, groupHeightPt);
        scale = horizontal ? map.ScaleX : map.ScaleY;
        return scale > 0;
    }

    /// <summary>
    /// Holds the image data, its enclosing shape and the area in square points that Best compares.
    /// </summary>
    private readonly record struct VmlImageCandidate(ImageData? ImageData, Shape? Shape, double AreaPoints);
}
