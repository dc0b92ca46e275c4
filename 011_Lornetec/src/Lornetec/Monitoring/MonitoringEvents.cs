/*
 * Event name strings for monitoring, grouped by stage: comparison, deletion, conversion, export,
 * service start and stop, per-format compare, redline and preview generation, validation and
 * process cleanup. Most values come from nameof, so each equals its member name and renaming a
 * member changes what gets reported. A few are literals or built strings that differ from their
 * names. The Detail entries are shaped as property keys;
 * TrackMessageUtils.WriteException(eventName, eventDetailName, exception) takes such a key and
 * stores the exception message under it.
 */
namespace Lornetec.Monitoring
{
    public static class MonitoringEvents
    {
        public const string ComparisonStart = nameof(ComparisonStart);
        /// <summary>
        /// Uses nameof(ComparisonStart), not its own name, so the value is "ComparisonStart#";
        /// renaming ComparisonStart changes both constants.
        /// </summary>
        public const string ComparisonStartNumbered = nameof(ComparisonStart) + "#";
        public const string ComparisonPerf = nameof(ComparisonPerf);
        public const string ComparisonSuccess = nameof(ComparisonSuccess);
        /// <summary>
        /// Unlike the plain success event, the value carries a trailing "#":
        /// "ComparisonSuccessOnRetry#".
        /// </summary>
        public const string ComparisonSuccessOnRetry = nameof(ComparisonSuccessOnRetry) + "#";
        public const string ComparisonFailed = nameof(ComparisonFailed);

        public const string ComparisonTxtConversionSuccess = nameof(ComparisonTxtConversionSuccess);

        public const string ComparisonWarnInsertionMark = nameof(ComparisonWarnInsertionMark);
        public const string ComparisonWarnDeletionMark = nameof(ComparisonWarnDeletionMark);
        /// <summary>
        /// A literal, so the value "ComparisonInputEmpty" drops the Warn part of the member name;
        /// reports carry the value, so matching on the member name misses it.
        /// </summary>
        public const string ComparisonWarnInputEmpty = "ComparisonInputEmpty";

        public const string ComparisonDeleteStart = nameof(ComparisonDeleteStart);
        public const string ComparisonDeleteSuccess = nameof(ComparisonDeleteSuccess);

        public const string ConversionMessageReceived = nameof(ConversionMessageReceived);
        public const string ConversionMessageSuccess = nameof(ConversionMessageSuccess);

        public const string ConversionStart = nameof(ConversionStart);
        public const string ConversionSuccess = nameof(ConversionSuccess);
        public const string ConversionTimeout = nameof(ConversionTimeout);

        /// <summary>
        /// Known and unknown conversion failures are reported under two separate names.
        /// </summary>
        public const string ConversionFailure = nameof(ConversionFailure);
        public const string ConversionUnknownFailure = nameof(ConversionUnknownFailure);

        public const string ExportStart = nameof(ExportStart);
        public const string ExportSuccess = nameof(ExportSuccess);
        public const string ExportFailed = nameof(ExportFailed);

        public const string CompareServiceStart = nameof(CompareServiceStart);
        public const string WorkerProcessStart = nameof(WorkerProcessStart);
        public const string SharepointConversionServiceStart = nameof(SharepointConversionServiceStart);
        public const string SharepointConversionServiceStop = nameof(SharepointConversionServiceStop);

        /// <summary>
        /// The two invalid-input events differ only by side, in line with the Left/Right naming in
        /// MonitoringMetrics and MonitoringProperties.
        /// </summary>
        public const string TrackChangesInvalidInputLeft = nameof(TrackChangesInvalidInputLeft);
        public const string TrackChangesInvalidInputRight = nameof(TrackChangesInvalidInputRight);

