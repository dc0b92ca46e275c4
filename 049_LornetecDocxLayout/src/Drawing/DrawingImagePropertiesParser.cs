namespace Lornetec.Docx.Layout.Drawing;

using System;
using System.Globalization;
using System.Linq;
using DocumentFormat.OpenXml;
using Lornetec.Docx.Layout.Model;

/// <summary>
/// Parses picture image properties from DrawingML a:blip, a:srcRect, a:lum, and a:xfrm, and
/// legacy VML v:imagedata.
/// </summary>
internal static class DrawingImagePropertiesParser
{
    /// <summary>
    /// Parses a DrawingML picture's crop, transform, luminance, opacity and shadow controls.
    /// </summary>
    /// <param name="element">
    /// The a:blip, pic:blipFill, pic:pic, or enclosing pic:spPr element. Missing controls keep
    /// their documented identity values.
    /// </param>
    /// <returns>The picture properties, rotation in degrees.</returns>
    public static DrawingImageProperties ParseDrawingMl(OpenXmlElement element)
    {
        OpenXmlElement? crop = DrawingXml.FirstDescendant(element, "srcRect");
        OpenXmlElement? transform = DrawingXml.FirstDescendant(element, "xfrm");
        OpenXmlElement? luminance = DrawingXml.FirstDescendant(element, "lum");
        OpenXmlElement? alpha = DrawingXml.FirstDescendant(element, "alphaModFix");
        // The rotation is in 60000ths of a degree, so 5400000 is 90°. A missing transform or
        // attribute yields 0.
        long? rotation = DrawingXml.AttrLong(transform, "rot");
        DrawingImageProperties properties = new DrawingImageProperties
        {
            CropLeft = ClampCrop(DrawingXml.Attr(crop, "l")),
            CropTop = ClampCrop(DrawingXml.Attr(crop, "t")),
            CropRight = ClampCrop(DrawingXml.Attr(crop, "r")),
            CropBottom = ClampCrop(DrawingXml.Attr(crop, "b")),
            RotationDegrees = NormalizeRotation((rotation.GetValueOrDefault() / 60000d) % 360d),
        };
        bool? flipHorizontal = DrawingXml.AttrBool(transform, "flipH");
        properties.FlipHorizontal = flipHorizontal.GetValueOrDefault();
        bool? flipVertical = DrawingXml.AttrBool(transform, "flipV");
        properties.FlipVertical = flipVertical.GetValueOrDefault();
        properties.LuminanceSlope = ContrastToSlope(PercentSigned(DrawingXml.Attr(luminance, "contrast")));
        properties.LuminanceBrightness = PercentSigned(DrawingXml.Attr(luminance, "bright"));
        double? alphaFraction = DrawingXml.Percent(DrawingXml.Attr(alpha, "amt"));
        // A missing amt means fully opaque; out-of-range values are pinned to 0..1.
        properties.Alpha = Math.Clamp(alphaFraction ?? 1d, 0d, 1d);
        properties.OuterShadow = ParseDrawingOuterShadow(DrawingXml.FirstDescendant(element, "effectLst"));
        return properties;
    }

