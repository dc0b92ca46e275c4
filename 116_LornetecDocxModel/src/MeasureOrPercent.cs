using System.Globalization;

namespace Lornetec.Docx.Model;

/// <summary>
/// ECMA-376-1:2016, part 1, section 17.18.89
/// </summary>
public abstract record MeasureOrPercent
{
    /// <summary>
    /// Specifies a numerical value with a unit of measure.
    /// </summary>
    /// <param name="Value">The value to be stored with the unit of measure.</param>
    /// <param name="Units">
    /// The unit of measurement with which this numerical value shall be interpreted.
    /// </param>
    public record Measure(double Value, UniversalMeasureUnits Units) : UniversalMeasure(Value, Units), IMeasureOrPercent
    {
        /// <summary>
        /// Gets a string representation of the measure that can be parsed with UniversalMeasure.TryParse.
        /// </summary>
        public override string ToString() => base.ToString();
    }

    /// <summary>
    /// Specifies a percent (e.g. 50.1 meaning 50.1%)
    /// </summary>
    /// <param name="Value"></param>
    public record Percent(double Value): IMeasureOrPercent
    {
        /// <summary>
        /// Gets a string representation of the percent value, with the % sign at the end.
        /// </summary>
        public override string ToString() => FormattableString.Invariant($"{Value:0.###}%");
    }

    /// <summary>
    /// A percentage value, expressed in fiftieths of a percent (e.g. 5000 = 50%)
    /// </summary>
    public record Decimal(int Value): IMeasureOrPercent
    {
        /// <summary>
        /// Gets a string representation of the percentage, expressed in fiftieths of a percent.
        /// </summary>
        public override string ToString() => Value.ToString(CultureInfo.InvariantCulture);
    }
}
