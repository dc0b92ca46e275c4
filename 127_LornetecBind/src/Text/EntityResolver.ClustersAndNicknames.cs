/*
 * Groups repeated multi-token name mentions into numbered pairwise clusters and then links
 * clusters that a nickname or "née" form ties together on the same page. BuildPairwiseClusters
 * keys each usable mention by its key tokens, keeps names seen at least twice, and returns both
 * the cluster list and a map from each name form to its cluster. ReconcileNicknames takes that
 * list and map, inspects adjacent mentions on one page, and records cluster merges or anchor and
 * text bindings in a NicknameReconciliation. The remaining helpers do token-run matching and check
 * for qualifier words in the raw page text.
 */
using System.Text.RegularExpressions;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

public static partial class EntityResolver
{
    private static (List<PairwiseCluster> PairwiseClusters, Dictionary<string, PairwiseCluster> Exemplars) BuildPairwiseClusters(
        IReadOnlyList<SuggestPage> pages, List<Mention> mentions, NicknamePolicy nickPolicy)
    {
        // The third tuple item receives the index of the first mention with this key and is never
        // changed afterwards, so ordering by it gives first-appearance order.
        var corroborationByName = new Dictionary<string, (string[] Tokens, int Corroborators, int QualifiedCorroborators)>(StringComparer.Ordinal);

        for (var i = 0; i < mentions.Count; i++)
        {
            if (EndsWithFirmOrQualifier(pages[mentions[i].PageIndex()].Page.Text, mentions[i].Toks()))
            {
                continue;
            }

            var tokens = KeyTokens(mentions[i].Toks(), nickPolicy);
            var key = string.Join(' ', tokens);

            // Keys of fewer than two tokens are never counted, so single-word names never form
            // clusters here.
            if (tokens.Length < 2)
            {
                continue;
            }

            var (_, corroborators, qualifiedCorroborators) = corroborationByName.GetValueOrDefault(key, (tokens, 0, i));

            corroborationByName[key] = (tokens, corroborators + 1, qualifiedCorroborators);
        }

        // Only names seen at least twice survive. Example: "ann lee" at mentions 3 and 7 and "bo
        // ward" at 1 and 9 gives the order bo ward, ann lee.
        var rankedNames = corroborationByName.Where(static entry => entry.Value.Corroborators >= 2).OrderBy(static entry => entry.Value.QualifiedCorroborators).ToList();
        List<PairwiseCluster> pairwiseClusters = [];
        Dictionary<string, PairwiseCluster> exemplarByForm = new(StringComparer.Ordinal);

        foreach (var (form, (tokens, corroborators, _)) in rankedNames)
        {
            // The count includes the name itself when its own tokens cover it. Any other count
            // means another ranked name's token set can also assemble these tokens, and such a
            // name seeds its own cluster in this first pass.
            if (rankedNames.Where(name => CanSegment(tokens, name.Value.Tokens.ToHashSet())).Count() != 1)
            {
                PairwiseCluster cluster = new($"p{pairwiseClusters.Count + 1}", tokens, corroborators);
                pairwiseClusters.Add(cluster);
                exemplarByForm[form] = cluster;
            }
        }

        // Each name left over joins the first existing cluster whose tokens appear as a shorter
        // contiguous run inside it, for example "mary jones" inside "dr mary jones". Otherwise a
        // new cluster is created and numbered after the current list length.
        foreach (var (form, (tokens, corroborators, _)) in rankedNames.Where(name => !exemplarByForm.ContainsKey(name.Key)))
        {
            PairwiseCluster cluster = pairwiseClusters.FirstOrDefault(candidate => RemoveRun(tokens, candidate.Tokens) is not null) ?? NICfzqpGIMO(new PairwiseCluster($"p{pairwiseClusters.Count + 1}", tokens, corroborators));

            exemplarByForm[form] = cluster;
        }

        return (pairwiseClusters, exemplarByForm);
    }

