/*
 * Kinds a Node can take, with explicit values 0 to 2.
 */
namespace Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets
{
    internal enum NodeType
    {
        Left = 0,
        Right = 1,
        Point = 2,
    }
}
