/*
 * Groups the fragments of one text line and answers questions about it: its combined bounds, its
 * rotation group, its characters in order, and how much whitespace comes before the first visible
 * character. Bounds are computed once in the constructor, while the unrotated bounds and the
 * leading whitespace count are computed on first use and then cached.
 */
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Extensions;
using System.Collections.Generic;
using System.Linq;

namespace Lornetec.PDF.PDFiumTextExtraction {
    public class LineBucket {
        public readonly Rectangle Bounds;
        public readonly IReadOnlyList<Fragment> LineFragments;

        private int? _leadingWhiteSpaceCount;
        private Rectangle _unrotatedBounds;

        public LineBucket(IReadOnlyList<Fragment> lineFragments) {
            LineFragments = lineFragments;
            Bounds = Rectangle.BoundingRectangle(LineFragments.Select(lineFragment => lineFragment.Rectangle));
        }

        public override string ToString() {
            return $"LineBucket {{\"{
                TextCharacters().Select(tc => tc.Character).StringConcat()
            }\"}}";
        }

        public IEnumerable<PDFiumDocument.TextCharacter> TextCharacters() =>
			LineFragments.SelectMany(frag => frag.TextCharacters);

        /// <summary>
        /// Assumes at least one fragment with at least one character, because the first character's
        /// group stands for the whole line; an empty list throws.
        /// </summary>
        public int RotationGroup => LineFragments[0].TextCharacters[0].RotationGroup;

		public Rectangle UnrotatedBounds {
			get {
				if (RotationGroup == 0) {
					return Bounds;
				}
				else {
					// Rotated lines take the bounding box of the fragments' untransformed
					// rectangles, stored in the field on the first call and reused after that.
					return _unrotatedBounds ?? (
						_unrotatedBounds = Rectangle.BoundingRectangle(LineFragments.Select(frag => frag.UntransformedRectangle))
					);
				}
			}
		}

        /// <summary>
        /// Counted once and cached. For example, the characters " ", " ", "A" give 2.
        /// </summary>
        public int LeadingWhiteSpaceCharCount => _leadingWhiteSpaceCount
            ?? (_leadingWhiteSpaceCount = TextCharacters().TakeWhile(tc => tc.IsWhitespace()).Count()).Value;

        public IEnumerable<PDFiumDocument.TextCharacter> WhiteSpaceTrimmedTextCharacters() {
            return TextCharacters().Skip(LeadingWhiteSpaceCharCount);
        }

        public PDFiumDocument.TextCharacter FirstNonWhiteSpaceTextCharacter() {
            // First throws on an empty sequence, so a line that is empty or all whitespace returns
            // null.
            try {
                return WhiteSpaceTrimmedTextCharacters().First();
            }
            catch (System.InvalidOperationException) {
                return null;
            }
        }

        public string FirstNonWhiteSpaceCodePoint() {
            // A code point may be represented as 2 UTF-16 characters (a surrogate pair), so the first two
            // characters are taken to read the whole code point.
            return UnicodeTools.CodePointAtIndex(WhiteSpaceTrimmedTextCharacters().Take(2).Select(tc => tc.Character).StringConcat(), 0);
        }
    }
}
