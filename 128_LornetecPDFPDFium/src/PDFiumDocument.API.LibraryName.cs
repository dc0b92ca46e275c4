namespace Lornetec.PDF.PDFium
{
    public partial class PDFiumDocument
    {
        internal static partial class API
        {
            /// <summary>
            /// Name of the native PDFium library (libpdfium.so / pdfium.dll), as the other DllImports
            /// of this class spell it.
            /// </summary>
            internal const string LibraryName = "pdfium";

            /// <summary>
            /// The same library named without the Unix "lib" prefix; the runtime adds the prefix and
            /// extension when probing.
            /// </summary>
            internal const string LibraryNameUnixNoPrefix = "pdfium";
        }
    }
}
