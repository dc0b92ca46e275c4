/*
 * Finds person-name mentions in the host's pages and turns them into grouped suggestions. Resolve
 * merges each page's candidate spans, builds one Lexicon over every page, and cuts each span into
 * word runs with Occurrences. It then passes those runs and extra fragments to a Resolver and
 * merges its groups with SuggestionGrouper's groups for the same candidates. Tokens get a kind
 * from Classify, Normalize turns title-like tokens back into names when context shows they are
 * part of a name, and NameParts and Names read names from the result.
 */
using System.Text.RegularExpressions;

namespace Lornetec.Bind.Text;

/// <summary>
/// Entity detection, grouping, and suggestion preparation.
///
/// Bind is dumb; the host is smart and sends every page of the document in ONE call --
/// resolution, grouping and form expansion need the whole document.
/// </summary>
public static partial class EntityResolver
{
    public const double Evident = 0.34;
    public const double RoleEvident = 0.8;

    private static readonly Regex CapitalizedRun;
    private static readonly Regex RomanNumeral;
    private static readonly Regex InitialPattern;
    private static readonly Regex RolePattern;
    private static readonly Regex SuffixPattern;
    private static readonly Regex LeadingSuffix;
    private static readonly Regex SalutationPattern;
    private static readonly Regex TitleAsName;
    private static readonly Regex AuxPatternA;
    private static readonly Regex BodyStrip;
    private static readonly Regex AuxPatternB;
    private static readonly Regex AuxPatternC;
    private static readonly Regex AuxPatternD;

    /// <summary>
    /// Comparison key for a word: lowercased with the invariant culture, then every BodyStrip match
    /// removed.
    /// </summary>
    private static string Body(string a) => BodyStrip.Replace(a.ToLowerInvariant(), "");

    /// <summary>
    /// Resolve candidates to uncovered, group-expanded suggestions -- per-mention resolved forms included. The host
    /// passes the names it already knows (from the user's list and its own state) — a mention of those is treated as
    /// already covered.
    /// </summary>
    public static EntityResolution Resolve(IReadOnlyList<SuggestPage> pages, SuggestCoverage coveredBy,
        bool uncoveredOnly, IReadOnlySet<string>? hide = null)
    {
        // Overlapping or touching candidate ranges are merged per page first, so one name is not
        // scanned twice.
        var spans = pages.Select(p => Scan.MergeSpans([.. p.Candidates.Select(c => (c.Start, c.End))], p.Text)
            .Select(s => new PiiSpan(s.Start, s.End)).ToList()).ToList();
        var lex = Lexicon.Build(pages, spans);
        var raw = new List<Segment>();
        for (var pi = 0; pi < pages.Count; pi++)
            foreach (var span in spans[pi])
                raw.AddRange(Occurrences(pages[pi].Page.Text, span.Start, span.End, lex)
                    .Select(o => new Segment(pi, o.Toks, o.Eligible)));
        var (strong, weakIdx) = BuildStrong(pages, raw, lex);
        var sg = new Resolver(pages, lex, strong, weakIdx, AttributionPools(pages, raw, strong, weakIdx));
        // Raw segments go in before fragments, and the second argument marks which kind each one
        // is.
        foreach (var s in raw) sg.Add(s, false);
        foreach (var s in Fragments(pages, spans, strong, lex))
            sg.Add(s, true);
        var (groups, mentions, hidden) = sg.Result(coveredBy, uncoveredOnly, hide);
        var grouping = SuggestionGrouper.Group(pages.SelectMany(p => p.Candidates), coveredBy, uncoveredOnly, hide);
        // Hidden keys from both sources are de-duplicated and sorted ordinally, so the output
        // order does not depend on the order the pages arrived in.
        return new EntityResolution(new SuggestionGrouping([.. groups, .. grouping.Groups],
            [.. hidden.Concat(grouping.Hidden).Distinct(StringComparer.Ordinal).Order(StringComparer.Ordinal)]), mentions);
    }

