using System.Drawing;
using Lornetec.Docx.Model;
using Lornetec.Docx.Redline.Pdf;
using Lornetec.Utilities.NetStandard.Files;
using JetBrains.Annotations;
using PDFiumDocument = Lornetec.PDF.PDFium.PDFiumDocument;


namespace Lornetec.Docx.ChangeList.Layout;

/// <summary>
/// Provides layout extraction
/// </summary>
public sealed class LayoutExtractor
{
    private readonly DocxRedlinePdfGenerator _redlinePdfGenerator;
    private readonly ITempFileFactory _tempFileFactory;

    /// <summary>
    /// Initialises a new instance of the <see cref="LayoutExtractor" /> class.
    /// </summary>
    /// <param name="redlinePdfGenerator">The redline generator to use for producing rendered text</param>
    /// <param name="tempFileFactory">The factory to use when creating temporary files on disk</param>
    public LayoutExtractor(DocxRedlinePdfGenerator redlinePdfGenerator, ITempFileFactory tempFileFactory)
    {
        _redlinePdfGenerator = redlinePdfGenerator;
        _tempFileFactory = tempFileFactory;
    }

    /// <summary>
    /// Extracts layout from the provided document by rendering it to PDF and scanning the coloured boxes
    /// </summary>
    /// <param name="document">Word document to extract word layout information from</param>
    /// <param name="isValidColour">Predicate method to determine if an anchor was created from a validly coloured box element</param>
    /// <param name="runContentColors">The full list of run content colours</param>
    /// <param name="showHiddenText">If true, show hidden text</param>
    /// <param name="cancellationToken">The cancellation token for the operation</param>
    [Pure]
    public DocxLayout ExtractLayout(
        DocxModel document,
        Predicate<Color> isValidColour,
        IEnumerable<Color> runContentColors,
        bool showHiddenText,
        CancellationToken? cancellationToken = default)
    {
        // Checked before any file is written, so a cancelled call leaves no temporary documents
        // behind.
        cancellationToken?.ThrowIfCancellationRequested();

        TempFile colourisedDocument = _tempFileFactory.FromFileName("colourised.docx");

        // The model is saved to disk because the PDF generator works from file paths, not from the
        // in-memory document.
        document.Save(colourisedDocument.FilePath);

        TempFile colourisedPdf = _tempFileFactory.FromFileName("colourised.pdf");

        // Comments are turned off so their markup adds no extra boxes, and hidden text is only
        // rendered when requested, keeping the page layout the same as the one being measured.
        _redlinePdfGenerator.GenerateRedlinePdf(
            colourisedDocument.FilePath, colourisedPdf.FilePath, new DocxRedlinePdfOptions
            {
                RedlineSettings = Common.Settings.RedlineSettings.Default,
                ShowComments = false,
                HiddenTextOptions = showHiddenText
                    ? HiddenTextOptions.ShowStyled
                    : HiddenTextOptions.Ignore
            }, cancellationToken);

        // Checked again after the potentially long render, before the PDF is loaded and scanned.
        cancellationToken?.ThrowIfCancellationRequested();

        using PDFiumDocument tokenisedPDF = PDFiumDocument.Load(colourisedPdf.FilePath);

        // The PDF stays open only while the layout is built; the returned layout holds copied
        // regions, not PDFium objects.
        return DocxLayout.From(tokenisedPDF, isValidColour, runContentColors);
    }
}
