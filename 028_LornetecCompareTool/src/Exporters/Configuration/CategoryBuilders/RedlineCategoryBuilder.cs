using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.ComparisonProgress;
using Lornetec.Culture;
using ElraVan.WebHost;
using Lornetec.Dms;

namespace Lornetec.CompareTool.Exporters.Configuration.CategoryBuilders;

/// <summary>
/// Builds a NextStepCategory object for a redline output from an exporter.
/// Handles redline, changed pages only, and original/modified file downloads.
/// </summary>
public sealed class RedlineCategoryBuilder : ICategoryBuilder
{
    private static readonly ILog _log = LogManager.GetLogger(typeof(RedlineCategoryBuilder));

    #region ICategoryBuilder Implementation

    public bool CanHandle(ExportCapabilities capabilities)
    {
        return capabilities.OutputType.ToComparisonOutputType() == ComparisonOutputType.Redline;
    }

    public INextStepCategory BuildCategory(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        NewPagePosition defaultSummaryPagePosition,
        HashSet<ExportType>? disabledTypes = null,
        HashSet<ExportType>? unavailableTypes = null,
        bool defaultIncludeChangedPagesFirstPage = false)
    {
        // This overload has no job, so it always builds a direct-export context.
        return BuildCategoryWithContext(exporter, capabilities, artifacts, defaultSummaryPagePosition, null, disabledTypes, unavailableTypes, defaultIncludeChangedPagesFirstPage);
    }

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
        ExportComparisonContext context;
        
        // With a job present, names come from the job. Without one, the direct context uses
        // generic names.
        if (backgroundJob != null)
        {
            // Use background job for logo-specific filenames
            context = ExportComparisonContext.ForBackground(backgroundJob, defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage);
        }
        else
        {
            // FALLBACK: Direct export generic filename (rare)
            context = ExportComparisonContext.ForDirect(defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage);
        }
        
