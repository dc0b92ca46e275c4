/*
 * Builds the comment collection for a document from the comments part, optionally enriched by the
 * comment-ids part (paragraph id to durable id) and the extended-comments part (parent link and
 * done flag per paragraph id). Each w:comment becomes either a legacy comment or a modern comment
 * carrying its thread root and status, keyed by the paragraph id of its last paragraph. Modern
 * comments with no root then seed threads, and replies are attached in the order their references
 * first appear in the main document body.
 */
using System.Collections.Generic;
using System.Linq;

using Lornetec.Docx.Model.Comments;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Extensions;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers;

internal static class CommentPartsParser
{
    public static CommentCollection Parse(
        IModelPartContext? commentsPart,
        IModelPartContext? commentIdsPart,
        IModelPartContext? commentsExtendedPart,
        Document mainDocumentPart)
    {
        var commentsRoot = commentsPart?.ToXDocument()?.Root;

        // A missing comments part, or one without a root element, yields the empty collection; the
        // other parts are only read after this check.
        if (commentsRoot == null)
        {
            return CommentCollection.Empty;
        }

        var commentIdsRoot = commentIdsPart?.ToXDocument()?.Root;
        var commentsExtendedRoot = commentsExtendedPart?.ToXDocument()?.Root;

        var commentLookup = ParseCommentIdLookup(commentIdsRoot);
        var replyLookup = ParseCommentExReplyLookup(commentsExtendedRoot);
        var statusLookup = ParseCommentExStatusLookup(commentsExtendedRoot);

        var contentParser = new DocxContentParser();
        var comments = new List<IComment>();
        var commentIds = new HashSet<DurableId>();

        foreach (var commentElement in commentsRoot.Elements(XNames.W.comment))
        {
            var content = ParseContent(commentElement, commentsPart, contentParser);

            var id = ParseCommentId(commentElement);
            var author = commentElement.Attribute(XNames.W.author)?.Value;
            var date = commentElement.Attribute(XNames.W.date)?.Value;
            var initials = commentElement.Attribute(XNames.W.initials)?.Value;
            ParaId? paraId = LastParaId(commentElement);
            var durableId = commentLookup.ValueOrDefault(paraId);

            // A comment stays legacy when it has no paragraph, its paragraph id has no durable id,
            // or its durable id was already taken by an earlier comment. Only the first comment
            // with a given durable id becomes modern, which keeps durable ids unique for the
            // thread dictionary.
            if (paraId is null || durableId is null || !commentIds.Add(durableId))
            {
                comments.Add(new CommentLegacyCore(
                    CommentId: id,
                    Author: author,
                    DateUtc: date,
                    Initials: initials,
                    Content: content));
            }
            else
            {
                // The reply lookup already points to the topmost ancestor, so RootId is the thread
                // root, not the immediate parent. If that root's paragraph id has no durable id,
                // RootId is null and the reply is treated as its own thread root.
                ParaId? parentParaId = replyLookup.ValueOrDefault(paraId);
                DurableId? parentDurableId = commentLookup.ValueOrDefault(parentParaId);
                var status = statusLookup.ValueOrDefault(paraId);

                comments.Add(new CommentModernCore(
                    CommentId: id,
                    ParaId: paraId,
                    DurableId: durableId,
                    RootId: parentDurableId,
                    Status: status,
                    Author: author,
                    DateUtc: date,
                    Initials: initials,
                    Content: content));
            }
        }

        Dictionary<DurableId, CommentThread> threadLookup = MakeThreads(comments, mainDocumentPart);

        return new CommentCollection(comments, threadLookup);
    }

    private static CommentContent ParseContent(
        IReadOnlyXElement element,
        IModelPartContext part,
        DocxContentParser parser)
    {
        // Each child element may expand to several content items, which are flattened in document
        // order.
        return new CommentContent(
            element.Elements()
                .SelectMany(e => parser.Parse(e, part))
                .Cast<DocxContent>());
    }

    private static CommentId ParseCommentId(IReadOnlyXElement element)
    {
        // Every w:comment is required to carry w:id; the assertion covers a missing attribute.
        var idAttribute = element.Attribute(XNames.W.id).AssertNotNull();
        return CommentId.From(idAttribute!.Value);
    }

    private static ParaId? LastParaId(IReadOnlyXElement comment)
    {
        Assert.That(comment.Name == XNames.W.comment, "comment.Name == W.comment");

        var lastParagraph = comment.Elements(XNames.W.p).LastOrDefault();

        // Null when the comment has no w:p child, which forces the legacy path.
        return lastParagraph is null
            ? null
            : ParaId.FromW14(lastParagraph);
    }

