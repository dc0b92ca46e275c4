using System.Collections.Frozen;
using System.Globalization;
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Drawing;

/// <summary>
/// Turns legacy VML shape elements into the same geometry, fill, outline and transform model that
/// DrawingML shapes use.
/// </summary>
internal static class VmlShapeStyleParser
{
    /// <summary>
    /// Diagnostics are optional here, so a caller that passes none gets the shape without any
    /// report of an unimplemented preset.
    /// </summary>
    public static AnchoredShapeContent ParseVmlShape(OpenXmlElement shape, string sourcePath = "", List<Diagnostic>? diagnostics = null)
    {
        var style = ParseVmlShapeStyle(shape);
        if (diagnostics is not null) ShapeStyleBuilder.ReportUnimplementedPreset(style.Geometry, sourcePath, diagnostics);
        return new(style.Geometry?.PresetName, ShapeStyleBuilder.SolidFillHex(style.Fill), style.Outline?.ColorHex) { Geometry = style.Geometry, Fill = style.Fill, Outline = style.Outline, Transform = style.Transform };
    }

    public static ShapeStyleBuilder.ShapeStyle ParseVmlShapeStyle(OpenXmlElement shape)
    {
        var css = VmlCss.ParseStyle(DrawingXml.Attr(shape, "style"));
        return new(VmlGeometry(shape), VmlFill(shape), VmlOutline(shape), ParseVmlTransform(css), null);
    }

    private static ShapeGeometry VmlGeometry(OpenXmlElement a)
    {
        // An inline path takes precedence over a referenced shape type, and only v:shape elements
        // are checked for either one.
        if (a.LocalName == "shape" && VmlPathParser.ParseVmlPath(a) is { } custom) return ShapeGeometry.Custom(custom);
        if (a.LocalName == "shape" && VmlShapeType(a) is { } shapeType) return shapeType;
        var name = a.LocalName switch
        {
            // Rounded rectangles carry their corner radius in the `arcsize`
            // attribute (a percentage of the shorter side).  Normalise to the
            // preset's `adj` guide: arcsize 15% → `adj` 0.15.  A missing or
            // unusable arcsize falls back to the preset's own default corner.
            "roundrect" => "roundRect",
            "oval" => "ellipse",
            "line" or "polyline" => "line",
            "arc" or "curve" => "line", // open shapes: outline path is approximated as a line
            "rect" or "image" => "rect",
            _ => "rect",
        };
        var adj = new Dictionary<string, double>(StringComparer.Ordinal);
        // The arcsize is normalised only when it parses as a percentage, so an unusable value
        // leaves adj empty and the preset's own corner applies.
        if (a.LocalName == "roundrect" && VmlCss.Percent(DrawingXml.Attr(a, "arcsize")) is { } arcSize) adj["adj"] = arcSize;
        return ShapeGeometry.Preset(name, adj);
    }

    /// <summary>
    /// A <c>v:shape</c> with no inline path refers to a shape type by
    /// reference (<c>type="#_x0000_t202"</c>); the type's own definition
    /// names a preset (dml <c>ST_ShapeType</c> numbers, e.g. 3 =
    /// ellipse), else the number is read from the reference itself.
    /// </summary>
    private static ShapeGeometry? VmlShapeType(OpenXmlElement a)
    {
        var typeRef = DrawingXml.Attr(a, "type");
        // Only a fragment reference starting with '#' is resolved, and the rest of the string is
        // the shapetype id.
        if (string.IsNullOrEmpty(typeRef) || typeRef[0] != '#') return null;
        var id = typeRef[1..];
        var type = ResolveShapeType(a, id);
        var spt = ShapeTypePreset(id, type);
        // Types 2 and 176 become round rectangles whose corner comes from adj and coordsize, not
        // from the preset table.
        if (spt is 2 or 176)
            return ShapeGeometry.Preset("roundRect", new Dictionary<string, double>(StringComparer.Ordinal) { ["adj"] = RoundRectAdj(a, type) });
        return VmlShapeTypePresetNames.GetValueOrDefault(spt ?? -1) is { } name ? ShapeGeometry.Preset(name) : null;
    }

