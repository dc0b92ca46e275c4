using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// Knuth–Liang automatic hyphenation. Patterns
/// (<c>hyph-en-us</c>) mix each letter with small inter-letter digits; a legal break falls after every
/// odd-valued digit subject to the leftmost/rightmost letter floors, unless an exception-dictionary
/// word overrides it. The dictionary and patterns are ported data embedded in this assembly.
/// </summary>
internal sealed class Hyphenator
{
    private readonly Dictionary<string, int[]> _patterns;
    private readonly Dictionary<string, IReadOnlyList<int>> _exceptions;
    private static readonly Lazy<Hyphenator> s_english = new Lazy<Hyphenator>(LoadEnglish);

    private Hyphenator(Dictionary<string, int[]> patterns, Dictionary<string, IReadOnlyList<int>> exceptions)
    {
        _patterns = patterns;
        _exceptions = exceptions;
    }

    /// <summary>
    /// The hyphenator for a language tag, or <c>null</c> when the tag has no embedded dictionary
    /// (callers treat that as "leave the word unbroken"). Only the English dictionary ships; matching is
    /// on the primary subtag, so <c>en</c>, <c>en-US</c>, and <c>EN</c> all resolve to it.
    /// </summary>
    public static Hyphenator? For(string? language)
    {
        // A missing or blank language counts as English, so untagged text still hyphenates.
        if (string.IsNullOrWhiteSpace(language)) return s_english.Value;
        // This matches any tag beginning with en, not just the primary subtag.
        return language.StartsWith("en", System.StringComparison.OrdinalIgnoreCase) ? s_english.Value : null;
    }

    /// <summary>Zero-based char offsets at which a legal hyphenation break falls, in increasing order.</summary>
    public IReadOnlyList<int> Hyphenate(string word) => Hyphenate(word, 2, 2);

    public IReadOnlyList<int> Hyphenate(string word, int leftMin, int rightMin)
    {
        ArgumentNullException.ThrowIfNull(word);
        // A word shorter than both floors together cannot have a break on both sides, so the
        // patterns are not searched.
        if (word.Length < leftMin + rightMin) return Array.Empty<int>();

        var lower = word.ToLowerInvariant();
        int start = 0, end = lower.Length;
        while (start < end && !char.IsLetter(lower[start])) start++;
        while (end > start && !char.IsLetter(lower[end - 1])) end--;
        int n = end - start;
        if (n <= 0 || n < leftMin + rightMin) return Array.Empty<int>();
        string core = lower.Substring(start, end - start);

        // An exception word replaces the pattern result entirely, but its breaks still honour the
        // floors.
        if (_exceptions.TryGetValue(core, out var listed))
            return FilterToFloors(listed, n, leftMin, rightMin, start);

        // A core with an inner non-letter, such as a hyphen or apostrophe, gets no breaks at all.
        foreach (char c in core)
            if (!char.IsLetter(c)) return Array.Empty<int>();

        // The dots mark word edges so patterns anchored to the start or end of a word only match
        // there.
        string padded = "." + core + ".";
        int m = padded.Length;
        // scores[k] is the level before padded[k]; keeping the highest value from all matching
        // patterns is Liang's rule.
        var scores = new int[m + 1];
        for (int i = 0; i < m; i++)
            for (int j = i + 1; j <= m; j++)
                if (_patterns.TryGetValue(padded.Substring(i, j - i), out var values))
                    for (int k = 0; k < values.Length; k++)
                        if (values[k] > scores[i + k]) scores[i + k] = values[k];

        // Scores represent breaks before a given padded char: break i follows core[i-1], landing the hyphen
        // after the (i-1)th letter. Atoms keep a floor on each side so neither half falls below it.
        List<int>? breaks = null;
        // The loop yields offsets from leftMin to n - rightMin; for a 6-letter core with floors 2
        // and 2 only offsets 2, 3 and 4 can break.
        for (int i = leftMin - 1; i < n - rightMin; i++)
            if ((scores[i + 2] & 1) == 1) (breaks ??= new List<int>()).Add(i + 1 + start);
        return breaks ?? new List<int>();
    }

    private static IReadOnlyList<int> FilterToFloors(IReadOnlyList<int> breaks, int len, int leftMin, int rightMin, int offset)
    {
        List<int>? kept = null;
        foreach (int b in breaks)
            if (b >= leftMin && len - b >= rightMin) (kept ??= new List<int>()).Add(b + offset);
        return kept ?? new List<int>();
    }

    private static Hyphenator LoadEnglish()
    {
        using var p = OpenEmbedded("hyph-en-us.pat");
        using var pr = new StreamReader(p);
        var patterns = new Dictionary<string, int[]>(StringComparer.Ordinal);
        var exceptions = new Dictionary<string, IReadOnlyList<int>>(StringComparer.Ordinal);
        bool inExceptions = false;
        for (string? line; (line = pr.ReadLine()) is not null;)
        {
            string t = line.Trim();
            if (t.Length == 0) continue;
            // A line of %% switches from patterns to the exception list for the rest of the file.
            if (t == "%%") { inExceptions = true; continue; }
            if (inExceptions) AddException(exceptions, t);
            else
            {
                (string key, int[] values) = ParsePattern(t);
                patterns[key] = values;
            }
        }
        // Corpus exceptions load last, so a word in both lists takes the corpus breaks.
        LoadCorpusExceptions(exceptions);
        return new Hyphenator(patterns, exceptions);
    }

    private static void LoadCorpusExceptions(Dictionary<string, IReadOnlyList<int>> exceptions)
    {
        using var s = OpenEmbedded("hyph-en-us-corpus.exc");
        using var r = new StreamReader(s);
        for (string? line; (line = r.ReadLine()) is not null;)
        {
            var t = line.Trim();
            if (t.Length == 0 || t[0] == '#') continue;
            AddException(exceptions, t.ToLowerInvariant());
        }
    }

    private static void AddException(Dictionary<string, IReadOnlyList<int>> exceptions, string hyphenated)
    {
        string core = hyphenated.Replace("-", string.Empty);
        var breaks = new List<int>();
        int acc = 0;
        foreach (var segment in hyphenated.Split('-'))
        {
            acc += segment.Length;
            // The final segment ends at the word's length, which is no break, so it is left out;
            // "ta-ble" gives [2] under key "table".
            if (acc < core.Length) breaks.Add(acc);
        }
        exceptions[core] = breaks;
    }

    /// <summary>
    /// Decompose a pattern such as <c>a4bc5</c> into its letters (<c>abc</c>) and the interleaved levels at
    /// each gap.
    /// </summary>
    private static (string Key, int[] Values) ParsePattern(string raw)
    {
        var letters = new StringBuilder(raw.Length);
        var levels = new List<int> { 0 };
        foreach (char c in raw)
        {
            // A digit sets the level of the current gap; levels holds one more entry than letters,
            // so "a4bc5" gives "abc" with [0, 4, 0, 5].
            if (char.IsDigit(c)) levels[^1] = c - '0';
            else { letters.Append(c); levels.Add(0); }
        }
        return (letters.ToString(), levels.ToArray());
    }

    private static Stream OpenEmbedded(string name)
    {
        var asm = typeof(Hyphenator).Assembly;
        // Match by resource suffix rather than hard-coding the resource's namespace prefix.
        var resource = asm.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(name, StringComparison.Ordinal))
            ?? throw new InvalidOperationException($"Embedded hyphenation resource '{name}' was not found.");
        return asm.GetManifestResourceStream(resource)
            ?? throw new InvalidOperationException($"Embedded hyphenation resource '{resource}' could not be opened.");
    }
}
