using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Formatting;

/// <summary>
/// Helper for determining whether a list paragraph's list item properties contain revised data.
/// </summary>
internal static class ListItemRevision
{
    /// <summary>
    /// Determines whether the paragraph has list item changes that will be rendered as present
    /// in the generated document. This covers every list item change, recorded or not.
    /// </summary>
    /// <param name="paragraph">The paragraph to inspect.</param>
    /// <returns>True if the paragraph has list item changes to render.</returns>
    public static bool IsPresent(HtmlParagraph paragraph)
    {
        // Any one signal counts: a non-matching change type, a recorded list item change, or a
        // revised paragraph mark or list marker.
        return paragraph.ChangeType != ChangeType.Match
               || paragraph.HasListItemChange
               || HasRevisedMark(paragraph);
    }

    /// <summary>
    /// Determines whether the paragraph's list item properties contain revised data which has not
    /// yet been rendered as revision markers. An already rendered list marker carries the revision,
    /// so such a paragraph does not contain unresolved revised data.
    /// </summary>
    /// <param name="paragraph">The paragraph to inspect.</param>
    /// <param name="markers">The list marker formatter.</param>
    /// <returns>True if the paragraph's list properties contain unresolved revised data.</returns>
    public static bool IsUnresolved(HtmlParagraph paragraph, HtmlListMarkerFormatter markers)
    {
        // Unlike IsPresent, this leaves out the paragraph mark and the recorded list item change,
        // because a marker that is already rendered carries the revision itself.
        return paragraph.ChangeType != ChangeType.Match
               || markers.HasListMarkerRevision(paragraph);
    }

    private static bool HasRevisedMark(HtmlParagraph paragraph)
    {
        string? paragraphMark = paragraph.Attributes["data-paragraph-mark"];
        // With no mark or a matching mark, a list marker attribute on any descendant still counts
        // as revised.
        if (paragraphMark is null || paragraphMark == "Match")
        {
            return paragraph.Descendants().Any(element => element.Attributes["data-list-marker"] is not null);
        }

        return true;
    }
}
