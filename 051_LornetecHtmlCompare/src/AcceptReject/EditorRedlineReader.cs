using System;
using System.Globalization;
using System.Linq;
using Lornetec.Html.Compare.Formatting;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Enums;
namespace Lornetec.Html.Compare.AcceptReject
{
    /// Reads an edited body back: the change types and paragraph list attributes written for the editor are
    /// restored on the elements.
    internal static class EditorRedlineReader
    {
        /// Restores the change type of every element other than a paragraph from its data-change-type attribute.
        public static void RestoreChangeTypes(HtmlDocument document)
        {
            foreach (IRevisable change in document.Body.Descendants<IRevisable>().ToList())
            {
                if (change is HtmlParagraph)
                {
                    continue;
                }
                string text = change.Attributes["data-change-type"];
                // Unknown or undefined values are ignored and leave the element's change type as
                // it is.
                if (!string.IsNullOrEmpty(text) && EnumUtils.TryParseDefined<ChangeType>(text, out ChangeType value))
                {
                    change.SetChangeType(value);
                }
            }
        }

        /// Restores each paragraph's mark change and adds its list metadata sentinel from the paragraph's list
        /// attributes; the paragraph's list markers are cleared afterwards.
        public static void EmbedParagraphSentinels(HtmlDocument document)
        {
            foreach (HtmlParagraph paragraph in document.Body.Descendants<HtmlParagraph>().ToList())
            {
                string text = paragraph.Attributes["data-paragraph-mark"];
                if (!string.IsNullOrEmpty(text) && EnumUtils.TryParseDefined<ChangeType>(text, out ChangeType value))
                {
                    paragraph.SetChangeType(value);
                }

                ListMarker marker = MarkerOfAttributes(
                    paragraph.Attributes["data-list"],
                    paragraph.Attributes["data-level"]);
                string beforeList = paragraph.Attributes["data-list-before"];
                string beforeLevel = paragraph.Attributes["data-level-before"];
                // A missing before attribute means nothing changed, so the current list and level
                // are used; "none" explicitly means no earlier list.
                ListMarker before = beforeList == "none"
                    ? new NullListMarker()
                    : MarkerOfAttributes(
                        beforeList ?? paragraph.Attributes["data-list"],
                        beforeLevel ?? paragraph.Attributes["data-level"]);
                paragraph.ListMarker = marker;
                paragraph.PreviousListMarker = before;
                // The sentinel is built from the markers set just above, and the markers are
                // cleared afterwards so they do not render as list formatting.
                HtmlParagraphMetadataManager.AddParagraphMetadataSentinel(paragraph);
                paragraph.ListMarker = new NullListMarker();
                paragraph.PreviousListMarker = new NullListMarker();
            }
        }

        private static ListMarker MarkerOfAttributes(string list, string level)
        {
            // Any other value, including null, means the paragraph is not a list item.
            if (list is not ("ordered" or "unordered"))
            {
                return new NullListMarker();
            }

            // The level is clamped to 1-8; a missing or unreadable level reads as 1.
            int nested = int.TryParse(level, NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed)
                ? Math.Clamp(parsed, 1, 8)
                : 1;
            return list == "ordered"
                ? new OrderedListMarker(nested, 0, string.Empty)
                : new UnorderedListMarker(nested, 0, string.Empty);
        }
    }
}
