using Aspose.Cells;
using CalculationEngine = Aspose.Cells.AbstractCalculationEngine;

namespace Lornetec.Aspose.Cells;

// Answers NOW and TODAY with a fixed reference time so recalculation is reproducible
public sealed class FrozenVolatileCalculationEngine : CalculationEngine
{
    private readonly DateTime _referenceTime;

    public FrozenVolatileCalculationEngine(DateTime referenceTime)
    {
        _referenceTime = referenceTime;
    }

    /// <summary>
    /// Built-in functions reach Calculate. Names other than NOW and TODAY leave CalculatedValue
    /// unset.
    /// </summary>
    public override bool ProcessBuiltInFunctions => true;

    public override void Calculate(CalculationData data)
    {
        switch (data.FunctionName.ToUpperInvariant())
        {
            case "NOW":
                data.CalculatedValue = ToSerialDate(_referenceTime, data);
                break;
            case "TODAY":
                // TODAY drops the time of day, so its serial date is a whole number.
                data.CalculatedValue = ToSerialDate(_referenceTime.Date, data);
                break;
        }
    }

    private static double ToSerialDate(DateTime value, CalculationData data)
    {
        var serial = value.ToOADate();

        // Workbooks using the 1904 date system count serial dates 1462 days later
        return data.Worksheet.Workbook.Settings.Date1904 ? serial - 1462 : serial;
    }
}
