/*
 * Turns a text alignment result into the final change list, the per-move alignment groups and an
 * overall result kind. GetChanges first runs ChangeListGeneratorCore over each move's nested edit
 * script and groups those changes by page and paragraph. It then runs the core over the body edits
 * with those groups and drops ignored and whitespace-only changes. Cuts and pastes are linked
 * while deletion and insertion marks are added. Move-linked deletes and inserts without a matched
 * cut and paste are re-labelled, the result kind is taken while matches are still present, and
 * matches are removed last unless the configuration keeps them.
 */
using System.Globalization;
using Lornetec.Collections;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.Compare.Highlights;
using Lornetec.PDF.Common;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Ranges;

namespace Lornetec.PDF.Compare;

public class ChangeListGenerator
{
    /// <summary>
    /// Only its AlgoConfig.IncludeMatches is read, when matches are filtered at the end.
    /// </summary>
    private readonly ComparisonContext Context;
    private readonly ChangeBuilder _changeBuilder;
    /// <summary>
    /// Used only for the final CheckDelInsMarks; adding the marks goes through static
    /// DelInsMarkResolver methods.
    /// </summary>
    private readonly DelInsMarkResolver _delInsMarkResolver;

    public ChangeListGenerator(
        ComparisonContext context,
        ChangeBuilder changeBuilder,
        DelInsMarkResolver delInsMarkResolver)
    {
        Context = context;
        _changeBuilder = changeBuilder;
        _delInsMarkResolver = delInsMarkResolver;
    }

    /// <summary>
    /// Provided a sorted edit script along with the documents the edit script is derived from,
    /// this method returns the edits grouped into changes.
    /// </summary>
    public (Change[], Dictionary<int, List<Change[]>>, CompareResult.ResultKind) GetChanges(TextAlignmentResult alignmentResult)
    {
        Lornetec.Collections.Operation[] sortedEdits = alignmentResult.BodyEdits;
        LabeledTextElement[] left = alignmentResult.Left, right = alignmentResult.Right;

        // calculate changes
        Dictionary<int, MoveAlignments> edits = LinkMovedParts(CalculateMoveEdits(sortedEdits, left, right));

        // The move groups are handed to the core together with the body edits.
        Change[] changes = new ChangeListGeneratorCore(_changeBuilder).GetChanges(sortedEdits, left, right, edits)
            .ToArray();

        changes = changes.Where(c => c.IsIgnored == false).ToArray();

        // Whitespace filtering runs before linking, so marks are placed only on the changes that
        // remain.
        changes = WhiteSpaceCleaner.IgnoreWhiteSpaceOnlyChanges(changes).ToArray();

        LinkMovedParts(changes);

        // The returned alignments keep one array per move group, cleaned of whitespace-only
        // changes in the same way as the main list.
        Dictionary<int, List<Change[]>> alignments = edits.ToDictionary(pair => pair.Key,
            pair => pair.Value.Edits.Select(chs => WhiteSpaceCleaner.IgnoreWhiteSpaceOnlyChanges(chs).ToArray()).ToList());

        // Runs after linking and needs the cleaned alignments, since it looks groups up by move id
        // and may turn changes into plain deletes, inserts or ignored changes.
        changes = FixMoveAlignments(changes, alignments).ToArray();

        // Computed before matches are removed, so matches still count toward the kind.
        CompareResult.ResultKind resultKind = CalculateResultKind(changes);

        //must be after move-align-fixing since it might reintroduce ignored changes
        changes = RemoveEqualIfDesiredOrNormalizeThem(changes).ToArray();

        return (changes.ToArray(), alignments, resultKind);
    }

    /// <summary>
    /// Sorts the changes into three outcomes. An empty list, or matches with no real difference,
    /// means entirely equal text. Differences with no match mean entirely different text. Both
    /// together give Normal, and so does a list made only of ignored non-matches.
    /// </summary>
    private static CompareResult.ResultKind CalculateResultKind(IReadOnlyCollection<Change> changes)
    {
        bool hasDifference = false, hasMatch = false;

        if (changes.Count == 0)
        {
            return CompareResult.ResultKind.DocumentsHaveEntirelyEqualText;
        }

        //stop as soon as we have both types of change
        foreach (var change in changes)
        {
            if (change.IsMatch)
            {
                hasMatch = true;
            }
            else if (!change.IsMatch && !change.IsIgnored)
            {
                hasDifference = true;
            }

            if (hasMatch && hasDifference)
            {
                break;
            }
        }

        if (hasMatch && !hasDifference)
        {
            return CompareResult.ResultKind.DocumentsHaveEntirelyEqualText;
        }

        if (!hasMatch && hasDifference)
        {
            return CompareResult.ResultKind.DocumentsHaveEntirelyDifferentText;
        }

        return CompareResult.ResultKind.Normal;
    }

