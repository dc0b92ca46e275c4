using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

internal static class TableFrameBuilder
{
    public static TableBorderInsets ResolveBorderInsets(TableModel table)
    {
        var borders = table.Properties.Borders;
        var top = BorderThickness(borders?.Top);
        var left = BorderThickness(borders?.Left);
        var bottom = BorderThickness(borders?.Bottom);
        var right = BorderThickness(borders?.Right);
        var insideH = BorderThickness(borders?.InsideHorizontal);
        var insideV = BorderThickness(borders?.InsideVertical);

        // The table bottom border is replaced by the largest effective bottom border of the last
        // row that lays out, so a thicker cell-level bottom side widens the reserved inset.
        var lastRow = TableBorderGeometry.LastLayingOutRow(table);
        if (lastRow != null)
        {
            bottom = TableBorderGeometry.MaxEffectiveBottomBorder(
                lastRow, TableBorderGeometry.RowBorders(table, lastRow)?.Bottom);
        }

        // With every side zero the default insets are returned rather than an all-zero instance.
        if (top == 0 && left == 0 && bottom == 0 && right == 0
            && insideH == 0 && insideV == 0)
            return default;

        return new TableBorderInsets(top, left, bottom, right, insideH, insideV);
    }

    /// <summary>
    /// Resolves the table's logical column widths and the shared grid offsets
    /// (the cumulative left edge of each column). An empty or zero-width table
    /// yields an empty geometry over the same grid index.
    /// </summary>
    public static ColumnGeometry ResolveColumns(TableModel table, double width, LayoutContext ctx,
        double? pctBaseWidth = null)
    {
        var grid = TableGridIndex.For(table);
        var resolved = TableColumnResolver.Resolve(table, grid, width, ctx, pctBaseWidth);
        // Zero columns or a non-positive width yield empty widths and offsets while still carrying
        // the grid index, so callers can test IsEmpty without rows failing to index the grid.
        if (resolved.ColumnWidths.Count == 0 || resolved.TableWidth <= 0)
            return new ColumnGeometry(Array.Empty<double>(), 0, Array.Empty<double>(), grid);

        // Offsets has one more entry than the columns: offsets[0] is 0 and the last entry is the
        // summed width, e.g. widths 100, 50 give offsets 0, 100, 150.
        var offsets = new double[resolved.ColumnWidths.Count + 1];
        for (var i = 0; i < resolved.ColumnWidths.Count; i++)
            offsets[i + 1] = offsets[i] + resolved.ColumnWidths[i];

        return new ColumnGeometry(resolved.ColumnWidths, resolved.TableWidth, offsets, grid)
        {
            CellSpacing = table.Properties.CellSpacing,
            OverbandOverflow = resolved.OverbandOverflow
        };
    }

    /// <summary>Effective line thickness the border reserves
    /// (<see cref="TableBorderGeometry.ReservedBorderThickness"/>). Still zero with no
    /// border.</summary>
    static double BorderThickness(TableBorder? border) =>
        TableBorderGeometry.ReservedBorderThickness(border);

    /// <summary>
    /// Resolved table body layout — the pure grid-and-width half of the table frame.
    /// Every logical column of the grid has a resolved width, so a cell spanning
    /// columns <c>[start, end]</c> is anchored at the shared grid <see cref="Offsets"/>.
    /// </summary>
    /// <param name="ColumnWidths">The resolved logical-column widths. Its count is the
    /// table's logical column count.</param>
    /// <param name="TableWidth">The table's resolved body width. Zero for an empty
    /// table.</param>
    /// <param name="Offsets">The grid offsets: the cumulative left edge of each
    /// logical column, length <c>ColumnWidths.Count + 1</c>. Shared coordinate
    /// system across every row.</param>
    /// <param name="Grid">Merge-grid analysis shared by row placement.</param>
    internal readonly record struct ColumnGeometry(
        IReadOnlyList<double> ColumnWidths,
        double TableWidth,
        double[] Offsets,
        TableGridIndex Grid)
    {
        public bool IsEmpty => ColumnWidths.Count == 0 || TableWidth <= 0;

        /// <summary>
        /// Table-wide cell spacing, the fallback for rows that set none.
        /// </summary>
        public double CellSpacing { get; init; }

        public bool OverbandOverflow { get; init; }

        public double? OverbandWalkLimit { get; init; }
    }

