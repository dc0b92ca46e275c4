using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Codecs;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.TableDiff.Interfaces;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Compare.Tables.Composite;

/// <summary>
/// A view of the <see cref="CompositeTable"/> that can be used as part of table Diff.
/// It exposes the <see cref="ITable"/>, <see cref="IDimension"/> and related interfaces.
/// </summary>
internal sealed class CompositeTableView : ITable
{
    /// <summary>
    /// Total number of rows in the table
    /// </summary>
    public int RowCount { get; }

    /// <summary>
    /// Total number of columns in the table
    /// </summary>
    public int ColCount { get; }

    /// <summary>
    /// The rows that make up the table
    /// </summary>
    public IReadOnlyList<IDimension> Rows { get; }

    /// <summary>
    /// Constructor. Prefer using <see cref="From"/>
    /// </summary>
    private CompositeTableView(IEnumerable<Row> rows)
    {
        // Rows are padded first so that ColCount taken from a single row holds for all of them.
        var normalizedRows = TableRows.Normalize(rows);

        Rows = normalizedRows.Cast<IDimension>().ToList();

        RowCount = Rows.Count;
        // Rows[0] is safe only because From asserts there is at least one row; after normalizing,
        // every row has this count.
        ColCount = ((Row) Rows[0]).Count;
    }

    /// <summary>
    /// Makes a new instance of <see cref="CompositeTableView"/> from the given <see cref="CompositeTable"/>
    /// </summary>
    /// <param name="compositeTable">The composite table</param>
    /// <param name="codec">Element codec</param>
    public static CompositeTableView From(CompositeTable compositeTable, XElementCodec codec,
        IReadOnlyDocxPart part)
    {
        // Rows from all inner tables are joined in order, and rowIndex runs across the whole
        // sequence, so the second table's first row follows on from the last row of the first
        // table.
        var rows = compositeTable.Tables
            .SelectMany(table => table.Elements(XNames.W.tr))
            .Select((row, rowIndex) => Row.From(row, rowIndex,
                CellUtils.GetRowCells(row, rowIndex, codec, part)))
            .ToList();

        // An empty composite table would make Normalize and Rows[0] fail, so it is caught here
        // with a clear message.
        Assert.That(rows.Count != 0, "Expected non-zero number of rows in composite table");

        return new CompositeTableView(rows);
    }
}
