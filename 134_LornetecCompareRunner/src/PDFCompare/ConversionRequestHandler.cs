/*
 * Converts and validates office documents for the compare runner. HandleConversion picks a
 * converter first by target extension and then by input type. It writes the result to a temp file
 * named after the input with the new extension, and throws InvalidConversionException for any
 * pairing it does not handle. Two routes go through an intermediate file (HTML via docx to PDF,
 * PowerPoint via PDF to docx), with a cancellation check between the steps.
 * HandleValidatedDocumentRequest has the office converter write a validated copy, using the
 * request's password, to a temp path with a normalized extension. It reports a wrong password as a
 * flag rather than an exception.
 */
using System;
using System.IO;
using System.Threading;
using log4net;
using Lornetec.Aspose.Cells;
using Lornetec.Aspose.Slides;
using Lornetec.Aspose.Words;
using Lornetec.CompareRunner.Messages;
using Lornetec.Docx.Common;
using Lornetec.Docx.Processor;
using Lornetec.Office;
using Lornetec.OfficePdfConversion;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.PDFCompare
{
    public class ConversionRequestHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ConversionRequestHandler));

        private readonly ExportComparisonAsPdf.ITextToPdfConverter textToPdfConverter;
        private readonly OfficeToPdfConverter officeToPdfConverter;
        private readonly IPdfToDocxConverter pdfToDocxConverter;
        private readonly AsposeXlsxConverter xlsxConverter;
        private readonly ITempFileFactory tempFileFactory;
        private readonly IDocxToPdfConverter docxToPdfConverter;
        private readonly AsposeDocxConverter asposeDocxConverter;
        private readonly AsposePptxConverter pptxConverter;
        private readonly WordsActivator wordsActivator;
        private readonly SlidesActivator slidesActivator;

        public ConversionRequestHandler(
            ExportComparisonAsPdf.ITextToPdfConverter textToPdfConverter,
            OfficeToPdfConverter officeToPdfConverter,
            IPdfToDocxConverter pdfToDocxConverter,
            AsposeXlsxConverter xlsxConverter,
            ITempFileFactory tempFileFactory,
            IDocxToPdfConverter docxToPdfConverter,
            AsposeDocxConverter asposeDocxConverter,
            AsposePptxConverter pptxConverter,
            WordsActivator wordsActivator,
            SlidesActivator slidesActivator)
        {
            this.textToPdfConverter = textToPdfConverter;
            this.officeToPdfConverter = officeToPdfConverter;
            this.pdfToDocxConverter = pdfToDocxConverter;
            this.xlsxConverter = xlsxConverter;
            this.tempFileFactory = tempFileFactory;
            this.docxToPdfConverter = docxToPdfConverter;
            this.asposeDocxConverter = asposeDocxConverter;
            this.pptxConverter = pptxConverter;
            this.wordsActivator = wordsActivator;
            this.slidesActivator = slidesActivator;
        }

        /// <summary>
        /// Only the two password exceptions become a response with IncorrectPassword set, and
        /// ValidatedDocumentFilePath stays unset in that case. Every other exception propagates to
        /// the caller.
        /// </summary>
        public ValidatedDocumentResponse
            HandleValidatedDocumentRequest(ValidatedDocumentRequest freeCopyRequest, CancellationToken? cancellationToken = null)
        {
            try
            {
                Log.Info("Creating a validated/password free copy");

                return CreateValidatedDocument(freeCopyRequest, cancellationToken);
            }
            catch (Exception ex) when (ex is OfficeIncorrectPasswordException or InvalidPasswordException)
            {
                return new ValidatedDocumentResponse(freeCopyRequest) { IncorrectPassword = true };
            }
        }

        private ValidatedDocumentResponse CreateValidatedDocument(ValidatedDocumentRequest request, CancellationToken? cancellationToken)
        {
            // The temp path starts from the input's file name, and only its extension may change
            // below.
            var validatedDocument = tempFileFactory.FromFileName(request.FilePath.Name).FilePath;

            FilePath targetValidationPath;
            // The first matching check decides the extension: Word documents map to docx, Excel
            // workbooks and range-selection files to xlsx, presentations to pptx, and anything
            // else keeps its own extension. For example, an input named x with an extension the
            // Word check accepts becomes x.docx.
            if (request.FilePath.IsWordDocument())
            {
                targetValidationPath = validatedDocument.WithExtension(FileExtension.Docx);
            }
            else if (request.FilePath.IsExcelWorkbook())
            {
                targetValidationPath = validatedDocument.WithExtension(FileExtension.Xlsx);
            }
            else if (request.FilePath.HasExcelRangeSelectionExtension())
            {
                targetValidationPath = validatedDocument.WithExtension(FileExtension.Xlsx);
            }
            else if (request.FilePath.IsPowerPointPresentation())
            {
                targetValidationPath = validatedDocument.WithExtension(FileExtension.Pptx);
            }
            else
            {
                targetValidationPath = validatedDocument;
            }
            validatedDocument = targetValidationPath;

            // The office converter does the validating and writing. The response points at the
            // normalized path, so callers must use that path rather than one built from the
            // original extension.
            officeToPdfConverter.Validate(request.FilePath, validatedDocument, request.Password, cancellationToken);
            return new ValidatedDocumentResponse(request) { ValidatedDocumentFilePath = validatedDocument };
        }

        public ConversionResponse HandleConversion(ConversionRequest request, CancellationToken? cancellationToken = default)
        {
            Log.Info("ConversionRequest received.");
            Log.Debug(request);

            // Checked before any temp path is created, so a request cancelled in advance does no
            // work.
            cancellationToken?.ThrowIfCancellationRequested();

            var inputDocumentPath = request.OriginalFilePath;
            // The record 'with' copy keeps the base name and swaps in the target extension. The
            // temp factory then places that name in its own location.
            var outputFileName = inputDocumentPath.Name with { Extension = request.TargetExtension };
            var outputDocumentPath = tempFileFactory.FromFileName(outputFileName).FilePath;

            // When the extensions match, the original input path is returned rather than the temp
            // path allocated above, so the caller receives the input file itself.
            if (inputDocumentPath.Extension == request.TargetExtension)
            {
                // no conversion required
                return new ConversionResponse(request) { OutputFilePath = inputDocumentPath };
            }

            switch (request.TargetExtension)
            {
                // For a PDF target the checks run in order and the first match wins: plain text,
                // HTML, Excel, PowerPoint, then anything IsHandledByWord accepts. An unmatched
                // input falls through to the throw.
                case FileExtension.Pdf:
                    if (inputDocumentPath.IsPlainText())
                    {
                        // Plain text is rendered directly, using Calibri when the request names no
                        // font family.
                        textToPdfConverter.GeneratePdfForTxtFile(
                            request.OriginalFilePath,
                            outputDocumentPath,
                            request.PlainTextFontFamily ?? "Calibri");
                        break;
                    }
                    if (inputDocumentPath.IsHtml())
                    {
                        // HTML takes two steps. Aspose first builds a docx in an intermediate temp
                        // file, which the using block disposes once the PDF has been written or a
                        // step throws.
                        var intermediateFilePath = tempFileFactory.FromFileName(inputDocumentPath.WithExtension(FileExtension.Docx)).AsDisposable();
                        using (intermediateFilePath)
                        {
                            asposeDocxConverter.ConvertFileToDocx(inputDocumentPath, intermediateFilePath.FilePath, false, cancellationToken ?? CancellationToken.None);

                            // Cancellation is checked between the two steps, so a cancelled
                            // request skips the PDF pass.
                            cancellationToken?.ThrowIfCancellationRequested();

                            docxToPdfConverter.ConvertFileToPdf(intermediateFilePath.FilePath, outputDocumentPath, redlineSettings: null, cancellationToken: cancellationToken);
                        }

                        break;
                    }
                    // handling of excel/presentations/word
                    if (inputDocumentPath.IsExcelWorkbook())
                    {
                        // Spreadsheets pass the request's PdfSaveOptions through; none of the
                        // other routes here use them.
                        xlsxConverter.ConvertFileToPdf(inputDocumentPath, outputDocumentPath, request.PdfSaveOptions, "", cancellationToken ?? CancellationToken.None);
                        break;
                    }
                    if (inputDocumentPath.IsPowerPointPresentation())
                    {
                        pptxConverter.ConvertFileToPdf(inputDocumentPath, outputDocumentPath, null, cancellationToken ?? CancellationToken.None);
                        break;
                    }
                    if (inputDocumentPath.IsHandledByWord())
                    {
                        // This is the only PDF route that passes the comment-preservation flag and
                        // the comment display hint. No redline settings are given.
                        docxToPdfConverter.ConvertFileToPdf(
                            inputDocumentPath,
                            outputDocumentPath,
                            redlineSettings: null,
                            showComments: request.PreserveWordCommentsInPdfConversion,
                            cancellationToken: cancellationToken,
                            commentDisplayHint: request.PdfCommentDisplayHint);
                        break;
                    }
                    throw new InvalidConversionException(inputDocumentPath.Extension, request.TargetExtension);
                case FileExtension.Docx:
                    // For a docx target the order is PDF, then Word/ODT/HTML, then plain text,
                    // then PowerPoint. Only the PDF route uses StripPdfLineNumbers.
                    if (inputDocumentPath.IsPdf())
                    {
                        pdfToDocxConverter.ConvertFileToDocx(request.OriginalFilePath, outputDocumentPath, stripLineNumbers: request.StripPdfLineNumbers, cancellationToken ?? CancellationToken.None);
                        break;
                    }
                    if (inputDocumentPath.IsWordDocument() || inputDocumentPath.IsOdt() || inputDocumentPath.IsHtml())
                    {
                        asposeDocxConverter.ConvertFileToDocx(request.OriginalFilePath, outputDocumentPath, false, cancellationToken ?? CancellationToken.None);
                        break;
                    }
                    if (inputDocumentPath.IsPlainText())
                    {
                        // The whole text is read into memory and written as a new docx, defaulting
                        // to Calibri like the PDF route.
                        var plainText = File.ReadAllText(inputDocumentPath);
                        DocumentBuilder.CreateDocxFromText(
                            destination: outputDocumentPath,
                            content: plainText,
                            fontName: request.PlainTextFontFamily ?? "Calibri"
                        );
                        break;
                    }
                    if (inputDocumentPath.IsPowerPointPresentation())
                    {
                        ConvertPptxToDocx(request.OriginalFilePath, outputDocumentPath, cancellationToken);
                        break;
                    }
                    throw new InvalidConversionException(inputDocumentPath.Extension, request.TargetExtension);
                case FileExtension.Xlsx:
                    // An xlsx target is produced only from range-selection files; an ordinary
                    // workbook or any other input throws.
                    if (inputDocumentPath.HasExcelRangeSelectionExtension())
                    {
                        xlsxConverter.ConvertFromSpreadsheetMlFormat(inputDocumentPath, outputDocumentPath);
                        break;
                    }
                    throw new InvalidConversionException(inputDocumentPath.Extension, request.TargetExtension);
                // Any other target extension is rejected outright, and the exception reports both
                // the input and target extensions.
                default:
                    throw new InvalidConversionException(inputDocumentPath.Extension, request.TargetExtension);
            }

            // Reached only when a converter branch breaks out of the switch, so this temp path is
            // returned only after a converter has been called.
            return new ConversionResponse(request) { OutputFilePath = outputDocumentPath };
        }

        /// <summary>
        /// PowerPoint to docx goes through PDF. The intermediate PDF is a temp file named after the
        /// target docx with a pdf extension. The presentation is rendered into it, cancellation is
        /// checked, and the PDF is then converted to docx without line-number stripping.
        /// </summary>
        private void ConvertPptxToDocx(
            FilePath presentationPath,
            FilePath targetDocxPath,
            CancellationToken? cancellationToken)
        {
            var pdfFilePath = tempFileFactory.FromFileName(targetDocxPath
                .Name.WithExtension(FileExtension.Pdf)).FilePath;

            // Two step conversion: Convert to pdf -> convert to docx
            pptxConverter.ConvertFileToPdf(presentationPath, pdfFilePath, null, cancellationToken ?? CancellationToken.None);

            cancellationToken?.ThrowIfCancellationRequested();

            pdfToDocxConverter.ConvertFileToDocx(pdfFilePath, targetDocxPath, false, cancellationToken ?? CancellationToken.None);
        }
    }
}
