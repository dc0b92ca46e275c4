/*
 * Assigns redaction decisions to groups and builds the name and address terms those groups rest
 * on. Of picks a group id and type from a decision's origin, criterion, text and linked name
 * group, while ChipKey, OfTerm and OfPattern read the same quoted-term versus pattern criterion
 * forms. Names turns staged name suggestions and their variants into person terms, then derives
 * address terms from staged unmatched suggestions by trimming those name texts from their ends.
 * WithKnown merges fresh terms into known ones, re-filing a fresh person group under the single
 * known group whose persons it shares.
 */
using System.Text.RegularExpressions;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Redaction;

internal static class DecisionGroups
{
    /// <summary>
    /// Criteria missing from this map fall back to DecisionGroupType.Pattern in Of.
    /// </summary>
    private static readonly Dictionary<string, DecisionGroupType> PatternKind =
        new(StringComparer.Ordinal)
        { ["email"] = DecisionGroupType.Email, ["phone"] = DecisionGroupType.Phone,
          ["date"] = DecisionGroupType.Date };

    public static string PatternOf(NameGroupRefType type)
    {
        // Organization maps to "addresses"; every other type maps to "people".
        return type == NameGroupRefType.Organization ? "addresses" : "people";
    }

    public static bool OfPattern(string criterion, NameGroupRefType? named, string patternId)
    {
        // The pattern id is expanded by SuggestCoverage.Unalias, and it matches when the criterion
        // equals one of the ids or the named group's pattern does, e.g. an Organization group
        // matches when "addresses" is among them.
        return SuggestCoverage.Unalias([patternId])
            .Any(id => criterion == id || (named is {} type && PatternOf(type) == id));
    }

    public static bool OfTerm(string criterion, IEnumerable<string> covers, string term)
    {
        // A term criterion is the term wrapped in double quotes, so term acme matches criterion
        // "acme" with its quotes.
        return criterion == "\"" + term + "\"" ||
               covers.Contains("\"" + term + "\"", StringComparer.Ordinal);
    }

    public static string ChipKey(string criterion)
    {
        // A quoted "acme" gives "t:acme" and email gives "p:email"; a single quote character is
        // shorter than two, so it takes the "p:" form.
        return criterion is not null && criterion.Length >= 2 &&
               criterion[0] == '"' && criterion[^1] == '"'
            ? "t:" + criterion[1..^1]
            : "p:" + criterion;
    }

    public static (string GroupId, DecisionGroupType Type) Of(
        string origin, string criterion, string? text, NameGroupRef? group)
    {
        // Manual or criterion-less decisions become a selection when they carry text and a box
        // otherwise; a linked group is considered only after this check.
        if (origin == "manual" || string.IsNullOrEmpty(criterion))
            return !string.IsNullOrEmpty(text)
                ? ("selection", DecisionGroupType.Selection)
                : ("box", DecisionGroupType.Box);
        // A linked name group wins over the criterion's form.
        if (group is not null)
            return (group.Key,
                group.Type == NameGroupRefType.Person ? DecisionGroupType.Person : DecisionGroupType.Organization);
        if (criterion is not null && criterion.Length >= 2 &&
            criterion[0] == '"' && criterion[^1] == '"')
            return ("term:" + criterion[1..^1], DecisionGroupType.Term);
        // Pattern groups are split by the hit text's key, so each distinct matched text gets its
        // own group, e.g. "pattern:email:" plus the key, typed Email.
        return ("pattern:" + criterion + ":" + HitText.Key(text ?? ""),
            PatternKind.GetValueOrDefault(criterion, DecisionGroupType.Pattern));
    }

    // Staged name terms, followed by the addresses found among unmatched staged suggestions.
    public static IReadOnlyList<NameTerm> Names(SuggestResult result)
    {
        // Every staged suggestion and each of its variants becomes a Person term keyed by "name:"
        // plus the key of the group name.
        var linked = result.Grouping.Groups
            .Where(g => g.Category == SuggestionCategory.Name)
            .SelectMany(g => g.Suggestions.Where(s => s.Staged)
                .Select(s => new[] { s.Text }.Concat(s.Variants))
                .SelectMany(texts => texts.Select(text => new NameTerm(text,
                    new NameGroupRef
                    { Key = "name:" + HitText.Key(g.Name), Type = NameGroupRefType.Person, Label = g.Label }))))
            .ToList();
        // These name texts are trimmed from address candidates in Addresses.
        var knownTexts = linked.Select(n => n.Text).ToList();
        var unlinked = result.Grouping.Groups
            .Where(g => g.Category == SuggestionCategory.Unmatched)
            .SelectMany(g => g.Suggestions.Where(s => s.Staged)
                .Select(s => (IReadOnlyList<string>)[s.Text, .. s.Variants])
                .SelectMany(texts => Addresses(texts, knownTexts)));
        var all = new List<NameTerm>();
        all.AddRange(linked);
        all.AddRange(unlinked);
        return all;
    }

