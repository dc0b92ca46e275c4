/*
 * Carries merged-cell regions from two compared worksheets into a result worksheet whose rows and
 * columns follow the positions in the row and column alignment lists. The constructor indexes each
 * alignment in two ways: by its counterpart on the other side, and by its list position, which
 * gives the result coordinate. Right-side merges are visited in top-left order. One that starts
 * where a left merge starts is combined with it when their cells agree, and one with no cell
 * present on the left is copied as is. Left merges still unmatched afterwards are copied only when
 * none of their cells exist on the right, and any failure is logged and stops further merging.
 */
using System.Diagnostics.CodeAnalysis;
using Aspose.Cells;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Xlsx.Redline.Comparison;

internal class MergedCellAligner
{
    private static readonly ILog log = LogManager.GetLogger(typeof(MergedCellAligner));

    private readonly Worksheet LeftWorksheet;

    private readonly Worksheet RightWorksheet;

    /// <summary>
    /// Maps a left row to its aligned right row, or to null when the pair has no right side;
    /// ToDictionary throws if a left row appears twice in the alignment list, and the constructor
    /// does not catch that.
    /// </summary>
    private readonly Dictionary<int, int?> RowLeftToRight;

    /// <summary>
    /// Maps a right row to its position in the row alignment list, which is the row it takes in the
    /// result worksheet.
    /// </summary>
    private readonly Dictionary<int, int> RowRightToLeftIndex;

    private readonly Dictionary<int, int?> RowRightToLeft;

    private readonly Dictionary<int, int> RowLeftToRightIndex;

    /// <summary>
    /// The four column maps mirror the row maps and are built from the column alignment list.
    /// </summary>
    private readonly Dictionary<int, int?> ColLeftToRight;

    private readonly Dictionary<int, int> ColRightToLeftIndex;

    private readonly Dictionary<int, int?> ColRightToLeft;

    private readonly Dictionary<int, int> ColLeftToRightIndex;

    public MergedCellAligner(Worksheet leftWorksheet, Worksheet rightWorksheet,
        IReadOnlyList<MaybePair> rowAlignments, IReadOnlyList<MaybePair> columnAlignments)
    {
        LeftWorksheet = leftWorksheet;
        RightWorksheet = rightWorksheet;
        // Pairs with a null Left are skipped, so a right-only row has no entry here and lookups
        // for it find nothing.
        RowLeftToRight = rowAlignments.Where(p => p.Left.HasValue)
            .ToDictionary(p => p.Left!.Value, p => p.Right);
        // SelectWithIndex pairs each alignment with its list position; for the list (0,0),
        // (null,1), (1,2), left row 1 maps to index 2.
        RowLeftToRightIndex = rowAlignments
            .SelectWithIndex()
            .Where(p => p.value.Left.HasValue)
            .ToDictionary(p => p.value.Left!.Value, p => p.index);
        RowRightToLeft = rowAlignments.Where(p => p.Right.HasValue)
            .ToDictionary(p => p.Right!.Value, p => p.Left);
        RowRightToLeftIndex = rowAlignments
            .SelectWithIndex()
            .Where(p => p.value.Right.HasValue)
            .ToDictionary(p => p.value.Right!.Value, p => p.index);
        ColLeftToRight = columnAlignments.Where(p => p.Left.HasValue)
            .ToDictionary(p => p.Left!.Value, p => p.Right);
        ColLeftToRightIndex = columnAlignments
            .SelectWithIndex()
            .Where(p => p.value.Left.HasValue)
            .ToDictionary(p => p.value.Left!.Value, p => p.index);
        ColRightToLeft = columnAlignments.Where(p => p.Right.HasValue)
            .ToDictionary(p => p.Right!.Value, p => p.Left);
        ColRightToLeftIndex = columnAlignments
            .SelectWithIndex()
            .Where(p => p.value.Right.HasValue)
            .ToDictionary(p => p.value.Right!.Value, p => p.index);
    }

    public void TryToPreserveMergedCells(Worksheet result)
    {
        // Any exception from the mapping is logged with its message and stack trace and not
        // rethrown, so merges already applied to the result stay while later ones are skipped.
        try
        {
            TryToMapMergedCellsIntoResultWorksheet(result);
        }
        catch (Exception e)
        {
            log.Error("Error mapping merged cells: " + e.Message);
            log.Error(e.StackTrace);
        }
    }

