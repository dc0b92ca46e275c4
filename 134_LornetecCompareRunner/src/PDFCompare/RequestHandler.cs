/*
 * Routes each incoming request message, by its runtime type, to the code that serves it and hands
 * back a response object. Handle picks the target through a type-pattern switch. Every recognised
 * request then goes through the one-argument HandleRequest. That method turns cancellation into
 * OperationCancelledResponse and any other failure into ExceptionResponse, so callers get a
 * response instead of an exception. A few request kinds are served in this class: PDF validation
 * with an image-only heuristic, OCR with a licence-denial fallback, text-only docx compare, and
 * spreadsheet and slide redlines that build change lists from the comparer's registry. The class
 * keeps no mutable state; all collaborators are injected once and reused by every call.
 */
using System;
using Lornetec.CompareRunner.Messages;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Json;
using Lornetec.PDF.Tuner;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.ThirdParty.License;
using Lornetec.PDF.PDFium;
using System.Linq;
using System.Threading;
using Lornetec.Office.Word;
using Lornetec.Docx.Processor.SummaryStatistics;
using log4net;
using Lornetec.Xlsx.Redline;
using Lornetec.Pptx.Redline;
using XlsxChangeList = Lornetec.Xlsx.ChangeList.ChangeList;
using PptxChangeList = Lornetec.Pptx.ChangeList.ChangeList;

namespace Lornetec.CompareRunner.PDFCompare
{
    /// <summary>
    /// Pure dispatcher: it holds one injected collaborator per request family and never creates
    /// them itself. Adding a request kind means adding a switch case in Handle and, if needed, a
    /// field and a constructor parameter.
    /// </summary>
    public class RequestHandler
    {
        /// <summary>
        /// Static so that the static helpers below, including both HandleRequest overloads, log
        /// through the same logger.
        /// </summary>
        private static readonly ILog Logger =
            LogManager.GetLogger(typeof(RequestHandler));

        /// <summary>
        /// Serves both PDF and docx comparisons; the docx path checks cancellation first and the
        /// PDF path does not.
        /// </summary>
        private readonly ComparisonExecutor _comparisonExecutor;
        private readonly ConversionRequestHandler _conversionRequestHandler;
        private readonly RedlineDeparturesTableRequestHandler _departuresTableRequestHandler;
        private readonly CombinedDeparturesTableRequestHandler _combinedDeparturesTableRequestHandler;
        private readonly DocxRedlineRequestHandler _docxRedlineRequestHandler;
        private readonly DocxRedlineToPdfConversionHandler _docxRedlineToPdfConversionHandler;
        private readonly ExportRequestHandler _exportRequestHandler;
        private readonly FilterPdfPagesRequestHandler _filterPdfPagesRequestHandler;
        private readonly GenerateRedlineSummaryDocumentRequestHandler _generateRedlineSummaryDocumentRequestHandler;
        private readonly LaunchOfficeCompareRequestHandler _launchOfficeCompareRequestHandler;
        private readonly MergeDocumentsRequestHandler _mergeDocumentsRequestHandler;
        private readonly ObfuscateDocxRequestHandler _obfuscateDocxRequestHandler;
        private readonly RedlineChangeListRequestHandler _redlineChangeListRequestHandler;
        private readonly RedlineSideBySideRequestHandler _redlineSideBySideRequestHandler;
        /// <summary>
        /// Shared by PDF validation (the saved copy), the slide redline output path and both
        /// change-list builders.
        /// </summary>
        private readonly ITempFileFactory _tempFileFactory;
        private readonly WordApi _wordApi;
        private readonly PptxViewerPdfHandler _pptxViewerPdfHandler;
        private readonly SelectivePdfOcr _selectiveOcr;
        private readonly XlsxComparer _xlsxComparer;
        private readonly PptxComparer _pptxComparer;
        /// <summary>
        /// Written fully qualified in the field, the constructor and the class; the imports do not
        /// bring this comparer's namespace into scope.
        /// </summary>
        private readonly Lornetec.Docx.Compare.TextOnly.TextOnlyDocxComparer _textOnlyDocxComparer;
        private readonly PdfStructureRequestHandler _pdfStructureRequestHandler;
        private readonly CompareEmailsHandler _compareEmailsHandler;

