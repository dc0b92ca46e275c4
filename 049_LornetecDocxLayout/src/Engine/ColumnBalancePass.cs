namespace Lornetec.Docx.Layout.Engine;

using Model;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The post-pass that equalizes a multi-column region's columns when a <c>continuous</c>
/// section break terminates a column group which fills part of its last page (a
/// <c>nextColumn</c> / <c>evenPage</c> / <c>oddPage</c> break or an out-of-flow page
/// flush splits the region). Word balances the columns of that last page by re-flowing
/// the page's tail at a reduced column height cap — binary-searching the smallest cap
/// that keeps the page's content on the page. Without the
/// balance the last page fills sequentially and runs short, or — when a group
/// terminated this way exactly fills the page — is followed by a wholly empty page for
/// the next region, shifting every later section one page out of step with Word.
///
/// The pass is armed when such a group's first block is placed: it records where the
/// group began (<see cref="PageFlowState.PageCheckpoint"/>), the paragraph-group state,
/// and the first block. At the group's end, <see cref="Balance"/> searches a cap: a probe
/// restores the checkpoint and re-runs the group's placements under the candidate cap,
/// so the same layout paths (balanced group wrap, footer/header reservations, floats,
/// wrap exclusions, footnotes) produce the probe — and the final layout when the chosen
/// cap is committed in a last run. The pass only arms for a multi-column region whose
/// compatibility settings enable column balancing, so a single-column document never
/// arms it.
///
/// A flush can foreshorten the justified rows of the balanced tail, so it notifies the
/// pass (<see cref="Abort"/>); the pass then keeps the sequential fill for the page and
/// records a diagnostic.
/// </summary>
internal sealed class ColumnBalancePass(PageFlowState state, ColumnRegion region, LayoutContext ctx)
{
    private readonly PageFlowState _state = state;
    private readonly ColumnRegion _region = region;
    private readonly LayoutContext _ctx = ctx;
    private readonly List<DocumentBlock> _groupHead = [];
    private PageFlowState.PageCheckpoint? _armed;
    private bool _bookmarksRecorded;
    private int _groupMembersFromHead;

    /// <summary>Whether the pass holds a checkpoint for the current group.</summary>
    internal bool IsArmed => _armed is not null;

    /// <summary>Whether a candidate placement is being probed — its layout then stays
    /// cached unversioned (a rollback puts the layout back) instead of being promoted to
    /// a page fragment.</summary>
    internal bool IsReflowing { get; private set; }

    /// <summary>The column height cap currently allowed for a column whose top is
    /// <c>space.CurrentY</c>, or null when no reflow cap applies (a fresh column under
    /// the page's remaining fill height).</summary>
    internal double? Cap { get; private set; }

    /// <summary>Whether a balancing cap limits the columns being placed.</summary>
    internal bool HasActiveCap => Cap.HasValue;

    /// <summary>Whether the current probe ran out of balanced capacity (the group did
    /// not fit under the cap); cleared at the start of each probe.</summary>
    internal bool Aborted { get; private set; }

    /// <summary>Aborts the current probe: its layout no longer reflects the candidate
    /// cap (for example, a flush foreshortened its justified rows).</summary>
    internal void Abort() => Aborted = true;

    /// <summary>Records a body block's layout into the group head, so the balance can
    /// re-place the blocks an early break spilled off the page.</summary>
    internal void Record(DocumentBlock block)
    {
        // Only the first real placement is recorded; blocks placed again by a probe are skipped,
        // so repeated probes never duplicate the head.
        if (_armed is not null && !IsReflowing)
            _groupHead.Add(block);
    }

    /// <summary>Arms the pass at a multi-column region's first block: checkpoints the
    /// page state (the first block is not yet placed) and starts the group's head
    /// record.</summary>
    internal void Arm()
    {
        // The head record and counters reset before the capture, so a re-arm never carries blocks
        // from a previous group into the new checkpoint.
        _groupHead.Clear();
        _bookmarksRecorded = false;
        _groupMembersFromHead = 0;
        // A single-column region or disabled balancing leaves the pass unarmed, and Balance then
        // has no checkpoint and only records its diagnostic.
        _armed = _region.ColumnCount > 1 && _ctx.Compatibility.BalanceColumns
            ? _state.Capture(null) : null;
    }

    /// <summary>Disarms the pass without balancing — the region runs sequential fill.</summary>
    internal void Disarm()
    {
        _armed = null;
        _groupHead.Clear();
        _bookmarksRecorded = false;
        _groupMembersFromHead = 0;
    }

    /// <summary>After an out-of-flow/footnote flush mid-group, restarts the pass for the
    /// fresh region the flush opened (when there is no continuation, or the continuation
    /// is a paragraph or table that can re-place one block under a cap). The
    /// already-placed head blocks are discarded: a balanced reflow starts from the
    /// flushed pages, and the final re-place records a clean group.</summary>
    /// <param name="block">The flushed block, recorded as the new group head.</param>
    /// <param name="continuation">The flushed block's layout continuation.</param>
    /// <param name="bookmarksRecorded">Whether the checkpointed ordinals included the
    /// flushed block's leading bookmark points.</param>
    /// <param name="groupMembersFromHead">The number of group members formed by
    /// continuation parts before the re-opened region (carried in the checkpoint's
    /// continuation).</param>
    internal void RearmAfterFlush(DocumentBlock block, IBlockLayout? continuation,
        bool bookmarksRecorded, int groupMembersFromHead)
    {
        // A flush that happens inside a probe must not replace the checkpoint the search is
        // restoring from.
        if (IsReflowing)
            return;
        Disarm();
        if (_region.ColumnCount < 2 || !_ctx.Compatibility.BalanceColumns)
            return;
        // Other continuation kinds cannot re-place one block under a cap, so the pass stays
        // disarmed and the page fills sequentially.
        if (continuation is not (null or ParagraphBlockLayout or TableBlockLayout))
            return;
        if (block is not null) _groupHead.Add(block);
        // The checkpoint is taken after the flush, so the balance starts from the flushed pages
        // rather than the group's original top.
        _armed = _state.Capture(continuation);
        _bookmarksRecorded = bookmarksRecorded;
        _groupMembersFromHead = groupMembersFromHead;
    }

