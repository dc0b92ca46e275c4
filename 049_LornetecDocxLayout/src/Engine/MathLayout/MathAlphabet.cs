/*
 * Remaps characters of a math run into the Unicode Mathematical Alphanumeric Symbols block
 * according to the run's script and style. MapText walks a string scalar by scalar and feeds each
 * one to Map. Map picks an alphabet once, then routes Latin letters, ASCII digits and everything
 * else (Greek) to separate remappers. Each remapper adds an offset to the alphabet's base code
 * point and leaves unsupported characters unchanged. Letters whose styled form already exists in
 * the Letterlike Symbols block are redirected there instead of into the reserved holes of the math
 * block.
 */
using System.Text;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine.MathLayout;

// m:sty/m:scr scalar remapping into the Unicode Mathematical Alphanumeric Symbols.
internal static class MathAlphabet
{
    private enum Alphabet
    {
        None,
        Bold,
        Italic,
        BoldItalic,
        Script,
        ScriptBold,
        Fraktur,
        FrakturBold,
        DoubleStruck,
        SansSerif,
        SansSerifBold,
        SansSerifItalic,
        SansSerifBoldItalic,
        Monospace,
    }

    // Maps one scalar into the alphabet picked by the run's script and style.
    public static int Map(int scalar, MathRunStyle style)
    {
        // A normal-text run keeps every character unchanged, whatever its script or style.
        if (style.Normal)
            return scalar;
        Alphabet alpha = PickAlphabet(style.Script, style.Style);
        if (alpha == Alphabet.None)
            return scalar;
        // Offsets are taken from the start of each ASCII range: 'C' becomes index 2 with caps
        // true, and '7' becomes digit index 7.
        if (scalar is >= 'A' and <= 'Z')
            return Remap(scalar - 'A', caps: true, alpha, scalar);
        if (scalar is >= 'a' and <= 'z')
            return Remap(scalar - 'a', caps: false, alpha, scalar);
        if (scalar is >= '0' and <= '9')
            return RemapDigit(scalar - '0', alpha, scalar);
        // Anything that is not an ASCII letter or digit is tried as Greek. Other characters come
        // back unchanged.
        return RemapExceptional(scalar, alpha);
    }

    // Maps every scalar of the text, taking surrogate pairs as one scalar.
    public static string MapText(string text, MathRunStyle style)
    {
        // An empty string or a normal run is returned as the same instance without allocating.
        if (style.Normal || text.Length == 0)
            return text;
        var builder = new StringBuilder(text.Length);
        int i = 0;
        while (i < text.Length)
        {
            // Advances by the length reported for the scalar, so a surrogate pair is read and
            // replaced as one unit.
            var (scalar, length) = MathText.TryScalarAt(text, i);
            // ConvertFromUtf32 yields two UTF-16 units for the math alphabets, which lie above
            // U+FFFF. The result is therefore usually longer than the input, and the initial
            // capacity is only a hint.
            builder.Append(char.ConvertFromUtf32(Map(scalar, style)));
            i += length;
        }
        return builder.ToString();
    }

    private static Alphabet PickAlphabet(MathScript script, MathStyleKind style)
    {
        // The bold and italic flags matter only for Script, Fraktur and SansSerif. Double-Struck
        // and Monospace ignore the style entirely, and Script and Fraktur ignore italic.
        bool bold = style is MathStyleKind.Bold or MathStyleKind.BoldItalic;
        bool italic = style is MathStyleKind.Italic or MathStyleKind.BoldItalic;
        return script switch
        {
            MathScript.Roman => style switch
            {
                MathStyleKind.Plain => Alphabet.None,
                MathStyleKind.Bold => Alphabet.Bold,
                MathStyleKind.Italic => Alphabet.Italic,
                MathStyleKind.BoldItalic => Alphabet.BoldItalic,
                _ => Alphabet.None, // Style is a closed enum; over-strict guard
            },
            MathScript.Script => bold ? Alphabet.ScriptBold : Alphabet.Script,
            MathScript.Fraktur => bold ? Alphabet.FrakturBold : Alphabet.Fraktur,
            MathScript.DoubleStruck => Alphabet.DoubleStruck,
            MathScript.SansSerif => (bold, italic) switch
            {
                (false, false) => Alphabet.SansSerif,
                (false, true) => Alphabet.SansSerifItalic,
                (true, false) => Alphabet.SansSerifBold,
                (true, true) => Alphabet.SansSerifBoldItalic,
            },
            MathScript.Monospace => Alphabet.Monospace,
            _ => Alphabet.None, // Script is a closed enum; keeps Map total
        };
    }

