using System.Text;
using System.Text.RegularExpressions;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// Compile a wire request into criteria. The compiled set holds one entry per (pattern, rule)
/// pair, in request order.
public static class QueryCompiler
{
    /// <summary>
    /// Criteria come out in two runs: every catalogue pattern in pattern-ID order, each name-group
    /// placeholder followed by its names, then the literal phrases.
    /// </summary>
    public static CompiledQuery Compile(
        FindRequestDto request,
        FindPatterns patterns,
        IReadOnlyList<string> suggested,
        IReadOnlyList<NameTerm>? names = null)
    {
        var useRegex = patterns.AllowRegex;
        var suggestedSet = suggested.ToHashSet(StringComparer.Ordinal);
        var patternIds = SuggestCoverage.Unalias(request.PatternIds);

        /// The name-group stages whose phrases are background rules rather than criteria.
        var backgroundRuleStages = names == null
            ? new HashSet<NameGroupRefType>()
            : patternIds
                .Select(id => SuggestCoverage.Stages(patterns.Catalogue.FirstOrDefault(p => p.Id == id)?.Kind))
                .OfType<NameGroupRefType>()
                .ToHashSet();

        // Names the request already finds by a literal phrase are dropped from the background
        // rule, so they do not double up with that phrase's own criterion.
        var supersededNames = request.Terms
            .Concat(request.MatterTerms.Where(t => !suggestedSet.Contains(t)))
            .ToHashSet(StringComparer.Ordinal);

        // A non-empty stage set implies names is non-null, which is what makes names! hold.
        // DistinctBy keeps the first name per text, so a text listed in two selected groups is
        // emitted only under its first group's stage.
        var backgroundNameTerms = backgroundRuleStages.Count > 0
            ? names!
                .Where(n =>
                    backgroundRuleStages.Contains(n.Group.Type)
                    && !supersededNames.Contains(n.Text))
                .DistinctBy(n => n.Text, StringComparer.Ordinal)
                .ToList()
            : [];

        // Every phrase that comes from a background name rule; a request term with the same
        // text is not added a second time.
        var namePhrases = backgroundNameTerms
            .Select(n => n.Text)
            .ToHashSet(StringComparer.Ordinal);

        var criteria = new List<Criterion>();

        // The evaluation unit is the (PATTERN, rule) pair: one criterion per compiled rule, in
        // rule order, under the ID the pattern selected by.
        foreach (var id in patternIds)
        {
            // An ID missing from the catalogue is skipped without a criterion.
            var pattern = patterns.Catalogue.FirstOrDefault(p => p.Id == id);
            if (pattern == null)
            {
                continue;
            }

            if (SuggestCoverage.Stages(pattern.Kind) is { } nameStage)
            {
                // A name-group pattern selects background rules, not a pattern of its own: it
                // stays enabled with a criterion that never matches, and its names follow as terms.
                if (backgroundRuleStages.Contains(nameStage))
                {
                    criteria.Add(new Criterion.Pattern(id, Origin.Pattern, "(?!)", PatternCheck.Required));
                    criteria.AddRange(backgroundNameTerms
                        .Where(n => n.Group.Type == nameStage)
                        .Select(n => new Criterion.Term($"\"{n.Text}\"", Origin.SuggestedTerm, n.Text) { Group = n.Group }));
                }

                // With no names supplied, a name-group pattern produces no criterion at all.
                continue;
            }

            // The OR of the pattern's forms, keeping its match-case. Each form is expanded
            // ({digits} becomes \d+, literals are regex-escaped); empty forms drop out.
            var compiled = CompilePattern(pattern, UsesRegex(pattern, useRegex));
            // An empty or untranslatable pattern adds nothing, so its ID is absent from the
            // criteria.
            if (ToNet(compiled) is { } net)
            {
                criteria.Add(new Criterion.Pattern(
                    id,
                    Origin.Pattern,
                    net,
                    pattern.Check ?? PatternCheck.Required));
            }
        }

        // A suggested phrase never supersedes a background name, so it appears once, as that
        // name's term carrying its group; a phrase the caller wrote stays a requested term.
        foreach (var phrase in request.Terms.Concat(request.MatterTerms).Distinct(StringComparer.Ordinal))
        {
            // A phrase that is only whitespace has nothing to match.
            if (TrimWhitespace(phrase).Length != 0 && !namePhrases.Contains(phrase))
            {
                // A suggested phrase is attributed as suggested, so a client can tell it from a
                // term the caller wrote.
                criteria.Add(new Criterion.Term(
                    $"\"{phrase}\"",
                    suggestedSet.Contains(phrase) ? Origin.SuggestedTerm : Origin.Requested,
                    phrase));
            }
        }

        // Per-pattern whole-word and case options are already built into each pattern's regex;
        // these flags are the request-wide ones.
        return new CompiledQuery(criteria, request.WholeWord, request.MatchCase);
    }

