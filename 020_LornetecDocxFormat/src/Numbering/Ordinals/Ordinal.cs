/*
 * Turns a list item's number into its label text in one of many numbering styles. Each Ordinal
 * subclass overrides At to map an integer index to a string, or to null for styles that show no
 * number. OrdinalFactory picks the subclass for an OrdinalFormat and falls back to
 * UnsupportedOrdinal. Shared bases cover families of styles: RepeatingAlphabetOrdinal repeats one
 * of a run of consecutive characters, RepeatingArrayOrdinal does the same from an explicit table,
 * and LexicographicOrdinal writes the index as positional digits over a table. GetGenerator wraps
 * an Ordinal and a NumberingLevel in an OrdinalGenerator that steps the index from the level's
 * start value.
 */
namespace Lornetec.Docx.Format.Numbering.Ordinals;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

public class Bullet : Ordinal
{
    public Bullet() : base(OrdinalFormat.Bullet)
    {
    }

    /// <summary>
    /// Bullet labels carry no number text, so every index gives null.
    /// </summary>
    public override string? At(int index)
    {
        return null;
    }
}

public class CardinalText : Ordinal
{
    private static readonly string[] _lowerCardinals = new string[]
    {
        "Zero", "One", "Two", "Three", "Four",
        "Five", "Six", "Seven", "Eight", "Nine",
        "Ten", "Eleven", "Twelve", "Thirteen", "Fourteen",
        "Fifteen", "Sixteen", "Seventeen", "Eighteen", "Nineteen",
    };

    private static readonly string[] _tensCardinals = new string[]
    {
        "",
        "",
        "Twenty",
        "Thirty",
        "Forty",
        "Fifty",
        "Sixty",
        "Seventy",
        "Eighty",
        "Ninety",
    };

    public CardinalText() : base(OrdinalFormat.CardinalText)
    {
    }

    public override string At(int index)
    {
        // Only an assertion guards the upper bound; an index of 1000 or more would reach
        // _lowerCardinals with a hundreds digit past nineteen.
        Assert.That(index < 1000, "cardinal text ordinal only goes to 1000");
        // The under-100 part is computed first so it can be used on its own or as the tail after
        // the hundreds, e.g. 342 gives "Forty-two" here.
        var unit = _ofUnder100(index % 100);
        if (index < 100)
        {
            return unit ?? "";
        }

        // For 342 the hundreds digit is 3, giving "Three hundred", and the tail is lowercased to
        // "Three hundred forty-two"; an exact multiple such as 300 stops at "Three hundred".
        var hundreds = index / 100;
        var hundred = _lowerCardinals[hundreds] + " hundred";
        if (index % 100 != 0)
        {
            return hundred + " " + unit!.ToLowerInvariant();
        }
        return hundred ?? "";
    }

    private static string _ofUnder100(int a)
    {
        Assert.That(a < 100, "index < 100");
        // Zero to nineteen have their own words, so they come straight from the table.
        if (a < 20)
        {
            return _lowerCardinals[a];
        }

        // Above nineteen the tens word is joined to the lowercased units word with a hyphen: 57
        // gives "Fifty" and 7, so "Fifty-seven"; 50 is just "Fifty".
        var tensDigit = _tensCardinals[a / 10];
        var remainder = a % 10;

        return remainder == 0
            ? tensDigit
            : tensDigit + "-" + _lowerCardinals[remainder].ToLowerInvariant();
    }
}

public class DecimalEnclosedCircle : Ordinal
{
    /// <summary>
    /// Twenty consecutive circled-number characters starting at U+2460, one for each of 1 to 20.
    /// </summary>
    private static readonly char[] _characters = Enumerable.Range(0, 20)
        .Select(i => (char)(0x2460 + i))
        .ToArray();

    public DecimalEnclosedCircle() : base(OrdinalFormat.DecimalEnclosedCircle)
    {
    }

    public override string At(int index)
    {
        // Index 1 maps to slot 0, so 1 to 20 give a circled character and anything above 20 falls
        // back to plain invariant digits, e.g. 21 gives "21".
        return index <= 20
            ? _characters[index - 1].ToString()
            : index.ToString(CultureInfo.InvariantCulture);
    }
}

public class DecimalOrdinal : Ordinal
{
    public DecimalOrdinal() : base(OrdinalFormat.Decimal)
    {
    }

    public override String At(int index)
    {
        return index.ToString(CultureInfo.InvariantCulture);
    }
}

public class DecimalZero : Ordinal
{
    public DecimalZero() : base(OrdinalFormat.DecimalZero)
    {
    }

    public override String At(int index)
    {
        // "D2" pads to at least two digits: 7 gives "07", while 123 stays "123".
        return index.ToString("D2", CultureInfo.InvariantCulture);
    }
}

