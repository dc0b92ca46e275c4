using System.Collections.Generic;
using System.Linq;
using System.Text;
using Lornetec.ComparisonData.Reporting.Model;

#nullable enable

namespace Lornetec.ComparisonData.Reporting.Rows
{
    /// <summary>Comment text for Combined Changes' side-by-side departures column.</summary>
    public sealed class CombinedDeparturesCommentCatalogue
    {
        /// <summary>Catalogue with no comments.</summary>
        public static readonly CombinedDeparturesCommentCatalogue Empty = new(new List<CombinedDeparturesCommentDto>());

        /// <summary>
        /// Never handed out directly; All returns a copy so callers cannot reorder the catalogue.
        /// </summary>
        private readonly List<CombinedDeparturesCommentDto> _comments;

        private CombinedDeparturesCommentCatalogue(List<CombinedDeparturesCommentDto> comments)
        {
            _comments = comments;
        }

        /// <summary>Build the catalogue from already-attached comment details for the comparison.
        /// Empty <paramref name="comparisonContext"/> (or any value other than <c>"inline"</c>) is
        /// treated as side-by-side. Threads appear in first-seen order; within each thread the root
        /// comes first and replies follow in their original order.</summary>
        public static CombinedDeparturesCommentCatalogue Build(
            ReportComparisonData data, TokenGraph graph, string? comparisonContext)
        {
            // Any context other than exactly "inline", including null, selects the side-by-side
            // source.
            var source = comparisonContext == "inline" ? data.CommentDetails.Inline : data.CommentDetails.SideBySide;
            if (source.Count == 0)
            {
                return Empty;
            }

            // Materialise comments under their thread root, walking the source list in order
            // and placing the root ahead of replies.
            var seen = new HashSet<string>();
            var byThread = new Dictionary<string, List<CombinedDeparturesCommentDto>>();
            var threadOrder = new List<string>();
            foreach (var src in source)
            {
                // Comments without an id are dropped, and a repeated id keeps only its first
                // occurrence.
                if (string.IsNullOrEmpty(src.Id) || !seen.Add(src.Id))
                {
                    continue;
                }

                var isRoot = string.IsNullOrEmpty(src.ThreadRootId);
                // Replies are grouped under their root id even when the root itself appears later
                // or not at all.
                var threadId = isRoot ? src.Id : src.ThreadRootId;

                if (!byThread.TryGetValue(threadId, out var slot))
                {
                    slot = byThread[threadId] = new List<CombinedDeparturesCommentDto>();
                    // Thread order follows the first comment seen for the thread, whether root or
                    // reply.
                    threadOrder.Add(threadId);
                }

                var dto = Materialize(src, graph, comparisonContext);
                if (isRoot)
                {
                    // The root goes to the front even if replies arrived first; e.g. reply r1,
                    // root R, reply r2 gives R, r1, r2.
                    slot.Insert(0, dto);
                }
                else
                {
                    slot.Add(dto);
                }
            }

            // Flattens threads in first-seen order, each thread's comments contiguous.
            return new CombinedDeparturesCommentCatalogue(threadOrder.SelectMany(threadId => byThread[threadId]).ToList());
        }

        /// <summary>All extracted comments, in extraction order.</summary>
        public List<CombinedDeparturesCommentDto> All() => new List<CombinedDeparturesCommentDto>(_comments);

        private static CombinedDeparturesCommentDto Materialize(
            ReportCommentDetails src, TokenGraph graph, string? comparisonContext)
        {
            var text = ResolveText(src, graph, comparisonContext);
            return new CombinedDeparturesCommentDto
            {
                Id = src.Id,
                Author = src.Author,
                Date = src.Date,
                Text = text,
                ThreadRootId = src.ThreadRootId,
            };
        }

        /// <summary>Resolve the comment's displayed text: walk the sub-ops in order and emit their
        /// tokens using <see cref="SubOperationSegments.ContentContextBias"/>. Replacement sub-ops
        /// first contribute their original half, joined to the rest with <c> → </c>.</summary>
        private static string ResolveText(
            ReportCommentDetails src, TokenGraph graph, string? comparisonContext)
        {
            var sb = new StringBuilder();
            foreach (var sub in src.SubOperations)
            {
                // A replacement shows its original half before its new text, e.g. "old → new".
                if (sub.Kind == "replacement")
                {
                    var origStart = sb.Length;
                    EmitSubOperationTokens(sb, graph, sub, "original", comparisonContext);
                    // The arrow is added only when the original half produced text, so an empty
                    // original gives no leading arrow.
                    if (sb.Length > origStart)
                    {
                        sb.Append(" → ");
                    }
                }
                EmitSubOperationTokens(
                    sb,
                    graph,
                    sub,
                    SubOperationSegments.ContentContextBias(sub.Kind) ?? "modified",
                    comparisonContext);
            }
            return sb.ToString();
        }

        private static void EmitSubOperationTokens(
            StringBuilder sb,
            TokenGraph graph,
            IOperationLike subOp,
            string naturalBias,
            string? comparisonContext)
        {
            // inline-sub-match comments anchor inside the merged match cell — the comment popover
            // must reflect the merged-match bias regardless of the sub-op's natural bias.
            var subBias = subOp.Kind == "inline-sub-match" ? "modified" : naturalBias;
            // Inline comparisons always lead with the inline bias; side-by-side leads with the
            // sub-op's own bias.
            var leadingContextBias = comparisonContext == "inline" ? "inline" : subBias;
            // Fetches up to 100 tokens, so very long comment text is cut off at that count.
            var tokens = graph.FetchTextValueTokens(subOp.TokenId, leadingContextBias, subBias, 100, true);
            foreach (var token in tokens)
            {
                sb.Append(token.Value);
            }
        }
    }
}
