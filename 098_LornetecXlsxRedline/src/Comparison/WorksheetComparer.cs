/*
 * Compares two worksheets cell by cell, writes a marked-up copy into a result worksheet and
 * records structural and content changes in a change log. Compare runs the steps in order: it
 * aligns columns, then aligns rows using those column alignments, then copies the right sheet into
 * the result, inserts blank rows and columns for left-only entries, and marks up each aligned
 * cell. Afterwards it restores merged areas, copies images, and sets sizes, view and error-check
 * options on the result. A per-sheet edit budget can stop markup partway through, leaving later
 * rows greyed with a notice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Drawing;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xlsx.ChangeList;
using Lornetec.Xlsx.ChangeList.Events;
using Lornetec.Xlsx.Redline.Comparison.RowAlignment;
using Lornetec.Xlsx.Redline.Extensions;
using log4net;
using Aspose.Cells;
using Aspose.Cells.Drawing;
using Aspose.Cells.Pivot;
using ErrorCheckType = Aspose.Cells.ErrorCheckType;
using CellRef = Lornetec.Xlsx.ChangeList.Events.EditScope.CellRef;

namespace Lornetec.Xlsx.Redline.Comparison
{
    /// <summary>
    /// Provides a method for comparing two Excel worksheets and marking up the result with red/green
    /// </summary>
    internal class WorksheetComparer
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(WorksheetComparer));

        private readonly ExcelRedlineSettings settings;
        /// <summary>
        /// Built on the same change log as this class, so cell-level markup and the structural
        /// events here land in one log.
        /// </summary>
        private readonly CellComparer cellComparer;
        private readonly Worksheet left;
        private readonly Worksheet right;
        private readonly Worksheet result;
        private readonly WorksheetLog changeLog;
        /// <summary>
        /// These are counts, not indices: MaxDataRow and MaxDataColumn give the last used
        /// zero-based index. They size the identity alignments used when edit detection is off or
        /// unavailable.
        /// </summary>
        private readonly int maxRow;
        private readonly int maxColumn;

        public WorksheetComparer(Worksheet left, Worksheet right, Worksheet result, WorksheetLog changeLog,
            ExcelRedlineSettings settings)
        {
            this.settings = settings;

            cellComparer = new CellComparer(changeLog, settings);

            this.left = left;
            this.right = right;
            this.result = result;
            this.changeLog = changeLog;
            // Example: left's last data row is 9 and right's is 14, so maxRow is 15 and an
            // identity alignment covers rows 0 to 14.
            maxRow = Math.Max(left.Cells.MaxDataRow, right.Cells.MaxDataRow) + 1;
            maxColumn = Math.Max(left.Cells.MaxDataColumn, right.Cells.MaxDataColumn) + 1;
        }

        public void Compare()
        {
            var sw = new Stopwatch();
            sw.Start();
            // With column edit detection off, each column i maps to itself as (i, i), so no column
            // is ever treated as inserted or deleted.
            var columnAlignments = settings.DetectColumnEdits
                ? ColumnAligner.AlignColumns(left, right).ToList()
                : Enumerable.Range(0, maxColumn).Select(i => new MaybePair(i, i)).ToList();
            
            log.Debug($"Aligning Columns: {sw.ElapsedMilliseconds}ms");
            sw.Restart();
            // Row alignment takes the column alignments as input, so columns must be aligned
            // first.
            var rowAlignments = GetRowAlignments(columnAlignments);
            log.Debug($"Aligning Rows: {sw.ElapsedMilliseconds}ms");
            sw.Restart();
            // This step copies the right sheet into the result and inserts rows and columns. It
            // must run before the merged-cell, size and view adjustments below, which act on that
            // copy.
            ComparisonMarkup(rowAlignments, columnAlignments);
            log.Debug($"Comparing Cells: {sw.ElapsedMilliseconds}ms");
            
            // Merged areas are only reworked when both sheets have at least one; otherwise the
            // result keeps what the copy of the right sheet produced.
            if (left.Cells.GetMergedAreas().Any() && right.Cells.GetMergedAreas().Any())
            {
                var mergedCellAligner = new MergedCellAligner(left, right, rowAlignments, columnAlignments);
                mergedCellAligner.TryToPreserveMergedCells(result);
            }

            ChartComparer.CopyImages(right, result);

            // Fit the width and height of the cells so they show up properly, then attempt to shrink 
            // them to email-friendly size
            KeepLeftRowHeightsRightColWidths(rowAlignments, columnAlignments, left, right, result);
            AutoFitColumns(result);
            SelectA1(result);
            ActivateErrorCheckingForFormulae(result);
        }

        /// <summary>
        /// Walks every aligned cell position, marks up the result cell and counts edits against a
        /// budget. Once the budget reaches zero, rows after that point are no longer marked up.
        /// </summary>
        private void ComparisonMarkup(IReadOnlyList<MaybePair> rowAlignments, IReadOnlyList<MaybePair> columnAlignments)
        {
            // The cap applies only when IsExcelMaximumChangesPerSheetEnabled is true; when it is
            // false the budget is int.MaxValue and the rewrite row is never reached in practice.
            var maxCellEditsPerSheet = settings.IsExcelMaximumChangesPerSheetEnabled
                ? settings.MaximumCellEditsPerSheet
                : int.MaxValue;
            // Stays null until the budget first hits zero; from then on it holds the result row
            // where that happened.
            int? rowWhenSpreadsheetMarkedAsRewrite = null;
            
            // Structural insert and delete events are logged before any cell-level event is
            // written.
            LogChangedColumns(columnAlignments);
            LogChangedRows(rowAlignments);

            // Nothing has really changed yet, so we can just copy the right worksheet
            result.Copy(right);
            result.IsVisible = true;
            // Pivot tables are removed from the copy. Cells inside either side's pivot range are
            // instead filled by plain cell copies in the loop below.
            result.PivotTables.Clear();

            // Each alignment index is already a final result position. Inserting in ascending
            // order therefore shifts the later right-side columns into place. Example: alignments
            // (0,0),(1,null),(2,1) insert a blank at 1, moving right column 1 to result column 2.
            foreach (var p in columnAlignments
                    .Select((p, i) => (p.Left, p.Right, index: i))
                    .Where(p => p.Right is null).ToList())
            {
                result.Cells.InsertColumn(p.index);
            }

            // Same as for columns: each left-only row gets a blank row at its alignment index, in
            // ascending order.
            foreach (var p in rowAlignments
                    .Select((p, i) => (p.Left, p.Right, index: i))
                    .Where(p => p.Right is null).ToList())
            {
                result.Cells.InsertRow(p.index);
            }

            // TableRange2 is read from the original left and right sheets. Pivot membership is
            // judged on source positions, not on result positions.
            var leftPivotRanges = left.PivotTables.Select(p => p.TableRange2).ToList();
            var rightPivotRanges = right.PivotTables.Select(p => p.TableRange2).ToList();

            // Visits every combination of row alignment and column alignment. leftPos or rightPos
            // is null when that side has no row or no column at this position.
            foreach (var (leftPos, rightPos, resultPos) in CreateAlignmentTuples(rowAlignments, columnAlignments))
            {
                var leftCell = leftPos?.ToCell(left);
                var rightCell = rightPos?.ToCell(right);
                var resultCell = resultPos.ToCell(result);
                // Only rows strictly after the row where the budget ran out are skipped. The rest
                // of that row is still marked up normally.
                var tooManyChanges = rowWhenSpreadsheetMarkedAsRewrite != null &&
                                     resultCell.Row > rowWhenSpreadsheetMarkedAsRewrite;

                // Formulas are registered before the budget check, so the log gets formula entries
                // even for cells that are no longer marked up.
                RegisterFormulaChange(leftCell, rightCell, resultCell);

                if (tooManyChanges)
                {
                    if (rightCell == null && leftCell != null)
                    {
                        // A left-only cell sits in a blank inserted row or column. It still
                        // receives the left text as a plain value so the deleted content stays
                        // visible without markup.
                        resultCell.PutValue(leftCell.DisplayStringValue);
                    }

                    continue;
                }

                if (leftCell.IsInArea(leftPivotRanges) || rightCell.IsInArea(rightPivotRanges))
                {
                    resultCell.Copy(rightCell ?? leftCell);
                }

                // The guard on the first case calls CompareCellContents, which writes markup into
                // resultCell as a side effect. Only if it reports no difference do the greyscale
                // and plain-match cases apply.
                switch ((leftCell, rightCell))
                {
                    // A detected difference is logged as a data modification and uses one unit of
                    // the edit budget.
                    case (not null, not null) when CompareCellContents(leftCell, rightCell, resultCell):
                        changeLog.ModifyData(EditScope.CellRef.From(resultCell));
                        maxCellEditsPerSheet--;
                        break;
                    case (not null, not null) when settings.ShowMatchesInGreyscale:
                        MakeGrayscale(resultCell);
                        break;
                    case (not null, not null):
                        break;
                    // A cell present only on the left is marked as deleted and spends one unit of
                    // budget. A right-only cell is handled the same way as an insertion.
                    case (not null, null):
                        cellComparer.MarkupCellDelIns(CellOperationType.Deletion, leftCell, resultCell);
                        maxCellEditsPerSheet--;
                        break;
                    case (null, not null):
                        cellComparer.MarkupCellDelIns(CellOperationType.Insertion, rightCell, resultCell);
                        maxCellEditsPerSheet--;
                        break;
                    // Both cells are null when the row exists on one side and the column only on
                    // the other. Example: a right-only row crossing a left-only column. This case
                    // consumes no budget.
                    default:
                        // The first component of resultPos is the row index, as built in
                        // CreateAlignmentTuples. The cell takes its insertion or deletion type
                        // from its row. Example: row (null, 4) gives Insertion; row (3, null)
                        // gives Deletion.
                        var (leftRow, rightRow) = rowAlignments[resultPos.Left];
                        var cellOperationType = leftRow is null && rightRow is not null
                            ? CellOperationType.Insertion
                            : CellOperationType.Deletion;
                        cellComparer.MarkupCellDelIns(cellOperationType, null, resultCell);
                        break;
                }

                // The test is equality, so the marker is set only once even though the counter
                // keeps dropping below zero afterwards.
                if (maxCellEditsPerSheet == 0 && rowWhenSpreadsheetMarkedAsRewrite == null)
                {
                    rowWhenSpreadsheetMarkedAsRewrite = resultCell.Row;
                }
            }

            if (rowWhenSpreadsheetMarkedAsRewrite != null)
            {
                // Greying starts one row below the marker, matching the strict comparison used for
                // tooManyChanges.
                ClearFormatFromRemainingCells(rowWhenSpreadsheetMarkedAsRewrite.Value + 1);
            }

            cellComparer.AddFormulaChangeMessages(result, rowAlignments);
        }

        /// <summary>
        /// Indices passed to the log are result positions. A pair with no left column is logged as
        /// an insertion, and one with no right column as a deletion.
        /// </summary>
        private void LogChangedColumns(IReadOnlyList<MaybePair> columnAlignments)
        {
            foreach (var (p, newColIndex) in columnAlignments.SelectWithIndex())
            {
                var (leftCol, rightCol) = p;

                if (leftCol is null)
                {
                    changeLog.InsertCol(newColIndex);
                }

                if (rightCol is null)
                {
                    changeLog.DeleteCol(newColIndex);
                }
            }
        }

        private void LogChangedRows(IReadOnlyList<MaybePair> rowAlignments)
        {
            foreach (var (p, newRowIndex) in rowAlignments.SelectWithIndex())
            {
                var (leftRow, rightRow) = p;

                if (leftRow is null)
                {
                    changeLog.InsertRow(newRowIndex);
                }

                if (rightRow is null)
                {
                    changeLog.DeleteRow(newRowIndex);
                }
            }
        }

        /// <summary>
        /// Registers a formula pair whenever either side has one, even if both formulas are equal.
        /// Cells without formulas on both sides are skipped.
        /// </summary>
        private void RegisterFormulaChange(Cell leftCell, Cell rightCell, Cell result)
        {
            var leftFormula = leftCell?.Formula;
            var rightFormula = rightCell?.Formula;

            if (leftFormula == null && rightFormula == null)
            {
                return;
            }

            var scope = EditScope.CellRef.From(result);
            changeLog.RegisterFormula(scope, leftFormula, rightFormula);
        }

        /// <summary>
        /// Produces, for each result position, the matching left and right positions. Each side
        /// comes from combining the row and column alignments and converting with ToPair.
        /// </summary>
        private static IEnumerable<(Pair? left, Pair? right, Pair result)> CreateAlignmentTuples(
            IEnumerable<MaybePair> rowAlignments, IEnumerable<MaybePair> columnAlignments)
        {
            foreach (var ((rowAlignment, rowIndex), (colAlignment, colIndex)) in rowAlignments.SelectWithIndex()
                         .Product(columnAlignments.SelectWithIndex()))
            {
                var leftPair = (MaybePair)(rowAlignment.Left, colAlignment.Left);

                var rightPair = (MaybePair)(rowAlignment.Right, colAlignment.Right);

                var resultPair = (Pair)(rowIndex, colIndex);

                yield return (leftPair.ToPair(), rightPair.ToPair(), resultPair);
            }
        }

        /// <summary>
        /// Chooses how rows are aligned. Detection off gives identity. If either sheet is large,
        /// the quick aligner is tried, falling back to identity if it fails. Otherwise the
        /// text-diff aligner is used only when both sheets pass IsSpreadSheetTextSearchable, and
        /// identity is used in every other case.
        /// </summary>
        private List<MaybePair> GetRowAlignments(IReadOnlyList<MaybePair> columnAlignments)
        {
            if (!settings.DetectRowEdits)
            {
                return Enumerable.Range(0, maxRow).Select(i => new MaybePair(i, i)).ToList();
            }

            if (LargerThan1000Rows(left) || LargerThan1000Rows(right))
            {
                if (QuickRowAligner.TryAlignRows(left, right, columnAlignments, out var fastPassedResult))
                {
                    return fastPassedResult.ToList();
                }

                return Enumerable.Range(0, maxRow).Select(i => new MaybePair(i, i)).ToList();
            }

            if (IsSpreadSheetTextSearchable(left) && IsSpreadSheetTextSearchable(right))
            {
                var pairs = TextDiffRowAligner.AlignRows(left, right, columnAlignments);
                return pairs.ToList();
            }

            return Enumerable.Range(0, maxRow).Select(i => new MaybePair(i, i)).ToList();
        }

        private static bool LargerThan1000Rows(Worksheet worksheet)
        {
            // MaxDataRow is zero-based. Example: data in rows 0 to 1000 gives 1000 and is not
            // counted as large; one more row makes it large.
            return worksheet.Cells.MaxDataRow > 1000;
        }

        private static bool IsSpreadSheetTextSearchable(Worksheet worksheet)
        {
            // Only the Formula of the value built by SimpleColumn.From for column 0 is checked;
            // the sheet qualifies when that formula is null or empty.
            var cell = SimpleColumn.From(worksheet, 0);

            return (cell.Formula).IsNullOrEmpty();
        }

        /// <summary>
        /// Returns true if either enabled comparison finds a difference. The use of |= means the
        /// formula comparison still runs, and can add its own markup, after a value difference.
        /// </summary>
        private bool CompareCellContents(Cell leftCell, Cell rightCell, Cell markupCell)
        {
            var valuesDiffer = false;

            if (SettingsExtensions.ShouldCompareCellValues(settings.RedlineCompareType))
            {
                valuesDiffer = cellComparer.CompareValues(leftCell, rightCell, markupCell);
            }

            if (SettingsExtensions.ShouldCompareCellFormulas(settings.RedlineCompareType))
            {
                valuesDiffer |= cellComparer.CompareFormulas(leftCell, rightCell, markupCell);
            }
            
            return valuesDiffer;
        }

        /// <summary>
        /// After doing the comparison, the row height of LHS row i should equal RHS row i, and
        /// the width of LHS col i should equal RHS col i
        /// </summary>
        private static void KeepLeftRowHeightsRightColWidths(IEnumerable<MaybePair> rowAlignments,
            IEnumerable<MaybePair> columnAlignments, Worksheet left, Worksheet right, Worksheet result)
        {
            // Each result row takes the right row's height when the row exists on the right,
            // otherwise the left row's height, capped at 400.
            foreach (var (p, i) in rowAlignments.SelectWithIndex())
            {
                var (leftIndex, rightIndex) = p;
                var height = rightIndex == null
                    ? left.Cells.GetRowHeight(leftIndex.AssertHasValue())
                    : right.Cells.GetRowHeight(rightIndex.Value);
                result.Cells.SetRowHeight(i, Math.Min(height, 400));
            }

            // Columns follow the same rule as rows, with widths capped at 255.
            foreach (var (p, i) in columnAlignments.SelectWithIndex())
            {
                var (leftIndex, rightIndex) = p;
                var width = rightIndex == null
                    ? left.Cells.GetColumnWidth(leftIndex.AssertHasValue())
                    : right.Cells.GetColumnWidth(rightIndex.Value);
                result.Cells.SetColumnWidth(i, Math.Min(width, 255));
            }
        }

        /// <summary>
        /// Autofits all columns, then keeps each new width only if it stays within 1 to 1.75 times
        /// the earlier width. Examples: 10 becoming 20 reverts to 10, and 10 becoming 8 reverts to
        /// 10. Also, 30 becoming 40 exceeds the 35 cap and is set to max(30, 35) = 35, while 10
        /// becoming 15 is kept.
        /// </summary>
        private static void AutoFitColumns(Worksheet worksheet, int defaultMaxColumnWidth = 35)
        {
            defaultMaxColumnWidth = Math.Min(defaultMaxColumnWidth, 255);

            List<double> GetColumnWidths()
            {
                return Enumerable.Range(0, worksheet.Cells.MaxDataColumn + 1).Select(c => worksheet.Cells.GetColumnWidth(c))
                    .ToList();
            }

            var initialWidths = GetColumnWidths();
            
            worksheet.AutoFitColumns();
            
            var finalAutoFitWidths = GetColumnWidths();

            var colWidths = EnumerableExtensions.Zip(initialWidths, finalAutoFitWidths).SelectWithIndex();

            // if the translation is vaguely along the same lines, keep the autofit width,
            // but if it is way wider, set it to the original width
            // This is mostly to fix an issue with newline characters being placed into
            // cells and affecting row heights
            foreach (var (p, i) in colWidths)
            {
                var (initialWidth, autofitWidth) = p;
                
                if (autofitWidth < initialWidth || autofitWidth > 1.75 * initialWidth)
                {
                    worksheet.Cells.SetColumnWidth(i, initialWidth);
                }
                else if (autofitWidth > defaultMaxColumnWidth)
                {
                    worksheet.Cells.SetColumnWidth(i, Math.Max(initialWidth, defaultMaxColumnWidth));
                }
            }
        }

        /// <summary>
        /// Black text over empty, white or black fill is left unchanged. Any other cell gets a
        /// lightened grey version of its fill and black text. The StyleFlag limits the change to
        /// shading and font colour.
        /// </summary>
        private static void MakeGrayscale(Cell markupCell)
        {
            var cellStyle = markupCell.GetStyle();
            if (cellStyle.Font.Color == Color.Black && 
                cellStyle.ForegroundColor.IsAnyOf(Color.Empty, Color.White, Color.Black))
            {
                return;
            }

            cellStyle.ForegroundColor = cellStyle.ForegroundColor.ToGreyscale().Lighten(0.7);
            cellStyle.Font.Color = Color.Black;
            markupCell.SetStyle(cellStyle, new StyleFlag { CellShading = true, FontColor = true });
        }

        // Not exactly sure why its necessary to set the first cell blank as active when you 
        // copy over formulas, but is definitely necessary
        private static void SelectA1(Worksheet worksheet)
        {
            // Resets the active cell and scroll position to the top-left corner of the sheet.
            worksheet.ActiveCell = "A1";
            worksheet.FirstVisibleRow = 0;
            worksheet.FirstVisibleColumn = 0;
        }

        /// <summary>
        /// Without this, Aspose turns on error checking for some of the cells being referenced in any
        /// recently changed formulae
        /// </summary>
        private static void ActivateErrorCheckingForFormulae(Worksheet worksheet)
        {
            // An empty sheet reports -1 for both maxima, so there is no range to apply the option
            // to.
            if (worksheet.Cells.MaxDataRow < 0 || worksheet.Cells.MaxDataColumn < 0)
            {
                return;
            }
            var errorOptions = worksheet.ErrorCheckOptions;
            // Add returns the index of the new option, which is then used to fetch it.
            var errorOption = errorOptions[errorOptions.Add()];
            errorOption.SetErrorCheck(ErrorCheckType.InconsistFormula, false);
            // Covers the whole data area, from A1 to the last used row and column.
            var completerows = CellArea.CreateCellArea(0, 0, worksheet.Cells.MaxDataRow, worksheet.Cells.MaxDataColumn);
            errorOption.AddRange(completerows);
        }

        /// <summary>
        /// Some of our docs get extremely slow when there are a very large number of cells marked
        /// up with colors and changes. This will limit our markup, ensure we don't slow the sheet down, 
        /// and clearly communicate what's wrong to the end user
        /// </summary>
        private void ClearFormatFromRemainingCells(int row)
        {
            // Number of rows from the given row through the last data row. Example: MaxDataRow 99
            // and row 60 give 40 rows; a non-positive count means nothing lies below the cutoff.
            var count = result.Cells.MaxDataRow - row + 1;
            if (count <= 0) return;

            int lastCol = result.Cells.MaxDataColumn;
            
            var rng = result.Cells.CreateRange(row, 0, count, lastCol + 1);

            // clear the background
            var styleFlag = new StyleFlag { CellShading = true };
            var clearStyle = result.Workbook.CreateStyle();
            clearStyle.ForegroundColor = Color.Gray;
            clearStyle.Pattern = BackgroundType.Solid;
            // Only the shading is overwritten; the StyleFlag keeps the cells' fonts, borders and
            // values.
            rng.ApplyStyle(clearStyle, styleFlag);
            
            // insert the message
            var textBox = result.Shapes.AddTextBox(row, 10, 0, 150, 60, 250);
            textBox.Text = $"This sheet has more than {settings.MaximumCellEditsPerSheet} edits. The rest of the changes are not marked up.";
            textBox.Line.SolidFill.Color = Color.Red;
            textBox.Line.Weight = 2;
        }
    }
}
