/*
 * Copies the selected part of a loaded document into a new temporary file and returns it as a
 * FileLoadedResult, so later steps treat the extract like the loaded file. PrepareStepContext
 * takes the local path from the previous step, and the password and selection from the preparation
 * context. Run picks one extraction by checking in order: slide indices on a PowerPoint file, then
 * a worksheet name on an Excel workbook, then a cell range on an Excel workbook. Each extraction
 * runs on the thread pool and names a temp file from the source path, a kind label and the
 * selection. It then hands the work to an Aspose converter.
 */
using Lornetec.Aspose.Cells;
using Lornetec.Aspose.Slides;
using Lornetec.CompareTool.InputFile;
using Lornetec.DesktopCommunicationUtils;
using Lornetec.Dms;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Logging;
using LocalFile = Lornetec.Dms.LocalFile;

namespace Lornetec.CompareTool.DocumentPreparation.Steps;

/// <summary>
/// Extracts selected portion of a document (Excel worksheet, Excel range, or PowerPoint slides) to a temporary file.
/// </summary>
internal class ExtractSelectionStep(
    AsposePptxConverter pptxConverter,
    AsposeXlsxConverter xlsxConverter,
    ITempFileFactory tempFileFactory,
    PreparationCachingService cache)
    : PreparationStepBase<ExtractSelectionStepContext, FileLoadedResult>(cache)
{
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ExtractSelectionStep));

    public override PreparationStep Step => PreparationStep.ExtractSelection;

    protected override ExtractSelectionStepContext PrepareStepContext(
        DocumentPreparationContext context,
        FileLoadedResult prevStepResult)
    {
        // A missing selection throws here instead of producing a PreparationError like the
        // failures inside Run.
        if (context.SelectionMetadata == null)
        {
            throw new InvalidOperationException("ExtractSelectionStep requires SelectionMetadata");
        }

        return new ExtractSelectionStepContext(
            prevStepResult.LocalFile.FilePath,
            context.Password,
            context.SelectionMetadata);
    }

    protected override async Task<IPreparationResult> Run(
        ContextId contextId,
        ExtractSelectionStepContext context,
        CancellationToken cancellationToken)
    {
        var (sourcePath, password, selectionMetadata) = context;
        var extension = sourcePath.Extension;

        Log.Info($"Extracting selection from {LogSanitizer.LogFileName(sourcePath.Name.ToString())}");

        try
        {
            FilePath extractedFile;

            // PowerPoint presentation with slide indices
            if (selectionMetadata.SlideIndices is { Length: > 0 } && extension.IsPowerPointExtension())
            {
                extractedFile = await ExtractSlideRange(
                    sourcePath,
                    selectionMetadata.SlideIndices,
                    password);
            }
            // Excel workbook with worksheet name
            else if (selectionMetadata.WorksheetName != null && extension.IsExcelWorkbookExtension())
            {
                extractedFile = await ExtractWorksheet(
                    sourcePath,
                    selectionMetadata.WorksheetName,
                    password);
            }
            // Excel workbook with cell range
            else if (selectionMetadata.CellRange != null && extension.IsExcelWorkbookExtension())
            {
                // This branch is reached only when no worksheet name is set. For example,
                // WorksheetName "Q1" with CellRange "A1:B2" extracts the whole Q1 sheet and
                // ignores the range.
                extractedFile = await ExtractCellRange(
                    sourcePath,
                    selectionMetadata.CellRange,
                    password);
            }
            else
            {
                // This branch is also reached when the selection kind does not match the file,
                // such as slide indices on an Excel file or an empty slide array on a PowerPoint
                // file.
                Log.Warn(
                    $"Selection metadata provided but file type not supported or metadata invalid. Extension: {extension}");
                return new PreparationError(
                    $"Unsupported file type for selection extraction: {extension}");
            }

            Log.Info($"Selection extracted successfully: {LogSanitizer.LogFileName(extractedFile.Name.ToString())}");

            // Return the extracted file as a loaded file result (reusing FileLoadedResult)
            var localFile = new LocalFile(extractedFile);
            // The new LocalFile points at the temp file, so steps after this one read the extract
            // rather than the original document.
            return new FileLoadedResult(localFile);
        }
        catch (Exception ex)
        {
            // Any exception from naming, temp-file creation or conversion ends here as a
            // PreparationError carrying its message.
            Log.Error($"Failed to extract selection from {LogSanitizer.LogFileName(context.SourcePath.Name.ToString())}", ex);
            return new PreparationError($"Failed to extract selection: {ex.Message}", ex);
        }
    }

    private Task<FilePath> ExtractWorksheet(FilePath sourcePath, string worksheetName, string password)
    {
        return Task.Run(() =>
        {
            // The synchronous conversion runs on a pool thread. Slashes and backslashes in the
            // sheet name become underscores for the file name, so "Q1/Q2" gives "Q1_Q2".
            Log.Info($"Extracting worksheet '{worksheetName}' from Excel");

            // Create a temp file for the extracted worksheet
            var extractedFileName = ExtractionTempFile.Name(sourcePath.ToString(), "sheet",
                worksheetName.Replace("/", "_").Replace("\\", "_"), "xlsx");
            // The temp file supplies only the target path, which the converter writes to. A null
            // password reaches the converter as an empty string.
            var targetFile = tempFileFactory.FromFileName(extractedFileName).FilePath;

            // Use Aspose.Cells to extract the worksheet
            xlsxConverter.ExtractWorksheet(
                sourcePath.ToString(),
                worksheetName,
                targetFile,
                password ?? string.Empty);

            return targetFile;
        });
    }

    private Task<FilePath> ExtractCellRange(FilePath sourcePath, string cellRange, string password)
    {
        return Task.Run(() =>
        {
            Log.Info($"Extracting range '{cellRange}' from Excel");

            // Create a temp file for the extracted range
            var rangeStr = cellRange.Replace(":", "-").Replace("!", "_");
            // Colons become hyphens and exclamation marks become underscores, so "Sheet1!A1:C10"
            // yields "Sheet1_A1-C10" in the file name.
            var extractedFileName = ExtractionTempFile.Name(sourcePath.ToString(), "range", rangeStr, "xlsx");
            var targetFile = tempFileFactory.FromFileName(extractedFileName).FilePath;

            // Use Aspose.Cells to extract the range
            xlsxConverter.ExtractRange(
                sourcePath.ToString(),
                cellRange,
                targetFile,
                password ?? string.Empty);

            return targetFile;
        });
    }

    private Task<FilePath> ExtractSlideRange(FilePath sourcePath, int[] slideIndices, string password)
    {
        return Task.Run(() =>
        {
            Log.Info($"Extracting {slideIndices.Length} slides from PowerPoint: {string.Join(", ", slideIndices)}");

            // Create a temp file for the extracted slides
            var extractedFileName = ExtractionTempFile.Name(sourcePath.ToString(), "slides",
                string.Join("-", slideIndices), "pptx");
            // The indices are joined with hyphens for the file name, so {0, 2, 5} gives "0-2-5".
            // Unlike the Excel paths, the password is forwarded as received, including null.
            var targetFile = tempFileFactory.FromFileName(extractedFileName).FilePath;

            // Use Aspose.Slides to extract the specific slides
            pptxConverter.ExtractSlidesToPptx(
                sourcePath.ToString(),
                slideIndices,
                targetFile,
                password);

            return targetFile;
        });
    }
}
