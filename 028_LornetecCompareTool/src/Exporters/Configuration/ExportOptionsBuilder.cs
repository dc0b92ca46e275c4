/*
 * Builds the "next step" export categories (one per exporter, each with its output options) that
 * the user chooses from after a comparison, for four modes: viewer, combined departures, direct
 * and background job. Viewer, direct and background each derive an ExportCapabilities and an
 * ExportArtifacts, then share BuildCategories. BuildCategories picks one category builder from
 * CategoryBuilderRegistry, walks the exporters in target-action order, skips those the policy
 * blocks, and builds a category with one of three builder calls. It then trims or annotates
 * outputs based on which artifacts exist. Combined departures skips the registry and builds each
 * category directly with a single DeparturesTable output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Exporters.ChangesReport;
using Lornetec.CompareTool.Exporters.Configuration.CategoryBuilders;
using ElraVan.WebHost;
using Lornetec.Dms;
using log4net;

namespace Lornetec.CompareTool.Exporters.Configuration;

/// <summary>
/// Holds no per-call state beyond its two injected providers, so one instance can serve all four
/// Build entry points.
/// </summary>
public class ExportOptionsBuilder : IExportOptionsBuilder
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(ExportOptionsBuilder));

    /// <summary>
    /// Passed into every ExportCapabilities factory call, so capability decisions for all modes
    /// depend on this provider.
    /// </summary>
    private readonly IChangesReportProvider _changesReportProvider;
    /// <summary>
    /// Read afresh for each category, so a settings change between calls is reflected in the next
    /// build.
    /// </summary>
    private readonly IDesktopSettingsProvider _settingsProvider;

    /// <summary>
    /// Construction fails if the builder registry is inconsistent, because the validation exception
    /// is logged and then rethrown; no instance exists with an unvalidated registry.
    /// </summary>
    public ExportOptionsBuilder(
        IChangesReportProvider changesReportProvider,
        IDesktopSettingsProvider settingsProvider)
    {
        _changesReportProvider = changesReportProvider;
        _settingsProvider = settingsProvider;

        try
        {
            // Runs on every construction, not once per process, so each new instance repeats the
            // registry check.
            CategoryBuilderRegistry.ValidateRegistrations();
            Log.Info("Category builders validated successfully");
        }
        catch (Exception ex)
        {
            Log.Error($"Builder registry validation failed: {ex.Message}", ex);
            throw;
        }
    }

    /// <summary>
    /// Only the viewer path passes checkAvailability true, which lets BuildCategories use the
    /// viewer-context builder call and the viewer readiness pass instead of the background fallback
    /// pass.
    /// </summary>
    public IEnumerable<INextStepCategory> BuildForViewer(
        PreprocessedComparisonContext context,
        List<IOutputExporter> exporters,
        List<int> changedPages = null,
        HashSet<ExportType> disabledTypes = null,
        bool isWorkbook = false,
        bool isSlides = false,
        HashSet<ExportType> unavailableTypes = null,
        IComparisonResult comparisonResult = null,
        RedlineCompareWindowTempFilesSet redlineTempFiles = null)
    {
        // Any comparison type other than the three mapped values is treated as Redline.
        var output = GetComparisonOutput(context);
        var capabilities = ExportCapabilities.ForViewer(_changesReportProvider, output, isWorkbook, isSlides);

        // Artifacts come from the live comparison result, the changed pages and the redline temp
        // files; any of these may be null, as the parameters default to null.
        var artifacts = ExportArtifacts.FromComparison(comparisonResult, changedPages, context, redlineTempFiles);

        // Returns the materialised list from BuildCategories, so the work runs here and not when
        // the caller enumerates.
        return BuildCategories(
            exporters,
            capabilities,
            artifacts,
            disabledTypes,
            unavailableTypes,
            checkAvailability: true);
    }

    /// <summary>
    /// An iterator: nothing runs, including the policy checks and logging, until the caller
    /// enumerates the result, and every enumeration repeats the work and yields fresh category
    /// objects.
    /// </summary>
    public IEnumerable<INextStepCategory> BuildForCombinedDepartures(List<IOutputExporter> exporters)
    {
        // Sorting by OutputExporterTargetActionOrder gives the same exporter order as
        // BuildCategories, so departures and normal categories list exporters alike.
        foreach (var exporter in exporters.OrderBy(e => OutputExporterTargetActionOrder.GetOrder(e.Id)))
        {
            Log.Debug($"Processing exporter: {exporter.Id}");

            // Same accessibility gate as BuildCategories; a blocked exporter produces no category
            // at all rather than a disabled one.
            if (!NextStepsPolicyEvaluator.IsExporterAccessible(exporter.Id))
            {
                Log.Debug($"Skipping {exporter.Id} - not accessible");
                continue;
            }

            // Skip email/attachment exporters (not applicable for Departures)
            if (exporter.Id == ExporterId.Email
                || exporter.Id == ExporterId.TempFile)
            {
                Log.Debug($"Skipping {exporter.Id} - email/attachment exporter not applicable");
                continue;
            }

            // Docx is listed first and First() is used for both the default extension and the
            // file-name extension, so reordering this list changes the default format.
            var fileNameExtensions = new List<ENextStepOutputExtension>
            {
                ENextStepOutputExtension.Docx,
                ENextStepOutputExtension.Pdf,
            };

            // The Id "DeparturesTable" matches the ExportType name, so code that parses output ids
            // with Enum.TryParse sees it as ExportType.DeparturesTable.
            var outputOption = new NextStepOutputOption
            {
                Id = "DeparturesTable",
                Label = Culture.Export.OutputLabel_DeparturesTable,
                DefaultSelected = true,
                DefaultExtension = fileNameExtensions.First(),
                AvailableFileExtensions = fileNameExtensions,
                Group = ENextStepOutputGroup.Output,
                DefaultFileName =
                    ExportFileNameHelper.TrimFileNameForExporter(
                        "Combined Departures",
                        ExportFileNameHelper.GetExtensionString(fileNameExtensions.First()),
                        exporter),
                MaxFileNameLength = ExportFileNameHelper.GetMaxFileNameLength(exporter),
            };

            // Departures categories are never zipped by default and carry no config items, unlike
            // those made by the registry builders.
            yield return new NextStepCategory
            {
                Id = exporter.Id.ToString(),
                Label = exporter.Label,
                RibbonLabel = exporter.RibbonLabel,
                ActionLabel = exporter.ActionLabel,
                Icon = CategoryBuilderUtils.GetIcon(exporter),
                IsMultipleSelect = exporter.SupportsMultiple,
                IsIntegration = exporter.IsIntegrationExporter,
                DefaultZipped = false,
                Outputs = [
                    outputOption
                ],
                ConfigItems = [],
            };
        }
    }

    /// <summary>
    /// Direct mode has no comparison context, so capabilities are fixed to a Redline output that is
    /// neither a workbook nor slides.
    /// </summary>
    public IEnumerable<INextStepCategory> BuildForDirect(
        List<IOutputExporter> exporters,
        HashSet<ExportType> disabledTypes = null,
        HashSet<ExportType> unavailableTypes = null)
    {
        var capabilities = ExportCapabilities.ForDirect(_changesReportProvider, ComparisonOutput.Redline, false, false);

        // No artifacts in direct mode - just use empty
        var artifacts = ExportArtifacts.Empty();

        // checkAvailability false sends every built category through ApplyBackgroundFallbackLogic,
        // so outputs whose artifact checks fail against the empty artifact set are disabled or
        // removed.
        return BuildCategories(
            exporters,
            capabilities,
            artifacts,
            disabledTypes,
            unavailableTypes,
            checkAvailability: false);
    }

    /// <summary>
    /// Returns an empty sequence instead of throwing when the job cannot supply a result, so
    /// callers can iterate the value without a null check.
    /// </summary>
    public IEnumerable<INextStepCategory> BuildForBackground(
        BackgroundComparisonJob job,
        IEnumerable<IOutputExporter> exporters,
        IEnumerable<IComparisonEnhancementService> enhancementServices = null)
    {
        // Both conditions are needed: a completed job without a result, or a result on a job in
        // any other status, still yields nothing.
        if (job.Status != JobStatus.Completed || job.ComparisonResult == null)
        {
            Log.Warn($"Job {job.JobId} not completed or missing result");
            return Enumerable.Empty<INextStepCategory>();
        }

        // The job's own comparison type decides the output, and the Excel and PowerPoint flags
        // come from its context, not from artifact paths.
        var output = GetComparisonOutputFromJob(job);
        var isExcel = IsExcelJob(job);
        var isPowerPoint = IsPowerPointJob(job);

        var capabilities = ExportCapabilities.ForBackground(_changesReportProvider, output, isExcel, isPowerPoint);

        // Artifacts are built from the job plus any enhancement services; a null services argument
        // is passed through unchanged.
        var artifacts = ExportArtifacts.FromBackgroundJob(job, enhancementServices);

        // Defensive check - FromBackgroundJob should never return null
        if (artifacts == null)
        {
            Log.Error(
                $"ExportArtifacts.FromBackgroundJob returned null for job {job.JobId} - this should never happen");
            return Enumerable.Empty<INextStepCategory>();
        }

        // ToList materialises the exporter sequence once, because BuildCategories needs a List and
        // the caller may pass a lazy enumerable.
        return BuildCategories(
            exporters.ToList(),
            capabilities,
            artifacts,
            disabledTypes: null,
            unavailableTypes: null,
            checkAvailability: false,
            backgroundJob: job);
    }

    #region Private Methods

    /// <summary>
    /// Always returns a list, possibly empty, and never null; a failure to get a usable builder
    /// ends the whole call early with an empty list, while a failure for one exporter only drops
    /// that exporter.
    /// </summary>
    private List<INextStepCategory> BuildCategories(
        List<IOutputExporter> exporters,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        HashSet<ExportType> disabledTypes,
        HashSet<ExportType> unavailableTypes,
        bool checkAvailability,
        BackgroundComparisonJob backgroundJob = null)
    {
        var categories = new List<INextStepCategory>();
        // Used only in the log message when no builder is found.
        var outputType = capabilities.OutputType.ToComparisonOutputType();

        // Get builder via registry pattern (automatic discovery!)
        ICategoryBuilder builder;
        try
        {
            // Only InvalidOperationException is caught; any other exception from the registry
            // reaches the public caller.
            builder = CategoryBuilderRegistry.GetBuilder(capabilities);
        }
        catch (InvalidOperationException ex)
        {
            Log.Error($"Failed to get builder for output type {outputType}: {ex.Message}");
            return categories;
        }

        // Defensive validation - builders already validated during registration
        if (!builder.CanHandle(capabilities))
        {
            Log.Error($"Builder {builder.GetType().Name} cannot handle capabilities: " +
                     $"OutputType={capabilities.OutputType}, " +
                     $"IsWorkbook={capabilities.IsWorkbook}, " +
                     $"IsSlides={capabilities.IsSlides}");
            return categories;
        }

        foreach (var exporter in exporters.OrderBy(e => OutputExporterTargetActionOrder.GetOrder(e.Id)))
        {
            Log.Debug($"Processing exporter: {exporter.Id}");

            if (!NextStepsPolicyEvaluator.IsExporterAccessible(exporter.Id))
            {
                Log.Debug($"Skipping {exporter.Id} - not accessible");
                continue;
            }

            Log.Debug($"Exporter {exporter.Id} is accessible - building category...");

            INextStepCategory category;
            try
            {
                // Precedence is fixed: a background job always wins, then a viewer context when
                // checkAvailability is true, else the plain call; a viewer call whose artifacts
                // lack ViewerContext falls through to BuildCategory.
                if (backgroundJob != null)
                {
                    // Disabled and unavailable sets are passed as given; the background entry
                    // point passes null for both.
                    category = builder.BuildCategoryWithContext(
                        exporter,
                        capabilities,
                        artifacts,
                        _settingsProvider.SummaryPagePosition,
                        backgroundJob,
                        disabledTypes,
                        unavailableTypes,
                        _settingsProvider.IncludeChangedPagesFirstPage);
                }
                else if (checkAvailability && artifacts.ViewerContext != null)
                {
                    category = builder.BuildCategoryWithViewerContext(
                        exporter,
                        capabilities,
                        artifacts,
                        artifacts.ViewerContext,
                        _settingsProvider.SummaryPagePosition,
                        disabledTypes,
                        unavailableTypes,
                        _settingsProvider.IncludeChangedPagesFirstPage);
                }
                else
                {
                    category = builder.BuildCategory(
                        exporter,
                        capabilities,
                        artifacts,
                        _settingsProvider.SummaryPagePosition,
                        disabledTypes,
                        unavailableTypes,
                        _settingsProvider.IncludeChangedPagesFirstPage);
                }
            }
            catch (Exception ex)
            {
                // Catching here keeps one faulty exporter from stopping the loop, so the remaining
                // exporters still get categories.
                Log.Error($"Failed to build category for exporter {exporter.Id}: {ex.Message}", ex);
                continue;
            }

            // A null category is logged and left out, so the result never contains null entries.
            if (category != null)
            {
                // Apply availability logic based on mode:
                // 1. Viewer: ApplyViewerLogic checks viewer file readiness
                // 2. Direct/Background: ApplyBackgroundFallbackLogic checks which outputs can be generated
                //    and disables or removes the rest
                if (checkAvailability)
                {
                    ApplyViewerLogic(category, artifacts);
                }
                else
                {
                    ApplyBackgroundFallbackLogic(category, artifacts);
                }

                categories.Add(category);

                Log.Debug($"Added category for {exporter.Id} to final list");
            }
            else
            {
                Log.Warn($"Builder returned null category for exporter {exporter.Id}");
            }
        }

        Log.Info($"Generated {categories.Count} export categories");

        // Validate track changes restrictions (defense-in-depth)
        if (backgroundJob != null &&
            backgroundJob.ComparisonType == BackgroundComparisonType.TrackChanges)
        {
            ValidateTrackChangesExports(categories, backgroundJob.JobId);
        }

        return categories;
    }

    /// <summary>
    /// Known values map to themselves and anything else falls back to Redline, so new
    /// ComparisonOutput values silently become Redline here until they are added.
    /// </summary>
    private static ComparisonOutput GetComparisonOutput(PreprocessedComparisonContext context)
    {
        return context.Settings.Descriptor.ComparisonType switch
        {
            ComparisonOutput.Lornetec => ComparisonOutput.Lornetec,
            ComparisonOutput.Redline => ComparisonOutput.Redline,
            ComparisonOutput.TrackChangesWord => ComparisonOutput.TrackChangesWord,
            _ => ComparisonOutput.Redline,
        };
    }

    /// <summary>
    /// SideBySide maps to the Lornetec output, TrackChanges to TrackChangesWord, and any other
    /// value, including an unset one, to Redline.
    /// </summary>
    private static ComparisonOutput GetComparisonOutputFromJob(BackgroundComparisonJob job)
    {
        // If the job was created before the ComparisonType was explicitly set,
        // we need a reasonable fallback. Modern background jobs should always
        // have this set, so this is just a defensive fallback.
        return job.ComparisonType switch
        {
            BackgroundComparisonType.SideBySide => ComparisonOutput.Lornetec,
            BackgroundComparisonType.Redline => ComparisonOutput.Redline,
            BackgroundComparisonType.TrackChanges => ComparisonOutput.TrackChangesWord,
            _ => ComparisonOutput.Redline, // Default fallback
        };
    }

    /// <summary>
    /// A null context counts as not Excel, so such jobs get capabilities for a non-workbook
    /// comparison.
    /// </summary>
    private static bool IsExcelJob(BackgroundComparisonJob job)
    {
        // Use context type checking instead of artifact paths
        // This is more reliable since contexts are explicitly typed
        return job.ComparisonContext != null && job.ComparisonContext.IsExcelComparison();
    }

    /// <summary>
    /// Same null handling as IsExcelJob: no context means not PowerPoint.
    /// </summary>
    private static bool IsPowerPointJob(BackgroundComparisonJob job)
    {
        return job.ComparisonContext != null &&
               job.ComparisonContext.IsPowerPointComparison();
    }

    /// <summary>
    /// Leaves the category and its outputs unchanged; its only effect is a debug line for each
    /// output whose viewer artifacts are missing.
    /// </summary>
    private void ApplyViewerLogic(INextStepCategory category, ExportArtifacts artifacts)
    {
        if (category?.Outputs == null)
        {
            return;
        }

        foreach (var output in category.Outputs)
        {
            // Unparsable or unknown ids count as ready, so they produce no log line.
            if (!CanGenerateOutput(output, artifacts))
            {
                Log.Debug($"Viewer: {output.Id} not ready, will be disabled until artifacts available");
            }
        }

        Log.Debug($"Applied viewer file readiness logic to category {category.Id}");
    }

    /// <summary>
    /// Apply availability logic for background exports.
    /// Checks what artifacts fileset has for ALL outputs, and handles what can't be generated.
    ///
    /// IMPORTANT: This method cannot access viewer files (which may be deleted after copying to background).
    /// Only checks whether background job artifacts exist for each output type.
    ///
    /// Special handling:
    /// - ChangesReport, DeparturesTable: disabled with a message pointing to the viewer
    /// - Other outputs that can't be generated: removed
    /// - Outputs that can be generated: left unchanged
    /// </summary>
    private void ApplyBackgroundFallbackLogic(INextStepCategory category, ExportArtifacts artifacts)
    {
        // Categories without an output list pass through untouched and are still added by the
        // caller.
        if (category?.Outputs == null)
        {
            return;
        }

        var outputsToRemove = new List<INextStepOutputItem>();
        // These two types are kept but disabled rather than removed, since
        // CanGenerateOutputInBackground always reports them as not generatable in this mode.
        var notImplementedTypes = new HashSet<ExportType> { ExportType.ChangesReport, ExportType.DeparturesTable };

        foreach (var output in category.Outputs)
        {
            var canGenerate = CanGenerateOutputInBackground(output, artifacts);

            if (!canGenerate)
            {
                // Can't generate - DISABLE not-implemented outputs, remove the others
                if (Enum.TryParse<ExportType>(output.Id, out var exportType) &&
                    notImplementedTypes.Contains(exportType))
                {
                    try
                    {
                        // Only the concrete NextStepOutputOption type exposes the Disabled flag;
                        // any other item type keeps its normal state and stays in the list.
                        if (output is NextStepOutputOption option)
                        {
                            option.Disabled = true;  // Tells UI that item is disabled
                            option.DisabledMessage = "Not available in background. Open in viewer to use.";
                        }
                        else
                        {
                            Log.Warn($"Could not set Disabled on {output.Id} (unexpected item type)");
                        }
                    }
                    catch (Exception ex)
                    {
                        // If setting the flags throws, the output is removed instead, so the user
                        // never sees an item that is enabled but cannot be generated.
                        Log.Error($"Failed to set disabled tooltip for {output.Id}: {ex.Message}", ex);
                        // Fall back to removal if we can't set the disabled tooltip
                        outputsToRemove.Add(output);
                    }
                }
                else
                {
                    // Other unavailable outputs should be removed (not applicable in background mode)
                    outputsToRemove.Add(output);
                }
            }
        }

        // Remove outputs with null checks
        if (category.Outputs != null)
        {
            // Removal happens after the scan because changing Outputs while the foreach above
            // enumerates it would invalidate that enumeration.
            foreach (var output in outputsToRemove)
            {
                category.Outputs.Remove(output);
            }
        }
    }

    /// <summary>
    /// Check if an output can be generated based on viewer files only (no debug files).
    /// Used for viewer mode to disable outputs before user clicks Next Step.
    /// </summary>
    private bool CanGenerateOutput(INextStepOutputItem output, ExportArtifacts artifacts)
    {
        // Each known type maps to one artifact flag; TrackChanges and DeparturesTable are method
        // calls on the artifacts rather than properties.
        if (Enum.TryParse<ExportType>(output.Id, out var exportType))
        {
            return exportType switch
            {
                ExportType.Redline => artifacts.HasRedlineArtifacts,
                ExportType.ChangedPages => artifacts.HasChangedPagesArtifacts,
                ExportType.TrackChanges => artifacts.HasTrackChangesArtifacts(),
                ExportType.SideBySide => artifacts.HasSideBySideArtifacts,
                ExportType.ChangesReport => artifacts.HasChangesReportArtifacts,
                ExportType.DeparturesTable => artifacts.HasDeparturesTableArtifacts(),
                ExportType.Original => artifacts.HasOriginalFile,
                ExportType.Revised => artifacts.HasRevisedFile,
                _ => true, // Unknown type, allow
            };
        }

        // If we can't parse the ID, assume it's available (fail open)
        Log.Warn($"Could not parse output ID '{output.Id}' as ExportType, assuming ready");
        return true;
    }

    /// <summary>
    /// Check if an output can be generated in a background job context.
    /// Uses background job artifacts only (not viewer files).
    /// Different from CanGenerateOutput which checks viewer files.
    /// </summary>
    private static bool CanGenerateOutputInBackground(INextStepOutputItem output, ExportArtifacts artifacts)
    {
        // The four rendered outputs are always reported as generatable here, while Original and
        // Revised depend on whether the job kept those files.
        if (Enum.TryParse<ExportType>(output.Id, out var exportType))
        {
            return exportType switch
            {
                ExportType.Redline => true,
                ExportType.ChangedPages => true,
                ExportType.TrackChanges => true,
                ExportType.SideBySide => true,
                ExportType.Original => artifacts.HasOriginalFile,  // Need Original File from background
                ExportType.Revised => artifacts.HasRevisedFile,   // Need Revised File from background
                ExportType.ChangesReport => false,  // Not applicable in background mode
                ExportType.DeparturesTable => false,  // Not applicable in background mode
                _ => true,  // Unknown type, allow
            };
        }

        // If we can't parse the ID, assume it's available (fail open)
        Log.Warn($"Could not parse output ID '{output.Id}' as ExportType, assuming can generate");
        return true;
    }

    /// <summary>
    /// Validates that track changes jobs only have text exports in correct order.
    /// Defense-in-depth: logs errors if disallowed exports found.
    /// </summary>
    private static void ValidateTrackChangesExports(
        List<INextStepCategory> categories,
        string jobId)
    {
        // Every other output type listed here counts as a violation; types outside this set and
        // TrackChanges itself pass silently.
        var disallowedTypes = new HashSet<ExportType>
        {
            ExportType.SideBySide,
            ExportType.SideBySideSingleDocument,
            ExportType.OriginalWithHighlights,
            ExportType.RevisedWithHighlights,
            ExportType.Redline,
            ExportType.ChangedPages,
            ExportType.ChangesReport,
            ExportType.DeparturesTable
        };

        var violations = new List<string>();
        // Incremented per output but not used in either report below.
        var totalOutputs = 0;
        var trackChangesCount = 0;

        // Check all categories for disallowed exports
        foreach (var category in categories)
        {
            if (category.Outputs != null)
            {
                foreach (var output in category.Outputs)
                {
                    totalOutputs++;

                    // Output ids that do not parse as ExportType are neither counted nor flagged.
                    if (Enum.TryParse<ExportType>(output.Id, out var exportType))
                    {
                        if (exportType == ExportType.TrackChanges)
                        {
                            trackChangesCount++;
                        }
                        else if (disallowedTypes.Contains(exportType))
                        {
                            // Each violation is logged on its own and also collected for the
                            // summary below, so a bad job produces one error per output plus one
                            // combined error.
                            violations.Add($"{exportType} in category '{category.Label}'");
                            Log.Error($"Track changes job {jobId} contains disallowed output '{exportType}' " +
                                     $"in category '{category.Label}'");
                        }
                    }
                }
            }
        }

        // Report validation results
        if (violations.Any())
        {
            var violationList = string.Join(", ", violations);
            Log.Error($"Track changes job {jobId} validation FAILED: {violationList}");
        }
        else if (trackChangesCount == 0)
        {
            Log.Warn($"Track changes job {jobId} has no TrackChanges outputs");
        }
    }

    #endregion
}
