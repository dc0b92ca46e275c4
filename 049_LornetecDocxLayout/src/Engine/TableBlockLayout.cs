using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Lays out one table, splitting between rows when it doesn't fit.
/// </summary>
internal sealed class TableBlockLayout : IBlockLayout
{
    private readonly TableModel _table;
    private readonly double _defaultTabStop;
    private readonly LayoutOptions _options;
    private readonly IBlockFlow _flow;
    private readonly int _startRow;
    private readonly int _fragmentIndex;
    private readonly CellFragmenter[]? _resumeRow;
    private readonly bool _allowRowSplitting;

    /// <param name="allowRowSplitting">
    /// <c>true</c> (default) and a too-big row is fragmented cell-by-cell so its
    /// content continues on later pages. <c>false</c> and an over-tall row is
    /// moved to the next page placed at its natural height - it may overflow,
    /// but its content is kept whole.
    /// </param>
    public TableBlockLayout(TableModel table, double defaultTabStop, LayoutOptions options,
        IBlockFlow flow, int startRow = 0, int fragmentIndex = 0,
        CellFragmenter[]? resumeRow = null, bool allowRowSplitting = true)
    {
        _table = table;
        _defaultTabStop = defaultTabStop;
        _options = options;
        _flow = flow;
        _startRow = startRow;
        _fragmentIndex = fragmentIndex;
        _resumeRow = resumeRow;
        _allowRowSplitting = allowRowSplitting;
    }

    /// <summary>
    /// Lays out a table in full at a fixed origin with unbounded height, as
    /// needed for a table in a floating text frame. Returns the frame together
    /// with the floating anchors placed inside the table.
    /// </summary>
    public static (TableFrame Frame, IReadOnlyList<AnchorPlacement> Anchors) MeasureWhole(
        TableModel table, double x, double y, double width,
        double defaultTabStop, LayoutOptions options, IBlockFlow flow, LayoutContext ctx,
        FootnoteReserver? reserver = null)
    {
        // No row splitting, so every row keeps its natural height.
        var block = new TableBlockLayout(table, defaultTabStop, options, flow,
            startRow: 0, fragmentIndex: 0, resumeRow: null, allowRowSplitting: false);
        var placement = BlockPlacement.Unpaginated with { Footnotes = reserver };
        var result = block.LayOut(x, width, y, double.PositiveInfinity,
            placement, ctx);
        // Every row fits when the height is unbounded and splitting is off; the fallback covers a
        // result that has no table frame.
        return ((result.Frame as TableFrame) ?? TableFrameBuilder.EmptyFrame(table, x, y),
            result.Anchors);
    }

    /// <summary>
    /// Lays out one floating-table fragment from <paramref name="y"/> and hands
    /// back the frame, its anchors and the continuation in one call.
    /// <paramref name="availableHeight"/> bounds the fragment's height, so a
    /// floating table taller than the region cuts at the region's edge.
    /// Returns <c>null</c> for the continuation when the table's content is all
    /// consumed within the given height.
    /// </summary>
    public static (TableFrame Frame, IReadOnlyList<AnchorPlacement> Anchors, TableBlockLayout? Continuation)
        MeasureFloatFragment(
        TableModel table, double x, double y, double width, double availableHeight,
        double defaultTabStop, LayoutOptions options, IBlockFlow flow, LayoutContext ctx,
        FootnoteReserver? reserver = null)
    {
        var block = new TableBlockLayout(table, defaultTabStop, options, flow,
            startRow: 0, fragmentIndex: 0, resumeRow: null, allowRowSplitting: true);
        return block.LayOutFloatRows(x, y, width, availableHeight, ctx, reserver);
    }

