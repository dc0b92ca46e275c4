using System.Text.RegularExpressions;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>
/// Groups run <see cref="Runs.Occurrence"/>s into the suggestion groups the browser
/// renders.
///
/// <para><b>Two independent sets are passed in.</b> <paramref name="coveredBy"/> is
/// the assessment (see <see cref="SuggestCoverage"/>): a string resolved against it
/// is a known ALIAS and carries that alias on its suggestion. <paramref name="hide"/>
/// is what the operator has deleted: a hidden string is left out of the grouping
/// entirely and reported back in the hidden list.</para>
/// </summary>
public static class SuggestionGrouper
{
    /// <summary>Address groups sort by their first enabled variant, then by first appearance.</summary>
    public static SuggestionGrouping Group(
        IEnumerable<Occurrence> occurrences,
        SuggestCoverage coveredBy,
        bool uncoveredOnly,
        IReadOnlySet<string>? hide = null
    )
    {
        var addresses = new List<AddressGroup>();
        var hiddenText = new SortedSet<string>(StringComparer.Ordinal);
        var visible = new List<Occurrence>();
        foreach (var o in occurrences)
        {
            // Hiding matches the raw text before folding. A differently spelled variant of a
            // hidden string still gets grouped.
            if (hide != null && hide.Contains(o.Text))
            {
                hiddenText.Add(o.Text);
                continue;
            }
            visible.Add(o);
        }
        // Occurrences are grouped by their folded form. Each group shows its most frequent raw
        // spelling. It counts as ticked when at least one occurrence carries no Demoted reason.
        var byText = Enumerable.ToList(Enumerable.Select(Enumerable.GroupBy(visible, o => coveredBy.Fold(o.Text)),
            all => new Text(
                MostCommon(Enumerable.Select(all, o => o.Text)),
                all.ToList(),
                all.Any(o => !o.Demoted.HasValue))));
        var usedIds = new HashSet<string>(StringComparer.Ordinal);
        var nextFirstIndex = 0;
        foreach (var sg in byText)
        {
            var (value, all, tickedByRules) = sg;
            nextFirstIndex++;
            // A value the assessment combines with another ticked value is disabled;
            // any other ticked value is enabled. The alias is whatever the
            // assessment resolves this value to: the name it contains OR the
            // addresses of a configured name.
            var combined = tickedByRules && coveredBy.Combines(value,
                Enumerable.Select(Enumerable.Where(byText, t => t.TickedByRules && t.Value != value), t => t.Value));
            var folded = tickedByRules && !combined;
            var aliasText = coveredBy.CoveredBy(value) ?? (coveredBy.Named.Contains(coveredBy.Fold(value)) ? coveredBy.Addresses : null);
            // A skipped value has already taken its index, so FirstIndex values can have gaps. It
            // takes no id, though, so the suffixes of later ids are unaffected.
            if (uncoveredOnly && !string.IsNullOrEmpty(aliasText))
            {
                continue;
            }
            // For a ticked value only its undemoted occurrences are counted. Ticked guarantees at
            // least one of these, so Tally never sees an empty list.
            var (count, documents, example) = Tally(
                (!tickedByRules) ? all : Enumerable.Where(all, o => !o.Demoted.HasValue));
            var variantSource = Enumerable.Distinct(Enumerable.Select(all, o => o.Text), StringComparer.Ordinal);
            var variants = Enumerable.ToList(Enumerable.Where(variantSource, v => v != value));
            // Enabled values get an "s-" id and others get "x-". Two values with the same key,
            // such as "Smith & Co" and "smith co", get "s-smith-co" and "s-smith-co-2".
            var id = UniqueId(usedIds, $"{(folded ? "s" : "x")}-{GroupKey(value)}");
            // Demoted is null only when the value is enabled. An unticked value has every
            // occurrence demoted, so all[0].Demoted always carries a reason there.
            var suggestion = new Suggestion(
                Id: id,
                Text: value,
                Count: count,
                Documents: documents,
                Example: example,
                Alias: string.IsNullOrEmpty(aliasText) ? null : aliasText,
                Demoted: !folded
                    ? (combined ? SuppressionReason.Combined : all[0].Demoted)
                    : null)
            {
                Variants = new z<string>(Enumerable.ToList(variants)),
            };
            // Suggestions are gathered under the address part of their text.
            var addressKey = AddressKey(value);
            // Address keys are matched ignoring case, so "12/Main St" and "main st, Apt 4" share
            // one group.
            var addressGroup = addresses.Find(g => string.Equals(g.Key, addressKey, StringComparison.OrdinalIgnoreCase));
            if (addressGroup == null)
            {
                // Group ids draw from the same usedIds set as suggestion ids, so no group id can
                // equal a suggestion id.
                addresses.Add(addressGroup = new AddressGroup(
                    UniqueId(usedIds, "sg-address-" + GroupKey(addressKey)), addressKey, nextFirstIndex));
            }
            addressGroup.Variants.Add(suggestion);
            // The group takes the reference of its FIRST ENABLED variant.
            if (folded && addressGroup.FirstEnabled == int.MaxValue)
            {
                addressGroup.FirstEnabled = nextFirstIndex;
                addressGroup.Reference = value;
            }
            else if (folded || (addressGroup.FirstEnabled == int.MaxValue))
            {
                // Otherwise the longest text seen so far becomes the reference,
                // except that a disabled variant never replaces an enabled one's.
                if ((value.Length > (addressGroup.Reference?.Length ?? -1)))
                {
                    addressGroup.Reference = value;
                }
            }
        }
        var groups = new List<SuggestionGroup>();
        // A group with no enabled variant keeps FirstEnabled at int.MaxValue, so it sorts after
        // every group that has one. OrderBy is stable, and ThenBy breaks ties by first appearance.
        groups.AddRange(Enumerable.Select(
            Enumerable.ThenBy(
                Enumerable.OrderBy(addresses, g => g.FirstEnabled),
                g => g.FirstIndex),
            g =>
            {
                var id = g.Id;
                var heading = Lornetec.Bind.Types.SuggestionCategory.AddressContained;
                var reference = g.Reference;
                var variantsInOrder = new List<Suggestion>();
                // Staged variants come first. Within each part, longer texts come before shorter
                // ones.
                variantsInOrder.AddRange(Enumerable.ThenByDescending(Enumerable.OrderBy(g.Variants, s => s.Staged ? 0 : 1), s => s.Text.Length));
                return new SuggestionGroup(id, heading, reference, new z<Suggestion>(variantsInOrder));
            }));
        // Hidden strings are reported once each, in ordinal order.
        return new SuggestionGrouping(new z<SuggestionGroup>(groups), new u<string>(Enumerable.ToArray(hiddenText)));
    }

