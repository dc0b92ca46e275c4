/*
 * Routes a finished comparison to follow-up work in two independent ways. HandleResult matches the
 * result's runtime type and runs the post processor injected for that type. HandleNextAction
 * exports the result: it looks up the exporter whose Id matches the chosen action, asks the
 * preparer for export targets, shortens the file names for that exporter, and calls Export with
 * options built from desktop settings, the two input files and any quick save settings. All
 * dependencies are set once in the constructor and never changed afterwards.
 */
using System.Linq;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.Exporters.Preparation;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.ComparisonProgress.ComparisonResults;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.CompareTool.ComparisonProgress;

/// <summary>
/// Responsible for raising postprocessors for completed comparisons.
/// </summary>
public class ComparisonCompletedHandler
{
    /// <summary>
    /// Each post processor handles exactly one concrete result type, so HandleResult can pass the
    /// result through with its precise type.
    /// </summary>
    private readonly IPostProcessor<DocxRedlineComparisonResult> _redlineComparisonPostProcessor;
    private readonly IPostProcessor<SideBySidePdfComparisonResult> _lornetecPostProcessor;
    /// <summary>
    /// Searched by Id in HandleNextAction; if no exporter has the requested Id, First throws
    /// InvalidOperationException.
    /// </summary>
    private readonly IEnumerable<IOutputExporter> _outputExporters;
    private readonly IDesktopSettingsProvider _desktopSettingsProvider;
    private readonly IExportTargetsPreparer _comparisonExportPreparer;
    private readonly IPostProcessor<DocxRedlineExportComparisonResult> _redlineDocxPostProcessor;
    private readonly IPostProcessor<DocxRevisionComparisonResult> _tcPostProcessor;
    private readonly IPostProcessor<XlsxRedlineExportComparisonResult> _excelRedlineComparisonPostProcessor;
    private readonly IPostProcessor<XlsxRedlineComparisonResult> _workbookRedlineComparisonPostProcessor;
    private readonly IPostProcessor<PptxRedlineComparisonResult> _pptxRedlineForViewerComparisonPostProcessor;
    private readonly IPostProcessor<PptxRedlineExportComparisonResult> _pptxRedlineForExportComparisonPostProcessor;
    private readonly IPostProcessor<DocxDeparturesTableComparisonResult> _departureTablesPostProcessor;
    private readonly IPostProcessor<DocxRedlineChangedPagesComparisonResult> _pdfChangedPagesPostProcessor;
    private readonly IPostProcessor<DocxTextOnlyComparisonResult> _textOnlyPostProcessor;

    public ComparisonCompletedHandler(
        IPostProcessor<DocxRedlineComparisonResult> redlineComparisonPostProcessor,
        IPostProcessor<SideBySidePdfComparisonResult> lornetecPostProcessor,
        IPostProcessor<DocxRedlineExportComparisonResult> redlineDocxPostProcessor,
        IPostProcessor<DocxRevisionComparisonResult> tcPostProcessor,
        IPostProcessor<XlsxRedlineExportComparisonResult> excelRedlineComparisonPostProcessor,
        IPostProcessor<XlsxRedlineComparisonResult> workbookRedlineComparisonPostProcessor,
        IPostProcessor<PptxRedlineComparisonResult> pptxRedlineForViewerComparisonPostProcessor,
        IPostProcessor<PptxRedlineExportComparisonResult> pptxRedlineForExportComparisonPostProcessor,
        IPostProcessor<DocxDeparturesTableComparisonResult> departureTablesPostProcessor,
        IPostProcessor<DocxRedlineChangedPagesComparisonResult> pdfChangedPagesPostProcessor,
        IPostProcessor<DocxTextOnlyComparisonResult> textOnlyPostProcessor,
        IEnumerable<IOutputExporter> outputExporters,
        IDesktopSettingsProvider desktopSettingsProvider,
        IExportTargetsPreparer comparisonExportPreparer
    )
    {
        _redlineComparisonPostProcessor = redlineComparisonPostProcessor;
        _lornetecPostProcessor = lornetecPostProcessor;
        _redlineDocxPostProcessor = redlineDocxPostProcessor;
        _tcPostProcessor = tcPostProcessor;
        _excelRedlineComparisonPostProcessor = excelRedlineComparisonPostProcessor;
        _workbookRedlineComparisonPostProcessor = workbookRedlineComparisonPostProcessor;
        _pptxRedlineForViewerComparisonPostProcessor = pptxRedlineForViewerComparisonPostProcessor;
        _pptxRedlineForExportComparisonPostProcessor = pptxRedlineForExportComparisonPostProcessor;
        _departureTablesPostProcessor = departureTablesPostProcessor;
        _pdfChangedPagesPostProcessor = pdfChangedPagesPostProcessor;
        _textOnlyPostProcessor = textOnlyPostProcessor;
        _outputExporters = outputExporters;
        _desktopSettingsProvider = desktopSettingsProvider;
        _comparisonExportPreparer = comparisonExportPreparer;
    }

