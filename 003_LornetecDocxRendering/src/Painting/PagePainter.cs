using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Painting;

/// <summary>
/// Paints laid-out pages onto a canvas; the PDF and PNG renderers share one painter so both
/// outputs draw the same passes. A page is painted back to front: floating pictures behind the
/// text, then the header, body, footnotes, floating tables, floating text boxes and footer lines
/// (text runs with their underline and strike lines, inline pictures), then floating pictures in
/// front of the text.
/// </summary>
public sealed class PagePainter
{
    public void Paint(SKCanvas canvas, PageFrame page)
    {
        ArgumentNullException.ThrowIfNull(canvas);
        ArgumentNullException.ThrowIfNull(page);

        PaintFloatingPictures(canvas, page, FloatingLayer.BehindText);
        var blocks = new List<BlockFrame>();
        if (page.Header is { } header)
        {
            blocks.Add(header);
        }

        blocks.AddRange(page.Body);
        if (page.Footnotes is { } footnotes)
        {
            blocks.Add(footnotes);
        }

        blocks.AddRange(page.FloatingTables.Select(static floating => floating.Table));
        blocks.AddRange(page.FloatingObjects.SelectMany(static floating => floating.Children));
        if (page.Footer is { } footer)
        {
            blocks.Add(footer);
        }

        foreach (var line in blocks.SelectMany(static block => block.Lines))
        {
            PaintLine(canvas, line);
        }

        PaintFloatingPictures(canvas, page, FloatingLayer.InFrontOfText);
    }

    private static void PaintLine(SKCanvas canvas, LineFrame line)
    {
        foreach (var image in line.Images)
        {
            PaintPicture(canvas, image.Image, image.Bounds);
        }

        foreach (var run in line.Runs)
        {
            PaintRun(canvas, line, run);
        }
    }

    /// <summary>
    /// Draws a run's text on the line baseline, raised or lowered for super/subscript and the
    /// run's vertical position. Justified runs widen each space by the run's space expansion.
    /// </summary>
    private static void PaintRun(SKCanvas canvas, LineFrame line, RunFrame run)
    {
        if (string.IsNullOrEmpty(run.Text) || run.Style.Vanish)
        {
            return;
        }

        var style = run.Style;
        using var font = SkFontFactory.Create(run.Font.Typeface, (float)style.FontSize);
        font.Embolden = run.Font.SynthesizeBold;
        using var paint = new SKPaint
        {
            Color = new SKColor(style.Color.R, style.Color.G, style.Color.B),
            IsAntialias = true,
        };

        double shift = style.VertAlign switch
        {
            VerticalAlignment.Superscript => -VertAlignMetrics.SuperscriptRaisePoints(style.FontSize),
            VerticalAlignment.Subscript => VertAlignMetrics.SubscriptDropPoints(style.FontSize),
            _ => 0d,
        } - style.VerticalPositionPoints;
        float baseline = (float)(line.Baseline + shift);
        float x = (float)run.Bounds.X;
        float end = x;
        if (run.SpaceExpansion == 0d)
        {
            canvas.DrawText(run.Text, x, baseline, font, paint);
            end = x + font.MeasureText(run.Text);
        }
        else
        {
            // Each space is drawn by moving the pen its own advance plus the expansion.
            foreach (var piece in run.Text.Split(' '))
            {
                if (piece.Length > 0)
                {
                    canvas.DrawText(piece, end, baseline, font, paint);
                    end += font.MeasureText(piece);
                }

                end += font.MeasureText(" ") + (float)run.SpaceExpansion;
            }

            end -= font.MeasureText(" ") + (float)run.SpaceExpansion;
        }

        float thickness = Math.Max(0.5f, (float)style.FontSize / 18f);
        if (style.HasUnderline)
        {
            var underline = style.UnderlineColor is { } color ? new SKColor(color.R, color.G, color.B) : paint.Color;
            using var linePaint = new SKPaint { Color = underline, StrokeWidth = thickness, IsAntialias = true };
            float y = baseline + (float)style.FontSize / 9f;
            canvas.DrawLine(x, y, end, y, linePaint);
        }

        if (style.Strikethrough || style.DoubleStrikethrough)
        {
            using var linePaint = new SKPaint { Color = paint.Color, StrokeWidth = thickness, IsAntialias = true };
            float y = baseline - (float)style.FontSize * 0.3f;
            canvas.DrawLine(x, y, end, y, linePaint);
            if (style.DoubleStrikethrough)
            {
                canvas.DrawLine(x, y - thickness * 2, end, y - thickness * 2, linePaint);
            }
        }
    }

    private static void PaintFloatingPictures(SKCanvas canvas, PageFrame page, FloatingLayer layer)
    {
        foreach (var floating in page.FloatingObjects.Where(floating => floating.Layer == layer))
        {
            if (floating.Source.Content is AnchoredPictureContent { Image: { } image })
            {
                PaintPicture(canvas, image, floating.Bounds);
            }
        }
    }

    /// <summary>Draws a raster picture stretched over its box; formats Skia cannot decode are skipped.</summary>
    private static void PaintPicture(SKCanvas canvas, ImageRef? image, LayoutRect bounds)
    {
        if (image?.Data is not { Length: > 0 } data || bounds.Width <= 0 || bounds.Height <= 0)
        {
            return;
        }

        using var decoded = SKImage.FromEncodedData(data);
        if (decoded is null)
        {
            return;
        }

        canvas.DrawImage(decoded, new SKRect((float)bounds.X, (float)bounds.Y,
            (float)(bounds.X + bounds.Width), (float)(bounds.Y + bounds.Height)));
    }
}
