using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

// How a settled floating table excludes its own box, and how paragraphs obey others':
//
// - the routing choice: a genuine narrow fragment claims only its own rectangle; full-width boxes
//   and fragments with a continuation claim a floor;
// - the interposed-line adjustment applied to a vertically displaced float's floor;
// - the empty-paragraph escape from a float's floor.
internal static class FloatingTableExclusion
{
    // The exclusion a settled float serves: a continuation claims to the page bottom floor, a
    // narrow fragment wraps on both sides, anything else claims a floor at its box's bottom.
    internal static (double? Floor, WrapZone? Zone) ForFragment(
        LayoutRect wrapBounds,
        bool narrow,
        bool hasContinuation,
        PageSetup page)
    {
        // A continuation takes precedence over narrowness: a narrow fragment that continues still
        // claims the page-bottom floor.
        return hasContinuation ? (FloatResolver.PageBottomFloor(page), null) :
               narrow
            ? (null, WrapZone.FromRect(wrapBounds, FloatingWrapSide.Both))
            : (FloatResolver.CapFloorAtPageBottom(wrapBounds.Y + wrapBounds.Height, page), null);
    }

    // A vertically displaced float that the next block stacks beneath pushes its floor down by one
    // default line height, capped at the page bottom.
    internal static double? WithInterposedAnchorLine(
        double? floor,
        TablePosition pos,
        FloatingTablePlacer.PageFlowSnapshot state)
    {
        // A null floor, as for a narrow fragment, stays null; the extra line is added only when a
        // floor exists.
        return floor is { } f &&
               FloatingTableAnchoring.IsVerticallyDisplaced(pos) &&
               state.NextBlockStacksDisplacedFloat
            ? FloatResolver.CapFloorAtPageBottom(f + state.DefaultLineHeight, state.Page)
            : floor;
    }

    // The near-anchor trial break's empty-paragraph leg: an empty paragraph escapes the floor
    // unless a float still covers its leading edge below its natural position.
    internal static bool EmptyParagraphEscapesFloor(
        DocumentBlock block,
        double columnX,
        double columnWidth,
        double naturalY,
        IReadOnlyList<FloatingTableFrame> floatingTables)
    {
        // Non-paragraph blocks and paragraphs with content never escape.
        if (block is not ParagraphModel paragraph || !IsEmptyParagraph(paragraph))
        {
            return false;
        }

        // The line constraint applies the paragraph's indents to the column, so the leading edge
        // respects indentation.
        var constraint = LineConstraint.ForParagraphLine(columnX, columnWidth, paragraph.Properties, 0);
        // A bidi paragraph's leading inline end is its right edge; the column-left point would
        // read it against floats beside the left margin the opening line never reaches.
        double leadingEdge = paragraph.Properties.Bidi
            ? constraint.X + constraint.Width
            : constraint.X;
        foreach (FloatingTableFrame floating in floatingTables)
        {
            LayoutRect wrap = floating.WrapBounds;
            // Only floats extending below the paragraph's natural top block the escape; tolerances
            // of 0.01 absorb rounding at the edges.
            if (wrap.Y + wrap.Height > naturalY + 0.01 &&
                leadingEdge >= wrap.X - 0.01 && leadingEdge <= wrap.X + wrap.Width + 0.01)
            {
                return false;
            }
        }

        return true;
    }

    // Empty layout paragraph only: every inline is an empty run — a list item's numbering does not
    // count, its line carries text.
    private static bool IsEmptyParagraph(ParagraphModel paragraph) =>
        paragraph.Properties.Numbering is null &&
        paragraph.Inlines.All(inline => inline is TextRun { Text.Length: 0 });
}