    /// <summary>Parses the outer-shadow effect of a DrawingML effect list.</summary>
    /// <param name="effects">A DrawingML effect list, or <see langword="null"/>.</param>
    /// <returns>
    /// The shadow, or <see langword="null"/> when absent or when its colour is not an sRGB,
    /// preset or system colour.
    /// </returns>
    private static PictureOuterShadow? ParseDrawingOuterShadow(OpenXmlElement? effects)
    {
        OpenXmlElement? shadow = DrawingXml.DirectChild(effects, "outerShdw");
        if (shadow is null)
        {
            return null;
        }

        // The first colour child of any kind is taken. A scheme, scRGB or HSL colour therefore
        // makes the shadow null instead of letting a later sRGB sibling be used.
        OpenXmlElement? color = shadow.ChildElements.FirstOrDefault(element =>
            element.LocalName is "srgbClr" or "sysClr" or "prstClr"
                or "schemeClr" or "scrgbClr" or "hslClr");
        string? argb = color?.LocalName switch
        {
            "srgbClr" or "prstClr" => ShapeStyleBuilder.NormalizeColor(DrawingXml.Attr(color, "val")),
            "sysClr" => ShapeStyleBuilder.NormalizeColor(DrawingXml.Attr(color, "lastClr")),
            _ => null,
        };

        if (argb is null)
        {
            return null;
        }

        return new PictureOuterShadow(
            DrawingXml.EmuToPt(DrawingXml.AttrLong(shadow, "blurRad")),
            DrawingXml.EmuToPt(DrawingXml.AttrLong(shadow, "dist")),
            NormalizeRotation((DrawingXml.AttrLong(shadow, "dir") ?? 0L) / 60000d),
            argb,
            ShapeStyleBuilder.Alpha(color))
        {
            // When rotWithShape is absent, the shadow rotates with the shape.
            Alignment = DrawingXml.Attr(shadow, "algn"),
            RotateWithShape = DrawingXml.AttrBool(shadow, "rotWithShape") ?? true,
        };
    }

    /// <summary>Parses VML picture parameters plus the bounding shape's rotation and flips.</summary>
    /// <param name="shape">The v:shape or v:rect bounding the picture, or <see langword="null"/>.</param>
    /// <param name="imageData">The v:imagedata element carrying the crop and colour controls.</param>
    /// <returns>The merged properties, or the identity when both are absent.</returns>
    public static DrawingImageProperties ParseVmlPicture(OpenXmlElement? shape, OpenXmlElement? imageData)
    {
        ShapeTransform transform = (shape is not null)
            ? VmlShapeStyleParser.ParseVmlTransform(VmlCss.ParseStyle(DrawingXml.Attr(shape, "style")))
            : default;
        // Nothing to read and no transform gives the shared identity value directly.
        if (imageData is null && !transform.HasTransform)
        {
            return DrawingImageProperties.Default;
        }

        (double luminanceSlope, double luminanceBrightness) = ParseVmlLuminance(imageData);
        DrawingImageProperties properties = new DrawingImageProperties
        {
            CropLeft = ClampVmlCrop(DrawingXml.Attr(imageData, "cropleft")),
            CropTop = ClampVmlCrop(DrawingXml.Attr(imageData, "croptop")),
            CropRight = ClampVmlCrop(DrawingXml.Attr(imageData, "cropright")),
            CropBottom = ClampVmlCrop(DrawingXml.Attr(imageData, "cropbottom")),
            RotationDegrees = transform.RotationDegrees,
            FlipHorizontal = transform.FlipHorizontal,
            FlipVertical = transform.FlipVertical,
            LuminanceSlope = luminanceSlope,
            LuminanceBrightness = luminanceBrightness,
        };
        // Properties equal to identity collapse to Default, so callers see one identity instance.
        return (properties.HasCrop || properties.HasTransform || properties.HasColorAdjustment)
            ? properties
            : DrawingImageProperties.Default;
    }

    /// <summary>
    /// The picture's v:imagedata luminance controls: gain (contrast, clamped to ±255) and
    /// blacklevel (brightness, doubled, used only within ±0.5), identity (slope 1, no offset)
    /// when absent or invalid.
    /// </summary>
    /// <param name="imageData">The v:imagedata element, or <see langword="null"/>.</param>
    /// <returns>The outer luminance slope and brightness.</returns>
    private static (double Slope, double Brightness) ParseVmlLuminance(OpenXmlElement? imageData)
    {
        // A non-finite or absent gain falls back to slope 1, and a finite gain is limited to ±255.
        double gain = ParseVmlNumber(DrawingXml.Attr(imageData, "gain")) is { } gainValue && double.IsFinite(gainValue)
            ? Math.Clamp(gainValue, -255d, 255d)
            : 1d;
        // A black level outside ±0.5 is ignored rather than clamped. Inside that range it is
        // doubled, so 0.25 gives a brightness of 0.5.
        double blackLevel = ParseVmlNumber(DrawingXml.Attr(imageData, "blacklevel")) is { } black && Math.Abs(black) <= 0.5
            ? 2 * black
            : 0d;
        return (gain, blackLevel);
    }