    /// <summary>
    /// C# runs the first arm whose type matches, so if one result type ever derives from another,
    /// the arm order decides which post processor runs. Any type not listed falls through to the
    /// discard arm and throws InvalidCaseException.
    /// </summary>
    public IPostProcessorResult HandleResult(IComparisonResult comparisonResult) =>
        comparisonResult switch
        {
            DocxRedlineComparisonResult result => _redlineComparisonPostProcessor.Run(result),
            SideBySidePdfComparisonResult result => _lornetecPostProcessor.Run(result),
            DocxRedlineExportComparisonResult result => _redlineDocxPostProcessor.Run(result),
            DocxRevisionComparisonResult result => _tcPostProcessor.Run(result),
            DocxTextOnlyComparisonResult result => _textOnlyPostProcessor.Run(result),
            XlsxRedlineExportComparisonResult result => _excelRedlineComparisonPostProcessor.Run(result),
            XlsxRedlineComparisonResult result => _workbookRedlineComparisonPostProcessor.Run(result),
            PptxRedlineComparisonResult result => _pptxRedlineForViewerComparisonPostProcessor.Run(result),
            PptxRedlineExportComparisonResult result => _pptxRedlineForExportComparisonPostProcessor.Run(result),
            DocxDeparturesTableComparisonResult result => _departureTablesPostProcessor.Run(result),
            DocxRedlineChangedPagesComparisonResult result => _pdfChangedPagesPostProcessor.Run(result),
            _ => throw new InvalidCaseException(comparisonResult)
        };

    public void HandleNextAction(
        IComparisonResult individualComparisonProgressState,
        ExporterId actionAfterCompare,
        CompareDescriptor compareDescriptor
    )
    {
        // Only the multi-target branch uses these file types; the primary-only branch ignores
        // them.
        var exportFileType = compareDescriptor.Files;

        var exporter = _outputExporters.First(e => e.Id == actionAfterCompare);
        // An exporter that supports several outputs gets every prepared target, filtered by the
        // descriptor's file types; any other exporter gets only the primary target. Both async
        // calls are waited on synchronously with no cancellation, so the calling thread blocks
        // until preparation finishes.
        var exportTargets = (
            exporter.SupportsMultiple
                ? _comparisonExportPreparer
                    .PrepareAsync(individualComparisonProgressState, exportFileType, CancellationToken.None)
                    .GetAwaiter()
                    .GetResult()
                : _comparisonExportPreparer
                    .PreparePrimaryAsync(individualComparisonProgressState, CancellationToken.None)
                    .GetAwaiter()
                    .GetResult()
        ).ToList();

        // Names are trimmed after preparation because the trimming depends on the selected
        // exporter.
        var targetsWithTrimmedFileNames = ExporterUtils.TrimFileNamesForExporter(exportTargets.ToArray(), exporter).ToArray();

        // The input files come from the result's context, so the exporter sees the same left and
        // right documents that were compared.
        var exporterOptions = new ExporterOptions(
            _desktopSettingsProvider.ExportInitialDirectoryPolicy,
            InputFiles: (
                individualComparisonProgressState.Ctx.LeftInput,
                individualComparisonProgressState.Ctx.RightInput
            ),
            ExporterQuickSaveOptions: TryGetQuickSaveSettings()
        );

        exporter.Export(targetsWithTrimmedFileNames, exporterOptions);
    }

    /// <summary>
    /// Returns null whenever the local save location setting is null, empty or only whitespace, for
    /// example "   ". The open location value is passed on unchecked and only matters once a save
    /// location exists.
    /// </summary>
    private static ExporterQuickSaveOptions? TryGetQuickSaveSettings()
    {
        ExporterQuickSaveOptions? quickSave = null;
        if (!string.IsNullOrWhiteSpace(FeatureConfigurationRegistry.QuickCompareQuickLocalSaveLocation.Value))
        {
            quickSave = new ExporterQuickSaveOptions(
                FeatureConfigurationRegistry.QuickCompareQuickLocalSaveLocation.Value,
                FeatureConfigurationRegistry.QuickCompareQuickSaveOpenLocation.Value
            );
        }
        return quickSave;
    }
}
