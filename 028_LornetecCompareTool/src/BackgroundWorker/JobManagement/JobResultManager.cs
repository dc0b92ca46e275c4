/*
 * Records what a finished background comparison produced onto its job object: output file paths
 * keyed by artifact identifier, the changes, clauses and scroll-map JSON paths, changed pages,
 * basic statistics, and, through a separate call, document metadata and resolved redline settings
 * from preprocessing. CollectResultData picks a per-format collector by the concrete result type,
 * then hands the changes JSON to the optional ideal-data service, then builds statistics. Each
 * stage logs its own failures and returns, so a job can end up partly filled rather than the
 * caller seeing an exception. The order matters because the ideal-data step reads the
 * ChangesJsonPath that the collectors write. GetNextStepCategories later reads that filled-in,
 * completed job to build export choices through an injected builder.
 */
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using System.IO;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;
using Lornetec.CompareTool.ComparisonDisplay.Services;
using Lornetec.CompareTool.ComparisonExecution.Tasks;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.Exporters.Configuration;
using Lornetec.CompareTool.InputFile;
using ElraVan.WebHost;
using Lornetec.Dms;
using Lornetec.Json;
using Lornetec.PDF.Compare.Changes;
using log4net;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Manages and stores comparison results from background jobs
/// </summary>
public class JobResultManager
{
    /// <summary>
    /// One static logger is shared by every instance, so log lines from all jobs are interleaved
    /// and are told apart only by the job id in each message.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(JobResultManager));
    /// <summary>
    /// Optional dependency. When it is null, StoreComparisonData returns at once and no
    /// ideal-format changes file is ever recorded.
    /// </summary>
    private readonly IIdealDataService? m_idealDataService;

    /// <summary>
    /// The service defaults to null, so a manager built with no arguments still collects results
    /// but skips the conversion step.
    /// </summary>
    public JobResultManager(IIdealDataService? idealDataService = null)
    {
        m_idealDataService = idealDataService;
    }

