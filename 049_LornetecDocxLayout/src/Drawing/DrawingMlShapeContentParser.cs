using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;

namespace Lornetec.Docx.Layout.Drawing;

/// <summary>
/// Parses a DrawingML <c>wps:wsp</c> element into its <c>AnchoredContent</c>.
/// </summary>
internal static class DrawingMlShapeContentParser
{
    /// <summary>
    /// Reads a <c>wps:wsp/wps:txbx/w:txbxContent</c> DrawingML text box from its already
    /// parsed inner flow blocks, its inset, vertical anchor, wrapping and shape style, with
    /// each text-box attribute that can't be honoured recorded as a <c>Diagnostic</c>
    /// (see <c>TextBoxUnsupportedFeatures</c>).
    /// </summary>
    internal static AnchoredTextBoxContent ParseDrawingTextBox(OpenXmlElement wordShape, IReadOnlyList<DocumentBlock> blocks,
        string sourcePath, List<Diagnostic> diagnostics, ThemeColors theme)
    {
        // bodyPr may be absent; every reader below accepts null and then applies its defaults.
        var bodyPr = DrawingXml.DirectChild(wordShape, "bodyPr");
        var shapeProperties = ShapeProperties(wordShape);

        // Diagnostics are recorded before style parsing, so text-box entries come ahead of any the
        // style parser adds to the same list.
        var unsupported = RecordDrawingTextBoxDiagnostics(
            bodyPr, DrawingXml.DirectChild(shapeProperties, "scene3d"), DrawingXml.FirstDescendant(wordShape, "linkedTxbx"),
            sourcePath, diagnostics);

        var style = DrawingMlShapeStyleParser.ParseDrawingShapeStyle(
            shapeProperties, ShapeStyleReference(wordShape), sourcePath, diagnostics, theme);
        // The solid fill and outline colour are passed separately from the full Fill and Outline
        // objects, so consumers needing only a flat colour do not interpret gradients.
        return new AnchoredTextBoxContent(
            blocks,
            ParseBodyInsets(bodyPr),
            ShapeStyleBuilder.SolidFillHex(style.Fill), style.Outline?.ColorHex)
        {
            StrokeInsetPoints = StrokeInsetPoints(shapeProperties),
            VerticalAnchor = ParseVerticalAnchor(DrawingXml.Attr(bodyPr, "anchor")),
            WrapText = !string.Equals(DrawingXml.Attr(bodyPr, "wrap"), "none", StringComparison.Ordinal),
            Geometry = style.Geometry,
            Fill = style.Fill,
            Outline = style.Outline,
            FontRefColor = ColorRgb.FromHex(style.FontColorHex),
            Transform = style.Transform,
            UnsupportedFeatures = unsupported,
        };
    }

    /// <summary>Parses a <c>wps:wsp</c> element (no <c>wps:txbx</c> text frame) — a fill/
    /// outline preset-geometry shape, routed to `AnchoredShapeContent`.</summary>
    internal static AnchoredShapeContent ParseDrawingShape(OpenXmlElement shape, string sourcePath, List<Diagnostic> diagnostics, ThemeColors theme)
    {
        var style = DrawingMlShapeStyleParser.ParseDrawingShapeStyle(
            ShapeProperties(shape), ShapeStyleReference(shape), sourcePath, diagnostics, theme);
        return new AnchoredShapeContent(
            style.Geometry?.PresetName,
            ShapeStyleBuilder.SolidFillHex(style.Fill),
            style.Outline?.ColorHex)
        {
            Geometry = style.Geometry,
            Fill = style.Fill,
            Outline = style.Outline,
            Transform = style.Transform,
        };
    }

    /// <summary>
    /// Values other than ctr and b, including unsupported anchors, lay out from the top;
    /// unsupported values are still recorded as diagnostics.
    /// </summary>
    private static TextBoxVerticalAnchor ParseVerticalAnchor(string? anchor) => anchor switch
    {
        "ctr" => TextBoxVerticalAnchor.Center,
        "b" => TextBoxVerticalAnchor.Bottom,
        _ => TextBoxVerticalAnchor.Top,
    };

    /// <summary>Half the outline width, so the perimeter frame's outer edge (not its centre
    /// line) lands on the shape's own edge — a DrawingML stroke is centred on the path.</summary>
    private static double StrokeInsetPoints(OpenXmlElement? shapeProperties)
    {
        var ln = DrawingXml.DirectChild(shapeProperties, "ln");
        var width = DrawingXml.AttrLong(ln, "w");
        // A missing, zero or negative outline width gives no stroke half-width.
        return width is > 0 ? DrawingXml.EmuToPt(width.Value) / 2 : 0;
    }