    /// Patterns that compile to raw regex rather than template syntax. A regex is used only
    /// when regex is allowed and the catalogue pattern has one.
    public static bool UsesRegex(PatternDto pattern, bool allowRegex) =>
        allowRegex && pattern.Source == PatternSource.Catalogue && pattern.Regex is { Length: > 0 };

    public static CompiledPattern CompilePattern(PatternDto pattern, bool useRegex)
    {
        var forms = pattern.Forms.Select(TemplateToRegex).Where(f => f.Length > 0).ToList();
        // A raw regex wins over the forms when used. A single form is left bare; several are each
        // wrapped in (?:) so one form's alternation cannot spill into the next.
        var body = useRegex && pattern.Regex is { Length: > 0 } regex
            ? regex
            : forms.Count <= 1
                ? forms.FirstOrDefault() ?? ""
                : string.Join('|', forms.Select(f => $"(?:{f})"));
        if (body.Length == 0)
        {
            return new CompiledPattern(null, false, "empty");
        }

        // Word boundaries guard regex-form matches too. The lookarounds count hyphens as word
        // characters.
        var net = pattern.WholeWord == true ? $@"(?<![\w-])(?:{body})(?![\w-])" : body;
        // A null MatchCase counts as case-insensitive.
        return new CompiledPattern(net, pattern.MatchCase == true, null);
    }

    /// Validate and translate via the bridged regex translator. Null when the rule is not
    /// translatable.
    public static string? ToNet(CompiledPattern compiled)
    {
        if (!compiled.Ok)
        {
            return null;
        }

        try
        {
            var net = XRegExp.JavaScriptToDotNet(compiled.JsRegex!, !compiled.MatchCase, false);
            // Constructing the Regex checks that the translated text parses in .NET; any failure
            // falls through to null.
            _ = new Regex(net, RegexOptions.CultureInvariant);
            return net;
        }
        catch (Exception e) when (e is not OutOfMemoryException)
        {
            return null;
        }
    }

    /// The Unicode regex a quoted term compiles to: the normalized, trimmed phrase with its
    /// words escaped and joined by whitespace runs. <paramref name="wholeWord"/> wraps the
    /// phrase in Unicode-aware lookarounds.
    public static string TermRegex(string term, bool wholeWord, bool matchCase)
    {
        var phrase = string.Join(@"\s+",
            SplitWhitespace(TrimWhitespace(TextNormalizer.Normalize(term)))
                .Select(EscapeRegex));
        // Word characters here are any-script letters, digits and underscore, unlike the [\w-]
        // lookarounds of catalogue patterns. Normalized "foo.bar  baz" gives foo\.bar\s+baz.
        return XRegExp.JavaScriptToDotNet(wholeWord
            ? $@"(?<![\p{{L}}\p{{N}}_]){phrase}(?![\p{{L}}\p{{N}}_])"
            : phrase, !matchCase, true);
    }

    /// `{token}` expansions are resolved against the known tokens. Literal text between
    /// expansions is regex-escaped, and each space matches an optional space.
    public static string TemplateToRegex(string template) =>
        string.Concat(ParseSegments(template).Select(seg => seg switch
        {
            Segment.Text(var text) => LiteralToRegex(text),
            Segment.Token(var id, var arg) => Expand(id, arg),
            _ => ""
        }));

    internal static string TrimWhitespace(string text)
    {
        // Uses the same whitespace test as SplitWhitespace; all-whitespace input returns an empty
        // string.
        var start = 0;
        var end = text.Length;
        while (start < end && XRegExp.IsWhitespace(text[start]))
        {
            start++;
        }

        while (end > start && XRegExp.IsWhitespace(text[end - 1]))
        {
            end--;
        }

        return text[start..end];
    }

