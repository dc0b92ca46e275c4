namespace Lornetec.PDF.Qpdf;

/// <summary>
/// Encodes text in PDFDocEncoding (PDF 32000-1 Annex D), the single-byte encoding of PDF text
/// strings that carry no byte order mark.
/// </summary>
public static class PdfDocEncoding
{
    /// <summary>Characters with no code in the encoding are written as this byte ('?').</summary>
    public const byte Substitute = (byte)'?';

    /// <summary>The characters PDFDocEncoding places at codes that differ from Latin-1.</summary>
    private static readonly IReadOnlyDictionary<char, byte> SpecialCodes = new Dictionary<char, byte>
    {
        ['˘'] = 0x18, ['ˇ'] = 0x19, ['ˆ'] = 0x1A, ['˙'] = 0x1B, ['˝'] = 0x1C, ['˛'] = 0x1D, ['˚'] = 0x1E,
        ['˜'] = 0x1F, ['•'] = 0x80, ['†'] = 0x81, ['‡'] = 0x82, ['…'] = 0x83, ['—'] = 0x84, ['–'] = 0x85,
        ['ƒ'] = 0x86, ['⁄'] = 0x87, ['‹'] = 0x88, ['›'] = 0x89, ['−'] = 0x8A, ['‰'] = 0x8B, ['„'] = 0x8C,
        ['“'] = 0x8D, ['”'] = 0x8E, ['‘'] = 0x8F, ['’'] = 0x90, ['‚'] = 0x91, ['™'] = 0x92, ['ﬁ'] = 0x93,
        ['ﬂ'] = 0x94, ['Ł'] = 0x95, ['Œ'] = 0x96, ['Š'] = 0x97, ['Ÿ'] = 0x98, ['Ž'] = 0x99, ['ı'] = 0x9A,
        ['ł'] = 0x9B, ['œ'] = 0x9C, ['š'] = 0x9D, ['ž'] = 0x9E, ['€'] = 0xA0,
    };

    public static byte[] Encode(string text)
    {
        var bytes = new byte[text.Length];
        for (var i = 0; i < text.Length; i++)
        {
            bytes[i] = ToByte(text[i]);
        }
        return bytes;
    }

    private static byte ToByte(char ch)
    {
        if (SpecialCodes.TryGetValue(ch, out var code))
            return code;

        // Tab, LF, CR, printable ASCII and Latin-1 from U+00A1 keep their values; 0x7F, 0x9F and
        // 0xAD are undefined in the encoding.
        if (ch is '\t' or '\n' or '\r' || ch is >= ' ' and <= '~' || ch is >= '\u00A1' and <= '\u00FF' && ch != '\u00AD')
            return (byte)ch;

        return Substitute;
    }
}
