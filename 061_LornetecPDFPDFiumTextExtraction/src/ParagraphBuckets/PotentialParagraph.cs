/*
 * Groups line buckets into a candidate paragraph and works out its text alignment. A paragraph
 * starts from one line through FromExtendedLineBucket and grows with AddLine, which asserts that
 * each added line shares the first line's all-caps-bold flag. SetTextAlignment compares each
 * line's margins with the paragraph's unrotated bounds, which are cached on first use, so it
 * belongs after all lines are added. AsParagraphBucket converts the whole candidate, while
 * PopFirstNLinesAsParagraphBucket returns the leading lines and keeps the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets
{
    public class PotentialParagraph
    {
        private List<ExtendedLineBucket> _extendedLineBuckets;

        private readonly bool _isAllCapsBold;
        private float _lineSpacing;
        private TextAlignment _textAlignment;
        private Rectangle? _bounds = null;
        private Rectangle? _unrotatedBounds = null;

        public IReadOnlyList<ExtendedLineBucket> ExtendedLineBuckets => _extendedLineBuckets;
        public bool IsAllCapsBold => _isAllCapsBold;

        public float LineSpacing
        {
            get => _lineSpacing;
            set => _lineSpacing = value;
        }

        public TextAlignment TextAlignment
        {
            get => _textAlignment;
            private set => _textAlignment = value;
        }

        private PotentialParagraph(ExtendedLineBucket extendedLineBucket)
        {
            _extendedLineBuckets = new List<ExtendedLineBucket> { extendedLineBucket };
            _isAllCapsBold = extendedLineBucket.IsAllCapsBold;
            // Spacing stays at 1 until a caller sets it.
            LineSpacing = 1;
        }

        public static PotentialParagraph FromExtendedLineBucket(ExtendedLineBucket extendedLineBucket)
        {
            return new PotentialParagraph(extendedLineBucket);
        }

        public ParagraphBucket AsParagraphBucket()
        {
            return new ParagraphBucket(
                ExtendedLineBuckets.Select(elb => elb.LineBucket).ToList(),
                ExtendedLineBuckets.Select(elb => elb.Top).ToList(),
                ExtendedLineBuckets.Select(elb => elb.Bottom).ToList(),
                null);
        }

        public ParagraphBucket PopFirstNLinesAsParagraphBucket(int n)
        {
            // At least one line must remain, so n has to be below the line count: with 5 lines, n
            // may be 0 to 4.
            Assert.That(n < ExtendedLineBuckets.Count, "n < ExtendedLineBuckets.Count");
            var result = new ParagraphBucket(
                ExtendedLineBuckets.Take(n).Select(elb => elb.LineBucket).ToList(),
                ExtendedLineBuckets.Take(n).Select(elb => elb.Top).ToList(), 
                ExtendedLineBuckets.Take(n).Select(elb => elb.Bottom).ToList(),
                null);
            // The popped lines leave this paragraph, which keeps lines n onward in their order.
            _extendedLineBuckets = ExtendedLineBuckets.Skip(n).ToList();
            return result;
        }

        public void AddLine(ExtendedLineBucket extendedLineBucket)
        {
            // A line whose all-caps-bold flag differs from the first line's fails this assertion.
            Assert.That(extendedLineBucket.IsAllCapsBold == IsAllCapsBold, "extendedLineBucket.IsAllCapsBold == IsAllCapsBold");
            _extendedLineBuckets.Add(extendedLineBucket);
        }
        
        /// <summary>
        /// Computed on first read and reused afterwards.
        /// </summary>
        private Rectangle Bounds => _bounds ??= Rectangle.BoundingRectangle(ExtendedLineBuckets.Select(lb => lb.Bounds));
        /// <summary>
        /// Rotation group 0 reuses Bounds, and any other group combines the lines' unrotated
        /// bounds. The group is read from the first line only.
        /// </summary>
        private Rectangle UnrotatedBounds => ExtendedLineBuckets[0].RotationGroup == 0 ? Bounds : _unrotatedBounds ??= Rectangle.BoundingRectangle(ExtendedLineBuckets.Select(lb => lb.UnrotatedBounds));

        public void SetTextAlignment()
        {
            TextAlignment = GetTextAlignment();
        }
        
        private TextAlignment GetTextAlignment()
        {
            var nLines = ExtendedLineBuckets.Count;

            // A single line counts as left-aligned without any measuring.
            if (nLines == 1)
            {
                return TextAlignment.Left;
            }
            // The width of the first line's first character is the tolerance within which a left
            // margin still counts as aligned. This needs that line to hold at least one character.
            var largestMarginWithoutAlignmentMarker = ExtendedLineBuckets[0].TextCharacters[0].Rectangle.Width;
            var (paraLeft, _, paraRight, _) = UnrotatedBounds;

            float leftMarginAbsoluteValue = 0;
            float centreMarginAbsoluteValue = 0;
            float rightMarginAbsoluteValue = 0;

            var nConsistentLeftMargin = 0;
            foreach (var lineBucket in ExtendedLineBuckets)
            {
                // A single list-item line makes the whole paragraph left-aligned.
                if (lineBucket.IsListItem)
                {
                    return TextAlignment.Left;
                }
                var (left, _, right, _) = lineBucket.UnrotatedBounds;
                var leftMargin = left - paraLeft;
                var rightMargin = paraRight - right;

                // The paragraph bounds enclose every line, so both margins are expected to be zero
                // or more.
                Assert.That(leftMargin >= 0 && rightMargin >= 0, "leftMargin >= 0 && rightMargin >= 0");

                nConsistentLeftMargin +=
                    leftMargin <= largestMarginWithoutAlignmentMarker ? 1 : 0; // Allow for minor inconsistent markers
                leftMarginAbsoluteValue += leftMargin;
                rightMarginAbsoluteValue += rightMargin;
                centreMarginAbsoluteValue += Math.Abs(leftMargin - rightMargin);
            }

            // Left wins outright when more than nLines minus max(1, a quarter of nLines) lines sit
            // within tolerance. For example, 4 lines need all 4 and 8 lines need 7.
            if (nConsistentLeftMargin > nLines - Math.Max(1, 0.25 * nLines))
            {
                return TextAlignment.Left;
            }

            // Otherwise the smallest summed measure decides the alignment: small left margins mean
            // left, small right margins mean right, and small left-right differences mean centre.
            return new List<(TextAlignment, float)>
                {
                    (TextAlignment.Left, leftMarginAbsoluteValue),
                    (TextAlignment.Centre, centreMarginAbsoluteValue),
                    (TextAlignment.Right, rightMarginAbsoluteValue)
                }
                .ArgMin(pair => pair.Item2)
                .Item1;
        }
        
    }
}
