/*
 * Converts spreadsheets with Aspose.Cells: it makes an unencrypted XLSX copy for validation,
 * renders PDF output, turns SpreadsheetML into XLSX, and extracts a single sheet or range into a
 * new XLSX. Every public method calls the activator before any workbook is loaded, and loads
 * through CellsCore so linked resources stay bounded. StaleWorkbookRecalculator refreshes formula
 * results before they are rendered or copied. Extraction then replaces copied formulas with the
 * source's computed values.
 */
using Aspose.Cells;
using Aspose.Cells.Rendering;
using Lornetec.Docx.Common;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using static Aspose.Cells.FileFormatUtil;

namespace Lornetec.Aspose.Cells;

public class AsposeXlsxConverter : IOfficeFileConverter
{
    private readonly CellsActivator _activator;

    public AsposeXlsxConverter(CellsActivator activator)
    {
        _activator = activator;
    }

    /// <summary>
    /// Produces an unencrypted XLSX at outputFilePath. Cancellation surfaces as
    /// OperationCanceledException and a wrong or missing password as InvalidPasswordException;
    /// other failures propagate unchanged.
    /// </summary>
    public void Validate(
        string originalFilePath,
        string outputFilePath,
        string password,
        CancellationToken? cancellationToken = null
    )
    {
        _activator.Activate();
        var token = cancellationToken ?? CancellationToken.None;
        token.ThrowIfCancellationRequested();

        // Abort via the library's interrupt monitor; the registration is disposed with the conversion
        var monitor = new InterruptMonitor();
        using var registration = token.Register(monitor.Interrupt);
        try
        {
            var fileFormat = DetectFileFormat(originalFilePath);

            // The extension comes from the path while encryption comes from the detected content,
            // so an encrypted .xlsx still goes through load and resave.
            if (((FilePath)originalFilePath).Extension == FileExtension.XLSX && !fileFormat.IsEncrypted)
            {
                // File.Copy without the overwrite flag fails when outputFilePath already exists.
                File.Copy(originalFilePath, outputFilePath);
                return;
            }

            var workbook = CellsCore.Load(originalFilePath, new LoadOptions { Password = password });
            // Attaching the monitor lets the token stop the save; the interrupt then surfaces as
            // the CellsException caught below.
            workbook.InterruptMonitor = monitor;
            // Clearing the workbook password makes the saved XLSX open without one.
            workbook.Settings.Password = string.Empty;

            workbook.Save(outputFilePath, SaveFormat.Xlsx);
        }
        catch (CellsException e) when (e.Code == ExceptionType.Interrupted)
        {
            // Cancellation does not masquerade as invalid input
            throw new OperationCanceledException(token);
        }
        catch (Exception e) when (CellsCore.IsPasswordError(e))
        {
            throw new InvalidPasswordException("Invalid password.");
        }
    }

    public void ConvertFileToPdf(string originalFilePath, string outputPdfFilePath, string password = "")
    {
        ConvertFileToPdf(originalFilePath, outputPdfFilePath, null, password, CancellationToken.None);
    }

    public void ConvertFileToPdf(
        string originalFilePath,
        string outputPdfFilePath,
        PdfSaveOptions options,
        string password = ""
    )
    {
        ConvertFileToPdf(originalFilePath, outputPdfFilePath, options, password, CancellationToken.None);
    }

