using System;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Resolves a cell's box from a grid cell: grid prefix offsets → ideal span,
/// rescaled for cell spacing; the border-resolved horizontal sides
/// (<see cref="TableBorderGeometry"/>); and the border and content boxes inside
/// them. Span widths are prefix-offset DIFFERENCES, not sums of per-column
/// floats, so merged cells stay flush.
/// </summary>
internal static class TableCellBoxResolver
{
    internal static CellBox Resolve(
        in GridCell gridCell, TableRow row, double x, in TableFrameBuilder.RowLayoutEnv env,
        in CellMargins tableMargins, double cellSpacing, in TableBorderInsets rowBorders)
    {
        int startCol = gridCell.Start;
        int endCol = gridCell.End;
        double[] colOffsets = env.Geometry.Offsets;
        double gridWidth = colOffsets[colOffsets.Length - 1];
        int lastCol = colOffsets.Length - 1;
        // Spacing-aware re-fit: before, between and after the columns, a gap of
        // twice the cell spacing lies outside any cell. scale shrinks the grid
        // offsets so the cells plus the gap slots fit the grid width.
        double gapTotal = 2 * cellSpacing;
        // With a grid width of 100, 3 columns and a spacing of 2, the gap is 4 and scale = (100 -
        // 12) / 100 = 0.88. Scale is clamped at 0 when the gaps exceed the width.
        double scale = cellSpacing > 0 && gridWidth > 0
            ? Math.Max(0, (gridWidth - (gapTotal * (lastCol + 1))) / gridWidth)
            : 1;
        // The left edge adds startCol + 1 gaps and the right edge adds endCol gaps, so one gap
        // slot lies between adjacent cells. This assumes End is an exclusive offset index.
        double cellX = (colOffsets[startCol] * scale) + (gapTotal * (startCol + 1));
        double cellX2 = (colOffsets[endCol] * scale) + (gapTotal * endCol);

        TableBorderGeometry.CellHorizontalBorders horizontalBorders = TableBorderGeometry.ResolveCellHorizontalBorders(
            row,
            gridCell.CellIndex,
            in rowBorders,
            leadingColumn: startCol == 0,
            trailingColumn: endCol >= lastCol);

        // Half the outer left reserve shifts every cell right, applied once here.
        double reserveShift = env.OuterLeftReserve / 2;
        double spanLeft = x + cellX + reserveShift;
        double spanRight = x + cellX2 + reserveShift;

        CellMargins resolvedMargins = gridCell.Cell.Properties.Margins.Resolve(tableMargins);

        // The border box sits inside the cell's left inset and the margin-aware
        // right inset.
        double boxX = spanLeft + horizontalBorders.LeftInset;
        double boxRight = spanRight - horizontalBorders.BoxRightInset(resolvedMargins.Right);
        // Widths are floored at 0 when the insets or margins exceed the span.
        double boxW = Math.Max(0, boxRight - boxX);

        // The content box sits inside the larger of margin and border inset on
        // each side.
        double contentX = spanLeft + Math.Max(resolvedMargins.Left, horizontalBorders.LeftInset);
        // The right side uses RightInset, not the own right side, so content clears the wider
        // neighbouring boundary.
        double contentRight = spanRight - Math.Max(resolvedMargins.Right, horizontalBorders.RightInset);
        double contentW = Math.Max(0, contentRight - contentX);

        return new CellBox(startCol, endCol, boxX, boxW, contentX, contentW, resolvedMargins);
    }

    /// <summary>
    /// A cell's box: grid span, border box, content box and resolved margins.
    /// </summary>
    internal readonly record struct CellBox(
        int Start, int End, double CellX, double CellWidth,
        double ContentX, double ContentWidth, CellMargins Margins);
}
