/*
 * Immutable pair of corner points describing an inclusive rectangle, with width taken from the X
 * coordinates and height from the Y coordinates.
 */
using System.Text;

namespace Lornetec.Xlsx.Redline.Comparison;

internal readonly record struct Rect(Point TopLeft, Point BottomRight)
{
    public int Width => BottomRight.X - TopLeft.X + 1;
    public int Height => BottomRight.Y - TopLeft.Y + 1;

    public override string ToString()
    {
        // Produces record-style text such as Rect { TopLeft = ..., BottomRight = ..., Width = 3,
        // Height = 2 }, with the members written by PrintMembers.
        var builder = new StringBuilder();

        builder.Append("Rect");
        builder.Append(" { ");
        if (PrintMembers(builder))
        {
            builder.Append(' ');
        }
        builder.Append('}');

        return builder.ToString();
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
