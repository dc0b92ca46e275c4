// Stand-in for Aspose.Cells (package not served): page-saving callbacks for PDF output.
using System.Text;
using System.Text.RegularExpressions;

namespace Aspose.Cells.Rendering
{
    /// <summary>
    /// Page-saving callback contract; unlike Aspose.Cells, its args lack IsToOutput and
    /// HasMorePages, so callbacks cannot skip or end pages.
    /// </summary>
    public interface IPageSavingCallback
    {
        void PageStartSaving(PageStartSavingArgs args);

        void PageEndSaving(PageEndSavingArgs args);
    }

    public class PageStartSavingArgs
    {
        internal PageStartSavingArgs(int pageIndex, int pageCount)
        {
            PageIndex = pageIndex;
            PageCount = pageCount;
        }

        /// <summary>Zero-based.</summary>
        public int PageIndex { get; }

        public int PageCount { get; }
    }

    public class PageEndSavingArgs
    {
        internal PageEndSavingArgs(int pageIndex, int pageCount)
        {
            PageIndex = pageIndex;
            PageCount = pageCount;
        }

        /// <summary>Zero-based.</summary>
        public int PageIndex { get; }

        public int PageCount { get; }
    }

    internal static class PdfPages
    {
        /// <summary>Page objects in the PDF (/Type /Page, not /Pages).</summary>
        internal static int Count(byte[] pdf) =>
            Regex.Matches(Encoding.Latin1.GetString(pdf), @"/Type\s*/Page(?![A-Za-z])").Count;
    }
}
