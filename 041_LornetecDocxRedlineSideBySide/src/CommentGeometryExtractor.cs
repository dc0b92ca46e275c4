using Lornetec.Docx.ChangeList.Layout;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Models.Tokens;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Collections;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;

namespace Lornetec.Docx.RedlineSideBySide
{
    /// <summary>
    /// The source geometry of comment anchors. Each anchored span is shaded in its own colour in
    /// a copy of the document. The copy is rendered, and the coloured placements are read back
    /// as regions.
    /// </summary>
    internal static class CommentGeometryExtractor
    {
        /// <summary>
        /// Geometry for each comment: the regions of its spans' colour placements, merged per page
        /// and ordered by page.
        /// </summary>
        public static IReadOnlyDictionary<string, ImmutableList<SimpleRegion>> Measure(
            string sourcePath,
            IReadOnlyList<SourceCommentAnchor> anchors,
            Func<Color> nextColour,
            Predicate<Color> isAllocated,
            string shadedDocxPath,
            Func<string, string> render)
        {
            // With no anchors, nothing is shaded or rendered.
            if (anchors.Count == 0) return new Dictionary<string, ImmutableList<SimpleRegion>>();

            // The source texts of the anchored paragraphs.
            var textByParaId = TextsInOrder(sourcePath,
                anchors.Select(a => a.ParaId).ToHashSet());

            var spans = new Dictionary<ProjectedSpan, (Color Colour, List<string> Ids)>();
            // Anchors whose paragraph was not found among the rendered paragraphs are dropped, and
            // their comments get no entry.
            foreach (var group in anchors
                .Where(a => textByParaId.ContainsKey(a.ParaId))
                .GroupBy(a => a.ParaId))
            {
                var text = textByParaId[group.Key];
                // The boundaries: every offset an anchor in the paragraph has, in order.
                var cuts = group.SelectMany(a => new[] { a.Start, a.End })
                    .Distinct().Order().ToArray();
                for (var i = 0; i + 1 < cuts.Length; i++)
                {
                    var start = cuts[i];
                    // The last cut may lie past the paragraph's text, so the slice is clipped to
                    // the text's length. A slice clipped to nothing is then skipped by the check
                    // below.
                    var end = Math.Min(cuts[i + 1], text.Length);   // the text's only; the run's tail goes unpainted
                    if (end <= start) continue;
                    // Every anchor covering the slice.
                    var ids = group.Where(a => a.Start <= start && a.End >= cuts[i + 1])
                        .Select(a => a.CommentId).Distinct().ToList();
                    if (ids.Count == 0) continue;
                    // Each slice gets a fresh colour even when several comments share it. Those
                    // comments then share one region rather than painting over each other.
                    spans[new ProjectedSpan(group.Key, start, end, SpanKind.Column, text[start..end], 0)] = (nextColour(), ids);
                }
            }

            SpanShader.Shade(sourcePath, spans.Keys,
                span => ChangeIdentifier(spans[span].Colour), shadedDocxPath);
            using var document = Lornetec.PDF.PDFium.PDFiumDocument.Load(render(shadedDocxPath));
            var layout = DocxLayout.From(document, isAllocated, spans.Values.Select(s => s.Colour));
            // Only slices holding the object replacement character are also read for outlines, so
            // embedded objects that carry no glyph area still yield geometry.
            var geometry = ObjectOutlines.Read(document, spans.Where(kv => kv.Key.Text.Contains('￼')).Select(kv => kv.Value.Colour));
            return spans
                .SelectMany(kv => kv.Value.Ids.Select(id => (Id: id,
                    Region: ObjectOutlines.Merge(layout.GetRegionOrDefault(TokenId.From(kv.Value.Colour)),
                                                 geometry.GetValueOrDefault(kv.Value.Colour)))))
                .GroupBy(x => x.Id)
                .ToDictionary(g => g.Key, g => g.SelectMany(x => x.Region)
                    .GroupBy(r => r.PageIndex)
                    .OrderBy(p => p.Key)
                    .Select(p => new SimpleRegion(p.Key, p.SelectMany(r => r.Rectangles).AsImmutableList()))
                    .AsImmutableList());
        }

        /// <summary>The shading's six digits as the redline's change id.</summary>
        private static string ChangeIdentifier(Color colour) =>
            (colour.ToArgb() & 0xffffff).ToString("X6", CultureInfo.InvariantCulture);

        /// <summary>
        /// Paragraph texts keyed by paragraph id, read by <see cref="ParagraphAtoms"/>, so they
        /// are the texts the anchors' offsets refer to.
        /// </summary>
        private static Dictionary<string, string> TextsInOrder(string path, HashSet<string> relevantIds)
        {
            using var documents = DocxDocument.Open(path);
            var texts = new Dictionary<string, string>();
            foreach (var part in documents.ContentParts)
            {
                var root = part.XRoot;
                if (root is null) continue;
                foreach (var paragraph in ParagraphAtoms.RenderedParagraphs(root))
                {
                    var id = paragraph.Attribute(XNames.W14.paraId)?.Value;
                    // TryAdd keeps the first paragraph seen for a repeated id, taking content
                    // parts in their listed order.
                    if (id is not null && relevantIds.Contains(id)) texts.TryAdd(id, ParagraphAtoms.Text(paragraph));
                }
            }
            return texts;
        }
    }
}