    public static TableFrame EmptyFrame(TableModel table, double x, double y) =>
        new(table, new LayoutRect(x, y, 0, 0), Array.Empty<double>(),
            Array.Empty<double>(), Array.Empty<RowFrame>());

    /// <summary>
    /// Layout environment one row needs, bundled so its per-row build calls stay readable.
    /// </summary>
    internal readonly record struct RowLayoutEnv(
        ColumnGeometry Geometry,
        double DefaultTabStop,
        LayoutOptions Options,
        IBlockFlow Flow,
        LayoutContext Ctx,
        LayoutContext Scratch,
        TableBorderInsets Borders)
    {
        /// <summary>
        /// Collects the footnote references the table's placed cell content produces
        /// while laying out, so a rebuild resolves the same local serials as the
        /// first run.
        /// </summary>
        public FootnoteReserver? Reserver { get; init; }

        /// <summary>
        /// Outer-margin reservation of a nested table; half of it is the
        /// <see cref="TableFrame.GridShift"/> applied to the fragment. Zero where the
        /// table is not nested in another table.
        /// </summary>
        public double OuterLeftReserve { get; init; }
    }

    public static (RowFrame Row, double Height, double ExcessTop, double ExcessBottom, IReadOnlyList<AnchorPlacement> Anchors) BuildRow(
        TableModel table, int rowIndex, double x, double rowY,
        in RowLayoutEnv env, double minRowHeight = 0,
        double leadingBorderReserve = 0)
    {
        var tableRow = table.Rows[rowIndex];
        var geometry = env.Geometry;
        var gridRow = geometry.Grid.Rows[rowIndex];
        // A fully hidden row is returned with zero height at rowY and no cells, so it neither
        // advances the table nor raises anchors.
        if (HiddenParagraphFilter.IsRowFullyHidden(tableRow))
        {
            // Fully-hidden row: no height and no anchors.
            return (new RowFrame(tableRow, rowIndex, new LayoutRect(x, rowY, geometry.TableWidth, 0),
                    Array.Empty<CellFrame>()), 0, 0, 0, Array.Empty<AnchorPlacement>());
        }
        var defaultMargins = table.Properties.CellMargins;
        // A row-level cell spacing overrides the table-wide spacing held in the geometry.
        var spacing = tableRow.Properties.CellSpacing ?? geometry.CellSpacing;
        var laidOut = new List<MeasuredCell>(gridRow.Cells.Count);
        var rowAnchors = new List<AnchorPlacement>();
        var heights = new TableRowHeightDemand(tableRow.Properties, env);
        var insets = TableBorderGeometry.RowInsets(table, tableRow, env.Borders);

        foreach (var gridCell in gridRow.Cells)
        {
            // Cells that another cell's merge covers take no box and charge no height in this row.
            if (!TableRowCells.LaysOut(geometry, rowIndex, gridCell)) continue;
            var cell = gridCell.Cell;
            var box = TableCellBoxResolver.Resolve(gridCell, tableRow, x, env, defaultMargins, spacing, insets);
            var margins = box.Margins;
            var cellY = rowY + margins.Top;
            var frames = CellContainerFrames.InFlow(box.CellX, box.CellWidth, box.ContentX, box.ContentWidth, cellY);

            // w:textDirection: a rotated cell is not flowed here; its content is
            // laid out later against the row's final height.
            var cellAnchors = new List<AnchorPlacement>();
            var rotated = TableCellTextFlow.IsRotated(cell.Properties);
            IReadOnlyList<BlockFrame> content;
            double contentHeight;
            if (rotated)
            {
                content = Array.Empty<BlockFrame>();
                contentHeight = 0;
            }
            else
            {
                // The float sink, float frames and content scopes are disposed at the end of this
                // block, so floats raised by the cell are collected into cellAnchors and the
                // scopes do not leak into the next cell.
                using var _ = env.Ctx.PushFloatSink(cellAnchors);
                using var frameScope = env.Ctx.PushCellFloatFrames(frames);
                using var contentScope = env.Ctx.PushCellContent();
                (content, contentHeight) = env.Flow.Flow(cell.Blocks, box.ContentX, box.ContentWidth, cellY, env.DefaultTabStop, env.Options, env.Ctx);
            }
            // A cell with w:hideMark does not charge its trailing paragraph mark
            // to the row height.
            var trailingHiddenMark = cell.Properties.HideMark
                ? TableRowHeightMetrics.TrailingMarkerCharge(content, cellY, contentHeight)
                : 0d;
            // An empty cell still reserves a body line unless its mark is hidden.
            var measuredHeight = contentHeight > 1e-6
                ? Math.Max(0, contentHeight - trailingHiddenMark)
                : cell.Properties.HideMark ? 0d : 13.5;
            // Wrap-around floor: a float inside the cell can push content below the
            // stacked height, so the row sizes to the wrapped position.
            var wrapFloor = CellFloatWrap.WrapFloor(cellAnchors, env.Ctx, frames);
            if (wrapFloor is { } floorY)
                measuredHeight = Math.Max(measuredHeight, floorY - cellY);
            // A hidden-mark cell with no measurable content does not hold the row open.
            var floorHides = cell.Properties.HideMark && measuredHeight <= 1e-6;
            // Cell height includes both margins, e.g. 20pt of content with 5pt top and bottom
            // margins charges 30pt.
            var cellHeight = measuredHeight + margins.Top + margins.Bottom;
            var startsMerge = cell.Properties.VerticalMerge == VerticalMerge.Restart;
            // A cell that starts a vertical merge, or is rotated, is not charged as a direct
            // height demand; a merge start's height is kept as its resting height for extending
            // over later rows.
            heights.Charge(cellHeight, margins.Top, margins.Bottom, floorHides,
                !startsMerge && !rotated);
            laidOut.Add(new MeasuredCell(box.Start, box.End, box.CellX, box.CellWidth, box.ContentX, box.ContentWidth,
                cellY, contentHeight, margins.Top, margins.Bottom,
                cell, content,
                MergeContentHeight: startsMerge && !rotated ? cellHeight : 0,
                Anchors: cellAnchors) { IsRotated = rotated });
        }

        // Row height is resolved only after every cell is measured, since min height, the leading
        // border reserve and the insets must be weighed against all cells together.
        var (rowHeight, excessTopInset, excessBottomInset) = heights.Resolve(leadingBorderReserve, minRowHeight, laidOut);

        // Cells are placed against the final row height, which is when rotated cells are flowed
        // and their anchors go to rowAnchors.
        var placement = new TableRowPlacement(table, rowIndex, rowY, rowHeight, rowAnchors, env);
        var cells = new CellFrame[laidOut.Count];
        for (var i = 0; i < laidOut.Count; i++)
        {
            cells[i] = placement.Place(laidOut[i]);
        }

        return (new RowFrame(tableRow, rowIndex, new LayoutRect(x, rowY, env.Geometry.TableWidth, rowHeight), cells)
            { LeadingBorderReserve = leadingBorderReserve },
            rowHeight, excessTopInset, excessBottomInset, rowAnchors);
    }

