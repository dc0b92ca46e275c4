/*
 * Loads Excel workbooks through Aspose.Cells and writes them out as a decrypted XLSX, a PDF, an
 * XLSX converted from SpreadsheetML, or a new XLSX holding one sheet or one cell range. Every
 * public path calls the shared activator before opening a workbook, so the license is in place
 * first. Validate and ConvertFileToPdf link a cancellation token to an InterruptMonitor on the
 * workbook and turn the resulting interrupt error into OperationCanceledException. Before PDF
 * export and extraction, formulas are recalculated when the workbook requests it, and extracted
 * formula cells are replaced by their source values.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Aspose.Cells;
using Lornetec.Docx.Common;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using FileExtension = Lornetec.Utilities.NetStandard.Files.FileExtension;


namespace Lornetec.Aspose.Cells
{
    public class AsposeXlsxConverter : IOfficeFileConverter
    {
        private readonly CellsActivator _activator;


        public AsposeXlsxConverter(CellsActivator activator)
        {
            _activator = activator;
        }
        
        
        /// <summary>
        /// Produces an unencrypted XLSX. A plain XLSX is copied as is. Anything else, encrypted or
        /// in another format, is opened with the password and saved again as XLSX without one. Only
        /// password and interrupt errors are translated; other errors propagate unchanged.
        /// </summary>
        public void Validate(
            string originalFilePath,
            string outputFilePath,
            string password,
            CancellationToken? cancellationToken = default)
        {
            _activator.Activate();

            // A null token means the call cannot be cancelled. A token that is already cancelled
            // throws here, before any file is touched.
            var token = cancellationToken ?? CancellationToken.None;
            token.ThrowIfCancellationRequested();
            var interruptMonitor = new InterruptMonitor();
            // On cancellation, the monitor is interrupted and Aspose fails work on a workbook
            // carrying it with an Interrupted CellsException. The registration is disposed in
            // finally.
            var registration = token.Register(interruptMonitor.Interrupt);

            try
            {
                // Have to figure out whether this is an encrypted OOXML file because g4 validation on decrypted fails
                var file = (FilePath) originalFilePath;
                // Detection reads the file itself, so an encrypted workbook is recognised even
                // with a .xlsx extension.
                var info = FileFormatUtil.DetectFileFormat(originalFilePath);
                if (file.Extension == FileExtension.Xlsx && !info.IsEncrypted)
                {
                    // File.Copy does not overwrite here, so an existing output file makes it
                    // throw.
                    File.Copy(originalFilePath, outputFilePath);    // I.e. no decryption required, nothing throws
                    return;
                }
                
                var workbook = new Workbook(
                    originalFilePath, 
                    new LoadOptions { Password = password }
                )
                {
                    InterruptMonitor = interruptMonitor
                };
                
                // Clearing the password makes the saved XLSX open without one.
                workbook.Settings.Password = string.Empty;
                workbook.Save(outputFilePath, SaveFormat.Xlsx);
            }
            catch (CellsException exception) when (exception.Code == ExceptionType.Interrupted)
            {
                throw new OperationCanceledException(token);
            }
            catch (Exception exception) when (IsInvalidPasswordException(exception))
            {
                throw new InvalidPasswordException("Invalid password.");
            }
            finally
            {
                registration.Dispose();
            }
        }


        /// <summary>
        /// Returns true when Aspose reports IncorrectPassword, or when the message starts with
        /// either prefix below, as tested by StartsWithIgnoringCase. For example, "Invalid password
        /// for file" matches. A null exception yields false.
        /// </summary>
        private static bool IsInvalidPasswordException(Exception exception)
        {
            const string type = "Invalid password";
            const string message = "Please provide password";

            if (exception is CellsException { Code: ExceptionType.IncorrectPassword })
            {
                return true;
            }

            var text = exception?.Message;
            
            return text is not null && (text.StartsWithIgnoringCase(type) || text.StartsWithIgnoringCase(message));
        }


        /// <summary>
        /// Passes null options, so defaults are built from the workbook's measured page fit.
        /// Cancellation is not possible.
        /// </summary>
        public void ConvertFileToPdf(
            string originalFilePath, 
            string outputPdfFilePath, 
            string password = "")
        {
            ConvertFileToPdf(
                originalFilePath: originalFilePath,
                outputPdfFilePath: outputPdfFilePath,
                password: password,
                options: null,
                cancellationToken: CancellationToken.None
            );
        }
        
        
        public void ConvertFileToPdf(
            string originalFilePath,
            string outputPdfFilePath,
            PdfSaveOptions options,
            string password = "")
        {
            ConvertFileToPdf(
                originalFilePath: originalFilePath,
                outputPdfFilePath: outputPdfFilePath,
                options: options,
                password: password,
                cancellationToken: CancellationToken.None
            );
        }


        /// <summary>
        /// Loads with the password, makes sheets visible, builds default options if none are given,
        /// recalculates on request, then saves. Failures other than a wrong password or a
        /// cancellation become PdfConversionException.
        /// </summary>
        public void ConvertFileToPdf(
            string originalFilePath,
            string outputPdfFilePath,
            PdfSaveOptions options,
            string password,
            CancellationToken cancellationToken)
        {
            _activator.Activate();
            
            // This sits outside the try, so an already cancelled token throws directly instead of
            // being wrapped.
            cancellationToken.ThrowIfCancellationRequested();
            var interruptMonitor = new InterruptMonitor();
            using var registration = cancellationToken.Register(interruptMonitor.Interrupt);

            try
            {
                var workbook = new Workbook(
                    originalFilePath,
                    new LoadOptions { Password = password }
                )
                {
                    InterruptMonitor = interruptMonitor
                };

                // Set worksheets to be visible.
                foreach (Worksheet worksheet in workbook.Worksheets)
                {
                    // Every sheet, hidden ones included, is marked visible before the save.
                    worksheet.IsVisible = true;
                }

                if (options is null)
                {
                    // Create PdfSaveOptions
                    options = new PdfSaveOptions();

                    // Set the OnePagePerSheet as true if all the worksheets can be fit into one page per sheet.
                    var fit = SinglePagePerSheet.Measure(workbook);
                    // One page per sheet is used only when every sheet fits both ways. For
                    // example, a sheet 5000 points wide and 20000 tall exceeds the 14400 limit in
                    // height only, so OnePagePerSheet is false but AllColumnsInOnePagePerSheet is
                    // true.
                    options.OnePagePerSheet = fit.HeightFits && fit.WidthFits;
                    options.AllColumnsInOnePagePerSheet = fit.WidthFits;

                    // The recommended values for PDF.
                    options.OptimizationType = PdfOptimizationType.MinimumSize;
                    options.Compliance = PdfCompliance.PdfA1b;
                    options.EmbedStandardWindowsFonts = true;
                }

                // Recalculate formulas first: Aspose otherwise serializes the last-computed cached value, so any
                // volatile/time-dependent snapshot drifts between saves while the logical content stays the same.
                workbook.RecalculateIfStale();

                // Export to PDF format.
                workbook.Save(outputPdfFilePath, options);
            }
            catch (CellsException exception) when (exception.Code == ExceptionType.Interrupted)
            {
                // An exception thrown from one catch clause is not caught by the next, so this
                // cancellation is not wrapped below.
                throw new OperationCanceledException(cancellationToken);
            }
            catch (Exception exception)
            {
                if (IsInvalidPasswordException(exception))
                {
                    throw new InvalidPasswordException("Invalid password.");
                }

                throw new PdfConversionException("Failed to convert Excel file to PDF", exception);
            }
        }


        /// <summary>
        /// Opens the file explicitly as SpreadsheetML, with no password or cancellation, and saves
        /// it as XLSX.
        /// </summary>
        public void ConvertFromSpreadsheetMlFormat(FilePath xmlFilePath, FilePath outputFilePath)
        {
            _activator.Activate();

            const LoadFormat loadFormat = LoadFormat.SpreadsheetML;
            const SaveFormat saveFormat = SaveFormat.Xlsx;

            var workbook = new Workbook((string) xmlFilePath, new LoadOptions(loadFormat));

            workbook.Save((string) outputFilePath, saveFormat);
        }


        public void ExtractWorksheet(
            string sourcePath,
            string worksheetName,
            string outputPath,
            string password = "")
        {
            _activator.Activate();
            
            var sourceWorkbook = new Workbook(sourcePath, new LoadOptions { Password = password });
            // The lookup yields null when no name matches. The error then lists every sheet, for
            // example "Available sheets: Sheet1, Data".
            var srcSheet = sourceWorkbook.Worksheets[worksheetName];
            if (srcSheet == null)
            {
                throw new ArgumentException(
                    $"Worksheet '{worksheetName}' not found in workbook. Available sheets: " +
                    string.Join(", ", sourceWorkbook.Worksheets.Cast<Worksheet>().Select(ws => ws.Name))
                );
            }

            var outputWorkbook = new Workbook();
            // A new workbook starts with a default sheet. It is removed so the copied sheet is the
            // only one and sits at index 0.
            if (outputWorkbook.Worksheets.Count > 0) outputWorkbook.Worksheets.RemoveAt(0);

            // Recalculate once up front (source side) so cell copies carry the fresh snapshot; ExtractWorksheet/ExtractRange
            // otherwise propagate whatever cached volatile value the source worksheets happen to hold.
            sourceWorkbook.RecalculateIfStale();

            outputWorkbook.Worksheets.Add(srcSheet.Name);
            var destSheet = outputWorkbook.Worksheets[0];
            // Copying the whole sheet keeps each cell at the source's row and column, which the
            // value promotion relies on.
            destSheet.Copy(srcSheet);

            // The output then carries values rather than formulas.
            PromoteFormulaResultsToValues(srcSheet, destSheet);

            outputWorkbook.Settings.Password = string.Empty;
            outputWorkbook.Save(outputPath, SaveFormat.Xlsx);
        }

        private static void PromoteFormulaResultsToValues(Worksheet source, Worksheet destination)
        {
            // ToList takes a snapshot because PromoteCellToValue edits cells while they are being
            // enumerated. Each value is read from the source cell at the same position, as the
            // copied formulas have not been calculated.
            foreach (var cell in destination.Cells.Cast<Cell>().Where(cell => !string.IsNullOrEmpty(cell.Formula)).ToList())
            {
                PromoteCellToValue(source.Cells[cell.Row, cell.Column], cell);
            }
        }


        /// <summary>
        /// Copies a block given as "Sheet!A1:C3", "A1:C3" or a single cell to the top-left of a new
        /// workbook's only sheet, together with column widths and row heights.
        /// </summary>
        public void ExtractRange(
            string sourcePath,
            string range,
            string outputPath,
            string password = "")
        {
            _activator.Activate();

            var sourceWorkbook = new Workbook(sourcePath, new LoadOptions { Password = password });

            string? sheetName;
            string cellRange;

            // For example, "Data!B2:C3" gives sheet Data and range B2:C3. Without "!", the first
            // worksheet is used.
            if (range.Contains('!'))
            {
                var parts = range.Split('!');
                sheetName = parts[0];
                cellRange = parts[1];
            }
            else
            {
                sheetName = sourceWorkbook.Worksheets[0].Name;
                cellRange = range;
            }

            var sourceSheet = sourceWorkbook.Worksheets[sheetName];
            if (sourceSheet == null)
            {
                throw new ArgumentException($"Worksheet '{sheetName}' not found in workbook.");
            }

            var outputWorkbook = new Workbook();
            var destSheet = outputWorkbook.Worksheets[0];
            destSheet.Name = sheetName + "_Range";

            var ranges = cellRange.Split(':');
            var startCell = ranges[0];
            // A single cell such as "B2" has no colon and serves as both start and end.
            var endCell = ranges.Length > 1 ? ranges[1] : ranges[0];

            CellsHelper.CellNameToIndex(startCell, out var startRow, out var startCol);
            // Indices are zero-based. B2 gives row 1, column 1 and C3 gives row 2, column 2, so
            // the 2-by-2 block lands at rows 0–1, columns 0–1 of the output.
            CellsHelper.CellNameToIndex(endCell, out var endRow, out var endCol);

            // Recalculate the source once so cell copies carry the fresh snapshot, matching ExtractWorksheet.
            sourceWorkbook.RecalculateIfStale();

            for (var r = startRow; r <= endRow; r++)
            {
                for (var c = startCol; c <= endCol; c++)
                {
                    var srcCell = sourceSheet.Cells[r, c];
                    var destCell = destSheet.Cells[r - startRow, c - startCol];
                    destCell.Copy(srcCell);

                    PromoteCellToValue(srcCell, destCell);
                }
            }

            for (var c = startCol; c <= endCol; c++)
            {
                // Widths and heights shift by the same offset. For a range starting at column C,
                // source column C sets the width of column 0.
                destSheet.Cells.SetColumnWidth(c - startCol, sourceSheet.Cells.GetColumnWidth(c));
            }

            for (var r = startRow; r <= endRow; r++)
            {
                destSheet.Cells.SetRowHeight(r - startRow, sourceSheet.Cells.GetRowHeight(r));
            }

            outputWorkbook.Settings.Password = string.Empty;
            outputWorkbook.Save(outputPath, SaveFormat.Xlsx);
        }
        
        /// <summary>
        /// When the source cell has no formula, the destination keeps whatever the copy gave it.
        /// </summary>
        private static void PromoteCellToValue(Cell source, Cell destination)
        {
            if (string.IsNullOrEmpty(source.Formula))
            {
                return;
            }

            // Preserve the result value before clearing the formula: under Aspose, Cell.Formula must be set null
            // first, because writing Value while a formula is present only stores the value in memory and the
            // serialized file still carries the formula.
            var value = source.Value;
            destination.Formula = null;
            destination.Value = value;
        }
    }
}
