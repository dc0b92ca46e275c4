namespace Lornetec.Docx.Layout.Model;

/// <summary>A <c>w:tbl</c> block-level table: rows (each a tr), model-only.</summary>
public sealed record TableModel(IReadOnlyList<TableRow> Rows) : DocumentBlock
{
    /// <summary>
    /// Table grid (column widths) from <c>w:tblGrid/w:gridCol</c>, or
    /// <see cref="TableGrid.Empty"/> when absent.
    /// </summary>
    public TableGrid Grid { get; init; } = TableGrid.Empty;
    
    /// <summary>
    /// Defaults to TableProperties.Default, so a table built without explicit properties never
    /// holds null.
    /// </summary>
    public TableProperties Properties { get; init; } = TableProperties.Default;
}

/// <summary>A <c>w:tr</c> table-row: ordered cells, model-only.</summary>
public sealed record TableRow(IReadOnlyList<TableCell> Cells) : Node
{
    /// <summary>
    /// Defaults to TableRowProperties.Default when the row sets none.
    /// </summary>
    public TableRowProperties Properties { get; init; } = TableRowProperties.Default;
}

/// <summary>
/// A <c>w:tc</c> table-cell: ordered block-level children (paragraphs and/or
/// nested tables), model-only.
/// </summary>
public sealed record TableCell(IReadOnlyList<DocumentBlock> Blocks) : Node
{
    /// <summary>
    /// Defaults to TableCellProperties.Default when the cell sets none.
    /// </summary>
    public TableCellProperties Properties { get; init; } = TableCellProperties.Default;
}

/// <summary>
/// Widths-only table grid resolved from <c>w:tblGrid/w:gridCol@w:w</c>. Empty
/// for a table without a grid.
/// </summary>
public sealed record TableGrid(IReadOnlyList<double> ColumnWidths)
{
    /// <summary>
    /// Shared empty grid: a table without w:tblGrid reuses this instance, so its ColumnCount is 0.
    /// </summary>
    public static TableGrid Empty { get; } = new(Array.Empty<double>());
    /// <summary>
    /// Counts grid columns only; a row's cell count is independent and may differ.
    /// </summary>
    public int ColumnCount => ColumnWidths.Count;
}
