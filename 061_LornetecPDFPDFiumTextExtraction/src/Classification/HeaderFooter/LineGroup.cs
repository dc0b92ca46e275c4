/*
 * Combines consecutive Line objects into one unit that is compared across pages. The constructor
 * gathers every fragment's trigram hashes from all lines into one list passed through Ordered().
 * The rectangle is cached on first use, while fragments, font keys and alignments are flattened
 * from the lines again on each call.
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
    public class LineGroup
    {
        private readonly IReadOnlyList<Line> lines;
        private readonly IReadOnlyList<int> sortedTrigramHashes;

        public IReadOnlyList<Line> Lines => lines;

        public IReadOnlyList<int> SortedTrigramHashes => sortedTrigramHashes;

        public LineGroup(IEnumerable<Line> lines)
        {
            this.lines = lines.ToList();
            sortedTrigramHashes = Lines
                .SelectMany(line => line.SortedTrigramHashes.SelectMany(x => x))
                .Ordered()
                .ToList();
        }

        private Rectangle rectangle;

        public Rectangle Rectangle => rectangle ?? (rectangle = Rectangle.BoundingRectangle(Lines.Select(line => line.Rectangle)));
        public IEnumerable<Fragment> Fragments => Lines.SelectMany(line => line.Fragments);

        public IEnumerable<FontKey> FontKeys => Lines.SelectMany(line => line.FontKeys);

        public (float Top, float Bottom) VerticalBoundsWithLeeway()
        {
            // Unlike Line, nothing is cached here, and the bottom uses the largest origin Y of any
            // character in the group rather than per-fragment modes. Slack comes from the first
            // line's height and footerSlack from the last line's. The group needs at least one
            // line, and Max throws if the group holds no characters.
            var slack = 0.1f * Lines[0].Rectangle.Height;
            var footerSlack = 0.05f * Lines.LastItem().Rectangle.Height;

            var lineBottom = this.Fragments.SelectMany(frag => frag.TextCharacters.Select(tc => tc.Origin.Y)).Max() - footerSlack;

            return (Rectangle.Top + slack, lineBottom);
        }

        public IEnumerable<PageAlignment> FragmentAlignments(float pageWidth) => Lines.SelectMany(line => line.FragmentAlignments(pageWidth));

        public override string ToString()
        {
            var lines = Lines.Select(line => string.Join(" | ", line.Fragments.Select(frag => frag.Text)));
            return $"LineGroup: {string.Join("\n", lines)}";
        }
    }
}
