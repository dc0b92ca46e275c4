/*
 * Pairs nearby deletes and inserts in a flat sequence of delete, insert, ignored and match
 * changes, and rewrites each pair as a replace change. FindReplacementsCore gathers the deletes
 * and inserts that lie between two matches into groups. It hands each group, with the page and
 * paragraph of the match before and after it, to DoFindReplacements. That method tries, in turn, a
 * single pair, a pair at either paragraph boundary, step-wise pairing from both ends through
 * FindAndRemoveReplacementsWithIgnorable, and geometry-based pairing in
 * MakeFormattingAwareCharacterReplacements, and appends what it emits to the shared result list.
 * Every pair joins two changes with equal RepeatingChars that are not cut, paste or ignored, and
 * assertions check that the left and right texts and the number of move-linked changes are
 * unchanged.
 */
using System.Text;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.Compare.StylesDiff;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare
{
    public static class ReplacementMatcher
    {
        /// <summary>
        /// Materializes the core pass into a list, then asserts that the number of move-linked
        /// delete/insert changes is the same as in the input, so a pairing step that swallowed or
        /// lost one is reported.
        /// </summary>
        public static IEnumerable<Change> FindReplacements(ICollection<Change> changes)
        {
            int movesBefore = changes.Count(change => change.IsMoveLinkedDelIns);
            List<Change> result = FindReplacementsCore(changes).ToList();
            int movesAfter = result.Count(change => change.IsMoveLinkedDelIns);
            Assert.That(movesBefore == movesAfter, "replacement matcher dropped a move!");
            return result;
        }

        private static IEnumerable<Change> FindReplacementsCore(ICollection<Change> c)
        {
            // Pre-sized to the input count; pairing only shrinks the sequence, except that a split
            // ignored change adds one entry.
            List<Change> result = new List<Change>(c.Count);

            // The delete and insert groups hold the changes seen since the last match; they are
            // flushed and cleared at each match and once more after the loop.
            List<Change> delsGroup = new List<Change>();
            List<Change> insertsGroup = new List<Change>();

            (int?, int?) lastEqualsPageAndParagraph = (0, null);
            (int?, int?) lastPageAndParagraph = (0, null);

            foreach (Change change in c)
            {
                // A cut or paste that arrives while its side already has a pending group is not
                // passed through here; it goes through the switch below by its Kind like any other
                // change.
                if ((change.IsCut && delsGroup.Count == 0) || (change.IsPaste && insertsGroup.Count == 0))
                {
                    // çut/paste without predecessor are handled by the CompareAlgorithm
                    result.Add(change);
                    continue;
                }

                // group delete and insert changes to find replacements
                switch (change.Kind)
                {
                    case Change.ChangeKind.Delete:
                        delsGroup.Add(change);
                        break;

                    case Change.ChangeKind.Insert:
                        insertsGroup.Add(change);
                        break;

                    case Change.ChangeKind.IgnoredChange:
                        // if there are open (del/ins) change groups:
                        // - if the same text is ignored on both sides, split it into a left and a right part
                        // - if only one side has ignored content, add it to that side
                        List<Change> delGroupOrCurrent = delsGroup.Any() ? delsGroup : result;
                        List<Change> insGroupOrCurrent = insertsGroup.Any() ? insertsGroup : result;
                        if (!change.Text.IsNullOrEmpty())
                        {
                            delGroupOrCurrent.Add(ChangeBuilder.BuildIgnoredChange(change.Text, null));
                            insGroupOrCurrent.Add(ChangeBuilder.BuildIgnoredChange(null, change.Text));
                        }
                        else if (!change.LeftText.IsNullOrEmpty())
                        {
                            delGroupOrCurrent.Add(change);
                        }
                        else
                        {
                            insGroupOrCurrent.Add(change);
                        }

                        break;

                    // A match without a region reuses the last known position, so the previous and
                    // next equals stay defined for the flush below.
                    case Change.ChangeKind.Match:
                        (int? beforeEqualsPage, int? beforeEqualsParagraph) =
                            change.LeftRegion?.PageAndParagraphIndices ?? lastEqualsPageAndParagraph;
                        (int? afterEqualsPage, int? afterEqualsParagraph) =
                            change.RightRegion?.PageAndParagraphIndices ?? lastPageAndParagraph;

                        // This gets called when we find a fresh change:
                        DoFindReplacements(result, delsGroup, insertsGroup,
                            lastEqualsPageAndParagraph, (beforeEqualsPage, beforeEqualsParagraph),
                            lastPageAndParagraph, (afterEqualsPage, afterEqualsParagraph));

                        // The positions are stored only after the flush, so the next group sees
                        // this match as its preceding equals.
                        lastEqualsPageAndParagraph = (beforeEqualsPage, beforeEqualsParagraph);
                        lastPageAndParagraph = (afterEqualsPage, afterEqualsParagraph);

                        // The groups must be emptied, otherwise their changes would be emitted
                        // again at the next match; DoFindReplacements may also have reversed them
                        // in place.
                        delsGroup.Clear();
                        insertsGroup.Clear();

                        result.Add(change);
                        break;

                    // The input may hold only delete, insert, ignored and match changes; any
                    // replace or move aborts the whole pass.
                    case Change.ChangeKind.Replace:
                        throw new InvalidOperationException("There should be no replacements yet!");
                    case Change.ChangeKind.Move:
                        throw new InvalidOperationException("There should be no moves yet!");

                    default:
                        throw new InvalidOperationException($"Unhandled change type: {change.Kind}");
                }
            }

            // last
            if (delsGroup.Any() || insertsGroup.Any())
            {
                // The trailing group has no following match, so its end position is (null, null):
                // the boundary checks against it do not match, and page spans run to the page of
                // the group's last change.
                DoFindReplacements(result, delsGroup, insertsGroup, lastEqualsPageAndParagraph,
                    (null, null), lastPageAndParagraph, (null, null));
            }

            // Combine drops ignored changes and reads each side in order, so reordering inserts
            // against deletes passes this check as long as the order within each side is kept.
            Assert.That(() =>
            {
                (string left, string right) = Combine(result);
                (string leftCheck, string rightCheck) = Combine(c);
                return left == leftCheck && right == rightCheck;
            }, "replacements changed the diff");

            return result;
        }

        /// <summary>
        /// Flushes one group into result. The first two tuples are the left-side positions of the
        /// preceding and following match, the last two the right-side ones. Empty sides, a 1:1
        /// pair, boundary pairs and step-wise pairing from both ends are tried in that order, and
        /// each path returns after appending every change exactly once.
        /// </summary>
        private static void DoFindReplacements(
            List<Change> result,
            List<Change> deletes,
            List<Change> inserts,
            (int? beforeEqualsPage, int? beforeEqualsParagraph) lastPageAndParagraph,
            (int? beforeEqualsPage, int? beforeEqualsParagraph) pageAndParagraph,
            (int? afterEqualsPage, int? afterEqualsParagraph) lastRightPageAndParagraph,
            (int? afterEqualsPage, int? afterEqualsParagraph) rightPageAndParagraph)
        {
            if (deletes.Count == 0 && inserts.Count == 0)
            {
                return;
            }

            // Number of pages strictly between the surrounding matches on each side, taken over
            // the whole group before any pairing; a non-zero value keeps the group unpaired
            // further down.
            int startDelAmount =
                GetMoveAmount(lastPageAndParagraph.beforeEqualsPage, pageAndParagraph.beforeEqualsPage, deletes,
                    Side.Left);

            int startInsAmount =
                GetMoveAmount(lastRightPageAndParagraph.afterEqualsPage, rightPageAndParagraph.afterEqualsPage,
                    inserts, Side.Right);


            // Only inserts are pending, so nothing can be paired; they go through BuildMoveChanges
            // when they span pages, otherwise they are appended unchanged.
            if (deletes.Count == 0)
            {
                if (startInsAmount > 0)
                {
                    BuildMoveChanges(
                        result,
                        lastRightPageAndParagraph,
                        rightPageAndParagraph,
                        inserts,
                        Side.Right);
                    return;
                }

                result.AddRange(inserts);
                return;
            }

            // Mirror of the inserts-only case for a group that holds only deletes.
            if (inserts.Count == 0)
            {
                if (startDelAmount > 0)
                {
                    BuildMoveChanges(
                        result,
                        lastPageAndParagraph,
                        pageAndParagraph,
                        deletes,
                        Side.Left);
                    return;
                }

                result.AddRange(deletes);
                return;
            }

            // A lone delete and insert become one replacement when their kinds allow it, otherwise
            // both stay as they are.
            if (deletes.Count == 1 && inserts.Count == 1)
            {
                MergeChangesIfPossible(result, deletes.First(), inserts.First());
                return;
            }

            (int, int?)? wordBeginDel = deletes.First().LeftRegion?.PageAndParagraphIndices;
            (int, int?)? wordEndDel = deletes.Last().LeftRegion?.PageAndParagraphIndices;
            (int, int?)? wordBeginIns = inserts.First().RightRegion?.PageAndParagraphIndices;
            (int, int?)? wordEndIns = inserts.Last().RightRegion?.PageAndParagraphIndices;

            // the first delete and the last insert are in the same paragraphs: replace them with each other
            if (wordBeginDel == lastPageAndParagraph &&
                wordEndIns == lastRightPageAndParagraph ||
                wordBeginDel == pageAndParagraph &&
                wordEndIns == rightPageAndParagraph)
            {
                // The pair must have the same RepeatingChars and must not be cut, paste or
                // ignored, as CreateReplacement asserts equal kinds.
                if (deletes.First() is { IsCut: false, IsIgnored: false } &&
                    inserts.Last() is { IsPaste: false, IsIgnored: false } &&
                    deletes.First().ViewerProperties.RepeatingChars ==
                    inserts.Last().ViewerProperties.RepeatingChars)
                {
                    // Inserts before the last one come first, then the replacement, then the
                    // remaining deletes; the order within each side is kept, which is all the
                    // final text check needs.
                    result.AddRange(inserts.Take(inserts.Count - 1));
                    result.Add(CreateReplacement(deletes.First(), inserts.Last()));
                    result.AddRange(deletes.Skip(1));
                    return;
                }
            }


            // Mirror case: the last delete and the first insert share the paragraphs of one of the
            // surrounding matches.
            if (wordEndDel == lastPageAndParagraph &&
                wordBeginIns == lastRightPageAndParagraph ||
                wordEndDel == pageAndParagraph &&
                wordBeginIns == rightPageAndParagraph)
            {
                if (deletes.Last() is { IsCut: false, IsIgnored: false } &&
                    inserts.First() is { IsPaste: false, IsIgnored: false } &&
                    deletes.Last().ViewerProperties.RepeatingChars ==
                    inserts.First().ViewerProperties.RepeatingChars)
                {
                    // Deletes before the last one, the replacement, then the inserts after the
                    // first one, again keeping the order within each side.
                    result.AddRange(deletes.Take(deletes.Count - 1));
                    result.Add(CreateReplacement(deletes.Last(), inserts.First()));
                    result.AddRange(inserts.Skip(1));
                    return;
                }
            }

            // pair the changes at the start that lie in the paragraphs of the preceding equals
            (List<Change> replacements, List<Change> remainingDels, List<Change> remainingIns) =
                FindAndRemoveReplacementsWithIgnorable(deletes, inserts, lastPageAndParagraph,
                    lastRightPageAndParagraph);
            result.AddRange(replacements);
            // Reversed so that the second call walks both lists from their ends. When nothing was
            // paired, these are the group lists themselves, which the caller does not read again.
            remainingDels.Reverse();
            remainingIns.Reverse();

            // pair the changes at the end that lie in the paragraphs of the following equals
            (List<Change> suffix, List<Change> replacedDels, List<Change> replacedIns) =
                FindAndRemoveReplacementsWithIgnorable(remainingDels, remainingIns, pageAndParagraph, rightPageAndParagraph);

            // reverse lists back
            suffix.Reverse();
            // Restores document order for the changes between the front and back pairings; suffix
            // was reversed above and is appended last on every path.
            replacedDels.Reverse();
            replacedIns.Reverse();

            // With no deletes left there is nothing to pair, so the inserts go out unchanged,
            // followed by the back pairings.
            if (!replacedDels.Any())
            {
                result.AddRange(replacedIns);
                result.AddRange(suffix);
                return;
            }

            if (!replacedIns.Any())
            {
                result.AddRange(replacedDels);
                result.AddRange(suffix);
                return;
            }

            // Simple 1:1 case: merge them if possible
            if (replacedDels.Count == 1 && replacedIns.Count == 1)
            {
                Change firstDelete = replacedDels.First();
                Change firstInsert = replacedIns.First();

                MergeChangesIfPossible(result, firstDelete, firstInsert);
                result.AddRange(suffix);
                return;
            }

            // For example, 7 deletes against 8 inserts give 56 candidate pairs, which exceeds 50
            // and skips geometric pairing.
            bool tooBigDistance = replacedDels.Count * replacedIns.Count > 50;
            // If the changes span pages or there are too many of them, keep the deletes and inserts as they are
            if (startDelAmount > 0 || startInsAmount > 0 || tooBigDistance)
            {
                // Deletes are appended before inserts; each side keeps its order.
                BuildMoveChanges(
                    result,
                    lastPageAndParagraph,
                    pageAndParagraph,
                    replacedDels,
                    Side.Left);
                BuildMoveChanges(
                    result,
                    lastRightPageAndParagraph,
                    rightPageAndParagraph,
                    replacedIns,
                    Side.Right);
                result.AddRange(suffix);
                return;
            }

            // make simple replacements of the remaining changes
            MakeFormattingAwareCharacterReplacements(result, replacedDels, replacedIns);

            // The back pairings came from the end of the group, so they follow everything else.
            result.AddRange(suffix);
        }

        /** number of pages lying strictly between the surrounding equals */
        private static int GetMoveAmount(
            int? equalPageIndex,
            int? equalParagraphIndex,
            IEnumerable<Change> changes, Side side)
        {
            (int beginPageIndex, int lastPageIndex) =
                GetPageAmount(equalPageIndex, equalParagraphIndex, changes, side);
            // With the previous match on page 2 and the next on page 5, the result is 5 - 2 - 1 =
            // 2 (pages 3 and 4); adjacent or same pages clamp to 0.
            return Math.Max(0, lastPageIndex - beginPageIndex - 1);
        }

        /// <summary>
        /// Returns the previous match page, or 0 when it is unknown, and the next match page. When
        /// the next page is unknown, the page of the last change on the given side is used, or -1
        /// when it has no region.
        /// </summary>
        private static (int beginPageIndex, int lastPageIndex) GetPageAmount(
            int? equalPageIndex,
            int? equalParagraphIndex,
            IEnumerable<Change> changes,
            Side side)
        {
            int lastPageIndex =
                side == Side.Left
                    ? changes.LastOrDefault()?.LeftRegion?.PageIndex ?? -1
                    : changes.LastOrDefault()?.RightRegion?.PageIndex ?? -1;
            // With no previous page and no regions at all this gives (0, -1), so GetMoveAmount
            // yields 0.
            return (equalPageIndex ?? 0, equalParagraphIndex ?? lastPageIndex);
        }

        /// <summary>
        /// Appends the changes in order, run by run, grouped on their page index on the given side;
        /// the bounding pages come from GetPageAmount, as in GetMoveAmount.
        /// </summary>
        private static void BuildMoveChanges(
            List<Change> result,
            (int? pageIndex, int? paragraphIndex) equalsPageAndParagraph,
            (int? pageIndex, int? paragraphIndex) pageAndParagraph,
            ICollection<Change> changes,
            Side side)
        {
            (int beginPageIndex, int lastPageIndex) =
                GetPageAmount(equalsPageAndParagraph.pageIndex, pageAndParagraph.pageIndex, changes,
                    side);

            // Each run is a list of consecutive changes sharing the same page on the given side,
            // and its first element decides the page checked below.
            foreach (List<Change> list in changes.SplitOnChange(change =>
                         side == Side.Left ? change.LeftRegion?.PageIndex : change.RightRegion?.PageIndex))
            {
                int? firstPage =
                    side == Side.Left ? list.First().LeftRegion?.PageIndex : list.First().RightRegion?.PageIndex;

                if (!firstPage.HasValue || firstPage.IsAnyOf(beginPageIndex, lastPageIndex) ||
                    list.Any(change => change.IsMoveLinkedDelIns))
                {
                    // only one page -> don't create a single-page-move
                    result.AddRange(list.ToList());
                }
                else if (side == Side.Left)
                {
                    result.AddRange(list.ToList());
                }
                else
                {
                    result.AddRange(list.ToList());
                }
            }
        }

        /// <summary>
        /// Appends either one replacement or the delete followed by the insert, so the result
        /// always grows by one or two entries.
        /// </summary>
        private static void MergeChangesIfPossible(ICollection<Change> result, Change delete, Change insert)
        {
            // If the delete is cut, or if the formatting is changed, do not create a replacement
            if (delete.ViewerProperties.RepeatingChars == insert.ViewerProperties.RepeatingChars &&
                delete is { IsIgnored: false, IsCut: false } &&
                insert is { IsIgnored: false, IsPaste: false })
            {
                result.Add(CreateReplacement(delete, insert));
                return;
            }

            result.Add(delete);
            result.Add(insert);
        }

        /// <summary>
        /// Walks deletes and inserts in order while both lie in the given paragraphs and pairs them into
        /// replacements. Cut, paste and ignored changes, and changes of another kind, are taken over unpaired.
        /// </summary>
        /// <param name="deletes">List of deleted changes.</param>
        /// <param name="inserts">List of inserted changes.</param>
        /// <param name="deletesPageAndParagraph">Page and paragraph indexes the deletes must lie in.</param>
        /// <param name="insertsPageAndParagraph">Page and paragraph indexes the inserts must lie in.</param>
        private static (List<Change> replacements, List<Change> remainingDels, List<Change> remainingIns)
            FindAndRemoveReplacementsWithIgnorable(
                List<Change> deletes,
                List<Change> inserts,
                (int? pageIndex, int? paragraphIndex) deletesPageAndParagraph,
                (int? pageIndex, int? paragraphIndex) insertsPageAndParagraph)
        {
            // delCount and insCount record how many items were consumed from each list, including
            // items passed through unpaired.
            List<Change> replacements = new();
            int delCount = 0;
            int insCount = 0;

            using IEnumerator<Change> delEnumerator = deletes.GetEnumerator();
            using IEnumerator<Change> insEnumerator = inserts.GetEnumerator();

            // A null current item means the list is exhausted.
            Change? del = delEnumerator.MoveNext() ? delEnumerator.Current : null;
            Change? ins = insEnumerator.MoveNext() ? insEnumerator.Current : null;

            // A null or region-less item yields a null position, which never equals the given
            // tuple, so the walk stops when either side runs out or leaves the paragraph.
            while (del?.LeftRegion?.PageAndParagraphIndices == deletesPageAndParagraph &&
                   ins?.RightRegion?.PageAndParagraphIndices == insertsPageAndParagraph)
            {
                Assert.That(del != null && ins != null, "del != null && ins != null");

                // A kind differs only when it is not None and not the other side's kind. For
                // example, a None delete against a RepeatingChars kind X insert passes here, but
                // the insert check below fails, so the insert is emitted alone. A pair therefore
                // forms only with equal kinds.
                bool delKindDiffers = !del.ViewerProperties.RepeatingChars.IsAnyOf(
                    ins.ViewerProperties.RepeatingChars, RepeatingChars.None);
                if (del.IsCut || del.IsIgnored || delKindDiffers)
                {
                    // Only the delete advances; the same insert is tried against the next delete.
                    replacements.Add(del);
                    del = delEnumerator.MoveNext() ? delEnumerator.Current : null;
                    delCount++;
                }
                else
                {
                    bool insKindDiffers = !ins.ViewerProperties.RepeatingChars.IsAnyOf(
                        del.ViewerProperties.RepeatingChars, RepeatingChars.None);
                    if (ins.IsPaste || ins.IsIgnored || insKindDiffers)
                    {
                        replacements.Add(ins);
                        ins = insEnumerator.MoveNext() ? insEnumerator.Current : null;
                        insCount++;
                    }
                    else
                    {
                        // Both sides advance together after a pair.
                        Change replacement = CreateReplacement(del, ins);
                        del = delEnumerator.MoveNext() ? delEnumerator.Current : null;
                        delCount++;
                        ins = insEnumerator.MoveNext() ? insEnumerator.Current : null;
                        insCount++;
                        replacements.Add(replacement);
                    }
                }
            }

            // Without any output the inputs themselves are returned, not copies; otherwise the
            // consumed prefixes are skipped into new lists.
            return !replacements.Any()
                ? (replacements, deletes, inserts)
                : (replacements, deletes.Skip(delCount).ToList(), inserts.Skip(insCount).ToList());
        }

        /// <summary>
        /// Pairs each delete with the next insert of the same kind whose bounding box appears close.
        /// Changes that find no partner are kept as they are.
        /// </summary>
        private static void MakeFormattingAwareCharacterReplacements(
            List<Change> result,
            IEnumerable<Change> deletes,
            IReadOnlyList<Change> inserts)
        {
            // insIndex marks the first insert not yet emitted; inserts are consumed strictly left
            // to right across all deletes.
            int insIndex = 0;

            foreach (Change del in deletes)
            {
                // Cut and ignored deletes are never paired and keep their place among the deletes.
                if (del is { IsCut: true } or { IsIgnored: true })
                {
                    result.Add(del);
                    continue;
                }

                bool addedReplacement = false;

                // Searches forward for the first insert that is not paste or ignored, has the same
                // RepeatingChars and sits close to the delete.
                for (int i = insIndex; i < inserts.Count; i++)
                {
                    Change ins = inserts[i];

                    if (ins is { IsPaste: false, IsIgnored: false } &&
                        del.ViewerProperties.RepeatingChars == ins.ViewerProperties.RepeatingChars &&
                        BoundingBoxesOfChangesAppearClose(del, ins))
                    {
                        // Inserts skipped over in the search are emitted before the replacement,
                        // so the inserts stay in order and none is lost.
                        result.AddRange(inserts
                            .Skip(insIndex)
                            .Take(i - insIndex));
                        result.Add(CreateReplacement(del, ins));
                        insIndex = i + 1;
                        addedReplacement = true;
                        break;
                    }
                }

                // An unmatched delete stays a delete, and the insert cursor does not move, so
                // later deletes can still use those inserts.
                if (!addedReplacement)
                {
                    result.Add(del);
                }
            }

            // Inserts never matched are appended after all deletes.
            result.AddRange(inserts.Skip(insIndex));
        }

        /// <summary>
        /// Whether the single boxes of two changes have a similar height and lie close to each other.
        /// </summary>
        private static bool BoundingBoxesOfChangesAppearClose(Change start, Change end)
        {
            // The delete is measured on the left page and the insert on the right page. Changes
            // spread over several boxes, or with no region, never count as close.
            IReadOnlyList<RectangleInformation>? startRectangles = start.LeftRegion?.Rectangles;
            IReadOnlyList<RectangleInformation>? endRectangles = end.RightRegion?.Rectangles;
            if (startRectangles == null || endRectangles == null || startRectangles.Count != 1 ||
                endRectangles.Count != 1)
            {
                return false;
            }

            RectangleInformation startRectangle = startRectangles[0];
            // Heights are Bottom minus Top.
            double startHeight = startRectangle.Bottom - startRectangle.Top;
            RectangleInformation endRectangle = endRectangles[0];
            double endHeight = endRectangle.Bottom - endRectangle.Top;

            // The tolerance is 10 percent of the delete's height but at least 5. A height of 20
            // gives 5, so the insert's height must lie strictly between 15 and 25; a height of 100
            // gives 10, so between 90 and 110.
            double heightThreshold = Math.Max(0.1 * startHeight, 5d);
            if (!((startHeight - heightThreshold < endHeight) && (endHeight < startHeight + heightThreshold)))
            {
                return false;
            }

            // Bottoms may differ by less than 80 percent of the smaller height; heights 20 and 18
            // allow a shift under 14.4.
            double bottomThreshold = 0.8 * Math.Min(startHeight, endHeight);
            if (!((startRectangle.Bottom - bottomThreshold < endRectangle.Bottom) &&
                  (endRectangle.Bottom < startRectangle.Bottom + bottomThreshold)))
            {
                return false;
            }

            // not zero to increase recall a bit
            return startRectangle.Left - 20d < endRectangle.Left && endRectangle.Left < startRectangle.Left + 20d;
        }

        /// <summary>
        /// Merges several deletes into one delete: styles and style maps are concatenated in order,
        /// the rectangles are united into outline paths, and the page and paragraph are taken from
        /// the first change.
        /// </summary>
        private static Change BuildDelete(ICollection<Change> deletes)
        {
            // Cut changes are asserted away.
            Assert.That(deletes.All(d => !d.IsCut), "cannot group cut into delete");

            StylesInfo styles = new StylesInfo
            {
                StylesLeft = deletes.SelectMany(d => d.StylesInfo?.StylesLeft ?? Array.Empty<StyleOutput>()).ToArray(),
                StylesMapLeft = deletes.SelectMany(d => d.StylesInfo?.StylesMapLeft ?? Array.Empty<string>()).ToArray()
            };

            // Every delete must have a left region.
            RegionInformation[] regions =
                deletes.Select(d => MiscExtensions.AssertNotNull(d.LeftRegion)).ToArray();
            RegionInformation first = regions.First();
            RectangleInformation[] rectangles = regions.SelectMany(r => r.Rectangles).ToArray();
            PathInformation[] paths = RectangleToOutlineToPath(rectangles
                .Select(r =>
                {
                    (double left, double top, double right, double bottom) = r;
                    // The casts to int truncate toward zero, so 12.9 becomes 12 before the outline
                    // is traced.
                    return new Rectangle(
                        (int)left,
                        (int)top,
                        (int)right,
                        (int)bottom);
                })
                .ToArray());
            // The merged region keeps the original rectangles next to the outline built from the
            // truncated ones.
            RegionInformation region = new RegionInformation(first.PageIndex, first.ParagraphIndex, paths, rectangles);

            // The left text is the concatenated left texts of all deletes; the right side stays
            // null.
            return new Change(
                Change.ChangeKind.Delete,
                deletes.Select(ch => ch.LeftText).StringConcat(),
                null,
                region,
                null,
                styles);
        }

        /// <summary>
        /// Traces the outline of the union of the rectangles with RectangleToOutlineConverter and
        /// turns each resulting point sequence into a path.
        /// </summary>
        private static PathInformation[] RectangleToOutlineToPath(ICollection<Rectangle> rectangles)
        {
            return RectangleToOutlineConverter
                .FindOutlineFromUnionOfRectangle(rectangles, 100f)
                .Select(PathInformation.FromPoints)
                .ToArray();
        }

        /// <summary>
        /// Right-side mirror of BuildDelete; paste changes are asserted away and every insert must
        /// have a right region.
        /// </summary>
        private static Change BuildInsert(ICollection<Change> inserts)
        {
            Assert.That(inserts.All(i => !i.IsPaste), "cannot group paste into insert");

            StylesInfo styles = new StylesInfo
            {
                StylesRight = inserts.SelectMany(i => i.StylesInfo?.StylesRight ?? Array.Empty<StyleOutput>()).ToArray(),
                StylesMapRight = inserts.SelectMany(i => i.StylesInfo?.StylesMapRight ?? Array.Empty<string>()).ToArray()
            };

            RegionInformation[] regions =
                inserts.Select(i => MiscExtensions.AssertNotNull(i.RightRegion)).ToArray();
            RegionInformation first = regions.First();
            RectangleInformation[] rectangles = regions.SelectMany(r => r.Rectangles).ToArray();
            PathInformation[] paths = RectangleToOutlineToPath(rectangles
                .Select(r =>
                {
                    (double left, double top, double right, double bottom) = r;
                    return new Rectangle(
                        (int)left,
                        (int)top,
                        (int)right,
                        (int)bottom);
                })
                .ToArray());
            RegionInformation region =
                new RegionInformation(first.PageIndex, first.ParagraphIndex, paths, rectangles);

            // The right text is the concatenated right texts; the left side stays null.
            return new Change(
                Change.ChangeKind.Insert,
                null,
                inserts.Select(ch => ch.RightText).StringConcat(),
                null,
                region,
                styles);
        }

        /// <summary>
        /// Builds a replace change from the left side of the first change (text, region, left
        /// styles, deletion mark) and the right side of the second (text, region, right styles,
        /// insertion mark).
        /// </summary>
        private static Change CreateReplacement(Change change, Change other)
        {
            Assert.That(
                change.ViewerProperties.RepeatingChars == other.ViewerProperties.RepeatingChars,
                "Replacements must have same option type");

            // Left and right style fields come from different changes, so the style object is new.
            StylesInfo? style = new StylesInfo
            {
                StylesLeft = change.StylesInfo?.StylesLeft,
                StylesMapLeft = change.StylesInfo?.StylesMapLeft,
                StylesRight = other.StylesInfo?.StylesRight,
                StylesMapRight = other.StylesInfo?.StylesMapRight
            };

            // The viewer properties are rebuilt from the shared RepeatingChars alone.
            return new Change(
                Change.ChangeKind.Replace,
                change.LeftText,
                other.RightText,
                change.LeftRegion,
                other.RightRegion,
                style,
                change.DeletionMark,
                other.InsertionMark,
                viewerProperties: new ViewerProperties(change.ViewerProperties.RepeatingChars));
        }

        /// <summary>
        /// Concatenates the text of each side across a change sequence, used to assert that pairing
        /// kept the diff's content.
        /// </summary>
        private static (string, string) Combine(IEnumerable<Change> c)
        {
            StringBuilder left = new StringBuilder();
            StringBuilder right = new StringBuilder();
            // Ignored changes are skipped because splitting them into one-sided halves changes
            // their shape but not the compared text.
            foreach (Change ch in c.Where(ch => ch.Kind != Change.ChangeKind.IgnoredChange))
            {
                // Text shared by both sides goes to both strings; left and right texts go to their
                // own side only.
                if (!ch.Text.IsNullOrEmpty())
                {
                    left.Append(ch.Text);
                    right.Append(ch.Text);
                }

                if (!ch.LeftText.IsNullOrEmpty())
                {
                    left.Append(ch.LeftText);
                }

                if (!ch.RightText.IsNullOrEmpty())
                {
                    right.Append(ch.RightText);
                }
            }

            return (left.ToString(), right.ToString());
        }
    }
}