        /// <summary>
        /// Stores each dependency as given, with no null checks. A missing collaborator only shows
        /// up when its request kind arrives, as an exception that HandleRequest turns into an
        /// ExceptionResponse.
        /// </summary>
        public RequestHandler(
            ComparisonExecutor comparisonExecutor,
            ExportRequestHandler exportRequestHandler,
            ConversionRequestHandler conversionRequestHandler,
            DocxRedlineToPdfConversionHandler docxRedlineToPdfConversionHandler,
            MergeDocumentsRequestHandler mergeDocumentsRequestHandler,
            GenerateRedlineSummaryDocumentRequestHandler generateRedlineSummaryDocumentRequestHandler,
            FilterPdfPagesRequestHandler filterPdfPagesRequestHandler,
            WordApi wordApi,
            LaunchOfficeCompareRequestHandler launchOfficeCompareRequestHandler,
            RedlineChangeListRequestHandler redlineChangeListRequestHandler,
            RedlineSideBySideRequestHandler redlineSideBySideRequestHandler,
            ObfuscateDocxRequestHandler obfuscateDocxRequestHandler,
            ITempFileFactory tempFileFactory,
            RedlineDeparturesTableRequestHandler departuresTableRequestHandler,
            CombinedDeparturesTableRequestHandler combinedDeparturesTableRequestHandler,
            DocxRedlineRequestHandler docxRedlineRequestHandler,
            PptxViewerPdfHandler pptxViewerPdfHandler,
            SelectivePdfOcr selectiveOcr,
            XlsxComparer xlsxComparer,
            PptxComparer pptxComparer,
            Lornetec.Docx.Compare.TextOnly.TextOnlyDocxComparer textOnlyDocxComparer,
            PdfStructureRequestHandler pdfStructureRequestHandler,
            CompareEmailsHandler compareEmailsHandler)
        {
            _comparisonExecutor = comparisonExecutor;
            _exportRequestHandler = exportRequestHandler;
            _conversionRequestHandler = conversionRequestHandler;
            _docxRedlineToPdfConversionHandler = docxRedlineToPdfConversionHandler;
            _mergeDocumentsRequestHandler = mergeDocumentsRequestHandler;
            _generateRedlineSummaryDocumentRequestHandler = generateRedlineSummaryDocumentRequestHandler;
            _filterPdfPagesRequestHandler = filterPdfPagesRequestHandler;
            _wordApi = wordApi;
            _launchOfficeCompareRequestHandler = launchOfficeCompareRequestHandler;
            _redlineChangeListRequestHandler = redlineChangeListRequestHandler;
            _redlineSideBySideRequestHandler = redlineSideBySideRequestHandler;
            _obfuscateDocxRequestHandler = obfuscateDocxRequestHandler;
            _tempFileFactory = tempFileFactory;
            _departuresTableRequestHandler = departuresTableRequestHandler;
            _combinedDeparturesTableRequestHandler = combinedDeparturesTableRequestHandler;
            _docxRedlineRequestHandler = docxRedlineRequestHandler;
            _pptxViewerPdfHandler = pptxViewerPdfHandler;
            _selectiveOcr = selectiveOcr;
            _xlsxComparer = xlsxComparer;
            _pptxComparer = pptxComparer;
            _textOnlyDocxComparer = textOnlyDocxComparer;
            _pdfStructureRequestHandler = pdfStructureRequestHandler;
            _compareEmailsHandler = compareEmailsHandler;
        }

