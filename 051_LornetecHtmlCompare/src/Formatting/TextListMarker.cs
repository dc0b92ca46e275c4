using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Formatting;

/// <summary>Recognizes text list markers authored as literal text.</summary>
internal static partial class TextListMarker
{
    public sealed record Recognized(
        HtmlTextElement Marker,
        HtmlTextElement Tab,
        Numbering Numbering);

    public sealed record Numbering(string Format, string? Template)
    {
        /// <summary>True for an ordered marker, false for a bullet.</summary>
        public bool IsOrdered => Format is not ("disc" or "circle" or "square" or "triangle");
    }

    /// <summary>
    /// Finds a marker text element at the start of a paragraph with a hanging indent, followed by
    /// tab spacing either in the next text element or in the same one.
    /// </summary>
    public static bool TryFind(HtmlParagraph paragraph, [NotNullWhen(true)] out Recognized? recognized)
    {
        // Cleared first so every false return leaves the out value null, as NotNullWhen(true)
        // promises.
        recognized = null;

        // Only hanging-indent paragraphs are considered, so body text starting with "1." or "a)"
        // is not taken for a marker.
        if (!HasHangingIndent(paragraph))
        {
            return false;
        }

        if (paragraph.Elements().FirstOrDefault() is not HtmlTextElement firstText)
        {
            return false;
        }

        // Parsed before looking at the sibling; if the first element is not a marker on its own,
        // the run split below may still find a marker before a no-break space inside it.
        var numbering = Parse(firstText.Value);

        if (numbering is not null
            && firstText.GetNextSibling() is HtmlTextElement nextText
            && TrySplitLeadingTab(nextText, out var directTab))
        {
            // The marker element stays in place; only the sibling may be split, so the tab is its
            // leading spacing alone.
            recognized = new Recognized(firstText, directTab, numbering);
            return true;
        }

        // the marker and the tab may share one text element
        return TryInRun(firstText, out recognized);
    }

    /// <summary>Splits a text element holding both the marker and the tab spacing after it.</summary>
    private static bool TryInRun(HtmlTextElement text, [NotNullWhen(true)] out Recognized? recognized)
    {
        recognized = null;
        var value = text.Value;
        // The marker ends at the first no-break space; an index of 0 means nothing precedes it, so
        // there is no marker text.
        var index = value.IndexOf('\u00A0');
        if (index <= 0)
        {
            return false;
        }

        // A single no-break space with nothing after it counts as ordinary spacing rather than a
        // tab; at least two characters are required, matching TrySplitLeadingTab and IsTab.
        var tabLength = TabLength(value, index);
        if (tabLength < 2 || Parse(value[..index]) is not { } numbering)
        {
            return false;
        }

        // Both pieces are cloned from the original before it is replaced, so they keep its
        // formatting.
        var marker = text.Clone(value[..index]);
        var tab = text.Clone(value.Substring(index, tabLength));
        // Resulting order is marker, tab, then any remaining text, each as its own element.
        text.ReplaceWith(marker);
        marker.AddAfterSelf(tab);
        if (value[(index + tabLength)..] is { Length: > 0 } rest)
        {
            tab.AddAfterSelf(text.Clone(rest));
        }

        recognized = new Recognized(marker, tab, numbering);
        return true;
    }

    /// <summary>True when the paragraph's text-indent is negative.</summary>
    public static bool HasHangingIndent(HtmlParagraph paragraph) =>
        paragraph.Style.GetValue("text-indent")?.TrimStart().StartsWith('-') == true;

    /// <summary>
    /// Splits <paramref name="text"/> at its leading tab, replacing it with the tab followed by the rest.
    /// </summary>
    /// <returns>False when the text does not begin with a tab.</returns>
    public static bool TrySplitLeadingTab(
        HtmlTextElement text,
        [NotNullWhen(true)] out HtmlTextElement? tab)
    {
        tab = null;
        var value = text.Value;
        var tabEnd = TabLength(value, 0);
        // A lone no-break space is not a tab; see TabLength for what counts.
        if (tabEnd < 2)
        {
            return false;
        }

        if (tabEnd == value.Length)
        {
            // nothing after the tab: the element is the tab, exactly, pointers on it intact
            tab = text;
            return true;
        }

        // The rest is cloned before the replacement, while the original still holds the full
        // value.
        var rest = text.Clone(value[tabEnd..]);
        tab = text.Clone(value[..tabEnd]);
        text.ReplaceWith(tab);
        tab.AddAfterSelf(rest);

        return true;
    }

