/*
 * Holds an inclusive range of cells given by its top-left and bottom-right corners, derives its
 * size from them and supplies its own text forms.
 */
using System.Text;

namespace Lornetec.Xlsx.Redline.Comparison;

internal readonly record struct CellBox(CellRef TopLeft, CellRef BottomRight)
{
    /// <summary>
    /// Both bounds are inclusive, so columns 2 through 4 give a width of 3; height follows the same
    /// rule on rows.
    /// </summary>
    public int Width => BottomRight.Col - TopLeft.Col + 1;
    public int Height => BottomRight.Row - TopLeft.Row + 1;

    public override string ToString()
    {
        return $"CellBox[[{TopLeft.Row}, {TopLeft.Col}], [{BottomRight.Row}, {BottomRight.Col}]";
    }

    private bool PrintMembers(StringBuilder builder)
    {
        builder.Append("TopLeft = ");
        builder.Append(TopLeft.ToString());
        builder.Append(", ");
        builder.Append("BottomRight = ");
        builder.Append(BottomRight.ToString());
        builder.Append(", ");
        builder.Append("Width = ");
        builder.Append(Width.ToString());
        builder.Append(", ");
        builder.Append("Height = ");
        builder.Append(Height.ToString());

        return true;
    }
}
