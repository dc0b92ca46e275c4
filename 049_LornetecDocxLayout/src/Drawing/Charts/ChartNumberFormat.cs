using System.Globalization;
using System.Text;

namespace Lornetec.Docx.Layout.Drawing.Charts;

/// <summary>
/// Formats a cached chart value for its <c>c:formatCode</c> ("General" when the label
/// carries none): section splitting on <c>;</c>, quoted and escaped text as literals, General
/// as shortest round-trip digits, grouping, percent and thousands scaling, fixed decimal
/// places with round-half-to-even, a leading <c>#</c> suppressed when zero, a <c>0</c>
/// shown when it is. Date codes render serials of the 1900 date system (<c>h:mm AM/PM</c>,
/// <c>m/d/yyyy</c>, elapsed <c>[h]</c>), the first matching section condition
/// (<c>[&lt;1]</c>) overrides the three-section sign rule, and bracketed currency
/// symbols (<c>[$£-809]</c>) show their symbol while locale hints (<c>[$-409]</c>) are dropped.
/// </summary>
internal static class ChartNumberFormat
{
    // Excel serial day 0 (1899-12-30), the date system the charts cache date values in.
    private static readonly DateTime ExcelEpoch = new DateTime(1899, 12, 30);

    /// <summary>The value, formatted; empty when the code yields none.</summary>
    public static string Format(double value, string? formatCode)
    {
        string? code = formatCode is { Length: > 0 } c ? c.Trim() : null;
        if (code is null)
            return General(FifteenDigits(value));
        // The cached value is a double: decimal textifications widen to it, so round to
        // fifteen significant digits first — General's own precision — to shed that
        // noise (a cached "7.42" holds 7.4200000000000008 and fixed-point formats show it).
        value = FifteenDigits(value);
        List<string> sections = SplitSections(code);
        if (sections.Count == 0)
            return General(value);
        // Bracketed conditions ("[<1]0.00;0"): the first section whose condition holds wins,
        // and the first unconditioned section takes what none of them matched.
        string? fallback = null;
        bool conditional = false;
        foreach (string section in sections)
        {
            int close = section.IndexOf(']');
            // A section counts as conditional only when it opens with "[" plus a comparison
            // character and has a closing bracket; anything else is a candidate fallback.
            if (section.Length < 2 || section[0] != '[' || section[1] is not ('<' or '>' or '=') || close < 0)
            {
                fallback ??= section;
                continue;
            }
            conditional = true;
            string condition = section[1..close];
            // Operator width: a second character of '=' or '>' makes it two wide ("<=", ">=",
            // "<>"), so "[>=5]" compares against 5, not "=5".
            int opLength = condition.Length > 1 && condition[1] is '=' or '>' ? 2 : 1;
            // A condition whose limit fails to parse never matches, and its section cannot serve
            // as the fallback either.
            if (double.TryParse(condition[opLength..], NumberStyles.Float, CultureInfo.InvariantCulture, out double limit)
                && (condition[..opLength] switch
                {
                    "<" => value < limit,
                    "<=" => value <= limit,
                    ">" => value > limit,
                    ">=" => value >= limit,
                    "<>" => value != limit,
                    _ => value == limit,
                }))
                return FormatNumber(value, section[(close + 1)..]);
        }
        // Once any section carries a condition the sign rule is skipped, so a negative value shows
        // with its own minus sign through the fallback.
        if (conditional)
            return fallback is null ? General(value) : FormatNumber(value, fallback);
        // The sign rule: positive;negative;zero, the negative section showing the magnitude.
        if (value < 0 && sections.Count > 1)
            return FormatNumber(-value, sections[1]);
        // Only a three-section code has a zero section; with two sections a zero goes to the
        // first.
        if (value == 0 && sections.Count > 2)
            return FormatNumber(value, sections[2]);
        return FormatNumber(value, sections[0]);
    }

