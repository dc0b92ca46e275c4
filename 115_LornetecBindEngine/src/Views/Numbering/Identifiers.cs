using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace Lornetec.Bind.Engine.Views.Numbering;

/// <summary>
/// Provides templated counter naming: identifiers, a pattern grammar, the
/// series-prefix relationship, and the spreadsheet letter sequence.
/// </summary>
/// <remarks>
/// A pattern is literal text interleaved with tokens, either written
/// <c>{name}</c> or, for tokens that accept one, <c>{name:argument}</c> (e.g.
/// <c>{n:02}</c>).
/// </remarks>
internal static partial class Identifiers
{
    /// <summary>
    /// The dash joining the endpoints of a run of identifiers (U+2013 EN DASH),
    /// so a range reads e.g. <c>A–C</c>.
    /// </summary>
    public const string RangeDash = "–";

    /// <summary>
    /// The line terminators SeriesPrefix splits on; ReadIdentifier's free-text group excludes the
    /// same four.
    /// </summary>
    private static readonly char[] LineBreaks = ['\n', '\r', '\u2028', '\u2029'];

    /// <summary>
    /// Parses a pattern into literal text and tokens. A token is written
    /// <c>{name}</c>, or <c>{name:argument}</c> when it accepts one; a doubled
    /// brace stands for a literal brace, and a brace without a closing
    /// counterpart is kept as literal text. Whitespace is trimmed from the
    /// name but not from the argument; an empty argument counts as none.
    /// </summary>
    public static IReadOnlyList<TemplateSegment> ParseTemplate(string template)
    {
        List<TemplateSegment> segments = [];
        StringBuilder text = new();
        for (int index = 0; index < template.Length;)
        {
            char character = template[index];
            char next = index + 1 < template.Length ? template[index + 1] : '\0';
            // Doubled braces are checked before any token search, so "{{n}}" yields the literal
            // text "{n}" rather than a token.
            if ((character == '{' || character == '}') && next == character)
            {
                text.Append(character);
                index += 2;
                continue;
            }
            // Only an opening brace starts a token, ended by the next closing brace, so an
            // argument can never contain one.
            int closing = character == '{' ? template.IndexOf('}', index) : -1;
            if (closing < 0)
            {
                text.Append(character);
                index++;
                continue;
            }
            FlushText();
            string definition = template[(index + 1)..closing];
            // Split at the first colon only, so an argument may itself contain colons.
            int colon = definition.IndexOf(':');
            string? argument = colon < 0 ? null : definition[(colon + 1)..];
            // The argument keeps its spaces, so "{ n : 3}" gives name "n" and argument " 3".
            segments.Add(new(null, (colon < 0 ? definition : definition[..colon]).Trim(),
              string.IsNullOrEmpty(argument) ? null : argument));
            index = closing + 1;
        }
        FlushText();
        return segments;

        void FlushText()
        {
            // Empty runs are never added, so no text segment is ever empty.
            if (text.Length > 0)
            {
                segments.Add(new(text.ToString()));
            }
            text.Clear();
        }
    }

    /// <summary>
    /// Formats a token back into its text form: <c>{name}</c>, or
    /// <c>{name:argument}</c> when the token carried one.
    /// </summary>
    public static string FormatToken(string id, string? arg) =>
      string.IsNullOrEmpty(arg) ? "{" + id + "}" : $"{{{id}:{arg}}}";

