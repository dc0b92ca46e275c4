/*
 * Collects the outlines of coloured vector paths on PDF pages and folds them into per-page
 * regions. Read walks each page's path objects, matches fill and stroke colours against the wanted
 * colours with alpha ignored, and records the bounds of qualifying subpaths keyed by colour and
 * page. Merge joins such regions with others page by page.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.PDF.Common.Drawing;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Collections;
using Color = System.Drawing.Color;
using Path = Lornetec.PDF.Common.Drawing.Path;
using Rectangle = Lornetec.Docx.ChangeList.Models.Primitives.Rectangle;

namespace Lornetec.Docx.RedlineSideBySide
{
    /// <summary>
    /// Reads the bounding rectangles of the vector path objects that are filled
    /// or stroked in the requested colours, grouped by colour and by page.
    /// </summary>
    internal static class ObjectOutlines
    {
        public static Dictionary<Color, List<SimpleRegion>> Read(PDFiumDocument pdf, IEnumerable<Color> objectColours)
        {
            // Alpha is masked off on both sides, so a wanted colour matches paths of any opacity.
            var wanted = objectColours.Select(ToBgr).ToHashSet();

            // Bounding boxes per colour per page.
            var boxes = new Dictionary<(int Colour, int Page), List<Rectangle>>();

            foreach (PDFiumDocument.Page page in pdf.Pages)
            {
                foreach (Path path in page.Content.PathObjects.Select(o => o.Path))
                {
                    int? fill = path.Fill?.Color is Color f ? ToBgr(f) : default(int?);
                    int? stroke = path.Stroke?.Color is Color s ? ToBgr(s) : default(int?);
                    // The fill colour wins when present; primary decides which plain rectangles
                    // are skipped below.
                    int? primary = fill ?? stroke;

                    // When fill and stroke are the same wanted colour, Distinct yields it once and
                    // it counts as the stroke, so it takes the inset.
                    foreach (int colour in new[] { fill, stroke }.OfType<int>().Distinct().Where(wanted.Contains))
                    {
                        // A stroke draws with half its line width to either side of its path.
                        double strokeInset = colour == stroke ? path.Stroke.LineWidth / 2 : 0;

                        // A subpath is dropped only when it is an axis-aligned rectangle in the
                        // primary colour with no stroke widening, e.g. a filled box with no
                        // stroke.
                        foreach (Subpath subpath in path.Subpaths.Where(
                            p => p.Points.Any()
                                 && (!p.IsAxisAlignedRectangle || colour != primary || strokeInset != 0)))
                        {
                            Rectangle outline = Rectangle.FromPdfPrimitive(Inset(subpath.Bounds, strokeInset));
                            if (!boxes.TryGetValue((colour, page.PageIndex), out List<Rectangle> rs))
                            {
                                boxes[(colour, page.PageIndex)] = rs = new List<Rectangle>();
                            }
                            rs.Add(outline);
                        }
                    }
                }
            }

            // Keys hold no alpha; restore a full alpha byte.
            return boxes
                .GroupBy(kv => kv.Key.Colour)
                .ToDictionary(
                    g => Color.FromArgb(unchecked((int)0xFF000000) | g.Key),
                    g => g.OrderBy(kv => kv.Key.Page)
                          .Select(kv => new SimpleRegion(kv.Key.Page, kv.Value.AsImmutableList()))
                          .ToList());
        }

        /// <summary>
        /// Combines the measured regions with the outlines into one region per page, in page order.
        /// </summary>
        public static ImmutableList<SimpleRegion> Merge(
            ImmutableList<SimpleRegion> measured,
            IReadOnlyList<SimpleRegion> outlines)
        {
            // Returns the same instance when there is nothing to add.
            if (outlines == null || outlines.Count == 0)
            {
                return measured;
            }

            // Within a page, measured rectangles come first because Concat and GroupBy keep input
            // order; several regions for one page collapse into one.
            return measured
                .Concat(outlines)
                .GroupBy(r => r.PageIndex)
                .OrderBy(g => g.Key)
                .Select(g => new SimpleRegion(g.Key, g.SelectMany(r => r.Rectangles).AsImmutableList()))
                .AsImmutableList();
        }

        private static int ToBgr(Color c)
        {
            // Keeps only the low 24 colour bits, so a half-transparent colour and its opaque form
            // give the same key.
            return c.ToArgb() & 0x00FFFFFF;
        }

        private static PDF.Common.Primitives.Rectangle Inset(PDF.Common.Primitives.Rectangle b, double by)
        {
            // Grows the box by `by` on every edge: a line width of 2 gives by = 1, so Left 10 and
            // Right 20 become 9 and 21; zero or negative leaves it unchanged.
            return by <= 0 ? b : PDF.Common.Primitives.Rectangle.FromEdges(b.Left - by, b.Right + by, b.Top - by, b.Bottom + by, false);
        }
    }
}