        /// <summary>
        /// C# type patterns are tested top to bottom and the first match wins. If one request type
        /// derives from another listed type, the case order decides which handler runs. A null
        /// token means the request cannot be cancelled from outside.
        /// </summary>
        public ResponseBase Handle(RequestBase requestObj, CancellationToken? cancellationToken = null)
        {
            switch (requestObj)
            {
                case PdfValidationAndMetadataRequest pdfValidationAndMetadataRequest:
                    return HandleRequest(pdfValidationAndMetadataRequest, cancellationToken, PdfValidationAndMetadata);
                case ConversionRequest conversionRequest:
                    return HandleRequest(conversionRequest, cancellationToken, _conversionRequestHandler.HandleConversion);
                case DocxRedlineToPdfRequest docxRedlineToPdfRequest:
                    return HandleRequest(docxRedlineToPdfRequest, cancellationToken, _docxRedlineToPdfConversionHandler.HandleConversion);
                case PdfConversionRequest pdfConversionRequest:
                    return HandleRequest(pdfConversionRequest, cancellationToken, HandlePdfConversion);
                case ValidatedDocumentRequest validatedDocumentRequest:
                    return HandleRequest(validatedDocumentRequest, cancellationToken, _conversionRequestHandler.HandleValidatedDocumentRequest);
                case PdfCompareRequest pdfCompareRequest:
                    return HandleRequest(pdfCompareRequest, cancellationToken, ExecutePdfCompare);
                case DocxCompareRequest docxCompareRequest:
                    return HandleRequest(docxCompareRequest, cancellationToken, ExecuteDocxCompare);
                case DocxTextOnlyCompareRequest textOnlyRequest:
                    return HandleRequest(textOnlyRequest, cancellationToken, ExecuteDocxTextOnlyCompare);
                case CompareEmailsRequest compareEmailsRequest:
                    return HandleRequest(compareEmailsRequest, cancellationToken, _compareEmailsHandler.Handle);
                case DocxRedlineRequest redlineRequest:
                    return HandleRequest(redlineRequest, cancellationToken, _docxRedlineRequestHandler.HandleDocxRedlineRequest);
                case DocxRedlineBaseRequest baseRequest:
                    return HandleRequest(baseRequest, cancellationToken, _docxRedlineRequestHandler.HandleDocxRedlineBaseRequest);
                case DocxRedlineFromBaseRequest fromBaseRequest:
                    return HandleRequest(fromBaseRequest, cancellationToken, _docxRedlineRequestHandler.HandleDocxRedlineFromBaseRequest);
                case DocxRedlineChangeListRequest redlineChangeListRequest:
                    return HandleRequest(redlineChangeListRequest, cancellationToken, _redlineChangeListRequestHandler.Handle);
                case RedlineSideBySideRequest redlineSideBySideRequest:
                    return HandleRequest(redlineSideBySideRequest, cancellationToken, _redlineSideBySideRequestHandler.Handle);
                case DocxComparisonSummaryStatsRequest docxComparisonSummaryStatsRequest:
                    return HandleRequest(docxComparisonSummaryStatsRequest, cancellationToken, GenerateComparisonSummaryStatistics);
                case DocxComparisonSummaryPageRequest docxComparisonSummaryPageRequest:
                    return HandleRequest(docxComparisonSummaryPageRequest, cancellationToken, _generateRedlineSummaryDocumentRequestHandler.HandleGenerateRedlineSummaryDocumentRequest);
                case DocxRedlineChangedPagesRequest docxRedlineChangedPagesRequest:
                    return HandleRequest(docxRedlineChangedPagesRequest, cancellationToken, RedlineChangedPagesRequestHandler.HandleRedlineChangedPagesRequest);
                case OcrRequest ocrRequest:
                    return HandleRequest(ocrRequest, cancellationToken, HandleOcr);
                case HighlightPdfRequest highlightPdfRequest:
                    return HandleRequest(highlightPdfRequest, cancellationToken, _exportRequestHandler.HandleHighlight);
                case MergeDocumentsRequest mergeDocumentsRequest:
                    return HandleRequest(mergeDocumentsRequest, cancellationToken, _mergeDocumentsRequestHandler.HandleDocumentMerge);
                case DocumentMetadataRequest documentMetadataRequest:
                    return HandleRequest(documentMetadataRequest, cancellationToken, DocumentMetadataRequestHandler.Handle);
                case ExportComparisonSideBySideRequest exportComparisonRequest:
                    return HandleRequest(exportComparisonRequest, cancellationToken, _exportRequestHandler.HandleExportRequest);
                case ExportComparisonSingleDocumentRequest exportComparisonRequest:
                    return HandleRequest(exportComparisonRequest, cancellationToken, _exportRequestHandler.HandleExportComparisonSingleDocumentRequest);
                case FilterPdfPagesRequest filterPdfPagesRequest:
                    return HandleRequest(filterPdfPagesRequest, cancellationToken, _filterPdfPagesRequestHandler.HandleFilterPdfPagesRequest);
                case WordSettingsOverrideCheckRequest wordSettingsOverrideCheckRequest:
                    return HandleRequest(wordSettingsOverrideCheckRequest, cancellationToken, CheckIfWordSettingsCanBeOverriden);
                case ObfuscateDocxRequest request:
                    return HandleRequest(request, cancellationToken, _obfuscateDocxRequestHandler.Handle);
                case DocxContentCheckRequest docxContentCheckRequest:
                    return HandleRequest(docxContentCheckRequest, cancellationToken, DocxContentCheckRequestHandler.Handle);
                case LaunchOfficeCompareRequest launchRequest:
                    return HandleRequest(launchRequest, cancellationToken, _launchOfficeCompareRequestHandler.Handle);
                case ExcelRedlineRequest excelRedlineRequest:
                    return HandleRequest(excelRedlineRequest, cancellationToken, ExecuteExcelRedline);
                case PowerPointRedlineRequest powerPointRedlineRequest:
                    return HandleRequest(powerPointRedlineRequest, cancellationToken, ExecutePowerPointRedline);
                case AnnotateMetadataRequest annotateMetadataRequest:
                    return HandleRequest(annotateMetadataRequest, cancellationToken, AnnotateMetadataRequestHandler.Handle);
                case RedlineDeparturesTableRequest redlineDeparturesTableRequest:
                    return HandleRequest(redlineDeparturesTableRequest, cancellationToken, _departuresTableRequestHandler.Handle);
                // Both combined-departures request kinds go to the same handler object under one
                // member name.
                case OneToManyCombinedDeparturesTableRequest oneToManyCombinedDeparturesTableRequest:
                    return HandleRequest(oneToManyCombinedDeparturesTableRequest, cancellationToken, _combinedDeparturesTableRequestHandler.Handle);
                case TimelineCombinedDeparturesTableRequest timelineCombinedDeparturesTableRequest:
                    return HandleRequest(timelineCombinedDeparturesTableRequest, cancellationToken, _combinedDeparturesTableRequestHandler.Handle);
                case PptxViewerPdfRequest pptxViewerPdfRequest:
                    return HandleRequest(pptxViewerPdfRequest, cancellationToken, _pptxViewerPdfHandler.HandleConversion);
                case PdfStructureCompatibilityRequest pdfStructureCompatibilityRequest:
                    return HandleRequest(pdfStructureCompatibilityRequest, cancellationToken, _pdfStructureRequestHandler.HandleCompatibilityRequest);
                case StripPdfStructureTagsRequest stripPdfStructureTagsRequest:
                    return HandleRequest(stripPdfStructureTagsRequest, cancellationToken, _pdfStructureRequestHandler.HandleStripRequest);
                // Unknown types skip HandleRequest, so nothing is logged for them and the reply
                // carries no friendly message.
                default:
                    return HandleUnknownRequest(requestObj);
            }
        }

