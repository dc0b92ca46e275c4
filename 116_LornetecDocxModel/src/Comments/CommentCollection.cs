/*
 * Keeps a document's comments in one list, in the given order, and their threads keyed by
 * DurableId. Lookups by CommentId and by DurableId are built lazily from the list, and Add and
 * Replace drop them so the next lookup rebuilds them. Merge layers one collection over a deep copy
 * of another. The As...Part methods each serialize the list into a separate XML element, and
 * modern comments are tied together across those elements by ParaId and DurableId.
 */
using System.Collections;
using System.Diagnostics.CodeAnalysis;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;
using static Lornetec.Utilities.NetStandard.Diagnostics.Assert;
using XElement = Lornetec.Xml.XElement;

namespace Lornetec.Docx.Model.Comments;

public sealed class CommentCollection : IEnumerable<IComment>, ICloneable
{
    private readonly List<IComment> _comments;
    private readonly Dictionary<DurableId, CommentThread> _threads;

    public IEnumerable<CommentModern> ModernComments => _comments.OfType<CommentModern>();
    public IEnumerable<CommentLegacy> LegacyComments => _comments.OfType<CommentLegacy>();

    internal CommentCollection(
        IEnumerable<IComment> comments,
        Dictionary<DurableId, CommentThread> threads)
    {
        // A List argument is used as is rather than copied, so later changes through either
        // reference are shared.
        _comments = comments as List<IComment> ?? comments.ToList();
        _threads = threads;
    }

    /// <summary>
    /// Each access builds a new instance, so callers never share one mutable empty collection.
    /// </summary>
    internal static CommentCollection Empty => new(
        [],
        new Dictionary<DurableId, CommentThread>());

    private Dictionary<CommentId, IComment>? _byCommentId;

    /// <summary>
    /// Built on first use; ToDictionary throws if two comments share a CommentId.
    /// </summary>
    private Dictionary<CommentId, IComment> ByCommentId =>
        _byCommentId ??= _comments.ToDictionary(cmt => cmt.CommentId);

    public bool TryFind(CommentId id, [NotNullWhen(true)] out IComment? comment) =>
        ByCommentId.TryGetValue(id, out comment);

    private Dictionary<DurableId, CommentModern>? _byDurableId;

    /// <summary>
    /// Covers modern comments only, and throws on a duplicated DurableId.
    /// </summary>
    private Dictionary<DurableId, CommentModern> ByDurableId =>
        _byDurableId ??= ModernComments.ToDictionary(cmt => cmt.DurableId);

    public bool TryFind(DurableId id, [NotNullWhen(true)] out CommentModern? comment) =>
        ByDurableId.TryGetValue(id, out comment);

    /// <summary>
    /// Unlike TryFind, this throws KeyNotFoundException when no modern comment has the DurableId.
    /// </summary>
    public CommentModern Find(DurableId id) => ByDurableId[id];

    public IEnumerable<CommentThread> Threads => _threads.Values;

    /// <summary>
    /// Right wins: the result starts as a deep copy of right, then gets every legacy comment of
    /// left plus each modern one whose DurableId right lacks, appended after right's comments.
    /// Threads on both sides are merged, left-only threads are cloned, and right-only threads stay
    /// from the copy.
    /// </summary>
    public static CommentCollection Merge(CommentCollection left, CommentCollection right)
    {
        var merged = (CommentCollection)right.Clone();

        var newComments = left.Where(
            c => c is not CommentModern modern || !right.TryFind(modern.DurableId, out _));
        // Appending straight to the list is fine here because the clone's lookups have not been
        // built yet.
        merged._comments.AddRange(newComments);

        foreach (var (id, leftThread) in left._threads)
        {
            merged._threads[id] = right._threads.TryGetValue(id, out var rightThread)
                ? CommentThread.Merge(leftThread, rightThread)
                : (CommentThread)leftThread.Clone();
        }

        return merged;
    }

    public void Replace(IComment comment)
    {
        var index = _comments.FindIndex(cmt => cmt.CommentId == comment.CommentId);
        // The comment must already be present, matched by CommentId; the lookups are dropped
        // so they are rebuilt with the new comment on next use.
        Assert.That(index != -1, "index != -1");
        _comments[index] = comment;
        _byCommentId = null;
        _byDurableId = null;
    }

    public void Add(IComment comment)
    {
        // Reading ByCommentId may build the lookup, which is dropped again after the append.
        Assert.That(!ByCommentId.ContainsKey(comment.CommentId), "!ByCommentId.ContainsKey(comment.CommentId)");
        _comments.Add(comment);
        _byCommentId = null;
        _byDurableId = null;
    }

    public XElement AsCommentsPart() => new(
        XNames.W.comments,
        StandardDeclarations.WmlNamespaceDeclarations,
        this.Select(cmt => cmt.ToXElement()).ToArray<object>());

    public XElement AsCommentIdsPart() => new(
        XNames.W16cid.commentsIds,
        StandardDeclarations.WmlNamespaceDeclarations,
        ModernComments.Select(cmt => new XElement(
            XNames.W16cid.commentId,
            new XAttribute(XNames.W16cid.paraId, cmt.ParaId),
            new XAttribute(XNames.W16cid.durableId, cmt.DurableId))));

    public XElement AsCommentsExtendedPart()
    {
        var root = new XElement(XNames.W15.commentsEx, StandardDeclarations.WmlNamespaceDeclarations);

        foreach (var cmt in ModernComments)
        {
            // A RootId with no matching comment leaves parent null, so the paraIdParent argument
            // is null.
            var parent = cmt.RootId is not null && TryFind(cmt.RootId, out var parentCmt) ? parentCmt : null;
            var comment = new XElement(
                XNames.W15.commentEx,
                new XAttribute(XNames.W15.paraId, cmt.ParaId),
                parent is not null ? new XAttribute(XNames.W15.paraIdParent, parent.ParaId) : null,
                new XAttribute(
                    XNames.W15.done,
                    cmt.Status is ThreadStatus.Active ? "0" : "1"));
            root.Add(comment);
        }

        return root;
    }

    public XElement AsCommentsExtensiblePart()
    {
        var root = new XElement(XNames.W16cex.commentsExtensible, StandardDeclarations.WmlNamespaceDeclarations);

        foreach (var cmt in ModernComments)
        {
            var comment = new XElement(
                XNames.W16cex.commentExtensible,
                new XAttribute(XNames.W16cex.durableId, cmt.DurableId),
                new XAttribute(XNames.W16cex.dateUtc, cmt.DateUtc ?? string.Empty));

            root.Add(comment);
        }

        return root;
    }

    /// <summary>
    /// Enumerates the live list, so an Add during enumeration makes the List enumerator throw.
    /// </summary>
    public IEnumerator<IComment> GetEnumerator() => _comments.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public object Clone()
    {
        // Comments and threads are deep-cloned, and the copy's lookups start unset and are rebuilt
        // lazily.
        var commentsCopy = _comments.Select(cmt => cmt.DeepClone()).ToList();
        var threadsCopy = _threads.ToDictionary(kv => kv.Key, kv => (CommentThread)kv.Value.Clone());
        return new CommentCollection(commentsCopy, threadsCopy);
    }
}
