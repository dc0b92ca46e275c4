namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// A picture's crop, rotation, flips, luminance, opacity and outer shadow, read from DrawingML
/// (a:srcRect, a:xfrm, a:lum, a:alphaModFix, a:effectLst) or VML (v:imagedata plus the shape's
/// transform). Crop values are fractions of the source image; rotation is in degrees.
/// </summary>
internal sealed record DrawingImageProperties
{
    /// <summary>The identity value: no crop, no transform, no colour adjustment, opaque.</summary>
    public static DrawingImageProperties Default { get; } = new();

    public double CropLeft { get; set; }
    public double CropTop { get; set; }
    public double CropRight { get; set; }
    public double CropBottom { get; set; }
    public double RotationDegrees { get; set; }
    public bool FlipHorizontal { get; set; }
    public bool FlipVertical { get; set; }

    /// <summary>Luminance contrast slope; 1 is the identity.</summary>
    public double LuminanceSlope { get; set; } = 1d;

    /// <summary>Luminance brightness offset; 0 is the identity.</summary>
    public double LuminanceBrightness { get; set; }

    /// <summary>Opacity, 0 to 1; 1 is fully opaque.</summary>
    public double Alpha { get; set; } = 1d;

    public PictureOuterShadow? OuterShadow { get; set; }

    /// <summary>True when any edge is cropped.</summary>
    public bool HasCrop => CropLeft != 0 || CropTop != 0 || CropRight != 0 || CropBottom != 0;

    /// <summary>True when any of rotation or flip is set.</summary>
    public bool HasTransform => RotationDegrees != 0 || FlipHorizontal || FlipVertical;

    /// <summary>True when luminance or opacity differ from their identity values.</summary>
    public bool HasColorAdjustment => LuminanceSlope != 1d || LuminanceBrightness != 0d || Alpha != 1d;
}

/// <summary>
/// A picture's a:outerShdw effect: blur radius and distance in points, direction in degrees,
/// colour as hex and its alpha.
/// </summary>
internal sealed record PictureOuterShadow(
    double BlurRadiusPoints,
    double DistancePoints,
    double DirectionDegrees,
    string ColorHex,
    double Alpha)
{
    /// <summary>The a:outerShdw algn value, or null when absent.</summary>
    public string? Alignment { get; init; }

    /// <summary>Whether the shadow rotates with the shape.</summary>
    public bool RotateWithShape { get; init; } = true;
}