        /// <summary>
        /// Each of the docx, xlsx and pptx groups has a start, success, exception and detail entry.
        /// </summary>
        public const string DocxCompareStart = nameof(DocxCompareStart);
        public const string DocxCompareSuccess = nameof(DocxCompareSuccess);
        public const string DocxCompareException = nameof(DocxCompareException);
        /// <summary>
        /// Built by interpolation at compile time: the value is
        /// "Events.DocxCompareException.Detail", with plural "Events".
        /// </summary>
        public const string DocxCompareExceptionDetails = $"Events.{nameof(DocxCompareException)}.Detail";

        public const string XlsxCompareStart = nameof(XlsxCompareStart);
        public const string XlsxCompareSuccess = nameof(XlsxCompareSuccess);
        public const string XlsxCompareException = nameof(XlsxCompareException);
        /// <summary>
        /// Same pattern, giving "Events.XlsxCompareException.Detail"; the pptx entry below gives
        /// "Events.PptxCompareException.Detail".
        /// </summary>
        public const string XlsxCompareExceptionDetails = $"Events.{nameof(XlsxCompareException)}.Detail";

        public const string PptxCompareStart = nameof(PptxCompareStart);
        public const string PptxCompareSuccess = nameof(PptxCompareSuccess);
        public const string PptxCompareException = nameof(PptxCompareException);
        public const string PptxCompareExceptionDetails = $"Events.{nameof(PptxCompareException)}.Detail";

        public const string RedlineChangeListGenerationStart = nameof(RedlineChangeListGenerationStart);
        public const string RedlineChangeListGenerationSuccess = nameof(RedlineChangeListGenerationSuccess);
        public const string RedlineChangeListGenerationException = nameof(RedlineChangeListGenerationException);
        /// <summary>
        /// A literal with singular "Event." and an Error name that differs from the member name:
        /// "Event.RedlineChangeListError.Detail".
        /// </summary>
        public const string RedlineChangeListGenerationExceptionDetail = "Event.RedlineChangeListError.Detail";
        public const string RedlineMarkdownGenerationStart = nameof(RedlineMarkdownGenerationStart);
        public const string RedlineMarkdownGenerationSuccess = nameof(RedlineMarkdownGenerationSuccess);
        public const string RedlineMarkdownGenerationException = nameof(RedlineMarkdownGenerationException);
        /// <summary>
        /// Same literal pattern: "Event.RedlineMarkdownError.Detail".
        /// </summary>
        public const string RedlineMarkdownGenerationExceptionDetail = "Event.RedlineMarkdownError.Detail";
        
        public const string ViewerOutputsStart = nameof(ViewerOutputsStart);
        public const string ViewerOutputsSuccess = nameof(ViewerOutputsSuccess);
        public const string ViewerOutputsException = nameof(ViewerOutputsException);
        /// <summary>
        /// Same literal pattern: "Event.ViewerOutputsError.Detail".
        /// </summary>
        public const string ViewerOutputsExceptionDetail = "Event.ViewerOutputsError.Detail";

        public const string RedlineDocxGenerationStart = nameof(RedlineDocxGenerationStart);
        public const string RedlineDocxGenerationSuccess = nameof(RedlineDocxGenerationSuccess);
        public const string RedlineDocxGenerationException = nameof(RedlineDocxGenerationException);
        /// <summary>
        /// Same literal pattern: "Event.RedlineDocxError.Detail".
        /// </summary>
        public const string RedlineDocxGenerationExceptionDetail = "Event.RedlineDocxError.Detail";
        
        public const string DocxModelException = nameof(DocxModelException);
        /// <summary>
        /// Interpolated like the format compare details but with singular "Event.", giving
        /// "Event.DocxModelException.Detail".
        /// </summary>
        public const string DocxModelExceptionDetail = $"Event.{nameof(DocxModelException)}.Detail";

