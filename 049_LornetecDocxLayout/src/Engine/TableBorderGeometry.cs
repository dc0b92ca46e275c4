using System;
using System.Collections.Generic;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Pure border-geometry math for the layout engine's tables — no Skia, no engine
/// state — so the border arithmetic that drives every table row, cell box and
/// paginator decision has one canonical statement, built on resolved border sides.
/// </summary>
internal static class TableBorderGeometry
{
    /// <summary>
    /// The space a border reserves, in points. An absent border reserves none.
    /// </summary>
    internal static double ReservedBorderThickness(TableBorder? border) =>
        border?.ReservedThicknessPoints ?? 0;

    /// <summary>
    /// The border set for a row — the row's conditionalFormat exception sides
    /// layered over the banded table default, per side. A side the exception
    /// omits inherits the table default rather than disappearing.
    /// </summary>
    internal static TableBorders RowBorders(TableModel table, TableRow row)
    {
        TableBorders defaultBorders = table.Properties.Borders;
        TableBorders exception = row.Properties.ExceptionBorders;
        if (exception is null)
        {
            return defaultBorders;
        }
        // Without table defaults the exception stands alone, and the sides it omits stay absent.
        if (defaultBorders is null)
        {
            return exception;
        }
        // The sides are merged one by one, so an exception that sets only Top still inherits the
        // other five sides.
        return new TableBorders
        {
            Top = exception.Top ?? defaultBorders.Top,
            Left = exception.Left ?? defaultBorders.Left,
            Bottom = exception.Bottom ?? defaultBorders.Bottom,
            Right = exception.Right ?? defaultBorders.Right,
            InsideHorizontal = exception.InsideHorizontal ?? defaultBorders.InsideHorizontal,
            InsideVertical = exception.InsideVertical ?? defaultBorders.InsideVertical,
        };
    }

    /// <summary>
    /// Table border insets resolved for <paramref name="row"/>. A row with a
    /// conditional-formatting exception takes its top, left, right and inside
    /// insets from <see cref="RowBorders"/>; rows without an exception return
    /// <paramref name="tableInsets"/> unchanged.
    /// </summary>
    internal static TableBorderInsets RowInsets(TableModel table, TableRow row, in TableBorderInsets tableInsets)
    {
        // Rows without an exception return the table insets untouched, including Bottom. Rows with
        // one overwrite every side except Bottom.
        if (row.Properties.ExceptionBorders is null)
        {
            return tableInsets;
        }
        TableBorders borders = RowBorders(table, row);
        // RowBorders may still return null when both the table and the exception borders are
        // absent, and each side then reserves 0.
        TableBorderInsets result = tableInsets with
        {
            Top = ReservedBorderThickness(borders?.Top),
            Left = ReservedBorderThickness(borders?.Left),
            Right = ReservedBorderThickness(borders?.Right),
            InsideHorizontal = ReservedBorderThickness(borders?.InsideHorizontal),
            InsideVertical = ReservedBorderThickness(borders?.InsideVertical),
        };
        return result;
    }

    /// <summary>
    /// The inside-horizontal inset that draws <paramref name="row"/>'s bottom
    /// edge — the row's own conditionalFormat exception insideH, or the table
    /// level.
    /// </summary>
    internal static double RowInsideHorizontal(TableModel table, TableRow row, in TableBorderInsets tableInsets)
    {
        if (row.Properties.ExceptionBorders is not null)
        {
            return ReservedBorderThickness(RowBorders(table, row)?.InsideHorizontal);
        }
        return tableInsets.InsideHorizontal;
    }

    // A cell's effective interior border on a horizontal edge — its own side,
    // else the supplied row/table-level default. The level itself for an
    // empty row.
    internal static double MaxEffectiveInteriorBottom(TableRow row, double insideHorizontal) =>
        MaxEffectiveSide(row, static borders => borders?.Bottom, insideHorizontal);

