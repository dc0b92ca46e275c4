/*
 * Immutable per-row table settings: grid columns skipped before and after the row, height and its
 * rule, exceptions and flags. Default is one shared instance.
 */
namespace Lornetec.Docx.Layout.Model;

public sealed record TableRowProperties
{
    public static TableRowProperties Default { get; } = new();

    public int GridBefore { get; init; }
    public TableWidthValue? WidthBefore { get; init; }
    public int GridAfter { get; init; }
    public TableWidthValue? WidthAfter { get; init; }
    public double Height { get; init; }
    /// <summary>
    /// Nullable, unlike the table-level CellSpacing, so an unset row value stays distinct from an
    /// explicit zero.
    /// </summary>
    public double? CellSpacing { get; init; }
    public TableWidthValue? ExceptionPreferredWidth { get; init; }
    public TableBorders? ExceptionBorders { get; init; }
    public TableRowHeightRule HeightRule { get; init; }
    public bool Deleted { get; init; }
    public bool CantSplit { get; init; }
    public bool IsHeader { get; init; }
    public bool Hidden { get; init; }
}
