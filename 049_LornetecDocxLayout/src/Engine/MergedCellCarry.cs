using System;
using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// A vertical merge whose anchor (`vMerge w:val="restart"`) sits on a page
/// whose continuation rows run onto the next page: the restart cell's text is
/// carried into the band's cell on the new page.
/// </summary>
internal static class MergedCellCarry
{
    /// <summary>
    /// Restart cells of the current page whose continuation band reaches
    /// <paramref name="nextRow"/>: one <see cref="OpenRestart"/> per restart
    /// cell (`vMerge="restart"`, not rotated, with content —
    /// `ContentWidth > 0.01`) whose continuation cells follow contiguously on
    /// every later placed row and on <paramref name="nextRow"/>, the next row
    /// the walk would place on the new page. Rows before
    /// <paramref name="firstBodyRow"/> are skipped.
    /// </summary>
    internal static List<OpenRestart> OpenRestartsReaching(
        IReadOnlyList<RowFrame> placed, TableGridIndex grid, TableModel table, int nextRow, int firstBodyRow)
    {
        // Every early exit returns this empty list, so callers get an empty result when nothing is
        // carried.
        var carried = new List<OpenRestart>();

        // Bail when `nextRow` is not the content row directly after the last
        // placed row.
        if (placed.Count == 0 || nextRow >= table.Rows.Count
            || NextContentRow(table, placed[^1].RowIndex + 1) != nextRow) return carried;

        // Anchors are collected in placed-row order and then cell order, so the result follows
        // that order.
        for (int pi = 0; pi < placed.Count; pi++)
        {
            RowFrame row = placed[pi];
            if (row.RowIndex < firstBodyRow) continue;
            for (int ci = 0; ci < row.Cells.Count; ci++)
            {
                CellFrame cell = row.Cells[ci];
                if (cell.Cell.Properties.VerticalMerge != VerticalMerge.Restart
                    || cell.ContentWidth <= 0.01
                    || TableCellTextFlow.IsRotated(cell.Cell.Properties)) continue;

                // Every later placed row must continue the merge at the
                // anchor cell's column start, and so must `nextRow`.
                int startCol = cell.StartColumn;
                // Fully hidden rows are skipped, so a hidden row inside the band does not break
                // contiguity.
                int cursor = NextContentRow(table, row.RowIndex + 1);
                bool satisfied = true;
                // Each later placed row must be exactly the next content row and must continue the
                // merge; a gap or an unmerged row drops this anchor.
                for (int i = pi + 1; i < placed.Count; ++i)
                {
                    if (placed[i].RowIndex != cursor || !grid.RowContinuesMergeAt(cursor, startCol))
                    {
                        satisfied = false;
                        break;
                    }
                    cursor = NextContentRow(table, cursor + 1);
                }

                // After the loop, the cursor has to land on nextRow itself. The host slot is null
                // when no grid unit on nextRow starts at the anchor's column, and the anchor is
                // then skipped.
                if (!satisfied || cursor != nextRow
                    || !grid.RowContinuesMergeAt(nextRow, startCol)
                    || CellIndexOn(grid, nextRow, startCol) is not { } hostSlot) continue;

                // PlacedIndex and CellSlot index back into placed and its Cells list, so they
                // point at this anchor's frame.
                carried.Add(new OpenRestart(pi, ci, cell, hostSlot));
            }
        }

        return carried;
    }

    /// <summary>
    /// Deepest content bottom among a placed cell's blocks, starting from the
    /// cell's top edge.
    /// </summary>
    internal static double ContentBottom(CellFrame cell)
    {
        // Starting from the top edge means a cell with no blocks reports Bounds.Y rather than a
        // smaller value.
        double bottom = cell.Bounds.Y;
        foreach (BlockFrame block in cell.Blocks)
            bottom = Math.Max(bottom, block.Bounds.Y + block.Bounds.Height);
        return bottom;
    }

    /// <summary>
    /// Lays out the restart cell's content for the host cell: a
    /// <see cref="CellFragmenter"/> with <see cref="CellFragmenter.CellIndex"/>
    /// set to <paramref name="hostCellIndex"/>, advanced once within the space
    /// down to <paramref name="limit"/>. Returns the fragmenter, the placed
    /// blocks and the resulting content bottom.
    /// </summary>
    internal static (CellFragmenter Fragmenter, IReadOnlyList<BlockFrame> Blocks, double ContentBottom) Cut(
        CellFrame restart, int hostCellIndex, double limit,
        in Model.CellMargins tableMargins, in TableFrameBuilder.RowLayoutEnv env)
    {
        CellMargins margins = restart.Cell.Properties.Margins.Resolve(tableMargins);
        double contentY = restart.Bounds.Y + margins.Top;
        // Both margins come out of the space; when limit lies above the content top, this height
        // is zero or negative.
        double availableHeight = limit - contentY - margins.Bottom;

        // The fragmenter reads the restart cell's content, but it is tagged with the host's cell
        // index on the new page.
        CellFragmenter fragmenter = new(restart.Cell, env.DefaultTabStop, env.Options, env.Flow, env.Ctx)
        {
            CellIndex = hostCellIndex
        };

        CellContainerFrames containerFrames = CellContainerFrames.InFlow(
            restart.Bounds.X, restart.Bounds.Width, restart.ContentX, restart.ContentWidth, contentY);
        IReadOnlyList<BlockFrame> blocks;
        double consumed;
        // The scopes are disposed before return. Content is pushed after the float frames, so it
        // is popped first.
        using (env.Scratch.PushCellFloatFrames(containerFrames))
        using (env.Scratch.PushCellContent())
        {
            (blocks, consumed, _) = fragmenter.Advance(restart.ContentX, restart.ContentWidth, contentY,
                availableHeight, false, null, env.Scratch);
        }

        // The returned bottom includes the top margin but not the bottom margin. For example, with
        // contentY 120 and 40 consumed it is 160.
        return (fragmenter, blocks, contentY + consumed);
    }

    /// <summary>The next row, from <paramref name="start"/> on, that is not
    /// wholly hidden.</summary>
    private static int NextContentRow(TableModel table, int start)
    {
        // When every remaining row is hidden, this returns Rows.Count, which callers treat as past
        // the end.
        int i = start;
        while (i < table.Rows.Count && HiddenParagraphFilter.IsRowFullyHidden(table.Rows[i])) ++i;
        return i;
    }

    /// <summary>Cell index of the grid unit starting at column
    /// <paramref name="start"/> on row <paramref name="rowIndex"/>, or <c>null</c>.</summary>
    private static int? CellIndexOn(TableGridIndex grid, int rowIndex, int start)
    {
        foreach (GridCell cell in grid.Rows[rowIndex].Cells)
            if (cell.Start == start) return cell.CellIndex;
        return null;
    }

    /// <summary>
    /// A merged band's carried content: <paramref name="HostCellIndex"/> is
    /// the band's cell slot on the new page.
    /// </summary>
    /// <param name="ContentBottom">Content bottom of the carried text.</param>
    internal readonly record struct AdoptedMerge(int HostCellIndex, CellFragmenter Fragmenter, double ContentBottom);

    /// <summary>A restart anchor whose continuation band runs onto the next
    /// page.</summary>
    internal readonly record struct OpenRestart(
        int PlacedIndex, int CellSlot, CellFrame Cell, int HostCellIndex);
}
