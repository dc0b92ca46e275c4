/*
 * Turns a row's LineStyle and height into the connector drawing of a 40-wide path. Horizontal
 * lines run from the centre at mid-height to either edge, each ending in a small arrowhead.
 * Vertical lines run from the centre to the top or bottom edge, so that the lines of adjacent rows
 * meet. The extension methods below add each line and each arrowhead as its own figure.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Lornetec.CompareTool.CompareSelector.MultiplePairsUi;

public class LineStyleToGeometryConverter : IMultiValueConverter
{
    private const double WidthOfPath = 40;
    private const double HeightOfPath = 40;
    private const double CenterX = WidthOfPath / 2;
    private const double OutsideX = 0;
    private const double VerticalOffset = 0;

    public object? Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
    {
        // Returns null, so nothing is drawn, unless both a LineStyle and a height value are
        // supplied.
        if (values == null || values.Length < 2) return null;

        if (values[0] is not LineStyle lineStyle) return null;
        // A missing, non-double or non-positive height falls back to 40.
        var height = values[1] is double h and > 0 ? h : HeightOfPath;

        var geometry = new PathGeometry();

        var centerStart = new Point(CenterX, height / 2);

        if (lineStyle.HasFlag(LineStyle.LeftArrow))
        {
            var end = new Point(OutsideX, height / 2);
            geometry.AddLine(centerStart, end);
            geometry.AddArrowHead(end, ArrowDirection.Left);
        }

        if (lineStyle.HasFlag(LineStyle.RightArrow))
        {
            var end = new Point(WidthOfPath, height / 2);
            geometry.AddLine(centerStart, end);
            geometry.AddArrowHead(end, ArrowDirection.Right);
        }

        if (lineStyle.HasFlag(LineStyle.Up))
        {
            var end = new Point(CenterX, VerticalOffset);
            geometry.AddLine(centerStart, end);
        }

        if (lineStyle.HasFlag(LineStyle.Down))
        {
            var end = new Point(CenterX, height - VerticalOffset);
            geometry.AddLine(centerStart, end);
        }

        return geometry;
    }

    public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
    {
        throw new NotImplementedException();
    }
}

internal static class PathGeometryExtensions
{
    private const double ArrowHeadSize = 4; // Height of the arrowhead

    public static void AddLine(this PathGeometry geometry, Point start, Point end)
    {
        var lineFigure = new PathFigure { StartPoint = start };
        lineFigure.Segments.Add(new LineSegment(end, isStroked: true));
        geometry.Figures.Add(lineFigure);
    }

    public static void AddArrowHead(this PathGeometry geometry, Point tip, ArrowDirection direction)
    {
        // The arrowhead is a closed triangle whose base lies 3 units back from the tip, towards
        // the centre, so it points outward. For a left tip at (0, 20) the base runs from (3, 18)
        // to (3, 22).
        var x = direction == ArrowDirection.Left ? tip.X + 3 : tip.X - 3;
        var arrowHead = new PathFigure { StartPoint = tip };
        arrowHead.Segments.Add(new LineSegment(new Point(x, tip.Y - ArrowHeadSize / 2), isStroked: true));
        arrowHead.Segments.Add(new LineSegment(new Point(x, tip.Y + ArrowHeadSize / 2), isStroked: true));
        arrowHead.Segments.Add(new LineSegment(tip, isStroked: true));
        geometry.Figures.Add(arrowHead);
    }
}