public class Hebrew1 : Ordinal
{
    private static readonly string[] _n10 = new string[]
    {
        "", "א", "ב", "ג", "ד", "ה", "ו", "ז", "ח", "ט",
    };

    private static readonly string[] _n100 = new string[]
    {
        "י", "כ", "ל", "מ", "נ", "ס", "ע",
        "פ", "צ", "ק", "ר", "ש", "ת",
    };

    public Hebrew1() : base(OrdinalFormat.Hebrew1)
    {
    }

    public override String At(int index)
    {
        // Only 1 to 99 are accepted; anything else throws before any table lookup.
        if (index <= 0 || index >= 100)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        // 15 and 16 are returned as fixed strings instead of being built from the tens and units
        // tables.
        switch (index)
        {
            case 15: return "ט״ו";
            case 16: return "ט״ז";
        }

        var output = "";
        // The tens letter comes from _n100 at digit minus one, so 23 takes _n100[1] and then
        // _n10[3].
        if (index >= 10)
        {
            var digit = index / 10;
            output += _n100[digit - 1];
        }

        if (index % 10 > 0)
        {
            output += _n10[index % 10];
        }

        return output;
    }
}

public class Hebrew2 : Ordinal
{
    private static readonly string[] _n1 = new string[]
    {
        "", "א", "ב", "ג", "ד", "ה", "ו", "ז", "ח", "ט", "י",
        "כ", "ל", "מ", "נ", "ס", "ע", "פ", "צ", "ק", "ר", "ש", "ת",
    };

    private static readonly string[] _n10 = new string[]
    {
        "", "י", "כ", "ל", "מ", "נ",
        "ס", "ע", "פ״", "צ", "ק", "ר", "ש", "ת",
    };

    private static readonly string[] _n100 = new string[]
    {
        "", "ק", "ר", "ש", "ת", "ת״ק", "ת״ר", "ת״ש", "ת״ת", "ת״ת״ק",
    };

    public Hebrew2() : base(OrdinalFormat.Hebrew2)
    {
    }

    public override String At(int index)
    {
        if (index <= 0 || index >= 1000)
        {
            throw new ArgumentOutOfRangeException("index");
        }

        var output = "";
        // Hundreds, tens and units are consumed in turn, each taking one table entry and being
        // subtracted from index: 345 takes _n100[3], leaves 45, takes _n10[4], leaves 5, then
        // takes _n1[5].
        var digit = index / 100;
        if (digit != 0)
        {
            output += _n100[digit];
            index -= digit * 100;
        }

        digit = index / 10;
        if (digit != 0)
        {
            output += _n10[digit];
            index -= digit * 10;
        }

        if (index > 0)
        {
            output += _n1[index];
        }

        return output;
    }
}

public class JapaneseCounting : Ordinal
{
    /// <summary>
    /// Slot 0 holds the zero character, which acts as a "nothing here" marker that the final Where
    /// drops.
    /// </summary>
    private static readonly char[] _characters = new char[]
    {
        (char)0, '一', '二', '三', '四', '五', '六', '七', '八', '九', '十',
    };

    public JapaneseCounting() : base(OrdinalFormat.JapaneseCounting)
    {
    }

    public override String At(int index)
    {
        Assert.That(index < 1000, "Japanese Counting only goes to 1000");
        // Exactly 10 is the lone ten character.
        if (index == 10)
        {
            return _characters[10].ToString();
        }

        int hundreds = index / 100;
        int tens = index % 100 / 10;
        int units = index % 10;

        // A tens digit of 1 becomes slot 10, so 11 to 19 start with the ten character alone
        // instead of one followed by ten.
        if (tens == 1)
        {
            tens = 10;
        }

        // A tens digit of 2 to 9 with a nonzero units digit is followed by the ten character: 21
        // gives two, ten, one.
        var tensMark = tens >= 2 && tens <= 9 && units != 0 ? _characters[10] : (char)0;

        // A zero units digit is replaced by the ten character, which is how 20 ends as two, ten;
        // tensMark was already decided from the real units digit, so ten is not written twice.
        if (units == 0)
        {
            units = 10;
        }

        // The hundreds digit is written as a bare digit character; zero markers in any slot are
        // filtered out before joining.
        return new char[] { _characters[hundreds], _characters[tens], tensMark, _characters[units] }
            .Where(c => c != (char)0)
            .StringConcat();
    }
}

public class LexicographicOrdinal : Ordinal
{
    private readonly char[] _characters;

    protected LexicographicOrdinal(OrdinalFormat format, char[] characters)
        : base(format)
    {
        _characters = characters;
    }

