/*
 * Lays out a DOCX file and renders the result to a PDF file, with one fixed set of rendering
 * options.
 */
using Lornetec.Docx.Layout;
using Lornetec.Docx.Rendering;
using Lornetec.Docx.Rendering.Pdf;
using Lornetec.Utilities.NetStandard.Files;

namespace PdfRendering;

internal static class PdfExporter
{
    /// <summary>
    /// These are the default options with VML text decoration turned on, shared by every call.
    /// </summary>
    private static readonly PdfRenderingOptions RenderingOptions =
        PdfRenderingOptions.Default with { HonorVmlTextDecoration = true };

    public static void RenderToPdf(FilePath docxPath, FilePath outputFilePath)
    {
        new PdfRenderer().Render(new LayoutPipeline().Layout(docxPath.ToString()), outputFilePath.ToString(),
            RenderingOptions);
    }
}