    /// <summary>
    /// Result coordinates come only from the index maps, while the counterpart maps are used to
    /// test whether cells exist on the other side.
    /// </summary>
    private void TryToMapMergedCellsIntoResultWorksheet(Worksheet result)
    {
        // store these merged ranges against the origin (top left) of each range
        Dictionary<CellRef, CellBox> OldMerges = LeftWorksheet.Cells
            .GetMergedAreas()
            .Select(a => new CellBox(new CellRef(a.StartRow, a.StartColumn),
                new CellRef(a.EndRow, a.EndColumn)))
            .Select(b => (Cell: b, Origin: MapCellRefWithRowLeftToRightIndexForResult(b.TopLeft)))
            .Where(v => v.Origin.HasValue)
            .ToDictionary(v => v.Origin!.Value, v => v.Cell);

        // Attempt to remap each merged cell region from the right workbook to its equivalent in the result.
        // If the left worksheet had a merged cell range starting at the same origin, try to combine the two.
        // Otherwise, merge only when none of the cells in the range exist in the left worksheet.
        List<CellBox> newMerges =
            RightWorksheet.Cells.GetMergedAreas()
                .Select(a => new CellBox(new CellRef(a.StartRow, a.StartColumn),
                    new CellRef(a.EndRow, a.EndColumn)))
                .OrderBy(b => (b.TopLeft.Row, b.TopLeft.Col))
                .ToList();
        foreach (CellBox nm in newMerges)
        {
            // Right merges whose top-left row or column has no alignment position are skipped
            // entirely.
            if (MapCellRefWithRowRightToLeftIndexForResult(nm.TopLeft) is CellRef origin)
            {
                // Looking up by result origin pairs a left and a right merge only when both start
                // on the same aligned row and column.
                if (OldMerges.TryGetValue(origin, out CellBox oldMerge))
                {
                    // When the two cannot be reconciled, neither is merged here, and the left one
                    // stays in OldMerges for the final pass.
                    if (TryAdjustRangeForBlanks(oldMerge, nm, out CellBox? remapped))
                    {
                        CellBox r = remapped!.Value;
                        result.Cells.Merge(r.TopLeft.Row, r.TopLeft.Col, r.Height, r.Width);
                        // Remove the matched old merge
                        // So that it can't overlap with multiple new merges
                        OldMerges.Remove(origin);
                    }
                }
                else if (!IterateOver(nm).Select(MapCellRefWithRowRightToLeftIndex).Any(v => v.HasValue))
                {
                    // Reached only when no cell of the right region has both its row and column on
                    // the left, for example a region lying wholly in an inserted row; its corners
                    // are then mapped to result positions.
                    if (BoundNewMergeIntoResult(nm) is CellBox refNew)
                    {
                        result.Cells.Merge(refNew.TopLeft.Row, refNew.TopLeft.Col, refNew.Height, refNew.Width);
                    }
                }
            }
        }

        // Create any remaining merges from the old format in the result as best as possible
        foreach (CellBox oldMerge in OldMerges.Values)
        {
            // A leftover left merge is recreated only when each of its cells lies in a row or
            // column without a right counterpart.
            if (!IterateOver(oldMerge).Select(MapCellRefWithRowLeftToRightIndex).Any(v => v.HasValue))
            {
                if (MapMergedRegion(oldMerge) is CellBox refNew)
                {
                    result.Cells.Merge(refNew.TopLeft.Row, refNew.TopLeft.Col, refNew.Height, refNew.Width);
                }
            }
        }
    }

    /// <summary>
    /// Translates a right cell to its left counterpart, giving null unless both its row and its
    /// column have one.
    /// </summary>
    private CellRef? MapCellRefWithRowRightToLeftIndex(CellRef cellRef)
    {
        var X = RowRightToLeft.ValueOrDefault(cellRef.Row);
        var Y = ColRightToLeft.ValueOrDefault(cellRef.Col);
        return X is null || Y is null ? null : new CellRef(X.Value, Y.Value);
    }

    private CellRef? MapCellRefWithRowLeftToRightIndex(CellRef cellRef)
    {
        var X = RowLeftToRight.ValueOrDefault(cellRef.Row);
        var Y = ColLeftToRight.ValueOrDefault(cellRef.Col);
        return Y is null || X is null ? null : new CellRef(X.Value, Y.Value);
    }

