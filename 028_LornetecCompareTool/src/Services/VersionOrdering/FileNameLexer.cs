using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Lornetec.CompareTool.Services.VersionOrdering;

/// <summary>
/// Tokenizes the basename of a filename (no directory path, no extension) into an identity/order
/// token stream: identity = what the file is, order = its position in the succession.
/// </summary>
/// <remarks>
/// <para>
/// Order vocabulary: version / rev / date forms, dotted version numbers, years and plain numbers,
/// the trailing "(n)" copy suffix, a trailing DMS bracket block, and a curated word list with
/// signed ordinals (OrderWord tokens).
/// </para>
/// </remarks>
public static class FileNameLexer
{
    // Every pattern is compiled with a 250 ms match timeout.
    static readonly TimeSpan BackstopTimeout = TimeSpan.FromMilliseconds(250);

    static Regex Compile(string pattern, RegexOptions options) =>
        new(pattern, options, BackstopTimeout);

    // "(n)" copy suffix — anchored, so it only ever peels the trailing one. ExplicitCapture: <n>
    // is the only group.
    static readonly Regex copySuffixRegex =
        Compile(@"\s*\((?<n>[0-9]{1,3})\)$",
                RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);

    // DMS number (bracketed serial): anchored to a bracket block at the END of the stem, either
    // "[<serial> V<n>]" with a serial of at least 3 digits, or a tag-free serial of 7-12 digits.
    // An optional " "+words inner segment may follow, and an optional " (local)" suffix after the
    // closing bracket. The serial becomes a DmsNumber token, the " V<n>" tag a DmsTagVersion token.
    static readonly Regex bracketRegex =
        Compile(@"\s*\[(?:(?<n>[0-9]{3,12}) V(?<v>[0-9]{1,3})|(?<n>[0-9]{7,12}))(?: [^\[\]]+)?\](?: \(local\))?$",
                RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant);

