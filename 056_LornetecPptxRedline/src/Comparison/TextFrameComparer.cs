using System;
using System.Collections.Generic;
using System.Linq;
using Aspose.Slides;
using Lornetec.BipartiteMatching.Algorithms;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.Ioc;
using Lornetec.Pptx.ChangeList;
using Lornetec.Pptx.ChangeList.Events;
using Lornetec.Pptx.Redline.Extensions;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Ranges;
using Paragraph = Aspose.Slides.Paragraph;
using EditEvent = Lornetec.Pptx.ChangeList.Events.EditEvent;

/*
 * Supplementary XML comparison classes use a fixed algorithms:
 *     (CONVERT?) -> PARAGRAPHS -> (CONVERT?) -> BLOCKS -> TEXT
 * Aspose, however, offers much more detail and rich structure in the abstraction:
 *    TEXTFRAME -> PARAGRAPH -> {PORTION ... PORTION}
 *    Text is a decorated string (newlines can occur mid-paragraph)
 *    Paragraph, is minimum addressable with styling (entire paragraph has the same styling).
 *    Portions are where styling occurs.
 * This class flattens this hierarchy:
 *     1. PARAGRAPHS for left and right are annotated with optional "listNumber" and flattened.
 *     2. Text content is aligned with a diff algorithm. A paragraph (left) mutation (insert/delete) is characterized as
 *          a "DelIns", or alt. insertion/deletion.  "DelIns" comprises del and ins but does not cascade (cancel out)
 *          record labels from enclosed portions.  Mutations that only involve a insertion or a deletion do not
 *          have detailed record entries.
 *     2. Overall level of mutation (Equal, Deletion[left], Insertion[right]) per paragraph is constrained to not split
 *          across multiple paragraphs.  If the right is split, the left is aligned against the entire right as-is.
 *          If the left splits across multiple right paragraphs, the first (most) ins/del are blamed on the full left.
 *          The right will appear as if fully deleted.  Minimally this will convey to the user a full change has occurred.
 *     3. Revision label is now known (maximal) and is used to assemble Aspose portions and added to shape change record.
 *
 */

namespace Lornetec.Pptx.Redline.Comparison
{
    /// <summary>
    /// Aspose Slide text comparison algorithm.
    /// Supports TextFrames with optional paragraph bullet/numbering.
    /// Result is left with insert/delete annotations.
    /// Changes are also recorded into a ChangeDetail object.
    /// The algorithm can be configured to used different styling markup.
    /// </summary>
    public class TextFrameComparer
    {
        private readonly PowerPointRedlineConfig Config;

        public TextFrameComparer(PowerPointRedlineConfig config)
        {
            Config = config;
        }

        /// <summary>
        /// Compares left against right and inserts result into "result" Textframe Paragraph collection.
        /// If no result is provided, a throw away Shape artifact is used to host the result.
        /// This artifact is disposed at the end of Comparison.
        /// Each paragraph encountered is to register with the Aspose Record Changelist.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="registry"></param>
        /// <param name="result"></param>
        public void Compare(ITextFrame left, ITextFrame right, IParagraphEventRegistry registry, ITextFrame? result = null)
        {
            // Identical text means no paragraph is rewritten and no event is registered, not even
            // Equal events.
            if (left.Text == right.Text)
                return;

            var leftNumberCache = new ParagraphNumberingCache(left.Paragraphs);
            var rightNumberCache = new ParagraphNumberingCache(right.Paragraphs);

            IAutoShape? throwAway = null;

            // The alignment reads from resultParagraphs and writes into result.Paragraphs. When no
            // result is given, these must be different collections, because the write starts by
            // clearing the target.
            var resultParagraphs = right.Paragraphs;
            if (result == null)
            {
                // A zero-sized shape on the right slide holds a copy of the right text. It is read
                // as the source while right itself is cleared and rebuilt as the result.
                throwAway = right.Slide.Shapes.AddAutoShape(ShapeType.Rectangle, 0, 0, 0, 0);
                throwAway.TextFrame.CopyFrom(right);
                // The rendered image is disposed at once; only the side effect of rendering the
                // shape is kept.
                throwAway.GetImage().Dispose();

                resultParagraphs = throwAway.TextFrame.Paragraphs;
                result = right;
            }

            AlignParagraphs(left.Paragraphs, resultParagraphs,
                leftNumberCache, rightNumberCache, result.Paragraphs,
                registry, Anchor.From(result));

            // The temporary shape is removed only after every paragraph has been copied out of it.
            if (throwAway != null)
                result.Slide.Shapes.Remove(throwAway);
        }

