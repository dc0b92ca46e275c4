using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

// Page-scoped floating-object exclusions: the per-page registry collecting floating text
// boxes' bottom edges as paragraph floors, floating tables' wrap bands, the ORIGINAL wrap rectangles of
// side-wrapped floating tables (fully covering the row slice the wrap pushed below the float), and banded
// paragraphs' wrap-zone rectangles, plus the snapshot/restore pair the page pass uses to undo every registry
// change of a rolled-back pass (temporary footnotes, slot-derived floors) - the Bands include restore added in
// the band wrap staging.
internal sealed class PageFloatExclusions
{
    // Paragraph floors: a line whose top lies below the floor (e.g. the paragraph after a floating text box)
    // starts under the box; floors below the fragment's first line edge are discarded at use. Each floor carries
    // the floating object's wrap span so it only raises lines that horizontally overlap it
    // (word-exclusions-missing-object-kinds-and-per-line-coverage 1.1).
    private readonly List<(double Floor, double Left, double Right)> _floatFloors = new();
    /// <summary>
    /// Bands, floors and zones only grow during a pass. Restore relies on that, truncating each
    /// back to its captured count.
    /// </summary>
    private readonly List<FloatBand> _floatBands = new();
    // Reconciliation of the effective _floatBands wrap span with wrap width (web-layout-audit
    // b88a1c54e9 highest-value H1): a floating table's wrap reservation covers the full column, so a
    // side-wrapped caption no longer offers the segment beside the float, but the placed table keeps the
    // ORIGINAL side-wrap rectangle - rows behind the original wrap band are excluded entirely (above
    // float bottom) or restricted to the segment right of the float (mid wrap). The source link is kept
    // for the race-free expansion fixed point (ReserveExpandsBand).
    // The band wrap staging replaced the parallel rectangle record arrangement with one immutable WrapZone
    // per rectangle (a synthetic SourceId links the entries of one floating page-relative drawing's band
    // restaging); per-entry record equality stays the dedup authority plus a synthetic-source sibling drop.
    // A fragment's block-progress march and reserve segment query read the SAME set.
    private readonly WrapZoneSet _wrapZones = new();

    /// <summary>
    /// Exposes the live set, not a copy, so callers see later additions and truncations.
    /// </summary>
    internal WrapZoneSet Zones => _wrapZones;

    internal IReadOnlyList<FloatBand> Bands => _floatBands;

    // Per-line exclusion query parts for one first fragment (floors + intrusions) under the band substrate:
    // the floor is a full-width bottom raise the union-segment query turns into a whole blocked band; the
    // intrusions are the filtered bands on the fragment's column widths (the PDF's column-segment
    // eligibility), each keeping its own clear-edge horizontal span.
    internal double FloorFor(ColumnBand column)
    {
        // Zero means no floor. Only floors whose span overlaps this column can raise it, and the
        // highest one wins.
        var floor = 0d;
        foreach (var (value, left, right) in _floatFloors)
            if (value > floor && FloatBandSnapper.OverlapsColumn(left, right, column))
                floor = value;
        return floor;
    }

    // A floating object's wrap span on the page, clipped to the column (the floor's lifetime source).
    internal (double Left, double Right) ExtentFor(LayoutRect wrap, IReadOnlyList<ColumnBand> columns)
    {
        var left = wrap.X;
        var right = wrap.X + wrap.Width;
        // Returns the wrap's own span if it touches any column. Otherwise the span is infinite, so
        // the floor or band applies across the whole width.
        foreach (var band in columns)
            if (FloatBandSnapper.OverlapsColumn(left, right, band))
                return (left, right);
        return (double.NegativeInfinity, double.PositiveInfinity);
    }

    internal void AddFloor(double floor, LayoutRect wrap, IReadOnlyList<ColumnBand> columns)
    {
        var (left, right) = ExtentFor(wrap, columns);
        _floatFloors.Add((floor, left, right));
    }

