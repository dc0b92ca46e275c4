/*
 * Walks a tagged edit script in order and emits difference atoms, keeping one read cursor into the
 * left atom array and one into the right. Equal runs pair atoms from both sides, deletions consume
 * left atoms and insertions consume right atoms. Each move becomes a marked cut range taken from
 * the left and a marked paste range taken from the right. The cut and paste of a move share a name
 * and a revision id through per-id pools, and a precomputed map lets the paste find where its cut
 * text sits on the left.
 */
namespace Lornetec.Docx.Compare.Diff;

using System.Collections.Generic;
using System.Linq;
using Atom;
using Collections;
using Config;
using Format.Ids;
using SpecialHandling;
using State;
using Utilities.NetStandard.Diagnostics;
using Utilities.NetStandard.Chars;
using Utilities.NetStandard.Collections;
using Utilities.NetStandard.ExceptionHandling;
using Utilities.NetStandard.Extensions;

/// <summary>
/// Converts an <see cref="EditScript"/> to its <see cref="IDifferenceAtom"/> representation. The
/// <see cref="EditScript"/> is based on the <see cref="Atom.Atom"/>s from the left and right
/// <see cref="ComparableText"/>s. This method performs the conversion between those two
/// representations.
/// </summary>
internal sealed class OperationToDiffAtomConverter
{
    private readonly List<ITaggedOperation> opsWithTag;
    private readonly Atom.Atom[] atomsLeft;
    private readonly Atom.Atom[] atomsRight;
    private readonly ComparisonState state;
    /// <summary>
    /// Keyed by move id, so the start and end markers of a move's cut and of its paste look up one
    /// shared name of "move" plus five random ASCII characters.
    /// </summary>
    private readonly DefaultDictionary<int, string> moveIdPool;
    /// <summary>
    /// Keyed by move id in the same way, so every cut, paste and marker atom of one move carries
    /// the same revision id from the unique id manager.
    /// </summary>
    private readonly DefaultDictionary<int, RevisionId> revisionIdPool;
    /// <summary>
    /// Maps the right-side key where a move's paste begins to the left-side key where its cut
    /// begins; built by CalculateInsertPositions.
    /// </summary>
    private readonly Dictionary<int, int> leftInsertPosition;
    private readonly List<IDifferenceAtom> distAtoms;
    private readonly CaseSensitivity caseSensitivity;
    /// <summary>
    /// Every handler advances these cursors by exactly the number of atoms it reads from that side.
    /// </summary>
    private int atomsLeftIndex;
    private int atomsRightIndex;

    public OperationToDiffAtomConverter(
        EditScript editScript,
        Atom.Atom[] left,
        Atom.Atom[] right,
        ComparisonState state)
    {
        this.opsWithTag = state.OperationTagger.TagOperations(editScript.Values).ToList();
        this.atomsLeft = left;
        this.atomsRight = right;
        this.state = state;
        this.distAtoms = new List<IDifferenceAtom>();
        this.moveIdPool = new DefaultDictionary<int, string>(
            () => "move" + RandomUtils.RandomAscii(5));
        this.revisionIdPool = new DefaultDictionary<int, RevisionId>(
            () => this.state.UniqueIdManager.Revisions.GetNextId());
        this.leftInsertPosition = CalculateInsertPositions(editScript);
        this.caseSensitivity = state.Config.CaseSensitivity;
    }

