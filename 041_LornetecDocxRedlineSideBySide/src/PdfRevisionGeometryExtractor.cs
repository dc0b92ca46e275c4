using System.Drawing;
using System.Text;

using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Docx.RedlineSideBySide;
using Lornetec.PDF.PDFium;
using Lornetec.Utilities.NetStandard.Collections;

using Point = Lornetec.Docx.ChangeList.Models.Primitives.Point;
using Rectangle = Lornetec.Docx.ChangeList.Models.Primitives.Rectangle;
using PdfRect = Lornetec.PDF.Common.Primitives.Rectangle;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// Derives side-by-side geometry from the PDFium rendering of the converted document.
///
/// Every visible character in the rendered PDF is tied back to its source paragraph: the
/// converted package's content parts (main document part first) are re-extracted paragraph
/// by paragraph (<see cref="ParagraphAtoms"/>, <c>w14:paraId</c> attribute), then aligned
/// against the PDF character stream (see <see cref="TextAligner"/>). Longer unaligned runs
/// are re-anchored to an exact, unused occurrence in the PDF text, and image placeholders are
/// paired with the PDF's image objects in document order. Geometry (projection
/// <see cref="SideGeometry.Box"/>, text-match spans, table-cell spans, and the per-paragraph
/// regions) is then computed directly in PDF user space.
/// </summary>
internal static class PdfRevisionGeometryExtractor
{
    private sealed record PdfChar(int Page, PdfRect Box);

    public static SideGeometry Extract(
        SideProjection projection,
        string convertedDocxPath,
        string pdfPath)
    {
        (List<(string ParaPrefix, int CharIndex)> docxChars, string docxText,
            List<(string ParaPrefix, int CharIndex)> imageChars) =
            ExtractConvertedDocumentText(convertedDocxPath);

        using PDFiumDocument document = PDFiumDocument.Load(pdfPath);
        (List<PdfChar> pdfChars, string pdfText) = ExtractPdfText(document);

        int[] alignment = TextAligner.Align(docxText, pdfText);
        ReanchorUnalignedRuns(docxChars, docxText, pdfText, alignment);

        Dictionary<string, SortedList<int, PdfChar>> byPara = new Dictionary<string, SortedList<int, PdfChar>>();
        for (int docxIndex = 0; docxIndex < docxChars.Count; docxIndex++)
        {
            // A negative alignment entry means the aligner found no PDF character for this
            // document character; it then gets no geometry.
            if (alignment[docxIndex] < 0) continue;

            var (paraId, charIndex) = docxChars[docxIndex];
            if (!byPara.TryGetValue(paraId, out SortedList<int, PdfChar> chars))
            {
                byPara[paraId] = chars = new SortedList<int, PdfChar>();
            }
            // Each entry is keyed by the character's offset within its paragraph, so the spans
            // below can select characters by their Start/End offsets.
            chars[charIndex] = pdfChars[alignment[docxIndex]];
        }

        // Images carry no text in the PDF, so the aligner cannot reach them. When the counts
        // agree, pair the main part's image placeholders with the rendered image objects in
        // document order instead.
        List<PdfChar> pdfImages = RenderedImages(document).ToList();
        // Pairing is by position only, so any mismatch in count would shift every later image onto
        // the wrong object; with unequal counts the images are left unplaced.
        if (imageChars.Count == pdfImages.Count)
        {
            foreach ((var pair, PdfChar image) in imageChars.Zip(pdfImages))
            {
                var (paraId, charIndex) = pair;
                if (!byPara.TryGetValue(paraId, out SortedList<int, PdfChar> chars))
                {
                    byPara[paraId] = chars = new SortedList<int, PdfChar>();
                }
                chars[charIndex] = image;
            }
        }

        // Per page, the leftmost and rightmost extent of all rendered text, used to stretch
        // paragraph regions across the full text column.
        Dictionary<int, (float Min, float Max)> columns = pdfChars
            .GroupBy(c => c.Page)
            .ToDictionary(g => g.Key, g => (Min: g.Min(c => c.Box.Left), Max: g.Max(c => c.Box.Right)));

        Dictionary<ProjectedSpan, ImmutableList<SimpleRegion>> box = new();
        // Empty spans and spans flagged IsNumber get no region; TryAdd keeps the first region if a
        // span repeats.
        foreach (ProjectedSpan span in projection.Spans.Where(s => s.End > s.Start && !s.IsNumber))
        {
            box.TryAdd(span, ExactRegions(
                byPara.GetValueOrDefault(span.ParaId)
                    ?.Where(kv => kv.Key >= span.Start && kv.Key < span.End)
                    .Select(kv => kv.Value)));
        }

        Dictionary<ProjectedSpan, ImmutableList<SimpleRegion>> matchBox = new();
        foreach (ProjectedSpan span in projection.MatchSpans.Where(s => s.End > s.Start && !s.IsWhitespace))
        {
            matchBox.TryAdd(span, ExactRegions(
                byPara.GetValueOrDefault(span.ParaId)
                    ?.Where(kv => kv.Key >= span.Start && kv.Key < span.End)
                    .Select(kv => kv.Value)));
        }

        // Tables and their cell paragraphs get one rectangle per page, covering every
        // matched character of the cells involved.
        Dictionary<string, ImmutableList<SimpleRegion>> cellRegions = new();
        foreach (TableRegion region in projection.TableRegions)
        {
            // A table span that was already given a region by the loop above keeps it, since
            // TryAdd does not overwrite.
            box.TryAdd(region.Span, CoveringRegions(region.CellParaIds
                .SelectMany(id => byPara.GetValueOrDefault(id)?.Values ?? Enumerable.Empty<PdfChar>())));

            foreach (string paraId in region.CellParaIds)
            {
                cellRegions.TryAdd(paraId, CoveringRegions(
                    byPara.GetValueOrDefault(paraId)?.Values ?? Enumerable.Empty<PdfChar>()));
            }
        }

        // Only paragraphs with at least one placed character get a region.
        Dictionary<string, ImmutableList<SimpleRegion>> paragraphRegions = byPara.ToDictionary(
            kv => kv.Key,
            kv => PerPageRects(kv.Value.Values, columns));

        return new SideGeometry(
            projection.Side,
            pdfPath,
            pdfPath,
            box,
            paragraphRegions,
            document.Pages.Count,
            document.Pages.Count)
        {
            MatchRegions = matchBox,
            CellRegions = cellRegions
        };
    }

