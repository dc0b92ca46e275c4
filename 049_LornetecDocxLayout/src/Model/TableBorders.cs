namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// A single border side from OOXML (<c>w:top</c>, <c>w:left</c>, <c>w:bottom</c>, <c>w:right</c>).
/// </summary>
public readonly record struct TableBorder(
    TableBorderStyle Style,
    double WidthPoints,
    string? ColorHex
)
{
    /// <summary><c>true</c> unless the border is explicitly <see cref="TableBorderStyle.None"/>.</summary>
    public bool IsVisible => Style != TableBorderStyle.None;

    /// <summary>
    /// Visual reservation thickness for spacing/reflow, covering single and double borders.
    /// </summary>
    public double ReservedThicknessPoints =>
        IsVisible ? BorderExtent.Of(Style, WidthPoints) : 0.0;
}

/// <summary>
/// Table-level borders, including explicit <see cref="TableBorder"/> entries vs. lack thereof for interiors.
/// </summary>
public sealed record TableBorders
{
    /// <summary>Top horizontal edge of the table. <c>null</c> when not specified.</summary>
    public TableBorder? Top { get; init; }

    /// <summary>Left vertical edge of the table.</summary>
    public TableBorder? Left { get; init; }

    /// <summary>Bottom horizontal edge of the table.</summary>
    public TableBorder? Bottom { get; init; }

    /// <summary>Right vertical edge of the table.</summary>
    public TableBorder? Right { get; init; }

    /// <summary>Horizontal separator between adjacent rows.</summary>
    public TableBorder? InsideHorizontal { get; init; }

    /// <summary>Vertical separator between adjacent cell columns.</summary>
    public TableBorder? InsideVertical { get; init; }
}

/// <summary>
/// Per-cell border overrides from <c>w:tcBorders</c>.
/// </summary>
public sealed record TableCellBorders
{
    /// <summary>Top horizontal border of this cell.</summary>
    public TableBorder? Top { get; init; }

    /// <summary>Left vertical border of this cell.</summary>
    public TableBorder? Left { get; init; }

    /// <summary>Bottom horizontal border of this cell.</summary>
    public TableBorder? Bottom { get; init; }

    /// <summary>Right vertical border of this cell.</summary>
    public TableBorder? Right { get; init; }
}
