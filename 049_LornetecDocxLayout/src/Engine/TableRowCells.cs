using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The run state the row walk decides once per cell and once per row, so the
/// height measure and the placement that follows it cannot make different
/// choices from the same reads.
/// </summary>
internal static class TableRowCells
{
    /// <summary>
    /// Merged into another cell: a vertical-merge continuation, or an
    /// <c>hMerge</c> continuation.
    /// </summary>
    internal static bool IsAbsorbed(in TableFrameBuilder.ColumnGeometry geometry, int rowIndex, in GridCell cell) =>
        geometry.Grid.IsMergedContinuation(rowIndex, cell.CellIndex) || cell.IsHorizontalMergeContinuation;

    /// <summary>
    /// Starts on or past the overband walk limit. The tolerance allows for
    /// snapped offsets.
    /// </summary>
    internal static bool IsZeroed(in TableFrameBuilder.ColumnGeometry geometry, in GridCell cell) =>
        geometry.OverbandWalkLimit is { } walkLimit
        && geometry.Offsets[cell.Start] >= walkLimit - 0.01;

    /// <summary>
    /// Gets height, marks, borders, and content. Anything else is state the
    /// restart above it already carries.
    /// </summary>
    internal static bool LaysOut(in TableFrameBuilder.ColumnGeometry geometry, int rowIndex, in GridCell cell) =>
        !IsAbsorbed(in geometry, rowIndex, in cell) && !IsZeroed(in geometry, in cell);
}
