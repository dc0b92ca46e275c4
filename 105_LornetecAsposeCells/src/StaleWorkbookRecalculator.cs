using Aspose.Cells;
using CalculationEngine = Aspose.Cells.AbstractCalculationEngine;

namespace Lornetec.Aspose.Cells;

// Recalculates workbooks flagged to calculate on open, with volatile functions frozen by the given engine
public static class StaleWorkbookRecalculator
{
    public static void RecalculateIfStale(this Workbook workbook)
    {
        // One reference time per call gives every NOW and TODAY in the workbook the same value,
        // taken in UTC.
        RecalculateIfStale(workbook, new FrozenVolatileCalculationEngine(DateTime.UtcNow));
    }

    public static void RecalculateIfStale(this Workbook workbook, CalculationEngine volatileEngine)
    {
        if (!workbook.Settings.FormulaSettings.CalculateOnOpen)
        {
            return;
        }

        // IgnoreError keeps a failing formula from aborting the rest of the recalculation.
        workbook.CalculateFormula(
            new CalculationOptions { IgnoreError = true, CustomEngine = volatileEngine }
        );
    }
}