    /// <summary>
    /// One row laid out against the page's remaining height: each cell's fragmenter
    /// advances as far as the space allows, so a tall row splits across pages.
    /// Covered cells whose merge is carried over from a previous page adopt that
    /// carry by host cell index. Returns the row frame, its height, its content
    /// height, whether every cell finished, whether an unfinished carry placed no
    /// content, and the fragmenters in cell order for the next page.
    /// </summary>
    public static (RowFrame Row, double Height, double ContentHeight, bool Finished, bool Stalled, CellFragmenter[] Cells, IReadOnlyList<AnchorPlacement> Anchors) BuildRowFragment(
        TableModel table, int rowIndex, double x, double rowY,
        double availableHeight,
        CellFragmenter[]? resume, bool forceFirst, in RowLayoutEnv env,
        double leadingBorderReserve = 0,
        IReadOnlyList<MergedCellCarry.AdoptedMerge>? adoptedMerges = null)
    {
        var tableRow = table.Rows[rowIndex];
        var geometry = env.Geometry;
        var gridRow = geometry.Grid.Rows[rowIndex];
        var defaultMargins = table.Properties.CellMargins;
        var spacing = tableRow.Properties.CellSpacing ?? geometry.CellSpacing;
        var cells = new List<FragmentCell>(gridRow.Cells.Count);
        List<(CellFragmenter Fragmenter, double MinHeight, double ContentExtent)>? adopted = null;
        var rowAnchors = new List<AnchorPlacement>();
        var resumeIndex = 0;
        var insets = TableBorderGeometry.RowInsets(table, tableRow, env.Borders);
        foreach (var gridCell in gridRow.Cells)
        {
            CellFragmenter? resumed = null;
            if (resume != null)
            {
                // Resume lists can skip cells, so match by cell index rather
                // than assuming a lock-step walk.
                while (resumeIndex < resume.Length
                       && resume[resumeIndex].CellIndex < gridCell.CellIndex)
                    resumeIndex++;
                if (resumeIndex < resume.Length
                    && resume[resumeIndex].CellIndex == gridCell.CellIndex)
                    resumed = resume[resumeIndex++];
            }

            bool adoptedCell = false;
            if (!TableRowCells.LaysOut(geometry, rowIndex, gridCell))
            {
                // Adoption is searched by host cell identity, so a shifted
                // ordering cannot pair a carry with the wrong cell.
                if (FindAdoptedMerge(adoptedMerges, gridCell.CellIndex) is { } adopt)
                {
                    var hostBox = TableCellBoxResolver.Resolve(gridCell, tableRow, x, env, defaultMargins, spacing, insets);
                    // The carry's content extent on this page is measured from the row top; a
                    // carry ending at or above this row contributes no height.
                    var adoptContent = adopt.ContentBottom - rowY;
                    // 0.01pt epsilon: sub-hairline wobble of the carry's end must
                    // not count as content on this page.
                    var adoptOverflow = adoptContent > 0.01;
                    adopted ??= new();
                    // The adopted carry's minimum row height adds the host cell's bottom margin to
                    // its content extent, so a carry ending 40pt below the row top with a 5pt
                    // bottom margin asks for 45pt.
                    adopted.Add((adopt.Fragmenter,
                        adoptOverflow ? adoptContent + hostBox.Margins.Bottom : 0,
                        adoptOverflow ? adoptContent : 0));
                    continue;
                }
                // Cells that are not laid out here are skipped unless they are a resumed
                // vertical-merge continuation that is not zeroed; only that case flows with the
                // resumed fragmenter's cell instead of the grid cell.
                if (resumed == null || !geometry.Grid.IsMergedContinuation(rowIndex, gridCell.CellIndex)
                    || TableRowCells.IsZeroed(geometry, gridCell))
                    continue;
                // A resumed merged continuation flows its resumed state like any cell.
                adoptedCell = true;
            }

            var cell = adoptedCell ? resumed!.Cell : gridCell.Cell;
            var box = TableCellBoxResolver.Resolve(gridCell, tableRow, x, env, defaultMargins, spacing, insets);
            var margins = box.Margins;
            var fragmenter = resumed ?? new CellFragmenter(
                cell, env.DefaultTabStop, env.Options, env.Flow, env.Ctx)
                { CellIndex = gridCell.CellIndex };
            // Space left for content once the cell's own top and bottom margins are taken from the
            // page's remaining height; it can be negative when the margins alone do not fit.
            var measurableHeight = availableHeight - margins.Top - margins.Bottom;

            // A rotated cell is not advanced on this page; it keeps its box and fragmenter so it
            // can be flowed against the final row height when placed.
            if (TableCellTextFlow.IsRotated(cell.Properties))
            {
                cells.Add(new FragmentCell(box.Start, box.End,
                    box.CellX, box.CellWidth, 0, 0, cell, Array.Empty<BlockFrame>(), fragmenter)
                    { Rotated = box });
                continue;
            }

            IReadOnlyList<BlockFrame> flowed;
            double consumed;
            IReadOnlyList<AnchorPlacement> anchors;
            using (env.Ctx.PushCellFloatFrames(CellContainerFrames.InFlow(
                box.CellX, box.CellWidth, box.ContentX, box.ContentWidth, rowY + margins.Top)))
            using (env.Ctx.PushCellContent())
                (flowed, consumed, anchors) =
                    fragmenter.Advance(box.ContentX, box.ContentWidth, rowY + margins.Top,
                        measurableHeight, forceFirst, env.Reserver, env.Ctx);
            var container = new CellContainerFrames(
                new LayoutRect(box.ContentX, rowY + margins.Top,
                    box.ContentWidth, consumed),
                new LayoutRect(box.CellX, rowY, box.CellWidth,
                    consumed + margins.Top + margins.Bottom));
            // Anchors raised while advancing are re-based onto this cell's content and cell
            // rectangles on this page.
            foreach (var anchor in anchors)
                rowAnchors.Add(anchor.WithContainer(container));
            cells.Add(new FragmentCell(box.Start, box.End, box.CellX, box.CellWidth,
                consumed + margins.Top + margins.Bottom, consumed, cell, flowed, fragmenter));
        }

        // Row height, content height and the finished and stalled flags come from the flowed cells
        // only; adopted carries are folded in after.
        var (rowHeight, contentHeight, finished, stalled) = FragmentCell.Extent(cells);
        if (adopted != null)
        {
            foreach (var (carry, carryMinHeight, carryContent) in adopted)
            {
                rowHeight = Math.Max(rowHeight, carryMinHeight);
                contentHeight = Math.Max(contentHeight, carryContent);
                if (!carry.Exhausted)
                {
                    // An unfinished carried merge is unfinished row content.
                    finished = false;
                    // A carry that is unfinished yet placed no content beyond the epsilon marks
                    // the row as stalled, letting the caller see that this page made no progress
                    // on it.
                    if (carryContent <= 0.01)
                        stalled = true;
                }
            }
        }

        var cellFrames = new CellFrame[cells.Count];
        var fragmenters = new List<CellFragmenter>(cells.Count + (adopted?.Count ?? 0));
        for (var i = 0; i < cells.Count; i++)
        {
            var fragment = cells[i];
            fragmenters.Add(fragment.Fragmenter);
            cellFrames[i] = fragment.Place(rowIndex,
                new LayoutRect(fragment.CellX, rowY, fragment.CellWidth, rowHeight), forceFirst, env);
        }
        if (adopted != null)
        {
            foreach (var (carry, _, _) in adopted)
                fragmenters.Add(carry);
            // Adopted carries are appended after the placed cells, so the list is re-sorted by
            // cell index to keep the ascending order the resume walk on the next page relies on.
            fragmenters.Sort((a, b) => a.CellIndex.CompareTo(b.CellIndex));
        }

        return (new RowFrame(tableRow, rowIndex, new LayoutRect(x, rowY, geometry.TableWidth, rowHeight), cellFrames)
            { LeadingBorderReserve = leadingBorderReserve },
            rowHeight, contentHeight, finished, stalled, fragmenters.ToArray(), rowAnchors);
    }

