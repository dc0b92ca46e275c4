/*
 * Builds export files from a comparison's available files by generating a file, optionally
 * composing it, then finalizing it. The format-string overload only maps the format to an
 * extension and delegates to the FileName overload, which runs the whole pipeline. The batch
 * method walks three parallel lists, resolves per-option overrides against defaults, and calls the
 * format-string overload once per item in sequence. The three collaborators come from the
 * constructor and are reused by every call; the class keeps no other state between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Lornetec.CompareRunner;
using Lornetec.CompareTool.Core;
using Lornetec.CompareTool.Exporters.Composition;
using Lornetec.CompareTool.Exporters.FileGeneration;
using Lornetec.CompareTool.Exporters.Finalization;
using Lornetec.Utilities.NetStandard.Enums;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;

namespace Lornetec.CompareTool.Exporters
{
    /// <summary>
    /// Single-responsibility service for generating export outputs from comparison documents
    /// </summary>
    public class ExportOutputGenerator : IExportOutputGenerator
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ExportOutputGenerator));
        private readonly FileGenerationService fileGenerationService;
        private readonly ExportFileFinalizer exportFileFinalizer;
        /// <summary>
        /// Returns the composition step for an execution context; it is asked anew on every export
        /// call, so one instance can serve several contexts.
        /// </summary>
        private readonly IExportCompositionStepSelector compositionStepSelector;

        public ExportOutputGenerator(FileGenerationService fileGenerationService, ExportFileFinalizer exportFileFinalizer, IExportCompositionStepSelector compositionStepSelector)
        {
            this.fileGenerationService = fileGenerationService;
            this.exportFileFinalizer = exportFileFinalizer;
            this.compositionStepSelector = compositionStepSelector;
        }

        public async Task<FilePath> GenerateExportAsync(
            ExportType exportType,
            string exportFormat,
            FileName targetFileName,
            AvailableFiles availableFiles,
            ComparisonMetadata comparisonMetadata,
            ExportExecutionContext executionContext = ExportExecutionContext.Direct,
            IViewerRequestClient viewerRequestClient = null,
            NewPagePosition summaryPagePosition = NewPagePosition.Start,
            NewPagePosition changesReportPosition = NewPagePosition.Start,
            string changesReportContents = "filtered",
            Action<string, FilePath, FilePath> onFileConverted = null,
            bool includeChangedPagesFirstPage = false)
        {
            // Whatever extension targetFileName carried is dropped; only its base name survives,
            // paired with the extension mapped from exportFormat.
            var fileExtension = ExporterUtils.MapExportFormatToFileExtension(exportFormat);
            var fileName = FileName.Create(targetFileName.WithoutExt, fileExtension);
            return await GenerateExportAsync(exportType, fileName, availableFiles, comparisonMetadata, executionContext, viewerRequestClient, summaryPagePosition, changesReportPosition, changesReportContents, onFileConverted, includeChangedPagesFirstPage);
        }

        /// <summary>
        /// Core pipeline in a fixed order: validate, generate, compose if the step applies, then
        /// finalize. Each stage consumes the path returned by the previous one.
        /// </summary>
        public async Task<FilePath> GenerateExportAsync(
            ExportType exportType,
            FileName targetFileName,
            AvailableFiles availableFiles,
            ComparisonMetadata comparisonMetadata,
            ExportExecutionContext executionContext = ExportExecutionContext.Direct,
            IViewerRequestClient viewerRequestClient = null,
            NewPagePosition summaryPagePosition = NewPagePosition.Start,
            NewPagePosition changesReportPosition = NewPagePosition.Start,
            string changesReportContents = "filtered",
            Action<string, FilePath, FilePath> onFileConverted = null,
            bool includeChangedPagesFirstPage = false)
        {
            Log.Info($"Preparing export: type={exportType}, fileName={targetFileName}");
            try
            {
                // These checks sit inside the try, so a missing argument is also logged by the
                // catch below before being rethrown.
                if (availableFiles == null)
                {
                    throw new ArgumentNullException(nameof(availableFiles), "AvailableFiles cannot be null");
                }

                if (comparisonMetadata == null)
                {
                    throw new ArgumentNullException(nameof(comparisonMetadata), "ComparisonMetadata cannot be null");
                }

                Log.Debug($"Export input validation - AvailableFiles: OriginalFile={availableFiles.OriginalFile?.Name?.ToString() ?? "NULL"}, RevisedFile={availableFiles.RevisedFile?.Name?.ToString() ?? "NULL"}, RedlinePdf={availableFiles.RedlinePdf?.Name?.ToString() ?? "NULL"}, RedlineDocx={availableFiles.RedlineDocx?.Name?.ToString() ?? "NULL"}, TrackChanges={availableFiles.TrackChanges?.Name?.ToString() ?? "NULL"}");

                // The export type is translated to the artifact identifier the file generation
                // service keys on; the log lines that follow record both values for tracing.
                var artifactIdentifier = ExportConstants.ExportTypeMapping.GetExportId(exportType);
                Log.Info($"===== EXPORT GENERATION DEBUG =====");
                Log.Info($"Export Type: {exportType}");
                Log.Info($"Mapped to File Type: {artifactIdentifier}");
                Log.Info($"Target File Name: {targetFileName}");
                // TargetFormat is read from the file name's extension, so the name passed in
                // decides the output format, not exportType alone.
                var request = new FileGenerationRequest
                {
                    RequestedFileType = artifactIdentifier,
                    TargetFormat = targetFileName.Extension,
                    Files = availableFiles,
                    Comparison = comparisonMetadata,
                    Options = ExporterUtils.CreateExportOptions(summaryPagePosition, changesReportPosition, changesReportContents, includeChangedPagesFirstPage),
                    ViewerRequestClient = viewerRequestClient,
                    OnFileConverted = onFileConverted
                };

                Log.Debug($"Created FileGenerationRequest - RequestedFileType: {request.RequestedFileType}, TargetFormat: {request.TargetFormat}");
                Log.Debug($"Calling FileGenerationService.GenerateFileAsync for {exportType}");
                var result = await fileGenerationService.GenerateFileAsync(request);
                // A null result is turned into an InvalidOperationException here, so composition
                // and finalization never receive a null path.
                if (result == null)
                {
                    Log.Error($"FileGenerationService.GenerateFileAsync returned null for {exportType}");
                    throw new InvalidOperationException($"Failed to generate {exportType} file - FileGenerationService returned null");
                }

                Log.Info($"FileGenerationService completed successfully, result: {result}");

                // A step is always selected, but it is only applied when it reports it can compose
                // this export type; otherwise the generated path goes straight to finalization.
                var compositionStep = compositionStepSelector.SelectStep(executionContext);
                if (compositionStep.CanCompose(exportType))
                {
                    Log.Debug($"Calling composition step for {exportType} in {executionContext} context");
                    // The composed path replaces the generated one, and the step receives the same
                    // page positions and contents setting used to build the request. No
                    // cancellation can be requested here.
                    result = await compositionStep.ComposeAsync(
                        result,
                        targetFileName,
                        exportType,
                        availableFiles,
                        comparisonMetadata,
                        summaryPagePosition,
                        changesReportPosition,
                        changesReportContents,
                        CancellationToken.None);
                    Log.Debug($"Composition completed, result: {result}");
                }

                Log.Debug($"Calling ExportFileFinalizer.Finalize with resultPath: {result}, targetFileName: {targetFileName}");
                // The finalizer receives the latest path and the target name; a null return is
                // treated as a failed export, just like a null from generation.
                result = await exportFileFinalizer.FinalizeAsync(result, targetFileName, comparisonMetadata, availableFiles);
                if (result == null)
                {
                    Log.Error($"PostProcessExportFile returned null for {exportType}");
                    throw new InvalidOperationException($"PostProcessExportFile returned null for {exportType}");
                }

                Log.Info($"Successfully generated export: {result}");
                return result;
            }
            catch (Exception ex)
            {
                // Every failure, including the argument checks, is logged with the export type and
                // rethrown with its original stack trace.
                Log.Error($"Failed to generate export {exportType}: {ex.Message}", ex);
                throw;
            }
        }

        /// <summary>
        /// Produces one export per option; index i in optionIds, optionFileExtensions and
        /// optionFileNames together describe one output.
        /// </summary>
        public async Task<ExportTarget[]> GenerateMultipleExportsAsync(
            List<string> optionIds,
            List<string> optionFileExtensions,
            List<string> optionFileNames,
            AvailableFiles availableFiles,
            ComparisonMetadata comparisonMetadata,
            ExportExecutionContext executionContext,
            IViewerRequestClient viewerRequestClient,
            Dictionary<string, NewPagePosition> summaryOverrides,
            Dictionary<string, NewPagePosition> changesReportOverrides,
            Dictionary<string, string> contentsOverrides,
            NewPagePosition defaultSummaryPosition = NewPagePosition.Start,
            NewPagePosition defaultChangesReportPosition = NewPagePosition.Start,
            string defaultChangesReportContents = "filtered",
            Dictionary<string, string> firstPageOverrides = null,
            bool defaultIncludeChangedPagesFirstPage = false)
        {
            // The lists must all have the same length, checked before any file is generated; e.g.
            // counts 3, 3, 2 fail at once with nothing exported.
            if (optionIds.Count != optionFileExtensions.Count || optionFileExtensions.Count != optionFileNames.Count)
            {
                throw new InvalidOperationException("Invalid params for export. Length mismatch.");
            }

            // The result array is filled by index, so entry i always matches option i.
            var exportTargets = new ExportTarget[optionIds.Count];

            for (int index = 0; index < optionIds.Count; ++index)
            {
                // The raw option id string, not the parsed enum, is the key used in every override
                // dictionary below.
                var exportType = EnumUtils.ParseDefined<ExportType>(optionIds[index]);
                var fileExtension = optionFileExtensions[index];
                // "email-body" is parsed as html only for building the file name; the raw
                // extension string is still passed on as the export format.
                var exportFileExtension =
                    EnumUtils.ParseDefined<FileExtension>(optionFileExtensions[index] == "email-body" ? "html" : optionFileExtensions[index], true);

                // The ExportTarget records this name, while the called overload derives its own
                // name from the mapped format before generating.
                var fileName = FileName.Create(optionFileNames[index], exportFileExtension);
                // Each option falls back to the method-wide default when its id has no entry in
                // the override dictionary.
                var itemSummaryPosition = summaryOverrides.ValueOrDefault(optionIds[index], defaultSummaryPosition);
                var itemChangesReportPosition = changesReportOverrides.ValueOrDefault(optionIds[index], defaultChangesReportPosition);
                // The trailing ?? also replaces an override that exists but holds null, so
                // contents is never null for an item.
                var itemChangesReportContents = contentsOverrides.ValueOrDefault(optionIds[index], defaultChangesReportContents) ?? defaultChangesReportContents;
                var firstPageOverride = firstPageOverrides?.ValueOrDefault(optionIds[index]);
                // A missing dictionary or entry keeps the default; only the exact string "include"
                // turns it on, and any other value, e.g. "exclude", turns it off even when the
                // default is true.
                bool itemIncludeChangedPages = firstPageOverride switch
                {
                    null => defaultIncludeChangedPagesFirstPage,
                    "include" => true,
                    _ => false
                };

                // Exports run one after another; an exception from any item ends the loop and
                // propagates, so no array is returned. No conversion callback is passed in batch
                // mode.
                var path = await GenerateExportAsync(exportType, fileExtension, fileName, availableFiles, comparisonMetadata,
                    executionContext, viewerRequestClient, itemSummaryPosition, itemChangesReportPosition,
                    itemChangesReportContents, null, itemIncludeChangedPages);
                exportTargets[index] = new ExportTarget(path, fileName);
            }

            return exportTargets;
        }
    }
}
