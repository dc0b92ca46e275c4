using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.CompareSelector;

namespace Lornetec.CompareTool.Exporters.Configuration;

/// <summary>
///     Immutable value object representing what artifacts are available for export.
///     This encapsulates the business logic for determining export availability
///     from comparison results.
/// </summary>
/// <param name="HasRedlineArtifacts">True if redline artifacts (PDF, images) exist.</param>
/// <param name="HasChangedPagesArtifacts">True if changed pages only artifacts exist.</param>
/// <param name="HasSideBySideArtifacts">True if side-by-side artifacts exist.</param>
/// <param name="HasChangesReportArtifacts">True if changes report artifacts exist.</param>
/// <param name="HasOriginalFile">True if original file is available.</param>
/// <param name="HasRevisedFile">True if revised file is available.</param>
/// <param name="ChangedPages">Changed pages list, if available.</param>
/// <param name="ViewerContext">Preprocessed viewer context with conversions, if available.</param>
public record ExportArtifacts(
    bool HasRedlineArtifacts,
    bool HasChangedPagesArtifacts,
    bool HasSideBySideArtifacts,
    bool HasChangesReportArtifacts,
    bool HasOriginalFile,
    bool HasRevisedFile,
    List<int>? ChangedPages,
    PreprocessedComparisonContext? ViewerContext = null)
{
    /// <summary>
    ///     Creates ExportArtifacts from IComparisonResult.
    ///     Redline, SideBySide, and files are always installed by SetComparisonResult.
    /// </summary>
    public static ExportArtifacts FromComparison(
        IComparisonResult? comparisonResult,
        List<int>? changedPages = null,
        PreprocessedComparisonContext? viewerContext = null,
        RedlineCompareWindowTempFilesSet? redlineTempFiles = null)
    {
        // A missing result means nothing was compared, so every flag is false and no pages or
        // viewer context are carried.
        if (comparisonResult is null)
        {
            // Same instance shape as a job that has not completed, so callers can test flags
            // without a null check.
            return Empty();
        }

        // Changed pages PDF is extracted from redline.pdf when pages are provided
        bool hasChangedPages = changedPages is not null && redlineTempFiles?.RedlineExportPdfFile is not null;

        // Redline, SideBySide, and files are always installed by SetComparisonResult()
        return new ExportArtifacts(
            HasRedlineArtifacts: true,
            HasChangedPagesArtifacts: hasChangedPages,
            HasSideBySideArtifacts: true,
            HasChangesReportArtifacts: false,
            HasOriginalFile: true,
            HasRevisedFile: true,
            ChangedPages: changedPages,
            ViewerContext: viewerContext);
    }

    /// <summary>
    ///     Creates ExportArtifacts from BackgroundComparisonJob.
    /// </summary>
    public static ExportArtifacts FromBackgroundJob(
        BackgroundComparisonJob job,
        IEnumerable<IComparisonEnhancementService>? enhancementServices = null)
    {
        // Running, failed or cancelled jobs, and completed ones without a result, all report no
        // artifacts, including no original or revised file.
        if (job.Status is not JobStatus.Completed || job.ComparisonResult is null)
        {
            return Empty();
        }

        // ChangedPages artifacts are only available if we extracted the pages
        bool hasChangedPages = job.ChangedPagesList is not null;

        // The pages list is copied with ToList, so this record does not share the job's list; the
        // viewer context is always null here.
        return new ExportArtifacts(
            HasRedlineArtifacts: true,
            HasChangedPagesArtifacts: hasChangedPages,
            HasSideBySideArtifacts: true,
            HasChangesReportArtifacts: false,
            HasOriginalFile: true,
            HasRevisedFile: true,
            ChangedPages: job.ChangedPagesList?.ToList(),
            ViewerContext: null);
    }

    /// <summary>
    ///     Creates an empty ExportArtifacts instance (no artifacts available).
    /// </summary>
    public static ExportArtifacts Empty() => new(
        HasRedlineArtifacts: false,
        HasChangedPagesArtifacts: false,
        HasSideBySideArtifacts: false,
        HasChangesReportArtifacts: false,
        HasOriginalFile: false,
        HasRevisedFile: false,
        ChangedPages: null,
        ViewerContext: null);

    /// <summary>
    ///     Checks if TrackChanges document is available.
    /// </summary>
    public bool HasTrackChangesArtifacts() => HasRedlineArtifacts;

    /// <summary>
    ///     Checks if departures table is available (same as ChangesReport for now).
    /// </summary>
    public bool HasDeparturesTableArtifacts() => HasChangesReportArtifacts;
}
