/*
 * Read-only wrapper over a two-dimensional array in which the first index is the row and the
 * second is the column. ToList copies the cells into nested lists, one list per row.
 */
using System.Collections.Generic;

namespace Lornetec.TableDiff;

public class CellArray<T>
{
    private readonly T[,] _array;

    public CellArray(T[,] array)
    {
        _array = array;
    }

    public T this[int x, int y] => _array[x, y];

    public int RowCount => _array.GetLength(0);

    public int ColCount => _array.GetLength(1);

    public List<List<T>> ToList()
    {
        var result = new List<List<T>>(RowCount);
        for (var x = 0; x < RowCount; x++)
        {
            var row = new List<T>(ColCount);
            for (var y = 0; y < ColCount; y++)
                row.Add(_array[x, y]);
            result.Add(row);
        }
        return result;
    }
}
