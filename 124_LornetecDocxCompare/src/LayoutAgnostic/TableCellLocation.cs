namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Grid position of a cell-anchored paragraph unit: which table, which row, which cell,
/// and the row's cell count.
/// </summary>
internal sealed record TableCellLocation(string TableKey, int RowIndex, int CellIndex, int CellCount);
