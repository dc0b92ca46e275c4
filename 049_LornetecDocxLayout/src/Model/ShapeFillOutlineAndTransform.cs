/*
 * Models how a vector shape is drawn: its interior fill, its outline (with optional dashes and
 * arrow ends), and its rotation or flips. It also holds text-box properties kept as raw strings.
 * ShapeFill offers a shared None and a Solid factory, and ShapeTransform reports whether it
 * changes anything.
 */
using System.Collections.Generic;

namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// A solid or unfilled shape interior.
/// </summary>
internal sealed record ShapeFill(ShapeFillKind Kind, string? ColorHex = null, double Alpha = 1.0)
{
    public static ShapeFill None { get; } = new ShapeFill(ShapeFillKind.None);

    public static ShapeFill Solid(string colorHex, double alpha = 1.0) =>
        new ShapeFill(ShapeFillKind.Solid, colorHex, alpha);
}

/// <summary>A vector outline.</summary>
internal sealed record ShapeOutline(
    string ColorHex,
    double WidthPoints,
    double Alpha = 1.0)
{
    public IReadOnlyList<double>? DashPattern { get; init; }

    public LineEndArrow HeadEnd { get; init; }

    public LineEndArrow TailEnd { get; init; }
}

internal readonly record struct ShapeTransform(
    double RotationDegrees,
    bool FlipHorizontal,
    bool FlipVertical)
{
    /// <summary>
    /// True when any rotation or flip applies, e.g. (0, false, false) is false and (90, false,
    /// false) is true.
    /// </summary>
    public bool HasTransform => RotationDegrees != 0 || FlipHorizontal || FlipVertical;
}

/// <summary>Text-box properties outside the constrained model subset.</summary>
internal sealed record TextBoxUnsupportedFeatures(
    string? VerticalAnchor = null,
    string? TextDirection = null,
    string? Rotation = null,
    string? LinkedTextBox = null);