    /// <summary>
    /// Unhides every sheet so hidden sheets are rendered too, fills default options only when none
    /// are given, recalculates stale formulas and saves.
    /// </summary>
    public void ConvertFileToPdf(
        string originalFilePath,
        string outputPdfFilePath,
        PdfSaveOptions options,
        string password,
        CancellationToken cancellationToken
    )
    {
        _activator.Activate();
        cancellationToken.ThrowIfCancellationRequested();

        // See Validate
        var monitor = new InterruptMonitor();
        using var registration = cancellationToken.Register(monitor.Interrupt);
        try
        {
            var workbook = CellsCore.Load(originalFilePath, new LoadOptions { Password = password });
            workbook.InterruptMonitor = monitor;

            foreach (Worksheet worksheet in workbook.Worksheets)
            {
                worksheet.IsVisible = true;
            }

            // Example: a sheet 10,000 points tall and 20,000 wide fails the 14,400 width limit, so
            // both flags stay false; one 20,000 tall and 10,000 wide gets
            // AllColumnsInOnePagePerSheet but not OnePagePerSheet.
            if (options is null)
            {
                options = new PdfSaveOptions();
                var fit = SinglePagePerSheet.Measure(workbook);
                options.OnePagePerSheet = fit.HeightFits && fit.WidthFits;
                options.AllColumnsInOnePagePerSheet = fit.WidthFits;
                options.OptimizationType = PdfOptimizationType.MinimumSize;
                options.Compliance = PdfCompliance.PdfA1b;
                options.EmbedStandardWindowsFonts = true;
            }

            // Recalculation comes right before saving, so the PDF shows freshly computed values
            // for workbooks flagged to calculate on open.
            StaleWorkbookRecalculator.RecalculateIfStale(workbook);

            workbook.Save(outputPdfFilePath, options);
        }
        catch (CellsException e) when (e.Code == ExceptionType.Interrupted)
        {
            throw new OperationCanceledException(cancellationToken);
        }
        catch (Exception e)
        {
            // The OperationCanceledException from the previous clause never reaches here, since
            // one catch clause does not handle exceptions thrown by a sibling.
            if (CellsCore.IsPasswordError(e))
            {
                throw new InvalidPasswordException("Invalid password.");
            }

            throw new PdfConversionException("Failed to convert Excel file to PDF", e);
        }
    }

    /// <summary>
    /// The explicit SpreadsheetML format makes CellsCore skip content detection; no password,
    /// cancellation or recalculation applies here.
    /// </summary>
    public void ConvertFromSpreadsheetMlFormat(FilePath xmlFilePath, FilePath outputFilePath)
    {
        _activator.Activate();

        var loadOptions = new LoadOptions(LoadFormat.SpreadsheetML);
        var workbook = CellsCore.Load((string)xmlFilePath, loadOptions);
        workbook.Save((string)outputFilePath, SaveFormat.Xlsx);
    }

    /// <summary>
    /// An unknown sheet name throws ArgumentException listing the available sheet names.
    /// </summary>
    public void ExtractWorksheet(string sourcePath, string worksheetName, string outputPath, string password = "")
    {
        _activator.Activate();

        var workbook = CellsCore.Load(sourcePath, new LoadOptions { Password = password });
        var sourceWorksheet = workbook.Worksheets[worksheetName];
        if (sourceWorksheet == null)
        {
            throw new ArgumentException(
                $"Worksheet '{worksheetName}' not found in workbook. "
                + $"Available sheets: {string.Join(", ", workbook.Worksheets.Cast<Worksheet>().Select(ws => ws.Name))}"
            );
        }

        var newWorkbook = new Workbook();
        // Any default sheet is removed so the extracted sheet is the only one and sits at index 0.
        if (newWorkbook.Worksheets.Count > 0)
        {
            newWorkbook.Worksheets.RemoveAt(0);
        }

        // The source is recalculated because the values written in place of formulas are read from
        // the source cells.
        StaleWorkbookRecalculator.RecalculateIfStale(workbook);

        newWorkbook.Worksheets.Add(sourceWorksheet.Name);
        var targetWorksheet = newWorkbook.Worksheets[0];

        targetWorksheet.Copy(sourceWorksheet);

        ConvertFormulasToValues(sourceWorksheet, targetWorksheet);

        newWorkbook.Settings.Password = string.Empty;
        newWorkbook.Save(outputPath, SaveFormat.Xlsx);
    }

