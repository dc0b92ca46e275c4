/*
 * Turns a finished comparison into something that can be shown, and then runs the export step the
 * user chose. HandleResult matches the concrete result type and hands it to the one post-processor
 * for that type. HandleNextAction looks up the exporter by id and gets prepared export targets.
 * When the exporter accepts several files, it can also add the two input files. It trims every
 * export name to the exporter's limit and calls Export with options built from settings. The two
 * methods share only the readonly collaborators passed to the constructor, so they can be called
 * independently and in either order.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.CompareTool.ComparisonPostProcessors;
using Lornetec.CompareTool.Configuration;
using Lornetec.CompareTool.Configuration.CategoryGroups;
using Lornetec.CompareTool.Exporters;
using Lornetec.CompareTool.SettingsUi.QuickCompareSettings;
using Lornetec.CompareTool.State.Wizard.ComparisonExporters;
using Lornetec.CompareTool.State.Wizard.ComparisonProcessors.Events;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.CompareTool.ComparisonProgress.MultipleComparisonProgress
{
    public class ComparisonCompletedHandler
    {
        /// <summary>
        /// There is one post-processor for each result type. HandleResult calls exactly one of them
        /// for each result it is given.
        /// </summary>
        private readonly IPostProcessor<RedlineComparisonResult> redlineComparisonPostProcessor;
        private readonly IPostProcessor<SbsComparisonResult> lornetecPostProcessor;
        /// <summary>
        /// HandleNextAction searches this by exporter Id. At least one registered exporter must
        /// match each ExporterId it is passed.
        /// </summary>
        private readonly IEnumerable<IOutputExporter> outputExporters;
        private readonly IDesktopSettingsProvider desktopSettingsProvider;
        private readonly IComparisonExportPreparer comparisonExportPreparer;
        private readonly IPostProcessor<RedlineDocxComparisonResult> redlineDocxPostProcessor;
        private readonly IPostProcessor<TcComparisonResult> tcPostProcessor;
        private readonly IPostProcessor<ExcelRedlineComparisonResult> excelRedlineComparisonPostProcessor;
        private readonly IPostProcessor<RedlineWorkbookComparisonResult> workbookRedlineComparisonPostProcessor;
        private readonly IPostProcessor<PptxRedlineForViewerComparisonResult> pptxRedlineForViewerComparisonPostProcessor;
        private readonly IPostProcessor<PptxRedlineForExportComparisonResult> pptxRedlineForExportComparisonPostProcessor;
        private readonly IPostProcessor<RedlineDocxDeparturesTableResult> departureTablesPostProcessor;
        private readonly IPostProcessor<RedlinePdfChangedPagesResult> pdfChangedPagesPostProcessor;

        public ComparisonCompletedHandler(
            IPostProcessor<RedlineComparisonResult> redlineComparisonPostProcessor,
            IPostProcessor<SbsComparisonResult> lornetecPostProcessor,
            IPostProcessor<RedlineDocxComparisonResult> redlineDocxPostProcessor,
            IPostProcessor<TcComparisonResult> tcPostProcessor,
            IPostProcessor<ExcelRedlineComparisonResult> excelRedlineComparisonPostProcessor,
            IPostProcessor<RedlineWorkbookComparisonResult> workbookRedlineComparisonPostProcessor,
            IPostProcessor<PptxRedlineForViewerComparisonResult> pptxRedlineForViewerComparisonPostProcessor,
            IPostProcessor<PptxRedlineForExportComparisonResult> pptxRedlineForExportComparisonPostProcessor,
            IPostProcessor<RedlineDocxDeparturesTableResult> departureTablesPostProcessor,
            IPostProcessor<RedlinePdfChangedPagesResult> pdfChangedPagesPostProcessor,
            IEnumerable<IOutputExporter> outputExporters,
            IDesktopSettingsProvider desktopSettingsProvider,
            IComparisonExportPreparer comparisonExportPreparer)
        {
            this.redlineComparisonPostProcessor = redlineComparisonPostProcessor;
            this.lornetecPostProcessor = lornetecPostProcessor;
            this.redlineDocxPostProcessor = redlineDocxPostProcessor;
            this.tcPostProcessor = tcPostProcessor;
            this.excelRedlineComparisonPostProcessor = excelRedlineComparisonPostProcessor;
            this.workbookRedlineComparisonPostProcessor = workbookRedlineComparisonPostProcessor;
            this.pptxRedlineForViewerComparisonPostProcessor = pptxRedlineForViewerComparisonPostProcessor;
            this.pptxRedlineForExportComparisonPostProcessor = pptxRedlineForExportComparisonPostProcessor;
            this.departureTablesPostProcessor = departureTablesPostProcessor;
            this.pdfChangedPagesPostProcessor = pdfChangedPagesPostProcessor;
            this.outputExporters = outputExporters;
            this.desktopSettingsProvider = desktopSettingsProvider;
            this.comparisonExportPreparer = comparisonExportPreparer;
        }

        /// <summary>
        /// Types that are not listed throw InvalidCaseException. A null comparisonResult also
        /// throws, because type patterns never match null and only the discard arm does.
        /// </summary>
        public ICompareResultConfiguration HandleResult(IComparisonResult comparisonResult)
        {
            ICompareResultConfiguration visualizableComparison = comparisonResult switch
            {
                RedlineComparisonResult redline => redlineComparisonPostProcessor.Run(redline),
                SbsComparisonResult sbs => lornetecPostProcessor.Run(sbs),
                RedlineDocxComparisonResult redlineDocx => redlineDocxPostProcessor.Run(redlineDocx),
                TcComparisonResult trackedChanges => tcPostProcessor.Run(trackedChanges),
                ExcelRedlineComparisonResult workbook => excelRedlineComparisonPostProcessor.Run(workbook),
                RedlineWorkbookComparisonResult xlsx => workbookRedlineComparisonPostProcessor.Run(xlsx),
                PptxRedlineForViewerComparisonResult pptxViewer => pptxRedlineForViewerComparisonPostProcessor.Run(pptxViewer),
                PptxRedlineForExportComparisonResult pptxExport => pptxRedlineForExportComparisonPostProcessor.Run(pptxExport),
                RedlineDocxDeparturesTableResult departureTable => departureTablesPostProcessor.Run(departureTable),
                RedlinePdfChangedPagesResult pdfChangedPages => pdfChangedPagesPostProcessor.Run(pdfChangedPages),
                _ => throw new InvalidCaseException(comparisonResult)
            };
            return visualizableComparison;
        }

        /// <summary>
        /// The prepare call is async, but this method blocks on it with GetAwaiter().GetResult(),
        /// so a failure there is thrown directly to the caller.
        /// </summary>
        public void HandleNextAction(IComparisonResult individualComparisonProgressState, ExporterId actionAfterCompare,
            CompareDescriptor compareDescriptor)
        {
            var fileTypes = compareDescriptor.Files;
            // First throws InvalidOperationException when no registered exporter has this Id, so
            // nothing gets prepared or exported in that case.
            IOutputExporter exporter = outputExporters.First(e => e.Id == actionAfterCompare);
            // The result is copied into a List so the input files can be appended below.
            var files = comparisonExportPreparer.PrepareAsync(individualComparisonProgressState, fileTypes, default)
                .GetAwaiter().GetResult().ToList();
            // Only exporters that accept several files get the input files. These are appended
            // after the prepared outputs: left first, then right.
            if (exporter.SupportsMultiple)
            {
                // Original maps to the left input and Modified to the right. Each one exports the
                // file on disk under the input's original file name, not the path's own name.
                if(fileTypes.Contains(CompareFileType.Original))
                    files.Add(new ExportTarget(individualComparisonProgressState.Ctx.Left.FilePath,
                        individualComparisonProgressState.Ctx
                            .LeftInput.OriginalFileName));
                if(fileTypes.Contains(CompareFileType.Modified))
                    files.Add(new ExportTarget(individualComparisonProgressState.Ctx.Right.FilePath,
                        individualComparisonProgressState.Ctx
                            .RightInput.OriginalFileName));
            }

            // Trimming runs after the inputs are added, so their names are cut to the exporter's
            // limit too.
            files = files.EnsureFileNames(exporter.FilePathMaxCharacterLimit).ToList();
            
            // The options carry the initial directory policy and both inputs as a left/right pair.
            // They also carry the quick-save options, which may be null.
            exporter.Export(files.ToArray(), new ExporterOptions(
                desktopSettingsProvider.ExportInitialDirectoryPolicy,
                (individualComparisonProgressState.Ctx.LeftInput, individualComparisonProgressState.Ctx.RightInput), 
                buildLocalSaveOptions())
            );
        }

        /// <summary>
        /// Gives null unless the quick local save location is set to something other than blank or
        /// whitespace. For example, "   " gives null, so the exporter receives no quick-save
        /// options.
        /// </summary>
        private static ExporterQuickSaveOptions? buildLocalSaveOptions()
        {
            ExporterQuickSaveOptions? options = null;
            if (!string.IsNullOrWhiteSpace(FeatureConfigurationRegistry.QuickCompareQuickLocalSaveLocation.Value))
                options = new ExporterQuickSaveOptions(
                    FeatureConfigurationRegistry.QuickCompareQuickLocalSaveLocation.Value,
                    FeatureConfigurationRegistry.QuickCompareQuickSaveOpenLocation.Value);
            return options;
        }
    }
}
