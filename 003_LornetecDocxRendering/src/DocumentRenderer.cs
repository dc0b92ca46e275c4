using Lornetec.Docx.Layout.Engine;

namespace Lornetec.Docx.Rendering;

/// <summary>
/// Renders layout pages to supported image formats.
/// </summary>
public sealed class DocumentRenderer
{
    /// <summary>
    /// Assigned once, in the constructor only.
    /// </summary>
    private readonly Png.PngRenderer pngRenderer;

    /// <summary>
    /// Initializes a new document renderer.
    /// </summary>
    /// <param name="pngRenderer">Optional PNG renderer override.</param>
    public DocumentRenderer(Png.PngRenderer? pngRenderer = null)
    {
        // A null argument falls back to a new default PngRenderer, so the field is never null
        // after construction.
        this.pngRenderer = pngRenderer ?? new Png.PngRenderer();
    }

    /// <summary>
    /// Renders the first layout page to a PNG image.
    /// </summary>
    /// <param name="layout">The layout result.</param>
    /// <param name="outputPath">The destination PNG path.</param>
    /// <param name="options">Optional rendering options.</param>
    public void RenderFirstPagePng(LayoutResult layout, string outputPath, RenderingOptions? options = null)
    {
        // The public overload always passes a null diagnostics sink, so only callers inside this
        // assembly can supply one.
        RenderFirstPagePng(layout, outputPath, options, diagnostics: null);
    }

    /// <summary>
    /// Renders the first layout page to a PNG image, collecting diagnostics.
    /// </summary>
    /// <param name="layout">The layout result.</param>
    /// <param name="outputPath">The destination PNG path.</param>
    /// <param name="options">Optional rendering options.</param>
    /// <param name="diagnostics">Optional diagnostics sink.</param>
    internal void RenderFirstPagePng(LayoutResult layout, string outputPath, RenderingOptions? options, RenderDiagnostics? diagnostics)
    {
    }
}
