using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>The horizontal "ink" extent of laid-out content: its leftmost and rightmost x positions.</summary>
internal readonly record struct InkExtent(double MinLeft, double MaxRight)
{
    /// <summary>An empty extent that any child rectangle lies inside.</summary>
    internal static InkExtent Empty { get; } = new(double.PositiveInfinity, double.NegativeInfinity);

    /// <summary>
    /// Empty is detected by MaxRight lying below MinLeft, so a zero-width extent (MinLeft equal to
    /// MaxRight) still counts as non-empty.
    /// </summary>
    internal bool IsEmpty => MaxRight < MinLeft;

    /// <summary>The extent grown to cover the horizontal range [left, right].</summary>
    internal InkExtent Including(double left, double right) =>
        new(System.Math.Min(MinLeft, left), System.Math.Max(MaxRight, right));

    /// <summary>The extent grown to cover a (non-rotated) layout rectangle's span.</summary>
    internal InkExtent Including(LayoutRect rect) => Including(rect.X, rect.X + rect.Width);

    /// <summary>Merges two extents.</summary>
    internal InkExtent Union(InkExtent other) => Including(other.MinLeft, other.MaxRight);
}

/// <summary>Computes a laid-out line's true ink extent from its child frames.</summary>
internal static class LineInkExtent
{
    /// <summary>
    /// The horizontal ink extent of one laid-out <paramref name="line"/>.
    /// </summary>
    internal static InkExtent OfLine(LineFrame line)
    {
        // If the line has no children of any kind, Empty comes back with infinite bounds, so
        // callers must check IsEmpty before using the values.
        var extent = InkExtent.Empty;

        foreach (RunFrame run in line.Runs)
        {
            // Only the unrotated span counts: a run at X = 10 with Width = 30 covers [10, 40].
            extent = extent.Including(run.Bounds);
        }

        foreach (ImageFrame image in line.Images)
        {
            extent = extent.Including(image.Bounds);
        }

        foreach (InlineTextBoxFrame textBox in line.TextBoxes)
        {
            extent = extent.Including(textBox.Bounds);
        }

        foreach (InlineShapeFrame shape in line.Shapes)
        {
            extent = extent.Including(shape.Bounds);
        }

        foreach (MathZoneFrame math in line.MathZones)
        {
            extent = extent.Including(math.Bounds);
        }

        foreach (LeaderFill leader in line.LeaderFills)
        {
            extent = extent.Including(leader.StartX, leader.EndX);
        }

        foreach (TabDecorationFill decoration in line.TabDecorations)
        {
            extent = extent.Including(decoration.StartX, decoration.EndX);
        }

        foreach (double barX in line.BarRules)
        {
            // A bar tab has no width, so it adds a single point. A line holding only a bar at x =
            // 72 yields [72, 72], which is not empty.
            extent = extent.Including(barX, barX);
        }

        return extent;
    }

    /// <summary>
    /// The horizontal ink extent of one laid-out <paramref name="frame"/> — the union of its lines' extents, including
    /// image bounds.
    /// </summary>
    internal static InkExtent OfParagraph(ParagraphFrame frame)
    {
        var extent = InkExtent.Empty;

        foreach (LineFrame line in frame.ParagraphLines)
        {
            // A line with no ink returns Empty, and uniting with it changes nothing, because Min
            // against +∞ and Max against −∞ are no-ops.
            extent = extent.Union(OfLine(line));
        }

        return extent;
    }
}