        /// <summary>
        /// All handler calls end here, so these three catch clauses define the error contract. On
        /// success the response is serialised to JSON before it is returned. A failure in that
        /// serialisation is caught like a handler failure and replaces the success with an
        /// ExceptionResponse.
        /// </summary>
        private static ResponseBase HandleRequest<TRequest>(TRequest request, CancellationToken? cancellationToken, Func<TRequest, ResponseBase> process)
            where TRequest : RequestBase
        {
            try
            {
                var response = process(request);
                var jsonResponse = response.ToPrettyJson();
                // Math.Min keeps Substring in range. A 300-character JSON is logged whole, while a
                // 5,000-character one is cut after its first 1,000 characters.
                Logger.Debug("Request handled successfully. Returning response: " + jsonResponse.Substring(0, Math.Min(jsonResponse.Length, 1000)));
                return response;
            }
            catch (OperationCanceledException ex)
            {
                Logger.Info(ex);
                return new OperationCancelledResponse(request);
            }
            catch (Exception ex) when (cancellationToken?.IsCancellationRequested ?? false)
            {
                Logger.Info($"a {request.GetType().Name} failed after cancellation was requested", ex);
                return new OperationCancelledResponse(request);
            }
            catch (Exception ex)
            {
                // Only a WordNotInstalledException, as detected by HasException, gets the specific
                // text. Every other failure names the request type, for example "…while handling a
                // OcrRequest".
                var friendlyMessage = ex.HasException<WordNotInstalledException>()
                    ? "Unable to locate Word for this comparison."
                    : "an unexpected error occured while handling a " + request.GetType().Name;
                Logger.Error(friendlyMessage, ex);
                return new ExceptionResponse(request)
                {
                    Exception = ExceptionDto.FromException(ex),
                    FriendlyErrorMessage = friendlyMessage
                };
            }
        }

