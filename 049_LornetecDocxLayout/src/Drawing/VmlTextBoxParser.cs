/*
 * Builds a text-box anchored object from a VML shape and its txbxContent. The inner story is
 * handed to the caller's parseStory delegate under a source path ending in "/txbxContent".
 * Geometry, fill, outline and transform are reused from VmlShapeStyleParser. Text insets come from
 * the first textbox descendant's inset attribute or, failing that, from the mso-text-* style keys.
 * A non-horizontal layout-flow is recorded on the model and reported as a diagnostic.
 */
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;
using Lornetec.Docx.Layout.Parsing;

namespace Lornetec.Docx.Layout.Drawing;

internal static class VmlTextBoxParser
{
    public static AnchoredTextBoxContent ParseVmlTextBox(OpenXmlElement shape, OpenXmlElement txbxContent, string sourcePath, List<Diagnostic> diagnostics, AnchoredObjectParser.StoryParser parseStory)
    {
        var style = VmlCss.ParseStyle(DrawingXml.Attr(shape, "style"));
        var box = DrawingXml.FirstDescendant(shape, "textbox");
        // This runs before parseStory is invoked, so any text-direction diagnostic is added ahead
        // of those raised while parsing the story.
        var unsupported = BuildUnsupported(style, sourcePath, diagnostics);
        var shapeStyle = VmlShapeStyleParser.ParseVmlShapeStyle(shape);
        return new AnchoredTextBoxContent(parseStory(txbxContent, sourcePath + "/txbxContent"), VmlInset(box, style), ShapeStyleBuilder.SolidFillHex(shapeStyle.Fill), shapeStyle.Outline?.ColorHex) { Geometry = shapeStyle.Geometry, Fill = shapeStyle.Fill, Outline = shapeStyle.Outline, Transform = shapeStyle.Transform, UnsupportedFeatures = unsupported };
    }

    private static BoxInsets VmlInset(OpenXmlElement? textBox, IReadOnlyDictionary<string, string> a)
    {
        // VML insets are `"left,top,right,bottom"` in CSS units and may omit
        // trailing values — `inset="1mm,0.5mm"` sets left and top, while right
        // and bottom keep the default inset.
        static double? OptionalLength(string? c) => VmlCss.LengthToPoints(c);
        // The inset attribute takes precedence over the style keys only when it has one to four
        // parts and at least one is non-empty. Five parts, or ",,", fall through to the style
        // keys.
        if (DrawingXml.Attr(textBox, "inset")?.Split(',', StringSplitOptions.TrimEntries) is { Length: > 0 and <= 4 } parts
            && Array.Exists(parts, p => p.Length > 0))
        {
            var def = BoxInsets.Default;
            // Worked example: "1mm,,2mm" sets left and right, while top, which is empty, and
            // bottom, which is absent, keep the BoxInsets.Default values.
            double Part(int i, double dflt) => i < parts.Length ? OptionalLength(parts[i]) ?? dflt : dflt;
            return new(Part(0, def.Left), Part(1, def.Top), Part(2, def.Right), Part(3, def.Bottom));
        }

        // For each side the -alt key is preferred over the plain mso-text key.
        var l = VmlCss.LengthToPoints(a.GetValueOrDefault("mso-text-left-alt")) ?? VmlCss.LengthToPoints(a.GetValueOrDefault("mso-text-left"));
        var t = VmlCss.LengthToPoints(a.GetValueOrDefault("mso-text-top-alt")) ?? VmlCss.LengthToPoints(a.GetValueOrDefault("mso-text-top"));
        var r = VmlCss.LengthToPoints(a.GetValueOrDefault("mso-text-right-alt")) ?? VmlCss.LengthToPoints(a.GetValueOrDefault("mso-text-right"));
        var b = VmlCss.LengthToPoints(a.GetValueOrDefault("mso-text-bottom-alt")) ?? VmlCss.LengthToPoints(a.GetValueOrDefault("mso-text-bottom"));
        // Each missing side falls back to the default separately.
        return l is null && t is null && r is null && b is null ? BoxInsets.Default : new(l ?? BoxInsets.Default.Left, t ?? BoxInsets.Default.Top, r ?? BoxInsets.Default.Right, b ?? BoxInsets.Default.Bottom);
    }

    /// <summary>
    /// The style's <c>layout-flow</c> value.  Anything other than
    /// <c>horizontal</c> is reported as an unsupported text direction; the
    /// value goes on the model either way.
    /// </summary>
    private static TextBoxUnsupportedFeatures? BuildUnsupported(IReadOnlyDictionary<string, string> a, string sourcePath, List<Diagnostic> diagnostics)
    {
        // With no layout-flow key there is neither a feature record nor a diagnostic.
        if (a.GetValueOrDefault("layout-flow") is not { } flow) return null;
        if (!flow.Equals("horizontal", StringComparison.OrdinalIgnoreCase))
            DrawingXml.AddTextBoxUnsupported(diagnostics, sourcePath, "text direction", flow);
        return new TextBoxUnsupportedFeatures(null, flow);
    }
}
