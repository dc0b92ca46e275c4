/*
 * Builds WordprocessingML revision markup that merges a left (structure) atom sequence and a right
 * (content) atom sequence into tracked-change runs. CompareAtoms is the core. It diffs the
 * DiffChar strings of the diffable atoms on both sides and walks the sorted edit script. Unchanged
 * left atoms come out as plain runs, left-only atoms are marked with the structure revision kind,
 * and right-only atoms with the content revision kind. Output is split into paragraphs at the left
 * separators. Run building goes through CreateRuns and CreateRunContent, and move-tagged atoms
 * become w:moveFrom / w:moveTo regions via the move map. Equations are emitted through two
 * per-instance sets: _markedMath must be filled before an equation sequence is enumerated, and
 * _emittedMath persists for the instance's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Compare.Common;
using CharSet = Lornetec.Compare.Common.CharSet;
using Lornetec.Compare.Common.LocalCleanup;
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Compare.Diff.SpecialHandling;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Holds per-instance state that spans all calls on one instance: the two revision kinds fixed by
/// the orientation, the move map and the two equation sets.
/// </summary>
internal sealed class RevisionMarkupFactory
{
    /// Character options used for the local-cleanup sorter.
    private static readonly CharacterOptions CleanupOptions = new(
        Array.Empty<char>(), CharSet.Empty, Array.Empty<char>(), Array.Empty<char>(),
        LocalCleanupStrategy.CharacterLevel, null
    );

    /// <summary>
    /// Supplies the revision attributes attached to every mark, move region and w:del element built
    /// here.
    /// </summary>
    private readonly DocxCompareConfigHelper _configHelper;

    /// <summary>
    /// Content-side embeds and equations are imported through this instance; structure-side ones
    /// are only copied with the static CloneStructure.
    /// </summary>
    private readonly MediaImporter _media;

    /// <summary>
    /// Revision kind for atoms present only on the left side; its Mark, TextName and CellMark names
    /// name the elements built for that side.
    /// </summary>
    private readonly RevisionKind _structureKind;

    /// <summary>
    /// Revision kind for atoms present only on the right side, used the same way as the structure
    /// kind.
    /// </summary>
    private readonly RevisionKind _contentKind;

    /// Maps each move-range atom to its <see cref="MoveTag"/>.
    private readonly MoveMap _moveMap;

    /// <summary>
    /// w:moveFrom when the structure kind is a deletion, otherwise w:moveTo; fixed in the
    /// constructor.
    /// </summary>
    private readonly XName _structureMoveName;

    /// <summary>
    /// w:moveFrom when the content kind is a deletion, otherwise w:moveTo; fixed in the
    /// constructor.
    /// </summary>
    private readonly XName _contentMoveName;

    /// <summary>
    /// May be null; it is passed to AffixFold.SplitByAffix, which decides which parts of a del/ins
    /// pair are treated as unchanged affixes.
    /// </summary>
    private readonly IgnoredAffixTagger? _affixTagger;

    /// <summary>
    /// Equations — (content side, group id) — whose math runs must be emitted
    /// wrapped in the revision mark of their side.
    /// </summary>
    private readonly HashSet<(bool, int)> _markedMath = [];

    /// <summary>
    /// <para>
    /// Equations — (content side, group id) — whose wrapper element has already been emitted.
    /// </para>
    /// <para>
    /// This is needed because the diff can split an equation's atoms across two
    /// edit blocks (e.g., a move + modify), and the <see cref="MathAtom"/>
    /// appears once per block. We must emit the wrapper only once
    /// per (side, math id).
    /// </para>
    /// </summary>
    private readonly HashSet<(bool, int)> _emittedMath = [];

    public RevisionMarkupFactory(
        DocxCompareConfigHelper configHelper,
        LayoutAgnosticOrientation orientation,
        MediaImporter media,
        MoveMap? moveMap = null,
        IgnoredAffixTagger? affixTagger = null
    )
    {
        _configHelper = configHelper;
        _media = media;
        _structureKind = orientation.StructureKind;
        _contentKind = orientation.ContentKind;
        // A null move map becomes MoveMap.Empty, so later lookups need no null check on the map
        // itself.
        _moveMap = moveMap ?? MoveMap.Empty;
        _structureMoveName = (_structureKind.IsDeletion ? XNames.W.moveFrom : XNames.W.moveTo);
        _contentMoveName = (_contentKind.IsDeletion
            ? XNames.W.moveFrom
            : XNames.W.moveTo);
        _affixTagger = affixTagger;
    }

    /// <summary>Returns the move-tag group id of <paramref name="atom"/>, or <c>null</c>.</summary>
    private int? GetMoveId(ParagraphAtom atom)
    {
        // A null result routes a group to a plain revision instead of a move region.
        return _moveMap.TagFor(atom)?.MoveId;
    }

    /// <summary>Wraps a flat run list in one <c>w:moveFrom</c> / <c>w:moveTo</c>.</summary>
    private XElement CreateMoveRegion(IReadOnlyList<ParagraphAtom> atoms, XName name, int moveId, bool contentSide, XElement? inheritedFontRPr = null)
    {
        // Runs inside the region always use w:t, even in a w:moveFrom region, rather than the
        // revision kind's text name.
        return new XElement(name, _configHelper.GetRevisionAttributes(), new XAttribute(LayoutAgnosticMoveRangeMarker.MoveIdAttribute, moveId), CreateRuns(atoms, XNames.W.t, contentSide, inheritedFontRPr));
    }

    /// <summary>Emits the move atoms of one side; a <c>w:moveTo</c> list is split by role.</summary>
    private IEnumerable<XElement> CreateMoveContent(IReadOnlyList<ParagraphAtom> atoms, XName name, RevisionKind kind, bool contentSide, XElement? inheritedFontRPr)
    {
        // Callers pass only groups whose atoms share one non-null move id, so the first atom
        // stands for the whole group and Value does not throw for them.
        var moveId = GetMoveId(atoms[0]).Value;

        // A w:moveFrom list becomes one region; only w:moveTo lists are split by role.
        if (name == XNames.W.moveFrom)
        {
            return [CreateMoveRegion(atoms, name, moveId, contentSide, inheritedFontRPr)];
        }

        return SplitMoveTo(atoms, moveId, kind, contentSide, inheritedFontRPr);
    }

    /// <summary>
    /// Splits a <c>w:moveTo</c> atom list at role changes: unique atoms become
    /// a plain revision, moved atoms a <c>w:moveTo</c> element. Atoms deleted
    /// before an atom are emitted as a <c>w:del</c> element.
    /// </summary>
    private IEnumerable<XElement> SplitMoveTo(IReadOnlyList<ParagraphAtom> atoms, int moveId, RevisionKind kind, bool contentSide, XElement? inheritedFontRPr)
    {
        var result = new List<XElement>();
        var pending = new List<ParagraphAtom>();

        // Role of the atoms in pending. It is null until the first atom and is updated only after
        // the role-change flush, so FlushPending still sees the role of the atoms it writes.
        MoveAtomRole? role = null;

        foreach (var atom in atoms)
        {
            // Deleted atoms recorded before this atom close the pending run first, so the w:del
            // lands in document order. They use delText and the opposite side's flag
            // (!contentSide), so their embeds are imported or cloned as for that side.
            var deleted = _moveMap.DelBefore(atom);
            if (deleted is not null)
            {
                FlushPending();
                result.Add(new XElement(XNames.W.del, _configHelper.GetRevisionAttributes(),
                    CreateRuns(deleted, XNames.W.delText, !contentSide)));
            }

            // Every atom here has a move tag, because the group was formed on a shared non-null
            // move id.
            var atomRole = _moveMap.TagFor(atom)!.Value.Role;
            if (role is { } previous && previous != atomRole)
            {
                FlushPending();
            }
            role = atomRole;
            pending.Add(atom);
        }
        FlushPending();
        return result;

        void FlushPending()
        {
            if (pending.Count == 0)
            {
                return;
            }
            // Example: roles Unique, Unique, then two atoms of another role give a two-atom plain
            // revision of the given kind, followed by a two-atom w:moveTo region.
            result.Add(role == MoveAtomRole.Unique
                ? CreateRevision(pending, kind, contentSide, inheritedFontRPr) : CreateMoveRegion(pending, XNames.W.moveTo, moveId, contentSide, inheritedFontRPr));
            pending = [];
        }
    }

    /// <summary>
    /// Compares two atom lists and returns the marked-up runs of the single
    /// resulting paragraph.
    /// </summary>
    public IEnumerable<XElement> ToComparedRuns(
        IReadOnlyList<ParagraphAtom> left,
        IReadOnlyList<ParagraphAtom> right
    )
    {
        // An empty separator set and a count of 1 put every left atom into paragraph 0. The empty
        // set also makes CompareAtoms run LayoutAgnosticParagraphInvalidator on the script.
        return CompareAtoms(left, right, [], 1)[0];
    }

    /// <summary>
    /// Joins the left units with one space atom each and records those indices as separators, so
    /// the result holds one run list per left unit. The right side's joining spaces are not
    /// separators, so right-only text flows into whichever left paragraph is current.
    /// </summary>
    public IReadOnlyList<IReadOnlyList<XElement>> ToComparedParagraphContents(
        IReadOnlyList<ParagraphUnit> left,
        IReadOnlyList<ParagraphUnit> right
    )
    {
        var separators = new HashSet<int>();
        var atoms = new List<ParagraphAtom>();

        foreach (var (unit, index) in left.SelectWithIndex())
        {
            if (index > 0)
            {
                // The index is taken before the add, so it points at the space atom itself, which
                // FlushAtoms drops. Example: units of 3 and 2 atoms give atoms 0–2, the space at
                // 3, atoms 4–5, and separators {3}.
                separators.Add(atoms.Count);
                atoms.Add(new TextAtom(' ', ' ', null));
            }
            atoms.AddRange(unit.Atoms);
        }

        return CompareAtoms(atoms, JoinAtoms(right), separators, left.Count);
    }

    /// <summary>
    /// Joins units the same way as the left side of ToComparedParagraphContents, but records no
    /// separator positions.
    /// </summary>
    public static IReadOnlyList<ParagraphAtom> JoinAtoms(IReadOnlyList<ParagraphUnit> units)
    {
        var atoms = new List<ParagraphAtom>();
        foreach (var (unit, index) in units.SelectWithIndex())
        {
            if (index > 0)
            {
                atoms.Add(new TextAtom(' ', ' ', null));
            }
            atoms.AddRange(unit.Atoms);
        }
        return atoms;
    }

    /// <summary>
    /// Each merged paragraph retains its own atoms. Whitespace separators are
    /// inserted between the paragraphs of each side, and the left separators
    /// mark where the output moves on to the next paragraph.
    /// </summary>
    private IReadOnlyList<IReadOnlyList<XElement>> CompareAtoms(
        IReadOnlyList<ParagraphAtom> left,
        IReadOnlyList<ParagraphAtom> right,
        HashSet<int> separators,
        int paragraphCount
    )
    {
        // One output list per left paragraph; paragraphIndex only moves forward, at separators
        // inside FlushAtoms.
        var paragraphs = Enumerable.Range(0, paragraphCount).Select(_ => new List<XElement>()).ToList();
        var paragraphIndex = 0;

        // Only diffable atoms enter the diff; each list maps a diff-string position back to an
        // atom index. Example: atoms [a, X, b] with X not diffable give [0, 2] and a two-character
        // diff string.
        var leftCmp = DiffableIndices(left);
        var rightCmp = DiffableIndices(right);

        var editScript = SuffixAutomaton.BasicDiffExtended(
            DiffString(left, leftCmp), DiffString(right, rightCmp), null, null, LocalCleanupStrategy.CharacterLevel, null
        );
        // Invalidation applies only to single-paragraph comparisons.
        if (separators.Count == 0)
        {
            editScript = LayoutAgnosticParagraphInvalidator.Invalidate(editScript);
        }
        var operations = DelInsSorter.Sort(editScript.Values, CleanupOptions).ToList();

        // Both pre-passes read the sorted operations before any output is built, so _markedMath
        // and the sentinel sets are complete when runs are created.
        MarkDeletedMath(operations, left, leftCmp);
        var (leftSentinels, rightSentinels) = MatchEmbedSentinels(operations, left, leftCmp, right, rightCmp);

        // leftPos and rightPos are positions in the diff strings. flushed is the left atom index
        // up to which output exists. prevRight is the right atom index just past the last consumed
        // diffable right atom, so non-diffable right atoms before an insertion are emitted with
        // it.
        var leftPos = 0;
        var rightPos = 0;
        var flushed = 0;
        var prevRight = 0;

        foreach (var operation in operations)
        {
            if (operation is Equal eq)
            {
                // Example: leftCmp [0, 2], leftPos 0 and an equal span of length 2 give end 3. The
                // non-diffable atom at index 1 is then flushed as a plain run together with its
                // neighbours.
                var end = leftCmp[leftPos + eq.Eq.Length - 1] + 1;
                FlushAtoms(left, flushed, end - flushed, separators, paragraphs, ref paragraphIndex, PlainRuns);
                flushed = end;
                leftPos += eq.Eq.Length;
                rightPos += eq.Eq.Length;
                prevRight = rightCmp[rightPos - 1] + 1;
                continue;
            }

            if (operation is not DelIns delIns)
            {
                continue;
            }

            // Affix parts count as unchanged: their left atoms go out as plain runs, and their
            // right atoms are skipped without output.
            foreach (var (delLen, insLen, isAffix) in AffixFold.SplitByAffix(_affixTagger, delIns))
            {
                if (isAffix)
                {
                    if (delLen > 0)
                    {
                        var end = leftCmp[leftPos + delLen - 1] + 1;
                        FlushAtoms(left, flushed, end - flushed, separators, paragraphs, ref paragraphIndex, PlainRuns);
                        flushed = end;
                        leftPos += delLen;
                    }
                    if (insLen > 0)
                    {
                        prevRight = rightCmp[rightPos + insLen - 1] + 1;
                        rightPos += insLen;
                    }
                    continue;
                }

                // When the content kind is a deletion, its right-side runs are emitted before the
                // left-only runs; otherwise the left-only runs come first.
                if (_contentKind.IsDeletion && insLen > 0)
                {
                    InsertContent(rightPos + insLen);
                }

                if (delLen > 0)
                {
                    DeleteStructure(leftPos + delLen);
                }

                if (!_contentKind.IsDeletion && insLen > 0)
                {
                    InsertContent(rightPos + insLen);
                }
            }
        }

        // Left atoms after the last diffable position, such as trailing non-diffable atoms, are
        // emitted plain; with an empty script this flushes every left atom.
        FlushAtoms(left, flushed, left.Count - flushed, separators, paragraphs, ref paragraphIndex, PlainRuns);

        // Every diff position on both sides must have been consumed, and the left separators must
        // have been crossed exactly paragraphCount − 1 times.
        Assert.That(leftPos == leftCmp.Count, "left side out of sync");
        Assert.That(rightPos == rightCmp.Count, "right side out of sync");
        Assert.That(paragraphIndex == paragraphCount - 1, "left paragraph boundaries out of sync");
        return paragraphs;

        // Consumes right positions up to stop. Stretches without matched sentinels become
        // content-only revisions, using the font properties of the left atoms next to flushed.
        // Each matched embed sentinel is skipped without output, because DeleteStructure emits its
        // left partner plainly.
        void InsertContent(int stop)
        {
            while (rightPos < stop)
            {
                var j = rightPos;
                while (j < stop && !rightSentinels.Contains(j))
                {
                    j++;
                }

                if (j > rightPos)
                {
                    var end = rightCmp[j - 1] + 1;
                    // Always adds to the current left paragraph; right-side joining spaces never
                    // advance paragraphIndex.
                    paragraphs[paragraphIndex].Add(CreateContentOnlyRuns(Slice(right, prevRight, end - prevRight), AdjacentFontProperties(left, flushed)));
                    prevRight = end;
                    rightPos = j;
                }

                if (rightPos < stop)
                {
                    prevRight = rightCmp[rightPos] + 1;
                    rightPos++;
                }
            }
        }

        IEnumerable<XElement> PlainRuns(IReadOnlyList<ParagraphAtom> atoms)
        {
            return CreateRuns(atoms, XNames.W.t, false);
        }

        // Consumes left positions up to stop. Unmatched stretches, together with any non-diffable
        // left atoms before them, go through CreateStructureOnlyContent. A matched embed sentinel
        // and the atoms before it go out as plain runs, so the matched pair appears unmarked.
        void DeleteStructure(int stop)
        {
            while (leftPos < stop)
            {
                var j = leftPos;
                while (j < stop && !leftSentinels.Contains(j))
                {
                    j++;
                }

                if (j > leftPos)
                {
                    var end = leftCmp[j - 1] + 1;
                    FlushAtoms(left, flushed, end - flushed, separators, paragraphs, ref paragraphIndex,
                        CreateStructureOnlyContent);
                    flushed = end;
                    leftPos = j;
                }

                if (leftPos < stop)
                {
                    var end = leftCmp[leftPos] + 1;
                    FlushAtoms(left, flushed, end - flushed, separators, paragraphs, ref paragraphIndex, PlainRuns);
                    flushed = end;
                    leftPos++;
                }
            }
        }
    }

    /// <summary>
    /// Emits atoms that exist only on the structure side: diffable text is
    /// marked with the structure revision (or a move region), other text is
    /// emitted as plain runs, and equations are emitted whole.
    /// </summary>
    public IEnumerable<XElement> CreateStructureOnlyContent(IReadOnlyList<ParagraphAtom> atoms)
    {
        // The union runs eagerly, before the lazy groups are enumerated, so CreateEquation finds
        // these diffable structure-side equations marked.
        _markedMath.UnionWith(atoms.OfType<MathAtom>().Where(math => math.IsDiffable).Select(math => (false, math.GroupId)));
        // Adjacent atoms share a group only when their diffability, move id and math-ness all
        // agree.
        return atoms.GroupAdjacent((prev, next) => prev.IsDiffable == next.IsDiffable && GetMoveId(prev) == GetMoveId(next) && (prev is MathAtom) == (next is MathAtom)).SelectMany(CreateStructureGroup);
        IEnumerable<XElement> CreateStructureGroup(IReadOnlyList<ParagraphAtom> group)
        {
            if (group[0] is not MathAtom math)
            {
                if (group[0].IsDiffable)
                {
                    return GetMoveId(group[0]) is null
                        ? [CreateRevision(group, _structureKind, false)]
                        : CreateMoveContent(group, _structureMoveName, _structureKind, false, null);
                }
                // Non-diffable, non-math atoms keep plain w:t and get no revision mark.
                return CreateRuns(group, XNames.W.t, false);
            }
            // Two math atoms with one group id yield one equation, because the second
            // CreateEquation call finds the key already in _emittedMath.
            return group.OfType<MathAtom>().SelectMany(m => CreateEquation(m.Equation, m.GroupId, false));
        }
    }

    public XElement CreateContentOnlyRuns(
        IReadOnlyList<ParagraphAtom> atoms,
        XElement? inheritedFontRPr = null
    )
    {
        // One mark of the content kind, using that kind's text name; unlike BuildInsertedContent,
        // there is no move handling here.
        return CreateRevision(atoms, _contentKind, true, inheritedFontRPr);
    }

    private XElement CreateRevision(IReadOnlyList<ParagraphAtom> atoms, RevisionKind kind, bool contentSide, XElement? inheritedFontRPr = null)
    {
        // The kind decides both the wrapper name (Mark) and the text element name (TextName)
        // inside its runs.
        return new XElement(kind.Mark, _configHelper.GetRevisionAttributes(), CreateRuns(atoms, kind.TextName, contentSide, inheritedFontRPr));
    }

    /// <summary>
    /// Matches pairs of embed atoms that are uniquely matched by their sentinel characters.
    /// The sentinel characters are used to mark the position of the embed atoms,
    /// so pure text diffs around the position will nicely align. Matched
    /// pairs are not marked as revisions themselves.
    /// </summary>
    private static (HashSet<int>, HashSet<int>) MatchEmbedSentinels(
        IReadOnlyList<Operation> operations,
        IReadOnlyList<ParagraphAtom> left,
        IReadOnlyList<int> leftCmp,
        IReadOnlyList<ParagraphAtom> right,
        IReadOnlyList<int> rightCmp
    )
    {
        // Keys are the diff characters of embed atoms. The lists hold diff-string positions rather
        // than atom indices, matching how the returned sets are checked in CompareAtoms.
        var leftSentinels = new Dictionary<char, List<int>>();
        var rightSentinels = new Dictionary<char, List<int>>();

        var leftPos = 0;
        var rightPos = 0;

        foreach (var operation in operations)
        {
            if (operation is Equal eq)
            {
                leftPos += eq.Eq.Length;
                rightPos += eq.Eq.Length;
                continue;
            }

            if (operation is not DelIns delIns)
            {
                continue;
            }

            for (var i = 0; i < delIns.Del.Length; i++)
            {
                // Only positions inside Del/Ins spans are collected; embeds in Equal spans are
                // already aligned.
                if (left[leftCmp[leftPos + i]] is EmbedAtom)
                {
                    AddSentinel(leftSentinels, delIns.Del[i], leftPos + i);
                }
            }

            for (var j = 0; j < delIns.Ins.Length; j++)
            {
                if (right[rightCmp[rightPos + j]] is EmbedAtom)
                {
                    AddSentinel(rightSentinels, delIns.Ins[j], rightPos + j);
                }
            }

            leftPos += delIns.Del.Length;
            rightPos += delIns.Ins.Length;
        }

        var leftMatches = new HashSet<int>();
        var rightMatches = new HashSet<int>();

        foreach (var (key, list) in leftSentinels)
        {
            // Example: deleted embeds with characters p, q, p and inserted ones with p, q match
            // only q, since p occurs twice on the left. A character found on one side only never
            // matches.
            if (list.Count == 1 && rightSentinels.TryGetValue(key, out var item) && item.Count == 1)
            {
                leftMatches.Add(list[0]);
                rightMatches.Add(item[0]);
            }
        }

        return (leftMatches, rightMatches);
    }

    internal static void AddSentinel(Dictionary<char, List<int>> map, char sentinel, int index)
    {
        // Creates the list the first time a character is seen, then appends, so positions keep
        // operation order.
        if (!map.TryGetValue(sentinel, out var list))
        {
            map[sentinel] = list = [];
        }
        list.Add(index);
    }

    /// <summary>
    /// Records the equations that have atoms deleted on the left side, so
    /// that their math runs get wrapped in the structure revision mark.
    /// </summary>
    private void MarkDeletedMath(
        IReadOnlyList<Operation> operations,
        IReadOnlyList<ParagraphAtom> atoms,
        IReadOnlyList<int> indices
    )
    {
        // position walks the left diff string. Only deleted left spans are recorded, with side key
        // false, so only structure-side equations are marked here.
        int position = 0;
        foreach (var operation in operations)
        {
            if (operation is Equal equal)
            {
                position += equal.Eq.Length;
                continue;
            }
            if (operation is not DelIns delIns)
            {
                continue;
            }
            _markedMath.UnionWith(Enumerable.Range(position, delIns.Del.Length).Select(i => atoms[indices[i]]).OfType<MathAtom>().Select(math => (false, math.GroupId)));
            position += delIns.Del.Length;
        }
    }

    /// <summary>
    /// Emits an equation once per (side, group id). If the equation was marked,
    /// each of its math runs is wrapped in the revision mark of its side.
    /// </summary>
    private IEnumerable<XElement> CreateEquation(
        XElement equation, int groupId, bool contentSide
    )
    {
        // As an iterator, this check runs only when the sequence is enumerated, so an unenumerated
        // result neither emits nor reserves the equation.
        if (!_emittedMath.Add((contentSide, groupId)))
        {
            yield break;
        }
        var xElement = (contentSide
            ? _media.ImportContent(equation)
            : MediaImporter.CloneStructure(equation));

        if (_markedMath.Contains((contentSide, groupId)))
        {
            var xName = (contentSide ? _contentKind.Mark : _structureKind.Mark);
            // ToList takes a snapshot of the m:r elements before rewriting, because each
            // replacement changes the tree being walked.
            foreach (var mr in xElement.Descendants(XNames.M.r).ToList())
            {
                var newMark = new XElement(xName, _configHelper.GetRevisionAttributes());
                // ReplaceWith detaches mr, so the following Add moves the same element under the
                // mark instead of a copy.
                mr.ReplaceWith(newMark);
                newMark.Add(mr);
            }
        }

        yield return xElement;
    }

    private static IReadOnlyList<int> DiffableIndices(IReadOnlyList<ParagraphAtom> atoms)
    {
        // Indices come out in ascending order, which keeps diff positions in atom order.
        return atoms.SelectWithIndex()
            .Where(item => item.Item1.IsDiffable)
            .Select(item => item.Item2)
            .ToList();
    }

    /// <summary>
    /// Flushes the atoms [start, start+count) into paragraph output runs,
    /// moving on to the next paragraph at each index in <paramref name="separators"/>.
    /// </summary>
    private static void FlushAtoms(
        IReadOnlyList<ParagraphAtom> atoms,
        int start,
        int count,
        HashSet<int> separators,
        List<List<XElement>> paragraphs,
        ref int paragraphIndex,
        Func<IReadOnlyList<ParagraphAtom>, IEnumerable<XElement>> emit
    )
    {
        // The separator atom itself is never emitted. Pending atoms go to the current paragraph,
        // and the index then advances even when nothing was pending. Example: start 2, count 4,
        // separators {3}: atom 2 goes to paragraph p, atoms 4 and 5 to p + 1.
        var xList = new List<ParagraphAtom>();
        for (var i = start; i < start + count; i++)
        {
            if (separators.Contains(i))
            {
                if (xList.Count > 0)
                {
                    paragraphs[paragraphIndex].AddRange(emit(xList));
                }
                xList = [];
                paragraphIndex++;
            }
            else
            {
                xList.Add(atoms[i]);
            }
        }

        if (xList.Count > 0)
        {
            paragraphs[paragraphIndex].AddRange(emit(xList));
        }
    }

    public XElement WrapContentRuns(IEnumerable<XElement> runs)
    {
        // Runs are added unchanged; their text element names are not adjusted here, unlike in
        // MarkParagraphContentInPlace.
        return new XElement(_contentKind.Mark, _configHelper.GetRevisionAttributes(), runs);
    }

    public XElement CreateContentRun(string text)
    {
        // A single run whose text element uses the content kind's text name, with whitespace
        // preservation chosen from the text.
        return new XElement(_contentKind.Mark, _configHelper.GetRevisionAttributes(),
            new XElement(XNames.W.r, new XElement(_contentKind.TextName, XNames.XML.PreserveWhitespaceAttr(text), text)));
    }

    public XElement CreateContentRowMark()
    {
        return CreateMark(_contentKind);
    }

    public XElement CreateContentCellMark()
    {
        return CreateCellMark(_contentKind);
    }

    public XElement CreateStructureRowMark()
    {
        return CreateMark(_structureKind);
    }

    public XElement CreateStructureCellMark()
    {
        return CreateCellMark(_structureKind);
    }

    /// <summary>
    /// Row marks use the kind's Mark name and cell marks its CellMark name; both carry only the
    /// revision attributes.
    /// </summary>
    private XElement CreateMark(RevisionKind kind)
    {
        return new XElement(kind.Mark, _configHelper.GetRevisionAttributes());
    }

    private XElement CreateCellMark(RevisionKind kind)
    {
        return new XElement(kind.CellMark, _configHelper.GetRevisionAttributes());
    }

    public void MarkParagraphContentInPlace(XElement paragraph)
    {
        // pPr and anchors stay in place. Because the wrapper is appended at the end, retained
        // anchors end up before the wrapped content.
        var xElements = paragraph.Elements().Where(element => element.Name != XNames.W.pPr && !IsAnchor(element.Name)).ToArray();
        if (xElements.Length == 0)
        {
            return;
        }

        // For a deletion kind, text and field instructions are renamed to delText and delInstrText
        // inside the wrapped content.
        if (_contentKind.IsDeletion)
        {
            foreach (var item in xElements.SelectMany(element => element.DescendantsAndSelf(XNames.W.t)).ToArray())
            {
                item.Name = XNames.W.delText;
            }
            foreach (var item in xElements.SelectMany(element => element.DescendantsAndSelf(XNames.W.instrText)).ToArray())
            {
                item.Name = XNames.W.delInstrText;
            }
        }

        // Removing first leaves the elements without a parent, so the wrapper takes the same
        // elements rather than copies.
        xElements.Remove();
        paragraph.Add(WrapContentRuns(xElements));
    }

    public static void ReplaceParagraphContent(
        XElement paragraph,
        IEnumerable<XElement> content
    )
    {
        // When the paragraph holds a text box, children containing its txbxContent are kept along
        // with pPr and anchors.
        var hasTextBox = paragraph.Descendants(XNames.W.txbxContent).Any();
        paragraph.Elements().Where(e => e.Name != XNames.W.pPr && !IsAnchor(e.Name) && (!hasTextBox || !e.Descendants(XNames.W.txbxContent).Any())).ToArray().Remove();

        var items = content.ToList();

        // Content placed in a paragraph that itself sits inside a text box is stripped before it
        // is added.
        if (paragraph.Ancestors().Any(ancestor => ancestor.Name == XNames.W.txbxContent))
        {
            items = CleanTextBoxContent(items);
        }

        // New content is appended after the retained pPr, anchors and text-box children.
        paragraph.Add(items.ToArray());
    }

    /// <summary>
    /// Returns whether the specified name denotes an anchor-like element that
    /// dangles relative to the text runs it spans (<c>commentRangeStart</c> /
    /// <c>commentRangeEnd</c> / <c>bookmarkStart</c> / <c>bookmarkEnd</c>).
    /// </summary>
    private static bool IsAnchor(XName name)
    {
        return name == XNames.W.commentRangeStart || name == XNames.W.commentRangeEnd || name == XNames.W.bookmarkStart || name == XNames.W.bookmarkEnd;
    }

    /// <summary>
    /// Removes <c>w:drawing</c>/<c>w:pict</c> subtrees and empty <c>w:r</c> runs,
    /// then drops top-level elements left empty, for content placed inside
    /// a text box.
    /// </summary>
    private static List<XElement> CleanTextBoxContent(List<XElement> items)
    {
        foreach (var xElement in items)
        {
            // Drawings and pictures are removed before empty runs are checked, so a run that held
            // only a drawing is then removed as empty.
            xElement.Descendants().Where(e => e.Name == XNames.W.drawing || e.Name == XNames.W.pict).ToArray().Remove();
            xElement.Descendants(XNames.W.r).Where(IsEmptyRun).ToArray().Remove();
        }

        // A top-level run left with only w:rPr, or any other top-level element left with no
        // children, is dropped.
        return items.Where(element => !IsEmpty(element)).ToList();
    }

    /// <summary>
    /// <c>true</c> if <paramref name="run"/> carries no content: a <c>w:r</c> with
    /// no children, or with only a <c>w:rPr</c> child.
    /// </summary>
    private static bool IsEmptyRun(XElement run)
    {
        return !run.Elements().Any(child => child.Name != XNames.W.rPr);
    }

    /// <summary>
    /// A <c>w:r</c> is empty as defined by <see cref="IsEmptyRun"/>; any other
    /// element is empty when it has no child elements.
    /// </summary>
    private static bool IsEmpty(XElement element)
    {
        return element.Name != XNames.W.r ? !element.Elements().Any() : IsEmptyRun(element);
    }

    public IEnumerable<XElement> BuildInsertedContent(
        IReadOnlyList<ParagraphAtom> atoms,
        XElement? inheritedFontRPr
    )
    {
        // Side key true marks diffable content-side equations before the lazy groups are
        // enumerated.
        _markedMath.UnionWith(atoms.OfType<MathAtom>().Where(math => math.IsDiffable).Select(math => (true, math.GroupId)));
        // Unlike the structure path, grouping ignores diffability, so every non-math group without
        // a move tag is wrapped in the content mark.
        return atoms.GroupAdjacent((prev, next) => GetMoveId(prev) == GetMoveId(next) && (prev is MathAtom) == (next is MathAtom)).SelectMany(CreateInsertedGroup);
        IEnumerable<XElement> CreateInsertedGroup(IReadOnlyList<ParagraphAtom> group)
        {
            if (group[0] is not MathAtom math)
            {
                return GetMoveId(group[0]) is null
                    ? [WrapContentRuns(CreateRuns(group, _contentKind.TextName, true, inheritedFontRPr))]
                    : CreateMoveContent(group, _contentMoveName, _contentKind, true, inheritedFontRPr);
            }
            return group.OfType<MathAtom>().SelectMany(m => CreateEquation(m.Equation, m.GroupId, true));
        }
    }

    private IEnumerable<XElement> CreateRuns(IReadOnlyList<ParagraphAtom> atoms, XName textName, bool contentSide, XElement? inheritedFontRPr = null)
    {
        // Run properties are compared by reference, so equal-looking but distinct rPr elements
        // start separate runs. Page-field and math atoms always form groups of their own.
        return atoms.GroupAdjacent((prev, next) => ReferenceEquals(prev.RunProperties, next.RunProperties) && prev is not PageFieldAtom && next is not PageFieldAtom && prev is not MathAtom && next is not MathAtom)
            .SelectMany(
                group => group[0] switch
                {
                    PageFieldAtom fieldValue => CreateFieldRuns(fieldValue.Field, textName, RunPropertiesFor(group[0], inheritedFontRPr)),
                    MathAtom mathAtom => CreateEquation(mathAtom.Equation, mathAtom.GroupId, contentSide),
                    _ => [new XElement(XNames.W.r, RunPropertiesFor(group[0], inheritedFontRPr), CreateRunContent(group, textName, contentSide))]
                }
            );
    }

    /// <summary>
    /// The atom's rPr is copied without uuid attributes. When inherited font properties are given,
    /// they are merged in and take precedence for properties both define.
    /// </summary>
    private static XElement? RunPropertiesFor(ParagraphAtom atom, XElement? inheritedFontRPr) => inheritedFontRPr is null ? CloneWithoutUuid(atom.RunProperties) : MergeRunProperties(inheritedFontRPr, CloneWithoutUuid(atom.RunProperties));

    /// <summary>
    /// Emits the field-char-delimited run sequence for a page field.
    /// </summary>
    private static IEnumerable<XElement> CreateFieldRuns(PageFieldValue field, XName textName, XElement? rPr)
    {
        // A deleted field uses delInstrText for the instruction, matching delText for its cached
        // result.
        var xName = textName == XNames.W.delText ? XNames.W.delInstrText : XNames.W.instrText;
        // Order is begin, instruction, separate, cached result, end; only the cached-result run
        // carries rPr.
        yield return CreateFieldCharRun(FldCharType.Begin);
        yield return new XElement(XNames.W.r, new XElement(xName, XNames.XML.PreserveWhitespaceAttr(), field.Instruction));
        yield return CreateFieldCharRun(FldCharType.Separate);
        yield return new XElement(XNames.W.r, CloneWithoutUuid(rPr), CreateText(textName, field.CachedResult));
        yield return CreateFieldCharRun(FldCharType.End);
    }

    /// <summary>
    /// Creates a field-char-only run (<c>w:r &gt; w:fldChar[@w:fldCharType=…]</c>)
    /// without rPr.
    /// </summary>
    private static XElement CreateFieldCharRun(string fieldCharType)
    {
        return new XElement(XNames.W.r, new XElement(XNames.W.fldChar, new XAttribute(XNames.W.fldCharType, fieldCharType)));
    }

    private IEnumerable<XElement> CreateRunContent(IReadOnlyList<ParagraphAtom> atoms, XName textName, bool contentSide)
    {
        var textBuilder = new StringBuilder();

        foreach (var atom in atoms)
        {
            // Special atoms and tab characters break the text, and pending text is flushed first
            // to keep order. Example: a, b, tab, c give w:t "ab", w:tab, w:t "c".
            if ((atom is EmbedAtom or ReferenceAtom or SymbolAtom or BreakAtom) || (atom is TextAtom && atom.Char == '\t'))
            {
                // On the content side, comment references are dropped entirely rather than
                // emitted.
                if (!contentSide || atom is not ReferenceAtom reference || reference.Reference.Name != XNames.W.commentReference)
                {
                    if (textBuilder.Length > 0)
                    {
                        yield return CreateText(textName, textBuilder.ToString());
                        textBuilder.Clear();
                    }

                    yield return atom switch
                    {
                        EmbedAtom { Embed: var element } => contentSide ? _media.ImportContent(element) : MediaImporter.CloneStructure(element),
                        ReferenceAtom { Reference: var element2 } => new XElement(element2),
                        SymbolAtom { Symbol: var element3 } => new XElement(element3),
                        BreakAtom { Break: var element4 } => new XElement(element4),
                        _ => new XElement(XNames.W.tab),
                    };
                }
            }
            else
            {
                textBuilder.Append(atom.Char);
            }
        }

        if (textBuilder.Length > 0)
        {
            yield return CreateText(textName, textBuilder.ToString());
        }
    }

    private static XElement CreateText(XName name, string text)
    {
        return new XElement(name, XNames.XML.PreserveWhitespaceAttr(text), text);
    }

    public static XElement? MergeRunProperties(XElement? leftFontRPr, XElement? rightToggleRPr)
    {
        // Returns null only when both inputs are null; otherwise a new rPr is always returned,
        // possibly with no children.
        if (leftFontRPr is null && rightToggleRPr is null)
        {
            return null;
        }

        // Properties are copied from both sides and then sorted into schema order; when both carry
        // the same property, only the left copy is kept.
        return new XElement(XNames.W.rPr, leftFontRPr?.Elements().Select(e => new XElement(e)), rightToggleRPr?.Elements().Where(e => leftFontRPr?.Element(e.Name) is null).Select(e => new XElement(e))).SortElementsInWmlOrder(XNames.W.CT_RPr);
    }

    /// <summary>
    /// Takes the font properties (<c>w:rFonts</c>, <c>w:sz</c>, <c>w:szCs</c>) of
    /// the nearest text atom before the given position, or else after it.
    /// </summary>
    private static XElement? AdjacentFontProperties(IReadOnlyList<ParagraphAtom> atoms, int position)
    {
        // Searches backward from position − 1 first, and forward from position only if nothing is
        // found.
        var runProperties = FindRunProperties(atoms, position - 1, -1) ?? FindRunProperties(atoms, position, 1);
        if (runProperties is null)
        {
            return null;
        }

        // Only rFonts, sz and szCs are kept; null is returned when none exist, so callers never
        // receive an empty rPr.
        var fontProperties = new XElement(XNames.W.rPr, runProperties.Elements().Where(element => element.Name.IsAnyOf(XNames.W.rFonts, XNames.W.sz, XNames.W.szCs)));
        if (!fontProperties.HasElements)
        {
            return null;
        }

        return CloneWithoutUuid(fontProperties);
    }

    private static XElement? FindRunProperties(IReadOnlyList<ParagraphAtom> atoms, int start, int step)
    {
        for (var i = start; i >= 0 && i < atoms.Count; i += step)
        {
            // Opaque atoms and Unicode private-use characters are skipped as sources of run
            // properties; the bounds check ends the search at either end.
            if (!atoms[i].IsOpaque && !CharCode.IsUnicodePrivateUse(atoms[i].Char))
            {
                return atoms[i].RunProperties;
            }
        }

        return null;
    }

    private static XElement? CloneWithoutUuid(XElement? element)
    {
        if (element is null)
        {
            return null;
        }

        var xElement = new XElement(element);
        // Only the copy loses its uuid attributes; the source element keeps them.
        xElement.DescendantsAndSelf().Attributes(DR.uuid).ToArray().Remove();
        return xElement;
    }

    private static string DiffString(IReadOnlyList<ParagraphAtom> atoms, IReadOnlyList<int> indices)
    {
        // One character per diffable atom, so string index i corresponds to atom indices[i].
        return indices.Select(index => atoms[index].DiffChar).StringConcat();
    }

    private static IReadOnlyList<ParagraphAtom> Slice(IReadOnlyList<ParagraphAtom> atoms, int start, int count)
    {
        // Copies the range into a new list; a range past the end simply yields fewer atoms.
        return atoms.Skip(start).Take(count).ToList();
    }
}
