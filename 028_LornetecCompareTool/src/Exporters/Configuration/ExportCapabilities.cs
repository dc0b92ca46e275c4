using Lornetec.CompareRunner;
using Lornetec.CompareTool.Exporters.ChangesReport;
using Lornetec.CompareTool.Exporters.Composition;
using ElraVan.WebHost;

namespace Lornetec.CompareTool.Exporters.Configuration;

/// <summary>
///     Immutable value object representing what export types a viewer/context supports.
///     This is the strategy object that encapsulates all viewer-specific export configuration.
/// </summary>
/// <param name="Context">Execution context (Viewer, Direct, or Background).</param>
/// <param name="HasChangesReportCapability">True if Changes Report export (self-comparison) is available.</param>
/// <param name="IsWorkbookComparison">True if comparing Excel workbooks.</param>
/// <param name="IsSlidesComparison">True if comparing PowerPoint presentations.</param>
/// <param name="DefaultExtensions">List of supported output extensions.</param>
/// <param name="OutputType">Output type of the comparison.</param>
public record ExportCapabilities(
    ExportExecutionContext Context,
    bool HasChangesReportCapability,
    bool IsWorkbookComparison,
    bool IsSlidesComparison,
    List<ENextStepOutputExtension> DefaultExtensions,
    ComparisonOutput OutputType)
{
    /// <summary>
    ///     Checks if a specific export type is supported in this context.
    /// </summary>
    public bool IsExportTypeAvailable(ExportType exportType) => exportType switch
    {
        ExportType.ChangesReport => SupportsChangesReport,
        ExportType.DeparturesTable => Context is ExportExecutionContext.Viewer && SupportsChangesReport,
        ExportType.AiReadyRedline => Context is ExportExecutionContext.Viewer && SupportsChangesReport,
        ExportType.SideBySide => IsSideBySideOutput(),
        ExportType.TrackChanges => SupportsTrackChanges(),
        ExportType.Redline => true,
        ExportType.ChangedPages => true,
        // Exports closest to the original file
        ExportType.Original => true,
        ExportType.Revised => true,
        _ => true
    };

    /// <summary>
    ///     Checks if additional pages (STM) are supported for a specific export type.
    /// </summary>
    public bool SupportsAdditionalPages(ExportType exportType) => exportType switch
    {
        ExportType.Redline => true,
        ExportType.ChangedPages => true,
        ExportType.TrackChanges => false,
        ExportType.SideBySide => false,
        ExportType.Original => false,
        ExportType.Revised => false,
        ExportType.ChangesReport => false,
        ExportType.DeparturesTable => false,
        ExportType.AiReadyRedline => false,
        _ => false
    };

    /// <summary>
    ///     Gets the list of supported output extensions for a specific export type.
    /// </summary>
    public List<ENextStepOutputExtension> GetSupportedExtensions(ExportType exportType)
    {
        // A new list is built on every call, so callers may change it without affecting later
        // results.
        var extensions = new List<ENextStepOutputExtension>();

        // Export types without a case below, including any added later, fall through to an empty
        // list, meaning no formats are offered.
        switch (exportType)
        {
            // Redline and changed pages share formats; PNG is added only in the viewer context, so
            // direct and background runs get PDF and DOCX only.
            case ExportType.Redline:
            case ExportType.ChangedPages:
                extensions.AddRange([
                    ENextStepOutputExtension.Pdf,
                    ENextStepOutputExtension.Docx]);
                // Order matters for callers that pick the first entry: PDF comes first, then DOCX,
                // then PNG when present.
                if (Context is ExportExecutionContext.Viewer)
                {
                    extensions.Add(ENextStepOutputExtension.Png);
                }
                break;

            // Only DOCX is offered, and IsExportTypeAvailable already rules this type out for
            // workbook and slides comparisons.
            case ExportType.TrackChanges:
                extensions.Add(ENextStepOutputExtension.Docx);
                break;

            // Offered only as PDF; availability also requires the comparison output type to be
            // side-by-side.
            case ExportType.SideBySide:
                extensions.Add(ENextStepOutputExtension.Pdf);
                break;

            // Changes report and departures table both export as XLSX, with PNG added in the
            // viewer context. Departures table is only available in the viewer.
            case ExportType.ChangesReport:
            case ExportType.DeparturesTable:
                extensions.AddRange([ENextStepOutputExtension.Xlsx]);
                if (Context is ExportExecutionContext.Viewer)
                {
                    extensions.Add(ENextStepOutputExtension.Png);
                }
                break;

            // The AI-ready redline is offered only as Markdown, and only in the viewer when the
            // changes report capability is present.
            case ExportType.AiReadyRedline:
                extensions.Add(ENextStepOutputExtension.Md);
                break;

            // The native format follows the document kind and PDF is always second; a comparison
            // flagged as both workbook and slides is treated as a workbook.
            case ExportType.Original:
            case ExportType.Revised:
                // Supported outputs depend on document type
                if (IsWorkbook)
                {
                    // Workbooks offer their native XLSX here.
                    extensions.AddRange([
                        ENextStepOutputExtension.Xlsx,
                        ENextStepOutputExtension.Pdf
                    ]);
                }
                else if (IsSlides)
                {
                    extensions.AddRange([
                        ENextStepOutputExtension.Pptx,
                        ENextStepOutputExtension.Pdf
                    ]);
                }
                else
                {
                    // Anything that is neither a workbook nor slides is treated as a text
                    // document.
                    extensions.AddRange([
                        ENextStepOutputExtension.Docx,
                        ENextStepOutputExtension.Pdf
                    ]);
                }
                break;
        }

        // An empty list is a valid result and means the type has no exportable format in this
        // context.
        return extensions;
    }

    /// <summary>
    /// These getters just expose the constructor flags under shorter names; the switches above read
    /// these getters rather than the flags.
    /// </summary>
    public bool SupportsChangesReport => HasChangesReportCapability;
    public bool IsWorkbook => IsWorkbookComparison;
    public bool IsSlides => IsSlidesComparison;

    /// <summary>
    /// Side-by-side export depends only on the output type, not on the context or the document
    /// kind.
    /// </summary>
    private bool IsSideBySideOutput() => OutputType == ComparisonOutput.Lornetec;

    /// <summary>
    /// Track changes are offered only for text documents, so workbooks and slides never get this
    /// option.
    /// </summary>
    private bool SupportsTrackChanges() => !IsWorkbook && !IsSlides;

    /// <summary>
    ///     Creates ExportCapabilities for viewer context (full features).
    /// </summary>
    public static ExportCapabilities ForViewer(
        IChangesReportProvider changesReportProvider,
        ComparisonOutput outputType = ComparisonOutput.Lornetec,
        bool isWorkbook = false,
        bool isSlides = false)
    {
        // The viewer default list is the only one that includes PNG, matching the viewer-only PNG
        // options in GetSupportedExtensions.
        return new ExportCapabilities(
            Context: ExportExecutionContext.Viewer,
            HasChangesReportCapability: changesReportProvider.IsAvailable,
            IsWorkbookComparison: isWorkbook,
            IsSlidesComparison: isSlides,
            DefaultExtensions: [
                ENextStepOutputExtension.Pdf,
                ENextStepOutputExtension.Docx,
                ENextStepOutputExtension.Xlsx,
                ENextStepOutputExtension.Png
            ],
            OutputType: outputType);
    }

    /// <summary>
    ///     Creates ExportCapabilities for direct comparison (full features).
    /// </summary>
    public static ExportCapabilities ForDirect(
        IChangesReportProvider changesReportProvider,
        ComparisonOutput outputType = ComparisonOutput.Lornetec,
        bool isWorkbook = false,
        bool isSlides = false)
    {
        // Direct and background contexts get the same defaults; they differ only in the Context
        // value, which limits departures table and AI-ready redline to the viewer.
        return new ExportCapabilities(
            Context: ExportExecutionContext.Direct,
            HasChangesReportCapability: changesReportProvider.IsAvailable,
            IsWorkbookComparison: isWorkbook,
            IsSlidesComparison: isSlides,
            DefaultExtensions: [
                ENextStepOutputExtension.Pdf,
                ENextStepOutputExtension.Docx,
                ENextStepOutputExtension.Xlsx
            ],
            OutputType: outputType);
    }

    /// <summary>
    ///     Creates ExportCapabilities for background job (subset features).
    /// </summary>
    public static ExportCapabilities ForBackground(
        IChangesReportProvider changesReportProvider,
        ComparisonOutput outputType = ComparisonOutput.Lornetec,
        bool isWorkbook = false,
        bool isSlides = false)
    {
        // The changes report flag is read from the provider once, here, so a later change in the
        // provider's availability does not update this record.
        return new ExportCapabilities(
            Context: ExportExecutionContext.Background,
            HasChangesReportCapability: changesReportProvider.IsAvailable,
            IsWorkbookComparison: isWorkbook,
            IsSlidesComparison: isSlides,
            DefaultExtensions: [
                ENextStepOutputExtension.Pdf,
                ENextStepOutputExtension.Docx,
                ENextStepOutputExtension.Xlsx
            ],
            OutputType: outputType);
    }
}
