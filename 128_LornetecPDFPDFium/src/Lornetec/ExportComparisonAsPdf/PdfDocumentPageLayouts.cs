namespace Lornetec.ExportComparisonAsPdf
{
    /// <summary>
    /// Utility class for page layout string used in both Lornetec.API.Common and native PDFium
    /// code, to prevent any undesired interdependencies.
    /// </summary>
    public static class PdfDocumentPageLayouts
    {
        /// <summary>
        /// Displays one page at a time.
        /// </summary>
        public const string SinglePage = "SinglePage";

        /// <summary>
        /// Displays the pages in one column.
        /// </summary>
        public const string OneColumn = "OneColumn";

        /// <summary>
        /// Displays the pages in two columns, with odd-numbered pages on the left.
        /// </summary>
        public const string TwoColumnLeft = "TwoColumnLeft";

        /// <summary>
        /// Displays the pages in two columns, with odd-numbered pages on the right.
        /// </summary>
        public const string TwoColumnRight = "TwoColumnRight";

        /// <summary>
        /// Displays the pages two at a time, with odd-numbered pages on the left.
        /// </summary>
        public const string TwoPageLeft = "TwoPageLeft";

        /// <summary>
        /// Displays the pages two at a time, with odd-numbered pages on the right.
        /// </summary>
        public const string TwoPageRight = "TwoPageRight";
    }
}
