using System;
using System.Collections.Generic;

namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// A text path floated onto the page — text drawn along a warped path, with its font, style,
/// colours and, optionally, the shape's fill, outline and transform.
/// </summary>
public sealed record AnchoredTextPathContent(
    string Text,
    string? FontFamily = null,
    double? FontSizePoints = null,
    bool Bold = false,
    bool Italic = false,
    bool FitShape = true,
    string? FillColorHex = null,
    string? OutlineColorHex = null) : AnchoredObjectContent
{
    /// <summary>The shape fill of the text path, if any.</summary>
    internal ShapeFill? Fill { get; init; }

    /// <summary>The shape outline of the text path, if any.</summary>
    internal ShapeOutline? Outline { get; init; }

    /// <summary>The shape transform of the text path, if any.</summary>
    internal ShapeTransform? Transform { get; init; }
}

/// <summary>
/// A text box floated onto the page (wp:anchor holding wps:wsp with a wps:txbx) — a fill/outline rectangle
/// whose <see cref="Blocks"/> are laid out inset from its own rect by <see cref="Insets"/>.
/// </summary>
public sealed record AnchoredTextBoxContent(
    IReadOnlyList<DocumentBlock> Blocks,
    BoxInsets Insets,
    string? FillColorHex = null,
    string? OutlineColorHex = null) : AnchoredObjectContent
{
    /// <summary>The shape's vertical anchor (a:bodyPr/@anchor): how the laid-out interior
    /// is placed within the inset box when the text is shorter.</summary>
    internal TextBoxVerticalAnchor VerticalAnchor { get; init; }

    /// <summary>The unsupported-feature marks the emitter meets.</summary>
    internal TextBoxUnsupportedFeatures UnsupportedFeatures { get; init; }

    /// <summary>The shape's a:bodyPr/@wrap text mode: whether the interior's lines break
    /// at the inset box's right edge.</summary>
    internal bool WrapText { get; init; } = true;

    /// <summary>The shape's preset geometry (wps:wsp/wps:spPr/a:prstGeom).</summary>
    internal ShapeGeometry? Geometry { get; init; }

    /// <summary>The shape fill (wps:wsp/wps:spPr).</summary>
    internal ShapeFill? Fill { get; init; }

    /// <summary>The shape outline (wps:wsp/wps:spPr/a:ln).</summary>
    internal ShapeOutline? Outline { get; init; }

    /// <summary>The colour taken from the shape's style font reference, if any.</summary>
    internal ColorRgb? FontRefColor { get; init; }

    /// <summary>The inset of the shape's stroke, in points.</summary>
    internal double StrokeInsetPoints { get; init; }

    /// <summary>The shape transform of the text box, if any.</summary>
    internal ShapeTransform? Transform { get; init; }
}

/// <summary>A group of drawings floated onto the page, each member with its own frame.</summary>
public sealed record AnchoredGroupContent : AnchoredObjectContent
{
    /// <summary>
    /// Children defaults to a shared empty array, so a group built without members reads as empty
    /// rather than null, and ChildCount is then zero. An initializer that sets Children to null
    /// explicitly makes ChildCount throw, because it reads Children.Count directly. Each child's
    /// Frame is given in the group's own coordinate space, not in page points.
    /// </summary>
    internal IReadOnlyList<GroupChild> Children { get; init; } = Array.Empty<GroupChild>();

    /// <summary>The group's transform, if any.</summary>
    internal ShapeTransform? Transform { get; init; }

    /// <summary>
    /// Convenience count — total members.
    /// </summary>
    public int ChildCount => Children.Count;
}

/// <summary>One group member with its authored per-child frame (<c>wpg:grpSpPr/a:xfrm/a:off|a:ext</c> in the
/// group's coordinate space).</summary>
internal sealed record GroupChild(
    AnchoredObjectContent Content,
    ChildFrame Frame);