    /// <summary>Clamps a DrawingML crop percentage into the range ±0.999.</summary>
    /// <param name="value">The raw crop text.</param>
    /// <returns>The clamped fraction, or 0 when absent or invalid.</returns>
    private static double ClampCrop(string? value) =>
        DrawingXml.Percent(value) is { } percent ? Math.Clamp(percent, -0.999, 0.999) : 0d;

    /// <summary>Clamps a VML crop number into the range ±0.999.</summary>
    /// <param name="value">The raw crop text.</param>
    /// <returns>The clamped fraction, or 0 when absent or invalid.</returns>
    private static double ClampVmlCrop(string? value) =>
        ParseVmlNumber(value) is { } fraction ? Math.Clamp(fraction, -0.999, 0.999) : 0d;

    /// <summary>
    /// Parses a VML number: a value ending in <c>f</c> is in 65536ths, one ending in <c>%</c> a
    /// percentage, anything else a plain invariant-culture number.
    /// </summary>
    /// <param name="value">The attribute text, or <see langword="null"/>.</param>
    /// <returns>The parsed value, or <see langword="null"/> when absent or invalid.</returns>
    private static double? ParseVmlNumber(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }

        value = value.Trim();
        if (value.EndsWith('f'))
        {
            // An 'f' suffix means 65536ths, so "32768f" gives 0.5.
            return double.TryParse(value[..^1], NumberStyles.Float, CultureInfo.InvariantCulture, out double fixedValue)
                ? fixedValue / 65536d
                : null;
        }

        if (value.EndsWith('%'))
        {
            // A '%' suffix means hundredths, so "50%" gives 0.5.
            return double.TryParse(value[..^1], NumberStyles.Float, CultureInfo.InvariantCulture, out double percent)
                ? percent / 100d
                : null;
        }

        return double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double number)
            ? number
            : null;
    }

    /// <summary>
    /// Maps an OOXML contrast attribute to its piecewise slope: zero at or below -1, 1 plus the
    /// contrast below 0, the identity at 0, 1 / (1 - contrast) below 1, and 255 otherwise.
    /// </summary>
    /// <param name="contrast">The contrast attribute, -1 to 1.</param>
    /// <returns>The ColorMatrix slope, zero when the matrix collapses to no signal.</returns>
    internal static double ContrastToSlope(double contrast) => contrast switch
    {
        <= -1 => 0d,
        < 0 => 1 + contrast,
        0 => 1d,
        < 1 => 1d / (1 - contrast),
        _ => 255d,
    };

    /// <summary>Parses DrawingML brightness, whose OOXML domain is percent and which has identity zero.</summary>
    /// <param name="value">An OOXML percentage attribute or <see langword="null"/>/invalid text.</param>
    /// <returns>A clamped brightness fraction; missing or invalid controls are identity.</returns>
    private static double PercentSigned(string? value) =>
        DrawingXml.Percent(value) is { } parsed ? Math.Clamp(parsed, -1d, 1d) : 0d;

    /// <summary>Normalizes an arbitrary angle into [0, 360).</summary>
    /// <param name="value">A finite angle in degrees, including possible negative multiples.</param>
    /// <returns>The equivalent nonnegative angle.</returns>
    private static double NormalizeRotation(double value)
    {
        // C# % can return a negative value, so adding 360 maps, for example, -90 to 270 and keeps
        // the result within [0, 360).
        double normalized = value % 360d;
        return normalized < 0d ? normalized + 360d : normalized;
    }
}
