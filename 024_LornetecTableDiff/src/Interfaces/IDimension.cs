/*
 * An indexed line of cells, enumerable and readable by position.
 */
using System.Collections.Generic;

namespace Lornetec.TableDiff.Interfaces;

public interface IDimension : IEnumerable<ICell>
{
    int Index { get; }
    IReadOnlyList<ICell> Cells { get; }
}
