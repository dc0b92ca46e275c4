/*
 * Turns counter values into label text. FormatValue switches on the number format and hands
 * letters, Roman numerals, Cyrillic letters and English words to the private helpers below; only
 * the static tables here are shared between them. BuildLabel walks a level's text template and
 * calls FormatValue once per %n placeholder. Any format the switch does not handle adds a warning
 * to the caller's diagnostics list and falls back to decimal digits. MapBulletToUnicode is
 * separate from counter formatting and swaps symbol-font bullet characters one by one.
 */
using System.Globalization;
using System.Text;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Formats counter values in the number formats of numbering levels, note references and field
/// switches (§17.18.59 ST_NumberFormat), and builds list labels from a level's text template.
/// </summary>
internal static class OrdinalFormatter
{
    /// <summary>
    /// Indexed directly by values 0–19 in CardinalText, and by the hundreds digit (1–9) for the
    /// hundreds.
    /// </summary>
    private static readonly string[] Ones =
    [
        "zero", "one", "two", "three", "four", "five", "six", "seven", "eight", "nine", "ten",
        "eleven", "twelve", "thirteen", "fourteen", "fifteen", "sixteen", "seventeen", "eighteen", "nineteen",
    ];

    /// <summary>
    /// Indexed by the tens digit; slots 0 and 1 stay empty because values under 20 are read from
    /// Ones instead.
    /// </summary>
    private static readonly string[] Tens =
        ["", "", "twenty", "thirty", "forty", "fifty", "sixty", "seventy", "eighty", "ninety"];

    /// <summary>
    /// The four marks cycle in this order, and each full cycle adds one more copy of the mark.
    /// </summary>
    private static readonly string[] ChicagoMarks = ["*", "\u2020", "\u2021", "\u00A7"];