    public override String At(int index)
    {
        // Digits are produced least significant first by repeated division by the table length,
        // then reversed. With a ten-entry table, 205 yields slots 5, 0, 2 and prints slot 2, slot
        // 0, slot 5. An index of zero or less leaves the loop unentered and gives an empty string.
        var digits = new List<char>();
        while (index > 0)
        {
            index = Math.DivRem(index, _characters.Length, out int digit);
            digits.Add(_characters[digit]);
        }
        return digits.EnumerateReversed().StringConcat();
    }
}

public class LowerRoman : Ordinal
{
    public LowerRoman() : base(OrdinalFormat.LowerRoman)
    {
    }

    public override String At(int index)
    {
        return _roman(index);
    }

    private static string _roman(int number)
    {
        // Values are peeled off greedily from the largest symbol down, subtractive pairs included,
        // and the remainder is handled recursively. 1994 becomes "m" + "cm" + "xc" + "iv". Zero is
        // the base case and ends in an empty string; values outside 0 to 3999 throw.
        switch (number)
        {
            case < 0 or > 3999: throw new ArgumentOutOfRangeException(nameof(number), number, $"roman numeral too large");
            case 0: return string.Empty;

            case >= 1000: return "m" + _roman(number - 1000);

            case >= 900: return "cm" + _roman(number - 900);
            case >= 500: return "d" + _roman(number - 500);
            case >= 400: return "cd" + _roman(number - 400);
            case >= 100: return "c" + _roman(number - 100);

            case >= 90: return "xc" + _roman(number - 90);
            case >= 50: return "l" + _roman(number - 50);
            case >= 40: return "xl" + _roman(number - 40);
            case >= 10: return "x" + _roman(number - 10);

            case >= 9: return "ix" + _roman(number - 9);
            case >= 5: return "v" + _roman(number - 5);
            case >= 4: return "iv" + _roman(number - 4);
            default: return "i" + _roman(number - 1);
        }
    }
}

public class NoneOrdinal : Ordinal
{
    public NoneOrdinal() : base(OrdinalFormat.None)
    {
    }

    /// <summary>
    /// The None format shows no label, so every index gives null.
    /// </summary>
    public override string? At(int index)
    {
        return null;
    }
}

public abstract class Ordinal
{
    private readonly OrdinalFormat _format;

    /// <summary>
    /// Returns the label for one index, or null when the style has no visible number.
    /// </summary>
    public abstract string? At(int index);

    public OrdinalFormat Format => _format;

    protected Ordinal(OrdinalFormat format) => this._format = format;

    public OrdinalGenerator GetGenerator(NumberingLevel level)
    {
        return new OrdinalGenerator(this, level);
    }
}

internal static class OrdinalFactory
{
    public static Ordinal Create(OrdinalFormat format)
    {
        // Formats with no case here get an UnsupportedOrdinal that still records the requested
        // format. Both Taiwanese counting formats share the Japanese counting characters.
        switch (format)
        {
            case OrdinalFormat.Decimal: return new DecimalOrdinal();
            case OrdinalFormat.LowerLetter: return new LowerLetter();
            case OrdinalFormat.UpperLetter: return new UpperLetter();
            case OrdinalFormat.LowerRoman: return new LowerRoman();
            case OrdinalFormat.UpperRoman: return new UpperRoman();
            case OrdinalFormat.Bullet: return new Bullet();
            case OrdinalFormat.None: return new NoneOrdinal();
            case OrdinalFormat.DecimalZero: return new DecimalZero();
            case OrdinalFormat.RussianUpper: return new RussianUpper();
            case OrdinalFormat.RussianLower: return new RussianLower();
            case OrdinalFormat.Hebrew1: return new Hebrew1();
            case OrdinalFormat.Hebrew2: return new Hebrew2();
            case OrdinalFormat.ArabicAbjad: return new ArabicAbjad();
            case OrdinalFormat.Ordinal: return new OrdinalOrdinal();
            case OrdinalFormat.OrdinalText: return new OrdinalText();
            case OrdinalFormat.CardinalText: return new CardinalText();
            case OrdinalFormat.CustomGreekUpper: return new GreekUpper();
            case OrdinalFormat.CustomGreekLower: return new GreekLower();
            case OrdinalFormat.Chicago: return new ChicagoOrdinal();
            case OrdinalFormat.Hex: return new HexOrdinal();
            case OrdinalFormat.DecimalFullWidth: return new DecimalFullWidth();
            case OrdinalFormat.DecimalEnclosedCircle: return new DecimalEnclosedCircle();
            case OrdinalFormat.IdeographDigital: return new IdeographDigital();
            case OrdinalFormat.JapaneseCounting: return new JapaneseCounting();
            case OrdinalFormat.TaiwaneseCounting: return new JapaneseCounting();
            case OrdinalFormat.TaiwaneseCountingThousand: return new JapaneseCounting();
        }
        return new UnsupportedOrdinal(format);
    }
}

