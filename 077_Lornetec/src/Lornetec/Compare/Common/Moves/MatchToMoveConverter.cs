/*
 * Rewrites runs of matches in an edit script. Eq nodes separated only by DelIns are clustered by
 * distance, and each cluster becomes either a pair of Move operations sharing a new id or one
 * DelIns covering its whole range. Nodes are read from the input script while replacements go into
 * a separate result script. Pending groups are flushed when an existing Move appears, when a new
 * group lands more than 50 away, and at the end.
 */
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Compare.Common.LocalCleanup;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.Compare.Common.Moves;

public sealed class MatchToMoveConverter
{
    private readonly int _moveThreshold;
    private int _lastMoveId;
    private readonly CharacterOptions _options;
    private readonly List<MatchGroup> _pendingGroups;
    private EditScript _result;

    public MatchToMoveConverter(int moveThreshold, CharacterOptions options)
    {
        _moveThreshold = moveThreshold;
        _options = options;
        _pendingGroups = new List<MatchGroup>();
    }

    public EditScript GroupMatchesIntoMoves(EditScript editScript)
    {
        Assert.That(!_pendingGroups.Any(), "MatchToMoveConverter is one-shot");
        // New move ids continue after the highest existing one; an empty script yields 0 through
        // DefaultIfEmpty, so the first new move gets id 1.
        _lastMoveId = editScript.Values.Select((Operation op) => op is Move move ? move.Id : 0).DefaultIfEmpty(0).Max();
        _result = new EditScript(editScript.Values, true);
        foreach (ISkipListNode<Key, Operation> node in editScript)
        {
            switch (node.Value.Op)
            {
                // Op has no Del/Ins members: an existing move ends the run, a change between matches does not.
                case Op.Move:
                {
                    FlushGroups();
                    _pendingGroups.Clear();
                    break;
                }

                case Op.Eq:
                {
                    AddGroup(group: new MatchGroup(node: node));
                    break;
                }

                default:
                {
                    throw new InvalidCaseException(value: node);
                }

                case Op.DelIns:
                    break;
            }
        }
        FlushGroups();
        _pendingGroups.Clear();
        return _result;
    }

    private void AddGroup(MatchGroup group)
    {
        if (_pendingGroups.Any())
        {
            // Scans pending groups from newest to oldest. A gap over 50 stops the scan, while a
            // gap above the length-scaled limit only skips that group. On a merge, the group at i
            // absorbs every later pending group and the new one, and replaces them in the list.
            // The scan then continues with the merged group as the candidate.
            for (int i = _pendingGroups.Count - 1; i >= 0; i--)
            {
                MatchGroup matchGroup = _pendingGroups[index: i];
                int distance = matchGroup.DistanceTo(other: group);
                if (distance > 50)
                {
                    break;
                }
                if (distance > MaxMergeDistance(length: Math.Min(matchGroup.Length, group.Length)))
                {
                    continue;
                }
                foreach (MatchGroup current in _pendingGroups.Skip(count: i + 1))
                {
                    matchGroup.Merge(other: current);
                }
                _pendingGroups.RemoveRange(index: i, count: _pendingGroups.Count - i);
                matchGroup.Merge(other: group);
                group = matchGroup;
            }
            // Compares the new or merged group with the newest remaining pending group; if that
            // one is more than 50 away, all remaining groups are flushed before this group is
            // added.
            if (_pendingGroups.Any() && group.DistanceTo(other: _pendingGroups.Last()) > 50)
            {
                FlushGroups();
                _pendingGroups.Clear();
            }
        }
        _pendingGroups.Add(group);
    }

    private void FlushGroups()
    {
        foreach (MatchGroup group in _pendingGroups)
        {
            if (IsLongEnoughForMove(group: group))
            {
                // Ids are assigned in list order, one for each group that becomes a move.
                ConvertToMove(group: group, moveId: ++_lastMoveId);
            }
            else
            {
                ConvertToDelIns(group: group);
            }
        }
    }

    private void ConvertToMove(MatchGroup group, int moveId)
    {
        ISkipListNode<Key, Operation> first = group.First();
        ISkipListNode<Key, Operation> last = group.Last();
        (string left, string right) =
            _result.GetRange(first.Key, last.Key + last.Value).LeftAndRightText();
        // The inner diff records how the moved text differs between its two sides; it is carried
        // by the insertion-side move.
        EditScript innerScript = SuffixAutomaton.BasicDiffExtended(left, right, 
            sentinels: _options.Sentinels, additionalWordBoundaries: _options.AdditionalWordBoundaries, 
            cleanupStrategy: _options.LocalCleanupStrategy, blockMarkers: _options.BlockMarkers);
        innerScript = new EditScript(DelInsSorter.Sort(innerScript.Values, _options), false);
        EditScript editScript = new EditScript(first.Key.Left, first.Key.Right);
        editScript.AppendMove(left, null, moveId, null);
        editScript.AppendMove(null, right, moveId, innerScript);
        // Both moves carry moveId and replace the range from the first node's key to the end of
        // the last node.
        _result.ReplaceRange(editScript);
    }

    private void ConvertToDelIns(MatchGroup group)
    {
        ISkipListNode<Key, Operation> first = group.First();
        ISkipListNode<Key, Operation> last = group.Last();
        (string left, string right) =
            _result.GetRange(first.Key, last.Key + last.Value).LeftAndRightText();
        EditScript editScript = new EditScript(first.Key.Left, first.Key.Right);
        // Short groups fold their matched and changed text into one deletion plus insertion.
        editScript.AppendDelIns(del: left, ins: right, label: default);
        _result.ReplaceRange(editScript);
    }

    private bool IsLongEnoughForMove(MatchGroup group) => group.Length >= _moveThreshold;

    /// <summary>
    /// Integer product, then float division: length 5 gives 250/25 = 10, and length 20 gives
    /// 1000/40 = 25; the limit approaches 50 as length grows.
    /// </summary>
    private static float MaxMergeDistance(int length) => 50 * length / (20f + length);
}
