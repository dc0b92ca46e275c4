/*
 * Builds an in-memory model of a document's comments by joining the main comments part with the
 * optional comment-ids, comments-extended and comments-extensible parts, keyed by paragraph id and
 * durable id. Parse reads each part into a lookup, makes a legacy or modern Comment for every
 * w:comment, then groups replies under root comments into threads ordered by where their
 * references appear in the body. The instance keeps a mutable ordered list plus a thread map, and
 * builds lookup caches on demand; every mutating method clears those caches. Merge,
 * RemapDurableIds and Clone combine or rewrite collections, and the As…Part methods serialise the
 * list back into the four XML parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Format.Utils;
using System.Collections;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Format.Comments;

/// <summary>
/// Collection of comments that also allows semantically accurate lookup of comment threads.
/// </summary>
public sealed class CommentCollection : IEnumerable<Comment>, ICloneable
{
    /// <summary>
    /// Ordered list that drives enumeration and every As…Part output; it is the single source of
    /// comments, and the caches below are derived from it.
    /// </summary>
    private readonly List<Comment> _comments;
    /// <summary>
    /// Keyed by the durable id of each thread's root comment; comments without a durable id never
    /// appear here.
    /// </summary>
    private readonly Dictionary<DurableId, CommentThread> _threads;

    /// <summary>
    /// Lazily built lookups, left null until first use and reset to null whenever _comments
    /// changes, so they are rebuilt from the current list.
    /// </summary>
    private Dictionary<CommentId, Comment>? _commentIdDict;
    private Dictionary<DurableId, Comment>? _durableIdDict;

    private CommentCollection(IEnumerable<Comment> comments, Dictionary<DurableId, CommentThread> threads)
    {
        // A List argument is used as-is rather than copied, so the collection owns and mutates
        // that list from then on.
        _comments = comments as List<Comment> ?? comments.ToList();
        _threads = threads;
    }

    /// <summary>
    /// Returns a fresh instance on each access, so adding to one empty collection never affects
    /// another.
    /// </summary>
    public static CommentCollection Empty => new([], []);

    public static CommentCollection From(IReadOnlyDocxDocument document)
    {
        var (comments, threads) = Parse(document);

        return new CommentCollection(comments, threads);
    }

    private static
        (IEnumerable<Comment> Comments, Dictionary<DurableId, CommentThread> Threads)
        Parse(
            IReadOnlyDocxDocument document
        )
    {
        // With no w:comment elements there is nothing to join, so the auxiliary parts are not read
        // at all.
        if (!document.MainDocxPart.CommentsDict.Any())
        {
            return ([], new Dictionary<DurableId, CommentThread>());
        }

        var paraIdByDurableId =
            ParseCommentIdsPart(document);

        var parentParaIdByParaId =
            ParseCommentsExtendedPart(document);

        var statusByParaId =
            ParseCommentStatuses(document);

        var dateUtcByDurableId =
            ParseCommentsExtensible(document);

        var comments = new List<Comment>();

        foreach (var (commentId, commentXml) in document.MainDocxPart.CommentsDict)
        {
            // Comments with no w:p child get a null paragraph id and are kept as legacy comments
            // with no durable id, root, status or date.
            var paraId =
                ParseRootParaId(commentXml);

            if (paraId is null)
            {
                comments.Add(Comment.CreateLegacyComment(commentId, commentXml));
                continue;
            }

            // The paragraph id joins the parts: comment-ids maps it to a durable id,
            // comments-extended to its root paragraph and its done flag, and the durable id then
            // selects the extensible date.
            var durableId =
                paraIdByDurableId.ValueOrDefault(paraId);

            // Top-level comments have no parent entry, so only replies get a root paragraph, which
            // is then turned into the root's durable id.
            var rootParaId =
                parentParaIdByParaId.ValueOrDefault(paraId);

            var rootDurableId =
                paraIdByDurableId.ValueOrDefault(rootParaId);

            var status =
                statusByParaId.ValueOrDefault(paraId);

            var dateUtc =
                dateUtcByDurableId.ValueOrDefault(durableId);

            var attrAuthor = commentXml.Attribute(XNames.W.author)?.Value;
            var attrInitials = commentXml.Attribute(XNames.W.initials)?.Value;

            comments.Add(
                Comment.CreateModernComment(
                    commentId,
                    paraId,
                    durableId,
                    rootDurableId,
                    status,
                    dateUtc,
                    attrAuthor,
                    attrInitials,
                    commentXml
                )
            );
        }

        var threadsByDurableId = ParseThreads(comments, document);

        return (comments, threadsByDurableId);
    }

    private static ParaId? ParseRootParaId(IReadOnlyXElement comment)
    {
        Assert.That(comment.Name == XNames.W.comment, "comment.Name == W.comment");

        // The last paragraph is taken because its paragraph id is the key used to look the comment
        // up in the other parts.
        var root = comment.Elements(XNames.W.p).LastOrDefault();

        return root != null ? ParaId.FromW14(root) : null;
    }

    private static Dictionary<ParaId, DurableId> ParseCommentIdsPart(
        IReadOnlyDocxDocument document
    )
    {
        var xml =
            document.MainDocxPart.CommentIdsPart?.XRoot;

        // Pairs lacking either id are dropped; a paragraph id listed twice makes ToDictionary
        // throw.
        var commentIds =
            xml?.Elements(XNames.W16cid.commentId)
                .Select(c => (
                    ParaId: ParaId.FromW16Cid(c),
                    DurableId: DurableId.FromW16Cid(c)))
                .Where(p => p.ParaId != null && p.DurableId != null)
                .ToDictionary(p => p.ParaId!, p => p.DurableId!);

        return commentIds ?? new Dictionary<ParaId, DurableId>();
    }

    private static Dictionary<ParaId, Comment.ThreadStatus> ParseCommentStatuses(
        IReadOnlyDocxDocument document
    )
    {
        var xml =
            document.MainDocxPart.CommentsExtendedPart?.XRoot;

        // An entry whose done attribute converts to true is Resolved and any other is Open;
        // comments missing from this part get no entry here.
        var commentEx =
            xml?.Elements(XNames.W15.commentEx)
                .Select(
                    cid => (
                        ParaId: ParaId.FromW15(cid),
                        Status: Utils.Conversions.StOnOffToBool(cid.Attribute(XNames.W15.done))
                            ? Comment.ThreadStatus.Resolved
                            : Comment.ThreadStatus.Open))
                .Where(p => p.ParaId != null)
                .ToDictionary(p => p.ParaId!, p => p.Status);

        return commentEx ?? new Dictionary<ParaId, Comment.ThreadStatus>();
    }

    private static Dictionary<ParaId, ParaId> ParseCommentsExtendedPart(
        IReadOnlyDocxDocument document
    )
    {
        var xml =
            document.MainDocxPart.CommentsExtendedPart?.XRoot;

        var commentEx =
            xml?.Elements(XNames.W15.commentEx)
                .Select(
                    c => (
                        ParaId: ParaId.FromW15(c),
                        ParentParaId: ParaId.FromW15Parent(c)))
                .Where(p => p.ParaId != null)
                .ToDictionary(p => p.ParaId!, p => p.ParentParaId);

        // A missing comments-extended part yields no parents, so every modern comment is then
        // treated as top-level.
        commentEx ??= new Dictionary<ParaId, ParaId>();

        // Despite the fact that all commentEx elements for non-top-level comments specify a valid w15:paraIdParent
        // attribute, it seems as though Microsoft Word actually looks at the parent of the parent. So when a reply is
        // made to another reply, commentEx(reply).parent points at the replied-to comment, whose own parent may be the
        // root. This means that we need to build the lookup transitively to find the true root.

        var result = new Dictionary<ParaId, ParaId>();

        // Example: reply C has parent B and B has parent A, while A has none. Starting at B,
        // commentEx[B] gives A, which is added to visited, then commentEx[A] is null, so C maps to
        // A. The visited set ends the walk if parents form a cycle.
        foreach (var (paraId, parentParaId) in commentEx)
        {
            if (parentParaId is not null)
            {
                var replyingTo = parentParaId;
                var visited = new HashSet<ParaId> { paraId, replyingTo };

                while (commentEx.TryGetValue(replyingTo, out var next)
                       && next is {} parentId
                       && visited.Add(parentId))
                {
                    replyingTo = parentId;
                }

                // Only comments with a parent get an entry; top-level comments stay absent from
                // the result.
                result[paraId] = replyingTo;
            }
        }

        return result;
    }

    private static Dictionary<DurableId, string> ParseCommentsExtensible(
        IReadOnlyDocxDocument document
    )
    {
        var xml =
            document.MainDocxPart.CommentsExtensiblePart?.XRoot;

        // Each entry maps its durable id to the raw dateUtc text, which may be null when the
        // attribute is absent.
        var commentExtensible =
            xml?.Elements(XNames.W16cex.commentExtensible)
                .ToDictionary(
                    DurableId.FromW16Cex,
                    e => e.Attribute(XNames.W16cex.dateUtc)?.Value
                );

        return commentExtensible ?? new Dictionary<DurableId, string>();
    }

    private static Dictionary<DurableId, CommentThread> ParseThreads(
        List<Comment> comments,
        IReadOnlyDocxDocument document
    )
    {
        // Roots are comments with a durable id but no root id; each one seeds a thread.
        var allRoots =
            comments
                .Where(cmt => cmt is {RootId: null, DurableId: not null})
                .ToDictionary(cmt => cmt.DurableId!, CommentThread.FromRoot);

        var indexByStartInDocument =
            IndexCommentsByStartInDocument(document);

        // Replies are grouped under their root's durable id and sorted by reference position;
        // OrderBy is stable, so ties keep parse order.
        var repliesByRootId =
            comments
                .Where(cmt => cmt is {RootId: not null, DurableId: not null})
                .GroupBy(cmt => cmt.RootId!)
                .ToDictionary(
                    group => group.Key,
                    group => group
                        .OrderBy(indexByStartInDocument)
                        .ToList());

        foreach (var (id, thread) in allRoots)
        {
            // Reply groups whose root is not a known root comment are left out of every thread.
            if (repliesByRootId.TryGetValue(id, out var replies))
            {
                thread.Extend(replies);
            }
        }

        return allRoots;
    }

    private static Func<Comment, int> IndexCommentsByStartInDocument(IReadOnlyDocxDocument document)
    {
        // Gives each w:commentReference its position among all such references in body order, so
        // the first reference is 0 and the third is 2.
        var startById =
            document.MainDocxPart.XRoot
                .Descendants(XNames.W.commentReference)
                .Select(CommentId.From)
                .SelectWithIndex()
                .ToDictionary(p => p.value, p => p.index);

        // Comments with no reference in the body sort after every referenced one.
        return comment => startById.TryGetValue(comment.CommentId, out var index) ? index : int.MaxValue;
    }

    public bool TryFind(CommentId id, [NotNullWhen(true)] out Comment? comment)
    {
        comment = null;

        // The cache is assigned inside the expression; the pattern 'is var dict' only names it so
        // TryGetValue can run in the same return statement.
        return
            (_commentIdDict ??= _comments.ToDictionary(cmt => cmt.CommentId))  /* Lazy-init & assignment! */
                is var dict
            && dict.TryGetValue(id, out comment);
    }

    public bool TryFind(DurableId? id, out Comment? comment)
    {
        comment = null;

        // A null id returns false before the cache is built; comments without a durable id are
        // left out of the cache.
        return
            id is not null
            && (_durableIdDict ??= _comments
                .Where(cmt => cmt.DurableId is not null)
                .ToDictionary(cmt => cmt.DurableId!)) /* Lazy-init & assignment! */
                is var dict
            && dict.TryGetValue(id, out comment!);
    }

    public Comment Find(DurableId id)
    {
        _durableIdDict ??= _comments
            .Where(cmt => cmt.DurableId is not null)
            .ToDictionary(cmt => cmt.DurableId!); /* Lazy-init & assignment! */

        // The Dictionary indexer throws KeyNotFoundException when no comment has this durable id.
        return _durableIdDict[id]!;
    }

    public IEnumerable<CommentThread> GetThreads() => _threads.Values;

    public static CommentCollection Merge(CommentCollection left, CommentCollection right)
    {
        // The result starts as a deep copy of right, so right's version of any comment shared with
        // left is the one kept.
        var result = (CommentCollection)right.Clone();

        foreach (var comment in left)
        {
            // Right overrides left so only add comments that are missing or unfinished. That means that we don't have
            // to worry about unfinished comments that are final in the legacy comments part of the document.

            if (comment.DurableId is null || !right.TryFind(comment.DurableId, out _))
            {
                // Left-only comments go after right's comments, keeping their order from left.
                result._comments.Add(comment);
            }
        }

        // Threads are by design additive. If the same comment thread happens to be contained in both left and right
        // (which it should, since they were presumably initially cloned from the same base), then we need to construct
        // a new thread from the concatenation of that thread's comments.

        foreach (var (durableId, leftThread) in left._threads)
        {
            // Threads found only in right stay as cloned; those in both are merged, and those only
            // in left are cloned so result and left share no thread objects.
            result._threads[durableId] =
                right._threads.TryGetValue(durableId, out var rightThread)
                    ? CommentThread.Merge(leftThread, rightThread)
                    : (CommentThread)leftThread.Clone();
        }

        return result;
    }

    public void RemapDurableIds(IReadOnlyDictionary<CommentId, DurableId?> newDurableIdByComment)
    {
        // First pass records old-to-new durable ids only for comments whose id actually changes,
        // so references to them can be rewritten.
        var durableIdByDurableId = new Dictionary<DurableId, DurableId>();

        foreach (var comment in _comments)
        {
            if (comment.DurableId != null
                && newDurableIdByComment.TryGetValue(comment.CommentId, out var newDurableId)
                && !Equals(comment.DurableId, newDurableId))
            {
                durableIdByDurableId[comment.DurableId] = newDurableId!;
            }
        }

        for (var i = 0; i < _comments.Count; i++)
        {
            var comment = _comments[i];

            // A comment listed in the mapping takes the mapped value as its own durable id, which
            // may be null; others keep theirs.
            var rootDurableId =
                newDurableIdByComment.TryGetValue(comment.CommentId, out var newRootDurableId)
                    ? newRootDurableId
                    : comment.DurableId;

            // The root reference goes through the old-to-new map, so a reply whose root moved from
            // A to B now points at B.
            var commentDurableId =
                RemapDurableId(comment.RootId);

            if (!Equals(rootDurableId, comment.DurableId) || !Equals(commentDurableId, comment.RootId))
            {
                // Comments are rebuilt only when one of their ids changed, and unchanged entries
                // stay the same instances.
                _comments[i] = comment.WithIds(rootDurableId, commentDurableId);
            }
        }

        // Burst any caches containing DurableId lookups
        _durableIdDict = null;
        _commentIdDict = null;

        // Ids not in the map, and null ids, pass through unchanged.
        DurableId? RemapDurableId(DurableId? id) => id != null && durableIdByDurableId.TryGetValue(id, out var remapped) ? remapped : id;

        // Thread keys and their contents are remapped into a new dictionary first and then copied
        // back, because the field itself is readonly.
        var remappedThreads = _threads.ToDictionary(kv => RemapDurableId(kv.Key)!, kv => kv.Value.Remap(durableIdByDurableId));

        _threads.Clear();

        foreach (var (id, thread) in remappedThreads)
        {
            _threads[id] = thread;
        }
    }

    public void Replace(Comment comment)
    {
        // Matching is by CommentId, and the assert requires a comment with that id to exist
        // already.
        var index = _comments.FindIndex(cmt => cmt.CommentId == comment.CommentId);

        Assert.That(index != -1);

        _comments[index] = comment;
        _durableIdDict = null;
        _commentIdDict = null;
    }

    public void Add(Comment comment)
    {
        _comments.Add(comment);
        _durableIdDict = null;
        _commentIdDict = null;
    }

    public XElement AsCommentsPart()
    {
        // Emits every comment's content in list order, legacy ones included.
        return new XElement(XNames.W.comments,
            StandardDeclarations.WmlNamespaceDeclarations,
            this.Select(cmt => cmt.Content).ToArray()
        );
    }

    public XElement AsCommentIdsPart()
    {
        var part = new XElement(XNames.W16cid.commentsIds, StandardDeclarations.WmlNamespaceDeclarations);

        foreach (var comment in this)
        {
            // Legacy comments and any without a durable id are skipped, since this part only links
            // paragraph ids to durable ids.
            if (comment != null && comment.ParaId != null && comment.DurableId != null)
            {
                var commentId = new XElement(XNames.W16cid.commentId,
                    new XAttribute(XNames.W16cid.paraId, comment.ParaId),
                    new XAttribute(XNames.W16cid.durableId, comment.DurableId));

                part.Add(commentId);
            }
        }

        return part;
    }

    public XElement AsCommentsExtendedPart()
    {
        var part = new XElement(XNames.W15.commentsEx, StandardDeclarations.WmlNamespaceDeclarations);

        foreach (var comment in this)
        {
            if (comment != null && comment.ParaId != null)
            {
                // The parent attribute uses the root comment's paragraph id; when the root is not
                // found it is null, which LINQ to XML leaves out, so the entry reads as top-level.
                var parentId =
                    comment.RootId != null && TryFind(comment.RootId, out var parent)
                        ? new XAttribute(XNames.W15.paraIdParent, parent!.ParaId!)
                        : null;

                var commentEx = new XElement(XNames.W15.commentEx,
                    new XAttribute(XNames.W15.paraId, comment.ParaId!),
                    parentId,
                    new XAttribute(XNames.W15.done, comment.Status == Comment.ThreadStatus.Open ? "0" : "1"));

                part.Add(commentEx);
            }
        }

        return part;
    }

    public XElement AsCommentsExtensiblePart()
    {
        var part = new XElement(XNames.W16cex.commentsExtensible, StandardDeclarations.WmlNamespaceDeclarations);

        foreach (var comment in this)
        {
            // Only comments with both a durable id and a date are written to this part.
            if (comment != null && comment.DurableId != null && comment.DateUtc != null)
            {
                var commentExtensible = new XElement(XNames.W16cex.commentExtensible,
                    new XAttribute(XNames.W16cex.durableId, comment.DurableId!),
                    new XAttribute(XNames.W16cex.dateUtc, comment.DateUtc!));

                part.Add(commentExtensible);
            }
        }

        return part;
    }

    public IEnumerator<Comment> GetEnumerator() => _comments.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public object Clone()
    {
        // Comments and threads are copied deeply, and the new instance starts with empty caches.
        var comments = _comments.Select(cmt => (Comment)cmt.Clone()).ToList();

        // Deep copy comment threads to avoid cross-contamination.

        var threads = _threads.ToDictionary(kv => kv.Key, kv => (CommentThread)kv.Value.Clone());

        return new CommentCollection(comments, threads);
    }
}
