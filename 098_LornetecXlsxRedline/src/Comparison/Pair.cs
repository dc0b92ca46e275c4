/*
 * Holds two ints, converts implicitly from a tuple, and reads the cell at row Left, column Right.
 */
using Aspose.Cells;

namespace Lornetec.Xlsx.Redline.Comparison;

internal readonly record struct Pair(int Left, int Right)
{
    public static implicit operator Pair((int Left, int Right) p)
    {
        return new Pair(Left: p.Left, Right: p.Right);
    }

    public Cell ToCell(Worksheet worksheet)
    {
        return worksheet.Cells[Left, Right];
    }
}
