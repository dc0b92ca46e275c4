/*
 * Labels an index with one letter repeated, choosing the letter by (index - 1) mod alphabetSize
 * and the repeat count as 1 + (index - 1) / alphabetSize. For LowerLetter, 28 gives 27 div 26,
 * which is quotient 1 with remainder 1, so the label is "bb". Letters come either from consecutive
 * code points after start or from an explicit string. A non-positive index gives an empty string.
 */
using System;

namespace Lornetec.Docx.Model.Numbering.Ordinals;

public class RepeatingAlphabetOrdinal : Ordinal
{
    readonly char start;
    readonly int alphabetSize;
    readonly string letters;

    protected RepeatingAlphabetOrdinal(OrdinalFormat format, char start, int alphabetSize) : base(format)
    {
        this.start = start;
        this.alphabetSize = alphabetSize;
    }

    /// <summary>
    /// Takes start and alphabetSize from the string, and At then uses letters, which stays null for
    /// the other constructor.
    /// </summary>
    protected RepeatingAlphabetOrdinal(OrdinalFormat format, string letters) : this(format, letters[0], letters.Length)
    {
        this.letters = letters;
    }

    public override string At(int index)
    {
        if (index <= 0)
        {
            return string.Empty;
        }

        int length = 1 + Math.DivRem(index - 1, alphabetSize, out int rem);
        // Uses the explicit letter sequence when given, else consecutive code points starting at start.
        char letter = this.letters != null ? this.letters[rem] : (char)(this.start + rem);
        return new string(letter, length);
    }
}

public class LowerLetter : RepeatingAlphabetOrdinal
{
    public LowerLetter() : base(OrdinalFormat.LowerLetter, start: 'a', alphabetSize: 26) { }
}

public class UpperLetter : RepeatingAlphabetOrdinal
{
    public UpperLetter() : base(OrdinalFormat.UpperLetter, start: 'A', alphabetSize: 26) { }
}

public class ArabicAbjad : RepeatingAlphabetOrdinal
{
    /// <summary>
    /// The explicit string is needed here, since the letter sequence does not run over consecutive
    /// code points.
    /// </summary>
    public ArabicAbjad() : base(OrdinalFormat.ArabicAbjad,
        "\u0627\u0628\u062C\u062F\u0647\u0648\u0632\u062D\u0637\u064A\u0643\u0644\u0645\u0646\u0633\u0639\u0641\u0635\u0642\u0631\u0634\u062A\u062B\u062E\u0630\u0636\u0638\u063A") { }
}
