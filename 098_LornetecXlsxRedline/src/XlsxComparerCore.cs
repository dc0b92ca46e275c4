/*
 * Runs one redline comparison of two workbook files and saves the result as a new workbook.
 * Compare loads both inputs, recalculates them if they are stale, turns the right workbook's
 * charts into images, and then pairs sheets with WorksheetAligner. It writes one output sheet per
 * pair: WorksheetComparer handles a matched pair, an unmatched left sheet is copied and marked as
 * deleted, and an unmatched right sheet is marked as inserted. Sheet events go to the shared
 * EventLog. Formulas are then replaced by their values before saving, and the cancellation token
 * drives Aspose's interrupt monitor.
 */
using System.Diagnostics;
using Aspose.Cells;
using Aspose.Cells.Rendering;
using Lornetec.Aspose.Cells;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Xlsx.ChangeList;
using Lornetec.Xlsx.Redline.Comparison;
using Lornetec.Xlsx.Redline.Extensions;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.Xlsx.Redline;

public sealed class XlsxComparerCore
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(XlsxComparerCore));
    
    private readonly FilePath m_left;
    private readonly FilePath m_right;
    
    private readonly ExcelRedlineSettings m_settings;

    private readonly FilePath m_outputPath;
    /// <summary>
    /// Wraps the registry passed in; Compare clears it first, so each run records only its own
    /// sheet events.
    /// </summary>
    private readonly EventLog m_eventLog;
    
    public XlsxComparerCore(
        FilePath left,
        FilePath right,
        ExcelRedlineSettings settings,
        IEventRegistry eventRegistry,
        FilePath outputPath)
    {
        m_left = left;
        m_right = right;
        m_settings = settings;
        
        m_outputPath = outputPath;

        m_eventLog = new EventLog(eventRegistry);
    }

    /// <summary>
    /// Compare two xlsx files at the provided file paths using the given settings.
    /// </summary>
    /// <param name="cancellationToken">Token for cancelling the comparison.</param>
    /// <exception cref="OperationCanceledException" />
    public void Compare(CancellationToken? cancellationToken = null)
    {
        // Restarted before each phase, so each debug line reports only that phase's elapsed
        // milliseconds.
        Stopwatch sw = new Stopwatch();
        sw.Start();
        
        var token = cancellationToken ?? CancellationToken.None;
        var interruptMonitor = new InterruptMonitor();
        // Cancelling the token calls Interrupt on the monitor shared by all three workbooks, so a
        // running Aspose load, calculation or save raises OperationInterrupted; the registration
        // is disposed when Compare returns.
        using var _ = token.Register(interruptMonitor.Interrupt);

        try
        {
            // Explicit checks cover the steps between Aspose calls, where the interrupt monitor is
            // not consulted.
            token.ThrowIfCancellationRequested();
            using global::Aspose.Cells.Workbook workbookL = new global::Aspose.Cells.Workbook((string)m_left)
            {
                InterruptMonitor = interruptMonitor
            };
            Log.Debug($"Loading left workbook: {sw.ElapsedMilliseconds}ms");
            sw.Restart();

            token.ThrowIfCancellationRequested();
            using global::Aspose.Cells.Workbook workbookR = new global::Aspose.Cells.Workbook((string)m_right)
            {
                InterruptMonitor = interruptMonitor
            };
            Log.Debug($"Loading right workbook: {sw.ElapsedMilliseconds}ms");
            sw.Restart();
            
            token.ThrowIfCancellationRequested();
            // A single engine instance, built from one UTC timestamp, serves both recalculations.
            FrozenVolatileCalculationEngine frozenCalcEngine = new(DateTime.UtcNow);
            StaleWorkbookRecalculator.RecalculateIfStale(workbookL, frozenCalcEngine);
            StaleWorkbookRecalculator.RecalculateIfStale(workbookR, frozenCalcEngine);
            
            Log.Debug($"Recalculating stale workbooks: {sw.ElapsedMilliseconds}ms");
            sw.Restart();

            // Only the right workbook's charts are converted; the left workbook keeps its charts.
            ChartComparer.ConvertChartsToImages(workbookR);

            Log.Debug($"Replacing charts with images: {sw.ElapsedMilliseconds}ms");
            
            // Events from any earlier Compare call on this instance are dropped before new ones
            // are recorded.
            m_eventLog.Clear();
            using var outWorkbook = new global::Aspose.Cells.Workbook
            {
                InterruptMonitor = interruptMonitor
            };
            // A new workbook starts with one default sheet. It is renamed before any Add so that
            // its name stays apart from the input sheet names used below, and it is removed once
            // all pairs are written.
            outWorkbook.Worksheets[0].Name = "78685868485";

            sw.Restart();
            // Each pair holds a left sheet, a right sheet or both; ToList lets the count be logged
            // before the loop.
            var sheetPairs = WorksheetAligner.Align(workbookL, workbookR).ToList();

            Log.Debug($"Aligned {sheetPairs.Count} sheets: {sw.ElapsedMilliseconds}ms");
            var sheetPairIndex = 0;
            
            foreach ((Worksheet? sheetL, Worksheet? sheetR) in sheetPairs)
            {
                token.ThrowIfCancellationRequested();
                Log.Debug($"Processing sheets {++sheetPairIndex}: {sheetL?.Name} vs {sheetR?.Name}...");
                sw.Restart();

                // A pair with both sheets null matches none of the three branches and adds no
                // output sheet.
                if (sheetL is not null && sheetR is not null)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    // ReSharper disable once AssignNullToNotNullAttribute
                    Worksheet outSheet = outWorkbook.Worksheets.Add(sheetR.Name);
                    // The sheet log is keyed by the output sheet, so WorksheetComparer records its
                    // events against that sheet.
                    var sheetLog = m_eventLog.GetSheetLog(WorksheetId.From(outSheet));

                    new WorksheetComparer(sheetL, sheetR, outSheet, sheetLog, m_settings)
                        .Compare();

                    // Matched sheets always get a light yellow tab, whatever the markup settings
                    // say.
                    outSheet.TabColor = System.Drawing.Color.LightYellow;

                    // The output sheet takes the right sheet's name; when the left name differs, a
                    // rename from the left name to the right name is logged.
                    if (sheetL.Name != sheetR.Name)
                    {
                        m_eventLog.RenameSheet(WorksheetId.From(outSheet), sheetL.Name, sheetR.Name);
                    }

                    Log.Debug($"Comparing sheets [{sheetL.Name}] and [{sheetR.Name}]: {sw.ElapsedMilliseconds}ms");
                }
                else if (sheetL is not null)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    // ReSharper disable once AssignNullToNotNullAttribute
                    Worksheet outSheet = outWorkbook.Worksheets.Add(sheetL.Name);
                    
                    CopyWorksheetStyle(outSheet, sheetL);

                    // Copies rows 0 through MaxDataRow, a count of MaxDataRow + 1; on a sheet with
                    // no data MaxDataRow is -1, so the count is 0.
                    outSheet.Cells.CopyRows(sheetL.Cells, 0, 0, sheetL.Cells.MaxDataRow + 1);

                    // An empty colour in the settings means no tab colour is applied here.
                    if (!m_settings.MarkupSettings.DeletedColumnColour.IsEmpty)
                    {
                        outSheet.TabColor = m_settings.MarkupSettings.DeletedColumnColour;
                    }

                    // A hidden deleted sheet stays hidden in the output.
                    outSheet.IsVisible = sheetL.IsVisible;
                    
                    // The text and border use the deleted-text colour, and the fill uses the
                    // deleted column colour.
                    AddTextBox(outSheet, "This sheet was deleted.", m_settings.MarkupSettings.DeletedTextStyle.TextColour, m_settings.MarkupSettings.DeletedColumnColour);

                    m_eventLog.DeleteSheet(WorksheetId.From(outSheet));

                    Log.Debug($"Deleting sheet [{sheetL.Name}]: {sw.ElapsedMilliseconds}ms");
                }
                else if (sheetR is not null)
                {
                    // ReSharper disable once PossibleNullReferenceException
                    // ReSharper disable once AssignNullToNotNullAttribute
                    Worksheet outSheet = outWorkbook.Worksheets.Add(sheetR.Name);
                    
                    // Unlike the deleted case, no CopyRows follows; only CopyWorksheetStyle copies
                    // from the right sheet.
                    CopyWorksheetStyle(outSheet, sheetR);

                    if (!m_settings.MarkupSettings.InsertedColumnColour.IsEmpty)
                    {
                        outSheet.TabColor = m_settings.MarkupSettings.InsertedColumnColour;
                    }

                    AddTextBox(outSheet, "This sheet was inserted.", m_settings.MarkupSettings.InsertedTextStyle.TextColour, m_settings.MarkupSettings.InsertedColumnColour);
                    
                    m_eventLog.InsertSheet(WorksheetId.From(outSheet));
                    Log.Debug($"Inserting sheet [{sheetR.Name}]: {sw.ElapsedMilliseconds}ms");
                }
            }
            
            // Drops the default sheet renamed earlier; doing this after the loop means the
            // workbook never has zero sheets while sheets are added.
            outWorkbook.Worksheets.RemoveAt(0);

            sw.Restart();
            // Runs after all sheets exist, so every output sheet, including copied deleted ones,
            // holds values instead of formulas.
            RemoveFormulaFromOutput(outWorkbook);
            Log.Debug($"Removing formula: {sw.ElapsedMilliseconds}ms");

            // After the removal, index 0 is the first sheet from the aligned pairs.
            outWorkbook.Worksheets.ActiveSheetIndex = 0;

            token.ThrowIfCancellationRequested();

            sw.Restart();
            // The cast to string gives Save a plain path, and Save runs only after the last
            // cancellation check.
            outWorkbook.Save((string)m_outputPath);
            Log.Debug($"Saving workbook: {sw.ElapsedMilliseconds}");
        }
        catch (CellsException e) when (e.Code == ExceptionType.OperationInterrupted)
        {
            // This is how we should handle the cancellation, but OperationInterrupted
            // can also be the result of low memory in the host environment.
            // Only when we receive OperationInterrupted after we interrupt the thread,
            // should we know that the cancellation request was the cause.
            throw new OperationCanceledException(token);
        }
    }

    private static void AddTextBox(
        Worksheet worksheet,
        string text,
        System.Drawing.Color colour,
        System.Drawing.Color innerFillColour)
    {
        // The Aspose arguments are upper-left row 0, top offset 20, upper-left column 0, left
        // offset 20, height 40 and width 250, which places the box near the sheet's top-left
        // corner.
        var textbox = worksheet.Shapes.AddTextBox(0, 20, 0, 20, 40, 250);
        textbox.Text = text;

        textbox.Font.Color = colour;
        textbox.Font.Size = 14;
        textbox.Font.IsBold = true;
        
        // An empty fill colour leaves the default fill; the border still uses the text colour.
        if(!innerFillColour.IsEmpty)
        {
            textbox.Fill.FillType = FillType.Solid;
            textbox.Fill.SolidFill.Color = innerFillColour;
        }
        textbox.Line.Weight = 2;
        textbox.Line.SolidFill.Color = colour;

        textbox.TextHorizontalAlignment = TextAlignmentType.Center;
        textbox.TextVerticalAlignment = TextAlignmentType.Center;
    }
    
    /// <summary>
    /// Turns every formula cell into a constant that holds its last computed value and keeps any
    /// per-character formatting.
    /// </summary>
    private static void RemoveFormulaFromOutput(Workbook workbook)
    {
        foreach (Worksheet worksheet in workbook.Worksheets)
        {
            // Visits every row and column pair in the used grid; for example, MaxDataRow 2 and
            // MaxDataColumn 1 give rows 0 to 2 and columns 0 to 1, so six cells.
            var indexes =
                Enumerable.Range(0, worksheet.Cells.MaxDataRow + 1)
                    .Product(Enumerable.Range(0, worksheet.Cells.MaxDataColumn + 1));

            foreach ((int row, int col) in indexes)
            {
                Cell cell = worksheet.Cells[row, col];

                if (cell.Formula is null)
                {
                    continue;
                }

                // The runs and the value are read before the formula is cleared; assigning Value
                // afterwards stores the computed result as a constant.
                FontSetting[]? characters = cell.GetCharacters();
                object value = cell.Value;
                cell.Formula = null;
                cell.Value = value;

                // When GetCharacters gives null, only the value is restored.
                if (characters is not null)
                {
                    cell.SetCharacters(characters);
                }
            }
        }
    }

    private static void CopyWorksheetStyle(Worksheet target, Worksheet source)
    {
        // Worksheet.Copy copies the source sheet's contents and formats into the target.
        target.Copy(source);
    }
}
