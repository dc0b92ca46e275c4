/*
 * Turns a w:drawing element into layout models: inline shapes and groups, inline text boxes, or a
 * fully described floating anchor. Each entry point takes the first non-MiscNode child of
 * a:graphicData as the payload and checks wp:extent; a line or straight connector may have one
 * zero dimension. It then hands the payload to the shape, text-box, group or image parsers,
 * passing on the caller's story parser, image resolver and theme. ParseDrawing builds its
 * AnchoredObject in stages with `with` expressions: size and position first, then distances and
 * flags, then wrap. Dropped or unsupported input is reported through the shared diagnostics list
 * rather than by throwing.
 */
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;
using Lornetec.Docx.Layout.Units;

namespace Lornetec.Docx.Layout.Drawing;

/// <summary>
/// Floating and inline drawing parsing: the full
/// <c>w:drawing/wp:anchor</c> floating-object slice (positioning, extents,
/// distances, effectExtent, behind-text/overlap/layout-in-cell/relativeHeight
/// flags, relative sizing and the adjust-text flag) and the slim inline
/// shape/text-box subset. Wrap family parsing is in
/// <see cref="DrawingMlPositionParser"/>.
/// </summary>
internal static class DrawingMlAnchorParser
{
    /// <summary>
    /// Returns null for anything that is not an inline shape or group: no wp:inline, an empty
    /// graphicData, a picture, or a wsp holding txbxContent, which ParseInlineDrawingTextBox
    /// handles.
    /// </summary>
    public static InlineShapeModel? ParseInlineDrawingShape(
        OpenXmlElement drawing,
        string sourcePath,
        List<Diagnostic> diagnostics,
        AnchoredObjectParser.StoryParser parseStory,
        AnchoredObjectParser.ImageResolver resolveImage,
        ThemeColors theme)
    {
        var inline = DrawingXml.DirectChild(drawing, "inline");
        if (inline is null)
        {
            return null;
        }

        // Graphic payload arms: the first non-MiscNode child of
        // a:graphicData. pic is not an inline shape; wsp/wgp and the native
        // DrawingML wrappers sp/grpSp use the shared shape/group composition.
        var payload = DrawingXml.FirstDescendant(inline, "graphicData")
            ?.ChildElements.FirstOrDefault(c => c is not OpenXmlMiscNode);
        // A wsp with a text body is refused here, but a native sp with txbxContent still passes,
        // so it is parsed as a plain shape.
        if (payload is null
            || payload.LocalName == "pic"
            || (payload.LocalName == "wsp"
                && DrawingXml.FirstDescendant(payload, "txbxContent") is not null))
        {
            return null;
        }

        var extent = DrawingXml.DirectChild(inline, "extent");
        var cx = DrawingXml.AttrLong(extent, "cx");
        var cy = DrawingXml.AttrLong(extent, "cy");
        // Example: a straight connector with cx=914400 and cy=0 passes, while a rectangle with the
        // same extent fails. Either way the drop is recorded as a warning.
        if (!HasPositiveExtent(cx, cy, IsZeroExtentConnector(payload)))
        {
            diagnostics.Add(new Diagnostic(
                "inline-shape-no-extent",
                DiagnosticSeverity.Warning,
                "An inline DrawingML shape/group has no positive wp:extent; it was dropped.",
                sourcePath));
            return null;
        }

        // The `!` on cx and cy is sound for groups: a group payload is never a connector, so the
        // extent check has already required both values to be present and positive.
        AnchoredObjectContent? content = payload.LocalName switch
        {
            "wsp" or "sp" => DrawingMlShapeContentParser.ParseDrawingShape(payload, sourcePath, diagnostics, theme),
            "wgp" or "grpSp" => DrawingMlGroupParser.ParseDrawingGroup(
                payload, cx!.Value, cy!.Value, sourcePath, diagnostics, parseStory, resolveImage, theme),
            _ => null,
        };

        // A null from the shape or group parser drops the drawing without another diagnostic,
        // since those parsers receive the diagnostics list themselves.
        return content is null
            ? null
            : new InlineShapeModel(content, DrawingXml.EmuToPt(cx), DrawingXml.EmuToPt(cy)) { SourcePath = sourcePath };
    }

