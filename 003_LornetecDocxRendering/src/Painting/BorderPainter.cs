/*
 * Strokes and fills the ruled decoration of a laid-out page with SkiaSharp: paragraph box borders
 * and shading, table cell shading and borders, section page frames and column separator lines.
 * Every border side ends in StrokeBorderEdge, which turns a color, width and style into a paint
 * and draws it through BorderGeometry, a line-or-rectangle placement held in float coordinates.
 * Table borders first pass through a CollapsedBorderGrid, so cells that share an edge yield one
 * stroke, and the grid's strokes are then drawn in the order it returns them. Widths pass through
 * the caller's StrokeFloor before drawing, and border strokes are drawn without antialiasing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using SkiaSharp;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Rendering.Painting;

/// <summary>
/// Paints borders and shading of paragraphs, table cells, page frames and column separators.
/// </summary>
internal static class BorderPainter
{
    /// <summary>
    /// Outward outset, in points, of a paragraph's box border beyond its indented text area.
    /// </summary>
    public const double ParagraphBoxOutsetPoints = 1.5;

    /// <summary>
    /// Paints a page's column separators. A no-op on a page whose columns carry no separators.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PaintColumnSeparators(SKCanvas canvas, PageFrame page, StrokeFloor floor)
    {
        // Each separator is a stroke at constant Y from StartX to EndX, in the default Single
        // style, so it is drawn as one solid line.
        foreach (ColumnSeparatorFrame separator in page.ColumnSeparators)
        {
            StrokeBorderEdge(canvas, separator.Color, separator.WidthPoints, BorderPainter.BorderGeometry.Line(separator.StartX, separator.Y, separator.EndX, separator.Y), floor);
        }
    }

    /// <summary>
    /// Paints a section's page border frame.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PaintPageBorders(SKCanvas canvas, PageBorderFrame border, StrokeFloor floor)
    {
        PageBorderSides sides = border.Borders;
        BorderPainter.BorderGeometry frame = BorderPainter.BorderGeometry.Rect(border.Left, border.Top, border.Right, border.Bottom);

        // With MatchesEveryPage set, the whole frame is a single rectangle stroke whose color,
        // width and style all come from the top side; the other three sides' settings are not read
        // on this path.
        if (border.MatchesEveryPage)
        {
            StrokeBorderEdge(canvas, sides.Top.Color, sides.Top.WidthPoints, frame, floor, sides.Top.Style);
            return;
        }

        StrokeBorderEdge(canvas, sides.Top.Color, sides.Top.WidthPoints, BorderPainter.BorderGeometry.Line(frame.X0 - (sides.Left.WidthPoints / 2.0), frame.Y0, frame.X1 + (sides.Right.WidthPoints / 2.0), frame.Y0), floor, sides.Top.Style);
        StrokeBorderEdge(canvas, sides.Bottom.Color, sides.Bottom.WidthPoints, BorderPainter.BorderGeometry.Line(frame.X0 - (sides.Left.WidthPoints / 2.0), frame.Y1, frame.X1 + (sides.Right.WidthPoints / 2.0), frame.Y1), floor, sides.Bottom.Style);
        StrokeBorderEdge(canvas, sides.Left.Color, sides.Left.WidthPoints, BorderPainter.BorderGeometry.Line(frame.X0, frame.Y0 - (sides.Top.WidthPoints / 2.0), frame.X0, frame.Y1 + (sides.Bottom.WidthPoints / 2.0)), floor, sides.Left.Style);
        StrokeBorderEdge(canvas, sides.Right.Color, sides.Right.WidthPoints, BorderPainter.BorderGeometry.Line(frame.X1, frame.Y0 - (sides.Top.WidthPoints / 2.0), frame.X1, frame.Y1 + (sides.Bottom.WidthPoints / 2.0)), floor, sides.Right.Style);
    }

    /// <summary>Paints one framed area's four sides; each horizontal side reaches over the half widths of the adjoining sides.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PaintParagraphBorders(SKCanvas canvas, ParagraphFrame paragraph, StrokeFloor floor)
    {
        // A paragraph without a box border has nothing to stroke here.
        if (paragraph.BoxBorder is not { } border)
        {
            return;
        }

        BorderBoxSides sides = border.Borders;
        BorderPainter.BorderGeometry geometry = border.Geometry;
        // Corners are filled the same way as on the page frame: with left and right widths of 1
        // and 3, the top line runs from X0 - 0.5 to X1 + 1.5.
        StrokeBorderEdge(canvas, sides.Top.Color, sides.Top.WidthPoints, BorderPainter.BorderGeometry.Line(geometry.X0 - (sides.Left.WidthPoints / 2.0), geometry.Y0, geometry.X1 + (sides.Right.WidthPoints / 2.0), geometry.Y0), floor, sides.Top.Style);
        StrokeBorderEdge(canvas, sides.Bottom.Color, sides.Bottom.WidthPoints, BorderPainter.BorderGeometry.Line(geometry.X0 - (sides.Left.WidthPoints / 2.0), geometry.Y1, geometry.X1 + (sides.Right.WidthPoints / 2.0), geometry.Y1), floor, sides.Bottom.Style);
        StrokeBorderEdge(canvas, sides.Left.Color, sides.Left.WidthPoints, BorderPainter.BorderGeometry.Line(geometry.X0, geometry.Y0 - (sides.Top.WidthPoints / 2.0), geometry.X0, geometry.Y1 + (sides.Bottom.WidthPoints / 2.0)), floor, sides.Left.Style);
        StrokeBorderEdge(canvas, sides.Right.Color, sides.Right.WidthPoints, BorderPainter.BorderGeometry.Line(geometry.X1, geometry.Y0 - (sides.Top.WidthPoints / 2.0), geometry.X1, geometry.Y1 + (sides.Bottom.WidthPoints / 2.0)), floor, sides.Right.Style);
    }

    /// <summary>
    /// Draws one border stroke. Nil and None draw nothing, Dashed and Dotted add a dash pattern
    /// scaled by the stroke width, Double draws two parallel strokes, and any other style draws one
    /// solid stroke. When FormatBridge.ParseHex yields null, the color is black.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void StrokeBorderEdge(SKCanvas canvas, string? colorHex, double widthPoints, BorderPainter.BorderGeometry geometry, StrokeFloor floor, TableBorderStyle style = TableBorderStyle.Single)
    {
        if (style == TableBorderStyle.Nil || style == TableBorderStyle.None)
        {
            return;
        }

        // This width, as returned by floor.WidthOf rather than the raw widthPoints, sets the
        // stroke and every dash length and double-line spacing below.
        float width = (float)floor.WidthOf(widthPoints);
        using SKPaint paint = new()
        {
            Color = FormatBridge.ParseHex(colorHex) ?? SKColors.Black,
            StrokeWidth = (float)width,
            Style = SKPaintStyle.Stroke,
            IsAntialias = false,
        };
        if (style == TableBorderStyle.Dashed)
        {
            // Dashes are 6 widths on and 4 widths off, so a 2-unit stroke gives 12-unit dashes
            // with 8-unit gaps.
            paint.PathEffect = SKPathEffect.CreateDash([6 * width, 4 * width], 0);
        }
        else if (style == TableBorderStyle.Dotted)
        {
            // A dot equal to the stroke width is used.
            paint.PathEffect = SKPathEffect.CreateDash([width, 2 * width], 0);
        }
        else if (style == TableBorderStyle.Double)
        {
            // The two strokes sit width plus floor.Points(1.0) apart, centre to centre, and each
            // is drawn at the full stroke width; the early return keeps the single centred stroke
            // below from also being drawn.
            geometry.DrawParallel(canvas, paint, (float)(width + floor.Points(1.0)));
            return;
        }

        geometry.Draw(canvas, paint);
    }

    /// <summary>
    /// Fills a paragraph's background. Without a box border, the fill covers the paragraph frame
    /// widened left by BorderLeftOffset, right by Width minus Right (never negative) and down by
    /// BorderBottomOffset. Each widening is dropped on the side where siblings marks the neighbour
    /// as the same; for example, with Width 400 and Right 380, the fill grows 20 on the right only
    /// when NextSame is false. With a box border, it fills that border's geometry instead.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PaintParagraphShading(SKCanvas canvas, ParagraphFrame paragraph, SKColor fill, BlockNeighbours siblings = default)
    {
        if (paragraph.BoxBorder is null)
        {
            double leading = siblings.PreviousSame ? 0 : paragraph.BorderLeftOffset;
            double trailing = siblings.NextSame ? 0 : Math.Max(0, paragraph.Width - paragraph.Right);
            double bottom = siblings.NextSame ? 0 : paragraph.BorderBottomOffset;
            canvas.DrawRect((float)(paragraph.Left - leading), (float)paragraph.Top, (float)(paragraph.Width + leading + trailing), (float)(paragraph.Height + bottom), new SKPaint
            {
                Color = fill,
                Style = SKPaintStyle.Fill
            });
        }
        else
        {
            // Shade the rectangle the box border draws.
            SKRect geometry = new(paragraph.BoxBorder.Geometry.X0, paragraph.BoxBorder.Geometry.Y0, paragraph.BoxBorder.Geometry.X1, paragraph.BoxBorder.Geometry.Y1);
            canvas.DrawRect(geometry.Left, geometry.Top, geometry.Width, geometry.Height, new SKPaint
            {
                Color = fill,
                Style = SKPaintStyle.Fill
            });
        }
    }

    /// <summary>
    /// Fills each cell's rectangle with its own shading and then with its row shading; when a cell
    /// has both, the row shading is painted last and covers the cell shading.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PaintCellShading(SKCanvas canvas, TableFrame table)
    {
        foreach (CellFrame cell in table.Cells)
        {
            if (cell.ShadingColor is not null)
            {
                using SKPaint fill = new()
                {
                    Color = FormatBridge.HexColor(cell.ShadingColor)!.Value,
                    Style = SKPaintStyle.Fill,
                    IsAntialias = false,
                };
                canvas.DrawRect((float)cell.Left, (float)cell.Top, (float)cell.Width, (float)cell.Height, fill);
            }

            if (cell.RowShadingColor is not null)
            {
                using SKPaint fill = new()
                {
                    Color = FormatBridge.HexColor(cell.RowShadingColor)!.Value,
                    Style = SKPaintStyle.Fill,
                    IsAntialias = false,
                };
                canvas.DrawRect((float)cell.Left, (float)cell.Top, (float)cell.Width, (float)cell.Height, fill);
            }
        }
    }

    /// <summary>
    /// Paints a table's cell borders through the collapsed border grid, so an edge shared by two cells is stroked once.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PaintTableBorders(SKCanvas canvas, TableFrame table, StrokeFloor floor)
    {
        CollapsedBorderGrid grid = new();
        // Cells are visited in table order, and the grid keeps only the last reservation for an
        // edge with the same quantized position and extent, so a later cell's side replaces an
        // earlier one on a matching segment.
        foreach (CellFrame cell in table.Cells)
        {
            // A side is reserved only when it has a border, its style is neither None nor Nil, and
            // its FormatBridge.IdentityOf key is absent from HiddenGridlines. The flag passed for
            // the top is set for a non-standalone top or when the table has CapturedBorders; for
            // the left, only for a non-standalone left; for the bottom and right, it is always
            // false.
            if (cell.BorderTop is { } top && top.Style is not (TableBorderStyle.None or TableBorderStyle.Nil) && !table.HiddenGridlines.Contains(FormatBridge.IdentityOf(cell.Top, !cell.TopStandalone || table.CapturedBorders)))
            {
                grid.AddHorizontal(cell.Top, cell.Left, cell.Right, top);
            }

            if (cell.BorderBottom is { } bottom && bottom.Style is not (TableBorderStyle.None or TableBorderStyle.Nil) && !table.HiddenGridlines.Contains(FormatBridge.IdentityOf(cell.Bottom, false)))
            {
                grid.AddHorizontal(cell.Bottom, cell.Left, cell.Right, bottom);
            }

            if (cell.BorderLeft is { } left && left.Style is not (TableBorderStyle.None or TableBorderStyle.Nil) && !table.HiddenGridlines.Contains(FormatBridge.IdentityOf(cell.Left, !cell.LeftStandalone)))
            {
                grid.AddVertical(cell.Left, cell.Top, cell.Bottom, left);
            }

            if (cell.BorderRight is { } right && right.Style is not (TableBorderStyle.None or TableBorderStyle.Nil) && !table.HiddenGridlines.Contains(FormatBridge.IdentityOf(cell.Right, false)))
            {
                grid.AddVertical(cell.Right, cell.Top, cell.Bottom, right);
            }
        }

        foreach ((BorderPainter.BorderGeometry geometry, TableBorder border) in grid.Strokes)
        {
            // Rectangle placements are skipped, so only line strokes from the grid are drawn.
            if (geometry.IsRect)
            {
                continue;
            }

            // Each stroke keeps the color, width and style of the reservation that won its edge,
            // at the position the grid computed for it.
            StrokeBorderEdge(canvas, border.Color, border.WidthPoints, geometry, floor, border.Style);
        }
    }

    /// <summary>
    /// A stroke's placement: a line from (X0, Y0) to (X1, Y1), or a rectangle spanning them.
    /// </summary>
    public readonly record struct BorderGeometry(bool IsRect, float X0, float Y0, float X1, float Y1)
    {
        /// <summary>
        /// Narrows the two end points from double to float.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BorderPainter.BorderGeometry Line(double x0, double y0, double x1, double y1)
        {
            return new BorderPainter.BorderGeometry(false, (float)x0, (float)y0, (float)x1, (float)y1);
        }

        /// <summary>
        /// Stores the left, top, right and bottom edges, narrowed to float.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static BorderPainter.BorderGeometry Rect(double left, double top, double right, double bottom)
        {
            return new BorderPainter.BorderGeometry(true, (float)left, (float)top, (float)right, (float)bottom);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Draw(SKCanvas canvas, SKPaint paint)
        {
            // A rectangle placement is stroked as an outline, and a line placement as one segment.
            if (IsRect)
            {
                canvas.DrawRect(new SKRect(X0, Y0, X1, Y1), paint);
                return;
            }

            canvas.DrawLine(X0, Y0, X1, Y1, paint);
        }

        /// <summary>Draws two strokes, each half the offset to either side of the placement.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DrawParallel(SKCanvas canvas, SKPaint paint, float offset)
        {
            float half = offset / 2.0f;
            if (IsRect)
            {
                // For a rectangle, the two strokes are the placement grown and shrunk by half the
                // offset; an offset of 4 gives outlines 2 outside and 2 inside the edges.
                canvas.DrawRect(new SKRect(X0 - half, Y0 - half, X1 + half, Y1 + half), paint);
                canvas.DrawRect(new SKRect(X0 + half, Y0 + half, X1 - half, Y1 - half), paint);
                return;
            }

            float dx = X1 - X0;
            float dy = Y1 - Y0;
            float length = MathF.Sqrt((dx * dx) + (dy * dy));
            // A zero-length line has no direction to offset along, so nothing is drawn rather than
            // dividing by zero.
            if (length == 0.0f)
            {
                return;
            }

            // (nx, ny) is the unit normal (-dy, dx) scaled to half the offset: a line from (0, 10)
            // to (10, 10) with offset 4 gives (0, 2), so the two strokes run at y = 12 and y = 8.
            float nx = -dy / length * half;
            float ny = dx / length * half;
            canvas.DrawLine(X0 + nx, Y0 + ny, X1 + nx, Y1 + ny, paint);
            canvas.DrawLine(X0 - nx, Y0 - ny, X1 - nx, Y1 - ny, paint);
        }
    }
}