        /// <summary>
        /// Aligns two paragraph collections left, right and stores them in the out parameter result.
        /// List number information is used to force more full paragraph revision in the face of aligned paragraphs
        /// with conflicting list numbers.
        /// Delegates an event to the registry at every stage with paragraph result.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="leftNumberCache"></param>
        /// <param name="rightNumberCache"></param>
        /// <param name="result"></param>
        /// <param name="registry"></param>
        /// <param name="anchor"></param>
        private void AlignParagraphs(
            IParagraphCollection left,
            IParagraphCollection right,
            ParagraphNumberingCache leftNumberCache,
            ParagraphNumberingCache rightNumberCache,
            IParagraphCollection result,
            IParagraphEventRegistry registry,
            Anchor anchor)
        {

            // Aspose will have an empty Paragraph as its initial collection.
            result.Clear();

            // Pairs come back in result order, so each paragraph is appended in the order the
            // alignment gives.
            foreach (var pair in MatchParagraphs(left, right))
            {
                Paragraph? pData;

                // A pair with both indices is a matched paragraph and gets a text diff. A pair
                // with one index is a paragraph that exists on one side only and is copied whole.
                if (pair is AlignmentPair(int l, int r))
                    pData = UpdateParagraph(left[l], right[r], leftNumberCache[l], rightNumberCache[r], registry, anchor);
                else if (pair is AlignmentPair(int l2, null))
                    pData = Delete(left[l2], leftNumberCache[l2], registry, anchor);
                else if (pair is AlignmentPair(null, int r2))
                    pData = Insert(right[r2], rightNumberCache[r2], registry, anchor);
                else
                    throw new InvalidOperationException("impossible alignment");

                // Deleted paragraphs stay in the result next to the inserted ones, so the
                // right-hand text ends up holding both sides.
                result.Add(pData);

            }
        }

        /// <summary>
        /// Pairs up the paragraphs of left and right.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <returns></returns>
        private static List<AlignmentPair> MatchParagraphs(IParagraphCollection left, IParagraphCollection right)
        {
            // When both left and right are a single paragraph, align them even if that paragraph is
            // not mostly the same.  This gives an accurate diff of paragraph text instead of deleting one
            // paragraph and adding another.  Provides arguably better experience to end-user.
            if (left.Count == 1 && right.Count == 1)
                return new List<AlignmentPair>
                {
                    new(0, 0)
                };

            // With more than one paragraph on either side, paragraphs that are too different are
            // left unpaired and appear as a deletion plus an insertion.
            return ParagraphsAligner.Align(left, right).ToList();
        }

        /// <summary>
        /// Performs comparison of two valid paragraphs (left, right) and returns the result paragraph.
        /// List numbers are used to force back or forward more difference.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="leftNumbering"></param>
        /// <param name="rightNumbering"></param>
        /// <param name="registry"></param>
        /// <param name="anchor"></param>
        private Paragraph UpdateParagraph(IParagraph left, IParagraph right,
            ParagraphNumbering leftNumbering, ParagraphNumbering rightNumbering,
            IParagraphEventRegistry registry, Anchor anchor)
        {
            // By convention using the right most run does yield reasonable results.
            var defaultPortion = right.Portions.OrderByDescending(p => p.Text.Length).FirstOrDefault() as Portion;
            // Its field is removed so that portions copied from it hold plain text and not field
            // content.
            defaultPortion?.RemoveField();

            // Prepare result paragraph via a copy of right.  Clear the paragraph copy so that it is fresh for edits.
            var result = CopyAndClear(right, defaultPortion);

            // Each matched paragraph opens its own event scope in the registry.
            CompareText(left, right, leftNumbering, rightNumbering, result, defaultPortion, registry.StartParagraph(), anchor);

            return result;
        }