    // Balances the group that just ended when it filled part of its last page (a
    // continuous-terminated group split by a break or flush). A search that finds no
    // cap leaves the page as the sequential fill; a cap whose committed re-flow
    // overflows falls back to the sequential fill and records an approximation
    // diagnostic.
    internal void Balance(string? sectionSourcePath)
    {
        // This is the same gate Arm uses, so a region that was never eligible returns without a
        // diagnostic.
        if (_region.ColumnCount < 2 || !_ctx.Compatibility.BalanceColumns)
            return;
        var checkpoint = _armed;
        // The checkpoint is revalidated at balance time, not only when captured: the
        // flushed block's obstacle fit can repack columns after the capture, in which
        // case a restore could not reproduce the checkpointed layout.
        if (checkpoint is null || !_state.CanRestore(checkpoint))
        {
            _ctx.Diagnostics.Add(new Diagnostic(
                "column-balance-not-implemented", DiagnosticSeverity.Info,
                "A multi-column region terminated by a continuous section break was split by a "
                + "nextColumn break or an out-of-flow page flush, so its last page fills "
                + "sequentially; Word balances that page's columns. See spec/features/columns.md.",
                sectionSourcePath));
            return;
        }

        // The balance starts at the group's own top (checkpointed before any placement),
        // and the page's overflow is measured from there, not from the top margin.
        if (_state.PlacedBlockCount <= checkpoint.BlocksCount)
            return;
        double groupTop = _region.Top;
        double available = _region.FillBottom - groupTop;
        // Less room than the search tolerance leaves an interval the search could not split.
        if (available <= 0.005)
            return;

        // A snapshot is taken so probes, which skip Record, work from a fixed list of blocks.
        var blocks = _groupHead.ToArray();
        var search = ColumnBalanceSearch.FindTarget(available, capHeight =>
        {
            bool fits = Probe(checkpoint, blocks, groupTop + capHeight);
            // The height is read from the region after the probe has placed the group, so it
            // reflects that probe's layout.
            return new ColumnBalanceSearch.ProbeResult(fits, _region.FillBottom - groupTop);
        });
        if (search is not { } balance)
        {
            // A failed search still leaves the state of the last probe in place, so the sequential
            // fill must be placed again to become the final layout.
            Probe(checkpoint, blocks, capRemaining: null);
            return;
        }
        // The chosen cap is committed by placing the group once more; a fit keeps that run as the
        // final layout.
        if (Probe(checkpoint, blocks, groupTop + balance.Cap))
        {
            return;
        }
        // A committed run that overflows is replaced by the sequential fill before the diagnostic
        // is recorded.
        Probe(checkpoint, blocks, capRemaining: null);
        _ctx.Diagnostics.Add(new Diagnostic(
            "column-balance-approximated", DiagnosticSeverity.Info,
            "The balanced re-flow of a continuous-terminated multi-column region overflowed its "
            + "page, so the region fell back to sequential fill. See spec/features/columns.md.",
            sectionSourcePath));
    }

    // Rolls back to the checkpoint and re-places the group under a candidate cap (null
    // runs the sequential fill). A head record places the head blocks with the
    // checkpointed continuation state and footnote number ordinal, then the remaining
    // members through the normal group flow seeded with one consumed member. Returns
    // whether the placement fit, and clears the abort flag.
    private bool Probe(PageFlowState.PageCheckpoint checkpoint, DocumentBlock[] blocks,
        double? capRemaining)
    {
        // Each probe begins from the checkpoint, so every candidate cap sees the same starting
        // page state.
        _state.Restore(checkpoint);
        Cap = capRemaining;
        IsReflowing = true;
        Aborted = false;
        try
        {
            if (checkpoint.Cursor.Continuation is { } seed && blocks.Length > 0)
            {
                // Only the seed placement is checkpointed, so a wrap-rewrite of
                // its paragraph's layout must not run during a probe.
                _state.PlaceBlockFragments(blocks[0], seed.Layout, 0,
                    bookmarksRecorded: _bookmarksRecorded,
                    groupMembersFromHere: 1);
                if (!Aborted && blocks.Length > 1)
                {
                    // This probe is short-lived, so the remainder place and its
                    // flush handler are not checkpointed.
                    _state.PlaceSectionBlocks(blocks.Skip(1).ToList(),
                        Math.Max(0, _groupMembersFromHead - 1));
                }
            }
            else
            {
                _state.PlaceSectionBlocks(blocks, _groupMembersFromHead);
            }
        }
        finally
        {
            // Cap and IsReflowing are reset even if placement throws, so later normal placement
            // never runs under a stale cap.
            Cap = null;
            IsReflowing = false;
        }
        // The flag is read and then cleared, so an abort never carries over into the next probe or
        // into normal flow.
        bool fits = !Aborted;
        Aborted = false;
        return fits;
    }
}