    /// <summary>
    /// Dynamic programming over prefixes: each slot holds the fewest candidate pieces covering
    /// query[0..end], or zero if that prefix cannot be covered. Example: ["ann","lee"] against
    /// {"ann","lee"} gives slot1=1 and slot2=2, so the result is true.
    /// </summary>
    private static bool CanSegment(string[] query, HashSet<string> candidate)
    {
        var matchedQualifiers = new int[query.Length + 1];

        for (var end = 1; end <= query.Length; ++end)
        {
            for (var start = 0; start < end; ++start)
            {
                // A piece that starts after position zero may only extend a prefix that is already
                // covered.
                if (start > 0 && matchedQualifiers[start] <= 0 || !candidate.Contains(string.Join(' ', query[start..end])))
                {
                    continue;
                }

                if (matchedQualifiers[end] == 0 || matchedQualifiers[start] + 1 < matchedQualifiers[end])
                {
                    matchedQualifiers[end] = matchedQualifiers[start] + 1;
                }
            }
        }

        // Requires full coverage using at least two pieces, so a single piece that matches the
        // whole query does not count.
        return matchedQualifiers[query.Length] >= 2;
    }

    /// <summary>
    /// Returns the query with the first contiguous occurrence of candidate cut out, or null if
    /// candidate is not strictly shorter or does not occur.
    /// </summary>
    private static string[]? RemoveRun(string[] query, string[] candidate)
    {
        if (candidate.Length >= query.Length)
        {
            return null;
        }

        for (var start = 0; start + candidate.Length <= query.Length; ++start)
        {
            if (!query.AsSpan(start, candidate.Length).SequenceEqual(candidate))
            {
                continue;
            }

            var resolved = new string[query[..start].Length + query[(start + candidate.Length)..].Length];
            var offset = 0;
            query[..start].CopyTo(resolved.AsSpan(offset, query[..start].Length));
            offset += query[..start].Length;
            query[(start + candidate.Length)..].CopyTo(resolved.AsSpan(offset, query[(start + candidate.Length)..].Length));
            offset += query[(start + candidate.Length)..].Length;
            return resolved;
        }

        return null;
    }

    private static bool EndsWithFirmOrQualifier(string text, List<Tok> parties)
    {
        if (parties[^1].Kind == EntityKind.Firm)
        {
            return true;
        }

        return IsFollowedByQualifier(text, parties[^1].End);
    }

    /// <summary>
    /// Skips spaces and tabs, takes the following run of letters and dots, and strips trailing dots
    /// before testing it. For example, "Smith Jr." tests "Jr". An empty run gives false.
    /// </summary>
    private static bool IsFollowedByQualifier(string text, int start)
    {
        int i;

        for (i = start; i < text.Length && text[i] is '\t' or ' '; ++i)
        {
        }

        int k;

        for (k = i; k < text.Length && (char.IsLetter(text[k]) || text[k] is '.'); k++)
        {
        }

        return k > i && SuggestionGrouper.QualifierPattern.IsMatch(text[i..k].TrimEnd('.'));
    }

    private static int CountOrganisations(List<Tok> toks)
    {
        return toks.Count(static t => t.Kind is EntityKind.Firm or EntityKind.GovernmentEntity);
    }

    /// <summary>
    /// Greedy in-order match: true when the query tokens appear in candidate in the same order,
    /// with gaps allowed. An empty query is always true.
    /// </summary>
    private static bool IsSubsequence(string[] query, string[] candidate)
    {
        var i = 0;

        foreach (var t in candidate)
        {
            if (i < query.Length && query[i] == t)
            {
                ++i;
            }
        }

        return i == query.Length;
    }

    private static string PersonKey(IEnumerable<Tok> toks)
    {
        return string.Join(' ', toks.Where(IsNameToken).Select(static t => t.Fold));
    }

    /// <summary>
    /// Enumerable.First throws if no token passes IsNameToken.
    /// </summary>
    private static (int Start, int End) AnchorOf(int bi, List<Tok> toks)
    {
        return (bi, toks.First(IsNameToken).Start);
    }

