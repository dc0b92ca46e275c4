/*
 * Builds the next-step category shown for a workbook redline exporter. The category lists output
 * options for the redline, the changes report and the original and modified input files, each with
 * its extensions, default file name and disabled state. The three public entry points differ only
 * in the ExportComparisonContext they create (background, direct or viewer), and all of them
 * funnel into BuildCategoryInternal. Each output builder appends to a shared list and returns
 * without adding anything when policy, exporter extensions or exporter id rule it out. Default
 * file names come from the context's job or viewer data or from defaults, and are then trimmed per
 * exporter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.CompareTool.Exporters.Composition;
using Lornetec.Culture;
using ElraVan.WebHost;
using Lornetec.Dms;
using log4net;

namespace Lornetec.CompareTool.Exporters.Configuration.CategoryBuilders;

public sealed class WorkbookCategoryBuilder : ICategoryBuilder
{
    /// <summary>
    /// Both conditions must hold: the output type must map to Redline and the capabilities must
    /// mark a workbook. A redline output that is not a workbook is not handled here.
    /// </summary>
    public bool CanHandle(ExportCapabilities capabilities)
    {
        return capabilities.OutputType.ToComparisonOutputType() == ComparisonOutputType.Redline &&
               capabilities.IsWorkbook;
    }

    public INextStepCategory BuildCategory(IOutputExporter exporter, ExportCapabilities capabilities,
        ExportArtifacts artifacts, NewPagePosition defaultSummaryPagePosition,
        HashSet<ExportType>? disabledTypes = null,
        HashSet<ExportType>? unavailableTypes = null,
        bool defaultIncludeChangedPagesFirstPage = false)
    {
        // Passing a null job makes BuildCategoryWithContext build a direct context.
        return BuildCategoryWithContext(exporter, capabilities, artifacts, defaultSummaryPagePosition, null,
            disabledTypes, unavailableTypes, defaultIncludeChangedPagesFirstPage);
    }

    public INextStepCategory BuildCategoryWithContext(IOutputExporter exporter, ExportCapabilities capabilities,
        ExportArtifacts artifacts, NewPagePosition defaultSummaryPagePosition,
        BackgroundComparisonJob? backgroundJob = null,
        HashSet<ExportType>? disabledTypes = null,
        HashSet<ExportType>? unavailableTypes = null,
        bool defaultIncludeChangedPagesFirstPage = false)
    {
        // A non-null job selects the background context and null selects direct, so one method
        // serves both cases.
        ExportComparisonContext ctx = backgroundJob != null
            ? ExportComparisonContext.ForBackground(backgroundJob, defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage)
            : ExportComparisonContext.ForDirect(defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage);
        return BuildCategoryInternal(exporter, capabilities, artifacts, ctx, disabledTypes, unavailableTypes);
    }

    public INextStepCategory BuildCategoryWithViewerContext(IOutputExporter exporter, ExportCapabilities capabilities,
        ExportArtifacts artifacts, PreprocessedComparisonContext viewerContext, NewPagePosition defaultSummaryPagePosition,
        HashSet<ExportType>? disabledTypes = null,
        HashSet<ExportType>? unavailableTypes = null,
        bool defaultIncludeChangedPagesFirstPage = false)
    {
        var ctx = ExportComparisonContext.ForViewer(viewerContext, defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage);
        return BuildCategoryInternal(exporter, capabilities, artifacts, ctx, disabledTypes, unavailableTypes);
    }

    private static NextStepCategory BuildCategoryInternal(IOutputExporter exporter, ExportCapabilities capabilities,
        ExportArtifacts artifacts, ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes, HashSet<ExportType>? unavailableTypes)
    {
        // Both sequences are materialized here, so the category holds concrete lists rather than
        // lazy sequences.
        var outputs = GetOutputs(exporter, capabilities, artifacts, context, disabledTypes, unavailableTypes).ToList();
        var configItems = GetConfigItems(exporter, capabilities, artifacts, context).ToList();

        // DefaultZipped is fixed to false for workbook categories; the other properties come from
        // the exporter and capabilities.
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

    private static List<INextStepOutputItem> GetOutputs(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes,
        HashSet<ExportType>? unavailableTypes)
    {
        var outputs = new List<INextStepOutputItem>();

        // This call order fixes the order of outputs in the category: redline first, then the
        // changes report, then the original and modified files.
        BuildRedlineOutput(outputs, exporter, context, disabledTypes);
        BuildChangesReportOutput(outputs, exporter, capabilities, context, disabledTypes);
        BuildOriginalAndModifiedOutputs(outputs, exporter, capabilities, context, disabledTypes);

        // Runs after every builder has appended, so it sees the complete list of options.
        CategoryBuilderUtils.DisableUnavailableOutputs(outputs, unavailableTypes);

        return outputs;
    }

    private static IEnumerable<INextStepOutputConfigItem> GetConfigItems(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        ExportComparisonContext context)
    {
        // Yields nothing, so workbook categories carry an empty ConfigItems list.
        yield break;
    }

    private static void BuildChangesReportOutput(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes)
    {
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.ChangesReport, disabledTypes))
            return;

        // An exporter without changes-report capability still gets the option, shown disabled with
        // the tooltip message, provided at least one extension is supported.
        var isDisabled               = !capabilities.SupportsChangesReport;
        var disabledChangesReportMsg = isDisabled ? Export.ChangesReport_RequiresViewer_Tooltip : null;

        // The order in which extensions are added sets the default: Xlsx comes before Docx, which
        // comes before Pdf, and the first entry in the list is the default.
        var supportedExtensions = new List<ENextStepOutputExtension>();
        if (ExporterSupportsExtension(exporter, ENextStepOutputExtension.Xlsx))
            supportedExtensions.Add(ENextStepOutputExtension.Xlsx);
        if (ExporterSupportsExtension(exporter, ENextStepOutputExtension.Docx))
            supportedExtensions.Add(ENextStepOutputExtension.Docx);
        if (ExporterSupportsExtension(exporter, ENextStepOutputExtension.Pdf))
            supportedExtensions.Add(ENextStepOutputExtension.Pdf);
        // Html is appended last, so it becomes the default only when the exporter supports none of
        // Xlsx, Docx or Pdf.
        if (exporter.Id == ExporterId.MsoBridgedWorkbook && context.IsViewer)
        {
            supportedExtensions.Add(ENextStepOutputExtension.Html);
        }

        // With no extensions the option is omitted, which also guards the supportedExtensions[0]
        // read below.
        if(supportedExtensions.Count == 0) return;

        // The contents choices offered under the changes report depend on the context.
        var changesReportConfigItems = CategoryBuilderUtils.GetChangesReportContentsConfigItems(context);
        var changesReportOption = CreateOutputOption(
            ExportType.ChangesReport,
            Export.OutputLabel_ChangesReport,
            supportedExtensions,
            supportedExtensions[0],
            ENextStepOutputGroup.Output,
            context,
            exporter,
            configItems: changesReportConfigItems,
            disabled: isDisabled,
            disabledMessage: disabledChangesReportMsg);

        outputs.Add(changesReportOption);
    }

    private static void BuildRedlineOutput(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes)
    {
        // Unlike the changes-report builder, this builder logs a warning when the option is denied
        // or unsupported.
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.Redline, disabledTypes))
        {
            _log.Warn("Redline export type not accessible");
            return;
        }

        // Xlsx is required: an exporter without it gets no redline option even if it supports Pdf.
        if (!ExporterSupportsExtension(exporter, ENextStepOutputExtension.Xlsx))
        {
            _log.Warn($"Exporter {exporter.Id} does not support XLSX extension");
            return;
        }

        var supportedExtensions = new List<ENextStepOutputExtension>();
        supportedExtensions.Add(ENextStepOutputExtension.Xlsx);
        if (ExporterSupportsExtension(exporter, ENextStepOutputExtension.Pdf))
            supportedExtensions.Add(ENextStepOutputExtension.Pdf);

        // The default stays Xlsx whatever else is supported; for example, {Xlsx, Pdf} still
        // defaults to Xlsx.
        const ENextStepOutputExtension defaultExtension = ENextStepOutputExtension.Xlsx;

        var option = CreateOutputOption(
            ExportType.Redline,
            Shared.Redline,
            supportedExtensions,
            defaultExtension,
            ENextStepOutputGroup.Output,
            context,
            exporter);

        outputs.Add(option);
    }

    private static void BuildOriginalAndModifiedOutputs(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes)
    {
        // Only the three workbook exporters listed in ExporterShouldShowInputFiles show input-file
        // options.
        if (!ExporterShouldShowInputFiles(exporter.Id))
            return;

        // Both Original and Revised must be accessible; if either is denied, neither option is
        // added, so the pair always appears together.
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.Original, disabledTypes) ||
            !NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.Revised, disabledTypes))
        {
            _log.Warn("Input file export types not accessible");
            return;
        }

        // Only Xlsx and Pdf are considered, in that order, so Xlsx is preferred when both are
        // present.
        var supportedExtensions = GetSupportedExtensions(exporter, capabilities);
        if (supportedExtensions.Count == 0)
        {
            _log.Warn("No supported extensions for input files");
            return;
        }

        var (leftBaseName, rightBaseName) = GetDocumentNames(context);
        // The DMS-link filtering can give each side its own list, and the first entry of each list
        // becomes that side's default extension.
        var (filteredOriginalExtensions, filteredRevisedExtensions) = CategoryBuilderUtils.GetDmsLinkExtensions(context, exporter, supportedExtensions);

        // The base names are passed explicitly, which bypasses FileNameStrategy, so input files
        // keep their display names.
        var originalOption = CreateOutputOption(
            ExportType.Original,
            Export.OutputLabel_OriginalFile,
            filteredOriginalExtensions,
            filteredOriginalExtensions[0],
            ENextStepOutputGroup.Input,
            context,
            exporter,
            explicitFileName: leftBaseName);
        outputs.Add(originalOption);

        var revisedOption = CreateOutputOption(
            ExportType.Revised,
            Export.OutputLabel_ModifiedFile,
            filteredRevisedExtensions,
            filteredRevisedExtensions[0],
            ENextStepOutputGroup.Input,
            context,
            exporter,
            explicitFileName: rightBaseName);
        outputs.Add(revisedOption);
    }

    /// <summary>
    /// Filters the exporter's extensions down to Xlsx then Pdf, so Docx or Html support never
    /// appears for input files.
    /// </summary>
    private static List<ENextStepOutputExtension> GetSupportedExtensions(IOutputExporter exporter, ExportCapabilities capabilities)
    {
        var extensions = new List<ENextStepOutputExtension>();
        var exporterExtensions = ExporterExtensionResolver.GetSupportedExtensions(exporter);

        if (exporterExtensions.Contains(ENextStepOutputExtension.Xlsx))
            extensions.Add(ENextStepOutputExtension.Xlsx);
        if (exporterExtensions.Contains(ENextStepOutputExtension.Pdf))
            extensions.Add(ENextStepOutputExtension.Pdf);

        return extensions;
    }

    /// <summary>
    /// Prefers background job names, then viewer names, then fixed defaults; a side whose name is
    /// missing falls back to its own default.
    /// </summary>
    private static (string leftBaseName, string rightBaseName) GetDocumentNames(ExportComparisonContext context)
    {
        if (context.IsBackground &&
            context.BackgroundJob?.ComparisonContext != null)
        {
            var leftBaseName  = context.BackgroundJob.ComparisonContext.LeftInput?.DisplayFileName?.WithoutExt ?? "workbook1";
            var rightBaseName = context.BackgroundJob.ComparisonContext.RightInput?.DisplayFileName?.WithoutExt ?? "workbook2";

            // Identical names get suffixes so the two exports don't collide: "Budget" and "Budget"
            // become "Budget - original" and "Budget - modified". The defaults "workbook1" and
            // "workbook2" already differ.
            if (leftBaseName == rightBaseName)
            {
                leftBaseName  = leftBaseName + " - original";
                rightBaseName = rightBaseName + " - modified";
            }

            return (leftBaseName, rightBaseName);
        }

        if (context.IsViewer && context.ViewerContext != null)
        {
            var leftBaseName  = context.ViewerContext.LeftInput?.DisplayFileName?.WithoutExt ?? "workbook1";
            var rightBaseName = context.ViewerContext.RightInput?.DisplayFileName?.WithoutExt ?? "workbook2";

            if (leftBaseName == rightBaseName)
            {
                leftBaseName  = leftBaseName + " - original";
                rightBaseName = rightBaseName + " - modified";
            }

            return (leftBaseName, rightBaseName);
        }

        // Reached for direct exports, or when the background or viewer context lacks its job or
        // viewer data.
        return ("workbook1", "workbook2");
    }

    private static NextStepOutputOption CreateOutputOption(ExportType type, string label,
        List<ENextStepOutputExtension> availableExtensions,
        ENextStepOutputExtension defaultExtension,
        ENextStepOutputGroup group,
        ExportComparisonContext context,
        IOutputExporter exporter,
        List<INextStepOutputConfigItem>? configItems = null,
        string? explicitFileName = null,
        bool? disabled = default,
        string? disabledMessage = null)
    {
        // An explicit name wins; otherwise a name is generated from the default extension, the
        // export type and the context.
        var fileName = explicitFileName ?? GenerateFileNameForContext(defaultExtension, type, context);

        var maxFileNameLength = ExportFileNameHelper.GetMaxFileNameLength(exporter);
        var extensionString  = ExportFileNameHelper.GetExtensionString(defaultExtension);
        // The trimmed name accounts for the default extension's string and the exporter's own
        // length limit, which is also exposed as MaxFileNameLength.
        var trimmedForExporter = ExportFileNameHelper.TrimFileNameForExporter(fileName, extensionString, exporter);

        // Every option starts selected, and a null disabled argument becomes false.
        return new NextStepOutputOption
        {
            Id = type.ToString(),
            Label = label,
            DefaultExtension = defaultExtension,
            AvailableFileExtensions = availableExtensions,
            Group = group,
            DefaultSelected = true,
            Disabled = disabled ?? false,
            DisabledMessage = disabledMessage,
            DefaultFileName = trimmedForExporter,
            ConfigItems = configItems ?? new List<INextStepOutputConfigItem>(),
            MaxFileNameLength = maxFileNameLength
        };
    }

    /// <summary>
    /// Each strategy needs its job or viewer context; if the flag is set but that data is null, the
    /// default file name is generated instead.
    /// </summary>
    private static string GenerateFileNameForContext(ENextStepOutputExtension extension, ExportType exportType, ExportComparisonContext context)
    {
        if (context.IsBackground && context.BackgroundJob != null)
        {
            return FileNameStrategy.GenerateForBackground(context.BackgroundJob, exportType, extension);
        }

        if (context.IsViewer && context.ViewerContext != null)
        {
            return FileNameStrategy.GenerateForViewer(context.ViewerContext, exportType, extension);
        }

        return FileNameStrategy.GenerateDefaultFilename(extension, exportType);
    }

    /// <summary>
    /// Resolves the exporter's extensions again on each call.
    /// </summary>
    private static bool ExporterSupportsExtension(IOutputExporter exporter, ENextStepOutputExtension extension)
    {
        var supportedExtensions = ExporterExtensionResolver.GetSupportedExtensions(exporter);
        return supportedExtensions.Contains(extension);
    }

    private static bool ExporterShouldShowInputFiles(ExporterId exporterId)
    {
        return exporterId == ExporterId.ClassicWorkbook ||
               exporterId == ExporterId.MsoBridgedWorkbook ||
               exporterId == ExporterId.OneSpireWorkbook;
    }

    /// <summary>
    /// One static logger serves the warnings from all the static builder methods.
    /// </summary>
    private static readonly ILog _log = LogManager.GetLogger(typeof(WorkbookCategoryBuilder));
}
