/*
 * Converts a string written in the Symbol font to Unicode, one character at a time, by looking
 * each font code up in a fixed table. A character in U+F000-U+F0FF is first reduced to its low
 * byte, while any other character is looked up by its own value, so a plain '!' and U+F021 both
 * reach entry 0x21. The conversion succeeds or fails as a whole: a single character without a
 * table entry makes TryGetUnicode return false with no partial result.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Text;

namespace Lornetec.Utilities.NetStandard.Chars;

/// <summary>
/// Maps text written in the Windows "Symbol" font to the Unicode characters it shows. Word stores
/// such characters either as their font code (0x20-0xFF) or shifted into the private use area
/// (U+F020-U+F0FF), for example a Symbol bullet as U+F0B7.
/// </summary>
public static class WindowsSymbolFont
{
    /// <summary>
    /// Keyed by font code. Codes with no entry, such as 0x60, 0x7F-0xA0, 0xBD, 0xBE, 0xE6-0xF0 and
    /// 0xF3-0xFF, make the conversion fail. Some codes share one target (0xD2 and 0xE2, for
    /// instance), so the table cannot be read backwards to recover a unique code.
    /// </summary>
    private static readonly Dictionary<int, char> Map = new()
    {
        [0x20] = ' ', [0x21] = '!', [0x22] = '\u2200', [0x23] = '#', [0x24] = '\u2203', [0x25] = '%',
        [0x26] = '&', [0x27] = '\u220B', [0x28] = '(', [0x29] = ')', [0x2A] = '\u2217', [0x2B] = '+',
        [0x2C] = ',', [0x2D] = '\u2212', [0x2E] = '.', [0x2F] = '/',
        [0x30] = '0', [0x31] = '1', [0x32] = '2', [0x33] = '3', [0x34] = '4', [0x35] = '5', [0x36] = '6',
        [0x37] = '7', [0x38] = '8', [0x39] = '9', [0x3A] = ':', [0x3B] = ';', [0x3C] = '<', [0x3D] = '=',
        [0x3E] = '>', [0x3F] = '?', [0x40] = '\u2245',
        [0x41] = '\u0391', [0x42] = '\u0392', [0x43] = '\u03A7', [0x44] = '\u0394', [0x45] = '\u0395',
        [0x46] = '\u03A6', [0x47] = '\u0393', [0x48] = '\u0397', [0x49] = '\u0399', [0x4A] = '\u03D1',
        [0x4B] = '\u039A', [0x4C] = '\u039B', [0x4D] = '\u039C', [0x4E] = '\u039D', [0x4F] = '\u039F',
        [0x50] = '\u03A0', [0x51] = '\u0398', [0x52] = '\u03A1', [0x53] = '\u03A3', [0x54] = '\u03A4',
        [0x55] = '\u03A5', [0x56] = '\u03C2', [0x57] = '\u03A9', [0x58] = '\u039E', [0x59] = '\u03A8',
        [0x5A] = '\u0396', [0x5B] = '[', [0x5C] = '\u2234', [0x5D] = ']', [0x5E] = '\u22A5', [0x5F] = '_',
        [0x61] = '\u03B1', [0x62] = '\u03B2', [0x63] = '\u03C7', [0x64] = '\u03B4', [0x65] = '\u03B5',
        [0x66] = '\u03C6', [0x67] = '\u03B3', [0x68] = '\u03B7', [0x69] = '\u03B9', [0x6A] = '\u03D5',
        [0x6B] = '\u03BA', [0x6C] = '\u03BB', [0x6D] = '\u03BC', [0x6E] = '\u03BD', [0x6F] = '\u03BF',
        [0x70] = '\u03C0', [0x71] = '\u03B8', [0x72] = '\u03C1', [0x73] = '\u03C3', [0x74] = '\u03C4',
        [0x75] = '\u03C5', [0x76] = '\u03D6', [0x77] = '\u03C9', [0x78] = '\u03BE', [0x79] = '\u03C8',
        [0x7A] = '\u03B6', [0x7B] = '{', [0x7C] = '|', [0x7D] = '}', [0x7E] = '\u223C',
        [0xA1] = '\u03D2', [0xA2] = '\u2032', [0xA3] = '\u2264', [0xA4] = '\u2044', [0xA5] = '\u221E',
        [0xA6] = '\u0192', [0xA7] = '\u2663', [0xA8] = '\u2666', [0xA9] = '\u2665', [0xAA] = '\u2660',
        [0xAB] = '\u2194', [0xAC] = '\u2190', [0xAD] = '\u2191', [0xAE] = '\u2192', [0xAF] = '\u2193',
        [0xB0] = '\u00B0', [0xB1] = '\u00B1', [0xB2] = '\u2033', [0xB3] = '\u2265', [0xB4] = '\u00D7',
        [0xB5] = '\u221D', [0xB6] = '\u2202', [0xB7] = '\u2022', [0xB8] = '\u00F7', [0xB9] = '\u2260',
        [0xBA] = '\u2261', [0xBB] = '\u2248', [0xBC] = '\u2026', [0xBF] = '\u21B5',
        [0xC0] = '\u2135', [0xC1] = '\u2111', [0xC2] = '\u211C', [0xC3] = '\u2118', [0xC4] = '\u2297',
        [0xC5] = '\u2295', [0xC6] = '\u2205', [0xC7] = '\u2229', [0xC8] = '\u222A', [0xC9] = '\u2283',
        [0xCA] = '\u2287', [0xCB] = '\u2284', [0xCC] = '\u2282', [0xCD] = '\u2286', [0xCE] = '\u2208',
        [0xCF] = '\u2209', [0xD0] = '\u2220', [0xD1] = '\u2207', [0xD2] = '\u00AE', [0xD3] = '\u00A9',
        [0xD4] = '\u2122', [0xD5] = '\u220F', [0xD6] = '\u221A', [0xD7] = '\u22C5', [0xD8] = '\u00AC',
        [0xD9] = '\u2227', [0xDA] = '\u2228', [0xDB] = '\u21D4', [0xDC] = '\u21D0', [0xDD] = '\u21D1',
        [0xDE] = '\u21D2', [0xDF] = '\u21D3', [0xE0] = '\u25CA', [0xE1] = '\u2329', [0xE2] = '\u00AE',
        [0xE3] = '\u00A9', [0xE4] = '\u2122', [0xE5] = '\u2211', [0xF1] = '\u232A', [0xF2] = '\u222B',
    };

    /// <summary>
    /// The Unicode text for Symbol-font text; false (and null) when the text is empty or holds a
    /// character the font table does not cover.
    /// </summary>
    public static bool TryGetUnicode(string? symbolText, [NotNullWhen(true)] out string? unicode)
    {
        // Set before any return so that every false result leaves unicode null, as the NotNullWhen
        // contract requires.
        unicode = null;
        // An empty input counts as a failure rather than as a successful empty result.
        if (string.IsNullOrEmpty(symbolText))
        {
            return false;
        }

        // Each input character yields exactly one output character, so the input length is the
        // final length.
        var builder = new StringBuilder(symbolText.Length);
        // Works on UTF-16 code units, so a surrogate half falls outside the table and fails the
        // conversion.
        foreach (var c in symbolText)
        {
            // Private-use form U+F0xx carries the font code in its low byte.
            int code = c >= '\uF000' && c <= '\uF0FF' ? c - 0xF000 : c;
            // For example, U+F0B7 becomes code 0xB7 and is looked up as 0xB7. A character below
            // 0x20, such as a line break, or one from U+F100 upward keeps its own value, finds no
            // entry and fails.
            if (!Map.TryGetValue(code, out var mapped))
            {
                return false;
            }

            builder.Append(mapped);
        }

        // Reached only when every character was mapped.
        unicode = builder.ToString();
        return true;
    }
}
