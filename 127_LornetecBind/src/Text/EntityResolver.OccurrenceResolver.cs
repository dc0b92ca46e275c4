/*
 * Turns the emitted occurrences into person suggestion groups, plus one mention record per
 * occurrence that is kept. Resolve settles pending work first, orders the entries by page and
 * emission position, and drops hidden triggers. It then groups the entries by trigger and, inside
 * each trigger, by covered path. Each path becomes a variant whose reason comes from
 * FirstBindingVerdict, and a null reason marks that variant as pending. Groups that hold pending
 * paths sort ahead of fully suppressed ones.
 */
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

public static partial class EntityResolver
{
    private sealed partial class OccurrenceResolver
    {
        /// <summary>
        /// Groups the collected occurrences by trigger and by path into suggestion groups, and
        /// records each occurrence as a mention of its group.
        /// </summary>
        public (List<SuggestionGroup> Groups, List<ResolvedMention> Mentions, List<string> HiddenTriggers)
            Resolve(SuggestCoverage coverage, bool hideCoveredGroups, IReadOnlySet<string> hide)
        {
            // An occurrence whose text the coverage covers is keyed by the covering value, so
            // differently worded occurrences under one cover share a path.
            string PathOf(Occurrence occurrence) => coverage.CoveredBy(occurrence.Text) ?? occurrence.Text;

            ResolvePending();
            // Sorting by Rank makes rows, and the groups built from them, follow page order and
            // then emission order.
            var entries = Emitted
                .Select((e, n) => (Order: Rank(e.Item1, n), Trigger: e.Item2, Defined: e.Item3,
                                   Covered: coverage.CoveredBy(e.Item1.Occurrence.Text) != null,
                                   Verdict: e.Item1.Verdict, Occurrence: e.Item1.Occurrence))
                .OrderBy(r => r.Order)
                .ToList();
            // A hidden trigger is listed once per entry it had, so duplicates are kept.
            var hiddenTriggers = entries.Where(r => hide.Contains(r.Trigger)).Select(r => r.Trigger).ToList();
            entries.RemoveAll(r => hide.Contains(r.Trigger));
            var ids = new HashSet<string>(StringComparer.Ordinal);

            var groups = new List<(int Rank, int Order, SuggestionGroup Group)>();
            var mentions = new List<ResolvedMention>();

            foreach (var byTrigger in entries.GroupBy(r => r.Trigger, StringComparer.Ordinal))
            {
                var rows = byTrigger.ToList();
                // A firm trigger always stands alone; otherwise the trigger's defined occurrences decide.
                var status = byTrigger.Key.StartsWith("firm:", StringComparison.Ordinal)
                    ? SuppressionReason.StandAloneTrigger
                    : FirstBindingVerdict(rows.Where(r => r.Defined).Select(r => r.Verdict));

                var variants = new List<Suggestion>();
                var pending = new HashSet<string>(StringComparer.Ordinal);
                foreach (var byPath in rows.GroupBy(r => PathOf(r.Occurrence), StringComparer.Ordinal))
                {
                    // A path with no defined occurrence inherits the trigger-wide status;
                    // otherwise its own verdicts decide, and null leaves the path pending.
                    var reason = byPath.All(r => !r.Defined)
                        ? status
                        : FirstBindingVerdict(byPath.Select(r => r.Verdict));
                    if (reason == null) pending.Add(byPath.Key);

                    var phrases = byPath.Select(r => r.Occurrence.Text).ToList();
                    // The most frequent phrase becomes the variant form. On a tie the phrase seen
                    // first wins, because GroupBy keeps first-appearance order and the sort is
                    // stable.
                    var forms = phrases.GroupBy(f => f, StringComparer.Ordinal)
                                       .OrderByDescending(g => g.Count()).First().Key;
                    var identity = coverage.CoveredBy(forms)
                        ?? (coverage.Named.Contains(byPath.Key) ? coverage.Names : null);
                    // A skipped covered variant still has its rows added to the mention list
                    // below.
                    if (hideCoveredGroups && !string.IsNullOrEmpty(identity)) continue;

                    // Ids are prefixed "s" for pending variants and "x" for suppressed ones, and
                    // the shared ids set keeps every id distinct across all groups.
                    variants.Add(new(
                        SuggestionGrouper.UniqueId(ids, (reason == null ? "s" : "x") + "-" + SuggestionGrouper.GroupKey(forms)),
                        forms, phrases.Count,
                        byPath.Select(r => r.Occurrence.Snippet).Distinct().Count(),
                        byPath.First().Occurrence.Snippet, string.IsNullOrEmpty(identity) ? null : identity, reason)
                    {
                        Variants = [.. phrases.Distinct(StringComparer.Ordinal).Where(v => v != forms)]
                    });
                }
                // A trigger whose variants were all skipped yields neither a group nor any
                // mentions.
                if (variants.Count == 0) continue;

                // Prefer a surname (complete) over a bare title ("Sir") when grouping by person.
                var label = byTrigger.Key.StartsWith("surname:", StringComparison.Ordinal)
                    ? CompleteLabel(rows.Select(r => r.Occurrence.Text))
                    : Mode(rows.Select(r => r.Occurrence.Text));

                var person = SuggestionGrouper.UniqueId(ids, "sg-person-" + SuggestionGrouper.GroupKey(label));
                // The rank is the order of the earliest row on a pending path, or int.MaxValue
                // when no path is pending, so groups with pending work sort first.
                groups.Add((
                    pending.Count > 0 ? rows.First(r => pending.Contains(PathOf(r.Occurrence))).Order : int.MaxValue, rows[0].Order,
                    new SuggestionGroup(person, SuggestionCategory.Person, GroupForm(label), [.. variants.OrderBy(v => v.Offset).ThenByDescending(v => v.Occurrences)])
                    {
                        Name = label
                    }));
                // Only a trigger without a colon, unlike the "firm:" and "surname:" ones, is
                // passed on as the entity name.
                var entity = byTrigger.Key.Contains(':', StringComparison.Ordinal) ? null : byTrigger.Key;
                mentions.AddRange(rows.Select(r => new ResolvedMention(
                    r.Occurrence, person, entity, r.Covered, pending.Contains(PathOf(r.Occurrence)))));
            }
            var byGroup = groups.OrderBy(g => g.Rank).ThenBy(g => g.Order).Select(g => g.Group).ToList();
            return (byGroup, mentions, hiddenTriggers);
        }

