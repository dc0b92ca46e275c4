using System.Collections.Generic;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;

namespace Lornetec.Sweeper.Engine.Cleaners.Xlsx
{
    /// <summary>
    ///     Handles cell formulas.
    /// </summary>
    /// <remarks>
    ///     Removing or replacing formulas may require clearing the calcChain (this is
    ///     handled by the FileCleaner pipeline for XLSX).
    /// </remarks>
    internal sealed class Formulas : IStep
    {
        public void Scan(SpreadsheetDocument doc, FileScanBuilder report)
        {
            foreach (var (sheetName, formulaCells) in EnumerateFormulaCells(doc))
            {
                var location = BuildLocation(sheetName, formulaCells);
                report.Add(new MetadataEntry.Formula(location));
            }
        }

        public void Clean(
            IPolicy policy,
            SpreadsheetDocument doc,
            FileCleaningBuilder report,
            XlsxCleaningContext ctx)
        {
            // All formula cells of a sheet form one entry with one action, so a policy can never
            // keep some formulas of a sheet and drop others.
            foreach (var (sheetName, formulaCells) in EnumerateFormulaCells(doc))
            {
                var location = BuildLocation(sheetName, formulaCells);
                var entry = new MetadataEntry.Formula(location);
                var action = policy.GetAction(report.Path, entry);

                // The same action is applied to every formula cell in the sheet.
                foreach (var cell in formulaCells)
                {
                    switch (action)
                    {
                        case CleaningAction.Preserve:
                            // Keep formula
                            break;

                        case CleaningAction.Remove:
                            ClearFormula(cell);
                            // Any changed formula marks the calculation chain dirty so the
                            // pipeline can clear references to formulas that no longer exist.
                            ctx.CalcChainDirty = true;
                            break;

                        case CleaningAction.StringReplace sr:
                            // The formula is cleared before the value is set, so the cell ends up
                            // holding a plain string rather than a formula with a replaced cached
                            // result.
                            ClearFormula(cell);
                            SetCachedValue(cell, sr.Value);
                            ctx.CalcChainDirty = true;
                            break;

                        default:
                            // Only Preserve, Remove and StringReplace are valid; anything else
                            // aborts with the offending type named.
                            throw new System.InvalidOperationException($"Unexpected clean action for formulas: {action.GetType().Name}");
                    }
                }

                report.Add(entry, action);
            }
        }

        /// <summary>
        ///     Enumerates cells that contain formulas.
        /// </summary>
        private static IEnumerable<(string sheetName, List<Cell> cells)> EnumerateFormulaCells(
            SpreadsheetDocument doc)
        {
            var workbookPart = doc.WorkbookPart;
            if (workbookPart == null)
            {
                yield break;
            }

            var sheetNames = SheetRefs.BuildSheetNamesByRelId(workbookPart);

            foreach (var worksheetPart in workbookPart.WorksheetParts)
            {
                // Descendants finds every cell in the sheet, and only those with a CellFormula are
                // kept.
                var cells = worksheetPart.Worksheet
                    ?.Descendants<Cell>()
                    .Where(c => c.CellFormula != null)
                    .ToList();

                // Sheets with no formulas produce no entry at all, so the policy is never asked
                // about them.
                if (cells == null || cells.Count == 0)
                {
                    continue;
                }

                var sheetName = SheetRefs.GetSheetName(workbookPart, sheetNames, worksheetPart);
                yield return (sheetName, cells);
            }
        }

        /// <summary>
        ///     Builds a location string from sheet name and cell references.
        /// </summary>
        private static string BuildLocation(string sheetName, IEnumerable<Cell> cells)
        {
            // Cell references are merged into one location, for example A1, A2 and A3 becoming a
            // single range when the aggregator joins them.
            var aggregated = CellRefAggregator.Aggregate(cells.Select(c => c.CellReference?.Value));
            return SheetRefs.QualifiedRef(sheetName, aggregated);
        }

        /// <summary>
        ///     Clears a formula from a cell.
        /// </summary>
        private static void ClearFormula(Cell cell)
        {
            cell.CellFormula = null;
            // Note: We don't clear the cached value here as it may be useful
            // for some use cases. The calcChain will be cleared which forces
            // Excel to recalculate anyway.
        }

        /// <summary>
        ///     Sets a cached value on a cell (for formula replacement).
        /// </summary>
        private static void SetCachedValue(Cell cell, string value)
        {
            cell.CellValue = new CellValue(value);
            // The cell is typed as a string so the replacement text is read literally and not as a
            // number.
            cell.DataType = CellValues.String;
        }
    }
}
