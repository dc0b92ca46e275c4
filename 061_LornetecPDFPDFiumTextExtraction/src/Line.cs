using System.Collections.Generic;

using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    /// <summary>
    /// Line of text element as parts of a paragraph.
    /// </summary>
    public class Line
    {
        /// <summary>
        /// Position of this line within its paragraph's Lines; LabeledTextElement checks that the
        /// paragraph holds this line at this index.
        /// </summary>
        private readonly int ParagraphLineIndexz;

        /// <summary>
        /// The top-, resp. bottom-most coordinate include everything that can be included, since text is not evenly aligned on the line and ascender/descender (sub)text elements must be included.
        /// </summary>
        private readonly float Topz;
        private readonly float Bottomz;
        private readonly IReadOnlyList<TextElement> TextElementsz;

        public int ParagraphLineIndex => ParagraphLineIndexz;
        public float Top => Topz;
        public float Bottom => Bottomz;
        public IReadOnlyList<TextElement> TextElements => TextElementsz;

        /// <summary>
        /// The index must be non-negative; top and bottom are stored as given, without checking
        /// their order.
        /// </summary>
        public Line(int paragraphLineIndex, TextElement[] textElements, float top, float bottom)
        {
            Assert.That(paragraphLineIndex >= 0, "paragraphLineIndex >= 0");
            ParagraphLineIndexz = paragraphLineIndex;
            TextElementsz = textElements;
            Topz = top;
            Bottomz = bottom;
        }
    }
}
