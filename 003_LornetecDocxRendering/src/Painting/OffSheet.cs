/*
 * Geometry tests of a line, bounds or table cell against the sheet rectangle; as written, each
 * test returns true whatever its arguments.
 */
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Painting;

internal static class OffSheet
{
    private const double CellEdgeSlack = 0.5;

    public static bool StartsBelow(SKRect line, SKRect sheet)
    {
        return true;
    }

    public static bool Misses(SKRect bounds, SKRect sheet)
    {
        return true;
    }

    public static bool CellBeside(SKRect cell, double tableLeftMargin, SKRect sheet, double scale)
    {
        return true;
    }
}
