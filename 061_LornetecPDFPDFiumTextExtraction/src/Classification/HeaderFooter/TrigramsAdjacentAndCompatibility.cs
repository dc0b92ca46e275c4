/*
 * Compares each page's header and footer line groups with the pages one and two positions ahead,
 * and stores the scores on both pages. It then judges whether pages consistently have their
 * strongest match two pages away. A score is the number of leading line groups, taken in order,
 * that pass a trigram Dice test. Groups with equal fragment counts must also have matching
 * alignments. PopulateNeighbourMatches fills the per-page match tables for both classes in one
 * pass.
 */
using System.Linq;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    using System;
    using System.Collections.Generic;

    using log4net;

    internal static class TrigramsAdjacentAndCompatibility
    {
        public static void PopulateNeighbourMatches(this IList<PageState> pageStates)
        {
            foreach (var (pageState, index) in pageStates.SelectWithIndex())
            {
                // Only offsets 1 and 2 are used, clipped at the last page: with 5 pages, page 3 is
                // compared only with page 4. Each pair is scored once and written to both pages,
                // under +offset on the earlier page and −offset on the later one.
                for (var i = index + 1; i < Math.Min(index + 3, pageStates.Count); ++i)
                {
                    var neighbour = pageStates[i];

                    var headerResult = NumCompatibleLines(ClassType.Header, pageState, neighbour);
                    pageState.NeighbouringHeaderMatches[i - index] = headerResult;
                    neighbour.NeighbouringHeaderMatches[index - i] = headerResult;

                    var footerResult = NumCompatibleLines(ClassType.Footer, pageState, neighbour);
                    pageState.NeighbouringFooterMatches[i - index] = footerResult;
                    neighbour.NeighbouringFooterMatches[index - i] = footerResult;
                }
            }
        }

        public static bool TwoPageNeighboursConsistent(this IList<PageState> pageStates, ClassType type)
        {
            var count = pageStates.Count;
            var (matchCount, first) = (0, 0);

            foreach (var (pageState, i) in pageStates.SelectWithIndex())
            {
                // Finds the first page whose strongest neighbour is two pages away; if there is
                // none, the result is false.
                if (Math.Abs(pageState.StrongestNeighbourOffset(type)) == 2)
                {
                    matchCount = 1;
                    first = i;
                    break;
                }
            }

            if (matchCount == 0) return false;

            var end = 0;
            // Counts later pages of that kind, while end counts the pages after the latest one. As
            // a result, count − first − end is the span from the first match to the last,
            // inclusive.
            foreach (var pageState in pageStates.Skip(first + 1))
            {
                if (Math.Abs(pageState.StrongestNeighbourOffset(type)) == 2)
                {
                    matchCount += 1;
                    end = 0;
                }
                else
                {
                    end += 1;
                }
            }

            // For example, 20 pages matching at 2, 4, …, 18 give matchCount 9, first 2 and end 1,
            // with thresholds 3, 8.5 and 6. Since 9 exceeds all three, the result is true.
            return matchCount > MathExtensions.Max(new[] { 3f, 0.5f * (count - first - end), 0.3f * count });
        }

        private static int NumCompatibleLines(ClassType lineGroupType, PageState a, PageState b)
        {
            var lineGroupsA = lineGroupType == ClassType.Header ? a.HeaderLineGroups : a.FooterLineGroups;
            var lineGroupsB = lineGroupType == ClassType.Header ? b.HeaderLineGroups : b.FooterLineGroups;

            var matches = 0;
            foreach (var (lineGroupA, lineGroupB) in EnumerableExtensions.Zip(lineGroupsA, lineGroupsB))
            {
                // Counting stops at the first failing pair, so only an unbroken run from the first
                // group counts. Alignments are compared only when both groups have the same number
                // of fragments.
                if (!CompatibleTrigramFrequencies(lineGroupA, lineGroupB)) break;
                if (lineGroupA.Fragments.Count() == lineGroupB.Fragments.Count() && !CompatiblePageAlignments(lineGroupA, lineGroupB, a, b)) break;
                matches++;
            }

            return matches;
        }

        private static bool CompatibleTrigramFrequencies(LineGroup a, LineGroup b)
            => TrigramUtil.DiceCoefficient(a.SortedTrigramHashes, b.SortedTrigramHashes) >= 0.9f;

        private static bool CompatiblePageAlignments(LineGroup a, LineGroup b, PageState x, PageState y)
        {
            // Each side uses its own page width, and the alignments must match exactly and in the
            // same order.
            var alignmentsA = a.FragmentAlignments(x.PageSize.Width);
            var alignmentsB = b.FragmentAlignments(y.PageSize.Width);

            return alignmentsA.SequenceEqual(alignmentsB);
        }

        private static bool CompatibleFontKeys(LineGroup a, LineGroup b) => Enumerable.Zip(a.FontKeys, b.FontKeys).All(_ => FontKey.IsSimilarTo(_.First, _.Second));
    }
}
