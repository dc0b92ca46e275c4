/*
 * Supplies the time that DATE/TIME fields render and turns that time into text. FieldClock.Now
 * returns a value pinned for the current async flow, or the system local time when nothing is
 * pinned. DateFieldFormatter.Format picks one of three routes: a \@ picture switch, the mapped
 * short-date pattern of the run's language, or the culture's own "d" format. The first two routes
 * go through Picture, which walks the picture and expands quoted text, am/pm markers and letter
 * runs.
 */
#pragma warning disable CS8618
using System.Text;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// The clock that DATE/TIME fields read. It defaults to the system clock.
/// <see cref="Use"/> pins a value for the current asynchronous flow through an
/// <see cref="AsyncLocal{T}"/>, so concurrent layouts do not see each other's
/// pinned time. Disposing the returned handle restores the previous value.
/// </summary>
internal static class FieldClock
{
    private static readonly AsyncLocal<DateTime?> Pinned = new();

    /// <summary>
    /// Falls back to DateTime.Now on every read, so an unpinned clock can give different values
    /// across fields in one layout.
    /// </summary>
    internal static DateTime Now => Pinned.Value ?? DateTime.Now;

    /// <summary>
    /// Nested calls must be disposed in reverse order. For example, Use(A) then Use(B): disposing
    /// B's handle restores A, and disposing A's handle restores the unpinned state.
    /// </summary>
    internal static IDisposable Use(DateTime now)
    {
        var previous = Pinned.Value;
        Pinned.Value = now;
        return new Restore(previous);
    }

    private sealed class Restore(DateTime? previous) : IDisposable
    {
        /// <summary>
        /// Re-sets the value captured when Use was called, so disposing twice has no further
        /// effect.
        /// </summary>
        public void Dispose() => Pinned.Value = previous;
    }
}

/// <summary>
/// DATE/TIME rendering. A <c>\@</c> picture switch decides the shape; without
/// one, the short-date pattern of the run's language is used, defaulting to
/// en-US.
/// </summary>
internal static class DateFieldFormatter
{
    private const string MachineShortDate = "d/MM/yyyy";

    /// <summary>
    /// The short-date pattern per language tag. The explicit map keeps the
    /// day/month order of each language; unmapped tags fall back to the
    /// culture's own short date.
    /// </summary>
    private static readonly Dictionary<string, string> ShortDatePatterns =
        BuildPatterns(
            ("en-US", "M/d/yyyy"),
            ("en-AU", MachineShortDate),
            ("en-GB", "dd/MM/yyyy"),
            ("en-NZ", MachineShortDate),
            ("en-CA", "yyyy-MM-dd"),
            ("en-IE", "dd/MM/yyyy"),
            ("en-IN", "dd-MM-yyyy"),
            ("en-ZA", "yyyy/MM/dd"),
            ("de-DE", "dd.MM.yyyy"),
            ("de-AT", "dd.MM.yyyy"),
            ("de-CH", "dd.MM.yyyy"),
            ("fr-FR", "dd/MM/yyyy"),
            ("fr-BE", "dd-MM-yy"),
            ("fr-CA", "yyyy-MM-dd"),
            ("fr-CH", "dd.MM.yyyy"),
            ("es-ES", "d/M/yyyy"),
            ("it-IT", "dd/MM/yyyy"),
            ("nl-NL", "dd-MM-yyyy"),
            ("nl-BE", MachineShortDate),
            ("pt-BR", "dd/MM/yyyy"),
            ("pt-PT", "dd/MM/yyyy"),
            ("ru-RU", "dd.MM.yyyy"),
            ("pl-PL", "d.MM.yyyy"),
            ("sv-SE", "yyyy-MM-dd"),
            ("da-DK", "dd.MM.yyyy"),
            ("nb-NO", "dd.MM.yyyy"),
            ("fi-FI", "d.M.yyyy"),
            ("cs-CZ", "dd.MM.yyyy"),
            ("tr-TR", "d.MM.yyyy"),
            ("ja-JP", "yyyy/MM/dd"),
            ("zh-CN", "yyyy/M/d"));

    internal static string Format(IReadOnlyList<string> tokens, DateTime now, string? language)
    {
        var switches = FieldSwitch.Parse(tokens);
        var builder = new StringBuilder();
        // The picture is used only when the switch result is exactly "@" followed by one argument;
        // any other shape falls through to the language route.
        if (FieldSwitch.Find(switches, "@") is ["@", var picture])
            builder.Append(Picture(picture, now, CultureOf(language)));
        else
            builder.Append(PatternOf(language) is { } pattern
                ? Picture(pattern, now, CultureOf(language))
                : now.ToString("d", CultureOf(language)));
        return builder.ToString();
    }

    private static string? PatternOf(string? language) =>
        language is not null && ShortDatePatterns.TryGetValue(language, out var pattern)
            ? pattern
            : null;

