/*
 * Paints a page's comment markup: range highlights as colored bands across text lines, bracket
 * outlines, and a balloon layer of truncation marks and connector lines. HighlightsByLine groups a
 * markup's highlights by the line they lie on. PaintHighlights takes a list of highlights and
 * computes each one's band only against the others in that list. PaintBalloonLayer does nothing
 * without a balloon; otherwise it derives a scale from the truncation mark and balloon text
 * heights and passes it on, drawing the marks before the connectors. All strokes and fills here
 * are drawn without antialiasing.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using SkiaSharp;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Rendering.Painting;

internal static class CommentMarkupPainter
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IReadOnlyDictionary<LineFrame, List<CommentRangeHighlight>> HighlightsByLine(CommentMarkup markup)
    {
        // Each line's list is created on first use and keeps the order in which markup.Highlights
        // yields its highlights.
        Dictionary<LineFrame, List<CommentRangeHighlight>> byLine = new();
        foreach (CommentRangeHighlight highlight in markup.Highlights)
        {
            if (!byLine.TryGetValue(highlight.Line, out List<CommentRangeHighlight>? list))
            {
                byLine[highlight.Line] = list = [];
            }

            list.Add(highlight);
        }

        return byLine;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PaintHighlights(SKCanvas canvas, IReadOnlyList<CommentRangeHighlight> highlights)
    {
        // An empty list draws nothing and creates no paint.
        if (highlights.Count == 0)
        {
            return;
        }

        using SKPaint paint = new()
        {
            Style = SKPaintStyle.Fill,
            IsAntialias = false,
        };
        // This markup holds only the given highlights, so HighlightBand ranks each one against
        // this list alone.
        CommentMarkup stackingView = new([], [], [], highlights);
        foreach (CommentRangeHighlight highlight in highlights)
        {
            int band = stackingView.HighlightBand(highlight);
            // Each band is a third of the line height, centred at (2 * band + 1) / 6 of it. With a
            // height of 12, band 0 is centred 2 below the line's Y and band 2 at 10, so bands 0 to
            // 2 tile the line from top to bottom.
            float coordinate = (float)(highlight.Line.Y + ((2 * band) + 1) * highlight.Line.Height / 6.0);
            paint.StrokeWidth = (float)(highlight.Line.Height / 3.0);
            paint.Color = ToSk(highlight.Color);
            canvas.DrawLine((float)highlight.Left, coordinate, (float)highlight.Right, coordinate, paint);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PaintBrackets(SKCanvas canvas, CommentMarkup markup, StrokeFloor floor)
    {
        // Each bracket rectangle is outlined in its own color with a stroke of floor.Points(1.0).
        foreach (var (bounds, color) in markup.Brackets)
        {
            using SKPaint paint = new()
            {
                Color = ToSk(color),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = (float)floor.Points(1.0),
                IsAntialias = false,
            };
            canvas.DrawRect(ToRect(bounds), paint);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void PaintBalloonLayer(SKCanvas canvas, PageContentPainter content, CommentMarkup markup, StrokeFloor floor)
    {
        if (markup.Balloon is not { } balloon)
        {
            return;
        }

        // scale is the truncation mark's height over the balloon text height; for example, 6 over
        // 12 gives 0.5. A text height of zero or less gives 1 instead.
        double scale = balloon.BalloonTextBounds.Height > 0.0
            ? balloon.TruncationMark!.Value.BoundingBox.Height / balloon.BalloonTextBounds.Height
            : 1.0;
        foreach (CommentTruncationMark mark in balloon.TruncationMarks)
        {
            PaintTruncationMark(canvas, content, mark, floor, scale);
        }

        PaintConnectors(canvas, markup, floor, scale);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PaintTruncationMark(SKCanvas canvas, PageContentPainter content, CommentTruncationMark mark, StrokeFloor floor, double scale)
    {
        // The two punch lines sit at a quarter and a half of the mark's height, both moved by
        // SeptateFillVerticalOffset; with a height of 20 and an offset of 1, they fall 6 and 11
        // below the top.
        SKRect bounds = ToRect(mark.BoundingBox);
        float septate = (float)mark.SeptateFillVerticalOffset;
        float short1 = bounds.Height * 0.25f + septate;
        float short2 = bounds.Height * 0.50f + septate;
        // The band edges are the mark's band heights and pop-out offset multiplied by scale and
        // measured from the mark's top.
        float outerBottom = bounds.Top + (float)(mark.FirstBandHeight * scale);
        float innerTop = bounds.Top + (float)(mark.PopOutVerticalOffset * scale);
        float innerBottom = bounds.Top + (float)((mark.PopOutVerticalOffset + mark.SecondBandHeight) * scale);

        // The fold is punched through in the page color: short page-colored lines across the mark.
        using SKPaint punch = new()
        {
            Color = FormatBridge.ParseHex(content.Page.PageColor) ?? SKColors.White,
            Style = SKPaintStyle.Stroke,
            StrokeWidth = floor.Points(1.0),
            IsAntialias = false,
        };
        canvas.DrawLine(bounds.Left, bounds.Top + short1, bounds.Right, bounds.Top + short1, punch);
        canvas.DrawLine(bounds.Left, bounds.Top + short2, bounds.Right, bounds.Top + short2, punch);

        // Only a mark with RotatedBandLongerVertical gets the filled bands; the others keep just
        // the punch lines.
        if (!mark.RotatedBandLongerVertical)
        {
            return;
        }

        // The rotated mark fills the horizontal band and the vertical band as one even-odd clip.
        float eight = floor.Points(CommentMarkup.BalloonTruncationBlackHalfThicknessPoints);
        using SKPaint band = new()
        {
            Color = ToSk(CommentMarkup.UsernameColor),
            Style = SKPaintStyle.Fill,
            IsAntialias = false,
        };
        // The horizontal band runs from outerBottom to innerTop across the full width. The
        // vertical band runs from innerTop to innerBottom, starting eight in from the left and
        // narrowed by 8 times scale.
        SKRect horizontal = SKRect.Create(bounds.Left, outerBottom, bounds.Width, innerTop - outerBottom);
        SKRect vertical = SKRect.Create(bounds.Left + eight, innerTop, bounds.Width - (float)(8.0 * scale), innerBottom - innerTop);
        // Save and RestoreToCount confine the clip to this fill, so later drawing on the canvas is
        // not clipped.
        int save = canvas.Save();
        using SKPath clip = new() { FillType = SKPathFillType.EvenOdd };
        clip.AddRect(horizontal);
        clip.AddRect(vertical);
        // With the even-odd fill type, any area covered by both rectangles falls outside the clip,
        // and the bounds fill shows only inside the clip.
        canvas.ClipPath(clip, antialias: false);
        canvas.DrawRect(bounds, band);
        canvas.RestoreToCount(save);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void PaintConnectors(SKCanvas canvas, CommentMarkup markup, StrokeFloor floor, double scale)
    {
        using SKPaint stroke = new()
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = floor.Points(1.0),
            IsAntialias = false,
        };

        foreach (var (from, to, color) in markup.Connectors)
        {
            stroke.Color = ToSk(color);
            // A zero-width target is reached by one line to its top when it lies above the balloon
            // text, and to its bottom otherwise.
            if (to.Width == 0.0)
            {
                float y = to.Y < markup.Balloon!.BalloonTextBounds.Top ? ToRect(to).Top : ToRect(to).Bottom;
                canvas.DrawLine((float)from.X, (float)from.Y, (float)to.X, y, stroke);
            }
            else
            {
                // gap is 7.5/72, about 0.104, and is used as a vertical inset from the target's
                // top and bottom edges.
                const double gap = 7.5 / 72.0;
                // The leg meets the target's top when from.Y lies within its vertical span widened
                // by gap, and its bottom otherwise. It meets the target's left edge when the
                // target starts left of the balloon text, and its right edge otherwise.
                double y = to.Y - gap < from.Y && from.Y < to.Y + to.Height + gap ? to.Y : to.Y + to.Height;
                double x = to.X < markup.Balloon!.BalloonTextBounds.Left ? to.X : to.X + to.Width;
                canvas.DrawLine((float)from.X, (float)from.Y, (float)x, (float)y, stroke);
                double adjacentY = y == to.Y ? to.Y + gap : to.Y + to.Height - gap;
                canvas.DrawLine((float)x, (float)y, (float)x, (float)adjacentY, stroke);
                // The middle vertical piece is drawn only when the target's bottom minus gap is at
                // least gap.
                if (gap <= to.Y + to.Height - gap)
                {
                    canvas.DrawLine((float)x, (float)adjacentY, (float)x, (float)(to.Y + to.Height - gap), stroke);
                }

                canvas.DrawLine((float)x, (float)(to.Y + to.Height - gap), (float)to.X, (float)(to.Y + to.Height - gap), stroke);
                // steps is gap times scale, rounded, but at least 1; with scale 1 the product is
                // about 0.104, rounds to 0, and one segment is drawn.
                int steps = (int)Math.Max(1, Math.Round(gap * scale));
                for (int index = 0; index < steps; index++)
                {
                    // Each segment's ends come from FormatBridge.LinearInterpolate at progress
                    // index/steps and (index + 1)/steps. Horizontally they head toward to.X;
                    // vertically, the start heads toward to.Y and the end toward the target's
                    // bottom minus gap.
                    double progress = index / (double)steps;
                    double x0 = FormatBridge.LinearInterpolate(x, to.X, progress);
                    double x1 = FormatBridge.LinearInterpolate(x, to.X, (index + 1) / (double)steps);
                    double y0 = FormatBridge.LinearInterpolate(y, to.Y, progress);
                    double y1 = FormatBridge.LinearInterpolate(y, to.Y + to.Height - gap, (index + 1) / (double)steps);
                    canvas.DrawLine((float)x0, (float)y0, (float)x1, (float)y1, stroke);
                }
            }

            // Every connector also gets a short horizontal tick, Dml.SystemPixel long, drawn 2
            // below its starting point.
            canvas.DrawLine((float)from.X, (float)(from.Y + 2.0), (float)(from.X + Dml.SystemPixel), (float)(from.Y + 2.0), stroke);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static SKColor ToSk(ColorRgb color)
    {
        // The color is built from R, G and B alone, so it is fully opaque.
        return new SKColor((byte)color.R, (byte)color.G, (byte)color.B);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static SKRect ToRect(LayoutRect bounds)
    {
        return SKRect.Create((float)bounds.X, (float)bounds.Y, (float)bounds.Width, (float)bounds.Height);
    }
}