    /// <summary>Each unique label's person names, resolved — the same detection as <see cref="Resolve"/>, over single-label pages.</summary>
    public static IReadOnlyDictionary<string, HashSet<string>> PersonsOf(IEnumerable<string> texts)
    {
        // Repeated labels collapse to one page each, and the dictionary is keyed ordinally, so
        // labels that differ only in case stay separate.
        var labels = texts.Distinct(StringComparer.Ordinal).ToList();
        var pages = labels.Select(t => new SuggestPage(t, [])).ToList();
        var mentions = Resolve(pages, new([], false, true), false).Mentions;
        return labels.ToDictionary(t => t, _ => new HashSet<string>(StringComparer.Ordinal), StringComparer.Ordinal);
    }

    /// <summary>
    /// Splits the span [a, b) into runs of capitalized words, starting a new run wherever
    /// punctuation or a bracket separates words. For example, "Smith, John" gives two runs, because
    /// the comma after Smith cuts the run.
    /// </summary>
    private static List<(List<Word> Toks, bool Eligible)> Occurrences(string text, int a, int b, Lexicon lex)
    {
        var occurrences = new List<List<Word>> { new() };
        void Cut() => occurrences.Add([]);
        var words = CapitalizedRun.Matches(text[..b], a).ToList();
        var sawBreak = false;
        var last = a;
        for (var i = 0; i < words.Count; i++)
        {
            var start = words[i].Index;
            var end = words[i].Index + words[i].Length;
            // Any newline between the previous word and this one marks a line break that belongs
            // to the next word added.
            if (text.AsSpan(last, start - last).IndexOf('\n') >= 0) sawBreak = true;
            // A word ending in a hyphen and followed by a newline is joined to the next match, so
            // a name hyphenated across a line wrap is read as one word.
            while (text[end - 1] == '-' && end - start > 1 && i + 1 < words.Count
                   && text.AsSpan(end, words[i + 1].Index - end).IndexOf('\n') >= 0)
            {
                i++;
                end = words[i].Index + words[i].Length;
            }
            last = end;
            var (late, final) = Trim(text, start, end);
            if (!HasLetter(text, late, final))
            {
                // A lone dash only marks a break inside the run, while any other letterless match
                // ends the run.
                var separator = text[start..end] is "-" or "–" or "—";
                if (separator) sawBreak = true;
                else Cut();
                continue;
            }
            // An opening bracket trimmed off the front means a parenthetical starts here, so it
            // begins a new run.
            if (late > start && text.AsSpan(start, late - start).IndexOfAny("([") >= 0)
                Cut();
            // Removing whitespace rejoins the halves of a name that was hyphenated across a line
            // wrap.
            var phrase = Regex.Replace(text[late..final], @"\s+", "");
            // Roman numerals are dropped and also end the run, so a numeral is never part of a
            // name.
            if (RomanNumeral.IsMatch(phrase))
            {
                Cut();
                continue;
            }
            var current = occurrences[^1];
            // The first occurrence in a page run must not inherit a continuation's break flag.
            current.Add(new(late, final, Body(phrase), Classify(phrase), sawBreak && current.Count > 0,
                !phrase.Any(char.IsUpper)));
            sawBreak = false;
            // Closing punctuation trimmed off the end ends the run after this word.
            if (final < end && text.AsSpan(final, end - final).IndexOfAny(",;:)]") >= 0)
                Cut();
        }
        return [.. occurrences.Where(s => s.Count > 0).SelectMany(s => Split(s, lex))];
    }
    /// <summary>
    /// Moves both ends inward past characters that are neither letters nor digits. For example,
    /// "(Dr." trims to "Dr".
    /// </summary>
    private static (int Start, int End) Trim(string text, int a, int b)
    {
        while (a < b && !char.IsLetterOrDigit(text[a])) a++;
        while (b > a && !char.IsLetterOrDigit(text[b - 1])) b--;
        return (a, b);
    }

    private static bool HasLetter(string a, int b, int c)
    {
        for (var i = b; i < c; i++) if (char.IsLetter(a[i])) return true;
        return false;
    }

