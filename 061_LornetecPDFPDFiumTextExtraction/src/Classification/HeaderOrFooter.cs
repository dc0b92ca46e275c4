namespace Lornetec.PDF.PDFiumTextExtraction.Classification
{
    /// <summary>Which page margin a header/footer detection pass works on.</summary>
    public enum HeaderOrFooter
    {
        Header,
        Footer
    }
}