    /// <summary>Most common text among the group (ties → first encountered).</summary>
    private static string MostCommon(IEnumerable<string> texts)
        => Enumerable.First(Enumerable.OrderByDescending(Enumerable.GroupBy(texts, f => f, StringComparer.Ordinal), f => Enumerable.Count(f)))
                    .Key;

    /// <summary>Dedupes a proposed group id against the ids already taken this pass:
    /// the first use keeps its name, every later one takes the next free
    /// <c>-N</c> suffix (<c>-2</c>, <c>-3</c>, …). Mutates <paramref name="used"/>
    /// with the name actually taken.</summary>
    internal static string UniqueId(HashSet<string> used, string proposed)
    {
        var c = proposed;
        var d = 2;
        while (!used.Add(c))
        {
            c = $"{proposed}-{d}";
            d++;
        }

        return c;
    }

    /// <summary>
    /// The address part of a string — the key an address group is gathered under:
    /// a leading <c>n/</c> serial and a trailing <c>,…</c> suffix are stripped.
    /// </summary>
    private static string AddressKey(string a)
        => MentionSuffix.Replace(SerialPrefix.Replace(a, "", 1), "", 1);

    /// <summary>Occurrence count, distinct document count and the snippet to show for the group.</summary>
    private static (int, int, string) Tally(IEnumerable<Occurrence> a)
    {
        var list = a.ToList();
        var distinctDocs = Enumerable.Distinct(Enumerable.Select(list, d => d.Document.DocumentId));
        // Every caller passes at least one occurrence, so list[0] is always present.
        return (list.Count, Enumerable.Count(distinctDocs), list[0].Snippet);
    }

    /// <summary>Group key — lowercase, runs of other characters → <c>-</c>, trimmed.</summary>
    internal static string GroupKey(string a)
        => SeparatorRun.Replace(a.ToLowerInvariant(), "-").Trim('-');

    /// <summary>A leading numeric serial segment (<c>n/</c>).</summary>
    private static readonly Regex SerialPrefix = JsRegex.Create(@"^\d+/", RegexOptions.None);
    /// <summary>A trailing comma suffix up to the end of the line.</summary>
    private static readonly Regex MentionSuffix = JsRegex.Create(@",[^\n\r\u2028\u2029]*\z", RegexOptions.None);
    /// <summary>
    /// The input is lowercased first, so only lowercase letters need listing. "O'Brien &amp; Co."
    /// becomes "o-brien-co". A string with no ASCII letters or digits gives an empty key.
    /// </summary>
    private static readonly Regex SeparatorRun = new Regex(@"[^a-z0-9]+", RegexOptions.CultureInvariant);
    /// <summary>Legal entity words.</summary>
    internal static readonly Regex EntityWords = new Regex(
        @"^(?:LLP|Lawyers|Solicitors|Barristers|Attorneys|Legal|PC|P\.C|LLC|PLLC|Ltd|Limited|Inc|Corp|plc)\z",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
    /// <summary>Personal titles.</summary>
    internal static readonly Regex PersonTitles = new Regex(
        @"^(?:Mr|Mrs|Ms|Miss|Dr|Prof|Professor|Sir|Dame|Rev|Reverend|Hon|Honourable|Lady|Lord)\z",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    private sealed class AddressGroup
    {
        public AddressGroup(string id, string key, int firstIndex)
        {
            Id = id;
            Key = key;
            FirstIndex = firstIndex;
        }

        public string Id { get; }
        public string Key { get; }
        public List<Suggestion> Variants { get; } = new List<Suggestion>();
        public string? Reference { get; set; }
        public int FirstIndex { get; }
        /// <summary>
        /// int.MaxValue marks a group that has no enabled variant yet.
        /// </summary>
        public int FirstEnabled { get; set; } = int.MaxValue;
    }

    private sealed record Text(string Value, List<Occurrence> All, bool TickedByRules);
}
