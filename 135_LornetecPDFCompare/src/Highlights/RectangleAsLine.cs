/*
 * Represents one vertical edge of a rectangle: which side it is, its x position and its span from
 * top to bottom. FromRectangles turns rectangles into such edges, sorted by position.
 */
using System;
using System.Collections.Generic;
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.Compare.Highlights;

internal readonly struct RectangleAsLine
{
    private readonly EdgeSide _side;
    private readonly int _position;
    private readonly Interval _lineInLine;

    private RectangleAsLine(EdgeSide side, int position, int start, int end)
    {
        _side = side;
        _position = position;
        _lineInLine = new Interval(start, end);
    }

    public EdgeSide Side => _side;

    public int Position => _position;

    public Interval LineInLine => _lineInLine;

    public void Deconstruct(out EdgeSide side, out int position, out Interval lineInLine)
    {
        side = Side;
        position = Position;
        lineInLine = LineInLine;
    }

    /// <summary>
    /// Left and top are clamped at 0 before the emptiness check. For example, (left -5, right 10,
    /// top 2, bottom 8) gives edges at 0 and 10, each spanning 2 to 8. List.Sort is unstable, so
    /// edges with equal positions may come out in any order.
    /// </summary>
    public static IEnumerable<RectangleAsLine> FromRectangles(ICollection<Rectangle<int>> rectangles)
    {
        List<RectangleAsLine> list = new List<RectangleAsLine>(rectangles.Count);
        foreach (var (rawLeft, right, rawTop, bottom) in rectangles)
        {
            int left = rawLeft;
            int top = rawTop;

            left = Math.Max(left, 0);
            top = Math.Max(top, 0);
            if (left < right && top < bottom)
            {
                list.Add(new RectangleAsLine(EdgeSide.Left, left, top, bottom));
                list.Add(new RectangleAsLine(EdgeSide.Right, right, top, bottom));
            }
        }

        list.Sort((RectangleAsLine left, RectangleAsLine right) => left.Position.CompareTo(right.Position));
        return list;
    }
}
