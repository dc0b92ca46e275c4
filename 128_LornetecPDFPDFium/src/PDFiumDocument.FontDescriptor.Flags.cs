namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        public partial class FontDescriptor
        {
            // Set by the constructor in PDFiumDocument.FontDescriptor.cs and read by IsEmbedded / IsStandard there.
            private readonly bool isEmbedded;
            private readonly bool isStandard;
        }
    }
}
