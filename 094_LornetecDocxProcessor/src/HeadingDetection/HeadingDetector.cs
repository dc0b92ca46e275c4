/*
 * Returns the paragraphs of a document judged to be headings. Paragraph properties are built once,
 * summarised into document-wide properties, and each paragraph is then tested by an automatic
 * detector or by the heuristic.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Xml;

namespace Lornetec.Docx.Processor.HeadingDetection
{
    public static class HeadingDetector
    {
        public static IEnumerable<IReadOnlyXElement> FindHeadingParagraphs(IReadOnlyDocxDocument document)
        {
            var autoHeadingDetector = new AutoHeadingDetector(document);
            var paraPropList = ParagraphProperties.From(document, autoHeadingDetector).ToList();

            // Don't try to cleverly detect headings on empty documents.
            if (!paraPropList.Any())
                return Enumerable.Empty<IReadOnlyXElement>();

            var docProps = DocumentProperties.From(paraPropList);

            // Accepts a paragraph that either detector flags. The automatic detector is checked
            // first, so the heuristic runs only when it declines.
            bool isHeader(ParagraphProperties p)
                => autoHeadingDetector.IsAutoHeader(p) || HeadingHeuristic.IsHeader(p, docProps);

            return paraPropList.Where(isHeader).Select(p => p.Paragraph);
        }

    }
}