    /// <summary>
    /// Returns the identifier for comment number <paramref name="n"/>.
    /// </summary>
    /// <remarks>
    /// Every token is substituted in a single pass, so text written into a
    /// value is never itself re-scanned for tokens. <paramref name="tokens"/>
    /// supplies the values for <c>party</c> (default empty),
    /// <c>submission</c> (default <c>A</c>), <c>sub</c> (default empty) and
    /// <c>volume</c> (default 1); unknown tokens are written back as they were.
    /// <para/>
    /// The <c>sub</c> value is appended only when the template contains no
    /// <c>{sub}</c> token of its own, so it is never duplicated.
    /// </remarks>
    public static string FormatIdentifier(string pattern, long n, IdentifierTokens? tokens = null)
    {
        tokens ??= IdentifierTokens.None;
        IReadOnlyList<TemplateSegment> segments = ParseTemplate(pattern);
        // Unknown tokens are rebuilt by FormatToken, so "{ x }" comes back as "{x}" and doubled
        // literal braces come out single.
        string label = string.Concat(segments.Select(s =>
          s.IsText ? s.Text! : s.TokenId switch
          {
              "n" => Pad(n, s.Arg),
              "volume" => Pad(tokens.Volume ?? 1, s.Arg),
              "party" => tokens.Party ?? "",
              "submission" => tokens.Submission ?? "A",
              "sub" => tokens.Sub ?? "",
              _ => FormatToken(s.TokenId!, s.Arg),
          }));
        bool hasSub = segments.Any(s => !s.IsText && s.TokenId == "sub");
        // Example: pattern "C{n}", n 3 and Sub "b" give "C3b"; an empty Sub appends nothing.
        return !string.IsNullOrEmpty(tokens.Sub) && !hasSub ? label + tokens.Sub : label;
    }

    /// <summary>
    /// Reads <paramref name="value"/> back against <paramref name="pattern"/>,
    /// or returns <c>null</c> when the value does not match the pattern or the
    /// pattern has no <c>{n}</c> token.
    /// </summary>
    /// <remarks>
    /// The counter matches a run of digits, the sub-suffix a run of lower-case
    /// letters (at the end when the pattern has no <c>{sub}</c> token), and
    /// any other token, as well as text before the first token, the shortest
    /// run of characters on one line that keeps the whole value matched.
    /// Matching is case-sensitive.
    /// </remarks>
    /// <returns>
    /// The label's shape, with the counter replaced by <c>#</c> and the
    /// sub-suffix left out, and the counter's number.
    /// </returns>
    public static (string Suffix, long N)? ReadIdentifier(string pattern, string value)
    {
        // Lazy and kept to one line, so free text yields to the greedy digit and sub groups.
        const string Tail1 = "([^\n\r\u2028\u2029]*?)";
        // Each part must hold exactly one capturing group, since part k is read back as group k +
        // 1.
        List<(string R, Kind K)> parts =
        [
          (Tail1, Kind.Tail),
        ];
        IReadOnlyList<TemplateSegment> segments = ParseTemplate(pattern);
        for (int index = 0; index < segments.Count; index++)
        {
            TemplateSegment segment = segments[index];
            if (segment.IsText)
            {
                // A leading literal is not matched as written: the leading group absorbs it, so
                // pattern "C{n}" also reads "X7", giving "X#" and 7.
                if (index != 0)
                {
                    parts.Add(("(" + Regex.Escape(segment.Text!) + ")", Kind.Tail));
                }
                continue;
            }
            parts.Add(segment.TokenId switch
            {
                "n" => ("([0-9]+)", Kind.Num),
                "sub" => ("([a-z]*)", Kind.Sub),
                _ => (Tail1, Kind.Tail),
            });
        }
        if (!parts.Any(p => p.K == Kind.Sub))
        {
            // With no sub token, trailing lower-case letters are taken as the sub: "C12ab" against
            // "C{n}" gives "C#" and 12.
            parts.Add(("([a-z]*)", Kind.Sub));
        }
        string regexSrc = "^" + string.Concat(parts.Select(p => p.R)) + "\\z";
        Match m = Regex.Match(value, regexSrc, RegexOptions.CultureInvariant);
        // With several n tokens, the first one's digits are returned, though each becomes # in the
        // shape.
        int nmIndex = parts.FindIndex(p => p.K == Kind.Num);
        if (!m.Success || nmIndex < 0)
        {
            return null;
        }
        string suffix = string.Concat(parts.Select((p, k) =>
          p.K == Kind.Num ? "#" : (p.K == Kind.Sub ? "" : m.Groups[k + 1].Value)));
        return (suffix, ParseDigits(m.Groups[nmIndex + 1].Value));
    }