    // Token vocabulary — ordered; the first pattern that matches at the position, ends on a
    // boundary and builds a token wins.
    static readonly (TokenType Type, Regex Pattern)[] vocabulary =
    [
        (TokenType.Version,
         Compile(@"v(?:er|ers|ersion)?[ _.\-]*(?<ma>\d{1,3})(?:[._](?<mi>\d{1,3}))?(?:[._](?<pa>\d{1,3}))?",
                 RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        // "vFinal"/"vfinal"/"vf" as a version token without a number. The lone bare "v" is NOT
        // matched.
        (TokenType.VersionFinal,
         Compile(@"v[ _.\-]*(?:final|f)",
                 RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        (TokenType.Revision,
         Compile(@"(?:rev|revision)[ _.\-]*(?<n>\d{1,3})",
                 RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        // Dates: YYYY-MM-DD, D-M-YYYY / M-D-YYYY, D-M-YY / M-D-YY, and bare 8- or 6-digit runs —
        // only accepted after real-calendar validation, so dash-delimited number chains never
        // masquerade as chronology.
        (TokenType.Date,
         Compile(@"(?<y>\d{4})(?<s>[-._/])(?<m>\d{1,2})\k<s>(?<d>\d{1,2})",
                 RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        (TokenType.Date,
         Compile(@"(?<a>\d{1,2})(?<s>[-._/])(?<b>\d{1,2})\k<s>(?<y>\d{4})",
                 RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        // Dates with 2-digit year: "4-23-13". The year is normalized to four digits (70 cutoff)
        // before validation.
        (TokenType.Date,
         Compile(@"(?<a>\d{1,2})(?<s>[-_/])(?<b>\d{1,2})\k<s>(?<y>\d{2})",
                 RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        (TokenType.Date,
         Compile(@"(?<n>\d{8})", RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        (TokenType.Date,
         Compile(@"(?<n>\d{6})", RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        // Dotted numbers ("1.2", "1.2.3") as one SemVer token.
        (TokenType.SemVer,
         Compile(@"(?<ma>\d{1,3})\.(?<mi>\d{1,3})(?:\.(?<pa>\d{1,3}))?",
                 RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        (TokenType.Hash,
         Compile(@"(?=[0-9a-f]*[a-f])[0-9a-f]{16,}",
                 RegexOptions.IgnoreCase | RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        (TokenType.Id,  Compile(@"\d{7,}", RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        (TokenType.Year, Compile(@"(?:19[89]\d|20[0-4]\d)",
                 RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        (TokenType.Number, Compile(@"\d{1,6}", RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        (TokenType.Word, Compile(@"[^\W\d_]+", RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
        // Mixed alphanumeric runs ("Solutionsv5", "Abc123"): a word glued to digits stays one
        // identity token.
        (TokenType.Mixed, Compile(@"[^\W_]+", RegexOptions.ExplicitCapture | RegexOptions.CultureInvariant)),
    ];

    // Curated order words with signed ordinals: negative = earlier, positive = later.
    static readonly Dictionary<string, int> OrderWords = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
    {
        // Negatives. original = -30, one below -20: earlier than "old/backup/previous/archive".
        ["original"] = -30, ["orig"] = -30, ["initial"] = -30, ["first"] = -30,
        ["old"] = -20, ["older"] = -20, ["previous"] = -20, ["prev"] = -20,
        ["backup"] = -20, ["archive"] = -20, ["superseded"] = -20,
        ["draft"] = -10, ["wip"] = -10,
        ["revised"] = 10, ["updated"] = 10, ["edited"] = 10, ["modified"] = 10,
        ["amended"] = 10, ["copy"] = 10, ["copia"] = 10, ["kopie"] = 10,
        ["new"] = 20, ["newer"] = 20, ["second"] = 20,
        ["third"] = 30, ["current"] = 30, ["latest"] = 30,
        // "final" and the execution words are the top rung.
        ["final"] = 40, ["execution"] = 40, ["executed"] = 40, ["signed"] = 40, ["conformed"] = 40,
    };

    /// <summary>
    /// Tokenizes a (base name) into its identity/order segmentation.
    /// </summary>
    public static IReadOnlyList<FileNameToken> Lex(string stem)
    {
        if (string.IsNullOrWhiteSpace(stem)) return [];

        // "(n)" copy suffix: the trailing one only.
        var unsuffixCandidate = copySuffixRegex.Match(stem);
        // Only the suffix is cut here; its token is appended after all other tokens, so a stem
        // like "Memo (2)" ends with CopySuffix "(2)" with ordinal 2.
        if (unsuffixCandidate.Success) stem = stem[..unsuffixCandidate.Index];

        // Bracketed DMS block at the end of the stem. A tag-free block whose serial reads as a
        // calendar date is not a DMS number and stays in the stem.
        var bracket = bracketRegex.Match(stem);
        // A tag-free serial of exactly eight or six digits that reads as a calendar date is put
        // back into the stem, so the main loop lexes it as a Date token instead of a DmsNumber.
        if (bracket.Success && !bracket.Groups["v"].Success && TryLexDate(bracket, out _)) bracket = Match.Empty;
        // The bracket is matched after the copy suffix is removed, so "Memo [1234 V3] (2)" yields
        // both a DmsTagVersion and a CopySuffix.
        if (bracket.Success) stem = stem[..bracket.Index];

        var tokens = new List<FileNameToken>();
        var i = 0;
        while (i < stem.Length)
        {
            // Separators never form tokens.
            if (IsSeparator(stem[i])) { i++; continue; }

            var matched = false;
            foreach (var (type, pattern) in vocabulary)
            {
                var m = pattern.Match(stem, i);
                // Match(stem, i) may find a hit further right; only a match starting exactly at i
                // counts, and a zero-length match would stall the loop.
                if (!m.Success || m.Index != i || m.Length == 0) continue;
                // Trailing boundary: a match that runs into more word characters is not a token —
                // the run falls through to the next pattern or to Mixed.
                if (!IsBoundary(stem, m.Index + m.Length)) continue;
                // A failed build, such as a date that is not on the calendar, lets the next
                // pattern try the same position, e.g. "99999999" falls through to Id.
                if (!TryBuildToken(type, m, out var token)) continue;
                tokens.Add(token);
                i = m.Index + m.Length;
                matched = true;
                break;
            }
            if (matched) continue;

            // No pattern matched at i: consume up to the next separator as a Mixed token.
            var j = i;
            while (j < stem.Length && !IsSeparator(stem[j])) j++;
            tokens.Add(new FileNameToken(stem[i..j], TokenType.Mixed));
            // The Max keeps the loop advancing even if j did not move.
            i = Math.Max(j, i + 1);
        }

        // Trailing "base" after at least two identity tokens is an order word with the
        // "original" ordinal.
        var last = tokens.FindLastIndex(t => t.Type == TokenType.Word);
        // Only the last Word is checked, and at least two identity tokens must precede it, so a
        // lone "Base" or "Base Agreement" stays an identity Word.
        if (last >= 0 && tokens[last].Text.Equals("base", StringComparison.OrdinalIgnoreCase) &&
            tokens.Take(last).Count(t => t.IsIdentity) >= 2)
        {
            // The ordinal is read from the table so "base" always ranks with "original", currently
            // -30.
            tokens[last] = tokens[last] with { Type = TokenType.OrderWord, Ordinal = OrderWords["original"] };
        }

        // Bracketed DMS tokens are emitted last, followed by the "(n)" copy suffix.
        if (bracket.Success)
        {
            if (bracket.Groups["v"].Success)
            {
                // The group holds 1 to 3 ASCII digits, so the parse cannot fail; "V07" becomes
                // text "V7" with ordinal 7,000,000.
                var tag = long.Parse(bracket.Groups["v"].Value, NumberStyles.None, CultureInfo.InvariantCulture);
                tokens.Add(new FileNameToken($"V{tag}", TokenType.DmsTagVersion, Compose(tag, 0, 0)));
            }
            // The serial is emitted without an ordinal; DmsNumber is in neither identity nor order
            // sets.
            tokens.Add(new FileNameToken(bracket.Groups["n"].Value, TokenType.DmsNumber));
        }
        if (unsuffixCandidate.Success)
        {
            // The group holds 1 to 3 ASCII digits, so NumberStyles.None parsing cannot fail.
            var n = long.Parse(unsuffixCandidate.Groups["n"].Value, NumberStyles.None, CultureInfo.InvariantCulture);
            tokens.Add(new FileNameToken(unsuffixCandidate.Value.Trim(), TokenType.CopySuffix, n));
        }
        return tokens;
    }

    /// <summary>
    /// Basename token separators: whitespace, dashes, dots, underscores, commas, semicolons,
    /// brackets of all kinds, quotes, slashes and the symbols + &amp; @ # ! $ ~.
    /// </summary>
    static bool IsSeparator(char c) => " \t_-–—.,;()[]{}+&@#!$'\"~/\\".Contains(c, StringComparison.Ordinal);

    /// <summary>
    /// True when the position after a token match is a real word boundary (end of stem, or a
    /// separator) rather than the match having run into more word characters. See
    /// the trailing-boundary guard in Lex.
    /// </summary>
    static bool IsBoundary(string s, int end) => end >= s.Length || IsSeparator(s[end]);

    static bool TryBuildToken(TokenType type, Match match, out FileNameToken token)
    {
        token = default;
        switch (type)
        {
            case TokenType.Version:
                // ToLong yields null for an absent or empty group, so a missing minor or patch
                // falls back to 0: "v2" packs as 2,000,000.
                var major = ToLong(match, "ma");
                var minor = ToLong(match, "mi") ?? 0;
                var patch = ToLong(match, "pa") ?? 0;
                if (major is null) return false;
                // Each component is at most three digits, so Compose never hits its out-of-range
                // fallback of 0 here.
                token = new FileNameToken(match.Value, type, Compose(major.Value, minor, patch));
                return true;
            case TokenType.VersionFinal:
                token = new FileNameToken(match.Value, type);
                return true;
            case TokenType.Revision:
                var n = ToLong(match, "n");
                if (n is null) return false;
                token = new FileNameToken(match.Value, type, Compose(n.Value, 0, 0));
                return true;
            case TokenType.Date:
                return TryLexDate(match, out token);
            case TokenType.SemVer:
                var semMa = ToLong(match, "ma");
                var semMi = ToLong(match, "mi");
                // The pattern always captures ma and mi, so this only guards against an unparsable
                // value.
                if (semMa is null || semMi is null) return false;
                // Packed like Version: ordinal = ma*10^6 + mi*10^3 + pa.
                token = new FileNameToken(match.Value, type, Compose(semMa.Value, semMi.Value, ToLong(match, "pa") ?? 0));
                return true;
            case TokenType.Id:
            case TokenType.Hash:
                token = new FileNameToken(match.Value, type);
                return true;
            case TokenType.Year:
            case TokenType.Number:
                // Both patterns are at most six ASCII digits, well inside long; Year values are
                // 1980 to 2049.
                if (!long.TryParse(match.Value, NumberStyles.None, CultureInfo.InvariantCulture, out var value)) return false;
                token = new FileNameToken(match.Value, type, value);
                return true;
            case TokenType.Word:
                // Curated order-word — an OrderWord ordinal when recognized; otherwise a plain
                // identity Word.
                if (!OrderWords.TryGetValue(match.Value, out var ordinal))
                {
                    token = new FileNameToken(match.Value, TokenType.Word);
                    return true;
                }
                token = new FileNameToken(match.Value, TokenType.OrderWord, ordinal);
                return true;
            case TokenType.Mixed:
                token = new FileNameToken(match.Value, type);
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Validates a date match: separated forms carry raw components; bare digit runs are
    /// accepted only as real calendar dates (YYYYMMDD, then DDMMYYYY for eight digits; YYMMDD,
    /// then DDMMYY for six).
    /// </summary>
    static bool TryLexDate(Match match, out FileNameToken token)
    {
        token = default;

        // Only the YYYY-first pattern defines m and d, so this branch is taken for it alone.
        if (match.Groups["y"].Success && match.Groups["m"].Success && match.Groups["d"].Success)
        {
            if (!TryDateTicks(match.Groups["y"].Value, match.Groups["m"].Value, match.Groups["d"].Value, out var ticks)) return false;
            token = new FileNameToken(match.Value, TokenType.Date, ticks);
            return true;
        }

        // The a/b patterns are tried before the bare-digit ones; y is also set by the YYYY-first
        // pattern, but that case returned above.
        if (match.Groups["a"].Success && match.Groups["b"].Success && match.Groups["y"].Success)
        {
            var aVal = match.Groups["a"].Value;
            var bVal = match.Groups["b"].Value;
            var yVal = match.Groups["y"].Value;
            // Normalize a 2-digit year to four digits before the calendar reading.
            var normalizedY = yVal.Length == 2 ? NormalizeYear(yVal) : yVal;
            // Month-first reading: for "4-23-13" only b=23 as day is valid, giving 23 April 2013
            // unflagged.
            var monthDayOrdinal = TryDateTicks(normalizedY, aVal, bVal, out var monthDayTicks);
            var dayMonthOrdinal = TryDateTicks(normalizedY, bVal, aVal, out var dayMonthTicks);
            // Ambiguous reading: both orders are real calendar dates with different ordinals.
            // The first reading ranks and the token is flagged.
            if (monthDayOrdinal && dayMonthOrdinal && monthDayTicks != dayMonthTicks)
            {
                // "3-4-2020" reads as 4 March or 3 April; the month-first ticks rank and
                // IsAmbiguous marks it.
                token = new FileNameToken(match.Value, TokenType.Date, monthDayTicks, IsAmbiguous: true);
                return true;
            }
            if (monthDayOrdinal)
            {
                token = new FileNameToken(match.Value, TokenType.Date, monthDayTicks);
                return true;
            }
            if (dayMonthOrdinal)
            {
                token = new FileNameToken(match.Value, TokenType.Date, dayMonthTicks);
                return true;
            }
            return false;
        }

        // YYYYMMDD takes precedence over DDMMYYYY when both are calendar-valid.
        var digits = match.Groups["n"].Value;
        // Eight digits are tried as YYYYMMDD, e.g. "20230415", then as DDMMYYYY, e.g. "15042023".
        if (digits.Length == 8)
        {
            if (TryDateTicks(digits[0..4], digits[4..6], digits[6..8], out var ymd))
            {
                token = new FileNameToken(match.Value, TokenType.Date, ymd);
                return true;
            }
            if (TryDateTicks(digits[4..8], digits[2..4], digits[0..2], out var mdy))
            {
                token = new FileNameToken(match.Value, TokenType.Date, mdy);
                return true;
            }
            return false;
        }

        // Six digits are tried as YYMMDD first, so "150423" reads as 2015-04-23 rather than 15
        // April 2023.
        if (digits.Length == 6)
        {
            // YYMMDD — two-digit year with the 70 cutoff; always flagged as ambiguous.
            if (TryDateTicks(NormalizeYear(digits[0..2]), digits[2..4], digits[4..6], out var yymmdd))
            {
                token = new FileNameToken(match.Value, TokenType.Date, yymmdd, IsAmbiguous: true);
                return true;
            }
            // DDMMYY, also flagged as ambiguous.
            var reversed = TryDateTicks(NormalizeYear(digits[4..6]), digits[2..4], digits[0..2], out var swapped);
            if (reversed)
            {
                token = new FileNameToken(match.Value, TokenType.Date, swapped, IsAmbiguous: true);
                return true;
            }
            return false;
        }

        return false;
    }

    static string NormalizeYear(string year)
    {
        // Two-digit years below 70 map to 20xx, others to 19xx: "13" gives 2013, "85" gives 1985
        // (later rejected by the 1990 floor).
        return !int.TryParse(year, NumberStyles.None, CultureInfo.InvariantCulture, out var value) ? year : (value < 70 ? 2000 + value : 1900 + value).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Validates explicit date components and returns the date's ticks. Rejected component sets
    /// return false.
    /// </summary>
    static bool TryDateTicks(string year, string month, string day, out long ticks)
    {
        ticks = 0;
        if (!int.TryParse(year, NumberStyles.None, CultureInfo.InvariantCulture, out var y) ||
            !int.TryParse(month, NumberStyles.None, CultureInfo.InvariantCulture, out var m) ||
            !int.TryParse(day, NumberStyles.None, CultureInfo.InvariantCulture, out var d)) return false;
        // Chronology bounds: no pre-1990 date and nothing beyond next year.
        if (y < 1990 || y > DateTime.Today.Year + 1) return false;
        // Checked before construction so an impossible day such as 31 April returns false instead
        // of throwing.
        if (m < 1 || m > 12 || d < 1 || d > DateTime.DaysInMonth(y, m)) return false;
        ticks = new DateTime(y, m, d).Ticks;
        return true;
    }

    /// <summary>Packs up to three 0-999 components into one comparable long (ma.mi.pa digits).</summary>
    internal static bool TryCompose(long major, long minor, long patch, out long value)
    {
        value = 0;
        // Each component must fit three decimal digits so packed values compare in the same order
        // as their components.
        if (major is < 0 or > 999 || minor is < 0 or > 999 || patch is < 0 or > 999) return false;
        // Example: 1.2.3 packs to 1,002,003.
        value = major * 1_000_000L + minor * 1_000L + patch;
        return true;
    }

    /// <summary>
    /// An out-of-range component yields 0 rather than failing, so such a token ranks as 0.
    /// </summary>
    static long Compose(long major, long minor, long patch) => TryCompose(major, minor, patch, out var value) ? value : 0;

    static long? ToLong(Match m, string name)
    {
        // An unmatched or empty group yields null so callers can tell a missing component from
        // zero.
        return m.Groups[name] is not { Success: true, Length: > 0 } g
               || !long.TryParse(g.Value, NumberStyles.None, CultureInfo.InvariantCulture, out var v) ? null : v;
    }
}
