using System.Globalization;
using Aspose.Cells;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Xlsx.Redline.Extensions;

internal static class CellExtensions
{
    /// <summary>
    /// Builds a key for aligning cells: strings ignore case, dates use their binary form, and
    /// values not selected by the flags give an empty string.
    /// </summary>
    public static string ToAlignableValue(
        this Cell cell,
        bool includeIntegers = true,
        bool includeDoubles = false)
    {
        // Error cells give an empty key, so they never align by value.
        if (cell.IsErrorValue)
        {
            return string.Empty;
        }

        // Invariant culture keeps keys the same on every machine; with doubles included, 2.50004
        // becomes "2.5", and with integers only, 3.0 becomes "3".
        return cell.Value switch
        {
            string stringValue => stringValue.ToLowerInvariantQuiet(),
            DateTime dateValue => dateValue.ToBinary().ToString(CultureInfo.InvariantCulture),
            bool boolValue => boolValue ? "true" : "false",
            int intValue when includeIntegers => intValue.ToString(CultureInfo.InvariantCulture),
            double doubleValue when includeDoubles => FormattableString.Invariant($"{NormaliseZero(doubleValue):0.###}"),
            double doubleValue when includeIntegers && doubleValue.IsIntegral() => FormattableString.Invariant($"{NormaliseZero(doubleValue):0}"),
            _ => string.Empty
        };
    }

    /// <summary>
    /// Turns -0.0 into 0.0 so both format the same, "0" rather than "-0".
    /// </summary>
    private static double NormaliseZero(double value)
    {
        if (value != 0d)
        {
            return value;
        }

        return 0d;
    }

    /// <summary>
    /// Determines whether the cell is contained in any area out of a list of areas.
    /// </summary>
    /// <param name="cell">The cell.</param>
    /// <param name="areas">The enumerable list of areas.</param>
    /// <returns>
    /// True if <paramref name="cell"/> exists in <paramref name="areas"/>, otherwise false.
    /// </returns>
    public static bool IsInArea(this Cell cell, IEnumerable<CellArea> areas)
    {
        // A null cell is treated as being outside every area.
        if (cell == null)
        {
            return false;
        }

        return areas.Any(a => IsInArea(a, cell));
    }

    /// <summary>
    /// Determines whether the cell is contained in the area.
    /// </summary>
    /// <param name="area">The area.</param>
    /// <param name="cell">The cell.</param>
    /// <returns>
    /// True if <paramref name="cell"/> exists in <paramref name="area"/>, otherwise false.
    /// </returns>
    private static bool IsInArea(CellArea area, Cell cell)
    {
        // Bounds are inclusive on both ends, so a cell on the edge row or column counts as inside.
        return cell.Column >= area.StartColumn &&
               cell.Column <= area.EndColumn &&
               cell.Row >= area.StartRow &&
               !(cell.Row > area.EndRow);
    }
}
