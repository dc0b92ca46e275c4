/*
 * Walks every flowed row looking for vMerge="restart" cells and adds up the heights of the
 * following painted rows whose grid still continues the merge at the head's start column, with the
 * gaps between them. A rotated head is then re-flowed at the grown height. Any other head gets a
 * vertical-alignment offset, is re-flowed lower, and takes its anchors with it. It is also clipped
 * when its exact-height span ends here. Row and cell arrays are copied only on the first change,
 * and the input list comes back unchanged when nothing moved.
 */
using System.Linq;
using System.Runtime.InteropServices;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Vertical-merge span post-processing: extends a merge head's cell across its continuing
/// rows, re-flows a grown rotated head cell, applies the restart cell's vertical-alignment
/// offset, and clips a span that overflows an exact-height row.
/// </summary>
internal static class TableVerticalMerge
{
    /// <summary>
    /// The factor is the share of free space placed above the content. For example, 40pt of slack
    /// in a centred cell gives 0.5 × 40 = 20pt of offset, and in a bottom cell the full 40pt.
    /// </summary>
    internal static double VerticalAlignFactor(TableCellVerticalAlignment alignment) =>
        alignment switch
        {
            TableCellVerticalAlignment.Center => 0.5,
            TableCellVerticalAlignment.Bottom => 1.0,
            _ => 0.0, // Top and the OOXML-noncompliant Both/absent default
        };

