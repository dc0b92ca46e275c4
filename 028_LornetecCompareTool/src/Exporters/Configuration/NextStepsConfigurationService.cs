using Lornetec.CompareRunner;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.BackgroundWorker.JobManagement.Enhancement;
using Lornetec.CompareTool.CompareSelector;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Exporters.ChangesReport;
using Lornetec.CompareTool.Exporters.Configuration.CategoryBuilders;
using ElraVan.WebHost;
using Lornetec.Dms;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.CompareTool.Exporters.Configuration
{
    /// <summary>
    /// Centralized configuration service that generates Next Steps categories and outputs
    /// for viewer, direct, and background comparison modes.
    /// Delegates to specialized category builders.
    /// </summary>
    public class NextStepsConfigurationService : INextStepsConfigurationService
    {
        private static readonly log4net.ILog _log = log4net.LogManager.GetLogger(typeof(NextStepsConfigurationService));
        private readonly IChangesReportProvider _changesReportProvider;
        private readonly IDesktopSettingsProvider _settingsProvider;

        public NextStepsConfigurationService(
            IChangesReportProvider changesReportProvider,
            IDesktopSettingsProvider settingsProvider)
        {
            _changesReportProvider = changesReportProvider;
            _settingsProvider = settingsProvider;

            // Validate builder registrations at startup
            try
            {
                CategoryBuilderRegistry.ValidateRegistrations();
                _log.Info("Category builders validated successfully");
            }
            catch (Exception ex)
            {
                _log.Error($"Builder registry validation failed: {ex.Message}", ex);
                throw; // Fail fast - this is a developer error that must be fixed
            }
        }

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
            // Determine comparison type
            var comparisonOutput = MapComparisonOutputType(context);

            // Detect if bulk comparison (affects export context and policy filtering)
            var isBulkComparison = IsBulkComparison(context);

            // Build capabilities object for build-time decisions
            var capabilities = ExportCapabilities.ForViewer(
                _changesReportProvider, 
                comparisonOutput, 
                isWorkbook, 
                isSlides);

            // Build artifacts snapshot from ComparisonResult + context (no dependency on capabilities)
            var artifacts = ExportArtifacts.FromComparison(comparisonResult, changedPages, context, redlineTempFiles);

            // Only the viewer path turns on bulk filtering, which also selects the viewer-context
            // build and the viewer readiness pass below.
            return BuildCategoriesFromCapabilities(exporters, capabilities, artifacts, disabledTypes, unavailableTypes,
                applyBulkFiltering: true);
        }

        public IEnumerable<INextStepCategory> BuildForDirect(
            List<IOutputExporter> exporters,
            HashSet<ExportType> disabledTypes = null,
            HashSet<ExportType> unavailableTypes = null)
        {
            // Build capabilities for direct mode (all features available)
            var capabilities = ExportCapabilities.ForDirect(
                _changesReportProvider, 
                ComparisonOutput.Redline, 
                false, 
                false);
            // Direct mode has no comparison yet, so every artifact check sees an empty snapshot;
            // Original and Revised fall out in the background pass for that reason.
            var artifacts = ExportArtifacts.Empty();

            return BuildCategoriesFromCapabilities(exporters, capabilities, artifacts, disabledTypes, unavailableTypes,
                applyBulkFiltering: false);
        }

        public IEnumerable<INextStepCategory> BuildForBackground(
            BackgroundComparisonJob job,
            IEnumerable<IOutputExporter> exporters,
            IEnumerable<IComparisonEnhancementService> enhancementServices = null)
        {
            // Only a completed job with a result can offer follow-up exports; any other state
            // yields an empty sequence rather than an exception, so callers can bind the result
            // directly.
            if (job.Status != JobStatus.Completed || job.ComparisonResult == null)
            {
                _log.Warn($"Job {job.JobId} not completed or missing result");
                return Enumerable.Empty<INextStepCategory>();
            }

            // Hydrate ExportCapabilities from job + ComparisonContext (single source of truth)
            var comparisonOutput = MapBackgroundComparisonOutputType(job);

            // A missing ComparisonContext counts as neither Excel nor PowerPoint, so such a job is
            // treated as a plain document comparison.
            var isWorkbook = IsExcelJob(job);
            var isSlides   = IsPowerPointJob(job);
            var isBulk     = IsBulkJob(job);

            var capabilities = ExportCapabilities.ForBackground(
                _changesReportProvider,
                comparisonOutput,
                isWorkbook,
                isSlides);

            // Artifacts for a background job come from the job itself plus any enhancement
            // services, not from the capabilities; a null here means no categories at all.
            var artifacts = ExportArtifacts.FromBackgroundJob(job, enhancementServices);
            if (artifacts == null)
            {
                _log.Error($"ExportArtifacts.FromBackgroundJob returned null for job {job.JobId} - this should never happen");
                return Enumerable.Empty<INextStepCategory>();
            }

            // Disabled and unavailable sets are never passed for background jobs, and bulk
            // filtering is off, so the builder sees only capabilities, artifacts and the job.
            return BuildCategoriesFromCapabilities(exporters.ToList(), capabilities, artifacts, null, null,
                applyBulkFiltering: false, backgroundJob: job);
        }

        private IEnumerable<INextStepCategory> BuildCategoriesFromCapabilities(
            List<IOutputExporter> exporters,
            ExportCapabilities capabilities,
            ExportArtifacts artifacts,
            HashSet<ExportType> disabledTypes,
            HashSet<ExportType> unavailableTypes,
            bool applyBulkFiltering,
            BackgroundComparisonJob? backgroundJob = null)
        {
            var categories = new List<INextStepCategory>();
            // Kept only for the log message if no builder can be found.
            var outputType = capabilities.OutputType.ToComparisonOutputType();
            
            // Get appropriate builder from registry
            ICategoryBuilder builder;
            try
            {
                builder = CategoryBuilderRegistry.GetBuilder(capabilities);
            }
            catch (InvalidOperationException ex)
            {
                _log.Error($"Failed to get builder for output type {outputType}: {ex.Message}");
                // A missing builder or one that rejects the capabilities yields an empty list
                // instead of throwing, so the dialog shows no next steps rather than failing.
                return categories;
            }
            
            // Validate builder can handle these capabilities
            if (!builder.CanHandle(capabilities))
            {
                _log.Error($"Builder {builder.GetType().Name} cannot handle capabilities: OutputType={capabilities.OutputType}, IsWorkbook={capabilities.IsWorkbook}, IsSlides={capabilities.IsSlides}");
                return categories;
            }

            // The summary-page settings are read once for all the categories built here.
            var summaryPagePosition = _settingsProvider.SummaryPagePosition;
            var includeChangedPagesFirstPage = _settingsProvider.IncludeChangedPagesFirstPage;

            // Exporters are sorted by a fixed action order keyed on their Id, so the category
            // order does not depend on the order the caller supplies.
            foreach (var exporter in exporters.OrderBy(e => OutputExporterTargetActionOrder.GetOrder(e.Id)))
            {
                _log.Debug($"Processing exporter: {exporter.Id}");

                // Permission filtering: Check if exporter is accessible to current user
                if (!NextStepsPolicyEvaluator.IsExporterAccessible(exporter.Id))
                {
                    _log.Debug($"Skipping {exporter.Id} - not accessible");
                    continue;
                }

                _log.Debug($"Exporter {exporter.Id} is accessible - building category...");

                // Build export context - determine which export path to use
                if (backgroundJob != null)
                {
                    ExportComparisonContext.ForBackground(backgroundJob, summaryPagePosition, includeChangedPagesFirstPage);
                }
                else if (applyBulkFiltering && artifacts.ViewerContext != null)
                {
                    ExportComparisonContext.ForViewer(artifacts.ViewerContext, summaryPagePosition, includeChangedPagesFirstPage);
                }
                else
                {
                    ExportComparisonContext.ForDirect(summaryPagePosition, includeChangedPagesFirstPage);
                }

                // Build category using appropriate builder
                INextStepCategory? category;
                // A failure in one exporter's builder skips only that category; the remaining
                // exporters are still processed.
                try
                {
                    if (backgroundJob != null)
                    {
                        category = builder.BuildCategoryWithContext(exporter, capabilities, artifacts, summaryPagePosition, backgroundJob, disabledTypes, unavailableTypes, includeChangedPagesFirstPage);
                    }
                    else if (applyBulkFiltering && artifacts.ViewerContext != null)
                    {
                        category = builder.BuildCategoryWithViewerContext(exporter, capabilities, artifacts, artifacts.ViewerContext, summaryPagePosition, disabledTypes, unavailableTypes, includeChangedPagesFirstPage);
                    }
                    else
                    {
                        category = builder.BuildCategory(exporter, capabilities, artifacts, summaryPagePosition, disabledTypes, unavailableTypes, includeChangedPagesFirstPage);
                    }
                }
                catch (Exception ex)
                {
                    _log.Error($"Failed to build category for exporter {exporter.Id}: {ex.Message}", ex);
                    continue;
                }

                if (category != null)
                {
                    // Apply file availability logic after the builder creates outputs
                    if (applyBulkFiltering)
                    {
                        ApplyViewerFileAvailabilityLogic(category, artifacts);
                    }
                    else
                    {
                        ApplyBackgroundFileAvailabilityLogic(category, artifacts);
                    }

                    categories.Add(category);
                    _log.Debug($"Added category for {exporter.Id} to final list");
                }
                else
                {
                    _log.Warn($"Builder returned null category for exporter {exporter.Id}");
                }
            }

            _log.Info($"Generated {categories.Count} export categories");

            // Validate track changes job defense in depth
            if (backgroundJob != null && backgroundJob.ComparisonType.GetValueOrDefault() == BackgroundComparisonType.TrackChanges)
            {
                ValidateTrackChangesJob(categories, backgroundJob.JobId);
            }

            return categories;
        }

        // ── Capability mapping ──

        private static Lornetec.CompareRunner.ComparisonOutput MapComparisonOutputType(PreprocessedComparisonContext context)
        {
            var descriptorType = context.Settings.Descriptor.ComparisonType;
            // Any comparison type outside the three known values falls back to Redline, which
            // picks the Redline builder.
            return descriptorType switch
            {
                Lornetec.CompareRunner.ComparisonOutput.Lornetec => Lornetec.CompareRunner.ComparisonOutput.Lornetec,
                Lornetec.CompareRunner.ComparisonOutput.Redline => Lornetec.CompareRunner.ComparisonOutput.Redline,
                Lornetec.CompareRunner.ComparisonOutput.TrackChangesWord => Lornetec.CompareRunner.ComparisonOutput.TrackChangesWord,
                _ => Lornetec.CompareRunner.ComparisonOutput.Redline
            };
        }

        private static Lornetec.CompareRunner.ComparisonOutput MapBackgroundComparisonOutputType(BackgroundComparisonJob job)
        {
            return job.ComparisonType switch
            {
                BackgroundComparisonType.SideBySide => Lornetec.CompareRunner.ComparisonOutput.Lornetec,
                BackgroundComparisonType.Redline => Lornetec.CompareRunner.ComparisonOutput.Redline,
                BackgroundComparisonType.TrackChanges => Lornetec.CompareRunner.ComparisonOutput.TrackChangesWord,
                _ => Lornetec.CompareRunner.ComparisonOutput.Redline
            };
        }

        private static bool IsExcelJob(BackgroundComparisonJob job)
        {
            if (job.ComparisonContext == null) return false;
            return Lornetec.CompareTool.ComparisonProgress.ComparisonContextExtensions.IsExcelComparison(job.ComparisonContext);
        }

        private static bool IsPowerPointJob(BackgroundComparisonJob job)
        {
            if (job.ComparisonContext == null) return false;
            return Lornetec.CompareTool.ComparisonProgress.ComparisonContextExtensions.IsPowerPointComparison(job.ComparisonContext);
        }

        private static bool IsBulkComparison(PreprocessedComparisonContext context)
        {
            return context.Settings?.BulkCompare ?? false;
        }

        /// <summary>
        /// The job argument is unused; background jobs are always treated as non-bulk.
        /// </summary>
        private static bool IsBulkJob(BackgroundComparisonJob job)
        {
            // Background jobs don't have bulk comparison concept
            return false;
        }

        // ── File-availability pass ──

        /// <summary>
        /// Logs which viewer output items are not yet ready.
        /// Called AFTER builder creates outputs.
        /// </summary>
        private static void ApplyViewerFileAvailabilityLogic(INextStepCategory category, ExportArtifacts artifacts)
        {
            if (category?.Outputs == null)
                return;

            // Nothing is changed here: an output that is not ready stays enabled and only a debug
            // line is written.
            foreach (var output in category.Outputs)
            {
                var isReady = CheckViewerFileReadiness(output, artifacts);
                if (!isReady)
                {
                    _log.Debug($"Viewer: {output.Id} not ready, will be disabled until artifacts available");
                }
            }

            _log.Debug($"Applied viewer file readiness logic to category {category.Id}");
        }

        /// <summary>
        /// Applies background file availability logic to set disabled state on output items.
        /// Called AFTER builder creates outputs.
        /// </summary>
        private static void ApplyBackgroundFileAvailabilityLogic(INextStepCategory category, ExportArtifacts artifacts)
        {
            if (category?.Outputs == null)
                return;

            // Collect outputs that can't be generated (using a copy to avoid modification during enumeration)
            var outputsToRemove = new List<INextStepOutputItem>();
            var unavailableOutputTypes = new HashSet<ExportType>
            {
                ExportType.ChangesReport,
                ExportType.DeparturesTable
            };

            foreach (var output in category.Outputs)
            {
                var canGenerate = CheckBackgroundCanGenerate(output, artifacts);
                if (!canGenerate)
                {
                    // Check if this output type is unavailable in background
                    if (Enum.TryParse<ExportType>(output.Id, out var exportType) &&
                        unavailableOutputTypes.Contains(exportType))
                    {
                        // Disable with helpful tooltip instead of removing
                        try
                        {
                            // Only the concrete NextStepOutputOption has settable Disabled state;
                            // other item types keep their current state and stay in the list.
                            if (output is NextStepOutputOption option)
                            {
                                option.Disabled = true;
                                option.DisabledMessage = "Not available in background. Open in viewer to use.";
                            }
                            else
                            {
                                _log.Warn($"Could not set Disabled on {output.Id} (unexpected item type)");
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.Error($"Failed to set disabled tooltip for {output.Id}: {ex.Message}", ex);
                            // Fallback: remove if setting tooltip fails
                            outputsToRemove.Add(output);
                        }
                    }
                    else
                    {
                        // Remove other unavailable outputs
                        outputsToRemove.Add(output);
                    }
                }
            }

            // Remove after enumeration completes to avoid collection modified exception
            foreach (var output in outputsToRemove)
            {
                category.Outputs.Remove(output);
            }
        }

        /// <summary>
        /// Checks if a viewer output item is ready (has required files available).
        /// </summary>
        private static bool CheckViewerFileReadiness(INextStepOutputItem output, ExportArtifacts artifacts)
        {
            // Output Ids that are not ExportType names are treated as ready, so custom outputs are
            // never hidden by this check.
            if (!Enum.TryParse<ExportType>(output.Id, out var exportType))
            {
                _log.Warn($"Could not parse output ID '{output.Id}' as ExportType, assuming ready");
                return true;
            }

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
                _ => true // Other exports are always ready
            };
        }

        /// <summary>
        /// Checks if a background output can be generated based on available files.
        /// </summary>
        private static bool CheckBackgroundCanGenerate(INextStepOutputItem output, ExportArtifacts artifacts)
        {
            if (!Enum.TryParse<ExportType>(output.Id, out var exportType))
            {
                _log.Warn($"Could not parse output ID '{output.Id}' as ExportType, assuming can generate");
                return true;
            }

            // Comparison outputs are assumed producible in the background; only source-file
            // exports depend on the files actually being present.
            return exportType switch
            {
                ExportType.Redline          => true,
                ExportType.ChangedPages     => true,
                ExportType.TrackChanges     => true,
                ExportType.SideBySide       => true,
                ExportType.Original         => artifacts.HasOriginalFile,
                ExportType.Revised          => artifacts.HasRevisedFile,
                ExportType.ChangesReport    => false, // Not available without ComparisonData
                ExportType.DeparturesTable  => false, // Not available without ComparisonData
                _ => true
            };
        }

        // ── Validation ──

        /// <summary>
        /// Validates that track changes jobs only receive track-changes appropriate output types.
        /// Defense in depth to catch bugs where wrong output types are added to the response.
        /// </summary>
        private static void ValidateTrackChangesJob(List<INextStepCategory> categories, string jobId)
        {
            // Output types not allowed for track changes jobs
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
            int totalOutputs = 0;
            int trackChangesOutputs = 0;

            // Only logs violations; categories are returned unchanged even when disallowed outputs
            // are found.
            foreach (var category in categories)
            {
                if (category.Outputs != null)
                {
                    foreach (var output in category.Outputs)
                    {
                        totalOutputs++;

                        if (Enum.TryParse<ExportType>(output.Id, out var exportType))
                        {
                            // Count track changes outputs
                            if (exportType == ExportType.TrackChanges)
                            {
                                trackChangesOutputs++;
                            }
                            // Check for disallowed types
                            else if (disallowedTypes.Contains(exportType))
                            {
                                violations.Add($"{exportType} in category '{category.Label}'");
                                _log.Error($"Track changes job {jobId} contains disallowed output '{exportType}' in category '{category.Label}'");
                            }
                        }
                    }
                }
            }

            // A job with no TrackChanges output and no violations only produces a warning, for
            // example when every output was removed earlier.
            if (violations.Any())
            {
                var violationList = string.Join(", ", violations);
                _log.Error($"Track changes job {jobId} validation FAILED: {violationList}");
            }
            else if (trackChangesOutputs == 0)
            {
                _log.Warn($"Track changes job {jobId} has no TrackChanges outputs");
            }
        }
    }
}
