using System.Runtime.CompilerServices;
using Lornetec.Docx.Layout.Engine;
using Lornetec.Docx.Rendering.Fonts;
using Lornetec.Docx.Rendering.Painting;
using SkiaSharp;

namespace Lornetec.Docx.Rendering.Pdf;

/// <summary>
/// Renders a layout (and the document it came from) to multi-page PDF using the Skia PDF backend
/// (SKDocument): text is emitted as font-backed glyphs and images natively, nothing rasterised.
/// Shares every painting pass with the PNG renderer via PagePainter over an abstract canvas.
/// </summary>
public sealed class PdfRenderer
{
    private readonly PagePainter painter;
    private readonly int offPageMargin;
    /// <summary>
    /// Called with the PDF stream, page count, margin and cancellation token once the document is
    /// built.
    /// </summary>
    private readonly Action<Stream, int, int, CancellationToken>? appendOffPageUpdate;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public PdfRenderer(PagePainter? painter = null) { }

    /// <summary>Off-page clone-margin override.</summary>
    internal int OffPageMargin { [MethodImpl(MethodImplOptions.NoInlining)] get => 0; [MethodImpl(MethodImplOptions.NoInlining)] init { } }

    /// <summary>Clone-append seam.</summary>
    internal Action<Stream, int, int, CancellationToken>? AppendOffPageUpdate { [MethodImpl(MethodImplOptions.NoInlining)] get => null; [MethodImpl(MethodImplOptions.NoInlining)] init { } }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Render(LayoutResult layout, string outputPath, PdfRenderingOptions? options = null) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Render(LayoutResult layout, string outputPath, PdfRenderingOptions? options, CancellationToken cancellationToken) { }

    [MethodImpl(MethodImplOptions.NoInlining)]
    internal void Render(LayoutResult layout, string outputPath, PdfRenderingOptions? options, RenderDiagnostics? diagnostics, CancellationToken cancellationToken = default) { }

    /// <summary>
    /// Writes the PDF to the output path, with the margin passed on to the off-page update.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Emit(LayoutResult layout, string outputPath, StrokeFloor floor, PaintSettings settings,
        FontSubsetSession? subsets, GlyphPaintCensus? census, RenderDiagnostics? diagnostics, int margin,
        ProgressTracker? progress, CancellationToken cancellationToken) { }

    /// <summary>
    /// Removes a partly written output file; called on failure paths so no broken PDF is left
    /// behind.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void TryDelete(string path) { }

    /// <summary>
    /// Returns null when no font subsets are collected.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private FontSubsetSession? CollectFontSubsets(IReadOnlyList<PageFrame> pages, StrokeFloor floor, PaintSettings settings,
        ProgressTracker? progress, CancellationToken cancellationToken) => null;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void Trace(FontSubsetSession subsets, long collectStarted, long buildStarted) { }

    /// <summary>Internal clone-append refusal.</summary>
    private sealed class OffPageUpdateRefusedException : Exception { }
}
