/*
 * Finds header and footer regions across a multi-page document by comparing each page with up to
 * four pages before it and four pages after it. DetectHeadersAndFooters zips each page's fragments
 * with its rectangle into a PageState. A four-slot ring buffer then runs ProcessPageStatePair
 * between each incoming page and every retained earlier page, and emits a page once it has been
 * paired with the four pages after it. For one pair, DetectHeaderOrFooter aligns the two pages'
 * ordered candidate lists into matched position pairs. DetermineMatchingFragmentRegion then picks
 * a region boundary from the bands that EnumerateMatchingFragments yields, and
 * ProcessPageStatePair raises each page's region count when that boundary passes count, position
 * and area limits. The PageState objects are the shared state: their counts only grow, and counts
 * set by earlier pairs limit which boundaries later pairs consider.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

#nullable enable
namespace Lornetec.PDF.PDFiumTextExtraction.Classification
{
    /// <summary>
    /// Utility for locating header and footer page regions on documents that contain multiple pages.
    /// </summary>
    public partial class HeaderFooterDetection
    {
        /// <summary>
        /// Detects headers and footers by comparing characteristics of the text fragments on each pages relative to other pages near it in the given document.
        /// </summary>
        /// <param name="allPageFragments">The fragments extracted from each page, as parameterized for the fragment extraction algorithms.</param>
        /// <param name="pageBoundingRectangles">The bounding rectangles for each page which encapsulate the page's full dimensions.</param>
        /// <returns>For each page, information about the regions on a page containing headers or footers, formulated as the header match region end and footer match region start.</returns>
        public static PageHeaderFooterClassification[] DetectHeadersAndFooters(
            IEnumerable<IReadOnlyList<Fragment>> allPageFragments,
            IEnumerable<Rectangle> pageBoundingRectangles)
        {
            // ToArray drives the lazy pipeline to completion in one pass, and the results come out
            // in the same order as the input pages.
            return DetectHeadersAndFootersIter(allPageFragments, pageBoundingRectangles)
                .ToArray();
        }

        /// <summary>
        /// Lazy implementation of actual document analysis, which <see cref="HeaderFooterDetection.DetectHeadersAndFooters"/> aggregates for final output.
        /// </summary>
        private static IEnumerable<PageHeaderFooterClassification> DetectHeadersAndFootersIter(
            IEnumerable<IReadOnlyList<Fragment>> allPageFragments,
            IEnumerable<Rectangle> pageBoundingRectangles
        )
        {
            // Zip stops at the shorter of the two sequences, so extra pages or extra rectangles
            // are ignored. Each PageState is converted only after EnumeratePageStatePairs yields
            // it, which happens after its last pairing, so the counts it reports are final.
            return EnumeratePageStatePairs(
                    allPageFragments.Zip(pageBoundingRectangles, PageState.InitialStateFor)
                )
                .Select(finalPageState => finalPageState.ToPageClassificationResult());
        }

        /// <summary>
        /// Runs a sliding window over the pages: each incoming page is paired with every page still
        /// retained, and the oldest retained page is yielded just before its slot is reused. Pages
        /// come out in input order, and each has been compared with up to four neighbours on each
        /// side.
        /// </summary>
        private static IEnumerable<PageState> EnumeratePageStatePairs(
            IEnumerable<PageState> initialPageStates
        )
        {
            // Initialize a ring buffer to contain the page state instances within the sliding window as we proceed.
            const int MAXIMUM_SAMPLES = 4;
            // Slots start as null, and a null slot means the buffer has not yet filled during the
            // first four pages.
            var earlyPages = new PageState[MAXIMUM_SAMPLES];
            // Slot of the ring buffer holding the oldest retained page state, which the incoming page state replaces.
            var earlyPagesAnalyzed = 0;

            // Trace with six pages: pages 0 to 3 fill slots 0 to 3 without yielding. Page 4 is
            // paired with pages 0 to 3, then page 0 is yielded and slot 0 takes page 4. Page 5 is
            // paired with pages 1 to 4, then page 1 is yielded and slot 1 takes page 5.
            foreach (var incomingPageState in initialPageStates)
            {
                // Refine output for the retained page states with the incoming page, which has not been analyzed yet.
                foreach (var unfinishedPage in earlyPages)
                {
                    // Only reached for empty slots while fewer than four pages have arrived.
                    if (unfinishedPage is null)
                    {
                        continue;
                    }
                    // The retained, older page is always passed as first and the incoming page as
                    // second. Slots are visited in slot order, not age order, so once the buffer
                    // has wrapped the older pages are not paired in age order.
                    ProcessPageStatePair(unfinishedPage, incomingPageState);
                }

                // From the fifth page on, this slot holds the page four positions back. That page
                // has just had its last pairing, so its state will not change again before it is
                // yielded.
                if (earlyPages[earlyPagesAnalyzed] is { } page)
                {
                    // Output the oldest retained page now that all matching within the window has been completed.
                    yield return page;
                }

                // Add this page state as the most recent sample of classifications for future pages,
                // replacing the oldest sample state.
                earlyPages[earlyPagesAnalyzed] = incomingPageState;
                // Wraps the write position, so it always points at the oldest retained page, which
                // is the next one to yield.
                earlyPagesAnalyzed = (earlyPagesAnalyzed + 1) % MAXIMUM_SAMPLES;
            }

            // Once the total pages are exhausted, go over whichever states are still being retained to yield them in order.
            for (var m = 0; m < MAXIMUM_SAMPLES; m++)
            {
                // Starting from the oldest slot keeps output in input order. With six pages the
                // position ends at 2, so slots 2, 3, 0 and 1 yield pages 2, 3, 4 and 5.
                var modulated_sample_index = (earlyPagesAnalyzed + m) % MAXIMUM_SAMPLES;
                // With fewer than four pages some slots are still null and are skipped.
                if (earlyPages[modulated_sample_index] is { } page)
                {
                    yield return page;
                }
            }
        }

        /// <summary>
        /// Compares two pages twice: once over their header candidates and once over their footer
        /// candidates, using separate lists and separate counts. Each pass can only raise the
        /// corresponding region count on either page, never lower it.
        /// </summary>
        private static void ProcessPageStatePair(PageState first, PageState second)
        {

            // The matched lists returned here hold positions within the candidate lists, not
            // fragment indices, so they are resolved through the candidate index lists below.
            HeaderMatchResult headerMatches = DetectHeaderOrFooter(
                first.HeaderCandidateFragmentIndicesOrdered,
                first.HeaderCandidatesNGramHashesOrdered,
                first.PageFragments,
                second.HeaderCandidateFragmentIndicesOrdered,
                second.HeaderCandidatesNGramHashesOrdered,
                second.PageFragments,
                HeaderOrFooter.Header
            );

            // A null first list means one page had no header candidates or nothing matched;
            // DetectHeaderOrFooter sets both lists to null together.
            if (headerMatches.FirstCandidateIndicesMatchedOrdered != null)
            {
                Assert.That(headerMatches.SecondCandidateIndicesMatchedOrdered != null,
                    "headerMatches.SecondCandidateIndicesMatchedOrdered != null");

                // The current header counts are passed so that only boundaries extending the
                // region on at least one page are considered.
                HeaderMatchRegionCandidate candidate = DetermineMatchingFragmentRegion(
                    first.PageFragments,
                    second.PageFragments,
                    first.HeaderCandidateFragmentIndicesOrdered,
                    headerMatches.FirstCandidateIndicesMatchedOrdered,
                    second.HeaderCandidateFragmentIndicesOrdered,
                    headerMatches.SecondCandidateIndicesMatchedOrdered,
                    first.HeaderMatchRegionCandidateCount,
                    second.HeaderMatchRegionCandidateCount,
                    HeaderOrFooter.Header
                );

                // IsEmpty is tested first, so the count minus one used as an index is at least
                // zero. The boundary is accepted only if it covers at most 20 candidates on each
                // page, ends in a candidate whose Bottom is before that page's
                // MaximumHeaderRegionEnd, and has summed fragment area under 11664 on each page.
                // If any test fails, both counts stay as they were.
                if (!candidate.IsEmpty && candidate.FirstMatchRegionCandidateCount <= 20 &&
                    candidate.SecondMatchRegionCandidateCount <= 20
                    // Make sure the algorithm returned segment includes at least one fragment below the top of the page
                    && first.PageFragments[first.HeaderCandidateFragmentIndicesOrdered[candidate.FirstMatchRegionCandidateCount - 1]].Rectangle.Bottom <
                    first.MaximumHeaderRegionEnd
                    && second.PageFragments[second.HeaderCandidateFragmentIndicesOrdered[candidate.SecondMatchRegionCandidateCount - 1]].Rectangle.Bottom <
                    second.MaximumHeaderRegionEnd
                    // Make sure the area of the match region stays below a fixed limit
                    && first.HeaderCandidateFragmentIndicesOrdered.ViewRange(0, candidate.FirstMatchRegionCandidateCount).Sum(index => first.PageFragments[index].Rectangle.Area) <
                    11664d
                    && second.HeaderCandidateFragmentIndicesOrdered.ViewRange(0, candidate.SecondMatchRegionCandidateCount).Sum(index => second.PageFragments[index].Rectangle.Area) <
                    11664d)
                {
                    // Each page keeps the largest count accepted from any of its pairings. A page
                    // already at 3 from an earlier neighbour stays at 3 if this pair yields 2.
                    if (candidate.FirstMatchRegionCandidateCount > first.HeaderMatchRegionCandidateCount)
                    {
                        first.HeaderMatchRegionCandidateCount = candidate.FirstMatchRegionCandidateCount;
                    }
                    if (candidate.SecondMatchRegionCandidateCount > second.HeaderMatchRegionCandidateCount)
                    {
                        second.HeaderMatchRegionCandidateCount = candidate.SecondMatchRegionCandidateCount;
                    }
                }
            }

            // Repeats the same procedure with the footer candidate lists, which are ordered from
            // the opposite page edge.
            HeaderMatchResult footerMatches = DetectHeaderOrFooter(
                first.FooterCandidateFragmentIndicesOrdered,
                first.FooterCandidatesNGramHashesOrdered,
                first.PageFragments,
                second.FooterCandidateFragmentIndicesOrdered,
                second.FooterCandidatesNGramHashesOrdered,
                second.PageFragments,
                HeaderOrFooter.Footer
            );

            if (footerMatches.FirstCandidateIndicesMatchedOrdered != null)
            {
                Assert.That(footerMatches.SecondCandidateIndicesMatchedOrdered != null,
                    "footerMatches.SecondCandidateIndicesMatchedOrdered != null");

                HeaderMatchRegionCandidate candidate = DetermineMatchingFragmentRegion(
                    first.PageFragments,
                    second.PageFragments,
                    first.FooterCandidateFragmentIndicesOrdered,
                    footerMatches.FirstCandidateIndicesMatchedOrdered,
                    second.FooterCandidateFragmentIndicesOrdered,
                    footerMatches.SecondCandidateIndicesMatchedOrdered,
                    first.FooterMatchRegionCandidateCount,
                    second.FooterMatchRegionCandidateCount,
                    HeaderOrFooter.Footer
                );

                // Mirrors the header tests, except the last candidate in the boundary must have a
                // Top greater than that page's MinimumFooterRegionStart; the same 20-candidate cap
                // and 11664 area limit apply.
                if (!candidate.IsEmpty && candidate.FirstMatchRegionCandidateCount <= 20 &&
                    candidate.SecondMatchRegionCandidateCount <= 20
                    // Make sure the algorithm returned segment includes at least one fragment above the bottom of the page
                    && first.PageFragments[first.FooterCandidateFragmentIndicesOrdered[candidate.FirstMatchRegionCandidateCount - 1]].Rectangle.Top >
                    first.MinimumFooterRegionStart
                    && second.PageFragments[second.FooterCandidateFragmentIndicesOrdered[candidate.SecondMatchRegionCandidateCount - 1]].Rectangle.Top >
                    second.MinimumFooterRegionStart
                    // Make sure the area of the match region stays below a fixed limit
                    && first.FooterCandidateFragmentIndicesOrdered.ViewRange(0, candidate.FirstMatchRegionCandidateCount).Sum(index => first.PageFragments[index].Rectangle.Area) <
                    11664d
                    && second.FooterCandidateFragmentIndicesOrdered.ViewRange(0, candidate.SecondMatchRegionCandidateCount).Sum(index => second.PageFragments[index].Rectangle.Area) <
                    11664d)
                {
                    // As with headers, footer counts only grow across pairings.
                    if (candidate.FirstMatchRegionCandidateCount > first.FooterMatchRegionCandidateCount)
                    {
                        first.FooterMatchRegionCandidateCount = candidate.FirstMatchRegionCandidateCount;
                    }
                    if (candidate.SecondMatchRegionCandidateCount > second.FooterMatchRegionCandidateCount)
                    {
                        second.FooterMatchRegionCandidateCount = candidate.SecondMatchRegionCandidateCount;
                    }
                }
            }
        }

        /// <summary>
        /// Aligns two ordered candidate lists with a two-pointer walk. A four-slot queue of
        /// recently unmatched fragments on each page lets a fragment still match one that appeared
        /// a few steps earlier on the other page. The result is a pair of equally long, strictly
        /// increasing lists of candidate positions, or two nulls when nothing matched.
        /// </summary>
        private static HeaderMatchResult DetectHeaderOrFooter(
            IReadOnlyList<int> firstCandidateFragmentIndices,
            IReadOnlyList<IReadOnlyList<int>> firstCandidatesNGramHashesOrdered,
            IReadOnlyList<Fragment> firstFragments,
            IReadOnlyList<int> secondCandidateFragmentIndices,
            IReadOnlyList<IReadOnlyList<int>> secondCandidatesNGramHashesOrdered,
            IReadOnlyList<Fragment> secondFragments,
            HeaderOrFooter headerOrFooter
        )
        {
            var firstCandidateIndicesCount = firstCandidateFragmentIndices.Count;
            var secondCandidateIndicesCount = secondCandidateFragmentIndices.Count;

            // An empty list on either page means no match is possible. This return also keeps the
            // index 0 lookups below within range.
            if (firstCandidateIndicesCount == 0 || secondCandidateIndicesCount == 0)
            {
                return new HeaderMatchResult(null, null);
            }

            // Each page's threshold is the Top of its first header candidate or the Bottom of its
            // first footer candidate, and it is passed unchanged to every Check call.
            float threshold = headerOrFooter == HeaderOrFooter.Header
                ? firstFragments[firstCandidateFragmentIndices[0]].Rectangle.Top
                : firstFragments[firstCandidateFragmentIndices[0]].Rectangle.Bottom;
            float secondThreshold = headerOrFooter == HeaderOrFooter.Header
                ? secondFragments[secondCandidateFragmentIndices[0]].Rectangle.Top
                : secondFragments[secondCandidateFragmentIndices[0]].Rectangle.Bottom;

            // Assume that the candidate fragment indices are already sorted by vertical position
            int firstCandidateCandidateIterator = 0;
            // The iterators count candidates consumed so far on each page, whether matched, queued
            // or dropped. They also serve as the positions recorded in the matched lists.
            int secondCandidateCandidateIterator = 0;

            Fragment? firstFragment = null;
            // The fragment currently held from each page. Null means the next one must be loaded
            // from its list, or that list is exhausted.
            Fragment? secondFragment = null;

            // Each queue holds at most four unmatched fragments per page.
            const int FIFO_QUEUE_MAX_ITEM_COUNT = 4;

            // Ordering keys of the held fragments, used only to pick which one to queue when
            // neither matched.
            double firstFragmentScoringCharacteristicResult = 0.0f;
            double secondFragmentScoringCharacteristicResult = 0.0f;

            // In each queue, a null slot is empty. The tail is the next slot to write, and once
            // every slot is full the write replaces the oldest queued fragment.
            var firstUnmatchedQueueItems = new Fragment?[FIFO_QUEUE_MAX_ITEM_COUNT];
            var secondUnmatchedQueueItems = new Fragment?[FIFO_QUEUE_MAX_ITEM_COUNT];

            // Queued fragments keep their candidate positions, so that a later queue match records
            // the right position.
            var firstUnmatchedQueueItemsCandidateIterators = new int[FIFO_QUEUE_MAX_ITEM_COUNT];
            var secondUnmatchedQueueItemsCandidateIterators = new int[FIFO_QUEUE_MAX_ITEM_COUNT];

            // The tails advance only when a fragment is queued, not when a queued fragment is
            // removed by a match.
            int firstUnmatchedQueueTail = 0;
            int secondUnmatchedQueueTail = 0;

            // These counts track the non-null queue slots and are checked against the arrays at
            // the end of every round.
            int firstUnmatchedQueueItemCount = 0;
            int secondUnmatchedQueueItemCount = 0;

            // These lists collect matched positions for each page and are kept in ascending order
            // as they grow.
            var firstCandidateIndicesMatched = new List<int>();
            var secondCandidateIndicesMatched = new List<int>();

            // The walk continues while both lists have candidates left, or while one list has
            // candidates and the other page's queue still holds fragments they could match.
            while ((firstCandidateCandidateIterator < firstCandidateIndicesCount && secondCandidateCandidateIterator < secondCandidateIndicesCount) 
                || (firstCandidateCandidateIterator < firstCandidateIndicesCount && secondUnmatchedQueueItemCount > 0) 
                || (secondCandidateCandidateIterator < secondCandidateIndicesCount && firstUnmatchedQueueItemCount > 0))
            {

                // Stop once too many candidates on both pages have gone unmatched.
                if (firstCandidateCandidateIterator + secondCandidateCandidateIterator - (firstCandidateIndicesMatched.Count + secondCandidateIndicesMatched.Count) >= 12)
                {
                    // The difference is the number of consumed candidates that never matched. For
                    // example, 8 first-page and 6 second-page candidates consumed with one pair
                    // matched gives 14 minus 2, which is 12, so the walk stops.
                    break;
                }

                // Only fragments loaded in this round count as fresh. Only fresh fragments are
                // checked against the other page's queue, so a fragment held over from an earlier
                // round is not rechecked against it.
                bool firstFragmentFresh = false;
                bool secondFragmentFresh = false;

                // Ready up a new fresh fragment from the firstCandidates fragment indices.
                // Updated the fragment's position value to use as ordering/priority key in organizing match comparison.
                if (firstFragment is null && firstCandidateCandidateIterator < firstCandidateIndicesCount)
                {
                    int candidateFirstFragmentIndex = firstCandidateFragmentIndices[firstCandidateCandidateIterator];
                    firstFragment = firstFragments[candidateFirstFragmentIndex];
                    firstFragmentScoringCharacteristicResult = PageState.CandidateOrderingKey(firstFragment);
                    firstFragmentFresh = true;

                }

                // Ready up a new fresh fragment from the secondCandidates fragment indices.
                // Updated the fragment's position value to use as ordering/priority key in organizing match comparison.
                if (secondFragment is null && secondCandidateCandidateIterator < secondCandidateIndicesCount)
                {
                    int candidateSecondFragmentIndex = secondCandidateFragmentIndices[secondCandidateCandidateIterator];
                    secondFragment = secondFragments[candidateSecondFragmentIndex];
                    secondFragmentScoringCharacteristicResult = PageState.CandidateOrderingKey(secondFragment);
                    secondFragmentFresh = true;
                }

                // Every round releases at least one held fragment, so the next round always loads
                // at least one fresh one.
                Assert.That(firstFragmentFresh || secondFragmentFresh, 
                    "firstCandidateFresh || secondCandidateFresh");

                // These flags record whether this round's first-page and second-page fragments
                // found a partner, either directly or from a queue.
                bool firstCandidateMatched = false;
                bool secondCandidateMatched = false;

                // First, attempt to compare the current item from each page to each other.
                if (firstFragment is not null
                    && secondFragment is not null
                    && HeaderFooterDetectionFragmentMatch.Check(
                        firstFragment,
                        firstCandidateCandidateIterator,
                        firstCandidatesNGramHashesOrdered,
                        secondFragment,
                        secondCandidateCandidateIterator,
                        secondCandidatesNGramHashesOrdered,
                        threshold,
                        secondThreshold
                    )
                )
                {
                    // Population of both ordinal position indices for later evaluation
                    firstCandidateIndicesMatched.Add(firstCandidateCandidateIterator);
                    secondCandidateIndicesMatched.Add(secondCandidateCandidateIterator);

                    // Mark both sides of freshly checked content as having matched the other side.
                    firstCandidateMatched = true;
                    secondCandidateMatched = true;
                } 
                // Otherwise, check each fresh fragment against the unmatched fragments queued from the other page,
                // and drop the queue item that matched.
                else {

                    // Next, check freshly encountered, unchecked first page text content against second page unmatched blocks
                    if (firstFragmentFresh)
                    {
                        Assert.That(!firstCandidateMatched, "!firstCandidateMatched");

                        for (int i = 0; i < FIFO_QUEUE_MAX_ITEM_COUNT; i++)
                        {
                            Fragment? queueItemSecondFragment = secondUnmatchedQueueItems[i];
                            if (queueItemSecondFragment is not null)
                            {
                                int secondCandidateIterator = secondUnmatchedQueueItemsCandidateIterators[i];
                                if (HeaderFooterDetectionFragmentMatch.Check(
                                    firstFragment,
                                    firstCandidateCandidateIterator,
                                    firstCandidatesNGramHashesOrdered,
                                    queueItemSecondFragment,
                                    secondCandidateIterator,
                                    secondCandidatesNGramHashesOrdered,
                                    threshold,
                                    secondThreshold
                                ))
                                {
                                    // The current first-page position is the largest seen so far,
                                    // so it is appended. The queued second-page position can be
                                    // older than the last recorded one, so it may need a sorted
                                    // insert.
                                    firstCandidateIndicesMatched.Add(firstCandidateCandidateIterator);
                                    if (secondCandidateIndicesMatched.Count == 0 || secondCandidateIndicesMatched[^1] < secondCandidateIterator)
                                    {
                                        secondCandidateIndicesMatched.Add(secondCandidateIterator);
                                    }
                                    else
                                    {
                                        // The search starts one before the end because the last
                                        // entry is already known to be at least the new value. For
                                        // example, inserting 3 into [1, 4, 6] stops at 1 and
                                        // inserts at index 1, giving [1, 3, 4, 6].
                                        int indexFromReverse = secondCandidateIndicesMatched.Count - 2;
                                        while (indexFromReverse >= 0 && secondCandidateIndicesMatched[indexFromReverse] > secondCandidateIterator)
                                        {
                                            indexFromReverse--;
                                        }
                                        secondCandidateIndicesMatched.Insert(indexFromReverse + 1, secondCandidateIterator);
                                    }
                                    // Clearing the slot frees it, but the tail does not move, so
                                    // the slot is refilled only when the tail comes round to it.
                                    secondUnmatchedQueueItemCount--;
                                    secondUnmatchedQueueItems[i] = null;
                                    firstCandidateMatched = true;
                                    break;
                                }
                            }
                        }
                    }

                    // Lastly, check freshly encountered, unchecked second page text content against first page unmatched blocks
                    if (secondFragmentFresh)
                    {
                        Assert.That(!secondCandidateMatched, "!secondCandidateMatched");

                        for (int i = 0; i < FIFO_QUEUE_MAX_ITEM_COUNT; i++)
                        {
                            Fragment? queueItemFirstFragment = firstUnmatchedQueueItems[i];
                            if (queueItemFirstFragment is not null)
                            {
                                int firstCandidateCandidateIterator0 = firstUnmatchedQueueItemsCandidateIterators[i];
                                if (HeaderFooterDetectionFragmentMatch.Check(
                                    queueItemFirstFragment,
                                    firstCandidateCandidateIterator0,
                                    firstCandidatesNGramHashesOrdered,
                                    secondFragment,
                                    secondCandidateCandidateIterator,
                                    secondCandidatesNGramHashesOrdered,
                                    threshold,
                                    secondThreshold
                                ))
                                {
                                    // The mirror of the first-page case: the current second-page
                                    // position is appended, and the older queued first-page
                                    // position is inserted in order.
                                    secondCandidateIndicesMatched.Add(secondCandidateCandidateIterator);
                                    if (firstCandidateIndicesMatched.Count == 0 || firstCandidateIndicesMatched[^1] < firstCandidateCandidateIterator0)
                                    {
                                        firstCandidateIndicesMatched.Add(firstCandidateCandidateIterator0);
                                    }
                                    else
                                    {
                                        int indexFromReverse = firstCandidateIndicesMatched.Count - 2;
                                        while (indexFromReverse >= 0 && firstCandidateIndicesMatched[indexFromReverse] > firstCandidateCandidateIterator0)
                                        {
                                            indexFromReverse--;
                                        }
                                        firstCandidateIndicesMatched.Insert(indexFromReverse + 1, firstCandidateCandidateIterator0);
                                    }
                                    firstUnmatchedQueueItemCount--;
                                    firstUnmatchedQueueItems[i] = null;
                                    secondCandidateMatched = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // >> Step 2: Evaluate integration and expiration of these two items in the two FIFO queues.
                if (firstCandidateMatched || secondCandidateMatched)
                {
                    // One page is exhausted or has nothing held, so only the side that matched is
                    // released and advanced.
                    if (firstFragment is null || secondFragment is null)
                    {
                        Assert.That(secondFragment is null ? firstCandidateMatched : secondCandidateMatched,
                            "secondFragment == null ? firstCandidateMatched : secondCandidateMatched");
                        if (firstCandidateMatched)
                        {
                            firstFragment = null;
                            firstCandidateCandidateIterator++;
                        }
                        if (secondCandidateMatched)
                        {
                            secondFragment = null;
                            secondCandidateCandidateIterator++;
                        }
                    }
                    else if (firstCandidateMatched && secondCandidateMatched)
                    {
                        // Both sides matched, either with each other or each with the other page's
                        // queue, so both are released.
                        firstFragment = null;
                        firstCandidateCandidateIterator++;

                        secondFragment = null;
                        secondCandidateCandidateIterator++;
                    }
                    else if (firstCandidateMatched)
                    {
                        // Only the first-page fragment matched. The second-page fragment stays
                        // held to be compared with the next first-page candidate, unless the first
                        // list is now exhausted, in which case it is released unqueued.
                        firstFragment = null;
                        firstCandidateCandidateIterator++;

                        if (firstCandidateCandidateIterator == firstCandidateIndicesCount)
                        {
                            secondFragment = null;
                            secondCandidateCandidateIterator++;
                        }
                    }
                    else
                    {
                        // The mirror: the first-page fragment stays held unless the second list
                        // has just run out.
                        secondFragment = null;
                        secondCandidateCandidateIterator++;

                        if (secondCandidateCandidateIterator == secondCandidateIndicesCount)
                        {
                            firstFragment = null;
                            firstCandidateCandidateIterator++;
                        }
                    }
                }
                // Otherwise, neither fresh fragment matched: queue the one nearer to the page edge as unmatched,
                // overwriting the oldest queued item once the queue is full.
                else if (firstFragment is not null && secondFragment is not null)
                {
                    // The fragment that comes earlier in walk order is queued: the lower key for
                    // headers, the higher key for footers. Ties queue the second page's fragment.
                    // The other fragment stays held for the next round.
                    if (  headerOrFooter == HeaderOrFooter.Header &&  firstFragmentScoringCharacteristicResult < secondFragmentScoringCharacteristicResult
                        || headerOrFooter == HeaderOrFooter.Footer && firstFragmentScoringCharacteristicResult > secondFragmentScoringCharacteristicResult
                    )
                    {
                        // The count rises only when an empty slot is filled. Writing over an
                        // occupied slot discards that older unmatched fragment permanently.
                        if (firstUnmatchedQueueItems[firstUnmatchedQueueTail] is null)
                        {
                            firstUnmatchedQueueItemCount++;
                        }
                        firstUnmatchedQueueItems[firstUnmatchedQueueTail] = firstFragment;
                        firstUnmatchedQueueItemsCandidateIterators[firstUnmatchedQueueTail] = firstCandidateCandidateIterator;
                        firstUnmatchedQueueTail = (firstUnmatchedQueueTail + 1) % FIFO_QUEUE_MAX_ITEM_COUNT;
                        firstFragment = null;
                        firstCandidateCandidateIterator++;
                    }
                    else
                    {
                        if (secondUnmatchedQueueItems[secondUnmatchedQueueTail] is null)
                        {
                            secondUnmatchedQueueItemCount++;
                        }
                        secondUnmatchedQueueItems[secondUnmatchedQueueTail] = secondFragment;
                        secondUnmatchedQueueItemsCandidateIterators[secondUnmatchedQueueTail] = secondCandidateCandidateIterator;
                        secondUnmatchedQueueTail = (secondUnmatchedQueueTail + 1) % FIFO_QUEUE_MAX_ITEM_COUNT;
                        secondFragment = null;
                        secondCandidateCandidateIterator++;
                    }

                    // If either list has just run out, the fragment still held from the other page
                    // is released without being queued, so the loop keeps consuming candidates.
                    if (firstCandidateCandidateIterator == firstCandidateIndicesCount || secondCandidateCandidateIterator == secondCandidateIndicesCount)
                    {
                        if (secondFragment is null)
                        {
                            firstFragment = null;
                            firstCandidateCandidateIterator++;
                        }
                        else
                        {
                            secondFragment = null;
                            secondCandidateCandidateIterator++;
                        }
                    }
                }
                else if (firstFragment is null || secondFragment is null)
                {
                    // Neither fragment matched and only one page had a fragment held. That
                    // fragment has already failed against the other queue, so it is consumed as
                    // unmatched.
                    if (secondFragment is null)
                    {
                        firstFragment = null;
                        firstCandidateCandidateIterator++;
                    }
                    else
                    {
                        secondFragment = null;
                        secondCandidateCandidateIterator++;
                    }
                }

                // These checks confirm that the stored counts match the number of occupied slots
                // in each queue.
                Assert.That(firstUnmatchedQueueItems.Count(x => x != null) == firstUnmatchedQueueItemCount,
                    "firstUnmatchedCandidateFragments.Count(x => x != null) == firstUnmatchedQueueItemCount");
                Assert.That(secondUnmatchedQueueItems.Count(x => x != null) == secondUnmatchedQueueItemCount,
                    "secondUnmatchedCandidateFragments.Count(x => x != null) == secondUnmatchedQueueItemCount");
            }

            // Every match adds exactly one position to each list, so the two lists always have the
            // same length.
            Assert.That(firstCandidateIndicesMatched.Count == secondCandidateIndicesMatched.Count,
                "firstCandidateIndicesMatched.Count == secondCandidateIndicesMatched.Count");

            // Returning nulls for no matches gives callers the same signal as for empty input.
            if (firstCandidateIndicesMatched.Count == 0)
            {
                return new HeaderMatchResult(null, null);
            }

            // The appends and sorted inserts above keep both lists strictly increasing.
            Assert.That(firstCandidateIndicesMatched.SelectWithPrevious((previous, next) => previous < next).All(),
                "firstCandidateIndicesMatched.SelectWithPrevious((previous, next) => previous < next).All()");
            Assert.That(secondCandidateIndicesMatched.SelectWithPrevious((previous, next) => previous < next).All(),
                "secondCandidateIndicesMatched.SelectWithPrevious((previous, next) => previous < next).All()");

            return new HeaderMatchResult(firstCandidateIndicesMatched, secondCandidateIndicesMatched);
        }

        /// <summary>
        /// Calculates a weighted share of the matched area and the matched characters out of their totals,
        /// equal to 1 when everything counted was matched.
        /// </summary>
        private static double MatchedShareScore(
            double area1,
            double area2,
            int numChars1,
            int numChars2)
        {
            // area1 and numChars1 are the totals and area2 and numChars2 the matched parts. For
            // example, 90 of 100 area and 18 of 20 characters gives 0.66 × 0.9 + 0.34 × 0.9, which
            // is 0.9. Zero totals make the double division produce NaN or infinity rather than
            // throwing.
            return 0.66 * area2 / area1 + 0.34 * numChars2 / numChars1;
        }

        /// <summary>
        /// Determines the small portion of a document in terms of fragments close to edge of page,
        /// and then removes likely noise from the result before finalizing which subset to indicate has high likelihood of being the header or footer.
        /// </summary>
        /// <param name="firstFragments">The fragments of the first page.</param>
        /// <param name="secondFragments">The fragments of the second page.</param>
        /// <param name="firstCandidateFragmentIndicesOrdered">The indices for the fragments on the first page which were determined algorithmically to be a potential member of the final candidate header or footer block of content.</param>
        /// <param name="firstCandidateIndicesMatchedOrdered">The positions of the candidates on the first page which were determined to have matching content on the second page.</param>
        /// <param name="secondCandidateFragmentIndicesOrdered">The indices for the fragments on the second page which were determined algorithmically to be a potential member of the final candidate header or footer block of content.</param>
        /// <param name="secondCandidateIndicesMatchedOrdered">The positions of the candidates on the second page which were determined to have matching content on the first page.</param>
        /// <param name="firstPageMatchedCount">The candidate count already matched on the first page.</param>
        /// <param name="secondPageMatchedCount">The candidate count already matched on the second page.</param>
        /// <param name="headerOrFooter">Whether the region in question is a header or footer block of document content.</param>
        /// <returns>A pair of candidate counts, one for each page, counted from the page edge, that make up the matched region.</returns>
        private static HeaderMatchRegionCandidate DetermineMatchingFragmentRegion(
            IReadOnlyList<Fragment> firstFragments,
            IReadOnlyList<Fragment> secondFragments,
            IReadOnlyList<int> firstCandidateFragmentIndicesOrdered,
            IReadOnlyList<int> firstCandidateIndicesMatchedOrdered,
            IReadOnlyList<int> secondCandidateFragmentIndicesOrdered,
            IReadOnlyList<int> secondCandidateIndicesMatchedOrdered,
            int firstPageMatchedCount,
            int secondPageMatchedCount,
            HeaderOrFooter headerOrFooter
        )
        {

            // Stays empty unless some enumerated boundary is accepted.
            var boundaryCandidate = HeaderMatchRegionCandidate.EmptyRegion;

            Assert.That(firstCandidateIndicesMatchedOrdered.Count > 0
                && secondCandidateIndicesMatchedOrdered.Count > 0,
                "firstCandidateIndicesMatchedOrdered.Count > 0 &&\r\n                    secondCandidateIndicesMatchedOrdered.Count > 0");


            if (firstCandidateIndicesMatchedOrdered.Count == 0 || secondCandidateIndicesMatchedOrdered.Count == 0)
            {
                // The assertion expects both lists to be non-empty, and this check still returns
                // the empty region if execution reaches it with an empty list.
                return boundaryCandidate; // Return original empty value
            }

            Assert.That(firstCandidateIndicesMatchedOrdered.SelectWithPrevious((previous, next) => previous < next).All(),
                "firstCandidateIndicesMatchedOrdered\r\n                   .SelectWithPrevious((previous, next) => previous < next).All()");
            Assert.That(secondCandidateIndicesMatchedOrdered.SelectWithPrevious((previous, next) => previous < next).All(),
                "secondCandidateIndicesMatchedOrdered\r\n                   .SelectWithPrevious((previous, next) => previous < next).All()");

            // Assume that the candidate fragment indices are already sorted by vertical position.

            int firstCandidateFragmentIterator = 0;
            // The fragment iterators count candidates already added to the running totals. They
            // persist across boundaries, so each boundary adds only candidates not yet counted.
            int secondCandidateFragmentIterator = 0;
            int firstCandidateMatchedIterator = 0;
            // The matched iterators index into the matched position lists.
            int secondCandidateMatchedIterator = 0;

            int firstMatchCount = firstCandidateIndicesMatchedOrdered.Count;
            int secondMatchCount = secondCandidateIndicesMatchedOrdered.Count;

            // The next matched position expected on each page, compared against the fragment
            // iterators while accumulating.
            int firstMatchedCandidate = firstCandidateIndicesMatchedOrdered[0];
            int secondMatchedCandidate = secondCandidateIndicesMatchedOrdered[0];

            // These running totals cover the candidates from the page edge up to the furthest
            // boundary accumulated so far.
            double firstTotalArea = 0.0;
            double firstMatchedArea = 0.0;
            int firstTotalChars = 0;
            int firstMatchedChars = 0;

            double secondTotalArea = 0.0;
            double secondMatchedArea = 0.0;
            int secondTotalChars = 0;
            int secondMatchedChars = 0;

            // Boundaries arrive in the order the merged walk produces them, and the last one
            // accepted becomes the result.
            foreach (var nextBoundaryCandidate in EnumerateMatchingFragments(
                firstFragments,
                secondFragments,
                firstCandidateFragmentIndicesOrdered,
                firstCandidateIndicesMatchedOrdered,
                secondCandidateFragmentIndicesOrdered,
                secondCandidateIndicesMatchedOrdered,
                headerOrFooter
            ))
            {
                Assert.That(!nextBoundaryCandidate.IsEmpty,
                    "!boundaryCandidate.IsEmpty");
                // Only boundaries that exceed the count already held on at least one page are
                // considered, because ProcessPageStatePair ignores counts that do not grow.
                if (nextBoundaryCandidate.FirstMatchRegionCandidateCount > firstPageMatchedCount
                    || nextBoundaryCandidate.SecondMatchRegionCandidateCount > secondPageMatchedCount)
                {
                    Assert.That(firstCandidateMatchedIterator != firstMatchCount || secondCandidateMatchedIterator != secondMatchCount,
                        "At least one of the match counts should be increased by this new candidate.");

                    bool accepted;
                    // The flag is set when the boundary includes an unmatched candidate on either
                    // page. Only those boundaries must pass the share score; a boundary whose
                    // candidates all matched is accepted directly.
                    if (nextBoundaryCandidate.Iterated1stMatch0thFragment)
                    {
                        // Accumulate area and number of characters, in total and for matched fragments
                        for (; firstCandidateFragmentIterator < nextBoundaryCandidate.FirstMatchRegionCandidateCount; firstCandidateFragmentIterator++)
                        {
                            // Totals continue from where the last scored boundary stopped, adding
                            // each candidate's area and character count.
                            var fragment = firstFragments[firstCandidateFragmentIndicesOrdered[firstCandidateFragmentIterator]];
                            float area = fragment.Rectangle.Area;
                            int characters = fragment.TextCharacters.Count;

                            firstTotalArea += area;
                            firstTotalChars += characters;

                            // A candidate adds to the matched totals only when its position equals
                            // the next expected matched position.
                            if (firstCandidateFragmentIterator == firstMatchedCandidate)
                            {
                                firstMatchedArea += area;
                                firstMatchedChars += characters;
                                ++firstCandidateMatchedIterator;
                                // After the last matched position, the expected value stays at a
                                // position already passed, so no later candidate counts as
                                // matched.
                                if (firstCandidateMatchedIterator < firstMatchCount)
                                {
                                    firstMatchedCandidate = firstCandidateIndicesMatchedOrdered[firstCandidateMatchedIterator];
                                }
                            }
                        }

                        for (; secondCandidateFragmentIterator < nextBoundaryCandidate.SecondMatchRegionCandidateCount; secondCandidateFragmentIterator++)
                        {
                            var fragment = secondFragments[secondCandidateFragmentIndicesOrdered[secondCandidateFragmentIterator]];
                            float area = fragment.Rectangle.Area;
                            int characters = fragment.TextCharacters.Count;

                            secondTotalArea += area;
                            secondTotalChars += characters;

                            if (secondCandidateFragmentIterator == secondMatchedCandidate)
                            {
                                secondMatchedArea += area;
                                secondMatchedChars += characters;
                                ++secondCandidateMatchedIterator;
                                if (secondCandidateMatchedIterator < secondMatchCount)
                                {
                                    secondMatchedCandidate = secondCandidateIndicesMatchedOrdered[secondCandidateMatchedIterator];
                                }
                            }
                        }

                        // Each page's score comes from MatchedShareScore over the candidates
                        // inside this boundary.
                        var firstRatio = MatchedShareScore(firstTotalArea, firstMatchedArea, firstTotalChars, firstMatchedChars);
                        var secondRatio = MatchedShareScore(secondTotalArea, secondMatchedArea, secondTotalChars, secondMatchedChars);

                        // Both pages must score above 0.87 and their mean must exceed 0.92. For
                        // example, 0.90 and 0.95 gives a mean of 0.925 and passes, while 0.88 and
                        // 0.95 gives a mean of 0.915 and fails.
                        accepted = firstRatio > 0.87 && secondRatio > 0.87 && 0.5 * (firstRatio + secondRatio) > 0.92;
                    }
                    else
                    {
                        // No unmatched candidate lies inside this boundary, so no score is needed.
                        accepted = true;
                    }

                    if (accepted)
                    {
                        // A later accepted boundary replaces an earlier one.
                        boundaryCandidate = nextBoundaryCandidate;
                    }
                } 
            }

            return boundaryCandidate;
        }
        private static double ScorePageOrderingTarget(Fragment fragment, HeaderOrFooter headerOrFooter)
        {
            // Gives the edge of a fragment band: three quarters of the way toward the far side,
            // plus or minus 2. For a header fragment with Top 10 and Bottom 30 this is 22.5 + 2.5
            // + 2, which is 27, so a later fragment whose Top exceeds 27 starts a new band.
            return (headerOrFooter == HeaderOrFooter.Header) ? (0.75 * fragment.Rectangle.Bottom + 0.25 * fragment.Rectangle.Top + 2.0) : (0.75 * fragment.Rectangle.Top + 0.25 * fragment.Rectangle.Bottom - 2.0);
        }
        /// <summary>
        /// Merges both pages' candidates in ordering-key order and groups them into bands whose
        /// extent is tracked by maxScoringTarget. It yields possible region boundaries as pairs of
        /// candidate counts, one per page, at points where a band containing an unmatched fragment
        /// begins or where a gap follows matched content. A final boundary covering all candidates
        /// is yielded when both pages matched since the last reset.
        /// </summary>
        private static IEnumerable<HeaderMatchRegionCandidate> EnumerateMatchingFragments(
            IReadOnlyList<Fragment> firstFragments,
            IReadOnlyList<Fragment> secondFragments,
            IReadOnlyList<int> firstCandidateFragmentIndicesOrdered,
            IReadOnlyList<int> firstCandidateIndicesMatchedOrdered,
            IReadOnlyList<int> secondCandidateFragmentIndicesOrdered,
            IReadOnlyList<int> secondCandidateIndicesMatchedOrdered,
            HeaderOrFooter headerOrFooter
        )
        {
            // Matched lists come from DetectHeaderOrFooter, which always returns them with equal
            // lengths.
            Assert.That(firstCandidateIndicesMatchedOrdered.Count == secondCandidateIndicesMatchedOrdered.Count,
                "firstCandidateIndicesMatchedOrdered.Count == secondCandidateIndicesMatchedOrdered.Count"
            );

            int firstMatchedCount = firstCandidateIndicesMatchedOrdered.Count;

            if (firstMatchedCount == 0)
            {
                // Non-empty matched lists imply non-empty candidate lists, so the index 0 lookups
                // below only run when they exist.
                yield break;
            }

            int secondMatchedCount = secondCandidateIndicesMatchedOrdered.Count;

            // These count how many matched positions each page has passed during the walk.
            int firstCandidateFragmentCountMatchedIterator = 0;
            int secondCandidateFragmentCountMatchedIterator = 0;

            // These count the candidates walked on each page and double as the counts stored in
            // each boundary.
            int firstCandidateFragmentCountIterator = 0;
            int secondCandidateFragmentCountIterator = 0;

            int firstCandidateFragmentCount = firstCandidateFragmentIndicesOrdered.Count;
            int secondCandidateFragmentCount = secondCandidateFragmentIndicesOrdered.Count;

            // The next matched position expected on each page.
            int firstCandidateFragmentMatched = firstCandidateIndicesMatchedOrdered[0];
            int secondCandidateFragmentMatched = secondCandidateIndicesMatchedOrdered[0];

            // The walk starts with the first candidate on each page, which is the one nearest the
            // page edge.
            Fragment? firstCandidateFragment = firstFragments[firstCandidateFragmentIndicesOrdered[firstCandidateFragmentCountIterator]];
            Fragment? secondCandidateFragment = secondFragments[secondCandidateFragmentIndicesOrdered[secondCandidateFragmentCountIterator]];

            Assert.That(firstCandidateFragment != null, "firstFragment != null");
            Assert.That(secondCandidateFragment != null, "secondFragment != null");

            // The ordering keys decide which page's fragment is taken next.
            double firstCandidateFragmentScoringCharacteristic = PageState.CandidateOrderingKey(firstCandidateFragment);
            double secondCandidateFragmentScoringCharacteristic = PageState.CandidateOrderingKey(secondCandidateFragment);

            // A boundary recorded where a new band starts after a gap. It is held back and yielded
            // only if that band turns out to contain an unmatched fragment.
            var prevResultCandidate = HeaderMatchRegionCandidate.EmptyRegion;

            // The band extent starts from the first candidate on both pages: the larger target for
            // headers and the smaller for footers.
            var maxScoringTarget = (headerOrFooter == HeaderOrFooter.Header)
                ? Math.Max(ScorePageOrderingTarget(firstCandidateFragment, headerOrFooter), ScorePageOrderingTarget(secondCandidateFragment, headerOrFooter))
                : Math.Min(ScorePageOrderingTarget(firstCandidateFragment, headerOrFooter), ScorePageOrderingTarget(secondCandidateFragment, headerOrFooter));

            // These flags record whether each page has seen a matched fragment since the last
            // reset. Boundaries are produced only after both have.
            bool firstMatched = false;
            bool secondMatched = false;
            bool firstEnlist = false;

            do
            {

                // The first page's fragment is taken when the second list is exhausted, or when
                // its key comes earlier: lower for headers, higher for footers. Ties take the
                // second page's fragment.
                firstEnlist = secondCandidateFragment == null || (firstCandidateFragment != null && ((headerOrFooter == HeaderOrFooter.Header) ? firstCandidateFragmentScoringCharacteristic < secondCandidateFragmentScoringCharacteristic : firstCandidateFragmentScoringCharacteristic > secondCandidateFragmentScoringCharacteristic));

                Fragment fragment = (firstEnlist ? firstCandidateFragment : secondCandidateFragment)!;

                // A fragment counts as matched when its position on its own page equals that
                // page's next expected matched position.
                bool matched = firstEnlist && firstCandidateFragmentCountIterator == firstCandidateFragmentMatched ||
                               !firstEnlist && secondCandidateFragmentCountIterator == secondCandidateFragmentMatched;

                Rectangle rectangle = fragment.Rectangle;

                if (matched)
                {
                    // The current fragment is matched, lies past the band extent and follows
                    // matches on both pages, so the boundary just before it is remembered.
                    if (firstMatched && secondMatched)
                    {
                        if (headerOrFooter == HeaderOrFooter.Header
                            ? (/* Not header */ rectangle.Top > maxScoringTarget)
                            : (/* Not footer */ rectangle.Bottom < maxScoringTarget))
                        {
                            // The counts are the candidates walked so far, excluding the current
                            // one. The flag is true when, on either page, the walked count differs
                            // from the matched count, meaning some walked candidate was unmatched.
                            prevResultCandidate = new HeaderMatchRegionCandidate(firstCandidateFragmentCountIterator, secondCandidateFragmentCountIterator,
                                firstCandidateFragmentCountIterator != firstCandidateFragmentCountMatchedIterator || !(secondCandidateFragmentCountIterator == secondCandidateFragmentCountMatchedIterator));
                        }
                    }

                    // Extend the region boundary by the matched fragment and advance to the next matched position on its page.
                    maxScoringTarget =
                        headerOrFooter == HeaderOrFooter.Header
                        ? Math.Max(maxScoringTarget, ScorePageOrderingTarget(fragment, headerOrFooter))
                        : Math.Min(maxScoringTarget, ScorePageOrderingTarget(fragment, headerOrFooter));

                    // This page has now contributed a match since the last reset.
                    if (firstEnlist)
                    {
                        firstMatched = true;
                    }
                    else
                    {
                        secondMatched = true;
                    }

                    // The walk moves on to this page's next expected matched position.
                    if (firstEnlist)
                    {
                        ++firstCandidateFragmentCountMatchedIterator;
                        if (firstCandidateFragmentCountMatchedIterator < firstMatchedCount)
                        {
                            firstCandidateFragmentMatched = firstCandidateIndicesMatchedOrdered[firstCandidateFragmentCountMatchedIterator];
                        }
                    }
                    else
                    {
                        ++secondCandidateFragmentCountMatchedIterator;
                        if (secondCandidateFragmentCountMatchedIterator < secondMatchedCount)
                        {
                            secondCandidateFragmentMatched = secondCandidateIndicesMatchedOrdered[secondCandidateFragmentCountMatchedIterator];
                        }
                    }
                }
                else
                {
                    // The current fragment is unmatched, and both pages have matched since the
                    // last reset.
                    if (firstMatched && secondMatched)
                    {
                        if (headerOrFooter == HeaderOrFooter.Header
                            ? (/* not header case */ rectangle.Top > maxScoringTarget)
                            : (/* not footer case */ rectangle.Bottom < maxScoringTarget))
                        {
                            // This unmatched fragment lies past the band, so the boundary before
                            // it is yielded. The flags are then reset, so a further boundary needs
                            // fresh matches on both pages.
                            yield return new HeaderMatchRegionCandidate(firstCandidateFragmentCountIterator, secondCandidateFragmentCountIterator,
                                firstCandidateFragmentCountIterator != firstCandidateFragmentCountMatchedIterator || !(secondCandidateFragmentCountIterator == secondCandidateFragmentCountMatchedIterator));
                            prevResultCandidate = HeaderMatchRegionCandidate.EmptyRegion;
                            firstMatched = false;
                            secondMatched = false;
                        }
                        else
                        {
                            // The unmatched fragment overlaps the current band, so the band grows
                            // to include it. The pending boundary, set where this band began, is
                            // yielded because the band now holds an unmatched fragment.
                            maxScoringTarget = (headerOrFooter == HeaderOrFooter.Header) ? Math.Max(maxScoringTarget, ScorePageOrderingTarget(fragment, headerOrFooter)) : Math.Min(maxScoringTarget, ScorePageOrderingTarget(fragment, headerOrFooter));
                            if (!prevResultCandidate.IsEmpty)
                            {
                                yield return prevResultCandidate;
                                prevResultCandidate = HeaderMatchRegionCandidate.EmptyRegion;
                            }
                        }
                    }

                    // An unmatched fragment is only skipped over; the next fragment on its page is processed in the next round.
                }

                // Only the page whose fragment was just processed advances. An exhausted list sets
                // its fragment to null, which makes the selection above always pick the other
                // page.
                if (firstEnlist)
                {
                    ++firstCandidateFragmentCountIterator;
                    if (firstCandidateFragmentCountIterator < firstCandidateFragmentCount)
                    {
                        firstCandidateFragment = firstFragments[firstCandidateFragmentIndicesOrdered[firstCandidateFragmentCountIterator]];
                        Assert.That(firstCandidateFragment != null, "firstFragment != null");
                        firstCandidateFragmentScoringCharacteristic = PageState.CandidateOrderingKey(firstCandidateFragment);
                    }
                    else
                    {
                        firstCandidateFragment = null;
                    }
                }
                else
                {
                    ++secondCandidateFragmentCountIterator;
                    if (secondCandidateFragmentCountIterator < secondCandidateFragmentCount)
                    {
                        secondCandidateFragment = secondFragments[secondCandidateFragmentIndicesOrdered[secondCandidateFragmentCountIterator]];
                        Assert.That(secondCandidateFragment != null, "secondFragment != null");
                        secondCandidateFragmentScoringCharacteristic = PageState.CandidateOrderingKey(secondCandidateFragment);
                    }
                    else
                    {
                        secondCandidateFragment = null;
                    }
                }
            } while (firstCandidateFragment != null || secondCandidateFragment != null);

            // After every candidate has been walked, both counts equal the full candidate counts.
            // That boundary is yielded only if both pages matched since the last reset.
            if (firstMatched && secondMatched)
            {
                yield return new HeaderMatchRegionCandidate(firstCandidateFragmentCountIterator, secondCandidateFragmentCountIterator,
                    firstCandidateFragmentCountIterator != firstCandidateFragmentCountMatchedIterator || !(secondCandidateFragmentCountIterator == secondCandidateFragmentCountMatchedIterator));
            }
        }

        /// <summary>
        /// Carries the two matched position lists from DetectHeaderOrFooter, which are either both
        /// set or both null.
        /// </summary>
        private struct HeaderMatchResult
        {
            public readonly IReadOnlyList<int>? FirstCandidateIndicesMatchedOrdered;
            public readonly IReadOnlyList<int>? SecondCandidateIndicesMatchedOrdered;

            public HeaderMatchResult(IReadOnlyList<int>? firstCandidateIndicesMatched, IReadOnlyList<int>? secondCandidateFragmentIndice)
            {
                FirstCandidateIndicesMatchedOrdered = firstCandidateIndicesMatched;
                SecondCandidateIndicesMatchedOrdered = secondCandidateFragmentIndice;
            }
        }

        /// <summary>
        /// A pair of candidate counts, one per page, each counted from the page edge, describing
        /// where a matched region ends.
        /// </summary>
        private struct HeaderMatchRegionCandidate
        {
            /// <summary>
            /// The number of candidate fragments on the first page, counted from the page edge, that belong to the matched region.
            /// </summary>
            public readonly int FirstMatchRegionCandidateCount;
            /// <summary>
            /// The number of candidate fragments on the second page, counted from the page edge, that belong to the matched region.
            /// </summary>
            public readonly int SecondMatchRegionCandidateCount;
            /// <summary>
            /// Set when the walk that produced this boundary had passed an unmatched candidate on
            /// either page. DetermineMatchingFragmentRegion applies its share score only to
            /// boundaries with this flag set.
            /// </summary>
            public readonly bool Iterated1stMatch0thFragment;

            /// <summary>
            /// Both counts are zero and the flag is false; this value serves as the no-region
            /// result.
            /// </summary>
            public static readonly HeaderMatchRegionCandidate EmptyRegion = new HeaderMatchRegionCandidate(0, 0, false);

            /// <summary>
            /// Checking only the first count is enough because the constructor asserts that both
            /// counts are zero together.
            /// </summary>
            public bool IsEmpty => FirstMatchRegionCandidateCount == 0;

            public HeaderMatchRegionCandidate(int firstIndex, int secondIndex, bool iterated1stMatch0thFragment)
            {
                FirstMatchRegionCandidateCount = firstIndex;
                SecondMatchRegionCandidateCount = secondIndex;
                Iterated1stMatch0thFragment = iterated1stMatch0thFragment;

                // The assertion requires that either both counts are zero or neither is, which
                // lets IsEmpty read just the first count.
                Assert.That((FirstMatchRegionCandidateCount == 0) == (SecondMatchRegionCandidateCount == 0), "FirstMatchRegionCandidateCount != 0 == (SecondMatchRegionCandidateCount != 0)");
            }
        }
    }
}
