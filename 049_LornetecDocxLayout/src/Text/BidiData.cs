using System.Globalization;

namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// Unicode bidirectional character data (UAX #9): the Bidi_Class of a code point and the paired
/// brackets used by rule N0. Classes come from the explicit sets and script ranges of the Unicode
/// Character Database, with the general category deciding the rest (letters L, marks NSM,
/// other symbols and punctuation ON).
/// </summary>
internal static class BidiData
{
    // Opening bracket -> closing bracket (Bidi_Paired_Bracket, BPT=o).
    private static readonly Dictionary<int, int> OpenToClose = new()
    {
        [0x0028] = 0x0029, [0x005B] = 0x005D, [0x007B] = 0x007D, [0x0F3A] = 0x0F3B, [0x0F3C] = 0x0F3D,
        [0x169B] = 0x169C, [0x2045] = 0x2046, [0x207D] = 0x207E, [0x208D] = 0x208E, [0x2308] = 0x2309,
        [0x230A] = 0x230B, [0x2329] = 0x232A, [0x2768] = 0x2769, [0x276A] = 0x276B, [0x276C] = 0x276D,
        [0x276E] = 0x276F, [0x2770] = 0x2771, [0x2772] = 0x2773, [0x2774] = 0x2775, [0x27C5] = 0x27C6,
        [0x27E6] = 0x27E7, [0x27E8] = 0x27E9, [0x27EA] = 0x27EB, [0x27EC] = 0x27ED, [0x27EE] = 0x27EF,
        [0x2983] = 0x2984, [0x2985] = 0x2986, [0x2987] = 0x2988, [0x2989] = 0x298A, [0x298B] = 0x298C,
        [0x298D] = 0x2990, [0x298F] = 0x298E, [0x2991] = 0x2992, [0x2993] = 0x2994, [0x2995] = 0x2996,
        [0x2997] = 0x2998, [0x29D8] = 0x29D9, [0x29DA] = 0x29DB, [0x29FC] = 0x29FD, [0x2E22] = 0x2E23,
        [0x2E24] = 0x2E25, [0x2E26] = 0x2E27, [0x2E28] = 0x2E29, [0x3008] = 0x3009, [0x300A] = 0x300B,
        [0x300C] = 0x300D, [0x300E] = 0x300F, [0x3010] = 0x3011, [0x3014] = 0x3015, [0x3016] = 0x3017,
        [0x3018] = 0x3019, [0x301A] = 0x301B, [0xFE59] = 0xFE5A, [0xFE5B] = 0xFE5C, [0xFE5D] = 0xFE5E,
        [0xFF08] = 0xFF09, [0xFF3B] = 0xFF3D, [0xFF5B] = 0xFF5D, [0xFF5F] = 0xFF60, [0xFF62] = 0xFF63,
    };

    private static readonly Dictionary<int, int> CloseToOpen =
        OpenToClose.ToDictionary(static pair => pair.Value, static pair => pair.Key);

