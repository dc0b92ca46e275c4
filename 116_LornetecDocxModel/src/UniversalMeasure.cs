using Lornetec.Utilities.NetStandard.Extensions;
using System.Text.RegularExpressions;

namespace Lornetec.Docx.Model;

using System.Diagnostics.CodeAnalysis;
using System.Globalization;

/// <summary>
/// Values correspond to units of measure as defined in
/// ECMA-376-1:2016, part 1, section 22.9.2.2 "ST_UniversalMeasure (Units of Measurement)".
/// </summary>
public enum UniversalMeasureUnits
{
    /// <summary>
    /// Millimeters.
    /// </summary>
    Mm,
    /// <summary>
    /// Centimeters.
    /// </summary>
    Cm,
    /// <summary>
    /// Inches.
    /// </summary>
    In,
    /// <summary>
    /// Point.
    /// </summary>
    Pt,
    /// <summary>
    /// Picas.
    /// </summary>
    Pc,
    /// <summary>
    /// Pica (American Spelling).
    /// </summary>
    Pi
}

/// <summary>
/// Represents a value with a unit of measure (e.g. inches, millimeters), corresponding to the WordML type
/// ST_UniversalMeasure (ECMA-376-1:2016, part 1, section 22.9.2.14).
/// Note that this is similar to the Measure type in MeasureOrPercent, but corresponds to a differerent type in WordML.
/// </summary>
public partial record UniversalMeasure(
    double Value,
    UniversalMeasureUnits Units)
{
    private static readonly Regex _regex = UniversalMeasureRegex();

    /// <summary>
    /// Tries to parse a measure from a string, such as "1in" or "3.4cm". The entire string must be consumed,
    /// so strings such as " 1.3pt" are not allowed and will return false.
    /// </summary>
    /// <param name="value"></param>
    /// <param name="universalMeasure"></param>
    /// <returns></returns>
    public static bool TryParse(string value, [NotNullWhen(true)] out UniversalMeasure? universalMeasure)
    {
        universalMeasure = null;
        var match = _regex.Match(value);
        // The regex is unanchored, so it can match a substring; comparing lengths rejects leading
        // or trailing text such as " 1.3pt" or "1.3ptx". A match not starting at index zero also
        // has a shorter length, so both ends are checked.
        if (!match.Success || match.Length != value.Length)
        {
            return false;
        }
        if (!double.TryParse(match.Groups["magnitude"].Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var magnitude))
        {
            return false;
        }
        // The regex only admits lowercase unit names, so ignoreCase here just maps "mm" to Mm and
        // so on; "pi" and "pc" both parse as distinct members.
        if (!Enum.TryParse<UniversalMeasureUnits>(match.Groups["units"].Value, ignoreCase: true, out var units))
        {
            return false;
        }
        universalMeasure = new UniversalMeasure(magnitude, units);
        return true;
    }

    /// <summary>
    /// Converts the value to integer twips, which is the unit of measure used in WordML. Rounds toward zero.
    /// </summary>
    /// <returns></returns>
    /// <exception cref="System.ArgumentException"></exception>
    public int ToTwips()
    {
        // Twips are twentieths of a point, 1440 per inch; for example 2.5cm gives 2.5 * 566.928 =
        // 1417.32, truncated to 1417.
        var measure = Units switch
        {
            UniversalMeasureUnits.Mm => Value * 56.692800000000005,
            UniversalMeasureUnits.Cm => Value * 566.9280000000001,
            UniversalMeasureUnits.In => Value * 1440d,
            UniversalMeasureUnits.Pt => Value * 20d,
            UniversalMeasureUnits.Pc or UniversalMeasureUnits.Pi => Value * 240d,
            _ => throw new ArgumentException(nameof(Units)),
        };
        // The cast truncates toward zero, so -0.7pt (-14 twips exactly) and -0.72pt (-14.4) both
        // become -14; values beyond int range are not checked.
        return (int)measure;
    }

    /// <summary>
    /// Gets a string representation of the measure that can be parsed with UniversalMeasure.TryParse.
    /// </summary>
    public override string ToString() =>
        // Generated regex matches a decimal number, but not exponential notation to avoid some weird cases.
        // If such a value is passed in, it will be converted to a normal number in the string representation.
        FormattableString.Invariant($"{Value:0.###}") +
        Units.ToString().ToLowerInvariantQuiet();

    /// <summary>
    /// Exponent notation and a leading plus sign are not accepted; a leading minus is, and a
    /// fractional part needs at least one digit after the point.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("(?<magnitude>-?[0-9]+(\\.[0-9]+)?)(?<units>mm|cm|in|pt|pc|pi)")]
    private static partial System.Text.RegularExpressions.Regex UniversalMeasureRegex();
}
