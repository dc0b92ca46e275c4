using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.ChangeList.Layout
{
    /// <summary>
    /// Token rectangles are created using the mean horizontal baseline of their associated glyphs (as this generally
    /// produces the best looking result), but this can lead to neighbouring lines overlapping where the text contains
    /// diacritics above lower case letters and descenders below lower case letters. This class adjusts the rectangles
    /// to prevent them overlapping by moving the affected rectangles. Small horizontal gaps between neighbouring
    /// rectangles on the same line are closed in the same way. This is similar to the problem described on PDFBox:
    /// https://stackoverflow.com/questions/61351936/getting-the-exact-text-height-of-a-pdf-element-with-apache-pdfbox
    /// </summary>
    internal static class LineHeightAdjuster
    {
        /// <summary>
        /// Adjust the provided rectangles to ensure consecutive lines do not overlap. If overlapping is found then
        /// the rectangles are adjusted to adjacent lines to remove the overlap.
        /// </summary>
        public static IEnumerable<(TokenId, Rectangle)> AdjustRectangles(IEnumerable<(TokenId, Rectangle)> rectangles)
        {
            // Consecutive rectangles whose vertical overlap ratio exceeds 0.5 form one line, so
            // input must already be in reading order; a line break is only detected between
            // adjacent items.
            var lines = rectangles
                .GroupAdjacent((prev, next) => prev.Item2.VerticalOverlapRatio(next.Item2) > 0.5).Select(g => new Line(g))
                .ToList();

            foreach (var (a, b) in lines.SelectPairwise())
            {
                // Lines that barely share any horizontal extent, such as separate columns, are not
                // pulled together.
                if (a.HorizontalOverlapRatio(b) < 0.001)
                {
                    continue;
                }

                var aBottom = a.Bottom;
                var bTop = b.Top;
                // Only gaps of zero to 5 units are closed; lines already overlapping or further
                // apart are left untouched.
                if ((bTop < aBottom) || (aBottom + 5 < bTop))
                {
                    continue;
                }

                // Both edges move to the midpoint plus 0.01 so the lines overlap slightly rather
                // than leave a hairline gap; e.g. bottom 100, top 103 gives 1.51, so bottom
                // becomes 101.51 and top 101.49.
                var adjustment = (bTop - aBottom) / 2f + 0.01f;
                // Adjustments mutate the Line objects in the list, so a line adjusted as the lower
                // of one pair carries that change into the next pair.
                a.SetBottom(aBottom + adjustment);
                b.SetTop(bTop - adjustment);
            }

            return lines.SelectMany(CloseHorizontalGaps);
        }

        /// <summary>
        /// Closes small gaps between neighbouring rectangles on a line by moving both edges to meet in the middle.
        /// </summary>
        private static Line CloseHorizontalGaps(Line line)
        {
            var tokenRects = line.ToList();
            for (var i = 1; i < tokenRects.Count; i++)
            {
                var (prevId, prevRect) = tokenRects[i - 1];
                var (nextId, nextRect) = tokenRects[i];
                var prevRight = prevRect.Right;
                var nextLeft = nextRect.Left;
                // Same rule as for lines: only gaps from zero to 5 units between consecutive
                // tokens are closed, and overlapping tokens are skipped.
                if ((nextLeft < prevRight) || (prevRight + 5 < nextLeft))
                {
                    continue;
                }

                var adjustment = (nextLeft - prevRight) / 2f + 0.01f;
                tokenRects[i - 1] = (prevId, prevRect.With(right: prevRight + adjustment));
                tokenRects[i] = (nextId, nextRect.With(left: nextLeft - adjustment));
            }

            return new Line(tokenRects);
        }

        private class Line : IEnumerable<(TokenId TokenId, Rectangle Rect)>
        {
            private List<(TokenId TokenId, Rectangle Rect)> tokenRects;
            private readonly Rectangle boundingRectangle;

            public float Top => boundingRectangle.Top;

            public float Bottom => boundingRectangle.Bottom;

            public Line(IEnumerable<(TokenId TokenId, Rectangle Rect)> rectangles)
            {
                tokenRects = rectangles.ToList();
                boundingRectangle = Rectangle.BoundingRectangle(tokenRects.Select(p => p.Rect));
                // Snaps every token on the line to the shared bounding top and bottom so the line
                // has a single uniform height.
                SetTop(Top);
                SetBottom(Bottom);
            }

            /// <summary>
            /// The bounding rectangle is fixed at construction, so later SetTop or SetBottom calls
            /// do not change this overlap ratio or Top and Bottom.
            /// </summary>
            public float HorizontalOverlapRatio(Line a)
                => boundingRectangle.HorizontalOverlapRatio(a.boundingRectangle);

            public void SetTop(float top)
            {
                tokenRects = tokenRects.Select(r => (r.TokenId, r.Rect.With(top: top))).ToList();
            }

            public void SetBottom(float bottom)
            {
                tokenRects = tokenRects.Select(r => (r.TokenId, r.Rect.With(bottom: bottom))).ToList();
            }

            public IEnumerator<(TokenId TokenId, Rectangle Rect)> GetEnumerator() => tokenRects.GetEnumerator();

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();


            public override string ToString()
                => $"Line ({Top}, {Bottom})";
        }
    }

    internal static class RectangleExtensions
    {
        public static Rectangle With(this Rectangle r, float? left = null, float? right = null, float? top = null,
            float? bottom = null)
        {
            // Unspecified edges keep the original values; an explicit zero still replaces the edge
            // because only null falls back.
            return new Rectangle(left ?? r.Left, right ?? r.Right, top ?? r.Top, bottom ?? r.Bottom);
        }
    }
}