    #region Private Helpers

    private static IDictionary<ParaId, DurableId> ParseCommentIdLookup(IReadOnlyXElement? commentIdsPart)
    {
        // Pairs lacking either id are dropped; repeated paragraph ids go through
        // ToDictionaryIgnoringDoubles.
        return commentIdsPart
            ?.Elements(XNames.W16cid.commentId)
            .Select(c => (ParaId.FromW16Cid(c), DurableId.FromW16Cid(c)))
            .Where(p => p.Item1 is not null && p.Item2 is not null)
            .ToDictionaryIgnoringDoubles(p => p.Item1, p => p.Item2)
            ?? new Dictionary<ParaId, DurableId>();
    }

    private static IDictionary<ParaId, ThreadStatus> ParseCommentExStatusLookup(IReadOnlyXElement? commentsExtendedPart)
    {
        return commentsExtendedPart
            ?.Elements(XNames.W15.commentEx)
            .Select(cid => (ParaId.FromW15(cid), Conversions.StOnOffToBool(cid.Attribute(XNames.W15.done)).GetValueOrDefault() ? ThreadStatus.Resolved : ThreadStatus.Active))
            .Where(p => !(p.Item1 is null))
            .ToDictionaryIgnoringDoubles(p => p.Item1, p => p.Item2)
            ?? new Dictionary<ParaId, ThreadStatus>();
    }

    private static IDictionary<ParaId, ParaId> ParseCommentExReplyLookup(IReadOnlyXElement? commentsExtendedPart)
    {
        var direct = commentsExtendedPart
            ?.Elements(XNames.W15.commentEx)
            .Select(c => (ParaId.FromW15(c), ParaId.FromW15Parent(c)))
            .Where(p => !(p.Item1 is null))
            .ToDictionaryIgnoringDoubles(p => p.Item1, p => p.Item2)
            ?? new Dictionary<ParaId, ParaId>();

        // Maps each child to its topmost ancestor. With C->B, B->A and A with no parent, C walks B
        // then A and stops because A has no parent, giving C->A; B gives B->A; A is skipped. A
        // parent with no entry of its own is kept as is.
        var closure = new Dictionary<ParaId, ParaId>();

        foreach (var (child, parent) in direct)
        {
            if (parent is null)
                continue;

            ParaId current = parent;
            var visited = new HashSet<ParaId> { child };
            var cyclic = false;

            while (direct.TryGetValue(current, out var next) && next is not null)
            {
                // For A->B and B->A, starting from A the walk adds B, moves to A, then fails to
                // add A, so A is left out of the result.
                if (!visited.Add(current))
                {
                    cyclic = true;
                    break;
                }

                current = next;
            }

            if (cyclic)
                continue;

            closure[child] = current;
        }

        return closure;
    }

    private static Dictionary<DurableId, CommentThread> MakeThreads(List<IComment> comments, Document mainDocumentPart)
    {
        // ToDictionary cannot hit a duplicate key here because durable ids were deduplicated while
        // parsing.
        var threads = comments
            .OfType<CommentModern>()
            .Where(cmt => cmt.RootId == null)
            .ToDictionary(cmt => cmt.DurableId!, CommentThread.FromRoot);

        // Replies whose root has no thread in this dictionary are never attached to any thread.
        var threadedBuckets = comments
            .OfType<CommentModern>()
            .Where(cmt => cmt.RootId != null)
            .GroupBy(cmt => cmt.RootId!)
            .ToDictionary(group => group.Key, group => group.ToList());

        var contentRank = ComputeContentCharOffset(mainDocumentPart);

        // Comments whose reference is absent from the body sort last; OrderBy is stable, so equal
        // ranks keep their order in the comments part.
        int KeyFn(CommentModern comment)
            => contentRank.TryGetValue(comment.CommentId, out var rank) ? rank : int.MaxValue;

        foreach ((DurableId rootId, CommentThread thread) in threads)
        {
            if (threadedBuckets.TryGetValue(rootId, out var replies))
            {
                thread.Extend(replies.OrderBy(KeyFn).ToList());
            }
        }

        return threads;
    }

    private static Dictionary<CommentId, int> ComputeContentCharOffset(Document doc)
        => doc.Body.Descendants<CommentReference>()
            .Select(c => c.Id)
            .SelectWithIndex()
            .GroupBy(p => p.Item1)
            .ToDictionary(g => g.Key, g => g.First().Item2);

    #endregion
}
