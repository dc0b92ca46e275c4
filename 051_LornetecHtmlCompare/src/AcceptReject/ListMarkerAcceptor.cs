/*
 * Accepting and rejecting both go through one method, which picks the Inserted or Deleted marker
 * text that should survive. That marker, the trailing separator and the marker wrapper are first
 * taken out of the paragraph. Then the paragraph's current and previous list markers are made
 * equal. Finally the paragraph becomes plain, becomes a list item merged into a neighbouring list,
 * or gets the marker back at its start as plain text.
 */
using System.Linq;
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.AcceptReject
{
    /// <summary>
    /// Applies or reverts ListMarkerRevision. The marker that stays is kept as plain text,
    /// or the paragraph is turned into a list item when it has no hanging indent.
    /// </summary>
    internal class ListMarkerAcceptor
    {
        private readonly RedlineFormatter _redlineFormatter;

        public ListMarkerAcceptor(RedlineFormatter redlineFormatter)
        {
            _redlineFormatter = redlineFormatter;
        }

        /// <summary>
        /// Accepting keeps the inserted marker.
        /// </summary>
        public void AcceptListMarkerRevision(HtmlContainer listMarkers, HtmlElement listMarkersWithTab)
        {
            AcceptOrRejectListMarkerRevision(listMarkers, listMarkersWithTab, ChangeType.Inserted);
        }

        /// <summary>
        /// Rejecting keeps the deleted marker.
        /// </summary>
        public void RejectListMarkerRevision(HtmlContainer listMarkers, HtmlElement listMarkersWithTab)
        {
            AcceptOrRejectListMarkerRevision(listMarkers, listMarkersWithTab, ChangeType.Deleted);
        }

        private void AcceptOrRejectListMarkerRevision(
            HtmlContainer listMarkers, HtmlElement listMarkersWithTab, ChangeType changeType)
        {
            HtmlParagraph paragraph = listMarkersWithTab.Parent as HtmlParagraph
                ?? throw new System.InvalidOperationException("expected list marker parent to be a paragraph");
            HtmlTextElement marker = listMarkers.Elements<HtmlTextElement>().FirstOrDefault(e => e.ChangeType == changeType);
            // A separator exists only when the wrapper is a separate container from the markers.
            // Its last text element is taken as the separator.
            HtmlTextElement separator = listMarkersWithTab is HtmlContainer withTab && withTab != listMarkers
                ? withTab.Elements<HtmlTextElement>().LastOrDefault()
                : null;

            marker?.Remove();
            separator?.Remove();
            listMarkersWithTab.Remove();

            // Rejecting restores the earlier marker, and accepting commits the current one, so
            // afterwards the paragraph shows no marker change either way.
            if (changeType == ChangeType.Deleted)
            {
                paragraph.ListMarker = paragraph.PreviousListMarker;
            }
            else
            {
                paragraph.PreviousListMarker = paragraph.ListMarker;
            }

            // With no marker of the wanted change type, nothing remains to show, so the paragraph
            // loses its list formatting.
            if (marker == null)
            {
                HtmlListMarginFormatter.ConvertToPlainParagraph(paragraph);
                return;
            }

            // Without a hanging indent the marker is not kept as text. The paragraph becomes a
            // real list item and joins an adjacent list.
            if (HasMargin(paragraph))
            {
                _redlineFormatter.ParagraphFormatter.ListMarginFormatter.ConvertToListItem(paragraph);
                AdjacentListInserter.MergeIntoAdjacentList(paragraph, paragraph.ListMarker);
                return;
            }

            HtmlListMarkerFormatter markerFormatter = _redlineFormatter.ParagraphFormatter.ListMarkerFormatter;
            markerFormatter.MakeMarkerPlain(marker);
            if (separator != null && TextListMarker.IsTab(separator.Value))
            {
                // The revision kept its original tab beside the marker, so do not add a second one.
                _redlineFormatter.RemoveRedlineFormatting(separator);
                separator.SetMatched();
                paragraph.AddFirst(marker, separator);
            }
            else
            {
                // Without a reusable tab separator, a fresh tab from the marker formatter follows
                // the marker.
                paragraph.AddFirst(marker, markerFormatter.GetTab(paragraph));
            }
        }

        private static bool HasMargin(HtmlParagraph paragraph) => !TextListMarker.HasHangingIndent(paragraph);
    }
}
