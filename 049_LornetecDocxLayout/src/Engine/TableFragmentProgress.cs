using System.Linq;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Mutable state of one table's band-loop iteration: the placed rows/heights/anchors
/// accumulated so far, the running consumed height, the cumulative band Y and the number of
/// placed body rows, with checkpoints to rewind them together with the merge ledger and
/// footnote reservations.
/// </summary>
internal sealed class TableFragmentProgress
{
    private readonly TableModel table;
    private readonly double x;
    private readonly TableFrameBuilder.RowLayoutEnv env;
    private readonly VerticalMergeSpans merges;
    private readonly FootnoteReserver? reserver;
    private readonly List<RowFrame> rows = [];
    private readonly List<double> heights = [];
    private readonly List<AnchorPlacement> anchors = [];
    private double y;
    private double consumed;
    private int placedBody;
    /// <summary>
    /// Snapshot taken at construction with nothing placed; RestartAtBandTop always rewinds to this,
    /// whatever later checkpoints were taken.
    /// </summary>
    private readonly Checkpoint bandTop;

    public TableFragmentProgress(
        TableModel table, double x, double bandY, TableFrameBuilder.RowLayoutEnv env,
        VerticalMergeSpans merges, FootnoteReserver? reserver)
    {
        this.table = table;
        this.x = x;
        this.env = env;
        this.merges = merges;
        this.reserver = reserver;
        y = bandY;
        // With no reserver the default reserver checkpoint is stored; Restore never uses it
        // because it is skipped on a null reserver.
        bandTop = new Checkpoint(0, 0, 0, bandY, 0,
            reserver?.Capture() ?? default, merges.Capture());
    }

    /// <summary>The row placed immediately before the current split point, or null.</summary>
    internal RowFrame? LastPlacedRow => rows.Count > 0 ? rows[^1] : null;

    internal double Y => y;

    internal double Consumed => consumed;

    internal int PlacedBodyRows => placedBody;

    internal IReadOnlyList<RowFrame> Rows => rows;

    internal IReadOnlyList<double> Heights => heights;

    internal List<AnchorPlacement> Anchors => anchors;

    /// <summary>
    /// The whole row, re-measured once when a vertical merge the row takes part in runs taller
    /// than the measured extent; rows that need no growth are returned as first built.
    /// </summary>
    internal (RowFrame Frame, double MeasuredHeight, double UsedHeight, double LeadingBorderReserve,
        IReadOnlyList<AnchorPlacement> RowAnchors) MeasureWholeRow(
        int sourceRow, double leadingGap, double leadingBorderReserve)
    {
        var built = TableFrameBuilder.BuildRow(table, sourceRow, x, y + leadingGap, env,
            0, leadingBorderReserve);
        var (frame, measured, used, reserve, rowAnchors) = built;
        // The first build is at natural height (minimum 0); the merge ledger then says how much a
        // merge ending in this row still needs.
        var growth = merges.MergeGrowth(sourceRow, measured, leadingGap, frame);
        // Growth of 0.01 or less is treated as rounding noise, so the row is not built a second
        // time.
        if (growth > 0.01)
        {
            var baseline = measured;
            // The second build asks for the measured height plus the growth as a minimum, so the
            // row absorbs the rest of the merge.
            built = TableFrameBuilder.BuildRow(table, sourceRow, x, y + leadingGap, env,
                measured + growth, leadingBorderReserve);
            (frame, measured, used, reserve, rowAnchors) = built;
            // The used height is raised only when the rebuild really grew; e.g. measured 20
            // rebuilt to 32 makes used at least 32.
            if (measured > baseline + 0.01)
            {
                used = Math.Max(used, measured);
            }
        }

        return (frame, measured, used, reserve, rowAnchors);
    }

