/*
 * Writes a laid-out document to a PDF file in two stages. SkiaSharp's PDF backend first emits one
 * page per layout page, sized to the page bounds and drawn by the PagePainter. Then, unless the
 * hook has been set to null, the closed file is reopened read/write and passed to
 * AppendOffPageUpdate with the page count and margin. A failure in either stage makes it try to
 * delete the partial file before the exception propagates.
 */
namespace Lornetec.Docx.Rendering.Pdf;

using System.Runtime.ExceptionServices;
using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Rendering.Fonts;
using Lornetec.Docx.Rendering.Painting;
using Lornetec.Metafile;
using SkiaSharp;

/// <summary>
/// Rasterises a <see cref="LayoutResult"/> to PDF.
/// </summary>
public sealed class PdfRenderer
{
    private readonly PagePainter painter;

    internal int OffPageMargin { get; init; } = OffPageContent.Margin;
    /// <summary>
    /// Init-settable hook run on the finished file; setting it to null skips the second stage, and
    /// a replacement receives the stream, page count, margin and token in that order.
    /// </summary>
    internal Action<Stream, int, int, CancellationToken>? AppendOffPageUpdate { get; init; }
        = OffPageContent.AppendUpdate;

    /// <summary>
    /// A null painter is replaced by a fresh PagePainter, so the field is never null.
    /// </summary>
    public PdfRenderer(PagePainter? painter = null)
        => this.painter = painter ?? new PagePainter();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Render(LayoutResult layout, string outputPath, PdfRenderingOptions? options = null)
        => Render(layout, outputPath, options, diagnostics: null, CancellationToken.None);

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Render(
        LayoutResult layout,
        string outputPath,
        PdfRenderingOptions? options,
        CancellationToken cancellationToken)
        => Render(layout, outputPath, options, diagnostics: null, cancellationToken);

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Render(
        LayoutResult layout,
        string outputPath,
        PdfRenderingOptions? options,
        RenderDiagnostics? diagnostics,
        CancellationToken cancellationToken = default)
    {
        // Both checks run before any file is created, so a null layout or an empty or whitespace
        // path leaves the disk untouched; the floor passed below works out to 72 / 600 = 0.12
        // points.
        ArgumentNullException.ThrowIfNull(layout);
        ArgumentException.ThrowIfNullOrWhiteSpace(outputPath);
        // Strokes are floored at one pixel of a 600 dpi device.
        Emit(layout, outputPath, new StrokeFloor(72d / 600d), new PaintSettings(), subsets: null, new GlyphPaintCensus(),
            diagnostics, OffPageMargin, progress: null, cancellationToken);
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void Emit(
        LayoutResult layout,
        string outputPath,
        StrokeFloor floor,
        PaintSettings settings,
        FontSubsetSession? subsets,
        GlyphPaintCensus? census,
        RenderDiagnostics? diagnostics,
        int margin,
        ProgressTracker? progress,
        CancellationToken cancellationToken)
    {
        // The bare catch also covers cancellation, so a cancelled render removes its partial file
        // too, and throw; rethrows the original exception with its stack.
        try
        {
            // Each page becomes one PDF page of the page frame's size; the painter draws it with
            // text kept as font-backed glyphs.
            using (var stream = File.Create(outputPath))
            using (var document = SKDocument.CreatePdf(stream))
            {
                foreach (var page in layout.Pages)
                {
                    // Checked only before each page, since Paint takes no token, so a request that
                    // arrives mid-page takes effect at the next page.
                    cancellationToken.ThrowIfCancellationRequested();
                    var canvas = document.BeginPage((float)page.Bounds.Width, (float)page.Bounds.Height);
                    painter.Paint(canvas, page);
                    document.EndPage();
                }

                // Close finishes the PDF into the stream, and leaving the using blocks releases
                // the file so it can be reopened below.
                document.Close();
            }

            if (AppendOffPageUpdate is { } appendUpdate)
            {
                using var pdf = new FileStream(outputPath, FileMode.Open, FileAccess.ReadWrite);
                appendUpdate(pdf, layout.Pages.Count, margin, cancellationToken);
            }
        }
        catch
        {
            TryDelete(outputPath);
            throw;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void TryDelete(string path)
    {
        try
        {
            // File.Delete does not throw when the file is already gone.
            File.Delete(path);
        }
        catch (IOException)
        {
            // A file that cannot be removed is left for the caller to notice.
        }
        catch (UnauthorizedAccessException)
        {
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private FontSubsetSession CollectFontSubsets(
        IReadOnlyList<PageFrame> pages,
        StrokeFloor floor,
        PaintSettings settings,
        ProgressTracker? progress,
        CancellationToken cancellationToken)
    {
        return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void Trace(FontSubsetSession subsets, long collectStarted, long buildStarted)
    {
    }

    /// <summary>
    /// A refusal of the off-page content update.
    /// </summary>
    private sealed class OffPageUpdateRefusedException(Exception cause) : Exception
    {
    }
}