        /// <summary>
        /// Page 2 at index 5 ranks 2000005: the page index dominates, and the emission index orders
        /// entries within a page.
        /// </summary>
        private static int Rank(Mention entity, int index) => entity.PageIndex() * 1000000 + index;

        /// <summary>
        /// Returns null when there are no verdicts or when any verdict has Enduring equal to false.
        /// Otherwise it returns the most common reason, with ties going to the lowest reason; for
        /// example, reasons A, A, B give A.
        /// </summary>
        private static SuppressionReason? FirstBindingVerdict(IEnumerable<RuleVerdict> verdicts)
        {
            var list = verdicts.ToList();
            if (list.Count == 0) return null;
            return list.Any(v => v.Enduring == false)
                ? null
                : list.GroupBy(v => v.Reason)
                      .OrderByDescending(g => g.Count()).ThenBy(g => g.Key).First().Key;
        }

        /// <summary>
        /// The most frequent label wins; ties prefer a label with a space, then more capitals, then
        /// greater length, then the one seen earliest. For example, "Smith" and "John Smith" seen
        /// twice each yield "John Smith".
        /// </summary>
        static string Mode(IEnumerable<string> labels) => labels
            .Select((s, n) => (Label: s, Index: n))
            .GroupBy(x => x.Label, StringComparer.Ordinal)
            .OrderByDescending(g => g.Count())
            .ThenByDescending(g => g.Key.Contains(' ', StringComparison.Ordinal))
            .ThenByDescending(g => g.Key.Count(char.IsUpper))
            .ThenByDescending(g => g.Key.Length)
            .ThenBy(g => g.First().Index)
            .First().Key;

        /// <summary>
        /// Trailing periods and commas are trimmed, so "Sir," reaches NameTokens as "Sir".
        /// </summary>
        static List<NameToken> Surnames(string[] words) => NameTokens(
            words.Select(s => s.TrimEnd('.', ',')));

        static string GroupForm(string label)
        {
            var words = label.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var tokens = Surnames(words);
            // A word is dropped only when its matching token passes IsNameToken; words beyond the
            // returned tokens are kept.
            var form = string.Join(' ', words.Where((w, n) => n >= tokens.Count || !IsNameToken(tokens[n])));
            // A label made only of dropped words is returned whole.
            return form.Length > 0 ? form : label;
        }

        static int GivenNames(string text) => Surnames(text.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Count(IsNameToken);

        // Readings that carry a given name win over bare ones; among them, the most frequent.
        static string CompleteLabel(IEnumerable<string> labels)
        {
            // Labels are trimmed so that padded readings count together. When no reading has a
            // given name, all readings compete, and ties go to the reading seen first.
            var trimmed = labels.Select(s => s.Trim()).ToList();
            var complete = trimmed.Where(s => GivenNames(s) > 0).ToList();
            return (complete.Count > 0 ? complete : trimmed)
                .GroupBy(s => s, StringComparer.Ordinal)
                .OrderByDescending(g => g.Count())
                .First().Key;
        }
    }
}
