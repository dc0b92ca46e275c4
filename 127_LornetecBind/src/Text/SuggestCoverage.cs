using System.Text.RegularExpressions;

using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// What one failing <c>document:find</c> already matches - the existing patterns' terms
/// plus the private terms this session has named - so that <c>/bind suggest</c> neither
/// nominates a term that is already covered nor a combination of covered terms.
/// </summary>
public sealed record SuggestCoverage(
    IReadOnlyList<string> Terms,
    bool MatchCase,
    bool WholeWord = true)
{
    /// <summary>The id of the system pattern for party names.</summary>
    public const string NamesId = "people";

    /// <summary>The id of the system pattern for addresses.</summary>
    public const string AddressesId = "addresses";

    /// <summary>The alias that stands for both <see cref="NamesId"/> and <see cref="AddressesId"/>.</summary>
    private const string NameAlias = "names";

    /// <summary>The name of the pattern populated from party names, or <c>null</c>.</summary>
    public string? Names { get; init; }

    /// <summary>The name of the pattern populated from addresses, or <c>null</c>.</summary>
    public string? Addresses { get; init; }

    /// <summary>The terms this session has named, folded by <see cref="MatchCase"/>.</summary>
    public IReadOnlySet<string> Named { get; init; } = new HashSet<string>();

    /// <summary>
    /// The find's terms and matter terms, concatenated in that order, the names and
    /// addresses patterns, and the named terms (lowercased unless matching case).
    /// </summary>
    public static SuggestCoverage From(
        FindRequestDto find,
        IReadOnlyList<PatternDto> patterns,
        IEnumerable<string>? named = null) =>
        new(
            [..find.Terms, ..find.MatterTerms],
            find.MatchCase,
            find.WholeWord)
        {
            Names = patterns.FirstOrDefault(p =>
                p.Kind == PatternKind.NameGroup
            )?.Name,

            Addresses = patterns.FirstOrDefault(p =>
                p.Kind == PatternKind.Private
            )?.Name,

            Named = (named ?? [])
                .Select(t => find.MatchCase ? t : t.ToLowerInvariant())
                .ToHashSet(StringComparer.Ordinal)
        };

    /// <summary>
    /// The system pattern ids in <paramref name="ids"/>, each alias replaced by the
    /// system patterns it stands for, first occurrence order with duplicates removed.
    /// </summary>
    public static IReadOnlyList<string> Unalias(IEnumerable<string> ids) =>
        new List<string>(ids.SelectMany<string, string>(id =>
            id == NameAlias ? [NamesId, AddressesId] : [id]
        ).Distinct(StringComparer.Ordinal));

    /// <summary>
    /// The held stages a new term of pattern <paramref name="kind"/> lands in, or
    /// <c>null</c> for none: a private term in <c>matter-terms</c>.
    /// </summary>
    public static NameGroupRefType? Stages(PatternKind? kind) => kind switch
    {
        PatternKind.Private => NameGroupRefType.MatterTerms,
        PatternKind.NameGroup => NameGroupRefType.NameAndMatterCards,
        _ => null
    };

    /// <summary><paramref name="text"/> lowercased unless matching case.</summary>
    public string Fold(string text) => MatchCase ? text : text.ToLowerInvariant();

    /// <summary>
    /// Whether <paramref name="text"/> combines already-covered terms, so adding it adds
    /// nothing: it has at least two words, and every word of it that is not a
    /// conjunction lies inside a match of one of <paramref name="others"/> (every other
    /// candidate) found in it.
    /// </summary>
    public bool Combines(string text, IEnumerable<string> others)
    {
        var occurrences = Hyphenated.Matches(text);
        // A single word cannot be a combination of other terms.
        if (occurrences.Count < 2)
        {
            return false;
        }

        // Follows MatchCase as the term regexes do, so the substring prefilter folds case the same
        // way they match.
        var comparison = MatchCase
            ? StringComparison.Ordinal
            : StringComparison.OrdinalIgnoreCase;

        // The substring test skips building a regex for candidates absent from the text. The regex
        // then applies the whole-word and case rules and yields the spans that words are checked
        // against.
        var covered = others.Where(o => text.Contains(o, comparison))
            .SelectMany(o => Matcher.RegexOf(
                QueryCompiler.TermRegex(o, WholeWord, MatchCase)).Matches(text))
            .ToList();

        // A word counts only if one match span holds it whole, so "coverage-only" is not covered
        // by a match of "coverage" alone. The words "and" and "per" need no cover. Example:
        // "Baxter and Reed" with others "Baxter" and "Reed" gives spans 0-6 and 11-15, which cover
        // both names, so the text combines.
        return occurrences.Where(w => !Conjunction.IsMatch(w.Value))
            .All(w => covered.Any(f =>
                f.Index <= w.Index && w.Index + w.Length <= f.Index + f.Length));
    }

    /// <summary>
    /// The configured term <paramref name="text"/> matches whole (the configuration's
    /// matching case), quoted, or <c>null</c> - the mirror of <c>termCoveredBy()</c>.
    /// </summary>
    public string? CoveredBy(string text)
    {
        var comparison = MatchCase
            ? StringComparison.Ordinal
            : StringComparison.OrdinalIgnoreCase;

        // This is exact whole-string equality, not containment. The first equal entry in Terms
        // order wins, so find terms are tried before matter terms.
        var term = Terms.FirstOrDefault(t => string.Equals(t, text, comparison));
        // Quotes the configured spelling rather than the input: "baxter" without matching case
        // yields “Baxter”.
        return term is null ? null : "“" + term + "”";
    }

    /// <summary>
    /// A word: a run starting and ending with a letter or digit, with no whitespace
    /// inside, so a hyphenated compound such as <c>coverage-only</c> is one word.
    /// </summary>
    private static readonly Regex Hyphenated = new(
        @"[\p{L}\p{N}](?:\S*[\p{L}\p{N}])?",
        RegexOptions.CultureInvariant);

    /// <summary>
    /// The single-word conjunctions, for <see cref="Combines"/>.
    /// </summary>
    private static readonly Regex Conjunction = new(
        @"^(?:and|per)\z",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
}