    /// <summary>
    /// Matches the tag case-insensitively against every installed culture and rejects the
    /// empty-named invariant culture; an empty, null or unknown tag yields en-US names.
    /// </summary>
    private static System.Globalization.DateTimeFormatInfo CultureOf(string? language) =>
        language is { Length: > 0 } tag
         && System.Globalization.CultureInfo.GetCultures(System.Globalization.CultureTypes.AllCultures)
                .FirstOrDefault(c => string.Equals(c.Name, tag, StringComparison.OrdinalIgnoreCase))
                is { Name.Length: > 0 } culture
            ? culture.DateTimeFormat
            : System.Globalization.CultureInfo.GetCultureInfo("en-US").DateTimeFormat;

    /// <summary>
    /// The picture language. Quoted text is literal; unquoted letter runs are
    /// Word codes (<c>yy</c> year, <c>M</c> month, <c>d</c> day, <c>H</c>/<c>h</c>
    /// hour, <c>m</c> minute, <c>am/pm</c>); other unquoted runs are literal.
    /// </summary>
    internal static string Picture(string picture, DateTime now, System.Globalization.DateTimeFormatInfo names)
    {
        var output = new StringBuilder();
        for (var i = 0; i < picture.Length;)
        {
            var c = picture[i];
            if (c == '\'' || c == '"')
            {
                var close = picture.IndexOf(c, i + 1);
                // An unterminated quote copies the rest of the picture literally and ends parsing.
                if (close < 0) { output.Append(picture[(i + 1)..]); break; }
                output.Append(picture, i + 1, close - i - 1);
                i = close + 1;
                continue;
            }
            // Checked before letter runs so that the "a" and "m" letters of a marker are not read
            // as codes.
            if (TryAmPm(picture, i, now, output, out var consumed)) { i = consumed; continue; }
            var run = 1;
            while (i + run < picture.Length && picture[i + run] == c) run++;
            // Only H (24-hour) and M (month) keep their case; every other letter is lowered, so
            // "D" acts like "d" and "Y" like "y", while "m" means minutes.
            switch (c is 'H' or 'M' ? c : char.ToLowerInvariant(c))
            {
                // Runs of 1 or 2 give the year modulo 100: for year 2005, "y" gives "5" and "yy"
                // gives "05". Runs of 3 or more give four digits.
                case 'y': output.Append(run <= 2 ? TwoDigits(now.Year, run) : now.ToString("yyyy", names)); break;
                case 'd':
                    output.Append(run switch
                    {
                        1 => now.ToString("%d", names),
                        2 => now.ToString("dd", names),
                        3 => now.ToString("ddd", names),
                        _ => now.ToString("dddd", names)
                    });
                    break;
                case 'M':
                    output.Append(run switch
                    {
                        1 => now.Month.ToString(),
                        2 => now.ToString("MM", names),
                        3 => names.AbbreviatedMonthNames[now.Month - 1],
                        _ => names.MonthNames[now.Month - 1]
                    });
                    break;
                case 'm': output.Append(run == 1 ? now.Minute.ToString() : now.Minute.ToString("00", names)); break;
                case 'h': output.Append(now.ToString(run == 1 ? "%h" : "hh", names)); break;
                case 'H': output.Append(now.ToString(run == 1 ? "%H" : "HH", names)); break;
                case 's': output.Append(run == 1 ? now.Second.ToString() : now.Second.ToString("00", names)); break;
                // Any other character is copied literally run times; for example, "//" stays "//".
                default: output.Append(c, run); break;
            }
            i += run;
        }
        return output.ToString();
    }

    private static string TwoDigits(int value, int run)
    {
        var pow = run == 3 ? 1_000 : run == 4 ? 10_000 : 100;
        // Takes the value modulo pow and zero-pads it to run digits. For example, 2007 with run 2
        // gives 7, which becomes "07".
        return (value % pow).ToString($"D{run}");
    }

    private static bool TryAmPm(string picture, int at, DateTime now, StringBuilder output, out int consumed)
    {
        // "am/pm" is tried before "a/p"; both match in any case, but the output is always
        // uppercase, with hours 0 to 11 as AM.
        foreach (var marker in new (string Text, string Am, string Pm)[] { ("am/pm", "AM", "PM"), ("a/p", "A", "P") })
        {
            if (at + marker.Text.Length <= picture.Length
                && string.Equals(picture.Substring(at, marker.Text.Length), marker.Text, StringComparison.OrdinalIgnoreCase))
            {
                output.Append(now.Hour < 12 ? marker.Am : marker.Pm);
                // Returns the index just past the marker, which becomes the caller's next
                // position.
                consumed = at + marker.Text.Length;
                return true;
            }
        }
        consumed = at;
        return false;
    }

    private static Dictionary<string, string> BuildPatterns(params (string Tag, string Pattern)[] entries)
    {
        var built = new Dictionary<string, string>(entries.Length, StringComparer.OrdinalIgnoreCase);
        // Uses the indexer rather than Add, so a repeated tag keeps its last pattern instead of
        // throwing.
        foreach (var entry in entries) built[entry.Tag] = entry.Pattern;
        return built;
    }
}
