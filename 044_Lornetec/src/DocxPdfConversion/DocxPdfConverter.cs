/*
 * Lays out the document at the source path, then renders that layout result to the output path as
 * PDF.
 */
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Docx.Layout;

namespace DocxPdfConversion
{
    internal static class DocxPdfConverter
    {
        public static void ConvertToPdf(
            FilePath sourcePath, FilePath outputPath)
        {
            var layoutPipeline = new LayoutPipeline();

            var layoutResult = layoutPipeline.Layout(
                sourcePath.ToString());

            var outputFile = outputPath.ToString();
            
            // Rendering takes the finished layout result, so it must follow the Layout call.
            new Lornetec.Docx.Rendering.Pdf.PdfRenderer().Render(
                layoutResult, outputFile);
        }
    }
}
