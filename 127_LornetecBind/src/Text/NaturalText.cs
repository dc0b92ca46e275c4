using System.Globalization;
using System.Text.RegularExpressions;

namespace Lornetec.Bind.Text;

/// <summary>
/// Whether a page reads as prose: once punctuation and symbols are trimmed from each whitespace-separated token,
/// at least <see cref="MinWordShare"/> of the tokens must be words or numbers. Pages with fewer than
/// <see cref="MinWords"/> tokens always pass.
/// </summary>
public static partial class NaturalText
{
    public const double MinWordShare = 0.6;
    public const int MinWords = 20;

    public static bool Reads(PageText page) => Reads(page.Text);

    public static bool Reads(string text)
    {
        var words = 0;
        var kept = 0;

        // A null separator splits on every char.IsWhiteSpace character and drops empty entries.
        foreach (var raw in text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries))
        {
            var token = TrimPunctuation(raw.AsSpan());

            // Tokens made only of punctuation or symbols are left out of both counts.
            if (token.IsEmpty)
                continue;

            ++words;

            if (Word().IsMatch(token) || Number().IsMatch(token))
                ++kept;
        }

        // With 25 counted tokens at least 15 must be words or numbers; with 19 or fewer the page
        // always passes.
        return words < MinWords || kept >= words * MinWordShare;
    }

    static ReadOnlySpan<char> TrimPunctuation(ReadOnlySpan<char> token)
    {
        var start = 0;
        var end = token.Length;

        while (start < end && IsPunctuationOrSymbol(token[start]))
            ++start;

        while (end > start && IsPunctuationOrSymbol(token[end - 1]))
            --end;

        return token[start..end];
    }

    /// <summary>
    /// Relies on enum order: ConnectorPunctuation through OtherSymbol covers every punctuation and
    /// symbol category.
    /// </summary>
    static bool IsPunctuationOrSymbol(char c) =>
        char.GetUnicodeCategory(c) is >= UnicodeCategory.ConnectorPunctuation and <= UnicodeCategory.OtherSymbol;

    /// <summary>
    /// Inner apostrophes, hyphens and dots join letter runs, so "don't" and "e.g" count as single
    /// words.
    /// </summary>
    [GeneratedRegex(@"^\p{L}[\p{L}\p{M}]*(?:['’\-.][\p{L}\p{M}]+)*$", RegexOptions.CultureInvariant)]
    private static partial Regex Word();

    /// <summary>
    /// Accepts grouped or separated digits such as "1,000", "3/4" or "10:30".
    /// </summary>
    [GeneratedRegex(@"^\p{N}+(?:[.,/:\-]\p{N}+)*$", RegexOptions.CultureInvariant)]
    private static partial Regex Number();
}
