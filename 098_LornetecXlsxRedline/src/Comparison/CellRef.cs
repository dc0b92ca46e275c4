/*
 * Immutable row and column pair for one cell, with compact text such as Cell[3, 5] and member
 * printing limited to the two coordinates.
 */
using System.Text;

namespace Lornetec.Xlsx.Redline.Comparison;

internal readonly record struct CellRef(int Row, int Col)
{
    public override string ToString()
    {
        return $"Cell[{Row}, {Col}]";
    }

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("Row = ");
        builder.Append(Row.ToString());
        builder.Append(", ");
        builder.Append("Col = ");
        builder.Append(Col.ToString());
        return true;
    }
}
