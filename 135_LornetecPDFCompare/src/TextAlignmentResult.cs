/*
 * Holds the combined left and right labeled text elements together with the diff operations
 * produced by aligning them, all set once by the constructor.
 */
using Lornetec.Collections;
using Lornetec.PDF.PDFiumTextExtraction;

namespace Lornetec.PDF.Compare
{
    public class TextAlignmentResult
    {
        public readonly LabeledTextElement[] Left;
        public readonly LabeledTextElement[] Right;
        public readonly Operation[] BodyEdits;
        public TextAlignmentResult(LabeledTextElement[] left, LabeledTextElement[] right, Operation[] bodyEdits)
        {
            Left = left;
            Right = right;
            BodyEdits = bodyEdits;
        }
    }
}
