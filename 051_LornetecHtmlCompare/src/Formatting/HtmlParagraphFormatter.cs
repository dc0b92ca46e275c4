using Lornetec.Docx.Common.Settings;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Html.Compare.Formatting;

/// <summary>
/// Formats a paragraph's redline view. It adds a visible placeholder to changed empty paragraphs
/// and a metadata sentinel, and writes list markers out as text for paragraphs in the conversion
/// units.
/// </summary>
internal class HtmlParagraphFormatter : IElementRedlineFormatter<HtmlParagraph>
{
    private readonly HtmlTextElementFormatter _textElementFormatter;

    private ListConversionUnits _conversionUnits = ListConversionUnits.None;

    public HtmlParagraphFormatter(
        RedlineSettings redlineSettings, 
        LayoutOptimisation layoutOptimisation,
        HtmlTextElementFormatter textElementFormatter)
    {
        _textElementFormatter = textElementFormatter;
        ListMarkerFormatter = new HtmlListMarkerFormatter(redlineSettings, layoutOptimisation);
        ListMarginFormatter = new HtmlListMarginFormatter(layoutOptimisation);
    }
    
    public HtmlListMarkerFormatter ListMarkerFormatter { get; }

    public HtmlListMarginFormatter ListMarginFormatter { get; }
    
    /// <summary>
    /// For HTML, direct formatting of list items breaks numbering in 
    /// list items in other Lornetec library products. 
    /// To work around this, we apply the redline changes to any list
    /// markers and delete the existing markers before allowing the
    /// library products to generate the numberings.
    /// </summary>
    public void PrepareConversionUnits(HtmlDocument document, ListConversionUnits? units)
    {
        // When no units are passed they are computed from the document. Until this runs the set is
        // None, so list items keep their markers untouched.
        _conversionUnits = units ?? ListConversionUnits.Compute(document);
    }

    public void ApplyRedlineFormatting(HtmlParagraph? paragraph)
    {
        // A changed empty paragraph would otherwise show nothing. A non-breaking space carrying
        // the paragraph's change style makes the change visible.
        if (paragraph != null && paragraph.IsEmpty && paragraph.ChangeType != ChangeType.Unchanged)
        {
            var text = new HtmlTextElement {Value = "&nbsp;", ChangeType = paragraph.ChangeType};
            _textElementFormatter.ApplyRedlineFormatting(text);
            paragraph.Add(text);
        }

        // The sentinel is added before any marker text or margin conversion, so it records the
        // paragraph's change and list state as it stands here.
        HtmlParagraphMetadataManager.AddParagraphMetadataSentinel(paragraph);

        // Dereferences paragraph without a null check, so a null paragraph throws here even though
        // the parameter is nullable.
        if (!paragraph.IsListItem || !_conversionUnits.Contains(paragraph))
            return;

        switch (paragraph.ChangeType)
        {
            case ChangeType.Inserted:
                ListMarkerFormatter.AddInsertedListMarkerText(paragraph, paragraph.ListMarker.Value);
                break;
            case ChangeType.Deleted:
                ListMarkerFormatter.AddDeletedListMarkerText(paragraph, paragraph.ListMarker.Value);
                break;
            // An unchanged paragraph can still have a changed marker. Then both the old and new
            // markers are passed so the difference can be shown.
            case ChangeType.Unchanged:
                if (paragraph.HasListItemChange)
                {
                    ListMarkerFormatter.AddChangedListMarkerText(
                        paragraph, paragraph.PreviousListMarker.Value, paragraph.ListMarker.Value);
                }
                else
                {
                    ListMarkerFormatter.AddUnchangedListMarkerText(paragraph, paragraph.ListMarker.Value);
                }

                break;
            case ChangeType.Moved:
            case ChangeType.Split:
                // Moved and split paragraphs are not expected in this path and fail fast.
                throw new InvalidCaseException(paragraph.ChangeType);
        }

        // This is the last step in the redline formatting process. 
        // At this point, the changes on the list markers should have also been applied. 
        ListMarginFormatter.ConvertToStyledParagraph(paragraph);
    }

    public void RemoveRedlineFormatting(HtmlParagraph? element)
    {
    }

    /// <summary>
    /// Reads the change type and markers back from the sentinel, which is removed as it is read.
    /// With no readable sentinel the paragraph is left as it is.
    /// </summary>
    public void RestoreChangeType(HtmlParagraph? element)
    {
        var metadata = HtmlParagraphMetadataManager.ExtractParagraphMetadataFromSentinel(element);
        if (metadata is null) return;

        element.SetChangeType(metadata.ParagraphChangeType);
        element.ListMarker = metadata.ToListMarker();
        element.PreviousListMarker = metadata.ToPreviousListMarker();
    }
}
