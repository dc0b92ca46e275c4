/*
 * Picks a short title for an aligned departure row, using the clauses of the first column in
 * enumeration order that has any. Suggest tries its sources in a fixed order and returns the first
 * that yields a value: a cleaned section header, a defined term, a short capitalised lead-in
 * before punctuation, an embedding match for long text, and finally keyword regexes. A header or
 * lead-in is rejected when it equals the clause opening after collapsing whitespace and ignoring
 * case, so the title does not just repeat the body. Returns null when nothing qualifies.
 */
using System.Buffers;
using System.Text.RegularExpressions;
using Lornetec.Docx.ChangeList.DeparturesTable.Extraction.ClauseTitleEmbeddings;
using Lornetec.Docx.ChangeList.DeparturesTable.Models;

namespace Lornetec.Docx.ChangeList.DeparturesTable.Extraction;

public static class ClauseTitleSuggester
{
    /// <summary>
    /// Characters that end a lead-in title in ShortLeadIn.
    /// </summary>
    private static readonly SearchValues<char> S_TITLE_PUNC_SEARCH = SearchValues.Create(".:;".AsSpan());
    
    /// <summary>
    /// Checked in array order, so earlier entries win: text mentioning both "termination" and
    /// "payment" gets "Termination". Patterns are case-insensitive and unanchored, so "audit" also
    /// matches "auditor".
    /// </summary>
    private static readonly (Regex Pattern, string Name)[] S_KEYWORD_HEURISTICS =
    [
        (Rx("limitation of liability|liability .{0,20}(cap|limit)"), "Limitation of Liability"),
        (Rx("confidential(ity)?|non-?disclosure"),                   "Confidentiality"),
        (Rx("indemnif|indemnity"),                                   "Indemnity"),
        (Rx("terminat(e|ion)"),                                      "Termination"),
        (Rx("governing law|governed by the laws?|jurisdiction|venue"),"Governing Law"),
        (Rx("force majeure"),                                        "Force Majeure"),
        (Rx("payment|fees|invoice|remuneration"),                    "Payment Terms"),
        (Rx("intellectual property|copyright|patent|trade ?mark"),   "Intellectual Property"),
        (Rx("warrant(y|ies)|represent(ation|s) and warrant"),        "Warranties"),
        (Rx("assign(ment|s)? (of|under) this|may not assign"),       "Assignment"),
        (Rx("notice(s)? (shall|must|may) be|address for notice"),    "Notices"),
        (Rx("severab"),                                              "Severability"),
        (Rx("waiver"),                                               "Waiver"),
        (Rx("entire agreement|integration"),                         "Entire Agreement"),
        (Rx("dispute|arbitrat|mediat"),                              "Dispute Resolution"),
        (Rx("data protection|personal (data|information)|privacy|popia|gdpr"), "Data Protection"),
        (Rx("insurance"),                                            "Insurance"),
        (Rx("audit"),                                                "Audit"),
        (Rx("non-?solicit"),                                         "Non-solicitation"),
        (Rx("non-?compete|restraint of trade"),                      "Non-compete"),
        (Rx("definitions?\\b|shall (have the )?mean"),               "Definitions"),
        (Rx("interest|default charge"),                              "Interest & Charges"),
        (Rx("loan amount|disbursement|advance"),                     "Loan & Disbursement"),
    ];

    public static string? Suggest(AlignedDepartureEntryRow row)
    {
        // Other columns are ignored once a non-empty list is found.
        IReadOnlyList<ExtendedClauseInfo>? clauses = row.ByColumn.Values
            .Select(e => e.ContentClauses)
            .FirstOrDefault(list => list.Count > 0);

        if (clauses is null)
        {
            return null;
        }
        
        // Only the first 60 tokens of the first clause feed the later heuristics.
        string firstText = Tokens(clauses[0], 60);

        // Any clause flagged as a section header is used, not only the first clause, and its text
        // is capped at 20 tokens.
        ExtendedClauseInfo? header = clauses.FirstOrDefault(c => c.ClauseType.HasFlag(ClauseType.SectionHeader));
        if (header is not null)
        {
            string? fromHeader = CleanHeader(Tokens(header, 20));

            // If the header is itself the first clause and has no more than 20 tokens, it equals
            // firstText and is skipped, so the fallbacks run instead.
            if (fromHeader is not null && !Equivalent(fromHeader, firstText))
            {
                return fromHeader;
            }
        }

        // Blankness is checked only after the header step, so a header can still be returned when
        // the body text is empty.
        if (string.IsNullOrWhiteSpace(firstText))
        {
            return null;
        }

        string? def = DefinitionTerm(firstText);
        if (def is not null)
        {
            return def;
        }
        
        string? fallback = ShortLeadIn(firstText);
        if (fallback is not null && !Equivalent(fallback, firstText))
        {
            return fallback;
        }

        // The embedding match is only tried for openings of at least 12 space-separated words.
        if (firstText.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length >= 12)
        {
            string? embedded = ClauseTitleEmbeddingMatcher.TryMatch(firstText);
            if (embedded is not null)
            {
                return embedded;
            }
        }

        foreach ((Regex pattern, string name) in S_KEYWORD_HEURISTICS)
        {
            if (pattern.IsMatch(firstText))
            {
                return name;
            }
        }

        return null;
    }