    /// <summary>
    /// Translates a left cell to result coordinates through the list positions, giving null if
    /// either axis is missing from the alignment.
    /// </summary>
    private CellRef? MapCellRefWithRowLeftToRightIndexForResult(CellRef cellRef)
    {
        int? X = RowLeftToRightIndex.TryGetValue(cellRef.Row, out int row) ? row : null;
        int? Y = ColLeftToRightIndex.TryGetValue(cellRef.Col, out int col) ? col : null;
        return Y is null || X is null ? null : new CellRef(X.Value, Y.Value);
    }

    private CellRef? MapCellRefWithRowRightToLeftIndexForResult(CellRef cellRef)
    {
        int? X = RowRightToLeftIndex.TryGetValue(cellRef.Row, out int row) ? row : null;
        int? Y = ColRightToLeftIndex.TryGetValue(cellRef.Col, out int col) ? col : null;
        return X is null || Y is null ? null : new CellRef(X.Value, Y.Value);
    }

    /// <summary>
    /// Maps only the two corners, so the result box spans every alignment position between them,
    /// including rows or columns that exist on one side only.
    /// </summary>
    private CellBox? MapMergedRegion(CellBox b)
    {
        CellRef? start = MapCellRefWithRowLeftToRightIndexForResult(b.TopLeft);
        CellRef? end = MapCellRefWithRowLeftToRightIndexForResult(b.BottomRight);
        return start is null || end is null ? null : new CellBox(start.Value, end.Value);
    }

    private CellBox? BoundNewMergeIntoResult(CellBox b)
    {
        CellRef? start = MapCellRefWithRowRightToLeftIndexForResult(b.TopLeft);
        CellRef? end = MapCellRefWithRowRightToLeftIndexForResult(b.BottomRight);
        return start is null || end is null ? null : new CellBox(start.Value, end.Value);
    }

    /// <summary>
    /// Yields every cell of the box, Height rows by Width columns from its top-left, so a 2x3 box
    /// gives six cells.
    /// </summary>
    private static IEnumerable<CellRef> IterateOver(CellBox a)
    {
        return Enumerable.Range(a.TopLeft.Row, a.Height)
            .Product(Enumerable.Range(a.TopLeft.Col, a.Width))
            .Select(p => new CellRef(p.Item1, p.Item2));
    }

    /// <summary>
    /// Builds one result region from a left merge a and a right merge b that share a result origin,
    /// returning false when their cells disagree or a corner cannot be mapped.
    /// </summary>
    private bool TryAdjustRangeForBlanks(CellBox a, CellBox b, [NotNullWhen(true)] out CellBox? result)
    {
        result = null;
        // With equal sizes and a shared origin, the left region's mapped corners are used
        // directly.
        if (a.Width == b.Width && a.Height == b.Height)
        {
            result = MapMergedRegion(a);
            return result is not null;
        }

        List<CellRef> leftUnchanged = IterateOver(a).ToList();
        List<CellRef> rightUnchanged = IterateOver(b).ToList();

        // Rejects the pair if any left cell that survives on the right lands outside box b.
        if (leftUnchanged.Select(MapCellRefWithRowLeftToRightIndex).WhereNotNull()
            .Cast<CellRef>()
            .Except(rightUnchanged).Any())
        {
            return false;
        }

        // The reverse test requires that each right cell which also exists on the left falls
        // inside box a, so the two regions differ only by rows and columns present on one side.
        if (rightUnchanged.Select(MapCellRefWithRowRightToLeftIndex).WhereNotNull().Cast<CellRef>()
            .Except(leftUnchanged).Any())
        {
            return false;
        }

        // With rows aligned as (0,0), (1,1), (2,2), (3,3), (null,4), a left merge on rows 2-3 and
        // a right merge on rows 2-4 in the same columns pass both tests and combine into result
        // rows 2 to 4.
        CellBox? lhs = MapMergedRegion(a);
        CellBox? rhs = BoundNewMergeIntoResult(b);

        if (lhs is null || rhs is null)
        {
            return false;
        }

        // The end corner takes the larger of the two bottom-right values, so the combined box
        // covers both regions.
        int minRow = Math.Min(lhs.Value.TopLeft.Row, rhs.Value.TopLeft.Row);
        int minColumn = Math.Min(lhs.Value.TopLeft.Col, rhs.Value.TopLeft.Col);
        int maxRow = Math.Max(lhs.Value.BottomRight.Row, rhs.Value.BottomRight.Row);
        int maxColumn = Math.Max(lhs.Value.BottomRight.Col, rhs.Value.BottomRight.Col);
        result = new CellBox(new CellRef(minRow, minColumn), new CellRef(maxRow, maxColumn));
        return true;
    }
}
