using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.Compare.Internal;
using Lornetec.PDF.Compare.ScrollAlignment;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Rectangle = Lornetec.PDF.Common.Primitives.Rectangle;

namespace Lornetec.PDF.Compare
{
    /// <summary>
    /// Builds the scroll map that keeps the left and right views scrolled in step, using both
    /// highlighted changes and matched unchanged text.
    /// </summary>
    public static class ScrollMapGenerator
    {
        /// <summary>
        /// Generates a definition for the scroll map for a line diff compare.
        /// </summary>
        /// <param name="changes">Changes detected between the two versions.</param>
        /// <param name="leftDocPageSizes">Sizes of the pages in the left document.</param>
        /// <param name="rightDocPageSizes">Sizes of the pages in the right document.</param>
        /// <param name="leftEditTextElements">Text elements for the left version's lines.</param>
        /// <param name="rightEditTextElements">Text elements for the right version's lines.</param>
        /// <returns>A <see cref="ScrollMap"/> instance that defines the region mappings.</returns>
        public static ScrollMap GetScrollMap(
            IEnumerable<Change> changes,
            IEnumerable<Size> leftDocPageSizes,
            IEnumerable<EditWithLabeledTextElements> leftEditTextElements,
            IEnumerable<Size> rightDocPageSizes,
            IEnumerable<EditWithLabeledTextElements> rightEditTextElements)
        {
            // The alignment is built from the change highlights plus the equal regions derived
            // from the line diff, then reduced to the scroll map.
            return BuildScrollAlignment(changes, leftDocPageSizes, leftEditTextElements, rightDocPageSizes, rightEditTextElements)
                .GetScrollMap();
        }

        private static ScrollingAlignment BuildScrollAlignment(
            IEnumerable<Change> changes,
            IEnumerable<Size> leftDocPageSizes,
            IEnumerable<EditWithLabeledTextElements> leftEditTextElements,
            IEnumerable<Size> rightDocPageSizes,
            IEnumerable<EditWithLabeledTextElements> rightEditTextElements)
        {
            var leftHighlightRegions = new List<HighlightRegion>();
            var rightHighlightRegions = new List<HighlightRegion>();

            foreach (var change in changes)
            {
                // Changes with no region or no rectangles on a side add no highlight for that
                // side, so the two highlight lists can differ in length.
                if (change.LeftRegion != null && change.LeftRegion.Rectangles.Any())
                {
                    leftHighlightRegions.Add(GetHighlightRegion(change.LeftRegion));
                }
                if (change.RightRegion != null && change.RightRegion.Rectangles.Any())
                {
                    rightHighlightRegions.Add(GetHighlightRegion(change.RightRegion));
                }
            }

            IEnumerable<EqualRegion> equalRegions = BuildEqualRegionsForLineDiff(leftEditTextElements, rightEditTextElements);

            // Pass in the extra regions that we want to align
            return new ScrollingAlignment(leftDocPageSizes, rightDocPageSizes, leftHighlightRegions, rightHighlightRegions, equalRegions);
        }

        private static HighlightRegion GetHighlightRegion(RegionInformation regionInfo)
        {
            var pageIndex = regionInfo.PageIndex;
            // All rectangles of the change merge into one bounding box on the region's single page
            // index.
            var bounds = Rectangle.BoundingRectangle(regionInfo.Rectangles.Select(r => Rectangle.FromEdges(r.Left, r.Right, r.Top, r.Bottom, false)).ToArray());
            return new HighlightRegion(pageIndex, bounds);
        }

