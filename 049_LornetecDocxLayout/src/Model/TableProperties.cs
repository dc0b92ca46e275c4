/*
 * Immutable table-level formatting settings. The shared Default starts with Auto width and
 * WordDefault cell margins, and leaves every other member zero, false or null; callers build
 * variants with record `with` expressions.
 */
namespace Lornetec.Docx.Layout.Model;
public sealed record TableProperties
{
    public static TableProperties Default { get; } = new();

    public TableWidthValue Width { get; init; } = TableWidthValue.Auto;
    public TableLayout Layout { get; init; }
    public bool BidiVisual { get; init; }
    public double Indent { get; init; }
    public TableJustification Justification { get; init; }
    public string? StyleId { get; init; }
    public TableBorders? Borders { get; init; }
    public TablePosition? Position { get; init; }
    public CellMargins CellMargins { get; init; } = CellMargins.WordDefault;
    /// <summary>
    /// Internal init, so only code in this assembly can set this flag.
    /// </summary>
    internal bool LegacyIndentAtGridline { get; init; }
    public double CellSpacing { get; init; }
    public string? TableShadingFillHex { get; init; }
}
