/*
 * Turns a table's position on each axis into a generic floating anchor position, and answers
 * yes/no questions about its vertical anchoring for the placement and exclusion code. Project
 * handles the two axes separately. Unlisted anchors fall back to the column horizontally and to
 * the paragraph vertically. A named alignment carries a zero offset, while any other alignment
 * becomes an offset alignment using the axis's points. Every member is a pure function of its
 * argument and keeps no state.
 */
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static class FloatingTableAnchoring
{
    internal static (FloatingAnchorPosition Horizontal, FloatingAnchorPosition Vertical) Project(TablePosition pos) =>
        (ProjectHorizontal(pos.Horizontal), ProjectVertical(pos.Vertical));

    /// <summary>
    /// The offset value is not checked, so a text-anchored float with alignment None and a negative
    /// offset also counts.
    /// </summary>
    internal static bool IsTextAnchoredVertically(TablePosition pos) =>
        pos.Vertical.Anchor == TableAnchor.Text && pos.Vertical.Alignment is TablePositionAlignment.None or TablePositionAlignment.Top;

    /// <summary>
    /// Needs a strictly positive offset, so an offset of 0 at None is excluded.
    /// </summary>
    internal static bool IsOffsetBelowTextAnchor(TablePosition pos) =>
        pos.Vertical is { Anchor: TableAnchor.Text, Alignment: TablePositionAlignment.None, OffsetPoints: > 0 };

    /// <summary>
    /// Any nonzero distance from text qualifies whatever the alignment. For example, Top alignment
    /// with FromText.Top 5 counts, but an offset only counts when the alignment is None.
    /// </summary>
    internal static bool IsVerticallyDisplaced(TablePosition pos) =>
        pos.Vertical is { Anchor: TableAnchor.Text } &&
        ((pos.Vertical.Alignment == TablePositionAlignment.None && pos.Vertical.OffsetPoints != 0) ||
         pos.FromText.Top != 0 ||
         pos.FromText.Bottom != 0);

    // `tblpY` offset ≥ 0 at top/none puts no text *above* the float, so the narrow column fragments.
    internal static bool FragmentsWhenNarrow(TablePosition pos) =>
        pos.Vertical is { Anchor: TableAnchor.Text } &&
        (pos.Vertical.Alignment == TablePositionAlignment.Top ||
         (pos.Vertical.Alignment == TablePositionAlignment.None && pos.Vertical.OffsetPoints >= 0));

    // No `tblp` at all — the OOXML floating-table default.
    internal static bool IsCellStoryFloat(TablePosition pos) =>
        pos.Vertical is { Anchor: TableAnchor.Text, Alignment: TablePositionAlignment.None };

    private static FloatingAnchorPosition ProjectHorizontal(TableAxisPosition a)
    {
        // Text and any other unlisted anchor map to Column.
        FloatingRelativeFrom relativeTo = a.Anchor switch
        {
            TableAnchor.Margin => FloatingRelativeFrom.Margin,
            TableAnchor.Page => FloatingRelativeFrom.Page,
            _ => FloatingRelativeFrom.Column,
        };
        (FloatingAlignment alignment, double offset) = a.Alignment switch
        {
            TablePositionAlignment.Left => (FloatingAlignment.Left, 0),
            TablePositionAlignment.Center => (FloatingAlignment.Center, 0),
            TablePositionAlignment.Right => (FloatingAlignment.Right, 0),
            TablePositionAlignment.Inside => (FloatingAlignment.Inside, 0),
            TablePositionAlignment.Outside => (FloatingAlignment.Outside, 0),
            _ => (FloatingAlignment.Offset, a.OffsetPoints),
        };
        return new FloatingAnchorPosition(relativeTo, alignment, offset);
    }

    private static FloatingAnchorPosition ProjectVertical(TableAxisPosition a)
    {
        // Inline is checked before the anchor, so it overrides both the anchor and the offset: the
        // result is paragraph-relative at offset 0.
        if (a.Alignment == TablePositionAlignment.Inline)
        {
            return new FloatingAnchorPosition(FloatingRelativeFrom.Paragraph, FloatingAlignment.Offset, 0);
        }
        // Text and other unlisted anchors become Paragraph.
        FloatingRelativeFrom relativeTo = a.Anchor switch
        {
            TableAnchor.Margin => FloatingRelativeFrom.Margin,
            TableAnchor.Page => FloatingRelativeFrom.Page,
            _ => FloatingRelativeFrom.Paragraph,
        };
        (FloatingAlignment alignment, double offset) = a.Alignment switch
        {
            TablePositionAlignment.Top => (FloatingAlignment.Top, 0),
            TablePositionAlignment.Center => (FloatingAlignment.Center, 0),
            TablePositionAlignment.Bottom => (FloatingAlignment.Bottom, 0),
            TablePositionAlignment.Inside => (FloatingAlignment.Inside, 0),
            TablePositionAlignment.Outside => (FloatingAlignment.Outside, 0),
            _ => (FloatingAlignment.Offset, a.OffsetPoints),
        };
        return new FloatingAnchorPosition(relativeTo, alignment, offset);
    }
}