    /// <summary>
    /// The upper-cased first character of <paramref name="party"/>, or an
    /// empty string when there is no party.
    /// </summary>
    public static string PartyPrefix(string? party) =>
      string.IsNullOrEmpty(party) ? "" : party[..1].ToUpperInvariant();

    /// <summary>
    /// The part of <paramref name="pattern"/> before the first token on its
    /// last line, or the whole pattern when that line has no token.
    /// </summary>
    public static string SeriesPrefix(string pattern)
    {
        // With no line break this is -1, so the search below starts at 0. Example: "Note\nC{n}"
        // gives "Note\nC".
        int lastBreak = pattern.AsSpan().LastIndexOfAny(LineBreaks);
        int brace = pattern.IndexOf('{', lastBreak + 1);
        return brace >= 0 ? pattern[..brace] : pattern;
    }

    /// <summary>
    /// <paramref name="pattern"/> with its series prefix replaced by
    /// <paramref name="prefix"/>, or unchanged when no prefix is given.
    /// </summary>
    public static string PatternWithPrefix(string pattern, string? prefix) =>
      prefix == null ? pattern : prefix + pattern[SeriesPrefix(pattern).Length..];

    /// <summary>
    /// The spreadsheet column letters for <paramref name="n"/>: 1 is <c>A</c>,
    /// 26 is <c>Z</c>, 27 is <c>AA</c>; zero and below give an empty string.
    /// </summary>
    public static string Letters(long n)
    {
        string letters = "";
        // Bijective base 26 with no zero digit, hence the - 1 on each step: 28 gives B, then 1
        // gives A, so "AB".
        for (long rest = n; rest > 0; rest = (rest - 1) / 26)
        {
            letters = (char)('A' + (rest - 1) % 26) + letters;
        }
        return letters;
    }

    /// <summary>
    /// The last run of digits in <paramref name="label"/>, or 0 when it has none.
    /// </summary>
    public static long LastNumber(string label)
    {
        // The digits may be followed only by non-digits up to the end, so "A12b3c" gives 3.
        Match match = LastNumberRegex().Match(label);
        return match.Success ? ParseDigits(match.Groups[1].Value) : 0;
    }

    /// <summary>
    /// The identifiers of <paramref name="count"/> consecutive numbers from
    /// <paramref name="from"/>: empty for none, the single identifier for one,
    /// otherwise the first and last joined by <see cref="RangeDash"/>.
    /// </summary>
    public static string Span(long from, long count, Func<long, string> format)
    {
        if (count <= 0)
        {
            return "";
        }
        return count == 1 ? format(from) : format(from) + RangeDash + format(from + count - 1);
    }

    /// <summary><paramref name="n"/> written with the invariant culture.</summary>
    public static string Invariant(long n) => n.ToString(CultureInfo.InvariantCulture);

