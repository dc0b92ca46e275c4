/*
 * Checks already-extracted values against structural rules that a plain regex cannot express.
 * Passes picks a checksum or calendar routine from the PatternCheck value and returns true for any
 * other check. Most routines first keep only ASCII digits, or ASCII letters and digits, so spaces
 * and separators in the input are ignored.
 */
using System.CodeDom.Compiler;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// Functions are used to implement "check" on fields that require more than just a basic RegEx match.
/// </summary>
public static partial class PatternChecks
{
    /// <summary>
    /// Weights applied position by position to the nine digits in MediCareOk. The weighted sum must
    /// be divisible by 11.
    /// </summary>
    private static readonly int[] Luhn9Weights = [1, 4, 3, 7, 5, 8, 6, 9, 10];

    /// <summary>Run a structural pattern check on an extracted (trimmed, non-empty) value.</summary>
    public static bool Passes(PatternCheck check, string s) =>
        check switch
        {
            PatternCheck.Luhn => LuhnOk(s),
            PatternCheck.Date => DateOk(s),
            PatternCheck.MediCare => MediCareOk(s),
            PatternCheck.MediCareS => MediCareSOk(s),
            PatternCheck.Iban => IbanOk(s),
            _ => true,
        };

    private static string Digits(string a) => new(a.Where(char.IsAsciiDigit).ToArray());

    private static string LettersDigits(string a) => new(a.Where(c => char.IsAsciiLetter(c) || char.IsAsciiDigit(c)).ToArray());

    private static bool LuhnOk(string a)
    {
        string d = Digits(a);
        int sum = 0;
        for (int i = 0; i < d.Length; i++)
        {
            // Digits are walked from the rightmost. Every second one from the right is doubled and
            // reduced by 9 when over 9, so 7 becomes 14-9=5.
            int x = d[d.Length - 1 - i] - '0';
            if (i % 2 == 1)
            {
                x = x * 2 > 9 ? (x * 2) - 9 : x * 2;
            }

            sum += x;
        }

        // An input with no digits sums to 0, so the length test stops it from passing.
        return d.Length > 0 && sum % 10 == 0;
    }

    private static bool MediCareOk(string a)
    {
        string d = Digits(a);
        if (d.Length != 9)
        {
            return false;
        }

        int sum = 0;
        for (int i = 0; i < 9; i++)
        {
            sum += Luhn9Weights[i] * (d[i] - '0');
        }

        return sum % 11 == 0;
    }

    [GeneratedRegex("^(?!BG|GB|NK|KN|TN|NT|ZZ)[A-CEGHJ-PR-TW-Z][A-CEGHJ-NPR-TW-Z][0-9]{6}[A-D]\\z", RegexOptions.CultureInvariant)]
    private static partial Regex Nidp();

    private static bool MediCareSOk(string a)
    {
        // Separators are dropped and letters upper-cased before matching, so "ab 12 34 56 c" is
        // tested as "AB123456C".
        string t = LettersDigits(a).ToUpperInvariant();
        return Nidp().IsMatch(t);
    }

    [GeneratedRegex("^[A-Z]{2}[0-9]{2}[A-Z0-9]+\\z", RegexOptions.CultureInvariant)]
    private static partial Regex Ibanp();

    private static bool IbanOk(string a)
    {
        string t = LettersDigits(a).ToUpperInvariant();
        if (!Ibanp().IsMatch(t))
        {
            return false;
        }

        StringBuilder sb = new();
        // The first four characters move to the end. Each letter is then expanded to a two-digit
        // number, A=10 through Z=35.
        string rot = t[4..] + t[..4];
        foreach (char c in rot)
        {
            sb.Append(char.IsAsciiLetter(c) ? (c - 'A' + 10).ToString(CultureInfo.InvariantCulture) : c);
        }

        // The remainder mod 97 is taken one digit at a time, so the long digit string never needs
        // big-integer arithmetic. A valid value leaves 1.
        int rem = 0;
        foreach (char c in sb.ToString())
        {
            rem = ((rem * 10) + (c - '0')) % 97;
        }

        return rem == 1;
    }

    private static bool CalendarOk(double y, double m, double d)
    {
        // The negated comparisons make NaN fail every bound. The year must be from 100 to 275000,
        // and all three parts must be whole numbers.
        if (!(y >= 100) || !(m >= 1) || !(m <= 12) || !(d >= 1)
            || y != Math.Floor(y) || m != Math.Floor(m) || d != Math.Floor(d) || y > 275000)
        {
            return false;
        }

        long yl = (long)y;
        // 1900 is not a leap year; 2000 is.
        bool leap = (yl % 4 == 0) && ((yl % 100 != 0) || (yl % 400 == 0));
        int[] dim = [31, leap ? 29 : 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31];
        return d <= dim[(int)m - 1];
    }

    private static bool DateOk(string s)
    {
        string[] p = s.Split(['/', '.', '-', ' ']);
        static double P(int i, string[] p) => i < p.Length ? v8.ToNumber(p[i]) : double.NaN;
        double a = P(0, p), b = P(1, p), c = P(2, p);
        // Split always yields at least one part, and parts that are absent become NaN and fail.
        // With a four-digit first part the order is year-month-day. Otherwise the year is last and
        // day-month is tried before month-day, so 12/31/2020 passes only through the second order.
        if (p[0].Length == 4)
        {
            return CalendarOk(a, b, c);
        }

        return CalendarOk(c, b, a) || CalendarOk(c, a, b);
    }
}
