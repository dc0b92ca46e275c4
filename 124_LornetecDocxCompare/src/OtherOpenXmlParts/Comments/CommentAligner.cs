using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Comments;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts.Comments;

/// <summary>
/// Aligns the ids of comments when comparing documents.
/// </summary>
/// <remarks>
/// Comments need to be matched together across two documents. But their ids are independent, so they need
/// to be aligned.
/// </remarks>
internal static class CommentAligner
{
    public static void AlignComments(CommentCollection leftComments, CommentCollection rightComments,
        DocxDocument revisionDocument)
    {
        var leftSideCommentIds = leftComments.Select(cmt => cmt.DurableId).WhereNotNull();
        var rightSideCommentIds = rightComments.Select(cmt => cmt.DurableId).WhereNotNull();

        // Comments whose durable id is on both sides are already one comment and are left out of
        // the pairing.
        var alreadyAlignedDurableIds = leftSideCommentIds.Intersect(rightSideCommentIds).ToHashSet();

        var leftFilteredComments = leftComments
            .Where(cmt => cmt.DurableId is not { } durableId || !alreadyAlignedDurableIds.Contains(durableId))
            .ToDictionary(cmt => cmt.CommentId);

        var rightFilteredComments = rightComments
            .Where(cmt => cmt.DurableId is not { } durableId || !alreadyAlignedDurableIds.Contains(durableId))
            .ToDictionary(cmt => cmt.CommentId);

        // With no candidates on one side nothing can pair, so no ids are remapped.
        if (leftFilteredComments.Count == 0 || rightFilteredComments.Count == 0)
            return;

        var oldNewCommentIdMapping = GetGroupedComments(
                leftFilteredComments, rightFilteredComments, revisionDocument
            )
            .Select(group => GetCommentTextMatching(group, leftFilteredComments))
            .SelectMany(dict => dict)
            .ToDictionary(kv => kv.Key, kv => kv.Value);

        leftComments.RemapDurableIds(oldNewCommentIdMapping);
        rightComments.RemapDurableIds(oldNewCommentIdMapping);
    }


    /// <summary>
    /// Comments are grouped so that matching is performed only on comments inside these groups.
    ///
    /// The display order is roughly equal to a document order (i.e. their appearance in the document).
    /// It is generally true that the appearance order between different sides (post edit and original version side left & right)
    /// is highly similar.
    ///
    /// Essentially, we approximate the display order by appearance order in the document body.
    /// </summary>
    private static IEnumerable<IEnumerable<LayoutNode>> GetGroupedComments(
        Dictionary<CommentId, Comment> leftComments,
        Dictionary<CommentId, Comment> rightComments,
        DocxDocument revisionDocument
    )
    {
        var commentIds = leftComments.Values.Select(cmt => cmt.CommentId)
            .Concat(rightComments.Values.Select(cmt => cmt.CommentId))
            .ToHashSet();

        var i = 0;
        var commentReferenceAppearanceOrderMapping = revisionDocument.MainDocxPart.XRoot
            .Descendants(XNames.W.commentReference)
            .ToDictionary(CommentId.From, _ => i++);

        var openedIds = new HashSet<CommentId>();
        var openedIdsAtLastStart = new HashSet<CommentId>();

        var descendants = revisionDocument.MainDocxPart.XRoot
            .Descendants(XNames.W.commentRangeStart, XNames.W.commentRangeEnd)
            .ToArray();

        foreach (var el in descendants)
        {
            var commentId = CommentId.From(el);

            if (!commentIds.Contains(commentId))
                continue; // This comment isn't among the comments to align. Ignore it.

            if (el.Name == XNames.W.commentRangeStart)
            {
                openedIds.Add(commentId);
                openedIdsAtLastStart.Add(commentId);
            }
            else
            {
                // commentRangeEnd
                openedIdsAtLastStart.Remove(commentId);

                // A group closes only when no range opened since the last close is still open, so
                // nested and overlapping ranges end up in one group.
                if (openedIdsAtLastStart.Any())
                {
                    // There are comments inside this one. Keep tracking.
                    continue;
                }

                // The comment we've been tracking has now ended. We've collected the total
                // set of unique comment ids that overlap it and are now they're all available
                // as a group. Hand off the group for comparison.
                var current = openedIds
                    .Select(Map)
                    .ToArray();

                yield return current;

                // Ids ended earlier inside this group stay in openedIds until here, so the group
                // holds every comment that overlapped.
                openedIds.Clear();
            }
        }

        // Every range start in the revision document is expected to have a matching end.
        Assert.That(!openedIds.Any(), "!current.Any()");
        yield break;

        LayoutNode Map(CommentId commentId)
        {
            Comment cmt;

            // Left is tried first; an id present on both sides resolves to the left comment.
            if (!leftComments.TryGetValue(commentId, out cmt) && !rightComments.TryGetValue(commentId, out cmt))
                throw new AssertionFailedException("comment must come from left or right side");

            // Throws if a grouped comment has no commentReference in the revision document.
            return new LayoutNode(cmt, commentReferenceAppearanceOrderMapping[commentId]);
        }
    }

