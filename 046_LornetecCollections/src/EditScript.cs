/*
 * Keeps an ordered script of text edits in a skip list. Each node holds an operation: an Equal
 * run, a labelled DelIns pair or a Move. Each node's key is a pair of positions, Left in the
 * deleted-side text and Right in the inserted-side text, where that operation starts. The public
 * Append methods add operations at _end and then move _end past them. When MergeAdjacentOperations
 * is set, a new operation can be folded into the previous one of the same kind. GetRange,
 * DeleteRange, ReplaceRange and MapDelIns cut and splice sub-scripts by key range. LeftText and
 * RightText rebuild the two texts by concatenating the operations in key order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard;
namespace Lornetec.Collections
{
    public class EditScript : SkipList<Key, Operation>
    {
        /// <summary>
        /// Key where the script begins; it is fixed after construction, and AssertExactIndex sums
        /// operation lengths forward from it.
        /// </summary>
        private readonly Key _start;
        public Key Start
        {
            get { return _start; }
        }

        /// <summary>
        /// Key just past the last appended operation; each public Append sets it to node.Key +
        /// node.Value of the node it wrote or extended.
        /// </summary>
        private Key _end;
        public Key End { get { return _end; } }

        /// <summary>
        /// When true, an append that lands right after an operation of the same kind (and, for
        /// DelIns, the same label) extends that operation's builders instead of adding a node.
        /// </summary>
        private bool _mergeAdjacentOperations;
        public bool MergeAdjacentOperations
        {
            get { return _mergeAdjacentOperations; }
            set { _mergeAdjacentOperations = value; }
        }

        /// <summary>
        /// Starts both the left and right positions at 0.
        /// </summary>
        public EditScript()
            : this(0, 0)
        {
        }

        public EditScript(int delPosition, int insPosition)
        {
            _mergeAdjacentOperations = true;

            _start = new Key(delPosition, insPosition);
            _end = new Key(delPosition, insPosition);
        }

        public EditScript(IEnumerable<Operation> operations, bool mergeAdjacentOperations = true)
        {
            _mergeAdjacentOperations = true;

            MergeAdjacentOperations = mergeAdjacentOperations;
            // Each operation is re-appended by its runtime type through the public Append methods,
            // so keys are recomputed from _end rather than taken from the source, and neighbours
            // may merge when merging is on.
            foreach (Operation operation in operations)
            {
                Equal equal = operation as Equal;
                if (equal != null)
                {
                    AppendEqual(equal.Eq);
                    continue;
                }
                DelIns delIns = operation as DelIns;
                if (delIns != null)
                {
                    AppendDelIns(delIns.Del, delIns.Ins, delIns.Label);
                    continue;
                }
                var move = operation as Move;
                if (move != null)
                {
                    AppendMove(move.Del, move.Ins, move.Id, move.Edits);
                    continue;
                }
                // Operation subtypes other than Equal, DelIns and Move are rejected.
                throw new System.ArgumentException($"unknown operation: {operation}", nameof(operations));
            }
        }

        /**
         * <summary>
         * Returns the <see cref="ISkipListNode{K,V}"/> containing the value <code>k</code>. If <code>k</code> is not
         * present in the list and <code>lessThanEq</code> is true, returns the node containing the greatest value less
         * than <code>k</code>. Otherwise, or if there are no values in the list less than <code>k</code>, it returns
         * the node containing the smallest element in the list, or null if the list is empty.
         * </summary>
         * <see cref="SearchLeft"/>
         * <see cref="SearchRight"/> 
         **/
        private ISkipListNode<Key, Operation> Search<T>(T k,
            Func<Key, T, int> comparer, bool lessThanEq)
        {
            SkipListNode x = _head;
            SkipListNode y = _head;
            // Descends from the highest level, keeping x as the last node whose key compares < k;
            // y ends as the first node past x on level 0.
            for (int i = _levelHint - 1; i >= 0; i--)
            {
                y = x.Nexts[i];
                while (y != null && comparer(y.Key, k) < 0)
                {
                    x = y;
                    y = x.Nexts[i];
                }
            }
            Assert.That(x == _head || !(comparer(x.Key, k) > 0), $"{x.Key} should be <= {k}");
            Assert.That(y == null || comparer(y.Key, k) >= 0, "y == null || comparer(y.Key, k) >= 0");
            // On an exact match the walk continues past every following node that compares equal
            // and returns the last of them, because an insert-only DelIns and the node after it
            // can share the same Left value.
            if (y != null && comparer(y.Key, k) == 0)
            {
                while (y.Next != null && comparer(y.Next.Key, k) == 0)
                    y = (SkipListNode) y.Next;
                return y;
            }
            return lessThanEq && x != _head ? x : this.FirstOrDefault();
        }

        public ISkipListNode<Key, Operation> SearchLeft(int left, bool lessThanEq = true)
        {
            // Compares only the Left coordinate. Example: with Equal "ab" at (0,0), DelIns
            // ("","x") at (2,2) and Equal "c" at (2,3), SearchLeft(2) matches (2,2) first and then
            // returns (2,3).
            return Search(left, (k, v) => k.Left.CompareTo(v), lessThanEq);
        }

        public ISkipListNode<Key, Operation> SearchRight(int right, bool lessThanEq = true)
        {
            // Right-side counterpart of SearchLeft, comparing only Key.Right.
            return Search(right, (k, v) => k.Right.CompareTo(v), lessThanEq);
        }

        public string GetTextBeforePoint(Side side, int pos, int maxLen)
        {
            return GetTextRelativeToPoint(side, pos, maxLen, Side.Left);
        }

        public string GetTextAfterPoint(Side side, int pos, int maxLen)
        {
            return GetTextRelativeToPoint(side, pos, maxLen, Side.Right);
        }

        /// <summary>
        /// Finds the node covering pos on the chosen side and takes the part of its text before or
        /// after pos. It then walks to neighbouring nodes in the chosen direction, adding their
        /// whole texts until at least maxLen characters are gathered or the list ends. The result
        /// can be longer than maxLen because whole node texts are added. Example: with a single
        /// Equal "hello" at (0,0) and pos 3, the text after the point is "lo" and the text before
        /// it is "hel".
        /// </summary>
        private string GetTextRelativeToPoint(Side side, int pos, int maxLen, Side direction)
        {
            SkipListNode opNode;
            int textPos;
            Func<SkipListNode, string> nodeText;
            if (side == Side.Left)
            {
                opNode = (SkipListNode) SearchLeft(pos);
                textPos = opNode.Key.Left;
                nodeText = n => n.Value.LeftText;
            }
            else
            {
                opNode = (SkipListNode) SearchRight(pos);
                textPos = opNode.Key.Right;
                nodeText = n => n.Value.RightText;
            }
            Func<SkipListNode, SkipListNode> nextNode;
            IList<string> text = new List<string>();

            // Offset of pos inside the found node; pos must fall within that node's text,
            // otherwise Substring throws ArgumentOutOfRangeException.
            var offset = pos - textPos;
            if (direction == Side.Left)
            {
                text.Add(nodeText(opNode).Substring(0, offset));
                nextNode = n => (SkipListNode) n.Prev;
            }
            else
            {
                text.Add(nodeText(opNode).Substring(offset));
                nextNode = n => (SkipListNode) n.Next;
            }

            var textLength = text.First().Length;
            while (textLength < maxLen && nextNode(opNode) != null)
            {
                opNode = nextNode(opNode);
                var newText = nodeText(opNode);
                // Empty texts, such as the left side of an insert-only DelIns, are skipped but the
                // walk goes on past them.
                if (newText.IsNullOrEmpty()) continue;
                text.Add(newText);
                textLength += newText.Length;
            }
            IEnumerable<string> orderedText = text;
            if (direction == Side.Left)
            {
                // Left-direction pieces were gathered moving backward, so they are reversed to
                // restore document order before being joined.
                orderedText = text.Reverse();
            }
            return orderedText.StringConcat();
        }

        /// <summary>
        /// Places an Equal at key. An empty list, or a key before the first node, gets a new node.
        /// Otherwise the node found at key must end exactly at key, as the assert checks. If that
        /// node is an Equal and merging is on, eq is appended to its builder and the existing node,
        /// with its earlier key, is returned.
        /// </summary>
        private ISkipListNode<Key, Operation> AppendOperation(StringBuilder eq, Key key)
        {
            if (IsEmpty())
                return Insert(key, new Equal(eq));

            var firstNodeKeyOp = this.FirstOrDefault();
            if (firstNodeKeyOp != null && firstNodeKeyOp.Key > key)
            {
                return Insert(key, new Equal(eq));
            }

            try
            {
                var node = Search(key, true);
                var lastOp = node.Value;
                Assert.That(key == node.Key + lastOp, "key == node.Key + lastOp");
                if (lastOp.Op == Op.Eq && MergeAdjacentOperations)
                {
                    lastOp.Eq.Append(eq);
                    return node;
                }
            }
            catch (KeyNotFoundException)
            {
            }
            // Reached when the preceding node is not an Equal, merging is off, or the search threw
            // KeyNotFoundException.
            return Insert(key, new Equal(eq));
        }

        /// <summary>
        /// An empty builder adds nothing, returns null and leaves _end unchanged.
        /// </summary>
        public ISkipListNode<Key, Operation> AppendEqual(StringBuilder eq)
        {
            if (eq.Length == 0)
                return null;
            var node = AppendOperation(eq, _end);
            Assert.That(_end + new Key(eq.Length, eq.Length) == node.Key + node.Value,
                "_end + new Key(eq.Length, eq.Length) == node.Key + node.Value");
            // Correct whether a node was merged or created. Example: _end (3,3), previous Equal
            // "ab" at (1,1) merged with "c" gives (1,1) + "abc" = (4,4).
            _end = node.Key + node.Value;
            return node;
        }

        public ISkipListNode<Key, Operation> AppendEqual(string eq)
        {
            return AppendEqual(new StringBuilder(eq));
        }

        /// <summary>
        /// Mirrors AppendOperation for DelIns, but merges only into a preceding DelIns whose label
        /// equals label.
        /// </summary>
        private ISkipListNode<Key, Operation> AppendDelIns(StringBuilder del, StringBuilder ins, Key key, DelInsLabel label)
        {
            if (IsEmpty())
                return Insert(key, new DelIns(del, ins, label));

            var firstNodeKeyOp = this.FirstOrDefault();
            if (firstNodeKeyOp != null && firstNodeKeyOp.Key > key)
            {
                return Insert(key, new DelIns(del, ins, label));
            }

            try
            {
                var node = Search(key, true);
                var lastOp = node.Value;
                Assert.That(key == node.Key + lastOp, "key == node.Key + lastOp");
                if (lastOp.Op == Op.DelIns && ((DelIns) lastOp).Label == label && MergeAdjacentOperations)
                {
                    lastOp.Del.Append(del);
                    lastOp.Ins.Append(ins);
                    return node;
                }
            }
            catch (KeyNotFoundException)
            {
            }
            return Insert(key, new DelIns(del, ins, label));
        }

        public ISkipListNode<Key, Operation> AppendDelIns(StringBuilder del, StringBuilder ins,
            DelInsLabel label = DelInsLabel.None)
        {
            // Rejected only when both sides are empty; a pure insert or pure delete is kept.
            if (del.Length == 0 && ins.Length == 0)
                return null;

            var node = AppendDelIns(del, ins, _end, label);
            Assert.That(_end + new Key(del.Length, ins.Length) == node.Key + node.Value,
                "_end + new Key(del.Length, ins.Length) == node.Key + node.Value");
            // Example: with _end (5,5), AppendDelIns("ab","xyz") leaves _end at (7,8).
            _end = node.Key + node.Value;
            return node;
        }

        public ISkipListNode<Key, Operation> AppendDelIns(string del, string ins,
            DelInsLabel label = DelInsLabel.None)
        {
            return AppendDelIns(new StringBuilder(del), new StringBuilder(ins), label);
        }

        /// <summary>
        /// Moves are never merged; each gets its own node at key.
        /// </summary>
        private ISkipListNode<Key, Operation> AppendMove(StringBuilder cut, StringBuilder paste, int moveId,
            EditScript edits, Key key)
        {
            return Insert(key, new Move(cut, paste, moveId, edits));
        }

        public ISkipListNode<Key, Operation> AppendMove(StringBuilder cut, StringBuilder paste, int moveId,
            EditScript edits)
        {
            // A move with empty cut and paste text adds nothing and returns null.
            if (cut.Length == 0 && paste.Length == 0)
                return null;

            var node = AppendMove(cut, paste, moveId, edits, _end);
            Assert.That(_end + new Key(cut.Length, paste.Length) == node.Key + node.Value,
                "_end + new Key(cut.Length, paste.Length) == node.Key + node.Value");
            _end = node.Key + node.Value;
            return node;
        }

        public ISkipListNode<Key, Operation> AppendMove(string del, string ins, int moveId, EditScript edits)
        {
            return AppendMove(new StringBuilder(del), new StringBuilder(ins), moveId, edits);
        }

        /// <summary>
        /// Attempt to merge the node with the node after it.
        /// </summary>
        /// <param name="node">Node to merge with the node after it.</param>
        private void MergeWithNext(ISkipListNode<Key, Operation> node)
        {
            if (!MergeAdjacentOperations) return;
            var nextNode = node?.Next;
            if (nextNode == null) return;

            var op = node.Value;
            var nextOp = nextNode.Value;
            if (nextOp.Op != op.Op) return;

            switch (nextOp)
            {
                case DelIns delIns:
                    // DelIns pairs with different labels stay separate.
                    if (delIns.Label != ((DelIns) op).Label) return;
                    op.Del.Append(nextOp.Del);
                    op.Ins.Append(nextOp.Ins);
                    break;
                case Equal _:
                    op.Eq.Append(nextOp.Eq);
                    break;
                // Moves are never merged with each other.
                case Move _:
                    return;
                default:
                    throw new System.InvalidOperationException($"unknown Operation: {nextOp}");
            }
            Delete(nextNode.Key, out _);
        }

        /// <summary>
        /// Replays replacement's nodes at their own keys, not at _end, so those keys must already
        /// fit the gap left by DeleteRange. Through the private appends, the first replayed
        /// operation can merge into the node before it. Afterwards the last written node is merged
        /// with the node after it. Returns the first node written, which may be an earlier node
        /// that absorbed the first operation. An empty replacement returns null, and
        /// MergeWithNext(null) returns at once.
        /// </summary>
        private ISkipListNode<Key, Operation> InternalReplaceRange(EditScript replacement)
        {
            ISkipListNode<Key, Operation> node = null;
            ISkipListNode<Key, Operation> result = null;
            foreach (var n in replacement)
            {
                var op = n.Value;
                var at = n.Key;
                switch (op)
                {
                    case DelIns delIns:
                        node = AppendDelIns(delIns.Del, delIns.Ins, at, delIns.Label);
                        break;
                    case Move move:
                        node = AppendMove(move.Del, move.Ins, move.Id, move.Edits, at);
                        break;
                    case Equal _:
                        node = AppendOperation(op.Eq, at);
                        break;
                    default:
                        throw new ArgumentException($"unknown Operation: {op}", nameof(replacement));
                }

                if (result == null)
                {
                    result = node;
                }
            }

            MergeWithNext(node);

            return result;
        }

        public EditScript MapDelIns(Func<Key, string, string, EditScript> map)
        {
            // Keys are snapshotted with ToArray because the loop deletes and inserts nodes while
            // iterating.
            foreach (var key in this.ToArray().Where(op => op.Value.Op == Op.DelIns).Select(op => op.Key))
            {
                Delete(key, out var op);
                var delIns = op;
                var del = delIns.Del.ToString();
                var ins = delIns.Ins.ToString();
                // The DelIns node is already removed at this point, and map must return a script
                // that spans exactly its range. Example: DelIns ("ab","xy") at (3,3) needs a
                // result whose _start is (3,3) and whose _end is (5,5).
                var newEdits = map(key, del, ins);
                if (key != newEdits._start || key + new Key(del.Length, ins.Length) != newEdits._end)
                {
                    throw new System.ArgumentException(
                        $"Return value of map must start and end at the correct positions. " +
                        $"Key = {key}, edits._start = {newEdits._start}, edits._end = {newEdits._end}, " +
                        $"del.Length = {del.Length}, ins.Length = {ins.Length}", nameof(map));
                }
                // The replacement must also spell the same deleted and inserted text as the DelIns
                // it replaces.
                Assert.That(Equals(newEdits.LeftAndRightText(), (del, ins)), "map is insane");
                InternalReplaceRange(newEdits);
            }
            return this;
        }

        /// <summary>
        /// Lazily yields nodes from the one found for start, or from the first node if that search
        /// throws KeyNotFoundException, while their keys are below end. Callers take a ToArray
        /// snapshot before changing the list.
        /// </summary>
        private IEnumerable<ISkipListNode<Key, Operation>> InternalSearch(Key start, Key end)
        {
            ISkipListNode<Key, Operation> node;
            try
            {
                node = InternalSearch(start, true);
            }
            catch (KeyNotFoundException)
            {
                node = this.FirstOrDefault();
            }
            while (node != null && node.Key < end)
            {
                yield return node;
                node = node.Next;
            }
        }

        /// <summary>
        /// Clips text that occupies [textPosition, textPosition + text.Length) to the window
        /// [start, end). Example: "hello" at 10 with window [12,14) gives s=2 and e=4, so the
        /// result is "ll".
        /// </summary>
        private static string Range(string text, int textPosition, int start, int end)
        {
            Assert.That(start <= end, "start must be <= end.");

            if (start <= textPosition && textPosition + text.Length <= end)
            {
                return text;
            }
            if (textPosition + text.Length <= start || textPosition > end)
            {
                return string.Empty;
            }
            var s = System.Math.Max(0, start - textPosition);
            var e = System.Math.Min(end - textPosition, text.Length);
            Assert.That(e >= s, "e >= s");
            return text.Substring(s, e - s);
        }

        /// <summary>
        /// Builds a new script starting at start that copies every node overlapping [start, end),
        /// clipping each side separately and inheriting the merge flag. Pieces clipped to empty on
        /// both sides are dropped, because the Append methods return null for them.
        /// </summary>
        public EditScript GetRange(Key start, Key end)
        {
            if (start > end)
                throw new System.ArgumentException($"start {start} must be <= end {end}");

            var nodes = InternalSearch(start, end).ToArray();
            var result = new EditScript(start.Left, start.Right) {MergeAdjacentOperations = MergeAdjacentOperations};

            foreach (var node in nodes)
            {
                var key = node.Key;
                var op = node.Value;
                switch (op)
                {
                    case Equal _:
                    {
                        // Equal text is clipped by Left positions only.
                        var eq = Range(op.Eq.ToString(), key.Left, start.Left, end.Left);
                        result.AppendEqual(eq);
                        break;
                    }
                    case DelIns delIns:
                    {
                        var del = Range(op.Del.ToString(), key.Left, start.Left, end.Left);
                        var ins = Range(op.Ins.ToString(), key.Right, start.Right, end.Right);
                        result.AppendDelIns(del, ins, delIns.Label);
                        break;
                    }
                    case Move move:
                    {
                        var del = Range(op.Del.ToString(), key.Left, start.Left, end.Left);
                        var ins = Range(op.Ins.ToString(), key.Right, start.Right, end.Right);
                        // The clipped move keeps the original Id and the same Edits reference.
                        result.AppendMove(del, ins, move.Id, move.Edits);
                        break;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Removes the front of node up to end and re-inserts the remainder keyed at end. The key
        /// must change because a node's key is its start position in the skip list.
        /// </summary>
        private void TrimNodeFrom(Key end, ISkipListNode<Key, Operation> node)
        {
            var op = node.Value;
            Assert.That(op.Op != Op.Move, "cannot trim move!");
            var nodeEnd = end + op;
            Assert.That(end > node.Key && end <= nodeEnd, "end > node.Key && end <= nodeEnd");

            if (op.Op != Op.Eq)
            {
                // StringBuilder.Remove edits the builder in place and returns it, so the
                // re-inserted DelIns reuses the same builders.
                var del = op.Del.Remove(0, end.Left - node.Key.Left);
                var ins = op.Ins.Remove(0, end.Right - node.Key.Right);
                Delete(node.Key, out _);
                switch (op)
                {
                    case DelIns delIns:
                        Insert(end, new DelIns(del, ins, delIns.Label));
                        return;
                    case Move _:
                        Assert.That(false, "dont trim moves!");
                        return;
                }
                return;
            }
            var eq = op.Eq.Remove(0, end.Left - node.Key.Left);
            Delete(node.Key, out _);
            Insert(end, new Equal(eq));
        }

        /// <summary>
        /// Cuts node's text back to what lies before start by truncating its builders in place. The
        /// key stays the same, so no re-insertion is needed. Example: Equal "hello" at (0,0) with
        /// start (2,2) leaves "he".
        /// </summary>
        private static void TrimNodeTo(Key start, ISkipListNode<Key, Operation> node)
        {
            var nodeStart = node.Key;
            Assert.That(start > nodeStart, $"start {start} should be > nodeStart {nodeStart}");
            var op = node.Value;
            Assert.That(op.Op != Op.Move, "cannot overwrite move!");
            if (op.Op != Op.Eq)
            {
                var delLength = start.Left - nodeStart.Left;
                op.Del.Remove(delLength, op.Del.Length - delLength);

                var insLength = start.Right - nodeStart.Right;
                op.Ins.Remove(insLength, op.Ins.Length - insLength);
                return;
            }
            var eqLength = start.Left - nodeStart.Left;
            op.Eq.Remove(eqLength, op.Eq.Length - eqLength);
        }

        /// <summary>
        /// Removes the text between start and end, which can leave a gap in the keys for
        /// ReplaceRange to fill. _start and _end are not changed here.
        /// </summary>
        public EditScript DeleteRange(Key start, Key end)
        {
            var nodes = InternalSearch(start, end).ToArray();
            if (nodes.Length == 0)
                return this;

            // When a single node overlaps the range, there are four cases: the exact node is
            // deleted, the tail is trimmed, the head is trimmed, or the node is split around the
            // range.
            if (nodes.Length == 1)
            {
                var node = nodes[0];
                var nodeStart = node.Key;
                var nodeEnd = node.Key + node.Value;

                if (start == nodeStart && end == nodeEnd)
                {
                    Delete(start, out _);
                }
                else if (end == nodeEnd)
                {
                    TrimNodeTo(start, node);
                }
                else if (start == nodeStart)
                {
                    TrimNodeFrom(end, node);
                }
                else
                {
                    // Split case. Example: Equal "abcdef" at (0,0) with range (2,2)-(4,4) inserts
                    // "ef" at (4,4), then trims the original node to "ab".
                    var op = node.Value;
                    if (op.Op != Op.Eq)
                    {
                        var del = op.Del.ToString().Substring(end.Left - node.Key.Left);
                        var ins = op.Ins.ToString().Substring(end.Right - node.Key.Right);
                        switch (op)
                        {
                            case DelIns delIns:
                                Insert(end, new DelIns(del, ins, delIns.Label));
                                break;
                            case Move _:
                                Assert.That(false, "don't trim moves!");
                                break;
                        }
                    }
                    else
                    {
                        // An Equal advances Left and Right together, so both offsets into it must
                        // match.
                        Assert.That(end.Left - node.Key.Left == end.Right - node.Key.Right,
                            "deletion range is out of whack");
                        var eq = op.Eq.ToString().Substring(end.Left - node.Key.Left);
                        Insert(end, new Equal(eq));
                    }
                    TrimNodeTo(start, node);
                }
                return this;
            }
            // The first node is trimmed when the range starts inside it; otherwise the range
            // starts exactly at its key and it is deleted.
            if (start > nodes[0].Key)
            {
                TrimNodeTo(start, nodes[0]);
            }
            else
            {
                Delete(start, out _);
            }
            var lastNodeIndex = nodes.Length - 1;
            // The last node is trimmed when the range ends inside it; otherwise it is deleted
            // whole.
            if (end < nodes[lastNodeIndex].Key + nodes[lastNodeIndex].Value)
            {
                TrimNodeFrom(end, nodes[lastNodeIndex]);
            }
            else
            {
                Delete(nodes[lastNodeIndex].Key, out _);
            }
            // Every node strictly between the first and the last lies fully inside the range.
            for (var i = 1; i < lastNodeIndex; ++i)
            {
                Delete(nodes[i].Key, out _);
            }
            return this;
        }

        /// <summary>
        /// The range to replace is taken from replacement's own _start and _end. Its left and right
        /// texts must equal those of the existing range, so only the way the text is split into
        /// operations changes. The old range is then deleted and the new nodes are spliced in.
        /// Returns the result of InternalReplaceRange.
        /// </summary>
        public ISkipListNode<Key, Operation> ReplaceRange(EditScript replacement)
        {
            var start = replacement._start;
            var end = replacement._end;
            var replaced = GetRange(start, end);
            if (!Equals(replaced.LeftAndRightText(), replacement.LeftAndRightText()))
            {
                throw new ArgumentException(
                    "replacement must match the left and right text of the replaced range.", nameof(replacement));
            }
            DeleteRange(start, end);
            return InternalReplaceRange(replacement);
        }

        public override string ToString()
        {
            // Lists operations only; ToKeyValueString also shows keys.
            return "[" + string.Join(", ", Values) + "]";
        }

        public (string left, string right) LeftAndRightText()
        {
            var left = new StringBuilder();
            var right = new StringBuilder();
            foreach (var op in Values)
            {
                // DelIns and Move both add Del to the left text and Ins to the right text; an
                // Equal adds the same text to both.
                if (op.Op != Op.Eq)
                {
                    left.Append(op.Del);
                    right.Append(op.Ins);
                }
                else
                {
                    left.Append(op.Eq);
                    right.Append(op.Eq);
                }
            }
            return (left.ToString(), right.ToString());
        }

        public string LeftText()
        {
            var left = new StringBuilder();
            foreach (var op in Values)
            {
                left.Append(op.Op != Op.Eq ? op.Del : op.Eq);
            }
            return left.ToString();
        }

        public string RightText()
        {
            var right = new StringBuilder();
            foreach (var op in Values)
            {
                right.Append(op.Op != Op.Eq ? op.Ins : op.Eq);
            }
            return right.ToString();
        }

        public string ToKeyValueString()
        {
            return "[" + string.Join(", ", this) + "]";
        }

        /// <summary>
        /// Runs only when the DEBUG_EDITSCRIPT symbol is defined, since calls to a Conditional
        /// method are otherwise left out. It checks that each key equals the running sum of the
        /// preceding operations from _start, and that the total ends at _end.
        /// </summary>
        [Conditional("DEBUG_EDITSCRIPT")]
        private void AssertExactIndex()
        {
            if (IsEmpty())
                return;

            Key k = _start;
            var i = 0;
            foreach (var node in this.AsEnumerable())
            {
                if (!node.Key.Equals(k))
                {
                    Assert.That(false, new StringBuilder().AppendLine(ToKeyValueString())
                        .AppendFormat("Bad index at position {0}: ", i)
                        .AppendFormat("Expected {0}, found {1}", k, node.Key)
                        .ToString());
                }
                k += node.Value;
                ++i;
            }
            if (k != _end)
            {
                Assert.That(false, new StringBuilder().AppendLine(ToKeyValueString())
                    .AppendFormat("_end is {0} but should be {1}", _end, k)
                    .ToString());
            }
        }
    }
}
