using System.Linq;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Sweeper.Engine.Policies;

using Lornetec.Sweeper.Engine.Reports;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// From a Word docx perspective, bookmarks are to provide anchors for linking
/// to specific areas in the document.
/// The most unlikely sensitive information is one's name being within a bookmark,
/// usually because the bookmark name is not normally visible.  Bookmarks are
/// cross-platform and complement some features like cross-referencing, which
/// is naturally available in Word.
/// </summary>
internal class Bookmarks : IStep
{
    public void Scan (DocxDocument doc, FileScanBuilder report)
    {
        // Both start and end markers count, so a stray end marker alone is enough to report
        // bookmarks.
        if (doc.ContentParts.Select (p => p.XRoot)
               .WhereNotNull()
               .SelectMany (a => a.Descendants (XNames.W.bookmarkStart, XNames.W.bookmarkEnd)).Any())
            report.Add (new MetadataEntry.Bookmarks());
    }

    public void Clean (IPolicy policy, DocxDocument doc, FileCleaningBuilder report)
    {
        var report_entry = new MetadataEntry.Bookmarks();
        // The policy decides per file path; any action other than Remove leaves the bookmarks in
        // place but still reports them.
        var action = policy.GetAction (report.Path, report_entry);

        var bookmarks = doc.ContentParts.Select (p => p.XRoot)
                           .WhereNotNull()
                           .SelectMany (a => a.Descendants (XNames.W.bookmarkStart, XNames.W.bookmarkEnd));

        if (action is CleaningAction.Remove)
        {
            // The lazy query is materialized first so removing elements does not disturb the
            // enumeration walking the same trees; the array also keeps the removed elements for
            // the later count.
            bookmarks = bookmarks.ToArray();
            bookmarks.Remove();
        }

        // After removal the array still holds the removed elements, so a Remove action is reported
        // whenever bookmarks existed; a document without any adds no entry.
        if (bookmarks.Any())
            report.Add (report_entry, action);
    }
}