    /// <summary>
    /// Builds a change list for each move from that move's own nested edit script and the text
    /// pieces the move covers on each side. The lists are keyed by move id.
    /// </summary>
    private Dictionary<int, List<Change>> CalculateMoveEdits(
        ICollection<Lornetec.Collections.Operation> sortedEdits,
        IEnumerable<LabeledTextElement> left,
        IEnumerable<LabeledTextElement> right)
    {
        var moveEdits = new Dictionary<int, MoveOperations>();

        // The left pass creates one entry per move id; the right pass below expects that entry to
        // exist already.
        foreach (var grouping in GroupToOperations(sortedEdits, left, Side.Left))
        {
            var move = (Move) grouping.Key;
            moveEdits[move.Id] = new MoveOperations
            {
                MoveId = move.Id,
                LeftElements = grouping.ToList(),
                Edits = move.Edits,
            };
        }

        foreach (var grouping in GroupToOperations(sortedEdits, right, Side.Right))
        {
            var move = (Move) grouping.Key;
            moveEdits[move.Id].RightElements = grouping.ToList();
        }

        var moveChangeRegions = new Dictionary<int, List<Change>>();
        foreach (var moveOperations in moveEdits.Values)
        {
            // A move's Edits are read as a SkipList, and its operations are taken in the list's
            // value order.
            var moveOperationList = ((SkipList<Key, Lornetec.Collections.Operation>) moveOperations.Edits).Values.ToReadOnlyCollection();
            // No move dictionary is passed here, so nested moves are not expanded.
            moveChangeRegions[moveOperations.MoveId] = new ChangeListGeneratorCore(_changeBuilder)
                .GetChanges(moveOperationList, moveOperations.LeftElements, moveOperations.RightElements, null)
                .ToList();
        }

        return moveChangeRegions;
    }

    /// <summary>
    /// Cuts each side's text into the pieces covered by Move operations and groups those pieces by
    /// their operation.
    /// </summary>
    private static IEnumerable<IGrouping<Lornetec.Collections.Operation, LabeledTextElement>> GroupToOperations(
        IEnumerable<Lornetec.Collections.Operation> sortedEdits,
        IEnumerable<LabeledTextElement> textElements,
        Side side)
    {
        // An operation's length on this side is its equal length for Equal, otherwise its deleted
        // length on the left and its inserted length on the right.
        var ranges = sortedEdits.ToRanges(op => op is Equal ? op.Eq.Length : (side != Side.Left ? op.Ins.Length : op.Del.Length));
        var textElementRanges = textElements.ToRanges(textElement => textElement.TextElement.Length);

        // Each zipped piece becomes a sub-element cut from its text element at the piece's offset
        // from the element's start, with the piece's length. For example, a piece starting at 5 in
        // an element starting at 0 with length 3 gives LabeledSubElement(5, 3). A piece with no
        // text element gives a null label.
        return ranges.RangeZip(textElementRanges, (
                elementRange,
                operationRange,
                textElementRange) => {
                return
                    (
                        Operation: operationRange.Value,
                        LabeledElement: textElementRange.Value?.LabeledSubElement(
                            elementRange.Start - textElementRange.Start,
                            elementRange.Length()
                        )
                    );
            })
            .GroupBy(pair => pair.Value.Operation, pair => pair.Value.LabeledElement)
            .Where(group => group.Key is Move);
    }

    private static Dictionary<int, MoveAlignments> LinkMovedParts(IDictionary<int, List<Change>> moveChangeRegions)
    {
        var moveRegions = new Dictionary<int, MoveAlignments>();

        foreach (var (moveId, changes) in moveChangeRegions)
            moveRegions[moveId] = CalculateLinkedChanges(changes);

        return moveRegions;
    }