        /// <summary>
        /// Adapter for handlers that also take the token. The lambda closes over the same token
        /// that the filter above checks, so both see one cancellation source.
        /// </summary>
        private static ResponseBase HandleRequest<TRequest>(TRequest request, CancellationToken? cancellationToken, Func<TRequest, CancellationToken?, ResponseBase> process)
            where TRequest : RequestBase
        {
            return HandleRequest<TRequest>(request, cancellationToken, r => process(r, cancellationToken));
        }

        /// <summary>
        /// A PdfConversionRequest is the redline-to-PDF conversion in its shorter form: it runs
        /// through the DocxRedlineToPdfRequest handler under the same request id, and the PDF path
        /// comes back as a PdfConversionResponse; an error response is passed on as it is.
        /// </summary>
        private ResponseBase HandlePdfConversion(PdfConversionRequest request, CancellationToken? cancellationToken)
        {
            // Copies Id so the inner handler and its logs see the caller's request id. The
            // request's PagesCount is mapped onto PageCount.
            var redlineToPdfRequest = new DocxRedlineToPdfRequest(request.ContextId)
            {
                Id = request.Id,
                DocxRedlineFilePath = request.SourceFilePath,
                OutputPdfPath = request.OutputPdfPath,
                RedlineSettings = request.RedlineSettings,
                ShowComments = request.ShowComments,
                PageCount = request.PagesCount,
            };
            var response = _docxRedlineToPdfConversionHandler.HandleConversion(redlineToPdfRequest, cancellationToken);
            return response is DocxRedlineToPdfResponse pdfResponse
                ? new PdfConversionResponse(request) { OutputPdfPath = pdfResponse.PdfFilePath }
                : response;
        }

        /// <summary>
        /// FriendlyErrorMessage is left unset; only the exception text, with the full type name,
        /// tells the caller what arrived.
        /// </summary>
        private static ResponseBase HandleUnknownRequest(RequestBase requestObj)
        {
            return new ExceptionResponse(requestObj)
            {
                Exception = ExceptionDto.FromException(new InvalidOperationException("We do not know how to handle this request of type " + requestObj.GetType().FullName))
            };
        }

        /// <summary>
        /// Synchronous and ignores cancellation; an exception from CanOverrideSettings becomes an
        /// ExceptionResponse via HandleRequest.
        /// </summary>
        private WordSettingsOverrideCheckResponse CheckIfWordSettingsCanBeOverriden(WordSettingsOverrideCheckRequest requestObj)
        {
            var canOverride = _wordApi.CanOverrideSettings();
            return new WordSettingsOverrideCheckResponse(requestObj)
            {
                CanOverrideWordSettings = canOverride
            };
        }