    private static IEnumerable<string> SplitWhitespace(string text)
    {
        var start = 0;
        // Running i up to Length emits the last word. An empty string yields one empty piece, and
        // leading whitespace would yield an empty first piece, so callers pass trimmed text.
        for (var i = 0; i <= text.Length; i++)
        {
            if (i < text.Length && !XRegExp.IsWhitespace(text[i]))
            {
                continue;
            }

            yield return text[start..i];
            while (i + 1 < text.Length && XRegExp.IsWhitespace(text[i + 1]))
            {
                i++;
            }

            start = i + 1;
        }
    }

    private static string EscapeRegex(string text) =>
        Regex.Replace(text, @"[.*+?^${}()|[\]\\]", @"\$&");

    /// <summary>
    /// Only the space character is made optional: "ab cd" becomes "ab ?cd". Escaping happens per
    /// piece, so the joining " ?" stays live.
    /// </summary>
    private static string LiteralToRegex(string text) =>
        string.Join(" ?", text.Split(' ').Select(EscapeRegex));

    private static List<Segment> ParseSegments(string template)
    {
        var segments = new List<Segment>();
        var literal = new StringBuilder();
        for (var i = 0; i < template.Length; i++)
        {
            var c = template[i];
            if ((c == '{' || c == '}') && i + 1 < template.Length && template[i + 1] == c)
            {
                // A doubled brace is that one literal brace.
                literal.Append(c);
                i++;
                continue;
            }

            // A lone '}' or a '{' with no closing brace stays literal. Everything up to the first
            // '}' is the token, so "{a{b}" has inner text "a{b".
            var end = c == '{' ? template.IndexOf('}', i) : -1;
            if (end < 0)
            {
                literal.Append(c);
                continue;
            }

            Flush();
            var inner = template[(i + 1)..end];
            var colon = inner.IndexOf(':');
            segments.Add(new Segment.Token(
                TrimWhitespace(colon < 0 ? inner : inner[..colon]),
                colon < 0 || colon == inner.Length - 1 ? null : inner[(colon + 1)..]));
            i = end;
        }

        Flush();
        return segments;

        void Flush()
        {
            if (literal.Length > 0)
            {
                segments.Add(new Segment.Text(literal.ToString()));
            }

            literal.Clear();
        }
    }

    private static string TokenText(string id, string? arg) =>
        "{" + id + (string.IsNullOrEmpty(arg) ? "" : ":" + arg) + "}";

    /// The repetition a token argument asks for: `{n}` for one bound, `{min,max}` for a pair,
    /// else <paramref name="fallback"/>.
    private static string Quantifier(string? arg, string fallback)
    {
        if (string.IsNullOrEmpty(arg))
        {
            return fallback;
        }

        var parts = arg.Split('-');
        // "3-5" takes the paired form from both parts; "3" and "3-" take the single-bound form.
        return parts.Length > 1 && parts[1].Length > 0
            ? $"{{{RepeatBound.Format(RepeatBound.Parse(parts[0]))},{RepeatBound.Format(RepeatBound.Parse(parts[1]))}}}"
            : "{" + RepeatBound.Format(RepeatBound.Parse(parts[0])) + "}";
    }

    /// A known token expands to its regex; an unknown token passes through as its own
    /// escaped `{token}` text.
    private static string Expand(string id, string? arg)
    {
        // An unknown token is rebuilt from its trimmed ID, so "{ foo }" matches the literal text
        // "{foo}".
        return id switch
        {
            "digits" => @"\d" + Quantifier(arg, "+"),
            "letters" => "[A-Za-z]" + Quantifier(arg, "+"),
            "letter" => "[A-Za-z]",
            "separator" => "[ -]?",
            // The argument characters form a character class.
            "oneOf" => string.IsNullOrEmpty(arg) ? "" : "[" + Regex.Replace(arg, @"[\]\\^-]", @"\$&") + "]",
            // One to three characters unless bounded
            "any" => "." + Quantifier(arg, "{1,3}"),
            // One maximal word of [\w+-] characters and dots
            "word" => @"[\w+-]+(?:\.[\w+-]+)*",
            _ => EscapeRegex(TokenText(id, arg))
        };
    }

    private abstract record Segment
    {
        public sealed record Text(string Value) : Segment;

        public sealed record Token(string Id, string? Arg) : Segment;
    }
}
