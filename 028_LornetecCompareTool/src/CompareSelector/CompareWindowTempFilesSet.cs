using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.Docx.Processor.SummaryStatistics;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.CompareSelector;

/// <summary>
/// Holds the temp location id and the change list that every compare result set carries.
/// </summary>
public class CompareWindowTempFilesSetBase : DisposableBase
{
    public string TempLocationId { get; }

    public TempFile Changelist { get; }

    public CompareWindowTempFilesSetBase(string tempLocationId, TempFile changelist)
    {
        TempLocationId = tempLocationId;
        Changelist = changelist;
    }

    /// <summary>
    /// Disposes nothing, so the held temp files outlive this set unless they are removed elsewhere.
    /// </summary>
    protected override void PerformDispose(bool disposing)
    {

    }
}

/// <summary>
/// File collection to be saved in cache for a redline compare
/// </summary>
public class RedlineCompareWindowTempFilesSet : CompareWindowTempFilesSetBase
{
    /// <summary>
    /// The comparison data is passed to the base as its change list; every other file is optional
    /// and may stay null.
    /// </summary>
    public RedlineCompareWindowTempFilesSet(
        string tempLocationId,
        TempFile comparisonData,
        TempFile revisionFile,
        TempFile? viewerPdfFile = null,
        TempFile? redlineDocxFile = null,
        TempFile? redlinePdfFile = null,
        DocxComparisonSummary? summaryStats = null,
        TempFile? viewerSummaryJson = null) : base(tempLocationId, comparisonData)
    {
        RevisionFile = revisionFile;
        ViewerPdfFile = viewerPdfFile;
        RedlineDocxFile = redlineDocxFile;
        // RedlinePdfFile and ViewerSummaryJson can only be set here, while the other optional
        // files may be replaced after construction.
        _redlinePdfFile = redlinePdfFile;
        SummaryStatistics = summaryStats;
        _viewerSummaryJson = viewerSummaryJson;
    }

    /// <summary>
    /// Pdf that is shown in the main compare window. The main compare window always shows redline PDFs. Opening a new redline compare will populate this property.
    /// </summary>
    public TempFile? ViewerPdfFile { get; set; }

    /// <summary>
    /// Exported redline pdf that is saved in user's filesystem. This property holds the path. When user exports a redline pdf the file at this Path will be updated.
    /// </summary>
    public TempFile? RedlineExportPdfFile { get; set; }

    public TempFile RevisionFile { get; }

    /// <summary>
    /// Docx that is exported when a users clicks "export redline" tool.
    /// </summary>
    public TempFile? RedlineDocxFile { get; set; }

    /// <summary>
    /// Pdf is exported from <see cref="RedlineDocxFile"/>.
    /// </summary>
    private readonly TempFile? _redlinePdfFile;
    /// <summary>
    /// Read-only, so a new redline PDF needs a new set.
    /// </summary>
    public TempFile? RedlinePdfFile => _redlinePdfFile;

    public DocxComparisonSummary? SummaryStatistics { get; set; }
    /// <summary>
    /// File created when PDF is processed with compare worker. Holds the Summary Statistics in JSON file.
    /// </summary>
    private readonly TempFile? _viewerSummaryJson;
    public TempFile? ViewerSummaryJson => _viewerSummaryJson;

    /// <summary>
    /// Pdf that is exported only when comparing vendor specific PDFs. For now the <see cref="ViewerPdfFile"/> shows vendor specific documents so it should
    /// be the same pdf. And the <see cref="RedlineChangedPagesPdfFile"/> is added as the changed pages only pdf that is not vendor specific.
    /// </summary>
    public TempFile? RedlineChangedPagesPdfFile { get; set; }

    /// <summary>
    /// This path is never initialized, since all files are read into an array when uploading the evidence report.
    /// </summary>
    public TempFile? SummaryPageDocxFilePath { get; set; }

    /// <summary>
    /// Not set by the constructor; these stay null until assigned.
    /// </summary>
    public TempFile? ChangeListJson { get; set; }
    public TempFile? ClausesJson { get; set; }
}

/// <summary>
/// Result set for a plain PDF compare: a scroll map plus the change list.
/// </summary>
public class CompareWindowTempFilesSet : CompareWindowTempFilesSetBase
{
    public TempFile Scrollmap { get; }

    public CompareWindowTempFilesSet(
        string tempLocationId,
        TempFile scrollmap,
        TempFile changelist) : base(tempLocationId, changelist)
    {
        Scrollmap = scrollmap;
    }
}
