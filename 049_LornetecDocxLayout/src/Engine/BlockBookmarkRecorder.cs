using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Records each bookmark a block declares against the body page its layout landed on, descending into
/// nested stories via <see cref="DocumentTraversal.NestedStories"/>.
/// </summary>
internal static class BlockBookmarkRecorder
{
    /// <summary>
    /// Records <paramref name="block"/>'s declared bookmarks against <paramref name="numberedPage"/>,
    /// in first-wins order. A paragraph contributes its <see cref="ParagraphModel.BookmarkStarts"/>
    /// and descends into its inline-content stories (footnote/endnote/comment bodies,
    /// <c>ContentControl.Content</c>). A table descends into every row's every cell's blocks. Any
    /// other block contributes nothing.
    /// </summary>
    internal static void Record(
        Dictionary<string, BookmarkPage> bookmarkPages,
        DocumentBlock block,
        int numberedPage,
        NumberFormat? format)
    {
        // Only paragraphs and tables hold bookmarks or nested blocks here; any other block type
        // falls through the switch unrecorded.
        switch (block)
        {
            case ParagraphModel paragraph:
            {
                // The guard avoids allocating a BookmarkPage for the common paragraph with no
                // bookmark starts.
                if (paragraph.BookmarkStarts.Count > 0)
                {
                    // One snapshot is shared by every name in this paragraph, since they all land
                    // on the same page with the same format.
                    var snap = new BookmarkPage(numberedPage, format);
                    // TryAdd keeps the first page recorded for a name, so a duplicate later in the
                    // document, or a name met again when the block is placed a second time after a
                    // break, never overwrites it.
                    foreach (string name in paragraph.BookmarkStarts)
                        bookmarkPages.TryAdd(name, snap);
                }

                // Nested stories reachable from inline content — footnote/endnote/comment bodies,
                // ContentControl.Content. TryAdd preserves first-wins on name collision.
                foreach (var inline in paragraph.Inlines)
                    foreach (var story in DocumentTraversal.NestedStories(inline))
                        foreach (var nested in story)
                            Record(bookmarkPages, nested, numberedPage, format);
                break;
            }
            // Every cell block is recorded against the table's single page number, even when rows
            // break onto later pages.
            case TableModel table:
            {
                foreach (var row in table.Rows)
                    foreach (var tableCell in row.Cells)
                        foreach (var cellBlock in tableCell.Blocks)
                            Record(bookmarkPages, cellBlock, numberedPage, format);
                break;
            }
        }
    }
}
