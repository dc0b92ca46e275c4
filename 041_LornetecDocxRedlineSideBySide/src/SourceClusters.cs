#nullable enable

using Lornetec.Docx.Common;
using Lornetec.Xml;
using System.Text;

namespace Lornetec.Docx.RedlineSideBySide;

/// Paragraph Ids glued together by the revision paragraphs' link lists into union-find clusters.
/// Clusters are the unit of cross-side matching
internal sealed class SourceClusters
{
    private readonly Dictionary<string, string> parents = new Dictionary<string, string>();
    private readonly Dictionary<string, string[]> membersByRoot;

    private SourceClusters(IEnumerable<string[]> links)
    {
        foreach (var link in links)
            foreach (var other in link.Skip(1))
                Union(link[0], other);

        // This grouping must run after every Union, because roots can change while unions are
        // applied. Ids from single-Id lists never reach parents, so Members returns null for them.
        membersByRoot = parents.Keys.GroupBy(Root).ToDictionary<IGrouping<string, string>, string, string[]>(
            g => g.Key,
            g => g.ToArray());
    }

    /// Builds the clusters from the revision paragraphs' link lists (space-separated paragraph Ids)
    public static SourceClusters From(IEnumerable<XElement> revisionParagraphs, XName idsName) =>
        new SourceClusters(revisionParagraphs
            .Select(p => p.Attribute(idsName)?.Value.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .OfType<string[]>()
            .Where(ids => ids.Length > 1));

    /// The root Id of the cluster a paragraph Id belongs to
    public string Root(string id)
    {
        while (parents.TryGetValue(id, out var parent) && parent != id)
            id = parent;

        return id; // unknown ⇒ a one-member cluster
    }

    /// A cluster's members (paragraph Ids), or null for an unknown root
    public string[]? Members(string root) => membersByRoot.GetValueOrDefault(root);

    private void Union(string a, string b)
    {
        parents.TryAdd(a, a);
        parents.TryAdd(b, b);
        var rootA = Root(a);
        var rootB = Root(b);
        // Without this check, a root could be linked to itself, or two already-merged sets could
        // be joined again.
        if (rootA != rootB)
            parents[rootB] = rootA;
    }

    /// The members' texts joined with '\u2029' in source order — the cross-side comparison unit
    public static Joined Join(IEnumerable<string> members, IReadOnlyDictionary<string, (string Text, string Display)> sourceTexts)
    {
        var memberSet = members.ToHashSet();
        var parts = new List<(string ParaId, int Start, int End)>();
        var builder = new StringBuilder();
        // Members come out in the enumeration order of sourceTexts. Ids not found there are left
        // out.
        foreach (var (id, (text, _)) in sourceTexts)
        {
            if (!memberSet.Contains(id))
                continue;

            // The separator sits between members only, so each part's Start skips exactly one
            // character.
            if (builder.Length > 0)
                builder.Append('\u2029');

            parts.Add((id, builder.Length, text.Length));
            builder.Append(text);
        }

        return new Joined(builder.ToString(), parts);
    }

    public sealed record Joined(string Text, IReadOnlyList<(string ParaId, int Start, int End)> Parts)
    {
        /// Maps a [start, end) span of Text back to the member paragraphs it overlaps:
        /// one ranged span per paragraph; an empty span yields only its first match
        public IEnumerable<ProjectedSpan> Split(ProjectedSpan span)
        {
            foreach (var (paraId, start, length) in Parts)
            {
                var end = start + length;
                // Spans that only touch a paragraph are dropped unless the span itself is empty.
                // An empty span lying on the boundary between two parts matches the earlier one.
                if (Math.Max(span.Start, start) is var overlapStart
                    && Math.Min(span.End, end) is var overlapEnd
                    && overlapStart <= overlapEnd
                    && (overlapStart != overlapEnd || span.Start == span.End))
                {
                    // Start and End are made relative to the paragraph.
                    yield return span with
                    {
                        ParaId = paraId,
                        Start = overlapStart - start,
                        End = overlapEnd - start,
                        Text = Text[overlapStart..overlapEnd],
                    };

                    if (span.Start == span.End)
                        yield break;
                }
            }
        }
    }
}