    /// <summary>
    /// Returns the first carry whose host cell index matches, or null when there is none or no list
    /// was given.
    /// </summary>
    static MergedCellCarry.AdoptedMerge? FindAdoptedMerge(
        IReadOnlyList<MergedCellCarry.AdoptedMerge>? merges, int cellIndex)
    {
        if (merges == null) return null;
        foreach (var merge in merges)
            if (merge.HostCellIndex == cellIndex) return merge;
        return null;
    }

    public static TableFrame BuildFragment(
        TableModel table, double x, double y,
        ColumnGeometry geometry, IReadOnlyList<RowFrame> rows, IReadOnlyList<double> rowHeights,
        int fragmentIndex, bool isFirst, bool isFinal,
        in TableBorderInsets borders, double totalHeight,
        in RowLayoutEnv env,
        List<AnchorPlacement>? fragmentAnchors = null)
    {
        // Merged cells are extended over the fragment's row heights before the
        // frame is built; fragment anchors are re-placed against their host cells
        // and appended to the list the caller passes in.
        rows = TableVerticalMerge.ExtendVerticalMerges(
            table, rows, rowHeights, geometry.Grid, borders, geometry.CellSpacing,
            table.Properties.CellMargins, env, fragmentAnchors);
        return new TableFrame(table, new LayoutRect(x, y, geometry.TableWidth, totalHeight), geometry.ColumnWidths, rowHeights, rows)
        {
            FragmentIndex = fragmentIndex,
            IsFirstFragment = isFirst,
            IsFinalFragment = isFinal,
            BorderInsets = borders,
            GridShift = env.OuterLeftReserve / 2
        };
    }

