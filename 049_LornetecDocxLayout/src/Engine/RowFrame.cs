using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// One row of a table.
/// </summary>
/// <param name="Source">The source table row.</param>
/// <param name="RowIndex">Zero-based position within the table.</param>
/// <param name="Bounds">Union bounds of the row's cells.</param>
/// <param name="Cells">Cell frames in grid order.</param>
public sealed record RowFrame(
    TableRow Source,
    int RowIndex,
    LayoutRect Bounds,
    IReadOnlyList<CellFrame> Cells)
{
    // Derived lazily from the cells' lines.
    private readonly IReadOnlyList<LineFrame> _lines =
        new LazyLineList(() => Cells.SelectMany(cell => cell.Lines).ToArray());

    /// <summary>
    /// Extra text inset a band needs so its text clears this row's leading
    /// cell-border stroke.
    /// </summary>
    public double LeadingBorderReserve { get; init; }

    /// <summary>
    /// Copy constructor used by `with`. The inherited one would copy _lines, whose lambda reads the
    /// original's Cells, so a copy with replaced Cells would report the old row's lines.
    /// </summary>
    private RowFrame(RowFrame original)
    {
        Source = original.Source;
        RowIndex = original.RowIndex;
        Bounds = original.Bounds;
        Cells = original.Cells;
        LeadingBorderReserve = original.LeadingBorderReserve;
        // A fresh lazy list bound to this instance. It evaluates on first access, after `with` has
        // applied any new Cells.
        _lines = new LazyLineList(MaterializeLines);
    }

    /// <summary>
    /// Paragraph lines for the whole row, in cell order.
    /// </summary>
    public IReadOnlyList<LineFrame> Lines => _lines;

    /// <summary>
    /// Flattens cell lines in Cells order. It re-runs for each copy and is never shared.
    /// </summary>
    private IReadOnlyList<LineFrame> MaterializeLines()
    {
        return Cells.SelectMany(cell => cell.Lines).ToArray();
    }
}