    /// <summary>
    /// The shape type a reference names.
    ///
    /// Within a <c>v:pict</c> the shapetype is a direct child of the
    /// shape's parent; from inside <c>mc:AlternateContent</c> the
    /// Choice's shape ascends to the <c>w:pict</c> (or <c>w:object</c>)
    /// that defines it.
    /// </summary>
    internal static OpenXmlElement? ResolveShapeType(OpenXmlElement shape, string id)
    {
        // The search goes up through the ancestors but stops after checking the enclosing pict or
        // object, so a shapetype elsewhere in the document is never matched.
        for (var p = shape.Parent; p is not null; p = p.Parent)
        {
            if (p.ChildElements.FirstOrDefault(e => e.LocalName == "shapetype" && string.Equals(DrawingXml.Attr(e, "id"), id, StringComparison.Ordinal)) is { } t) return t;
            if (p.LocalName is "pict" or "object") break;
        }
        return null;
    }

    private static int? ShapeTypePreset(string id, OpenXmlElement? shapeType)
    {
        // An explicit spt on the shapetype wins, and it is parsed as a float and truncated, so
        // "3.0" reads as 3.
        if (DrawingXml.Attr(shapeType, "spt") is { } spt && double.TryParse(spt, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var n))
            return (int)n;

        // Without spt, the digits after the last 't' in the id are used, so "_x0000_t202" gives
        // 202, while an id with no digits after that 't' gives null.
        var index = id.LastIndexOf('t');
        return index >= 0 && int.TryParse(id.AsSpan(index + 1), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var fromId)
            ? fromId
            : null;
    }

    /// <summary>
    /// A round rectangle's <c>adj</c> guide from the first <c>adj</c>
    /// value — on the shape, else inherited from its type — as a fraction
    /// of the coordinate width (<c>coordsize</c>, default 21600).  A
    /// missing value reads as 2700, i.e. the default 0.125; a non-positive
    /// width also yields 0.125.
    /// </summary>
    private static double RoundRectAdj(OpenXmlElement a, OpenXmlElement? shapeType)
    {
        var ad = DrawingXml.Attr(a, "adj") ?? DrawingXml.Attr(shapeType, "adj");
        // Only the first comma-separated adj value counts. Example: adj "3600" with coordsize
        // "21600,21600" gives 3600 / 21600 ≈ 0.167.
        double ad100 = VmlCss.Number(ad?.Split(',')[0]) ?? 2700;
        var size = VmlCoords.VmlPair(DrawingXml.Attr(a, "coordsize")) ?? VmlCoords.VmlPair(DrawingXml.Attr(shapeType, "coordsize"));
        var width = size?.Item1 ?? 21600;
        // The result is clamped to [0, 0.5], because a corner can be at most half the side.
        return width > 0 ? Math.Clamp(ad100 / width, 0, 0.5) : 0.125;
    }

    private static ShapeFill VmlFill(OpenXmlElement a)
    {
        // An explicit filled="f" on the shape, or on="f" on its v:fill child, removes the fill
        // even when a fillcolor is present.
        if (DrawingXml.AttrBool(a, "filled") == false) return ShapeFill.None;
        // Arcs and curves are open paths, so they never get a fill.
        if (a.LocalName is "arc" or "curve") return ShapeFill.None;
        var fill = DrawingXml.DirectChild(a, "fill");
        if (DrawingXml.AttrBool(fill, "on") == false) return ShapeFill.None;
        // The color on the v:fill child takes priority over the shape's fillcolor attribute.
        var color = ShapeStyleBuilder.NormalizeColor(DrawingXml.Attr(fill, "color")) ?? ShapeStyleBuilder.NormalizeColor(DrawingXml.Attr(a, "fillcolor"));
        // v:fill inherits its effective color (VML default white) when the
        // attribute is omitted.
        color ??= "FFFFFF";
        // Opacity defaults to fully opaque when it is missing or cannot be parsed.
        var opacity = VmlCss.Percent(DrawingXml.Attr(fill, "opacity")) ?? 1;
        return ShapeFill.Solid(color, opacity);
    }
    private static ShapeOutline? VmlOutline(OpenXmlElement a)
    {
        // stroked="f" on the shape or on="f" on v:stroke removes the outline completely, and the
        // method returns null rather than a zero-width stroke.
        if (DrawingXml.AttrBool(a, "stroked") == false) return null;
        var stroke = DrawingXml.DirectChild(a, "stroke");
        if (DrawingXml.AttrBool(stroke, "on") == false) return null;
        // Settings on the stroke child override the shape's attributes, and a weight that is
        // missing or cannot be parsed defaults to 0.75pt.
        var weight = VmlCss.LengthToPoints(DrawingXml.Attr(stroke, "weight") ?? DrawingXml.Attr(a, "strokeweight")) ?? 0.75;
        var color = ShapeStyleBuilder.NormalizeColor(DrawingXml.Attr(stroke, "color")) ?? ShapeStyleBuilder.NormalizeColor(DrawingXml.Attr(a, "strokecolor")) ?? "000000";
        return new ShapeOutline(color, weight, VmlCss.Percent(DrawingXml.Attr(stroke, "opacity")) ?? 1) { DashPattern = VmlDash(DrawingXml.Attr(stroke, "dashstyle")), HeadEnd = VmlArrow(DrawingXml.Attr(stroke, "startarrow")), TailEnd = VmlArrow(DrawingXml.Attr(stroke, "endarrow")) };
    }