public sealed class OrdinalGenerator : IEnumerator<String>
{
    private readonly Ordinal _ordinal;
    private readonly NumberingLevel _level;
    private int _n;

    /// <summary>
    /// The counter starts at the level's Start value, so Current before any MoveNext is the label
    /// for Start.
    /// </summary>
    public OrdinalGenerator(Ordinal ordinal, NumberingLevel level) =>
        (_ordinal, _level, _n) = (ordinal, level, (int)level.Start);

    /// <summary>
    /// Each call advances by one and always reports success, so the sequence has no end and a
    /// consumer must stop on its own.
    /// </summary>
    public bool MoveNext()
    {
        _n++;
        return true;
    }

    public void Reset() => _n = (int)_level.Start;

    /// <summary>
    /// The label is recomputed from the current counter on each read and is null for styles such as
    /// Bullet and None.
    /// </summary>
    public string? Current => _ordinal.At(_n);

    object System.Collections.IEnumerator.Current => Current!;

    public void Dispose() { }
}

public class OrdinalOrdinal : Ordinal
{
    public OrdinalOrdinal() : base(OrdinalFormat.Ordinal)
    {
    }

    public override String At(int index)
    {
        // The last digit picks the suffix, and the last two digits exclude the teens: 22 gives
        // "22nd", while 112 has n2 of 12 and gives "112th".
        var n1 = index % 10;
        var n2 = index % 100;

        return n1 switch
        {
            1 when n2 != 11 => $"{index}st",
            2 when n2 != 12 => $"{index}nd",
            3 when n2 != 13 => $"{index}rd",
            _ => $"{index}th",
        };
    }
}

public class RepeatingAlphabetOrdinal : Ordinal
{
    private readonly char _start;
    private readonly int _alphabetSize;

    protected RepeatingAlphabetOrdinal(OrdinalFormat format, char start, int alphabetSize)
        : base(format)
    {
        _start = start;
        _alphabetSize = alphabetSize;
    }

    public override String At(int index)
    {
        // Zero and negative indexes give an empty label.
        if (index <= 0)
        {
            return String.Empty;
        }

        // Index minus one is split into a letter offset and a repeat count. With 26 letters, 28
        // becomes 27 = 1 × 26 + 1, giving 'b' twice, "bb".
        var repeats = 1 + Math.DivRem(index - 1, _alphabetSize, out var offset);
        // Past 32 repeats, i.e. above 832 for a 26-letter alphabet, plain invariant digits are
        // returned instead of a long run of one letter.
        const int MaxRepeats = 32;
        if (repeats > MaxRepeats)
        {
            return index.ToString(CultureInfo.InvariantCulture);
        }

        // The letter is start plus offset, so the alphabet must be a contiguous range of code
        // points.
        return new String((char)(_start + offset), repeats);
    }
}

public class LowerLetter : RepeatingAlphabetOrdinal
{
    public LowerLetter() : base(OrdinalFormat.LowerLetter, 'a', 26)
    {
    }
}

public class UpperLetter : RepeatingAlphabetOrdinal
{
    public UpperLetter() : base(OrdinalFormat.UpperLetter, 'A', 26)
    {
    }
}

public class ArabicAbjad : RepeatingArrayOrdinal
{
    // The 28 letters in abjad order; they are not consecutive code points.
    private static readonly char[] _characters = new char[]
    {
        'ا', 'ب', 'ج', 'د', 'ه', 'و', 'ز', 'ح', 'ط', 'ي', 'ك', 'ل', 'م', 'ن',
        'س', 'ع', 'ف', 'ص', 'ق', 'ر', 'ش', 'ت', 'ث', 'خ', 'ذ', 'ض', 'ظ', 'غ',
    };

    public ArabicAbjad() : base(OrdinalFormat.ArabicAbjad, _characters)
    {
    }
}

public class RepeatingArrayOrdinal : Ordinal
{
    private readonly char[] _characters;

    protected RepeatingArrayOrdinal(OrdinalFormat format, char[] characters)
        : base(format)
    {
        _characters = characters;
    }

    public override String At(int index)
    {
        if (index <= 0)
        {
            return String.Empty;
        }

        // Same doubling scheme but using an explicit table.
        var repeats = 1 + Math.DivRem(index - 1, _characters.Length, out var offset);
        // No repeat cap applies here: with the 28-letter abjad table, 30 gives the second letter
        // twice and large indexes give long runs.
        return new String(this._characters[offset], repeats);
    }
}