        return BuildCategoryInternal(exporter, capabilities, artifacts, context, disabledTypes, unavailableTypes);
    }

    /// <summary>
    /// Builds Redline category with viewer context for export filenames
    /// Handles document preprocessing for worksheets and slides
    /// </summary>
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
        var context = ExportComparisonContext.ForViewer(viewerContext, defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage);
        return BuildCategoryInternal(exporter, capabilities, artifacts, context, disabledTypes, unavailableTypes);
    }
    #endregion

    #region Category Construction

    /// <summary>
    /// Internal method that builds the category using comparison context for filenames
    /// </summary>
    private static NextStepCategory BuildCategoryInternal(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes,
        HashSet<ExportType>? unavailableTypes)
    {
        var outputs = BuildOutputs(exporter, capabilities, artifacts, context, disabledTypes, unavailableTypes).ToList();
        var configItems = GetConfigItems(exporter, capabilities, artifacts, context).ToList();

        var category = new NextStepCategory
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

        return category;
    }

    /// <summary>
    /// Builds the output options for Redline category
    /// </summary>
    /// <param name="exporter">The exporter</param>
    /// <param name="capabilities">Export capabilities</param>
    /// <param name="artifacts">Export artifacts from comparison</param>
    /// <param name="context">Comparison context for filename generation</param>
    /// <param name="disabledTypes">Set of disabled export types from configuration (optional)</param>
    /// <param name="unavailableTypes">Set of export types that are unavailable at runtime (optional)</param>
    /// <returns>Enumerable of output options</returns>
    private static IEnumerable<INextStepOutputItem> BuildOutputs(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes,
        HashSet<ExportType>? unavailableTypes)
    {
        var outputs = new List<INextStepOutputItem>();

        // Add redline output
        AddRedlineOutput(outputs, exporter, capabilities, context, disabledTypes);

        // Add changed pages output
        AddChangedPagesOutput(outputs, exporter, artifacts, context, disabledTypes, unavailableTypes);

        // Add tracked changes output
        AddTrackedChangesOutput(outputs, exporter, context, disabledTypes, unavailableTypes);

        // Add changes report output (if capability supported)
        AddChangesReportOutput(outputs, exporter, capabilities, context, disabledTypes);

        // Add departures table output
        AddDeparturesTableOutput(outputs, exporter, capabilities, context, disabledTypes);

        // Add AI-Ready Redline output
        AddAiReadyRedlineOutput(outputs, exporter, capabilities, context, disabledTypes);

        // Add original/modified file outputs (if supported)
        AddDmsLinkOutputs(outputs, exporter, capabilities, context, disabledTypes);

        return outputs;
    }


    /// <summary>
    /// Gets configuration items for the Redline category
    /// </summary>
    /// <param name="exporter">The exporter</param>
    /// <param name="capabilities">Export capabilities</param>
    /// <param name="artifacts">Export artifacts from comparison</param>
    /// <param name="context">Comparison context for filename generation</param>
    /// <returns>Enumerable of configuration items</returns>
    private static IEnumerable<INextStepOutputConfigItem> GetConfigItems(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        ExportComparisonContext context)
    {
        // Summary page position
        yield return ConfigItemFactory.CreateSummaryPagePositionConfig(GetSummaryPagePosition(context));

        // Changes report position (if capability supported) - for documents only
        if (capabilities.SupportsChangesReport && !capabilities.IsWorkbook && !capabilities.IsSlides)
        {
            yield return ConfigItemFactory.CreateChangesReportPositionConfig();
        }

        // Changes report contents - for documents only, only for viewer exports
        if (capabilities.SupportsChangesReport && !capabilities.IsWorkbook && !capabilities.IsSlides && context.IsViewer)
        {
            yield return ConfigItemFactory.CreateChangesReportContentsConfig();
        }
    }
    #endregion

    #region Export Type Builders

    /// <summary>
    /// Adds the redline output option to the outputs list.
    /// Respects disabled exports configuration and checks if exporter supports the extension.
    /// </summary>
    /// <param name="outputs">List to add the output to</param>
    /// <param name="exporter">The exporter</param>
    /// <param name="capabilities">Export capabilities</param>
    /// <param name="context">Comparison context for filename generation</param>
    /// <param name="disabledTypes">Set of disabled export types from configuration (optional)</param>
    private static void AddRedlineOutput(
        List<INextStepOutputItem> outputs, 
        IOutputExporter exporter, 
        ExportCapabilities capabilities,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes)
    {
        // Check if Redline is disabled in configuration
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.Redline, disabledTypes))
            return;

        var availableExtensions = GetAvailableRedlineExtensions(exporter, capabilities);
        
        // Skip Redline output if exporter doesn't support any redline extensions
        if (availableExtensions.Count == 0)
            return;
            
        var defaultExtension = GetDefaultRedlineExtension(availableExtensions);
        
        var redlineOutput = CreateNextStepOutput(
            ExportType.Redline,
            Shared.Redline,
            availableExtensions,
            defaultExtension,
            context: context,
            exporter: exporter);
        
        outputs.Add(redlineOutput);
    }

    /// <summary>
    /// Adds the changed pages output option to the outputs list.
    /// Only included when the exporter supports PDF.
    /// Disabled when there are no changed pages detected.
    /// </summary>
    /// <param name="outputs">List to add the output to</param>
    /// <param name="exporter">The exporter</param>
    /// <param name="artifacts">Export artifacts from comparison</param>
    /// <param name="context">Comparison context for filename generation</param>
    /// <param name="disabledTypes">Set of disabled export types from configuration (optional)</param>
    /// <param name="unavailableTypes">Set of export types that are unavailable at runtime (optional)</param>
    private static void AddChangedPagesOutput(
        List<INextStepOutputItem> outputs, 
        IOutputExporter exporter, 
        ExportArtifacts artifacts,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes,
        HashSet<ExportType>? unavailableTypes)
    {
        // Validate context input
        if (artifacts == null) // Check the parameter itself
        {
            _log.Error($"ExportArtifacts parameter is null for {exporter.Id} - this indicates a bug in the caller");
            return; // Defensive: Skip if bug somehow occurs
        }
        
        if (context == null)
        {
            _log.Error("ExportComparisonContext parameter is null");
            return; // Defensive: Skip if bug somehow occurs
        }
        
        // Check if ChangedPages is disabled in configuration
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.ChangedPages, disabledTypes))
            return;
            
        // Additional defensive check (shouldn't normally be reached)
        if (unavailableTypes?.Contains(ExportType.ChangedPages) == true)
            return;
            
        // Check if exporter supports PDF
        if (!SupportsExtension(exporter, ENextStepOutputExtension.Pdf))
            return;

        // The localized label is passed as the output label, so a null value would create an
        // option with no text. The option is skipped and logged instead.
        if (Export.OutputLabel_ChangedPagesOnly == null)
        {
            _log.Error("Culture.Export.OutputLabel_ChangedPagesOnly is null");
            return; // Early return - skip this output
        }

        // A null ChangedPages list and an empty one are treated the same, so the option stays
        // listed but disabled whenever there is no page to extract. The option is never dropped
        // here, which lets the user see why it cannot be chosen.
        bool disabled = artifacts.HasChangedPagesArtifacts == false || artifacts.ChangedPages?.Any() != true;
        string? disabledMessage = null;
        
        // The tooltip separates two cases. Missing artifacts mean the page data was never
        // produced. Present but empty artifacts mean the comparison found no changed pages.
        // Missing artifacts are checked first, so they win when both are true.
        if (!artifacts.HasChangedPagesArtifacts)
        {
            // Real computation error - artifacts are missing/unavailable
            disabledMessage = Export.ChangedPagesOnly_NotAvailable_Tooltip;
        }
        else if (artifacts.ChangedPages?.Any() != true)
        {
            // Identical documents, no actual changes
            disabledMessage = Export.ChangedPagesOnly_NoChanges_Tooltip;
        }
        // If disabled is false, disabledMessage stays null

        // Add viewer context configuration for Changed Pages
        var configItems = new List<INextStepOutputConfigItem>();
        // The first-page choice is offered only in viewer sessions. Background and direct exports
        // use the default without showing it.
        if (context.IsViewer)
        {
            configItems.Add(ConfigItemFactory.CreateChangedPagesFirstPageConfig(context.DefaultIncludeChangedPagesFirstPage));
        }

        var changedPagesOutput = CreateNextStepOutput(
            ExportType.ChangedPages,
            Export.OutputLabel_ChangedPagesOnly,
            [ENextStepOutputExtension.Pdf],
            ENextStepOutputExtension.Pdf,
            configItems: configItems,
            disabled: disabled,
            disabledMessage: disabledMessage,
            context: context,
            exporter: exporter);            

        outputs.Add(changedPagesOutput);
    }

    /// <summary>
    /// Adds the tracked changes output option to the outputs list.
    /// Only included when the exporter supports Docx.
    /// </summary>
    private static void AddTrackedChangesOutput(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes,
        HashSet<ExportType>? unavailableTypes)
    {
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.TrackChanges, disabledTypes))
            return;
        // The same accessibility check is applied to the runtime-unavailable set, so either set
        // can hide tracked changes.
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.TrackChanges, unavailableTypes))
            return;

        if (!SupportsExtension(exporter, ENextStepOutputExtension.Docx))
            return;

        var trackedOutput = CreateNextStepOutput(
            ExportType.TrackChanges,
            Export.OutputLabel_TrackedChanges,
            [ENextStepOutputExtension.Docx],
            ENextStepOutputExtension.Docx,
            context: context,
            exporter: exporter);

        outputs.Add(trackedOutput);
    }

    /// <summary>
    /// Adds the changes report output option to the outputs list.
    /// Only included when the redline profile shows the changes report.
    /// </summary>
    private static void AddChangesReportOutput(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes)
    {
        var viewerContext = context.ViewerContext;
        // The viewer's profile takes priority over the background job's profile. With neither one
        // present the report is hidden, not shown as disabled.
        bool showChangesReport = viewerContext != null
            ? viewerContext.RedlineProfile.ShowChangesReport
            : context.BackgroundJob?.RedlineProfile?.ShowChangesReport ?? false;
        if (!showChangesReport)
            return;

        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.ChangesReport, disabledTypes))
            return;

        // The profile decides whether the report is listed at all. Capabilities decide only
        // whether the listed option can be selected.
        bool disabled = !capabilities.SupportsChangesReport;
        string? disabledMessage = disabled ? Export.ChangesReport_RequiresViewer_Tooltip : null;

        // Use actual supported extensions instead of hardcoded options
        var supportedExtensions = new List<ENextStepOutputExtension>();
        if (SupportsExtension(exporter, ENextStepOutputExtension.Docx))
            supportedExtensions.Add(ENextStepOutputExtension.Docx);
        if (SupportsExtension(exporter, ENextStepOutputExtension.Html))
            supportedExtensions.Add(ENextStepOutputExtension.Html);
        if (SupportsExtension(exporter, ENextStepOutputExtension.Pdf))
            supportedExtensions.Add(ENextStepOutputExtension.Pdf);

        // Add Markdown only for WebArchive exporter when in viewer context
        if (exporter.Id == ExporterId.WebArchive && context.IsViewer)
            supportedExtensions.Add(ENextStepOutputExtension.Md);

        // supportedExtensions[0] is used below as the default, so the list must not be empty. The
        // insertion order Docx, Html, Pdf, Markdown sets which extension is the default.
        if (supportedExtensions.Count == 0)
            return;

        // Add config items for changes report contents (viewer only)
        var configItems = CategoryBuilderUtils.GetChangesReportContentsConfigItems(context);

        var changesReportOutput = CreateNextStepOutput(
            ExportType.ChangesReport,
            Export.OutputLabel_ChangesReport,
            supportedExtensions,
            supportedExtensions[0],
            configItems: configItems,
            disabled: disabled,
            disabledMessage: disabledMessage,
            context: context,
            exporter: exporter);

        outputs.Add(changesReportOutput);
    }

    /// <summary>
    /// Adds the departures table output option to the outputs list.
    /// </summary>
    private static void AddDeparturesTableOutput(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes)
    {
        // Check existing Client API access control - disabled types management
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.DeparturesTable, disabledTypes))
            return;

        // Check if viewer is available for changes report
        bool disabled = !capabilities.SupportsChangesReport;
        // The option is still listed when no viewer is open, but disabled with this message, so
        // the user can see why it is unavailable.
        string? disabledMessage = disabled ? "Departures Table requires the comparison viewer to be open" : null;

        // Build supported extensions based on what the exporter supports
        var supportedExtensions = new List<ENextStepOutputExtension>();
        
        if (SupportsExtension(exporter, ENextStepOutputExtension.Docx))
            supportedExtensions.Add(ENextStepOutputExtension.Docx);
        
        // Add Markdown only for WebArchive exporter when in viewer context
        if (exporter.Id == ExporterId.WebArchive && context.IsViewer)
            supportedExtensions.Add(ENextStepOutputExtension.Md);
        
        // Skip if no supported extensions
        if (supportedExtensions.Count == 0)
            return;

        // Add config items for changes report contents (viewer only)
        var configItems = CategoryBuilderUtils.GetChangesReportContentsConfigItems(context);

        var departuresTableOutput = CreateNextStepOutput(
            ExportType.DeparturesTable,
            Export.OutputLabel_DeparturesTable,
            supportedExtensions,
            supportedExtensions[0],
            configItems: configItems,
            disabled: disabled,
            disabledMessage: disabledMessage,
            context: context,
            exporter: exporter);

        outputs.Add(departuresTableOutput);
    }

    /// <summary>
    /// Adds the AI-Ready Redline output option to the outputs list.
    /// Always requires changes report data from an active viewer session.
    /// </summary>
    private static void AddAiReadyRedlineOutput(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes)
    {
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.AiReadyRedline, disabledTypes))
            return;

        // The extension list is fixed to Markdown, so this option is never skipped for format
        // reasons. Only the configuration can remove it.
        bool disabled = !capabilities.SupportsChangesReport;
        string? disabledMessage = disabled ? "AI-Ready Redline requires the comparison viewer to be open" : null;

        var supportedExtensions = new List<ENextStepOutputExtension> { ENextStepOutputExtension.Md };

        // Add config items for AI-ready redline contents (viewer only)
        var configItems = CategoryBuilderUtils.GetChangesReportContentsConfigItems(context);
        // The clipboard copy mode setting applies only to the AiReadyRedline exporter in a viewer
        // session. The list returned by the helper is added to directly here.
        if (exporter.Id == ExporterId.CopyToClipboard && context.IsViewer)
        {
            configItems.Add(ConfigItemFactory.CreateClipboardCopyModeConfig());
        }

        var aiReadyRedlineOutput = CreateNextStepOutput(
            ExportType.AiReadyRedline,
            Export.OutputLabel_AiReadyRedline,
            supportedExtensions,
            ENextStepOutputExtension.Md,
            configItems: configItems,
            disabled: disabled,
            disabledMessage: disabledMessage,
            context: context,
            exporter: exporter);

        outputs.Add(aiReadyRedlineOutput);
    }

    /// <summary>
    /// Adds the original/modified file outputs to the outputs list (if supported).
    /// For worksheet/slide documents, prefers native formats with DMS link extensions.
    /// Other documents prefer Docx with Docx link extensions.
    /// </summary>
    /// <param name="outputs">List to add the outputs to</param>
    /// <param name="exporter">The exporter</param>
    /// <param name="capabilities">Export capabilities</param>
    /// <param name="context">Comparison context for filename generation</param>
    /// <param name="disabledTypes">Set of disabled export types from configuration (optional)</param>
    private static void AddDmsLinkOutputs(
        List<INextStepOutputItem> outputs, 
        IOutputExporter exporter, 
        ExportCapabilities capabilities,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes)
    {
        // Only exporters that support source file outputs
        if (!SupportsDmsLinkOutputs(exporter.Id))
            return;

        // Check if DMS files are disabled in configuration
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.Original, disabledTypes) || 
            !NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.Revised, disabledTypes))
            return;

        // Resolve source-format support with native-first ordering
        var extensions = GetAvailableDmsLinkBaseExtensions(exporter, capabilities);
        
        // Skip if no supported extensions
        if (extensions.Count == 0)
            return;
        
        // Get cultural filenames for DMS files
        var (originalFileName, modifiedFileName) = GetDmsFileNames(context);
            
        // Create tab-specific extensions for link export
        var (origDmsExtensions, modifiedDmsExtensions) = CategoryBuilderUtils.GetDmsLinkExtensions(context, exporter, extensions);
        
        // Original file output
        var originalOutput = CreateNextStepOutput(
            ExportType.Original,
            Export.OutputLabel_OriginalFile,
            origDmsExtensions,
            origDmsExtensions[0],
            ENextStepOutputGroup.Input,
            explicitFileName: originalFileName,
            context: context,
            exporter: exporter);
        outputs.Add(originalOutput);

        // Modified file output
        var modifiedOutput = CreateNextStepOutput(
            ExportType.Revised,
            Export.OutputLabel_ModifiedFile,
            modifiedDmsExtensions,
            modifiedDmsExtensions[0],
            ENextStepOutputGroup.Input,
            explicitFileName: modifiedFileName,
            context: context,
            exporter: exporter);
        outputs.Add(modifiedOutput);
    }

    /// <summary>
    /// Gets available base extensions for DMS link exports (source-format outputs).
    /// Native format (spreadsheet/slide) or Docx first, then PDF.
    /// </summary>
    private static List<ENextStepOutputExtension> GetAvailableDmsLinkBaseExtensions(IOutputExporter exporter, ExportCapabilities capabilities)
    {
        var extensions = new List<ENextStepOutputExtension>();
        var exporterExtensions = ExporterExtensionResolver.GetSupportedExtensions(exporter);
        
        // Native-first base (spreadsheet/slide) then Docx fallback; never both
        if (capabilities.IsWorkbook && exporterExtensions.Contains(ENextStepOutputExtension.Xlsx))
            extensions.Add(ENextStepOutputExtension.Xlsx);
        else if (capabilities.IsSlides && exporterExtensions.Contains(ENextStepOutputExtension.Pptx))
            extensions.Add(ENextStepOutputExtension.Pptx);
        else if (!capabilities.IsWorkbook && !capabilities.IsSlides && exporterExtensions.Contains(ENextStepOutputExtension.Docx))
            extensions.Add(ENextStepOutputExtension.Docx);
        
        // Always add PDF as a secondary option if supported
        if (exporterExtensions.Contains(ENextStepOutputExtension.Pdf))
            extensions.Add(ENextStepOutputExtension.Pdf);
        
        return extensions;
    }

    #endregion

    #region Output Option Creation Helpers

    /// <summary>
    /// Helper method that handles common parameters for NextStepOutput objects
    /// INCLUDES MAXFILENAMELENGTH FUNCTIONALITY
    /// </summary>
    /// <param name="exportType">The export type</param>
    /// <param name="label">Localized label</param>
    /// <param name="availableExtensions">Available file extensions</param>
    /// <param name="defaultExtension">Default extension</param>
    /// <param name="group">Output group (default: Download)</param>
    /// <param name="configItems">Configuration items (optional)</param>
    /// <param name="context">Comparison context for filename generation (required)</param>
    /// <param name="explicitFileName">Explicit filename base (optional - for DMS files)</param>
    /// <param name="disabled">Whether the output is disabled (optional)</param>
    /// <param name="disabledMessage">Tooltip message when disabled (optional)</param>
    /// <param name="exporter">The exporter (required for proper filename trimming)</param>
    /// <returns>Configured NextStepOutput</returns>
    private static NextStepOutputOption CreateNextStepOutput(
        ExportType exportType,
        string label,
        List<ENextStepOutputExtension> availableExtensions,
        ENextStepOutputExtension defaultExtension,
        ENextStepOutputGroup group = ENextStepOutputGroup.Output,
        List<INextStepOutputConfigItem>? configItems = null,
        ExportComparisonContext context = null!,
        string? explicitFileName = null,
        bool? disabled = null,
        string? disabledMessage = null,
        IOutputExporter exporter = null!)
    {
        // Generate base filename using appropriate strategy
        var baseFileName = explicitFileName ?? GenerateFilenameForContext(defaultExtension, exportType, context);
        
        // Add MaxFileNameLength functionality
        var maxFileNameLength = ExportFileNameHelper.GetMaxFileNameLength(exporter);
        var extensionString = ExportFileNameHelper.GetExtensionString(defaultExtension);
        // Trimming uses the default extension's string. If the user picks another extension, its
        // length does not change the trimmed name.
        var processedFileName = ExportFileNameHelper.TrimFileNameForExporter(
            baseFileName,
            extensionString,
            exporter);

        return new NextStepOutputOption
        {
            Id = exportType.ToString(),
            Label = label,
            DefaultExtension = defaultExtension,
            AvailableFileExtensions = availableExtensions,
            Group = group,
            DefaultSelected = true,
            Disabled = disabled ?? false,
            DisabledMessage = disabledMessage,
            DefaultFileName = processedFileName,
            ConfigItems = configItems ?? [],
            MaxFileNameLength = maxFileNameLength
        };
    }

    /// <summary>
    /// Generates filename using context-appropriate naming strategy
    /// </summary>
    private static string GenerateFilenameForContext(
        ENextStepOutputExtension extension,
        ExportType exportType,
        ExportComparisonContext context)
    {
        // Each branch checks that its payload is non-null, not just the mode flag. A context
        // flagged without a payload falls back to the generic name.
        if (context.IsBackground && context.BackgroundJob != null)
        {
            return FileNameStrategy.GenerateForBackground(context.BackgroundJob, exportType, extension);
        }
        else if (context.IsViewer && context.ViewerContext != null)
        {
            return FileNameStrategy.GenerateForViewer(context.ViewerContext, exportType, extension);
        }
        else
        {
            // Fallback for direct export
            return FileNameStrategy.GenerateDefaultFilename(extension, exportType);
        }
    }

    #endregion

    #region File Name Generation

    /// <summary>
    /// Gets base filenames for DMS files based on context
    /// </summary>
    /// <param name="context">Comparison context containing either background job or viewer context</param>
    /// <returns>Tuple of (originalFileName, modifiedFileName)</returns>
    private static (string originalFileName, string modifiedFileName) GetDmsFileNames(ExportComparisonContext context)
    {
        if (context.IsBackground)
        {
            // Background context - get filenames from background job
            // Handle null ComparisonContext case for search/filter operations
            if (context.BackgroundJob?.ComparisonContext != null)
            {
                // Extract display filenames (cleaner than InternalName for export)
                var originalName = context.BackgroundJob.ComparisonContext.LeftInput?.DisplayFileName?.WithoutExt ?? "document1";
                var modifiedName = context.BackgroundJob.ComparisonContext.RightInput?.DisplayFileName?.WithoutExt ?? "document2";
                
                // Apply disambiguation for same-document comparisons
                if (originalName == modifiedName)
                {
                    originalName = $"{originalName} - original";
                    modifiedName = $"{modifiedName} - modified";
                }
                
                return (originalName, modifiedName);
            }
            // Fall through to generic filename when no ComparisonContext (null case)
        }
        
        if (context.IsViewer && context.ViewerContext != null)
        {
            // Viewer context - get filenames from preprocessed viewer context
            // Make same filenames unique to prevent ZIP collisions
            
            // Extract display filenames (cleaner than InternalName for export)
            var originalName = context.ViewerContext.LeftInput?.DisplayFileName?.WithoutExt ?? "document1";
            var modifiedName = context.ViewerContext.RightInput?.DisplayFileName?.WithoutExt ?? "document2";
            
            // Apply disambiguation for same-document comparisons
            if (originalName == modifiedName)
            {
                originalName = $"{originalName} - original";
                modifiedName = $"{modifiedName} - modified";
            }
            
            return (originalName, modifiedName);
        }
        
        // Fallback for direct export mode - generic names
        return ("document1", "document2");
    }
    #endregion

    #region Helper Methods

    /// <summary>
    /// Gets available extensions for redline export.
    /// PDF first, then the native format (spreadsheet/slide) or Docx.
    /// </summary>
    private static List<ENextStepOutputExtension> GetAvailableRedlineExtensions(IOutputExporter exporter, ExportCapabilities capabilities)
    {
        var extensions = new List<ENextStepOutputExtension>();
        var supportedExtensions = ExporterExtensionResolver.GetSupportedExtensions(exporter);

        // Check if exporter supports PDF format
        if (supportedExtensions.Contains(ENextStepOutputExtension.Pdf))
        {
            extensions.Add(ENextStepOutputExtension.Pdf);
        }

        // Native format for the document type
        if (capabilities.IsWorkbook && supportedExtensions.Contains(ENextStepOutputExtension.Xlsx))
        {
            extensions.Add(ENextStepOutputExtension.Xlsx);
        }
        else if (capabilities.IsSlides && supportedExtensions.Contains(ENextStepOutputExtension.Pptx))
        {
            extensions.Add(ENextStepOutputExtension.Pptx);
        }
        else if (!capabilities.IsWorkbook && !capabilities.IsSlides && supportedExtensions.Contains(ENextStepOutputExtension.Docx))
        {
            extensions.Add(ENextStepOutputExtension.Docx);
        }

        return extensions;
    }

    /// <summary>
    /// Gets the default redline extension from available extensions
    /// </summary>
    private static ENextStepOutputExtension GetDefaultRedlineExtension(List<ENextStepOutputExtension> availableExtensions)
    {
        // Prefer PDF first, then Docx, then Excel, then PowerPoint, then first available.
        if (availableExtensions.Contains(ENextStepOutputExtension.Pdf))
            return ENextStepOutputExtension.Pdf;
        if (availableExtensions.Contains(ENextStepOutputExtension.Docx))
            return ENextStepOutputExtension.Docx;
        if (availableExtensions.Contains(ENextStepOutputExtension.Xlsx))
            return ENextStepOutputExtension.Xlsx;
        if (availableExtensions.Contains(ENextStepOutputExtension.Pptx))
            return ENextStepOutputExtension.Pptx;
            
        // Fallback to first available (should not happen in practice)
        return availableExtensions.FirstOrDefault();
    }

    /// <summary>
    /// Checks if an exporter supports a specific extension
    /// </summary>
    private static bool SupportsExtension(IOutputExporter exporter, ENextStepOutputExtension extension)
    {
        var supportedExtensions = ExporterExtensionResolver.GetSupportedExtensions(exporter);
        return supportedExtensions.Contains(extension);
    }

    /// <summary>
    /// Returns true for exporters that offer the original/modified file outputs.
    /// </summary>
    private static bool SupportsDmsLinkOutputs(ExporterId exporterId)
    {
        // Only these exporters get the original and modified file outputs. All others skip them
        // before any configuration check.
        return exporterId == ExporterId.Save ||
               exporterId == ExporterId.WebArchive ||
               exporterId == ExporterId.CopyToClipboard;
    }

    /// <summary>
    /// Gets the summary page position from the context's default
    /// </summary>
    private static string GetSummaryPagePosition(ExportComparisonContext context)
    {
        return context.DefaultSummaryPagePosition switch
        {
            NewPagePosition.End => "end",
            NewPagePosition.Start => "start",
            _ => "none"
        };
    }
    #endregion
}
