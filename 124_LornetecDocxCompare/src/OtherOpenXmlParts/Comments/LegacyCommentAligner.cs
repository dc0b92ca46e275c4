/*
 * Gives comments that lack a durable id, or whose id has no twin on the other side, a durable id
 * shared with a matching comment on the opposite side. AlignComments collects these comments, and
 * ComputeAlignedCommentIds groups them by overlapping comment ranges in the revision document.
 * AlignIds matches left against right by text within each group, and ReplaceDurableId writes the
 * shared id into both collections. Every grouped comment must have a commentReference in the
 * revision document under the same comment id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Comments;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts.Comments
{
    /// <summary>
    /// Aligns durable ids of comments on the left and right sides with their counterparts.
    /// </summary>
    internal static class LegacyCommentAligner
    {
        public static void AlignComments(
            CommentCollection leftComments,
            CommentCollection rightComments,
            DocxDocument revisionDocument
        )
        {
            // When every comment on both sides already has a durable id, nothing is aligned, even
            // if those ids differ between sides.
            if (!HasCommentsWithoutDurableId(leftComments) && !HasCommentsWithoutDurableId(rightComments))
                return;

            // first find comments that are already aligned (i.e. they have the same durable id)
            IEnumerable<DurableId> leftIds = leftComments.Select(cmt => cmt.DurableId).WhereNotNull();
            IEnumerable<DurableId> rightIds = rightComments.Select(cmt => cmt.DurableId).WhereNotNull();
            HashSet<DurableId> alignedIds = leftIds.Intersect(rightIds).ToHashSet();
            // Keeps comments with no durable id or with one the other side lacks. ToDictionary
            // throws if two comments share a CommentId.
            Dictionary<CommentId, Comment> leftCommentsWithoutId = leftComments
                .Where(cmt => cmt.DurableId == null || !alignedIds.Contains(cmt.DurableId))
                .ToDictionary(cmt => cmt.CommentId);
            Dictionary<CommentId, Comment> rightCommentsWithoutId = rightComments
                .Where(cmt => cmt.DurableId == null || !alignedIds.Contains(cmt.DurableId))
                .ToDictionary(cmt => cmt.CommentId);

            // The per-group maps are merged with ToDictionary, which throws if one CommentId were
            // assigned twice across groups.
            foreach ((CommentId commentId, DurableId durableId) in ComputeAlignedCommentIds(
                         leftCommentsWithoutId, rightCommentsWithoutId, revisionDocument
                     ).SelectMany(group => AlignIds(group, leftCommentsWithoutId)).ToDictionary(kv => kv.Key, kv => kv.Value))
            {
                // The same pairs go to both collections. ReplaceDurableId skips ids a collection
                // does not contain, so each side updates only its own comments.
                ReplaceDurableId(leftComments, commentId, durableId);
                ReplaceDurableId(rightComments, commentId, durableId);
            }
        }

        private static bool HasCommentsWithoutDurableId(CommentCollection comments)
        {
            return comments.Any(cmt => cmt.DurableId == null);
        }

        private static IEnumerable<IEnumerable<Node>> ComputeAlignedCommentIds(
            Dictionary<CommentId, Comment> leftComments,
            Dictionary<CommentId, Comment> rightComments,
            DocxDocument revisionDocument
        )
        {
            HashSet<CommentId> allComments = leftComments.Values
                .Select(cmt => cmt.CommentId)
                .Concat(rightComments.Values.Select(cmt => cmt.CommentId))
                .ToHashSet();
            // The lambda below captures this counter, so each commentReference gets its document
            // position: 0, 1, 2 and so on.
            var referenceIndex = 0;

            Dictionary<CommentId, int> nodeOrderCounter = revisionDocument.MainDocxPart.XRoot
                    .Descendants(XNames.W.commentReference)
                    .ToDictionary(xElement => CommentId.From(xElement), _ => referenceIndex++);

            // Looks on the left side first, then the right. A comment without a commentReference
            // makes the indexer throw.
            Node GetNode(CommentId commentId)
            {
                if (leftComments.TryGetValue(commentId, out Comment leftComment) ||
                    rightComments.TryGetValue(commentId, out leftComment))
                    return new Node(leftComment, nodeOrderCounter[commentId]);
                throw new AssertionFailedException("comment must come from left or right side");
            }

            HashSet<CommentId> current = new HashSet<CommentId>();
            // Holds ids whose range has started but not ended. It is a set, so the order in which
            // ranges end does not matter.
            HashSet<CommentId> stack = new HashSet<CommentId>();
            XElement[] xmlCommentIdsInOrder = revisionDocument.MainDocxPart.XRoot.Descendants(
                XNames.W.commentRangeStart, XNames.W.commentRangeEnd
            ).ToArray();

            // For example, start A, start B, end A, end B keeps B open after end A, so one group
            // {A, B} is yielded at end B. Start A, end A, start B, end B yields {A} and then {B}.
            foreach (XElement xmlCommentRangeElement in xmlCommentIdsInOrder)
            {
                var commentId = CommentId.From(xmlCommentRangeElement);
                if (!allComments.Contains(commentId))
                    continue; // the comment is not among those to align

                if (xmlCommentRangeElement.Name == XNames.W.commentRangeStart)
                {
                    current.Add(commentId);
                    stack.Add(commentId);
                }
                else
                {
                    stack.Remove(commentId);
                    if (!stack.Any())
                    {
                        // ToArray is needed because current is cleared right after.
                        yield return current.Select(GetNode).ToArray();
                        current.Clear();
                    }
                }
            }

            // Every range start must have been closed by an end, or its comments would never be
            // grouped.
            Assert.That(!current.Any(), "!current.Any()");
        }

        private static Dictionary<CommentId, DurableId> AlignIds(
            IEnumerable<Node> group, Dictionary<CommentId, Comment> idToComment
        )
        {
            (IList<Node> leftPartition, IList<Node> rightPartition) =
                group.Partition(cmt => idToComment.ContainsKey(cmt.Comment.CommentId));
            // Sorting by reference position puts both lists in document order, which the
            // non-crossing matching depends on.
            var left = leftPartition.OrderBy(node => node.Int).ToList();
            var right = rightPartition.OrderBy(node => node.Int).ToList();
            IEnumerable<string> leftStrings = left.Select(node => node.Comment.Content.Value);
            IEnumerable<string> rightStrings = right.Select(node => node.Comment.Content.Value);
            IEnumerable<MatchingEdge> movingEdges = StringDiffMatching.FindMaximalNonCrossingMatching(
                leftStrings, rightStrings
            );
            var alignedIds = new Dictionary<CommentId, DurableId>();
            foreach (MatchingEdge movingEdge in movingEdges)
            {
                if (IsMovedComment(movingEdge))
                {
                    Comment leftComment = left[movingEdge.LeftIndex].Comment;
                    Comment rightComment = right[movingEdge.RightIndex].Comment;
                    // An existing id is reused, left first. A random id is created only when
                    // neither comment has one.
                    DurableId durableId = leftComment.DurableId ?? rightComment.DurableId ?? DurableId.Random();
                    alignedIds.Add(leftComment.CommentId, durableId);
                    alignedIds.Add(rightComment.CommentId, durableId);
                }
            }

            return alignedIds;
        }

        private static bool IsMovedComment(MatchingEdge edge)
        {
            int leftLen = edge.LeftTextLen;
            int rightLen = edge.RightTextLen;
            int matchingLen = edge.MatchingTextLen;
            bool exact = matchingLen == leftLen && matchingLen == rightLen;
            // Example: lengths 20 and 30 give a threshold of max(10, 22.5) = 22.5, so 23 matched
            // characters pass. Two 5-character texts give a threshold of 10, so they pass only as
            // an exact match.
            bool heuristic = matchingLen >= System.Math.Max(10d, 0.45 * (leftLen + rightLen));
            return exact || heuristic;
        }

        private static void ReplaceDurableId(CommentCollection comments, CommentId commentId, DurableId durableId)
        {
            // Does nothing when this side lacks the comment or already holds the id. RootId is
            // kept unchanged.
            if (!comments.TryFind(commentId, out Comment comment) || Equals(comment.DurableId, durableId))
                return;
            comments.Replace(comment.WithIds(durableId, comment.RootId));
        }

        /// <summary>
        /// Pairs a comment with the position of its commentReference in the revision document,
        /// which serves as the sort key.
        /// </summary>
        private readonly struct Node
        {
            // ReSharper disable once InconsistentNaming
            public readonly Comment Comment;

            // ReSharper disable once InconsistentNaming
            public readonly int Int;

            public Node(Comment comment, int i)
            {
                Comment = comment;
                Int = i;
            }
        }
    }
}
