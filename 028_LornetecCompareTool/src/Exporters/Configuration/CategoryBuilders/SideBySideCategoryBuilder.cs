/*
 * Builds the "side-by-side" export category that the next-steps wizard shows for one exporter: a
 * category record listing the selectable output files and one category-level setting. The three
 * public entry points differ only in which ExportComparisonContext they create (background job,
 * direct, or viewer), and all of them funnel into one private builder. That builder fills a list
 * in a fixed order: side-by-side, single document, highlighted original and revised, changes
 * report, native tracked changes, and then the input-file originals. Each adder checks policy
 * accessibility against disabledTypes and checks extension support, then either appends an option
 * or returns, usually with a log entry. Every option goes through CreateSharedOutput, which builds
 * a file name from the context and trims it to the exporter's limit.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.BackgroundWorker.JobManagement;
using Lornetec.Dms;
using Lornetec.Dms.InputFile;
using ElraVan.WebHost;
using Lornetec.Utilities.NetStandard.Files;
using EExporterId = Lornetec.Dms.ExporterId;
using CompareRunner = Lornetec.CompareRunner;

namespace Lornetec.CompareTool.Exporters.Configuration.CategoryBuilders;

using log4net;

/// <summary>
/// Builds the Side-by-side category with grouped outputs
/// </summary>
public sealed class SideBySideCategoryBuilder : ICategoryBuilder
{
    /// <summary>
    /// Static logger shared by every instance; it records why an output was left out of the
    /// category.
    /// </summary>
    private static readonly ILog Log = LogManager.GetLogger(typeof(SideBySideCategoryBuilder));

    public bool CanHandle(ExportCapabilities capabilities)
    {
        // Claims the capabilities only when their output type maps to the side-by-side comparison
        // output type.
        return capabilities.OutputType.ToComparisonOutputType() == ComparisonOutputType.SideBySide;
    }

    public INextStepCategory BuildCategory(IOutputExporter exporter, ExportCapabilities capabilities, ExportArtifacts artifacts, CompareRunner.NewPagePosition defaultSummaryPagePosition, HashSet<ExportType>? disabledTypes = null, HashSet<ExportType>? unavailableTypes = null, bool defaultIncludeChangedPagesFirstPage = false)
    {
        // Passes a null background job, so BuildCategoryWithContext creates a direct context for
        // this call.
        return BuildCategoryWithContext(exporter, capabilities, artifacts, defaultSummaryPagePosition, null, disabledTypes, unavailableTypes, defaultIncludeChangedPagesFirstPage);
    }

    /// <summary>
    /// Creates a background context when a job is supplied and a direct context otherwise; a viewer
    /// context can only come through BuildCategoryWithViewerContext.
    /// </summary>
    public INextStepCategory BuildCategoryWithContext(IOutputExporter exporter, ExportCapabilities capabilities, ExportArtifacts artifacts, CompareRunner.NewPagePosition defaultSummaryPagePosition, BackgroundComparisonJob? backgroundJob = null, HashSet<ExportType>? disabledTypes = null, HashSet<ExportType>? unavailableTypes = null, bool defaultIncludeChangedPagesFirstPage = false)
    {
        // Create appropriate context - handles file naming and format-specific operations
        var context = backgroundJob != null
            ? ExportComparisonContext.ForBackground(backgroundJob, defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage)
            : ExportComparisonContext.ForDirect(defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage);

        // Passes unavailableTypes on together with disabledTypes; only disabledTypes takes part in
        // the accessibility checks below.
        return BuildSideBySideCategoryInternal(exporter, capabilities, artifacts, context, disabledTypes, unavailableTypes);
    }

    public INextStepCategory BuildCategoryWithViewerContext(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        PreprocessedComparisonContext viewerContext,
        CompareRunner.NewPagePosition defaultSummaryPagePosition,
        HashSet<ExportType>? disabledTypes = null,
        HashSet<ExportType>? unavailableTypes = null,
        bool defaultIncludeChangedPagesFirstPage = false)
    {
        // A viewer context carries the left and right inputs, and the tracked-changes check and
        // the input-file naming read them from ViewerContext.
        var context = ExportComparisonContext.ForViewer(viewerContext, defaultSummaryPagePosition, defaultIncludeChangedPagesFirstPage);
        // Shares the same internal builder as the other entry points, so all three produce the
        // same outputs for the same context data.
        return BuildSideBySideCategoryInternal(exporter, capabilities, artifacts, context, disabledTypes, unavailableTypes);
    }

    /// <summary>
    /// Internal method that builds the SideBySide category with current behavior
    /// </summary>
    private static INextStepCategory BuildSideBySideCategoryInternal(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes,
        HashSet<ExportType>? unavailableTypes)
    {
        // ToList fixes the output order exactly as BuildOutputOptions appends the items.
        var outputs = BuildOutputOptions(exporter, capabilities, artifacts, context, disabledTypes, unavailableTypes).ToList();
        var configItems = GetCategoryLevelConfigItems(exporter, capabilities, artifacts, context).ToList();

        // Takes the category identity, labels, multi-select and integration flags from the
        // exporter; DefaultZipped is fixed to false for this category.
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
    /// Builds output options: shared outputs in the primary group,
    /// followed by the input file originals in the integration group
    /// </summary>
    private static IEnumerable<INextStepOutputItem> BuildOutputOptions(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes,
        HashSet<ExportType>? unavailableTypes)
    {
        // Each Add method appends to this one list, so the call order below is the order of the
        // outputs: the shared Output-group items first, and the Input-group originals last.
        var outputs = new List<INextStepOutputItem>();

        // GROUP 0: SHARED, OPINIONATED OUTPUTS
        AddSideBySideOutput(outputs, exporter, context, disabledTypes);
        AddSingleDocumentOutput(outputs, exporter, context, disabledTypes);
        AddHighlightedDocumentOutputs(outputs, exporter, context, disabledTypes);
        AddChangesReportOutput(outputs, exporter, capabilities, context, disabledTypes);
        AddNativeOfficeTrackChangesOutput(outputs, exporter, context, disabledTypes);

        // GROUP 1: INPUT FILE ORIGINALS
        AddInputFileOriginals(outputs, exporter, capabilities, context, disabledTypes);

        return outputs;
    }

    /// <summary>
    /// Returns category-level configuration items that apply to all exports
    /// </summary>
    private static IEnumerable<INextStepOutputConfigItem> GetCategoryLevelConfigItems(
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportArtifacts artifacts,
        ExportComparisonContext context)
    {
        // Yields a single cover-page position setting with the initial value "none", whatever the
        // exporter or context.
        yield return ConfigItemFactory.CreateCoverPagePositionConfig("none");
    }

    #region Group 0: Shared Opinionated Outputs

    /// <summary>
    /// Adds the side-by-side comparison output - PDF only
    /// </summary>
    private static void AddSideBySideOutput(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes = null)
    {
        // The policy check runs before the extension check, so an output disabled by policy is
        // skipped without asking the exporter's extension set.
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.SideBySide, disabledTypes))
        {
            Log.Warn("SideBySide export type not accessible");
            return;
        }

        // A side-by-side comparison can only be produced as a PDF, so an exporter without PDF gets
        // no such option.
        if (!SupportsExtension(exporter, ENextStepOutputExtension.Pdf))
        {
            Log.Warn($"Exporter {exporter.Id} does not support PDF extension");
            return;
        }

        // PDF is both the only available extension and the default one.
        var sideBySideOption = CreateSharedOutput(
            ExportType.SideBySide,
            Lornetec.Culture.Export.OutputLabel_SideBySide,
            new List<ENextStepOutputExtension> { ENextStepOutputExtension.Pdf },
            ENextStepOutputExtension.Pdf,
            ENextStepOutputGroup.Output,
            context,
            exporter
        );
        outputs.Add(sideBySideOption);
    }

    /// <summary>
    /// Adds the side-by-side single document output - PDF only
    /// </summary>
    private static void AddSingleDocumentOutput(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes = null)
    {
        // Same two-step gate as the side-by-side output: first policy, then PDF support.
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.SideBySideSingleDocument, disabledTypes))
        {
            Log.Warn("SideBySideSingleDocument export type not accessible");
            return;
        }

        if (!SupportsExtension(exporter, ENextStepOutputExtension.Pdf))
        {
            Log.Warn($"Exporter {exporter.Id} does not support PDF extension");
            return;
        }

        // The single-document variant is offered as PDF only.
        var singleDocOption = CreateSharedOutput(
            ExportType.SideBySideSingleDocument,
            Lornetec.Culture.Export.OutputLabel_SingleDocument,
            new List<ENextStepOutputExtension> { ENextStepOutputExtension.Pdf },
            ENextStepOutputExtension.Pdf,
            ENextStepOutputGroup.Output,
            context,
            exporter
        );
        outputs.Add(singleDocOption);
    }

    /// <summary>
    /// Adds the original and revised documents with highlighted changes - PDF only
    /// </summary>
    private static void AddHighlightedDocumentOutputs(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes = null)
    {
        // Original with highlights - PDF only
        if (NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.OriginalWithHighlights, disabledTypes))
        {
            // Unlike the other adders, this one skips silently, without a log entry, when policy
            // or PDF support rules out either document.
            if (SupportsExtension(exporter, ENextStepOutputExtension.Pdf))
            {
                // The original document with highlights is appended before the revised one; each
                // of the two is gated on its own, so either can appear without the other.
                var docWithChangesOption = CreateSharedOutput(
                    ExportType.OriginalWithHighlights,
                    Lornetec.Culture.Export.OutputLabel_OriginalWithHighlights,
                    new List<ENextStepOutputExtension> { ENextStepOutputExtension.Pdf },
                    ENextStepOutputExtension.Pdf,
                    ENextStepOutputGroup.Output,
                    context,
                    exporter
                );
                outputs.Add(docWithChangesOption);
            }
        }

        // Revised changes - PDF only
        if (NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.RevisedWithHighlights, disabledTypes))
        {
            if (SupportsExtension(exporter, ENextStepOutputExtension.Pdf))
            {
                // The revised document uses its own export type, RevisedWithHighlights, but the
                // label resource for the modified document.
                var revisedChangesOption = CreateSharedOutput(
                    ExportType.RevisedWithHighlights,
                    Lornetec.Culture.Export.OutputLabel_ModifiedWithHighlights,
                    new List<ENextStepOutputExtension> { ENextStepOutputExtension.Pdf },
                    ENextStepOutputExtension.Pdf,
                    ENextStepOutputGroup.Output,
                    context,
                    exporter
                );
                outputs.Add(revisedChangesOption);
            }
        }
    }

    /// <summary>
    /// Adds the changes report with dynamic extensions
    /// </summary>
    private static void AddChangesReportOutput(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes = null)
    {
        // Both the policy check and the capability flag must pass before any report extension is
        // considered.
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.ChangesReport, disabledTypes))
        {
            Log.Warn("ChangesReport export type not accessible");
            return;
        }

        if (!capabilities.SupportsChangesReport)
        {
            Log.Warn("ChangesReport not supported");
            return;
        }

        // The order of the Add calls below sets the order of the choices and the default. For
        // example, a non-Office exporter that supports PDF and DOCX but not XDR yields [Docx, Pdf]
        // with DOCX as default, while an Office exporter supporting only PDF yields [Pdf, Xlsx].
        var reportExtensions = new List<ENextStepOutputExtension>();

        // Preference order: DOCX, XDR, PDF, then XLSX
        if (SupportsExtension(exporter, ENextStepOutputExtension.Docx))
        {
            reportExtensions.Add(ENextStepOutputExtension.Docx);
        }

        if (SupportsExtension(exporter, ENextStepOutputExtension.Xdr))
        {
            reportExtensions.Add(ENextStepOutputExtension.Xdr);
        }

        if (SupportsExtension(exporter, ENextStepOutputExtension.Pdf))
        {
            reportExtensions.Add(ENextStepOutputExtension.Pdf);
        }

        // XLSX is only offered for the Office exporter
        if (exporter.Id == EExporterId.Office)
        {
            // XLSX is added for the Office exporter without asking ExporterExtensionResolver, so
            // it can appear even when the resolver does not list it.
            reportExtensions.Add(ENextStepOutputExtension.Xlsx);
        }

        // An empty list means no report format can be produced, so the report option is left out
        // entirely.
        if (reportExtensions.Count == 0)
        {
            Log.Warn("No supported extensions for ChangesReport");
            return;
        }

        // The first entry, which is the most preferred supported format, becomes the default
        // extension and also drives the generated file name.
        var defaultReportExtension = reportExtensions[0];

        // Create config items for what to include in changes report
        var changesReportConfigItems = CategoryBuilderUtils.GetChangesReportContentsConfigItems(context);

        // This is the only shared output that carries its own per-output config items, the choices
        // of what the report contains, taken from the context.
        var changesReportOption = CreateSharedOutput(
            ExportType.ChangesReport,
            Lornetec.Culture.Export.OutputLabel_ChangesReport,
            reportExtensions, // Dynamic list
            defaultReportExtension,
            ENextStepOutputGroup.Output,
            context,
            exporter, // Pass exporter for filename length
            changesReportConfigItems // Pass config items
        );
        outputs.Add(changesReportOption);
    }

    /// <summary>
    /// Adds the native Word tracked changes output - DOCX only, disabled unless both inputs are Word documents
    /// </summary>
    private static void AddNativeOfficeTrackChangesOutput(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes = null)
    {
        // Logged at debug level rather than warn, unlike the earlier shared outputs.
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.NativeOfficeTrackChanges, disabledTypes))
        {
            Log.Debug("NativeOfficeTrackChanges export type not accessible (likely Legal license)");
            return;
        }

        // Only the External exporter id passes; every other exporter gets no tracked-changes
        // option at all.
        if (exporter.Id != EExporterId.External)
        {
            Log.Debug($"Exporter {exporter.Id} not suitable for NativeOfficeTrackChanges - only OpenFile is supported");
            return;
        }

        if (!SupportsExtension(exporter, ENextStepOutputExtension.Docx))
        {
            Log.Debug($"Exporter {exporter.Id} does not support DOCX - skipping NativeOfficeTrackChanges");
            return;
        }

        // The null-conditional chain falls back to the enum's default value when there is no
        // viewer context, no input, or no extension.
        var leftExtension = context.ViewerContext?.LeftInput?.GetExtension() ?? default;
        var rightExtension = context.ViewerContext?.RightInput?.GetExtension() ?? default;

        // Doc, Docx and Docm all count as Word formats for this check.
        var leftIsWord = leftExtension is FileExtension.Doc or FileExtension.Docx or FileExtension.Docm;
        var rightIsWord = rightExtension is FileExtension.Doc or FileExtension.Docx or FileExtension.Docm;
        var bothWord = leftIsWord && rightIsWord;

        // When the two inputs are not both Word documents, the option is still added, but
        // disabled; it is not omitted.
        if (!bothWord)
        {
            Log.Debug($"NativeOfficeTrackChanges will be disabled (not both Word docs). Left: {leftIsWord}, Right: {rightIsWord}");
        }

        // Positional arguments: null config items, null explicit file name (so a name is
        // generated), disabled set to !bothWord, and an explanatory message only when disabled.
        // Through CreateSharedOutput a disabled option also becomes not selected by default.
        var trackChangesOption = CreateSharedOutput(
            ExportType.NativeOfficeTrackChanges,
            Lornetec.Culture.Export.OutputLabel_TrackedChanges,
            new List<ENextStepOutputExtension> { ENextStepOutputExtension.Docx },
            ENextStepOutputExtension.Docx,
            ENextStepOutputGroup.Output,
            context,
            exporter,
            null,
            null,
            !bothWord,
            bothWord ? null : Lornetec.Culture.Export.OutputLabel_TrackedChanges_RequiresWordDocuments);
        outputs.Add(trackChangesOption);
    }

    /// <summary>
    /// Creates a shared output option
    /// </summary>
    private static NextStepOutputOption CreateSharedOutput(
        ExportType type,
        string label,
        List<ENextStepOutputExtension> supportedExtensions,
        ENextStepOutputExtension defaultExtension,
        ENextStepOutputGroup group,
        ExportComparisonContext context,
        IOutputExporter exporter,
        List<INextStepOutputConfigItem>? configItems = null,
        string? explicitFileName = null,
        bool? disabled = null,
        string? disabledMessage = null)
    {
        // An explicit name, used for the input-file originals, wins over a name generated from the
        // context, the output type and the default extension.
        var baseName = explicitFileName ?? GenerateFilename(defaultExtension, type, context);

        // The exporter's length limit is also copied onto the option, so the same limit applies
        // later to names the user edits.
        var maxFileLength = ExportFileNameHelper.GetMaxFileNameLength(exporter);

        // Get the extension string for the default extension
        var extensionString = ExportFileNameHelper.GetExtensionString(defaultExtension);

        // Trim the filename to fit within exporter limits including extension
        var finalFileName = ExportFileNameHelper.TrimFileNameForExporter(
            baseName,
            extensionString,
            exporter);

        // Disabled is stored as given, possibly null, while DefaultSelected treats null as not
        // disabled. So an option built without the disabled argument starts selected, and one
        // built with disabled true starts unselected.
        return new NextStepOutputOption
        {
            Id = type.ToString(),
            Label = label,
            DefaultExtension = defaultExtension,
            AvailableFileExtensions = supportedExtensions,
            Group = group,
            DefaultSelected = !(disabled ?? false),
            Disabled = disabled,
            DisabledMessage = disabledMessage,
            DefaultFileName = finalFileName,
            ConfigItems = configItems ?? new List<INextStepOutputConfigItem>(),
            MaxFileNameLength = maxFileLength
        };
    }

    #endregion

    #region Group 1: Input File Originals

    /// <summary>
    /// Adds original input file outputs for exporters that support input files
    /// </summary>
    private static void AddInputFileOriginals(
        List<INextStepOutputItem> outputs,
        IOutputExporter exporter,
        ExportCapabilities capabilities,
        ExportComparisonContext context,
        HashSet<ExportType>? disabledTypes = null)
    {
        // Exporters outside the five ids in SupportsInputFiles get no Input group, and no log
        // entry is written.
        if (!SupportsInputFiles(exporter.Id))
        {
            return;
        }

        // Check if required export types are accessible
        if (!NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.Original, disabledTypes) ||
            !NextStepsPolicyEvaluator.IsExportTypeAccessible(ExportType.Revised, disabledTypes))
        {
            // Both Original and Revised must be accessible; if either is blocked, neither input
            // file is offered.
            Log.Warn("Input file export types not accessible");
            return;
        }

        // PDF support is a precondition here because PDF is seeded as the starting extension for
        // the input files.
        if (!SupportsExtension(exporter, ENextStepOutputExtension.Pdf))
        {
            Log.Warn($"Exporter {exporter.Id} does not support PDF for input files");
            return;
        }

        // Build available extensions list - always include PDF as safe fallback
        var originalExtensions = new List<ENextStepOutputExtension> { ENextStepOutputExtension.Pdf };

        // The display names carry no extension; they are passed to CreateSharedOutput as explicit
        // names, so they replace generated names before the trim.
        var (originalFileName, modifiedFileName) = GetFileDisplayNames(context);

        // Compute all original/revised extensions (source + PDF, deduped)
        var (originalExtensions2, revisedExtensions) = CategoryBuilderUtils.GetDmsLinkExtensions(context, exporter, originalExtensions);
        // The original and revised lists both come from the single GetDmsLinkExtensions call; each
        // option takes the first entry of its list as default, so both lists must be non-empty
        // here.
        var allOriginalExtensions = originalExtensions2;

        // Original input file
        var originalFileOption = CreateSharedOutput(
            ExportType.Original,
            Lornetec.Culture.Export.OutputLabel_OriginalFile,
            allOriginalExtensions,
            allOriginalExtensions[0],
            ENextStepOutputGroup.Input,
            context,
            exporter,
            null,
            originalFileName);

        // The original is appended before the modified file, matching the left/right order of the
        // comparison.
        outputs.Add(originalFileOption);

        // Modified input file
        var modifiedFileOption = CreateSharedOutput(
            ExportType.Revised,
            Lornetec.Culture.Export.OutputLabel_ModifiedFile,
            revisedExtensions,
            revisedExtensions[0],
            ENextStepOutputGroup.Input,
            context,
            exporter,
            null,
            modifiedFileName);

        // Added last, so the modified input file is the final output in the category.
        outputs.Add(modifiedFileOption);
    }

    #endregion
    /// <summary>
    /// Resolves the exporter's extension set again on every call; a call only checks membership.
    /// </summary>
    private static bool SupportsExtension(IOutputExporter exporter, ENextStepOutputExtension extension)
    {
        var supported = ExporterExtensionResolver.GetSupportedExtensions(exporter);
        return supported.Contains(extension);
    }

    private static bool SupportsInputFiles(EExporterId exporterId)
    {
        // Exactly these five exporter ids can hand the input files back alongside the comparison
        // outputs.
        return exporterId == EExporterId.External ||
               exporterId == EExporterId.DraftEditor ||
               exporterId == EExporterId.AutoClicker ||
               exporterId == EExporterId.Office ||
               exporterId == EExporterId.OfficeOnline;
    }

    private static string GenerateFilename(
        ENextStepOutputExtension extension,
        ExportType type,
        ExportComparisonContext context)
    {
        // Background takes precedence over viewer when both flags are set, and each branch also
        // needs its matching context object to be present; otherwise the code falls through to the
        // default name.
        if (context.IsBackground && context.BackgroundJob != null)
        {
            return FileNameStrategy.GenerateForBackground(context.BackgroundJob, type, extension);
        }
        else if (context.IsViewer && context.ViewerContext != null)
        {
            return FileNameStrategy.GenerateForViewer(context.ViewerContext, type, extension);
        }
        else
        {
            // DirectFileMode context (or any remaining context) - use default filename generation
            return FileNameStrategy.GenerateDefaultFilename(extension, type);
        }
    }

    /// <summary>
    /// Returns names for the original and revised inputs without extensions, using the background
    /// job's comparison context, or else the viewer context, or else the generic pair.
    /// </summary>
    private static (string OriginalName, string ModifiedName) GetFileDisplayNames(ExportComparisonContext context)
    {
        // Get actual file names from context
        if (context.IsBackground && context.BackgroundJob?.ComparisonContext != null)
        {
            var compContext = context.BackgroundJob.ComparisonContext;
            // Each side falls back on its own, so a missing right-hand name gives "document2" even
            // when the left name exists.
            var originalFileName = compContext.LeftInput?.DisplayFileName?.WithoutExt ?? "document1";
            var modifiedFileName = compContext.RightInput?.DisplayFileName?.WithoutExt ?? "document2";

            // Handle duplicate file scenario (same filename on left and right)
            if (originalFileName == modifiedFileName)
            {
                // For duplicates, append suffixes to differentiate
                originalFileName = originalFileName + " - original";
                // For example, two inputs both named "contract" become "contract - original" and
                // "contract - modified". When both names are missing, the fallbacks "document1"
                // and "document2" already differ, so no suffix is added.
                modifiedFileName = modifiedFileName + " - modified";
            }

            // Return filenames without extension for wizard integration to add extensions as needed
            return (originalFileName, modifiedFileName);
        }
        else if (context.IsViewer && context.ViewerContext != null)
        {
            // Same steps as the background branch, but the inputs are read from the viewer's
            // preprocessed context.
            var viewerContext = context.ViewerContext!;
            var originalFileName = viewerContext.LeftInput?.DisplayFileName?.WithoutExt ?? "document1";
            var modifiedFileName = viewerContext.RightInput?.DisplayFileName?.WithoutExt ?? "document2";

            // Handle duplicate file scenario (same filename on left and right)
            if (originalFileName == modifiedFileName)
            {
                // For duplicates, append suffixes to differentiate
                originalFileName = originalFileName + " - original";
                modifiedFileName = modifiedFileName + " - modified";
            }

            // Return filenames without extension for wizard integration to add extensions as needed
            return (originalFileName, modifiedFileName);
        }

        // Fallback to generic names when file names aren't available
        return ("document1", "document2");
    }
}
