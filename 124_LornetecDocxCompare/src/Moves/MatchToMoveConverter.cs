using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Docx.Compare.Diff;
using Lornetec.Docx.Compare.Diff.LocalCleanup;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.Docx.Compare.Moves
{
    /// <summary>
    /// Converts certain matches in an edit script into matching delete + insert, or into moves.
    /// </summary>
    /// <remarks>
    /// <para>All algorithms in this class are based on a reasonable assumption that there will be
    /// only a small number of matching sequences compared to the total number of changed sequences.
    /// Based on this assumption, all matching sequences longer than threshold are kept in memory,
    /// hashed by their position, and compared with each other.</para>
    /// </remarks>
    internal sealed class MatchToMoveConverter
    {
        /// <summary>
        /// Groups of matches this far apart from each other _may_ be considered for conversion into moves.
        /// </summary>
        private const int HeuristicMax = 50;

        /// <summary>
        /// We use this heuristic to convert the distance of <see cref="MatchGroup"/>s (an integer)
        /// into a score that is comparable with move threshold.
        /// </summary>
        private static float Heuristic(int x) => HeuristicMax * (float)x / (20 + x);

        /// <summary>
        /// Matches of this length will be converted into a move on next flush (if far enough apart).
        /// </summary>
        private readonly int _moveThreshold;

        /// <summary>
        /// Sequential id assigned to each <see cref="Move"/> in the edit script. Monotonically increasing.
        /// </summary>
        private int _moveId;

        private readonly CharacterOptions _options;

        /// <summary>
        /// Runs of matches that have been found in the edit script so far.
        /// </summary>
        /// <remarks>
        /// These are used for calculating distance heuristic, and for calculating median points between them.
        /// If they are not too far apart (see <see cref="HeuristicMax"/>), they are considered to be
        /// part of the same run of matches, and are converted together.
        /// </remarks>
        private readonly List<MatchGroup> _groups;

        private EditScript _result;

        public MatchToMoveConverter(int moveThreshold, CharacterOptions options)
        {
            _moveThreshold = moveThreshold;
            _options = options;
            _groups = new();
        }

        public EditScript GroupMatchesIntoMoves(EditScript editScript)
        {
            // The groups list is cleared only after a run finishes, so a non-empty list means this
            // instance is already in use.
            Assert.That(!_groups.Any(), "MatchToMoveConverter is one-shot");

            // New ids continue after the largest existing move id, so they never clash. Max throws
            // if the script has no operations.
            _moveId = editScript.Values.Max(op => op is Move move ? move.Id : 0);
            _result = new EditScript(editScript.Values);

            foreach (var node in editScript)
            {
                switch (node.Value.Op)
                {
                    // An Lcs operation ends the current run. Groups collected so far are converted
                    // before it and never merge across it.
                    case Op.Move:
                        ConvertAll();
                        _groups.Clear();
                        break;
                    case Op.Eq:
                        AddToGroups(new MatchGroup(node));
                        break;
                    case Op.DelIns:
                        break;
                    default:
                        throw new Utilities.NetStandard.ExceptionHandling.InvalidCaseException(node);
                }
            }

            ConvertAll();
            _groups.Clear();

            return _result;
        }

        private void AddToGroups(MatchGroup node)
        {
            if (!_groups.Any())
            {
                _groups.Add(node);
                return;
            }

            // Iterate from the right.
            // The next elements' heuristic might not be lower than previous element.
            // Hypothetically, a match 1, ins, match>=threshold, del, match 2, where match 2 > match 1.
            // If match 2 is within heuristic with match 1, and match >= threshold, we want to convert
            // all 3 into a move.
            for (int i = _groups.Count - 1; i >= 0; --i)
            {
                var group = _groups[i];
                const float maxHeuristicNormalized = 1.0f; // consider 100% if distance is larger

                var distance = group.DistanceTo(node);

                // Groups further left are no closer, so the scan stops at the first group beyond
                // HeuristicMax.
                if (distance > HeuristicMax)
                    break;

                // The allowed gap grows with the shorter group's length. Heuristic(20) = 50*20/40
                // = 25, Heuristic(0) = 0, and it stays below 50. A shorter group must sit closer.
                if (distance > maxHeuristicNormalized * Heuristic(System.Math.Min(group.Length, node.Length)))
                    continue;

                // Gobble up
                for (int j = i + 1; j < _groups.Count; ++j)
                    group.Merge(_groups[j]);

                // Index i and every group after it have been folded into group, so they are
                // removed. The merged result continues the scan as the new node.
                _groups.RemoveRange(i, _groups.Count - i);

                group.Merge(node);
                node = group;
            }

            // If the node is still too far from the last remaining group, no later node can join
            // those groups. They are flushed so the list stays small.
            if (_groups.Any() && node.DistanceTo(_groups.Last()) > HeuristicMax)
            {
                ConvertAll();
                _groups.Clear();
            }

            _groups.Add(node);
        }

        private void ConvertAll()
        {
            foreach (var group in _groups)
            {
                // Each group becomes either a move or a delete plus insert, never a remaining
                // match.
                if (IsSufficient(group))
                    ConvertToMove(group, ++_moveId);
                else
                    ConvertToDelIns(group);
            }
        }

        /// <summary>
        /// The range spans from the first node's key to the end of the last node. Any changes
        /// between the matches are absorbed into the move.
        /// </summary>
        private void ConvertToMove(MatchGroup matchGroup, int moveId)
        {
            var first = matchGroup.First(); // convert only the range of equals
            var last = matchGroup.Last();

            // get the original text from the edit script
            var (leftText, rightText) = _result.GetRange(first.Key, last.Key + last.Value).LeftAndRightText();

            // diff the two halves to get possible differences within, such as word changes
            var diff = SuffixAutomaton.BasicDiffExtended(leftText, rightText, _options.Sentinels, _options.AdditionalWordBoundaries, _options.LocalCleanupStrategy);

            // sort the edit script, it won't be sorted due to Move Span not knowing there are sentinels in it
            diff = new EditScript(DelInsSorter.Sort(diff.Values, _options), mergeAdjacentOperations: false);

            // For backtrack I have to use even more complicated constructor
            var move = new EditScript(first.Key.Left, first.Key.Right);

            // Append the text to the complicated constructor
            move.AppendMove(del: leftText, ins: null, moveId: moveId, edits: null);
            move.AppendMove(del: null, ins: rightText, moveId: moveId, diff);
            // Both halves share one id, which pairs the deleted source with the inserted
            // destination.
            _result.ReplaceRange(move);
        }

        private void ConvertToDelIns(MatchGroup matchGroup)
        {
            var first = matchGroup.First(); // convert only the range of equals
            var last = matchGroup.Last();

            // get the original text from the edit script
            var (leftText, rightText) = _result.GetRange(first.Key, last.Key + last.Value).LeftAndRightText();

            // For backtrack I have to use even more complicated constructor
            var delIns = new EditScript(first.Key.Left, first.Key.Right);

            // Append the text to the complicated constructor
            delIns.AppendDelIns(leftText, rightText, DelInsLabel.Del);

            // The whole span is rewritten as one delete and insert, including the changes between
            // its matches.
            _result.ReplaceRange(delIns);
        }

        /// <summary>
        /// Is this group sufficiently long to be converted into a move?
        /// </summary>
        private bool IsSufficient(MatchGroup group) => group.Length >= _moveThreshold;
    }
}
