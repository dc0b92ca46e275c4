using System.Linq;
using Lornetec.PDF.Common.Primitives;

namespace Lornetec.PDF.PDFiumTextExtraction.Fragments
{
    public static partial class Fragmentation
    {
        private sealed partial class MergedFragment
        {
            /// <summary>A merge chain started from one fragment, which ToFragment gives back unchanged.</summary>
            private MergedFragment(Fragment fragment, double pageSizeRatio)
                : base(fragment.FirstCharacterIndex, fragment.TextCharacters, fragment.Rectangle, fragment.UntransformedRectangle)
            {
                originalFragment = fragment;
                this.pageSizeRatio = pageSizeRatio;
                GuessedFontSize = GuessFragmentFontSize(fragment, pageSizeRatio);
            }

            /// <summary>
            /// The characters of this chain followed by those of the next fragment, bounded by both
            /// boxes; the font size guess is the character-weighted mean of the two guesses.
            /// </summary>
            private MergedFragment(MergedFragment merged, Fragment next)
                : base(merged.FirstCharacterIndex,
                    merged.TextCharacters.Concat(next.TextCharacters).ToArray(),
                    Rectangle.BoundingRectangle(new[] { merged.Rectangle, next.Rectangle }),
                    Rectangle.BoundingRectangle(new[] { merged.UntransformedRectangle, next.UntransformedRectangle }))
            {
                originalFragment = null;
                pageSizeRatio = merged.pageSizeRatio;
                var nextFontSize = GuessFragmentFontSize(next, pageSizeRatio);
                GuessedFontSize = (merged.GuessedFontSize * merged.TextCharacters.Count + nextFontSize * next.TextCharacters.Count)
                                  / (merged.TextCharacters.Count + next.TextCharacters.Count);
            }
        }
    }
}
