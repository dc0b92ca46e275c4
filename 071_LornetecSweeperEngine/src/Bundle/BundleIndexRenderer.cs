using System.Globalization;
using Lornetec.PDF.Qpdf;
using Lornetec.PDF.Qpdf.Models;

namespace Lornetec.Sweeper.Engine.Bundle;

/// <summary>
///     Prepends an index page to a Bundle document.
/// </summary>
/// <remarks>
///     When the index needs more than one page, the pages are built in order and prepended
///     back-to-front so they keep that order ahead of the body pages.
/// </remarks>
internal static class BundleIndexRenderer
{
    /// <summary>
    ///     Prepends the index page (or index pages, for a large bundle) covering <paramref name="entries" />.
    /// </summary>
    /// <returns>The number of index pages prepended.</returns>
    /// <remarks>
    ///     The first page carries a bold "Index" header. Each entry gets one 10 pt Helvetica row
    ///     with its title, a dot leader and the body page range it occupies, covered by a link
    ///     to its target page.
    /// </remarks>
    public static int Prepend(QPdfDoc doc, IReadOnlyList<BundleIndexEntry> entries)
    {
        if (entries.Count == 0)
        {
            return 0;
        }

        var (width, height) = BundlePageSize.MatchDocument(doc);
        var layout = IndexLayout.Compute(width, height);
        // Ceiling division: 45 entries at 20 rows per page gives 3 index pages.
        var indexPages = (entries.Count + layout.RowsPerPage - 1) / layout.RowsPerPage;
        // Taken before any index page is prepended, so positions count body pages only.
        var bodyPageIndex = BuildBodyPageIndex(doc);

        var pages = new List<QPdfPageBuilder>(indexPages);
        for (var p = 0; p < indexPages; p++)
        {
            var firstEntry = p * layout.RowsPerPage;
            var lastEntry = Math.Min(firstEntry + layout.RowsPerPage, entries.Count);
            pages.Add(BuildIndexPage(doc, entries, firstEntry, lastEntry, indexPages, bodyPageIndex, layout, p == 0));
        }

        // Prepended back-to-front, so the index pages keep their order ahead of the body pages.
        for (var p = pages.Count - 1; p >= 0; p--)
        {
            pages[p].PrependToDocument();
        }

        return indexPages;
    }

    private static QPdfPageBuilder BuildIndexPage(
        QPdfDoc doc,
        IReadOnlyList<BundleIndexEntry> entries,
        int firstEntry,
        int lastEntry,
        int indexPages,
        IReadOnlyDictionary<QPdfObjectId, int> bodyPageIndex,
        IndexLayout layout,
        bool includeHeader)
    {
        var page = doc.NewPage(layout.PageWidth, layout.PageHeight);

        if (includeHeader)
        {
            page.DrawText(QPdfStandardFont.HelveticaBold, 14, layout.LeftMargin, layout.HeaderBaseline, "Index");
        }

        for (var e = firstEntry; e < lastEntry; e++)
        {
            var entry = entries[e];
            // Entries are matched by object id; a target outside the page tree has no page number
            // to print.
            if (!bodyPageIndex.TryGetValue(entry.TargetPage.GetHandle().GetId(), out var bodyIndex))
            {
                throw new InvalidOperationException("TargetPage is not present in the document's page tree");
            }

            // Body positions are zero-based and the index pages come first: with 2 index pages,
            // body page 0 prints as page 3.
            var firstPage = bodyIndex + indexPages + 1;
            // A PageCount of zero or less still yields a one-page range.
            var lastPage = firstPage + Math.Max(entry.PageCount, 1) - 1;

            var row = e - firstEntry;
            // Each row sits 22 pt below the previous one, starting from the first-row baseline on
            // every page.
            var textBaseline = layout.FirstRowBaseline - row * 22;
            page.DrawText(QPdfStandardFont.Helvetica, 10, layout.LeftMargin, textBaseline,
                FormatRow(entry.Title, firstPage, lastPage, layout));

            // The link rectangle spans the row from 4 pt below the baseline to 12 pt above it,
            // covering the 10 pt text.
            page.AddGoToLink(layout.LeftMargin, textBaseline - 4, layout.RightMargin, textBaseline + 12,
                entry.TargetPage);
        }

        return page;
    }

    /// <summary>
    ///     Maps every body page's object handle to its zero-based position. Built off the
    ///     document's current page tree, which assembly has just produced in body order.
    /// </summary>
    private static Dictionary<QPdfObjectId, int> BuildBodyPageIndex(QPdfDoc doc)
    {
        var index = new Dictionary<QPdfObjectId, int>();
        var position = 0;
        foreach (var page in doc.EnumeratePages())
        {
            index[page.GetHandle().GetId()] = position++;
        }

        return index;
    }

    /// <summary>
    ///     Title, dot leader, and page range, within
    ///     <see cref="IndexLayout.RowChars" /> characters.
    /// </summary>
    private static string FormatRow(string title, int firstPage, int lastPage, IndexLayout layout)
    {
        // A one-page range prints a single number instead of "7-7".
        var suffix = firstPage >= lastPage
            ? firstPage.ToString(CultureInfo.InvariantCulture)
            : firstPage.ToString(CultureInfo.InvariantCulture) + "-" + lastPage.ToString(CultureInfo.InvariantCulture);

        // Long titles are cut to MaxTitleChars including the three-dot ellipsis, so 3 characters
        // of title are dropped for it.
        var shown = title.Length <= layout.MaxTitleChars
            ? title
            : string.Concat(title.AsSpan(0, layout.MaxTitleChars - 3), "...");

        var paddedSuffix = " " + suffix;
        // At least three dots are always drawn, so a row can run past RowChars when the title and
        // suffix nearly fill it.
        var dots = Math.Max(3, layout.RowChars - shown.Length - 1 - paddedSuffix.Length);
        return shown + " " + new string('.', dots) + paddedSuffix;
    }

    /// <summary>
    ///     The index page geometry.
    /// </summary>
    /// <remarks>
    ///     Margins are 72 pt and rows are 22 pt apart. The row width in characters is the space
    ///     between the margins measured in 10 pt Helvetica spaces.
    /// </remarks>
    private readonly record struct IndexLayout(
        double PageWidth,
        double PageHeight,
        double LeftMargin,
        double RightMargin,
        double HeaderBaseline,
        double FirstRowBaseline,
        int RowsPerPage,
        int RowChars,
        int MaxTitleChars)
    {
        public static IndexLayout Compute(double pageWidth, double pageHeight)
        {
            const double margin = 72;
            var rightMargin = pageWidth - margin;
            var header = pageHeight - 42;
            var firstBaseline = pageHeight - margin;
            // Rows fit between the first baseline and the bottom margin; at least one row per page
            // even on a very short page.
            var rowsPerPage = Math.Max(1, (int)((firstBaseline - margin) / 22));

            var spaceWidth = StandardFontMetrics.MeasureText(QPdfStandardFont.Helvetica, 10, " ");
            // Counts how many 10 pt spaces fit between the margins, which sets the row width in
            // characters.
            var rowChars = (int)((rightMargin - margin) / spaceWidth);
            // Leaves 23 characters for the leader and page range; titles keep at least 10 and at
            // most 55 characters.
            var maxTitleChars = Math.Clamp(rowChars - 23, 10, 55);
            return new IndexLayout(pageWidth, pageHeight, margin, rightMargin, header, firstBaseline, rowsPerPage,
                rowChars, maxTitleChars);
        }
    }
}