    /// <summary>
    /// Performs the conversion and returns an <see cref="IEnumerable{T}"/> of
    /// <see cref="IDifferenceAtom"/>s.
    /// </summary>
    /// <returns>An <see cref="IEnumerable{T}"/> of <see cref="IDifferenceAtom"/>s.</returns>
    public IEnumerable<IDifferenceAtom> ToDifferenceAtoms()
    {
        // The list is never cleared, so its emptiness is the only guard against a second run.
        Assert.That(!this.distAtoms.Any(), "OperationToDifferenceAtomConverter is one-shot");
        this.atomsLeftIndex = 0;
        this.atomsRightIndex = 0;

        // A DelIns emits its deletions before its insertions, and a move op runs the cut handler
        // and then the paste handler; each handler returns early when its half of the op is empty.
        foreach (var tagedOp in this.opsWithTag)
        {
            switch (tagedOp)
            {
                case TaggedEqual tagEq:
                    this.HandleEqual(tagEq);
                    break;

                case TaggedDelIns tagDelIns:
                    this.HandleDelIns(tagDelIns);
                    this.HandleInsertion(tagDelIns);
                    break;

                case TaggedMove tagMove:
                    this.HandleCut(tagMove);
                    this.HandlePaste(tagMove);
                    break;
            }
        }

        // Both cursors must end at the array lengths, so a script whose run lengths do not add up
        // to the atom counts fails here.
        Assert.That(
            this.atomsLeftIndex == this.atomsLeft.Length,
            "left side out of sync");
        Assert.That(
            this.atomsRightIndex == this.atomsRight.Length,
            "right side out of sync");

        return this.distAtoms;
    }

    private void HandleEqual(TaggedEqual scriptEq)
    {
        // Pairs atoms position by position; an equal run of 3 with cursors at 5 and 2 pairs left
        // 5..7 with right 2..4 and leaves the cursors at 8 and 5.
        var count = scriptEq.Text.Length;
        this.distAtoms.AddRange(
            EnumerableExtensions.Zip(this.atomsLeft.Skip(this.atomsLeftIndex).Take(count),
                this.atomsRight.Skip(this.atomsRightIndex).Take(count))
                .Apply((atomLeft, atomRight) => DifferenceAtomFactory.FromMatch(atomLeft, atomRight, this.caseSensitivity)));
        this.atomsLeftIndex += count;
        this.atomsRightIndex += count;
    }

    private void HandleDelIns(TaggedDelIns scriptDelIns)
    {
        var delLength = scriptDelIns.Del.Length;
        // A pure insertion has an empty Del, and the left cursor then stays put.
        if (delLength == 0)
        {
            return;
        }

        // The op's tag picks the factory for each deletion atom; only the left cursor moves.
        this.distAtoms.AddRange(
            this.atomsLeft
                .Skip(this.atomsLeftIndex)
                .Take(delLength)
                .Select(scriptDelIns.Tag.ToDeletionAtomFactory()));

        this.atomsLeftIndex += delLength;
    }

    private void HandleInsertion(TaggedDelIns scriptDelIns)
    {
        var insLength = scriptDelIns.Ins.Length;
        if (insLength == 0)
        {
            return;
        }

        this.distAtoms.AddRange(
            this.atomsRight
                .Skip(this.atomsRightIndex)
                .Take(insLength)
                .Select(scriptDelIns.Tag.ToInsertionAtomFactory()));

        this.atomsRightIndex += insLength;
    }

    private void HandleCut(TaggedMove scriptMove)
    {
        // A move op with an empty cut is the paste half and emits nothing here.
        var length = scriptMove.Cut.Length;
        if (length == 0)
        {
            return;
        }

        // The start marker is anchored at the first cut atom and the end marker at the last one,
        // which sits at atomsLeftIndex - 1 after the advance.
        this.distAtoms.Add(DifferenceAtomFactory.MoveFromRangeStart(
            this.atomsLeft[this.atomsLeftIndex],
            this.moveIdPool[scriptMove.Id],
            this.revisionIdPool[scriptMove.Id]));
        // Each cut atom is paired with the move's shared revision id.
        this.distAtoms.AddRange(EnumerableExtensions.Zip(this.atomsLeft
            .Skip(this.atomsLeftIndex).Take(length),
            Enumerable.Repeat(this.revisionIdPool[scriptMove.Id], length))
            .Apply(DifferenceAtomFactory.FromCut));
        this.atomsLeftIndex += length;
        this.distAtoms.Add(DifferenceAtomFactory.MoveFromRangeEnd(
            this.atomsLeft[this.atomsLeftIndex - 1],
            this.moveIdPool[scriptMove.Id],
            this.revisionIdPool[scriptMove.Id]));
    }

