/*
 * Converts a string to a double the way JavaScript's Number(string) does: it trims ECMAScript
 * whitespace, then reads a 0x/0o/0b integer, a signed Infinity or a decimal literal whose shape it
 * checks by hand before handing it to double.Parse, and returns NaN for anything else.
 */
using System.Globalization;

namespace Lornetec.Bind.Text;

internal static partial class v8
{
    /// <summary>
    /// JavaScript Number(string): surrounding whitespace is ignored, an empty string is 0,
    /// 0x/0o/0b prefixes read as integers, Infinity is accepted, anything else is NaN.
    /// </summary>
    public static double ToNumber(string text)
    {
        var s = text.Trim(['\t', '\n', '\v', '\f', '\r', ' ', '\u00a0', '\u1680', '\u2000', '\u2001', '\u2002', '\u2003',
            '\u2004', '\u2005', '\u2006', '\u2007', '\u2008', '\u2009', '\u200a', '\u2028', '\u2029', '\u202f', '\u205f',
            '\u3000', '\ufeff']);
        if (s.Length == 0)
        {
            return 0;
        }

        // Length above 2 sends a bare "0x" to the decimal path, where the 'x' makes it NaN; `|
        // 0x20` lowercases ASCII letters so "0X" also matches, and a sign before the prefix
        // ("-0x1") is never read as radix.
        if (s.Length > 2 && s[0] == '0' && (s[1] | 0x20) is 'x' or 'o' or 'b')
        {
            var radix = (s[1] | 0x20) switch { 'x' => 16, 'o' => 8, _ => 2 };
            double value = 0;
            foreach (var c in s.AsSpan(2))
            {
                // Any character that is not an ASCII letter or digit gets digit = radix and fails
                // the check, so "0b102" gives NaN at '2', while "0xff" gives 15*16+15 = 255.
                var digit = char.IsAsciiDigit(c) ? c - '0' : char.IsAsciiLetter(c) ? (c | 0x20) - 'a' + 10 : radix;
                if (digit >= radix)
                {
                    return double.NaN;
                }

                value = value * radix + digit;
            }

            return value;
        }

        // The sign is stripped only for these checks; s keeps it for double.Parse, and a lone "+"
        // leaves an empty string that ends as NaN.
        var unsigned = s[0] is '+' or '-' ? s[1..] : s;
        if (unsigned == "Infinity")
        {
            return s[0] == '-' ? double.NegativeInfinity : double.PositiveInfinity;
        }

        // A decimal literal: digits with an optional fraction and exponent, at least one digit.
        var i = 0;
        // Digits on both sides of the point are counted together, so "5." and ".5" pass but "."
        // does not.
        var digits = 0;
        while (i < unsigned.Length && char.IsAsciiDigit(unsigned[i])) { i++; digits++; }
        if (i < unsigned.Length && unsigned[i] == '.')
        {
            i++;
            while (i < unsigned.Length && char.IsAsciiDigit(unsigned[i])) { i++; digits++; }
        }

        if (digits == 0)
        {
            return double.NaN;
        }

        if (i < unsigned.Length && (unsigned[i] | 0x20) == 'e')
        {
            i++;
            if (i < unsigned.Length && unsigned[i] is '+' or '-') i++;
            var expDigits = 0;
            while (i < unsigned.Length && char.IsAsciiDigit(unsigned[i])) { i++; expDigits++; }
            if (expDigits == 0)
            {
                return double.NaN;
            }
        }

        // The whole string must have been consumed, so "1e5x" is NaN; invariant culture makes '.'
        // the decimal point.
        return i == unsigned.Length
            ? double.Parse(s, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture)
            : double.NaN;
    }
}