    internal static double MaxEffectiveInteriorTop(TableRow row, double insideHorizontal) =>
        MaxEffectiveSide(row, static borders => borders?.Top, insideHorizontal);

    private static double MaxEffectiveSide(
        TableRow row,
        Func<TableCellBorders?, TableBorder?> side,
        double tableLevel)
    {
        if (row.Cells.Count == 0)
        {
            return tableLevel;
        }
        // Starting at 0 makes the result never negative. With no cells the loop would leave 0, so
        // the empty row returns the level instead.
        double result = 0;
        foreach (TableCell cell in row.Cells)
        {
            result = Math.Max(result, ResolvedSide(side(cell.Properties.CellBorders), tableLevel));
        }
        return result;
    }

    // A cell's effective bottom-border reservation — its own side when declared,
    // else the supplied level (= the table-level bottom).
    internal static double MaxEffectiveBottomBorder(TableRow row, TableBorder? tableBottom)
    {
        // An empty row reserves the table bottom rather than nothing.
        if (row.Cells.Count == 0)
        {
            return ReservedBorderThickness(tableBottom);
        }
        double result = 0;
        foreach (TableCell cell in row.Cells)
        {
            result = Math.Max(
                result,
                ReservedBorderThickness(cell.Properties.CellBorders?.Bottom ?? tableBottom));
        }
        return result;
    }

    // The table's leading (first) and trailing (last) cell, taken from the first
    // laying-out row that has cells. Fully hidden rows are skipped. Null when no
    // such row exists.
    internal static TableCell LeadingCell(TableModel table) => ExtremeCell(table, leading: true);

    internal static TableCell TrailingCell(TableModel table) => ExtremeCell(table, leading: false);

    private static TableCell ExtremeCell(TableModel table, bool leading)
    {
        TableRow row = FirstLayingOutRowWithCells(table);
        // Null when every row is fully hidden or has no cells. Otherwise the row has at least one
        // cell, so both indexes below are valid.
        if (row is null)
        {
            return null;
        }
        if (!leading)
        {
            IReadOnlyList<TableCell> cells = row.Cells;
            return cells[cells.Count - 1];
        }
        return row.Cells[0];
    }

    private static TableRow FirstLayingOutRowWithCells(TableModel table)
    {
        foreach (TableRow row in table.Rows)
        {
            if (!HiddenParagraphFilter.IsRowFullyHidden(row) && row.Cells.Count != 0)
            {
                return row;
            }
        }
        return null;
    }

    // The leading cell's left side, resolved against the row's insets; the
    // table-level left inset when no row lays out.
    internal static double LeadingCellResolvedLeft(TableModel table, in TableBorderInsets insets)
    {
        TableRow row = FirstLayingOutRowWithCells(table);
        if (row is null)
        {
            return insets.Left;
        }
        // The row's own insets are used, so an exception on the first laying-out row overrides the
        // table-level left.
        return ResolvedSide(row.Cells[0].Properties.CellBorders?.Left, RowInsets(table, row, in insets).Left);
    }

    // The trailing cell's right side, resolved against the row's insets; the
    // table-level right inset when no row lays out.
    internal static double TrailingCellResolvedRight(TableModel table, in TableBorderInsets insets)
    {
        TableRow row = FirstLayingOutRowWithCells(table);
        if (row is null)
        {
            return insets.Right;
        }
        IReadOnlyList<TableCell> cells = row.Cells;
        return ResolvedSide(cells[cells.Count - 1].Properties.CellBorders?.Right, RowInsets(table, row, in insets).Right);
    }

    // A declared side's reservation, else the supplied table level.
    internal static double ResolvedSide(TableBorder? declared, double tableLevel)
    {
        // An absent declared side falls back to the level. A declared side reserves its own
        // thickness, even when that is thinner than the level.
        if (!declared.HasValue)
        {
            return tableLevel;
        }
        return ReservedBorderThickness(declared);
    }