    /// <summary>
    /// Instance half of <see cref="MeasureFloatFragment"/>; also used to lay out
    /// the continuation of a floating table.
    /// </summary>
    internal (TableFrame Frame, IReadOnlyList<AnchorPlacement> Anchors, TableBlockLayout? Continuation)
        LayOutFloatRows(double x, double y, double width, double availableHeight,
            LayoutContext ctx, FootnoteReserver? reserver)
    {
        var placement = BlockPlacement.Unpaginated with { Footnotes = reserver };
        var result = LayOut(x, width, y, availableHeight, placement, ctx);
        return ((result.Frame as TableFrame) ?? TableFrameBuilder.EmptyFrame(_table, x, y),
            result.Anchors,
            result.Continuation as TableBlockLayout);
    }

    /// <inheritdoc />
    public FragmentResult LayOut(LayoutBand band, double availableHeight,
        BlockPlacement placement, LayoutContext ctx)
    {
        var fit = TableGridPlacement.FitToBand(_table, band, ctx);
        return LayOut(fit.X, fit.Width, band.Y, availableHeight, placement, ctx,
            fit.Justification, band.Width, fit.PctBaseWidth, fit.LegacyTopLevel);
    }

    // `pctBaseWidth` makes a percentage-width table resolve against the width
    // handed down by the band; `bandWidth` is the band's width, used for the
    // justification shift.
    private FragmentResult LayOut(double x, double availWidth, double y, double availHeight,
        BlockPlacement placement, LayoutContext ctx,
        TableJustification justification = TableJustification.Left,
        double bandWidth = 0, double? pctBaseWidth = null, bool legacyTopLevel = false)
    {
        var geometry = TableFrameBuilder.ResolveColumns(_table, availWidth, ctx, pctBaseWidth);
        // If there are no resolvable columns, or the start row is past the end, the result is an
        // empty, complete fragment of height zero.
        if (geometry.IsEmpty || _startRow >= _table.Rows.Count)
            return FragmentResult.Complete(TableFrameBuilder.EmptyFrame(_table, x, y), 0, y);

        var borders = TableFrameBuilder.ResolveBorderInsets(_table);
        double outerLeft = TableBorderGeometry.LeadingCellResolvedLeft(_table, in borders);
        double outerRight = TableBorderGeometry.TrailingCellResolvedRight(_table, in borders);

        // Justification centres or right-aligns the table in its band: the origin
        // shifts by the unused width.
        double slack = bandWidth - geometry.TableWidth;
        x += TableGridPlacement.OriginShift(_table, justification, legacyTopLevel,
            slack, outerLeft, outerRight);

        // A table wider than its band inside a floating cell page gets a walk
        // limit for the autofit pass.
        if (geometry.OverbandOverflow
            && ctx.CellFloatPage is { } overbandPage)
        {
            geometry = geometry with
            {
                OverbandWalkLimit = OverbandAutofit.WalkLimit(
                    overbandPage, x + outerLeft / 2)
            };
        }

        // Rows reserve footnote space only when the document has footnotes.
        FootnoteReserver? reserver = placement.Footnotes;
        // Footnote references are not collected at all when the document has no footnotes.
        FootnoteReserver? rowRefs = reserver != null && ctx.Document.Footnotes.Count > 0 ? reserver : null;

        var scratch = ctx.CreateScratch();

        var rowEnv = new TableFrameBuilder.RowLayoutEnv(geometry, _defaultTabStop, _options,
            _flow, ctx, scratch, borders)
        { Reserver = rowRefs, OuterLeftReserve = outerLeft };

        var reserves = new RowBoundaryReserves(_table, geometry, borders);
        var vmerge = new VerticalMergeSpans(geometry.Grid, _table);
        var state = new TableFragmentProgress(_table, x, y, rowEnv, vmerge, rowRefs);

        // Footnote area already reserved when the fragment starts; any growth
        // beyond it shrinks the room left for rows.
        double headerBandHeight = rowRefs?.AreaHeight ?? 0;
        var repeatedHeader = new RepeatedHeaderRows(_table, ctx);
        int headerCount = repeatedHeader.Count;
        // Continuation pages: re-emit the repeated header rows at the top.
        if (headerCount > 0 && _startRow >= headerCount)
        {
            repeatedHeader.PlaceInto(state, reserves, availHeight);
        }

        int nextUnplacedRow = _table.Rows.Count;
        CellFragmenter[]? nextResumeRow = null;
        // The keep chain tracks runs of rows marked to stay with the next one, so that a break
        // inside a run pulls the whole run onto the next page.
        var keepChain = RowKeepChain.For(_table, _options, _allowRowSplitting, availHeight, ctx);

        for (int r = _startRow; r < _table.Rows.Count; r++)
        {
            var tr = _table.Rows[r];
            if (HiddenParagraphFilter.IsRowFullyHidden(tr)) continue;
            // Only the first row of a continuation can resume from saved cell fragmenters; every
            // later row starts fresh, so the whole-row and merged-cell paths are skipped just for
            // that resumed row.
            bool fragmenting = r == _startRow && _resumeRow != null;
            // A row that must start a page ends the fragment before it, or
            // defers the whole table when the page already has content.
            if (keepChain.ConsultsRowBreaks && !fragmenting && keepChain.ForcesPageStart(r))
            {
                // When a row must start a page and this fragment already has body rows, the
                // fragment ends before that row. When the page has other content but no rows of
                // this table yet, the whole table waits.
                if (state.PlacedBodyRows > 0)
                {
                    nextUnplacedRow = r;
                    break;
                }
                if (placement.PageHasContent)
                    return FragmentResult.Empty;
            }

            double gap = reserves.LeadingGap(r, state.LastPlacedRow);
            // effHeaderBand is the footnote area that has grown since this fragment began, not the
            // whole area. Area already reserved at the start was counted in availHeight by the
            // caller; for example, 40 at start and 55 now takes only 15 from the room for rows.
            double effHeaderBand = (rowRefs?.AreaHeight ?? 0) - headerBandHeight;
            double rowBottomReserve = reserves.BottomReserve(r);
            // Space a row fragment may use from its own top: what is left after placed rows, the
            // gap above this row, new footnote growth and the bottom border reserve. cutY further
            // down is this same value measured from the page.
            double relBandSpace = availHeight - state.Consumed - gap - effHeaderBand - rowBottomReserve;

            bool canSplitRow = !tr.Properties.CantSplit && _allowRowSplitting;

            if (!fragmenting)
            {
                // Whole-row measure: place the row as is when it fits.
                var (wholeRow, wholeRowH, declaredMinHeight, declaredFullHeight, wholeAnchors) =
                    state.MeasureWholeRow(r, gap, reserves.LeadingBorder(r, state.LastPlacedRow));

                IReadOnlyList<(int Label, int DefaultPriority)> rowFootnotes = rowRefs?.NewRefs(
                    TableFrameBuilder.CollectRowFootnoteRefs(r, in geometry))
                    ?? Array.Empty<(int Label, int DefaultPriority)>();
                double rowDelta = rowRefs?.PeekDelta(rowFootnotes) ?? 0;

                // The 0.01 tolerance absorbs floating-point drift in summed heights, so a row that
                // fills the space exactly is not pushed to the next page; the same slack is used
                // in every fit test below.
                if (state.Consumed + gap + wholeRowH + rowDelta + rowBottomReserve <= availHeight - effHeaderBand + 0.01)
                {
                    if (keepChain.ConsultsRowBreaks && keepChain.KeepsWithNext(r))
                        keepChain.OpenIfClosed(r, state);
                    else
                        keepChain.Close();
                    state.PlaceBodyRow(r, wholeRow, wholeRowH, gap, wholeAnchors);
                    rowRefs?.Commit(rowFootnotes, rowDelta);
                    continue;
                }

                if (keepChain.IsOpen && keepChain.KeepsWithNext(r))
                {
                    var won = RetreatKeepChain();
                    if (won == RowKeepChain.KeepRetreat.DeferTable)
                        return FragmentResult.Empty;
                    if (won == RowKeepChain.KeepRetreat.EndFragmentAtChainStart)
                        break;
                }

                // Rows with a declared height stay whole when that height
                // fits, or move on when it cannot fit below other content.
                var heightRule = tr.Properties.HeightRule;
                bool hasDeclaredHeight = heightRule is TableRowHeightRule.AtLeast or TableRowHeightRule.Exact;
                bool fitsDeclared = hasDeclaredHeight
                    && state.Consumed + gap + declaredMinHeight + rowBottomReserve <= availHeight - effHeaderBand + 0.01;
                // overrunsDeclared needs something already above the row, either on this fragment
                // or on the page, so a declared-height row that is too tall even at the top of a
                // fresh page falls through to splitting instead of looping from page to page.
                bool overrunsDeclared = hasDeclaredHeight
                    && state.Consumed + gap + declaredFullHeight + rowBottomReserve > availHeight - effHeaderBand + 0.01
                    && (state.PlacedBodyRows > 0 || placement.PageHasContent);

                // Keeping a row whole needs an open keep chain to be given up first, and the rows
                // before it must end the fragment. Only with nothing above the row on the page is
                // it placed at its natural height and allowed to overflow.
                if (!canSplitRow || fitsDeclared || overrunsDeclared)
                {
                    if (keepChain.IsOpen)
                    {
                        var won = RetreatKeepChain();
                        if (won == RowKeepChain.KeepRetreat.DeferTable)
                            return FragmentResult.Empty;
                        if (won == RowKeepChain.KeepRetreat.EndFragmentAtChainStart)
                            break;
                    }
                    if (state.PlacedBodyRows > 0)
                    {
                        nextUnplacedRow = r;
                        break;
                    }
                    if (placement.PageHasContent)
                        return FragmentResult.Empty;
                    // Fresh page and still too tall: placed whole at its
                    // natural height.
                    state.PlaceBodyRow(r, wholeRow, wholeRowH, gap, wholeAnchors);
                    rowRefs?.Commit(rowFootnotes, rowDelta);
                    // The over-tall row has been placed whole, so the next fragment starts at the
                    // row after it.
                    nextUnplacedRow = r + 1;
                    break;
                }
            }

            // The row is split: cut it at the bottom of the available space.
            bool firstOnPage = state.PlacedBodyRows == 0 && !placement.PageHasContent;
            // A checkpoint taken before the split, so footnote space claimed while cutting the row
            // can be given back if the row is moved to the next page.
            FootnoteReserver.Checkpoint footnoteCheckpoint = rowRefs?.Capture() ?? default;
            double cutY = state.Y + gap + relBandSpace;
            List<MergedCellCarry.AdoptedMerge>? adoptedMerges = null;
            List<(MergedCellCarry.OpenRestart Restart, IReadOnlyList<BlockFrame> Blocks)>? trimmedRestarts = null;
            if (!fragmenting)
            {
                // Vertically merged cells opened in earlier rows whose content
                // runs past the cut are cut too and carried on by this row.
                foreach (var restart in MergedCellCarry.OpenRestartsReaching(state.Rows, geometry.Grid, _table, r, _startRow))
                {
                    // A merged cell whose content already ends above the cut needs no carry into
                    // this row.
                    if (MergedCellCarry.ContentBottom(restart.Cell) <= cutY + 0.01)
                        continue;
                    var margins = _table.Properties.CellMargins;
                    var (fragmenter, keptBlocks, carriedHeight) = MergedCellCarry.Cut(
                        restart.Cell, restart.HostCellIndex, cutY, in margins, in rowEnv);
                    (adoptedMerges ??= new()).Add(
                        new MergedCellCarry.AdoptedMerge(restart.HostCellIndex, fragmenter, carriedHeight));
                    (trimmedRestarts ??= new()).Add((restart, keptBlocks));
                }
            }

            var (rowFragment, fragmentHeight, contentHeight, rowComplete, contentDeferred, resumeCells, fragmentAnchors) =
                TableFrameBuilder.BuildRowFragment(_table, r, x, state.Y + gap, relBandSpace,
                    fragmenting ? _resumeRow : null, firstOnPage, in rowEnv,
                    reserves.LeadingBorder(r, state.LastPlacedRow), adoptedMerges);
            // Row content that BuildRowFragment reports as deferred counts as "nothing fitted"
            // only on a row's first fragment; a resumed row that defers again is still placed
            // here, so the loop cannot stall on the same row.
            bool deferredHere = contentDeferred && !fragmenting;

            if (keepChain.IsOpen && !rowComplete
                && !RowKeepChain.FragmentSatisfiesKeep(rowFragment))
            {
                var won = RetreatKeepChain();
                if (won == RowKeepChain.KeepRetreat.DeferTable)
                    return FragmentResult.Empty;
                if (won == RowKeepChain.KeepRetreat.EndFragmentAtChainStart)
                    break;
            }

            // Nothing of the row fitted here: move it to the next page when
            // something else already holds this one.
            if ((contentHeight <= 0.01 || deferredHere) && !rowComplete)
            {
                if (keepChain.IsOpen)
                {
                    var won = RetreatKeepChain();
                    if (won == RowKeepChain.KeepRetreat.DeferTable)
                        return FragmentResult.Empty;
                    if (won == RowKeepChain.KeepRetreat.EndFragmentAtChainStart)
                        break;
                }
                if (state.PlacedBodyRows > 0)
                {
                    rowRefs?.Restore(footnoteCheckpoint);
                    nextUnplacedRow = r;
                    break;
                }
                if (placement.PageHasContent)
                {
                    rowRefs?.Restore(footnoteCheckpoint);
                    return FragmentResult.Empty;
                }
            }

            keepChain.Close();
            state.PlaceRowFragment(rowFragment, fragmentHeight, gap, fragmentAnchors);
            // Each trimmed restart lines up by index with its adopted merge, because both lists
            // are appended together in the loop above. Kept blocks replace the earlier cell's
            // content only while its fragmenter still has content left; an exhausted one means
            // everything fitted, so the cell keeps all its blocks.
            if (trimmedRestarts != null)
            {
                for (int i = 0; i < trimmedRestarts.Count; i++)
                {
                    var (restart, keptBlocks) = trimmedRestarts[i];
                    // adoptedMerges is non-null here whenever trimmedRestarts is non-null, because
                    // they are filled as a pair.
                    if (!adoptedMerges![i].Fragmenter.Exhausted)
                        state.ReplaceCellBlocks(restart.PlacedIndex, restart.CellSlot, keptBlocks);
                }
            }

            if (!rowComplete)
            {
                nextUnplacedRow = r;
                nextResumeRow = resumeCells;
                break;
            }
        }

        // The fragment ends between rows: merged cells still running past the
        // fragment's bottom are cut there and resume on the next fragment.
        if (nextUnplacedRow < _table.Rows.Count && nextResumeRow == null)
        {
            var lastRow = state.LastPlacedRow;
            if (lastRow is not null)
            {
                // The same bottom that the row-fit test uses: page space minus footnote growth
                // since the start minus the bottom border reserve of the last placed row.
                double bottomLimit = y + availHeight - ((rowRefs?.AreaHeight ?? 0) - headerBandHeight)
                    - reserves.BottomReserve(lastRow.RowIndex);
                List<CellFragmenter>? carried = null;
                foreach (var restart in MergedCellCarry.OpenRestartsReaching(state.Rows, geometry.Grid, _table, nextUnplacedRow, _startRow))
                {
                    if (MergedCellCarry.ContentBottom(restart.Cell) <= bottomLimit + 0.01)
                        continue;
                    var margins = _table.Properties.CellMargins;
                    var (fragmenter, keptBlocks, _) = MergedCellCarry.Cut(
                        restart.Cell, restart.HostCellIndex, bottomLimit, in margins, in rowEnv);
                    if (!fragmenter.Exhausted)
                    {
                        state.ReplaceCellBlocks(restart.PlacedIndex, restart.CellSlot, keptBlocks);
                        (carried ??= new()).Add(fragmenter);
                    }
                }
                if (carried != null)
                {
                    // Resume cells are kept in ascending cell index, the order the row fragment
                    // builder reads them in.
                    carried.Sort((left, right) => left.CellIndex.CompareTo(right.CellIndex));
                    nextResumeRow = carried.ToArray();
                }
            }
        }

        bool complete = nextUnplacedRow >= _table.Rows.Count;
        bool isFirstFragment = _startRow == 0 && _resumeRow == null;
        double consumed = state.Consumed;
        var lastPlaced = state.LastPlacedRow;
        // The frame height includes the bottom border reserve of the last placed row, but the
        // Partial result reports only state.Consumed, so a continuing fragment gives that reserve
        // back to the flow.
        double frameHeight = consumed + (lastPlaced is not null ? reserves.BottomReserve(lastPlaced.RowIndex) : 0);
        var frame = TableFrameBuilder.BuildFragment(_table, x, y, geometry, state.Rows, state.Heights,
            _fragmentIndex, isFirstFragment, complete, in borders, frameHeight, in rowEnv, state.Anchors);

        if (complete)
        {
            return FragmentResult.Complete(frame, frameHeight, y + frameHeight) with { Anchors = state.Anchors };
        }

        var continuation = new TableBlockLayout(_table, _defaultTabStop, _options, _flow,
            nextUnplacedRow, _fragmentIndex + 1, nextResumeRow, _allowRowSplitting);
        return FragmentResult.Partial(frame, state.Consumed, y + state.Consumed, continuation)
            with { Anchors = state.Anchors };

        RowKeepChain.KeepRetreat RetreatKeepChain()
        {
            // A table that already has content above it on the page may be deferred whole, unless
            // the keep group heads its column, in which case deferring would gain nothing.
            var outcome = keepChain.Retreat(state,
                placement.PageHasContent && !placement.KeepGroupHeadsColumn);
            if (outcome == RowKeepChain.KeepRetreat.EndFragmentAtChainStart)
                nextUnplacedRow = keepChain.ChainStartRow;
            return outcome;
        }
    }