    private const int MaxRoundingDigits = 15; // the most decimal places Math.Round accepts

    // Excel rounds doubles to fifteen significant digits and prints plain decimal, so
    // charts say "100" where "G17" said 99.999999999999... — round first so cached-value
    // noise ("7.42": 7.4200000000000008) reads the way Excel does.
    private static double FifteenDigits(double value) =>
        value == 0 || !double.IsFinite(value)
            ? value
            : double.TryParse(value.ToString("E14", CultureInfo.InvariantCulture),
                NumberStyles.Float, CultureInfo.InvariantCulture, out double rounded) ? rounded : value;

    // General: shortest round-trip, written as plain decimal where the round-trip form
    // would switch to an exponent.
    public static string General(double value)
    {
        if (double.IsInfinity(value))
            return value > 0 ? "Infinity" : "-Infinity";
        if (double.IsNaN(value))
            return "NaN";
        string s = value.ToString("R", CultureInfo.InvariantCulture); // "1E-05", "0.1", "100"
        int e = s.IndexOf('E');  // exponent form ("1E+20", "2.2250738585E-4")
        char sign = value < 0 ? '-' : '+';
        // Rewriting is limited to magnitudes between 1e-10 and 1e11; beyond them the exponent form
        // from "R" is kept as it is.
        if (e > 0 && Math.Abs(value) is < 1e11 and > 1e-10)
        {
            string exp = s[(e + 1)..];
            // Example: "1E-05" gives k = -5, and "0." plus four zeros plus the digit "1" makes
            // "0.00001".
            if (int.TryParse(exp, NumberStyles.Integer, CultureInfo.InvariantCulture, out int k) && k is > -11 and < 21)
                s = (sign == '-' ? "-" : "")
                    + (Math.Abs(value) is >= 1 ? "0." + new string('0', k) : "0." + new string('0', -k - 1))
                    + s[..e].Replace(".", "").TrimStart('-');
        }
        return s;
    }

