using System;
using System.Globalization;

namespace Lornetec.Html.Model.Lists.Ordinals;


/// <summary>Base type for ordinals, each of which renders indexes in one number format.</summary>
internal abstract class Ordinal
{
    public abstract string At(int index);

    public OrdinalFormat Format { get; }

    protected Ordinal(OrdinalFormat format) => Format = format;
}

/// <summary>Renders indexes as decimal numbers.</summary>
internal class DecimalOrdinal : Ordinal
{
    public DecimalOrdinal() : base(OrdinalFormat.Decimal) { }

    /// <summary>
    /// The invariant culture keeps digits and the minus sign the same whatever the current culture.
    /// </summary>
    public override string At(int index) => index.ToString(CultureInfo.InvariantCulture);
}

/// <summary>
/// A shared answer for alphabetic ordinals (which for Word
/// fall into the pattern a → b → c …  aa → bb → cc … aaa → bbb → ccc), spanning whole alphabets.
/// </summary>
/// <remarks>Beyond 32 repetitions of a letter the index is written as a plain number.</remarks>
internal class RepeatingAlphabetOrdinal : Ordinal
{
    private readonly char Start;
    private readonly int AlphabetSize;

    protected RepeatingAlphabetOrdinal(OrdinalFormat format, char start, int alphabetSize) : base(format)
    {
        Start = start;
        AlphabetSize = alphabetSize;
    }

    public override string At(int index)
    {
        // Zero and negative indexes have no letter form and are written as numbers.
        if (index <= 0)
        {
            return index.ToString(CultureInfo.InvariantCulture);
        }
        
        int groups, remainder;

        // Each pass through the alphabet repeats the letter once more. With 26 letters, index 27
        // gives groups 2 and remainder 0, so "aa". Index 52 gives "zz".
        groups = 1 + Math.DivRem(index - 1, AlphabetSize, out remainder);
        
        // With 26 letters the limit is reached above index 832, which is 26 × 32.
        if (groups > 32) // See the Remarks
        {
            return index.ToString(CultureInfo.InvariantCulture);
        }
        return new string((char)(Start + remainder), groups);
    }
}

/// <inheritdoc cref="Ordinal" />
internal class LowerLetter : RepeatingAlphabetOrdinal { public LowerLetter() : base(OrdinalFormat.LowerLetter, 'a', 26) { } }
/// <inheritdoc cref="RepeatingAlphabetOrdinal" />
internal class UpperLetter : RepeatingAlphabetOrdinal { public UpperLetter() : base(OrdinalFormat.UpperLetter, 'A', 26) { } }

/// <inheritdoc cref="Ordinal" />
internal class LowerRoman : Ordinal
{
    public LowerRoman() : base(OrdinalFormat.LowerRoman) { }

    public override string At(int index) => To(index);

    /// <summary>
    /// The numerals are built in uppercase and lowered, so both cases always agree.
    /// </summary>
    private static string To(int index) => UpperRoman.ToRoman(index).ToLowerInvariant();
}
