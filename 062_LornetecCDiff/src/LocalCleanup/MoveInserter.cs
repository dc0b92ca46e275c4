/*
 * Rewrites an edit script so that each given pair of matching changes becomes an explicit move.
 * The first change's text is deleted as a move on the left side, and the second's is inserted as a
 * move on the right, both carrying the same inner diff of the two texts. For each pair it measures
 * how much of each side is already covered by Equal operations. It skips pairs that are mostly
 * matched already or that the inner diff would not improve enough. GetRightPos and GetLeftPos
 * translate a position on one side to the other through the node that SearchLeft or SearchRight
 * returns, and each accepted pair changes the script in place with two ReplaceRange calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.CDiff.LocalCleanup
{
    internal static class MoveInserter
    {
        /// <summary>
        /// In each pair, a supplies the left-side span (LeftPos, Length) and b the right-side span
        /// (RightPos, Length). leftText and rightText must be the texts that the diff's positions
        /// refer to.
        /// </summary>
        public static void InsertMoves(EditScript diff,
            IEnumerable<(Change a, Change b)> moves, string leftText, string rightText)
        {
            foreach ((Change a, Change b) in moves)
            {
                var xPos = a.LeftPos;
                string x = leftText.Substring(xPos, a.Length);
                var yPos = GetRightPos(diff, xPos);

                var rPos = GetRightPos(diff, xPos + a.Length);
                Assert.That(rPos >= yPos, "y1 >= y0");
                EditScript yPart = diff.GetRange(new Key(xPos, yPos), new Key(xPos + a.Length, rPos));
                // yLen counts how many characters of x are already matched as Equal; with a.Length
                // 30, any yLen above 19.8, so 20 or more, makes the pair be skipped below.
                var yLen = yPart.Values.Where(op => op is Equal).Sum(eq => eq.Eq.Length);

                var yPos_ = b.RightPos;
                string y = rightText.Substring(yPos_, b.Length);
                var xPos_ = GetLeftPos(diff, yPos_);

                var lPos = GetLeftPos(diff, yPos_ + b.Length);
                Assert.That(lPos >= xPos_, "x1 >= x0");
                var xLen = diff.GetRange(new Key(xPos_, yPos_), new Key(lPos, yPos_ + b.Length)).Values
                    .Where(op => op is Equal)
                    .Sum(eq => eq.Eq.Length);
                if ((yLen > 0.66f * a.Length) || (xLen > 0.66f * b.Length))
                {
                    continue;
                }
                
                var inner = SuffixAutomaton.BasicDiff(x, y);
                // Does having diff in x help us? If not then continue.
                var innerEqLen = inner.Values.Where(op => op is Equal).Sum(eq => eq.Eq.Length);
                // Example: if inner finds 25 equal characters, the move is kept only while both
                // yLen and xLen are at most 16.5, that is 16 or less.
                if (Math.Max(yLen, xLen) > 0.66f * innerEqLen)
                {
                    continue;
                }

                // The replacement for x's range starts with the move that removes x, then re-emits
                // each operation of that range with its left text dropped, so Equal text turns
                // into an insertion of its right text.
                var newDiff = new EditScript(xPos, yPos);
                newDiff.AppendMove(x, null, a.MoveId, inner);
                foreach (Operation op in yPart.Values)
                {
                    switch (op)
                    {
                        case Equal eq:
                            newDiff.AppendDelIns(null, eq.RightText);
                            break;
                        case DelIns delIns:
                            newDiff.AppendDelIns(null, delIns.RightText, delIns.Label);
                            break;
                        case Move move:
                            newDiff.AppendMove(null, move.RightText, move.Id, move.Edits);
                            break;
                    }
                }

                diff.ReplaceRange(newDiff);

                // Positions are looked up again on the modified script, since the first
                // ReplaceRange changed its nodes.
                xPos_ = GetLeftPos(diff, yPos_ );
                lPos = GetLeftPos(diff, yPos_ + b.Length);

                var xPart = diff.GetRange(new Key(xPos_, yPos_), new Key(lPos, yPos_ + b.Length));
                var otherNewDiff = new EditScript(xPos_, yPos_);
                foreach (Operation op in xPart.Values)
                {
                    switch (op)
                    {
                        case Equal eq:
                            otherNewDiff.AppendDelIns(eq.LeftText, null);
                            break;
                        case DelIns delIns:
                            otherNewDiff.AppendDelIns(delIns.LeftText, null, delIns.Label);
                            break;
                        case Move move:
                            otherNewDiff.AppendMove(move.LeftText, null, move.Id, move.Edits);
                            break;
                    }
                }
                // Here the move that inserts y goes after the left-only operations, with the same
                // inner diff as the deletion of x but b's MoveId.
                otherNewDiff.AppendMove(null, y, b.MoveId, inner);
                diff.ReplaceRange(otherNewDiff);
            }
        }

        public static int GetRightPos(EditScript diff, int leftPos)
        {
            // For an Equal node the offset into it carries over, otherwise the node's right start
            // is used; e.g. an Equal node keyed (10,14) maps leftPos 13 to 17.
            var node = diff.SearchLeft(leftPos, true) ?? throw new InvalidOperationException($"No node before leftPos={leftPos}");
            var (left, right) = node.Key;
            return right + (node.Value.Op == Op.Eq ? (leftPos - left) : 0);
        }

        public static int GetLeftPos(EditScript diff, int rightPos)
        {
            // For a non-Equal node the result is its left start plus its deleted length; e.g. a
            // DelIns keyed (10,14) deleting 3 characters gives 13, while an Equal node keyed
            // (10,14) maps rightPos 15 to 11.
            var node = diff.SearchRight(rightPos, true) ?? throw new InvalidOperationException($"No node before rightPos={rightPos}");
            var (left, right) = node.Key;
            return left + (node.Value.Op == Op.Eq ? (rightPos - right) : node.Value.Del.Length);
        }
    }
}