        /// <summary>
        /// This group has start, success and exception names but no Detail key.
        /// </summary>
        public const string RedlinePdfGenerationStart = nameof(RedlinePdfGenerationStart);
        public const string RedlinePdfGenerationSuccess = nameof(RedlinePdfGenerationSuccess);
        public const string RedlinePdfGenerationException = nameof(RedlinePdfGenerationException);

        public const string RevisionPreviewGenerationStart = nameof(RevisionPreviewGenerationStart);
        public const string RevisionPreviewGenerationSuccess = nameof(RevisionPreviewGenerationSuccess);
        /// <summary>
        /// The start and success names say RevisionPreview, while this exception name is
        /// RevisionsGenerationException, so the three don't share a prefix.
        /// </summary>
        public const string RevisionsGenerationException = nameof(RevisionsGenerationException);
        /// <summary>
        /// Preview PDF, changes PDF, changes list and bookmarks each follow the start, success and
        /// exception triple without a Detail key.
        /// </summary>
        public const string RedlinePreviewPdfGenerationStart = nameof(RedlinePreviewPdfGenerationStart);
        public const string RedlinePreviewPdfGenerationSuccess = nameof(RedlinePreviewPdfGenerationSuccess);
        public const string RedlinePreviewPdfGenerationException = nameof(RedlinePreviewPdfGenerationException);
        public const string RedlineChangesPdfGenerationStart = nameof(RedlineChangesPdfGenerationStart);
        public const string RedlineChangesPdfGenerationSuccess = nameof(RedlineChangesPdfGenerationSuccess);
        public const string RedlineChangesPdfGenerationException = nameof(RedlineChangesPdfGenerationException);
        public const string RedlineChangesListGenerationStart = nameof(RedlineChangesListGenerationStart);
        public const string RedlineChangesListGenerationSuccess = nameof(RedlineChangesListGenerationSuccess);
        public const string RedlineChangesListGenerationException = nameof(RedlineChangesListGenerationException);
        public const string RedlineTCBookmarksGenerationStart = nameof(RedlineTCBookmarksGenerationStart);
        public const string RedlineTCBookmarksGenerationSuccess = nameof(RedlineTCBookmarksGenerationSuccess);
        public const string RedlineTCBookmarksGenerationException = nameof(RedlineTCBookmarksGenerationException);

        public const string RedlineDocxValid = nameof(RedlineDocxValid);
        public const string RedlineDocxInvalid = nameof(RedlineDocxInvalid);
        /// <summary>
        /// Singular Error here, while the track-changes group below uses plural
        /// TrackChangesValidationErrors.
        /// </summary>
        public const string RedlineValidationError = nameof(RedlineValidationError);

        public const string TrackChangesDocxValid = nameof(TrackChangesDocxValid);
        public const string TrackChangesDocxInvalid = nameof(TrackChangesDocxInvalid);
        public const string TrackChangesValidationErrors = nameof(TrackChangesValidationErrors);
        
        /// <summary>
        /// Conversion to PDF has started, success and failure names; note "Started", not "Start" as
        /// elsewhere.
        /// </summary>
        public const string DocxToPdfConversionStarted = nameof(DocxToPdfConversionStarted);
        public const string DocxToPdfConversionSuccess = nameof(DocxToPdfConversionSuccess);
        public const string DocxToPdfConversionFailure = nameof(DocxToPdfConversionFailure);

        /// <summary>
        /// A literal "SUCCESS" in upper case, unlike the member name.
        /// </summary>
        public const string CodeSuccess = "SUCCESS";
        /// <summary>
        /// Can be paired with the OrphanProcId property key in MonitoringProperties.
        /// </summary>
        public const string OrphanedProcessKill = nameof(OrphanedProcessKill);


        // LifecycleService
        public const string WorkerTimeoutCheckKill = nameof(WorkerTimeoutCheckKill);
        /// <summary>
        /// Value equals the member name, like WorkerTimeoutCheckKill above.
        /// </summary>
        public const string RedisConnectionFail = nameof(RedisConnectionFail);
    }
}
