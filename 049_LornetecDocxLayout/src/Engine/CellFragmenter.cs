using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// A table cell's block flow with resumable mid-block page splits. It fragments each block to the
/// row's remaining budget and resumes partial fragments on later pages. It also snapshots its own
/// state so a layout pass can be replayed (<see cref="Snapshot"/>/<see cref="Restore"/>).
/// </summary>
internal sealed class CellFragmenter
{
    private readonly IReadOnlyList<DocumentBlock> _blocks;
    private readonly TableCell _cell;
    private readonly double _defaultTabStop;
    private readonly LayoutOptions _options;
    private readonly IBlockFlow _flow;
    private int _blockIndex;
    private IBlockLayout _current;
    private double _pendingAfter;
    private readonly int _cellIndex;

    /// <param name="ctx">
    /// The enclosing layout context; its <see cref="LayoutCompatibility"/> decides whether the cell's
    /// blocks keep their keep rules when the cell splits.
    /// </param>
    public CellFragmenter(TableCell cell, double defaultTabStop, LayoutOptions options, IBlockFlow flow, LayoutContext ctx = null)
    {
        // Hidden paragraphs drop out and run-in paragraphs merge before the cell lays out.
        _blocks = RunInParagraphMerger.Merge(
            HiddenParagraphFilter.Remove(cell.Blocks), ctx?.Document.Numbering,
            ctx?.Compatibility.HtmlParagraphAutoSpacing ?? true);
        _cell = cell;
        _defaultTabStop = defaultTabStop;
        // Where cell splits do not honour keep rules, the cell lays out with a keep-free copy of the options.
        if (ctx is not { Compatibility.CellSplitHonoursKeepRules: false } || !options.ApplyKeepRules)
        {
            _options = options;
            _flow = flow;
            return;
        }

        // The keep-free copy is made only when both the profile rejects keep rules in split cells
        // and the options would otherwise apply them, so shared options are never mutated.
        _options = options with { ApplyKeepRules = false };
        _flow = flow;
    }

    /// <summary>The cell's position within its row.</summary>
    internal int CellIndex { get => _cellIndex; init => _cellIndex = value; }

    /// <summary>The cell this fragmenter lays out.</summary>
    internal TableCell Cell => _cell;

    /// <summary>
    /// Exhausted turns true once every block has completed; a pending continuation keeps the index
    /// on its block.
    /// </summary>
    public bool Exhausted => _blockIndex >= _blocks.Count;

