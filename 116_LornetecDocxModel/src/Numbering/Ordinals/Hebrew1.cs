/*
 * Spells 1 to 99 in Hebrew letters as a tens letter from hebrewDoubles followed by a ones letter
 * from hebrewOnes. For example, 23 gives hebrewDoubles[1] then hebrewOnes[3], and 20 gives only
 * the tens letter. Fifteen and sixteen return fixed strings before any table lookup, and any other
 * value outside the range throws.
 */
using System;

namespace Lornetec.Docx.Model.Numbering.Ordinals;

public class Hebrew1 : Ordinal
{
    static readonly string[] hebrewOnes = { "", "א", "ב", "ג", "ד", "ה", "ו", "ז", "ח", "ט" };
    static readonly string[] hebrewDoubles = { "י", "כ", "ל", "מ", "נ", "ס", "ע", "פ", "צ", "ק", "ר", "ש", "ת" };

    public Hebrew1() : base(OrdinalFormat.Hebrew1) { }

    public override string At(int index)
    {
        switch (index)
        {
            // exceptions to avoid double numbers that are spelled out names
            case 15:
                return "ט״ו";
            case 16:
                return "ט״ז";
            default:
                break;
        }

        if (index is <= 0 or >= 100)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        var sb = "";

        if (index >= 10)
        {
            var tens = index / 10;
            sb += hebrewDoubles[tens - 1];
        }

        if (index % 10 > 0)
        {
            sb += hebrewOnes[index % 10];
        }

        return sb;
    }
}
