namespace Lornetec.Docx.Layout.Model;

/// <summary>
/// Inner padding of a table cell in printer's points (left, top, right, bottom) — the gap between the cell's border and its text.
/// </summary>
public readonly record struct CellMargins(double Left, double Top, double Right, double Bottom)
{
    /// <summary>Word's table-wide <c>tblCellMar</c> default (5.4 pt left/right, 0 pt top/bottom) — what a docx with no explicit table-level margins renders when a cell has none of its own. It is not the bare OOXML spec fallback (0 on every side).</summary>
    public static CellMargins WordDefault { get; } = new(5.4, 0, 5.4, 0);

    /// <summary>0.5 pt left/right, 0 pt top/bottom — the layout fallback for cells whose style definition carries no margins. Not Word's default; see <see cref="WordDefault"/>.</summary>
    internal static CellMargins StylelessDefault { get; } = new(0.5, 0, 0.5, 0);
}