    /// <summary>
    /// The text of <paramref name="value"/> in <paramref name="format"/>. A format with no
    /// rendering here falls back to decimal digits and is reported once per call.
    /// </summary>
    public static string FormatValue(NumberFormat format, int value, List<Diagnostic> diagnostics, string sourcePath)
    {
        // The letter, Roman, Cyrillic and Chicago formats return plain digits for zero and
        // negative values instead of an empty or odd string.
        switch (format)
        {
            case NumberFormat.Decimal:
                return value.ToString(CultureInfo.InvariantCulture);
            case NumberFormat.DecimalZero:
                // Single digits get a leading zero: 1 gives "01", 10 stays "10".
                return value is >= 0 and < 10
                    ? "0" + value.ToString(CultureInfo.InvariantCulture)
                    : value.ToString(CultureInfo.InvariantCulture);
            case NumberFormat.LowerLetter:
                return Letters(value, 'a');
            case NumberFormat.UpperLetter:
                return Letters(value, 'A');
            case NumberFormat.LowerRoman:
                return Roman(value).ToLowerInvariant();
            case NumberFormat.UpperRoman:
                return Roman(value);
            case NumberFormat.Bullet:
            case NumberFormat.None:
                return string.Empty;
            case NumberFormat.DecimalEnclosedParen:
                return "(" + value.ToString(CultureInfo.InvariantCulture) + ")";
            // 0x2460 is circled digit one, so 3 maps to 0x2462.
            case NumberFormat.DecimalEnclosedCircle:
                // Circled digits exist for 1 to 20; larger values stay plain.
                return value is >= 1 and <= 20
                    ? ((char)(0x2460 + value - 1)).ToString()
                    : value.ToString(CultureInfo.InvariantCulture);
            case NumberFormat.DecimalFullWidth:
                // Each ASCII digit is shifted into the full-width block starting at U+FF10; a
                // minus sign is not a digit and stays as it is.
                return string.Concat(value.ToString(CultureInfo.InvariantCulture)
                    .Select(static c => char.IsAsciiDigit(c) ? (char)(0xFF10 + (c - '0')) : c));
            case NumberFormat.Ordinal:
                return value.ToString(CultureInfo.InvariantCulture) + OrdinalSuffix(value);
            case NumberFormat.CardinalText:
                return CardinalText(value);
            case NumberFormat.OrdinalText:
                return OrdinalText(value);
            case NumberFormat.Hex:
                // 255 gives "FF"; a negative value prints its 32-bit two's-complement form, so -1
                // gives "FFFFFFFF".
                return value.ToString("X", CultureInfo.InvariantCulture);
            // Tracing 6: (6-1)%4 = 1 picks the dagger, and (6-1)/4+1 = 2 copies gives two daggers.
            case NumberFormat.Chicago:
                // *, †, ‡, § then doubled, tripled...: 5 gives "**".
                return value <= 0
                    ? value.ToString(CultureInfo.InvariantCulture)
                    : new StringBuilder().Insert(0, ChicagoMarks[(value - 1) % 4], (value - 1) / 4 + 1).ToString();
            case NumberFormat.RussianLower:
                return Cyrillic(value).ToLowerInvariant();
            case NumberFormat.RussianUpper:
                return Cyrillic(value);
            // A warning is added each time this branch runs, so a label with several placeholders
            // in an unhandled format gets one warning per placeholder.
            default:
                diagnostics.Add(new Diagnostic(
                    "numbering-format-unsupported",
                    DiagnosticSeverity.Warning,
                    $"Number format {format} is rendered as decimal digits.",
                    sourcePath));
                return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// A list label: the level text with each %n replaced by level n's counter in level n's
    /// format. A legal-numbering level shows every level's counter as decimal digits.
    /// </summary>
    public static string BuildLabel(
        NumberingLevel level,
        IReadOnlyList<NumberingLevel?> levels,
        int[] values,
        List<Diagnostic> diagnostics,
        string sourcePath)
    {
        // Bullet level text is returned untouched, with no %n substitution; any symbol-font
        // mapping is done by MapBulletToUnicode.
        if (level.Format == NumberFormat.Bullet)
        {
            return level.LevelText;
        }

        var text = level.LevelText;
        var label = new StringBuilder(text.Length);
        for (int i = 0; i < text.Length; i++)
        {
            // Only a single digit 1–9 counts as a placeholder, so "%0", "%a" or a trailing "%" are
            // copied literally.
            if (text[i] == '%' && i + 1 < text.Length && text[i + 1] is >= '1' and <= '9')
            {
                // Placeholders are one-based and the arrays are zero-based: %1 reads values[0] and
                // levels[0].
                int index = text[i + 1] - '1';
                i++;
                // Both placeholder characters have already been consumed, so a placeholder
                // pointing past the counters drops out of the label.
                if (index >= values.Length)
                {
                    continue;
                }

                // A level with no definition at that index is formatted as decimal.
                var format = index < levels.Count && levels[index] is { } referenced ? referenced.Format : NumberFormat.Decimal;
                // Under legal numbering, only the level's own counter keeps its format. For
                // example, with "%1.%2" on level 1 in UpperRoman and values [3, 4], the label is
                // "3.IV" even if level 0 uses letters.
                if (level.IsLegal && index != level.Level)
                {
                    format = NumberFormat.Decimal;
                }

                label.Append(FormatValue(format, values[index], diagnostics, sourcePath));
                continue;
            }

            label.Append(text[i]);
        }

        return label.ToString();
    }

    /// <summary>Replaces symbol-font bullet characters with their Unicode equivalents.</summary>
    public static string MapBulletToUnicode(string text)
    {
        // Characters without a mapped equivalent are copied unchanged, so the result has the same
        // length as the input.
        var mapped = new StringBuilder(text.Length);
        foreach (char c in text)
        {
            mapped.Append(LegacySymbolBulletEquivalent(c) ?? c);
        }

        return mapped.ToString();
    }

    /// <summary>
    /// The Unicode glyph for a Symbol/Wingdings bullet code point (private-use U+F0xx or the
    /// middle dot), or null when there is none.
    /// </summary>
    public static char? LegacySymbolBulletEquivalent(char c) => c switch
    {
        '\u00B7' or '\uF0B7' => '\u2022',
        '\uF0A7' => '\u25AA',
        '\uF06F' => 'o',
        '\uF0D8' => '\u27A2',
        '\uF0FC' => '\u2713',
        '\uF076' => '\u2756',
        '\uF0A8' => '\u25A1',
        '\uF06E' => '\u25A0',
        '\uF0E0' => '\u27A1',
        '\uF02D' => '\u2013',
        _ => null,
    };

    /// <summary>a..z, then aa..zz, then aaa...: 27 gives "aa" (letters repeat, as Word does).</summary>
    private static string Letters(int value, char first)
    {
        if (value <= 0)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        // 28 gives (28-1)%26 = 1, so "b", repeated (28-1)/26+1 = 2 times: "bb".
        char letter = (char)(first + (value - 1) % 26);
        return new string(letter, (value - 1) / 26 + 1);
    }

    private static string Roman(int value)
    {
        if (value <= 0)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        (int Value, string Text)[] numerals =
        [
            (1000, "M"), (900, "CM"), (500, "D"), (400, "CD"), (100, "C"), (90, "XC"),
            (50, "L"), (40, "XL"), (10, "X"), (9, "IX"), (5, "V"), (4, "IV"), (1, "I"),
        ];
        var roman = new StringBuilder();
        // Greedy subtraction over the descending table; the subtractive pairs make 1994 become
        // "MCMXCIV".
        foreach (var (amount, text) in numerals)
        {
            while (value >= amount)
            {
                roman.Append(text);
                value -= amount;
            }
        }

        return roman.ToString();
    }

    /// <summary>The Russian alphabet without Ё, Й, Ъ, Ы, Ь, repeating like the Latin letters.</summary>
    private static string Cyrillic(int value)
    {
        // With 28 letters, 29 wraps to the first letter doubled, and 57 to the first letter
        // tripled.
        const string alphabet = "АБВГДЕЖЗИКЛМНОПРСТУФХЦЧШЩЭЮЯ";
        if (value <= 0)
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }

        return new string(alphabet[(value - 1) % alphabet.Length], (value - 1) / alphabet.Length + 1);
    }

    private static string OrdinalSuffix(int value)
    {
        // The absolute value gives negatives the same suffix; 11–13 take "th" whatever their last
        // digit, so 112 gives "112th" and 122 gives "122nd".
        int lastTwo = Math.Abs(value) % 100;
        if (lastTwo is >= 11 and <= 13)
        {
            return "th";
        }

        return (Math.Abs(value) % 10) switch
        {
            1 => "st",
            2 => "nd",
            3 => "rd",
            _ => "th",
        };
    }

    /// <summary>English cardinal words in lower case: 42 gives "forty-two".</summary>
    private static string CardinalText(int value)
    {
        // A negative value is written as "minus" followed by the words for its magnitude.
        if (value < 0)
        {
            return "minus " + CardinalText(-value);
        }

        if (value < 20)
        {
            return Ones[value];
        }

        if (value < 100)
        {
            return Tens[value / 10] + (value % 10 == 0 ? string.Empty : "-" + Ones[value % 10]);
        }

        if (value < 1000)
        {
            // No "and" is inserted: 305 gives "three hundred five".
            return Ones[value / 100] + " hundred" + (value % 100 == 0 ? string.Empty : " " + CardinalText(value % 100));
        }

        if (value < 1_000_000)
        {
            // The thousands part recurses, so 1234 gives "one thousand two hundred thirty-four".
            return CardinalText(value / 1000) + " thousand" + (value % 1000 == 0 ? string.Empty : " " + CardinalText(value % 1000));
        }

        // Millions is the largest unit, so 2,000,000,000 reads as "two thousand million".
        return CardinalText(value / 1_000_000) + " million" + (value % 1_000_000 == 0 ? string.Empty : " " + CardinalText(value % 1_000_000));
    }

    /// <summary>English ordinal words: the last word of the cardinal turned ordinal ("forty-second").</summary>
    private static string OrdinalText(int value)
    {
        string cardinal = CardinalText(value);
        // The cut falls just after the last space or hyphen; a one-word cardinal has neither, so
        // the cut is 0 and the whole word is converted.
        int cut = Math.Max(cardinal.LastIndexOf(' '), cardinal.LastIndexOf('-')) + 1;
        string last = cardinal[cut..];
        // Irregular words are listed first; for example "twenty" becomes "twentieth" through the y
        // rule, and "four" becomes "fourth".
        string ordinal = last switch
        {
            "one" => "first",
            "two" => "second",
            "three" => "third",
            "five" => "fifth",
            "eight" => "eighth",
            "nine" => "ninth",
            "twelve" => "twelfth",
            _ when last.EndsWith('y') => last[..^1] + "ieth",
            _ => last + "th",
        };
        // The untouched prefix keeps its separators, so 42 gives "forty-" plus "second".
        return cardinal[..cut] + ordinal;
    }
}