    /// <summary>
    /// Splits the leading whitespace off <paramref name="text"/> as a tab.
    /// </summary>
    public static bool TrySplitLeadingWhitespace(
        HtmlTextElement text,
        [NotNullWhen(true)] out HtmlTextElement? tab)
    {
        tab = null;
        var value = text.Value;
        var spaceEnd = 0;
        while (spaceEnd < value.Length && char.IsWhiteSpace(value[spaceEnd]))
        {
            spaceEnd++;
        }

        // Unlike TrySplitLeadingTab there is no two-character minimum; any leading whitespace,
        // even one space, counts.
        if (spaceEnd == 0)
        {
            return false;
        }

        if (spaceEnd == value.Length)
        {
            // nothing after the spaces: the element is the tab, exactly, pointers on it intact
            tab = text;
            return true;
        }

        var rest = text.Clone(value[spaceEnd..]);
        tab = text.Clone(value[..spaceEnd]);
        text.ReplaceWith(tab);
        tab.AddAfterSelf(rest);
        return true;
    }

    /// <summary>True when the whole value is tab spacing of at least two characters.</summary>
    public static bool IsTab(string value) =>
        value.Length > 0 && TabLength(value, 0) == value.Length && value.Length >= 2;

    /// <summary>
    /// The length of the tab spacing at <paramref name="start"/>, or 0 when there is none. Tab
    /// spacing is one or more no-break spaces followed by any run of tabs, line breaks, carriage
    /// returns and spaces.
    /// </summary>
    private static int TabLength(string value, int start)
    {
        var whitespaceEnd = start;
        while (whitespaceEnd < value.Length && value[whitespaceEnd] == '\u00A0')
        {
            whitespaceEnd++;
        }

        if (whitespaceEnd == start)
        {
            return 0;
        }

        while (whitespaceEnd < value.Length
            && value[whitespaceEnd] is '\t' or '\n' or '\r' or ' ')
        {
            whitespaceEnd++;
        }

        return whitespaceEnd - start;
    }

    /// <summary>
    /// Parses bullet characters and ordinal markers such as "1.", "(a)", "1.2" or "ii)"; null when
    /// the text is not a marker.
    /// </summary>
    public static Numbering? Parse(string markerText)
    {
        // Spaces and no-break spaces are both stripped, so a marker with its padding still matches
        // the bullets and the anchored pattern.
        var trimmed = markerText.Trim().Trim('\u00A0');
        switch (trimmed)
        {
            case "•":
                return new Numbering("disc", null);
            case "◦":
                return new Numbering("circle", null);
            case "▪":
                return new Numbering("square", null);
            case "‣":
                return new Numbering("triangle", null);
        }

        var match = OrdinalMarker().Match(trimmed);
        if (!match.Success)
        {
            return null;
        }

        var open = match.Groups["open"].Value;
        var close = match.Groups["close"].Value;
        // An opening bracket needs its own closer: "(a)" and "[1]" pass, "(a]" and "(a" fail. A
        // closer alone, as in "a)", is accepted.
        if (!IsMatchedDelimiterPair(open, close))
        {
            return null;
        }

        var segments = match.Groups["segment"].Captures;
        // a lone segment without any delimiter is ordinary text, not a marker
        if (open.Length == 0 && close.Length == 0 && segments.Count == 1)
        {
            return null;
        }

        // Every segment must classify. "1.b" passes, while a mixed token like "ab" fails the whole
        // marker.
        var formats = segments.Select(segment => Classify(segment.Value)).ToList();
        if (formats.Any(format => format is null))
        {
            return null;
        }

        // the last segment carries the list's format
        return new Numbering(formats[^1]!, FormatTemplate(trimmed, segments));
    }

    [GeneratedRegex(@"^(?<open>[(\[])?(?<segment>[0-9]+|[A-Za-z]+)(?:\.(?<segment>[0-9]+|[A-Za-z]+)|\((?<segment>[0-9]+|[A-Za-z]+)\))*(?<close>[.)\]])?$")]
    private static partial Regex OrdinalMarker();