    private static void ConvertFormulasToValues(Worksheet sourceWorksheet, Worksheet targetWorksheet)
    {
        // Formula cells are collected into a list first, so their formulas are not cleared while
        // the cell collection is being enumerated.
        var formulaCells = targetWorksheet.Cells.Cast<Cell>().Where(cell => !string.IsNullOrEmpty(cell.Formula)).ToList();

        foreach (var cell in formulaCells)
        {
            // The value comes from the recalculated source cell at the same position, not from the
            // copy.
            ConvertCellFormulaToValue(sourceWorksheet.Cells[cell.Row, cell.Column], cell);
        }
    }

    /// <summary>
    /// Accepts "Sheet!B2:C3", "B2:C3" (first sheet) or a single cell "B2", copying the cells to the
    /// top-left of a sheet named source name plus "_Range", with widths and heights carried over.
    /// </summary>
    public void ExtractRange(string sourcePath, string range, string outputPath, string password = "")
    {
        _activator.Activate();

        var workbook = CellsCore.Load(sourcePath, new LoadOptions { Password = password });

        string sheetName;
        string rangeSpec;

        if (range.Contains('!'))
        {
            // Only the text before the first '!' and between the first and second '!' is used.
            var parts = range.Split('!');
            sheetName = parts[0];
            rangeSpec = parts[1];
        }
        else
        {
            sheetName = workbook.Worksheets[0].Name;
            rangeSpec = range;
        }

        var sourceWorksheet = workbook.Worksheets[sheetName];
        if (sourceWorksheet == null)
        {
            throw new ArgumentException($"Worksheet '{sheetName}' not found in workbook.");
        }

        var newWorkbook = new Workbook();
        var targetWorksheet = newWorkbook.Worksheets[0];
        targetWorksheet.Name = sheetName + "_Range";

        var rangeParts = rangeSpec.Split(':');
        // Indexes are zero-based: "B2:C3" gives rows and columns 1..2, which land at target rows
        // and columns 0..1.
        CellsHelper.CellNameToIndex(rangeParts[0], out var startRow, out var startCol);
        var endRow = startRow;
        var endCol = startCol;

        // A single cell leaves the end equal to the start, so one cell is copied; an end before
        // the start makes the loops copy nothing.
        if (rangeParts.Length > 1)
        {
            CellsHelper.CellNameToIndex(rangeParts[1], out endRow, out endCol);
        }

        StaleWorkbookRecalculator.RecalculateIfStale(workbook);

        for (var row = startRow; row <= endRow; row++)
        {
            for (var col = startCol; col <= endCol; col++)
            {
                var sourceCell = sourceWorksheet.Cells[row, col];
                var targetCell = targetWorksheet.Cells[row - startRow, col - startCol];

                targetCell.Copy(sourceCell);
                ConvertCellFormulaToValue(sourceCell, targetCell);
            }
        }

        for (var col = startCol; col <= endCol; col++)
        {
            targetWorksheet.Cells.SetColumnWidth(col - startCol, sourceWorksheet.Cells.GetColumnWidth(col));
        }

        for (var row = startRow; row <= endRow; row++)
        {
            targetWorksheet.Cells.SetRowHeight(row - startRow, sourceWorksheet.Cells.GetRowHeight(row));
        }

        newWorkbook.Settings.Password = string.Empty;
        newWorkbook.Save(outputPath, SaveFormat.Xlsx);
    }

    /// <summary>
    /// When the source has a formula, its value is read before the target's formula is cleared,
    /// leaving a constant; otherwise the copy stays as it is.
    /// </summary>
    private static void ConvertCellFormulaToValue(Cell sourceCell, Cell targetCell)
    {
        if (string.IsNullOrEmpty(sourceCell.Formula))
        {
            return;
        }

        var formulaResult = sourceCell.Value;
        targetCell.Formula = null;
        targetCell.Value = formulaResult;
    }
}