    /// <summary>
    /// Resolves a cell's own left/right sides (the table's outer side on a leading
    /// or trailing column or where no neighbour exists, insideVertical otherwise)
    /// and the boundary sides, the wider of the cell's own side and the
    /// neighbouring cell's facing side.
    /// </summary>
    internal static CellHorizontalBorders ResolveCellHorizontalBorders(
        TableRow row, int cellIndex, in TableBorderInsets insets, bool leadingColumn, bool trailingColumn)
    {
        TableCellBorders? borders = row.Cells[cellIndex].Properties.CellBorders;
        int preceding = PrecedingCellIndex(row, cellIndex);
        // A cell with no non-continuation cell before it takes the table's outer left level even
        // off the leading column, so its edge is never resolved as an inside border.
        double ownLeft = ResolvedSide(
            borders?.Left,
            leadingColumn || preceding < 0 ? insets.Left : insets.InsideVertical);
        // With no preceding cell there is no facing side to widen against, so the boundary equals
        // the own side.
        double boundaryLeft = preceding < 0
            ? ownLeft
            : Math.Max(ownLeft, ResolvedSide(row.Cells[preceding].Properties.CellBorders?.Right, insets.InsideVertical));
        int following = FollowingCellIndex(row, cellIndex);
        // The right side mirrors the left: the outer right level applies on the trailing column or
        // when no following cell exists.
        double ownRight = ResolvedSide(
            borders?.Right,
            trailingColumn || following < 0 ? insets.Right : insets.InsideVertical);
        double boundaryRight = following < 0
            ? ownRight
            : Math.Max(ownRight, ResolvedSide(row.Cells[following].Properties.CellBorders?.Left, insets.InsideVertical));
        return new CellHorizontalBorders(ownLeft, ownRight, boundaryLeft, boundaryRight);
    }

    // The nearest cell before cellIndex that is not a horizontal-merge
    // continuation, or -1.
    internal static int PrecedingCellIndex(TableRow row, int cellIndex)
    {
        // Horizontal-merge continuations are skipped, so the neighbour is the cell that owns the
        // merged span.
        for (int i = cellIndex - 1; i >= 0; i--)
        {
            if (row.Cells[i].Properties.HorizontalMerge != HorizontalMerge.Continue)
            {
                return i;
            }
        }
        return -1;
    }

    // The nearest cell after cellIndex that is not a horizontal-merge
    // continuation, or -1.
    internal static int FollowingCellIndex(TableRow row, int cellIndex)
    {
        for (int i = cellIndex + 1; i < row.Cells.Count; i++)
        {
            if (row.Cells[i].Properties.HorizontalMerge != HorizontalMerge.Continue)
            {
                return i;
            }
        }
        return -1;
    }

    // The last row that is not entirely hidden, or null.
    internal static TableRow LastLayingOutRow(TableModel table)
    {
        // Scans from the end, so trailing hidden rows are passed over.
        for (int r = table.Rows.Count - 1; r >= 0; r--)
        {
            if (!HiddenParagraphFilter.IsRowFullyHidden(table.Rows[r]))
            {
                return table.Rows[r];
            }
        }
        return null;
    }

    internal static double MaxResolvedTopMargin(TableRow row, in CellMargins tableMargins)
    {
        double result = 0;
        foreach (TableCell cell in row.Cells)
        {
            // Each cell's margins fall back to the table margins before the tallest top is taken.
            result = Math.Max(result, cell.Properties.Margins.Resolve(tableMargins).Top);
        }
        return result;
    }

    // True when any cell in the row reserves a top border. Undeclared top
    // reservations fall back to the table inside-horizontal level.
    internal static bool AnyCellOwnsTopBorder(TableRow row, double insideHorizontal)
    {
        foreach (TableCell cell in row.Cells)
        {
            if (ResolvedSide(cell.Properties.CellBorders?.Top, insideHorizontal) > 0)
            {
                return true;
            }
        }
        return false;
    }