    // Start of each alphabet's capital and lowercase Latin run.
    private static int Remap(int index, bool caps, Alphabet alpha, int scalar)
    {
        // The capital and lowercase runs are each 26 consecutive code points, so the result is
        // base plus index. For example, Bold 'C' gives 0x1D400 + 2 = 0x1D402.
        int baseScalar = alpha switch
        {
            Alphabet.Bold => caps ? 0x1D400 : 0x1D41A,
            Alphabet.Italic => caps ? 0x1D434 : 0x1D44E,
            Alphabet.BoldItalic => caps ? 0x1D468 : 0x1D482,
            Alphabet.Script => caps ? 0x1D49C : 0x1D4B6,
            Alphabet.ScriptBold => caps ? 0x1D4D0 : 0x1D4EA,
            Alphabet.Fraktur => caps ? 0x1D504 : 0x1D51E,
            Alphabet.FrakturBold => caps ? 0x1D56C : 0x1D586,
            Alphabet.DoubleStruck => caps ? 0x1D538 : 0x1D552,
            Alphabet.SansSerif => caps ? 0x1D5A0 : 0x1D5BA,
            Alphabet.SansSerifBold => caps ? 0x1D5D4 : 0x1D5EE,
            Alphabet.SansSerifItalic => caps ? 0x1D608 : 0x1D622,
            Alphabet.SansSerifBoldItalic => caps ? 0x1D63C : 0x1D656,
            Alphabet.Monospace => caps ? 0x1D670 : 0x1D68A,
            _ => -1,
        };
        // An alphabet without a Latin run returns the original scalar.
        if (baseScalar < 0)
            return scalar;
        // Rebuilds the letter from the index so the hole table can be keyed by character.
        char letter = (char)((caps ? 'A' : 'a') + index);
        // Holes take precedence over the linear formula. Script 'B' returns 0x212C rather than
        // 0x1D49C + 1, and Italic 'h' returns 0x210E.
        if (ExceptionalCodePoint(alpha, caps, letter) is { } exceptional)
            return exceptional;
        return baseScalar + index;
    }

    // Letterlike-block code points that fill the holes in the Script, Fraktur and
    // Double-Struck capitals, the Script lowercase e, g and o, and the Italic h (Planck
    // constant). The other alphabets have no holes.
    private static int? ExceptionalCodePoint(Alphabet alpha, bool caps, char letter) => alpha switch
    {
        Alphabet.Script when caps => letter switch
        {
            'B' => 0x212C, // ℬ
            'E' => 0x2130, // ℰ
            'F' => 0x2131, // ℱ
            'H' => 0x210B, // ℋ
            'I' => 0x2110, // ℐ
            'L' => 0x2112, // ℒ
            'M' => 0x2133, // ℳ
            'R' => 0x211B, // ℛ
            _ => null,
        },
        Alphabet.Script => letter switch
        {
            'e' => 0x212F, // ℯ
            'g' => 0x210A, // ℊ
            'o' => 0x2134, // ℴ
            _ => null,
        },
        Alphabet.Fraktur when caps => letter switch
        {
            'C' => 0x212D, // ℭ
            'H' => 0x210C, // ℌ
            'I' => 0x2111, // ℑ
            'R' => 0x211C, // ℜ
            'Z' => 0x2128, // ℨ
            _ => null,
        },
        Alphabet.Italic when !caps && letter == 'h' => 0x210E, // ℎ
        Alphabet.DoubleStruck when caps => letter switch
        {
            'C' => 0x2102, // ℂ
            'H' => 0x210D, // ℍ
            'N' => 0x2115, // ℕ
            'P' => 0x2119, // ℙ
            'Q' => 0x211A, // ℚ
            'R' => 0x211D, // ℝ
            'Z' => 0x2124, // ℤ
            _ => null,
        },
        _ => null,
    };

    /// <summary>
    /// Only five alphabets have digit runs; in the others a digit is left unchanged. For example,
    /// Bold '7' gives 0x1D7CE + 7 = 0x1D7D5.
    /// </summary>
    private static int RemapDigit(int index, Alphabet alpha, int scalar)
    {
        int baseScalar = alpha switch
        {
            Alphabet.Bold => 0x1D7CE,
            Alphabet.DoubleStruck => 0x1D7D8,
            Alphabet.SansSerif => 0x1D7E2,
            Alphabet.SansSerifBold => 0x1D7EC,
            Alphabet.Monospace => 0x1D7F6,
            _ => -1,
        };
        return baseScalar < 0 ? scalar : baseScalar + index;
    }

    /// <summary>
    /// Only these five alphabets have Greek runs. In any other alphabet, or for a non-Greek
    /// character, the scalar is returned unchanged.
    /// </summary>
    private static int RemapExceptional(int scalar, Alphabet alpha)
    {
        int baseScalar = alpha switch
        {
            Alphabet.Bold => 0x1D6A8,
            Alphabet.Italic => 0x1D6E2,
            Alphabet.BoldItalic => 0x1D71C,
            Alphabet.SansSerifBold => 0x1D756,
            Alphabet.SansSerifBoldItalic => 0x1D790,
            _ => -1,
        };
        if (baseScalar < 0)
            return scalar;
        // Example: Bold α (0x03B1) has index 26, so the result is 0x1D6A8 + 26 = 0x1D6C2.
        int index = GreekIndex(scalar);
        return index < 0 ? scalar : baseScalar + index;
    }

    // Offset within a math Greek run: capitals, ϴ, ∇, lowercase, ∂ and the variant letters.
    private static int GreekIndex(int scalar) => scalar switch
    {
        >= 0x0391 and <= 0x03A1 => scalar - 0x0391,
        0x03F4 => 17, // ϴ
        >= 0x03A3 and <= 0x03A9 => scalar - 0x03A3 + 18,
        0x2207 => 25, // ∇
        >= 0x03B1 and <= 0x03C9 => scalar - 0x03B1 + 26,
        0x2202 => 51, // ∂
        0x03F5 => 52, // ϵ
        0x03D1 => 53, // ϑ
        0x03F0 => 54, // ϰ
        0x03D5 => 55, // ϕ
        0x03F1 => 56, // ϱ
        0x03D6 => 57, // ϖ
        _ => -1,
    };
}