    /// <summary>
    /// Gives the kind Word back to title, role, salutation or suffix tokens when their position
    /// shows they belong to a name. The open flag records that a Word has appeared since the last
    /// break.
    /// </summary>
    private static List<Word> Normalize(List<Word> toks)
    {
        var open = false;
        var result = new List<Word>(toks.Count);
        for (var i = 0; i < toks.Count; i++)
        {
            var word = toks[i];
            if (word.BreakBefore()) open = false;
            var inName = i > 0 && !word.BreakBefore()
                && (((word.Kind() is TokenKind.Title or TokenKind.Role or TokenKind.Salutation) && open)
                    || (word.Kind() == TokenKind.Title && TitleAsName.IsMatch(word.Text()))
                    || (word.Kind() == TokenKind.Salutation && result[i - 1].Kind() is TokenKind.Title or TokenKind.Role));
            // A salutation that starts a line and has nothing after it on that line, or is
            // followed by a lowercase word, is read as a name.
            var salutationAlone = word.Kind() == TokenKind.Salutation && word.BreakBefore()
                && (i + 1 == toks.Count || toks[i + 1].BreakBefore() || toks[i + 1].IsLower());
            var leadingSuffix = word.Kind() == TokenKind.Suffix && !open && LeadingSuffix.IsMatch(word.Text());
            if (inName || salutationAlone || leadingSuffix)
            {
                // The kind is changed on a copy, and that copy is what goes into the result.
                word = word.Copy();
                word.SetKind(TokenKind.Word);
            }
            open |= word.Kind() == TokenKind.Word;
            result.Add(word);
        }
        return result;
    }

    /// <summary>
    /// Returns the first and last name-kind parts of a label, in their original spelling. For
    /// example, if only "Jane" and "Doe" in "Dr. Jane Q. Doe" classify as Word, the result is
    /// (Jane, Doe). A single name gives (null, name), and no names give (null, null).
    /// </summary>
    public static (string?, string?) NameParts(string label)
    {
        var parts = label.Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(p => p.Trim())
            .Where(p => p.Length > 0)
            .ToList();
        var words = Tokens(parts);
        var names = parts.Where((p, i) => words[i].Kind() == TokenKind.Word).ToList();
        return names switch
        {
            [] => (null, null),
            [var only] => (null, only),
            _ => (names[0], names[^1]),
        };
    }

    private static List<Word> Tokens(IEnumerable<string> parts) =>
        Normalize([.. parts.Select(p => new Word(0, p.Length, Body(p), Classify(p), false, !p.Any(char.IsUpper)))]);

    /// <summary>
    /// The first pattern that matches wins, so the order of these checks decides the kind of a
    /// string that matches more than one pattern.
    /// </summary>
    private static TokenKind Classify(string a)
    {
        if (SuggestionGrouper.FirmPattern.IsMatch(a)) return TokenKind.Firm;
        if (SuffixPattern.IsMatch(a)) return TokenKind.Suffix;
        if (SalutationPattern.IsMatch(a)) return TokenKind.Salutation;
        if (SuggestionGrouper.TitlePattern.IsMatch(a)) return TokenKind.Title;
        if (RolePattern.IsMatch(a)) return TokenKind.Role;
        if (InitialPattern.IsMatch(a)) return TokenKind.Initial;
        return TokenKind.Word;
    }

    private static bool IsNameWord(Word a)
    {
        var kind = a.Kind();
        return kind == default || kind == TokenKind.Role;
    }

    /// <summary>
    /// When the run has at least one Word token, only known Word tokens pass; otherwise any known
    /// token passes.
    /// </summary>
    private static Predicate<Word> NameTest(List<Word> toks, Func<Word, bool> known)
    {
        var anyWord = toks.Any(w => w.Kind() == TokenKind.Word);
        return w => known(w) && (!anyWord || w.Kind() == TokenKind.Word);
    }

    /// <summary>
    /// Keeps the name words between the first and the last token that pass NameTest, including name
    /// words in between that are not known. Returns an empty array when no token passes.
    /// </summary>
    private static string[] Names(List<Word> toks, Lexicon lex)
    {
        var test = NameTest(toks, lex.IsKnown);
        var first = toks.FindIndex(test);
        var last = toks.FindLastIndex(test);
        if (first < 0) return [];
        return [.. toks.Slice(first, last + 1 - first).Where(IsNameWord).Select(w => w.Text())];
    }
}