        /// <summary>
        /// Copies a left-only paragraph into the result, styled and recorded as deleted.
        /// </summary>
        /// <param name="paragraph"></param>
        /// <param name="numbering"></param>
        /// <param name="registry"></param>
        /// <param name="anchor"></param>
        /// <returns></returns>
        private Paragraph Delete(IParagraph paragraph, ParagraphNumbering numbering,
            IParagraphEventRegistry registry, Anchor anchor)
        {
            var result = new Paragraph((Paragraph)paragraph);

            // The event is registered before the deletion styling is applied.
            registry.Add(anchor, numbering.Marker, result, EditEvent.Revision.Delete);
            result.FormatText(Config.MarkupSettings.TextDeletion);

            // The numbering start is pinned to the paragraph's own number, so the inserted and
            // deleted paragraphs around it do not renumber it.
            if (numbering.Index != null)
                result.ParagraphFormat.Bullet.NumberedBulletStartWith = (short)numbering.Index.Value;

            return result;
        }

        /// <summary>
        /// Copies a right-only paragraph into the result, styled and recorded as inserted.
        /// </summary>
        /// <param name="paragraph"></param>
        /// <param name="numbering"></param>
        /// <param name="registry"></param>
        /// <param name="anchor"></param>
        /// <returns></returns>
        private Paragraph Insert(IParagraph paragraph, ParagraphNumbering numbering,
            IParagraphEventRegistry registry, Anchor anchor)
        {
            var result = new Paragraph((Paragraph)paragraph);

            // The event is registered before the insertion styling is applied.
            registry.Add(anchor, numbering.Marker, result, EditEvent.Revision.Insert);
            result.FormatText(Config.MarkupSettings.TextInsertion);

            // The numbering start is pinned here too, for the same reason as in Delete.
            if (numbering.Index != null)
                result.ParagraphFormat.Bullet.NumberedBulletStartWith = (short)numbering.Index.Value;

            return result;
        }

        /// <summary>
        /// Compares the list markers and the text of two paragraphs and adds the annotated portions to result.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="leftNumbering"></param>
        /// <param name="rightNumbering"></param>
        /// <param name="result"></param>
        /// <param name="defaultPortion"></param>
        /// <param name="registry"></param>
        /// <param name="anchor"></param>
        private void CompareText(IParagraph left, IParagraph right,
            ParagraphNumbering leftNumbering, ParagraphNumbering rightNumbering,
            Paragraph result, Portion? defaultPortion, ITextEventRegistry registry, Anchor anchor)
        {
            // The marker portions come first, so they sit in front of the paragraph text.
            UpdateListMarker(leftNumbering, rightNumbering, result, defaultPortion, registry, anchor);

            // Align on text.  Appropriate portion changes are then applied to the result paragraph
            // switches across "Equal" blame.
            var path = Diff(left.Text, right.Text);
            var rightText = right.Text;

            // The character ranges of the right portions, one per portion. For example, portions
            // of length 3 and 5 give [0,3) and [3,8).
            var rightIntRanges = right.Portions
                .SelectAggregate(0, (len, portion) => len + portion.Text.Length)
                .SelectPairwise((prev, next) => new Range<int>(prev, next))
                .Zip(right.Portions, (range, portion) => new Range<int, IPortion>(range, portion))
                .ToList();

            foreach (var item in path)
            {
                /*
                 * Approach comes from a paragraph of text flowing sequentially from left to right.
                 * Treatment of the various edits:
                 *
                 * Insert, Delete are treated as alt del/ins.  Recording system is enhanced to record
                 * the text deleted and inserted so inserts and deletions can be restored to proper relative
                 * order: deletions shown first.
                 *
                 * Note: if there is a sequence: DDDDDEEEEIIIIEEEE, then the record info for every E is:  [DDDD, IIII].
                 * Turning it backwards will not yield the correcly reversed record [IIII, DDDD].
                 *
                 * Option 1: apply to old result turning it backwards.  But alignment changes for every turn backwards
                 * since the underlying subsequence has changed.
                 *
                 * Option 2: mark the remaining runs to the same class: Ins to Del, Del to Ins at the end.
                 * Approach does not modify the result text and potentially provides a stable alignment.
                 */

                // An edit operation can either be an insert delete or equal (match) operation.
                switch (item.Value)
                {
                    case Equal eq:

                        // The key holds the start positions in left and right, and adding the edit
                        // gives its end. The equal text therefore covers the right characters from
                        // nk.Right to key.Right.
                        var nk = item.Key;
                        var key = item.Key + item.Value;
                        var rng = new Range<int>(nk.Right, key.Right);

                        Assert.That(eq.Eq.ToString() == rightText.Substring(rng.Start, rng.Length()),
                            "eq.Eq.ToString() == rightText.Substring(rng.Start, rng.Length())");

                        // This is really just an assignment: apply to result the equal parts; nothing is hit on the
                        // event registry since the element is unchanged.

                        // Multiple right side portions might apply, so accumulate each to produce the same classification:
                        //    Equal
                        foreach (var portion in rightIntRanges.RangeZip(new[] { rng },
                                         (overlap, rightRng, b) =>
                                         {
                                             // An equal span may cross several right portions.
                                             // Each overlap keeps the styling of its own portion,
                                             // so unchanged text looks as it did before.
                                             var portion = rightRng.Value as Portion;
                                             var overLapText = rightText.Substring(overlap.Start, overlap.Length());

                                             return new Portion(portion) { Text = overLapText };

                                         }).Values().ToList())
                        {
                            result.Portions.Add(portion);

                            // Record Event in Model.
                            registry.Add(anchor, portion, EditEvent.Revision.Match);
                        }
                        break;

                    case DelIns { Del: var del, Ins: var ins }:

                        // Styling has to be added explicitly to every edit.
                        // Aspose does not chain down to the child portions in a way that natually works with this approach.
                        Portion? deletion = null, insertion = null;

                        // Only override formatting for inserted or deleted portions that actually have content.
                        var delString = del.ToString();
                        // A replacement may be a pure insertion or a pure deletion. An empty side
                        // adds no portion and is passed as null.
                        if (!delString.IsNullOrEmpty())
                        {
                            deletion = new Portion(defaultPortion) { Text = delString };
                            deletion.PortionFormat.FormatText(Config.MarkupSettings.TextDeletion);
                            result.Portions.Add(deletion);
                        }

                        var insString = ins.ToString();
                        if (!insString.IsNullOrEmpty())
                        {
                            insertion = new Portion(defaultPortion) { Text = insString };
                            insertion.PortionFormat.FormatText(Config.MarkupSettings.TextInsertion);
                            result.Portions.Add(insertion);
                        }

                        // The deletion and insertion are registered as one event, so the change
                        // list shows the removed text first and the added text after it.
                        registry.AddDelIns(anchor, deletion, insertion);

                        break;
                }
            }
        }

