/*
 * Turns the stored results of background comparison jobs into user-facing exports.
 * GetNextStepCategories lists the export destinations a job can use, after dropping integration
 * exporters that are not licensed and the one-click QuickSave exporter. ExecuteJobMultiExport is
 * the main path: it makes sure the comparison artifacts exist for each requested option and builds
 * an optional summary page. It then renders one export file per option through the export output
 * generator, optionally zips them, hands the whole set to a single exporter, and checks that the
 * reported files are on disk. The job's ResultFiles dictionary is state shared between steps:
 * summary generation and the conversion callback write into it and file lookup reads it, so the
 * summary page must be produced before the per-option exports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.ComparisonDisplay;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.Exporters.Composition;
using Lornetec.CompareTool.Exporters.FileGeneration;
using FileGeneration = Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.CompareTool.SettingsUi;
using Lornetec.CompareTool.Activation;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Logging;
using Lornetec.CompareRunner;
using Lornetec.CompareRunner.Messages;
using Lornetec.CompareRunner.PDFCompare;
using ElraVan.WebHost;
using Lornetec.Docx.Processor.SummaryStatistics;
using ComparisonId = Lornetec.Utilities.NetStandard.ComparisonId;
using log4net;
using Lornetec.Utilities.NetFramework.Windows;
using Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;
using Lornetec.CompareTool.Core;

namespace Lornetec.CompareTool.BackgroundWorker.JobManagement;

/// <summary>
/// Holds no per-job state of its own; every job-specific value lives on the BackgroundComparisonJob
/// fetched from the tracker or is passed in per call, so calls for different jobs share only the
/// injected services.
/// </summary>
public class JobExportService
{
    /// <summary>
    /// log4net logger shared by every instance and by the static helpers below, which have no other
    /// way to report problems.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(JobExportService));
    
    /// <summary>
    /// Source of jobs by id and of the export category list; GetJob may return null, which
    /// ExecuteJobMultiExport reports as not found.
    /// </summary>
    private readonly JobTracker _jobManager;
    /// <summary>
    /// Full set of registered exporters. It is filtered for display in GetNextStepCategories but
    /// searched unfiltered by ExporterId when an export actually runs.
    /// </summary>
    private readonly IEnumerable<IOutputExporter> _outputExporters;
    private readonly ArtifactCoordinatorService _artifactCoordinator;
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    /// <summary>
    /// Invoked each time a licence flag is needed rather than read once, so each availability check
    /// sees the features current at that moment.
    /// </summary>
    private readonly Func<LicensedFeatures> _licensedFeatures;
    private readonly ITempFileFactory _tempFileFactory;
    private readonly FilesZipper _filesZipper;
    private readonly SummaryPageGenerator _summaryPageGenerator;
    private readonly ExportAdditionalPagesComposer _additionalPagesComposer;
    private readonly IRunnersService _runnersService;
    private readonly ExportOutputGenerator _exportOutputGenerator;
    /// <summary>
    /// Used in ExecuteJobMultiExport to run exporters that must execute on the UI thread; Run
    /// receives the export delegate and returns its ExporterResult.
    /// </summary>
    private readonly IDispatcherWrapper _dispatcher;

    public JobExportService(
        JobTracker jobManager,
        IEnumerable<IOutputExporter> outputExporters,
        ArtifactCoordinatorService artifactCoordinator,
        IDesktopSettingsProvider desktopSettingsProvider,
        Func<LicensedFeatures> licensedFeatures,
        ITempFileFactory tempFileFactory,
        FilesZipper filesZipper,
        SummaryPageGenerator summaryPageGenerator,
        ExportAdditionalPagesComposer additionalPagesComposer,
        IRunnersService runnersService,
        ExportOutputGenerator exportOutputGenerator,
        IDispatcherWrapper dispatcher)
    {
        // Stores the injected services as given; nothing is validated or called here, so a null
        // dependency only shows up when the method that uses it runs.
        _jobManager = jobManager;
        _outputExporters = outputExporters;
        _artifactCoordinator = artifactCoordinator;
        _desktopSettingsProvider = desktopSettingsProvider;
        _licensedFeatures = licensedFeatures;
        _tempFileFactory = tempFileFactory;
        _filesZipper = filesZipper;
        _summaryPageGenerator = summaryPageGenerator;
        _additionalPagesComposer = additionalPagesComposer;
        _runnersService = runnersService;
        _exportOutputGenerator = exportOutputGenerator;
        _dispatcher = dispatcher;
    }

    public INextStepCategory[] GetNextStepCategories(string jobId)
    {
        // Never throws: any exception from filtering, from the coordinator or from the tracker is
        // logged and turned into an empty array, which callers see the same as a job with no
        // export categories.
        try
        {
            Log.Info($"GetNextStepCategories called for job: {jobId}");
            
            // Apply the exporter filtering logic
            var availableExporters = FilterAvailableExporters(_outputExporters).ToList();
            // The total count re-enumerates _outputExporters and is used only for this log line.
            Log.Info($"Filtered to {availableExporters.Count} available exporters from {_outputExporters.Count()} total");
            
            // Get enhancement services from the artifact coordinator
            var enhancementServices = _artifactCoordinator.GetEnhancementServices();
            
            // The tracker builds the categories from the job, the filtered exporters and the
            // enhancement services; the filtering above decides which destinations can appear at
            // all.
            var result = _jobManager.GetNextStepCategories(jobId, availableExporters, enhancementServices);
            Log.Info($"Retrieved {result.Length} export categories for job {jobId}");
            return result;
        }
        catch (Exception ex)
        {
            Log.Error($"Exception in GetNextStepCategories for job {jobId}: {ex.Message}", ex);
            return Array.Empty<INextStepCategory>();
        }
    }

    /// <summary>
    /// Executes post-processing artifact caching for queued jobs.
    /// </summary>
    private static async Task CachePostProcessingArtifactsForQueuedJob(
        BackgroundComparisonJob job, 
        ExportType exportType, 
        FileGeneration.AvailableFiles availableFiles)
    {
        // Fills in missing original and revised PDF artifacts for the export type about to run.
        // Any exception is logged as a warning and swallowed, so a caching problem never stops the
        // export that asked for it.
        try
        {
            // Skip artifact caching for SBS comparisons - they already cached PDFs during comparison
            if (job.ComparisonType == BackgroundComparisonType.SideBySide)
            {
                Log.Debug($"Skipping PDF caching for SBS job {job.JobId} - PDFs already cached during comparison");
                return;
            }

            // Determine what PDF artifacts are needed based on export type
            bool needsOriginalPdf = DoesExportNeedOriginalPdf(exportType);
            // For example ExportType.Redline matches neither switch, so both flags are false and
            // the method returns before touching ResultFiles; SideBySide sets both flags.
            bool needsRevisedPdf = DoesExportNeedRevisedPdf(exportType);
            
            if (!needsOriginalPdf && !needsRevisedPdf)
            {
                return; // No PDFs needed for this export type
            }

            // Cache original PDF if needed
            if (needsOriginalPdf && availableFiles.OriginalFile != null && 
                !job.ResultFiles.ContainsKey(ArtifactIdentifiers.OriginalPdf))
            {
                // Caching happens only when the export needs the file, a source file exists and no
                // OriginalPdf entry is in ResultFiles yet, so an existing cached conversion is not
                // replaced here.
                await CacheConvertedPdfForQueuedJob(
                    job, 
                    availableFiles.OriginalFile, 
                    ArtifactIdentifiers.OriginalPdf.ToStringValue(), 
                    "original");
            }

            // Cache revised PDF if needed
            if (needsRevisedPdf && availableFiles.RevisedFile != null && 
                !job.ResultFiles.ContainsKey(ArtifactIdentifiers.RevisedPdf))
            {
                // Same three conditions as the original branch, checked against RevisedFile and
                // the RevisedPdf key.
                await CacheConvertedPdfForQueuedJob(
                    job, 
                    availableFiles.RevisedFile, 
                    ArtifactIdentifiers.RevisedPdf.ToStringValue(), 
                    "revised");
            }
        }
        catch (Exception ex)
        {
            Log.Warn($"Error caching converted PDFs for job {job.JobId}: {ex.Message}");
        }
    }

    /// <summary>
    /// Placeholder for caching a converted input file PDF; currently only logs the request.
    /// </summary>
    private static async Task CacheConvertedPdfForQueuedJob(
        BackgroundComparisonJob job, 
        FilePath sourceFile, 
        string artifactKey, 
        string fileType)
    {
        Log.Debug($"PDF caching for {fileType} file {sourceFile} - callback mechanism not yet implemented");
        
        // The awaited task is already complete, so the method finishes synchronously and the
        // caller resumes at once.
        await Task.CompletedTask;
    }
    
    /// <summary>
    /// Determines if an export type requires the original PDF artifact.
    /// </summary>
    private static bool DoesExportNeedOriginalPdf(ExportType exportType)
    {
        // Four export types need the original as PDF: the highlighted original, both side-by-side
        // layouts and the plain original; every other type, including Redline and TrackChanges,
        // returns false.
        return exportType switch
        {
            ExportType.OriginalWithHighlights => true,
            ExportType.SideBySide => true,
            ExportType.SideBySideSingleDocument => true,
            ExportType.Original => true,
            _ => false
        };
    }
    
    /// <summary>
    /// Determines if an export type requires the revised PDF artifact.
    /// </summary>
    private static bool DoesExportNeedRevisedPdf(ExportType exportType)
    {
        // Mirror of the original check for the revised side; the two side-by-side types appear in
        // both switches, so they request both PDFs.
        return exportType switch
        {
            ExportType.RevisedWithHighlights => true,
            ExportType.SideBySide => true,
            ExportType.SideBySideSingleDocument => true,
            ExportType.Revised => true,
            _ => false
        };
    }
    
    private static Dms.ExporterId MapCategoryIdToExporterId(string categoryId)
    {
        // Translates the UI category string into an exporter id by exact, case-sensitive match.
        // Several categories have a short and a longer spelling that map to the same exporter. Any
        // unrecognised or null category falls to CopyToClipboard, so an unknown category yields
        // the clipboard exporter instead of a lookup failure.
        return categoryId switch
        {
            "Clipboard" => Dms.ExporterId.CopyToClipboard,
            "Email" => Dms.ExporterId.Email,
            "TempFile" => Dms.ExporterId.TempFile,
            "OpenFile" => Dms.ExporterId.External,
            "SaveFile" => Dms.ExporterId.Save,
            "PrintFile" => Dms.ExporterId.Print,
            "OpenComparison" => Dms.ExporterId.Viewer,
            "SaveSharePoint" => Dms.ExporterId.SharePoint,
            "SaveImanage" => Dms.ExporterId.ImanageFile,
            "SaveImanageFile" => Dms.ExporterId.ImanageFile,
            "SaveImanageVersion" => Dms.ExporterId.ImanageOutputExporter,
            "SaveImanageFileWithRelated" => Dms.ExporterId.ImanageOutputWithRelatedExporter,
            "SaveNetDocuments" => Dms.ExporterId.NetDocumentsFile,
            "SaveNetDocumentsFile" => Dms.ExporterId.NetDocumentsFile,
            "SaveNetDocumentsAttachments" => Dms.ExporterId.NetDocumentsAttachment,
            "SaveNetDocumentsAttachmentForOlder" => Dms.ExporterId.NetDocumentsAttachmentToOlder,
            "SaveNetDocumentsAttachmentForNewer" => Dms.ExporterId.NetDocumentsAttachmentToNewer,
            "SaveRenvobex" => Dms.ExporterId.Renvobex,
            "SaveQuaritra" => Dms.ExporterId.Quaritra,
            "SaveWorldox" => Dms.ExporterId.Worldox,
            _ => Dms.ExporterId.CopyToClipboard
        };
    }
    
    /// <summary>
    /// Maps export option IDs to ExportIdentifiers, accounting for format extensions.
    /// </summary>
    private static ArtifactIdentifiers[] GetArtifactIdentifiersFromExportIdentifier(ExportIdentifiers exportIdentifier, string? requestedExtension = null)
    {
        // Returns the artifacts that can back an export, with the requested format's artifact
        // placed first for format-flexible exports via the helpers below; identifiers not listed
        // here get an empty array.
        return exportIdentifier switch
        {
            // For exports that can be PDF or DOCX, we determine the identifier based on the requested extension
            ExportIdentifiers.Redline => GetRedlineArtifactIdentifiers(requestedExtension),
            ExportIdentifiers.TrackChanges => new[] { ArtifactIdentifiers.TrackChanges },
            ExportIdentifiers.Original => GetOriginalArtifactIdentifiers(requestedExtension),
            ExportIdentifiers.Revised => GetRevisedArtifactIdentifiers(requestedExtension),
            
            // PDF-only exports
            ExportIdentifiers.ChangedPages => new[] { ArtifactIdentifiers.ChangedPages },
            ExportIdentifiers.SideBySide => new[] { ArtifactIdentifiers.SideBySide },
            ExportIdentifiers.ChangesReport => new[] { ArtifactIdentifiers.ChangesReport },
            ExportIdentifiers.DeparturesTable => new[] { ArtifactIdentifiers.DeparturesTable },
            
            _ => Array.Empty<ArtifactIdentifiers>()
        };
    }
    
    /// <summary>
    /// Determines redline artifact identifiers based on requested format.
    /// </summary>
    private static ArtifactIdentifiers[] GetRedlineArtifactIdentifiers(string? requestedExtension)
    {
        // The extension is compared case-insensitively, so "PDF" and "pdf" both put RedlinePdf
        // first; null or any other extension gives the same DOCX-first order as "docx".
        return requestedExtension?.ToLowerInvariant() switch
        {
            "pdf" => new[] { ArtifactIdentifiers.RedlinePdf, ArtifactIdentifiers.RedlineDocx },
            "docx" => new[] { ArtifactIdentifiers.RedlineDocx, ArtifactIdentifiers.RedlinePdf },
            // Default to both if no specific format (let ArtifactCoordinator decide)
            _ => new[] { ArtifactIdentifiers.RedlineDocx, ArtifactIdentifiers.RedlinePdf }
        };
    }
    
    /// <summary>
    /// Determines original artifact identifiers based on requested format.
    /// </summary>
    private static ArtifactIdentifiers[] GetOriginalArtifactIdentifiers(string? requestedExtension)
    {
        // Asking for PDF yields both the converted OriginalPdf and the source Original; "docx",
        // null or any other extension yields only Original.
        return requestedExtension?.ToLowerInvariant() switch
        {
            "pdf" => new[] { ArtifactIdentifiers.OriginalPdf, ArtifactIdentifiers.Original },
            "docx" => new[] { ArtifactIdentifiers.Original },
            // Default to original DOCX
            _ => new[] { ArtifactIdentifiers.Original }
        };
    }
    
    /// <summary>
    /// Determines revised artifact identifiers based on requested format.
    /// </summary>
    private static ArtifactIdentifiers[] GetRevisedArtifactIdentifiers(string? requestedExtension)
    {
        // Same rule for the revised side: "pdf" gives RevisedPdf then Revised, everything else
        // only Revised.
        return requestedExtension?.ToLowerInvariant() switch
        {
            "pdf" => new[] { ArtifactIdentifiers.RevisedPdf, ArtifactIdentifiers.Revised },
            "docx" => new[] { ArtifactIdentifiers.Revised },
            // Default to revised DOCX
            _ => new[] { ArtifactIdentifiers.Revised }
        };
    }
    
    /// <summary>
    /// Executes multiple export actions with a single coordinated dialog and zip creation.
    /// </summary>
    public async Task<BackgroundJobMultiExportResult> ExecuteJobMultiExport(
        string jobId, 
        string categoryId, 
        string[] optionIds,
        string[]? optionFileExtensions,
        string[]? optionFileNames,
        string[]? configItemIds,
        string[]? configItemValues,
        bool zipOutput)
    {
        // Per-option problems are recorded in exportMessages and hadAnyFailures instead of
        // aborting, and anything thrown outside the inner handlers is caught at the end and turned
        // into an Error result, so the method reports rather than throws.
        try
        {
            Log.Info($"ExecuteJobMultiExport called for job: {jobId}, category: {categoryId}, options: [{string.Join(", ", optionIds)}]");
            
            // Get the job
            var job = _jobManager.GetJob(jobId);
            Log.Info($"Job lookup result - Found: {job != null}, HasComparisonResult: {job?.ComparisonResult != null}");
            // A missing job and a job with no ComparisonResult are reported the same way, as
            // NotFound, before any artifact work starts.
            if (job?.ComparisonResult == null)
            {
                Log.Warn($"Job {jobId} not found or has no comparison result");
                return BackgroundJobMultiExportResult.NotFound(jobId);
            }

            // Parse export configuration
            (NewPagePosition summaryPagePosition, NewPagePosition changesReportPosition, string changesReportContents,
                Dictionary<string, NewPagePosition> summaryOverrides,
                Dictionary<string, NewPagePosition> changesReportOverrides,
                Dictionary<string, string> contentsOverrides,
                var optionSettings) = ExporterUtils.ParseExportConfiguration(
                    configItemIds?.ToList(),
                    configItemValues?.ToList());
            // The batch-wide changes-report position and contents parsed above are only logged;
            // per-option changes-report settings reach GenerateBackgroundExport through the
            // override dictionaries.
            Log.Info($"Export configuration parsed - SummaryPagePosition: {summaryPagePosition}, ChangesReportPosition: {changesReportPosition}, ChangesReportContents: {changesReportContents}");

            // The nullable element type matches GenerateBackgroundExport's return; the generation
            // loop adds a target only when it is non-null.
            var allExportTargets = new List<ExportTarget?>();
            var exportMessages = new List<string>();
            // Once set, hadAnyFailures is never cleared; a single failed option therefore stops
            // the exporter call in step 5 for the whole batch, though the remaining options are
            // still generated.
            var hadAnyFailures = false;

            // Step 1: Ensure artifacts exist for every requested option
            Log.Info($"Collecting files for batch export of {optionIds.Length} options");
            
            for (int i = 0; i < optionIds.Length; i++)
            {
                string optionId = optionIds[i];
                // Extensions and names are matched to options by index; a null or shorter array
                // leaves the extra options with null, meaning the option's default format. For
                // example options [Redline, ChangedPages] with extensions ["pdf"] give
                // ChangedPages null and so PDF from DetermineFileExtension.
                string? fileExtension = i < (optionFileExtensions?.Length ?? 0) ? optionFileExtensions![i] : null;

                try
                {
                    // Ensure artifact exists for this option with the requested format
                    Log.Info($"Ensuring artifacts for option {i + 1}/{optionIds.Length}: {optionId} with format {fileExtension}");
                    // Option ids must parse as ExportIdentifiers; this TryParse overload is
                    // case-sensitive and also accepts numeric strings, and an unparseable id is
                    // thrown into the catch below so it is recorded like any other artifact
                    // failure.
                    if (Enum.TryParse<ExportIdentifiers>(optionId, out var exportIdentifier))
                    {
                        await _artifactCoordinator.EnsureArtifactsForExportWithFormat(job, exportIdentifier, fileExtension);
                    }
                    else
                    {
                        Log.Warn($"Unknown export option ID in multi-export: {optionId}");
                        throw new ArgumentException($"Unknown export option: {optionId}");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Failed to ensure artifacts for option {optionId}: {ex.Message}", ex);
                    // A failed artifact step does not skip step 2 for this option; generation is
                    // still attempted and may add a second message for the same option.
                    hadAnyFailures = true;
                    exportMessages.Add($"{optionId}: Failed - Could not generate required files");
                }
            }

            // Generate the summary page before the individual exports
            await GenerateSummaryPageIfNeeded(job, optionIds, summaryPagePosition, summaryOverrides);

            // Step 2: Generate an export for every option
            for (int i = 0; i < optionIds.Length; i++)
            {
                // Each option's export is built from the artifacts ensured above plus any summary
                // page the preceding call stored, because CreateAvailableFilesFromJob reads the
                // SummaryPage entry from ResultFiles when assembling the file set.
                string optionId = optionIds[i];

                // Determine custom filename if provided
                string? customFileName = i < (optionFileNames?.Length ?? 0) ? optionFileNames![i] : null;
                // The extension is read again by index rather than carried over from step 1, using
                // the same bounds rule.
                string? fileExtension = i < (optionFileExtensions?.Length ?? 0) ? optionFileExtensions![i] : null;

                // Generate export for this option using unified export system
                Log.Info($"Generating export for option {i + 1}/{optionIds.Length}: {optionId} with custom name: {customFileName}");
                
                try
                {
                    // GenerateBackgroundExport returns null for an unknown option, for missing
                    // inputs or metadata and for an internal exception; all of those take the else
                    // branch below.
                    var exportTarget = await GenerateBackgroundExport(job, optionId, customFileName, fileExtension, summaryPagePosition, summaryOverrides, changesReportOverrides, contentsOverrides);
                    if (exportTarget != null)
                    {
                        allExportTargets.Add(exportTarget);
                        exportMessages.Add($"{optionId}: Generated successfully");
                    }
                    else
                    {
                        Log.Warn($"Failed to generate export for option {optionId}");
                        hadAnyFailures = true;
                        exportMessages.Add($"{optionId}: Failed - Could not generate export");
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Exception generating export for option {optionId}: {ex.Message}", ex);
                    hadAnyFailures = true;
                    exportMessages.Add($"{optionId}: Failed - {ex.Message}");
                }
            }

            // Step 3: Get the exporter (unified approach for all exports)
            var exporterId = MapCategoryIdToExporterId(categoryId);
            // The lookup runs over all registered exporters by id; if several share the id, the
            // first one registered is used.
            var exporter = _outputExporters.FirstOrDefault(e => e.Id == exporterId);

            if (exporter == null)
            {
                Log.Error($"No exporter found for category {categoryId}");
                hadAnyFailures = true;
                // A missing exporter replaces every per-option message, so the caller sees only
                // that one reason.
                exportMessages.Clear();
                exportMessages.Add("Export failed: Exporter not available");
            }
            
            // Step 4: Create zip archive if requested (do this BEFORE calling exporter)
            string? zipPath = null;
            // Zipping requires an exporter because ProcessExportTargetsForZip decides by exporter
            // id which targets go into the archive and which stay separate.
            if (zipOutput && allExportTargets.Count > 0 && exporter != null)
            {
                Log.Info($"Processing zip output for {allExportTargets.Count} files");
                
                var (filesToZip, filesToKeep) = ExporterUtils.ProcessExportTargetsForZip(allExportTargets.ToArray(), exporterId);
                
                if (filesToZip.Length > 0)
                {
                    var zipTarget = ExporterUtils.CreateZipArchive(filesToZip, _tempFileFactory, _filesZipper);
                    // zipPath is recorded as soon as the archive exists and is returned even if
                    // the exporter later fails or validation rejects the batch.
                    zipPath = zipTarget.Source.ToString();
                    
                    // Replace targets with zip + non-zippable files
                    allExportTargets.Clear();
                    // The archive goes first, followed by the targets kept out of it; when
                    // filesToZip is empty the original list stays untouched.
                    allExportTargets.Add(zipTarget);
                    allExportTargets.AddRange(filesToKeep);
                    
                    Log.Info($"Created zip archive with {filesToZip.Length} files");
                }
                else
                {
                    Log.Info("No files to zip, continuing with original export");
                }
            }

            // Step 5: If we have files to export AND an exporter, call exporter ONCE (even if zipOutput is true)
            int totalExportedFiles = 0;
            // These stay null unless the exporter reports its own output paths; step 6 then falls
            // back to the generated source files.
            string[]? exportedFilePaths = null;
            string[]? fileUuids = null;
            
            // The exporter is called at most once per request, with every target in one batch, and
            // only when no earlier step failed.
            if (allExportTargets.Any() && !hadAnyFailures && exporter != null)
            {
                Log.Info($"[DEBUG] Executing batch export with {allExportTargets.Count} files using exporter: {exporter.GetType().Name} (ID: {exporter.Id})");
                
                try
                {
                    // No initial-directory policy, input files or quick-save options are supplied;
                    // IsBackgroundJob is the only flag set, and it is passed to every exporter
                    // alike.
                    var exporterOptions = new ExporterOptions(
                        ExportInitialDirectoryPolicy.None,
                        InputFiles: null,
                        ExporterQuickSaveOptions: null)
                    {
                        IsBackgroundJob = true,
                    };
                        
                    Log.Info("[DEBUG] About to call exporter.Export with IsBackgroundJob=true");
                    
                    // Use ExporterUtils to trim file names for the specific exporter, preserving the actual temp file
                    var trimmedTargets = ExporterUtils.TrimFileNamesForExporter(allExportTargets.ToArray(), exporter);
                    
                    // Marshal to the dispatcher thread unless the exporter handles its own marshaling
                    Func<ExporterResult> exportAction = () => exporter.Export(trimmedTargets, exporterOptions);
                    
                    // Both branches call the same Export with the same trimmed targets and
                    // options; only the thread differs. For example an Email export goes through
                    // _dispatcher.Run, while Save is called on the current thread.
                    ExporterResult exportResult;
                    if (RequiresUiThreadExecution(exporter.Id))
                    {
                        Log.Info($"[DEBUG] Exporter {exporter.Id} needs UI thread, marshaling via dispatcher");
                        exportResult = _dispatcher.Run(exportAction);
                    }
                    else
                    {
                        Log.Info($"[DEBUG] Exporter {exporter.Id} handles own marshaling, calling directly");
                        exportResult = exporter.Export(trimmedTargets, exporterOptions);
                    }
                        
                    Log.Info($"[DEBUG] exporter.Export returned, Success={exportResult.Success}, Message={exportResult.ResultMsg}");
                    
                    // Extract file paths and UUIDs from the exporter result if available
                    if (exportResult.ExportedFilePaths != null && exportResult.ExportedFilePaths.Length > 0)
                    {
                        // Exporter-reported paths replace the generated paths for validation and
                        // in the result; the UUIDs are taken as given and may be null even when
                        // paths exist.
                        exportedFilePaths = exportResult.ExportedFilePaths;
                        fileUuids = exportResult.FileUuids;
                        Log.Info($"Exporter returned {exportedFilePaths.Length} actual file paths and {fileUuids?.Length ?? 0} UUIDs");
                    }
                    
                    // Check if export succeeded (true), was cancelled (null), or failed (false)
                    if (exportResult.Success == true)
                    {
                        // Export succeeded - count how many files were exported
                        totalExportedFiles = allExportTargets.Count;
                        // The count is of targets handed over, so a zip plus two kept files counts
                        // as three, not as the number of documents inside the archive.
                        Log.Info($"Batch export successful with {totalExportedFiles} files: {exportResult.ResultMsg}");
                        exportMessages.Clear(); // Clear individual messages and use the main result

                        exportMessages.Add($"All {totalExportedFiles} files: {exportResult.ResultMsg}");
                    }
                    else if (exportResult.Success == null)
                    {
                        // Export was cancelled by user (e.g., UAC prompt)
                        Log.Info($"Export cancelled by user: {exportResult.ResultMsg}");
                        // A null Success marks a cancellation; it replaces the messages but leaves
                        // hadAnyFailures false, so the result carries IsSuccess true with the
                        // cancel message and step 6 still validates the files.
                        exportMessages.Clear();
                        exportMessages.Add(exportResult.ResultMsg);
                    }
                    else
                    {
                        // Export failed
                        Log.Error($"Batch export failed: {exportResult.ResultMsg}");
                        // Apart from an exception, an explicit false from the exporter is the only
                        // outcome of this call that marks the batch as failed.
                        hadAnyFailures = true;
                        exportMessages.Clear();
                        exportMessages.Add($"Export failed: {exportResult.ResultMsg}");
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from trimming, from the dispatcher or from the exporter itself
                    // land here and are reported like a false result.
                    Log.Error($"Exception during batch export: {ex.Message}", ex);
                    hadAnyFailures = true;
                    exportMessages.Clear();
                    exportMessages.Add($"Export failed: {ex.Message}");
                }
            }

            // Step 6: Validate that exported files exist on disk
            var finalExportedFiles = exportedFilePaths ?? allExportTargets.Select(t => t.Source.ToString()).ToArray();
            // Validation uses the exporter's paths when present, otherwise each target's Source,
            // and is skipped entirely after any failure. For example two files where one path is
            // missing yields "Export validation failed: 1 file(s) not found at expected paths" and
            // IsSuccess false.
            if (!hadAnyFailures && finalExportedFiles.Length > 0)
            {
                // Check for missing files
                var missingFiles = new List<string>();
                foreach (var filePath in finalExportedFiles)
                {
                    // Only existence at this moment is checked, not size or content.
                    if (!System.IO.File.Exists(filePath))
                    {
                        Log.Error($"Exported file not found: {filePath}");
                        missingFiles.Add(filePath);
                    }
                }
                
                if (missingFiles.Any())
                {
                    hadAnyFailures = true;
                    exportMessages.Clear();
                    exportMessages.Add($"Export validation failed: {missingFiles.Count} file(s) not found at expected paths");
                    Log.Error($"Missing files: {string.Join(", ", missingFiles)}");
                }
            }
            
            // Step 7: Return results
            var result = new BackgroundJobMultiExportResult
            {
                IsSuccess = !hadAnyFailures,
                JobId = jobId,
                CategoryId = categoryId,
                Success = !hadAnyFailures,
                Message = string.Join("; ", exportMessages),
                ExportedFiles = finalExportedFiles,
                FileUuids = fileUuids,
                ZipPath = zipPath
            };

            // totalExportedFiles feeds only this log line; the returned ExportedFiles array can
            // differ from it when the exporter reports its own paths.
            Log.Info($"Multi-export completed for job {jobId} - Success: {!hadAnyFailures}, ExportedFiles: {totalExportedFiles}, FileUuids: {fileUuids?.Length ?? 0}, Messages: [{string.Join("; ", exportMessages)}]");
            
            if (fileUuids?.Length > 0)
            {
                Log.Info($"FileUuids generated: [{string.Join(", ", fileUuids)}]");
            }
            
            return result;
        }
        catch (Exception ex)
        {
            Log.Error($"Error executing multi-export for job {jobId}: {ex.Message}", ex);
            // The Error result receives only the message; the job id appears in the log but not in
            // the returned result.
            return BackgroundJobMultiExportResult.Error($"Multi-export execution failed: {ex.Message}");
        }
    }

    /// <summary>
    /// Filters available exporters to only include ones that should be shown in the export UI.
    /// This includes local exporters always, and integration exporters only when their licensing is enabled.
    /// Note: QuickSaveFileExporter is excluded as it's only for 1-click workflows.
    /// </summary>
    private List<IOutputExporter> FilterAvailableExporters(IEnumerable<IOutputExporter> allExporters)
    {
        // Checks run in a fixed order: quick-access ids are kept at once, integration ids are kept
        // only if IsExporterAvailable agrees, QuickSave is dropped and any other id is kept. The
        // input order is preserved in the output.
        var availableExporters = new List<IOutputExporter>();
        
        foreach (var exporter in allExporters)
        {
            try
            {
                // Always include QuickAccess exporters
                if (IsQuickAccessExporter(exporter.Id))
                {
                    availableExporters.Add(exporter);
                    continue;
                }
                
                // For integration exporters, check if they're available/licensed
                if (IsIntegrationExporter(exporter.Id))
                {
                    // For an integration exporter both the supported-extension check and the
                    // licence check must pass; otherwise it is left out.
                    if (IsExporterAvailable(exporter))
                    {
                        availableExporters.Add(exporter);
                        Log.Debug($"Including available integration exporter: {exporter.Id}");
                    }
                    else
                    {
                        Log.Debug($"Excluding unavailable integration exporter: {exporter.Id}");
                    }
                    continue;
                }
                
                // Exclude QuickSaveFileExporter (1-click workflows only)
                if (exporter.Id == ExporterId.QuickSave)
                {
                    // QuickSave is in neither id set above, so it reaches this check and is left
                    // out of the list.
                    Log.Debug($"Excluding QuickSaveFile exporter (1-click only): {exporter.Id}");
                    continue;
                }
                
                // Include any other local exporters
                availableExporters.Add(exporter);
            }
            catch (Exception ex)
            {
                // An exporter whose id or availability check throws is omitted without affecting
                // the others.
                Log.Warn($"Error checking availability of exporter {exporter.Id}: {ex.Message}");
                // Skip problematic exporters rather than failing the whole operation
            }
        }
        
        return availableExporters;
    }

    /// <summary>
    /// Determines if an exporter ID corresponds to a QuickAccess exporter that should always be available.
    /// Note: QuickSaveFile is excluded as it's only for 1-click workflows.
    /// </summary>
    private static bool IsQuickAccessExporter(ExporterId exporterId)
    {
        // Six ids count as quick access; QuickSave and every integration id return false.
        return exporterId switch
        {
            ExporterId.External => true,
            ExporterId.Save => true, 
            ExporterId.Print => true,
            ExporterId.Viewer => true,
            ExporterId.Email => true,
            ExporterId.CopyToClipboard => true,
            _ => false
        };
    }

    /// <summary>
    /// Determines if an exporter ID corresponds to an integration exporter that requires licensing.
    /// </summary>
    private static bool IsIntegrationExporter(ExporterId exporterId)
    {
        // Eleven ids, grouped by integration; each has a matching licence branch in
        // IsExporterAvailable.
        return exporterId switch
        {
            // iManage exporters
            ExporterId.ImanageFile => true,
            ExporterId.ImanageOutputExporter => true,
            ExporterId.ImanageOutputWithRelatedExporter => true,
            
            // NetDocuments exporters
            ExporterId.NetDocumentsFile => true,
            ExporterId.NetDocumentsAttachment => true,
            ExporterId.NetDocumentsAttachmentToOlder => true,
            ExporterId.NetDocumentsAttachmentToNewer => true,
            
            // Other integrations
            ExporterId.SharePoint => true,
            ExporterId.Renvobex => true,
            ExporterId.Quaritra => true,
            ExporterId.Worldox => true,
            
            _ => false
        };
    }
    
    /// <summary>
    /// Checks if an exporter is available for use (includes licensing checks for integrations).
    /// </summary>
    private bool IsExporterAvailable(IOutputExporter exporter)
    {
        try
        {
            // An exporter with no supported extensions is treated as unavailable before its
            // licence flag is read.
            if (exporter.SupportedExtensions == null || !exporter.SupportedExtensions.Any())
            {
                return false;
            }

            // Each branch reads one flag from a freshly obtained LicensedFeatures; the final arm
            // returns true for ids outside the integration set, but FilterAvailableExporters calls
            // this only for integration ids.
            return exporter.Id switch
            {
                // Check iManage licensing
                ExporterId.ImanageFile or ExporterId.ImanageOutputExporter or ExporterId.ImanageOutputWithRelatedExporter 
                    => IsImanageEnabled(),
                    
                // Check NetDocuments licensing  
                ExporterId.NetDocumentsFile or ExporterId.NetDocumentsAttachment 
                    or ExporterId.NetDocumentsAttachmentToOlder or ExporterId.NetDocumentsAttachmentToNewer 
                    => IsNetDocsEnabled(),
                    
                // Check SharePoint licensing
                ExporterId.SharePoint => IsSharePointEnabled(),
                
                // Check Renvobex licensing
                ExporterId.Renvobex => IsRenvobexEnabled(),
                ExporterId.Quaritra => IsQuaritraEnabled(),
                
                // Check Worldox licensing
                ExporterId.Worldox => IsWorldoxEnabled(),
                
                // Local exporters are always available
                _ => true
            };
        }
        catch (Exception ex)
        {
            Log.Warn($"Error checking integration availability for {exporter.Id}: {ex.Message}");
            // Any exception, including one from the licence delegate, makes the exporter count as
            // unavailable.
            return false; // If we can't determine availability, err on the side of caution
        }
    }

    /// <summary>
    /// These six helpers each invoke the licence delegate anew and read a single flag, so a licence
    /// change is reflected on the next check without rebuilding the service.
    /// </summary>
    private bool IsImanageEnabled()
    {
        return _licensedFeatures().ImanageEnabled;
    }

    private bool IsNetDocsEnabled()
    {
        return _licensedFeatures().NetDocsEnabled;
    }

    private bool IsSharePointEnabled()
    {
        return _licensedFeatures().SharePointEnabled;
    }

    private bool IsRenvobexEnabled()
    {
        return _licensedFeatures().RenvobexEnabled;
    }

    private bool IsQuaritraEnabled()
    {
        return _licensedFeatures().QuaritraEnabled;
    }

    private bool IsWorldoxEnabled()
    {
        return _licensedFeatures().WorldoxEnabled;
    }

    /// <summary>
    /// Generate export for a single option in background batch mode.
    /// </summary>
    private async Task<ExportTarget?> GenerateBackgroundExport(BackgroundComparisonJob job, string optionId, string? customFileName, string? customExtension, NewPagePosition summaryPagePosition, Dictionary<string, NewPagePosition>? summaryOverrides, Dictionary<string, NewPagePosition>? changesReportOverrides, Dictionary<string, string>? contentsOverrides)
    {
        // Returns null instead of throwing for an unknown option, for a job whose files or
        // metadata cannot be assembled, and for any exception from the generator; callers treat
        // null as a failed option.
        try
        {
            // Convert option ID to ExportType
            var exportType = ConvertOptionIdToExportType(optionId);
            // The option string is checked again here by exact match, so an id that parsed as
            // ExportIdentifiers still fails if it has no ExportType entry, as "SummaryPage" does.
            if (exportType == null)
            {
                Log.Warn($"Unknown export option: {optionId}");
                return null;
            }

            // Create AvailableFiles from job result files
            var availableFiles = CreateAvailableFilesFromJob(job);
            // The file set is rebuilt from the job on every call, so it includes artifacts added
            // since the previous option, such as PDFs stored by the callback below.
            if (availableFiles == null)
            {
                Log.Warn($"Could not create AvailableFiles for job {job.JobId}");
                return null;
            }

            // Create ComparisonMetadata from job
            var metadata = CreateComparisonMetadataFromJob(job);
            // Metadata is null when the job has no ComparisonResult or its context inputs cannot
            // be read.
            if (metadata == null)
            {
                Log.Warn($"Could not create ComparisonMetadata for job {job.JobId}");
                return null;
            }

            // Create filename
            var exportFileName = CreateExportFileName(job, optionId, customFileName, customExtension);
            
            // Use job-specific summary page position if available, otherwise default
            NewPagePosition jobSummaryPosition = summaryOverrides?.TryGetValue(optionId, out var pageOverride) == true 
                ? pageOverride 
                : summaryPagePosition;
            
            // Get job-specific overrides or use empty defaults
            NewPagePosition jobChangesReportPosition = changesReportOverrides?.TryGetValue(optionId, out var reportOverride) == true 
                ? reportOverride 
                : NewPagePosition.Skipped;
            // Unlike the summary page, which falls back to the batch-wide position, the changes
            // report defaults to Skipped and its contents to "all" when this option id has no
            // override. For example overrides {ChangedPages: X} give ChangedPages position X while
            // Redline gets Skipped.
            string jobChangesReportContents = contentsOverrides?.TryGetValue(optionId, out var contentsOverride) == true 
                ? contentsOverride 
                : "all";
            
            Log.Info($"Generating {exportType} export for job {job.JobId} using unified system");
            
            // Create callback for background exports to cache generated artifacts
            Action<string, FilePath, FilePath> backgroundArtifactCallback = (fileType, sourceFile, convertedFile) => {
                // The generator calls this while converting inputs; it writes the converted path
                // into the shared ResultFiles, overwriting any earlier entry, so later options in
                // the same batch can reuse the conversion. Only the "original" and "revised" file
                // types are stored.
                try
                {
                    // Only cache original and revised PDFs as they are not user-option dependent
                    ArtifactIdentifiers? artifactId = fileType switch
                    {
                        "original" => ArtifactIdentifiers.OriginalPdf,
                        "revised" => ArtifactIdentifiers.RevisedPdf,
                        _ => null
                    };
                    
                    if (artifactId.HasValue)
                    {
                        job.ResultFiles[artifactId.Value] = convertedFile.ToString();
                        Log.Info($"Cached {fileType} input file PDF conversion for job {job.JobId}");
                    }
                    else
                    {
                        Log.Debug($"Not caching {fileType} file (user-option dependent): {sourceFile} -> {convertedFile}");
                    }
                }
                catch (Exception cacheEx)
                {
                    // A caching error is logged and swallowed so it cannot abort the export that
                    // triggered the conversion.
                    Log.Warn($"Error caching converted PDF for job {job.JobId}: {cacheEx.Message}");
                }
            };
            
            // Use the unified export system
            var resultFile = await _exportOutputGenerator.GenerateExportAsync(
                exportType: exportType.Value,
                targetFileName: exportFileName,
                availableFiles: availableFiles,
                comparisonMetadata: metadata,
                executionContext: ExportExecutionContext.Background,
                viewerRequestClient: null, // Background exports don't need viewer integration
                summaryPagePosition: jobSummaryPosition,
                changesReportPosition: jobChangesReportPosition,
                changesReportContents: jobChangesReportContents,
                onFileConverted: backgroundArtifactCallback,
                includeChangedPagesFirstPage: _desktopSettingsProvider.IncludeChangedPagesFirstPage
            );
            
            // The target pairs the generated file with the chosen export name; the generated
            // file's own name is not used for delivery.
            return new ExportTarget(resultFile, exportFileName);
        }
        catch (Exception ex)
        {
            Log.Error($"Error generating background export for {optionId}: {ex.Message}", ex);
            return null;
        }
    }

    /// <summary>
    /// Convert option ID string to ExportType enum.
    /// </summary>
    private static ExportType? ConvertOptionIdToExportType(string optionId)
    {
        // Exact, case-sensitive match; "SummaryPage" and any unknown id give null.
        return optionId switch
        {
            "Redline" => ExportType.Redline,
            "TrackChanges" => ExportType.TrackChanges,
            "Original" => ExportType.Original,
            "Revised" => ExportType.Revised,
            "ChangedPages" => ExportType.ChangedPages,
            "SideBySide" => ExportType.SideBySide,
            "SideBySideSingleDocument" => ExportType.SideBySideSingleDocument,
            "OriginalWithHighlights" => ExportType.OriginalWithHighlights,
            "RevisedWithHighlights" => ExportType.RevisedWithHighlights,
            "ChangesReport" => ExportType.ChangesReport,
            "DeparturesTable" => ExportType.DeparturesTable,
            "AiReadyRedline" => ExportType.AiReadyRedline,
            _ => null
        };
    }

    /// <summary>
    /// Create AvailableFiles from BackgroundComparisonJob result files.
    /// </summary>
    private static FileGeneration.AvailableFiles? CreateAvailableFilesFromJob(BackgroundComparisonJob job)
    {
        // Assembles every input and output the generator might need, leaving absent ones null, and
        // treats empty strings in ResultFiles as absent. Side-by-side jobs whose result is a
        // SideBySidePdfComparisonResult take their inputs and PDFs from the comparison context;
        // every other job, including a side-by-side job with another result type, reads them from
        // ResultFiles.
        try
        {
            FilePath? originalFile = null;
            FilePath? revisedFile = null;
            
            // Get input DOCX files from ComparisonResult for proper format detection
            if (job.ComparisonType == BackgroundComparisonType.SideBySide && 
                job.ComparisonResult is SideBySidePdfComparisonResult sbsResult)
            {
                // For SBS, extract original DOCX files from ComparisonContext
                Log.Info($"Extracting file paths from SBS ComparisonResult for job {job.JobId}");
                
                // Input paths come from the resource paths of the context inputs; a missing input
                // leaves that side null rather than failing.
                var leftPath = sbsResult.Ctx.LeftInput?.ResourcePath;
                originalFile = leftPath != null ? new FilePath(leftPath) : null;
                
                var rightPath = sbsResult.Ctx.RightInput?.ResourcePath;
                revisedFile = rightPath != null ? new FilePath(rightPath) : null;
                
                Log.Info($"SBS original DOCX files - Original: {(originalFile != null ? "✅" : "❌")}, Revised: {(revisedFile != null ? "✅" : "❌")}");
            }
            else
            {
                // For regular comparisons, check ResultFiles
                if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.Original, out var originalFilePath) && !string.IsNullOrEmpty(originalFilePath))
                {
                    originalFile = new FilePath(originalFilePath);
                }
                
                if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.Revised, out var revisedFilePath) && !string.IsNullOrEmpty(revisedFilePath))
                {
                    revisedFile = new FilePath(revisedFilePath);
                }
            }
            
            // Get available output files from ResultFiles
            FilePath? redlineDocx = null;
            FilePath? redlinePptx = null;
            FilePath? redlineXlsx = null;
            FilePath? redlinePdf = null;
            FilePath? trackChanges = null;
            FilePath? sideBySidePdf = null;
            FilePath? summaryPage = null;
            
            // Redline, track-changes, side-by-side and summary outputs are read from ResultFiles
            // for every job type.
            if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlineDocx, out var redlineDocxPath) && !string.IsNullOrEmpty(redlineDocxPath))
            {
                redlineDocx = new FilePath(redlineDocxPath);
            }
            
            if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlinePptx, out var redlinePptxPath) && !string.IsNullOrEmpty(redlinePptxPath))
            {
                redlinePptx = new FilePath(redlinePptxPath);
            }
            
            if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlineXlsx, out var redlineXlsxPath) && !string.IsNullOrEmpty(redlineXlsxPath))
            {
                redlineXlsx = new FilePath(redlineXlsxPath);
            }
            
            if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.RedlinePdf, out var redlinePdfPath) && !string.IsNullOrEmpty(redlinePdfPath))
            {
                redlinePdf = new FilePath(redlinePdfPath);
            }
            
            if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.TrackChanges, out var trackChangesPath) && !string.IsNullOrEmpty(trackChangesPath))
            {
                trackChanges = new FilePath(trackChangesPath);
            }
            
            if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.SideBySide, out var sbsPdfPath) && !string.IsNullOrEmpty(sbsPdfPath))
            {
                sideBySidePdf = new FilePath(sbsPdfPath);
            }
            
            if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.SummaryPage, out var summaryPath) && !string.IsNullOrEmpty(summaryPath))
            {
                summaryPage = new FilePath(summaryPath);
            }
            
            // Parse JSON files from job for JSON-based exports
            FilePath? changesJson = null;
            FilePath? scrollmap = null;
            
            // For SBS comparisons, take the JSON files from the job
            if (job.ComparisonType == BackgroundComparisonType.SideBySide)
            {
                // Only side-by-side jobs get a scroll map; a missing changes or scroll-map path is
                // logged as a warning and left null.
                if (!string.IsNullOrEmpty(job.ChangesJsonPath))
                {
                    changesJson = new FilePath(job.ChangesJsonPath);
                    Log.Info($"SBS ChangesJson: ✅ {job.ChangesJsonPath}");
                }
                else
                {
                    Log.Warn($"SBS ChangesJson: ❌ Missing");
                }
                
                if (!string.IsNullOrEmpty(job.ScrollMapJsonPath))
                {
                    scrollmap = new FilePath(job.ScrollMapJsonPath);
                    Log.Info($"SBS Scrollmap: ✅ {job.ScrollMapJsonPath}");
                }
                else
                {
                    Log.Warn($"SBS Scrollmap: ❌ Missing");
                }
            }
            
            // Extract PDF paths for SBS comparisons from SideBySidePdfComparisonResult
            FilePath? originalPdf = null;
            FilePath? revisedPdf = null;
            
            if (job.ComparisonType == BackgroundComparisonType.SideBySide && 
                job.ComparisonResult is SideBySidePdfComparisonResult sbsPdfResult)
            {
                // For SBS, extract converted PDF files from the comparison context
                originalPdf = sbsPdfResult.Ctx.Left?.FilePath;
                // For side-by-side results the converted PDFs come from the context's Left and
                // Right entries, not from ResultFiles.
                revisedPdf = sbsPdfResult.Ctx.Right?.FilePath;
                
                Log.Info($"SBS converted PDF files - OriginalPdf: {(originalPdf != null ? "✅" : "❌")}, RevisedPdf: {(revisedPdf != null ? "✅" : "❌")}");
            }
            else
            {
                // For regular comparisons, check ResultFiles
                if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.OriginalPdf, out var originalPdfPath) && !string.IsNullOrEmpty(originalPdfPath))
                {
                    originalPdf = new FilePath(originalPdfPath);
                }
                
                if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.RevisedPdf, out var revisedPdfPath) && !string.IsNullOrEmpty(revisedPdfPath))
                {
                    revisedPdf = new FilePath(revisedPdfPath);
                }
            }
            
            // Extract standalone JSON paths from job metadata (used by ChangesReport exports)
            FilePath? changesJsonStandalone = !string.IsNullOrEmpty(job.ChangesJsonPath)
                ? new FilePath(job.ChangesJsonPath)
                : null;
            
            // The clauses JSON is taken from the job for every comparison type.
            FilePath? clausesJson = !string.IsNullOrEmpty(job.ClausesJsonPath)
                ? new FilePath(job.ClausesJsonPath)
                : null;
            
            // If ChangesJson was not set above, use the standalone one as fallback
            if (changesJson == null)
            {
                // For non-side-by-side jobs this is where ChangesJson gets its value; in every
                // case it ends up built from job.ChangesJsonPath, the same path as ChangelistJson.
                changesJson = changesJsonStandalone;
            }
            
            return new FileGeneration.AvailableFiles
            {
                OriginalFile = originalFile,
                RevisedFile = revisedFile,
                OriginalPdf = originalPdf,
                RevisedPdf = revisedPdf,
                ChangesJson = changesJson,
                ChangelistJson = changesJsonStandalone, // Available for ChangesReport generation
                ClausesJson = clausesJson,        // Available for ChangesReport generation
                Scrollmap = scrollmap,
                RedlineDocx = redlineDocx,
                RedlinePptx = redlinePptx,
                RedlineXlsx = redlineXlsx,
                RedlinePdf = redlinePdf,
                TrackChanges = trackChanges,
                SideBySidePdf = sideBySidePdf,
                SummaryPage = summaryPage
            };
        }
        catch (Exception ex)
        {
            // Any exception yields null, which GenerateBackgroundExport reports as a failed
            // option.
            Log.Error($"Error creating AvailableFiles from job {job.JobId}: {ex.Message}", ex);
            return null;
        }
    }

    /// <summary>
    /// Create ComparisonMetadata from BackgroundComparisonJob.
    /// </summary>
    internal static FileGeneration.ComparisonMetadata? CreateComparisonMetadataFromJob(BackgroundComparisonJob job)
    {
        try
        {
            // Display names come from the result's context, not from job.ComparisonContext, which
            // the filename templates use.
            if (job.ComparisonResult == null)
            {
                return null;
            }

            var context = job.ComparisonResult.Ctx;
            
            // Display names drop the extension: for example a left input "Lease v2.docx" gives
            // OriginalDisplayName "Lease v2" with a default extension, while OriginalFileName
            // keeps the full name.
            return new FileGeneration.ComparisonMetadata
            {
                ComparisonId = context.Id,
                OriginalFileName = context.LeftInput.DisplayFileName,
                RevisedFileName = context.RightInput.DisplayFileName,
                OriginalDisplayName = new FileName(Path.GetFileNameWithoutExtension(context.LeftInput.DisplayFileName.ToString()), default(FileExtension)),
                RevisedDisplayName = new FileName(Path.GetFileNameWithoutExtension(context.RightInput.DisplayFileName.ToString()), default(FileExtension)),
                RedlineSettings = job.RedlineProfile?.RedlineMarkupScheme,
                ChangedPagesList = job.ChangedPagesList
            };
        }
        catch (Exception ex)
        {
            // An exception, such as a context without inputs, returns null instead of propagating.
            Log.Error($"Error creating ComparisonMetadata from job {job.JobId}: {ex.Message}", ex);
            return null;
        }
    }

    /// <summary>
    /// Create an appropriate filename for the export.
    /// </summary>
    private static FileName CreateExportFileName(BackgroundComparisonJob job, string optionId, string? customFileName, string? customExtension)
    {
        // Determine target extension first
        FileExtension targetExtension = DetermineFileExtension(customExtension, optionId);
        
        // If custom filename is provided (from multiple export UI), use it but with correct extension
        if (!string.IsNullOrEmpty(customFileName))
        {
            // A custom name keeps only its base: for example "Contract.pdf" with customExtension
            // "docx" becomes "Contract" plus the extension mapped from "docx", so the chosen
            // format always wins over the name's suffix.
            var baseName = Path.GetFileNameWithoutExtension(customFileName);
            return new FileName(baseName, targetExtension);
        }

        // Get the artifact identifier for this option
        var artifactId = GetArtifactIdFromOptionId(optionId);
        if (artifactId == null)
        {
            // Options with no artifact mapping land here, e.g. "SideBySideSingleDocument" becomes
            // "export-sidebysidesingledocument" with the default PDF extension.
            return new FileName($"export-{optionId.ToLowerInvariant()}", targetExtension);
        }

        // Get the expected filename from the generated artifact using ExportIdentifiers with proper format
        var templatedName = GetTemplatedExportNameFromIdentifier(job, artifactId.Value, targetExtension);
        if (!string.IsNullOrEmpty(templatedName))
        {
            // A templated name exists only for redline, track changes and side-by-side; its
            // extension is dropped and the target extension applied. Other mapped options, such as
            // ChangedPages, fall through to "export-changedpages".
            return new FileName(Path.GetFileNameWithoutExtension(templatedName), targetExtension);
        }

        // Fallback to basic filename
        return new FileName($"export-{optionId.ToLowerInvariant()}", targetExtension);
    }
    
    /// <summary>
    /// Determine the appropriate file extension based on user preference and option type.
    /// </summary>
    internal static FileExtension DetermineFileExtension(string? customExtension, string optionId)
    {
        // Map user preference to file extension - use ExporterUtils for consistency
        if (!string.IsNullOrEmpty(customExtension))
        {
            // A caller-supplied format overrides the per-option default; it is lowercased before
            // ExporterUtils maps it.
            return ExporterUtils.MapExportFormatToFileExtension(customExtension.ToLowerInvariant());
        }
        
        // Defaults by option: DOCX for the editable documents and the summary page, PDF for
        // page-based outputs, HTML for the two reports and ZipAi for AiReadyRedline; anything
        // unlisted, such as the highlight variants, gets PDF.
        return optionId switch
        {
            "Redline" => FileExtension.Docx, // Keep DOCX for redlines as they're typically shared
            "TrackChanges" => FileExtension.Docx, // Keep DOCX for track changes
            "Original" => FileExtension.Docx, // Keep original format  
            "Revised" => FileExtension.Docx, // Keep revised format
            
            // PDF-only options
            "ChangedPages" => FileExtension.Pdf,
            "SideBySide" => FileExtension.Pdf,
            
            // Special formats
            "ChangesReport" => FileExtension.HTML,
            "DeparturesTable" => FileExtension.HTML,
            "AiReadyRedline" => FileExtension.ZipAi,
            "SummaryPage" => FileExtension.Docx, // Keep DOCX for summary pages
            
            // Default to PDF
            _ => FileExtension.Pdf
        };
    }

    /// <summary>
    /// Get ArtifactIdentifiers from option ID string.
    /// </summary>
    private static ArtifactIdentifiers? GetArtifactIdFromOptionId(string optionId)
    {
        // "Redline" maps to RedlineDocx whatever format was requested; the templated-name lookup
        // treats the DOCX and PDF redline ids alike, so the format does not change the base name.
        return optionId switch
        {
            "Redline" => ArtifactIdentifiers.RedlineDocx,
            "TrackChanges" => ArtifactIdentifiers.TrackChanges,
            "Original" => ArtifactIdentifiers.Original,
            "Revised" => ArtifactIdentifiers.Revised,
            "ChangedPages" => ArtifactIdentifiers.ChangedPages,
            "SideBySide" => ArtifactIdentifiers.SideBySide,
            "ChangesReport" => ArtifactIdentifiers.ChangesReport,
            "DeparturesTable" => ArtifactIdentifiers.DeparturesTable,
            "AiReadyRedline" => ArtifactIdentifiers.AiReadyRedline,
            "SummaryPage" => ArtifactIdentifiers.SummaryPage,
            _ => null
        };
    }

    /// <summary>
    /// Get templated export name from ExportIdentifiers for the specific format requested.
    /// </summary>
    private static string? GetTemplatedExportNameFromIdentifier(BackgroundComparisonJob job, ArtifactIdentifiers identifier, FileExtension requestedExtension)
    {
        try
        {
            // Uses job.ComparisonContext, which can be null even when ComparisonResult is set;
            // then no templated name is produced and the caller falls back to the default naming.
            if (job.ComparisonContext == null)
            {
                return null;
            }

            // Map ArtifactIdentifiers to ExportIdentifiers for filename resolution
            ExportIdentifiers? exportIdentifier = identifier switch
            {
                ArtifactIdentifiers.TrackChanges => ExportIdentifiers.TrackChanges,
                ArtifactIdentifiers.SideBySide => ExportIdentifiers.SideBySide,
                ArtifactIdentifiers.RedlineDocx or ArtifactIdentifiers.RedlinePdf => ExportIdentifiers.Redline,
                _ => null
            };

            if (exportIdentifier == null)
            {
                return null;
            }

            // Log the profile being used for debugging
            if (job.RedlineProfile != null)
            {
                Log.Info($"Generating templated filename for {exportIdentifier} using profile '{job.RedlineProfile.Name}' with FilenameOutputFormat: '{job.RedlineProfile.FilenameOutputFormat ?? "(null)"}'");
            }

            // Each resolver builds the output name from the comparison context and may return
            // null, which is logged and turned into the fallback.
            FileName? resolvedName = exportIdentifier switch
            {
                ExportIdentifiers.Redline => ExportFileNameExtensions.ResolveRedlineOutputFileName(job.ComparisonContext),
                ExportIdentifiers.TrackChanges => ExportFileNameExtensions.ResolveTrackChangesOutputFileName(job.ComparisonContext),
                ExportIdentifiers.SideBySide => ExportFileNameExtensions.ResolveSbsOutputFileName(job.ComparisonContext),
                _ => null
            };

            if (resolvedName == null)
            {
                Log.Warn($"Failed to resolve templated filename for {exportIdentifier} - falling back to default naming");
                return null;
            }

            // Ensure the extension matches what was actually generated
            var finalFileName = resolvedName.WithExtension(requestedExtension).ToString();
            Log.Info($"Generated templated filename: {finalFileName}");
            return finalFileName;
        }
        catch (Exception exportEx)
        {
            Log.Error($"Failed to get templated export name for {identifier}: {exportEx.Message}", exportEx);
            return null;
        }
    }
    
    /// <summary>
    /// Generates summary page if needed for any of the selected export options.
    /// </summary>
    private async Task GenerateSummaryPageIfNeeded(BackgroundComparisonJob job, string[] optionIds, NewPagePosition summaryPagePosition, Dictionary<string, NewPagePosition>? summaryOverrides)
    {
        // Never throws; any failure leaves the job without a new SummaryPage entry and the exports
        // proceed without it.
        try
        {
            // Check if any export option requires a summary page
            bool needsSummaryPage = false;
            // The effective position starts as the batch-wide one and is replaced by the first
            // non-Skipped override in option order. For example a batch position of Skipped with
            // overrides {Redline: Skipped, ChangedPages: P} sets needsSummaryPage and uses P; with
            // no overrides and Skipped the method returns early.
            NewPagePosition effectivePosition = summaryPagePosition;
            
            // Generate when a summary page position is configured
            if (summaryPagePosition != NewPagePosition.Skipped)
            {
                needsSummaryPage = true;
            }
            
            // Check for option-specific overrides
            foreach (var optionId in optionIds)
            {
                if (summaryOverrides?.TryGetValue(optionId, out var pageOverride) == true && 
                    pageOverride != NewPagePosition.Skipped)
                {
                    needsSummaryPage = true;
                    effectivePosition = pageOverride;
                    break; // Use first explicit override
                }
            }

            if (!needsSummaryPage)
            {
                Log.Debug($"No summary page required for job {job.JobId}");
                return;
            }

            // Get the comparison context and response for summary generation
            PreprocessedComparisonContext? comparisonContext = null;
            DocxCompareResponse? docxCompareResponse = null;
            
            // Handle both full comparison results and export-optimized results
            if (job.ComparisonResult is DocxRedlineComparisonResult fullResult)
            {
                // Both the full and the export-optimised DOCX redline results carry a context and
                // a compare response; every other result type, including side-by-side, gets no
                // summary page.
                comparisonContext = fullResult.Ctx;
                docxCompareResponse = fullResult.Response;
                Log.Debug($"Processing summary page for full DocxRedlineComparisonResult");
            }
            else if (job.ComparisonResult is DocxRedlineExportComparisonResult exportResult)
            {
                comparisonContext = exportResult.Ctx;
                docxCompareResponse = exportResult.DocxCompareResponse;
                Log.Debug($"Processing summary page for DocxRedlineExportComparisonResult (export-optimized)");
            }
            else
            {
                Log.Debug($"Summary page only supported for DOCX redline comparisons, job {job.JobId} has type: {job.ComparisonResult?.GetType().Name}");
                return;
            }

            Log.Info($"Generating summary page for job {job.JobId} with position: {effectivePosition}");

            // Check if summary page already exists
            if (job.ResultFiles.TryGetValue(ArtifactIdentifiers.SummaryPage, out var existingSummaryPath) && 
                !string.IsNullOrEmpty(existingSummaryPath) && File.Exists(existingSummaryPath))
            {
                // An existing page is reused only if its file is still on disk, and it is reused
                // even when effectivePosition differs from the one it was made with; a path whose
                // file is gone is regenerated and overwritten.
                Log.Debug($"Summary page already exists for job {job.JobId}: {existingSummaryPath}");
                return;
            }

            // Get summary statistics and generate summary page
            var summaryStatistics = GetSummaryStatisticsForBackgroundJob(comparisonContext, docxCompareResponse);
            // Statistics may be null when the runner fails; Prepare still receives the context and
            // the effective position.
            var summaryPageFile = _additionalPagesComposer.Prepare(
                comparisonContext, 
                summaryStatistics, 
                effectivePosition
            );

            // Store the generated summary page path in job results
            if (summaryPageFile?.Path != null)
            {
                // Storing the path here is what lets CreateAvailableFilesFromJob pass SummaryPage
                // to the generator during the per-option exports that follow.
                job.ResultFiles[ArtifactIdentifiers.SummaryPage] = summaryPageFile.Path.ToString();
                Log.Info($"Successfully generated summary page for job {job.JobId}: {LogSanitizer.LogFilePath(summaryPageFile.Path?.ToString())}");
            }
            else
            {
                Log.Warn($"Failed to generate summary page for job {job.JobId} - no summary data available");
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Error generating summary page for job {job.JobId}: {ex.Message}", ex);
            // Don't throw - summary page generation failure shouldn't break the entire export
        }
    }

    /// <summary>
    /// Gets summary statistics for background job processing from the comparison's revision file.
    /// </summary>
    private DocxComparisonSummary? GetSummaryStatisticsForBackgroundJob(
        PreprocessedComparisonContext ctx, 
        DocxCompareResponse response)
    {
        // The request is built outside the try, so a fault while reading the response or inputs
        // propagates to GenerateSummaryPageIfNeeded, whose catch logs it; only the runner call is
        // guarded here.
        var summaryRequest = new DocxComparisonSummaryStatsRequest(ctx.Id)
        {
            DocxRevisionFile = response.RevisionDocxFilePath,
            LeftFileDisplayName = ctx.LeftInput.DisplayFileName,
            RightFileDisplayName = ctx.RightInput.DisplayFileName,
        };

        try
        {
            // The runner call is synchronous; a failure gives null statistics rather than stopping
            // summary page generation.
            var summaryResponse = _runnersService.Run<DocxComparisonSummaryStatsResponse>(summaryRequest);
            return summaryResponse.SummaryStatistics;
        }
        catch (Exception ex)
        {
            Log.Warn($"Failed to get summary statistics for job {ctx.Id}: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Merges the job's summary page into the given document at the requested position.
    /// </summary>
    private FilePath? CreateMergedDocumentWithSummary(BackgroundComparisonJob job, FilePath mainFile, NewPagePosition position)
    {
        try
        {
            // Requires a SummaryPage entry in ResultFiles, as stored by
            // GenerateSummaryPageIfNeeded; without one the method returns null.
            if (!job.ResultFiles.TryGetValue(ArtifactIdentifiers.SummaryPage, out var summaryPath) || string.IsNullOrEmpty(summaryPath))
            {
                Log.Warn($"Summary page not available for merging in job {job.JobId}");
                return null;
            }

            Log.Info($"Creating merged document for job {job.JobId}: main={mainFile.Name}, summary={summaryPath}, position={position}");

            // Only a full DocxRedlineComparisonResult supplies its own comparison id; any other
            // result, including the export-optimised one, gets an id built from the job id, e.g.
            // "merged-42" for job 42.
            ComparisonId comparisonId = job.ComparisonResult is DocxRedlineComparisonResult redlineResult
                ? redlineResult.Ctx.Id
                : new ComparisonId($"merged-{job.JobId}");

            var summaryReport = new ExportAdditionalPagesComposer.SummaryReport(comparisonId, position, new FilePath(summaryPath));
            var outputName = mainFile.Name;
            // The merged output reuses the main file's name, and the single summary report tells
            // the composer where to insert the page.
            var mergedFile = _additionalPagesComposer.Run(mainFile, outputName, new[] { summaryReport });

            Log.Info($"Successfully created merged document for job {job.JobId}");
            return mergedFile.FilePath;
        }
        catch (Exception ex)
        {
            Log.Error($"Failed to create merged document with summary for job {job.JobId}: {ex.Message}", ex);
            return null;
        }
    }
    
    /// <summary>
    /// Determines if an exporter must be marshaled to the UI thread through the dispatcher.
    /// Exporters that return false handle their own marshaling and are called directly.
    /// </summary>
    private static bool RequiresUiThreadExecution(ExporterId exporterId)
    {
        // Eight exporter ids are called on the current thread; the email and listed integration
        // ids, and any id not listed, run through the dispatcher.
        return exporterId switch
        {
            // Exporters that handle their own marshaling
            ExporterId.SharePoint => false,
            ExporterId.Save => false,
            ExporterId.Worldox => false,
            ExporterId.QuickSave => false,
            ExporterId.Print => false,
            ExporterId.External => false,
            ExporterId.Viewer => false,
            ExporterId.CopyToClipboard => false,
            
            // Exporters called through the dispatcher
            ExporterId.Email => true,
            ExporterId.ImanageFile => true,
            ExporterId.ImanageOutputExporter => true,
            ExporterId.ImanageOutputWithRelatedExporter => true,
            ExporterId.NetDocumentsFile => true,
            ExporterId.NetDocumentsAttachment => true,
            ExporterId.NetDocumentsAttachmentToOlder => true,
            ExporterId.NetDocumentsAttachmentToNewer => true,
            ExporterId.Renvobex => true,
            ExporterId.Quaritra => true,
            
            // Default to UI thread
            _ => true
        };
    }
    
    /// <summary>
    /// Executes a single export action.
    /// </summary>
    private async Task<(bool success, string message, string? resultPath)> ExecuteExportAction(
        BackgroundComparisonJob job, 
        string categoryId, 
        string optionId,
        object? options = null)
    {
        // Single-option path: artifacts are ensured in their default format, the export is
        // generated with default naming, no summary page and no changes report, then handed to the
        // exporter directly on the current thread with null options.
        try
        {
            Log.Info($"ExecuteExportAction called - categoryId: {categoryId}, optionId: {optionId}, jobId: {job.JobId}");
            
            // Get the exporter directly
            var exporterId = MapCategoryIdToExporterId(categoryId);
            Log.Info($"Mapped category ID '{categoryId}' to ExporterId: {exporterId}");
            
            var exporter = _outputExporters.FirstOrDefault(e => e.Id == exporterId);
            Log.Info($"Exporter lookup result - Found: {exporter != null}, Type: {exporter?.GetType().Name}");
            
            if (exporter == null)
            {
                Log.Warn($"No exporter found for category ID: {categoryId} (mapped to {exporterId})");
                // Here the exporter is looked up before any artifact work, so a missing exporter
                // costs no generation.
                return (false, $"Export category '{categoryId}' not available", null);
            }
            
            // Handle different export options for comparison results
            if (Enum.TryParse<ExportIdentifiers>(optionId, out var exportIdentifier))
            {
                // Standard comparison exports - first ensure artifacts exist, then generate export target
                await _artifactCoordinator.EnsureArtifactsForExport(job, exportIdentifier);
                var exportTarget = await GenerateBackgroundExport(
                    job,
                    optionId,
                    null,
                    null,
                    NewPagePosition.Skipped,
                    new Dictionary<string, NewPagePosition>(),
                    new Dictionary<string, NewPagePosition>(),
                    new Dictionary<string, string>());
                
                if (exportTarget == null)
                {
                    Log.Warn($"Failed to generate export for option {optionId} on job {job.JobId}");
                    return (false, "Failed to generate export", null);
                }
                
                var exportResult = exporter.Export(new[] { exportTarget }, null);
                // Only an explicit true counts as success, so a cancelled export (null) is
                // reported here as a failure, carrying the exporter's message.
                var success = exportResult.Success == true;
                
                Log.Info($"Export option {optionId} for job {job.JobId} completed: {success} - {exportResult.ResultMsg}");
                // The returned path is the generated source file, not a path reported by the
                // exporter.
                return (success, exportResult.ResultMsg, exportTarget.Source.ToString());
            }
            else
            {
                Log.Warn($"Unknown export option ID: {optionId}");
                return (false, $"Unknown export option: {optionId}", null);
            }
        }
        catch (Exception ex)
        {
            Log.Error($"Error executing export option {optionId} for job {job.JobId}: {ex.Message}", ex);
            // All exceptions, including those from ensuring artifacts, come back as a failed tuple
            // carrying the exception message.
            return (false, $"Export failed: {ex.Message}", null);
        }
    }
}
