/*
 * Builds the revision document's comments from the left and right documents according to the
 * comment option. It loads the enabled sides, aligns them and merges them into one collection.
 * Each merged comment's body is then replaced with the result of CommentContentComparer. It then
 * repairs the main document in a fixed order: it drops references to comments no longer present,
 * collapses the range markers of aligned pairs onto one id, and moves thread replies behind their
 * root. Finally it writes the comments, comment-ids, extended and extensible parts from the merged
 * collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.State;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Comments;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts.Comments;

internal static class CommentsPartComparer
{
    public static void CompareComments(ComparisonState state)
    {
        // Cancellation is only checked once, before any part is read or replaced.
        state.CancellationToken?.ThrowIfCancellationRequested();

        // A side whose option excludes it gets an empty collection; for example, ShowOriginal
        // compares left comments against nothing.
        var leftComments = ShouldCompareLeft(state.Config.CommentOptions)
            ? CommentCollection.From(state.LeftDocument)
            : CommentCollection.Empty;

        var rightComments = ShouldCompareRight(state.Config.CommentOptions)
            ? CommentCollection.From(state.RightDocument)
            : CommentCollection.Empty;

        // Alignment runs before the merge, which relies on it to pair comments.
        CommentAligner.AlignComments(leftComments, rightComments, state.RevisionDocument);

        var revisedComments = MergeComments(leftComments, rightComments, state);
        // All four parts are rebuilt from the same collection so their ids stay consistent with
        // each other.
        state.RevisionDocument.MainDocxPart.ReplaceCommentsPart(revisedComments.AsCommentsPart());
        state.RevisionDocument.MainDocxPart.AddOrReplaceCommentIdsPart(revisedComments.AsCommentIdsPart());
        state.RevisionDocument.MainDocxPart.AddOrReplaceCommentsExtendedPart(revisedComments.AsCommentsExtendedPart());
        state.RevisionDocument.MainDocxPart.AddOrReplaceCommentsExtensiblePart(revisedComments.AsCommentsExtensiblePart());
    }

    /// <summary>
    /// Maps each option to whether left comments are read; unknown values throw.
    /// </summary>
    private static bool ShouldCompareLeft(CommentOptions options) =>
        options switch
        {
            CommentOptions.HideAll => false,
            CommentOptions.ShowOriginal => true,
            CommentOptions.ShowModified => false,
            CommentOptions.ShowModifiedAndOriginal => true,
            CommentOptions.CompareComments => true,
            _ => throw new ArgumentOutOfRangeException(nameof(options), options, null)
        };

    /// <summary>
    /// Mirror of ShouldCompareLeft: only HideAll and ShowOriginal exclude the right side.
    /// </summary>
    private static bool ShouldCompareRight(CommentOptions options) =>
        options switch
        {
            CommentOptions.HideAll => false,
            CommentOptions.ShowOriginal => false,
            CommentOptions.ShowModified => true,
            CommentOptions.ShowModifiedAndOriginal => true,
            CommentOptions.CompareComments => true,
            _ => throw new ArgumentOutOfRangeException(nameof(options), options, null)
        };

    /// <summary>
    /// Produces the final collection and mutates the revision main part's comment markup to match
    /// it.
    /// </summary>
    private static CommentCollection MergeComments(
        CommentCollection leftCommentCollection,
        CommentCollection rightCommentCollection,
        ComparisonState state)
    {
        var commentCompare = new CommentContentComparer(state);

        var commentCollection = CommentCollection.Merge(leftCommentCollection, rightCommentCollection);

        var alignment = new List<(CommentId, CommentId)>();
        // ToArray snapshots the collection because Replace modifies it inside the loop.
        foreach (var comment in commentCollection.ToArray())
        {
            var (left, right) = FindOriginalComments(comment, leftCommentCollection, rightCommentCollection);

            // Only comments found on both sides are recorded, so SetCommentRanges can fold the
            // left id into the right one.
            if (left is not null && right is not null)
            {
                alignment.Add((left.CommentId, right.CommentId));
            }

            var compared = commentCompare.Compare(left, right);
            commentCollection.Replace(comment.With(compared));
        }

        // These three steps run after every body is compared. CleanDeletedComments must run first
        // so that range and thread handling see only surviving references.
        CleanDeletedComments(state.RevisionDocument, commentCollection);
        SetCommentRanges(state.RevisionDocument, alignment);
        MoveCommentThreads(state.RevisionDocument, commentCollection);

        return commentCollection;
    }

    /// <summary>
    /// Looks up the source comments for a merged comment by DurableId when it has one, otherwise by
    /// CommentId.
    /// </summary>
    private static (Comment? left, Comment? right) FindOriginalComments(
        Comment comment,
        CommentCollection leftCommentCollection,
        CommentCollection rightCommentCollection)
    {
        if (comment.DurableId is null)
        {
            var fromLeft = leftCommentCollection.TryFind(comment.CommentId, out var left);
            var fromRight = rightCommentCollection.TryFind(comment.CommentId, out var right);

            // A merged comment must come from at least one side; otherwise the assertion fails.
            Assert.That(fromLeft || fromRight, "fromLeft || fromRight");

            return (left, right);
        }
        else
        {
            var fromLeft = leftCommentCollection.TryFind(comment.DurableId, out var left);
            var fromRight = rightCommentCollection.TryFind(comment.DurableId, out var right);

            Assert.That(fromLeft || fromRight, "fromLeft || fromRight");

            return (left, right);
        }
    }

    private static void CleanDeletedComments(DocxDocument revisionDocument, CommentCollection mergedCommentCollection)
    {
        // A set makes each reference check a constant-time lookup.
        var mergedCommentIds = mergedCommentCollection.Select(cmt => cmt.CommentId).ToHashSet();

        // ToArray snapshots the references, because removing elements during lazy Descendants
        // enumeration would disturb the iteration.
        foreach (var commentReferenceElement in revisionDocument.MainDocxPart
                     .XRoot
                     .Descendants(XNames.W.commentReference)
                     .ToArray())
        {
            var commentId = CommentId.From(commentReferenceElement);

            if (!mergedCommentIds.Contains(commentId))
            {
                // Because the comment has been deleted we have to remove the references to it
                // so that word does not complain.
                commentReferenceElement.Remove();
            }
        }
    }

    /// <summary>
    /// Renumbers range markers so that an aligned left/right pair shares the right id and keeps one
    /// start and one end.
    /// </summary>
    private static void SetCommentRanges(
        DocxDocument revisionDocument,
        IEnumerable<(CommentId leftId, CommentId rightId)> alignment)
    {
        // ToDictionary throws if a left id appears in two pairs.
        var leftToRightMap = alignment.ToDictionary(p => p.leftId, p => p.rightId);

        var commentRangeElements = revisionDocument
            .MainDocxPart
            .XRoot
            .Descendants(
                XNames.W.commentRangeStart,
                XNames.W.commentRangeEnd)
            .ToArray();

        DefaultDictionary<CommentId, List<XElement>> commentRangeMap = new();

        foreach (var element in commentRangeElements)
        {
            var originalCommentId = CommentId.From(element);

            // Markers of unaligned comments keep their own id.
            var alignedCommentId = leftToRightMap.GetValueOrDefault(originalCommentId, originalCommentId)
                .AssertNotNull();

            // Indexing a new key yields an empty list, so markers are grouped per id in document
            // order.
            commentRangeMap[alignedCommentId].Add(element);
        }

        foreach (var (commentId, elements) in commentRangeMap)
        {
            // The first and last markers are stamped with the aligned id. For example, startL,
            // startR, endR, endL under one id keeps startL and endL and removes the middle two.
            elements.First().Attribute(XNames.W.id).AssertNotNull().SetValue(commentId.ToString());
            elements.Last().Attribute(XNames.W.id).AssertNotNull().SetValue(commentId.ToString());

            // With one or two markers nothing is removed; a lone marker is both first and last.
            if (elements.Count > 2)
            {
                // All comment range start apart from the last, and all end points apart from the first
                elements
                    .Skip(1)
                    .Take(elements.Count - 2)
                    .Remove();
            }
        }
    }

    /// <summary>
    /// Relocates each reply's reference element; comments and their content are untouched.
    /// </summary>
    private static void MoveCommentThreads(DocxDocument revisionDocument, CommentCollection commentCollection)
    {
        // Keep the replies of each thread directly after the reference of its root comment,
        // in thread order.

        var commentMap = revisionDocument
            .MainDocxPart
            .XRoot
            .Descendants(XNames.W.commentReference)
            .ToDictionary(CommentId.From);

        var threads = commentCollection.GetThreads();
        foreach (var thread in threads)
        {
            var root = thread.First();
            // Threads whose root cannot be found, or has no reference in the document, are
            // skipped.
            if (!commentCollection.TryFind(root, out var rootComment) ||
                !commentMap.TryGetValue(rootComment.CommentId, out var anchor))
            {
                continue;
            }

            // Replies are inserted in reverse, each directly after the anchor. For thread [root,
            // A, B], B goes first, then A, giving root, A, B.
            foreach (var reply in thread.Skip(1).ToList().EnumerateReversed())
            {
                // Find is used here instead of TryFind, so a reply missing from the collection is
                // not skipped like a missing root.
                var replyComment = commentCollection.Find(reply);
                if (!commentMap.TryGetValue(replyComment.CommentId, out var replyElement))
                {
                    continue;
                }

                replyElement.Remove();
                anchor.AddAfterSelf(replyElement);
            }
        }
    }
}