        /// <summary>
        /// After Copying a paragraph template, the paragraph is cleared out.
        /// </summary>
        /// <param name="template"></param>
        /// <param name="templatePortion"></param>
        /// <returns></returns>
        private static Paragraph CopyAndClear(IParagraph template, Portion? templatePortion)
        {
            // Copy optional bullet and text alignment
            var paragraph = new Paragraph(template as Paragraph);

            // Clear text.
            paragraph.Portions.Clear();

            // Aspose combines inserted text into the last existing portion.  To keep the edits in portions
            // of their own, the cleared paragraph starts with a zero-width space.  This is allowed
            // to leak into the right result presentation.
            if (template.Text.Length > 0)
                paragraph.Portions.Add(new Portion(templatePortion) { Text = "\u200B" });

            return paragraph;
        }

        /// <summary>
        /// Applies annotation styling to list marker of paragraph.  Note that delete is applied to Portion, not
        /// paragraph, since the paragraph itself has no text content.  Paragraph styling is in the properties tab
        /// at the presentation level.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="right"></param>
        /// <param name="registry"></param>
        /// <param name="anchor"></param>
        private void UpdateListMarker(ParagraphNumbering left, ParagraphNumbering right, Paragraph result,
            Portion? defaultPortion, ITextEventRegistry registry, Anchor anchor)
        {
            Portion leftMarkerPortion;

            string? l = left.Marker, r = right.Marker;

            switch ((l, r))
            {
                case (null, null):
                    break;

                // The markers are compared with case taken into account, so two markers that
                // differ only in case count as a change.
                case var (x, y) when x != null && y != null && x.EqualMatchingCase(y):
                    registry.Add(anchor, SlideEvent.ListMarker.From(y, result), EditEvent.Revision.Match);
                    break;

                // An added marker is already drawn by the right paragraph's own bullet, so only an
                // event is recorded and no portion is added.
                case (null, { } ms):

                    registry.Add(anchor, SlideEvent.ListMarker.From(ms, result), EditEvent.Revision.Insert);
                    break;


                case ({ } ms, null):

                    // A removed or changed left marker has no bullet of its own in the result, so
                    // its text is written as a struck portion.
                    leftMarkerPortion = CreateListMarkerPortion(ms, defaultPortion);
                    result.Portions.Add(leftMarkerPortion);

                    // bullet indent automatically adds an additional tab (outside bullet). Respect it.
                    result.Portions.Add(new Portion(defaultPortion) { Text = " " });

                    registry.Add(anchor, SlideEvent.ListMarker.From(leftMarkerPortion), EditEvent.Revision.Delete);

                    break;


                case ({ } ms, { } mr):

                    leftMarkerPortion = CreateListMarkerPortion(ms, defaultPortion);
                    result.Portions.Add(leftMarkerPortion);

                    // bullet indent automatically adds an additional tab (outside bullet). Respect it.
                    result.Portions.Add(new Portion(defaultPortion) { Text = " " });

                    registry.AddDelIns(anchor, SlideEvent.ListMarker.From(leftMarkerPortion), SlideEvent.ListMarker.From(mr, result));
                    break;
            }

            // The right numbering wins because the result paragraph is a copy of the right one.
            if (right.Index != null)
            {
                result.ParagraphFormat.Bullet.NumberedBulletStartWith = (short)right.Index.Value;
            }
        }