        /// <summary>
        /// No upfront cancellation check here; the executor receives the token and decides when to
        /// honour it.
        /// </summary>
        private PdfCompareResponse ExecutePdfCompare(PdfCompareRequest request, CancellationToken? cancellationToken)
        {
            Logger.Debug("ComparePdfRequest received. Proceeding to perform comparison...");

            return _comparisonExecutor.RunComparison(request, cancellationToken);
        }

        private DocxCompareResponse ExecuteDocxCompare(DocxCompareRequest request, CancellationToken? cancellationToken)
        {
            Logger.Debug("CompareDocxRequest received. Proceeding to perform comparison...");
            // Throwing before any work starts means an already-cancelled request returns
            // OperationCancelledResponse through the first catch.
            cancellationToken?.ThrowIfCancellationRequested();
            return _comparisonExecutor.RunDocxCompare(request, cancellationToken);
        }

        private DocxCompareResponse ExecuteDocxTextOnlyCompare(DocxTextOnlyCompareRequest request, CancellationToken? cancellationToken)
        {
            Logger.Debug("DocxTextOnlyCompareRequest received. Proceeding to perform text-only comparison...");
            cancellationToken?.ThrowIfCancellationRequested();

            // The returned path is passed straight back as the revision file; no other response
            // fields are filled.
            var redlinePath = _textOnlyDocxComparer.Compare(
                request.LeftFilePath,
                request.RightFilePath,
                request.DocxCompareConfigOverwrite,
                cancellationToken);

            // Built from Id and ContextId rather than from the request object, because the
            // response type is shared with the full docx compare.
            return new DocxCompareResponse(request.Id, request.ContextId)
            {
                RevisionDocxFilePath = redlinePath
            };
        }

        /// <summary>
        /// The token is checked only after validation, so a non-PDF input fails with an error even
        /// when cancellation was requested. The InvalidOperationException becomes an
        /// ExceptionResponse in HandleRequest.
        /// </summary>
        private OcrResponse HandleOcr(OcrRequest request, CancellationToken? cancellationToken)
        {
            Logger.Debug("OcrRequest received...");

            var original = request.OriginalFilePath;
            if (!original.IsPdf())
            {
                throw new InvalidOperationException("OcrRequest expected a Pdf.");
            }

            cancellationToken?.ThrowIfCancellationRequested();
            // The OCR calls take a non-nullable token, so a missing one becomes
            // CancellationToken.None and OCR then runs to the end.
            var token = cancellationToken ?? System.Threading.CancellationToken.None;

            // The all-pages branch has no licence-denial catch, so a denial there reaches
            // HandleRequest and is reported as an error.
            if (request.Scope == OcrScope.AllPages)
            {
                return new OcrResponse(request) { PdfOutput = _selectiveOcr.OcrAllPages(original, token) };
            }

            try
            {
                // If OcrPagesNeedingIt returns null, the original path is returned as the output.
                return new OcrResponse(request)
                {
                    PdfOutput = _selectiveOcr.OcrPagesNeedingIt(original, token) ?? original
                };
            }
            catch (Exception ex) when (ex.IsLicenseDenial())
            {
                // The licence was denied. Skip OCR: return the original
                // file unchanged, flag it, and log a warning.
                Logger.Warn("Selective OCR skipped, license denied: " + ex.Message);
                return new OcrResponse(request) { PdfOutput = original, LicenseDenied = true };
            }
        }