    // Registers one floating drawing's band on the page wrap set (web-layout-audit b89a1 MS-F3/exclusions E2):
    // the wrap rectangle is clipped to its column's horizontal span so it only reserves where it sits, and marked
    // for the contained/furthest wrap-mode choice.
    internal void AddBand(double top, double bottom, LayoutRect wrap, bool contour,
        IReadOnlyList<ColumnBand> columns)
    {
        var (left, right) = ExtentFor(wrap, columns);
        _floatBands.Add(new FloatBand(top, bottom, left, right, contour));
    }

    // A floating table's wrap zone: the reservation rectangle plus its ORIGINAL side-wrap rectangle and
    // documented paddings (5.2 pt horizontal / 2.8 pt vertical) - the zone quantity
    // replacing the historical parallel Rect/BeltZone/ConventionalReserve/Original arrays; a fragment reads the
    // whole set each line (and its block-progress march reads the SAME set).
    internal void AddZone(WrapZone zone) => _wrapZones.Add(zone);

    // Word-condition minimum-height comparator (MS1.3): does any committed placed content actually reach into
    // the candidate wrap zone's horizontal span inside its vertical range? Used only to pick the wrap zone that
    // matters (contained vs furthest) once the paragraph's own block-fit condition is already met - never to
    // decide whether the paragraph fits. Zero-height placed markers don't count as real text in the path.
    internal bool ReachesPlacedContent(double top, double bottom, LayoutRect wrap,
        IReadOnlyList<ColumnBand> columns, IReadOnlyList<BlockFrame> placed)
    {
        // A vertical range no taller than the tolerance is treated as empty and reaches nothing.
        if (bottom - top <= PaginationTolerance.Tolerance) return false;
        var (left, right) = ExtentFor(wrap, columns);
        foreach (var block in placed)
        {
            var bounds = block.Bounds;
            // Zero-height blocks and blocks wholly above or below the range are skipped, with the
            // tolerance trimming edge contacts.
            if (bounds.Height <= 0 || bounds.Y >= bottom - PaginationTolerance.Tolerance ||
                bounds.Y + bounds.Height <= top + PaginationTolerance.Tolerance) continue;
            // Blocks with width need a true horizontal overlap. Zero-width blocks count when their
            // X lies inside the span, edges included within tolerance.
            var overlaps = bounds.Width > 0
                ? bounds.X < right - PaginationTolerance.Tolerance &&
                  bounds.X + bounds.Width > left + PaginationTolerance.Tolerance
                : bounds.X >= left - PaginationTolerance.Tolerance && bounds.X <= right + PaginationTolerance.Tolerance;
            if (overlaps) return true;
        }
        return false;
    }