    /// <summary>
    /// Accepts only a wsp or sp payload that has a txbxContent descendant; other inline drawings
    /// return null so that the shape path can try them.
    /// </summary>
    public static InlineTextBoxModel? ParseInlineDrawingTextBox(
        OpenXmlElement drawing,
        string sourcePath,
        List<Diagnostic> diagnostics,
        AnchoredObjectParser.StoryParser parseStory,
        ThemeColors theme)
    {
        var inline = DrawingXml.DirectChild(drawing, "inline");
        if (inline is null)
        {
            return null;
        }

        var payload = DrawingXml.FirstDescendant(inline, "graphicData")
            ?.ChildElements.FirstOrDefault(c => c is not OpenXmlMiscNode);
        if (payload?.LocalName is not ("wsp" or "sp"))
        {
            return null;
        }

        var content = DrawingXml.FirstDescendant(payload, "txbxContent");
        if (content is null)
        {
            return null;
        }

        var extent = DrawingXml.DirectChild(inline, "extent");
        var width = DrawingXml.EmuToPt(DrawingXml.AttrLong(extent, "cx"));
        var height = DrawingXml.EmuToPt(DrawingXml.AttrLong(extent, "cy"));
        // The check is done after conversion to points and, unlike the shape path, has no
        // connector exception, so both dimensions must be positive.
        if (width <= 0 || height <= 0)
        {
            diagnostics.Add(new Diagnostic(
                "inline-textbox-no-extent",
                DiagnosticSeverity.Warning,
                "An inline DrawingML text box has no positive wp:extent; it was dropped.",
                sourcePath));
            return null;
        }

        // The text-box story is parsed through the caller's callback, with "/txbxContent" added to
        // the source path so that diagnostics from inner blocks point inside the box.
        var blocks = parseStory(content, sourcePath + "/txbxContent");
        var inner = DrawingMlShapeContentParser.ParseDrawingTextBox(payload, blocks, sourcePath, diagnostics, theme);
        // AutoFitHeight comes from a:spAutoFit on the shape and lets layout grow the box beyond
        // its declared height.
        return new InlineTextBoxModel(inner, width, height)
        {
            SourcePath = sourcePath,
            AutoFitHeight = HasShapeAutoFit(payload),
        };
    }