    /// <summary>
    /// Without bodyPr the default insets apply; with bodyPr, each missing side falls back to 91440
    /// EMU (7.2 pt) left and right and 45720 EMU (3.6 pt) top and bottom.
    /// </summary>
    private static BoxInsets ParseBodyInsets(OpenXmlElement? bodyPr)
        => bodyPr == null
            ? BoxInsets.Default
            : new BoxInsets(
                DrawingXml.EmuToPt(DrawingXml.AttrLong(bodyPr, "lIns") ?? 91440),
                DrawingXml.EmuToPt(DrawingXml.AttrLong(bodyPr, "tIns") ?? 45720),
                DrawingXml.EmuToPt(DrawingXml.AttrLong(bodyPr, "rIns") ?? 91440),
                DrawingXml.EmuToPt(DrawingXml.AttrLong(bodyPr, "bIns") ?? 45720));

    /// <summary>
    /// Records a <c>Diagnostic</c> for each <c>wps:bodyPr</c> (or <c>a:scene3d</c>, or
    /// <c>wps:linkedTxbx</c>) attribute/element this DrawingML text box can't honour: a
    /// 3-D camera tilt, a vertical anchor other than top/centre/bottom, a rotated/stacked
    /// text direction, a non-zero `rot`, or a linked text box id. Returns the raw values of
    /// the anchor, text direction, rotation and link attributes when any of them is present.
    /// </summary>
    private static TextBoxUnsupportedFeatures? RecordDrawingTextBoxDiagnostics(OpenXmlElement? bodyPr, OpenXmlElement? scene3d,
        OpenXmlElement? linkedTxbx, string sourcePath, List<Diagnostic> diagnostics)
    {
        var anchor = DrawingXml.Attr(bodyPr, "anchor");
        var vert = DrawingXml.Attr(bodyPr, "vert");
        var rot = DrawingXml.Attr(bodyPr, "rot");
        // A linked text box is identified by its id, or by its seq when no id is present.
        var linkedTxbxId = DrawingXml.Attr(linkedTxbx, "id") ?? DrawingXml.Attr(linkedTxbx, "seq");

        // Item2 of the camera classification flags a tilt; only then are the camera rotation
        // angles reported.
        if (DrawingMlShapeStyleParser.ClassifyCameraRoll(scene3d).Item2)
        {
            var camera = DrawingXml.DirectChild(DrawingXml.DirectChild(scene3d, "camera"), "rot");
            DrawingXml.AddTextBoxUnsupported(diagnostics, sourcePath, "3-D camera tilt",
                $"lat={DrawingXml.Attr(camera, "lat")} lon={DrawingXml.Attr(camera, "lon")} rev={DrawingXml.Attr(camera, "rev")}");
        }

        // The anchors handled natively produce no diagnostic but are still returned in the feature
        // record below.
        if (anchor is not null and not "t" and not "ctr" and not "b")
        {
            DrawingXml.AddTextBoxUnsupported(diagnostics, sourcePath, "vertical alignment", anchor);
        }

        if (vert is not null and not "horz")
        {
            DrawingXml.AddTextBoxUnsupported(diagnostics, sourcePath, "text direction", vert);
        }

        // The rotation is compared as text, so "0" is accepted but an equivalent such as "00" is
        // reported.
        if (rot is not null and not "0")
        {
            DrawingXml.AddTextBoxUnsupported(diagnostics, sourcePath, "rotation", rot);
        }

        if (linkedTxbxId is not null)
        {
            DrawingXml.AddTextBoxUnsupported(diagnostics, sourcePath, "linked text box", linkedTxbxId);
        }

        // Null only when none of the four attributes appears; a record is returned even if every
        // value present was supported.
        return anchor is null && vert is null && rot is null && linkedTxbxId is null
            ? null
            : new TextBoxUnsupportedFeatures(anchor, vert, rot, linkedTxbxId);
    }

    /// <summary>The `r:embed`/`r:link` relationship id of the first `a:blip` under a
    /// `pic:pic` element, or null when it has no `a:blip`.</summary>
    internal static string? BlipEmbed(OpenXmlElement pic)
    {
        var blip = DrawingXml.FirstDescendant(pic, "blip");
        // An embedded image id is preferred over a linked one when a blip carries both.
        return blip == null ? null : DrawingXml.Attr(blip, "embed") ?? DrawingXml.Attr(blip, "link");
    }

    internal static OpenXmlElement? ShapeProperties(OpenXmlElement shape) => DrawingXml.DirectChild(shape, "spPr");

    internal static OpenXmlElement? ShapeStyleReference(OpenXmlElement shape) => DrawingXml.DirectChild(shape, "style");
}
