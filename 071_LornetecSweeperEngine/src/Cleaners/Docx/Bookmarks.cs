/*
 * Reports, and optionally removes, bookmark start and end markers across all content parts of a
 * Word document, treating them as one bookmarks metadata entry.
 */
using Lornetec.Docx.Format;
using Lornetec.Sweeper.Engine.Policies;
using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Sweeper.Engine.Utils;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using static Lornetec.Docx.Schema.XNames.W;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

internal class Bookmarks : IStep
{
    public void Scan(DocxDocument doc, FileScanBuilder report)
    {
        if (doc.ContentParts
            .Select(p => p.XRoot).WhereNotNull()
            .SelectMany(GetBookmarks)
            .Any())
            report.Add(new MetadataEntry.Bookmarks());
    }

    public void Clean(IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        var mde = new MetadataEntry.Bookmarks();
        var action = policy.GetAction(report.Path, mde);
        var bookmarks =
            from element in doc.ContentParts.Select(p => p.XRoot).WhereNotNull()
            from bookmark in GetBookmarks(element)
            select bookmark;

        if (action is CleaningAction.Remove)
        {
            // Materialized so the elements can be removed without disturbing the query, and so the
            // later Any still sees the removed elements and records the action.
            bookmarks = bookmarks.ToArray();
            bookmarks.Remove();
        }

        // For other actions this runs the query on the unchanged tree, and nothing is reported
        // when the document has no bookmarks.
        if (bookmarks.Any()) report.Add(mde, action);
    }

    private static IEnumerable<XElement> GetBookmarks(XElement element)
    {
        return element.Descendants(bookmarkStart, bookmarkEnd);
    }
}