    /// <summary>
    /// Takes at most count tokens, uses Text or else Value, drops null and blank entries, and joins
    /// the rest with single spaces.
    /// </summary>
    private static string Tokens(ExtendedClauseInfo clause, int count)
    {
        IEnumerable<string?> texts = clause.Tokens.Take(count).Select(t => t.Text ?? t.Value);

        return string.Join(" ", texts.Where(t => !string.IsNullOrWhiteSpace(t))).Trim();
    }
    
    private static bool Equivalent(string a, string b) =>
        string.Equals(Squash(a), Squash(b), StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A null separator splits on any whitespace, so runs of spaces, tabs or newlines become one
    /// space.
    /// </summary>
    private static string Squash(string a) => string.Join(' ', a.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries));

    private static string? DefinitionTerm(string text)
    {
        Match match = RxDefinition.Match(text);
        if (!match.Success)
        {
            return null;
        }

        string term = match.Groups["term"].Value.Trim().TrimEnd('/').Trim();

        // Rejects terms with a sentence break, meaning . ; or : followed by whitespace, and terms
        // starting with a pronoun, so "This Agreement means" yields null.
        if (RxClauseFragment.IsMatch(term) || RxPronounStart.IsMatch(term))
        {
            return null;
        }

        int words = term.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;
        // Accepts terms of 1 to 8 words.
        return words is > 0 and <= 8 ? term : null;
    }
    
    private static int Words(string text) => text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length;

    private static string? ShortLeadIn(string text)
    {
        // Removes a leading number such as "12.3." or "(a)" plus the following whitespace, so
        // "12.3 Payment Terms: The Buyer" becomes "Payment Terms: The Buyer".
        string stripped = Regex.Replace(text, @"^\s*(\(?\w{1,3}\)|\d+(\.\d+)*\.?)\s+", "");
        int punctuation = stripped.AsSpan().IndexOfAny(S_TITLE_PUNC_SEARCH);

        // Zero means the text starts with punctuation, leaving no candidate.
        if (punctuation <= 0)
        {
            return null;
        }

        string candidate = stripped[..punctuation].Trim();
        string[] words = candidate.Split(' ', StringSplitOptions.RemoveEmptyEntries);

        if (words.Length is > 8 or 0 || candidate.Length > 60)
        {
            return null;
        }

        if (RxVerb.IsMatch(candidate) || RxPronoun.IsMatch(candidate))
        {
            return null;
        }
        
        // At least half the words must start with an uppercase letter. "Payment terms" gives 1*2 <
        // 2, false, so it is kept. "The price of goods" gives 2 < 4, so it is dropped.
        return words.Count(w => char.IsUpper(w[0])) * 2 < words.Length ? null : candidate;
    }

    private static string? CleanHeader(string header)
    {
        string stripped = Regex.Replace(header, @"^\s*(\(?\w{1,3}\)|\d+(\.\d+)*\.?)\s+", "").Trim();
        // Keeps headers of 1 to 60 characters after the number is stripped.
        return stripped.Length is not (> 60 or 0) ? stripped : null;
    }

    private static Regex Rx(string pattern) =>
        new(pattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    /// <summary>
    /// Case-sensitive: the term must start with an uppercase A–Z and be followed by a lowercase
    /// "means" or "has the meaning". "“Business Day” means any day" yields "Business Day".
    /// </summary>
    private static readonly Regex RxDefinition = new("^[\"“”'‘’]?(?<term>[A-Z][\\w /&(),.'’-]{0,58}?)[\"“”'‘’]?\\s+(?:means\\b|shall have the meaning|has the meaning)",
        RegexOptions.Compiled | RegexOptions.CultureInvariant);

    private static readonly Regex RxClauseFragment = new("[.;:]\\s", RegexOptions.Compiled | RegexOptions.CultureInvariant);
    private static readonly Regex RxPronounStart = Rx("^(this|that|these|those|it|which|such)\\b");
    private static readonly Regex RxVerb = Rx("\\b(means|shall|will|must|may|agrees?d?|acknowledges?)\\b");
    private static readonly Regex RxPronoun = Rx("^(any|such|each|this|these|those|either|neither|no)\\b");
}
