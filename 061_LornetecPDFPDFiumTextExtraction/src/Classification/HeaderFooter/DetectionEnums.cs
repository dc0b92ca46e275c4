/*
 * Enumerates three horizontal page alignments and the two header and footer class kinds.
 */
namespace Lornetec.PDF.PDFiumTextExtraction.Classification.HeaderFooter
{
    public enum PageAlignment { Left, Centred, Right }
    public enum ClassType { Header, Footer }
}