    // The current fragment's side-wrap CANDIDATE segment at its probe position, anchored on the fragment
    // TOP (web-layout-audit a1b475b "差し込み方式の代替"): the first fragment's rows inevitably sit beside
    // the float (the caption is placed ahead of the backtrack, and the planner already judged the first
    // fragment side-feasible), and starting the segment at the fragment top is what keeps a column-width
    // segment open even though the top strip overlaps the top-zone extent - the wrap model offers the
    // largest sub-rectangle clear of the blockers overlapping its span, and the fragment's vertical extent
    // is the first fragment's height (or the full column below the probe when that cannot be measured
    // ahead of layout). Pure column rectangles answer exactly until a float wrap zone reaches the
    // fragment's span.
    // The fragment's first-fragment advance estimate at its candidate segment (web-layout-audit a1b475b
    // "差し込み方式の代替" + 見出し類の参照コードによる代替解): a first fragment whose estimated advance
    // FITS the segment keeps only the alignment-slack reserve arithmetic. When the advance overflows the
    // gap (commonly headings - keep-next-w-next's Chapter 1 overflows the 107 pt column segment by 5.6 pt
    // as one line while the exact-break variant hyphenates into the 78.6 pt first fragment), the segment
    // model answers the widest NON-OVERLAPPING recursive sub-segment clear of every zone over the
    // measured extent (WrapBands.WidestClearSegment: blocked sub-rectangles where floats and page-side
    // reserve zones stack disjointly, empty gaps degrading to the column per the column contract) - the
    // search pessimistic-width model that lets a larger fragment fit beside the float. Stays on the full
    // column when no measuring context backs the decision.
    internal (double X, double Width) SideWrapBandFor(
        IBlockLayout current, double top, ColumnBand column, double effectiveBottom, LayoutContext ctx)
    {
        // The full column is the fallback whenever no narrower clear segment is found.
        var columnX = column.X;
        var segmentX = columnX;
        var segmentWidth = column.Width;
        // Only tables get a narrowed side segment, and only while wrap zones exist.
        if (_wrapZones.Count == 0 || current is not TableBlockLayout) return (segmentX, segmentWidth);
        // The 72 is passed as the wrapZone argument of WidestClearSegment on both probes.
        const double wrapZone = 72;
        // First try a thin strip of height Probe at the fragment top.
        if (WrapBands.WidestClearSegment(_wrapZones.Zones, segmentX, segmentWidth, top, top + PaginationTolerance.Probe,
                wrapZone) is { } clear)
            return (clear.X, clear.Width);
        // No clear segment could even be probed ahead vertically (first line of the block): the widest
        // non-overlapping clear segment over the MEASURED first-fragment extent is next; only a zone that
        // overlaps the entire column at the measured band keeps the pessimistic width (the zone
        // SIGNATURE: the float's own rectangle plus page-side reserves - which keep their measured
        // makeway split through the side-wrap zone search, page-side-makeway-plateau r16).
        var anyZones = false;
        // Only zones reaching below the top, beyond tolerance, can still block this fragment.
        // Zones ending above it leave the full column.
        foreach (var zone in _wrapZones.Zones)
            anyZones |= zone.Bottom > top + PaginationTolerance.Tolerance;
        if (!anyZones) return (segmentX, segmentWidth);
        // Measuring the first fragment's height is deferred until a zone below the top makes it
        // matter.
        var extent = FloatBandSnapper.MeasureFirstFragmentExtent(ctx, column, effectiveBottom,
            (TableBlockLayout)current, top);
        // The probe spans at least Probe tall even when the measured extent is smaller.
        if (WrapBands.WidestClearSegment(_wrapZones.Zones, segmentX, segmentWidth, top,
                top + Math.Max(extent, PaginationTolerance.Probe), wrapZone) is not { } chosen)
            return (segmentX, segmentWidth);
        return (chosen.X, chosen.Width);
    }

    // The word-table downward advance charged for a first fragment that does not fit its candidate side
    // segment (keep-next run parity): when the gap is non-empty, the advance stays the fragment's EXACT
    // measured width but charged on the position ALREADY wrap-aware (the fragment width reconsidered
    // against the segment), and the gap is charged whenever width/segment differ (the fragment still side
    // wraps around the float rectangle) - the float clearance semantics PDF dialects measured on these
    // inputs. Null keeps the current charge: the segment equals the gap and the measured width reproduces
    // the narrowness already in the position advance (no wrap, or the float's right edge is in the way),
    // and the segment is captured ahead of the backtrack so a sideways side-wrap step is never dropped
    // (mid-wrap-side-drop - it crosses onto the float column being carved beside the rectangle and loses
    // the whole outer drift as well as the measured safety).
    internal double? SideSegmentDropFor(IBlockLayout current, double top, ColumnBand column,
        double effectiveBottom, LayoutContext ctx, double segmentX, double segmentWidth)
    {
        // No drop for non-tables, or when the segment is already as wide as the column within
        // tolerance.
        if (current is not TableBlockLayout table || segmentWidth >= column.Width - PaginationTolerance.Tolerance)
            return null;
        // Measured twice: at the segment, and at the full column as a baseline for how much the
        // table exceeds any width anyway.
        var measured = FloatBandSnapper.MeasureFirstFragmentWidth(ctx,
            new LayoutBand(segmentX, top, segmentWidth), effectiveBottom, table);
        var fullWidth = FloatBandSnapper.MeasureFirstFragmentWidth(ctx,
            new LayoutBand(column.X, top, column.Width), effectiveBottom, table);
        // When the measured width already reproduces the segment narrowness (the float's right edge blocks
        // before the segment does, or no wrap at all), the reproduced-narrowness refinement applies - an
        // advance change that could violate the fragment's own keep-with-next bound (80070 mid-wrapped line
        // 1 measuring a 1 pt wider advance than the gap reconsideration).
        if (measured - segmentWidth <= Math.Max(0, fullWidth - column.Width) + PaginationTolerance.Tolerance)
            return null;
        // The fragment rows cross the float zone extent, so the step drop targets the extent CLEAR of the
        // blocking zones: the top clear edge uses the column band, not the fragment top - the float
        // slice caption on the congested level-3 line must hop clear of its above-table header zone.
        var extent = FloatBandSnapper.MeasureFirstFragmentExtent(ctx, column, effectiveBottom, table, top);
        // Searches the whole column width, not the segment, for the next Y clear of every zone
        // over the fragment's extent.
        var nextClearTop = WrapBands.NextClearY(_wrapZones.Zones, null, column.X, column.Width, top,
            top + Math.Max(extent, PaginationTolerance.Probe));
        // A clear Y missing, or not below the top beyond tolerance, leaves the current charge.
        if (nextClearTop is not { } dropTop || dropTop <= top + PaginationTolerance.Tolerance)
            return null;
        // white-box: the fragment 1 option B probe (PDF column-segment downward advance) - it charges the
        // exact measured width at the drop position even when the drop region is narrower: such a
        // fragment would side-wrap around the float against the drop position, and the real dialect does
        // not keep it side-wrapped.
        return dropTop;
    }