    /// <summary>
    /// The character stream of the converted document: every rendered character of each
    /// paragraph of its content parts, main document part first, keyed by paragraph id and
    /// offset within the paragraph's text. Image placeholders of the main document part are
    /// returned separately.
    /// </summary>
    private static (List<(string ParaPrefix, int CharIndex)> docxChars, string docxText,
        List<(string ParaPrefix, int CharIndex)> imageChars) ExtractConvertedDocumentText(string convertedDocxPath)
    {
        using DocxDocument converted = DocxDocument.Open(convertedDocxPath, false);
        var docxChars = new List<(string, int)>();
        var imageChars = new List<(string, int)>();
        var sb = new StringBuilder();

        // The main document part is ordered first so its text leads the stream, matching its place
        // at the start of the rendered PDF.
        foreach (DocxPart part in converted.ContentParts.OrderBy(p => p == converted.MainDocxPart ? 0 : 1))
        {
            if (part.XRoot == null) continue;

            foreach (Xml.XElement es in ParagraphAtoms.RenderedParagraphs(part.XRoot))
            {
                string paraId = es.Attribute(XNames.W14.paraId)?.Value;
                // Paragraphs without a w14:paraId cannot be keyed for lookup, so their characters
                // are left out of both the text and the alignment.
                if (paraId == null) continue;

                string text = ParagraphAtoms.Text(es);
                for (int i = 0; i < text.Length; i++)
                {
                    // Image placeholders stay out of the text stream; those of the main
                    // document part are kept for pairing with the PDF's image objects.
                    if (text[i] == '\uFFFC')
                    {
                        if (part == converted.MainDocxPart) imageChars.Add((paraId, i));
                        continue;
                    }
                    // Whitespace is dropped on both sides because the PDF does not reliably emit
                    // it; keeping the filter identical to ExtractPdfText keeps both streams
                    // comparable.
                    if (!IsPdfRenderedCharacter(text[i])) continue;

                    docxChars.Add((paraId, i));
                    sb.Append(TextAligner.Normalise(text[i]));
                }
            }
        }

        return (docxChars, sb.ToString(), imageChars);
    }