    /// <summary>
    /// Captures the state of the resumed row's cell fragmenters so a trial
    /// layout of this continuation can be undone.
    /// </summary>
    internal ResumeRowSnapshot SnapshotResumeRow()
    {
        // Only the resumed row's fragmenters hold mutable progress that needs saving. A null
        // snapshot stands for a continuation with no resumed row.
        IReadOnlyList<CellFragmenter.SnapshotState>? cells = _resumeRow != null
            ? [.. _resumeRow.Select(cell => cell.Snapshot())]
            : null;
        return new ResumeRowSnapshot(cells);
    }

    /// <summary>
    /// Restores the resumed row's cell fragmenters from a snapshot taken by
    /// <see cref="SnapshotResumeRow"/>.
    /// </summary>
    internal void RestoreResumeRow(ResumeRowSnapshot snapshot)
    {
        if (_resumeRow == null)
        {
            if (snapshot.Cells != null)
                throw new InvalidOperationException(
                    "Cannot restore a resumeRow snapshot onto a table continuation that has no resumeRow.");
            return;
        }

        var cells = snapshot.Cells;
        // A snapshot must match the fragmenters one to one; a different count means it came from
        // another continuation.
        if (cells == null || cells.Count != _resumeRow.Length)
            throw new InvalidOperationException(
                "The table continuation's resumeRow shape changed since the snapshot was taken.");

        for (int i = 0; i < _resumeRow.Length; i++)
            _resumeRow[i].Restore(cells[i]);
    }

    internal readonly record struct ResumeRowSnapshot(IReadOnlyList<CellFragmenter.SnapshotState>? Cells);
}
