// Stand-in for PDFTron's pdftron.PDF.Convert (package not served): only the members the parts
// call. ToWord reads each page's words (as left by any tuning steps) and writes one paragraph per
// text line, with a page break between pages, through the OpenXml SDK.
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace pdftron.PDF
{
    public static class Convert
    {
        public class WordOutputOptions
        {
        }

        public static void ToWord(PDFDoc in_pdfdoc, string output_filename, WordOutputOptions options)
        {
            using var word = WordprocessingDocument.Create(output_filename, WordprocessingDocumentType.Document);
            var body = new Body();
            word.AddMainDocumentPart().Document = new Document(body);

            for (var i = 0; i < in_pdfdoc.Pages.Count; i++)
            {
                if (i > 0)
                {
                    body.AppendChild(new Paragraph(new Run(new Break { Type = BreakValues.Page })));
                }

                foreach (var line in Lines(in_pdfdoc.Pages[i]))
                {
                    body.AppendChild(new Paragraph(new Run(new Text(line) { Space = SpaceProcessingModeValues.Preserve })));
                }
            }
        }

        /// <summary>
        /// Groups the page's words into lines, top to bottom: a word joins a line when its
        /// vertical middle falls within the line's first word; words in a line run left to right.
        /// </summary>
        private static IEnumerable<string> Lines(Page page)
        {
            var words = page.Content
                .Where(e => e.GetType() == Element.Type.e_text)
                .Select(e =>
                {
                    var box = new Rect();
                    e.GetBBox(box);
                    box.Normalize();
                    return (Box: box, Text: e.GetTextString());
                })
                .OrderByDescending(w => w.Box.y2)
                .ToList();

            var lines = new List<List<(Rect Box, string Text)>>();
            foreach (var word in words)
            {
                var middle = (word.Box.y1 + word.Box.y2) / 2;
                var line = lines.FirstOrDefault(l => middle >= l[0].Box.y1 && middle <= l[0].Box.y2);
                if (line == null)
                {
                    lines.Add(new List<(Rect Box, string Text)> { word });
                }
                else
                {
                    line.Add(word);
                }
            }

            return lines.Select(l => string.Join(" ", l.OrderBy(w => w.Box.x1).Select(w => w.Text)));
        }
    }
}