    private static bool IsQualifiedPersonRun(string text, List<Tok> toks)
    {
        // Needs at least one Person token and a qualifier word after every token of the run.
        return toks.Any(static t => t.Kind == EntityKind.Person) && toks.All(t => IsFollowedByQualifier(text, t.End));
    }

    private static (List<Tok> NicknameToks, bool Bracketed)? MatchNickname(string pageText, List<Tok> earlierToks, List<Tok> laterToks)
    {
        // Overlapping or out-of-order mentions cannot form an earlier-name/nickname pair.
        if (laterToks[0].Start < earlierToks[^1].End)
        {
            return null;
        }

        // A leading née marker is only stripped when something follows it, so the nickname tokens
        // are never empty.
        var neePrefix = laterToks.Count > 1 && NeePrefix.IsMatch(laterToks[0].Fold);

        var nicknameToks = neePrefix ? laterToks[1..] : laterToks;

        var tail = NicknameGap.Match(pageText[earlierToks[^1].End..laterToks[0].Start]);

        if (!tail.Success || !NicknameEnd.IsMatch(pageText[nicknameToks[^1].End..]) || !IsQualifiedPersonRun(pageText, earlierToks) || !IsQualifiedPersonRun(pageText, nicknameToks))
        {
            return null;
        }

        // Bracketed is true when the gap's first group matched or the née marker was present.
        return (nicknameToks, neePrefix || tail.Groups[1].Success);
    }

    private static NicknameReconciliation ReconcileNicknames(
        IReadOnlyList<SuggestPage> pages,
        List<Mention> mentions,
        List<PairwiseCluster> clusters,
        Dictionary<string, PairwiseCluster> exemplars)
    {
        NicknameReconciliation reconciliation = new([], [], []);

        // Only consecutive mentions are compared, so a nickname must come straight after its full
        // name in mention order.
        for (var i = 1; i < mentions.Count; ++i)
        {
            var earlier = mentions[i - 1];
            var later = mentions[i];

            if (earlier.PageIndex() != later.PageIndex())
            {
                continue;
            }

            var nickname = MatchNickname(pages[later.PageIndex()].Page.Text, earlier.Toks(), later.Toks());

            if (nickname is not { } resolvedNickname)
            {
                continue;
            }

            var earlierKey = PersonKey(earlier.Toks());
            var laterKey = PersonKey(resolvedNickname.NicknameToks);

            var earlierCluster = exemplars.GetValueOrDefault(earlierKey);
            var laterCluster = exemplars.GetValueOrDefault(laterKey);

            if (earlierCluster is not null && laterCluster is not null)
            {
                var earlierRoot = reconciliation.Root(earlierCluster);
                var laterRoot = reconciliation.Root(laterCluster);
                // Merging roots rather than the clusters themselves keeps the parent links
                // acyclic. The root listed earlier in clusters stays the parent.
                var (parent, child) = clusters.IndexOf(earlierRoot) < clusters.IndexOf(laterRoot) ? (earlierRoot, laterRoot) : (laterRoot, earlierRoot);

                if (parent != child)
                {
                    reconciliation.Parents()[child.Id()] = parent;
                }

                continue;
            }

            var cluster = earlierCluster ?? laterCluster;

            if (cluster is not null)
            {
                // The side without a cluster is the one bound. If the earlier name is known, the
                // nickname tokens are bound, and otherwise the earlier tokens are.
                var referenceToks = earlierCluster is not null ? resolvedNickname.NicknameToks : earlier.Toks();

                reconciliation.ByAnchor[AnchorOf(later.PageIndex(), referenceToks)] = cluster;

                if (!resolvedNickname.Bracketed)
                {
                    var textKey = PersonKey(referenceToks);
                    // When a second, different cluster claims the same text key, the key is set to
                    // null. Once it is null it stays null, because null never equals a cluster.
                    reconciliation.ByText[textKey] = reconciliation.ByText.TryGetValue(textKey, out var existing) && existing != cluster ? null : cluster;
                }
            }
        }

        return reconciliation;
    }

    private sealed partial record Tok(int Start, int End, string Fold, EntityKind Kind, bool SoftBefore, bool Lower);
}