    private static IEnumerable<PdfChar> RenderedImages(PDFiumDocument document) =>
        document.Pages.SelectMany((page, pageIndex) => page.Content.ImageObjects
            .OrderBy(image => image.Bounds.Top)
            .ThenBy(image => image.Bounds.Left)
            .Select(image => new PdfChar(pageIndex, image.Bounds)));

    private static (List<PdfChar> chars, string text) ExtractPdfText(PDFiumDocument document)
    {
        var pdfChars = new List<PdfChar>();
        var sb = new StringBuilder();

        foreach ((PDFiumDocument.Page page, int pageIndex) in
                 document.Pages.Select((p, i) => (p, i)))
        {
            foreach (PDFiumDocument.TextCharacter ch in page.TextCharacters)
            {
                // Characters PDFium cannot map to Unicode are skipped, so pdfChars and the PDF
                // text stay index-for-index in step.
                if (!ch.IsUnicode || !IsPdfRenderedCharacter(ch.Character)) continue;

                pdfChars.Add(new PdfChar(pageIndex, ch.Rectangle));
                sb.Append(TextAligner.Normalise(ch.Character));
            }
        }

        return (pdfChars, sb.ToString());
    }

    private static bool IsPdfRenderedCharacter(char c) =>
        !char.IsWhiteSpace(c) &&
        c != '\uFFFC'; // object-replacement char: images render as non-text objects in the PDF

    /// <summary>
    /// Repairs the alignment in place. A paragraph of at least four characters of which at
    /// least half are unaligned is re-anchored as a whole; otherwise each unaligned run of at
    /// least four characters within it is. A run moves to the exact occurrence in the PDF text
    /// that overlaps no aligned character and lies nearest to the last aligned character
    /// before it; a run with no such occurrence is left as it is.
    /// </summary>
    private static void ReanchorUnalignedRuns(
        IReadOnlyList<(string ParaPrefix, int CharIndex)> docxChars,
        string docxText,
        string pdfText,
        int[] alignment)
    {
        // Marks every PDF character already claimed by the aligner, so re-anchoring only moves
        // runs onto unclaimed text.
        bool[] used = new bool[pdfText.Length];
        foreach (int pdfIndex in alignment.Where(p => p >= 0))
        {
            used[pdfIndex] = true;
        }

        int start = 0;
        while (start < docxText.Length)
        {
            int end = start;
            while (end < docxText.Length && docxChars[end].ParaPrefix == docxChars[start].ParaPrefix) end++;

            int unaligned = Enumerable.Range(start, end - start).Count(i => alignment[i] < 0);
            // Whole-paragraph rule: with 10 characters and 5 unaligned, 5*2 >= 10 holds and the
            // paragraph is re-anchored as one run; with 4 unaligned it falls through to per-run
            // repair.
            if (end - start >= 4 && unaligned * 2 >= end - start)
            {
                Reanchor(start, end);
            }
            else
            {
                int runStart = start;
                while (runStart < end)
                {
                    int runEnd = runStart;
                    while (runEnd < end && alignment[runEnd] < 0) runEnd++;
                    if (runEnd - runStart >= 4) Reanchor(runStart, runEnd);
                    // Advancing by at least one keeps the scan moving when runStart sits on an
                    // aligned character, where the inner loop leaves runEnd equal to runStart.
                    runStart = Math.Max(runEnd, runStart + 1);
                }
            }

            start = end;
        }

        void Reanchor(int from, int to)
        {
            // The anchor is the PDF index of the nearest aligned character before the run; with
            // none before it, FirstOrDefault yields 0 and the run is placed nearest the start of
            // the PDF text.
            int anchor = Enumerable.Range(0, from).Reverse().Select(i => alignment[i]).FirstOrDefault(p => p >= 0);
            string run = docxText.Substring(from, to - from);
            // The run's own aligned characters release their slots while it is placed, so its
            // true occurrence is not rejected as claimed.
            for (int i = from; i < to; i++)
            {
                if (alignment[i] >= 0) used[alignment[i]] = false;
            }
            int? best = null;
            for (int found = pdfText.IndexOf(run, StringComparison.Ordinal);
                 found >= 0;
                 found = pdfText.IndexOf(run, found + 1, StringComparison.Ordinal))
            {
                // An occurrence that overlaps any PDF character claimed outside the run is skipped, so two
                // document characters never end up pointing at the same PDF character.
                if (used.AsSpan(found, run.Length).Contains(true)) continue;
                if (best == null || Math.Abs(found - anchor) < Math.Abs(best.Value - anchor)) best = found;
            }

            if (best is not int target)
            {
                for (int i = from; i < to; i++)
                {
                    if (alignment[i] >= 0) used[alignment[i]] = true;
                }
                return;
            }

            for (int i = from; i < to; i++)
            {
                // The run's old PDF slots were freed above, so a later run in the same pass can
                // still use them.
                alignment[i] = target + (i - from);
                used[alignment[i]] = true;
            }
        }
    }