    /// <summary>
    /// Splits a move's changes into consecutive groups that lie in the same page and paragraph, and
    /// records each group's total effective left and right text length. For example, left lengths
    /// 3, 4, 5 in regions (0,1), (0,1), (1,0) with no right text give groups [c0,c1] and [c2], left
    /// lengths [7,5] and right lengths [0,0].
    /// </summary>
    private static MoveAlignments CalculateLinkedChanges(IReadOnlyList<Change> changes)
    {
        Assert.That(changes.Any(), "no sub-changes?");

        Change previous = changes[0];
        var lefts = new List<int>(changes.Count);
        var rights = new List<int>(changes.Count);
        var subStuffs = new List<List<Change>>();

        var curLeft = previous.EffectiveLeftText?.Length ?? 0;
        var curRight = previous.EffectiveRightText?.Length ?? 0;
        var curSubStuff = new List<Change> { previous };

        // Page and paragraph indices of the group being built; they change only when a new group
        // starts.
        var prevLeftEqualRegions = GetPageAndParagraphIndices(previous, change => change.LeftRegion);
        var prevRightEqualRegions = GetPageAndParagraphIndices(previous, change => change.RightRegion);

        foreach (var (ch, i) in changes.Skip(1).SelectWithIndex(1))
        {
            var left = ch.EffectiveLeftText;
            var right = ch.EffectiveRightText;

            var thisLeftEqualRegions = GetPageAndParagraphIndices(ch, change => change.LeftRegion);
            var thisRightEqualRegions = GetPageAndParagraphIndices(ch, change => change.RightRegion);

            // either there is no left text or the left regions match
            var szLEq = left == null || (thisLeftEqualRegions != null && thisLeftEqualRegions == prevLeftEqualRegions);
            // A side whose effective text is null never splits a group.
            var szREq = right == null || (thisRightEqualRegions != null && thisRightEqualRegions == prevRightEqualRegions);

            if (szLEq && szREq)
            {
                curLeft += ch.EffectiveLeftText?.Length ?? 0;
                curRight += ch.EffectiveRightText?.Length ?? 0;
                curSubStuff.Add(ch);
            }
            else
            {
                // A change with text on a side but no region there borrows the next change's
                // region for that side, if a next change exists.
                var nextLeftRegions = ch.LeftText == null || thisLeftEqualRegions != null || i + 1 >= changes.Count
                    ? null
                    : GetPageAndParagraphIndices(changes[i + 1], change => change.LeftRegion);
                var nextRightRegions = ch.RightText == null || thisRightEqualRegions != null || i + 1 >= changes.Count
                    ? null
                    : GetPageAndParagraphIndices(changes[i + 1], change => change.RightRegion);

                var szLEq2 = left == null || (nextLeftRegions != null && nextLeftRegions == prevLeftEqualRegions);
                var szREq2 = right == null || (nextRightRegions != null && nextRightRegions == prevRightEqualRegions);

                // The change joins the current group when the borrowed regions match it. The
                // group's regions are left unchanged.
                if (szLEq2 && szREq2)
                {
                    curLeft += left?.Length ?? 0;
                    curRight += right?.Length ?? 0;
                    curSubStuff.Add(ch);
                }
                else
                {
                    // Closes the current group and starts a new one at this change, with this
                    // change's own regions.
                    lefts.Add(curLeft);
                    curLeft = ch.EffectiveLeftText?.Length ?? 0;
                    prevLeftEqualRegions = thisLeftEqualRegions;
                    rights.Add(curRight);
                    curRight = ch.EffectiveRightText?.Length ?? 0;
                    prevRightEqualRegions = thisRightEqualRegions;
                    subStuffs.Add(curSubStuff);
                    curSubStuff = [ch];
                }
            }
        }

        // The last open group is always stored, so each output list has one entry per group.
        lefts.Add(curLeft);
        rights.Add(curRight);
        subStuffs.Add(curSubStuff);

        return new MoveAlignments { CutAlignments = lefts, PasteAlignments = rights, Edits = subStuffs };
    }

    private IEnumerable<Change> RemoveEqualIfDesiredOrNormalizeThem(IEnumerable<Change> changes)
    {
        return Context.AlgoConfig.IncludeMatches ? changes : changes.Where(change => !change.IsMatch);
    }