    /// <summary>
    /// Flows a rotated cell's content in its local frame, then stamps the frames
    /// rotated into the cell bounds. Anchors the content raises are not kept.
    /// </summary>
    internal static CellFrame FlowRotatedCell(Model.TableCell cell, int rowIndex, int start, int end,
        in LayoutRect cellBounds, double contentX, double contentWidth,
        double marginTop, double marginBottom, IBlockFlow flow, LayoutContext ctx,
        double defaultTabStop, LayoutOptions options)
    {
        var direction = cell.Properties.TextDirection;
        var (localX, localFlow, localWidth) = TableCellTextFlow.LocalFrame(
            direction, cellBounds, contentX, contentWidth, marginTop, marginBottom);
        IReadOnlyList<BlockFrame> frames;
        var anchors = new List<AnchorPlacement>();
        // Floats raised by rotated content go into a local list that is dropped, and no cell float
        // frames are pushed, so the rotated flow wraps around nothing.
        using (ctx.PushFloatSink(anchors))
        using (ctx.PushCellFloatFrames(null))
        using (ctx.PushCellContent())
            (frames, _) = flow.Flow(cell.Blocks, localX, localWidth, localFlow, defaultTabStop, options, ctx);
        // Vertical alignment is applied along the content width, since rotation turns the cell's
        // horizontal extent into the flow's stacking axis.
        var stackOffset = TableCellTextFlow.StackOffset(cell.Properties.VerticalAlignment, contentWidth,
            TableCellTextFlow.StackExtent(frames, localFlow));
        var rotation = TableCellTextFlow.Rotation(direction, localX, localFlow, stackOffset);
        return new CellFrame(rowIndex, start, end, cellBounds, cell,
            TableCellTextFlow.Stamp(frames, cellBounds, rotation))
            { ContentX = contentX, ContentWidth = contentWidth };
    }

