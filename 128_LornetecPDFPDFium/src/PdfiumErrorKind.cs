namespace Lornetec.PDF.PDFium
{
    /// <summary>
    /// The type of exception thrown, in case the underlying DLL has trouble loading a PDF.
    /// </summary>
    public enum PdfiumErrorKind
    {
        /// <summary>
        /// E.g. because an invalid password was provided.
        /// </summary>
        UnknownError = 1,

        /// <summary>
        /// Could not open file for reading.
        /// </summary>
        FileAccessError = 2,

        /// <summary>
        /// PDF header text is missing / invalid, or element is missing.
        /// </summary>
        PDFFormatError = 3,

        /// <summary>
        /// Means a password is required, or the last-used password is invalid.
        /// </summary>
        PasswordRequired = 4,

        /// <summary>
        /// Is as yet undocumented by either PDFium or PDFiumCore,
        /// but probably refers to an unsupported encryption scheme.
        /// </summary>
        UnsupportedEncryptionError = 5,

        /// <summary>
        /// Could not find or read the page requested for rendering.
        /// </summary>
        PageReadError = 6,
    }
}