    /// <summary>
    /// Re-labels move-linked deletes and inserts whose move id does not appear on both a cut and a
    /// paste.
    /// </summary>
    private static IEnumerable<Change> FixMoveAlignments(IReadOnlyCollection<Change> changes, IDictionary<int, List<Change[]>> moveAlignments)
    {
        var cutMoveIds = changes.Where(ch => ch.IsCut).Select(ch => ch.MoveId);
        var pastedMoveIds = changes.Where(ch => ch.IsPaste).Select(ch => ch.MoveId);
        var movedIds = cutMoveIds.Intersect(pastedMoveIds).ToHashSet();

        // Move ids are strings of the form main-sub; the sub ids are grouped by their main id.
        var moveGroups = movedIds.GroupBy(moveId => int.Parse(moveId.Split('-').First(), CultureInfo.InvariantCulture), moveId => int.Parse(moveId.Split('-').Last(), CultureInfo.InvariantCulture)).ToArray();

        // The dictionary names are the reverse of their contents. The out variables below swap
        // them back, so minMoveSubId is the smallest matched sub id and maxMoveSubId the largest.
        var minMoveSubIdPerMovesMainId = moveGroups.ToDictionary(kv => kv.Key, kv => kv.Max());
        var maxMoveSubIdPerMovesMainId = moveGroups.ToDictionary(kv => kv.Key, kv => kv.Min());

        foreach (var change in changes)
        {
            if (!change.IsMoveLinkedDelIns || movedIds.Contains(change.MoveId))
            {
                yield return change; //not in move
                continue;
            }

            var moveId = new MoveId(change.MoveId);

            int moveMainId = moveId.MainMoveId;
            int moveSubId = moveId.SubMoveId;

            // The sub id is used as an index into the move's list of groups.
            var chs = moveAlignments[moveMainId][moveSubId].ToArray();

            // An empty group, or one made only of ignored changes, turns the change into an
            // ignored one.
            if (!chs.Any() || chs.All(ch => ch.IsIgnored))
            {
                yield return change.AsIgnored(); //not even in move
                continue;
            }

            bool allCut = chs.All(ch => ch.IsDelete || ch.IsIgnored);
            bool allInserts = chs.All(ch => ch.IsInsert || ch.IsIgnored);

            if (allCut || allInserts)
            {
                // A group made only of deletes (or only of inserts) becomes a plain delete (or
                // insert) when its main move has no matched sub ids, or when the sub id falls
                // outside the matched range. For example, with matched subs 1 and 2, a
                // deletes-only 3-4 becomes a delete.
                if (!minMoveSubIdPerMovesMainId.TryGetValue(moveMainId, out var maxMoveSubId) ||
                    !maxMoveSubIdPerMovesMainId.TryGetValue(moveMainId, out var minMoveSubId) ||
                    moveSubId < minMoveSubId || maxMoveSubId < moveSubId)
                {
                    yield return allCut ? change.AsDelete() : change.AsInsert();
                    continue;
                }
            }

            yield return change;
        }
    }

    /// <summary>
    /// Links cuts and pastes and adds deletion and insertion marks, changing the Change objects in
    /// place.
    /// </summary>
    private void LinkMovedParts(IReadOnlyList<Change> changes)
    {
        // ToDictionary throws on a duplicate key, so each cut, and likewise each paste, needs a
        // unique MoveId.
        Dictionary<string, Change> cuts = changes.Where(ch => ch.IsCut)
            .ToDictionary(ch => ch.MoveId, ch => ch);

        Dictionary<string, Change> pastes = changes.Where(ch => ch.IsPaste)
            .ToDictionary(ch => ch.MoveId, ch => ch);

        // While the mark calls below run, each cut holds its paste's right region and each paste
        // holds its cut's left region.
        foreach (var change in changes.Where(ch => ch.IsCut)) //left, ie current
        {
            if (pastes.TryGetValue(change.MoveId, out var paste))
                change.ShittySetRightRegion(paste.RightRegion);
        }

        foreach (var change in changes.Where(ch => ch.IsPaste)) //right, ie current
        {
            if (cuts.TryGetValue(change.MoveId, out var cut))
                change.ShittySetLeftRegion(cut.LeftRegion);
        }

        // Marks for move-linked deletes and inserts are added per main move id and kind; any other
        // kind throws.
        foreach (var grouped in changes.Where(change => change.IsMoveLinkedDelIns)
                     .GroupBy(change => (new MoveId(change.MoveId).MainMoveId, change.Kind)))
        {
            switch (grouped.Key.Kind)
            {
                case Change.ChangeKind.Delete:
                    DelInsMarkResolver.AddDeletionMarks(grouped.ToList());
                    break;
                case Change.ChangeKind.Insert:
                    DelInsMarkResolver.AddInsertionMarks(grouped.ToList());
                    break;
                default:
                    throw new InvalidOperationException($"unexpected change type: {grouped.Key.Kind}");
            }
        }

        // The borrowed regions are set to null again once the move-linked marks are added.
        foreach (var change in changes.Where(ch => ch.IsCut)) //left, ie current
        {
            if (pastes.TryGetValue(change.MoveId, out _))
                change.ShittySetRightRegion(null);
        }

        foreach (var change in changes.Where(ch => ch.IsPaste)) //right, ie current
        {
            if (cuts.TryGetValue(change.MoveId, out _))
                change.ShittySetLeftRegion(null);
        }

        // Marks are then added over the whole list, and the instance resolver checks the result.
        DelInsMarkResolver.AddDeletionMarks(changes);

        DelInsMarkResolver.AddInsertionMarks(changes);

        _delInsMarkResolver.CheckDelInsMarks(changes);
    }

    /// <summary>
    /// Gives null when the selected region is null. The resulting tuples are compared with == to
    /// decide whether changes share a page and paragraph.
    /// </summary>
    internal static (int pageIndex, int? paragraphIndex)? GetPageAndParagraphIndices(Change change, Func<Change, RegionInformation> selector) =>
        selector(change)?.PageAndParagraphIndices;
}
