/*
 * Compares pages' header and footer line groups to find repeats. MatchAdjacentPages scores each
 * page against the next two pages by counting how many leading line groups match in text and,
 * where fragment counts agree, in page alignment. It stores each score on both pages, keyed by
 * signed offset. HasOddEvenPages uses each page's StrongestNeighbourOffset to decide whether
 * enough pages match the page two away rather than the next.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    internal static class PageMatcher
    {
        private const float TextSimilarityCutoff = 0.9f;

        public static void MatchAdjacentPages(IList<PageState> states)
        {
            var pageStateIndices = states.SelectWithIndex();
            foreach ((PageState state, int globIndex) in pageStateIndices)
            {
                // Only offsets +1 and +2 are computed, bounded by the page count. The later page
                // receives the same score under -1 or -2, so each pair is matched only once.
                for (int henceNearby = globIndex + 1; henceNearby < Math.Min(globIndex + 3, states.Count); henceNearby++)
                {
                    PageState henceNoun = states[henceNearby];
                    int headerMatch = PageMatcher.Match(ClassType.Header, state, henceNoun);
                    state.NeighbouringHeaderMatches[henceNearby - globIndex] = headerMatch;
                    henceNoun.NeighbouringHeaderMatches[globIndex - henceNearby] = headerMatch;

                    int footerMatch = PageMatcher.Match(ClassType.Footer, state, henceNoun);
                    state.NeighbouringFooterMatches[henceNearby - globIndex] = footerMatch;
                    henceNoun.NeighbouringFooterMatches[globIndex - henceNearby] = footerMatch;
                }
            }
        }

        public static bool HasOddEvenPages(IList<PageState> states, ClassType type)
        {
            int count = states.Count;
            int startIndex = 0;
            var enumerator = states.GetEnumerator();
            int globIndex = 0;
            while (enumerator.MoveNext())
            {
                // globIndex ends as the number of pages before the first one whose strongest
                // offset is two away. If there is no such page, the answer is false.
                if (Math.Abs(enumerator.Current.StrongestNeighbourOffset(type)) == 2)
                {
                    startIndex = 1;
                    break;
                }

                globIndex += 1;
            }

            if (startIndex == 0)
            {
                return false;
            }

            // Consider 10 pages where only zero-based pages 2, 4 and 6 have offset two. The
            // leading run is 2, startIndex is 3 and the trailing run is 3. The threshold is then
            // the maximum of 3, 0.5 × 5 and 3, and 3 > 3 is false.
            int nonEvenPageMatchCountAfterFirstOddMatch = 0;
            while (enumerator.MoveNext())
            {
                // startIndex counts every such page, including the first. The other counter resets
                // at each one, so it ends as the length of the trailing run without one.
                if (Math.Abs(enumerator.Current.StrongestNeighbourOffset(type)) == 2)
                {
                    startIndex += 1;
                    nonEvenPageMatchCountAfterFirstOddMatch = 0;
                }
                else
                {
                    nonEvenPageMatchCountAfterFirstOddMatch += 1;
                }
            }

            enumerator.Dispose();

            // If there are more odd/even even page matches than all matches minus the number of initial
            // odd pages, then there is odd/even header matching. Also need at least three odd/even matches.
            return startIndex > MathExtensions.Max(3f, 0.5f * (count - (globIndex + nonEvenPageMatchCountAfterFirstOddMatch)), 0.3f * count);
        }

        /// <summary>
        /// Number of subsequent paragraphs that match.
        /// </summary>
        private static int Match(ClassType type, PageState state0, PageState state1)
        {
            IReadOnlyList<LineGroup> groups0 = type == ClassType.Header
                ? state0.HeaderLineGroups
                : state0.FooterLineGroups;
            IReadOnlyList<LineGroup> groups1 = type == ClassType.Header
                ? state1.HeaderLineGroups
                : state1.FooterLineGroups;

            int numMatches = 0;
            // Groups are paired by position from the top of each list. Counting stops at the first
            // failing pair, so a mismatch in the first group scores 0 even if later groups agree.
            foreach ((LineGroup group0, LineGroup group1) in EnumerableExtensions.Zip(groups0, groups1))
            {
                if (!IsTextMatch(group0, group1))
                {
                    break;
                }

                // Alignment is compared only when both groups hold the same number of fragments.
                // With different counts, a text match alone is enough.
                if (group0.Fragments.Count() == group1.Fragments.Count()
                    && !HasSamePageAlignment(group0, group1, state0, state1))
                {
                    break;
                }

                numMatches++;
            }

            return numMatches;
        }

        private static bool IsTextMatch(LineGroup group0, LineGroup group1)
        {
            // A score of at least 0.9 counts as the same text. Two groups without trigram hashes
            // score 0 and so don't match.
            return TextMatcher.TrigramSimilarityScore(
                group0.SortedTrigramHashes,
                group1.SortedTrigramHashes) >= TextSimilarityCutoff;
        }

        private static bool HasSamePageAlignment(LineGroup group0, LineGroup group1, PageState state0, PageState state1)
        {
            // Each group's alignments are guessed against its own page width. The two sequences
            // must agree element by element, in order.
            IEnumerable<PageAlignment> base0Alignments = group0.FragmentAlignments(state0.PageSize.Width);
            IEnumerable<PageAlignment> base1Alignments = group1.FragmentAlignments(state1.PageSize.Width);
            return base0Alignments.SequenceEqual(base1Alignments);
        }

        private static bool HasSameFont(LineGroup group0, LineGroup group1)
        {
            return group0.FontKeys.Zip(group1.FontKeys, FontKey.IsSimilarTo).All();
        }
    }
}
