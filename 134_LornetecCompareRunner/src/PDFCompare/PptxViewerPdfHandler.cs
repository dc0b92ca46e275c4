/*
 * Converts a PowerPoint presentation to a PDF written to a temporary file. Input that is not a
 * presentation and converter failures come back as an ExceptionResponse carrying the error.
 * Success returns a PptxViewerPdfResponse with the PDF path, and cancellation is checked only
 * after conversion.
 */
using Lornetec.Aspose.Slides;
using Lornetec.CompareRunner.Messages;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Files;
using log4net;

namespace Lornetec.CompareRunner.PDFCompare;

public class PptxViewerPdfHandler
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(PptxViewerPdfHandler));

    private readonly AsposePptxConverter _pptxConverter;
    private readonly ITempFileFactory _tempFileFactory;

    public PptxViewerPdfHandler(AsposePptxConverter pptxConverter, ITempFileFactory tempFileFactory)
    {
        _pptxConverter = pptxConverter;
        _tempFileFactory = tempFileFactory;
    }

    /// <summary>
    /// Because the token is checked only after conversion, a cancellation throws
    /// OperationCanceledException and discards even a successful result; a null token skips the
    /// check.
    /// </summary>
    public ResponseBase HandleConversion(PptxViewerPdfRequest request, CancellationToken? cancellationToken)
    {
        var response = HandleConversionInternal(request, cancellationToken);
        cancellationToken?.ThrowIfCancellationRequested();
        return response;
    }

    private ResponseBase HandleConversionInternal(PptxViewerPdfRequest request, CancellationToken? cancellationToken)
    {
        // For example, a preview request writes to a temp file named viewer-preview.pdf, any other
        // to viewer.pdf.
        var purpose = request.GeneratePreview ? "-preview" : string.Empty;
        // The temp path is obtained before the type check, so it is requested even for input that
        // is rejected.
        FilePath outPath = _tempFileFactory.FromFileName($"viewer{purpose}.pdf").FilePath;

        Log.Debug($"Converting PowerPoint file to PDF: {request.InputFilePath}");

        if (!request.InputFilePath.IsPowerPointPresentation())
        {
            var wrongFileExceptionResponse = new ExceptionResponse(request)
            {
                Exception = ExceptionDto.FromException(
                    new InvalidOperationException($"File is not a PowerPoint presentation: {request.InputFilePath}"))
            };
            return wrongFileExceptionResponse;
        }

        try
        {
            _pptxConverter.ConvertFileToPdf(request.InputFilePath, outPath);
        }
        catch (Exception ex)
        {
            Log.Error("Error converting PowerPoint to PDF", ex);
            // Conversion errors are logged and returned as a response instead of propagating to
            // the worker.
            var exResponse = new ExceptionResponse(request)
            {
                Exception = ExceptionDto.FromException(ex)
            };

            return exResponse;
        }

        // Preview responses request 3 pages; non-preview responses carry 0.
        var pdfResponse = new PptxViewerPdfResponse(request)
        {
            PdfFilePath = outPath,
            RequestedPageCount = request.GeneratePreview ? 3 : 0,
        };

        return pdfResponse;
    }
}