        private Portion CreateListMarkerPortion(string text, Portion? defaultPortion)
        {
            var markerPortion = new Portion(defaultPortion) { Text = text };
            // A marker portion is always styled as a deletion, since it only ever stands for the
            // left marker.
            markerPortion.PortionFormat.FormatText(Config.MarkupSettings.TextDeletion);

            return markerPortion;
        }

        private static EditScript Diff(string left, string right)
        {
            return CDiff.SuffixAutomaton.BasicDiff(left, right);
        }
    }

    /// <summary>
    /// Vanila implementation of structural aligner specific to collections of strings.  Operates on large line changes.
    /// Input may be a sequence of paragraphs, sections.
    /// </summary>
    internal static class TextListAligner
    {
        public static IEnumerable<AlignmentPair> Align(IList<string> left, IList<string> right, float? matchRatioThreshold = null)
        {
            var leftList = left.ToArray();
            var rightList = right.ToArray();

            // Longest common subsequence matching.
            // Returns a pruned selection of matches that guarantees non-crossing matching. A reasonable approach 
            // for capturing a dense set of edit matches.
            var matches = StringDiffMatching.FindMaximalNonCrossingMatching(leftList, rightList).ToList();

            // Marginal cost improvement by 'forcing' value matches for items that require a
            // zero cost but can't be committed as a best match because there is a matching tie.
            // Has a side effect of being less exact, leading to more changes between 
            // matching better candidates.  A better approach would be to immediately fill in the
            // matching region with additional zero-cost matches.
            matches = StringDiffMatching.AddZeroCostEdgesBetweenMatches(matches, leftList, rightList).ToList();

            // Without a threshold, every match found is kept, however little text it shares.
            if (matchRatioThreshold != null)
                matches = matches.Where(match => MeetsThreshold(match, left, right, matchRatioThreshold.Value))
                    .ToList();
            
            return ListAligner.MatchesToAlignment(
                matches.Select(m => (m.LeftIndex, m.RightIndex)),
                leftList.Length,
                rightList.Length);
        }
        
        private static bool MeetsThreshold(MatchingEdge match, IList<string> left, IList<string> right, float matchRatioThreshold)
        {
            // Default to matching length.
            if (left[match.LeftIndex] == right[match.RightIndex])
                return true;

            // Pair matching is a good candidate if the matching portion maps better to the shorter 
            // sequence being expanded, subject to criteria.
            var shorterSide = Math.Min(match.LeftTextLen, match.RightTextLen);
            // For example, with sides of 10 and 40 characters and a threshold of 0.6, at least 6
            // characters must match.
            return match.MatchingTextLen >= shorterSide * matchRatioThreshold;
        }
    }
}
