/*
 * Walks an edit script in order and flattens it into one list of move atoms, while two cursors
 * track the next unconsumed left and right atom. Equal runs become matched pairs, and deletions
 * and insertions become single-side atoms. A move emits its cut atoms at the left cursor and its
 * paste atoms, including inner edits, where it lands on the right. Before each run it records
 * landmarks in the left and right aligners, so either side's indices can later be mapped into the
 * atom list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lornetec.Collections;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;


namespace Lornetec.Html.Compare.Comparison.RunContent;

internal sealed class OperationToMoveAtomConverter {
    private readonly List<Operation> _operations;
    private readonly List<MoveAtom> _result;
    private readonly IAtom[] _left;
    private readonly IAtom[] _right;
    private readonly MoveAligner _leftAligner;
    private readonly MoveAligner _rightAligner;
    /// <summary>
    /// Maps the right index where a paste-only move lands to the left index where its matching
    /// cut-only move starts.
    /// </summary>
    private Dictionary<int, int> _pasteInsertIndexToMoveIndexMap;
    private int _leftIndex;
    private int _rightIndex;

    public static MoveSummary Convert(EditScript script, IAtom[] left, IAtom[] right) {
        var converter = new OperationToMoveAtomConverter(script, left, right);
        converter.Convert();
        return new(converter._result.ToArray(), converter._leftAligner, converter._rightAligner);
    }

    private OperationToMoveAtomConverter(EditScript editScript, IAtom[] left, IAtom[] right) {
        _result = [];
        _leftAligner = new();
        _rightAligner = new();

        _operations = editScript.Values.ToList();
        _left = left;
        _right = right;
        _pasteInsertIndexToMoveIndexMap = MakePasteInsertIndexToMoveIndexMap(editScript);
    }

    private void Convert() {
        // A second run would append to the same result list and aligners, so the static Convert
        // uses each instance once.
        Assert.That(!_result.Any(), "OperationToMoveAtomConverter is one-shot");
        _leftIndex = 0;
        _rightIndex = 0;
        foreach (var op in _operations) {
            switch (op) {
                case Equal eq:
                    ProcessEqual(eq);
                    break;

                case DelIns di:
                    ProcessDel(di);
                    ProcessIns(di);
                    break;

                case Move mv:
                    ProcessCut(mv);
                    HandlePaste(mv);
                    break;
            }
        }

        // Every operation must consume its atoms exactly, so both cursors end at their array
        // lengths.
        Assert.That(_leftIndex == _left.Length, "left side out of sync");
        Assert.That(_rightIndex == _right.Length, "right side out of sync");
    }

    private void ProcessEqual(Equal a) {
        var count = a.Eq.Length;
        // Landmarks are taken before appending, so each cursor maps to the index the first new
        // atom will get.
        AddLandmark();
        AddInnerLandmark();
        // Pairs each left atom with the right atom at the same position inside two equal-length
        // windows starting at the cursors.
        _result.AddRange(EnumerableExtensions.Zip(new ArraySegment<IAtom>(_left, _leftIndex, count),
             new ArraySegment<IAtom>(_right, _rightIndex, count))
             .Apply((left, right) => new MatchMoveAtom(left, right)));
        _leftIndex += count;
        _rightIndex += count;
    }

    private void ProcessDel(DelIns a) {
        var count = a.Del.Length;
        if (count == 0) {
            return;
        }

        AddLandmark();
        // Deleted atoms advance only the left cursor.
        _result.AddRange(new ArraySegment<IAtom>(_left, _leftIndex, count).Select(atom => new DelMoveAtom(atom)));
        _leftIndex += count;
    }

    private void ProcessIns(DelIns a) {
        var count = a.Ins.Length;
        if (count == 0) {
            return;
        }

        AddInnerLandmark();
        _result.AddRange(new ArraySegment<IAtom>(_right, _rightIndex, count).Select(atom => new InsMoveAtom(atom)));
        _rightIndex += count;
    }

    private void ProcessCut(Move a) {
        var count = a.Del.Length;
        if (count == 0) {
            return;
        }

        AddLandmark();
        _result.AddRange(new ArraySegment<IAtom>(_left, _leftIndex, count).Select(atom => new CutMoveAtom(atom)));
        _leftIndex += count;
    }

    private void HandlePaste(Move mv) {
        // pasteInsertIndex is reused below as the atom count of each inner edit.
        var pasteInsertIndex = mv.Ins.Length;
        if (pasteInsertIndex == 0) {
            return;
        }

        // The cut was already consumed on the left, so this gives where its atoms start there; a
        // paste without a matching cut throws here.
        var startPasteIndex = _pasteInsertIndexToMoveIndexMap[_rightIndex];

        var iter = mv.Edits.AssertNotNull().Values.GetEnumerator();
        while (iter.MoveNext()) {
            switch (iter.Current) {
                case Equal eq:
                    AddInnerLandmark();
                    pasteInsertIndex = eq.Eq.Length;
                    _result.AddRange(new ArraySegment<IAtom>(_right, _rightIndex, pasteInsertIndex)
                         .Select(atom => new PasteMoveAtom(atom)));
                    // Unchanged moved atoms come from the right but also skip the same number of
                    // cut atoms on the left.
                    startPasteIndex += pasteInsertIndex;
                    _rightIndex += pasteInsertIndex;
                    break;

                case DelIns di:
                    // Atoms deleted inside the moved block are read at the cut position, not at
                    // _leftIndex, which the cut already passed.
                    pasteInsertIndex = di.Del.Length;
                    _result.AddRange(new ArraySegment<IAtom>(_left, startPasteIndex, pasteInsertIndex)
                         .Select(atom => new InnerDelAtom(atom)));
                    startPasteIndex += pasteInsertIndex;

                    pasteInsertIndex = di.Ins.Length;
                    if (pasteInsertIndex > 0) {
                        AddInnerInsertLandmark();
                    }

                    _result.AddRange(new ArraySegment<IAtom>(_right, _rightIndex, pasteInsertIndex)
                         .Select(atom => new InnerInsAtom(atom)));
                    _rightIndex += pasteInsertIndex;
                    break;
            }
        }
    }

    private void AddLandmark() {
        _leftAligner.Add(_leftIndex, _result.Count);
    }

    /// <summary>
    /// Keys the landmark at the cursor itself, so the first inner inserted atom maps straight to
    /// its result index.
    /// </summary>
    private void AddInnerInsertLandmark() {
        _rightAligner.Add(_rightIndex, _result.Count);
    }

    /// <summary>
    /// Records the same offset as cursor-to-next-result, but keyed one position later, so the
    /// cursor itself still resolves to the earlier landmark. For example, cursor 4 at count 6 adds
    /// (5,7), which has offset 2.
    /// </summary>
    private void AddInnerLandmark() {
        _rightAligner.Add(_rightIndex + 1, _result.Count + 1);
    }

    private static Dictionary<int, int> MakePasteInsertIndexToMoveIndexMap(EditScript a) {
        // Cut-only moves, keyed by move Id; a duplicate Id makes ToDictionary throw.
        var opToInsertIndex = a.Where(op => op.Value is Move mv && mv.Ins?.Length == 0)
            .ToDictionary(op => ((Move)op.Value).Id);
        // Each paste-only move is joined to the cut with the same Id, giving the paste's right
        // index mapped to the cut's left index. A paste with no cut throws KeyNotFoundException.
        return a.Where(op => op.Value is Move mv && mv.Del?.Length == 0)
            .ToDictionary(op => ((Move)op.Value).Id)
            .ToDictionary(pair => pair.Value.Key.Right,
                pair => opToInsertIndex[pair.Key].Key.Left);
    }
}
