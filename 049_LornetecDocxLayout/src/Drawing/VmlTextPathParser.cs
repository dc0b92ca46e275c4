using Lornetec.Docx.Layout.Model;
using DocumentFormat.OpenXml;

namespace Lornetec.Docx.Layout.Drawing;

/// <summary>
/// VML WordArt text-effect parser. A WordArt semantic is recognised from a
/// <c>v:textpath</c>, found either directly under the shape or under the
/// <c>v:shapetype</c> that the shape's <c>type</c> references. The text comes
/// from the textpath <c>string</c> attribute. Font-weight/style, family and size
/// are read from the textpath then the shapetype <c>style</c> (textpath values
/// win); the effect fill/outline/transform come from the shape via
/// <see cref="VmlShapeStyleParser"/>.
/// </summary>
internal static class VmlTextPathParser
{
    /// <summary>A <c>v:shape</c> carrying a WordArt <c>v:textpath</c> (its own
    /// or its referenced shapetype's, unless explicitly off), parsed to its
    /// text-effect content. null ⇒ no textpath, or the effect is switched
    /// off.</summary>
    public static AnchoredTextPathContent? TryParseVmlTextPath(OpenXmlElement shape)
    {
        // A textpath directly under the shape is looked up first; the shapetype's textpath is only
        // the fallback source for each attribute below.
        var textPath = DrawingXml.FirstDescendant(shape, "textpath");
        var typeTextPath = VmlTypeTextPath(shape);
        if (textPath == null && typeTextPath == null)
        {
            return null;
        }
        // The effect is suppressed only by an explicit "off" (textpath or its
        // referenced type) — absent on (textpath attribute or type child) ⇒ on.
        var on = DrawingXml.AttrBool(textPath, "on") ?? DrawingXml.AttrBool(typeTextPath, "on");
        // Only an explicit false suppresses the effect; a missing "on" on both elements leaves it
        // enabled.
        if (on == false)
        {
            return null;
        }

        // Falls back to an empty string rather than null, so a textpath with no string attribute
        // still yields an effect with no text.
        var text = DrawingXml.Attr(textPath, "string")
            ?? DrawingXml.Attr(typeTextPath, "string")
            ?? "";
        // Textpath style declarations override the shapetype's, so a font-size on the shape's own
        // textpath wins over the type's.
        var style = VmlCss.ParseStyleOver(DrawingXml.Attr(textPath, "style"), DrawingXml.Attr(typeTextPath, "style"));
        var (bold, italic) = FontWeightStyle(style);
        var styleFlip = DrawingXml.AttrBool(textPath, "fitshape")
            ?? DrawingXml.AttrBool(typeTextPath, "fitshape");
        // An absent fitshape on both elements defaults to true.
        var flip = styleFlip ?? true;
        // Fill, outline and transform are read from the shape itself, never from the referenced
        // shapetype.
        var effectStyle = VmlShapeStyleParser.ParseVmlShapeStyle(shape);
        return new AnchoredTextPathContent(
            text,
            TextEffectFontFamily(style),
            VmlCss.LengthToPoints(style.GetValueOrDefault("font-size")),
            bold,
            italic,
            flip,
            ShapeStyleBuilder.SolidFillHex(effectStyle.Fill),
            effectStyle.Outline?.ColorHex)
        {
            // The full fill and outline objects are kept alongside the solid hex and outline
            // colour passed to the constructor, which carry less.
            Fill = effectStyle.Fill,
            Outline = effectStyle.Outline,
            Transform = effectStyle.Transform,
        };
    }

    /// <summary>The <c>v:textpath</c> of the shapetype referenced by the
    /// shape's <c>type</c> (<c>#id</c>) — null when the type is absent,
    /// unresolved or has no textpath.</summary>
    private static OpenXmlElement? VmlTypeTextPath(OpenXmlElement shape)
    {
        // The type reference is a fragment like "#id"; the leading hash is stripped before
        // resolving.
        var id = DrawingXml.Attr(shape, "type")?.TrimStart('#');
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }
        var type = VmlShapeStyleParser.ResolveShapeType(shape, id);
        return type == null ? null : DrawingXml.FirstDescendant(type, "textpath");
    }

    /// <summary>The effect's font family: the FIRST <c>font-family</c>
    /// candidate, leading/trailing whitespace and enclosing quotes
    /// removed.</summary>
    private static string? TextEffectFontFamily(IReadOnlyDictionary<string, string> style)
    {
        if (!style.TryGetValue("font-family", out var raw) || string.IsNullOrWhiteSpace(raw))
        {
            return null;
        }

        // Only the first comma-separated candidate is used; for "'Arial Black', sans-serif" this
        // gives Arial Black.
        var first = raw.Split(',')[0].Trim().Trim('"', '\'').Trim();
        // A value that is only quotes or whitespace yields null rather than an empty family name.
        return string.IsNullOrEmpty(first) ? null : first;
    }

    /// <summary>WordArt font-weight/style from the effect style: bold iff
    /// <c>font-weight</c> is "bold" or ≥ 700; italic iff <c>font-style</c> is
    /// "italic"/"oblique". Both false (the default) when absent.</summary>
    private static (bool Bold, bool Italic) FontWeightStyle(IReadOnlyDictionary<string, string> style)
    {
        var bold = style.GetValueOrDefault("font-weight") is { } weight
            && (weight.Equals("bold", StringComparison.OrdinalIgnoreCase)
                || (DrawingXml.ParseInt(weight) is { } n && n >= 700));
        var fontStyle = style.GetValueOrDefault("font-style");
        var italic = fontStyle is { } s
            && (s.Equals("italic", StringComparison.OrdinalIgnoreCase)
                || s.Equals("oblique", StringComparison.OrdinalIgnoreCase));
        return (bold, italic);
    }
}
