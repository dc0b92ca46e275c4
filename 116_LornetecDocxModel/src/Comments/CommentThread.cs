/*
 * Tracks a comment thread as a flat, ordered list of durable ids that starts at the root. A thread
 * is created from a root comment and grown with Extend in traversal order. Merge combines two
 * threads that share a root into a new thread.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Ids;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Model.Comments;

public sealed class CommentThread : IEnumerable<DurableId>, ICloneable
{
    private readonly List<DurableId> myThread;

    private CommentThread(IEnumerable<DurableId> thread)
    {
        // A List that is passed in is kept, not copied, so the new thread owns the list that Merge
        // builds.
        myThread = thread as List<DurableId> ?? thread.ToList();
    }

    public static CommentThread FromRoot(CommentModern root)
    {
        Assert.That(root.DurableId is not null);
        return new CommentThread([root.DurableId]);
    }

    /// <param name="comments">All non-null</param>
    public void Extend(IEnumerable<CommentModern> comments) =>
        myThread.AddRange(comments.Select(cmt => cmt.DurableId.AssertNotNull()));

    /// <summary>
    /// Starts from a copy of right and walks left pair by pair, so that each id in left ends up
    /// directly after its predecessor. The search for the predecessor starts at the last match. For
    /// example, left [R,A,B] and right [R,C] give [R,A,C] and then [R,A,B,C].
    /// </summary>
    public static CommentThread Merge(CommentThread left, CommentThread right)
    {
        // This function (or rather `Extend`) relies on the comment tree being traversed in
        // pre-order (i.e. parent is appended before children) to be able to match the parents
        // correctly
        Assert.That(left.myThread.First() == right.myThread.First(),
            "cannot merge threads with different roots");

        var result = right.ToList();

        var j = 1;
        var prevMatchedIdx = 0;

        for (; j < left.myThread.Count; j++)
        {
            var parent = left.myThread[j - 1];
            var child = left.myThread[j];

            prevMatchedIdx = result.IndexOf(parent, prevMatchedIdx);

            Assert.That(prevMatchedIdx >= 0, "j >= 0");

            if (prevMatchedIdx < result.Count - 1 && result[prevMatchedIdx + 1] == child)
            {
                continue;
            }

            // A child already present elsewhere is moved rather than inserted again.
            var existing = result.IndexOf(child);
            if (existing >= 0 && existing != prevMatchedIdx)
            {
                result.RemoveAt(existing);
                // Removing an entry that sits before the anchor shifts the anchor down by one, so
                // the insert still lands right after the predecessor.
                if (existing < prevMatchedIdx) prevMatchedIdx--;
            }
            result.Insert(prevMatchedIdx + 1, child);
        }

        return new CommentThread(result);
    }

    public IEnumerator<DurableId> GetEnumerator() => myThread.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    public object Clone() => new CommentThread(myThread.ToList());
}