    private void HandlePaste(TaggedMove mv)
    {
        // A move op with an empty paste is the cut half, already handled by HandleCut.
        if (mv.Paste.Length == 0)
        {
            return;
        }

        this.distAtoms.Add(DifferenceAtomFactory.MoveToRangeStart(
            this.atomsRight[this.atomsRightIndex],
            this.moveIdPool[mv.Id],
            this.revisionIdPool[mv.Id]));

        // The lookup needs the paste to begin exactly at the current right cursor; tmpIndexLeft
        // then walks the cut text's left atoms without touching atomsLeftIndex, which HandleCut
        // already moved past them.
        var tmpIndexLeft = this.leftInsertPosition[this.atomsRightIndex];
        // The move's own edits record changes between cut and pasted text; a nested move inside
        // them throws.
        foreach (var tagedOp in this.state.OperationTagger.TagOperations(mv.Edits.AssertNotNull().Values))
        {
            switch (tagedOp)
            {
                case TaggedEqual tagEq:
                    // A move can only contain equal entries if the case was altered.
                    var count = tagEq.Text.Length;
                    this.distAtoms.AddRange(
                        EnumerableExtensions.Zip(this.atomsRight
                            .Skip(this.atomsRightIndex)
                            .Take(count),
                            Enumerable.Repeat(this.revisionIdPool[mv.Id], count))
                            .Apply(DifferenceAtomFactory.FromPaste));
                    tmpIndexLeft += count;
                    this.atomsRightIndex += count;
                    break;

                case TaggedDelIns tagDelIns:
                    // Deleted atoms inside a move are read from the cut's left location through
                    // tmpIndexLeft.
                    var delLength = tagDelIns.Del.Length;
                    if (delLength != 0)
                    {
                        this.distAtoms.AddRange(
                            this.atomsLeft
                                .Skip(tmpIndexLeft)
                                .Take(delLength)
                                .Select(tagDelIns.Tag.ToDeletionAtomFactory()));
                        tmpIndexLeft += delLength;
                    }

                    // Inserted atoms come from the right side and advance the real right cursor.
                    this.HandleInsertion(tagDelIns);
                    break;

                default:
                    throw new InvalidCaseException(tagedOp);
            }
        }

        // The end marker is anchored at the last pasted atom.
        this.distAtoms.Add(DifferenceAtomFactory.MoveToRangeEnd(
            this.atomsRight[this.atomsRightIndex - 1],
            this.moveIdPool[mv.Id],
            this.revisionIdPool[mv.Id]));
    }

    private static Dictionary<int, int> CalculateInsertPositions(EditScript editScript)
    {
        // A Move with an empty Ins is taken as the cut half and one with an empty Del as the paste
        // half; a null Ins or Del matches neither filter.
        ISkipListNode<Key, Operation>[] moveCuts = editScript
            .Where(op => op.Value is Move && op.Value.Ins?.Length == 0)
            .ToArray();
        ISkipListNode<Key, Operation>[] moveInserts = editScript
            .Where(op => op.Value is Move && op.Value.Del?.Length == 0)
            .ToArray();

        // ToDictionary throws if two cuts or two pastes share an id, and the idToCut lookup throws
        // for a paste with no cut.
        var idToCut = moveCuts.ToDictionary(mv => ((Move)mv.Value).Id);

        // A move 7 cut at left key 10 and pasted at right key 3 yields the entry 3 -> 10.
        return moveInserts
            .ToDictionary(mv => ((Move)mv.Value).Id)
            .ToDictionary(pair => pair.Value.Key.Right, pair => idToCut[pair.Key].Key.Left);
    }
}
