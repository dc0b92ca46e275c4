using System;

#pragma warning disable CS1591 // Aspose API surface lacks XML docs.

namespace Lornetec.Aspose.Cells;

/// <summary>
/// Forces a formula recalculation whenever <see cref="global::Aspose.Cells.FormulaSettings.CalculateOnOpen"/>
/// is set.
/// </summary>
public static class StaleWorkbookRecalculator
{
    /// <summary>
    /// Mirrors Excel's refresh-on-open so successive saves of the same logical content stay byte-equal. Conditional:
    /// a <em>missed</em> refresh would leave volatile/time-dependent functions holding a stale cached value silently,
    /// so when the workbook does not request it we do nothing, byte-identical for the common case.
    /// </summary>
    public static void RecalculateIfStale(this global::Aspose.Cells.Workbook workbook)
    {
        // The frozen instant is taken once per call, so every NOW and TODAY in one recalculation
        // agrees.
        RecalculateIfStale(workbook, new FrozenVolatileCalculationEngine(DateTime.UtcNow));
    }
    
    /// <summary>
    /// Mirrors Excel's refresh-on-open so successive saves of the same logical content stay byte-equal. Conditional:
    /// a <em>missed</em> refresh would leave volatile/time-dependent functions holding a stale cached value silently,
    /// so when the workbook does not request it we do nothing, byte-identical for the common case.
    /// </summary>
    public static void RecalculateIfStale(this global::Aspose.Cells.Workbook workbook, global::Aspose.Cells.AbstractCalculationEngine volatileEngine)
    {
        // Workbooks that do not request refresh-on-open keep their cached results untouched.
        if (!workbook.Settings.FormulaSettings.CalculateOnOpen)
            return;

        workbook.CalculateFormula(new global::Aspose.Cells.CalculationOptions
        {
            // Errors in individual formulas do not abort the save; the failing cells keep an error
            // result instead.
            IgnoreError = true,
            CustomEngine = volatileEngine
        });
    }
}
