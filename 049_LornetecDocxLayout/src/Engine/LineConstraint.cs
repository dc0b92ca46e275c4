namespace Lornetec.Docx.Layout.Engine;

using Lornetec.Docx.Layout.Model;
using System;
using System.Collections.Generic;

/// <summary>
/// Horizontal line segment in the page coordinate system.
/// </summary>
/// <param name="X">Left edge of the segment in page points.</param>
/// <param name="Width">Segment width in points.</param>
internal readonly record struct LineSegment(double X, double Width);

/// <summary>
/// Available horizontal room for a single physical line.
/// </summary>
/// <param name="X">Left coordinate of the line in page points.</param>
/// <param name="Width">Line width in page points.</param>
/// <param name="HangingTabStop">
/// Hanging indent distance in page points when the line has a negative
/// first-line indent; otherwise <see langword="null"/>.
/// </param>
/// <param name="MarginX">
/// Left coordinate of the enclosing container, if known.
/// </param>
/// <param name="MarginWidth">
/// Width of the enclosing container in page points, if known.
/// </param>
/// <param name="Segments">
/// Optional ordered horizontal segments that split the physical line into
/// discrete draw surfaces.
/// </param>
internal readonly record struct LineConstraint(
    double X,
    double Width,
    double? HangingTabStop = null,
    double? MarginX = null,
    double? MarginWidth = null,
    IReadOnlyList<LineSegment>? Segments = null)
{
    /// <summary>
    /// Effective segments, always non-empty; falls back to a single entry
    /// spanning <c>X</c>, <c>Width</c> when no segments are set.
    /// </summary>
    public IReadOnlyList<LineSegment> EffectiveSegments => Segments is { Count: > 0 } s
        ? s
        : [new LineSegment(X, Width)];

    /// <summary>
    /// True when <see cref="Segments"/> holds at least one segment.
    /// </summary>
    public bool Constrained => Segments is { Count: > 0 };

    /// <summary>
    /// Derives the line placement from paragraph indentation. The
    /// container width shrinks by the block indents; the first-line delta
    /// applies only to the first line. Under <c>w:bidi</c>, the start side is
    /// the right edge, so the first-line delta moves the line's right edge.
    /// </summary>
    public static LineConstraint
        ForParagraphLine(
            double containerX,
            double containerWidth,
            ParagraphProperties properties,
            int lineIndex)
    {
        // Only the first line gets the first-line delta; a negative value widens that line and
        // acts as a hanging indent.
        var firstLineIndent = (lineIndex == 0) ? properties.FirstLineIndent : 0;
        var remaining = containerWidth - properties.StartIndent - properties.EndIndent - firstLineIndent;
        // Width never drops below one point, even when indents exceed the container.
        var width = Math.Max(1, remaining);

        if (properties.Bidi)
        {
            // Under bidi the start indent and first-line delta are taken from the right edge.
            var rightEdge = containerX + containerWidth - properties.StartIndent - firstLineIndent;
            // When the width was clamped up to one point, the line is anchored to the right edge;
            // otherwise it starts after the end indent. Example: container 0..100, start 10, end
            // 20, delta 5 gives width 65 at x 20, ending at 85.
            var x = (width > remaining)
                ? rightEdge - width
                : containerX + properties.EndIndent;
            return new(x,
                width,
                MarginX: containerX,
                MarginWidth: containerWidth);
        }

        var startX = containerX + properties.StartIndent + firstLineIndent;
        // A first-line indent of -18 gives a hanging tab stop of 18; bidi lines never set one.
        double? hanging = firstLineIndent < 0 ? -firstLineIndent : null;
        return new(startX,
            width,
            hanging,
            containerX,
            containerWidth);
    }
}
