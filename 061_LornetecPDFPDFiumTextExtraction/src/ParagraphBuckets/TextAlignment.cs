/*
 * Lists the three horizontal text alignments: left, centre and right.
 */
namespace Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets
{
    public enum TextAlignment
    {
        Left,
        Centre,
        Right,
    }
}
