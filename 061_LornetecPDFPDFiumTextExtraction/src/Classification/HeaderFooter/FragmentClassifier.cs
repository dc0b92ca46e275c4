/*
 * Position helpers for fragments: a comparison that orders fragments by vertical position and
 * settles vertical overlaps by horizontal offset, and a classification of a fragment's horizontal
 * alignment against the page width.
 */
using Lornetec.PDF.PDFiumTextExtraction.Fragments;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    internal static class FragmentClassifier
    {
        // Compares two fragments by their position on the page.
        public static int CompareByPosition(this Fragment a, Fragment b)
        {
            var rectangleA = a.Rectangle;
            var rectangleB = b.Rectangle;

            if (ReferenceEquals(a, b))
            {
                return 0;
            }

            // A comes first when it ends at or before B's top edge, and the mirrored test follows
            // for B.
            if (rectangleA.Bottom <= rectangleB.Top)
            {
                return -1;
            }

            if (rectangleB.Bottom <= rectangleA.Top)
            {
                return 1;
            }

            // When the rectangles overlap vertically, the one further left comes first only if its
            // top plus half its height is still above the other's bottom. Otherwise it sorts
            // after.
            if (rectangleA.Left < rectangleB.Left)
            {
                var adjustment = 0.5 * rectangleA.Height;
                if (rectangleA.Top + adjustment < rectangleB.Bottom)
                {
                    return -1;
                }

                return 1;
            }

            if (rectangleB.Left < rectangleA.Left)
            {
                var adjustment = 0.5 * rectangleB.Height;
                if (rectangleB.Top + adjustment < rectangleA.Bottom)
                {
                    return 1;
                }

                return -1;
            }

            // Equal left edges fall back to comparing tops; equal tops give 0.
            if (rectangleA.Top < rectangleB.Top)
            {
                return -1;
            }

            if (rectangleB.Top < rectangleA.Top)
            {
                return 1;
            }

            return 0;
        }

        public static PageAlignment Typify(this Fragment block, float pageWidth)
        {
            var rectangle = block.Rectangle;

            // |Left + Right − pageWidth| < 0.1·pageWidth means the block's centre is within 5% of
            // the page centre. For example, on width 600 a block spanning 250–350 is centred.
            if (rectangle.Width < 0.6 * pageWidth
                // block is toward the middle
                && (System.Math.Abs(rectangle.Left + rectangle.Right - pageWidth) < 0.1 * pageWidth))
            {
                return PageAlignment.Centred;
            }

            // Right-aligned needs the left margin to exceed the right margin by at least 5% of the
            // width. For example, on width 600 a block spanning 400–580 qualifies, since 400 ≥ 20
            // + 30.
            if (rectangle.Left >= pageWidth - rectangle.Right + (pageWidth*0.05))
            {
                return PageAlignment.Right;
            }

            return PageAlignment.Left;
        }
    }
}
