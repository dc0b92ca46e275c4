using System.Collections;
using Lornetec.Docx.Format.Ids;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Format.Comments;

/// <summary>
/// An ordered sequence of comment <see cref="Comment.DurableId">ids</see>.  The root must come first.
/// </summary>
public sealed class CommentThread : IEnumerable<DurableId>, ICloneable
{
    private readonly List<DurableId> thread;

    /// <summary>
    /// The root comment's id.  Beyond being the head of the thread, this is the identity of the
    /// thread: two threads with the same root are the same thread (see <see cref="Merge"/>).
    /// </summary>
    public DurableId RootId => thread.First();

    /// <summary>
    /// Creates a thread from the specified root id.  Since any reply in the thread's parent chain
    /// refers to the actual root in its <c>parent_para_id</c> link, it suffices to just add the
    /// root to a new thread.
    /// </summary>
    public static CommentThread FromRoot(Comment root)
    {
        Assert.That(root.DurableId is not null);
        return new(new[] { root.DurableId });
    }

    private CommentThread(IEnumerable<DurableId> thread)
    {
        // A list argument is adopted, not copied, so Merge and Remap hand over lists they own;
        // Clone copies first so the clone never shares storage with this thread.
        this.thread = thread as List<DurableId> ?? thread.ToList();
    }

    public void Extend(IEnumerable<Comment> comments)
    {
        // Appends in the given order without checking for duplicates; a comment with a null id
        // fails the assertion.
        thread.AddRange(comments.Select(cmt => cmt.DurableId.AssertNotNull()));
    }

    public CommentThread Remap(IReadOnlyDictionary<DurableId, DurableId> remap)
    {
        // Ids missing from the map are kept unchanged, and order and length always match this
        // thread.
        return new(thread.Select(id => remap.TryGetValue(id, out var newId) ? newId : id));
    }

    /// <summary>
    /// Returns one of the threads made from the two argument threads.  It is up to the caller to
    /// determine whether that is <i>actually</i> the thread with the union of comments (because in
    /// general we may not have all the comments), or a new thread.
    /// 
    /// We assume that each thread has at least 1 element.
    /// The first element of <paramref name="l"/> and the first element of
    /// <paramref name="r"/> must be the same. Otherwise, we may have a crash.
    /// Output: the first of the outputs*
    ///         |- left's comment, taking priority
    ///         |- if right has comments not in left, insert the comments *depending on position*
    ///
    /// Example:
    ///
    ///      a--------------------
    ///         |-------b-----------       a |-------b|-c-----
    ///         |-----------d-------   =   a |-------d---|----
    ///         |--------||---------       a |-------b|---|---
    ///         |--------dcb--------       a |-------d|c--|---
    ///                  c
    /// </summary>
    public static CommentThread Merge(CommentThread left, CommentThread right)
    {
        Assert.That(
            left.thread.First() == right.thread.First(),
            $"cannot merge threads with different roots");
        // Starts from the right thread's order and threads each left id in just after its left
        // predecessor, so left's order wins on conflict. Example: left a,b and right a,c give
        // a,b,c.
        var newThread = right.ToList();
        int l;
        int r = 0;
        for (l = 1; l < left.thread.Count; l++)
        {
            var prevCommentID = left.thread[l - 1];
            var nextCommentID = left.thread[l];
            // Searching from the previous match keeps the walk moving forward; an id that appears
            // only before that point is not found, which trips the assertion.
            r = newThread.IndexOf(prevCommentID, r);
            Assert.That(r >= 0, "j >= 0");
            // Inserts only when the successor is not already adjacent, so an id already present
            // elsewhere is moved rather than inserted again.
            if (r >= newThread.Count - 1 || newThread[r + 1] != nextCommentID)
            {
                int existing = newThread.IndexOf(nextCommentID);
                if (existing >= 0 && existing != r)
                {
                    newThread.RemoveAt(existing);
                    if (existing < r) r--;
                }
                newThread.Insert(r + 1, nextCommentID);
            }
        }
        return new(newThread);
    }

    public IEnumerator<DurableId> GetEnumerator() => thread.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public object Clone() => new CommentThread(thread.ToList());
}