    private static List<string> SplitSections(string code)
    {
        var sections = new List<string>();
        var section = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < code.Length; i++)
        {
            char ch = code[i];
            if (ch == '"')
                quoted = !quoted;
            else if (!quoted && ch == '\\' && i + 1 < code.Length)
            {
                section.Append(ch).Append(code[++i]); // an escaped character stays escaped for the renderer
                continue;
            }
            else if (!quoted && ch == ';')
            {
                sections.Add(section.ToString()); // an empty section shows nothing
                section.Clear();
                continue;
            }
            else if (!quoted && ch == '[' && code.IndexOf(']', i) is var close and > 0)
            {
                string token = code[(i + 1)..close];
                i = close;
                // The bracket content is rewritten before the section is stored, so later stages
                // see currency as a quoted literal and never see colours or locale hints.
                if (token.StartsWith('$'))
                {
                    // [$£-809]: the symbol before the locale hint is shown, the hint is not
                    int dash = token.IndexOf('-');
                    // Example: "[$£-809]" yields the symbol "£"; "[$-409]" yields an empty symbol,
                    // so nothing is emitted.
                    string symbol = dash < 0 ? token[1..] : token[1..dash];
                    if (symbol.Length > 0)
                        section.Append('"').Append(symbol).Append('"');
                }
                else if ((token.Length > 0 && token[0] is '<' or '>' or '=')
                    || token.ToLowerInvariant() is "h" or "hh" or "m" or "mm" or "s" or "ss")
                    section.Append('[').Append(token).Append(']'); // conditions and elapsed time
                // colours ([Red], [Color10]) and bare locale hints are not painted on a label
                continue;
            }
            section.Append(ch);
        }
        sections.Add(section.ToString());
        return sections;
    }

    /// <summary>
    /// Any unquoted, unescaped y, m, d, h or s marks a date code, so a pattern with a bare letter
    /// such as "d" in a literal is treated as a date unless it is quoted or escaped.
    /// </summary>
    private static bool IsDateFormat(string section)
    {
        bool quoted = false;
        for (int i = 0; i < section.Length; i++)
        {
            char ch = section[i];
            if (ch == '"')
                quoted = !quoted;
            else if (!quoted && ch == '\\')
                i++;
            else if (!quoted && char.ToLowerInvariant(ch) is 'y' or 'm' or 'd' or 'h' or 's')
                return true;
        }
        return false;
    }

    private static string FormatNumber(double value, string section)
    {
        if (section.Length == 0)
            return string.Empty;
        if (section.Equals("General", StringComparison.OrdinalIgnoreCase))
            return General(value);
        if (IsDateFormat(section))
            return FormatDate(value, section);
        return RenderPattern(value, section);
    }

    private static string RenderPattern(double value, string pattern)
    {
        // Scientific codes ("0.00E+00") read the same in .NET's custom numeric format.
        if (pattern.Contains("E+", StringComparison.OrdinalIgnoreCase) || pattern.Contains("E-", StringComparison.OrdinalIgnoreCase))
            return value.ToString(pattern, CultureInfo.InvariantCulture);
        var prefix = new StringBuilder();
        var mask = new StringBuilder();
        var suffix = new StringBuilder();
        bool quoted = false;
        bool percent = false;
        for (int i = 0; i < pattern.Length; i++)
        {
            char ch = pattern[i];
            // Literals before the first placeholder form the prefix; everything after the mask has
            // begun is suffix, so literals cannot sit between digits.
            StringBuilder literal = mask.Length == 0 ? prefix : suffix;
            if (ch == '"')
                quoted = !quoted;
            else if (quoted)
                literal.Append(ch);
            else if (ch == '\\' && i + 1 < pattern.Length)
                literal.Append(pattern[++i]);
            else if (ch == '_' && i + 1 < pattern.Length)
            {
                literal.Append(' '); // "_)" leaves the width of the next character blank
                i++;
            }
            else if (ch == '*' && i + 1 < pattern.Length)
                i++; // a fill character has no cell width to fill on a label
            else if (suffix.Length == 0 && (ch is '0' or '#' or '?'
                || (ch is '.' or ',' && (mask.Length > 0 || (i + 1 < pattern.Length && pattern[i + 1] is '0' or '#' or '?')))))
                mask.Append(ch);
            else
            {
                percent |= ch == '%';
                literal.Append(ch);
            }
        }
        // Percent scaling comes before rounding, so "0%" on 0.125 gives 12.5, which rounds
        // half-to-even to "12%".
        if (percent)
            value *= 100;
        string digits = mask.ToString();
        // With no placeholders the code is pure text, and the sign alone is kept.
        if (digits.Length == 0)
            return (value < 0 ? "-" : "") + prefix + suffix;
        // Each trailing comma divides by 1000: "0.0,," on 12,345,678 gives "12.3".
        while (digits.EndsWith(','))
        {
            digits = digits[..^1];
            value /= 1000; // a comma after the last placeholder scales by a thousand
        }
        int point = digits.IndexOf('.');
        string wholeMask = point < 0 ? digits : digits[..point];
        string fractionMask = point < 0 ? string.Empty : digits[(point + 1)..].Replace(",", "");
        int places = DecimalPlaces(digits);
        // Only the Math.Round precision is capped at fifteen; "F" still writes every place the
        // mask asks for.
        double rounded = Math.Round(Math.Abs(value), Math.Min(places, MaxRoundingDigits), MidpointRounding.ToEven);
        string text = rounded.ToString("F" + places, CultureInfo.InvariantCulture);
        int dot = text.IndexOf('.');
        string whole = dot < 0 ? text : text[..dot];
        string fraction = dot < 0 ? string.Empty : text[(dot + 1)..];
        int zeros = wholeMask.Count(ch => ch == '0');
        int blanks = wholeMask.Count(ch => ch == '?');
        // "#.00" on 0.5 shows ".50", while "0.00" shows "0.50".
        if (whole == "0" && zeros == 0)
            whole = string.Empty; // a leading '#' shows no zero
        whole = whole.PadLeft(zeros, '0');
        // Grouping applies whenever a comma appears anywhere in the whole-number mask; it is
        // inserted every three digits counting from the right.
        if (wholeMask.Contains(',') && whole.Length > 3)
            for (int g = whole.Length - 3; g > 0; g -= 3)
                whole = whole.Insert(g, ",");
        if (blanks > 0)
            whole = whole.PadLeft(zeros + blanks, ' ');
        // Places covered by '0' or '?' are always kept; only those beyond the last of them may
        // drop trailing zeros, so "0.0#" on 1.5 shows "1.5".
        int shown = fractionMask.LastIndexOfAny(new[] { '0', '?' }) + 1;
        while (fraction.Length > shown && fraction.EndsWith('0'))
            fraction = fraction[..^1]; // trailing '#' places drop their zeros
        // A value that rounds to zero loses its sign, so -0.004 under "0.00" shows "0.00".
        bool negative = value < 0 && rounded != 0;
        return (negative ? "-" : "") + prefix + whole + (point < 0 ? "" : "." + fraction) + suffix;
    }

    private static int DecimalPlaces(string pattern)
    {
        int point = pattern.IndexOf('.');
        return point < 0 ? 0 : pattern[(point + 1)..].Count(ch => ch is '0' or '#' or '?');
    }

    private static string FormatDate(double serial, string section)
    {
        // Outside the serials a DateTime can hold (and for NaN) the value reads as a number.
        if (!(serial >= 0 && serial < 2958466))
            return General(serial);
        // Rounding to the nearest second keeps serials such as 0.5 from showing 11:59:59 through
        // floating-point noise.
        DateTime at = ExcelEpoch.AddSeconds(Math.Round(serial * 24 * 60 * 60));
        DateTimeFormatInfo names = CultureInfo.InvariantCulture.DateTimeFormat;
        bool twelveHour = section.Contains("AM/PM", StringComparison.OrdinalIgnoreCase)
            || section.Contains("A/P", StringComparison.OrdinalIgnoreCase);
        var text = new StringBuilder();
        // Month names come from the invariant culture, so labels are in English whatever the
        // document's locale.
        bool afterHour = false; // an m right after an hour is a minute, otherwise a month
        for (int i = 0; i < section.Length;)
        {
            char ch = section[i];
            if (ch == '"')
            {
                int end = section.IndexOf('"', i + 1);
                if (end < 0)
                    end = section.Length;
                text.Append(section, i + 1, end - i - 1);
                i = end + 1;
                continue;
            }
            if (ch == '\\' && i + 1 < section.Length)
            {
                text.Append(section[i + 1]);
                i += 2;
                continue;
            }
            // Only brackets that start with h, m or s reach this point; SplitSections has already
            // removed the others, and conditions were consumed in Format.
            if (ch == '[' && section.IndexOf(']', i) is var bracketEnd and > 0 && bracketEnd > i + 1
                && char.ToLowerInvariant(section[i + 1]) is 'h' or 'm' or 's')
            {
                // elapsed time: the whole count since serial zero
                string unit = section[(i + 1)..bracketEnd].ToLowerInvariant();
                TimeSpan elapsed = at - ExcelEpoch;
                double total = unit[0] == 'h' ? elapsed.TotalHours : unit[0] == 'm' ? elapsed.TotalMinutes : elapsed.TotalSeconds;
                // The bracket's width sets the minimum digits: "[hh]" for 30 hours gives "30", and
                // for 5 hours gives "05". Truncation keeps partial units out.
                text.Append(((long)total).ToString(new string('0', unit.Length), CultureInfo.InvariantCulture));
                // After "[h]" a following "mm" is read as minutes.
                afterHour = unit[0] == 'h';
                i = bracketEnd + 1;
                continue;
            }
            if (section.AsSpan(i).StartsWith("AM/PM", StringComparison.OrdinalIgnoreCase))
            {
                text.Append(at.Hour < 12 ? "AM" : "PM");
                i += 5;
                continue;
            }
            if (section.AsSpan(i).StartsWith("A/P", StringComparison.OrdinalIgnoreCase))
            {
                string marker = at.Hour < 12 ? "A" : "P";
                text.Append(char.IsLower(ch) ? marker.ToLowerInvariant() : marker);
                i += 3;
                continue;
            }
            char lower = char.ToLowerInvariant(ch);
            int run = 1;
            // Letters are grouped regardless of case, so "Mm" counts as a run of two.
            while (i + run < section.Length && char.ToLowerInvariant(section[i + run]) == lower)
                run++;
            switch (lower)
            {
                case 'y':
                    text.Append(run <= 2
                        ? (at.Year % 100).ToString("00", CultureInfo.InvariantCulture)
                        : at.Year.ToString("0000", CultureInfo.InvariantCulture));
                    afterHour = false;
                    break;
                case 'd':
                    text.Append(run switch
                    {
                        1 => at.Day.ToString(CultureInfo.InvariantCulture),
                        2 => at.Day.ToString("00", CultureInfo.InvariantCulture),
                        3 => names.AbbreviatedDayNames[(int)at.DayOfWeek],
                        _ => names.DayNames[(int)at.DayOfWeek],
                    });
                    afterHour = false;
                    break;
                case 'h':
                {
                    int hour = ClockHour(at, twelveHour);
                    text.Append(run == 1
                        ? hour.ToString(CultureInfo.InvariantCulture)
                        : hour.ToString("00", CultureInfo.InvariantCulture));
                    afterHour = true;
                    break;
                }
                case 'm':
                    // An m is a minute right after an hour or right before seconds; "mmm" and
                    // longer are always months.
                    if (run <= 2 && (afterHour || NextTokenIsSeconds(section, i + run)))
                        text.Append(run == 1
                            ? at.Minute.ToString(CultureInfo.InvariantCulture)
                            : at.Minute.ToString("00", CultureInfo.InvariantCulture));
                    else
                        text.Append(run switch
                        {
                            1 => at.Month.ToString(CultureInfo.InvariantCulture),
                            2 => at.Month.ToString("00", CultureInfo.InvariantCulture),
                            3 => names.AbbreviatedMonthNames[at.Month - 1],
                            4 => names.MonthNames[at.Month - 1],
                            _ => names.MonthNames[at.Month - 1][..1],
                        });
                    afterHour = false;
                    break;
                case 's':
                    text.Append(run == 1
                        ? at.Second.ToString(CultureInfo.InvariantCulture)
                        : at.Second.ToString("00", CultureInfo.InvariantCulture));
                    // Seconds leave afterHour as it is, so in "h:ss:mm" the m still follows an
                    // hour.
                    break;
                default:
                    text.Append(section, i, run);
                    break;
            }
            i += run;
        }
        return text.ToString();
    }

    // Whether the token after an m is a seconds field, which makes that m a minute ("mm:ss").
    private static bool NextTokenIsSeconds(string section, int from)
    {
        int j = from;
        // Separators and the opening of a bracket or quote are skipped, so "mm:ss", "mm.ss" and
        // "mm [ss]" all count.
        while (j < section.Length && (section[j] is '"' or ':' or '.' or '[' || char.IsWhiteSpace(section[j])))
            j++;
        return j < section.Length && char.ToLowerInvariant(section[j]) == 's';
    }

    /// <summary>
    /// In twelve-hour form, hour 0 and hour 12 both display as 12.
    /// </summary>
    internal static int ClockHour(DateTime date, bool twelveHour) =>
        !twelveHour ? date.Hour : date.Hour % 12 == 0 ? 12 : date.Hour % 12;
}