    /// <summary>
    /// Handles only wp:anchor. An inline-only drawing gets an Info diagnostic and null, and a
    /// drawing with neither child returns null silently.
    /// </summary>
    public static FloatingAnchor? ParseDrawing(
        OpenXmlElement drawing,
        string sourcePath,
        List<Diagnostic> diagnostics,
        AnchoredObjectParser.StoryParser parseStory,
        AnchoredObjectParser.ImageResolver resolveImage,
        ThemeColors theme)
    {
        var anchor = DrawingXml.DirectChild(drawing, "anchor");
        if (anchor is null)
        {
            if (DrawingXml.DirectChild(drawing, "inline") is not null)
            {
                diagnostics.Add(new Diagnostic(
                    "floating-inline-unsupported",
                    DiagnosticSeverity.Info,
                    "An inline w:drawing is not laid out yet (payload rendering belongs to " +
                    "spec/features/drawing-content.md); it was dropped.",
                    sourcePath));
            }

            return null;
        }

        var extent = DrawingXml.DirectChild(anchor, "extent");
        var cx = DrawingXml.AttrLong(extent, "cx");
        var cy = DrawingXml.AttrLong(extent, "cy");
        var payload = DrawingXml.FirstDescendant(anchor, "graphicData")
            ?.ChildElements.FirstOrDefault(c => c is not OpenXmlMiscNode);
        // Uses the same extent rule as the inline shape path, so a floating line with one zero
        // dimension is kept.
        if (!HasPositiveExtent(cx, cy, IsZeroExtentConnector(payload)))
        {
            diagnostics.Add(new Diagnostic(
                "floating-object-no-extent",
                DiagnosticSeverity.Warning,
                "A floating w:drawing has no positive wp:extent; it was dropped.",
                sourcePath));
            return null;
        }

        // ParsePayload finds the payload again from the anchor itself. The extents go in as raw
        // EMUs, and a missing value becomes 0 (only possible for a connector).
        var (content, autoFit) = ParsePayload(
            anchor, cx.GetValueOrDefault(), cy.GetValueOrDefault(), sourcePath, diagnostics, parseStory, resolveImage, theme);

        // If positionH or positionV is missing or unresolved, the FloatingAnchorPosition defaults
        // are used.
        var drawing2 = new AnchoredObject(content, DrawingXml.EmuToPt(cx), DrawingXml.EmuToPt(cy))
        {
            Horizontal = DrawingMlPositionParser.ResolvePosition(anchor, "positionH", true)
                ?? FloatingAnchorPosition.DefaultHorizontal,
            Vertical = DrawingMlPositionParser.ResolvePosition(anchor, "positionV", false)
                ?? FloatingAnchorPosition.DefaultVertical,
        };

        var distT = DrawingDistance(anchor, "distT");
        var distB = DrawingDistance(anchor, "distB");
        var simplePos = DrawingXml.DirectChild(anchor, "simplePos");
        // Attribute defaults when absent: behindDoc false, allowOverlap true, layoutInCell true,
        // simplePos false. The simplePos child coordinates are stored even when the flag is false.
        drawing2 = drawing2 with
        {
            Distances = new FloatingDistances(DrawingDistance(anchor, "distL"), distT, DrawingDistance(anchor, "distR"), distB),
            EffectExtent = DrawingMlPositionParser.ParseEffectExtent(DrawingXml.DirectChild(anchor, "effectExtent")),
            BehindDoc = DrawingXml.AttrBool(anchor, "behindDoc") ?? false,
            AllowOverlap = DrawingXml.AttrBool(anchor, "allowOverlap") ?? true,
            LayoutInCell = DrawingXml.AttrBool(anchor, "layoutInCell") ?? true,
            SimplePosition = DrawingXml.AttrBool(anchor, "simplePos") ?? false,
            SimpleXPoints = DrawingXml.EmuToPt(DrawingXml.AttrLong(simplePos, "x")),
            SimpleYPoints = DrawingXml.EmuToPt(DrawingXml.AttrLong(simplePos, "y")),
            RelativeHeight = (uint)Math.Max(0L, DrawingXml.AttrLong(anchor, "relativeHeight") ?? 0L),
            RelativeSize = DrawingMlPositionParser.ParseRelativeSize(anchor),
            AutoFitHeight = autoFit,
            SourcePath = sourcePath,
        };

        // Wrap mode, side and polygon come from one call and are applied last, on top of the
        // already populated record.
        var (wrap, wrapSide, wrapPolygon) = DrawingMlPositionParser.ParseWrap(anchor);
        drawing2 = drawing2 with
        {
            Wrap = wrap,
            WrapSide = wrapSide,
            WrapPolygon = wrapPolygon,
        };

        // SourcePath is set on both the wrapper and the inner object, so either can be traced back
        // to its source.
        return new FloatingAnchor(drawing2) { SourcePath = sourcePath };
    }

    /// <summary>distT/distL/distR/distB: missing → 0, negatives clamped.</summary>
    private static double DrawingDistance(OpenXmlElement anchor, string name) =>
        DrawingXml.AttrLong(anchor, name) is { } emus
            ? UnitConversions.EmusToPoints(Math.Max(0, (int)emus))
            : 0;

