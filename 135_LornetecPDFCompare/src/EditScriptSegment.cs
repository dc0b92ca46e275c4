/*
 * Plain mutable holder that ties an EditScript and an integer Index to lists of left and right
 * labeled text elements; it has no logic or validation.
 */
using Lornetec.Collections;
using Lornetec.PDF.PDFiumTextExtraction;

namespace Lornetec.PDF.Compare
{
    internal sealed class EditScriptSegment
    {
        public int Index { get; set; }

        public EditScript Script { get; set; }

        public List<LabeledTextElement> LeftElements { get; set; }

        public List<LabeledTextElement> RightElements { get; set; }
    }
}
