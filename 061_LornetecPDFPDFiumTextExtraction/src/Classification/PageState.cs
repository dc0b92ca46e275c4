/*
 * Holds one page's header and footer candidates for comparison with other pages. Construction
 * takes the fragments lying wholly within two fifths of the height from either end of the page. It
 * sorts header candidates by ascending ordering key and footer candidates by descending key. For
 * each candidate it precomputes a sorted n-gram hash list over case- and digit-normalised text.
 * The public match-region counts are set elsewhere to mark how many leading ordered candidates are
 * header or footer. ToPageClassificationResult then splits the page into header, footer and body
 * by those counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification
{
    public class PageState
    {
        public readonly IReadOnlyList<Fragment> PageFragments;
        public readonly Rectangle PageBoundingRectangle;

        /// <summary>
        /// A third of the page height in from Top and from Bottom; the constructor only stores
        /// these and uses the wider two-fifths limits to pick candidates.
        /// </summary>
        public readonly double MaximumHeaderRegionEnd;
        public readonly double MinimumFooterRegionStart;

        /// <summary>
        /// Indices into PageFragments. Entry i of each hash list below belongs to entry i of its
        /// index list, and that shared position is the candidate index that
        /// HeaderFooterDetectionFragmentMatch.Check takes.
        /// </summary>
        public readonly IReadOnlyList<int> HeaderCandidateFragmentIndicesOrdered;
        public readonly IReadOnlyList<IReadOnlyList<int>> HeaderCandidatesNGramHashesOrdered;
        public readonly IReadOnlyList<int> FooterCandidateFragmentIndicesOrdered;
        public readonly IReadOnlyList<IReadOnlyList<int>> FooterCandidatesNGramHashesOrdered;

        /// <summary>
        /// The length of the leading run of ordered candidates to classify; both start at 0,
        /// meaning none.
        /// </summary>
        public int HeaderMatchRegionCandidateCount;
        public int FooterMatchRegionCandidateCount;

        public static PageState InitialStateFor(IReadOnlyList<Fragment> pageFragments, Rectangle pageBoundingRectangle)
        {
            return new PageState(pageFragments, pageBoundingRectangle);
        }

        /// <summary>
        /// Top with Left scaled by 1/6000 as a tie-break. For example, Top 50 and Left 300 give
        /// 50.05, which still sorts before Top 51 at any Left below 6000.
        /// </summary>
        public static double CandidateOrderingKey(Fragment candidateFragment)
        {
            return candidateFragment.Rectangle.Top
                        + candidateFragment.Rectangle.Left * (1.0 / 6000.0);
        }

        private PageState(IReadOnlyList<Fragment> pageFragments, Rectangle pageBoundingRectangle)
        {
            PageFragments = pageFragments;
            PageBoundingRectangle = pageBoundingRectangle;

            MaximumHeaderRegionEnd    = PageBoundingRectangle.Top + PageBoundingRectangle.Height / 3f;
            MinimumFooterRegionStart = PageBoundingRectangle.Bottom - PageBoundingRectangle.Height / 3f;
            // For Top 0 and Height 500, a header candidate needs a Bottom below 200, and a footer
            // candidate a Top above Bottom - 200.
            float upperHeaderOverlapDelimiter    = PageBoundingRectangle.Top    + PageBoundingRectangle.Height * 2f / 5f;
            float lowerFooterOverlapDelimiter    = PageBoundingRectangle.Bottom - PageBoundingRectangle.Height * 2f / 5f;

            var  headerCandidateFragmentIndicesOrdered = new List<int>(PageFragments.Count / 16);
            var  footerCandidateFragmentIndicesOrdered = new List<int>(PageFragments.Count / 16);
            for (int index = 0; index < PageFragments.Count; ++index)
            {
                Fragment pageFragment = PageFragments[index];
                // A fragment must lie wholly inside a zone. The else-if keeps the two lists
                // disjoint, which the assertions in ToPageClassificationResult depend on.
                if (pageFragment.Rectangle.Bottom < upperHeaderOverlapDelimiter)
                {
                    headerCandidateFragmentIndicesOrdered.Add(index);
                }
                else if (pageFragment.Rectangle.Top > lowerFooterOverlapDelimiter)
                {
                    footerCandidateFragmentIndicesOrdered.Add(index);
                }
            }
            int  headerCandidateFragmentIndicesOrderedCompare(int a, int b) { return                      CompareCandidateFragmentsOrdered(PageFragments[a], PageFragments[b]); }
            // The negated comparison sorts footer candidates by descending key, starting from the
            // largest Top.
            int footerCandidateFragmentIndicesOrderedCompare(int a, int b) { return -CompareCandidateFragmentsOrdered(PageFragments[a], PageFragments[b]); }
            headerCandidateFragmentIndicesOrdered.Sort(  headerCandidateFragmentIndicesOrderedCompare);
            footerCandidateFragmentIndicesOrdered.Sort(footerCandidateFragmentIndicesOrderedCompare);
            HeaderCandidateFragmentIndicesOrdered = headerCandidateFragmentIndicesOrdered;
            FooterCandidateFragmentIndicesOrdered = footerCandidateFragmentIndicesOrdered;

            // Both factories do the same work. ConvertAll keeps order, so hash list i stays paired
            // with index list i.
            List<int>         headerCandidatesNGramHashesOrderedFactory(int fragmentIndex) { return ComputeNGramHashesOrdered(PageFragments[fragmentIndex]); }
            List<int> footerCandidatesNGramHashesOrderedFactory(int fragmentIndex) { return ComputeNGramHashesOrdered(PageFragments[fragmentIndex]); }
            HeaderCandidatesNGramHashesOrdered = headerCandidateFragmentIndicesOrdered
                                           .ConvertAll(  headerCandidatesNGramHashesOrderedFactory);
            FooterCandidatesNGramHashesOrdered = footerCandidateFragmentIndicesOrdered
                                           .ConvertAll(footerCandidatesNGramHashesOrderedFactory);
        }

        private static int CompareCandidateFragmentsOrdered(Fragment a, Fragment b)
        {
            var keyA = CandidateOrderingKey(a);
            var keyB = CandidateOrderingKey(b);
            return keyA.CompareTo(keyB);
        }

        /// <summary>
        /// Lowercases letters invariantly, drops spaces, and replaces each digit run with as many
        /// '0's as it had digits, but at least three. Spaces do not end a digit run, so 'Page 7 of
        /// 12' and 'Page 10 of 12' both become 'page000of000' and give the same n-grams.
        /// </summary>
        private static IEnumerable<char> FragmentCharactersForNGramGeneration(Fragment fragment)
        {
            int digitRunLength = 0;
            foreach (var textCharacter in fragment.TextCharacters) {
                char testCharacter = textCharacter.Character;
                if (Char.IsDigit(testCharacter)) {
                    ++digitRunLength;
                    continue;
                }
                if (testCharacter == ' ')
                { // don't accumulate so don't zero
                    continue;
                }
                if (digitRunLength > 0)
                {
                    if (digitRunLength < 3) { digitRunLength = 3; }
                    for (int digitCharacterRemainingSkipCount = 0; digitCharacterRemainingSkipCount < digitRunLength; ++digitCharacterRemainingSkipCount)
                    {
                        yield return '0'; // substitute digits
                    }
                    digitRunLength = 0;
                }
                char candidateCharacter = Char.ToLowerInvariant(testCharacter);
                yield return candidateCharacter;
            }
            // Flushes a digit run that reaches the end of the text, since no following character
            // emitted it inside the loop.
            if (digitRunLength > 0) {
                if (digitRunLength < 3) { digitRunLength = 3; }
                for (int digitCharacterRemainingSkipCount = 0; digitCharacterRemainingSkipCount < digitRunLength; ++digitCharacterRemainingSkipCount) {
                    yield return '0'; // substitute digits
                }
            }
        }

        /// <summary>
        /// Produces sorted hashes of N-grams, with long runs of repeated hashes trimmed, and finally
        ///   includes an accumulated hash of all the combined N-grams.
        /// </summary>
        public static List<int> ComputeNGramHashesOrdered(Fragment fragment)
        {
            // The assertion at the end requires this estimate to cover the final count, including
            // the appended accumulated hash.
            int capacityEstimate = fragment.TextCharacters.Count
                                 + fragment.TextCharacters.CountChanges(textCharacter => Char.IsDigit(textCharacter.Character))
                                 + 2 + 2 + 1;
            var hashes = new List<int>(capacityEstimate);
            int ngramHashGatheringAccumulator = 0;
            foreach (string ngramASCII in FragmentCharactersForNGramGeneration(fragment).NGrams(3, true))
            {
                // string.GetHashCode is not guaranteed stable across processes, so these lists are
                // only comparable within one run.
                int ngramHashCandidate = ngramASCII.GetHashCode();
                hashes.Add(ngramHashCandidate);
                // Folded in text order before sorting, so the accumulator depends on n-gram order,
                // unlike the sorted list.
                ngramHashGatheringAccumulator = unchecked(ngramHashGatheringAccumulator * 397 ^ ngramHashCandidate);
            }
            hashes.Sort();

            // In-place compaction that keeps at most four copies of any hash: the first copy, plus
            // repeats while equalRunLength rises to 3. removedEqualCount is the write position and
            // ends as the kept count, so six equal hashes leave four.
            int previousNGramHash = int.MaxValue;
            int equalRunLength = 0;
            int removedEqualCount = 0;
            for (int index = 0; index < hashes.Count; ++index)
            {
                int ngramHashCandidate = hashes[index];
                if (ngramHashCandidate != previousNGramHash)
                {
                    previousNGramHash = ngramHashCandidate;
                    equalRunLength = 0;
                    if (removedEqualCount != index)
                    {
                        hashes[removedEqualCount] = ngramHashCandidate;
                    }

                    ++removedEqualCount;
                }
                else if (equalRunLength <= 2)
                {
                    ++equalRunLength;
                    if (removedEqualCount != index)
                    {
                        hashes[removedEqualCount] = ngramHashCandidate;
                    }

                    ++removedEqualCount;
                }
            }
            if (removedEqualCount != hashes.Count)
            {
                hashes.RemoveRange(removedEqualCount, hashes.Count - removedEqualCount);
            }
            // Appended after sorting and trimming, so it always sits at Count - 1, where Check
            // reads it.
            hashes.Add(ngramHashGatheringAccumulator);
            // Releases storage when more than half of the capacity would stay unused.
            if (hashes.Capacity > 2 * hashes.Count)
            {
                hashes.Capacity = hashes.Count;
            }
            Assert.That(capacityEstimate >= hashes.Count, "capacityEstimate >= ngramHashes.Count");
            return hashes;
        }

        public PageHeaderFooterClassification ToPageClassificationResult()
        {
            bool isHeaderInconclusive   = this.HeaderMatchRegionCandidateCount != 0;
            bool isFooterInconclusive   = this.FooterMatchRegionCandidateCount != 0;
            if (!(     isHeaderInconclusive
                    || isFooterInconclusive))
            { // then all safely body
                return new PageHeaderFooterClassification(
                    header: new List<Fragment>(),
                    footer: new List<Fragment>(),
                    body:   PageFragments.ToList());
            }
            // Take stops at the list length, so a count larger than the list takes every
            // candidate.
            HashSet<int> headerFragmentIndicesSet  = isHeaderInconclusive ? new HashSet<int>(HeaderCandidateFragmentIndicesOrdered.Take(  HeaderMatchRegionCandidateCount)) : null;
            HashSet<int> footerFragmentIndicesSet  = isFooterInconclusive ? new HashSet<int>(FooterCandidateFragmentIndicesOrdered.Take(  FooterMatchRegionCandidateCount)) : null;
            int   remainingHeaderFragmentsCount = isHeaderInconclusive ? headerFragmentIndicesSet.Count : 0;
            int   remainingFooterFragmentsCount = isFooterInconclusive ? footerFragmentIndicesSet.Count : 0;
            var headerFragments                 = new List<Fragment>(remainingHeaderFragmentsCount);
            var footerFragments                 = new List<Fragment>(remainingFooterFragmentsCount);
            var bodyFragments                   = new List<Fragment>(this.PageFragments.Count - remainingHeaderFragmentsCount - remainingFooterFragmentsCount);
            // Walks the fragments in page order, so each output list keeps the original order.
            // Header membership is tested first, and the remaining counters skip set lookups once
            // every chosen index has been seen.
            for (int fragmentIndex = 0; fragmentIndex < this.PageFragments.Count; ++fragmentIndex)
            {
                Fragment fragment = this.PageFragments[fragmentIndex];
                if (remainingHeaderFragmentsCount > 0 && headerFragmentIndicesSet.Contains(fragmentIndex))
                {
                    headerFragments.Add(fragment);
                    --remainingHeaderFragmentsCount;
                }
                else if (remainingFooterFragmentsCount > 0 && footerFragmentIndicesSet.Contains(fragmentIndex))
                {
                    footerFragments.Add(fragment);
                    --remainingFooterFragmentsCount;
                }
                else
                {
                    bodyFragments.Add(fragment);
                }
            }
            // These checks hold because every chosen index is distinct and within PageFragments,
            // and the header and footer lists never share an index.
            Assert.That(remainingHeaderFragmentsCount == 0, "remainingHeaderFragmentsCount == 0");
            Assert.That(remainingFooterFragmentsCount == 0, "remainingFooterFragmentsCount == 0");
            Assert.That(headerFragments.Count == (headerFragmentIndicesSet?.Count ?? 0), "headerFragments.Count == (headerFragmentIndicesSet?.Count ?? 0)");
            Assert.That(footerFragments.Count == (footerFragmentIndicesSet?.Count ?? 0), "footerFragments.Count == (footerFragmentIndicesSet?.Count ?? 0)");
            Assert.That(headerFragments.Count + footerFragments.Count + bodyFragments.Count == this.PageFragments.Count, "headerFragments.Count + footerFragments.Count + bodyFragments.Count == PageFragments.Count");
            return new PageHeaderFooterClassification(header: headerFragments, footer: footerFragments, body: bodyFragments);
        }
    }
}
