using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// Places vertical-writing cells: single-line perpendicular rotation, stacked multi-line
/// flow, vertical content alignment in both modes, and clips lines to the cell.
internal static class TableCellTextFlow
{
    /// <summary>Measure width for multi-line vertical cells (final layout width = cell content height).</summary>
    internal const double UnwrappedMeasureWidth = 4000;

    /// <summary>
    /// Only the two rotated directions count; every other direction is laid out as ordinary
    /// horizontal text.
    /// </summary>
    internal static bool IsRotated(TableCellTextDirection direction)
        => direction is TableCellTextDirection.TopToBottomRightToLeft
            or TableCellTextDirection.BottomToTopLeftToRight;

    internal static bool IsRotated(TableCellProperties properties) => IsRotated(properties.TextDirection);

    /// <summary>
    /// (origin X, origin Y, wrap width) of the local horizontal frame; the wrap width is the
    /// cell height inside the top and bottom margins.
    /// </summary>
    internal static (double OriginX, double OriginY, double WrapWidth) LocalFrame(
        TableCellTextDirection direction, in LayoutRect cellBounds,
        double contentX, double contentWidth, double marginTop, double marginBottom)
    {
        // Clamped at zero so margins taller than the cell give an empty wrap width, never a
        // negative one.
        var wrapWidth = Math.Max(0, cellBounds.Height - marginTop - marginBottom);
        return direction == TableCellTextDirection.BottomToTopLeftToRight
            // Reads bottom→top: the local origin is the page-bottom end of the column.
            ? (contentX, cellBounds.Y + cellBounds.Height - marginBottom, wrapWidth)
            // Reads top→bottom: the local origin is the page-top end of the column.
            : (contentX + contentWidth, cellBounds.Y + marginTop, wrapWidth);
    }

    /// <summary>
    /// The stack offset moves the column away from its origin: rightward for the -90 turn that
    /// reads upward, leftward for the 90 turn that starts at the right content edge.
    /// </summary>
    internal static LineRotation Rotation(
        TableCellTextDirection direction, double originX, double originY, double stackOffset)
        => direction == TableCellTextDirection.BottomToTopLeftToRight
            ? new LineRotation(-90, originX + stackOffset, originY)
            : new LineRotation(90, originX - stackOffset, originY);

    /// <summary>
    /// Horizontal offset of the stacked column within the cell content width — Center/Bottom
    /// shift it by their share of the free width. 0 when the column overflows or the
    /// alignment is Top.
    /// </summary>
    internal static double StackOffset(
        TableCellVerticalAlignment alignment, double contentWidth, double stackExtent)
    {
        // Top yields a factor of 0, so nothing shifts; a column wider than the content width also
        // clamps to 0 rather than moving left of the origin.
        var factor = TableVerticalMerge.VerticalAlignFactor(alignment);
        return factor > 0 ? Math.Max(0, factor * (contentWidth - stackExtent)) : 0;
    }

    /// Extent of the stacked column — from the cell origin to the deepest stamped content edge.
    internal static double StackExtent(IReadOnlyList<BlockFrame> frames, double originY)
        => frames.Count == 0
            ? 0
            : frames[^1].Bounds.Y + frames[^1].Bounds.Height - originY;

    /// Rotates stamped lines about their local origins and clips them to the cell.
    internal static IReadOnlyList<BlockFrame> Stamp(
        IReadOnlyList<BlockFrame> blocks, in LayoutRect cellBounds, LineRotation rotation)
    {
        // Copied to a local because an in parameter cannot be captured by the lambda below.
        var clip = cellBounds;
        return LineStamper.Stamp(blocks, line => line with { ClipBounds = clip, Rotation = rotation });
    }
}