    private static bool IsMatchedDelimiterPair(string open, string close) =>
        open switch
        {
            "(" => close == ")",
            "[" => close == "]",
            _ => true,
        };

    /// <summary>
    /// The marker text with each segment replaced by %1, %2, ...; null for the plain "n." form.
    /// </summary>
    private static string? FormatTemplate(string marker, IReadOnlyList<Capture> segments)
    {
        // "3." yields null, the default form; "3)" yields "%1)".
        if (segments.Count == 1 && marker == segments[0].Value + ".")
        {
            return null;
        }

        var template = new StringBuilder(marker);
        // Replaced from the last segment backwards so the capture indexes of earlier segments
        // still point into unchanged text. Example: "(1.2)" becomes "(%1.%2)".
        for (var i = segments.Count - 1; i >= 0; i--)
        {
            template.Remove(segments[i].Index, segments[i].Length);
            template.Insert(segments[i].Index, $"%{i + 1}");
        }

        return template.ToString();
    }

    /// <summary>
    /// The numbering format of one segment: digits, roman numerals or a repeated letter; null
    /// otherwise.
    /// </summary>
    private static string? Classify(string token)
    {
        if (token.All(char.IsDigit))
        {
            return "1";
        }

        // Roman letters are checked before the repeated-letter test, so "c." and "i." read as
        // roman, not as letters.
        if (token.All(c => "ivxlcdm".Contains(c)))
        {
            return "i";
        }

        if (token.All(c => "IVXLCDM".Contains(c)))
        {
            return "I";
        }

        if (IsRepeatedLetter(token) && token[0] is >= 'a' and <= 'z')
        {
            return "a";
        }

        if (IsRepeatedLetter(token) && token[0] is >= 'A' and <= 'Z')
        {
            return "A";
        }

        return null;
    }

    /// <summary>True for "a" and "aa", the shape of letter-numbered lists.</summary>
    public static bool IsRepeatedLetter(string token) =>
        token.Length > 0
        && char.IsLetter(token[0])
        && token.All(c => c == token[0]);

    public static int ReadIndex(string markerText, Numbering numbering)
    {
        // Any text that is not an ordinal marker, including a bullet, reads as item 1.
        var token = OrdinalToken(markerText);
        if (token is null)
        {
            return 1;
        }

        // NumberStyles.None rejects signs and spaces; an unparsable or overflowing number falls
        // back to 1.
        return numbering.Format switch
        {
            "1" => int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out var number) ? number : 1,
            "a" => DecodeLetters(token, 'a'),
            "A" => DecodeLetters(token, 'A'),
            "i" => DecodeRoman(token.ToUpperInvariant()),
            "I" => DecodeRoman(token),
            _ => 1,
        };
    }

    /// <summary>The last segment of an ordinal marker, or null when the text is not one.</summary>
    public static string? OrdinalToken(string markerText)
    {
        var match = OrdinalMarker().Match(markerText.Trim().Trim('\u00A0'));
        if (!match.Success)
        {
            return null;
        }

        var segments = match.Groups["segment"].Captures;
        return segments[^1].Value;
    }

    /// <summary>"a" is 1, "z" is 26, "aa" is 27.</summary>
    private static int DecodeLetters(string token, char baseChar) =>
        ((token.Length - 1) * 26) + (token[0] - baseChar) + 1;

    /// <summary>Roman numeral by place value; 1 for an invalid numeral.</summary>
    private static int DecodeRoman(string token)
    {
        var total = 0;
        var largestSeen = 0;
        // right to left, subtracting when a digit is smaller than the largest seen so far, which
        // is how subtractive notation is defined
        foreach (var digit in token.Reverse().Select(RomanDigit))
        {
            if (digit == 0)
            {
                return 1;
            }

            // Example: "XIV" read as V, I, X gives 5, then -1 because 1 < 5, then +10, for 14.
            total += digit < largestSeen ? -digit : digit;
            largestSeen = Math.Max(largestSeen, digit);
        }

        // A total of 0 only arises from an empty token; 1 keeps the index positive.
        return total == 0 ? 1 : total;
    }

    private static int RomanDigit(char c) => c switch
    {
        'I' => 1,
        'V' => 5,
        'X' => 10,
        'L' => 50,
        'C' => 100,
        'D' => 500,
        'M' => 1000,
        _ => 0,
    };
}
