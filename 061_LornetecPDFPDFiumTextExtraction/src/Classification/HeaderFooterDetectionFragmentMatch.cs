/*
 * Decides whether two candidate fragments hold the same repeated text. Their top and bottom edges
 * must first line up, either directly or relative to each page's origin Y. Then their n-gram hash
 * lists from PageState are compared; the last entry of each list is an accumulated hash of the
 * whole text. Equal accumulated hashes accept at once. Otherwise a length ratio test, a tighter
 * position test and a bounded count of differing hashes decide. Each index argument picks an entry
 * from its parallel hash list, so it must be a valid position there.
 */
using System;
using System.Collections.Generic;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification
{
    public static class HeaderFooterDetectionFragmentMatch
    {
        public static bool Check(Fragment firstFragment, int  firstCandidateIndex,  IReadOnlyList<IReadOnlyList<int>> firstCandidatesNGramHashesOrdered,
                                 Fragment secondFragment, int secondCandidateIndex, IReadOnlyList<IReadOnlyList<int>> secondCandidatesNGramHashesOrdered,
                                 double firstCandidateOriginY, double secondCandidateOriginY)
        {
            float maximumAcceptableTopDifference    =                      18f;
            float maximumAcceptableBottomDifference =                      18f;
            // The average of the two limits, so with both at 18 the centre limit is also 18.
            float maximumAcceptableCentreDifference = 0.5f * maximumAcceptableTopDifference
                                                    + 0.5f * maximumAcceptableBottomDifference;
            double maximumAcceptablePageCentreDifference = 72.0;
            // Edges more than 18 apart can still match if each page's origin Y accounts for the
            // offset. The two origins must lie within 72 of each other, and each edge measured
            // from its own origin must agree within 18.
            if (       Math.Abs(firstFragment.Rectangle.Top    - secondFragment.Rectangle.Top)    > maximumAcceptableTopDifference
                    || Math.Abs(firstFragment.Rectangle.Bottom - secondFragment.Rectangle.Bottom) > maximumAcceptableBottomDifference
                ) // then uses its local page origin keys
            {
                if (   Math.Abs(firstCandidateOriginY - secondCandidateOriginY) > maximumAcceptablePageCentreDifference
                    || Math.Abs(firstFragment.Rectangle.Top    - firstCandidateOriginY - (secondFragment.Rectangle.Top    - secondCandidateOriginY)) > maximumAcceptableCentreDifference
                    || Math.Abs(firstFragment.Rectangle.Bottom - firstCandidateOriginY - (secondFragment.Rectangle.Bottom - secondCandidateOriginY)) > maximumAcceptableCentreDifference
                   ) { return false; }
            }
            // The last position, IndexMax, holds the accumulated hash; the sorted n-gram hashes
            // occupy the positions below it.
            IReadOnlyList<int> firstCandidateNGramHashesOrdered  = firstCandidatesNGramHashesOrdered [firstCandidateIndex];
            IReadOnlyList<int> secondCandidateNGramHashesOrdered = secondCandidatesNGramHashesOrdered[secondCandidateIndex];
            int  firstCandidateIndexMax = firstCandidateNGramHashesOrdered .Count - 1;
            int secondCandidateIndexMax = secondCandidateNGramHashesOrdered.Count - 1;
            var shorterFragmentTextLength = Math.Min(firstFragment.TextCharacters.Count, secondFragment.TextCharacters.Count);
            // Equal counts and equal accumulated hashes are taken as identical normalised text.
            // For texts of 4 characters or fewer, the rectangles must also agree within 8.
            if (       firstCandidateIndexMax == secondCandidateIndexMax
                    && firstCandidateNGramHashesOrdered [firstCandidateIndexMax]
                    == secondCandidateNGramHashesOrdered[secondCandidateIndexMax]
               )
            { // then accept outright, unless the text is very short and the rectangles differ noticeably
                if (       shorterFragmentTextLength <= 4
                        && !    firstFragment.Rectangle.ApproximatelyEquals(secondFragment.Rectangle,
                                   8f /* tolerance */)
                   ) { return false; }
                return true;
            }
            // Without an accumulated match, texts of 6 or fewer characters are never accepted.
            if (shorterFragmentTextLength <= 6
                ) { return false; }
            // Rejects when the counts differ by more than a fifth of the smaller one. For example,
            // 20 and 24 pass because 5 × 4 = 20 is not above 20, while 20 and 25 fail.
            if (5 * Math.Abs(firstCandidateIndexMax - secondCandidateIndexMax) > Math.Min(firstCandidateIndexMax, secondCandidateIndexMax))
            {
                // then lengths are too different, definitely not a match...
                return false;
            }
            // The same origin-relative fallback as above, but with the tighter 8-unit limit that
            // applies whenever the texts are not identical.
            if (    Math.Abs(firstFragment.Rectangle.Top    - secondFragment.Rectangle.Top)    > 8f
                 || Math.Abs(firstFragment.Rectangle.Bottom - secondFragment.Rectangle.Bottom) > 8f
               )
            { // then uses its local page origin keys
                if (   Math.Abs(firstCandidateOriginY - secondCandidateOriginY) > maximumAcceptablePageCentreDifference
                    || Math.Abs(firstFragment.Rectangle.Top    - firstCandidateOriginY - (secondFragment.Rectangle.Top    - secondCandidateOriginY)) > 8d
                    || Math.Abs(firstFragment.Rectangle.Bottom - firstCandidateOriginY - (secondFragment.Rectangle.Bottom - secondCandidateOriginY)) > 8d
                   ) { return false; }
            }
            // The allowed difference grows with the smaller count: 7 up to 12, 10 up to 21, then
            // (min + 10) × 2 / 5 with integer division. For example, 22 gives 12 and 40 gives 20.
            int maximumAcceptableEditDistance;
            if (Math.Min(firstCandidateIndexMax, secondCandidateIndexMax) <= 12)
            {
                maximumAcceptableEditDistance = 7;
            }
            else if (Math.Min(firstCandidateIndexMax, secondCandidateIndexMax) <= 21)
            {
                maximumAcceptableEditDistance = 10;
            }
            else
            {
                maximumAcceptableEditDistance = (Math.Min(firstCandidateIndexMax, secondCandidateIndexMax) + 10) * 2 / 5;
            }
            int editDistance = 0;
            int firstIndex = 0;
            int secondIndex = 0;
            // A merge walk over both sorted lists that stops before the accumulated hash. Equal
            // hashes advance both sides. A mismatch counts one difference and advances the side
            // holding the smaller hash, so the total counts hashes present in only one list, and
            // the walk quits early once the limit is passed.
            while(firstIndex < firstCandidateIndexMax && secondIndex < secondCandidateIndexMax)
            {
                int firstCandidateHash = firstCandidateNGramHashesOrdered[firstIndex];
                int secondCandidateHash = secondCandidateNGramHashesOrdered[secondIndex];
                if (firstCandidateHash == secondCandidateHash)
                {
                    ++firstIndex;
                    ++secondIndex;
                    continue;
                }
                ++editDistance;
                if (editDistance > maximumAcceptableEditDistance)
                { // early exit
                    return false;
                }
                if (firstCandidateHash < secondCandidateHash)
                {
                    ++firstIndex;
                }
                else
                {
                    ++secondIndex;
                }
            }
            // Hashes left over on either side after the walk have no partner, and each adds one
            // difference.
            editDistance += (firstCandidateIndexMax - firstIndex) + (secondCandidateIndexMax - secondIndex);
            return editDistance <= maximumAcceptableEditDistance;
        }
    }
}