    private readonly struct LayoutNode(Comment comment, int layoutOrder)
    {
        public Comment Comment { get; } = comment;

        public int LayoutOrder { get; } = layoutOrder;
    }

    /// <summary>
    /// Matches comments between left and right and returns mapping of ids.
    /// </summary>
    /// <param name="group">Comments of one group, from both sides.</param>
    /// <param name="leftComments">All comments on the left side.</param>
    private static Dictionary<CommentId, DurableId> GetCommentTextMatching(
        IEnumerable<LayoutNode> group,
        Dictionary<CommentId, Comment> leftComments
    )
    {
        var (leftSideComments, rightSideComments) = group.Partition(
            cmt => leftComments.ContainsKey(cmt.Comment.CommentId)
        );

        // Sorting by appearance keeps both sequences in document order, which the non-crossing
        // matching relies on.
        var sortedLeft = leftSideComments.OrderBy(node => node.LayoutOrder).ToList();
        var sortedRight = rightSideComments.OrderBy(node => node.LayoutOrder).ToList();

        var leftTexts = sortedLeft.Select(node => node.Comment.Content.Value);
        var rightTexts = sortedRight.Select(node => node.Comment.Content.Value);

        var stringDiffMatching = StringDiffMatching.FindMaximalNonCrossingMatching(leftTexts, rightTexts);

        var groupedCommentsIdMapping = new Dictionary<CommentId, DurableId>();

        foreach (var match in stringDiffMatching)
        {
            if (!IsSufficientMatch(match))
                continue;

            var leftComment = sortedLeft[match.LeftIndex].Comment;
            var rightComment = sortedRight[match.RightIndex].Comment;

            // Each accepted pair gets a fresh durable id, and both sides of the pair receive the
            // same one.
            var newDurableId = DurableId.Random();

            // make both share the same DurableId

            groupedCommentsIdMapping.Add(leftComment.CommentId, newDurableId);
            // Add throws if the same comment id occurs on both sides of a pair.
            groupedCommentsIdMapping.Add(rightComment.CommentId, newDurableId);
        }

        return groupedCommentsIdMapping;
    }

    internal static bool IsSufficientMatch(MatchingEdge match)
    {
        var leftLen = match.LeftTextLen;
        var rightLen = match.RightTextLen;
        var matchingLen = match.MatchingTextLen;

        // Equal lengths all round mean identical texts, which always match regardless of the
        // thresholds below, including two empty texts.
        if (matchingLen == leftLen && matchingLen == rightLen)
        {
            // Identical strings. Matching not only perfect, but a must!
            return true;
        }

        var shortestLen = System.Math.Min(leftLen, rightLen);

        // A non-identical pair needs at least 10 matching characters and at least half of the
        // shorter text. Example: texts of 40 and 30 characters need 15 matching; texts of 12 and 8
        // need 10, so a short pair can only match when identical.
        return matchingLen >= System.Math.Max(10, shortestLen * 0.5);
    }
}
