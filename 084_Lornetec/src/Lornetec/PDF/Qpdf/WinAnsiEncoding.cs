namespace Lornetec.PDF.Qpdf;

/// <summary>Maps characters to WinAnsiEncoding bytes, as used by the default PDF fonts.</summary>
public static class WinAnsiEncoding
{
    /// <summary>The stand-in for characters without a glyph in the encoding (ASCII 0x3F).</summary>
    public const byte Substitute = (byte)'?';

    /// <summary>Maps characters above 0xFF back to their single bytes in the encoding.</summary>
    private static readonly IReadOnlyDictionary<char, byte> CharactersByWinAnsiByte =
        new Dictionary<char, byte>
        {
            ['€'] = 0x80, ['‚'] = 0x82, ['ƒ'] = 0x83, ['„'] = 0x84, ['…'] = 0x85,
            ['†'] = 0x86, ['‡'] = 0x87, ['ˆ'] = 0x88, ['‰'] = 0x89, ['Š'] = 0x8A,
            ['‹'] = 0x8B, ['Œ'] = 0x8C, ['Ž'] = 0x8E, ['‘'] = 0x91, ['’'] = 0x92,
            ['“'] = 0x93, ['”'] = 0x94, ['•'] = 0x95, ['–'] = 0x96, ['—'] = 0x97,
            ['˜'] = 0x98, ['™'] = 0x99, ['š'] = 0x9A, ['›'] = 0x9B, ['œ'] = 0x9C,
            ['ž'] = 0x9E, ['Ÿ'] = 0x9F,
        };

    /// <summary>
    /// Returns the single byte for a character, or the '?' substitute when the encoding has no
    /// glyph for it; never fails.
    /// </summary>
    public static byte ToByte(char ch)
    {
        // Printable ASCII and the Latin-1 range from U+00A0 map to the same byte value, so the
        // cast is exact; control characters fall through to the table and then to '?'.
        if (ch is >= ' ' and <= '~' || ch is >= '\u00A0' and <= '\u00FF')
            return (byte)ch;
        return CharactersByWinAnsiByte.TryGetValue(ch, out var value) ? value : Substitute;
    }
}