    /// <summary>
    /// Collects the footnote references carried by the row's cells that are not
    /// absorbed, with hidden paragraphs removed.
    /// </summary>
    public static IReadOnlyList<(int Position, int CellIndex)> CollectRowFootnoteRefs(int rowIndex, in ColumnGeometry geometry)
    {
        var gridRow = geometry.Grid.Rows[rowIndex];
        List<(int Position, int CellIndex)>? refs = null;
        foreach (var gridCell in gridRow.Cells)
        {
            // Absorbed cells are skipped so a merged cell's footnotes are collected only once,
            // from the cell that hosts them.
            if (TableRowCells.IsAbsorbed(geometry, rowIndex, gridCell)) continue;
            TableFootnoteRefs.Collect(HiddenParagraphFilter.Remove(gridCell.Cell.Blocks), ref refs);
        }
        // An empty list is returned rather than null when no footnote reference is found.
        return refs ?? (IReadOnlyList<(int Position, int CellIndex)>)new List<(int Position, int CellIndex)>();
    }

    /// <summary>
    /// Reserve for a row's own top border: the largest resolved top side over the
    /// cells the row does not absorb, each resolved against
    /// <paramref name="reservedTop"/>. A row with no such cell keeps
    /// <paramref name="reservedTop"/>.
    /// </summary>
    public static double LeadingTopBorderReserve(TableModel table, int rowIndex,
        in ColumnGeometry geometry, double reservedTop)
    {
        var gridRow = geometry.Grid.Rows[rowIndex];
        double reserve = 0;
        var laidOut = false;
        foreach (var cell in gridRow.Cells)
        {
            // Absorbed cells take no part in the reserve; if every cell is absorbed, reservedTop
            // is returned unchanged instead of 0.
            if (TableRowCells.IsAbsorbed(geometry, rowIndex, cell)) continue;
            laidOut = true;
            reserve = Math.Max(reserve, TableBorderGeometry.ResolvedSide(
                (cell.Cell.Properties.CellBorders)?.Top, reservedTop));
        }
        return laidOut ? reserve : reservedTop;
    }
}
