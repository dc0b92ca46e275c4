/*
 * Models a two-column grid of input files and compares two arrangements of it. Count matches new
 * rows to old rows by index and counts the changed rows and the newly completed pairs; MatchPlan
 * carries those counts with the rows.
 */
namespace Lornetec.CompareTool.Services.VersionOrdering
{
    using System.Collections.Generic;
    using Lornetec.Dms.InputFile;

    public sealed record GridSlot(IInputFile? File, bool IsLocked, bool IsColumnConstrained = false)
    {
        public static GridSlot Empty { get; } = new GridSlot(null, false);
        public bool IsOccupied => File != null;
    }

    public sealed record GridRow(GridSlot Left, GridSlot Right)
    {
        public static GridRow Empty { get; } = new GridRow(GridSlot.Empty, GridSlot.Empty);
        public bool IsCompletePair => Left.IsOccupied && Right.IsOccupied;
        public bool IsEmpty => !Left.IsOccupied && !Right.IsOccupied;
    }

    public static class GridArrangementDiff
    {
        public static (int PairsCreated, int RowsTouched) Count(
            IReadOnlyList<GridRow> before, IReadOnlyList<GridRow> after)
        {
            int created = 0, touched = 0;
            for (int i = 0; i < after.Count; i++)
            {
                // Rows past the end of before are compared with an empty row. For example, 1 old
                // row and 2 new rows, with a full pair at index 1, adds one touched row and one
                // created pair.
                var old = i < before.Count ? before[i] : GridRow.Empty;
                // Files are compared by reference, so any different file instance counts as a
                // change.
                if (!ReferenceEquals(after[i].Left.File, old.Left.File)
                    || !ReferenceEquals(after[i].Right.File, old.Right.File))
                    touched++;
                // A row that was already complete and gets new files counts as touched but not as
                // created.
                if (after[i].IsCompletePair && !old.IsCompletePair)
                    created++;
            }
            return (created, touched);
        }
    }

    public sealed record MatchPlan(
        IReadOnlyList<GridRow> Rows,
        int PairsCreated,
        int RowsTouched,
        int ConfidentPairs,
        OrderConfidence Confidence,
        string Reason);

    public sealed record FlatOrdering(
        IReadOnlyList<IInputFile> Ordered,
        OrderConfidence Confidence,
        bool WasReordered,
        string Reason,
        OlderNewer? Pair = null);
}
