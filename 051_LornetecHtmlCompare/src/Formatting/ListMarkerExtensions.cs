/*
 * Maps each list marker kind to the paragraph type stored in paragraph metadata; any other marker
 * subtype throws InvalidCaseException.
 */
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Html.Compare.Formatting;

internal static class ListMarkerExtensions
{
    public static ParagraphType ToParagraphType(this ListMarker marker) => marker switch {
        NullListMarker => ParagraphType.Paragraph,
        OrderedListMarker => ParagraphType.OrderedListItem,
        UnorderedListMarker => ParagraphType.UnorderedListItem,
        _ => throw new InvalidCaseException(marker),
    };
}
