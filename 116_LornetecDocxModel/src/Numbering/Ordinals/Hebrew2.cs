/*
 * Spells 1 to 999 in Hebrew letters by concatenating a hundreds entry, a tens entry and a ones
 * entry, taking each digit in turn from the most significant. For example, 342 gives
 * hebrewHundreds[3], then hebrewTens[4] for the remainder 42, then hebrewOnes[2]. A zero digit at
 * any position adds nothing.
 */
using System;

namespace Lornetec.Docx.Model.Numbering.Ordinals;

public class Hebrew2 : Ordinal
{
    static readonly string[] hebrewOnes =
        { "", "א", "ב", "ג", "ד", "ה", "ו", "ז", "ח", "ט", "י",
                                     "כ", "ל", "מ", "נ", "ס", "ע", "פ", "צ", "ק", "ר", "ש", "ת" };
    static readonly string[] hebrewTens = { "", "י", "כ", "ל", "מ", "נ", "ס", "ע", "פ״", "צ", "ק", "ר", "ש", "ת" };
    static readonly string[] hebrewHundreds = { "", "ק", "ר", "ש", "ת", "ת״ק", "ת״ר", "ת״ש", "ת״ת", "ת״ת״ק" };

    public Hebrew2() : base(OrdinalFormat.Hebrew2) { }

    public override string At(int index)
    {
        if (index <= 0 || index >= 1000)
        {
            throw new ArgumentOutOfRangeException(nameof(index));
        }

        string s = "";

        // After this step index holds only the last two digits, so the tens lookup never exceeds
        // 9.
        int n100 = index / 100;
        if (n100 != 0)
        {
            s += hebrewHundreds[n100];
            index -= n100 * 100;
        }

        // hebrewTens has an empty entry at 0, so a remainder below 10 leaves only the ones
        // lookup.
        int n10 = index / 10;
        if (n10 != 0)
        {
            s += hebrewTens[n10];
            index -= n10 * 10;
        }

        if (index > 0)
        {
            s += hebrewOnes[index];
        }

        return s;
    }
}
