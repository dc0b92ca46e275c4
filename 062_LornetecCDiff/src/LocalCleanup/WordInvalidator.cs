using System;
using System.Linq;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.CDiff.LocalCleanup
{
    /// <summary>
    /// Multi-word edits being carved up repeatedly into single letter, tends not to be useful to the reader,
    /// and can <a href="https://github.com/google/diff-match-patch/wiki/Line-or-Word-Diffs#the-quest-for-more-human-diffs" >dramatically slow down</a>
    /// the diffing process.
    /// 
    /// This class attempts to aggregate different confusing splits into larger ones, inspired on Google Diff Match Path's
    /// approach in <code>diff_match_patch.py::diff_cleanupSemantic</code>, by keeping track of how much text is carved off to
    /// the left/right of each split, invalidating the edit if there's not enough context around it.
    /// </summary>
    internal partial class WordInvalidator
    {
        /// <summary>
        /// Only these two characters can sit inside a number, as in "3.14" or "1,000"; they end a
        /// word unless a digit lies on the far side.
        /// </summary>
        private static readonly char[] PunctuationCharacters = {'.', ','};
        private readonly bool _wordLevelChangesEnabled;
        private readonly Predicate<char> _wordBoundary;

        /// <summary>
        /// Extra boundary characters are added to, not swapped for, the default of any non-letter,
        /// non-digit character.
        /// </summary>
        public WordInvalidator(bool wordLevelChangesEnabled, char[]? additionalWordBoundaries = null)
        {
            _wordLevelChangesEnabled = wordLevelChangesEnabled;
            _wordBoundary = GetPredicateFor(additionalWordBoundaries);
        }

        /// <summary>
        /// With no extras given, the predicate skips building a set and tests only
        /// char.IsLetterOrDigit.
        /// </summary>
        private static Predicate<char> GetPredicateFor(char[]? additionalWordBoundaries)
        {
            if (additionalWordBoundaries == null)
            {
                return c => !char.IsLetterOrDigit(c);
            }

            var boundarySet = additionalWordBoundaries.ToHashSet();
            return c => !char.IsLetterOrDigit(c) || boundarySet.Contains(c);
        }

        /// <summary>
        /// Process may swap a stretch of nodes for a single Del/Ins node and hands back its
        /// replacement, so the loop goes on from there and never visits the swapped-out nodes
        /// again.
        /// </summary>
        public void InvalidateWords(EditScript diff)
        {
            for (var curr = diff.FirstOrDefault();
                 curr != null;
                 curr = curr.Next)
            {
                // Only Del/Ins operations should affect this edge case:
                if (curr.Value is Move) continue;

                // Del runs first; if it rewrites the range, the Ins pass then works on the new
                // merged node.
                curr = Process(diff, curr, MemberWhich.Del);
                curr = Process(diff, curr, MemberWhich.Ins);
            }
        }

        private ISkipListNode<Key, Operation>Process(EditScript diff, ISkipListNode<Key, Operation> curr, MemberWhich which)
        {
            // A side that is empty or starts on a boundary character already begins at a word
            // edge, so nothing needs widening.
            if (isWord(curr, which)) return curr;

            Key start = FindStartPosition(diff, curr, which);
            Key end = FindEndPosition(diff, curr, which);
            // The start and end keys stretch the edit back and forward to the nearest word
            // boundary on either side.
            var whereDel = diff.GetRange(start, end);

            // A range made up only of Del/Ins operations is left as it is
            if (whereDel.Values.All(op => op is DelIns)) return curr;
            
            // When the widened range still counts as a clean word edit, the script is left
            // unchanged.
            if (EnsureOnlyEditedWord(whereDel, which)) return curr;
            return ReplaceWithDelInsRange(diff, whereDel);
        }

        private bool isWord(ISkipListNode<Key, Operation> curr, MemberWhich which)
        {
            // Also: are we operating on a word border?
            if (curr.Value is Equal equal)
            {
                // An empty Equal counts as a boundary, so zero-length nodes never trigger
                // widening.
                return equal.Eq.Length == 0 || _wordBoundary(equal.Eq[0]);
            }

            // Any non-Move, non-Equal value is taken to be a DelIns; this cast throws on anything
            // else.
            var delIns = (DelIns)curr.Value;
            switch (which)
            {
                case MemberWhich.Del:
                    return delIns.Del.Length == 0 || _wordBoundary(delIns.Del[0]);
                case MemberWhich.Ins:
                    return delIns.Ins.Length == 0 || _wordBoundary(delIns.Ins[0]);
                default:
                    throw new ArgumentOutOfRangeException(nameof(which), which, null);
            }
        }

        private Key FindStartPosition(EditScript diff, ISkipListNode<Key, Operation> curr, MemberWhich which)
        {
            // How late do we need to invalidate to achieve word-level changes?
            
            // We iterate backwards, and measure distance to next edit boundary, or the current node run out:
            var prev = curr.Prev;
            // The number of characters we need to delete from the start of our word curr is in:
            var stepsBack = -1;
            // The walk runs back over previous nodes until one holds a boundary character; a node
            // with none gives -1 and so 0 steps, and the walk moves on.
            for (;
                 prev != null;
                 prev = prev.Prev
            )
            {
                // If this is a move event then we can't rely on our "distance-to-next-boundary" counter:
                if (prev.Value is Move)
                {
                    // This is inserting a move into an edit script, which is going to be funky.
                    // We just consider it a word-boundary and barrel on.
                    return prev.Key + prev.Value;
                }

                // How many steps back until we hit the last boundary from there:
                stepsBack = 1 + GetStepsBackToLastInvalidChar(prev, which);
                if (stepsBack != 0)
                {
                    break;
                }
            }

            // We've run out of nodes:
            if (prev == null) return diff.Start;

            // If the node is Equal, then we just need to invalidate here, otherwise, we
            // need to factor in the offset of where we begin invalidating in the DEL/INS part
            // of the node:
            if (prev.Value is Equal) return prev.Key + new Key(stepsBack, stepsBack);
            
            // How many steps back until we hit the last boundary in this carve-off:
            var stepsBackInHighlight = 1 + GetStepsBackToLastInvalidChar(prev, oppositeOf(which));
            Key newKey = which == MemberWhich.Del
                ? new Key(stepsBack, stepsBackInHighlight)
                : new Key(stepsBackInHighlight, stepsBack);
            return prev.Key + newKey;
        }

        private int GetStepsBackToLastInvalidChar(
            ISkipListNode<Key, Operation> curr,
            MemberWhich which)
        {
            // The text is reversed, so index 0 is the last character and curPos turns a reversed
            // index back into a forward one.
            var v = getCharSequence(curr.Value, which)
                .Reverse().ToList();
            // We check up to the current position:
            var curPos = v.Count - 1;

            for (var i = 0; i < v.Count;)
            {
                // Takes the first boundary at or after reversed index i, that is, the nearest one
                // going backwards.
                var v1 = v.Skip(i).ToList().FindIndex(invalidWordBoundary);
                if (v1 == -1)
                {
                    // There is no word boundary left in this node.
                    return -1;
                }

                if (!v[i + v1].IsAnyOf(PunctuationCharacters))
                {
                    // We are *not* dealing with a punctuation mark, so we've found our word boundary;
                    return curPos - (i + v1);
                }

                // In the reversed text the character before the mark in forward order is what
                // matters, and it may sit in an earlier node.
                var prevChar = peekUpToPreviousNode(curr, curPos - (i + v1), which);
                if (!prevChar.HasValue)
                {
                    // A mark at the very start of the text ends the word.
                    return curPos - (i + v1);
                }

                // our punctuation mark isn't a decimal point, so we've found our word boundary;
                if (!char.IsDigit(prevChar.Value)) {
                    return curPos - (i + v1);
                }

                // move on to the next character after our punctuation mark:
                i += v1 + 1;
            }

            return -1;
        }
        
        // Checks the previous character, reaching the previous node if it has to
        private static char? peekUpToPreviousNode(
            ISkipListNode<Key, Operation> curr,
            int index,
            MemberWhich which)
        {
            var currString = getCharSequence(curr.Value, which);
            // For an index above 0 the character before it lies in this node; at 0 the search
            // moves back through earlier nodes and skips empty ones.
            if (index > 0)
            {
                return currString[index - 1];
            }

            // We have to check the previous nodes:
            while (curr.Prev != null)
            {
                curr = curr.Prev;
                var prevString = getCharSequence(curr.Value, which);
                if (prevString.Length != 0)
                {
                    return prevString.Last();
                }
            }

            return null;
        }

        private Key FindEndPosition(EditScript diff, ISkipListNode<Key, Operation> curr, MemberWhich which)
        {
            // How far do we need to invalidate to achieve word-level changes?
            
            // We iterate forwards, and measure distance to next edit boundary, or the current node run out:
            var cNext = curr;
            var stepsForward = -1;
            for (;
                 cNext != null;
                 cNext = cNext.Next
            )
            {
                // If this is a move event then we can't rely on our "distance-to-next-boundary" counter:
                if (cNext.Value is Move)
                {
                    // We stop at the start of the move node.
                    return cNext.Key;
                }

                stepsForward = FindStepsForwardToNextInvalidChar(cNext, which);
                if (stepsForward != -1)
                {
                    break;
                }
            }

            // We've run out of nodes:
            if (cNext == null) return diff.End;

            // If the node is Equal, then we just need to invalidate here, otherwise, we
            // need to factor in the offset of where we begin invalidating in the DEL/INS part
            // of the node:
            if (cNext.Value is Equal) return cNext.Key + new Key(stepsForward, stepsForward);
            
            // How many steps forward until we hit the next boundary in this carve-off:
            var stepsForwardInHighlight = FindStepsForwardToNextInvalidChar(cNext, oppositeOf(which));
            // With no boundary on the other side, the range runs to the end of that side's text.
            if (stepsForwardInHighlight == -1)
            {
                // If we have no invalid chars in the other part of the Del/Ins, then
                // we pretend that the invalid step occurs at the end of that part.
                return cNext.Key + (
                    which == MemberWhich.Del
                        ? new Key(stepsForward, cNext.Value.Ins.Length)
                        : new Key(cNext.Value.Del.Length, stepsForward)
                );
            }
            
            Key newKey = which == MemberWhich.Del
                ? new Key(stepsForward, stepsForwardInHighlight)
                : new Key(stepsForwardInHighlight, stepsForward);
            return cNext.Key + newKey;
            
        }
        
        private int FindStepsForwardToNextInvalidChar(
            ISkipListNode<Key, Operation> curr,
            MemberWhich which)
        {
            // Here, unlike the backward search, the indices are forward offsets from the start of
            // the node.
            var v = getCharSequence(curr.Value, which)
                .ToList();

            // We check up to the current position:
            for (var i = 0; i < v.Count;)
            {
                var v1 = v.Skip(i).ToList().FindIndex(invalidWordBoundary);
                if (v1 == -1)
                {
                    // There is no word boundary left in this node.
                    return -1;
                }

                if (!v[i + v1].IsAnyOf(PunctuationCharacters))
                {
                    // We are *not* dealing with a punctuation mark, so we've found our word boundary:
                    return i + v1;
                }

                // For ".", "," the next character decides: in "3.14" the '.' has a digit after it
                // and is skipped, while in "end." it ends the word.
                var nextChar = peekUpToNextNode(curr, i + v1, which);
                if (!nextChar.HasValue)
                {
                    // We found our punctuation mark at the end of the text:
                    return i + v1;
                }

                // Might be a decimal point:
                if (!char.IsDigit(nextChar.Value)) {
                    return i + v1;
                }

                // A decimal point, we do not want to stop at the punctuation
                i += v1 + 1;
            }

            // there wasn't a clean word boundary
            return -1;
        }

        // Checks the next character, reaching the next node if it has to
        private static char? peekUpToNextNode(
            ISkipListNode<Key, Operation> curr,
            int index,
            MemberWhich which)
        {
            var currString = getCharSequence(curr.Value, which);
            // When the mark is the node's last character, the next non-empty node supplies the
            // character after it.
            if (index + 1 < currString.Length)
            {
                return currString[index + 1];
            }

            // We have to check the next nodes:
            while (curr.Next != null)
            {
                curr = curr.Next;
                var nextString = getCharSequence(curr.Value, which);
                if (nextString.Length != 0)
                {
                    return nextString[0];
                }
            }

            return null;
        }
        
        

        private bool EnsureOnlyEditedWord(EditScript whereDel, MemberWhich which)
        {
            var editSummary = new EditScriptStats(whereDel);
            
            if (_wordLevelChangesEnabled)
            {
                var ops = whereDel.Values.ToList();

                // Count the operations up to the first match:
                int maxMatchRunLength = 1 + ops.TakeWhile(op => !(op is Equal)).Count();

                // And the same at the other end:
                int tailMatchRunLength = 1 + ops.EnumerateReversed().TakeWhile(o => !(o is Equal)).Count();

                // Ops between the leading and trailing Equal runs are interior; a Del/Ins there
                // means the range spans several words.
                if (maxMatchRunLength + tailMatchRunLength < ops.Count)
                {
                    if (ops
                        .Skip(maxMatchRunLength)
                        .Take(ops.Count - maxMatchRunLength - tailMatchRunLength)
                        .Any(o => o is DelIns))
                    {
                        return false;
                    }
                }
            }

            switch (which)
            {
                case MemberWhich.Del:
                    // When the range deletes nothing on this side, there is no word to split.
                    if (editSummary.DelLength == 0) return true;
                    // In word mode any text on this side triggers a rewrite.
                    if (_wordLevelChangesEnabled) return false;
                    // Otherwise the range is kept only when unchanged text outweighs the edit and
                    // there is at most one edit, for example 5 equal characters against 2 deleted.
                    return editSummary.EqLength > editSummary.DelLength && editSummary.DelCount <= 1;
                case MemberWhich.Ins:
                    if (editSummary.InsLength == 0) return true;
                    if (_wordLevelChangesEnabled) return false;
                    return editSummary.EqLength > editSummary.InsLength && editSummary.InsCount <= 1;
                default:
                    throw new ArgumentOutOfRangeException(nameof(which), which, null);
            }
        }

        private static ISkipListNode<Key, Operation> ReplaceWithDelInsRange(EditScript diff, EditScript whereDel)
        {
            // The replacement starts at the same key, so ReplaceRange can swap it in over exactly
            // that span.
            var replacement = new EditScript(whereDel.Start.Left, whereDel.Start.Right);
            var (left, right) = whereDel.LeftAndRightText();
            replacement.AppendDelIns(left, right);
            return diff.ReplaceRange(replacement) ?? throw new InvalidOperationException(
                "ReplaceRange returned null"
            );
        }

        private bool invalidWordBoundary(char c) => _wordBoundary(c);
        
        private static MemberWhich oppositeOf(MemberWhich delIns)
        {
            switch (delIns)
            {
                case MemberWhich.Del:
                    return MemberWhich.Ins;
                case MemberWhich.Ins:
                    return MemberWhich.Del;
                default:
                    throw new ArgumentOutOfRangeException(nameof(delIns), delIns, null);
            }
        } 

        private static string getCharSequence(Operation op, MemberWhich which)
        {
            if (op.Op == Op.Eq)
            {
                // Equal text appears on both sides, so which does not matter here.
                return op.Eq.ToString();
            }

            return (which == MemberWhich.Del
                // Del
                ? op.Del
                // Ins
                : op.Ins).ToString();
        }
    }
}
