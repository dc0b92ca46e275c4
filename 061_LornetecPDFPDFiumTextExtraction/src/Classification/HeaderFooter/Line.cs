/*
 * Holds one text line's fragments for header and footer detection. The fragment list is copied in
 * the constructor. On first use, the line derives its bounding rectangle, a font key for each
 * fragment, a trigram hash list for each fragment, an alignment for each fragment and a vertical
 * band. Each derived value is stored in a field and returned unchanged on later calls.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    public class Line
    {
        private readonly IReadOnlyList<Fragment> fragments;

        public IReadOnlyList<Fragment> Fragments => fragments;

        private Rectangle rectangle;
        private List<FontKey> fontKeys;
        private List<List<int>> sortedTrigramHashes;
        private List<PageAlignment> fragmentAlignments;

        public Line(IEnumerable<Fragment> fragments)
        {
            this.fragments = fragments.ToList();
        }

        public Rectangle Rectangle => rectangle ?? (rectangle = Rectangle.BoundingRectangle(Fragments.Select(frag => frag.Rectangle)));

        public IReadOnlyList<FontKey> FontKeys => fontKeys ?? (fontKeys = Fragments.Select(frag => frag.FontSettings()).Select(FontKey.FromFontSettings).ToList());

        /// <summary>
        /// There is one hash list per fragment, in fragment order, and LineGroup flattens these
        /// into a single list.
        /// </summary>
        public IReadOnlyList<IReadOnlyList<int>> SortedTrigramHashes => sortedTrigramHashes ?? (sortedTrigramHashes = Fragments.Select(frag => frag.Text).Select(_ => _.TrigramHashes()).Select(_ => _.ToList()).ToList());

        /// <summary>
        /// The list is built for the width passed on the first call, and that same list is returned
        /// on later calls whatever width they pass.
        /// </summary>
        public IEnumerable<PageAlignment> FragmentAlignments(float pageWidth)
            => fragmentAlignments ?? (fragmentAlignments = Fragments.Select(frag => frag.Alignment(pageWidth)).ToList());

        private (float Top, float Bottom)? verticalBoundsWithLeeway;

        public (float Top, float Bottom) VerticalBoundsWithLeeway()
        {
            if (verticalBoundsWithLeeway != null)
            {
                return verticalBoundsWithLeeway.Value;
            }

            // The band's top is Rectangle.Top plus 10% of the first fragment's height, and its
            // bottom is the highest per-fragment mode of character origin Y less 5% of the last
            // fragment's height. For example, heights 10 and 8 give slack 1 and footerSlack 0.4. A
            // line with no fragments throws here on Fragments[0].
            var slack = 0.1f * Fragments[0].Rectangle.Height;
            var footerSlack = 0.05f * Fragments.LastItem().Rectangle.Height;
            var lineBottom = this.Fragments.Max(frag => frag.TextCharacters.Mode(tc => tc.Origin.Y)) - footerSlack;

            verticalBoundsWithLeeway = (Rectangle.Top + slack, lineBottom);
            return verticalBoundsWithLeeway.Value;
        }

        public override string ToString()
        {
            var fragments = string.Join(" | ", this.Fragments.Select(frag => frag.Text));
            return $"Line: {fragments} ";
        }
    }
}