    private static ImmutableList<SimpleRegion> ExactRegions(IEnumerable<PdfChar> chars)
    {
        var regions = new List<SimpleRegion>();
        foreach (var page in (chars ?? Enumerable.Empty<PdfChar>()).GroupBy(c => c.Page))
        {
            var rects = new List<Rectangle>();
            PdfRect current = null;
            foreach (PdfRect rect in page.Select(c => c.Box))
            {
                // A box merges into the open rectangle while it shares most of its height and does
                // not jump back left, so each line of text yields one rectangle and a wrap to a
                // new line starts another.
                if (current is { } open &&
                    Overlap(open, rect))
                {
                    current = Union(open, rect);
                    continue;
                }
                if (current is not null) rects.Add(Rectangle.FromPdfPrimitive(current));
                current = rect;
            }
            if (current is not null) rects.Add(Rectangle.FromPdfPrimitive(current));
            regions.Add(new SimpleRegion(page.Key, rects.AsImmutableList()));
        }
        return regions.AsImmutableList();
    }

    /// <summary>
    /// One rectangle per page enclosing every given character, regardless of lines or gaps.
    /// </summary>
    private static ImmutableList<SimpleRegion> CoveringRegions(IEnumerable<PdfChar> chars) =>
        chars.GroupBy(c => c.Page)
            .Select(page => new SimpleRegion(page.Key, new[]
            {
                Rectangle.FromPdfPrimitive(page.Select(c => c.Box).Aggregate(Union))
            }.AsImmutableList()))
            .AsImmutableList();

    private static ImmutableList<SimpleRegion> PerPageRects(
        IEnumerable<PdfChar> chars, IReadOnlyDictionary<int, (float Min, float Max)> columns) =>
        chars.GroupBy(c => c.Page).Select(page =>
        {
            // Without any text on a page the region falls back to the paragraph's own horizontal
            // extent.
            if (!columns.TryGetValue(page.Key, out (float Min, float Max) col))
            {
                var bounds = page.Min(c => c.Box.Left);
                var max = page.Max(c => c.Box.Right);
                var topMinimum = page.Min(c => c.Box.Top);
                var bottom = page.Max(c => c.Box.Bottom);
                return new SimpleRegion(page.Key, new[]
                {
                    Rectangle.FromCorners(new Point(bounds, topMinimum), new Point(max, bottom))
                }.AsImmutableList());
            }

            float lowerMinimum = page.Min(c => c.Box.Top);
            var lowerBottom = page.Max(c => c.Box.Bottom);
            return new SimpleRegion(page.Key, new[]
            {
                Rectangle.FromCorners(new Point(col.Min, lowerMinimum), new Point(col.Max, lowerBottom))
            }.AsImmutableList());
        }).AsImmutableList();

    private static bool Overlap(PdfRect a, PdfRect b) =>
        Math.Min(a.Bottom, b.Bottom) - Math.Max(a.Top, b.Top) > 0.5f * Math.Min(a.Height, b.Height) &&
        b.Left >= a.Left - 1 /*rtl-safe*/;

    private static PdfRect Union(PdfRect a, PdfRect b)
    {
        var left = Math.Min(a.Left, b.Left);
        var right = Math.Max(a.Right, b.Right);
        var top = Math.Min(a.Top, b.Top);
        var bottom = Math.Max(a.Bottom, b.Bottom);
        return new PdfRect(left, right, top, bottom, false);
    }
}
