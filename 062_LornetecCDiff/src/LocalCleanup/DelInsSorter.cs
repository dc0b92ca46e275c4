#nullable enable
using Lornetec.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.CDiff.LocalCleanup
{
    /// <summary>
    /// A hack to prefer the pattern [delete, insert] over [insert, delete].
    /// 
    /// If I saw how this hack works better, I'd implement it differently.  As it is unlikely I'll
    /// have time to think about it, we'll just have a hack.
    /// </summary>
    internal static class DelInsSorter
    {
        /// <summary>
        /// Sort deletions before insertions where possible.
        /// </summary>
        public static EditScript SortDelsBeforeIns(EditScript diff)
        {
            // Walks the script node by node. Every node from c onward is either skipped one at a
            // time or jumped over by a whole processed range, so the loop ends at the list's end.
            ISkipListNode<Key, Operation>? c = diff.FirstOrDefault();
            while (c is not null)
            {
                // Only a Move triggers reordering. A run made only of DelIns nodes with no Move in
                // it is left in its original order.
                if (c.Value.Op != Op.Move)
                {
                    c = c.Next;
                    continue;
                }

                // Consume a contiguous range of ops that contain insertions and deletions interspersed with moves.
                var startNode = FirstOccurrenceBefore(c)?.Next ?? diff.FirstOrDefault()!;
                Utilities.NetStandard.Diagnostics.Assert.That(startNode is not null, "startNode cannot be null is there is at least one move");
                // The range ends at the closest following Eq. When none follows, endNode is null
                // and the range runs to the end of the script.
                var endNode = FirstOccurrenceAfter(c)!;

                var del = new List<Operation>();
                var ins = new List<Operation>();

                var curr = startNode;
                while (curr != endNode)
                {
                    var prev = curr.Value;
                    switch (prev)
                    {
                        // The range is bounded by Eq nodes on both sides, so an Eq should never
                        // appear inside it.
                        case Equal: Utilities.NetStandard.Diagnostics.Assert.That(false, "should not be Op.Eq"); break;
                        case DelIns wrap:
                            // Each op is split into a delete-only part and an insert-only part,
                            // and empty halves are dropped. The label or move id and edits go with
                            // each half, so one Move may appear twice: once among the deletions
                            // and once among the insertions.
                            if (prev.Del.Length > 0) del.Add(new DelIns(prev.Del, null, wrap.Label));
                            if (prev.Ins.Length > 0) ins.Add(new DelIns(null, prev.Ins, wrap.Label));
                            break;
                        case Move wrap:
                            if (prev.Del.Length > 0) del.Add(new Move(prev.Del, null, wrap.Id, wrap.Edits));
                            if (prev.Ins.Length > 0) ins.Add(new Move(null, prev.Ins, wrap.Id, wrap.Edits));
                            break;
                    }
                    curr = curr.Next;
                }

                // The new range is keyed at startNode so that it takes the place of the consumed
                // nodes. All deletions are appended first and all insertions after them, each
                // group keeping its relative order.
                var range = new EditScript(startNode.Key.Left, startNode.Key.Right);
                foreach (var change in del)
                {
                    switch (change)
                    {
                        case Move move:
                            range.AppendMove(move.Del.ToString(), null, move.Id, move.Edits);
                            break;
                        case DelIns delIns:
                            range.AppendDelIns(delIns.Del.ToString(), null, delIns.Label);
                            break;
                    }
                }
                foreach (var change in ins)
                {
                    switch (change)
                    {
                        case Move move:
                            range.AppendMove(null, move.Ins.ToString(), move.Id, move.Edits);
                            break;
                        case DelIns delIns:
                            range.AppendDelIns(null, delIns.Ins.ToString(), delIns.Label);
                            break;
                    }
                }
                diff.ReplaceRange(range);
                // Processing resumes at the bounding Eq, which the first check then steps past.
                // When endNode is null the loop ends.
                c = endNode;
            }

            return diff;
        }

        /// <summary>
        /// Finds the closest preceding node which is an Eq operation.
        /// </summary>
        private static ISkipListNode<Key, Operation>? FirstOccurrenceBefore(
            ISkipListNode<Key, Operation> c)
        {
            // Walks backward without stopping at other Moves, so a run containing several Moves is
            // handled as one range.
            for (var curr = c.Prev; curr is not null; curr = curr.Prev)
            {
                if (curr.Value.Op == Op.Eq)
                {
                    return curr;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the closest following node which is an Eq operation.
        /// </summary>
        private static ISkipListNode<Key, Operation>? FirstOccurrenceAfter(
            ISkipListNode<Key, Operation> c)
        {
            for (var curr = c.Next; curr is not null; curr = curr.Next)
            {
                if (curr.Value.Op == Op.Eq)
                {
                    return curr;
                }
            }

            return null;
        }
    }
}
