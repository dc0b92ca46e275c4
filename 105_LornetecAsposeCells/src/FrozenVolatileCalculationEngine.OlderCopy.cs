using System;

#pragma warning disable CS1591 // Aspose engine API lacks XML docs.

namespace Lornetec.Aspose.Cells;

/// <summary>
/// A <see cref="global::Aspose.Cells.AbstractCalculationEngine"/> that reports a fixed <em>now</em> instant for the
/// built-in volatile date functions <c>TODAY()</c> and <c>NOW()</c>, so a recalculation during save is deterministic;
/// every other function defers to the engine's built-ins. The baked serial is computed against the workbook's date
/// system, so it is correct under either the 1900 or the 1904 epoch.
/// </summary>
public sealed class FrozenVolatileCalculationEngine : global::Aspose.Cells.AbstractCalculationEngine
{
    private readonly DateTime referenceTime;


    /// <param name="referenceTime">The UTC instant that <c>TODAY()</c>/<c>NOW()</c> resolve to during recalculation.</param>
    public FrozenVolatileCalculationEngine(DateTime referenceTime)
    {
        this.referenceTime = referenceTime;
    }


    /// <summary>
    /// True lets every function except NOW and TODAY fall through to the built-in implementations,
    /// since Calculate leaves CalculatedValue untouched for them.
    /// </summary>
    public override bool ProcessBuiltInFunctions => true;


    public override void Calculate(global::Aspose.Cells.CalculationData data)
    {
        // Function names are compared upper-cased so now(), Now() and NOW() are all frozen.
        switch (data.FunctionName.ToUpperInvariant())
        {
            case "NOW":
                data.CalculatedValue = ToWorkbookSerialDate(referenceTime, data);
                break;

            case "TODAY":
                // Date drops the time part, so TODAY yields a whole serial such as 45000.0 while
                // NOW keeps the fraction.
                data.CalculatedValue = ToWorkbookSerialDate(referenceTime.Date, data);
                break;
        }
    }


    private static double ToWorkbookSerialDate(DateTime value, global::Aspose.Cells.CalculationData data)
    {
        var serial = value.ToOADate();
        // 1462 is the day gap between the 1900 and 1904 epochs; an OA serial of 45000 becomes
        // 43538 in a 1904 workbook.
        return data.Worksheet.Workbook.Settings.Date1904 ? serial - 1462d : serial;
    }
}
