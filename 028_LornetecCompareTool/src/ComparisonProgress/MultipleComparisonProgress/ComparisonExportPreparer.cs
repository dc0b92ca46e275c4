using Lornetec.CompareTool.ComparisonExecution;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using static Lornetec.CompareTool.ComparisonPostProcessors.ComparisonSummaryProcessor;
using Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.CompareRunner.Messages;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress;

/// <summary>
/// Builds the list of export targets for a completed comparison: redline, track changes,
/// and side-by-side artifacts as requested by the user's export settings.
/// </summary>
public class ComparisonExportPreparer : IComparisonExportPreparer
{
    private readonly ComparisonSummaryProcessor _summaryProcessor;
    private readonly ISbsArtifactGenerator _sbsArtifactGenerator;

    /// <summary>
    /// Creates a preparer that uses the given <paramref name="summaryProcessor"/> to append comparison summaries
    /// to exported documents and the <paramref name="sbsArtifactGenerator"/> to produce side-by-side artifacts.
    /// </summary>
    public ComparisonExportPreparer(ComparisonSummaryProcessor summaryProcessor, ISbsArtifactGenerator sbsArtifactGenerator)
    {
        _summaryProcessor = summaryProcessor;
        _sbsArtifactGenerator = sbsArtifactGenerator;
    }