    /// <summary>The Bidi_Class of <paramref name="codepoint"/>.</summary>
    public static BidiClass ClassOf(int codepoint)
    {
        switch (codepoint)
        {
            case 0x202A: return BidiClass.LRE;
            case 0x202B: return BidiClass.RLE;
            case 0x202C: return BidiClass.PDF;
            case 0x202D: return BidiClass.LRO;
            case 0x202E: return BidiClass.RLO;
            case 0x2066: return BidiClass.LRI;
            case 0x2067: return BidiClass.RLI;
            case 0x2068: return BidiClass.FSI;
            case 0x2069: return BidiClass.PDI;
            case 0x000A or 0x000D or 0x001C or 0x001D or 0x001E or 0x0085 or 0x2029: return BidiClass.B;
            case 0x0009 or 0x000B or 0x001F: return BidiClass.S;
            case 0x000C or 0x0020 or 0x1680 or 0x2028 or 0x205F or 0x3000: return BidiClass.WS;
            case >= 0x2000 and <= 0x200A: return BidiClass.WS;
            case 0x200E: return BidiClass.L;
            case 0x200F: return BidiClass.R;
            case 0x061C: return BidiClass.AL;
            case '+' or '-' or 0x207A or 0x207B or 0x208A or 0x208B or 0x2212 or 0xFB29 or 0xFE62 or 0xFE63
                or 0xFF0B or 0xFF0D:
                return BidiClass.ES;
            case ',' or '.' or '/' or ':' or 0x00A0 or 0x060C or 0x202F or 0x2044 or 0xFE50 or 0xFE52 or 0xFE55
                or 0xFF0C or 0xFF0E or 0xFF0F or 0xFF1A:
                return BidiClass.CS;
            case '#' or '$' or '%' or 0x00B0 or 0x00B1 or 0x0609 or 0x060A or 0x066A or 0x09F2 or 0x09F3
                or 0x0AF1 or 0x0BF9 or 0x0E3F or 0x17DB or 0x212E or 0x2213 or 0xFE5F or 0xFE69 or 0xFE6A
                or 0xFF03 or 0xFF04 or 0xFF05 or 0xFFE0 or 0xFFE1 or 0xFFE5 or 0xFFE6:
                return BidiClass.ET;
            case >= 0x00A2 and <= 0x00A5:
            case >= 0x2030 and <= 0x2034:
            case >= 0x20A0 and <= 0x20CF:
                return BidiClass.ET;
            case >= '0' and <= '9':
            case 0x00B2 or 0x00B3 or 0x00B9 or 0x2070:
            case >= 0x06F0 and <= 0x06F9:
            case >= 0x2074 and <= 0x2079:
            case >= 0x2080 and <= 0x2089:
            case >= 0x2488 and <= 0x249B:
            case >= 0xFF10 and <= 0xFF19:
            case >= 0x1D7CE and <= 0x1D7FF:
                return BidiClass.EN;
            case >= 0x0600 and <= 0x0605:
            case >= 0x0660 and <= 0x0669:
            case 0x066B or 0x066C or 0x06DD or 0x0890 or 0x0891 or 0x08E2:
            case >= 0x10E60 and <= 0x10E7E:
                return BidiClass.AN;
        }

        if (codepoint < 0 || codepoint > 0x10FFFF || codepoint is >= 0xD800 and <= 0xDFFF)
        {
            return BidiClass.L;
        }

        var category = CharUnicodeInfo.GetUnicodeCategory(codepoint);
        switch (category)
        {
            case UnicodeCategory.NonSpacingMark or UnicodeCategory.EnclosingMark:
                return BidiClass.NSM;
            case UnicodeCategory.Control:
                return BidiClass.BN;
            case UnicodeCategory.Format:
                // Format characters not listed above (soft hyphen, zero-width joiners, the BOM)
                // are boundary neutral; the Arabic number signs were taken above.
                return IsRightToLeftRange(codepoint, out bool arabicFormat) ? (arabicFormat ? BidiClass.AL : BidiClass.R) : BidiClass.BN;
        }

        if (IsRightToLeftRange(codepoint, out bool arabic))
        {
            // Inside right-to-left blocks everything but marks and the numbers above is strong.
            return arabic ? BidiClass.AL : BidiClass.R;
        }

        return category switch
        {
            UnicodeCategory.UppercaseLetter or UnicodeCategory.LowercaseLetter or UnicodeCategory.TitlecaseLetter
                or UnicodeCategory.ModifierLetter or UnicodeCategory.OtherLetter or UnicodeCategory.SpacingCombiningMark
                or UnicodeCategory.LetterNumber or UnicodeCategory.PrivateUse or UnicodeCategory.OtherNotAssigned
                or UnicodeCategory.Surrogate => BidiClass.L,
            UnicodeCategory.DecimalDigitNumber => BidiClass.L,
            UnicodeCategory.OtherNumber => BidiClass.ON,
            UnicodeCategory.SpaceSeparator => BidiClass.WS,
            UnicodeCategory.LineSeparator => BidiClass.WS,
            UnicodeCategory.ParagraphSeparator => BidiClass.B,
            _ => BidiClass.ON,
        };
    }

    /// <summary>
    /// Whether <paramref name="codepoint"/> is an opening or closing paired bracket, with the
    /// bracket it pairs with in <paramref name="paired"/> (the code point itself when none).
    /// </summary>
    public static BidiBracketType BracketOf(int codepoint, out int paired)
    {
        if (OpenToClose.TryGetValue(codepoint, out paired))
        {
            return BidiBracketType.Open;
        }

        if (CloseToOpen.TryGetValue(codepoint, out paired))
        {
            return BidiBracketType.Close;
        }

        paired = codepoint;
        return BidiBracketType.None;
    }

    /// <summary>
    /// The canonical equivalent of a bracket, so that U+2329/U+232A pair with U+3008/U+3009.
    /// </summary>
    public static int CanonicalBracket(int codepoint) => codepoint switch
    {
        0x2329 => 0x3008,
        0x232A => 0x3009,
        _ => codepoint,
    };

    // The default right-to-left blocks of DerivedBidiClass.txt: Arabic-script blocks are AL,
    // the Hebrew, NKo, Samaritan, Mandaic and other right-to-left blocks are R.
    private static bool IsRightToLeftRange(int codepoint, out bool arabic)
    {
        arabic = codepoint is >= 0x0600 and <= 0x07BF
            or >= 0x0860 and <= 0x08FF
            or >= 0xFB50 and <= 0xFDCF
            or >= 0xFDF0 and <= 0xFDFF
            or >= 0xFE70 and <= 0xFEFF
            or >= 0x10D00 and <= 0x10D3F
            or >= 0x10EC0 and <= 0x10EFF
            or >= 0x10F30 and <= 0x10F6F
            or >= 0x1EC70 and <= 0x1ECBF
            or >= 0x1ED00 and <= 0x1ED4F
            or >= 0x1EE00 and <= 0x1EEFF;
        return arabic
            || codepoint is >= 0x0590 and <= 0x05FF
                or >= 0x07C0 and <= 0x085F
                or >= 0xFB1D and <= 0xFB4F
                or >= 0x10800 and <= 0x10FFF
                or >= 0x1E800 and <= 0x1EFFF;
    }
}
