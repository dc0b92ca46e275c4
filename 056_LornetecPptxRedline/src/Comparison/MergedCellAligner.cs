using System.Diagnostics.CodeAnalysis;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Pptx.Redline.Comparison;

/// <summary>
/// Determines which ranges of merged cells to mark in the comparison result.
/// </summary>
/// <remarks>
/// The existing rows and columns can be considered a bipartite graph where e.g. the last row of the left table is
/// accountable for the last row in the right table. <see cref="BipartiteMatching.GetMaximalMatching"/> finds the
/// maximal matching and <see cref="BipartiteMatching.GetAlignment{T}"/> transforms this into the biggest subset of
/// pairwise rectangles in the table that correspond to each other one-to-one
///
/// This class serves the following functionality:
/// - calculating the ranges of merged cell groups for the result table
/// - aligning the merged cell ranges of the left and right table.
/// </remarks>
internal class MergedCellAligner(
    List<AlignmentPair> rowAlignments,
    List<AlignmentPair> columnAlignments,
    List<MergedCellGroup> leftMergedCellGroups,
    List<MergedCellGroup> rightMergedCellGroups
)
{
    /// <summary>
    /// Keyed by left-table row, with the paired right row as the value, or null when the left row
    /// is unmatched. ToDictionary throws if a left index occurs twice, so each index may appear at
    /// most once in the alignment.
    /// </summary>
    private readonly Dictionary<int, int?> _resultTableMapToLeftTableRow = rowAlignments
        .Where(p => p.Left.HasValue).ToDictionary(
            p => p.Left!.Value,
            p => p.Right
        );

    /// <summary>
    /// Keyed by left-table row. The value is the position of the pair in the alignment list, which
    /// is the row index in the result table.
    /// </summary>
    private readonly Dictionary<int, int> _rightTableMapToResultTableRow = rowAlignments.SelectWithIndex()
        .Where(p => p.Item1.Left.HasValue).ToDictionary(
            p => p.Item1.Left!.Value,
            p => p.Item2
        );

    /// <summary>
    /// Keyed by right-table row, with the paired left row as the value, or null when the right row
    /// is unmatched.
    /// </summary>
    private readonly Dictionary<int, int?> _rightTableMapToLeftTableRow = rowAlignments
        .Where(p => p.Right.HasValue).ToDictionary(
            p => p.Right!.Value,
            p => p.Left
        );

    private readonly Dictionary<int, int?> _resultTableMapToLeftTableColumn = columnAlignments
        .Where(p => p.Left.HasValue).ToDictionary(
            p => p.Left!.Value,
            p => p.Right
        );

    private readonly Dictionary<int, int> _rightTableMapToResultTableColumn = columnAlignments.SelectWithIndex()
        .Where(p => p.Item1.Left.HasValue).ToDictionary(
            p => p.Item1.Left!.Value,
            p => p.Item2
        );

    private readonly Dictionary<int, int?> _rightTableMapToLeftTableColumn = columnAlignments
        .Where(p => p.Right.HasValue).ToDictionary(
            p => p.Right!.Value,
            p => p.Left
        );

    /// <summary>
    /// Keyed by right-table row, with its row index in the result table as the value.
    /// </summary>
    private readonly Dictionary<int, int> _resultTableMapToRightTableRow = rowAlignments.SelectWithIndex()
        .Where(p => p.Item1.Right.HasValue).ToDictionary(
            p => p.Item1.Right!.Value,
            p => p.Item2
        );

    private readonly Dictionary<int, int> _resultTableMapToRightTableColumn = columnAlignments.SelectWithIndex()
        .Where(p => p.Item1.Right.HasValue).ToDictionary(
            p => p.Item1.Right!.Value,
            p => p.Item2
        );

    /// <summary>
    /// Calculates the merged cell groups of the result table.
    /// </summary>
    /// <remarks>
    /// A right MergedCellGroup whose TopLeft coincides with the TopLeft of a left MergedCellGroup is combined with it.
    /// Any other right MergedCellGroup is kept when none of its cells has a counterpart in the left table, and the
    /// remaining left MergedCellGroups are kept when none of their cells has a counterpart in the right table.
    /// </remarks>
    /// <returns><see cref="MergedCellGroup"/>s in the coordinates of the result table.</returns>
    public IEnumerable<MergedCellGroup> CalculateMergedCellGroupsForResultTable()
    {
        // Left groups are keyed by where their top-left lands in the result table. Groups whose
        // top-left row or column has no result position are left out entirely. Two left groups
        // landing on the same result cell would make ToDictionary throw.
        Dictionary<CellRef, MergedCellGroup> leftMap = leftMergedCellGroups
            .Select(AttachResultTableIndex)
            .Where(p => p.Item2 is not null).ToDictionary(p => p.Item2!.Value, p => p.Item1);

        // Ordering by top-left row, then column, makes the output order independent of the input
        // list order.
        foreach (
            MergedCellGroup rightGroup in rightMergedCellGroups.OrderBy(b => (b.TopLeft.Row, b.TopLeft.Col))
        )
        {
            // A right group whose top-left has no result position is never emitted.
            CellRef? topLeftInResult = this.MapToRightTableRef(rightGroup.TopLeft);
            if (topLeftInResult is null)
                continue;

            if (leftMap.TryGetValue(topLeftInResult.Value, out MergedCellGroup leftGroup))
            {
                // When the pair cannot be joined, the left group stays in the map and is judged
                // again by the trailing loop.
                if (!TryJointlyExtendMergedCellGroup(leftGroup, rightGroup,
                    out MergedCellGroup? combinedGroup))
                    continue;

                yield return combinedGroup.Value;
                // Removing the joined left group keeps the trailing loop from emitting it a second
                // time.
                leftMap.Remove(topLeftInResult.Value);
                continue;
            }

            // True when any cell of the right group has a counterpart cell in the left table. Such
            // a group overlaps left content that is not merged at the same place, so it is dropped
            // rather than shown.
            bool topLeftCellHasNoCorrespondingLeftTable = rightGroup.GetReferences()
                .Select(this.MapToLeftTableRef)
                .WhereNotNull()
                .Any();

            if (topLeftCellHasNoCorrespondingLeftTable)
                continue;

            MergedCellGroup? groupDerivedFromRightTable = this.MapToRightTableRef(rightGroup);
            if (groupDerivedFromRightTable is null)
                continue;

            yield return groupDerivedFromRightTable.Value;
        }

        foreach (MergedCellGroup g in leftMap.Values)
        {
            // True when any cell of the left group has a counterpart in the right table. Left
            // groups that reach this loop were not joined with a right group at the same top-left,
            // so overlapping ones are dropped.
            bool areaContainsNewCells = g.GetReferences()
                .Select(this.InverseMapToResultTableRef).WhereNotNull().Any();

            if (areaContainsNewCells)
                continue;

            MergedCellGroup? groupDerivedFromResultTable = this.MapToResultTableRef(g);
            if (groupDerivedFromResultTable is null)
                continue;

            yield return groupDerivedFromResultTable.Value;
        }
    }

    /// <summary>
    /// Create a new <see cref="MergedCellGroup"/> given an existing left and right <see cref="MergedCellGroup"/> by
    /// computing the values for TopLeft and BottomRight so that they contain both groups.
    /// </summary>
    /// <returns><c>true</c> with the new <see cref="MergedCellGroup"/> that contains both the left and right groups,
    /// or <c>false</c> if the groups can't be combined.</returns>
    private bool TryJointlyExtendMergedCellGroup(
        MergedCellGroup left,
        MergedCellGroup right,
        [NotNullWhen(true)] out MergedCellGroup? result
    )
    {
        result = null;
        // Equal size is taken as enough to join the groups, so only the left group's result
        // position is used and the right group's extent is not checked.
        if (left.Width == right.Width && left.Height == right.Height)
        {
            result = this.MapToResultTableRef(left);
            return result != null;
        }

        // Unequal sizes are joined only when neither group has a cell whose counterpart falls
        // outside the other group.
        if (!this.CorrespondToTheSameRowAndColumnIntervals(left, right))
            return false;

        MergedCellGroup? resultGroupDerivedFromLeftTable = this.MapToResultTableRef(left);
        MergedCellGroup? resultGroupDerivedFromRightTable = this.MapToRightTableRef(right);
        if (resultGroupDerivedFromLeftTable is null || resultGroupDerivedFromRightTable is null)
            return false;

        // The result spans both mapped rectangles. For example, left mapped to (2,1)-(3,1) and
        // right mapped to (2,1)-(2,2) give (2,1)-(3,2).
        int minRow = Math.Min(
            resultGroupDerivedFromLeftTable.Value.TopLeft.Row,
            resultGroupDerivedFromRightTable.Value.TopLeft.Row
        );
        int minCol = Math.Min(
            resultGroupDerivedFromLeftTable.Value.TopLeft.Col,
            resultGroupDerivedFromRightTable.Value.TopLeft.Col
        );
        int maxRow = Math.Max(
            resultGroupDerivedFromLeftTable.Value.BottomRight.Row,
            resultGroupDerivedFromRightTable.Value.BottomRight.Row
        );
        int maxCol = Math.Max(
            resultGroupDerivedFromLeftTable.Value.BottomRight.Col,
            resultGroupDerivedFromRightTable.Value.BottomRight.Col
        );

        result = new MergedCellGroup(new CellRef(minRow, minCol), new CellRef(maxRow, maxCol));
        return true;
    }

    private bool CorrespondToTheSameRowAndColumnIntervals(MergedCellGroup first, MergedCellGroup other)
    {
        var firstReferences = first.GetReferences().ToList();
        var otherReferences = other.GetReferences().ToList();
        // Every left cell that has a right counterpart must lie inside the right group. Cells with
        // no counterpart are ignored.
        if (firstReferences.Select(InverseMapToResultTableRef).WhereNotNull().Cast<CellRef>()
            .Except(otherReferences).Any())
            return false;

        // The same check in the other direction: every right cell with a left counterpart must lie
        // inside the left group.
        return !otherReferences.Select(MapToLeftTableRef).WhereNotNull().Cast<CellRef>()
            .Except(firstReferences).Any();
    }

    /// <summary>
    /// Pairs a left group with the result-table position of its top-left, or null when that cell
    /// has no result position.
    /// </summary>
    private (MergedCellGroup, CellRef?) AttachResultTableIndex(MergedCellGroup b) =>
        (b, this.MapToResultTableRef(b.TopLeft));

    /// <summary>
    /// Gets an equivalent <see cref="CellRef"/> from the right table given a <see cref="CellRef"/> from the left table.
    /// </summary>
    /// <returns>The mapped <see cref="CellRef"/> (from the right table) or <c>null</c> if none exists.</returns>
    private CellRef? InverseMapToResultTableRef(CellRef b)
    {
        int? mappedRow = _resultTableMapToLeftTableRow.ValueOrDefault(b.Row);
        int? mappedColumn = _resultTableMapToLeftTableColumn.ValueOrDefault(b.Col);
        return mappedRow != null && mappedColumn != null ? new CellRef(mappedRow.Value, mappedColumn.Value) : null;
    }

    /// <summary>
    /// Gets an equivalent <see cref="CellRef"/> from the left table given a <see cref="CellRef"/> from the right table.
    /// </summary>
    /// <returns>The mapped <see cref="CellRef"/> (from the left table) or <c>null</c> if none exists.</returns>
    private CellRef? MapToLeftTableRef(CellRef b)
    {
        int? mapped_column = _rightTableMapToLeftTableColumn.ValueOrDefault(b.Col);
        int? mapped_rowz = _rightTableMapToLeftTableRow.ValueOrDefault(b.Row);
        return mapped_column != null && mapped_rowz != null ? new CellRef(mapped_rowz.Value, mapped_column.Value) : null;
    }

    /// <summary>
    /// Gets an equivalent <see cref="CellRef"/> from the result table given a <see cref="CellRef"/> from the left table.
    /// </summary>
    /// <returns>The mapped <see cref="CellRef"/> (from the result table) or <c>null</c> if none exists.</returns>
    private CellRef? MapToResultTableRef(CellRef b)
    {
        // Both the row and the column must have a result position, otherwise the cell maps to
        // null.
        int? mappedRow = _rightTableMapToResultTableRow.TryGetValue(b.Row, out int ret) ? ret : null;
        int? mappedCol = _rightTableMapToResultTableColumn.TryGetValue(b.Col, out int ret2) ? ret2 : null;
        return mappedCol != null && mappedRow != null ? new(mappedRow.Value, mappedCol.Value) : null;
    }

    /// <summary>
    /// Gets an equivalent <see cref="CellRef"/> from the result table given a <see cref="CellRef"/> from the right table.
    /// </summary>
    /// <returns>The mapped <see cref="CellRef"/> (from the result table) or <c>null</c> if none exists.</returns>
    private CellRef? MapToRightTableRef(CellRef b)
    {
        int? mappedRow = _resultTableMapToRightTableRow.TryGetValue(b.Row, out int ret) ? ret : null;
        int? mapped_column = _resultTableMapToRightTableColumn.TryGetValue(b.Col, out int ret2) ? ret2 : null;
        return mappedRow != null && mapped_column != null ? new(mappedRow.Value, mapped_column.Value) : null;
    }

    /// <summary>
    /// Gets an equivalent <see cref="MergedCellGroup"/> from the result table given a <see cref="MergedCellGroup"/> from the left table.
    /// </summary>
    /// <returns>The mapped <see cref="MergedCellGroup"/> (from the result table) or <c>null</c> if none exists.</returns>
    private MergedCellGroup? MapToResultTableRef(MergedCellGroup b)
    {
        // Only the two corners are mapped. Cells between them are not checked, so the mapped
        // rectangle may cover result rows or columns that come from the other table.
        CellRef? mapped_top_left = this.MapToResultTableRef(b.TopLeft);
        CellRef? bottomRight = this.MapToResultTableRef(b.BottomRight);
        return mapped_top_left != null && bottomRight != null ? new(mapped_top_left.Value, bottomRight.Value) : null;
    }

    /// <summary>
    /// Gets an equivalent <see cref="MergedCellGroup"/> from the result table given a <see cref="MergedCellGroup"/> from the right table.
    /// </summary>
    /// <returns>The mapped <see cref="MergedCellGroup"/> (from the result table) or <c>null</c> if none exists.</returns>
    private MergedCellGroup? MapToRightTableRef(MergedCellGroup b)
    {
        CellRef? mapped_top_left = this.MapToRightTableRef(b.TopLeft);
        CellRef? bottomRight = this.MapToRightTableRef(b.BottomRight);
        return mapped_top_left != null && bottomRight != null ? new(mapped_top_left.Value, bottomRight.Value) : null;
    }
}
