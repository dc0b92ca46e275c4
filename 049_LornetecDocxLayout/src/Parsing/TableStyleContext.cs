namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Context for resolving a table style's conditional formatting over the
/// table grid.
/// </summary>
/// <param name="Definition">Table style definition.</param>
/// <param name="Look">Parsed tblLook toggles.</param>
/// <param name="RowCount">Total grid row count.</param>
/// <param name="ColumnCount">Total grid column count.</param>
/// <param name="ThemeColors">Document theme for theme colour resolution.</param>
internal readonly record struct TableStyleContext(
    TableStyleDefinition Definition,
    TableLook Look,
    int RowCount,
    int ColumnCount,
    ThemeColors ThemeColors = null);