    /// <summary>
    /// Asynchronously prepares the set of export targets (e.g. redline PDF, redline DOCX, track changes,
    /// changed pages, departures table) for the completed <paramref name="comparisonResult"/> according to <paramref name="exportTypes"/>.
    /// </summary>
    /// <param name="comparisonResult">The completed comparison result containing preprocessed context and output paths.</param>
    /// <param name="exportTypes">The requested comparison file types to export.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>A read-only list of export targets, one per artifact to export.</returns>
    public async Task<IReadOnlyList<ExportTarget>> PrepareAsync(
        IComparisonResult comparisonResult,
        IReadOnlyList<CompareFileType> exportTypes,
        CancellationToken ct = default
    )
    {
        var prepCtx = comparisonResult.Ctx;

        // Targets are collected as tasks so that summary processing for several files can run
        // concurrently.
        var exportTasks = new List<Task<ExportTarget>>();

        switch (comparisonResult)
        {
            case RedlineComparisonResult r:
            {
                // When no PDF generation task exists, the path stays null and the redline export
                // is skipped; awaiting here rethrows any failure from that generation.
                var redlinePath = r.RedlinePdfGenerationTask is { } redlineTask
                    ? (await redlineTask).RedlinePdfFilePath 
                    : null;
                // The summary is prepared once and shared by every export target built from this
                // result.
                var report = _summaryProcessor.Prepare(prepCtx, r.Response);
                // Default counts as a request for the redline PDF in this result type.
                if (redlinePath is not null &&
                    (exportTypes.Contains(CompareFileType.Default) || exportTypes.Contains(CompareFileType.Redline)))
                {
                    var redlineName = r.Ctx.ResolveRedlineOutputFileName();
                    exportTasks.Add(BuildExportTarget(redlinePath, redlineName, report, ct));
                }

                if (exportTypes.Contains(CompareFileType.TrackChanges))
                {
                    var trackChangesName = r.Ctx.ResolveTrackChangesOutputFileName();
                    exportTasks.Add(BuildExportTarget(r.Response.RevisionDocxFilePath, trackChangesName, report, ct));
                }

                if (exportTypes.Contains(CompareFileType.RedlineDocx))
                {
                    var redlineDocxName = r.Ctx.ResolveRedlineDocxOutputFileName();
                    // Unlike the PDF redline, a missing DOCX generation task still adds a target
                    // with a null path.
                    var redlineDocxPath = r.RedlineDocxGenerationTask is { } redlineDocxTask
                        ? (await redlineDocxTask).RedlineFilePath
                        : null;

                    exportTasks.Add(BuildExportTarget(redlineDocxPath, redlineDocxName, report, ct));
                }

                if (exportTypes.Contains(CompareFileType.ChangedPages))
                {
                    var changedPagesPath = r.RedlinePdfChangedPagesResponse?.OutputPath;
                    var changedPagesFileName = r.Ctx.ResolveChangedPagesOutputFileName();
                    // Changed pages are only exported when a response with an output path exists;
                    // otherwise the request is silently dropped.
                    if (changedPagesPath is not null)
                    {
                        exportTasks.Add(BuildExportTarget((FilePath)changedPagesPath, changedPagesFileName, report, ct));
                    }
                }

                if (exportTypes.Contains(CompareFileType.DeparturesTable))
                {
                    var departuresTablePath = r.DeparturesTableResponse?.DeparturesTablePath;
                    var departuresTableFileName = r.Ctx.ResolveDeparturesTableFileName();
                    // A missing departures table response drops this export without an error.
                    if (departuresTablePath is not null)
                    {
                        exportTasks.Add(BuildExportTarget(departuresTablePath, departuresTableFileName, report, ct));
                    }
                }

                break;
            }
            case RedlineDocxComparisonResult rd:
            {
                var report = _summaryProcessor.Prepare(prepCtx, rd.DocxCompareResponse);
                if (exportTypes.Contains(CompareFileType.TrackChanges))
                {
                    var trackChangesName = rd.Ctx.ResolveTrackChangesOutputFileName();
                    exportTasks.Add(BuildExportTarget(rd.DocxCompareResponse.RevisionDocxFilePath, trackChangesName, report, ct));
                }

                if (exportTypes.Contains(CompareFileType.Default) || exportTypes.Contains(CompareFileType.RedlineDocx))
                {
                    // The redline name is reused with only the extension swapped, so a DOCX-only
                    // comparison exports under the redline file name with a docx extension.
                    var redlineDocxName = rd.Ctx.ResolveRedlineOutputFileName() with
                    {
                        Extension = FileExtension.docx
                    };
                    exportTasks.Add(BuildExportTarget(rd.DocxRedlineGenerationTask.RedlineFilePath, redlineDocxName, report, ct));
                }

                break;
            }
            case SbsComparisonResult sbs:
            {
                if (exportTypes.Contains(CompareFileType.Default) || exportTypes.Contains(CompareFileType.SideBySide))
                {
                    var sbsOutput = _sbsArtifactGenerator.Generate(sbs);
                    if (sbsOutput is not null && sbsOutput.Value.Path is { } sbsPath)
                    {
                        // The side-by-side file is always exported with the sbb extension,
                        // whatever extension the generator's name carries.
                        var name = sbsOutput.Value.Name with { Extension = FileExtension.sbb };
#pragma warning disable CS8625
                        // No summary is appended to side-by-side output; the artifact goes out as
                        // generated.
                        exportTasks.Add(Task.FromResult(new ExportTarget(sbsPath, name)));
#pragma warning restore CS8625
                    }
                }

                break;
            }
            case TcComparisonResult tc:
            {
                if (exportTypes.Contains(CompareFileType.Default) || exportTypes.Contains(CompareFileType.TrackChanges))
                {
                    // The summary is only prepared when a track-changes export is requested, so no
                    // summary work is done otherwise.
                    var report = _summaryProcessor.Prepare(prepCtx, tc.Response);
                    var trackChangesName = tc.Ctx.ResolveTrackChangesOutputFileName();
                    exportTasks.Add(BuildExportTarget(tc.Response.RevisionDocxFilePath, trackChangesName, report, ct));
                }

                break;
            }
            case RedlineDocxDeparturesTableResult rdd:
            {
                if (exportTypes.Contains(CompareFileType.Default) || exportTypes.Contains(CompareFileType.DeparturesTable))
                {
#pragma warning disable CS8625
                    // This target is built directly rather than through BuildExportTarget, so no
                    // comparison summary is appended to the departures table here.
                    var departuresTableTask = Task.FromResult(new ExportTarget(rdd.DeparturesTableResponse.DeparturesTablePath, rdd.Ctx.ResolveDeparturesTableFileName(256, false)));
#pragma warning restore CS8625
                    exportTasks.Add(departuresTableTask);
                }

                break;
            }
            case RedlinePdfChangedPagesResult rpcp:
            {
                if (exportTypes.Contains(CompareFileType.Default) || exportTypes.Contains(CompareFileType.ChangedPages))
                {
                    var changedPagesPath = rpcp.ChangedPagesResponse.OutputPath;
                    var report = _summaryProcessor.Prepare(prepCtx, rpcp.DocxCompareResponse);
                    // These two arguments differ from the no-argument call used for the same file
                    // name in the redline branch, so the two paths can produce different names.
                    var changedPagesFileName = rpcp.Ctx.ResolveChangedPagesOutputFileName(256, false);
                    exportTasks.Add(BuildExportTarget((FilePath)changedPagesPath, changedPagesFileName, report, ct));
                }

                break;
            }

            default:
                // Any result type without its own case ends the preparation with an exception
                // rather than returning an empty list.
                throw new InvalidCaseException(comparisonResult);
        }

        // Task.WhenAll returns results in the order the tasks were added, so the export order
        // follows the branch order above; if any task faults, the whole call faults and no partial
        // list is returned.
        return await Task.WhenAll(exportTasks).ConfigureAwait(false);
    }

    /// <summary>
    /// Asynchronously produces an export target for <paramref name="target"/> by appending
    /// the comparison <paramref name="summary"/> to the document and tagging
    /// the result with <paramref name="fileName"/>.
    /// </summary>
    /// <param name="target">Path of the artifact to export.</param>
    /// <param name="fileName">Destination file name for the export.</param>
    /// <param name="summary">Summary base document to append.</param>
    /// <param name="ct">Cancellation token.</param>
    /// <returns>The prepared export target.</returns>
    private async Task<ExportTarget> BuildExportTarget(FilePath target, FileName fileName, SummaryReport summary, CancellationToken ct)
    {
        // Summary processing is CPU-bound; run it on a thread pool thread
        // so it doesn't block the UI synchronization context.
        target = await Task.Run(() => _summaryProcessor.Run(target, fileName, new[] { summary }).FilePath, ct).ConfigureAwait(false);

        // The returned target points at the file produced by the summary processor, which may
        // differ from the input path.
        return new ExportTarget(target, fileName);
    }
}