    // Address-like text: a plain word, plus a digit or at least two comma-separated parts with plain words.
    internal static bool AddressShaped(string text)
    {
        // The first check treats commas and semicolons as spaces; "Main St, Springfield" has no
        // digit but two parts with plain words, so it passes, while "12 B" fails for lack of any
        // plain word.
        return AddressParts(text.Replace(',', ' ').Replace(';', ' ')) &&
               (text.Any(char.IsAsciiDigit) ||
                text.Split(',', ';').Count(part => AddressParts(part.Trim())) >= 2);
    }

    // True when some whitespace-separated word is a plain word.
    private static bool AddressParts(string a)
    {
        // WordsOnly is anchored, so a word such as "St2" does not count.
        return PartBreak.Split(a).Any(WordsOnly.IsMatch);
    }

    private static readonly Regex PartBreak = new(@"\s+", RegexOptions.CultureInvariant);

    // Two or more letters, optionally ending in a period.
    private static readonly Regex WordsOnly = new(@"^\p{L}{2,}\.?$", RegexOptions.CultureInvariant);

    private static string? Trimmed(string a, IReadOnlyList<string> knownTexts)
    {
        // Longer names come first so they are removed before a shorter name they contain.
        var known = knownTexts.OrderByDescending(p => p.Length).ToList();
        var text = a;
        var progress = true;
        // Passes repeat until nothing changes, so several names stacked at either end are all
        // removed.
        while (progress)
        {
            progress = false;
            foreach (var term in known)
            {
                var re = QueryCompiler.TermRegex(term, true, false);
                // Strips the term at the start followed by separators, then at the end preceded by
                // separators, ignoring case; "Jane Doe, 5 High St" with known "Jane Doe" becomes
                // "5 High St", and a name in the middle stays.
                var trimmed = Regex.Replace(
                    Regex.Replace(text, @"^(?:" + re + @")[\s,;:]+", "",
                        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant),
                    @"[\s,;:]+(?:" + re + @")$", "",
                    RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
                if (trimmed != text) { text = trimmed; progress = true; }
            }
        }
        // Returns null when the remainder is not address-shaped.
        return AddressShaped(text) ? text : null;
    }

    public static IReadOnlyList<NameTerm> WithKnown(
        IReadOnlyList<NameTerm> known, IReadOnlyList<NameTerm> fresh)
    {
        // Fresh terms whose exact text is already known are dropped.
        var knownTexts = known.Select(n => n.Text).ToHashSet(StringComparer.Ordinal);
        var extra = fresh.Where(n => !knownTexts.Contains(n.Text)).ToList();
        var persons = EntityResolver.PersonsOf(
            known.Where(n => n.Group.Type == NameGroupRefType.Person).Select(n => n.Text)
                .Concat(extra.Where(n => n.Group.Type == NameGroupRefType.Person).Select(n => n.Text)));
        var laterGroup = new Dictionary<string, NameGroupRef>(StringComparer.Ordinal);
        foreach (var term in extra.Where(n =>
                     n.Group.Type == NameGroupRefType.Person).Select(n => n.Group.Key).Distinct(StringComparer.Ordinal))
        {
            // Collects the persons of every fresh term in this group.
            var personal = extra.Where(n => n.Group.Key == term)
                .SelectMany(n => persons[n.Text]).ToHashSet(StringComparer.Ordinal);
            var groups = known.Where(n =>
                    n.Group.Type == NameGroupRefType.Person && persons[n.Text].Overlaps(personal))
                .Select(n => n.Group).DistinctBy(g => g.Key, StringComparer.Ordinal).ToList();
            // With zero or several overlapping known groups the fresh group is left as it is.
            if (groups.Count == 1) laterGroup[term] = groups[0];
        }
        // A fresh name group is re-filed under the single known name group sharing its persons.
        var all = new List<NameTerm>();
        all.AddRange(known);
        all.AddRange(extra.Select(n => n with
        {
            Group = laterGroup.GetValueOrDefault(n.Group.Key) ?? n.Group
        }));
        return all;
    }

    // The first text trimmed of known names; its variants are kept only when nothing was trimmed.
    private static IEnumerable<NameTerm> Addresses(
        IReadOnlyList<string> texts, IReadOnlyList<string> knownTexts)
    {
        // Only the first text, the suggestion itself, is trimmed.
        var address = Trimmed(texts[0], knownTexts);
        if (address is null) return [];
        var group = new NameGroupRef
        {
            Key = "address:" + HitText.Key(address),
            Type = NameGroupRefType.Organization,
            Label = address
        };
        // When trimming changed the text, only the trimmed address is returned and the variants
        // are dropped.
        return address != texts[0]
            ? new[] { new NameTerm(address, group) }
            : texts.Select(t => new NameTerm(t, group));
    }
}