    /// <summary>
    /// rowHeights runs parallel to rows by position. RowIndex refers to the table model, whose
    /// fully hidden rows can be missing from rows, so the two indices are tracked separately.
    /// </summary>
    internal static IReadOnlyList<RowFrame> ExtendVerticalMerges(
        TableModel table,
        IReadOnlyList<RowFrame> rows,
        IReadOnlyList<double> rowHeights,
        TableGridIndex grid,
        TableBorderInsets borders,
        double tableCellSpacing,
        CellMargins tableMargins,
        in TableFrameBuilder.RowLayoutEnv env,
        List<AnchorPlacement> fragmentAnchors)
    {
        // All five fields are set here before the struct is passed by ref to RowGap and
        // FirstPaintedRow.
        MergeContext context;
        context.Rows = rows;
        context.TableCellSpacing = tableCellSpacing;
        context.Table = table;
        context.Borders = borders;
        context.TableMargins = tableMargins;

        // Stays null until some row changes, so an untouched table allocates nothing.
        RowFrame[]? materialized = null;
        for (int rowOffset = 0; rowOffset < rows.Count; rowOffset++)
        {
            RowFrame row = rows[rowOffset];
            CellFrame[]? updatedCells = null;
            for (int cellIndex = 0; cellIndex < row.Cells.Count; cellIndex++)
            {
                CellFrame cell = row.Cells[cellIndex];
                if (cell.Cell.Properties.VerticalMerge != VerticalMerge.Restart)
                {
                    continue;
                }

                // The span height starts with the head row's resolved height.
                double mergedHeight = rowHeights[rowOffset];
                bool mergedRowexact =
                    row.Source.Properties.HeightRule == TableRowHeightRule.Exact;
                // This is the table index of the next non-hidden row, or Table.Rows.Count when
                // there is none.
                int continuation = FirstPaintedRow(row.RowIndex + 1, ref context);
                // The loop stops when the flowed rows run out, when the next flowed row is not
                // that painted row, or when the grid no longer continues the merge at this column.
                for (int nextOffset = rowOffset + 1;
                    nextOffset < rows.Count
                    && rows[nextOffset].RowIndex == continuation
                    && grid.RowContinuesMergeAt(continuation, cell.StartColumn);
                    continuation = FirstPaintedRow(continuation + 1, ref context), nextOffset++)
                {
                    // For example, a 20pt head row, a 1pt gap and a 15pt continuing row give a
                    // merged height of 36pt.
                    mergedHeight += RowGap(nextOffset, ref context) + rowHeights[nextOffset];
                    // A single exact-height row anywhere in the span makes the whole span subject
                    // to clipping.
                    mergedRowexact |=
                        rows[nextOffset].Source.Properties.HeightRule
                        == TableRowHeightRule.Exact;
                }

                // This is false when the flowed rows end while the table's merge still continues,
                // so clipping waits until the span is complete.
                bool spanEnds =
                    continuation >= table.Rows.Count
                    || !grid.RowContinuesMergeAt(continuation, cell.StartColumn);
                // The 0.01pt tolerance keeps rounding noise from triggering a re-flow.
                bool grown = mergedHeight > cell.Bounds.Height + 0.01;
                double frameHeight = grown ? mergedHeight : cell.Bounds.Height;

                // A rotated head gets only the grown re-flow. Alignment offset and exact clipping
                // are skipped for it.
                if (TableCellTextFlow.IsRotated(cell.Cell.Properties))
                {
                    if (grown)
                    {
                        var grownBounds = cell.Bounds with { Height = frameHeight };
                        CellMargins margins = cell.Cell.Properties.Margins.Resolve(tableMargins);
                        updatedCells ??= rows[rowOffset].Cells.ToArray();
                        updatedCells[cellIndex] = TableFrameBuilder.FlowRotatedCell(
                            cell.Cell, cell.RowIndex, cell.StartColumn, cell.EndColumn,
                            grownBounds, cell.ContentX, cell.ContentWidth,
                            margins.Top, margins.Bottom,
                            env.Flow, env.Scratch, env.DefaultTabStop,
                            env.Options);
                    }

                    continue;
                }

                double factor = VerticalAlignFactor(
                    cell.Cell.Properties.VerticalAlignment);
                // A near-zero MergeContentHeight means no measured content, so no offset is
                // applied. For example, a 60pt frame holding 20pt of content bottom-aligned gives
                // a 40pt offset.
                bool extraSpace = factor > 0 && cell.MergeContentHeight > 0.01;
                double offset = extraSpace
                    ? Math.Max(0.0, factor * (frameHeight - cell.MergeContentHeight))
                    : 0;
                LayoutRect emittedBounds = cell.Bounds with { Height = frameHeight };
                IReadOnlyList<BlockFrame> emittedBlocks = cell.Blocks;
                if (offset > 0.01)
                {
                    double contentX = cell.ContentX;
                    double contentWidth = cell.ContentWidth;
                    // The content top is the cell top plus the cell's top margin, resolved against
                    // the table defaults.
                    double contentTop = cell.Bounds.Y
                        + cell.Cell.Properties.Margins.Resolve(tableMargins).Top;
                    // The float container and content scopes make the re-flow see the shifted
                    // content top, and both are disposed once Flow returns.
                    using (env.Scratch.PushCellFloatFrames(
                        CellContainerFrames.InFlow(
                            cellX: cell.Bounds.X,
                            cellWidth: cell.Bounds.Width,
                            contentX: contentX,
                            contentWidth: contentWidth,
                            contentTop: contentTop + offset)))
                    using (env.Scratch.PushCellContent())
                    {
                        emittedBlocks = env.Flow.Flow(
                            cell.Cell.Blocks, contentX, contentWidth,
                            contentTop + offset, env.DefaultTabStop, env.Options,
                            env.Scratch).Frames;
                    }

                    // Anchors recorded at the unshifted position move by the same offset so floats
                    // follow their paragraphs.
                    ShiftAnchorsForMergedCell(
                        fragmentAnchors, contentX, contentWidth,
                        contentTop, frameHeight, offset);
                }

                // A restart-cell child flowed against its head row box overflows a
                // hRule="exact" span's fixed height once the span is complete. Clip the
                // overflow to the span box (applied after grow/offset so the finished box
                // geometry is what gets measured), so a tall vMerge head cell cannot paint
                // on top of the rows below.
                bool exactOverflow = mergedRowexact
                    && spanEnds
                    && TableExactRowClip.Overflows(
                        emittedBlocks, emittedBounds);
                if (exactOverflow)
                {
                    emittedBlocks = TableExactRowClip.Stamp(
                        emittedBlocks, emittedBounds);
                    env.Ctx.AddDiagnosticOnce(new Model.Diagnostic(
                        "table-exact-row-content-clipped",
                        Model.DiagnosticSeverity.Info,
                        $"A w:vMerge=\"restart\" cell in a w:trHeight hRule=\"exact\" span (row {cell.RowIndex}) "
                        + $"flows more content than its {frameHeight:0.##}pt merged cell box holds; the overflow "
                        + "is clipped to the merged rectangle rather than growing the span or spilling onto the rows below, "
                        + "matching Word's \"Exactly\" row height.",
                        table.SourcePath));
                }

                // Only a cell that grew, moved or was clipped is written back into the copied cell
                // array.
                if (grown || offset > 0.01 || exactOverflow)
                {
                    updatedCells ??= rows[rowOffset].Cells.ToArray();
                    updatedCells[cellIndex] = cell with
                    {
                        Bounds = emittedBounds with { },
                        Blocks = emittedBlocks,
                    };
                }
            }

            if (updatedCells is not null)
            {
                materialized ??= rows.ToArray();
                materialized[rowOffset] = row with { Cells = updatedCells };
            }
        }

        // When no cell changed, the caller gets its own list back.
        return materialized ?? rows;
    }

