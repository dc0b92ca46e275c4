/*
 * Produces upper-case Roman numerals for 0 to 3999, with separate errors for negative values and
 * for values of 4000 or more.
 */
using System;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Model.Numbering.Ordinals;

public class UpperRoman : Ordinal
{
    public UpperRoman() : base(OrdinalFormat.UpperRoman) { }

    public override string At(int index)
    {
        return RomanNumerals(index);
    }

    /// <summary>
    /// Each call peels off the largest symbol or subtractive pair that fits and recurses on the
    /// rest. For example, 49 gives "XL" plus 9 and then "IX", which is "XLIX", and 3888 gives
    /// "MMMDCCCLXXXVIII". Zero is the base case and returns an empty string, so At(0) is "" rather
    /// than an error. The checks at the top run on every recursive call, but only the first call
    /// can fail them.
    /// </summary>
    private static string RomanNumerals(int number)
    {
        if (number < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(number), number, "roman numeral too small");
        }

        if (number >= 4000)
        {
            throw new ArgumentOutOfRangeException(nameof(number), number, "roman numeral too large");
        }

        string s;

        if (number >= 1000) { s = "M" + RomanNumerals(number - 1000); }
        else if (number >= 900) { s = "CM" + RomanNumerals(number - 900); }
        else if (number >= 500) { s = "D" + RomanNumerals(number - 500); }
        else if (number >= 400) { s = "CD" + RomanNumerals(number - 400); }
        else if (number >= 100) { s = "C" + RomanNumerals(number - 100); }
        else if (number >= 90) { s = "XC" + RomanNumerals(number - 90); }
        else if (number >= 50) { s = "L" + RomanNumerals(number - 50); }
        else if (number >= 40) { s = "XL" + RomanNumerals(number - 40); }
        else if (number >= 10) { s = "X" + RomanNumerals(number - 10); }
        else if (number >= 9) { s = "IX" + RomanNumerals(number - 9); }
        else if (number >= 5) { s = "V" + RomanNumerals(number - 5); }
        else if (number >= 4) { s = "IV" + RomanNumerals(number - 4); }
        else if (number >= 1) { s = "I" + RomanNumerals(number - 1); }
        else { s = string.Empty; }
        return s;
    }
}