    /// <summary>
    /// Converts text to a number the way JavaScript's <c>Number()</c> does:
    /// surrounding whitespace is ignored, empty text is zero, <c>0b</c>,
    /// <c>0o</c> and <c>0x</c> prefixes (in either case) read the digits in
    /// that base, decimal numbers with an optional sign, fraction and
    /// exponent are accepted, as is a signed <c>Infinity</c>; anything else
    /// is <see cref="double.NaN"/>.
    /// </summary>
    internal static double JsNumber(string? text)
    {
        if (text is null)
        {
            return double.NaN;
        }
        // The whitespace and line terminators JavaScript trims before conversion.
        string trimmed = text.Trim(
          [
              '\t', '\v', '\f', ' ', '\u00A0', '\uFEFF', '\u1680', '\u2000',
              '\u2001', '\u2002', '\u2003', '\u2004', '\u2005', '\u2006', '\u2007', '\u2008',
              '\u2009', '\u200A', '\u202F', '\u205F', '\u3000', '\n', '\r', '\u2028', '\u2029',
          ]);
        if (trimmed.Length == 0)
        {
            return 0;
        }
        // At least one character must follow the prefix, so "0x" alone gives NaN, as does a signed
        // prefix such as "-0x1".
        int radix = trimmed.Length > 2 && trimmed[0] == '0' ? char.ToLowerInvariant(trimmed[1]) switch
        {
            'b' => 2,
            'o' => 8,
            'x' => 16,
            _ => 0,
        } : 0;
        if (radix != 0)
        {
            double accumulator0 = 0;
            string digits = trimmed[2..];
            for (int i = 0; i < digits.Length; i++)
            {
                char c = digits[i];
                // Characters that are neither ASCII digits nor letters map to radix, so the check
                // below rejects them along with letters too large for the base.
                int digit = char.IsAsciiDigit(c) ? c - '0' : char.IsAsciiLetter(c) ? char.ToLowerInvariant(c) - 'a' + 10 : radix;
                if (digit >= radix)
                {
                    return double.NaN;
                }
                accumulator0 = accumulator0 * radix + digit;
            }
            return accumulator0;
        }
        Match match = DecimalRegex().Match(trimmed);
        if (!match.Success)
        {
            return double.NaN;
        }
        // Only the exact spelling Infinity is accepted; the sign comes from the first character,
        // so "+Infinity" is positive.
        if (match.Groups["inf"].Success)
        {
            return trimmed[0] != '-' ? double.PositiveInfinity : double.NegativeInfinity;
        }
        // The invariant culture keeps '.' as the decimal point whatever the user's locale.
        return double.Parse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// <paramref name="a"/>, a run of ASCII digits, read as a <see cref="long"/>.
    /// </summary>
    /// <remarks>The numerals are only unsigned decimal digits here, so
    /// <see cref="NumberStyles.None"/>'s no-leading-sign contract holds.</remarks>
    private static long ParseDigits(string a) => long.Parse(a, NumberStyles.None,
      CultureInfo.InvariantCulture);

    /// <summary>
    /// [0-9] rather than \d, since .NET's \d also matches non-ASCII digits.
    /// </summary>
    [GeneratedRegex("^[+-]?(?:(?<inf>Infinity)|(?:[0-9]+\\.?[0-9]*|\\.[0-9]+)(?:[eE][+-]?[0-9]+)?)\\z", RegexOptions.CultureInvariant)]
    private static partial Regex DecimalRegex();

    [GeneratedRegex("([0-9]+)[^0-9]*\\z", RegexOptions.CultureInvariant)]
    private static partial Regex LastNumberRegex();

    /// <summary>
    /// Pads <paramref name="number"/> with leading zeros to the width given by
    /// <paramref name="width"/>, read as a JavaScript number. A width that is
    /// missing, not a number or no longer than the number leaves it unpadded.
    /// </summary>
    private static string Pad(long number, string? width)
    {
        if (width == null)
        {
            return number.ToString(CultureInfo.InvariantCulture);
        }
        string text = number.ToString(CultureInfo.InvariantCulture);
        double resolved = JsNumber(width);
        // Example: width "02" pads 5 to "05" and leaves 123 as is.
        if (double.IsNaN(resolved) || resolved <= text.Length)
        {
            return text;
        }
        // Literal widths are a handful of digits; a runaway generated one
        // would otherwise allocate unbounded, so the JavaScript "invalid
        // string length" condition is enforced here.
        if (resolved > 536_870_888)
        {
            throw new ArgumentOutOfRangeException(nameof(width), width, "Invalid string length");
        }
        // The check above keeps the cast in range; a fractional width such as "3.7" is floored to
        // 3.
        return text.PadLeft((int)Math.Floor(resolved), '0');
    }

    /// <summary>What a capture group of a parsed label pattern indexes at.</summary>
    private enum Kind
    {
        /// <summary>Text kept in the label's shape as matched: a literal or any other token.</summary>
        Tail,
        /// <summary>The counter number, the token of interest.</summary>
        Num,
        /// <summary>The lower-case sub-suffix, left out of the label's shape.</summary>
        Sub,
    }
}
