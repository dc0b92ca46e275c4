/*
 * Holds the settings for building a bundle: whether to add an index, page numbers and bookmarks,
 * the page number text and alignment, plus internal settings for an index generator and the
 * archive nesting limit.
 */
namespace Lornetec.Sweeper.Engine
{
    public sealed record BundleOptions
    {
        public const string DefaultPageNumberFormat = "Page {page} of {total}";
        public const int DefaultMaxZipDepth         = 10;

        /// <summary>
        /// Shaped like a positional record constructor, so callers pass named arguments with these
        /// defaults; the two internal properties are set only through init or keep their defaults.
        /// </summary>
        public BundleOptions(
            bool IncludeIndex = false,
            bool IncludePageNumbers = false,
            string PageNumberFormat = DefaultPageNumberFormat,
            Bundle.PageNumberAlignment PageNumberAlignment = Bundle.PageNumberAlignment.Right,
            bool IncludeBookmarks = true
        )
        {
            this.IncludeIndex = IncludeIndex;
            this.IncludePageNumbers = IncludePageNumbers;
            this.PageNumberFormat = PageNumberFormat;
            this.PageNumberAlignment = PageNumberAlignment;
            this.IncludeBookmarks = IncludeBookmarks;
        }

        public bool IncludeIndex { get; init; }

        public bool IncludePageNumbers { get; init; }

        public string PageNumberFormat { get; init; }

        public Bundle.PageNumberAlignment PageNumberAlignment { get; init; }

        public bool IncludeBookmarks { get; init; }

        internal IBundleIndexGenerator? IndexGenerator { get; init; }

        /// <summary>
        /// Defaults to 10; PdfConversionEngine's depth check compares against the
        /// DefaultMaxZipDepth constant.
        /// </summary>
        internal int MaxZipDepth { get; init; } = DefaultMaxZipDepth;

        /// <summary>
        /// Yields only the five constructor values; IndexGenerator and MaxZipDepth are left out,
        /// though record equality still compares them.
        /// </summary>
        public void Deconstruct(
            out bool IncludeIndex,
            out bool IncludePageNumbers,
            out string PageNumberFormat,
            out Bundle.PageNumberAlignment PageNumberAlignment,
            out bool IncludeBookmarks
        )
        {
            IncludeIndex = this.IncludeIndex;
            IncludePageNumbers = this.IncludePageNumbers;
            PageNumberFormat = this.PageNumberFormat;
            PageNumberAlignment = this.PageNumberAlignment;
            IncludeBookmarks = this.IncludeBookmarks;
        }
    }
}
