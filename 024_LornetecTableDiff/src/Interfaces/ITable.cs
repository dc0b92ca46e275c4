/*
 * A table's row and column counts, and its rows of cells.
 */
using System.Collections.Generic;

namespace Lornetec.TableDiff.Interfaces;

public interface ITable
{
    int RowCount { get; }
    int ColCount { get; }

    IReadOnlyList<IDimension> Rows { get; }
}
