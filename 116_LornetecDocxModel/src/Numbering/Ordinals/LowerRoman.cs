/*
 * Produces lower-case Roman numerals for 0 to 3999, and anything outside that range throws.
 */
using System;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Model.Numbering.Ordinals;

public class LowerRoman : Ordinal
{
    public LowerRoman() : base(OrdinalFormat.LowerRoman) { }

    public override string At(int index)
    {
        return RomanNumerals(index);
    }

    /// <summary>
    /// Each call takes the largest value that fits, including the subtractive pairs such as 900 and
    /// 4, and recurses on what is left. For example, 1994 gives "m" plus 994, then "cm" plus 94,
    /// then "xc" plus 4, then "iv", which is "mcmxciv". Zero ends the recursion with an empty
    /// string, so At(0) returns "". The recursion is at most about fifteen calls deep, since 3999
    /// is the largest value it accepts.
    /// </summary>
    private static string RomanNumerals(int number)
    {
        if (number < 0 || number > 3999)
        {
            throw new ArgumentOutOfRangeException(nameof(number), number, "roman numeral too large");
        }

        string s;

        if (number >= 1000) { s = "m" + RomanNumerals(number - 1000); }
        else if (number >= 900) { s = "cm" + RomanNumerals(number - 900); }
        else if (number >= 500) { s = "d" + RomanNumerals(number - 500); }
        else if (number >= 400) { s = "cd" + RomanNumerals(number - 400); }
        else if (number >= 100) { s = "c" + RomanNumerals(number - 100); }
        else if (number >= 90) { s = "xc" + RomanNumerals(number - 90); }
        else if (number >= 50) { s = "l" + RomanNumerals(number - 50); }
        else if (number >= 40) { s = "xl" + RomanNumerals(number - 40); }
        else if (number >= 10) { s = "x" + RomanNumerals(number - 10); }
        else if (number >= 9) { s = "ix" + RomanNumerals(number - 9); }
        else if (number >= 5) { s = "v" + RomanNumerals(number - 5); }
        else if (number >= 4) { s = "iv" + RomanNumerals(number - 4); }
        else if (number >= 1) { s = "i" + RomanNumerals(number - 1); }
        else { s = string.Empty; }
        return s;
    }
}