    /// <summary>
    /// Replaces one cell's blocks inside an already-placed row — how a mid-row split records
    /// this fragment's slice of a cell rather than its whole content.
    /// </summary>
    internal void ReplaceCellBlocks(int placedIndex, int cellSlot, IReadOnlyList<BlockFrame> blocks)
    {
        var frame = rows[placedIndex];
        // Frames are records, so the cell array is copied and the row replaced rather than edited
        // in place.
        var cells = frame.Cells.ToArray();
        cells[cellSlot] = cells[cellSlot] with { Blocks = blocks };
        rows[placedIndex] = frame with { Cells = cells };
    }

    /// <summary>The repeated header row: stamps the merge spans, then records it as placed.</summary>
    internal void PlaceHeaderRow(
        int sourceRow, RowFrame frame, double height, double leadingGap,
        IReadOnlyList<AnchorPlacement> rowAnchors) =>
        Place(sourceRow, frame, height, leadingGap, rowAnchors);

    /// <summary>A full body row: stamps merges and counts it as body.</summary>
    internal void PlaceBodyRow(
        int sourceRow, RowFrame frame, double height, double leadingGap,
        IReadOnlyList<AnchorPlacement> rowAnchors)
    {
        Place(sourceRow, frame, height, leadingGap, rowAnchors);
        // Header rows go through Place too but are not counted, so PlacedBodyRows counts only body
        // rows and fragments.
        placedBody++;
    }

    /// <summary>
    /// A split-row fragment: recorded and counted as a body row, but deliberately without
    /// stamping the vertical-merge ledger — a split leaves the continuation rows unplaced.
    /// </summary>
    internal void PlaceRowFragment(
        RowFrame frame, double height, double leadingGap,
        IReadOnlyList<AnchorPlacement> rowAnchors)
    {
        rows.Add(frame);
        heights.Add(height);
        anchors.AddRange(rowAnchors);
        // Consumed and Y advance together by the same gap plus height, so they stay in step until
        // a restore.
        consumed += leadingGap + height;
        y += leadingGap + height;
        placedBody++;
    }

    /// <summary>
    /// Rewinds to the band top, restoring the merge ledger and footnote reservations.
    /// </summary>
    internal void RestartAtBandTop() => Restore(bandTop);

    /// <summary>
    /// Captures state so a span-ending row can be reverted — the header band restart, and
    /// the body break that drops a finished row's notes and promotions.
    /// </summary>
    internal Checkpoint Capture() =>
        new(rows.Count, anchors.Count, consumed, y, placedBody,
            reserver?.Capture() ?? default, merges.Capture());

    internal void Restore(in Checkpoint checkpoint)
    {
        // Rows and heights are cut back to the same count because they are parallel lists, one
        // height per row.
        rows.RemoveRange(checkpoint.FrameCount, rows.Count - checkpoint.FrameCount);
        heights.RemoveRange(checkpoint.FrameCount, heights.Count - checkpoint.FrameCount);
        anchors.RemoveRange(checkpoint.AnchorCount, anchors.Count - checkpoint.AnchorCount);
        // The merge ledger and footnote reservations are rewound with the row lists; restoring
        // only the lists would leave spans or notes from rows no longer placed.
        merges.Restore(checkpoint.Merges);
        reserver?.Restore(checkpoint.Reserver);
        consumed = checkpoint.Consumed;
        y = checkpoint.Y;
        placedBody = checkpoint.PlacedBody;
    }

    private void Place(
        int sourceRow, RowFrame frame, double height, double leadingGap,
        IReadOnlyList<AnchorPlacement> rowAnchors)
    {
        // The merge ledger advances before the row is recorded; a row fragment skips this step.
        merges.AdvanceMerges(sourceRow, frame, height, leadingGap);
        rows.Add(frame);
        heights.Add(height);
        anchors.AddRange(rowAnchors);
        consumed += leadingGap + height;
        y += leadingGap + height;
    }

    internal readonly record struct Checkpoint(
        int FrameCount, int AnchorCount, double Consumed, double Y, int PlacedBody,
        FootnoteReserver.Checkpoint Reserver, VerticalMergeSpans.Snapshot Merges);
}
