namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        /// <summary>
        /// Information about a page that was added to a document.
        /// </summary>
        public abstract class AddedPageInformation
        {
            /// <summary>
            /// The index is the position of the added page in the document.
            /// </summary>
            public abstract int AddedPageIndex { get; }

            public abstract Page AddedPage { get; }
        }
    }
}
