using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Rendering.Painting;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Png;

/// <summary>
/// Rasterizes a laid-out page to a PNG, drawing it with a <see cref="PagePainter"/> on a raster
/// <see cref="SKCanvas"/>.
/// </summary>
public sealed partial class PngRenderer
{
    private readonly PagePainter painter;

    /// <summary>Initializes a new instance of the <see cref="PngRenderer"/> class.</summary>
    /// <param name="painter">The painter that draws the document; a default instance when omitted.</param>
    public PngRenderer(PagePainter? painter = null)
    {
        this.painter = painter ?? new PagePainter();
    }

    /// <summary>
    /// Paints the page to PNG at <paramref name="options"/>.Dpi.
    /// </summary>
    /// <param name="page">The laid-out page to render.</param>
    /// <param name="outputPath">The path the PNG is written to.</param>
    /// <param name="options">Rendering options; defaults are used when omitted.</param>
    public void RenderPage(PageFrame page, string outputPath, RenderingOptions? options = null)
    {
        this.RenderPage(page, outputPath, options, new GlyphPaintCensus());
    }

    /// <summary>
    /// Paints the page to PNG at <paramref name="options"/>.Dpi, counting per-glyph paint
    /// mechanisms into the supplied census.
    /// </summary>
    /// <param name="page">The laid-out page to render.</param>
    /// <param name="outputPath">The path the PNG is written to.</param>
    /// <param name="options">Rendering options.</param>
    /// <param name="census">Receives one tally per glyph painted while the page is drawn.</param>
    /// <param name="diagnostics">Run-level findings to fold into the document; a fresh set when omitted.</param>
    internal void RenderPage(PageFrame page, string outputPath, RenderingOptions? options, GlyphPaintCensus census, RenderDiagnostics? diagnostics = null)
    {
        // A missing or non-positive Dpi falls back to scale 1, which corresponds to 96 dpi.
        var scale = options?.Dpi > 0 ? options.Dpi / 96f : 1f;
        // Installed before painting, so notes made while the surface is drawn land in this set. A
        // fresh set carries the unrecognised renderer setting, if any.
        RenderingDiagnosticsLog.Diagnostics = diagnostics ?? new RenderDiagnostics(MetafileRouting.UnrecognizedRendererSetting);

        // The canvas is sized from the page extent plus the overflow band; a run the layout placed past the page
        // is drawn in that band, and only then is the fallback noted.
        if (page.AllBlocks.SelectMany(static block => block.Lines).SelectMany(static line => line.Runs).Any(run =>
                run.Bounds.X < 0 || run.Bounds.Y < 0
                || run.Bounds.X + run.Bounds.Width > page.PageWidth.ToDouble()
                || run.Bounds.Y + run.Bounds.Height > page.PageHeight.ToDouble()))
        {
            RenderingDiagnosticsLog.Diagnostics.NoteOffPageFallback(
                $"one or more runs lay out outside the {page.PageWidth.ToDouble():0}pt page; each escapes into the "
                    + "overflow band the output canvas gains");
        }

#pragma warning disable CA1416
        // The height adds the trailing overflow band below the page so runs placed past the page
        // edge still land on the canvas. Math.Max keeps each side at least one pixel when a
        // dimension truncates to zero.
        using var surface = SKSurface.Create(new SKImageInfo(
            Math.Max(1, PixelSize(page.PageWidth.ToDouble(), scale)),
            Math.Max(1, PixelSize(page.PageHeight.ToDouble() + PageOverflow.TrailingBand, scale))));
        // The null-coalesced options only affect painting; the scale above already handled a null
        // Dpi.
        using var image = this.RenderSurface(page, surface, options ?? RenderingOptions.Default, census);
        // PNG is lossless, so the quality value of 100 has no effect on the pixels.
        using var data = image.Encode(SKEncodedImageFormat.Png, 100)
            ?? throw new InvalidOperationException("Failed to encode rendered page as PNG.");
        // File.Create overwrites any existing file at the path.
        using var stream = File.Create(outputPath);
        data.SaveTo(stream);
#pragma warning restore CA1416
    }

    private static int PixelSize(double points, float scale)
    {
        // Points are 1/72 inch, and scale is Dpi/96, so the product is points × Dpi / 72. For
        // example, a 612pt page at 144 dpi gives 612 × 1.5 × 96/72 = 1224 px, and at the default
        // scale it gives 816 px. The fraction is truncated.
        return (int)(points * scale * (96.0 / 72.0));
    }
}
