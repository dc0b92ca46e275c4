using System;

namespace Lornetec.Docx.Model.Numbering.Ordinals;

public class RepeatingAlphabetOrdinal : Ordinal
{
    readonly char start;
    readonly int alphabetSize;

    protected RepeatingAlphabetOrdinal(OrdinalFormat format, char start, int alphabetSize) : base(format)
    {
        this.start = start;
        this.alphabetSize = alphabetSize;
    }

    public override string At(int index)
    {
        // Zero or below yields an empty string rather than a letter.
        if (index <= 0)
        {
            return string.Empty;
        }

        // The letter cycles and repeats once for each full pass, e.g. with 26 letters, 27 gives
        // "aa" and 53 gives "aaa".
        int length = 1 + Math.DivRem(index - 1, alphabetSize, out int rem);
        // Assumes the letters are consecutive code points starting at start.
        char letter = (char)(this.start + rem);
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
    public ArabicAbjad() : base(OrdinalFormat.ArabicAbjad, start: '\u0627', alphabetSize: 28) { }
}
