/*
 * Builds the export options shown for slide-based redline exporters, as one category of PowerPoint
 * outputs. Each of the three public build methods wraps its inputs in an ExportComparisonContext
 * for a background, direct or viewer comparison, then calls BuildCategoryInternal. That method
 * gathers the output options and config items into a NextStepCategory. The output options are
 * Redline, Changes Report, and the Original and Revised input files, each shaped by
 * policy-disabled types, the extensions the exporter supports, and the context. Default file names
 * come either from explicit input names or from FileNameStrategy, and are then trimmed to the
 * exporter's length limit. The only shared state is the static logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Lornetec.Culture;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareRunner;
using Lornetec.Dms;
using Lornetec.CompareTool.BackgroundWorker;
using ElraVan.WebHost;

namespace Lornetec.CompareTool.Exporters.Configuration.CategoryBuilders
{
    /// <summary>
    /// Category builder for PowerPoint (slides) output exporters.
    ///
    /// Handles PowerPoint exporters that:
    /// - Have OutputType = REDLINE
    /// - Have capabilities.IsSlides = true
    /// </summary>
    public sealed class SlidesCategoryBuilder : ICategoryBuilder
    {
        /// <summary>
        /// One logger is shared by every instance; it records warnings when an output is left out.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(SlidesCategoryBuilder));

        /// <inheritdoc/>
        public bool CanHandle(ExportCapabilities capabilities)
        {
            // Both conditions must hold, so a Redline exporter whose capabilities have IsSlides
            // false is not claimed by this builder.
            return capabilities.OutputType.ToComparisonOutputType() == ComparisonOutputType.Redline 
                   && capabilities.IsSlides;
        }

        /// <inheritdoc/>
        public INextStepCategory BuildCategory(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        NewPagePosition defaultSummaryPagePosition,
        HashSet<ExportType>? disabledTypes = null,
        HashSet<ExportType>? unavailableTypes = null,
        bool defaultIncludeChangedPagesFirstPage = false)
        {
            // Passes null for the background job, which makes BuildCategoryWithContext take the
            // direct branch; the null sits between the summary page position and disabledTypes in
            // the argument order.
            return this.BuildCategoryWithContext(exporter, capabilities, artifacts,
                defaultSummaryPagePosition, null, disabledTypes, unavailableTypes, defaultIncludeChangedPagesFirstPage);
        }

        /// <inheritdoc/>
        public INextStepCategory BuildCategoryWithContext(
            IOutputExporter exporter,
            ExportCapabilities capabilities,
            ExportArtifacts artifacts,
            NewPagePosition defaultSummaryPagePosition,
            BackgroundComparisonJob? backgroundJob = null,
            HashSet<ExportType>? disabledTypes = null,
            HashSet<ExportType>? unavailableTypes = null,
            bool defaultIncludeChangedPagesFirstPage = false)
        {
            // A non-null job selects the background context and anything else selects the direct
            // context; both carry the summary page position and the first-page default.
            var context = backgroundJob != null
                ? ExportComparisonContext.ForBackground(backgroundJob, defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage)
                : ExportComparisonContext.ForDirect(defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage);

            return BuildCategoryInternal(exporter, capabilities, artifacts, context, disabledTypes, unavailableTypes);
        }

        /// <inheritdoc/>
        public INextStepCategory BuildCategoryWithViewerContext(
            IOutputExporter exporter,
            ExportCapabilities capabilities,
            ExportArtifacts artifacts,
            PreprocessedComparisonContext viewerContext,
            NewPagePosition defaultSummaryPagePosition,
            HashSet<ExportType>? disabledTypes = null,
            HashSet<ExportType>? unavailableTypes = null,
            bool defaultIncludeChangedPagesFirstPage = false)
        {
            // The viewer path always builds a viewer context from the preprocessed comparison and
            // does not look at any background job.
            var context = ExportComparisonContext.ForViewer(viewerContext, defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage);
            return BuildCategoryInternal(exporter, capabilities, artifacts, context, disabledTypes, unavailableTypes);
        }

        private static NextStepCategory BuildCategoryInternal(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        ExportComparisonContext comparisonContext,
        HashSet<ExportType>? disabledTypes = null,
        HashSet<ExportType>? unavailableTypes = null)
        {
            // Outputs are listed in the order BuildOutputs adds them: Redline, Changes Report,
            // Original, Revised.
            var outputs = BuildOutputs(exporter, capabilities, artifacts, comparisonContext, disabledTypes, unavailableTypes).ToList();
            var configItems = BuildConfigItems(exporter, capabilities, artifacts, comparisonContext).ToList();

            // The category Id is the exporter Id as a string; DefaultZipped is fixed to false here
            // and the other flags copy the exporter's own values.
            return new NextStepCategory
            {
                Id = exporter.Id.ToString(),
                Label = exporter.Label,
                ActionLabel = exporter.ActionLabel,
                Icon = CategoryBuilderUtils.GetIcon(exporter),
                IsMultipleSelect = exporter.SupportsMultiple,
                IsIntegration = exporter.IsIntegrationExporter,
                DefaultZipped = false,
                InfoLink = CategoryBuilderUtils.GetHelpLink(exporter, capabilities),
                Outputs = outputs,
                ConfigItems = configItems
            };
        }

        private static List<INextStepOutputItem> BuildOutputs(
            IOutputExporter exporter,
            ExportCapabilities capabilities,
            ExportArtifacts artifacts,
            ExportComparisonContext comparisonContext,
            HashSet<ExportType>? disabledTypes,
            HashSet<ExportType>? unavailableTypes)
        {
            var outputs = new List<INextStepOutputItem>();

            // Redline - skip if Redline exports are actively disabled by policy
            if (NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.Redline, disabledTypes))
            {
                // PPTX is required for a Redline option, so an exporter that supports only PDF
                // gets no Redline entry and a warning is logged instead.
                if (SupportsExtension(exporter, ENextStepOutputExtension.Pptx))
                {
                var redlineExtensions = new List<ENextStepOutputExtension>();
                redlineExtensions.Add(ENextStepOutputExtension.Pptx);

                if (SupportsExtension(exporter, ENextStepOutputExtension.Pdf))
                {
                    redlineExtensions.Add(ENextStepOutputExtension.Pdf);
                }

                // PPTX stays the default even when PDF is also offered; the available list is PPTX
                // first, then PDF.
                var redlineDefaultExtension = ENextStepOutputExtension.Pptx;

                var redlineOption = CreateOutputOption(
                    exportType: ExportType.Redline,
                    label: Culture.Shared.Redline,
                    availableExtensions: redlineExtensions,
                    defaultExtension: redlineDefaultExtension,
                    group: ENextStepOutputGroup.Output,
                    comparisonContext: comparisonContext,
                    exporter: exporter
                );
                outputs.Add(redlineOption);
                }
                else
                {
                    Log.Warn($"Exporter {exporter.Id} does not support PPTX extension");
                }
            }
            else
            {
                Log.Warn("Redline export type not accessible");
            }

            // Changes Report - skip if Changes Report exports are actively disabled by policy
            if (NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.ChangesReport, disabledTypes))
            {
                // When the capabilities lack Changes Report support, the option is still listed
                // but disabled and shows the requires-viewer tooltip; otherwise disabledMessage
                // stays null.
                var requiresViewer = !capabilities.SupportsChangesReport;
                var disabledMessage = requiresViewer
                    ? Culture.Export.ChangesReport_RequiresViewer_Tooltip
                    : null;

                // The first extension added becomes the default, so PDF is preferred over DOCX;
                // for example, an exporter supporting both defaults to PDF.
                var changesReportExtensions = new List<ENextStepOutputExtension>();
                if (SupportsExtension(exporter, ENextStepOutputExtension.Pdf))
                {
                    changesReportExtensions.Add(ENextStepOutputExtension.Pdf);
                }
                if (SupportsExtension(exporter, ENextStepOutputExtension.Docx))
                {
                    changesReportExtensions.Add(ENextStepOutputExtension.Docx);
                }
                if (SupportsExtension(exporter, ENextStepOutputExtension.Pdf))
                {
                    changesReportExtensions.Add(ENextStepOutputExtension.Pdf);
                }

                // Viewer exporter uses ERedlineImageViewer extension for in-app Change Report generation
                if (exporter.Id == ExporterId.Viewer && comparisonContext.IsViewer)
                {
                    // PNG is added last, so it becomes the default only when the exporter supports
                    // neither PDF nor DOCX.
                    changesReportExtensions.Add(ENextStepOutputExtension.Png);
                }

                // With no usable extension, no Changes Report option is added and no warning is
                // logged.
                if (changesReportExtensions.Count > 0)
                {
                    // The Changes Report gets its own content settings, derived from the
                    // comparison context, as per-option config items.
                    var changesReportConfigItems = CategoryBuilderUtils.GetChangesReportContentsConfigItems(comparisonContext);

                    var changesReportOption = CreateOutputOption(
                        exportType: ExportType.ChangesReport,
                        label: Culture.Export.OutputLabel_ChangesReport,
                        availableExtensions: changesReportExtensions,
                        defaultExtension: changesReportExtensions[0],
                        group: ENextStepOutputGroup.Output,
                        comparisonContext: comparisonContext,
                        exporter: exporter,
                        configItems: changesReportConfigItems,
                        disabled: requiresViewer,
                        disabledMessage: disabledMessage
                    );

                    outputs.Add(changesReportOption);
                }
            }

            // Original and Revised (input files) - skip if any export type is actively disabled by policy,
            // and also skip if neither PPTX nor PDF extensions are available.
            if (ShouldAddInputFiles(exporter.Id))
            {
                // Original and Revised are offered only as a pair, so a policy that blocks either
                // one drops both.
                if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.Original, disabledTypes) ||
                    !NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.Revised, disabledTypes))
                {
                    Log.Warn("Input file export types not accessible");
                }
                else
                {
                    // Only PPTX and PDF are considered for the input files, in that order.
                    var supportedExtensions = GetSupportedExtensionsForInputFiles(exporter, capabilities);
                    if (supportedExtensions.Count == 0)
                    {
                        Log.Warn("No supported extensions for input files");
                    }
                    else
                    {
                        // These names are passed as explicit file names, so CreateOutputOption
                        // never calls GetFileName for the input-file options.
                        var (leftFileName, rightFileName) = GetInputFileNames(comparisonContext);
                        // The original and revised sides each get their own extension list from
                        // the DMS link helper, and the first entry of each list is used as that
                        // option's default.
                        var (originalProviderFilenames, modifiedProviderFilenames) =
                            CategoryBuilderUtils.GetDmsLinkExtensions(comparisonContext, exporter, supportedExtensions);

                        var originalOption = CreateOutputOption(
                            exportType: ExportType.Original,
                            label: Culture.Export.OutputLabel_OriginalFile,
                            availableExtensions: originalProviderFilenames,
                            defaultExtension: originalProviderFilenames[0],
                            group: ENextStepOutputGroup.Input,
                            comparisonContext: comparisonContext,
                            exporter: exporter,
                            explicitFileName: leftFileName
                        );

                        outputs.Add(originalOption);

                        var modifiedOption = CreateOutputOption(
                            exportType: ExportType.Revised,
                            label: Culture.Export.OutputLabel_ModifiedFile,
                            availableExtensions: modifiedProviderFilenames,
                            defaultExtension: modifiedProviderFilenames[0],
                            group: ENextStepOutputGroup.Input,
                            comparisonContext: comparisonContext,
                            exporter: exporter,
                            explicitFileName: rightFileName
                        );

                        outputs.Add(modifiedOption);
                    }
                }
            }

            return outputs;
        }

        private static IEnumerable<INextStepOutputConfigItem> BuildConfigItems(
            IOutputExporter exporter,
            ExportCapabilities capabilities,
            ExportArtifacts artifacts,
            ExportComparisonContext comparisonContext)
        {
            yield break;
        }

        private static List<ENextStepOutputExtension> GetSupportedExtensionsForInputFiles(
            IOutputExporter exporter,
            ExportCapabilities capabilities)
        {
            var inputExtensions = new List<ENextStepOutputExtension>();
            // Filters the exporter's resolved extensions down to PPTX and PDF in a fixed order,
            // whatever order the resolver returns them in.
            var all = ExporterExtensionResolver.GetSupportedExtensions(exporter);

            if (all.Contains(ENextStepOutputExtension.Pptx))
            {
                inputExtensions.Add(ENextStepOutputExtension.Pptx);
            }

            if (all.Contains(ENextStepOutputExtension.Pdf))
            {
                inputExtensions.Add(ENextStepOutputExtension.Pdf);
            }

            return inputExtensions;
        }

        private static (string leftFileName, string rightFileName) GetInputFileNames(
            ExportComparisonContext comparisonContext)
        {
            // The background branch needs a job that carries a ComparisonContext; without one,
            // control falls through to the viewer check and then to the fixed names.
            if (comparisonContext.IsBackground)
            {
                // Background: Use displayFileName from background job
                if (comparisonContext.BackgroundJob?.ComparisonContext != null)
                {
                    var ctx = comparisonContext.BackgroundJob.ComparisonContext;

                    // A missing input, display name or stem falls back to "presentation1" on the
                    // left and "presentation2" on the right.
                    var left = ctx.LeftInput?.DisplayFileName?.WithoutExt ?? "presentation1";
                    var right = ctx.RightInput?.DisplayFileName?.WithoutExt ?? "presentation2";

                    // Identical names would give two options the same file name, so suffixes are
                    // added; for example, "Q3 deck" on both sides becomes "Q3 deck - original" and
                    // "Q3 deck - modified".
                    if (left == right)
                    {
                        left = left + " - original";
                        right = right + " - modified";
                    }

                    return (left, right);
                }
            }
            if (comparisonContext.IsViewer)
            {
                // Viewer: Use file names from ComparisonInput
                if (comparisonContext.ViewerContext != null)
                {
                    // Uses the same fallbacks as the background branch, but reads the inputs from
                    // the viewer's preprocessed context.
                    var left = comparisonContext.ViewerContext.LeftInput?.DisplayFileName?.WithoutExt ?? "presentation1";
                    var right = comparisonContext.ViewerContext.RightInput?.DisplayFileName?.WithoutExt ?? "presentation2";

                    if (left == right)
                    {
                        left = left + " - original";
                        right = right + " - modified";
                    }

                    return (left, right);
                }
            }
            // Direct comparison: Use hardcoded values
            return ("presentation1", "presentation2");
        }

        private static NextStepOutputOption CreateOutputOption(
            ExportType exportType,
            string label,
            List<ENextStepOutputExtension> availableExtensions,
            ENextStepOutputExtension defaultExtension,
            ENextStepOutputGroup group,
            ExportComparisonContext comparisonContext,
            IOutputExporter exporter,
            List<INextStepOutputConfigItem>? configItems = null,
            string? explicitFileName = null,
            bool disabled = false,
            string? disabledMessage = null)
        {
            // An explicit name wins; in this class only the Redline and Changes Report options
            // reach GetFileName.
            var fileName = explicitFileName;
            if (fileName == null)
            {
                // Generate filename based on context
                fileName = GetFileName(defaultExtension, exportType, comparisonContext);
            }

            // Calculate max and trim filename for provider limits
            var providerLimit = ExportFileNameHelper.GetMaxFileNameLength(exporter);
            // The extension string comes from the default extension, so trimming allows room for
            // that extension specifically.
            var extensionString = ExportFileNameHelper.GetExtensionString(defaultExtension);
            // The trimmed name becomes DefaultFileName, and the exporter's limit is also exposed
            // as MaxFileNameLength so later edits can be checked against it.
            var finalFileName = ExportFileNameHelper.TrimFileNameForExporter(fileName, extensionString, exporter);

            // Every option built here starts selected; a null configItems becomes an empty list,
            // so ConfigItems is never null on the result.
            var option = new NextStepOutputOption
            {
                Id = exportType.ToString(),
                Label = label,
                DefaultExtension = defaultExtension,
                AvailableFileExtensions = availableExtensions,
                Group = group,
                DefaultSelected = true,
                Disabled = disabled,
                DisabledMessage = disabledMessage,
                DefaultFileName = finalFileName,
                ConfigItems = configItems ?? new List<INextStepOutputConfigItem>(),
                MaxFileNameLength = providerLimit,
            };

            return option;
        }

        private static string GetFileName(
            ENextStepOutputExtension extension,
            ExportType exportType,
            ExportComparisonContext comparisonContext)
        {
            // Each branch needs both its context flag and its matching object; a flag without its
            // object drops through to the default filename, built from the extension and export
            // type alone.
            if (comparisonContext.IsBackground && comparisonContext.BackgroundJob != null)
            {
                return FileNameStrategy.GenerateForBackground(comparisonContext.BackgroundJob, exportType, extension);
            }
            else if (comparisonContext.IsViewer && comparisonContext.ViewerContext != null)
            {
                return FileNameStrategy.GenerateForViewer(comparisonContext.ViewerContext, exportType, extension);
            }
            else
            {
                return FileNameStrategy.GenerateDefaultFilename(extension, exportType);
            }
        }

        private static bool SupportsExtension(IOutputExporter exporter, ENextStepOutputExtension extension)
        {
            // Resolves the exporter's extensions again on every call; nothing is cached in this
            // class.
            return ExporterExtensionResolver.GetSupportedExtensions(exporter).Contains(extension);
        }

        private static bool ShouldAddInputFiles(ExporterId exporterId)
        {
            // Only the Office, FileMgmt and Viewer exporters get the Original and Revised
            // input-file options.
            return exporterId == ExporterId.Office ||
                   exporterId == ExporterId.FileMgmt ||
                   exporterId == ExporterId.Viewer;
        }
    }
}
