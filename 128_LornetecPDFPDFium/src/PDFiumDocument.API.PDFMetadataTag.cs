namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// The Metadata tags for a PDF file.
            /// </summary>
            public enum PDFMetadataTag
            {
                /// <summary>
                /// The native side takes these as integer indexes, so the order from Title = 0 must
                /// not change.
                /// </summary>
                Title = 0, // per PDF spec. v 32000.1
                Author, // per PDF spec. v 32000.1
                Subject, // per PDF spec. v 32000.1
                Keywords, // per PDF spec. v 32000.1
                Creator, // per PDF spec. v 32000.1
                Producer, // per PDF spec. v 32000.1
                /// <summary>
                /// The two date tags come back as PDF date strings and need parsing before use.
                /// </summary>
                CreationDate, // per PDF spec. v 32000.1
                ModDate, // per PDF spec. v 32000.1
            }
        }
    }
}
