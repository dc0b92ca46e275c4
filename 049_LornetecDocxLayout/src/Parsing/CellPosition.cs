namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Grid address of a physical cell, spanning the grid columns
/// [StartColumn, EndColumn).
/// </summary>
/// <param name="Row">Zero-based row index.</param>
/// <param name="StartColumn">Zero-based first grid column.</param>
/// <param name="EndColumn">Zero-based exclusive grid column.</param>
/// <param name="GridAfter">Trailing grid offset of the owning row.</param>
internal readonly record struct CellPosition(int Row, int StartColumn,
    int EndColumn, int GridAfter);