    /// <summary>
    /// Only anchors whose ParagraphTop falls within the frame, with 0.01pt tolerance, are
    /// considered. Anchors in the cell's own content column get their line and paragraph tops
    /// shifted. Anchors in a container nested horizontally inside that column are translated as a
    /// whole.
    /// </summary>
    private static void ShiftAnchorsForMergedCell(
        List<AnchorPlacement>? anchors,
        double contentX,
        double contentWidth,
        double contentTop,
        double frameHeight,
        double offset)
    {
        if (anchors is null)
        {
            return;
        }

        for (int index = 0; index < anchors.Count; index++)
        {
            AnchorPlacement anchor = anchors[index];
            // Anchors with no container, or whose paragraph lies above or below this merged frame,
            // belong elsewhere and are left alone.
            if (anchor.Container is not { } container
                || anchor.ParagraphTop < contentTop - 0.01
                || anchor.ParagraphTop > contentTop + frameHeight + 0.01)
            {
                continue;
            }

            LayoutRect content = container.Content;
            if (Math.Abs(content.X - contentX) <= 0.01
                && Math.Abs(content.Width - contentWidth) <= 0.01)
            {
                anchors[index] = anchor with
                {
                    AnchorLine = anchor.AnchorLine with
                    {
                        Y = anchor.AnchorLine.Y + offset,
                    },
                    ParagraphTop = anchor.ParagraphTop + offset,
                    ParagraphBoxTop = anchor.ParagraphBoxTop + offset,
                };
                continue;
            }

            // An anchor of a nested container inside the merged cell moves with it.
            bool insideMergedCell = content.X >= contentX - 0.01
                && content.X + content.Width <= contentX + contentWidth + 0.01;
            if (insideMergedCell)
            {
                // A nested container's anchor moves through Translated, which shifts it as a unit
                // rather than only its line and paragraph tops.
                anchors[index] = anchor.Translated(offset);
            }
        }
    }

    /// <summary>
    /// Gap between consecutive flowed rows: the inter-row gridline strip plus twice the
    /// incoming row's <c>w:tblCellSpacing</c> (falling back to the table's).
    /// </summary>
    private static double RowGap(int j, ref MergeContext context)
    {
        // A row's own cell spacing overrides the table's. With 2pt spacing the gap is the gridline
        // strip plus 4pt.
        double gapAfter =
            context.Rows[j].Source.Properties.CellSpacing ?? context.TableCellSpacing;
        return TableBorderGeometry.InterRowGridlineStrip(
            context.Table, context.Rows[j - 1].Source, context.Rows[j].Source,
            context.Borders, context.TableMargins,
            gapAfter) + 2 * gapAfter;
    }

    /// <summary>
    /// The first row index at or after <paramref name="from"/> that is not fully hidden.
    /// </summary>
    private static int FirstPaintedRow(int from, ref MergeContext context)
    {
        // Hidden rows are skipped. Returning Table.Rows.Count signals that no painted row remains.
        while (from < context.Table.Rows.Count
            && HiddenParagraphFilter.IsRowFullyHidden(context.Table.Rows[from]))
        {
            from++;
        }

        return from;
    }

    /// <summary>
    /// LayoutKind.Auto lets the runtime choose the field order of this private bundle.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct MergeContext
    {
        public IReadOnlyList<RowFrame> Rows;
        public double TableCellSpacing;
        public TableModel Table;
        public TableBorderInsets Borders;
        public CellMargins TableMargins;
    }
}
