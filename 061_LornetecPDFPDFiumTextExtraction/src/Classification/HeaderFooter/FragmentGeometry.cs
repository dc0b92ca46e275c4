/*
 * Geometric helpers on fragment rectangles. One is a comparison that orders fragments roughly in
 * reading order; the other guesses whether a fragment sits left, centred or right on the page.
 */
using System;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    internal static class FragmentGeometry
    {
        public static int NaiveReadingOrderComparison(Fragment firstFragment, Fragment secondFragment)
        {
            Rectangle rL = firstFragment.Rectangle;
            Rectangle rR = secondFragment.Rectangle;
            if (ReferenceEquals(firstFragment, secondFragment))
            {
                return 0;
            }

            // Boxes that don't overlap vertically are ordered by their Top-to-Bottom position
            // alone. Horizontal position only matters once they overlap.
            if (rL.Bottom <= rR.Top)
            {
                return -1;
            }

            if (rR.Bottom <= rL.Top)
            {
                return 1;
            }

            // With overlap, the fragment further left goes first unless the other reaches too
            // high. rL Top 100, Height 20 against rR Top 110, Bottom 130 gives 110 < 130, so -1.
            // If rR spans 90 to 105 instead, 110 < 105 fails and rR goes first.
            if (rL.Left < rR.Left)
            {
                {
                    double margin = 0.5 * rL.Height;
                    if (rL.Top + margin < rR.Bottom)
                    {
                        return -1;
                    }
                }

                return 1;
            }

            if (rR.Left < rL.Left)
            {
                {
                    double margin = 0.5 * rR.Height;
                    if (rR.Top + margin < rL.Bottom)
                    {
                        return 1;
                    }
                }

                return -1;
            }

            // Equal Left values fall back to comparing Top, and the result is 0 only when Top also
            // ties.
            if (rL.Top < rR.Top)
            {
                return -1;
            }

            if (rR.Top < rL.Top)
            {
                return 1;
            }

            return 0;
        }

        public static PageAlignment GuessPageAlignment(Fragment fragment, float pageWidth)
        {
            Rectangle r = fragment.Rectangle;

            // Centred means narrower than 60% of the page with a midpoint within 5% of the page
            // midpoint, because |L + R - W| < 0.1W halves to that.
            if (r.Width < 0.6 * pageWidth
                && Math.Abs(r.Left + r.Right - pageWidth) < 0.1 * pageWidth)
            {
                return PageAlignment.Centred;
            }

            // Right needs the left gap to exceed the right gap by 5% of the width: W 600, L 400, R
            // 580 gives 400 >= 20 + 30.
            if (r.Left >= pageWidth - r.Right + pageWidth * 0.05)
            {
                return PageAlignment.Right;
            }

            return PageAlignment.Left;
        }
    }
}