    private static LineEndArrow VmlArrow(string? value) => value?.Trim().ToLowerInvariant() switch
    {
        "block" => LineEndArrow.Block,
        "classic" => LineEndArrow.Classic,
        "open" => LineEndArrow.Open,
        "oval" => LineEndArrow.Oval,
        "diamond" => LineEndArrow.Diamond,
        "stealth" => LineEndArrow.Stealth,
        _ => LineEndArrow.None,
    };

    private static IReadOnlyList<double>? VmlDash(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return null;
        if (ShapeStyleBuilder.TryPresetDash(value, out var named)) return named;
        // A custom dash is a whitespace-separated list of dash and gap lengths, so it needs an
        // even count of at least two, each greater than zero, or no dash is used.
        var tokens = value.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (tokens.Length < 2 || tokens.Length % 2 != 0) return null;
        var result = new double[tokens.Length];
        for (var i = 0; i < tokens.Length; i++)
        {
            if (!double.TryParse(tokens[i], NumberStyles.Float, CultureInfo.InvariantCulture, out var point) || point <= 0) return null;
            result[i] = point;
        }
        return result;
    }

    // No shapetype id maps here to `roundRect`: those shapes take the
    // adj-driven branch before this table is consulted, with their
    // corner size taken from adj rather than the preset default.
    private static readonly FrozenDictionary<int, string> VmlShapeTypePresetNames = new Dictionary<int, string>
    {
        [3] = "ellipse", [5] = "triangle", [6] = "rtTriangle", [13] = "rightArrow",
        [20] = "line", [32] = "straightConnector1", [34] = "bentConnector3",
        [55] = "chevron", [66] = "leftArrow", [67] = "downArrow", [68] = "upArrow",
        [85] = "leftBracket", [86] = "rightBracket", [87] = "leftBrace", [88] = "rightBrace",
    }.ToFrozenDictionary();

    public static ShapeTransform ParseVmlTransform(IReadOnlyDictionary<string, string> style)
    {
        var rotation = style.GetValueOrDefault("rotation");
        var flip = style.GetValueOrDefault("flip") ?? "";
        // Flip holds any combination of x and y, such as "x y", so each axis is tested on its own.
        return new(CssAngleDegrees(rotation), flip.Contains('x', StringComparison.OrdinalIgnoreCase), flip.Contains('y', StringComparison.OrdinalIgnoreCase));
    }

    private static double CssAngleDegrees(string? value)
    {
        if (string.IsNullOrWhiteSpace(value)) return 0;
        var text = value.Trim();
        // A value with an "fd" suffix is in 1/65536 of a degree. Example: "5898240fd" gives 90
        // degrees.
        if (text.EndsWith("fd", StringComparison.OrdinalIgnoreCase) && double.TryParse(text[..^2], NumberStyles.Float, CultureInfo.InvariantCulture, out var fd)) return fd / 65536.0;
        return VmlCss.Number(text) ?? 0;
    }
}