    /// <summary>
    /// Builds the floating payload content: pictures, shapes/text boxes,
    /// groups, or a placeholder frame for anything else. The flag tells
    /// whether a shape asks for its height to fit its text.
    /// </summary>
    private static (AnchoredObjectContent Content, bool AutoFit) ParsePayload(
        OpenXmlElement anchor,
        long cx,
        long cy,
        string sourcePath,
        List<Diagnostic> diagnostics,
        AnchoredObjectParser.StoryParser parseStory,
        AnchoredObjectParser.ImageResolver resolveImage,
        ThemeColors theme)
    {
        var graphicData = DrawingXml.FirstDescendant(anchor, "graphicData");
        var payload = GraphicPayload(anchor);
        // AutoFit is computed before the switch. HasShapeAutoFit only accepts wsp/sp, so pictures,
        // groups and placeholders always report false.
        var autoFit = HasShapeAutoFit(payload);

        switch (payload?.LocalName)
        {
            case "pic":
            {
                // The picture keeps its embed id and the content type even when the resolver finds
                // no image. In that case Image is null and ContentType is null.
                var embed = DrawingMlShapeContentParser.BlipEmbed(payload!);
                var image = resolveImage(embed, sourcePath);
                var picture = new AnchoredPictureContent(embed, image?.ContentType)
                {
                    Image = image,
                    Drawing = DrawingImagePropertiesParser.ParseDrawingMl(payload!),
                };
                return (picture, autoFit);
            }

            case "wsp":
            case "sp":
            {
                // Native sp takes the same path as wsp, but an Info diagnostic records that it
                // did.
                if (payload!.LocalName == "sp")
                {
                    diagnostics.Add(new Diagnostic(
                        "floating-native-sp",
                        DiagnosticSeverity.Info,
                        "A native floating DrawingML 'sp' payload was rendered through the shared shape/text-box arm (RR-070).",
                        sourcePath));
                }

                // The text box is chosen whenever any txbxContent descendant exists; otherwise the
                // payload becomes a plain shape.
                var textBox = DrawingXml.FirstDescendant(payload, "txbxContent");
                if (textBox is not null)
                {
                    var blocks = parseStory(textBox, sourcePath + "/txbxContent");
                    return (DrawingMlShapeContentParser.ParseDrawingTextBox(payload, blocks, sourcePath, diagnostics, theme), autoFit);
                }

                return (DrawingMlShapeContentParser.ParseDrawingShape(payload, sourcePath, diagnostics, theme), autoFit);
            }

            case "wgp":
            case "grpSp":
                // Groups receive the anchor's raw EMU extents and the callbacks, so nested
                // pictures and text boxes are resolved the same way as top-level ones.
                return (DrawingMlGroupParser.ParseDrawingGroup(
                    payload!, cx, cy, sourcePath, diagnostics, parseStory, resolveImage, theme), autoFit);

            default:
            {
                // The graphicData uri is included only in the diagnostic text and becomes an empty
                // string when there is no graphicData.
                var uri = graphicData is not null ? DrawingXml.Attr(graphicData, "uri") : "";
                diagnostics.Add(new Diagnostic(
                    "floating-content-unsupported",
                    DiagnosticSeverity.Info,
                    $"Floating drawing payload '{payload?.LocalName ?? "none"}' (graphicData uri '{uri}') is not rendered; a placeholder frame is used.",
                    sourcePath));
                // The placeholder is labelled with the payload's local name, or "empty" when
                // graphicData had no element child, so layout still reserves the anchor's frame.
                return (new AnchoredPlaceholderContent(payload?.LocalName ?? "empty"), autoFit);
            }
        }
    }

    /// <summary>The first non-MiscNode child of the element's a:graphicData.</summary>
    private static OpenXmlElement? GraphicPayload(OpenXmlElement element) =>
        DrawingXml.FirstDescendant(element, "graphicData")
            ?.ChildElements.FirstOrDefault(c => c is not OpenXmlMiscNode);

    /// <summary>A line or straight connector shape, which may have one zero dimension.</summary>
    private static bool IsZeroExtentConnector(OpenXmlElement? payload) =>
        payload?.LocalName is "wsp" or "sp"
        && DrawingXml.FirstDescendant(payload!, "prstGeom") is { } geometry
        && DrawingXml.Attr(geometry, "prst") is "line" or "straightConnector1";

    /// <summary>Both dimensions positive, or one of them for a connector.</summary>
    private static bool HasPositiveExtent(long? cx, long? cy, bool isConnector) =>
        (cx > 0 && cy > 0) || (isConnector && (cx > 0 || cy > 0));

    /// <summary>A shape payload carrying a:spAutoFit.</summary>
    private static bool HasShapeAutoFit(OpenXmlElement? payload) =>
        payload?.LocalName is "wsp" or "sp"
        && DrawingXml.FirstDescendant(payload!, "spAutoFit") is not null;
}