    // The interior-boundary strip between two rows, less the lower row's
    // tallest resolved top margin — unless the strip is empty or a cell in the
    // lower row reserves a top border. Never negative.
    internal static double NettedGridlineStrip(
        double gridline, TableRow lowerRow, double insideHorizontal, in CellMargins tableMargins)
    {
        // A non-positive strip is returned clamped to zero. A lower-row cell that reserves a top
        // border also keeps the full strip, because its border cannot overlap its margin.
        if (gridline <= 0 || AnyCellOwnsTopBorder(lowerRow, insideHorizontal))
        {
            return Math.Max(0, gridline);
        }
        // With a strip of 3 and a tallest top margin of 5, this gives max(0, -2) = 0.
        return Math.Max(0, gridline - MaxResolvedTopMargin(lowerRow, in tableMargins));
    }

    // The boundary band between two rows: the max over each row's OWN edge
    // width — the upper row's tallest effective interior bottom (a null upper
    // row contributes nothing) and the lower row's tallest effective interior
    // top.
    internal static double InterRowBand(
        TableRow upperRow, TableRow lowerRow, double upperInsideHorizontal, double lowerInsideHorizontal) =>
        Math.Max(
            ReferenceEquals(upperRow, null) ? 0 : MaxEffectiveInteriorBottom(upperRow, upperInsideHorizontal),
            MaxEffectiveInteriorTop(lowerRow, lowerInsideHorizontal));

    // The gridline strip between two rows (a null upper row is the table top
    // edge); netted against the lower row's top margins when the table has no
    // row spacing.
    internal static double InterRowGridlineStrip(
        TableModel table, TableRow upperRow, TableRow lowerRow,
        in TableBorderInsets tableInsets, in CellMargins tableMargins, double rowSpacing)
    {
        double lowerInsideHorizontal = RowInsideHorizontal(table, lowerRow, in tableInsets);
        // A null upper row is the table top edge and has no inside-horizontal level of its own.
        double upperInsideHorizontal = ReferenceEquals(upperRow, null)
            ? 0
            : RowInsideHorizontal(table, upperRow, in tableInsets);
        double gridlineStrip = InterRowBand(upperRow, lowerRow, upperInsideHorizontal, lowerInsideHorizontal);
        // Netting against margins only applies without row spacing. With spacing the rows are
        // separated and the full band is kept.
        return rowSpacing > 0
            ? gridlineStrip
            : NettedGridlineStrip(gridlineStrip, lowerRow, lowerInsideHorizontal, in tableMargins);
    }

    /// <summary>
    /// Per-cell horizontal border geometry: the cell's OWN left/right sides and
    /// the BOUNDARY sides (the wider of the cell's own side and its neighbour's
    /// facing side). <see cref="LeftInset"/> is half the cell's own left side;
    /// <see cref="RightInset"/> is half the right boundary plus half the amount
    /// the left boundary exceeds the own left side.
    /// </summary>
    internal readonly record struct CellHorizontalBorders(
        double OwnLeft, double OwnRight, double BoundaryLeft, double BoundaryRight)
    {
        public double LeftInset => OwnLeft / 2;

        /// <summary>
        /// The amount the left boundary exceeds the own left side is moved to the right inset. With
        /// own left 1, boundary left 3 and boundary right 2, this is 2/2 + (3-1)/2 = 2.
        /// </summary>
        public double RightInset => BoundaryRight / 2 + (BoundaryLeft - OwnLeft) / 2;

        /// <summary>
        /// The box's right inset given the resolved right margin: the right
        /// inset less the margin, floored at half the cell's own right side.
        /// </summary>
        public double BoxRightInset(double rightMargin) =>
            Math.Max(OwnRight / 2, RightInset - rightMargin);
    }
}
