/*
 * Turns a selection described in JSON into a smaller temporary document before the UI starts, so
 * later work sees only the chosen spreadsheet range, worksheet or slides. ExtractSelectionIfNeeded
 * validates its inputs, parses the JSON and picks one extraction by selection field and file
 * extension. Each extraction builds a temp file name, gets a path from the factory and runs a
 * converter on a thread-pool thread. Failures and unsupported cases return the original path, so
 * callers get either the extracted file or their input unchanged.
 */
using Lornetec.Aspose.Cells;
using Lornetec.Aspose.Slides;
using Lornetec.CompareTool.DocumentPreparation;
using Lornetec.CompareTool.InputFile;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Logging;
using log4net;
using System;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace Lornetec.CompareTool.BackgroundWorker.Services
{
    /// <summary>
    /// Handles pre-launch extraction of document selections (spreadsheet ranges and presentation slides)
    /// to avoid UI thread deadlocks in STA applications.
    /// </summary>
    public class PreLaunchExtractionService
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PreLaunchExtractionService));
        /// <summary>
        /// Case-insensitive matching lets camelCase keys such as "cellRange" bind to the
        /// SelectionMetadata properties; the options are built once and shared by every call.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNameCaseInsensitive = true };

        private readonly AsposeXlsxConverter xlsxConverter;
        private readonly AsposePptxConverter pptxConverter;
        private readonly ITempFileFactory tempFileFactory;

        /// <summary>
        /// The converters do the document work and the factory supplies temp file paths; all three
        /// are stored as given and used only by the extraction helpers below.
        /// </summary>
        public PreLaunchExtractionService(AsposeXlsxConverter xlsxConverter, AsposePptxConverter pptxConverter, ITempFileFactory tempFileFactory)
        {
            this.xlsxConverter = xlsxConverter;
            this.pptxConverter = pptxConverter;
            this.tempFileFactory = tempFileFactory;
        }

        /// <summary>
        /// Extracts a specific selection (spreadsheet range, worksheet or presentation slides) from a file before the UI launches.
        /// </summary>
        /// <param name="filePath">The path to the file to extract from.</param>
        /// <param name="selectionJson">The JSON string containing selection details (CellRange or WorksheetName for Excel, SlideIndices for PowerPoint).</param>
        /// <param name="password">Optional password.</param>
        /// <returns>The path to the extracted file, or the original path if no extraction was needed.</returns>
        public async Task<FilePath> ExtractSelectionIfNeeded(FilePath filePath, string selectionJson, string password)
        {
            // Without both a path and selection JSON there is nothing to extract, so the input
            // path is handed back unchanged, even when it is null or empty.
            if (string.IsNullOrEmpty(filePath) || string.IsNullOrEmpty(selectionJson))
            {
                return filePath;
            }

            // A missing file is logged and passed through instead of raising an error.
            if (!File.Exists(filePath))
            {
                Log.Warn($"File does not exist, cannot extract selection: {LogSanitizer.LogFilePath(filePath)}");
                return filePath;
            }

            try
            {
                Log.Info($"Parsing selection metadata for pre-launch extraction: {selectionJson}");
                // Malformed JSON throws JsonException, which the catch below turns into a
                // pass-through; the literal JSON null yields a null object, which is handled next.
                var selection = JsonSerializer.Deserialize<SelectionMetadata>(selectionJson, JsonOptions);

                if (selection == null)
                {
                    Log.Warn("Failed to deserialize selection metadata, skipping extraction");
                    return filePath;
                }

                // Extract based on selection type and file type
                var extension = filePath.Extension;

                // Branches are tested in order, so when CellRange and WorksheetName are both set
                // for a workbook the range wins; slides need a non-empty index array and a
                // PowerPoint extension.
                if (selection.CellRange != null && extension.IsExcelWorkbookExtension())
                {
                    Log.Info($"Extracting Excel range '{selection.CellRange}' before UI launch");
                    return await ExtractExcelRange(filePath, selection.CellRange, password);
                }
                else if (selection.WorksheetName != null && extension.IsExcelWorkbookExtension())
                {
                    Log.Info($"Extracting Excel worksheet '{selection.WorksheetName}' before UI launch");
                    return await ExtractExcelWorksheet(filePath, selection.WorksheetName, password);
                }
                else if (selection.SlideIndices is { Length: > 0 } && extension.IsPowerPointExtension())
                {
                    Log.Info($"Extracting PowerPoint slides {string.Join(", ", selection.SlideIndices)} before UI launch");
                    return await ExtractPowerPointSlides(filePath, selection.SlideIndices, password);
                }
                else
                {
                    // Reached when a selection field does not fit the file type, e.g. SlideIndices
                    // with an .xlsx path, or when no field is set.
                    Log.Warn($"Selection metadata provided but file type not supported or metadata invalid. Extension: {extension}");
                    return filePath;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from parsing or from the awaited extraction tasks land here, so a
                // failed extraction falls back to returning the original path.
                Log.Error($"Failed to extract selection from file: {LogSanitizer.LogFilePath(filePath)}", ex);
                return filePath;
            }
        }

        /// <summary>
        /// Runs the range extraction on the thread pool; any exception from the converter surfaces
        /// when the caller awaits the returned task.
        /// </summary>
        private Task<FilePath> ExtractExcelRange(FilePath path, string cellRange, string password)
        {
            return Task.Run(() =>
            {
                Log.Info($"Extracting range '{cellRange}' from Excel file: {LogSanitizer.LogFileName(Path.GetFileName(path))}");

                // Makes the range safe for a file name: "Sheet1!A1:C3" becomes "Sheet1_A1-C3"
                // before being combined with the source path and the "range" tag.
                var rangeName = cellRange.Replace(":", "-").Replace("!", "_");
                var fileName = ExtractionTempFile.Name(path, "range", rangeName, "xlsx");
                // Only the path is taken from the factory's temp file; the converter writes its
                // output there.
                var tempFile = tempFileFactory.FromFileName(fileName).FilePath;

                // Extract the range to a new Excel file
                xlsxConverter.ExtractRange(path, cellRange, tempFile, password ?? string.Empty);

                Log.Info($"Excel range extracted successfully: {LogSanitizer.LogFileName(fileName)}");
                return tempFile;
            });
        }

        private Task<FilePath> ExtractExcelWorksheet(FilePath path, string worksheetName, string password)
        {
            return Task.Run(() =>
            {
                Log.Info($"Extracting worksheet '{worksheetName}' from Excel file: {LogSanitizer.LogFileName(Path.GetFileName(path))}");

                // Slashes are replaced only for the file name, e.g. "Q1/Q2" becomes "Q1_Q2"; the
                // converter still receives the unmodified worksheetName.
                var worksheet = worksheetName.Replace("/", "_").Replace("\\", "_");
                var fileName = ExtractionTempFile.Name(path, "sheet", worksheet, "xlsx");
                var tempFile = tempFileFactory.FromFileName(fileName).FilePath;

                // Extract the full worksheet to a new Excel file
                xlsxConverter.ExtractWorksheet(path, worksheetName, tempFile, password ?? string.Empty);

                Log.Info($"Excel worksheet extracted successfully: {LogSanitizer.LogFileName(fileName)}");
                return tempFile;
            });
        }

        /// <summary>
        /// Follows the workbook helpers' pattern, but the password is forwarded as received,
        /// without the empty-string substitution used for spreadsheets.
        /// </summary>
        private Task<FilePath> ExtractPowerPointSlides(FilePath path, int[] slideIndices, string password)
        {
            return Task.Run(() =>
            {
                Log.Info($"Extracting {slideIndices.Length} slides from PowerPoint: {string.Join(", ", slideIndices)}");

                // Indices are joined with hyphens for the name, so [1, 3, 5] yields the fragment
                // "1-3-5" under the "slides" tag.
                var fileName = ExtractionTempFile.Name(path, "slides", string.Join("-", slideIndices), "pptx");
                var tempFile = tempFileFactory.FromFileName(fileName).FilePath;

                // Extract the slides to a new PowerPoint file
                pptxConverter.ExtractSlidesToPptx(path, slideIndices, tempFile, password);

                Log.Info($"PowerPoint slides extracted successfully: {LogSanitizer.LogFileName(fileName)}");
                return tempFile;
            });
        }
    }
}
