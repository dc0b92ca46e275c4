using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The boundary clearance a row keeps past the band edge above it: the leading border or
/// gridline strip plus the row's cell spacing, and the bottom reserve below it
/// (§17.4.45/.29/.80).
/// </summary>
internal sealed class RowBoundaryReserves
{
    private readonly TableModel _table;
    private readonly TableFrameBuilder.ColumnGeometry _geometry;
    private readonly TableBorderInsets _borders;

    public RowBoundaryReserves(
        TableModel table,
        TableFrameBuilder.ColumnGeometry geometry,
        TableBorderInsets borders)
    {
        _table = table;
        _geometry = geometry;
        _borders = borders;
    }

    /// <summary>
    /// A row's own spacing overrides the table-wide spacing from the column geometry.
    /// </summary>
    private double CellSpacing(int rowIndex) =>
        _table.Rows[rowIndex].Properties.CellSpacing ?? _geometry.CellSpacing;

    private double MaxBorderBottom(int rowIndex)
    {
        var borders = TableBorderGeometry.RowInsets(
            _table,
            _table.Rows[rowIndex],
            in _borders);

        return TableFrameBuilder.LeadingTopBorderReserve(
            _table,
            rowIndex,
            in _geometry,
            borders.Top);
    }

    private double GridlineStrip(int rowIndex, RowFrame? rowAbove) =>
        TableBorderGeometry.InterRowGridlineStrip(
            _table, 
            rowAbove?.Source, 
            _table.Rows[rowIndex],
            in _borders, 
            _table.Properties.CellMargins, 
            CellSpacing(rowIndex));

    // Full leading reserve below the band edge: the row's border/gridline strip plus twice
    // its own cell spacing.
    internal double LeadingGap(int sourceRow, RowFrame? rowAbove) =>
        LeadingBorder(sourceRow, rowAbove) + 2 * CellSpacing(sourceRow);

    // The border/gridline strip alone: the inter-row strip when a row lies above, otherwise
    // the first row's top border reserve.
    internal double LeadingBorder(int sourceRow, RowFrame? rowAbove) =>
        rowAbove != null ? GridlineStrip(sourceRow, rowAbove) : MaxBorderBottom(sourceRow);

    // Bottom strip: the resolved bottom border plus twice the row's own cell spacing.
    internal double BottomReserve(int sourceRow) =>
        TableBorderGeometry.MaxEffectiveBottomBorder(
            _table.Rows[sourceRow],
            TableBorderGeometry.RowBorders(_table, _table.Rows[sourceRow])?.Bottom) +
        2 * CellSpacing(sourceRow);
}
