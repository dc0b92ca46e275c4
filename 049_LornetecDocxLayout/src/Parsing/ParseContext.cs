using DocumentFormat.OpenXml.Packaging;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Parsing;

/// <summary>
/// Mutable document-wide services threaded through the immutable per-story block /
/// inline translators: the diagnostics sink, style resolver, list-numbering
/// tracker, field reader, and the current story part (for relationship-based URL /
/// media lookups).
/// </summary>
internal sealed record ParseContext(
    OpenXmlPart StoryPart,
    List<Diagnostic> Diagnostics,
    StyleResolver StyleResolver,
    NumberingDefinitions Numbering,
    FieldReader FieldReader,
    int? CurrentNoteId,
    IReadOnlySet<string> BookmarkNames,
    IReadOnlySet<string> PageRefTargets)
{
    /// <summary>
    /// Being init-only, this flag carries over into every copy made with `with`, including the
    /// drawing and table-cell contexts below.
    /// </summary>
    public bool SuppressHyperlinkStyle { get; init; }

    /// <summary>
    /// The context for drawing-block content laid out outside its parent flow: a
    /// copy with a fresh field reader over the same document properties.
    /// </summary>
    public ParseContext ForDrawingBlockContent()
    {
        // The fresh reader keeps the document properties and the story's update-on-layout setting,
        // so a field left open in the parent flow is not continued inside drawing content, and one
        // opened there does not leak back out.
        var copy = this with
        {
            FieldReader = new FieldReader(
                FieldReader.DocumentProperties, false,
                FieldReader.StoryUpdatesFieldsOnLayout),
        };
        return copy;
    }

    /// <summary>
    /// The context for a table CELL's own content. Unless a field of the enclosing
    /// flow is still open, the cell gets a fresh field reader, so a field it opens
    /// does not run on into the next cell.
    /// </summary>
    /// <param name="enclosingFieldOpen">
    /// Whether a field in the enclosing flow (outside this cell) is still open.
    /// The reader then stays as-is so the cell's field content can close it.
    /// </param>
    public ParseContext ForTableCellContent(bool enclosingFieldOpen) =>
        enclosingFieldOpen
            ? this
            : this with
            {
                FieldReader = new FieldReader(
                    FieldReader.DocumentProperties, false,
                    FieldReader.StoryUpdatesFieldsOnLayout),
            };
}