        /// <summary>
        /// Only a wrong or missing password is handled here, as PasswordNeeded. Any other load,
        /// save or metadata failure falls through to HandleRequest's generic catch.
        /// </summary>
        private PdfValidationAndMetadataResponse PdfValidationAndMetadata(PdfValidationAndMetadataRequest request, CancellationToken? cancellationToken)
        {
            var originalFilePath = request.FilePath;
            try
            {
                // The temp path is taken from the original file name before loading. When the
                // password is rejected, that path is never written and is not returned.
                var tempFilePath = _tempFileFactory.FromFileName(originalFilePath.Name).FilePath;
                // The document stays open until the response is built, because metadata and the
                // image check both read from it. It is disposed on return or on an exception.
                using (var doc = PDFiumDocument.Load(originalFilePath, request.Password))
                {
                    doc.Save(tempFilePath);
                    // File-level metadata from the request path is merged into the metadata read
                    // from the PDF itself.
                    var metadata = MetadataReader.AppendFileMetadata(MetadataReader.GetPdfMetadata(doc), request.FilePath);

                    bool? isLikelyImage = GetIsLikelyImage(request, doc, cancellationToken);

                    // Stored as text: True or False when content was checked, or the nullable's
                    // ToString result when the check was skipped.
                    metadata[MetadataKey.IsLikelyImage] = isLikelyImage.ToString();
                    return new PdfValidationAndMetadataResponse(request) { Result = PdfLoadResult.Success, PdfFileCopy = tempFilePath, Metadata = metadata };
                }
            }
            catch (PDFiumDocument.InvalidPasswordException)
            {
                Logger.Warn("It looks that the file is password-protected, PdfLoadResult.PasswordNeeded will be returned");

                return new PdfValidationAndMetadataResponse(request) { Result = PdfLoadResult.PasswordNeeded };
            }
        }

        /// <summary>
        /// Static with no token, so it binds to the one-argument HandleRequest and cannot be
        /// cancelled. The summary is also written to standard output.
        /// </summary>
        private static DocxComparisonSummaryStatsResponse GenerateComparisonSummaryStatistics(DocxComparisonSummaryStatsRequest request)
        {
            Logger.Info("Generating Summary Statistics");
            var docxComparisonSummary = ComparisonSummaryStatisticsGenerator.Generate(request.DocxRevisionFile, request.LeftFileDisplayName, request.RightFileDisplayName);
            Console.WriteLine(docxComparisonSummary);
            return new DocxComparisonSummaryStatsResponse(request) { SummaryStatistics = docxComparisonSummary };
        }

        private ExcelRedlineResponse ExecuteExcelRedline(ExcelRedlineRequest request, CancellationToken? cancellationToken)
        {
            // GenerateChangeList is only passed on to the comparer here.
            var options = new XlsxCompareOptions
            {
                GenerateChangeList = request.GenerateChangeList,
                RedlineSettings = request.RedlineSettings
            };

            var result = _xlsxComparer.Compare(request.LeftExcelFilePath, request.RightExcelFilePath, options, cancellationToken);

            // Build runs on every request with the comparison's registry and the markup settings.
            // A null RedlineSettings throws here and ends as an ExceptionResponse.
            var changeListPath = XlsxChangeList.Build(_tempFileFactory, result.Registry, request.RedlineSettings.MarkupSettings);

            return new ExcelRedlineResponse(request)
            {
                ExcelRedlineFilePath = result.Redline,
                ExcelChangeListFilePath = (FilePath)changeListPath
            };
        }

        private PowerPointRedlineResponse ExecutePowerPointRedline(PowerPointRedlineRequest request, CancellationToken? cancellationToken)
        {
            // The with expression copies the request's config and overrides two members, leaving
            // request.RedlineConfig unchanged. Each call gets a new temp output path named
            // pptx_compare.pptx.
            var effectiveConfig = request.RedlineConfig with
            {
                GenerateChangeList = request.GenerateChangeList,
                OutputPath = _tempFileFactory.FromFileName("pptx_compare.pptx").FilePath,
            };

            var result = _pptxComparer.Compare(request.LeftPowerPointFilePath,
                                               request.RightPowerPointFilePath,
                                               effectiveConfig,
                                               cancellationToken);

            // Unlike the spreadsheet path, no markup settings are passed; only the temp-file
            // factory and the registry.
            var changeListPath = PptxChangeList.Build(_tempFileFactory, result.Registry);

            return new PowerPointRedlineResponse(request)
            {
                PowerPointRedlineFilePath = result.Redline,
                PptxChangeListFilePath = changeListPath,
            };
        }

