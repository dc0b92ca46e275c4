using Lornetec.CompareRunner.Grains.Contracts;
using Lornetec.CompareRunner.Messages;
using Lornetec.DesktopCommunicationUtils.Messages;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareRunner.Grains;

/// <summary>
/// Maps a <see cref="RequestBase"/> to the <see cref="WorkerKind"/> that can handle it.
/// An unknown subclass returns null so the router can fall back to PDFium as the safe default.
/// </summary>
public static class RequestClassifier
{
    /// <summary>
    /// Classifies the request, defaulting unknown subclasses to <see cref="WorkerKind.Pdfium"/>.
    /// </summary>
    public static WorkerKind ClassifyOrDefault(RequestBase request)
    {
        // A null request also ends here as Pdfium, because Classify returns null for it through
        // the discard arm.
        return Classify(request) ?? WorkerKind.Pdfium;
    }

    /// <summary>
    /// Classifies the request; returns null when the subclass is not known.
    /// </summary>
    public static WorkerKind? Classify(RequestBase request)
    {
        // Arms are tried top to bottom, so a type listed above ConversionRequest wins even if it
        // derives from ConversionRequest; keep specific subclasses above the base arm. For
        // ConversionRequest, a missing OriginalFilePath goes to Primary. The PowerPoint check runs
        // before the Excel checks, so a path matching both goes to Pptx. A workbook or a
        // range-selection extension goes to Xlsx, and any other path goes to Primary. Type
        // patterns never match null, so a null request falls through to the discard arm and
        // returns null. A new request subclass that is not added here returns null, and
        // ClassifyOrDefault then sends it to Pdfium rather than Primary.
        return request switch
        {
            // Pdfium worker: PDF-backed end-to-end.
            PdfValidationAndMetadataRequest => WorkerKind.Pdfium,
            PdfCompareRequest => WorkerKind.Pdfium,
            PdfConversionRequest => WorkerKind.Pdfium,
            ExportComparisonSideBySideRequest => WorkerKind.Pdfium,
            ExportComparisonSingleDocumentRequest => WorkerKind.Pdfium,
            DocxRedlineChangedPagesRequest => WorkerKind.Pdfium,
            DocxRedlineChangeListRequest => WorkerKind.Pdfium,
            RedlineSideBySideRequest => WorkerKind.Pdfium,

            // Pptx worker.
            PptxViewerPdfRequest => WorkerKind.Pptx,
            PowerPointRedlineRequest => WorkerKind.Pptx,

            // Xlsx worker.
            ExcelRedlineRequest => WorkerKind.Xlsx,

            // Remaining conversions are routed by the type of the original file.
            ConversionRequest conversionRequest => conversionRequest.OriginalFilePath is not { } originalFilePath
                ? WorkerKind.Primary
                : originalFilePath.IsPowerPointPresentation()
                    ? WorkerKind.Pptx
                    : originalFilePath.IsExcelWorkbook() || originalFilePath.HasExcelRangeSelectionExtension()
                        ? WorkerKind.Xlsx
                        : WorkerKind.Primary,

            // Everything else stays on the primary.
            FilterPdfPagesRequest => WorkerKind.Primary,
            OcrRequest => WorkerKind.Primary,
            DocxCompareRequest => WorkerKind.Primary,
            DocxTextOnlyCompareRequest => WorkerKind.Primary,
            DocxRedlineRequest => WorkerKind.Primary,
            DocxRedlineBaseRequest => WorkerKind.Primary,
            DocxRedlineFromBaseRequest => WorkerKind.Primary,
            DocxComparisonSummaryStatsRequest => WorkerKind.Primary,
            DocxComparisonSummaryPageRequest => WorkerKind.Primary,
            HighlightPdfRequest => WorkerKind.Primary,
            DocxRedlineToPdfRequest => WorkerKind.Primary,
            ValidatedDocumentRequest => WorkerKind.Primary,
            MergeDocumentsRequest => WorkerKind.Primary,
            DocumentMetadataRequest => WorkerKind.Primary,
            WordSettingsOverrideCheckRequest => WorkerKind.Primary,
            ObfuscateDocxRequest => WorkerKind.Primary,
            DocxContentCheckRequest => WorkerKind.Primary,
            LaunchOfficeCompareRequest => WorkerKind.Primary,
            AnnotateMetadataRequest => WorkerKind.Primary,
            RedlineDeparturesTableRequest => WorkerKind.Primary,
            OneToManyCombinedDeparturesTableRequest => WorkerKind.Primary,
            TimelineCombinedDeparturesTableRequest => WorkerKind.Primary,
            PdfStructureCompatibilityRequest => WorkerKind.Primary,
            StripPdfStructureTagsRequest => WorkerKind.Primary,
            CancellationRequest => WorkerKind.Primary,

            _ => null,
        };
    }
}
