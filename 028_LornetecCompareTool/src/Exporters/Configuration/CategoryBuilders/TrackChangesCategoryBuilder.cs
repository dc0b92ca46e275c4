using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareRunner;
using Lornetec.Culture;
using ElraVan.WebHost;
using Lornetec.Dms;
using log4net;

namespace Lornetec.CompareTool.Exporters.Configuration.CategoryBuilders;

/// <summary>
/// Builds the TrackChanges export category for next steps.
/// Creates the tracked-changes DOCX output and, for exporters that include inputs,
/// the original and modified input files as DOCX outputs.
/// </summary>
public sealed class TrackChangesCategoryBuilder : ICategoryBuilder
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(TrackChangesCategoryBuilder));

    /// <summary> We are able to export the category. </summary>
    public bool CanHandle(ExportCapabilities capabilities)
    {
        // This builder claims an export only when the output type maps to TrackChanges.
        return capabilities.OutputType.ToComparisonOutputType() == ComparisonOutputType.TrackChanges;
    }

    /// <summary>
    /// Builds the TrackChanges category with a default label.
    /// </summary>
    /// <param name="exporter">The exporter instance.</param>
    /// <param name="capabilities">The export capabilities.</param>
    /// <param name="artifacts">The generated artifacts.</param>
    /// <param name="defaultSummaryPagePosition">The default summary page position.</param>
    /// <param name="disabledTypes">The set of disabled export types.</param>
    /// <param name="unavailableTypes">The set of unavailable export types.</param>
    /// <param name="defaultIncludeChangedPagesFirstPage">Default state for IncludeChangedPagesFirstPage config item.</param>
    public INextStepCategory? BuildCategory(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        NewPagePosition defaultSummaryPagePosition,
        HashSet<ExportType>? disabledTypes = null,
        HashSet<ExportType>? unavailableTypes = null,
        bool defaultIncludeChangedPagesFirstPage = false)
    {
        // This overload has no background job, so it always uses the direct context and its
        // generic default file names.
        return BuildCategoryWithContext(exporter, capabilities, artifacts, defaultSummaryPagePosition, null, disabledTypes, unavailableTypes, defaultIncludeChangedPagesFirstPage);
    }

    /// <summary>
    /// Builds the TrackChanges category with background job context for filename generation.
    /// </summary>
    /// <param name="exporter">The exporter instance.</param>
    /// <param name="capabilities">The export capabilities.</param>
    /// <param name="artifacts">The generated artifacts.</param>
    /// <param name="defaultSummaryPagePosition">The default summary page position.</param>
    /// <param name="backgroundJob">Optional background comparison job for filename generation.</param>
    /// <param name="disabledTypes">The set of disabled export types.</param>
    /// <param name="unavailableTypes">The set of unavailable export types.</param>
    /// <param name="defaultIncludeChangedPagesFirstPage">Default state for IncludeChangedPagesFirstPage config item.</param>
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
        // A non-null job selects the background context. Otherwise the direct context is used with
        // the same page-position and first-page defaults.
        var comparisonContext = backgroundJob != null
            ? ExportComparisonContext.ForBackground(backgroundJob, defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage)
            : ExportComparisonContext.ForDirect(defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage);
        return BuildCategoryInternal(exporter, capabilities, artifacts, comparisonContext, disabledTypes, unavailableTypes);
    }

    /// <summary>
    /// Builds the TrackChanges category with viewer context for filename generation.
    /// </summary>
    /// <param name="exporter">The exporter instance.</param>
    /// <param name="capabilities">The export capabilities.</param>
    /// <param name="artifacts">The generated artifacts.</param>
    /// <param name="viewerContext">Optional viewer context for filename generation.</param>
    /// <param name="defaultSummaryPagePosition">The default summary page position.</param>
    /// <param name="disabledTypes">The set of disabled export types.</param>
    /// <param name="unavailableTypes">The set of unavailable export types.</param>
    /// <param name="defaultIncludeChangedPagesFirstPage">Default state for IncludeChangedPagesFirstPage config item.</param>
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
        var comparisonContext = ExportComparisonContext.ForViewer(viewerContext, defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage);
        return BuildCategoryInternal(exporter, capabilities, artifacts, comparisonContext, disabledTypes, unavailableTypes);
    }

    /// <summary>
    /// Internal implementation for building TrackChanges category with comparison context.
    /// </summary>
    private static NextStepCategory BuildCategoryInternal(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        ExportComparisonContext comparisonContext,
        HashSet<ExportType>? disabledTypes,
        HashSet<ExportType>? unavailableTypes)
    {
        // The outputs are materialized before the category is created. This means the attestation
        // check in BuildOutputs has already run by this point.
        var outputs = BuildOutputs(exporter, capabilities, artifacts, comparisonContext, disabledTypes, unavailableTypes).ToList();
        var configItems = BuildConfigItems(exporter, capabilities, artifacts, comparisonContext).ToList();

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

    /// <summary>
    /// Builds the category outputs based on exporter capabilities, comparison context, and policy.
    /// </summary>
    private static List<INextStepOutputItem> BuildOutputs(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        ExportComparisonContext comparisonContext,
        HashSet<ExportType>? disabledTypes,
        HashSet<ExportType>? unavailableTypes)
    {
        var outputs = new List<INextStepOutputItem>();

        // Policy ordering/grouping for this category (within the category group list):
        // 1) TrackChanges: DOCX only
        AddTrackChangesOption(outputs, exporter, comparisonContext, disabledTypes);

        // 2) Original / Revised (when allowed): DOCX only
        AddOriginalRevisedOptions(outputs, exporter, capabilities, comparisonContext, disabledTypes);

        CategoryBuilderUtils.DisableUnavailableOutputs(outputs, unavailableTypes);

        // Validation: Ensure we don't have disallowed outputs
        ValidateCategoryAttestation(outputs, exporter.Id);

        return outputs;
    }

    /// <summary>
    /// Builds the category config items (excluding common ones).
    /// </summary>
    private static IEnumerable<INextStepOutputConfigItem> BuildConfigItems(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        ExportComparisonContext comparisonContext)
    {
        // There are no category-specific config items for TrackChanges
        yield break;
    }

    /// <summary>
    /// Adds the TrackChanges DOCX option (1 output).
    /// </summary>
    private static void AddTrackChangesOption(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportComparisonContext comparisonContext,
        HashSet<ExportType>? disabledTypes)
    {
        // Check if TrackChanges is disallowed
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.TrackChanges, disabledTypes))
        {
            Log.Warn("TrackChanges export type not accessible");
            return;
        }

        // Check if exporter supports DOCX
        if (!SupportsExtension(exporter, ENextStepOutputExtension.Docx))
        {
            Log.Warn($"Exporter {exporter.Id} does not support DOCX extension");
            return;
        }

        // 1 DOCX file (tracked-changes DOCX) - always available for this category
        var trackChangesOption = CreateOutputOption(
            ExportType.TrackChanges,
            Export.OutputLabel_TrackedChanges,
            new List<ENextStepOutputExtension> { ENextStepOutputExtension.Docx },
            ENextStepOutputExtension.Docx,
            ENextStepOutputGroup.Output, // Group 0
            comparisonContext,
            exporter);

        // This output is added first, so it precedes the inputs in the list. The policy ordering
        // in BuildOutputs depends on this call order.
        outputs.Add(trackChangesOption);
    }

    /// <summary>
    /// Adds the Original/Revised options (DOCX only), gated by IncludeInputs and DMS constraints.
    /// These produce the actual comparison inputs (Original.ext + Modified.ext) as outputs.
    /// </summary>
    private static void AddOriginalRevisedOptions(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportComparisonContext comparisonContext,
        HashSet<ExportType>? disabledTypes)
    {
        // Check if IncludeInputs should be enabled for this exporter
        if (!ShouldIncludeInputs(exporter.Id))
        {
            return; // Not enabled for this exporter
        }

        // Check if Original/Revised types are disallowed
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.Original, disabledTypes) ||
            !NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.Revised, disabledTypes))
        {
            Log.Warn("Input file export types not accessible");
            return;
        }

        // Check DOCX support
        if (!SupportsExtension(exporter, ENextStepOutputExtension.Docx))
        {
            Log.Warn($"Exporter {exporter.Id} does not support DOCX for input files");
            return;
        }

        // This is the only extension offered for input files. It is passed through the DMS
        // constraint step before use.
        var inputExtensions = new List<ENextStepOutputExtension> { ENextStepOutputExtension.Docx };

        // Input exports should mirror original/modified input file names.
        var (defaultLeftBaseName, defaultRightBaseName) = GetDefaultInputBaseNames(comparisonContext);

        // Apply DMS constraints for input files
        var dmsConstrainedExtensions = CategoryBuilderUtils.GetDmsLinkExtensions(comparisonContext, exporter, inputExtensions);
        // The "limited" extension list goes to Original and the "nonLimited" list to Revised. Both
        // are indexed at [0] below, so each list must hold at least one entry. An empty list would
        // throw here.
        var originalExtensions = dmsConstrainedExtensions.left;
        var revisedExtensions = dmsConstrainedExtensions.right;

        // Original (left input as DOCX)
        var originalOption = CreateOutputOption(
            ExportType.Original,
            Export.OutputLabel_OriginalFile,
            originalExtensions,
            originalExtensions[0], // Use the constrained extension
            ENextStepOutputGroup.Input, // Group 1
            comparisonContext,
            exporter,
            explicitFileName: defaultLeftBaseName);
        outputs.Add(originalOption);

        // Modified (right input as DOCX)
        var revisedOption = CreateOutputOption(
            ExportType.Revised,
            Export.OutputLabel_ModifiedFile,
            revisedExtensions,
            revisedExtensions[0], // Use the constrained extension
            ENextStepOutputGroup.Input, // Group 1
            comparisonContext,
            exporter,
            explicitFileName: defaultRightBaseName);
        outputs.Add(revisedOption);
    }

    /// <summary>
    /// Creates a NextStepOutputOption with proper filename, constraints, and group assignment.
    /// </summary>
    private static NextStepOutputOption CreateOutputOption(
        ExportType exportType,
        string label,
        List<ENextStepOutputExtension> availableExtensions,
        ENextStepOutputExtension defaultExtension,
        ENextStepOutputGroup group,
        ExportComparisonContext comparisonContext,
        IOutputExporter exporter,
        List<INextStepOutputConfigItem>? configItems = null,
        string? explicitFileName = null)
    {
        // Generate filename using FileNameStrategy or use explicit filename
        string defaultFileName;
        // An explicit name bypasses FileNameStrategy entirely. Only the input outputs pass one.
        // The tracked-changes output always goes through GenerateDefaultFileName.
        if (explicitFileName != null)
        {
            defaultFileName = explicitFileName;
        }
        else
        {
            defaultFileName = GenerateDefaultFileName(defaultExtension, exportType, comparisonContext);
        }

        // Apply trimming to ensure filename doesn't exceed exporter limits
        var maxLength = ExportFileNameHelper.GetMaxFileNameLength(exporter);
        var extensionString = ExportFileNameHelper.GetExtensionString(defaultExtension);
        var trimmedDefaultFileName = ExportFileNameHelper.TrimFileNameForExporter(
            defaultFileName,
            extensionString,
            exporter);

        // Create the output option with new constraint properties
        var option = new NextStepOutputOption
        {
            Id = exportType.ToString(),
            Label = label,
            DefaultExtension = defaultExtension,
            AvailableFileExtensions = availableExtensions,
            Group = group, // Use the specified group
            DefaultSelected = true,
            Disabled = false,
            DefaultFileName = trimmedDefaultFileName,
            ConfigItems = configItems ?? new List<INextStepOutputConfigItem>(),
            MaxFileNameLength = maxLength
        };

        return option;
    }

    /// <summary>
    /// Generates default filename using the appropriate strategy.
    /// </summary>
    private static string GenerateDefaultFileName(
        ENextStepOutputExtension extension,
        ExportType exportType,
        ExportComparisonContext comparisonContext)
    {
        // The mode flag is tested together with the presence of its context object. A background
        // or viewer flag without its object falls through to the generic default filename.
        if (comparisonContext.IsBackground && comparisonContext.BackgroundJob != null)
        {
            return FileNameStrategy.GenerateForBackground(
                comparisonContext.BackgroundJob,
                exportType,
                extension);
        }
        else if (comparisonContext.IsViewer && comparisonContext.ViewerContext != null)
        {
            return FileNameStrategy.GenerateForViewer(
                comparisonContext.ViewerContext,
                exportType,
                extension);
        }
        else
        {
            return FileNameStrategy.GenerateDefaultFilename(extension, exportType);
        }
    }

    private static (string leftBaseName, string rightBaseName) GetDefaultInputBaseNames(ExportComparisonContext comparisonContext)
    {
        if (comparisonContext.IsBackground && comparisonContext.BackgroundJob?.ComparisonContext != null)
        {
            // Any side whose input name is missing falls back to "document1" or "document2". If
            // both sides resolve to the same base name, e.g. "Contract" and "Contract", they
            // become "Contract - original" and "Contract - modified". This keeps the two input
            // outputs from sharing a default file name. Unequal names, such as "Contract" and
            // "contract", are left unchanged because the comparison is case-sensitive.
            var leftBaseName = comparisonContext.BackgroundJob.ComparisonContext.LeftInput?.DisplayFileName?.WithoutExt ?? "document1";
            var rightBaseName = comparisonContext.BackgroundJob.ComparisonContext.RightInput?.DisplayFileName?.WithoutExt ?? "document2";

            if (leftBaseName == rightBaseName)
            {
                leftBaseName = leftBaseName + " - original";
                rightBaseName = rightBaseName + " - modified";
            }

            return (leftBaseName, rightBaseName);
        }

        // The viewer path applies the same fallback and de-duplication rules as the background
        // path. Both branches need to be kept in step.
        if (comparisonContext.IsViewer && comparisonContext.ViewerContext != null)
        {
            var leftBaseName = comparisonContext.ViewerContext.LeftInput?.DisplayFileName?.WithoutExt ?? "document1";
            var rightBaseName = comparisonContext.ViewerContext.RightInput?.DisplayFileName?.WithoutExt ?? "document2";

            if (leftBaseName == rightBaseName)
            {
                leftBaseName = leftBaseName + " - original";
                rightBaseName = rightBaseName + " - modified";
            }

            return (leftBaseName, rightBaseName);
        }

        // Direct comparisons have no input names here, so they always get the fixed pair
        // "document1" / "document2". These are already distinct and need no suffix.
        return ("document1", "document2");
    }

    /// <summary>
    /// Checks if an exporter supports a specific extension.
    /// </summary>
    private static bool SupportsExtension(IOutputExporter exporter, ENextStepOutputExtension extension)
    {
        var supportedExtensions = ExporterExtensionResolver.GetSupportedExtensions(exporter);
        return supportedExtensions.Contains(extension);
    }


    /// <summary>
    /// Determines if IncludeInputs should be enabled for the given exporter.
    /// </summary>
    /// <param name="exporterId">The exporter ID.</param>
    /// <returns>True if IncludeInputs should be enabled, false otherwise.</returns>
    private static bool ShouldIncludeInputs(ExporterId exporterId)
    {
        // Exporters not named here fall through to false and never receive the input files.
        return exporterId == ExporterId.HomeSiteApi ||
               exporterId == ExporterId.NetDocumentsFile ||
               exporterId == ExporterId.ImanageFile;
    }

    /// <summary>
    /// Validates that the built category doesn't contain disallowed outputs.
    /// </summary>
    private static void ValidateCategoryAttestation(List<INextStepOutputItem> outputs, ExporterId exporterId)
    {
        // TrackChanges category should only contain: TrackChanges, Original, Revised
        // Everything else should be attested out
        var allowedTypes = new HashSet<ExportType>
        {
            ExportType.TrackChanges,
            ExportType.Original,
            ExportType.Revised
        };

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

        foreach (var output in outputs)
        {
            // Output Ids are produced from ExportType.ToString() in CreateOutputOption, so they
            // normally parse back to the same type. Only an Id built elsewhere would fail to parse
            // and reach the warning branch.
            if (Enum.TryParse<ExportType>(output.Id, out var exportType))
            {
                // The disallowed set is checked before the allowed set, so a type listed in both
                // would be reported as a violation. A type in neither set only produces a warning.
                if (disallowedTypes.Contains(exportType))
                {
                    violations.Add($"{exportType} (DISALLOWED)");
                    Log.Error($"CRITICAL: Disallowed output '{exportType}' generated for exporter {exporterId}");
                }
                else if (!allowedTypes.Contains(exportType))
                {
                    Log.Warn($"Unexpected output '{exportType}' generated for exporter {exporterId}");
                }
            }
            else
            {
                Log.Warn($"Could not parse output ID '{output.Id}' as ExportType for validation");
            }
        }

        // Violations are logged but never thrown. The outputs are still returned unchanged, so a
        // disallowed option would still reach the category.
        if (violations.Any())
        {
            var violationMessage = string.Join(", ", violations);
            var errorMessage = $"TrackChangesCategoryBuilder generated disallowed outputs: {violationMessage}. This indicates a critical bug.";
            
            Log.Error(errorMessage);
        }
    }
}