        /// <summary>
        /// A null result means the caller did not ask for a content check, so no page is opened at
        /// all.
        /// </summary>
        private static bool? GetIsLikelyImage(PdfValidationAndMetadataRequest request, PDFiumDocument document,
            CancellationToken? cancellationToken)
        {
            if (!request.CheckFileContent)
            {
                return null;
            }

            return IsLikelyImage(document, cancellationToken);
        }

        /// <summary>
        /// Determines whether a PDF document is likely an image-only document with no meaningful text content.
        /// </summary>
        /// <param name="document">The PDF document to analyze.</param>
        /// <param name="cancellationToken">Optional cancellation token to abort the check.</param>
        /// <returns>True if the document is likely an image document; otherwise, false.</returns>
        /// <exception cref="OperationCanceledException">Thrown when the cancellation token is cancelled during execution.</exception>
        ///
        /// <remarks>
        /// This method employs two separate criteria to check if the document is from images.
        /// For most pages, the document is considered image-only if it's portrait-oriented and contains fewer than 200 non-whitespace characters.
        /// Hybrid documents or ones with bleeding images can have a margin of pages with text, hence the second criteria.
        /// The second criteria requires that at least 40% of all pages exhibit image-only characteristics.
        /// When length of the document is below 3 pages, the first criteria is used to check all pages
        /// </remarks>
        private static bool IsLikelyImage(PDFiumDocument document, CancellationToken? cancellationToken)
        {
            // A PDF with no pages is reported as not an image document.
            int totalPageCount = document.Pages.Count;

            if (totalPageCount == 0)
            {
                return false;
            }

            const int imagePageOffset = 2;
            const float imagePageThreshold = 0.4f;
            // Worked values: 2 pages need (int)(0.4×1)+2 = 2, so both pages; 5 pages need
            // (int)(1.6)+2 = 3; 10 pages need (int)(3.6)+2 = 5; 100 pages need (int)(39.6)+2 = 41.
            // The cast truncates, so the fractional part is always dropped.
            int requiredMatches = (totalPageCount == 1)
                ? 1  //Always check minumum a single page if it has too few characters and is portrait format.
                : (int)(imagePageThreshold * (totalPageCount - 1)) + imagePageOffset;

            int imagePages = 0;
            for (int i = 0; i < totalPageCount; i++)
            {
                // Checked once per page, so a cancel takes effect between pages and never partway
                // through one.
                cancellationToken?.ThrowIfCancellationRequested();
                bool imagePage = CheckPageInfo(document, i);

                imagePages += imagePage ? 1 : 0;

                // Stops as soon as enough image pages are found. With 10 pages, five matching
                // pages among the first five end the scan.
                if (imagePages >= requiredMatches)
                {
                    return true;
                }

                // Stops once the pages left cannot reach the target. With 10 pages needing 5 and
                // no match in the first six, 0 + 4 < 5 ends the scan.
                if (imagePages + (totalPageCount - i - 1) < requiredMatches)
                {
                    return false;
                }
            }

            return imagePages >= requiredMatches;

        }

        /// <summary>
        /// Each page is opened, measured and disposed within this call, so at most one page handle
        /// is open at a time.
        /// </summary>
        private static bool CheckPageInfo(PDFiumDocument document, int i)
        {
            using (PDFiumDocument.Page page = document.Pages[i])
            {
                var pageSize = page.PageSize;
                // The strict comparison means square pages, such as 612×612, and landscape pages
                // never count as image pages, whatever their text.
                bool isPortrait = (pageSize.Height > pageSize.Width);

                //Page must have fewer than 200 characters and be in portrait format to count.
                bool imagePage = isPortrait && page.CountNonWhitespaceCharacters(200) < 200;
                return imagePage;
            }
        }
    }
}