    /// <summary>
    /// Clears zones separately from floors and bands, which are reset together.
    /// </summary>
    internal void ClearZones() => _wrapZones.Clear();
    internal void ClearFloorsAndBands()
    {
        _floatFloors.Clear();
        _floatBands.Clear();
    }

    // The band wrap staging: the combined block record of the floor and band lists the rolled-back-pass
    // floors-and-bands restore needed (captured next to the float-size footnote stability snapshot). Band
    // REMOVAL on restore is justified: a discarded cached band's miss-vs-hit is
    // deliberately compared by the assert-only stability probe (the caches are NOT cleared under that
    // contract), so removal follows that exact contract; the shared record view is _wrapZones.
    internal Snapshot Capture() => new(_floatFloors.Count, _floatBands.Count, _wrapZones.Count);

    /// <summary>
    /// Throws if any list shrank below its captured count, because truncating back could not
    /// restore entries that were removed.
    /// </summary>
    internal void Validate(Snapshot snapshot)
    {
        // white-box: tests only ADD band entries under the real cached float ids (never erase), so shrink
        // below the snapshot is an internal contract violation.
        AssertNotShrunk(_floatBands.Count, snapshot.FloatBandsCount, "floatBands");
        AssertNotShrunk(_floatFloors.Count, snapshot.FloatFloorsCount, "floatFloors");
        AssertNotShrunk(_wrapZones.Count, snapshot.WrapZonesCount, "wrapZones");
    }

    /// <summary>
    /// The non-throwing form of Validate, with the same counts.
    /// </summary>
    internal bool CanRestore(Snapshot snapshot) =>
        _floatBands.Count >= snapshot.FloatBandsCount && _floatFloors.Count >= snapshot.FloatFloorsCount &&
        _wrapZones.Count >= snapshot.WrapZonesCount;

    /// <summary>
    /// Drops only entries added since capture. Entries that existed at capture are not rewound if
    /// changed in place.
    /// </summary>
    internal void Restore(Snapshot snapshot)
    {
        TruncateToSnapshot(_floatBands, snapshot.FloatBandsCount);
        TruncateToSnapshot(_floatFloors, snapshot.FloatFloorsCount);
        _wrapZones.TruncateTo(snapshot.WrapZonesCount);
    }

    private static void AssertNotShrunk(int current, int captured, string list)
    {
        if (current < captured)
            throw new InvalidOperationException(
                $"Cannot restore a page checkpoint: '{list}' shrank below its captured length since capture.");
    }

    private static void TruncateToSnapshot<T>(List<T> values, int capturedCount)
    {
        if (values.Count > capturedCount)
            values.RemoveRange(capturedCount, values.Count - capturedCount);
    }

    /// <summary>
    /// Counts only: a snapshot is valid only against the same instance while its lists are
    /// append-only.
    /// </summary>
    internal readonly record struct Snapshot(
        int FloatFloorsCount, int FloatBandsCount, int WrapZonesCount);
}