        /// <summary>
        /// Takes the text elements for a give edit and builds up a set of equal regions for those
        /// words on the left hand side and the right hand side.
        /// This express that these regions should be appear lined up with each other
        /// </summary>
        /// <param name="leftEditsWithTextElements"></param>
        /// <param name="rightEditsWithTextElements"></param>
        /// <returns></returns>
        private static IEnumerable<EqualRegion> BuildEqualRegionsForLineDiff(
            IEnumerable<EditWithLabeledTextElements> leftEditsWithTextElements,
            IEnumerable<EditWithLabeledTextElements> rightEditsWithTextElements)
        {
            // Get only the Equal edits
            var leftTextElementBlocks = leftEditsWithTextElements.Where(edit => edit.Type == MoveCapableEditType.Equal)
                .Select(edit => edit.LabeledTextElements);
            var rightTextElementBlocks = rightEditsWithTextElements.Where(edit => edit.Type == MoveCapableEditType.Equal)
                                         .Select(edit => edit.LabeledTextElements);

            // Collect the words that are equal into groups and emit an aligned region whenever we finish each group
            using (var leftTextElements = BlockEnumerator.Create(leftTextElementBlocks))
            using (var rightTextElements = BlockEnumerator.Create(rightTextElementBlocks))
            {
                var leftWordsGroup = new List<Word>();
                var rightWordsGroup = new List<Word>();

                var leftWordsGroupPageIndex = default(int?);
                var rightWordsGroupPageIndex = default(int?);

                Paragraph leftParagraph = null;
                Paragraph rightParagraph = null;

                var completeWordsGroup = false;

                // Iterate over the two collections in lock-step fashion.
                LabeledTextElement leftElement = null;
                LabeledTextElement rightElement = null;
                // The loop exits only through yield break, when one enumerator is exhausted. Each
                // pass clears at least one of leftElement or rightElement, so both streams make
                // progress.
                while (true)
                {
                    // First and second if statements are actually the same but we're trying to access two collections,
                    // so each requires the same nesting situation.
                    if (leftElement == null)
                    {
                        // MoveNext also reports whether this element opens a new Equal edit block;
                        // that flag is used just below to close the current group.
                        if (!leftTextElements.MoveNext(out var isFirstElementInBlock))
                        {
                            // The two Equal streams are expected to end together. The left side
                            // running out ends the sequence, and the group still pending is
                            // emitted as the last region.
                            Assert.That(rightElement == null && !rightTextElements.MoveNext(out _), "Reached end of left edits, but there are still unmatched equal right edits.");
                            if (leftWordsGroup.Any() && rightWordsGroup.Any())
                            {
                                yield return new EqualRegion(leftWordsGroupPageIndex.Value, Rectangle.BoundingRectangle(leftWordsGroup.Select(word => word.HighlightRegion.Region.Bounds)),
                                    rightWordsGroupPageIndex.Value, Rectangle.BoundingRectangle(rightWordsGroup.Select(word => word.HighlightRegion.Region.Bounds)));
                            }
                            yield break;
                        }
                        leftElement = leftTextElements.Current;
                        Assert.That(leftElement != null, "leftTextElement != null");

                        // If we are at the start of the block, or at the start of a new paragraph
                        // Then mark the current group of words as complete
                        if (isFirstElementInBlock || leftParagraph != null && leftParagraph != leftElement.Paragraph)
                        {
                            completeWordsGroup = true;
                        }
                        leftParagraph = leftElement.Paragraph;

                    }
                    if (rightElement == null)
                    {
                        if (!rightTextElements.MoveNext(out var isFirstElementInBlock))
                        {
                            // Reaching this point means the left side still had elements, so the
                            // two streams had different lengths.
                            Assert.That(false, "Reached end of right edits, but there are still unmatched equal left edits.");
                            yield break;
                        }
                        rightElement = rightTextElements.Current;
                        Assert.That(rightElement != null, "rightTextElement != null");

                        // If we are at the start of the block, or at the start of a new paragraph
                        // Then mark the current group of words as complete
                        if (isFirstElementInBlock || rightParagraph != null && rightParagraph != rightElement.Paragraph)
                        {
                            completeWordsGroup = true;
                        }
                        rightParagraph = rightElement.Paragraph;
                    }

                    // A group is flushed before the current elements are added, so words that
                    // start a new block or paragraph begin the next group instead of joining the
                    // previous one.
                    if (completeWordsGroup)
                    {
                        completeWordsGroup = false;
                        if (leftWordsGroup.Any())
                        {
                            Assert.That(rightWordsGroup.Any(), "We have a group of 'equal' words on the left with none matching on the right.");

                            // Just in case something funk happens
                            Assert.That(leftWordsGroupPageIndex.HasValue, "leftWordsGroupPageIndex.HasValue");
                            Assert.That(rightWordsGroupPageIndex.HasValue, "rightWordsGroupPageIndex.HasValue");

                            var leftBounds = Rectangle.BoundingRectangle(leftWordsGroup.Select(word => word.HighlightRegion.Region.Bounds));
                            var rightBounds = Rectangle.BoundingRectangle(rightWordsGroup.Select(word => word.HighlightRegion.Region.Bounds));

                            // One region is emitted per group, pairing the bounding box of the
                            // left words with that of the right words. Its page indices come from
                            // the first word added, and the asserts require all words in a group
                            // to share that page.
                            yield return new EqualRegion(leftWordsGroupPageIndex.Value, leftBounds, rightWordsGroupPageIndex.Value, rightBounds);

                            // The page indices are reset together with the lists, so the next
                            // group's page check starts fresh.
                            leftWordsGroup.Clear();
                            leftWordsGroupPageIndex = default(int?);
                            rightWordsGroup.Clear();
                            rightWordsGroupPageIndex = default(int?);
                        }
                        else
                        {
                            Assert.That(!rightWordsGroup.Any(), "We have a group of 'equal' words on the right with none matching on the left.");
                        }
                    }

                    // Cursors that we use to walk through the text elements
                    var leftElementCursor = leftElement;
                    var rightElementCursor = rightElement;

                    // Both cursors advance by the shorter element's length, so each step consumes
                    // the same span on both sides. Example: left length 5, right length 3 gives
                    // min 3; the right element is used whole and the left is split into 3 and 2,
                    // with the 2-long tail carried into the next pass.
                    var min = Math.Min(leftElementCursor.TextElement.Length, rightElementCursor.TextElement.Length);
                    // If one text element is smaller than the other chop the bigger region into two.

                    {
                        // The left text element is no longer than the right one
                        if (min == leftElementCursor.TextElement.Length)
                        {
                            // Handle Left as a word
                            if (leftElementCursor.TextElement is Word leftWordElement)
                            {
                                leftWordsGroup.Add(leftWordElement);
                                // A group must not span pages, because an EqualRegion holds only
                                // one page index per side.
                                Assert.That(!leftWordsGroupPageIndex.HasValue || leftWordsGroupPageIndex.Value == leftElementCursor.Page.PageIndex, "Invalid page index for this group of words.");
                                leftWordsGroupPageIndex = leftElementCursor.Page.PageIndex;
                            }

                            // We're done processing this element, grab the next one.
                            leftElement = null;
                        }
                        else
                        {
                            // Only the leading min-length piece is consumed now; leftHi keeps the
                            // remainder so the two sides stay aligned element by element.
                            var leftLow = leftElementCursor.LabeledSubElement(0, min);
                            var leftHi = leftElementCursor.LabeledSubElement(min, leftElementCursor.TextElement.Length - min);
                            if (leftLow.TextElement is Word leftWordElement)
                            {
                                leftWordsGroup.Add(leftWordElement);
                                Assert.That(!leftWordsGroupPageIndex.HasValue || leftWordsGroupPageIndex.Value == leftLow.Page.PageIndex, "Invalid page index for this group of words.");
                                leftWordsGroupPageIndex = leftLow.Page.PageIndex;
                            }
                            // We need to keep processing this element in the next loop because it has extra bits left over.
                            leftElement = leftHi;
                        }
                        if (min == rightElementCursor.TextElement.Length)
                        {
                            // Handle Right as a word
                            if (rightElementCursor.TextElement is Word rightWordElement)
                            {
                                rightWordsGroup.Add(rightWordElement);
                                Assert.That(!rightWordsGroupPageIndex.HasValue || rightWordsGroupPageIndex.Value == rightElementCursor.Page.PageIndex, "Invalid page index for this group of words.");
                                rightWordsGroupPageIndex = rightElementCursor.Page.PageIndex;
                            }

                            // We're done processing this rightElement as a word or not, we're done processing it at this point.
                            // If we need the grab next it will happen at the top of the loop.
                            rightElement = null;
                        }
                        else
                        {
                            // Same split as on the left. The right tail is kept in rightElement so
                            // it is compared against the next left element, and nothing new is
                            // pulled for this side.
                            var rightLow = rightElementCursor.LabeledSubElement(0, min);
                            var rightHi = rightElementCursor.LabeledSubElement(min, rightElementCursor.TextElement.Length - min);
                            if (rightLow.TextElement is Word rightWordElement)
                            {
                                rightWordsGroup.Add(rightWordElement);
                                Assert.That(!rightWordsGroupPageIndex.HasValue || rightWordsGroupPageIndex.Value == rightLow.Page.PageIndex, "Invalid page index for this group of words.");
                                rightWordsGroupPageIndex = rightLow.Page.PageIndex;
                            }
                            // We need to keep processing this element in the next loop because it has extra bits left over.
                            rightElement = rightHi;
                        }
                    }
                }
            }
        }
    }
}