    /// <summary>
    /// Collect and store result data from comparison results
    /// </summary>
    public void CollectResultData(BackgroundComparisonJob job, IComparisonResult comparisonResult, string jobId)
    {
        // Any exception from the collectors, the conversion or the statistics step ends up here
        // and is only logged, so callers get no error and the job keeps whatever entries were
        // written before the throw.
        try
        {
            // Process different result types
            job.ComparisonResult = comparisonResult;

            // ComparisonResult was assigned before any collector runs, so it stays attached even
            // if a later step throws; GetNextStepCategories returns nothing while it is null.
            Log.Info($"Collecting result data for job {jobId}, result type: {comparisonResult.GetType().Name}");
            Log.Info($"Current job.ResultFiles count before collection: {job.ResultFiles.Count}");

            // Type patterns are tested top to bottom and the first match wins. An unrecognised
            // type is only logged, and StoreComparisonData and CollectComparisonStatistics still
            // run for it.
            switch (comparisonResult)
            {
                case DocxRedlineComparisonResult redlineResult:
                    Log.Info($"Processing DocxRedlineComparisonResult for job {jobId}");
                    CollectRedlineResultData(job, redlineResult, jobId);
                    Log.Info($"Job.ResultFiles count after redline collection: {job.ResultFiles.Count}");
                    break;

                case PptxRedlineComparisonResult pptxRedlineResult:
                    Log.Info($"Processing PptxRedlineComparisonResult for job {jobId}");
                    CollectPptxRedlineResultData(job, pptxRedlineResult, jobId);
                    Log.Info($"Job.ResultFiles count after PPTX redline collection: {job.ResultFiles.Count}");
                    break;

                case XlsxRedlineComparisonResult xlsxRedlineResult:
                    Log.Info($"Processing XlsxRedlineComparisonResult for job {jobId}");
                    CollectXlsxRedlineResultData(job, xlsxRedlineResult, jobId);
                    Log.Info($"Job.ResultFiles count after XLSX redline collection: {job.ResultFiles.Count}");
                    break;

                // Export and revision results never set ChangesJsonPath, and StoreComparisonData
                // maps them to no format, so they get no ideal-format entry.
                case DocxRedlineExportComparisonResult exportRedlineResult:
                    CollectRedlineExportResultData(job, exportRedlineResult);
                    break;

                case DocxRevisionComparisonResult revisionResult:
                    CollectRevisionResultData(job, revisionResult);
                    break;

                case SideBySidePdfComparisonResult sideBySideResult:
                    CollectSideBySideResultData(job, sideBySideResult);
                    break;

                default:
                    Log.Error($"Unknown comparison result type for job {jobId}: {comparisonResult.GetType().Name}");
                    break;
            }

            // This must come after the switch because it reads job.ChangesJsonPath, which the
            // DOCX, PPTX, XLSX and side-by-side collectors set.
            StoreComparisonData(job, comparisonResult, jobId);

            // Collect comparison statistics
            CollectComparisonStatistics(job, comparisonResult, jobId);

            // ComparisonType is logged after the collectors have run, so it shows any default or
            // override they applied.
            Log.Info($"Result data collected for background job {jobId} ({job.ComparisonType})");
        }
        catch (Exception ex)
        {
            Log.Error($"Error collecting result data for job {jobId}: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Converts the changes JSON to the ideal format and records the new path. It needs both the
    /// service and a non-empty ChangesJsonPath; otherwise it leaves ResultFiles unchanged.
    /// </summary>
    private void StoreComparisonData(BackgroundComparisonJob job, IComparisonResult comparisonResult, string jobId)
    {
        if (m_idealDataService is null || string.IsNullOrEmpty(job.ChangesJsonPath)) return;

        // Side-by-side PDF results map to the Legacy format. Export and revision results fall to
        // null and are skipped below.
        var format = comparisonResult switch
        {
            PptxRedlineComparisonResult => ComparisonDataFormat.Pptx,
            XlsxRedlineComparisonResult => ComparisonDataFormat.Xlsx,
            SideBySidePdfComparisonResult => ComparisonDataFormat.Legacy,
            DocxRedlineComparisonResult => ComparisonDataFormat.Docx,
            _ => (ComparisonDataFormat?)null,
        };

        if (format is null) return;

        try
        {
            // GetAwaiter().GetResult() blocks the calling thread until the async conversion
            // finishes, and it rethrows the task's own exception rather than an
            // AggregateException, which the catch below logs.
            var idealPath = m_idealDataService
                .TryConvertToIdealFormatAsync(job.ChangesJsonPath, format.Value).GetAwaiter().GetResult();
            // A null or empty return means nothing was produced, so no IdealChangesData key is
            // added.
            if (!string.IsNullOrEmpty(idealPath))
            {
                job.ResultFiles[ArtifactIdentifiers.IdealChangesData] = idealPath;
                Log.Info($"Stored ideal-format changes data for job {jobId}: {idealPath}");
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to store ideal-format changes data for job {jobId}: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Builds the export options shown for a finished job. It only works on completed jobs with a
    /// result, and it returns an empty array instead of throwing on any failure.
    /// </summary>
    public INextStepCategory[] GetNextStepCategories(
        BackgroundComparisonJob job,
        IEnumerable<IOutputExporter> outputExporters,
        IExportOptionsBuilder nextStepsService,
        IEnumerable<IComparisonEnhancementService>? enhancementServices = null)
    {
        // The job argument is checked for null before any use, and jobs that are still queued,
        // running or failed get no options.
        if (job == null || job.Status != JobStatus.Completed || job.ComparisonResult == null)
            return Array.Empty<INextStepCategory>();

        try
        {
            Log.Info($"GetNextStepCategories - JobId: {job.JobId}, ComparisonType: {job.ComparisonType}, ResultType: {job.ComparisonResult?.GetType().Name}");
            Log.Info($"Available ResultFiles: [{string.Join(", ", job.ResultFiles.Keys.Select(k => k.ToString()))}]");

            // ToArray forces the builder to enumerate inside the try, so errors from lazy
            // enumeration are caught here, and the logging loop and the caller share one
            // materialised array.
            var categories = nextStepsService.BuildForBackground(job, outputExporters, enhancementServices).ToArray();
            Log.Info($"Generated {categories.Length} export categories for job {job.JobId}");

            foreach (var category in categories)
            {
                // A category with null Outputs is logged as "none" instead of throwing inside the
                // log call.
                var outputs = category.Outputs != null
                    ? string.Join(", ", category.Outputs.Select(o => $"{o.Id}({o.Label})"))
                    : "none";
                Log.Info($"Category '{category.Id}' ({category.Label}) outputs: [{outputs}]");
            }

            return categories;
        }
        catch (Exception ex)
        {
            Log.Error($"Error getting next step categories for job {job.JobId}: {ex.Message}", ex);
            // The error path returns the same empty array as the guard, so callers cannot tell a
            // failure from a job with nothing to offer.
            return Array.Empty<INextStepCategory>();
        }
    }

    /// <summary>
    /// Reads the state of the DOCX, PDF and change-list generation tasks without waiting for them.
    /// Only tasks that have already finished contribute paths; tasks that are running, faulted or
    /// absent are logged and skipped.
    /// </summary>
    private static void CollectRedlineResultData(BackgroundComparisonJob job, DocxRedlineComparisonResult result, string jobId)
    {
        Log.Info($"CollectRedlineResultData called for job {jobId} - Current ComparisonType: {job.ComparisonType}");

        // An existing ComparisonType is kept; only a null one is set to Redline, so a
        // track-changes job that produced a DOCX redline result keeps its type.
        if (job.ComparisonType == null)
        {
            job.ComparisonType = BackgroundComparisonType.Redline; // Default fallback
            Log.Warn($"No comparison type set for job {jobId}, defaulting to Redline");
        }

        // Set tracking and redline paths based on the job's comparison type
        Log.Info($"Checking redline tasks - DOCX task: {result.RedlineDocxGenerationTask?.Status}, PDF task: {result.RedlinePdfGenerationTask?.Status}");

        // Result is read only once Status is RanToCompletion, so it returns at once and never
        // blocks or rethrows the task's fault.
        if (result.RedlineDocxGenerationTask?.Status == TaskStatus.RanToCompletion)
        {
            var docxResult = result.RedlineDocxGenerationTask.Result;
            job.ResultFiles[ArtifactIdentifiers.RedlineDocx] = docxResult.RedlineFilePath.ToString();
            Log.Info($"Collected completed redline DOCX for job {jobId}: {docxResult.RedlineFilePath}");
        }
        else if (result.RedlineDocxGenerationTask != null)
        {
            // GetBaseException unwraps the task's AggregateException, so the log shows the
            // innermost failure message.
            Log.Warn($"Redline DOCX task not completed for job {jobId} - Status: {result.RedlineDocxGenerationTask.Status}, Exception: {result.RedlineDocxGenerationTask.Exception?.GetBaseException()?.Message}");
        }
        else
        {
            Log.Warn($"No redline DOCX task found for job {jobId}");
        }

        if (result.RedlinePdfGenerationTask?.Status == TaskStatus.RanToCompletion)
        {
            var pdfResult = result.RedlinePdfGenerationTask.Result;
            job.ResultFiles[ArtifactIdentifiers.RedlinePdf] = pdfResult.RedlinePdfFilePath!.AssertNotNull().ToString();
            Log.Info($"Collected completed redline PDF for job {jobId}: {pdfResult.RedlinePdfFilePath}");
        }
        else if (result.RedlinePdfGenerationTask != null)
        {
            Log.Warn($"Redline PDF task not completed for job {jobId} - Status: {result.RedlinePdfGenerationTask.Status}, Exception: {result.RedlinePdfGenerationTask.Exception?.GetBaseException()?.Message}");
        }
        else
        {
            Log.Warn($"No redline PDF task found for job {jobId}");
        }

        // Extract changes JSON path from ChangeListGenerationTask
        if (result.ChangeListGenerationTask?.IsCompletedSuccessfully == true)
        {
            // Reached only when IsCompletedSuccessfully is true, so Result does not block. A null
            // ChangedPageIndices becomes an empty list, and the Count used in the next log is
            // therefore never null.
            var changeListResponse = result.ChangeListGenerationTask.Result;
            job.ChangesJsonPath = changeListResponse.ChangeListPath.ToString();
            // ClausesPath may be null, in which case ClausesJsonPath is cleared to null rather
            // than left as it was.
            job.ClausesJsonPath = changeListResponse.ClausesPath?.ToString();
            job.ChangedPagesList = changeListResponse.ChangedPageIndices?.ToList() ?? [];

            Log.Info($"Extracted {job.ChangedPagesList.Count} changed pages for job {jobId}: [{string.Join(", ", job.ChangedPagesList)}]");

            Log.Info($"Successfully set ChangesJsonPath for job {jobId}: {job.ChangesJsonPath}");
        }
        else if (result.ChangeListGenerationTask?.Status == TaskStatus.Faulted)
        {
            // A change-list task that was canceled or is still running matches neither branch; it
            // is not logged, and ChangesJsonPath keeps its previous value.
            Log.Error($"ChangeListGenerationTask FAULTED for job {jobId}: {result.ChangeListGenerationTask.Exception?.GetBaseException()?.Message ?? "Unknown error"}");
        }

        // The revision DOCX from the base response is stored under TrackChanges whenever it
        // exists, so a redline job also offers track-changes output.
        if (result.Response.RevisionDocxFilePath != null)
        {
            job.ResultFiles[ArtifactIdentifiers.TrackChanges] = result.Response.RevisionDocxFilePath.ToString();
            Log.Info($"Stored track changes base file for job {jobId}: {result.Response.RevisionDocxFilePath}");
        }

        if (result.RedlineDocxGenerationTask?.Status == TaskStatus.RanToCompletion)
        {
            var docxResult = result.RedlineDocxGenerationTask.Result;
            if (docxResult?.RedlineFilePath != null)
            {
                job.ResultFiles[ArtifactIdentifiers.RedlineDocx] = docxResult.RedlineFilePath.ToString();
                Log.Info($"Stored redline DOCX base file for job {jobId}: {docxResult.RedlineFilePath}");
            }
        }

        // Resolve yields a local path or null. When it is null the Original key is not written,
        // and an earlier value, if any, stays.
        var leftInputPath = ExportInputLocalPathResolver.Resolve(result.Ctx.LeftInput, result.Ctx.Left);
        if (leftInputPath != null)
        {
            job.ResultFiles[ArtifactIdentifiers.Original] = leftInputPath;
            Log.Info($"Stored original input file for job {jobId}: {leftInputPath}");
        }

        var rightInputPath = ExportInputLocalPathResolver.Resolve(result.Ctx.RightInput, result.Ctx.Right);
        if (rightInputPath != null)
        {
            job.ResultFiles[ArtifactIdentifiers.Revised] = rightInputPath;
            Log.Info($"Stored revised input file for job {jobId}: {rightInputPath}");
        }

        // Log information about deferred tasks (now they will be executed on-demand)
        if (result.RedlineDocxGenerationTask == null || result.RedlinePdfGenerationTask == null)
        {
            // Logged when either generation task is null, not only when both are.
            Log.Info($"Background job {jobId} has deferred tasks - redline outputs will be generated on-demand via enhancement service");
        }
    }

    /// <summary>
    /// Overwrites ComparisonType with Redline whatever it was before. The RedlineDocx key is always
    /// written, as an empty string when the export has no file path yet.
    /// </summary>
    private static void CollectRedlineExportResultData(BackgroundComparisonJob job, DocxRedlineExportComparisonResult result)
    {
        // Handle async redline DOCX export (non-blocking background job)
        job.ComparisonType = BackgroundComparisonType.Redline;
        job.ResultFiles[ArtifactIdentifiers.RedlineDocx] = result.DocxRedlineGenerationTask.RedlineFilePath?.ToString()
                                                            ?? "";
    }

    /// <summary>
    /// Overwrites ComparisonType with TrackChanges. RevisionDocxFilePath is converted without a
    /// null check, so a null path throws here; CollectResultData logs it, and the input paths below
    /// are then not recorded.
    /// </summary>
    private static void CollectRevisionResultData(BackgroundComparisonJob job, DocxRevisionComparisonResult result)
    {
        job.ComparisonType = BackgroundComparisonType.TrackChanges;
        job.ResultFiles[ArtifactIdentifiers.TrackChanges] = result.Response.RevisionDocxFilePath.ToString();

        // Collect the local paths of the input files that were compared
        var leftInputPath = ExportInputLocalPathResolver.Resolve(result.Ctx.LeftInput, result.Ctx.Left);
        if (leftInputPath != null)
        {
            job.ResultFiles[ArtifactIdentifiers.Original] = leftInputPath;
        }

        var rightInputPath = ExportInputLocalPathResolver.Resolve(result.Ctx.RightInput, result.Ctx.Right);
        if (rightInputPath != null)
        {
            job.ResultFiles[ArtifactIdentifiers.Revised] = rightInputPath;
        }
    }

    /// <summary>
    /// Fills the side-by-side entries: a viewer marker, both rendered PDFs, both input files, and
    /// the changes and scroll-map JSON paths. The two JSON lookups have separate try blocks, so a
    /// failure in one does not stop the other.
    /// </summary>
    private static void CollectSideBySideResultData(BackgroundComparisonJob job, SideBySidePdfComparisonResult result)
    {
        job.ComparisonType = BackgroundComparisonType.SideBySide;
        // This value is a marker, not a file path, so code that reads ResultFiles must not open
        // the SideBySide entry as a file.
        job.ResultFiles[ArtifactIdentifiers.SideBySide] = "available"; // Side-by-side viewer available

        // Cache PDF paths so that freezing the job (which disposes the merge context and
        // deletes temp directories) still leaves the PDFs on disk for later export operations.
        if (result.Ctx.Left?.FilePath != null)
        {
            // The explicit cast turns the file path into a plain string for the dictionary, which
            // holds only strings.
            job.ResultFiles[ArtifactIdentifiers.OriginalPdf] = (string)result.Ctx.Left.FilePath;
            Log.Info($"Cached original PDF from SBS comparison for job {job.JobId}: {result.Ctx.Left.FilePath}");
        }
        if (result.Ctx.Right?.FilePath != null)
        {
            job.ResultFiles[ArtifactIdentifiers.RevisedPdf] = (string)result.Ctx.Right.FilePath;
            Log.Info($"Cached revised PDF from SBS comparison for job {job.JobId}: {result.Ctx.Right.FilePath}");
        }

        // Track the original and revised input files
        var leftDocxPath = ExportInputLocalPathResolver.Resolve(result.Ctx.LeftInput, result.Ctx.Left);
        if (leftDocxPath != null)
        {
            job.ResultFiles[ArtifactIdentifiers.Original] = leftDocxPath;
            Log.Info($"Stored original DOCX file for job {job.JobId}: {leftDocxPath}");
        }

        // The variable names mention DOCX, but Resolve is given whatever the right input is, so
        // this can be any input format.
        var rightDocxPath = ExportInputLocalPathResolver.Resolve(result.Ctx.RightInput, result.Ctx.Right);
        if (rightDocxPath != null)
        {
            job.ResultFiles[ArtifactIdentifiers.Revised] = rightDocxPath;
            Log.Info($"Stored revised DOCX file for job {job.JobId}: {rightDocxPath}");
        }

        // Extract and store the path to the combined changes data
        try
        {
            // With HideChanges set, this writes a new temp file, so disk I/O errors are possible
            // here and are caught just below.
            var sideBySideChangesPath = GetSideBySideChangesPath(job, result);
            if (!string.IsNullOrEmpty(sideBySideChangesPath))
            {
                job.ChangesJsonPath = sideBySideChangesPath;
                Log.Info($"Generated changes JSON for side-by-side job {job.JobId}: {sideBySideChangesPath}");
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to generate changes data for side-by-side job {job.JobId}: {ex.Message}", ex);
        }

        // Extract and store the path to the ScrollMap.json (camera movement mapping)
        try
        {
            // A missing scroll-map file gives null, and ScrollMapJsonPath then keeps its previous
            // value.
            var scrollMapPath = GetScrollMapPath(result);
            if (!string.IsNullOrEmpty(scrollMapPath))
            {
                job.ScrollMapJsonPath = scrollMapPath;
                Log.Info($"Generated scrollmap JSON for side-by-side job {job.JobId}: {scrollMapPath}");
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to generate scrollmap data for side-by-side job {job.JobId}: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Paths are recorded only if the file exists on disk at collection time. A redline or change
    /// list that is missing leaves its key or ChangesJsonPath unset rather than storing a path that
    /// does not exist.
    /// </summary>
    private static void CollectPptxRedlineResultData(BackgroundComparisonJob job, PptxRedlineComparisonResult result, string jobId)
    {
        Log.Info($"CollectPptxRedlineResultData called for job {jobId} - Current ComparisonType: {job.ComparisonType}");

        if (job.ComparisonType == null)
        {
            job.ComparisonType = BackgroundComparisonType.Redline;
            Log.Warn($"No comparison type set for job {jobId}, defaulting to Redline");
        }

        // Collect the PowerPoint redline file path
        var redlineFilePath = result.PowerPointRedlineResponse.PowerPointRedlineFilePath?.ToString();
        if (!string.IsNullOrEmpty(redlineFilePath) && File.Exists(redlineFilePath))
        {
            job.ResultFiles[ArtifactIdentifiers.RedlinePptx] = redlineFilePath;
            Log.Info($"Collected PPTX redline for job {jobId}: {redlineFilePath}");
        }
        else
        {
            Log.Warn($"PPTX redline file not found for job {jobId}");
        }

        // Collect the PPTX viewer PDF if available
        if (result.ViewerPdfResponse != null)
        {
            // The viewer PDF is stored under the same RedlinePdf key that DOCX redlines use. When
            // ViewerPdfResponse is null the key stays as it was.
            var viewerPdfPath = result.ViewerPdfResponse.PdfFilePath?.ToString();
            if (!string.IsNullOrEmpty(viewerPdfPath) && File.Exists(viewerPdfPath))
            {
                job.ResultFiles[ArtifactIdentifiers.RedlinePdf] = viewerPdfPath;
                Log.Info($"Collected PPTX viewer PDF for job {jobId}: {viewerPdfPath}");
            }
        }

        // Extract changes JSON path from PowerPoint redline response
        var changeListPath = result.PowerPointRedlineResponse.PptxChangeListFilePath?.ToString();
        // Same existence rule as the redline: a listed but missing change-list file leaves
        // ChangesJsonPath unchanged, and StoreComparisonData then works with that earlier value or
        // skips when it is empty.
        if (!string.IsNullOrEmpty(changeListPath) && File.Exists(changeListPath))
        {
            job.ChangesJsonPath = changeListPath;
            Log.Info($"Collected PPTX changes JSON for job {jobId}: {changeListPath}");
        }

        // Track the original and revised input files
        var originalInputPath = ExportInputLocalPathResolver.Resolve(result.Ctx.LeftInput, result.Ctx.Left);
        if (originalInputPath != null)
        {
            job.ResultFiles[ArtifactIdentifiers.Original] = originalInputPath;
        }

        var revisedInputPath = ExportInputLocalPathResolver.Resolve(result.Ctx.RightInput, result.Ctx.Right);
        if (revisedInputPath != null)
        {
            job.ResultFiles[ArtifactIdentifiers.Revised] = revisedInputPath;
        }
    }

    /// <summary>
    /// Mirrors the PPTX collector but records no PDF entry; only the XLSX redline, the change list
    /// and the two inputs, each only when present.
    /// </summary>
    private static void CollectXlsxRedlineResultData(BackgroundComparisonJob job, XlsxRedlineComparisonResult result, string jobId)
    {
        Log.Info($"CollectXlsxRedlineResultData called for job {jobId} - Current ComparisonType: {job.ComparisonType}");

        if (job.ComparisonType == null)
        {
            job.ComparisonType = BackgroundComparisonType.Redline;
            Log.Warn($"No comparison type set for job {jobId}, defaulting to Redline");
        }

        // Collect the Excel redline file path (not PDF, since XLSX only produces XLSX)
        var redlineFilePath = result.ExcelRedlineResponse.ExcelRedlineFilePath?.ToString();
        if (!string.IsNullOrEmpty(redlineFilePath) && File.Exists(redlineFilePath))
        {
            job.ResultFiles[ArtifactIdentifiers.RedlineXlsx] = redlineFilePath;
            Log.Info($"Collected XLSX redline for job {jobId}: {redlineFilePath}");
        }
        else
        {
            Log.Warn($"XLSX redline file not found for job {jobId}");
        }

        // Extract changes JSON path from Excel redline response
        var changeListPath = result.ExcelRedlineResponse.ExcelChangeListFilePath?.ToString();
        if (!string.IsNullOrEmpty(changeListPath) && File.Exists(changeListPath))
        {
            job.ChangesJsonPath = changeListPath;
            Log.Info($"Collected XLSX changes JSON for job {jobId}: {changeListPath}");
        }

        // Track the original and revised input files
        var originalInputPath = ExportInputLocalPathResolver.Resolve(result.Ctx.LeftInput, result.Ctx.Left);
        if (originalInputPath != null)
        {
            job.ResultFiles[ArtifactIdentifiers.Original] = originalInputPath;
        }

        var revisedInputPath = ExportInputLocalPathResolver.Resolve(result.Ctx.RightInput, result.Ctx.Right);
        if (revisedInputPath != null)
        {
            job.ResultFiles[ArtifactIdentifiers.Revised] = revisedInputPath;
        }
    }

    /// <summary>
    /// With changes shown, the response's changes path is returned without checking that the file
    /// exists. With HideChanges, it writes a JSON file holding an empty change set to the temp
    /// directory; for job id 42 that is changes_42_empty.json, and it is overwritten if the same
    /// job is collected again.
    /// </summary>
    private static string? GetSideBySideChangesPath(BackgroundComparisonJob job, SideBySidePdfComparisonResult result)
    {
        if (!result.Ctx.Settings.HideChanges)
            return result.Response.ChangesPath.ToString();

        var placeholderPath = Path.Combine(Path.GetTempPath(), $"changes_{job.JobId}_empty.json");
        // Serialises a ChangeSet built from zero changes, so readers of ChangesJsonPath get
        // well-formed JSON with no entries instead of the real changes.
        File.WriteAllText(placeholderPath, ChangeSet.Build(Array.Empty<Change>()).ToJsonWithDefaultDecimalPlacesLimit(), IoTools.Utf8NoBomLenient);
        return placeholderPath;
    }

    /// <summary>
    /// Returns the scroll-map path only if the file exists; otherwise it logs a warning and returns
    /// null, which the caller treats as nothing to store.
    /// </summary>
    private static string? GetScrollMapPath(SideBySidePdfComparisonResult result)
    {
        var scrollMapPath = result.Response.ScrollMapPath.ToString();

        if (File.Exists(scrollMapPath))
        {
            return scrollMapPath;
        }
        else
        {
            Log.Warn($"No ScrollMap data available at {scrollMapPath}");
            return null;
        }
    }

    /// <summary>
    /// Preserve document metadata and resolved settings from preprocessing
    /// </summary>
    public void PreserveDocumentMetadata(BackgroundComparisonJob job, PreprocessedComparisonContext context)
    {
        // Failures are logged and swallowed. If the right side throws, left metadata already
        // copied stays on the job, but the author and profile fields below are not updated.
        try
        {
            // Each metadata field is converted only when its value is present; a missing key
            // leaves that field null instead of zero or false.
            if (context.Left?.Metadata != null)
            {
                // A new object replaces any previous left metadata as a whole; fields are not
                // merged.
                job.LeftDocumentMetadata = new DocumentMetadataInfo
                {
                    Author = context.Left.Metadata.ValueOrDefault(MetadataKey.Author),
                    LastAuthor = context.Left.Metadata.ValueOrDefault(MetadataKey.LastAuthor),
                    FileSize = context.Left.Metadata.ValueOrDefault(MetadataKey.FileSize)?.ToLong(),
                    PageCount = context.Left.Metadata.ValueOrDefault(MetadataKey.PageCount)?.ToInt(),
                    WordCount = context.Left.Metadata.ValueOrDefault(MetadataKey.NumberOfWords)?.ToInt(),
                    IsLikelyImage = context.Left.Metadata.ValueOrDefault(MetadataKey.IsLikelyImage)?.ToBoolean()
                };
                Log.Info($"Preserved left document metadata for job {job.JobId}");
            }

            if (context.Right?.Metadata != null)
            {
                job.RightDocumentMetadata = new DocumentMetadataInfo
                {
                    Author = context.Right.Metadata.ValueOrDefault(MetadataKey.Author),
                    LastAuthor = context.Right.Metadata.ValueOrDefault(MetadataKey.LastAuthor),
                    FileSize = context.Right.Metadata.ValueOrDefault(MetadataKey.FileSize)?.ToLong(),
                    PageCount = context.Right.Metadata.ValueOrDefault(MetadataKey.PageCount)?.ToInt(),
                    WordCount = context.Right.Metadata.ValueOrDefault(MetadataKey.NumberOfWords)?.ToInt(),
                    IsLikelyImage = context.Right.Metadata.ValueOrDefault(MetadataKey.IsLikelyImage)?.ToBoolean()
                };
                Log.Info($"Preserved right document metadata for job {job.JobId}");
            }

            // Preserve resolved author and profile information
            job.ResolvedRedlineAuthor = context.RedlineAuthor;
            // A null profile clears both the profile name and the profile on the job.
            job.RedlineProfileName = context.RedlineProfile?.Name;
            job.RedlineProfile = context.RedlineProfile;

            // Update ComparisonContext Settings with resolved profile to ensure proper filename templating
            if (job.ComparisonContext != null && context.RedlineProfile != null && job.ComparisonContext.Settings != null)
            {
                // Record with-expressions make copies, so the job gets a new context and settings
                // pair while any other holder of the old context still sees the old profile.
                var updatedSettings = job.ComparisonContext.Settings with { RedlineProfile = context.RedlineProfile };
                job.ComparisonContext = job.ComparisonContext with { Settings = updatedSettings };
                Log.Info("Updated ComparisonContext.Settings.RedlineProfile to match job profile for proper filename templating");
            }

            Log.Info($"Preserved resolved settings for job {job.JobId}: author={job.ResolvedRedlineAuthor}, profile={job.RedlineProfileName}");
        }
        catch (Exception ex)
        {
            Log.Error($"Error preserving document metadata for job {job.JobId}: {ex.Message}", ex);
        }
    }

    /// <summary>
    /// Collect basic comparison statistics from available comparison data
    /// </summary>
    private static void CollectComparisonStatistics(BackgroundComparisonJob job, IComparisonResult comparisonResult, string jobId)
    {
        // Runs last in CollectResultData. Its own try keeps a failure here from hiding the file
        // paths already collected.
        try
        {
            // Basic statistics that we can collect from the job
            switch (comparisonResult)
            {
                // Only DOCX redline results get statistics; every other type leaves job.Statistics
                // as it was. The file names come from the job's context and may be null, and
                // Version is always the constant "1.0".
                case DocxRedlineComparisonResult:
                    // Create basic statistics from available data
                    job.Statistics = new ComparisonStatistics
                    {
                        OriginalFileName = job.ComparisonContext?.LeftInput?.DisplayFileName?.ToString(),
                        RevisedFileName = job.ComparisonContext?.RightInput?.DisplayFileName?.ToString(),
                        Version = "1.0"
                    };

                    Log.Info($"Collected basic comparison statistics for job {jobId}");
                    break;
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Error collecting comparison statistics for job {jobId}: {ex.Message}", ex);
        }
    }
}