    public (IReadOnlyList<BlockFrame> Frames, double Consumed, IReadOnlyList<AnchorPlacement> Anchors) Advance(
        double x, double width, double top, double budget, bool forceFirst, FootnoteReserver reserver,
        LayoutContext ctx)
    {
        var frames = new List<BlockFrame>();
        var anchors = new List<AnchorPlacement>();
        // anchorY is the running cursor; every return reports the height consumed as anchorY minus
        // top.
        var anchorY = top;
        var placedAny = false;
        var floats = CellFloatWrap.Create(ctx, x, width);
        // The last completed block's trailing space that the consumed height leaves out.
        var uncountedSpaceAfter = 0d;

        while (_blockIndex < _blocks.Count)
        {
            var block = _blocks[_blockIndex];
            // beginning is true only on a block's first fragment, so floating-table placement runs
            // once per block, not on resumption.
            var beginning = _current == null;
            _current ??= BlockLayout.Create(block, _defaultTabStop, _options, _flow);

            // An empty paragraph closing the cell after a table lays out without a budget limit.
            if (CellTerminatorParagraph.IsPostTableTerminator(_blocks, _blockIndex))
            {
                var terminatorBand = new LayoutBand(x, anchorY, width);
                var terminatorPlacement = new BlockPlacement(true, reserver)
                {
                    PrecedingSpaceAfter = _pendingAfter,
                    ChargeFullLineAdvance = true,
                    Wrap = floats?.For(block),
                };
                var terminatorFragment = _current.LayOut(terminatorBand, double.PositiveInfinity, terminatorPlacement, ctx);
                if (terminatorFragment.Frame is { } terminatorFrame)
                {
                    frames.Add(terminatorFrame);
                }
                if (terminatorFragment.Anchors.Count > 0)
                {
                    anchors.AddRange(terminatorFragment.Anchors);
                }

                floats?.Grow(terminatorFragment.Anchors, ctx);
                // The terminator absorbs the pending space after, and it always completes in one
                // pass, so the block index moves on unconditionally.
                _pendingAfter = 0;
                placedAny = true;
                _blockIndex++;
                _current = null;
                continue;
            }

            // Progress is always allowed after something has been placed; before that, a forced
            // first block must place at least part of itself.
            var allowProgress = placedAny || !forceFirst;
            var blockX = x;
            var blockY = anchorY;
            TablePosition floatingCell = null;
            // A floating table anchored in the cell starts at its resolved origin X and at its
            // vertical offset below the current position, never above the cell top.
            if (beginning
                && block is TableModel floatingTable
                && floatingTable.Properties is { Position: { } cellFloat }
                && FloatingTablePlacer.IsCellStoryFloat(cellFloat)
                && ctx.CellFloatPage is { } floatPage)
            {
                floatingCell = cellFloat;
                var floatDiagnostics = new List<Diagnostic>();
                var measure = FloatingTableBox.Measure(
                    floatingTable, width, x, anchorY, _options, _flow, ctx);
                blockX = FloatingTablePlacer.ResolveCellFloatOriginX(
                    floatingTable, cellFloat, floatPage, x, width, anchorY, measure.Width, floatDiagnostics);
                // The offset is added to the current cursor, and a negative offset is clamped so
                // the table never starts above the cell top.
                blockY = Math.Max(top, anchorY + cellFloat.Vertical.OffsetPoints);
                // The 0.01 tolerance treats a start within a hundredth of a point of the budget's
                // end as no room left.
                if (blockY >= top + budget - 0.01)
                {
                    // The table starts at or below the cell's bottom: once progress is allowed it
                    // waits for the next page; a forced first block starts at the budget's end.
                    if (allowProgress)
                    {
                        _current = null;
                        // The layout is cleared so the table is re-measured and re-placed from
                        // scratch on the next page.
                        return (frames, anchorY - top, anchors);
                    }

                    blockY = Math.Max(top, top + budget);
                }
            }

            var band = new LayoutBand(blockX, blockY, width);
            var placement = new BlockPlacement(allowProgress, reserver)
            {
                PrecedingSpaceAfter = _pendingAfter,
                ChargeFullLineAdvance = true,
                ContainerTop = _blockIndex == 0,
                ContainerHasContent = _blockIndex > 0,
                Wrap = floats?.For(block),
            };
            // The available height is whatever remains below the block's own Y, which may start
            // lower than the cursor for a floating table.
            var fragment = _current.LayOut(band, top + budget - blockY, placement, ctx);
            if (fragment.Anchors.Count > 0)
            {
                anchors.AddRange(fragment.Anchors);
            }

            // Floats laid by this fragment grow the zones before the next block, so later blocks
            // wrap around them.
            floats?.Grow(fragment.Anchors, ctx);

            switch (fragment.Outcome)
            {
                case FragmentOutcome.Complete:
                    if (fragment.Frame is { } completeFrame && BlockFrameEmission.ShouldEmit(block, completeFrame))
                    {
                        frames.Add(completeFrame);
                    }

                    // A floating cell table keeps the next block below its own bottom plus its
                    // bottom distance from text, and never moves the position back up.
                    anchorY = floatingCell is null
                        ? fragment.NextCursorY
                        : Math.Max(anchorY, fragment.NextCursorY + floatingCell.FromText.Bottom);
                    _pendingAfter = fragment.TrailingSpaceAfter;
                    // Only an HTML auto-spaced paragraph's trailing space stays out of the final advance.
                    uncountedSpaceAfter = ctx.Compatibility.HtmlParagraphAutoSpacing
                        && block is ParagraphModel { Properties.AfterAutospacing: true }
                            ? fragment.TrailingSpaceAfter
                            : 0;
                    placedAny = true;
                    _blockIndex++;
                    _current = null;
                    break;
                case FragmentOutcome.Partial:
                    if (fragment.Frame is { } partialFrame)
                    {
                        frames.Add(partialFrame);
                    }

                    // A partial fragment returns at once; the continuation resumes this block on
                    // the next call, with _pendingAfter unchanged.
                    anchorY = fragment.NextCursorY;
                    _current = fragment.Continuation;
                    return (frames, anchorY - top, anchors);
                default:
                    // A floating cell table that did not fit restarts from scratch.
                    if (floatingCell is not null)
                    {
                        _current = null;
                    }

                    return (frames, anchorY - top, anchors);
            }
        }

        // Only a completed pass marks the last frame as the story's final block, and only when
        // that frame is a paragraph.
        if (frames.Count > 0 && frames[frames.Count - 1] is ParagraphFrame { } lastCellParagraph)
        {
            frames[frames.Count - 1] = lastCellParagraph with { IsFinalBlockInStory = true };
        }

        // For example, a cursor at 300 from a top of 100 with 12 of uncounted auto space gives 188
        // consumed.
        return (frames, anchorY - uncountedSpaceAfter - top, anchors);
    }

    /// <summary>
    /// A fragmenter's resumable state: the next block, the pending space after, and the in-flight
    /// block's continuation.
    /// </summary>
    internal readonly record struct SnapshotState(int BlockIndex, double PendingAfter, BlockContinuationSnapshot Current);

    internal SnapshotState Snapshot() =>
        new(_blockIndex, _pendingAfter, BlockContinuationSnapshot.Capture(_current));

    internal void Restore(SnapshotState snapshot)
    {
        _blockIndex = snapshot.BlockIndex;
        _pendingAfter = snapshot.PendingAfter;
        // The continuation is restored before its captured state is written back into it, so a
        // replayed pass resumes exactly where the snapshot was taken.
        _current = snapshot.Current?.Layout;
        snapshot.Current?.RestoreInto();
    }
}
